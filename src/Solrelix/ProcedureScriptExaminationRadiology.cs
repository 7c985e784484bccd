/*
 * Runs a CT or MRI scan as a state machine driven once per frame. ScriptUpdate dispatches on the
 * string state kept in m_stateData, and each handler polls a walking, use or animation component,
 * gives the next order and calls SwitchState. Activate prepares the employee, the timing and the
 * seating. The flow then goes to the contrast cabinet if MEDICINE exists, or straight to the PC,
 * and continues through dressing, sliding into the machine, the scan and the viewer. Setting
 * PARAM_PROCEDURE_FINISHED to 1 after the viewer sends several states down second-pass branches
 * that slide the patient out, redress them and award skill points.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix {
    public class ProcedureScriptExaminationRadiology : ProcedureScript {

        /// <summary>
        /// State names stored in m_stateData.m_state and matched in ScriptUpdate. The value of
        /// SEND_CHARACTERS_TO_PLACE differs from its constant name, so compare through the
        /// constants. IDLE and EMPLOYEE_STOPPED_WAITING_FOR_PATIENT have no handler branch, so the
        /// script does nothing while in them.
        /// </summary>
        public const string STATE_SEND_CHARACTERS_TO_PLACE = "TEMP_SEND_CHARACTERS_TO_PLACE";
        public const string STATE_IDLE = "IDLE";
        public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
        public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
        public const string STATE_EMPLOYEE_GOING_TO_PATIENT = "EMPLOYEE_GOING_TO_PATIENT";
        public const string STATE_PATIENT_TAKE_CONTRAST = "PATIENT_TAKE_CONTRAST";
        public const string STATE_EMPLOYEE_GOING_TO_PC = "EMPLOYEE_GOING_TO_PC";
        public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";
        public const string STATE_EMPLOYEE_GOING_TO_VIEWER = "EMPLOYEE_GOING_TO_VIEWER";
        public const string STATE_EMPLOYEE_USING_VIEWER = "EMPLOYEE_USING_VIEWER";
        
        public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
        public const string STATE_PROCEDURE_PREPARATION = "PROCEDURE_PREPARATION";
        public const string STATE_PROCEDURE_OPERATION = "PROCEDURE_OPERATION";
        public const string STATE_PROCEDURE_START = "PROCEDURE_START";
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
        
        /// <summary>
        /// Entered once the scan sound starts; it holds for more than 10 s before the viewer step.
        /// </summary>
        public const string STATE_ANIMATION_FINISHED = "ANIMATION_FINISHED";

        /// <summary>
        /// Slots for SetParam/GetParam. FINISHED stays below 1 until the viewer has been used, then
        /// becomes 1. SKILL is written only for lab specialists. TIME holds the phase wait, in the
        /// units of deltaTime, as returned by GetActionTime.
        /// </summary>
        private const int PARAM_PROCEDURE_FINISHED = 0;
        private const int PARAM_EMPLOYEE_SKILL = 1;
        private const int PARAM_PROCEDURE_TIME = 2;

        /// <summary>
        /// Indices passed to GetEquipment. Only MEDICINE is checked for null before use; the others
        /// are used directly.
        /// </summary>
        private const int BED = 0;
        private const int BED_LEGS = 1;
        private const int VIEWER = 2;
        private const int MACHINE = 3;
        private const int MEDICINE = 4;

        /// <summary>
        /// Adds deltaTime before dispatching, so the wait checks include the current frame. Only
        /// one handler runs per call, so work for a state entered through SwitchState begins on the
        /// next update.
        /// </summary>
        public override void ScriptUpdate(float deltaTime) {
            m_stateData.m_timeInState += deltaTime;
            // Recovery from a null state: the employee is released from script control and IDLE is
            // forced. IDLE has no branch below, so nothing else runs this frame.
            if (m_stateData.m_state == null) { // If we are coming in with a null state in the saved game, something went wrong -> fishing script to IDLE then
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                patient.LogError("Radiology procedure has null m_state - fishing script now");
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                if (employee != null) {
                    SendMessage(employee, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                }
                SwitchState(STATE_IDLE);
            }
            if (m_stateData.m_state == STATE_SEND_CHARACTERS_TO_PLACE) {
                UpdateStateSendCharactersToPlace();
            } else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT) {
                UpdateStateEmployeeWaitingForPatient();
            } else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET) {
                UpdateStateEmployeeGoingToCabinet();
            } else if (m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET) {
                UpdateStateEmployeeUsingCabinet();
            } else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PATIENT) {
                UpdateStateEmployeeGoingToPatient();
            } else if (m_stateData.m_state == STATE_PATIENT_TAKE_CONTRAST) {
                UpdateStatePatientTakeContrast();
            } else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PC) {
                UpdateStateEmployeeGoingToPc();
            } else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_VIEWER) {
                UpdateStateEmployeeGoingToViewer();
            } else if (m_stateData.m_state == STATE_EMPLOYEE_USING_VIEWER) {
                UpdateStateEmployeeUsingViewer();
            } else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS) {
                UpdateStatePatientDress();
            } else if (m_stateData.m_state == STATE_PROCEDURE_PREPARATION) {
                UpdateStateProcedurePreparation();
            } else if (m_stateData.m_state == STATE_PROCEDURE_OPERATION) {
                UpdateStateProcedureOperation();
            } else if (m_stateData.m_state == STATE_PROCEDURE_START) {
                UpdateStateProcedureStart();
            } else if (m_stateData.m_state == STATE_ANIMATION_FINISHED) {
                UpdateStateAnimationFinished();
            } else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED) {
                UpdateStateProcedureFinished();
            } else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED) {
                UpdateStateProcedureDelayed();
            }
        }

        /// <summary>
        /// Entry point. It hands the employee to the script, applies discomfort, claims the
        /// employee's home room, computes the phase time and seats both characters. Hospitalized
        /// patients are not seated; the script waits for their stretcher instead.
        /// </summary>
        public override void Activate() {

            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
            // Without an employee nothing else can run, so the script parks in IDLE before any
            // message is sent.
            if (employee == null) {
                patient.LogError("Radiology procedure activate started without employee - fishing script now");
                SwitchState(STATE_IDLE);
                return;
            }
            // Puts the employee under script control. The null-state recovery in ScriptUpdate
            // sends the matching cancel message.
            SendMessage(employee, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            DiscomfortCheck();

            // Non-specialists keep the default skill of 1, and PARAM_EMPLOYEE_SKILL stays unset
            // for them.
            float employeeSkillLevel = 1f;

            // Registers this script as m_currentProcedureOwner of the employee's home room.
            // Without a home room, the scene's room is left unchanged.
            Room employeeRoom = employee.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
            if (employeeRoom != null) {
                m_stateData.m_procedureScene.m_room = employeeRoom;
                employeeRoom.m_roomPersistentData.m_currentProcedureOwner = this;
            }

            if (employee.GetComponent<BehaviorLabSpecialist>() != null) {
                employeeSkillLevel = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
                SetParam(PARAM_EMPLOYEE_SKILL, employeeSkillLevel);
            }

            // Phase length from a base of 20 and the skill. This one value is waited out in both
            // OPERATION passes and again in PROCEDURE_START.
            SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employee, 20, employeeSkillLevel));
            // A hospitalized patient gets no GoSit order. EMPLOYEE_WAITING_FOR_PATIENT polls the
            // stretcher and then joins the normal placement step.
            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized()) {
                SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
            } else {
                // The patient sits on BED, which is also the start point of the later slide-in.
                patientWalk.GoSit(GetEquipment(BED), MovementType.WALKING);
                TileObject employeeWorkChair = employee.GetComponent<EmployeeComponent>().GetWorkChair(); // Always go to his home workspace if he has one
                if (employeeWorkChair != null && !employee.GetComponent<WalkComponent>().IsSittingOn(employeeWorkChair)) {
                    employee.GetComponent<WalkComponent>().GoSit(employeeWorkChair, MovementType.WALKING);
                }
                SwitchState(STATE_SEND_CHARACTERS_TO_PLACE);
            }
        }

        /// <summary>
        /// Waits until neither character is walking. With a MEDICINE cabinet the employee fetches
        /// contrast first; without one, every contrast step is skipped and the employee returns to
        /// the work chair.
        /// </summary>
        private void UpdateStateSendCharactersToPlace() {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (employee != null) {
                WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
                if (!patientWalk.IsBusy() && !employeeWalk.IsBusy()) {
                    if (GetEquipment(MEDICINE) != null) { // Check for contrast medium cabinet ("machine")
                        // Reserves the cabinet before walking to it; on arrival,
                        // UseComponent.Activate runs on this reserved object.
                        employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(MEDICINE));
                        employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(MEDICINE).GetDefaultUsePosition(), GetEquipment(MEDICINE).GetFloorIndex(), MovementType.WALKING);
                        SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
                    } else {
                        TileObject employeeWorkChair = employee.GetComponent<EmployeeComponent>().GetWorkChair(); // Always go to his home workspace if he has one
                        if (employeeWorkChair != null && !employee.GetComponent<WalkComponent>().IsSittingOn(employeeWorkChair)) {
                            employee.GetComponent<WalkComponent>().GoSit(employeeWorkChair, MovementType.WALKING);
                        }
                        SwitchState(STATE_EMPLOYEE_GOING_TO_PC);
                    }
                }
            } else {
                // Reached when the employee is gone after Activate has passed its own check.
                patient.LogError("Radiology procedure started without employee - fishing script now");
                SwitchState(STATE_IDLE);
            }
        }

        /// <summary>
        /// Polls the patient's stretcher; once it reports idle, the placement step takes over and
        /// waits for walking to end.
        /// </summary>
        private void UpdateStateEmployeeWaitingForPatient() {
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle()) {
                SwitchState(STATE_SEND_CHARACTERS_TO_PLACE);
            }
        }

        /// <summary>
        /// Arrival is detected when the walk is no longer busy; a single use then runs on the
        /// reserved cabinet.
        /// </summary>
        private void UpdateStateEmployeeGoingToCabinet() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
            if (!employeeWalk.IsBusy()) {
                employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_EMPLOYEE_USING_CABINET);
            }
        }

        /// <summary>
        /// When the cabinet use ends, the employee walks to the patient's interaction position on
        /// the patient's floor.
        /// </summary>
        private void UpdateStateEmployeeUsingCabinet() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            UseComponent employeeUse = employee.GetComponent<UseComponent>();
            if (!employeeUse.IsBusy()) {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
                employeeWalk.SetDestination(patient.GetComponent<BehaviorPatient>().GetInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                SwitchState(STATE_EMPLOYEE_GOING_TO_PATIENT);
            }
        }

        /// <summary>
        /// On arrival the employee is turned to face the patient, and the in, idle and out
        /// examination clips are queued. The next state waits until all three have played.
        /// </summary>
        private void UpdateStateEmployeeGoingToPatient() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
            if (!employeeWalk.IsBusy()) {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                AnimModelComponent employeeAnim = employee.GetComponent<AnimModelComponent>();
                BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();
                employeeAnim.SetDirection(patientBehavior.GetFacingInteractionOrientation());
                employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_in", false, true);
                employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_idle", false, false);
                employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_out", false, false);
                SwitchState(STATE_PATIENT_TAKE_CONTRAST);
            }
        }

        /// <summary>
        /// Waits for the examination clips to finish (animation idle), then sends the employee back
        /// to the chair.
        /// </summary>
        private void UpdateStatePatientTakeContrast() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            TileObject employeeChair = employee.GetComponent<EmployeeComponent>().GetWorkChair();
            
            // Without a work chair the employee stays in place and the state still advances.
            if (employee.GetComponent<AnimModelComponent>().IsIdle()) {
                if (employeeChair != null) {
                    employee.GetComponent<WalkComponent>().GoSit(employeeChair, MovementType.WALKING);
                }
                SwitchState(STATE_EMPLOYEE_GOING_TO_PC);
            }
        }

        /// <summary>
        /// Shared by both passes. On the first pass (FINISHED below 1), perk modifiers are applied
        /// and the patient is told to dress; an aggressive patient adds a 5 s delay first. On the
        /// second pass the patient is still on the bed, so the state goes straight to PREPARATION
        /// for the timed slide-out.
        /// </summary>
        private void UpdateStateEmployeeGoingToPc() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
            if (!employeeWalk.IsBusy()) {
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1) { // Dress patient for further procedure
                    SilenceCharacter(employee);
                    Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

                    CheckPerkModifiers(patient, employee);

                    PerkComponent patientPerk = patient.GetComponent<PerkComponent>();
                    // The angry bubble has duration -1; SilenceCharacter in PROCEDURE_DELAYED
                    // clears it.
                    if (patientPerk.m_perkSet.HasPerk("PERK_AGGRESSIVE")) {
                        SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f);
                        SwitchState(STATE_PROCEDURE_DELAYED);
                    } else {
                        SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
                        SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                    }
                } else {
                    SwitchState(STATE_PROCEDURE_PREPARATION);
                }
            }
        }

        /// <summary>
        /// Acts after more than 3 s in the state. The first pass sets clothing from the procedure's
        /// DressLevel and starts preparation. The second pass waits for the slide-out to finish,
        /// interrupts any use on either character, applies DressLevelAfter and finishes.
        /// </summary>
        private void UpdateStatePatientDress() {
            if (m_stateData.m_timeInState > 3f) {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patient);
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f) {
                    patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevel));
                    SwitchState(STATE_PROCEDURE_PREPARATION);
                } else if (patient.GetComponent<SlideComponent>().IsIdle()) {
                    Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                    if (employee.GetComponent<UseComponent>().IsBusy()) {
                        employee.GetComponent<UseComponent>().Interrupt();
                    }
                    if (patient.GetComponent<UseComponent>().IsBusy()) {
                        patient.GetComponent<UseComponent>().Interrupt();
                    }
                    patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevelAfter));
                    SwitchState(STATE_PROCEDURE_FINISHED);
                }
            }
        }

        /// <summary>
        /// Runs for a single frame: it starts the typing clips and a looping typing sound, then
        /// hands over to OPERATION, which times the phase.
        /// </summary>
        private void UpdateStateProcedurePreparation() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            employee.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
            employee.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
            employee.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", SoundEventCategory.SFX, 1f, 0f, true);

            SwitchState(STATE_PROCEDURE_OPERATION);
        }

        /// <summary>
        /// After PARAM_PROCEDURE_TIME the typing clip ends. The first pass slides the patient from
        /// BED toward BED_LEGS; a machine tagged "mri_scan" passes 1.8 and 4, any other machine
        /// STABILIZATION_DISTANCE and 2. The second pass resumes the typing idle and slides the
        /// patient out, passing 4 for MRI and 2 otherwise.
        /// </summary>
        private void UpdateStateProcedureOperation() {
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME)) {
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                employee.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                TileObject bedLegs = GetEquipment(BED_LEGS);
                TileObject bed = GetEquipment(BED);
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f) {
                    if (GetEquipment(MACHINE).HasTag("mri_scan")) {
                        patient.GetComponent<SlideComponent>().SlideIn(bed, bedLegs, 1.8f, 4f);
                    } else {
                        patient.GetComponent<SlideComponent>().SlideIn(bed, bedLegs, STABILIZATION_DISTANCE, 2f);
                    }

                    SwitchState(STATE_PROCEDURE_START);
                } else {
                    employee.GetComponent<AnimModelComponent>().PlayAnimation("sit_type_idle", true);
                    if (GetEquipment(MACHINE).HasTag("mri_scan")) {
                        patient.GetComponent<SlideComponent>().SlideOut(4f);
                    } else {
                        patient.GetComponent<SlideComponent>().SlideOut(2f);
                    }
                    SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                }
            }
        }

        /// <summary>
        /// Waits the phase time again after the slide-in. It then silences the patient, frees the
        /// employee's use and starts the MRI or CT sound, chosen by the same tag check.
        /// </summary>
        private void UpdateStateProcedureStart() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME)) {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patient);
                if (employee.GetComponent<UseComponent>().IsBusy()) {
                    employee.GetComponent<UseComponent>().Interrupt();
                }

                // An employee with the people-person perk reveals all of the patient's hidden
                // perks, after revealing their own perk if it is still hidden. The patient's
                // bookmark state is passed along.
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0) {
                    if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON")) {
                        employee.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                    }
                    patient.GetComponent<PerkComponent>().RevealAllPerks(patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }
                if (GetEquipment(MACHINE).HasTag("mri_scan")) {
                    patient.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_MRI", SoundEventCategory.SFX, 1f, 0.0f, false, true);
                } else {
                    patient.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_CT", SoundEventCategory.SFX, 1f, 0.0f, false, true);
                }
                SwitchState(STATE_ANIMATION_FINISHED);
            }
        }

        /// <summary>
        /// Needs both a finished employee use and more than 10 s in the state, so the scan sound
        /// plays at least that long before Stop.
        /// </summary>
        private void UpdateStateAnimationFinished() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (!employee.GetComponent<UseComponent>().IsBusy() && m_stateData.m_timeInState > 10f) {
                TileObject viewer = GetEquipment(VIEWER);
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                patient.GetComponent<SoundSourceComponent>().Stop();
                
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f) {
                    WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
                    // While the result is read, every radiology_viewer in the patient's room is
                    // forced to frame 1. UpdateStateProcedureFinished sets them back to frame 0.
                    List<TileObject> viewers = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>()),
                        new string[] {
                            "radiology_viewer"
                        }, AccessRights.PATIENT_PROCEDURE);
                    foreach (TileObject listViewer in viewers) {
                        listViewer.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    }
                    // Reserves the VIEWER before walking to it; UpdateStateEmployeeGoingToViewer
                    // activates it on arrival.
                    employee.GetComponent<UseComponent>().ReserveObject(viewer);
                    employeeWalk.SetDestination(viewer.GetDefaultUsePosition(), viewer.GetFloorIndex(), MovementType.WALKING);
                    SwitchState(STATE_EMPLOYEE_GOING_TO_VIEWER);
                } else {
                    { SwitchState(STATE_PROCEDURE_PATIENT_DRESS); }
                }
            }
        }

        /// <summary>
        /// This handler re-checks for a missing employee; if there is none, it logs the error and
        /// parks in IDLE.
        /// </summary>
        public void UpdateStateEmployeeGoingToViewer() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (employee == null) {
                LogError("No radiology employee in running script, finishing!");
                SwitchState(STATE_IDLE);
                return;
            }
            WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
            if (!employeeWalk.IsBusy()) {
                employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_EMPLOYEE_USING_VIEWER);
            }
        }

        /// <summary>
        /// When the viewer use ends, FINISHED is set to 1, which moves the PC, dress and operation
        /// states to their second-pass branches. The employee goes to the work chair, or to the
        /// work desk's use position if there is no chair. With neither, the script only logs and
        /// still advances.
        /// </summary>
        public void UpdateStateEmployeeUsingViewer() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (!employee.GetComponent<UseComponent>().IsBusy()) {
                SetParam(PARAM_PROCEDURE_FINISHED, 1f);
                TileObject employeeChair = employee.GetComponent<EmployeeComponent>().GetWorkChair();
                if (employeeChair != null) {
                    employee.GetComponent<WalkComponent>().GoSit(employeeChair, MovementType.WALKING);
                } else {
                    TileObject employeeSpace = employee.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                    if (employeeSpace == null) {
                        employee.LogError("Radiology employee with no workspace is running script!");
                    } else {
                        employee.GetComponent<WalkComponent>().SetDestination(employeeSpace.GetDefaultUsePosition(), employeeSpace.GetFloorIndex(), MovementType.WALKING);
                    }
                }
                SwitchState(STATE_EMPLOYEE_GOING_TO_PC);
            }
        }

        /// <summary>
        /// Adds the tweakable radiology skill points to the procedure's required qualification and
        /// sends the patient a boredom reduction of 10. It then resets the viewers to frame 0,
        /// tells the employee the procedure is over and ends in IDLE.
        /// </summary>
        private void UpdateStateProcedureFinished() {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(
                new[] {
                    m_stateData.GetProcedure().RequiredStatLabQualificationRef
                }, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_RADIOLOGY_SKILL_POINTS").Value);

            patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));

            List<TileObject> viewers = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>()),
                new string[] {
                    "radiology_viewer"
                }, AccessRights.PATIENT_PROCEDURE);
            foreach (TileObject listViewer in viewers) {
                listViewer.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
            }
            SendMessage(employee, new Message(Messages.TECHNOLOGIST_FINISHED_PROCEDURE));
            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Pause for an aggressive patient: after more than 5 s it clears the angry bubble and
        /// gives the same dress order as the normal path.
        /// </summary>
        private void UpdateStateProcedureDelayed() {
            if (m_stateData.m_timeInState > 5) {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                SilenceCharacter(patient);
                SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
                SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
            }
        }

        /// <summary>
        /// An employee with the comforting perk spares the patient the discomfort modifier. The
        /// perk is revealed if hidden, bookmarked only when the employee is a bookmarked lab
        /// specialist. Otherwise the modifier for the patient's active examination is added.
        /// </summary>
        private void DiscomfortCheck() {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
            if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING")) {
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING")) {
                    employee.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", employee.GetComponent<BehaviorLabSpecialist>() != null && employee.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked);
                }

            } else {
                patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);
            }
        }

        /// <summary>
        /// IDLE is both the normal end state and the state every failure path parks in.
        /// </summary>
        public override bool IsIdle() {
            return (m_stateData.m_state == STATE_IDLE);
        }

    }
}
