/*
 * Runs a timed random event that spawns a batch of event patients and ends with a reward or a
 * penalty. Activate either announces the event or resets the tutorial's random event flags. It
 * then spawns PatientCount patients with conditions from the chosen variation and gives some of
 * them an occupation. It stores the patients in m_stateData.m_characters, adds one cure objective
 * over that same list and enters ACTIVE. Each ScriptUpdate adds elapsed time, and while ACTIVE,
 * UpdateStateActive tests the end conditions. When the event ends it pays or charges the hospital,
 * updates streak counters, flags the patients as finished, clears the objectives, sets the
 * cooldown and switches to IDLE, after which GlobalScriptManager drops the script.
 */
namespace Solrelix
{
    using GLib;
    using System.Collections.Generic;
    using UnityEngine;

    public class EventScriptPandemic : GlobalScript
    {
        /// <summary>
        /// IsIdle compares against these state names; reaching IDLE is what makes
        /// GlobalScriptManager.Update remove the script.
        /// </summary>
        public const string STATE_ACTIVE = "ACTIVE";
        public const string STATE_IDLE = "IDLE";
        private const int EVENT_ICON = 889;

        public EventScriptPandemic()
        {
        }

        public override void Activate()
        {
            // When the tutorial's notification flag is set, no start message is shown; instead all
            // three tutorial random event flags are reset to false.
            if (!TutorialController.Instance.m_state.m_randomEventNotification)
            {
                // The start message uses the chosen variation's localized description and the
                // event entry's sound reference.
                NotificationManager.GetInstance().AddMessage(
                    null,
                    "NOTIF_EVENT_START",
                    StringTable.GetInstance().GetLocalizedText(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DescriptionLocID),
                    string.Empty,
                    string.Empty,
                    EVENT_ICON,
                    0,
                    0,
                    0,
                    null,
                    m_stateData.m_event.Entry.SoundEventRef.XmlID);
            }
            else
            {
                TutorialController.Instance.m_state.m_randomEventTrigger = false;
                TutorialController.Instance.m_state.m_randomEventTriggered = false;
                TutorialController.Instance.m_state.m_randomEventNotification = false;
            }

            // Every event patient is created on, and added to, the ground floor.
            Floor groundFloor = Hospital.Instance.GetGroundFloor();

            //Collects the variation's medical conditions into a list
            List<GameDBMedicalCondition> randomConditions = new List<GameDBMedicalCondition>();
            foreach (GameDBMedicalCondition gameDBMedicalCondition in m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].MedicalConditions)
            {
                randomConditions.Add(gameDBMedicalCondition);
            }

            // Each patient later draws one condition from this sorted list using the integer
            // Random.Range, whose upper bound is exclusive, so any index from 0 to Count - 1 can
            // come up.
            List<GameDBMedicalCondition> sortedMedicalConditions = TutorialController.Instance.SortAvailableMedicalConditions(randomConditions);

            //Check of the percent of the patients that are going to be affected
            float persentage = CheckOccupationPercentage();

            //Spawn the required number of patients
            for (int i = 0; i < m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCount; i++)
            {
                // A new random spawn position is requested for each patient.
                Vector2i pos = MapScriptInterface.Instance.GetRandomSpawnPosition();
                // The last argument is the variation's occupation for the first persentage
                // patients and null for the rest; see CheckPlayerOccupation.
                Entity character = SolrelixEntityFactory.CreateCharacterPatient(
                    groundFloor,
                    pos,
                    sortedMedicalConditions[UnityEngine.Random.Range(0, sortedMedicalConditions.Count)],
                    PatientMobility.MOBILE,
                    Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN"),
                    -1,
                    CheckPlayerOccupation(i, persentage));
             
                //Slightly delay the patients spawn time from each other
                //NOTE: 0.016 hours equals approximately 1 minute in-game time
                character.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours() + (i + UnityEngine.Random.Range(0, 3)) * 0.016f;

                //Clamp in case the spawn times exceed 24 (End of day)
                if (character.GetComponent<BehaviorPatient>().m_state.m_fVisitTime >= 24.0f)
                {
                    // The spacing is (i + 0, 1 or 2) * 0.016 hours. At 23.99 hours with i = 0 and
                    // a random 2, the time is 23.99 + 0.032 = 24.022, which wraps to 0.022.
                    character.GetComponent<BehaviorPatient>().m_state.m_fVisitTime -= 24.0f;
                }

                // Marks the patient as part of a running event; UpdateStateActive later sets
                // EVENT_FINISHED on every patient still present.
                character.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
                character.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
                character.GetComponent<BehaviorPatient>().m_state.m_fromEvent = true;
                groundFloor.AddCharacter(character);
                // The end checks scan m_characters, and the ObjectiveCurePatients added below is
                // given this same list instance, not a copy.
                m_stateData.m_characters.Add(character);
            }

