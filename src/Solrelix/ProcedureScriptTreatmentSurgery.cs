/*
 * Runs a scripted surgery scene as a state machine keyed by strings. Activate takes over two
 * nurses and three doctors, stores skill-based durations, reserves the room and enters the first
 * state. ScriptUpdate then calls one state handler per tick. Each handler checks whether staff are
 * walking, using an object or animating, and moves on once the people it waits for have arrived,
 * finished an animation or spent long enough in the state. The chain runs from washing and
 * dressing through anesthesia, instrument handoffs and closing up. It then releases the staff in
 * two groups and leaves the assistant nurse with the patient before returning to STATE_IDLE. Float
 * params stored with SetParam hold both the durations and one-shot latch flags shared between
 * handlers.
 */
namespace Solrelix
{
    using System.Collections.Generic;
    using GLib;

	/// <summary>
	/// A ProcedureScript subclass whose per-tick work is chosen by comparing m_stateData.m_state
	/// with the STATE_ constants below. Every handler advances by passing the next constant to
	/// SwitchState, so the order of states is set by those calls, not by the order in which the
	/// constants are declared.
	/// </summary>
	public class ProcedureScriptTreatmentSurgery : ProcedureScript
    {
        /// <summary>
        /// ScriptUpdate has no branch for this value, so a script in this state only keeps adding
        /// to m_timeInState. UpdateStateProcedureFinished is the handler that switches to it, and
        /// IsIdle reports true only for it.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        /// <summary>
        /// The state values are compared as strings with ==, so a handler runs only when the stored
        /// text matches a constant's value exactly. A value need not repeat its constant's name, as
        /// STATE_GIVING_SCALPEL shows.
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
        /// <summary>
        /// From here on, all five staff work from bed positions and machines. Later states fire on
        /// animation completion or on timers taken from the duration params, not only on walking.
        /// </summary>
        public const string STATE_STAFF_GOING_TO_POSITIONS = "STAFF_GOING_TO_POSITIONS";
        public const string STATE_ANESTHEZIOLOGY_MACHINE_PREPARE = "ANESTHEZIOLOGY_MACHINE_PREPARE";
        public const string STATE_ANESTHEZIOLOGY_MACHINE_START = "ANESTHEZIOLOGY_MACHINE_START";
        public const string STATE_ANESTHEZIOLOGY_PREPARE_PATIENT = "ANESTHEZIOLOGY_PREPARE_PATIENT";
        public const string STATE_GIVING_SCALPEL = "GIVING_SCALPEL_IN";
        public const string STATE_CUTTING_PATIENT = "CUTTING_PATIENT";
        public const string STATE_GIVING_MEDICAL_CLAMPS = "GIVING_MEDICAL_CLAMPS";
        public const string STATE_USING_MEDICAL_CLAMPS = "USING_MEDICAL_CLAMPS";
        public const string STATE_GOING_WITH_ELEC_PEN = "GOING_WITH_ELEC_PEN";
        public const string STATE_GIVING_ELEC_PEN = "STATE_GIVING_ELEC_PEN";
        public const string STATE_USING_ELEC_PEN = "USING_ELEC_PEN";
        public const string STATE_USING_SUCTION_PEN_MACHINE = "USING_SUCTION_PEN_MACHINE";
        public const string STATE_GOING_WITH_SUCTION_PEN = "GOING_WITH_SUCTION_PEN";
        public const string STATE_GIVING_SUCTION_PEN = "GIVING_SUCTION_PEN";
        public const string STATE_USING_SUCTION_PEN = "USING_SUCTION_PEN";
        public const string STATE_USING_ELEC_PEN_AGAIN = "USING_ELEC_PEN_AGAIN";
        public const string STATE_CLOSING_UP_PATIENT = "CLOSING_UP_PATIENT";
        /// <summary>
        /// Start of the end sequence. The surgeon, assistant surgeon and surgery nurse undress,
        /// wash and are released first (the PART_STAFF states). Then the patient is woken and
        /// uncovered, and the anesthesiologist and assistant nurse follow (the REST_STAFF states).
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
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

        /// <summary>
        /// Equipment slot indices passed to GetEquipment. Slots 0 and 1 are not named: they are
        /// used as literal numbers by CoverPatient, UnCoverPatient, MakeHoleInPatient and
        /// CloseUpPatient, and slot 0 also supplies the floor index for bed positions. The named
        /// slots here begin at 2.
        /// </summary>
        private const int SINK_ONE = 2;
        private const int SINK_TWO = 3;
        private const int SINK_THREE = 4;
        /// <summary>
        /// The three scrubs shelves are visited twice: by the nurses before they prepare, and by
        /// the doctors before they dress. In the end sequence the surgeon, assistant surgeon and
        /// surgery nurse are sent to them again.
        /// </summary>
        private const int SCRUBS_SHELF_ONE = 5;
        private const int SCRUBS_SHELF_TWO = 6;
        private const int SCRUBS_SHELF_THREE = 7;
        private const int WARMING_CABINET = 8;
        private const int EQUIPMENT_CABINET = 9;
        private const int SURGERY_INSTRUMENTS = 10;
        /// <summary>
        /// The assistant nurse walks here and uses this machine during the clamps step. She returns
        /// to it near the end and uses it once more before the patient is woken.
        /// </summary>
        private const int ELECTRO_MACHINE = 11;
        /// <summary>
        /// Fallback only. UpdateStateDoctorsDressingUp first searches the room for the object
        /// tagged stool that is closest to the anesthetic machine, and uses this slot only if that
        /// search is skipped or finds nothing.
        /// </summary>
        private const int STOOL = 12;
        private const int ANESTHETIC_MACHINE = 13;
        private const int DEFIBBRILATOR = 14;
        private const int SUCTION_MACHINE = 15;

        /// <summary>
        /// Indices into the script's float parameter store. Indices 0 to 3 hold the skill levels
        /// read in Activate. Indices 10 to 12 hold durations compared against m_timeInState, in the
        /// same units as deltaTime. Indices 4 to 9 are latch flags: an action runs only while the
        /// flag is below 1.0, then sets it to 1 so later ticks skip it, and some other step sets it
        /// back to 0 to re-arm it.
        /// </summary>
        private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL = 0;
        private const int PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL = 1;
        private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL = 2;
        private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL = 3;
        /// <summary>
        /// Flags 4 to 6 are latched once each in UpdateStateStaffGoingToPositions, so each doctor's
        /// pose and facing there is applied a single time. Nothing in this class sets them back to
        /// 0.
        /// </summary>
        private const int PARAM_MAIN_SURGEON_CHECK = 4;
        private const int PARAM_ASSISTANT_SURGEON_CHECK = 5;
        private const int PARAM_ANESTHEZIOLOGIST_CHECK = 6;
        /// <summary>
        /// Shared by two states. It is latched in UpdateStateNursesGoingToWashHands and cleared to
        /// 0 when that state ends, which lets UpdateStateStaffGoingToPositions latch it again for
        /// the surgery nurse's pose.
        /// </summary>
        private const int PARAM_SURGERY_NURSE_CHECK = 7;
        /// <summary>
        /// Re-armed to 0 before assistant-nurse walks: at the end of NursesGoingToWashHands and in
        /// AnestheziologyPatientPrepare, GivingElecPen, StartEndSequence and PartStaffGoingToWash.
        /// It is latched by CheckAsistantNursePreparingPatient and CheckAsistantNurseWalk, so each
        /// re-arm allows one stand_idle on her next arrival.
        /// </summary>
        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 = 8;
        /// <summary>
        /// Latched only by CheckAsistantNursePreparingPatient, which uses it to show the
        /// exclamation bubble once. It is cleared in UpdateStateAnestheziologyPatientPrepare.
        /// </summary>
        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2 = 9;
        private const int PARAM_SURGERY_MAIN_SURGEON_TIME = 10;
        private const int PARAM_SURGERY_ASSISTANT_DOCTOR_TIME = 11;
        private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME = 12;

        /// <summary>
        /// Role indices for GetDoctor and for RequiredDoctorQualifications. The same numbers appear
        /// as literal indices when m_doctors entries are cleared: 0 and 2 in
        /// UpdateStatePartStaffWashing, and 1 in UpdateStateRestStaffWashing.
        /// </summary>
        private const int SURGEON = 0;
        private const int ANESTHESIOLOGIST = 1;
        private const int ASSISTANT = 2;

        /// <summary>
        /// Role indices for GetNurse. These index a separate list from the doctor constants, so
        /// their overlap with SURGEON and ANESTHESIOLOGIST carries no meaning. Entry 0 of m_nurses
        /// is cleared when the surgery nurse is released.
        /// </summary>
        private const int SURGERY_NURSE = 0;
        private const int ASSISTANT_NURSE = 1;

        /// <summary>
        /// Adds deltaTime to m_timeInState before dispatching, so a handler that reads the timer on
        /// this tick already includes the current frame. The else-if chain runs at most one handler
        /// per tick; if that handler switches state, the new state's handler first runs on the next
        /// tick.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            this.m_stateData.m_timeInState += deltaTime;

