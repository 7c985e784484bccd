/*
 * Runs a staff lunch break as a per-frame state machine. Activate reserves the object in equipment
 * slot 0, starts the walk there and sets the eating duration. After using that object, the
 * character prefers a free "coffee_machine" in the same room, then a free "eating" seat, and
 * otherwise eats standing. Coffee is followed by another seat search, and sitting leads to a timed
 * eating state. Every path meets in STATE_EATING_FINISHED, which waits for the animation to go
 * idle and applies the hunger, coffee and rest effects before STATE_IDLE.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptStaffLunch : ProcedureScript 
	{
		public const string STATE_IDLE = "IDLE";
		public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";
		public const string STATE_GOING_TO_COFFE_MAKER = "GOING_TO_OWEN";
		public const string STATE_USING_COFFEE_MAKER = "USING_OWEN";
		public const string STATE_GOING_TO_CHAIR = "GOING_TO_CHAIR";
		public const string STATE_EATING = "EATING";
		public const string STATE_EATING_FINISHED = "EATING_FINISHED";
		public const string STATE_USING_OBJECT = "USING_OBJECT";

		/// <summary>
		/// Equipment slot that holds the coffee machine once one is found.
		/// </summary>
		private const int COFFEE = 1;
		/// <summary>
		/// Param slot holding the eating time in seconds, set in Activate and read by
		/// UpdateStateEating.
		/// </summary>
		private const int LUNCH_TIME = 2;

		public ProcedureScriptStaffLunch()
		{
			 
		}

		// Called every frame while this TaskComponent is active
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_GOING_TO_OBJECT)
			{
				UpdateStateGoingToObject();
			}
			else if (m_stateData.m_state == STATE_USING_OBJECT)
			{
				UpdateStateUsingObject();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_COFFE_MAKER)
			{
				UpdateStateGoingToCoffeeMaker();
			}
			else if (m_stateData.m_state == STATE_USING_COFFEE_MAKER)
			{
				UpdateStateUsingCoffeeMaker();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_CHAIR)
			{
				UpdateStateGoingToChair();
			}
			else if (m_stateData.m_state == STATE_EATING)
			{
				UpdateStateEating();
			}
			else if (m_stateData.m_state == STATE_EATING_FINISHED)
			{
				UpdateStateEatingFinished();
			}
		}

		// Called when the owner of the task component should activate
		public override void Activate ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;
			entity.GetComponent<UseComponent> ().ReserveObject (GetEquipment(0));
			entity.GetComponent<WalkComponent> ().SetDestination (GetEquipment (0).GetDefaultUsePosition (), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
			// Hedonists eat for 20 seconds instead of 10.
			if (entity.GetComponent<PerkComponent> ().m_perkSet.HasPerk ("PERK_HEDONIST")) 
			{
				SetParam (LUNCH_TIME, 20.0f);
			} 
			else 
			{
				SetParam (LUNCH_TIME, 10.0f);
			}
			SpeakCharacter (entity, null, "BUBBLE_FOOD", 4f);
			SwitchState (STATE_GOING_TO_OBJECT);
		}

		private void UpdateStateGoingToObject()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if ( ! entity.GetComponent<WalkComponent>().IsBusy())
			{
				entity.GetComponent<UseComponent>().Activate (UseComponentMode.SINGLE_USE);
				SwitchState(STATE_USING_OBJECT);
			}
		}

		private void UpdateStateUsingObject ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if (! entity.GetComponent<UseComponent>().IsBusy())
			{
				TileObject coffeeMaker;
				Room roomWithCharacter = MapScriptInterface.Instance.GetRoomAt (entity.GetComponent<WalkComponent> ());
				// Both objects are looked up with STAFF rights from the current tile and room, but
				// the coffee machine takes priority and the seat is used only when no coffee
				// machine is free.
				coffeeMaker = MapScriptInterface.Instance.FindClosestFreeObjectWithTag (entity, this, entity.GetComponent <WalkComponent> ().GetCurrentTile (), roomWithCharacter, "coffee_machine", AccessRights.STAFF, false, null, false);

				TileObject chair;
				chair = MapScriptInterface.Instance.FindClosestFreeObjectWithTag (entity, this, entity.GetComponent <WalkComponent> ().GetCurrentTile (), roomWithCharacter, "eating", AccessRights.STAFF, false, null, false);

				if (coffeeMaker != null)
				{
					m_stateData.m_procedureScene.m_equipment [COFFEE] = coffeeMaker;
					entity.GetComponent<UseComponent>().ReserveObject (coffeeMaker);
					entity.GetComponent<WalkComponent>().SetDestination (coffeeMaker.GetDefaultUsePosition (), coffeeMaker.GetFloorIndex(), MovementType.WALKING);
					// Clearing Owner on slot 0 lets go of the first object before moving on; the
					// standing path below does the same.
					GetEquipment(0).Owner = null;
					SwitchState (STATE_GOING_TO_COFFE_MAKER);
				}
				else if (chair != null)
				{
					// GoSit walks the character to the seat; arrival is detected in
					// UpdateStateGoingToChair once the walk is no longer busy.
					entity.GetComponent<WalkComponent>().GoSit(chair, MovementType.WALKING);
					SwitchState (STATE_GOING_TO_CHAIR);
				}
				else
				{
					// Eating standing: face away from the first object, play a one-shot take
					// animation and add SAT_MOD_HAD_LUNCH_STANDING; UpdateStateEatingFinished
					// waits for that animation to end.
					entity.GetComponent<AnimModelComponent>().SetDirection (GetEquipment(0).GetOppositeUseOrientation());
					entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_take_from_fridge", false);
					entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_HAD_LUNCH_STANDING");
					GetEquipment(0).Owner = null;
					SwitchState(STATE_EATING_FINISHED);
				}
			}
		}

		private void UpdateStateGoingToCoffeeMaker ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if ( ! entity.GetComponent<WalkComponent>().IsBusy())
			{
				entity.GetComponent<UseComponent>().Activate (UseComponentMode.SINGLE_USE);

				SwitchState(STATE_USING_COFFEE_MAKER);
			}
		}

		private void UpdateStateUsingCoffeeMaker ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if (! entity.GetComponent<UseComponent>().IsBusy())
			{
				TileObject chair;
                Vector2i currentEntityTile = entity.GetComponent<WalkComponent>().GetCurrentTile();
                Room roomAtCharacter = MapScriptInterface.Instance.GetRoomAt (entity.GetComponent<WalkComponent>());
				chair = MapScriptInterface.Instance.FindClosestFreeObjectWithTag (entity, this, currentEntityTile, roomAtCharacter, "eating", AccessRights.STAFF, false, null, false);
				if (chair != null)
				{
					// After coffee the seat is reserved before GoSit sends the character to it.
					entity.GetComponent<UseComponent>().ReserveObject(chair);
					entity.GetComponent<WalkComponent>().GoSit(chair, MovementType.WALKING);
					SwitchState (STATE_GOING_TO_CHAIR);
				}
				else
				{
					// With no seat after coffee, the character faces away from the coffee machine
					// in slot 1 and eats standing.
					entity.GetComponent<AnimModelComponent>().SetDirection (m_stateData.m_procedureScene.m_equipment [1].GetEntity().GetOppositeUseOrientation());
					entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_take_from_fridge", false);
					entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_HAD_LUNCH_STANDING");
					SwitchState (STATE_EATING_FINISHED);
				}
			}
		}

		private void UpdateStateGoingToChair ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;

			if ( ! entity.GetComponent<WalkComponent>().IsBusy())
			{
				// Queues the sit-down eating animation and then the looping eating idle; the
				// cafeteria sound plays only when the room's type carries the "cafeteria" tag.
				entity.GetComponent<AnimModelComponent> ().QueueAnimation ("sit_sit_and_eat_in", false, true);
				entity.GetComponent<AnimModelComponent> ().QueueAnimation ("sit_sit_and_eat_idle", true, false);
				Room roomAtCharacter = MapScriptInterface.Instance.GetRoomAt (entity.GetComponent<WalkComponent> ());
				if (roomAtCharacter != null && roomAtCharacter.m_roomPersistentData.m_roomType.Entry.HasTag("cafeteria"))
				{
					entity.GetComponent<SoundSourceComponent> ().PlaySoundEvent ("SFX_CAFETERIA", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
				}
				SwitchState (STATE_EATING);
			}
		}

		private void UpdateStateEating ()
		{
			// Eating lasts until time in state passes LUNCH_TIME, for example more than 20 seconds
			// for a hedonist.
			if (m_stateData.m_timeInState > GetParam (LUNCH_TIME)) 
			{
				Entity entity = m_stateData.m_procedureScene.MainCharacter;
				if (entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_HEDONIST"))
				{
					// A hidden hedonist perk is revealed, passing whether the character's Behavior
					// is bookmarked.
					entity.GetComponent<PerkComponent>().RevealPerk("PERK_HEDONIST",entity.GetComponent<Behavior>().IsBookmarked());
				}

				// The queued get-up animation plays before UpdateStateEatingFinished, which waits
				// until AnimModelComponent is idle.
				entity.GetComponent<AnimModelComponent>().QueueAnimation("sit_sit_and_eat_out", false, true);

				entity.GetComponent<MoodComponent> ().AddSatisfactionModifier ("SAT_MOD_HAD_LUNCH");
				SwitchState (STATE_EATING_FINISHED);
			}
		}

		private void UpdateStateEatingFinished ()
		{
			Entity entity = m_stateData.m_procedureScene.MainCharacter;
			if (entity.GetComponent<AnimModelComponent> ().IsIdle()) 
			{
				// The coffee bonus (SAT_HAD_COFFEE and REST_REDUCED 50) applies only when slot 1
				// holds an object's entity; HUNGER_REDUCED 100 applies on every path.
				if (m_stateData.m_procedureScene.m_equipment [1].GetEntity() != null) 
				{
					entity.GetComponent<MoodComponent> ().AddSatisfactionModifier ("SAT_HAD_COFFEE");
					entity.GetComponent<Behavior> ().ReceiveMessage (new Message (Messages.REST_REDUCED, 50));
				}
				entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.HUNGER_REDUCED, 100.0f));
				SwitchState (STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
