/*
 * Runs the staff response to a collapsed patient as a state machine keyed by strings. Activate
 * sends one or two reserved employees running to the patient, and ScriptUpdate then calls the
 * handler for m_stateData.m_state on each tick. After arrival, CheckPatient picks a
 * hospitalization from the patient's hazard and diagnosis and either treats in place or searches
 * for a ward or ICU bed that the stretcher nurse carries the patient to. Flagged resuscitations
 * run shock and breathing cycles sized by a qualification level. Handlers share numbered float
 * params, the scene's employee, nurse and equipment slots, and m_timeInState, which drives the
 * half-hour give-ups.
 */
using System.Collections.Generic;
using System.Linq;
using Solrelix;
using GLib;
using UnityEngine;


namespace Solrelix
{
    /// <summary>
    /// Procedure script used through four entry points: Activate once at the start, ScriptUpdate on
    /// each tick, ReceiveMessage for stretcher arrival and IsIdle for completion. ProcedureFinished
    /// and the ambulance hand-off in ReceiveMessage both end in STATE_IDLE.
    /// </summary>
    public class ProcedureScriptCollapse : ProcedureScript
    {
        // States
        public const string STATE_IDLE = "IDLE";

        /// <summary>
        /// Entered from TwoEmployeeStart. Its handler poses each employee as they arrive and calls
        /// CheckPatient only when neither employee is still walking.
        /// </summary>
        public const string STATE_TWO_EMPLOYEES_GOING_TO_PATIENT = "TWO_EMPLOYEES_GOING_TO_PATIENT";

        /// <summary>
        /// Entered from OneEmployeeStart. It is left through CheckPatient once the single employee
        /// has stopped walking, and from this state CheckPatient always switches to another state.
        /// </summary>
        public const string STATE_EMPLOYEE_GOING_TO_PATIENT = "EMPLOYEE_GOING_TO_PATIENT";

        /// <summary>
        /// Set by CheckPatient when no hospitalization could be assigned. Its handler retries
        /// CheckPatient on each tick until the patient is sent away or home, or until half an
        /// in-game hour has passed.
        /// </summary>
        public const string STATE_NO_HOSPITALIZATION = "NO_HOSPITALIZATION";

        //Used when the treatment forces ICU and there is no ICU department/room/bed

        public const string STATE_NO_ICU_HOSPITALIZATION = "NO_ICU_HOSPITALIZATION";

        /// <summary>
        /// Waits for FindBed to return a free transport point in a suitable room. It is entered
        /// from CheckPatient, PlanNextTreatments, UpdateStateAnimationOut and both ICU retries.
        /// </summary>
        public const string STATE_FINDING_BED = "FINDING_BED";

        /// <summary>
        /// Short care pose at the patient's bed. After it, UpdateStateAnimationIdle queues the out
        /// animations and moves on.
        /// </summary>
        public const string STATE_PATIENT_CARE_IDLE = "PATIENT_CARE_IDLE";

        /// <summary>
        /// Waits for the first employee's out animation to finish, then either searches for a bed
        /// or plans the next treatment, depending on the room the patient lies in.
        /// </summary>
        public const string STATE_PATIENT_CARE_OUT = "PATIENT_CARE_OUT";

        /// <summary>
        /// A bed has been claimed and stored in equipment slot BED. The handler keeps asking the
        /// patient's stretcher to carry the patient there.
        /// </summary>
        public const string STATE_WAITING_FOR_TRANSPORT = "WAITING_FOR_TRANSPORT";

        /// <summary>
        /// The stretcher is moving. The STRETCHER_MOVE_TO_STRETCHER message releases the employees,
        /// and UpdateStateBeingTransported continues once the stretcher state is Idle again.
        /// </summary>
        public const string STATE_TRANSPORTING = "TRANSPORTING";

        /// <summary>
        /// Replacement nurse and doctor are being recruited after the original pair was released
        /// during transport. The defibrillator fetch starts only when both replacements stand in
        /// place.
        /// </summary>
        public const string STATE_CHECK_NEW_DEFIBRILATION_STAFF = "CHECK_NEW_DEFIBRILATION_STAFF";

        /// <summary>
        /// Polls for a free external ambulance. It is reached when the patient is marked sent away
        /// or sent home, and from the half-hour timeouts of the waiting states.
        /// </summary>
        public const string STATE_WAITING_FOR_TRANSPORT_AWAY = "WAITING_FOR_TRANSPORT_AWAY";

        /// <summary>
        /// Ends only in ReceiveMessage, which releases the staff, clears the bed, marks the
        /// hospitalization as TransportedAway and switches to STATE_IDLE.
        /// </summary>
        public const string STATE_TRANSPORTED_AWAY = "TRANSPORTED_AWAY";

        /// <summary>
        /// Entered from PlanNextTreatments when the original staff stayed with the patient. The
        /// handler looks for a defibrillator for employee slot 0 to fetch.
        /// </summary>
        public const string STATE_START_DEFIBRILATION = "START_DEFIBRILATION";

        /// <summary>
        /// Employee slot 0 walks to the defibrillator. On arrival it activates a single use of the
        /// object and moves on to taking it.
        /// </summary>
        public const string STATE_DOCTOR_GOING_FOR_DEFIBRILATOR = "DOCTOR_GOING_FOR_DEFIBRILATOR";

        /// <summary>
        /// Waits for that single use to finish. If cycles remain, slot 0 carries the defibrillator
        /// to the patient; if PARAM_CYCLES is 0, it puts the device back and the procedure ends or
        /// moves on to ICU.
        /// </summary>
        public const string STATE_DOCTOR_TAKING_DEFIBRILATOR = "DOCTOR_TAKING_DEFIBRILATOR";

        /// <summary>
        /// Slot 0 walks from the defibrillator to the patient's RIGHT lying interaction position.
        /// </summary>
        public const string STATE_DOCTOR_GOING_TO_USE_DEFIBRILATOR = "DOCTOR_GOING_TO_USE_DEFIBRILATOR";

        /// <summary>
        /// Charging phase: the shock is delivered once m_timeInState passes
        /// DEFIBRILLATOR_CHARGE_TIME.
        /// </summary>
        public const string STATE_DOCTOR_READY_WITH_DEFIBRILATOR = "DOCTOR_READY_WITH_DEFIBRILATOR";

        /// <summary>
        /// Waits for slot 0's shock animation to end, then hands over to the breathing phase.
        /// </summary>
        public const string STATE_DOCTOR_USING_DEFIBRILATOR = "DOCTOR_USING_DEFIBRILATOR";

        /// <summary>
        /// Slot 1 ventilates until m_timeInState passes 10.
        /// </summary>
        public const string STATE_NURSE_BREATHING_IN = "NURSE_BREATHING_IN";

        /// <summary>
        /// Slot 0 treats for PARAM_CYCLE_TIME. The remaining cycle count then decides between
        /// another round and returning the defibrillator.
        /// </summary>
        public const string STATE_NURSE_BREATHING_OUT = "NURSE_BREATHING_OUT";

        /// <summary>
        /// Params are floats. Flags are written as 1 and 0 and tested with &gt; 0 or &lt; 1. This
        /// one is set to 1 in Activate when a second employee exists, is never cleared, and makes
        /// ReleaseEmployees, CheckPatient and UpdateStateAnimationIdle include slot 1.
        /// </summary>
        private const int PARAM_TWO_EMPLOYEES = 0;

        //Parameter used to check if both employees are at default destination 
        private const int PARAM_EMPLOYEE_ONE_CHECK = 1;

        /// <summary>
        /// Counterpart of PARAM_EMPLOYEE_ONE_CHECK for slot 1.
        /// UpdateStateTwoEmployeesGoingToPatient clears it through the raw index 2, and
        /// GetNewDefibrilationStaff reuses it for the replacement doctor.
        /// </summary>
        private const int PARAM_EMPLOYEE_TWO_CHECK = 2;

        //Stores the if we need defibrilation staff
        private const int PARAM_RESUSCITATION = 3;

        //Stores if the doctor was replaced 
        private const int PARAM_RESUSCITATION_STAFF = 4;

        /// <summary>
        /// Remaining extra shock rounds. GetCycleSetup sets it to 6 minus a qualification level,
        /// and UpdateStateNurseBreathingOut decrements it once per round until it reaches 0.
        /// </summary>
        private const int PARAM_CYCLES = 5;

        //Stores the time for defibrilation cycles
        private const int PARAM_CYCLE_TIME = 6;

        /// <summary>
        /// Set by ReleaseEmployees when a two-employee collapse outside a ward loses its staff at
        /// stretcher pickup. It makes UpdateStateBeingTransported recruit replacements while the
        /// stretcher is still moving.
        /// </summary>
        private const int PARAM_SEARCH_NEW_STAFF = 7;

        /// <summary>
        /// Set once ReserveNurseForDefibrilation has filled slot 0, so the nurse search and the
        /// walk order are not repeated on later ticks.
        /// </summary>
        private const int PARAM_EMPLOYEE_ONE_FOUND = 8;

        /// <summary>
        /// Set once ReserveDoctorForDefibrilation has filled slot 1, so the doctor search is not
        /// repeated.
        /// </summary>
        private const int PARAM_EMPLOYEE_TWO_FOUND = 9;

        /// <summary>
        /// Raised by GetNewDefibrilationStaff when both replacement check flags are set.
        /// CheckNewDefibrilationStaff waits on it, and UpdateStateDoctorGoingToUsegDefibrilator
        /// reads it to choose how slot 0 is turned.
        /// </summary>
        private const int PARAM_RESUSCITATION_STAFF_AT_PLACE = 10;

        /// <summary>
        /// Set in CheckPatient when a two-employee collapse happens on the patient's own non-ICU
        /// bed. It keeps ReceiveMessage from freeing the collapsed tiles and ReleaseEmployees from
        /// starting a staff search, and after the last shock it leads a diagnosed patient toward
        /// ICU.
        /// </summary>
        private const int PARAM_RESUSCITATION_IN_WARD = 11;

        /// <summary>
        /// Set when UpdateStateFindingBed claims an ICU bed. UpdateStateBeingTransported treats it
        /// like PARAM_RESUSCITATION_IN_WARD when deciding whether to defibrillate after arrival.
        /// </summary>
        private const int PARAM_SENT_TO_ICU = 12;

        /// <summary>
        /// Set when CheckPatient finds the patient on their bed with an ICU hospitalization. It
        /// stops PlanNextTreatments and UpdateStateAnimationOut from searching for an ICU bed
        /// again.
        /// </summary>
        private const int PARAM_IS_IN_ICU = 13;

        /// <summary>
        /// Makes each long-wait notification fire once per waiting phase. UpdateStateFindingBed
        /// resets it after claiming a bed so the transport wait can post its own notice.
        /// </summary>
        private const int PARAM_LONG_WAIT_REPORTED = 14;

