/*
 * Runs the world events of the game as a singleton: one event at a time, picked at random or by
 * name, lasting a random number of days, changing one gameplay value by a percentage. Its state
 * lives in one persistent-data object that GetPersistentData and SetPersistentData pass to and
 * from the save system. OnDayStart is the clock: it counts m_daysLeft down and, at zero, either
 * starts an event through StartGlobalEvent or ends the running one through FinishGlobalEvent,
 * which also sets how many days pass before the next. Other systems query the Get and Is methods,
 * which report a modifier only while an event of the matching type is active.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using GLib;

namespace Solrelix {
    public class WorldEventManager : Entity {
        public static WorldEventManager Instance {
            get { return sm_instance; }
        }

        /// <summary>
        /// Created once when the type is first used; Instance always returns this same object.
        /// </summary>
        private static readonly WorldEventManager sm_instance = new WorldEventManager();

        /// <summary>
        /// Holds the active event, its days left, percentage, chosen department and event count.
        /// </summary>
        public WorldEventManagerPersistentData m_state;

        public WorldEventManager() {
            m_state = new WorldEventManagerPersistentData();
        }

        /// <summary>
        /// Empty, so event timing advances only through OnDayStart.
        /// </summary>
        public override void Update(int updateCount, float deltaTime) {
        }

        public void Reset() {
            m_state = new WorldEventManagerPersistentData();
        }

        /// <summary>
        /// Returns the live state object itself, so the saved data and this manager share one
        /// instance.
        /// </summary>
        public override object GetPersistentData() {
            return m_state;
        }

        /// <summary>
        /// Replaces the state outright; nothing is validated or merged.
        /// </summary>
        public void SetPersistentData(WorldEventManagerPersistentData persistentData) {
            m_state = persistentData;
        }

        public void OnShiftStart(Shift shift) { }

        /// <summary>
        /// Decrements m_daysLeft once per day and acts when it falls below 1. With no active event
        /// and starting disabled, the counter keeps falling and the check runs again every day.
        /// </summary>
        public void OnDayStart() {
            // The feature counts as unlocked when the tweakable entry exists, whatever its value.
            bool featureUnlocked = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            m_state.m_daysLeft--;
            if (m_state.m_daysLeft < 1) {
                if (m_state.m_globalEvent == null && featureUnlocked && SettingsManager.Instance.m_gameSettings.m_enableWorldEvents.m_value) {
                    StartGlobalEvent();
                } else if (m_state.m_globalEvent != null) {
                    FinishGlobalEvent();
                }
            }
        }

        /// <summary>
        /// Picks an event, stores it with a random duration and percentage, then refreshes
        /// departments, spawns patients and posts a notification as the event type requires;
        /// patient and overrideDescription feed the notification.
        /// </summary>
        public void StartGlobalEvent(
            string worldEventName = "", 
            bool randomEvent = true,
            Entity patient = null,
            string overrideDescription = null) {

            GameDBWorldEvent gameDBWorldEvent;
            if (randomEvent) {
                // Collects only events not marked SkipRandomSelection.
                List<GameDBWorldEvent> worldEventList = new List<GameDBWorldEvent>();
                foreach (GameDBWorldEvent we in Database.Instance.GetEntries<GameDBWorldEvent>()) {
                    if (!we.SkipRandomSelection) {
                        worldEventList.Add(we);
                    }
                }

                // Random.Range with integers excludes the upper bound, so every listed event can
                // be chosen; at least one must be selectable, or indexing an empty list throws.
                gameDBWorldEvent = worldEventList[UnityEngine.Random.Range(0, worldEventList.Count)];
            } else {
                // The named event must exist, since the result is used without a null check.
                gameDBWorldEvent = Database.Instance.GetEntry<GameDBWorldEvent>(worldEventName);
            }

            if (gameDBWorldEvent.Type == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT) {
                // Don't run a department world event if no department has any diagnoses
                if (Hospital.Instance.GetRandomDepartmentWithDiagnoses(PatientMobility.MOBILE) == null) {
                    // Returns before any state changes, so m_daysLeft stays below 1 and OnDayStart
                    // tries again the next day.
                    return;
                }
            }

            m_state.m_globalEvent = gameDBWorldEvent;
            // The + 1 makes the maximum reachable: min 3 and max 5 give 3, 4 or 5 days.
            m_state.m_daysLeft = UnityEngine.Random.Range(gameDBWorldEvent.DurationDaysMin, gameDBWorldEvent.DurationDaysMax + 1);

            if (!randomEvent && DayTime.Instance.GetDayTimeHours() > 12.0f) {
                // Add a day if it's too late in the day, so the full duration is still reached
                m_state.m_daysLeft++;
            }

            // Rounds the percentage to a multiple of 5: min 12 and max 33 give Range(2, 7), so 10
            // to 30; min -30 and max -10 give -30 to -10.
            m_state.m_parameterPercent = UnityEngine.Random.Range(
                gameDBWorldEvent.ModifierMin / 5, 
                gameDBWorldEvent.ModifierMax / 5 + 1) * 5;

            if (gameDBWorldEvent.Type == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT) {
                // A second random pick, so the stored department need not be the one found by the
                // earlier check.
                Department department = Hospital.Instance.GetRandomDepartmentWithDiagnoses(PatientMobility.MOBILE);
                m_state.m_departmentType = department.GetDepartmentType();
            }

            if (gameDBWorldEvent.Type == GameDBWorldEventModifierType.MODIFIED_DIAGNOSIS_TYPES ||
                gameDBWorldEvent.Type == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT) {

                // Runs after m_globalEvent is set, so departments rebuilding their diagnoses
                // already see the new event.
                foreach (GameDBDepartment d in Database.Instance.GetEntries<GameDBDepartment>()) {
                    d.UpdateDiagnoses();
                }
            }

            if (gameDBWorldEvent.Type == GameDBWorldEventModifierType.MODIFIED_DIAGNOSIS_TYPES ||
                gameDBWorldEvent.Type == GameDBWorldEventModifierType.MODIFIED_PATIENT_NUMBERS_PERCENT ||
                gameDBWorldEvent.Type == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT) {

                InsuranceManager.Instance.SpawnPatients(true);
            }

            if (gameDBWorldEvent.Type == GameDBWorldEventModifierType.MODIFIED_STAFF_EFFICIENCY) {
                Hospital.Instance.InfectHospitalStaff();
                // Disease outbreak infects staff first, then reports the absolute percentage, so
                // -20 is shown as 20.
                NotificationManager.GetInstance().AddMessage(
                    patient,
                    "DLC_WORLD_EVENT_DISEASE_OUTBREAK",
                    StringTable.GetInstance().GetLocalizedText(
                        (string.IsNullOrEmpty(overrideDescription) ? gameDBWorldEvent.DescriptionID : overrideDescription),
                        Mathf.Abs(m_state.m_parameterPercent).ToString()),
                    string.Empty, string.Empty, 451);
            } else if (gameDBWorldEvent.Type == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT) {
                // The department message ignores patient and overrideDescription and adds the
                // department's localized name.
                NotificationManager.GetInstance().AddMessage(
                    null,
                    "NOTIF_GLOBAL_EVENT",
                    StringTable.GetInstance().GetLocalizedText(
                        gameDBWorldEvent.DescriptionID,
                        Mathf.Abs(m_state.m_parameterPercent).ToString()),
                    StringTable.GetInstance().GetLocalizedText(m_state.m_departmentType.Entry),
                    string.Empty, 451);
            } else {
                NotificationManager.GetInstance().AddMessage(
                    patient,
                    "NOTIF_GLOBAL_EVENT",
                    StringTable.GetInstance().GetLocalizedText(
                        (string.IsNullOrEmpty(overrideDescription) ? gameDBWorldEvent.DescriptionID : overrideDescription),
                        Mathf.Abs(m_state.m_parameterPercent).ToString()),
                    string.Empty, string.Empty, 451);
            }

            // Counts only events that got this far; the early return does not count.
            m_state.m_totalGlobalEvents++;
        }

        /// <summary>
        /// Requires an active event. Ends it, schedules the next, posts the end notice and
        /// refreshes anything the event had changed.
        /// </summary>
        public void FinishGlobalEvent(bool blockEndingNotification = false) {
            // The type is read before the event is cleared, because the later steps still need it.
            GameDBWorldEventModifierType eventModifierType = m_state.m_globalEvent.Entry.Type;
            m_state.m_globalEvent = null;

            if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null) {
                int DLC_DAYS_BETWEEN_GLOBAL_EVENTS_MIN = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DAYS_BETWEEN_GLOBAL_EVENTS_MIN").Value;
                int DLC_DAYS_BETWEEN_GLOBAL_EVENTS_MAX = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DAYS_BETWEEN_GLOBAL_EVENTS_MAX").Value;
                // Inclusive range, the same + 1 pattern as the event duration.
                m_state.m_daysLeft = UnityEngine.Random.Range(DLC_DAYS_BETWEEN_GLOBAL_EVENTS_MIN, DLC_DAYS_BETWEEN_GLOBAL_EVENTS_MAX + 1);
            } else {
                // Int32.MaxValue days keeps OnDayStart from reaching the start branch in any
                // normal game.
                m_state.m_daysLeft = Int32.MaxValue;
            }
            
            if (eventModifierType == GameDBWorldEventModifierType.MODIFIED_STAFF_EFFICIENCY) {
                // The outbreak end notice is posted even when blockEndingNotification is true.
                NotificationManager.GetInstance().AddMessage(
                    null,
                    "NOTIF_GLOBAL_EVENT_DISEASE_OUTBREAK_ENDED",
                    string.Empty,
                    string.Empty, string.Empty, 451);

                Hospital.Instance.CureInfectedHospitalStaff();
            } else {
                if (!blockEndingNotification) {
                    NotificationManager.GetInstance().AddMessage(
                    null,
                    "NOTIF_GLOBAL_EVENT_ENDED",
                    string.Empty,
                    string.Empty, string.Empty, 451);
                }
            }

            // Runs after m_globalEvent is cleared, so departments rebuild without the event.
            if (eventModifierType == GameDBWorldEventModifierType.MODIFIED_DIAGNOSIS_TYPES ||
                eventModifierType == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT) {

                foreach (GameDBDepartment d in Database.Instance.GetEntries<GameDBDepartment>()) {
                    d.UpdateDiagnoses();
                }
            }

            if (eventModifierType == GameDBWorldEventModifierType.MODIFIED_DIAGNOSIS_TYPES ||
                eventModifierType == GameDBWorldEventModifierType.MODIFIED_PATIENT_NUMBERS_PERCENT ||
                eventModifierType == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT) {

                InsuranceManager.Instance.SpawnPatients(true);
            }
        }

        /// <summary>
        /// Each of these getters returns the stored percentage only while an event of its own type
        /// is active, otherwise 0.
        /// </summary>
        public int GetInsurancePaymentModifier() {
            if (m_state.m_globalEvent != null &&
                m_state.m_globalEvent.Entry.Type == GameDBWorldEventModifierType.MODIFIED_INSURANCE_PAYMENTS_PERCENT) {

                return m_state.m_parameterPercent;
            }
            return 0;
        }

        public int GetIncomingPatientModifier() {
            if (m_state.m_globalEvent != null &&
                m_state.m_globalEvent.Entry.Type == GameDBWorldEventModifierType.MODIFIED_PATIENT_NUMBERS_PERCENT) {

                return m_state.m_parameterPercent;
            }
            return 0;
        }

        public int GetInfectedStaffPercent() {
            if (m_state.m_globalEvent != null &&
                m_state.m_globalEvent.Entry.Type == GameDBWorldEventModifierType.MODIFIED_STAFF_EFFICIENCY) {

                return m_state.m_parameterPercent;
            }
            return 0;
        }

        public bool IsMedicalConditionModifierActive() {
            if (m_state.m_globalEvent != null &&
                m_state.m_globalEvent.Entry.Type == GameDBWorldEventModifierType.MODIFIED_DIAGNOSIS_TYPES) {

                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs an active event, since it reads the event's Tag with no null check; a 20 percent
        /// event gives 1.2 and -30 gives 0.7 for tagged conditions.
        /// </summary>
        public float GetMedicalConditionModifier(GameDBMedicalCondition medicalCondition) {
            if (medicalCondition.HasTag(m_state.m_globalEvent.Entry.Tag)) {
                return 1.0f + (m_state.m_parameterPercent / 100.0f);
            }
            return 1.0f;
        }

        /// <summary>
        /// Compares by reference with the stored department entry; a stale m_departmentType after
        /// an event ends does not matter, because the event check fails first.
        /// </summary>
        public bool IsDepartmentModifierActive(GameDBDepartment department) {
            if (m_state.m_globalEvent != null &&
                m_state.m_globalEvent.Entry.Type == GameDBWorldEventModifierType.MORE_PATIENTS_FOR_A_RANDOM_DEPARTMENT_PERCENT &&
                m_state.m_departmentType != null &&
                m_state.m_departmentType.Entry == department) {

                return true;
            }
            return false;
        }

        /// <summary>
        /// Does not check for an active event, so callers use IsDepartmentModifierActive first; the
        /// percentage keeps its last value after an event ends.
        /// </summary>
        public float GetDepartmentModifier() {
            return 1.0f + (m_state.m_parameterPercent / 100.0f);
        }

        public bool HasEventForcingBiohazardClothes() {
            if (m_state.m_globalEvent != null && m_state.m_globalEvent.Entry.ForceBiohazardClothes) {
                return true;
            }
            return false;
        }
    }
}
