using System;
using System.Collections.Generic;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;

// J36/J39 with the visitors add-on's data (DLC_VISITORS_ENABLED, shown only with the
// administration add-on's DLC_ADMIN_PATHOLOGY_ENABLED): a treated patient on a ward with a lounge
// gets a visitor in the visiting hours, who may buy a gift at the gift shop and meets him in the
// lounge or at his bed. No such data ships: each test writes the add-on into its own temp copy of
// StreamingAssets, in its own AppDomain (HelicopterTests.BootWithAddon).
public class VisitorsTests
{
    static string Float(string id, float value)
    {
        return "<GameDBTweakableFloat ID=\"" + id + "\"><Value>" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</Value></GameDBTweakableFloat>";
    }

    // The lounge's visit bubbles the shipped data lacks.
    static readonly string[] sm_bubbles = { "HAPPY", "GAME", "BORED", "THRILED", "SAD", "SWEATING", "UNHAPPY", "NEUTRAL", "FREETIME", "RUN", "APPLE", "SYRINGE", "PILLS", "BANANA", "GIFT", "MEAL", "DRINK" };

    // The switches, the visiting hours, the lounge (a visitor's seat facing the patient's chair),
    // the two visits, their talk times and the patient's satisfaction after them.
    static readonly string sm_visitors =
        "<GameDBTweakableInt ID=\"DLC_ADMIN_PATHOLOGY_ENABLED\"><Value>1</Value></GameDBTweakableInt>" + Float("DLC_VISITORS_ENABLED", 1)
        + "<GameDBDepartment ID=\"DLC_DPT_ADMINISTRATIVE\"><NoSpecificStaffRequired>true</NoSpecificStaffRequired></GameDBDepartment><GameDBDepartment ID=\"DLC_DPT_PATHOLOGY\"/>"
        + "<GameDBSchedule ID=\"DLC_SCHEDULE_VISITING_HOURS\"><StartTime>8</StartTime><EndTime>20</EndTime></GameDBSchedule>"
        + "<GameDBRoomType ID=\"DLC_ROOM_TYPE_LOUNGE\"><Tags><Tag>lounge</Tag></Tags></GameDBRoomType>"
        + "<GameDBObject ID=\"DLC_OBJECT_VISITOR_CHAIR\"><TextureRef>ASSET_TEX_OBJECTS_SMALL</TextureRef><Placement>INDOORS</Placement><AccessPositions><AccessPosition><m_x>0</m_x><m_y>1</m_y></AccessPosition></AccessPositions>"
        + "<UseAnimationsStart><Animation>sit_in</Animation></UseAnimationsStart><UseAnimations><Animation>sit_idle</Animation></UseAnimations><UseAnimationsEnd><Animation>sit_out</Animation></UseAnimationsEnd><Tags><Tag>sitting</Tag><Tag>ui_visitor_seat</Tag></Tags></GameDBObject>"
        + "<GameDBProcedure ID=\"DLC_LOUNGE_VISIT\"><ProcedureScript>DLCProcedureLoungeVisit</ProcedureScript></GameDBProcedure>"
        + "<GameDBProcedure ID=\"DLC_ROOM_VISIT\"><ProcedureScript>DLCProcedureRoomVisit</ProcedureScript></GameDBProcedure>"
        + Float("TWEAKABLE_VISITOR_TALK_TIME", 10) + Float("TWEAKABLE_PATIENT_TALK_TIME", 10)
        + "<GameDBSatisfactionModifier ID=\"DLC_HAD_VISITOR\"><Value>10</Value></GameDBSatisfactionModifier><GameDBSatisfactionModifier ID=\"DLC_GOT_GIFT\"><Value>10</Value></GameDBSatisfactionModifier>"
        + "<GameDBSatisfactionModifier ID=\"DLC_DID_NOT_GET_GIFT\"><Value>-5</Value></GameDBSatisfactionModifier><GameDBSatisfactionModifier ID=\"DLC_VISIT_DID_NOT_ARRIVE\"><Value>-10</Value></GameDBSatisfactionModifier>"
        + string.Concat(sm_bubbles.Select(b => "<GameDBSpeechBubble ID=\"BUBBLE_" + b + "\"/>"));

