using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J37: lab tests in a sandbox game, on the shipped data, behind the launch check: the doctor takes a
// blood sample, the patient hands it to the stat lab's specialist, who stores, tests and returns it;
// the result reaches the diagnosis.
public class LabTests
{
    // The staffed clinic and internal medicine's office (a desk, a blood draw chair and a sample
    // tray), waiting room and stat lab (a desk, the medical fridge and the analyzer), its doctor and
    // its lab specialist; without the lab, the office and its doctor only.
    static Entity StartWithStatLab(bool lab = true)
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor, 1);
        Department medicine = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_INTERNAL_MEDICINE_DEPARTMENT"));
        Hospital.Instance.SelectDepartment(medicine);
        PatientVisitTests.Room("ROOM_TYPE_DOCTORS_OFFICE", 12, 12, 16, 15);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 13, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_BLOOD_DRAW_CHAIR", 15, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_SAMPLE_TRAY", 15, 15, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_WAITING", 28, 6, 30, 10);
        PatientVisitTests.Object("OBJECT_CHAIR", 29, 7, Direction.SW);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[medicine.GetDepartmentType()];
        Entity internist = PatientVisitTests.Hire(medicine, candidates.m_availableNormalDoctors, 13, 14);
        if (!lab)
            return internist;
        PatientVisitTests.Room("ROOM_TYPE_STAT_LAB", 18, 12, 22, 15);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 19, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_MEDICAL_FRIDGE", 21, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_LAB_ANALYZER", 21, 15, Direction.SW);
        return PatientVisitTests.Hire(medicine, candidates.m_availableTechnologists, 19, 14);
    }

    [Fact]
    public void ALabSampleGoesFromSamplingToResult()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(SampleTestAndResult));
    }

    static void SampleTestAndResult()
    {
        Entity specialist = StartWithStatLab();
        Assert.Equal("ROOM_TYPE_STAT_LAB", specialist.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
        // His age comes from his level: 30, five years a level and up to four more.
        int level = specialist.GetComponent<EmployeeComponent>().m_state.m_level;
        Assert.InRange(specialist.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age, 30 + level * 5, 34 + level * 5);

        // A patient complaining of fatigue may have either condition: the doctor takes a blood
        // sample, the patient hands it to the specialist, who stores it in the fridge, tests it on
        // the analyzer and hands the result back to the patient, which uncovers the telling symptom.
        GameDBExamination test = Database.Instance.GetEntry<GameDBExamination>("EXM_STAT_LAB_BLOOD_TEST");
        var states = new HashSet<LabProcedureState>();
        var specialistStates = new HashSet<LabSpecialistState>();
        var patientStates = new HashSet<PatientState>();
        BehaviorPatient patient = null;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (LabProcedure procedure in LabProcedureManager.Instance.m_labProcedures)
                states.Add(procedure.m_state.m_labProcedureState);
            specialistStates.Add(specialist.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState);
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                BehaviorPatient p = c.GetComponent<BehaviorPatient>();
                if (p != null && c.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count > 0)
                    patientStates.Add(p.m_state.m_patientState);
                if (p != null && c.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasFinishedExamination(test))
                    patient = p;
            }
            return patient != null;
        }, 2000));

        Assert.Subset(states, new HashSet<LabProcedureState> { LabProcedureState.SamplingFinished, LabProcedureState.SampleBeingDelivered,
            LabProcedureState.DeliveredToStatLab, LabProcedureState.ReservedForTesting, LabProcedureState.BeingTested, LabProcedureState.ResultsReady });
        Assert.Subset(specialistStates, new HashSet<LabSpecialistState> { LabSpecialistState.StoringSampleFromPatient,
            LabSpecialistState.UsingEquipment, LabSpecialistState.OverridenByProcedureScript });
        Assert.Contains(PatientState.GoingToStatLab, patientStates);
        Assert.Empty(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures);
        Assert.Empty(LabProcedureManager.Instance.m_labProcedures.FindAll(l => l.m_state.m_patient.GetEntity() == patient.m_entity));
        // The result leaves one possible diagnosis, the patient's condition, which his doctor gives.
        MedicalCondition condition = patient.m_state.m_medicalCondition;
        Assert.Single(condition.m_possibleDiagnoses);
        Assert.True(SandboxTests.RunUntil(() => condition.m_diagnosedMedicalCondition.Entry != null, 4000));
        Assert.Equal(condition.m_gameDBMedicalCondition.Entry, condition.m_diagnosedMedicalCondition.Entry);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void WithoutAStatLabTheDiagnosisStaysAmbiguous()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(NoLab));
    }

    // Without a stat lab the blood test is not offered: the fatigue patient's doctor has nothing left
    // to examine, the patient waits for the player's decision and the player is told.
    static void NoLab()
    {
        StartWithStatLab(false);
        BehaviorPatient patient = null;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                BehaviorPatient p = c.GetComponent<BehaviorPatient>();
                if (p != null && p.m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
                    patient = p;
            }
            return patient != null;
        }, 3000));
        Assert.Equal(2, patient.m_state.m_medicalCondition.m_possibleDiagnoses.Count);
        Assert.Null(patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
        Assert.Empty(LabProcedureManager.Instance.m_labProcedures);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_AMBIGUOUS_DIAGNOSIS");
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void ALabSampleInProgressIsSavedAndLoaded()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(SaveAndLoadSample));
    }

    // The pause menu's Save and Load while a sample is at the lab: the loaded game holds the sample
    // in the same state, in the lab's list and the patient's queue, and its result still comes.
    static void SaveAndLoadSample()
    {
        StartWithStatLab();
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() => LabProcedureManager.Instance.m_labProcedures.Count > 0, 2000));
        GameTimeController.Instance.OnSpacePressed();
        LabProcedure sample = LabProcedureManager.Instance.m_labProcedures[0];
        LabProcedureState state = sample.m_state.m_labProcedureState;
        string patientName = sample.m_state.m_patient.GetEntity().Name;

        InGameMenuController menu = InGameMenuController.Instance;
        menu.m_saveButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => menu.m_activeDialogType == DialogType.Save, 5));
        menu.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_limitedTextField.GetComponent<InputField>().text = "lab";
        Input.SetKey(KeyCode.Return, true);
        EngineLoop.RunFrame();
        Input.SetKey(KeyCode.Return, false);
        EngineLoop.RunFrame();
        menu.m_loadButton.GetComponent<Button>().onClick.Invoke();
        SaveLoadPanelController panel = menu.m_activeDialogPanel.GetComponent<SaveLoadPanelController>();
        Assert.Equal("lab.zip", panel.m_limitedTextField.GetComponent<InputField>().text);
        panel.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(4);

        LabProcedure loaded = Assert.Single(LabProcedureManager.Instance.m_labProcedures);
        Assert.NotSame(sample, loaded);
        Assert.Equal(state, loaded.m_state.m_labProcedureState);
        Entity patient = loaded.m_state.m_patient.GetEntity();
        Assert.Equal(patientName, patient.Name);
        Assert.Same(loaded, patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures[0].GetEntity());
        GameDBExamination test = Database.Instance.GetEntry<GameDBExamination>("EXM_STAT_LAB_BLOOD_TEST");
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() => patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasFinishedExamination(test), 3000));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // SurgeryVariantsTests' ward patient, with a second staffed office (no blood draw chair)
    // built after the on-call room: at an equal workload it is tried first and fails, and the on-call
    // room that supplies the blood test clears its EQUIPMENT_UNAVAILABLE.
    [Fact]
    public void AWardPatientsBloodTestSkipsAnOfficeWithoutTheChair()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => SurgeryVariantsTests.WardLabSample(medicine =>
        {
            MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(20, 17), new Vector2i(25, 22), true);
            PatientVisitTests.Room("ROOM_TYPE_DOCTORS_OFFICE", 21, 18, 24, 21);
            PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 22, 19, Direction.SW);
            PatientVisitTests.Hire(medicine, HiringManager.Instance.m_availableCharacters[medicine.GetDepartmentType()].m_availableNormalDoctors, 22, 20);
            Assert.Equal(BuildingTests.RoomAt(24, 13).GetWorkloadDayPercent(), BuildingTests.RoomAt(22, 20).GetWorkloadDayPercent());
        })));
    }
}
