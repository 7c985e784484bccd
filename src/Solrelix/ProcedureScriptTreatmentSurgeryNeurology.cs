/*
 * Runs a surgery procedure as a state machine driven once per frame, with three doctors (surgeon,
 * anesthesiologist, assistant) and two nurses taken from the procedure scene. Activate sends each
 * staff member an override message and reserves the room. It stores skill levels and action
 * durations through SetParam, then enters the first nurse state. After that, ScriptUpdate adds
 * deltaTime to the state timer and calls the handler whose state string matches. Each handler
 * polls walking, use and animation components and, once its wait condition holds, gives new orders
 * and calls SwitchState. Script parameters serve as one-shot latches and as a loop switch that
 * handlers share.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
    public class ProcedureScriptTreatmentSurgeryNeurology : ProcedureScript
    {
        /// <summary>
        /// No branch in ScriptUpdate handles this value, so once the script is here only the timer
        /// keeps changing. IsIdle reports true only for this value, and
        /// UpdateStateProcedureFinished is the only handler that switches to it.
        /// </summary>
        public const String STATE_IDLE = "IDLE";

        /// <summary>
        /// ScriptUpdate matches these values by string equality, so every value must stay distinct
        /// from the others. The code here refers only to the constants, which is why a value such
        /// as NURSES_GOING_TO_PPEPARE_PATIENT can differ in spelling from its constant's name.
        /// </summary>
        public const String STATE_NURSES_GOING_TO_WASH_HANDS = "NURSES_GOING_TO_WASH_HANDS";
        public const String STATE_NURSES_WASHING_HANDS = "NURSES_WASHING_HANDS";

        public const String STATE_NURSES_GOING_TO_PPEPARE = "NURSES_GOING_TO_PPEPARE";
        public const String STATE_NURSES_PPEPARIRNG = "NURSES_PPEPARIRNG";

        public const String STATE_NURSES_GOING_TO_PREPARE_PATIENT = "NURSES_GOING_TO_PPEPARE_PATIENT";
        public const String STATE_NURSES_PPEPARIRNG_PATIENT = "NURSES_PPEPARIRNG_PATIENT";

        public const String STATE_DOCTORS_GOING_TO_WASH_HANDS = "DOCTORS_GOING_TO_WASH_HANDS";
        public const String STATE_DOCTORS_WASHING_HANDS = "DOCTORS_WASHING_HANDS";

        public const String STATE_DOCTORS_GOING_TO_DRESS = "DOCTORS_GOING_TO_DRESS";
        public const String STATE_DOCTORS_DRESSING_UP = "DOCTORS_DRESSING_UP";

        public const String STATE_STAFF_GOING_TO_POSITIONS = "STAFF_GOING_TO_POSITIONS";


        public const String STATE_ANESTHEZIOLOGY_MACHINE_PREPARE = "ANESTHEZIOLOGY_MACHINE_PREPARE";
        public const String STATE_ANESTHEZIOLOGY_MACHINE_START = "ANESTHEZIOLOGY_MACHINE_START";
        public const String STATE_ANESTHEZIOLOGY_PREPARE_PATIENT = "ANESTHEZIOLOGY_PREPARE_PATIENT";

        public const String STATE_GIVING_SCALPEL = "GIVING_SCALPEL_IN";

        public const String STATE_GOING_FOR_ELEC_PEN = "GOING_FOR_ELEC_PEN";
        public const String STATE_USING_ELEC_PEN_MACHINE = "USING_ELEC_PEN_MACHINE";
        public const String STATE_GOING_WITH_ELEC_PEN = "GOING_WITH_ELEC_PEN";
        public const String STATE_GIVING_ELEC_PEN = "GIVING_ELEC_PEN";

        public const String STATE_GOING_FOR_SUCTION_PEN = "GOING_FOR_SUCTION_PEN";
        public const String STATE_USING_SUCTION_PEN_MACHINE = "USING_SUCTION_PEN_MACHINE";
        public const String STATE_GOING_WITH_SUCTION_PEN = "GOING_WITH_SUCTION_PEN";
        public const String STATE_GIVING_SUCTION_PEN = "GIVING_SUCTION_PEN";

        public const String STATE_USING_SCALPEL = "USING_SCALPEL";
        public const String STATE_CUTTING_PATIENT = "CUTTING_PATIENT";

        public const String STATE_USING_PEN = "USING_PEN";

        /// <summary>
        /// The instrument used in this state is not fixed here: its request and use bubbles come
        /// from the procedure's SpeechBubbleRefPlease and SpeechBubbleRefUse.
        /// </summary>
        public const String STATE_GIVING_INSTRUMENT = "GIVING_HACKSAW_DRILL_PROSTHESIS";
        public const String STATE_USING_INSTRUMENT = "SUSING_HACKSAW_DRILL_PROSTHESIS";

        public const String STATE_USING_PEN_AGAIN = "USING_ELEC_PEN_AGAIN";

        public const String STATE_CLOSING_UP_PATIENT = "CLOSING_UP_PATIENT";

        public const String STATE_START_END_SEQUENCE = "START_END_SEQUENCE";

        public const String STATE_PART_STAFF_GOING_TO_UNDRESS = "PART_STAFF_GOING_TO_UNDRESS";
        public const String STATE_PART_STAFF_UNDRESSING_UP = "PART_STAFF_UNDRESSING_UP";
        public const String STATE_PART_STAFF_GOING_TO_WASH = "PART_STAFF_GOING_TO_WASH";
        public const String STATE_PART_STAFF_WASHING = "PART_STAFF_WASHING";

        public const String STATE_WAKE_UP_PATIENT = "WAKE_UP_PATIENT";

        public const String STATE_GOING_TO_UNCOVER_PATIENT = "GOING_TO_UNCOVER_PATIENT";
        public const String STATE_UNCOVER_PATIENT = "UNCOVER_PATIENT";
        public const String STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE = "TURN_OFF_ANESTEZIOLOGY_MACHINE";

        public const String STATE_REST_STAFF_GOING_TO_UNDRESS = "REST_STAFF_GOING_TO_UNDRESS";
        public const String STATE_REST_STAFF_UNDRESSING_UP = "REST_STAFF_UNDRESSING_UP";
        public const String STATE_REST_STAFF_GOING_TO_WASH = "REST_STAFF_GOING_TO_WASH";
        public const String STATE_REST_STAFF_WASHING = "STATE_REST_STAFF_WASHING";

        public const String STATE_ASSISTANT_NURSE_GOING_TO_WAIT = "ASSISTANT_NURSE_GOING_TO_WAIT";

        public const String STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

        #region OBJECT_INDICES
        /// <summary>
        /// Indices into the scene's equipment list, read through GetEquipment. Indices 0 and 1 have
        /// no name here. The cover, uncover, hole and close helpers use them directly, and the
        /// floor index of equipment 0 is passed with every bed-side destination.
        /// </summary>
        private const int SINK_ONE = 2;
        private const int SINK_TWO = 3;
        private const int SINK_THREE = 4;

        private const int SCRUBS_SHELF_ONE = 5;
        private const int SCRUBS_SHELF_TWO = 6;
        private const int SCRUBS_SHELF_THREE = 7;

        private const int WARMING_CABINET = 8;
        private const int EQUIPMENT_CABINET = 9;

        private const int SURGERY_INSTRUMENTS = 10;
        private const int ELECTRO_MACHINE = 11;
        private const int STOOL = 12;
        private const int ANESTHETIC_MACHINE = 13;
        private const int DEFIBBRILATOR = 14;
        private const int SUCTION_MACHINE = 15;
        #endregion

        #region SCRIPT_PARAMETERS            

        /// <summary>
        /// Parameter slots for SetParam and GetParam. Slots 0 to 3 hold the skill levels read in
        /// Activate.
        /// </summary>
        private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL = 0;
        private const int PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL = 1;
        private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL = 2;
        private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL = 3;

        /// <summary>
        /// Slots 4 to 9 act as one-shot latches. A handler acts only while the value is below 1 and
        /// then sets it to 1, so the same order is not issued again on later frames. Several
        /// helpers share ACTION_1, and it is cleared each time the assistant nurse is sent to a new
        /// place.
        /// </summary>
        private const int PARAM_MAIN_SURGEON_CHECK = 4;
        private const int PARAM_ASSISTANT_SURGEON_CHECK = 5;
        private const int PARAM_ANESTHEZIOLOGIST_CHECK = 6;
        private const int PARAM_SURGERY_NURSE_CHECK = 7;

        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 = 8;
        private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2 = 9;

        /// <summary>
        /// Activate writes 2 or 4 into PARAM_CYCLES. PARAM_CYCLES_SWITCH toggles between 0 and 1
        /// and decides the next step in the loop of cutting, instrument and pen work.
        /// </summary>
        private const int PARAM_CYCLES = 10;
        private const int PARAM_CYCLES_SWITCH = 11;

        private const int PARAM_ITEM_ROUNDS = 12;
        /// <summary>
        /// PARAM_PATIENT_OPEN stays at 1 after the first cut, so MakeHoleInPatient runs once even
        /// though UpdateStateCuttingPatient is entered a second time later in the loop.
        /// </summary>
        private const int PARAM_PATIENT_OPEN = 13;

        /// <summary>
        /// These durations are set once in Activate and are compared against m_timeInState by the
        /// timed surgery states.
        /// </summary>
        private const int PARAM_SURGERY_MAIN_SURGEON_TIME = 14;
        private const int PARAM_SURGERY_ASSISTANT_DOCTOR_TIME = 15;
        private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME = 16;
        #endregion

        #region CHARACTER_INDEXES
        /// <summary>
        /// Doctor and nurse indices address separate lists (GetDoctor and m_doctors against
        /// GetNurse and m_nurses), so SURGEON and SURGERY_NURSE can both be 0. The doctor indices
        /// also select RequiredDoctorQualifications entries: index 0 for the surgeon and index 2
        /// for the assistant.
        /// </summary>
        private const int SURGEON = 0;
        private const int ANESTHESIOLOGIST = 1;
        private const int ASSISTANT = 2;

        private const int SURGERY_NURSE = 0;
        private const int ASSISTANT_NURSE = 1;
        #endregion

        public ProcedureScriptTreatmentSurgeryNeurology()
        {
        }

        /// <summary>
        /// Adds deltaTime to m_timeInState and runs at most one handler per call, chosen by
        /// comparing m_state with each constant in turn. A state string with no branch, STATE_IDLE
        /// included, runs nothing. Handlers that call SwitchState are picked up by the dispatch on
        /// the next call. The exception is UpdateStateUsingPenAgain, which chains directly into
        /// UpdateStateUsingScalpel or StartUsingInstrument.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            // Every timed wait below (more than 3, more than 2, or a duration parameter) reads
            // this counter, and it is incremented before any handler runs.
            m_stateData.m_timeInState += deltaTime;

            // In C#, == on strings compares values, so any string with the same text as the
            // constant matches, not only the constant object itself.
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
            else if (m_stateData.m_state == STATE_GIVING_INSTRUMENT)
            {
                UpdateStateGivingInstrument();
            }
            else if (m_stateData.m_state == STATE_USING_INSTRUMENT)
            {
                UpdateStateUsingInstrument();
            }
            else if (m_stateData.m_state == STATE_USING_PEN_AGAIN)
            {
                UpdateStateUsingPenAgain();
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
        }

        /// <summary>
        /// Prepares the run before the first update. It fetches all five staff and sends each
        /// OVERRIDE_BY_PROCEDURE_SCRIPT. It sends the two nurses to sinks one and two with those
        /// sinks reserved, reads the skill levels, derives the three durations, and switches to
        /// STATE_NURSES_GOING_TO_WASH_HANDS. Every doctor and nurse slot must be filled, because
        /// each entity is dereferenced with GetComponent right away.
        /// </summary>
        public override void Activate()
        {
            // Assign nurses to objects and positions
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
            Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);

            // We dont want them to clear after doctors leave
            SendMessage(mainSurgeonEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(surgeonAsistantEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(anesteziologistEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
            Entity assistantNurseEntity = GetNurse((int)ASSISTANT_NURSE);

            // We dont want them to clear after doctors leave
            SendMessage(surgeryNurseEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(assistantNurseEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            // Activate on UseComponent takes no object. Each ReserveObject here is paired with a
            // later Activate on the same component, which the next handler calls once the walk
            // ends.
            WalkComponent nurse1Walk = surgeryNurseEntity.GetComponent<WalkComponent>();
            TileObject nurse1Sink = GetEquipment(SINK_ONE);
            nurse1Walk.SetDestination(nurse1Sink.GetDefaultUsePosition(), nurse1Sink.GetFloorIndex(), MovementType.WALKING);
            UseComponent nurse1Use = surgeryNurseEntity.GetComponent<UseComponent>();
            nurse1Use.ReserveObject(nurse1Sink);

            WalkComponent nurse2Walk = assistantNurseEntity.GetComponent<WalkComponent>();
            TileObject nurse2Sink = GetEquipment(SINK_TWO);
            nurse2Walk.SetDestination(nurse2Sink.GetDefaultUsePosition(), nurse2Sink.GetFloorIndex(), MovementType.WALKING);
            UseComponent nurse2Use = assistantNurseEntity.GetComponent<UseComponent>();
            nurse2Use.ReserveObject(nurse2Sink);

            // Assign skill level modifier
            float skillLevelDoctor0 = mainSurgeonEntity.GetComponent<EmployeeComponent>().GetSkillLevel(
                m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString());
            SetParam(PARAM_PROCEDURE_MAIN_SURGEON_SKILL, skillLevelDoctor0);

            float skillLevelDoctor1 = surgeonAsistantEntity.GetComponent<EmployeeComponent>().GetSkillLevel(
                m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString());
            SetParam(PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL, skillLevelDoctor1);

            float skillLevelDoctor2 = anesteziologistEntity.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_SPEC_ANESTHESIOLOGY");
            SetParam(PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL, skillLevelDoctor2);

            float skillLevelNurse0 = surgeryNurseEntity.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
            SetParam(PARAM_PROCEDURE_SURGERY_NURSE_SKILL, skillLevelNurse0);

            // Assign surgery time
            SetParam(PARAM_SURGERY_MAIN_SURGEON_TIME, GetActionTime(mainSurgeonEntity, 10, skillLevelDoctor0));
            SetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME, GetActionTime(surgeonAsistantEntity, 8, skillLevelDoctor1));
            SetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime(anesteziologistEntity, 8, skillLevelDoctor2));

            // Modify hand washing cycles
            if (skillLevelDoctor0 > 3)
                SetParam(PARAM_CYCLES, 2);
            else
                SetParam(PARAM_CYCLES, 4);

            // The room may have no entity. The reservation is made only when one exists, and
            // UpdateStateProcedureFinished clears it under the same check.
            if (m_stateData.m_procedureScene.m_room.GetEntity() != null)
            {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this;
            }

            // Slot 0 of m_doctors is the SURGEON slot. This read must stay before
            // UpdateStatePartStaffWashing, which sets that slot to null.
            m_stateData.m_employeeLevel = m_stateData.m_procedureScene.m_doctors[0].GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2.m_level;

            AddSurgeryStatistics();

            SwitchState(STATE_NURSES_GOING_TO_WASH_HANDS);
        }

        /// <summary>
        /// Nurses are addressed here by the literal slots 0 and 1, which are the same as
        /// SURGERY_NURSE and ASSISTANT_NURSE. Each nurse starts a single use of her reserved sink
        /// once she stops walking. The state ends when both have stopped walking, and both latches
        /// are reset to 0 at that point so later states can reuse them.
        /// </summary>
        private void UpdateStateNursesGoingToWashHands()
        {
            Entity nurse1 = GetNurse(0);
            WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
            UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(1);
            WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
            UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();

            // The latch prevents a second wash: if a nurse's single use ends while the other nurse
            // is still walking, IsUsing turns false again, and without the latch the sink would be
            // activated once more.
            if (!nurse1Walk.IsBusy() && !nurse1Use.IsUsing() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1)
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                nurse1Use.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!nurse2Walk.IsBusy() && !nurse2Use.IsUsing() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                nurse2Use.Activate(UseComponentMode.SINGLE_USE);
            }

            NursesIdleStateCheck();

            // The activation checks above run earlier in the same frame. A nurse who stopped
            // walking on this frame has therefore already been activated before the state changes,
            // and UpdateStateNursesWashingHands then waits on the use components.
            if (!nurse1Walk.IsBusy() && !nurse2Walk.IsBusy())
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 0);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_NURSES_WASHING_HANDS);
            }
        }

        /// <summary>
        /// The idle check runs before the wait, so a nurse who finished washing early is given
        /// stand_idle while the other is still at her sink. Both nurses move to the scrubs shelves
        /// together, only after neither use is busy.
        /// </summary>
        private void UpdateStateNursesWashingHands()
        {
            Entity nurse1 = GetNurse(0);
            UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(1);
            UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            if (!nurse1Use.IsBusy() && !nurse2Use.IsBusy())
            {
                TileObject nurse1Target = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject nurse2Target = GetEquipment(SCRUBS_SHELF_TWO);

                WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
                nurse1Walk.SetDestination(nurse1Target.GetDefaultUsePosition(), nurse1Target.GetFloorIndex(), MovementType.WALKING);
                UseComponent nurse1Use2 = nurse1.GetComponent<UseComponent>();
                nurse1Use2.ReserveObject(nurse1Target);

                WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
                nurse2Walk.SetDestination(nurse2Target.GetDefaultUsePosition(), nurse2Target.GetFloorIndex(), MovementType.WALKING);
                UseComponent nurse2Use2 = nurse2.GetComponent<UseComponent>();
                nurse2Use2.ReserveObject(nurse2Target);

                SwitchState(STATE_NURSES_GOING_TO_PPEPARE);
            }
        }

        // Getting surgery clothes
        private void UpdateStateNursesGoingToPrepare()
        {
            // Only IsUsing guards Activate here, with no latch. The shelf use is therefore started
            // whenever a nurse stands still and is not using, for as long as the state lasts.
            Entity nurse1 = GetNurse(0);
            WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
            UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(1);
            WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
            UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();

            if (!nurse1Walk.IsBusy() && !nurse1Use.IsUsing())
            {
                nurse1Use.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!nurse2Walk.IsBusy() && !nurse2Use.IsUsing())
            {
                nurse2Use.Activate(UseComponentMode.SINGLE_USE);
            }

            NursesIdleStateCheck();

            // The switch tests only walking, so UpdateStateNursesPreparing is what actually waits
            // for the shelf uses to end.
            if (!nurse1Walk.IsBusy() && !nurse2Walk.IsBusy())
            {
                SwitchState(STATE_NURSES_PPEPARIRNG);
            }
        }

        /// <summary>
        /// Once both shelf uses are over, the surgery nurse is sent to the equipment cabinet and
        /// the assistant nurse to the warming cabinet. Their clothes are forced in the same step,
        /// before either nurse arrives.
        /// </summary>
        private void UpdateStateNursesPreparing()
        {
            Entity nurse1 = GetNurse(0);
            UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(1);
            UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            if (!nurse1Use.IsUsing() && !nurse2Use.IsUsing())
            {
                TileObject nurse1Target = GetEquipment(EQUIPMENT_CABINET);
                TileObject nurse2Target = GetEquipment(WARMING_CABINET);

                WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
                nurse1Walk.SetDestination(nurse1Target.GetDefaultUsePosition(), nurse1Target.GetFloorIndex(), MovementType.WALKING);
                UseComponent nurse1Use2 = nurse1.GetComponent<UseComponent>();
                nurse1Use2.ReserveObject(nurse1Target);

                AnimModelComponent nurse1Animation = nurse1.GetComponent<AnimModelComponent>();
                // The dress-code colour is read from the surgery nurse's department and reused for
                // the assistant nurse, so both wear the same colour. The surgery nurse gets the
                // full surgeon style and the assistant nurse gets scrubs.
                GameDBColor surgeryColor = nurse1.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                nurse1Animation.ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, surgeryColor, DressLevel.FULL);

                AnimModelComponent nurse2Animation = nurse2.GetComponent<AnimModelComponent>();
                nurse2Animation.ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, surgeryColor, DressLevel.FULL);

                WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
                nurse2Walk.SetDestination(nurse2Target.GetDefaultUsePosition(), nurse2Target.GetFloorIndex(), MovementType.WALKING);
                UseComponent nurse2Use2 = nurse2.GetComponent<UseComponent>();
                nurse2Use2.ReserveObject(nurse2Target);

                SwitchState(STATE_NURSES_GOING_TO_PREPARE_PATIENT);
            }
        }

        /// <summary>
        /// Same arrival-then-activate pattern as the shelf walk, this time at the two cabinets
        /// reserved in UpdateStateNursesPreparing.
        /// </summary>
        private void UpdateStateNursesGoingToPreparePatient()
        {
            Entity nurse1 = GetNurse(0);
            WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
            UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(1);
            WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
            UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();

            if (!nurse1Walk.IsBusy() && !nurse1Use.IsUsing())
            {
                nurse1Use.Activate(UseComponentMode.SINGLE_USE);
            }

            if (!nurse2Walk.IsBusy() && !nurse2Use.IsUsing())
            {
                nurse2Use.Activate(UseComponentMode.SINGLE_USE);
            }

            NursesIdleStateCheck();

            if (!nurse1Walk.IsBusy() && !nurse2Walk.IsBusy())
            {
                SwitchState(STATE_NURSES_PPEPARIRNG_PATIENT);
            }
        }

        // Preparing patient for surgery
        private void UpdateStateNursesPreparingPatient()
        {
            // When both cabinet uses have ended, CallDoctors sends the three doctors to the sinks.
            // The surgery nurse goes to the instrument table, and the assistant nurse walks to the
            // bed position listed for the main surgeon. CheckAsistantNursePreparingPatient later
            // turns her to face the bed there.
            Entity nurse1 = GetNurse(0);
            UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse(1);
            UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();

            NursesIdleStateCheck();

            if (!nurse1Use.IsUsing() && !nurse2Use.IsUsing())
            {
                CallDoctors();

                TileObject nurse1Target = GetEquipment(SURGERY_INSTRUMENTS);

                WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
                nurse1Walk.SetDestination(nurse1Target.GetDefaultUsePosition(), nurse1Target.GetFloorIndex(), MovementType.WALKING);
                UseComponent nurse1Use2 = nurse1.GetComponent<UseComponent>();
                nurse1Use2.ReserveObject(nurse1Target);

                WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
                // AsssignPosition converts a BedPositions value into a destination. The floor
                // index is taken from equipment 0, as for every bed-side walk in this script.
                nurse2Walk.SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                SwitchState(STATE_DOCTORS_GOING_TO_WASH_HANDS);
            }
        }

        #region *** Doctors ***
        /// <summary>
        /// The doctors use the same three sinks as the nurses: sink one for the surgeon, two for
        /// the assistant, three for the anesthesiologist. This is called only after both nurses'
        /// cabinet uses have ended, when they have already left the sinks.
        /// </summary>
        private void CallDoctors()
        {
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
            Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);

            TileObject doctor1Target = GetEquipment(SINK_ONE);
            TileObject doctor2Target = GetEquipment(SINK_TWO);
            TileObject doctor3Target = GetEquipment(SINK_THREE);

            WalkComponent mainSurgeonWalkComponent = mainSurgeonEntity.GetComponent<WalkComponent>();
            mainSurgeonWalkComponent.SetDestination(doctor1Target.GetDefaultUsePosition(), doctor1Target.GetFloorIndex(), MovementType.WALKING);
            UseComponent mainSurgeonUseComponent = mainSurgeonEntity.GetComponent<UseComponent>();
            mainSurgeonUseComponent.ReserveObject(doctor1Target);

            WalkComponent surgeonAsistantMovementComponent = surgeonAsistantEntity.GetComponent<WalkComponent>();
            surgeonAsistantMovementComponent.SetDestination(doctor2Target.GetDefaultUsePosition(), doctor2Target.GetFloorIndex(), MovementType.WALKING);
            UseComponent surgeonAsistantUseComponent = surgeonAsistantEntity.GetComponent<UseComponent>();
            surgeonAsistantUseComponent.ReserveObject(doctor2Target);

            WalkComponent anesteziologistWalkComponent = anesteziologistEntity.GetComponent<WalkComponent>();
            anesteziologistWalkComponent.SetDestination(doctor3Target.GetDefaultUsePosition(), doctor3Target.GetFloorIndex(), MovementType.WALKING);
            UseComponent anesteziologistUseComponent = anesteziologistEntity.GetComponent<UseComponent>();
            anesteziologistUseComponent.ReserveObject(doctor3Target);
        }

        /// <summary>
        /// Each doctor, and the surgery nurse at the instrument table, starts an UNTIL_INTERRUPTED
        /// use on arrival. Those uses continue until a later state calls Interrupt. The state ends
        /// only when all four have stopped walking and the patient's hospitalization state is
        /// BeingTreated. Until then, CheckAsistantNursePreparingPatient runs on every frame.
        /// </summary>
        private void UpdateStateDoctorsGoingToWashHands()
        {
            CheckAsistantNursePreparingPatient();

            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            WalkComponent mainSurgeonMovementComponent = mainSurgeonEntity.GetComponent<WalkComponent>();
            UseComponent mainSurgeonUseComponent = mainSurgeonEntity.GetComponent<UseComponent>();

            Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
            WalkComponent surgeonAsistantMovementComponent = surgeonAsistantEntity.GetComponent<WalkComponent>();
            UseComponent surgeonAsistantUseComponent = surgeonAsistantEntity.GetComponent<UseComponent>();
            
            Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
            WalkComponent anesteziologistWalkComponent = anesteziologistEntity.GetComponent<WalkComponent>();
            UseComponent anesteziologistUseComponent = anesteziologistEntity.GetComponent<UseComponent>();

            Entity surgeryNurse = GetNurse(0);
            WalkComponent surgeryNurseWalk = surgeryNurse.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            if (!mainSurgeonMovementComponent.IsBusy() && !mainSurgeonUseComponent.IsUsing())
            {
                mainSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!surgeonAsistantMovementComponent.IsBusy() && !surgeonAsistantUseComponent.IsUsing())
            {
                surgeonAsistantUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!anesteziologistWalkComponent.IsBusy() && !anesteziologistUseComponent.IsUsing())
            {
                anesteziologistUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing())
            {
                surgeryNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hospComponent = patientEntity.GetComponent<HospitalizationComponent>();

            if (!mainSurgeonMovementComponent.IsBusy() && !surgeonAsistantMovementComponent.IsBusy() 
                && !surgeryNurseWalk.IsBusy() && !anesteziologistWalkComponent.IsBusy() &&
                hospComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated)
            {
                // Cover the patient
                Entity anestheziologistNurse = GetNurse((int)ASSISTANT_NURSE);
                // The cover_patient animation is only queued here. The next state waits for the
                // assistant nurse's animation to go idle before CoverPatient changes the object
                // frames, so the visual swap follows the animation.
                AnimModelComponent assistanceNurseAnimComp = anestheziologistNurse.GetComponent<AnimModelComponent>();
                assistanceNurseAnimComp.QueueAnimation("cover_patient", false, true);
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1F, 3, true);
                SwitchState(STATE_DOCTORS_WASHING_HANDS);
            }
        }

        /// <summary>
        /// Two independent triggers share this handler. When the assistant nurse's animation is
        /// idle, the patient is covered and the surgeon is taken off the sink and sent to scrubs
        /// shelf one. Once the timer passes 3, the assistant and anesthesiologist are released to
        /// shelves two and three and the state ends. Neither trigger waits for the other.
        /// </summary>
        private void UpdateStateDoctorsWashingHands()
        {
            Entity nurse = GetNurse((int)ASSISTANT_NURSE);
            AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();
            if (anim.IsIdle())
            {
                CoverPatient();

                anim.PlayAnimation("stand_look_idle");

                Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
                UseComponent mainSurgeonUse = mainSurgeonEntity.GetComponent<UseComponent>();
                mainSurgeonUse.Interrupt();

                TileObject mainSurgeonTarget = GetEquipment(SCRUBS_SHELF_ONE);

                WalkComponent mainSurgeonWalk = mainSurgeonEntity.GetComponent<WalkComponent>();
                mainSurgeonWalk.SetDestination(mainSurgeonTarget.GetDefaultUsePosition(), mainSurgeonTarget.GetFloorIndex(), MovementType.WALKING);
                UseComponent mainSurgeonUse2 = mainSurgeonEntity.GetComponent<UseComponent>();
                mainSurgeonUse2.ReserveObject(mainSurgeonTarget);
            }

            if (m_stateData.m_timeInState > 3)
            {
                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                UseComponent asistantUse = surgeonAsistantEntity.GetComponent<UseComponent>();
                asistantUse.Interrupt();

                Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
                UseComponent anesteziologistUse = anesteziologistEntity.GetComponent<UseComponent>();
                anesteziologistUse.Interrupt();

                TileObject asistantTarget = GetEquipment(SCRUBS_SHELF_TWO);
                TileObject anesteziologistTarget = GetEquipment(SCRUBS_SHELF_THREE);

                WalkComponent asistantWalk = surgeonAsistantEntity.GetComponent<WalkComponent>();
                asistantWalk.SetDestination(asistantTarget.GetDefaultUsePosition(), asistantTarget.GetFloorIndex(), MovementType.WALKING);
                UseComponent asistantUse2 = surgeonAsistantEntity.GetComponent<UseComponent>();
                asistantUse2.ReserveObject(asistantTarget);

                WalkComponent anesteziologistWalk = anesteziologistEntity.GetComponent<WalkComponent>();
                anesteziologistWalk.SetDestination(anesteziologistTarget.GetDefaultUsePosition(), anesteziologistTarget.GetFloorIndex(), MovementType.WALKING);
                UseComponent anesteziologistUse2 = anesteziologistEntity.GetComponent<UseComponent>();
                anesteziologistUse2.ReserveObject(anesteziologistTarget);

                SwitchState(STATE_DOCTORS_GOING_TO_DRESS);
            }
        }

        /// <summary>
        /// The surgery nurse has been using the instrument table in UNTIL_INTERRUPTED mode since
        /// UpdateStateDoctorsGoingToWashHands. This block ends that use on the first frame it is
        /// seen, sets the table to frame 1 and plays the instrument sound.
        /// </summary>
        private void UpdateStateDoctorsGoingToDress()
        {
            Entity surgeryNurse = GetNurse((int)SURGERY_NURSE);
            UseComponent surgeryNurseUse = surgeryNurse.GetComponent<UseComponent>();

            TileObject equipmentTable = GetEquipment(SURGERY_INSTRUMENTS);
            if (surgeryNurseUse.IsUsing(equipmentTable))
            {
                // FORCE THE EQUIPMENT 
                surgeryNurseUse.Interrupt();
                // Hide dirty instruments
                equipmentTable.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                AnimModelComponent surgeryNurseAnim = surgeryNurse.GetComponent<AnimModelComponent>();                
                surgeryNurse.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1F, 0, true);
                surgeryNurseAnim.PlayAnimation("stand_look_idle");                
            }

            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            WalkComponent mainSurgeonWalkComponent = mainSurgeonEntity.GetComponent<WalkComponent>();
            UseComponent mainSurgeonUseComponent = mainSurgeonEntity.GetComponent<UseComponent>();

            Entity assistantSurgeonEntity = GetDoctor((int)ASSISTANT);
            WalkComponent assistantSurgeonWalkComponent = assistantSurgeonEntity.GetComponent<WalkComponent>();
            UseComponent assistantSurgeonUseComponent = assistantSurgeonEntity.GetComponent<UseComponent>();

            Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
            WalkComponent anesteziologistWalkComponent = anesteziologistEntity.GetComponent<WalkComponent>();
            UseComponent anesteziologistUseComponent = anesteziologistEntity.GetComponent<UseComponent>();

            // Doctors start dressing when they reach their shelves. The state changes once all
            // three have stopped walking, and UpdateStateDoctorsDressingUp ends the uses after its
            // own timer.
            if (!mainSurgeonWalkComponent.IsBusy() && !mainSurgeonUseComponent.IsUsing())
            {
                mainSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!assistantSurgeonWalkComponent.IsBusy() && !assistantSurgeonUseComponent.IsUsing())
            {
                assistantSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!anesteziologistWalkComponent.IsBusy() && !anesteziologistUseComponent.IsUsing())
            {
                anesteziologistUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!mainSurgeonWalkComponent.IsBusy() && !assistantSurgeonWalkComponent.IsBusy()
                && !anesteziologistWalkComponent.IsBusy())
            {
                SwitchState(STATE_DOCTORS_DRESSING_UP);
            }
        }

        /// <summary>
        /// After the timer passes 3, all three doctor uses are interrupted and their clothes are
        /// forced: surgeon style for the surgeon and assistant, scrubs for the anesthesiologist, in
        /// the surgery nurse's dress-code colour. All five staff are then sent to their operating
        /// positions in the same frame.
        /// </summary>
        private void UpdateStateDoctorsDressingUp()
        {
            if (m_stateData.m_timeInState > 3)
            {
                // Force stop
                Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
                mainSurgeonEntity.GetComponent<UseComponent>().Interrupt();

                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                surgeonAsistantEntity.GetComponent<UseComponent>().Interrupt();

                Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
                anesteziologistEntity.GetComponent<UseComponent>().Interrupt();

                // Assign dress
                Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
                GameDBColor surgeryColor = surgeryNurseEntity.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
                AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();
                mainSurgeonAnimation.ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, surgeryColor, DressLevel.FULL);
                AnimModelComponent asistantSurgeonAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();
                asistantSurgeonAnimation.ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, surgeryColor, DressLevel.FULL);
                AnimModelComponent anesteziologistAnimation = anesteziologistEntity.GetComponent<AnimModelComponent>();
                anesteziologistAnimation.ForceClothingStyle(new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, surgeryColor, DressLevel.FULL);

                Entity assistanceNurse = GetNurse((int)ASSISTANT_NURSE);
                WalkComponent nurseWalkComponent = assistanceNurse.GetComponent<WalkComponent>();

                TileObject nurseTarget = GetEquipment(DEFIBBRILATOR);
                // The seat is the stool closest to the anesthetic machine's default use tile
                // within the room. GetEquipment(STOOL) is used when the room entity is null or the
                // search returns null.
                TileObject anesteziologistTarget = null;
                if (m_stateData.m_procedureScene.m_room.GetEntity() != null)
                {
                    anesteziologistTarget = MapScriptInterface.Instance.FindClosestObjectWithTags(GetEquipment(ANESTHETIC_MACHINE).GetDefaultUseTile(), 
                        m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "stool" });
                }
                // Room is missing or there are no stools
                if (anesteziologistTarget == null)
                {
                    anesteziologistTarget = GetEquipment(STOOL);
                }

                // Get in position
                mainSurgeonEntity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                surgeonAsistantEntity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                anesteziologistEntity.GetComponent<UseComponent>().ReserveObject(anesteziologistTarget);
                anesteziologistEntity.GetComponent<WalkComponent>().GoSit(anesteziologistTarget, MovementType.WALKING);
                surgeryNurseEntity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                nurseWalkComponent.SetDestination(nurseTarget.GetDefaultUsePosition(), nurseTarget.GetFloorIndex(), MovementType.WALKING);
                assistanceNurse.GetComponent<UseComponent>().ReserveObject(nurseTarget);

                SwitchState(STATE_STAFF_GOING_TO_POSITIONS);
            }
        }
        #endregion *** Doctors ***

        /// <summary>
        /// Each arriving staff member is set up once, guarded by check params 4 to 7. The standing
        /// doctors get a looping surgery idle and face the direction AsssignOrientation gives for
        /// their bed position. The surgery nurse gets a plain idle. PARAM_SURGERY_NURSE_CHECK was
        /// reset to 0 in UpdateStateNursesGoingToWashHands, so it is free for this use.
        /// </summary>
        private void UpdateStateStaffGoingToPositions()
        {
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            WalkComponent mainSurgeonMovementComponent = mainSurgeonEntity.GetComponent<WalkComponent>();

            Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
            WalkComponent surgeonAsistantMovementComponent = surgeonAsistantEntity.GetComponent<WalkComponent>();

            Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
            WalkComponent anesteziologistWalkComponent = anesteziologistEntity.GetComponent<WalkComponent>();

            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
            WalkComponent surgeryNurseWalkComponent = surgeryNurseEntity.GetComponent<WalkComponent>();

            Entity ndsistantNurseEntity = GetNurse((int)ASSISTANT_NURSE);
            WalkComponent ndsistantNurseWalkComponent = ndsistantNurseEntity.GetComponent<WalkComponent>();
            UseComponent assistanceNurseUse = ndsistantNurseEntity.GetComponent<UseComponent>();

            if (!mainSurgeonMovementComponent.IsBusy() && GetParam(PARAM_MAIN_SURGEON_CHECK) < 1)
            {
                SetParam(PARAM_MAIN_SURGEON_CHECK, 1);
                mainSurgeonEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                mainSurgeonEntity.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
            }

            if (!surgeonAsistantMovementComponent.IsBusy() && GetParam(PARAM_ASSISTANT_SURGEON_CHECK) < 1)
            {
                SetParam(PARAM_ASSISTANT_SURGEON_CHECK, 1);
                surgeonAsistantEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
                surgeonAsistantEntity.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition));
            }

            if (!anesteziologistWalkComponent.IsBusy() && GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < 1)
            {
                SetParam(PARAM_ANESTHEZIOLOGIST_CHECK, 1);
                // Misterous chair direction offset
                anesteziologistEntity.GetComponent<WalkComponent>().ForceSittingDirection(
                    GetEquipment(ANESTHETIC_MACHINE).GetUseOrientation().GetOppositeDirection());
                anesteziologistEntity.GetComponent<AnimModelComponent>().QueueAnimation(
                    "sit_anesthetic_machine_in", false, true);
                anesteziologistEntity.GetComponent<AnimModelComponent>().QueueAnimation(
                    "sit_anesthetic_machine_idle", true, false);
            }

            if (!surgeryNurseWalkComponent.IsBusy() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1)
            {
                SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
                surgeryNurseEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");
                surgeryNurseEntity.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
            }

            // The assistant nurse has no latch. Whenever she stands still and is not using, the
            // defibrillator is set to frame 1 and an UNTIL_INTERRUPTED use starts.
            // UpdateStateAnestheziologyPatientPrepare interrupts that use and puts the
            // defibrillator back to frame 0.
            if (!ndsistantNurseWalkComponent.IsBusy() && !assistanceNurseUse.IsUsing())
            {
                TileObject nurseTarget = GetEquipment(DEFIBBRILATOR);
                nurseTarget.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                assistanceNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            // The transition waits for all five to stop walking but not for the set-up blocks
            // above. Because those blocks run earlier in the same frame, anyone who stopped
            // walking on this frame has already been set up.
            if (!mainSurgeonMovementComponent.IsBusy() && !surgeonAsistantMovementComponent.IsBusy() &&
                !surgeryNurseWalkComponent.IsBusy() && !anesteziologistWalkComponent.IsBusy() &&
                !ndsistantNurseWalkComponent.IsBusy())
            {
                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_PREPARE);
            }
        }

        /// <summary>
        /// Waits for the anesthesiologist's duration from Activate. If GetActionTime returned 6,
        /// for example, the state holds until m_timeInState exceeds 6. It then queues the sit-out
        /// animation and sets the machine to frame 1.
        /// </summary>
        private void UpdateStateAnestheziologyMachinePrepare()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME))
            {
                Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
                anesteziologistEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_anesthetic_machine_out", false, true);

                TileObject anesteziologistMachine = GetEquipment(ANESTHETIC_MACHINE);
                anesteziologistMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

                SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_START);
            }
        }

        /// <summary>
        /// Waits for the sit-out animation to finish, shown by an idle animation. It then turns the
        /// seat to the machine's use orientation and queues the pc in, idle and out animations,
        /// none of them looping. The next state waits for that whole sequence to end.
        /// </summary>
        private void UpdateStateAnestheziologyMachineStart()
        {
            Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
            AnimModelComponent anesteziologistAnim = anesteziologistEntity.GetComponent<AnimModelComponent>();

            if (anesteziologistAnim.IsIdle())
            {
                anesteziologistEntity.GetComponent<WalkComponent>().ForceSittingDirection(GetEquipment(ANESTHETIC_MACHINE).GetUseOrientation());
                anesteziologistEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
                anesteziologistEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false);
                anesteziologistEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                SwitchState(STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);
            }
        }

        /// <summary>
        /// When the pc sequence ends, this one frame does several things. It puts the patient on
        /// the respirator lying animation and turns on every operating_room_lights object in the
        /// patient's room. It frees the assistant nurse from the defibrillator and sends her to the
        /// electro machine. It also clears both assistant-nurse latches and starts the scalpel
        /// handover between the surgery nurse and the surgeon.
        /// </summary>
        private void UpdateStateAnestheziologyPatientPrepare()
        {
            Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);

            if (anesteziologistEntity.GetComponent<AnimModelComponent>().IsIdle())
            {
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);

                SpeakCharacter(anesteziologistEntity, null, "BUBBLE_THUMB_UP", 2.0f);
                // Turn lights ON
                List<TileObject> operatingLights = MapScriptInterface.Instance.FindAllObjectWithTags(
                    MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),
                    new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach (TileObject light in operatingLights)
                {
                    light.SetLightEnabled(true);
                }
                anesteziologistEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_LAMP", SoundEventCategory.SFX, 1F, 0, true);

                Entity nurseAssist = GetNurse((int)ASSISTANT_NURSE);
                UseComponent nurseAssistUse = nurseAssist.GetComponent<UseComponent>();
                WalkComponent nurseAssistWalk = nurseAssist.GetComponent<WalkComponent>();
                nurseAssistUse.Interrupt();

                TileObject nurseTarget = GetEquipment(DEFIBBRILATOR);
                nurseTarget.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                TileObject nurseAssitantTarget = GetEquipment(ELECTRO_MACHINE);
                nurseAssistWalk.SetDestination(nurseAssitantTarget.GetDefaultUsePosition(), nurseAssitantTarget.GetFloorIndex(), MovementType.WALKING);
                nurseAssistUse.ReserveObject(nurseAssitantTarget);

                // Clearing ACTION_1 lets CheckAsistantNurseWalk, called from
                // UpdateStateGivingScalpel, play stand_idle once when the nurse reaches the
                // electro machine. ACTION_2 is set only by CheckAsistantNursePreparingPatient.
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 0);

                Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
                AnimModelComponent mainSurgeonAnimModel = mainSurgeonEntity.GetComponent<AnimModelComponent>();
                Entity nurseEntity = GetNurse((int)SURGERY_NURSE);
                AnimModelComponent nurseAnimModel = nurseEntity.GetComponent<AnimModelComponent>();

                SpeakCharacter(mainSurgeonEntity, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2.0f);

                // The pass and take animations do not loop. UpdateStateGivingScalpel waits for
                // both to go idle before continuing.
                nurseAnimModel.PlayAnimation("pass_item_side_right", false);
                mainSurgeonAnimModel.PlayAnimation("take_item_side_left", false);
                nurseEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1F, 0, true);

                SwitchState(STATE_GIVING_SCALPEL);
            }
        }

        /// <summary>
        /// When both handover animations have finished, the assistant surgeon asks for the electric
        /// pen. The nurse may still be walking to the electro machine at that moment, and
        /// UpdateStateGoingForElecPen waits for her walk to end.
        /// </summary>
        private void UpdateStateGivingScalpel()
        {
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();

            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
            AnimModelComponent surgeryNurseAnimation = surgeryNurseEntity.GetComponent<AnimModelComponent>();

            CheckAsistantNurseWalk();
            if (surgeryNurseAnimation.IsIdle() && mainSurgeonAnimation.IsIdle())
            {
                mainSurgeonAnimation.PlayAnimation("stand_idle_surgery");
                surgeryNurseAnimation.PlayAnimation("stand_idle");

                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                SpeakCharacter(surgeonAsistantEntity, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2.0f);                
                SwitchState(STATE_GOING_FOR_ELEC_PEN);
            }
        }

        /// <summary>
        /// Starts a single use of the electro machine, reserved in
        /// UpdateStateAnestheziologyPatientPrepare, as soon as the assistant nurse stands still.
        /// </summary>
        private void UpdateStateGoingForElecPen()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
            if (!nurse2Walk.IsBusy())
            {
                UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
                nurse2Use.Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_USING_ELEC_PEN_MACHINE);
            }
        }

        private void UpdateStateUsingElecPenMachine()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();

            // A non-null first event (index 0) on the nurse's animation is the cue to show frame 1
            // on the machine during the use. The check repeats on every frame it holds, which only
            // sets the same frame again.
            if (nurse2.GetComponent<AnimModelComponent>().GetFirstEvent(0) != null)
             {
                 TileObject equipment = GetEquipment(ELECTRO_MACHINE);
                 equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
             }

            // When the use is no longer busy, the nurse carries the pen to the
            // AssistantNursePosition. AnesteziologistPatientCheck is called here with the
            // anesthetic machine index, as it is at several later steps.
            if (!nurse2Use.IsBusy())
            {
                nurse2.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                AnesteziologistPatientCheck(ANESTHETIC_MACHINE);
                SwitchState(STATE_GOING_WITH_ELEC_PEN);
            }
        }

        /// <summary>
        /// On arrival, the nurse turns to the orientation for her bed position, and the pass/take
        /// pair plays between her and the assistant surgeon.
        /// </summary>
        private void UpdateStateGoingWithElecPen()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            if (!nurse2.GetComponent<WalkComponent>().IsBusy())
            {
                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                AnimModelComponent surgeonAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();
                AnimModelComponent nurse2Anim = nurse2.GetComponent<AnimModelComponent>();
                nurse2Anim.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
                nurse2Anim.PlayAnimation("pass_equipment_side_left", false);
                surgeonAnimation.PlayAnimation("take_item_side_right", false);
                nurse2.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1F, 0, true);
                SwitchState(STATE_GIVING_ELEC_PEN);
            }
        }

        /// <summary>
        /// Needs both the nurse standing still and the assistant's take animation idle. The suction
        /// pen is then requested, the nurse is sent to the suction machine with it reserved, and
        /// ACTION_1 is cleared.
        /// </summary>
        private void UpdateStateGivingElecPen()
        {
            Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
            AnimModelComponent surgeonAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();

            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            if (!nurse2.GetComponent<WalkComponent>().IsBusy() && surgeonAnimation.IsIdle())
            {
                surgeonAnimation.PlayAnimation("stand_idle_surgery");

                SpeakCharacter(surgeonAsistantEntity, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2.0f);

                TileObject cabinets = GetEquipment(SUCTION_MACHINE);
                nurse2.GetComponent<WalkComponent>().SetDestination(cabinets.GetDefaultUsePosition(), cabinets.GetFloorIndex(), MovementType.WALKING);
                UseComponent useNurse = nurse2.GetComponent<UseComponent>();
                useNurse.ReserveObject(cabinets);
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_GOING_FOR_SUCTION_PEN);
            }
        }

        /// <summary>
        /// On arrival, AnesteziologistMachineCheck runs before the single use of the suction
        /// machine starts.
        /// </summary>
        private void UpdateStateGoingForSuctionPen()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            if (!nurse2.GetComponent<WalkComponent>().IsBusy())
            {
                AnesteziologistMachineCheck(ANESTHETIC_MACHINE);

                UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
                nurse2Use.Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_USING_SUCTION_PEN_MACHINE);
            }
        }

        /// <summary>
        /// Unlike the electro machine, the suction machine is set to frame 1 only after the use has
        /// finished. The nurse then walks back to the same bed position she used for the electric
        /// pen.
        /// </summary>
        private void UpdateStateUsingSuctionPenMachine()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            if (!nurse2.GetComponent<UseComponent>().IsBusy())
            {
                TileObject equipment = GetEquipment(SUCTION_MACHINE);
                equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

                nurse2.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition),
                    GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                SwitchState(STATE_GOING_WITH_SUCTION_PEN);
            }
        }

        /// <summary>
        /// Same handover as UpdateStateGoingWithElecPen, this time with the suction pen.
        /// </summary>
        private void UpdateStateGoingWithSuctionPen()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            if (!nurse2.GetComponent<WalkComponent>().IsBusy())
            {
                AnimModelComponent nurse2Anim = nurse2.GetComponent<AnimModelComponent>();
                nurse2Anim.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));

                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                AnimModelComponent surgeonAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();
                nurse2Anim.PlayAnimation("pass_equipment_side_left", false);
                surgeonAnimation.PlayAnimation("take_item_side_right", false);
                nurse2.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1F, 0, true);

                SwitchState(STATE_GIVING_SUCTION_PEN);
            }
        }

        /// <summary>
        /// When both handover animations finish, idle animations are restored and the state moves
        /// to the first cut. From here the assistant nurse stays at her bed position until
        /// UpdateStateStartEndSequence sends her away.
        /// </summary>
        private void UpdateStateGivingSuctionPen()
        {
            Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
            AnimModelComponent surgeonAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();

            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            AnimModelComponent nurse2Anim = nurse2.GetComponent<AnimModelComponent>();

            if (nurse2Anim.IsIdle() && surgeonAnimation.IsIdle())
            {
                AnesteziologistPatientCheck(ANESTHETIC_MACHINE);
                nurse2Anim.PlayAnimation("stand_idle");
                surgeonAnimation.PlayAnimation("stand_idle_surgery");
                SwitchState(STATE_USING_SCALPEL);
            }
        }

        /// <summary>
        /// Runs in a single frame with no wait: speech, the surgeon's chest-in then looping
        /// chest-idle, the foley sound, then CUTTING_PATIENT. UpdateStateUsingPenAgain also calls
        /// it directly to start the second cut.
        /// </summary>
        private void UpdateStateUsingScalpel()
        {
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();

            SpeakCharacter(mainSurgeonEntity, null, "BUBBLE_SCALPEL_USE", 2.0f);

            mainSurgeonAnimation.QueueAnimation("surgery_chest_in", false, true);
            mainSurgeonAnimation.QueueAnimation("surgery_chest_idle", true, false);
            mainSurgeonEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1F, 0, true);

            SwitchState(STATE_CUTTING_PATIENT);
        }

        /// <summary>
        /// After the surgeon's duration, the surgeon's chest-out and standing idle are queued, and
        /// the assistant takes over with the pen. Blood is added on both passes through this state,
        /// but the hole is made only on the first, because PARAM_PATIENT_OPEN stays at 1
        /// afterwards.
        /// </summary>
        private void UpdateStateCuttingPatient()
        {
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();

            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                mainSurgeonAnimation.QueueAnimation("surgery_chest_out", false, true);
                mainSurgeonAnimation.QueueAnimation("stand_idle_surgery", true, false);
                if (GetParam(PARAM_PATIENT_OPEN) < 1)
                {
                    SetParam(PARAM_PATIENT_OPEN, 1);
                    MakeHoleInPatient();
                    MakeRandomMess();
                }

                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                AnimModelComponent surgeonAsistantAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();
                surgeonAsistantAnimation.QueueAnimation("surgery_assistant_chest_in", false, true);
                surgeonAsistantAnimation.QueueAnimation("surgery_assistant_chest_idle", true, false);
                surgeonAsistantEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1F, 0, true);

                SpeakCharacter(surgeonAsistantEntity, null, "BUBBLE_ELEC_PEN_USE", 2.0f);                

                SwitchState(STATE_USING_PEN);
            }
        }

        /// <summary>
        /// Pen work lasts PARAM_SURGERY_ASSISTANT_DOCTOR_TIME. If the switch starts at 0, the order
        /// runs: cut, pen, instrument, pen again, instrument, pen again, second cut, pen, then
        /// closing. The first visit here sees 0 and calls NextSurgeryStep. The visit after the
        /// second cut sees 1 and calls PrepareToCloseUpPatient.
        /// </summary>
        private void UpdateStateUsingPen()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
            {
                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                AnimModelComponent surgeonAsistantAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();
                surgeonAsistantAnimation.QueueAnimation("surgery_assistant_chest_out", false, true);
                surgeonAsistantAnimation.QueueAnimation("stand_idle_surgery", true, false);

                if (GetParam(PARAM_CYCLES_SWITCH) < 1)
                {
                    NextSurgeryStep();
                } else
                {
                    PrepareToCloseUpPatient();
                }
            }
        }

        /// <summary>
        /// Starts the handover of the procedure's own instrument. The surgery nurse passes, the
        /// surgeon takes, and the request bubble is the procedure's SpeechBubbleRefPlease. The next
        /// state waits for both animations.
        /// </summary>
        private void NextSurgeryStep()
        {
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();
            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
            AnimModelComponent surgeryNurseAnimation = surgeryNurseEntity.GetComponent<AnimModelComponent>();

            surgeryNurseAnimation.PlayAnimation("pass_item_side_right", false);
            mainSurgeonAnimation.PlayAnimation("take_item_side_left", false);
            surgeryNurseEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_INSTRUMENTS", SoundEventCategory.SFX, 1F, 0, true);

            SpeakCharacter(mainSurgeonEntity, "DIALOGUE_STAFF_SURGEON_TOOL", m_stateData.GetProcedure().SpeechBubbleRefPlease, 2.0f);
            SwitchState(STATE_GIVING_INSTRUMENT);
        }

        /// <summary>
        /// Once both handover animations have ended, the surgery nurse is given stand_idle_surgery,
        /// and StartUsingInstrument switches the state in the same frame.
        /// </summary>
        private void UpdateStateGivingInstrument()
        {
            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
            AnimModelComponent surgeryNurseAnimation = surgeryNurseEntity.GetComponent<AnimModelComponent>();
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();

            if (mainSurgeonAnimation.IsIdle() && surgeryNurseAnimation.IsIdle())
            {
                surgeryNurseAnimation.PlayAnimation("stand_idle_surgery");
                StartUsingInstrument();
            }
        }

        /// <summary>
        /// Shared entry into STATE_USING_INSTRUMENT. It is called after the handover and again from
        /// UpdateStateUsingPenAgain for the second instrument round, which has no second handover.
        /// Each call runs AnesteziologistMachineCheck.
        /// </summary>
        private void StartUsingInstrument()
        {
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();

            SpeakCharacter(mainSurgeonEntity, "DIALOGUE_STAFF_SURGEON_TOOL", m_stateData.GetProcedure().SpeechBubbleRefUse, 2.0f);

            mainSurgeonAnimation.QueueAnimation("surgery_chest_in", false, true);
            mainSurgeonAnimation.QueueAnimation("surgery_chest_idle", true, false);
            mainSurgeonEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1F, 0, true);

            AnesteziologistMachineCheck(ANESTHETIC_MACHINE);

            SwitchState(STATE_USING_INSTRUMENT);
        }

        /// <summary>
        /// After the surgeon's duration, the surgeon stops, blood is added, and the assistant
        /// returns to the chest. The switch flips on every visit: 0 to 1 with the electric pen
        /// bubble, then 1 to 0 with the suction pen bubble. So the two instrument rounds are
        /// followed by different assistant tools, and both lead to STATE_USING_PEN_AGAIN.
        /// </summary>
        private void UpdateStateUsingInstrument()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
            {
                Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
                AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();

                mainSurgeonAnimation.QueueAnimation("surgery_chest_out", false, true);
                mainSurgeonAnimation.PlayAnimation("stand_idle_surgery");
                MakeRandomMess();

                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                AnimModelComponent surgeonAsistantAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();
                surgeonAsistantAnimation.QueueAnimation("surgery_assistant_chest_in", false, true);
                surgeonAsistantAnimation.QueueAnimation("surgery_assistant_chest_idle", true, false);
                surgeonAsistantEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1F, 0, true);

                if (GetParam(PARAM_CYCLES_SWITCH) < 1)
                {
                    SetParam(PARAM_CYCLES_SWITCH, 1);
                    SpeakCharacter(surgeonAsistantEntity, null, "BUBBLE_ELEC_PEN_USE", 2.0f);
                    SwitchState(STATE_USING_PEN_AGAIN);
                } else
                {
                    SetParam(PARAM_CYCLES_SWITCH, 0);
                    SpeakCharacter(surgeonAsistantEntity, null, "BUBBLE_SUCCION_PEN_USE", 2.0f);
                    SwitchState(STATE_USING_PEN_AGAIN);
                }
            }
        }

        /// <summary>
        /// Ends a pen round after the assistant's duration, adding blood and running
        /// AnesteziologistPatientCheck. With the switch at 1 (after the first instrument round), it
        /// goes straight into the second instrument round. With the switch at 0 (after the second
        /// round), it sets the switch to 1 and starts the second cut, whose later STATE_USING_PEN
        /// visit closes the patient.
        /// </summary>
        private void UpdateStateUsingPenAgain()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
            {
                AnesteziologistPatientCheck(ANESTHETIC_MACHINE);
                MakeRandomMess();

                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                AnimModelComponent surgeonAsistantAnimation = surgeonAsistantEntity.GetComponent<AnimModelComponent>();

                surgeonAsistantAnimation.QueueAnimation("surgery_assistant_chest_out", false, true);
                surgeonAsistantAnimation.QueueAnimation("stand_idle_surgery", true, false);

                if (GetParam(PARAM_CYCLES_SWITCH) < 1)
                {
                    SetParam(PARAM_CYCLES_SWITCH, 1);
                    UpdateStateUsingScalpel();
                } else
                {
                    StartUsingInstrument();
                }
            }
        }

        /// <summary>
        /// Runs in a single frame. The surgeon announces the closing and works the chest again,
        /// while the surgery nurse walks to the instrument table reserved for her, so
        /// UpdateStateClosingUpPatient can start her use there.
        /// </summary>
        private void PrepareToCloseUpPatient()
        {
            Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
            SpeakCharacter(mainSurgeonEntity, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2.0f);
            AnimModelComponent mainSurgeonAnimation = mainSurgeonEntity.GetComponent<AnimModelComponent>();

            mainSurgeonAnimation.QueueAnimation("surgery_chest_in", false, true);
            mainSurgeonAnimation.QueueAnimation("surgery_chest_idle", true, false);
            mainSurgeonEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1F, 0, true);

            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);

            TileObject cabinets = GetEquipment(SURGERY_INSTRUMENTS);
            surgeryNurseEntity.GetComponent<WalkComponent>().SetDestination(cabinets.GetDefaultUsePosition(), cabinets.GetFloorIndex(), MovementType.WALKING);
            UseComponent useNurse = surgeryNurseEntity.GetComponent<UseComponent>();
            useNurse.ReserveObject(cabinets);

            SwitchState(STATE_CLOSING_UP_PATIENT);
        }

        /// <summary>
        /// CheckSurgeryNurseInstruments starts the nurse's use when she arrives. The state ends
        /// only after the surgeon's duration has passed and the nurse is using something. The
        /// patient is then closed and the table is put back to frame 0.
        /// </summary>
        private void UpdateStateClosingUpPatient()
        {
            CheckSurgeryNurseInstruments();
            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);

            if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME) && surgeryNurseEntity.GetComponent<UseComponent>().IsUsing())
            {
                AnesteziologistMachineCheck(ANESTHETIC_MACHINE);

                Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
                SpeakCharacter(mainSurgeonEntity, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2.0f);
                CloseUpPatient();
                TileObject cabinets = GetEquipment(SURGERY_INSTRUMENTS);
                // If the nurse is using the table, it is released through Interrupt. Otherwise its
                // frame is reset, a warning is logged, and its User is cleared directly so the
                // table is not left held.
                if (surgeryNurseEntity.GetComponent<UseComponent>().IsUsing(cabinets))
                {
                    surgeryNurseEntity.GetComponent<UseComponent>().Interrupt();
                    cabinets.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    AnimModelComponent surgeryNurseAnimation = surgeryNurseEntity.GetComponent<AnimModelComponent>();
                    surgeryNurseAnimation.PlayAnimation("stand_look_idle");
                } else
                {
                    cabinets.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    surgeryNurseEntity.LogWarning("Surgery nurse left unreserved surgery instruments - unreserving!");
                    cabinets.User = null;
                }                

                SwitchState(STATE_START_END_SEQUENCE);
            }
        }

        /// <summary>
        /// After the timer passes 2, the operating lights in the patient's room are turned off. The
        /// surgeon, assistant and surgery nurse go to scrubs shelves one to three, and the
        /// assistant nurse goes to the suction machine. The anesthesiologist stays seated. ACTION_1
        /// is cleared for CheckAsistantNurseWalk in the next states.
        /// </summary>
        private void UpdateStateStartEndSequence()
        {
            if (m_stateData.m_timeInState > 2)
            {
                // Sending staff just to clear themselfs
                Entity surgeonEntity = GetDoctor((int)SURGEON);
                Entity doctorEntity = GetDoctor((int)ASSISTANT);
                Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
                Entity assistanceNurseEntity = GetNurse((int)ASSISTANT_NURSE);

                // clean up
                List<TileObject> operatingLights = MapScriptInterface.Instance.FindAllObjectWithTags(
                    MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),
                    new string[] { "operating_room_lights" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach (TileObject light in operatingLights)
                {
                    light.SetLightEnabled(false);
                }


                TileObject sink1 = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject sink2 = GetEquipment(SCRUBS_SHELF_TWO);
                TileObject sink3 = GetEquipment(SCRUBS_SHELF_THREE);
                TileObject cabinets = GetEquipment(SUCTION_MACHINE);

                surgeonEntity.GetComponent<WalkComponent>().SetDestination(sink1.GetDefaultUsePosition(), sink1.GetFloorIndex(), MovementType.WALKING);
                surgeonEntity.GetComponent<UseComponent>().ReserveObject(sink1);
                doctorEntity.GetComponent<WalkComponent>().SetDestination(sink2.GetDefaultUsePosition(), sink2.GetFloorIndex(), MovementType.WALKING);
                doctorEntity.GetComponent<UseComponent>().ReserveObject(sink2);
                surgeryNurseEntity.GetComponent<WalkComponent>().SetDestination(sink3.GetDefaultUsePosition(), sink3.GetFloorIndex(), MovementType.WALKING);
                surgeryNurseEntity.GetComponent<UseComponent>().ReserveObject(sink3);
                assistanceNurseEntity.GetComponent<WalkComponent>().SetDestination(cabinets.GetDefaultUsePosition(), cabinets.GetFloorIndex(), MovementType.WALKING);
                assistanceNurseEntity.GetComponent<UseComponent>().ReserveObject(cabinets);

                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_PART_STAFF_GOING_TO_UNDRESS);
            }
        }

        /// <summary>
        /// The surgeon, assistant and surgery nurse start UNTIL_INTERRUPTED shelf uses on arrival.
        /// The state changes once those three stop walking, without waiting for the assistant
        /// nurse, whose arrival is handled only by CheckAsistantNurseWalk.
        /// </summary>
        private void UpdateStatePartStaffGoingToUndress()
        {
            Entity surgeonEntity = GetDoctor((int)SURGEON);
            WalkComponent movementSurgeonComponent = surgeonEntity.GetComponent<WalkComponent>();
            UseComponent useSurgeonComponent = surgeonEntity.GetComponent<UseComponent>();

            Entity doctorEntity = GetDoctor((int)ASSISTANT);
            WalkComponent movementDoctorComponent = doctorEntity.GetComponent<WalkComponent>();
            UseComponent useDoctorComponent = doctorEntity.GetComponent<UseComponent>();

            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurseEntity.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurseEntity.GetComponent<UseComponent>();

            CheckAsistantNurseWalk();

            if (!movementSurgeonComponent.IsBusy() && !useSurgeonComponent.IsUsing())
            {
                useSurgeonComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!movementDoctorComponent.IsBusy() && !useDoctorComponent.IsUsing())
            {
                useDoctorComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing())
            {
                surgeryNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!movementSurgeonComponent.IsBusy() && !movementDoctorComponent.IsBusy() && !surgeryNurseWalk.IsBusy())
            {
                SwitchState(STATE_PART_STAFF_UNDRESSING_UP);
            }
        }

        /// <summary>
        /// Needs both the timer past 3 and the assistant nurse standing still at the suction
        /// machine. The three then undress (uses interrupted, default clothes restored) and are
        /// sent to sinks one to three. The assistant nurse starts an UNTIL_INTERRUPTED use of the
        /// suction machine.
        /// </summary>
        private void UpdateStatePartStaffUndressingUp()
        {
            CheckAsistantNurseWalk();

            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);

            if (m_stateData.m_timeInState > 3 && !nurse2.GetComponent<WalkComponent>().IsBusy())
            {
                // Force stop
                Entity surgeonEntity = GetDoctor((int)SURGEON);
                surgeonEntity.GetComponent<UseComponent>().Interrupt();

                Entity doctorEntity = GetDoctor((int)ASSISTANT);
                doctorEntity.GetComponent<UseComponent>().Interrupt();

                Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
                surgeryNurseEntity.GetComponent<UseComponent>().Interrupt();

                surgeonEntity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                doctorEntity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                surgeryNurseEntity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

                TileObject sink1 = GetEquipment(SINK_ONE);
                TileObject sink2 = GetEquipment(SINK_TWO);
                TileObject sink3 = GetEquipment(SINK_THREE);

                surgeonEntity.GetComponent<WalkComponent>().SetDestination(sink1.GetDefaultUsePosition(), sink1.GetFloorIndex(), MovementType.WALKING);
                surgeonEntity.GetComponent<UseComponent>().ReserveObject(sink1);
                doctorEntity.GetComponent<WalkComponent>().SetDestination(sink2.GetDefaultUsePosition(), sink2.GetFloorIndex(), MovementType.WALKING);
                doctorEntity.GetComponent<UseComponent>().ReserveObject(sink2);
                surgeryNurseEntity.GetComponent<WalkComponent>().SetDestination(sink3.GetDefaultUsePosition(), sink3.GetFloorIndex(), MovementType.WALKING);
                surgeryNurseEntity.GetComponent<UseComponent>().ReserveObject(sink3);

                nurse2.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);

                SwitchState(STATE_PART_STAFF_GOING_TO_WASH);
            }
        }

        /// <summary>
        /// When the three washers have stopped walking, the assistant nurse's suction use is
        /// interrupted and the machine goes back to frame 0. She is sent to the electro machine,
        /// which she uses once in the next state. ACTION_1 is cleared so that
        /// CheckAsistantNurseWalk gives her an idle animation when she arrives.
        /// </summary>
        private void UpdateStatePartStaffGoingToWash()
        {
            Entity surgeonEntity = GetDoctor((int)SURGEON);
            WalkComponent movementSurgeonComponent = surgeonEntity.GetComponent<WalkComponent>();
            UseComponent useSurgeonComponent = surgeonEntity.GetComponent<UseComponent>();

            Entity doctorEntity = GetDoctor((int)ASSISTANT);
            WalkComponent movementDoctorComponent = doctorEntity.GetComponent<WalkComponent>();
            UseComponent useDoctorComponent = doctorEntity.GetComponent<UseComponent>();

            Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
            WalkComponent surgeryNurseWalk = surgeryNurseEntity.GetComponent<WalkComponent>();
            UseComponent surgeryNurseUse = surgeryNurseEntity.GetComponent<UseComponent>();

            if (!movementSurgeonComponent.IsBusy() && !useSurgeonComponent.IsUsing())
            {
                useSurgeonComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!movementDoctorComponent.IsBusy() && !useDoctorComponent.IsUsing())
            {
                useDoctorComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!surgeryNurseWalk.IsBusy() && !surgeryNurseUse.IsUsing())
            {
                surgeryNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!movementSurgeonComponent.IsBusy() && !movementDoctorComponent.IsBusy() && !surgeryNurseWalk.IsBusy())
            {
                AnesteziologistMachineCheck(ANESTHETIC_MACHINE);
                // Stop the weird UNTIL INTERUPTED walking
                Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
                UseComponent nurseUseComponent = nurse2.GetComponent<UseComponent>();
                nurseUseComponent.Interrupt();

                TileObject nurseTarget = GetEquipment(SUCTION_MACHINE);
                nurseTarget.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

                TileObject nurseAssitantTarget = GetEquipment(ELECTRO_MACHINE);
                nurse2.GetComponent<WalkComponent>().SetDestination(nurseAssitantTarget.GetDefaultUsePosition(), nurseAssitantTarget.GetFloorIndex(), MovementType.WALKING);
                nurse2.GetComponent<UseComponent>().ReserveObject(nurseAssitantTarget);

                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
                SwitchState(STATE_PART_STAFF_WASHING);
            }
        }

        /// <summary>
        /// After the timer passes 3 and the nurse has arrived, every staff member except her stops
        /// using, the seated anesthesiologist included. She starts a single use of the electro
        /// machine. The surgeon, assistant and surgery nurse receive TWEAKABLE_SURGERY_SKILL_POINTS
        /// in the same skills Activate read, are sent their finished messages, and have their scene
        /// slots set to null.
        /// </summary>
        private void UpdateStatePartStaffWashing()
        {
            CheckAsistantNurseWalk();

            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            if (m_stateData.m_timeInState > 3 && !nurse2.GetComponent<WalkComponent>().IsBusy())
            {
                // Force stop
                Entity surgeonEntity = GetDoctor((int)SURGEON);
                surgeonEntity.GetComponent<UseComponent>().Interrupt();

                Entity doctorEntity = GetDoctor((int)ASSISTANT);
                doctorEntity.GetComponent<UseComponent>().Interrupt();

                Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
                anesteziologistEntity.GetComponent<UseComponent>().Interrupt();

                Entity surgeryNurseEntity = GetNurse((int)SURGERY_NURSE);
                surgeryNurseEntity.GetComponent<UseComponent>().Interrupt();

                nurse2.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

                // Add skill to staff
                Entity mainSurgeonEntity = GetDoctor((int)SURGEON);
                mainSurgeonEntity.GetComponent<EmployeeComponent>().AddSkillPoints(
                    m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(), Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
                Entity surgeonAsistantEntity = GetDoctor((int)ASSISTANT);
                surgeonAsistantEntity.GetComponent<EmployeeComponent>().AddSkillPoints(
                    m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString(), Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
                Entity nurseEntity = GetNurse((int)SURGERY_NURSE);
                nurseEntity.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);

                SendMessage(mainSurgeonEntity, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                SendMessage(surgeonAsistantEntity, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                // From here on, the handlers below use only the ANESTHESIOLOGIST doctor slot and
                // the ASSISTANT_NURSE slot. A change that makes later states reach the surgeon,
                // assistant or surgery nurse would be reading cleared slots.
                m_stateData.m_procedureScene.m_doctors[(int)SURGEON] = null;
                m_stateData.m_procedureScene.m_doctors[(int)ASSISTANT] = null;
                SendMessage(nurseEntity, new Message(Messages.NURSE_FINISHED_PROCEDURE));
                m_stateData.m_procedureScene.m_nurses[(int)SURGERY_NURSE] = null;

                SwitchState(STATE_WAKE_UP_PATIENT);
            }
        }

        /// <summary>
        /// Waits for the assistant nurse's electro machine use to end, then resets the machine to
        /// frame 0 and sends her to the main surgeon's bed position. The patient is taken off the
        /// respirator lying animation.
        /// </summary>
        private void UpdateStateWakeUpPatient()
        {
            Entity assistanceNurseEntity = GetNurse((int)ASSISTANT_NURSE);
            if (!assistanceNurseEntity.GetComponent<UseComponent>().IsBusy())
            {
                TileObject equipment = GetEquipment(ELECTRO_MACHINE);
                equipment.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                assistanceNurseEntity.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),
                    GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
                Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
                SpeakCharacter(anesteziologistEntity, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2.0f);

                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);

                AnesteziologistPatientCheck(ANESTHETIC_MACHINE);

                SwitchState(STATE_GOING_TO_UNCOVER_PATIENT);
            }
        }

        /// <summary>
        /// On arrival, the nurse faces the bed and queues the same cover_patient animation used for
        /// covering. The next state waits for it to finish before UnCoverPatient changes the
        /// frames.
        /// </summary>
        private void UpdateStateGoingToUncoverPatient()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            if (!nurse2.GetComponent<WalkComponent>().IsBusy())
            {
                nurse2.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));

                SpeakCharacter(m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2.0f);

                AnimModelComponent anim = nurse2.GetComponent<AnimModelComponent>();
                anim.QueueAnimation("cover_patient", false, true);

                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1F, 3, true);

                SwitchState(STATE_UNCOVER_PATIENT);
            }
        }

        /// <summary>
        /// The idle animation check on the nurse is what delays the frame change until the queued
        /// animation has ended.
        /// </summary>
        private void UpdateStateUncoverPatient()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);

            if (nurse2.GetComponent<AnimModelComponent>().IsIdle())
            {
                nurse2.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle");
                AnesteziologistMachineCheck(ANESTHETIC_MACHINE);
                UnCoverPatient();

                SwitchState(STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);
            }
        }

        /// <summary>
        /// Waits for the anesthesiologist's animation to be idle, then sets the anesthetic machine
        /// to frame 0. The anesthesiologist and assistant nurse are sent to scrubs shelves one and
        /// two, which the departed staff have left.
        /// </summary>
        private void UpdateStateTurnOffAnesteziologyMachine()
        {
            Entity anesteziologistEntity = GetDoctor((int)ANESTHESIOLOGIST);
            if (anesteziologistEntity.GetComponent<AnimModelComponent>().IsIdle())
            {
                TileObject anesteziologistMachine = GetEquipment(ANESTHETIC_MACHINE);
                anesteziologistMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);


                // Delayed clean up
                Entity doctorEntity = GetDoctor((int)ANESTHESIOLOGIST);
                Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);

                TileObject doctorTarget = GetEquipment(SCRUBS_SHELF_ONE);
                TileObject nurseTarget = GetEquipment(SCRUBS_SHELF_TWO);

                doctorEntity.GetComponent<WalkComponent>().SetDestination(doctorTarget.GetDefaultUsePosition(), doctorTarget.GetFloorIndex(), MovementType.WALKING);
                doctorEntity.GetComponent<UseComponent>().ReserveObject(doctorTarget);
                nurse2.GetComponent<WalkComponent>().SetDestination(nurseTarget.GetDefaultUsePosition(), nurseTarget.GetFloorIndex(), MovementType.WALKING);
                nurse2.GetComponent<UseComponent>().ReserveObject(nurseTarget);
                SwitchState(STATE_REST_STAFF_GOING_TO_UNDRESS);
            }
        }

        /// <summary>
        /// Same arrive-then-activate pattern as the earlier undressing walk, for the two staff
        /// still in the scene. Only their walking decides the switch.
        /// </summary>
        private void UpdateStateRestStaffGoingToUndress()
        {
            Entity doctorEntity = GetDoctor((int)ANESTHESIOLOGIST);
            WalkComponent movementDoctorComponent = doctorEntity.GetComponent<WalkComponent>();
            UseComponent useDoctorComponent = doctorEntity.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            WalkComponent assistanceNurseWalk = nurse2.GetComponent<WalkComponent>();
            UseComponent assistanceNurseUse = nurse2.GetComponent<UseComponent>();

            if (!movementDoctorComponent.IsBusy() && !useDoctorComponent.IsUsing())
            {
                useDoctorComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!assistanceNurseWalk.IsBusy() && !assistanceNurseUse.IsUsing())
            {
                assistanceNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!movementDoctorComponent.IsBusy() && !assistanceNurseWalk.IsBusy())
            {
                SwitchState(STATE_REST_STAFF_UNDRESSING_UP);
            }
        }
        
        /// <summary>
        /// After the timer passes 3, both uses are interrupted, both revert to default clothes, and
        /// they go to sinks one and three.
        /// </summary>
        private void UpdateStateRestStaffUndressingUp()
        {
            if (m_stateData.m_timeInState > 3)
            {
                // Force stop
                Entity doctorEntity = GetDoctor((int)ANESTHESIOLOGIST);
                doctorEntity.GetComponent<UseComponent>().Interrupt();

                Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
                nurse2.GetComponent<UseComponent>().Interrupt();

                doctorEntity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                nurse2.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

                TileObject doctorTarget = GetEquipment(SINK_ONE);
                TileObject nurseTarget = GetEquipment(SINK_THREE);

                doctorEntity.GetComponent<WalkComponent>().SetDestination(doctorTarget.GetDefaultUsePosition(), doctorTarget.GetFloorIndex(), MovementType.WALKING);
                doctorEntity.GetComponent<UseComponent>().ReserveObject(doctorTarget);
                nurse2.GetComponent<WalkComponent>().SetDestination(nurseTarget.GetDefaultUsePosition(), nurseTarget.GetFloorIndex(), MovementType.WALKING);
                nurse2.GetComponent<UseComponent>().ReserveObject(nurseTarget);


                SwitchState(STATE_REST_STAFF_GOING_TO_WASH);
            }
        }

        private void UpdateStateRestStaffGoingToWash()
        {
            Entity doctorEntity = GetDoctor((int)ANESTHESIOLOGIST);
            WalkComponent movementDoctorComponent = doctorEntity.GetComponent<WalkComponent>();
            UseComponent useDoctorComponent = doctorEntity.GetComponent<UseComponent>();

            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            WalkComponent assistanceNurseWalk = nurse2.GetComponent<WalkComponent>();
            UseComponent assistanceNurseUse = nurse2.GetComponent<UseComponent>();

            if (!movementDoctorComponent.IsBusy() && !useDoctorComponent.IsUsing())
            {
                useDoctorComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!assistanceNurseWalk.IsBusy() && !assistanceNurseUse.IsUsing())
            {
                assistanceNurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }

            if (!movementDoctorComponent.IsBusy() && !assistanceNurseWalk.IsBusy())
            {
                SwitchState(STATE_REST_STAFF_WASHING);
            }
        }

        /// <summary>
        /// The anesthesiologist gains points in the same anesthesiology skill Activate read, is
        /// released with DOCTOR_FINISHED_PROCEDURE, and has its slot set to null. The assistant
        /// nurse returns to the main surgeon's bed position to wait.
        /// </summary>
        private void UpdateStateRestStaffWashing()
        {
            if (m_stateData.m_timeInState > 3)
            {
                // Force stop
                Entity doctorEntity = GetDoctor((int)ANESTHESIOLOGIST);
                doctorEntity.GetComponent<UseComponent>().Interrupt();
                doctorEntity.GetComponent<EmployeeComponent>().AddSkillPoints(
                    "SKILL_DOC_SPEC_ANESTHESIOLOGY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);
                SendMessage(doctorEntity, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                m_stateData.m_procedureScene.m_doctors[(int)ANESTHESIOLOGIST] = null;

                Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
                nurse2.GetComponent<UseComponent>().Interrupt();
                nurse2.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),
                    GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

                SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
            }
        }

        /// <summary>
        /// When the assistant nurse arrives at the bed, she faces it and plays a looking idle
        /// before the final step.
        /// </summary>
        private void UpdateStateAssistanNurseGoingToWait()
        {
            Entity assistanceNurseEntity = GetNurse((int)ASSISTANT_NURSE);
            if (!assistanceNurseEntity.GetComponent<WalkComponent>().IsBusy())
            {
                assistanceNurseEntity.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                assistanceNurseEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle");

                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Runs in a single frame. The assistant nurse gains patient-care skill, is told to wait
        /// with the patient, and is stored as the patient's watching nurse. The room reservation
        /// made in Activate is cleared under the same null check, and the script goes to
        /// STATE_IDLE, where ScriptUpdate runs nothing further.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity assistanceNurseEntity = GetNurse((int)ASSISTANT_NURSE);

            // Give bonus skill
            assistanceNurseEntity.GetComponent<EmployeeComponent>().AddSkillPoints(
                "SKILL_NURSE_QUALIF_PATIENT_CARE", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SURGERY_SKILL_POINTS").Value, true);

            // Clean up
            SendMessage(assistanceNurseEntity, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = assistanceNurseEntity;

            if (m_stateData.m_procedureScene.m_room.GetEntity() != null)
            {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
            }

            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Sets equipment 0 and 1 to frame 1 and the patient to a lying animation without the
        /// respirator. CloseUpPatient uses the same two frames, and UnCoverPatient puts them back
        /// to 0.
        /// </summary>
        private void CoverPatient()
        {
            TileObject removeSheetTileObject = GetEquipment(0);
            TileObject blanketTileObject = GetEquipment(1);
            removeSheetTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            blanketTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
        }

        private void UnCoverPatient()
        {
            TileObject removeSheetTileObject = GetEquipment(0);
            TileObject blanketTileObject = GetEquipment(1);
            removeSheetTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            blanketTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", true);
        }

        /// <summary>
        /// Equipment 0's frame depends on the surgeon's position: HEAD_LEFT gives frame 3 and also
        /// hides the patient, and any other position gives frame 2. CloseUpPatient undoes the
        /// hiding under the same HEAD_LEFT test, so both must read the same BedPositionsStaff
        /// value.
        /// </summary>
        private void MakeHoleInPatient()
        {
            TileObject removeSheetTileObject = GetEquipment(0);
            TileObject blanketTileObject = GetEquipment(1);
            if (m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition == BedPositions.HEAD_LEFT)
            {
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = true;
                removeSheetTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(3);
            } else
            {
                removeSheetTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
            }            
            blanketTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }

        /// <summary>
        /// Returns equipment 0 to frame 1 as in CoverPatient, and keeps the respirator animation
        /// because the patient is woken later in UpdateStateWakeUpPatient.
        /// </summary>
        private void CloseUpPatient()
        {
            TileObject removeSheetTileObject = GetEquipment(0);
            TileObject blanketTileObject = GetEquipment(1);
            if (m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition == BedPositions.HEAD_LEFT)
            {
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_hidden = false;
            }
            removeSheetTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            blanketTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
        }

        /// <summary>
        /// Gives a nurse stand_idle when she is neither walking nor using and her animation has run
        /// out, so she is not left without an animation between orders. It is called on every frame
        /// of the nurse preparation states.
        /// </summary>
        private void NursesIdleStateCheck()
        {
            Entity nurse1 = GetNurse((int)SURGERY_NURSE);
            WalkComponent nurse1Walk = nurse1.GetComponent<WalkComponent>();
            UseComponent nurse1Use = nurse1.GetComponent<UseComponent>();
            AnimModelComponent nurse1Anim = nurse1.GetComponent<AnimModelComponent>();

            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            UseComponent nurse2Use = nurse2.GetComponent<UseComponent>();
            AnimModelComponent nurse2Anim = nurse2.GetComponent<AnimModelComponent>();
            WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();

            if (!nurse1Walk.IsBusy() && !nurse1Use.IsBusy() && nurse1Anim.IsIdle())
            {
                nurse1Anim.PlayAnimation("stand_idle");
            }

            if (!nurse2Walk.IsBusy() && !nurse2Use.IsBusy() && nurse2Anim.IsIdle())
            {
                nurse2Anim.PlayAnimation("stand_idle");
            }
        }

        /// <summary>
        /// Called on every frame of UpdateStateDoctorsGoingToWashHands. ACTION_1 makes the nurse
        /// face the bed and play an idle once after she arrives; it was reset at the end of
        /// UpdateStateNursesGoingToWashHands. ACTION_2 shows the exclamation bubble once she has
        /// arrived and the patient is BeingTreated.
        /// </summary>
        private void CheckAsistantNursePreparingPatient()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
            AnimModelComponent nurse2Anim = nurse2.GetComponent<AnimModelComponent>();

            ////////////// Asisstant nurse ///////////////////
            if (!nurse2Walk.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                nurse2Anim.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
                nurse2Anim.PlayAnimation("stand_idle");
            }

            ////////////// Patient ///////////////////
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            HospitalizationComponent hospComponent = patientEntity.GetComponent<HospitalizationComponent>();

            if (!nurse2Walk.IsBusy() && hospComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 1);

                SpeakCharacter(nurse2, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2.0f);
            }
        }

        /// <summary>
        /// Plays stand_idle once after the assistant nurse stops walking, guarded by ACTION_1. The
        /// handlers clear that latch whenever they send her somewhere new.
        /// </summary>
        private void CheckAsistantNurseWalk()
        {
            Entity nurse2 = GetNurse((int)ASSISTANT_NURSE);
            WalkComponent nurse2Walk = nurse2.GetComponent<WalkComponent>();
            AnimModelComponent nurse2Anim = nurse2.GetComponent<AnimModelComponent>();

            if (!nurse2Walk.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
            {
                SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
                nurse2Anim.PlayAnimation("stand_idle");
            }
        }

        /// <summary>
        /// Starts an UNTIL_INTERRUPTED use for the surgery nurse whenever she stands still and is
        /// not using. UpdateStateClosingUpPatient depends on this to reach its IsUsing condition.
        /// </summary>
        private void CheckSurgeryNurseInstruments()
        {
            Entity nurse = GetNurse((int)SURGERY_NURSE);
            WalkComponent nurseWalk = nurse.GetComponent<WalkComponent>();
            UseComponent nurseUse = nurse.GetComponent<UseComponent>();

            if (!nurseWalk.IsBusy() && !nurseUse.IsUsing())
            {
                nurseUse.Activate(UseComponentMode.UNTIL_INTERRUPTED);
            }
        }

        /// <summary>
        /// UnityEngine.Random.Range with int arguments excludes the upper bound, so the roll is 1
        /// to 8 and is cast to BedPositions. A roll of 5, for example, places blood at the position
        /// AsssignPosition gives for (BedPositions)5, added through the patient's WalkComponent.
        /// </summary>
        private void MakeRandomMess()
        {
            BedPositions bedPosition = (BedPositions)UnityEngine.Random.Range(1, 9);
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(AsssignPosition(bedPosition).ToVector2i(), true);
        }

        /// <summary>
        /// True only in STATE_IDLE, which this script reaches after UpdateStateProcedureFinished.
        /// </summary>
        public override Boolean IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
