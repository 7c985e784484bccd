/*
 * Plays "rest at home" advice: Activate enters DOCTOR_TALKING and shows the doctor's home bubble,
 * and the state returns to IDLE once more than 5 s have passed.
 */
using GLib;

namespace Solrelix
{
	public class ProcedureScriptTreatmentRestAtHome : ProcedureScript
	{
		public new const string STATE_IDLE = "IDLE";
		public const string STATE_DOCTOR_TALKING = "DOCTOR_TALKING";

		public ProcedureScriptTreatmentRestAtHome()
		{
		}

		public override void Activate()
		{
			SwitchState(STATE_DOCTOR_TALKING);
			m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_HOME", -1);
		}
		
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			
			if (m_stateData.m_state == STATE_DOCTOR_TALKING)
			{
				UpdateStateDoctorTalking();				
			}
		}	

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
		
		private void UpdateStateDoctorTalking()
		{
			// This is the only handled state; after IDLE, updates just advance the timer.
			if (m_stateData.m_timeInState > 5.0f)
			{
				SwitchState(STATE_IDLE);
			}
		}
	}
}