            // Check if patients are cured
            m_stateData.m_objectives.Add(new ObjectiveCurePatients(m_stateData.m_characters));

            // SwitchState also zeroes m_timeInState, so the event duration is counted from this
            // point.
            SwitchState(STATE_ACTIVE);
        }

        public override void ScriptUpdate(float deltaTime)
        {
            // Time accumulates in every state but is only acted on while ACTIVE; each SwitchState
            // resets it.
            m_stateData.m_timeInState += deltaTime;
            if (m_stateData.m_state == STATE_ACTIVE)
            {
                UpdateStateActive();
            }
        }

        /// <summary>
        /// Ends the event when the variation's duration, converted to real seconds, has passed,
        /// when a tracked patient died, was sent away or left untreated, or when all objectives are
        /// done. Success is decided only by ObjectivesComplete at that moment; every other ending
        /// takes the penalty branch.
        /// </summary>
        private void UpdateStateActive()
        {
            //When the event is done
            if ((m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DurationHours))
                || CheckDeadPatients()
                || CheckSentAwayPatients()
                || CheckMisdiagnosedPatients()
                || ObjectivesComplete())
            {
                //First check if the player succeeded, to give the reward
                if (m_stateData.m_state == STATE_ACTIVE && ObjectivesComplete())
                {
                    //Give bonus for successful event
                    Hospital.Instance.m_state.m_dailyStatistics.m_successfullEvents += 1;
                    // The streak is incremented before the reward is computed, so the first
                    // success pays with a streak of 1.
                    Hospital.Instance.m_state.m_successfulEventsInARow += 1;

                    //Add the event to the successful events list
                    int score = InsuranceManager.Instance.m_state.m_successfulEventsOfType[m_stateData.m_event.Entry.DatabaseID.ToString()];
                    // The per-type success count is keyed by the event's DatabaseID as a string;
                    // it is read, then written back one higher.
                    InsuranceManager.Instance.m_state.m_successfulEventsOfType.Put(m_stateData.m_event.Entry.DatabaseID.ToString(), score + 1);

                    //Increase the successful event multiplier
                    InsuranceManager.Instance.m_state.m_successfulEventsInARow++;
                    // This event type's in-row count rises the same way; the failure branch resets
                    // it to 0 for this type.
                    InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow.Put(m_stateData.m_event.Entry.DatabaseID.ToString(), InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow[m_stateData.m_event.Entry.DatabaseID.ToString()] + 1);

                    //Calculate the event reward
                    int moneyReward = Hospital.Instance.m_state.m_successfulEventsInARow * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EVENT_MONEY_MULTIPLIER").Value * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SUCCESSFUL_EVENT_MONEY_REWARD").Value;

                    //Clamp the event reward
                    if (moneyReward >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_EVENT_MONEY_REWARD").Value)
                    {
                        // The reward is streak * multiplier * base, capped at the maximum. A
                        // streak of 3, a multiplier of 2 and a base of 500 give 3000, and with a
                        // maximum of 2000 the payout is 2000.
                        moneyReward = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_EVENT_MONEY_REWARD").Value;
                    }

                    // The capped amount is paid under EVENTS, and the success text is built from
                    // the streak and that amount.
                    Hospital.Instance.Pay(moneyReward, PaymentCategory.EVENTS);
                    string notificationText = StringTable.GetInstance().GetLocalizedText("EVENT_SUCCESSFUL_TEXT", new string[] { Hospital.Instance.m_state.m_successfulEventsInARow.ToString(), moneyReward.ToString() });
                    NotificationManager.GetInstance().AddMessage(
                        null,
                        "NOTIF_EVENT_SUCCESSFUL",
                        notificationText,
                        string.Empty,
                        string.Empty,
                        EVENT_ICON,
                        0,
                        0,
                        0,
                        null,
                        null);
                }
                else
                {
                    //Punish the player
                    Hospital.Instance.m_state.m_dailyStatistics.m_failedEvents += 1;
                    // A failure resets both streak counters and this type's in-row count to 0, so
                    // the next success starts again at a streak of 1.
                    Hospital.Instance.m_state.m_successfulEventsInARow = 0;
                    InsuranceManager.Instance.m_state.m_successfulEventsInARow = 0;
                    InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow.Put(m_stateData.m_event.Entry.DatabaseID.ToString(), 0);

                    //Calculate the event penalty
                    int moneyReward = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_FAILED_EVENT_MONEY_REWARD").Value;

                    // The penalty is the tweakable's fixed value, spent under EVENTS and shown as
                    // the notification text.
                    Hospital.Instance.Spend(moneyReward, ExpenseCategory.EVENTS);
                    NotificationManager.GetInstance().AddMessage(
                        null,
                        "NOTIF_EVENT_FAILED",
                        moneyReward.ToString(),
                        string.Empty,
                        string.Empty,
                        EVENT_ICON,
                        0,
                        0,
                        0,
                        null,
                        null);

                    // A failed variation can start a world event. A different global event that is
                    // already running is finished first, and nothing happens if the same one is
                    // already running.
                    if (m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].LaunchWorldEvent)
                    {
                        if (WorldEventManager.Instance.m_state.m_globalEvent != (GameDBWorldEvent)Database.Instance.GetEntry<GameDBWorldEvent>(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].WorldEventType))
                        {
                            if (WorldEventManager.Instance.m_state.m_globalEvent != (GameDBWorldEvent)null)
                            {
                                WorldEventManager.Instance.FinishGlobalEvent(true);
                            }

                            WorldEventManager.Instance.StartGlobalEvent(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].WorldEventType);
                        }
                    }
                }

                // Patients whose entity is gone are skipped; the rest are flagged EVENT_FINISHED.
                foreach (EntityIDPointer<Entity> character in m_stateData.m_characters)
                {
                    if (character.GetEntity() != null)
                    {
                        character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.EVENT_FINISHED;
                    }
                }

                // Clearing the objectives also removes them from the manager's flat objective
                // indexing (GetTotalObjectiveCount, GetObjective).
                m_stateData.m_objectives.Clear();

                //Start timer before event repeat
                TutorialController.Instance.m_state.m_randomEventCooldownTime = DayTime.Instance.GetDayTimeHours() + Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_RANDOM_EVENT_PROBABILITY").Value;

                // IDLE makes IsIdle true, so GlobalScriptManager.Update removes this script in the
                // same update pass.
                SwitchState(STATE_IDLE);
            }
        }

        /// <summary>
        /// Each of the three checks below scans m_characters, skips patients whose entity is gone,
        /// returns true on the first match and returns false for an empty list.
        /// </summary>
        private bool CheckDeadPatients()
        {
            foreach (EntityIDPointer<Entity> character in m_stateData.m_characters)
            {
                if (character.GetEntity() != null)
                {
                    if (character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_deathTriggered == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool CheckSentAwayPatients()
        {
            foreach (EntityIDPointer<Entity> character in m_stateData.m_characters)
            {
                if (character.GetEntity() != null)
                {
                    if ((character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway == true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A patient counts only when not correctly treated and already Leaving or Left; an
        /// untreated patient still inside does not end the event.
        /// </summary>
        private bool CheckMisdiagnosedPatients()
        {
            foreach (EntityIDPointer<Entity> character in m_stateData.m_characters)
            {
                if (character.GetEntity() != null)
                {
                    if (character.GetEntity().GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated() == false)
                    {
                        if ((character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Leaving)
                            || (character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the occupation percent (how many of the spawned patients will actually have the occupation)
        /// </summary>
        private float CheckOccupationPercentage()
        {
            //Check if occupation is used before moving on
            if (m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientOccupation != null)
            {
                // Despite the name, the result is a patient count. 7 patients at 40 percent give
                // Mathf.Round(2.8) = 3, so indices 0 to 2 get the occupation.
                float occupationPercent = Mathf.Round(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCount * m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientPercentage / 100f);
                return occupationPercent;
            }
            else
            {
                // With no occupation set, CheckPlayerOccupation returns either the variation's
                // null occupation or null itself, so every patient gets null whatever this value
                // is.
                return 100;
            }
        }

        /// <summary>
        /// Compares a patient index with the count from CheckOccupationPercentage and returns the
        /// occupation only for indices below it.
        /// </summary>
        private string CheckPlayerOccupation (int index, float patientPercentage)
        {
            return  (index < patientPercentage)? m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientOccupation : null;
        }

        /// <summary>
        /// m_state is null until SwitchState first runs, so a script that has not been activated is
        /// not idle.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        public override float GetRemainingTimeHours()
        {
            // Converts the duration to real seconds, subtracts the time spent in the current state
            // and converts the rest back to hours; once the duration has passed, the result is
            // negative.
            float timer = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DurationHours) - m_stateData.m_timeInState;
            return DayTime.Instance.RealTimeSecondsToIngameTimeHours(timer);
        }
    }
}
