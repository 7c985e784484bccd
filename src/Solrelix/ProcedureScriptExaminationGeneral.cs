/*
 * Runs a general patient examination as a string-keyed state machine that is driven once per
 * frame. Activate picks the starting state from the patient's position, hospitalization and
 * clothing, and it can move the doctor to a ward room or a mobile workstation first. ScriptUpdate
 * adds frame time to m_stateData.m_timeInState and sends control to one handler per state, and
 * each handler calls SwitchState when its walk, animation or timer condition is met. The flow is:
 * seat or reach the patient, set the clothing, position the doctor, play the exam animations for a
 * skill-based time, re-dress, optionally use a sink, optionally consult, then apply results and
 * return to STATE_IDLE. Numeric progress lives in indexed params (SetParam/GetParam), and reserved
 * objects live in indexed equipment slots.
 */
using UnityEngine;
using GLib;

namespace Solrelix
{
    /// <summary>
    /// Each state handler polls a condition every frame instead of waiting on callbacks, so a state
    /// lasts until its walk, use or animation component reports it has finished, or until
    /// m_timeInState passes a fixed threshold.
    /// </summary>
    public class ProcedureScriptExaminationGeneral : ProcedureScript
    {
        /// <summary>
        /// The terminal state: ScriptUpdate has no branch for it, so once reached the script does
        /// nothing more, and IsIdle reports true only here.
        /// </summary>
        public const string STATE_IDLE = "IDLE";

        public const string STATE_STARTED = "STARTED";

        public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT = "EMPLOYEE_ORDERING_PATIENT_SIT";

        public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";

        public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";

        public const string STATE_DOCTOR_GOING_TO_PROCEDURE = "DOCTOR_GOING_TO_PROCEDURE";

        /// <summary>
        /// The value stored in m_stateData.m_state is "EMPLOYEE_ORDERING_PATIENT", not the
        /// constant's name, and dispatch compares against that value.
        /// </summary>
        public const string STATE_EMPLOYEE_ORDERING_PATIENT_EXAM = "EMPLOYEE_ORDERING_PATIENT";

        /// <summary>
        /// Entered when the patient has PERK_AGGRESSIVE. ScriptUpdate handles it through
        /// SetExaminationOrientation, which holds the doctor in place for a fixed delay before the
        /// exam starts.
        /// </summary>
        public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";

        public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";

        public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";

        public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";

        public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";

        public const string STATE_PROCEDURE_CONSULTATION = "PROCEDURE_CONSULTATION";

        public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";

        public const string STATE_USE_SINK = "USE_SINK";

        public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

        public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";

        public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";

        public const string STATE_DOCTOR_GOING_TO_ROOM = "DOCTOR_GOING_TO_ROOM";

        /// <summary>
        /// Param slot used as a flag: 0 until the exam animation finishes, then 1.
        /// UpdateStatePatientDress reads it to tell pre-exam undressing from post-exam re-dressing.
        /// </summary>
        private const int PARAM_PROCEDURE_FINISHED = 0;

        /// <summary>
        /// Holds the doctor's skill level read in Activate; it is stored here and also fed into the
        /// procedure time.
        /// </summary>
        private const int PARAM_EMPLOYEE_SKILL = 1;

        /// <summary>
        /// Seconds the idle exam animation runs, compared against m_timeInState in
        /// UpdateStateProcedureIdleAnimation.
        /// </summary>
        private const int PARAM_PROCEDURE_TIME = 2;

        /// <summary>
        /// One-shot flag so the patient's ouch line plays at most once per idle animation phase.
        /// </summary>
        private const int PARAM_PATIENT_SAID_OUCH = 3;

        /// <summary>
        /// Slot indices into the procedure scene's equipment, read through GetEquipment; slot
        /// MOBILE_WORKSTATION is written in Activate when a workstation is found.
        /// </summary>
        private const int BED = 0;

        private const int SINK = 1;

        private const int MOBILE_WORKSTATION = 2;

