/*
 * Drives a nurse, the scene's main character, through a meal round: she takes food from a lunch
 * cart in her room, then carries it to each hungry hospitalized patient in turn. Activate takes
 * her over with an override message, and ScriptUpdate dispatches on state; each state waits for
 * walking or object use to end before moving on. Slot 0 of the scene's m_equipment holds the
 * object found for the hungry patient, whose Owner is the patient, and slot 1 holds the object
 * connected to it. Each giving-up path in ChooseAction and FindHungryPatient clears the room's
 * reservation, cancels the override and goes to IDLE.
 */
using GLib;

namespace Solrelix
{
    public class ProcedureScriptControlNurseDeliveringFood : ProcedureScript
    {
		public const string STATE_IDLE = "IDLE";
		public const string STATE_WAITING_FOR_FOOD = "WAITING_FOR_FOOD";
        public const string STATE_GOING_FOR_FOOD = "GOING_FOR_FOOD";
        public const string STATE_TAKING_FOOD = "TAKING_FOOD";
        public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";
        public const string STATE_USING_OBJECT = "USING_OBJECT";

    /// <summary>
    /// Indices into m_equipment as read through GetEquipment; FindHungryPatient fills both slots
    /// before the nurse walks.
    /// </summary>
    private const int BED = 0;
    private const int CABINET = 1;

		public override void ScriptUpdate( float deltaTime)
		{
			this.m_stateData.m_timeInState += deltaTime;
			if ( this.m_stateData.m_state == STATE_WAITING_FOR_FOOD)
			{
				this.UpdateStateWaitingForFood();
			}
			else if ( this.m_stateData.m_state == STATE_GOING_FOR_FOOD)
			{
				this.UpdateStateGoingForFood();
			}
			else if ( this.m_stateData.m_state == STATE_TAKING_FOOD)
			{
				this.UpdateStateTakingFood();
			}
			else if ( this.m_stateData.m_state == STATE_GOING_TO_OBJECT)
			{
				this.UpdateStateGoingToObject();
			}
			else if ( this.m_stateData.m_state == STATE_USING_OBJECT)
			{
				this.UpdateStateUsingObject();
			}
		}

		public override void Activate()
		{
			this.ChooseAction();
		}

		/// <summary>
		/// Also the retry point from WAITING_FOR_FOOD, so the override message is sent again on
		/// each retry. It finds the closest free "lunch_cart" in the nurse's current room. A cart
		/// with no User is reserved and walked to; a cart in use means waiting and trying again.
		/// </summary>
		private void ChooseAction()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			this.SendMessage( mainCharacter, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			Room mainCharacterRoom = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
			Vector2i currentTile = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
			if (mainCharacterRoom != null )
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(mainCharacter, this, currentTile, mainCharacterRoom, "lunch_cart", AccessRights.STAFF, false, null, false);
				if ( tileObject != null )
				{
					if ( tileObject.User == null )
					{
						mainCharacter.GetComponent<UseComponent>().ReserveObject(tileObject);
						this.MoveCharacter( mainCharacter, tileObject.GetDefaultUsePosition(), tileObject.GetFloorIndex());
						this.SwitchState( STATE_GOING_FOR_FOOD);
					}
					else
					{
						this.SwitchState( STATE_WAITING_FOR_FOOD);
					}
				}
				else
				{
					// No cart, or no room: frees the reservation held on the scene's room, hands
					// the nurse back and ends.
					if ( this.m_stateData.m_procedureScene.m_room.GetEntity() != null )
					{
						this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
					}
					this.SendMessage(mainCharacter, new Message( Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SwitchState( STATE_IDLE);
				}
			}
			else
			{
				if ( this.m_stateData.m_procedureScene.m_room.GetEntity() != null )
				{
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
				}
				this.SendMessage(mainCharacter, new Message( Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				this.SwitchState( STATE_IDLE);
			}
		}

		/// <summary>
		/// Retries the cart search once more than 2 units of time have passed while the cart was in
		/// use.
		/// </summary>
		private void UpdateStateWaitingForFood()
		{
			if ( this.m_stateData.m_timeInState > 2.0f)
			{
				this.ChooseAction();
			}
		}

		private void UpdateStateGoingForFood()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState( STATE_TAKING_FOOD);
			}
		}

		/// <summary>
		/// Once the single use of the cart ends, the nurse holds the food and starts looking for a
		/// patient.
		/// </summary>
		private void UpdateStateTakingFood()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<UseComponent>().IsBusy())
			{
				this.FindHungryPatient();
			}
        }

