using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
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
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => OperateAndRelease(5, "DPT_ORTHOPAEDICS_AND_TRAUMATOLOGY", "ROOM_TYPE_DOCTORS_OFFICE", "TRT_ARM_FRACTURE_SURGERY")));
    }

    [Fact]
    public void ALegFractureIsOperatedOnInOrthopaedics()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => OperateAndRelease(1, "DPT_ORTHOPAEDICS_AND_TRAUMATOLOGY", "ROOM_TYPE_DOCTORS_OFFICE", "TRT_LEG_FRACTURE_SURGERY")));
    }

    [Fact]
    public void AHematomaIsOperatedOnInNeurology()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => OperateAndRelease(1, "DPT_NEUROLOGY", "ROOM_TYPE_DOCTORS_OFFICE", "TRT_CRANIOTOMY")));
    }

    [Fact]
    public void HemorrhoidsAreLigatedInGeneralSurgery()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() => OperateAndRelease(6, "DPT_GENERAL_SURGERY_DEPARTMENT", "ROOM_TYPE_GENERAL_SURGERY_OFFICE", "TRT_HEMORRHOID_LIGATION")));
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
