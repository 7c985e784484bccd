using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GLib;
using Object = UnityEngine.Object;

namespace Solrelix
{
    /// <summary>
    /// Represents a department in the hospital.
    /// </summary>
    public class Department : Entity
    {
        /// <summary>
        /// GetWorkloadLevels reuses this dictionary on every call, so callers always get the same
        /// object back, and the next query overwrites it.
        /// </summary>
        private readonly Dictionary<WorkloadLevel, int> m_workloadQuery = new Dictionary<WorkloadLevel, int>();
        /// <summary>
        /// Everything that persists lives here. The Department object only reads and mutates it,
        /// and GetPersistentData returns this very instance.
        /// </summary>
        public DepartmentPersistentData m_departmentPersistentData;

        /// <summary>
        /// Of the methods in this class, only UpdateWorkspaceStatistics writes here. It assigns
        /// fields directly, so an object must already be present when it runs.
        /// </summary>
        public DepartmentWorkspaceStatistics m_workspaceStatistics;
        /// <summary>
        /// These hold the results of UpdateCodes. They start false (the idle doctor count starts at
        /// 0), so the matching getters report nothing until the first UpdateCodes call. After that
        /// they reflect the state at the last call, not the current moment.
        /// </summary>
        private bool m_surgeryScheduledCACHED = false;
        private bool m_criticalPatientsCACHED = false;
        private bool m_criticalSurgeryCACHED = false;

        private bool m_hopitalizedWithScheduledProceduresCACHED = false;
        private bool m_criticalTraumaPatientsCACHED = false;
        private bool m_criticalObservationPatientsCACHED = false;
        private int m_idleInpatientDoctorsCACHED = 0;

        public int m_DLCIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Solrelix.Department"/> class. Called by Database when loading the
        /// game data. Not used in-game.
        /// </summary>
        public Department(GameDBDepartment departmentType) : base("Department", 66U)
        {
            // Creates new persistent data and seeds the type and both lock flags from the database
            // entry's defaults. DEBUG_ResetUnlocks and ForceLocks consult the same defaults.
            this.m_departmentPersistentData = new DepartmentPersistentData();
            this.m_departmentPersistentData.m_departmentType = departmentType;
            this.m_departmentPersistentData.m_locked = departmentType.LockedByDefault;
            this.m_departmentPersistentData.m_hospitalizationLocked = departmentType.HospitalizationLockedByDefault;
        }

        /// <summary>
        /// Initializes a department with existing data.
        /// </summary>
        public Department(DepartmentPersistentData departmentPersistentData)
        {
            // Adopts the loaded data as it is, then fills the two statistics fields that may be
            // absent. A missing today's record is started for the current day, and a missing
            // history becomes an empty list, so OnDayStart and GetComputedStatistics can use them
            // without null checks.
            this.m_departmentPersistentData = departmentPersistentData;

            if  (this.m_departmentPersistentData.m_todaysStatistics == null)
            {
                this.m_departmentPersistentData.m_todaysStatistics = new DailyStatistics(DayTime.Instance.GetDay());
            }

            if (this.m_departmentPersistentData.m_statistics == null)
            {
                this.m_departmentPersistentData.m_statistics = new List<DailyStatistics>();
            }
        }

        /// <summary>
        /// Repairs state in a fixed order. Dangling object, room, doctor, nurse, lab specialist and
        /// patient pointers are dropped, and stale cart, chair and patient links are cleared. Then
        /// the four Validate* passes recount validity. Those passes dereference room and staff
        /// pointers without null checks, so the pruning has to come first.
        /// </summary>
        public void Validate()
        {
            // Broken pointers are gathered during the loop and removed afterwards, because
            // removing from a List while a foreach walks it throws InvalidOperationException.
            var brokenObjectPointers = new List<EntityIDPointer<TileObject>>();

            foreach (var pointer in this.m_departmentPersistentData.m_objects)
            {
                var obj = pointer.GetEntity();

                if (obj == null)
                {
                    brokenObjectPointers.Add(pointer);
                }
                else if (obj.HasTag("cleaning"))
                {
                    // Releases a cleaning cart reserved by a janitor whose own state names a
                    // different cart. Each link in the chain is null-checked, so a cart with no
                    // user, a deleted user or a non-janitor user is left untouched.
                    if (obj.m_state.m_user != null && obj.m_state.m_user.GetEntity() != null && obj.m_state.m_user.GetEntity().GetComponent<BehaviorJanitor>() != null && obj.m_state.m_user.GetEntity().GetComponent<BehaviorJanitor>().m_state.m_cart != pointer.GetEntity())
                    {
                        Debug.LogWarning("Misreserved cart " + pointer.m_entityID + ", cleared user.");
                        obj.m_state.m_user = null;
                    }
                }
                else if (obj.HasTag("sitting") || obj.HasTag("office_chair"))
                {
                    // Only chairs standing inside a room of type DLC_ROOM_TYPE_CLASSROOM are
                    // inspected. Chairs in other rooms, or on no room, are skipped.
                    Room room = MapScriptInterface.Instance.GetRoomAt(obj);
                    if (null != room)
                    {
                        if (room.m_roomPersistentData.m_roomType.m_id.ToString().Equals("DLC_ROOM_TYPE_CLASSROOM"))
                        {
                            if (obj.User != null || obj.Owner != null)
                            {
                                // When both are set, the user wins over the owner, and that
                                // character's procedure is the one inspected below.
                                Entity chairUser = (obj.User == null) ? obj.Owner : obj.User;
                                // The chair is kept only if the character's current procedure
                                // script resolves all the way to a scene whose equipment list
                                // contains this chair. A null anywhere along that chain, or a
                                // scene listing other equipment, counts as unused, and both User
                                // and Owner are cleared.
                                if (chairUser.GetComponent<ProcedureComponent>() == null || chairUser.GetComponent<ProcedureComponent>().m_state == null || chairUser.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript == null ||
                                        chairUser.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity() == null || chairUser.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity().m_stateData == null ||
                                            chairUser.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity().m_stateData.m_procedureScene == null || chairUser.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity().m_stateData.m_procedureScene.m_equipment == null ||
                                            !chairUser.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity().m_stateData.m_procedureScene.m_equipment.Contains(obj))
                                {
                                    obj.User = null;
                                    obj.Owner = null;
                                    Debug.LogWarning("Clearing user and owner of unused chair in training room. User: " + chairUser + " Chair: " + obj);
                                }
                            }
                        }
                    }
                }
            }

            foreach (var pointer in brokenObjectPointers)
            {
                Debug.LogWarning("Deparment had a broken object pointer with ID " + pointer.m_entityID + ", removed.");
                this.m_departmentPersistentData.m_objects.Remove(pointer);
            }

            List<EntityIDPointer<Room>> brokenRoomPointers = new List<EntityIDPointer<Room>>();

            foreach (EntityIDPointer<Room> pointer in this.m_departmentPersistentData.m_rooms)
            {
                if (pointer.GetEntity() == null)
                {
                    brokenRoomPointers.Add(pointer);
                }
            }

            foreach (EntityIDPointer<Room> pointer in brokenRoomPointers)
            {
                Debug.LogWarning("Deparment had a broken room pointer with ID " + pointer.m_entityID + ", removed.");
                this.m_departmentPersistentData.m_rooms.Remove(pointer);
            }

            // The doctor, nurse and lab specialist lists get the same treatment. Unresolved
            // pointers are dropped after the loop, and each surviving entry has its role count
            // cached and any vanished current patient cleared.
            List<EntityIDPointer<Entity>> brokenDoctorPointers = new List<EntityIDPointer<Entity>>();

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_doctors)
            {
                if (pointer.GetEntity() == null)
                {
                    brokenDoctorPointers.Add(pointer);
                    continue;
                }

                // CacheRoleCount runs on every surviving doctor here. The same call is made for
                // nurses, lab specialists and civilian employees further down.
                pointer.GetEntity().GetComponent<EmployeeComponent>().CacheRoleCount();

                // A doctor whose current patient pointer no longer resolves has it set to null, so
                // the stale ID is not kept.
                if (pointer.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient != null && pointer.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient.GetEntity() == null)
                {
                    pointer.GetEntity().LogWarning("Doctor had a broken patient!");

                    pointer.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient = null;
                }
            }

            foreach (EntityIDPointer<Entity> pointer in brokenDoctorPointers)
            {
                Debug.LogWarning("Deparment had a broken doctor pointer with ID " + pointer.m_entityID + ", removed.");
                this.m_departmentPersistentData.m_doctors.Remove(pointer);
            }


            List<EntityIDPointer<Entity>> brokenNursePointers = new List<EntityIDPointer<Entity>>();

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_nurses)
            {
                if (pointer.GetEntity() == null)
                {
                    brokenNursePointers.Add(pointer);
                    continue;
                }

                // The same repair as for doctors, done through BehaviorNurse. The BehaviorNurse
                // component is assumed to be present on every surviving nurse.
                pointer.GetEntity().GetComponent<EmployeeComponent>().CacheRoleCount();

                if (pointer.GetEntity().GetComponent<BehaviorNurse>().m_state.m_currentPatient != null && pointer.GetEntity().GetComponent<BehaviorNurse>().m_state.m_currentPatient.GetEntity() == null)
                {
                    pointer.GetEntity().LogWarning("Nurse had a broken patient!");

                    pointer.GetEntity().GetComponent<BehaviorNurse>().m_state.m_currentPatient = null;
                }
            }

            foreach (EntityIDPointer<Entity> pointer in brokenNursePointers)
            {
                Debug.LogWarning("Deparment had a broken nurse pointer with ID " + pointer.m_entityID + ", removed.");
                this.m_departmentPersistentData.m_nurses.Remove(pointer);
            }

