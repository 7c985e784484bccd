/*
 * Answers map and staffing queries for scripts through one static instance that InitInstance must
 * create before Instance is read. The staff searches pick doctors, nurses, lab specialists and
 * janitors by room, tag, skill, role, shift, freeness and distance, and the room searches pick
 * rooms by type, tag and validity flags. The tile searches look for tagged objects, dirt, free
 * random positions and clear 3x3 areas. Object and tile methods reserve tiles, clean them, and
 * move objects in two steps: PickUpObject lifts an object and MoveObject places it. Every query
 * reads live state from Hospital.Instance, DayTime.Instance, Database.Instance and GridMap, and
 * the lowest-workload searches share one static scratch list.
 */
using GLib;
using UnityEngine;
using System.Collections.Generic;

namespace Solrelix
{
    /// <summary>
    /// Holds no instance fields. The two scratch lists at the end are static, so every instance and
    /// every caller shares them. World data is read through Hospital.Instance, DayTime.Instance,
    /// Database.Instance and GridMap on each call, never cached here.
    /// </summary>
    public class MapScriptInterface
    {
        /// <summary>
        /// Stays null until InitInstance runs, and each later InitInstance call replaces it with a
        /// new object. The class keeps no per-instance state, so code still holding an old
        /// reference behaves the same.
        /// </summary>
        private static MapScriptInterface sm_instance;

		/// <summary>
		/// Added to the tile-distance part before squaring, so one floor counts like 100 tiles.
		/// Example: two floors apart with a tile offset of (3,4) gives 3*3 + 4*4 + (2*100)^2 = 25 +
		/// 40000 = 40025, so any same-floor candidate within about 200 tiles wins. The same
		/// constant also caps the random-position retries and the spawn-side roll.
		/// </summary>
		private const int FLOOR_DISTANCE_FACTOR = 100;

        public MapScriptInterface()
        {
        }

        /// <summary>
        /// Creates the shared instance and must run before anything reads Instance. The static
        /// scratch lists are not reset, so they keep whatever the last lowest-workload or nurse
        /// search left in them.
        /// </summary>
        public static void InitInstance()
        {
            sm_instance = new MapScriptInterface();
        }

        /// <summary>
        /// Returns the stored instance as it is, without creating one on demand, so it yields null
        /// before InitInstance has run.
        /// </summary>
        public static MapScriptInterface Instance
        {
            get
            {
                return sm_instance;
            }
        }

        /// <summary>
        /// Shortcut that forces hasToBeFree to true on the room-based closest-doctor search. With
        /// that flag, off-shift doctors are skipped and each candidate's IsFree(patient) must pass.
        /// </summary>
        public Entity FindClosestFreeDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, Room room, Vector2i position, int floorIndex,ProcedureScene scene, Entity patient = null, GameDBEmployeeRole role=null)
        {
            return FindClosestDoctorWithQualification(qualifications, department, room, position, floorIndex, scene, true,patient, role);
        }

