/*
 * A minimal behavior: it starts Uninitialized, moves to Idle on its first update, and does nothing
 * in Idle. Its state and time-in-state are returned as the persistent data.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class BehaviorTemplatePersistentData
	{
		public BehaviorTemplateState m_state;
		public float m_timeInState = 0.0f;
	}

	public class BehaviorTemplate : Behavior
	{
		public BehaviorTemplatePersistentData m_state;

		public BehaviorTemplate(Entity entity) : base(entity)
		{
			m_state = new BehaviorTemplatePersistentData();
			m_state.m_state = BehaviorTemplateState.Uninitialized;
		}

		public override void AddToHospital()
		{
		}

		/// <summary>
		/// Resets the timer so that each state counts from zero.
		/// </summary>
		public void SwitchState(BehaviorTemplateState state)
		{
			m_state.m_state = state;
			m_state.m_timeInState = 0;
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		public override void Update(float deltaTime)
		{
			// Time is added before the dispatch, and Uninitialized becomes Idle on the first
			// update.
			m_state.m_timeInState += deltaTime;
			switch (m_state.m_state)
			{
				case BehaviorTemplateState.Uninitialized:
					Init();
					break;
				case BehaviorTemplateState.Idle:
					UpdateStateIdle();
					break;
				default:
					break;
			}
		}

		private void Init()
		{
			//Initially, the only state the template behavior makes sense is idle, start there
			SwitchState(BehaviorTemplateState.Idle);
		}

		private void UpdateStateIdle()
		{
		}

		public override void ReceiveMessage(Message message)
		{
		}

		public override bool IsFree()
		{
			return true;
		}

		public override bool IsHidden()
		{
			// The behavior always reports itself as visible and free.
			return false;
		}
	}
}
