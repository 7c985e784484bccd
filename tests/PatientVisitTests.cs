using System;
using System.IO;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J35, as far as it runs: one patient's visit in a sandbox game, on the shipped data, behind the launch check:
// player builds a reception, a waiting room and a doctor's office in the emergency department and
// hires a receptionist and a doctor; the day's patients come, are received, examined, diagnosed,
// treated and leave, paying.
public class PatientVisitTests
{
    // The building tools as the map editor's mouse-up applies them: a tool state, a selection, the
    // controller's operation.
    internal static void Room(string roomType, int x0, int y0, int x1, int y1)
    {
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingRoom, roomType);
        MapEditorUIController.Instance.m_selectionStart = new Vector2i(x0, y0);
        MapEditorUIController.Instance.m_selectionEnd = new Vector2i(x1, y1);
        MapEditorController.sm_instance.UpdateRoom();
    }

    internal static void Object(string objectType, int x, int y, Direction orientation)
    {
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingObject, objectType);
        MapEditorUIController.Instance.m_objectPlacementPosition = new Vector2i(x, y);
        MapEditorController.sm_instance.UpdateObject(orientation);
    }

    // The hiring panel's card: the first candidate of the pool, placed at a tile.
    internal static Entity Hire(Department department, System.Collections.Generic.List<Entity> pool, int x, int y, Floor floor = null)
    {
        Entity character = pool[0];
        HiringManager.Instance.HiredCharacter = character;
        HiringManager.Instance.Hire(department, floor ?? Hospital.Instance.GetGroundFloor(), new Vector2i(x, y));
        return character;
    }

    // A sandbox game from the title's chooser with the emergency department's clinic built and staffed:
    // a reception, a waiting room and a doctor's office, a receptionist and a doctor. A seed fixes the
    // game's draws from its start, behind the title's launch check; a test that waits on them runs in
    // its own domain (DatabaseTests.Isolated): the sound buses (GLib.SoundEngine, one per process) keep
    // the events of earlier games' destroyed sources, which changes how many sounds, each a draw, play.
    // allUnlocked: the chooser's All unlocked rules (departments, rooms, ambulances).
    internal static Department StartWithClinic(out Entity doctor, int? seed = null, bool allUnlocked = false)
    {
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        if (seed != null)
            UnityEngine.Random.InitState(seed.Value);
        if (allUnlocked)
            chooser.m_configurationAllUnlockedButton.GetComponentInChildren<Button>().onClick.Invoke();
        chooser.m_startButton.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => StreamingAssetManager.GetInstance().IsReady() && Hospital.Instance != null && Hospital.Instance.GetGroundFloor() != null, 200));
        EngineLoop.RunFrames(2);
        return BuildClinic(out doctor);
    }

    // The clinic built and staffed on the lot of the game started.
    internal static Department BuildClinic(out Entity doctor)
    {
        Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
        Hospital.Instance.SelectDepartment(emergency);
        Floor floor = Hospital.Instance.GetGroundFloor();
        // A grass path from the lot's edge (where patients come in) to the building.
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 1), new Vector2i(95, 3), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFloor(new Vector2i(8, 1), new Vector2i(32, 18), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(floor, new Vector2i(10, 4), new Vector2i(30, 16), true);
        Room("ROOM_TYPE_RECEPTION", 12, 6, 15, 9);
        Room("ROOM_TYPE_WAITING", 17, 6, 21, 10);
        Room("ROOM_TYPE_DOCTORS_OFFICE", 23, 6, 26, 9);
        Object("OBJECT_RECEPTION_DESK", 13, 7, Direction.SW);
        Object("OBJECT_CHAIR", 18, 7, Direction.SW);
        Object("OBJECT_CHAIR", 19, 7, Direction.SW);
        Object("OBJECT_DOCTORS_DESK", 24, 7, Direction.SW);

        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")];
        Hire(emergency, candidates.m_availableReceptionists, 14, 8);
        doctor = Hire(emergency, candidates.m_availableNormalDoctors, 25, 8);
        return emergency;
    }

    [Fact]
    public void APatientIsReceivedExaminedAndLeaves()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(ReceiveExamineAndRelease));
    }

    static void ReceiveExamineAndRelease()
    {
        Entity doctor;
        Department emergency = StartWithClinic(out doctor, 1);
        // The department opens for outpatients: its three rooms are valid and a doctor is at work.
        Assert.True(emergency.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms);
        Assert.Equal(1, emergency.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors);

        // The day's patients come in opening hours: each queues at the reception and is received by
        // the receptionist, waits in the waiting room, is called and examined by the doctor in the
        // office (the interview gives the diagnosis), is treated there and leaves, paying.
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        var states = new System.Collections.Generic.Dictionary<Entity, System.Collections.Generic.HashSet<PatientState>>();
        Entity treated = null;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                BehaviorPatient p = c.GetComponent<BehaviorPatient>();
                if (p == null)
                    continue;
                if (!states.ContainsKey(c))
                    states[c] = new System.Collections.Generic.HashSet<PatientState>();
                states[c].Add(p.m_state.m_patientState);
                if (p.m_state.m_treatedCounted && p.m_state.m_patientState == PatientState.Leaving)
                    treated = c;
            }
            return treated != null;
        }, 3000));

        BehaviorPatient patient = treated.GetComponent<BehaviorPatient>();
        Assert.Subset(states[treated], new System.Collections.Generic.HashSet<PatientState> { PatientState.GoingToReceptionist,
            PatientState.ExaminedAtReception, PatientState.WaitingSitting, PatientState.WaitingBeingCalled, PatientState.GoingToDoctor,
            PatientState.BeingExamined, PatientState.BeingTreated, PatientState.Leaving });
        Assert.Equal("DIA_COMMON_COLD", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.True(patient.HasBeenTreated());
        Assert.Equal(doctor, patient.m_state.m_pastDoctors[0].GetEntity());
        Assert.True(emergency.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic > 0);
        Assert.True(Hospital.Instance.m_state.m_budget.m_currentBalance > balance);
        Assert.Equal(0, EngineLoop.ExceptionCount);

        // The game ends as the player ends it, so the next game of this process starts clean.
        SandboxTests.ExitToMenu();
    }
}
