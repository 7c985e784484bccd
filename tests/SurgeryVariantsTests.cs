using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J36, the other surgeries and departments: a patient of the orthopaedics, neurology or general
// surgery department is diagnosed in its clinic, admitted to its ward, operated on in its theatre by
// the surgery script his treatment names and released; each shipped department's key selects it.
public class SurgeryVariantsTests
{
    // SurgeryTests' theatre for the department, with its office: the day's patients come until one
    // whom the surgery treated leaves.
    static void OperateAndRelease(int seed, string department, string office, string treatment)
    {
        Department ward = SurgeryTests.StartWithTheatre(department, office, seed);
        Assert.True(ward.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff);
        Assert.True(ward.AcceptsOutpatients());

        // The patient's diagnosis and department are read as he leaves (a patient who has left is
        // destroyed).
        GameDBTreatment surgery = Database.Instance.GetEntry<GameDBTreatment>(treatment);
        var seen = new Dictionary<Entity, HashSet<HospitalizationState>>();
        GameDBMedicalCondition diagnosis = null;
        Department patientsDepartment = null;
        Entity operated = CareTests.RunUntilPatient(seen, c =>
        {
            if (c.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.Leaving
                || !c.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasFinishedTreatment(surgery))
                return EngineLoop.ExceptionCount > 0;
            diagnosis = c.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry;
            patientsDepartment = c.GetComponent<BehaviorPatient>().GetDepartment();
            return true;
        }, 3000);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        Assert.Superset(new HashSet<HospitalizationState> { HospitalizationState.InBed, HospitalizationState.BeingTransportedToTreatment,
            HospitalizationState.BeingTreated, HospitalizationState.BeingTransportedBackToRoom, HospitalizationState.Leaving }, seen[operated]);
        Assert.Contains(surgery, Array.ConvertAll(diagnosis.Treatments, t => t.Entry));
        Assert.Same(ward.GetDepartmentType(), diagnosis.DepartmentRef.Entry);
        Assert.Same(ward, patientsDepartment);
        Assert.NotEqual(0, ward.m_departmentPersistentData.m_surgeries);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AnArmFractureIsOperatedOnInOrthopaedics()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => OperateAndRelease(1, "DPT_ORTHOPAEDICS_AND_TRAUMATOLOGY", "ROOM_TYPE_DOCTORS_OFFICE", "TRT_ARM_FRACTURE_SURGERY")));
    }

    [Fact]
    public void ALegFractureIsOperatedOnInOrthopaedics()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => OperateAndRelease(2, "DPT_ORTHOPAEDICS_AND_TRAUMATOLOGY", "ROOM_TYPE_DOCTORS_OFFICE", "TRT_LEG_FRACTURE_SURGERY")));
    }

    [Fact]
    public void AHematomaIsOperatedOnInNeurology()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => OperateAndRelease(1, "DPT_NEUROLOGY", "ROOM_TYPE_DOCTORS_OFFICE", "TRT_CRANIOTOMY")));
    }

    [Fact]
    public void HemorrhoidsAreLigatedInGeneralSurgery()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => OperateAndRelease(7, "DPT_GENERAL_SURGERY_DEPARTMENT", "ROOM_TYPE_GENERAL_SURGERY_OFFICE", "TRT_HEMORRHOID_LIGATION")));
    }

    [Fact]
    public void AWardPatientsLabSampleReachesHisDiagnosis()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => WardLabSample(null)));
    }

    // Internal medicine's ward, a stretcher, and in the on-call room (the doctor's workspace no
    // outpatient enters) a blood draw chair and a sample tray; no stat lab yet. A fatigue patient
    // (Lab.xml) stays undiagnosed in the clinic and waits for the player, who admits him from his
    // panel, builds the stat lab and hands him back to the doctors. In the ward his diagnosis is still
    // ambiguous: the player plans the blood test. A stretcher takes him to the chair (its transport
    // point), the on-call doctor takes the sample, the lab specialist fetches it there and tests it,
    // and the result gives the ward doctor the diagnosis. Seed 24 brings the fatigue patient first.
    // rooms (LabTests) builds more rooms before he goes back to the doctors.
    internal static void WardLabSample(Action<Department> rooms)
    {
        Entity nurse;
        Department medicine = CareTests.StartWithWard(out nurse, seed: 24);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 16, 14, Direction.SW);
        PatientVisitTests.Object("OBJECT_BLOOD_DRAW_CHAIR", 26, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_SAMPLE_TRAY", 26, 15, Direction.SW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 19, 14, Direction.SW);
        GameDBSymptom fatigue = Database.Instance.GetEntry<GameDBSymptom>("SYM_FATIGUE");
        BehaviorPatient patient = null;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                BehaviorPatient p = c.GetComponent<BehaviorPatient>();
                if (p != null && p.m_state.m_patientState == PatientState.BlockedByAmbiguousResults && p.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.HasSymptom(fatigue))
                    patient = p;
            }
            return patient != null;
        }, 300));

        CharacterPanelPatientPanelController panel = TakeOver(patient);
        FakeMap<GameDBTreatment, ProcedureSceneAvailability> treatments = patient.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(patient.m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);
        int ward = treatments.m_keys.FindIndex(t => t.DatabaseID.ToString() == "TRT_HOSPITALIZATION_NORMAL");
        panel.m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(ward).onClick.Invoke();
        // The stat lab (LabTests' room) and its specialist, on the lot's grass and new foundations.
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 0), new Vector2i(40, 30), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"), true);
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(10, 17), new Vector2i(18, 22), true);
        PatientVisitTests.Room("ROOM_TYPE_STAT_LAB", 12, 18, 16, 21);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 13, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_MEDICAL_FRIDGE", 15, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_LAB_ANALYZER", 15, 21, Direction.SW);
        Entity specialist = PatientVisitTests.Hire(medicine, HiringManager.Instance.m_availableCharacters[medicine.GetDepartmentType()].m_availableTechnologists, 13, 20);
        if (rooms != null)
            rooms(medicine);
        panel.m_buttonPatientControlDoctors.GetComponent<Button>().onClick.Invoke();
        HospitalizationComponent stay = patient.GetComponent<HospitalizationComponent>();
        Assert.True(SandboxTests.RunUntil(() => stay.m_state.m_hospitalizationState == HospitalizationState.BlockedByAmbiguousResults, 100));

        panel = TakeOver(patient);
        ProcedureComponent procedures = patient.GetComponent<ProcedureComponent>();
        int test = procedures.m_examinationAvailability.m_keys.FindIndex(e => e.DatabaseID.ToString() == "EXM_BLOOD_TEST_SAMPLING");
        Assert.True(ProcedureScene.IsProcedureAvailable(procedures.m_examinationAvailability.m_values[test]));
        panel.m_availableExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(test).onClick.Invoke();
        panel.m_buttonPatientControlDoctors.GetComponent<Button>().onClick.Invoke();
        var seen = new HashSet<HospitalizationState>();
        var states = new HashSet<LabProcedureState>();
        var specialistStates = new HashSet<LabSpecialistState>();
        MedicalCondition condition = patient.m_state.m_medicalCondition;
        Assert.True(SandboxTests.RunUntil(() =>
        {
            seen.Add(stay.m_state.m_hospitalizationState);
            foreach (LabProcedure procedure in LabProcedureManager.Instance.m_labProcedures)
                states.Add(procedure.m_state.m_labProcedureState);
            specialistStates.Add(specialist.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState);
            return condition.m_diagnosedMedicalCondition.Entry != null;
        }, 750));
        Assert.Subset(seen, new HashSet<HospitalizationState> { HospitalizationState.BeingTransportedToExamination, HospitalizationState.BeingExamined, HospitalizationState.BeingTransportedBackToRoom });
        Assert.Subset(states, new HashSet<LabProcedureState> { LabProcedureState.SampleBeingDelivered, LabProcedureState.DeliveredToStatLab, LabProcedureState.BeingTested });
        Assert.Contains(LabSpecialistState.GoingForSampleFromHospitalizedPatient, specialistStates);
        Assert.True(stay.IsHospitalized());
        Assert.Equal(condition.m_gameDBMedicalCondition.Entry, condition.m_diagnosedMedicalCondition.Entry);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // A click on the patient and his panel's player-control button.
    static CharacterPanelPatientPanelController TakeOver(BehaviorPatient patient)
    {
        StaffingTests.Press(KeyCode.Escape);
        StaffingTests.ClickCharacter(patient.m_entity);
        CharacterPanelPatientPanelController panel = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>();
        panel.m_buttonPatientControlPlayer.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        return panel;
    }

    [Fact]
    public void EachDepartmentsKeySelectsIt()
    {
        SandboxTests.RunLogged(PressEachDepartmentsKey);
    }

    // The department bar's keys 1 to 8, one for each shipped department (the first, active at the
    // start, last: its key opens its management card).
    static void PressEachDepartmentsKey()
    {
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        SandboxTests.StartAndLoad(chooser);
        EngineLoop.RunFrames(2);
        List<Department> departments = Hospital.Instance.m_departments;
        Assert.Equal(8, departments.Count);
        Assert.Contains(departments, d => d.GetDepartmentType().DatabaseID.ToString() == "DPT_NEUROLOGY");
        for (int i = 1; i <= departments.Count; i++)
        {
            BuildingTests.Key(KeyCode.Alpha1 + i % departments.Count);
            Assert.Same(departments[i % departments.Count], Hospital.Instance.GetActiveDepartment());
        }
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
