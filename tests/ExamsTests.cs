using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;

// J35's examinations and treatments beyond the interview and the lab, in a sandbox game on the
// shipped data, behind the launch check: internal medicine's office with its own and optional
// equipment, the radiology rooms and a treatment room, as a player builds them.
public class ExamsTests
{
    // The staffed clinic, and on a second block internal medicine's office with a desk, its
    // waiting room and its doctor; then the rooms and objects a test names, and the staff of its
    // rooms. Patients whose examinations are missing wait for the player.
    static Department StartWithOffice()
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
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

    // The X-ray, CT and angiography rooms, each with a desk for its lab specialist.
    static void BuildRadiology(Department medicine)
    {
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
        PatientVisitTests.Hire(medicine, Candidates(medicine).m_availableTechnologists, 13, 26);
        PatientVisitTests.Hire(medicine, Candidates(medicine).m_availableTechnologists, 19, 26);
        PatientVisitTests.Hire(medicine, Candidates(medicine).m_availableTechnologists, 27, 26);
    }

    // Runs the game until a patient of the condition has left treated; the clinic income the
    // department gained as he left is his payment.
    static BehaviorPatient RunUntilTreated(Department medicine, string condition, int frames, out int payment)
    {
        BehaviorPatient treated = null;
        int income = 0, paid = 0;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            int now = medicine.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic;
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                BehaviorPatient p = c.GetComponent<BehaviorPatient>();
                if (p != null && p.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString() == condition
                    && p.m_state.m_treatedCounted && p.m_state.m_patientState == PatientState.Leaving)
                {
                    treated = p;
                    paid = now - income;
                }
            }
            income = now;
            if (++sm_frame % 50 == 0) Dump();
            return treated != null || EngineLoop.ExceptionCount > 0;
        }, frames));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        payment = paid;
        return treated;
    }

    static int sm_frame;
    static void Dump()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("== frame " + sm_frame + " day " + DayTime.Instance.GetDay() + " h " + DayTime.Instance.GetDayTimeHours());
        foreach (Entity c in Hospital.Instance.m_characters)
        {
            BehaviorPatient p = c.GetComponent<BehaviorPatient>();
            if (p == null) { var e = c.GetComponent<EmployeeComponent>(); if (e != null) { var d = c.GetComponent<BehaviorDoctor>(); var l = c.GetComponent<BehaviorLabSpecialist>(); sb.AppendLine("  staff " + c.Name + " " + (d != null ? d.m_state.m_doctorState.ToString() : "") + (l != null ? l.m_state.m_labSpecialistState.ToString() : "") + " anim " + c.GetComponent<AnimModelComponent>().m_state.m_currentAnimationID + "/" + c.GetComponent<AnimModelComponent>().m_state.m_currentAnimationLooping + "/" + c.GetComponent<AnimModelComponent>().m_state.m_animationTime + " idle=" + c.GetComponent<AnimModelComponent>().IsIdle() + " room " + (e.m_state.m_homeRoom.GetEntity() == null ? "-" : e.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString())); } continue; }
            ProcedureComponent pc = c.GetComponent<ProcedureComponent>();
            var q = pc.m_state.m_procedureQueue;
            sb.Append("  " + c.Name + " " + p.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID + " " + p.m_state.m_patientState + " diag=" + (p.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null || p.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry == null ? "-" : p.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString()) + " poss=" + p.m_state.m_medicalCondition.m_possibleDiagnoses.Count);
            sb.Append(" done:"); foreach (var x in q.m_finishedExaminations) sb.Append(x.m_examination.Entry.DatabaseID + ",");
            sb.Append(" planned:"); foreach (var x in q.m_plannedExaminationStates) sb.Append(x.m_examination.Entry.DatabaseID + "/" + x.m_reservationStatus + ",");
            sb.Append(" active:" + (q.m_activeExamination == null || q.m_activeExamination.Entry == null ? "-" : q.m_activeExamination.Entry.DatabaseID.ToString()));
            sb.Append(" avail:"); for (int i = 0; i < pc.m_examinationAvailability.m_keys.Count; i++) sb.Append(pc.m_examinationAvailability.m_keys[i].DatabaseID + "=" + pc.m_examinationAvailability.m_values[i] + ",");
            sb.Append(" tavail:"); for (int i = 0; i < pc.m_treatmentAvailability.m_keys.Count; i++) sb.Append(pc.m_treatmentAvailability.m_keys[i].DatabaseID + "=" + pc.m_treatmentAvailability.m_values[i] + ",");
            sb.Append(" tplanned:"); foreach (var x in q.m_plannedTreatmentStates) sb.Append(x.m_treatment.Entry.DatabaseID + ",");
            sb.Append(" tactive:"); foreach (var x in q.m_activeTreatmentStates) sb.Append(x.m_treatment.Entry.DatabaseID + ",");
            sb.AppendLine();
        }
        foreach (ProcedureScript s in ProcedureManager.GetInstance().m_scriptEntities) sb.AppendLine("  script " + s.m_stateData.m_scriptName + " " + s.m_stateData.m_state + " t=" + s.m_stateData.m_timeInState);
        System.IO.File.AppendAllText("/tmp/exams_debug.txt", sb.ToString());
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
        SandboxTests.RunLogged(Radiology);
    }

    // A patient short of breath: the interview leaves two conditions; the X-ray and the
    // angiography find what both have, the CT the clot only the embolism has.
    static void Radiology()
    {
        UnityEngine.Random.InitState(28);
        Department medicine = StartWithOffice();
        BuildRadiology(medicine);
        int payment;
        BehaviorPatient patient = RunUntilTreated(medicine, "DIA_PULMONARY_EMBOLISM", 6000, out payment);
        AssertExamined(patient, "EXM_INTERVIEW", "EXM_XRAY", "EXM_ANGIOGRAPHY", "EXM_CT");
        Assert.Equal("DIA_PULMONARY_EMBOLISM", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.Equal(patient.GetInsurancePayment(true), payment);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void APatientIsExaminedByTheOfficesOwnAndOptionalEquipment()
    {
        SandboxTests.RunLogged(Office);
    }

    // A dizzy patient: the chest examination, the urine analysis (at the WC), the palpation and the
    // ultrasound leave both conditions; the differential diagnosis at the medical library rules
    // out the one he does not have.
    static void Office()
    {
        UnityEngine.Random.InitState(28);
        Department medicine = StartWithOffice();
        PatientVisitTests.Object("OBJECT_SAMPLE_TRAY", 13, 21, Direction.SW);
        PatientVisitTests.Object("OBJECT_ULTRASOUND", 15, 21, Direction.SW);
        PatientVisitTests.Object("OBJECT_MEDICAL_LIBRARY", 17, 21, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_WC", 23, 18, 25, 20);
        PatientVisitTests.Object("OBJECT_TOILET", 24, 19, Direction.SW);
        int payment;
        BehaviorPatient patient = RunUntilTreated(medicine, "DIA_HYPERTENSION", 3000, out payment);
        AssertExamined(patient, "EXM_INTERVIEW", "EXM_PHYSICAL_CHEST", "EXM_URINE_ANALYSIS", "EXM_PALPATION", "EXM_ULTRASOUND", "EXM_DIFFERENTIAL_DIAGNOSIS");
        Assert.Equal("DIA_HYPERTENSION", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.Equal(patient.GetInsurancePayment(true), payment);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void APatientIsTreatedByPrescriptionReceiptAndProcedure()
    {
        SandboxTests.RunLogged(Treatments);
    }

    // A patient with chest pressure: the heart monitoring finds the ischemia; the doctor
    // prescribes a nitrate at his desk, prints an aspirin receipt, and gives an infusion in the
    // treatment room.
    static void Treatments()
    {
        UnityEngine.Random.InitState(28);
        Department medicine = StartWithOffice();
        PatientVisitTests.Object("OBJECT_HEART_MONITOR", 18, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_PRINTER", 19, 21, Direction.SW);
        PatientVisitTests.Room("ROOM_TYPE_TREATMENT_ROOM", 33, 18, 38, 22);
        PatientVisitTests.Object("OBJECT_BLOOD_DRAW_CHAIR", 34, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_INFUSION_STAND", 36, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_NURSES_DESK", 35, 20, Direction.SW);
        PatientVisitTests.Hire(medicine, Candidates(medicine).m_availableNormalNurses, 35, 21);
        int payment;
        BehaviorPatient patient = RunUntilTreated(medicine, "DIA_ANGINA", 3000, out payment);
        AssertExamined(patient, "EXM_INTERVIEW", "EXM_HEART_MONITORING");
        Assert.Equal("DIA_ANGINA", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        ProcedureQueue queue = patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue;
        foreach (string treatment in new[] { "TRT_NITRATE_PRESCRIPTION", "TRT_ASPIRIN_RECEIPT", "TRT_INFUSION" })
            Assert.True(queue.HasFinishedTreatment(Database.Instance.GetEntry<GameDBTreatment>(treatment)), treatment + string.Join(",", queue.m_finishedTreatmentStates.ConvertAll(t => t.m_treatment.Entry.DatabaseID.ToString())) + " active " + string.Join(",", queue.m_activeTreatmentStates.ConvertAll(t => t.m_treatment.Entry.DatabaseID.ToString())) + " planned " + string.Join(",", queue.m_plannedTreatmentStates.ConvertAll(t => t.m_treatment.Entry.DatabaseID.ToString())));
        Assert.Equal(patient.GetInsurancePayment(true), payment);
        SandboxTests.ExitToMenu();
    }
}
