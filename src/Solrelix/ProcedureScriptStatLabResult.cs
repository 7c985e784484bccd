/*
 * Runs a scripted hand-over of lab results. The lab specialist walks out of their home room
 * towards the patient, and the two exchange timed lines. The patient then walks to the
 * specialist's standing position and receives the results. Activate issues the first walk and sets
 * SPECIALIST_WALKING; each ScriptUpdate adds the frame time to m_timeInState and runs the handler
 * for the current state, and each handler calls SwitchState once its wait or movement condition is
 * met. The specialist's Behavior is overridden in Activate and handed back only in the last step,
 * after the patient's lab procedures are finished and the links between the two are cleared.
 */
using UnityEngine;
using System;
using System.Linq;
using Object = UnityEngine.Object;
using GLib;


namespace Solrelix
{
    public class ProcedureScriptStatLabResult : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_SPECIALIST_WALKING = "SPECIALIST_WALKING";
        public const string STATE_SPECIALIST_WALKING_EXTRA_STEP = "SPECIALIST_WALKING_EXTRA_STEP";
        public const string STATE_SPECIALIST_SPEAKING = "SPECIALIST_SPEAKING";
        public const string STATE_PATIENT_SPEAKING = "PATIENT_SPEAKING";
        public const string STATE_PATIENT_WALKING = "PATIENT_WALKING";
        public const string STATE_TAKING_RESULTS = "TAKING_RESULTS ";

        public override void ScriptUpdate(float deltaTime)
        {
            // Accumulates time spent in the current state; the extra-step and speaking handlers
            // compare it against their wait thresholds.
            m_stateData.m_timeInState += deltaTime;

            // Possible that the employee died or was removed from the map in response to the first LogError
            //  Try to recover by aborting the script
            if(m_stateData.m_procedureScene.EmployeeCharacter == null && m_stateData.m_state != STATE_IDLE)
            {
                m_stateData.m_procedureScene.m_patient.GetEntity().LogError("Cleared a broken employee in ProcedureScriptStatLabResult");
                // With the state set to IDLE, none of the branches below match, so nothing else
                // runs this tick and IsIdle reports true.
                SwitchState(STATE_IDLE);
            }

            // This check stands apart from the else-if chain below, so when the walking handler
            // moves to SPECIALIST_WALKING_EXTRA_STEP, the extra-step handler also runs on the same
            // tick.
            if(m_stateData.m_state == STATE_SPECIALIST_WALKING)
            {
                UpdateStateSpecialistWalking();
            }
            if(m_stateData.m_state == STATE_SPECIALIST_WALKING_EXTRA_STEP)
            {
                UpdateStateSpecialistWalkingExtraStep();
            }
            else if(m_stateData.m_state == STATE_SPECIALIST_SPEAKING)
            {
                UpdateStateSpecialistSpeaking();
            }
            else if(m_stateData.m_state == STATE_PATIENT_SPEAKING)
            {
                UpdateStatePatientSpeaking();
            }
            else if(m_stateData.m_state == STATE_PATIENT_WALKING)
            {
                UpdateStatePatientWalking();
            }
            else if(m_stateData.m_state == STATE_TAKING_RESULTS)
            {
                UpdateStateSampleTakingResults();
            }
        }

