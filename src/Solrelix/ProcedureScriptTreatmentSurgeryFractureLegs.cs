/*
 * Runs a surgery procedure as a state machine advanced once per tick. Activate takes over two
 * doctors and two nurses, derives skill-based action times and a cutting-round count, reserves the
 * room and enters the first state; ScriptUpdate then runs the one handler matching
 * m_stateData.m_state. Handlers poll the staff's walk, use and animation components, issue walks,
 * reservations, uses, animations and bubbles, and call SwitchState when their condition holds.
 * Numbered float params serve as one-shot latches, round counters and durations. The run covers
 * scrubbing, anesthesia, looped cutting, optional tool rounds and closing, then releases staff in
 * two groups and frees the room.
 */
using UnityEngine;
using System.Collections.Generic;
using GLib;


namespace Solrelix
{
	/// <summary>
	/// Each handler below works in small steps: it checks whether the staff it waits on have
	/// stopped walking, using or animating, issues the next orders, and calls SwitchState once the
	/// step is complete, so no handler blocks. Handlers that wait on time compare m_timeInState
	/// with either a fixed 2 or 3 or one of the action times computed in Activate.
	/// </summary>
	public class ProcedureScriptTreatmentSurgeryFractureLegs : ProcedureScript
	{
		// constants
		public const string STATE_IDLE = "IDLE";
		/// <summary>
		/// States are compared by string value in ScriptUpdate, so each constant must hold a value
		/// no other state uses; the value, not the constant's name, is what m_stateData.m_state
		/// holds. STATE_IDLE has no branch in ScriptUpdate and is the state IsIdle reports and
		/// UpdateStateProcedureFinished returns to.
		/// </summary>
		public const string STATE_NURSES_GOING_TO_WASH_HANDS = "NURSES_GOING_TO_WASH_HANDS";
		public const string STATE_NURSES_WASHING_HANDS = "NURSES_WASHING_HANDS";
		public const string STATE_NURSES_GOING_TO_PPEPARE = "NURSES_GOING_TO_PPEPARE";
		public const string STATE_NURSES_PPEPARIRNG = "NURSES_PPEPARIRNG";
		 
		public const string STATE_NURSES_GOING_TO_PREPARE_PATIENT = "NURSES_GOING_TO_PPEPARE_PATIENT";
		public const string STATE_NURSES_PPEPARIRNG_PATIENT = "NURSES_PPEPARIRNG_PATIENT";

		public const string STATE_DOCTORS_GOING_TO_WASH_HANDS = "DOCTORS_GOING_TO_WASH_HANDS";
		public const string STATE_DOCTORS_WASHING_HANDS = "DOCTORS_WASHING_HANDS";
		public const string STATE_DOCTORS_GOING_TO_DRESS = "DOCTORS_GOING_TO_DRESS";
		public const string STATE_DOCTORS_DRESSING_UP = "DOCTORS_DRESSING_UP";
		
		public const string STATE_STAFF_GOING_TO_POSITIONS = "STAFF_GOING_TO_POSITIONS";
		
		public const string STATE_ANESTHEZIOLOGY_MACHINE_PREPARE = "ANESTHEZIOLOGY_MACHINE_PREPARE";
		public const string STATE_ANESTHEZIOLOGY_MACHINE_START = "ANESTHEZIOLOGY_MACHINE_START";
		public const string STATE_ANESTHEZIOLOGY_PREPARE_PATIENT = "ANESTHEZIOLOGY_PREPARE_PATIENT";

		public const string STATE_GIVING_SCALPEL = "GIVING_SCALPEL";
		public const string STATE_GOING_FOR_ELEC_PEN = "GOING_FOR_ELEC_PEN";
		public const string STATE_USING_ELEC_PEN_MACHINE = "USING_ELEC_PEN_MACHINE";
		public const string STATE_GOING_WITH_ELEC_PEN = "GOING_WITH_ELEC_PEN";
		public const string STATE_GIVING_ELEC_PEN = "GIVING_ELEC_PEN";
		public const string STATE_GOING_FOR_SUCTION_PEN = "GOING_FOR_SUCTION_PEN";
		public const string STATE_USING_SUCTION_PEN_MACHINE = "USING_SUCTION_PEN_MACHINE";
		public const string STATE_GOING_WITH_SUCTION_PEN = "GOING_WITH_SUCTION_PEN";
		public const string STATE_GIVING_SUCTION_PEN = "GIVING_SUCTION_PEN";
		public const string STATE_USING_SCALPEL = "USING_SCALPEL";
		public const string STATE_CUTTING_PATIENT = "CUTTING_PATIENT";
		public const string STATE_USING_PEN = "USING_PEN";
		public const string STATE_GIVING_HACKSAW_DRILL_PROSTHESIS = "GIVING_HACKSAW_DRILL_PROSTHESIS";
		
		public const string STATE_USING_HACKSAW_DRILL_PROSTHESIS = "SUSING_HACKSAW_DRILL_PROSTHESIS";
		public const string STATE_USING_ELEC_PEN_AGAIN = "USING_ELEC_PEN_AGAIN";
		public const string STATE_CLOSING_UP_PATIENT = "CLOSING_UP_PATIENT";
		public const string STATE_START_END_SEQUENCE = "START_END_SEQUENCE";

		public const string STATE_PART_STAFF_GOING_TO_UNDRESS = "PART_STAFF_GOING_TO_UNDRESS";
		public const string STATE_PART_STAFF_UNDRESSING_UP = "PART_STAFF_UNDRESSING_UP";
		public const string STATE_PART_STAFF_GOING_TO_WASH = "PART_STAFF_GOING_TO_WASH";
		public const string STATE_PART_STAFF_WASHING = "PART_STAFF_WASHING";

		public const string STATE_WAKE_UP_PATIENT = "WAKE_UP_PATIENT";
		public const string STATE_GOING_TO_UNCOVER_PATIENT = "GOING_TO_UNCOVER_PATIENT";
		public const string STATE_UNCOVER_PATIENT = "UNCOVER_PATIENT";
		public const string STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE = "TURN_OFF_ANESTEZIOLOGY_MACHINE";
		public const string STATE_REST_STAFF_GOING_TO_UNDRESS = "REST_STAFF_GOING_TO_UNDRESS";
		public const string STATE_REST_STAFF_UNDRESSING_UP = "REST_STAFF_UNDRESSING_UP";
		public const string STATE_REST_STAFF_GOING_TO_WASH = "REST_STAFF_GOING_TO_WASH";
		public const string STATE_REST_STAFF_WASHING = "STATE_REST_STAFF_WASHING";

		public const string STATE_ASSISTANT_NURSE_GOING_TO_WAIT = "ASSISTANT_NURSE_GOING_TO_WAIT";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

		// tile objects
		private const int SINK_ONE = 2;
		/// <summary>
		/// Indices passed to GetEquipment to pick the procedure's equipment. Indices 0 and 1 have
		/// no constant: the utility methods at the bottom set animation frames on them, and
		/// GetEquipment(0) also supplies the floor index for every walk to a bed position.
		/// </summary>
		private const int SINK_TWO = 3;
		private const int SCRUBS_SHELF_ONE = 4;
		private const int SCRUBS_SHELF_TWO = 5; 
		private const int WARMING_CABINET = 6;
		private const int EQUIPMENT_CABINET = 7;
		private const int SURGERY_INSTRUMENTS = 8; 
		private const int ELECTRO_MACHINE = 9;
		private const int STOOL = 10;
		private const int ANESTHETIC_MACHINE = 11;
		private const int DEFIBBRILATOR = 12;
		private const int SUCTION_MACHINE = 13;



		// Params
		// procedure params to get information from placements
		private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL = 0;
		/// <summary>
		/// Indices for float values kept with GetParam and SetParam. The skill params are written
		/// once in Activate; the check params below act as one-shot latches that go from 0 to 1
		/// when a staff member first arrives, and some are set back to 0 so a later state can reuse
		/// them.
		/// </summary>
		private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL = 1;
		private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL = 2;
		// checking if staff in positions
		private const int PARAM_MAIN_SURGEON_CHECK = 3;
		private const int PARAM_ANESTHEZIOLOGIST_CHECK = 4;
		private const int PARAM_SURGERY_NURSE_CHECK = 5;
		private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 = 6;
		private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2 = 7;
		// controlling the flow of the surgery
		private const int PARAM_CYCLES = 8;
		/// <summary>
		/// PARAM_CYCLES counts remaining cutting rounds and is decremented in UpdateStateUsingPen;
		/// PARAM_CYCLES_SWITCH flips between 0 and 1 to alternate the pens and later marks the end
		/// of the replacement rounds; PARAM_ITEM_ROUNDS counts hacksaw, drill and prosthesis rounds
		/// from 0 to 3; PARAM_PATIENT_OPEN keeps the first-cut visuals from repeating.
		/// </summary>
		private const int PARAM_CYCLES_SWITCH = 9;
		private const int PARAM_ITEM_ROUNDS = 10;
		private const int PARAM_PATIENT_OPEN = 11;
		// action times for staff
		private const int PARAM_SURGERY_MAIN_SURGEON_TIME = 12;
		/// <summary>
		/// Durations computed in Activate by GetActionTime and compared with m_timeInState by the
		/// timed surgery states.
		/// </summary>
		private const int PARAM_SURGERY_SURGERY_NURSE_TIME = 13;
		private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME = 14;

		// out of params
		private const int SURGEON = 0;
		/// <summary>
		/// Slots for GetDoctor and GetNurse. SURGEON and SURGERY_NURSE are both 0 and
		/// ANESTHESIOLOGIST and ASSISTANT_NURSE both 1 because doctors and nurses are looked up
		/// through separate methods; the int casts in the calls leave these values unchanged.
		/// </summary>
		private const int ANESTHESIOLOGIST = 1;
		private const int SURGERY_NURSE = 0;
		private const int ASSISTANT_NURSE = 1; 

		public ProcedureScriptTreatmentSurgeryFractureLegs()
		{

		}		

