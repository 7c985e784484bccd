using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;

// J36's death: a ward patient's collapse the rules give no chance of survival ends in death, its
// notification, and the body handled as the base game does.
public class DeathTests
{
    [Fact]
    public void ACollapseEndsInDeath()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(CollapseToDeath));
    }

    // CollapseTests' ward and arrhythmia walk-in, with EmergencyTests' ICU beside it: his cardiac
    // arrest in the ward's bed sends him to the ICU, where a later collapse (COLLAPSE_SURVIVAL's
    // chances fall with each) kills him.
    static void CollapseToDeath()
    {
        StartWithIcu();
        Entity patient = CollapseTests.WalkIn("DIA_ARRHYTHMIA", 2, 3000);
        BehaviorPatient behavior = patient.GetComponent<BehaviorPatient>();
        HospitalizationComponent hospitalization = patient.GetComponent<HospitalizationComponent>();
        var states = new HashSet<HospitalizationState>();
        var steps = new HashSet<string>();
        TileObject icuBed = null;
        Assert.True(SandboxTests.RunUntil(() =>
        {
            states.Add(hospitalization.m_state.m_hospitalizationState);
            ProcedureScript script = patient.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
            if (script is ProcedureScriptCollapse)
                steps.Add(script.m_stateData.m_state);
            if (hospitalization.m_state.m_bed.GetEntity() != null && hospitalization.m_state.m_bed.GetEntity().HasTag("transport_point"))
                icuBed = hospitalization.m_state.m_bed.GetEntity();
            return behavior.m_state.m_patientState == PatientState.Left || hospitalization.m_state.m_hospitalizationState == HospitalizationState.Dead;
        }, 3000), string.Join(",", states));
        // Collapsed in the ward's bed, carried on the stretcher to the ICU's bed, died there.
        Assert.Subset(states, new HashSet<HospitalizationState> { HospitalizationState.CollapsingInBed, HospitalizationState.Dead });
        Assert.Subset(steps, new HashSet<string> { ProcedureScriptCollapse.STATE_FINDING_BED, ProcedureScriptCollapse.STATE_TRANSPORTING });
        Assert.True(behavior.m_state.m_criticalCollapseCount > 1);
        Assert.False(behavior.m_state.m_willSurviveCollapse);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_PATIENT_DIED");
        // The body: dead, its bed freed for the next patient, faded out where it lay.
        Assert.True(hospitalization.m_state.m_dead);
        Assert.Null(icuBed.Owner);
        Assert.Null(hospitalization.m_state.m_bed.GetEntity());
        Assert.True(SandboxTests.RunUntil(() => patient.GetComponent<AnimModelComponent>().m_state.m_fadeState == FadeState.FADED_OUT, 400));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // The ward (CareTests.StartWithWard, two more beds and a stretcher), the ICU department
    // (EmergencyTests' rooms and staff; its bed a transport point the stretcher brings patients
    // to).
    internal static void StartWithIcu()
    {
        Entity nurse;
        CareTests.StartWithWard(out nurse, seed: 1);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 15, 14, Direction.SW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 13, 12, Direction.SW);
        // The ward's stretcher the responding nurse carries him on.
        PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 16, 12, Direction.SW);
        EmergencyTests.BuildIcu("COMPOSITE_OBJECT_HOSPITAL_BED_TRANSPORT", Direction.NW);
        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
    }
}
