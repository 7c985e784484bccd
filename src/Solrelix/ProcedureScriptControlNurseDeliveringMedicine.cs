/*
 * Runs one nurse's pill round as a state machine that ScriptUpdate steps each frame. Activate
 * looks for a free doc_equipment object in the room the nurse stands in, and she walks to it and
 * uses it once. After that, FindPatientForMedicine repeatedly picks the next bed, walks her to the
 * object connected to it and has her use it. The chosen bed and object stay in
 * m_procedureScene.m_equipment between states. Every exit clears the procedure room's reservation,
 * sends CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT to undo the override sent at start, and ends in
 * STATE_IDLE.
 */
using GLib;

namespace Solrelix
{
    /// <summary>
    /// Written from its callers (BehaviorNurse's pill round, the record
    /// CONTROL_PROCEDURE_MEDICINE_DELIVERY_NURSE, MapScriptInterface.GetFirstHospitalizedPatientForMedicne),
    /// in the way of ProcedureScriptControlNurseDeliveringFood: a nurse takes the medicine from a
    /// doc_equipment cart in her room and gives it to the ward's patients with prescribed medicine
    /// one by one during the pill times. Equipment slot 0 is the patient's bed, and slot 1 is the object
    /// in the bed's first connected slot.
    /// </summary>
    public class ProcedureScriptControlNurseDeliveringMedicine : ProcedureScript
    {
		public const string STATE_IDLE = "IDLE";
		public const string STATE_WAITING_FOR_MEDICINE = "WAITING_FOR_MEDICINE";
        public const string STATE_GOING_FOR_MEDICINE = "GOING_FOR_MEDICINE";
        public const string STATE_TAKING_MEDICINE = "TAKING_MEDICINE";
        public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";
        public const string STATE_USING_OBJECT = "USING_OBJECT";

    /// <summary>
    /// Indexes into m_procedureScene.m_equipment. CABINET holds whatever the bed returns from its
    /// connected slot 0.
    /// </summary>
    private const int BED = 0;
    private const int CABINET = 1;

