/*
 * A character behavior run as a state machine. On its first update it plays the idle animation,
 * then walks to the object returned by the closest-object debug search and reserves it. It then
 * uses that object in single-use mode and keeps reserving and reusing it after each use. All state
 * and its timer live in BehaviorTestPersistentData, which GetPersistentData hands out and the
 * second constructor takes back.
 */
using UnityEngine;

namespace Solrelix
{
	public class BehaviorTest : Behavior
	{
		static readonly string[] overridenAnimations = new string[]{"walk"};

		public BehaviorTestPersistentData m_state;

		public BehaviorTest(GLib.Entity entity)
			: base(entity)
		{
			m_state = new BehaviorTestPersistentData();
			m_state.m_state = BehaviorTestState.Uninitialized;
		}

		/// <summary>
		/// The restore path keeps the saved state but replaces the personal info with a random male
		/// doctor profile and resets the animation model.
		/// </summary>
		public BehaviorTest(GLib.Entity character, BehaviorTestPersistentData state)
			: base(character)
		{
			m_state = state;

			this.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo = CharacterPersonalInfo.CreateRandomPersonalInfo("OCCUPATION_DOCTOR", "GENDER_MALE");

			this.GetComponent<AnimModelComponent>().Reset();
		}

		public override void AddToHospital()
		{
		}

		/// <summary>
		/// The timer is zeroed on every switch, so m_timeInState always measures time spent in the
		/// current state; the 5 second check in UpdateStateTransported depends on this.
		/// </summary>
		public void SwitchState(BehaviorTestState state)
		{
			m_state.m_state = state;
			m_state.m_timeInState = 0.0f;
		}

		override public object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Time is added before dispatch, so a state handler sees this frame's delta; the
		/// Uninitialized state runs Init exactly once, because Init moves to Idle.
		/// </summary>
		override public void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;

			switch(m_state.m_state)
			{
				case BehaviorTestState.Uninitialized:
					Init();
					break;

				case BehaviorTestState.Idle:
					UpdateStateIdle();
					break;

				case BehaviorTestState.Walking:
					UpdateStateWalking();
					break;

				case BehaviorTestState.Using:
					UpdateStateUsing();
					break;

				case BehaviorTestState.Transported:
					UpdateStateTransported();
					break;
			}
		}

		private void Init()
		{
			this.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

			SwitchState(BehaviorTestState.Idle);
		}

		/// <summary>
		/// Idle lasts a single update: it sets the walk target to the object's default use tile,
		/// stores the object in m_object001, reserves it and moves to Walking.
		/// </summary>
		private void UpdateStateIdle()
		{
			TileObject closestObject = MapScriptInterface.Instance.DEBUG_FindClosestObject(this.GetComponent<WalkComponent>().GetCurrentTile(), this.GetComponent<WalkComponent>().GetFloorIndex());

			this.GetComponent<WalkComponent>().SetDestination(closestObject.GetDefaultUseTile(), closestObject.GetFloorIndex(), MovementType.WALKING);
			m_state.m_object001 = closestObject;
			this.GetComponent<UseComponent>().ReserveObject(closestObject);

			SwitchState(BehaviorTestState.Walking);
		}

		/// <summary>
		/// Waits until the walk component is no longer busy before activating the reserved object.
		/// </summary>
		private void UpdateStateWalking()
		{
			if (!this.GetComponent<WalkComponent>().IsBusy() && m_state.m_object001 != null)
			{
				this.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(BehaviorTestState.Using);
			}
		}

		/// <summary>
		/// Stays in Using: each time a use finishes it reserves the same object's entity again and
		/// reactivates it, so the character repeats the use indefinitely.
		/// </summary>
		private void UpdateStateUsing()
		{
			if (!this.GetComponent<UseComponent>().IsBusy() && m_state.m_object001 != null)
			{
				this.GetComponent<UseComponent>().ReserveObject(m_state.m_object001.GetEntity());
				this.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
			}
		}

		/// <summary>
		/// Waits until the slide is idle and more than 5 seconds have passed in this state. With x
		/// below 33, for example 20, the slide uses speed 1.8 over 4.0; with x at 40 it uses
		/// EXHAUSTED_WALK_SPEED over 2.0.
		/// </summary>
		private void UpdateStateTransported()
		{
			if (this.GetComponent<SlideComponent>().IsIdle() && m_state.m_timeInState > 5.0f)
			{
				float walkingSpeed = EXHAUSTED_WALK_SPEED;
				float duration = 2.0f;

				if (this.GetComponent<WalkComponent>().m_state.m_currentPosition.m_x < 33)
				{
					walkingSpeed = 1.8f;
					duration = 4.0f;
				}

				this.GetComponent<SlideComponent>().SlideIn(m_state.m_object001.GetEntity(), m_state.m_object002.GetEntity(), walkingSpeed, duration);
				SwitchState(BehaviorTestState.Using);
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
			return false;
		}

		public override AccessRights GetAccessRights()
		{
			return AccessRights.STAFF;
		}

		/// <summary>
		/// Releases both stored objects by clearing their User, so other characters can use them
		/// after this one is deleted.
		/// </summary>
		public void OnDelete()
		{
			if (m_state.m_object001 != null)
			{
				m_state.m_object001.GetEntity().User = null;
			}
			if (m_state.m_object002 != null)
			{
				m_state.m_object002.GetEntity().User = null;
			}
		}

		public override Department GetDepartment()
		{
			return MapScriptInterface.Instance.GetActiveDepartment();
		}
	}
}
