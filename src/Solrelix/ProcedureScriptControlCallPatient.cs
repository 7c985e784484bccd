using GLib;

namespace Solrelix
{
    /// <summary>
    /// The call of a waiting patient (CONTROL_PROCEDURE_CALL_PATIENT and
    /// CONTROL_PROCEDURE_CALL_PATIENT_DOCTOR): the patient's doctor says "next" and the call ends a
    /// moment later. The patient waits in WaitingBeingCalled until this script is idle, then walks to
    /// the office on its own; the doctor keeps the patient as its current patient.
    /// </summary>
    public class ProcedureScriptControlCallPatient : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_CALLING = "CALLING";

        private const float CALL_TIME = 1f;

        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_CALLING && m_stateData.m_timeInState > CALL_TIME)
            {
                Entity doctor = GetCallingDoctor();
                if (doctor != null)
                {
                    doctor.GetComponent<SpeechComponent>().HideBubble();
                }
                SwitchState(STATE_IDLE);
            }
        }

        public override void Activate()
        {
            Entity doctor = GetCallingDoctor();
            if (doctor != null)
            {
                doctor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_NEXT", -1.0f);
                doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_NEXT");
            }
            SwitchState(STATE_CALLING);
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        private Entity GetCallingDoctor()
        {
            BehaviorPatient patient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            return patient.m_state.m_doctor == null ? null : patient.m_state.m_doctor.GetEntity();
        }
    }
}
