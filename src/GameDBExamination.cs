/*
 * Describes an examination loaded from XML: its procedure, cost, icons, duration, discomfort and
 * links to a lab-testing and an alternative examination. Post-load counts the references from
 * enabled medical conditions that lead to it, directly or through another examination's
 * lab-testing link. It also warns about incomplete procedure or lab data, and flags its
 * lab-testing examination as a testing one.
 */
using System.Xml.Serialization;
using Solrelix;

/// <summary>
/// Examination database data
/// </summary>


[XmlRoot("GameDBExamination")]
public class GameDBExamination : DatabaseEntry
{
    [XmlElement] public string AbbreviationLocID { get; set; }
    [XmlElement] public GameDBProcedure Procedure { get; set; }
    [XmlElement] public int Cost { get; set; }
    [XmlElement] public int IconIndex { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset> CustomIconBigAssetRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBAsset> CustomIconSmallAssetRef { get; set; }
    [XmlElement] public float DurationHours { get; set; }
    [XmlElement] public SymptomHazard DiscomfortLevel { get; set; }
    [XmlElement] public ExaminationType ExaminationType { get; set; }
    [XmlElement] public bool PatientNeedsToBeAbleToTalk { get; set; }

    [XmlElement] public DatabaseEntryRef<GameDBExamination> LabTestingExaminationRef { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBExamination> AlternativeExaminationRef { get; set; }

    [XmlElement] public bool CancelWhenTransportedToICUOrTrauma { get; set; }

    /// <summary>
    /// Set to true by any examination that names this one as its LabTestingExaminationRef.
    /// </summary>
    [XmlIgnore] public bool m_isTesting = false;
    [XmlIgnore] public int m_sortingOrder;

    private int m_referencedByMedicalConditionCount;
    public int ReferencedByMedicalConditionCount
    {
        get
        {
            return m_referencedByMedicalConditionCount;
        }
    }

    protected override void OnPostLoad()
    {
        base.OnPostLoad();

        // Each reference counts once, so a condition listing this exam twice adds 2. If condition
        // C lists exam X whose LabTestingExaminationRef is this exam, C adds 1 here as well as to
        // X. Disabled flags set after this runs are not reflected.
        m_referencedByMedicalConditionCount = 0;
        var dbmedConds = Database.Instance.GetEntries<GameDBMedicalCondition>();
        foreach (GameDBMedicalCondition medCond in dbmedConds)
        {
            if (!medCond.Disabled)
            {
                foreach (DatabaseEntryRef<GameDBExamination> exam in medCond.Examinations)
                {
                    if (exam.Entry == this || (exam.Entry.LabTestingExaminationRef != null && exam.Entry.LabTestingExaminationRef.Entry == this))
                        ++m_referencedByMedicalConditionCount;
                }
            }
        }

        // Warns only when both requirements are null.
        if (Procedure.RequiredDoctorQualifications == null && Procedure.RequiredSkillsToPrescribe == null)
            UnityEngine.Debug.LogWarning("Missing required doctor/prescribing qualifications for " + DatabaseID);

        if (LabTestingExaminationRef != null)
        {
            if (LabTestingExaminationRef.Entry.Procedure.RequiredRoomTags == null || LabTestingExaminationRef.Entry.Procedure.RequiredRoomTags.Length == 0)
                UnityEngine.Debug.LogWarning("Stat lab exam " + LabTestingExaminationRef.Entry.DatabaseID + " doesn't have room tags specified, using ROOM_TYPE_STAT_LAB");

            // Marks the referenced lab exam, not this one.
            LabTestingExaminationRef.Entry.m_isTesting = true;
        }
    }
}
