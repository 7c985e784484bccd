using System.Collections.Generic;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J36/J45 trauma care: an accepted crash's trauma patients, brought by the ambulance to the emergency
// department's trauma center, are stabilized at the bed by an on-call emergency surgeon.
public class TraumaTests
{
    // CrashTests' event-ready clinic with its ward a trauma center (the transport bed), and beside it
    // the emergency department's on-call room with an acute medicine doctor (the surgery role an
    // emergency doctor takes), a nurses' station with a nurse, each on both shifts, and a second
    // trauma center with a transport bed (or two rooms of the ward type given).
    static Department StartWithTraumaCenter(out Entity surgeon, string ward = "ROOM_TYPE_TRAUMA_CENTER")
    {
        Department emergency = CrashTests.StartWithEventReadyEmergency(ward);
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(40, 4), new Vector2i(59, 12), true);
        PatientVisitTests.Room("ROOM_TYPE_ON_CALL_ROOM", 41, 6, 45, 10);
        PatientVisitTests.Room("ROOM_TYPE_NURSES_STATION", 47, 6, 50, 10);
        PatientVisitTests.Room(ward, 52, 6, 57, 10);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED_TRANSPORT", 54, 8, Direction.NW);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 42, 8, Direction.SW);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 44, 8, Direction.SW);
        PatientVisitTests.Object("OBJECT_NURSES_DESK", 48, 8, Direction.SW);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
        surgeon = PatientVisitTests.Hire(emergency, candidates.m_availableAdvancedDiagnoses, 42, 9);
        PatientVisitTests.Hire(emergency, candidates.m_availableSpecialistNurses, 48, 9);
        HiringManager.Instance.m_shift = Shift.NIGHT;
        PatientVisitTests.Hire(emergency, candidates.m_availableAdvancedDiagnoses, 44, 9);
        PatientVisitTests.Hire(emergency, candidates.m_availableSpecialistNurses, 48, 9);
        HiringManager.Instance.m_shift = Shift.DAY;
        Assert.True(surgeon.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY")));
        return emergency;
    }

