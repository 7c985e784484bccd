using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;

// The janitors' repairs: an object worn by use (UseComponent.Deactivate) needs maintenance from
// half its Durability, and a janitor picks it in his action selection and repairs it.
public class JanitorTests
{
    static bool Until(Func<bool> condition, int frames)
    {
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        return SandboxTests.RunUntil(condition, frames);
    }

    // The clinic's patients take their tickets at the waiting room's queue machine; each ticket
    // wears it by one use. Worn to its Durability the machine is broken: the next patients pass it
    // by and go on to wait without a ticket. The player builds a cleaning closet and hires a
    // janitor: his first pick is the machine (it needs maintenance from half its Durability), before
    // a dirty tile of another room; he repairs it standing at its use tile, the wear is gone, he goes
    // on to mop the tile and the patients take tickets again.
    [Fact]
    public void AJanitorRepairsAMachineBrokenByThePatients()
    {
        DatabaseTests.Isolated(() => RecordsTests.Logged(Repair));
    }

    static BehaviorPatient Patient(Entity c)
    {
        return c.GetComponent<BehaviorPatient>();
    }

    static void Repair()
    {
        Entity doctor;
        Department emergency = StaffDayTests.Clinic(out doctor, 1);
        PatientVisitTests.Object("OBJECT_QUEUE_MACHINE", 21, 10, Direction.SW);
        TileObject machine = Hospital.Instance.GetGroundFloor().m_tileObjects[21, 10].m_centerObject;
        Assert.True(Until(() => machine.IsBroken(), 1000), "wear " + machine.m_state.m_wear);
        float durability = machine.m_state.m_gameDBObject.Entry.Durability;
        Assert.Equal(durability, machine.m_state.m_wear);

        Assert.True(Until(() => Hospital.Instance.m_characters.Select(Patient).Any(p => p != null && !p.m_state.m_usedQueueMachine && (p.m_state.m_patientState == PatientState.WaitingSitting || p.m_state.m_patientState == PatientState.WaitingStandingIdle)), 400), "patients " + string.Join(",", Hospital.Instance.m_characters.Where(c => Patient(c) != null).Select(c => Patient(c).m_state.m_patientState)));
        Assert.Equal(durability, machine.m_state.m_wear);

        PatientVisitTests.Room("ROOM_TYPE_CLEANING_CLOSET", 12, 12, 15, 14);
        PatientVisitTests.Object("OBJECT_JANITOR_LOCKER", 13, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_JANITOR_CART", 14, 13, Direction.SW);
        // A waiting room tile as the feet of many patients leave it: the repair comes first.
        Tile tile = Hospital.Instance.GetGroundFloor().m_mapPersistentData.m_tiles[20, 8];
        tile.m_dirtLevel = 50f;
        Entity janitor = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.m_departmentPersistentData.m_departmentType.Entry].m_availableNormalJanitors, 13, 12);
        BehaviorJanitor behavior = janitor.GetComponent<BehaviorJanitor>();
        Assert.True(Until(() => behavior.m_state.m_object != null, 100), "janitor " + behavior.m_state.m_janitorState);
        Assert.Equal(machine, behavior.m_state.m_object.GetEntity());
        Assert.Equal(janitor, machine.User);
        bool atMachine = false;
        Assert.True(Until(() =>
        {
            atMachine |= behavior.m_state.m_janitorState == BehaviorJanitorState.Cleaning && janitor.GetComponent<WalkComponent>().GetCurrentTile() == machine.GetDefaultUseTile();
            return behavior.m_state.m_object == null;
        }, 100), "janitor " + behavior.m_state.m_janitorState);
        Assert.True(atMachine);
        Assert.Equal(0f, machine.m_state.m_wear);
        Assert.Null(machine.User);

        Assert.True(tile.m_dirtLevel > 0f);
        Assert.True(Until(() => tile.m_dirtLevel == 0f, 300));

        Assert.True(Until(() => machine.m_state.m_wear == 1f, 600));
        SandboxTests.ExitToMenu();
    }
}
