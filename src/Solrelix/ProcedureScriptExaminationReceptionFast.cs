/*
 * Runs a nurse's reception interview with a patient as a small state machine that ScriptUpdate
 * advances once per call. Activate takes the nurse over with an override message. It then either
 * starts the questioning at once or waits in NURSE_GOING_TO_WORKSPACE until the nurse reaches her
 * workplace. The states then run nurse talking, patient talking, nurse deciding and back to idle,
 * and each step fires once m_timeInState passes a threshold. The question-time and
 * symptoms-uncovered params carry results between states, and the final state sends the cancel
 * message that pairs with Activate's override.
 */
using GLib;

namespace Solrelix
{
    public class ProcedureScriptExaminationReceptionFast : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string NURSE_GOING_TO_WORKSPACE = "NURSE_GOING_TO_WORKSPACE";
        public const string STATE_NURSE_TALKING = "NURSE_TALKING";
        public const string STATE_PATIENT_TALKING = "PATIENT_TALKING";
        public const string STATE_NURSE_DECIDING = "NURSE_DECIDING";
        /// <summary>
        /// Base duration, in the same units as deltaTime. The patient-talking phase uses it
        /// directly; the nurse phases divide it by the nurse's efficiency.
        /// </summary>
        private const float QUESTION_TIME = 2f;
        /// <summary>
        /// Param slot for the efficiency-scaled question time. StartTalking writes it, and the
        /// nurse-talking and nurse-deciding states read it.
        /// </summary>
        private const int PARAM_QUESTION_TIME = 0;
        /// <summary>
        /// Param slot holding how many symptoms ResolveComplainedAboutHazardousSymptoms revealed
        /// during the patient-talking phase.
        /// </summary>
        public const int PARAM_SYMPTOMS_UNCOVERED = 1;

        public override void ScriptUpdate(float deltaTime)
        {
            // Time accumulates on every call, including while idle, so each state's threshold is
            // compared against this running value.
            m_stateData.m_timeInState += deltaTime;

            // Sanity check
            if (m_stateData.m_procedureScene.Nurse.GetEntity() == null && m_stateData.m_state != STATE_IDLE)
            {
                // The nurse entity is gone while the script is active, so the error is logged on
                // the patient's entity and the script drops to idle, which the dispatch below
                // ignores.
                m_stateData.m_procedureScene.m_patient.GetEntity().LogError("Cleared a broken employee in ProcedureScriptExaminationReceptionFast");
                SwitchState(STATE_IDLE);
            }

            // Only these four states do work; IDLE and any other value fall through and do
            // nothing.
            if (m_stateData.m_state == NURSE_GOING_TO_WORKSPACE) UpdateStateNurseGoingToWorkspace();
            else if (m_stateData.m_state == STATE_NURSE_TALKING) UpdateStateNurseTalking();
            else if (m_stateData.m_state == STATE_PATIENT_TALKING) UpdateStatePatientTalking();
            else if (m_stateData.m_state == STATE_NURSE_DECIDING) UpdateStateNurseDeciding();
        }

