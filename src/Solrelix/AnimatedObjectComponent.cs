/*
 * Runs frame-strip animations for tile objects. StartAnimation sets the mode and duration and
 * caches the frame count and first texture ID for the object's orientation. Update moves time
 * forwards, backwards or in a loop and marks the entity dirty, and GetCurrentFrame maps that time,
 * or a forced frame, to a texture ID. All values live in the persistent data.
 */
using System;

namespace Solrelix
{
	public class AnimatedObjectComponentPersistentData
	{
		public float m_duration;
		public float m_animationTime;
		public int m_animationFrames;
		public int m_firstFrameTextureID;
		public int m_forcedFrame;
		public AnimatedObjectAnimationMode m_mode;
	}

	// Handles animated object updating and rendering.
	public class AnimatedObjectComponent : GLib.Component
	{
		public AnimatedObjectComponentPersistentData m_state;

		public AnimatedObjectComponent(GLib.Entity parent) : base(parent)
		{
			m_state = new AnimatedObjectComponentPersistentData();
			m_state.m_mode = AnimatedObjectAnimationMode.IDLE;
		}

		/// <summary>
		/// The restoring constructor recomputes the cached frame data from the object's current
		/// orientation and definition.
		/// </summary>
		public AnimatedObjectComponent(GLib.Entity parent, AnimatedObjectComponentPersistentData state) : base(parent)
		{
			m_state = state;
			CacheAnimationProperties(((TileObject)m_entity).Orientation);
		}

		// Cache the direction-dependent animation properties for the animation.
		public void CacheAnimationProperties(GLib.Direction orientation)
		{
			// A back texture ID above -1 takes precedence over the plain one; orientations other
			// than the four diagonals leave the cached values unchanged.
			GameDBObject object_ = ((TileObject)m_entity).m_state.m_gameDBObject.Entry;

			switch (orientation)
			{
				case GLib.Direction.NW:
					m_state.m_animationFrames     = object_.AnimationFramesNW;
					m_state.m_firstFrameTextureID = object_.TextureIDBackNW > -1 ? object_.TextureIDBackNW : object_.TextureIDNW;
					break;
				case GLib.Direction.NE:
					m_state.m_animationFrames     = object_.AnimationFramesNE;
					m_state.m_firstFrameTextureID = object_.TextureIDBackNE > -1 ? object_.TextureIDBackNE : object_.TextureIDNE;
					break;
				case GLib.Direction.SE:
					m_state.m_animationFrames     = object_.AnimationFramesSE;
					m_state.m_firstFrameTextureID = object_.TextureIDBackSE > -1 ? object_.TextureIDBackSE : object_.TextureIDSE;
					break;
				case GLib.Direction.SW:
					m_state.m_animationFrames     = object_.AnimationFramesSW;
					m_state.m_firstFrameTextureID = object_.TextureIDBackSW > -1 ? object_.TextureIDBackSW : object_.TextureIDSW;
					break;
			}
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Collapses several fixed steps into one step of updateCount * deltaTime; a looping
		/// animation then wraps by whole durations.
		/// </summary>
		public override void MultiUpdate(int updateCount, float deltaTime)
		{
			Update(updateCount * deltaTime);
		}

		// Updates the current animation.
		public override void Update(float deltaTime)
		{
			// IDLE, FINISHED and FORCED_FRAME do nothing here and leave the entity's dirty flag
			// alone.
			switch (m_state.m_mode)
			{
				case AnimatedObjectAnimationMode.FORWARDS:
					m_state.m_animationTime += deltaTime;
					// Overshoot is clamped so the last frame stays shown, and FINISHED stops
					// further updates.
					if (m_state.m_animationTime > m_state.m_duration)
					{
						m_state.m_animationTime = m_state.m_duration;
						m_state.m_mode = AnimatedObjectAnimationMode.FINISHED;
					}

					m_entity.SetDirty(true);
					break;

				case AnimatedObjectAnimationMode.BACKWARDS:
					m_state.m_animationTime -= deltaTime;
					if (m_state.m_animationTime < 0.0f)
					{
						m_state.m_animationTime = 0.0f;
						m_state.m_mode = AnimatedObjectAnimationMode.FINISHED;
					}

					m_entity.SetDirty(true);
					break;

				case AnimatedObjectAnimationMode.LOOPING_FORWARDS:
					m_state.m_animationTime += deltaTime;
					// Only a time strictly greater than the duration wraps, so a time exactly
					// equal to it stays for one step and shows the last frame.
					if (m_state.m_animationTime > m_state.m_duration)
					{
						// Wrapping rather than resetting keeps the overshoot, e.g. duration 2,
						// time 1.9 + 0.3 gives 0.2.
						m_state.m_animationTime %= m_state.m_duration;
					}

					m_entity.SetDirty(true);
					break;
			}
		}

		// Start the animation.
		public void StartAnimation(float duration, AnimatedObjectAnimationMode mode)
		{
			GLib.Direction orientation = ((TileObject)m_entity).Orientation;

			// Any other mode keeps the current time.
			if (mode == AnimatedObjectAnimationMode.FORWARDS || mode == AnimatedObjectAnimationMode.LOOPING_FORWARDS)
			{
				m_state.m_animationTime = 0.0f;
			}
			else if (mode == AnimatedObjectAnimationMode.BACKWARDS)
			{
				m_state.m_animationTime = duration;
			}
			m_state.m_mode     = mode;
			m_state.m_duration = duration;

			CacheAnimationProperties(orientation);
		}

		public void ForceFrame(int frame)
		{
			m_state.m_mode = AnimatedObjectAnimationMode.FORCED_FRAME;
			m_state.m_forcedFrame = frame;
			m_entity.SetDirty(true);
		}

		public int GetCurrentFrame()
		{
			// A forced frame is clamped to the last frame; for example, frame 7 of 4 gives the
			// first ID plus 3.
			if (m_state.m_mode == AnimatedObjectAnimationMode.FORCED_FRAME)
			{
				return m_state.m_animationFrames == 1 ? m_state.m_firstFrameTextureID : m_state.m_firstFrameTextureID + Math.Min(m_state.m_forcedFrame, m_state.m_animationFrames - 1);
			}
			else
			{
				// The 0.01 shift keeps the end time on the last frame. With 4 frames over 2, time
				// 2 gives int(3.98) = 3. At time 0 the cast truncates -0.02 to 0.
				return m_state.m_firstFrameTextureID + (int)(m_state.m_animationFrames * (m_state.m_animationTime - 0.01f) / m_state.m_duration);
			}
		}

		/// <summary>
		/// Only IDLE counts as idle; FINISHED does not.
		/// </summary>
		public bool IsIdle()
		{
			return m_state.m_mode == AnimatedObjectAnimationMode.IDLE;
		}
	}
}
