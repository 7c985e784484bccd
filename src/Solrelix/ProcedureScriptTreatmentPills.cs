/*
 * Scripts a nurse giving pills to a patient. The nurse walks to a reserved piece of equipment,
 * uses it once, then walks to the patient and faces them. After a short pause, the nurse returns
 * to their own Behavior and the patient shows a happy bubble. Activate overrides the nurse's
 * Behavior, reserves equipment 0 and starts the walk. Each ScriptUpdate adds the frame time to
 * m_timeInState and runs the one handler chosen by the current state. Transitions wait on the
 * nurse's WalkComponent or UseComponent reporting not busy, except the final talk, which waits on
 * time.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using GLib;


namespace Solrelix
{
    public class ProcedureScriptTreatmentPills : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_NURSE_GOING_TO_CABINET = "NURSE_GOING_TO_CABINET";
        public const string STATE_NURSE_USING_CABINET = "NURSE_USING_CABINET";
        public const string STATE_NURSE_GOING_TO_PATIENT = "NURSE_GOING_TO_PATIENT";
        public const string STATE_NURSE_TALKING = "NURSE_TALKING";

        public override void Activate()
        {
            // The nurse stays out of their own Behavior until UpdateStateNurseTalking sends the
            // CANCEL message.
            m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_PILLS", -1.0f);

            // Equipment 0 is both the walk target and the reserved object; the reservation is in
            // place before the UseComponent is activated in the next state.
            m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<WalkComponent>().
                SetDestination(GetEquipment(0).GetDefaultUsePosition(), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
            m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<UseComponent>().ReserveObject(GetEquipment(0));
            SwitchState(STATE_NURSE_GOING_TO_CABINET);
        }

        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            // A single else-if chain, so at most one handler runs per tick and IDLE runs none.
            if (m_stateData.m_state == STATE_NURSE_GOING_TO_CABINET)
            {
                UpdateStateNurseGoingToCabinet();
            }
            else if (m_stateData.m_state == STATE_NURSE_USING_CABINET)
            {
                UpdateStateNurseUsingCabinet();
            }
            else if (m_stateData.m_state == STATE_NURSE_GOING_TO_PATIENT)
            {
                UpdateStateNurseGoingToPatient();
            }
            else if (m_stateData.m_state == STATE_NURSE_TALKING)
            {
                UpdateStateNurseTalking();
            }
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        private void UpdateStateNurseGoingToCabinet()
        {
            // Once the walk is over, the nurse uses the equipment once, and the next state waits
            // for that use to end.
            if (!m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<WalkComponent>().IsBusy())
            {
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_NURSE_USING_CABINET);
            }
        }

        private void UpdateStateNurseUsingCabinet()
        {
            // When the use ends, the nurse heads for the patient's interaction position and the
            // pills bubble shown since Activate is hidden.
            if (!m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<UseComponent>().IsBusy())
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<WalkComponent>().SetDestination(patientEntity.GetComponent<BehaviorPatient>().GetInteractionPosition(),
                    patientEntity.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                SwitchState(STATE_NURSE_GOING_TO_PATIENT);
            }
        }

        private void UpdateStateNurseGoingToPatient()
        {
            // On arrival, the nurse and the patient are turned to face each other using the
            // patient's interaction orientations.
            if (!m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<WalkComponent>().IsBusy())
            {
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().
                    GetInteractionOrientation(m_stateData.m_procedureScene.Nurse.GetEntity()));
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().
                    GetInteractionOrientationSelf(m_stateData.m_procedureScene.Nurse.GetEntity()));
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true); 
                SwitchState(STATE_NURSE_TALKING);
            }
        }

        private void UpdateStateNurseTalking()
        {
            // After more than 2 s facing the patient, the nurse's Behavior is restored and the
            // patient shows a happy bubble; this script changes no procedure state on the patient.
            if (m_stateData.m_timeInState > 2.0f)
            {
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", -1.0f);
                SwitchState(STATE_IDLE);
            }
        }
    }
}
