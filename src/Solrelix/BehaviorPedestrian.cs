/*
 * Drives a pedestrian in a loop: Idle, then Walking to a destination, IdleAtDestination,
 * WalkingBack to the spawn point, and Idle again. Each idle state waits its respawn seconds and
 * then only moves between its appearance hour and 22:00. Each time a walk ends, the pedestrian
 * gets new random personal info and a reset model, so they come back looking like someone else.
 * The pedestrian is hidden in every state except the two walking ones.
 */
using GLib;
using System;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// The data the behavior saves and restores; GetPersistentData returns this object itself.
	/// </summary>
	public class BehaviorPedestrianPersistentData
	{
		public BehaviorPedestrianState m_state;
		public float m_timeInState = 0.0f;
		/// <summary>
		/// An hour of the day; the pedestrian moves only after this hour.
		/// </summary>
		public float m_timeOfAppearance;
		public float m_respawnTimeSeconds;
	}

	public class BehaviorPedestrian : Behavior
	{
		public BehaviorPedestrianPersistentData m_state;

		public BehaviorPedestrian(Entity entity) : base(entity)
		{
			m_state = new BehaviorPedestrianPersistentData();
			m_state.m_state = BehaviorPedestrianState.Uninitialized;
			// Picks a random appearance hour from 6 to 10 and a respawn wait from 10 to 30
			// seconds.
			m_state.m_timeOfAppearance = UnityEngine.Random.Range(6.0f, 10.0f); //Hour: 00.0 - 24.0
			m_state.m_respawnTimeSeconds = UnityEngine.Random.Range(10.0f, 30.0f);
		}

		/// <summary>
		/// Restoring from saved data keeps the saved random values instead of rolling new ones.
		/// </summary>
		public BehaviorPedestrian(Entity character, BehaviorPedestrianPersistentData stateData) : base(character)
		{
			m_state = stateData;
		}

		public override void AddToHospital()
		{
		}

		public void SwitchState(BehaviorPedestrianState state)
		{
			// Resets the timer so that each state measures its own wait from zero.
			m_state.m_state = state;
			m_state.m_timeInState = 0;
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		public override void Update(float deltaTime)
		{
			// Time is added before the switch, so this frame already counts toward the state's
			// checks.
			m_state.m_timeInState += deltaTime;
			switch (m_state.m_state)
			{
				case BehaviorPedestrianState.Uninitialized:
					Init();
					break;
				case BehaviorPedestrianState.Idle:
					UpdateStateIdle();
					break;
				case BehaviorPedestrianState.Walking:
					UpdateStateWalking();
					break;
				case BehaviorPedestrianState.IdleAtDestination:
					UpdateStateIdleAtDestination();
					break;
				case BehaviorPedestrianState.WalkingBack:
					UpdateStateWalkingBack();
					break;
				default:
					break;
			}
		}

		private void Init()
		{
			//Initially, the only state the pedestrian behavior makes sense is idle, start there
			SwitchState(BehaviorPedestrianState.Idle);
		}

		//Generate new visuals for the character. 
		private void Reset()
		{
			this.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo = CharacterPersonalInfo.CreateRandomPersonalInfo(null, null);
			this.GetComponent<AnimModelComponent>().Reset();
		}

		private void UpdateStateIdle()
		{
			// Waits the respawn time, then moves only between the appearance hour and 22:00.
			if (m_state.m_timeInState > m_state.m_respawnTimeSeconds && DayTime.Instance.GetDayTimeHours() > m_state.m_timeOfAppearance &&
				DayTime.Instance.GetDayTimeHours() < 22.0f)
			{
				this.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.DEBUG_GetPedestiranDestinationPosition(), this.GetComponent<WalkComponent>().GetFloorIndex());
				SwitchState(BehaviorPedestrianState.Walking);
			}
		}

		private void UpdateStateWalking()
		{
			// When the walk component is no longer busy, the destination has been reached.
			if (!this.GetComponent<WalkComponent>().IsBusy())
			{
				//Get new visuals
				Reset();
				SwitchState(BehaviorPedestrianState.IdleAtDestination);
			}
		}

		private void UpdateStateIdleAtDestination()
		{
			if (m_state.m_timeInState > m_state.m_respawnTimeSeconds && DayTime.Instance.GetDayTimeHours() > m_state.m_timeOfAppearance &&
				DayTime.Instance.GetDayTimeHours() < 22.0f)
			{
				this.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.DEBUG_GetPedestiranSpawnPosition(), this.GetComponent<WalkComponent>().GetFloorIndex());
				SwitchState(BehaviorPedestrianState.WalkingBack);
			}
		}

		private void UpdateStateWalkingBack()
		{
			if (!this.GetComponent<WalkComponent>().IsBusy())
			{
				//Get new visuals
				Reset();
				SwitchState(BehaviorPedestrianState.Idle);
			}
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
			// Only a pedestrian in one of the two walking states is visible.
			return m_state.m_state != BehaviorPedestrianState.Walking && m_state.m_state != BehaviorPedestrianState.WalkingBack;
		}

		public override AccessRights GetAccessRights()
		{
			return AccessRights.PEDESTRIAN;
		}

		public override string GetProfilerName()
		{
			return "Hospital::UpdateCharacterPedestrian";
		}
	}
}
