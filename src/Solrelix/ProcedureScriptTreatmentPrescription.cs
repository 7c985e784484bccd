/*
 * Scripts a doctor prescribing treatment, with separate paths for a patient who walks in and one
 * who is hospitalized in bed. Activate overrides the doctor's Behavior, claims the doctor's home
 * room for this script, and sends the doctor to a chair, a desk, the workplace tile or the
 * patient's bedside. The states then run DOCTOR_GOING_TO_DESK, PATIENT_GOING_TO_DESK,
 * DOCTOR_START_TALKING and DOCTOR_STOP_TALKING, repeating the last two while the next treatment is
 * a prescription, and end with DOCTOR_FINISHED and IDLE. ScriptUpdate adds frame time to
 * m_timeInState and runs one handler per tick. The end sends DOCTOR_FINISHED_PROCEDURE and clears
 * the scene's Doctor reference.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using GLib;


namespace Solrelix
{
    public class ProcedureScriptTreatmentPrescription : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_DOCTOR_START_TALKING = "DOCTOR_START_TALKING";
        public const string STATE_DOCTOR_STOP_TALKING = "DOCTOR_STOP_TALKING";
        public const string STATE_DOCTOR_GOING_TO_DESK = "DOCTOR_GOING_TO_DESK";
        public const string STATE_PATIENT_GOING_TO_DESK = "PATIENT_GOING_TO_DESK";
        public const string STATE_DOCTOR_FINISHED = "DOCTOR_FINISHED";

        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            // A single else-if chain, so at most one handler runs per tick and IDLE runs none.
            if (m_stateData.m_state == STATE_DOCTOR_START_TALKING)
            {
                UpdateStateDoctorStartTalking();
            }
            else if (m_stateData.m_state == STATE_DOCTOR_STOP_TALKING)
            {
                UpdateStateDoctorStopTalking();
            }
            else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_DESK)
            {
                UpdateStateDoctorGoingToDesk();
            }
            else if(m_stateData.m_state == STATE_PATIENT_GOING_TO_DESK)
            {
                UpdateStatePatientGoingToDesk();
            }
            else if(m_stateData.m_state == STATE_DOCTOR_FINISHED)
            {
                UpdateStateDoctorFinished();
            }
        }

        public override void Activate()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            EmployeeComponent doctorEmployee = doctor.GetComponent<EmployeeComponent>();
            WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();

            // An unexpected doctor state is only logged; the script still takes over the doctor.
            if (doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle
                  && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure
                  && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace)
            {
                doctor.LogError("Doctor is in a wrong state: " + doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
            }

            SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            Room homeRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
            // Trigger neighbour cleaning and prevent gossip about abandoning
            if (homeRoom != null)
            {
                // With no home room, m_room and the room's procedure owner are left unchanged.
                m_stateData.m_procedureScene.m_room = homeRoom;
                homeRoom.m_roomPersistentData.m_currentProcedureOwner = this;
            }

            // Only a doctor who is away from the workplace, with a patient who is not
            // hospitalized, is moved here; the options are tried in order: work chair, then desk,
            // then the stored workplace tile.
            if (!doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctorEmployee) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                TileObject chair = doctorEmployee.GetWorkChair();
                if(chair != null)
                {
                    // GoSit is skipped when the doctor is already sitting on, or walking to, the
                    // chair, so they are not sent there twice.
                    if(!doctorWalk.IsSittingOn(chair) && !doctorWalk.IsWalkingTo(chair))
                    {
                        doctor.GetComponent<WalkComponent>().GoSit(doctorEmployee.GetWorkChair(), MovementType.WALKING);
                    }
                }
                else if(doctorEmployee.m_state.m_workDesk != null)
                {
                    doctorWalk.SetDestination(doctorEmployee.m_state.m_workDesk.GetEntity().GetDefaultUsePosition(),
                                doctorEmployee.m_state.m_workDesk.GetEntity().GetFloorIndex(), MovementType.WALKING);
                }
                else if(doctorEmployee.m_state.m_workPlacePosition != doctor.GetComponent<WalkComponent>().GetCurrentTile())
                {
                    doctorWalk.SetDestination(doctorEmployee.m_state.m_workPlacePosition, doctorEmployee.m_state.m_workPlaceFloorIndex, MovementType.WALKING);
                }
            }

            // In case the patient is hospitalized and lying in his bed
            if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                // The block above skips hospitalized patients, so for them the right-hand lying
                // interaction position is the only destination set.
                doctorWalk.SetDestination(patient.GetComponent<BehaviorPatient>().GetLyingInteractionPosition(LyingInteractionPositions.RIGHT),
                    patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
            }

            SwitchState(STATE_DOCTOR_GOING_TO_DESK);
        }

        public void UpdateStateDoctorGoingToDesk()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();

            if (!doctorWalk.IsBusy())
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                // Captured as the search origin for the patient's chair.
                Vector2i doctorTile = doctorWalk.GetCurrentTile();
                // A doctor standing where no room exists only triggers a warning; the script
                // carries on.
                if(MapScriptInterface.Instance.GetRoomAt(doctorWalk) == null)
                {
                    doctor.LogWarning("Doctor outside of their office when running ProcedureScriptTreatmentPrescription");
                }
                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
                    // At the bedside, the doctor faces the patient using the right-hand lying
                    // orientation and plays the looping idle animation.
                    doctor.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                    doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }                
                    
                SwitchState(STATE_PATIENT_GOING_TO_DESK);
                // A walk-in patient is sent to the closest free object tagged sitting in the
                // doctor's home room, searched from the doctor's tile with patient access rights;
                // a patient already sitting on it stays put.
                if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    // Find suitable chair
                    TileObject chair = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, this, doctorTile, doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), "sitting", AccessRights.PATIENT, false, null, false);
                    if (chair != null)
                    {
                        if (!patient.GetComponent<WalkComponent>().IsSittingOn(chair))
                        {
                            patient.GetComponent<WalkComponent>().GoSit(chair, MovementType.WALKING);
                        }
                    }
                    else
                    {
                        // Could not find useable chair, just walk to interaction position
                        patient.GetComponent<WalkComponent>().SetDestination(doctor.GetComponent<BehaviorDoctor>().GetInteractionPosition(), doctor.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                    }
                }
            }
        }

        public void UpdateStatePatientGoingToDesk()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
            // Continues once the patient's walk is over.
            if (!patientWalk.IsBusy())
            {
                SilenceCharacter(doctor);
                // Only a standing walk-in patient is turned towards the doctor and idled; a seated
                // or hospitalized patient keeps their pose.
                if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized() && !patientWalk.IsSitting())
                {
                    patient.GetComponent<AnimModelComponent>().SetDirection(doctor.GetComponent<BehaviorDoctor>().GetInteractionOrientation(patient));
                    patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }
                SwitchState(STATE_DOCTOR_START_TALKING);
            }
        }

        public void UpdateStateDoctorStartTalking()
        {
            // After more than 5 s, the patient is silenced and the doctor states the treatment.
            if (m_stateData.m_timeInState > 5.0f)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

                SilenceCharacter(patient);
                ProcedureComponent patientProcedure = patient.GetComponent<ProcedureComponent>();
                // The bubble icon comes from the last entry of m_activeTreatmentStates, so that
                // list must not be empty; after SwitchToNextTreatment in the stop state, this
                // reads whichever entry is last at that point.
                SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", patientProcedure.m_state.m_procedureQueue.m_activeTreatmentStates[patientProcedure.m_state.m_procedureQueue.m_activeTreatmentStates.Count - 1].m_treatment.Entry.IconIndex, -1.0f);

                // A bedside doctor loops stand_wait; a seated doctor queues the procedure's
                // sitting-in animation followed by its looping sitting idle.
                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
                } 
                else
                {
                    doctor.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIn, false, true);
                    doctor.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameIdle, true, false);
                }
                SwitchState(STATE_DOCTOR_STOP_TALKING);
            }
        }

        public void UpdateStateDoctorStopTalking()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            ProcedureComponent patientProcedure = patient.GetComponent<ProcedureComponent>();

            // After more than 5 s, the doctor ends this treatment's talk and earns the tweakable
            // treatment skill points for the procedure's required qualifications.
            if (m_stateData.m_timeInState > 5.0f)
            {
                // Show anim for "procedure finished"
                if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
                }
                else
                {
                    // Only the seated path queues the procedure's sitting-out animation; the
                    // bedside path replays stand_wait.
                    doctor.GetComponent<AnimModelComponent>().QueueAnimation(m_stateData.GetProcedure().AnimationSetupSitting.AnimationNameOut, false, true);
                }
                
                SilenceCharacter(doctor);
                
                doctor.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_TREATMENT_SKILL_POINTS").Value);
                  
                // Consecutive prescriptions are chained: the next one is switched in and the talk
                // restarts. Two prescriptions queued in a row therefore run the start and stop
                // pair twice, each awarding skill points, before DOCTOR_FINISHED.
                if (patientProcedure.GetNextTreatmentType() == TreatmentType.PRESCRIPTION)
                {
                    patientProcedure.SwitchToNextTreatment(0);
                    SwitchState(STATE_DOCTOR_START_TALKING);
                }
                else
                {
                    SwitchState(STATE_DOCTOR_FINISHED);
                } 
            }
        }

        private void UpdateStateDoctorFinished()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

            // After more than 2 s, the patient receives BOREDOM_REDUCED carrying 10.0f.
            if (m_stateData.m_timeInState > 2.0f)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

                patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10.0f));

                EmployeeComponent employee = doctor.GetComponent<EmployeeComponent>();
                TileObject workChair = employee.GetWorkChair();
                // A doctor who has a work chair but is not sitting on it is returned to the
                // standing idle animation; with no chair, the current animation is left as it is.
                if( workChair != null && !doctor.GetComponent<WalkComponent>().IsSittingOn(workChair))
                {
                    doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }

                // The finish message is sent while Doctor is still set; clearing it afterwards
                // detaches the doctor from the scene before the script goes back to IDLE.
                SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                m_stateData.m_procedureScene.Doctor = null;
                SwitchState(STATE_IDLE);
            }
        }

        /// <summary>
        /// Only IDLE counts as finished; every other state reports the script as running.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
