/*
 * Drives one X-ray examination as a per-tick state machine: Activate sends the patient to the
 * board, bed or stretcher, and ScriptUpdate then runs the handler for the current state string.
 * The exam runs in two passes that share one path through the control panel, dressing, machine
 * preparation and exposure states, told apart only by PARAM_PROCEDURE_FINISHED. On the first pass
 * the employee types at the desk and reads the image at the viewer, then sets that param to 1 and
 * goes back to the control panel. On the second pass the same states undress the patient, play the
 * machine's exit animation and end by awarding skill points and messaging the employee.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// State lives in m_stateData: m_state holds the current state string and m_timeInState gathers
    /// the seconds that the timed states compare against, so handlers move on by calling
    /// SwitchState rather than returning a value.
    /// </summary>
    public class ProcedureScriptExaminationXray : ProcedureScript
    {
        /// <summary>
        /// ScriptUpdate dispatches by comparing these strings, so every value must stay distinct
        /// from every other; the value, not the constant's name, is what gets matched.
        /// </summary>
        public const string STATE_SEND_CHARACTERS_TO_PLACE = "TEMP_SEND_CHARACTERS_TO_PLACE";
        public const string STATE_WAIT_FOR_CHARACTERS = "WAIT_FOR_CHARACTERS";
        public const string STATE_IDLE = "IDLE";
        public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
        public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
        public const string STATE_EMPLOYEE_GOING_TO_PATIENT = "EMPLOYEE_GOING_TO_PATIENT";
        public const string STATE_PATIENT_TAKE_CONTRAST = "PATIENT_TAKE_CONTRAST";
        public const string STATE_EMPLOYEE_RESERVE_XRAY_CONTROL = "EMPLOYEE_RESERVE_XRAY_CONTROL";
        /// <summary>
        /// The value here reads GOING_TO_XRAY, unlike the constant's name; this state is where the
        /// employee walks to the control panel.
        /// </summary>
        public const string STATE_EMPLOYEE_OPERATING_XRAY = "EMPLOYEE_GOING_TO_XRAY";
        public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_HOSPITALIZED_PATIENT";
        public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
        public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";
        public const string STATE_XRAY_PROCEDURE_PREPARATION = "PROCEDURE_XRAY_PROCEDURE_PREPARATION";
        public const string STATE_XRAY_PROCEDURE_START = "PROCEDURE_XRAY_PROCEDURE_START";
        public const string STATE_EMPLOYEE_FINISH_CONTROL = "EMPLOYEE_FINISH_CONTROL";
        public const string STATE_EMPLOYEE_GOING_TO_DESK = "EMPLOYEE_GOING_TO_DESK";
        public const string STATE_XRAY_PROCEDURE_IDLE = "EMPLOYEE_XRAY_PROCEDURE_IDLE";
        public const string STATE_EMPLOYEE_RESERVE_XRAY_VIEWER = "EMPLOYEE_RESERVE_XRAY_VIEWER";
        public const string STATE_EMPLOYEE_OPERATING_XRAY_VIEWER = "EMPLOYEE_GOING_TO_XRAY_VIEWER";
        public const string STATE_EMPLOYEE_USING_XRAY_VIEWER = "EMPLOYEE_USING_TO_XRAY_VIEWER";
        /// <summary>
        /// A wait for the employee's current animation to go idle before the final bookkeeping; it
        /// is reached only on the second pass.
        /// </summary>
        public const string STATE_ANIMATION_FINISHED = "ANIMATION_FINISHED";
        /// <summary>
        /// Does the payout for one tick and then drops to STATE_IDLE, so the rewards are given
        /// once.
        /// </summary>
        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

        /// <summary>
        /// Indices for GetParam/SetParam. PARAM_PROCEDURE_FINISHED holds 0 on the first pass and 1
        /// after the viewer step, and each branching state tests it with &lt; 1.0f.
        /// </summary>
        const int PARAM_PROCEDURE_FINISHED  = 0;
        const int PARAM_EMPLOYEE_SKILL      = 1;
        const int PARAM_PROCEDURE_TIME      = 2;

        /// <summary>
        /// Slots into the procedure scene's equipment, read through GetEquipment or
        /// m_equipment[...].GetEntity(). MEDICINE is the only slot the code checks for null before
        /// use; a missing X_RAY_MACHINE is checked and logged only in the preparation state.
        /// </summary>
        const int BED                = 0;
        const int CONTROL_PANEL      = 1;
        const int BOARD              = 2;
        const int VIEWER             = 3;
        const int X_RAY_MACHINE      = 4;
        const int MEDICINE           = 5;

        /// <summary>
        /// Called each frame: it adds deltaTime to the time in the current state, then runs at most
        /// one handler. STATE_IDLE and STATE_WAIT_FOR_CHARACTERS have no branch, so in those states
        /// only the timer advances.
        /// </summary>
        public override void ScriptUpdate(float deltaTime) {
            m_stateData.m_timeInState += deltaTime;

            // A missing employee switches to STATE_IDLE before the dispatch below, so no handler
            // tries to read the employee's components on this tick.
            if (m_stateData.m_procedureScene.EmployeeCharacter == null) {
                SwitchState(STATE_IDLE);
                Debug.LogError("Deleted employee in ProcedureScriptExaminationXray, stopped");
            }
            
            if (m_stateData.m_state == STATE_SEND_CHARACTERS_TO_PLACE) {
                UpdateStateSendCharactersToPlace();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET) {
                UpdateStateEmployeeGoingToCabinet();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET) {
                UpdateStateEmployeeUsingCabinet();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PATIENT) {
                UpdateStateEmployeeGoingToPatient();
            }
            else if (m_stateData.m_state == STATE_PATIENT_TAKE_CONTRAST) {
                UpdateStatePatientTakeContrast();
            } 
            else if (m_stateData.m_state == STATE_EMPLOYEE_RESERVE_XRAY_CONTROL) {
                UpdateStateReserveXrayControl();
            }   
            else if (m_stateData.m_state == STATE_EMPLOYEE_OPERATING_XRAY) {
                UpdateStateEmployeeOperatingXray();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT) {
                UpdateStateEmployeeWaitingForPatient();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT) {
                UpdateStateEmployeeWaitingForHospitalizedPatient();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS) {
                UpdateStatePatientDress();
            }
            else if (m_stateData.m_state == STATE_XRAY_PROCEDURE_PREPARATION) {
                UpdateStateXrayProcedurePreparation();
            }
            else if (m_stateData.m_state == STATE_XRAY_PROCEDURE_START) {
                UpdateStateXrayProcedureStart();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_FINISH_CONTROL) {
                UpdateStateEmployeeFinishControl();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_DESK) {
                UpdateStateGoingToDesk();
            }
            else if (m_stateData.m_state == STATE_XRAY_PROCEDURE_IDLE) {
                UpdateStateXrayProcedureIdle();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_RESERVE_XRAY_VIEWER) {
                UpdateStateEmployeReserveXrayViewer();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_OPERATING_XRAY_VIEWER) {
                UpdateStateEmployeeOperatingXrayViewer();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_USING_XRAY_VIEWER) {
                UpdateStateEmployeeUsingXrayViewer();
            }
            else if (m_stateData.m_state == STATE_ANIMATION_FINISHED) {
                UpdateStateAnimationFinished();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED) {
                UpdateStateProcedureFinished();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED) {
                // The delayed state has no handler of its own: on each tick it turns the employee
                // toward the control panel and then checks the 5-second delay timer.
                SetExaminationOrientation();
            }
        }

        /// <summary>
        /// Sets up the exam and picks the first waiting state. Skill defaults to 1.0 and is only
        /// read from EmployeeComponent, and stored in PARAM_EMPLOYEE_SKILL, when the employee has a
        /// BehaviorLabSpecialist component. That skill then scales the procedure time.
        /// </summary>
        public override void Activate() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

            SendMessage(employeeEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            // Runs before any movement, so a comforting employee's perk is revealed, or the
            // patient gets the discomfort modifier, as soon as the exam starts.
            DiscomfortCheck();

            float skill = 1.0f;
            if (employeeEntity.GetComponent<BehaviorLabSpecialist>() != null) {
                skill = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
                SetParam(PARAM_EMPLOYEE_SKILL, skill);
            }

            // Occupy current room
            Room currentRoom = employeeEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
            // Marks the employee's home room as owned by this script and uses it as the scene
            // room; with no home room both stay as they were.
            if (currentRoom != null) {
                m_stateData.m_procedureScene.m_room = currentRoom;
                currentRoom.m_roomPersistentData.m_currentProcedureOwner = this;
            }

            // Stored once here and reused as the wait in both STATE_XRAY_PROCEDURE_START and
            // STATE_EMPLOYEE_USING_XRAY_VIEWER, so each pass spends this time at the machine and
            // the first pass spends it again at the viewer.
            SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employeeEntity, 20, skill));

            // A hospitalized patient is not told to walk anywhere; the stretcher brings them, and
            // the script waits for StretcherComponent to go idle.
            bool isHospitalized = patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized();
            if (!isHospitalized) {
                WalkComponent patientWalkComponent = patientEntity.GetComponent<WalkComponent>();
                // Standing procedures reserve the board so the patient can use it; all other
                // animation states only seat the patient on the bed, without a reservation here.
                if (m_stateData.GetProcedure().ProcedureAnimationState == ProcedureAnimationState.STANDING) {
                    patientWalkComponent.SetDestination(GetEquipment(BOARD).GetDefaultUsePosition(), GetEquipment(BOARD).GetFloorIndex());
                    patientEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(BOARD));
                }
                else {
                    patientWalkComponent.GoSit(GetEquipment(BED));
                }
                SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
            }
            else {
                SwitchState(STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT);
            }
        }

        /// <summary>
        /// Sends both characters to their places in a single tick: the employee reserves the
        /// control panel, and a patient who is not hospitalized goes to the board or the bed, as
        /// Activate does.
        /// </summary>
        void UpdateStateSendCharactersToPlace() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();

            SendMessage(employeeEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalkComponent = patientEntity.GetComponent<WalkComponent>();

            employeeWalkComponent.SetDestination(GetEquipment(CONTROL_PANEL).GetDefaultUsePosition(), GetEquipment(CONTROL_PANEL).GetFloorIndex());
            employeeEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));

            if (!patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized()) {
                if (m_stateData.GetProcedure().ProcedureAnimationState == ProcedureAnimationState.STANDING) {
                    patientWalkComponent.SetDestination(GetEquipment(BOARD).GetDefaultUsePosition(), GetEquipment(BOARD).GetFloorIndex());
                    patientEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(BOARD));
                }
                else {
                    patientWalkComponent.GoSit(GetEquipment(BED));
                }
            }

            // Shows the examination's icon over the employee for 4 seconds while the characters
            // walk.
            SpeakCharacter(employeeEntity, null, m_stateData.m_examination.Entry.IconIndex, 4.0f);

            SwitchState(STATE_WAIT_FOR_CHARACTERS);
        }

        /// <summary>
        /// Polls the patient's walk; until it ends the state stays put and the employee does
        /// nothing.
        /// </summary>
        void UpdateStateEmployeeWaitingForPatient() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();

            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalkComponent = patientEntity.GetComponent<WalkComponent>();

            if (!patientWalkComponent.IsBusy()) {
                // A standing patient is turned to face away from the board's use side and loops
                // stand_idle, so they stay posed while the employee works.
                if (m_stateData.GetProcedure().ProcedureAnimationState == ProcedureAnimationState.STANDING) {
                    patientEntity.GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.m_equipment[BOARD].GetEntity().GetOppositeUseOrientation());
                    patientEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }
                
                ChooseEmployeeStep();
            } 
        }

        /// <summary>
        /// The hospitalized path waits for the stretcher to stop instead of a walk, then joins the
        /// same choice of next step.
        /// </summary>
        void UpdateStateEmployeeWaitingForHospitalizedPatient() {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            StretcherComponent patientStretcherComponent = patientEntity.GetComponent<StretcherComponent>();
            if (patientStretcherComponent.IsIdle()) {
                ChooseEmployeeStep();
            }
        }

        /// <summary>
        /// With a medicine cabinet in the scene the employee first goes for contrast (cabinet,
        /// patient, then control panel). Without one they head straight for the control panel; the
        /// next tick repeats that destination and reservation in
        /// STATE_EMPLOYEE_RESERVE_XRAY_CONTROL before moving on.
        /// </summary>
        void ChooseEmployeeStep() {
            if (GetEquipment(MEDICINE) != null) {
                Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
                WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();
                employeeEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(MEDICINE));
                employeeWalkComponent.SetDestination(GetEquipment(MEDICINE).GetDefaultUsePosition(), GetEquipment(MEDICINE).GetFloorIndex());
                SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
            } else {
                Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
                WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();
                employeeEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));
                employeeWalkComponent.SetDestination(GetEquipment(CONTROL_PANEL).GetDefaultUsePosition(), GetEquipment(CONTROL_PANEL).GetFloorIndex());
                SwitchState(STATE_EMPLOYEE_RESERVE_XRAY_CONTROL);
            }
        }

        /// <summary>
        /// Waits for arrival at the reserved cabinet, then uses it once; SINGLE_USE lets the use
        /// finish by itself, which the next state watches through IsBusy.
        /// </summary>
        void UpdateStateEmployeeGoingToCabinet() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent emoloyeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();

            if (!emoloyeeWalkComponent.IsBusy()) {
                employeeEntity.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                
                SwitchState(STATE_EMPLOYEE_USING_CABINET);
            }
        }

        /// <summary>
        /// After the cabinet use ends, the employee walks to the spot facing the patient, on the
        /// patient's floor, to hand over the contrast.
        /// </summary>
        void UpdateStateEmployeeUsingCabinet() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            UseComponent employeeUseComponent = employeeEntity.GetComponent<UseComponent>();

            if (!employeeUseComponent.IsBusy()) {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();
                employeeWalkComponent.SetDestination(
                    patientEntity.GetComponent<BehaviorPatient>().GetFacingInteractionPosition(), 
                    patientEntity.GetComponent<WalkComponent>().GetFloorIndex()
                );
                
                SwitchState(STATE_EMPLOYEE_GOING_TO_PATIENT);
            }
        }

        /// <summary>
        /// On arrival the employee faces the patient and plays stand_idle once (non-looping), so
        /// the next state can wait for it to end.
        /// </summary>
        void UpdateStateEmployeeGoingToPatient() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();

            if (!employeeWalkComponent.IsBusy()) {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                AnimModelComponent employeeAnimComponent = employeeEntity.GetComponent<AnimModelComponent>();
                BehaviorPatient patientBehaviorComponents = patientEntity.GetComponent<BehaviorPatient>();

                employeeAnimComponent.SetDirection(patientBehaviorComponents.GetFacingInteractionOrientation());
                // Looping is off on purpose: STATE_PATIENT_TAKE_CONTRAST moves on only when this
                // animation reports idle.
                employeeEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", false);
                
                SwitchState(STATE_PATIENT_TAKE_CONTRAST);
            }
        }

        /// <summary>
        /// Goes on to the control panel once the one-shot hand-over animation has ended.
        /// </summary>
        void UpdateStatePatientTakeContrast() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            if (employeeEntity.GetComponent<AnimModelComponent>().IsIdle()) {
                SwitchState(STATE_EMPLOYEE_RESERVE_XRAY_CONTROL);
            }
        }

        /// <summary>
        /// Reached on both passes once the employee stands at the control panel. The patient's
        /// aggression is checked on each pass, so an aggressive patient delays the exam both times.
        /// </summary>
        void UpdateStateEmployeeOperatingXray() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();

            if (!employeeWalkComponent.IsBusy()) {
                SilenceCharacter(employeeEntity);

                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                PerkComponent perkComponent = patientEntity.GetComponent<PerkComponent>();

                // An aggressive patient shows the angry bubble with no time limit (-1); it stays
                // until ProcedureDelayed silences the patient 5 seconds later.
                if (perkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE")) {
                    SpeakCharacter(patientEntity, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1.0f);
                    SwitchState(STATE_PROCEDURE_DELAYED);
                } else {
                    SpeakCharacter(employeeEntity, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);

                    // The employee is turned toward the panel's use side and loops stand_idle
                    // during the 3-second dress wait that follows.
                    SwitchState(STATE_PROCEDURE_PATIENT_DRESS);

                    AnimModelComponent employeeAnimComponent = employeeEntity.GetComponent<AnimModelComponent>();
                    employeeAnimComponent.SetDirection(m_stateData.m_procedureScene.m_equipment[CONTROL_PANEL].GetEntity().GetUseOrientation());
                    employeeEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }
            }
        }

        /// <summary>
        /// After 3 seconds in this state the patient's clothing is changed. Pass one uses the
        /// procedure's DressLevel; pass two interrupts the patient's equipment use and applies
        /// DressLevelAfter. Both go through the patient's treated-symptom mapping.
        /// </summary>
        void UpdateStatePatientDress() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;

            if (m_stateData.m_timeInState > 3.0f) {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patientEntity);

                // Example: first pass, PARAM_PROCEDURE_FINISHED is 0, 0 < 1.0 holds and the
                // patient undresses for imaging; after the viewer step it is 1 and the else branch
                // dresses them back.
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f) {
                    patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(
                        patientEntity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(
                                m_stateData.GetProcedure().DressLevel));
                } else {
                    patientEntity.GetComponent<UseComponent>().Interrupt();
                    patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(
                        patientEntity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(
                                m_stateData.GetProcedure().DressLevelAfter));
                }
                
                // The employee starts using the reserved control panel until interrupted;
                // STATE_XRAY_PROCEDURE_START ends that use after the procedure time.
                employeeEntity.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);

                SwitchState(STATE_XRAY_PROCEDURE_PREPARATION);
            }
        }

        

        /// <summary>
        /// Plays the machine's entry or exit animation after a 2-second pause. The animation set is
        /// the lying one for a hospitalized patient and the sitting one otherwise, even for a
        /// standing procedure.
        /// </summary>
        void UpdateStateXrayProcedurePreparation()
        {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;

            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            TileObject xray = m_stateData.m_procedureScene.m_equipment[X_RAY_MACHINE].GetEntity();

            // If the machine entity is gone, this logs and skips to the timed exposure state, so
            // the exam can still finish without animating the machine.
            if (xray == null) {
                Debug.LogError("Deleted xray in UpdateStateXrayProcedurePreparation, skipped");
                SwitchState(STATE_XRAY_PROCEDURE_START);
                return;
            }

            if (m_stateData.m_timeInState > 2.0f) {
                // First pass: perk modifiers are applied, the machine moves in, and the clothing
                // from the dress step is set again.
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f) {
                    CheckPerkModifiers(patientEntity, employeeEntity);

                    bool isHospitalized = patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized();
                    if(isHospitalized == true)
                    {
                        xray.GetComponent<AnimModelComponent>().PlayAnimation(m_stateData.GetProcedure().AnimationSetupLying.AnimationNameIn);
                    }
                    else 
                    {
                        xray.GetComponent<AnimModelComponent>().PlayAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIn);
                    }
                    
                    patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(
                        patientEntity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevel));
                } else {
                    if(patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        xray.GetComponent<AnimModelComponent>().PlayAnimation(m_stateData.GetProcedure().AnimationSetupLying.AnimationNameOut);
                    }
                    else 
                    {
                        xray.GetComponent<AnimModelComponent>().PlayAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameOut);
                    }
                    // The examination statistic counts once per exam, on the second pass, and only
                    // for a patient under player control.
                    if(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_controlMode == PatientControlMode.PlayerControl) {
                        PlayerStatistics.Instance.IncrementStatistic("STAT_EXM_XRAY");
                    }

                    // Ends the patient's equipment use and fully dresses them, whatever
                    // DressLevelAfter set during the dress step just before.
                    patientEntity.GetComponent<UseComponent>().Interrupt();
                    patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(
                        patientEntity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL));
                }
                SwitchState(STATE_XRAY_PROCEDURE_START);
            }
        }

        /// <summary>
        /// Waits the procedure time, then ends the employee's use of the control panel, and on both
        /// passes may reveal perks before going to finish control.
        /// </summary>
        void UpdateStateXrayProcedureStart() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;

            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME)) {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patientEntity);

                employeeEntity.GetComponent<UseComponent>().Interrupt();

                PerkComponent employeePerkComponent = employeeEntity.GetComponent<PerkComponent>();
                PerkComponent patientPerkComponent = patientEntity.GetComponent<PerkComponent>();

                // An employee with the people-person perk reveals all of the patient's hidden
                // perks, but only when at least one is hidden. The employee's own perk is revealed
                // first if it is still hidden, and the patient's bookmark state goes with the
                // reveal.
                if (employeePerkComponent.m_perkSet.HasPerk("PERK_PEOPLE_PERSON")
                        && patientPerkComponent.m_perkSet.GetHiddenPerkCount() > 0) {
                    if(employeePerkComponent.m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON")) {
                        employeePerkComponent.RevealPerk("PERK_PEOPLE_PERSON", true);
                    }
                    patientPerkComponent.RevealAllPerks(patientEntity.GetComponent<BehaviorPatient>().IsBookmarked());
                }

                SwitchState(STATE_EMPLOYEE_FINISH_CONTROL);
            }
        }

        /// <summary>
        /// Waits for the control-panel use to end. Pass one sends the employee to sit on their work
        /// chair, or if there is none to walk to their work desk; pass two goes on to finishing.
        /// </summary>
        void UpdateStateEmployeeFinishControl() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            UseComponent employeeUseComponent = employeeEntity.GetComponent<UseComponent>();

            if (!employeeUseComponent.IsBusy()) {
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f) {
                        // go sit by desk if still in lab, go to desk if not in lab
                        TileObject chair = employeeEntity.GetComponent<EmployeeComponent>().GetWorkChair();
                        // With no chair and no desk no walk is started, so
                        // STATE_EMPLOYEE_GOING_TO_DESK goes on at once wherever the employee
                        // stands.
                        if (chair != null) {
                            employeeEntity.GetComponent<WalkComponent>().GoSit(chair);
                        } else {
                            TileObject desk = employeeEntity.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                            if (desk != null) {
                                employeeEntity.GetComponent<WalkComponent>().SetDestination(desk.GetDefaultUsePosition(), desk.GetFloorIndex());
                            }
                        }
                        SwitchState(STATE_EMPLOYEE_GOING_TO_DESK);
                } else {
                    SwitchState(STATE_ANIMATION_FINISHED);
                }
            }
        }

        /// <summary>
        /// On arrival the employee shows the stop bubble with no time limit, queues the typing
        /// animations and starts the typing sound effect; the next state clears the bubble after 4
        /// seconds.
        /// </summary>
        void UpdateStateGoingToDesk()
        {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();

            if (!employeeWalkComponent.IsBusy()) {
                // Animate workdesk use
                SpeakCharacter(employeeEntity, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_STOP", -1.0f);
                // Queued in order: sit_type_in plays once, then sit_type_idle loops until
                // sit_type_out is queued in STATE_XRAY_PROCEDURE_IDLE.
                employeeEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
                employeeEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
                employeeEntity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", SoundEventCategory.SFX, 1.0f, 0.0f, true);

                SwitchState(STATE_XRAY_PROCEDURE_IDLE);
            }
        }

        /// <summary>
        /// After more than 4 seconds of typing, the bubble is swapped for a thumbs-up statement and
        /// the stand-up animation is queued; the viewer is reserved only once that animation has
        /// settled.
        /// </summary>
        public void UpdateStateXrayProcedureIdle()
        {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            if(m_stateData.m_timeInState > 4.0f)
            {
                SilenceCharacter(employeeEntity);
                SpeakCharacter(employeeEntity, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP");
                employeeEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
                
                SwitchState(STATE_EMPLOYEE_RESERVE_XRAY_VIEWER);
            }
        }

        /// <summary>
        /// Waits for the queued sit_type_out to finish before walking, so the employee does not
        /// slide away while still seated.
        /// </summary>
        void UpdateStateEmployeReserveXrayViewer() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;

            if (employeeEntity.GetComponent<AnimModelComponent>().IsIdle()) {
                WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();
                employeeWalkComponent.SetDestination(GetEquipment(VIEWER).GetDefaultUsePosition(), GetEquipment(VIEWER).GetFloorIndex());
                employeeEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(VIEWER));

                SwitchState(STATE_EMPLOYEE_OPERATING_XRAY_VIEWER);
            }
        }

        /// <summary>
        /// On reaching the viewer, every object tagged xray_viewer in the room where the patient
        /// stands is forced to the procedure's image frame, not only the reserved viewer. Then the
        /// employee uses the viewer until interrupted.
        /// </summary>
        void UpdateStateEmployeeOperatingXrayViewer() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();

            if (!employeeWalkComponent.IsBusy()) {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                // The room is looked up from the patient's position, so viewers in another room
                // than the patient's are not changed.
                List<TileObject> viewers = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(patientEntity.GetComponent<WalkComponent>()), new string[] { "xray_viewer" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach(TileObject viewer in viewers) {
                    viewer.GetComponent<AnimatedObjectComponent>().ForceFrame(m_stateData.GetProcedure().AnimationFrame);
                }

                SilenceCharacter(employeeEntity);

                employeeEntity.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                SwitchState(STATE_EMPLOYEE_USING_XRAY_VIEWER);
            }
        }

        /// <summary>
        /// After the procedure time at the viewer, the same room search resets each viewer to frame
        /// 0, which ends the displayed image.
        /// </summary>
        void UpdateStateEmployeeUsingXrayViewer() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME)) {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                List<TileObject> viewers = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(patientEntity.GetComponent<WalkComponent>()), new string[] { "xray_viewer" }, AccessRights.PATIENT_PROCEDURE, false);
                foreach (TileObject viewer in viewers) {
                    viewer.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                }

                employeeEntity.GetComponent<UseComponent>().Interrupt();
                // The switch that starts the second pass: from here every state that tests
                // PARAM_PROCEDURE_FINISHED takes its after-imaging branch, starting with the
                // return to the control panel.
                SetParam(PARAM_PROCEDURE_FINISHED, 1.0f);
                SwitchState(STATE_EMPLOYEE_RESERVE_XRAY_CONTROL);
            }
        }

        /// <summary>
        /// Takes a single tick: it sets the walk and reservation and moves on at once, and
        /// STATE_EMPLOYEE_OPERATING_XRAY waits for the walk to end.
        /// </summary>
        void UpdateStateReserveXrayControl() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;

            WalkComponent employeeWalkComponent = employeeEntity.GetComponent<WalkComponent>();
            employeeWalkComponent.SetDestination(GetEquipment(CONTROL_PANEL).GetDefaultUsePosition(), GetEquipment(CONTROL_PANEL).GetFloorIndex());
            employeeEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));

            SwitchState(STATE_EMPLOYEE_OPERATING_XRAY);
        }

        /// <summary>
        /// Holds the payout until the employee's animation is idle.
        /// </summary>
        void UpdateStateAnimationFinished()
        {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;

            if(employeeEntity.GetComponent<AnimModelComponent>().IsIdle())
            {
                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }
        /// <summary>
        /// Awards the required lab qualification the skill points from the
        /// TWEAKABLE_EXAMINATION_RADIOLOGY_SKILL_POINTS tweakable and reduces the patient's boredom
        /// by 10. It then tells the employee the procedure is done and goes idle, so this runs for
        /// one tick only.
        /// </summary>
        void UpdateStateProcedureFinished() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

            employeeEntity.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[] { m_stateData.GetProcedure().RequiredStatLabQualificationRef }, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_RADIOLOGY_SKILL_POINTS").Value);

            patientEntity.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10.0f));
            SendMessage(employeeEntity, new Message(Messages.TECHNOLOGIST_FINISHED_PROCEDURE));
            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Reapplied on every tick of the delayed state: turns the employee to the control panel
        /// and loops stand_idle, then checks the delay timer.
        /// </summary>
        void SetExaminationOrientation()
        {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

            AnimModelComponent employeeAnimComponent = employeeEntity.GetComponent<AnimModelComponent>();
            employeeAnimComponent.SetDirection(m_stateData.m_procedureScene.m_equipment[CONTROL_PANEL].GetEntity().GetUseOrientation());
            employeeAnimComponent.PlayAnimation("stand_idle", true);

            ProcedureDelayed();
        }

        /// <summary>
        /// After more than 5 seconds the aggressive patient's bubble is cleared and the dress order
        /// is given, resuming the exam as the non-aggressive path does.
        /// </summary>
        void ProcedureDelayed() {
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            if (m_stateData.m_timeInState > 5.0f) {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patientEntity);
                SpeakCharacter(employeeEntity, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);
                SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
            }
        }
        /// <summary>
        /// Run once from Activate.
        /// </summary>
        void DiscomfortCheck() {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity employeeEntity = m_stateData.m_procedureScene.EmployeeCharacter;
            
            // An employee with the comforting perk spares the patient any discomfort and has the
            // perk revealed if it is hidden; any other employee adds a discomfort modifier to the
            // patient for their active examination.
            if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
            {
                if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
                {
                    // This reads m_bookmarked from BehaviorLabSpecialist when the employee has
                    // that component, and treats the employee as not bookmarked otherwise.
                    employeeEntity.GetComponent<PerkComponent>().RevealPerk(
                        "PERK_COMFORTING", 
                        employeeEntity.GetComponent<BehaviorLabSpecialist>() != null
                            && employeeEntity.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked);
                }
            } 
            else
            patientEntity.GetComponent<MoodComponent>().AddDiscomfortModifier(patientEntity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry as GameDBExamination);
        }

        /// <summary>
        /// Only STATE_IDLE counts as idle; a delay, a wait or a stalled state still reports busy.
        /// </summary>
        public override bool IsIdle() {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
