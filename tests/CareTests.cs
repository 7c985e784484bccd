using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J36-J38 and J31: the deeper care paths of a sandbox game, on the shipped data, behind the launch
// check: hospitalization in a ward, surgery, collapses, lab samples and ambulances.
public class CareTests
{
    // The staffed clinic and the internal medicine department (or the department and office type given): a doctor's office and a doctor, a ward with a bed and its cabinet, a
    // nurses' station with a lunch cart and a nurse, an on-call room with a doctor.
    internal static Department StartWithWard(out Entity nurse, string department = "DPT_INTERNAL_MEDICINE_DEPARTMENT", string office = "ROOM_TYPE_DOCTORS_OFFICE", int? seed = null)
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor, seed);
        Department medicine = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>(department));
        Hospital.Instance.SelectDepartment(medicine);
        PatientVisitTests.Room(office, 28, 6, 30, 9);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 29, 7, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_WAITING", 28, 11, 30, 15);
        PatientVisitTests.Object("OBJECT_CHAIR", 29, 13, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_INPATIENT_WARD", 12, 12, 17, 15);
        PatientVisitTests.Room("ROOM_TYPE_NURSES_STATION", 19, 12, 21, 15);
        PatientVisitTests.Room("ROOM_TYPE_ON_CALL_ROOM", 23, 12, 26, 15);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 13, 14, Direction.SW);
        PatientVisitTests.Object("OBJECT_NURSES_DESK", 20, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_LUNCH_CART", 21, 15, Direction.SW);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 24, 14, Direction.SW);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[medicine.GetDepartmentType()];
        PatientVisitTests.Hire(medicine, candidates.m_availableNormalDoctors, 29, 8);
        nurse = PatientVisitTests.Hire(medicine, candidates.m_availableSpecialistNurses, 20, 14);
        PatientVisitTests.Hire(medicine, candidates.m_availableAdvancedDiagnoses, 25, 14);
        // The ward needs staff on both shifts: the hiring panel's night toggle, two more hires.
        HiringManager.Instance.m_shift = Shift.NIGHT;
        PatientVisitTests.Hire(medicine, candidates.m_availableSpecialistNurses, 20, 14);
        PatientVisitTests.Hire(medicine, candidates.m_availableAdvancedDiagnoses, 25, 14);
        HiringManager.Instance.m_shift = Shift.DAY;
        return medicine;
    }

    // Runs the game at the fastest speed until the condition holds, recording each hospitalization
    // state a patient passes through.
    internal static Entity RunUntilPatient(Dictionary<Entity, HashSet<HospitalizationState>> seen, Func<Entity, bool> done, int frames)
    {
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Entity found = null;
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                HospitalizationComponent h = c.GetComponent<HospitalizationComponent>();
                if (h == null)
                    continue;
                if (!seen.ContainsKey(c))
                    seen[c] = new HashSet<HospitalizationState>();
                seen[c].Add(h.m_state.m_hospitalizationState);
                if (done(c))
                    found = c;
            }
            return found != null;
        }, frames));
        return found;
    }

    [Fact]
    public void AHospitalizedPatientGoesToBedEatsAndIsReleased()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(HospitalizeFeedAndRelease));
    }

    static void HospitalizeFeedAndRelease()
    {
        Entity nurse;
        Department ward = StartWithWard(out nurse, seed: 5);
        Assert.True(ward.AcceptsInpatients());
        Assert.Equal("ROOM_TYPE_NURSES_STATION", nurse.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());

        // Referred patients are diagnosed in the department's office and admitted: the ward's bed,
        // pills by the nurse, lunch from the nurse's cart, and release when the stay is over.
        // The doctor's rounds from his on-call room in the morning (9-10) mark each of his patients seen; a
        // patient admitted after them is released unseen. Seed 5 admits one the first morning, released
        // that afternoon (about 900 frames).
        var seen = new Dictionary<Entity, HashSet<HospitalizationState>>();
        var rounded = new HashSet<Entity>();
        Entity released = RunUntilPatient(seen, c =>
        {
            HospitalizationComponent h = c.GetComponent<HospitalizationComponent>();
            if (h.m_state.m_finishedDoctorsRounds)
                rounded.Add(c);
            return rounded.Contains(c) && seen[c].Contains(HospitalizationState.Eating) && h.m_state.m_hospitalizationState == HospitalizationState.Leaving;
        }, 2500);
        Assert.Subset(seen[released], new HashSet<HospitalizationState> { HospitalizationState.GoingToBed, HospitalizationState.InBed,
            HospitalizationState.BeingTreated, HospitalizationState.OverridenByNurseCheckUp, HospitalizationState.OverridenByDoctorsRounds, HospitalizationState.Eating, HospitalizationState.Leaving });
        BehaviorPatient patient = released.GetComponent<BehaviorPatient>();
        Assert.Equal("DIA_PNEUMONIA", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.True(patient.m_state.m_medicalCondition.HasBeenTreated(released.GetComponent<ProcedureComponent>().m_state.m_procedureQueue));
        Assert.False(released.GetComponent<HospitalizationComponent>().IsHospitalized());
        // Released within the release hours, counted by the department.
        float hours = DayTime.Instance.GetDayTimeHours();
        Assert.InRange(hours, 9f, 17f);
        Assert.Equal(1, ward.m_departmentPersistentData.m_todaysStatistics.m_hospitalizationReleased);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AnAmbulanceIsBoughtOnTheLotAndStoppedFromTheManagementPanel()
    {
        SandboxTests.RunLogged(BuyAndStopAnAmbulance);
    }

    static void BuyAndStopAnAmbulance()
    {
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        chooser.m_configurationAllUnlockedButton.GetComponentInChildren<Button>().onClick.Invoke();
        SandboxTests.StartAndLoad(chooser);
        EngineLoop.RunFrames(2);

        // The building tools place the ambulance on the parking lot (the default lot of a map
        // without parking markers), which buys it.
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        PatientVisitTests.Object("COMPOSITE_OBJECT_AMBULANCE_01", 4, 4, Direction.NE);
        Assert.Equal(1, AmbulanceManager.Instance.GetAmbulanceCount());
        Assert.Equal(balance - 20000, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Ambulance ambulance = AmbulanceManager.Instance.m_ambulances[0];
        Assert.Same(ambulance, AmbulanceManager.Instance.GetFreeAmbulance(false, false));

        // The hospital management panel's ambulances tab lists it; its row's button stops it (no calls), a second click restarts it.
        HospitalManagementPanelController panel = HospitalManagementPanelController.Instance;
        panel.gameObject.SetActive(true);
        EngineLoop.RunFrames(2);
        panel.m_tabButtonAmbulances.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        HospitalManagementAmbulanceController row = panel.m_tabAmbulances.GetComponentInChildren<HospitalManagementAmbulanceController>();
        row.m_buttonAddRemove.GetComponent<Button>().onClick.Invoke();
        Assert.True(ambulance.IsStopped());
        Assert.Null(AmbulanceManager.Instance.GetFreeAmbulance(false, false));
        row.m_buttonAddRemove.GetComponent<Button>().onClick.Invoke();
        Assert.False(ambulance.IsStopped());
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
