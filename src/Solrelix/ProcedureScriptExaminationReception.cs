/*
 * Runs a reception interview as a loop of turns between nurse and patient. Activate turns both
 * characters toward each other, puts the nurse under script control and starts a nurse question.
 * Each NURSE_TALKING turn either ends the interview, when no unknown complained-about symptom
 * remains, or hands over to PATIENT_TALKING. PATIENT_TALKING reveals at most one such symptom
 * after QUESTION_TIME and returns to the nurse. Turns alternate until the unknown count reaches
 * zero.
 */
using GLib;
namespace Solrelix
{
    /// <summary>
    /// Script prompts interview already in reception as procedure instead of interview-action.
    /// </summary>
    public class ProcedureScriptExaminationReception : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_NURSE_TALKING = "NURSE_TALKING";
        public const string STATE_PATIENT_TALKING = "PATIENT_TALKING";

        /// <summary>
        /// Base length of a turn. The nurse's turn shrinks with skill; the patient's turn always
        /// lasts this long.
        /// </summary>
        private const float QUESTION_TIME = 2;
        
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;
            if (m_stateData.m_state == STATE_NURSE_TALKING) {
                UpdateStateNurseTalking();
            } else if (m_stateData.m_state == STATE_PATIENT_TALKING) {
                UpdateStatePatientTalking();
            }
        }

        /// <summary>
        /// The nurse's question bubble has duration -1, so it stays up until a later turn calls
        /// HideBubble.
        /// </summary>
        public override void Activate() {
            Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
            Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
            SwitchState(STATE_NURSE_TALKING);
            patientEntity.GetComponent<AnimModelComponent>().SetDirection(nurse.GetComponent<BehaviorNurse>().GetInteractionOrientation(patientEntity));
            nurse.GetComponent<AnimModelComponent>().SetDirection(nurse.GetComponent<BehaviorNurse>().GetInteractionOrientationSelf(patientEntity));

            nurse.GetComponent<Behavior>().ReceiveMessage(
                new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT)
                );
            nurse.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
            nurse.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
            patientEntity.GetComponent<SpeechComponent>().HideBubble();
            patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.UpdatePossibleDiagnoses(patientEntity, true);
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// The nurse waits QUESTION_TIME minus 0.2 times the receptionist skill. Skill 0 gives 2 s
        /// and skill 5 gives 1 s; at skill 10 or more the threshold is zero or below, so any
        /// accumulated time passes.
        /// </summary>
        private void UpdateStateNurseTalking() {
            float nurseSkillLevel = m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_RECEPTIONIST");
            BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            if (m_stateData.m_timeInState > QUESTION_TIME - 0.2f * nurseSkillLevel) {
                Entity employee = m_stateData.m_procedureScene.Nurse.GetEntity();
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0) {
                    if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON")) {
                        employee.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                    }
                    patient.GetComponent<PerkComponent>().RevealAllPerks(patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }
                // Finish path: the nurse is released, the patient's priority becomes its worst
                // known hazard, the patient is marked finished at reception and EXM_INTERVIEW is
                // scheduled. Perk modifiers are applied only on this path.
                if (patientBehavior.m_state.m_medicalCondition.GetNumberOfUnknownComplainedAboutSymptoms() == 0) {
                    SwitchState(STATE_IDLE);
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(
                        new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT)
                        );
                    BehaviorPatient behavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                    behavior.m_state.m_priority = behavior.GetWorstKnownHazard();
                    behavior.m_state.m_finishedAtReception = true;
                    behavior.ScheduleExamination(Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW"));
                    CheckPerkModifiers(patient, employee);
                } else {
                    // Symptoms are still unknown, so the patient answers; the nurse's bubble is
                    // hidden for the patient's turn.
                    SwitchState(STATE_PATIENT_TALKING);
                    m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", -1f);
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                }
            }
        }

        /// <summary>
        /// After the patient's turn, one symptom is revealed and the possible diagnoses are
        /// refreshed before the count is read. The nurse then shows an exclamation when nothing is
        /// left to ask, or a question otherwise.
        /// </summary>
        private void UpdateStatePatientTalking() {
            if (m_stateData.m_timeInState > QUESTION_TIME) {
                TryToResolveASymptom();
                BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                SwitchState(STATE_NURSE_TALKING);
                patientBehavior.m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_stateData.m_procedureScene.m_patient.GetEntity(), true);
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                if (patientBehavior.m_state.m_medicalCondition.GetNumberOfUnknownComplainedAboutSymptoms() == 0) {
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_EXCLAMATION", -1f);
                } else {
                    m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
                }
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
            }
        }

        /// <summary>
        /// Looks only at the first GetSpawnedSymptomCount entries and unhides the first one that is
        /// hidden and that the patient knows and complains about. Returns false when no entry
        /// matches.
        /// </summary>
        public bool TryToResolveASymptom()
        {
            BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            for (int i = 0; i < patientBehavior.m_state.m_medicalCondition.GetSpawnedSymptomCount(); i++)
            {
                Symptom symptom = patientBehavior.m_state.m_medicalCondition.m_symptoms[i];
                if (symptom.m_hidden && symptom.m_patientKnowsAndComplains)
                {
                    patientBehavior.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
                    return true;
                }
            }
            return false;
        }

    }
}
