using System.Collections.Generic;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J45/J64: the crash event (EVENT_CRASH): its immobile patients are brought in by ambulance to the
// emergency department's ward; the debug panel's test-event button starts it.
public class CrashTests
{
    // The staffed clinic made able to take events (night staff, a stretcher, an ambulance on the
    // lot, as EventsTests), with a ward and a bed a stretcher reaches (as AmbulanceTests).
    internal static Department StartWithEventReadyEmergency(string ward = "ROOM_TYPE_INPATIENT_WARD")
    {
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor, 1);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
        HiringManager.Instance.m_shift = Shift.NIGHT;
        PatientVisitTests.Hire(emergency, candidates.m_availableReceptionists, 14, 8);
        PatientVisitTests.Hire(emergency, candidates.m_availableNormalDoctors, 25, 8);
        HiringManager.Instance.m_shift = Shift.DAY;
        GameDBFloorType grass = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS");
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 1), new Vector2i(95, 50), grass);
        MapEditorController.sm_instance.FillFloor(new Vector2i(4, 4), new Vector2i(5, 5), grass, true);
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 4), new Vector2i(40, 12), true);
        PatientVisitTests.Room(ward, 33, 6, 38, 10);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED_TRANSPORT", 35, 8, Direction.NW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 20, 9, Direction.SW);
        ManagementTests.UnlockAmbulances();
        PatientVisitTests.Object("COMPOSITE_OBJECT_AMBULANCE_01", 4, 4, Direction.NE);
        EngineLoop.RunFrames(2);
        Assert.True(emergency.IsDepartmentEventFunctional());
        return emergency;
    }

    [Fact]
    public void AnAcceptedCrashsPatientsAreBroughtInByAmbulance()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(BringInTheCrash));
    }

    static void BringInTheCrash()
    {
        StartWithEventReadyEmergency();
        GlobalScript script = AcceptTheCrash();
        List<Entity> patients = script.m_stateData.m_characters.Select(p => p.GetEntity()).ToList();
        Assert.Equal(2, patients.Count);

        // Each reserves the ambulance in turn; its paramedic carries it on the stretcher to the
        // emergency ward's bed, on trauma hospitalization (the second waits for a bed).
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        TileObject bed = Hospital.Instance.GetGroundFloor().m_tileObjects[35, 8].m_centerObject;
        Assert.True(SandboxTests.RunUntil(() => patients.All(p => p.GetComponent<BehaviorPatient>().m_state.m_fromAmbulance)
            && patients.Any(p => p.GetComponent<WalkComponent>().IsSittingOn(bed)), 3000));
        Entity carried = patients.First(p => p.GetComponent<WalkComponent>().IsSittingOn(bed));
        Assert.Equal("DPT_EMERGENCY", carried.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType().DatabaseID.ToString());
        Assert.Equal("TRT_HOSPITALIZATION_TRAUMA", carried.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString());

        // No surgeon is on call: its hours run out before both are stabilized and cured; the
        // event fails and charges its penalty.
        Assert.True(SandboxTests.RunUntil(() => GlobalScriptManager.GetInstance().GetEventCount() == 0, 3000));
        Assert.True(script.IsIdle());
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_EVENT_FAILED");
        Assert.Equal(1, Hospital.Instance.m_state.m_dailyStatistics.m_failedEvents);
        Assert.All(patients, p => Assert.Equal(PatientEventState.EVENT_FINISHED, p.GetComponent<BehaviorPatient>().m_state.m_eventState));
        SandboxTests.ExitToMenu();
    }

    // The events panel's crash button (events unlocked by the first treated patient, the default
    // insurer's reward): the crash starts.
    internal static GlobalScript AcceptTheCrash()
    {
        LevelsEndTests.TreatTheFirstPatient();
        EngineLoop.RunFrame();
        int index = System.Array.FindIndex(Database.Instance.GetEntries<GameDBEvent>(), e => e.DatabaseID.ToString() == "EVENT_CRASH");
        TutorialController.Instance.m_eventsPanel.GetComponentsInChildren<IconButtonController>(true)[index].OnClick();
        EngineLoop.RunFrame();
        Assert.Equal(1, GlobalScriptManager.GetInstance().GetEventCount());
        GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Last();
        Assert.IsType<EventScriptCrash>(script);
        return script;
    }

    // J64: with -debugtools, the pause menu's debug button opens the debug panel; its test-event
    // button starts the crash in a hospital that can take it.
    [Fact]
    public void TheDebugPanelsTestEventButtonStartsTheCrash()
    {
        SandboxTests.RunLogged(() =>
        {
            DebugControllerEngine.m_debugToolsEnabled = true;
            try
            {
                StartWithEventReadyEmergency();
                DebugControllerEngine debug = (DebugControllerEngine)UnityEngine.Object.FindObjectsOfType(typeof(DebugControllerEngine))[0];
                StaffingTests.Press(KeyCode.Escape);
                InGameMenuController.Instance.m_buttonDebugTools.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                debug.m_buttonTestEvent.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.Equal(1, GlobalScriptManager.GetInstance().GetEventCount());
                GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Last();
                Assert.Equal("EVENT_CRASH", script.m_stateData.m_event.Entry.DatabaseID.ToString());
                Assert.Equal(2, script.m_stateData.m_characters.Count);
                // Its patients call the ambulance (the first has it already).
                Assert.All(script.m_stateData.m_characters, p => Assert.Contains(p.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState, new[] { PatientState.ReservingAmbulance, PatientState.WaitingForAmbulance }));
                Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_EVENT_START");
                SandboxTests.ExitToMenu();
            }
            finally
            {
                DebugControllerEngine.m_debugToolsEnabled = false;
            }
        });
    }
}
