using System.Collections.Generic;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;

// J36/J45 trauma care: an accepted crash's trauma patients, brought by the ambulance to the emergency
// department's trauma center, are stabilized at the bed by an on-call emergency surgeon.
public class TraumaTests
{
    [Fact]
    public void ACrashsTraumaPatientIsStabilizedInTheTraumaCenter()
    {
        SandboxTests.RunLogged(StabilizeTheCrash);
    }

    static void StabilizeTheCrash()
    {
        UnityEngine.Random.InitState(29);
        Department emergency = CrashTests.StartWithEventReadyEmergency("ROOM_TYPE_TRAUMA_CENTER");
        // The emergency department's on-call room beside the trauma center: an acute medicine doctor
        // (the surgery role an emergency doctor takes) on each shift.
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(40, 4), new Vector2i(47, 12), true);
        PatientVisitTests.Room("ROOM_TYPE_ON_CALL_ROOM", 41, 6, 45, 10);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 42, 8, Direction.SW);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 44, 8, Direction.SW);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
        Entity surgeon = PatientVisitTests.Hire(emergency, candidates.m_availableAdvancedDiagnoses, 42, 9);
        HiringManager.Instance.m_shift = Shift.NIGHT;
        PatientVisitTests.Hire(emergency, candidates.m_availableAdvancedDiagnoses, 44, 9);
        HiringManager.Instance.m_shift = Shift.DAY;
        Assert.True(surgeon.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY")));

        GlobalScript script = CrashTests.AcceptTheCrash();
        List<Entity> patients = script.m_stateData.m_characters.Select(p => p.GetEntity()).ToList();
        var seen = new Dictionary<Entity, HashSet<HospitalizationState>>();
        patients.ForEach(p => seen[p] = new HashSet<HospitalizationState>());
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        TileObject bed = Hospital.Instance.GetGroundFloor().m_tileObjects[35, 8].m_centerObject;
        Entity stabilized = null, stabilizer = null;
        var steps = new HashSet<string>();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            foreach (Entity p in patients)
            {
                ProcedureScript procedure = p.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
                if (procedure is ProcedureScriptTreatmentStabilization)
                {
                    steps.Add(procedure.m_stateData.m_state);
                    if (procedure.m_stateData.m_procedureScene.m_doctors[0].GetEntity() != null)
                        stabilizer = procedure.m_stateData.m_procedureScene.m_doctors[0].GetEntity();
                }
                HospitalizationState state = p.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState;
                seen[p].Add(state);
                if (seen[p].Contains(HospitalizationState.BeingStabilized) && state == HospitalizationState.InBed)
                    stabilized = p;
            }
            return stabilized != null;
        }, 4000));
        // Carried to the trauma center's bed, he waited for the on-call surgeon, who came to the bed's
        // side and stabilized him there.
        Assert.True(stabilized.GetComponent<WalkComponent>().IsSittingOn(bed));
        Assert.Subset(steps, new HashSet<string> { ProcedureScriptTreatmentStabilization.STATE_WAIT_FOR_CHARACTERS, ProcedureScriptTreatmentStabilization.STATE_START_STABILIZATION });
        Assert.True(stabilizer.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY")));
        Assert.Equal(emergency, stabilizer.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
        Assert.Equal("TRT_HOSPITALIZATION_TRAUMA", stabilized.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString());
        Assert.Contains(HospitalizationState.WaitingForStabilization, seen[stabilized]);
        Assert.False(stabilized.GetComponent<HospitalizationComponent>().m_state.m_traumaStabilization);
        Assert.NotEqual(0, emergency.m_departmentPersistentData.m_todaysStatistics.m_stabilizations);
        SandboxTests.ExitToMenu();
    }
}