        // Equipment
        private const int BED = 0;

        private const int BEDSIDE_EQUIPMENT = 1;

        /// <summary>
        /// Indexes into m_procedureScene.m_equipment, read through GetEquipment. Slot BED (0) holds
        /// the patient's bed or the claimed transport point, and slot 3 holds the defibrillator
        /// found by GetNewDefibrilationStaff or UpdateStateStartDefibrilation.
        /// </summary>
        private const int DEFIBRILATOR = 3;

        /// <summary>
        /// Compared with m_timeInState, which accumulates the deltaTime passed to ScriptUpdate, so
        /// it is in the same time unit as the frame delta.
        /// </summary>
        private const float DEFIBRILLATOR_CHARGE_TIME = 2.5f;

        /// <summary>
        /// Runs two cleanup guards first, then adds the frame delta to m_timeInState, then calls
        /// the single handler for the current state. STATE_IDLE has no branch, so an idle script
        /// does nothing beyond the guards.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            //Cleaning bug (patient getting destroyed)
            if (m_stateData.m_procedureScene.m_patient.GetEntity() == null)
            {
                // Switching to idle makes IsIdle report completion. Every handler below reads
                // components from the patient entity, so the tick stops here.
                LogError("Cleaned a deleted patient in collapse script.");
                SwitchState(STATE_IDLE);
                return;
            }
            //Cleaning nonsense in case somehow our procedure didn't end with death but it should have
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Dead ||
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
            {
                // A Dead value in either the behavior state or the hospitalization state is enough
                // to stop the script. The script then goes straight to idle without the
                // ProcedureFinished bookkeeping.
                m_stateData.m_procedureScene.m_patient.GetEntity().LogError("Dead collapsing? :/");
                SwitchState(STATE_IDLE);
                return;
            }

            // Only accumulated here. Handlers compare it with fixed values such as 3 and 10, and
            // with in-game hours converted by DayTime.
            m_stateData.m_timeInState += deltaTime;