        public override void Activate()
        {
            // The nurse's behavior is overridden for the whole interview. UpdateStateNurseDeciding
            // sends the matching cancel message when the interview ends.
            m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

            //start interviewing
            if (m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().IsAtWorkplace(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>()))
            {
                StartTalking();
            }
            else
            {
                GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                // While the nurse walks back, the patient is turned toward the nurse's interaction
                // orientation and left standing idle.
                patient.GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().GetInteractionOrientation(m_stateData.m_procedureScene.m_patient.GetEntity()));
                patient.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                SwitchState(NURSE_GOING_TO_WORKSPACE);
            }
        }

        private void StartTalking()
        {
            GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            // Question time shrinks as efficiency grows: efficiency 0.5 gives 2 / 0.5 = 4, and
            // efficiency 2 gives 1.
            SetParam(PARAM_QUESTION_TIME, QUESTION_TIME / m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().m_state.m_efficiency);

            //turn both to face each other
            patient.GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().GetInteractionOrientation(m_stateData.m_procedureScene.m_patient.GetEntity()));
            m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<AnimModelComponent>().SetDirection(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().GetInteractionOrientationSelf(m_stateData.m_procedureScene.m_patient.GetEntity()));

            m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1f);
            m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
            patient.GetComponent<SpeechComponent>().HideBubble();

            // Possible diagnoses are rebuilt before any symptom is uncovered.
            // UpdateStatePatientTalking rebuilds them again afterwards.
            patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient, true);

            SwitchState(STATE_NURSE_TALKING);
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        private void UpdateStateNurseGoingToWorkspace()
        {
            // Polled on every update; the interview starts the first time the nurse is found at
            // her workplace.
            if (m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().IsAtWorkplace(m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>()))
            {
                StartTalking();
            }
            else if (m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState != NurseState.GoingToWorkplace)
            {
                // Sanity check
                m_stateData.m_procedureScene.Nurse.GetEntity().LogWarning("Not at workplace, not going to workplace");
                // The nurse is neither at the workplace nor heading there, so she is sent there
                // again, and this state keeps polling.
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<BehaviorNurse>().GoToWorkplace();
            }
        }

        private void UpdateStateNurseTalking()
        {
            // l is the receptionist skill level, or -5 without the skill, and it shifts the
            // threshold by -0.2 * l. With a question time of 2, an unskilled nurse waits 2 + 1 =
            // 3, while skill level 3 gives 2 - 0.6 = 1.4.
            float l = m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().HasSkill("SKILL_NURSE_SPEC_RECEPTIONIST") ? m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_RECEPTIONIST") : -5f;
            if (m_stateData.m_timeInState > GetParam(PARAM_QUESTION_TIME) - 0.2f * l)
            {
                // Perk People person reveals hidden perks of people
                GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
                GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                // The perk only acts when the patient still has hidden perks. The nurse's own perk
                // is revealed only if it is still hidden, and the patient's bookmark flag is
                // passed through to RevealAllPerks.
                if (nurse.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
                {
                    if (nurse.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                        nurse.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                    patient.GetComponent<PerkComponent>().RevealAllPerks(patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }

                // Now patient gets to talk.
                SwitchState(STATE_PATIENT_TALKING);
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", -1f);
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();

                // Train skill
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_RECEPTIONIST", 5, true);
            }
        }

        private void UpdateStatePatientTalking()
        {
            // The patient's answer lasts the fixed base time, unaffected by the nurse's efficiency
            // or skill.
            if (m_stateData.m_timeInState > QUESTION_TIME)
            {
                // Resolve complained symptoms
                SetParam(PARAM_SYMPTOMS_UNCOVERED, ResolveComplainedAboutHazardousSymptoms());

                // Symptoms are resolved first, so the priority taken from the worst known hazard
                // includes the symptoms just revealed.
                GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                BehaviorPatient bPatient = patient.GetComponent<BehaviorPatient>();

                // Decide triage value
                bPatient.m_state.m_priority = bPatient.GetWorstKnownHazard();
                bPatient.m_state.m_finishedAtReception = true;
                // The interview examination is looked up by its database ID and scheduled for the
                // patient.
                GameDBExamination dbExamination = Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW");
                bPatient.ScheduleExamination(dbExamination);

                // Re-create most likely diagnoses after symptoms are uncovered
                bPatient.m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient, true);
                patient.GetComponent<SpeechComponent>().HideBubble();
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_EXCLAMATION", -1f);
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
                SwitchState(STATE_NURSE_DECIDING);
            }
        }

        private void UpdateStateNurseDeciding()
        {
            // This decision pause reuses the efficiency-scaled question time, without the skill
            // adjustment used while talking.
            if (m_stateData.m_timeInState > GetParam(PARAM_QUESTION_TIME))
            {
                // Releases the override taken in Activate before applying perk modifiers. The
                // script then returns to idle and stays there until it is activated again.
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                CheckPerkModifiers(m_stateData.m_procedureScene.m_patient.GetEntity(), m_stateData.m_procedureScene.Nurse.GetEntity());
                m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                SwitchState(STATE_IDLE);
            }
        }

        /// <summary>
        /// Walks only the first GetSpawnedSymptomCount entries of the symptom list and counts the
        /// hidden symptoms it reveals. The branches are tested in order, so a complained symptom at
        /// or above the reception hazard level is always revealed and never reaches the random
        /// rolls.
        /// </summary>
        public int ResolveComplainedAboutHazardousSymptoms()
        {
            int symptomsUncoveredCount = 0;
            BehaviorPatient bPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            for (int i = 0; i < bPatient.m_state.m_medicalCondition.GetSpawnedSymptomCount(); ++i)
            {
                Symptom symptom = bPatient.m_state.m_medicalCondition.m_symptoms[i];
                // A complained symptom below the reception level falls to the later branches,
                // where only Low or High-and-above hazards get a chance roll.
                if (symptom.m_hidden && symptom.m_symptom.Entry.Hazard >= BehaviorPatient.HAZARD_LEVEL_FOR_RECEPTION && symptom.m_patientKnowsAndComplains)
                {
                    bPatient.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
                    ++symptomsUncoveredCount;
                }
                else if (symptom.m_hidden && symptom.m_symptom.Entry.Hazard == SymptomHazard.Low && UnityEngine.Random.Range(0f, 1f) <= 0.8f)
                {
                    // usually handle low hazard
                    bPatient.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
                    // A hidden Low-hazard symptom is revealed when the roll is at most 0.8, about
                    // four times in five.
                    ++symptomsUncoveredCount;
                }
                else if (symptom.m_hidden && symptom.m_symptom.Entry.Hazard >= SymptomHazard.High && UnityEngine.Random.Range(0f, 1f) <= 0.1f)
                {
                    // Might accidentally handle high hazard also in these rare cases.
                    bPatient.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
                    // A hidden High-or-above symptom that did not qualify for the first branch is
                    // revealed when the roll is at most 0.1.
                    ++symptomsUncoveredCount;
                }
            }
            // The count covers all three branches. UpdateStatePatientTalking stores it in
            // PARAM_SYMPTOMS_UNCOVERED.
            return symptomsUncoveredCount;
        }
    }
}
