using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J35's examinations and treatments beyond the interview and the lab, in a sandbox game on the
// shipped data, behind the launch check: internal medicine's office with its own and optional
// equipment, the radiology rooms and a treatment room, as a player builds them.
public class ExamsTests
{
    // The staffed clinic, and on a second block internal medicine's office with a desk, its
    // waiting room and its doctor; then the rooms and objects a test names, and the staff of its
    // rooms. Patients whose examinations are missing wait for the player.
    static Department StartWithOffice(int seed)
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor, seed);
        Department medicine = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_INTERNAL_MEDICINE_DEPARTMENT"));
        Hospital.Instance.SelectDepartment(medicine);
        Floor floor = Hospital.Instance.GetGroundFloor();
        // Grass over the lot's corner and the building's surroundings: the staff distance graph grows from the corner over floored tiles.
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 0), new Vector2i(45, 32), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"), true);
        MapEditorController.sm_instance.FillFoundations(floor, new Vector2i(10, 17), new Vector2i(40, 29), true);
        PatientVisitTests.Room("ROOM_TYPE_DOCTORS_OFFICE", 12, 18, 21, 22);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 13, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_EXAMINATION_BED", 16, 19, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_WAITING", 28, 6, 30, 10);
        PatientVisitTests.Object("OBJECT_CHAIR", 29, 7, Direction.SW);
        PatientVisitTests.Hire(medicine, Candidates(medicine).m_availableNormalDoctors, 13, 20);
        return medicine;
    }

    static AvailableCharacters Candidates(Department department)
    {
        return HiringManager.Instance.m_availableCharacters[department.GetDepartmentType()];
    }

    // Radiology's X-ray, CT and angiography rooms, each with a desk for its lab specialist.
    static void BuildRadiology()
    {
        Department radiology = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"));
        Hospital.Instance.SelectDepartment(radiology);
        PatientVisitTests.Room("ROOM_TYPE_XRAY", 12, 24, 16, 28);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 13, 25, Direction.SW);
        PatientVisitTests.Object("OBJECT_XRAY", 15, 25, Direction.SW);
        PatientVisitTests.Object("OBJECT_XRAY_CONTROL", 13, 27, Direction.SW);
        PatientVisitTests.Object("OBJECT_XRAY_VIEWER", 15, 27, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_CT", 18, 24, 24, 28);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 19, 25, Direction.SW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_SCANNER_TABLE", 21, 25, Direction.SW);
        PatientVisitTests.Object("OBJECT_CT_SCANNER", 23, 25, Direction.SW);
        PatientVisitTests.Object("OBJECT_XRAY_VIEWER", 19, 27, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_ANGIOGRAPHY", 26, 24, 32, 28);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 27, 25, Direction.SW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_SCANNER_TABLE", 29, 25, Direction.SW);
        PatientVisitTests.Object("OBJECT_ANGIOGRAPH", 31, 25, Direction.SW);
        PatientVisitTests.Object("OBJECT_XRAY_VIEWER", 27, 27, Direction.SW);
        PatientVisitTests.Object("OBJECT_CONTRAST_CABINET", 31, 27, Direction.SW);
        PatientVisitTests.Hire(radiology, Candidates(radiology).m_availableTechnologists, 13, 26);
        PatientVisitTests.Hire(radiology, Candidates(radiology).m_availableTechnologists, 19, 26);
        PatientVisitTests.Hire(radiology, Candidates(radiology).m_availableTechnologists, 27, 26);
    }

    // Runs the game until a patient of the condition has left treated; the clinic income the
    // department gained as he left is his payment. onToilet: the patients seen sitting on a WC.
    static BehaviorPatient RunUntilTreated(Department medicine, string condition, int frames, out int payment, HashSet<Entity> onToilet = null)
    {
        BehaviorPatient treated = null;
        int income = 0, paid = 0;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            int now = medicine.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic;
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                BehaviorPatient p = c.GetComponent<BehaviorPatient>();
                WalkComponent walk = c.GetComponent<WalkComponent>();
                if (onToilet != null && p != null && walk.IsSitting() && walk.m_state.m_objectSittingOn.GetEntity().HasTag("wc"))
                    onToilet.Add(c);
                if (p != null && p.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString() == condition
                    && p.m_state.m_treatedCounted && p.m_state.m_patientState == PatientState.Leaving)
                {
                    treated = p;
                    paid = now - income;
                }
            }
            income = now;
            return treated != null || EngineLoop.ExceptionCount > 0;
        }, frames));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        payment = paid;
        return treated;
    }

    static void AssertExamined(BehaviorPatient patient, params string[] examinations)
    {
        ProcedureQueue queue = patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue;
        foreach (string examination in examinations)
            Assert.True(queue.HasFinishedExamination(Database.Instance.GetEntry<GameDBExamination>(examination)), examination);
    }

    [Fact]
    public void APatientIsExaminedInTheRadiologyRooms()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(Radiology));
    }

    // A patient short of breath: the interview leaves two conditions; radiology's specialists
    // (the examinations' fallback department) take the X-ray and the angiography, which find what
    // both have, and the CT, which finds the clot only the embolism has.
    static void Radiology()
    {
        Department medicine = StartWithOffice(2);
        BuildRadiology();
        int payment;
        BehaviorPatient patient = RunUntilTreated(medicine, "DIA_PULMONARY_EMBOLISM", 4000, out payment);
        AssertExamined(patient, "EXM_INTERVIEW", "EXM_XRAY", "EXM_ANGIOGRAPHY", "EXM_CT");
        Assert.Equal("DIA_PULMONARY_EMBOLISM", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.Equal(patient.GetInsurancePayment(true), payment);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void APatientIsExaminedByTheOfficesOwnAndOptionalEquipment()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(Office));
    }

    // A dizzy patient: the chest examination, the urine analysis (at the WC, its sample tested in
    // the stat lab), the palpation and the ultrasound leave both conditions; the differential
    // diagnosis at the medical library rules out the one he does not have.
    static void Office()
    {
        Department medicine = StartWithOffice(28);
        PatientVisitTests.Object("OBJECT_SAMPLE_TRAY", 13, 21, Direction.SW);
        PatientVisitTests.Object("OBJECT_ULTRASOUND", 15, 21, Direction.SW);
        PatientVisitTests.Object("OBJECT_MEDICAL_LIBRARY", 17, 21, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_STAT_LAB", 27, 18, 31, 21);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 28, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_MEDICAL_FRIDGE", 30, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_LAB_ANALYZER", 30, 21, Direction.SW);
        PatientVisitTests.Hire(medicine, Candidates(medicine).m_availableTechnologists, 28, 20);
        // The WC as a player builds it: the emergency department's room list, the toilet from the objects panel.
        Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
        StaffingTests.Press(KeyCode.Alpha1 + Hospital.Instance.m_departments.IndexOf(emergency));
        GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        BuildingPanelTests.PanTo(24, 19);
        BuildingPanelTests.ListButton(MapEditorUIController.Instance.m_roomPanel, "ROOM_TYPE_WC").onClick.Invoke();
        EngineLoop.RunFrames(2);
        BuildingTests.Drag(23, 18, 25, 20);
        BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
        BuildingTests.Click(BuildingTests.Panel.m_buttonObjects);
        BuildingPanelTests.ListButton(MapEditorUIController.Instance.m_objectPanel, "OBJECT_TOILET").onClick.Invoke();
        EngineLoop.RunFrames(2);
        BuildingTests.Press(24, 19);
        Assert.Equal("OBJECT_TOILET", BuildingTests.ObjectAt(24, 19).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
        GameModePanelController.Instance.m_buttonGame.GetComponent<Button>().onClick.Invoke();
        int payment;
        var onToilet = new HashSet<Entity>();
        BehaviorPatient patient = RunUntilTreated(medicine, "DIA_HYPERTENSION", 2000, out payment, onToilet);
        AssertExamined(patient, "EXM_INTERVIEW", "EXM_PHYSICAL_CHEST", "EXM_URINE_ANALYSIS", "EXM_STAT_LAB_URINE_TEST", "EXM_PALPATION", "EXM_ULTRASOUND", "EXM_DIFFERENTIAL_DIAGNOSIS");
        Assert.Contains(patient.m_entity, onToilet);
        Assert.Equal("DIA_HYPERTENSION", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.Equal(patient.GetInsurancePayment(true), payment);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void APatientIsTreatedByPrescriptionReceiptAndProcedure()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(Treatments));
    }

    // A patient with chest pressure: the heart monitoring finds the ischemia; the doctor
    // prescribes a nitrate at his desk and prints an aspirin receipt at the printer; the lab
    // specialist of the treatment room gives him an infusion on its bed.
    static void Treatments()
    {
        Department medicine = StartWithOffice(1);
        PatientVisitTests.Object("OBJECT_HEART_MONITOR", 18, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_PRINTER", 19, 21, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_TREATMENT_ROOM", 33, 18, 38, 22);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 34, 21, Direction.SW);
        PatientVisitTests.Object("OBJECT_TREATMENT_BED", 35, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_CONTRAST_CABINET", 37, 21, Direction.SW);
        PatientVisitTests.Hire(medicine, Candidates(medicine).m_availableTechnologists, 34, 22);
        int payment;
        BehaviorPatient patient = RunUntilTreated(medicine, "DIA_ANGINA", 1200, out payment);
        AssertExamined(patient, "EXM_INTERVIEW", "EXM_HEART_MONITORING");
        Assert.Equal("DIA_ANGINA", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        ProcedureQueue queue = patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue;
        // The prescription and the receipt stay active: the patient takes them home.
        Assert.Equal(new[] { "TRT_NITRATE_PRESCRIPTION", "TRT_ASPIRIN_RECEIPT" }, queue.m_activeTreatmentStates.ConvertAll(t => t.m_treatment.Entry.DatabaseID.ToString()));
        Assert.True(queue.HasFinishedTreatment(Database.Instance.GetEntry<GameDBTreatment>("TRT_INFUSION")));
        Assert.Equal(patient.GetInsurancePayment(true), payment);
        SandboxTests.ExitToMenu();
    }
}
