/*
 * Runs a surgery procedure as a state machine driven once per frame. ScriptUpdate adds the frame
 * time to m_stateData.m_timeInState and calls the update method that matches the current state
 * string. Each update method checks the walk, use and animation components of the staff, gives the
 * next orders, and calls SwitchState when its condition is met. Activate takes control of two
 * doctors and two nurses, stores their skill levels, step timings and a cycle count in the
 * numbered float parameters, and sends the nurses to wash. The staff then wash, dress and take
 * their positions, and the anesthesiologist prepares the patient. The surgeon repeats scalpel and
 * endoscope steps PARAM_CYCLES extra times before closing, then the team is released in two halves
 * and the assistant nurse stays with the patient.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// The class has no fields of its own beyond constants. Characters are looked up again on every
    /// call through GetDoctor and GetNurse, and all per-run state lives in m_stateData and the
    /// float parameters that SetParam and GetParam reach through the base class. To add a step, add
    /// a state constant, add a branch for it in ScriptUpdate, and have the step before it call
    /// SwitchState with that constant.
    /// </summary>
    public class ProcedureScriptTreatmentSurgeryLigiCauterization : ProcedureScript {
        // States - here's the so-called "stateflow". Game state machine is coded here.
        public const string STATE_IDLE												= "IDLE";

        /// <summary>
        /// These are the nurse preparation states. ScriptUpdate picks a branch by comparing
        /// m_stateData.m_state with these strings, so every value must differ from every other
        /// state value. A state with no branch there, such as STATE_IDLE, only keeps adding frame
        /// time.
        /// </summary>
        public const string STATE_NURSES_GOING_TO_WASH_HANDS						= "NURSES_GOING_TO_WASH_HANDS";
        public const string STATE_NURSES_WASHING_HANDS								= "NURSES_WASHING_HANDS";
        public const string STATE_NURSES_GOING_TO_PREPARE							= "NURSES_GOING_TO_PREPARE";
        public const string STATE_NURSES_PPEPARIRNG									= "NURSES_PPEPARIRNG";
        public const string STATE_NURSES_GOING_TO_PREPARE_PATIENT					= "NURSES_GOING_TO_PPEPARE_PATIENT";
        public const string STATE_NURSES_PPEPARIRNG_PATIENT							= "NURSES_PPEPARIRNG_PATIENT";

        /// <summary>
        /// Doctor preparation states. The doctors wash at the sinks the nurses have just left, then
        /// dress at the scrubs shelves. STATE_STAFF_GOING_TO_POSITIONS then waits until all four
        /// characters have walked to their spots around the bed.
        /// </summary>
        public const string STATE_DOCTORS_GOING_TO_WASH_HANDS						= "DOCTORS_GOING_TO_WASH_HANDS";
        public const string STATE_DOCTORS_WASHING_HANDS								= "DOCTORS_WASHING_HANDS";
        public const string STATE_DOCTORS_GOING_TO_DRESS							= "DOCTORS_GOING_TO_DRESS";
        public const string STATE_DOCTORS_DRESSING_UP								= "DOCTORS_DRESSING_UP";
        public const string STATE_STAFF_GOING_TO_POSITIONS							= "STAFF_GOING_TO_POSITIONS";

        /// <summary>
        /// Anesthesia states. The anesthesiologist sits at the machine for the stored
        /// anesthesiologist time, switches the machine on, then plays a chain of computer
        /// animations. After that the patient gets the respirator pose and the lights go on.
        /// </summary>
        public const string STATE_ANESTHEZIOLOGY_MACHINE_PREPARE					= "ANESTHEZIOLOGY_MACHINE_PREPARE";
        public const string STATE_ANESTHEZIOLOGY_MACHINE_START						= "ANESTHEZIOLOGY_MACHINE_START";
        public const string STATE_ANESTHEZIOLOGY_PREPARE_PATIENT					= "ANESTHEZIOLOGY_PREPARE_PATIENT";

        /// <summary>
        /// Surgery states, in order: handing over, cutting, the first endoscope step, then a loop
        /// of scalpel and repeat-endoscope steps that PARAM_CYCLES controls, then the close-up.
        /// Every timed step waits for more than PARAM_SURGERY_MAIN_SURGEON_TIME in state.
        /// </summary>
        public const string STATE_GIVING_SCALPEL									= "GIVING_SCALPEL";
        public const string STATE_CUTTING_PATIENT									= "CUTTING_PATIENT";
        public const string STATE_USING_ENDO_SET									= "USING_ENDO_SET";
        public const string STATE_USING_SCALPEL										= "USING_SCALPEL";
        public const string STATE_USING_ENDO_SET_AGAIN								= "STATE_USING_ENDO_SET_AGAIN";
        public const string STATE_PREPARE_FOR_CLOSING								= "PREPARE_FOR_CLOSING";
        public const string STATE_CLOSING_UP_PATIENT								= "CLOSING_UP_PATIENT";

        /// <summary>
        /// End sequence. The PART_ states undress, wash and release the surgeon and the surgery
        /// nurse. The patient is then woken and uncovered, and the REST_ states release the
        /// anesthesiologist. The assistant nurse then walks back to wait by the bed.
        /// </summary>
        public const string STATE_START_END_SEQUENCE								= "START_END_SEQUENCE";
        public const string STATE_PART_STAFF_GOING_TO_UNDRESS						= "PART_STAFF_GOING_TO_UNDRESS";
        public const string STATE_PART_STAFF_UNDRESSING_UP							= "PART_STAFF_UNDRESSING_UP";
        public const string STATE_PART_STAFF_GOING_TO_WASH							= "PART_STAFF_GOING_TO_WASH";
        public const string STATE_PART_STAFF_WASHING								= "PART_STAFF_WASHING";
        public const string STATE_WAKE_UP_PATIENT									= "WAKE_UP_PATIENT";
        public const string STATE_GOING_TO_UNCOVER_PATIENT							= "GOING_TO_UNCOVER_PATIENT";
        public const string STATE_UNCOVER_PATIENT									= "UNCOVER_PATIENT";
        public const string STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE					= "TURN_OFF_ANESTEZIOLOGY_MACHINE";
        public const string STATE_REST_STAFF_GOING_TO_UNDRESS						= "REST_STAFF_GOING_TO_UNDRESS";
        public const string STATE_REST_STAFF_UNDRESSING_UP							= "REST_STAFF_UNDRESSING_UP";
        public const string STATE_REST_STAFF_GOING_TO_WASH							= "REST_STAFF_GOING_TO_WASH";
        public const string STATE_REST_STAFF_WASHING								= "STATE_REST_STAFF_WASHING";
        public const string STATE_ASSISTANT_NURSE_GOING_TO_WAIT						= "ASSISTANT_NURSE_GOING_TO_WAIT";
        public const string STATE_PROCEDURE_FINISHED								= "PROCEDURE_FINISHED";

        // Equipment indices.
        // Those are indices of tile objects used in procedure.
        // When character needs a tile object (i.e. "go to object and use")
        // then this index is used.
        private const int SINK_ONE              = 2;
        /// <summary>
        /// The sinks are used in pairs: in every washing step the first character of a pair goes to
        /// SINK_ONE and the second to SINK_TWO, so both can wash at once. Equipment slots 0 and 1
        /// have no constant here. The code reads them directly, takes slot 0's floor index for
        /// every bed position, and forces animation frames on both slots.
        /// </summary>
        private const int SINK_TWO              = 3;
        /// <summary>
        /// Both scrubs shelves are used for dressing before the surgery and for undressing after
        /// it, again one character per shelf. Shelf one takes the surgery nurse, then the surgeon,
        /// then the anesthesiologist; shelf two takes the assistant nurse, then the
        /// anesthesiologist, then the surgery nurse and the assistant nurse.
        /// </summary>
        private const int SCRUBS_SHELF_ONE      = 4;
        private const int SCRUBS_SHELF_TWO      = 5;
        /// <summary>
        /// Only the assistant nurse uses the warming cabinet, during the preparation walk. In
        /// UpdateStateNursesPreparing its local variable is named heatingTable.
        /// </summary>
        private const int WARMING_CABINET       = 6;
        /// <summary>
        /// Only the surgery nurse uses the equipment cabinet, while the assistant nurse is at the
        /// warming cabinet.
        /// </summary>
        private const int EQUIPMENT_CABINET     = 7;
        /// <summary>
        /// The surgery nurse holds the instrument table with an until-interrupted use at several
        /// points. Its animated frame is forced to 1 when she is pulled off it before the doctors
        /// dress, and to 0 when the close-up ends.
        /// </summary>
        private const int SURGERY_INSTRUMENTS   = 8;
        /// <summary>
        /// The STOOL slot is only a fallback. The anesthesiologist sits on the stool tagged "stool"
        /// that is closest to the anesthetic machine whenever the room search finds one.
        /// </summary>
        private const int STOOL                 = 9;
        /// <summary>
        /// The anesthetic machine's use orientation sets which way the anesthesiologist sits. Its
        /// animated frame goes to 1 when he starts it and back to 0 when he turns it off.
        /// </summary>
        private const int ANESTHETIC_MACHINE    = 10;
        /// <summary>
        /// The assistant nurse stands at the defibrillator with an until-interrupted use while the
        /// anesthesiologist prepares the machine. UpdateStateAnestheziologyPatientPrepare
        /// interrupts her there.
        /// </summary>
        private const int DEFIBBRILATOR         = 11;
        private const int MONITOR               = 12;

        
        // Parameter indices.
        // Parameters are simple float values that can be used for various purposes.
        private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL            = 0;
        /// <summary>
        /// Holds the anesthesiologist's level in SKILL_DOC_SPEC_ANESTHESIOLOGY, a fixed skill
        /// whatever the procedure is. GetActionTime takes it with a base of 8 to give
        /// PARAM_SURGERY_ANESTHEZIOLOGIST_TIME.
        /// </summary>
        private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL        = 1;
        /// <summary>
        /// Holds the surgery nurse's level in SKILL_NURSE_SPEC_MEDICAL_SURGERY. It is stored here,
        /// and none of the timings in this class use it.
        /// </summary>
        private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL           = 2;
        /// <summary>
        /// The CHECK parameters are one-shot latches that hold 0 or 1. A guarded block runs only
        /// while its latch is below 1 and sets it to 1, so the block fires on one frame even though
        /// the update runs every frame. A latch must be set back to 0 before a later state reuses
        /// it.
        /// </summary>
        private const int PARAM_MAIN_SURGEON_CHECK                      = 3;
        private const int PARAM_ANESTHEZIOLOGIST_CHECK                  = 4;
        private const int PARAM_SURGERY_NURSE_CHECK                     = 5;
        /// <summary>
        /// Three places reuse this assistant-nurse latch in turn: the nurses' walk to the sinks,
        /// CheckAsistantNursePreparingPatient and CheckAsistantNurseWalk.
        /// UpdateStateNursesGoingToWashHands and UpdateStateAnestheziologyPatientPrepare reset it
        /// to 0 before the next user, so each use poses her once.
        /// </summary>
        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1          = 6;
        /// <summary>
        /// This second assistant-nurse latch makes her exclamation bubble appear only once, when
        /// the patient is first found in BeingTreated. UpdateStateAnestheziologyPatientPrepare
        /// clears it.
        /// </summary>
        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2          = 7;
        /// <summary>
        /// Set once in Activate from GetActionTime(surgeon, 10, skill). It is the time each timed
        /// surgery step waits: cutting, the first endoscope step, every scalpel and
        /// repeat-endoscope step, and closing up.
        /// </summary>
        private const int PARAM_SURGERY_MAIN_SURGEON_TIME               = 8;
        /// <summary>
        /// Set once in Activate from GetActionTime(anesthesiologist, 8, skill). Only
        /// UpdateStateAnestheziologyMachinePrepare reads it.
        /// </summary>
        private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME           = 9;
        /// <summary>
        /// The number of extra scalpel and endoscope rounds still to run, stored as a float.
        /// Activate sets it to 2 or 4, and UpdateStateUsingEndoSetAgain counts it down to 0.
        /// </summary>
        private const int PARAM_CYCLES                                  = 10;
        


        /// <summary>
        /// Doctor slots: 0 is the surgeon and 1 the anesthesiologist. These are the indexes that
        /// UpdateStatePartStaffWashing and UpdateStateRestStaffWashing set to null in
        /// m_procedureScene.m_doctors when each doctor is released.
        /// </summary>
        private const int SURGEON       = 0;
        private const int ANESTHESIOLOGIST = 1;

        /// <summary>
        /// Nurse slots: 0 is the surgery nurse, whose m_nurses entry is set to null when she is
        /// released. The assistant nurse's slot 1 is left filled, because she is handed over to
        /// wait with the patient.
        /// </summary>
        private const int SURGERY_NURSE = 0;
        private const int ASSISTANT_NURSE = 1;

        /// <summary>
        /// Holds no state, so all setup waits for Activate.
        /// </summary>
        public ProcedureScriptTreatmentSurgeryLigiCauterization() { }

        // Called every frame, checks state and calls update for it. 
        public override void ScriptUpdate(float deltaTime)
        {
            // Increase time in state.
            m_stateData.m_timeInState += deltaTime;

            // Updating individual state.
            if (m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS)            UpdateStateNursesGoingToWashHands();
            else if (m_stateData.m_state == STATE_NURSES_WASHING_HANDS)             UpdateStateNursesWashingHands();
            else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE)          UpdateStateNursesGoingToPrepare();
            else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG)                UpdateStateNursesPreparing();
            else if (m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT)  UpdateStateNursesGoingToPreparePatient();
            else if (m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT)        UpdateStateNursesPreparingPatient();

            else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS)      UpdateStateDoctorsGoingToWashHands();
            else if (m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS)            UpdateStateDoctorsWashingHands();
            else if (m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS)           UpdateStateDoctorsGoingToDress();
            else if (m_stateData.m_state == STATE_DOCTORS_DRESSING_UP)              UpdateStateDoctorsDressingUp();
            else if (m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS)         UpdateStateStaffGoingToPositions();

            else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE)   UpdateStateAnestheziologyMachinePrepare();
            else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START)     UpdateStateAnestheziologyMachineStart();
            else if (m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT)   UpdateStateAnestheziologyPatientPrepare();

            else if (m_stateData.m_state == STATE_GIVING_SCALPEL)                   UpdateStateGivingScalpel();
            else if (m_stateData.m_state == STATE_CUTTING_PATIENT)                  UpdateStateCuttingPatient();
            else if (m_stateData.m_state == STATE_USING_ENDO_SET)                   UpdateStateUsingEndoSet();
            else if (m_stateData.m_state == STATE_USING_SCALPEL)                    UpdateStateUsingScalpel();
            else if (m_stateData.m_state == STATE_USING_ENDO_SET_AGAIN)             UpdateStateUsingEndoSetAgain();
            else if (m_stateData.m_state == STATE_PREPARE_FOR_CLOSING)              UpdateStatePrepareForClosing();
            else if (m_stateData.m_state == STATE_CLOSING_UP_PATIENT)               UpdateStateClosingUpPatient();

            else if (m_stateData.m_state == STATE_START_END_SEQUENCE)               UpdateStateStartEndSequence();
            else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS)      UpdateStatePartStaffGoingToUndress();
            else if (m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP)         UpdateStatePartStaffUndressingUp();
            else if (m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH)         UpdateStatePartStaffGoingToWash();
            else if (m_stateData.m_state == STATE_PART_STAFF_WASHING)               UpdateStatePartStaffWashing();
            else if (m_stateData.m_state == STATE_WAKE_UP_PATIENT)                  UpdateStateWakeUpPatient();
            else if (m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT)         UpdateStateGoingToUncoverPatient();
            else if (m_stateData.m_state == STATE_UNCOVER_PATIENT)                  UpdateStateUncoverPatient();
            else if (m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE)   UpdateStateTurnOffAnesteziologyMachine();
            else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS)      UpdateStateRestStaffGoingToUndress();
            else if (m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP)         UpdateStateRestStaffUndressingUp();
            else if (m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH)         UpdateStateRestStaffGoingToWash();
            else if (m_stateData.m_state == STATE_REST_STAFF_WASHING)               UpdateStateRestStaffWashing();
            else if (m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT)    UpdateStateAssistanNurseGoingToWait();
            else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)               UpdateStateProcedureFinished();


        }

        /// <summary>
        /// Sets up one run. It takes control of all four staff, sends both nurses toward the sinks,
        /// fills the skill, timing and cycle parameters, reserves the room and enters the first
        /// nurse state. The later states read the cycle count and both timing parameters, and these
        /// are set only here.
        /// </summary>
        public override void Activate()
        {
            // This method is called after script has been loaded.
            // Scene data is loaded and ready - use it in this method to start the procedure.


            // Getting main characters.
            Entity doctor1 = GetDoctor(SURGEON);
            Entity doctor2 = GetDoctor(ANESTHESIOLOGIST);
            //Send message to character to override his behavior.
            SendMessage(doctor1, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            // Both doctors get OVERRIDE_BY_PROCEDURE_SCRIPT here and both nurses just below,
            // before this method gives any walk or use order.
            SendMessage(doctor2, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            // Nurse slot 0 is the surgery nurse, who handles instruments and stands at the table.
            // Slot 1 is the assistant nurse, who covers the patient and stays with them at the
            // end.
            Entity nurse1 = GetNurse(SURGERY_NURSE);
            Entity nurse2 = GetNurse(ASSISTANT_NURSE);
            //Send message to character to override his behavior.
            SendMessage(nurse1, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(nurse2, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            // Send first nurse to wash hands.
            TileObject sinkOne                                              = GetEquipment(SINK_ONE);
            TileObject sinkTwo                                              = GetEquipment(SINK_TWO);
            // Each walk order is paired with ReserveObject on the same tile object. The following
            // state later calls UseComponent.Activate with only a mode, so this reservation is
            // what links that use to this sink.
            nurse1.GetComponent<WalkComponent>().SetDestination(sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING);            
            nurse1.GetComponent<UseComponent>().ReserveObject(sinkOne);

            // Send second nurse to wash hands.            
            nurse2.GetComponent<WalkComponent>().SetDestination(sinkTwo.GetDefaultUsePosition(), sinkTwo.GetFloorIndex(), MovementType.WALKING);
            nurse2.GetComponent<UseComponent>().ReserveObject(sinkTwo);

            // Reads the surgeon's level in the skill given by the database ID of the procedure's
            // first required doctor qualification. UpdateStatePartStaffWashing later gives skill
            // points to the same ID. Indexing RequiredDoctorQualifications[0] means the procedure
            // must list at least one qualification.
            float doc1Level =  doctor1.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString());
            SetParam(PARAM_PROCEDURE_MAIN_SURGEON_SKILL, doc1Level);

            // The anesthesiologist's level always comes from SKILL_DOC_SPEC_ANESTHESIOLOGY, the
            // same skill that UpdateStateRestStaffWashing rewards.
            float doc2Level = doctor2.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_SPEC_ANESTHESIOLOGY");
            SetParam(PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL, doc2Level);

            float nurse1Level = nurse1.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
            SetParam(PARAM_PROCEDURE_SURGERY_NURSE_SKILL, nurse1Level);

            // Each duration is computed once from a base figure and a skill level: 10 for the
            // surgeon's steps and 8 for the anesthesiologist's machine preparation. Because the
            // results are stored here, a change in skill during the run does not change the step
            // timing.
            SetParam(PARAM_SURGERY_MAIN_SURGEON_TIME, GetActionTime(doctor1, 10, doc1Level));
            SetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime(doctor2, 8, doc2Level));

            // A surgeon above level 3 gets 2 extra rounds; any other level, 3 included, gets 4.
            // Traced through UpdateStateUsingEndoSetAgain, 2 cycles run the scalpel and
            // repeat-endoscope states 3 times each and 4 cycles run them 5 times each. Counting
            // cutting, the first endoscope step and closing, that is 9 or 13 waits of the surgeon
            // time.
            if(doc1Level > 3f)
            {
                SetParam(PARAM_CYCLES, 2f);
            }
            else
            {
                SetParam(PARAM_CYCLES, 4f);
            }

            // Marks the room as reserved by this script only when the room entity exists.
            // UpdateStateProcedureFinished clears the same field behind the same null check. With
            // no room entity, the stool search in UpdateStateDoctorsDressingUp also falls back to
            // the STOOL slot.
            if (m_stateData.m_procedureScene.m_room.GetEntity() != null)
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this;


            // Copies the level of the second specialization of the doctor in m_doctors slot 0 into
            // the state data. This has to happen before UpdateStatePartStaffWashing sets that slot
            // to null.
            m_stateData.m_employeeLevel = m_stateData.m_procedureScene.m_doctors[0].GetEntity().
                GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2.m_level;

            // Called once, at the start of the run, before the first state switch.
            AddSurgeryStatistics();

            // The first state is entered last, so every parameter above is in place before
            // ScriptUpdate runs a state update.
            SwitchState(STATE_NURSES_GOING_TO_WASH_HANDS);
        }
        
        #region States
        //===========================================================================================================================
        //===========================================================================================================================

        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateNursesGoingToWashHands()
        {

            // Each nurse starts a single use of her reserved sink on the first frame she is
            // standing and not already using it. The latch stops a second activation after that
            // single use ends while the other nurse is still walking.
            Entity nurse1                                       = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentNurse1                   = nurse1.GetComponent<WalkComponent>();
            UseComponent useComponentNurse1                     = nurse1.GetComponent<UseComponent>();

            Entity nurse2                                       = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentNurse2                   = nurse2.GetComponent<WalkComponent>();
            UseComponent useComponentNurse2                     = nurse2.GetComponent<UseComponent>();

            if(!walkComponentNurse1.IsBusy() && !useComponentNurse1.IsUsing() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1)
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                useComponentNurse1.Activate(UseComponentMode.SINGLE_USE);
            }

            if(!walkComponentNurse2.IsBusy() && !useComponentNurse2.IsUsing() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                useComponentNurse2.Activate(UseComponentMode.SINGLE_USE);
            }

            // Called in every nurse preparation state. Once a nurse has stopped walking and using
            // and her animation is idle, it gives her a looping stand_idle.
            NursesIdleStateCheck();

            // The switch waits only for both walks to end. The activation checks above test the
            // same not-walking condition earlier in the method, so a nurse who arrives on the last
            // frame is still activated. Both latches go back to 0 because
            // UpdateStateStaffGoingToPositions and CheckAsistantNursePreparingPatient reuse them;
            // left at 1, those one-shot blocks would be skipped.
            if(!walkComponentNurse1.IsBusy() && !walkComponentNurse2.IsBusy())
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 0);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_NURSES_WASHING_HANDS);
            }
            
        }

        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateNursesWashingHands()
        {
            Entity nurse1                                       = GetNurse(SURGERY_NURSE);
            UseComponent useComponentNurse1                     = nurse1.GetComponent<UseComponent>();
            Entity nurse2                                       = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponentNurse2                     = nurse2.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            // Waits until neither nurse's UseComponent reports busy, which means both single sink
            // uses are over. It then sends the surgery nurse to scrubs shelf one and the assistant
            // nurse to shelf two, each with a reservation.
            if(!useComponentNurse1.IsBusy() && !useComponentNurse2.IsBusy())
            {
                TileObject scrubsShelves1                       = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject scrubsShelves2                       = GetEquipment(SCRUBS_SHELF_TWO);
                nurse1.GetComponent<WalkComponent>().SetDestination(scrubsShelves1.GetDefaultUsePosition(), scrubsShelves1.GetFloorIndex(), MovementType.WALKING);
                nurse1.GetComponent<UseComponent>().ReserveObject(scrubsShelves1);
                nurse2.GetComponent<WalkComponent>().SetDestination(scrubsShelves2.GetDefaultUsePosition(), scrubsShelves2.GetFloorIndex(), MovementType.WALKING);
                nurse2.GetComponent<UseComponent>().ReserveObject(scrubsShelves2);

                SwitchState(STATE_NURSES_GOING_TO_PREPARE);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateNursesGoingToPrepare()
        {
            Entity nurse1                                       = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentNurse1                   = nurse1.GetComponent<WalkComponent>();
            UseComponent useComponentNurse1                     = nurse1.GetComponent<UseComponent>();

            Entity nurse2                                       = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentNurse2                   = nurse2.GetComponent<WalkComponent>();
            UseComponent useComponentNurse2                     = nurse2.GetComponent<UseComponent>();

            // Same arrival pattern as the walk to the sinks but without a latch: a nurse is
            // activated on any frame in which she stands at her shelf and isn't using it.
            if(!walkComponentNurse1.IsBusy() && useComponentNurse1.IsUsing() == false)
            {
                useComponentNurse1.Activate(UseComponentMode.SINGLE_USE);
            }

            if(!walkComponentNurse2.IsBusy() && useComponentNurse2.IsUsing() == false)
            {
                useComponentNurse2.Activate(UseComponentMode.SINGLE_USE);
            }

            NursesIdleStateCheck();

            // Moves on once both nurses have stopped walking. The single shelf uses may still be
            // running; UpdateStateNursesPreparing waits for them to finish.
            if (!walkComponentNurse1.IsBusy() && !walkComponentNurse2.IsBusy())
            {
                SwitchState(STATE_NURSES_PPEPARIRNG);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateNursesPreparing()
        {
            Entity nurse1                                       = GetNurse(SURGERY_NURSE);
            UseComponent useComponentNurse1                     = nurse1.GetComponent<UseComponent>();

            Entity nurse2                                       = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponentNurse2                     = nurse2.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            // Waits until neither nurse is using her shelf, then gives both nurses their new
            // clothes and sends them to the cabinets. The surgery nurse goes to the equipment
            // cabinet and the assistant nurse to the warming cabinet, each with a reservation.
            if(!useComponentNurse1.IsUsing() && !useComponentNurse2.IsUsing())
            {
                TileObject cabinet                              = GetEquipment(EQUIPMENT_CABINET);
                TileObject heatingTable                         = GetEquipment(WARMING_CABINET);
                nurse1.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(), cabinet.GetFloorIndex(), MovementType.WALKING);
                nurse1.GetComponent<UseComponent>().ReserveObject(cabinet);

                // The scrubs colour comes from the surgery nurse's department dress code for
                // DRESS_CODE_SURGERY and is used for both nurses, so the assistant nurse wears
                // that department's colour too. The surgery nurse gets the surgeon styles and the
                // assistant nurse the scrubs styles, each given as a female and male pair.
                GameDBColor scrubsColor = nurse1.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                nurse1.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, scrubsColor, DressLevel.FULL);
                nurse2.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, scrubsColor, DressLevel.FULL);

                nurse2.GetComponent<WalkComponent>().SetDestination(heatingTable.GetDefaultUsePosition(), heatingTable.GetFloorIndex(), MovementType.WALKING);
                nurse2.GetComponent<UseComponent>().ReserveObject(heatingTable);

                SwitchState(STATE_NURSES_GOING_TO_PREPARE_PATIENT);
            }

        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateNursesGoingToPreparePatient()
        {
            Entity nurse1                                       = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentNurse1                   = nurse1.GetComponent<WalkComponent>();
            UseComponent useComponentNurse1                     = nurse1.GetComponent<UseComponent>();

            Entity nurse2                                       = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentNurse2                   = nurse2.GetComponent<WalkComponent>();
            UseComponent useComponentNurse2                     = nurse2.GetComponent<UseComponent>();

            // Same unlatched activation as UpdateStateNursesGoingToPrepare. It starts the single
            // cabinet uses on arrival and moves on once neither nurse is walking.
            if(!walkComponentNurse1.IsBusy() && useComponentNurse1.IsUsing() == false)
            {
                useComponentNurse1.Activate(UseComponentMode.SINGLE_USE);
            }

            if(!walkComponentNurse2.IsBusy() && useComponentNurse2.IsUsing() == false)
            {
                useComponentNurse2.Activate(UseComponentMode.SINGLE_USE);
            }

            NursesIdleStateCheck();

            if (!walkComponentNurse1.IsBusy() && !walkComponentNurse2.IsBusy())
            {
                SwitchState(STATE_NURSES_PPEPARIRNG_PATIENT);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateNursesPreparingPatient()
        {
            Entity nurse1                                       = GetNurse(SURGERY_NURSE);
            UseComponent useComponentNurse1                     = nurse1.GetComponent<UseComponent>();

            Entity nurse2                                       = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponentNurse2                     = nurse2.GetComponent<UseComponent>();

            NursesIdleStateCheck();
            
            // Both cabinet uses must be finished before the doctors are called. The doctors then
            // take the same two sinks the nurses used, so this keeps a nurse and a doctor from
            // being sent to one sink at the same time.
            if(!useComponentNurse1.IsUsing() && !useComponentNurse2.IsUsing())
            {
                CallDoctors();

                // The surgery nurse reserves the instrument table here.
                // UpdateStateDoctorsGoingToWashHands then starts her until-interrupted use of it
                // once she arrives.
                TileObject surgeryInstrumentsTable = GetEquipment(SURGERY_INSTRUMENTS);
                nurse1.GetComponent<WalkComponent>().SetDestination(surgeryInstrumentsTable.GetDefaultUsePosition(), surgeryInstrumentsTable.GetFloorIndex(), MovementType.WALKING);
                nurse1.GetComponent<UseComponent>().ReserveObject(surgeryInstrumentsTable);


                // The assistant nurse walks, with no reservation, to the bed position given for
                // the main surgeon, on the floor of equipment slot 0.
                // CheckAsistantNursePreparingPatient turns her toward that position's orientation
                // once she arrives.
                nurse2.GetComponent<WalkComponent>().SetDestination(AsssignPosition
                    (m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                
                SwitchState(STATE_DOCTORS_GOING_TO_WASH_HANDS);
            }
        }
        //       #####################################################################################################
        //       #####################################################################################################
        private void CallDoctors()
        {
            // Sends the surgeon to sink one and the anesthesiologist to sink two, reserving each
            // sink. UpdateStateDoctorsGoingToWashHands can then start each use with Activate and a
            // mode alone.
            Entity doctor1                                  = GetDoctor(SURGEON);
            Entity doctor2                                  = GetDoctor(ANESTHESIOLOGIST);
            TileObject sinkOne                              = GetEquipment(SINK_ONE);
            TileObject sinkTwo                              = GetEquipment(SINK_TWO);
            doctor1.GetComponent<WalkComponent>().SetDestination(sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING);
            doctor1.GetComponent<UseComponent>().ReserveObject(sinkOne);

            doctor2.GetComponent<WalkComponent>().SetDestination(sinkTwo.GetDefaultUsePosition(), sinkTwo.GetFloorIndex(), MovementType.WALKING);
            doctor2.GetComponent<UseComponent>().ReserveObject(sinkTwo);
        }

        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateDoctorsGoingToWashHands()
        {
            // Runs every frame of this state, before the arrival checks, so the assistant nurse's
            // facing, idle pose and one-time exclamation can happen while the others are still
            // walking.
            CheckAsistantNursePreparingPatient();
            Entity doctor1                                      = GetDoctor(SURGEON);
            WalkComponent walkComponentDoctor1                  = doctor1.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor1                    = doctor1.GetComponent<UseComponent>();
            Entity doctor2                                      = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentDoctor2                  = doctor2.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor2                    = doctor2.GetComponent<UseComponent>();
            Entity nurse1                                       = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentNurse1                   = nurse1.GetComponent<WalkComponent>();
            UseComponent useComponentNurse1                     = nurse1.GetComponent<UseComponent>();



            // These uses last until a later Interrupt call. UpdateStateDoctorsWashingHands ends
            // each doctor's sink use, and UpdateStateDoctorsGoingToDress ends the surgery nurse's
            // hold on the instrument table.
            if(!walkComponentDoctor1.IsBusy() && !useComponentDoctor1.IsUsing())
                useComponentDoctor1.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!walkComponentDoctor2.IsBusy() && !useComponentDoctor2.IsUsing())
                useComponentDoctor2.Activate(UseComponentMode.UNTIL_INTERRUPTED);

            if(!walkComponentNurse1.IsBusy() && !useComponentNurse1.IsUsing())
                useComponentNurse1.Activate(UseComponentMode.UNTIL_INTERRUPTED);


            
            Entity pacjent                                      = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hospComponent              = pacjent.GetComponent<HospitalizationComponent>();


            // As well as the three walks ending, the switch needs the patient's
            // HospitalizationState to be BeingTreated. Staff stay at the sinks and the table, with
            // no time limit, until the patient reaches that state. Only then does the assistant
            // nurse start cover_patient, with the bed foley sound played on the patient.
            if(!walkComponentDoctor1.IsBusy() && !walkComponentDoctor2.IsBusy() && !walkComponentNurse1.IsBusy()
                && hospComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated)
            {
                Entity nurse                                    = GetNurse(ASSISTANT_NURSE);
                AnimModelComponent animComponent                = nurse.GetComponent<AnimModelComponent>();
                animComponent.QueueAnimation("cover_patient", false, true);
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1f, 3f, true, false);
                SwitchState(STATE_DOCTORS_WASHING_HANDS);
            }
            
        }

        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateDoctorsWashingHands()
        {
            Entity nurse                                        = GetNurse(ASSISTANT_NURSE);
            AnimModelComponent animComponent                    = nurse.GetComponent<AnimModelComponent>();

            // The assistant nurse's animation coming back to idle marks the end of cover_patient.
            // Only then is the patient covered and the surgeon taken from sink one to scrubs shelf
            // one. Her stand_idle loop is started straight after the cover.
            if(animComponent.IsIdle())
            {
                CoverPatient();
                animComponent.PlayAnimation("stand_idle", true);

                Entity doctor1                                  = GetDoctor(SURGEON);
                doctor1.GetComponent<UseComponent>().Interrupt();
                TileObject scrubsShelves1                       = GetEquipment(SCRUBS_SHELF_ONE);
                doctor1.GetComponent<WalkComponent>().SetDestination(scrubsShelves1.GetDefaultUsePosition(), scrubsShelves1.GetFloorIndex(), MovementType.WALKING);
                doctor1.GetComponent<UseComponent>().ReserveObject(scrubsShelves1);
            }


            // The anesthesiologist's move to shelf two, and the state change itself, depend only
            // on more than 3 s passing in this state, not on the cover animation. The two doctors
            // leave their sinks under different conditions.
            if(m_stateData.m_timeInState > 3f)
            {
                Entity doctor2                                  = GetDoctor(ANESTHESIOLOGIST);                
                doctor2.GetComponent<UseComponent>().Interrupt();
                TileObject scrubsShelves2                       = GetEquipment(SCRUBS_SHELF_TWO);
                doctor2.GetComponent<WalkComponent>().SetDestination(scrubsShelves2.GetDefaultUsePosition(), scrubsShelves2.GetFloorIndex(), MovementType.WALKING);
                doctor2.GetComponent<UseComponent>().ReserveObject(scrubsShelves2);

                SwitchState(STATE_DOCTORS_GOING_TO_DRESS);
            }

        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateDoctorsGoingToDress()
        {
            Entity nurse1                                       = GetNurse(SURGERY_NURSE);
            UseComponent useComponentNurse1                     = nurse1.GetComponent<UseComponent>();

            // The local named heatingTable holds the SURGERY_INSTRUMENTS object. If the surgery
            // nurse is still using that object, her until-interrupted use is ended, the table is
            // forced to frame 1, the instruments sound plays and she goes back to stand_idle.
            TileObject heatingTable                             = GetEquipment(SURGERY_INSTRUMENTS);
            if(useComponentNurse1.IsUsing(heatingTable))
            {
                useComponentNurse1.Interrupt();
                heatingTable.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                AnimModelComponent animModel                    = nurse1.GetComponent<AnimModelComponent>();
                nurse1.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1f, 0f, true, false);
                animModel.PlayAnimation("stand_idle", true);                
            }




            Entity doctor1                                      = GetDoctor(SURGEON);
            WalkComponent walkComponentDoctor1                  = doctor1.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor1                    = doctor1.GetComponent<UseComponent>();
            Entity doctor2                                      = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentDoctor2                  = doctor2.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor2                    = doctor2.GetComponent<UseComponent>();

            // Each doctor starts an until-interrupted use of his reserved shelf on arrival.
            // UpdateStateDoctorsDressingUp interrupts both uses after its fixed delay.
            if(!walkComponentDoctor1.IsBusy() && !useComponentDoctor1.IsUsing())
            {
                useComponentDoctor1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if(!walkComponentDoctor2.IsBusy() && !useComponentDoctor2.IsUsing())
            {
                useComponentDoctor2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }


            if(!walkComponentDoctor1.IsBusy() && !walkComponentDoctor2.IsBusy())
            {
                SwitchState(STATE_DOCTORS_DRESSING_UP);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateDoctorsDressingUp()
        {
            // Dressing takes a fixed 3 s in state. After that both shelf uses are interrupted, and
            // the surgeon is put in the surgeon styles and the anesthesiologist in scrubs, using
            // the colour from the surgery nurse's department.
            if(m_stateData.m_timeInState > 3f)
            {
                Entity doctor1                                  = GetDoctor(SURGEON);
                doctor1.GetComponent<UseComponent>().Interrupt();
                
                Entity doctor2                                  = GetDoctor(ANESTHESIOLOGIST);
                doctor2.GetComponent<UseComponent>().Interrupt();


                Entity nurse1 = GetNurse(SURGERY_NURSE);
                GameDBColor scrubsColor = nurse1.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];

                doctor1.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, scrubsColor, DressLevel.FULL);
                doctor2.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, scrubsColor, DressLevel.FULL);


                
                Entity atsistantNurse = GetNurse(ASSISTANT_NURSE);
                WalkComponent assistanNurseWalkcomponent = atsistantNurse.GetComponent<WalkComponent>();
                TileObject defibrilatorTile = GetEquipment(DEFIBBRILATOR);
                // Find a stool closest to the anesthetic machine.

                TileObject anethesist = null;
                // Looks for the object tagged "stool" that is closest to the anesthetic machine's
                // default use tile inside the room entity. If the room entity is null or no stool
                // is found, the STOOL equipment slot is used instead.
                if(m_stateData.m_procedureScene.m_room.GetEntity() != null )
                    anethesist = MapScriptInterface.Instance.FindClosestObjectWithTags(GetEquipment(ANESTHETIC_MACHINE).GetDefaultUseTile(), 
                        m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "stool" });

                if(anethesist == null)
                {
                    anethesist = GetEquipment(STOOL);
                }

                // Sends each character to a spot: the surgeon to the main-surgeon bed position on
                // slot 0's floor, the anesthesiologist to sit on the chosen stool, and the surgery
                // nurse to her own bed position. The stool is reserved before GoSit is called.
                doctor1.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), 
                    GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                
                doctor2.GetComponent<UseComponent>().ReserveObject(anethesist); 
                doctor2.GetComponent<WalkComponent>().GoSit(anethesist, MovementType.WALKING);

                nurse1.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition),
                    GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                

                // The assistant nurse reserves the defibrillator and starts using it in
                // UpdateStateStaffGoingToPositions. She stays there until
                // UpdateStateAnestheziologyPatientPrepare interrupts her.
                assistanNurseWalkcomponent.SetDestination(defibrilatorTile.GetDefaultUsePosition(), defibrilatorTile.GetFloorIndex(), MovementType.WALKING);
                atsistantNurse.GetComponent<UseComponent>().ReserveObject(defibrilatorTile);
                
                
                SwitchState(STATE_STAFF_GOING_TO_POSITIONS);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateStaffGoingToPositions()
        {
            Entity doctor1                                  = GetDoctor(SURGEON);
            WalkComponent walkComponentDoctor1              = doctor1.GetComponent<WalkComponent>();
            Entity doctor2                                  = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentDoctor2              = doctor2.GetComponent<WalkComponent>();

            Entity nurse1                                   = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentSurgeryNurse         = nurse1.GetComponent<WalkComponent>();

            Entity nurse2                                   = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentAssistanNurse        = nurse2.GetComponent<WalkComponent>();
            UseComponent useComponentAssistanNurse          = nurse2.GetComponent<UseComponent>();

            // On arrival the surgeon gets the looping surgery idle and faces the orientation
            // AsssignOrientation gives for his bed position. The latch keeps this to a single
            // frame.
            if(!walkComponentDoctor1.IsBusy() && GetParam(PARAM_MAIN_SURGEON_CHECK) < 1f)
            {
                SetParam(PARAM_MAIN_SURGEON_CHECK, 1);
                doctor1.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                doctor1.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
            }
            // The anesthesiologist's sitting direction is set opposite to the machine's use
            // orientation, and the sit-in clip is queued ahead of a looping idle.
            // UpdateStateAnestheziologyMachineStart later turns him to face the use orientation
            // itself.
            if(!walkComponentDoctor2.IsBusy() && GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < 1f)
            {
                SetParam(PARAM_ANESTHEZIOLOGIST_CHECK, 1f);
                doctor2.GetComponent<WalkComponent>().ForceSittingDirection(DirectionExtensions.GetOppositeDirection(GetEquipment(ANESTHETIC_MACHINE).GetUseOrientation()));
                doctor2.GetComponent<AnimModelComponent>().QueueAnimation("sit_anesthetic_machine_in", false, true);
                doctor2.GetComponent<AnimModelComponent>().QueueAnimation("sit_anesthetic_machine_idle", true, false);
            }


            // The surgery nurse gets the plain stand_idle and faces her own bed position's
            // orientation.
            if(!walkComponentSurgeryNurse.IsBusy() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1f)
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 1f);
                nurse1.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                nurse1.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
            }
            // The assistant nurse's defibrillator use has no latch; IsUsing keeps it from starting
            // again while it runs.
            if(!walkComponentAssistanNurse.IsBusy() && !useComponentAssistanNurse.IsUsing())
            {
                useComponentAssistanNurse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            // All four walks must end before the switch. Every arrival block above tests the same
            // not-walking condition earlier in this method, so each character's setup has already
            // run on the frame the switch happens.
            if(!walkComponentDoctor1.IsBusy() && !walkComponentSurgeryNurse.IsBusy() && 
                !walkComponentDoctor2.IsBusy() && !walkComponentAssistanNurse.IsBusy())
            {
                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_PREPARE);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateAnestheziologyMachinePrepare()
        {
            
            // Waits for the stored anesthesiologist time. If GetActionTime had returned 6, the
            // switch would come on the first frame with more than 6 s in state. The
            // anesthesiologist then queues the sit-out clip and the machine shows frame 1.
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME))
            {
                Entity doctor2                              = GetDoctor(ANESTHESIOLOGIST);
                doctor2.GetComponent<AnimModelComponent>().QueueAnimation("sit_anesthetic_machine_out", false, true);

                TileObject anesteziologyClimateMachine      = GetEquipment(ANESTHETIC_MACHINE);
                anesteziologyClimateMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_START);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateAnestheziologyMachineStart()
        {
            Entity doctor2                              = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent animComponentDoctor2     = doctor2.GetComponent<AnimModelComponent>();

            // Waits for the sit-out clip to finish. It then turns the anesthesiologist's sitting
            // direction to the machine's use orientation and queues three computer clips. The idle
            // clip is queued with false, where the positions step queued its idle with true, and
            // the next state waits for IsIdle, so this chain has to end.
            if(animComponentDoctor2.IsIdle())
            {

                doctor2.GetComponent<WalkComponent>().ForceSittingDirection(GetEquipment(ANESTHETIC_MACHINE).GetUseOrientation());
                doctor2.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
                doctor2.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false);
                doctor2.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                SwitchState(STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);
            }
            
        }

        private void UpdateStateAnestheziologyPatientPrepare()
        {
            Entity doctor2                                  = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent animModelDoctor2             = doctor2.GetComponent<AnimModelComponent>();
            // Once the anesthesiologist's clip chain ends, the patient gets the respirator lying
            // pose and the anesthesiologist shows a thumbs-up bubble.
            if (animModelDoctor2.IsIdle())
            {
                Entity patient                              = m_stateData.m_procedureScene.m_patient.GetEntity();
                AnimModelComponent patientAnimComponent     = patient.GetComponent<AnimModelComponent>();

                patientAnimComponent.PlayLyingAnimation("lie_op_table_head_respirator", true);
                SpeakCharacter(doctor2, null, "BUBBLE_THUMB_UP", 2f);


                // Finds the lights tagged "operating_room_lights" in the room at the patient's
                // position, with PATIENT_PROCEDURE access. Every light found is switched on, and
                // an empty list leaves nothing changed. UpdateStateStartEndSequence switches off
                // the same tag.
                List<TileObject> surgeryLamp                = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>()),
                                                new string [] { "operating_room_lights" }, 
                                                AccessRights.PATIENT_PROCEDURE, false);

                foreach(TileObject lamp in surgeryLamp)
                {
                    lamp.SetLightEnabled(true);
                }


                doctor2.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_LAMP", SoundEventCategory.SFX, 1f, 0f, true, false);

                Entity assistanNurse                        = GetNurse(ASSISTANT_NURSE);
                UseComponent useComponentAssistanNurse      = assistanNurse.GetComponent<UseComponent>();

                // The assistant nurse's defibrillator use is ended before she is sent to her own
                // bed position on slot 0's floor.
                useComponentAssistanNurse.Interrupt();
                assistanNurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition),
                    GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                // Both assistant-nurse latches are cleared so that CheckAsistantNurseWalk, called
                // from the next two states, can pose her once she reaches her bed position.
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0f);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 0f);


                Entity doctor1 = GetDoctor(SURGEON);
                AnimModelComponent animComponentDoctor1 = doctor1.GetComponent<AnimModelComponent>();
                
                Entity surgeryNurse = GetNurse(SURGERY_NURSE);
                AnimModelComponent animComponentSurgeryNurse = surgeryNurse.GetComponent<AnimModelComponent>();
                // The surgeon asks for the laparo set, the nurse plays a one-time pass clip and
                // the surgeon a one-time take clip. UpdateStateGivingScalpel waits for both clips
                // to go idle.
                SpeakCharacter(doctor1, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_LAPARO_SET_PLEASE", 2f);
                animComponentSurgeryNurse.PlayAnimation("pass_item_side_right", false);
                animComponentDoctor1.PlayAnimation("take_item_side_left", false);
                surgeryNurse.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1f, 0f, true, false);

                SwitchState(STATE_GIVING_SCALPEL);

            }

        }
        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateGivingScalpel()
        {
            Entity doctor1                                  = GetDoctor(SURGEON);           
            AnimModelComponent animComponentDoctor1         = doctor1.GetComponent<AnimModelComponent>();

            Entity surgeryNurse                             = GetNurse(SURGERY_NURSE);
            AnimModelComponent animComponentSurgeryNurse    = surgeryNurse.GetComponent<AnimModelComponent>();

            // Checks each frame whether the assistant nurse has reached her bed position.
            // CheckAsistantNurseWalk is also called in UpdateStateCuttingPatient.
            CheckAsistantNurseWalk();
            if(animComponentSurgeryNurse.IsIdle() && animComponentDoctor1.IsIdle())
            {
                // The anesthesiologist checks are called once each at chosen step changes, taking
                // turns. The machine check runs here, at each scalpel step, when the first half of
                // the staff reach the sinks, and at uncovering. The patient check runs at the
                // endoscope steps and at wake-up.
                AnesteziologistMachineCheck(10);
                animComponentSurgeryNurse.PlayAnimation("stand_idle_surgery", true);
                SpeakCharacter(doctor1, null, "BUBBLE_SCALPEL_USE", 2f);
                // The surgeon queues the chest clip and then a looping idle, and he stays in that
                // loop through the timed cutting wait.
                animComponentDoctor1.QueueAnimation("surgery_chest_in", false, true);
                animComponentDoctor1.QueueAnimation("surgery_chest_idle", true, false);
                doctor1.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1f, 0f, true, false);
                SwitchState(STATE_CUTTING_PATIENT);
            }


        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateCuttingPatient()
        {
            Entity doctor1                                  = GetDoctor(SURGEON);
            AnimModelComponent animComponentDoctor1         = doctor1.GetComponent<AnimModelComponent>();
            CheckAsistantNurseWalk();


            // After the surgeon time, the patient is opened, blood is placed near the bed and the
            // surgeon calls for the laparo set. The chest clips are queued again.
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                MakeHoleInPatient();
                MakeRandomMess();
                SpeakCharacter(doctor1, null, "BUBBLE_LAPARO_SET_USE", 2f);
                animComponentDoctor1.QueueAnimation("surgery_chest_in", false, true);
                animComponentDoctor1.QueueAnimation("surgery_chest_idle", true, false);
                doctor1.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1f, 0f, true, false);



                // Objects tagged "angio_viewer" in the patient's room are forced to frame 2.
                // UpdateStatePrepareForClosing sets the same tag back to frame 0.
                List<TileObject> tilesMonitors              = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(
                                            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),
                                            new string[] { "angio_viewer" },
                                            AccessRights.PATIENT_PROCEDURE, false);

                foreach(TileObject monitor in tilesMonitors)
                {
                    monitor.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
                }

                // The surgery nurse goes back to the instrument table with a reservation.
                // CheckSurgeryNurseInstruments, called at the start of every later surgery state,
                // starts her until-interrupted use of it once she arrives.
                Entity surgeryNurse                     = GetNurse(SURGERY_NURSE);
                TileObject surgeryInstrumentsTable      = GetEquipment(SURGERY_INSTRUMENTS);
                surgeryNurse.GetComponent<WalkComponent>().SetDestination(surgeryInstrumentsTable.GetDefaultUsePosition(), 
                    surgeryInstrumentsTable.GetFloorIndex(), MovementType.WALKING);
                surgeryNurse.GetComponent<UseComponent>().ReserveObject(surgeryInstrumentsTable);
                SwitchState(STATE_USING_ENDO_SET);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateUsingEndoSet()
        {
            CheckSurgeryNurseInstruments();

            // The first endoscope step waits the surgeon time, runs the patient check, adds more
            // blood and hands over to the scalpel step.
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                AnesteziologistPatientCheck(10);
                MakeRandomMess();
                Entity doctor1                          = GetDoctor(SURGEON);
                SpeakCharacter(doctor1, null, "BUBBLE_SCALPEL_USE", 2f);
                SwitchState(STATE_USING_SCALPEL);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateUsingScalpel()
        {
            // This state is entered once from UpdateStateUsingEndoSet and again from
            // UpdateStateUsingEndoSetAgain for each remaining cycle. Each time it waits the
            // surgeon time and runs the machine check.
            CheckSurgeryNurseInstruments();

            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                AnesteziologistMachineCheck(10);
                Entity doctor1                          = GetDoctor(SURGEON);
                SpeakCharacter(doctor1, null, "BUBBLE_LAPARO_SET_USE", 2f);
                SwitchState(STATE_USING_ENDO_SET_AGAIN);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateUsingEndoSetAgain()
        {
            CheckSurgeryNurseInstruments();

            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                AnesteziologistPatientCheck(10);
                // While cycles remain, one is taken off and the loop returns to the scalpel step;
                // at 0 it moves on to closing. Starting from 2: 2 becomes 1 and it loops, 1
                // becomes 0 and it loops, then 0 goes to closing. So this state runs three times
                // for two cycles.
                if(GetParam(PARAM_CYCLES) > 0)
                {
                    SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1);
                    Entity doctor1                          = GetDoctor(SURGEON);
                    SpeakCharacter(doctor1, null, "BUBBLE_SCALPEL_USE", 2f);
                    SwitchState(STATE_USING_SCALPEL);
                }
                else
                {
                    SwitchState(STATE_PREPARE_FOR_CLOSING);
                }
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStatePrepareForClosing()
        {
            // This state has no timer or condition, so everything in it runs on the first frame.
            // The list named surgeryLamp holds the "angio_viewer" objects that cutting forced to
            // frame 2, and here they go back to frame 0.
            CheckSurgeryNurseInstruments();

            Entity doctor1                              = GetDoctor(SURGEON);
            AnimModelComponent animMacomponentDoctor1   = doctor1.GetComponent<AnimModelComponent>();


            SpeakCharacter(doctor1, null, "BUBBLE_CLOSING_UP", 2f);
            List<TileObject> surgeryLamp = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(
                                                        m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),
                                                        new string[] { "angio_viewer" },
                                                        AccessRights.PATIENT_PROCEDURE, false);

            foreach(TileObject lamp in surgeryLamp)
            {
                lamp.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            }

            SwitchState(STATE_CLOSING_UP_PATIENT);
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateClosingUpPatient()
        {
            CheckSurgeryNurseInstruments();

            // After the surgeon time the surgeon gives a thumbs-up, goes back to the surgery idle
            // and the patient is closed.
            if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                Entity doctor1                          = GetDoctor(SURGEON);
                AnimModelComponent doctor1AnimModel     = doctor1.GetComponent<AnimModelComponent>();


                SpeakCharacter(doctor1, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2f);
                doctor1AnimModel.PlayAnimation("stand_idle_surgery", true);

                CloseUpPatient();

                Entity surgeryNurse         = GetNurse(SURGERY_NURSE);
                TileObject surgesyInstruments = GetEquipment(SURGERY_INSTRUMENTS);

                // If the surgery nurse still holds the instrument table, her use is ended normally
                // and she goes back to stand_idle. Otherwise the table's User is cleared directly
                // so that no user stays assigned. Either way the table goes back to frame 0.
                if(surgeryNurse.GetComponent<UseComponent>().IsUsing(surgesyInstruments))
                {
                    surgeryNurse.GetComponent<UseComponent>().Interrupt();
                    surgesyInstruments.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    AnimModelComponent animNurse1       = surgeryNurse.GetComponent<AnimModelComponent>();
                    animNurse1.PlayAnimation("stand_idle", true);

                }
                else
                {
                    surgesyInstruments.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    surgeryNurse.LogWarning("Surgery nurse left unreserved surgery instruments - unreserving!");
                    surgesyInstruments.User = null;
                }

                SwitchState(STATE_START_END_SEQUENCE);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateStartEndSequence()
        {
            // After 2 s the operating-room lights are switched off. The surgeon heads to scrubs
            // shelf one and the surgery nurse to shelf two, each reserving the shelf, and the
            // assistant-nurse latch is set back to 0.
            if(m_stateData.m_timeInState > 2f)
            {
                Entity doctor1                              = GetDoctor(SURGEON);
                Entity nurse1                               = GetNurse(SURGERY_NURSE);

                List<TileObject> surgeryLamp                = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(
                                                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),
                                                new string[] { "operating_room_lights" },
                                                AccessRights.PATIENT_PROCEDURE, false);

                foreach(TileObject lamp in surgeryLamp)
                {
                    lamp.SetLightEnabled(false);
                }
                

                TileObject scrubsShelves1                   = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject scrubsShelves2                   = GetEquipment(SCRUBS_SHELF_TWO);
                doctor1.GetComponent<WalkComponent>().SetDestination(scrubsShelves1.GetDefaultUsePosition(), scrubsShelves1.GetFloorIndex(), MovementType.WALKING);
                doctor1.GetComponent<UseComponent>().ReserveObject(scrubsShelves1);
                nurse1.GetComponent<WalkComponent>().SetDestination(scrubsShelves2.GetDefaultUsePosition(), scrubsShelves2.GetFloorIndex(), MovementType.WALKING);
                nurse1.GetComponent<UseComponent>().ReserveObject(scrubsShelves2);


                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0f);
                SwitchState(STATE_PART_STAFF_GOING_TO_UNDRESS);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStatePartStaffGoingToUndress()
        {
            Entity doctor1                                  = GetDoctor(SURGEON);
            WalkComponent walkComponentDoctor1              = doctor1.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor1                = doctor1.GetComponent<UseComponent>();
            Entity nurse1                                   = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentNurse1               = nurse1.GetComponent<WalkComponent>();
            UseComponent useComponentNurse1                 = nurse1.GetComponent<UseComponent>();


            // The surgeon and the surgery nurse each start an until-interrupted shelf use when
            // they arrive. The switch waits only for both walks to end.
            if(!walkComponentDoctor1.IsBusy() && !useComponentDoctor1.IsUsing())
            {
                useComponentDoctor1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if(!walkComponentNurse1.IsBusy() && !useComponentNurse1.IsUsing())
            {
                useComponentNurse1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if(!walkComponentDoctor1.IsBusy() && !walkComponentNurse1.IsBusy())
            {
                SwitchState(STATE_PART_STAFF_UNDRESSING_UP);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStatePartStaffUndressingUp()
        {
            // Undressing takes 3 s. Then the uses are interrupted and RevertToDefaultClothes
            // undoes the clothing forced for the surgery. The surgeon is sent to sink one and the
            // surgery nurse to sink two, each reserving the sink.
            if(m_stateData.m_timeInState > 3f)
            {
                Entity doctor1                          = GetDoctor(SURGEON);
                doctor1.GetComponent<UseComponent>().Interrupt();
                
                Entity nurse1                           = GetNurse(SURGERY_NURSE);
                nurse1.GetComponent<UseComponent>().Interrupt();

                doctor1.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
                nurse1.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);


                TileObject sinkOne                      = GetEquipment(SINK_ONE);
                TileObject sinkTwo                      = GetEquipment(SINK_TWO);
                doctor1.GetComponent<WalkComponent>().SetDestination(sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING);
                doctor1.GetComponent<UseComponent>().ReserveObject(sinkOne);
                nurse1.GetComponent<WalkComponent>().SetDestination(sinkTwo.GetDefaultUsePosition(), sinkTwo.GetFloorIndex(), MovementType.WALKING);
                nurse1.GetComponent<UseComponent>().ReserveObject(sinkTwo);


                SwitchState(STATE_PART_STAFF_GOING_TO_WASH);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStatePartStaffGoingToWash()
        {
            // Here walkComponentDoctor2 and useComponentDoctor2 hold the surgery nurse's
            // components, not the anesthesiologist's.
            Entity doctor1                          = GetDoctor(SURGEON);
            WalkComponent walkComponentDoctor1      = doctor1.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor1        = doctor1.GetComponent<UseComponent>();
            Entity nurse1                           = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentDoctor2      = nurse1.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor2        = nurse1.GetComponent<UseComponent>();


            if(!walkComponentDoctor1.IsBusy() && !useComponentDoctor1.IsUsing())
            {
                useComponentDoctor1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if(!walkComponentDoctor2.IsBusy() && !useComponentDoctor2.IsUsing())
            {
                useComponentDoctor2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }



            if(!walkComponentDoctor1.IsBusy() && !walkComponentDoctor2.IsBusy())
            {
                // The machine check runs once, on the frame both characters have reached their
                // sinks.
                AnesteziologistMachineCheck(10);

                SwitchState(STATE_PART_STAFF_WASHING);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStatePartStaffWashing()
        {
            // Washing takes 3 s. Then the sink uses of the surgeon and the surgery nurse are
            // interrupted, and so is any use the anesthesiologist holds, even though he is
            // released only later.
            if(m_stateData.m_timeInState > 3f)
            {
                Entity doctor1                          = GetDoctor(SURGEON);
                doctor1.GetComponent<UseComponent>().Interrupt();
                Entity doctor2                          = GetDoctor(ANESTHESIOLOGIST);
                doctor2.GetComponent<UseComponent>().Interrupt();

                Entity nurse1                           = GetNurse(SURGERY_NURSE);
                nurse1.GetComponent<UseComponent>().Interrupt();

                // Give point to the doctor
                doctor1.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(),
                    Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);

                // The surgeon and the surgery nurse each get TWEAKABLE_SURGERY_SKILL_POINTS from
                // the database. The surgeon gets them in the qualification skill read in Activate,
                // and the nurse in SKILL_NURSE_SPEC_MEDICAL_SURGERY, the skill read for her there.
                nurse1.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY",
                    Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);


                // Each released character is sent a finished message, and its scene slot is set to
                // null right after. The update methods that follow call GetDoctor and GetNurse
                // only for the anesthesiologist and the assistant nurse.
                SendMessage(doctor1, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                m_stateData.m_procedureScene.m_doctors[0] = (Entity)null;
                
                SendMessage(nurse1, new Message(Messages.NURSE_FINISHED_PROCEDURE));
                m_stateData.m_procedureScene.m_nurses[0] = (Entity)null;


                Entity assitantNurse                    = GetNurse(ASSISTANT_NURSE);

                // The assistant nurse walks to the main-surgeon bed position, which the surgeon
                // has now left, to see to the patient waking.
                assitantNurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),
                    GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                SwitchState(STATE_WAKE_UP_PATIENT);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateWakeUpPatient()
        {
            Entity assitantNurse                    = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkCompomentNurse2       = assitantNurse.GetComponent<WalkComponent>();
            // Once she arrives she gets the surgery idle and faces that position's orientation.
            // The anesthesiologist announces the wake-up and the patient's pose changes from the
            // respirator variant to lie_op_table_head. The patient check then runs.
            if(!walkCompomentNurse2.IsBusy())
            {
                assitantNurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                assitantNurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));

                Entity doctor2                      = GetDoctor(ANESTHESIOLOGIST);
                SpeakCharacter(doctor2, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2f);
                Entity patient                      = m_stateData.m_procedureScene.m_patient.GetEntity();
                patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
                AnesteziologistPatientCheck(10);

                SwitchState(STATE_GOING_TO_UNCOVER_PATIENT);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateGoingToUncoverPatient()
        {
            Entity doctor2                          = GetDoctor(ANESTHESIOLOGIST);
            // Waits for the anesthesiologist's animation to be idle. The patient then answers with
            // a barely audible thumbs-up, and the assistant nurse queues cover_patient, the same
            // clip that was used to cover the patient, with the bed foley sound.
            if(doctor2.GetComponent<AnimModelComponent>().IsIdle())
            {
                Entity assitantNurse                    = GetNurse(ASSISTANT_NURSE);
                SpeakCharacter(m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2f);
                AnimModelComponent assitantNurseAnimModel = assitantNurse.GetComponent<AnimModelComponent>();
                assitantNurseAnimModel.QueueAnimation("cover_patient", false, true);
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1f, 3f, true, false);
                SwitchState(STATE_UNCOVER_PATIENT);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateUncoverPatient()
        {
            Entity nurse                            = GetNurse(ASSISTANT_NURSE);
            // The nurse's clip going idle marks the end of cover_patient. Only then does the
            // machine check run and UnCoverPatient set slots 0 and 1 to frame 0 with the idle
            // lying pose.
            if(nurse.GetComponent<AnimModelComponent>().IsIdle())
            {
                nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                AnesteziologistMachineCheck(10);
                UnCoverPatient();
                SwitchState(STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateTurnOffAnesteziologyMachine()
        {
            Entity doctor2                          = GetDoctor(ANESTHESIOLOGIST);
            // Waits for the anesthesiologist's animation to be idle. The machine then goes back to
            // frame 0, undoing the frame 1 it got when started. He and the assistant nurse head to
            // scrubs shelves one and two with reservations.
            if(doctor2.GetComponent<AnimModelComponent>().IsIdle())
            {
                TileObject anesteziologistMachine       = GetEquipment(ANESTHETIC_MACHINE);
                anesteziologistMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                Entity nurse2                           = GetNurse(ASSISTANT_NURSE);


                TileObject scrubsShelves1               = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject scrubsShelves2               = GetEquipment(SCRUBS_SHELF_TWO);
                doctor2.GetComponent<WalkComponent>().SetDestination(scrubsShelves1.GetDefaultUsePosition(), scrubsShelves1.GetFloorIndex(), MovementType.WALKING);
                doctor2.GetComponent<UseComponent>().ReserveObject(scrubsShelves1);
                nurse2.GetComponent<WalkComponent>().SetDestination(scrubsShelves2.GetDefaultUsePosition(), scrubsShelves2.GetFloorIndex(), MovementType.WALKING);
                nurse2.GetComponent<UseComponent>().ReserveObject(scrubsShelves2);

                SwitchState(STATE_REST_STAFF_GOING_TO_UNDRESS);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateRestStaffGoingToUndress()
        {
            Entity doctor2                          = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentDoctor2      = doctor2.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor2        = doctor2.GetComponent<UseComponent>();
            Entity nurse2                           = GetNurse(ASSISTANT_NURSE);
            // Here walkComponentDoctor1 and useComponentDoctor1 hold the assistant nurse's
            // components. Each character starts an until-interrupted shelf use on arrival.
            WalkComponent walkComponentDoctor1      = nurse2.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor1        = nurse2.GetComponent<UseComponent>();


            if(!walkComponentDoctor2.IsBusy() && !useComponentDoctor2.IsUsing())
            {
                useComponentDoctor2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if(!walkComponentDoctor1.IsBusy() && !useComponentDoctor1.IsUsing())
            {
                useComponentDoctor1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            // The switch waits only for both walks to end, as in the first half's undressing step.
            if(!walkComponentDoctor1.IsBusy() && !walkComponentDoctor2.IsBusy())
            {
                SwitchState(STATE_REST_STAFF_UNDRESSING_UP);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateRestStaffUndressingUp()
        {
            // After 3 s the shelf uses are interrupted and the clothes are reverted. The
            // anesthesiologist then goes to sink one and the assistant nurse to sink two.
            if(m_stateData.m_timeInState > 3f)
            {
                Entity doctor2                          = GetDoctor(ANESTHESIOLOGIST);
                doctor2.GetComponent<UseComponent>().Interrupt();
                Entity nurse2                           = GetNurse(ASSISTANT_NURSE);
                nurse2.GetComponent<UseComponent>().Interrupt();

                doctor2.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
                nurse2.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
                
                TileObject sinkOne                      = GetEquipment(SINK_ONE);
                TileObject sinkTwo                      = GetEquipment(SINK_TWO);
                doctor2.GetComponent<WalkComponent>().SetDestination(sinkOne.GetDefaultUsePosition(), sinkOne.GetFloorIndex(), MovementType.WALKING);
                doctor2.GetComponent<UseComponent>().ReserveObject(sinkOne);
                nurse2.GetComponent<WalkComponent>().SetDestination(sinkTwo.GetDefaultUsePosition(), sinkTwo.GetFloorIndex(), MovementType.WALKING);
                nurse2.GetComponent<UseComponent>().ReserveObject(sinkTwo);


                SwitchState(STATE_REST_STAFF_GOING_TO_WASH);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateRestStaffGoingToWash()
        {
            Entity doctor2                          = GetDoctor(ANESTHESIOLOGIST);
            WalkComponent walkComponentDoctor2      = doctor2.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor2        = doctor2.GetComponent<UseComponent>();
            Entity nurse2                           = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentDoctor1      = nurse2.GetComponent<WalkComponent>();
            UseComponent useComponentDoctor1        = nurse2.GetComponent<UseComponent>();


            // Here too the Doctor1 locals hold the assistant nurse's components. Both sink uses
            // are started until interrupted, and the switch waits only for both walks.
            if(!walkComponentDoctor1.IsBusy() && !useComponentDoctor1.IsUsing())
            {
                useComponentDoctor1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if(!walkComponentDoctor2.IsBusy() && !useComponentDoctor2.IsUsing())
            {
                useComponentDoctor2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }



            if(!walkComponentDoctor1.IsBusy() && !walkComponentDoctor2.IsBusy())
            {
                SwitchState(STATE_REST_STAFF_WASHING);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateRestStaffWashing()
        {
            // After 3 s the anesthesiologist's sink use ends. He gets
            // TWEAKABLE_SURGERY_SKILL_POINTS in SKILL_DOC_SPEC_ANESTHESIOLOGY and a finished
            // message, and m_doctors slot 1 is set to null. The assistant nurse's use is
            // interrupted and she walks back to the main-surgeon bed position.
            if(m_stateData.m_timeInState > 3f)
            {
                Entity doctor2                          = GetDoctor(ANESTHESIOLOGIST);
                doctor2.GetComponent<UseComponent>().Interrupt();


                doctor2.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY",
                    Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);


                SendMessage(doctor2, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                m_stateData.m_procedureScene.m_doctors[1] = (Entity)null;

                Entity nurse                            = GetNurse(ASSISTANT_NURSE);
                nurse.GetComponent<UseComponent>().Interrupt();

                nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),
                    GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateAssistanNurseGoingToWait()
        {
            Entity nurse                            = GetNurse(ASSISTANT_NURSE);
            // When she arrives she faces the main-surgeon position's orientation and plays
            // stand_idle before the final state.
            if(!nurse.GetComponent<WalkComponent>().IsBusy())
            {
                nurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);



                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UpdateStateProcedureFinished()
        {
            // Runs in full on one frame. The assistant nurse gets the surgery skill points in
            // SKILL_NURSE_QUALIF_PATIENT_CARE and the wait-with-patient message, and becomes the
            // patient's m_watchingNurse. Unlike the other three, her m_nurses slot is not set to
            // null.
            Entity nurse                            = GetNurse(ASSISTANT_NURSE);
            nurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE",
                Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);

            SendMessage(nurse, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = nurse;

            // Clears the room reservation made in Activate, behind the same null check. Switching
            // to STATE_IDLE then makes IsIdle return true, and ScriptUpdate has no branch for that
            // state.
            if (m_stateData.m_procedureScene.m_room.GetEntity() != null)
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = (Entity)null;


            SwitchState(STATE_IDLE);
            
        }


        #endregion

        #region Animation Switching

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void CoverPatient()
        {
            // Covering forces equipment slots 0 and 1 to frame 1 and gives the patient the
            // lie_op_table_head pose. Called once, from UpdateStateDoctorsWashingHands.
            TileObject mainLigh                 = GetEquipment(0);
            TileObject sideLigh                 = GetEquipment(1);
            mainLigh.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            sideLigh.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void UnCoverPatient()
        {
            // Uncovering puts slots 0 and 1 back to frame 0 and gives the patient
            // lie_op_table_idle, the last patient pose this script sets.
            TileObject mainLigh                 = GetEquipment(0);
            TileObject sideLigh                 = GetEquipment(1);
            mainLigh.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            sideLigh.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", true);
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void MakeHoleInPatient()
        {
            // Opening sets slots 0 and 1 to frame 2 and the patient's respirator pose. It runs
            // when the cutting wait ends.
            TileObject mainLigh                 = GetEquipment(0);
            TileObject sideLigh                 = GetEquipment(1);
            mainLigh.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
            sideLigh.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void CloseUpPatient()
        {
            // Closing puts slots 0 and 1 back to frame 1 with the respirator pose still on, so the
            // slot frames go 1, 2, 1, then 0 at uncovering.
            TileObject mainLigh                 = GetEquipment(0);
            TileObject sideLigh                 = GetEquipment(1);
            mainLigh.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            sideLigh.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void NursesIdleStateCheck()
        {
            // Gives a nurse stand_idle only when she is not walking, her UseComponent reports not
            // busy (IsBusy, where most other checks use IsUsing), and her animation is idle.
            Entity nurse1                           = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentNurse1       = nurse1.GetComponent<WalkComponent>();
            UseComponent useComponentNurse1         = nurse1.GetComponent<UseComponent>();
            AnimModelComponent animModelNurse1      = nurse1.GetComponent<AnimModelComponent>();

            Entity nurse2                           = GetNurse(ASSISTANT_NURSE);
            UseComponent useComponentNurse2         = nurse2.GetComponent<UseComponent>();
            AnimModelComponent animModelNurse2      = nurse2.GetComponent<AnimModelComponent>();
            WalkComponent walkComponentNurse2       = nurse2.GetComponent<WalkComponent>();


            if(!walkComponentNurse1.IsBusy() && !useComponentNurse1.IsBusy() && animModelNurse1.IsIdle())
            {
                animModelNurse1.PlayAnimation("stand_idle", true);
            }
            if(!walkComponentNurse2.IsBusy() && !useComponentNurse2.IsBusy() && animModelNurse2.IsIdle())
            {
                animModelNurse2.PlayAnimation("stand_idle", true);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void CheckAsistantNursePreparingPatient()
        {
            Entity nurse                            = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentNurse2       = nurse.GetComponent<WalkComponent>();
            AnimModelComponent animModelNurse2      = nurse.GetComponent<AnimModelComponent>();
            // Once the assistant nurse stops walking, this turns her to face the main-surgeon
            // position's orientation with stand_idle, a single time per latch reset.
            if(!walkComponentNurse2.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                animModelNurse2.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                animModelNurse2.PlayAnimation("stand_idle", true);
            }

            Entity pacjent                          = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hospComponent  = pacjent.GetComponent<HospitalizationComponent>();

            // Gives the exclamation bubble once, when she is standing and the patient is already
            // in BeingTreated. That is the same patient condition
            // UpdateStateDoctorsGoingToWashHands waits for.
            if(!walkComponentNurse2.IsBusy() && hospComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated
                && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 1f);
                SpeakCharacter(nurse, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2f);                
            }
            
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void CheckAsistantNurseWalk()
        {
            Entity nurse                            = GetNurse(ASSISTANT_NURSE);
            WalkComponent walkComponentNurse2       = nurse.GetComponent<WalkComponent>();
            AnimModelComponent animModelNurse2      = nurse.GetComponent<AnimModelComponent>();
            // Poses the assistant nurse once when she reaches her bed position. She faces
            // AssistantNursePosition's orientation with the surgery idle, using the latch that
            // UpdateStateAnestheziologyPatientPrepare cleared.
            if(!walkComponentNurse2.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                animModelNurse2.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
                animModelNurse2.PlayAnimation("stand_idle_surgery", true);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void CheckSurgeryNurseInstruments()
        {
            Entity nurse1                               = GetNurse(SURGERY_NURSE);
            WalkComponent walkComponentSurgeryNurse     = nurse1.GetComponent<WalkComponent>();
            UseComponent useCompontent                  = nurse1.GetComponent<UseComponent>();
            // Called at the start of every surgery step after cutting. On the first frame she
            // stands at the instrument table without using it, it starts the until-interrupted use
            // that UpdateStateClosingUpPatient ends.
            if(!walkComponentSurgeryNurse.IsBusy() && !useCompontent.IsUsing())
            {
                useCompontent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
        }

        //       #####################################################################################################
        //       #####################################################################################################
        //       #####################################################################################################
        private void MakeRandomMess()
        {
            // UnityEngine.Random.Range with int arguments excludes the upper bound, so this picks
            // a value from 1 to 8 and never 0. The value is cast to a BedPositions entry, and
            // AsssignPosition turns it into the tile where blood is added through the patient's
            // WalkComponent.
            BedPositions position = (BedPositions)UnityEngine.Random.Range(1, 9);

            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().
                AddBlood(AsssignPosition(position).ToVector2i(false), true);
        }
        #endregion

        // Returns true if procedure script is not active.
        public override bool IsIdle() { return m_stateData.m_state == STATE_IDLE; }       
    }
}
