using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J39 and J35's other branches: the staff's day and the visit's other branches in a sandbox game
// with a staffed clinic (PatientVisitTests.StartWithClinic), on the shipped data.
public class StaffDayTests
{
    static bool Until(Func<bool> condition, int frames)
    {
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        return EngineLoop.RunUntil(condition, frames);
    }

    // The staffed clinic on a lot laid with grass around the building, its ambulance parking
    // (4..5, 4..5) included: the ground floor's room graph (the path distances object searches
    // use) grows from the corner (0, 0) and seeds a new area only at the west and south edges of
    // the last, so a bare parking spot cuts off the lot north of the road's strip.
    internal static Department Clinic(out Entity doctor, int? seed = null)
    {
        Department emergency = PatientVisitTests.StartWithClinic(out doctor, seed);
        GameDBFloorType grass = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS");
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 1), new Vector2i(95, 18), grass);
        MapEditorController.sm_instance.FillFloor(new Vector2i(4, 4), new Vector2i(5, 5), grass, true);
        return emergency;
    }

    [Fact]
    public void AShiftChangePaysTheWagesAndTheNextShiftComesToWork()
    {
        SandboxTests.RunLogged(ShiftChange);
    }

    static void ShiftChange()
    {
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor);
        Entity receptionist = emergency.m_departmentPersistentData.m_nurses[0].GetEntity();
        // The hiring panel's night-shift button, then a second doctor for the same desk.
        HiringManager.Instance.m_shift = Shift.NIGHT;
        Entity night = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.m_departmentPersistentData.m_departmentType.Entry].m_availableNormalDoctors, 25, 9);

        // The night doctor goes home until his shift; at the staff's closing hour the day shift's
        // wages are booked and the night doctor comes to the desk the day doctor leaves.
        Assert.True(Until(() => night.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.AtHome, 100));
        Assert.True(Until(() => DayTime.Instance.GetShift() == Shift.NIGHT, 3000));
        EngineLoop.RunFrame();
        int wages = doctor.GetComponent<EmployeeComponent>().m_state.m_salary + receptionist.GetComponent<EmployeeComponent>().m_state.m_salary;
        Assert.Equal(wages, emergency.m_departmentPersistentData.m_todaysStatistics.m_wagesClinic);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_ROOM_USAGE_STATS_DAY");
        Assert.True(Until(() => doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.AtHome
            && night.GetComponent<BehaviorDoctor>().IsAtWorkplace(night.GetComponent<EmployeeComponent>()), 300));
        Assert.Equal(doctor.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity(), night.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity());
        // Going home counts no diagnosis into the shift to come.
        DoctorsStatistics today = doctor.GetComponent<BehaviorDoctor>().m_state.m_todaysStatistics;
        Assert.Equal(0, today.m_correctlyDiagnosed + today.m_misdiagnosed);
        EngineLoop.RunFrames(20);
        Assert.Equal(DoctorState.Idle, night.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AHungryDoctorEatsAtTheVendingMachine()
    {
        SandboxTests.RunLogged(NeedAtItsObject);
    }

    static void NeedAtItsObject()
    {
        Entity doctor;
        Clinic(out doctor);
        PatientVisitTests.Object("OBJECT_VENDING_MACHINE", 20, 9, Direction.SW);
        TileObject machine = Hospital.Instance.GetGroundFloor().m_tileObjects[20, 9].m_centerObject;
        Need hunger = doctor.GetComponent<MoodComponent>().m_state.m_needs.First(n => n.m_gameDBNeed.Entry.DatabaseID.ToString() == "NEED_HUNGER_STAFF");

        // Hunger grows through the morning; past half, the idle doctor leaves the desk for the
        // vending machine, eats there and comes back to the desk.
        Assert.True(Until(() => doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.FulfilingNeeds, 1500));
        Assert.True(hunger.m_currentValue > 50f);
        Assert.Equal(machine, doctor.GetComponent<UseComponent>().m_state.m_reservedObject.GetEntity());
        Assert.True(Until(() => hunger.m_currentValue < 50f, 100));
        Assert.Equal(machine.GetDefaultUseTile(), doctor.GetComponent<WalkComponent>().GetCurrentTile());
        Assert.True(Until(() => doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()), 100));
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void ADoctorRelievesTheBladderAtTheToilet()
    {
        SandboxTests.RunLogged(BladderAtTheToilet);
    }

    static void BladderAtTheToilet()
    {
        Entity doctor;
        Clinic(out doctor);
        PatientVisitTests.Room("ROOM_TYPE_WC", 12, 12, 15, 14);
        PatientVisitTests.Object("OBJECT_TOILET", 13, 13, Direction.SW);
        TileObject toilet = Hospital.Instance.GetGroundFloor().m_tileObjects[13, 13].m_centerObject;
        MoodComponent mood = doctor.GetComponent<MoodComponent>();

        // The bladder fills through the morning; past half, the idle doctor leaves the desk for
        // the toilet, is relieved there and, with no sink in the room, goes back without washing.
        Assert.True(Until(() => doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.FulfilingNeeds, 1500));
        Assert.True(mood.GetNeed("NEED_BLADDER").m_currentValue > 50f);
        Assert.Equal(toilet, doctor.GetComponent<UseComponent>().m_state.m_reservedObject.GetEntity());
        Assert.True(Until(() => mood.GetNeed("NEED_BLADDER").m_currentValue < 50f, 100));
        Assert.Equal(toilet.GetDefaultUseTile(), doctor.GetComponent<WalkComponent>().GetCurrentTile());
        Assert.True(mood.HasSatisfactionModifier("SAT_MOD_COULDNT_WASH_HANDS"));
        Assert.True(Until(() => doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()), 100));
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AJanitorCleansADirtyTile()
    {
        SandboxTests.RunLogged(JanitorCleans);
    }

    static void JanitorCleans()
    {
        Entity doctor;
        Department emergency = Clinic(out doctor);
        PatientVisitTests.Room("ROOM_TYPE_CLEANING_CLOSET", 12, 12, 15, 14);
        PatientVisitTests.Object("OBJECT_JANITOR_LOCKER", 13, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_JANITOR_CART", 14, 13, Direction.SW);
        TileObject cart = Hospital.Instance.GetGroundFloor().m_tileObjects[14, 13].m_centerObject;
        Entity janitor = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.m_departmentPersistentData.m_departmentType.Entry].m_availableNormalJanitors, 13, 12);
        // A waiting room tile as the feet of many patients leave it.
        Tile tile = Hospital.Instance.GetGroundFloor().m_mapPersistentData.m_tiles[20, 8];
        tile.m_dirtLevel = 50f;

        // The janitor takes the cart from the janitor's room, pushes it to the waiting room, mops
        // the tile clean standing on it and brings the cart back.
        Assert.True(Until(() => tile.m_dirtLevel == 0f, 300));
        Assert.Equal(new Vector2i(20, 8), janitor.GetComponent<WalkComponent>().GetCurrentTile());
        Assert.Equal(cart, janitor.GetComponent<BehaviorJanitor>().m_state.m_cart.GetEntity());
        Assert.True(Until(() => janitor.GetComponent<BehaviorJanitor>().m_state.m_cart == null, 300));
        Assert.Equal(new Vector2i(14, 13), cart.m_state.m_position);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void APatientIsSentToASecondExaminationRoomAndTreated()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(SecondExaminationRoom));
    }

    static void SecondExaminationRoom()
    {
        Entity doctor;
        Department emergency = Clinic(out doctor, 1);
        // An examination room with an examination table and a second doctor at its desk.
        PatientVisitTests.Room("ROOM_TYPE_EXAMINATION_ROOM", 23, 11, 26, 14);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 24, 12, Direction.SW);
        PatientVisitTests.Object("OBJECT_EXAMINATION_TABLE", 26, 13, Direction.SW);
        Entity examiner = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.m_departmentPersistentData.m_departmentType.Entry].m_availableNormalDoctors, 25, 13);
        Room examinationRoom = Hospital.Instance.GetGroundFloor().m_roomTiles[24, 13];

        // The player plans the physical examination for a patient in the waiting room (the
        // patient panel's examination list): after the interview in the office the patient goes
        // back to wait, is called to the examination room, examined there and treated.
        BehaviorPatient patient = null;
        Assert.True(Until(() => (patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>()).FirstOrDefault(p => p != null && p.m_state.m_patientState == PatientState.WaitingSitting)) != null, 1500));
        patient.ScheduleExamination(Database.Instance.GetEntry<GameDBExamination>("EXM_PHYSICAL"));
        bool examinedThere = false;
        Assert.True(Until(() =>
        {
            examinedThere |= patient.m_state.m_patientState == PatientState.BeingExamined && MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>()) == examinationRoom;
            return patient.m_state.m_patientState == PatientState.Leaving;
        }, 1500));
        Assert.True(examinedThere);
        Assert.Contains(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_finishedExaminations, e => e.m_examination.Entry.DatabaseID.ToString() == "EXM_PHYSICAL");
        Assert.Equal(examiner, patient.m_state.m_doctor.GetEntity());
        Assert.True(patient.HasBeenTreated());
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void APatientTheDepartmentCannotTreatIsSentOn()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(SentOn));
    }

    // Internal medicine has other conditions too (bronchitis): the tests follow a migraine patient.
    static bool Migraine(BehaviorPatient patient)
    {
        return patient.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString() == "DIA_MIGRAINE";
    }

    // Patients with conditions of departments the hospital lacks: the share of them is a tweakable
    // (none ships), raised for this game; the database is read once per process, so it is put back.
    // Seeded in its own domain: with seed 2 the migraine patient leaves after about 420 frames.
    static void SentOn()
    {
        SandboxTests.OpenSandboxChooser();
        GameDBTweakableInt inapplicable = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_INAPPLICABLE_DIAGNOSES_PERCENT");
        int shipped = inapplicable.Value;
        inapplicable.Value = 100;
        try
        {
            Entity doctor;
            Department emergency = Clinic(out doctor, 2);
            // A migraine belongs to internal medicine: the emergency doctor diagnoses it in the
            // interview, finds no department open to treat it and no treatment of its own, and the
            // patient leaves untreated after waiting half an hour for the player.
            BehaviorPatient patient = null;
            var states = new System.Collections.Generic.HashSet<PatientState>();
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(SandboxTests.RunUntil(() =>
            {
                if (patient == null)
                    patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>()).FirstOrDefault(p => p != null && p.m_state.m_patientState == PatientState.BeingExamined && Migraine(p));
                else
                    states.Add(patient.m_state.m_patientState);
                return patient != null && patient.m_state.m_patientState == PatientState.Leaving;
            }, 1500));
            Assert.Equal("DIA_MIGRAINE", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
            Assert.Contains(PatientState.BlockedByNoTreatment, states);
            Assert.DoesNotContain(PatientState.BeingTreated, states);
            Assert.True(patient.m_state.m_untreated);
            Assert.Equal(emergency, patient.m_state.m_department.GetEntity());
            Assert.True(emergency.m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients > 0);
            SandboxTests.ExitToMenu();
        }
        finally
        {
            inapplicable.Value = shipped;
        }
    }

    [Fact]
    public void PatientsTakeATicketAtTheQueueMachine()
    {
        SandboxTests.RunLogged(QueueMachine);
    }

    static void QueueMachine()
    {
        Entity doctor;
        Clinic(out doctor);
        PatientVisitTests.Object("OBJECT_QUEUE_MACHINE", 21, 10, Direction.SW);
        TileObject machine = Hospital.Instance.GetGroundFloor().m_tileObjects[21, 10].m_centerObject;
        // After the reception a patient takes a ticket at the waiting room's machine, which puts
        // the patient in the room's queue, and then sits down to wait.
        BehaviorPatient patient = null;
        Assert.True(Until(() => (patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>()).FirstOrDefault(p => p != null && p.m_state.m_patientState == PatientState.UseQueueMachine)) != null, 600));
        Assert.Equal(machine.GetDefaultUseTile(), patient.GetComponent<WalkComponent>().GetCurrentTile());
        Assert.True(Until(() => patient.m_state.m_patientState == PatientState.WaitingSitting, 200));
        Assert.True(patient.m_state.m_usedQueueMachine);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void TheDoctorHasLunchInTheCommonRoom()
    {
        SandboxTests.RunLogged(StaffLunch);
    }

    static void StaffLunch()
    {
        Entity doctor;
        Clinic(out doctor);
        // A common room with a fridge and a chair to eat at.
        PatientVisitTests.Room("ROOM_TYPE_COMMON_ROOM", 12, 12, 15, 14);
        PatientVisitTests.Object("OBJECT_FRIDGE", 13, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_DINING_CHAIR", 15, 13, Direction.SW);
        TileObject fridge = Hospital.Instance.GetGroundFloor().m_tileObjects[13, 13].m_centerObject;
        TileObject chair = Hospital.Instance.GetGroundFloor().m_tileObjects[15, 13].m_centerObject;

        // At the lunch hour the doctor leaves the desk, takes food from the fridge, eats sitting
        // at the chair and goes back to the desk.
        bool atFridge = false, eating = false;
        Assert.True(Until(() =>
        {
            atFridge |= doctor.GetComponent<WalkComponent>().GetCurrentTile() == fridge.GetDefaultUseTile();
            eating |= doctor.GetComponent<WalkComponent>().IsSittingOn(chair);
            return doctor.GetComponent<BehaviorDoctor>().m_state.m_hadLunch && doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()) && eating;
        }, 1000));
        Assert.True(atFridge);
        Assert.True(DayTime.Instance.GetDayTimeHours() > 12f);
        SandboxTests.ExitToMenu();
    }
}
