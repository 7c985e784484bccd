/*
 * Plays a seated typing session at the employee's work desk. After more than 10 seconds it awards
 * 5 points to the main qualification and queues the character back to a seated pose. Activate
 * starts the session only when a work desk reference is set; otherwise the script goes straight to
 * IDLE, which ScriptUpdate ignores.
 */
using GLib;


namespace Solrelix
{
    public class ProcedureScriptDoctorFilingReports : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_USING_OBJECT = "USING_OBJECT";

        public override void Activate() 
        {
            EmployeeComponent employeeComponent = m_stateData.m_procedureScene.MainCharacter.GetComponent<EmployeeComponent>();
            if (employeeComponent.m_state.m_workDesk != null)
            {
                // For now, only workdesks can be used in this fashion
                
                AnimModelComponent model = m_stateData.m_procedureScene.MainCharacter.GetComponent<AnimModelComponent>();
                // Queues the typing entry animation and then the looping typing animation, so
                // typing continues until ScriptUpdate queues the exit.
                model.QueueAnimation("sit_type_in", false, true);
                model.QueueAnimation("sit_type_idle", true, false);
                m_stateData.m_procedureScene.MainCharacter.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", SoundEventCategory.SFX, 1, 0);
                
                SwitchState(ProcedureScriptDoctorFilingReports.STATE_USING_OBJECT);
            }
            else
            {
                SwitchState(ProcedureScriptDoctorFilingReports.STATE_IDLE);
            }
        }

        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;
            
            if (m_stateData.m_state == STATE_USING_OBJECT)
            {
                // The first update after 10 accumulated seconds ends the session, so at 0.016
                // second frames it ends at about 10.01 seconds.
                if (m_stateData.m_timeInState > 10.0f)
                {
                    m_stateData.m_procedureScene.MainCharacter.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(5);		// Account for performance
                    AnimModelComponent model = m_stateData.m_procedureScene.MainCharacter.GetComponent<AnimModelComponent>();
                    model.QueueAnimation("sit_type_out", false, true);
                    // The stand-up of typing is followed by a non-looping seated idle, which
                    // leaves the character sitting when the script goes IDLE.
                    model.QueueAnimation("sit_idle", false, false);
                    SwitchState(ProcedureScriptDoctorFilingReports.STATE_IDLE);
                }
            }
        }
        
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
