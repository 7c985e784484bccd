using System;
using System.Collections.Generic;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J34, J36, J39, J45 with the administration and pathology add-on's data (DLC_ADMIN_PATHOLOGY_ENABLED):
// the autopsy, staff training, the pharmacy, the janitors' specializations and the world events'
// option. No such data ships: each test writes the add-on into its own temp copy of StreamingAssets,
// in its own AppDomain (HelicopterTests.BootWithAddon).
public class AdminPathologyTests
{
    const string Silence = "<AudioClips><AudioClip>Audio/silence.wav</AudioClip></AudioClips><SoundBusRef>SOUND_BUS_DEFAULT</SoundBusRef>";

    static string Notification(string id)
    {
        return "<GameDBNotification ID=\"" + id + "\"><TextLocID>" + id + "</TextLocID><DefaultMessageLevel>LOG</DefaultMessageLevel><DefaultColorRef>NOTIF_COLOR_DEFAULT</DefaultColorRef></GameDBNotification>";
    }

    static string Tweakable(string id, int value)
    {
        return "<GameDBTweakableInt ID=\"" + id + "\"><Value>" + value + "</Value></GameDBTweakableInt>";
    }

    static string Thing(string id, params string[] tags)
    {
        return "<GameDBObject ID=\"" + id + "\"><TextureRef>ASSET_TEX_OBJECTS_SMALL</TextureRef><Placement>INDOORS</Placement><AccessPositions><AccessPosition><m_x>1</m_x><m_y>0</m_y></AccessPosition></AccessPositions><UseOffsetXNW>-1</UseOffsetXNW><Tags>"
            + string.Concat(tags.Select(t => "<Tag>" + t + "</Tag>")) + "</Tags></GameDBObject>";
    }

    static string Clothing(string id, string gender)
    {
        return "<GameDBClothingStyle ID=\"" + id + "\"><AllowedTops><GameDBClothesRef>CLOTHES_DEFAULT</GameDBClothesRef></AllowedTops><AllowedBottoms><GameDBClothesRef>CLOTHES_DEFAULT</GameDBClothesRef></AllowedBottoms><AllowedShoes><GameDBClothesRef>CLOTHES_DEFAULT</GameDBClothesRef></AllowedShoes>"
            + "<CompatibleGenders><GameDBGenderRef>" + gender + "</GameDBGenderRef></CompatibleGenders><ColorRangeSettingsA>COLOR_RANGE_DEFAULT</ColorRangeSettingsA><ColorRangeSettingsB>COLOR_RANGE_DEFAULT</ColorRangeSettingsB></GameDBClothingStyle>";
    }

    // A world event: with the add-on and the option on, one starts on a day (ManagementTests' one);
    // when it ends, the next is due after the add-on's days between events.
    static readonly string sm_worldEvent =
        "<GameDBWorldEvent ID=\"WORLD_EVENT_INSURANCE\"><DescriptionID>WORLD_EVENT_INSURANCE</DescriptionID><Type>MODIFIED_INSURANCE_PAYMENTS_PERCENT</Type>"
        + "<ModifierMin>10</ModifierMin><ModifierMax>10</ModifierMax><DurationDaysMin>2</DurationDaysMin><DurationDaysMax>2</DurationDaysMax></GameDBWorldEvent>" + Notification("NOTIF_GLOBAL_EVENT")
        + Tweakable("DLC_DAYS_BETWEEN_GLOBAL_EVENTS_MIN", 3) + Tweakable("DLC_DAYS_BETWEEN_GLOBAL_EVENTS_MAX", 5) + Notification("NOTIF_GLOBAL_EVENT_ENDED");

    // The add-on's switch, its administrative department (the game numbers it and pathology's)
    // and the world event.
    static readonly string sm_base = Tweakable("DLC_ADMIN_PATHOLOGY_ENABLED", 1) + "<GameDBDepartment ID=\"DLC_DPT_ADMINISTRATIVE\"/>" + sm_worldEvent;

