/*
 * Relieves a patient's boredom in one of three ways chosen in Activate. On a roll above 75 it
 * tries to walk to and use a free "distraction" object in the current room. Otherwise, or when
 * none is found, it plays a phone animation if sitting or an idle animation if standing.
 * ScriptUpdate then waits on the walk and use components or on time in state, sends
 * BOREDOM_REDUCED to the BehaviorPatient and returns to STATE_IDLE. Each update branch reads
 * BehaviorPatient, so the main character is expected to have one.
 */
using System;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptNeedBoredom : ProcedureScript 
	{
		public const string STATE_IDLE              = "IDLE";
		public const string STATE_GOING_TO_OBJECT   = "GOING_TO_OBJECT";
		public const string STATE_ON_PHONE          = "ON_PHONE";
		public const string STATE_STANDING_YAWNING  = "STANDING_YAWNING";
		public const string STATE_USING_OBJECT      = "USING_OBJECT";

		public ProcedureScriptNeedBoredom()
		{
			 
		}

		// Called when the owner of the task component should activate
		public override void Activate ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			// Range with int arguments excludes 100, so chance is 0..99 and only 76..99 pass, a 24
			// in 100 chance of seeking a distraction.
			int chance = UnityEngine.Random.Range (0, 100);
			if (chance > 75) 
			{
				
				TileObject distraction = MapScriptInterface.Instance.FindClosestFreeObjectWithTag (entity, this, entity.GetComponent<WalkComponent>().GetCurrentTile(), MapScriptInterface.Instance.GetRoomAt (entity.GetComponent<WalkComponent>()), "distraction", AccessRights.PATIENT, false, null, false);
				if (distraction != null) 
				{
					// The distraction is stored in slot 0 and reserved so the later SINGLE_USE
					// activation uses it; the early return skips the phone and yawning fallback.
					m_stateData.m_procedureScene.m_equipment [0] = distraction;
					entity.GetComponent<UseComponent> ().ReserveObject (GetEquipment (0));
					entity.GetComponent<WalkComponent> ().SetDestination (GetEquipment (0).GetDefaultUsePosition (), GetEquipment (0).GetFloorIndex (), MovementType.WALKING);
					SwitchState (STATE_GOING_TO_OBJECT);
					return;
				}
}
			if (entity.GetComponent<WalkComponent>().IsSitting())
			{
				entity.GetComponent<AnimModelComponent>().PlayAnimation("sit_idle_hold_phone", true);
				entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", 5.0f);
				SwitchState(STATE_ON_PHONE);
			}
			else
			{
				entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", 5.0f);
				SwitchState (STATE_STANDING_YAWNING);
			}
		}

		// Called every frame while this TaskComponent is active
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;

			Entity entity = m_stateData.m_procedureScene.MainCharacter;
			if (m_stateData.m_state == STATE_GOING_TO_OBJECT)
			{
				// Both the walk and any earlier use must have finished before a single use of the
				// distraction starts.
				if (!entity.GetComponent<WalkComponent>().IsBusy()
					&& !entity.GetComponent<UseComponent>().IsBusy())
				{
					SwitchState (STATE_USING_OBJECT);
					m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().Activate (UseComponentMode.SINGLE_USE);
				}
			}
			else if (m_stateData.m_state == STATE_USING_OBJECT)
			{
				if (!entity.GetComponent<UseComponent>().IsBusy())
				{
					// A used distraction reduces boredom by 70, more than the 40 given by either
					// timed fallback.
					entity.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 70.0f));

					SwitchState(STATE_IDLE);
				}
			}
			else if (m_stateData.m_state == STATE_ON_PHONE)
			{
				// After 15 seconds on the phone the character returns to the sitting idle, and the
				// seat the WalkComponent reports is recorded as the patient's chair.
				if (m_stateData.m_timeInState > 15.0f)
				{
					m_stateData.m_procedureScene.MainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("sit_idle", true);

					entity.GetComponent<BehaviorPatient>().m_state.m_chair = entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn;
					entity.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 40.0f));

					SwitchState(STATE_IDLE);
				}
			}
			else if (m_stateData.m_state == STATE_STANDING_YAWNING)
			{
				// The standing fallback ends after 10 seconds with the same 40 reduction as the
				// phone.
				if (m_stateData.m_timeInState > 10.0f)
				{
					m_stateData.m_procedureScene.MainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

					entity.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 40.0f));

					SwitchState(STATE_IDLE);
				}
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
