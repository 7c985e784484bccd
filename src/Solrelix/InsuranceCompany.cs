/*
 * Tracks one insurance company's progress in the hospital game: whether its unlock requirements
 * and ordered objectives are met, which rewards it has granted, and the patients it sends each
 * day. CheckRequirements tests every requirement through IsRequirementPassed against hospital,
 * department and insurance-manager statistics. CheckObjectives tests only the active objective,
 * applies its reward with ProcessReward and then resets the next objective's counters.
 * CalculatePatientCounts sets the day's outpatient and immobile counts, RespawnPatients fills
 * m_patientsSpawnedOutpatients and m_patientsSpawnedImmobile with generated patients, and
 * OnPatientSpawned moves a patient into m_patients, which RecyclePatients later sweeps to keep,
 * return or dismiss each one. Counts must be calculated before respawning, because the respawn
 * loops read them, and display texts for requirements and rewards are built from the same
 * condition data.
 */
using GLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace Solrelix
{
    /// <summary>
    /// Holds per-company progress and patient slots. Nearly every method reads
    /// m_gameDBInsuranceCompany.Entry, so that pointer must be set before the requirement,
    /// objective, text or spawning methods run.
    /// </summary>
    public class InsuranceCompany
    {
        /// <summary>
        /// Database entry holding this company's requirements, objectives, per-day patient numbers
        /// and icon; every use goes through .Entry.
        /// </summary>
        public GameDBPointer<GameDBInsuranceCompany> m_gameDBInsuranceCompany;

        /// <summary>
        /// Number of outpatients to generate this day; set by CalculatePatientCounts and used both
        /// as the slot count and as the distribution total in RespawnOutpatients.
        /// </summary>
        public int m_patientsSpawnedToday = 0;
        /// <summary>
        /// Number of immobile patients to generate this day; also the upper bound for the
        /// helicopter index and the zero test RecyclePatients uses to drop leftover immobile
        /// patients.
        /// </summary>
        public int m_immobileSpawnedToday = 0;

        /// <summary>
        /// Random index below m_immobileSpawnedToday, drawn in CalculatePatientCounts; the immobile
        /// patient generated at this index becomes a helicopter patient when the other helicopter
        /// conditions hold.
        /// </summary>
        public int m_helicopterSpawnedIndex1 = 0;
        public int m_helicopterSpawnedIndex2 = 0;
        /// <summary>
        /// Read in this class only by AddGeneratedPatient, as one of the conditions for turning an
        /// immobile spawn into a helicopter spawn.
        /// </summary>
        public bool m_thisInsuranceCompanySpawnsForHelicopterToday = false;

        /// <summary>
        /// Indexes line up with Entry.Requirements; EnsureReqirements builds it with one false per
        /// requirement, and CheckRequirements only ever flips entries to true.
        /// </summary>
        public List<bool> m_requirementsPassed = null; //One bool for each requirement, adds up the number of completed requirements
        /// <summary>
        /// Indexes line up with Entry.Objectives; EnsureReqirements pads it with false up to the
        /// objective count but never shrinks it.
        /// </summary>
        public List<bool> m_objectivesPassed = null; //One bool for each objective, adds up the number of completed objectives
        /// <summary>
        /// Advances by one for each passed objective in CheckObjectives; once it equals
        /// Entry.Objectives.Length every objective is done and CheckObjectives stops early.
        /// </summary>
        public int m_activeObjective = 0; //Number of the objective, that is awaiting to be completed

        /// <summary>
        /// While false, CalculatePatientCounts sets both daily counts to zero and RecyclePatients
        /// drops leftover immobile patients.
        /// </summary>
        public bool m_isContracted = false; //Contract responsibilities will only start once the player has contracted the insurance
        public bool m_hidden = false; //On the insurance screen
        /// <summary>
        /// Set by the MORE_MOBILE_PATIENTS reward; CalculatePatientCounts then adds
        /// Entry.UnlockedExtraPatientsPerDay to the base count.
        /// </summary>
        public bool m_unlockedExtraPatients = false; //Reward
        /// <summary>
        /// Set by the MORE_IMMOBILE_PATIENTS reward; CalculatePatientCounts then adds
        /// Entry.UnlockedExtraImmobilePerDay to the base count.
        /// </summary>
        public bool m_unlockedExtraImmobilePatients = false; //Reward

        /// <summary>
        /// Set by SET_MOBILE_PATIENT_COUNT; any value above zero replaces the configured base and
        /// extra outpatient count in CalculatePatientCounts.
        /// </summary>
        public int m_currentPatients = 0; //Reward
        /// <summary>
        /// Set by SET_IMMOBILE_PATIENT_COUNT; any value above zero replaces the configured base and
        /// extra immobile count in CalculatePatientCounts.
        /// </summary>
        public int m_currentImmobilePatients = 0; //Reward
        /// <summary>
        /// Set by PRESTIGE_BONUS and cleared by UpdateBonuses on the day start that brings the day
        /// counter to zero.
        /// </summary>
        public int m_prestigeBonusPercent = 0; //Reward
        /// <summary>
        /// Counts down once per day start in UpdateBonuses; a new bonus keeps the longer of the
        /// remaining and the offered duration.
        /// </summary>
        public int m_prestigeBonusDaysLeft = 0; //Reward

        /// <summary>
        /// Patients reported through OnPatientSpawned or AddSpawnedPatient, swept by
        /// RecyclePatients. Slots are nulled, never removed, and each new patient gets a freshly
        /// appended slot.
        /// </summary>
        public List<PatientSpawnSlot> m_patients;
        /// <summary>
        /// Outpatients generated by RespawnOutpatients, plus immobile spawns converted to mobile,
        /// that have not yet been reported through OnPatientSpawned; a slot's index equals the
        /// patient's generation index.
        /// </summary>
        public List<PatientSpawnSlot> m_patientsSpawnedOutpatients;
        /// <summary>
        /// Immobile and helicopter patients generated by RespawnImmobilePatients and not yet
        /// reported as spawned; indexed the same way as the outpatient list.
        /// </summary>
        public List<PatientSpawnSlot> m_patientsSpawnedImmobile;

        /// <summary>
        /// The three difficulty keys matched against a requirement's ConditionDatabaseID;
        /// ObjectiveDifficultyChanged pairs them with hard-core mode levels 1, 2 and 3 in this
        /// order.
        /// </summary>
        private const string HARDCORE_LEVEL_1 = "EASY_MODE";
        private const string HARDCORE_LEVEL_2 = "MEDIUM_MODE";
        private const string HARDCORE_LEVEL_3 = "HARDCORE_MODE";

        /// <summary>
        /// Leaves m_gameDBInsuranceCompany unset and both progress lists null; EnsureReqirements
        /// builds the lists lazily once the entry pointer has been assigned.
        /// </summary>
        public InsuranceCompany()
        {
            m_patients = new List<PatientSpawnSlot>();
            m_patientsSpawnedOutpatients = new List<PatientSpawnSlot>();
            m_patientsSpawnedImmobile = new List<PatientSpawnSlot>();
        }

        /// <summary>
        /// The entry is stored through the pointer field first, so EnsureReqirements can size both
        /// progress lists at once.
        /// </summary>
        public InsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            m_gameDBInsuranceCompany = gameDBInsuranceCompany;

            m_patients = new List<PatientSpawnSlot>();
            m_patientsSpawnedOutpatients = new List<PatientSpawnSlot>();
            m_patientsSpawnedImmobile = new List<PatientSpawnSlot>();

            EnsureReqirements();
        }

        public bool IsContracted()
        {
            return m_isContracted;
        }

        public void SetContracted(bool contracted)
        {
            m_isContracted = contracted;
        }

        public void SetHidden(bool hidden)
        {
            m_hidden = hidden;
        }

        /// <summary>
        /// Runs EnsureReqirements first so the flag list is sized; returns true when every
        /// requirement flag is set, which includes a company with no requirements and therefore an
        /// empty list.
        /// </summary>
        public bool IsAvailable()
        {
            EnsureReqirements();

            foreach (var pass in m_requirementsPassed)
            {
                if(pass == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sizes the progress lists to the database entry. The requirement list is rebuilt only
        /// when null or empty, so recorded passes survive repeated calls; the objective list is
        /// only padded, so objectives added to the entry later get false flags while existing flags
        /// stay.
        /// </summary>
        private void EnsureReqirements()
        {
            if (m_requirementsPassed == null || m_requirementsPassed.Count == 0)
            {
                m_requirementsPassed = new List<bool>();
                if (m_gameDBInsuranceCompany.Entry.Requirements != null)
                {
                    for (int i = 0; i < m_gameDBInsuranceCompany.Entry.Requirements.Length; i++)
                    {
                        m_requirementsPassed.Add(false);
                    }
                }
            }
            // A null objective list is created before the padding step below reads its Count.
            if (m_objectivesPassed == null)
            {
                m_objectivesPassed = new List<bool>();
            }
            // Example: 2 stored flags and 4 configured objectives add two false flags, at indexes
            // 2 and 3.
            if (m_gameDBInsuranceCompany.Entry.Objectives != null && m_objectivesPassed.Count < m_gameDBInsuranceCompany.Entry.Objectives.Length)
            {
                for (int i = m_objectivesPassed.Count; i < m_gameDBInsuranceCompany.Entry.Objectives.Length; i++)
                {
                    m_objectivesPassed.Add(false);
                }
            }
        }

        /// <summary>
        /// Clears all progress and restarts at the first objective; both lists are replaced by
        /// empty ones, which EnsureReqirements then refills from the entry with false flags.
        /// </summary>
        public void ResetRequirementsAndObjectives()
        {
            m_requirementsPassed = new List<bool>();
            m_objectivesPassed = new List<bool>();
            m_activeObjective = 0;
            EnsureReqirements();
        }

        /// <summary>
        /// Tests every requirement with IsRequirementPassed and records each pass permanently; a
        /// requirement that fails later keeps its flag. Side effects happen once, on the call that
        /// makes the company available.
        /// </summary>
        public void CheckRequirements(InsuranceCheckMode insuranceCheckMode)
        {
            // Returning before EnsureReqirements means a company without requirements never raises
            // the availability notification or analytics event.
            if (m_gameDBInsuranceCompany.Entry.Requirements == null)
            {
                return; //No reqirements specified, assume it is available from the get go...
            }

            EnsureReqirements();

            // Availability is sampled before updating so the transition can be detected; a company
            // that was already available gets no contract, notification or event again.
            bool wasUnavailable = !IsAvailable();

            int index = 0;
            // index walks in step with the requirement array, matching the flag list
            // EnsureReqirements built.
            foreach (var requirement in m_gameDBInsuranceCompany.Entry.Requirements)
            {
                bool passed = IsRequirementPassed(requirement, insuranceCheckMode);

                if (passed)
                {
                    m_requirementsPassed[index] = true;
                }
                index++;
            }

            if (wasUnavailable && IsAvailable())
            {
                // An always-available company is contracted at once and its patient counts are
                // computed from yesterday's prestige, so it starts sending patients without the
                // player contracting it.
                if(m_gameDBInsuranceCompany.Entry.AlwaysAvailable)
                {
                    m_isContracted = true;
                    CalculatePatientCounts(true);
                }
                else
                {
                    // Other companies only announce availability; contracting them goes through
                    // SetContracted.
                    NotificationManager.GetInstance().AddMessage(null, "NOTIF_INSUR_COMPANY_NOW_AVLBL", StringTable.GetInstance().GetLocalizedText(m_gameDBInsuranceCompany.Entry.NameLocID), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                }
                // Sent for both kinds of company, once per transition.
                AnalyticsManager.Instance.CreateEvent("game.InsuranceAvailable", "game.InsuranceCompanyID", m_gameDBInsuranceCompany.Entry.DatabaseID.ToString());
            }
        }

        /// <summary>
        /// Advances through objectives strictly in order. Only the active objective is tested; on a
        /// pass its reward is applied, the index moves on, ResetTracking zeroes the next
        /// objective's counters, and the loop tests that next objective in the same call, so
        /// several can complete at once. The first failure ends the loop.
        /// </summary>
        public void CheckObjectives(InsuranceCheckMode insuranceCheckMode)
        {
            // Returning here also skips UpdateBonuses, so a company without objectives never
            // counts a prestige bonus down.
            if (m_gameDBInsuranceCompany.Entry.Objectives == null)
            {
                return; //No objectives specified, assume nothing to do here then...
            }

            EnsureReqirements();

            // The bonus countdown runs at every day start before the completion check, so a
            // prestige bonus keeps expiring after the last objective is done.
            if(insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                UpdateBonuses();
            }

            if (m_activeObjective >= m_gameDBInsuranceCompany.Entry.Objectives.Length)
            {
                return; //No unfinished objectives
            }

            GameDBInsuranceCompanyObjective objective = m_gameDBInsuranceCompany.Entry.Objectives[m_activeObjective];
            // Stays true while objectives keep passing; a failed check sets it false and ends the
            // loop.
            bool objectiveFinished = true;

            // The body runs only while the active objective's flag is still false.
            while (!m_objectivesPassed[m_activeObjective] && objectiveFinished)
            {
                bool passed = IsRequirementPassed(objective.Requirement, insuranceCheckMode);

                if (passed)
                {
                    m_objectivesPassed[m_activeObjective] = true;
                    AnalyticsManager.Instance.CreateEvent("game.InsuranceObjectivePassed", "game.InsuranceCompanyID", m_gameDBInsuranceCompany.Entry.DatabaseID.ToString(), "game.InsuranceObjectiveIndex", m_activeObjective.ToString());
                    // Objectives whose reward is NONE pass without a notification; ProcessReward
                    // below is still called and does nothing for NONE.
                    if (objective.Reward.RewardType != InsuranceCompanyReward.NONE)
                    {
                        // The requirement text is built with the day-start flag, so day-counting
                        // progress includes today when checked at day start.
                        NotificationManager.GetInstance().AddMessage(null, "NOTIF_OBJECTIVE_PASSED", GetRequirementLocalizedText(objective.Requirement, insuranceCheckMode == InsuranceCheckMode.DAY_START) + "!\n" + StringTable.GetInstance().GetLocalizedText("REWARD") + ": " + GetRewardLocalizedText(objective.Reward), string.Empty, string.Empty, m_gameDBInsuranceCompany.Entry.IconIndex, 0, 0, 0, null, null);
                    }

                    ProcessReward(objective.Reward, insuranceCheckMode);

                    m_activeObjective++;
                    if (m_activeObjective >= m_gameDBInsuranceCompany.Entry.Objectives.Length)
                    {
                        return; //No unfinished objectives
                    }
                    objective = m_gameDBInsuranceCompany.Entry.Objectives[m_activeObjective];
                    // Resetting here makes progress toward the new objective start from zero at
                    // the moment it becomes active rather than from counts gathered earlier.
                    ResetTracking(objective);
                }
                else
                {
                    objectiveFinished = false;
                }
            }
        }

        /// <summary>
        /// Example: 2 days left becomes 1 on one day start and 0 on the next, and that second call
        /// clears the percent. The percent is cleared only by the call that lands exactly on zero.
        /// </summary>
        private void UpdateBonuses()
        {
            m_prestigeBonusDaysLeft--;
            if (m_prestigeBonusDaysLeft == 0)
            {
                m_prestigeBonusPercent = 0;
            }
        }

        /// <summary>
        /// Zeroes whichever counter the given objective will be judged by. Event, surgery and
        /// created-doctor counters live on the insurance manager's shared state, department
        /// counters on the department's persistent data; department variants do nothing when the
        /// department has no instance on the map.
        /// </summary>
        private void ResetTracking(GameDBInsuranceCompanyObjective objective)
        {
            if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_IN_ROW)
            {
                InsuranceManager.Instance.m_state.m_successfulEventsInARow = 0;
            }
            else if(objective.Requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_OF_TYPE)
            {
                // Only this objective's event type is zeroed; counts for other event types are
                // kept.
                InsuranceManager.Instance.m_state.m_successfulEventsOfType.Put(objective.Requirement.ConditionDatabaseID, 0);
            }
            else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_IN_ROW_OF_TYPE)
            {
                InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow.Put(objective.Requirement.ConditionDatabaseID, 0);
            }
            else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.SAVE_PATIENT_AFTER_COLLAPSES)
            {
                InsuranceManager.Instance.m_state.m_maxSurvivedCollapses = 0;
            }
            else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.PERFORM_SURGERY)
            {
                InsuranceManager.Instance.m_state.m_surgeries = 0;
            }
            else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.PERFORM_SURGERY_AT_DEPARTMENT)
            {
                // The department is resolved from its database id and then to its instance on the
                // map; with no instance there is nothing to reset.
                var department = Database.Instance.GetEntry<GameDBDepartment>(objective.Requirement.ConditionDatabaseID);
                Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                if(departmentInstance != null)
                {
                    departmentInstance.m_departmentPersistentData.m_surgeries = 0;
                }
            }

            #region Doc_Mode
            else if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null)
            {
                // Reached only for types not handled above, and only when the database has the
                // DLC_DOC_MODE_MODE_ENABLED tweakable entry.
                if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.CREATED_DOCTORS)
                {
                    InsuranceManager.Instance.m_state.m_createdDoctors = 0;
                }
                else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.CREATED_DOCTORS_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(objective.Requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                    if (departmentInstance != null)
                    {
                        departmentInstance.m_departmentPersistentData.m_createdDepartmentDoctors = 0;
                    }
                }
                else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_INTERN_MODE_AT_DEPARTMENT
                         || objective.Requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_RESIDENT_MODE_AT_DEPARTMENT
                         || objective.Requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_SPECIALIST_MODE_AT_DEPARTMENT)
                {
                    // Clears all three difficulty counters of that department, today and history,
                    // without showing a notification.
                    ResetTreatedControlledPatientWithDifficultySetting(objective.Requirement.ConditionDatabaseID);
                }
                else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.TREATED_CONTROLLED_PATIENTS_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(objective.Requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                    if (departmentInstance != null)
                    {
                        departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_controlledDoctorPatients = 0;
                        // History entries are zeroed too because
                        // GetDoctorControlledPatientsOnDepartment sums history and today together.
                        for (int i = departmentInstance.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
                        {
                            departmentInstance.m_departmentPersistentData.m_statistics[i].m_controlledDoctorPatients = 0;
                        }
                    }
                }
                else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.NO_DEAD_CONTROLLED_PATIENTS_DAYS)
                {
                    // Marks every history day as not clean (-1) so the no-death streak walk stops
                    // at them and only later days can build the streak.
                    ResetControlledDeadPatients();
                }
                else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.TREATED_CONTROLLED_DOCTORS_PATIENTS)
                {
                    // Touches only departments with a clinic and a first doctor specialization,
                    // the same set GetTreatedControlledDoctorsPatients sums over, and only the
                    // counter for the difficulty key in ConditionDatabaseID.
                    foreach (Department department in Hospital.Instance.m_departments)
                    {
                        GameDBDepartment type = department.GetDepartmentType();
                        if (type.NoClinic || type.FirstDoctorSpecialization == null)
                        {
                            continue;
                        }

                        if (objective.Requirement.ConditionDatabaseID == HARDCORE_LEVEL_1)
                        {
                            department.m_departmentPersistentData.m_todaysStatistics.m_treatedInternModePatients = 0;
                            for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
                            {
                                department.m_departmentPersistentData.m_statistics[i].m_treatedInternModePatients = 0;
                            }
                        }
                        else if (objective.Requirement.ConditionDatabaseID == HARDCORE_LEVEL_2)
                        {
                            department.m_departmentPersistentData.m_todaysStatistics.m_treatedResidentModePatients = 0;
                            for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
                            {
                                department.m_departmentPersistentData.m_statistics[i].m_treatedResidentModePatients = 0;
                            }
                        }
                        else if (objective.Requirement.ConditionDatabaseID == HARDCORE_LEVEL_3)
                        {
                            department.m_departmentPersistentData.m_todaysStatistics.m_treatedHardCoreModePatients = 0;
                            for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
                            {
                                department.m_departmentPersistentData.m_statistics[i].m_treatedHardCoreModePatients = 0;
                            }
                        }
                    }
                }
                else if (objective.Requirement.ConditionType == InsuranceCompanyConditionType.CORRECTLY_DIAGNOSED_CONTROLLED_DOCTORS_PATIENTS)
                {
                    // Zeroes the manager's correct-diagnosis counter for that difficulty key
                    // without a notification.
                    ResetControlledDoctorCorrectDiagnosesPatientWithDifficultySetting(objective.Requirement.ConditionDatabaseID);
                }
            }

            #endregion
        }

        /// <summary>
        /// Tests one requirement against live game state. Types gated on day start (treatment rate,
        /// prestige, prestige at a department or any specialized department, profitable days,
        /// department profit, and the no-sent-away and no-dead streaks) fall through and return
        /// false in any other mode, as do unknown types. Several branches raise a GlobalEvent each
        /// time they pass, so repeated checks repeat the event.
        /// </summary>
        bool IsRequirementPassed(GameDBInsuranceCompanyRequirement requirement, InsuranceCheckMode insuranceCheckMode)
        {
            bool passed = false;

            if (requirement.ConditionType == InsuranceCompanyConditionType.TREATMENT_SUCCESS_RATE && insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                if (Hospital.Instance.m_state.m_dailyStatistics.m_treatedPercentage >= requirement.ConditionValue)
                {
                    Debug.Log("Passed treated percentage, currently: " + Hospital.Instance.m_state.m_dailyStatistics.m_treatedPercentage);
                    passed = true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS)
            {
                // All-time total plus today's count. Example: 120 earlier and 8 today make 128,
                // which meets a target of 125.
                int treatedSoFar = Hospital.Instance.m_state.m_allTimeStatistics.m_treatedPatients + Hospital.Instance.m_state.m_dailyStatistics.m_treatedPatients;
                if (treatedSoFar >= requirement.ConditionValue)
                {
                    passed = true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY_AT_DEPARTMENT)
            {
                var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                if (departmentInstance != null)
                {
                    // Only today's count at that department is compared; a missing department
                    // instance fails the check.
                    int treatedSoFarToday = departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_treatedPatients;
                    if (treatedSoFarToday >= requirement.ConditionValue)
                    {
                        passed = true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY)
            {
                if (Hospital.Instance.m_state.m_dailyStatistics.m_treatedPatients >= requirement.ConditionValue)
                {
                    // The PATIENTS_TREATED event carries the condition type name as its id and
                    // fires on every passing check.
                    GlobalEvent globalTreatedEvent = new GlobalEvent();
                    globalTreatedEvent.m_eventType = GlobalEventType.PATIENTS_TREATED;
                    globalTreatedEvent.m_databaseID = requirement.ConditionType.ToString();
                    GlobalEventManager.Instance.OnGlobalEvent(globalTreatedEvent);

                    passed = true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.WORKING_ROOMS)
            {
                // Passes when any single department has at least ConditionValue rooms of the type;
                // counts from different departments are not added together.
                foreach (Department department in Hospital.Instance.m_departments)
                {
                    if (department.GetRoomCount(requirement.ConditionDatabaseID, true) >= requirement.ConditionValue)
                    {
                        passed = true;
                        break;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.WORKING_CLINIC_AT_DEPARTMENT)
            {
                // Department resolved from its database id and then to its map instance; no
                // instance means the check fails.
                var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                if (departmentInstance != null)
                {
                    // Passes while the department currently accepts outpatients; the event carries
                    // that department's type.
                    if (departmentInstance.AcceptsOutpatients())
                    {
                        GlobalEvent globalTreatedEvent = new GlobalEvent();
                        globalTreatedEvent.m_eventType = GlobalEventType.FUNCTIONAL_CLINIC_AT_DEPARTMENT;
                        globalTreatedEvent.m_department = departmentInstance.GetDepartmentType();
                        GlobalEventManager.Instance.OnGlobalEvent(globalTreatedEvent);

                        passed = true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.WORKING_HOSPITALIZATION_AT_DEPARTMENT)
            {
                var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                if (departmentInstance != null)
                {
                    // Same pattern as the clinic check, testing whether the department accepts
                    // inpatients.
                    if (departmentInstance.AcceptsInpatients())
                    {
                        GlobalEvent globalTreatedEvent = new GlobalEvent();
                        globalTreatedEvent.m_eventType = GlobalEventType.FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT;
                        globalTreatedEvent.m_department = departmentInstance.GetDepartmentType();
                        GlobalEventManager.Instance.OnGlobalEvent(globalTreatedEvent);

                        passed = true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE && insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                DailyStatistics yesterdayStatistics = Hospital.Instance.m_state.m_dailyStatistics;
                // Reputation is scaled by 100 before comparing. Example: 0.65 gives 65, which
                // meets a target of 60.
                if (yesterdayStatistics.m_reputation * 100f >= requirement.ConditionValue)
                {
                    return true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE_AT_DEPARTMENT && insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                if (departmentInstance != null)
                {
                    if (departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_reputation * 100f >= requirement.ConditionValue)
                    {
                        return true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_IMMOBILE_PATIENTS)
            {
                // Ambulance-patient totals, all-time plus today, are what this type counts.
                int treatedSoFarToday = Hospital.Instance.m_state.m_allTimeStatistics.m_treatedAmbulancePatients + Hospital.Instance.m_state.m_dailyStatistics.m_treatedAmbulancePatients;
                if (treatedSoFarToday >= requirement.ConditionValue)
                {
                    GlobalEvent globalTreatedEvent = new GlobalEvent();
                    globalTreatedEvent.m_eventType = GlobalEventType.HOSPITALIZED_PATIENTS_TREATED;
                    GlobalEventManager.Instance.OnGlobalEvent(globalTreatedEvent);

                    passed = true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.NUMBER_OF_AMBULANCES)
            {
                if (AmbulanceManager.Instance.GetAmbulanceCount() >= requirement.ConditionValue)
                {
                    passed = true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.BALANCE)
            {
                if (Hospital.Instance.m_state.m_budget.m_currentBalance >= requirement.ConditionValue)
                {
                    passed = true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PROFITABLE_DAYS && insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                // Consecutive profitable days as reported by the hospital, checked only at day
                // start.
                int profitableDaysInARow = Hospital.Instance.GetProfitDaysInARow();
                if (profitableDaysInARow >= requirement.ConditionValue)
                {
                    GlobalEvent globalEvent = new GlobalEvent();
                    globalEvent.m_eventType = GlobalEventType.GAME_MODE_PROFIT_MADE;
                    GlobalEventManager.Instance.OnGlobalEvent(globalEvent);

                    passed = true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PROFIT_PER_DAY_AT_DEPARTMENT && insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                if (departmentInstance != null)
                {
                    // Compares today's running profit at that department, checked only at day
                    // start.
                    if (departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_runningProfit >= requirement.ConditionValue)
                    {
                        return true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.BANK_BALANCE)
            {
                // Passes once the loan is exactly zero, without looking at the balance; the event
                // fires on each passing check.
                if (Hospital.Instance.m_state.m_budget.m_loan == 0)
                {
                    GlobalEvent globalEvent = new GlobalEvent();
                    globalEvent.m_eventType = GlobalEventType.GAME_MODE_MONEY_RETURNED;
                    GlobalEventManager.Instance.OnGlobalEvent(globalEvent);

                    passed = true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.WORKING_CLINIC_AT_ANY_SPECIALIZED_DEPARTMENT)
            {
                // A specialized department is one with a clinic and a first doctor specialization
                // that is not the DPT_EMERGENCY entry; the first such department accepting
                // outpatients passes.
                GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
                foreach (Department department in Hospital.Instance.m_departments)
                {
                    GameDBDepartment type = department.GetDepartmentType();
                    if (type.NoClinic || type.FirstDoctorSpecialization == null || type == emergencyDepartment)
                    {
                        continue;
                    }

                    if (department.AcceptsOutpatients())
                    {
                        return true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.WORKING_HOSPITALIZATION_AT_ANY_SPECIALIZED_DEPARTMENT)
            {
                // Same filter as the clinic case, testing inpatients instead.
                GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
                foreach (Department department in Hospital.Instance.m_departments)
                {
                    GameDBDepartment type = department.GetDepartmentType();
                    if (type.NoClinic || type.FirstDoctorSpecialization == null || type == emergencyDepartment)
                    {
                        continue;
                    }

                    if (department.AcceptsInpatients())
                    {
                        return true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.SAVE_PATIENT_AFTER_COLLAPSES)
            {
                // These shared counters are zeroed by ResetTracking when their objective becomes
                // active, so they measure progress since then.
                if (InsuranceManager.Instance.m_state.m_maxSurvivedCollapses >= requirement.ConditionValue)
                {
                    return true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PERFORM_SURGERY)
            {
                if (InsuranceManager.Instance.m_state.m_surgeries >= requirement.ConditionValue)
                {
                    return true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PERFORM_SURGERY_AT_DEPARTMENT)
            {
                // Uses the department's own surgery counter, which ResetTracking zeroes for this
                // objective type.
                var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                if (departmentInstance != null)
                {
                    if (departmentInstance.m_departmentPersistentData.m_surgeries >= requirement.ConditionValue)
                    {
                        return true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE_AT_ANY_SPECIALIZED_DEPARTMENT && insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
                foreach (Department department in Hospital.Instance.m_departments)
                {
                    GameDBDepartment type = department.GetDepartmentType();

                    if (type.NoClinic || type.FirstDoctorSpecialization == null || type == emergencyDepartment)
                    {
                        continue;
                    }

                    // Uses a strict comparison, unlike the other prestige checks, so a scaled
                    // reputation exactly equal to the target does not pass.
                    if (department.m_departmentPersistentData.m_todaysStatistics.m_reputation * 100f > requirement.ConditionValue)
                    {
                        return true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY_AT_ANY_SPECIALIZED_DEPARTMENT)
            {
                GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
                foreach (Department department in Hospital.Instance.m_departments)
                {
                    GameDBDepartment type = department.GetDepartmentType();

                    if (type.NoClinic || type.FirstDoctorSpecialization == null || type == emergencyDepartment)
                    {
                        continue;
                    }

                    // Does not stop at the first match; any filtered department reaching the
                    // target sets the result.
                    int treatedSoFarToday = department.m_departmentPersistentData.m_todaysStatistics.m_treatedPatients;
                    if (treatedSoFarToday >= requirement.ConditionValue)
                    {
                        passed = true;
                    }
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_OF_TYPE)
            {
                // Reads the shared per-event-type counter keyed by the condition's database id.
                int currentValue = InsuranceManager.Instance.m_state.m_successfulEventsOfType[requirement.ConditionDatabaseID];
                if (currentValue >= requirement.ConditionValue)
                {
                    return true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_IN_ROW_OF_TYPE)
            {
                // The in-a-row counter per event type, zeroed by ResetTracking when its objective
                // activates.
                int currentValue = InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow[requirement.ConditionDatabaseID];
                if (currentValue >= requirement.ConditionValue)
                {
                    return true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_IN_ROW)
            {
                if (InsuranceManager.Instance.m_state.m_successfulEventsInARow >= requirement.ConditionValue)
                {
                    return true;
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.NUMBER_OF_FULLY_WORKING_DEPARTMENTS)
            {
                // A no-clinic department counts when it accepts inpatients, one without a first
                // doctor specialization when it accepts outpatients, and any other only when it
                // accepts both. Example: three departments, one of each kind, where the third
                // accepts only outpatients, give 2.
                int fullyWorkingDepartments = 0;

                foreach (Department department in Hospital.Instance.m_departments)
                {
                    GameDBDepartment type = department.m_departmentPersistentData.m_departmentType.Entry;

                    if (type.NoClinic)
                    {
                        if (department.AcceptsInpatients())
                        {
                            fullyWorkingDepartments++;
                        }
                    }
                    else if (type.FirstDoctorSpecialization == null)
                    {
                        if (department.AcceptsOutpatients())
                        {
                            fullyWorkingDepartments++;
                        }
                    }
                    else
                    {
                        if (department.AcceptsInpatients() && department.AcceptsOutpatients())
                        {
                            fullyWorkingDepartments++;
                        }
                    }
                }

                return fullyWorkingDepartments >= requirement.ConditionValue;
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.NO_PATIENTS_SENT_AWAY_OR_WENT_AWAY_DAYS && insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                // Met when the clean streak, counted with today included, reaches ConditionValue.
                return requirement.ConditionValue <= GetDaysWithNoSentAwayPatients(true);
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.NO_DEAD_PATIENTS_DAYS && insuranceCheckMode == InsuranceCheckMode.DAY_START)
            {
                // Same rule for the streak of days without dead patients.
                return requirement.ConditionValue <= GetDaysWithNoDeadPatients(true);
            }
            #region Doc_Mode
            else if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null)
            {
                // Doc-mode types are evaluated only when the DLC_DOC_MODE_MODE_ENABLED tweakable
                // exists in the database; otherwise they return false.
                if (requirement.ConditionType == InsuranceCompanyConditionType.CREATED_DOCTORS)
                {
                    // Uses exact equality with ConditionValue rather than an at-least comparison.
                    if (InsuranceManager.Instance.m_state.m_createdDoctors == requirement.ConditionValue)
                    {
                        passed = true;
                        GlobalEvent globalEvent = new GlobalEvent();
                        globalEvent.m_eventType = GlobalEventType.GAME_MODE_INSURANCE_OBJECTIVE_FINISHED;
                        globalEvent.m_databaseID = requirement.ConditionType.ToString();
                        GlobalEventManager.Instance.OnGlobalEvent(globalEvent);
                    }
                }
                if (requirement.ConditionType == InsuranceCompanyConditionType.CREATED_DOCTORS_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                    if (departmentInstance != null)
                    {
                        if (departmentInstance.m_departmentPersistentData.m_createdDepartmentDoctors == requirement.ConditionValue)
                        {
                            passed = true;
                            GlobalEvent globalEvent = new GlobalEvent();
                            globalEvent.m_eventType = GlobalEventType.GAME_MODE_INSURANCE_OBJECTIVE_FINISHED;
                            globalEvent.m_databaseID = requirement.ConditionType.ToString();
                            GlobalEventManager.Instance.OnGlobalEvent(globalEvent);
                        }
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_INTERN_MODE_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                    // If the current hard-core level is not 1, the department's difficulty
                    // counters are cleared first, with a notification when today's intern-mode
                    // count was positive, so only treatments done at the matching level count
                    // toward the target.
                    if (HardCoreModePanelController.GetHardCoreModeLevel() != 1)
                    {
                        ResetTreatedControlledPatientWithDifficultySetting(requirement.ConditionDatabaseID, true, 1);
                    }

                    if (departmentInstance != null)
                    {
                        // History plus today, from GetPatientsTreatedWithInternModeOnDepartment.
                        int treatedSoFarToday = GetPatientsTreatedWithInternModeOnDepartment(departmentInstance);
                        if (treatedSoFarToday >= requirement.ConditionValue)
                        {
                            passed = true;
                            GlobalEvent globalEvent = new GlobalEvent();
                            globalEvent.m_eventType = GlobalEventType.GAME_MODE_INSURANCE_OBJECTIVE_FINISHED;
                            globalEvent.m_databaseID = requirement.ConditionType.ToString();
                            GlobalEventManager.Instance.OnGlobalEvent(globalEvent);
                        }
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_RESIDENT_MODE_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                    // Same reset rule as the intern case, for level 2.
                    if (HardCoreModePanelController.GetHardCoreModeLevel() != 2)
                    {
                        ResetTreatedControlledPatientWithDifficultySetting(requirement.ConditionDatabaseID, true, 2);
                    }

                    if (departmentInstance != null)
                    {
                        int treatedSoFarToday = GetPatientsTreatedWithResidentModeOnDepartment(departmentInstance);
                        if (treatedSoFarToday >= requirement.ConditionValue)
                        {
                            passed = true;
                        }
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_SPECIALIST_MODE_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                    // Same reset rule, for level 3.
                    if (HardCoreModePanelController.GetHardCoreModeLevel() != 3)
                    {
                        ResetTreatedControlledPatientWithDifficultySetting(requirement.ConditionDatabaseID, true, 3);
                    }

                    if (departmentInstance != null)
                    {
                        int treatedSoFarToday = GetPatientsTreatedWithHardCoreModeOnDepartment(departmentInstance);
                        if (treatedSoFarToday >= requirement.ConditionValue)
                        {
                            passed = true;
                        }
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_CONTROLLED_PATIENTS_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                    if (departmentInstance != null)
                    {
                        // Sum over history plus today of doctor-controlled patients at the
                        // department.
                        int controlledPatients = GetDoctorControlledPatientsOnDepartment(departmentInstance);
                        if (controlledPatients >= requirement.ConditionValue)
                        {
                            passed = true;
                        }
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.REACHED_CERTAIN_LEVEL_WITH_CREATED_CHARACTER)
                {
                    // Highest level among player-created employees of the role named by
                    // ConditionDatabaseID.
                    int maxLevel = GetMaxReachedLevelWithCreatedCharacter(requirement.ConditionDatabaseID);
                    if (maxLevel >= requirement.ConditionValue)
                    {
                        passed = true;
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.NO_DEAD_CONTROLLED_PATIENTS_DAYS)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

                    if (departmentInstance != null)
                    {
                        // Streak of days with no deaths among controlled patients; it needs a
                        // controlled doctor at the department and counts today only at day start.
                        int noDeadPatientDays = GetDaysWithNoDeadControlledPatients(departmentInstance, insuranceCheckMode == InsuranceCheckMode.DAY_START);
                        if (noDeadPatientDays >= requirement.ConditionValue)
                        {
                            passed = true;
                        }
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_CONTROLLED_DOCTORS_PATIENTS)
                {
                    // Total for the difficulty key across every department with a clinic and a
                    // first doctor specialization, history plus today.
                    int controlledDoctorsPatients = GetTreatedControlledDoctorsPatients(requirement.ConditionDatabaseID);
                    if (controlledDoctorsPatients >= requirement.ConditionValue)
                    {
                        passed = true;
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.CORRECTLY_DIAGNOSED_CONTROLLED_DOCTORS_PATIENTS)
                {
                    // A changed difficulty clears the counter for this key, notifying if it was
                    // positive, before reading it, so the count restarts at zero.
                    if (ObjectiveDifficultyChanged(requirement.ConditionDatabaseID))
                    {
                        ResetControlledDoctorCorrectDiagnosesPatientWithDifficultySetting(requirement.ConditionDatabaseID, true);
                    }

                    int controlledDoctorsPatients = GetDiagnosedControlledDoctorsPatients(requirement.ConditionDatabaseID);
                    if (controlledDoctorsPatients >= requirement.ConditionValue)
                    {
                        passed = true;
                    }
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.REACHED_DOCTORS_RATING)
                {
                    // Passes when any controlled doctor with a live entity has an average patient
                    // score of at least ConditionValue; pointers without an entity are skipped.
                    if (Hospital.Instance.m_state.m_controlledDoctors != null)
                    {
                        foreach (EntityIDPointer<Entity> characterPointer in Hospital.Instance.m_state.m_controlledDoctors)
                        {
                            if (characterPointer.GetEntity() != null)
                            {
                                BehaviorDoctor doctorBeh = characterPointer.GetEntity().GetComponent<BehaviorDoctor>();
                                if (doctorBeh.GetAveragePatientScore() >= requirement.ConditionValue)
                                {
                                    passed = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            return passed;
        }

        #region Doc_Mode_Methods
        /// <summary>
        /// Sums the treated count for one difficulty key: positive history entries plus today's
        /// value, over departments with a clinic and a first doctor specialization. An unknown key
        /// adds nothing and yields 0. Example: history 3, -1, 2 and today 4 give 3 + 2 + 4 = 9.
        /// </summary>
        private static int GetTreatedControlledDoctorsPatients(string hardcoreModeLevel)
        {
            int treated = 0;
            foreach (Department department in Hospital.Instance.m_departments)
            {
                GameDBDepartment type = department.GetDepartmentType();
                if (type.NoClinic || type.FirstDoctorSpecialization == null)
                {
                    continue;
                }

                for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
                {
                    if (hardcoreModeLevel == HARDCORE_LEVEL_1)
                    {
                        if (department.m_departmentPersistentData.m_statistics[i].m_treatedInternModePatients > 0)
                        {
                            treated += department.m_departmentPersistentData.m_statistics[i].m_treatedInternModePatients;
                        }
                    }
                    else if (hardcoreModeLevel == HARDCORE_LEVEL_2)
                    {
                        if (department.m_departmentPersistentData.m_statistics[i].m_treatedResidentModePatients > 0)
                        {
                            treated += department.m_departmentPersistentData.m_statistics[i].m_treatedResidentModePatients;
                        }
                    }
                    else if (hardcoreModeLevel == HARDCORE_LEVEL_3)
                    {
                        if (department.m_departmentPersistentData.m_statistics[i].m_treatedHardCoreModePatients > 0)
                        {
                            treated += department.m_departmentPersistentData.m_statistics[i].m_treatedHardCoreModePatients;
                        }
                    }
                }

                if (hardcoreModeLevel == HARDCORE_LEVEL_1)
                {
                    treated += department.m_departmentPersistentData.m_todaysStatistics.m_treatedInternModePatients;
                }
                else if (hardcoreModeLevel == HARDCORE_LEVEL_2)
                {
                    treated += department.m_departmentPersistentData.m_todaysStatistics.m_treatedResidentModePatients;
                }
                else if (hardcoreModeLevel == HARDCORE_LEVEL_3)
                {
                    treated += department.m_departmentPersistentData.m_todaysStatistics.m_treatedHardCoreModePatients;
                }
            }
            return treated;
        }

        /// <summary>
        /// Returns the manager's correct-diagnosis counter for the difficulty key, or -1 for any
        /// other string, which fails every target of zero or more.
        /// </summary>
        private static int GetDiagnosedControlledDoctorsPatients(string hardcoreModeLevel)
        {
            if (hardcoreModeLevel == HARDCORE_LEVEL_1)
            {
                return InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode1;
            }
            else if (hardcoreModeLevel == HARDCORE_LEVEL_2)
            {
                return InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode2;
            }
            else if (hardcoreModeLevel == HARDCORE_LEVEL_3)
            {
                return InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode3;
            }

            return -1;
        }

        /// <summary>
        /// Length of the current run of days without untreated patients. Today must be clean or the
        /// result is 0; today adds one only at day start, then history is walked from its last
        /// entry backward until a day with any untreated patient. Example: a clean today at day
        /// start and history ending 3, 0, 0 give 1 + 2 = 3.
        /// </summary>
        private static int GetDaysWithNoSentAwayPatients(bool dayStart)
        {
            int noSentAwayPatientsDays = 0;

            if (Hospital.Instance.m_state.m_dailyStatistics.m_untreatedPatients == 0)
            {
                if (dayStart)
                {
                    noSentAwayPatientsDays++;
                }
                for (int i = Hospital.Instance.m_state.m_statisticsHistory.Count - 1; i >= 0; i--)
                {
                    if (Hospital.Instance.m_state.m_statisticsHistory[i].m_untreatedPatients > 0)
                    {
                        return noSentAwayPatientsDays;
                    }
                    noSentAwayPatientsDays++;
                }
            }

            return noSentAwayPatientsDays;
        }

        /// <summary>
        /// Same streak rule as GetDaysWithNoSentAwayPatients, counting days without dead patients.
        /// </summary>
        private static int GetDaysWithNoDeadPatients(bool dayStart)
        {
            int noDeadPatientsDays = 0;

            if (Hospital.Instance.m_state.m_dailyStatistics.m_deadPatients == 0)
            {
                if (dayStart)
                {
                    noDeadPatientsDays++;
                }
                for (int i = Hospital.Instance.m_state.m_statisticsHistory.Count - 1; i >= 0; i--)
                {
                    if (Hospital.Instance.m_state.m_statisticsHistory[i].m_deadPatients > 0)
                    {
                        return noDeadPatientsDays;
                    }
                    noDeadPatientsDays++;
                }
            }

            return noDeadPatientsDays;
        }

        /// <summary>
        /// Per-department streak of days with no dead controlled patients. Today must have zero
        /// such deaths and a controlled doctor must belong to the department, or the result is 0.
        /// Any nonzero history entry ends the walk, including the -1 written by
        /// ResetControlledDeadPatients, so a reset restarts the streak.
        /// </summary>
        public static int GetDaysWithNoDeadControlledPatients(Department department, bool dayStart)
        {
            int noDeadPatientsDays = 0;

            if (department.m_departmentPersistentData.m_todaysStatistics.m_deadControlledPatients == 0 && CheckControlledDoctors(department))
            {
                if (dayStart)
                {
                    noDeadPatientsDays++;
                }
                for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
                {
                    if (department.m_departmentPersistentData.m_statistics[i].m_deadControlledPatients != 0)
                    {
                        return noDeadPatientsDays;
                    }
                    noDeadPatientsDays++;
                }
            }

            return noDeadPatientsDays;
        }

        /// <summary>
        /// Sums positive intern-mode history entries at the department and adds today's count
        /// without that check.
        /// </summary>
        private static int GetPatientsTreatedWithInternModeOnDepartment(Department department)
        {
            int treated = 0;
            for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
            {
                if (department.m_departmentPersistentData.m_statistics[i].m_treatedInternModePatients > 0)
                {
                    treated += department.m_departmentPersistentData.m_statistics[i].m_treatedInternModePatients;
                }
            }
            return treated + department.m_departmentPersistentData.m_todaysStatistics.m_treatedInternModePatients;
        }
        /// <summary>
        /// Same sum as the intern-mode version, over the resident-mode counters.
        /// </summary>
        private static int GetPatientsTreatedWithResidentModeOnDepartment(Department department)
        {
            int treated = 0;
            for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
            {
                if (department.m_departmentPersistentData.m_statistics[i].m_treatedResidentModePatients > 0)
                {
                    treated += department.m_departmentPersistentData.m_statistics[i].m_treatedResidentModePatients;
                }
            }
            return treated + department.m_departmentPersistentData.m_todaysStatistics.m_treatedResidentModePatients;
        }

        /// <summary>
        /// Same sum, over the hard-core-mode counters.
        /// </summary>
        private static int GetPatientsTreatedWithHardCoreModeOnDepartment(Department department)
        {
            int treated = 0;
            for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
            {
                if (department.m_departmentPersistentData.m_statistics[i].m_treatedHardCoreModePatients > 0)
                {
                    treated += department.m_departmentPersistentData.m_statistics[i].m_treatedHardCoreModePatients;
                }
            }
            return treated + department.m_departmentPersistentData.m_todaysStatistics.m_treatedHardCoreModePatients;
        }

        /// <summary>
        /// History counts are added to today's. For example 3 history days with counts
        /// 2,0,1 plus 4 today gives 3+4 = 7.
        /// </summary>
        private static int GetDoctorControlledPatientsOnDepartment(Department department)
        {
            int controlledPatients = 0;
            for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
            {
                // Only positive history values are added, so negative markers never lower the
                // total.
                if (department.m_departmentPersistentData.m_statistics[i].m_controlledDoctorPatients > 0)
                {
                    controlledPatients += department.m_departmentPersistentData.m_statistics[i].m_controlledDoctorPatients;
                }
            }
            return controlledPatients + department.m_departmentPersistentData.m_todaysStatistics.m_controlledDoctorPatients;
        }

        /// <summary>
        /// Highest m_level among employees flagged as player-created whose behavior matches the
        /// role string DOCTOR, NURSE, LAB_SPECIALIST or JANITOR; any other string, or no such
        /// employee, returns 0.
        /// </summary>
        private static int GetMaxReachedLevelWithCreatedCharacter(string characterType)
        {
            int maxLevel = 0;
            foreach (var character in Hospital.Instance.m_characters)
            {
                if (character.GetComponent<EmployeeComponent>() != null && character.GetComponent<EmployeeComponent>().m_state.m_playerCreatedCharacter)
                {
                    if (characterType == "DOCTOR")
                    {
                        if (character.GetComponent<BehaviorDoctor>() != null && character.GetComponent<EmployeeComponent>().m_state.m_level > maxLevel)
                        {
                            maxLevel = character.GetComponent<EmployeeComponent>().m_state.m_level;
                        }
                    }
                    else if (characterType == "NURSE")
                    {
                        if (character.GetComponent<BehaviorNurse>() != null && character.GetComponent<EmployeeComponent>().m_state.m_level > maxLevel)
                        {
                            maxLevel = character.GetComponent<EmployeeComponent>().m_state.m_level;
                        }
                    }
                    else if (characterType == "LAB_SPECIALIST")
                    {
                        if (character.GetComponent<BehaviorLabSpecialist>() != null && character.GetComponent<EmployeeComponent>().m_state.m_level > maxLevel)
                        {
                            maxLevel = character.GetComponent<EmployeeComponent>().m_state.m_level;
                        }
                    }
                    else if (characterType == "JANITOR")
                    {
                        if (character.GetComponent<BehaviorJanitor>() != null && character.GetComponent<EmployeeComponent>().m_state.m_level > maxLevel)
                        {
                            maxLevel = character.GetComponent<EmployeeComponent>().m_state.m_level;
                        }
                    }
                }
            }
            return maxLevel;
        }

        /// <summary>
        /// Returns true when any controlled doctor's Behavior reports the given department, and
        /// false when there are no controlled doctors.
        /// </summary>
        public static bool CheckControlledDoctors(Department department)
        {
            if (Hospital.Instance.m_state.m_controlledDoctors.Count > 0)
            {
                foreach (var characterId in Hospital.Instance.m_state.m_controlledDoctors)
                {
                    if (characterId.GetEntity().GetComponent<Behavior>().GetDepartment() == department)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Restarts no-death tracking for controlled patients: today's department counts go to 0,
        /// while every history entry and the hospital's daily value go to -1.
        /// GetDaysWithNoDeadControlledPatients treats any nonzero history value as a break, so
        /// older days no longer count.
        /// </summary>
        public static void ResetControlledDeadPatients()
        {
            Hospital.Instance.m_state.m_dailyStatistics.m_deadControlledPatients = -1;
            foreach (var department in Hospital.Instance.m_departments)
            {
                if (department != null)
                {
                    department.m_departmentPersistentData.m_todaysStatistics.m_deadControlledPatients = 0;
                    for (int i = department.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
                    {
                        department.m_departmentPersistentData.m_statistics[i].m_deadControlledPatients = -1;
                    }
                }
            }
        }
        /// <summary>
        /// Clears all three difficulty counters of the department, today and history, whatever
        /// hardCoreModeLevel is. The notification shows only when showResetNotification is set and
        /// today's counter for the given level (1 intern, 2 resident, 3 hard-core) is above zero;
        /// the default level 0 never notifies. A department with no map instance is left alone.
        /// </summary>
        public static void ResetTreatedControlledPatientWithDifficultySetting(string objectiveCondition, bool showResetNotification = false, int hardCoreModeLevel = 0)
        {
            var department = Database.Instance.GetEntry<GameDBDepartment>(objectiveCondition);
            Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);

            if (departmentInstance != null)
            {
                if (showResetNotification)
                {
                    if ((hardCoreModeLevel == 1 && departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_treatedInternModePatients > 0) ||
                        (hardCoreModeLevel == 2 && departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_treatedResidentModePatients > 0) ||
                        (hardCoreModeLevel == 3 && departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_treatedHardCoreModePatients > 0))
                    {
                        NotificationManager.GetInstance().AddMessage(null, "NOTIF_INSURANCE_OBJ_RESET", string.Empty, string.Empty, string.Empty, 207, 0, 0, 0, null, null);
                    }
                }

                departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_treatedInternModePatients = 0;
                departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_treatedResidentModePatients = 0;
                departmentInstance.m_departmentPersistentData.m_todaysStatistics.m_treatedHardCoreModePatients = 0;
                for (int i = departmentInstance.m_departmentPersistentData.m_statistics.Count - 1; i >= 0; i--)
                {
                    departmentInstance.m_departmentPersistentData.m_statistics[i].m_treatedInternModePatients = 0;
                    departmentInstance.m_departmentPersistentData.m_statistics[i].m_treatedResidentModePatients = 0;
                    departmentInstance.m_departmentPersistentData.m_statistics[i].m_treatedHardCoreModePatients = 0;
                }
            }
        }
        /// <summary>
        /// True when the condition names a difficulty key whose level differs from the current
        /// hard-core level; any other condition string returns false.
        /// </summary>
        private bool ObjectiveDifficultyChanged(string objectiveCondition)
        {
            if (objectiveCondition == HARDCORE_LEVEL_1 && HardCoreModePanelController.GetHardCoreModeLevel() != 1)
            {
                return true;
            }
            else if (objectiveCondition == HARDCORE_LEVEL_2 && HardCoreModePanelController.GetHardCoreModeLevel() != 2)
            {
                return true;
            }
            else if (objectiveCondition == HARDCORE_LEVEL_3 && HardCoreModePanelController.GetHardCoreModeLevel() != 3)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Zeroes the correct-diagnosis counter for the difficulty key, first notifying when asked
        /// and when that counter was positive; an unrecognized key changes nothing.
        /// </summary>
        public static void ResetControlledDoctorCorrectDiagnosesPatientWithDifficultySetting(string objectiveCondition, bool showResetNotification = false)
        {
            if (showResetNotification)
            {
                if ((objectiveCondition == HARDCORE_LEVEL_1 && InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode1 > 0) ||
                    (objectiveCondition == HARDCORE_LEVEL_2 && InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode2 > 0) ||
                    (objectiveCondition == HARDCORE_LEVEL_3 && InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode3 > 0))
                {
                    NotificationManager.GetInstance().AddMessage(null, "NOTIF_INSURANCE_OBJ_RESET", string.Empty, string.Empty, string.Empty, 207, 0, 0, 0, null, null);
                }
            }

            if (objectiveCondition == HARDCORE_LEVEL_1)
            {
                InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode1 = 0;
            }
            else if (objectiveCondition == HARDCORE_LEVEL_2)
            {
                InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode2 = 0;
            }
            else if (objectiveCondition == HARDCORE_LEVEL_3)
            {
                InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode3 = 0;
            }
        }
        /// <summary>
        /// Gives the points to the main qualification of every employee flagged as player-created.
        /// </summary>
        public static void AddExperiencePointToCreatedCharacters(int experiencePoints)
        {
            if (Hospital.Instance.m_characters.Count > 0)
            {
                foreach (var character in Hospital.Instance.m_characters)
                {
                    if (character.GetComponent<EmployeeComponent>() != null && character.GetComponent<EmployeeComponent>().m_state.m_playerCreatedCharacter)
                    {
                        character.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(experiencePoints);
                    }
                }
            }
        }
        /// <summary>
        /// Gives the points to the main qualification of every controlled doctor.
        /// </summary>
        public static void AddExperiencePointToPlayerControlledDoctors(int experiencePoints)
        {
            if (Hospital.Instance.m_state.m_controlledDoctors.Count > 0)
            {
                foreach (var characterPointer in Hospital.Instance.m_state.m_controlledDoctors)
                {
                    characterPointer.GetEntity().GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(experiencePoints);
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds the display text for a requirement: the condition type name is the string table
        /// key, with the target, a localized department, room or event name, or a percent sign as
        /// arguments. Types with trackable progress append ': current/target'. dayStart is passed
        /// to the streak counters so today is included. Unrecognized types, and doc-mode types
        /// without its tweakable, give UNKNOWN_REQUIREMENT.
        /// </summary>
        public static string GetRequirementLocalizedText(GameDBInsuranceCompanyRequirement requirement, bool dayStart = false)
        {
            if (requirement.ConditionType == InsuranceCompanyConditionType.TREATMENT_SUCCESS_RATE ||
                requirement.ConditionType == InsuranceCompanyConditionType.REACHED_DOCTORS_RATING)
            {
                // The target is shown with a percent sign, so 80 becomes '80%'.
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue + "%");
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS ||
                     requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY ||
                     requirement.ConditionType == InsuranceCompanyConditionType.TREATED_IMMOBILE_PATIENTS ||
                     requirement.ConditionType == InsuranceCompanyConditionType.NUMBER_OF_AMBULANCES ||
                     requirement.ConditionType == InsuranceCompanyConditionType.BALANCE ||
                     requirement.ConditionType == InsuranceCompanyConditionType.PROFITABLE_DAYS ||
                     requirement.ConditionType == InsuranceCompanyConditionType.BANK_BALANCE ||
                     requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE ||
                     requirement.ConditionType == InsuranceCompanyConditionType.SAVE_PATIENT_AFTER_COLLAPSES ||
                     requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY_AT_ANY_SPECIALIZED_DEPARTMENT ||
                     requirement.ConditionType == InsuranceCompanyConditionType.NUMBER_OF_FULLY_WORKING_DEPARTMENTS)
            {
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString());
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_IN_ROW)
            {
                // Appends live progress from the shared counter; 2 of 5 successful events gives ':
                // 2/5'.
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString()) + ": " + InsuranceManager.Instance.m_state.m_successfulEventsInARow + "/" + requirement.ConditionValue;
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PERFORM_SURGERY)
            {
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString()) + ": " + InsuranceManager.Instance.m_state.m_surgeries + "/" + requirement.ConditionValue;
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.NO_PATIENTS_SENT_AWAY_OR_WENT_AWAY_DAYS)
            {
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString()) + ": " + GetDaysWithNoSentAwayPatients(dayStart) + "/" + requirement.ConditionValue;
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.NO_DEAD_PATIENTS_DAYS)
            {
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString()) + ": " + GetDaysWithNoDeadPatients(dayStart) + "/" + requirement.ConditionValue;
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY_AT_DEPARTMENT ||
                     requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE_AT_DEPARTMENT ||
                     requirement.ConditionType == InsuranceCompanyConditionType.PROFIT_PER_DAY_AT_DEPARTMENT)
            {
                // Department and room names are localized from their database entries and passed
                // after the target.
                string department = StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID));
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), department);
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE_AT_ANY_SPECIALIZED_DEPARTMENT)
            {
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue + "%");
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.WORKING_ROOMS)
            {
                string roomType = StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBRoomType>(requirement.ConditionDatabaseID));
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), roomType);
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.WORKING_CLINIC_AT_DEPARTMENT ||
                     requirement.ConditionType == InsuranceCompanyConditionType.WORKING_HOSPITALIZATION_AT_DEPARTMENT)
            {
                string department = StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID));
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), department);
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.PERFORM_SURGERY_AT_DEPARTMENT)
            {
                var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);
                // Unlike the other department texts, the raw ConditionDatabaseID is localized here
                // rather than the department entry.
                string value = StringTable.GetInstance().GetLocalizedText(requirement.ConditionDatabaseID);
                // Progress is appended only when the department has an instance on the map.
                if (departmentInstance != null)
                {
                    int surgeries = departmentInstance.m_departmentPersistentData.m_surgeries;
                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), value) + ": " + surgeries + "/" + requirement.ConditionValue;
                }
                else
                {
                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), value);
                }
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_OF_TYPE ||
                     requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_IN_ROW_OF_TYPE)
            {
                string eventName = StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBEvent>(requirement.ConditionDatabaseID));

                // The current value comes from the counter matching the type, keyed by the event
                // id.
                int currentValue = requirement.ConditionType == InsuranceCompanyConditionType.SUCCESSFUL_EVENTS_OF_TYPE ?
                    InsuranceManager.Instance.m_state.m_successfulEventsOfType[requirement.ConditionDatabaseID] :
                    InsuranceManager.Instance.m_state.m_successfulEventsOfTypeInRow[requirement.ConditionDatabaseID];

                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), eventName) + ": " + currentValue + "/" + requirement.ConditionValue;
            }
            else if (requirement.ConditionType == InsuranceCompanyConditionType.WORKING_CLINIC_AT_ANY_SPECIALIZED_DEPARTMENT ||
                     requirement.ConditionType == InsuranceCompanyConditionType.WORKING_HOSPITALIZATION_AT_ANY_SPECIALIZED_DEPARTMENT)
            {
                return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString());
            }

            #region Doc_Mode
            // Doc-mode texts are offered only when the database has this tweakable entry.
            bool docModeAvailable = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
            if (docModeAvailable)
            {
                if (requirement.ConditionType == InsuranceCompanyConditionType.CREATED_DOCTORS)
                {
                    // Progress comes from the shared created-doctors counter.
                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString()) + ": " + InsuranceManager.Instance.m_state.m_createdDoctors + "/" + requirement.ConditionValue;
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.CREATED_DOCTORS_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);
                    string value = StringTable.GetInstance().GetLocalizedText(department);

                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), value) + ": " + departmentInstance.m_departmentPersistentData.m_createdDepartmentDoctors + "/" + requirement.ConditionValue;
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_INTERN_MODE_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);
                    string value = StringTable.GetInstance().GetLocalizedText(department);

                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), value) + ": " + GetPatientsTreatedWithInternModeOnDepartment(departmentInstance) + "/" + requirement.ConditionValue;
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_RESIDENT_MODE_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);
                    string value = StringTable.GetInstance().GetLocalizedText(department);

                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), value) + ": " + GetPatientsTreatedWithResidentModeOnDepartment(departmentInstance) + "/" + requirement.ConditionValue;
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_WITH_SPECIALIST_MODE_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);
                    string value = StringTable.GetInstance().GetLocalizedText(department);

                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), value) + ": " + GetPatientsTreatedWithHardCoreModeOnDepartment(departmentInstance) + "/" + requirement.ConditionValue;
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_CONTROLLED_PATIENTS_AT_DEPARTMENT)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);
                    string value = StringTable.GetInstance().GetLocalizedText(department);

                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), value) + ": " + GetDoctorControlledPatientsOnDepartment(departmentInstance) + "/" + requirement.ConditionValue;
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.REACHED_CERTAIN_LEVEL_WITH_CREATED_CHARACTER)
                {
                    // Two string keys are composed: ConditionDatabaseID + '_LEVEL_' + target, and
                    // 'OCCUPATION_' + ConditionDatabaseID; DOCTOR with target 3 gives
                    // DOCTOR_LEVEL_3 and OCCUPATION_DOCTOR.
                    string value1 = StringTable.GetInstance().GetLocalizedText(requirement.ConditionDatabaseID + "_LEVEL_" + requirement.ConditionValue);
                    string value2 = StringTable.GetInstance().GetLocalizedText("OCCUPATION_" + requirement.ConditionDatabaseID);
                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), value1, value2);
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.NO_DEAD_CONTROLLED_PATIENTS_DAYS)
                {
                    var department = Database.Instance.GetEntry<GameDBDepartment>(requirement.ConditionDatabaseID);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(department);
                    string value = StringTable.GetInstance().GetLocalizedText(department);

                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), value) + ": " + GetDaysWithNoDeadControlledPatients(departmentInstance, dayStart) + "/" + requirement.ConditionValue;
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.CORRECTLY_DIAGNOSED_CONTROLLED_DOCTORS_PATIENTS)
                {
                    string value = StringTable.GetInstance().GetLocalizedText(requirement.ConditionDatabaseID);
                    // Shows the localized difficulty key and progress; an unknown key shows -1 as
                    // the current value.
                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), value) + ": " + GetDiagnosedControlledDoctorsPatients(requirement.ConditionDatabaseID) + "/" + requirement.ConditionValue;
                }
                else if (requirement.ConditionType == InsuranceCompanyConditionType.TREATED_CONTROLLED_DOCTORS_PATIENTS)
                {
                    return StringTable.GetInstance().GetLocalizedText(requirement.ConditionType.ToString(), StringTable.GetInstance().GetLocalizedText(requirement.ConditionDatabaseID)) + ": " + GetTreatedControlledDoctorsPatients(requirement.ConditionDatabaseID) + "/" + requirement.ConditionValue;
                }
            }
            #endregion

            return "UNKNOWN_REQUIREMENT";
        }

        /// <summary>
        /// Builds the reward text with the reward type name as string key. Extra-patient rewards
        /// show the company's configured per-day extras rather than RewardParam, prestige bonuses
        /// pass percent and duration, and unlisted types give UNKNOWN_REWARD.
        /// </summary>
        public string GetRewardLocalizedText(GameDBInsuranceCompanyReward reward)
        {
            switch (reward.RewardType)
            {
                case InsuranceCompanyReward.UNLOCK_ROOM:
                    string roomType = StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBRoomType>(reward.RewardParam));
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), roomType);
                case InsuranceCompanyReward.UNLOCK_DEPARTMENT:
                    string department = StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBDepartment>(reward.RewardParam));
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), department);
                case InsuranceCompanyReward.UNLOCK_DEPARTMENT_HOSPITALIZATION:
                    string department_2 = StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBDepartment>(reward.RewardParam));
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), department_2);
                case InsuranceCompanyReward.MONEY_GRANT:
                case InsuranceCompanyReward.GET_GREAT_INTERNS:
                case InsuranceCompanyReward.SET_MOBILE_PATIENT_COUNT:
                case InsuranceCompanyReward.SET_IMMOBILE_PATIENT_COUNT:
                    // These pass RewardParam as text unchanged.
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), reward.RewardParam);
                case InsuranceCompanyReward.MORE_MOBILE_PATIENTS:
                    int extraPatients = m_gameDBInsuranceCompany.Entry.UnlockedExtraPatientsPerDay;
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), extraPatients.ToString());
                case InsuranceCompanyReward.MORE_IMMOBILE_PATIENTS:
                    int extraImmobile = m_gameDBInsuranceCompany.Entry.UnlockedExtraImmobilePerDay;
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), extraImmobile.ToString());
                case InsuranceCompanyReward.UNLOCK_EVENT:
                    string eventName = StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBEvent>(reward.RewardParam));
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), eventName);
                case InsuranceCompanyReward.UNLOCK_AMBULANCES:
                case InsuranceCompanyReward.NONE:
                case InsuranceCompanyReward.FINISH_DEMO:
                case InsuranceCompanyReward.UNLOCK_ALL_HOSPITALIZATIONS:
                case InsuranceCompanyReward.UNLOCK_EVENTS:
                case InsuranceCompanyReward.UNLOCK_RANDOM_EVENTS:
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString());
                case InsuranceCompanyReward.PRESTIGE_BONUS:
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), reward.RewardParam + "%", reward.RewardDuration);
                case InsuranceCompanyReward.EXPERIENCE_POINTS_FOR_CREATED_CHARACTERS:
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), reward.RewardParam);
                case InsuranceCompanyReward.EXPERIENCE_POINTS_FOR_CONTROLLED_DOCTORS:
                    return StringTable.GetInstance().GetLocalizedText(reward.RewardType.ToString(), reward.RewardParam);
            }

            return "UNKNOWN_REWARD";
        }

        /// <summary>
        /// Applies one reward to game state. Numeric rewards parse RewardParam with int.Parse,
        /// which throws on text that is not an integer; department rewards look up the department's
        /// map instance and call into it directly.
        /// </summary>
        private void ProcessReward(GameDBInsuranceCompanyReward reward, InsuranceCheckMode insuranceCheckMode)
        {
            switch (reward.RewardType)
            {
                case InsuranceCompanyReward.UNLOCK_ROOM:

                    // Unlocking goes through the insurance manager with the room type named by
                    // RewardParam.
                    InsuranceManager.Instance.UnlockRoom(Database.Instance.GetEntry<GameDBRoomType>(reward.RewardParam));

                    break;
                case InsuranceCompanyReward.UNLOCK_DEPARTMENT:

                    GameDBDepartment departmentToUnlock = Database.Instance.GetEntry<GameDBDepartment>(reward.RewardParam);
                    Department departmentInstance = MapScriptInterface.Instance.GetDepartmentOfType(departmentToUnlock);
                    departmentInstance.Unlock();

                    break;
                case InsuranceCompanyReward.UNLOCK_DEPARTMENT_HOSPITALIZATION:

                    GameDBDepartment departmentToUnlockHosp = Database.Instance.GetEntry<GameDBDepartment>(reward.RewardParam);
                    Department departmentInstanceHosp = MapScriptInterface.Instance.GetDepartmentOfType(departmentToUnlockHosp);
                    departmentInstanceHosp.UnlockHospitalization();

                    break;
                case InsuranceCompanyReward.MONEY_GRANT:
                    // Paid into the hospital under the insurance-objective category; at day start
                    // the grant is also added to the daily profit figure.
                    Hospital.Instance.Pay(int.Parse(reward.RewardParam), PaymentCategory.INSURANCE_OBJECTIVES);
                    if (insuranceCheckMode == InsuranceCheckMode.DAY_START)
                    {
                        Hospital.Instance.m_state.m_dailyStatistics.m_profit += int.Parse(reward.RewardParam);
                    }
                    break;
                case InsuranceCompanyReward.MORE_IMMOBILE_PATIENTS:

                    m_unlockedExtraImmobilePatients = true;
                    // Takes effect at once: counts are recomputed from yesterday's prestige and
                    // all immobile patients are regenerated.
                    CalculatePatientCounts(true);
                    RespawnImmobilePatients();

                    break;
                case InsuranceCompanyReward.MORE_MOBILE_PATIENTS:

                    // Only the flag is set; the extra outpatients appear the next time
                    // CalculatePatientCounts runs.
                    m_unlockedExtraPatients = true;

                    break;
                case InsuranceCompanyReward.UNLOCK_AMBULANCES:

                    // Sets the shared ambulance unlock flag on the insurance manager state.
                    InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;

                    break;
                case InsuranceCompanyReward.UNLOCK_EVENT:

                    InsuranceManager.Instance.UnlockEvent(Database.Instance.GetEntry<GameDBEvent>(reward.RewardParam));

                    break;
                case InsuranceCompanyReward.GET_GREAT_INTERNS:
                    // Records the rewarded count, then regenerates the emergency department's
                    // doctor-with-interns candidates until at least one has level 1, trying at
                    // most 20 times.
                    InsuranceManager.Instance.m_state.m_rewardedGreatInterns += int.Parse(reward.RewardParam);
                    GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
                    bool available = false;
                    int safety = 0;

                    while (!available && safety < 20)
                    {
                        safety++;
                        // The current candidate set is destroyed before a fresh one is generated
                        // on each try.
                        HiringManager.Instance.DestroyAvailableCharacters(HiringManager.Instance.m_availableCharacters[emergencyDepartment], SolrelixTypes.CharacterDoctorWithInterns, false);
                        HiringManager.Instance.GenerateAvailableCharacters(HiringManager.Instance.m_availableCharacters[emergencyDepartment], emergencyDepartment, SolrelixTypes.CharacterDoctorWithInterns, true);
                        foreach (var doc in HiringManager.Instance.m_availableCharacters[emergencyDepartment].m_availableDoctorsWithInterns)
                        {
                            if (doc.GetComponent<EmployeeComponent>().m_state.m_level == 1)
                            {
                                available = true;
                            }
                        }
                    }

                    break;
                case InsuranceCompanyReward.PRESTIGE_BONUS:

                    // Keeps the longer duration while the percent is replaced. Example: 3 days
                    // left and a 5-day bonus give 5; 7 days left give 7.
                    m_prestigeBonusDaysLeft = Math.Max(m_prestigeBonusDaysLeft, int.Parse(reward.RewardDuration));
                    m_prestigeBonusPercent = int.Parse(reward.RewardParam);

                    break;
                case InsuranceCompanyReward.UNLOCK_ALL_HOSPITALIZATIONS:

                    // Unlocks hospitalization in every hospital department, ignoring the reward
                    // parameter.
                    foreach (Department department in Hospital.Instance.m_departments)
                    {
                        department.UnlockHospitalization();
                    }

                    break;
                case InsuranceCompanyReward.SET_MOBILE_PATIENT_COUNT:
                    // Overrides the outpatient count from the next CalculatePatientCounts call on.
                    m_currentPatients = int.Parse(reward.RewardParam);
                    break;
                case InsuranceCompanyReward.SET_IMMOBILE_PATIENT_COUNT:
                    m_currentImmobilePatients = int.Parse(reward.RewardParam);
                    break;
                case InsuranceCompanyReward.UNLOCK_EVENTS:
                    InsuranceManager.Instance.m_state.m_eventsUnlocked = true;
                    break;
                case InsuranceCompanyReward.UNLOCK_RANDOM_EVENTS:
                    InsuranceManager.Instance.m_state.m_randomEventsUnlocked = true;
                    break;
                case InsuranceCompanyReward.EXPERIENCE_POINTS_FOR_CREATED_CHARACTERS:
                    AddExperiencePointToCreatedCharacters(int.Parse(reward.RewardParam));
                    break;
                case InsuranceCompanyReward.EXPERIENCE_POINTS_FOR_CONTROLLED_DOCTORS:
                    AddExperiencePointToPlayerControlledDoctors(int.Parse(reward.RewardParam));
                    break;
                case InsuranceCompanyReward.NONE:
                    break;
            }
        }

        /// <summary>
        /// Daily sweep of m_patients that decides for each tracked patient whether to keep it, send
        /// it back as a returning patient, or clear its slot and dismiss the character. Checks run
        /// in a fixed order and the first matching case wins; forceDelete removes every patient not
        /// in an active or just-finished event. A patient matching no case stays tracked.
        /// </summary>
        public void RecyclePatients(bool forceDelete = false)
        {
            foreach (var slot in m_patients)
            {
                // A pointer whose entity no longer exists is dropped without dismissing anything.
                if (slot.m_patient != null && !slot.m_patient.CheckEntity())
                {
                    slot.m_patient = null;
                    continue;
                }
                if (slot.m_patient != null && slot.m_patient.GetEntity() != null)
                {
                    Entity patient = slot.m_patient.GetEntity();
                    BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();
                    if (patientBehavior != null)
                    {
                        //Nothing to do if the patient is still active in an event
                        if (patientBehavior.m_state.m_eventState == PatientEventState.ACTIVE)
                        {
                            continue;
                        }

                        // A patient whose event finished in the hospital is only marked
                        // EVENT_FINISHED this time and kept; later sweeps judge it by the rules
                        // below.
                        if (patientBehavior.m_state.m_eventState == PatientEventState.HOSPITAL_FINISHED)
                        {
                            patientBehavior.m_state.m_eventState = PatientEventState.EVENT_FINISHED;
                            continue;
                        }

                        //If hospitalization has (somehow) not finished, make sure the patient is removed
                        if (forceDelete)
                        {
                            ClearSlot(slot);
                            continue;
                        }

                        //Patient is correctly treated and left
                        bool canDelete = !patient.GetComponent<ProcedureComponent>().IsBusy() && !patient.GetComponent<WalkComponent>().IsBusy() && patientBehavior.HasBeenCorrectlyTreated() &&
                                        patientBehavior.m_state.m_patientState != PatientState.OverriddenByHospitalization && patientBehavior.m_state.m_patientState != PatientState.GoingToPharmacy
                                        && patientBehavior.m_state.m_patientState != PatientState.GoingToPharmacyChair && patientBehavior.m_state.m_patientState != PatientState.WaitingSittingInPharmacy
                                        && patientBehavior.m_state.m_patientState != PatientState.WaitingStandingInPharmacy && patientBehavior.m_state.m_patientState != PatientState.BuyingMedicine;
                        // canDelete needs a correctly treated patient idle in procedures and
                        // walking, not hospitalized and not anywhere in the pharmacy sequence;
                        // canDeleteFormHospital needs a sent-away patient that is not
                        // hospitalized.
                        bool canDeleteFormHospital = patientBehavior.m_state.m_sentAway && patientBehavior.m_state.m_patientState != PatientState.OverriddenByHospitalization;
                        if (canDelete || canDeleteFormHospital)
                        {
                            // Such a patient is cleared when no lab procedures remain or when it
                            // was sent away or home; otherwise it is kept so it can come back for
                            // lab results.
                            if (patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count == 0 || patientBehavior.m_state.m_sentAway || patientBehavior.m_state.m_sentHome)
                            {
                                ClearSlot(slot);
                                continue;
                            }
                            else
                            {
                                // Exception: a diagnosed patient with an immobile symptom who has
                                // left with lab work pending is cleared instead of returning by
                                // ambulance.
                                if (patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count > 0 && patientBehavior.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null
                                    && patientBehavior.m_state.m_medicalCondition.HasImmobileSymptom() && patientBehavior.m_state.m_patientState == PatientState.Left)
                                {
                                    patient.LogWarning("Cleared a treated patient that would return in an ambulance for test results");
                                    ClearSlot(slot);
                                    continue;
                                }
                            }

                        }

                        //Free the slot so that the next day patients can spawn:
                        if (patientBehavior.m_state.m_patientState == PatientState.ReservingAmbulance)
                        {
                            ClearSlot(slot);
                            continue;
                        }

                        // Dead patients pass m_deleteFromHistory as clearEverything, so when it is
                        // false only the slot is emptied and the character is not dismissed.
                        if (patientBehavior.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
                        {
                            ClearSlot(slot, patientBehavior.GetComponent<HospitalizationComponent>().m_state.m_deleteFromHistory);
                            continue;
                        }

                        // Patients idle in the almost-dead hospitalization state are cleared as
                        // well.
                        if (patientBehavior.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.AlmostDeadIdle)
                        {
                            ClearSlot(slot);
                            continue;
                        }

                        // Leftover immobile patients are dropped when the company is not
                        // contracted or sends no immobile patients today.
                        if (patientBehavior.m_state.m_medicalCondition.HasImmobileSymptom())
                        {
                            if (patientBehavior.m_state.m_patientState == PatientState.Left ||
                                patientBehavior.m_state.m_patientState == PatientState.Spawned ||
                                patientBehavior.m_state.m_patientState == PatientState.SpawnedFromDisabledInsurance)
                            {
                                if (!m_isContracted || m_immobileSpawnedToday == 0)
                                {
                                    patientBehavior.m_entity.LogWarning("Immobile patient from last day won't come back.");
                                    ClearSlot(slot);
                                    continue;
                                }
                            }
                        }

                        // A patient whose recorded insurance differs from this company's entry is
                        // cleared.
                        if (patientBehavior.m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry != m_gameDBInsuranceCompany.Entry)
                        {
                            patientBehavior.m_entity.LogWarning("Wrong insurance");
                            ClearSlot(slot);
                            continue;
                        }

                        //Handle regular left patients correctly:
                        if (patientBehavior.m_state.m_patientState == PatientState.Left)
                        {
                            // A left patient returns only if its event is not finished and it was
                            // misdiagnosed or still has lab procedures; every other left patient
                            // is cleared.
                            if (patientBehavior.m_state.m_eventState != PatientEventState.EVENT_FINISHED)
                            {
                                //Check if the patient visits again because he/she was incorrectly diagnosed before (or still has lab procedures to go through)
                                if (patientBehavior.HasBeenIncorrectlyDiagnosed() || patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count > 0)
                                {

                                    // Only misdiagnosed patients get UpdateWrongDiagnosis;
                                    // patients returning only for lab work keep their diagnosis.
                                    if (patientBehavior.HasBeenIncorrectlyDiagnosed())
                                    {
                                        patientBehavior.m_state.m_medicalCondition.UpdateWrongDiagnosis();
                                    }

                                    // The patient is re-added to its department's patient list if
                                    // missing, so the department tracks it on its return.
                                    Department departmentInstance = patientBehavior.GetDepartment();
                                    if (departmentInstance != null)
                                    {
                                        if (!departmentInstance.m_departmentPersistentData.m_patients.Contains(patient))
                                        {
                                            patient.LogWarning("Patient detached from their department!!! (Fixing)");
                                            departmentInstance.m_departmentPersistentData.m_patients.Add(patient);
                                        }
                                    }

                                    //OK, the patient will come back for examination or prescription, reset their discomfort,
                                    //then, it is their duty to adjust their discomforts & satisfactions after being treated again
                                    patient.GetComponent<MoodComponent>().ResetDiscomfort();

                                    // Satisfaction is reset too, and both totals are recomputed
                                    // from the current symptoms before the next visit.
                                    patient.GetComponent<MoodComponent>().ResetSatisfaction();
                                    patient.GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
                                    patient.GetComponent<MoodComponent>().UpdateTotalSatisfaction();

                                    // A new arrival time is drawn between 8.25 and 9.75, on the
                                    // same scale as GetVisitTime, then the patient is set to
                                    // Spawned and no longer counted as untreated.
                                    patientBehavior.m_state.m_fVisitTime = UnityEngine.Random.Range(8.25f, 9.75f);
                                    patient.GetComponent<BehaviorPatient>().SwitchState(PatientState.Spawned);
                                    patientBehavior.m_state.m_untreated = false;
                                    continue;
                                }
                                //else -> clear this patient
                            }
                            ClearSlot(slot);
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties a slot; with clearEverything it first removes the patient from its department
        /// and dismisses the character. Callers in this class pass only slots holding a patient.
        /// Deleting a patient that is fulfilling needs is logged as an error but still goes ahead.
        /// </summary>
        private void ClearSlot(PatientSpawnSlot slot, bool clearEverything = true)
        {
            if (clearEverything)
            {
                // A slot whose entity is already gone only logs a warning before being emptied.
                if (slot.m_patient != null && slot.m_patient.GetEntity() == null)
                {
                    Debug.LogWarning("A spawn slot in " + m_gameDBInsuranceCompany.Entry.DatabaseID + " had an already deleted patient!");
                }
                else
                {
                    if (slot.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.FulfillingNeeds
                        || slot.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.FulfillingNeeds)
                    {
                        slot.m_patient.GetEntity().LogError("DELETING ACTIVE PATIENT!");
                    }

                    {
                        // The patient is removed from its department before dismissal so the
                        // department list does not keep a dismissed entity.
                        Department departmentInstance = slot.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment();
                        if (departmentInstance != null)
                        {
                            departmentInstance.RemovePatient(slot.m_patient.GetEntity());
                        }
                        Hospital.Instance.DismissCharacter(slot.m_patient.GetEntity(), false);
                    }
                }
            }
            // The slot stays in its list; only its reference is cleared.
            slot.m_patient = null;
        }

        /// <summary>
        /// Arrival time for patient patientIndex of totalPatients. The smooth mode spreads arrivals
        /// between 1 and 23: interval 22/total plus a random extra of up to three quarters of it,
        /// so 11 patients give interval 2 and patient 3 arrives between 7 and 8.5. Otherwise the
        /// first half is packed between 8 and 10, and the second half depends on night outpatient
        /// doctors at the department.
        /// </summary>
        private float GetVisitTime(float patientIndex, float totalPatients, bool smoothDistribution, Department department)
        {
            if (smoothDistribution)
            {
                float interval = 22f / totalPatients;
                float extraTime = UnityEngine.Random.Range(0f, interval * 0.75f);
                return 1f + (patientIndex * interval) + extraTime;
            }
            else
            {
                // Example with 10 patients: half is 5 and the interval 0.4, so patient 2 arrives
                // at 8.8 plus up to 0.25.
                if (patientIndex < totalPatients / 2f)
                {
                    float interval = 2f / (totalPatients / 2f);
                    float extraTime = UnityEngine.Random.Range(0f, 0.25f);
                    return 8f + (patientIndex * interval) + extraTime;
                }
                else
                {
                    float visitTime = 15f;
                    // With night outpatient doctors the second half spreads from 0 across 22
                    // units: for 10 patients, patient 7 gets 2 × 4.4 = 8.8 plus up to 1.9.
                    if (department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctorsNight > 0)
                    {
                        float interval_2 = 22f / (totalPatients / 2f);
                        float extraTime_2 = UnityEngine.Random.Range(0f, 1.9f);

                        float timeOfDay = (patientIndex - totalPatients / 2f) * interval_2 + extraTime_2;

                        return timeOfDay;
                    }
                    else
                    {
                        // Without them the second half is packed between 10 and 15: for 10
                        // patients the interval is 1, so patient 7 arrives at 12 plus up to 0.25.
                        float interval_2 = (visitTime - 10f) / (totalPatients / 2f);
                        float extraTime_2 = UnityEngine.Random.Range(0f, 0.25f);

                        return 10f + (patientIndex - totalPatients / 2f) * interval_2 + extraTime_2;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the day's outpatient and immobile counts and draws the helicopter index. A
        /// non-contracted company gets zero; otherwise override counts above zero win, else the
        /// per-day base plus any unlocked extra. yesterdaysPrestige selects the hospital's last-day
        /// prestige modifier instead of the current one.
        /// </summary>
        public void CalculatePatientCounts(bool yesterdaysPrestige)
        {
            GameDBInsuranceCompany gameDBInsuranceCompanyEntry = m_gameDBInsuranceCompany.Entry;
            if (!m_isContracted)
            {
                m_patientsSpawnedToday = 0;
                m_immobileSpawnedToday = 0;
            }
            else
            {
                // Example: PatientsPerDay 10 with 4 unlocked extras gives 14, unless
                // m_currentPatients is above zero.
                m_patientsSpawnedToday = m_currentPatients > 0 ? m_currentPatients : (gameDBInsuranceCompanyEntry.PatientsPerDay + (m_unlockedExtraPatients ? gameDBInsuranceCompanyEntry.UnlockedExtraPatientsPerDay : 0));
                m_immobileSpawnedToday = m_currentImmobilePatients > 0 ? m_currentImmobilePatients : (gameDBInsuranceCompanyEntry.ImmobilePerDay + (m_unlockedExtraImmobilePatients ? gameDBInsuranceCompanyEntry.UnlockedExtraImmobilePerDay : 0));

            }

            // With no department able to diagnose immobile patients none are generated, and the
            // per-day immobile increase below is skipped too.
            Department immobileDepartment = Hospital.Instance.GetRandomDepartmentWithDiagnoses(PatientMobility.IMOBILE);
            if (immobileDepartment == null)
            {
                m_immobileSpawnedToday = 0;
            }
            // Percent modifier: 100 on day 1 or when there is no DayTime, otherwise the chosen
            // prestige modifier, plus the world event modifier.
            float prestigeModifier = DayTime.Instance == null || DayTime.Instance.GetDay() == 1 ? 100 : yesterdaysPrestige == true ? Hospital.Instance.GetPrestigePatientsModifierLastDay() : Hospital.Instance.GetPrestigePatientsModifier();
            prestigeModifier += WorldEventManager.Instance.GetIncomingPatientModifier();
            // Scaling applies only when the company has no per-day increase, and the cast
            // truncates: 14 patients at 120 give 16.8, stored as 16.
            if (gameDBInsuranceCompanyEntry.PatientsPerDayIncrease == 0)
            {
                m_patientsSpawnedToday = (int)(m_patientsSpawnedToday * prestigeModifier / 100f);
            }
            if (gameDBInsuranceCompanyEntry.ImmobilePerDayIncrease == 0)
            {
                m_immobileSpawnedToday = (int)(m_immobileSpawnedToday * prestigeModifier / 100f);
            }
            if (DayTime.Instance != null)
            {
                // Companies with an increase add it times the current day instead of scaling: base
                // 10 and increase 2 on day 5 give 20.
                if (gameDBInsuranceCompanyEntry.PatientsPerDayIncrease > 0)
                {
                    m_patientsSpawnedToday += gameDBInsuranceCompanyEntry.PatientsPerDayIncrease * DayTime.Instance.GetDay();
                }

                if (gameDBInsuranceCompanyEntry.ImmobilePerDayIncrease > 0)
                {
                    if (immobileDepartment != null)
                    {
                        m_immobileSpawnedToday += gameDBInsuranceCompanyEntry.ImmobilePerDayIncrease * DayTime.Instance.GetDay();
                    }
                }
                // Helicopter indexes are drawn only when DayTime exists, from 0 up to one less
                // than the immobile count.
                m_helicopterSpawnedIndex1 = UnityEngine.Random.Range(0, m_immobileSpawnedToday);
                m_helicopterSpawnedIndex2 = UnityEngine.Random.Range(0, m_immobileSpawnedToday);
            }

            return;
        }

        /// <summary>
        /// Outpatients go first; RespawnOutpatients clears every filled outpatient slot, so running
        /// it second would dismiss immobile spawns that were converted into outpatient slots.
        /// </summary>
        public void RespawnPatients()
        {
            RespawnOutpatients();
            RespawnImmobilePatients();
        }

        /// <summary>
        /// Clears patients left from the previous generation, grows the slot list to the day's
        /// count, then generates one outpatient per index. The list never shrinks; slots beyond the
        /// count stay empty.
        /// </summary>
        public void RespawnOutpatients()
        {
            foreach (var slot in m_patientsSpawnedOutpatients)
            {
                if (slot.m_patient != null)
                {
                    // Stale or hospitalized patients are only unlinked, not dismissed, so a
                    // hospitalized patient is not removed from the hospital.
                    if (slot.m_patient.GetEntity() == null)
                    {
                        UnityEngine.Debug.LogError("Deleted patient still on the list to spawn!");
                        slot.m_patient = null;
                        continue;
                    }

                    if (slot.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.OverriddenByHospitalization)
                    {
                        slot.m_patient.GetEntity().LogError("Spawned and hospitalized patient still on the list to spawn!");
                        slot.m_patient = null;
                        continue;
                    }

                    ClearSlot(slot);
                }
            }

            while (m_patientsSpawnedOutpatients.Count < m_patientsSpawnedToday)
            {
                m_patientsSpawnedOutpatients.Add(new PatientSpawnSlot());
            }

            for (int i = 0; i < m_patientsSpawnedToday; i++)
            {
                // false selects the packed distribution around the start of the day and the later
                // half.
                AddGeneratedPatient(i, m_patientsSpawnedToday, PatientMobility.MOBILE, false);
            }
        }

        /// <summary>
        /// Same cycle for immobile patients; every leftover is cleared before regenerating.
        /// </summary>
        public void RespawnImmobilePatients()
        {
            foreach (var slot in m_patientsSpawnedImmobile)
            {
                if (slot.m_patient != null)
                {
                    ClearSlot(slot);
                }
            }

            while (m_patientsSpawnedImmobile.Count < m_immobileSpawnedToday)
            {
                m_patientsSpawnedImmobile.Add(new PatientSpawnSlot());
            }

            for (int i = 0; i < m_immobileSpawnedToday; i++)
            {
                // true selects the smooth distribution, spreading immobile arrivals over the whole
                // range.
                AddGeneratedPatient(i, m_immobileSpawnedToday, PatientMobility.IMOBILE, true);
            }
        }

        /// <summary>
        /// Creates one patient for slot index of patientCounter, decides its real mobility,
        /// department and arrival time, then stores it in the matching slot and places it on the
        /// ground floor at a random spawn position.
        /// </summary>
        private void AddGeneratedPatient(int index, int patientCounter, PatientMobility mobility, bool smoothDistribution)
        {
            Floor groundFloor = Hospital.Instance.GetGroundFloor();
            Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
            Entity patientCharacter = null;
            PatientMobility mobilityThatShouldBeHad = mobility;

            if (mobility == PatientMobility.IMOBILE)
            {
                // Without ambulances or any inpatient department, an immobile spawn becomes mobile
                // and goes into the outpatient list at the same index. That list is grown to
                // reach the index when needed.
                if (AmbulanceManager.Instance.GetAmbulanceCount() == 0 || !Hospital.Instance.HasAnyInpatientDepartment())
                {
                    Debug.LogWarning("Newly spawned patient should be mobile!");
                    mobilityThatShouldBeHad = PatientMobility.MOBILE;
                    while (m_patientsSpawnedOutpatients.Count <= index)
                    {
                        m_patientsSpawnedOutpatients.Add(new PatientSpawnSlot());
                    }
                }
            }

            // The slot comes from the list for the final mobility, so a converted immobile patient
            // lands in the outpatient list.
            var patientSpawnSlot = (mobilityThatShouldBeHad == PatientMobility.MOBILE ? m_patientsSpawnedOutpatients[index] : m_patientsSpawnedImmobile[index]);

            // One immobile patient a day can come by helicopter: it needs a helicopter, this
            // company flagged for helicopters today, and an index equal to
            // m_helicopterSpawnedIndex1. Its slot stays in the immobile list.
            if (AmbulanceManager.Instance.GetHelicopterCount() > 0 && m_helicopterSpawnedIndex1 == index && m_thisInsuranceCompanySpawnsForHelicopterToday
                && mobilityThatShouldBeHad == PatientMobility.IMOBILE)
            {
                mobilityThatShouldBeHad = PatientMobility.HELICOPTER;
            }
            // Creation receives the final mobility, including HELICOPTER.
            patientCharacter = SolrelixEntityFactory.CreateCharacterPatient(groundFloor, spawnPosition, mobilityThatShouldBeHad);
            BehaviorPatient patientBehavior = patientCharacter.GetComponent<BehaviorPatient>();

            // Only logged; the patient is kept as generated.
            if (mobilityThatShouldBeHad == PatientMobility.MOBILE && patientBehavior.m_state.m_medicalCondition.HasImmobileSymptom())
            {
                Debug.LogWarning("Newly spawned patient should be mobile! " + patientBehavior.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID);
            }

            GameDBDepartment generalPractitionerDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");

            // Referral roll: Random.Range(0, 100) gives 0 to 99 and must exceed 100 minus the
            // tweakable percent; with 20 that means 81 to 99, 19 of 100 outcomes. Patients whose
            // condition belongs to DPT_EMERGENCY are never referrals.
            if (mobilityThatShouldBeHad == PatientMobility.MOBILE &&
                UnityEngine.Random.Range(0, 100) > 100 - (Database.Instance.GetEntry<GameDBTweakableInt>("CLINIC_REFERRAL_PATIENTS_PERCENT").Value) &&
                patientBehavior.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DepartmentRef.Entry != generalPractitionerDepartment)
            {
                // A referral goes straight to its condition's department, and its arrival time
                // uses that department's night-doctor setting.
                patientBehavior.m_state.m_fromReferral = true;
                patientBehavior.ResolveComplainedAboutSymptoms();
                patientBehavior.m_state.m_medicalCondition.UpdatePossibleDiagnoses(patientCharacter, true);
                Department department = MapScriptInterface.Instance.GetDepartmentOfType(patientBehavior.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DepartmentRef.Entry);
                patientBehavior.ChangeDepartment(department, false, false, HospitalizationLevel.NONE);
                patientBehavior.GetComponent<BehaviorPatient>().m_state.m_finishedAtReception = false;
                patientCharacter.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = GetVisitTime(index, patientCounter, smoothDistribution, department);
            }
            else
            {
                // Non-referrals, including every immobile and helicopter patient, are timed
                // against the DPT_EMERGENCY department.
                Department department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                patientCharacter.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = GetVisitTime(index, patientCounter, smoothDistribution, department);
            }

            patientCharacter.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.Spawned;
            // This insurance tag is what RecyclePatients compares against to keep the patient with
            // this company.
            patientCharacter.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = m_gameDBInsuranceCompany.Entry;
            patientSpawnSlot.m_patient = patientCharacter;
            groundFloor.AddCharacter(patientCharacter);
        }

        /// <summary>
        /// Called when a generated patient appears: it is unlinked from both waiting lists, so
        /// later respawns will not clear it, and tracked in m_patients unless already there.
        /// </summary>
        public void OnPatientSpawned(Entity patient)
        {
            foreach (var slot in m_patientsSpawnedOutpatients)
            {
                if (slot.m_patient == patient)
                {
                    slot.m_patient = null;
                }
            }

            foreach (var slot in m_patientsSpawnedImmobile)
            {
                if (slot.m_patient == patient)
                {
                    slot.m_patient = null;
                }
            }

            //Shared fail safe for all destinations of spawned patients (Nothing to do if it is a duplicate)

            bool alreadyInTheList = false;
            // Checking here first avoids the duplicate warning AddSpawnedPatient would log.
            foreach (var slot in m_patients)
            {
                if (slot.m_patient == patient)
                {
                    alreadyInTheList = true;
                }
            }

            if (!alreadyInTheList)
            {
                AddSpawnedPatient(patient);
            }
        }

        /// <summary>
        /// Appends a new slot for the patient; one already tracked logs a warning and is not added
        /// twice.
        /// </summary>
        public void AddSpawnedPatient(Entity patientCharacter)
        {
            //Duplicate check:
            foreach (var slot in m_patients)
            {
                if (slot.m_patient == patientCharacter)
                {
                    patientCharacter.LogWarning("Patient already tracked in " + m_gameDBInsuranceCompany.Entry.DatabaseID);
                    return;
                }
            }

            m_patients.Add(new PatientSpawnSlot());
            PatientSpawnSlot newSlot = m_patients[m_patients.Count - 1];
            newSlot.m_patient = patientCharacter;
        }

        /// <summary>
        /// Stops tracking the patient by nulling every matching slot; the character itself is left
        /// untouched.
        /// </summary>
        public void DismissPatient(Entity patientCharacter)
        {
            foreach (var slot in m_patients)
            {
                if (slot.m_patient != null && slot.m_patient == patientCharacter)
                {
                    slot.m_patient = null;
                }
            }
        }

        //Debug methods
        public int DEBUG_CountGeneratedOutpatients()
        {
            // Counts filled slots only; slots emptied by clearing are ignored.
            int count = 0;
            foreach (var slot in m_patientsSpawnedOutpatients)
            {
                if (slot.m_patient != null)
                {
                    count++;
                }
            }
            return count;
        }

        public int DEBUG_CountGeneratedImmobile()
        {
            // Counts filled immobile slots only.
            int count = 0;
            foreach (var slot in m_patientsSpawnedImmobile)
            {
                if (slot.m_patient != null)
                {
                    count++;
                }
            }
            return count;
        }

        public int DEBUG_CountPatients()
        {
            // Counts filled slots in m_patients only.
            int count = 0;
            foreach (var slot in m_patients)
            {
                if (slot.m_patient != null)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
