/*
 * Moves a pair of tile objects, one under the head and one under the legs, along the head tile's
 * forward direction over a set time while a sound plays. SlideIn or SlideOut stores the targets,
 * offset and duration and switches state. Update then advances the time in state and, while
 * sliding, recomputes positions each frame until the duration passes; it then stops the sound and
 * settles in IdleIn or Idle. All of this lives in one persistent data object, so a restored slide
 * carries on from its saved state and time.
 */
using System;
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{
	[XmlRootAttribute]
	public class SlideComponentPersistentData
	{
		public SlideComponentState m_slideState;
		public EntityIDPointer<TileObject> m_objectUnderHead;
		public EntityIDPointer<TileObject> m_objectUnderLegs;

		public float m_slideTime;
		public float m_slideOffset;

		// The total amount of time we've been in this state
		public float m_timeInState;
	}

	// A slide component allows tile objects to be moved in a straight line
	public class SlideComponent : Component
	{
		public SlideComponentPersistentData m_state;

		public SlideComponent(Entity parent) : base(parent)
		{
			m_state = new SlideComponentPersistentData();
			// Only the fresh constructor switches to Idle; the restoring constructor keeps the
			// saved state and time untouched.
			SwitchState(SlideComponentState.Idle);
		}

		// This constructor sets a SlideComponent from a persisted state.
		public SlideComponent(Entity parent, SlideComponentPersistentData state) : base(parent)
		{
			m_state = state;
		}

		// Switch the SlideComponent to a new state
		public void SwitchState(SlideComponentState state)
		{
			if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value)
			{
				m_entity.Log("SlideComponent switched to " + state);
			}
			m_state.m_slideState = state;
			// Resetting the clock here lets each slide measure its duration from zero.
			m_state.m_timeInState = 0.0f;
		}

		public override System.Object GetPersistentData()
		{
			return m_state;
		}

		// Update is called once per frame
		public override void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;

			switch (m_state.m_slideState)
			{
				case SlideComponentState.Idle:
				case SlideComponentState.IdleIn:
					break;

				case SlideComponentState.SlidingIn:
					UpdateStateSlidingIn();
					break;

				case SlideComponentState.SlidingOut:
					UpdateStateSlidingOut();
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		// In this state, we are moving the tile objects towards the idle in position
		public void UpdateStateSlidingIn()
		{
			UpdatePositions();

			// Strictly greater: UpdatePositions has already run with time clamped to m_slideTime,
			// so the last frame puts the objects exactly at the end point before the switch.
			if (m_state.m_timeInState > m_state.m_slideTime)
			{
				m_entity.GetComponent<SoundSourceComponent>().Stop();
				SwitchState(SlideComponentState.IdleIn);
			}
		}

		// In this state, we are moving the tile objects towards their idle out position
		public void UpdateStateSlidingOut()
		{
			UpdatePositions();

			if (m_state.m_timeInState > m_state.m_slideTime)
			{
				m_entity.GetComponent<SoundSourceComponent>().Stop();
				SwitchState(SlideComponentState.Idle);
			}
		}

		private void UpdatePositions()
		{
			float smoothXPosition = Math.Min(m_state.m_slideTime, m_state.m_timeInState);
			// The result is a distance, not a fraction. Sliding in, it grows from 0 to
			// m_slideOffset; sliding out, it shrinks from m_slideOffset to 0. With offset 2, time
			// 1 and 0.25 seconds in, sliding in gives 0.5 and sliding out gives 1.5. The slide
			// time must be positive because it is the divisor.
			float percentageOfSlide = (m_state.m_slideState == SlideComponentState.SlidingIn) ? m_state.m_slideOffset * smoothXPosition / m_state.m_slideTime : m_state.m_slideOffset * (1.0f - smoothXPosition / m_state.m_slideTime);

			TileObject headTile = m_state.m_objectUnderHead.GetEntity();
			TileObject legsTile = m_state.m_objectUnderLegs.GetEntity();
			// Both tiles move along the head tile's forward axis, so the legs tile follows the
			// head's direction whatever its own orientation.
			Vector2f forwardOffset = TileObject.TransformOffsetForDirection(new Vector2f(0.0f, 1.0f), headTile.Orientation);

			// The base m_position is copied and never changed; only m_movePosition carries the
			// offset, so sliding out ends back at the base when the offset reaches 0.
			headTile.m_state.m_movePosition = new Vector2f(headTile.m_state.m_position).add(forwardOffset.multiplyBy(percentageOfSlide));
			legsTile.m_state.m_movePosition = new Vector2f(legsTile.m_state.m_position).add(forwardOffset.multiplyBy(percentageOfSlide));

			headTile.m_state.m_moveOrientation = headTile.Orientation;
			legsTile.m_state.m_moveOrientation = legsTile.Orientation;

			headTile.SetDirty();
			legsTile.SetDirty();

			// Called after both move positions are set, so the walk component works from this
			// frame's values.
			m_entity.GetComponent<WalkComponent>().FixPositionToMovingObject();
		}

		public Boolean IsIdle()
		{
			return m_state.m_slideState == SlideComponentState.Idle || m_state.m_slideState == SlideComponentState.IdleIn;
		}

		/// <summary>
		/// The tile pair and offset stored here are reused by SlideOut, and the head tile's
		/// orientation decides the slide direction.
		/// </summary>
		public void SlideIn(TileObject tileObjectHead, TileObject tileObjectLegs, float offset, float time)
		{
			m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_MRI_BED_MOVE", SoundEventCategory.SFX, 1.0f, 1.0f, false, true);
			m_state.m_objectUnderHead = tileObjectHead;
			m_state.m_objectUnderLegs = tileObjectLegs;
			m_state.m_slideOffset = offset;
			m_state.m_slideTime = time;
			SwitchState(SlideComponentState.SlidingIn);
		}

		/// <summary>
		/// Only the time is replaced, so this depends on the objects and offset stored by an
		/// earlier SlideIn.
		/// </summary>
		public void SlideOut(float time)
		{
			m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_MRI_BED_MOVE", SoundEventCategory.SFX, 1.0f, 1.0f, false, true);
			m_state.m_slideTime = time;
			SwitchState(SlideComponentState.SlidingOut);
		}
	}
}