        /// <summary>
        /// Shortcut for the tag-based closest-doctor search with hasToBeFree forced to true.
        /// Together with the examination/treatment role, this also enables the surgery-staff
        /// exclusion in that search.
        /// </summary>
        public Entity FindClosestFreeDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, string[] roomTags, Vector2i position, int floorIndex, ProcedureScene scene, Entity patient = null, GameDBEmployeeRole role = null)
        {
            return FindClosestDoctorWithQualification(qualifications, department, roomTags, position, floorIndex, scene, true, patient, role);
        }

        /// <summary>
        /// Returns the first doctor in hospital character order whose home room has the given type
        /// and who passes the department, freeness, role and minimum-level filters. Off-shift and
        /// fired doctors are never returned.
        /// </summary>
        public Entity FindDoctorAssignedToARoomType(GameDBRoomType type, Entity patient, bool hasToBeFree = false, Department department = null, GameDBEmployeeRole role = null, int minLevel = 0)
		{

            // The four roles are fetched from the database by ID on every call. They feed only the
            // surgery-staff test and the comparison of the role argument with METherapy, which
            // compares the database entries with ==.
            GameDBEmployeeRole METempleHead = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
            GameDBEmployeeRole METempel = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ANESTHESIOLOGY");
            GameDBEmployeeRole MEAssTempel = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ASSIST");
            GameDBEmployeeRole METherapy = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");

            // Walks every character in the hospital, not one department's staff list. The
            // department filter further down is therefore applied per character through the
            // employee's own m_department.
            foreach (EntityIDPointer<Entity> entityPinter in Hospital.Instance.m_characters)
            {
                Entity ent = entityPinter.GetEntity();
                var behaviorComp = ent.GetComponent<BehaviorDoctor>();
                var employeeComp = ent.GetComponent<EmployeeComponent>();
                // Characters missing either the employee component or BehaviorDoctor are skipped
                // before anything else is read, so characters without both never reach the
                // department, surgery or role tests.
                if (employeeComp == null)
                {
                    continue;
                }
                if (behaviorComp == null)
                {
                    continue;
                }

                // dep is the doctor's own department, taken from its behaviour. It only feeds the
                // surgery-staff test and may differ from the department argument, which is
                // compared separately with m_department.
                Department dep = ent.GetComponent<BehaviorDoctor>().GetDepartment();

                // A surgery-role doctor counts as tied up with surgery only when the department
                // has surgery staffing for that doctor's shift, the doctor is not idle, the
                // department has waiting or critical surgery, and the doctor is not a clinic
                // employee.
                bool isSurgeryStaff = (employeeComp.HasRole(METempleHead) || employeeComp.HasRole(METempel) || employeeComp.HasRole(MEAssTempel)) &&
                    ((dep.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && employeeComp.m_state.m_shift == Shift.DAY) ||
                    (dep.m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight && employeeComp.m_state.m_shift == Shift.NIGHT))
                    && !employeeComp.IsIdleEmployee() && (dep.HasWaitingSurgery() || dep.HasAnyCriticalSurgeryScheduled())
                    && !ent.GetComponent<EmployeeComponent>().IsClinicEmployee();

                // When a free examination/treatment doctor is requested, doctors tied up with
                // surgery are not offered, so therapy does not pull them away.
                if (hasToBeFree && role == METherapy && isSurgeryStaff)
                {
                    continue;
                }

                // The shift check comes after the surgery test and does not depend on hasToBeFree.
                // A doctor on the other shift is therefore never returned here, even when freeness
                // is not required.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift)
                {
                    continue;
                }
                
                // A doctor with no home room cannot match a room type, so the loop moves on to the
                // next character.
                if (employeeComp.m_state.m_homeRoom != null)
                {
                    // When department is given, the doctor's assigned department must be that
                    // exact object. With department null, every department is accepted.
                    if (department != null && employeeComp.m_state.m_department.GetEntity() != department)
                    {
                        continue;
                    }
                    // The home room's type must equal type exactly. Fired doctors are rejected
                    // even when their home room still has that type.
                    if (employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type &&
                        !employeeComp.IsFired())
                    {
                        // IsFree(patient) is called only when hasToBeFree is set, so with the
                        // default false a busy doctor can be returned.
                        if (!hasToBeFree || behaviorComp.IsFree(patient))
                        {
                            if (role == null || employeeComp.HasRole(role))
                            {
                                // minLevel defaults to 0, which accepts any level. The first
                                // character in m_characters order that clears every filter is
                                // returned at once, so character order decides among several equal
                                // matches.
                                if (employeeComp.m_state.m_level >= minLevel)
                                {
                                    return ent;
                                }
                            }
                        }
                    }

                }


            }

            // Reached when no character passes every filter, including when m_characters is empty.
            return null;
        }

        /// <summary>
        /// Same filters as FindDoctorAssignedToARoomType, but it collects every match and also
        /// excludes doctors due for training. It returns an empty list when nobody matches.
        /// </summary>
        public List<EntityIDPointer<Entity>> FindDoctorsAssignedToARoomType(GameDBRoomType type, Entity patient, bool hasToBeFree=false, Department department = null, GameDBEmployeeRole role = null, int minLevel = 0)
        {
            // A new list is created on every call, so the caller owns the result and it is never
            // shared with other searches.
            List<EntityIDPointer<Entity>> entitiesWithSkill = new List<EntityIDPointer<Entity>>();

            foreach (EntityIDPointer<Entity> entityPinter in Hospital.Instance.m_characters)
            {
                Entity ent = entityPinter.GetEntity();
                var behaviorComp = ent.GetComponent<BehaviorDoctor>();
                var employeeComp = ent.GetComponent<EmployeeComponent>();
                // Only the employee component is required at this point. Characters without
                // BehaviorDoctor are left out by the home room condition below rather than by an
                // early skip.
                if (employeeComp == null)
                {
                    continue;
                }

                // Off-shift employees are excluded whatever hasToBeFree says, as in the
                // single-result search.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift)
                {
                    continue;
                }

                // behaviorComp is tested here because the early checks above did not require it.
                if (behaviorComp != null && employeeComp.m_state.m_homeRoom != null)
                {
                    if (department != null && employeeComp.m_state.m_department.GetEntity() != department)
                    {
                        continue;
                    }
                    // Unlike FindDoctorAssignedToARoomType, doctors for whom ShouldGoToTraining is
                    // true are left out. There is also no surgery-staff exclusion for the
                    // examination/treatment role.
                    if (employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type &&
                        !employeeComp.IsFired() && !employeeComp.ShouldGoToTraining())
                    {
                        if (!hasToBeFree || behaviorComp.IsFree(patient))
                        {
                            if (role == null || employeeComp.HasRole(role))
                            {
                                if (employeeComp.m_state.m_level >= minLevel)
                                {
                                    // Matches are appended in m_characters order. When nothing
                                    // matches, the returned list is empty, not null.
                                    entitiesWithSkill.Add(ent);
                                }
                                
                            }
                        }
                    }

                }


            }

            return entitiesWithSkill;
        }

        /// <summary>
        /// Searches only the department's m_doctors list. A candidate must not already be in the
        /// scene, must not be due for training, must not be fired, must hold one of the
        /// qualifications in a non-null skill set, and must carry role when one is given. After
        /// that, the neighbouring-room mode or the exact-room mode below picks the result. Returns
        /// null when nobody qualifies.
        /// </summary>
        public Entity FindClosestDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, Room room, Vector2i position, int floorIndex, ProcedureScene scene=null, bool hasToBeFree = false, Entity patient=null, GameDBEmployeeRole role = null)
        {
            Entity ret = null;
            // closest starts at int.MaxValue, so in the exact-room mode the first distance below
            // it becomes the current best.
            int closest = int.MaxValue;
            // With no room, or a waiting room, the search takes the first qualifying doctor whose
            // valid home room is near the given room. Otherwise it takes the nearest doctor whose
            // home room is exactly that room.
            bool onlyConsiderNeighbouringRooms = room == null || room.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");

            // Home rooms of this type are excluded in the neighbouring-room mode. The exact-room
            // mode does not test for it.
            GameDBRoomType onCallRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");

            // department is dereferenced directly, so a null department throws instead of
            // searching the whole hospital.
            foreach (EntityIDPointer<Entity> entityPinter in department.m_departmentPersistentData.m_doctors)
            {
                Entity ent = entityPinter.GetEntity();
                var behaviorComp = ent.GetComponent<BehaviorDoctor>();
                var employeeComp = ent.GetComponent<EmployeeComponent>();

                // Doctors on another shift are skipped only when a free doctor is required.
                // Otherwise off-shift doctors remain candidates.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift && hasToBeFree)
                {
                    continue;
                }

                // IsDoctorSelectedAlready returns false for a null scene, so without a scene no
                // doctor is excluded here. Training is checked in the same step, before skills and
                // rooms.
                if (IsDoctorSelectedAlready(scene, ent) || employeeComp.ShouldGoToTraining())
                {
                    continue;
                }
                
                // A null skill set rejects the doctor even when qualifications is null and any
                // skill would do. Fired doctors are rejected at the same point.
                if (employeeComp.m_state.m_skillSet != null  && !employeeComp.IsFired())
				{
                    bool hasRequiredSkill = false;
                    // A null qualifications array accepts any skill set, while an empty array
                    // accepts nobody. A single matching skill is enough.
                    if (qualifications == null)
                    {
                        hasRequiredSkill = true;
                    }
                    else
                    {
                        foreach(var qualification in qualifications)
                        {
                            if (employeeComp.HasSkill(qualification.Entry))
                            {
                                hasRequiredSkill = true;
                                break;
                            }
                        }
                    }

					if (hasRequiredSkill)
					{

                        // A null role accepts every doctor. Otherwise HasRole must pass before
                        // either room mode is tried.
                        if (role == null || employeeComp.HasRole(role))
                        {

                            if (onlyConsiderNeighbouringRooms)
                            {
                                // The home room must exist, and its type must not be the on-call
                                // room type fetched above.
                                if (employeeComp.m_state.m_homeRoom != null && employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry != onCallRoom)
                                {
                                    if (!hasToBeFree || behaviorComp.IsFree(patient))
                                    {

                                        // Here the home room's validity must equal RoomValidity.OK
                                        // exactly. A room flagged MISSING_STAFF, or with any other
                                        // flag, is passed over in this mode.
                                        if (employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK)
                                        {

                                            // With room null, any valid home room is accepted.
                                            // Otherwise the doctor's home room must appear in the
                                            // target room's m_nearbyRooms, and position and
                                            // floorIndex play no part in this mode.
                                            if (room == null || room.m_roomPersistentData.m_nearbyRooms.Contains(employeeComp.m_state.m_homeRoom.GetEntity()))
                                            {
                                                ret = ent;
                                                // In the neighbouring-room mode the first match wins
                                                // and distance is not considered, so the result
                                                // follows the order of m_doctors.
                                                break;
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // In the exact-room mode freeness is tested before the room match,
                                // so IsFree can be called for a doctor whose room is then
                                // rejected.
                                if (!hasToBeFree || behaviorComp.IsFree(patient))
                                {

                                    // room is not null in this branch, because a null room selects
                                    // the neighbouring mode. The doctor's home room must therefore
                                    // be room itself.
                                    if (room == null || employeeComp.m_state.m_homeRoom == room)
                                    {
                                        // HasValidHomeRoom is used here in place of the explicit
                                        // RoomValidity.OK test of the other mode.
                                        if (employeeComp.HasValidHomeRoom())
                                        {
                                            // Example: search on floor 3 and a doctor on floor 1
                                            // at a tile offset of (6,8). floorDifference = 2 * 100
                                            // = 200, and the distance below is 36 + 64 + 200 * 200
                                            // = 40100.
                                            int floorDifference = System.Math.Abs(floorIndex - ent.GetComponent<WalkComponent>().Floor.m_floorIndex) * FLOOR_DISTANCE_FACTOR;
                                            // Squared tile distance plus the squared floor
                                            // penalty. Squaring keeps both terms on one scale, and
                                            // only the ordering matters.
                                            int distance = (ent.GetComponent<WalkComponent>().GetCurrentTile() - position).LengthSquared() + floorDifference * floorDifference;
                                            // Strict less-than keeps the earlier doctor in
                                            // m_doctors when two are equally far away.
                                            if (distance < closest)
                                            {
                                                ret = ent;
                                                closest = distance;
                                            }
                                        }
                                    }
                                }                                
                            }
                        }
					}
				}
			}

			// Null when no candidate matched in either mode.
			return ret;
		}

        /// <summary>
        /// Collects every matching clinic doctor whose home room is valid and nearby, then returns
        /// a random one among those whose room has the lowest workload level. Returns null when
        /// nobody matches.
        /// </summary>
        public Entity FindRandomClinicDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, Room room, ProcedureScene scene = null, bool hasToBeFree = false, Entity patient = null, GameDBEmployeeRole role = null)
        {

            // Looked up once per call and compared with each home room type to leave out on-call
            // rooms.
            GameDBRoomType onCallRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");

           

            // The level starts at CRITICAL and only moves down. A candidate whose room is already
            // at CRITICAL still stays in the list when nothing lower exists.
            WorkloadLevel lowestAvailableLevel = WorkloadLevel.CRITICAL;
            // sm_queryCharacters is the static list shared with the lowest-workload lab specialist
            // and janitor searches. Clearing it first drops what the previous search left. The
            // entity returned below stays in the list until the next such search clears it.
            sm_queryCharacters.Clear();
            // As in the closest-doctor search, only the department's m_doctors is scanned, and
            // department must not be null.
            foreach (EntityIDPointer<Entity> entityPinter in department.m_departmentPersistentData.m_doctors)
            {
                Entity ent = entityPinter.GetEntity();
                var behaviorComp = ent.GetComponent<BehaviorDoctor>();
                var employeeComp = ent.GetComponent<EmployeeComponent>();

                // Off-shift doctors are dropped only when hasToBeFree is set. Without it, a doctor
                // of the other shift can be picked.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift && hasToBeFree)
                {
                    continue;
                }

                // Doctors already in the scene or due for training are skipped. A null scene
                // excludes nobody.
                if (IsDoctorSelectedAlready(scene, ent) || employeeComp.ShouldGoToTraining())
                {
                    continue;
                }

                if (employeeComp.m_state.m_skillSet != null && !employeeComp.IsFired())
                {
                    bool hasRequiredSkill = false;
                    if (qualifications == null)
                    {
                        hasRequiredSkill = true;
                    }
                    else
                    {
                        foreach (var qualification in qualifications)
                        {
                            if (employeeComp.HasSkill(qualification.Entry))
                            {
                                hasRequiredSkill = true;
                                break;
                            }
                        }
                    }

                    if (hasRequiredSkill)
                    {
                        if (role == null || employeeComp.HasRole(role))
                        {
                            // The filters from here on mirror the neighbouring-room mode of
                            // FindClosestDoctorWithQualification: a home room that is not an
                            // on-call room, freeness when required, validity exactly OK, and
                            // membership in the target room's m_nearbyRooms when a room is given.
                            if (employeeComp.m_state.m_homeRoom != null && employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry != onCallRoom)
                            {
                                Room doctorRoom = employeeComp.m_state.m_homeRoom.GetEntity();
                                if (!hasToBeFree || behaviorComp.IsFree(patient))
                                {
                                    if (doctorRoom.m_roomPersistentData.m_valid == RoomValidity.OK)
                                    {

                                        if (room == null || room.m_roomPersistentData.m_nearbyRooms.Contains(doctorRoom))
                                        {
                                            // Each candidate is added and may lower
                                            // lowestAvailableLevel in the same step. After the
                                            // loop, the level is the minimum over every candidate
                                            // in the list.
                                            sm_queryCharacters.Add(ent);

                                            // Shift value 0 reads the day workload and any other
                                            // value reads the night workload. This must match how
                                            // GetWorkloadLevel is fed in the filtering loop below,
                                            // or the two passes would compare different
                                            // percentages.
                                            float percent = (float)DayTime.Instance.GetShift() == 0 ? doctorRoom.GetWorkloadDayPercent() : doctorRoom.GetWorkloadNightPercent();

                                            // Levels are compared by their enum order, and the
                                            // smaller one replaces lowestAvailableLevel.
                                            WorkloadLevel surgroomLevel = doctorRoom.GetWorkloadLevel(percent);

                                            if (lowestAvailableLevel > surgroomLevel)
                                            {
                                                lowestAvailableLevel = surgroomLevel;
                                            }
                                                
                                        }
                                    }
                                }

                            }
                        }

                    }
                }
            }

            // No doctor passed the filters, so there is nothing to rank.
            if (sm_queryCharacters.Count == 0)
            {
                return null;
            }

            // Second pass: with the lowest workload level known, drop every candidate above it.
            // The index only advances when nothing is removed, so no entry is skipped after
            // RemoveAt shifts the list.
            for (int i = 0; i < sm_queryCharacters.Count;)
            {
                // Example: candidates A, B and C have rooms at CRITICAL, L and L, where L is some
                // lower level, so lowestAvailableLevel is L. At i = 0, A is removed and B moves to
                // index 0. B is checked next without advancing i, and B and C remain.
                Room doctorRoom = sm_queryCharacters[i].GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                // Workload is recomputed from the same room with the same shift rule as in the
                // first pass, so a candidate's level matches what it contributed to the minimum.
                float percent = (float)DayTime.Instance.GetShift() == 0 ? doctorRoom.GetWorkloadDayPercent() : doctorRoom.GetWorkloadNightPercent();

                WorkloadLevel doctorRoomLevel = doctorRoom.GetWorkloadLevel(percent);

                if (doctorRoomLevel > lowestAvailableLevel)
                {
                    sm_queryCharacters.RemoveAt(i);
                }
                else
                {
                    ++i;
                }

            }

            if (sm_queryCharacters.Count == 0)
            {
                return null;
            }

            // Random.Range with int bounds excludes the upper bound, so this picks evenly among
            // the candidates tied at the lowest workload level.
            return sm_queryCharacters[UnityEngine.Random.Range(0, sm_queryCharacters.Count)];
        }

        /// <summary>
        /// Tag variant: the doctor's home room type must carry at least one of roomTags. A doctor
        /// without a home room type never matches. The nearest doctor by squared distance plus
        /// floor penalty wins.
        /// </summary>
        public Entity FindClosestDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, string[] roomTags, Vector2i position, int floorIndex, ProcedureScene scene = null, bool hasToBeFree = false, Entity patient = null, GameDBEmployeeRole role = null)
        {
            // ret stays null and closest stays at int.MaxValue until a candidate passes every
            // filter.
            Entity ret = null;
            int closest = int.MaxValue;
            

            // The same four roles as in FindDoctorAssignedToARoomType are fetched by ID on each
            // call and drive the same surgery-staff exclusion.
            GameDBEmployeeRole METempleHead = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
            GameDBEmployeeRole METempel = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ANESTHESIOLOGY");
            GameDBEmployeeRole MEAssTempel = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ASSIST");
            GameDBEmployeeRole METherapy = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");
            // Only the department's m_doctors is searched, and department must not be null.
            foreach (EntityIDPointer<Entity> entityPinter in department.m_departmentPersistentData.m_doctors)
            {
                Entity ent = entityPinter.GetEntity();
                var behaviorComp = ent.GetComponent<BehaviorDoctor>();
                var employeeComp = ent.GetComponent<EmployeeComponent>();

                // Off-shift doctors remain candidates unless hasToBeFree is set.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift && hasToBeFree)
                {
                    continue;
                }

                // Only the scene is checked here. Unlike the room variant, this search does not
                // exclude doctors due for training.
                if (IsDoctorSelectedAlready(scene, ent))
                {
                    continue;
                }

                // dep is the doctor's own department, used only for the surgery-staff test.
                Department dep = ent.GetComponent<BehaviorDoctor>().GetDepartment();

                

                // Same surgery-staff rule as in FindDoctorAssignedToARoomType. It is evaluated for
                // every doctor, even when the exclusion below cannot apply.
                bool isSurgeryStaff = (employeeComp.HasRole(METempleHead) || employeeComp.HasRole(METempel) || employeeComp.HasRole(MEAssTempel)) &&
                    ((dep.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && employeeComp.m_state.m_shift == Shift.DAY) ||
                    (dep.m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight && employeeComp.m_state.m_shift == Shift.NIGHT))
                    && !employeeComp.IsIdleEmployee() && (dep.HasWaitingSurgery() || dep.HasAnyCriticalSurgeryScheduled())
                    && !ent.GetComponent<EmployeeComponent>().IsClinicEmployee();
                
                // The exclusion needs all three conditions: freeness required, the requested role
                // equal to the examination/treatment role, and the doctor tied up with surgery.
                if (hasToBeFree && role == METherapy && isSurgeryStaff)
                {
                    continue;
                }

                bool hasValidRoomType = false;
                

                // When GetHomeRoomType yields null, the tag loop is skipped, hasValidRoomType
                // stays false and the doctor is rejected below.
                GameDBRoomType doctorRoomType = employeeComp.GetHomeRoomType();
                if (doctorRoomType != null)
                {
                    // Any one tag is enough, and an empty roomTags array rejects everyone.
                    foreach (string tag in roomTags)
                    {
                        if (doctorRoomType.HasTag(tag))
                        {
                            hasValidRoomType = true;
                            break;
                        }

                    }
                }

                // Room-type tags are checked before skills, so doctors in the wrong kind of room
                // are dropped without any skill lookups.
                if (!hasValidRoomType)
                {
                    continue;
                }

                // A null skill set or a fired doctor ends consideration here. The qualification
                // rule that follows is the same as in the room variant.
                if (employeeComp.m_state.m_skillSet != null && !employeeComp.IsFired())
                {
                    bool hasRequiredSkill = false;
                    if (qualifications == null)
                    {
                        hasRequiredSkill = true;
                    }
                    else
                    {
                        foreach (var qualification in qualifications)
                        {
                            if (employeeComp.HasSkill(qualification.Entry))
                            {
                                hasRequiredSkill = true;
                                break;
                            }
                        }
                    }

                    if (hasRequiredSkill)
                    {

                        // The remaining filters run in this order: freeness, valid home room,
                        // role. A failure at any step leaves the doctor out without affecting the
                        // others.
                        if (!hasToBeFree || behaviorComp.IsFree(patient))
                        {

                            if (employeeComp.HasValidHomeRoom())
                            {

                                if (role == null || employeeComp.HasRole(role))
                                {
                                    // Same squared tile distance plus squared floor penalty as the
                                    // room variant. A doctor one floor up or down beats a
                                    // same-floor doctor only when that one is roughly 100 tiles or
                                    // more away.
                                    int floorDifference = System.Math.Abs(floorIndex - ent.GetComponent<WalkComponent>().Floor.m_floorIndex) * FLOOR_DISTANCE_FACTOR;
                                    int distance = (ent.GetComponent<WalkComponent>().GetCurrentTile() - position).LengthSquared() + floorDifference * floorDifference;
                                    // Ties keep the doctor that comes first in m_doctors.
                                    if (distance < closest)
                                    {
                                        ret = ent;
                                        closest = distance;
                                    }
                                }
                            }


                        }
                    }
                }
            }

            // Null when nobody passed.
            return ret;
        }

        /// <summary>
        /// Shortcut that forces hasToBeFree to true, so off-shift and busy nurses are skipped.
        /// </summary>
        public Entity FindClosestFreeNurseWithQualification(GameDBSkill qualification, Department department, GameDBRoomType roomType, Vector2i position, int floorIndex, ProcedureScene scene, GameDBEmployeeRole role=null)
        {
            return FindClosestNurseWithQualification(qualification, department, roomType, position, floorIndex, scene, true, role);
        }

        /// <summary>
        /// Picks the nearest nurse with the skill and role whose home room has exactly roomType.
        /// Ties keep the earlier nurse in m_nurses.
        /// </summary>
        public Entity FindClosestNurseWithQualification(GameDBSkill qualification, Department department, GameDBRoomType roomType, Vector2i position, int floorIndex, ProcedureScene scene = null, bool hasToBeFree = false, GameDBEmployeeRole role=null)
		{
			Entity ret = null;
			int closest = int.MaxValue;
            
			// Only the department's m_nurses is searched, and department must not be null.
			foreach (EntityIDPointer<Entity> entityPinter in department.m_departmentPersistentData.m_nurses)
			{
				Entity ent = entityPinter.GetEntity();
                // BehaviorNurse is used for the freeness test, which takes no patient argument
                // here.
                var behaviorComp = ent.GetComponent<BehaviorNurse>();
                var employeeComp = ent.GetComponent<EmployeeComponent>();

                if (employeeComp == null) {
                    return null;
                }

                // Off-shift nurses remain candidates unless a free nurse is required.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift && hasToBeFree)
                {
                    continue;
                }

                // IsNurseSelectedAlready returns false for a null scene, so without a scene no
                // nurse is excluded.
                if (IsNurseSelectedAlready(scene, ent))
                {
                    continue;
                }

                // qualification is a single skill that must be present. A null skill set rejects
                // the nurse.
                if (employeeComp.m_state.m_skillSet != null && employeeComp.HasSkill(qualification))
				{
                    // Role is tested before freeness, and a null role accepts everyone.
                    if (role == null || employeeComp.HasRole(role))
                    {
                        if (!hasToBeFree || behaviorComp.IsFree())
                        {

                            // The home room type is compared with roomType by equality, and fired
                            // nurses are rejected in the same test.
                            if (employeeComp.GetHomeRoomType() == roomType && !employeeComp.IsFired())
                            {
                                // Example: a nurse on the caller's floor at offset (2,-3) scores 4
                                // + 9 + 0 = 13. A nurse on the floor directly above at the same
                                // tile scores 0 + 0 + 10000 and loses.
                                int floorDifference = System.Math.Abs(floorIndex - ent.GetComponent<WalkComponent>().Floor.m_floorIndex) * FLOOR_DISTANCE_FACTOR;

                                int distance = (ent.GetComponent<WalkComponent>().GetCurrentTile() - position).LengthSquared() + floorDifference * floorDifference;
                                if (distance < closest)
                                {
                                    ret = ent;
                                    closest = distance;
                                }

                            }

                        }
					}
				}
			}

			// Null when no nurse passed.
			return ret;
		}

		/// <summary>
		/// Searches one department, or all departments when none is given, and returns the first
		/// on-shift, non-training, non-fired nurse whose home room has the type.
		/// </summary>
		public Entity FindNurseAssignedToARoomType(GameDBRoomType type,  bool hasToBeFree=false, Department department = null, GameDBEmployeeRole role=null, GameDBSkill skill = null)
		{
            // The static department list is refilled on every call. With department given it holds
            // that one department; otherwise it holds every department in hospital order.
            m_queryDepartments.Clear();

            if (department != null)
            {
                m_queryDepartments.Add(department);
            }
            else
            {
                m_queryDepartments.AddRange(Hospital.Instance.m_departments);
            }


            // Departments are walked in list order and nurses in m_nurses order, so the first
            // qualifying nurse overall is returned.
            foreach (Department itDepartment in m_queryDepartments)
            {
                List<EntityIDPointer<Entity>> pool = itDepartment.m_departmentPersistentData.m_nurses;

                foreach (EntityIDPointer<Entity> ptr in pool)
                {
                    Entity ent = ptr.GetEntity();
                    var behaviorComp = ent.GetComponent<BehaviorNurse>();
                    var employeeComp = ent.GetComponent<EmployeeComponent>();


                    if (employeeComp == null)
                    {
                        continue;
                    }

                    // Off-shift nurses are skipped in this search whatever hasToBeFree says.
                    if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift)
                    {
                        continue;
                    }

                    // Nurses in the Training state are skipped before any room test.
                    if (ent.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.Training)
                    {
                        continue;
                    }

                    // A nurse with no home room cannot match, so the loop moves on to the next
                    // entry.
                    if (employeeComp.m_state.m_homeRoom != null)
                    {
                        // With a department given, a nurse listed there but assigned to another
                        // department through m_department is still skipped.
                        if (department != null && employeeComp.m_state.m_department.GetEntity() != department)
                        {
                            continue;
                        }

                        // The home room type must equal type, and the nurse must not be fired.
                        if (employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type &&
                            !employeeComp.IsFired())
                        {

                            // IsFree takes no patient argument here.
                            if (!hasToBeFree || behaviorComp.IsFree())
                            {

                                // The role and skill checks come after freeness, and they use
                                // continue, so a free nurse without the role simply lets the
                                // search move on.
                                if (role != null && !employeeComp.HasRole(role))
                                {
                                    continue;
                                }
                                if (skill != null && !employeeComp.m_state.m_skillSet.HasSkill(skill))
                                {
                                    continue;
                                }

                                // The first nurse to clear every test ends the search across all
                                // departments.
                                return ent;
                            }
                        }
                    }

                }
            }

			// Null when no department holds a matching nurse.
			return null;
		}

		/// <summary>
		/// Returns the first lab specialist with the skill, optional role and home room type.
		/// Shift.ANY matches every shift, and freeness is tested only when hasToBeFree is set.
		/// </summary>
		public Entity FindLabSpecialistAssingedToARoomType(Entity patient, Department department, GameDBRoomType type, GameDBSkill skill, GameDBEmployeeRole role, bool hasToBeFree, Shift shift)
		{
			// The pool is the department's m_labSpecialists, searched in list order. department
			// must not be null.
			List<EntityIDPointer<Entity>> pool = department.m_departmentPersistentData.m_labSpecialists;
			foreach(EntityIDPointer<Entity> ptr in pool)
			{
				Entity ent = ptr.GetEntity();


                EmployeeComponent employee = ent.GetComponent<EmployeeComponent>();

                // Entries without an employee component are skipped.
                if (employee == null)
                {
                    continue;
                }

                // skill is required and passed straight to HasSkill. A specialist without it is
                // skipped.
                if (!employee.HasSkill(skill))
                {
                    continue;
                }

                // A null role accepts any specialist.
                if (role != null && !employee.HasRole(role)) {
					continue;
				}

                // The home room must exist, its type must equal type exactly, and the specialist
                // must not be fired.
                if (employee.m_state.m_homeRoom != null &&
                    employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type &&
                    !employee.IsFired())
                    {
						// The shift comes from the caller, not from DayTime, so a shift other than
						// the current one can be searched. Shift.ANY accepts every shift.
						if (shift == employee.m_state.m_shift || shift == Shift.ANY)
						{
							// Without the freeness requirement, the first match is returned at
							// once.
							if (!hasToBeFree)
							{
								return ent;
							}

							// A busy specialist is passed over and the scan continues with the
							// next one. IsFree receives the patient.
							if (ent.GetComponent<BehaviorLabSpecialist>().IsFree(patient))
							{
								return ent;
							}
						}
					}
			}

			// Null when no specialist matched.
			return null;
		}

        /// <summary>
        /// Tag form of FindLabSpecialistAssingedToARoomType: the home room type must carry tag
        /// instead of being equal to a type. The skill, fired, caller-supplied shift and freeness
        /// rules are the same, and the first match in m_labSpecialists is returned.
        /// </summary>
        public Entity FindLabSpecialistAssingedToARoomTag(Entity patient, Department department, string tag, GameDBSkill skill, GameDBEmployeeRole role, bool hasToBeFree, Shift shift)
        {
            List<EntityIDPointer<Entity>> pool = department.m_departmentPersistentData.m_labSpecialists;
            foreach (EntityIDPointer<Entity> ptr in pool)
            {
                Entity ent = ptr.GetEntity();


                EmployeeComponent employee = ent.GetComponent<EmployeeComponent>();

                if (employee == null)
                {
                    continue;
                }

                if (!employee.HasSkill(skill))
                {
                    continue;
                }

                // Unlike the type variant, role is checked here without a null guard.
                if (!employee.HasRole(role))
                {
                    continue;
                }

                // The home room's type must carry tag, and the specialist must not be fired.
                if (employee.m_state.m_homeRoom != null &&
                    employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(tag) &&
                    !employee.IsFired())
                {
                    // Shift.ANY accepts every shift. Otherwise the specialist's shift must equal
                    // the argument.
                    if (shift == employee.m_state.m_shift || shift == Shift.ANY)
                    {
                        if (!hasToBeFree)
                        {
                            return ent;
                        }

                        if (ent.GetComponent<BehaviorLabSpecialist>().IsFree(patient))
                        {
                            return ent;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lowest-workload variant for lab specialists: it gathers all matches, keeps those whose
        /// home room has the lowest workload level, and picks one at random.
        /// </summary>
        public Entity FindLabSpecialistAssingedToARoomTagLowestWorkload(Entity patient, Department department, string tag, GameDBSkill skill, GameDBEmployeeRole role, bool hasToBeFree, Shift shift)
        {
            // Clears the shared static list before gathering. The entity returned below stays in
            // it until the next search clears it.
            sm_queryCharacters.Clear();

            // Starts at CRITICAL and only moves down as candidates are found.
            WorkloadLevel lowestAvailableLevel = WorkloadLevel.CRITICAL;

            // Candidates come from the department's m_labSpecialists in list order.
            List<EntityIDPointer<Entity>> pool = department.m_departmentPersistentData.m_labSpecialists;
            foreach (EntityIDPointer<Entity> ptr in pool)
            {
                Entity ent = ptr.GetEntity();
                



                EmployeeComponent employee = ent.GetComponent<EmployeeComponent>();

                if (employee == null)
                {
                    continue;
                }

                // skill is required.
                if (!employee.HasSkill(skill))
                {
                    continue;
                }

                // In this variant a null role accepts any specialist.
                if (role != null && !employee.HasRole(role))
                {
                    continue;
                }


                // The home room must exist and carry tag, and the specialist must not be fired.
                if (employee.m_state.m_homeRoom != null &&
                    employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(tag) &&
                    !employee.IsFired())
                {
                    // The caller's shift decides eligibility, and Shift.ANY accepts all shifts.
                    if (shift == employee.m_state.m_shift || shift == Shift.ANY)
                    {
                        // Candidates are gathered only when they are free, or when freeness is not
                        // required.
                        if (!hasToBeFree || ent.GetComponent<BehaviorLabSpecialist>().IsFree(patient))
                        {
                            sm_queryCharacters.Add(ent);

                            // The workload percentage follows the current DayTime shift, not the
                            // shift argument. With Shift.ANY, all candidates are ranked by the
                            // current shift's load.
                            float percent = (float)DayTime.Instance.GetShift() == 0 ? employee.m_state.m_homeRoom.GetEntity().GetWorkloadDayPercent() : employee.m_state.m_homeRoom.GetEntity().GetWorkloadNightPercent();

                            WorkloadLevel surgroomLevel = employee.m_state.m_homeRoom.GetEntity().GetWorkloadLevel(percent);
                            
                            if (lowestAvailableLevel > surgroomLevel)
                            {
                                lowestAvailableLevel = surgroomLevel;
                            }

                            sm_queryCharacters.Add(ent);
                        }
                    }
                }
            }

           

            // No candidate passed the filters.
            if (sm_queryCharacters.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < sm_queryCharacters.Count;)
            {
                // Same pruning as in FindRandomClinicDoctorWithQualification: entries whose home
                // room level is above the minimum are removed, and i advances only when an entry
                // is kept.
                Room doctorRoom = sm_queryCharacters[i].GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                float percent = (float)DayTime.Instance.GetShift() == 0 ? doctorRoom.GetWorkloadDayPercent() : doctorRoom.GetWorkloadNightPercent();

                WorkloadLevel doctorRoomLevel = doctorRoom.GetWorkloadLevel(percent);

                if (doctorRoomLevel > lowestAvailableLevel)
                {
                    sm_queryCharacters.RemoveAt(i);
                }
                else
                {
                    ++i;
                }

            }

            if (sm_queryCharacters.Count == 0)
            {
                return null;
            }

            // Random.Range with int bounds picks an index from 0 to Count - 1 among the remaining
            // entries.
            return sm_queryCharacters[UnityEngine.Random.Range(0, sm_queryCharacters.Count)];
        }

        /// <summary>
        /// Lab specialist bound to this exact room and on the current shift. The first match is
        /// returned.
        /// </summary>
        public Entity FindLabSpecialistAssingedToRoom(Department department, Room room, bool hasToBeFree = false)
		{
			// Searches m_labSpecialists in list order, and department must not be null.
			List<EntityIDPointer<Entity>> pool = department.m_departmentPersistentData.m_labSpecialists;
			foreach(EntityIDPointer<Entity> ptr in pool)
			{
				Entity ent = ptr.GetEntity();
                EmployeeComponent employee = ent.GetComponent<EmployeeComponent>();

                if (employee == null)
                {
                    continue;
                }

                // The home room must be room itself, the specialist must not be fired, and the
                // specialist must be on the current DayTime shift. No skill or role is checked.
                if (employee.m_state.m_homeRoom != null && employee.m_state.m_homeRoom == room
                    &&!employee.IsFired()
                    &&  DayTime.Instance.GetShift() == employee.m_state.m_shift)
				{
					// Without the freeness requirement, the first such specialist is returned.
					if (!hasToBeFree)
					{
						return ent;
					}

					// IsFree is called without a patient here. A busy specialist lets the scan
					// continue.
					if (ent.GetComponent<BehaviorLabSpecialist>().IsFree())
					{
						return ent;
					}
				}
			}

			// Null when nobody is bound to the room or all such specialists are busy.
			return null;
		}

        /// <summary>
        /// Janitors come from m_civilianEmployees. The first one with the skill, role and room type
        /// on a matching shift is returned.
        /// </summary>
        public Entity FindJanitorAssignedToARoomType(Entity patient, Department department, GameDBRoomType type, GameDBSkill skill, GameDBEmployeeRole role, bool hasToBeFree, Shift shift)
        {
            // Candidates come from m_civilianEmployees and are filtered by skill, role, room type
            // and shift. BehaviorJanitor is fetched only for the freeness test.
            List<EntityIDPointer<Entity>> pool = department.m_departmentPersistentData.m_civilianEmployees;
            foreach (EntityIDPointer<Entity> ptr in pool)
            {
                Entity ent = ptr.GetEntity();


                EmployeeComponent employee = ent.GetComponent<EmployeeComponent>();

                if (employee == null)
                {
                    continue;
                }

                if (!employee.HasSkill(skill))
                {
                    continue;
                }

                // A null role accepts everyone.
                if (role != null && !employee.HasRole(role))
                {
                    continue;
                }

                // The home room must exist, its type must equal type, and the employee must not be
                // fired.
                if (employee.m_state.m_homeRoom != null &&
                    employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type &&
                    !employee.IsFired())
                {
                    // Shift.ANY accepts every shift. Otherwise the shifts must be equal.
                    if (shift == employee.m_state.m_shift || shift == Shift.ANY)
                    {
                        if (!hasToBeFree)
                        {
                            return ent;
                        }

                        // A busy janitor is passed over. IsFree receives the patient argument.
                        if (ent.GetComponent<BehaviorJanitor>().IsFree(patient))
                        {
                            return ent;
                        }
                    }
                }
            }

            // Null when nobody matched.
            return null;
        }

        /// <summary>
        /// Lowest-workload janitor search: same two-pass selection as the lab specialist variant,
        /// without a role filter.
        /// </summary>
        public Entity FindJanitorAssignedToARoomTagLowestWorkload(Entity patient, Department department, string tag, GameDBSkill skill, bool hasToBeFree, Shift shift)
        {
            // Shares and clears the same static list as the other lowest-workload searches, so it
            // must not run inside one of them.
            sm_queryCharacters.Clear();

            WorkloadLevel lowestAvailableLevel = WorkloadLevel.CRITICAL;

            // Candidates come from m_civilianEmployees in list order.
            List<EntityIDPointer<Entity>> pool = department.m_departmentPersistentData.m_civilianEmployees;
            foreach (EntityIDPointer<Entity> ptr in pool)
            {
                Entity ent = ptr.GetEntity();




                EmployeeComponent employee = ent.GetComponent<EmployeeComponent>();

                if (employee == null)
                {
                    continue;
                }

                // skill is required. This variant has no role parameter.
                if (!employee.HasSkill(skill))
                {
                    continue;
                }


                // The home room must exist and carry tag, and the employee must not be fired.
                if (employee.m_state.m_homeRoom != null &&
                    employee.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(tag) &&
                    !employee.IsFired())
                {
                    // Shift.ANY accepts every shift.
                    if (shift == employee.m_state.m_shift || shift == Shift.ANY)
                    {
                        // Freeness is tested only when required, and IsFree receives the patient.
                        if (!hasToBeFree || ent.GetComponent<BehaviorJanitor>().IsFree(patient))
                        {
                            sm_queryCharacters.Add(ent);

                            // The workload percentage follows the current DayTime shift, not the
                            // shift argument.
                            float percent = (float)DayTime.Instance.GetShift() == 0 ? employee.m_state.m_homeRoom.GetEntity().GetWorkloadDayPercent() : employee.m_state.m_homeRoom.GetEntity().GetWorkloadNightPercent();

                            WorkloadLevel surgroomLevel = employee.m_state.m_homeRoom.GetEntity().GetWorkloadLevel(percent);

                            if (lowestAvailableLevel > surgroomLevel)
                            {
                                lowestAvailableLevel = surgroomLevel;
                            }

                            sm_queryCharacters.Add(ent);
                        }
                    }
                }
            }



            // Nothing passed the filters.
            if (sm_queryCharacters.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < sm_queryCharacters.Count;)
            {
                // The second pass removes entries whose home room level is above the minimum. i
                // advances only when an entry is kept.
                Room doctorRoom = sm_queryCharacters[i].GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                float percent = (float)DayTime.Instance.GetShift() == 0 ? doctorRoom.GetWorkloadDayPercent() : doctorRoom.GetWorkloadNightPercent();

                WorkloadLevel doctorRoomLevel = doctorRoom.GetWorkloadLevel(percent);

                if (doctorRoomLevel > lowestAvailableLevel)
                {
                    sm_queryCharacters.RemoveAt(i);
                }
                else
                {
                    ++i;
                }

            }

            if (sm_queryCharacters.Count == 0)
            {
                return null;
            }

            // Random.Range with int bounds returns an index from 0 to Count - 1.
            return sm_queryCharacters[UnityEngine.Random.Range(0, sm_queryCharacters.Count)];
        }

        /// <summary>
        /// Returns the first on-shift, non-fired janitor whose home room is this exact room. The
        /// visitor is passed to IsFree only when freeness is required.
        /// </summary>
        public Entity FindJanitorAssignedAssignedToRoom(Entity visitor, Department department, Room room, bool hasToBeFree = false)
        {
            // Searches m_civilianEmployees in list order, and department must not be null.
            List<EntityIDPointer<Entity>> pool = department.m_departmentPersistentData.m_civilianEmployees;
            foreach (EntityIDPointer<Entity> ptr in pool)
            {
                Entity ent = ptr.GetEntity();
                EmployeeComponent employee = ent.GetComponent<EmployeeComponent>();

                if (employee == null)
                {
                    continue;
                }

                // The home room must be room itself, the employee must not be fired, and the
                // employee must be on the current DayTime shift. No skill or role is checked.
                if (employee.m_state.m_homeRoom != null && employee.m_state.m_homeRoom == room
                    && !employee.IsFired()
                    && DayTime.Instance.GetShift() == employee.m_state.m_shift)
                {
                    if (!hasToBeFree)
                    {
                        return ent;
                    }

                    // IsFree receives the visitor. A busy janitor lets the scan continue.
                    if (ent.GetComponent<BehaviorJanitor>().IsFree(visitor))
                    {
                        return ent;
                    }
                }
            }

            // Null when nobody is bound to room or all such janitors are busy.
            return null;
        }

        /// <summary>
        /// Any employee other than janitors and paramedics who is not already in the scene and is
        /// free for the patient. Doctors, nurses and lab specialists are each checked with their
        /// own IsFree.
        /// </summary>
        public Entity FindClosestFreeMedicalEmployee(Vector2i position, int floorIndex, ProcedureScene scene, Entity patient)
        {
            // The first reachable candidate whose distance is below int.MaxValue becomes the
            // current best.
            Entity ret = null;
            int closest = int.MaxValue;

            // Scans every hospital character without a department, shift or fired filter. Only the
            // component and scene tests below narrow the set.
            foreach (EntityIDPointer<Entity> entityPinter in Hospital.Instance.m_characters)
            {
                Entity ent = entityPinter.GetEntity();

                // scene is dereferenced unconditionally, so it must not be null. Anyone already in
                // its indistinct-employee, doctor or nurse lists is excluded.
                if (ent.GetComponent<EmployeeComponent>() != null &&
                    ent.GetComponent<BehaviorJanitor>() == null &&
                    ent.GetComponent<BehaviorParamedic>() == null &&
                    !scene.m_indistinctEmployees.Contains(ent) &&
                    !scene.m_doctors.Contains(ent) &&
                    !scene.m_nurses.Contains(ent))
                {
                    // Each behaviour's IsFree applies only when that behaviour exists. An employee
                    // with none of the three goes straight to the distance step.
                    if (ent.GetComponent<BehaviorDoctor>() != null && !ent.GetComponent<BehaviorDoctor>().IsFree(patient))
                    {
                        continue;
                    }
                    if (ent.GetComponent<BehaviorNurse>() != null && !ent.GetComponent<BehaviorNurse>().IsFree(patient))
                    {
                        continue;
                    }
                    if (ent.GetComponent<BehaviorLabSpecialist>() != null && !ent.GetComponent<BehaviorLabSpecialist>().IsFree(patient))
                    {
                        continue;
                    }
                    // Example: a path of 12 to a target two floors away adds 2 * 100 = 200, giving
                    // 212. The floor term is added linearly here, not squared.
                    int floorDifference = System.Math.Abs(floorIndex - ent.GetComponent<WalkComponent>().Floor.m_floorIndex) * FLOOR_DISTANCE_FACTOR;

                    // Path distance plus the floor penalty, not squared here. GetDistance returns
                    // -1 for an unreachable tile, and such a candidate is ignored whatever the floors.
                    float pathDistance = GridMap.GetInstance().GetDistance(ent.GetComponent<WalkComponent>().GetFloorIndex(), ent.GetComponent<WalkComponent>().GetCurrentTile(), floorIndex, position, AccessRights.STAFF);
                    // The cast drops the fractional part of the path length.
                    int distance = (int)pathDistance + floorDifference;
                    
                    // Strict less-than keeps the first character in m_characters order on ties.
                    if (pathDistance > -1 && distance < closest)
                    {
                        ret = ent;
                        closest = distance;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the first room in m_rooms with exactly this type and validity equal to OK or
        /// MISSING_STAFF, or null.
        /// </summary>
        public Room FindValidRoomWithType(GameDBRoomType type, Department department)
		{
			foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
			{
				if (roomPointer.GetEntity().m_roomPersistentData.m_roomType.Entry == type)
				{
					// Exact equality means a room with any other validity flag set, even alongside
					// MISSING_STAFF, is rejected.
					if (roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK || roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
					{
						return roomPointer.GetEntity();
					}
				}
			}

			// Null when no room of the type has acceptable validity.
			return null;
		}

        /// <summary>
        /// Returns the first room of the type whose missing-equipment bit is clear, or null when
        /// there is none.
        /// </summary>
        public Room FindEquipedRoomWithType(GameDBRoomType type, Department department)
        {
            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                if (roomPointer.GetEntity().m_roomPersistentData.m_roomType.Entry == type)
                {
                    // Bitmask test: only the missing-equipment bit matters, so rooms with other
                    // problems can still be returned.
                    if ((roomPointer.GetEntity().m_roomPersistentData.m_valid & RoomValidity.MISSING_EQUIPMENT) == 0)
                    {
                        return roomPointer.GetEntity();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first room in m_rooms whose type carries any of roomTags and whose validity
        /// equals OK or MISSING_STAFF. An empty roomTags matches nothing.
        /// </summary>
        public Room FindValidRoomWithTags(string[] roomTags, Department department)
        {
            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                bool hasValidTag = false;
                // The type entry is read for every room before any tag is tested.
                GameDBRoomType roomType = roomPointer.GetEntity().m_roomPersistentData.m_roomType.Entry;
                foreach (string s in roomTags)
                {
                    if (roomType.HasTag(s))
                    {
                        hasValidTag = true;
                        break;
                    }

                }

                // Rooms without a matching tag are skipped before validity is read.
                if (!hasValidTag)
                {
                    continue;
                }

                // Validity must equal OK or MISSING_STAFF exactly, so a combination of flags does
                // not count.
                if (roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK || roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                {
                    return roomPointer.GetEntity();
                }

            }

            return null;
        }

        /// <summary>
        /// Collecting form of FindValidRoomWithType: every match in m_rooms order, in a new list
        /// that is empty, not null, when none qualify.
        /// </summary>
        public List<Room> FindValidRoomsWithType(GameDBRoomType type, Department department)
        {
            List<Room> ret = new List<Room>();
            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                if (roomPointer.GetEntity().m_roomPersistentData.m_roomType.Entry == type)
                {
                    if (roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK || roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                    {
                        ret.Add(roomPointer.GetEntity());
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Picks the room of the given type with the lowest queue-per-chair ratio. The room must
        /// not be unassigned, closed or have uninstalled objects, and must have at least one nearby
        /// room type that accepts outpatients.
        /// </summary>
        public Room FindLeastFullRoomAroundOutpatientOffice(GameDBRoomType type, Department department)
        {
            // lowestFullness starts at float.MaxValue, so the first qualifying room is taken.
            float lowestFullness = float.MaxValue;
            Room ret = null;
            

            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                // roomData is read and fullness computed for every room. The type test comes last,
                // together with the fullness comparison.
                var roomData = roomPointer.GetEntity().m_roomPersistentData;
                // A room with no chairs counts as fullness 1. Example: 3 queued on 4 chairs gives
                // 0.75, so it beats a chairless room.
                float chairs = roomData.m_chairCount == 0 ? 1: roomData.m_characterQueue.Count/ (float)roomData.m_chairCount;
                bool nearbyAcceptsedOut = false;

                // The flag tests run only when the validity value is positive. A value of zero
                // skips them.
                if ((int)roomData.m_valid > 0)
                {
                    // Only these three flags exclude a room. A room flagged MISSING_STAFF or with
                    // missing equipment can still be chosen.
                    if ((roomData.m_valid & RoomValidity.DEPARTMENT_NOT_ASSIGNED) > 0 || (roomData.m_valid & RoomValidity.DEPARTMENT_CLOSED) > 0 || (roomData.m_valid & RoomValidity.UNINSTALLED_OBJECTS) > 0) {
                        continue;
                    }
                }

                // Every room type in the database is scanned for each room of the department. The
                // scan stops at the first outpatient-accepting type with a positive nearby count.
                foreach (GameDBRoomType roomType in Database.Instance.GetEntries<GameDBRoomType>())
                {
                    if (roomType.AcceptsOutpatients && roomData.m_nearbyRoomTypeCount.ContainsKey(roomType) && roomData.m_nearbyRoomTypeCount[roomType] > 0)
                    {
                        nearbyAcceptsedOut = true;
                        break;
                    }
                }
                // Strict less-than means ties keep the earlier room.
                if (roomData.m_roomType.Entry == type && chairs < lowestFullness && nearbyAcceptsedOut)
                {
                    ret = roomPointer.GetEntity();
                    lowestFullness = chairs;
                }
            }

            // Null when no room of the type qualifies.
            return ret;


        }

        /// <summary>
        /// Finds a room whose type carries tag, that no character has reserved, and that reports a
        /// hungry hospitalized patient for lunch when given the floor it stands on.
        /// </summary>
        public Room FindUnreservedRoomWithTagInDepartmentForLunch(Department department, string tag)
        {
            Room ret = null;



            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                var roomDat = roomPointer.GetEntity().m_roomPersistentData;

                
                // Every matching room overwrites ret, so the last matching room in m_rooms is
                // returned.
                if (roomDat.m_roomType.Entry.HasTag(tag)
                    && roomDat.m_reservedByCharacter == null 
                    && (roomPointer.GetEntity().HasHospitalizedHungryPatientForLunch(Hospital.Instance.m_floors[roomPointer.GetEntity().GetFloorIndex()]))) {
                        ret = roomPointer.GetEntity();
                }
                
            }

            // Null when no room qualifies.
            return ret;


        }
		
		 /// <summary>
		 /// Medicine form of the lunch search: the room must be tagged, unreserved, and report a
		 /// hospitalized patient due medicine on its own floor.
		 /// </summary>
		 public Room FindUnreservedRoomWithTagInDepartmentForMedicine(Department department, string tag)
        {
            Room ret = null;



            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                var roomDat = roomPointer.GetEntity().m_roomPersistentData;

                
                // As in the lunch search, each match overwrites ret, so the last qualifying room
                // in m_rooms is returned.
                if (roomDat.m_roomType.Entry.HasTag(tag)
                    && roomDat.m_reservedByCharacter == null 
                    && (roomPointer.GetEntity().HasHospitalizedPatientForMedicine(Hospital.Instance.m_floors[roomPointer.GetEntity().GetFloorIndex()]))) {
                        ret = roomPointer.GetEntity();
                }
                
            }

            return ret;


        }
        
        /// <summary>
        /// Rounds form of the lunch search. doctor is forwarded to the room's own check, and no
        /// reservation test applies.
        /// </summary>
        public Room FindRoomWithTagInDepartmentForDoctorsRounds(Department department, string tag, Entity doctor)
        {
            Room ret = null;



            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                var roomDat = roomPointer.GetEntity().m_roomPersistentData;


                // No reservation check here, unlike the lunch and medicine searches. The last
                // matching room is returned.
                if (roomDat.m_roomType.Entry.HasTag(tag)
                    && (roomPointer.GetEntity().HasHospitalizedPatientForDoctorsRounds(Hospital.Instance.m_floors[roomPointer.GetEntity().GetFloorIndex()], doctor)))
                {
                    ret = roomPointer.GetEntity();
                }

            }

            return ret;
           
        }

        /// <summary>
        /// Check-up form: a tagged room that reports a hospitalized patient due a check-up on its
        /// floor.
        /// </summary>
        public Room FindRoomWithTagInDepartmentForPatientCheckUp(Department department, string tag)
        {
            Room ret = null;



            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                var roomDat = roomPointer.GetEntity().m_roomPersistentData;


                // No reservation test applies, and the last matching room in m_rooms is returned.
                if (roomDat.m_roomType.Entry.HasTag(tag)
                    && (roomPointer.GetEntity().HasHospitalizedPatientForPatientCheckUp(Hospital.Instance.m_floors[roomPointer.GetEntity().GetFloorIndex()])))
                {
                    ret = roomPointer.GetEntity();
                }

            }

            return ret;

        }

        /// <summary>
        /// Returns the room of the type whose centre is nearest to otherRoom's centre on
        /// otherRoom's floor, or null.
        /// </summary>
        public Room FindRoomClosestToOtherRoom(GameDBRoomType type, Department department, Room otherRoom)
		{
			// shortest starts at int.MaxValue converted to float.
			float shortest = int.MaxValue;
			Room ret = null;
            // Refreshes room validity before the flags below are read.
            department.CheckBrokenRooms();


            // otherRoom itself is not excluded. If it has the type and passes the flag tests, it
            // wins with distance 0.
            foreach (EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
            {
                // Only rooms on the same floor as otherRoom can match, and the type has to match
                // exactly. The missing-equipment, inaccessible, patient-inaccessible and outdoors
                // bits must all be clear.
                if (room.GetEntity().m_roomPersistentData.m_roomType.Entry == type 
                    && (room.GetEntity().m_roomPersistentData.m_valid & RoomValidity.MISSING_EQUIPMENT) == 0
                    && (room.GetEntity().m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE) == 0
                    && (room.GetEntity().m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE_PATIENTS) == 0
                    && (room.GetEntity().m_roomPersistentData.m_valid & RoomValidity.OUTDOORS) == 0
                    && room.GetEntity().GetFloorIndex() == otherRoom.GetFloorIndex())
                {
                    // Compared by squared centre distance. The result is null when no room
                    // qualifies.
                    float dist = room.GetEntity().GetCenter().subtract(otherRoom.GetCenter()).lengthSquared();
                    // Strict less-than keeps the earlier room in m_rooms on ties.
                    if (dist < shortest)
                    {
                        ret = room.GetEntity();
                        shortest = dist;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// True when some room of the type in the department has validity equal to OUTDOORS.
        /// </summary>
        public bool IsRoomOutside(GameDBRoomType type, Department department)
        {
            foreach (EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
            {
                // Exact equality, so a room flagged OUTDOORS together with other bits does not
                // count.
                if (room.GetEntity().m_roomPersistentData.m_roomType.Entry == type && room.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OUTDOORS)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the object's stored tile and floor, with the same lack of bounds checking as the
        /// position overload.
        /// </summary>
        public Room GetRoomAt(TileObject tileObject)
        {
            return GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());
        }

        public Room GetRoomAt(Vector2i position, int floorIndex)
        {
            // No bounds check. Callers outside the floor must use GetRoomAtSafe.
            return Hospital.Instance.m_floors[floorIndex].m_roomTiles[position.m_x, position.m_y];
        }

        /// <summary>
        /// Returns null outside the floor grid and also on tiles that belong to no room, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public Room GetRoomAtSafe(Vector2i position, int floorIndex)
        {
            var floor = Hospital.Instance.m_floors[floorIndex];
            if (position.m_x < 0 || position.m_x >= floor.m_size.m_x || position.m_y < 0 || position.m_y >= floor.m_size.m_y)
            {
                return null;
            }
            return floor.m_roomTiles[position.m_x, position.m_y];
        }

        /// <summary>
        /// Bounds-checked lookup at the walker's current tile on its floor. Returns null outside
        /// the grid or outside any room.
        /// </summary>
        public Room GetRoomAt(WalkComponent walkComponent)
        {
            Floor floor = Hospital.Instance.m_floors[walkComponent.Floor.m_floorIndex];
            Vector2i pos = walkComponent.GetCurrentTile();
            if (pos.m_x < 0 || pos.m_x >= floor.m_size.m_x || pos.m_y < 0 || pos.m_y >= floor.m_size.m_y)
            {
                return null;
            }
            return floor.m_roomTiles[pos.m_x, pos.m_y];
        }

        /// <summary>
        /// Scans every tile of the room for a free, unbroken, valid object carrying all the tags.
        /// It returns the one with the shortest path from the character, or null for a null room.
        /// </summary>
        public TileObject FindClosestFreeObjectWithTags(Entity character, Entity owner, Vector2i position, Room room, string[] tags, AccessRights accessRights, bool allowObjectsWithAttachments = false, DatabaseEntryRef<GameDBRoomType>[] roomTypes = null, bool allowedOutsideOfRoom = false)
        {
			// closestDist starts at float.MaxValue, so the first acceptable distance becomes the
			// best.
			float closestDist = float.MaxValue;
			TileObject ret = null;

			// A null room is logged and yields null at once, before any floor is looked up.
			if (room == null) {
				Debug.LogWarning ("Looking for object in null room!");
				return null;
			}
			// Only the room's own floor is scanned.
			Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex ()];
			

			// x and y walk the room's bounding box inclusively, from m_positionBottom to
			// m_positionTop. IsPositionInRoom drops tiles of the box that lie outside the room.
			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x) {
				for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y) {
					if (room.IsPositionInRoom (new Vector2i (x, y))) {

						// A tile is usable when its access rights do not exceed the caller's.
						// Biohazard tiles are also allowed for patient procedures, and for
						// patients any tile whose patient accessibility is not 2 is allowed.
						if ((int)(floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [x, y]) <= (int)accessRights ||
							(floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [x, y] == AccessRights.BIOHAZARD && accessRights == AccessRights.PATIENT_PROCEDURE) ||
							(accessRights == AccessRights.PATIENT && floor.m_accessibilityPatients [x, y] != 2)) {
							// tileObjects holds the center, attachment and non-center objects of
							// this tile.
							TileObjects tileObjects = floor.m_tileObjects [x, y];

							// currentRoom is taken from the floor's room grid for this tile rather
							// than assumed to be room.
							Room currentRoom = floor.m_roomTiles [x, y];
							// DEPARTMENT_CLOSED rooms still count as valid here. Staff may also
							// use rooms that are inaccessible only to patients.
							bool roomIsValid = currentRoom == null 
													|| currentRoom.m_roomPersistentData.m_valid == RoomValidity.OK 
													|| currentRoom.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF 
													|| currentRoom.m_roomPersistentData.m_valid == RoomValidity.DEPARTMENT_CLOSED
													|| (accessRights == AccessRights.STAFF && currentRoom.m_roomPersistentData.m_valid == RoomValidity.INACCESSIBLE_PATIENTS) ;


                            // A hospitalized character may not take objects in rooms whose type
                            // accepts outpatients.
                            if (character.GetComponent<HospitalizationComponent>() != null && character.GetComponent<HospitalizationComponent>().IsHospitalized() && currentRoom != null
                                && currentRoom.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients)
                            {
                                roomIsValid = false;
                            }

                            // With roomTypes given, a tile must lie in one of those room types, or
                            // lie outside any room when allowedOutsideOfRoom is set.
                            bool allowedType = allowedOutsideOfRoom && currentRoom == null;

                            // Every listed type is compared without stopping early, and any match
                            // sets allowedType.
                            if (roomTypes != null && currentRoom != null)
                            {
                                foreach(var type in roomTypes)
                                {
                                    if (type.Entry == currentRoom.m_roomPersistentData.m_roomType.Entry)
                                    {
                                        allowedType = true;
                                    }
                                }
                            }

                            // With roomTypes null the type filter is off, and tiles outside rooms
                            // stay eligible.
                            if (roomTypes == null || allowedType)
                            {
                                // The center object must carry every tag, be unused or used by
                                // character, be unowned or owned by owner, be unbroken and valid,
                                // and sit in an acceptable room. It must also have no attachment
                                // on its tile unless attachments are allowed.
                                if (tileObjects.m_centerObject != null && tileObjects.m_centerObject.HasAllTags(tags)
                                    && (tileObjects.m_centerObject.User == null || tileObjects.m_centerObject.User == character)
                                    && (tileObjects.m_centerObject.Owner == null || tileObjects.m_centerObject.Owner == owner)
                                    && !tileObjects.m_centerObject.IsBroken() && tileObjects.m_centerObject.IsValid() && roomIsValid
                                    && (allowObjectsWithAttachments || tileObjects.m_attachmentObject == null))
                                {
                                    // A part of a composite object whose parent has an unusable
                                    // part is skipped. The continue leaves this tile's non-center
                                    // objects unchecked.
                                    if (tileObjects.m_centerObject.m_state.m_compositeParent.GetEntity() != null && tileObjects.m_centerObject.m_state.m_compositeParent.GetEntity().HasUnusablePart())
                                    {
                                        continue;
                                    }

                                    // Distance is a GridMap path query from the character's floor
                                    // and tile to this tile under accessRights, so each accepted
                                    // object costs one path lookup.
                                    float dist = GridMap.GetInstance().GetDistance(character.GetComponent<WalkComponent>().GetFloorIndex(), character.GetComponent<WalkComponent>().GetCurrentTile(), room.GetFloorIndex(), new Vector2i(x, y), accessRights);
                                    // Unreachable tiles could return 0 here if we enter the room through an outside door, i.e. for wedged ambulance doors.
                                    // Also RoomData only works if we have patient accessible walls around rooms accessed through outside doors
                                    if (dist > -1 || room != null)
                                    {
                                        // Strict less-than: on equal distances the object scanned
                                        // first wins, with x as the outer loop and y as the inner
                                        // loop.
                                        if (dist < closestDist)
                                        {
                                            ret = tileObjects.m_centerObject;
                                            closestDist = dist;
                                        }
                                    }

                                }
                                // Non-center objects are not filtered by the attachment flag or by
                                // the composite-parent check.
                                foreach (var obj in tileObjects.GetAllNonCenterObjects())
                                {
                                    // Non-center objects must pass the same tag, user, owner,
                                    // broken, valid and room tests as the center object.
                                    if (obj != null && obj.HasAllTags(tags)
                                        && (obj.User == null || obj.User == character)
                                        && (obj.Owner == null || obj.Owner == owner)
                                        && !obj.IsBroken() && obj.IsValid() && roomIsValid)
                                    {
                                        float dist = GridMap.GetInstance().GetDistance(character.GetComponent<WalkComponent>().GetFloorIndex(), character.GetComponent<WalkComponent>().GetCurrentTile(), room.GetFloorIndex(), new Vector2i(x, y), accessRights);
                                        if (dist > -1 || room != null)
                                        {
                                            // Non-center objects compete with the center object
                                            // for the same closestDist.
                                            if (dist < closestDist)
                                            {
                                                ret = obj;
                                                closestDist = dist;
                                            }
                                        }
                                    }
                                }

                            }
                        }
					}	
				}
			}

			// Null when no object in the room passed.
			return ret;
		}

		/// <summary>
		/// Picks the object carrying all tags on the room tile nearest to position by squared
		/// distance. Tiles are checked for objects only when they are closer than the best so far,
		/// and the first matching object on that tile is taken.
		/// </summary>
		public TileObject FindClosestObjectWithTags(Vector2i position, Room room, string[] tags)
		{
			// room must not be null, since its floor index is read first.
			Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
			int closestDist = int.MaxValue;
			TileObject ret = null;
			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x) {
				for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y) {
					if (room.IsPositionInRoom (new Vector2i (x, y))) {
						// Example: position (5,5) and tile (7,4) give 4 + 1 = 5.
						int dist = (x - position.m_x) * (x - position.m_x) + (y - position.m_y) * (y - position.m_y);
						if (dist < closestDist) {
							// Object state (broken, used, owned or valid) is not checked here,
							// only the tags.
							foreach (TileObject obj in floor.m_tileObjects[x, y].GetAllObjects()) {
								if (obj.HasAllTags (tags)) {
									ret = obj;
									closestDist = dist;
									// Stopping at the first tagged object keeps later objects on
									// the same tile from replacing it.
									break;
								}
							}
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns a tagged center object only if all of them in the room share one orientation. It
		/// returns null on the first mismatch, and otherwise the last one scanned.
		/// </summary>
		public TileObject FindCenterObjectWithTagSingleOrientation(Room room, string tag)
		{
			Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
			// Direction.None marks that no tagged object has been seen yet.
			Direction orientation = Direction.None;
			TileObject ret = null;
			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x) {
				for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y) {
					if (room.IsPositionInRoom (new Vector2i (x, y))) {
						TileObject obj = floor.m_tileObjects [x, y].m_centerObject;
						if (obj != null && obj.HasTag (tag)) {
							if (orientation == Direction.None) {
								orientation = obj.Orientation;
							} else {
								if (orientation != obj.Orientation) {
									return null;
								}
							}
							// Every tagged center object overwrites ret, so when all of them agree
							// the last one scanned is returned.
							ret = obj;
						}
					}
				}
			}

			// Null when no tagged center object exists, as well as on a mismatch.
			return ret;
		}

		/// <summary>
		/// Returns an empty list for a null room. allowObjectsWithAttachments only gates center
		/// objects, while attachments and corner objects are added whenever they match.
		/// </summary>
		public List<TileObject> FindAllObjectWithTags(Room room, string[] tags, AccessRights accessRights, bool allowObjectsWithAttachments = false)
        {
			List<TileObject> ret = new List<TileObject> ();
            if (room == null)
            {
                return ret;
            }
			// Only the room's own floor is scanned.
			Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x) {
				for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y) {
					// A tile counts when it is inside the room and its logistics rights do not
					// exceed accessRights. Unlike the closest-object search, there is no biohazard
					// or patient exception.
					if (room.IsPositionInRoom (new Vector2i (x, y)) && (int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [x, y] <= (int)accessRights) {
						// A center object must carry every tag and be unbroken and valid. User and
						// owner are not checked, so objects in use are listed.
						if (floor.m_tileObjects [x, y].m_centerObject != null && floor.m_tileObjects [x, y].m_centerObject.HasAllTags (tags) && !floor.m_tileObjects [x, y].m_centerObject.IsBroken () && floor.m_tileObjects [x, y].m_centerObject.IsValid ()) {
							if (allowObjectsWithAttachments || floor.m_tileObjects [x, y].m_attachmentObject == null) {
								ret.Add (floor.m_tileObjects [x, y].m_centerObject);
							}
						}

						// The attachment is listed whenever it matches, independently of the
						// center object.
						if (floor.m_tileObjects [x, y].m_attachmentObject != null && floor.m_tileObjects [x, y].m_attachmentObject.HasAllTags (tags) && !floor.m_tileObjects [x, y].m_attachmentObject.IsBroken ()  && floor.m_tileObjects [x, y].m_attachmentObject.IsValid ()) {
							ret.Add (floor.m_tileObjects [x, y].m_attachmentObject);
						}

						// The four corner slots NW, NE, SE and SW are each tested with the same
						// tag, broken and valid rules.
						if (floor.m_tileObjects [x, y].m_ObjectNW != null && floor.m_tileObjects [x, y].m_ObjectNW.HasAllTags (tags) && !floor.m_tileObjects [x, y].m_ObjectNW.IsBroken () && floor.m_tileObjects [x, y].m_ObjectNW.IsValid ()) {
							ret.Add (floor.m_tileObjects [x, y].m_ObjectNW);
						}

						if (floor.m_tileObjects [x, y].m_ObjectNE != null && floor.m_tileObjects [x, y].m_ObjectNE.HasAllTags (tags) && !floor.m_tileObjects [x, y].m_ObjectNE.IsBroken () && floor.m_tileObjects [x, y].m_ObjectNE.IsValid ()) {
							ret.Add (floor.m_tileObjects [x, y].m_ObjectNE);
						}

						if (floor.m_tileObjects [x, y].m_ObjectSE != null && floor.m_tileObjects [x, y].m_ObjectSE.HasAllTags (tags) && !floor.m_tileObjects [x, y].m_ObjectSE.IsBroken () && floor.m_tileObjects [x, y].m_ObjectSE.IsValid ()) {
							ret.Add (floor.m_tileObjects [x, y].m_ObjectSE);
						}

						if (floor.m_tileObjects [x, y].m_ObjectSW != null && floor.m_tileObjects [x, y].m_ObjectSW.HasAllTags (tags) && !floor.m_tileObjects [x, y].m_ObjectSW.IsBroken () && floor.m_tileObjects [x, y].m_ObjectSW.IsValid ()) {
							ret.Add (floor.m_tileObjects [x, y].m_ObjectSW);
						}


					}	
				}
			}

			// Objects appear in scan order, x outer and y inner, and on each tile in the order
			// center, attachment, NW, NE, SE, SW.
			return ret;
        }

        /// <summary>
        /// Searches the department's objects. On the same floor it uses path distance, and
        /// unreachable objects (-1) are skipped. Across floors it uses squared distance plus the
        /// squared floor penalty.
        /// </summary>
        public TileObject FindClosestObjectWithTag(Vector2i position, int floorIndex, Department department, string tag, AccessRights accessRights, string[] roomTags=null, bool allowedOutsideOfRoom=false, bool needsToBeFree=true, bool hospitalized = false, bool onlyComposite = false)
        {
			// closestDist starts at int.MaxValue, so the first accepted distance becomes the best.
			int closestDist = int.MaxValue;
			TileObject ret = null;
			// Only objects listed in the department's m_objects are considered, on any floor.
			foreach (EntityIDPointer<TileObject> objPointer in department.m_departmentPersistentData.m_objects) {
                TileObject obj = objPointer.GetEntity();
				// floor and animFloor refer to the same entry of m_floors, the object's own floor.
				Floor floor = Hospital.Instance.m_floors[obj.GetFloorIndex ()];
				Floor animFloor = Hospital.Instance.m_floors[obj.GetFloorIndex ()];
				// Objects with any error state are skipped before any other test.
				if (obj.m_state.m_error > 0) {
					continue;
				}
				// The logistics access rights at the object's own tile must not exceed
				// accessRights.
				if ((int)animFloor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] <= (int)accessRights) {
					// With onlyComposite set, the object must have a non-null m_compositeParent.
					if (obj.HasTag (tag) && (!onlyComposite || obj.m_state.m_compositeParent != null)) {
						int floorDifference = System.Math.Abs(floorIndex - obj.GetFloorIndex ()) * FLOOR_DISTANCE_FACTOR;

						int dist = 0;
						// Example: an object 10 path steps away on the caller's floor scores 10.
						// An object on the next floor at offset (1,0) scores 1 + 10000 = 10001.
						if (floorIndex == obj.GetFloorIndex ()) {
							dist = (int)GridMap.GetInstance ().GetDistance (floorIndex, position, obj.GetFloorIndex (), obj.m_state.m_position, accessRights);

							// Unreachable tiles could return 0 here if we enter the room through an outside door, i.e. for wedged ambulance doors.
							if (dist == -1) {
								continue;
							}

						} else {
							dist = (obj.m_state.m_position.m_x - position.m_x) * (obj.m_state.m_position.m_x - position.m_x) + (obj.m_state.m_position.m_y - position.m_y) *(obj.m_state.m_position.m_y - position.m_y) + floorDifference * floorDifference;
						}

                        
						
						// room is the room owning the object's tile, or null outside rooms.
						Room room = floor.m_roomTiles [obj.m_state.m_position.m_x, obj.m_state.m_position.m_y];

                        // Patient-inaccessible rooms are accepted only for access rights above
                        // PATIENT. Hospitalized callers cannot use objects in rooms that accept
                        // outpatients.
                        bool roomIsValid = room == null
                                                || room.m_roomPersistentData.m_valid == RoomValidity.OK
                                                || (room.m_roomPersistentData.m_valid == RoomValidity.INACCESSIBLE_PATIENTS && (int)accessRights > (int)(AccessRights.PATIENT))
                                                || room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF;
                        // hospitalized comes from the caller as a flag rather than from a
                        // character's components.
                        if (hospitalized && room != null && room.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients)
                        {
                            roomIsValid = false;
                        }

                        // allowedType starts true only for objects outside rooms when that is
                        // allowed. Room tags can also set it below.
                        bool allowedType = allowedOutsideOfRoom && room == null;

                        // Every tag is checked without an early exit, and one match is enough.
                        if (roomTags != null && room != null)
						{
							foreach(string s in roomTags)
							{
								if (room.m_roomPersistentData.m_roomType.Entry.HasTag(s))
								{
									allowedType = true;
								}
								
							}	
						}

						// With needsToBeFree false, objects with a user or owner are accepted too.
						bool notUsed = (obj.User == null && obj.Owner == null) || !needsToBeFree;
						// The unused, broken, distance, valid and room tests are combined before
						// the room tag filter.
						if (notUsed && !obj.IsBroken () && dist < closestDist && obj.IsValid () && roomIsValid) {
							if (roomTags == null || allowedType)
							{
								// For access rights other than PATIENT, the object is taken
								// without the room type test.
								if (accessRights == AccessRights.PATIENT)
								{
									// Patients also need the room type's own access rights to be
									// no higher than PATIENT.
									if (floor.m_roomTiles[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] == null || (int)floor.m_roomTiles [obj.m_state.m_position.m_x, obj.m_state.m_position.m_y].m_roomPersistentData.m_roomType.Entry.AccessRights <= (int)AccessRights.PATIENT)
									{
										ret = obj;
										closestDist = dist;
									}
								}
								else
								{
									ret = obj;
									closestDist = dist;
								}

							}
						}
					}	
				}
			}

			// Null when nothing qualified.
			return ret;
        }
	

		/// <summary>
		/// Border tiles are skipped, so objects in the outermost row and column are never returned.
		/// </summary>
		public List<TileObject> FindAllCenterObjectsWithTag(int floorIndex,  string tag)		{
			// A new list is returned, empty when nothing carries tag.
			List<TileObject> ret = new List<TileObject> ();
			
			Floor floor = Hospital.Instance.m_floors [floorIndex];

			// Running x from 1 to Size - 2 skips the outer border of the floor.
			for (int x = 1; x < floor.Size.m_x-1; ++x) {
				for (int y = 1; y < floor.Size.m_y-1; ++y) {
					// Only the tag is tested, so broken, used and owned objects are included.
					if (floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag (tag)) {
						ret.Add (floor.m_tileObjects[x, y].m_centerObject);
					}
				}
				
			}

			return ret;
		}
		

        /// <summary>
        /// Scans the whole floor except its border, checking each tile's center object first and
        /// then its attachment. It uses squared straight-line distance and returns null when
        /// nothing qualifies.
        /// </summary>
        public TileObject FindClosestCenterObjectWithTag(Vector2i position, int floorIndex, string tag, AccessRights accessRights, string[] roomTags = null, bool allowedOutsideOfRoom = false, bool needsToBeFree = true, Department preferredDepartment=null, string ignoreDepartmentForRoomTag=null)
        {
			// closestDist starts at int.MaxValue, so the first accepted object becomes the best.
			int closestDist = int.MaxValue;
			TileObject ret = null;
			// Only this one floor is scanned, so floorIndex also fixes where objects can be found.
			Floor floor = Hospital.Instance.m_floors [floorIndex];

			for (int x = 1; x < floor.Size.m_x-1; ++x) {
				for (int y = 1; y < floor.Size.m_y-1; ++y) {
					// i = 0 reads the tile's center object and i = 1 its attachment, so both slots
					// are candidates on every tile.
					for (int i = 0; i <= 1; ++i) {
						TileObject obj = i == 0 ? floor.m_tileObjects[x, y].m_centerObject : floor.m_tileObjects[x, y].m_attachmentObject;

						// The logistics access rights at the object's stored position must not
						// exceed accessRights.
						if (obj != null && (int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] <= (int)accessRights)
						{
                          

							// Example: position (3,3) and an object at (6,7) give 9 + 16 = 25.
							int dist = (obj.m_state.m_position.m_x - position.m_x) * (obj.m_state.m_position.m_x - position.m_x) + (obj.m_state.m_position.m_y - position.m_y) * (obj.m_state.m_position.m_y - position.m_y);

							Room room = floor.m_roomTiles [obj.m_state.m_position.m_x, obj.m_state.m_position.m_y];

							bool touchingObjectIsValid;
							// Inside a room, or whenever outside objects are not allowed, the room
							// must be OK or MISSING_STAFF, or patient-inaccessible with access
							// rights of at least 30. Objects outside rooms pass only when allowed.
							if (!allowedOutsideOfRoom || room != null) {
								if (room == null || (room.m_roomPersistentData.m_valid != RoomValidity.OK && room.m_roomPersistentData.m_valid != RoomValidity.MISSING_STAFF)) {
									touchingObjectIsValid = room != null && room.m_roomPersistentData.m_valid == RoomValidity.INACCESSIBLE_PATIENTS && (int)accessRights >= 30;
								} else {
									touchingObjectIsValid = true;
								}
							} else {
								touchingObjectIsValid = true;
							}

							// allowedType starts true for objects outside rooms when that is
							// allowed, and room tags can set it below.
							bool allowedType = allowedOutsideOfRoom && room == null;

							if (roomTags != null && room != null)
							{
								foreach(string s in roomTags)
								{
									if (room.m_roomPersistentData.m_roomType.Entry.HasTag(s))
									{
										allowedType = true;
									}
									
								}	
							}

							// With needsToBeFree false, objects that have a user or owner still
							// count.
							bool notUsed = (obj.User == null && obj.Owner == null) || !needsToBeFree;
							// Objects without tag are ignored, after the room tests above have
							// already run.
							if (obj.HasTag (tag)) {
								// With a preferred department, objects in rooms of other
								// departments are skipped, unless the room type carries
								// ignoreDepartmentForRoomTag.
								if (room != null && preferredDepartment != null && obj.m_state.m_department.GetEntity() != preferredDepartment && (ignoreDepartmentForRoomTag == null || !room.m_roomPersistentData.m_roomType.Entry.HasTag(ignoreDepartmentForRoomTag)))
								{
									continue;
								}

								// dist is compared before the access-rights branch, but
								// closestDist changes only when a branch accepts the object.
								if (notUsed && !obj.IsBroken () && dist < closestDist && obj.IsValid ()  && touchingObjectIsValid) {
									if (roomTags == null || allowedType)
									{
										// Only PATIENT, STAFF and STAFF_ONLY can select an object.
										// Any other access rights value leaves ret null.
										if (accessRights == AccessRights.PATIENT)
										{
											if (floor.m_roomTiles[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] == null || (int)floor.m_roomTiles [obj.m_state.m_position.m_x, obj.m_state.m_position.m_y].m_roomPersistentData.m_roomType.Entry.AccessRights <= (int)AccessRights.PATIENT)
											{
												ret = obj;
												closestDist = dist;
											}
										} else if (accessRights == AccessRights.STAFF)
										{
											ret = obj;
											closestDist = dist;
                                        } else if (accessRights == AccessRights.STAFF_ONLY)
                                        {
                                            // STAFF_ONLY requires the tile's room rights or
                                            // logistics rights to be at least STAFF_ONLY.
                                            if ((int)floor.m_roomAccessRights[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] >= (int)AccessRights.STAFF_ONLY || (int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] >= (int)AccessRights.STAFF_ONLY)
                                            {
                                                ret = obj;
                                                closestDist = dist;
                                            }
                                        }
										
									}
								}
							}	
						}
					}
				}
			}

			// Null when nothing passed.
			return ret;
        }


        /// <summary>
        /// Same filters as FindClosestCenterObjectWithTag, but distance is the real path length on
        /// the caller's floor. Path lookups run only for objects that already pass all other
        /// filters.
        /// </summary>
        public TileObject FindClosestCenterObjectWithTagShortestPath(Vector2i position, int floorIndex, string tag, AccessRights accessRights, string[] roomTags = null, bool allowedOutsideOfRoom = false, bool needsToBeFree = true, Department preferredDepartment = null, string ignoreDepartmentForRoomTag = null)
        {
            // closestDist starts at int.MaxValue.
            int closestDist = int.MaxValue;
            TileObject ret = null;
            Floor floor = Hospital.Instance.m_floors[floorIndex];

            // Skips the floor border, as FindClosestCenterObjectWithTag does.
            for (int x = 1; x < floor.Size.m_x - 1; ++x)
            {
                for (int y = 1; y < floor.Size.m_y - 1; ++y)
                {
                    for (int i = 0; i <= 1; ++i)
                    {
                        // The center object comes first and then the attachment, as in the
                        // straight-distance search.
                        TileObject obj = i == 0 ? floor.m_tileObjects[x, y].m_centerObject : floor.m_tileObjects[x, y].m_attachmentObject;

                        if (obj != null && (int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] <= (int)accessRights)
                        {
                            

                            // room is the room owning the object's tile, or null.
                            Room room = floor.m_roomTiles[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y];

                            bool touchingObjectIsValid;
                            // Same room validity rule as in the straight-distance search.
                            if (!allowedOutsideOfRoom || room != null)
                            {
                                if (room == null || (room.m_roomPersistentData.m_valid != RoomValidity.OK && room.m_roomPersistentData.m_valid != RoomValidity.MISSING_STAFF))
                                {
                                    touchingObjectIsValid = room != null && room.m_roomPersistentData.m_valid == RoomValidity.INACCESSIBLE_PATIENTS && (int)accessRights >= 30;
                                }
                                else
                                {
                                    touchingObjectIsValid = true;
                                }
                            }
                            else
                            {
                                touchingObjectIsValid = true;
                            }

                            bool allowedType = allowedOutsideOfRoom && room == null;

                            if (roomTags != null && room != null)
                            {
                                foreach (string s in roomTags)
                                {
                                    if (room.m_roomPersistentData.m_roomType.Entry.HasTag(s))
                                    {
                                        allowedType = true;
                                    }

                                }
                            }

                            bool notUsed = (obj.User == null && obj.Owner == null) || !needsToBeFree;
                            if (obj.HasTag(tag))
                            {
                                if (room != null && preferredDepartment != null && obj.m_state.m_department.GetEntity() != preferredDepartment && (ignoreDepartmentForRoomTag == null || !room.m_roomPersistentData.m_roomType.Entry.HasTag(ignoreDepartmentForRoomTag)))
                                {
                                    continue;
                                }

                                // The path distance is computed only after the unused, broken,
                                // valid and room tests pass, so rejected objects cost no path
                                // lookup.
                                if (notUsed && !obj.IsBroken() && obj.IsValid() && touchingObjectIsValid)
                                {
                                    if (roomTags == null || allowedType)
                                    {
                                        int dist;
                                        if (floorIndex == obj.GetFloorIndex())
                                        {
                                            // The path length is cast to int, dropping any
                                            // fraction.
                                            dist = (int)GridMap.GetInstance().GetDistance(floorIndex, position, obj.GetFloorIndex(), obj.m_state.m_position, accessRights);

                                            // Unreachable tiles could return 0 here if we enter the room through an outside door, i.e. for wedged ambulance doors.
                                            if (dist == -1)
                                            {
                                                continue;
                                            }

                                        }
                                        else
                                        {
                                            // Objects on other floors use squared straight-line
                                            // distance without a floor penalty, so they compete on
                                            // a different scale.
                                            dist = (obj.m_state.m_position.m_x - position.m_x) * (obj.m_state.m_position.m_x - position.m_x) + (obj.m_state.m_position.m_y - position.m_y) * (obj.m_state.m_position.m_y - position.m_y);
                                        }
                                        // Strict less-than keeps the first object scanned on ties.
                                        if (dist < closestDist)
                                        {
                                            if (accessRights == AccessRights.PATIENT)
                                            {
                                                if (floor.m_roomTiles[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] == null || (int)floor.m_roomTiles[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y].m_roomPersistentData.m_roomType.Entry.AccessRights <= (int)AccessRights.PATIENT)
                                                {
                                                    ret = obj;
                                                    closestDist = dist;
                                                }
                                            }
                                            else if (accessRights == AccessRights.STAFF)
                                            {
                                                ret = obj;
                                                closestDist = dist;
                                            }
                                            else if (accessRights == AccessRights.STAFF_ONLY)
                                            {
                                                if ((int)floor.m_roomAccessRights[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] >= (int)AccessRights.STAFF_ONLY || (int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] >= (int)AccessRights.STAFF_ONLY)
                                                {
                                                    ret = obj;
                                                    closestDist = dist;
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Counts tagged objects in the department regardless of state, broken or in use included.
        /// </summary>
        public int CountObjectsWithTag(Department department, string tag)
        {
            int ret = 0;
            foreach (EntityIDPointer<TileObject> objPointer in department.m_departmentPersistentData.m_objects)
            {
                TileObject obj = objPointer.GetEntity();
                
                if (obj.HasTag(tag))
                {
                    ++ret;
                }
            }

            return ret;
        }

        /// <summary>
        /// Department object search requiring all tags, no user or owner, and a room that is absent
        /// or OK/MISSING_STAFF. With roomType given, the object must be inside a room of that type.
        /// </summary>
        public TileObject FindClosestFreeObjectWithTags(Vector2i position, int floorIndex, Department department, string[] tags, AccessRights accessRights, GameDBRoomType roomType = null)
        {
			// closestDist starts at int.MaxValue.
			int closestDist = int.MaxValue;
			TileObject ret = null;
			// Only the department's m_objects list is searched, across all floors.
			foreach (EntityIDPointer<TileObject> objPointer in department.m_departmentPersistentData.m_objects) {
                TileObject obj = objPointer.GetEntity();
				Floor floor = Hospital.Instance.m_floors[obj.GetFloorIndex ()];

				// The rights at the object's tile must not exceed accessRights, with one
				// exception: PATIENT_PROCEDURE may also use biohazard tiles.
				if ((int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] <= (int)accessRights
					|| (accessRights == AccessRights.PATIENT_PROCEDURE && floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] == AccessRights.BIOHAZARD)) {
					// Example: the caller is on floor 0 and the object on floor 1 at offset (3,4),
					// giving 9 + 16 + 100 * 100 = 10025.
					int floorDifference = System.Math.Abs(floorIndex - obj.GetFloorIndex ()) * FLOOR_DISTANCE_FACTOR;
					int dist = (obj.m_state.m_position.m_x - position.m_x) * (obj.m_state.m_position.m_x - position.m_x) + (obj.m_state.m_position.m_y - position.m_y) *(obj.m_state.m_position.m_y - position.m_y) + floorDifference * floorDifference;
					// The room is looked up at the object's stored position on the object's floor.
					Room room = GetRoomAt (obj.m_state.m_position, obj.GetFloorIndex ());

					if (obj.HasAllTags (tags)) {
						// With roomType set, objects outside rooms are rejected and the room must
						// have that type.
						if (roomType == null || (room != null && room.m_roomPersistentData.m_roomType == roomType)) {
							if (obj.User == null && obj.Owner == null && !obj.IsBroken () && dist < closestDist && obj.IsValid () && (room == null || room.m_roomPersistentData.m_valid == RoomValidity.OK || room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)) {
								// For PATIENT, the room, when present, must have type access
								// rights no higher than PATIENT. Other access rights skip this
								// test.
								if (accessRights == AccessRights.PATIENT) {
									if (room == null || (int)room.m_roomPersistentData.m_roomType.Entry.AccessRights <= (int)AccessRights.PATIENT) {
										ret = obj;
										closestDist = dist;
									}
								} else {
									ret = obj;
									closestDist = dist;
								}
							}	
						}
					}
				}		
			}

			return ret;
        }

        /// <summary>
        /// As above, but the room type must carry any of roomTags. A null roomTags accepts objects
        /// outside rooms too.
        /// </summary>
        public TileObject FindClosestFreeObjectWithTagsAndRoomTags(Vector2i position, int floorIndex, Department department, string[] tags, AccessRights accessRights, string[] roomTags)
        {
            int closestDist = int.MaxValue;
            TileObject ret = null;
            foreach (EntityIDPointer<TileObject> objPointer in department.m_departmentPersistentData.m_objects)
            {
                TileObject obj = objPointer.GetEntity();
                Floor floor = Hospital.Instance.m_floors[obj.GetFloorIndex()];

                // Unlike the previous search, there is no biohazard exception for
                // PATIENT_PROCEDURE.
                if ((int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] <= (int)accessRights)
                {
                    // Same squared distance with floor penalty as the tag-only variant.
                    int floorDifference = System.Math.Abs(floorIndex - obj.GetFloorIndex()) * FLOOR_DISTANCE_FACTOR;
                    int dist = (obj.m_state.m_position.m_x - position.m_x) * (obj.m_state.m_position.m_x - position.m_x) + (obj.m_state.m_position.m_y - position.m_y) * (obj.m_state.m_position.m_y - position.m_y) + floorDifference * floorDifference;
                    Room room = GetRoomAt(obj.m_state.m_position, obj.GetFloorIndex());

                    if (obj.HasAllTags(tags))
                    {
                        // With roomTags given, the object must be inside a room whose type carries
                        // at least one of them.
                        if (roomTags == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasAnyTag(roomTags)))
                        {
                            if (obj.User == null && obj.Owner == null && !obj.IsBroken() && dist < closestDist && obj.IsValid() && (room == null || room.m_roomPersistentData.m_valid == RoomValidity.OK || room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF))
                            {
                                // Same PATIENT rule as in the tag-only variant.
                                if (accessRights == AccessRights.PATIENT)
                                {
                                    if (room == null || (int)room.m_roomPersistentData.m_roomType.Entry.AccessRights <= (int)AccessRights.PATIENT)
                                    {
                                        ret = obj;
                                        closestDist = dist;
                                    }
                                }
                                else
                                {
                                    ret = obj;
                                    closestDist = dist;
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Finds the nearest unowned pc or janitor workspace for the shift in a valid room tagged
        /// roomTag. Rooms whose required skill the employee lacks are skipped.
        /// </summary>
        public TileObject FindClosestWorkspace(Vector2i position, int floorIndex, Department department, string roomTag, Shift shift, EmployeeComponent employeeComponent)
        {
            // closestDist starts at int.MaxValue.
            int closestDist = int.MaxValue;
            TileObject ret = null;
            foreach (EntityIDPointer<TileObject> objPointer in department.m_departmentPersistentData.m_objects)
            {
                TileObject obj = objPointer.GetEntity();
                Floor floor = Hospital.Instance.m_floors[obj.GetFloorIndex()];

                // Only tiles whose logistics rights do not exceed STAFF are considered.
                if ((int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[obj.m_state.m_position.m_x, obj.m_state.m_position.m_y] <= (int)AccessRights.STAFF)
                {
                    // Squared distance plus squared floor penalty, as in the other department
                    // object searches.
                    int floorDifference = System.Math.Abs(floorIndex - obj.GetFloorIndex()) * FLOOR_DISTANCE_FACTOR;
                    int dist = (obj.m_state.m_position.m_x - position.m_x) * (obj.m_state.m_position.m_x - position.m_x) + (obj.m_state.m_position.m_y - position.m_y) * (obj.m_state.m_position.m_y - position.m_y) + floorDifference * floorDifference;
                    Room room = GetRoomAt(obj.m_state.m_position, obj.GetFloorIndex());

                    // The object must have no current user and no workspace owner for the given
                    // shift.
                    if (obj.User == null && obj.GetWorkspaceOwner(shift) == null)
                    {
                        // Only objects tagged pc or janitor_workspace count as workspaces.
                        if (obj.HasTag("pc") || obj.HasTag("janitor_workspace"))
                        {
                            if (!obj.IsBroken() && dist < closestDist && obj.IsValid()) {
                                // A janitor workspace counts only inside a room tagged
                                // janitor_workspace. One standing outside any room is not skipped
                                // here, but the roomTag check below still needs a room.
                                if (obj.HasTag("janitor_workspace") && room != null && !room.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_workspace"))
                                {
                                    continue;
                                }
                                // Objects outside any room do not qualify here, because the
                                // roomTag test needs a room.
                                if (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(roomTag))
						        {
							        // Room validity must equal OK or MISSING_STAFF.
							        if (room.m_roomPersistentData.m_valid == RoomValidity.OK || room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
							        {
                                        // When the room's type requires a skill the employee
                                        // lacks, this workspace is skipped and the search moves
                                        // on.
                                        if (room.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && !employeeComponent.m_state.m_skillSet.HasSkill(room.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry)) {
                                            continue;
                                        }
								        ret = obj;
								        closestDist = dist;
								        
							        }
                               }
                            }
                        }
                    }
                }
            }

            // show message that we cant proceed due to missing skill and break out
            Room targetRoom = GetRoomAt(position, floorIndex);
            // A notification is posted only when nothing was found and the target room requires a
            // skill the employee lacks.
            if (ret == null && targetRoom != null && targetRoom.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && !employeeComponent.m_state.m_skillSet.HasSkill(targetRoom.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry)) {
                // The notification goes to the employee's entity and carries the localized text of
                // the required skill entry.
                NotificationManager.GetInstance().AddMessage(employeeComponent.m_entity, "NOTIF_MISSING_SKILL", StringTable.GetInstance().GetLocalizedText(targetRoom.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry), "","", 0, 0);
            }

			// targetRoom is the room at the caller's position, not the room of the chosen
			// workspace.
			if(targetRoom != null)
			{
				// Outpatient rooms and radiology rooms allow one employee per shift. If someone
				// already works there, the result is cleared even when a workspace was found.
				if(targetRoom.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients || targetRoom.m_roomPersistentData.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
				{
					// GetEmployeeCount is read for the given shift, and any count above zero
					// clears the result.
					if(targetRoom.GetEmployeeCount(shift) > 0)
					{
						NotificationManager.GetInstance().AddMessage(employeeComponent.m_entity, "NOTIF_ROOM_FULL", "", "","", 0, 0);
						// With ret cleared, the caller gets no workspace even though one was
						// found.
						ret = null;

					}
				}
			}

			return ret;
        }

        /// <summary>
        /// Wraps tag in a one-element array and forwards every other argument unchanged.
        /// </summary>
        public TileObject FindClosestFreeObjectWithTag(Entity character, Entity owner, Vector2i position, Room room, string tag, AccessRights accessRights, bool allowObjectsWithAttachments = false, DatabaseEntryRef<GameDBRoomType>[] roomTypes = null, bool allowedOutsideOfRoom = false)
        {
            return FindClosestFreeObjectWithTags(character, owner, position, room, new string[]{tag}, accessRights, allowObjectsWithAttachments, roomTypes, allowedOutsideOfRoom);
        }

        /// <summary>
        /// Looks across all departments and ignores floors. Distance is squared tile distance on
        /// the stored position only.
        /// </summary>
        public TileObject FindClosestFreeObjectForMaintenance(Vector2i position)
        {
			// closestDist starts at int.MaxValue.
			int closestDist = int.MaxValue;
			TileObject ret = null;
			// Walks every department's m_objects, across all floors.
			foreach (Department department in Hospital.Instance.m_departments) {
                foreach (EntityIDPointer<TileObject> objPointer in department.m_departmentPersistentData.m_objects)
                {
                    TileObject obj = objPointer.GetEntity();
                    // Floors are not part of the distance, so objects on different floors at the
                    // same tile score the same.
                    int dist = (obj.m_state.m_position.m_x - position.m_x) * (obj.m_state.m_position.m_x - position.m_x) + (obj.m_state.m_position.m_y - position.m_y) * (obj.m_state.m_position.m_y - position.m_y);
                    // The object must have no user or owner, need maintenance and be valid. Broken
                    // state is not tested.
                    if (obj.User == null && obj.Owner == null && dist < closestDist && obj.NeedsMaintenance() && obj.IsValid())
                    {
						ret = obj;
						closestDist = dist;
					}
				}
			}

			return ret;
        }

        /// <summary>
        /// No bounds check is made, so position must lie inside the floor grid.
        /// </summary>
        public TileObject GetCenterObjectAt(Vector2i position, int floorIndex)
        {
            return Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_centerObject;
        }

        /// <summary>
        /// A missing object counts as accessible, and a warning is logged.
        /// </summary>
        public bool CanAccessObject(Vector2i at, Vector2i from, int floorIndex)
        {
			if (GetCenterObjectAt (at, floorIndex) == null) {
				Debug.LogWarning ("Checking access to null object at " + at);
				return true;
			}
			// Delegates to the object's CanBeAccessedFrom with this floor.
			return GetCenterObjectAt (at, floorIndex).CanBeAccessedFrom (from, Hospital.Instance.m_floors[floorIndex]);
        }

        public Vector2i GetRandomFreePosition(Room room, AccessRights accessRights)
        {
            int countTries = 0;

			// room must not be null, since its floor is read first.
			Floor floor = Hospital.Instance.m_floors [room.GetFloorIndex ()];
            // Up to 100 random tries. When all fail, ZERO_VECTOR is returned, so callers must
            // treat (0,0) as no position found.
            while (countTries < FLOOR_DISTANCE_FACTOR)
            {
                // Random.Range with ints excludes the upper bound. The range runs from positionTop
                // to positionBottom - 1.
                Vector2i pos = new Vector2i(UnityEngine.Random.Range(room.m_roomPersistentData.m_positionTop.m_x, room.m_roomPersistentData.m_positionBottom.m_x - 1), UnityEngine.Random.Range(room.m_roomPersistentData.m_positionTop.m_y, room.m_roomPersistentData.m_positionBottom.m_y - 1));
                // A tile qualifies when it is inside the room, holds no object, is not reserved,
                // and its logistics rights do not exceed accessRights.
                if (room.IsPositionInRoom(pos) && !floor.IsAnyObjectAt(pos) && floor.m_mapPersistentData.m_tiles[pos.m_x, pos.m_y].m_user == null && (int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [pos.m_x, pos.m_y] <= (int)accessRights)
				{
					return pos;	
				}
          
                ++countTries;
            }

            return Vector2i.ZERO_VECTOR;
        }

		/// <summary>
		/// Works like GetRandomFreePosition, but when the room's standing_in_front objects all face
		/// one way, the drawn range is clipped to their front. Returns ZERO_VECTOR after 100 failed
		/// tries.
		/// </summary>
		public Vector2i GetRandomFreeFrontPosition(Room room, AccessRights accessRights)
		{
			int countTries = 0;

			Floor floor = Hospital.Instance.m_floors [room.GetFloorIndex ()];
			// top and bottom bound x, and left and right bound y, using the same Top to Bottom - 1
			// range as GetRandomFreePosition.
			int top = room.m_roomPersistentData.m_positionTop.m_x;
			int bottom = room.m_roomPersistentData.m_positionBottom.m_x - 1;

			int left = room.m_roomPersistentData.m_positionTop.m_y;
			int right = room.m_roomPersistentData.m_positionBottom.m_y - 1;

			// When all standing_in_front objects face one way, the range is clipped to the side
			// they face, so the chosen tile is in front of them.
			TileObject standingObject = FindCenterObjectWithTagSingleOrientation (room, "standing_in_front");
			if (standingObject != null) {
				// Example: a NW-facing object at x = 8 sets bottom to 9. The int upper bound is
				// exclusive, so x is then drawn from top up to 8.
				switch (standingObject.Orientation) {
				case Direction.NW:
					bottom = standingObject.m_state.m_position.m_x + 1;
					break;
				case Direction.SE:
					top = standingObject.m_state.m_position.m_x - 1;
					break;
				case Direction.NE:
					right = standingObject.m_state.m_position.m_y + 1;
					break;
				case Direction.SW:
					left = standingObject.m_state.m_position.m_y - 1;
					break;
				}
			}

			while (countTries < FLOOR_DISTANCE_FACTOR)
			{
				// Same tile conditions as in GetRandomFreePosition.
				Vector2i pos = new Vector2i(UnityEngine.Random.Range(top, bottom), UnityEngine.Random.Range(left, right));
				if (room.IsPositionInRoom(pos) && !floor.IsAnyObjectAt(pos) && floor.m_mapPersistentData.m_tiles[pos.m_x, pos.m_y].m_user == null && (int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights [pos.m_x, pos.m_y] <= (int)accessRights)
				{
					return pos;	
				}

				++countTries;
			}

			return Vector2i.ZERO_VECTOR;
		}

		public Vector2i GetRandomFreePositionInBiggestSegment(Room room)
        {
            int countTries = 0;
			Floor floor = Hospital.Instance.m_floors [room.GetFloorIndex ()];
			// Only 10 tries. The biggest segment is fetched again on each try.
			while (countTries < 10)
            {
                var segment = room.GetBiggestAreaSegment();

                // The int upper bound is exclusive, so x runs from m_end.m_x to m_start.m_x - 2,
                // and y likewise.
                Vector2i pos = new Vector2i(UnityEngine.Random.Range(segment.m_end.m_x, segment.m_start.m_x - 1), UnityEngine.Random.Range(segment.m_end.m_y, segment.m_start.m_y - 1));
                // Only blocking objects exclude a tile here, and the room membership test is not
                // repeated.
                if (!floor.IsAnyBlockingObjectAt(pos) && floor.m_mapPersistentData.m_tiles[pos.m_x, pos.m_y].m_user == null)
                {
                    return pos;
                }

                ++countTries;
            }

            return Vector2i.ZERO_VECTOR;
        }

        /// <summary>
        /// Returns the hospitalization bed, not the patient. The patient is the bed's Owner.
        /// </summary>
        public TileObject GetFirstHungryHospitalizedPatient(Room room)
        {
			Floor floor = Hospital.Instance.m_floors [room.GetFloorIndex ()];
            TileObject toReturn = null;
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)))
                    {
						// A bed qualifies when its owner has a HospitalizationComponent with
						// m_lunchReady false. The bed's user is not checked.
						if (floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization")
							&& floor.m_tileObjects[x, y].m_centerObject.Owner != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null
							&& !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_lunchReady)
                        {
							toReturn = floor.m_tileObjects[x, y].m_centerObject;
                            // break leaves only the y loop. A match in a later x column replaces
                            // this one, so the last column with a match decides.
                            break;
                        }
                    }
                }
            }

            // Null when no bed qualifies.
            return toReturn;
        }
		
		/// <summary>
		/// Returns the bed object whose owner is due medicine, scanning the room's tiles.
		/// </summary>
		public TileObject GetFirstHospitalizedPatientForMedicne(Room room)
		{
			Floor floor = Hospital.Instance.m_floors [room.GetFloorIndex ()];
            TileObject toReturn = null;
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)))
                    {
						// The bed must be in use, the medicine prescribed and not yet received,
						// and the patient free.
						if (floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization")
							&& floor.m_tileObjects[x, y].m_centerObject.User != null
							&& floor.m_tileObjects[x, y].m_centerObject.Owner != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null
							&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_medicinePrescribed
							&& !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_medicineReceived
							&& floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().IsFree())
                        {
							toReturn = floor.m_tileObjects[x, y].m_centerObject;
                            // As in the lunch search, break leaves only the y loop, so the last
                            // column with a match decides.
                            break;
                        }
                    }
                }
            }

            return toReturn;
		}

        /// <summary>
        /// Returns the bed object whose patient belongs to doctor and still needs doctor's rounds.
        /// </summary>
        public TileObject GetFirstHospitalizedPatientForDoctorsRounds(Room room, Entity doctor)
        {
            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            TileObject toReturn = null;
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)))
                    {
						TileObject obj = floor.m_tileObjects[x, y].m_centerObject;

						// Only patients of this doctor who are not player-controlled and have not
						// finished rounds are returned.
						if (obj != null && obj.HasTag("hospitalization")
								&& obj.User != null
								&& obj.Owner != null && obj.Owner.GetComponent<BehaviorPatient>() != null
                                && obj.Owner.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == doctor
                                && obj.Owner.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.AI
							    && obj.Owner.GetComponent<HospitalizationComponent>() != null
							    && !obj.Owner.GetComponent<HospitalizationComponent>().m_state.m_finishedDoctorsRounds
							    && obj.Owner.GetComponent<HospitalizationComponent>().IsFree())
						{
							toReturn = obj;
							// Only the y loop ends here, so a match in a later column replaces
							// this one.
							break;
						}
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Returns the bed object of an AI-controlled patient whose check-up is due.
        /// </summary>
        public TileObject GetFirstHospitalizedPatientForCheckUp(Room room)
        {
            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            TileObject toReturn = null;
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)))
                    {
                        TileObject obj = floor.m_tileObjects[x, y].m_centerObject;

                        // A check-up is due when the stored check-up time, converted from real
                        // seconds to in-game hours, exceeds the component's CheckUpTime().
                        if (obj != null && obj.HasTag("hospitalization")
                                && obj.User != null
                                && obj.Owner != null && obj.Owner.GetComponent<BehaviorPatient>() != null
                                && obj.Owner.GetComponent<HospitalizationComponent>() != null
                                && (obj.Owner.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.AI)
                                && DayTime.Instance.RealTimeSecondsToIngameTimeHours(obj.Owner.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime) > obj.Owner.GetComponent<HospitalizationComponent>().CheckUpTime())
                        {
                            toReturn = obj;
                            // Only the y loop ends here, so the last column with a match wins.
                            break;
                        }
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Overwrites an existing reservation and logs a warning instead of refusing.
        /// </summary>
        public void ReserveTile(Vector2i position, Entity entity, int floorIndex)
        {
			Floor floor = Hospital.Instance.m_floors [floorIndex];

			// The warning names the previous holder, and the new entity replaces it regardless.
			if (floor.m_mapPersistentData.m_tiles [position.m_x, position.m_y].m_user != null) {
				entity.LogWarning ("Overridden user of tile at: " + position + ", was " + floor.m_mapPersistentData.m_tiles [position.m_x, position.m_y].m_user) ;
			}

            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user = entity;
        }

        /// <summary>
        /// Clears the reservation whoever holds it.
        /// </summary>
        public void FreeTile(Vector2i position, int floorIndex)
        {
			Floor floor = Hospital.Instance.m_floors [floorIndex];
            // No bounds check is made, so position must lie in the floor grid.
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user = null;
        }

        public Entity GetTileReservedBy(Vector2i position, int floorIndex)
        {
			Floor floor = Hospital.Instance.m_floors [floorIndex];
            // Returns the entity behind the tile's reservation. No bounds check applies.
            return floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user.GetEntity();
        }

        public Department GetDefaultDepartment()
        {
            // Returns the hospital's stored default department.
            return Hospital.Instance.m_defaultDepartment;
        }

        public Department GetActiveDepartment()
        {
            // Resolves the active department pointer to its entity.
            return Hospital.Instance.m_activeDepartment.GetEntity();
        }

        /// <summary>
        /// Returns the first department in m_departments whose type matches, or null.
        /// </summary>
        public Department GetDepartmentOfType(GameDBDepartment gameDBDepartment)
        {
            foreach (Department departmentPointer in Hospital.Instance.m_departments)
            {
                if (departmentPointer.GetDepartmentType() == gameDBDepartment)
                {
                    return departmentPointer;
                }
            }

            return null;
        }

		public Department GetRandomDepartmentOfType(GameDBDepartment gameDBDepartment)
		{
			// All departments of the type are gathered so that Random.Range can choose among them.
			List<Department> candidates = new List<Department> ();
            foreach (Department departmentPointer in Hospital.Instance.m_departments)
			{
				if (departmentPointer.GetDepartmentType() == gameDBDepartment)
				{
					candidates.Add (departmentPointer);
				}
			}

			if (candidates.Count == 0) {
				return null;
			}

			// Each index from 0 to Count - 1 is equally likely.
			return candidates [UnityEngine.Random.Range (0, candidates.Count)];
		}

		/// <summary>
		/// Only departments accepting outpatients or inpatients count. Ties keep the first
		/// department, and the result is null when none qualifies.
		/// </summary>
		public Department GetLeastBusyDepartmentOfType(GameDBDepartment gameDBDepartment)
		{
			// Starts at int.MaxValue, so the first accepting department of the type is taken when
			// it is reached.
			int lowestWaitingPatients = int.MaxValue;
			Department ret = null;

            foreach (Department departmentPointer in Hospital.Instance.m_departments)
			{
				if (departmentPointer.GetDepartmentType() == gameDBDepartment)
				{
					if (departmentPointer.AcceptsOutpatients() || departmentPointer.AcceptsInpatients())
					{
						// Strict less-than keeps the first department when waiting counts are
						// equal.
						if (departmentPointer.m_departmentPersistentData.m_waitingPatientCount < lowestWaitingPatients)
						{
							ret = departmentPointer;
							lowestWaitingPatients = departmentPointer.m_departmentPersistentData.m_waitingPatientCount;
						}
					}
				}
			}

			return ret;
		}
		
		/// <summary>
		/// True as soon as one department accepts outpatients or inpatients.
		/// </summary>
		public bool HospitalAcceptsPatients()
		{
			foreach (Department departmentPointer in Hospital.Instance.m_departments)
			{
				if (departmentPointer.AcceptsOutpatients() || departmentPointer.AcceptsInpatients())
				{
					return true;
				}
			}
			
			return false;
		}
		
        /// <summary>
        /// Blood has priority: the first room in assignment order containing blood returns its
        /// bloodiest free tile at once. Otherwise the dirtiest tile above threshold across all
        /// matching rooms is returned. With no dirt found the result is (0,0) on floor 0.
        /// </summary>
        public Vector3i FindDirtiestTileInRoomWithMatchingAssignmentAnyFloor(BehaviorJanitor behaviorJanitor, Department department, int threshold = 15)
		{
			// minDirt also serves as the found flag: it stays 0 until a blood tile is accepted.
			float minDirt = 0;
			Vector2i toReturn = Vector2i.ZERO_VECTOR;

			// floorIndex defaults to 0, so an empty result is (0,0) on floor 0.
			int floorIndex = 0;

			foreach(EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
			{
                Room room = roomPointer.GetEntity();
				Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

				// A room is eligible when the janitor is assigned to it, or when neither the room
				// nor the janitor has any assignment.
				bool roomMatchesAssignment = behaviorJanitor.m_state.m_assignedRooms.Contains(room);
				// A janitor with no assignments may clean rooms that have no janitor. A janitor
				// with assignments cleans only those rooms.
				bool roomHasNoJanitor = room.m_roomPersistentData.m_assignedJanitors.Count == 0 && behaviorJanitor.m_state.m_assignedRooms.Count == 0;

				if (!roomMatchesAssignment && !roomHasNoJanitor)
				{
					continue;
				}

				// The room's bounding box is scanned without IsPositionInRoom. A tile must have
				// some room in floor.m_roomTiles, which need not be this room.
				for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
				{
					for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
					{
						// The blood pass does not test the tile's reservation, while the threshold
						// pass does.
						if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > minDirt && floor.m_roomTiles[x, y] != null && floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null && floor.m_tileObjects[x, y].GetAllObjects().Count == 0 && floor.m_accessibility[x, y] != 2)
						{
							// Each better blood tile raises minDirt, so within one room the
							// bloodiest qualifying tile is kept.
							minDirt = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
							toReturn = new Vector2i(x, y);
							floorIndex = room.GetFloorIndex();
						}
					}
				}
				
				// minDirt stays 0 until a tile is found, because dirt levels must be above it.
				// This check therefore means this room had blood.
				if (minDirt > 0)
				{
					// The first room with blood returns at once, and later rooms are not compared.
					return new Vector3i(toReturn.m_x, toReturn.m_y, floorIndex);
				}
			}
			
			// Resetting both values starts the threshold pass afresh.
			toReturn = Vector2i.ZERO_VECTOR;
			minDirt = 0;
			
			foreach(EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
			{
                Room room = roomPointer.GetEntity();
				Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

				bool roomMatchesAssignment = behaviorJanitor.m_state.m_assignedRooms.Contains(room);
				bool roomHasNoJanitor = room.m_roomPersistentData.m_assignedJanitors.Count == 0 && behaviorJanitor.m_state.m_assignedRooms.Count == 0;

				if (!roomMatchesAssignment && !roomHasNoJanitor)
				{
					continue;
				}

				for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
				{
					for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
					{
						// Example: with threshold 15 and tiles at 12, 20 and 18, 12 fails the
						// threshold, 20 is taken, and 18 is not above 20, so 20 wins.
						if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > threshold && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > minDirt && floor.m_mapPersistentData.m_tiles[x, y].m_user == null && floor.m_roomTiles[x, y] != null && floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null && floor.m_tileObjects[x, y].GetAllObjects().Count == 0 && floor.m_accessibility[x, y] != 2)
						{
							minDirt = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
							toReturn = new Vector2i(x, y);
							floorIndex = room.GetFloorIndex();
						}
					}
				}
			}
			
			// Unlike the blood pass, all eligible rooms are compared, and the dirtiest tile
			// overall is returned.
			return new Vector3i(toReturn.m_x, toReturn.m_y, floorIndex);
		}


        /// <summary>
        /// Same two-pass rule as the janitor variant, for every room in the department and without
        /// an assignment filter.
        /// </summary>
        public Vector3i FindDirtiestTileInAnyUnreservedRoomAnyFloor(Department department, int threshold = 15)
        {
            // minDirt stays 0 until a blood tile is found, and a positive value after a room's
            // scan means that room had blood.
            float minDirt = 0;
            Vector2i toReturn = Vector2i.ZERO_VECTOR;

            // (0,0) on floor 0 is returned when nothing qualifies.
            int floorIndex = 0;

            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                Room room = roomPointer.GetEntity();
                Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

                for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
                {
                    for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
                    {
                        // A blood tile needs some room on the tile, that room unreserved, no
                        // objects, and accessibility other than 2. The tile's own reservation is
                        // not checked.
                        if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > minDirt && floor.m_roomTiles[x, y] != null && floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null && floor.m_tileObjects[x, y].GetAllObjects().Count == 0 && floor.m_accessibility[x, y] != 2)
                        {
                            minDirt = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            toReturn = new Vector2i(x, y);
                            floorIndex = room.GetFloorIndex();
                        }
                    }
                }

                // The first room with blood returns immediately.
                if (minDirt > 0)
                {
                    return new Vector3i(toReturn.m_x, toReturn.m_y, floorIndex);
                }
            }

            toReturn = Vector2i.ZERO_VECTOR;
            minDirt = 0;

            foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
            {
                Room room = roomPointer.GetEntity();
                Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

                for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
                {
                    for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
                    {
                        // Takes the dirtiest tile above threshold across all rooms, and here the
                        // tile itself must be unreserved as well.
                        if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > threshold && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > minDirt && floor.m_mapPersistentData.m_tiles[x, y].m_user == null && floor.m_roomTiles[x, y] != null && floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null && floor.m_tileObjects[x, y].GetAllObjects().Count == 0 && floor.m_accessibility[x, y] != 2)
                        {
                            minDirt = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            toReturn = new Vector2i(x, y);
                            floorIndex = room.GetFloorIndex();
                        }
                    }
                }
            }

            return new Vector3i(toReturn.m_x, toReturn.m_y, floorIndex);
        }

        /// <summary>
        /// Returns the bloodiest free tile. Without blood and with bloodOnly set, it returns
        /// ZERO_VECTOR. Otherwise it returns the dirtiest tile above threshold, with (0,0) when
        /// none is found.
        /// </summary>
        public Vector2i FindDirtiestTileInARoom(Room room, bool bloodOnly = false, int threshold = 15)
        {
			// minDirt stays 0 until a blood tile is accepted, and then tracks the best dirt level.
			float minDirt = 0;
			Vector2i toReturn = Vector2i.ZERO_VECTOR;

			Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
			{
				for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
				{
					// Blood pass: the tile must be inside the room and unreserved, with no
					// objects, some room on it, and accessibility other than 2.
					if (room.IsPositionInRoom(new Vector2i(x, y)) && floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > minDirt && floor.m_roomTiles[x, y] != null && floor.m_mapPersistentData.m_tiles[x, y].m_user == null && floor.m_tileObjects[x, y].GetAllObjects().Count == 0 && floor.m_accessibility[x, y] != 2)
					{
						minDirt = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
						toReturn = new Vector2i(x, y);
					}
				}
			}

			// Any blood tile wins over plain dirt, however dirty the plain tile is.
			if (minDirt > 0)
			{
				return toReturn;
			}

			// With bloodOnly set the method stops here, which FindFirstDirtyTileZigZag uses to
			// test for blood alone.
			if (bloodOnly)
			{
				return Vector2i.ZERO_VECTOR;
			}

			// This pass does not call IsPositionInRoom, so tiles of another room inside the
			// bounding box can be picked.
			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
			{
				for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
				{
					// Example: with threshold 15 and tiles at 16 and then 30, 16 is taken first,
					// and 30 replaces it because 30 > 16.
					if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > threshold && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > minDirt && floor.m_roomTiles[x, y] != null && floor.m_mapPersistentData.m_tiles[x, y].m_user == null && floor.m_tileObjects[x, y].GetAllObjects().Count == 0 && floor.m_accessibility[x, y] != 2)
					{
						minDirt = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
						toReturn = new Vector2i(x, y);
					}
				}
			}

            // ZERO_VECTOR when neither pass found a tile.
            return toReturn;
        }

        /// <summary>
        /// Chooses by taxi distance, not by dirt. A tile must also be dirtier than the last one
        /// accepted, since minDirt rises with each pick.
        /// </summary>
        public Vector2i FindClosestDirtyTileInARoom(Room room, Vector2i characterPosition)
        {
			// lowestDist starts at int.MaxValue. minDirt and lowestDist are both updated each time
			// a tile is accepted.
			float minDirt = 0;
			Vector2i toReturn = Vector2i.ZERO_VECTOR;
            float lowestDist = int.MaxValue;

			Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
			{
				for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
				{
					// Blood tiles follow the same eligibility rules as in FindDirtiestTileInARoom.
					if (room.IsPositionInRoom(new Vector2i(x, y)) && floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > minDirt && floor.m_roomTiles[x, y] != null && floor.m_mapPersistentData.m_tiles[x, y].m_user == null && floor.m_tileObjects[x, y].GetAllObjects().Count == 0 && floor.m_accessibility[x, y] != 2)
					{
                        Vector2i pos = new Vector2i(x, y);
                        // The distance from characterPosition to the tile comes from
                        // Pathfinder.getTaxiDistanceCost.
                        float distToTile = Pathfinder.getTaxiDistanceCost(characterPosition, pos);
                        if (distToTile < lowestDist)
                        {
                            minDirt = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            lowestDist = distToTile;
                            toReturn = new Vector2i(x, y);
                        }
					}
				}
			}

			// A blood tile found in the first pass is returned without looking at plain dirt.
			if (minDirt > 0)
			{
				return toReturn;
			}

			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
			{
				for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
				{
					// The fallback threshold here is fixed at 10.
					if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 10 && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > minDirt && floor.m_roomTiles[x, y] != null && floor.m_mapPersistentData.m_tiles[x, y].m_user == null && floor.m_tileObjects[x, y].GetAllObjects().Count == 0 && floor.m_accessibility[x, y] != 2)
					{
                        Vector2i pos = new Vector2i(x, y);
                        float distToTile = Pathfinder.getTaxiDistanceCost(characterPosition, pos);
                        // The first pass accepted nothing, so lowestDist is still int.MaxValue
                        // when this pass starts.
                        if (distToTile < lowestDist)
                        {
                            minDirt = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            lowestDist = distToTile;
                            toReturn = new Vector2i(x, y);
                        }
					}
				}
			}

			// ZERO_VECTOR when nothing qualified.
			return toReturn;
        }

		/// <summary>
		/// Blood comes first. After that, columns are walked in a snake order: even x upward in y,
		/// odd x downward, so consecutive hits stay close.
		/// </summary>
		public Vector2i FindFirstDirtyTileZigZag(Room room)
		{
			// Blood anywhere in the room takes precedence over the snake scan.
			Vector2i bloody = FindDirtiestTileInARoom(room, true);
			if (bloody != Vector2i.ZERO_VECTOR) {
				return bloody;
			}
			Floor floor = Hospital.Instance.m_floors [room.GetFloorIndex ()];
			for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
			{
				// Parity uses the absolute x, so whether the first column runs up or down depends
				// on where the room lies.
				if (x % 2 == 0) {
					for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y) {
						if (room.IsPositionInRoom (new Vector2i (x, y))) {
							// A tile qualifies with blood or dirt above 10, some room on the tile,
							// no objects, and accessibility other than 2. Reservation is not
							// checked.
							if (floor.m_mapPersistentData.m_tiles [x, y].m_dirtType == DirtType.BLOOD || floor.m_mapPersistentData.m_tiles [x, y].m_dirtLevel > 10) {
								if (floor.m_roomTiles [x, y] != null && floor.m_tileObjects [x, y].GetAllObjects ().Count == 0 && floor.m_accessibility [x, y] != 2) {
									return new Vector2i (x, y);
								}
							}
						}
					}
				} else {
					// Odd columns run from top to bottom in y.
					for (int y = room.m_roomPersistentData.m_positionTop.m_y; y >= room.m_roomPersistentData.m_positionBottom.m_y; --y) {
						if (room.IsPositionInRoom (new Vector2i (x, y))) {
							if (floor.m_mapPersistentData.m_tiles [x, y].m_dirtType == DirtType.BLOOD || floor.m_mapPersistentData.m_tiles [x, y].m_dirtLevel > 10) {
								if (floor.m_roomTiles [x, y] != null && floor.m_tileObjects [x, y].GetAllObjects ().Count == 0 && floor.m_accessibility [x, y] != 2) {
									return new Vector2i (x, y);
								}
							}
						}
					}
				}

			}
			// Reached only when nothing was found. bloody is ZERO_VECTOR here.
			return bloody;
		}

        /// <summary>
        /// Finds the tile nearest to position whose 3x3 neighbourhood is free, on foundation value
        /// 2, open to patients and free of objects and blocking walls. The border is skipped so x+i
        /// and y+j stay in range.
        /// </summary>
        public Vector2i FindClosestTileWithFree3x3Area(Vector2i position, int floorIndex)
        {
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            int closestDist = int.MaxValue;
            // ZERO_VECTOR is returned when no tile passes.
            Vector2i toReturn = Vector2i.ZERO_VECTOR;
            for (int x = 1; x < floor.Size.m_x - 1; ++x)
            {
                for (int y = 1; y < floor.Size.m_y - 1; ++y)
                {
                    // Example: position (10,10) and tile (12,11) give 4 + 1 = 5.
                    int dist = (x - position.m_x) * (x - position.m_x) + (y - position.m_y) * (y - position.m_y);
                    // The 3x3 test runs only for tiles closer than the best so far, which saves
                    // checks once a near tile has been found.
                    if (dist < closestDist)
                    {
                        bool hasWall = false;
                        for (int i = -1; i <= 1; ++i)
                        {
                            for (int j = -1; j <= 1; ++j)
                            {

                                // SE walls count only for columns i=0 and 1, and SW walls only for
                                // rows j=0 and 1. Walls on the outer edge of the 3x3 block are
                                // ignored.
                                if (i > -1 && floor.m_mapPersistentData.m_tileWalls[x+i, y+j].m_wallSE != null)
                                {
                                    hasWall = true;
                                }

                                if (j > -1 && floor.m_mapPersistentData.m_tileWalls[x + i, y + j].m_wallSW != null)
                                {
                                    hasWall = true;
                                }


                                // Any reserved tile, foundation value other than 2, room rights
                                // above PATIENT, blocking or center object, or accessibility of 2
                                // anywhere in the block rejects this centre.
                                if (floor.m_mapPersistentData.m_tiles[x + i, y + j].m_user != null || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + i, y + j] != 2 || (int)floor.m_roomAccessRights[x + i, y + j] > (int)AccessRights.PATIENT ||
                                    floor.m_tileObjects[x + i, y + j].IsAnyObjectBlocking() || floor.m_tileObjects[x + i, y + j].m_centerObject != null || floor.m_accessibility[x + i, y + j] == 2)
                                {
                                    hasWall = true;
                                    break;
                                }
                            }

                            if (hasWall)
                            {
                                break;
                            }
                        }

                        if (!hasWall)
                        {
                            closestDist = dist;
                            toReturn = new Vector2i(x, y);
                        }
                    }
                }
            }

            return toReturn;
        }

        public Vector2i FindClosest3x3Area(Vector2i position, Room room)
        {
			// Only the room's floor is checked.
			Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

            int closestDist = int.MaxValue;
            Vector2i toReturn = Vector2i.ZERO_VECTOR;

			// For rooms with this tag, only the plus-shaped five tiles are checked and the
			// diagonal corners are ignored.
			bool crossTiles = room.m_roomPersistentData.m_roomType.Entry.HasTag("cross_janitor_cart_tile_selection");
            // The room's bounding box supplies the candidate centres.
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; ++x)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; ++y)
                {
                    int dist = (x - position.m_x) * (x - position.m_x) + (y - position.m_y) * (y - position.m_y);
                    if (dist < closestDist)
                    {
                        bool hasWall = false;
                        // The centre must lie in the room. The neighbours are not checked for room
                        // membership.
                        if  (!room.IsPositionInRoom(new Vector2i(x, y))) {
							hasWall = true;
                        }
						else {
							for (int i = -1; i <= 1; ++i)
							{
								for (int j = -1; j <= 1; ++j)
								{
									// Example: with crossTiles set, (i, j) = (-1,-1), (-1,1),
									// (1,-1) and (1,1) are skipped, leaving the centre and its
									// four edge neighbours.
									if (i != 0 && j != 0 && crossTiles) {
										continue;
									}
									if (i > -1 && floor.m_mapPersistentData.m_tileWalls[x+i, y+j].m_wallSE != null)
									{
										hasWall = true;
									}

									if (j > -1 && floor.m_mapPersistentData.m_tileWalls[x+i, y+j].m_wallSW != null)
									{
										hasWall = true;
									}

									// Unlike FindClosestTileWithFree3x3Area, room access rights
									// are not tested here.
									if (floor.m_mapPersistentData.m_tiles[x+i, y+j].m_user != null || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x+i, y+j] != 2 ||
										floor.m_tileObjects[x+i, y+j].IsAnyObjectBlocking() || floor.m_tileObjects[x+i, y+j].m_centerObject != null || floor.m_accessibility[x+i, y+j] == 2)
									{
										hasWall = true;
										break;
									}
								}

								if (hasWall)
								{
									break;
								}
							}
						}


                        if (!hasWall)
                        {
                            closestDist = dist;
                            toReturn = new Vector2i(x, y);
                        }
                    }
                }
            }

            // ZERO_VECTOR when no centre qualifies.
            return toReturn;
        }

        /// <summary>
        /// The nearest blood tile on foundation value 2 wins. Otherwise the nearest tile above
        /// threshold is taken. The result is (0,0) when none is found, and the second pass starts
        /// with closestDist still at int.MaxValue.
        /// </summary>
        public Vector2i FindClosestDirtyIndoorsTile(Vector2i position, int floorIndex, int threshold = 10)
        {
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            int closestDist = int.MaxValue;
            Vector2i toReturn = Vector2i.ZERO_VECTOR;
            // The whole floor is scanned, borders included.
            for (int x = 0; x < floor.Size.m_x; ++x)
            {
                for (int y = 0; y < floor.Size.m_y; ++y)
                {
                    int dist = (x - position.m_x) * (x - position.m_x) + (y - position.m_y) * (y - position.m_y);
                    // In this pass, blood with any dirt level above 0 counts, and no threshold
                    // applies.
                    if (dist < closestDist && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 0 && floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD && floor.m_mapPersistentData.m_tiles[x, y].m_user == null && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == 2 && !floor.m_tileObjects[x, y].IsAnyObjectBlocking())
                    {
                        closestDist = dist;
                        toReturn = new Vector2i(x, y);
                    }
                }
            }

            // A blood tile at (0,0) cannot be told apart from none found, so it falls through to
            // the second pass.
            if (toReturn != Vector2i.ZERO_VECTOR)
            {
                return toReturn;
            }

            for (int x = 0; x < floor.Size.m_x; ++x)
            {
                for (int y = 0; y < floor.Size.m_y; ++y)
                {
                    int dist = (x - position.m_x) * (x - position.m_x) + (y - position.m_y) * (y - position.m_y);
                    // Plain dirt needs a level above threshold. The dirt type is not checked, so
                    // blood above threshold can also qualify here.
                    if (dist < closestDist && floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > threshold && floor.m_mapPersistentData.m_tiles[x, y].m_user == null && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == 2 && !floor.m_tileObjects[x, y].IsAnyObjectBlocking())
                    {
                        closestDist = dist;
                        toReturn = new Vector2i(x, y);
                    }
                }
            }

            return toReturn;
        }

        public void CleanTile(Vector2i position, int floorIndex)
        {
			Floor floor = Hospital.Instance.m_floors [floorIndex];
            // Cleaning resets the tile to plain dirt at level 0, with a random dirt variant of 0
            // or 1, and marks the tile for refresh.
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtType = DirtType.DIRT;
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_randomDirtType = UnityEngine.Random.Range(0,2);
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtLevel = 0;
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].SetDirty(true);
		}

        public DirtType GetDirtType(Vector2i position, int floorIndex)
        {
			Floor floor = Hospital.Instance.m_floors [floorIndex];
            // No bounds check is made, so position must lie inside the grid.
            return floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtType;
        }

        public bool IsAccessibleNoWalls(Vector2i startPosition, Vector2i endPosition, int floorIndex)
        {
			Floor floor = Hospital.Instance.m_floors [floorIndex];
			// Delegates to the floor's IsAccessibleIgnoreDoors.
			return floor.IsAccessibleIgnoreDoors(startPosition, endPosition);
        }

        public bool IsOutdoors(Vector2i position, int floorIndex)
        {
            // Delegates to the floor's IsOutdoors.
            return Hospital.Instance.m_floors[floorIndex].IsOutdoors(position);
        }

        /// <summary>
        /// Linear scan of scene.m_doctors comparing the resolved entities. Returns false for a null
        /// scene.
        /// </summary>
        public bool IsDoctorSelectedAlready(ProcedureScene scene, Entity doctor)
        {
            if (scene != null) {
				foreach (EntityIDPointer<Entity> doctorPtr in scene.m_doctors) {
					if (doctorPtr.GetEntity() == doctor) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Nurse counterpart of IsDoctorSelectedAlready, scanning scene.m_nurses.
		/// </summary>
		public bool IsNurseSelectedAlready(ProcedureScene scene, Entity nurse)
		{
            if (scene != null)
            {
                foreach (EntityIDPointer<Entity> nursePtr in scene.m_nurses)
                {
                    if (nursePtr.GetEntity() == nurse)
                    {
                        return true;
                    }
                }
            }

			return false;
		}

        /// <summary>
        /// Moving objects (picked up) are placed on the target. Their reservation is cleared and
        /// they leave the moving list. Standing objects must occupy their own tile as center
        /// object. The move fails when another center object holds the target.
        /// </summary>
        public bool MoveObject(TileObject tileObject, Vector2i newPosition)
        {
			// Only the object's own floor is used, and the new position is on that floor.
			Floor floor = Hospital.Instance.m_floors [tileObject.GetFloorIndex ()];

			// PickUpObject already took a moving object off its old tile, so in this branch only
			// the target tile is written.
			if (tileObject.m_state.m_moving) {
				// The target may already hold this object itself, which is allowed.
				if (floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != null && floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != tileObject) {
					tileObject.LogWarning ("Can't move object, something is already at " + newPosition);
					return false;
				}
				floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject = tileObject;
				floor.m_mapPersistentData.m_tiles [newPosition.m_x, newPosition.m_y].m_user = null;
				// Leaving the moving list and clearing both flags ends the pick-up.
				floor.m_movingObjects.Remove (tileObject);
				tileObject.m_state.m_moving = false;
				tileObject.m_state.m_attachedToCharacter = false;

			} else {
				// A standing object must still be the center object of its own tile to be moved.
				if (floor.m_tileObjects [tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject != tileObject) {
					tileObject.LogWarning ("Can't move non-center object at " + newPosition);
					return false;
				}
				if (floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != null && floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != tileObject) {
					tileObject.LogWarning ("Can't move object, something is already at " + newPosition);
					return false;
				}
				// The old tile is emptied only when the target differs, so moving onto the same
				// tile keeps the object.
				if (floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != tileObject) {					
					floor.m_tileObjects [tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject = null;
					floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject = tileObject;
				} else {
					// Object is already there, no need to move stuff.
				}

			}
			// Placing an object wipes the dirt under it.
			floor.m_mapPersistentData.m_tiles [newPosition.m_x, newPosition.m_y].m_dirtLevel = 0;
			floor.m_mapPersistentData.m_tiles [newPosition.m_x, newPosition.m_y].m_dirtType = DirtType.DIRT;
			

			// The old and new tiles are refreshed before m_position is updated, because this line
			// still needs the old position.
			floor.m_tileObjects [tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty (true);
			floor.m_tileObjects [newPosition.m_x, newPosition.m_y].SetDirty (true);

			tileObject.m_state.m_position = newPosition;
			// The move orientation is applied and the float move position snapped onto the new
			// tile.
			tileObject.Orientation = tileObject.m_state.m_moveOrientation;
			tileObject.m_state.m_movePosition = new Vector2f(newPosition);
			
            // Returns true after a successful move. Every failure returns false before any state
            // changes.
            return true;
        }		

		/// <summary>
		/// Removes every part from the moving lists and the composite from all floors, then
		/// detaches each part from its department and destroys it.
		/// </summary>
		public void RemoveMovingCompositeObject(CompositeObject compositeObject)
		{
			// Every floor is searched, and parts are removed from any moving list that holds them.
			foreach (Floor floor in Hospital.Instance.m_floors) {
				foreach (EntityIDPointer<TileObject> partPointer in compositeObject.m_compositeObjectPersistentData.m_parts) {
					if (floor.m_movingObjects.Contains(partPointer.GetEntity()))
					{
						floor.m_movingObjects.Remove (partPointer.GetEntity ());
					}
				}
				if (floor.m_compositeObjects.Contains(compositeObject))
				{
					floor.m_compositeObjects.Remove (compositeObject);
				}
			}
			// After the floor lists are cleaned, each part is removed from its own department's
			// objects and destroyed.
			foreach (EntityIDPointer<TileObject> partPointer in compositeObject.m_compositeObjectPersistentData.m_parts) {
                TileObject part = partPointer.GetEntity();
				part.m_state.m_department.GetEntity().RemoveObject(part);
				part.Destroy();
			}
		}

		/// <summary>
		/// Clears the object from every floor's moving list, then removes it from its department
		/// and destroys it, even if no moving list held it.
		/// </summary>
		public void RemoveMovingObject(TileObject tileObject)
		{
			foreach (Floor floor in Hospital.Instance.m_floors) {
				if (floor.m_movingObjects.Contains(tileObject))
				{
					floor.m_movingObjects.Remove (tileObject);
				}
			}

			tileObject.m_state.m_department.GetEntity ().RemoveObject (tileObject);
			tileObject.Destroy();
		}
		
		/// <summary>
		/// Same checks as MoveObject, without changing anything.
		/// </summary>
		public bool CanMoveObject(TileObject tileObject, Vector2i newPosition)
		{
			// Runs MoveObject's checks and warnings without changing any state.
			Floor floor = Hospital.Instance.m_floors [tileObject.GetFloorIndex ()];
			
			if (tileObject.m_state.m_moving) {
				if (floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != null && floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != tileObject) {
					tileObject.LogWarning ("Can't move object, something is already at " + newPosition);
					return false;
				}
			} else {
				if (floor.m_tileObjects [tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject != tileObject) {
					tileObject.LogWarning ("Can't move non-center object at " + newPosition);
					return false;
				}
				if (floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != null && floor.m_tileObjects [newPosition.m_x, newPosition.m_y].m_centerObject != tileObject) {
					tileObject.LogWarning ("Can't move object, something is already at " + newPosition);
					return false;
				}
			}
			
			
			return true;
		}
		
		/// <summary>
		/// Takes a center object off its tile into the floor's moving list. MoveObject completes
		/// the move later. Non-center objects are refused.
		/// </summary>
		public bool PickUpObject(TileObject tileObject)
        {
			Floor floor = Hospital.Instance.m_floors [tileObject.GetFloorIndex ()];
			
			// Only the center object of its own tile can be picked up.
			if (floor.m_tileObjects [tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject != tileObject) {
				tileObject.LogWarning ("Can't move non-center object at " + tileObject.m_state.m_position );
				return false;
			}
			// The tile is emptied, and the object is tracked in m_movingObjects until MoveObject
			// places it.
			floor.m_tileObjects [tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject = null;
			floor.m_movingObjects.Add (tileObject);
			
			// The emptied tile is marked for refresh.
			floor.m_tileObjects [tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty (true);
			
			// m_moving makes MoveObject and CanMoveObject take the picked-up path.
			tileObject.m_state.m_moving = true;
			return true;
		}

        /// <summary>
        /// Without spawners, a roll of 0–99 picks a side: above 50 (49 values) spawns at the left
        /// edge (0,2), otherwise at the right edge.
        /// </summary>
        public Vector2i GetRandomSpawnPosition()
        {
			// Spawn points are read from the ground floor only.
			Floor groundFloor = Hospital.Instance.GetGroundFloor();
			if (groundFloor.m_spawners == null || groundFloor.m_spawners.Count == 0)
			{
				int random = UnityEngine.Random.Range(0, FLOOR_DISTANCE_FACTOR);
				
				if (random > 50)
				{
					return new Vector2i(0, 2);
				}
				// The right edge is x = width - 1, at y = 2.
				return new Vector2i(groundFloor.m_size.m_x - 1, 2);
					
			}

			// Each spawner is equally likely, and its stored position is returned.
			TileObject spawner = groundFloor.m_spawners[UnityEngine.Random.Range(0, groundFloor.m_spawners.Count)];
            return spawner.m_state.m_position;
        }

        public Vector2i GetClosestAccessibleElevatorPosition(WalkComponent walkComponent)
        {
			// Only the walker's current floor is scanned, across the whole grid.
			Floor floor = Hospital.Instance.m_floors [walkComponent.GetFloorIndex ()];
            int closestDist = int.MaxValue;
            TileObject toReturn = null;
            Vector2i currentTile = walkComponent.GetCurrentTile();
            for (int x = 0; x < floor.Size.m_x; ++x)
            {
                for (int y = 0; y < floor.Size.m_y; ++y)
                {
                    TileObject elevator = floor.m_tileObjects[x, y].m_centerObject;
                    if (elevator != null && elevator.HasTag("elevator"))
                    {
						// Patient-accessible elevators suit everyone. Employees may also use ones
						// accessible only to staff. The result is ZERO_VECTOR when there is none.
						if (floor.m_accessibilityPatients [x, y] != 2 || (walkComponent.m_entity.GetComponent<EmployeeComponent>() != null && floor.m_accessibility [x, y] != 2))
						{
	                        // Squared distance from the walker's current tile.
	                        int dist = (elevator.m_state.m_position.m_x - currentTile.m_x) * (elevator.m_state.m_position.m_x - currentTile.m_x) + (elevator.m_state.m_position.m_y - currentTile.m_y) * (elevator.m_state.m_position.m_y - currentTile.m_y);
	                        if (dist < closestDist)
	                        {
	                            toReturn = elevator;
	                            closestDist = dist;
	                        }
						}
                    }
                }
            }

            // ZERO_VECTOR when no usable elevator exists.
            return toReturn != null ? toReturn.m_state.m_position : Vector2i.ZERO_VECTOR;
        }

        /// <summary>
        /// Any one required tag matching is enough. Missing tags are logged and return false.
        /// </summary>
        public bool IsRoomValidForTreatment(Room room, GameDBTreatment treatment)
        {
            if (treatment.Procedure.RequiredRoomTags != null)
            {
                foreach (string requiredTag in treatment.Procedure.RequiredRoomTags)
                {
                    if (room.m_roomPersistentData.m_roomType.Entry.HasTag(requiredTag))
                    {
                        return true;
                    }
                }
            }
            else
            {
                Debug.LogError("Treatment with missing room tags: " + treatment.DatabaseID);
            }

            return false;
        }

        /// <summary>
        /// Required tags are tried in order, so an earlier tag takes precedence over room order.
        /// Rooms must be exactly OK or MISSING_STAFF.
        /// </summary>
        public Room FindRoomForTreatment(GameDBTreatment treatment, Department department, bool excludeOutpatientRooms=false)
        {
            // RECEIPT and PRESCRIPTION treatments log a warning and return null before any room is
            // examined.
            if (treatment.TreatmentType == TreatmentType.RECEIPT || treatment.TreatmentType == TreatmentType.PRESCRIPTION)
            {
                Debug.LogWarning("Shouldn't be searching for room for RECEIPTs or PRESCRIPTIONs");
                return null;
            }

            if (treatment.Procedure.RequiredRoomTags != null)
            {
                foreach (string requiredTag in treatment.Procedure.RequiredRoomTags)
                {
                    foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
                    {
                        GameDBRoomType roomType = roomPointer.GetEntity().m_roomPersistentData.m_roomType.Entry;
                        if (roomType.HasTag(requiredTag))
                        {
                            // With excludeOutpatientRooms set, rooms that accept outpatients are
                            // passed over.
                            if (excludeOutpatientRooms && roomType.AcceptsOutpatients)
                            {
                                continue;
                            }

                            // Validity must equal OK or MISSING_STAFF. The first such room for the
                            // earliest tag is returned.
                            if (roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK || roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                            {
                                return roomPointer.GetEntity();
                            }			
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Treatment with missing room tags: " + treatment.DatabaseID);
            }

            // Null when no room matched or the tags were missing.
            return null;
        }

        /// <summary>
        /// A null room is never valid. One matching required tag suffices.
        /// </summary>
        public bool IsRoomValidForExamination(Room room, GameDBExamination examination)
        {
            if (room == null)
            {
                return false;
            }
            foreach (string requiredTag in examination.Procedure.RequiredRoomTags)
            {

                if (room.m_roomPersistentData.m_roomType.Entry.HasTag(requiredTag))
                {
                    return true;
                }			

            }

            return false;
        }

        /// <summary>
        /// Tag order takes precedence over room order, as in FindRoomForTreatment.
        /// </summary>
        public Room FindRoomForExamination(GameDBExamination examination, Department department, bool excludeOutpatientRooms=false)
        {
            if (examination.Procedure.RequiredRoomTags != null)
            {
                foreach (string requiredTag in examination.Procedure.RequiredRoomTags)
                {
                    foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
                    {
                        GameDBRoomType roomType = roomPointer.GetEntity().m_roomPersistentData.m_roomType.Entry;
                        if (roomType.HasTag(requiredTag))
                        {
                            // With excludeOutpatientRooms set, outpatient rooms are skipped.
                            if (excludeOutpatientRooms && roomType.AcceptsOutpatients)
                            {
                                continue;
                            }

                            // Validity must equal OK or MISSING_STAFF exactly.
                            if (roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK || roomPointer.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                            {
                                return roomPointer.GetEntity();
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Examination with missing room tags: " + examination.DatabaseID);
            }

            return null;
        }

        public int CountFoundations()
        {
            // Delegates to the ground floor's CountFoundations, so other floors are not counted.
            return Hospital.Instance.GetGroundFloor().CountFoundations();
        }

        public Vector2i DEBUG_GetPedestiranSpawnPosition()
        {
            // Fixed tile (0,1) on the left edge.
            return new Vector2i(0, 1);
        }

        public Vector2i DEBUG_GetPedestiranDestinationPosition()
        {
            Floor groundFloor = Hospital.Instance.GetGroundFloor();
            // Right edge of the ground floor, at y = 1.
            return new Vector2i(groundFloor.m_size.m_x - 1, 1);
        }

        /// <summary>
        /// Squared distance over each tile's top object, whole floor including borders.
        /// </summary>
        public TileObject DEBUG_FindClosestObject(Vector2i position, int floorIndex)
        {
            int closestDist = int.MaxValue;
            TileObject ret = null;
            Floor floor = Hospital.Instance.m_floors[floorIndex];

            for (int x = 0; x < floor.Size.m_x; ++x)
            {
                for (int y = 0; y < floor.Size.m_y; ++y)
                {
                    // GetTopObject is called with ObjectPickerModifier.None and both flags false.
                    TileObject obj = floor.m_tileObjects[x, y].GetTopObject(MapEditorUIController.ObjectPickerModifier.None, false, false);

                    if (obj != null)
                    {
                        int dist = (obj.m_state.m_position.m_x - position.m_x) * (obj.m_state.m_position.m_x - position.m_x) + (obj.m_state.m_position.m_y - position.m_y) * (obj.m_state.m_position.m_y - position.m_y);
                        // Strict less-than keeps the first object in x, y scan order on ties.
                        if (dist < closestDist)
                        {
                            ret = obj;
                            closestDist = dist;
                        }
                    }
                }
            }

            return ret;
        }

		/// <summary>
		/// Shared scratch list for the lowest-workload searches. Each search clears it at the start
		/// and picks its result from it, so these searches must not run nested or at the same time.
		/// </summary>
		private static List<Entity> sm_queryCharacters = new List<Entity>();
        /// <summary>
        /// Shared scratch list for FindNurseAssignedToARoomType. It is cleared on every call, so
        /// that method must not re-enter itself. It starts with room for 10 departments.
        /// </summary>
        private static List<Department> m_queryDepartments = new List<Department>(10);
    }
}