        /// <summary>
        /// Time in the current state builds up here before dispatch, so every threshold check in
        /// the handlers sees this frame's delta already added.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT)
            {
                UpdateStateEmployeeOrderingPatientSit();
            }

            else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
            {
                UpdateStatePatientGoingToProcedure();
            }

            else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_ROOM)
            {
                // The DOCTOR_GOING_TO_ROOM state is served by UpdateStatePatientGoingToRoom, which
                // waits on the doctor's walk.
                UpdateStatePatientGoingToRoom();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeWaitingForPatient();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
            {
                UpdateStateEmployeeStoppedWaitingForPatient();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS)
            {
                UpdateStatePatientDress();
            }

            else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_PROCEDURE)
            {
                UpdateStateDoctorGoingToProcedure();
            }

            else if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_EXAM)
            {
                UpdateStateEmployeeOrderingPatientExam();
            }
            
            else if (m_stateData.m_state == STATE_PROCEDURE_STARTED)
            {
                UpdateExamStarted();
            }

            else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
            {
                // While delayed, each frame re-applies the doctor's facing and idle animation, and
                // ProcedureDelayed decides when the wait ends.
                SetExaminationOrientation();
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

            else if (m_stateData.m_state == STATE_PROCEDURE_CONSULTATION)
            {
                UpdateStateConsultation();
            }
            
            else if (m_stateData.m_state == STATE_GOING_TO_SINK)
            {
                UpdateStateGoingToSink();
            }

            else if (m_stateData.m_state == STATE_USE_SINK)
            {
                UpdateStateUseSink();
            }
            
            else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
            {
                UpdateStateProcedureFinished();
            }
        }

        /// <summary>
        /// Sets up the shared params, takes over the doctor, applies discomfort and chooses the
        /// first state; branch order matters, since a non-hospitalized patient standing near an
        /// existing bed is told to sit before the dress level is checked.
        /// </summary>
        public override void Activate()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Only Idle, FinishedProcedure and GoingToWorkPlace are expected here. Any other
            // doctor state is logged, but the procedure still proceeds.
            if (doctor.GetComponent<BehaviorDoctor>() != null &&
                doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle &&
                doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure &&
                doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace)
            {
                doctor.LogError("Doctor is in a wrong state: " + doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
            }
            // Tells the doctor's own behavior that this script is now in control, sent even after
            // the wrong-state log above.
            SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

            // Applied once at activation, before any state runs, so the discomfort modifier (or
            // the comforting-perk reveal) happens even if the exam is delayed.
            DiscomfortCheck();

            TileObject procedureObject = GetEquipment(BED);

            // Example: if GetActionTime returned 12 for base time 20 at this skill, the idle exam
            // animation would last until m_timeInState exceeds 12 seconds.
            float skillLevel = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications);
            SetParam(PARAM_EMPLOYEE_SKILL, skillLevel);
            SetParam(PARAM_PROCEDURE_TIME, GetActionTime(doctor, 20, skillLevel));

            // Only non-hospitalized patients take the doctor's home room as the procedure room;
            // for hospitalized patients the room already held by the scene is used in the branch
            // below.
            if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                // Sets room the procedure will take place in
                Room procedureRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                if (procedureRoom != null)
                {
                    // Locks the pointer to the room so all references are gone if the scene is destroyed
                    m_stateData.m_procedureScene.m_room = procedureRoom;
                    // Let the room know this procedure is using it
                    procedureRoom.m_roomPersistentData.m_currentProcedureOwner = this;
                }
            }

            // Patient on foot
            if (procedureObject != null && !patientWalk.IsSittingOn(procedureObject) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
              SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED", -1);

                SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_SIT);
            }
            // Handle patients in the hospital
            else if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                // The doctors current room
                Room doctorRoom = MapScriptInterface.Instance.GetRoomAt(doctor.GetComponent<WalkComponent>().GetCurrentTile(),
                    doctor.GetComponent<WalkComponent>().GetFloorIndex());
                // The patients current room
                Room patientRoom = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>().GetCurrentTile(),
                    patient.GetComponent<WalkComponent>().GetFloorIndex());
                // The room the procedure is taking place in
                Room procedureRoom = m_stateData.m_procedureScene.m_room.GetEntity();
                // Re-stores the scene's own room, which was just read from the same field, and
                // marks this script as the room's current procedure owner.
                if (procedureRoom != null)
                 {
                     // Locks the pointer to the room so all references are gone if the scene is destroyed
                     m_stateData.m_procedureScene.m_room = procedureRoom;
                     // Let the room know this procedure is using it
                     procedureRoom.m_roomPersistentData.m_currentProcedureOwner = this;
                 }

                // Sets the mobile_workstation as the reserved object
                if (procedureRoom != null)
                {
                    // If either the doctor or the patient is outside the procedure room, the
                    // doctor first walks there and waits; if both are already inside, the script
                    // skips ahead to waiting for the patient's walk.
                    if (doctorRoom != procedureRoom || patientRoom != procedureRoom)
                    {
                        // Assesses the procedures post with a mobile_workstation
                        TileObject mobileWorkstation =
                            MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null,
                                patientWalk.GetCurrentTile(), procedureRoom, "mobile_workstation", AccessRights.STAFF, false);
                        // If there's a mobile workstation in the room sets it as the reserved object
                        if (mobileWorkstation != null)
                        {
                            // Stored in the MOBILE_WORKSTATION slot so the waiting states can
                            // later decide between a use animation and a plain stand-wait.
                            m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = mobileWorkstation;
                            // Sets the destination to the room to wait until the patient arrives
                            doctor.GetComponent<WalkComponent>().SetDestination(mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING);
                            doctor.GetComponent<UseComponent>().ReserveObject(mobileWorkstation);
                        }
                        else
                        {
                            // Without a free workstation the doctor walks to any free
                            // staff-accessible spot in the room, and the MOBILE_WORKSTATION slot
                            // stays as it was.
                            doctor.GetComponent<WalkComponent>().SetDestination(
                                MapScriptInterface.Instance.GetRandomFreePosition(procedureRoom, AccessRights.STAFF),
                                procedureRoom.GetFloorIndex(), 
                                MovementType.WALKING);
                        }

                        SwitchState(STATE_DOCTOR_GOING_TO_ROOM);
                    }
                    else
                    {
                        SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
                    }
                }
                else
                {
                    // With no procedure room known, the room walk is skipped entirely.
                    SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
                }
            }
            // Patient dresses
            else if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
            {
                SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);

                SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
            }
            // Doctor starts
            else
            {
                WalkComponent docWalk = doctor.GetComponent<WalkComponent>();
                BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                Vector2i destination = patientBehavior.GetFacingInteractionPosition();

                // Everything is ready: the doctor walks if not already on the tile facing the
                // patient, otherwise the exam starts at once, with the same aggressive-perk delay
                // used by UpdateStateEmployeeOrderingPatientExam.
                if (docWalk.GetCurrentTile() != destination)
                {
                    SilenceCharacter(doctor);
                    ChooseDoctorsPosition();

                    SwitchState(STATE_DOCTOR_GOING_TO_PROCEDURE);
                }
                else
                {
                    PerkComponent patientPerk = patient.GetComponent<PerkComponent>();

                    if (patientPerk.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
                    {
                        SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f);

                        SwitchState(STATE_PROCEDURE_DELAYED);
                    }
                    else
                    {
                        SwitchState(STATE_PROCEDURE_STARTED);
                    }

                }
            }
        }

        /// <summary>
        /// Waits for the doctor's walk to the ward room to end, then starts a waiting pose: a
        /// continuous use of the reserved workstation, or a looping stand_wait animation when there
        /// is none.
        /// </summary>
        private void UpdateStatePatientGoingToRoom()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            WalkComponent docWalk = doctor.GetComponent<WalkComponent>();

            // Gives time for doctors walk operation
            if (!docWalk.IsBusy())
            {
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

                TileObject workstation = GetEquipment(MOBILE_WORKSTATION);
                if (workstation == null)
                {
                    employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
                }
                else
                {
                    employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                }
                // The doctor has arrived, he will now wait for the patient
                SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
            }
        }

        // Updates to the doctor waiting for the patient
        private void UpdateStateEmployeeWaitingForPatient()
        {
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
            {
                Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
                TileObject workstation = GetEquipment(MOBILE_WORKSTATION);
                //Stops doctor performing use animation if they are waiting behind one.
                if (workstation != null)
                {
                    employee.GetComponent<UseComponent>().Interrupt();
                }
                SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
            }
        }

        // Updates to the doctor properly waiting for the patient to arrive
        private void UpdateStateEmployeeStoppedWaitingForPatient()
        {
            if (GetEquipment(MOBILE_WORKSTATION) != null) 
            {
                if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
                {
                    SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
                }
            }
            else
            {
                if (!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
                {
                    SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
                }
            }
        }


        /// <summary>
        /// The 2 second pause lets the order speech show before the patient starts walking to the
        /// bed in BED.
        /// </summary>
        private void UpdateStateEmployeeOrderingPatientSit()
        {
            const float TIME_TO_SPEAK = 2.0f;

            if (m_stateData.m_timeInState > TIME_TO_SPEAK)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

                patientWalk.GoSit(GetEquipment(BED), MovementType.WALKING);

                SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
            }
        }

        /// <summary>
        /// Once the patient's walk ends, the doctor either orders a change of clothes or walks to
        /// the patient; this state is also the common exit of the ward-room waiting states.
        /// </summary>
        private void UpdateStatePatientGoingToProcedure()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

            if (!patientWalk.IsBusy())
            {
                SilenceCharacter(doctor);

                if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
                {
                    SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);

                    SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                }
                else
                {
                    ChooseDoctorsPosition();

                    SwitchState(STATE_DOCTOR_GOING_TO_PROCEDURE);
                }
            }
        }

        /// <summary>
        /// Shared by the undressing before the exam and the re-dressing after it;
        /// PARAM_PROCEDURE_FINISHED tells the two apart after a 3 second pause.
        /// </summary>
        private void UpdateStatePatientDress()
        {
            const float TIME_TO_STRIP = 3.0f;

            if (m_stateData.m_timeInState > TIME_TO_STRIP)
            {
                Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

                SilenceCharacter(patient);

                // Clears dress if the patient has treated symptoms with bandaging
                bool undress = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() && 
                    patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged &&
                    patient.GetComponent<HospitalizationComponent>().IsInOwnBed();

                // Example: before the exam the param is 0, so the patient gets the procedure's
                // DressLevel and the doctor walks over; after UpdateStateProcedureIdle sets it to
                // 1, the patient gets DressLevelAfter and the sink check follows.
                if (GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f)
                {
                    if (!undress)
                    {
                        patient.GetComponent<AnimModelComponent>().SetClothingLevel(
                        patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevel, false));
                    }

                    ChooseDoctorsPosition();

                    SwitchState(STATE_DOCTOR_GOING_TO_PROCEDURE);
                }
                else
                {
                    if (!undress)
                    {
                        patient.GetComponent<AnimModelComponent>().SetClothingLevel(
                        patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevelAfter, false));
                    }
     
                    CheckSink();
                }
            }
        }

        /// <summary>
        /// After the walk the doctor stands, shows the exam's icon in a speech bubble, and turns
        /// toward the patient's lying side or facing side, matching the position chosen in
        /// ChooseDoctorsPosition.
        /// </summary>
        private void UpdateStateDoctorGoingToProcedure()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            WalkComponent docWalk = doctor.GetComponent<WalkComponent>();

            // Gives time for doctors walk operation
            if (!docWalk.IsBusy())
            {
                AnimModelComponent docModel = doctor.GetComponent<AnimModelComponent>();
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

                doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

                SilenceCharacter(doctor);
                SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex, -1f);

                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    docModel.SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
                }
                else
                {
                    docModel.SetDirection(patientBehavior.GetFacingInteractionOrientation());
                }

                SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_EXAM);
            }
        }

        /// <summary>
        /// Gives the exam icon bubble 1 second before deciding whether an aggressive patient delays
        /// the exam.
        /// </summary>
        private void UpdateStateEmployeeOrderingPatientExam()
        {
            const float TIME_TO_SPEAK = 1.0f;

            if (m_stateData.m_timeInState > TIME_TO_SPEAK)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                PerkComponent patientPerk = patient.GetComponent<PerkComponent>();

                if (patientPerk.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
                {
                    SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f);

                    SwitchState(STATE_PROCEDURE_DELAYED);
                }
                else
                {
                    SwitchState(STATE_PROCEDURE_STARTED);
                }
            }
        }

        /// <summary>
        /// Runs for a single frame: it applies perk effects, reveals perks, starts the first exam
        /// animation, and leaves the state at once.
        /// </summary>
        private void UpdateExamStarted()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            CheckPerkModifiers(patient, doctor);

            AnimModelComponent docModel = doctor.GetComponent<AnimModelComponent>();
            BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

            // A doctor with PERK_PEOPLE_PERSON reveals all of the patient's perks, and the
            // doctor's own perk is revealed first if it was still hidden.
            if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
            {
                if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                {
                    doctor.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                }
                patient.GetComponent<PerkComponent>().RevealAllPerks(patientBehavior.IsBookmarked());
            }

            // Gets the relevant animations for this procedure
            AnimationSetup animationSetup = CheckAnimationSetup();
            // With an intro animation, the exam runs intro, then a looping idle for
            // PARAM_PROCEDURE_TIME, then outro; without one, only the outro plays, so the
            // skill-based time is not used.
            if (animationSetup.AnimationNameIn != null)
            {
                docModel.PlayAnimation(animationSetup.AnimationNameIn, false);

                SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN);
            }
            else
            {
                docModel.PlayAnimation(animationSetup.AnimationNameOut, false);

                SwitchState(STATE_PROCEDURE_IDLE);
            }
        }

        /// <summary>
        /// Waits for the closing animation to finish, then marks the exam done and either asks the
        /// patient to dress or goes to the sink and end checks.
        /// </summary>
        private void UpdateStateProcedureIdle()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            AnimModelComponent docModel = doctor.GetComponent<AnimModelComponent>();

            if (docModel.IsIdle())
            {
                SetParam(PARAM_PROCEDURE_FINISHED, 1.0f);
                SilenceCharacter(doctor);

                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                AnimModelComponent patientModel = patient.GetComponent<AnimModelComponent>();

                // Any dress level other than NONE goes back through UpdateStatePatientDress, which
                // now takes its post-exam branch because PARAM_PROCEDURE_FINISHED is 1.
                if (patientModel.m_state.m_dressLevel != DressLevel.NONE)
                {
                    SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f);

                    SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
                }
                else
                {
                    CheckSink();
                }
            }
        }

        /// <summary>
        /// When the intro animation ends, the looping idle animation starts; a fresh lookup of the
        /// animation setup picks the same lying or sitting choice as before.
        /// </summary>
        private void UpdateStateProcedureIdleAnimationIn()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            AnimModelComponent docModel = doctor.GetComponent<AnimModelComponent>();

            if (docModel.IsIdle())
            {
                AnimationSetup animationSetup = CheckAnimationSetup();
                docModel.PlayAnimation(animationSetup.AnimationNameIdle, true);

                SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
            }
        }

        /// <summary>
        /// Within the looping idle, after 1 second the patient may say ouch once, and the loop ends
        /// when time in state passes PARAM_PROCEDURE_TIME.
        /// </summary>
        private void UpdateStateProcedureIdleAnimation()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            if (m_stateData.m_timeInState > 1f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1f)
            {
                SetParam(PARAM_PATIENT_SAID_OUCH, 1f);

                // Patient says "ouch!" if procedure is serious enough
                if (m_stateData.m_examination.Entry.DiscomfortLevel > SymptomHazard.None)
                {
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
                }
            }

            if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
            {
                AnimModelComponent docModel = doctor.GetComponent<AnimModelComponent>();
                AnimationSetup animationSetup = CheckAnimationSetup();
                docModel.PlayAnimation(animationSetup.AnimationNameOut, false);

                SwitchState(STATE_PROCEDURE_IDLE);
            }
        }

        /// <summary>
        /// Handler of the delayed state: it re-aims the doctor and restarts the looping stand_idle
        /// each frame while ProcedureDelayed counts toward its timeout.
        /// </summary>
        private void SetExaminationOrientation()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            AnimModelComponent docModel = doctor.GetComponent<AnimModelComponent>();
            BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();


            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                docModel.SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
            }
            else
            {
                docModel.SetDirection(patientBehavior.GetFacingInteractionOrientation());
            }

            doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
            ProcedureDelayed();
        }

        /// <summary>
        /// After 5 seconds in the delayed state, the patient's angry speech is cleared and the exam
        /// starts.
        /// </summary>
        private void ProcedureDelayed()
        {
            const float TIME_TO_DELAY = 5.0f;

            if (m_stateData.m_timeInState > TIME_TO_DELAY)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

                SilenceCharacter(patient);

                SwitchState(STATE_PROCEDURE_STARTED);
            }
        }

        /// <summary>
        /// The sink was reserved for EmployeeCharacter in ReserveSink, while this state and the
        /// next read the walk and use components of Doctor.
        /// </summary>
        private void UpdateStateGoingToSink()
        {
            Entity employee = m_stateData.m_procedureScene.Doctor.GetEntity();
            WalkComponent docWalk = employee.GetComponent<WalkComponent>();

            if (!docWalk.IsBusy())
            {
                // A single use of the reserved sink starts once the walk ends; UpdateStateUseSink
                // waits for that use to finish.
                employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

                SwitchState(STATE_USE_SINK);
            }
        }

        private void UpdateStateUseSink()
        {
            Entity employee = m_stateData.m_procedureScene.Doctor.GetEntity();
            UseComponent docUse = employee.GetComponent<UseComponent>();

            if (!docUse.IsBusy())
            {
                CheckEndStep();
            }
        }

        /// <summary>
        /// Waits for the phone consultation animation started in CheckEndStep to end before
        /// finishing.
        /// </summary>
        private void UpdateStateConsultation()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            AnimModelComponent docModel = doctor.GetComponent<AnimModelComponent>();

            if (docModel.IsIdle())
            {
                doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// Runs once: it restores clothing, applies results, releases the employee, awards skill
        /// points, and ends in STATE_IDLE.
        /// </summary>
        private void UpdateStateProcedureFinished()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Clears dress if the patient has treated symptoms with bandaging
            bool undress = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() &&
                patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged &&
                patient.GetComponent<HospitalizationComponent>().IsInOwnBed();

            // The patient is re-dressed to the full level adjusted for treated symptoms, unless
            // the bandaging rule above keeps the current clothing.
            if (!undress)
            {
                patient.GetComponent<AnimModelComponent>().SetClothingLevel(
                patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false));
            }

            // Only the differential diagnosis examination removes candidate diagnoses from the
            // patient's condition.
            if (m_stateData.m_examination
                == Database.Instance.GetEntry<GameDBExamination>("EXM_DIFFERENTIAL_DIAGNOSIS"))
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.EliminateDiagnoses();
            }

            // The employee is kept in a local before the scene field is cleared, because the skill
            // points below still need it.
            Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
            SendMessage(employeeCharacter, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
            m_stateData.m_procedureScene.EmployeeCharacter = null;

            patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));

            // A lab qualification reference on the procedure takes precedence; otherwise the
            // points go to any applicable doctor qualification, in the amount read from the
            // examination skill points tweakable.
            if (m_stateData.GetProcedure().RequiredStatLabQualificationRef != null)
            {
                employeeCharacter.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[] { m_stateData.GetProcedure().RequiredStatLabQualificationRef },
                    Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_SKILL_POINTS").Value);
            }
            else
            {
                employeeCharacter.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications,
                    Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_SKILL_POINTS").Value);
            }

            SwitchState(STATE_IDLE);
        }

        /// <summary>
        /// Sends the doctor to the side of the bed chosen by LyingInteractionPositionsCheck for
        /// hospitalized patients, and to the facing position otherwise, on the patient's floor.
        /// </summary>
        private void ChooseDoctorsPosition()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent docWalk = doctor.GetComponent<WalkComponent>();
            BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                docWalk.SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositionsCheck()), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
            }
            else
            {
                docWalk.SetDestination(patientBehavior.GetFacingInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
            }
        }  

        /// <summary>
        /// The &amp;&amp; binds tighter than ||, so the lying setup is returned when it exists and
        /// the patient is hospitalized, or whenever the sitting setup is null. Example: a
        /// non-hospitalized patient with no sitting setup also gets the lying setup.
        /// </summary>
        private AnimationSetup CheckAnimationSetup()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            if (m_stateData.GetProcedure().AnimationSetupLying != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() || m_stateData.GetProcedure().AnimationSetupSitting == null)
            {
                // Patient is in a bed, this procedure requires them to lie down
                return m_stateData.GetProcedure().AnimationSetupLying;
            }
            // Patient is not in a bed, this procedure requires them to sit
            else
            {
                return m_stateData.GetProcedure().AnimationSetupSitting;
            }
        }

        /// <summary>
        /// A sink in the SINK slot adds a walk and a use before the end step; without one the end
        /// step runs right away.
        /// </summary>
        private void CheckSink()
        {
            if (GetEquipment(SINK) != null)
            {             
                ReserveSink();
            }
            else
            {
                CheckEndStep();
            }
        }

        /// <summary>
        /// An AMBIGUOUS next diagnostic approach adds a phone consultation with a question bubble;
        /// otherwise the script goes straight to finishing.
        /// </summary>
        private void CheckEndStep()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

            if (doctor.GetComponent<BehaviorDoctor>() != null &&
                doctor.GetComponent<BehaviorDoctor>().m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS)
            {
                SpeakCharacter(doctor, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3.0f);
                doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_consult_on_phone", false);

                SwitchState(STATE_PROCEDURE_CONSULTATION);
            }
            else
            {
                SwitchState(STATE_PROCEDURE_FINISHED);
            }
        }

        /// <summary>
        /// BottomProcedure is checked before TopProcedure, so a procedure with both flags places
        /// the doctor at the bottom right; with neither flag, plain RIGHT is used.
        /// </summary>
        private LyingInteractionPositions LyingInteractionPositionsCheck()
        {
            // if the procedures specifies where to position the doctor
            if (m_stateData.GetProcedure().BottomProcedure) {
                return LyingInteractionPositions.RIGHT_BOTTOM;
            }
            if (m_stateData.GetProcedure().TopProcedure) {
                return LyingInteractionPositions.RIGHT_TOP;
            }
            return LyingInteractionPositions.RIGHT;
        }

        /// <summary>
        /// A comforting doctor spares the patient the discomfort modifier, and the hidden perk is
        /// revealed with the doctor's bookmark flag as the second argument; the modifier uses the
        /// patient's active examination from the procedure queue.
        /// </summary>
        private void DiscomfortCheck()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

            // If the doctor has the comforting perk reveal perk and skip mood mod
            if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
            {
                if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
                {
                    doctor.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_bookmarked);
                }
            }
            else
            {
                patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>()
                    .m_state.m_procedureQueue.m_activeExamination.Entry);
            }
        } 

        /// <summary>
        /// Reserves the sink before walking so the use in UpdateStateGoingToSink targets it.
        /// </summary>
        private void ReserveSink()
        {
            Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

            employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
            employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(), GetEquipment(SINK).GetFloorIndex(), MovementType.WALKING);

            SwitchState(STATE_GOING_TO_SINK);
        }

        /// <summary>
        /// Reports idle only after UpdateStateProcedureFinished has switched to STATE_IDLE; every
        /// other state, including a freshly activated one, counts as busy.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
