/*
 * Holds the doctor in a timed lab wait. Activate puts a bubble on the doctor, overrides their
 * behavior and enters DELAY. ScriptUpdate adds up time, and after more than 10 seconds it hides
 * the bubble, cancels the override and switches to IDLE, which IsIdle reports.
 */
using System;
using GLib;

namespace Solrelix
{
	public class ProcedureScriptExaminationStatLab : ProcedureScript
	{
		public const String STATE_DELAY = "DELAY";
		public const String STATE_IDLE = "IDLE";
		
		public ProcedureScriptExaminationStatLab()
		{
		}
		
		
		public override void ScriptUpdate(float deltaTime)
		{	
			m_stateData.m_timeInState += deltaTime;
			
			if (m_stateData.m_timeInState > 10f)
			{
				m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();

				m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));

				SwitchState(STATE_IDLE);
			}
		}
		
		public override void Activate()
		{
			m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_EXM_STAT_LAB_EXAMINATION_2");
			m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			
			SwitchState(STATE_DELAY);
		}
		
		public override bool IsIdle()
		{
			return (m_stateData.m_state == STATE_IDLE);
		}
	}
}