    // The pathology department: the ward holding the bodies on morgue tables (its hospitalization
    // needs a stretcher and no surgeons), the autopsy room with its table, sink, scrubs shelf and
    // viewer, and the autopsy itself.
    static readonly string sm_pathology = sm_base
        + "<GameDBDepartment ID=\"DLC_DPT_PATHOLOGY\"><FirstDoctorSpecialization>SKILL_DOC_SPEC_ADVANCED_DIAGNOSIS</FirstDoctorSpecialization><SecondDoctorSpecializations><SkillRef>SKILL_DOC_SPEC_ADVANCED_DIAGNOSIS</SkillRef><SkillRef>SKILL_DOC_SPEC_ANESTHESIOLOGY</SkillRef></SecondDoctorSpecializations><HospitalizationWithoutSurgeons>true</HospitalizationWithoutSurgeons>"
        + "<RequiredRoomsHospitalization><GameDBDepartmentRoomRequirement><RoomDatabaseEntryRef>DLC_ROOM_TYPE_PATHOLOGY_WARD</RoomDatabaseEntryRef><MinCount>1</MinCount></GameDBDepartmentRoomRequirement></RequiredRoomsHospitalization></GameDBDepartment>"
        + "<GameDBRoomType ID=\"DLC_ROOM_TYPE_PATHOLOGY_WARD\"/>"
        + "<GameDBRoomType ID=\"DLC_ROOM_TYPE_AUTOPSY_ROOM\"><Tags><Tag>autopsy_room</Tag></Tags></GameDBRoomType>"
        + Thing("DLC_OBJECT_MORGUE_TABLE", "morgue_table", "transport_point")
        + "<GameDBCompositeObject ID=\"DLC_COMPOSITE_OBJECT_MORGUE_TABLE\"><Parts><GameDBCompositeObjectPart><TileOffset><m_x>0</m_x><m_y>0</m_y></TileOffset><ObjectRef>DLC_OBJECT_MORGUE_TABLE</ObjectRef></GameDBCompositeObjectPart></Parts><Tags><Tag>morgue_table</Tag></Tags></GameDBCompositeObject>"
        + Thing("DLC_OBJECT_AUTOPSY_TABLE_HEAD", "autopsy_table", "transport_point")
        + Thing("DLC_OBJECT_AUTOPSY_TABLE_LEGS", "autopsy_table_legs")
        + "<GameDBCompositeObject ID=\"DLC_COMPOSITE_OBJECT_AUTOPSY_TABLE\"><Parts><GameDBCompositeObjectPart><TileOffset><m_x>0</m_x><m_y>0</m_y></TileOffset><ObjectRef>DLC_OBJECT_AUTOPSY_TABLE_HEAD</ObjectRef></GameDBCompositeObjectPart>"
        + "<GameDBCompositeObjectPart><TileOffset><m_x>0</m_x><m_y>1</m_y></TileOffset><ObjectRef>DLC_OBJECT_AUTOPSY_TABLE_LEGS</ObjectRef></GameDBCompositeObjectPart></Parts><Tags><Tag>autopsy_table</Tag></Tags></GameDBCompositeObject>"
        + Thing("DLC_OBJECT_XRAY_VIEWER", "xray_viewer")
        + "<GameDBExamination ID=\"EXM_AUTOPSY\"><Procedure><ProcedureScript>DLCProcedureScriptAutopsy</ProcedureScript><RequiredDoctorQualificationList><SkillRef>SKILL_DOC_QUALIF_GENERAL_MEDICINE</SkillRef></RequiredDoctorQualificationList>"
        + "<RequiredRoomTags><Tag>autopsy_room</Tag></RequiredRoomTags><RequiredEquipmentList><RequiredEquipment><Tag>autopsy_table</Tag></RequiredEquipment><RequiredEquipment><Tag>autopsy_table_legs</Tag></RequiredEquipment>"
        + "<RequiredEquipment><Tag>surgery_sink</Tag></RequiredEquipment><RequiredEquipment><Tag>scrubs_shelf</Tag></RequiredEquipment><RequiredEquipment><Tag>xray_viewer</Tag></RequiredEquipment></RequiredEquipmentList>"
        + "<BedPositionsStaff><MainSurgeonPosition>BODY_LEFT</MainSurgeonPosition></BedPositionsStaff></Procedure><DurationHours>1</DurationHours></GameDBExamination>"
        + Tweakable("TWEAKABLE_AUTOSPY_TIME_CONSTANT", 10) + Tweakable("TWEAKABLE_AUTOPSY_DIAGNOSIS_PAY_PERCENTAGE", 25) + Tweakable("TWEAKABLE_AUTOPSY_SKILL_POINTS", 5)
        + Notification("NOTIF_PATIENT_ON_PATHOLOGY") + Notification("NOTIF_AUTOPSY_FINISHED")
        + "<GameDBSoundEvent ID=\"SFX_ENV_PATIENT_UNDRESS\">" + Silence + "</GameDBSoundEvent><GameDBSoundEvent ID=\"SFX_ENV_PATIENT_DRESS\">" + Silence + "</GameDBSoundEvent>"
        + Clothing("CLTHSTL_MALE_PATHOLOGIST", "GENDER_MALE") + Clothing("CLTHSTL_FEMALE_PATHOLOGIST", "GENDER_FEMALE");

    static string Float(string id, float value)
    {
        return "<GameDBTweakableFloat ID=\"" + id + "\"><Value>" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</Value></GameDBTweakableFloat>";
    }

    // Training: the administrative department's classroom with a projection screen, the training
    // procedure (a chair to sit on first), its cost, one hour's session and its gain.
    static readonly string sm_training = sm_base + "<GameDBDepartment ID=\"DLC_DPT_PATHOLOGY\"/>"
        + "<GameDBRoomType ID=\"DLC_ROOM_TYPE_CLASSROOM\"><Tags><Tag>classroom</Tag></Tags></GameDBRoomType>"
        + Thing("DLC_OBJECT_BEAMER_SCREEN", "ui_beamer_screen")
        + "<GameDBProcedure ID=\"DLC_ADMIN_STAFF_TRAINING\"><ProcedureScript>DLCProcedureTraining</ProcedureScript><RequiredRoomTags><Tag>classroom</Tag></RequiredRoomTags>"
        + "<RequiredEquipmentList><RequiredEquipment><Tag>sitting</Tag></RequiredEquipment></RequiredEquipmentList></GameDBProcedure>"
        + Tweakable("DLC_TRAINING_COST", 500) + Tweakable("DLC_TRAINING_TIME_HOURS", 1) + Tweakable("DLC_TRAINING_TIME_HOURS_FAST_LEARNER", 1)
        + Float("DLC_TRAINING_HOURLY_IMPROVEMENT", 0.05f) + Float("DLC_TRAINING_HOURLY_IMPROVEMENT_FAST_LEARNER", 0.05f) + Float("DLC_TRAINING_NEGATIVE_PERK_LOST_PROBABILITY", 0f)
        + Notification("NOTIF_TRAINING_FINISHED") + Notification("NOTIF_TRAINING_FULL")
        + "<GameDBSpeechBubble ID=\"BUBBLE_THRILLED\"/><GameDBSpeechBubble ID=\"BUBBLE_BORED\"/>";