    // The gift shop: the administrative department's shop (a workplace like the janitors'
    // office), its shelf, the vendor's specialization and the purchase.
    static readonly string sm_giftShop = GiftShopRecords(3);

    static string GiftShopRecords(float maxWait)
    {
        return sm_visitors
        + "<GameDBSkill ID=\"DLC_SKILL_JANITOR_SPEC_VENDOR\"/><GameDBSkill ID=\"DLC_SKILL_JANITOR_SPEC_MANAGER\"/>"
        + "<GameDBRoomType ID=\"DLC_ROOM_TYPE_GIFT_SHOP\"><AccessRights>PATIENT</AccessRights><Tags><Tag>gift_shop</Tag><Tag>janitor_workspace</Tag><Tag>janitor_admin_workplace</Tag></Tags></GameDBRoomType>"
        + "<GameDBObject ID=\"DLC_OBJECT_GIFT_SHELF\"><TextureRef>ASSET_TEX_OBJECTS_SMALL</TextureRef><Placement>INDOORS</Placement><AccessPositions><AccessPosition><m_x>0</m_x><m_y>1</m_y></AccessPosition></AccessPositions><Tags><Tag>ui_giftshop</Tag></Tags></GameDBObject>"
        + "<GameDBProcedure ID=\"DLC_ADMIN_CONTROL_PROCEDURE_GIFT_SHOP\"><ProcedureScript>DLCProcedureScriptGiftShop</ProcedureScript><RequiredJanitorQualificationRef>DLC_SKILL_JANITOR_SPEC_VENDOR</RequiredJanitorQualificationRef></GameDBProcedure>"
        + "<GameDBTweakableInt ID=\"TWEAKABLE_GIFT_SHOP_GIFT_PRICE\"><Value>30</Value></GameDBTweakableInt>" + Float("TWEAKABLE_GIFT_SHOP_MAX_WAIT", maxWait)
        + "<GameDBSatisfactionModifier ID=\"DLC_GIFT_NOT_BOUGHT\"><Value>-5</Value></GameDBSatisfactionModifier>";
    }

    // The infectious diseases department (staffed and built as internal medicine is), whose
    // visitors go to the patient's bed; its ward takes the normal stays, its high-priority ward
    // (not required) isolates the infectious patients.
    static readonly string sm_infectiousDepartment =
        "<GameDBTweakableInt ID=\"DLC_INFECTIOUS_DISEASES_ENABLED\"><Value>1</Value></GameDBTweakableInt>"
        + "<GameDBDepartment ID=\"DPT_INFECTIOUS_DISEASES_DEPARTMENT\"><FirstDoctorSpecialization>SKILL_DOC_SPEC_ADVANCED_DIAGNOSIS</FirstDoctorSpecialization><SecondDoctorSpecializations><SkillRef>SKILL_DOC_SPEC_GENERAL_SURGERY</SkillRef><SkillRef>SKILL_DOC_SPEC_ADVANCED_DIAGNOSIS</SkillRef><SkillRef>SKILL_DOC_SPEC_ANESTHESIOLOGY</SkillRef></SecondDoctorSpecializations><SurgerySpecialization>SKILL_DOC_SPEC_GENERAL_SURGERY</SurgerySpecialization><PatientGenerationWeight>100</PatientGenerationWeight>"
        + "<RequiredRoomsClinic><GameDBDepartmentRoomRequirement><RoomDatabaseEntryRef>ROOM_TYPE_DOCTORS_OFFICE</RoomDatabaseEntryRef><MinCount>1</MinCount></GameDBDepartmentRoomRequirement></RequiredRoomsClinic><PatientRounds/>"
        + "<RequiredRoomsHospitalization><GameDBDepartmentRoomRequirement><RoomDatabaseEntryRef>ROOM_TYPE_INPATIENT_WARD</RoomDatabaseEntryRef><MinCount>1</MinCount></GameDBDepartmentRoomRequirement><GameDBDepartmentRoomRequirement><RoomDatabaseEntryRef>ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD</RoomDatabaseEntryRef></GameDBDepartmentRoomRequirement>"
        + "<GameDBDepartmentRoomRequirement><RoomDatabaseEntryRef>ROOM_TYPE_NURSES_STATION</RoomDatabaseEntryRef><MinCount>1</MinCount></GameDBDepartmentRoomRequirement></RequiredRoomsHospitalization><VisitorsToBed>true</VisitorsToBed></GameDBDepartment>"
        + "<GameDBSymptom ID=\"SYM_DLC_FEVER\"><DepartmentRef>DPT_INFECTIOUS_DISEASES_DEPARTMENT</DepartmentRef><Hazard>Medium</Hazard><Visible>true</Visible><PatientComplains>true</PatientComplains><IsMainSymptom>true</IsMainSymptom><PatientMobility>MOBILE</PatientMobility><Examinations><ExaminationRef>EXM_INTERVIEW</ExaminationRef></Examinations><Treatments><TreatmentRef>TRT_WARD_PILLS</TreatmentRef></Treatments></GameDBSymptom>";