            if (this.m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS)
            {
                this.UpdateStateNursesGoingToWashHands();
            }
            else if (this.m_stateData.m_state == STATE_NURSES_WASHING_HANDS)
            {
                this.UpdateStateNursesWashingHands();
            }
            else if (this.m_stateData.m_state == STATE_NURSES_GOING_TO_PPEPARE)
            {
                this.UpdateStateNursesGoingToPrepare();
            }
            else if (this.m_stateData.m_state == STATE_NURSES_PPEPARIRNG)
            {
                this.UpdateStateNursesPreparing();
            }
            else if (this.m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT)
            {
                this.UpdateStateNursesGoingToPreparePatient();
            }
            else if (this.m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT)
            {
                this.UpdateStateNursesPreparingPatient();
            }
            else if (this.m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS)
            {
                this.UpdateStateDoctorsGoingToWashHands();
            }
            else if (this.m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS)
            {
                this.UpdateStateDoctorsWashingHands();
            }
            else if (this.m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS)
            {
                this.UpdateStateDoctorsGoingToDress();
            }
            else if (this.m_stateData.m_state == STATE_DOCTORS_DRESSING_UP)
            {
                this.UpdateStateDoctorsDressingUp();
            }
            else if (this.m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS)
            {
                this.UpdateStateStaffGoingToPositions();
            }
            else if (this.m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE)
            {
                this.UpdateStateAnestheziologyMachinePrepare();
            }
            else if (this.m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START)
            {
                this.UpdateStateAnestheziologyMachineStart();
            }
            else if (this.m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT)
            {
                this.UpdateStateAnestheziologyPatientPrepare();
            }
            else if (this.m_stateData.m_state == STATE_GIVING_SCALPEL)
            {
                this.UpdateStateGivingScalpel();
            }
            else if (this.m_stateData.m_state == STATE_CUTTING_PATIENT)
            {
                this.UpdateStateCuttingPatient();
            }
            else if (this.m_stateData.m_state == STATE_GIVING_MEDICAL_CLAMPS)
            {
                this.UpdateStateGivingMedicalClamps();
            }
            else if (this.m_stateData.m_state == STATE_USING_MEDICAL_CLAMPS)
            {
                this.UpdateStateUsingMedicalClamps();
            }
            else if (this.m_stateData.m_state == STATE_GOING_WITH_ELEC_PEN)
            {
                this.UpdateStateGoingWithElecPen();
            }
            else if (this.m_stateData.m_state == STATE_GIVING_ELEC_PEN)
            {
                this.UpdateStateGivingElecPen();
            }
            else if (this.m_stateData.m_state == STATE_USING_ELEC_PEN)
            {
                this.UpdateStateUsingElecPen();
            }
            else if (this.m_stateData.m_state == STATE_USING_SUCTION_PEN_MACHINE)
            {
                this.UpdateStateUsingSuctionPenMachine();
            }
            else if (this.m_stateData.m_state == STATE_GOING_WITH_SUCTION_PEN)
            {
                this.UpdateStateGoingWithSuctionPen();
            }
            else if (this.m_stateData.m_state == STATE_GIVING_SUCTION_PEN)
            {
                this.UpdateStateGivingSuctionPen();
            }
            else if (this.m_stateData.m_state == STATE_USING_SUCTION_PEN)
            {
                this.UpdateStateUsingSuctionPen();
            }
            else if (this.m_stateData.m_state == STATE_USING_ELEC_PEN_AGAIN)
            {
                this.UpdateStateUsingElecPenAgain();
            }
            else if (this.m_stateData.m_state == STATE_CLOSING_UP_PATIENT)
            {
                this.UpdateStateClosingUpPatient();
            }
            else if (this.m_stateData.m_state == STATE_START_END_SEQUENCE)
            {
                this.UpdateStateStartEndSequence();
            }
            else if (this.m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS)
            {
                this.UpdateStatePartStaffGoingToUndress();
            }
            else if (this.m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP)
            {
                this.UpdateStatePartStaffUndressingUp();
            }
            else if (this.m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH)
            {
                this.UpdateStatePartStaffGoingToWash();
            }
            else if (this.m_stateData.m_state == STATE_PART_STAFF_WASHING)
            {
                this.UpdateStatePartStaffWashing();
            }
            else if (this.m_stateData.m_state == STATE_WAKE_UP_PATIENT)
            {
                this.UpdateStateWakeUpPatient();
            }
            else if (this.m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT)
            {
                this.UpdateStateGoingToUncoverPatient();
            }
            else if (this.m_stateData.m_state == STATE_UNCOVER_PATIENT)
            {
                this.UpdateStateUncoverPatient();
            }
            else if (this.m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE)
            {
                this.UpdateStateTurnOffAnesteziologyMachine();
            }
            else if (this.m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS)
            {
                this.UpdateStateRestStaffGoingToUndress();
            }
            else if (this.m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP)
            {
                this.UpdateStateRestStaffUndressingUp();
            }
            else if (this.m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH)
            {
                this.UpdateStateRestStaffGoingToWash();
            }
            else if (this.m_stateData.m_state == STATE_REST_STAFF_WASHING)
            {
                this.UpdateStateRestStaffWashing();
            }
            else if (this.m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT)
            {
                this.UpdateStateAssistanNurseGoingToWait();
            }
            else if (this.m_stateData.m_state == STATE_PROCEDURE_FINISHED)
            {
                this.UpdateStateProcedureFinished();
            }
        }

        /// <summary>
        /// Starts the procedure. It sends the override message to all five staff, sends both nurses
        /// to sinks, stores skill levels and action times, marks the room as reserved by this
        /// script, records the employee level and statistics, and finally enters the first state.
        /// The params written here are read by later handlers, so this must run before ScriptUpdate
        /// does any work.
        /// </summary>
        public override void Activate()
        {
            Entity mainSurgeon = this.GetDoctor(SURGEON);
            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);

            // Each doctor gets the override message before any walk or reserve order in this
            // script is given to them. The nurses get theirs just below, before they are sent to
            // the sinks.
            this.SendMessage(mainSurgeon, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            this.SendMessage(asistantSurgeon, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            this.SendMessage(anesteziologist, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            Entity asistantSurgeryNurse = this.GetNurse(ASSISTANT_NURSE);

            this.SendMessage(surgeryNurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            this.SendMessage(asistantSurgeryNurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            TileObject surgeryNurseLocation = this.GetEquipment(SINK_ONE);
            // The assistant nurse is sent to slot 3, the same index as SINK_TWO, while the surgery
            // nurse takes SINK_ONE. Each reserves her sink here; the use itself is started by
            // UpdateStateNursesGoingToWashHands once she has stopped walking.
            TileObject asistantSurgeryNurseLocation = this.GetEquipment(3);

            surgeryNurse.GetComponent<WalkComponent>().SetDestination(surgeryNurseLocation.GetDefaultUsePosition(), surgeryNurseLocation.GetFloorIndex(), MovementType.WALKING);
            surgeryNurse.GetComponent<UseComponent>().ReserveObject(surgeryNurseLocation);

            asistantSurgeryNurse.GetComponent<WalkComponent>().SetDestination(asistantSurgeryNurseLocation.GetDefaultUsePosition(), asistantSurgeryNurseLocation.GetFloorIndex(), MovementType.WALKING);
            asistantSurgeryNurse.GetComponent<UseComponent>().ReserveObject(asistantSurgeryNurseLocation);

            // For both surgeons, the skill key is the DatabaseID of the procedure's required
            // doctor qualification at the doctor's role index. The anesthesiologist and the
            // surgery nurse use fixed skill keys instead.
            float skillLevelMainSurgeon = mainSurgeon.GetComponent<EmployeeComponent>().GetSkillLevel(this.m_stateData.GetProcedure().RequiredDoctorQualifications[SURGEON].Entry.DatabaseID.ToString());
            this.SetParam(PARAM_PROCEDURE_MAIN_SURGEON_SKILL, skillLevelMainSurgeon);

            float skillLevelAsistant = asistantSurgeon.GetComponent<EmployeeComponent>().GetSkillLevel(this.m_stateData.GetProcedure().RequiredDoctorQualifications[ASSISTANT].Entry.DatabaseID.ToString());
            this.SetParam(PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL, skillLevelAsistant);

            float skillLevelAnestheziologist = anesteziologist.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_SPEC_ANESTHESIOLOGY");
            this.SetParam(PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL, skillLevelAnestheziologist);

            float skillLevelSurgeryNurse = surgeryNurse.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
            this.SetParam(PARAM_PROCEDURE_SURGERY_NURSE_SKILL, skillLevelSurgeryNurse);

            // Durations come from GetActionTime, given the staff member, the value 10 for the main
            // surgeon or 8 for the other two, and the skill level just read. The surgeon's time
            // gates the cutting and both pen states. The assistant's time gates clamps, suction
            // and closing. The anesthesiologist's time gates machine preparation.
            this.SetParam(PARAM_SURGERY_MAIN_SURGEON_TIME, GetActionTime(mainSurgeon, 10, skillLevelMainSurgeon));
            this.SetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME, GetActionTime(asistantSurgeon, 8, skillLevelAsistant));
            this.SetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime(anesteziologist, 8, skillLevelAnestheziologist));

            // The room's persistent data is marked as reserved by this script.
            // UpdateStateProcedureFinished clears it behind the same null check, so a missing room
            // entity skips both the set and the clear.
            if (this.m_stateData.m_procedureScene.m_room.GetEntity() != null)
            {
                this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this;
            }

            // Read straight from the scene's doctor list at index 0, the same index as SURGEON,
            // taking the level of the employee's second specialization.
            this.m_stateData.m_employeeLevel = this.m_stateData.m_procedureScene.m_doctors[0].GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2.m_level;

            this.AddSurgeryStatistics();

            this.SwitchState(STATE_NURSES_GOING_TO_WASH_HANDS);
        }

        /// <summary>
        /// Each nurse starts a single use of her reserved sink once she has stopped walking. The
        /// latch flags keep a finished single use from being restarted while the other nurse is
        /// still walking. The state ends when neither nurse is walking, and both flags are cleared
        /// so later states can use them again.
        /// </summary>
        private void UpdateStateNursesGoingToWashHands()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurse.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1.0f)
            {
                this.SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                surgeryNurseUse.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!assistantNurseWalk.IsBusy() && !assistantNurseUse.IsUsing() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1.0f)
            {
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                assistantNurseUse.Activate(UseComponentMode.SINGLE_USE);
            }

            this.NursesIdleStateCheck();

            // This check can pass on the same tick the uses were started. The next state therefore
            // waits on UseComponent.IsBusy, not on walking, to know when washing is over.
            if (!surgeryNurseWalk.IsBusy() && !assistantNurseWalk.IsBusy())
            {
                this.SetParam(PARAM_SURGERY_NURSE_CHECK, 0);
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                this.SwitchState(STATE_NURSES_WASHING_HANDS);
            }
        }

        /// <summary>
        /// Waits until neither nurse's UseComponent reports busy, meaning both sink uses have
        /// ended. It then sends the surgery nurse to scrubs shelf one and the assistant nurse to
        /// shelf two, reserving each shelf for the next state.
        /// </summary>
        private void UpdateStateNursesWashingHands()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            this.NursesIdleStateCheck();