    [Fact]
    public void ACrashsTraumaPatientIsStabilizedInTheTraumaCenter()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(StabilizeTheCrash));
    }

    static void StabilizeTheCrash()
    {
        Entity surgeon;
        Department emergency = StartWithTraumaCenter(out surgeon);

        GlobalScript script = CrashTests.AcceptTheCrash();
        List<Entity> patients = script.m_stateData.m_characters.Select(p => p.GetEntity()).ToList();
        var seen = new Dictionary<Entity, HashSet<HospitalizationState>>();
        patients.ForEach(p => seen[p] = new HashSet<HospitalizationState>());
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Entity stabilized = null, stabilizer = null;
        var steps = new HashSet<string>();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity p in patients)
            {
                ProcedureScript procedure = p.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
                if (procedure is ProcedureScriptTreatmentStabilization)
                {
                    steps.Add(procedure.m_stateData.m_state);
                    if (procedure.m_stateData.m_procedureScene.m_doctors[0].GetEntity() != null)
                        stabilizer = procedure.m_stateData.m_procedureScene.m_doctors[0].GetEntity();
                }
                HospitalizationState state = p.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState;
                seen[p].Add(state);
                if (seen[p].Contains(HospitalizationState.BeingStabilized) && state == HospitalizationState.InBed)
                    stabilized = p;
            }
            return stabilized != null;
        }, 4000));
        // Carried to the trauma center's bed, he waited for the on-call surgeon, who came to the bed's
        // side and stabilized him there.
        TileObject bed = stabilized.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
        Assert.True(stabilized.GetComponent<WalkComponent>().IsSittingOn(bed));
        Assert.Equal("ROOM_TYPE_TRAUMA_CENTER", MapScriptInterface.Instance.GetRoomAt(bed.m_state.m_position, 0).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
        Assert.Subset(steps, new HashSet<string> { ProcedureScriptTreatmentStabilization.STATE_WAIT_FOR_CHARACTERS, ProcedureScriptTreatmentStabilization.STATE_START_STABILIZATION });
        Assert.True(stabilizer.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY")));
        Assert.Equal(emergency, stabilizer.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
        Assert.Equal("TRT_HOSPITALIZATION_TRAUMA", stabilized.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString());
        Assert.Contains(HospitalizationState.WaitingForStabilization, seen[stabilized]);
        Assert.False(stabilized.GetComponent<HospitalizationComponent>().m_state.m_traumaStabilization);
        Assert.NotEqual(0, emergency.m_departmentPersistentData.m_todaysStatistics.m_stabilizations);
        SandboxTests.ExitToMenu();
    }

    // The crash accepted, its two trauma patients are stabilized in the trauma centers' beds and
    // resuscitated there by a doctor and a nurse on the bed's two sides; cured, they are released, and
    // the event ends in success and pays its reward (the first success in a row: 1 x 1 x 1000).
    [Fact]
    public void AnAcceptedCrashsPatientsAreCuredAndTheEventPays()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(CureTheCrash));
    }

    static void CureTheCrash()
    {
        Entity surgeon;
        StartWithTraumaCenter(out surgeon);
        GlobalScript script = CrashTests.AcceptTheCrash();
        List<Entity> patients = script.m_stateData.m_characters.Select(p => p.GetEntity()).ToList();
        var responders = new HashSet<Entity>();
        var resuscitated = new HashSet<Entity>();
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity p in patients)
            {
                ProcedureScript procedure = p.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
                if (procedure is ProcedureScriptTreatmentResuscitation && procedure.m_stateData.m_state == ProcedureScriptTreatmentResuscitation.STATE_WAIT_FOR_CHARACTERS)
                {
                    resuscitated.Add(p);
                    responders.Add(procedure.m_stateData.m_procedureScene.m_doctors[0].GetEntity());
                    responders.Add(procedure.m_stateData.m_procedureScene.Nurse.GetEntity());
                }
            }
            return GlobalScriptManager.GetInstance().GetEventCount() == 0;
        }, 3000));
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_EVENT_SUCCESSFUL");
        Assert.Equal(1, Hospital.Instance.m_state.m_dailyStatistics.m_successfullEvents);
        Assert.Equal(1000, Hospital.Instance.m_state.m_dailyStatistics.m_incomeEvents);
        Assert.DoesNotContain(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_EVENT_FAILED");
        Assert.NotEmpty(resuscitated);
        Assert.Contains(responders, r => r.GetComponent<BehaviorDoctor>() != null);
        Assert.Contains(responders, r => r.GetComponent<BehaviorNurse>() != null);
        foreach (Entity p in patients)
            Assert.True(p.GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated());
        // The cured trauma patients are released from the trauma center.
        Assert.True(SandboxTests.RunUntil(() => patients.All(p => p.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left), 1500));
        SandboxTests.ExitToMenu();
    }

    // J61: tutorial 04 from the Campaign tab, its welcome to its last step by Next (its observation
    // step by sending the patient its map holds to observation from his card): the emergency
    // department's observation room and trauma center on the ground floor, then floor 1 of its map
    // (reached by an elevator): general surgery's inpatient and high-priority wards, the ICU with its
    // on-call room and nurses' station; the last Next ends the tutorial on the title screen.
    [Fact]
    public void Tutorial04IsPlayedToItsEnd()
    {
        SandboxTests.RunLogged(() =>
        {
            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
            chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == "LEVEL_TUTORIAL_04")
                .GetComponent<Button>().onClick.Invoke();
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.RunFrame();
            Button next = TutorialController.Instance.m_tutorialTextBoxNextButton.GetComponentInChildren<Button>();
            var floors = new Dictionary<string, int>();
            string[] texts = { "WELCOME_HOSPITALIZATION", "HOSPITAL_OVERVIEW", "HOSPITAL_OBSERVATION_SENT", "HOSPITAL_TRAUMA_CENTER_OVERVIEW",
                "HOSPITAL_TRAUMA_CENTER_INFO", "DEPARTMENT_HOSPITALIZATION", "NORMAL_HOSPITALIZATION", "HIGH_HOSPITALIZATION",
                "ICU_HOSPITALIZATION", "DOCTORS_ROUNDS", "NURSES_CHECKUPS", "NURSES_MEDICINE_LUNCH", "DEATH", "HOSPITALIZATION_END" };
            foreach (string text in texts)
            {
                Assert.Equal("TUTORIAL_TEXT_" + text, TutorialController.Instance.m_state.m_currentMessageLocID);
                floors[text] = Hospital.Instance.m_currentFloorIndex;
                next.onClick.Invoke();
                EngineLoop.RunFrame();
                if (text == "HOSPITAL_OVERVIEW")
                    SendToObservation();
            }
            Assert.Equal(0, floors["HOSPITAL_TRAUMA_CENTER_OVERVIEW"]);
            Assert.Equal(1, floors["NORMAL_HOSPITALIZATION"]);
            Assert.Equal(1, floors["HIGH_HOSPITALIZATION"]);
            Assert.Equal(1, floors["NURSES_CHECKUPS"]);
            Assert.Equal("title_screen", EngineLoop.CurrentScene);
        });
    }

    // Tutorial 04's observation step: no Next; the camera on the emergency department's doctor's
    // office, where the patient the map holds waits for the player after his interview; a click on
    // him opens his card, a click on the ER observation in its treatments sends him there.
    static void SendToObservation()
    {
        Assert.Equal("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_SEND", TutorialController.Instance.m_state.m_currentMessageLocID);
        Assert.False(TutorialController.Instance.m_tutorialTextBoxNextButton.activeSelf);
        BehaviorPatient patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>()).Single(p => p != null && p.m_state.m_waitingForPlayer);
        Assert.Equal("ROOM_TYPE_DOCTORS_OFFICE", MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>().GetCurrentTile(), 0).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
        StaffingTests.ClickCharacter(patient.m_entity);
        Assert.Equal(patient.m_entity, CharacterPanelController.Instance.Character);
        CharacterPanelPatientPanelController card = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>();
        EngineLoop.RunFrame();
        FakeMap<GameDBTreatment, ProcedureSceneAvailability> treatments = patient.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(patient.m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);
        int observation = treatments.m_keys.FindIndex(t => t.DatabaseID.ToString() == "TRT_HOSPITALIZATION_OBSERVATION");
        Assert.True(ProcedureScene.IsProcedureAvailable(treatments.ValueAt(observation)));
        Button item = card.m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(observation);
        Assert.True(item.gameObject.activeInHierarchy);
        item.onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal("TRT_HOSPITALIZATION_OBSERVATION", patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.Single().m_treatment.Entry.DatabaseID.ToString());
    }

    // The internal medicine ward (CareTests.StartWithWard) and, farther from the office, a
    // high-priority ward with a bed. A walk-in whose treatment names the high-priority
    // hospitalization (DIA_SEPSIS) is diagnosed, goes to the high-priority ward's bed (the
    // department's ward for that hospitalization's room tag), not the nearer ward's, is treated
    // there and released.
    [Fact]
    public void APatientIsKeptInTheHighPriorityWardAndReleased()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(KeepInTheHighPriorityWard));
    }

    static void KeepInTheHighPriorityWard()
    {
        Entity nurse;
        Department medicine = CareTests.StartWithWard(out nurse, seed: 1);
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(50, 4), new Vector2i(57, 12), true);
        PatientVisitTests.Room("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD", 51, 6, 56, 10);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 52, 8, Direction.SW);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
        var states = new HashSet<HospitalizationState>();
        string room, treatment;
        Entity patient = StayUntilLeft("DIA_SEPSIS", 1, 1000, states, out room, out treatment);
        Assert.Equal("TRT_HOSPITALIZATION_HIGH_PRIORITY", treatment);
        Assert.Equal("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD", room);
        Assert.Subset(states, new HashSet<HospitalizationState> { HospitalizationState.InBed, HospitalizationState.BeingTreated, HospitalizationState.Leaving });
        Assert.True(patient.GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated());
        Assert.Equal(1, medicine.m_departmentPersistentData.m_todaysStatistics.m_hospitalizationReleased);
        SandboxTests.ExitToMenu();
    }

    // A walk-in whose complaint's bedside pills name the observation hospitalization
    // (DIA_ALLERGIC_REACTION) is sent from the emergency doctor's office to an
    // ER observation room's bed (the interview planned at the reception is a clinic's and is dropped
    // there), given his pills by the emergency nurse and released.
    [Fact]
    public void AWalkInIsKeptInTheObservationRoomAndReleased()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(KeepUnderObservation));
    }

    static void KeepUnderObservation()
    {
        Entity surgeon;
        Department emergency = StartWithTraumaCenter(out surgeon, "ROOM_TYPE_ER_OBSERVATION_ROOM");
        var states = new HashSet<HospitalizationState>();
        string room, treatment;
        Entity patient = StayUntilLeft("DIA_ALLERGIC_REACTION", 3, 600, states, out room, out treatment);
        Assert.Equal("ROOM_TYPE_ER_OBSERVATION_ROOM", room);
        Assert.Equal("TRT_HOSPITALIZATION_OBSERVATION", treatment);
        Assert.Subset(states, new HashSet<HospitalizationState> { HospitalizationState.GoingToBed, HospitalizationState.InBed, HospitalizationState.BeingTreated, HospitalizationState.Leaving });
        Assert.True(patient.GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated());
        Assert.Equal(1, emergency.m_departmentPersistentData.m_todaysStatistics.m_hospitalizationReleased);
        SandboxTests.ExitToMenu();
    }

    // The seeded draw's first walk-in of the condition, run until he leaves: the states of his stay,
    // and the room type and hospitalization of the bed he lay in.
    static Entity StayUntilLeft(string condition, int seed, int frames, HashSet<HospitalizationState> states, out string room, out string treatment)
    {
        Entity patient = CollapseTests.WalkIn(condition, seed, frames);
        HospitalizationComponent stay = patient.GetComponent<HospitalizationComponent>();
        string bedRoom = null, bedTreatment = null;
        Assert.True(SandboxTests.RunUntil(() =>
        {
            states.Add(stay.m_state.m_hospitalizationState);
            if (stay.m_state.m_hospitalizationState == HospitalizationState.InBed)
            {
                bedTreatment = stay.m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString();
                bedRoom = MapScriptInterface.Instance.GetRoomAt(stay.m_state.m_bed.GetEntity().m_state.m_position, 0).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString();
            }
            return patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left;
        }, frames));
        room = bedRoom;
        treatment = bedTreatment;
        return patient;
    }
}
