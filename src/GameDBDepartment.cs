/*
 * Holds one department's definition as read from XML: the rooms its clinic and hospitalization
 * parts require or share, minimum staffing, icons, qualification skills and patient settings.
 * After loading, OnPostLoad runs UpdateDiagnoses. It first disables every medical condition in the
 * database whose symptom, examination or treatment reference fails to resolve. It then gathers the
 * enabled conditions pointing at this department into a list and four weighted randomizers.
 * AllowsRoom, both CanHaveAnyRoom overloads and GetWardForTags answer room questions by scanning
 * the requirement arrays, skipping any that are null. UpdateDiagnoses rebuilds its collections on
 * each call, so it can be rerun after condition data changes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using GLib;
using Solrelix;
using UnityEngine;

/// <summary>
/// Department prototype data
/// </summary>


[XmlRoot("GameDBDepartmentRoomRequirement")]
public class GameDBDepartmentRoomRequirement : DatabaseItem
{
    /// <summary>
    /// Resolved room type of this requirement. AllowsRoom and the room-type overload of
    /// CanHaveAnyRoom compare its Entry by reference. The tag-based methods call HasTag on Entry
    /// directly, so they expect it to resolve.
    /// </summary>
    public DatabaseEntryRef<GameDBRoomType> RoomDatabaseEntryRef;
    public int MinCount;
    public int MaxCount;
}

[XmlRoot("GameDBDepartment")]
public class GameDBDepartment : DatabaseEntry
{
    // Lock info
    [XmlElement] public bool LockedByDefault { get; set; }
    [XmlElement] public bool HospitalizationLockedByDefault { get; set; }

    // Room requirements
    [XmlArray("RequiredRoomsClinic")] public GameDBDepartmentRoomRequirement[] RequiredRoomsClinic { get; set; }
    [XmlArray("SharedRoomsClinic")] public GameDBDepartmentRoomRequirement[] SharedRoomsClinic { get; set; }
    [XmlArray("RequiredRoomsHospitalization")] public GameDBDepartmentRoomRequirement[] RequiredRoomsHospitalization { get; set; }
    [XmlArray("SharedRoomsHospitalization")] public GameDBDepartmentRoomRequirement[] SharedRoomsHospitalization { get; set; }

    // Workforce requirements
    [XmlElement] public int MinClinicnDoctorsDay { get; set; }
    [XmlElement] public int MinClinicnTechnologistDay { get; set; }
    [XmlElement] public int MinHospitalizationDoctorsDay { get; set; }
    [XmlElement] public int MinHospitalizationDoctorNight { get; set; }
    [XmlElement] public int MinHospitalizationNursesDay { get; set; }
    [XmlElement] public int MinHospitalizationNursesNight { get; set; }
    [XmlElement] public int MinSurgeonsDay { get; set; }
    [XmlElement] public int MinAnestezilogistDay { get; set; }
    [XmlElement] public int MinSurgeryNurseDay { get; set; }
    [XmlElement] public int MinStretchers { get; set; }

    [XmlElement] public bool RecommendedUSGTechnlogist { get; set; }
    [XmlElement] public bool RecommendedCardiologist { get; set; }
    [XmlElement] public bool RecommendedNeurologist { get; set; }

    // Icons
    [XmlElement] public int IconID { get; set; }

    // custom icons
    [XmlElement] public DatabaseEntryRef<GameDBAsset>      CustomIcon_0_BigAssetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset>      CustomIcon_1_DarkBackgroundAssetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset>      CustomIcon_2_LightBackgroundAssetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset>      CustomIcon_3_GrayedOutAssetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset>      CustomIcon_4_SmallDarkBackgroundAssetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset>      CustomIcon_5_SmallGrayedOutAssetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset>      CustomIcon_6_SmallLightBackgroundAssetRef { get; set; }

    [XmlElement] public DatabaseEntryRef<GameDBAsset>      CustomSpecializationIconAssetRef { get; set; }


    [XmlArray("PatientRounds")]
    [XmlArrayItem("ExaminationRef")]
    public DatabaseEntryRef<GameDBExamination>[] PatientRoundsExaminations { get; set; }

    // Staff qualification requirements
    [XmlElement] public bool Hidden { get; set; }

    [XmlElement] public int MinDoctorLevel { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBSkill> FirstDoctorSpecialization { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBSkill> LabQualification { get; set; }

    [XmlArray("SecondDoctorSpecializations")]
    [XmlArrayItem("SkillRef")]
    public DatabaseEntryRef<GameDBSkill>[] SecondDoctorSpecializations { get; set; }

    [XmlElement] public DatabaseEntryRef<GameDBSkill> SurgerySpecialization { get; set; }

    // Patient diagnoses
    [XmlElement] public bool NoDiagnoses { get; set; }
    /// <summary>
    /// Conditions assigned to this department; null until UpdateDiagnoses first runs, then replaced
    /// with a new list on each run.
    /// </summary>
    [XmlIgnore] private List<GameDBMedicalCondition> m_diagnoses;
    /// <summary>
    /// Weighted pools built by UpdateDiagnoses. A condition with an immobile symptom goes only into
    /// the immobile pool. Any other goes into the mobile pool and, if tagged "clinic", also into
    /// the clinic pool. The helicopter pool takes every "helicopter"-tagged condition regardless of
    /// mobility.
    /// </summary>
    [XmlIgnore] private WeightedRandomizer<GameDBMedicalCondition> m_diagnosisRandomizerClinic;
    [XmlIgnore] private WeightedRandomizer<GameDBMedicalCondition> m_diagnosisRandomizerMobile;
    [XmlIgnore] private WeightedRandomizer<GameDBMedicalCondition> m_diagnosisRandomizerImmobile;
    [XmlIgnore] private WeightedRandomizer<GameDBMedicalCondition> m_diagnosisRandomizerHelicopter;

    [XmlElement] public bool NoClinic { get; set; }
    [XmlElement] public bool NoSpecificStaffRequired { get; set; }

    [XmlElement] public bool NoHospitalization { get; set; }
    [XmlElement] public bool HospitalizationWithoutSurgeons { get; set; }

    [XmlArray("EmergencyTreatments")]
    [XmlArrayItem("TreatmentRef")]
    public DatabaseEntryRef<GameDBTreatment>[] EmergencyTreatments { get; set; }

    [XmlElement] public int PatientGenerationWeight { get; set; }

    [XmlElement] public string TechnologistNameOverride { get; set; }
    [XmlElement] public int TechnologistIconOverride { get; set; }

    [XmlElement] public float PrestigeModifierStaff { get; set; }
    [XmlElement] public float PrestigeModifierPatients { get; set; }
    [XmlElement] public float PrestigeModifierTreated { get; set; }
    [XmlElement] public float PrestigeModifierDead { get; set; }

    [XmlElement] public int DisplayIndex { get; set; }
    [XmlElement] public int DiagnosisRoleIcon { get; set; }

    [XmlElement] public PatientMobility ForcedMobilityNormal { get; set; }
    [XmlElement] public PatientMobility ForcedMobilityHDU { get; set; }

    [XmlElement] public bool NoVisitors { get; set; }
    [XmlElement] public bool VisitorsToBed { get; set; }

    [XmlElement] public bool ShowInPrefabs { get; set; }
    [XmlElement] public string PrefabsTooltipId { get; set; }
    [XmlElement] public string PrefabsTag { get; set; }

    // Code exceptions
    [XmlElement] public bool BiohazardStretchersAtHDU { get; set; }

    /// <summary>
    /// Whether only a department of this type allows the room type given.
    /// </summary>
    public PlacementValidationResult AllowsRoom(GameDBRoomType roomType, bool departmentUnlocked, bool hospitalizationUnlocked)
    {
        // Lists are searched in a fixed order and the first match decides: clinic lists need only
        // departmentUnlocked, while hospitalization lists need both flags. Take a room named in
        // RequiredRoomsClinic and SharedRoomsHospitalization, with the department unlocked and
        // hospitalization locked. It returns ALLOWED because the clinic match comes first.
        if (RequiredRoomsClinic != null)
        {
            foreach (GameDBDepartmentRoomRequirement room in RequiredRoomsClinic)
            {
                if (room.RoomDatabaseEntryRef.Entry == roomType)
                    return departmentUnlocked ? PlacementValidationResult.ALLOWED : PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
            }
        }

        if (SharedRoomsClinic != null)
        {
            foreach (GameDBDepartmentRoomRequirement room in SharedRoomsClinic)
            {
                if (room.RoomDatabaseEntryRef.Entry == roomType)
                    return departmentUnlocked ? PlacementValidationResult.ALLOWED : PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
            }
        }

        if (RequiredRoomsHospitalization != null)
        {
            foreach (GameDBDepartmentRoomRequirement room in RequiredRoomsHospitalization)
            {
                if (room.RoomDatabaseEntryRef.Entry == roomType)
                    return departmentUnlocked && hospitalizationUnlocked ? PlacementValidationResult.ALLOWED : PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
            }
        }

        if (SharedRoomsHospitalization != null)
        {
            foreach (GameDBDepartmentRoomRequirement room in SharedRoomsHospitalization)
            {
                if (room.RoomDatabaseEntryRef.Entry == roomType)
                    return departmentUnlocked && hospitalizationUnlocked ? PlacementValidationResult.ALLOWED : PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
            }
        }

        // Reached when no list names the room type, including when all four lists are null.
        return PlacementValidationResult.NOT_ALLOWED_AT_DEPARTMENT;
    }

    protected override void OnPostLoad()
    {
        // Base post-load runs first. UpdateDiagnoses then creates the pools, so they exist before
        // the log line below reads their counts.
        base.OnPostLoad();

        UpdateDiagnoses();

        if (DebugControllerEngine.DEVELOPER_BUILD)
        {
            Debug.Log("Department " + DatabaseID + ": " + m_diagnosisRandomizerClinic.Count + " + " + m_diagnosisRandomizerMobile.Count + " + " + m_diagnosisRandomizerImmobile.Count + " C/M/I diagnoses");
        }
    }

    /// <summary>
    /// This function has to be public becase we need to call it after we set the symptoms on diagnoses when loading the scenario
    /// </summary>
    public void UpdateDiagnoses()
    {
        // Validation pass over every condition in the database, not only this department's. A
        // condition with an unresolved symptom, examination or treatment reference is marked
        // Disabled and reported to Database.sm_modErrors and the log. Each call repeats the pass,
        // so one broken condition is reported again on every call, for example once per department
        // whose OnPostLoad runs.
        var dbdiagnoses = Database.Instance.GetEntries<GameDBMedicalCondition>();
        foreach(GameDBMedicalCondition diagnosis in dbdiagnoses)
        {
            foreach(var symptomRule in diagnosis.Symptoms)
            {
                if(symptomRule.GameDBSymptomRef.Entry == null)
                {
                    string error = "Disabled diagnosis with a broken symptom: " + diagnosis.DatabaseID + ", " + symptomRule.GameDBSymptomRef.XmlID;
                    Database.sm_modErrors.Add(error);
                    Debug.LogError(error);
                    diagnosis.Disabled = true;
                    // The break leaves only the symptom loop after the first broken symptom. The
                    // examination and treatment loops still run, so one condition can log up to
                    // three errors per call.
                    break;
                }
            }
            foreach(var examinationRef in diagnosis.Examinations)
            {
                if(examinationRef.Entry == null)
                {
                    string error = "Disabled diagnosis with a broken examination: " + diagnosis.DatabaseID + ", " + examinationRef.XmlID;
                    Database.sm_modErrors.Add(error);
                    Debug.LogError(error);
                    diagnosis.Disabled = true;
                    break;
                }
            }
            foreach(var treatmentRef in diagnosis.Treatments)
            {
                if(treatmentRef.Entry == null)
                {
                    string error = "Disabled diagnosis with a broken treatment: " + diagnosis.DatabaseID + ", " + treatmentRef.XmlID;
                    Database.sm_modErrors.Add(error);
                    Debug.LogError(error);
                    diagnosis.Disabled = true;
                    break;
                }
            }
        }

        // Fresh collections on every call, so rerunning after symptoms change does not duplicate
        // entries.
        m_diagnoses = new List<GameDBMedicalCondition>();
        m_diagnosisRandomizerClinic = new WeightedRandomizer<GameDBMedicalCondition>();
        m_diagnosisRandomizerMobile = new WeightedRandomizer<GameDBMedicalCondition>();
        m_diagnosisRandomizerImmobile = new WeightedRandomizer<GameDBMedicalCondition>();
        m_diagnosisRandomizerHelicopter = new WeightedRandomizer<GameDBMedicalCondition>();

        foreach (GameDBMedicalCondition medicalCondition in Database.Instance.GetEntries<GameDBMedicalCondition>())
        {
            // Membership is by reference to this entry; conditions disabled by the pass above are
            // left out.
            if (medicalCondition.DepartmentRef != null && medicalCondition.DepartmentRef.Entry == this && !medicalCondition.Disabled)
            {
                m_diagnoses.Add(medicalCondition);
                if (medicalCondition.HasImmobileSymptom())
                {
                    // GetOccurrenceRate is called once per pool the condition enters. A condition
                    // with a broken occurrence reference is therefore added with weight 0 and
                    // logged once per pool. It also stays in m_diagnoses, which it joined before
                    // being disabled.
                    m_diagnosisRandomizerImmobile.AddObject(medicalCondition, GetOccurrenceRate(medicalCondition));
                }
                else
                {
                    m_diagnosisRandomizerMobile.AddObject(medicalCondition, GetOccurrenceRate(medicalCondition));

                    if (medicalCondition.HasTag("clinic"))
                        m_diagnosisRandomizerClinic.AddObject(medicalCondition, GetOccurrenceRate(medicalCondition));
                }

                if (medicalCondition.HasTag("helicopter"))
                    m_diagnosisRandomizerHelicopter.AddObject(medicalCondition, GetOccurrenceRate(medicalCondition));
            }
        }
    }

    /// <summary>
    /// Weight is the occurrence entry's rate, scaled by the world-event modifier when one is active
    /// and truncated toward zero by the int cast. Rate 10 with modifier 1.5 gives 15; with modifier
    /// 0.25 it gives 2, since 2.5 is truncated.
    /// </summary>
    private int GetOccurrenceRate(GameDBMedicalCondition medicalCondition)
    {
        // An unresolved occurrence disables the condition and yields weight 0 rather than
        // throwing.
        if (medicalCondition.OccurrenceRef.Entry == null)
        {
            string error = "Medical condition with broken occurrence: " + medicalCondition.DatabaseID;
            Debug.LogError(error);
            Database.sm_modErrors.Add(error);
            medicalCondition.Disabled = true;
            return 0;
        }
        else
        {
            int occurrenceRate = medicalCondition.OccurrenceRef.Entry.OccurrenceRate;
            if (WorldEventManager.Instance.IsMedicalConditionModifierActive())
            {
                occurrenceRate = (int)(occurrenceRate * WorldEventManager.Instance.GetMedicalConditionModifier(medicalCondition));
            }
            return occurrenceRate;
        }
    }

    /// <summary>
    /// List of diagnoses typical for the department.
    /// </summary>
    [XmlIgnore] public List<GameDBMedicalCondition> Diagnoses { get { return m_diagnoses; } }

    /// <summary>
    /// Each getter returns the current instance. A caller holding an earlier reference keeps the
    /// old pool after UpdateDiagnoses builds new ones.
    /// </summary>
    [XmlIgnore] public WeightedRandomizer<GameDBMedicalCondition> DiagnosisRandomizerClinic { get { return m_diagnosisRandomizerClinic; } }
    [XmlIgnore] public WeightedRandomizer<GameDBMedicalCondition> DiagnosisRandomizerMobile { get { return m_diagnosisRandomizerMobile; } }
    [XmlIgnore] public WeightedRandomizer<GameDBMedicalCondition> DiagnosisRandomizerImmobile { get { return m_diagnosisRandomizerImmobile; } }
    [XmlIgnore] public WeightedRandomizer<GameDBMedicalCondition> DiagnosisRandomizerHelicopter { get { return m_diagnosisRandomizerHelicopter; } }

    /// <summary>
    /// True if any room in RequiredRoomsClinic, RequiredRoomsHospitalization or
    /// SharedRoomsHospitalization carries any of the tags. SharedRoomsClinic is not consulted, and
    /// an empty tag array returns false.
    /// </summary>
    public bool CanHaveAnyRoom(string[] roomTags)
    {
        foreach (var tag in roomTags)
        {
            if (RequiredRoomsClinic != null)
            {
                foreach (GameDBDepartmentRoomRequirement roomType in RequiredRoomsClinic)
                {
                    if (roomType.RoomDatabaseEntryRef.Entry.HasTag(tag))
                        return true;
                }
            }
            if (RequiredRoomsHospitalization != null)
            {
                foreach (GameDBDepartmentRoomRequirement roomType in RequiredRoomsHospitalization)
                {
                    if (roomType.RoomDatabaseEntryRef.Entry.HasTag(tag))
                        return true;
                }
            }
            if (SharedRoomsHospitalization != null)
            {
                foreach (GameDBDepartmentRoomRequirement room in SharedRoomsHospitalization)
                {
                    if (room.RoomDatabaseEntryRef.Entry.HasTag(tag))
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Tag order takes priority over room order. For tags ["a", "b"] and rooms R1 tagged b and R2
    /// tagged a, R2 is returned because "a" is tried first. Returns null when no room matches.
    /// </summary>
    public GameDBRoomType GetWardForTags(string[] roomTags)
    {
        foreach(var tag in roomTags)
        {
            if (RequiredRoomsHospitalization != null)
            {
                foreach (GameDBDepartmentRoomRequirement room in RequiredRoomsHospitalization)
                {
                    if (room.RoomDatabaseEntryRef.Entry.HasTag(tag))
                        return room.RoomDatabaseEntryRef.Entry;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Reference match against the required clinic and hospitalization lists only; shared rooms
    /// never count. An empty input array returns false.
    /// </summary>
    public bool CanHaveAnyRoom(DatabaseEntryRef<GameDBRoomType>[] roomTypes)
    {
        foreach (var roomType in roomTypes)
        {
            if (RequiredRoomsClinic != null)
            {
                foreach (GameDBDepartmentRoomRequirement room in RequiredRoomsClinic)
                {
                    if (roomType.Entry == room.RoomDatabaseEntryRef.Entry)
                        return true;
                }
            }
            if (RequiredRoomsHospitalization != null)
            {
                foreach (GameDBDepartmentRoomRequirement room in RequiredRoomsHospitalization)
                {
                    if (roomType.Entry == room.RoomDatabaseEntryRef.Entry)
                        return true;
                }
            }
        }
        return false;
    }
}
