/*
 * Runs a patient's medicine purchase as a state machine built like the gift shop script, with the
 * lab specialist as pharmacist and m_procedureScene.m_patient as buyer. Activate reserves the
 * pharmacist and walks the patient to it, and each ScriptUpdate advances the state timer and runs
 * the current handler. After the question, the patient shows a randomly picked pills or
 * prescription bubble. The pharmacist may fetch from a random drug shelf and return to its work
 * chair. The final step calls Pay with the receipt pill price only if the patient should pay, then
 * restores the pharmacist's behaviour and applies perk modifiers.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    public class DLCProcedureScriptPharmacy : ProcedureScript
    {
        /// <summary>
        /// State names compared in ScriptUpdate. Dispatch only needs them to differ from each other
        /// within this class. STATE_PHARMACIST_USING_OBJECT and STATE_PHARMACIST_GOING_TO_WORKPLACE
        /// carry the same string values as the gift shop's vendor states.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_PATIENT_GOING_TO_PHARMACIST = "PATIENT_GOING_TO_PHARMACIST";
        public const string STATE_PHARMACIST_QUESTION = "PHARMACIST_QUESTION";
        public const string STATE_PATIENT_WISH = "PATIENT_WISH";
        public const string STATE_PHARMACIST_GOING_USE_OBJECT = "PHARMACIST_GOING_USE_OBJECT";
        public const string STATE_PHARMACIST_USING_OBJECT = "VENDOR_USING_OBJECT";
        public const string STATE_PHARMACIST_GOING_TO_WORKPLACE = "VENDOR_GOING_TO_WORKPLACE";
        public const string STATE_PHARMACIST_PRESCRIPTION = "PHARMACIST_PRESCRIPTION";

        /// <summary>
        /// Base wait. The pharmacology spec skill shortens the question and prescription waits by
        /// 0.2 per level, while the wish wait stays fixed.
        /// </summary>
        private const float QUESTION_TIME = 2f;
        /// <summary>
        /// Slot in m_procedureScene.m_equipment that holds the drug shelf chosen in the wish step.
        /// </summary>
        private const int PHARMACY_SHELF = 0;

        //-----------------------------------------------------------------------------------

        public DLCProcedureScriptPharmacy()
        {
        }

        //-----------------------------------------------------------------------------------

        public override void ScriptUpdate(float deltaTime)
        {
            // Accumulated before dispatch. The question, wish and prescription steps compare it
            // with their thresholds.
            m_stateData.m_timeInState += deltaTime;

            // Only one handler runs per update. A state switched to inside a handler first runs on
            // the following update.
            if(m_stateData.m_state == STATE_PATIENT_GOING_TO_PHARMACIST)
            {
                UpdateStatePatientGoingToPharmacist();

            }
            else if(m_stateData.m_state == STATE_PHARMACIST_QUESTION)
            {
                UpdateStatePharmacistQuestion();

            }
            else if(m_stateData.m_state == STATE_PATIENT_WISH)
            {
                UpdateStatePatientWish();

            }
            else if (m_stateData.m_state == STATE_PHARMACIST_GOING_USE_OBJECT)
            {
                UpdateStatePharmacistGoingToUseObject();

            }
            else if(m_stateData.m_state == STATE_PHARMACIST_USING_OBJECT)
            {
                UpdateStatePharmacistUsingObject();

            }
            else if(m_stateData.m_state == STATE_PHARMACIST_GOING_TO_WORKPLACE)
            {
                UpdateStatePharmacistGoingToWorkplace();

            }
            else if(m_stateData.m_state == STATE_PHARMACIST_PRESCRIPTION)
            {
                UpdateStatePharmacistPrescription();
            }
        }

        //-----------------------------------------------------------------------------------

        public override void Activate()
        {
            // Both the lab specialist and the patient must exist here, since each is used
            // directly. The patient is reserved onto the pharmacist, and the override message
            // pairs with the cancel message sent in the prescription step.
            Entity pharmacist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            
            pharmacist.GetComponent<EmployeeComponent>().SetReserved("DLC_ADMIN_CONTROL_PROCEDURE_PHARMACY", patient);
            pharmacist.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            Vector2i walkDest = pharmacist.GetComponent<Behavior>().GetInteractionPosition();
            // The patient walks to the pharmacist's interaction position on the pharmacist's
            // floor. The next step polls until that walk ends.
            patient.GetComponent<WalkComponent>().SetDestination(walkDest, pharmacist.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

            SwitchState(STATE_PATIENT_GOING_TO_PHARMACIST);
        }

        //-----------------------------------------------------------------------------------

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStatePatientGoingToPharmacist()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

            // Polled until the patient's walk finishes. The pharmacist is checked only then; if it
            // is null, the script ends in STATE_IDLE with a warning and does nothing more this
            // update.
            if (!patient.GetComponent<WalkComponent>().IsBusy())
            {
                Entity pharmacist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                if (pharmacist == null)
                {
                    SwitchState(STATE_IDLE);
                    LogWarning("Patient with no pharmacist, interrupting buying medicine ");

                    return;
                }

                // Both characters turn to face each other using BehaviorLabSpecialist
                // orientations. The pharmacist opens with a question bubble and a staff line, and
                // the patient's bubble is cleared.
                patient.GetComponent<AnimModelComponent>().SetDirection(pharmacist.GetComponent<BehaviorLabSpecialist>().GetInteractionOrientation(patient));
                pharmacist.GetComponent<AnimModelComponent>().SetDirection(pharmacist.GetComponent<BehaviorLabSpecialist>().GetInteractionOrientationSelf(patient));

                pharmacist.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION");
                pharmacist.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");

                patient.GetComponent<SpeechComponent>().HideBubble();

                SwitchState(STATE_PHARMACIST_QUESTION);
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStatePharmacistQuestion()
        {
            float specSkillLevel = m_stateData.m_procedureScene.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY");
            // The wait shrinks with pharmacology skill. At level 5 it is 2 - 1.0 = 1.0. At level
            // 10 or more it is zero or less, so any positive accumulated time passes.
            if(m_stateData.m_timeInState > QUESTION_TIME - 0.2f * specSkillLevel)
            {
                Entity pharmacist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

                // A pharmacist with PERK_PEOPLE_PERSON reveals the patient's perks, but only when
                // the patient has at least one hidden perk. The pharmacist's own perk is revealed
                // too if it is still hidden. RevealAllPerks receives whether the patient is
                // bookmarked.
                if (pharmacist.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
                {
                    if (pharmacist.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
                    {
                        pharmacist.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
                    }

                    patient.GetComponent<PerkComponent>().RevealAllPerks(patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }

                // The integer Random.Range(0, 100) gives 0 to 99. So 51 to 99 (49 of 100 values)
                // show the pills bubble and 0 to 50 (51 of 100) show the prescription bubble. The
                // roll only picks the bubble and is not stored.
                var randomAllergy = Random.Range(0, 100);
                if(randomAllergy > 50)
                {
                    patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_PILLS");
                }
                else
                {
                    patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_PRESCRIPTION");
                }
                patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");

                pharmacist.GetComponent<SpeechComponent>().HideBubble();

                SwitchState(STATE_PATIENT_WISH);
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStatePatientWish()
        {
            // Fixed wait of QUESTION_TIME while the patient's bubble is shown, independent of
            // skill.
            if(m_stateData.m_timeInState > QUESTION_TIME)
            {
                Entity pharmacist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                Room pharmacistRoom = MapScriptInterface.Instance.GetRoomAt(pharmacist.GetComponent<WalkComponent>());

                // Searches only the pharmacist's current room, for objects tagged ui_drug_shelf
                // that staff may access.
                List<TileObject> pharmacyShelf = MapScriptInterface.Instance.FindAllObjectWithTags(pharmacistRoom, new string[] { "ui_drug_shelf" }, AccessRights.STAFF, false);
                if(pharmacyShelf != null && pharmacyShelf.Count > 0)
                {
                    // One shelf is picked at random, with the upper bound excluded, and stored in
                    // the equipment slot. It is reserved for the pharmacist's UseComponent, and
                    // the pharmacist walks to its default use position on its floor.
                    m_stateData.m_procedureScene.m_equipment[PHARMACY_SHELF] = pharmacyShelf[Random.Range(0, pharmacyShelf.Count)];
                    pharmacist.GetComponent<UseComponent>().ReserveObject(m_stateData.m_procedureScene.m_equipment[PHARMACY_SHELF].GetEntity());

                    pharmacist.GetComponent<WalkComponent>().SetDestination(m_stateData.m_procedureScene.m_equipment[PHARMACY_SHELF].GetEntity().GetDefaultUsePosition(), 
                        m_stateData.m_procedureScene.m_equipment[PHARMACY_SHELF].GetEntity().GetFloorIndex(), MovementType.WALKING);

                    Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                    patient.GetComponent<SpeechComponent>().HideBubble();
                    SwitchState(STATE_PHARMACIST_GOING_USE_OBJECT);
                }
                else
                {
                    // With no shelf, the fetch trip is skipped. Both characters show happy bubbles
                    // for 5, the pharmacist speaks, and the script goes straight to the
                    // prescription step.
                    m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().HideBubble();

                    Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                    pharmacist.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5f);
                    patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5f);

                    pharmacist.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
                    SwitchState(STATE_PHARMACIST_PRESCRIPTION);
                }
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStatePharmacistGoingToUseObject()
        {
            Entity pharmacist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            // The pharmacist is checked before use here. If it is missing, the script logs an
            // error and ends in STATE_IDLE without the prescription step or any payment.
            if (pharmacist == null)
            {
                Debug.LogError("Pharmacist doesn't exist in the middle of pharmacy script, cancelling.");
                SwitchState(STATE_IDLE);
                return;
            }
            // Once the pharmacist reaches the shelf, it is used once. The next step polls
            // UseComponent until that use ends.
            if (!pharmacist.GetComponent<WalkComponent>().IsBusy())
            {
                pharmacist.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

                SwitchState(STATE_PHARMACIST_USING_OBJECT);
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStatePharmacistUsingObject()
        {
            Entity pharmacist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
            if (!pharmacist.GetComponent<UseComponent>().IsBusy())
            {
                // With a work chair, the pharmacist walks back and sits first. Without one, the
                // script goes straight to the prescription step and skips the workplace step's
                // closing bubbles and dialogue.
                TileObject workChair = pharmacist.GetComponent<EmployeeComponent>().GetWorkChair();
                if (workChair != null)
                {
                    pharmacist.GetComponent<WalkComponent>().GoSit(workChair, MovementType.WALKING);
                    SwitchState(STATE_PHARMACIST_GOING_TO_WORKPLACE);
                }
                else
                {
                    SwitchState(STATE_PHARMACIST_PRESCRIPTION);
                }
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStatePharmacistGoingToWorkplace()
        {
            Entity pharmacist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();

            // Runs only after the pharmacist is seated. It shows the same closing bubbles and
            // dialogue as the wish step's no-shelf branch.
            if (!pharmacist.GetComponent<WalkComponent>().IsBusy())
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                patient.GetComponent<SpeechComponent>().HideBubble();
                pharmacist.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5f);
                patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5f);

                pharmacist.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");

                SwitchState(STATE_PHARMACIST_PRESCRIPTION);
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStatePharmacistPrescription()
        {
            float specSkillLevel = m_stateData.m_procedureScene.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY");

            // Same skill-scaled wait as the question step, measured from entering this state.
            if (m_stateData.m_timeInState > QUESTION_TIME - 0.2f * specSkillLevel)
            {
                Entity pharmacist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                BehaviorPatient pb = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

                // Skill points, payment, sound and notification all depend on ShouldPatientPay. A
                // patient who should not pay still finishes, but the pharmacist then earns no
                // points; in the gift shop, points follow any completed sale.
                if (pb.ShouldPatientPay()) 
                {
                    pharmacist.GetComponent<EmployeeComponent>().AddSkillPoints("DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAIN_SKILL_POINTS").Value, true);
                    // The amount is the receipt pill price from the patient's ProcedureComponent,
                    // not a fixed tweakable as in the gift shop.
                    int totalPrice = patient.GetComponent<ProcedureComponent>().GetReceiptPillsPrice();
                    Department adminDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));

                    // Payment happens only when an administrative department exists. The sound and
                    // notification play either way.
                    if (adminDepartment != null)
                    {
                        adminDepartment.Pay(totalPrice, PaymentCategory.INSURANCE_CLINIC, patient);
                    }

                    pb.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_PAYS", SoundEventCategory.SFX, 1f, 0f, true, false);

                    if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value)
                    {
                        // Shows the price above the patient in light green; for example, a price
                        // of 40 shows "$40".
                        NotificationManager.GetInstance().AddFloatingIngameNotification(patient, "$" + totalPrice, new Color(0.5f, 1f, 0.5f));
                    }
                }
                
                // Reached whether or not the patient paid. The state becomes idle, the
                // pharmacist's bubble clears, the override is cancelled, and CheckPerkModifiers
                // runs with the patient and pharmacist, all within this update.
                SwitchState(STATE_IDLE);
                pharmacist.GetComponent<SpeechComponent>().HideBubble();
                pharmacist.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));

                CheckPerkModifiers(patient, pharmacist);
            }
        }

        //-----------------------------------------------------------------------------------
    }
}