    // A condition of the department treated with pills on its ward (infectious or not).
    static string Condition(string id, string department, bool infectious)
    {
        return "<GameDBMedicalCondition ID=\"" + id + "\"><Duration>3</Duration><Symptoms><GameDBSymptomRules><ProbabilityPercent>100</ProbabilityPercent><GameDBSymptomRef>SYM_DLC_FEVER</GameDBSymptomRef></GameDBSymptomRules></Symptoms><Examinations><ExaminationRef>EXM_INTERVIEW</ExaminationRef></Examinations>"
            + "<Treatments><TreatmentRef>TRT_HOSPITALIZATION_NORMAL</TreatmentRef><TreatmentRef>TRT_WARD_PILLS</TreatmentRef></Treatments><OccurrenceRef>OCCURRENCE_COMMON</OccurrenceRef><DepartmentRef>" + department + "</DepartmentRef><InsurancePayment>900</InsurancePayment>"
            + (infectious ? "<BiohazardStretchers>true</BiohazardStretchers>" : "") + "</GameDBMedicalCondition>";
    }

    // With a condition of its own (never drawn elsewhere), for the visits at the bed.
    static readonly string sm_infectious = sm_visitors + sm_infectiousDepartment + Condition("DIA_DLC_FEVER", "DPT_INFECTIOUS_DISEASES_DEPARTMENT", false);

    // The infectious patient (influenza, the condition the game falls back on), the outbreak
    // rules and the outbreak's world event that infects half of the staff; and an infectious
    // condition of internal medicine, whose ward cannot isolate.
    static readonly string sm_outbreak = sm_infectiousDepartment + Condition("DIA_INF", "DPT_INFECTIOUS_DISEASES_DEPARTMENT", true)
        + Condition("DIA_DLC_INFECTIOUS_PNEUMONIA", "DPT_INTERNAL_MEDICINE_DEPARTMENT", true)
        + Float("TWEAKABLE_INFECTIOUS_PATIENT_OUTBREAK_HOURS", 4) + "<GameDBTweakableInt ID=\"TWEAKABLE_EXTENDED_OUTBREAK_DAYS\"><Value>5</Value></GameDBTweakableInt>"
        + "<GameDBWorldEvent ID=\"DLC_WORLD_EVENT_DISEASE_OUTBREAK\"><Type>MODIFIED_STAFF_EFFICIENCY</Type><ModifierMin>50</ModifierMin><ModifierMax>50</ModifierMax><DurationDaysMin>2</DurationDaysMin><DurationDaysMax>2</DurationDaysMax><SkipRandomSelection>true</SkipRandomSelection><ForceBiohazardClothes>true</ForceBiohazardClothes></GameDBWorldEvent>"
        + "<GameDBNotification ID=\"DLC_WORLD_EVENT_DISEASE_OUTBREAK\"><TextLocID>DLC_WORLD_EVENT_DISEASE_OUTBREAK</TextLocID><DefaultMessageLevel>LOG</DefaultMessageLevel><DefaultColorRef>NOTIF_COLOR_DEFAULT</DefaultColorRef></GameDBNotification>"
        + "<GameDBSatisfactionModifier ID=\"DLC_INFECTED\"><Value>-10</Value></GameDBSatisfactionModifier>"
        + Style("CLTHSTL_MALE_QUARANTINE_DOC", "MALE") + Style("CLTHSTL_FEMALE_QUARANTINE_DOC", "FEMALE")
        + Style("CLTHSTL_MALE_QUARANTINE_NURSE_LAB", "MALE") + Style("CLTHSTL_FEMALE_QUARANTINE_NURSE_LAB", "FEMALE")
        + Style("CLTHSTL_MALE_QUARANTINE_JANITOR", "MALE") + Style("CLOTHES_FEMALE_QUARANTINE_JANITOR", "FEMALE");

