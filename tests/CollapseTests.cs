using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;

// J36's collapses: a hospitalized patient's condition worsens to a collapse in the ward's bed, the
// nearest staff answer it, and the patient is resuscitated (or dies).
public class CollapseTests
{
    [Fact]
    public void AHospitalizedPatientCollapsesIsResuscitatedAndTakenAway()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(CollapseInBed));
    }

    // A walk-in whose arrhythmia goes unseen by the interview is admitted to the internal medicine
    // ward (three more beds, for the day's other patients); the unseen irregular heartbeat stops his
    // heart in bed, a free member of staff runs to him and resuscitates him (a first critical
    // collapse is survived); with no ICU to move him to he is sent away, and an outside ambulance
    // carries him off on its stretcher.
    static void CollapseInBed()
    {
        Entity nurse;
        CareTests.StartWithWard(out nurse, seed: 1);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 15, 14, Direction.SW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 13, 12, Direction.SW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 15, 12, Direction.SW);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
        Entity patient = WalkIn("DIA_ARRHYTHMIA", 4, 3000);
        BehaviorPatient behavior = patient.GetComponent<BehaviorPatient>();
        HospitalizationComponent hospitalization = patient.GetComponent<HospitalizationComponent>();
        var states = new HashSet<HospitalizationState>();
        var steps = new HashSet<string>();
        Entity responder = null;
        Assert.True(SandboxTests.RunUntil(() =>
        {
            states.Add(hospitalization.m_state.m_hospitalizationState);
            ProcedureScript script = patient.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
            if (script is ProcedureScriptCollapse)
            {
                steps.Add(script.m_stateData.m_state);
                if (script.m_stateData.m_procedureScene.m_indistinctEmployees.Count > 0 && script.m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity() != null)
                    responder = script.m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity();
            }
            return behavior.m_state.m_patientState == PatientState.Left || behavior.m_state.m_patientState == PatientState.Dead;
        }, 3000));

        // Collapsed in his bed, answered by staff who came to him, resuscitated.
        Assert.Subset(states, new HashSet<HospitalizationState> { HospitalizationState.InBed, HospitalizationState.CollapsingInBed });
        Assert.Subset(steps, new HashSet<string> { ProcedureScriptCollapse.STATE_EMPLOYEE_GOING_TO_PATIENT, ProcedureScriptCollapse.STATE_PATIENT_CARE_IDLE, ProcedureScriptCollapse.STATE_TRANSPORTED_AWAY });
        Assert.NotNull(responder.GetComponent<EmployeeComponent>());
        Assert.Equal(1, behavior.m_state.m_criticalCollapseCount);
        Assert.True(behavior.m_state.m_willSurviveCollapse);
        Assert.Equal(PatientState.Left, behavior.m_state.m_patientState);
        // Taken away for want of an ICU, which the notifications tell.
        Assert.True(behavior.m_state.m_sentAway);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_COLLAPSE_TAKEN_AWAY");
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // Runs the game, seeded, at the fastest speed until the draw brings a walk-in of the condition.
    internal static Entity WalkIn(string condition, int seed, int frames)
    {
        UnityEngine.Random.InitState(seed);
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Entity patient = null;
        Assert.True(SandboxTests.RunUntil(() => (patient = Hospital.Instance.m_characters.Find(c => c.GetComponent<BehaviorPatient>() != null && c.GetComponent<BehaviorPatient>().m_state.m_medicalCondition != null
            && c.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString() == condition)) != null, frames));
        return patient;
    }
}