    // The pharmacy: the administrative department's pharmacy (its lab specialists' qualification
    // the science education, its pharmacologists offered for hire), the pharmacist's role and
    // procedure, and an emergency condition whose pills are picked up there (never drawn at
    // random).
    static readonly string sm_pharmacy = Tweakable("DLC_ADMIN_PATHOLOGY_ENABLED", 1)
        + "<GameDBDepartment ID=\"DLC_DPT_ADMINISTRATIVE\"><LabQualification>SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION</LabQualification><NoSpecificStaffRequired>true</NoSpecificStaffRequired></GameDBDepartment>"
        + sm_worldEvent + "<GameDBDepartment ID=\"DLC_DPT_PATHOLOGY\"/>"
        + "<GameDBRoomType ID=\"DLC_ROOM_TYPE_PHARMACY\"><AcceptsOutpatients>true</AcceptsOutpatients><AccessRights>PATIENT</AccessRights><Tags><Tag>pharmacy</Tag><Tag>lab_specialist_workspace</Tag></Tags></GameDBRoomType>"
        + "<GameDBSkill ID=\"DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY\"/>"
        + "<GameDBEmployeeRole ID=\"EMPL_ROLE_PHARMACIST\"><FlagBit>1024</FlagBit><AllowedOccupations><OccupationRef>OCCUPATION_LAB_SPECIALIST</OccupationRef></AllowedOccupations><RequiredSkills><SkillRef>DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY</SkillRef></RequiredSkills></GameDBEmployeeRole>"
        + "<GameDBProcedure ID=\"DLC_ADMIN_CONTROL_PROCEDURE_PHARMACY\"><ProcedureScript>DLCProcedureScriptPharmacy</ProcedureScript><RequiredStatLabQualificationRef>DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY</RequiredStatLabQualificationRef><EmployeeRoleRef>EMPL_ROLE_PHARMACIST</EmployeeRoleRef></GameDBProcedure>"
        + "<GameDBTweakableFloat ID=\"TWEAKABLE_PHARMACY_WARNING_WAIT\"><Value>2</Value></GameDBTweakableFloat><GameDBTweakableFloat ID=\"TWEAKABLE_PHARMACY_MAX_WAIT\"><Value>4</Value></GameDBTweakableFloat>"
        + "<GameDBTweakableFloat ID=\"TWEAKABLE_PHARMACOLOGIST_FREE_TIME_DELAY\"><Value>1</Value></GameDBTweakableFloat>"
        + Notification("NOTIF_LONG_WAIT_IN_PHARMACY") + Notification("NOTIF_LEAVING_PHARMACY") + Notification("NOTIF_NOT_PHARMACY_FULL")
        + "<GameDBSatisfactionModifier ID=\"DLC_PHARMACY_VISITED\"><Value>5</Value></GameDBSatisfactionModifier><GameDBSatisfactionModifier ID=\"DLC_PHARMACY_LONG_WAIT\"><Value>-10</Value></GameDBSatisfactionModifier>"
        + "<GameDBSpeechBubble ID=\"BUBBLE_PILLS\"/><GameDBSpeechBubble ID=\"BUBBLE_HAPPY\"/>"
        + "<GameDBTreatment ID=\"TRT_DLC_PHARMACY_PILLS\"><Procedure><ProcedureScript>ProcedureScriptTreatmentRestAtHome</ProcedureScript><RequiredSkillsToPrescribe><SkillRef>SKILL_DOC_QUALIF_GENERAL_MEDICINE</SkillRef></RequiredSkillsToPrescribe><RequiredDoctorQualificationList><SkillRef>SKILL_DOC_QUALIF_GENERAL_MEDICINE</SkillRef></RequiredDoctorQualificationList><RequiredRoomTags><Tag>doctor_workspace</Tag></RequiredRoomTags></Procedure>"
        + "<Cost>120</Cost><PharmacyPickup>true</PharmacyPickup><SuccessRatePercent>100</SuccessRatePercent></GameDBTreatment>"
        + "<GameDBSymptom ID=\"SYM_DLC_SORE_THROAT\"><DepartmentRef>DPT_EMERGENCY</DepartmentRef><Hazard>Low</Hazard><Visible>true</Visible><PatientComplains>true</PatientComplains><IsMainSymptom>true</IsMainSymptom><PatientMobility>MOBILE</PatientMobility><Examinations><ExaminationRef>EXM_INTERVIEW</ExaminationRef></Examinations><Treatments><TreatmentRef>TRT_DLC_PHARMACY_PILLS</TreatmentRef></Treatments></GameDBSymptom>"
        + "<GameDBMedicalCondition ID=\"DIA_DLC_SORE_THROAT\"><Duration>3</Duration><Symptoms><GameDBSymptomRules><ProbabilityPercent>100</ProbabilityPercent><GameDBSymptomRef>SYM_DLC_SORE_THROAT</GameDBSymptomRef></GameDBSymptomRules></Symptoms><Examinations><ExaminationRef>EXM_INTERVIEW</ExaminationRef></Examinations>"
        + "<Treatments><TreatmentRef>TRT_DLC_PHARMACY_PILLS</TreatmentRef></Treatments><OccurrenceRef>OCCURRENCE_SCRIPTED</OccurrenceRef><DepartmentRef>DPT_EMERGENCY</DepartmentRef><InsurancePayment>300</InsurancePayment><Tags><Tag>clinic</Tag></Tags></GameDBMedicalCondition>";

    // In the test's own domain (DatabaseTests.Isolated): boots on the add-on's records, runs the
    // job, and fails on an exception or a record missing from the database in the log.
    static void RunWithAddon(string records, Action job)
    {
        HelicopterTests.BootWithAddon(new[] { "Addons/AdminPathology/Database/AdminPathology.xml", records });
        SandboxTests.RunLogged(job);
        Assert.DoesNotContain("in game DB", DatabaseTests.sm_log.ToString());
    }

