/*
 * Drives a character's use of a tile object as a small state machine. ReserveObject claims an
 * object by setting its User, and Activate turns that reservation into the used object and enters
 * STARTING or USING. Update, called each tick, moves through STARTING, USING and FINISHING by
 * comparing elapsed times with the length of the current character animation. Deactivate,
 * Interrupt and InterruptCurrentOnly end a use; the last two first play the object's end animation
 * when it has one. All progress lives in UseComponentPersistentData, so it survives save and load.
 */
using GLib;
using UnityEngine;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO.Compression;

namespace Solrelix
{
	/// <summary>
	/// Serialized state of one UseComponent. The component holds a reference to this object and
	/// returns it from GetPersistentData, so every write lands directly in the saved data.
	/// </summary>
	[XmlRoot]
	public class UseComponentPersistentData
	{
		public EntityIDPointer<TileObject> m_object;
		public EntityIDPointer<TileObject> m_reservedObject;
		public string m_currentAnimation;
		/// <summary>
		/// Time accumulated since the last SwitchState. STARTING and FINISHING compare it against
		/// the current animation length.
		/// </summary>
		public float m_useTime;
		public UseComponentState m_useComponentState;
		public UseComponentMode m_mode;
		/// <summary>
		/// Position in the object's DefaultUseAnimations list and the time spent on that entry.
		/// USING resets both when it moves to the next entry or loops back to the first.
		/// </summary>
		public int m_currentAnimationIndex;
		public float m_currentAnimationTime;
	}

	public class UseComponent : GLib.Component
	{
		public UseComponentPersistentData m_state;

		public UseComponent(Entity parent)
		: base(parent)
		{
			m_state = new UseComponentPersistentData();
			m_state.m_useComponentState = UseComponentState.IDLE;
		}

		/// <summary>
		/// Restores a component from loaded data and uses the object as it is, without resetting
		/// any of its state.
		/// </summary>
		public UseComponent(Entity parent, UseComponentPersistentData state)
		: base(parent)
		{
			m_state = state;
		}

		public override object GetPersistentData()
		{
			return (object)m_state;
		}

		/// <summary>
		/// Every state change restarts both timers and the animation index, so a new state never
		/// inherits time spent in the previous one.
		/// </summary>
		private void SwitchState(UseComponentState state)
		{
			m_state.m_useComponentState = state;
			m_state.m_useTime = 0.0f;
			m_state.m_currentAnimationIndex = 0;
			m_state.m_currentAnimationTime = 0.0f;
		}

		/// <summary>
		/// Both timers advance before the state handler runs, so a handler sees time that includes
		/// this tick. IDLE does nothing beyond counting time.
		/// </summary>
		public override void Update(float deltaTime)
		{
			m_state.m_useTime += deltaTime;
			m_state.m_currentAnimationTime += deltaTime;

			if (m_state.m_useComponentState == UseComponentState.STARTING) {
				UpdateStateStarting();
			} else if (m_state.m_useComponentState == UseComponentState.USING) {
				UpdateStateUsing();
			} else if (m_state.m_useComponentState == UseComponentState.FINISHING) {
				UpdateStateFinishing();
			}
		}

		void UpdateStateStarting()
		{
			// The pointer no longer resolves to an entity, so the use is dropped straight to IDLE
			// instead of going through Deactivate, which dereferences the object.
			if (m_state.m_object.GetEntity() == null)
			{
				m_entity.LogError("Currently used object got deleted!");
				SwitchState(UseComponentState.IDLE);
				return;
			}

			// The switch waits until the non-looping start animation is within 0.033 of its end,
			// measured by m_useTime since STARTING began. Only then does the first use animation
			// replace it, looping.
			if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations != null &&
				m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations.Length > 0
				&& m_state.m_useTime > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f) {

				string useAnimation = m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[0];

				Behavior behavior = m_entity.GetComponent<Behavior>();
				if (behavior != null) {
					useAnimation = behavior.GetSpecificAnimation(useAnimation);
				}
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation(useAnimation, true);

				SwitchState(UseComponentState.USING);
			}
		}

