/*
 * Runs a gift shop purchase as a state machine driven by ScriptUpdate. Activate reserves the
 * janitor entity as the vendor and sends the scene's main character, a visitor, walking to it.
 * Each update then adds to the state timer and runs the handler for the current state string. The
 * steps are: a question, the visitor's wish, an optional trip to a random gift machine in the
 * vendor's room and back to the work chair, then payment. Payment pays the gift price to the
 * administrative department, marks the gift as bought and sends the vendor the cancel-override
 * message. Entities are read again from m_stateData.m_procedureScene on each update.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    public class DLCProcedureScriptGiftShop : ProcedureScript
    {
        /// <summary>
        /// State names compared in ScriptUpdate. STATE_IDLE has no handler, so in that state an
        /// update only advances the timer, and IsIdle reports the script as finished.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_VISITOR_GOING_TO_GIFT_SHOP = "VISITOR_GOING_TO_GIFT_SHOP";
        public const string STATE_VENDOR_QUESTION = "VENDOR_QUESTION";
        public const string STATE_VISITOR_WISH = "VISITOR_WISH";
        public const string STATE_VENDOR_GOING_USE_OBJECT = "VENDOR_GOING_USE_OBJECT";
        public const string STATE_VENDOR_USING_OBJECT = "VENDOR_USING_OBJECT";
        public const string STATE_VENDOR_GOING_TO_WORKPLACE = "VENDOR_GOING_TO_WORKPLACE";
        public const string STATE_VENDOR_GIVING_GIFT = "VENDOR_GIVING_GIFT";

        /// <summary>
        /// Base wait in the same units as deltaTime. The vendor spec skill shortens the question
        /// and giving waits by 0.2 per level, while the wish wait always uses the full value.
        /// </summary>
        private const float QUESTION_TIME = 2f;
        /// <summary>
        /// Slot in m_procedureScene.m_equipment that holds the gift machine chosen in the wish
        /// step.
        /// </summary>
        private const int GIFT_MACHINE = 0;

        //-----------------------------------------------------------------------------------

        public DLCProcedureScriptGiftShop()
        {
        }

        //-----------------------------------------------------------------------------------

        public override void ScriptUpdate(float deltaTime)
        {
            // Accumulated before dispatch, so the timed checks in the question, wish and giving
            // steps include this update's time.
            m_stateData.m_timeInState += deltaTime;

            // The else-if chain runs exactly one handler per update. A handler that switches state
            // does not run the new state's handler until the next update.
            if(m_stateData.m_state == STATE_VISITOR_GOING_TO_GIFT_SHOP)
            {
                UpdateStateVisitorGoingToVendor();

            }
            else if(m_stateData.m_state == STATE_VENDOR_QUESTION)
            {
                UpdateStateVendorQuestion();

            }
            else if(m_stateData.m_state == STATE_VISITOR_WISH)
            {
                UpdateStateVisitorWish();

            }
            else if (m_stateData.m_state == STATE_VENDOR_GOING_USE_OBJECT)
            {
                UpdateStateVendorGoingToUseObject();

            }
            else if(m_stateData.m_state == STATE_VENDOR_USING_OBJECT)
            {
                UpdateStateVendorUsingObject();

            }
            else if(m_stateData.m_state == STATE_VENDOR_GOING_TO_WORKPLACE)
            {
                UpdateStateVendorGoingToWorkplace();

            }
            else if(m_stateData.m_state == STATE_VENDOR_GIVING_GIFT)
            {
                UpdateStateVendorGivingGifts();
            }
        }

        //-----------------------------------------------------------------------------------

        public override void Activate()
        {
            Entity vendor = m_stateData.m_procedureScene.m_janitor.GetEntity();
            Entity visitor = m_stateData.m_procedureScene.MainCharacter;
            // The patient comes from the visitor's BehaviorVisitor state. A null entity means the
            // script ends at once in STATE_IDLE without touching the vendor.
            Entity visitorPatient = m_stateData.m_procedureScene.MainCharacter.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();

            if (visitorPatient != null)
            {
                // The vendor is reserved against the visitor's patient, not the visitor. The
                // override message is paired with the cancel message sent at the end of the giving
                // step.
                vendor.GetComponent<EmployeeComponent>().SetReserved("DLC_ADMIN_CONTROL_PROCEDURE_GIFT_SHOP", visitorPatient);
                vendor.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

                Vector2i walkDest = vendor.GetComponent<Behavior>().GetInteractionPosition();
                // The visitor walks to the vendor's interaction position on the vendor's floor,
                // and the next step polls until this walk ends.
                visitor.GetComponent<WalkComponent>().SetDestination(walkDest, vendor.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

                SwitchState(STATE_VISITOR_GOING_TO_GIFT_SHOP);
            }
            else
            {
                visitor.LogError("Visitors patient left canceling script DLCProcedureScriptGiftShop");
                SwitchState(STATE_IDLE);
            }
        }

        //-----------------------------------------------------------------------------------

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStateVisitorGoingToVendor()
        {
            Entity visitor = m_stateData.m_procedureScene.MainCharacter;

            // Polled on every update until the visitor's walk finishes. Then both characters turn
            // to face each other using the vendor's BehaviorJanitor orientations.
            if (!visitor.GetComponent<WalkComponent>().IsBusy())
            {
                Entity vendor = m_stateData.m_procedureScene.m_janitor.GetEntity();

                visitor.GetComponent<AnimModelComponent>().SetDirection(vendor.GetComponent<BehaviorJanitor>().GetInteractionOrientation(visitor));
                vendor.GetComponent<AnimModelComponent>().SetDirection(vendor.GetComponent<BehaviorJanitor>().GetInteractionOrientationSelf(visitor));

                // The vendor opens with a question bubble and a staff line, and the visitor's
                // bubble is cleared so only the question shows.
                vendor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION");
                vendor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");

                visitor.GetComponent<SpeechComponent>().HideBubble();

                SwitchState(STATE_VENDOR_QUESTION);
            }
        }
        //-----------------------------------------------------------------------------------

        private void UpdateStateVendorQuestion()
        {
            float specSkillLevel = m_stateData.m_procedureScene.m_janitor.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("DLC_SKILL_JANITOR_SPEC_VENDOR");
            // The wait shrinks with vendor skill. At level 3 it is 2 - 0.6 = 1.4. At level 10 or
            // more it is zero or less, so the first update with positive accumulated time passes.
            if (m_stateData.m_timeInState > QUESTION_TIME - 0.2f * specSkillLevel)
            {
                Entity vendor = m_stateData.m_procedureScene.m_janitor.GetEntity();
                Entity visitor = m_stateData.m_procedureScene.MainCharacter;

                // The visitor answers with a gift bubble, which stays up through the fixed wish
                // wait.
                visitor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_GIFT");
                visitor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");

                vendor.GetComponent<SpeechComponent>().HideBubble();

                SwitchState(STATE_VISITOR_WISH);
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStateVisitorWish()
        {
            // Fixed wait of QUESTION_TIME, not scaled by skill.
            if(m_stateData.m_timeInState > QUESTION_TIME)
            {
                Entity vendor = m_stateData.m_procedureScene.m_janitor.GetEntity();
                Room vendorRoom = MapScriptInterface.Instance.GetRoomAt(vendor.GetComponent<WalkComponent>());

                // Searches only the room where the vendor currently stands, for objects tagged
                // ui_giftshop that staff may access.
                List<TileObject> machines = MapScriptInterface.Instance.FindAllObjectWithTags(vendorRoom, new string[] { "ui_giftshop" }, AccessRights.STAFF, false);
                if(machines != null && machines.Count > 0)
                {
                    // Unity's integer Random.Range excludes its upper bound, so with 3 machines
                    // the index is 0, 1 or 2. The chosen machine is stored, reserved for the
                    // vendor's UseComponent, and becomes the vendor's walk target at its default
                    // use position and floor.
                    m_stateData.m_procedureScene.m_equipment[GIFT_MACHINE] = machines[Random.Range(0, machines.Count)];
                    vendor.GetComponent<UseComponent>().ReserveObject(m_stateData.m_procedureScene.m_equipment[GIFT_MACHINE].GetEntity());

                    vendor.GetComponent<WalkComponent>().SetDestination(m_stateData.m_procedureScene.m_equipment[GIFT_MACHINE].GetEntity().GetDefaultUsePosition(), 
                        m_stateData.m_procedureScene.m_equipment[GIFT_MACHINE].GetEntity().GetFloorIndex(), MovementType.WALKING);

                    Entity visitor = m_stateData.m_procedureScene.MainCharacter;
                    visitor.GetComponent<SpeechComponent>().HideBubble();

                    SwitchState(STATE_VENDOR_GOING_USE_OBJECT);

                }
                else
                {
                    // With no machine, the fetch trip is skipped. Both characters show happy
                    // bubbles for 5, the vendor speaks, and the script goes straight to the giving
                    // step.
                    m_stateData.m_procedureScene.MainCharacter.GetComponent<SpeechComponent>().HideBubble();

                    Entity visitor = m_stateData.m_procedureScene.MainCharacter;
                    vendor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5f);
                    visitor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5f);

                    vendor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
                    SwitchState(STATE_VENDOR_GIVING_GIFT);
                }
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStateVendorGoingToUseObject()
        {
            Entity vendor = m_stateData.m_procedureScene.m_janitor.GetEntity();

            // Once the vendor reaches the machine, the reserved object is used once. The next step
            // polls UseComponent until that use ends.
            if (!vendor.GetComponent<WalkComponent>().IsBusy())
            {
                vendor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

                SwitchState(STATE_VENDOR_USING_OBJECT);
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStateVendorUsingObject()
        {
            Entity vendor = m_stateData.m_procedureScene.m_janitor.GetEntity();
            if (!vendor.GetComponent<UseComponent>().IsBusy())
            {
                TileObject workChair = vendor.GetComponent<EmployeeComponent>().GetWorkChair();
                // With a work chair, the vendor walks back and sits before the gift is handed
                // over. Without one, the script goes straight to giving and skips the happy
                // bubbles and dialogue of the workplace step.
                if (workChair != null)
                {
                    vendor.GetComponent<WalkComponent>().GoSit(workChair, MovementType.WALKING);
                    SwitchState(STATE_VENDOR_GOING_TO_WORKPLACE);
                }
                else
                {
                    SwitchState(STATE_VENDOR_GIVING_GIFT);
                }
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStateVendorGoingToWorkplace()
        {
            Entity vendor = m_stateData.m_procedureScene.m_janitor.GetEntity();

            // Runs only after the vendor is seated. It shows the same closing bubbles and dialogue
            // as the wish step's no-machine branch.
            if (!vendor.GetComponent<WalkComponent>().IsBusy())
            {
                Entity visitor = m_stateData.m_procedureScene.MainCharacter;
                m_stateData.m_procedureScene.MainCharacter.GetComponent<SpeechComponent>().HideBubble();
                vendor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5f);
                visitor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5f);

                vendor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");

                SwitchState(STATE_VENDOR_GIVING_GIFT);
            }
        }

        //-----------------------------------------------------------------------------------

        private void UpdateStateVendorGivingGifts()
        {
            float specSkillLevel = m_stateData.m_procedureScene.m_janitor.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel("DLC_SKILL_JANITOR_SPEC_VENDOR");
            // Same skill-scaled wait as the question step, measured from entering this state.
            if (m_stateData.m_timeInState > QUESTION_TIME - 0.2f * specSkillLevel)
            {
                Entity vendor = m_stateData.m_procedureScene.m_janitor.GetEntity();
                Entity visitor = m_stateData.m_procedureScene.MainCharacter;
                // The patient is read again here because the visitor's patient can be gone by now.
                // Without it, no payment, sound, gift flag or skill points happen; only the error
                // is logged.
                Entity visitorPatient = m_stateData.m_procedureScene.MainCharacter.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();
                if (visitorPatient != null)
                {
                    BehaviorPatient pb = visitorPatient.GetComponent<BehaviorPatient>();
                    Department adminDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));

                    if (adminDepartment != null)
                    {
                        // Payment happens only when an administrative department exists. The
                        // sound, gift flag, skill points and notification do not depend on it.
                        adminDepartment.Pay(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_GIFT_SHOP_GIFT_PRICE").Value, PaymentCategory.INSURANCE_CLINIC, visitor);
                    }

                    pb.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_PAYS", SoundEventCategory.SFX, 1f, 0f, true, false);

                    // Records the purchase on the visitor's BehaviorVisitor state.
                    visitor.GetComponent<BehaviorVisitor>().m_state.m_giftBought = true;

                    // The vendor earns the main skill-point tweakable in its vendor spec skill on
                    // every completed sale, which shortens its later waits.
                    vendor.GetComponent<EmployeeComponent>().AddSkillPoints("DLC_SKILL_JANITOR_SPEC_VENDOR", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAIN_SKILL_POINTS").Value, true);

                    if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value)
                    {
                        // Shows the tweakable price above the visitor in light green; for example,
                        // a price of 25 shows "$25".
                        NotificationManager.GetInstance().AddFloatingIngameNotification(visitor, "$" + Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_GIFT_SHOP_GIFT_PRICE").Value, new Color(0.5f, 1f, 0.5f));
                    }
                }
                else
                {
                    visitor.LogError("Visitors patient left during shopping");
                }
                // Runs in both branches, so once the wait passes the vendor's bubble is cleared,
                // the override is cancelled and the script reaches STATE_IDLE.
                vendor.GetComponent<SpeechComponent>().HideBubble();
                vendor.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                SwitchState(STATE_IDLE);
            }
        }

        //-----------------------------------------------------------------------------------
    }
}
