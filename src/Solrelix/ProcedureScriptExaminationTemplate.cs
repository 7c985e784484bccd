/*
 * Shows the examination's icon over the doctor for a set time. Activate speaks it with no dialogue
 * and enters DELAY. ScriptUpdate adds up time, and after more than 5 seconds it switches to IDLE;
 * unlike the lab script, it sends the doctor no override messages.
 */
using System;
using GLib;

namespace Solrelix
{
	public class ProcedureScriptExaminationTemplate : ProcedureScript
	{
		public const String STATE_DELAY = "DELAY";
		public const String STATE_IDLE = "IDLE";
		
		public ProcedureScriptExaminationTemplate()
		{
		}
		
		
		public override void ScriptUpdate(float deltaTime)
		{	
			m_stateData.m_timeInState += deltaTime;
			
			if (m_stateData.m_timeInState > 5f)
			{
				// The bubble is hidden on Doctor, the entity Activate speaks through.
				m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();

				SwitchState(STATE_IDLE);
			}
		}
		
		public override void Activate()
		{
			Entity employeeCharacter = m_stateData.m_procedureScene.Doctor.GetEntity();
			SpeakCharacter(employeeCharacter, null, m_stateData.m_examination.Entry.IconIndex);
			
			SwitchState(STATE_DELAY);
		}
		
		public override bool IsIdle()
		{
			return (m_stateData.m_state == STATE_IDLE);
		}
	}
}