            if (!surgeryNurseUse.IsBusy() && !assistantNurseUse.IsBusy())
            {
                TileObject location = this.GetEquipment(SCRUBS_SHELF_ONE);
                TileObject location2 = this.GetEquipment(SCRUBS_SHELF_TWO);
                surgeryNurse.GetComponent<WalkComponent>().SetDestination(location.GetDefaultUsePosition(), location.GetFloorIndex(), MovementType.WALKING);
                surgeryNurse.GetComponent<UseComponent>().ReserveObject(location);

                assistantNurse.GetComponent<WalkComponent>().SetDestination(location2.GetDefaultUsePosition(), location2.GetFloorIndex(), MovementType.WALKING);
                assistantNurse.GetComponent<UseComponent>().ReserveObject(location2);

                this.SwitchState(STATE_NURSES_GOING_TO_PPEPARE);
            }
        }

        /// <summary>
        /// Same arrive-then-use pattern as the wash step, at the scrubs shelves, but with no latch:
        /// a nurse who is not walking and not using is told to start again on any tick. The state
        /// ends once neither is walking.
        /// </summary>
        private void UpdateStateNursesGoingToPrepare()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurse.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing())
            {
                surgeryNurseUse.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!assistantNurseWalk.IsBusy() && !assistantNurseUse.IsUsing())
            {
                assistantNurseUse.Activate(UseComponentMode.SINGLE_USE);
            }

            this.NursesIdleStateCheck();

            if (!surgeryNurseWalk.IsBusy() && !assistantNurseWalk.IsBusy())
            {
                this.SwitchState(STATE_NURSES_PPEPARIRNG);
            }
        }

        /// <summary>
        /// Once neither nurse is using her shelf, the surgery nurse goes to the equipment cabinet
        /// and the assistant nurse to the warming cabinet, each reserving her target. Both are
        /// re-dressed here, before they walk: surgery nurse in surgeon clothing, assistant nurse in
        /// scrubs.
        /// </summary>
        private void UpdateStateNursesPreparing()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            this.NursesIdleStateCheck();

            if (!surgeryNurseUse.IsUsing() && !assistantNurseUse.IsUsing())
            {
                TileObject location = this.GetEquipment(EQUIPMENT_CABINET);
                TileObject location2 = this.GetEquipment(WARMING_CABINET);
                surgeryNurse.GetComponent<WalkComponent>().SetDestination(location.GetDefaultUsePosition(), location.GetFloorIndex(), MovementType.WALKING);
                surgeryNurse.GetComponent<UseComponent>().ReserveObject(location);

                // The dress-code colour is read from the surgery nurse's own department under the
                // surgery category and applied to both nurses. UpdateStateDoctorsDressingUp reads
                // it the same way for the doctors.
                GameDBColor loadedDressCodeColor = surgeryNurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                surgeryNurse.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, loadedDressCodeColor, DressLevel.FULL);
                assistantNurse.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, loadedDressCodeColor, DressLevel.FULL);

                assistantNurse.GetComponent<WalkComponent>().SetDestination(location2.GetDefaultUsePosition(), location2.GetFloorIndex(), MovementType.WALKING);
                assistantNurse.GetComponent<UseComponent>().ReserveObject(location2);

                this.SwitchState(STATE_NURSES_GOING_TO_PREPARE_PATIENT);
            }
        }

        /// <summary>
        /// Arrive-then-use at the two cabinets, again without a latch, with idle poses kept up by
        /// NursesIdleStateCheck. The state ends when neither nurse is walking.
        /// </summary>
        private void UpdateStateNursesGoingToPreparePatient()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurse.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing())
            {
                surgeryNurseUse.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!assistantNurseWalk.IsBusy() && !assistantNurseUse.IsUsing())
            {
                assistantNurseUse.Activate(UseComponentMode.SINGLE_USE);
            }

            this.NursesIdleStateCheck();

            if (!surgeryNurseWalk.IsBusy() && !assistantNurseWalk.IsBusy())
            {
                this.SwitchState(STATE_NURSES_PPEPARIRNG_PATIENT);
            }
        }

        /// <summary>
        /// When both cabinet uses are over, the doctors are sent to the sinks and the surgery nurse
        /// to the reserved surgery instruments. The assistant nurse walks to the bed position named
        /// MainSurgeonPosition with no reservation. Her arrival is handled by
        /// CheckAsistantNursePreparingPatient in the next state, not by a walk check here.
        /// </summary>
        private void UpdateStateNursesPreparingPatient()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            this.NursesIdleStateCheck();

            if (!surgeryNurseUse.IsUsing() && !assistantNurseUse.IsUsing())
            {
                this.CallDoctors();

                TileObject location = this.GetEquipment(SURGERY_INSTRUMENTS);
                surgeryNurse.GetComponent<WalkComponent>().SetDestination(location.GetDefaultUsePosition(), location.GetFloorIndex(), MovementType.WALKING);
                surgeryNurse.GetComponent<UseComponent>().ReserveObject(location);

                // Bed positions are turned into a destination by AsssignPosition, and slot 0's
                // floor index is used, so the staff walk to the floor where slot 0 stands. The
                // same pairing is used for every bed-position walk in this class.
                assistantNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                this.SwitchState(STATE_DOCTORS_GOING_TO_WASH_HANDS);
            }
        }

        /// <summary>
        /// Sends the surgeon to SINK_ONE, the assistant surgeon to SINK_TWO and the
        /// anesthesiologist to SINK_THREE, reserving each sink. The uses are started later, in
        /// UpdateStateDoctorsGoingToWashHands, once each doctor has stopped walking.
        /// </summary>
        private void CallDoctors()
        {
            Entity mainSurgeon = this.GetDoctor(SURGEON);
            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);

            TileObject location = this.GetEquipment(SINK_ONE);
            TileObject location2 = this.GetEquipment(SINK_TWO);
            TileObject location3 = this.GetEquipment(SINK_THREE);

            mainSurgeon.GetComponent<WalkComponent>().SetDestination(location.GetDefaultUsePosition(), location.GetFloorIndex(), MovementType.WALKING);
            mainSurgeon.GetComponent<UseComponent>().ReserveObject(location);

            asistantSurgeon.GetComponent<WalkComponent>().SetDestination(location2.GetDefaultUsePosition(), location2.GetFloorIndex(), MovementType.WALKING);
            asistantSurgeon.GetComponent<UseComponent>().ReserveObject(location2);

            anesteziologist.GetComponent<WalkComponent>().SetDestination(location3.GetDefaultUsePosition(), location3.GetFloorIndex(), MovementType.WALKING);
            anesteziologist.GetComponent<UseComponent>().ReserveObject(location3);
        }

        /// <summary>
        /// Starts UNTIL_INTERRUPTED uses for the three doctors at their sinks and for the surgery
        /// nurse at the instruments. Each use runs until a later Interrupt call. The assistant
        /// nurse is not in the exit condition; the helper called first handles her.
        /// </summary>
        private void UpdateStateDoctorsGoingToWashHands()
        {
            this.CheckAsistantNursePreparingPatient();

            Entity mainSurgeon = this.GetDoctor(SURGEON);
            WalkComponent mainSurgeonWalk = mainSurgeon.GetComponent<WalkComponent>();
            UseComponent mainSurgeonUse = mainSurgeon.GetComponent<UseComponent>();

            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            WalkComponent asistantSurgeonWalk = asistantSurgeon.GetComponent<WalkComponent>();
            UseComponent asistantSurgeonUse = asistantSurgeon.GetComponent<UseComponent>();

            Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anesteziologistWalk = anesteziologist.GetComponent<WalkComponent>();
            UseComponent anesteziologistUse = anesteziologist.GetComponent<UseComponent>();

            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurse.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            if (!mainSurgeonWalk.IsBusy() && !mainSurgeonUse.IsUsing())
            {
                mainSurgeonUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!asistantSurgeonWalk.IsBusy() && !asistantSurgeonUse.IsUsing())
            {
                asistantSurgeonUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!anesteziologistWalk.IsBusy() && !anesteziologistUse.IsUsing())
            {
                anesteziologistUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing())
            {
                surgeryNurse.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                surgeryNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent patientHospitalization = patient.GetComponent<HospitalizationComponent>();  
            // Leaves only when the three doctors and the surgery nurse have all stopped walking
            // and the patient's hospitalization state is BeingTreated. Until the patient reaches
            // that state, the script stays here even if everyone has arrived.
            if (!mainSurgeonWalk.IsBusy() && !asistantSurgeonWalk.IsBusy() && !anesteziologistWalk.IsBusy() && !surgeryNurseWalk.IsBusy()
                && patientHospitalization.m_state.m_hospitalizationState == HospitalizationState.BeingTreated)
            {
                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
                AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
                // The assistant nurse's cover_patient animation is queued here. The next state
                // waits for her to go idle before it switches the bed equipment and patient pose
                // with CoverPatient.
                assistantNurseAnimModel.QueueAnimation("cover_patient", false, true);
                this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1f, 3.0f, true, false);

                this.SwitchState(STATE_DOCTORS_WASHING_HANDS);
            }
        }

        /// <summary>
        /// When the assistant nurse's cover animation has finished, it covers the patient and moves
        /// the surgeon on from the sink: it interrupts his use and sends him to scrubs shelf one.
        /// After more than 3.0 in the state, the other two doctors are interrupted and sent to
        /// shelves two and three, and the state ends. The surgeon's move depends on the animation,
        /// not on that timer.
        /// </summary>
        private void UpdateStateDoctorsWashingHands()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
            if (assistantNurseAnimModel.IsIdle())
            {
                this.CoverPatient();
                assistantNurseAnimModel.PlayAnimation("stand_look_idle");

                Entity mainSurgeon = this.GetDoctor(SURGEON);
                mainSurgeon.GetComponent<UseComponent>().Interrupt();
                TileObject location = this.GetEquipment(SCRUBS_SHELF_ONE);
                mainSurgeon.GetComponent<WalkComponent>().SetDestination(location.GetDefaultUsePosition(), location.GetFloorIndex(), MovementType.WALKING);
                mainSurgeon.GetComponent<UseComponent>().ReserveObject(location);
            }

            if (this.m_stateData.m_timeInState > 3.0f)
            {
                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                asistantSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);
                anesteziologist.GetComponent<UseComponent>().Interrupt();

                TileObject location = this.GetEquipment(SCRUBS_SHELF_TWO);
                TileObject location2 = this.GetEquipment(SCRUBS_SHELF_THREE);
                asistantSurgeon.GetComponent<WalkComponent>().SetDestination(location.GetDefaultUsePosition(), location.GetFloorIndex(), MovementType.WALKING);
                asistantSurgeon.GetComponent<UseComponent>().ReserveObject(location);

                anesteziologist.GetComponent<WalkComponent>().SetDestination(location2.GetDefaultUsePosition(), location2.GetFloorIndex(), MovementType.WALKING);
                anesteziologist.GetComponent<UseComponent>().ReserveObject(location2);

                this.SwitchState(STATE_DOCTORS_GOING_TO_DRESS);
            }
        }

        /// <summary>
        /// If the surgery nurse is still using the instruments, her use is interrupted, the
        /// instruments are forced to frame 1, and she plays a sound and a look-around pose. IsUsing
        /// is tested with the instruments object, so after the interrupt this block does not fire
        /// again. The doctors then follow the usual arrive-then-use pattern at the shelves.
        /// </summary>
        private void UpdateStateDoctorsGoingToDress()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);

            UseComponent nurseSurgeryUse = surgeryNurse.GetComponent<UseComponent>();
            TileObject nurseSurgeryToompUse = this.GetEquipment(SURGERY_INSTRUMENTS);
            if (nurseSurgeryUse.IsUsing(nurseSurgeryToompUse))
            {
                nurseSurgeryUse.Interrupt();

                nurseSurgeryToompUse.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

                AnimModelComponent surgeyNurseAnimModel = surgeryNurse.GetComponent<AnimModelComponent>();
                surgeryNurse.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                surgeyNurseAnimModel.PlayAnimation("stand_look_idle");
            }

            Entity mainSurgeon = this.GetDoctor(SURGEON);
            WalkComponent mainSurgeonWalk = mainSurgeon.GetComponent<WalkComponent>();
            UseComponent mainSurgeonUse = mainSurgeon.GetComponent<UseComponent>();

            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            WalkComponent asistantSurgeonWalk = asistantSurgeon.GetComponent<WalkComponent>();
            UseComponent asistantSurgeonUse = asistantSurgeon.GetComponent<UseComponent>();

            Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anesteziologistWalk = anesteziologist.GetComponent<WalkComponent>();
            UseComponent anesteziologistUse = anesteziologist.GetComponent<UseComponent>();


            if (!mainSurgeonWalk.IsBusy() && !mainSurgeonUse.IsUsing())
            {
                mainSurgeonUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!asistantSurgeonWalk.IsBusy() && !asistantSurgeonUse.IsUsing())
            {
                asistantSurgeonUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!anesteziologistWalk.IsBusy() && !anesteziologistUse.IsUsing())
            {
                anesteziologistUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            // Only the doctors' walking is checked. The dressing time itself is counted in the
            // next state, so uses that start on this tick still get the full wait.
            if (!mainSurgeonWalk.IsBusy() && !asistantSurgeonWalk.IsBusy() && !anesteziologistWalk.IsBusy())
            {
                this.SwitchState(STATE_DOCTORS_DRESSING_UP);
            }
        }

        /// <summary>
        /// After more than 3.0 in the state, all three doctors are interrupted and dressed: both
        /// surgeons in surgeon clothing, the anesthesiologist in scrubs. Everyone is then sent to
        /// place: the surgeons and the surgery nurse to bed positions, the anesthesiologist to a
        /// stool, and the assistant nurse to the defibrillator, which she reserves.
        /// </summary>
        private void UpdateStateDoctorsDressingUp()
        {
            if (this.m_stateData.m_timeInState > 3.0f)
            {
                Entity mainSurgeon = this.GetDoctor(SURGEON);
                mainSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                asistantSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);
                anesteziologist.GetComponent<UseComponent>().Interrupt();

                Entity surgeriNurse = this.GetNurse(SURGERY_NURSE);
                GameDBColor loadedDressCodeColor = surgeriNurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                mainSurgeon.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, loadedDressCodeColor, DressLevel.FULL);
                asistantSurgeon.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, loadedDressCodeColor, DressLevel.FULL);
                anesteziologist.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, loadedDressCodeColor, DressLevel.FULL);

                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
                WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();

                TileObject defibrilatorLocation = this.GetEquipment(DEFIBBRILATOR);
                // The stool search looks for objects tagged stool in the procedure room, starting
                // from the anesthetic machine's default use tile. If the room entity is null the
                // search is skipped, and if nothing is found the STOOL slot is used, so
                // stoolLocation is never null when it is reserved.
                TileObject stoolLocation = null;
                if (this.m_stateData.m_procedureScene.m_room.GetEntity() != null)
                {
                    stoolLocation = MapScriptInterface.Instance.FindClosestObjectWithTags(GetEquipment(ANESTHETIC_MACHINE).GetDefaultUseTile(), this.m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "stool" });
                }

                if (stoolLocation == null)
                {
                    stoolLocation = this.GetEquipment(STOOL);
                }

                mainSurgeon.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                asistantSurgeon.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                // The stool is reserved before GoSit is called, and that order is kept here. The
                // anesthesiologist's sitting direction is set later, once he has arrived.
                anesteziologist.GetComponent<UseComponent>().ReserveObject(stoolLocation);
                anesteziologist.GetComponent<WalkComponent>().GoSit(stoolLocation, MovementType.WALKING);

                surgeriNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                assistantNurseWalk.SetDestination(defibrilatorLocation.GetDefaultUsePosition(), defibrilatorLocation.GetFloorIndex(), MovementType.WALKING);
                assistantNurse.GetComponent<UseComponent>().ReserveObject(defibrilatorLocation);

                this.SwitchState(STATE_STAFF_GOING_TO_POSITIONS);
            }
        }

        /// <summary>
        /// As each person stops walking, a latch flag gives them their pose and facing once. The
        /// surgeons take the surgery idle and face their bed position, the seated anesthesiologist
        /// turns and queues the machine animations, and the surgery nurse stands idle. The state
        /// ends when all five have stopped walking.
        /// </summary>
        private void UpdateStateStaffGoingToPositions()
        {
            Entity mainSurgeon = this.GetDoctor(SURGEON);
            WalkComponent mainSurgeonWalk = mainSurgeon.GetComponent<WalkComponent>();

            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            WalkComponent asistantSurgeonWalk = asistantSurgeon.GetComponent<WalkComponent>();

            Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anesteziologistWalk = anesteziologist.GetComponent<WalkComponent>();

            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurse.GetComponent<WalkComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            if (!mainSurgeonWalk.IsBusy() && this.GetParam(PARAM_MAIN_SURGEON_CHECK) < 1.0f)
            {
                this.SetParam(PARAM_MAIN_SURGEON_CHECK, 1);
                mainSurgeon.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery");
                mainSurgeon.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
            }

            if (!asistantSurgeonWalk.IsBusy() && this.GetParam(PARAM_ASSISTANT_SURGEON_CHECK) < 1.0f)
            {
                this.SetParam(PARAM_ASSISTANT_SURGEON_CHECK, 1);
                asistantSurgeon.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery");
                asistantSurgeon.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition));
            }

            if (!anesteziologistWalk.IsBusy() && this.GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < 1.0f)
            {
                this.SetParam(PARAM_ANESTHEZIOLOGIST_CHECK, 1);
                // He is first turned to the opposite of the anesthetic machine's use orientation.
                // UpdateStateAnestheziologyMachineStart later turns him to the use orientation
                // itself before the next set of animations.
                anesteziologist.GetComponent<WalkComponent>().ForceSittingDirection(this.GetEquipment(ANESTHETIC_MACHINE).GetUseOrientation().GetOppositeDirection());
                anesteziologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_anesthetic_machine_in", false, true);
                anesteziologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_anesthetic_machine_idle", true, false);
            }

            if (!surgeryNurseWalk.IsBusy() && this.GetParam(PARAM_SURGERY_NURSE_CHECK) < 1.0f)
            {
                this.SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                surgeryNurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");
                surgeryNurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
            }

            // The assistant nurse is gated by IsUsing rather than a latch. On arrival the
            // defibrillator is forced to frame 1 and she starts an UNTIL_INTERRUPTED use, which
            // UpdateStateAnestheziologyPatientPrepare interrupts.
            if (!assistantNurseWalk.IsBusy() && !assistantNurseUse.IsUsing())
            {
                TileObject defibrilatorLocation = this.GetEquipment(DEFIBBRILATOR);
                defibrilatorLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                assistantNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!mainSurgeonWalk.IsBusy() && !surgeryNurseWalk.IsBusy() && !asistantSurgeonWalk.IsBusy() && !anesteziologistWalk.IsBusy() && !assistantNurseWalk.IsBusy())
            {
                this.SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_PREPARE);
            }
        }

        /// <summary>
        /// Waits for the anesthesiologist's duration from Activate. If that param holds 6.5, this
        /// fires on the first tick where m_timeInState is above 6.5. It then queues his machine-out
        /// animation and forces the anesthetic machine to frame 1.
        /// </summary>
        private void UpdateStateAnestheziologyMachinePrepare()
        {
            if (this.m_stateData.m_timeInState > this.GetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME))
            {
                Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);
                anesteziologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_anesthetic_machine_out", false, true);

                TileObject anesthericMachineLocation = this.GetEquipment(ANESTHETIC_MACHINE);
                anesthericMachineLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                this.SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_START);
            }
        }

        /// <summary>
        /// Waits until the machine-out animation has finished, turns the seated anesthesiologist to
        /// the machine's use orientation, and queues the three relax_pc animations in order. The
        /// next state waits for that queue to empty.
        /// </summary>
        private void UpdateStateAnestheziologyMachineStart()
        {
            Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anesteziologistAnimModel = anesteziologist.GetComponent<AnimModelComponent>();
            if (anesteziologistAnimModel.IsIdle())
            {
                anesteziologist.GetComponent<WalkComponent>().ForceSittingDirection(this.GetEquipment(ANESTHETIC_MACHINE).GetUseOrientation());
                anesteziologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
                anesteziologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false);
                anesteziologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                this.SwitchState(STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);
            }
        }

        /// <summary>
        /// Once the anesthesiologist's queue has emptied, the patient gets the respirator pose, the
        /// operating lights come on, and the assistant nurse leaves the defibrillator for the
        /// electro machine. The surgeon then asks for the scalpel while the surgery nurse and the
        /// surgeon play the pass and take animations.
        /// </summary>
        private void UpdateStateAnestheziologyPatientPrepare()
        {
            Entity anesteziologist = this.GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anesteziologistAnimModel = anesteziologist.GetComponent<AnimModelComponent>();

            if (anesteziologistAnimModel.IsIdle())
            {
                this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);

                this.SpeakCharacter(anesteziologist, null, "BUBBLE_THUMB_UP", 2.0f);


                // The lamps are found in the room that holds the patient's WalkComponent, tagged
                // operating_room_lights, under PATIENT_PROCEDURE access. Every lamp found is
                // switched on, and an empty list simply turns nothing on.
                // UpdateStateStartEndSequence runs the same query to switch them off.
                List<TileObject> lampsInFacility = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach (TileObject lamp in lampsInFacility)
                {
                    lamp.SetLightEnabled(true);
                }
                anesteziologist.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_LAMP", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);

                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
                UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
                WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
                // Her defibrillator use is interrupted and the device returned to frame 0. She
                // walks to the electro machine without reserving it; the reservation comes in
                // UpdateStateGivingMedicalClamps, just before she activates it.
                assistantNurseUse.Interrupt();
                TileObject defibrilatorLocation = this.GetEquipment(DEFIBBRILATOR);
                defibrilatorLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                TileObject surgeryLocation = this.GetEquipment(ELECTRO_MACHINE);
                assistantNurseWalk.SetDestination(surgeryLocation.GetDefaultUsePosition(), surgeryLocation.GetFloorIndex(), MovementType.WALKING);

                // Both assistant-nurse flags are cleared. CheckAsistantNurseWalk can then give her
                // stand_idle once when she reaches the electro machine, during the scalpel and
                // cutting states.
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 0);
                Entity mainSurgeon = this.GetDoctor(SURGEON);
                AnimModelComponent mainSurgeonAnimModelComponent = mainSurgeon.GetComponent<AnimModelComponent>();
                Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
                AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();

                this.SpeakCharacter(mainSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2.0f);
                surgeryNurseAnimModelComponent.PlayAnimation("pass_item_side_right", false);
                mainSurgeonAnimModelComponent.PlayAnimation("take_item_side_left", false);
                surgeryNurse.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                this.SwitchState(STATE_GIVING_SCALPEL);
            }
        }

        /// <summary>
        /// Waits until the surgery nurse's pass and the surgeon's take animations have both
        /// finished. It then starts the surgeon's looping chest animation for cutting. The
        /// assistant nurse's arrival is handled meanwhile by CheckAsistantNurseWalk.
        /// </summary>
        private void UpdateStateGivingScalpel()
        {
            Entity mainSurgeon = this.GetDoctor(SURGEON);
            AnimModelComponent mainSurgeonAnimModelComponent = mainSurgeon.GetComponent<AnimModelComponent>();
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();

            this.CheckAsistantNurseWalk();

            if (surgeryNurseAnimModelComponent.IsIdle() && mainSurgeonAnimModelComponent.IsIdle())
            {
                this.SpeakCharacter(mainSurgeon, null, "BUBBLE_SCALPEL_USE", 2.0f);
                mainSurgeonAnimModelComponent.QueueAnimation("surgery_chest_in", false, true);
                mainSurgeonAnimModelComponent.QueueAnimation("surgery_chest_idle", true, false);
                mainSurgeon.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                this.SwitchState(STATE_CUTTING_PATIENT);
            }
        }

        /// <summary>
        /// Cutting lasts the main surgeon's duration param. When it ends, the surgeon returns to
        /// the surgery idle, the bed equipment switches to frame 2 with MakeHoleInPatient, one
        /// blood spot is added, and the clamps handoff from surgery nurse to assistant surgeon
        /// begins.
        /// </summary>
        private void UpdateStateCuttingPatient()
        {
            Entity mainSurgeon = this.GetDoctor(SURGEON);
            AnimModelComponent mainSurgeonAnimModelComponent = mainSurgeon.GetComponent<AnimModelComponent>();
            this.CheckAsistantNurseWalk();

            if (this.m_stateData.m_timeInState > this.GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                mainSurgeonAnimModelComponent.PlayAnimation("stand_idle_surgery");
                Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
                AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();
                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                AnimModelComponent asistantSurgeonAnimModelComponent = asistantSurgeon.GetComponent<AnimModelComponent>();


                this.MakeHoleInPatient();
                this.MakeRandomMess();

                this.SpeakCharacter(asistantSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_CLAMPS_PLEASE", 2.0f);
                surgeryNurseAnimModelComponent.PlayAnimation("pass_item_diagonally_right", false);
                asistantSurgeonAnimModelComponent.PlayAnimation("take_item_diagonally_right", false);
                surgeryNurse.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                this.SwitchState(STATE_GIVING_MEDICAL_CLAMPS);
            }
        }

        /// <summary>
        /// After both handoff animations finish, the assistant surgeon starts his looping chest
        /// animation and the surgery nurse returns to stand_idle. The assistant nurse reserves the
        /// electro machine and starts an UNTIL_INTERRUPTED use of it, which
        /// UpdateStateUsingMedicalClamps interrupts when the clamps step ends.
        /// </summary>
        private void UpdateStateGivingMedicalClamps()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();
            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            AnimModelComponent asistantSurgeonAnimModelComponent = asistantSurgeon.GetComponent<AnimModelComponent>();

            if (asistantSurgeonAnimModelComponent.IsIdle() && surgeryNurseAnimModelComponent.IsIdle())
            {
                this.SpeakCharacter(asistantSurgeon, null, "BUBBLE_CLAMPS_USE", 2.0f);
                asistantSurgeonAnimModelComponent.QueueAnimation("surgery_assistant_chest_in", false, true);
                asistantSurgeonAnimModelComponent.QueueAnimation("surgery_assistant_chest_idle", true, false);
                asistantSurgeon.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                surgeryNurseAnimModelComponent.PlayAnimation("stand_idle");

                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
                UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
                TileObject electoMachineLocation = this.GetEquipment(ELECTRO_MACHINE);
                assistantNurseUse.ReserveObject(electoMachineLocation);
                assistantNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);

                // AnesteziologistMachineCheck is called with the anesthetic machine slot, in step
                // with the surgeons' actions. Calls alternate with AnesteziologistPatientCheck
                // through the rest of the procedure.
                this.AnesteziologistMachineCheck(ANESTHETIC_MACHINE);
                this.SwitchState(STATE_USING_MEDICAL_CLAMPS);
            }
        }

        /// <summary>
        /// Lasts the assistant surgeon's duration param. On every tick in between, the electro
        /// machine is forced to frame 1 whenever the assistant nurse's animation model returns a
        /// non-null first event for index 0.
        /// </summary>
        private void UpdateStateUsingMedicalClamps()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);

            if (assistantNurse.GetComponent<AnimModelComponent>().GetFirstEvent(0) != null)
            {
                TileObject electoMachineLocation = this.GetEquipment(ELECTRO_MACHINE);
                electoMachineLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            }

            // At the end, the surgeon asks for the electric pen. The assistant nurse's
            // electro-machine use is interrupted, a blood spot is added, and she walks to her bed
            // position to hand the pen over.
            if (this.m_stateData.m_timeInState > this.GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
            {
                Entity mainSurgeon = this.GetDoctor(SURGEON);
                this.SpeakCharacter(mainSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2.0f);

                UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
                assistantNurseUse.Interrupt();
                this.MakeRandomMess();

                assistantNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                this.AnesteziologistPatientCheck(ANESTHETIC_MACHINE);
                this.SwitchState(STATE_GOING_WITH_ELEC_PEN);
            }
        }

        /// <summary>
        /// When the assistant nurse has stopped walking, the assistant surgeon leaves his chest
        /// loop, the nurse turns to face her bed position, and the pass and take animations start
        /// between her and the main surgeon.
        /// </summary>
        private void UpdateStateGoingWithElecPen()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent nurseWalk = assistantNurse.GetComponent<WalkComponent>();

            if (!nurseWalk.IsBusy())
            {
                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                AnimModelComponent asistantSurgeonAnimModelComponent = asistantSurgeon.GetComponent<AnimModelComponent>();
                asistantSurgeonAnimModelComponent.PlayAnimation("stand_idle_surgery");

                Entity mainSurgeon = this.GetDoctor(SURGEON);
                AnimModelComponent mainSurgeonAnimModelComponent = mainSurgeon.GetComponent<AnimModelComponent>();

                AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
                assistantNurseAnimModel.SetDirection(AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
                assistantNurseAnimModel.PlayAnimation("pass_equipment_diagonally_left", false);
                mainSurgeonAnimModelComponent.PlayAnimation("take_item_diagonally_left", false);
                assistantNurse.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                this.SwitchState(STATE_GIVING_ELEC_PEN);
            }
        }

        /// <summary>
        /// Needs both the nurse standing still and the surgeon's take animation finished. The nurse
        /// is then sent to the suction machine without reserving it, and her flag is cleared so
        /// CheckAsistantNurseWalk can pose her on arrival. The surgeon starts cutting with the pen.
        /// </summary>
        private void UpdateStateGivingElecPen()
        {
            Entity mainSurgeon = this.GetDoctor(SURGEON);
            AnimModelComponent mainSurgeonAnimModelComponent = mainSurgeon.GetComponent<AnimModelComponent>();
            Entity nurse = this.GetNurse(ASSISTANT_NURSE);

            if (!nurse.GetComponent<WalkComponent>().IsBusy() && mainSurgeonAnimModelComponent.IsIdle())
            {
                TileObject suctionLocation = this.GetEquipment(SUCTION_MACHINE);
                nurse.GetComponent<WalkComponent>().SetDestination(suctionLocation.GetDefaultUsePosition(), suctionLocation.GetFloorIndex(), MovementType.WALKING);
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);

                this.SpeakCharacter(mainSurgeon, null, "BUBBLE_ELEC_PEN_USE", 2.0f);
                mainSurgeonAnimModelComponent.QueueAnimation("surgery_chest_in", false, true);
                mainSurgeonAnimModelComponent.QueueAnimation("surgery_chest_idle", true, false);
                mainSurgeon.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                this.SwitchState(STATE_USING_ELEC_PEN);
            }
        }

        /// <summary>
        /// Lasts the surgeon's duration param and also waits until the assistant nurse has reached
        /// the suction machine, so a slow walk makes this state last longer. She then reserves the
        /// machine and starts a single use while the assistant surgeon asks for suction.
        /// </summary>
        private void UpdateStateUsingElecPen()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            this.CheckAsistantNurseWalk();

            if (this.m_stateData.m_timeInState > this.GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME) && !assistantNurse.GetComponent<WalkComponent>().IsBusy())
            {
                this.AnesteziologistMachineCheck(ANESTHETIC_MACHINE);

                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                this.SpeakCharacter(asistantSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2.0f);

                UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
                TileObject suctionMachineLocation = this.GetEquipment(SUCTION_MACHINE);
                assistantNurseUse.ReserveObject(suctionMachineLocation);
                assistantNurseUse.Activate(UseComponentMode.SINGLE_USE);

                this.SwitchState(STATE_USING_SUCTION_PEN_MACHINE);
            }
        }

        /// <summary>
        /// When her single use of the suction machine is no longer busy, the machine is forced to
        /// frame 1 and she walks back to her bed position. A blood spot is added, and the surgery
        /// nurse goes to the instruments and reserves them; CheckSurgeryNurseInstruments starts
        /// that use in the next three states.
        /// </summary>
        private void UpdateStateUsingSuctionPenMachine()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);

            if (!assistantNurse.GetComponent<UseComponent>().IsBusy())
            {
                TileObject suctionMachineLocation = this.GetEquipment(SUCTION_MACHINE);
                suctionMachineLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

                assistantNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
                this.MakeRandomMess();
                TileObject instrumentsLocation = this.GetEquipment(SURGERY_INSTRUMENTS);
                surgeryNurse.GetComponent<WalkComponent>().SetDestination(instrumentsLocation.GetDefaultUsePosition(), instrumentsLocation.GetFloorIndex(), MovementType.WALKING);
                surgeryNurse.GetComponent<UseComponent>().ReserveObject(instrumentsLocation);
                this.SwitchState(STATE_GOING_WITH_SUCTION_PEN);
            }
        }

        /// <summary>
        /// Each tick, the surgery nurse's instrument use is started if she has arrived. Once the
        /// assistant nurse has stopped walking, the main surgeon leaves his loop and the
        /// suction-pen handoff from the assistant nurse to the assistant surgeon begins.
        /// </summary>
        private void UpdateStateGoingWithSuctionPen()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            this.CheckSurgeryNurseInstruments();

            WalkComponent nurseWalk = assistantNurse.GetComponent<WalkComponent>();

            if (!nurseWalk.IsBusy())
            {
                Entity mainSurgeon = this.GetDoctor(SURGEON);
                AnimModelComponent mainSurgeonAnimModelComponent = mainSurgeon.GetComponent<AnimModelComponent>();
                mainSurgeonAnimModelComponent.PlayAnimation("stand_idle_surgery");

                AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
                assistantNurseAnimModel.SetDirection(AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));

                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                AnimModelComponent asistantSurgeonAnimModelComponent = asistantSurgeon.GetComponent<AnimModelComponent>();

                assistantNurseAnimModel.PlayAnimation("pass_equipment_side_left", false);
                asistantSurgeonAnimModelComponent.PlayAnimation("take_item_side_right", false);
                assistantNurse.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                this.SwitchState(STATE_GIVING_SUCTION_PEN);
            }
        }

        /// <summary>
        /// When both handoff animations have finished, the anesthesiologist patient check runs and
        /// the assistant surgeon starts the looping chest animation for suction.
        /// </summary>
        private void UpdateStateGivingSuctionPen()
        {
            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            AnimModelComponent asistantSurgeonAnimModelComponent = asistantSurgeon.GetComponent<AnimModelComponent>();
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            AnimModelComponent assistantNursets = assistantNurse.GetComponent<AnimModelComponent>();
            this.CheckSurgeryNurseInstruments();

            if (assistantNursets.IsIdle() && asistantSurgeonAnimModelComponent.IsIdle())
            {
                this.AnesteziologistPatientCheck(ANESTHETIC_MACHINE);

                this.SpeakCharacter(asistantSurgeon, null, "BUBBLE_SUCCION_PEN_USE", 2.0f);
                asistantSurgeonAnimModelComponent.QueueAnimation("surgery_assistant_chest_in", false, true);
                asistantSurgeonAnimModelComponent.QueueAnimation("surgery_assistant_chest_idle", true, false);
                asistantSurgeon.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                this.SwitchState(STATE_USING_SUCTION_PEN);
            }
        }

        /// <summary>
        /// Suction lasts the assistant surgeon's duration param. Then he returns to the surgery
        /// idle, a blood spot is added, and the main surgeon starts the second electric-pen loop.
        /// </summary>
        private void UpdateStateUsingSuctionPen()
        {
            this.CheckSurgeryNurseInstruments();

            if (this.m_stateData.m_timeInState > this.GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
            {
                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                AnimModelComponent asistantSurgeonAnimModelComponent = asistantSurgeon.GetComponent<AnimModelComponent>();
                asistantSurgeonAnimModelComponent.PlayAnimation("stand_idle_surgery");
                this.MakeRandomMess();

                Entity mainSurgeon = this.GetDoctor(SURGEON);
                AnimModelComponent mainSurgeonAnimModelComponent = mainSurgeon.GetComponent<AnimModelComponent>();
                this.SpeakCharacter(mainSurgeon, null, "BUBBLE_ELEC_PEN_USE", 2.0f);
                mainSurgeonAnimModelComponent.QueueAnimation("surgery_chest_in", false, true);
                mainSurgeonAnimModelComponent.QueueAnimation("surgery_chest_idle", true, false);
                mainSurgeon.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                this.SwitchState(STATE_USING_ELEC_PEN_AGAIN);
            }
        }

        /// <summary>
        /// The second pen pass lasts the surgeon's duration param. It ends with the surgeon
        /// announcing the close and standing idle, the assistant surgeon starting his chest loop to
        /// close up, and the surgery nurse leaving the instruments.
        /// </summary>
        private void UpdateStateUsingElecPenAgain()
        {
            this.CheckSurgeryNurseInstruments();

            if (this.m_stateData.m_timeInState > this.GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                Entity mainSurgeon = this.GetDoctor(SURGEON);
                this.SpeakCharacter(mainSurgeon, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2.0f);
                mainSurgeon.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery");

                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                AnimModelComponent asistantSurgeonAnimModelComponent = asistantSurgeon.GetComponent<AnimModelComponent>();
                asistantSurgeonAnimModelComponent.QueueAnimation("surgery_assistant_chest_in", false, true);
                asistantSurgeonAnimModelComponent.QueueAnimation("surgery_assistant_chest_idle", true, false);
                asistantSurgeon.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);

                Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
                TileObject instrumentsLocation = this.GetEquipment(SURGERY_INSTRUMENTS);

                // If the surgery nurse is using the instruments, her use is interrupted and the
                // instruments return to frame 0. If not, the instruments still return to frame 0,
                // a warning is logged, and their User is set to null directly, so the instruments
                // are not left reserved either way.
                if (surgeryNurse.GetComponent<UseComponent>().IsUsing(instrumentsLocation))
                {
                    surgeryNurse.GetComponent<UseComponent>().Interrupt();
                    instrumentsLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();
                    surgeryNurseAnimModelComponent.PlayAnimation("stand_look_idle");
                }
                else
                {
                    instrumentsLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    surgeryNurse.LogWarning("Surgery nurse left unreserved surgery instruments - unreserving!");
                    instrumentsLocation.User = null;
                }

                this.SwitchState(STATE_CLOSING_UP_PATIENT);
            }
        }

        /// <summary>
        /// Closing lasts the assistant surgeon's duration param. The assistant surgeon then stands
        /// idle, the surgeon gives a thumbs-up line, and CloseUpPatient puts the bed equipment back
        /// to frame 1.
        /// </summary>
        private void UpdateStateClosingUpPatient()
        {
            if (this.m_stateData.m_timeInState > this.GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
            {
                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                asistantSurgeon.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery");

                Entity mainSurgeon = this.GetDoctor(SURGEON);
                this.SpeakCharacter(mainSurgeon, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2.0f);

                this.CloseUpPatient();
                this.SwitchState(STATE_START_END_SEQUENCE);
            }
        }

        /// <summary>
        /// After more than 2.0 in the state, the operating lights are switched off with the same
        /// room and tag query that switched them on. The surgeon, assistant surgeon and surgery
        /// nurse go to scrubs shelves one to three, and the assistant nurse goes to the suction
        /// machine, which she reserves.
        /// </summary>
        private void UpdateStateStartEndSequence()
        {
            if (this.m_stateData.m_timeInState > 2.0f)
            {
                Entity mainSurgeon = this.GetDoctor(SURGEON);
                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                Entity nurse = this.GetNurse(SURGERY_NURSE);
                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);

                List<TileObject> lampsInFacility = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach (TileObject lamp in lampsInFacility)
                {
                    lamp.SetLightEnabled(false);
                }

                // The variables named sink hold scrubs shelf slots; the real sinks are used only
                // after undressing, in UpdateStatePartStaffUndressingUp.
                TileObject sinkOneLocation = this.GetEquipment(SCRUBS_SHELF_ONE);
                TileObject sinkTwoLocation = this.GetEquipment(SCRUBS_SHELF_TWO);
                TileObject sinkThreeLocation = this.GetEquipment(SCRUBS_SHELF_THREE);
                TileObject suctionMachineLocation = this.GetEquipment(SUCTION_MACHINE);
                mainSurgeon.GetComponent<WalkComponent>().SetDestination(sinkOneLocation.GetDefaultUsePosition(), sinkOneLocation.GetFloorIndex(), MovementType.WALKING);
                mainSurgeon.GetComponent<UseComponent>().ReserveObject(sinkOneLocation);

                asistantSurgeon.GetComponent<WalkComponent>().SetDestination(sinkTwoLocation.GetDefaultUsePosition(), sinkTwoLocation.GetFloorIndex(), MovementType.WALKING);
                asistantSurgeon.GetComponent<UseComponent>().ReserveObject(sinkTwoLocation);

                nurse.GetComponent<WalkComponent>().SetDestination(sinkThreeLocation.GetDefaultUsePosition(), sinkThreeLocation.GetFloorIndex(), MovementType.WALKING);
                nurse.GetComponent<UseComponent>().ReserveObject(sinkThreeLocation);

                assistantNurse.GetComponent<WalkComponent>().SetDestination(suctionMachineLocation.GetDefaultUsePosition(), suctionMachineLocation.GetFloorIndex(), MovementType.WALKING);
                assistantNurse.GetComponent<UseComponent>().ReserveObject(suctionMachineLocation);
                // Cleared so that CheckAsistantNurseWalk, called in the next two states, poses the
                // assistant nurse once when she reaches the suction machine.
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);

                this.SwitchState(STATE_PART_STAFF_GOING_TO_UNDRESS);
            }
        }

        /// <summary>
        /// The three departing staff start UNTIL_INTERRUPTED uses of their shelves as they arrive.
        /// The state ends when those three have stopped walking; the assistant nurse is not waited
        /// for here.
        /// </summary>
        private void UpdateStatePartStaffGoingToUndress()
        {
            Entity mainSurgeon = this.GetDoctor(SURGEON);
            WalkComponent mainSurgeonWalk = mainSurgeon.GetComponent<WalkComponent>();
            UseComponent mainSurgeonUse = mainSurgeon.GetComponent<UseComponent>();

            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            WalkComponent asistantSurgeonWalk = asistantSurgeon.GetComponent<WalkComponent>();
            UseComponent asistantSurgeonUse = asistantSurgeon.GetComponent<UseComponent>();

            Entity nurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
            UseComponent nurseUse = nurse.GetComponent<UseComponent>();

            this.CheckAsistantNurseWalk();
            if (!mainSurgeonWalk.IsBusy() && !mainSurgeonUse.IsUsing())
            {
                mainSurgeonUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!asistantSurgeonWalk.IsBusy() && !asistantSurgeonUse.IsUsing())
            {
                asistantSurgeonUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!nurseWalk.IsBusy() && !nurseUse.IsUsing())
            {
                nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!mainSurgeonWalk.IsBusy() && !asistantSurgeonWalk.IsBusy() && !nurseWalk.IsBusy())
            {
                this.SwitchState(STATE_PART_STAFF_UNDRESSING_UP);
            }
        }

        /// <summary>
        /// Needs more than 3.0 in the state and the assistant nurse standing still. The three
        /// departing staff are then interrupted, returned to their default clothes and sent to the
        /// three sinks. The assistant nurse starts an UNTIL_INTERRUPTED use of the suction machine
        /// reserved in the end sequence.
        /// </summary>
        private void UpdateStatePartStaffUndressingUp()
        {
            this.CheckAsistantNurseWalk();
            Entity nurse = this.GetNurse(ASSISTANT_NURSE);
            if (this.m_stateData.m_timeInState > 3.0f && !nurse.GetComponent<WalkComponent>().IsBusy())
            {
                Entity mainSurgeon = this.GetDoctor(SURGEON);
                mainSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                asistantSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
                surgeryNurse.GetComponent<UseComponent>().Interrupt();

                mainSurgeon.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
                asistantSurgeon.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
                surgeryNurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);

                TileObject sinkOneLocation = this.GetEquipment(SINK_ONE);
                TileObject sinkTwoLocation = this.GetEquipment(SINK_TWO);
                TileObject sinkThreeLocation = this.GetEquipment(SINK_THREE);

                mainSurgeon.GetComponent<WalkComponent>().SetDestination(sinkOneLocation.GetDefaultUsePosition(), sinkOneLocation.GetFloorIndex(), MovementType.WALKING);
                mainSurgeon.GetComponent<UseComponent>().ReserveObject(sinkOneLocation);

                asistantSurgeon.GetComponent<WalkComponent>().SetDestination(sinkTwoLocation.GetDefaultUsePosition(), sinkTwoLocation.GetFloorIndex(), MovementType.WALKING);
                asistantSurgeon.GetComponent<UseComponent>().ReserveObject(sinkTwoLocation);

                surgeryNurse.GetComponent<WalkComponent>().SetDestination(sinkThreeLocation.GetDefaultUsePosition(), sinkThreeLocation.GetFloorIndex(), MovementType.WALKING);
                surgeryNurse.GetComponent<UseComponent>().ReserveObject(sinkThreeLocation);

                nurse.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                this.SwitchState(STATE_PART_STAFF_GOING_TO_WASH);
            }
        }

        /// <summary>
        /// Sink uses start as each departing staff member arrives. When all three have stopped
        /// walking, the assistant nurse's suction use is interrupted, the suction machine returns
        /// to frame 0, and she goes to the electro machine and reserves it. Her flag is cleared for
        /// the arrival pose.
        /// </summary>
        private void UpdateStatePartStaffGoingToWash()
        {
            Entity mainSurgeon = this.GetDoctor(SURGEON);
            WalkComponent mainSurgeonWalk = mainSurgeon.GetComponent<WalkComponent>();
            UseComponent mainSurgeonUse = mainSurgeon.GetComponent<UseComponent>();

            Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
            WalkComponent asistantSurgeonWalk = asistantSurgeon.GetComponent<WalkComponent>();
            UseComponent asistantSurgeonUse = asistantSurgeon.GetComponent<UseComponent>();

            Entity nurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
            UseComponent nurseUse = nurse.GetComponent<UseComponent>();

            if (!mainSurgeonWalk.IsBusy() && !mainSurgeonUse.IsUsing())
            {
                mainSurgeonUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!asistantSurgeonWalk.IsBusy() && !asistantSurgeonUse.IsUsing())
            {
                asistantSurgeonUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!nurseWalk.IsBusy() && !nurseUse.IsUsing())
            {
                nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!mainSurgeonWalk.IsBusy() && !asistantSurgeonWalk.IsBusy() && !nurseWalk.IsBusy())
            {
                this.AnesteziologistMachineCheck(ANESTHETIC_MACHINE);

                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
                UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
                assistantNurseUse.Interrupt();

                TileObject suctionMachineLocation = this.GetEquipment(SUCTION_MACHINE);
                suctionMachineLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                TileObject electroMachineLocation = this.GetEquipment(ELECTRO_MACHINE);
                assistantNurse.GetComponent<WalkComponent>().SetDestination(electroMachineLocation.GetDefaultUsePosition(), electroMachineLocation.GetFloorIndex(), MovementType.WALKING);
                assistantNurse.GetComponent<UseComponent>().ReserveObject(electroMachineLocation);
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                this.SwitchState(STATE_PART_STAFF_WASHING);
            }
        }

        /// <summary>
        /// Needs more than 3.0 in the state and the assistant nurse standing still. All four staff
        /// except the assistant nurse are interrupted, and she starts a single use of the electro
        /// machine. The two surgeons and the surgery nurse then earn skill points and are released.
        /// </summary>
        private void UpdateStatePartStaffWashing()
        {
            this.CheckAsistantNurseWalk();
            Entity nurse = this.GetNurse(ASSISTANT_NURSE);
            if (this.m_stateData.m_timeInState > 3.0f && !nurse.GetComponent<WalkComponent>().IsBusy())
            {
                Entity mainSurgeon = this.GetDoctor(SURGEON);
                mainSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity asistantSurgeon = this.GetDoctor(ASSISTANT);
                asistantSurgeon.GetComponent<UseComponent>().Interrupt();

                Entity anesteziolog = this.GetDoctor(ANESTHESIOLOGIST);
                anesteziolog.GetComponent<UseComponent>().Interrupt();

                Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
                surgeryNurse.GetComponent<UseComponent>().Interrupt();

                nurse.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

                // Each departing person gets the tweakable surgery skill points. The surgeons earn
                // them in the same qualification that Activate read their skill from, and the
                // nurse in the fixed surgery nursing skill.
                mainSurgeon.GetComponent<EmployeeComponent>().AddSkillPoints(this.m_stateData.GetProcedure().RequiredDoctorQualifications[SURGEON].Entry.DatabaseID.ToString(), Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
                asistantSurgeon.GetComponent<EmployeeComponent>().AddSkillPoints(this.m_stateData.GetProcedure().RequiredDoctorQualifications[ASSISTANT].Entry.DatabaseID.ToString(), Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
                surgeryNurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);

                this.SendMessage(mainSurgeon, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                this.SendMessage(asistantSurgeon, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));

                // The released staff are cleared from the scene right after their finished
                // messages. After this point the remaining states look up only the
                // anesthesiologist and the assistant nurse, apart from the patient.
                this.m_stateData.m_procedureScene.m_doctors[0] = (Entity)null;
                this.m_stateData.m_procedureScene.m_doctors[2] = (Entity)null;

                this.SendMessage(surgeryNurse, new Message(Messages.NURSE_FINISHED_PROCEDURE));

                this.m_stateData.m_procedureScene.m_nurses[0] = (Entity)null;

                this.SwitchState(STATE_WAKE_UP_PATIENT);
            }
        }

        /// <summary>
        /// Waits until the assistant nurse's single electro-machine use is no longer busy. The
        /// machine then returns to frame 0, the nurse walks to the MainSurgeonPosition bed spot,
        /// the anesthesiologist gives the wake-up line, and the patient leaves the respirator pose.
        /// </summary>
        private void UpdateStateWakeUpPatient()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);

            if (!assistantNurse.GetComponent<UseComponent>().IsBusy())
            {
                TileObject electroMachineLocation = this.GetEquipment(ELECTRO_MACHINE);
                electroMachineLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                assistantNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                Entity anesteziolog = this.GetDoctor(ANESTHESIOLOGIST);
                this.SpeakCharacter(anesteziolog, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2.0f);
                this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
                this.AnesteziologistPatientCheck(ANESTHETIC_MACHINE);
                this.SwitchState(STATE_GOING_TO_UNCOVER_PATIENT);
            }
        }

        /// <summary>
        /// When the assistant nurse arrives, she faces the bed and the patient gives a faint reply.
        /// She then queues the same cover_patient animation used for covering. The next state waits
        /// for that animation before uncovering.
        /// </summary>
        private void UpdateStateGoingToUncoverPatient()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            if (!assistantNurse.GetComponent<WalkComponent>().IsBusy())
            {
                assistantNurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                this.SpeakCharacter(this.m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2.0f);
                this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1.0f, 3.0f, true, false);
                AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
                assistantNurseAnimModel.QueueAnimation("cover_patient", false, true);
                this.SwitchState(STATE_UNCOVER_PATIENT);
            }
        }

        /// <summary>
        /// When her animation finishes, she goes to a look-around pose and the machine check runs.
        /// UnCoverPatient then returns the bed equipment to frame 0 and the patient to the plain
        /// lying idle.
        /// </summary>
        private void UpdateStateUncoverPatient()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
            if (assistantNurseAnimModel.IsIdle())
            {
                assistantNurseAnimModel.PlayAnimation("stand_look_idle");
                this.AnesteziologistMachineCheck(ANESTHETIC_MACHINE);
                this.UnCoverPatient();
                this.SwitchState(STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);
            }
        }

        /// <summary>
        /// Waits for the anesthesiologist's animation model to go idle, then returns the anesthetic
        /// machine to frame 0. The anesthesiologist is sent to scrubs shelf one and the assistant
        /// nurse to shelf two, each reserving their shelf.
        /// </summary>
        private void UpdateStateTurnOffAnesteziologyMachine()
        {
            Entity anesteziolog = this.GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anesteziologAnimModel = anesteziolog.GetComponent<AnimModelComponent>();

            if (anesteziologAnimModel.IsIdle())
            {
                TileObject anesthericMachineLocation = this.GetEquipment(ANESTHETIC_MACHINE);
                anesthericMachineLocation.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
                TileObject sinkOneLocation = this.GetEquipment(SCRUBS_SHELF_ONE);
                TileObject sinkTwoLocation = this.GetEquipment(SCRUBS_SHELF_TWO);
                anesteziolog.GetComponent<WalkComponent>().SetDestination(sinkOneLocation.GetDefaultUsePosition(), sinkOneLocation.GetFloorIndex(), MovementType.WALKING);
                anesteziolog.GetComponent<UseComponent>().ReserveObject(sinkOneLocation);

                assistantNurse.GetComponent<WalkComponent>().SetDestination(sinkTwoLocation.GetDefaultUsePosition(), sinkTwoLocation.GetFloorIndex(), MovementType.WALKING);
                assistantNurse.GetComponent<UseComponent>().ReserveObject(sinkTwoLocation);

                this.SwitchState(STATE_REST_STAFF_GOING_TO_UNDRESS);
            }
        }

        /// <summary>
        /// Arrive-then-use at the shelves for the two remaining staff, both with UNTIL_INTERRUPTED
        /// uses. The state ends when neither is walking.
        /// </summary>
        private void UpdateStateRestStaffGoingToUndress()
        {
            Entity anesteziolog = this.GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anesteziologWalk = anesteziolog.GetComponent<WalkComponent>();
            UseComponent anesteziologUse = anesteziolog.GetComponent<UseComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            if (!anesteziologWalk.IsBusy() && !anesteziologUse.IsUsing())
            {
                anesteziologUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!assistantNurseWalk.IsBusy() && !assistantNurseUse.IsUsing())
            {
                assistantNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!anesteziologWalk.IsBusy() && !assistantNurseWalk.IsBusy())
            {
                this.SwitchState(STATE_REST_STAFF_UNDRESSING_UP);
            }
        }

        /// <summary>
        /// After more than 3.0 in the state, both uses are interrupted and both return to default
        /// clothes. The anesthesiologist goes to SINK_ONE and the assistant nurse to SINK_THREE;
        /// SINK_TWO is not used in this pass.
        /// </summary>
        private void UpdateStateRestStaffUndressingUp()
        {
            if (this.m_stateData.m_timeInState > 3.0f)
            {
                Entity anesteziolog = this.GetDoctor(ANESTHESIOLOGIST);
                anesteziolog.GetComponent<UseComponent>().Interrupt();

                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
                assistantNurse.GetComponent<UseComponent>().Interrupt();

                anesteziolog.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
                assistantNurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);

                TileObject sinkOneLocation = this.GetEquipment(SINK_ONE);
                TileObject sinkThreeLocation = this.GetEquipment(SINK_THREE);

                anesteziolog.GetComponent<WalkComponent>().SetDestination(sinkOneLocation.GetDefaultUsePosition(), sinkOneLocation.GetFloorIndex(), MovementType.WALKING);
                anesteziolog.GetComponent<UseComponent>().ReserveObject(sinkOneLocation);

                assistantNurse.GetComponent<WalkComponent>().SetDestination(sinkThreeLocation.GetDefaultUsePosition(), sinkThreeLocation.GetFloorIndex(), MovementType.WALKING);
                assistantNurse.GetComponent<UseComponent>().ReserveObject(sinkThreeLocation);

                this.SwitchState(STATE_REST_STAFF_GOING_TO_WASH);
            }
        }

        /// <summary>
        /// Same arrive-then-use pattern at the two sinks, ending when neither is walking.
        /// </summary>
        private void UpdateStateRestStaffGoingToWash()
        {
            Entity anesteziolog = this.GetDoctor(ANESTHESIOLOGIST);
            WalkComponent anesteziologWalk = anesteziolog.GetComponent<WalkComponent>();
            UseComponent anesteziologUse = anesteziolog.GetComponent<UseComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();

            if (!anesteziologWalk.IsBusy() && !anesteziologUse.IsUsing())
            {
                anesteziologUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!assistantNurseWalk.IsBusy() && !assistantNurseUse.IsUsing())
            {
                assistantNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!anesteziologWalk.IsBusy() && !assistantNurseWalk.IsBusy())
            {
                this.SwitchState(STATE_REST_STAFF_WASHING);
            }
        }

        /// <summary>
        /// After more than 3.0 in the state, the anesthesiologist is interrupted, given
        /// anesthesiology skill points, sent the finished message and cleared from m_doctors[1].
        /// The assistant nurse is interrupted and walks back to the MainSurgeonPosition bed spot
        /// without reserving anything.
        /// </summary>
        private void UpdateStateRestStaffWashing()
        {
            if (this.m_stateData.m_timeInState > 3.0f)
            {
                Entity anesteziolog = this.GetDoctor(ANESTHESIOLOGIST);
                anesteziolog.GetComponent<UseComponent>().Interrupt();
                anesteziolog.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);

                this.SendMessage(anesteziolog, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));

                this.m_stateData.m_procedureScene.m_doctors[1] = (Entity)null;

                Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
                assistantNurse.GetComponent<UseComponent>().Interrupt();
                assistantNurse.GetComponent<WalkComponent>().SetDestination(this.AsssignPosition(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), this.GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                this.SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
            }
        }

        /// <summary>
        /// When she arrives, she faces the bed from that spot and plays the look-around pose, ready
        /// to watch the patient.
        /// </summary>
        private void UpdateStateAssistanNurseGoingToWait()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();

            if (!assistantNurseWalk.IsBusy())
            {
                assistantNurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                assistantNurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle");
                this.SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Runs for a single tick, because it switches to STATE_IDLE unconditionally. The assistant
        /// nurse earns patient-care skill points, is told to stay with the patient, and is stored
        /// as the patient's watching nurse. The room reservation set in Activate is released if the
        /// room entity exists.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            assistantNurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
            this.SendMessage(assistantNurse, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
            this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = assistantNurse;

            if (this.m_stateData.m_procedureScene.m_room.GetEntity() != null)
            {
                this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = (Entity)null;
            }

            this.SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Slots 0 and 1 use shared frame numbers: 0 in UnCoverPatient, 1 here and in
        /// CloseUpPatient, 2 in MakeHoleInPatient. Both slots are always switched together. This
        /// call also gives the patient the lie_op_table_head pose.
        /// </summary>
        private void CoverPatient()
        {
            TileObject mainEquipment = this.GetEquipment(0);
            TileObject secondaryEquipment = this.GetEquipment(1);

            mainEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            secondaryEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

            this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
        }

        private void UnCoverPatient()
        {
            TileObject mainEquipment = this.GetEquipment(0);
            TileObject secondaryEquipment = this.GetEquipment(1);

            mainEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            secondaryEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

            this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", true);
        }

        /// <summary>
        /// Frame 2 marks the opened patient and is set when cutting ends. The respirator pose is
        /// set again here although UpdateStateAnestheziologyPatientPrepare already applied it.
        /// </summary>
        private void MakeHoleInPatient()
        {
            TileObject mainEquipment = this.GetEquipment(0);
            TileObject secondaryEquipment = this.GetEquipment(1);

            mainEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
            secondaryEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(2);

            this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }


        /// <summary>
        /// Returns both bed slots to frame 1, the same frame CoverPatient uses. The respirator pose
        /// stays until UpdateStateWakeUpPatient switches the patient to lie_op_table_head.
        /// </summary>
        private void CloseUpPatient()
        {
            TileObject mainEquipment = this.GetEquipment(0);
            TileObject secondaryEquipment = this.GetEquipment(1);

            mainEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            secondaryEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

            this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }

        /// <summary>
        /// Plays stand_idle for any nurse who is not walking, not busy with a use and whose
        /// animation model is idle. A nurse who finishes before the other therefore gets a standing
        /// pose while the pair is waited for. It is called on every tick of all six nurse
        /// preparation states.
        /// </summary>
        private void NursesIdleStateCheck()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurse.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();
            AnimModelComponent surgeryNurseAnimModel = surgeryNurse.GetComponent<AnimModelComponent>();

            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            UseComponent assistantNurseUse = assistantNurse.GetComponent<UseComponent>();
            AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsBusy() && surgeryNurseAnimModel.IsIdle())
            {
                surgeryNurseAnimModel.PlayAnimation("stand_idle");
            }

            if (!assistantNurseWalk.IsBusy() && !assistantNurseUse.IsBusy() && assistantNurseAnimModel.IsIdle())
            {
                assistantNurseAnimModel.PlayAnimation("stand_idle");
            }
        }

        /// <summary>
        /// Called each tick of UpdateStateDoctorsGoingToWashHands. Flag 8 gives the assistant nurse
        /// one facing and stand_idle when she reaches the bed. Flag 9 gives one exclamation bubble,
        /// but only after she has arrived and the patient's hospitalization state is BeingTreated,
        /// which is the same state the doctors' step waits for.
        /// </summary>
        private void CheckAsistantNursePreparingPatient()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
            AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
            if (!assistantNurseWalk.IsBusy() && this.GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1.0f)
            {
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                assistantNurseAnimModel.SetDirection(AsssignOrientation(this.m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                assistantNurseAnimModel.PlayAnimation("stand_idle");
            }

            Entity patient = this.m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent patientHospitalization = patient.GetComponent<HospitalizationComponent>();

            if (!assistantNurseWalk.IsBusy() && patientHospitalization.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && this.GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < 1.0f)
            {
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 1);
                this.SpeakCharacter(assistantNurse, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2.0f);
            }
        }

        /// <summary>
        /// Gives the assistant nurse stand_idle once, on the first tick she is not walking while
        /// flag 8 is below 1.0. Callers clear the flag before each new walk, so one call per
        /// arrival takes effect; calls while she stands still do nothing after that.
        /// </summary>
        private void CheckAsistantNurseWalk()
        {
            Entity assistantNurse = this.GetNurse(ASSISTANT_NURSE);
            WalkComponent assistantNurseWalk = assistantNurse.GetComponent<WalkComponent>();
            AnimModelComponent assistantNurseAnimModel = assistantNurse.GetComponent<AnimModelComponent>();
            if (!assistantNurseWalk.IsBusy() && this.GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1.0f)
            {
                this.SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                assistantNurseAnimModel.PlayAnimation("stand_idle");
            }
        }

        /// <summary>
        /// Starts the surgery nurse's UNTIL_INTERRUPTED use once she has stopped walking and is not
        /// using anything. It has no latch, so it runs again whenever she is found idle.
        /// UpdateStateUsingElecPenAgain ends the use.
        /// </summary>
        private void CheckSurgeryNurseInstruments()
        {
            Entity surgeryNurse = this.GetNurse(SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurse.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing())
            {
                surgeryNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
        }

        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, so the roll is 1 to 8 and never
        /// 0. For example, a roll of 4 becomes (BedPositions)4, AsssignPosition turns that into a
        /// position, and a blood spot is added at its integer tile through the patient's
        /// WalkComponent.
        /// </summary>
        private void MakeRandomMess()
        {
            BedPositions randomPosition = (BedPositions)UnityEngine.Random.Range(1, 9);

            this.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(this.AsssignPosition(randomPosition).ToVector2i(), true);
        }

        /// <summary>
        /// True only in STATE_IDLE, which this class enters at the end of
        /// UpdateStateProcedureFinished.
        /// </summary>
        public override bool IsIdle()
        {
            return this.m_stateData.m_state == STATE_IDLE;
        }
    }
}