            // <SPEC_TAGS>
            List<EntityIDPointer<Entity>> brokenLabSpecialistPointers = new List<EntityIDPointer<Entity>>();

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_labSpecialists)
            {
                if (pointer.GetEntity() == null)
                {
                    brokenLabSpecialistPointers.Add(pointer);
                    continue;
                }

                // The same repair again for lab specialists, done through BehaviorLabSpecialist.
                pointer.GetEntity().GetComponent<EmployeeComponent>().CacheRoleCount();

                if (pointer.GetEntity().GetComponent<BehaviorLabSpecialist>().m_state.m_currentPatient != null && pointer.GetEntity().GetComponent<BehaviorLabSpecialist>().m_state.m_currentPatient.GetEntity() == null)
                {
                    pointer.GetEntity().LogWarning("Lab spec. had a broken patient!");

                    pointer.GetEntity().GetComponent<BehaviorLabSpecialist>().m_state.m_currentPatient = null;
                }
            }

            foreach (EntityIDPointer<Entity> pointer in brokenLabSpecialistPointers)
            {
                Debug.LogWarning("Deparment had a broken lab specialist pointer with ID " + pointer.m_entityID + ", removed.");
                this.m_departmentPersistentData.m_labSpecialists.Remove(pointer);
            }

            // Civilian employees with a dead pointer are skipped here, not removed.
            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_civilianEmployees)
            {
                var civilian = pointer.GetEntity();

                if (civilian != null)
                {
                    civilian.GetComponent<EmployeeComponent>().CacheRoleCount();

                    // check for clothes
                    // <JANITOR>
                    if (civilian.GetComponent<BehaviorJanitor>() != null)
                    {
                        // Clothing is reset according to the access rights of the tile the janitor
                        // stands on. A BIOHAZARD tile passes true to RevertToDefaultClothes; any
                        // other value passes false.
                        Vector2i civpos = civilian.GetComponent<WalkComponent>().GetCurrentTile();
                        bool bio = civilian.GetComponent<WalkComponent>().Floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[civpos.m_x, civpos.m_y] == AccessRights.BIOHAZARD; 
                        civilian.GetComponent<AnimModelComponent>().RevertToDefaultClothes(bio);
                    }
                }
            }

            List<EntityIDPointer<Entity>> brokenPatientPointers = new List<EntityIDPointer<Entity>>();

            // This loop uses an index so deleted patients can be removed in place. After RemoveAt,
            // the next patient slides into slot i, which is why i is not advanced on that path.
            // Example: in [A, deleted, C], the middle entry is removed and C is then tested at the
            // same index.
            for (int i = 0; i < this.m_departmentPersistentData.m_patients.Count;)
            {
                var pointer = this.m_departmentPersistentData.m_patients[i];

                if (!pointer.CheckEntity())
                {
                    Debug.LogWarning("Deparment had a deleted patient " + pointer.m_entityID + ", removed.");
                    this.m_departmentPersistentData.m_patients.RemoveAt(i);
                    continue;
                }

                // A live patient without a medical condition is collected here and fully destroyed
                // below, not just unlinked.
                if (pointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition == null)
                {
                    brokenPatientPointers.Add(pointer);
                }

                i++;
            }

            // Each such patient is removed from this department, the hospital character list,
            // bookmarks and portraits before Destroy is called. This order means none of those
            // registries is left holding a destroyed entity.
            foreach (var pointer in brokenPatientPointers)
            {
                Debug.LogError("Deparment had a patient with a deleted diagnosis " + pointer.m_entityID + ", removed.");
                this.m_departmentPersistentData.m_patients.Remove(pointer);
                Hospital.Instance.m_characters.Remove(pointer.GetEntity());
                BookmarkedCharacterManager.Instance.RemoveCharacter(pointer.GetEntity());
                PortraitManager.Instance.DestroyPortraitGeometry(pointer.GetEntity());
                pointer.GetEntity().Destroy();
            }

            // The recount passes run last, after every pointer list has been pruned, because each
            // of them dereferences room and employee pointers directly.
            ValidateRooms();
            ValidateOutpatients();
            ValidateInpatients();
            ValidateLabSpecialists();
        }

        /// <summary>
        /// Transfers everything except patients to the target department. Pointers are appended
        /// without duplicate checks, rooms and employees have their department back-reference
        /// switched to the target, and then this department's lists are cleared. Tile objects only
        /// move between lists. Every room and employee pointer is dereferenced, so each must
        /// resolve.
        /// </summary>
        public void MoveTo(Department department)
        {
            foreach (EntityIDPointer<TileObject> pointer in this.m_departmentPersistentData.m_objects)
            {
                department.m_departmentPersistentData.m_objects.Add(pointer);
            }

            foreach (EntityIDPointer<Room> pointer in this.m_departmentPersistentData.m_rooms)
            {
                department.m_departmentPersistentData.m_rooms.Add(pointer);
                pointer.GetEntity().m_roomPersistentData.m_department = department;
            }

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_doctors)
            {
                department.m_departmentPersistentData.m_doctors.Add(pointer);
                pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_department = department;
            }

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_nurses)
            {
                department.m_departmentPersistentData.m_nurses.Add(pointer);
                pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_department = department;
            }

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_labSpecialists)
            {
                department.m_departmentPersistentData.m_labSpecialists.Add(pointer);
                pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_department = department;
            }

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_civilianEmployees)
            {
                department.m_departmentPersistentData.m_civilianEmployees.Add(pointer);
                pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_department = department;
            }

            // Clearing happens only after all copying, so none of the loops above walks a list
            // while it is being emptied.
            this.m_departmentPersistentData.m_objects.Clear();
            this.m_departmentPersistentData.m_rooms.Clear();
            this.m_departmentPersistentData.m_doctors.Clear();
            this.m_departmentPersistentData.m_nurses.Clear();
            this.m_departmentPersistentData.m_labSpecialists.Clear();
            this.m_departmentPersistentData.m_civilianEmployees.Clear();
        }

        /// <summary>
        /// Gets the persistent data.
        /// </summary>
        /// <returns>The persistent data.</returns>
        public override object GetPersistentData()
        {
            return m_departmentPersistentData;
        }

        /// <summary>
        /// Adds a tile object to this department.
        /// </summary>
        /// <param name="tileObject">Tile object to add.</param>
        public void AddObject(TileObject tileObject)
        {
            // Adding an object that is already listed does nothing.
            if (!this.m_departmentPersistentData.m_objects.Contains(tileObject))
            {
                this.m_departmentPersistentData.m_objects.Add(tileObject);
            }
        }

        /// <summary>
        /// Adds a room to this department.
        /// </summary>
        /// <param name="room">Room to add.</param>
        public void AddRoom(Room room)
        {
            // Adding a room that is already listed does nothing.
            if (!this.m_departmentPersistentData.m_rooms.Contains(room))
            {
                this.m_departmentPersistentData.m_rooms.Add(room);
            }
        }

        /// <summary>
        /// Removes a tile object from this department.
        /// </summary>
        /// <param name="tileObject">Tile object to remove.</param>
        public void RemoveObject(TileObject tileObject)
        {
            // Removing an object that is not listed does nothing.
            if (this.m_departmentPersistentData.m_objects.Contains(tileObject))
            {
                this.m_departmentPersistentData.m_objects.Remove(tileObject);
            }
        }

        /// <summary>
        /// Removes a room from this department.
        /// </summary>
        /// <param name="room">Room to remove.</param>
        public void RemoveRoom(Room room)
        {
            // Removing a room that is not listed does nothing.
            if (this.m_departmentPersistentData.m_rooms.Contains(room))
            {
                this.m_departmentPersistentData.m_rooms.Remove(room);
            }
        }

        /// <summary>
        /// Removes a character from this department.
        /// </summary>
        /// <param name="character">Character to remove.</param>
        public void RemoveCharacter(Entity character)
        {
            // Tracks whether any list held the character, so a single warning can be logged if
            // none did. A patient is looked up only in the patient list. Anyone else is checked
            // against all four staff lists and removed from each one that holds them.
            bool removed = false;

            if (character.GetComponent<BehaviorPatient>() != null)
            {
                if (this.m_departmentPersistentData.m_patients.Contains(character))
                {
                    this.m_departmentPersistentData.m_patients.Remove(character);
                    removed = true;
                }
            }
            else
            {
                if (this.m_departmentPersistentData.m_nurses.Contains(character))
                {
                    this.m_departmentPersistentData.m_nurses.Remove(character);
                    removed = true;
                }

                if (this.m_departmentPersistentData.m_doctors.Contains(character))
                {
                    this.m_departmentPersistentData.m_doctors.Remove(character);
                    removed = true;
                }

                if (this.m_departmentPersistentData.m_labSpecialists.Contains(character))
                {
                    this.m_departmentPersistentData.m_labSpecialists.Remove(character);
                    removed = true;
                }

                if (this.m_departmentPersistentData.m_civilianEmployees.Contains(character))
                {
                    this.m_departmentPersistentData.m_civilianEmployees.Remove(character);
                    removed = true;
                }
            }

            if (!removed)
            {
                LogWarning("Character not present in this department.");
            }

            // Chief and supervisor references are cleared even when the character was not found in
            // any list. Only doctors and nurses have their supervisor cleared here; lab
            // specialists and civilian employees keep theirs.
            if (this.m_departmentPersistentData.m_chiefDoctor == character)
            {
                this.m_departmentPersistentData.m_chiefDoctor = null;
            }

            foreach (var pointer in this.m_departmentPersistentData.m_doctors)
            {
                if (pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor == character)
                {
                    pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = null;
                }
            }

            foreach (var pointer in this.m_departmentPersistentData.m_nurses)
            {
                if (pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor == character)
                {
                    pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = null;
                }
            }
        }

        /// <summary>
        /// Adds an employee to this department.
        /// </summary>
        /// <param name="character">Character to add.</param>
        public void AddCharacter(Entity character)
        {
            // Placement follows the behavior components the character has, not a type field. A
            // character with several of these behaviors lands in several lists, and one with none
            // of them is not added. Patients are added through AddPatient instead.
            if (character.GetComponent<BehaviorNurse>() != null && !this.m_departmentPersistentData.m_nurses.Contains(character))
            {
                this.m_departmentPersistentData.m_nurses.Add(character);
            }

            if (character.GetComponent<BehaviorDoctor>() != null && !this.m_departmentPersistentData.m_doctors.Contains(character))
            {
                this.m_departmentPersistentData.m_doctors.Add(character);
            }

            if (character.GetComponent<BehaviorLabSpecialist>() != null && !this.m_departmentPersistentData.m_labSpecialists.Contains(character))
            {
                this.m_departmentPersistentData.m_labSpecialists.Add(character);
            }

            if (character.GetComponent<BehaviorJanitor>() != null && !this.m_departmentPersistentData.m_civilianEmployees.Contains(character))
            {
                this.m_departmentPersistentData.m_civilianEmployees.Add(character);
            }
        }


        /// <summary>
        /// Runs at the start of a day. Hidden staff get their moods reset. Today's statistics are
        /// finalised against the previous day's record and appended to the history. A fresh record
        /// is then started for the current day, and the stretcher and pharmacy report flags are
        /// cleared so those can be reported again.
        /// </summary>
        public void OnDayStart()
        {
            foreach (var pointer in this.m_departmentPersistentData.m_doctors)
            {
                OnDayStart(pointer);
            }

            foreach (var pointer in this.m_departmentPersistentData.m_nurses)
            {
                OnDayStart(pointer);
            }

            foreach (var pointer in this.m_departmentPersistentData.m_labSpecialists)
            {
                OnDayStart(pointer);
            }

            foreach (var pointer in this.m_departmentPersistentData.m_civilianEmployees)
            {
                OnDayStart(pointer);
            }

            // This must be read before today's record is appended, because the append changes the
            // history count that GetPreviousStatistics tests.
            DailyStatistics previousDayStatistics = GetPreviousStatistics();

            this.m_departmentPersistentData.m_todaysStatistics.Calculate(this.m_departmentPersistentData.m_departmentType.Entry, previousDayStatistics);

            // GetComputedStatistics reads day d from history index d-1, so before appending, the
            // history is padded with blank records up to GetDay()-2 entries. Example: GetDay()
            // returns 5 and the history has 1 entry. Two blanks are added, built with day values 1
            // and 2 (the count at that moment), and today's record lands at index 3.
            while (this.m_departmentPersistentData.m_statistics.Count < DayTime.Instance.GetDay() - 2)
            {
                this.m_departmentPersistentData.m_statistics.Add(new DailyStatistics(this.m_departmentPersistentData.m_statistics.Count));
                Debug.LogWarning("Added missing statistics to history - was there an error over midnight?");
            }

            this.m_departmentPersistentData.m_statistics.Add(this.m_departmentPersistentData.m_todaysStatistics);
            // The replacement record is stamped with the current day number; the record just
            // appended keeps the day it was created with.
            this.m_departmentPersistentData.m_todaysStatistics = new DailyStatistics(DayTime.Instance.GetDay());
            this.m_departmentPersistentData.m_notEnoughStretchersReported = false;
            this.m_departmentPersistentData.m_fullPharmacyReported = false;
        }

        /// <summary>
        /// Returns the history entry at index GetDay()-2, or null when the history is empty or not
        /// that long. Example: on day 5, a history of 4 entries yields index 3, and a history of 3
        /// entries yields null.
        /// </summary>
        public DailyStatistics GetPreviousStatistics()
        {
            DailyStatistics previousDayStatistics = (this.m_departmentPersistentData.m_statistics.Count > 0 && this.m_departmentPersistentData.m_statistics.Count > DayTime.Instance.GetDay() - 2 ? this.m_departmentPersistentData.m_statistics[DayTime.Instance.GetDay() - 2] : null);
            return previousDayStatistics;
        }

        /// <summary>
        /// At day start, only characters whose Behavior reports IsHidden have their mood reset.
        /// Employees whose shift is starting are reset by OnShiftStart instead.
        /// </summary>
        void OnDayStart(EntityIDPointer<Entity> character)
        {
            if (character.GetEntity().GetComponent<Behavior>().IsHidden())
            {
                character.GetEntity().GetComponent<MoodComponent>().Reset(-1f);

                // Reset Satisfaction because NEED_SATISFACTION reset was removed
                character.GetEntity().GetComponent<MoodComponent>().ResetSatisfaction();
                // The total is recomputed after ResetSatisfaction, so it reflects the reset value.
                character.GetEntity().GetComponent<MoodComponent>().UpdateTotalSatisfaction();
            }
        }

        /// <summary>
        /// Called for a shift change. Every employee list is walked, and the per-character overload
        /// resets only those assigned to the starting shift.
        /// </summary>
        public void OnShiftStart(Shift shift)
        {
            foreach (var pointer in this.m_departmentPersistentData.m_doctors)
            {
                OnShiftStart(pointer, shift);
            }

            foreach (var pointer in this.m_departmentPersistentData.m_nurses)
            {
                OnShiftStart(pointer, shift);
            }

            foreach (var pointer in this.m_departmentPersistentData.m_labSpecialists)
            {
                OnShiftStart(pointer, shift);
            }

            foreach (var pointer in this.m_departmentPersistentData.m_civilianEmployees)
            {
                OnShiftStart(pointer, shift);
            }
        }

        void OnShiftStart(EntityIDPointer<Entity> character, Shift shift)
        {
            // Compares with the starting shift for equality. An employee on the other shift is
            // left alone until their own shift begins.
            if (character.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift == shift)
            {
                character.GetEntity().GetComponent<MoodComponent>().Reset(-1f);

                // Reset Satisfaction because NEED_SATISFACTION reset was removed
                character.GetEntity().GetComponent<MoodComponent>().ResetSatisfaction();
                character.GetEntity().GetComponent<MoodComponent>().UpdateTotalSatisfaction();
            }
        }

        /// <summary>
        /// Checks whether a room type belongs to a department's clinic side, first in
        /// RequiredRoomsClinic and then in SharedRoomsClinic. A null RequiredRoomsClinic returns
        /// false at once without consulting the shared list, and a null shared list ends the search
        /// with false. PayWages uses this to split wages between clinic and hospitalization.
        /// </summary>
        public static bool IsRoomClinicRoom(GameDBDepartment department, GameDBRoomType roomType)
        {
            if (department.RequiredRoomsClinic == null)
            {
                return false;
            }

            foreach (GameDBDepartmentRoomRequirement roomReq in department.RequiredRoomsClinic)
            {
                if (roomReq.RoomDatabaseEntryRef.Entry == roomType)
                {
                    return true;
                }
            }

            if (department.SharedRoomsClinic == null)
            {
                return false;
            }

            foreach (GameDBDepartmentRoomRequirement roomReq in department.SharedRoomsClinic)
            {
                if (roomReq.RoomDatabaseEntryRef.Entry == roomType)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Only clinic insurance, hospitalized insurance and food income are added to today's
        /// department statistics. Every category, including any other one, is still forwarded to
        /// Hospital.Pay.
        /// </summary>
        public void Pay(int amount, PaymentCategory category, Entity character)
        {
            switch (category)
            {
                case PaymentCategory.INSURANCE_CLINIC:
                    this.m_departmentPersistentData.m_todaysStatistics.m_incomeClinic += amount;
                    break;
                case PaymentCategory.INSURANCE_HOSPITALIZED:
                    this.m_departmentPersistentData.m_todaysStatistics.m_incomeHospitalization += amount;
                    break;
                case PaymentCategory.FOOD:
                    this.m_departmentPersistentData.m_todaysStatistics.m_incomeFood += amount;
                    break;
            }

            Hospital.Instance.Pay(amount, category);
        }

        /// <summary>
        /// Searches by each record's stored m_day rather than by position, and returns null when no
        /// record has that day.
        /// </summary>
        public DailyStatistics GetStatistics(int day)
        {
            foreach (DailyStatistics statistics in this.m_departmentPersistentData.m_statistics)
            {
                if (statistics.m_day == day)
                {
                    return statistics;
                }
            }

            return null;
        }

        /// <summary>
        /// Adding a patient that is already listed does nothing.
        /// </summary>
        public void AddPatient(Entity patient)
        {
            if (!this.m_departmentPersistentData.m_patients.Contains(patient))
            {
                this.m_departmentPersistentData.m_patients.Add(patient);
            }
        }

        /// <summary>
        /// Unlike AddPatient, there is no presence check; List.Remove simply returns false when the
        /// patient is not listed.
        /// </summary>
        public void RemovePatient(Entity patient)
        {
            this.m_departmentPersistentData.m_patients.Remove(patient);
        }

        /// <summary>
        /// Decides in this order. Types needing no specific staff accept whenever any room has
        /// working equipment. NoDiagnoses types need m_roomsValid, then accept if any lab
        /// specialist is on the day shift, and otherwise fall through. NoClinic types refuse. The
        /// rest need valid outpatient rooms and at least one day doctor. These counts come from the
        /// last ValidateRooms and ValidateOutpatients.
        /// </summary>
        public bool AcceptsOutpatients()
        {
            if (GetDepartmentType().NoSpecificStaffRequired)
            {
                return HasWorkingRoom();
            }

            // <LAB_CHECK_RECEPTION>
            if (GetDepartmentType().NoDiagnoses)
            {
                if (!m_departmentPersistentData.m_roomsValid)
                {
                    return false;
                }

                // diagnostics department can accept when there is a lab specialist in day shift
                foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_labSpecialists)
                {
                    // One lab specialist on the day shift is enough. Availability, skill and home
                    // room are not consulted here.
                    if (pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift == Shift.DAY)
                    {
                        return true;
                    }
                }
            }

            if (GetDepartmentType().NoClinic)
            {
                return false;
            }
            
            // m_outpatientDoctors counts only available day-shift doctors whose home room type
            // accepts outpatients. Night doctors are counted in a separate field and do not count
            // here.
            return this.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms && this.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0;
        }

        /// <summary>
        /// Types with NoHospitalization refuse, and NoDiagnoses types accept when rooms are valid
        /// and any lab specialist is listed. Otherwise every day and night minimum of the type must
        /// be met. The anesthesiologist minimum is met by either this department's own count or the
        /// ICU's count, never by their sum. Example: MinAnestezilogistDay 2 with 1 own and 1 ICU
        /// anesthesiologist fails.
        /// </summary>
        public bool AcceptsInpatients()
        {
            var deptType = GetDepartmentType();

            if (this.m_departmentPersistentData.m_departmentType.Entry.NoHospitalization)
            {
                return false;
            }

            // <REFERRAL_DIAGNOSTICS>
            if (this.m_departmentPersistentData.m_departmentType.Entry.NoDiagnoses)
            {
                return (this.m_departmentPersistentData.m_roomsValid && this.m_departmentPersistentData.m_labSpecialists.Count > 0);
            }

            return (this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= deptType.MinHospitalizationDoctorsDay && this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= deptType.MinHospitalizationDoctorNight &&
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= deptType.MinHospitalizationNursesDay && this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= deptType.MinHospitalizationNursesNight &&
            this.m_departmentPersistentData.m_departmentValidity.m_surgeonsDay >= deptType.MinSurgeonsDay && (this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDay >= deptType.MinAnestezilogistDay || this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDayICU >= deptType.MinAnestezilogistDay) &&
            this.m_departmentPersistentData.m_departmentValidity.m_surgeryNursesDay >= deptType.MinSurgeryNurseDay && this.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms &&
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount >= deptType.MinStretchers);
        }

        /// <summary>
        /// This method can only clear m_roomsValid, so ValidateRooms sets it true before calling
        /// here. A requirement with MinCount 0 is ignored. Otherwise one room of the right type is
        /// enough, as long as its validity is not INACCESSIBLE, MISSING_EQUIPMENT or OUTDOORS; a
        /// room marked MISSING_STAFF, for instance, still satisfies it.
        /// </summary>
        private void CheckRoom(GameDBDepartmentRoomRequirement roomType)
        {
            if (roomType.MinCount > 0)
            {
                bool roomExists = false;

                foreach (EntityIDPointer<Room> pointer in this.m_departmentPersistentData.m_rooms)
                {
                    if (roomType.RoomDatabaseEntryRef.Entry == pointer.GetEntity().m_roomPersistentData.m_roomType && pointer.GetEntity().m_roomPersistentData.m_valid != RoomValidity.INACCESSIBLE && pointer.GetEntity().m_roomPersistentData.m_valid != RoomValidity.MISSING_EQUIPMENT && pointer.GetEntity().m_roomPersistentData.m_valid != RoomValidity.OUTDOORS)
                    {
                        roomExists = true;

                        break;
                    }
                }

                if (!roomExists)
                {
                    this.m_departmentPersistentData.m_roomsValid = false;
                }
            }
        }

        /// <summary>
        /// Broken room pointers are removed first, because everything after this dereferences each
        /// room. Validity is then assumed true, and each required or shared clinic requirement may
        /// clear it. The final loop releases room reservations that no longer match what the
        /// reserving character is doing.
        /// </summary>
        public void ValidateRooms()
        {
            CheckBrokenRooms();

            this.m_departmentPersistentData.m_roomsValid = true;

            if (GetDepartmentType().RequiredRoomsClinic != null)
            {
                foreach (GameDBDepartmentRoomRequirement roomReq in GetDepartmentType().RequiredRoomsClinic)
                {
                    CheckRoom(roomReq);
                }
            }

            if (GetDepartmentType().SharedRoomsClinic != null)
            {
                foreach (GameDBDepartmentRoomRequirement roomReq in GetDepartmentType().SharedRoomsClinic)
                {
                    CheckRoom(roomReq);
                }
            }

            foreach (EntityIDPointer<Room> pointer in this.m_departmentPersistentData.m_rooms)
            {
                Room room = pointer.GetEntity();

                // A janitor holding a reservation on a room other than the one in its own state
                // has the reservation dropped. Non-janitor holders pass this check untouched and
                // are tested against the nurse rule next.
                if (room.m_roomPersistentData.m_reservedByCharacter != null && room.m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorJanitor>() != null && room.m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorJanitor>().m_state.m_room != room)
                {
                    // Inconsistent state, unreserve room
                    room.m_roomPersistentData.m_reservedByCharacter.GetEntity().LogWarning("Janitor has abandoned a room!");
                    room.m_roomPersistentData.m_reservedByCharacter = null;
                }

                // Nurse reserving the room is not doing any in-room task, unreserve room
                if (room.m_roomPersistentData.m_reservedByCharacter != null && room.m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorNurse>() != null && room.m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState != NurseState.DeliveringFood && room.m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState != NurseState.DeliveringMedicine && room.m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState != NurseState.PatientCheckUp)
                {
                    room.m_roomPersistentData.m_reservedByCharacter.GetEntity().LogError("Nurse has abandoned a room!");
                    room.m_roomPersistentData.m_reservedByCharacter = null;
                }
            }
        }

        /// <summary>
        /// Walks by index with in-place RemoveAt, and i advances only when the current room
        /// resolves, so consecutive broken entries are all removed. Example: [ok, broken, broken,
        /// ok] ends as [ok, ok].
        /// </summary>
        public void CheckBrokenRooms()
        {
            int i = 0;
            while (i < this.m_departmentPersistentData.m_rooms.Count)
            {
                if (this.m_departmentPersistentData.m_rooms[i].GetEntity() == null)
                {
                    LogError("Removed a broken room");
                    this.m_departmentPersistentData.m_rooms.RemoveAt(i);
                }
                else i++;
            }
        }



        /// <summary>
        /// Zeroes every outpatient and support-staff counter and recounts from scratch, so nothing
        /// accumulates across calls. Room validity starts true and is cleared if a clinic room type
        /// with MinCount above 0 has no room counted by GetRoomCountWithEquipment. Staff count only
        /// if IsAvailable. A DAY shift goes to the day counter, and any other shift to the night
        /// one.
        /// </summary>
        public void ValidateOutpatients()
        {
            this.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctorsNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesClinicDay = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesClinicNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_receptionists = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_receptionistsNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialistsNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_technologistCountDay = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_technologistCountNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_advancedBiochemistsCountDay = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_advancedBiochemistsCountNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_janitorDay = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_janitorNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_janitorVendorDay = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_janitorVendorNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_janitorManagerDay = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_janitorManagerNight = 0;
            this.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms = true;

            if (this.m_departmentPersistentData.m_departmentType.Entry.RequiredRoomsClinic != null)
            {
                foreach (GameDBDepartmentRoomRequirement roomType in this.m_departmentPersistentData.m_departmentType.Entry.RequiredRoomsClinic)
                {
                    // GetRoomCountWithEquipment counts rooms whose validity is OK or
                    // MISSING_STAFF, so a room marked MISSING_STAFF still keeps m_outpatientRooms
                    // true. The first type with no such room ends the scan.
                    if (roomType.MinCount > 0 && GetRoomCountWithEquipment(roomType.RoomDatabaseEntryRef.Entry.DatabaseID.ToString()) == 0)
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms = false;
                        break;
                    }
                }
            }

            if (this.m_departmentPersistentData.m_departmentType.Entry.SharedRoomsClinic != null)
            {
                foreach (GameDBDepartmentRoomRequirement roomType in this.m_departmentPersistentData.m_departmentType.Entry.SharedRoomsClinic)
                {
                    if (roomType.MinCount > 0 && GetRoomCountWithEquipment(roomType.RoomDatabaseEntryRef.Entry.DatabaseID.ToString()) == 0)
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms = false;
                        break;
                    }
                }
            }

            // Looked up once here and reused for every lab specialist below, in both branches.
            var advBioChemSkill = Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY");

            // <LAB_CHECK_RECEPTION>
            if (this.m_departmentPersistentData.m_departmentType.Entry.NoDiagnoses)
            {
                // For NoDiagnoses types, the department's LabQualification picks the counting
                // rule. A radiology qualification counts only specialists holding that skill, as
                // outpatient specialists. Any other qualification counts every available
                // specialist as a technologist, and biochemistry holders are also counted as
                // advanced.
                if (this.m_departmentPersistentData.m_departmentType.Entry.LabQualification.Entry == Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_RADIOLOGY"))
                {
                    var advRadioSkill = Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_RADIOLOGY");
                    foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_labSpecialists)
                    {
                        var emp = pointer.GetEntity().GetComponent<EmployeeComponent>();

                        if (emp.IsAvailable() && emp.HasSkill(advRadioSkill))
                        {
                            if (emp.m_state.m_shift == Shift.DAY)
                            {
                                this.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists++;
                            }
                            else
                            {
                                this.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialistsNight++;
                            }
                        }
                    }
                }
                else
                {
                    foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_labSpecialists)
                    {
                        var emp = pointer.GetEntity().GetComponent<EmployeeComponent>();

                        if (emp.IsAvailable())
                        {
                            if (emp.m_state.m_shift == Shift.DAY)
                            {
                                this.m_departmentPersistentData.m_departmentValidity.m_technologistCountDay++;
                                if (emp.HasSkill(advBioChemSkill))
                                {
                                    this.m_departmentPersistentData.m_departmentValidity.m_advancedBiochemistsCountDay++;
                                }
                            }
                            else
                            {
                                this.m_departmentPersistentData.m_departmentValidity.m_technologistCountNight++;
                                if (emp.HasSkill(advBioChemSkill))
                                {
                                    this.m_departmentPersistentData.m_departmentValidity.m_advancedBiochemistsCountNight++;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                var advDiagSkill = Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ADVANCED_DIAGNOSIS");
                foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_doctors)
                {
                    var emp = pointer.GetEntity().GetComponent<EmployeeComponent>();

                    // A doctor counts only when available and when their home room's type accepts
                    // outpatients. The home room pointer is dereferenced directly.
                    if (emp.IsAvailable() && emp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients)
                    {
                        if (emp.m_state.m_shift == Shift.DAY)
                        {
                            this.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors++;

                            // Advanced diagnosis is a subset of the doctor count, not a separate
                            // group: a doctor with that skill adds to both counters.
                            if (emp.HasSkill(advDiagSkill))
                            {
                                this.m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesClinicDay++;
                            }
                        }
                        else
                        {
                            this.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctorsNight++;

                            if (emp.HasSkill(advDiagSkill))
                            {
                                this.m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesClinicNight++;
                            }
                        }
                    }


                }

                // Departments that do diagnose still tally their lab specialists as technologists,
                // using the same rule as the non-radiology branch above.
                foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_labSpecialists)
                {
                    var emp = pointer.GetEntity().GetComponent<EmployeeComponent>();

                    if (emp.IsAvailable())
                    {
                        if (emp.m_state.m_shift == Shift.DAY)
                        {
                            this.m_departmentPersistentData.m_departmentValidity.m_technologistCountDay++;
                            if (emp.HasSkill(advBioChemSkill))
                            {
                                this.m_departmentPersistentData.m_departmentValidity.m_advancedBiochemistsCountDay++;
                            }
                        }
                        else
                        {
                            this.m_departmentPersistentData.m_departmentValidity.m_technologistCountNight++;
                            if (emp.HasSkill(advBioChemSkill))
                            {
                                this.m_departmentPersistentData.m_departmentValidity.m_advancedBiochemistsCountNight++;
                            }
                        }
                    }
                }
            }


            // A nurse counts as a receptionist only when available, based in a room of type
            // ROOM_TYPE_RECEPTION and holding SKILL_NURSE_SPEC_RECEPTIONIST; all three conditions
            // are required.
            GameDBRoomType receptionRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION");

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_nurses)
            {
                var emp = pointer.GetEntity().GetComponent<EmployeeComponent>();

                if (emp.IsAvailable() && (emp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == receptionRoom && emp.m_state.m_skillSet.HasSkill("SKILL_NURSE_SPEC_RECEPTIONIST")))
                {
                    if (emp.m_state.m_shift == Shift.DAY)
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_receptionists++;
                    }
                    else
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_receptionistsNight++;
                    }
                }
            }

            GameDBRoomType cleaningClosetRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_CLEANING_CLOSET");
            // The flag is true when the tweakable entry exists at all; its value is not read. When
            // the flag is false, the two extra room types stay null, and the flag in each test
            // below keeps them from being compared.
            bool pathologyDLCEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            GameDBRoomType janitorVendorRoom = pathologyDLCEnabled ? Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_GIFT_SHOP") : null;
            GameDBRoomType janitorManagerRoom = pathologyDLCEnabled ? Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_JANITOR_ADMIN") : null;

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_civilianEmployees)
            {
                // For civilian employees the count depends only on availability and the home room
                // type: cleaning closet, DLC_ROOM_TYPE_GIFT_SHOP or DLC_ROOM_TYPE_JANITOR_ADMIN,
                // each split into day and night.
                var emp = pointer.GetEntity().GetComponent<EmployeeComponent>();

                //  <JANITOR>
                if (emp.IsAvailable() && emp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == cleaningClosetRoom)
                {
                    if (emp.m_state.m_shift == Shift.DAY)
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_janitorDay++;
                    }
                    else
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_janitorNight++;
                    }
                }

                if (pathologyDLCEnabled && emp.IsAvailable() && emp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == janitorVendorRoom)
                {
                    if (emp.m_state.m_shift == Shift.DAY)
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_janitorVendorDay++;
                    }
                    else
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_janitorVendorNight++;
                    }
                }


                if (pathologyDLCEnabled && emp.IsAvailable() && emp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == janitorManagerRoom)
                {
                    if (emp.m_state.m_shift == Shift.DAY)
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_janitorManagerDay++;
                    }
                    else
                    {
                        this.m_departmentPersistentData.m_departmentValidity.m_janitorManagerNight++;
                    }
                }
            }
        }

        /// <summary>
        /// Types with no first doctor specialization, or with NoHospitalization, return at once,
        /// leaving every inpatient field as it was. Otherwise room requirements are checked and
        /// staff are tallied into local counters. All results are then written back together at the
        /// end, followed by the derived staff flags.
        /// </summary>
        public void ValidateInpatients()
        {
            if (GetDepartmentType().FirstDoctorSpecialization == null || GetDepartmentType().NoHospitalization)
            {
                return;
            }

            // These database entries are fetched once per call and compared by reference in the
            // scans below.
            GameDBRoomType onCallRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");
            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            GameDBDepartment icuDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
            GameDBRoomType nursesStationRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION");
            // Set true before the requirement checks, because CheckHospitalizationRoom can only
            // clear it.
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms = true;

            if (GetDepartmentType().RequiredRoomsHospitalization != null)
            {
                foreach (GameDBDepartmentRoomRequirement roomType in GetDepartmentType().RequiredRoomsHospitalization)
                {
                    CheckHospitalizationRoom(roomType);
                }
            }

            if (GetDepartmentType().SharedRoomsHospitalization != null)
            {
                foreach (GameDBDepartmentRoomRequirement roomType in GetDepartmentType().SharedRoomsHospitalization)
                {
                    CheckHospitalizationRoom(roomType);
                }
            }

            // Local tallies, written to m_departmentValidity only after the doctor, ICU and nurse
            // scans have all finished.
            int doctors = 0; // <COUNTS>
            int doctorsNight = 0;
            int nurses = 0;
            int nursesNight = 0;
            int surgeons = 0;
            int assistsDay = 0;
            int surgeonsNight = 0;
            int assistsNight = 0;
            int anesthesiologistsDay = 0;
            int anesthesiologistsNight = 0;
            int anesthesiologistsDayICU = 0;
            int anesthesiologistsNightICU = 0;
            int advancedDiagnosisDay = 0;
            int advancedDiagnosisNight = 0;
            int specialistNursesDay = 0;
            int specialistNursesNight = 0;
            int surgeryNursesDay = 0;
            int surgeryNursesNight = 0;

            GameDBEmployeeRole surgeryEmployeeRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
            GameDBEmployeeRole surgeryAnesthesiologyEmployeeRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ANESTHESIOLOGY");
            GameDBEmployeeRole surgeryAssistEmployeeRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ASSIST");
            GameDBSkill advancedDiagnosis = Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ADVANCED_DIAGNOSIS");
            GameDBSkill anestezilogisSkill = Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ANESTHESIOLOGY");
            GameDBSkill clinicalSpecialist = Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST");

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_doctors)
            {
                EmployeeComponent employee = pointer.GetEntity().GetComponent<EmployeeComponent>();

                // A doctor counts for hospitalization only if not fired, available and based in an
                // on-call room. They also need the department's first specialization, unless
                // MinDoctorLevel is 1, in which case any such doctor counts.
                if (!employee.IsFired() && employee.IsAvailable() && employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == onCallRoom)
                {
                    if (employee.HasSkill(GetDepartmentType().FirstDoctorSpecialization) || GetDepartmentType().MinDoctorLevel == 1)
                    {
                        if (employee.m_state.m_shift == Shift.DAY)
                        {
                            doctors++;

                            // Surgeon counting is independent of the anesthesiologist/assist chain
                            // that follows, so one doctor can count as a surgeon and also as an
                            // anesthesiologist or an assistant.
                            if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(GetDepartmentType().SurgerySpecialization.Entry) && employee.HasRole(surgeryEmployeeRole))
                            {
                                surgeons++;
                            }

                            // This if/else chain gives each doctor at most one of three slots,
                            // checked in order. First, anesthesiologist by skill and role in a
                            // surgical department. Second, anesthesiologist by skill alone in
                            // emergency, ICU or surgeon-free departments. Third, surgical
                            // assistant. A doctor holding both the anesthesiology role and the
                            // assist role counts only as an anesthesiologist.
                            if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(anestezilogisSkill) && employee.HasRole(surgeryAnesthesiologyEmployeeRole))
                            {
                                anesthesiologistsDay++;
                            }
                            else if ((GetDepartmentType() == emergencyDepartment || GetDepartmentType() == icuDepartment || GetDepartmentType().HospitalizationWithoutSurgeons) &&
                                employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == onCallRoom && employee.HasSkill(anestezilogisSkill))
                            {
                                anesthesiologistsDay++;
                            }
                            else if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization) && employee.HasRole(surgeryAssistEmployeeRole))
                            {
                                assistsDay++;
                            }

                            // The advanced diagnosis count is independent of the surgical slots
                            // above.
                            if (employee.HasSkill(advancedDiagnosis))
                            {
                                advancedDiagnosisDay++;
                            }
                        }
                        else
                        {
                            // The night branch mirrors the day branch for every shift other than
                            // DAY.
                            doctorsNight++;

                            if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(GetDepartmentType().SurgerySpecialization.Entry) && employee.HasRole(surgeryEmployeeRole))
                            {
                                surgeonsNight++;
                            }

                            if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ANESTHESIOLOGY")) && employee.HasRole(surgeryAnesthesiologyEmployeeRole))
                            {
                                anesthesiologistsNight++;
                            }
                            else if ((GetDepartmentType() == emergencyDepartment || GetDepartmentType() == icuDepartment || GetDepartmentType().HospitalizationWithoutSurgeons) &&
                                employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == onCallRoom && employee.HasSkill(anestezilogisSkill))
                            {
                                anesthesiologistsNight++;
                            }
                            else if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization) && employee.HasRole(surgeryAssistEmployeeRole))
                            {
                                assistsNight++;
                            }

                            if (employee.HasSkill(advancedDiagnosis))
                            {
                                advancedDiagnosisNight++;
                            }
                        }
                    }
                }
            }

            // ICU anesthesiologists are counted separately so surgery staffing can borrow them.
            // Only departments with a surgery specialization count any, and fired status,
            // availability and home room are not checked for these doctors. If GetDepartmentOfType
            // finds no ICU department, both ICU counts stay 0.
            GameDBDepartment anesDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
            Department icu = MapScriptInterface.Instance.GetDepartmentOfType(anesDepartment);

            if (icu != null)
            {
                foreach (EntityIDPointer<Entity> pointer in icu.m_departmentPersistentData.m_doctors)
                {
                    EmployeeComponent employee = pointer.GetEntity().GetComponent<EmployeeComponent>();

                    if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ANESTHESIOLOGY")) && employee.HasRole(surgeryAnesthesiologyEmployeeRole))
                    {
                        if (employee.m_state.m_shift == Shift.DAY)
                        {
                            anesthesiologistsDayICU++;
                        }
                        else
                        {
                            anesthesiologistsNightICU++;
                        }
                    }
                }
            }

            GameDBEmployeeRole surgeryNurseEmployeeRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_NURSE");

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_nurses)
            {
                EmployeeComponent employee = pointer.GetEntity().GetComponent<EmployeeComponent>();

                // Nurses count only when not fired, available and based in a nurses station.
                // Surgery nurses also need the medical surgery skill and the surgery nurse role in
                // a surgical department, while clinical specialists are counted by skill alone.
                // Both are subsets of the plain nurse count.
                if (!employee.IsFired() && employee.IsAvailable() && employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == nursesStationRoom)
                {
                    if (employee.m_state.m_shift == Shift.DAY)
                    {
                        nurses++;

                        if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY")) && employee.HasRole(surgeryNurseEmployeeRole))
                        {
                            surgeryNursesDay++;
                        }
                        if (employee.HasSkill(clinicalSpecialist))
                        {
                            specialistNursesDay++;
                        }

                    }
                    else
                    {
                        nursesNight++;

                        if (GetDepartmentType().SurgerySpecialization != null && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY")) && employee.HasRole(surgeryNurseEmployeeRole))
                        {
                            surgeryNursesNight++;
                        }

                        if (employee.HasSkill(clinicalSpecialist))
                        {
                            specialistNursesNight++;
                        }
                    }
                }
            }

            this.m_departmentPersistentData.m_departmentValidity.m_surgeonsDay = surgeons;
            this.m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountDay = assistsDay;

            this.m_departmentPersistentData.m_departmentValidity.m_surgeonsNight = surgeonsNight;
            this.m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountNight = assistsNight;

            this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDay = anesthesiologistsDay; // <ANES_CHK>
            this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNight = anesthesiologistsNight;
            this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDayICU = anesthesiologistsDayICU;
            this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNightICU = anesthesiologistsNightICU;

            this.m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesDay = advancedDiagnosisDay;
            this.m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesNight = advancedDiagnosisNight;
            this.m_departmentPersistentData.m_departmentValidity.m_specialistNursesDay = specialistNursesDay;
            this.m_departmentPersistentData.m_departmentValidity.m_specialistNursesNight = specialistNursesNight;
            this.m_departmentPersistentData.m_departmentValidity.m_surgeryNursesDay = surgeryNursesDay;
            this.m_departmentPersistentData.m_departmentValidity.m_surgeryNursesNight = surgeryNursesNight;

            // Counted by the tag stretcher_patient through MapScriptInterface, which is passed
            // this department.
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount = MapScriptInterface.Instance.CountObjectsWithTag(this, "stretcher_patient");

            this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay = doctors;
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay = nurses;
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight = doctorsNight;
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight = nursesNight;


            // Day surgery staffing needs at least one surgeon, at least one assistant, and at
            // least one anesthesiologist counting own and ICU together. Surgery and ward nurses
            // must also meet the type's day minimums. Example: 1 surgeon, 1 assistant, 0 own plus
            // 1 ICU anesthesiologist, and 2 surgery nurses against a minimum of 2 pass those
            // parts.
            this.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff = (this.m_departmentPersistentData.m_departmentValidity.m_surgeonsDay >= 1 && this.m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountDay >= 1 && this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDay + this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDayICU >= 1 && this.m_departmentPersistentData.m_departmentValidity.m_surgeryNursesDay >= this.m_departmentPersistentData.m_departmentType.Entry.MinSurgeryNurseDay && this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesDay);
            // The night check uses fixed thresholds rather than the type's minimums: at least two
            // surgery nurses and three inpatient nurses, besides one surgeon, one assistant and
            // one anesthesiologist (own plus ICU). Example: with everything else met, 2 surgery
            // nurses and 2 night nurses fails. UpdateCodes reads this flag.
            this.m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight = (this.m_departmentPersistentData.m_departmentValidity.m_surgeonsNight >= 1 && this.m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountNight >= 1 && this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNight + this.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNightICU >= 1 && this.m_departmentPersistentData.m_departmentValidity.m_surgeryNursesNight >= 2 && this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= 3);
            // m_inpatientStaff combines the day test and the night test, which the next two lines
            // also store separately. HasWorkingHospitalization reads the combined flag, and
            // HasHospitalizationStaff reads the day one.
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientStaff = (this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorsDay && this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorNight && this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesDay && this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesNight);
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientStaffDay = (this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorsDay && this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesDay);
            this.m_departmentPersistentData.m_departmentValidity.m_inpatientStaffNight = (this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorNight && this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= this.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesNight);
        }

        /// <summary>
        /// Counts available, non-fired lab specialists by home room tag and matching skill:
        /// cardio_unit with cardiology, sonography_unit with USG, and neurology_unit with neurology
        /// (neurology only in surgical departments). The tests are independent, so a specialist
        /// meeting several counts in several, and one meeting none counts nowhere. The six totals
        /// overwrite the validity fields.
        /// </summary>
        private void ValidateLabSpecialists()
        {
            int countCardioTech = 0, countUSGTech = 0, countNeuroTech = 0;
            int countCardioTechNight = 0, countUSGTechNight = 0, countNeuroTechNight = 0;

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_labSpecialists)
            {
                EmployeeComponent employee = pointer.GetEntity().GetComponent<EmployeeComponent>();

                if (!employee.IsFired() && employee.IsAvailable())
                {
                    if (employee.m_state.m_shift == Shift.DAY)
                    {
                        if (employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("cardio_unit") && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY")))
                        {
                            countCardioTech++;
                        }

                        if (employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("sonography_unit") && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG")))
                        {
                            countUSGTech++;
                        }

                        if (GetDepartmentType().SurgerySpecialization != null && employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("neurology_unit") && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY")))
                        {
                            countNeuroTech++;
                        }
                    }
                    else
                    {
                        if (employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("cardio_unit") && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY")))
                        {
                            countCardioTechNight++;
                        }

                        if (employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("sonography_unit") && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG")))
                        {
                            countUSGTechNight++;
                        }

                        if (GetDepartmentType().SurgerySpecialization != null && employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("neurology_unit") && employee.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY")))
                        {
                            countNeuroTechNight++;
                        }
                    }
                }
            }

            this.m_departmentPersistentData.m_departmentValidity.m_cardioTechnologistCountDay = countCardioTech;
            this.m_departmentPersistentData.m_departmentValidity.m_cardioTechnologistCountNight = countCardioTechNight;

            this.m_departmentPersistentData.m_departmentValidity.m_usgTechnologistCountDay = countUSGTech;
            this.m_departmentPersistentData.m_departmentValidity.m_usgTechnologistCountNight = countUSGTechNight;

            this.m_departmentPersistentData.m_departmentValidity.m_neuroTechnologistCountDay = countNeuroTech;
            this.m_departmentPersistentData.m_departmentValidity.m_neuroTechnologistCountNight = countNeuroTechNight;
        }

        /// <summary>
        /// Uses the same matching rule as CheckRoom, but a missing room clears m_inpatientRooms
        /// instead of m_roomsValid, so clinic and hospitalization requirements are tracked
        /// separately.
        /// </summary>
        private void CheckHospitalizationRoom(GameDBDepartmentRoomRequirement roomType)
        {
            if (roomType.MinCount > 0)
            {
                bool roomExists = false;

                foreach (EntityIDPointer<Room> pointer in this.m_departmentPersistentData.m_rooms)
                {
                    if (roomType.RoomDatabaseEntryRef.Entry == pointer.GetEntity().m_roomPersistentData.m_roomType && pointer.GetEntity().m_roomPersistentData.m_valid != RoomValidity.INACCESSIBLE && pointer.GetEntity().m_roomPersistentData.m_valid != RoomValidity.MISSING_EQUIPMENT && pointer.GetEntity().m_roomPersistentData.m_valid != RoomValidity.OUTDOORS)
                    {
                        roomExists = true;

                        break;
                    }
                }

                if (!roomExists)
                {
                    this.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms = false;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one listed patient is not treated, not in the Spawned,
        /// SpawnedFromDisabledInsurance, Leaving or Left states, and not hospitalized. Broken
        /// pointers are skipped, and an empty list returns false.
        /// </summary>
        public bool HasAnyWaitingPatients()
        {
            // Count waiting patients

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity() != null)
                {
                    BehaviorPatient behaviorPatient = pointer.GetEntity().GetComponent<BehaviorPatient>();

                    if (behaviorPatient.HasBeenTreated() || behaviorPatient.m_state.m_patientState == PatientState.SpawnedFromDisabledInsurance || behaviorPatient.m_state.m_patientState == PatientState.Spawned || behaviorPatient.m_state.m_patientState == PatientState.Leaving || behaviorPatient.m_state.m_patientState == PatientState.Left)
                    {
                        continue;
                    }

                    HospitalizationComponent hospitalizationComponent = pointer.GetEntity().GetComponent<HospitalizationComponent>();

                    if (hospitalizationComponent.IsHospitalized())
                    {
                        continue;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recomputes every cached flag and the idle inpatient doctor count. It reads
        /// m_departmentValidity.m_surgeryStaffNight, so the numbers are as fresh as the last
        /// ValidateInpatients. Three scans follow: this department's hospitalized patients, the
        /// ICU's patients diagnosed for this department's type, and this department's patients with
        /// a surgery queued first.
        /// </summary>
        public void UpdateCodes()
        {
            this.m_criticalPatientsCACHED = false;
            this.m_hopitalizedWithScheduledProceduresCACHED = false;
            this.m_criticalSurgeryCACHED = false;
            this.m_criticalTraumaPatientsCACHED = false;
            this.m_criticalObservationPatientsCACHED = false;

            GameDBTreatment traumaTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
            GameDBTreatment observationTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");

            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");

            GameDBEmployeeRole surgeonRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
            GameDBEmployeeRole extraMedTreatmentRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");

            // Outside the emergency department both capabilities stay 0, so there any critical
            // trauma or observation patient raises its flag.
            int traumaTreatmentCapability = 0;
            int observationTreatmentCapability = 0;

            // Count doctors capable of performing trauma and observation treatments
            if (GetDepartmentType() == emergencyDepartment)
            {
                foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_doctors)
                {
                    Entity doctorObject = pointer.GetEntity();

                    // A doctor counts as capable when Idle or FulfilingNeeds and holding the
                    // surgery role (for trauma) or the EMPL_ROLE_EXM_TRT role (for observation). A
                    // doctor with both roles counts toward both.
                    if (doctorObject != null && (doctorObject.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.Idle || doctorObject.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.FulfilingNeeds) && doctorObject.GetComponent<EmployeeComponent>().HasRole(surgeonRole))
                    {
                        traumaTreatmentCapability++;
                    }

                    if (doctorObject != null && (doctorObject.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.Idle || doctorObject.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.FulfilingNeeds) && doctorObject.GetComponent<EmployeeComponent>().HasRole(extraMedTreatmentRole))
                    {
                        observationTreatmentCapability++;
                    }
                }
            }

            // For the DLC_DPT_PATHOLOGY type, when the pathology tweakable exists, the flags are
            // cleared and the method returns before the idle doctor count is refreshed.
            // GetIdleInpatientDoctors then keeps its previous value.
            bool pathologyDLCEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            if (pathologyDLCEnabled && this.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"))
            {
                this.m_hopitalizedWithScheduledProceduresCACHED = false;
                this.m_criticalPatientsCACHED = false;
                this.m_surgeryScheduledCACHED = false;
                this.m_criticalSurgeryCACHED = false;
                return;
            }

            int idleInpatientDoctors = 0;
            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_doctors)
            {
                // An idle inpatient doctor is one whose BehaviorDoctor state is Idle and whose
                // EmployeeComponent reports neither IsIdleEmployee nor IsClinicEmployee. Null
                // pointers are skipped.
                if (pointer.GetEntity() != null && !pointer.GetEntity().GetComponent<EmployeeComponent>().IsIdleEmployee() && !pointer.GetEntity().GetComponent<EmployeeComponent>().IsClinicEmployee() &&
                     pointer.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.Idle)
                {
                    idleInpatientDoctors++;
                }
            }
            this.m_idleInpatientDoctorsCACHED = idleInpatientDoctors;

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity() != null)
                {
                    ProcedureComponent procedureComponent = pointer.GetEntity().GetComponent<ProcedureComponent>();
                    BehaviorPatient behaviorPatient = pointer.GetEntity().GetComponent<BehaviorPatient>();
                    HospitalizationComponent hospComp = pointer.GetEntity().GetComponent<HospitalizationComponent>();

                    // Only hospitalized patients are considered in this scan.
                    if (!hospComp.IsHospitalized())
                    {
                        continue;
                    }

                    // Planned examinations or treatments set the scheduled-procedures flag, unless
                    // the patient is already being examined or treated, or is being transported to
                    // either.
                    if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0 || procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0)
                    {
                        if (hospComp.m_state.m_hospitalizationState != HospitalizationState.BeingExamined && hospComp.m_state.m_hospitalizationState != HospitalizationState.BeingTreated 
                            && hospComp.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToExamination && hospComp.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToTreatment)
                        {
                            this.m_hopitalizedWithScheduledProceduresCACHED = true;
                        }
                    }

                    // Because && binds tighter than ||, this reads: waiting for stabilization, or
                    // collapsing in bed, or (on trauma treatment and with a critical hidden
                    // symptom). A match marks the department critical, and sets the trauma or
                    // observation flag when no capable doctor exists.
                    if (hospComp.m_state.m_hospitalizationState == HospitalizationState.WaitingForStabilization || hospComp.m_state.m_hospitalizationState == HospitalizationState.CollapsingInBed || hospComp.m_state.m_hospitalizationTreatment.Entry == traumaTreatment && behaviorPatient.m_state.m_medicalCondition.HasCriticalHiddenSymptom())
                    {
                        this.m_criticalPatientsCACHED = true;

                        if (hospComp.m_state.m_hospitalizationTreatment.Entry == traumaTreatment && traumaTreatmentCapability == 0)
                        {
                            this.m_criticalTraumaPatientsCACHED = true;
                        }

                        if (hospComp.m_state.m_hospitalizationTreatment.Entry == observationTreatment && observationTreatmentCapability == 0)
                        {
                            this.m_criticalObservationPatientsCACHED = true;
                        }

                        // This break ends the whole patient scan, not just this patient. Later
                        // patients are not inspected, so their scheduled procedures cannot set
                        // that flag in this call.
                        break;
                    }

                    // A remaining patient becomes critical only if untreated, with a worst known
                    // hazard of at least High, and not waiting for a bed. The next checks also
                    // drop those waiting for or in transport away, those who left, and those
                    // outside their room while going to or receiving treatment.
                    if (behaviorPatient.HasBeenTreated() || behaviorPatient.m_state.m_medicalCondition.GetWorstKnownHazard(pointer.GetEntity().GetComponent<ProcedureComponent>().m_state.m_procedureQueue) < SymptomHazard.High || hospComp.m_state.m_hospitalizationState == HospitalizationState.WaitingForBed)
                    {
                        continue;
                    }

                    if (hospComp.m_state.m_hospitalizationState == HospitalizationState.WaitingForTransport || hospComp.m_state.m_hospitalizationState == HospitalizationState.TransportedAway || behaviorPatient.m_state.m_patientState == PatientState.Left)
                    {
                        continue;
                    }

                    if (behaviorPatient.GetComponent<HospitalizationComponent>().IsHospitalized() && behaviorPatient.GetComponent<HospitalizationComponent>().m_state.m_oustideRoom)
                    {
                        if (hospComp.m_state.m_hospitalizationState == HospitalizationState.BeingTransportedToTreatment || hospComp.m_state.m_hospitalizationState == HospitalizationState.BeingTreated)
                        {
                            continue;
                        }
                    }

                    this.m_criticalPatientsCACHED = true;

                    if (hospComp.m_state.m_hospitalizationTreatment.Entry == traumaTreatment || hospComp.m_state.m_hospitalizationTreatment.Entry == observationTreatment)
                    {
                        // A trauma or observation patient whose only pending work is lab
                        // procedures does not raise the per-treatment flags, although the
                        // department was already marked critical above.
                        if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count == 0 && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0 && procedureComponent.m_state.m_procedureQueue.m_labProcedures.Count > 0)
                        {
                            continue;
                        }

                        // The same applies when only examinations are planned and every one has a
                        // DetachedDepartmentRef. A single examination without one is enough to
                        // fall through to the flag checks.
                        if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0 && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0)
                        {
                            bool diagnosticProcedure = true;
                            foreach (PlannedExaminationState peState in procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates)
                            {
                                if (peState.m_examination.Entry.Procedure.DetachedDepartmentRef == null)
                                {
                                    diagnosticProcedure = false;
                                    break;
                                }
                            }
                            if (diagnosticProcedure)
                            {
                                continue;
                            }
                        }

                        // Because of the else if, a patient on trauma treatment can only ever set
                        // the trauma flag.
                        if (hospComp.m_state.m_hospitalizationTreatment.Entry == traumaTreatment && traumaTreatmentCapability == 0)
                        {
                            this.m_criticalTraumaPatientsCACHED = true;
                        }

                        else if (hospComp.m_state.m_hospitalizationTreatment.Entry == observationTreatment && observationTreatmentCapability == 0)
                        {
                            this.m_criticalObservationPatientsCACHED = true;
                        }
                    }
                }
            }

            // The ICU scan runs for every department, looking at ICU patients whose diagnosed
            // condition belongs to this department's type. m_surgeryScheduledCACHED is reset here
            // rather than at the top of the method.
            Department icu = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));

            this.m_surgeryScheduledCACHED = false;

            if (icu != null)
            {
                foreach (EntityIDPointer<Entity> pointer in icu.m_departmentPersistentData.m_patients)
                {
                    if (pointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left || pointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway)
                    {
                        continue;
                    }

                    MedicalCondition medicalCondition = pointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
                    GameDBTreatment treatment = medicalCondition.GetTreatment();

                    // At night, if this department lacks night surgery staff, every ICU patient is
                    // skipped, so neither flag can come from this scan.
                    if (DayTime.Instance.GetShift() == Shift.NIGHT && !m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight)
                        continue;

                    // An ICU patient whose worst hazard is exactly High is counted here when three
                    // things hold: the condition's treatment is surgery, that surgery is neither
                    // finished nor active, and the diagnosis belongs to this department. Such a
                    // patient marks this department both critical and as having surgery waiting.
                    if (pointer.GetEntity().GetComponent<BehaviorPatient>().GetWorstKnownHazard() == SymptomHazard.High && treatment != null && treatment.TreatmentType == TreatmentType.SURGERY && !pointer.GetEntity().GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasFinishedTreatment(treatment) && !pointer.GetEntity().GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasActiveTreatment(treatment) && medicalCondition.m_diagnosedMedicalCondition != null && medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry == this.m_departmentPersistentData.m_departmentType.Entry)
                    {
                        this.m_criticalPatientsCACHED = true;
                        this.m_surgeryScheduledCACHED = true;
                    }

                    if (pointer.GetEntity().GetComponent<BehaviorPatient>().HasCriticalSurgeryPlanned() && medicalCondition.m_diagnosedMedicalCondition != null && medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry == this.m_departmentPersistentData.m_departmentType.Entry)
                    {
                        this.m_criticalSurgeryCACHED = true;
                    }
                }
            }

            // The tweakable gives the threshold in in-game hours. It is converted once to
            // real-time seconds and compared with each first planned treatment's m_waitTime.
            // Example: with a converted threshold of 120, a wait of 121 sets the flag and a wait
            // of 120 does not, because the test is strict.
            float waitTimeSurgeryThreshold = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_LONG_WAIT_SURGERY_HOURS").Value);

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity() != null)
                {
                    ProcedureComponent procedureComponent = pointer.GetEntity().GetComponent<ProcedureComponent>();

                    // Only the first planned treatment is examined. A surgery queued behind
                    // another treatment is not seen by this check.
                    if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0)
                    {
                        continue;
                    }

                    if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType != TreatmentType.SURGERY)
                    {
                        continue;
                    }

                    // A skipped first surgery sets the flag however long it has waited.
                    if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_waitTime > waitTimeSurgeryThreshold || procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_skipped)
                    {
                        this.m_surgeryScheduledCACHED = true;
                    }

                    if (pointer.GetEntity().GetComponent<BehaviorPatient>().HasCriticalSurgeryPlanned())
                    {
                        this.m_criticalSurgeryCACHED = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value cached by the last UpdateCodes; the other boolean getters below work
        /// the same way.
        /// </summary>
        public bool HasWaitingSurgery()
        {
            return this.m_surgeryScheduledCACHED;
        }

        public bool HasAnyCriticalPatients()
        {
            return this.m_criticalPatientsCACHED;
        }

        public bool HasAnyCriticalTraumaPatients()
        {
            return this.m_criticalTraumaPatientsCACHED;
        }

        public bool HasAnyCriticalObservationPatients()
        {
            return this.m_criticalObservationPatientsCACHED;
        }

        public bool HasAnyCriticalSurgeryScheduled()
        {
            return this.m_criticalSurgeryCACHED;
        }

        public bool HasAnyHospitalizedPatientsWithScheduledProcedures()
        {
            return this.m_hopitalizedWithScheduledProceduresCACHED;
        }

        /// <summary>
        /// Stays 0 until UpdateCodes first runs, and the pathology early return leaves it
        /// unchanged.
        /// </summary>
        public int GetIdleInpatientDoctors()
        {
            return this.m_idleInpatientDoctorsCACHED;
        }


        /// <summary>
        /// Counts patients in any of five states: going to a chair, sitting, being called,
        /// wandering or standing idle. Unlike UpdateWaitingPatientsCount, it tests patient state
        /// rather than IsInWaitingRoom, and it stores nothing.
        /// </summary>
        public int GetWaitingPatientCount()
        {
            int count = 0;

            foreach (EntityIDPointer<Entity> pointer in this.m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity() != null)
                {
                    BehaviorPatient behaviorPatient = pointer.GetEntity().GetComponent<BehaviorPatient>();

                    if (behaviorPatient.m_state.m_patientState == PatientState.WaitingGoingToChair || behaviorPatient.m_state.m_patientState == PatientState.WaitingSitting || behaviorPatient.m_state.m_patientState == PatientState.WaitingBeingCalled || behaviorPatient.m_state.m_patientState == PatientState.Wandering || behaviorPatient.m_state.m_patientState == PatientState.WaitingStandingIdle)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// A patient counts once if either overridden by hospitalization or holding a requested
        /// hospitalization treatment.
        /// </summary>
        public int GetHospitalizedPatientCount()
        {
            int count = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity() != null)
                {
                    BehaviorPatient behaviorPatient = pointer.GetEntity().GetComponent<BehaviorPatient>();
                    if (behaviorPatient.m_state.m_patientState == PatientState.OverriddenByHospitalization || behaviorPatient.m_state.m_requestedHospitalizationTreatment != null)
                    {
                        count++;
                    }
                }
            }

            return count;
        }
        /// <summary>
        /// Counts listed patients whose hospitalization state is Dead; they remain counted for as
        /// long as they stay in the patient list.
        /// </summary>
        public int GetActiveDeadPatientCount()
        {
            int deaths = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity() != null)
                {
                    BehaviorPatient behaviorPatient = pointer.GetEntity().GetComponent<BehaviorPatient>();
                    if (behaviorPatient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
                    {
                        deaths++;
                    }
                }
            }

            return deaths;
        }

        /// <summary>
        /// Starts from the first listed patient with a baseline of SymptomHazard.None, and switches
        /// only on a strictly higher worst known hazard. Ties therefore keep the earlier patient,
        /// and a list where nobody exceeds None returns the first entry. An empty list returns
        /// null.
        /// </summary>
        public Entity GetMostCriticalPatient()
        {
            if (m_departmentPersistentData.m_patients.Count == 0)
            {
                return null;
            }

            // Get most critical patient

            SymptomHazard worstHazard = SymptomHazard.None;
            Entity result = m_departmentPersistentData.m_patients[0].GetEntity();

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity() != null)
                {
                    BehaviorPatient behaviorPatient = pointer.GetEntity().GetComponent<BehaviorPatient>();

                    SymptomHazard hazard = behaviorPatient.GetWorstKnownHazard();

                    if (hazard > worstHazard)
                    {
                        worstHazard = hazard;
                        result = behaviorPatient.m_entity;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sums need values 0, 1 and 2 plus total satisfaction over all four staff lists, then
        /// divides each by the head count. The three needs are reported under the hunger, bladder
        /// and rest keys. Example: two staff with hunger 40 and 60 give 50. With no staff, each
        /// division is 0f/0f, which yields NaN.
        /// </summary>
        public Dictionary<GameDBNeed, float> GetAverageEmployeeNeeds()
        {
            float staffHunger = 0;
            float staffBladder = 0;
            float staffBoredom = 0;
            float staffSatisfaction = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_doctors)
            {
                Mood mood = pointer.GetEntity().GetComponent<MoodComponent>().m_state;

                staffHunger += mood.m_needs[0].m_currentValue;
                staffBladder += mood.m_needs[1].m_currentValue;
                staffBoredom += mood.m_needs[2].m_currentValue;
                staffSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_nurses)
            {
                Mood mood = pointer.GetEntity().GetComponent<MoodComponent>().m_state;

                staffHunger += mood.m_needs[0].m_currentValue;
                staffBladder += mood.m_needs[1].m_currentValue;
                staffBoredom += mood.m_needs[2].m_currentValue;
                staffSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_labSpecialists)
            {
                Mood mood = pointer.GetEntity().GetComponent<MoodComponent>().m_state;

                staffHunger += mood.m_needs[0].m_currentValue;
                staffBladder += mood.m_needs[1].m_currentValue;
                staffBoredom += mood.m_needs[2].m_currentValue;
                staffSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_civilianEmployees)
            {
                Mood mood = pointer.GetEntity().GetComponent<MoodComponent>().m_state;

                staffHunger += mood.m_needs[0].m_currentValue;
                staffBladder += mood.m_needs[1].m_currentValue;
                staffBoredom += mood.m_needs[2].m_currentValue;
                staffSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            int totalEmployees = m_departmentPersistentData.m_doctors.Count + m_departmentPersistentData.m_nurses.Count + m_departmentPersistentData.m_labSpecialists.Count + m_departmentPersistentData.m_civilianEmployees.Count;

            return new Dictionary<GameDBNeed, float>() {
                { Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_STAFF"), staffHunger / totalEmployees},
                { Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER"), staffBladder / totalEmployees},
                { Database.Instance.GetEntry<GameDBNeed>("NEED_REST"), staffBoredom / totalEmployees},
                { Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION"), staffSatisfaction / totalEmployees} };
        }

        /// <summary>
        /// Averages the same way for patients, adding need index 3 under the discomfort key. The
        /// divisor is the full patient count.
        /// </summary>
        public Dictionary<GameDBNeed, float> GetAveragePatientNeeds()
        {
            float patientHunger = 0;
            float patientBladder = 0;
            float patientBoredom = 0;
            float patientDiscomfort = 0;
            float patientSatisfaction = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                Mood mood = pointer.GetEntity().GetComponent<MoodComponent>().m_state;

                patientHunger += mood.m_needs[0].m_currentValue;
                patientBladder += mood.m_needs[1].m_currentValue;
                patientBoredom += mood.m_needs[2].m_currentValue;
                patientDiscomfort += mood.m_needs[3].m_currentValue;
                patientSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            int totalPatients = m_departmentPersistentData.m_patients.Count;

            return new Dictionary<GameDBNeed, float>() {
                { Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_PATIENT"), patientHunger / totalPatients},
                { Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER"), patientBladder / totalPatients},
                { Database.Instance.GetEntry<GameDBNeed>("NEED_BOREDOM"), patientBoredom / totalPatients },
                { Database.Instance.GetEntry<GameDBNeed>("NEED_DISCOMFORT"), patientDiscomfort / totalPatients },
                { Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION"), patientSatisfaction / totalPatients} };
        }

        /// <summary>
        /// Returns satisfaction as a fraction by dividing by 100 per employee. Example: two
        /// employees at 80 and 60 give 140 / 200 = 0.7.
        /// </summary>
        public float GetAverageSatisfactionStaff()
        {
            float staffSatisfaction = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_doctors)
            {
                staffSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_nurses)
            {
                staffSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_labSpecialists)
            {
                staffSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_civilianEmployees)
            {
                staffSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }

            int totalEmployees = m_departmentPersistentData.m_doctors.Count + m_departmentPersistentData.m_nurses.Count + m_departmentPersistentData.m_labSpecialists.Count + m_departmentPersistentData.m_civilianEmployees.Count;
            return staffSatisfaction / (100f * totalEmployees);
        }

        /// <summary>
        /// Hidden patients are left out of both the sum and the count, and for the pathology
        /// department type, when its tweakable exists, nobody is counted. Example: satisfactions 90
        /// and 50 plus one hidden patient give 140 / 200 = 0.7. With no counted patients the result
        /// is 0f/0f, NaN.
        /// </summary>
        public float GetAverageSatisfactionPatients()
        {
            float patientSatisfaction = 0;
            int countedPatients = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                bool pathologyDLCEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                bool noMood = pathologyDLCEnabled && (m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"));

                if (!noMood && !pointer.GetEntity().GetComponent<BehaviorPatient>().IsHidden())
                {
                    patientSatisfaction += pointer.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
                    countedPatients++;
                }
            }

            return patientSatisfaction / (100f * countedPatients);
        }

        /// <summary>
        /// Counts hospitalized patients whose NEED_HUNGER_PATIENT value is above 80; exactly 80
        /// does not count. The integer count is returned as a float.
        /// </summary>
        public float GetNumberOfHungryHospitalizedPatients()
        {
            int hungryHospitalizedPatients = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized() && pointer.GetEntity().GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_PATIENT").m_currentValue > 80f)
                {
                    hungryHospitalizedPatients++;
                }
            }

            return hungryHospitalizedPatients;
        }


        /// <summary>
        /// Static scratch storage shared by every Department. GetModifiers clears and refills it on
        /// each call, so the arrays it returns are the same objects every time and are overwritten
        /// by the next call on any department. Read the result before querying again.
        /// </summary>
        static Dictionary<string, int> sm_modifiersQueryPositive = new Dictionary<string, int>();
        static Dictionary<string, int> sm_modifiersQueryNegative = new Dictionary<string, int>();

        static List<KeyValuePair<string, int>> sm_modifiersListQueryPositive = new List<KeyValuePair<string, int>>();
        static List<KeyValuePair<string, int>> sm_modifiersListQueryNegative = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// The result array holds the positive list at index 0 and the negative list at index 1.
        /// </summary>
        static List<KeyValuePair<string, int>>[] sm_modifiersListQueryResult = { sm_modifiersListQueryPositive, sm_modifiersListQueryNegative };

        /// <summary>
        /// For staff, modifiers are gathered from doctors, nurses and lab specialists; for
        /// patients, from visible patients unless the department is the pathology type. The count
        /// for each modifier ID is copied into the lists, which are sorted by count with the
        /// highest first. Example: positive modifiers A seen 3 times and B seen 5 times come back
        /// as B, then A.
        /// </summary>
        public List<KeyValuePair<string, int>>[] GetModifiers(bool staff)
        {
            sm_modifiersQueryPositive.Clear();
            sm_modifiersQueryNegative.Clear();

            sm_modifiersListQueryPositive.Clear();
            sm_modifiersListQueryNegative.Clear();

            if (staff)
            {
                UpdateModifiersStaff();
            }
            else
            {
                bool pathologyDLCEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                bool noMood = pathologyDLCEnabled && (m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"));

                if (!noMood)
                {
                    foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
                    {
                        if (!pointer.GetEntity().GetComponent<BehaviorPatient>().IsHidden())
                        {
                            MoodComponent mood = pointer.GetEntity().GetComponent<MoodComponent>();
                            AddModifiers(mood);
                        }
                    }
                }
            }

            sm_modifiersListQueryPositive.AddRange(sm_modifiersQueryPositive);
            sm_modifiersListQueryNegative.AddRange(sm_modifiersQueryNegative);

            sm_modifiersListQueryPositive.Sort((pair1, pair2) => -pair1.Value.CompareTo(pair2.Value));
            sm_modifiersListQueryNegative.Sort((pair1, pair2) => -pair1.Value.CompareTo(pair2.Value));

            return sm_modifiersListQueryResult;
        }


        /// <summary>
        /// Civilian employees are not part of the staff modifier query.
        /// </summary>
        private void UpdateModifiersStaff()
        {
            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_doctors)
            {
                MoodComponent mood = pointer.GetEntity().GetComponent<MoodComponent>();
                AddModifiers(mood);
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_nurses)
            {
                MoodComponent mood = pointer.GetEntity().GetComponent<MoodComponent>();
                AddModifiers(mood);
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_labSpecialists)
            {
                MoodComponent mood = pointer.GetEntity().GetComponent<MoodComponent>();
                AddModifiers(mood);
            }
        }

        /// <summary>
        /// Tallies modifiers by their database ID string: in the positive table when the entry's
        /// value is above zero, in the negative table when below. A zero-valued modifier is logged
        /// as an error and counted nowhere. The same modifier on several characters increments one
        /// entry.
        /// </summary>
        private void AddModifiers(MoodComponent moodComponent)
        {
            foreach (GameDBPointer<GameDBSatisfactionModifier> mod in moodComponent.m_state.m_satisfactionModifiers)
            {
                if (mod.Entry.Value > 0)
                {
                    if (!sm_modifiersQueryPositive.ContainsKey(mod.Entry.DatabaseID.ToString()))
                    {
                        sm_modifiersQueryPositive[mod.Entry.DatabaseID.ToString()] = 1;
                    }
                    else
                    {
                        sm_modifiersQueryPositive[mod.Entry.DatabaseID.ToString()]++;
                    }
                }
                else if (mod.Entry.Value < 0)
                {
                    if (!sm_modifiersQueryNegative.ContainsKey(mod.Entry.DatabaseID.ToString()))
                    {
                        sm_modifiersQueryNegative[mod.Entry.DatabaseID.ToString()] = 1;
                    }
                    else
                    {
                        sm_modifiersQueryNegative[mod.Entry.DatabaseID.ToString()]++;
                    }
                }
                else
                {
                    Debug.LogError("Modifier with 0 value: " + mod);
                }
            }
        }

        /// <summary>
        /// Averages the recorded real-time waits for doctors and for specialists, and stores each
        /// as in-game hours. An empty list leaves its statistic untouched, and so does a converted
        /// average of 0 or less. Example: doctor waits of 30, 60 and 90 average 60 seconds, which
        /// RealTimeSecondsToIngameTimeHours then converts.
        /// </summary>
        public void UpdateAverageWaitingTimes(DailyStatistics statistics)
        {
            // Compute average waiting time for doctors
            float sum1 = 0;
            int counted1 = 0;

            foreach (float waitingTime in m_departmentPersistentData.m_waitingTimesDoctors)
            {
                sum1 += waitingTime;
                counted1++;
            }

            if (counted1 > 0)
            {
                float ingameTime = DayTime.Instance.RealTimeSecondsToIngameTimeHours(sum1 / counted1);

                if (ingameTime > 0)
                {
                    statistics.m_averageTimeToSeeDoctor = ingameTime;
                }
            }

            // Compute average waiting time for specialists
            float sum2 = 0;
            int counted2 = 0;

            foreach (float waitingTime in m_departmentPersistentData.m_waitingTimesSpecialists)
            {
                sum2 += waitingTime;
                counted2++;
            }

            if (counted2 > 0)
            {
                float ingameTime = DayTime.Instance.RealTimeSecondsToIngameTimeHours(sum2 / counted2);

                if (ingameTime > 0)
                {
                    statistics.m_averageTimeToSeeSpecialist = ingameTime;
                }
            }
        }

        /// <summary>
        /// Sets the chief from the doctor list by index, which must be in range. That chief becomes
        /// the supervisor of every doctor, lab specialist and nurse, and their boss modifiers are
        /// rechecked. With assignChiefDoctor false, the current chief, possibly null, is pushed out
        /// again.
        /// </summary>
        public void SetChiefDoctor(int index, bool assignChiefDoctor = true)
        {
            if(assignChiefDoctor){
                m_departmentPersistentData.m_chiefDoctor = m_departmentPersistentData.m_doctors[index];
            }
            // Update bosses of all employees

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_doctors)
            {
                pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                pointer.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_labSpecialists)
            {
                pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                pointer.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_nurses)
            {
                pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                pointer.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
            }

            // When the pathology tweakable exists and a janitor manager is present,
            // UpdateJanitorBosses sets janitor supervisors instead of this chief.
            bool pathologyDLCEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            if (pathologyDLCEnabled && Hospital.Instance.GetJanitorManager() != null)
            {
                Hospital.Instance.UpdateJanitorBosses();
            }
            else
            {
                foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_civilianEmployees)
                {
                    pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                    pointer.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
                }
            }

            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");

            // The emergency department's chief also supervises the radiology and lab departments'
            // staff. When the pathology tweakable exists, the chief supervises the lab specialists
            // of DLC_DPT_ADMINISTRATIVE as well, but no one else there.
            if (m_departmentPersistentData.m_departmentType == emergencyDepartment)
            {
                GameDBDepartment radiologyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
                GameDBDepartment labDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_LAB");
                SetNoDiagnosesDepatmentChiefDoctor(radiologyDepartment);
                SetNoDiagnosesDepatmentChiefDoctor(labDepartment);

                if (pathologyDLCEnabled)
                {
                    GameDBDepartment adminDepartment = Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE");
                    SetNoDiagnosesDepatmentChiefDoctor(adminDepartment, onlySpecialists:true);
                }
            }
        }

        /// <summary>
        /// Copies this department's chief onto another department's lab specialists and, unless
        /// onlySpecialists is set, onto its civilian employees (or defers to UpdateJanitorBosses
        /// when a janitor manager exists). The other department is found through MapScriptInterface
        /// and dereferenced directly.
        /// </summary>
        public void SetNoDiagnosesDepatmentChiefDoctor(GameDBDepartment department, bool onlySpecialists = false)
        {
            Department noDiagnosesDepartment = MapScriptInterface.Instance.GetDepartmentOfType(department);

            // Update bosses of all employees

            foreach (EntityIDPointer<Entity> pointer in noDiagnosesDepartment.m_departmentPersistentData.m_labSpecialists)
            {
                pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                pointer.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
            }

            if (!onlySpecialists)
            {
                bool pathologyDLCEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                if (pathologyDLCEnabled && Hospital.Instance.GetJanitorManager() != null)
                {
                    Hospital.Instance.UpdateJanitorBosses();
                }
                else
                {
                    foreach (EntityIDPointer<Entity> pointer in noDiagnosesDepartment.m_departmentPersistentData.m_civilianEmployees)
                    {
                        pointer.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                        pointer.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
                    }
                }
            }
        }

        /// <summary>
        /// Treats the selected lists as one sequence, in the order doctors, nurses, lab
        /// specialists, civilian employees, subtracting the length of each list it passes. Example:
        /// ALL_EMPLOYEES with 3 doctors and 2 nurses turns index 4 into 1 after the doctors and
        /// returns nurse 1. DOCTORS_NURSES stops after the nurses, and an index past the selected
        /// lists returns null.
        /// </summary>
        public Entity GetCharacterOnIndex(int index, DisplayedCharacterType displayedCharacterType)
        {
            int indexLeft = index;

            if (displayedCharacterType == DisplayedCharacterType.ALL_EMPLOYEES || displayedCharacterType == DisplayedCharacterType.DOCTOR || displayedCharacterType == DisplayedCharacterType.DOCTORS_NURSES)
            {
                if (indexLeft < m_departmentPersistentData.m_doctors.Count)
                {
                    return m_departmentPersistentData.m_doctors[indexLeft].GetEntity();
                }
                else
                {
                    indexLeft -= m_departmentPersistentData.m_doctors.Count;
                }
            }

            if (displayedCharacterType == DisplayedCharacterType.ALL_EMPLOYEES || displayedCharacterType == DisplayedCharacterType.NURSE || displayedCharacterType == DisplayedCharacterType.DOCTORS_NURSES)
            {
                if (indexLeft < m_departmentPersistentData.m_nurses.Count)
                {
                    return m_departmentPersistentData.m_nurses[indexLeft].GetEntity();
                }
                else
                {
                    indexLeft -= m_departmentPersistentData.m_nurses.Count;
                }
            }

            if (displayedCharacterType == DisplayedCharacterType.ALL_EMPLOYEES || displayedCharacterType == DisplayedCharacterType.LAB_SPECIALIST)
            {
                if (indexLeft < m_departmentPersistentData.m_labSpecialists.Count)
                {
                    return m_departmentPersistentData.m_labSpecialists[indexLeft].GetEntity();
                }
                else
                {
                    indexLeft -= m_departmentPersistentData.m_labSpecialists.Count;
                }
            }

            if (displayedCharacterType == DisplayedCharacterType.ALL_EMPLOYEES || displayedCharacterType == DisplayedCharacterType.JANITOR)
            {
                if (indexLeft < m_departmentPersistentData.m_civilianEmployees.Count)
                {
                    return m_departmentPersistentData.m_civilianEmployees[indexLeft].GetEntity();
                }
            }

            return null;
        }

        /// <summary>
        /// Stores in the persistent data how many patients report IsInWaitingRoom. Every patient
        /// pointer must resolve.
        /// </summary>
        public void UpdateWaitingPatientsCount()
        {
            m_departmentPersistentData.m_waitingPatientCount = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity().GetComponent<BehaviorPatient>().IsInWaitingRoom())
                {
                    m_departmentPersistentData.m_waitingPatientCount++;
                }
            }
        }

        /// <summary>
        /// Counts rooms of one type. With onlyValid set, only rooms whose validity is exactly OK
        /// count. Broken pointers are skipped.
        /// </summary>
        public int GetRoomCount(string roomTypeDatabaseID, bool onlyValid = false)
        {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(roomTypeDatabaseID);
            int result = 0;

            foreach (EntityIDPointer<Room> pointer in m_departmentPersistentData.m_rooms)
            {
                Room room = pointer.GetEntity();

                if (room != null && room.m_roomPersistentData.m_roomType == roomType)
                {
                    if (!onlyValid || room.m_roomPersistentData.m_valid == RoomValidity.OK)
                    {
                        result++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts rooms of the type whose validity is OK or MISSING_STAFF. ValidateOutpatients
        /// relies on this looser test.
        /// </summary>
        public int GetRoomCountWithEquipment(string roomTypeDatabaseID)
        {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(roomTypeDatabaseID);
            int result = 0;

            foreach (EntityIDPointer<Room> pointer in m_departmentPersistentData.m_rooms)
            {
                Room room = pointer.GetEntity();

                if (room != null && room.m_roomPersistentData.m_roomType == roomType)
                {
                    if (room.m_roomPersistentData.m_valid == RoomValidity.OK || room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                    {
                        result++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts rooms whose type accepts outpatients, whatever their validity.
        /// </summary>
        public int GetOutpatientRoomCount()
        {
            int result = 0;

            foreach (EntityIDPointer<Room> pointer in m_departmentPersistentData.m_rooms)
            {
                Room room = pointer.GetEntity();

                if (room != null && room.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients)
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Because of the floor equality test, each object is counted at most once, on its own
        /// floor, at the cost of walking the object list once per floor. An object counts if it has
        /// the tag and stands on a room tile whose room is of the given type.
        /// </summary>
        public int GetObjectCount(string tag, string roomTypeDatabaseID)
        {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(roomTypeDatabaseID);
            int result = 0;

            // Iterate all floors - team members don't care about what floors their objects are on
            foreach (Floor floor in Hospital.Instance.m_floors)
            {
                foreach (EntityIDPointer<TileObject> pointer in m_departmentPersistentData.m_objects)
                {
                    TileObject tileObject = pointer.GetEntity();

                    if (tileObject.HasTag(tag) && Hospital.Instance.m_floors[tileObject.GetFloorIndex()] == floor && floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] != null && floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_roomPersistentData.m_roomType == roomType)
                    {
                        result++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// An object counts if it has the tag, stands on any room tile and reports IsValid; the
        /// room's type does not matter.
        /// </summary>
        public int GetValidObjectCount(string tag)
        {
            int result = 0;

            foreach (EntityIDPointer<TileObject> pointer in m_departmentPersistentData.m_objects)
            {
                TileObject tileObject = pointer.GetEntity();
                Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];

                if (tileObject.HasTag(tag) && floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] != null && tileObject.IsValid())
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// An object counts if it has the tag, stands on a room whose type carries roomTag, and is
        /// not marked MISSING_REQUIREMENT for placement.
        /// </summary>
        public int GetObjectCountByRoomTag(string tag, string roomTag)
        {
            int result = 0;

            foreach (EntityIDPointer<TileObject> pointer in m_departmentPersistentData.m_objects)
            {
                TileObject tileObject = pointer.GetEntity();
                Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];

                if (tileObject.HasTag(tag) && floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] != null && floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_roomPersistentData.m_roomType.Entry.HasTag(roomTag) && tileObject.m_state.m_placementValidity != PlacementValidationResult.MISSING_REQUIREMENT)
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts living patients overridden by hospitalization who have a bed in a room whose type
        /// carries the tag. The room is looked up at the bed's position and floor.
        /// </summary>
        public int CountHospitalizedPatientsByRoomType(string roomTag)
        {
            int result = 0;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                if (pointer.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.OverriddenByHospitalization && 
                        !pointer.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_dead && pointer.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_bed != null)
                {
                    TileObject bedObject = pointer.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
                    Room bedRoom = MapScriptInterface.Instance.GetRoomAt(bedObject.m_state.m_position, bedObject.GetFloorIndex());

                    if (bedRoom != null && bedRoom.m_roomPersistentData.m_roomType.Entry.HasTag(roomTag))
                    {
                        result++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Starting from float.MinValue lets the first patient win the first comparison. The strict
        /// test keeps the earliest patient among equals, and an empty list returns null.
        /// </summary>
        public Entity GetHappiestPatient()
        {
            float maxSatisfaction = float.MinValue;
            Entity result = null;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                Entity character = pointer.GetEntity();
                MoodComponent moodComponent = character.GetComponent<MoodComponent>();

                float satisfaction = moodComponent.GetTotalSatisfaction();

                if (satisfaction > maxSatisfaction)
                {
                    maxSatisfaction = satisfaction;
                    result = character;
                }
            }

            return result;
        }

        /// <summary>
        /// The mirror of GetHappiestPatient: starts from float.MaxValue, uses a strict less-than
        /// test, and returns null on an empty list.
        /// </summary>
        public Entity GetAngriestPatient()
        {
            float minSatisfaction = float.MaxValue;
            Entity result = null;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                Entity character = pointer.GetEntity();
                MoodComponent moodComponent = character.GetComponent<MoodComponent>();

                float satisfaction = moodComponent.GetTotalSatisfaction();

                if (satisfaction < minSatisfaction)
                {
                    minSatisfaction = satisfaction;
                    result = character;
                }
            }

            return result;
        }


        /// <summary>
        /// Refreshes the workspace counters. It counts outpatient offices, PCs in on-call,
        /// reception and nurses station rooms, PCs in rooms tagged lab_specialist_workspace, and
        /// cleaning carts in cleaning closets.
        /// </summary>
        public void UpdateWorkspaceStatistics()
        {
            m_workspaceStatistics.m_outpatientOfficeCount = GetOutpatientRoomCount();
            m_workspaceStatistics.m_onCallWorkspaceCount = GetObjectCount("pc", "ROOM_TYPE_ON_CALL_ROOM");
            m_workspaceStatistics.m_receptionWorkspaceCount = GetObjectCount("pc", "ROOM_TYPE_RECEPTION");
            m_workspaceStatistics.m_nursesStationWorkspaceCount = GetObjectCount("pc", "ROOM_TYPE_NURSES_STATION");
            m_workspaceStatistics.m_statlabWorkspaceCount = GetObjectCountByRoomTag("pc", "lab_specialist_workspace");
            m_workspaceStatistics.m_cleaningCartCount = GetObjectCount("cleaning", "ROOM_TYPE_CLEANING_CLOSET");
        }
        
        /// <summary>
        /// Builds a set of ProcedureSceneAvailability flags, starting from UNKNOWN and ORing in one
        /// flag per problem: missing day or night doctors or nurses, failed hospitalization rooms,
        /// and no free bed. Example: zero night nurses and no free bed give UNKNOWN |
        /// STAFF_UNAVAILABLE_NIGHT | NO_FREE_BED. The staff and room checks read the last
        /// ValidateInpatients results.
        /// </summary>
        public ProcedureSceneAvailability CanHospitalize(GameDBProcedure procedure)
        {
            ProcedureSceneAvailability result = ProcedureSceneAvailability.UNKNOWN;

            if (this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay == 0 || this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay == 0)
            {
                result |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
            }
            if (this.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight == 0 || this.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight == 0)
            {
                result |= ProcedureSceneAvailability.STAFF_UNAVAILABLE_NIGHT;
            }

            if (!this.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms)
            {
                result |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
            }

            // The ward type comes from the procedure's required room tags. An ICU ward is searched
            // in the ICU department instead of this one, and a trauma center looks for
            // operating_table_head objects rather than hospitalization beds.
            GameDBRoomType wardType = this.GetDepartmentType().GetWardForTags(procedure.RequiredRoomTags);

            Department department = (wardType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT")) ? MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")) : this;
            string bedTag = wardType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_TRAUMA_CENTER") ? "operating_table_head" : "hospitalization";
            // The search starts from the zero vector on floor 0 and needs a free match with
            // PATIENT_PROCEDURE access in the ward type.
            TileObject freeBed = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(Vector2i.ZERO_VECTOR, 0, department, new string[] { bedTag }, AccessRights.PATIENT_PROCEDURE, wardType);

            if (freeBed == null)
            {
                result |= ProcedureSceneAvailability.NO_FREE_BED;
            }

            return result;
        }

        /// <summary>
        /// Besides storing the flag, every floor revalidates and dirties all its rooms, and all
        /// patients' examination lists are dirtied.
        /// </summary>
        public void SetClosed(bool closed)
        {
            this.m_departmentPersistentData.m_closed = closed;

            foreach (Floor floor in Hospital.Instance.m_floors)
            {
                floor.ValidateRooms();
                floor.DirtyAllRooms();
            }

            Hospital.Instance.DirtyAllPatientExamintionLists();
        }

        public bool IsClosed()
        {
            return this.m_departmentPersistentData.m_closed;
        }

        /// <summary>
        /// Resolves the stored database pointer on each call; most checks in this class go through
        /// it.
        /// </summary>
        public GameDBDepartment GetDepartmentType()
        {
            return this.m_departmentPersistentData.m_departmentType.Entry;
        }

        /// <summary>
        /// Today's figures come from the live record. A past day d comes from history index d-1, or
        /// from a blank record when the history is shorter. Wages are negated so the running profit
        /// is a plain sum. Example: clinic 500, hospitalization 300, food 50, clinic wages 400 and
        /// ward wages 200 give 500 + 300 + 50 - 400 - 200 = 250.
        /// </summary>
        public DailyStatistics GetComputedStatistics(int day)
        {
            DailyStatistics statistics = (day == DayTime.Instance.GetDay()) ? this.m_departmentPersistentData.m_todaysStatistics : (this.m_departmentPersistentData.m_statistics.Count > day - 1 ? this.m_departmentPersistentData.m_statistics[day - 1] : new DailyStatistics());

            DailyStatistics computedStatistics = new DailyStatistics()
            {
                m_incomeClinic = statistics.m_incomeClinic,
                m_incomeFood = statistics.m_incomeFood,
                m_incomeHospitalization = statistics.m_incomeHospitalization,
            };

            if (day == DayTime.Instance.GetDay())
            {
                computedStatistics.m_wagesClinic = -statistics.m_wagesClinic;
                computedStatistics.m_wagesHospitalization = -statistics.m_wagesHospitalization;
            }
            else if (this.m_departmentPersistentData.m_statistics.Count > 0 && DayTime.Instance.GetDay() >= 2)
            {
                // Past-day wages are read from the same history index as the income. They are only
                // filled when the history is non-empty and the current day is at least 2;
                // otherwise they stay 0.
                DailyStatistics previousStatistics = (this.m_departmentPersistentData.m_statistics.Count > day - 1 ? this.m_departmentPersistentData.m_statistics[day - 1] : new DailyStatistics());
                computedStatistics.m_wagesClinic = -previousStatistics.m_wagesClinic;
                computedStatistics.m_wagesHospitalization = -previousStatistics.m_wagesHospitalization;
            }

            computedStatistics.m_runningProfit = computedStatistics.m_incomeClinic + computedStatistics.m_incomeHospitalization + computedStatistics.m_incomeFood + computedStatistics.m_wagesClinic + computedStatistics.m_wagesHospitalization;
            return computedStatistics;
        }

        /// <summary>
        /// Pay wages for employees (this is called when shift starts)
        /// </summary>
        public void PayWages(Shift shift)
        {
            // Every employee list is walked, and the per-character overload charges only those on
            // the given shift.
            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_doctors)
            {
                PayWages(pointer, shift);
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_nurses)
            {
                PayWages(pointer, shift);
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_labSpecialists)
            {
                PayWages(pointer, shift);
            }

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_civilianEmployees)
            {
                PayWages(pointer, shift);
            }
        }

        /// <summary>
        /// Wages are charged to the clinic when IsRoomClinicRoom accepts the home room's type, and
        /// to hospitalization otherwise. An employee with no home room is charged to the clinic.
        /// Every matching salary is also spent hospital-wide under WAGES. Example: an employee paid
        /// 100 whose home room type is not a clinic room adds 100 to m_wagesHospitalization.
        /// </summary>
        void PayWages(EntityIDPointer<Entity> character, Shift shift)
        {
            EmployeeComponent empComp = character.GetEntity().GetComponent<EmployeeComponent>();

            if (empComp != null && empComp.m_state.m_shift == shift)
            {
                if (empComp.m_state.m_homeRoom != null)
                {
                    GameDBRoomType homeRoomTYpe = empComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry;
                    GameDBDepartment department = this.m_departmentPersistentData.m_departmentType.Entry;

                    if (IsRoomClinicRoom(department, homeRoomTYpe))
                    {
                        this.m_departmentPersistentData.m_todaysStatistics.m_wagesClinic += empComp.m_state.m_salary;
                    }
                    else
                    {
                        this.m_departmentPersistentData.m_todaysStatistics.m_wagesHospitalization += empComp.m_state.m_salary;
                    }
                }
                else
                {
                    this.m_departmentPersistentData.m_todaysStatistics.m_wagesClinic += empComp.m_state.m_salary;
                }

                Hospital.Instance.Spend(empComp.m_state.m_salary, ExpenseCategory.WAGES);
            }
        }

        /// <summary>
        /// Returns false for DPT_ICU. Types needing no specific staff work with any employee at
        /// all. NoDiagnoses types need valid outpatient rooms plus either an outpatient specialist
        /// (for DPT_RADIOLOGY) or a day technologist (for any other). All remaining types need
        /// valid outpatient rooms and a day doctor. All counts come from ValidateOutpatients.
        /// </summary>
        public bool HasWorkingClinic()
        {
            GameDBDepartment anesthesiologistDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");

            if (this.m_departmentPersistentData.m_departmentType.Entry == anesthesiologistDepartment)
                return false;

            if (this.m_departmentPersistentData.m_departmentType.Entry.NoSpecificStaffRequired)
                return (this.m_departmentPersistentData.m_doctors.Count > 0 || this.m_departmentPersistentData.m_nurses.Count > 0 || this.m_departmentPersistentData.m_labSpecialists.Count > 0 || this.m_departmentPersistentData.m_civilianEmployees.Count > 0);

            bool result;

            // <LAB_CHECK_RECEPTION>
            if (this.m_departmentPersistentData.m_departmentType.Entry.NoDiagnoses)
            {
                GameDBDepartment radChekDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");

                if (this.m_departmentPersistentData.m_departmentType.Entry == radChekDepartment)
                {
                    result = (this.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms && this.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists > 0);

                }
                else
                {
                    result = (this.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms && this.m_departmentPersistentData.m_departmentValidity.m_technologistCountDay > 0);
                }
            }
            else
            {
                result = (this.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms && this.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0);
            }

            return result;
        }

        /// <summary>
        /// Requires a working day clinic first, then a night counterpart: outpatient specialists at
        /// night for NoDiagnoses types, and night outpatient doctors for the rest.
        /// </summary>
        public bool HasWorkingNightClinic()
        {
            GameDBDepartment anesthesiologistDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");

            if (this.m_departmentPersistentData.m_departmentType.Entry == anesthesiologistDepartment)
                return false;

            if (!this.HasWorkingClinic())
                return false;

            bool result;

            // <LAB_CHECK_RECEPTION>
            if (this.m_departmentPersistentData.m_departmentType.Entry.NoDiagnoses)
            {
                result = (this.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialistsNight > 0);
            }
            else
            {
                result = (this.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctorsNight > 0);
            }

            return result;
        }

        /// <summary>
        /// Returns false for NoDiagnoses types. Emergency and surgeon-free types need inpatient
        /// staff, inpatient rooms and at least one stretcher, and all others also need day surgery
        /// staff.
        /// </summary>
        public bool HasWorkingHospitalization()
        {
            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");

            if (this.m_departmentPersistentData.m_departmentType.Entry.NoDiagnoses)
                return false;

            if (this.m_departmentPersistentData.m_departmentType.Entry == emergencyDepartment || this.m_departmentPersistentData.m_departmentType.Entry.HospitalizationWithoutSurgeons)
                return (this.m_departmentPersistentData.m_departmentValidity.m_inpatientStaff && this.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms && this.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount > 0);

            return (this.m_departmentPersistentData.m_departmentValidity.m_inpatientStaff && this.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms && this.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && this.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount > 0);
        }

        public bool HasWorkingRoom()
        {
            foreach (EntityIDPointer<Room> pointer in m_departmentPersistentData.m_rooms)
            {
                Room room = pointer.GetEntity();

                if (room != null && room.GetEquipmentOk()) return true;
            }
            
            return false;
        }

        /// <summary>
        /// Determines if the department meets all requirements to be fully useful to the player.
        /// </summary>
        /// <returns><c>true</c>, if the department is operational, <c>false</c> otherwise.</returns>
        public bool IsDepartmentEventFunctional()
        {
            // Evaluated left to right with short-circuiting. Besides this department's own checks,
            // it needs the hospital's emergency night clinic and at least one ambulance.
            return (this.HasWorkingClinic() && this.HasWorkingNightClinic() && this.HasWorkingHospitalization() && this.AcceptsOutpatients() && !this.IsClosed() && Hospital.Instance.HasEmergencyNightClinic() && this.AcceptsInpatients() && AmbulanceManager.Instance.GetAmbulanceCount() > 0);
        }

        /// <summary>
        /// Uses the same conditions as IsDepartmentEventFunctional except the ambulance count.
        /// Returns this department when they hold, and null otherwise.
        /// </summary>
        public Department EventFunctionalDepartment()
        {
            Department department = null;

            if (this.HasWorkingClinic() && this.HasWorkingNightClinic() && this.HasWorkingHospitalization() && this.AcceptsOutpatients() && this.AcceptsInpatients() && !this.IsClosed() && Hospital.Instance.HasEmergencyNightClinic())
            {
                department = this;
            }

            return department;
        }

        /// <summary>
        /// Clears only the department lock; hospitalization has its own flag, cleared by
        /// UnlockHospitalization.
        /// </summary>
        public void Unlock()
        {
            this.m_departmentPersistentData.m_locked = false;
        }

        public void UnlockHospitalization()
        {
            this.m_departmentPersistentData.m_hospitalizationLocked = false;
        }

        /// <summary>
        /// Relocks only what the type locks by default. A lock the type does not set by default is
        /// left as it is.
        /// </summary>
        public void DEBUG_ResetUnlocks()
        {
            if (this.m_departmentPersistentData.m_departmentType.Entry.LockedByDefault)
            {
                this.m_departmentPersistentData.m_locked = true;
            }

            if (this.m_departmentPersistentData.m_departmentType.Entry.HospitalizationLockedByDefault)
            {
                this.m_departmentPersistentData.m_hospitalizationLocked = true;
            }
        }

        /// <summary>
        /// Always locks the department itself, but relocks hospitalization only when the type locks
        /// it by default.
        /// </summary>
        public void ForceLocks()
        {
            this.m_departmentPersistentData.m_locked = true;

            if (this.m_departmentPersistentData.m_departmentType.Entry.HospitalizationLockedByDefault)
            {
                this.m_departmentPersistentData.m_hospitalizationLocked = true;
            }
        }

        /// <summary>
        /// Looks up this department's dress code for the category and converts it with
        /// MapEditorController.GetUnityColor.
        /// </summary>
        public Color GetColorForCategory(DressCodeCategories category)
        {
            return (MapEditorController.GetUnityColor(this.m_departmentPersistentData.m_dressCodes[category]));
        }

        /// <summary>
        /// A day-only staffing check: inpatient day staff, plus surgery staff unless the type is
        /// emergency or hospitalizes without surgeons, plus at least the type's MinStretchers.
        /// HasWorkingHospitalization, by contrast, needs only one stretcher.
        /// </summary>
        public bool HasHospitalizationStaff()
        {
            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");

            return (this.m_departmentPersistentData.m_departmentValidity.m_inpatientStaffDay && (this.m_departmentPersistentData.m_departmentType.Entry == emergencyDepartment || this.m_departmentPersistentData.m_departmentType.Entry.HospitalizationWithoutSurgeons || this.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff) && this.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount >= this.m_departmentPersistentData.m_departmentType.Entry.MinStretchers);
        }

        /// <summary>
        /// Get number of rooms per workload category
        /// </summary>
        /// <param name="shift">Day or night</param>
        /// <returns>Dictionary with count per category</returns>
        public Dictionary<WorkloadLevel, int> GetWorkloadLevels(Shift shift)
        {
            // Every WorkloadLevel is seeded with 0, so the returned dictionary always has all
            // keys, even for levels no room reaches.
            m_workloadQuery.Clear();

            foreach (WorkloadLevel level in Enum.GetValues(typeof(WorkloadLevel)))
            {
                m_workloadQuery[level] = 0;
            }

            foreach (EntityIDPointer<Room> pointer in m_departmentPersistentData.m_rooms)
            {
                Room room = pointer.GetEntity();

                // Rooms with the MISSING_DLC bit set in their validity are left out of the tally.
                if ((room.m_roomPersistentData.m_valid & RoomValidity.MISSING_DLC) > 0)
                {
                    continue;
                }

                // Only rooms reporting ShowsWorkloadStatistics count. The shift decides whether
                // the day or the night workload percentage is mapped to a level.
                if (room.ShowsWorkloadStatistics())
                {
                    if (shift == Shift.DAY)
                    {
                        m_workloadQuery[room.GetWorkloadLevel(room.GetWorkloadDayPercent())]++;
                    }
                    else
                    {
                        m_workloadQuery[room.GetWorkloadLevel(room.GetWorkloadNightPercent())]++;
                    }
                }
            }

            return m_workloadQuery;
        }

        /// <summary>
        /// Stores the mode for the department and applies it to every current patient at once.
        /// </summary>
        public void SetAllPatientsControlled(bool allPatientsControlled)
        {
            m_departmentPersistentData.m_allPatientsControlled = allPatientsControlled;

            foreach (EntityIDPointer<Entity> pointer in m_departmentPersistentData.m_patients)
            {
                BehaviorPatient patient = pointer.GetEntity().GetComponent<BehaviorPatient>();

                if (allPatientsControlled)
                {
                    patient.SetPlayerControl();
                }
                else
                {
                    patient.SetDoctorControl();
                }
            }
        }

        /// <summary>
        /// Scans every character in the hospital, not just this department's list. A patient counts
        /// if assigned here or diagnosed with a condition of this type, waiting for surgery, and
        /// not left, sent away or marked for death. Returns the largest m_forcedSurgeryPriority, or
        /// 0 when none match. Example: matching priorities 2 and 5 return 5.
        /// </summary>
        public int GetHighestForcedSurgeryPriority()
        {
            int hig = 0;

            foreach (Entity ett in Hospital.Instance.m_characters)
            {
                if (ett.GetComponent<BehaviorPatient>() != null)
                {
                    if (ett.GetComponent<BehaviorPatient>().m_state.m_department == this || (ett.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null && ett.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry == this.GetDepartmentType()))
                    {
                        if (ett.GetComponent<ProcedureComponent>().IsWaitingForSurgery())
                        {
                            if (ett.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left || ett.GetComponent<BehaviorPatient>().m_state.m_sentAway || ett.GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
                            {
                                continue;
                            }

                            hig = Math.Max(hig, ett.GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority);
                        }
                    }
                }
            }

            return hig;
        }

        /// <summary>
        /// Acts only for the surgery assist role, in departments whose type needs day surgeons. If
        /// an assistant is present, the reported flag is cleared. If none is present and
        /// hospitalization is unlocked, one notification is raised, and the flag blocks repeats
        /// until an assistant appears again.
        /// </summary>
        public void MissingAssistSurgeryCheck(GameDBEmployeeRole employeeRole)
        {
            if (employeeRole == Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ASSIST") && this.GetDepartmentType().MinSurgeonsDay > 0)
            {
                if (m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountDay > 0)
                {
                    m_departmentPersistentData.m_missingAssistSurgeryRoleReported = false;
                }
                else if (!m_departmentPersistentData.m_hospitalizationLocked && m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountDay == 0 && !m_departmentPersistentData.m_missingAssistSurgeryRoleReported)
                {
                    m_departmentPersistentData.m_missingAssistSurgeryRoleReported = true;

                    NotificationManager.GetInstance().AddMessage(null,
                            "NOTIF_NO_ASSIST_ROLE_DPT_NOT_WORKING",
                            StringTable.GetInstance().GetLocalizedText(m_departmentPersistentData.m_departmentType.Entry),
                            string.Empty,
                            string.Empty,
                            2395, 0, 0, 0,
                            null,
                            null);
                }
            }
        }
    }
}
