/*
 * Runs a timed hospital event that spawns a batch of immobile patients on the ground floor and
 * ends by paying a reward or charging a penalty. Activate posts the start notice, creates the
 * patients from the current variation, records each one in m_stateData.m_characters with its own
 * cure objective, and switches to ACTIVE. Each ScriptUpdate adds the frame time, and while ACTIVE,
 * UpdateStateActive tests the end conditions. When one holds, it settles money and the hospital
 * and insurance streak counters, marks the patients finished, sets the random-event cooldown and
 * switches to IDLE.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Solrelix
{
	public class EventScriptCrash : GlobalScript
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

        public EventScriptCrash()
		{
		}

        //---------------------------------------------------------------------

        public override void Activate()
        {
            // When the tutorial's notification flag is set, no start notice is posted here. The
            // tutorial's trigger, triggered and notification flags are reset instead, so a later
            // activation with the flag clear posts its own notice.
            if (!TutorialController.Instance.m_state.m_randomEventNotification)
                NotificationManager.GetInstance().AddMessage(null, "NOTIF_EVENT_START", StringTable.GetInstance().GetLocalizedText(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DescriptionLocID), string.Empty, string.Empty, EVENT_ICON, 0, 0, 0, null, m_stateData.m_event.Entry.SoundEventRef.XmlID);
            else
            {
                TutorialController.Instance.m_state.m_randomEventTrigger = false;
                TutorialController.Instance.m_state.m_randomEventTriggered = false;
                TutorialController.Instance.m_state.m_randomEventNotification = false;            
            }
            
            Floor floor = Hospital.Instance.GetGroundFloor();

            // The variation's conditions are copied into a List for
            // SortAvailableMedicalConditions, whose result is the pool each patient's condition is
            // drawn from.
            List<GameDBMedicalCondition> medConds = new List<GameDBMedicalCondition>();
            foreach (GameDBMedicalCondition medCond in m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].MedicalConditions)
                medConds.Add(medCond);

            List<GameDBMedicalCondition> availableConds = TutorialController.Instance.SortAvailableMedicalConditions(medConds);
            // This is a count of leading patients that receive the variation's occupation, not a
            // percentage; see CheckOccupationPercentage.
            float playerOccupationPercentage = CheckOccupationPercentage();

            // One patient is created per PatientCount. A count of zero spawns nobody, but the
            // event still switches to ACTIVE.
            for (int i = 0; i < m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCount; ++i)
            {
                GLib.Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();

                // The condition is drawn uniformly, since int Random.Range excludes its upper
                // bound. The insurer is always the IN_COM_CAMPAIGN entry, and the loop index
                // decides whether the occupation is set.
                var patient = SolrelixEntityFactory.CreateCharacterPatient(floor, spawnPosition, availableConds[Random.Range(0, availableConds.Count)], PatientMobility.IMOBILE, Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN"), -1, CheckPlayerOccupation(i, playerOccupationPercentage));
                // These flags tag the patient as part of a running event; UpdateStateActive later
                // sets m_eventState to EVENT_FINISHED.
                patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;
                patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
                patient.GetComponent<BehaviorPatient>().m_state.m_fromEvent = true;

                floor.AddCharacter(patient);
                // m_characters is the list that every Check method and the final cleanup loop
                // walk, so a patient missing from it could never end the event.
                m_stateData.m_characters.Add(patient);
                // Each patient gets its own cure objective, and ObjectivesComplete later decides
                // success or failure.
                m_stateData.m_objectives.Add(new ObjectiveCurePatient(patient));
            }

            SwitchState(STATE_ACTIVE);
        }
        
        public override void ScriptUpdate(float deltaTime)
        {
            // The sum is compared against the duration converted by
            // IngameTimeHoursToRealTimeSeconds, so it is kept in the same real-time seconds.
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_ACTIVE)
                UpdateStateActive();
        }
        
        private void UpdateStateActive()
        {
            // The event ends on the first true test: duration elapsed, a tracked patient dead,
            // sent away, or leaving untreated, or ObjectivesComplete. The || operator stops
            // evaluating at the first true test.
            if (m_stateData.m_timeInState > (DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].DurationHours)) || CheckDeadPatients() ||
                CheckSentAwayPatients() || CheckMisdiagnosedPatients() || ObjectivesComplete()) //or patients dead or patients sent away or a patient leaves discharged or patient misdiagnosed 
            {
                // Success depends only on ObjectivesComplete, so an event ended by timeout or a
                // death still pays out if the objectives are complete at that moment. The state
                // test holds here because UpdateStateActive is only called while ACTIVE.
                if (m_stateData.m_state == STATE_ACTIVE && ObjectivesComplete())
                {
                    ++Hospital.Instance.m_state.m_dailyStatistics.m_successfullEvents;
                    ++Hospital.Instance.m_state.m_successfulEventsInARow;

                    // Per-event-type counters are keyed by the event's DatabaseID string; each is
                    // read and written back with Put.
                    int count = InsuranceManager.Instance.m_state.m_successfulEventsOfType[m_stateData.m_event.Entry.DatabaseID.ToString()];                    
                    InsuranceManager.Instance.m_state.m_successfulEventsOfType.Put(m_stateData.m_event.Entry.DatabaseID.ToString(), count+1);

                    ++InsuranceManager.Instance.m_state.m_successfulEventsInARow;
                    InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow.Put(m_stateData.m_event.Entry.DatabaseID.ToString(), InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow[m_stateData.m_event.Entry.DatabaseID.ToString()]+1);

                    // The reward scales with the hospital streak and is then capped. For example,
                    // streak 3 × multiplier 2 × base 100 gives 600, which is cut to 500 if the
                    // maximum is 500.
                    int reward = Hospital.Instance.m_state.m_successfulEventsInARow
                        * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EVENT_MONEY_MULTIPLIER").Value
                        * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SUCCESSFUL_EVENT_MONEY_REWARD").Value;
                    if (reward >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_EVENT_MONEY_REWARD").Value)
                        reward = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_EVENT_MONEY_REWARD").Value;               
                    
                    Hospital.Instance.Pay(reward, PaymentCategory.EVENTS);
                    // The localized success text receives the current streak and the amount paid.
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

                // Pointers whose entity no longer resolves are skipped; every remaining patient is
                // marked EVENT_FINISHED.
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
                if (character.GetEntity() != null)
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
        /// Returns a patient count, PatientCount × PatientPercentage / 100, rounded with
        /// Mathf.Round, which rounds halves to even. For example, 5 patients at 40 gives 2, and 5
        /// at 50 gives 2.5, rounded to 2. With no occupation it returns 100, and every patient then
        /// gets a null occupation either way.
        /// </summary>
        private float CheckOccupationPercentage()
        {
            if (m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientOccupation != null)
                return Mathf.Round(m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCount * m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientPercentage / 100.0f);
            return 100.0f;
        }

        private string CheckPlayerOccupation(int index, float patientPercentage)
        {
            // Indices below the count get the occupation. With a count of 2, patients 0 and 1 get
            // it and the rest get null.
            return index < patientPercentage ? m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientOccupation : null;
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
