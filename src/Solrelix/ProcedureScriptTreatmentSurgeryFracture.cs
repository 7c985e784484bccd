/*
 * Runs a fracture surgery as a state machine keyed by strings. ScriptUpdate adds the frame time to
 * m_stateData.m_timeInState and calls the one update method that matches m_stateData.m_state. Each
 * update method polls the walk, use and animation components of three doctors, two nurses and the
 * patient, gives the next orders once they are done, and calls SwitchState. Activate starts the
 * sequence: it takes over all five staff, stores skill levels and skill-scaled action times in the
 * numbered params, picks the number of incision rounds, reserves the room and sends the nurses to
 * wash. The numbered params are the only memory this class keeps between ticks, serving as
 * one-shot flags, round counters and time limits. Staff are released in two waves, the surgeon,
 * assistant surgeon and surgery nurse first and the anesthesiologist and assistant nurse last,
 * after which the script rests in STATE_IDLE, which ScriptUpdate has no branch for.
 */
using GLib;
using System.Collections.Generic;

using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Doctors are fetched by index with SURGEON 0, ANESTHESIOLOGIST 1 and ASSISTANT 2. So in most
	/// methods a variable named doctor0 is the surgeon, doctor2 the assistant surgeon and doctor1
	/// the anesthesiologist. UpdateStateDoctorsGoingToWashHands is the exception: there the names
	/// doctor1 and doctor2 are swapped relative to the indices they are fetched with. Nurses are 0
	/// for the surgery nurse and 1 for the assistant nurse.
	/// </summary>
	public class ProcedureScriptTreatmentSurgeryFracture: ProcedureScript
	{
		//-------------------------------------------------------------------------------------------------
		//	FSM states
		//-------------------------------------------------------------------------------------------------

		public const string STATE_IDLE = "IDLE";
		/// <summary>
		/// Preparation of the two nurses: walking to the sinks, washing, changing at the scrubs
		/// shelves, then fetching from the cabinets. ScriptUpdate compares these values with ==,
		/// which compares string contents, so each value must differ from every other one for the
		/// dispatch to reach the right method.
		/// </summary>
		public const string STATE_NURSES_GOING_TO_WASH_HANDS = "NURSES_GOING_TO_WASH_HANDS";
		public const string STATE_NURSES_WASHING_HANDS = "NURSES_WASHING_HANDS";
		public const string STATE_NURSES_GOING_TO_PPEPARE = "NURSES_GOING_TO_PPEPARE";
		public const string STATE_NURSES_PPEPARIRNG = "NURSES_PPEPARIRNG";
		public const string STATE_NURSES_GOING_TO_PREPARE_PATIENT = "NURSES_GOING_TO_PPEPARE_PATIENT";
		public const string STATE_NURSES_PPEPARIRNG_PATIENT = "NURSES_PPEPARIRNG_PATIENT";
		/// <summary>
		/// Preparation of the doctors, which starts only after the nurses have finished at the
		/// cabinets: washing at three sinks, dressing at three shelves, then every staff member
		/// walking to a bed position.
		/// </summary>
		public const string STATE_DOCTORS_GOING_TO_WASH_HANDS = "DOCTORS_GOING_TO_WASH_HANDS";
		public const string STATE_DOCTORS_WASHING_HANDS = "DOCTORS_WASHING_HANDS";
		public const string STATE_DOCTORS_GOING_TO_DRESS = "DOCTORS_GOING_TO_DRESS";
		public const string STATE_DOCTORS_DRESSING_UP = "DOCTORS_DRESSING_UP";
		public const string STATE_STAFF_GOING_TO_POSITIONS = "STAFF_GOING_TO_POSITIONS";
		/// <summary>
		/// Anesthesia phase, driven mostly by the anesthesiologist's queued animations and by the
		/// anesthesiologist time stored in PARAM_SURGERY_ANESTHEZIOLOGIST_TIME.
		/// </summary>
		public const string STATE_ANESTHEZIOLOGY_MACHINE_PREPARE = "ANESTHEZIOLOGY_MACHINE_PREPARE";
		public const string STATE_ANESTHEZIOLOGY_MACHINE_START = "ANESTHEZIOLOGY_MACHINE_START";
		public const string STATE_ANESTHEZIOLOGY_PREPARE_PATIENT = "ANESTHEZIOLOGY_PREPARE_PATIENT";
		/// <summary>
		/// Several values differ from their constant names. For example, this one holds
		/// GIVING_SCALPEL_IN, STATE_USING_HACKSAW_DRILL_PROSTHESIS holds
		/// SUSING_HACKSAW_DRILL_PROSTHESIS and STATE_REST_STAFF_WASHING keeps a STATE_ prefix. The
		/// code always refers to them through the constants.
		/// </summary>
		public const string STATE_GIVING_SCALPEL = "GIVING_SCALPEL_IN";
		/// <summary>
		/// The assistant nurse fetches the electric pen and then the suction pen from their
		/// machines, each time walking back to the assistant nurse bed position to hand the tool
		/// over.
		/// </summary>
		public const string STATE_GOING_FOR_ELEC_PEN = "GOING_FOR_ELEC_PEN";
		public const string STATE_USING_ELEC_PEN_MACHINE = "USING_ELEC_PEN_MACHINE";
		public const string STATE_GOING_WITH_ELEC_PEN = "GOING_WITH_ELEC_PEN";
		public const string STATE_GIVING_ELEC_PEN = "GIVING_ELEC_PEN";
		public const string STATE_GOING_FOR_SUCTION_PEN = "GOING_FOR_SUCTION_PEN";
		public const string STATE_USING_SUCTION_PEN_MACHINE = "USING_SUCTION_PEN_MACHINE";
		public const string STATE_GOING_WITH_SUCTION_PEN = "GOING_WITH_SUCTION_PEN";
		public const string STATE_GIVING_SUCTION_PEN = "GIVING_SUCTION_PEN";
		/// <summary>
		/// Incision loop. STATE_USING_SCALPEL, STATE_CUTTING_PATIENT and STATE_USING_PEN repeat
		/// until PARAM_CYCLES reaches zero.
		/// </summary>
		public const string STATE_USING_SCALPEL = "USING_SCALPEL";
		public const string STATE_CUTTING_PATIENT = "CUTTING_PATIENT";
		public const string STATE_USING_PEN = "USING_PEN";
		/// <summary>
		/// Tool phase. In a replacement surgery it walks through hacksaw, drill and prosthesis;
		/// otherwise it uses a single drill round. Both paths end with an electric pen round.
		/// </summary>
		public const string STATE_GIVING_HACKSAW_DRILL_PROSTHESIS = "GIVING_HACKSAW_DRILL_PROSTHESIS";
		public const string STATE_USING_HACKSAW_DRILL_PROSTHESIS = "SUSING_HACKSAW_DRILL_PROSTHESIS";
		public const string STATE_USING_ELEC_PEN_AGAIN = "USING_ELEC_PEN_AGAIN";
		public const string STATE_CLOSING_UP_PATIENT = "CLOSING_UP_PATIENT";
		/// <summary>
		/// End sequence. The surgeon, assistant surgeon and surgery nurse undress, wash and are
		/// released first. The patient is then woken and uncovered, and the anesthesiologist and
		/// assistant nurse undress and wash last.
		/// </summary>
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

		/// <summary>
		/// The last working state. Its handler runs once, hands the assistant nurse over to watch
		/// the patient, frees the room and moves to STATE_IDLE.
		/// </summary>
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

		//-------------------------------------------------------------------------------------------------
		//	Constants
		//-------------------------------------------------------------------------------------------------


		private const int SINK_ONE = 2;
		/// <summary>
		/// Indexes passed to GetEquipment. Indexes 0 and 1 have no names here but are used directly
		/// as the top and bottom patient covers. The floor index of equipment 0 is also used as the
		/// floor for every walk to a bed position.
		/// </summary>
		private const int SINK_TWO = 3;
		private const int SINK_THREE = 4;
		private const int SCRUBS_SHELF_ONE = 5;
		private const int SCRUBS_SHELF_TWO = 6;
		private const int SCRUBS_SHELF_THREE = 7;
		/// <summary>
		/// The two cabinets are visited in UpdateStateNursesPreparing: the surgery nurse goes to
		/// the equipment cabinet and the assistant nurse to the warming cabinet.
		/// </summary>
		private const int WARMING_CABINET = 8;
		private const int EQUIPMENT_CABINET = 9;
		/// <summary>
		/// The instrument table is used by the surgery nurse twice: while the doctors wash, and
		/// again while the patient is closed up. Each time, the later state interrupts the use and
		/// sets the table's animation frame.
		/// </summary>
		private const int SURGERY_INSTRUMENTS = 10;
		private const int ELECTRO_MACHINE = 11;
		/// <summary>
		/// Used only as a fallback seat when the search for the closest object tagged stool near
		/// the anesthetic machine finds nothing, or when the room entity is null.
		/// </summary>
		private const int STOOL = 12;
		private const int ANESTHETIC_MACHINE = 13;
		/// <summary>
		/// Held in variables named stroller or defibrilator. The assistant nurse stands at it,
		/// using it until interrupted, from positioning until anesthesia is ready.
		/// </summary>
		private const int DEFIBBRILATOR = 14;
		private const int SUCTION_MACHINE = 15;

		/// <summary>
		/// Slots read and written through GetParam and SetParam. Slots 0 to 3 hold skill levels, 4
		/// to 9, 11 and 13 are flags compared against 1, 10 and 12 are counters, and 14 to 16 are
		/// time limits compared with m_timeInState.
		/// </summary>
		private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL = 0;
		private const int PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL = 1;
		private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL = 2;
		private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL = 3;
		/// <summary>
		/// One-shot arrival flags. Each is set to 1 the first tick a character stops walking, so
		/// the arrival animation and facing are applied once instead of being restarted every tick.
		/// PARAM_SURGERY_NURSE_CHECK is also used during the nurses' first walk, which is why that
		/// state resets it to 0 before StaffGoingToPositions uses it again.
		/// </summary>
		private const int PARAM_MAIN_SURGEON_CHECK = 4;
		private const int PARAM_ASSISTANT_SURGEON_CHECK = 5;
		private const int PARAM_ANESTHEZIOLOGIST_CHECK = 6;
		private const int PARAM_SURGERY_NURSE_CHECK = 7;
		/// <summary>
		/// Flags for the assistant nurse's one-off reactions in CheckAsistantNurseWalk and
		/// CheckAsistantNursePreparingPatient. They are reset to 0 right before each state that
		/// calls those helpers, so the reaction can fire again after her next walk.
		/// </summary>
		private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 = 8;
		private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2 = 9;
		/// <summary>
		/// Number of extra scalpel-and-pen rounds. It is set to 2 or 4 in Activate and decremented
		/// in UpdateStateUsingPen. With 2, the loop runs three rounds (2 to 1, 1 to 0, then 0
		/// leaves the loop); with 4 it runs five.
		/// </summary>
		private const int PARAM_CYCLES = 10;
		/// <summary>
		/// During the incision loop this toggles between 0 and 1 to alternate the electric pen and
		/// suction pen speech bubbles. UpdateStateUsingPen then resets it to 0, and from there on
		/// it marks that the replacement tool sequence has finished.
		/// </summary>
		private const int PARAM_CYCLES_SWITCH = 11;
		/// <summary>
		/// Counts the tools handed over in a replacement surgery: 0 before the hacksaw, 1 after the
		/// hacksaw, 2 after the drill and 3 after the prosthesis. CheckPleaseBubble reads it,
		/// CheckUseBubble advances it.
		/// </summary>
		private const int PARAM_ITEM_ROUNDS = 12;
		/// <summary>
		/// Makes sure MakeHoleInPatient and the first MakeRandomMess run only on the first pass
		/// through UpdateStateCuttingPatient, although that state is entered once per incision
		/// round.
		/// </summary>
		private const int PARAM_PATIENT_OPEN = 13;
		/// <summary>
		/// Skill-scaled durations computed by GetActionTime in Activate. Each timed surgery state
		/// waits until m_timeInState passes the matching value.
		/// </summary>
		private const int PARAM_SURGERY_MAIN_SURGEON_TIME = 14;
		private const int PARAM_SURGERY_ASSISTANT_DOCTOR_TIME = 15;
		private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME = 16;

		//doctors
		private const int SURGEON = 0;
		/// <summary>
		/// The list order is surgeon, anesthesiologist, assistant. m_procedureScene.m_doctors is
		/// cleared by these same indices as each doctor finishes: 0 and 2 in
		/// UpdateStatePartStaffWashing, 1 in UpdateStateRestStaffWashing.
		/// </summary>
		private const int ANESTHESIOLOGIST = 1;
		private const int ASSISTANT = 2;

		//nurses
		private const int SURGERY_NURSE = 0;
		/// <summary>
		/// The surgery nurse (0) is cleared from m_procedureScene.m_nurses in
		/// UpdateStatePartStaffWashing. The assistant nurse (1) stays until the procedure finishes
		/// and is handed to the patient.
		/// </summary>
		private const int ASSISTANT_NURSE = 1;


		//-------------------------------------------------------------------------------------------------
		//	Constructors
		//-------------------------------------------------------------------------------------------------

		public ProcedureScriptTreatmentSurgeryFracture() { }
		

		//-------------------------------------------------------------------------------------------------
		//	ProcedureScript interface implementation
		//-------------------------------------------------------------------------------------------------

		public override void ScriptUpdate(float deltaTime)
		{
			// Time is added before dispatch, so a timed check includes the current frame. Because
			// the chain is if/else, only one handler runs per call: a handler that calls
			// SwitchState has its new state handled on the next call.
			m_stateData.m_timeInState += deltaTime;

			// A state with no branch here, such as STATE_IDLE, only advances the timer.
			if (m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS) UpdateStateNursesGoingToWashHands();
			else if (m_stateData.m_state == STATE_NURSES_WASHING_HANDS) UpdateStateNursesWashingHands();
			else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PPEPARE) UpdateStateNursesGoingToPrepare();
			else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG) UpdateStateNursesPreparing();
			else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT) UpdateStateNursesGoingToPreparePatient();
			else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT) UpdateStateNursesPreparingPatient();
			else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS) UpdateStateDoctorsGoingToWashHands();         
			else if (m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS) UpdateStateDoctorsWashingHands();
			else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS) UpdateStateDoctorsGoingToDress();
			else if (m_stateData.m_state == STATE_DOCTORS_DRESSING_UP) UpdateStateDoctorsDressingUp();
			else if (m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS) UpdateStateStaffGoingToPositions();
			else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE) UpdateStateAnestheziologyMachinePrepare();
			else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START) UpdateStateAnestheziologyMachineStart();
			else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT) UpdateStateAnestheziologyPatientPrepare();
			else if (m_stateData.m_state == STATE_GIVING_SCALPEL) UpdateStateGivingScalpel();
			else if (m_stateData.m_state == STATE_GOING_FOR_ELEC_PEN) UpdateStateGoingForElecPen();
			else if (m_stateData.m_state == STATE_USING_ELEC_PEN_MACHINE) UpdateStateUsingElecPenMachine();
			else if (m_stateData.m_state == STATE_GOING_WITH_ELEC_PEN) UpdateStateGoingWithElecPen();
			else if (m_stateData.m_state == STATE_GIVING_ELEC_PEN) UpdateStateGivingElecPen();
			else if (m_stateData.m_state == STATE_GOING_FOR_SUCTION_PEN) UpdateStateGoingForSuctionPen();
			else if (m_stateData.m_state == STATE_USING_SUCTION_PEN_MACHINE) UpdateStateUsingSuctionPenMachine();
			else if (m_stateData.m_state == STATE_GOING_WITH_SUCTION_PEN) UpdateStateGoingWithSuctionPen();
			else if (m_stateData.m_state == STATE_GIVING_SUCTION_PEN) UpdateStateGivingSuctionPen();
			else if (m_stateData.m_state == STATE_USING_SCALPEL) UpdateStateUsingScalpel();
			else if (m_stateData.m_state == STATE_CUTTING_PATIENT) UpdateStateCuttingPatient();
			else if (m_stateData.m_state == STATE_USING_PEN) UpdateStateUsingPen();
			else if (m_stateData.m_state == STATE_GIVING_HACKSAW_DRILL_PROSTHESIS) UpdateStateGivingHacksawDrillProsthesis();
			else if (m_stateData.m_state == STATE_USING_HACKSAW_DRILL_PROSTHESIS) UpdateStateUsingHacksawDrillProsthesis();
			else if (m_stateData.m_state == STATE_USING_ELEC_PEN_AGAIN) UpdateStateUsingElecPenAgain();
			else if (m_stateData.m_state == STATE_CLOSING_UP_PATIENT) UpdateStateClosingUpPatient();
			else if (m_stateData.m_state == STATE_START_END_SEQUENCE) UpdateStateStartEndSequence();
			else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS) UpdateStatePartStaffGoingToUndress();
			else if (m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP) UpdateStatePartStaffUndressingUp();
			else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH) UpdateStatePartStaffGoingToWash();
			else if (m_stateData.m_state == STATE_PART_STAFF_WASHING) UpdateStatePartStaffWashing();
			else if (m_stateData.m_state == STATE_WAKE_UP_PATIENT) UpdateStateWakeUpPatient();
			else if (m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT) UpdateStateGoingToUncoverPatient();
			else if (m_stateData.m_state == STATE_UNCOVER_PATIENT) UpdateStateUncoverPatient();
			else if (m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE) UpdateStateTurnOffAnesteziologyMachine();
			else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS) UpdateStateRestStaffGoingToUndress();
			else if (m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP) UpdateStateRestStaffUndressingUp();
			else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH) UpdateStateRestStaffGoingToWash();
			else if (m_stateData.m_state == STATE_REST_STAFF_WASHING) UpdateStateRestStaffWashing();
			else if (m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT) UpdateStateAssistanNurseGoingToWait();
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED) UpdateStateProcedureFinished();
		}


		/// <summary>
		/// Sets the first working state and fills the params that later states read as skill
		/// levels, time limits and round counts. The OVERRIDE messages go to all five staff before
		/// any orders are given.
		/// </summary>
		public override void Activate()
		{
			Entity doctorSurgeon = GetDoctor( SURGEON );
			Entity doctorAssistanSurgeon = GetDoctor( ASSISTANT );
			Entity doctorAnestesiologist = GetDoctor( ANESTHESIOLOGIST );

			SendMessage( doctorSurgeon, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT ) );
			SendMessage( doctorAssistanSurgeon, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT ) );
			SendMessage( doctorAnestesiologist, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT ) );

			Entity nurseSurgeryNurse = GetNurse( SURGERY_NURSE );
			Entity nurseAssistantNurse = GetNurse( ASSISTANT_NURSE );

			SendMessage(nurseSurgeryNurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(nurseAssistantNurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			// The nurses walk to the first two sinks and reserve them.
			// UpdateStateNursesGoingToWashHands starts their use once each stops walking.
			TileObject sinkOne = GetEquipment( SINK_ONE );
			TileObject sinkTwo = GetEquipment( SINK_TWO );

			nurseSurgeryNurse.GetComponent<WalkComponent>().SetDestination( sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING );           
			nurseSurgeryNurse.GetComponent<UseComponent>().ReserveObject( sinkOne );

			nurseAssistantNurse.GetComponent<WalkComponent>().SetDestination( sinkTwo.GetDefaultUsePosition(), sinkTwo.GetFloorIndex(), MovementType.WALKING );
			nurseAssistantNurse.GetComponent<UseComponent>().ReserveObject( sinkTwo );

			// Base durations for the surgeon, assistant surgeon and anesthesiologist. Each is
			// passed with that doctor's skill level to GetActionTime, and the results go into
			// params 14 to 16.
			int mainSurgeonProcedureTime = 10;
			int assistantSurgeonProcedureTime = 8;
			int anestheziologisitProcedureTime = 8;

			// The surgeon's level comes from RequiredDoctorQualifications[0] and the assistant's
			// from index 2, matching the doctor indices. UpdateStatePartStaffWashing uses the same
			// indices when it awards skill points. The anesthesiologist and surgery nurse use
			// fixed skill ids instead.
			float mainSurgeonLevel = doctorSurgeon.GetComponent<EmployeeComponent>().GetSkillLevel( m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString() );
			SetParam( PARAM_PROCEDURE_MAIN_SURGEON_SKILL, mainSurgeonLevel );
			float assistantSurgeonLevel = doctorAssistanSurgeon.GetComponent<EmployeeComponent>().GetSkillLevel( m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString() );
			SetParam( PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL, assistantSurgeonLevel );
			float anestheziologistLevel = doctorAnestesiologist.GetComponent<EmployeeComponent>().GetSkillLevel( "SKILL_DOC_SPEC_ANESTHESIOLOGY" );
			SetParam( PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL, anestheziologistLevel );
			float surgeryNurseLevel = nurseSurgeryNurse.GetComponent<EmployeeComponent>().GetSkillLevel( "SKILL_NURSE_SPEC_MEDICAL_SURGERY" );
			SetParam( PARAM_PROCEDURE_SURGERY_NURSE_SKILL, surgeryNurseLevel );

			SetParam( PARAM_SURGERY_MAIN_SURGEON_TIME, GetActionTime( doctorSurgeon, mainSurgeonProcedureTime, mainSurgeonLevel ) );
			SetParam( PARAM_SURGERY_ASSISTANT_DOCTOR_TIME, GetActionTime( doctorAssistanSurgeon, assistantSurgeonProcedureTime, assistantSurgeonLevel ) );
			SetParam( PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime( doctorAnestesiologist, anestheziologisitProcedureTime, anestheziologistLevel ) );

			// Strictly above 3 gives 2 extra rounds, so a level of exactly 3 still gets 4. Traced:
			// level 4 gives PARAM_CYCLES 2 and three scalpel rounds; level 3 gives 4 and five
			// rounds.
			if ( mainSurgeonLevel > 3f )
			{
				SetParam( PARAM_CYCLES, 2 );
			}
			else
			{
				SetParam( PARAM_CYCLES, 4 );
			}
			// Marks the room as reserved by this script. UpdateStateProcedureFinished clears it.
			// Both steps are skipped when the room entity is null.
			if ( m_stateData.m_procedureScene.m_room.GetEntity() != null )
			{
				m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this;
			}
			// Read straight from m_doctors[0], which is the surgeon by the index convention, using
			// that doctor's second specialization level.
			m_stateData.m_employeeLevel = m_stateData.m_procedureScene.m_doctors[0].GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2.m_level;
			AddSurgeryStatistics();
			SwitchState( STATE_NURSES_GOING_TO_WASH_HANDS );
		}


		/// <summary>
		/// Waits for both nurses to reach their sinks, starts a single sink use for each on
		/// arrival, and leaves once both have stopped walking.
		/// </summary>
		private void UpdateStateNursesGoingToWashHands()
		{
			Entity nurseSurgeryNurse = GetNurse( SURGERY_NURSE );
			WalkComponent nurseSurgeryNurseWalkComponent = nurseSurgeryNurse.GetComponent<WalkComponent>();
			UseComponent nurseSurgeryNurseUseComponent = nurseSurgeryNurse.GetComponent<UseComponent>();

			Entity nurseAssistantNurse = GetNurse( ASSISTANT_NURSE );
			WalkComponent nurseAssistantNurseWalkComponent = nurseAssistantNurse.GetComponent<WalkComponent>();
			UseComponent nurseAssistantNurseUseComponent = nurseAssistantNurse.GetComponent<UseComponent>();

			// The flag makes each nurse's use start at most once in this state. Without it, a
			// nurse whose single use ended while the other was still walking would pass the IsBusy
			// and IsUsing checks again and restart.
			if ( !nurseSurgeryNurseWalkComponent.IsBusy() && !nurseSurgeryNurseUseComponent.IsUsing() && ( GetParam( PARAM_SURGERY_NURSE_CHECK ) < 1f ) )
			{          
				SetParam( PARAM_SURGERY_NURSE_CHECK, 1 );
				nurseSurgeryNurseUseComponent.Activate( UseComponentMode.SINGLE_USE );
			}

			if ( !nurseAssistantNurseWalkComponent.IsBusy() && !nurseAssistantNurseUseComponent.IsUsing() && (GetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 ) < 1 ) )
			{
				SetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1 );
				nurseAssistantNurseUseComponent.Activate( UseComponentMode.SINGLE_USE );
			}

			// Puts a nurse who is neither walking nor using into the stand_idle loop. It is called
			// every tick in all the nurse-only states.
			NursesIdleStateCheck();

			// The transition looks at walking only, so a nurse may still be mid-use at the sink.
			// The two flags are cleared here because later states reuse both slots.
			if ( !nurseSurgeryNurseWalkComponent.IsBusy() && !nurseAssistantNurseWalkComponent.IsBusy() )
			{
				SetParam( PARAM_SURGERY_NURSE_CHECK, 0 );
				SetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0 );
				SwitchState( STATE_NURSES_WASHING_HANDS );
			}
		}

		/// <summary>
		/// Waits until neither nurse's use component is busy, meaning both sink uses have ended. It
		/// then sends each nurse to her own scrubs shelf and reserves it.
		/// </summary>
		private void UpdateStateNursesWashingHands()
		{
			Entity nurseSurgeryNurse = GetNurse( SURGERY_NURSE );
			UseComponent nurseSurgeryNurseUseComponent = nurseSurgeryNurse.GetComponent<UseComponent>();

			Entity nurseAssistantNurse = GetNurse( ASSISTANT_NURSE );
			UseComponent nurseAssistantNurseUseComponent = nurseAssistantNurse.GetComponent<UseComponent>();

			NursesIdleStateCheck();

			if ( !nurseSurgeryNurseUseComponent.IsBusy() && !nurseAssistantNurseUseComponent.IsBusy() )
			{
				TileObject surgeryNurseDestinationTarget = GetEquipment( SCRUBS_SHELF_ONE );
				TileObject assistantNurseDestinationTarget = GetEquipment( SCRUBS_SHELF_TWO );
				//move to desitnation
				nurseSurgeryNurse.GetComponent<WalkComponent>().SetDestination( surgeryNurseDestinationTarget.GetDefaultUsePosition(), surgeryNurseDestinationTarget.GetFloorIndex(), MovementType.WALKING );
				nurseSurgeryNurse.GetComponent<UseComponent>().ReserveObject( surgeryNurseDestinationTarget );
				nurseAssistantNurse.GetComponent<WalkComponent>().SetDestination( assistantNurseDestinationTarget.GetDefaultUsePosition(), assistantNurseDestinationTarget.GetFloorIndex(), MovementType.WALKING );
				nurseAssistantNurse.GetComponent<UseComponent>().ReserveObject( assistantNurseDestinationTarget );
				SwitchState( STATE_NURSES_GOING_TO_PPEPARE );
			}
		}

		/// <summary>
		/// Starts the reserved shelf use on arrival. Unlike the sink step, there is no flag here,
		/// only the IsUsing check.
		/// </summary>
		private void UpdateStateNursesGoingToPrepare()
		{
			Entity nurseSurgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent nurseSurgeryNurseWalkComponent = nurseSurgeryNurse.GetComponent<WalkComponent>();
			UseComponent nurseSurgeryNurseUseComponent = nurseSurgeryNurse.GetComponent<UseComponent>();

			Entity nurseAssistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent nurseAssistantNurseWalkComponent = nurseAssistantNurse.GetComponent<WalkComponent>();
			UseComponent nurseAssistantNurseUseComponent = nurseAssistantNurse.GetComponent<UseComponent>();

			if ( !nurseSurgeryNurseWalkComponent.IsBusy() && !nurseSurgeryNurseUseComponent.IsUsing() )
			{
				nurseSurgeryNurseUseComponent.Activate( UseComponentMode.SINGLE_USE );
			}

			if ( !nurseAssistantNurseWalkComponent.IsBusy() && !nurseAssistantNurseUseComponent.IsUsing() )
			{
				nurseAssistantNurseUseComponent.Activate( UseComponentMode.SINGLE_USE );

			}

			NursesIdleStateCheck();

			if ( !nurseSurgeryNurseWalkComponent.IsBusy() && !nurseAssistantNurseWalkComponent.IsBusy() )
			{
				SwitchState( STATE_NURSES_PPEPARIRNG );
			}
		}


		/// <summary>
		/// Once both shelf uses end, it changes the nurses' clothes and sends them to the two
		/// cabinets. The clothes change at departure, not at the shelf.
		/// </summary>
		private void UpdateStateNursesPreparing()
		{
			Entity nurseSurgeryNurse = GetNurse( SURGERY_NURSE );
			UseComponent nurseSurgeryNurseUseComponent = nurseSurgeryNurse.GetComponent<UseComponent>();

			Entity nurseAssistantNurse = GetNurse( ASSISTANT_NURSE );
			UseComponent nurseAssistantNurseUseComponent = nurseAssistantNurse.GetComponent<UseComponent>();

			NursesIdleStateCheck();

			if ( !nurseSurgeryNurseUseComponent.IsUsing() && !nurseAssistantNurseUseComponent.IsUsing() )
			{             
				TileObject surgeryNeseDestinationTarget = GetEquipment( EQUIPMENT_CABINET );
				TileObject assistantNurseDestinationTarget = GetEquipment( WARMING_CABINET );
				
				nurseSurgeryNurse.GetComponent<WalkComponent>().SetDestination( surgeryNeseDestinationTarget.GetDefaultUsePosition(), surgeryNeseDestinationTarget.GetFloorIndex(), MovementType.WALKING );
				nurseSurgeryNurse.GetComponent<UseComponent>().ReserveObject( surgeryNeseDestinationTarget );
				// A single dress code, taken from the surgery nurse's department, is applied to
				// both nurses. The surgery nurse gets the surgeon clothing style and the assistant
				// nurse gets scrubs.
				GameDBColor dressCode = nurseSurgeryNurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
				nurseSurgeryNurse.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode, DressLevel.FULL );
				nurseAssistantNurse.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode, DressLevel.FULL );

				nurseAssistantNurse.GetComponent<WalkComponent>().SetDestination( assistantNurseDestinationTarget.GetDefaultUsePosition(), assistantNurseDestinationTarget.GetFloorIndex(), MovementType.WALKING );
				nurseAssistantNurse.GetComponent<UseComponent>().ReserveObject( assistantNurseDestinationTarget );
				SwitchState( STATE_NURSES_GOING_TO_PREPARE_PATIENT );
			}
		}

		/// <summary>
		/// Same arrival pattern as UpdateStateNursesGoingToPrepare, this time at the equipment
		/// cabinet and warming cabinet.
		/// </summary>
		private void UpdateStateNursesGoingToPreparePatient()
		{
			Entity nurseSurgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent nurseSurgeryNurseWalkComponent = nurseSurgeryNurse.GetComponent<WalkComponent>();
			UseComponent nurseSurgeryNurseUseComponent = nurseSurgeryNurse.GetComponent<UseComponent>();

			Entity nurseAssistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent nurseAssistantNurseWalkComponent = nurseAssistantNurse.GetComponent<WalkComponent>();
			UseComponent nurseAssistantNurseUseComponent = nurseAssistantNurse.GetComponent<UseComponent>();

			if ( !nurseSurgeryNurseWalkComponent.IsBusy() && !nurseSurgeryNurseUseComponent.IsUsing() )
			{
				nurseSurgeryNurseUseComponent.Activate( UseComponentMode.SINGLE_USE );
			}

			if ( !nurseAssistantNurseWalkComponent.IsBusy() && !nurseAssistantNurseUseComponent.IsUsing() )
			{
				nurseAssistantNurseUseComponent.Activate( UseComponentMode.SINGLE_USE );
			}

			NursesIdleStateCheck();

			if ( !nurseSurgeryNurseWalkComponent.IsBusy() && !nurseAssistantNurseWalkComponent.IsBusy() )
			{
				SwitchState( STATE_NURSES_PPEPARIRNG_PATIENT );
			}
		}

		/// <summary>
		/// When both cabinet uses end, it calls the doctors, sends the surgery nurse to the
		/// instrument table and sends the assistant nurse to the patient.
		/// </summary>
		private void UpdateStateNursesPreparingPatient()
		{
			Entity nurseSurgeryNurse = GetNurse( SURGERY_NURSE );
			UseComponent nurseSurgeryNurseUseComponent = nurseSurgeryNurse.GetComponent<UseComponent>();

			Entity nurseAssistantNurse = GetNurse( ASSISTANT_NURSE );
			UseComponent srurseAssistantNurseUserCompoennt = nurseAssistantNurse.GetComponent<UseComponent>();

			NursesIdleStateCheck();

			if ( !nurseSurgeryNurseUseComponent.IsUsing() && !srurseAssistantNurseUserCompoennt.IsUsing() )
			{
				CallDoctors();

				TileObject inStrumentTable = GetEquipment( SURGERY_INSTRUMENTS );

				nurseSurgeryNurse.GetComponent<WalkComponent>().SetDestination( inStrumentTable.GetDefaultUsePosition(), inStrumentTable.GetFloorIndex(), MovementType.WALKING );
				nurseSurgeryNurse.GetComponent<UseComponent>().ReserveObject( inStrumentTable );
				// The assistant nurse walks to the main surgeon's bed position without reserving
				// anything. Her arrival is handled in the next state by
				// CheckAsistantNursePreparingPatient.
				nurseAssistantNurse.GetComponent<WalkComponent>().SetDestination( AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition ), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );
				SwitchState( STATE_DOCTORS_GOING_TO_WASH_HANDS );				
			}
		}

		/// <summary>
		/// Sends the surgeon to sink one, the assistant surgeon to sink two and the
		/// anesthesiologist to sink three, reserving each. The nurses have finished with sinks one
		/// and two by the time this runs.
		/// </summary>
		private void CallDoctors()
		{
			Entity doctor0 = GetDoctor(SURGEON );
			Entity doctor1 = GetDoctor( ASSISTANT );
			Entity doctor2 = GetDoctor( ANESTHESIOLOGIST );

			TileObject sinkOne = GetEquipment( SINK_ONE );
			TileObject sinkTwo = GetEquipment( SINK_TWO );
			TileObject sinkThree = GetEquipment( SINK_THREE );

			doctor0.GetComponent<WalkComponent>().SetDestination( sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING );
			doctor0.GetComponent<UseComponent>().ReserveObject( sinkOne );
			doctor1.GetComponent<WalkComponent>().SetDestination( sinkTwo.GetDefaultUsePosition(), sinkTwo.GetFloorIndex(), MovementType.WALKING );
			doctor1.GetComponent<UseComponent>().ReserveObject( sinkTwo );
			doctor2.GetComponent<WalkComponent>().SetDestination( sinkThree.GetDefaultUsePosition(), sinkThree.GetFloorIndex(), MovementType.WALKING );
			doctor2.GetComponent<UseComponent>().ReserveObject( sinkThree );
		}

		/// <summary>
		/// Each tick it starts each doctor's sink use and the surgery nurse's table use as they
		/// arrive. It moves on only when all four have stopped walking and the patient's
		/// hospitalization state is BeingTreated.
		/// </summary>
		private void UpdateStateDoctorsGoingToWashHands()
		{
			// Handles the assistant nurse's arrival at the bed: she turns once to face, and she
			// speaks once when the patient is being treated.
			CheckAsistantNursePreparingPatient();

			// Here doctor1 is fetched with index 2 (the assistant surgeon) and doctor2 with index
			// 1 (the anesthesiologist), the reverse of their names in the other methods.
			Entity doctor0 = GetDoctor(0);
			WalkComponent doctor0WalkComponent = doctor0.GetComponent<WalkComponent>();
			UseComponent doctor0UseComponent = doctor0.GetComponent<UseComponent>();

			Entity doctor1 = GetDoctor(2);
			WalkComponent doctor1WalkComponent = doctor1.GetComponent<WalkComponent>();
			UseComponent doctor1UseComponent = doctor1.GetComponent<UseComponent>();

			Entity doctor2 = GetDoctor(1);
			WalkComponent doctor2WalkComponent = doctor2.GetComponent<WalkComponent>();
			UseComponent doctor2UseComponent = doctor2.GetComponent<UseComponent>();

			Entity nurseSurgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent nurseSurgeryNurseWalkComponent = nurseSurgeryNurse.GetComponent<WalkComponent>();
			UseComponent nurseSurgeryNurseUseComponent = nurseSurgeryNurse.GetComponent<UseComponent>();

			if ( !doctor0WalkComponent.IsBusy() && !doctor0UseComponent.IsUsing() )
			{
				// UNTIL_INTERRUPTED keeps each doctor at the sink. UpdateStateDoctorsWashingHands
				// ends these uses with Interrupt.
				doctor0UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !doctor1WalkComponent.IsBusy() && !doctor1UseComponent.IsUsing() )
			{
				doctor1UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !doctor2WalkComponent.IsBusy() && !doctor2UseComponent.IsUsing() )
			{
				doctor2UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !nurseSurgeryNurseWalkComponent.IsBusy() && !nurseSurgeryNurseUseComponent.IsUsing() )
			{
				// The IsUsing guard means the instrument sound plays once per activation, not once
				// per tick.
				nurseSurgeryNurseUseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
				nurseSurgeryNurse.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1, 0, true, false );
			}


			Entity entityPatient0 = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent hospitalizationComponentPatient0 = entityPatient0.GetComponent<HospitalizationComponent>();

			// The assistant nurse's walking is not part of this condition, so her arrival and the
			// doctors' arrival are tracked separately.
			if ( !doctor0WalkComponent.IsBusy() && !doctor1WalkComponent.IsBusy() && !doctor2WalkComponent.IsBusy() && !nurseSurgeryNurseWalkComponent.IsBusy() && hospitalizationComponentPatient0.m_state.m_hospitalizationState == HospitalizationState.BeingTreated )
			{
				Entity nurse1 = GetNurse( ASSISTANT_NURSE );
				AnimModelComponent animModelComponent = nurse1.GetComponent<AnimModelComponent>();
				// The queued cover_patient animation is what UpdateStateDoctorsWashingHands waits
				// on before covering the patient and releasing the surgeon from the sink.
				animModelComponent.QueueAnimation( "cover_patient", false, true );
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1.0f, 3f, true, false );
				SwitchState( STATE_DOCTORS_WASHING_HANDS );				
			}
		}

		private void UpdateStateDoctorsWashingHands()
		{
			Entity nurse1 = GetNurse( ASSISTANT_NURSE );
			AnimModelComponent animModelComponent = nurse1.GetComponent<AnimModelComponent>();

			// Covering the patient and moving the surgeon to scrubs shelf one both depend on the
			// assistant nurse's animation having gone idle.
			if ( animModelComponent.IsIdle() )
			{
				CoverPatient();
				animModelComponent.PlayAnimation( "stand_look_idle", true );

				Entity doctor0 = GetDoctor( 0 );
				doctor0.GetComponent<UseComponent>().Interrupt();
				TileObject dressingTile0 = GetEquipment( SCRUBS_SHELF_ONE );
				doctor0.GetComponent<WalkComponent>().SetDestination( dressingTile0.GetDefaultUsePosition(), dressingTile0.GetFloorIndex(), MovementType.WALKING );
				doctor0.GetComponent<UseComponent>().ReserveObject( dressingTile0 );
			}

			// The 3-second timer releases the anesthesiologist and the assistant surgeon and ends
			// the state. It does not depend on the cover animation above.
			if ( m_stateData.m_timeInState > 3 )
			{
				Entity doctor2 = GetDoctor( 2 );
				doctor2.GetComponent<UseComponent>().Interrupt();
				Entity doctor1 = GetDoctor( 1 );
				doctor1.GetComponent<UseComponent>().Interrupt();

				// The assistant surgeon gets scrubs shelf two and the anesthesiologist shelf
				// three. The surgeon already has shelf one from the block above.
				TileObject dressingTile2 = GetEquipment( SCRUBS_SHELF_TWO );
				TileObject dressingTile3 = GetEquipment( SCRUBS_SHELF_THREE );

				doctor2.GetComponent<WalkComponent>().SetDestination( dressingTile2.GetDefaultUsePosition(), dressingTile2.GetFloorIndex(), MovementType.WALKING );
				doctor2.GetComponent<UseComponent>().ReserveObject( dressingTile2 );

				doctor1.GetComponent<WalkComponent>().SetDestination( dressingTile3.GetDefaultUsePosition(), dressingTile3.GetFloorIndex(), MovementType.WALKING );
				doctor1.GetComponent<UseComponent>().ReserveObject( dressingTile3 );

				SwitchState( STATE_DOCTORS_GOING_TO_DRESS );
			}
		}
		
		/// <summary>
		/// Frees the surgery nurse from the instrument table, then starts each doctor's shelf use
		/// on arrival. It moves on when all three doctors have stopped walking.
		/// </summary>
		private void UpdateStateDoctorsGoingToDress()
		{
			Entity nurseSurgeryNurse = GetNurse( SURGERY_NURSE );
			UseComponent nurseSurgeryNurseUseComponent = nurseSurgeryNurse.GetComponent<UseComponent>();

			// Unreserving surgerical nurse instruments
			TileObject inStrumentTable = GetEquipment( SURGERY_INSTRUMENTS );
			// The IsUsing(table) guard makes the interrupt, frame 1, sound and idle animation run
			// once, on the first tick she is found at the table.
			if ( nurseSurgeryNurseUseComponent.IsUsing( inStrumentTable ) )
			{
				nurseSurgeryNurseUseComponent.Interrupt();
				inStrumentTable.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
				AnimModelComponent animModelComponent = nurseSurgeryNurse.GetComponent<AnimModelComponent>();
				nurseSurgeryNurse.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1, 0, true, false );
				animModelComponent.PlayAnimation( "stand_look_idle", true );
			}
			// End

			Entity doctor0 = GetDoctor( 0 );
			WalkComponent doctor0WalkComponent = doctor0.GetComponent<WalkComponent>();
			UseComponent doctor0UseComponent = doctor0.GetComponent<UseComponent>();
			Entity doctor2 = GetDoctor(2);
			WalkComponent doctor2WalkComponent = doctor2.GetComponent<WalkComponent>();
			UseComponent doctor2UseComponent = doctor2.GetComponent<UseComponent>();
			Entity doctor1 = GetDoctor( 1 );
			WalkComponent doctor1WalkComponent = doctor1.GetComponent<WalkComponent>();
			UseComponent doctor1UseComponent = doctor1.GetComponent<UseComponent>();

			if ( !doctor0WalkComponent.IsBusy() && !doctor0UseComponent.IsUsing() )
			{
				doctor0UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !doctor2WalkComponent.IsBusy() && !doctor2UseComponent.IsUsing() )
			{
				doctor2UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !doctor1WalkComponent.IsBusy() && !doctor1UseComponent.IsUsing() )
			{
				doctor1UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}


			if ( !doctor0WalkComponent.IsBusy() && !doctor2WalkComponent.IsBusy() && !doctor1WalkComponent.IsBusy() )
			{
				SwitchState( STATE_DOCTORS_DRESSING_UP );
			}
		}

		private void UpdateStateDoctorsDressingUp()
		{
			// After 3 seconds of dressing it ends all three shelf uses, changes clothes and sends
			// every staff member to their working place.
			if ( m_stateData.m_timeInState > 3f )
			{
				Entity doctor0 = GetDoctor( 0 );
				doctor0.GetComponent<UseComponent>().Interrupt();

				Entity doctor2 = GetDoctor( 2 );
				doctor2.GetComponent<UseComponent>().Interrupt();

				Entity doctor1 = GetDoctor( 1 );
				doctor1.GetComponent<UseComponent>().Interrupt();

				Entity nurse0 = GetNurse( SURGERY_NURSE );
				// The dress code again comes from the surgery nurse's department. The surgeon and
				// assistant surgeon get the surgeon style; the anesthesiologist gets scrubs.
				GameDBColor dressCode = nurse0.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
				doctor0.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode, DressLevel.FULL );
				doctor2.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, dressCode, DressLevel.FULL );
				doctor1.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, dressCode, DressLevel.FULL );

				Entity nurse1 = GetNurse( 1 );
				WalkComponent nurse1WalkComponent = nurse1.GetComponent<WalkComponent>();
				TileObject stroller = GetEquipment( DEFIBBRILATOR );
				TileObject stoolTarget = null;

				// It looks for the object tagged stool closest to the anesthetic machine's default
				// use tile within the room. It falls back to the STOOL equipment when the room
				// entity is null or the search returns null.
				if ( m_stateData.m_procedureScene.m_room.GetEntity() != null )
				{
					stoolTarget = MapScriptInterface.Instance.FindClosestObjectWithTags( GetEquipment( ANESTHETIC_MACHINE ).GetDefaultUseTile(), m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "stool" } );
				}
				if ( stoolTarget == null )
				{
					stoolTarget = GetEquipment( STOOL );
				}

				// The three standing staff walk to bed positions on equipment 0's floor. The
				// anesthesiologist reserves the stool and sits on it. The assistant nurse goes to
				// the defibrillator.
				doctor0.GetComponent<WalkComponent>().SetDestination( AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition ), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );
				doctor2.GetComponent<WalkComponent>().SetDestination( AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition ), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );
				doctor1.GetComponent<UseComponent>().ReserveObject( stoolTarget );
				doctor1.GetComponent<WalkComponent>().GoSit( stoolTarget, MovementType.WALKING );
				nurse0.GetComponent<WalkComponent>().SetDestination( AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition ), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );
				nurse1WalkComponent.SetDestination( stroller.GetDefaultUsePosition(), stroller.GetFloorIndex(), MovementType.WALKING );
				nurse1.GetComponent<UseComponent>().ReserveObject( stroller );
				
				SwitchState( STATE_STAFF_GOING_TO_POSITIONS );
			}
		}

		/// <summary>
		/// Gives each character a one-off idle pose and facing as they arrive, guarded by their own
		/// check flag. It moves on once all five have stopped walking.
		/// </summary>
		private void UpdateStateStaffGoingToPositions()
		{
			Entity doctor0 = GetDoctor( 0 );
			WalkComponent doctor0WalkComponent = doctor0.GetComponent<WalkComponent>();
			Entity doctor2 = GetDoctor( 2 );
			WalkComponent doctor2WalkComponent = doctor2.GetComponent<WalkComponent>();
			Entity doctor1 = GetDoctor( 1 );
			WalkComponent doctor1WalkComponent = doctor1.GetComponent<WalkComponent>();
			Entity nurse0 = GetNurse( SURGERY_NURSE );
			WalkComponent nurse0WalkComponent = nurse0.GetComponent<WalkComponent>();
			Entity nurse1 = GetNurse( ASSISTANT_NURSE);
			WalkComponent nurse1WalkComponent = nurse1.GetComponent<WalkComponent>();
			UseComponent nurse1UseComponent = nurse1.GetComponent<UseComponent>();

			if ( !doctor0WalkComponent.IsBusy() && GetParam( PARAM_MAIN_SURGEON_CHECK ) < 1f )
			{
				SetParam( PARAM_MAIN_SURGEON_CHECK, 1 );
				doctor0.GetComponent<AnimModelComponent>().PlayAnimation( "stand_idle_surgery", true );
				doctor0.GetComponent<AnimModelComponent>().SetDirection( AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
			}

			if ( !doctor2WalkComponent.IsBusy() && GetParam( PARAM_ASSISTANT_SURGEON_CHECK ) < 1f )
			{
				SetParam( PARAM_ASSISTANT_SURGEON_CHECK, 1 );
				doctor2.GetComponent<AnimModelComponent>().PlayAnimation( "stand_idle_surgery", true );
				doctor2.GetComponent<AnimModelComponent>().SetDirection( AsssignOrientation( m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition ) );
			}

			if ( !doctor1WalkComponent.IsBusy() && GetParam( PARAM_ANESTHEZIOLOGIST_CHECK ) < 1f )
			{
				SetParam( PARAM_ANESTHEZIOLOGIST_CHECK, 1 );
				// The sitting direction is the opposite of the anesthetic machine's use
				// orientation. UpdateStateAnestheziologyMachineStart later sets it to the use
				// orientation itself.
				doctor1.GetComponent<WalkComponent>().ForceSittingDirection( GetEquipment( ANESTHETIC_MACHINE ).GetUseOrientation().GetOppositeDirection() );
				doctor1.GetComponent<AnimModelComponent>().QueueAnimation( "sit_anesthetic_machine_in", false, true );
				doctor1.GetComponent<AnimModelComponent>().QueueAnimation( "sit_anesthetic_machine_idle", true, false );							
			}

			if ( !nurse0WalkComponent.IsBusy() && GetParam( PARAM_SURGERY_NURSE_CHECK ) < 1f )
			{
				SetParam( PARAM_SURGERY_NURSE_CHECK, 1 );
				nurse0.GetComponent<AnimModelComponent>().PlayAnimation( "stand_idle", true );
				nurse0.GetComponent<AnimModelComponent>().SetDirection( AsssignOrientation( m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition ) );
			}

			// At the defibrillator, the assistant nurse forces its frame to 1 and starts a use
			// that lasts until UpdateStateAnestheziologyPatientPrepare interrupts it.
			if ( !nurse1WalkComponent.IsBusy() && !nurse1UseComponent.IsUsing() )
			{				
				TileObject stroller = GetEquipment( DEFIBBRILATOR );
				stroller.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
				nurse1UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !doctor0WalkComponent.IsBusy() && !nurse0WalkComponent.IsBusy() && !doctor2WalkComponent.IsBusy() && !doctor1WalkComponent.IsBusy() && !nurse1WalkComponent.IsBusy() )
			{
				SwitchState( STATE_ANESTHEZIOLOGY_MACHINE_PREPARE );
			}
		}

		private void UpdateStateAnestheziologyMachinePrepare()
		{          
			// Waits for the skill-scaled anesthesiologist time. It then queues the sit-out
			// animation and switches the machine to frame 1.
			if ( m_stateData.m_timeInState > GetParam( PARAM_SURGERY_ANESTHEZIOLOGIST_TIME ) )
			{
				Entity doctor1 = GetDoctor( 1 );
				doctor1.GetComponent<AnimModelComponent>().QueueAnimation( "sit_anesthetic_machine_out", false, true );
				TileObject machine = GetEquipment( ANESTHETIC_MACHINE );
				machine.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
				SwitchState( STATE_ANESTHEZIOLOGY_MACHINE_START );
			}
		}

		private void UpdateStateAnestheziologyMachineStart()
		{
			Entity doctor1 = GetDoctor( 1 );
			AnimModelComponent animationDoctor1 = doctor1.GetComponent<AnimModelComponent>();

			// Waits for the sit-out animation to finish. It then turns the anesthesiologist the
			// other way and queues a three-part in/idle/out sequence. The idle is queued without
			// looping, so the sequence ends by itself.
			if ( animationDoctor1.IsIdle() )
			{
				doctor1.GetComponent<WalkComponent>().ForceSittingDirection( GetEquipment( ANESTHETIC_MACHINE ).GetUseOrientation() );
				doctor1.GetComponent<AnimModelComponent>().QueueAnimation( "sit_relax_pc_in", false, true);
				doctor1.GetComponent<AnimModelComponent>().QueueAnimation( "sit_relax_pc_idle", false, false );
				doctor1.GetComponent<AnimModelComponent>().QueueAnimation( "sit_relax_pc_out", false, false );
				SwitchState( STATE_ANESTHEZIOLOGY_PREPARE_PATIENT );
			}
		}

		private void UpdateStateAnestheziologyPatientPrepare()
		{
			Entity doctor1 = GetDoctor( 1 );

			// Once that sequence ends, it starts the patient's respirator pose, turns on the
			// room's lights and starts the tool handover.
			if ( doctor1.GetComponent<AnimModelComponent>().IsIdle() )
			{
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation( "lie_op_table_head_respirator", true );
				SpeakCharacter( doctor1, null, "BUBBLE_THUMB_UP", 2f );
				// The room is taken from the patient's position. All objects tagged
				// operating_room_lights in it under PATIENT_PROCEDURE access are switched on;
				// UpdateStateStartEndSequence switches the same set off.
				List<TileObject> surgeryLightList = MapScriptInterface.Instance.FindAllObjectWithTags( MapScriptInterface.Instance.GetRoomAt( m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>() ), new string [] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
				foreach ( TileObject lightHandle in surgeryLightList )
				{
					lightHandle.SetLightEnabled( true );
				}
				doctor1.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_LAMP", SoundEventCategory.SFX, 1, 0, true, false );

				Entity nurseAssistant0 = GetNurse( 1 );
				UseComponent nurseAssistantUseComponent = nurseAssistant0.GetComponent<UseComponent>();
				WalkComponent nurseAssistantWalkComponent = nurseAssistant0.GetComponent<WalkComponent>();
				// Ends the assistant nurse's defibrillator use and resets its frame. She then
				// walks to the electro machine, which she reserves, to fetch the electric pen.
				nurseAssistantUseComponent.Interrupt();

				TileObject defibrilator = GetEquipment( DEFIBBRILATOR );
				defibrilator.GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );

				TileObject electroMachine = GetEquipment( ELECTRO_MACHINE );
				nurseAssistantWalkComponent.SetDestination( electroMachine.GetDefaultUsePosition(), electroMachine.GetFloorIndex(), MovementType.WALKING );
				nurseAssistantUseComponent.ReserveObject( electroMachine );

				// These flags are cleared so the CheckAsistantNurseWalk call in
				// UpdateStateGivingScalpel can react to her arrival at the electro machine.
				SetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0 );
				SetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 0 );

				Entity doctor0 = GetDoctor( 0 );
				AnimModelComponent animModelComponentDoctor0 = doctor0.GetComponent<AnimModelComponent>();

				Entity nurse0 = GetNurse( 0 );
				AnimModelComponent animModelComponentNurse0 = nurse0.GetComponent<AnimModelComponent>();

				// The scalpel handover is animated on both the surgery nurse and the surgeon.
				// UpdateStateGivingScalpel waits for both animations to go idle.
				SpeakCharacter( doctor0, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2 );
				animModelComponentNurse0.PlayAnimation( "pass_item_side_right", false );
				animModelComponentDoctor0.PlayAnimation( "take_item_side_left", false );
				nurse0.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1, 0, true, false );
				SwitchState( STATE_GIVING_SCALPEL );
			}
		}

		private void UpdateStateGivingScalpel()
		{
			Entity doctor0 = GetDoctor(0);
			AnimModelComponent doctor0AnimModelComponent = doctor0.GetComponent<AnimModelComponent>();

			Entity nurseSurgeryNurse = GetNurse(SURGERY_NURSE);
			AnimModelComponent nurseSurgeryNurseAnimModelComponent = nurseSurgeryNurse.GetComponent<AnimModelComponent>();

			// Plays the assistant nurse's idle animation once when she reaches the electro
			// machine. That walk runs in parallel with the scalpel handover.
			CheckAsistantNurseWalk();

			// Both handover animations must have ended before the assistant surgeon asks for the
			// electric pen.
			if ( nurseSurgeryNurseAnimModelComponent.IsIdle() && doctor0AnimModelComponent.IsIdle() )
			{
				doctor0AnimModelComponent.PlayAnimation( "stand_idle_surgery", true );
				nurseSurgeryNurseAnimModelComponent.PlayAnimation( "stand_idle", true );
				Entity doctor2 = GetDoctor( 2 );
				SpeakCharacter( doctor2, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2 );
				SwitchState( STATE_GOING_FOR_ELEC_PEN );
			}
		}

		private void UpdateStateGoingForElecPen()
		{
			Entity nurseAssistantNurse = GetNurse(1);

			// The nurse may already be standing at the machine from the previous state, in which
			// case the single use starts on the first tick.
			if ( !nurseAssistantNurse.GetComponent<WalkComponent>().IsBusy() )
			{
				UseComponent nurse1UseCompoennt = nurseAssistantNurse.GetComponent<UseComponent>();
				nurse1UseCompoennt.Activate( UseComponentMode.SINGLE_USE );
				SwitchState( STATE_USING_ELEC_PEN_MACHINE );
			}		
		}

		private void UpdateStateUsingElecPenMachine()
		{
			Entity nurseAssistantNurse = GetNurse( ASSISTANT_NURSE );
			UseComponent nurseAssistantNurseUseComponent = nurseAssistantNurse.GetComponent<UseComponent>();

			// GetFirstEvent(0) returning non-null on the nurse's animation is the cue to switch
			// the electro machine to frame 1.
			if ( nurseAssistantNurse.GetComponent<AnimModelComponent>().GetFirstEvent( 0 ) != null )
			{
				TileObject electroMachine = GetEquipment( ELECTRO_MACHINE );
				electroMachine.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
			}

			// When the single use ends, she carries the pen to the assistant nurse bed position.
			// Every AnesteziologistPatientCheck and AnesteziologistMachineCheck call in this class
			// passes 13.
			if ( !nurseAssistantNurseUseComponent.IsBusy() )
			{
				nurseAssistantNurse.GetComponent<WalkComponent>().SetDestination( AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition ), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );
				AnesteziologistPatientCheck(13);
				SwitchState( STATE_GOING_WITH_ELEC_PEN );
			}
		}

		private void UpdateStateGoingWithElecPen()
		{
			Entity nurseAssistantNurse = GetNurse( 1 );

			// On arrival she faces the bed, and her pass animation is paired with the assistant
			// surgeon's take animation.
			if ( !nurseAssistantNurse.GetComponent<WalkComponent>().IsBusy() )
			{
				Entity doctor2 = GetDoctor(2);
				AnimModelComponent doctor2AnimationComponent = doctor2.GetComponent<AnimModelComponent>();

				AnimModelComponent nurseAssistantNurseAnimationComponent = nurseAssistantNurse.GetComponent<AnimModelComponent>();
				nurseAssistantNurseAnimationComponent.SetDirection( AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
				nurseAssistantNurseAnimationComponent.PlayAnimation( "pass_equipment_side_left", false );
				doctor2AnimationComponent.PlayAnimation( "take_item_side_right", false );
				nurseAssistantNurse.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1, 0, true, false );
				SwitchState( STATE_GIVING_ELEC_PEN );
			}
		}

		private void UpdateStateGivingElecPen()
		{
			Entity doctor2 = GetDoctor(2);
			AnimModelComponent doctor2AnimModelComponent = doctor2.GetComponent<AnimModelComponent>();

			Entity nurseAssistant = GetNurse(1);

			// Only the assistant surgeon's animation is waited on, not the nurse's pass animation.
			// Index 8 reset below is PARAM_ASSISTANT_NURSE_CHECK_ACTION_1.
			if ( !nurseAssistant.GetComponent<WalkComponent>().IsBusy() && doctor2AnimModelComponent.IsIdle() )
			{
				doctor2AnimModelComponent.PlayAnimation( "stand_idle_surgery", true );
				SpeakCharacter( doctor2, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2 );
				TileObject suctionMachine = GetEquipment( SUCTION_MACHINE );
				nurseAssistant.GetComponent<WalkComponent>().SetDestination( suctionMachine.GetDefaultUsePosition(), suctionMachine.GetFloorIndex(), MovementType.WALKING );
				UseComponent nurse1UseComponent = nurseAssistant.GetComponent<UseComponent>();
				nurse1UseComponent.ReserveObject( suctionMachine );
				SetParam(8, 0);
				SwitchState( STATE_GOING_FOR_SUCTION_PEN );
			}
		}
		private void UpdateStateGoingForSuctionPen()
		{
			Entity nurseAssistantNurse = GetNurse( 1 );

			// On arrival at the reserved suction machine she starts a single use.
			if ( !nurseAssistantNurse.GetComponent<WalkComponent>().IsBusy()  )
			{
				AnesteziologistMachineCheck(13);
				UseComponent nurse1UseComponent = nurseAssistantNurse.GetComponent<UseComponent>();
				nurse1UseComponent.Activate( UseComponentMode.SINGLE_USE );
				SwitchState( STATE_USING_SUCTION_PEN_MACHINE );
			}
		}

		private void UpdateStateUsingSuctionPenMachine()
		{
			Entity nurseAssistantNurse = GetNurse( 1 );

			// After the use, the suction machine is set to frame 1 and she returns to the
			// assistant nurse bed position.
			if ( !nurseAssistantNurse.GetComponent<UseComponent>().IsBusy() )
			{
				TileObject suctionMachine = GetEquipment( SUCTION_MACHINE );
				suctionMachine.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
				nurseAssistantNurse.GetComponent<WalkComponent>().SetDestination( AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition ), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );
				SwitchState( STATE_GOING_WITH_SUCTION_PEN );
			}
		}

		private void UpdateStateGoingWithSuctionPen()
		{
			Entity nurseAssistant = GetNurse(1);

			// Same handover as UpdateStateGoingWithElecPen, this time with the suction pen.
			if ( !nurseAssistant.GetComponent<WalkComponent>().IsBusy() )
			{
				AnimModelComponent nurseAssistantAnimationComponent = nurseAssistant.GetComponent<AnimModelComponent>();
				nurseAssistantAnimationComponent.SetDirection( AsssignOrientation( m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition ));
				Entity doctor2 = GetDoctor( 2 );
				AnimModelComponent doctor2AnimationComponent = doctor2.GetComponent<AnimModelComponent>();
				nurseAssistantAnimationComponent.PlayAnimation( "pass_equipment_side_left", false );
				doctor2AnimationComponent.PlayAnimation( "take_item_side_right", false );
				nurseAssistant.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1, 0, true, false );
				SwitchState( STATE_GIVING_SUCTION_PEN );
			}
		}

		private void UpdateStateGivingSuctionPen()
		{
			Entity doctor2 = GetDoctor(2);
			AnimModelComponent doctor2AnimationComponent = doctor2.GetComponent<AnimModelComponent>();

			Entity nurseAssistantNurse = GetNurse( ASSISTANT_NURSE );
			AnimModelComponent nurseAssistraneNurseAnimationComponent = nurseAssistantNurse.GetComponent<AnimModelComponent>();

			// Both the nurse's and the assistant surgeon's animations must be idle before the
			// incision loop starts.
			if ( nurseAssistraneNurseAnimationComponent.IsIdle() && doctor2AnimationComponent.IsIdle() )
			{
				AnesteziologistPatientCheck(13);
				nurseAssistraneNurseAnimationComponent.PlayAnimation( "stand_idle", true );
				doctor2AnimationComponent.PlayAnimation( "stand_idle_surgery", true );
				doctor2.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1, 0, true, false );
				SwitchState( STATE_USING_SCALPEL );
			}
		}

		/// <summary>
		/// Has no wait condition, so it runs for a single tick: it starts the surgeon's chest
		/// animations and moves straight to STATE_CUTTING_PATIENT. It is re-entered from
		/// UpdateStateUsingPen for every remaining round.
		/// </summary>
		private void UpdateStateUsingScalpel()
		{
			Entity doctor0 = GetDoctor( 0 );
			AnimModelComponent doctor0AnimationComponent = doctor0.GetComponent<AnimModelComponent>();

			SpeakCharacter( doctor0, null, "BUBBLE_SCALPEL_USE", 2 );
			doctor0AnimationComponent.QueueAnimation( "surgery_chest_in", false, true );
			doctor0AnimationComponent.QueueAnimation( "surgery_chest_idle", true, false );
			doctor0.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1, 0, true, false );
			SwitchState( STATE_CUTTING_PATIENT );
		}

		private void UpdateStateCuttingPatient()
		{
			Entity doctor0 = GetDoctor( 0 );
			AnimModelComponent doctor0AnimationComponent = doctor0.GetComponent<AnimModelComponent>();

			// Each round lasts the skill-scaled surgeon time. After it, the surgeon returns to
			// idle and the assistant surgeon starts working on the chest.
			if ( m_stateData.m_timeInState > GetParam( PARAM_SURGERY_MAIN_SURGEON_TIME ) )
			{
				doctor0AnimationComponent.QueueAnimation( "surgery_chest_out", false, true );
				doctor0AnimationComponent.QueueAnimation( "stand_idle_surgery", true, false );
				// Only the first round opens the patient and spills blood, because
				// PARAM_PATIENT_OPEN stays at 1 afterwards.
				if ( GetParam( PARAM_PATIENT_OPEN ) < 1 )
				{
					SetParam( PARAM_PATIENT_OPEN, 1 );
					MakeHoleInPatient();
					MakeRandomMess();
				}
				Entity doctor2 = GetDoctor( 2 );
				AnimModelComponent doctor2AnimationComponent = doctor2.GetComponent<AnimModelComponent>();
				doctor2AnimationComponent.QueueAnimation( "surgery_assistant_chest_in", false, true );
				doctor2AnimationComponent.QueueAnimation( "surgery_assistant_chest_idle", true, false );
				doctor2.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1, 0, true, false );
				// Alternates the assistant's tool each round. Starting from 0, the first round
				// shows the electric pen bubble and sets the flag to 1; the next shows the suction
				// pen and sets it back to 0. Both branches lead to STATE_USING_PEN.
				if ( GetParam( PARAM_CYCLES_SWITCH ) < 1 )
				{
					AnesteziologistMachineCheck(13);
					SetParam( PARAM_CYCLES_SWITCH, 1 );
					SpeakCharacter( doctor2, null, "BUBBLE_ELEC_PEN_USE", 2 );
					SwitchState( STATE_USING_PEN );				
				}
				else
				{
					AnesteziologistPatientCheck(13);
					SetParam( PARAM_CYCLES_SWITCH, 0 );
					SpeakCharacter( doctor2, null, "BUBBLE_SUCCION_PEN_USE", 2 );
					SwitchState( STATE_USING_PEN );
				}

			}
		}

		private void UpdateStateUsingPen()
		{
			// After the skill-scaled assistant time, either another round starts or the tool phase
			// begins.
			if ( m_stateData.m_timeInState > GetParam( PARAM_SURGERY_ASSISTANT_DOCTOR_TIME ) )
			{
				Entity doctor2 = GetDoctor( 2 );
				AnimModelComponent doctor2AnimationComponent = doctor2.GetComponent<AnimModelComponent>();
				doctor2AnimationComponent.QueueAnimation( "surgery_assistant_chest_out", false, true );
				doctor2AnimationComponent.QueueAnimation( "stand_idle_surgery", true, false );
				// With PARAM_CYCLES at 2: the first exit sets it to 1, the second to 0, and the
				// third exit takes the else branch.
				if ( GetParam( PARAM_CYCLES ) > 0 )
				{
					SetParam( PARAM_CYCLES, GetParam( PARAM_CYCLES ) - 1 );
					SwitchState( STATE_USING_SCALPEL );
				}
				else
				{
					// The toggle is cleared so that the tool phase starts with PARAM_CYCLES_SWITCH
					// at 0. There it means the replacement sequence is still running.
					SetParam( PARAM_CYCLES_SWITCH, 0 );
					ReplacementSurgeryCheck();
				}
				
			}
		}

		/// <summary>
		/// Starts a tool handover from the surgery nurse to the surgeon and picks the request
		/// bubble. In a replacement surgery still in progress, the bubble follows
		/// PARAM_ITEM_ROUNDS; otherwise it is the drill. Reached from three states and always leads
		/// to STATE_GIVING_HACKSAW_DRILL_PROSTHESIS.
		/// </summary>
		private void ReplacementSurgeryCheck()
		{
			Entity doctor0 = GetDoctor( 0 );
			AnimModelComponent doctor0AnimationComponent = doctor0.GetComponent<AnimModelComponent>();

			Entity nurse0 = GetNurse( 0 );
			AnimModelComponent animModelComponentNurse0 = nurse0.GetComponent<AnimModelComponent>();
 
			animModelComponentNurse0.PlayAnimation( "pass_item_side_right", false );
			doctor0AnimationComponent.PlayAnimation( "take_item_side_left", false );
			nurse0.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1, 0, true, false );

			// Traced for a replacement surgery, the bubbles run hacksaw, drill, prosthesis, and
			// then drill once more after the switch is set to 1. A non-replacement surgery asks
			// for the drill once.
			if ( m_stateData.GetProcedure().ReplacementSurgery && GetParam( PARAM_CYCLES_SWITCH ) < 1 )
			{
				CheckPleaseBubble();
			}
			else
			{
				SpeakCharacter( doctor0, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_DRILL_PLEASE", 2 );
			}

			SwitchState( STATE_GIVING_HACKSAW_DRILL_PROSTHESIS );
		}

		private void UpdateStateGivingHacksawDrillProsthesis()
		{
			Entity nurse0 = GetNurse( 0 );
			AnimModelComponent animModelNurse0 = nurse0.GetComponent<AnimModelComponent>();

			Entity doctor0 = GetDoctor( 0 );
			AnimModelComponent animationDoctor0 = doctor0.GetComponent<AnimModelComponent>();

			// Waits for both handover animations. It then shows the use bubble, which in a
			// replacement surgery also advances PARAM_ITEM_ROUNDS through CheckUseBubble, and
			// starts the surgeon's chest work.
			if ( animationDoctor0.IsIdle() && animModelNurse0.IsIdle() )
			{
				if ( m_stateData.GetProcedure().ReplacementSurgery && GetParam( PARAM_CYCLES_SWITCH ) < 1 )
				{
					CheckUseBubble();
				}
				else
				{
					SpeakCharacter( doctor0, null, "BUBBLE_DRILL_USE", 2 );
				}				
				animModelNurse0.PlayAnimation( "stand_idle_surgery", true );
				animationDoctor0.QueueAnimation( "surgery_chest_in", false, true );
				animationDoctor0.QueueAnimation( "surgery_chest_idle", true, false );
				doctor0.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1, 0, true, false );
				AnesteziologistMachineCheck(13);
				SwitchState( STATE_USING_HACKSAW_DRILL_PROSTHESIS );
			}
		}

		private void UpdateStateUsingHacksawDrillProsthesis()
		{
			// Decides after each tool use whether another replacement tool follows or the
			// assistant's electric pen round starts.
			if ( m_stateData.m_timeInState > GetParam( PARAM_SURGERY_MAIN_SURGEON_TIME ) )
			{
				Entity doctor0 = GetDoctor( 0 );
				AnimModelComponent animModelDoctor0 = doctor0.GetComponent<AnimModelComponent>();
				animModelDoctor0.QueueAnimation( "surgery_chest_out", false, true );
				animModelDoctor0.PlayAnimation( "stand_idle_surgery", true );
				MakeRandomMess();

				// Traced: after the hacksaw, PARAM_ITEM_ROUNDS is 1, so this goes to the electric
				// pen. After the drill (2) and the prosthesis (3) it loops straight to the next
				// tool, and at 3 it sets the switch to 1. The extra drill round that follows
				// therefore takes the else branch.
				if ( m_stateData.GetProcedure().ReplacementSurgery && GetParam( PARAM_ITEM_ROUNDS ) > 1 && GetParam( PARAM_CYCLES_SWITCH ) < 1 )
				{
					if ( GetParam( PARAM_ITEM_ROUNDS ) >= 3 )
					{
						SetParam( PARAM_CYCLES_SWITCH, 1 );
					}
					ReplacementSurgeryCheck();
				}
				else
				{
					Entity doctor2 = GetDoctor( 2 );
					AnimModelComponent animationDoctor2 = doctor2.GetComponent<AnimModelComponent>();
					SpeakCharacter( doctor2, null, "BUBBLE_ELEC_PEN_USE", 2 );
					animationDoctor2.QueueAnimation( "surgery_assistant_chest_in", false, true );
					animationDoctor2.QueueAnimation( "surgery_assistant_chest_idle", true, false );
					doctor2.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1, 0, true, false );
					SwitchState( STATE_USING_ELEC_PEN_AGAIN );
				}
			}
		}

		private void UpdateStateUsingElecPenAgain()
		{
			// After the assistant time, it returns to the tool sequence while the replacement
			// switch is 0, and otherwise starts closing. Traced: after the hacksaw it returns to
			// ask for the drill; after the final drill the switch is 1, so it closes.
			if ( m_stateData.m_timeInState > GetParam( PARAM_SURGERY_ASSISTANT_DOCTOR_TIME ) )
			{
				AnesteziologistPatientCheck(13);
				MakeRandomMess();
				Entity doctor2 = GetDoctor( 2 );
				AnimModelComponent animModelDoctor2 = doctor2.GetComponent<AnimModelComponent>();
				animModelDoctor2.QueueAnimation( "surgery_assistant_chest_out", false, true );
				animModelDoctor2.QueueAnimation( "stand_idle_surgery", true, false );
				if ( m_stateData.GetProcedure().ReplacementSurgery && GetParam( PARAM_CYCLES_SWITCH ) < 1 )
				{
					ReplacementSurgeryCheck();
				}
				else
				{
					PrepareToCloseUpPatient();
				}				
			}
		}

		/// <summary>
		/// Runs once from UpdateStateUsingElecPenAgain. The surgeon starts closing and the surgery
		/// nurse heads back to the instrument table, which she reserves.
		/// </summary>
		private void PrepareToCloseUpPatient()
		{
			Entity doctor0 = GetDoctor( 0 );
			
			SpeakCharacter( doctor0, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2 );
			AnimModelComponent animModelDoctor0 = doctor0.GetComponent<AnimModelComponent>();
			animModelDoctor0.QueueAnimation( "surgery_chest_in", false, true );
			animModelDoctor0.QueueAnimation( "surgery_chest_idle", true, false );
			doctor0.GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1, 0, true, false );

			Entity nurse0 = GetNurse( 0 );
			
			TileObject inStrumentTable = GetEquipment( SURGERY_INSTRUMENTS );

			nurse0.GetComponent<WalkComponent>().SetDestination( inStrumentTable.GetDefaultUsePosition(), inStrumentTable.GetFloorIndex(), MovementType.WALKING );
			nurse0.GetComponent<UseComponent>().ReserveObject( inStrumentTable );

			SwitchState( STATE_CLOSING_UP_PATIENT );
		}

		private void UpdateStateClosingUpPatient()
		{
			// Starts the nurse's table use, until interrupted, once she arrives.
			CheckSurgeryNurseInstruments();

			Entity nurse0 = GetNurse(0);

			// Closing needs both the surgeon time to pass and the surgery nurse to be using
			// something. A nurse still walking to the table holds the procedure in this state.
			if ( m_stateData.m_timeInState > GetParam( PARAM_SURGERY_MAIN_SURGEON_TIME ) && nurse0.GetComponent<UseComponent>().IsUsing() )
			{
				AnesteziologistMachineCheck(13);
				Entity doctor0 = GetDoctor(0);
				SpeakCharacter( doctor0, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2 );
				CloseUpPatient();
				
				TileObject surgicalInstrumentTable = GetEquipment( SURGERY_INSTRUMENTS );

				// Unreserving - if stopUseId already called somewhere (ServiceScriptUsing), nothing happens
				if ( nurse0.GetComponent<UseComponent>().IsUsing( surgicalInstrumentTable ) ) 
				{
					// Frame 0 is set in both branches, so the table always ends up at frame 0 when
					// this state is left.
					nurse0.GetComponent<UseComponent>().Interrupt();
					surgicalInstrumentTable.GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );
					AnimModelComponent animModelComponent = nurse0.GetComponent<AnimModelComponent>();
					animModelComponent.PlayAnimation( "stand_look_idle", true );
				}
				else
				{
					// Reached when she is using some other object. The table's user is cleared
					// directly so the table does not stay held.
					surgicalInstrumentTable.GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );
					nurse0.LogWarning( "Surgery nurse left unreserved surgery instruments - unreserving!" );
					surgicalInstrumentTable.User = null;
				}
				//end unreserve
				SwitchState( STATE_START_END_SEQUENCE );
			}
		}

		private void UpdateStateStartEndSequence()
		{
			// After 2 seconds the lights go off and the end sequence begins.
			if (m_stateData.m_timeInState > 2)
			{
				Entity doctor0 = GetDoctor(0);
				Entity doctor2 = GetDoctor(2);				
				Entity nurse0 = GetNurse(0);
				Entity nurse1 = GetNurse(1);

				List<TileObject> surgeryLightList = MapScriptInterface.Instance.FindAllObjectWithTags( MapScriptInterface.Instance.GetRoomAt( m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>() ), new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false );
				foreach ( TileObject lightHandle in surgeryLightList )
				{
					lightHandle.SetLightEnabled( false );
				}

				TileObject scrubShlefOne = GetEquipment(SCRUBS_SHELF_ONE);
				TileObject scrubShlefTwo = GetEquipment(SCRUBS_SHELF_TWO);
				TileObject scrubShlefThree = GetEquipment(SCRUBS_SHELF_THREE);
				TileObject suctionMachine = GetEquipment( SUCTION_MACHINE );
				

				// The surgeon, assistant surgeon and surgery nurse go to scrubs shelves one to
				// three. The assistant nurse goes to the suction machine.
				doctor0.GetComponent<WalkComponent>().SetDestination(scrubShlefOne.GetDefaultUsePosition(), scrubShlefOne.GetFloorIndex(), MovementType.WALKING);
				doctor0.GetComponent<UseComponent>().ReserveObject(scrubShlefOne);				 
				doctor2.GetComponent<WalkComponent>().SetDestination( scrubShlefTwo.GetDefaultUsePosition(), scrubShlefTwo.GetFloorIndex(), MovementType.WALKING );
				doctor2.GetComponent<UseComponent>().ReserveObject( scrubShlefTwo );
				nurse0.GetComponent<WalkComponent>().SetDestination( scrubShlefThree.GetDefaultUsePosition(), scrubShlefThree.GetFloorIndex(), MovementType.WALKING);
				nurse0.GetComponent<UseComponent>().ReserveObject( scrubShlefThree );
				nurse1.GetComponent<WalkComponent>().SetDestination( suctionMachine.GetDefaultUsePosition(), suctionMachine.GetFloorIndex(), MovementType.WALKING);
				nurse1.GetComponent<UseComponent>().ReserveObject( suctionMachine);

				// Cleared so that CheckAsistantNurseWalk in the next two states reacts once to the
				// assistant nurse reaching the suction machine.
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);

				SwitchState( STATE_PART_STAFF_GOING_TO_UNDRESS );
			}
		}
		/// <summary>
		/// Starts each of the three undressing staff's shelf uses as they arrive. The transition
		/// ignores the assistant nurse.
		/// </summary>
		private void UpdateStatePartStaffGoingToUndress()
		{
			Entity doctor0 = GetDoctor(0);
			WalkComponent doctor0WalkComponent = doctor0.GetComponent<WalkComponent>();
			UseComponent doctor0UseComponent = doctor0.GetComponent<UseComponent>();
			Entity doctor2 = GetDoctor(2);
			WalkComponent doctor2WalkComponent = doctor2.GetComponent<WalkComponent>();
			UseComponent doctor2UseComponent = doctor2.GetComponent<UseComponent>();
			Entity nurse = GetNurse( SURGERY_NURSE );
			WalkComponent nurseWalkComponent = nurse.GetComponent<WalkComponent>();
			UseComponent nurseUseComponent = nurse.GetComponent<UseComponent>();

			CheckAsistantNurseWalk();

			if ( !doctor0WalkComponent.IsBusy() && !doctor0UseComponent.IsUsing() )
			{
				doctor0UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !doctor2WalkComponent.IsBusy() && !doctor2UseComponent.IsUsing() )
			{
				doctor2UseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if ( !nurseWalkComponent.IsBusy() && !nurseUseComponent.IsUsing() )
			{
				nurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if ( !doctor0WalkComponent.IsBusy() && !doctor2WalkComponent.IsBusy() && !nurseWalkComponent.IsBusy() )
			{
				SwitchState( STATE_PART_STAFF_UNDRESSING_UP );
			}	
		}


		private void UpdateStatePartStaffUndressingUp()
		{
			CheckAsistantNurseWalk();

			Entity nurse1 = GetNurse(ASSISTANT_NURSE);
			// Waits for 3 seconds and for the assistant nurse to have stopped walking. It then
			// ends the three shelf uses, restores default clothes and sends the three to sinks one
			// to three.
			if ( m_stateData.m_timeInState > 3f && !nurse1.GetComponent<WalkComponent>().IsBusy() )
			{
				Entity doctor0 = GetDoctor( SURGEON );
				doctor0.GetComponent<UseComponent>().Interrupt();

				Entity doctor2 = GetDoctor( ASSISTANT );
				doctor2.GetComponent<UseComponent>().Interrupt();

				Entity nurse0 = GetNurse( SURGERY_NURSE );
				nurse0.GetComponent<UseComponent>().Interrupt();
				
				doctor0.GetComponent<AnimModelComponent>().RevertToDefaultClothes( false );
				doctor2.GetComponent<AnimModelComponent>().RevertToDefaultClothes( false );
				nurse0.GetComponent<AnimModelComponent>().RevertToDefaultClothes( false );

				TileObject sinkOne = GetEquipment( SINK_ONE );
				TileObject sinkTwo = GetEquipment( SINK_TWO );
				TileObject sinkThree = GetEquipment( SINK_THREE );

				doctor0.GetComponent<WalkComponent>().SetDestination( sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING );
				doctor0.GetComponent<UseComponent>().ReserveObject( sinkOne );
				doctor2.GetComponent<WalkComponent>().SetDestination( sinkTwo.GetDefaultUsePosition(), sinkTwo.GetFloorIndex(), MovementType.WALKING );
				doctor2.GetComponent<UseComponent>().ReserveObject( sinkTwo );
				nurse0.GetComponent<WalkComponent>().SetDestination( sinkThree.GetDefaultUsePosition(), sinkThree.GetFloorIndex(), MovementType.WALKING );
				nurse0.GetComponent<UseComponent>().ReserveObject( sinkThree );
				// Only now does the assistant nurse start using the suction machine she reserved,
				// until interrupted.
				nurse1.GetComponent<UseComponent>().Activate( UseComponentMode.UNTIL_INTERRUPTED );
				SwitchState( STATE_PART_STAFF_GOING_TO_WASH );
			}			
		}



		/// <summary>
		/// Starts each sink use on arrival. Once all three have arrived, it ends the assistant
		/// nurse's suction machine use and sends her to the electro machine.
		/// </summary>
		private void UpdateStatePartStaffGoingToWash()
		{
			Entity doctor0 = GetDoctor( 0 );
			WalkComponent doctor0WalkComponent = doctor0.GetComponent<WalkComponent>();
			UseComponent doctor0UseComponent = doctor0.GetComponent<UseComponent>();
			Entity doctor2 = GetDoctor( 2 );
			WalkComponent doctor2WalkComponent = doctor2.GetComponent<WalkComponent>();
			UseComponent doctor2UseComponent = doctor2.GetComponent<UseComponent>();
			Entity nurse = GetNurse( 0 );
			WalkComponent nurseWalkComponent = nurse.GetComponent<WalkComponent>();
			UseComponent nurseUseComponent = nurse.GetComponent<UseComponent>();

			if ( !doctor0WalkComponent.IsBusy() && !doctor0UseComponent.IsUsing() )
			{
				doctor0UseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if ( !doctor2WalkComponent.IsBusy() && !doctor2UseComponent.IsUsing() )
			{
				doctor2UseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if ( !nurseWalkComponent.IsBusy() && !nurseUseComponent.IsUsing() )
			{
				nurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if ( !doctor0WalkComponent.IsBusy() && !doctor2WalkComponent.IsBusy() && !nurseWalkComponent.IsBusy() )
			{
				AnesteziologistMachineCheck( 13 );

				// stuff is the assistant nurse, fetched with index 1.
				Entity stuff = GetNurse( 1 );
				UseComponent stuffUseComponent =stuff.GetComponent<UseComponent>();
				stuffUseComponent.Interrupt();

				TileObject suctionMachine = GetEquipment( SUCTION_MACHINE );
				suctionMachine.GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );

				TileObject electroMachine = GetEquipment( ELECTRO_MACHINE );
				stuff.GetComponent<WalkComponent>().SetDestination( electroMachine.GetDefaultUsePosition(), electroMachine.GetFloorIndex(), MovementType.WALKING );
				stuff.GetComponent<UseComponent>().ReserveObject( electroMachine );

				// Cleared so CheckAsistantNurseWalk in UpdateStatePartStaffWashing gives her
				// arrival at the electro machine one idle animation.
				SetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0 );				
				SwitchState( STATE_PART_STAFF_WASHING );
			}
		}

		private void UpdateStatePartStaffWashing()
		{
			CheckAsistantNurseWalk();


			Entity nurse1 = GetNurse( ASSISTANT_NURSE );
			// Waits for 3 seconds and for the assistant nurse to have arrived. It then ends the
			// sink uses, starts her single electro machine use and releases the first wave of
			// staff.
			if ( m_stateData.m_timeInState > 3f && !nurse1.GetComponent<WalkComponent>().IsBusy() )
			{
				Entity doctor0 = GetDoctor( SURGEON );
				doctor0.GetComponent<UseComponent>().Interrupt();

				Entity doctor2 = GetDoctor( ASSISTANT );
				doctor2.GetComponent<UseComponent>().Interrupt();

				Entity doctor1 = GetDoctor( ANESTHESIOLOGIST );
				// The anesthesiologist's use is interrupted too, even though he is not part of
				// this washing group.
				doctor1.GetComponent<UseComponent>().Interrupt();

				Entity nurse0 = GetNurse( SURGERY_NURSE );
				nurse0.GetComponent<UseComponent>().Interrupt();
				
				nurse1.GetComponent<UseComponent>().Activate( UseComponentMode.SINGLE_USE );
				// Each of the three gets the same TWEAKABLE_SURGERY_SKILL_POINTS amount. The
				// surgeon and assistant surgeon receive it in the skill read in Activate; the
				// surgery nurse receives it in her fixed surgery skill.
				doctor0.GetComponent<EmployeeComponent>().AddSkillPoints( m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(), Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_SURGERY_SKILL_POINTS" ).Value, true );
				doctor2.GetComponent<EmployeeComponent>().AddSkillPoints( m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString(), Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_SURGERY_SKILL_POINTS" ).Value, true );
				nurse0.GetComponent<EmployeeComponent>().AddSkillPoints( "SKILL_NURSE_SPEC_MEDICAL_SURGERY", Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_SURGERY_SKILL_POINTS" ).Value, true );

				SendMessage( doctor0, new Message( Messages.DOCTOR_FINISHED_PROCEDURE ) );
				SendMessage( doctor2, new Message( Messages.DOCTOR_FINISHED_PROCEDURE ) );
				// Once these slots are nulled, the states that follow fetch only doctor 1 and
				// nurse 1.
				m_stateData.m_procedureScene.m_doctors[0] = null;
				m_stateData.m_procedureScene.m_doctors[2] = null;

				SendMessage( nurse0, new Message( Messages.NURSE_FINISHED_PROCEDURE ) );
				m_stateData.m_procedureScene.m_nurses[0] = null;

				SwitchState( STATE_WAKE_UP_PATIENT );
			}
		}


		private void UpdateStateWakeUpPatient()
		{
			Entity nurse1 = GetNurse( ASSISTANT_NURSE );
			// Waits for the assistant nurse's electro machine use to end. It then resets the
			// machine frame, sends her to the main surgeon position and has the anesthesiologist
			// wake the patient, whose respirator pose is dropped.
			if ( !nurse1.GetComponent<UseComponent>().IsBusy() )
			{
				TileObject electroMachine = GetEquipment( ELECTRO_MACHINE );
				electroMachine.GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );
				nurse1.GetComponent<WalkComponent>().SetDestination( AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition ), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );
				Entity doctor1 = GetDoctor( 1 );
				SpeakCharacter( doctor1, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2f );
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation( "lie_op_table_head", true );
				AnesteziologistPatientCheck( 13 );
				SwitchState( STATE_GOING_TO_UNCOVER_PATIENT );
			}
		}
		private void UpdateStateGoingToUncoverPatient()
		{
			Entity nurse1 = GetNurse( 1 );

			// On arrival she faces the bed and the patient answers. The cover_patient animation is
			// reused here for taking the cover off.
			if ( !nurse1.GetComponent<WalkComponent>().IsBusy() )
			{
				nurse1.GetComponent<AnimModelComponent>().SetDirection( AsssignOrientation( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition ) );
				SpeakCharacter( m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2f );
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SoundSourceComponent>().PlaySoundEvent( "SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1.0f, 3f, true, false );
				AnimModelComponent nurseAnimModelComponent = nurse1.GetComponent<AnimModelComponent>();
				nurseAnimModelComponent.QueueAnimation( "cover_patient", false, true );
				SwitchState( STATE_UNCOVER_PATIENT );
			}
		}
		private void UpdateStateUncoverPatient()
		{
			Entity nurse1 = GetNurse( 1 );

			// When that animation ends, the covers return to frame 0 and the patient goes back to
			// the plain idle pose.
			if ( nurse1.GetComponent<AnimModelComponent>().IsIdle() )
			{
				nurse1.GetComponent<AnimModelComponent>().PlayAnimation( "stand_look_idle", true );
				AnesteziologistMachineCheck( 13 );
				UnCoverPatient();
				SwitchState( STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE );
			}
		}

		private void UpdateStateTurnOffAnesteziologyMachine()
		{
			Entity doctor1 = GetDoctor( 1 );
			// Waits for the anesthesiologist's animation to be idle. It then switches the
			// anesthetic machine to frame 0 and sends him and the assistant nurse to scrubs
			// shelves one and two.
			if ( doctor1.GetComponent<AnimModelComponent>().IsIdle() )
			{
				TileObject machine = GetEquipment( ANESTHETIC_MACHINE );
				machine.GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );

				Entity nurse1 = GetNurse( ASSISTANT_NURSE );
				TileObject scrubShlefOne = GetEquipment( SCRUBS_SHELF_ONE );
				TileObject scrubsShelfTwo = GetEquipment( SCRUBS_SHELF_TWO );

				doctor1.GetComponent<WalkComponent>().SetDestination( scrubShlefOne.GetDefaultUsePosition(), scrubShlefOne.GetFloorIndex(), MovementType.WALKING );
				doctor1.GetComponent<UseComponent>().ReserveObject( scrubShlefOne );
				nurse1.GetComponent<WalkComponent>().SetDestination( scrubsShelfTwo.GetDefaultUsePosition(), scrubsShelfTwo.GetFloorIndex(), MovementType.WALKING );
				nurse1.GetComponent<UseComponent>().ReserveObject( scrubsShelfTwo );
				SwitchState( STATE_REST_STAFF_GOING_TO_UNDRESS );
			}
		}

		/// <summary>
		/// Same arrival pattern as the first wave, for the anesthesiologist and the assistant nurse
		/// only.
		/// </summary>
		private void UpdateStateRestStaffGoingToUndress()
		{
			Entity doctor1 = GetDoctor(1);
			WalkComponent doctor1WalkComponent = doctor1.GetComponent<WalkComponent>();
			UseComponent doctor1UseComponent = doctor1.GetComponent<UseComponent>();
			Entity nurse1 = GetNurse(ASSISTANT_NURSE);
			WalkComponent nurse1WalkComponent = nurse1.GetComponent<WalkComponent>();
			UseComponent nurse1UseComponent = nurse1.GetComponent<UseComponent>();

			if ( !doctor1WalkComponent.IsBusy() && !doctor1UseComponent.IsUsing() )
			{
				doctor1UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !nurse1WalkComponent.IsBusy() && !nurse1UseComponent.IsUsing() )
			{
				nurse1UseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if ( !doctor1WalkComponent.IsBusy() && !nurse1WalkComponent.IsBusy() )
			{
				SwitchState( STATE_REST_STAFF_UNDRESSING_UP );
			}
		}

		private void UpdateStateRestStaffUndressingUp()
		{
			// After 3 seconds it ends the shelf uses, restores default clothes and sends them to
			// sinks one and three.
			if ( m_stateData.m_timeInState > 3f )
			{
				Entity doctor1 = GetDoctor( ANESTHESIOLOGIST );
				doctor1.GetComponent<UseComponent>().Interrupt();

				Entity nurse1 = GetNurse( ASSISTANT_NURSE );
				nurse1.GetComponent<UseComponent>().Interrupt();
				
				doctor1.GetComponent<AnimModelComponent>().RevertToDefaultClothes( false );
				nurse1.GetComponent<AnimModelComponent>().RevertToDefaultClothes( false );

				TileObject sinkOne = GetEquipment( SINK_ONE );
				TileObject sinkThree = GetEquipment( SINK_THREE );

				doctor1.GetComponent<WalkComponent>().SetDestination( sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING );
				doctor1.GetComponent<UseComponent>().ReserveObject( sinkOne );
				nurse1.GetComponent<WalkComponent>().SetDestination( sinkThree.GetDefaultUsePosition(), sinkThree.GetFloorIndex(), MovementType.WALKING );
				nurse1.GetComponent<UseComponent>().ReserveObject( sinkThree );

				SwitchState( STATE_REST_STAFF_GOING_TO_WASH );

			}
		}

		/// <summary>
		/// Starts both sink uses on arrival and moves on when both have stopped walking.
		/// </summary>
		private void UpdateStateRestStaffGoingToWash()
		{
			Entity doctor1 = GetDoctor(1);
			WalkComponent doctor1WalkComponent = doctor1.GetComponent<WalkComponent>();
			UseComponent doctor1UseComponent = doctor1.GetComponent<UseComponent>();
			Entity nurse1 = GetNurse(ASSISTANT_NURSE);
			WalkComponent nurse1WalkComponent = nurse1.GetComponent<WalkComponent>();
			UseComponent nurse1UseComponent = nurse1.GetComponent<UseComponent>();

			if ( !doctor1WalkComponent.IsBusy() && !doctor1UseComponent.IsUsing() )
			{
				doctor1UseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if ( !nurse1WalkComponent.IsBusy() && !nurse1UseComponent.IsUsing() )
			{
				nurse1UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}

			if ( !doctor1WalkComponent.IsBusy() && !nurse1WalkComponent.IsBusy() )
			{
				SwitchState( STATE_REST_STAFF_WASHING );
			}
		}

		private void UpdateStateRestStaffWashing()
		{
			// After 3 seconds the anesthesiologist gets anesthesiology skill points and is
			// released. His doctor slot 1 is nulled.
			if ( m_stateData.m_timeInState > 3f )
			{
				Entity doctor1 = GetDoctor( ANESTHESIOLOGIST );
				doctor1.GetComponent<UseComponent>().Interrupt();
				doctor1.GetComponent<EmployeeComponent>().AddSkillPoints( "SKILL_DOC_SPEC_ANESTHESIOLOGY", Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_SURGERY_SKILL_POINTS" ).Value, true );
				SendMessage( doctor1, new Message( Messages.DOCTOR_FINISHED_PROCEDURE ) );
				m_stateData.m_procedureScene.m_doctors[1] = null;

				Entity nurse1 = GetNurse( 1 );
				nurse1.GetComponent<UseComponent>().Interrupt();
				// The assistant nurse is not released. She returns to the main surgeon position to
				// stay with the patient.
				nurse1.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
				SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
			}
		}

		private void UpdateStateAssistanNurseGoingToWait()
		{
			Entity nurse1 = GetNurse(1);
			// On arrival she faces the bed and holds a looping look-around idle.
			if ( !nurse1.GetComponent<WalkComponent>().IsBusy() )
			{
				nurse1.GetComponent<AnimModelComponent>().SetDirection( AsssignOrientation( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition ) );
				nurse1.GetComponent<AnimModelComponent>().PlayAnimation( "stand_look_idle", true );
				SwitchState( STATE_PROCEDURE_FINISHED );
			}
		}

		/// <summary>
		/// Runs once. It gives the assistant nurse patient-care skill points, releases her with a
		/// message to wait with the patient, records her as the patient's watching nurse and clears
		/// the room reservation made in Activate.
		/// </summary>
		private void UpdateStateProcedureFinished()
		{
			Entity nurse1 = GetNurse( ASSISTANT_NURSE );
			nurse1.GetComponent<EmployeeComponent>().AddSkillPoints( "SKILL_NURSE_QUALIF_PATIENT_CARE", Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_SURGERY_SKILL_POINTS" ).Value, true );
			SendMessage( nurse1, new Message( Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT ) );
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = nurse1;
			if ( m_stateData.m_procedureScene.m_room.GetEntity() != null )
			{
				m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
			}
			
			SwitchState( STATE_IDLE );
		}


		/// <summary>
		/// Equipment 0 and 1 are the top and bottom covers. Frame 1 is their covered frame, and the
		/// patient switches to the head-only lying pose.
		/// </summary>
		private void CoverPatient()
		{
			TileObject topCover = GetEquipment( 0 );
			TileObject bottomCover = GetEquipment( 1 );
			topCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
			bottomCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation( "lie_op_table_head", true );
		}

		/// <summary>
		/// Undoes CoverPatient: both covers go to frame 0 and the patient returns to the plain idle
		/// lying pose.
		/// </summary>
		private void UnCoverPatient()
		{
			TileObject topCover = GetEquipment( 0 );
			TileObject bottomCover = GetEquipment( 1 );
			topCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );
			bottomCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation( "lie_op_table_idle", true );
		}

		private void MakeHoleInPatient()
		{
			TileObject topCover = GetEquipment( 0 );
			TileObject bottomCover = GetEquipment( 1 );

			// When the main surgeon stands at HEAD_LEFT, the patient is marked hidden and the top
			// cover uses frame 3; otherwise it uses frame 2. CloseUpPatient clears the hidden mark
			// under the same condition.
			if ( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition == BedPositions.HEAD_LEFT )
			{
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = true;
				topCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 3 );
			}
			else
			{
				topCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 2 );
			}
			bottomCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );

			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation( "lie_op_table_head_respirator", true );
		}
		/// <summary>
		/// Returns both covers to frame 1 and keeps the respirator pose until
		/// UpdateStateWakeUpPatient removes it.
		/// </summary>
		private void CloseUpPatient()
		{
			TileObject topCover = GetEquipment( 0 );
			TileObject bottomCover = GetEquipment( 1 );
			if ( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition == BedPositions.HEAD_LEFT )
			{
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = false;
			}
			topCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
			bottomCover.GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation( "lie_op_table_head_respirator", true );
		}

		private void NursesIdleStateCheck()
		{
			Entity nurse0 = GetNurse(0);
			WalkComponent nurse0WalkComponent = nurse0.GetComponent<WalkComponent>();
			UseComponent nurse0UseComponent = nurse0.GetComponent<UseComponent>();
			AnimModelComponent nurse0AnimModelComponent = nurse0.GetComponent<AnimModelComponent>();

			Entity nurse1 = GetNurse(1);
			UseComponent nurse1UseComponent = nurse1.GetComponent<UseComponent>();
			AnimModelComponent nurse1AnimModelComponent = nurse1.GetComponent<AnimModelComponent>();
			WalkComponent nurse1WalkComponent = nurse1.GetComponent<WalkComponent>();

			// A nurse gets the looping stand_idle only when she is not walking, her use component
			// is not busy and her animation is idle.
			if ( !nurse0WalkComponent.IsBusy() && !nurse0UseComponent.IsBusy() && nurse0AnimModelComponent.IsIdle() ) 
			{
				nurse0AnimModelComponent.PlayAnimation( "stand_idle", true );
			}

			if ( !nurse1WalkComponent.IsBusy() && !nurse1UseComponent.IsBusy() && nurse1AnimModelComponent.IsIdle() )
			{
				nurse1AnimModelComponent.PlayAnimation( "stand_idle", true );
			}
		}

		/// <summary>
		/// Each part fires once per flag. The first turns the assistant nurse to the main surgeon's
		/// facing on arrival. The second shows an exclamation bubble once she has arrived and the
		/// patient is BeingTreated.
		/// </summary>
		private void CheckAsistantNursePreparingPatient()
		{
			Entity nurse1 = GetNurse( ASSISTANT_NURSE );
			WalkComponent nurse1WalkComponent = nurse1.GetComponent<WalkComponent>();
			AnimModelComponent nurse1AnimModelComponent = nurse1.GetComponent<AnimModelComponent>();

			if ( !nurse1WalkComponent.IsBusy() && (GetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 ) < 1 ) )
			{
				SetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1 );
				nurse1AnimModelComponent.SetDirection( AsssignOrientation( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition ) );
				nurse1AnimModelComponent.PlayAnimation( "stand_idle", true );
			}

			Entity patient0 = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent hospitalization0 = patient0.GetComponent<HospitalizationComponent>();
			if ( !nurse1WalkComponent.IsBusy() && hospitalization0.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && (GetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_2 ) < 1 ) )
			{
				SetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 1 );
				SpeakCharacter( nurse1, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2 );
			}
		}

		/// <summary>
		/// Gives the assistant nurse a single stand_idle when she stops walking. Callers reset
		/// PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 beforehand so it can fire again.
		/// </summary>
		private void CheckAsistantNurseWalk()
		{
			Entity nurse1 = GetNurse( ASSISTANT_NURSE );
			WalkComponent nurse1WalkComponent = nurse1.GetComponent<WalkComponent>();
			AnimModelComponent nurse1AnimModelComponent = nurse1.GetComponent<AnimModelComponent>();

			if ( !nurse1WalkComponent.IsBusy() && GetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 ) < 1 )
			{
				SetParam( PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1 );
				nurse1AnimModelComponent.PlayAnimation( "stand_idle", true );
			}
		}

		/// <summary>
		/// Starts the surgery nurse's use of whatever she reserved, until interrupted, once she has
		/// stopped walking and is not already using something.
		/// </summary>
		private void CheckSurgeryNurseInstruments()
		{
			Entity nurse0 = GetNurse( SURGERY_NURSE );
			WalkComponent nurse0WalkComponent = nurse0.GetComponent<WalkComponent>();
			UseComponent nurse0UseComponent = nurse0.GetComponent<UseComponent>();

			if ( !nurse0WalkComponent.IsBusy() && !nurse0UseComponent.IsUsing() )
			{
				nurse0UseComponent.Activate( UseComponentMode.UNTIL_INTERRUPTED );
			}
		}

		/// <summary>
		/// Picks the request bubble from PARAM_ITEM_ROUNDS without changing it: 0 asks for the
		/// hacksaw, 1 for the drill, 2 for the prosthesis, and 3 or more shows nothing.
		/// </summary>
		private void CheckPleaseBubble()
		{
			Entity doctor0 = GetDoctor(0);
		

			if ( GetParam( PARAM_ITEM_ROUNDS ) < 1 )
			{
				SpeakCharacter( doctor0, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_HACKSAW_PLEASE", 2 );
			}
			else if ( GetParam( PARAM_ITEM_ROUNDS ) < 2 )
			{
				SpeakCharacter( doctor0, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_DRILL_PLEASE", 2 );
			}
			else if ( GetParam( PARAM_ITEM_ROUNDS ) < 3 )
			{
				SpeakCharacter( doctor0, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_PROSTHESIS_PLEASE", 2 );
			}
		}

		/// <summary>
		/// Shows the matching use bubble and advances PARAM_ITEM_ROUNDS by one: 0 to 1 for the
		/// hacksaw, 1 to 2 for the drill, 2 to 3 for the prosthesis. At 3 it does nothing.
		/// </summary>
		private void CheckUseBubble()
		{
			Entity doctor0 = GetDoctor( 0 );

			if ( GetParam( PARAM_ITEM_ROUNDS ) < 1 )
			{
				SetParam( PARAM_ITEM_ROUNDS, 1 );
				SpeakCharacter( doctor0, null, "BUBBLE_HACKSAW_USE", 2 );
			}
			else if ( GetParam( PARAM_ITEM_ROUNDS ) < 2 )
			{
				SetParam( PARAM_ITEM_ROUNDS, 2 );
				SpeakCharacter( doctor0, null, "BUBBLE_DRILL_USE", 2 );
			}
			else if ( GetParam( PARAM_ITEM_ROUNDS ) < 3 )
			{
				SpeakCharacter( doctor0, null, "BUBBLE_PROSTHESIS_USE", 2 );
				SetParam( PARAM_ITEM_ROUNDS, 3 );
			}
		}
		private void MakeRandomMess()
		{
			// Unity's int Random.Range excludes the upper bound, so this picks a value from 1 to 8
			// inclusive, cast to BedPositions. The blood is added at that bed position converted
			// to a tile.
			BedPositions randomMess = ( BedPositions )Random.Range( 1, 9 );
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood( AsssignPosition( randomMess ).ToVector2i(false), true );
		}

		/// <summary>
		/// True only after UpdateStateProcedureFinished has moved the script to STATE_IDLE, or
		/// whenever the state holds STATE_IDLE.
		/// </summary>
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