		void UpdateStateUsing()
		{
			TileObject tileObject = m_state.m_object.GetEntity();
			if (tileObject == null)
			{
				m_entity.LogError("Currently used object got deleted!");
				SwitchState(UseComponentState.IDLE);
				return;
			}

			// An entry counts as finished 0.033 before the reported duration. With
			// DefaultUseAnimations [a, b, c], index 0 plays a, then 1 plays b, then 2 plays c. At
			// index 2 the test 2 < 3 - 1 fails, so the end-of-cycle branch runs instead of
			// advancing.
			if (m_state.m_currentAnimationTime > m_entity.GetComponent<AnimModelComponent>()
				.GetCurrentAnimationDuration() - 0.033f) {

				if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations != null &&
					m_state.m_currentAnimationIndex < m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations.Length - 1) {

					m_state.m_currentAnimationIndex++;
					m_state.m_currentAnimationTime = 0.0f;
					PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[m_state.m_currentAnimationIndex]);

				} else {
					// SINGLE_USE ends after one pass through all use animations: notifies
					// behaviour, reverses the object animation, then plays the end animation or
					// frees the object at once.
					if (m_state.m_mode == UseComponentMode.SINGLE_USE) {
						if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.CallbackMessageName != null) {
							Behavior behavior = m_entity.GetComponent<Behavior>();
							if (behavior != null) {
								behavior.ReceiveMessage(new Message(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.CallbackMessageName));
							}
						}

						if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.m_animated
							&& !m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame) {
							m_state.m_object.GetEntity().GetComponent<AnimatedObjectComponent>().StartAnimation(0.5f, AnimatedObjectAnimationMode.BACKWARDS);
						}

						// Play end-animation sound
						m_state.m_object.GetEntity().PlayEndUseSound();

