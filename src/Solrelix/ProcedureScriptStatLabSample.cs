/*
 * Runs a scripted hand-over of a lab sample from the patient to the lab specialist. The specialist
 * walks out of the home room towards the patient, the two exchange timed lines, and the patient
 * then walks over and plays the give animation. Activate marks the patient's lab procedures as
 * being delivered, overrides the specialist's Behavior and starts the walk. ScriptUpdate
 * accumulates m_timeInState and runs the current state's handler, each of which calls SwitchState
 * when its condition is met. The final step applies perk modifiers, returns the specialist to
 * their Behavior with a sample-storing state, and goes back to IDLE.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using GLib;


namespace Solrelix
{
    public class ProcedureScriptStatLabSample : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_SPECIALIST_WALKING = "SPECIALIST_WALKING";
        public const string STATE_SPECIALIST_WALKING_EXTRA_STEP = "SPECIALIST_WALKING_EXTRA_STEP";
        public const string STATE_SPECIALIST_SPEAKING = "SPECIALIST_SPEAKING";
        public const string STATE_PATIENT_SPEAKING = "PATIENT_SPEAKING";
        public const string STATE_PATIENT_WALKING = "PATIENT_WALKING";
        public const string STATE_SAMPLE_DELIVERED = "SAMPLE_DELIVERED";

        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            // A deleted specialist forces IDLE, which matches none of the handlers below; each of
            // those handlers reads components from the specialist.
            if(m_stateData.m_procedureScene.m_labSpecialist.GetEntity() == null)
            {
                LogError("Lab specialist deleted in ProcedureScriptStatLabSample");
                SwitchState(STATE_IDLE);
            }

            // This check stands apart from the else-if chain below, so a switch to
            // SPECIALIST_WALKING_EXTRA_STEP is followed by that state's handler on the same tick.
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
            else if(m_stateData.m_state == STATE_SAMPLE_DELIVERED)
            {
                UpdateStateSampleDelivered();
            }
        }

        public override void Activate()
        {
            Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            // Marks the patient's lab procedures as being delivered before the specialist is sent
            // out.
            patientEntity.GetComponent<ProcedureComponent>().SwitchLabProceduresToBeingDelivered();

            labSpecialistEntity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            // Reads the icon of the first queued lab procedure's examination, so m_labProcedures
            // must hold at least one entry when Activate runs.
            int sampleBubbleIndex = patientEntity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures[0].GetEntity().m_state.m_examination.Entry.IconIndex;
            labSpecialistEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", sampleBubbleIndex, 4.0f);
            labSpecialistEntity.GetComponent<WalkComponent>().SetDestination(patientEntity.GetComponent<WalkComponent>().GetCurrentTile(),
                                                                        patientEntity.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
            SwitchState(STATE_SPECIALIST_WALKING);
        }

        private void UpdateStateSpecialistWalking()
        {
            Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            Room homeRoom = labSpecialistEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(labSpecialistEntity.GetComponent<WalkComponent>());

            // Waits only until the specialist's current room differs from their home room; the
            // extra step stops them shortly after they leave.
            if(homeRoom != currentRoom)
            {
                SwitchState(STATE_SPECIALIST_WALKING_EXTRA_STEP);
            }
        }

        private void UpdateStateSpecialistWalkingExtraStep()
        {
            Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            // Lets the specialist walk for just over 0.2 s past the home room, then stops them and
            // starts the call.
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
            // After more than 3 s of the call, the patient answers and the specialist's bubble is
            // hidden.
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
                int sampleBubbleIndex = patientEntity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures[0].GetEntity().m_state.m_examination.Entry.IconIndex;
                patientEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", sampleBubbleIndex, 4.0f);

                Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                // The patient walks to the specialist's standing interaction position, on the
                // specialist's floor.
                patientEntity.GetComponent<WalkComponent>().SetDestination(labSpecialistEntity.GetComponent<BehaviorLabSpecialist>().GetStandingInteractionPosition(),
                                                                        labSpecialistEntity.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                SwitchState(STATE_PATIENT_WALKING);
            }
        }

        private void UpdateStatePatientWalking()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

            // On arrival, both characters face each other and the patient, not the specialist,
            // plays the give animation.
            if(!patientEntity.GetComponent<WalkComponent>().IsBusy())
            {
                patientEntity.GetComponent<WalkComponent>().Stop();

                Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                labSpecialistEntity.GetComponent<AnimModelComponent>().SetDirection(patientEntity.GetComponent<BehaviorPatient>().GetInteractionOrientation(labSpecialistEntity));
                patientEntity.GetComponent<AnimModelComponent>().SetDirection(patientEntity.GetComponent<BehaviorPatient>().GetInteractionOrientationSelf(labSpecialistEntity));
                // Played without looping, so the patient's AnimModelComponent can turn idle when
                // it ends, which UpdateStateSampleDelivered waits for.
                patientEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_doc_give_receipt", false);

                SwitchState(STATE_SAMPLE_DELIVERED);
            }
        }

        private void UpdateStateSampleDelivered()
        {
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            if(patientEntity.GetComponent<AnimModelComponent>().IsIdle())
            {
                Entity labSpecialistEntity = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                // Perk modifiers are checked with both characters while the specialist is still
                // under this script's override.
                CheckPerkModifiers(patientEntity, labSpecialistEntity);

                labSpecialistEntity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                // Written after the cancel message, so any specialist state set while handling
                // that message is replaced by GoingToStoreSampleFromPatient.
                labSpecialistEntity.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState = LabSpecialistState.GoingToStoreSampleFromPatient;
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
