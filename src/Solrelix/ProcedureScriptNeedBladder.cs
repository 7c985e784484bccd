/*
 * Drives a character through a bladder need as a per-frame state machine. The character walks to
 * the reserved object in equipment slot 0 and uses it. It then looks for a free "washing" object
 * in the same room to wash at, and after that for a "dryer" to dry at. ScriptUpdate dispatches on
 * m_stateData.m_state to one handler per state, and each handler moves on only once the
 * WalkComponent or UseComponent stops reporting busy. Found objects are reserved through the
 * UseComponent before walking, the sink is kept in slot SINK for later states, and every route
 * ends in STATE_IDLE.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptNeedBladder : ProcedureScript 
	{
		public const string STATE_IDLE = "IDLE";
		public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";
		public const string STATE_USING_OBJECT = "USING_OBJECT";
		public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
		public const string STATE_USING_SINK = "USING_SINK";
		public const string STATE_USING_SINK_GERMAPHOBE = "USING_SINK_GERMAPHOBE";
		public const string STATE_GOING_TO_DRYER = "GOING_TO_DRYER";
		public const string STATE_USING_DRYER = "USING_DRYER";

		/// <summary>
		/// Parameter slots read through GetParam/SetParam: PARAM_GERMAPHOBE flags the
		/// repeated-washing path and PARAM_CYCLES counts the germaphobe sink passes still to do.
		/// </summary>
		private const int PARAM_GERMAPHOBE = 0;
		private const int PARAM_CYCLES = 1;
		/// <summary>
		/// Equipment slot for the sink; slot 0 holds the object the script starts with.
		/// </summary>
		private const int SINK = 1;

		public ProcedureScriptNeedBladder()
		{
			 
		}

		// Called every frame while this TaskComponent is active
		public override void ScriptUpdate(float deltaTime)
		{
			// Time in state accumulates before dispatch; the sink handlers compare it with one
			// second to restore the sink's animation frame.
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_GOING_TO_OBJECT)
			{
				UpdateStateGoingToObject();
			}
			else if (m_stateData.m_state == STATE_USING_OBJECT)
			{
				UpdateStateUsingObject();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_SINK)
			{
				UpdateStateGoingToSink();
			}
			else if (m_stateData.m_state == STATE_USING_SINK)
			{
				UpdateStateUsingSink ();
			}
			else if (m_stateData.m_state == STATE_USING_SINK_GERMAPHOBE)
			{
				UpdateStateUsingSinkGermaphobe ();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_DRYER)
			{
				UpdateStateGoingToDryer();
			}
			else if (m_stateData.m_state == STATE_USING_DRYER)
			{
				UpdateStateUsingDryer();
			}
		}

		// Called when the owner of the task component should activate
		public override void Activate()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			// Slot 0 is reserved before the walk starts, so the SINGLE_USE activation in
			// UpdateStateGoingToObject has a reserved object to use.
			entity.GetComponent<UseComponent> ().ReserveObject (GetEquipment(0));

			SwitchState (STATE_GOING_TO_OBJECT);
			MoveCharacter (entity, GetEquipment(0).GetDefaultUsePosition(), GetEquipment(0).GetFloorIndex());
			SpeakCharacter (entity, null, "BUBBLE_WC", 4f);
		}

		private void UpdateStateGoingToObject()
		{
			Entity   entity   = m_stateData.m_procedureScene.MainCharacter;

			// Arrival is detected only as the walk no longer being busy; SINGLE_USE then starts
			// one use of the reserved object.
			if (! entity.GetComponent<WalkComponent>().IsBusy())
			{
				SwitchState (STATE_USING_OBJECT);
				entity.GetComponent<UseComponent>().Activate (UseComponentMode.SINGLE_USE);
			}
		}

		private void UpdateStateUsingObject()
		{
			Entity   entity  = m_stateData.m_procedureScene.MainCharacter;

			if (!entity.GetComponent<UseComponent>().IsBusy())
			{
				// The bladder need is reduced by 100 as soon as use ends, before any washing, so
				// failing to find a sink or dryer later does not undo it.
				entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.BLADDER_REDUCED, 100.0f));
				// A hidden PERK_SPARTAN is revealed here; bookmarked characters go through
				// PerkComponent.RevealPerk with true, others through the perk set directly.
				if (entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_SPARTAN"))
				{
					if (MainCharacterBookmarked())
					{
						entity.GetComponent<PerkComponent>().RevealPerk("PERK_SPARTAN",true);
					}
					else
					{
						entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_SPARTAN");
					}
				}

				BehaviorPatient behaviorPatient = entity.GetComponent<BehaviorPatient>();
				TileObject sink;
				Vector2i currentEntityTile = entity.GetComponent <WalkComponent> ().GetCurrentTile ();
				Room roomWithCharacter = MapScriptInterface.Instance.GetRoomAt(entity.GetComponent<WalkComponent>());

				// Patients search with PATIENT access rights and anyone else with STAFF rights,
				// limited to the room the character stands in; with no room there is no sink.
				if (behaviorPatient != null && roomWithCharacter != null)
				{
					sink = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(entity, this, currentEntityTile, roomWithCharacter, "washing", AccessRights.PATIENT, false, null, false);
				}
				else if (roomWithCharacter != null)
				{
					sink = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(entity, this, currentEntityTile, roomWithCharacter, "washing", AccessRights.STAFF, false, null, false);
				}
				else
				{
					sink = null;
				}
				
				// The sink must also have no current User; storing it in slot SINK lets the later
				// states reach it through GetEquipment(SINK).
				if (sink != null && sink.User == null)
				{
					m_stateData.m_procedureScene.m_equipment [SINK] = sink;
					entity.GetComponent<UseComponent>().ReserveObject(sink);
					MoveCharacter(m_stateData.m_procedureScene.MainCharacter, sink.GetDefaultUsePosition(), sink.GetFloorIndex());

					// For a germaphobe, PARAM_CYCLES 3 means four sink uses in total: three passes
					// through STATE_USING_SINK_GERMAPHOBE (cycles 3, 2, 1), then one through
					// STATE_USING_SINK once the count is 0.
					if (entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GERMAPHOBE"))
					{
						if (entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_GERMAPHOBE"))
						{
							if (MainCharacterBookmarked())
							{
								entity.GetComponent<PerkComponent>().RevealPerk("PERK_GERMAPHOBE",true);
							}
							else
							{
								entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_GERMAPHOBE");
							}
						}
						SetParam(PARAM_GERMAPHOBE, 1.0f);
						SetParam(PARAM_CYCLES, 3.0f);
					}

					SwitchState(STATE_GOING_TO_SINK);
				}
				else
				{
					// With no free sink the character gets SAT_MOD_COULDNT_WASH_HANDS and the
					// script ends without washing or drying.
					entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_COULDNT_WASH_HANDS");
					SwitchState(STATE_IDLE);
				}
			}
		}

		private void UpdateStateGoingToSink()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if (!entity.GetComponent<WalkComponent>().IsBusy())
			{
				// Recovery for an empty SINK slot: fall back to the object the UseComponent still
				// has reserved, or cancel to idle if there is none, since the steps below need a
				// sink.
				if (m_stateData.m_procedureScene.m_equipment [SINK] == null) 
				{
					if (entity.GetComponent<UseComponent>().m_state.m_reservedObject != null) 
					{
						entity.LogWarning ("Trying to use null sink in bladder script, fixed!");
						m_stateData.m_procedureScene.m_equipment [SINK] = entity.GetComponent<UseComponent> ().m_state.m_reservedObject.GetEntity();
					} 
					else 
					{
						entity.LogWarning ("Trying to use null sink in bladder script, cancelled!");
						SwitchState (STATE_IDLE);
						return;
					}
				}

				entity.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

				// Frame 1 is forced on the sink's animation as use starts; the using-sink handlers
				// put it back to frame 0 after more than one second in state.
				GetEquipment(SINK).GetComponent<AnimatedObjectComponent>().ForceFrame(1);

				// Both params must be positive to take the germaphobe branch; once PARAM_CYCLES
				// reaches 0 the normal sink state runs and goes on to the dryer.
				if (GetParam(PARAM_GERMAPHOBE) > 0 && GetParam(PARAM_CYCLES) > 0)
				{
					SwitchState(STATE_USING_SINK_GERMAPHOBE);
				}
				else
				{
					SwitchState(STATE_USING_SINK);
				}
			}
		}

		private void UpdateStateUsingSinkGermaphobe()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if (m_stateData.m_timeInState > 1.0f && GetEquipment(SINK) != null)
			{
				GetEquipment(SINK).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
			}

			if (!entity.GetComponent<UseComponent>().IsBusy())
			{
				// Each finished germaphobe pass decrements the count and re-reserves the same
				// sink, then returns to STATE_GOING_TO_SINK without a new walk, since the
				// character has not left the sink.
				SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1.0f);

				entity.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));

				SwitchState(STATE_GOING_TO_SINK);
			}
		}

		private void UpdateStateUsingSink ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if (m_stateData.m_timeInState > 1.0f && GetEquipment(SINK) != null) 
			{
				GetEquipment (SINK).GetComponent<AnimatedObjectComponent> ().ForceFrame (0);
			}

			if (!entity.GetComponent<UseComponent>().IsBusy())
			{
				BehaviorPatient behaviorPatient = entity.GetComponent<BehaviorPatient>();
				TileObject dryer;
				Vector2i currentEntityTile = entity.GetComponent <WalkComponent> ().GetCurrentTile ();
				Room roomWithCharacter = MapScriptInterface.Instance.GetRoomAt(entity.GetComponent<WalkComponent>());

				// A finished sink use clears any SAT_MOD_COULDNT_WASH_HANDS left from an earlier
				// failed attempt.
				if (entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_COULDNT_WASH_HANDS"))
				{
					entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_COULDNT_WASH_HANDS");
				}

				// The dryer search mirrors the sink search: PATIENT rights for patients, STAFF
				// otherwise, from the current tile and room.
				if (behaviorPatient != null)
				{
					dryer = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(entity, this, currentEntityTile, roomWithCharacter, "dryer", AccessRights.PATIENT, false, null, false);
				}
				else
				{
					dryer = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(entity, this, currentEntityTile, roomWithCharacter, "dryer", AccessRights.STAFF, false, null, false);
				}


				if (dryer != null && dryer.User == null)
				{
					entity.GetComponent<UseComponent>().ReserveObject(dryer);

					MoveCharacter(entity, dryer.GetDefaultUsePosition(), dryer.GetFloorIndex());
					SwitchState (STATE_GOING_TO_DRYER);
				}
				else
				{
					// Without a free dryer the washing still counts, but SAT_MOD_COULDNT_DRY_HANDS
					// is added and the script ends.
					entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_COULDNT_DRY_HANDS");
					SwitchState(STATE_IDLE);
				}
			}
		}

		private void UpdateStateGoingToDryer()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if (! entity.GetComponent<WalkComponent>().IsBusy())
			{
				SwitchState (STATE_USING_DRYER);
				entity.GetComponent<UseComponent>().Activate (UseComponentMode.SINGLE_USE);
			}
		}

		/// <summary>
		/// Returns true when any of the doctor, nurse, lab specialist, janitor or patient behaviors
		/// on the main character is bookmarked, checked in that order.
		/// </summary>
		private bool MainCharacterBookmarked ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if (entity.GetComponent<BehaviorDoctor>() != null && entity.GetComponent<BehaviorDoctor>().m_state.m_bookmarked)
			{
				return true;
			}
			else if (entity.GetComponent<BehaviorNurse>() != null && entity.GetComponent<BehaviorNurse>().m_state.m_bookmarked)
			{
				return true;
			}
			else if (entity.GetComponent<BehaviorLabSpecialist>() != null && entity.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked)
			{
				return true;
			}
			else if (entity.GetComponent<BehaviorJanitor>() != null && entity.GetComponent<BehaviorJanitor>().m_state.m_bookmarked)
			{
				return true;
			}
			else if (entity.GetComponent<BehaviorPatient>() != null && entity.GetComponent<BehaviorPatient>().m_state.m_bookmarked)
			{
				return true;
			}
			return false;
		}

		private void UpdateStateUsingDryer()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if (!entity.GetComponent<UseComponent>().IsBusy())
			{
				// A completed drying clears an earlier SAT_MOD_COULDNT_DRY_HANDS before the script
				// goes idle.
				if (entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_COULDNT_DRY_HANDS"))
				{
					entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_COULDNT_DRY_HANDS");
				}

				SwitchState(STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
