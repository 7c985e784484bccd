/*
 * Tracks the hospital's insurance companies, which rooms and events are locked, and a set of
 * progress counters, and drives the daily patient cycle through those companies.
 * InsuranceManagerPersistentData is the serialized state; it merges database entries into the
 * saved company list and can rebuild the lock tables. InsuranceManager is a process-wide singleton
 * that owns one such state. It replaces the state on reset or load, repairs loaded saves, and runs
 * the day start: recycle patients, spawn new ones, then clean up hospitalized patients no company
 * still holds. Most queries skip hidden and deprecated companies, and the objective, requirement
 * and icon lookups share one enumeration order.
 */
using GLib;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// Holds everything the manager saves. Fields added after a save was written can load as null,
    /// which is why AddInsuranceCompanies and SetPersistentData fill them in.
    /// </summary>
    [XmlRootAttribute]
    public class InsuranceManagerPersistentData
    {
        public List<InsuranceCompany> m_insuranceCompanies;
        /// <summary>
        /// Maps a room or event to whether it is still locked; true means locked.
        /// </summary>
        public FakeMap<GameDBPointer<GameDBRoomType>, bool> m_lockedRooms;
        public FakeMap<GameDBPointer<GameDBEvent>, bool> m_lockedEvents;
        public int m_rewardedGreatInterns;

        public bool m_ambulancesUnlocked;

        public int m_successfulEventsInARow;
        public FakeMap<string, int> m_successfulEventsOfType;
        public FakeMap<string, int> m_successfulEventsOfTypeInRow;
        public int m_maxSurvivedCollapses;
        public int m_surgeries;
        public int m_createdDoctors;
        public int m_controlledDoctorsCorrectDiagnosesHardcoreMode1;
        public int m_controlledDoctorsCorrectDiagnosesHardcoreMode2;
        public int m_controlledDoctorsCorrectDiagnosesHardcoreMode3;
        public bool m_eventsUnlocked;
        public bool m_randomEventsUnlocked;

        /// <summary>
        /// Only the event counter maps are created here; the company list and lock maps stay null
        /// until the Add methods run.
        /// </summary>
        public InsuranceManagerPersistentData()
        {
            m_successfulEventsOfType = new FakeMap<string, int>();
            m_successfulEventsOfTypeInRow = new FakeMap<string, int>();
        }

        /// <summary>
        /// Can be called more than once. It fills in null collections, then makes sure each
        /// database company has a runtime entry. A company already in the list is kept and only has
        /// its patient counts recalculated; a missing one is created with its HiddenByDefault
        /// visibility. If the list holds two entries for the same database company, both are
        /// recalculated.
        /// </summary>
        public void AddInsuranceCompanies()
        {
            if (m_insuranceCompanies == null)
            {
                m_insuranceCompanies = new List<InsuranceCompany>();
            }
            if (m_successfulEventsOfType == null)
            {
                m_successfulEventsOfType = new FakeMap<string, int>();
            }
            if (m_successfulEventsOfTypeInRow == null)
            {
                m_successfulEventsOfTypeInRow = new FakeMap<string, int>();
            }
            foreach (GameDBInsuranceCompany gameDBInsuranceCompany in Database.Instance.GetEntries<GameDBInsuranceCompany>())
            {
                bool flag = false;
                foreach (InsuranceCompany insuranceCompany in m_insuranceCompanies)
                {
                    if (insuranceCompany.m_gameDBInsuranceCompany.Entry == gameDBInsuranceCompany)
                    {
                        flag = true;
                        insuranceCompany.CalculatePatientCounts(true);
                    }
                }
                if (!flag)
                {
                    InsuranceCompany insuranceCompany2 = new InsuranceCompany(gameDBInsuranceCompany);
                    insuranceCompany2.SetHidden(gameDBInsuranceCompany.HiddenByDefault);
                    insuranceCompany2.CalculatePatientCounts(true);
                    m_insuranceCompanies.Add(insuranceCompany2);
                }
            }
        }

        /// <summary>
        /// Returns the first company whose pointer matches the entry. If none matches, a new
        /// company is created and appended, without setting visibility or calculating patient
        /// counts.
        /// </summary>
        public InsuranceCompany GetInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            foreach (InsuranceCompany insuranceCompany in m_insuranceCompanies)
            {
                if (insuranceCompany.m_gameDBInsuranceCompany == gameDBInsuranceCompany)
                {
                    return insuranceCompany;
                }
            }
            InsuranceCompany insuranceCompany2 = new InsuranceCompany(gameDBInsuranceCompany);
            m_insuranceCompanies.Add(insuranceCompany2);
            return insuranceCompany2;
        }

        /// <summary>
        /// Replaces any existing map, so saved unlock progress is discarded. Each room starts with
        /// its LockedByDefault value.
        /// </summary>
        public void AddLockedRooms()
        {
            m_lockedRooms = new FakeMap<GameDBPointer<GameDBRoomType>, bool>();
            foreach (GameDBRoomType gameDBRoom in Database.Instance.GetEntries<GameDBRoomType>())
            {
                m_lockedRooms.Put(gameDBRoom, gameDBRoom.LockedByDefault);
            }
        }

        /// <summary>
        /// Replaces any existing map; every event starts locked.
        /// </summary>
        public void AddLockedEvents()
        {
            m_lockedEvents = new FakeMap<GameDBPointer<GameDBEvent>, bool>();
            foreach (GameDBEvent gameDBRoom in Database.Instance.GetEntries<GameDBEvent>())
            {
                m_lockedEvents.Put(gameDBRoom, true);
            }
        }

        public void DEBUG_UnlockRooms()
        {
            foreach (GameDBRoomType gameDBRoom in Database.Instance.GetEntries<GameDBRoomType>())
            {
                m_lockedRooms.Put(gameDBRoom, false);
            }
        }
    }

    public class InsuranceManager : Entity
    {
        /// <summary>
        /// Replaced entirely by Reset and SetPersistentData; other code should not keep a reference
        /// to the old state.
        /// </summary>
        public InsuranceManagerPersistentData m_state;
        public int DEBUG_mobileDiagnosesToday;
        public int DEBUG_immobileDiagnosesToday;
        public int DEBUG_helicopterDiagnosesToday;

        /// <summary>
        /// Reset reads the Database singleton, and this constructor runs when sm_instance is
        /// initialized, so the database must be usable before InsuranceManager is first touched.
        /// </summary>
        public InsuranceManager()
        {
            Reset();
        }

        public static InsuranceManager Instance
        {
            get { return sm_instance; }
        }

        public override void Update(int updateCount, float deltaTime)
        {
        }

        /// <summary>
        /// Order matters: the company list must exist before the lock maps are built, and a fresh
        /// state starts with every event locked.
        /// </summary>
        public void Reset()
        {
            m_state = new InsuranceManagerPersistentData();
            m_state.AddInsuranceCompanies();
            m_state.AddLockedRooms();
            m_state.AddLockedEvents();
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// The loaded state is used as is and then repaired. Companies are merged with the
        /// database, and empty lock maps are rebuilt from defaults.
        /// </summary>
        public void SetPersistentData(InsuranceManagerPersistentData persistentData)
        {
            m_state = persistentData;
            m_state.AddInsuranceCompanies();

            if (m_state.m_lockedRooms == null || m_state.m_lockedRooms.Count == 0)
            {
                m_state.AddLockedRooms();
            }
            if (m_state.m_lockedEvents == null || m_state.m_lockedEvents.Count == 0)
            {
                m_state.AddLockedEvents();
            }

            // Rooms that are not locked by default are no longer tracked as locked.
            foreach (GameDBRoomType roomType in Database.Instance.GetEntries<GameDBRoomType>())
            {
                // After removal, IsRoomLocked adds the room back the next time it is asked about,
                // using its LockedByDefault value of false.
                if (!roomType.LockedByDefault)
                {
                    m_state.m_lockedRooms.Remove(roomType);
                }
            }

            //FIX ON DEPRECATED COMPANIES AND BROKEN SAVES
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                // The manager's GetInsuranceCompany returns the first company with the same
                // DatabaseID. Any later duplicate therefore differs from that result and is
                // hidden, so only the first copy stays visible.
                if (insuranceCompany != GetInsuranceCompany(insuranceCompany.m_gameDBInsuranceCompany.Entry))
                {
                    Debug.LogWarning("More than one insurance company, hidden for " + insuranceCompany.m_gameDBInsuranceCompany.m_id);
                    insuranceCompany.SetHidden(true);
                }
            }
        }

        /// <summary>
        /// Runs once per day. The diagnosis counters are zeroed, then patients are recycled before
        /// new ones spawn. Spawning is skipped when the hospital does not accept patients, but the
        /// abandoned-patient check always runs last.
        /// </summary>
        public void OnDayStart()
        {
            DEBUG_helicopterDiagnosesToday = 0;
            DEBUG_immobileDiagnosesToday = 0;
            DEBUG_mobileDiagnosesToday = 0;

            ReleasePatients();
            if (MapScriptInterface.Instance.HospitalAcceptsPatients())
                SpawnPatients(false);

            CheckAbandonecPatients();

            Debug.LogError("Spawned: M-I-H: " + DEBUG_mobileDiagnosesToday + "-" + DEBUG_immobileDiagnosesToday + "-" + DEBUG_helicopterDiagnosesToday);
        }

        /// <summary>
        /// Walks every hospital character that has a HospitalizationComponent and looks for it in
        /// any company's spawn slots. The index advances only when a character is kept, so after a
        /// dismissal the same position is examined again.
        /// </summary>
        public void CheckAbandonecPatients()
        {
            // Check for hospitalized patients that are not attached to insurance anymore. Dead ones are deleted.
            int i = 0;
            while (i < Hospital.Instance.m_characters.Count)
            {
                Entity entity = Hospital.Instance.m_characters[i];
                bool found = false;
                HospitalizationComponent hospitalizationComponent = entity.GetComponent<HospitalizationComponent>();
                if (hospitalizationComponent != null)
                {
                    foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
                    {
                        foreach (PatientSpawnSlot slot in insuranceCompany.m_patients)
                        {
                            if (slot.m_patient == entity)
                            {
                                found = true;
                            }
                        }
                    }
                    if (found == false)
                    {
                        // This reduces to: state is Dead and not (m_dead and m_hadAutopsy). A dead
                        // patient who already had an autopsy is therefore kept; any other dead,
                        // unattached patient is dismissed.
                        if (hospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.Dead &&
                                (hospitalizationComponent.m_state.m_dead == false ||
                                    (hospitalizationComponent.m_state.m_dead && hospitalizationComponent.m_state.m_hadAutopsy == false)))
                        {
                            entity.LogWarning("Dead patient detached from insurance, deleted. Hosp. state: " + hospitalizationComponent.m_state.m_hospitalizationState);
                            Department department = entity.GetComponent<BehaviorPatient>().GetDepartment();
                            if (department != null)
                                department.RemovePatient(entity);
                            Hospital.Instance.DismissCharacter(entity, false);
                        }
                        else
                        {
                            entity.LogWarning("Patient detached from insurance, still active. State: " + entity.GetComponent<BehaviorPatient>().m_state.m_patientState + " hosp " + hospitalizationComponent.m_state.m_hospitalizationState);
                            i++;
                            continue;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        // Check the requirements of visible, non-deprecated companies.
        public void UpdateInsuranceCompanies(InsuranceCheckMode insuranceCheckMode)
        {
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false)
                {
                    insuranceCompany.CheckRequirements(insuranceCheckMode);
                }
            }
        }

        /// <summary>
        /// Contracts every non-deprecated company marked AlwaysAvailable, including hidden ones,
        /// and refreshes its patient counts.
        /// </summary>
        public void ContractInsuranceCompanies()
        {
            // Pre-contract 'initially available' companies.
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_gameDBInsuranceCompany.Entry.AlwaysAvailable && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false)
                {
                    insuranceCompany.SetContracted(true);
                    insuranceCompany.CalculatePatientCounts(true);
                }
            }
        }

        /// <summary>
        /// Applies to every company, hidden or deprecated included.
        /// </summary>
        public void UnContractInsuranceCompanies()
        {
            // Uncontract all companies and respawn their patients.
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                insuranceCompany.SetContracted(false);
                insuranceCompany.CalculatePatientCounts(true);
                insuranceCompany.RespawnPatients();
            }
        }

        /// <summary>
        /// Hidden companies never count, even when contracted.
        /// </summary>
        public bool IsAnyInsuranceCompanyContracted()
        {
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_isContracted)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the DatabaseID lookup, which returns null for a company not in the list, so the
        /// company must already be present.
        /// </summary>
        public void ContractInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            GetInsuranceCompany(gameDBInsuranceCompany).SetContracted(true);
            GetInsuranceCompany(gameDBInsuranceCompany).CalculatePatientCounts(true);
        }

        /// <summary>
        /// Covers only visible, non-deprecated, AlwaysAvailable companies; contracted companies
        /// without that flag are not respawned here.
        /// </summary>
        public void RespawnImmobilePatients()
        {
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_gameDBInsuranceCompany.Entry.AlwaysAvailable && insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false)
                {
                    insuranceCompany.CalculatePatientCounts(true);
                    insuranceCompany.RespawnImmobilePatients();
                }
            }
        }

        /// <summary>
        /// All counts are refreshed in a first pass before any company recycles its patients. The
        /// hospital is validated once at the end.
        /// </summary>
        private void ReleasePatients()
        {
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                insuranceCompany.CalculatePatientCounts(true);
            }
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                insuranceCompany.RecyclePatients(false);
            }
            Hospital.Instance.Validate();
        }

        /// <summary>
        /// Order: requirements are checked immediately, patient counts are recalculated, the
        /// helicopter company is chosen, then patients respawn. The helicopter choice reads
        /// m_immobileSpawnedToday as it stands after the counts are recalculated. OnDayStart passes
        /// false for yesterdaysPrestige.
        /// </summary>
        public void SpawnPatients(bool yesterdaysPrestige)
        {
            UpdateInsuranceCompanies(InsuranceCheckMode.IMMEDIATE);
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false)
                {
                    insuranceCompany.CalculatePatientCounts(yesterdaysPrestige);
                }
            }
            ChooseHelicopterInsuranceCompany();
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false)
                {
                    insuranceCompany.RespawnPatients();
                }
            }
        }

        /// <summary>
        /// Matches by DatabaseID and returns null when nothing matches. Unlike the persistent-data
        /// version with the same name, it never creates a company.
        /// </summary>
        public InsuranceCompany GetInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_gameDBInsuranceCompany.Entry.DatabaseID.Equals(gameDBInsuranceCompany.DatabaseID))
                {
                    return insuranceCompany;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks uniformly among companies with at least one immobile patient spawned today. If
        /// there are none, it falls back to the first company in the list, which must not be empty.
        /// </summary>
        public InsuranceCompany GetRandomImmobileCompany()
        {
            List<InsuranceCompany> immobileCompanies = new List<InsuranceCompany>();
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_immobileSpawnedToday > 0)
                {
                    immobileCompanies.Add(insuranceCompany);
                }
            }
            if (immobileCompanies.Count > 0)
                return immobileCompanies[UnityEngine.Random.Range(0, immobileCompanies.Count)];
            else
                return m_state.m_insuranceCompanies[0];
        }

        /// <summary>
        /// Statistics are refreshed only in IMMEDIATE mode; other modes check against the
        /// statistics already stored. Objectives are checked for visible, non-deprecated companies
        /// that are contracted or AlwaysAvailable.
        /// </summary>
        public void UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode insuranceCheckMode = InsuranceCheckMode.IMMEDIATE)
        {
            if (insuranceCheckMode == InsuranceCheckMode.IMMEDIATE)
            {
                Hospital.Instance.UpdateCurrentStatistics();
            }

            if (Application.isEditor)
            {
                Debug.Log("Checking insurance objectives, statistics: " + Hospital.Instance.m_state.m_dailyStatistics);
            }

            UpdateInsuranceCompanies(insuranceCheckMode);
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false && (insuranceCompany.IsContracted() || insuranceCompany.m_gameDBInsuranceCompany.Entry.AlwaysAvailable))
                {
                    insuranceCompany.CheckObjectives(insuranceCheckMode);
                }
            }
        }

        /// <summary>
        /// If a room is not tracked, its LockedByDefault value is recorded and returned. A null
        /// room that is not a key yields false.
        /// </summary>
        public bool IsRoomLocked(GameDBRoomType roomType)
        {
            if (m_state.m_lockedRooms.ContainsKey(roomType))
                return m_state.m_lockedRooms[roomType];
            if (roomType != null)
            {
                Debug.Log("Room " + roomType.DatabaseID + " was not tracked as locked/unlocked, fixed!");
                m_state.m_lockedRooms.Put(roomType, roomType.LockedByDefault);
                return m_state.m_lockedRooms[roomType];
            }
            return false;
        }

        /// <summary>
        /// Does nothing for an untracked room, such as one removed in SetPersistentData;
        /// IsRoomLocked adds such rooms back as unlocked.
        /// </summary>
        public void UnlockRoom(GameDBRoomType roomType)
        {
            if (m_state.m_lockedRooms.ContainsKey(roomType))
                m_state.m_lockedRooms.Put(roomType, false);
        }

        public void UnlockEvent(GameDBEvent eventType)
        {
            if (m_state.m_lockedEvents.ContainsKey(eventType))
                m_state.m_lockedEvents.Put(eventType, false);
        }

        /// <summary>
        /// Unlike rooms, an untracked event is added as locked.
        /// </summary>
        public bool IsEventLocked(GameDBEvent eventType)
        {
            if (m_state.m_lockedEvents.ContainsKey(eventType))
                return m_state.m_lockedEvents[eventType];
            if (eventType != null)
            {
                Debug.Log("Event " + eventType.DatabaseID + " was not tracked as locked/unlocked, fixed!");
                m_state.m_lockedEvents.Put(eventType, true);
                return m_state.m_lockedEvents[eventType];
            }
            return false;
        }

        /// <summary>
        /// Each visible, non-deprecated company contributes up to two slots. The first is its first
        /// requirement, if the company is not yet available and that requirement is not hidden. The
        /// second is its active objective, if the company is contracted and has objectives left.
        /// Requirements must be non-empty for a company that is not available.
        /// </summary>
        public int GetActiveObjectiveCount()
        {
            int objectives = 0;
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false)
                {
                    if (insuranceCompany.IsAvailable() == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Requirements[0].Hidden == false)
                    {
                        objectives++;
                    }
                    if (insuranceCompany.IsContracted() && insuranceCompany.m_activeObjective < insuranceCompany.m_gameDBInsuranceCompany.Entry.Objectives.Length)
                    {
                        objectives++;
                    }
                }
            }
            return objectives;
        }

        /// <summary>
        /// Enumerates the same slots, in the same order, as GetActiveObjectiveCount. For example,
        /// if company A is unavailable and company B is contracted on objective 1 of 3, index 0 is
        /// A's Requirements[0] and index 1 is B's Objectives[1].Requirement. An index past the last
        /// slot returns null.
        /// </summary>
        public GameDBInsuranceCompanyRequirement GetObjectiveRequirement(int index)
        {
            int objectiveIndex = 0;
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false)
                {
                    if (insuranceCompany.IsAvailable() == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Requirements[0].Hidden == false)
                    {
                        if (objectiveIndex == index)
                        {
                            return insuranceCompany.m_gameDBInsuranceCompany.Entry.Requirements[0];
                        }
                        else
                        {
                            objectiveIndex++;
                        }
                    }
                    if (insuranceCompany.IsContracted() == true && insuranceCompany.m_activeObjective < insuranceCompany.m_gameDBInsuranceCompany.Entry.Objectives.Length)
                    {
                        if (objectiveIndex == index)
                        {
                            return insuranceCompany.m_gameDBInsuranceCompany.Entry.Objectives[insuranceCompany.m_activeObjective].Requirement;
                        }
                        else
                        {
                            objectiveIndex++;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same slot order as GetObjectiveRequirement, so the same index gives the icon of the
        /// company that owns that objective. An index past the last slot returns the fixed value
        /// 119.
        /// </summary>
        public int GetInsuranceCompanyIcon(int index)
        {
            int icIndex = 0;
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false)
                {
                    if (insuranceCompany.IsAvailable() == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Requirements[0].Hidden == false)
                    {
                        if (icIndex == index)
                        {
                            return insuranceCompany.m_gameDBInsuranceCompany.Entry.IconIndex;
                        }
                        else
                        {
                            icIndex++;
                        }
                    }
                    if (insuranceCompany.IsContracted() && insuranceCompany.m_activeObjective < insuranceCompany.m_gameDBInsuranceCompany.Entry.Objectives.Length)
                    {
                        if (icIndex == index)
                        {
                            return insuranceCompany.m_gameDBInsuranceCompany.Entry.IconIndex;
                        }
                        else
                        {
                            icIndex++;
                        }
                    }
                }
            }
            return 119;
        }

        public void HideAllInsuranceCompanies()
        {
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                insuranceCompany.SetHidden(true);
            }
        }

        /// <summary>
        /// Uses the DatabaseID lookup, so the company must be in the list or the call throws on
        /// null.
        /// </summary>
        public void HideInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            InsuranceCompany ic = GetInsuranceCompany(gameDBInsuranceCompany);
            ic.SetHidden(true);
        }

        public void UnhideInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            InsuranceCompany ic = GetInsuranceCompany(gameDBInsuranceCompany);
            ic.SetHidden(false);
        }

        /// <summary>
        /// Sums mobile and immobile patients spawned today, for visible, non-deprecated, contracted
        /// companies only.
        /// </summary>
        public int GetSpawnedPatientCount()
        {
            int result = 0;
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false && insuranceCompany.IsContracted())
                {
                    result += insuranceCompany.m_patientsSpawnedToday + insuranceCompany.m_immobileSpawnedToday;
                }
            }
            return result;
        }

        /// <summary>
        /// For each slot whose patient entity records a different insurance company, the entity is
        /// handed to that company's spawned patients and the slot is cleared. Each such entity must
        /// carry a CharacterPersonalInfoComponent, and its recorded company must be in the list.
        /// </summary>
        public void ValidatePatients()
        {
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                foreach (PatientSpawnSlot slot in insuranceCompany.m_patients)
                {
                    if (slot.m_patient.GetEntity() != null && slot.m_patient.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry != insuranceCompany.m_gameDBInsuranceCompany.Entry)
                    {
                        GetInsuranceCompany(slot.m_patient.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry).AddSpawnedPatient(slot.m_patient.GetEntity());
                        slot.m_patient.GetEntity().LogWarning("Insurance company mismatch!");
                        Entity noPatient = null;
                        slot.m_patient = noPatient;
                    }
                }
            }
        }

        public int GetContractedInsuranceCompanyCount()
        {
            int contractedCount = 0;
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_hidden == false && insuranceCompany.m_gameDBInsuranceCompany.Entry.Deprecated == false && insuranceCompany.IsContracted())
                {
                    contractedCount++;
                }
            }
            return contractedCount;
        }

        public void CalculatePatientCounts()
        {
            foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
            {
                insuranceCompany.CalculatePatientCounts(true);
            }
        }

        /// <summary>
        /// The feature is enabled when the tweakable entry exists; its value is not read. When it
        /// is disabled, the flags are left as they were.
        /// </summary>
        public void ChooseHelicopterInsuranceCompany()
        {
            bool traumaIsActiveInThisGame = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED") != null;
            if (traumaIsActiveInThisGame)
            {
                int maximumImmobilePatients = Database.Instance.GetEntry<GameDBTweakableInt>("HELICOPTER_MAX_CALLS_PER_DAY").Value;
                List<InsuranceCompany> l_InsuranceCompaniesThatCanCallHelicopter = new List<InsuranceCompany>();
                foreach (InsuranceCompany insuranceCompany in m_state.m_insuranceCompanies)
                {
                    insuranceCompany.m_thisInsuranceCompanySpawnsForHelicopterToday = false;
                    // Every company's flag is cleared first, so at most one company is flagged per
                    // call. Only contracted, visible companies whose immobile spawns reached
                    // HELICOPTER_MAX_CALLS_PER_DAY qualify; if none do, no company is flagged.
                    if (insuranceCompany.m_isContracted && insuranceCompany.m_hidden == false && insuranceCompany.m_immobileSpawnedToday >= maximumImmobilePatients)
                    {
                        l_InsuranceCompaniesThatCanCallHelicopter.Add(insuranceCompany);
                    }
                }
                if (l_InsuranceCompaniesThatCanCallHelicopter.Count > 0)
                {
                    InsuranceCompany randomInsuranceCompany = l_InsuranceCompaniesThatCanCallHelicopter[UnityEngine.Random.Range(0, l_InsuranceCompaniesThatCanCallHelicopter.Count)];
                    randomInsuranceCompany.m_thisInsuranceCompanySpawnsForHelicopterToday = true;
                }
            }
        }

        /// <summary>
        /// Created during type initialization, which runs the constructor and Reset before Instance
        /// first returns.
        /// </summary>
        private static readonly InsuranceManager sm_instance = new InsuranceManager();
    }
}