    // The biohazard clothes staff wear while the outbreak forces them, under the IDs the walk reads.
    static string Style(string id, string gender)
    {
        return "<GameDBClothingStyle ID=\"" + id + "\"><AllowedTops><GameDBClothesRef>CLOTHES_DEFAULT</GameDBClothesRef></AllowedTops><AllowedBottoms><GameDBClothesRef>CLOTHES_DEFAULT</GameDBClothesRef></AllowedBottoms><AllowedShoes><GameDBClothesRef>CLOTHES_DEFAULT</GameDBClothesRef></AllowedShoes>"
            + "<CompatibleGenders><GameDBGenderRef>GENDER_" + gender + "</GameDBGenderRef></CompatibleGenders><ColorRangeSettingsA>COLOR_RANGE_DEFAULT</ColorRangeSettingsA><ColorRangeSettingsB>COLOR_RANGE_DEFAULT</ColorRangeSettingsB></GameDBClothingStyle>";
    }

    static void RunWithAddon(string records, Action job)
    {
        HelicopterTests.BootWithAddon(new[] { "Addons/Visitors/Database/Visitors.xml", records });
        SandboxTests.RunLogged(job);
        Assert.DoesNotContain("in game DB", DatabaseTests.sm_log.ToString());
    }

    // CareTests' ward, and its department's lounge below it: the visitor's chair facing the
    // patient's.
    static void StartWithLounge(string department = "DPT_INTERNAL_MEDICINE_DEPARTMENT", bool patientsChair = true)
    {
        Entity nurse;
        CareTests.StartWithWard(out nurse, department);
        MapEditorController.sm_instance.FillFloor(new Vector2i(8, 17), new Vector2i(32, 26), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(10, 16), new Vector2i(30, 24), true);
        PatientVisitTests.Room("DLC_ROOM_TYPE_LOUNGE", 12, 17, 17, 21);
        PatientVisitTests.Object("DLC_OBJECT_VISITOR_CHAIR", 13, 19, Direction.SE);
        if (patientsChair)
            PatientVisitTests.Object("OBJECT_CHAIR", 14, 19, Direction.NW);
    }