		public override void ScriptUpdate( float deltaTime)
		{
			// Time is counted in every state, but only the waiting state reads it. STATE_IDLE has
			// no branch, so an idle script does nothing else.
			this.m_stateData.m_timeInState += deltaTime;
			if ( this.m_stateData.m_state == STATE_WAITING_FOR_MEDICINE)
			{
				this.UpdateStateWaitingForMedicine();
			}
			else if ( this.m_stateData.m_state == STATE_GOING_FOR_MEDICINE)
			{
				this.UpdateStateGoingForMedicine();
			}
			else if ( this.m_stateData.m_state == STATE_TAKING_MEDICINE)
			{
				this.UpdateStateTakingMedicine();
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

		private void ChooseAction()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			// The override is sent before the search. Both failure branches below send the
			// matching cancel, so ChooseAction never goes idle with the override still in place.
			this.SendMessage( mainCharacter, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			Room mainCharacterRoom = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
			Vector2i currentTile = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
			if (mainCharacterRoom != null )
			{
				// The search covers the room the nurse currently stands in, which need not be the
				// procedure's room.
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(mainCharacter, this, currentTile, mainCharacterRoom, "doc_equipment", AccessRights.STAFF, false, null, false);
				if ( tileObject != null )
				{
					// If another character is using the object, she does not reserve it; she waits
					// and repeats the whole search after two seconds.
					if ( tileObject.User == null )
					{
						// The object is reserved before walking, so the UseComponent activation in
						// UpdateStateGoingForMedicine acts on this object.
						mainCharacter.GetComponent<UseComponent>().ReserveObject(tileObject);
						this.MoveCharacter( mainCharacter, tileObject.GetDefaultUsePosition(), tileObject.GetFloorIndex());
						this.SwitchState( STATE_GOING_FOR_MEDICINE);
					}
					else
					{
						this.SwitchState( STATE_WAITING_FOR_MEDICINE);
					}
				}
				else
				{
					// The procedure room's reservation is released only if the room entity still
					// exists, so another character can claim it.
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

		private void UpdateStateWaitingForMedicine()
		{
			// The search is rerun from scratch, so it may pick a different free object, or go idle
			// if none is found.
			if ( this.m_stateData.m_timeInState > 2.0f)
			{
				this.ChooseAction();
			}
		}

		private void UpdateStateGoingForMedicine()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			// This waits only until walking stops; it does not check that she arrived at the use
			// position.
			if (!mainCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState( STATE_TAKING_MEDICINE);
			}
		}

		private void UpdateStateTakingMedicine()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<UseComponent>().IsBusy())
			{
				// This runs once the single use ends. From here the round cycles through
				// FindPatientForMedicine, GOING_TO_OBJECT and USING_OBJECT.
				this.FindPatientForMedicine();
			}
        }

		/// <summary>
		/// Called after every patient served: the round ends when no patient is left or the pill
		/// time is over, releasing the room and the nurse.
		/// </summary>
		private void FindPatientForMedicine()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			Room mainCharacterRoom = this.m_stateData.m_procedureScene.m_room.GetEntity();
			bool bResult = false;
			if (mainCharacterRoom != null)
			{
				// Both pill schedules are checked before each patient, so a round still in
				// progress when the window closes stops, leaving the remaining patients unserved.
				if ( DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_MORNING", false)
					|| DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_EVENING", false))
				{
					// The BED slot is overwritten for each patient; a null result ends the round.
					this.m_stateData.m_procedureScene.m_equipment[BED] = MapScriptInterface.Instance.GetFirstHospitalizedPatientForMedicne(mainCharacterRoom);
					if (this.m_stateData.m_procedureScene.m_equipment[BED] != null)
					{
						this.m_stateData.m_procedureScene.m_equipment[CABINET] = GetEquipment(BED).GetConnectedSlotObject(0);
						// A bed with nothing in its connected slot 0 ends the whole round instead
						// of moving on to another patient.
						if (this.m_stateData.m_procedureScene.m_equipment[CABINET] != null)
						{
							this.MoveCharacter(mainCharacter, GetEquipment(CABINET).GetDefaultUsePosition(), GetEquipment(CABINET).GetFloorIndex());
							// This reservation is what the Activate call in
							// UpdateStateGoingToObject will use.
							mainCharacter.GetComponent<UseComponent>().ReserveObject(GetEquipment(CABINET));
							bResult = true;
							this.SwitchState(STATE_GOING_TO_OBJECT);
						}
					}
				}
			}
			if (!bResult)
			{
				// The check on mainCharacterRoom also skips the release when the room was already
				// gone at the start of this method.
				if (mainCharacterRoom != null && this.m_stateData.m_procedureScene.m_room.GetEntity() != null)
				{
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
				}
				this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				this.SwitchState(STATE_IDLE);
			}
		}

		private void UpdateStateGoingToObject()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				this.SpeakCharacter(mainCharacter, null, "BUBBLE_PILLS");
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState(STATE_USING_OBJECT);
			}
		}

		private void UpdateStateUsingObject()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<UseComponent>().IsBusy())
			{
				mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				// The patient may have left the bed during the walk. In that case no skill points
				// or medicine flag are given, but the round continues.
				if ( GetEquipment(BED).Owner != null && GetEquipment(BED).Owner.GetComponent<HospitalizationComponent>() != null)
				{
					this.SilenceCharacter(mainCharacter);
					// The nurse gains the tweakable number of skill points once for each patient
					// served.
					mainCharacter.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAIN_SKILL_POINTS").Value);
					GetEquipment(BED).Owner.GetComponent<HospitalizationComponent>().m_state.m_medicineReceived = true;
				}
				// She moves on to the next patient whether or not this one was served.
				this.FindPatientForMedicine();
			}
		}

		public override bool IsIdle()
		{
			// Waiting for the object counts as busy; the script reports idle only after the round
			// has ended.
			return this.m_stateData.m_state == STATE_IDLE;
		}
	}
}