    static void Click(GameObject button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    // The pathology department beside DeathTests' ICU: its ward with a morgue table and a
    // stretcher, a nurses' station with a transfer nurse, an on-call room with a doctor, and the
    // autopsy room.
    static Department BuildPathology()
    {
        Department pathology = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"));
        Hospital.Instance.SelectDepartment(pathology);
        MapEditorController.sm_instance.FillFloor(new Vector2i(31, 6), new Vector2i(50, 27), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 8), new Vector2i(48, 24), true);
        PatientVisitTests.Room("DLC_ROOM_TYPE_PATHOLOGY_WARD", 34, 18, 38, 22);
        PatientVisitTests.Room("ROOM_TYPE_NURSES_STATION", 40, 18, 42, 22);
        PatientVisitTests.Room("ROOM_TYPE_ON_CALL_ROOM", 44, 18, 47, 22);
        PatientVisitTests.Room("DLC_ROOM_TYPE_AUTOPSY_ROOM", 34, 10, 42, 16);
        PatientVisitTests.Object("DLC_COMPOSITE_OBJECT_MORGUE_TABLE", 35, 20, Direction.NW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 37, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_NURSES_DESK", 41, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 45, 20, Direction.SW);
        PatientVisitTests.Object("OBJECT_SURGERY_SINK", 35, 11, Direction.SW);
        PatientVisitTests.Object("OBJECT_SCRUBS_SHELF", 37, 11, Direction.SW);
        PatientVisitTests.Object("DLC_OBJECT_XRAY_VIEWER", 39, 11, Direction.SW);
        // The table, turned to SW as the player's R key turns it (SurgeryTests' operating table).
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingObject, "DLC_COMPOSITE_OBJECT_AUTOPSY_TABLE");
        for (int i = 0; i < 3; i++)
            MapEditorController.sm_instance.Rotate90ClockWise();
        MapEditorUIController.Instance.m_objectPlacementPosition = new Vector2i(38, 14);
        MapEditorController.sm_instance.UpdateObject(Direction.SW);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[pathology.GetDepartmentType()];
        PatientVisitTests.Hire(pathology, candidates.m_availableSpecialistNurses, 41, 20);
        PatientVisitTests.Hire(pathology, candidates.m_availableNormalDoctors, 45, 21);
        return pathology;
    }