    // Runs at the fastest speed until the first visitor to visit his patient is done (the states
    // of all visitors seen), giving each frame's visiting visitor to the step.
    static BehaviorVisitor RunUntilVisitor(Action<BehaviorVisitor> step, int frames, HashSet<BehaviorVisitorState> seen)
    {
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        BehaviorVisitor found = null;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                BehaviorVisitor visitor = c.GetComponent<BehaviorVisitor>();
                if (visitor == null)
                    continue;
                seen.Add(visitor.m_state.m_visitorState);
                if (found == null && visitor.m_state.m_visitorState == BehaviorVisitorState.Visiting)
                    found = visitor;
                if (found == visitor)
                    step(visitor);
            }
            return found != null && found.m_state.m_done;
        }, frames), "visitor states: " + string.Join(",", seen));
        return found;
    }

    [Fact]
    public void AHospitalizedPatientIsVisitedInTheLounge()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_visitors, LoungeVisit));
    }

    // The lounge visit: the visitor comes in the visiting hours,
    // sits on the lounge's seat, the patient leaves his bed for the chair facing it, they talk,
    // and he goes back to bed, glad of the visit but without a gift (there is no gift shop).
    static void LoungeVisit()
    {
        UnityEngine.Random.InitState(31);
        StartWithLounge();
        TileObject patientsChair = Hospital.Instance.GetGroundFloor().m_tileObjects[14, 19].m_centerObject;
        var seen = new HashSet<BehaviorVisitorState>();
        Entity patient = null;
        bool satInLounge = false;
        float arrived = -1f;
        BehaviorVisitor visitor = RunUntilVisitor(v =>
        {
            if (arrived < 0f)
                arrived = DayTime.Instance.GetDayTimeHours();
            if (v.m_state.m_visitorState == BehaviorVisitorState.Visiting)
            {
                patient = v.m_state.m_patient.GetEntity();
                satInLounge |= patient.GetComponent<WalkComponent>().IsSittingOn(patientsChair);
            }
        }, 60000, seen);
        Assert.Subset(seen, new HashSet<BehaviorVisitorState> { BehaviorVisitorState.Spawned, BehaviorVisitorState.GoingToLounge, BehaviorVisitorState.WaitingInLounge, BehaviorVisitorState.Visiting, BehaviorVisitorState.Leaving });
        Assert.InRange(arrived, 8f, 20f);
        Assert.True(satInLounge);
        Assert.True(patient.GetComponent<BehaviorPatient>().m_state.m_hadVisitor);
        Assert.True(patient.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_HAD_VISITOR"));
        Assert.True(patient.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_DID_NOT_GET_GIFT"));
        Assert.True(EngineLoop.RunUntil(() => patient.GetComponent<HospitalizationComponent>().IsInOwnBed(), 2000));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AVisitorBuysAGiftAtTheGiftShop()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_giftShop, GiftShop));
    }

    // The gift shop's vendor hired into the administrative department's shop; the visitor queues
    // there first, the vendor takes a gift from the shelf and the visitor pays the department,
    // and the patient in the lounge gets it.
    static void GiftShop()
    {
        Department administrative = StartWithGiftShop();
        int income = -1;
        var seen = new HashSet<BehaviorVisitorState>();
        Entity patient = null;
        BehaviorVisitor visitor = RunUntilVisitor(v =>
        {
            if (income < 0 && v.m_state.m_giftBought)
                income = administrative.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic;
            if (v.m_state.m_visitorState == BehaviorVisitorState.Visiting)
                patient = v.m_state.m_patient.GetEntity();
        }, 60000, seen);
        Assert.Equal(30, income);
        Assert.Subset(seen, new HashSet<BehaviorVisitorState> { BehaviorVisitorState.GoingToGiftShop, BehaviorVisitorState.WaitingInGiftShop, BehaviorVisitorState.BuyingGift, BehaviorVisitorState.GoingToLounge, BehaviorVisitorState.Visiting });
        Assert.True(visitor.m_state.m_giftBought);
        Assert.True(patient.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_GOT_GIFT"));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // The lounge with the seeded visitor, and the administrative department's gift shop with its
    // desk, shelf and a vendor hired into it.
    static Department StartWithGiftShop()
    {
        UnityEngine.Random.InitState(34);
        StartWithLounge();
        Department administrative = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
        Hospital.Instance.SelectDepartment(administrative);
        MapEditorController.sm_instance.FillFloor(new Vector2i(32, 1), new Vector2i(42, 14), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 4), new Vector2i(40, 12), true);
        PatientVisitTests.Room("DLC_ROOM_TYPE_GIFT_SHOP", 33, 5, 39, 11);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 35, 6, Direction.SW);
        PatientVisitTests.Object("DLC_OBJECT_GIFT_SHELF", 38, 6, Direction.SW);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
        PatientVisitTests.Hire(administrative, HiringManager.Instance.m_availableCharacters[administrative.GetDepartmentType()].m_availableVendorJanitors, 36, 8);
        return administrative;
    }

    [Fact]
    public void AVisitorWhoWaitsTooLongAtTheGiftShopBuysNoGift()
    {
        DatabaseTests.Isolated(() => RunWithAddon(GiftShopRecords(0) + "<GameDBNotification ID=\"NOTIF_LONG_WAIT_IN_GIFT_SHOP\"><TextLocID>NOTIF_LONG_WAIT_IN_GIFT_SHOP</TextLocID><DefaultMessageLevel>LOG</DefaultMessageLevel><DefaultColorRef>NOTIF_COLOR_DEFAULT</DefaultColorRef></GameDBNotification>", GiftNotBought));
    }

    // A gift shop whose maximum wait is none: the visitor queued at the vendor's desk has waited
    // past it before the vendor can serve him, so he goes on to the lounge without a gift (the
    // long wait noticed), pays nothing, and his patient has the visit but no gift.
    static void GiftNotBought()
    {
        Department administrative = StartWithGiftShop();
        var seen = new HashSet<BehaviorVisitorState>();
        BehaviorVisitor visitor = RunUntilVisitor(v => { }, 60000, seen);
        Entity patient = visitor.m_state.m_patient.GetEntity();
        Assert.Contains(BehaviorVisitorState.WaitingInGiftShop, seen);
        Assert.DoesNotContain(BehaviorVisitorState.BuyingGift, seen);
        Assert.False(visitor.m_state.m_giftBought);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_LONG_WAIT_IN_GIFT_SHOP");
        Assert.Equal(0, administrative.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic);
        Assert.True(patient.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_HAD_VISITOR"));
        Assert.True(patient.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_DID_NOT_GET_GIFT"));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AVisitorWithNoSeatForHisPatientLeaves()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_visitors + "<GameDBNotification ID=\"NOTIF_LOUNGE_FULL\"><TextLocID>NOTIF_LOUNGE_FULL</TextLocID><DefaultMessageLevel>LOG</DefaultMessageLevel><DefaultColorRef>NOTIF_COLOR_DEFAULT</DefaultColorRef></GameDBNotification>", LoungeFull));
    }

    // A lounge whose visitor's seat faces no seat for the patient is full: the visitor who comes
    // for him leaves, and the patient is the sadder for the visit that did not arrive.
    static void LoungeFull()
    {
        UnityEngine.Random.InitState(31);
        StartWithLounge(patientsChair: false);
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        var seen = new HashSet<BehaviorVisitorState>();
        BehaviorVisitor visitor = null;
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                if (visitor == null)
                    visitor = c.GetComponent<BehaviorVisitor>();
            }
            if (visitor != null)
                seen.Add(visitor.m_state.m_visitorState);
            return visitor != null && visitor.m_state.m_visitorState == BehaviorVisitorState.Leaving;
        }, 3000), "visitor states: " + string.Join(",", seen));
        Entity patient = visitor.m_state.m_patient.GetEntity();
        Assert.DoesNotContain(BehaviorVisitorState.Visiting, seen);
        Assert.True(patient.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_VISIT_DID_NOT_ARRIVE"));
        Assert.False(patient.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_HAD_VISITOR"));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AVisitorMeetsThePatientAtHisBed()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_infectious, RoomVisit));
    }

    // In a department whose visitors go to the bed, the visitor waits in the lounge, then walks to
    // the patient's bed in the ward; the patient stays in it.
    static void RoomVisit()
    {
        UnityEngine.Random.InitState(36);
        StartWithLounge("DPT_INFECTIOUS_DISEASES_DEPARTMENT");
        var seen = new HashSet<BehaviorVisitorState>();
        Entity patient = null;
        bool inWard = false, inBed = true;
        BehaviorVisitor visitor = RunUntilVisitor(v =>
        {
            if (v.m_state.m_visitorState == BehaviorVisitorState.Visiting)
            {
                patient = v.m_state.m_patient.GetEntity();
                Room room = MapScriptInterface.Instance.GetRoomAt(v.GetComponent<WalkComponent>());
                inWard |= room != null && room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString() == "ROOM_TYPE_INPATIENT_WARD";
                inBed &= patient.GetComponent<HospitalizationComponent>().IsInOwnBed();
            }
        }, 60000, seen);
        Assert.Equal("DIA_DLC_FEVER", patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString());
        Assert.Subset(seen, new HashSet<BehaviorVisitorState> { BehaviorVisitorState.WaitingInLounge, BehaviorVisitorState.Visiting, BehaviorVisitorState.Leaving });
        Assert.True(inWard);
        Assert.True(inBed);
        Assert.True(patient.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_HAD_VISITOR"));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AnInfectiousPatientIsIsolatedAndTreated()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_outbreak, Isolation));
    }

    // The infectious department's ward and its isolation room (a high-priority ward, free): the
    // influenza patient admitted to the ward is forced to isolation at once, taken there by
    // stretcher, treated and released; isolated, his stay starts no outbreak.
    static void Isolation()
    {
        Entity nurse;
        CareTests.StartWithWard(out nurse, "DPT_INFECTIOUS_DISEASES_DEPARTMENT", seed: 36);
        IsolationRoom();
        var seen = new Dictionary<Entity, HashSet<HospitalizationState>>();
        var rooms = new HashSet<string>();
        Entity patient = CareTests.RunUntilPatient(seen, c =>
        {
            MedicalCondition condition = c.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
            if (condition == null || condition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString() != "DIA_INF")
                return false;
            HospitalizationComponent h = c.GetComponent<HospitalizationComponent>();
            if (h.m_state.m_bed != null && h.IsInOwnBed())
                rooms.Add(MapScriptInterface.Instance.GetRoomAt(c.GetComponent<WalkComponent>()).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString() + " " + h.m_state.m_hospitalizationTreatment.Entry.DatabaseID);
            return h.m_state.m_hospitalizationState == HospitalizationState.Leaving;
        }, 600);
        Assert.Equal(new[] { "ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD TRT_HOSPITALIZATION_HIGH_PRIORITY", "ROOM_TYPE_INPATIENT_WARD TRT_HOSPITALIZATION_NORMAL" }, rooms.OrderBy(r => r));
        Assert.Contains(HospitalizationState.BeingTransportedBackToRoom, seen[patient]);
        Assert.True(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasBeenTreated(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue));
        Assert.False(patient.GetComponent<HospitalizationComponent>().m_state.m_outbreakTriggeredByThisPatient);
        Assert.False(WorldEventManager.Instance.HasEventForcingBiohazardClothes());
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // A high-priority ward below CareTests' ward, with a bed a stretcher reaches and a stretcher.
    static void IsolationRoom()
    {
        MapEditorController.sm_instance.FillFloor(new Vector2i(8, 17), new Vector2i(32, 26), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(10, 16), new Vector2i(30, 24), true);
        PatientVisitTests.Room("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD", 12, 17, 17, 21);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED_TRANSPORT", 14, 19, Direction.NW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 16, 19, Direction.SW);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
    }

    [Fact]
    public void AnInfectiousPatientOutsideIsolationStartsAnOutbreak()
    {
        DatabaseTests.Isolated(() => RunWithAddon(sm_outbreak, Outbreak));
    }

    // Internal medicine's ward cannot isolate: its infectious patient, raised to high priority
    // after his pills, waits for a bed there; when his stay passes the outbreak hours the
    // outbreak's world event starts and half of the staff are infected.
    static void Outbreak()
    {
        Entity nurse;
        CareTests.StartWithWard(out nurse, seed: 41);
        int staff = Hospital.Instance.m_characters.Count(c => c.GetComponent<EmployeeComponent>() != null);
        var seen = new Dictionary<Entity, HashSet<HospitalizationState>>();
        Entity patient = CareTests.RunUntilPatient(seen, c =>
        {
            MedicalCondition condition = c.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
            return condition != null && condition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString() == "DIA_DLC_INFECTIOUS_PNEUMONIA" && c.GetComponent<HospitalizationComponent>().m_state.m_outbreakTriggeredByThisPatient;
        }, 3000);
        HospitalizationComponent stay = patient.GetComponent<HospitalizationComponent>();
        Assert.Equal("TRT_HOSPITALIZATION_HIGH_PRIORITY", stay.m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString());
        Assert.True(DayTime.Instance.RealTimeSecondsToIngameTimeHours(stay.m_state.m_elapsedHospitalizationTime) > 4f);
        Assert.True(WorldEventManager.Instance.HasEventForcingBiohazardClothes());
        // Its two days, and one more for an outbreak that starts in the afternoon.
        Assert.InRange(DayTime.Instance.GetDayTimeHours(), 12f, 24f);
        Assert.Equal(3, WorldEventManager.Instance.m_state.m_daysLeft);
        // Half of the staff drawn, one may be drawn twice.
        Assert.InRange(Hospital.Instance.m_characters.Count(c => c.GetComponent<EmployeeComponent>() != null && c.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED")), 1, staff / 2);
        // While it lasts, staff walking put on the quarantine clothes (the evening's staff by 21:00).
        Assert.True(SandboxTests.RunUntil(() => Hospital.Instance.m_characters.Any(c => c.GetComponent<EmployeeComponent>() != null && c.GetComponent<WalkComponent>().m_state.m_walkState == WalkState.Walking
            && c.GetComponent<AnimModelComponent>().m_state.m_clothes.m_gameDBClothingStyle.Entry.DatabaseID.ToString().Contains("_QUARANTINE_")), 1500));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