		/// <summary>
		/// Serves patients only inside a breakfast, lunch or dinner schedule window. It takes the
		/// first hungry hospitalized patient's object from the scene's room, then that object's
		/// connected slot-0 object. Only when both exist does the nurse walk to the connected
		/// object and reserve it; otherwise the round ends.
		/// </summary>
		private void FindHungryPatient()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			Room mainCharacterRoom = this.m_stateData.m_procedureScene.m_room.GetEntity();
			bool bResult = false;
			if (mainCharacterRoom != null)
			{
				if ( DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_BREAKFAST", false)
					|| DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_LUNCH", false)
					|| DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_DINNER", false))
				{
					this.m_stateData.m_procedureScene.m_equipment[0] = MapScriptInterface.Instance.GetFirstHungryHospitalizedPatient(mainCharacterRoom);
					if (this.m_stateData.m_procedureScene.m_equipment[0] != null)
					{
						this.m_stateData.m_procedureScene.m_equipment[1] = GetEquipment(BED).GetConnectedSlotObject(0);
						if (this.m_stateData.m_procedureScene.m_equipment[1] != null)
						{
							this.MoveCharacter(mainCharacter, GetEquipment(CABINET).GetDefaultUsePosition(), GetEquipment(CABINET).GetFloorIndex());
							mainCharacter.GetComponent<UseComponent>().ReserveObject(GetEquipment(CABINET));
							bResult = true;
							this.SwitchState(STATE_GOING_TO_OBJECT);
						}
					}
				}
			}
			if (!bResult)
			{
				if (mainCharacterRoom != null && this.m_stateData.m_procedureScene.m_room.GetEntity() != null)
				{
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
				}
				this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				this.SwitchState(STATE_IDLE);
			}
		}

		/// <summary>
		/// At the object the nurse shows the food bubble and uses it once.
		/// </summary>
		private void UpdateStateGoingToObject()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				this.SpeakCharacter(mainCharacter, null, "BUBBLE_FOOD");
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState(STATE_USING_OBJECT);
			}
		}

		/// <summary>
		/// When that use ends the nurse plays stand_idle and the delivery is applied.
		/// </summary>
		private void UpdateStateUsingObject()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<UseComponent>().IsBusy())
			{
				mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				// The delivery only counts when slot 0 has an owner with a
				// HospitalizationComponent. Then the nurse is silenced, gains the tweakable skill
				// points, and the patient's lunch is marked ready.
				if ( GetEquipment(0).Owner != null && GetEquipment(0).Owner.GetComponent<HospitalizationComponent>() != null)
				{
					this.SilenceCharacter(mainCharacter);
					mainCharacter.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAIN_SKILL_POINTS").Value);
					GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_lunchReady = true;
					// Sets the connected object's frame to show the meal. Normal hospitalization
					// gives frame 5 with a visitor and 4 without; any other level gives 3 and 2.
					if ( GetEquipment(1) != null )
					{
						if ( !GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().IsHospitalized())
						{
							mainCharacter.LogWarning("Feeding patient who isnt hospitalized");
							this.SwitchState(STATE_IDLE);
						}
						else if (GetEquipment(0).Owner.GetComponent<ProcedureComponent>().GetCurrentospitalizationLevel() == HospitalizationLevel.NORMAL)
						{
							if (GetEquipment(0).Owner.GetComponent<BehaviorPatient>().m_state.m_hadVisitor)
							{
								GetEquipment(1).GetComponent<AnimatedObjectComponent>().ForceFrame(5);
							}
							else
							{
								GetEquipment(1).GetComponent<AnimatedObjectComponent>().ForceFrame(4);
							}
						}
						else
						{
							if (GetEquipment(0).Owner.GetComponent<BehaviorPatient>().m_state.m_hadVisitor)
							{
								GetEquipment(1).GetComponent<AnimatedObjectComponent>().ForceFrame(3);
							}
							else
							{
								GetEquipment(1).GetComponent<AnimatedObjectComponent>().ForceFrame(2);
							}
						}
					}
				}
				// Runs after every delivery attempt, so the nurse moves on to the next hungry
				// patient until none remain or the meal window closes.
				this.FindHungryPatient();
			}
		}

		/// <summary>
		/// Reports completion only in IDLE.
		/// </summary>
		public override bool IsIdle()
		{
			return this.m_stateData.m_state == STATE_IDLE;
		}
	}
}