    // J36's autopsy: DeathTests' patient dies in the ICU; his body is carried to the pathology
    // ward's morgue table (NOTIF_PATIENT_ON_PATHOLOGY). The player schedules the autopsy from his
    // panel; the body is carried to the autopsy table, the pathology doctor diagnoses him there
    // and bills his insurer TWEAKABLE_AUTOPSY_DIAGNOSIS_PAY_PERCENTAGE of his payment, and the body
    // goes back to the morgue table to be disposed of.
    [Fact]
    public void ADeadPatientsAutopsyDiagnosesHimAndPays()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_pathology, Autopsy));
    }

    // DeathTests' patient dies in the ICU beside the pathology department; his body is carried to
    // the morgue table, and the bed he died in is freed.
    static Entity DeadOnTheMorgueTable(out Department pathology)
    {
        DeathTests.StartWithIcu();
        pathology = BuildPathology();
        Entity patient = CollapseTests.WalkIn("DIA_ARRHYTHMIA", 2, 3000);
        Assert.True(pathology.HasWorkingHospitalization());
        HospitalizationComponent hospitalization = patient.GetComponent<HospitalizationComponent>();
        BehaviorPatient behavior = patient.GetComponent<BehaviorPatient>();
        var states = new HashSet<HospitalizationState>();
        TileObject icuBed = null;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            states.Add(hospitalization.m_state.m_hospitalizationState);
            if (!hospitalization.m_state.m_dead && hospitalization.m_state.m_bed != null && hospitalization.m_state.m_bed.GetEntity() != null && hospitalization.m_state.m_bed.GetEntity().HasTag("hospitalization"))
                icuBed = hospitalization.m_state.m_bed.GetEntity();
            return hospitalization.m_state.m_hospitalizationState == HospitalizationState.WaitingForAutopsy || EngineLoop.ExceptionCount > 0;
        }, 5000), string.Join(",", states));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        // The bed he died in is free for the next patient.
        Assert.Null(icuBed.Owner);
        Assert.Null(icuBed.User);
        Assert.Contains(HospitalizationState.BeingTransportedToMorgue, states);
        Assert.Equal(pathology, behavior.GetDepartment());
        Assert.True(hospitalization.m_state.m_bed.GetEntity().HasTag("morgue_table"));
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_PATIENT_ON_PATHOLOGY");
        return patient;
    }

    static void Autopsy()
    {
        UnityEngine.Random.InitState(31);
        Department pathology;
        Entity patient = DeadOnTheMorgueTable(out pathology);
        HospitalizationComponent hospitalization = patient.GetComponent<HospitalizationComponent>();
        BehaviorPatient behavior = patient.GetComponent<BehaviorPatient>();
        var states = new HashSet<HospitalizationState>();

        // The player opens the body's panel: the autopsy is the one examination it offers.
        StaffingTests.ClickCharacter(patient);
        CharacterPanelPatientPanelController panel = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>();
        Assert.Equal(patient, CharacterPanelController.Instance.Character);
        Click(panel.m_availableExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(0).gameObject);
        Assert.Equal("EXM_AUTOPSY", patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Single().m_examination.Entry.DatabaseID.ToString());

        int income = pathology.m_departmentPersistentData.m_todaysStatistics.m_incomeHospitalization;
        var steps = new HashSet<string>();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            states.Add(hospitalization.m_state.m_hospitalizationState);
            ProcedureScript script = patient.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
            if (script is DLCProcedureScriptAutopsy)
                steps.Add(script.m_stateData.m_state);
            return hospitalization.m_state.m_hospitalizationState == HospitalizationState.WaitingToBeDisposed || EngineLoop.ExceptionCount > 0;
        }, 5000), string.Join(",", states) + " / " + string.Join(",", steps));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        Assert.Subset(states, new HashSet<HospitalizationState> { HospitalizationState.BeingTransportedToAutopsy, HospitalizationState.HavingAutopsy });
        Assert.Subset(steps, new HashSet<string> { DLCProcedureScriptAutopsy.STATE_DOING_AUTOPSY, DLCProcedureScriptAutopsy.STATE_USING_VIEWER, DLCProcedureScriptAutopsy.STATE_DOCTOR_REWASHING_HANDS });
        Assert.True(hospitalization.m_state.m_hadAutopsy);
        Assert.Equal("DIA_ARRHYTHMIA", behavior.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.Equal(income + behavior.GetInsurancePayment(true) * 25 / 100, pathology.m_departmentPersistentData.m_todaysStatistics.m_incomeHospitalization);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_AUTOPSY_FINISHED");
        Assert.True(hospitalization.m_state.m_bed.GetEntity().HasTag("morgue_table"));
        SandboxTests.ExitToMenu();
    }

    // A body the player does not want autopsied: its panel's send-away button reads "dispose of
    // body" and sends it away at once (no confirmation): it leaves the morgue table free and
    // fades out, with no autopsy and no payment.
    [Fact]
    public void ABodyDisposedOfFromItsPanelFreesTheMorgueTable()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_pathology, Dispose));
    }

    static void Dispose()
    {
        UnityEngine.Random.InitState(36);
        Department pathology;
        Entity patient = DeadOnTheMorgueTable(out pathology);
        HospitalizationComponent hospitalization = patient.GetComponent<HospitalizationComponent>();
        TileObject table = hospitalization.m_state.m_bed.GetEntity();
        int income = pathology.m_departmentPersistentData.m_todaysStatistics.m_incomeHospitalization;
        StaffingTests.ClickCharacter(patient);
        Assert.Equal(patient, CharacterPanelController.Instance.Character);
        EngineLoop.RunFrame();
        CharacterPanelPatientPanelController panel = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>();
        Assert.Equal("TOOLTIP_DISPOSE_OF_BODY", panel.m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().m_toolTipTextLocalizationID);
        Click(panel.m_buttonSendToAnotherHospital);
        Assert.False(panel.m_confirmSendToAnotherHospitalPanel.activeSelf);
        Assert.True(patient.GetComponent<BehaviorPatient>().m_state.m_sentAway);
        Assert.True(EngineLoop.RunUntil(() => hospitalization.m_state.m_hospitalizationState == HospitalizationState.Dead || EngineLoop.ExceptionCount > 0, 200));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        Assert.Null(table.Owner);
        Assert.False(hospitalization.m_state.m_hadAutopsy);
        Assert.Equal(income, pathology.m_departmentPersistentData.m_todaysStatistics.m_incomeHospitalization);
        Assert.True(EngineLoop.RunUntil(() => patient.GetComponent<AnimModelComponent>().m_state.m_fadeState == FadeState.FADED_OUT, 400));
        SandboxTests.ExitToMenu();
    }

    // J34's training: the emergency clinic's doctor, the administrative department's classroom
    // beside it. The player opens the doctor's panel and clicks his qualification's training
    // button: the training's cost is spent, the doctor goes to the classroom for his session, and
    // his skill is raised by the session's gain (NOTIF_TRAINING_FINISHED).
    [Fact]
    public void ADoctorSentToTrainingStudiesInTheClassroomAndImproves()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_training, Training));
    }

    // The administrative department's classroom beside the emergency clinic: a projection screen
    // and a chair facing it.
    static void BuildClassroom()
    {
        Department administrative = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
        Hospital.Instance.SelectDepartment(administrative);
        MapEditorController.sm_instance.FillFloor(new Vector2i(31, 1), new Vector2i(42, 14), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 4), new Vector2i(40, 12), true);
        PatientVisitTests.Room("DLC_ROOM_TYPE_CLASSROOM", 33, 5, 39, 11);
        PatientVisitTests.Object("DLC_OBJECT_BEAMER_SCREEN", 36, 6, Direction.SW);
        PatientVisitTests.Object("OBJECT_CHAIR", 36, 9, Direction.NE);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
    }

    // The training button of the selected employee's first qualification.
    static GameObject TrainingButton()
    {
        CharacterPanelSkillPanelController skills = CharacterPanelController.Instance.m_employeePanel.GetComponent<CharacterPanelSkillPanelController>();
        return skills.m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>(0).m_trainingButton;
    }

    static void Training()
    {
        UnityEngine.Random.InitState(34);
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
        BuildClassroom();
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        EngineLoop.RunFrames(20);

        EmployeeComponent employee = doctor.GetComponent<EmployeeComponent>();
        Skill skill = employee.m_state.m_skillSet.m_qualifications[0];
        float level = skill.m_level;
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        StaffingTests.ClickCharacter(doctor);
        Assert.Equal(doctor, CharacterPanelController.Instance.Character);
        EngineLoop.RunFrame();
        GameObject button = TrainingButton();
        Assert.True(button.activeSelf);
        Click(button);
        Assert.True(employee.IsTrainedInSkill(skill));
        Assert.Equal(balance - 500, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Assert.Equal(500, Hospital.Instance.m_state.m_dailyStatistics.m_expensesTraining);

        var steps = new HashSet<string>();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            ProcedureScript script = doctor.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
            if (script is DLCProcedureTraining)
                steps.Add(script.m_stateData.m_state);
            return !employee.ShouldGoToTraining() || EngineLoop.ExceptionCount > 0;
        }, 3000), string.Join(",", steps));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        Assert.Contains(DLCProcedureTraining.STATE_STAFF_WATCHING_BEAMER, steps);
        Assert.Equal(Math.Min(5f, level + 0.2f), skill.m_level, 3);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_TRAINING_FINISHED");
        SandboxTests.ExitToMenu();
    }

    // The janitors' specializations: the administrative department offers janitor managers and
    // vendors for hire, and the manager works at a desk in the janitors' office.
    static readonly string sm_janitors = Tweakable("DLC_ADMIN_PATHOLOGY_ENABLED", 1)
        + "<GameDBDepartment ID=\"DLC_DPT_ADMINISTRATIVE\"><NoSpecificStaffRequired>true</NoSpecificStaffRequired></GameDBDepartment>"
        + sm_worldEvent + "<GameDBDepartment ID=\"DLC_DPT_PATHOLOGY\"/>"
        + "<GameDBSkill ID=\"DLC_SKILL_JANITOR_SPEC_VENDOR\"/><GameDBSkill ID=\"DLC_SKILL_JANITOR_SPEC_MANAGER\"/>"
        + "<GameDBRoomType ID=\"DLC_ROOM_TYPE_JANITOR_ADMIN\"><Tags><Tag>janitor_workspace</Tag><Tag>janitor_admin_workplace</Tag></Tags></GameDBRoomType>"
        + Tweakable("TWEAKABLE_JANITOR_MANAGER_CLEANING_BONUS_PERCENT", 50);

    // J34/J39 with the janitors' specializations: the emergency clinic's janitor (StaffDayTests'
    // janitor's room), and a janitor manager hired into the administrative department's janitors'
    // office. The manager becomes every janitor's supervisor, and the janitor cleans a dirty tile
    // faster by TWEAKABLE_JANITOR_MANAGER_CLEANING_BONUS_PERCENT per manager's level. On the
    // manager's skill panel his specialization offers the two janitors' ones; the player picks
    // the vendor.
    [Fact]
    public void AJanitorManagerSupervisesTheJanitorsAndSpeedsTheirCleaning()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_janitors, JanitorManager));
    }

    static void JanitorManager()
    {
        UnityEngine.Random.InitState(39);
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor);
        GameDBFloorType grass = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS");
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 1), new Vector2i(95, 18), grass);
        MapEditorController.sm_instance.FillFloor(new Vector2i(4, 4), new Vector2i(5, 5), grass, true);
        PatientVisitTests.Room("ROOM_TYPE_CLEANING_CLOSET", 12, 12, 15, 14);
        PatientVisitTests.Object("OBJECT_JANITOR_LOCKER", 13, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_JANITOR_CART", 14, 13, Direction.SW);
        Entity janitor = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()].m_availableNormalJanitors, 13, 12);

        Department administrative = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
        Hospital.Instance.SelectDepartment(administrative);
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 4), new Vector2i(40, 12), true);
        PatientVisitTests.Room("DLC_ROOM_TYPE_JANITOR_ADMIN", 33, 5, 39, 11);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 35, 6, Direction.SW);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
        Entity manager = PatientVisitTests.Hire(administrative, HiringManager.Instance.m_availableCharacters[administrative.GetDepartmentType()].m_availableManagerJanitors, 36, 8);
        EmployeeComponent managerEmployee = manager.GetComponent<EmployeeComponent>();
        Assert.Equal("DLC_SKILL_JANITOR_SPEC_MANAGER", managerEmployee.m_state.m_skillSet.m_specialization1.m_gameDBSkill.Entry.DatabaseID.ToString());
        Assert.Equal(manager, Hospital.Instance.GetJanitorManager());
        Assert.Equal(manager, janitor.GetComponent<EmployeeComponent>().m_state.m_supervisor.GetEntity());

        // A waiting room tile as the feet of many patients leave it; the janitor mops it with the
        // manager's bonus.
        Tile tile = Hospital.Instance.GetGroundFloor().m_mapPersistentData.m_tiles[20, 8];
        tile.m_dirtLevel = 50f;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        BehaviorJanitor behavior = janitor.GetComponent<BehaviorJanitor>();
        EmployeeComponent janitorEmployee = janitor.GetComponent<EmployeeComponent>();
        float cleaning = 8f - janitorEmployee.GetSkillLevel("SKILL_JANITOR_QUALIF_EFFICIENCY");
        float mopping = 0f;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            if (behavior.m_state.m_janitorState == BehaviorJanitorState.Cleaning && janitor.GetComponent<WalkComponent>().GetCurrentTile() == new Vector2i(20, 8))
                mopping = behavior.m_state.m_cleaningTime;
            return tile.m_dirtLevel == 0f || EngineLoop.ExceptionCount > 0;
        }, 300));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        if (janitor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_CHEMIST"))
            cleaning /= 1.5f;
        Assert.Equal(cleaning / (1f + managerEmployee.m_state.m_level * 0.333f * 0.01f * 50), mopping, 3);

        // The manager's panel: his specialization's picker offers the vendor and the manager.
        StaffingTests.ClickCharacter(manager);
        Assert.Equal(manager, CharacterPanelController.Instance.Character);
        EngineLoop.RunFrame();
        CharacterPanelSkillPanelController skills = CharacterPanelController.Instance.m_employeePanel.GetComponent<CharacterPanelSkillPanelController>();
        skills.m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.Invoke();
        Assert.True(skills.m_selectFirstSpecializationPanel.activeSelf);
        EngineLoop.RunFrame();
        Button[] choices = skills.m_selectFirstSpecializationPanel.GetComponentsInChildren<Button>();
        Assert.Equal(2, choices.Length);
        choices[0].onClick.Invoke();
        Assert.Equal("DLC_SKILL_JANITOR_SPEC_VENDOR", managerEmployee.m_state.m_skillSet.m_specialization1.m_gameDBSkill.Entry.DatabaseID.ToString());
        EngineLoop.RunFrames(2);
        SandboxTests.ExitToMenu();
    }

    // Training needs a classroom: without one the training button does nothing (nothing queued,
    // nothing spent); once the classroom is built the panel binds it and the same click queues
    // the training and spends its cost.
    [Fact]
    public void TrainingWaitsForAClassroom()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_training, TrainingWithoutClassroom));
    }

    static void TrainingWithoutClassroom()
    {
        UnityEngine.Random.InitState(340);
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
        EngineLoop.RunFrames(20);
        EmployeeComponent employee = doctor.GetComponent<EmployeeComponent>();
        Skill skill = employee.m_state.m_skillSet.m_qualifications[0];
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        StaffingTests.ClickCharacter(doctor);
        Assert.Equal(doctor, CharacterPanelController.Instance.Character);
        EngineLoop.RunFrame();
        Assert.True(TrainingButton().activeSelf);
        Click(TrainingButton());
        Assert.False(employee.IsTrainedInSkill(skill));
        Assert.Equal(balance, Hospital.Instance.m_state.m_budget.m_currentBalance);

        BuildClassroom();
        balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        EngineLoop.RunFrames(2);
        Assert.Equal(doctor, CharacterPanelController.Instance.Character);
        Click(TrainingButton());
        Assert.True(employee.IsTrainedInSkill(skill));
        Assert.Equal(balance - 500, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // J35's pharmacy: beside the emergency clinic the administrative department's pharmacy and its
    // pharmacist (StartWithPharmacy). A patient whose treatment is pills picked up at the pharmacy
    // is diagnosed and prescribed them in the office, goes to the pharmacy instead of leaving, is
    // served by the pharmacist and pays the pills' cost to the administrative department. The
    // pharmacist's role is switched off and on from his panel.
    [Fact]
    public void APatientWithAPrescriptionBuysHisPillsAtThePharmacy()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_pharmacy, Pharmacy));
    }

    // The emergency clinic and, beside it, the administrative department's pharmacy (a desk, a
    // chair to wait on) with a pharmacologist hired there, who takes the pharmacist's role.
    static Entity StartWithPharmacy(out Department administrative)
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
        administrative = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
        Hospital.Instance.SelectDepartment(administrative);
        MapEditorController.sm_instance.FillFloor(new Vector2i(31, 1), new Vector2i(42, 14), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 4), new Vector2i(40, 12), true);
        PatientVisitTests.Room("DLC_ROOM_TYPE_PHARMACY", 33, 5, 39, 11);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 35, 6, Direction.SW);
        PatientVisitTests.Object("OBJECT_CHAIR", 37, 9, Direction.SW);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[administrative.GetDepartmentType()];
        Entity pharmacist = PatientVisitTests.Hire(administrative, candidates.m_availablePharmacologists, 36, 8);
        Assert.True(pharmacist.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PHARMACIST")));
        return pharmacist;
    }

    // A patient with the condition whose pills are picked up at the pharmacy, at the fastest speed.
    static BehaviorPatient PrescribedPatient()
    {
        Floor floor = Hospital.Instance.GetGroundFloor();
        Entity patient = SolrelixEntityFactory.CreateCharacterPatient(floor, MapScriptInterface.Instance.GetRandomSpawnPosition(), Database.Instance.GetEntry<GameDBMedicalCondition>("DIA_DLC_SORE_THROAT"), PatientMobility.MOBILE, null);
        floor.AddCharacter(patient);
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        return patient.GetComponent<BehaviorPatient>();
    }

    // The pharmacist's panel's role row: the item that switches the pharmacist's role off (another
    // item's click is undone). Returns its index.
    static int SwitchOffThePharmacistsRole(Entity pharmacist)
    {
        StaffingTests.ClickCharacter(pharmacist);
        Assert.Equal(pharmacist, CharacterPanelController.Instance.Character);
        EngineLoop.RunFrame();
        GameDBEmployeeRole role = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PHARMACIST");
        EmployeeComponent employee = pharmacist.GetComponent<EmployeeComponent>();
        SegmentController roles = PharmacistsRoles();
        return Enumerable.Range(0, employee.GetRoleCount()).First(i =>
        {
            roles.GetItemComponent<Button>(i).onClick.Invoke();
            bool switchedOff = !employee.HasRole(role);
            if (!switchedOff)
                roles.GetItemComponent<Button>(i).onClick.Invoke();
            return switchedOff;
        });
    }

    static SegmentController PharmacistsRoles()
    {
        return CharacterPanelController.Instance.m_employeePanel.GetComponent<CharacterPanelRolesPanelController>().m_rolesSegmentStatic.GetComponent<SegmentController>();
    }

    static void Pharmacy()
    {
        UnityEngine.Random.InitState(35);
        Department administrative;
        Entity pharmacist = StartWithPharmacy(out administrative);
        BehaviorPatient behavior = PrescribedPatient();
        int income = administrative.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic;
        var states = new HashSet<PatientState>();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            states.Add(behavior.m_state.m_patientState);
            return (states.Contains(PatientState.BuyingMedicine) && behavior.m_state.m_patientState == PatientState.Leaving) || EngineLoop.ExceptionCount > 0;
        }, 4000), string.Join(",", states));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        Assert.Equal("DIA_DLC_SORE_THROAT", behavior.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.True(states.Contains(PatientState.WaitingSittingInPharmacy) || states.Contains(PatientState.WaitingStandingInPharmacy), string.Join(",", states));
        Assert.Equal(income + 120, administrative.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic);
        Assert.Null(pharmacist.GetComponent<BehaviorLabSpecialist>().CurrentPatient);

        // The administrative department's roles on the pharmacist's panel: his role row's
        // pharmacist item switches the role off and on.
        int slot = SwitchOffThePharmacistsRole(pharmacist);
        Assert.Null(behavior.FindAnyPharmacist());
        EngineLoop.RunFrame();
        PharmacistsRoles().GetItemComponent<Button>(slot).onClick.Invoke();
        Assert.True(pharmacist.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PHARMACIST")));
        Assert.Equal(pharmacist, behavior.FindAnyPharmacist());
        SandboxTests.ExitToMenu();
    }

    // The pharmacy's long wait: the patient is on his way to the pharmacy when the player switches
    // the pharmacist's role off. He waits in the pharmacy (NOTIF_LONG_WAIT_IN_PHARMACY after
    // TWEAKABLE_PHARMACY_WARNING_WAIT hours) and leaves after TWEAKABLE_PHARMACY_MAX_WAIT hours
    // without his pills (NOTIF_LEAVING_PHARMACY, the long wait's dissatisfaction), paying nothing.
    [Fact]
    public void APatientLeavesThePharmacyAfterTheLongestWait()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_pharmacy, PharmacyLongWait));
    }

    static void PharmacyLongWait()
    {
        UnityEngine.Random.InitState(350);
        Department administrative;
        Entity pharmacist = StartWithPharmacy(out administrative);
        BehaviorPatient behavior = PrescribedPatient();
        int income = administrative.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic;
        Assert.True(EngineLoop.RunUntil(() => behavior.IsOnWayToPharmacy() || EngineLoop.ExceptionCount > 0, 4000));
        SwitchOffThePharmacistsRole(pharmacist);
        var states = new HashSet<PatientState>();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            states.Add(behavior.m_state.m_patientState);
            return behavior.m_state.m_patientState == PatientState.Leaving || EngineLoop.ExceptionCount > 0;
        }, 4000), string.Join(",", states));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        Assert.DoesNotContain(PatientState.BuyingMedicine, states);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_LONG_WAIT_IN_PHARMACY");
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_LEAVING_PHARMACY");
        Assert.True(behavior.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_PHARMACY_LONG_WAIT"));
        Assert.Equal(income, administrative.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic);
        SandboxTests.ExitToMenu();
    }

    // J45/J51: with the add-on the pause menu's options show the world events' row. Switched off
    // there, no world event starts on the next day (the pause between events has run out); switched
    // on again, the next day starts one, which ends two days later.
    [Fact]
    public void TheWorldEventsOptionStopsAndRestartsWorldEvents()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_base + "<GameDBDepartment ID=\"DLC_DPT_PATHOLOGY\"/>", WorldEventsOption));
    }

    static void ToggleWorldEvents()
    {
        StaffingTests.Press(KeyCode.Escape);
        Assert.Equal(DialogType.Options, InGameMenuController.Instance.m_activeDialogType);
        OptionsController options = InGameMenuController.Instance.m_optionsPanel.GetComponent<OptionsController>();
        options.m_boolPanels.Single(p => p.m_flag.m_name == "OPTIONS_ENABLE_WORLD_EVENTS").m_boolFlagPanelButton.GetComponentInChildren<Button>().onClick.Invoke();
        StaffingTests.Press(KeyCode.Escape);
        Assert.Equal(DialogType.None, InGameMenuController.Instance.m_activeDialogType);
    }

    // The next day's start, from half an hour before midnight.
    static void RunIntoTheNextDay()
    {
        int day = DayTime.Instance.GetDay();
        DayTime.Instance.m_persistentData.m_currentTimeHours = 23.5;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => DayTime.Instance.GetDay() == day + 1, 400));
        EngineLoop.RunFrames(2);
    }

    static void WorldEventsOption()
    {
        UnityEngine.Random.InitState(45);
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        Assert.True(SettingsManager.Instance.m_gameSettings.m_enableWorldEvents.m_value);
        ToggleWorldEvents();
        Assert.False(SettingsManager.Instance.m_gameSettings.m_enableWorldEvents.m_value);
        RunIntoTheNextDay();
        Assert.True(WorldEventManager.Instance.m_state.m_globalEvent == null);
        Assert.True(WorldEventManager.Instance.m_state.m_daysLeft < 1);

        ToggleWorldEvents();
        Assert.True(SettingsManager.Instance.m_gameSettings.m_enableWorldEvents.m_value);
        RunIntoTheNextDay();
        Assert.Equal("WORLD_EVENT_INSURANCE", WorldEventManager.Instance.m_state.m_globalEvent.Entry.DatabaseID.ToString());
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_GLOBAL_EVENT");
        RunIntoTheNextDay();
        RunIntoTheNextDay();
        Assert.True(WorldEventManager.Instance.m_state.m_globalEvent == null);
        Assert.InRange(WorldEventManager.Instance.m_state.m_daysLeft, 3, 5);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_GLOBAL_EVENT_ENDED");
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