        public override void Activate()
        {
            Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Takes the specialist out of their own Behavior until the CANCEL message sent in
            // UpdateStateSampleTakingResults.
            labSpecialistEntity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            labSpecialistEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_PRESCRIPTION", 4.0f);
            // The destination is read once, from the patient's tile and floor at activation, and
            // is not refreshed while walking.
            labSpecialistEntity.GetComponent<WalkComponent>().SetDestination(patientEntity.GetComponent<WalkComponent>().GetCurrentTile(),
                                                                        patientEntity.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
            SwitchState(STATE_SPECIALIST_WALKING);
        }

        /// <summary>
        /// Waits only until the specialist's current room differs from their home room, not until
        /// the walk to the patient ends; the extra step then stops them shortly after leaving.
        /// </summary>
        private void UpdateStateSpecialistWalking()
        {
            Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            Room homeRoom = labSpecialistEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(labSpecialistEntity.GetComponent<WalkComponent>());

            if(homeRoom != currentRoom)
            {
                SwitchState(STATE_SPECIALIST_WALKING_EXTRA_STEP);
            }
        }

        private void UpdateStateSpecialistWalkingExtraStep()
        {
            Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            // Lets the specialist keep walking for just over 0.2 s after leaving the home room,
            // then stops them there and starts the call to the patient.
            if(m_stateData.m_timeInState > 0.2f)
            {
                labSpecialistEntity.GetComponent<WalkComponent>().Stop();
                labSpecialistEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                labSpecialistEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_NEXT", -1.0f);
                labSpecialistEntity.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_NEXT");
                SwitchState(STATE_SPECIALIST_SPEAKING);
            }
        }

        private void UpdateStateSpecialistSpeaking()
        {
            // After more than 3 s of the specialist's call, the patient answers and the
            // specialist's bubble is cleared.
            if(m_stateData.m_timeInState > 3.0f)
            {
                Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

                // Specialist finish
                SpeakCharacter(patientEntity, "DIALOGUE_PATIENT_STATEMENT","BUBBLE_NEXT", -1.0f);
                labSpecialistEntity.GetComponent<SpeechComponent>().HideBubble();

                SwitchState(STATE_PATIENT_SPEAKING);
            }
        }

        private void UpdateStatePatientSpeaking()
        {
            if(m_stateData.m_timeInState > 3.0f)
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

                // Patient finish

                // Show prescription here
                patientEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_PRESCRIPTION", 4.0f);

                Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                // The patient goes to the specialist's standing interaction position on the
                // specialist's floor, so the exchange takes place where the specialist was
                // stopped.
                patientEntity.GetComponent<WalkComponent>().SetDestination(labSpecialistEntity.GetComponent<BehaviorLabSpecialist>().GetStandingInteractionPosition(),
                                                                        labSpecialistEntity.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                SwitchState(STATE_PATIENT_WALKING);
            }
        }

        private void UpdateStatePatientWalking()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

            // IsBusy going false marks arrival; the patient is stopped and idled before both
            // characters are turned to face each other.
            if(!patientEntity.GetComponent<WalkComponent>().IsBusy())
            {
                patientEntity.GetComponent<WalkComponent>().Stop();

                patientEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                labSpecialistEntity.GetComponent<AnimModelComponent>().SetDirection(patientEntity.GetComponent<BehaviorPatient>().GetInteractionOrientation(labSpecialistEntity));
                patientEntity.GetComponent<AnimModelComponent>().SetDirection(patientEntity.GetComponent<BehaviorPatient>().GetInteractionOrientationSelf(labSpecialistEntity));
                // Played without looping, so the specialist's AnimModelComponent can turn idle
                // when it ends, which is what the next state waits for.
                labSpecialistEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_doc_give_receipt", false);

                SwitchState(STATE_TAKING_RESULTS);
            }
        }

        private void UpdateStateSampleTakingResults()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();

            // Waits for the receipt animation to end before finishing the patient's lab
            // procedures.
            if(labSpecialistEntity.GetComponent<AnimModelComponent>().IsIdle())
            {
                patientEntity.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();

                // Both links are cleared before the override is cancelled, so the specialist's
                // Behavior is handed back with no current patient.
                labSpecialistEntity.GetComponent<BehaviorLabSpecialist>().CurrentPatient = null;
                patientEntity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist = null;

                labSpecialistEntity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                SwitchState(STATE_IDLE);
            }
        }

        /// <summary>
        /// Only IDLE counts as finished; every other state value, known or not, reports the script
        /// as running.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
