/*
 * Runs a treatment scene in which the doctor shows the treatment's icon and talks until more than
 * five seconds of state time have accumulated. The doctor then falls silent and the script reports
 * idle.
 */
namespace Solrelix
{
    public class ProcedureScriptTreatmentTemplate : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_DOCTOR_TALKING = "DOCTOR_TALKING";

        public override void Activate()
        {
            GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            SpeakCharacter(doctor, null, m_stateData.m_treatment.Entry.IconIndex, -1f);

            SwitchState(STATE_DOCTOR_TALKING);
        }

        public override void ScriptUpdate(float deltaTime)
        {
            // Time accumulates in every state, but only the talking state has update logic.
            m_stateData.m_timeInState += deltaTime;

            switch (m_stateData.m_state)
            {
                case STATE_DOCTOR_TALKING:
                    UpdateStateDoctorTalking();
                    break;
            }
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        private void UpdateStateDoctorTalking()
        {
            // The check is strict: talking ends on the first update after the time in state
            // exceeds 5.
            if (m_stateData.m_timeInState > 5.0f)
            {
                GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
                SilenceCharacter(doctor);

                SwitchState(STATE_IDLE);
            }
        }
    }
}
