/*
 * Runs a urine-sample examination as a per-frame state machine: ScriptUpdate adds the frame time
 * to m_timeInState and hands control to one handler per state string, and each handler polls walk,
 * use or animation components and calls SwitchState once its action is done. Activate chooses the
 * entry path: a hospitalized patient is waited for at a mobile workstation or the equipment, while
 * any other patient is first sent to a desk or to the doctor. Both paths reach ReserveCabinet,
 * which walks the doctor to the equipment slot, followed by positioning, an aggressive-perk delay
 * and the exam animation. Non-hospitalized patients may then be sent to a toilet, with retries
 * while none is found. Progress is kept in float parameters indexed by the PARAM_ constants, and
 * PARAM_PROCEDURE_FINISHED decides whether a visit to the equipment starts the exam or ends it.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
    public class ProcedureScriptExaminationUrineAnalysis : ProcedureScript
    {
        /// <summary>
        /// State names compared by string in ScriptUpdate; STATE_IDLE is the only state IsIdle
        /// reports as finished, and several exits switch to it after releasing the doctor.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT = "EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT";
        public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
        public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
        public const string STATE_PATIENT_GOING_TO_DESK = "PATIENT_GOING_TO_DESK";
        public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
        public const string STATE_PERK_CHECK = "PERK_CHECK";
        public const string STATE_EMPLOYEE_GOING_TO_PROCEDURE = "EMPLOYEE_GOING_TO_PROCEDURE";
        public const string STATE_WAIT_FOR_WC = "WAIT_FOR_WC";
        public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
        public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
        public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
        public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
        public const string STATE_PATIENT_ON_TOILET = "PATIENT_ON_TOILET";
        public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
        public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
        public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
        public const string STATE_PROCEDURE_OUT_ANIMATION = "PROCEDURE_OUT_ANIMATION";
        public const string STATE_PATIENT_GOING_BACK_TO_DOCTOR = "PATIENT_GOING_BACK_TO_DOCTOR";
        public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
        public const string STATE_USE_SINK = "USE_SINK";



        /// <summary>
        /// Indices into the script's float parameters read by GetParam and written by SetParam;
        /// flags are stored as 0 or 1 and tested with comparisons such as &lt; 1.
        /// </summary>
        private const int PARAM_PROCEDURE_FINISHED = 0;
        private const int PARAM_EMPLOYEE_SKILL = 1;
        /// <summary>
        /// Read as the number of seconds the looping exam animation runs in
        /// UpdateStateProcedureIdleAnimation; nothing in this class writes it.
        /// </summary>
        private const int PARAM_PROCEDURE_TIME = 2;
        /// <summary>
        /// Set to 1 the first time the ouch check runs, so the line is attempted only once per
        /// procedure.
        /// </summary>
        private const int PARAM_PATIENT_SAID_OUCH = 4;
        /// <summary>
        /// Toggled on each failed toilet search so the patient's bubble alternates between unhappy
        /// and WC icons.
        /// </summary>
        private const int PARAM_PATIENT_ICON_WAITING_WC = 5;
        /// <summary>
        /// Counts failed toilet searches; once it exceeds 20, CheckToiletAvaibility also accepts
        /// toilets with BIOHAZARD access.
        /// </summary>
        private const int PARAM_NO_WC_WAIT_CYCLES = 6;

        /// <summary>
        /// Slot indices into the scene's equipment list, read through GetEquipment; Activate writes
        /// the MOBILE_WORKSTATION slot directly when one is found.
        /// </summary>
        private const int BED = 0;
        private const int EQUIPMENT = 1;
        private const int SINK = 2;
        private const int MOBILE_WORKSTATION = 3;


        public ProcedureScriptExaminationUrineAnalysis() : base()
        {
        }

        /// <summary>
        /// Exactly one branch of the else-if chain runs per call, chosen by the state as it stands
        /// after the separate toilet check above it.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            // This test stands apart from the chain below, so when UpdatePatientOnToilet switches
            // to PATIENT_GOING_BACK_TO_DOCTOR, that state's handler runs in the same call.
            if (m_stateData.m_state == STATE_PATIENT_ON_TOILET)
            {
                UpdatePatientOnToilet();
            }

            if (m_stateData.m_state == STATE_PROCEDURE_STARTED)
            {
                UpdateExamStarted();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeWaitingForPatient();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT)
            {
                UpdateStateEmployeeGoingToEquipmentToWait();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeStoppedWaitingForPatient();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
            {
                // The delayed state has no Update method of its own; SetExaminationOrientation
                // re-aims the doctor every frame and then lets ProcedureDelayed decide when to
                // start.
                SetExaminationOrientation();
            }
            else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
            {
                UpdateStatePatientGoingToProcedure();
            }
            else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_DESK)
            {
                UpdateStatePatientGoingToDesk();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET)
            {
                UpdateStateEmployeeGoingToCabinet();
            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET)
            {
                UpdateStateEmployeeUsingCabinet();

            }
            else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PROCEDURE)
            {
                UpdateStateEmployeeGoingToProcedure();

            }
            else if (m_stateData.m_state == STATE_PERK_CHECK)
            {
                UpdatePerkCheck();

            }
            else if (m_stateData.m_state == STATE_PROCEDURE_IDLE)
            {
                UpdateStateProcedureIdle();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN)
            {
                UpdateStateProcedureIdleAnimationIn();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION)
            {
                UpdateStateProcedureIdleAnimation();
            }
            else if (m_stateData.m_state == STATE_PROCEDURE_OUT_ANIMATION)
            {
                UpdateStateProcedureOutAnimation();
            }
            else if (m_stateData.m_state == STATE_WAIT_FOR_WC)
            {
                UpdateStateWaitForWc();
            }
            else if (m_stateData.m_state == STATE_GOING_TO_SINK)
            {
                UpdateStateGoingToSink();
            }
            else if (m_stateData.m_state == STATE_PATIENT_GOING_BACK_TO_DOCTOR)
            {
                UpdateStateGoingBackToDoctor();
            }
            else if (m_stateData.m_state == STATE_USE_SINK)
            {
                UpdateStateUseSink();
            }

        }

        /// <summary>
        /// Takes the doctor over from its normal behavior, applies discomfort, sets the procedure
        /// room, and then sends control down the hospitalized or walk-in path.
        /// </summary>
        public override void Activate()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            // The doctor is told it is overridden before any walk or reservation is issued on it;
            // the exits to STATE_IDLE that abandon the script send
            // CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT.
            SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

            // Discomfort is applied once, at activation, before any movement starts.
            DiscomfortCheck();

            // For a walk-in patient the procedure takes place in the doctor's home room, and the
            // room records this script as its current owner.
            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() == false)
            {
                Room patientRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                if (patientRoom != null)
                {
                    m_stateData.m_procedureScene.m_room = patientRoom;
                    patientRoom.m_roomPersistentData.m_currentProcedureOwner = this;
                }


            }

            // For a hospitalized patient the scene's existing room is kept and marked as owned by
            // this script.
            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                Room doctorRoom = MapScriptInterface.Instance.GetRoomAt(doctor.GetComponent<WalkComponent>().GetCurrentTile(), doctor.GetComponent<WalkComponent>().GetFloorIndex());
                Room patientRoomTemp = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex());
                Room patientRoom = m_stateData.m_procedureScene.m_room.GetEntity();
                if (patientRoom != null)
                {
                    m_stateData.m_procedureScene.m_room = patientRoom;
                    patientRoom.m_roomPersistentData.m_currentProcedureOwner = this;
                }
                // When either the doctor or the patient is not standing in that room, the doctor
                // goes to wait; when both are already there, the doctor goes straight to the
                // equipment.
                if (patientRoom != null && (doctorRoom != patientRoom || patientRoomTemp != patientRoom))
                {
                    // A free mobile workstation closest to the patient's tile in that room is
                    // preferred; without one, the doctor waits at the main equipment instead.
                    TileObject mobile_workstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, patientWalk.GetCurrentTile(),
                       patientRoom, "mobile_workstation", AccessRights.STAFF);
                    if (mobile_workstation != null)
                    {
                        // Storing the workstation in its slot is what later handlers test with
                        // GetEquipment(MOBILE_WORKSTATION) to tell the two waiting modes apart.
                        m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = mobile_workstation;
                        doctor.GetComponent<WalkComponent>().SetDestination(mobile_workstation.GetDefaultUsePosition(), mobile_workstation.GetFloorIndex(), MovementType.WALKING);
                        doctor.GetComponent<UseComponent>().ReserveObject(mobile_workstation);
                    }
                    else
                    {
                        doctor.GetComponent<WalkComponent>().SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
                        doctor.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
                    }
                    SwitchState(STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT);
                }
                else
                {
                    ReserveCabinet();
                }
            }
            else
            {
                // Despite the variable name, this is the doctor's current tile, used as the search
                // origin for a free seat in the doctor's room.
                Vector2i doctorRoom = doctor.GetComponent<WalkComponent>().GetCurrentTile();


                TileObject desk = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, this, doctorRoom,
                 MapScriptInterface.Instance.GetRoomAt(doctor.GetComponent<WalkComponent>()), "sitting", AccessRights.PATIENT);
                // The state is switched before the patient is sent off;
                // UpdateStatePatientGoingToDesk then waits for the patient's walk to finish.
                SwitchState(STATE_PATIENT_GOING_TO_DESK);



                if (desk != null)
                {
                    // A patient already seated on that desk gets no new order, so the next update
                    // finds the walk idle and moves on at once.
                    if (patient.GetComponent<WalkComponent>().IsSittingOn(desk) == false)
                    {
                        patient.GetComponent<WalkComponent>().GoSit(desk, MovementType.WALKING);
                    }
                }
                else
                {
                    // With no free seat, the patient walks to the doctor's interaction position on
                    // the doctor's floor and is later turned to face the doctor.
                    patient.GetComponent<WalkComponent>().SetDestination(doctor.GetComponent<BehaviorDoctor>().GetInteractionPosition(),
                       doctor.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                }

            }

        }

        /// <summary>
        /// Waits for the doctor to arrive at the workstation or the equipment, then starts the
        /// matching waiting activity.
        /// </summary>
        void UpdateStateEmployeeGoingToEquipmentToWait()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

            if (doctor.GetComponent<WalkComponent>().IsBusy() == false)
            {
                if (GetEquipment(MOBILE_WORKSTATION) != null)
                {
                    // The workstation is used until interrupted, so the doctor keeps working on it
                    // for as long as the patient takes to arrive.
                    doctor.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                }
                else
                {
                    doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }

                SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);

            }


        }

        /// <summary>
        /// The patient's StretcherComponent going idle is taken as the signal that the hospitalized
        /// patient is ready.
        /// </summary>
        void UpdateStateEmployeeWaitingForPatient()
        {
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
            {
                Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

                if (GetEquipment(MOBILE_WORKSTATION) != null)
                {
                    // Only the workstation branch started a use, so only that branch needs
                    // interrupting.
                    doctor.GetComponent<UseComponent>().Interrupt();
                }


                SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
            }
        }

        /// <summary>
        /// Waits for the waiting activity to wind down before heading to the equipment: the
        /// interrupted workstation use is judged by the animation going idle, and the plain wait by
        /// the use component.
        /// </summary>
        void UpdateStateEmployeeStoppedWaitingForPatient()
        {
            if (GetEquipment(MOBILE_WORKSTATION) != null)
            {
                if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
                {
                    ReserveCabinet();
                }
            }
            else
            {
                if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy() == false)
                {
                    ReserveCabinet();
                }
            }



        }


        /// <summary>
        /// Once the patient stops walking, a standing patient is turned toward the doctor; a seated
        /// patient keeps the seat's facing.
        /// </summary>
        public void UpdateStatePatientGoingToDesk()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
            if (patientWalk.IsBusy() == false)
            {
                if (patientWalk.IsSitting() == false)
                {
                    patient.GetComponent<AnimModelComponent>().SetDirection(doctor.GetComponent<BehaviorDoctor>().GetInteractionOrientation(patient));
                    patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }

                // The doctor's first equipment visit starts here, while PARAM_PROCEDURE_FINISHED
                // is still below 1.
                ReserveCabinet();
            }
        }

        /// <summary>
        /// Waits for the patient to reach the toilet chosen by CheckToiletAvaibility; the bubble
        /// shown on the way is cleared on arrival.
        /// </summary>
        private void UpdateStatePatientGoingToProcedure()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

            if (patientWalk.IsBusy() == false)
            {
                SilenceCharacter(patient);
                SwitchState(STATE_PATIENT_ON_TOILET);
            }
        }

        /// <summary>
        /// On arrival at the reserved equipment, the doctor uses it once.
        /// </summary>
        void UpdateStateEmployeeGoingToCabinet()
        {

            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            if (doctor.GetComponent<WalkComponent>().IsBusy() == false)
            {
                doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_EMPLOYEE_USING_CABINET);

            }
        }

        /// <summary>
        /// Runs after each use of the equipment. While the finished flag is below 1, the doctor
        /// goes on to the patient; once it is 1, the visit closes the procedure.
        /// </summary>
        void UpdateStateEmployeeUsingCabinet()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            if (doctor.GetComponent<UseComponent>().IsBusy() == false)
            {
                SilenceCharacter(doctor);
                // The walk toward the patient is issued before the state change, so
                // UpdateStateEmployeeGoingToProcedure can wait on it.
                ChooseDoctorsPosition();
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1f)
                {
                    SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
                }
                else
                {
                    // A lab procedure is queued only when the examination entry names a lab test,
                    // and it is linked both to the manager and to the patient's own list.
                    if (m_stateData.m_examination.Entry.LabTestingExaminationRef != null)
                    {
                        LabProcedure labProcedure = LabProcedureManager.Instance.AddLabProcedure(m_stateData.m_procedureScene.m_patient.GetEntity(),
                            m_stateData.m_examination.Entry, GetEquipment(EQUIPMENT));

                        m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().AddLabProcedure(labProcedure);
                    }

                    // With a sink in its slot, the doctor first washes, and UpdateStateUseSink
                    // finishes the procedure; without one, it finishes right away.
                    if (GetEquipment(SINK) != null)
                    {
                        ReserveSink();
                    }
                    else
                    {
                        FinishProcedureHospitalized();
                    }

                }
            }
        }

        /// <summary>
        /// When the doctor reaches the patient, the two are turned to face each other and the
        /// doctor orders the patient with the WC bubble.
        /// </summary>
        void UpdateStateEmployeeGoingToProcedure()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

            WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
            if (doctorWalk.IsBusy() == false)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                AnimModelComponent employeeAnimator = doctor.GetComponent<AnimModelComponent>();
                BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    // A hospitalized patient is treated from the right side of the bed, matching
                    // the position chosen in ChooseDoctorsPosition.
                    employeeAnimator.SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                }
                else
                {
                    doctor.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetInteractionOrientation(doctor));

                    // Only a standing patient is turned; a seated patient keeps the seat's facing.
                    if (patient.GetComponent<WalkComponent>().IsSitting() == false)
                    {
                        patient.GetComponent<AnimModelComponent>().SetDirection(patientBehavior.GetInteractionOrientationSelf(doctor));
                    }
                }

                employeeAnimator.PlayAnimation("stand_idle", true);

                SilenceCharacter(doctor);
                // A duration of -1 is used here for a bubble that stays until a later
                // SilenceCharacter call.
                SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_WC_GO", -1f);
                SwitchState(STATE_PERK_CHECK);
                return;
            }
        }

        /// <summary>
        /// An aggressive patient holds the procedure: after more than 2 seconds in this state, the
        /// patient shouts and the delayed state adds more than 4 seconds before the exam starts.
        /// Any other patient goes straight to the exam.
        /// </summary>
        private void UpdatePerkCheck()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            PerkComponent perkComponent = patient.GetComponent<PerkComponent>();
            bool aggressive = perkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE");
            if (aggressive)
            {

                if (m_stateData.m_timeInState > 2f)
                {
                    SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1);
                    SwitchState(STATE_PROCEDURE_DELAYED);
                    return;
                }
            }
            else
            {
                SwitchState(STATE_PROCEDURE_STARTED);
                return;
            }

        }

        /// <summary>
        /// Runs once, in the frame the exam starts, then hands over to the animation states.
        /// </summary>
        void UpdateExamStarted()
        {
            // The doctor is read here through Doctor.GetEntity() rather than EmployeeCharacter, as
            // in DiscomfortCheck, ChooseDoctorsPosition and the sink handlers.
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            AnimModelComponent employeeAnimator = doctor.GetComponent<AnimModelComponent>();
            BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

            CheckPerkModifiers(patient, doctor);
            // A doctor with the people-person perk reveals every hidden perk of the patient, and
            // reveals the doctor's own perk if it was hidden; the patient's bookmark is passed on
            // to the reveal.
            if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") &&
                            patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
            {
                if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                {
                    doctor.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                }

                patient.GetComponent<PerkComponent>().RevealAllPerks(patientBehavior.IsBookmarked());
            }

            // With an In animation, the flow runs In, then the idle loop, then Out. Without one,
            // only Out plays, and STATE_PROCEDURE_IDLE waits for it to end.
            AnimationSetup animationSetup = CheckAnimationSetup();
            if (animationSetup.AnimationNameIn != null)
            {
                employeeAnimator.PlayAnimation(animationSetup.AnimationNameIn, false);
                SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN);
            }
            else
            {
                employeeAnimator.PlayAnimation(animationSetup.AnimationNameOut, false);
                SwitchState(STATE_PROCEDURE_IDLE);
            }
            return;
        }

        /// <summary>
        /// When the In clip finishes, the looping idle clip from the same setup starts.
        /// </summary>
        private void UpdateStateProcedureIdleAnimationIn()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            AnimModelComponent employeeAnimator = doctor.GetComponent<AnimModelComponent>();

            if (employeeAnimator.IsIdle())
            {
                AnimationSetup animationSetup = CheckAnimationSetup();
                employeeAnimator.PlayAnimation(animationSetup.AnimationNameIdle, true);
                SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
            }
        }

        /// <summary>
        /// Runs the looping exam until PARAM_PROCEDURE_TIME seconds have passed, then plays Out and
        /// marks the procedure finished.
        /// </summary>
        private void UpdateStateProcedureIdleAnimation()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // The ouch line plays once per procedure, 1 second in, and only above None
            // discomfort.
            if ((m_stateData.m_timeInState > 1f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1))
            {
                SetParam(PARAM_PATIENT_SAID_OUCH, 1f);
                if (m_stateData.m_examination.Entry.DiscomfortLevel > SymptomHazard.None)
                {
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
                }
            }

            // For example, with PARAM_PROCEDURE_TIME at 6, the first update after 6 seconds in
            // this state plays Out.
            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
            {
                AnimationSetup animationSetup = CheckAnimationSetup();
                AnimModelComponent employeeAnimator = doctor.GetComponent<AnimModelComponent>();
                employeeAnimator.PlayAnimation(animationSetup.AnimationNameOut, false);

                // Setting the flag here means the equipment visit reached after the Out animation
                // closes the procedure instead of restarting it.
                SetParam(PARAM_PROCEDURE_FINISHED, 1);
                SwitchState(STATE_PROCEDURE_OUT_ANIMATION);

            }
        }


        /// <summary>
        /// When the Out clip ends, the doctor returns to the equipment for the closing visit.
        /// </summary>
        private void UpdateStateProcedureOutAnimation()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            if (doctor.GetComponent<AnimModelComponent>().IsIdle())
            {
                ReserveCabinet();
            }
        }

        /// <summary>
        /// Reached only on the setup with no In animation, once its Out clip has finished. Perks
        /// are revealed again, and the patient type decides what happens next.
        /// </summary>
        private void UpdateStateProcedureIdle()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            if (doctor.GetComponent<AnimModelComponent>().IsIdle())
            {

                SilenceCharacter(doctor);

                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") &&
                         patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
                {
                    if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                    {
                        doctor.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                    }

                    patient.GetComponent<PerkComponent>().RevealAllPerks(patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }


                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    // A hospitalized patient gives the sample in bed, so the flag is set and the
                    // next equipment visit closes the procedure.
                    SetParam(PARAM_PROCEDURE_FINISHED, 1);
                    ReserveCabinet();
                }
                else
                {
                    // A walk-in patient is sent to look for a toilet.
                    CheckToiletAvaibility();
                }
            }
        }

        /// <summary>
        /// Picks a toilet for the patient, returns the doctor to the work chair, and then either
        /// sends the patient off or counts a failed search and waits.
        /// </summary>
        private void CheckToiletAvaibility()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            Department doctorDepartment = doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
            TileObject toilet = null;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // A patient already sitting on an object tagged wc keeps that toilet and skips the
            // search.
            if (patient.GetComponent<WalkComponent>().IsSitting() && patient.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().HasTag("wc"))
            {
                toilet = patient.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity();
            }
            else
            {
                // Search order: the nearest wc on the patient's floor, then the same search on
                // floor 0, then the nearest in the doctor's department. After more than 20 failed
                // searches, a wc with BIOHAZARD access is also accepted.
                int patientFloorIndex = patient.GetComponent<WalkComponent>().GetFloorIndex();
                toilet = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(patient.GetComponent<WalkComponent>().GetCurrentTile(), patientFloorIndex,
               "wc", AccessRights.PATIENT, null, false);
                if (toilet == null)
                {
                    toilet = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(patient.GetComponent<WalkComponent>().GetCurrentTile(), 0,
                       "wc", AccessRights.PATIENT, null, false);
                }
                if (toilet == null)
                {
                    toilet = MapScriptInterface.Instance.FindClosestObjectWithTag(patient.GetComponent<WalkComponent>().GetCurrentTile(), patientFloorIndex,
                    doctorDepartment, "wc", AccessRights.PATIENT, null, false);

                }

                if (toilet == null && GetParam(PARAM_NO_WC_WAIT_CYCLES) > 20f)
                {
                    toilet = MapScriptInterface.Instance.FindClosestObjectWithTag(patient.GetComponent<WalkComponent>().GetCurrentTile(), patientFloorIndex,
                    doctorDepartment, "wc", AccessRights.BIOHAZARD, null, false);
                }
            }

            // The doctor walks back to the work chair while the patient goes to the toilet.
            if (doctor.GetComponent<BehaviorDoctor>() != null &&
             doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()) == false)
            {
                if (doctor.GetComponent<EmployeeComponent>().GetWorkChair() != null)
                {
                    doctor.GetComponent<WalkComponent>().GoSit(doctor.GetComponent<EmployeeComponent>().GetWorkChair(), MovementType.WALKING);
                }
                else
                {
                    // When the chair is gone, the doctor is released and the state set to idle; no
                    // return follows, so the toilet branch below still runs in the same call.
                    patient.LogError("Work chair for patients doctor was deleted - finishing script");
                    SendMessage(doctor, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                    SwitchState(STATE_IDLE);
                }
            }

            if (toilet != null)
            {

                patient.GetComponent<WalkComponent>().GoSit(toilet, MovementType.WALKING);
                // The examination entry's icon is shown for 4 seconds while the patient walks.
                SpeakCharacter(patient, (string)null, m_stateData.m_examination.Entry.IconIndex, 4f);
                SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
            }
            else
            {
                // Each failed search adds 1 to the counter, alternates the bubble and adds the
                // waited-for-WC satisfaction modifier. The first failure shows unhappy, the second
                // the WC icon, and so on.
                SetParam(PARAM_NO_WC_WAIT_CYCLES, GetParam(PARAM_NO_WC_WAIT_CYCLES) + 1);
                if (GetParam(PARAM_PATIENT_ICON_WAITING_WC) < 1)
                {
                    SetParam(PARAM_PATIENT_ICON_WAITING_WC, 1);
                    SpeakCharacter(patient, (string)null, "BUBBLE_UNHAPPY", -1f);
                }
                else
                {
                    SetParam(PARAM_PATIENT_ICON_WAITING_WC, 0);
                    SpeakCharacter(patient, (string)null, "BUBBLE_WC_GO", -1f);
                }
                patient.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_WAITED_FOR_WC");

                SwitchState(STATE_WAIT_FOR_WC);
            }
        }

        /// <summary>
        /// Retries the toilet search after more than 3 seconds in this state, unless the patient
        /// entity is gone.
        /// </summary>
        private void UpdateStateWaitForWc()
        {
            // If the patient no longer exists, the doctor is released and the script goes idle.
            if (!m_stateData.m_procedureScene.m_patient.CheckEntity())
            {
                LogError("Urine analysis - patient doesn't exist anymore!");
                SendMessage(m_stateData.m_procedureScene.EmployeeCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                SwitchState(STATE_IDLE);
                return;
            }

            // For example, the first update after 3 seconds clears the bubble and calls
            // CheckToiletAvaibility, which switches to the walking state or back into this one.
            if (m_stateData.m_timeInState > 3)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patient);
                CheckToiletAvaibility();

            }
        }


        /// <summary>
        /// After more than 5 seconds on the toilet, the sample counts as given: the bladder is
        /// reduced by 100, a lab procedure is queued and boredom drops by 10.
        /// </summary>
        private void UpdatePatientOnToilet()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            if (m_stateData.m_timeInState > 5f)
            {
                patient.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.BLADDER_REDUCED, 100f));

                SetParam(PARAM_PROCEDURE_FINISHED, 1);

                // Unlike the closing equipment visit, this queues the lab procedure without
                // checking LabTestingExaminationRef.
                LabProcedure labProcedure = LabProcedureManager.Instance.AddLabProcedure(m_stateData.m_procedureScene.m_patient.GetEntity(),
                            m_stateData.m_examination.Entry, GetEquipment(EQUIPMENT));

                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().AddLabProcedure(labProcedure);

                patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));

                Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

                // With more examinations planned, the patient returns to a free seat in the
                // doctor's home room, or to the doctor's interaction position, before the
                // procedure ends. Otherwise it ends at once.
                if (patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
                {
                    EntityIDPointer<Room> newRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
                    WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
                    Vector2i doctorTile = doctorWalk.GetCurrentTile();

                    TileObject desk = null;
                    // The search for a seat is skipped when the doctor has no home room, which
                    // leads to the interaction-position fallback.
                    if (newRoom != (Room)null)
                    {

                        desk = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, doctorTile,
                        newRoom.GetEntity(), "sitting", AccessRights.PATIENT);

                    }

                    if (desk != null)
                    {
                        patient.GetComponent<WalkComponent>().GoSit(desk, MovementType.WALKING);
                    }
                    else
                    {
                        patient.GetComponent<WalkComponent>().SetDestination(doctor.GetComponent<Behavior>().GetInteractionPosition(),
                              doctor.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                    }

                    SwitchState(STATE_PATIENT_GOING_BACK_TO_DOCTOR);
                    return;
                }
                else
                {
                    FinishProcedure();
                    return;
                }
            }
        }


        /// <summary>
        /// When the doctor reaches the reserved sink, it is used once.
        /// </summary>
        void UpdateStateGoingToSink()
        {

            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            if (doctor.GetComponent<WalkComponent>().IsBusy() == false)
            {
                doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_USE_SINK);

            }


        }




        /// <summary>
        /// Finishes the hospitalized procedure once the sink use is over.
        /// </summary>
        void UpdateStateUseSink()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            if (doctor.GetComponent<UseComponent>().IsBusy() == false)
            {
                FinishProcedureHospitalized();
            }


        }



        /// <summary>
        /// Once the returning patient stops walking, a standing patient is set to idle and the
        /// procedure ends.
        /// </summary>
        void UpdateStateGoingBackToDoctor()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent walker = patient.GetComponent<WalkComponent>();

            if (!walker.IsBusy())
            {
                if (patient.GetComponent<WalkComponent>().IsSitting() == false)
                {
                    patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }

                FinishProcedure();
                return;
            }
        }

        /// <summary>
        /// Ends a walk-in procedure: rewards the patient and the doctor, notifies the doctor and
        /// clears the scene's employee.
        /// </summary>
        private void FinishProcedure()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));
            doctor.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications,
                Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_EQUIPMENT_SKILL_POINTS").Value);
            // The doctor is notified before EmployeeCharacter is cleared, since the message needs
            // the entity.
            SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
            m_stateData.m_procedureScene.EmployeeCharacter = null;
            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Ends a hospitalized procedure. Unlike FinishProcedure, the skill gain is a fixed 10 and
        /// the boredom reduction takes the tweakable value.
        /// </summary>
        private void FinishProcedureHospitalized()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            doctor.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications,
                10);
            patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, (float)Database.Instance.GetEntry<GameDBTweakableInt>(
                "TWEAKABLE_EXAMINATION_EQUIPMENT_SKILL_POINTS").Value));
            SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
            m_stateData.m_procedureScene.EmployeeCharacter = null;
            SwitchState(STATE_IDLE);

        }

        /// <summary>
        /// Runs every frame of the delayed state, re-aiming the doctor and restarting the idle
        /// animation until ProcedureDelayed moves on.
        /// </summary>
        private void SetExaminationOrientation()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            AnimModelComponent employeeAnimator = doctor.GetComponent<AnimModelComponent>();
            BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                employeeAnimator.SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));

            }
            else
            {
                // A walk-in patient is faced through the facing orientation rather than the
                // doctor-relative one used in UpdateStateEmployeeGoingToProcedure.
                employeeAnimator.SetDirection(patientBehavior.GetFacingInteractionOrientation());

            }

            employeeAnimator.PlayAnimation("stand_idle", true);

            ProcedureDelayed();
        }

        /// <summary>
        /// After more than 4 seconds of delay, the angry bubble is cleared and the exam starts.
        /// </summary>
        private void ProcedureDelayed()
        {
            if (m_stateData.m_timeInState > 4)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                SilenceCharacter(patient);
                SwitchState(STATE_PROCEDURE_STARTED);
            }
        }

        /// <summary>
        /// A doctor with the comforting perk reveals it if hidden and spares the patient the
        /// discomfort modifier; any other doctor applies the modifier from the patient's active
        /// examination.
        /// </summary>
        private void DiscomfortCheck()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            PerkComponent doctorPerks = doctor.GetComponent<PerkComponent>();
            if (doctorPerks.m_perkSet.HasPerk("PERK_COMFORTING"))
            {
                if (doctorPerks.m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
                {
                    doctorPerks.RevealPerk("PERK_COMFORTING",
                        doctor.GetComponent<BehaviorDoctor>().m_state.m_bookmarked);
                }
                return;
            }
            patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);
        }

        /// <summary>
        /// Shared path to the equipment, used from several states: clears the doctor's bubble,
        /// walks to the equipment's use position, reserves it and waits for arrival.
        /// </summary>
        private void ReserveCabinet()
        {
            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

            WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
            SilenceCharacter(doctor);
            doctorWalk.SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(),
            GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
            doctor.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));

            SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
        }

        /// <summary>
        /// Reserves the sink before walking there; UpdateStateGoingToSink then waits for the walk
        /// to end.
        /// </summary>
        private void ReserveSink()
        {

            Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();

            doctor.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
            doctorWalk.SetDestination(GetEquipment(SINK).GetDefaultUsePosition(),
            GetEquipment(SINK).GetFloorIndex(), MovementType.WALKING);
            SwitchState(STATE_GOING_TO_SINK);
        }

        /// <summary>
        /// Sends the doctor to the right bedside position of a hospitalized patient, or to a
        /// walk-in patient's interaction position, always on the patient's floor.
        /// </summary>
        private void ChooseDoctorsPosition()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
            BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {

                doctorWalk.SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT),
                        patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

            }
            else
            {
                doctor.GetComponent<WalkComponent>().SetDestination(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetInteractionPosition(),
       m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

            }
        }

        /// <summary>
        /// The lying setup is chosen when it exists and the patient is hospitalized, or whenever no
        /// sitting setup exists. For example, a walk-in patient with both setups gets sitting,
        /// while a walk-in patient with only a lying setup gets lying.
        /// </summary>
        private AnimationSetup CheckAnimationSetup()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            if ((m_stateData.GetProcedure().AnimationSetupLying != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            || m_stateData.GetProcedure().AnimationSetupSitting == null)
            {
                return m_stateData.GetProcedure().AnimationSetupLying;
            }

            return m_stateData.GetProcedure().AnimationSetupSitting;
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }

}
