/*
 * Runs a timed disaster event that spawns two groups of patients on the ground floor and ends by
 * paying a reward or charging a penalty. Activate first creates mobile patients from
 * MedicalConditions with staggered visit times, covered by one group cure objective. It then
 * creates immobile patients from MedicalConditionsDisaster, each with its own cure objective, and
 * both groups go into m_stateData.m_characters. Each ScriptUpdate adds the frame time, and while
 * ACTIVE, UpdateStateActive settles money and the streak counters once an end condition holds,
 * marks the patients finished, sets the random-event cooldown and switches to IDLE.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Solrelix
{
	public class EventScriptNaturalDisaster : GlobalScript
    {
        /// <summary>
        /// State names are compared as strings in ScriptUpdate and IsIdle, and SwitchState receives
        /// these same values.
        /// </summary>
        public const string STATE_ACTIVE = "ACTIVE";
        public const string STATE_IDLE = "IDLE";

        /// <summary>
        /// Icon id passed to the start, success and failure notifications of this script.
        /// </summary>
        private const int EVENT_ICON = 889;

        public EventScriptNaturalDisaster()
		{
		}

        //---------------------------------------------------------------------

        public override void Activate()
        {
            // When the tutorial's notification flag is set, the start notice is skipped and the
            // three tutorial event flags are reset instead, so a later activation with the flag
            // clear posts its notice.
            if (!TutorialController.Instance.m_state.m_randomEventNotification)
                NotificationManager.GetInstance().AddMessage(null, "NOTIF_EVENT_START", StringTable.GetInstance().GetLocalizedText(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DescriptionLocID), string.Empty, string.Empty, EVENT_ICON, 0, 0, 0, null, m_stateData.m_event.Entry.SoundEventRef.XmlID);
            else
            {
                TutorialController.Instance.m_state.m_randomEventTrigger = false;
                TutorialController.Instance.m_state.m_randomEventTriggered = false;
                TutorialController.Instance.m_state.m_randomEventNotification = false;
            }

            Floor floor = Hospital.Instance.GetGroundFloor();

            // The regular conditions are copied into a List for SortAvailableMedicalConditions,
            // whose result is the pool for the mobile group.
            List<GameDBMedicalCondition> medConds = new List<GameDBMedicalCondition>();
            foreach (GameDBMedicalCondition medCond in m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].MedicalConditions)
                medConds.Add(medCond);

            List<GameDBMedicalCondition> availableConds = TutorialController.Instance.SortAvailableMedicalConditions(medConds);
            float playerOccupationPercentage = CheckOccupationPercentage();

            // An empty pool skips the whole mobile group and its group objective, so Random.Range
            // is never indexed into an empty list here.
            if (availableConds.Count > 0)
            {
                for (int i = 0; i < m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCount; ++i)
                {
                    GLib.Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();

                    // Mobile patients use the regular conditions, the IN_COM_CAMPAIGN insurer and
                    // an occupation picked by the loop index.
                    var patient = SolrelixEntityFactory.CreateCharacterPatient(floor, spawnPosition, availableConds[Random.Range(0, availableConds.Count)], PatientMobility.MOBILE, Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN"), -1, CheckPlayerOccupation(i, playerOccupationPercentage));
                    // Visit times are staggered by (i + 0, 1 or 2) steps of 0.016 hours, since int
                    // Random.Range(0, 3) excludes 3. For example, at hour 10.0, with i = 3 and a
                    // draw of 1, the visit time is 10 + 4 × 0.016 = 10.064.
                    patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours() + (i + UnityEngine.Random.Range(0, 3)) * 0.016f;

                    // The time is wrapped into a 0–24 hour clock. For example, 23.99 + 0.048 gives
                    // 24.038, which becomes 0.038.
                    if (patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime >= 24.0f)
                        patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime -= 24.0f;

                    // These flags tag the patient as part of a running event; UpdateStateActive
                    // later sets m_eventState to EVENT_FINISHED.
                    patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
                    patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
                    patient.GetComponent<BehaviorPatient>().m_state.m_fromEvent = true;

                    floor.AddCharacter(patient);
                    // m_characters is walked by every Check method and the final cleanup loop, so
                    // both groups share the same end conditions.
                    m_stateData.m_characters.Add(patient);
                }

                // The group objective receives m_characters as it stands after the mobile loop;
                // the disaster patients added below go into that same list.
                m_stateData.m_objectives.Add(new ObjectiveCurePatients(m_stateData.m_characters));
            }

            List<GameDBMedicalCondition> disasterConds = new List<GameDBMedicalCondition>();
            foreach (GameDBMedicalCondition medCond in m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].MedicalConditionsDisaster)
                disasterConds.Add(medCond);

            // The disaster conditions form a separate pool with their own patient count and
            // occupation settings.
            List<GameDBMedicalCondition> availableConds2 = TutorialController.Instance.SortAvailableMedicalConditions(disasterConds);
            float playerDisasterOccupationPercentage = CheckDisasterOccupationPercentage();

            // An empty disaster pool skips the immobile group entirely.
            if (availableConds2.Count > 0)
            {
                for (int i = 0; i < m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCountDisaster; ++i)
                {
                    GLib.Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();

                    // Disaster patients are immobile and get no staggered visit time, unlike the
                    // mobile group.
                    var patient = SolrelixEntityFactory.CreateCharacterPatient(floor, spawnPosition, availableConds2[Random.Range(0, availableConds2.Count)], PatientMobility.IMOBILE, Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN"), -1, CheckDisasterPlayerOccupation(i, playerDisasterOccupationPercentage));
                    patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
                    patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
                    patient.GetComponent<BehaviorPatient>().m_state.m_fromEvent = true;

                    floor.AddCharacter(patient);
                    m_stateData.m_characters.Add(patient);

                    // Each disaster patient gets its own cure objective, in addition to the group
                    // objective above.
                    m_stateData.m_objectives.Add(new ObjectiveCurePatient(patient));
                }
            }

            // With both pools empty, nothing is spawned and no objective is added. The error is
            // logged, but the event still switches to ACTIVE.
            if(availableConds.Count == 0 && availableConds2.Count == 0)
            {
                LogError("EventScriptNatural disaster has a wrong setup, no available diagnose!" + m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DescriptionLocID);
            }

            SwitchState(STATE_ACTIVE);
        }
        
        public override void ScriptUpdate(float deltaTime)
        {
            // The sum is compared with the duration in real seconds, so it is kept in the same
            // unit.
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_ACTIVE) 
                UpdateStateActive();
        }
        
        private void UpdateStateActive()
        {
            // The event ends on the first true test: duration elapsed, any tracked patient from
            // either group dead, sent away, or leaving untreated, or ObjectivesComplete.
            if (m_stateData.m_timeInState  > (DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DurationHours)) || CheckDeadPatients() ||
                CheckSentAwayPatients() || CheckMisdiagnosedPatients() || ObjectivesComplete()) //or patients dead or patients sent away or a patient leaves discharged or patient misdiagnosed 
            {
                // Success depends only on ObjectivesComplete, so an event ended by timeout or a
                // death still pays out if the objectives are complete at that moment.
                if (m_stateData.m_state == STATE_ACTIVE && ObjectivesComplete())
                {
                    ++Hospital.Instance.m_state.m_dailyStatistics.m_successfullEvents;
                    ++Hospital.Instance.m_state.m_successfulEventsInARow;

                    // Per-event-type counters are keyed by the event's DatabaseID string, read and
                    // written back with Put.
                    int count = InsuranceManager.Instance.m_state.m_successfulEventsOfType[m_stateData.m_event.Entry.DatabaseID.ToString()];
                    InsuranceManager.Instance.m_state.m_successfulEventsOfType.Put(m_stateData.m_event.Entry.DatabaseID.ToString(), count + 1);

                    ++InsuranceManager.Instance.m_state.m_successfulEventsInARow;
                    InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow.Put(m_stateData.m_event.Entry.DatabaseID.ToString(), InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow[m_stateData.m_event.Entry.DatabaseID.ToString()] + 1);

                    // The reward is streak × multiplier × base, capped at the maximum. For
                    // example, 3 × 2 × 100 = 600 is cut to 500 if the maximum is 500.
                    int reward = Hospital.Instance.m_state.m_successfulEventsInARow
                        * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EVENT_MONEY_MULTIPLIER").Value
                        * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SUCCESSFUL_EVENT_MONEY_REWARD").Value;
                    if (reward >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_EVENT_MONEY_REWARD").Value)
                        reward = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_EVENT_MONEY_REWARD").Value;

                    Hospital.Instance.Pay(reward, PaymentCategory.EVENTS);
                    string reason = StringTable.GetInstance().GetLocalizedText("EVENT_SUCCESSFUL_TEXT", Hospital.Instance.m_state.m_successfulEventsInARow.ToString(), reward.ToString());
                    NotificationManager.GetInstance().AddMessage(null, "NOTIF_EVENT_SUCCESSFUL", reason, string.Empty, string.Empty, EVENT_ICON);
                }
                else
                {
                    // Any non-success resets the hospital, insurance and per-type streaks to zero,
                    // so the next success starts scaling again from streak 1.
                    ++Hospital.Instance.m_state.m_dailyStatistics.m_failedEvents;
                    Hospital.Instance.m_state.m_successfulEventsInARow = 0;

                    InsuranceManager.Instance.m_state.m_successfulEventsInARow = 0;
                    InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow.Put(m_stateData.m_event.Entry.DatabaseID.ToString(), 0);
                    // The failure cost is a flat tweakable, not scaled by the streak; the notice
                    // shows that amount.
                    int reward = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_FAILED_EVENT_MONEY_REWARD").Value;
                    Hospital.Instance.Spend(reward, ExpenseCategory.EVENTS);
                    NotificationManager.GetInstance().AddMessage(null, "NOTIF_EVENT_FAILED", reward.ToString(), string.Empty, string.Empty, EVENT_ICON);
                }

                // Pointers whose entity no longer resolves are skipped; the remaining patients of
                // both groups are marked EVENT_FINISHED.
                foreach (GLib.EntityIDPointer<GLib.Entity> character in m_stateData.m_characters)
                    if (character.GetEntity() != null)
                        character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.EVENT_FINISHED;

                m_stateData.m_objectives.Clear();
                // The next random event is allowed from the current in-game hour plus the
                // tweakable value, added as-is with no wrap at 24.
                TutorialController.Instance.m_state.m_randomEventCooldownTime = (DayTime.Instance.GetDayTimeHours() + Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_RANDOM_EVENT_PROBABILITY").Value);

                // Leaving ACTIVE stops ScriptUpdate from calling UpdateStateActive, so the
                // settlement above runs once per activation.
                SwitchState(STATE_IDLE);
            }
        }

        //---------------------------------------------------------------
        // Checks every frame whether a patient died in the event
        //---------------------------------------------------------------
        private bool CheckDeadPatients()
        {            
            // Pointers with no entity are skipped, so they can never end the event as a death.
            foreach (GLib.EntityIDPointer<GLib.Entity> character in m_stateData.m_characters)              
                if(character.GetEntity() != null)
                    if (character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
					    return true;
            
            return false;
        }

        //---------------------------------------------------------------
        // Checks every frame whether a patient was Sent Away in the event
        //---------------------------------------------------------------
        private bool CheckSentAwayPatients()
        {
            foreach (GLib.EntityIDPointer<GLib.Entity> character in m_stateData.m_characters)
                if (character.GetEntity() != null)
                    if (character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway)
                        return true;

            return false;
        }

        //---------------------------------------------------------------
        // Checks every frame whether a patient was misdiagnosed treated in the event
        //---------------------------------------------------------------
        private bool CheckMisdiagnosedPatients()
        {
            // A patient counts as misdiagnosed only once they are Leaving or Left without correct
            // treatment; a patient still being treated does not end the event.
            foreach (GLib.EntityIDPointer<GLib.Entity> character in m_stateData.m_characters)
                if (character.GetEntity() != null)
                    if (!character.GetEntity().GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated())
                    {
                        if (character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Leaving ||
                            character.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left)
                        {
                            return true;
                        }
                    }

            return false;
        }

        /// <summary>
        /// Returns a count of mobile patients, PatientCount × PatientPercentage / 100, rounded with
        /// Mathf.Round, which rounds halves to even. For example, 5 patients at 50 gives 2.5,
        /// rounded to 2. With no occupation it returns 100, and every patient then gets a null
        /// occupation either way.
        /// </summary>
        private float CheckOccupationPercentage()
        {
            if (m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientOccupation != null)
                return Mathf.Round(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCount * m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientPercentage / 100.0f);
            return 100.0f;
        }

        /// <summary>
        /// Mobile patients with an index below the count get the occupation. With a count of 2,
        /// indices 0 and 1 get it and the rest get null.
        /// </summary>
        private string CheckPlayerOccupation(int index, float patientPercentage)
        {
            return index < patientPercentage ? m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientOccupation : null;
        }

        /// <summary>
        /// Same calculation for the disaster group, using PatientCountDisaster and
        /// PatientDisasterPercentage. For example, 4 patients at 75 gives 3.
        /// </summary>
        private float CheckDisasterOccupationPercentage()
        {
            if (m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientDisasterOccupation != null)
                return Mathf.Round(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCountDisaster * m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientDisasterPercentage / 100.0f);
            return 100.0f;
        }

        /// <summary>
        /// Disaster patients with an index below the count get PatientDisasterOccupation; the loop
        /// index restarts at 0 for this group.
        /// </summary>
        private string CheckDisasterPlayerOccupation(int index, float patientPercentage)
        {
            return index < patientPercentage ? m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientDisasterOccupation : null;
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        public override float GetRemainingTimeHours()
        {
            // The duration is converted to real seconds so the elapsed time can be subtracted, and
            // the difference is converted back to in-game hours.
            float RealTimeRemaining = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DurationHours) - m_stateData.m_timeInState;
            return DayTime.Instance.RealTimeSecondsToIngameTimeHours(RealTimeRemaining);
        }
    }
}