		/// <summary>
		/// Dispatches to exactly one handler per tick, chosen by the current state string. A state
		/// with no branch, such as STATE_IDLE, runs nothing, but time is still added. A handler
		/// that calls SwitchState does not run the new state's handler until the next tick, because
		/// the chain is a single if/else.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			if (m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS)
			{
				UpdateStateNursesGoingToWashHands();
			}
			else if (m_stateData.m_state == STATE_NURSES_WASHING_HANDS)
			{
				UpdateStateNursesWashingHands();
			}
			else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PPEPARE)
			{
				UpdateStateNursesGoingToPrepare();
			}
			else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG)
			{
				UpdateStateNursesPreparing();
			}
			else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT)
			{
				UpdateStateNursesGoingToPreparePatient();
			}
			else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT)
			{
				UpdateStateNursesPreparingPatient();
			}
			else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS)
			{
				UpdateStateDoctorsGoingToWashHands();
			}
			else if (m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS)
			{
				UpdateStateDoctorsWashingHands();
			}
			else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS)
			{
				UpdateStateDoctorsGoingToDress();
			}
			else if (m_stateData.m_state == STATE_DOCTORS_DRESSING_UP)
			{
				UpdateStateDoctorsDressingUp();
			}
			else if (m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS)
			{
				UpdateStateStaffGoingToPositions();
			}
			else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE)
			{
				UpdateStateAnestheziologyMachinePrepare();
			}
			else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START)
			{
				UpdateStateAnestheziologyMachineStart();
			}
			else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT)
			{
				UpdateStateAnestheziologyPatientPrepare();
			}
			else if (m_stateData.m_state == STATE_GIVING_SCALPEL)
			{
				UpdateStateGivingScalpel();
			}
			else if (m_stateData.m_state == STATE_GOING_FOR_ELEC_PEN)
			{
				UpdateStateGoingForElecPen();
			}
			else if (m_stateData.m_state == STATE_USING_ELEC_PEN_MACHINE)
			{
				UpdateStateUsingElecPenMachine();
			}
			else if (m_stateData.m_state == STATE_GOING_WITH_ELEC_PEN)
			{
				UpdateStateGoingWithElecPen();
			}
			else if (m_stateData.m_state == STATE_GIVING_ELEC_PEN)
			{
				UpdateStateGivingElecPen();
			}
			else if (m_stateData.m_state == STATE_GOING_FOR_SUCTION_PEN)
			{
				UpdateStateGoingForSuctionPen();
			}
			else if (m_stateData.m_state == STATE_USING_SUCTION_PEN_MACHINE)
			{
				UpdateStateUsingSuctionPenMachine();
			}
			else if (m_stateData.m_state == STATE_GOING_WITH_SUCTION_PEN)
			{
				UpdateStateGoingWithSuctionPen();
			}
			else if (m_stateData.m_state == STATE_GIVING_SUCTION_PEN)
			{
				UpdateStateGivingSuctionPen();
			}
			else if (m_stateData.m_state == STATE_USING_SCALPEL)
			{
				UpdateStateUsingScalpel();
			}
			else if (m_stateData.m_state == STATE_CUTTING_PATIENT)
			{
				UpdateStateCuttingPatient();
			}
			else if (m_stateData.m_state == STATE_USING_PEN)
			{
				UpdateStateUsingPen();
			}
			else if (m_stateData.m_state == STATE_GIVING_HACKSAW_DRILL_PROSTHESIS)
			{
				UpdateStateGivingHacksawDrillProsthesis();
			}
			else if (m_stateData.m_state == STATE_USING_HACKSAW_DRILL_PROSTHESIS)
			{
				UpdateStateUsingHacksawDrillProsthesis();
			}
			else if (m_stateData.m_state == STATE_USING_ELEC_PEN_AGAIN)
			{
				UpdateStateUsingElecPenAgain();
			}
			else if (m_stateData.m_state == STATE_CLOSING_UP_PATIENT)
			{
				UpdateStateClosingUpPatient();
			}
			else if (m_stateData.m_state == STATE_START_END_SEQUENCE)
			{
				UpdateStateStartEndSequence();
			}
			else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS)
			{
				UpdateStatePartStaffGoingToUndress();
			}
			else if (m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP)
			{
				UpdateStatePartStaffUndressingUp();
			}
			else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH)
			{
				UpdateStatePartStaffGoingToWash();
			}
			else if (m_stateData.m_state == STATE_PART_STAFF_WASHING)
			{
				UpdateStatePartStaffWashing();
			}
			else if (m_stateData.m_state == STATE_WAKE_UP_PATIENT)
			{
				UpdateStateWakeUpPatient();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT)
			{
				UpdateStateGoingToUncoverPatient();
			}
			else if (m_stateData.m_state == STATE_UNCOVER_PATIENT)
			{
				UpdateStateUncoverPatient();
			}
			else if (m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE)
			{
				UpdateStateTurnOffAnesteziologyMachine();
			}
			else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS)
			{
				UpdateStateRestStaffGoingToUndress();
			}
			else if (m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP)
			{
				UpdateStateRestStaffUndressingUp();
			}
			else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH)
			{
				UpdateStateRestStaffGoingToWash();
			}
			else if (m_stateData.m_state == STATE_REST_STAFF_WASHING)
			{
				UpdateStateRestStaffWashing();
			}
			else if (m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT)
			{
				UpdateStateAssistanNurseGoingToWait();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();
			}

			// Time is added after the handler runs, so a handler compares against time from
			// earlier ticks and not the current one; a check such as m_timeInState > 3f passes on
			// the first tick after more than 3 has accumulated.
			m_stateData.m_timeInState += deltaTime;
		}

		/// <summary>
		/// Starts the procedure: it sends the override message to all four staff, sends both nurses
		/// toward the two sinks, stores skill levels, action times and the cycle count as params,
		/// reserves the room for this script and enters the first state. It assumes all four staff
		/// and both sinks are present, since each is dereferenced directly.
		/// </summary>
		public override void Activate()
		{
			Entity doctor = GetDoctor((int)SURGEON);
			Entity doctor2 = GetDoctor((int)ANESTHESIOLOGIST);
			SendMessage (doctor, new Message (Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage (doctor2, new Message (Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
			Entity assistantNurse = GetNurse((int)ASSISTANT_NURSE);
			SendMessage (surgeryNurse, new Message (Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage (assistantNurse,  new Message (Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));


			TileObject sink1 = GetEquipment ((int)SINK_ONE);
			TileObject sink2 = GetEquipment ((int)SINK_TWO);

			// Each nurse gets both a walk target and a reservation on her sink;
			// UpdateStateNursesGoingToWashHands starts her UseComponent once her walk ends, so the
			// walk target and the reservation must name the same sink.
			surgeryNurse.GetComponent<WalkComponent> ().SetDestination (sink1.GetDefaultUsePosition (), sink1.GetFloorIndex (), MovementType.WALKING);
			surgeryNurse.GetComponent<UseComponent> ().ReserveObject (sink1);
			assistantNurse.GetComponent<WalkComponent> ().SetDestination (sink2.GetDefaultUsePosition (), sink2.GetFloorIndex (), MovementType.WALKING);
			assistantNurse.GetComponent<UseComponent> ().ReserveObject (sink2);


			// set skill level params 
			float mainSKill = doctor.GetComponent<EmployeeComponent> ().GetSkillLevel (m_stateData.GetProcedure ().RequiredDoctorQualifications [0].Entry.DatabaseID.ToString ());
			// The surgeon's skill is read for the skill named by the procedure's first required
			// doctor qualification, while the anesthesiologist and surgery nurse use fixed skill
			// names; each value is kept as a param and also feeds the action times and cycle count
			// below.
			SetParam ((int)PARAM_PROCEDURE_MAIN_SURGEON_SKILL, mainSKill);
			float anesSKill = doctor2.GetComponent<EmployeeComponent> ().GetSkillLevel ("SKILL_DOC_SPEC_ANESTHESIOLOGY");
			SetParam ((int)PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL, anesSKill);
			float nurseSKill = surgeryNurse.GetComponent<EmployeeComponent> ().GetSkillLevel ("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
			SetParam ((int)PARAM_PROCEDURE_SURGERY_NURSE_SKILL, nurseSKill);
			// GetActionTime gets the staff member, a base of 10 for the surgeon or 8 for the
			// others, and the skill just read; the results become the wait limits in the timed
			// states: the surgeon's for cutting, drilling and closing, the nurse's for the pen
			// rounds, the anesthesiologist's for machine preparation.
			SetParam ((int)PARAM_SURGERY_MAIN_SURGEON_TIME, GetActionTime(doctor, 10, mainSKill));
			SetParam ((int)PARAM_SURGERY_SURGERY_NURSE_TIME, GetActionTime(surgeryNurse, 8, nurseSKill));
			SetParam ((int)PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime(doctor2, 8, anesSKill));


			// set cycles
			if (mainSKill > 3f) {
				// A surgeon skill above 3 gives a count of 2, anything else 4. Traced through
				// UpdateStateUsingPen, 2 means three cutting rounds (2 to 1, 1 to 0, then 0 moves
				// on) and 4 means five; a skill of exactly 3 takes the count of 4.
				SetParam ((int)PARAM_CYCLES, 2);
			} else {
				SetParam ((int)PARAM_CYCLES, 4);
			}
				
			

			// The room entity is marked as reserved by this script and released in
			// UpdateStateProcedureFinished; without a room entity no reservation is made and the
			// procedure still runs.
			if (m_stateData.m_procedureScene.m_room.GetEntity () != null) {
				m_stateData.m_procedureScene.m_room.GetEntity ().m_roomPersistentData.m_reservedByCharacter = this;
			} // else they somehow have no room...
			// The employee level comes from the specialization2 level of the scene's first doctor,
			// read directly from m_doctors[0] rather than through GetDoctor.
			m_stateData.m_employeeLevel = m_stateData.m_procedureScene.m_doctors [0].GetEntity ().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2.m_level;
			AddSurgeryStatistics ();
			// AddSurgeryStatistics runs before the first state change; from here on every step
			// happens inside ScriptUpdate.
			SwitchState (STATE_NURSES_GOING_TO_WASH_HANDS);
		}

		/// <summary>
		/// Waits for both nurses to reach their sinks. Each nurse's single use is started on the
		/// first tick she stands still with nothing in use, and a check param latches it so a nurse
		/// who arrives early and finishes washing is not started again while the other is still
		/// walking. Both latches are cleared before leaving so later states can reuse them.
		/// </summary>
		private void UpdateStateNursesGoingToWashHands()
		{
			// if they arrived at bathroom sinks wash hands
			Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
			WalkComponent walk1 = surgeryNurse.GetComponent<WalkComponent> ();
			UseComponent usable1 = surgeryNurse.GetComponent<UseComponent> ();

			Entity assistantNurse = GetNurse((int)ASSISTANT_NURSE);
			WalkComponent walk2 = assistantNurse.GetComponent<WalkComponent> ();
			UseComponent usable2 = assistantNurse.GetComponent<UseComponent> ();


			if (!walk1.IsBusy () && !usable1.IsUsing () && GetParam (PARAM_SURGERY_NURSE_CHECK) < 1f) {
				SetParam (PARAM_SURGERY_NURSE_CHECK, 1f);
				usable1.Activate (UseComponentMode.SINGLE_USE);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing () && GetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1f) {
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1f);
				usable2.Activate (UseComponentMode.SINGLE_USE);
			}

			// NursesIdleStateCheck gives any nurse who is neither walking nor busy with a use a
			// looping stand animation once her current animation has ended, so she has an idle
			// pose while waiting for the other.
			NursesIdleStateCheck ();

			// The switch only needs both walks to be over; a use started on this same tick carries
			// on into STATE_NURSES_WASHING_HANDS, which then waits for it to end.
			if (!walk1.IsBusy () && !walk2.IsBusy ()) {
				SetParam (PARAM_SURGERY_NURSE_CHECK, 0f);
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0f);
				SwitchState (STATE_NURSES_WASHING_HANDS);
			}
		}

		/// <summary>
		/// Waits until neither nurse's UseComponent is busy, then sends the surgery nurse to scrubs
		/// shelf one and the assistant nurse to shelf two, each with a reservation so the next
		/// state can start the use on arrival.
		/// </summary>
		private void UpdateStateNursesWashingHands()
		{
			Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
			UseComponent usable1 = surgeryNurse.GetComponent<UseComponent> ();
			Entity assistantNurse = GetNurse((int)ASSISTANT_NURSE);
			UseComponent usable2 = assistantNurse.GetComponent<UseComponent> ();

			NursesIdleStateCheck ();

			if (!usable1.IsBusy () && !usable2.IsBusy ()) {
				TileObject scrubsShelf1 = GetEquipment ((int)SCRUBS_SHELF_ONE);
				TileObject scrubsShelf2 = GetEquipment ((int)SCRUBS_SHELF_TWO);
				surgeryNurse.GetComponent<WalkComponent> ().SetDestination (scrubsShelf1.GetDefaultUsePosition (), scrubsShelf1.GetFloorIndex (), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent> ().ReserveObject (scrubsShelf1);
				assistantNurse.GetComponent<WalkComponent> ().SetDestination (scrubsShelf2.GetDefaultUsePosition (), scrubsShelf2.GetFloorIndex (), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent> ().ReserveObject (scrubsShelf2);
				SwitchState (STATE_NURSES_GOING_TO_PPEPARE);
			}
		}

		/// <summary>
		/// Same pattern as the sink walk but without latches: any nurse who has stopped walking and
		/// is not using gets her single use started, and the state ends once both walks are over.
		/// </summary>
		private void UpdateStateNursesGoingToPrepare()
		{
			Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
			WalkComponent walk1 = surgeryNurse.GetComponent<WalkComponent> ();
			UseComponent usable1 = surgeryNurse.GetComponent<UseComponent> ();

			Entity assistantNurse = GetNurse((int)ASSISTANT_NURSE);
			WalkComponent walk2 = assistantNurse.GetComponent<WalkComponent> ();
			UseComponent usable2 = assistantNurse.GetComponent<UseComponent> ();

			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.SINGLE_USE);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing ()) {
				usable2.Activate (UseComponentMode.SINGLE_USE);
			}
			NursesIdleStateCheck ();
			if (!walk1.IsBusy () && !walk2.IsBusy ()) {
				SwitchState (STATE_NURSES_PPEPARIRNG);
			}
		}

		/// <summary>
		/// Once both shelf uses are finished the nurses change clothes and split up: the surgery
		/// nurse gets the surgeon style and heads to the equipment cabinet, the assistant nurse
		/// gets scrubs and heads to the warming cabinet.
		/// </summary>
		private void UpdateStateNursesPreparing()
		{
			Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
			UseComponent usable1 = surgeryNurse.GetComponent<UseComponent> ();
			Entity assistantNurse = GetNurse((int)ASSISTANT_NURSE);
			UseComponent usable2 = assistantNurse.GetComponent<UseComponent> ();

			NursesIdleStateCheck ();

			if (!usable1.IsUsing () && !usable2.IsUsing()) {
				TileObject equipmentCabinet = GetEquipment ((int)EQUIPMENT_CABINET);
				TileObject warmingCabinet = GetEquipment ((int)WARMING_CABINET);
				surgeryNurse.GetComponent<WalkComponent> ().SetDestination (equipmentCabinet.GetDefaultUsePosition (), equipmentCabinet.GetFloorIndex (), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent> ().ReserveObject (equipmentCabinet);

				Department dept = surgeryNurse.GetComponent<Behavior>().GetDepartment();
				// The surgery dress code colour is taken from the surgery nurse's department and
				// used for both nurses; UpdateStateDoctorsDressingUp reads the same department for
				// the doctors.
				GameDBColor dressCode = dept.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];

				// Each ForceClothingStyle call passes a female and a male style name with full
				// dress level; the undress states later replace them with RevertToDefaultClothes.
				surgeryNurse.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON"}, dressCode, DressLevel.FULL);
				assistantNurse.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS"}, dressCode, DressLevel.FULL);

				assistantNurse.GetComponent<WalkComponent> ().SetDestination (warmingCabinet.GetDefaultUsePosition (), warmingCabinet.GetFloorIndex (), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent> ().ReserveObject (warmingCabinet);
				SwitchState (STATE_NURSES_GOING_TO_PREPARE_PATIENT);
			}
		}

		/// <summary>
		/// Starts each nurse's single use at her cabinet once she arrives and moves on when both
		/// have stopped walking.
		/// </summary>
		private void UpdateStateNursesGoingToPreparePatient()
		{
			Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
			WalkComponent walk1 = surgeryNurse.GetComponent<WalkComponent> ();
			UseComponent usable1 = surgeryNurse.GetComponent<UseComponent> ();

			Entity assistantNurse = GetNurse((int)ASSISTANT_NURSE);
			WalkComponent walk2 = assistantNurse.GetComponent<WalkComponent> ();
			UseComponent usable2 = assistantNurse.GetComponent<UseComponent> ();

			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.SINGLE_USE);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing ()) {
				usable2.Activate (UseComponentMode.SINGLE_USE);
			}
			NursesIdleStateCheck ();
			if (!walk1.IsBusy () && !walk2.IsBusy ()) {
				SwitchState (STATE_NURSES_PPEPARIRNG_PATIENT);
			}
		}

		/// <summary>
		/// When both cabinet uses have ended, the doctors are sent to the sinks, the surgery nurse
		/// to the instrument table with a reservation, and the assistant nurse to her bed position
		/// without one, where CheckAsistantNursePreparingPatient only turns her and gives her an
		/// idle pose.
		/// </summary>
		private void UpdateStateNursesPreparingPatient()
		{
			Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
			UseComponent usable1 = surgeryNurse.GetComponent<UseComponent> ();
			Entity assistantNurse = GetNurse((int)ASSISTANT_NURSE);
			UseComponent usable2 = assistantNurse.GetComponent<UseComponent> ();

			NursesIdleStateCheck ();

			if (!usable1.IsUsing () && !usable2.IsUsing()) {
				CallDoctors ();
				TileObject surgeryInstruments = GetEquipment ((int)SURGERY_INSTRUMENTS);
				surgeryNurse.GetComponent<WalkComponent> ().SetDestination (surgeryInstruments.GetDefaultUsePosition (), surgeryInstruments.GetFloorIndex (), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent> ().ReserveObject (surgeryInstruments);
				// Bed positions are turned into a place by AsssignPosition and paired with the
				// floor of equipment 0, so staff walking to the bed are taken to that equipment's
				// floor.
				assistantNurse.GetComponent<WalkComponent>().SetDestination (AsssignPosition (m_stateData.GetProcedure ().BedPositionsStaff.AssistantNursePosition),
					GetEquipment (0).GetFloorIndex (),
					MovementType.WALKING);

				SwitchState (STATE_DOCTORS_GOING_TO_WASH_HANDS);
			}
		}

		/// <summary>
		/// Sends the surgeon to sink one and the anesthesiologist to sink two with reservations,
		/// the same sinks the nurses used; it only gives orders, and the next state starts the uses
		/// on arrival.
		/// </summary>
		private void CallDoctors()
		{
			Entity doctor = GetDoctor ((int)SURGEON);
			Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);

			TileObject sink1 = GetEquipment ((int)SINK_ONE);
			TileObject sink2 = GetEquipment ((int)SINK_TWO);
			doctor.GetComponent<WalkComponent> ().SetDestination (sink1.GetDefaultUsePosition (), sink1.GetFloorIndex (), MovementType.WALKING);
			doctor.GetComponent<UseComponent> ().ReserveObject (sink1);
			doctor2.GetComponent<WalkComponent> ().SetDestination (sink2.GetDefaultUsePosition (), sink2.GetFloorIndex (), MovementType.WALKING);
			doctor2.GetComponent<UseComponent> ().ReserveObject (sink2);
		}
			
		/// <summary>
		/// Runs the assistant nurse check first, then starts the uses of the two doctors at their
		/// sinks and the surgery nurse at the instruments. These uses are UNTIL_INTERRUPTED, so
		/// they continue until a later state calls Interrupt. The state ends when both doctors and
		/// the surgery nurse have stopped walking and the patient's hospitalization state is
		/// BeingTreated; the assistant nurse's walk is not part of that condition.
		/// </summary>
		private void UpdateStateDoctorsGoingToWashHands()
		{
			CheckAsistantNursePreparingPatient ();
			Entity doctor = GetDoctor ((int)SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent> ();
			UseComponent usable1 = doctor.GetComponent<UseComponent> ();

			Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
			WalkComponent walk2 = doctor2.GetComponent<WalkComponent> ();
			UseComponent usable2 = doctor2.GetComponent<UseComponent> ();

			Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
			WalkComponent walk3 = surgeryNurse.GetComponent<WalkComponent> ();
			UseComponent usable3 = surgeryNurse.GetComponent<UseComponent> ();

			// if they arrived at bathroom sinks wash hands
			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing ()) {
				usable2.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk3.IsBusy () && !usable3.IsUsing ()) {
				// The instrument sound is played in the same branch that starts the use, so it
				// sounds once per activation rather than every tick.
				surgeryNurse.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_INSTRUMENTS", GLib.SoundEventCategory.SFX, 1f, 0, true);
				usable3.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent hospComponentPatient = patient.GetComponent<HospitalizationComponent> ();
			if (!walk1.IsBusy () && !walk2.IsBusy () && !walk3.IsBusy () 
				&& hospComponentPatient.m_state.m_hospitalizationState == HospitalizationState.BeingTreated) {

				// The assistant nurse queues the cover animation here; the next state waits for it
				// to finish before the patient's covered look is applied.
				Entity sNurse = GetNurse ((int)ASSISTANT_NURSE);
				AnimModelComponent anim = sNurse.GetComponent<AnimModelComponent> ();
				anim.QueueAnimation ("cover_patient",false,true);
				m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_FOLEY_GETONBED", GLib.SoundEventCategory.SFX, 1f, 3f, true);
				SwitchState (STATE_DOCTORS_WASHING_HANDS);
			}
		}

		/// <summary>
		/// Two independent conditions: when the assistant nurse's animation is idle, the patient is
		/// covered and the surgeon leaves the sink for scrubs shelf one; once more than 3 has
		/// passed in this state, the anesthesiologist leaves for shelf two and the state ends. The
		/// switch depends only on the time, not on the cover branch having run.
		/// </summary>
		private void UpdateStateDoctorsWashingHands()
		{
			Entity sNurse = GetNurse ((int)ASSISTANT_NURSE);
			AnimModelComponent anim = sNurse.GetComponent<AnimModelComponent> ();
			if (anim.IsIdle ()) {
				CoverPatient ();
				anim.PlayAnimation ("stand_look_idle", true);
				Entity doctor = GetDoctor ((int)SURGEON);
				doctor.GetComponent<UseComponent> ().Interrupt ();

				TileObject scrubsShelf1 = GetEquipment ((int)SCRUBS_SHELF_ONE);
				doctor.GetComponent<WalkComponent> ().SetDestination (scrubsShelf1.GetDefaultUsePosition (), scrubsShelf1.GetFloorIndex (), MovementType.WALKING);
				doctor.GetComponent<UseComponent> ().ReserveObject (scrubsShelf1);
			}

			// washing hands action
			if (m_stateData.m_timeInState > 3f) {
				Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
				doctor2.GetComponent<UseComponent> ().Interrupt ();
				TileObject scrubsShelf2 = GetEquipment ((int)SCRUBS_SHELF_TWO);
				doctor2.GetComponent<WalkComponent> ().SetDestination (scrubsShelf2.GetDefaultUsePosition (), scrubsShelf2.GetFloorIndex (), MovementType.WALKING);
				doctor2.GetComponent<UseComponent> ().ReserveObject (scrubsShelf2);
				SwitchState (STATE_DOCTORS_GOING_TO_DRESS);
			
			}
		}

		/// <summary>
		/// If the surgery nurse is still using the instrument table from the earlier state, her use
		/// is stopped, the table is set to frame 1 and she gets an idle loop; passing the table to
		/// IsUsing keeps this from firing for any other use. The doctors start their shelf uses on
		/// arrival and the state ends when both have stopped walking.
		/// </summary>
		private void UpdateStateDoctorsGoingToDress()
		{
			// doctor3 holds the surgery nurse, fetched through GetNurse.
			Entity doctor3 = GetNurse ((int)SURGERY_NURSE);
			UseComponent surgeryInstrumentsShelf = doctor3.GetComponent<UseComponent> ();
			TileObject surgeryInstruments = GetEquipment ((int)SURGERY_INSTRUMENTS);
			if (surgeryInstrumentsShelf.IsUsing (surgeryInstruments)) {
				surgeryInstrumentsShelf.Interrupt ();
				surgeryInstruments.GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
				AnimModelComponent anim = doctor3.GetComponent<AnimModelComponent> ();
				anim.PlayAnimation ("stand_look_idle", true);
				doctor3.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_INSTRUMENTS", GLib.SoundEventCategory.SFX, 1f, 0, true);
			}

			Entity doctor = GetDoctor ((int)SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent> ();
			UseComponent usable1 = doctor.GetComponent<UseComponent> ();
			Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
			WalkComponent walk2 = doctor2.GetComponent<WalkComponent> ();
			UseComponent usable2 = doctor2.GetComponent<UseComponent> ();
				
		
			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing ()) {
				
				usable2.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk1.IsBusy () && !walk2.IsBusy ()) {
				SwitchState (STATE_DOCTORS_DRESSING_UP);
			}
		}

		/// <summary>
		/// After more than 3 in this state, ends the doctors' shelf uses, dresses them and sends
		/// all four staff to their operating places: the surgeon and surgery nurse to bed
		/// positions, the anesthesiologist to sit on a stool, the assistant nurse to the
		/// defibrillator with a reservation.
		/// </summary>
		private void UpdateStateDoctorsDressingUp()
		{
			// dressing up action
			if (m_stateData.m_timeInState > 3f) {
				// the doctors are already idle (they are using usables which do not count as "busy")
				// for the system to work we have to interrupt the doctor's actions
				Entity doctor = GetDoctor ((int)SURGEON);
				doctor.GetComponent<UseComponent> ().Interrupt ();
				Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
				doctor2.GetComponent<UseComponent> ().Interrupt ();

				Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
				Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
				WalkComponent walk = assistantNurse.GetComponent<WalkComponent> ();
				Department dept = surgeryNurse.GetComponent<Behavior> ().GetDepartment ();
				GameDBColor dressCode = dept.m_departmentPersistentData.m_dressCodes [DressCodeCategories.DRESS_CODE_SURGERY];

				// The surgeon gets the surgeon style and the anesthesiologist scrubs, both in the
				// surgery dress code of the surgery nurse's department.
				doctor.GetComponent<AnimModelComponent> ().ForceClothingStyle (new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode, DressLevel.FULL);
				doctor2.GetComponent<AnimModelComponent> ().ForceClothingStyle (new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode, DressLevel.FULL);

				// go to position and look

				TileObject defibrilator = GetEquipment ((int)DEFIBBRILATOR);
				// The stool is searched by the "stool" tag nearest to the anesthetic machine's use
				// tile inside the room; with no room entity the search is skipped and the null
				// value falls through to the STOOL equipment.
				TileObject stool = null;
				if (m_stateData.m_procedureScene.m_room.GetEntity () != null) {
					stool = MapScriptInterface.Instance.FindClosestObjectWithTags (GetEquipment ((int)ANESTHETIC_MACHINE).GetDefaultUseTile (), m_stateData.m_procedureScene.m_room.GetEntity (), new string[]{ "stool" });
				}
				// if there's no stool in the room find one in the level
				if (stool == null) {
					stool = GetEquipment ((int)STOOL);
				}

				doctor.GetComponent<WalkComponent> ().SetDestination (AsssignPosition (m_stateData.GetProcedure ().BedPositionsStaff.MainSurgeonPosition),
					GetEquipment (0).GetFloorIndex (),
					MovementType.WALKING);

				// The anesthesiologist reserves the stool and is sent with GoSit rather than
				// SetDestination; UpdateStateStaffGoingToPositions turns him toward the machine
				// once his walk ends.
				doctor2.GetComponent<UseComponent> ().ReserveObject (stool);
				doctor2.GetComponent<WalkComponent> ().GoSit (stool, MovementType.WALKING);

				surgeryNurse.GetComponent<WalkComponent> ().SetDestination (
					AsssignPosition (m_stateData.GetProcedure ().BedPositionsStaff.SurgeryNursePosition),
					GetEquipment (0).GetFloorIndex (),
					MovementType.WALKING);

				walk.SetDestination (defibrilator.GetDefaultUsePosition (),
					defibrilator.GetFloorIndex (),
					MovementType.WALKING);

				assistantNurse.GetComponent<UseComponent> ().ReserveObject (defibrilator);

				SwitchState (STATE_STAFF_GOING_TO_POSITIONS);
			}
		}

		/// <summary>
		/// Each staff member gets a one-time pose when their walk ends, guarded by their own check
		/// param: the surgeon a looping surgery stand facing his bed direction, the
		/// anesthesiologist a sit-in then looping idle at the machine, the surgery nurse a looping
		/// stand facing hers. The assistant nurse instead starts her defibrillator use. The state
		/// ends when all four walks are over.
		/// </summary>
		private void UpdateStateStaffGoingToPositions()
		{
			Entity doctor = GetDoctor ((int)SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent> ();
			Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
			WalkComponent walk2 = doctor2.GetComponent<WalkComponent> ();
			Entity nurse = GetNurse ((int)SURGERY_NURSE);
			WalkComponent walk3 = nurse.GetComponent<WalkComponent> ();
			Entity nurse2 = GetNurse ((int)ASSISTANT_NURSE);
			WalkComponent walk4 = nurse2.GetComponent<WalkComponent> ();
			UseComponent usable = nurse2.GetComponent<UseComponent> ();




			if (!walk1.IsBusy () && GetParam (PARAM_MAIN_SURGEON_CHECK) < 1f) {
				SetParam (PARAM_MAIN_SURGEON_CHECK, 1f);
				doctor.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_idle_surgery",true);
				doctor.GetComponent<AnimModelComponent> ().SetDirection (AsssignOrientation (m_stateData.GetProcedure ().BedPositionsStaff.MainSurgeonPosition));
			}

			if(!walk2.IsBusy() && GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < 1f)
			{
				SetParam (PARAM_ANESTHEZIOLOGIST_CHECK, 1f);
				// The sitting direction is set opposite to the machine's use orientation here;
				// UpdateStateAnestheziologyMachineStart later sets it to the use orientation
				// itself.
				doctor2.GetComponent<WalkComponent> ().ForceSittingDirection (GetEquipment ((int)ANESTHETIC_MACHINE).GetUseOrientation ().GetOppositeDirection ());
				doctor2.GetComponent<AnimModelComponent> ().QueueAnimation ("sit_anesthetic_machine_in", false, true);
				doctor2.GetComponent<AnimModelComponent> ().QueueAnimation ("sit_anesthetic_machine_idle", true, false);
			}

			if (!walk3.IsBusy () && GetParam (PARAM_SURGERY_NURSE_CHECK) < 1f) {
				SetParam (PARAM_SURGERY_NURSE_CHECK, 1f);
				nurse.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_idle", true);
				nurse.GetComponent<AnimModelComponent> ().SetDirection (AsssignOrientation (m_stateData.GetProcedure ().BedPositionsStaff.SurgeryNursePosition));
			}

			if (!walk4.IsBusy () && !usable.IsUsing()) {
				usable.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}


			if (!walk1.IsBusy () && !walk3.IsBusy () && !walk2.IsBusy() && !walk4.IsBusy()) {
				SwitchState (STATE_ANESTHEZIOLOGY_MACHINE_PREPARE);
			}
		}


		/// <summary>
		/// Holds the anesthesiologist at the machine for his action time from Activate, then queues
		/// his get-out animation and sets the anesthetic machine to frame 1.
		/// </summary>
		private void UpdateStateAnestheziologyMachinePrepare()
		{
			if (m_stateData.m_timeInState > GetParam (PARAM_SURGERY_ANESTHEZIOLOGIST_TIME)) {
				Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
				doctor2.GetComponent<AnimModelComponent> ().QueueAnimation ("sit_anesthetic_machine_out", false, true);
				TileObject anestheticMachine = GetEquipment ((int)ANESTHETIC_MACHINE);
				anestheticMachine.GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
				SwitchState (STATE_ANESTHEZIOLOGY_MACHINE_START);
			}
		}


		/// <summary>
		/// Waits for the get-out animation to end, turns the sitting direction around and queues a
		/// three-part sequence; its idle part is queued with false where the machine idle earlier
		/// used true, and the next state waits for his animation to become idle.
		/// </summary>
		private void UpdateStateAnestheziologyMachineStart()
		{
			Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
			AnimModelComponent anim =  doctor2.GetComponent <AnimModelComponent> ();
			if (anim.IsIdle ()) {
				doctor2.GetComponent<WalkComponent> ().ForceSittingDirection (GetEquipment ((int)ANESTHETIC_MACHINE).GetUseOrientation ());
				doctor2.GetComponent<AnimModelComponent> ().QueueAnimation ("sit_relax_pc_in", false, true);
				doctor2.GetComponent<AnimModelComponent> ().QueueAnimation ("sit_relax_pc_idle", false, false);
				doctor2.GetComponent<AnimModelComponent> ().QueueAnimation ("sit_relax_pc_out", false, false);
				SwitchState (STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);
			}
		}


		/// <summary>
		/// Once the anesthesiologist's animation is idle, the patient gets the respirator pose, the
		/// operating lights are switched on, the assistant nurse leaves the defibrillator for the
		/// electro machine, and the surgeon asks for the scalpel while the surgery nurse passes it.
		/// </summary>
		private void UpdateStateAnestheziologyPatientPrepare()
		{
			// if he is idle means he finished up doing this "prepare" any give injections etc.
			Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
			if (doctor2.GetComponent<AnimModelComponent> ().IsIdle ()) {
				m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<AnimModelComponent> ().PlayLyingAnimation ("lie_op_table_head_respirator", true);
					
				// speak here
				SpeakCharacter (doctor2, null, "BUBBLE_THUMB_UP", 2f);

				// Lights are found by the "operating_room_lights" tag in the room at the patient's
				// WalkComponent, not through the procedure's stored room;
				// UpdateStateStartEndSequence uses the same lookup to switch them off.
				List<TileObject> surgeryLamps = MapScriptInterface.Instance.FindAllObjectWithTags (MapScriptInterface.Instance.GetRoomAt (m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<WalkComponent> ()) ,new string[]{"operating_room_lights"},AccessRights.PATIENT_PROCEDURE);
				foreach (TileObject obj in surgeryLamps) {
					obj.SetLightEnabled (true);

				}

				doctor2.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_LAMP", GLib.SoundEventCategory.SFX, 1f, 0, true);

				Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
				UseComponent usable = assistantNurse.GetComponent<UseComponent> ();
				WalkComponent walk = assistantNurse.GetComponent<WalkComponent> ();
				usable.Interrupt ();
				TileObject elecPen = GetEquipment ((int)ELECTRO_MACHINE);
				walk.SetDestination (elecPen.GetDefaultUsePosition (),
					elecPen.GetFloorIndex (),
					MovementType.WALKING);
				usable.ReserveObject (elecPen);

				// Both assistant nurse latches are cleared so CheckAsistantNurseWalk in the next
				// state can give her an idle pose once when she reaches the electro machine.
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0f);
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 0f);


				Entity doctor1 = GetDoctor ((int)SURGEON);
				AnimModelComponent animDoctor = doctor1.GetComponent<AnimModelComponent> ();
				Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
				AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

				// The pass and take animations are played with false, and UpdateStateGivingScalpel
				// waits for both animations to be idle before continuing.
				SpeakCharacter (doctor1, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2f);
				animNurse.PlayAnimation ("pass_item_side_right", false);
				animDoctor.PlayAnimation ("take_item_side_left", false);


				surgeryNurse.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_INSTRUMENTS", GLib.SoundEventCategory.SFX, 1f, 0, true);
				SwitchState (STATE_GIVING_SCALPEL);
			}
		}

		/// <summary>
		/// Waits for the scalpel hand-over animations to end, then gives surgeon and nurse their
		/// idle loops and has the nurse ask for the electric pen. CheckAsistantNurseWalk runs every
		/// tick while the assistant is still walking to the electro machine.
		/// </summary>
		private void UpdateStateGivingScalpel()
		{
			Entity doctor1 = GetDoctor ((int)SURGEON);
			AnimModelComponent animDoctor = doctor1.GetComponent<AnimModelComponent> ();
			Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
			AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

			CheckAsistantNurseWalk ();
			if (animNurse.IsIdle () && animDoctor.IsIdle ()) {
				AnesteziologistMachineCheck (ANESTHETIC_MACHINE);
				animDoctor.PlayAnimation ("stand_idle_surgery", true);
				animNurse.PlayAnimation ("stand_idle", true);
				SpeakCharacter (surgeryNurse, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2f);
				SwitchState (STATE_GOING_FOR_ELEC_PEN);
			}	
		}

		/// <summary>
		/// Starts the assistant nurse's single use at the electro machine once she has arrived; the
		/// reservation was made in UpdateStateAnestheziologyPatientPrepare.
		/// </summary>
		private void UpdateStateGoingForElecPen()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<WalkComponent> ().IsBusy ()) {
				UseComponent theUsable = assistantNurse.GetComponent<UseComponent> ();
				theUsable.Activate (UseComponentMode.SINGLE_USE);
				SwitchState (STATE_USING_ELEC_PEN_MACHINE);
			}
		}

		/// <summary>
		/// While the assistant's animation reports a first event, the electro machine is forced to
		/// frame 1, on every tick the event is present. When her use is over she walks back to her
		/// bed position with no reservation.
		/// </summary>
		private void UpdateStateUsingElecPenMachine()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			UseComponent theUsable = assistantNurse.GetComponent<UseComponent> ();
			if (assistantNurse.GetComponent<AnimModelComponent> ().GetFirstEvent (0) != null) {
				GetEquipment ((int)ELECTRO_MACHINE).GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
			}
			if (!theUsable.IsBusy ()) {
				assistantNurse.GetComponent<WalkComponent> ().SetDestination (AsssignPosition (m_stateData.GetProcedure ().BedPositionsStaff.AssistantNursePosition),
					GetEquipment (0).GetFloorIndex (),
					MovementType.WALKING);
				AnesteziologistPatientCheck (ANESTHETIC_MACHINE);
				SwitchState (STATE_GOING_WITH_ELEC_PEN);
			}
		}

		/// <summary>
		/// On arrival the assistant faces her bed direction and passes the pen while the surgery
		/// nurse takes it. The local animDoctor holds the assistant nurse's animation.
		/// </summary>
		private void UpdateStateGoingWithElecPen()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<WalkComponent>().IsBusy()) {
				Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);

				AnimModelComponent animDoctor = assistantNurse.GetComponent<AnimModelComponent> ();
				AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

				animDoctor.SetDirection (AsssignOrientation (m_stateData.GetProcedure ().BedPositionsStaff.AssistantNursePosition));

				animDoctor.PlayAnimation ("pass_equipment_side_left", false);
				animNurse.PlayAnimation ("take_item_side_right", false);

				assistantNurse.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_INSTRUMENTS", GLib.SoundEventCategory.SFX, 1f, 0, true);
				SwitchState (STATE_GIVING_ELEC_PEN);
			}
		}

		/// <summary>
		/// Waits for the surgery nurse's take animation to end while the assistant stands still,
		/// then sends the assistant to the suction machine with a reservation and clears ACTION_1.
		/// </summary>
		private void UpdateStateGivingElecPen()
		{
			Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
			AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);

			if (!assistantNurse.GetComponent<WalkComponent> ().IsBusy () && animNurse.IsIdle ()) {
				animNurse.PlayAnimation ("stand_idle_surgery", true);
				SpeakCharacter (surgeryNurse, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2f);
				TileObject suctionMachine = GetEquipment ((int)SUCTION_MACHINE);
				assistantNurse.GetComponent<WalkComponent> ().SetDestination (suctionMachine.GetDefaultUsePosition (), suctionMachine.GetFloorIndex (), MovementType.WALKING);
				UseComponent theUsable = assistantNurse.GetComponent<UseComponent> ();
				theUsable.ReserveObject (suctionMachine);
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0f);
				SwitchState (STATE_GOING_FOR_SUCTION_PEN);
			}
		}

		/// <summary>
		/// Starts the assistant's single use at the suction machine on arrival.
		/// </summary>
		private void UpdateStateGoingForSuctionPen()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<WalkComponent> ().IsBusy ())
			{
				AnesteziologistMachineCheck (ANESTHETIC_MACHINE);
				UseComponent theUsable = assistantNurse.GetComponent<UseComponent> ();
				theUsable.Activate (UseComponentMode.SINGLE_USE);
				SwitchState (STATE_USING_SUCTION_PEN_MACHINE);
			}
		}

		/// <summary>
		/// Unlike the electro machine, the suction machine's frame is set only after the use has
		/// ended, right before the assistant walks back to the bed.
		/// </summary>
		private void UpdateStateUsingSuctionPenMachine()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			UseComponent theUsable = assistantNurse.GetComponent<UseComponent> ();
			if (!theUsable.IsBusy ())
			{
				TileObject suctionMachine = GetEquipment ((int)SUCTION_MACHINE);
				suctionMachine.GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
				assistantNurse.GetComponent<WalkComponent> ().SetDestination (AsssignPosition (m_stateData.GetProcedure ().BedPositionsStaff.AssistantNursePosition),
					GetEquipment (0).GetFloorIndex (),
					MovementType.WALKING);
				SwitchState (STATE_GOING_WITH_SUCTION_PEN);
			}
		}

		/// <summary>
		/// Mirrors UpdateStateGoingWithElecPen for the suction pen: face the bed, pass, take, play
		/// the instrument sound.
		/// </summary>
		private void UpdateStateGoingWithSuctionPen()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<WalkComponent>().IsBusy()) {
				AnimModelComponent animAssistant = assistantNurse.GetComponent<AnimModelComponent> ();
				animAssistant.SetDirection (AsssignOrientation (m_stateData.GetProcedure ().BedPositionsStaff.AssistantNursePosition));

				Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
				AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

				animAssistant.PlayAnimation ("pass_equipment_side_left", false);
				animNurse.PlayAnimation ("take_item_side_right", false);

				assistantNurse.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_INSTRUMENTS", GLib.SoundEventCategory.SFX, 1f, 0, true);
				SwitchState (STATE_GIVING_SUCTION_PEN);
			}
		}

		/// <summary>
		/// When both hand-over animations are idle the staff go to their idle loops and the cutting
		/// loop begins at STATE_USING_SCALPEL.
		/// </summary>
		private void UpdateStateGivingSuctionPen()
		{
			Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
			AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			AnimModelComponent animAssistantNurse = assistantNurse.GetComponent<AnimModelComponent> ();
			if (animAssistantNurse.IsIdle () && animNurse.IsIdle ()) {
				AnesteziologistPatientCheck (ANESTHETIC_MACHINE);
				animAssistantNurse.PlayAnimation ("stand_idle", true);
				animNurse.PlayAnimation ("stand_idle_surgery", true);
				SwitchState (STATE_USING_SCALPEL);
			}
		}

		/// <summary>
		/// Lasts a single tick: it speaks, queues the surgeon's chest animation with a looping idle
		/// and moves straight on, so each cutting round restarts here from UpdateStateUsingPen.
		/// </summary>
		private void UpdateStateUsingScalpel()
		{
			Entity doctor = GetDoctor ((int)SURGEON);
			AnimModelComponent animDoctor = doctor.GetComponent<AnimModelComponent> ();

			SpeakCharacter (doctor, null, "BUBBLE_SCALPEL_USE", 2f);
			animDoctor.QueueAnimation ("surgery_chest_in", false, true);
			animDoctor.QueueAnimation ("surgery_chest_idle", true, false);

			// here a timer for action (the worker does stuff), go for the next state with the timer
			doctor.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_FOLEY", GLib.SoundEventCategory.SFX, 1f, 0, true);
			SwitchState (STATE_CUTTING_PATIENT);
		}

		/// <summary>
		/// After the surgeon's action time the surgeon finishes the chest animation and the surgery
		/// nurse starts assisting. The first pass opens the patient once, guarded by
		/// PARAM_PATIENT_OPEN. PARAM_CYCLES_SWITCH then picks the bubble and flips: 0 shows the
		/// electric pen and sets 1, 1 shows the suction pen and sets 0; both go to STATE_USING_PEN.
		/// </summary>
		private void UpdateStateCuttingPatient()
		{
			Entity doctor = GetDoctor ((int)SURGEON);
			AnimModelComponent animDoctor = doctor.GetComponent<AnimModelComponent> ();
			// after the action is finished switch back to idle and use the pen again / set up params / etc
			if (m_stateData.m_timeInState > GetParam (PARAM_SURGERY_MAIN_SURGEON_TIME)) {
				animDoctor.QueueAnimation ("surgery_chest_out", false, true);
				animDoctor.QueueAnimation ("stand_idle_surgery", true, false);

				if (GetParam (PARAM_PATIENT_OPEN) < 1f) // cut into the patient 
				{
					SetParam (PARAM_PATIENT_OPEN, 1f);
					MakeHoleInPatient ();
					MakeRandomMess ();
				}
					

				Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
				AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();
				animNurse.QueueAnimation ("surgery_assistant_chest_in", false, true);
				animNurse.QueueAnimation ("surgery_assistant_chest_idle", true, false);
				surgeryNurse.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_FOLEY", GLib.SoundEventCategory.SFX, 1f, 0, true);
				// alter between two things
				// 1) using the elec pen
				if (GetParam (PARAM_CYCLES_SWITCH) < 1f) {
					// With PARAM_CYCLES at 2, rounds one, two and three see switch values 0, 1 and
					// 0, so the bubbles show electric, suction, electric and the switch ends at 1
					// before UpdateStateUsingPen clears it.
					AnesteziologistMachineCheck (ANESTHETIC_MACHINE);
					SetParam (PARAM_CYCLES_SWITCH, 1f);
					SpeakCharacter (surgeryNurse, null, "BUBBLE_ELEC_PEN_USE", 2f);
					SwitchState (STATE_USING_PEN);
				}
				// or using the suction pen
				else {
					AnesteziologistPatientCheck (ANESTHETIC_MACHINE);
					SetParam (PARAM_CYCLES_SWITCH, 0f);
					SpeakCharacter (surgeryNurse, null, "BUBBLE_SUCCION_PEN_USE", 2f);
					SwitchState (STATE_USING_PEN);
				}

			}
		}

		/// <summary>
		/// After the nurse's action time, a positive PARAM_CYCLES is decremented and sends the loop
		/// back to STATE_USING_SCALPEL; at 0 the switch is cleared and ReplacementSurgeryCheck
		/// starts the tool phase. In that branch no closing animation is queued for the nurse, so
		/// her assisting loop carries on into the tool phase.
		/// </summary>
		private void UpdateStateUsingPen()
		{
			// after the action is finished switch back to idle and cut options in the patient' body
			if (m_stateData.m_timeInState > GetParam (PARAM_SURGERY_SURGERY_NURSE_TIME)) {
				Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
				AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

				if (GetParam (PARAM_CYCLES) > 0) {
					// close up animation
					animNurse.QueueAnimation ("surgery_assistant_chest_out", false, true);
					animNurse.QueueAnimation ("stand_idle_surgery", true, false);
					SetParam (PARAM_CYCLES, GetParam (PARAM_CYCLES) - 1);
					SwitchState (STATE_USING_SCALPEL);
				} // else proceed to the final scene where they replace broken parts
				else {
					// call a doctor to do the final surgery related things (if we need it)
					SetParam (PARAM_CYCLES_SWITCH, 0f);
					ReplacementSurgeryCheck ();
				}



			}
		}

		/// <summary>
		/// Plays a hand-over between the surgery nurse and the surgeon, chooses the request bubble
		/// and makes the state change for its three callers. For a replacement surgery with the
		/// switch still 0, CheckPleaseBubble picks the tool by PARAM_ITEM_ROUNDS; otherwise the
		/// surgeon asks for the drill.
		/// </summary>
		private void ReplacementSurgeryCheck()
		{
			Entity doctor = GetDoctor ((int)SURGEON);
			AnimModelComponent animDoctor = doctor.GetComponent<AnimModelComponent> ();

			Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
			AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

			animNurse.PlayAnimation ("pass_item_side_right", false);
			animDoctor.PlayAnimation ("take_item_side_left", false);
			surgeryNurse.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_INSTRUMENTS", GLib.SoundEventCategory.SFX, 1f, 0, true);

			if (m_stateData.GetProcedure ().ReplacementSurgery && GetParam (PARAM_CYCLES_SWITCH) < 1f) {
				CheckPleaseBubble ();
			} else {
				SpeakCharacter (doctor, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_DRILL_PLEASE", 2f);

			}
			SwitchState (STATE_GIVING_HACKSAW_DRILL_PROSTHESIS);
		}

		/// <summary>
		/// When both hand-over animations are idle the matching use bubble is shown, with
		/// CheckUseBubble advancing PARAM_ITEM_ROUNDS for replacement surgery, and the surgeon
		/// starts the chest animation with a looping idle.
		/// </summary>
		private void UpdateStateGivingHacksawDrillProsthesis()
		{
			Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
			AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

			Entity doctor = GetDoctor ((int)SURGEON);
			AnimModelComponent animDoctor = doctor.GetComponent<AnimModelComponent> ();

			if (animDoctor.IsIdle () && animNurse.IsIdle ()) {
				if (m_stateData.GetProcedure ().ReplacementSurgery && GetParam (PARAM_CYCLES_SWITCH) < 1f) {
					CheckUseBubble ();
				} else {
					SpeakCharacter (doctor, null, "BUBBLE_DRILL_USE", 2f);
				}

				animNurse.PlayAnimation ("stand_idle_surgery", true);
				animDoctor.QueueAnimation ("surgery_chest_in", false, true);
				animDoctor.QueueAnimation ("surgery_chest_idle", true, false);
				doctor.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_FOLEY", GLib.SoundEventCategory.SFX, 1f, 0, true);
				AnesteziologistMachineCheck (ANESTHETIC_MACHINE);
				SwitchState (STATE_USING_HACKSAW_DRILL_PROSTHESIS);
			}
		}

		/// <summary>
		/// After the surgeon's action time a mess is added, then the round count decides the next
		/// step. Replacement trace: round 1 (hacksaw) goes to the electric pen because the count is
		/// not above 1; the pen state sends it back for round 2 (drill), which returns directly to
		/// ReplacementSurgeryCheck, as does round 3 (prosthesis) after setting the switch to 1.
		/// With the switch at 1 the next request is the drill, after which this state and
		/// UpdateStateUsingElecPenAgain lead to closing up.
		/// </summary>
		private void UpdateStateUsingHacksawDrillProsthesis()
		{
			// after the action is finished switch back to idle and use the pen again / set up params / etc
			if (m_stateData.m_timeInState > GetParam (PARAM_SURGERY_MAIN_SURGEON_TIME)) {
				Entity doctor = GetDoctor ((int)SURGEON);
				AnimModelComponent animDoctor = doctor.GetComponent<AnimModelComponent> ();
				animDoctor.QueueAnimation ("surgery_chest_out", false, true);
				animDoctor.PlayAnimation ("stand_idle_surgery", true);
				MakeRandomMess ();

				// after we made the first HolE we proceed to other replacement procedures

				if (m_stateData.GetProcedure ().ReplacementSurgery && GetParam (PARAM_ITEM_ROUNDS) > 1f && 
					GetParam (PARAM_CYCLES_SWITCH) < 1f) {
					if (GetParam (PARAM_ITEM_ROUNDS) >= 3f) {
						SetParam (PARAM_CYCLES_SWITCH, 1f);
					}
					ReplacementSurgeryCheck ();
				} else {


					// Without a further tool round the surgery nurse shows the electric pen bubble
					// and starts assisting again.
					Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
					AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

					SpeakCharacter (surgeryNurse, null, "BUBBLE_ELEC_PEN_USE", 2f);
					animNurse.QueueAnimation ("surgery_assistant_chest_in", false, true);
					animNurse.QueueAnimation ("surgery_assistant_chest_idle", true, false);
					surgeryNurse.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_FOLEY", GLib.SoundEventCategory.SFX, 1f, 0, true);
					SwitchState (STATE_USING_ELEC_PEN_AGAIN);


				}
			}
		}

		/// <summary>
		/// After the nurse's action time, adds a mess and either returns to ReplacementSurgeryCheck
		/// while replacement rounds remain (switch 0) or finishes the nurse's chest animation and
		/// starts closing up. Without replacement surgery every visit goes to closing.
		/// </summary>
		private void UpdateStateUsingElecPenAgain()
		{
			if (m_stateData.m_timeInState > GetParam (PARAM_SURGERY_SURGERY_NURSE_TIME)) {
				AnesteziologistPatientCheck (ANESTHETIC_MACHINE);
				MakeRandomMess ();
				Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
				AnimModelComponent animNurse = surgeryNurse.GetComponent<AnimModelComponent> ();

				if (m_stateData.GetProcedure ().ReplacementSurgery && GetParam (PARAM_CYCLES_SWITCH) < 1f) {
					ReplacementSurgeryCheck ();
				} else {
					animNurse.QueueAnimation ("surgery_assistant_chest_out", false, true);
					animNurse.QueueAnimation ("stand_idle_surgery", true, false);
					PrepareToCloseUpPatient ();
				}

			}
		}

		/// <summary>
		/// Queues the surgeon's closing animation with a looping idle and sends the surgery nurse
		/// back to the instrument table with a reservation; UpdateStateClosingUpPatient starts her
		/// use on arrival through CheckSurgeryNurseInstruments.
		/// </summary>
		private void PrepareToCloseUpPatient()
		{
			Entity doctor = GetDoctor ((int)SURGEON);
			SpeakCharacter (doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2f);
			AnimModelComponent animDoctor = doctor.GetComponent<AnimModelComponent> ();
			animDoctor.QueueAnimation ("surgery_chest_in", false, true);
			animDoctor.QueueAnimation ("surgery_chest_idle", true, false);
			doctor.GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_SURGERY_FOLEY", GLib.SoundEventCategory.SFX, 1f, 0, true);
			Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
			TileObject surgeryInstruments = GetEquipment ((int)SURGERY_INSTRUMENTS);
			surgeryNurse.GetComponent<WalkComponent> ().SetDestination (surgeryInstruments.GetDefaultUsePosition (), surgeryInstruments.GetFloorIndex (), MovementType.WALKING);
			surgeryNurse.GetComponent<UseComponent> ().ReserveObject (surgeryInstruments);

			SwitchState (STATE_CLOSING_UP_PATIENT);
		}

		/// <summary>
		/// Ends closing only when the surgeon's action time has passed and the surgery nurse is
		/// using something, so a slow walk to the table delays the state. The patient gets the
		/// closed look, then the table is reset to frame 0 either by interrupting the nurse's use
		/// of it or, if her use is of something else, by clearing the table's User directly with a
		/// warning.
		/// </summary>
		private void UpdateStateClosingUpPatient()
		{
			CheckSurgeryNurseInstruments ();
			Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
			if (m_stateData.m_timeInState > GetParam (PARAM_SURGERY_MAIN_SURGEON_TIME) && surgeryNurse.GetComponent<UseComponent> ().IsUsing ()) {
				AnesteziologistMachineCheck (ANESTHETIC_MACHINE);
				Entity doctor = GetDoctor ((int)SURGEON);
				SpeakCharacter (doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2f);
				CloseUpPatient ();

				TileObject surgeryInstruments = GetEquipment ((int)SURGERY_INSTRUMENTS);
				if (surgeryNurse.GetComponent<UseComponent> ().IsUsing (surgeryInstruments)) {
					surgeryNurse.GetComponent<UseComponent> ().Interrupt ();
					surgeryInstruments.GetComponent<AnimatedObjectComponent> ().ForceFrame (0);
					AnimModelComponent anim = surgeryNurse.GetComponent<AnimModelComponent> ();
					anim.PlayAnimation ("stand_look_idle", true);
				} else {
					surgeryInstruments.GetComponent<AnimatedObjectComponent> ().ForceFrame (0);
					surgeryNurse.LogWarning ("Surgery nurse left unreserved surgery instruments - unreserving!");
					surgeryInstruments.User = null;
				}

				SwitchState (STATE_START_END_SEQUENCE);
			}
		}

		/// <summary>
		/// After more than 2 in this state, turns the operating lights off and sends the surgeon to
		/// scrubs shelf one, the surgery nurse to shelf two and the assistant nurse to the suction
		/// machine, all with reservations. ACTION_1 is cleared so CheckAsistantNurseWalk gives the
		/// assistant an idle pose once she arrives.
		/// </summary>
		private void UpdateStateStartEndSequence()
		{
			// here the procedure has practically ended
			if (m_stateData.m_timeInState > 2f) {
				Entity doctor = GetDoctor ((int)SURGEON);
				Entity surgeryNurse = GetNurse ((int)SURGERY_NURSE);
				Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
				// switch the lights off

				List<TileObject> operationRoomLights = MapScriptInterface.Instance.FindAllObjectWithTags (MapScriptInterface.Instance.GetRoomAt (m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<WalkComponent> ()) ,new string[]{"operating_room_lights"},AccessRights.PATIENT_PROCEDURE);
				foreach (TileObject obj in operationRoomLights) {
					obj.SetLightEnabled (false);

				}
				TileObject doctorShelf1 = GetEquipment ((int)SCRUBS_SHELF_ONE);
				TileObject nurseShelf2 = GetEquipment ((int)SCRUBS_SHELF_TWO);
				TileObject suctionMachine = GetEquipment ((int)SUCTION_MACHINE);

				doctor.GetComponent<WalkComponent> ().SetDestination (doctorShelf1.GetDefaultUsePosition (), doctorShelf1.GetFloorIndex (), MovementType.WALKING);
				doctor.GetComponent<UseComponent> ().ReserveObject (doctorShelf1);

				surgeryNurse.GetComponent<WalkComponent> ().SetDestination (nurseShelf2.GetDefaultUsePosition (), nurseShelf2.GetFloorIndex (), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent> ().ReserveObject (nurseShelf2);

				assistantNurse.GetComponent<WalkComponent> ().SetDestination (suctionMachine.GetDefaultUsePosition (), suctionMachine.GetFloorIndex (), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent> ().ReserveObject (suctionMachine);
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0f);
				SwitchState (STATE_PART_STAFF_GOING_TO_UNDRESS);
			}
		}

		/// <summary>
		/// The surgeon and surgery nurse start their shelf uses on arrival; the assistant nurse is
		/// only checked for arrival here and starts her suction machine use in the next state.
		/// </summary>
		private void UpdateStatePartStaffGoingToUndress()
		{
			Entity doctor = GetDoctor ((int)SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent> ();
			UseComponent usable1 = doctor.GetComponent<UseComponent> ();

			Entity nurse = GetNurse ((int)SURGERY_NURSE);
			WalkComponent walk2 = nurse.GetComponent<WalkComponent> ();
			UseComponent usable2 = nurse.GetComponent<UseComponent> ();
			CheckAsistantNurseWalk ();
			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing ()) {
				usable2.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk1.IsBusy () && !walk2.IsBusy ()) {
				SwitchState (STATE_PART_STAFF_UNDRESSING_UP);
			}
		}

		/// <summary>
		/// Needs both more than 3 in this state and the assistant nurse standing still. Then the
		/// surgeon and surgery nurse stop their shelf uses, return to default clothes and head to
		/// the two sinks, held in locals named as cabinets, while the assistant starts her suction
		/// machine use until interrupted.
		/// </summary>
		private void UpdateStatePartStaffUndressingUp()
		{
			CheckAsistantNurseWalk ();
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (m_stateData.m_timeInState > 3f) {
				if (!assistantNurse.GetComponent<WalkComponent> ().IsBusy ()) {
					Entity doctor = GetDoctor ((int)SURGEON);
					doctor.GetComponent<UseComponent> ().Interrupt ();
					Entity nurse = GetNurse ((int)SURGERY_NURSE);
					nurse.GetComponent<UseComponent> ().Interrupt ();

					doctor.GetComponent<AnimModelComponent> ().RevertToDefaultClothes (false);
					nurse.GetComponent<AnimModelComponent> ().RevertToDefaultClothes (false);

					TileObject mainDoctorCabinet = GetEquipment ((int)SINK_ONE);
					TileObject mainNurseCabinet = GetEquipment ((int)SINK_TWO);

					doctor.GetComponent<WalkComponent> ().SetDestination (
						mainDoctorCabinet.GetDefaultUsePosition (),
						mainDoctorCabinet.GetFloorIndex (),
						MovementType.WALKING);


					doctor.GetComponent<UseComponent> ().ReserveObject (mainDoctorCabinet);

					nurse.GetComponent<WalkComponent> ().SetDestination (
						mainNurseCabinet.GetDefaultUsePosition (),
						mainNurseCabinet.GetFloorIndex (),
						MovementType.WALKING);

					nurse.GetComponent<UseComponent> ().ReserveObject (mainNurseCabinet);

					assistantNurse.GetComponent<UseComponent> ().Activate (UseComponentMode.UNTIL_INTERRUPTED);
					SwitchState (STATE_PART_STAFF_GOING_TO_WASH);
				}
			}
		}

		/// <summary>
		/// The two sink uses start on arrival. When both have arrived the assistant stops her
		/// suction use, the suction machine goes back to frame 0 and she walks to the electro
		/// machine with a reservation; ACTION_1 is cleared again for her arrival check.
		/// </summary>
		private void UpdateStatePartStaffGoingToWash()
		{
			Entity doctor = GetDoctor ((int)SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent> ();
			UseComponent usable1 = doctor.GetComponent<UseComponent> ();

			Entity nurse = GetNurse ((int)SURGERY_NURSE);
			WalkComponent walk2 = nurse.GetComponent<WalkComponent> ();
			UseComponent usable2 = nurse.GetComponent<UseComponent> ();

			// if they arrived at bathroom sinks wash hands
			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing ()) {
				usable2.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk1.IsBusy () && !walk2.IsBusy ()) {
				AnesteziologistMachineCheck (ANESTHETIC_MACHINE);
				Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
				UseComponent assistantNurseSuction = assistantNurse.GetComponent<UseComponent> ();
				assistantNurseSuction.Interrupt ();
				TileObject suctionMachine = GetEquipment ((int)SUCTION_MACHINE);
				suctionMachine.GetComponent<AnimatedObjectComponent> ().ForceFrame (0);

				TileObject elecMachine = GetEquipment ((int)ELECTRO_MACHINE);
				assistantNurse.GetComponent<WalkComponent> ().SetDestination (
					elecMachine.GetDefaultUsePosition (),
					elecMachine.GetFloorIndex (),
					MovementType.WALKING);

				assistantNurse.GetComponent<UseComponent> ().ReserveObject (elecMachine);
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0f);
				SwitchState (STATE_PART_STAFF_WASHING);
			}
		}

		/// <summary>
		/// After more than 3 and the assistant's arrival, ends the uses of the surgeon,
		/// anesthesiologist and surgery nurse and starts the assistant's single use at the electro
		/// machine. The surgeon and surgery nurse then get their skill points and finished messages
		/// and leave the scene.
		/// </summary>
		private void UpdateStatePartStaffWashing()
		{
			CheckAsistantNurseWalk ();
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (m_stateData.m_timeInState > 3f) {
				if (!assistantNurse.GetComponent<WalkComponent> ().IsBusy ()) {
					Entity doctor = GetDoctor ((int)SURGEON);
					doctor.GetComponent<UseComponent> ().Interrupt ();

					Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
					doctor2.GetComponent<UseComponent> ().Interrupt ();

					Entity nurse = GetNurse ((int)SURGERY_NURSE);
					nurse.GetComponent<UseComponent> ().Interrupt ();
					assistantNurse.GetComponent<UseComponent> ().Activate (UseComponentMode.SINGLE_USE);

					// Skill points come from the TWEAKABLE_SURGERY_SKILL_POINTS database entry,
					// read on each award; the surgeon's skill is the one named by the first
					// required doctor qualification, the same one read in Activate.
					doctor.GetComponent<EmployeeComponent> ().AddSkillPoints (m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(), Database.Instance.GetEntry<GameDBTweakableInt> ("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
					nurse.GetComponent<EmployeeComponent> ().AddSkillPoints ("SKILL_NURSE_SPEC_MEDICAL_SURGERY", Database.Instance.GetEntry<GameDBTweakableInt> ("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);

					SendMessage (doctor, new Message (Messages.DOCTOR_FINISHED_PROCEDURE));
					// After these two slots are cleared, later states call GetDoctor only with
					// ANESTHESIOLOGIST and GetNurse only with ASSISTANT_NURSE, both index 1.
					m_stateData.m_procedureScene.m_doctors [0] = null; // unset this surgeon
					SendMessage (nurse, new Message (Messages.NURSE_FINISHED_PROCEDURE));
					m_stateData.m_procedureScene.m_nurses[0] = null; // unset this nurse for next levels
					SwitchState (STATE_WAKE_UP_PATIENT);
				}
			}
		}

		/// <summary>
		/// Waits until the assistant's electro machine use is over, resets the machine to frame 0
		/// and sends her back to her bed position; the anesthesiologist announces the wake-up and
		/// the patient's pose drops the respirator.
		/// </summary>
		private void UpdateStateWakeUpPatient()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<UseComponent> ().IsBusy ()) {
				TileObject elecMachine = GetEquipment ((int)ELECTRO_MACHINE);
				elecMachine.GetComponent<AnimatedObjectComponent> ().ForceFrame (0);
				assistantNurse.GetComponent<WalkComponent> ().SetDestination (AsssignPosition (m_stateData.GetProcedure ().BedPositionsStaff.AssistantNursePosition),
					GetEquipment (0).GetFloorIndex (),
					MovementType.WALKING);
				Entity doctor = GetDoctor ((int)ANESTHESIOLOGIST);
				SpeakCharacter (doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2f);

				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
				AnesteziologistPatientCheck (ANESTHETIC_MACHINE);
				SwitchState (STATE_GOING_TO_UNCOVER_PATIENT);
			}
		}

		/// <summary>
		/// On arrival the assistant faces the bed, the patient gives a thumbs up and the assistant
		/// queues the same cover_patient animation used when covering; UpdateStateUncoverPatient
		/// applies the uncovered look when it ends.
		/// </summary>
		private void UpdateStateGoingToUncoverPatient()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<WalkComponent> ().IsBusy ()) {
				assistantNurse.GetComponent<AnimModelComponent> ().SetDirection(AsssignOrientation(m_stateData.GetProcedure ().BedPositionsStaff.AssistantNursePosition));
				// bubble thumb up
				SpeakCharacter (m_stateData.m_procedureScene.m_patient.GetEntity (), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2f);
				m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<GLib.SoundSourceComponent> ().PlaySoundEvent ("SFX_ENV_FOLEY_GETONBED", GLib.SoundEventCategory.SFX, 1f, 3f, true);
				AnimModelComponent anim = assistantNurse.GetComponent<AnimModelComponent> ();
				anim.QueueAnimation ("cover_patient",false,true);
				SwitchState (STATE_UNCOVER_PATIENT);
				
			}
		}

		/// <summary>
		/// When the assistant's animation is idle she gets a looping idle and UnCoverPatient resets
		/// equipment 0 and 1 to frame 0.
		/// </summary>
		private void UpdateStateUncoverPatient()
		{
			Entity assistantNurse = GetNurse ((int)ASSISTANT_NURSE);
			if (assistantNurse.GetComponent<AnimModelComponent> ().IsIdle ()) {
				assistantNurse.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_look_idle", true);

				AnesteziologistMachineCheck (ANESTHETIC_MACHINE);
				// surgical action to bring patient to senses and uncovering him
				UnCoverPatient ();
				SwitchState (STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);
			}
		}

		/// <summary>
		/// Waits for the anesthesiologist's animation to be idle, turns the anesthetic machine to
		/// frame 0, then sends him to scrubs shelf one and the assistant nurse to shelf two. The
		/// local surgeryNurse holds the assistant nurse here.
		/// </summary>
		private void UpdateStateTurnOffAnesteziologyMachine()
		{
			Entity doctor2 = GetDoctor ((int)ANESTHESIOLOGIST);
			if (doctor2.GetComponent<AnimModelComponent> ().IsIdle ()) {


				TileObject anestheticMachine = GetEquipment ((int)ANESTHETIC_MACHINE);
				anestheticMachine.GetComponent<AnimatedObjectComponent> ().ForceFrame (0);

				Entity surgeryNurse = GetNurse ((int)ASSISTANT_NURSE);
				TileObject doctorShelf1 = GetEquipment ((int)SCRUBS_SHELF_ONE);
				TileObject nurseShelf2 = GetEquipment ((int)SCRUBS_SHELF_TWO);

				doctor2.GetComponent<WalkComponent> ().SetDestination (doctorShelf1.GetDefaultUsePosition (), doctorShelf1.GetFloorIndex (), MovementType.WALKING);
				doctor2.GetComponent<UseComponent> ().ReserveObject (doctorShelf1);

				surgeryNurse.GetComponent<WalkComponent> ().SetDestination (nurseShelf2.GetDefaultUsePosition (), nurseShelf2.GetFloorIndex (), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent> ().ReserveObject (nurseShelf2);
				SwitchState (STATE_REST_STAFF_GOING_TO_UNDRESS);
			}
		}

		/// <summary>
		/// Mirror of the part-staff undress walk for the anesthesiologist and assistant nurse: uses
		/// start on arrival, and the state ends when both have stopped walking.
		/// </summary>
		private void UpdateStateRestStaffGoingToUndress()
		{
			Entity doctor = GetDoctor ((int)ANESTHESIOLOGIST);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent> ();
			UseComponent usable1 = doctor.GetComponent<UseComponent> ();

			Entity nurse = GetNurse ((int)ASSISTANT_NURSE);
			WalkComponent walk2 = nurse.GetComponent<WalkComponent> ();
			UseComponent usable2 = nurse.GetComponent<UseComponent> ();
			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing ()) {
				usable2.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk1.IsBusy () && !walk2.IsBusy ()) {
				SwitchState (STATE_REST_STAFF_UNDRESSING_UP);
			}
		}

		/// <summary>
		/// After more than 3, ends both shelf uses, restores default clothes and sends the two to
		/// sinks one and two with reservations; unlike the part-staff version it waits on no third
		/// person.
		/// </summary>
		private void UpdateStateRestStaffUndressingUp()
		{
			if (m_stateData.m_timeInState > 3f) {
				Entity doctor = GetDoctor ((int)ANESTHESIOLOGIST);
				doctor.GetComponent<UseComponent> ().Interrupt ();
				Entity nurse = GetNurse ((int)ASSISTANT_NURSE);
				nurse.GetComponent<UseComponent> ().Interrupt ();

				doctor.GetComponent<AnimModelComponent> ().RevertToDefaultClothes (false);
				nurse.GetComponent<AnimModelComponent> ().RevertToDefaultClothes (false);

				TileObject mainDoctorCabinet = GetEquipment ((int)SINK_ONE);
				TileObject mainNurseCabinet = GetEquipment ((int)SINK_TWO);

				doctor.GetComponent<WalkComponent> ().SetDestination (
					mainDoctorCabinet.GetDefaultUsePosition (),
					mainDoctorCabinet.GetFloorIndex (),
					MovementType.WALKING);


				doctor.GetComponent<UseComponent> ().ReserveObject (mainDoctorCabinet);

				nurse.GetComponent<WalkComponent> ().SetDestination (
					mainNurseCabinet.GetDefaultUsePosition (),
					mainNurseCabinet.GetFloorIndex (),
					MovementType.WALKING);

				nurse.GetComponent<UseComponent> ().ReserveObject (mainNurseCabinet);

				SwitchState (STATE_REST_STAFF_GOING_TO_WASH);

			}
		}

		private void UpdateStateRestStaffGoingToWash()
		{
			Entity doctor = GetDoctor ((int)ANESTHESIOLOGIST);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent> ();
			UseComponent usable1 = doctor.GetComponent<UseComponent> ();

			Entity nurse = GetNurse ((int)ASSISTANT_NURSE);
			WalkComponent walk2 = nurse.GetComponent<WalkComponent> ();
			UseComponent usable2 = nurse.GetComponent<UseComponent> ();

			// if they arrived at bathroom sinks wash hands
			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk2.IsBusy () && !usable2.IsUsing ()) {
				usable2.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!walk1.IsBusy () && !walk2.IsBusy ()) {
				SwitchState (STATE_REST_STAFF_WASHING);
			}
		}

		/// <summary>
		/// After more than 3 at the sinks, the anesthesiologist gets his skill points and finished
		/// message and leaves the scene, and the assistant nurse stops washing and walks to the
		/// main surgeon's bed position.
		/// </summary>
		private void UpdateStateRestStaffWashing()
		{
			// action is wash hand


			if (m_stateData.m_timeInState > 3f) {
				Entity doctor = GetDoctor ((int)ANESTHESIOLOGIST);
				doctor.GetComponent<UseComponent> ().Interrupt ();

				doctor.GetComponent<EmployeeComponent> ().AddSkillPoints ("SKILL_DOC_SPEC_ANESTHESIOLOGY", Database.Instance.GetEntry<GameDBTweakableInt> ("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
				SendMessage (doctor, new Message (Messages.DOCTOR_FINISHED_PROCEDURE));
				m_stateData.m_procedureScene.m_doctors [1] = null; // unset this surgeon

				Entity nurse = GetNurse ((int)ASSISTANT_NURSE);
				nurse.GetComponent<UseComponent> ().Interrupt ();
				nurse.GetComponent<WalkComponent> ().SetDestination (AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),
					GetEquipment (0).GetFloorIndex (),
					MovementType.WALKING);
				SwitchState (STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
			}
		}

		/// <summary>
		/// Once she arrives the assistant nurse faces the surgeon's bed direction with a looping
		/// idle, and the procedure moves to its final state.
		/// </summary>
		private void UpdateStateAssistanNurseGoingToWait()
		{
			Entity nurse = GetNurse ((int)ASSISTANT_NURSE);
			if (!nurse.GetComponent<WalkComponent> ().IsBusy()) {
				nurse.GetComponent<AnimModelComponent> ().SetDirection(AsssignOrientation(m_stateData.GetProcedure ().BedPositionsStaff.MainSurgeonPosition));
				nurse.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_look_idle", true);
				SwitchState (STATE_PROCEDURE_FINISHED);
			}
		}



		/// <summary>
		/// Runs once, as it switches straight to STATE_IDLE: the assistant nurse gets patient care
		/// skill points and the message to wait with the patient, the patient records her as its
		/// watching nurse, and the room reservation set in Activate is released.
		/// </summary>
		private void UpdateStateProcedureFinished()
		{
			// finishing touches for one the experienced assistant nurse
			Entity nurse = GetNurse ((int)ASSISTANT_NURSE);
			nurse.GetComponent<EmployeeComponent> ().AddSkillPoints ("SKILL_NURSE_QUALIF_PATIENT_CARE", Database.Instance.GetEntry<GameDBTweakableInt> ("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
			SendMessage (nurse, new Message (Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
			m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<BehaviorPatient> ().m_state.m_watchingNurse = nurse;



			// free the room and other stuff..
			if (m_stateData.m_procedureScene.m_room.GetEntity () != null) {
				m_stateData.m_procedureScene.m_room.GetEntity ().m_roomPersistentData.m_reservedByCharacter = null;
			} // else they somehow have no room...
			SwitchState (STATE_IDLE);
		}



		// utility methods
		private void CoverPatient()
		{
			// Sets equipment 0 and 1 to frame 1 and lays the patient in the plain head pose;
			// CloseUpPatient uses the same frames but the respirator pose.
			TileObject machine0 = GetEquipment (0);
			TileObject machine1 = GetEquipment (1);
			machine0.GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
			machine1.GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
			m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<AnimModelComponent> ().PlayLyingAnimation ("lie_op_table_head", true);
		}

		private void UnCoverPatient()
		{
			// Resets equipment 0 and 1 to frame 0 and the patient to the idle lying pose, undoing
			// CoverPatient.
			TileObject machine0 = GetEquipment (0);
			TileObject machine1 = GetEquipment (1);
			machine0.GetComponent<AnimatedObjectComponent> ().ForceFrame (0);
			machine1.GetComponent<AnimatedObjectComponent> ().ForceFrame (0);
			m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<AnimModelComponent> ().PlayLyingAnimation ("lie_op_table_idle", true);
		}

		private void MakeHoleInPatient()
		{
			// Differs from CloseUpPatient only in setting equipment 1 to frame 3 instead of 1; it
			// runs once, on the first cutting round.
			TileObject machine0 = GetEquipment (0);
			TileObject machine1 = GetEquipment (1);
			machine0.GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
			machine1.GetComponent<AnimatedObjectComponent> ().ForceFrame (3);
			m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<AnimModelComponent> ().PlayLyingAnimation ("lie_op_table_head_respirator", true);
		}

		private void CloseUpPatient()
		{
			TileObject machine0 = GetEquipment (0);
			TileObject machine1 = GetEquipment (1);
			machine0.GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
			machine1.GetComponent<AnimatedObjectComponent> ().ForceFrame (1);
			m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<AnimModelComponent> ().PlayLyingAnimation ("lie_op_table_head_respirator", true);
		}

		/// <summary>
		/// Gives each nurse a looping stand animation when she is neither walking nor busy with a
		/// use and her animation has ended. It is called every tick in the nurse states, and the
		/// IsIdle test keeps a playing animation from being replaced.
		/// </summary>
		private void NursesIdleStateCheck ()
		{
			Entity nurse = GetNurse ((int)SURGERY_NURSE);
			WalkComponent walk = nurse.GetComponent<WalkComponent> ();
			UseComponent usable = nurse.GetComponent<UseComponent> ();
			AnimModelComponent anim = nurse.GetComponent<AnimModelComponent> ();

			Entity nurse2 = GetNurse ((int)ASSISTANT_NURSE);
			UseComponent usable2 = nurse2.GetComponent<UseComponent> ();
			AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent> ();
			WalkComponent walk2 = nurse2.GetComponent<WalkComponent> ();

			if (!walk.IsBusy () && !usable.IsBusy () && anim.IsIdle ()) {
				anim.PlayAnimation ("stand_idle", true);
			}

			if (!walk2.IsBusy () && !usable2.IsBusy () && anim2.IsIdle ()) {
				anim2.PlayAnimation ("stand_idle", true);
			}
		}

		private void CheckAsistantNursePreparingPatient()
		{
			// checks if the assistance nursepreparining patient
			Entity machine2 = GetNurse ((int)ASSISTANT_NURSE);
			WalkComponent walk3 = machine2.GetComponent<WalkComponent> ();
			AnimModelComponent anim = machine2.GetComponent<AnimModelComponent> ();
			if (!walk3.IsBusy () && GetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1f) {
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1f);
				anim.SetDirection (AsssignOrientation(m_stateData.GetProcedure ().BedPositionsStaff.AssistantNursePosition));
				anim.PlayAnimation ("stand_idle", true);
			}

			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent hosp = patient.GetComponent<HospitalizationComponent> ();
			if (!walk3.IsBusy () && hosp.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && GetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < 1f) {

				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 1f);
				SpeakCharacter (machine2, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2f);
			}


		}

		/// <summary>
		/// Gives the assistant nurse a looping stand once per arrival, latched by ACTION_1; each
		/// state that sends her somewhere new before this runs clears that param first so it can
		/// fire again.
		/// </summary>
		private void CheckAsistantNurseWalk()
		{
			Entity machine2 = GetNurse ((int)ASSISTANT_NURSE);
			WalkComponent walk3 = machine2.GetComponent<WalkComponent> ();
			AnimModelComponent anim = machine2.GetComponent<AnimModelComponent> ();
			if (!walk3.IsBusy () && GetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1f) {
				SetParam (PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1f);
				anim.PlayAnimation ("stand_idle", true);
			}

		}

		/// <summary>
		/// Starts the surgery nurse's use until interrupted once she has stopped walking and is not
		/// using; UpdateStateClosingUpPatient calls it every tick.
		/// </summary>
		private void CheckSurgeryNurseInstruments()
		{
			Entity machine1 = GetNurse ((int)SURGERY_NURSE);
			WalkComponent walk1 = machine1.GetComponent<WalkComponent> ();
			UseComponent usable1 = machine1.GetComponent<UseComponent> ();

			if (!walk1.IsBusy () && !usable1.IsUsing ()) {
				usable1.Activate (UseComponentMode.UNTIL_INTERRUPTED);
			}
		}

		/// <summary>
		/// Request bubble for the next replacement tool by PARAM_ITEM_ROUNDS: below 1 hacksaw,
		/// below 2 drill, below 3 prosthesis, and nothing at 3 or above. It only reads the count;
		/// CheckUseBubble advances it.
		/// </summary>
		private void CheckPleaseBubble()
		{
			Entity doc = GetDoctor ((int)SURGEON);
			if (GetParam (PARAM_ITEM_ROUNDS) < 1f) {
				SpeakCharacter (doc, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_HACKSAW_PLEASE", 2f);
			} else if (GetParam (PARAM_ITEM_ROUNDS) < 2f) {
				SpeakCharacter (doc, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_DRILL_PLEASE", 2f);
			} else if (GetParam (PARAM_ITEM_ROUNDS) < 3f) {
				SpeakCharacter (doc, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_PROSTHESIS_PLEASE", 2f);
			} 
		}

		/// <summary>
		/// Shows the use bubble for the current tool and raises PARAM_ITEM_ROUNDS to the next whole
		/// number, 0 to 1, 1 to 2, 2 to 3; at 3 or above it does nothing. Paired with
		/// CheckPleaseBubble, one request and one use make one tool round.
		/// </summary>
		private void CheckUseBubble()
		{
			Entity doc = GetDoctor ((int)SURGEON);
			if (GetParam (PARAM_ITEM_ROUNDS) < 1f) {
				SetParam (PARAM_ITEM_ROUNDS, 1f);
				SpeakCharacter (doc, null, "BUBBLE_HACKSAW_USE", 2f);
			} else if (GetParam (PARAM_ITEM_ROUNDS) < 2f) {
				SetParam (PARAM_ITEM_ROUNDS, 2f);
				SpeakCharacter (doc, null, "BUBBLE_DRILL_USE", 2f);
			} else if (GetParam (PARAM_ITEM_ROUNDS) < 3f) {
				SpeakCharacter (doc, null, "BUBBLE_PROSTHESIS_USE", 2f);
				SetParam (PARAM_ITEM_ROUNDS, 3f);
			} 
		}

		private void MakeRandomMess()
		{
			// UnityEngine.Random.Range with int arguments excludes the upper bound, so the cast
			// yields BedPositions values 1 through 8; blood is added at that position through the
			// patient's WalkComponent.
			BedPositions rndPosition = (BedPositions)UnityEngine.Random.Range (1, 9);
			this.m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<WalkComponent> ().AddBlood (AsssignPosition (rndPosition).ToVector2i(), true);
		}

		/// <summary>
		/// Reports idle only in STATE_IDLE, which Activate leaves and UpdateStateProcedureFinished
		/// returns to.
		/// </summary>
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