						if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations != null
							&& m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations.Length > 0) {

							// The end animation plays once. UpdateStateFinishing then waits for it
							// to finish and calls Deactivate.
							PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0], false);
							SwitchState(UseComponentState.FINISHING);

						} else {
							Deactivate();
						}

					} else {
						// Any mode other than SINGLE_USE restarts the list at index 0 and keeps
						// the object until an interrupt or Deactivate ends the use.
						m_state.m_currentAnimationIndex = 0;
						m_state.m_currentAnimationTime = 0.0f;
																
						// Objects with no use animation loop "stand_idle" instead.
						if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations != null
							&& m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations.Length > 0) {

							PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[
								m_state.m_currentAnimationIndex]);

						} else {
							PlayAnimation("stand_idle"); //Default animation for objects with no default state
							
							if (UnityEngine.Application.isEditor) {
								m_entity.Log("Using object " + m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DatabaseID + " with no use END animation set");
							}
						}
					}
				}
			}
		}

		void UpdateStateFinishing()
		{
			// m_useTime restarted at 0 when FINISHING began, so this waits for the whole end
			// animation, less 0.033, before releasing the object.
			if (m_state.m_useTime > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f) {
				Deactivate();
			}
		}

		/// <summary>
		/// This method should be called directly when the reservation doesn't need to wait for action fulfillment before it occurs.
		/// Examples include queueing to use a service and queueing for an elevator.
		/// </summary>
		public void ReserveObject(TileObject tileObject)
		{
			if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
				m_entity.Log("Reserving" + tileObject);
			}

			// Conflicts are only logged. The object's User is set to this entity and the stored
			// reservation is replaced, even when another character already held the object.
			if (tileObject.User != null && tileObject.User != m_entity) {
				if (UnityEngine.Application.isEditor) {
					m_entity.Log("Object " + tileObject + " already reserved!");
				}
			}
			if (m_state.m_reservedObject != null && m_state.m_reservedObject != tileObject) {
				if (UnityEngine.Application.isEditor) {
					m_entity.Log("Overwriting reserved object!");
				}
			}
			tileObject.User = m_entity;
			m_state.m_reservedObject = tileObject;
		}

		/// <summary>
		/// This method should be called once fulfillment of whatever action is required is achieved.
		/// Activating the use component prematurely might prevent the action from being carried out, as the object will be in use.
		/// </summary>
		public void Activate(UseComponentMode mode)
		{
			// Without a reservation Activate only warns and changes nothing, so ReserveObject must
			// run first.
			if (m_state.m_reservedObject != null) {

				if (m_state.m_reservedObject.GetEntity() == null) {
					m_entity.LogError ("Deleted object reserved when activating a use component!");
					return;
				}
				if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
					m_entity.Log("Activating " + m_state.m_reservedObject.GetEntity());
				}

				// If we are already using an object, free it!
				if (m_state.m_object != null) {
					m_entity.LogWarning("Activate had to deactivate previous object " + m_state.m_object);

					if (m_state.m_object.GetEntity() != null) {
						m_state.m_object.GetEntity().User = null;
					}
					m_state.m_object = null;
				}
				/// Assign object being used
				m_state.m_object = m_state.m_reservedObject;
				// The reservation is consumed here: from now on only m_object points at the
				// object, whose User ReserveObject set.
				m_state.m_reservedObject = null;

				m_state.m_mode = mode;

				m_state.m_currentAnimationIndex = 0;
				m_state.m_currentAnimationTime = 0.0f;

				/// Use orientation of object being used, sit at the point of usage
				m_entity.GetComponent<AnimModelComponent>().SetDirection(m_state.m_object.GetEntity().GetUseOrientation());


				Vector2f usePoint = m_state.m_object.GetEntity().GetDefaultUsePosition();

				// Sitting on objects will force correct point of usage
				if (!m_entity.GetComponent<WalkComponent>().IsSitting()) {
					m_entity.GetComponent<WalkComponent>().ForceWorldPosition(usePoint.m_x, usePoint.m_y);
				}

				/// Play start-animation sound
				m_state.m_object.GetEntity().PlayStartUseSound();
																				
				/// Play start-animation
				GameDBObject gameDBObject = m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry;

				// Objects with start animations go through STARTING, where the start clip plays
				// once; others go straight to USING with the first looping use animation. In both
				// cases the object's own animation, when it is not frame-only, runs forwards.
				// Interrupt and SINGLE_USE completion later run it backwards.
				if (gameDBObject.DefaultUseStartAnimations != null && gameDBObject.DefaultUseStartAnimations.Length > 0) {

					PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseStartAnimations[0], false);

					// Stupid hack
					if (gameDBObject.m_animated && !gameDBObject.AnimationOnlyForceFrame) {
						m_state.m_object.GetEntity().GetComponent<AnimatedObjectComponent>().StartAnimation(0.5f, AnimatedObjectAnimationMode.FORWARDS);
					}

					SwitchState(UseComponentState.STARTING);

				} else {
					// A null or empty DefaultUseAnimations list falls back to "stand_idle".
					if (gameDBObject.DefaultUseAnimations != null && gameDBObject.DefaultUseAnimations.Length > 0) {

						PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[0]);

					} else {
						PlayAnimation("stand_idle"); //Default animation for objects with no default state
						if (UnityEngine.Application.isEditor) {
							m_entity.Log("Using object " + gameDBObject.DatabaseID + " with no use animation set");
						}
					}

					// Stupid hack
					if (gameDBObject.m_animated && !gameDBObject.AnimationOnlyForceFrame) {
						m_state.m_object.GetEntity().GetComponent<AnimatedObjectComponent>().StartAnimation(0.5f, AnimatedObjectAnimationMode.FORWARDS);
					}

					SwitchState(UseComponentState.USING);
				}
			} else {
				m_entity.LogWarning("No use object reserved when activating a use component!");
			}
		}

		/// <summary>
		/// Lets the character's Behavior, when present, map a generic animation ID to its own
		/// variant before playing it. looping defaults to true, so one-shot clips must pass false.
		/// </summary>
		void PlayAnimation(string animationID, bool looping = true)
		{
			Behavior behavior = m_entity.GetComponent<Behavior>();
			if (behavior != null) {
				animationID = behavior.GetSpecificAnimation(animationID);
			}
			m_entity.GetComponent<AnimModelComponent>().PlayAnimation(animationID, looping);
		}

		/// <summary>
		/// Wears the object by one use, clears its User and returns to IDLE; calling it with no
		/// object only warns and still resets state.
		/// </summary>
		public void Deactivate()
		{
			if (m_state.m_object != null) {
				if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
					m_entity.Log("Freeing " + m_state.m_object.GetEntity().GetEntityID());
				}
				m_state.m_object.GetEntity().ReduceDurability(1f);
				m_state.m_object.GetEntity().User = null;
				m_state.m_object = null;

			} else {
				m_entity.LogWarning("Deactivating an unused object!");
			}
			SwitchState(UseComponentState.IDLE);
		}

		/// <summary>
		/// Ends the current use like Interrupt, but leaves any pending reservation and the object's
		/// own animation untouched. The object is captured first because Deactivate clears m_object
		/// before the end sound is played.
		/// </summary>
		public void InterruptCurrentOnly()
		{
			if (m_state.m_useComponentState != UseComponentState.IDLE) {

				TileObject usedObject = m_state.m_object != null ? m_state.m_object.GetEntity() : null;

				if (m_state.m_object != null
					&& m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations != null
					&& m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations.Length > 0) {

					m_entity.GetComponent<AnimModelComponent>().PlayAnimation(
						m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0], false);
					SwitchState(UseComponentState.FINISHING);

				} else {
					Deactivate();
				}

				if (usedObject != null) {
					usedObject.PlayEndUseSound();
				}
			}
			if (m_state.m_object == null) {
				m_entity.LogWarning("Interrupting a currently unused object!");
			}
		}

		/// <summary>
		/// Cancels both a pending reservation, releasing that object's User, and the current use.
		/// With an end animation the component stays in FINISHING until it completes, so IsUsing
		/// stays true until then. Otherwise Deactivate frees the object at once.
		/// </summary>
		public void Interrupt()
		{
			if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
				m_entity.Log("Interrupted");
			}

			if (m_state.m_reservedObject != null) {
				if (m_state.m_reservedObject.GetEntity() == null) {
					m_entity.LogError("Interrupt - reserved object doesn't exist!");
				} else {
					m_state.m_reservedObject.GetEntity().User = null;
				}
				m_state.m_reservedObject = null;
			} else if (m_state.m_object == null && UnityEngine.Application.isEditor) {
				m_entity.Log("Interrupting an unreserved & unused object!");
			}

			if (m_state.m_useComponentState != UseComponentState.IDLE) {
				// Play animations backwards
				if (m_state.m_object != null && m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.m_animated
					&& !m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame) {
					m_state.m_object.GetEntity().GetComponent<AnimatedObjectComponent>().StartAnimation(0.5f, AnimatedObjectAnimationMode.BACKWARDS);
				}

				if (m_state.m_object != null
					&& m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations != null
					&& m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations.Length > 0) {

					m_entity.GetComponent<AnimModelComponent>().PlayAnimation(
						m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0], false);
					SwitchState(UseComponentState.FINISHING);

				} else {
					Deactivate();
				}
			}
		}

		/// <summary>
		/// In UNTIL_INTERRUPTED mode a character that has reached USING reports not busy, so other
		/// logic can proceed while the use continues; STARTING and FINISHING still count as busy.
		/// In other modes any non-IDLE state is busy.
		/// </summary>
		public bool IsBusy()
		{
			if (m_state.m_mode == UseComponentMode.UNTIL_INTERRUPTED) {
				return m_state.m_useComponentState != UseComponentState.IDLE && m_state.m_useComponentState != UseComponentState.USING;
			} else {
				return m_state.m_useComponentState != UseComponentState.IDLE;
			}
		}

		public bool IsUsing()
		{
			return m_state.m_useComponentState != UseComponentState.IDLE;
		}

		/// <summary>
		/// Compares the stored pointer with the given object, and returns false when nothing is in
		/// use.
		/// </summary>
		public bool IsUsing(TileObject tileObject)
		{
			if (m_state.m_object != null && m_state.m_object == tileObject) {
				return true; 
			}
			return false;
		}
	}
}