            // The if/else chain runs exactly one handler per tick. A SwitchState made inside a
            // handler is picked up by the next tick's dispatch.
            if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PATIENT)
            {
                UpdateStateEmployeeGoingToPatient();
            }
            else if (m_stateData.m_state == STATE_TWO_EMPLOYEES_GOING_TO_PATIENT)
            {
                UpdateStateTwoEmployeesGoingToPatient();
            }
            else if (m_stateData.m_state == STATE_NO_HOSPITALIZATION)
            {
                UpdateStateNoHospitalization();
            }
            else if (m_stateData.m_state == STATE_NO_ICU_HOSPITALIZATION)
            {
                UpdateStateNoICUHospitalization();
            }
            else if (m_stateData.m_state == STATE_FINDING_BED)
            {
                UpdateStateFindingBed();
            }
            else if (m_stateData.m_state == STATE_WAITING_FOR_TRANSPORT)
            {
                UpdateStateWaitingForTransport();
            }
            else if (m_stateData.m_state == STATE_WAITING_FOR_TRANSPORT_AWAY)
            {
                UpdateStateWaitingForTransportAway();
            }
            else if (m_stateData.m_state == STATE_TRANSPORTED_AWAY)
            {
                UpdateStateTransporedAway();
            }
            else if (m_stateData.m_state == STATE_TRANSPORTING)
            {
                UpdateStateBeingTransported();
            }
            else if (m_stateData.m_state == STATE_CHECK_NEW_DEFIBRILATION_STAFF)
            {
                CheckNewDefibrilationStaff();
            }
            else if (m_stateData.m_state == STATE_PATIENT_CARE_IDLE)
            {
                UpdateStateAnimationIdle();
            }
            else if (m_stateData.m_state == STATE_PATIENT_CARE_OUT)
            {
                UpdateStateAnimationOut();
            }
            else if (m_stateData.m_state == STATE_START_DEFIBRILATION)
            {
                UpdateStateStartDefibrilation();
            }
            else if (m_stateData.m_state == STATE_DOCTOR_GOING_FOR_DEFIBRILATOR)
            {
                UpdateStateDoctorGoingForDefibrilator();
            }
            else if (m_stateData.m_state == STATE_DOCTOR_TAKING_DEFIBRILATOR)
            {
                UpdateStateDoctorTakingDefibrilator();
            }
            else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_USE_DEFIBRILATOR)
            {
                UpdateStateDoctorGoingToUsegDefibrilator();
            }
            else if (m_stateData.m_state == STATE_DOCTOR_READY_WITH_DEFIBRILATOR)
            {
                UpdateStateDoctorReadyWithDefibrilator();
            }
            else if (m_stateData.m_state == STATE_DOCTOR_USING_DEFIBRILATOR)
            {
                UpdateStateDoctorUsingDefibrilator();
            }
            else if (m_stateData.m_state == STATE_NURSE_BREATHING_IN)
            {
                UpdateStateNurseBreathingIn();
            }
            else if (m_stateData.m_state == STATE_NURSE_BREATHING_OUT)
            {
                UpdateStateNurseBreathingOut();
            }
        }

        /// <summary>
        /// Picks the two-employee start when the scene supplies a live second employee, and the
        /// one-employee start otherwise. It then counts the collapse in player statistics.
        /// </summary>
        public override void Activate()
        {
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_finishedAtReception = true;
            // Look for a staff member at the bedside
            if (m_stateData.m_procedureScene.m_indistinctEmployees.Count >= 2 && m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity() != null)
            {
                // Two-employee mode needs at least two employee slots and a live entity in the
                // second. With fewer than two slots, or an empty second slot, the single-employee
                // path runs.
                SetParam(PARAM_TWO_EMPLOYEES, 1.0f);

                TwoEmployeeStart();
            }
            else
            {
                OneEmployeeStart();
            }

            if (!m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                // A patient who was already hospitalized when collapsing is not counted in
                // STAT_COLLAPSED.
                PlayerStatistics.Instance.IncrementStatistic("STAT_COLLAPSED", 1);
            }
        }

        /// <summary>
        /// Stops nurse slot 0, overrides employee slot 0 and sends it running to the patient, rolls
        /// survival and waits in STATE_EMPLOYEE_GOING_TO_PATIENT. If the patient lies on the bed
        /// recorded in HospitalizationComponent, the target is the RIGHT side; otherwise it is the
        /// COLLAPSED_LEFT floor position.
        /// </summary>
        private void OneEmployeeStart()
        {
            // Start moving the staff member to the patient
            SendMessage(m_stateData.m_procedureScene.m_nurses[0], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            // Interrupt and Stop follow the override message so the nurse halts where she stands
            // before the answer bubble shows.
            GetNurse(0).GetComponent<WalkComponent>().Interrupt();
            GetNurse(0).GetComponent<WalkComponent>().Stop();

            GetNurse(0).GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", 3.0f);
            SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            GLib.Entity patient = GetPatient();
            BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

            TileObject bed = patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();

            // The reservation ties the employee to this patient under the high collapse procedure.
            // Only ReleaseEmployees clears it, by reserving with an empty string and null.
            m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<EmployeeComponent>().SetReserved("CONTROL_PROCEDURE_COLLAPSE_HIGH", patient);
            if (bed != null &&
                patient.GetComponent<WalkComponent>().IsSittingOn(bed))
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), GetPatient().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
            }
            else
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.COLLAPSED_LEFT), GetPatient().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
            }

            // With false, only employee slot 0 is checked for the anesthesiology skill before the
            // survival roll.
            CheckAnestheziologist(false);

            SwitchState(STATE_EMPLOYEE_GOING_TO_PATIENT);
        }

        /// <summary>
        /// Works like OneEmployeeStart for two employees. It also stores the patient's bed in slot
        /// BED and flags PARAM_RESUSCITATION, so PlanNextTreatments later queues defibrillation. On
        /// the bed the pair takes the RIGHT and LEFT sides; on the floor slot 0 goes to
        /// COLLAPSED_LEFT and slot 1 to the HEAD.
        /// </summary>
        private void TwoEmployeeStart()
        {
            // Start moving the staff member to the patient
            SendMessage(m_stateData.m_procedureScene.m_nurses[0], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            GetNurse(0).GetComponent<WalkComponent>().Interrupt();
            GetNurse(0).GetComponent<WalkComponent>().Stop();
            GetNurse(0).GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", 3.0f);
            SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[1], new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            GLib.Entity patient = GetPatient();
            BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

            m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<EmployeeComponent>().SetReserved("CONTROL_PROCEDURE_COLLAPSE_HIGH", patient);
            m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<EmployeeComponent>().SetReserved("CONTROL_PROCEDURE_COLLAPSE_HIGH", patient);
            // Written before the check so GetEquipment(BED) can be used in it, and so the later
            // transport and defibrillation states find the bed. The value may be null when the
            // patient has no bed.
            m_stateData.m_procedureScene.m_equipment[0] = patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
            if (GetEquipment(BED) != null && patient.GetComponent<WalkComponent>().IsSittingOn(GetEquipment(BED)))
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), GetPatient().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
                m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<WalkComponent>().SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.LEFT), GetPatient().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
            }
            else
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.COLLAPSED_LEFT), GetPatient().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
                m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<WalkComponent>().SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.HEAD), GetPatient().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
            }
            SetParam(PARAM_RESUSCITATION, 1.0f);

            // With true, either employee having the anesthesiology skill triggers the survival
            // roll.
            CheckAnestheziologist(true);
            SwitchState(STATE_TWO_EMPLOYEES_GOING_TO_PATIENT);
        }

        /// <summary>
        /// Polls until the employee's walk ends, then turns them, queues the in animation and the
        /// looping idle, plays the urgent dialogue and hands the decision to CheckPatient. A
        /// missing employee skips all of that but still calls CheckPatient, so the patient is not
        /// stuck in this state.
        /// </summary>
        private void UpdateStateEmployeeGoingToPatient()
        {
            GLib.Entity employee = GetIndistinctEmployee(0);
            if (m_stateData.m_procedureScene.m_indistinctEmployees[0] == null || employee == null)
            {
                // Something went not so well :/
                LogError("Broken employee in collapse script!");
                CheckPatient();
                return;
            }

            // The arrival block runs on the first tick the walk is no longer busy. Because
            // CheckPatient switches away from this state on every outcome, the block runs only
            // once.
            if (!employee.GetComponent<WalkComponent>().IsBusy())
            {
                GLib.Entity patient = GetPatient();
                BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

                TileObject bed = patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
                // The bed branch uses the procedure's sitting animation setup and the RIGHT
                // orientation, which matches the destination chosen in OneEmployeeStart.
                if (bed != null && patient.GetComponent<WalkComponent>().IsSittingOn(bed))
                {
                    employee.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                    employee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIn, false, true);
                    employee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIdle, true, false);
                }
                else
                {
                    employee.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.COLLAPSED_LEFT));
                    employee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupLying.AnimationNameIn, false, true);
                    employee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupLying.AnimationNameIdle, true, false);
                }

                employee.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT_URGENT");
                CheckPatient();
                // Anesthesiology points are given here on arrival. The general collapse points
                // come later, in ReleaseEmployees through CheckAndAddSkillPoints.
                CheckandAddAnestheziologistSkillPoints(false);
            }
        }

        /// <summary>
        /// Each employee is posed once as they arrive, guarded by its own check flag, because the
        /// other employee may still be walking. Only when both have stopped are the flags cleared
        /// and CheckPatient called.
        /// </summary>
        private void UpdateStateTwoEmployeesGoingToPatient()
        {
            GLib.Entity employeeFirst = GetIndistinctEmployee(0);
            GLib.Entity employeeSecond = GetIndistinctEmployee(1);
            if (employeeFirst == null || employeeSecond == null)
            {
                // Something went not so well :/
                LogError("Broken employees in collapse script!");
                CheckPatient();
                return;
            }

            GLib.Entity patient = GetPatient();
            BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

            // The check flag stops the animations and the dialogue from being queued again on the
            // following ticks while the other employee is still on the way.
            if (!employeeFirst.GetComponent<WalkComponent>().IsBusy() && GetParam(PARAM_EMPLOYEE_ONE_CHECK) < 1.0f)
            {
                SetParam(PARAM_EMPLOYEE_ONE_CHECK, 1.0f);
                TileObject bed = patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
                if (bed != null && patient.GetComponent<WalkComponent>().IsSittingOn(bed))
                {
                    employeeFirst.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                    employeeFirst.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                    employeeFirst.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                }
                else
                {
                    // On the floor, the facing comes from the tile the employee actually reached
                    // rather than from a fixed lying orientation.
                    employeeFirst.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetFacingLyingInteractionOrientation(employeeFirst.GetComponent<WalkComponent>().GetCurrentTile()));
                    employeeFirst.GetComponent<AnimModelComponent>().QueueAnimation("chest_compressions_in", false, true);
                    employeeFirst.GetComponent<AnimModelComponent>().QueueAnimation("chest_compressions_idle", true, false);
                }
                employeeFirst.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT_URGENT");
            }

            if (!employeeSecond.GetComponent<WalkComponent>().IsBusy() && GetParam(PARAM_EMPLOYEE_TWO_CHECK) < 1.0f)
            {
                SetParam(PARAM_EMPLOYEE_TWO_CHECK, 1.0f);
                TileObject bed = patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
                if (bed != null && patient.GetComponent<WalkComponent>().IsSittingOn(bed))
                {
                    employeeSecond.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.LEFT));
                    employeeSecond.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                    employeeSecond.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                }
                else
                {
                    employeeSecond.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetFacingLyingInteractionOrientation(employeeSecond.GetComponent<WalkComponent>().GetCurrentTile()));
                    employeeSecond.GetComponent<AnimModelComponent>().QueueAnimation("collapse_support_in", false, true);
                    employeeSecond.GetComponent<AnimModelComponent>().QueueAnimation("collapse_support_idle", true, false);
                }
                employeeSecond.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT_URGENT");
            }

            if (!employeeFirst.GetComponent<WalkComponent>().IsBusy() && !employeeSecond.GetComponent<WalkComponent>().IsBusy())
            {
                // Both flags go back to 0 so GetNewDefibrilationStaff can reuse them for the
                // replacement staff. Index 2 is PARAM_EMPLOYEE_TWO_CHECK.
                SetParam(PARAM_EMPLOYEE_ONE_CHECK, 0.0f);
                SetParam(2, 0.0f);
                CheckPatient();
                CheckandAddAnestheziologistSkillPoints(true);
            }
        }

        //Patient can only go to hospital for a duration, then they are taken away
        public void UpdateStateNoHospitalization()
        {
            // Checks in order: a patient already sent away or home, then the half-hour timeout,
            // then a retry of CheckPatient, which may now find a hospitalization or send the
            // patient to FINDING_BED.
            GLib.Entity patient = GetPatient();
            if (patient.GetComponent<BehaviorPatient>().m_state.m_sentAway || patient.GetComponent<BehaviorPatient>().m_state.m_sentHome)
            {
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }

            // DayTime converts half an in-game hour into the time unit that m_timeInState
            // accumulates.
            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                // The notification names the treatment the patient needed, as chosen by
                // GetHospitalizationBasedOnHazard.
                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_COLLAPSE_TAKEN_AWAY", StringTable.GetInstance().GetLocalizedText(GetHospitalizationBasedOnHazard()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }

            // CheckPatient's guard on STATE_NO_HOSPITALIZATION keeps this retry from posting
            // NOTIF_NO_HOSPITALIZATION_COLLAPSE again and from re-entering the state on each tick.
            CheckPatient();
        }

        /// <summary>
        /// Works like UpdateStateNoHospitalization, except that the retry is SetIcuHospitalization
        /// and success goes straight to STATE_FINDING_BED to look for an ICU bed.
        /// </summary>
        public void UpdateStateNoICUHospitalization()
        {
            GLib.Entity patient = GetPatient();

            if (patient.GetComponent<BehaviorPatient>().m_state.m_sentAway || patient.GetComponent<BehaviorPatient>().m_state.m_sentHome)
            {
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }

            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_COLLAPSE_TAKEN_AWAY", StringTable.GetInstance().GetLocalizedText(GetHospitalizationBasedOnHazard()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }

            if (SetIcuHospitalization())
            {
                SwitchState(STATE_FINDING_BED);
            }
        }

        /// <summary>
        /// Makes the decision after staff arrive or on a retry. On the patient's own bed, it plans
        /// treatment in place or starts the care animation; off the bed, it assigns a
        /// hospitalization and starts the bed search. Every outcome switches state except a failure
        /// while already in STATE_NO_HOSPITALIZATION, which stays put without a second
        /// notification.
        /// </summary>
        private void CheckPatient()
        {
            GLib.Entity patient = GetPatient();

            TileObject bed = patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();

            if (bed != null && patient.GetComponent<WalkComponent>().IsSittingOn(bed))
            {
                // The patient is on their bed with an ICU hospitalization, so no stretcher is
                // needed and the nurse is released before the hospitalization is checked.
                if (patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
                {
                    ReleaseStretcherNurse();
                    if (!SetHospitalizationForPatient())
                    {
                        if (m_stateData.m_state != STATE_NO_HOSPITALIZATION)
                        {
                            NotificationManager.GetInstance().AddMessage(patient, "NOTIF_NO_HOSPITALIZATION_COLLAPSE", StringTable.GetInstance().GetLocalizedText("TRT_HOSPITALIZATION_ICU"), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                            SwitchState(STATE_NO_HOSPITALIZATION);
                        }
                    }
                    else
                    {
                        SetParam(PARAM_IS_IN_ICU, 1.0f);
                        // With resuscitation flagged, the pair stays to defibrillate through
                        // PlanNextTreatments. Otherwise only the short care animation follows.
                        if (GetParam(PARAM_RESUSCITATION) > 0.0f)
                        {
                            PlanNextTreatments();
                        }
                        else
                        {
                            SwitchState(STATE_PATIENT_CARE_IDLE);
                        }
                    }
                }
                else
                {
                    // Two employees on a non-ICU bed treat in the ward. Through
                    // PARAM_RESUSCITATION_IN_WARD, this keeps the staff and the collapsed tiles at
                    // stretcher time and leads to an ICU attempt after the last shock.
                    if (GetParam(PARAM_TWO_EMPLOYEES) > 0.0f)
                    {
                        //If nurse and doctor were called while the stretcher transport was on the way we are adding again
                        SetParam(PARAM_RESUSCITATION_IN_WARD, 1.0f);
                        PlanNextTreatments();
                    }
                    else
                    {
                        // A single employee at the bed only needs the hospitalization renewed or
                        // assigned before the care animation.
                        if (SetHospitalizationForPatient())
                        {
                            SwitchState(STATE_PATIENT_CARE_IDLE);
                        }
                        else
                        {
                            if (m_stateData.m_state != STATE_NO_HOSPITALIZATION)
                            {
                                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_NO_HOSPITALIZATION_COLLAPSE", StringTable.GetInstance().GetLocalizedText(GetHospitalizationBasedOnHazard()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                                SwitchState(STATE_NO_HOSPITALIZATION);
                            }
                        }
                    }
                }
            }
            else
            {
                // Off the bed, a failed assignment still leads to a bed search when the patient is
                // outside their home department, because FindBed changes the department and tries
                // the assignment again there.
                if (!SetHospitalizationForPatient())
                {
                    if (!IsOnCorrectDepartment())
                    {
                        SwitchState(STATE_FINDING_BED);
                    }
                    else
                    {
                        if (m_stateData.m_state != STATE_NO_HOSPITALIZATION)
                        {
                            NotificationManager.GetInstance().AddMessage(patient, "NOTIF_NO_HOSPITALIZATION_COLLAPSE", StringTable.GetInstance().GetLocalizedText(GetHospitalizationBasedOnHazard()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                            SwitchState(STATE_NO_HOSPITALIZATION);
                        }
                    }
                    
                    
                }
                else
                {
                    // This is the case when a nurse is called, but there are already other hospitalizations (from doctors) yet to be done, thus
                    // communicating that the patient is collapsed
                    if (GetParam(PARAM_TWO_EMPLOYEES) > 0.0f)
                    {
                        // Records that the original pair will be released at stretcher pickup, so
                        // PlanNextTreatments later routes through
                        // STATE_CHECK_NEW_DEFIBRILATION_STAFF to wait for replacements.
                        SetParam(PARAM_RESUSCITATION_STAFF, 1.0f);
                    }
                    patient.GetComponent<HospitalizationComponent>().StartAsCollapsed();
                    SwitchState(STATE_FINDING_BED);
                }
            }
        }

        /// <summary>
        /// On each tick it leaves if the patient was sent away or home, picks the treatment, posts
        /// a long-wait notice once, gives up after half an in-game hour, and otherwise tries
        /// FindBed. A found bed is accepted only while the patient's department is open and has
        /// working hospitalization; claiming it sets ownership, stabilization flags and slot BED,
        /// then moves to STATE_WAITING_FOR_TRANSPORT.
        /// </summary>
        private void UpdateStateFindingBed()
        {
            GLib.Entity patient = GetPatient();

            if (patient.GetComponent<BehaviorPatient>().m_state.m_sentAway || patient.GetComponent<BehaviorPatient>().m_state.m_sentHome)
            {
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }

            // Decide what the patient needs
            GameDBTreatment treatment = GetHospitalizationBasedOnHazard();

            // Upgrade the treatment if some nurse/doctor already decided on treatment
            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() && patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null && (int)patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment().Procedure.HospitalizationLevel >= (int)treatment.Procedure.HospitalizationLevel)
            {
                // The treatment already prescribed is kept only when its hospitalization level is
                // at least the hazard-based one, so this search never lowers the level already
                // chosen.
                treatment = patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment();
            }

            // This check comes before the half-hour give-up below, and PARAM_LONG_WAIT_REPORTED
            // limits the notice to one per phase.
            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(SURGERY_OFFSET_HEAD) && GetParam(PARAM_LONG_WAIT_REPORTED) < 1.0f)
            {
                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_LONG_WAIT_COLLAPSE", StringTable.GetInstance().GetLocalizedText(treatment.DatabaseID.ToString()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                SetParam(PARAM_LONG_WAIT_REPORTED, 1.0f);
            }

            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_COLLAPSE_TAKEN_AWAY", StringTable.GetInstance().GetLocalizedText(treatment.DatabaseID.ToString()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }

            if (treatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
            {
                // For ICU the search pauses on this tick while the ICU treatment is neither
                // already hospitalized nor available. The half-hour give-up above keeps counting
                // during the pause.
                if (patient.GetComponent<ProcedureComponent>().m_treatmentAvailability[treatment] != ProcedureSceneAvailability.ALREADY_HOSPITALIZED && !ProcedureScene.IsProcedureAvailable(patient.GetComponent<ProcedureComponent>().m_treatmentAvailability[treatment]))
                {
                    return;
                }
            }

            // Find suitable equipment
            TileObject bed = FindBed(treatment);
            if (bed != null && !patient.GetComponent<BehaviorPatient>().GetDepartment().IsClosed() && patient.GetComponent<BehaviorPatient>().GetDepartment().HasWorkingHospitalization())
            {
                // Claims the transport point for this patient before the admission flags are set.
                bed.Owner = patient;
                if (treatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || treatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
                {
                    // ICU and trauma admissions cancel any pending interview before the patient is
                    // moved.
                    patient.GetComponent<ProcedureComponent>().CancelInterview();
                }
                if (treatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
                {
                    patient.GetComponent<HospitalizationComponent>().m_state.m_icuStabilization = true;
                    SetParam(PARAM_SENT_TO_ICU, 1.0f);
                }
                if (treatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
                {
                    patient.GetComponent<HospitalizationComponent>().m_state.m_traumaStabilization = true;
                }

                // Clears the watching nurse only when it is this script's nurse slot 0, leaving
                // another nurse's watch in place.
                if (patient.GetComponent<BehaviorPatient>().m_state.m_watchingNurse == GetNurse(0))
                {
                    patient.GetComponent<BehaviorPatient>().m_state.m_watchingNurse = null;
                }

                patient.GetComponent<HospitalizationComponent>().StabilizationCheck();
                m_stateData.m_procedureScene.m_equipment[0] = bed;
                patient.GetComponent<HospitalizationComponent>().SwitchBed(bed);
                // Reset so that STATE_WAITING_FOR_TRANSPORT can post its own long-wait notice.
                SetParam(PARAM_LONG_WAIT_REPORTED, 0.0f);

                SwitchState(STATE_WAITING_FOR_TRANSPORT);
            }
        }

        /// <summary>
        /// Picks the target department and room type, moves the patient's department there if it
        /// differs, makes sure a hospitalization is set, then returns the closest free
        /// transport_point object in the first matching room that has one, or null. For example, an
        /// undiagnosed patient gets trauma treatment and is searched for in the emergency
        /// department, whatever department they are in now.
        /// </summary>
        private TileObject FindBed(GameDBTreatment treatment)
        {
            GLib.Entity patient = GetPatient();
            WalkComponent walkComponent = GetPatient().GetComponent<WalkComponent>();

            GameDBTreatment traumaTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
            GameDBTreatment observationTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
            GameDBTreatment ICUTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");

            // The ward room type comes from the patient's current department, before any
            // department change below (an ICU transfer looks for the ICU's own room type).
            GameDBRoomType hospitalizationRoomType = patient.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType().GetWardForTags(treatment.Procedure.RequiredRoomTags);

            // First check the current department
            Department department = patient.GetComponent<BehaviorPatient>().GetDepartment();

            // The home department replaces the current one when it exists and differs, so a
            // patient who collapsed elsewhere is taken back home unless the treatment rule below
            // picks emergency or ICU.
            Department returnDepartment = MapScriptInterface.Instance.GetDepartmentOfType(patient.GetComponent<BehaviorPatient>().BelongsToDepartment());
            if (returnDepartment != null && patient.GetComponent<BehaviorPatient>().GetDepartment() != MapScriptInterface.Instance.GetDepartmentOfType(patient.GetComponent<BehaviorPatient>().BelongsToDepartment()))
            {
                department = returnDepartment;
            }

            // If we cleared, then it's emergency first
            if (treatment == traumaTreatment || treatment == observationTreatment)
            {
                department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            }
            else if (treatment == ICUTreatment)
            {
                //It's also possible that there is just no ICU available anywwhere
                department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
                hospitalizationRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT");
            }

            // A department change frees the current doctor, with a pop-up if that doctor was
            // player-controlled. It then reserves a doctor for the treatment, picks a room of the
            // ward type, reassigns the hospitalization and moves it to the front of the planned
            // queue.
            if (department != null && department != patient.GetComponent<BehaviorPatient>().GetDepartment())
            {
                patient.Log("Department changed to " + department.GetDepartmentType().DatabaseID);
                patient.GetComponent<BehaviorPatient>().ChangeDepartment(department, false, false, treatment.Procedure.HospitalizationLevel);

                if (patient.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                {
                    CheckPlayerControlledDoctorPopUp(patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_controlled);
                    patient.GetComponent<BehaviorPatient>().FreeDoctor();
                    patient.GetComponent<BehaviorPatient>().SetDoctor(null);
                }
                patient.GetComponent<HospitalizationComponent>().ReserveDoctor(treatment);
                m_stateData.m_procedureScene.m_room = MapScriptInterface.Instance.FindValidRoomWithType(hospitalizationRoomType, patient.GetComponent<BehaviorPatient>().GetDepartment());
                SetHospitalizationForPatient();
                patient.GetComponent<ProcedureComponent>().ForcePlannedHospitalizationToFront();
            }

            // A second chance to assign a hospitalization. If it fails, the patient is still
            // started as collapsed and the planned hospitalization is pushed to the front.
            if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                if (!SetHospitalizationForPatient())
                {
                    patient.GetComponent<HospitalizationComponent>().StartAsCollapsed();
                }
                patient.GetComponent<ProcedureComponent>().ForcePlannedHospitalizationToFront();
            }

            // Without a hospitalization no room is searched, and UpdateStateFindingBed tries again
            // on the next tick.
            if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                return null;
            }

            List<Room> rooms = MapScriptInterface.Instance.FindValidRoomsWithType(hospitalizationRoomType, department);

            // m_room is set to each room in turn, so after a successful return it holds the bed's
            // room. GetNewDefibrilationStaff later searches that room for a defibrillator.
            foreach (var room in rooms)
            {
                m_stateData.m_procedureScene.m_room = room;
                if (m_stateData.m_procedureScene.m_room != null)
                {
                    // Looks for the free object tagged transport_point with staff access that is
                    // closest to the patient's current tile within this room.
                    TileObject result = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(patient, patient, walkComponent.GetCurrentTile(), m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "transport_point" }, AccessRights.STAFF, true, null, false);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Repeats the stretcher request on each tick until the stretcher accepts it or the
        /// half-hour give-up sends the patient away. On acceptance, the patient's doctor is swapped
        /// for one reserved for the hospitalization treatment, and the patient state is handed over
        /// to hospitalization control.
        /// </summary>
        private void UpdateStateWaitingForTransport()
        {
            GLib.Entity patient = GetPatient();
            if (patient.GetComponent<BehaviorPatient>().m_state.m_sentAway || patient.GetComponent<BehaviorPatient>().m_state.m_sentHome)
            {
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }
            
            TileObject bed = GetEquipment(BED);

            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(SURGERY_OFFSET_HEAD) && GetParam(PARAM_LONG_WAIT_REPORTED) < 1.0f)
            {
                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_LONG_WAIT_FOR_TRANSPORT", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                SetParam(PARAM_LONG_WAIT_REPORTED, 1.0f);
            }

            if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_COLLAPSE_TAKEN_AWAY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                return;
            }

            if (bed != null && m_stateData.m_procedureScene.m_equipment[0] != null)
            {
                // Nurse slot 0 pushes the stretcher and the lying state comes from
                // CheckLyingstate. A false result leaves the state unchanged, so the request is
                // repeated on the next tick.
                if (patient.GetComponent<StretcherComponent>().SetDestination(bed, CheckLyingstate(), StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, GetNurse(0), MovementType.RUNNING, Vehicle.STRETCHER))
                {
                    if (patient.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                    {
                        patient.GetComponent<BehaviorPatient>().FreeDoctor();
                        patient.GetComponent<BehaviorPatient>().SetDoctor(null);
                    }
                    patient.GetComponent<HospitalizationComponent>().ReserveDoctor(patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment());
                    patient.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.OverriddenByHospitalization;
                    SwitchState(STATE_TRANSPORTING);
                }
            }
        }

        /// <summary>
        /// Assigns the patient to the free external ambulance from AmbulanceManager. Without one it
        /// simply tries again on the next tick, with no timeout in this state.
        /// </summary>
        private void UpdateStateWaitingForTransportAway()
        {
            GLib.Entity patient = GetPatient();

            Ambulance ambulance = AmbulanceManager.Instance.GetFreeExternalAmbulance();
            if (ambulance != null)
            {
                ambulance.m_state.m_patient = patient;
                SwitchState(STATE_TRANSPORTED_AWAY);
            }
        }

        private void UpdateStateTransporedAway()
        {
            // The ambulance was already claimed; arrival is handled by the
            // STRETCHER_MOVE_TO_STRETCHER message.
        }

        /// <summary>
        /// While the stretcher moves, replacement staff may be recruited at the same time. Once the
        /// stretcher state is Idle the patient has arrived and is prepared for the ward before the
        /// next step is chosen.
        /// </summary>
        public void UpdateStateBeingTransported()
        {
            GLib.Entity patient = GetPatient();
            
            if (GetParam(PARAM_SEARCH_NEW_STAFF) > 0.0f)
            {
                GetNewDefibrilationStaff();
            }

            if (patient.GetComponent<StretcherComponent>().m_state.m_stretcherState == StretcherComponentState.Idle)
            {
                ReleaseStretcherNurse();

                // A patient not set to survive has TriggerDeath called on arrival, and the ward
                // preparation below still runs afterwards.
                if (!patient.GetComponent<BehaviorPatient>().m_state.m_willSurviveCollapse)
                {
                    patient.GetComponent<BehaviorPatient>().TriggerDeath();
                }

                patient.GetComponent<HospitalizationComponent>().ChangeToPajamas();
                patient.GetComponent<HospitalizationComponent>().GetMonitored();
                patient.GetComponent<HospitalizationComponent>().m_state.m_oustideRoom = false;
                // Ward resuscitation or an ICU transfer goes on to defibrillation only when a
                // replacement search is running, and ends the procedure otherwise. All other
                // arrivals go to PlanNextTreatments.
                if (GetParam(PARAM_RESUSCITATION_IN_WARD) > 0.0f || GetParam(PARAM_SENT_TO_ICU) > 0.0f)
                {
                    // waiting for defibrilator
                    if (GetParam(PARAM_SEARCH_NEW_STAFF) > 0.0f)
                    {
                        PlanNextTreatments();
                    }
                    else
                    {
                        ProcedureFinished();
                    }
                }
                else
                {
                    PlanNextTreatments();
                }
            }
        }

        /// <summary>
        /// Once m_timeInState passes 3, it queues the out animation for slot 0 and, in two-employee
        /// mode, for slot 1, then waits in STATE_PATIENT_CARE_OUT.
        /// </summary>
        public void UpdateStateAnimationIdle()
        {
            if (m_stateData.m_timeInState > 3.0f)
            {
                GLib.Entity firstEmployee = GetIndistinctEmployee(0);
                if (m_stateData.m_procedureScene.m_indistinctEmployees[0] != null && firstEmployee != null)
                {
                    firstEmployee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameOut, false, true);
                }
                
                if (GetParam(0) > 0.0f)
                {
                    GLib.Entity secondEmployee = GetIndistinctEmployee(1);
                    secondEmployee.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameOut, false, true);
                }

                SwitchState(STATE_PATIENT_CARE_OUT);
            }
        }

        /// <summary>
        /// Proceeds when slot 0's animation is idle or the slot is empty.
        /// </summary>
        public void UpdateStateAnimationOut()
        {
            GLib.Entity firstEmployee = GetIndistinctEmployee(0);
            if (m_stateData.m_procedureScene.m_indistinctEmployees[0] == null || firstEmployee == null || firstEmployee.GetComponent<AnimModelComponent>().IsIdle())
            {
                GameDBTreatment treatment = GetHospitalizationBasedOnHazard();

                // At ICU only if it has capacity
                Room currentRoom = MapScriptInterface.Instance.GetRoomAt(GetPatient().GetComponent<WalkComponent>());
                // The room is suitable when its type has any tag the treatment requires, or when
                // the patient is already flagged as being in ICU. No room, or an unsuitable one,
                // sends the patient to find a bed.
                if (currentRoom == null || (!(currentRoom.m_roomPersistentData.m_roomType.Entry.HasAnyTag(treatment.Procedure.RequiredRoomTags)) && GetParam(PARAM_IS_IN_ICU) < 1.0f))
                {
                    SwitchState(STATE_FINDING_BED);
                }
                else
                {
                    PlanNextTreatments();
                }
            }
        }

        /// <summary>
        /// Chooses the next step after the patient is settled. Resuscitation queues defibrillation
        /// and starts it with either the current or replacement staff. Otherwise an ICU
        /// hospitalization still outside ICU searches for a bed, and anything else ends the
        /// procedure.
        /// </summary>
        private void PlanNextTreatments()
        {
            GLib.Entity patient = GetPatient();
            if (GetParam(PARAM_RESUSCITATION) > 0.0f)
            {
                GameDBTreatment defibrilation = Database.Instance.GetEntry<GameDBTreatment>("TRT_DEFIBRILLATION");
                // Defibrillation goes to the front of the planned queue and becomes the current
                // script's treatment before SwitchToNextTreatment(0) moves on to it.
                patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.InsertPlannedTreatmentToFront(defibrilation);
                patient.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity().m_stateData.m_treatment = defibrilation;
                patient.GetComponent<ProcedureComponent>().SwitchToNextTreatment(0);
                // When CheckPatient flagged replacement staff, they must be gathered before any
                // shock. Otherwise the staff already present starts at once.
                if (GetParam(PARAM_RESUSCITATION_STAFF) > 0.0f)
                {
                    SwitchState(STATE_CHECK_NEW_DEFIBRILATION_STAFF);
                }
                else
                {
                    SwitchState(STATE_START_DEFIBRILATION);
                }
            }
            else
            {
                // At ICU only if it has capacity
                if (patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && GetParam(PARAM_IS_IN_ICU) < 1.0f)
                {
                    // The patient is on an ICU hospitalization but not yet flagged as in ICU, so a
                    // bed search comes first.
                    SwitchState(STATE_FINDING_BED);
                }
                else
                {
                    ProcedureFinished();
                }
            }
        }

        /// <summary>
        /// An undiagnosed patient gets trauma hospitalization. A diagnosed one gets ICU when the
        /// worst known hazard is High, and high-priority hospitalization otherwise.
        /// </summary>
        private GameDBTreatment GetHospitalizationBasedOnHazard()
        {
            GLib.Entity patient = GetPatient();
            GameDBTreatment treatment;
            if (patient.GetComponent<BehaviorPatient>().GetWorstKnownHazard() == SymptomHazard.High)
            {
                treatment = patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") : Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");
            }
            else
            {
                treatment = patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") : Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY");
            }
            // Runs over all symptoms of the patient's condition on every call, and its return
            // value is not used.
            patient.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);
            return treatment;
        }
        
        /// <summary>
        /// Returns true when the patient ends up with a hospitalization. Checks in order: an
        /// existing ICU hospitalization is kept as it is; a matching one has its timer restarted; a
        /// change into trauma or observation is applied without an availability check; any other
        /// treatment is applied only if m_treatmentAvailability lists it, or it is planned and
        /// available.
        /// </summary>
        private bool SetHospitalizationForPatient()
        {
            GLib.Entity patient = GetPatient();

            GameDBTreatment treatment = GetHospitalizationBasedOnHazard();

            if (patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
            {
                return true;
            }
            else
            {
                if (treatment == patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment())
                {
                    // The restart sets elapsed time to 0 and the prescribed time to the
                    // treatment's DurationHours, so the stay counts from this collapse.
                    patient.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0.0f;
                    patient.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = treatment.DurationHours;
                    return true;
                }
                else
                {
                    // Captured before the treatment changes, then passed to
                    // CheckPlayerControlledDoctorPopUp on each successful path.
                    bool controlledDoctor = false;
                    if(patient.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                    {
                        controlledDoctor = patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_controlled;
                    }

                    // Trauma and observation are forced here, and procedures that are impossible
                    // at the new hospitalization level are cancelled.
                    if ((treatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") && patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
                        || (treatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION") && patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION")))
                    {
                        {
                            patient.GetComponent<HospitalizationComponent>().SetHospitalized(treatment, null);
                            patient.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0.0f;
                            patient.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = treatment.DurationHours;
                            patient.GetComponent<ProcedureComponent>().CancelImpossibleProcedures(treatment.Procedure.HospitalizationLevel);
                            CheckPlayerControlledDoctorPopUp(controlledDoctor);
                            return true;
                        }
                    }
                    // For the remaining treatments, admission depends on what the
                    // ProcedureComponent reports about availability. A false result lets
                    // CheckPatient choose between the bed search and STATE_NO_HOSPITALIZATION.
                    if (patient.GetComponent<ProcedureComponent>().m_treatmentAvailability.ContainsKey(treatment) || (patient.GetComponent<ProcedureComponent>().HasPlannedTreatmet(treatment) && ProcedureScene.IsProcedureAvailable(patient.GetComponent<ProcedureComponent>().m_treatmentAvailability[treatment])))
                    {
                        patient.GetComponent<HospitalizationComponent>().SetHospitalized(treatment, null);
                        patient.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0.0f;
                        patient.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = treatment.DurationHours;
                        CheckPlayerControlledDoctorPopUp(controlledDoctor);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// ICU-only counterpart of the last branch of SetHospitalizationForPatient. It updates the
        /// treatment list, then, if availability allows, applies ICU with a fresh timer and posts
        /// the controlled-doctor pop-up when needed.
        /// </summary>
        private bool SetIcuHospitalization()
        {
            GLib.Entity patient = GetPatient();
            GameDBTreatment ICULevel = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");

            patient.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);            
            if (patient.GetComponent<ProcedureComponent>().m_treatmentAvailability.ContainsKey(ICULevel) ||
                (patient.GetComponent<ProcedureComponent>().HasPlannedTreatmet(ICULevel) && 
                ProcedureScene.IsProcedureAvailable(patient.GetComponent<ProcedureComponent>().m_treatmentAvailability[ICULevel])))
            {
                bool controlledDoctor = false;
                if (patient.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                {
                    controlledDoctor = patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_controlled;
                }

                patient.GetComponent<HospitalizationComponent>().SetHospitalized(ICULevel, null);
                patient.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0.0f;
                patient.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = ICULevel.DurationHours;
                CheckPlayerControlledDoctorPopUp(controlledDoctor);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only in STATE_IDLE, the state ScriptUpdate has no handler for.
        /// </summary>
        public override bool IsIdle()
        {
            return (m_stateData.m_state == STATE_IDLE);
        }

        /// <summary>
        /// Handles only STRETCHER_MOVE_TO_STRETCHER. In STATE_TRANSPORTING it frees the tiles and
        /// releases the employees while the patient is carried on. In STATE_TRANSPORTED_AWAY it
        /// also releases the nurse, clears the bed, marks the hospitalization TransportedAway and
        /// ends the script. The first branch does not change state, so at most one branch runs per
        /// message.
        /// </summary>
        public override void ReceiveMessage(Message message)
        {
            if (message.m_messageID == Messages.STRETCHER_MOVE_TO_STRETCHER)
            {
                if (m_stateData.m_state == STATE_TRANSPORTING)
                {
                    // Free tiles only bandaged are returned to doc/nurse
                    if (GetParam(PARAM_RESUSCITATION_IN_WARD) < 1.0f)
                    {
                        FreeCollapsedTiles();
                    }
                    ReleaseEmployees();
                }
                if (m_stateData.m_state == STATE_TRANSPORTED_AWAY)
                {
                    GLib.Entity patient = GetPatient();

                    // Free tiles only bandaged are returned to doc/nurse
                    if (GetParam(PARAM_RESUSCITATION_IN_WARD) < 1.0f)
                    {
                        FreeCollapsedTiles();
                    }
                    ReleaseEmployees();
                    ReleaseStretcherNurse();

                    patient.GetComponent<HospitalizationComponent>().ClearBed();
                    patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.TransportedAway;
                    SwitchState(STATE_IDLE);
                }
            }
        }

        /// <summary>
        /// For slot 0, and for slot 1 in two-employee mode, it awards collapse skill points, clears
        /// the reservation, sends the finished message that matches the employee's behavior and
        /// empties the slot. Afterwards, a two-employee collapse outside a ward raises
        /// PARAM_SEARCH_NEW_STAFF so replacements are recruited.
        /// </summary>
        private void ReleaseEmployees()
        {
            if (m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity() != null)
            {
                CheckAndAddSkillPoints(0);
                m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);

                // A doctor gets DOCTOR_FINISHED_PROCEDURE and a nurse gets
                // NURSE_FINISHED_PROCEDURE. Any other employee only has the script override
                // cancelled.
                if (m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<BehaviorDoctor>() != null)
                {
                    SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity(), new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                }
                else if (m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<BehaviorNurse>() != null)
                {
                    SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity(), new Message(Messages.NURSE_FINISHED_PROCEDURE));
                }
                else
                {
                    SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity(), new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                }

                // Emptying the slot lets ReserveNurseForDefibrilation fill it with a replacement
                // later.
                m_stateData.m_procedureScene.m_indistinctEmployees[0] = null;
            }

            // Slot 1 is touched only in two-employee mode. A single-employee collapse never
            // releases or credits a second slot.
            if (GetParam(PARAM_TWO_EMPLOYEES) > 0.0f)
            {
                if (m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity() != null)
                {
                    CheckAndAddSkillPoints(1);
                    m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);

                    if (m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<BehaviorDoctor>() != null)
                    {
                        SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity(), new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                    }
                    else if (m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity().GetComponent<BehaviorNurse>() != null)
                    {
                        SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity(), new Message(Messages.NURSE_FINISHED_PROCEDURE));
                    }
                    else
                    {
                        SendMessage(m_stateData.m_procedureScene.m_indistinctEmployees[1].GetEntity(), new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                    }

                    m_stateData.m_procedureScene.m_indistinctEmployees[1] = null;
                }
            }

            // The replacement search starts after both slots are emptied, so
            // GetNewDefibrilationStaff finds them free.
            if (GetParam(PARAM_TWO_EMPLOYEES) > 0.0f && GetParam(PARAM_RESUSCITATION_IN_WARD) < 1.0f)
            {
                SetParam(PARAM_SEARCH_NEW_STAFF, 1.0f);
            }
        }

        /// <summary>
        /// Cancels the override on nurse slot 0 unless she is already returning the stretcher, then
        /// empties the slot in either case. Later calls therefore find nothing to cancel.
        /// </summary>
        private void ReleaseStretcherNurse()
        {
            if (m_stateData.m_procedureScene.m_nurses[0] != null && GetNurse(0).GetComponent<BehaviorNurse>().m_state.m_nurseState != NurseState.OverridenReturningStretcher)
            {
                SendMessage(GetNurse(0), new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                // Make sure the reservation leaves with the person
                GetNurse(0).GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);
            }
            m_stateData.m_procedureScene.m_nurses[0] = null;
        }

        /// <summary>
        /// Frees the 3×3 block of tiles centred on the patient's current tile, on the patient's
        /// floor. Example: a patient at (10, 4) frees x from 9 to 11 and y from 3 to 5, nine tiles
        /// in all.
        /// </summary>
        private void FreeCollapsedTiles()
        {
            GLib.Entity patient = GetPatient();
            Vector2i startPos = patient.GetComponent<WalkComponent>().GetCurrentTile();
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    MapScriptInterface.Instance.FreeTile(new Vector2i(startPos.m_x + x, startPos.m_y + y) , patient.GetComponent<WalkComponent>().GetFloorIndex());
                }
            }
        }

        /// <summary>
        /// Gives the TWEAKABLE_COLLAPSE_SKILL_POINTS amount to critical care if the employee has
        /// it, else to acute medicine if they have that, else to their main qualification. Only one
        /// skill receives the points.
        /// </summary>
        private void CheckAndAddSkillPoints(int employeeIndex)
        {
            if (m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_CRITICAL_CARE"))
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_CRITICAL_CARE", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_SKILL_POINTS").Value, true);
            }
            else if (m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ACUTE_MEDICINE"))
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ACUTE_MEDICINE", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_SKILL_POINTS").Value, true);
            }
            else
            {
                m_stateData.m_procedureScene.m_indistinctEmployees[employeeIndex].GetEntity().GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_SKILL_POINTS").Value);
            }
        }

        /// <summary>
        /// Extra anesthesiology points on arrival, checked for each employee. The second employee
        /// is checked only when twoEmployees is true.
        /// </summary>
        private void CheckandAddAnestheziologistSkillPoints(bool twoEmployees)
        {
            GLib.Entity firstEmployee = GetIndistinctEmployee(0);
            if (firstEmployee != null && firstEmployee.GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ANESTHESIOLOGY"))
            {
                firstEmployee.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_SKILL_POINTS").Value, true);
            }
            
            if (twoEmployees)
            {
                GLib.Entity secondEmployee = GetIndistinctEmployee(1);
                if (secondEmployee != null && secondEmployee.GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ANESTHESIOLOGY"))
                {
                    secondEmployee.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_SKILL_POINTS").Value, true);
                }
            }
        }
        
        /// <summary>
        /// Runs on each tick while replacements are needed, both during transport and from
        /// STATE_CHECK_NEW_DEFIBRILATION_STAFF. It recruits a nurse into slot 0 and a doctor into
        /// slot 1, sends the nurse to a defibrillator and the doctor to the bed, and poses each
        /// once on arrival. It raises PARAM_RESUSCITATION_STAFF_AT_PLACE when both are posed. After
        /// stretcher arrival it also posts the long-wait notice and handles the half-hour give-up.
        /// </summary>
        private void GetNewDefibrilationStaff()
        {
            GLib.Entity patient = GetPatient();
            BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

            // The found flag stops a second recruitment once a nurse is in slot 0, and clearing
            // the check flag lets her be posed on arrival.
            if (GetParam(PARAM_EMPLOYEE_ONE_FOUND) < 1.0f)
            {
                if (ReserveNurseForDefibrilation())
                {
                    SetParam(PARAM_EMPLOYEE_ONE_FOUND, 1.0f);
                    SetParam(PARAM_EMPLOYEE_ONE_CHECK, 0.0f);
                    SendMessage(GetIndistinctEmployee(0), new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
                    // The defibrillator is searched for in the room stored in m_room, near the
                    // patient's destination tile. Without a room entity none is looked for.
                    TileObject OxygenBasin = m_stateData.m_procedureScene.m_room.GetEntity() != null ? MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, this, patient.GetComponent<WalkComponent>().GetDestinationTile(), m_stateData.m_procedureScene.m_room.GetEntity(), "defibrillator", AccessRights.STAFF, false, null, false) : null;
                    if (OxygenBasin != null)
                    {
                        m_stateData.m_procedureScene.m_equipment[DEFIBRILATOR] = OxygenBasin;
                        m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<WalkComponent>().SetDestination(OxygenBasin.GetDefaultUsePosition(), OxygenBasin.GetFloorIndex(), MovementType.RUNNING);
                        m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity().GetComponent<UseComponent>().ReserveObject(OxygenBasin);
                    }
                    else
                    {
                        //If there is no defibrilator, warn after 2.0h
                        if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2.0f))
                        {
                            m_stateData.m_timeInState = 0.0f;
                            Debug.LogWarning("Colapsed patient " + patient + "is waiting for defibrilator");
                        }
                    }
                }
            }

            // The doctor search runs on the same tick as the nurse search, independently of it.
            if (GetParam(PARAM_EMPLOYEE_TWO_FOUND) < 1.0f)
            {
                if (ReserveDoctorForDefibrilation())
                {
                    SetParam(PARAM_EMPLOYEE_TWO_FOUND, 1.0f);
                    SetParam(PARAM_EMPLOYEE_TWO_CHECK, 0.0f);
                    SendMessage(GetIndistinctEmployee(1), new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
                    TileObject equipment = GetEquipment(BED);

                    // The doctor walks to access position 0 of the bed, computed with
                    // STABILIZATION_DISTANCE and STABILIZATION_OFFSET_CHEST.
                    GetIndistinctEmployee(1).GetComponent<WalkComponent>().SetDestination(equipment.GetAccessPosition(0, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST), GetEquipment(BED).GetFloorIndex(), MovementType.RUNNING);
                }
            }

            if (GetParam(PARAM_EMPLOYEE_ONE_FOUND) > 0.0f)
            {
                if (!GetIndistinctEmployee(0).GetComponent<WalkComponent>().IsBusy())
                {
                    if (GetParam(PARAM_EMPLOYEE_ONE_CHECK) < 1.0f)
                    {
                        SetParam(PARAM_EMPLOYEE_ONE_CHECK, 1.0f);
                        GetIndistinctEmployee(0).GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.m_equipment[3].GetEntity().Orientation);
                        GetIndistinctEmployee(0).GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                    }
                }
            }

            if (GetParam(PARAM_EMPLOYEE_TWO_FOUND) > 0.0f)
            {
                if (!GetIndistinctEmployee(1).GetComponent<WalkComponent>().IsBusy())
                {
                    if (GetParam(PARAM_EMPLOYEE_TWO_CHECK) < 1.0f)
                    {
                        SetParam(PARAM_EMPLOYEE_TWO_CHECK, 1.0f);
                        TileObject Bed = GetEquipment(BED);
                        GetIndistinctEmployee(1).GetComponent<AnimModelComponent>().SetDirection(Bed.GetAccessOrientation(Bed.GetAccessTile(0)));

                        // If the stretcher has already arrived, the doctor starts treating. While
                        // it is still moving, the doctor stands and waits at the bed.
                        if (patient.GetComponent<StretcherComponent>().m_state.m_stretcherState == StretcherComponentState.Idle)
                        {
                            GetIndistinctEmployee(1).GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                            GetIndistinctEmployee(1).GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                        }
                        else
                        {
                            GetIndistinctEmployee(1).GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                        }
                    }
                }
            }

            // Both check flags set means both replacements have stopped at their positions and
            // been posed.
            if (GetParam(PARAM_EMPLOYEE_ONE_CHECK) > 0.0f && GetParam(PARAM_EMPLOYEE_TWO_CHECK) > 0.0f)
            {
                SetParam(PARAM_RESUSCITATION_STAFF_AT_PLACE, 1.0f);
            }


            if (patient.GetComponent<StretcherComponent>().m_state.m_stretcherState == StretcherComponentState.Idle)
            {
                if (m_stateData.m_state == STATE_CHECK_NEW_DEFIBRILATION_STAFF)
                {
                    if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(SURGERY_OFFSET_HEAD) && GetParam(PARAM_LONG_WAIT_REPORTED) < 1.0f)
                    {
                        // The notice names what is missing: both employees, only the nurse, or
                        // only the doctor.
                        if (GetParam(PARAM_EMPLOYEE_ONE_CHECK) < 1.0f && GetParam(PARAM_EMPLOYEE_TWO_CHECK) < 1.0f)
                        {
                            NotificationManager.GetInstance().AddMessage(patient, "NOTIF_LONG_WAIT_FOR_DEFIBRILATION_STAFF", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                        }
                        else if (GetParam(PARAM_EMPLOYEE_ONE_CHECK) < 1.0f)
                        {
                            NotificationManager.GetInstance().AddMessage(patient, "NOTIF_LONG_WAIT_FOR_DEFIBRILATION_NURSE", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                        }
                        else if (GetParam(PARAM_EMPLOYEE_TWO_CHECK) < 1.0f)
                        {
                            NotificationManager.GetInstance().AddMessage(patient, "NOTIF_LONG_WAIT_FOR_TRANSPORT_DOCTOR", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                        }
                        SetParam(PARAM_LONG_WAIT_REPORTED, 1.0f);
                    }

                    // Giving up releases whoever was recruited before the patient is handed to an
                    // ambulance.
                    if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
                    {
                        patient.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
                        ReleaseEmployees();
                        NotificationManager.GetInstance().AddMessage(patient, "NOTIF_COLLAPSE_TAKEN_AWAY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                        SwitchState(STATE_WAITING_FOR_TRANSPORT_AWAY);
                    }
                }
            }
        }
        
        /// <summary>
        /// Keeps recruiting until both replacements are in place, then sets the cycle count and
        /// length and starts the fetch of the defibrillator that the replacement nurse reserved
        /// during recruitment.
        /// </summary>
        private void CheckNewDefibrilationStaff()
        {
            if (GetParam(PARAM_RESUSCITATION_STAFF_AT_PLACE) > 0.0f)
            {
                GetCycleSetup();
                SwitchState(STATE_DOCTOR_GOING_FOR_DEFIBRILATOR);
            }
            else
            {
                GetNewDefibrilationStaff();
            }
        }

        /// <summary>
        /// Finds a defibrillator for slot 0 to fetch: the object slot 0 already reserved if it is
        /// tagged defibrillator, else the closest free one in the department when the patient is in
        /// no room, else the closest one in the patient's room. Without one it keeps trying until
        /// half an in-game hour has passed, then ends the procedure.
        /// </summary>
        private void UpdateStateStartDefibrilation()
        {
            GLib.Entity patient = GetPatient();
            Room room = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());

            GLib.Entity nurse = GetIndistinctEmployee(0);
            GLib.Entity doctor = GetIndistinctEmployee(1);

            TileObject equipment = null;

            if (nurse.GetComponent<UseComponent>().m_state.m_reservedObject != null 
                && nurse.GetComponent<UseComponent>().m_state.m_reservedObject.GetEntity() != null 
                && nurse.GetComponent<UseComponent>().m_state.m_reservedObject.GetEntity().HasTag("defibrillator"))
            {
                equipment = nurse.GetComponent<UseComponent>().m_state.m_reservedObject.GetEntity();
            }
            else if(room == null)
            {
                equipment = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(patient.GetComponent<WalkComponent>().GetDestinationTile()
                    , patient.GetComponent<WalkComponent>().GetFloorIndex(), patient.GetComponent<BehaviorPatient>().GetDepartment()
                    , new string[] { "defibrillator" }, AccessRights.STAFF);
            }
            else
            {
                equipment = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, this, patient.GetComponent<WalkComponent>().GetDestinationTile() , room , "defibrillator", AccessRights.STAFF,false,null, false);
            }

            if (equipment != null)
            {
                m_stateData.m_procedureScene.m_equipment[3] = equipment;
                nurse.GetComponent<WalkComponent>().SetDestination(equipment.GetDefaultUsePosition(), equipment.GetFloorIndex(), MovementType.RUNNING);
                nurse.GetComponent<UseComponent>().ReserveObject(equipment);

                // Slot 1 starts its treatment animation only when nothing else is playing on it.
                if (doctor.GetComponent<AnimModelComponent>().IsIdle())
                {
                    doctor.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                    doctor.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                }

                // The cycle count and length are fixed here, before the first shock.
                GetCycleSetup();

                // Runs the survival roll again now that both employees are known.
                CheckAnestheziologist(true);

                SwitchState(STATE_DOCTOR_GOING_FOR_DEFIBRILATOR);
            }
            else if (m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
            {
                patient.LogError("Colapsed patient is waiting for defibrilator, cancelling");
                m_stateData.m_timeInState = 0.0f;
                ProcedureFinished();
            }
        }

        /// <summary>
        /// Waits for slot 0 to stop walking at the defibrillator's use position.
        /// </summary>
        private void UpdateStateDoctorGoingForDefibrilator()
        {
            GLib.Entity doctor = GetIndistinctEmployee(0);
            if (!doctor.GetComponent<WalkComponent>().IsBusy())
            {
                // SINGLE_USE runs one use of the reserved object. The next state detects its end
                // through UseComponent.IsBusy.
                doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_DOCTOR_TAKING_DEFIBRILATOR);
            }
        }

        private void UpdateStateDoctorTakingDefibrilator()
        {
            GLib.Entity doctor = GetIndistinctEmployee(0);

            // The first animation event on slot 0 sets the defibrillator object to frame 1. Frame
            // 0 is restored when the device is put back.
            if (doctor.GetComponent<AnimModelComponent>().GetFirstEvent(0) != null && GetEquipment(DEFIBRILATOR) != null)
            {
                GetEquipment(DEFIBRILATOR).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            }

            if (!doctor.GetComponent<UseComponent>().IsBusy())
            {
                // Cycles left means the defibrillator is carried to the patient. With none left it
                // has just been put back, so the patient is covered and the next step is chosen.
                if (GetParam(PARAM_CYCLES) > 0.0f)
                {
                    BehaviorPatient behaviorPatient = GetPatient().GetComponent<BehaviorPatient>();
                    GetIndistinctEmployee(0).GetComponent<WalkComponent>().SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), GetPatient().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.RUNNING);
                    SwitchState(STATE_DOCTOR_GOING_TO_USE_DEFIBRILATOR);
                }
                else
                {
                    doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                    GLib.Entity patient = GetPatient();
                    if (patient.GetComponent<BehaviorPatient>().m_state.m_willSurviveCollapse)
                    {
                        CoverPatient();
                    }
                    if (GetEquipment(DEFIBRILATOR) != null)
                    {
                        GetEquipment(DEFIBRILATOR).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    }
                    
                    // After an in-ward resuscitation, a diagnosed patient moves on to an ICU bed,
                    // or waits in STATE_NO_ICU_HOSPITALIZATION if ICU cannot be assigned. An
                    // undiagnosed patient simply finishes.
                    if (GetParam(PARAM_RESUSCITATION_IN_WARD) > 0.0f)
                    {
                        if (patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
                        {
                            if (SetIcuHospitalization())
                            {
                                SwitchState(STATE_FINDING_BED);
                            }
                            else
                            {
                                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_NO_HOSPITALIZATION_COLLAPSE", StringTable.GetInstance().GetLocalizedText("TRT_HOSPITALIZATION_ICU"), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                                SwitchState(STATE_NO_ICU_HOSPITALIZATION);
                            }
                        }
                        else
                        {
                            ProcedureFinished();
                        }
                    }
                    else
                    {
                        ProcedureFinished();
                    }
                }
            }
        }

        /// <summary>
        /// On arrival it turns slot 0 to the patient's RIGHT lying orientation, uncovers the
        /// patient, starts the defibrillation pose and plays the charge sound.
        /// </summary>
        private void UpdateStateDoctorGoingToUsegDefibrilator()
        {
            GLib.Entity doctor = GetIndistinctEmployee(0);
            if (!doctor.GetComponent<WalkComponent>().IsBusy())
            {
                GLib.Entity patient = GetPatient();

                // Decodle doctor from it's default use position to laying position
                if (GetParam(PARAM_RESUSCITATION_STAFF_AT_PLACE) > 0.0f)
                {
                    BehaviorPatient behaviorPatient = GetPatient().GetComponent<BehaviorPatient>();
                    GetIndistinctEmployee(0).GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                }
                else
                {
                    doctor.GetComponent<AnimModelComponent>().SetDirection(patient.GetComponent<BehaviorPatient>().GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                }

                UncoverPatient();

                doctor.GetComponent<AnimModelComponent>().QueueAnimation("stand_defibrillation_in", false, true);
                doctor.GetComponent<AnimModelComponent>().QueueAnimation("stand_defibrillation_idle", true, false);
                doctor.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent(Database.Instance.GetEntry<GameDBSoundEvent>("SFX_DEFIBRILLARTOR_CHARGE"), SoundEventCategory.SFX, 1.0f, 0.0f, true);
                SwitchState(STATE_DOCTOR_READY_WITH_DEFIBRILATOR);
            }
        }

        /// <summary>
        /// The shock happens once slot 0 is not walking and the charge time has passed. Example:
        /// with DEFIBRILLATOR_CHARGE_TIME at 2.5, the zap comes on the first tick after
        /// m_timeInState exceeds 2.5.
        /// </summary>
        private void UpdateStateDoctorReadyWithDefibrilator()
        {
            GLib.Entity doctor = GetIndistinctEmployee(0);
            if (!doctor.GetComponent<WalkComponent>().IsBusy() && m_stateData.m_timeInState > DEFIBRILLATOR_CHARGE_TIME)
            {
                GLib.Entity employee = GetIndistinctEmployee(0);
                employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_defibrillation_out", false, true);
                employee.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent(Database.Instance.GetEntry<GameDBSoundEvent>("SFX_DEFIBRILLARTOR_ZAP"), SoundEventCategory.SFX, 1.0f, 0.0f, true);
                GLib.Entity patient = GetPatient();
                patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_defibrillator", false);
                SwitchState(STATE_DOCTOR_USING_DEFIBRILATOR);
            }
        }

        /// <summary>
        /// When slot 0's animation is idle, slot 1 calls clear and starts ventilating, slot 0
        /// stands, and the patient goes back to the idle lying animation for an operating table or
        /// a bed.
        /// </summary>
        private void UpdateStateDoctorUsingDefibrilator()
        {
            GLib.Entity doctor = GetIndistinctEmployee(0);

            if (doctor.GetComponent<AnimModelComponent>().IsIdle())
            {
                GLib.Entity secondEmployee = GetIndistinctEmployee(1);
                SpeakCharacter(secondEmployee, "DIALOGUE_STAFF_STATEMENT_URGENT", "BUBBLE_CLEAR", 2.0f);

                doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                secondEmployee.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                secondEmployee.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                TileObject bed = GetEquipment(BED);
                GLib.Entity patient = GetPatient();
                if (bed.HasTag("operating_table"))
                {
                    patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
                }
                else
                {
                    patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
                }
                SwitchState(STATE_NURSE_BREATHING_IN);
            }
        }

        /// <summary>
        /// Once m_timeInState passes 10, slot 1 stops, and slot 0 takes over treatment with the
        /// breathe-mask bubble.
        /// </summary>
        private void UpdateStateNurseBreathingIn()
        {
            GLib.Entity secondEmployee = GetIndistinctEmployee(1);
            if (m_stateData.m_timeInState > 10.0f)
            {
                secondEmployee.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_out", false, true);
                GLib.Entity doctor = GetIndistinctEmployee(0);
                SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT_URGENT", "BUBBLE_BREATHE_MASK", 2.0f);
                
                doctor.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_in", false, true);
                doctor.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_idle", true, false);
                SwitchState(STATE_NURSE_BREATHING_OUT);
            }
        }

        /// <summary>
        /// After PARAM_CYCLE_TIME it either loops back to STATE_DOCTOR_USING_DEFIBRILATOR with one
        /// cycle fewer or, at zero, walks slot 0 back to the defibrillator. Example: with
        /// PARAM_CYCLES at 4, this state ends five times, counting 4 to 3, 2, 1 and 0, then returns
        /// the device.
        /// </summary>
        private void UpdateStateNurseBreathingOut()
        {
            if (m_stateData.m_timeInState > GetParam(PARAM_CYCLE_TIME))
            {
                GLib.Entity doctor = GetIndistinctEmployee(0);
                doctor.GetComponent<AnimModelComponent>().QueueAnimation("stand_treatment_out", false, true);
                if (GetParam(PARAM_CYCLES) > 0.0f)
                {
                    SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1.0f);
                    SwitchState(STATE_DOCTOR_USING_DEFIBRILATOR);
                }
                else
                {
                    if (GetEquipment(DEFIBRILATOR) != null)
                    {
                        doctor.GetComponent<WalkComponent>().SetDestination(GetEquipment(DEFIBRILATOR).GetDefaultUsePosition(), GetEquipment(DEFIBRILATOR).GetFloorIndex(), MovementType.WALKING);
                        doctor.GetComponent<UseComponent>().ReserveObject(GetEquipment(DEFIBRILATOR));
                    }
                    SwitchState(STATE_DOCTOR_GOING_FOR_DEFIBRILATOR);
                }
            }
        }


        /// <summary>
        /// Common exit. It plans follow-up exams for AI-controlled patients who have a doctor,
        /// credits saved collapses, releases the nurse and employees, clears the patient's collapse
        /// procedure, triggers death if the patient will not survive and switches to STATE_IDLE.
        /// </summary>
        private void ProcedureFinished()
        {
            GLib.Entity patient = GetPatient();

            ProcedureComponent procedureComponent = patient.GetComponent<ProcedureComponent>();
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());

            // Check if the patient needs more examination (when sent to another doctor)
            if (patient.GetComponent<BehaviorPatient>().m_state.m_doctor != null && patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null &&
                patient.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.AI)
            {
                procedureComponent.PlanPreemptiveExaminationsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
                    patient.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), currentRoom, true);
            }

            if (patient.GetComponent<BehaviorPatient>().m_state.m_willSurviveCollapse)
            {
                // Credits are counted before ReleaseEmployees empties the employee slots. Each
                // doctor entity found in m_indistinctEmployees and in m_doctors gets one
                // increment.
                foreach (EntityIDPointer<Entity> indistinctEmployee in m_stateData.m_procedureScene.m_indistinctEmployees)
                {
                    if (indistinctEmployee.GetEntity() != null)
                    {
                        if (indistinctEmployee.GetEntity().GetComponent<BehaviorDoctor>() != null)
                        {
                            indistinctEmployee.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_todaysStatistics.m_savedCollapses++;
                        }
                    }
                }
                foreach (EntityIDPointer<Entity> doctor in m_stateData.m_procedureScene.m_doctors)
                {
                    if (doctor.GetEntity() != null)
                    {
                        doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_todaysStatistics.m_savedCollapses++;
                    }
                }
            }
            
            // The nurse and employees are released before TriggerDeath, so the staff are free
            // whatever the outcome.
            ReleaseStretcherNurse();
            ReleaseEmployees();

            //To take into account collapse criticallity for next tracking
            patient.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure = null;

            // Death is applied last, after the staff and the collapse procedure have been cleared.
            if (!patient.GetComponent<BehaviorPatient>().m_state.m_willSurviveCollapse)
            {
                patient.GetComponent<BehaviorPatient>().TriggerDeath();
            }

            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Cycle length is 8 minus a qualification level, and the extra-cycle count is 6 minus a
        /// level, both read from slot 1's first qualification. Example: level 2 gives
        /// PARAM_CYCLE_TIME 6 and PARAM_CYCLES 4, so there are five breathing rounds of 6 time
        /// units each.
        /// </summary>
        private void GetCycleSetup()
        {
            GLib.Entity doctor_one = GetIndistinctEmployee(1);
            GLib.Entity doctor_two = GetIndistinctEmployee(1);

            float levelOne = doctor_one.GetComponent<EmployeeComponent>().GetFirstQualificationLevel();
            float levelTwo = doctor_two.GetComponent<EmployeeComponent>().GetFirstQualificationLevel();
            
            SetParam(PARAM_CYCLE_TIME, 8.0f - levelOne);
            SetParam(PARAM_CYCLES, 6.0f - levelTwo );
        }

        /// <summary>
        /// Fills slot 1 with a doctor assigned to an on-call room, but only while slot 1 is empty.
        /// It returns true only when it placed someone.
        /// </summary>
        private bool ReserveDoctorForDefibrilation()
 {
            GLib.Entity employee;
            if (GetIndistinctEmployee(1) == null)
            {
                employee = MapScriptInterface.Instance.FindDoctorAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), GetPatient(), true, null);
                if (employee != null)
                {
                    m_stateData.m_procedureScene.m_indistinctEmployees[1] = employee;
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Fills an empty slot 0 with a nurse assigned to a nurses' station, and returns true only
        /// when it placed someone.
        /// </summary>
        private bool ReserveNurseForDefibrilation()
        {
            GLib.Entity employee;
            if (m_stateData.m_procedureScene.m_indistinctEmployees[0].GetEntity() == null)
            {

                employee = MapScriptInterface.Instance.FindNurseAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"), true);
                if (employee != null)
                {
                    m_stateData.m_procedureScene.m_indistinctEmployees[0] = employee;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rolls survival only when an employee has the anesthesiology skill: slot 0, or also slot
        /// 1 when twoEmployees is true. The chance is 100 unless the procedure is the medium or
        /// high collapse, where it comes from COLLAPSE_SURVIVAL.
        /// </summary>
        private void CheckAnestheziologist(bool twoEmployees)
        {
            GLib.Entity doctor = GetIndistinctEmployee(0);
            bool isAnesthesiologist = doctor != null && doctor.GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ANESTHESIOLOGY");

            if (twoEmployees && !isAnesthesiologist)
            {
                GLib.Entity secondDoctor = GetIndistinctEmployee(1);

                if (secondDoctor != null && secondDoctor.GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ANESTHESIOLOGY"))
                {
                    isAnesthesiologist = true;
                }
            }

            if (isAnesthesiologist)
            {
                GLib.Entity patient = GetPatient();
                BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
                
                int survivalProbability = 100;
                if (m_stateData.GetProcedure() == Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_MEDIUM") ||
                    m_stateData.GetProcedure() == Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_HIGH"))
                {
                    // The survival chance is looked up in COLLAPSE_SURVIVAL by how many critical
                    // collapses the patient had before this one (the count already includes it). A
                    // count at or past the table length gives 0. For example, with a three-entry
                    // table a fourth critical collapse (3 before it) gives 0.
                    int previousCollapses = behaviorPatient.m_state.m_criticalCollapseCount - 1;
                    survivalProbability = previousCollapses < behaviorPatient.COLLAPSE_SURVIVAL.Length ?
                        behaviorPatient.COLLAPSE_SURVIVAL[System.Math.Max(0, previousCollapses)] : 0;
                }

                behaviorPatient.WillSuriveCollapse(survivalProbability, true);
            }
        }

        /// <summary>
        /// False only when the patient's home department exists and differs from the current one. A
        /// patient with no home department counts as being in the correct one.
        /// </summary>
        private bool IsOnCorrectDepartment()
        {
            GLib.Entity patient = GetPatient();
            Department returnDepartment = MapScriptInterface.Instance.GetDepartmentOfType(patient.GetComponent<BehaviorPatient>().BelongsToDepartment());
            if (returnDepartment != null && patient.GetComponent<BehaviorPatient>().GetDepartment() != MapScriptInterface.Instance.GetDepartmentOfType(patient.GetComponent<BehaviorPatient>().BelongsToDepartment()))
            {
                return false;
            }
            return true;
        }

        private LyingState CheckLyingstate()
        {
            // Trauma patients are fully covered for transport, and all others uncovered.
            LyingState LyingState = (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") ? LyingState.COVERED : LyingState.UNCOVERED);
            return LyingState;
        }

        /// <summary>
        /// Posts NOTIF_CONTROLLED_PATIENT_COLLAPSING with the current department type's name only
        /// when the flag is true.
        /// </summary>
        private void CheckPlayerControlledDoctorPopUp(bool controlledDoctor)
        {
            if (controlledDoctor)
            {
                GLib.Entity patient = GetPatient();
                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_CONTROLLED_PATIENT_COLLAPSING", StringTable.GetInstance().GetLocalizedText(patient.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry.DatabaseID.ToString()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
            }
            
        }

        /// <summary>
        /// On a bed the patient is covered. On an operating table the oxygen lying animation plays
        /// instead. Slot BED must be set when this runs.
        /// </summary>
        private void CoverPatient()
        {
            TileObject equipment = GetEquipment(BED);
            GLib.Entity patient = GetPatient();

            if (!equipment.HasTag("operating_table"))
            {
                patient.GetComponent<HospitalizationComponent>().GetCovered(LyingState.COVERED);
            }
            else
            {
                patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_oxygen", true);
            }

            // Only change clothing if the patient doesn't need to be disrobed
            bool needsDisrobing = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() && patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged;
            if (!needsDisrobing)
            {
                GetPatient().GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.FULL);
            }
        }
        
        /// <summary>
        /// Half-dresses the patient and plays the idle lying animation for an operating table or a
        /// bed. For a bed it also forces parts 0 and 1 of the bed's composite parent back to frame
        /// 0.
        /// </summary>
        private void UncoverPatient()
        {
            TileObject equipment = GetEquipment(BED);
            // Both composite parts are read before the table check, so slot BED needs a composite
            // parent with at least two parts even when it is an operating table.
            TileObject defaultParent = equipment.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity();
            TileObject defaultEquipment = equipment.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[1].GetEntity();

            GLib.Entity patient = GetPatient();
            patient.GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.HALF);
            if (equipment.HasTag("operating_table"))
            {
                patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
            }
            else
            {
                patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
                defaultParent.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                defaultEquipment.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            }
        }
    }
}
