/*
 * Keeps one hospital employee's persistent work state and runs the rules built on it: claiming and
 * releasing a workplace, salary, experience and level-ups, mood modifiers from boss, room and
 * perks, role permission bits, and skill training. Workplace control runs from FindWorkplace or
 * SetWorkplace into SetWorkspaceObject, which claims a desk for the current shift, sets the home
 * room and recomputes roles. ResetWorkspace and GoToCommonRoom undo a claim or park the employee
 * in a common room. Role permissions live in the m_allowedRolesFlags bitmask, which CacheRoleCount
 * and ResetRoles rewrite from occupation, skills and home room, with every change raising
 * m_rolesDirty. Training keeps a queue of skills whose first entry UpdateTraining advances by one
 * hour per non-busy call, while ToggleTraining edits the queue and charges its cost.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace Solrelix
{
    /// <summary>
    /// Component attached to an employee entity; most methods reach sibling components (perks,
    /// mood, behavior, walking, personal info) through m_entity and call them without null checks,
    /// so those components must be present.
    /// </summary>
    public class EmployeeComponent : GLib.Component
    {
        // Dynamic state
        public EmployeeComponentPersistentData m_state;

        // Caching
        private int m_cachedRoleCount;
        /// <summary>
        /// Raised by SetAllowedRole and ResetRoles whenever the role bitmask changes; nothing in
        /// this class clears it, so the reader that consumes the change is responsible for
        /// resetting it.
        /// </summary>
        public bool m_rolesDirty;

        /// <summary>
        /// Indexed directly by m_state.m_level when a level-up message is built; slot 0 is a
        /// placeholder because levels start at 1, and the six entries cover doctor levels 1 to 5,
        /// matching the doctor cap of 5 in AddExperiencePoints.
        /// </summary>
        public static string[] sm_levelLocalizationIDsDoctor =
            {"NONE", "DOCTOR_LEVEL_1", "DOCTOR_LEVEL_2", "DOCTOR_LEVEL_3", "DOCTOR_LEVEL_4", "DOCTOR_LEVEL_5"};

        /// <summary>
        /// Four entries cover nurse levels 1 to 3, matching the non-doctor level cap of 3 in
        /// AddExperiencePoints; raising that cap without extending this array would index past its
        /// end.
        /// </summary>
        public static string[] sm_levelLocalizationIDsNurse =
            {"NONE", "NURSE_LEVEL_1", "NURSE_LEVEL_2", "NURSE_LEVEL_3"};

        /// <summary>
        /// Same layout as the nurse table: placeholder at 0, then levels 1 to 3.
        /// </summary>
        public static string[] sm_levelLocalizationIDsLabSpecialist =
            {"NONE", "LAB_SPECIALIST_LEVEL_1", "LAB_SPECIALIST_LEVEL_2", "LAB_SPECIALIST_LEVEL_3"};

        /// <summary>
        /// Same layout as the nurse table; janitors use it with the generic level-up message only.
        /// </summary>
        public static string[] sm_levelLocalizationIDsJanitor =
            {"NONE", "JANITOR_LEVEL_1", "JANITOR_LEVEL_2", "JANITOR_LEVEL_3"};

        /// <summary>
        /// Builds fresh state for a new hire: efficiency 1, level 1, an empty supervised list, new
        /// training data, and every role bit set so all roles start allowed until CacheRoleCount or
        /// ResetRoles narrows them.
        /// </summary>
        public EmployeeComponent(Entity parent) : base(parent)
        {
            // Fields not named here keep their type defaults, such as a zero employee type, which
            // FixCompatibility later infers from the behavior components.
            m_state = new EmployeeComponentPersistentData
            {
                m_efficiency = 1.0f,
                m_level = 1,
                m_supervisedEmployees = new List<EntityIDPointer<Entity>>(),
                // Default to allowed for all
                m_allowedRolesFlags = 0xFFFFFFFF,

                m_trainingData = new TrainingData()
            };
        }

        /// <summary>
        /// Adopts the supplied state object as-is with no defaults filled in; FixCompatibility
        /// repairs missing or zero fields for state built this way.
        /// </summary>
        public EmployeeComponent(Entity parent, EmployeeComponentPersistentData state) : base(parent)
        {
            // The component and whoever supplied the state share this object, so later edits are
            // seen by both.
            m_state = state;
        }

        /// <summary>
        /// Replaces missing or out-of-range fields with the same defaults the first constructor
        /// uses, so state with absent or zero values behaves like a fresh hire.
        /// </summary>
        public void FixCompatibility()
        {
            // A null list would break any code that adds to or iterates the supervised employees.
            if (m_state.m_supervisedEmployees == null)
                m_state.m_supervisedEmployees = new List<EntityIDPointer<Entity>>();

            // Efficiency of zero or below is treated as unset and reset to full;
            // GetEfficiencyPercent does not read it, but OnDayStart and the alcoholism check write
            // it.
            if (m_state.m_efficiency <= 0f)
                m_state.m_efficiency = 1f;

            // Level must be at least 1 because the level localization tables map index 0 to a
            // placeholder.
            if (m_state.m_level <= 0)
                m_state.m_level = 1;

            // A zero bitmask would mean no role at all, so it is treated as unset and every role
            // bit is turned back on.
            if (m_state.m_allowedRolesFlags == 0)
                m_state.m_allowedRolesFlags = 0xFFFFFFFF;

            // Employee type 0 means unset; it is inferred from whichever behavior component the
            // entity carries.
            if (m_state.m_employeeType == 0)
            {
                // Checked in the order doctor, nurse, lab specialist, paramedic; an entity with
                // none of these becomes a janitor by default.
                if (m_entity.GetComponent<BehaviorDoctor>() != null)
                    m_state.m_employeeType = SolrelixTypes.CharacterDoctor;
                else if (m_entity.GetComponent<BehaviorNurse>() != null)
                    m_state.m_employeeType = SolrelixTypes.CharacterNurse;
                else if (m_entity.GetComponent<BehaviorLabSpecialist>() != null)
                    m_state.m_employeeType = SolrelixTypes.CharacterLabSpecialist;
                else if (m_entity.GetComponent<BehaviorParamedic>() != null)
                    m_state.m_employeeType = SolrelixTypes.CharacterParamedic;
                else
                    m_state.m_employeeType = SolrelixTypes.CharacterJanitor;
            }

            // The skill set repairs itself and needs the owning entity to do so.
            m_state.m_skillSet.FixCompatibility(m_entity);

            // Training methods index into m_trainingData without null checks, so it must exist.
            if (m_state.m_trainingData == null)
            {
                m_state.m_trainingData = new TrainingData();
            }
        }

        /// <summary>
        /// Counts the database roles this employee's occupation permits and, in the same loop,
        /// clears the bit of every role the employee cannot fill; it never sets a bit, so it only
        /// narrows permissions. A role that matches the occupation but fails the skill or workspace
        /// test is still counted, so the count is occupation-based.
        /// </summary>
        public void CacheRoleCount()
        {
            // Reset so repeated calls recount from zero instead of accumulating.
            m_cachedRoleCount = 0;

            foreach (GameDBEmployeeRole role in Database.Instance.GetEntries<GameDBEmployeeRole>())
            {
                // Occupation is the gate for counting; skill and workspace only decide whether the
                // bit stays on.
                if (HasOccupationForRole(role))
                {
                    m_cachedRoleCount++;

                    // Short-circuits, so the workspace test runs only when the skill test passes;
                    // both read the current department and home room, so callers must set those
                    // first.
                    if (!HasSkillForRole(role) ||
                        !HasWorkspaceForRole(role))
                        SetAllowedRole(role.FlagBit, false);
                }
                else // Cannot be enabled
                {
                    // Roles outside the employee's occupation are forced off even if the default
                    // all-ones mask had them on.
                    SetAllowedRole(role.FlagBit, false);
                }
            }
        }

        /// <summary>
        /// Hands the live state object out for saving, so the saver sees current values.
        /// </summary>
        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Recomputes salary on every update so changes to level, perks or hire data are reflected
        /// at once; the elapsed time is not part of the formula.
        /// </summary>
        public override void Update(float deltaTime)
        {
            ComputeSalary();
        }

        /// <summary>
        /// Salary is base plus per-level pay plus a hire bonus; for example base 1000,
        /// SalaryPerLevel 200 at level 3 gives 600, and a hire bonus of 40 brings the total to
        /// 1640.
        /// </summary>
        public void ComputeSalary()
        {
            // Requires a CharacterPersonalInfoComponent with a resolved occupation entry; there is
            // no null check on either.
            GameDBOccupation occupation = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry;

            // The per-level hire extra is interpolated between the occupation's min and max by
            // m_hiredSalaryRandomization, then multiplied by m_hiredLevel and truncated: min 10,
            // max 30, randomization 0.5, hired level 2 gives 2 * (10 + 0.5 * 20) = 40.
            int hiredExtra = (int) (m_state.m_hiredLevel *
                               (occupation.SalaryHiredExtraPerLevelMin +
                                m_state.m_hiredSalaryRandomization *
                                (occupation.SalaryHiredExtraPerLevelMax - occupation.SalaryHiredExtraPerLevelMin)));

            // Uses the current level, so each level-up raises salary on the next update.
            int levelSalary = occupation.SalaryPerLevel * m_state.m_level;

            // The loyal discount applies only once the employee has levelled up after hiring, a
            // flag set by AddExperiencePoints.
            if (m_state.m_leveledUpAfterHire && m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_LOYAL"))
            {
                // Reveals the hidden perk the first time the discount is applied, passing the
                // bookmark state to the reveal.
                if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_LOYAL"))
                    m_entity.GetComponent<PerkComponent>().RevealPerk("PERK_LOYAL", m_entity.GetComponent<Behavior>().IsBookmarked());
                // Cuts 20 percent with integer division: 250 becomes 250 - 50 = 200, and 99
                // becomes 99 - 19 = 80 because 1980 / 100 truncates to 19.
                levelSalary -= (20 * levelSalary) / 100;
            }

            // Overwrites the stored salary, so anything written to m_salary elsewhere is lost at
            // the next update.
            m_state.m_salary = occupation.SalaryBase + levelSalary + hiredExtra;
        }

        /// <summary>
        /// Releases everything the employee holds at its workplace and marks the workplace as none
        /// by setting the position to ZERO_VECTOR, the value FindWorkplace treats as no workplace;
        /// the home room is cleared only when resetRoom is true.
        /// </summary>
        public void ResetWorkspace(bool resetRoom = false)
        {
            // Frees the tile only when this entity is the one reserving it, so a tile already
            // handed to someone else is left alone.
            if (MapScriptInterface.Instance.GetTileReservedBy(m_state.m_workPlacePosition, m_state.m_workPlaceFloorIndex) ==
                m_entity)
            {
                // Uses the stored floor index, so the index must still match the stored position.
                MapScriptInterface.Instance.FreeTile(m_state.m_workPlacePosition, m_state.m_workPlaceFloorIndex);
            }

            // Both shift slots are checked because the desk may be owned under either shift; each
            // is cleared only if it names this employee, leaving the other shift's owner in place.
            if (m_state.m_workDesk.GetEntity() != null &&
                m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerDay == m_entity)
            {
                m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerDay = null;
            }

            if (m_state.m_workDesk.GetEntity() != null &&
                m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerNight == m_entity)
            {
                m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerNight = null;
            }

            // Must run before the desk reference is cleared, because the chair is found from the
            // desk's use tile.
            ResetWorkChair();

            // Cleared after the owner slots and chair, which all need the desk.
            m_state.m_workDesk = (TileObject) null;

            // ZERO_VECTOR doubles as the no-workplace marker, so tile (0, 0) cannot serve as a
            // real workplace.
            m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;

            if (resetRoom)
                m_state.m_homeRoom = (Room) null;
        }

        /// <summary>
        /// Frees the chair at the desk only if this employee is recorded as its user.
        /// </summary>
        public void ResetWorkChair()
        {
            // Each GetWorkChair call looks the chair up again and may log and clear a broken desk
            // reference.
            if (GetWorkChair() != null && GetWorkChair().User == m_entity)
            {
                GetWorkChair().User = (Entity)null;
            }
        }

        /// <summary>
        /// Resolves a workplace in stages: drop a desk whose entity is gone, leave a home room
        /// whose equipment fails, look for a desk near the walk destination when a home room
        /// exists, and otherwise look near the current tile using the stored department. When a
        /// desk is already held, the final branch just re-reads the home room and use tile from it.
        /// </summary>
        public void FindWorkplace()
        {
            // A desk reference whose entity no longer exists is treated as no desk, so the
            // searches below can run.
            if (m_state.m_workDesk != null && m_state.m_workDesk.GetEntity() == null)
            {
                m_state.m_workDesk = (TileObject) null;
                m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
            }

            // This can be null if we are a janitor and were removed from another supervisor, but maybe we now are the supervisor of a newly built section that has janitor workplace
            if (m_state.m_homeRoom != null && !m_state.m_homeRoom.GetEntity().GetEquipmentOk())
            {
                // A home room with failing equipment is abandoned entirely, including the home
                // room reference, before falling back to a common room.
                ResetWorkspace(true);
                // GoToCommonRoom may leave the home room null, which the no-workspace flags
                // record.
                GoToCommonRoom();
                return;
            }

            // We may have a home room, but no workspace. Let's find one.
            if (m_state.m_workDesk == null && m_state.m_workPlacePosition == Vector2i.ZERO_VECTOR &&
                m_state.m_homeRoom.GetEntity() != null)
            {
                // The first search starts from the walk destination tile on the stored workplace
                // floor and uses the behavior's department and room tag, restricted to the
                // employee's shift.
                TileObject closestWorkspace = MapScriptInterface.Instance.FindClosestWorkspace(
                    m_entity.GetComponent<WalkComponent>().GetDestinationTile(),
                    m_state.m_workPlaceFloorIndex,
                    m_entity.GetComponent<Behavior>().GetDepartment(),
                    m_entity.GetComponent<Behavior>().GetWorkspaceRoomTag(), m_state.m_shift, this);
                if (closestWorkspace != null)
                {
                    // A workspace found outside any room is not claimed; the employee loses the
                    // home room and is sent to a common room instead.
                    Room closestRoom = MapScriptInterface.Instance.GetRoomAt(closestWorkspace.m_state.m_position, closestWorkspace.GetFloorIndex());

                    if (closestRoom != null)
                    {
                        // After this claim the desk is set, so the second-pass condition below
                        // fails and control reaches the final branch, which re-reads the room and
                        // use tile from the new desk.
                        SetWorkspaceObject(closestWorkspace);
                    }
                    else
                    {
                        m_state.m_homeRoom = (Room) null;
                        GoToCommonRoom();
                        return;
                    }
                }
                else
                {
                    // No workspace for this employee
                    m_state.m_homeRoom = (Room) null;
                    // Returning here skips the second pass, so one call makes a single search
                    // attempt in this case.
                    GoToCommonRoom();
                    return;
                }
            }

            // Second pass
            if (m_state.m_workDesk == null && m_state.m_workPlacePosition == Vector2i.ZERO_VECTOR &&
                m_state.m_homeRoom.GetEntity() == null)
            {
                // The second search starts from the current tile and current floor and uses
                // m_state.m_department rather than the behavior's department, for employees with
                // no home room entity.
                TileObject closestWorkspace = MapScriptInterface.Instance.FindClosestWorkspace(
                    m_entity.GetComponent<WalkComponent>().GetCurrentTile(),
                    m_entity.GetComponent<WalkComponent>().GetFloorIndex(),
                    m_state.m_department.GetEntity(), m_entity.GetComponent<Behavior>().GetWorkspaceRoomTag(), 
                    m_state.m_shift, this);
                if (closestWorkspace != null)
                {
                    SetWorkspaceObject(closestWorkspace);
                }
                else
                {
                    // No desk anywhere: the employee waits in a common room, which may also fail
                    // and set the long-term no-workspace flag.
                    GoToCommonRoom();
                }
            }
            else if (m_state.m_workDesk != null)
            {
                // An existing desk means the employee has a workspace, so any pending no-workspace
                // warning is cleared before the room and use tile are refreshed from the desk.
                ResetNoWorkSpaceFlags();
                m_state.m_homeRoom =
                    MapScriptInterface.Instance.GetRoomAt(m_state.m_workDesk.GetEntity().m_state.m_position,
                        m_state.m_workDesk.GetEntity().GetFloorIndex());
                // The workplace position is the desk's use tile, not the desk's own tile.
                m_state.m_workPlacePosition = m_state.m_workDesk.GetEntity().GetDefaultUseTile();
            }
        }

        /// <summary>
        /// Claims the desk for whichever shift the employee is on, records desk, use tile and
        /// floor, optionally walks there, clears no-workspace flags, sets the home room from the
        /// desk's room and then recomputes roles.
        /// </summary>
        private void SetWorkspaceObject(TileObject deskObject)
        {
            // Any shift other than DAY claims the night slot.
            if (m_state.m_shift == Shift.DAY)
            {
                deskObject.m_state.m_workspaceOwnerDay = m_entity;
            }
            else
            {
                deskObject.m_state.m_workspaceOwnerNight = m_entity;
            }

            m_state.m_workDesk = deskObject;
            Vector2i defaultUse = deskObject.GetDefaultUseTile();
            m_state.m_workPlacePosition = defaultUse;
            m_state.m_workPlaceFloorIndex = deskObject.GetFloorIndex();

            // Behavior decides whether the employee walks to the new desk immediately or keeps its
            // current destination.
            if (m_entity.GetComponent<Behavior>().ShouldMoveToNewWorkspace())
                m_entity.GetComponent<WalkComponent>()
                    .SetDestination(m_state.m_workPlacePosition, deskObject.GetFloorIndex());

            ResetNoWorkSpaceFlags();
            // The home room must be set before CacheRoleCount, because workspace role checks read
            // the home room type.
            m_state.m_homeRoom =
                MapScriptInterface.Instance.GetRoomAt(deskObject.m_state.m_position, deskObject.GetFloorIndex());

            // Role availability depends on the new room, so the count and bits are refreshed on
            // every claim.
            CacheRoleCount();
        }

        /// <summary>
        /// Returns the office chair at the desk, or null; as a side effect it logs and drops a desk
        /// reference whose entity has disappeared.
        /// </summary>
        public TileObject GetWorkChair()
        {
            if (m_state.m_workDesk == null) return null;
            if (m_state.m_workDesk.GetEntity() == null)
            {
                m_entity.LogError("Had to delete broken workplace!");
                m_state.m_workDesk = null;
                return null;
            }

            return GetChairForItem(m_state.m_workDesk.GetEntity());
        }

        /// <summary>
        /// The chair is whatever center object stands on the item's default use tile, accepted only
        /// when tagged office_chair; any other object there yields null.
        /// </summary>
        public static TileObject GetChairForItem(TileObject usedItem)
        {
            Vector2i defaultUse = usedItem.GetDefaultUseTile();
            TileObject chairAt = MapScriptInterface.Instance.GetCenterObjectAt(defaultUse, usedItem.GetFloorIndex());
            if (chairAt != null && chairAt.HasTag("office_chair"))
                return chairAt;

            return null;
        }

        /// <summary>
        /// Sends the employee to a valid common room of its department and uses a random free
        /// staff-accessible tile there as the workplace; the desk reference is not changed.
        /// </summary>
        public void GoToCommonRoom()
        {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
            // May return null when the department has no valid common room.
            m_state.m_homeRoom =
                MapScriptInterface.Instance.FindValidRoomWithType(roomType, m_state.m_department.GetEntity());

            // Notifies only once until ResetNoWorkSpaceFlags clears the reported flag; janitors
            // and fired employees never get this notification.
            if (!m_state.m_noWorkSpaceReported && m_entity.GetComponent<BehaviorJanitor>() == null && !IsFired())
            {
                NotificationManager.GetInstance()
                    .AddMessage(m_entity, "NOTIF_NO_WORKSPACE", string.Empty, string.Empty, string.Empty);
                m_state.m_noWorkSpaceReported = true;
            }

            if (m_state.m_homeRoom != null)
            {
                // A random tile each call, so repeated visits spread idle staff across the room.
                m_state.m_workPlacePosition =
                    MapScriptInterface.Instance.GetRandomFreePosition(m_state.m_homeRoom.GetEntity(), AccessRights.STAFF);
                m_state.m_workPlaceFloorIndex = m_state.m_homeRoom.GetEntity().GetFloorIndex();
            }
            else
            {
                // Having neither desk nor common room raises the long-term flag, which
                // ResetNoWorkSpaceFlags clears.
                m_state.m_noWorkSpaceForLongTime = true;
            }
        }

        /// <summary>
        /// Assigns a workplace explicitly from a tile, or from a given object: the object is the
        /// supplied one, else the tile's attachment object, else a center object tagged
        /// janitor_workspace. Unlike SetWorkspaceObject it does not set the home room, recompute
        /// roles or clear no-workspace flags.
        /// </summary>
        public void SetWorkplace(Vector2i position, int floorIndex, Shift shift, TileObject workspaceObject = null)
        {
            TileObject atPlace = workspaceObject;
            // The position must lie inside the floor's tile array; it is used as a direct index.
            if (atPlace == null)
                atPlace = Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y]
                    .m_attachmentObject;

            if (atPlace == null &&
                Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_centerObject != null &&
                Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_centerObject
                    .HasTag("janitor_workspace"))
                atPlace = Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_centerObject;

            // When no object is found, only the floor index below changes; shift, desk and
            // position keep their old values.
            if (atPlace != null)
            {
                // A shift value other than DAY or NIGHT claims no owner slot but is still stored
                // below.
                switch (shift)
                {
                    case Shift.DAY:
                        atPlace.m_state.m_workspaceOwnerDay = m_entity;
                        break;
                    case Shift.NIGHT:
                        atPlace.m_state.m_workspaceOwnerNight = m_entity;
                        break;
                }

                m_state.m_shift = shift;

                m_state.m_workDesk = atPlace;
                Vector2i defaultUse = atPlace.GetDefaultUseTile();
                // The stored position is the object's use tile, which may differ from the position
                // passed in.
                m_state.m_workPlacePosition = defaultUse;
                if (m_entity.GetComponent<Behavior>().ShouldMoveToNewWorkspace())
                    m_entity.GetComponent<WalkComponent>().SetDestination(m_state.m_workPlacePosition, floorIndex);
            }

            // Set even when nothing was claimed, so the floor can disagree with the kept workplace
            // position.
            m_state.m_workPlaceFloorIndex = floorIndex;
        }

        /// <summary>
        /// Starts a new day: full efficiency, a fresh random commute offset, cleared no-workspace
        /// flags, then the alcoholism roll, which runs last so it can override both efficiency and
        /// commute time.
        /// </summary>
        public void OnDayStart()
        {
            m_state.m_efficiency = 1.0f;

            // Should we arrive slightly earlier or later?
            if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_LONG_COMMUTE"))
            {
                // Long commuters get a positive offset between 0.25 and 2 hours, which
                // ShouldStartCommuting ignores because it acts only on negative offsets.
                m_state.m_commuteTime = Random.Range(0.25f, 2f);
            }
            else if (m_state.m_homeRoom.GetEntity() != null && m_state.m_homeRoom.GetEntity().GetFloorIndex() > 0)
            {
                // High floor
                if (m_state.m_homeRoom.GetEntity().GetCenter().m_y < 40f)
                    m_state.m_commuteTime = Random.Range(-0.5f, -0.125f);
                else
                    m_state.m_commuteTime = Random.Range(-0.75f, -0.25f);
            }
            else
            {
                // Ground-floor employees, or those without a home room entity, leave up to a
                // quarter hour before shift start.
                m_state.m_commuteTime = Random.Range(-0.25f, 0f);
            }

            ResetNoWorkSpaceFlags();
            // Must follow the commute assignment above, since a drunk day overwrites it.
            CheckAlcoholismPerk();
        }

        /// <summary>
        /// Gives a day-shift employee with the alcoholism perk a 4 percent chance to arrive late at
        /// half efficiency; Random.Range with integers excludes the upper bound, so values 0 to 3
        /// out of 0 to 99 trigger it.
        /// </summary>
        private void CheckAlcoholismPerk()
        {
            // Random drunk employees (performance down for the day)
            if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_ALCOHOLISM") &&
                m_state.m_shift == Shift.DAY && Random.Range(0, 100) < 4)
            {
                // Gives 2 to 4 hours; being positive, ShouldStartCommuting returns false for this
                // offset.
                m_state.m_commuteTime = 2f + Random.Range(0f, 2f);
                m_state.m_efficiency = 0.5f;
                // The notification and reveal happen only while the perk is still hidden, so later
                // drunk days are silent apart from the modifier.
                if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_ALCOHOLISM"))
                {
                    NotificationManager.GetInstance()
                        .AddMessage(m_entity, "NOTIF_EMPLOYEE_GOT_DRUNK", string.Empty, string.Empty, string.Empty);
                    m_entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_ALCOHOLISM");
                }
                // Added on every drunk day, independent of whether the perk was already revealed.
                m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_HUNGOVER");
            }
        }

        public bool HasSkill(string skillDatabaseID)
        {
            return m_state.m_skillSet.HasSkill(skillDatabaseID);
        }

        public bool HasSkill(GameDBSkill gameDBSkill)
        {
            return m_state.m_skillSet.HasSkill(gameDBSkill);
        }

        /// <summary>
        /// Returns true on the first required skill the employee has; an empty array gives false.
        /// </summary>
        public bool HasAnySkill(DatabaseEntryRef<GameDBSkill>[] skills)
        {
            foreach (DatabaseEntryRef<GameDBSkill> requiredSkill in skills)
            {
                if (m_state.m_skillSet.HasSkill(requiredSkill.Entry))
                    return true;
            }

            return false;
        }

        public float GetSkillLevel(string skillDatabaseID)
        {
            return m_state.m_skillSet.GetSkillLevel(skillDatabaseID);
        }

        public float GetSkillLevel(GameDBSkill gameDBSkill)
        {
            return m_state.m_skillSet.GetSkillLevel(gameDBSkill);
        }

        /// <summary>
        /// Looks the skill up by database id and does nothing when the employee lacks it, so no
        /// experience is granted either.
        /// </summary>
        public void AddSkillPoints(string skillDatabaseID, int points, bool addToOverallLevel = true)
        {
            Skill skill = m_state.m_skillSet.GetSkill(Database.Instance.GetEntry<GameDBSkill>(skillDatabaseID));
            if (skill != null)
            {
                skill.AddPoints(points, m_entity);

                // Overall experience receives the same raw points, scaled later by the leveling
                // rate.
                if (addToOverallLevel)
                    AddExperiencePoints(points);
            }
        }

        /// <summary>
        /// Targets the first qualification, which must exist; the points also count as experience.
        /// </summary>
        public void AddSkillPointsToMainQualification(int points)
        {
            m_state.m_skillSet.m_qualifications[0].AddPoints(points, m_entity);
            AddExperiencePoints(points);
        }

        /// <summary>
        /// Converts points into level progress and performs at most one level-up per call, keeping
        /// the surplus; at the level cap, points keep accumulating without levelling.
        /// </summary>
        public void AddExperiencePoints(int points)
        {
            float levelingPercentage = (Database.Instance.GetEntry<GameDBTweakableFloat>("LEVELING_RATE_PERCENT").Value / 100f);
            // Gain is points times LEVELING_RATE_PERCENT / 100: 50 points at 20 percent give 10.
            // The perk adjustments below truncate to int before scaling, so 10 becomes 11 for fast
            // learners and 9 for slow learners, while a gain of 5 stays 5 for both because 550 /
            // 100 and 450 / 100 both truncate to 5.
            float levelGain = (float) points * levelingPercentage;

            if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST_LEARNER"))
            {
                // 10 % bonus
                m_state.m_points += ((int) levelGain * 110) / 100;
            }
            else if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SLOW_LEARNER"))
            {
                // 10 % slower
                m_state.m_points += ((int)levelGain * 90) / 100;
            }
            else
            {
                // Fractional gain is discarded, so calls worth under one point add nothing.
                m_state.m_points += (int) levelGain;
            }

            // Doctors cap at level 5, others at 3, matching the sizes of the localization tables.
            int maxPositiveLevel = m_entity.GetComponent<BehaviorDoctor>() != null ? 5 : 3;
            // With 400 needed, 395 points plus a gain of 11 reaches 406, levels up and leaves 6.
            if (m_state.m_points >= GetPointsNeededForNextLevel() && m_state.m_level < maxPositiveLevel)
            {
                m_state.m_points -= GetPointsNeededForNextLevel();
                m_state.m_level++;

                // Marks that salary may take the loyal discount in ComputeSalary.
                m_state.m_leveledUpAfterHire = true;

                // Leveling up exposes learning perks that were still hidden.
                if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_FAST_LEARNER"))
                    m_entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_FAST_LEARNER");
                if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_SLOW_LEARNER"))
                    m_entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_SLOW_LEARNER");

                // Reaching level 2 announces the first specialization and a doctor's level 4 the
                // second; other levels use the generic message.
                string notif = "NOTIF_CHARACTER_LEVELED_UP";
                if (m_state.m_level == 2)
                {
                    notif = "NOTIF_CHARACTER_LEVELED_UP_FIRST_SPECIALIZATION";
                }
                else if (m_state.m_level == 4 && m_entity.GetComponent<BehaviorDoctor>() != null)
                {
                    notif = "NOTIF_CHARACTER_LEVELED_UP_SECOND_SPECIALIZATION";
                }

                if (m_entity.GetComponent<BehaviorDoctor>() != null)
                {
                    // A doctor above level 1 without a first specialization receives one from the
                    // skill set.
                    if (m_state.m_level > 1 && m_state.m_skillSet.m_specialization1 == null)
                    {
                        m_state.m_skillSet.AddFirstSpecialization();
                    }

                    // The second specialization comes from the doctor's department type at level
                    // 1.0 and needs the department entity to exist.
                    if (m_state.m_level > 3 && m_state.m_skillSet.m_specialization1 != null &&
                        m_state.m_skillSet.m_specialization2 == null)
                    {
                        m_state.m_skillSet.AddSecondSpecialization(m_state.m_department.GetEntity().GetDepartmentType(),
                            1.0f);
                    }

                    // The level name is looked up by the new level, so the doctor table must cover
                    // every level up to the cap.
                    NotificationManager.GetInstance().AddMessage(m_entity, notif,
                        StringTable.GetInstance().GetLocalizedText(sm_levelLocalizationIDsDoctor[m_state.m_level]),
                        string.Empty, string.Empty);
                }
                else if(m_entity.GetComponent<BehaviorNurse>() != null)
                {

                    if (m_state.m_level > 1 && m_state.m_skillSet.m_specialization1 == null)
                    {
                        // A nurse's first specialization is picked at random from three
                        // candidates; the integer Random.Range excludes its upper bound, so every
                        // index from 0 to 2 is possible.
                        GameDBSkill[] possibleSpecializations =
                        {
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST")
                        };
                        m_state.m_skillSet.m_specialization1 =
                            new Skill(possibleSpecializations[Random.Range(0, possibleSpecializations.Length)], 1.0f);
                    }

                    NotificationManager.GetInstance().AddMessage(m_entity, notif,
                        StringTable.GetInstance().GetLocalizedText(sm_levelLocalizationIDsNurse[m_state.m_level]), 
                        string.Empty, string.Empty);
                }
                else if(m_entity.GetComponent<BehaviorLabSpecialist>() != null)
                {
                    if (m_state.m_level > 1 && m_state.m_skillSet.m_specialization1 == null)
                    {
                        // Lab specialists pick uniformly from four specializations, also starting
                        // at level 1.0.
                        GameDBSkill[] possibleSpecializations =
                        {
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY")
                        };
                        m_state.m_skillSet.m_specialization1 =
                            new Skill(possibleSpecializations[Random.Range(0, possibleSpecializations.Length)], 1.0f);
                    }

                    NotificationManager.GetInstance().AddMessage(m_entity, notif,
                        StringTable.GetInstance().GetLocalizedText(sm_levelLocalizationIDsLabSpecialist[m_state.m_level]),
                        string.Empty, string.Empty);
                }
                else if(m_entity.GetComponent<BehaviorJanitor>() != null)
                {
                    // Janitors have no specialization, so the specialization message chosen at
                    // level 2 is replaced by the generic one.
                    notif = "NOTIF_CHARACTER_LEVELED_UP";
                    NotificationManager.GetInstance().AddMessage(m_entity, notif,
                        StringTable.GetInstance().GetLocalizedText(sm_levelLocalizationIDsJanitor[m_state.m_level]),
                        string.Empty, string.Empty);
                }
                else
                {
                    // Reached by employees with none of the four behaviors, such as paramedics.
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_CHARACTER_LEVELED_UP", "TODO",
                        string.Empty, string.Empty);
                }
            }
        }

        /// <summary>
        /// Every level costs the same 400 points regardless of current level.
        /// </summary>
        public int GetPointsNeededForNextLevel()
        {
            return 400;
        }

        /// <summary>
        /// Brings boss-related mood modifiers in line with the current supervisor: a good boss
        /// gives the good-boss modifier and removes the has-boss one, any other boss gives
        /// has-boss, and no supervisor gives no-boss after removing both boss modifiers.
        /// </summary>
        public void CheckBossModifiers()
        {
            Entity supervisor = m_state.m_supervisor != null ? m_state.m_supervisor.GetEntity() : null;
            if (supervisor != null)
            {
                if (supervisor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GOOD_BOSS"))
                {
                    // Unlocked on every call that finds a good boss.
                    AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_RIGHT_BOSS"));
                    if (supervisor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_GOOD_BOSS"))
                        supervisor.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_GOOD_BOSS");

                    if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_HAS_BOSS"))
                        m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_HAS_BOSS");
                    m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_GOOD_BOSS");
                }
                else
                {
                    m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_HAS_BOSS");
                }

                // Any supervisor, good or not, removes the no-boss modifier.
                if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NO_BOSS"))
                    m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NO_BOSS");
            }
            else
            {
                if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_HAS_BOSS"))
                    m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_HAS_BOSS");

                if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_GOOD_BOSS"))
                    m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_GOOD_BOSS");

                m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NO_BOSS");
            }
        }

        /// <summary>
        /// Adds the depressed modifier on every call for an employee with that perk and reveals the
        /// perk once, passing the bookmark state to the reveal.
        /// </summary>
        public void CheckMoodModifiers(bool isBookmarked)
        {
            if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DEPRESSED"))
            {
                if(m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_DEPRESSED"))
                    m_entity.GetComponent<PerkComponent>().RevealPerk("PERK_DEPRESSED", isBookmarked);
                m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DEPRESSED");
            }
        }

        /// <summary>
        /// Chooses between the nice and ugly environment modifiers by whether a free decoration
        /// exists in the home room, searched from the employee's grid position; with no home room
        /// the modifiers stay as they were.
        /// </summary>
        public void CheckRoomSatisfactionBonuses()
        {
            EmployeeComponent employeeComponent = m_entity.GetComponent<EmployeeComponent>();
            if (employeeComponent.m_state.m_homeRoom != null)
            {
                TileObject pretty = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, m_entity.GetComponent<GridComponent>().GetGridPosition(),
                        employeeComponent.m_state.m_homeRoom.GetEntity(), "decoration", AccessRights.STAFF);
                if (pretty != null)
                {
                    // The opposite modifier is removed first so nice and ugly environment are not
                    // both applied.
                    if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT"))
                        m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
                    m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
                }
                else
                {
                    if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT"))
                        m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
                    m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
                }
            }
        }

        /// <summary>
        /// Prefers the room containing the desk; without a desk it adopts the room the employee is
        /// standing in, but only when that room's equipment is in order, otherwise the home room is
        /// left unchanged.
        /// </summary>
        public void UpdateHomeRoom()
        {
            if (m_state.m_workDesk != null && m_state.m_workDesk.GetEntity() != null)
            {
                m_state.m_homeRoom =
                    MapScriptInterface.Instance.GetRoomAt(m_state.m_workDesk.GetEntity().m_state.m_position,
                        m_state.m_workDesk.GetEntity().m_state.m_floorIndex);
            }
            else
            {
                Room currentRoom = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());

                if (currentRoom != null && currentRoom.GetEquipmentOk())
                    m_state.m_homeRoom = currentRoom;
            }
        }

        /// <summary>
        /// Moves the employee between departments: removes it from the old one, adds it to the new
        /// one, revalidates, resets the workspace while keeping the home room, and applies the new
        /// dress code.
        /// </summary>
        public void SwitchDepartment(Department department)
        {
            // Must run before the reassignment below, since it reads the old department.
            m_state.m_department.GetEntity().RemoveCharacter(m_entity);
            m_state.m_department = department;
            m_state.m_department.GetEntity().AddCharacter(m_entity);

            Hospital.Instance.ValidateDepartments();

            m_state.m_department.GetEntity()
                .SetChiefDoctor(0, false); // Do not remove any chief, we might be switching chiefs by force

            // The workspace is released because the old desk belongs to the previous department.
            ResetWorkspace();

            SwitchDressCodeColors(department);
        }

        /// <summary>
        /// Picks the department's dress-code color for the employee's kind; doctors use the on-call
        /// color when their home room is an on-call room and the clinic color otherwise. Kinds
        /// without a branch, such as paramedics, get null.
        /// </summary>
        public GameDBColor GetDressCodeColor(Department department)
        {
            GameDBColor dressCodeColor = null;

            if (m_entity.GetComponent<BehaviorNurse>() != null)
            {
                dressCodeColor = department.m_departmentPersistentData.m_dressCodes[
                    DressCodeCategories.DRESS_CODE_NURSES];
            }
            else if (m_entity.GetComponent<BehaviorDoctor>() != null)
            {
                dressCodeColor = GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM")
                    ? department.m_departmentPersistentData.m_dressCodes[
                        DressCodeCategories.DRESS_CODE_DOCTORS_ON_CALL]
                    : department.m_departmentPersistentData.m_dressCodes[
                        DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC];
            }
            else if(m_entity.GetComponent<BehaviorLabSpecialist>() != null)
            {
                dressCodeColor = department.m_departmentPersistentData.m_dressCodes[
                    DressCodeCategories.DRESS_CODE_TECHNOLOGISTS];
            }
            else if (m_entity.GetComponent<BehaviorJanitor>() != null)
            {
                dressCodeColor = department.m_departmentPersistentData.m_dressCodes[
                    DressCodeCategories.DRESS_CODE_JANITORS];
            }

            return dressCodeColor;
        }

        /// <summary>
        /// Paints coat, pants and top in the same dress-code color and marks colors dirty so the
        /// model refreshes; a null color only logs a warning. Reverting to default clothes happens
        /// regardless of whether a color was found.
        /// </summary>
        public void SwitchDressCodeColors(Department department, bool revertToDefaultClothes = true)
        {
            GameDBColor dressCodeColor = GetDressCodeColor(department);
            if (dressCodeColor != null)
            {
                    m_entity.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(dressCodeColor.R, dressCodeColor.G, dressCodeColor.B);
                    m_entity.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(dressCodeColor.R, dressCodeColor.G, dressCodeColor.B);
                    m_entity.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesTop = new Vector3(dressCodeColor.R, dressCodeColor.G, dressCodeColor.B);
                m_entity.GetComponent<AnimModelComponent>().m_colorsDirty = true;
            }
            else
            {
                m_entity.LogWarning("No dress code?");
            }

            if (revertToDefaultClothes)
                m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
        }

        /// <summary>
        /// An employee whose home room is a common room counts as idle, the state GoToCommonRoom
        /// produces.
        /// </summary>
        public bool IsIdleEmployee()
        {
            GameDBRoomType commonRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");

            return m_state.m_homeRoom.GetEntity() != null &&
                   m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == commonRoom;
        }

        /// <summary>
        /// Applies the firing effects only the first time, so repeated calls do not duplicate the
        /// notification, bubble, mood modifier or statistic.
        /// </summary>
        public void GetFired()
        {
            if (!m_state.m_fired)
            {
                m_state.m_fired = true;

                NotificationManager.GetInstance()
                    .AddMessage(m_entity, "NOTIF_CHARACTER_FIRED", string.Empty, string.Empty, string.Empty);

                m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_FIRED", 10f);

                m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_FIRED");

                PlayerStatistics.Instance.IncrementStatistic("STAT_FIRE", 1);
            }
        }

        public bool IsFired()
        {
            return m_state.m_fired;
        }

        public float GetFirstQualificationLevel()
        {
            return m_state.m_skillSet.GetFirstQualificationLevel();
        }

        /// <summary>
        /// Efficiency starts at satisfaction / 2 + 50, so satisfaction 60 gives 80; a good boss
        /// adds 5, and night owl and early bird each add or subtract 20 depending on shift. A
        /// day-shift early bird at satisfaction 60 under a good boss reaches 105, and having both
        /// shift perks cancels out.
        /// </summary>
        private float GetEfficiencyPercent()
        {
            float efficiency = m_entity.GetComponent<MoodComponent>().GetTotalSatisfaction() * 0.5f + 50f;

            PerkComponent perkComponent = m_entity.GetComponent<PerkComponent>();
            Entity bossEntity = m_state.m_supervisor != null ? m_state.m_supervisor.GetEntity() : null;


            if (bossEntity != null && bossEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GOOD_BOSS"))
            {
                efficiency += 5.0f;
            }

            if (perkComponent.m_perkSet.HasPerk("PERK_NIGHT_OWL"))
            {
                if (m_state.m_shift == Shift.DAY)
                {
                    efficiency -= 20f;
                }
                else
                {
                    efficiency += 20f;
                }
            }

            if (perkComponent.m_perkSet.HasPerk("PERK_EARLY_BIRD"))
            {
                if (m_state.m_shift == Shift.DAY)
                {
                    efficiency += 20f;
                }
                else
                {
                    efficiency -= 20f;
                }
            }

            return efficiency;
        }

        /// <summary>
        /// Converts the percentage into a time factor: 80 percent gives 1.25 so tasks take longer,
        /// 125 percent gives 0.8; a percentage of 0 makes the float division yield infinity.
        /// </summary>
        public float GetEfficiencyTimeMultiplier()
        {
            return 100.0f / GetEfficiencyPercent();
        }

        public float GetAnyApplicableSkillLevel(DatabaseEntryRef<GameDBSkill>[] requiredSkills)
        {
            return m_state.m_skillSet.GetAnyApplicableSkillLevel(requiredSkills);
        }

        /// <summary>
        /// The same value is also added as overall experience.
        /// </summary>
        public void AddPointsToAnyApplicableSkillLevel(DatabaseEntryRef<GameDBSkill>[] requiredSkills, int value)
        {
            m_state.m_skillSet.AddPointsToAnyApplicableSkillLevel(requiredSkills, value, m_entity);
            AddExperiencePoints(value);
        }

        /// <summary>
        /// True when there is no home room (as for a commander), when the home room type accepts
        /// outpatients, or when it is the reception.
        /// </summary>
        public bool IsClinicEmployee()
        {
            // Hospitalization or not set room (commander)
            return m_state.m_homeRoom == null || m_state.m_homeRoom.GetEntity() == null ||
                   m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients ||
                   m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry ==
                   Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION");
        }

        /// <summary>
        /// Requires both a resolvable room and a room marked valid.
        /// </summary>
        public bool HasValidHomeRoom()
        {
            return m_state.m_homeRoom != null && m_state.m_homeRoom.GetEntity() != null &&
                   m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK;
        }

        /// <summary>
        /// Checks only the room reference, not its entity, so the entity must exist when the
        /// reference is set.
        /// </summary>
        public GameDBRoomType GetHomeRoomType()
        {
            if (m_state.m_homeRoom == null)
                return null;

            return m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry;
        }

        public int GetRoleCount()
        {
            return m_cachedRoleCount;
        }

        /// <summary>
        /// Matches the employee's occupation against the role's allowed list; false when the
        /// personal info component or the occupation is missing.
        /// </summary>
        public bool HasOccupationForRole(GameDBEmployeeRole employeeRole)
        {
            if (m_entity.GetComponent<CharacterPersonalInfoComponent>() != null)
            {
                GameDBOccupation occupation = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry;
                if (occupation != null)
                {
                    foreach (DatabaseEntryRef<GameDBOccupation> occ in employeeRole.AllowedOccupations)
                    {
                        if (occ.Entry == occupation)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether skills allow a role; without a department entity every role passes.
        /// </summary>
        public bool HasSkillForRole(GameDBEmployeeRole employeeRole)
        {
            if (m_state.m_department.GetEntity() != null)
            {
                // The emergency test compares the department's type against DPT_EMERGENCY and is
                // reused by the checks below.
                bool isEmergency = m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType == (GameDBPointer<GameDBDepartment>)Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");

                // CLINICAL SPECIALIST
                if (employeeRole.NoSkillRequiredOnEmergency && employeeRole.OnlyHospitalization && isEmergency && GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"))
                    return true;

                // SURGERY SKILLS
                if (employeeRole == Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY"))
                {
                    // In the emergency department surgery needs acute medicine specifically.
                    if (isEmergency)
                    {
                        return HasSkill("SKILL_DOC_SPEC_ACUTE_MEDICINE");
                    }

                    // Elsewhere any department's surgery specialization qualifies, whichever
                    // department it belongs to.
                    foreach (GameDBDepartment dept in Database.Instance.GetEntries<GameDBDepartment>())
                    {
                        if (dept.SurgerySpecialization != null && HasSkill(dept.SurgerySpecialization.Entry))
                            return true;
                    }

                    return false;
                }

                // REQUIRED SKILLS
                if (employeeRole.RequiredSkills != null && !HasAnySkill(employeeRole.RequiredSkills))
                {
                    // Any one of the required skills is enough; a null list means no requirement.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether the home room allows a role by running exclusion rules in turn; without
        /// a home room entity every role passes.
        /// </summary>
        public bool HasWorkspaceForRole(GameDBEmployeeRole employeeRole)
        {
            if (m_state.m_homeRoom.GetEntity() != null)
            {
                // CLINICAL SPECIALIST
                bool isSpecialRoom = GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION")
                                     || GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM")
                                     || GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");

                // Hospitalization-only roles need a nurses station, on-call room or common room,
                // unless the role needs no skill on emergency.
                if (employeeRole.OnlyHospitalization && !isSpecialRoom && !employeeRole.NoSkillRequiredOnEmergency)
                    return false;

                // SPECIALIZED ROOMS
                if (employeeRole.OnlyClinic && !Department.IsRoomClinicRoom(
                       m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_department.GetEntity().GetDepartmentType(),
                       GetHomeRoomType()))
                {
                    // Clinic-only roles need a clinic room as judged by the home room's own
                    // department type, which can differ from the employee's department.
                    return false;
                }

                // NON SPECIAL DEPARTMENTS
                if (employeeRole.OnlySpecializedDepartments)
                {
                    // Roles for specialized departments are refused in the emergency department.
                    if (m_state.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                        return false;
                }

                // ICU: Only chief surgeon can perform surgeries
                if (employeeRole.OnlyForSurgery && m_state.m_department.GetEntity().GetDepartmentType().HospitalizationWithoutSurgeons)
                {
                    // In departments that hospitalize without surgeons, surgery roles are allowed
                    // only in the ICU and only when the role is not blocked there.
                    if (employeeRole.BlockedOnICU || m_state.m_department.GetEntity().GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                        return false;
                }

                // ICU: Cannot perform surgeries
                if (employeeRole.BlockedOnICU && m_state.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                    return false;

                // The DLC counts as active when the tweakable entry exists at all; its value is
                // not read.
                bool dlcPathology = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                // Both rules below apply only with the DLC active: roles blocked on admin are
                // refused in administrative and pathology departments, and forced-workspace roles
                // need the home room type to carry the role's tag.
                if (dlcPathology)
                {
                    // PATHOLOGY: Cannot perform surgeries
                    if (employeeRole.BlockedOnAdmin && (m_state.m_department.GetEntity().GetDepartmentType() ==
                                              Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE") ||
                                              m_state.m_department.GetEntity().GetDepartmentType() ==
                                              Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY")))
                            return false;

                    // Only allowed in specific workspace type
                    if (employeeRole.ForceWorkSpace &&
                        !m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(employeeRole
                            .ForceWorkSpaceTag))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A role is held when its bit is set in the bitmask; the default all-ones mask holds every
        /// role.
        /// </summary>
        public bool HasRole(GameDBEmployeeRole employeeRole)
        {
            return (m_state.m_allowedRolesFlags & employeeRole.FlagBit) != 0;
        }

        /// <summary>
        /// Sets or clears one role bit: with flagBit 4, allowing ORs in 4 and denying ANDs with ~4
        /// so only that bit drops.
        /// </summary>
        public void SetAllowedRole(uint flagBit, bool allowed)
        {
            if (allowed)
            {
                m_state.m_allowedRolesFlags |= flagBit;
            }
            else
            {
                m_state.m_allowedRolesFlags &= ~flagBit;
            }

            // Raised even when the bit already had the requested value.
            m_rolesDirty = true;
        }

        /// <summary>
        /// Rebuilds role bits from scratch: every role is cleared first and re-enabled only when
        /// the occupation fits, the role is not AlwaysChecked, and either the skill check passes or
        /// the role needs no skill for a non-clinic emergency employee. Unlike CacheRoleCount it
        /// does not check the workspace.
        /// </summary>
        public void ResetRoles()
        {
            foreach (GameDBEmployeeRole role in Database.Instance.GetEntries<GameDBEmployeeRole>())
            {
                // Clearing first means AlwaysChecked roles always end up off here.
                SetAllowedRole(role.FlagBit, false);
                if (HasOccupationForRole(role) && !role.AlwaysChecked)
                {
                    if (HasSkillForRole(role) ||
                        (role.NoSkillRequiredOnEmergency &&
                         m_entity.GetComponent<Behavior>().GetDepartment().GetDepartmentType() ==
                         Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY") && !IsClinicEmployee()))
                    {
                        SetAllowedRole(role.FlagBit, true);
                        // The department is revalidated after each enabled role.
                        m_entity.GetComponent<Behavior>().GetDepartment().Validate();
                    }
                }
            }

            m_rolesDirty = true;
        }

        /// <summary>
        /// Clears the no-workspace state in one place: the speech bubble, the once-only
        /// notification flag, the long-term flag and the timer.
        /// </summary>
        public void ResetNoWorkSpaceFlags()
        {
            m_entity.GetComponent<SpeechComponent>().HideBubble();

            m_state.m_noWorkSpaceReported = false;
            m_state.m_noWorkSpaceForLongTime = false;
            m_state.m_noWorkSpaceTimeCounter = 0f;
        }

        public void CheckNoWorkplaceAtHome()
        {
            // Notifies once while the department is open and the employee has no home room or only
            // a common room; ResetNoWorkSpaceFlags re-arms it.
            if (!m_state.m_department.GetEntity().IsClosed() && !m_state.m_noWorkSpaceReported &&
                (m_state.m_homeRoom.GetEntity() == null || (m_state.m_homeRoom.GetEntity() != null &&
                 m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType ==
                 Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))))
            {
                m_state.m_noWorkSpaceReported = true;

                NotificationManager.GetInstance()
                    .AddMessage(m_entity, "NOTIF_NO_WORKSPACE", string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// A null patient clears the reservation; an empty procedure id with a patient only warns,
        /// and the debug switch logs every change.
        /// </summary>
        public void SetReserved(string procedureLocID, Entity patient = null)
        {
            if (patient != null && string.IsNullOrEmpty(procedureLocID)) // Empty procedures OK
                m_entity.LogWarning("Reserving for no name procedure!");

            if (ProcedureComponent.DEBUG_RESERVATION)
            {
                if (patient == null)
                    m_entity.LogWarning("UNRESERVED!");
                else
                    m_entity.LogWarning("Reserved for " + procedureLocID + " " + patient.Name);
            }

            m_state.m_reservedByPatient = patient;
            m_state.m_reservedForProcedureLocID = procedureLocID;
        }

        /// <summary>
        /// Returns " &lt;procedure&gt; - &lt;patient full name&gt;" while a patient holds the
        /// reservation, and an empty string otherwise.
        /// </summary>
        public string GetReservationText()
        {
            return m_state.m_reservedByPatient.GetEntity() == null
                ? string.Empty
                : " " + StringTable.GetInstance().GetLocalizedText(m_state.m_reservedForProcedureLocID) + " - " +
                  m_state.m_reservedByPatient.GetEntity().GetComponent<CharacterPersonalInfoComponent>()
                      .m_personalInfo.GetFullName();
        }

        /// <summary>
        /// Notifies when no role known to the database has its bit set; bits with no matching role
        /// do not count.
        /// </summary>
        public void CheckAnyRoleAssigned()
        {
            foreach (GameDBEmployeeRole role in Database.Instance.GetEntries<GameDBEmployeeRole>())
            {
                if ((m_state.m_allowedRolesFlags & role.FlagBit) > 0)
                {
                    return;
                }
            }

            NotificationManager.GetInstance()
                .AddMessage(m_entity, "NOTIF_NO_ROLES", string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// With janitorCheck and the DLC active it only refreshes janitor bosses; otherwise
        /// employees of the departments named in the condition below get the emergency department's
        /// chief doctor as supervisor, followed by a boss modifier refresh.
        /// </summary>
        public void CheckChiefNodiagnoseDepartment(bool janitorCheck = false)
        {
            bool dlcPathology = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            if (janitorCheck && dlcPathology)
            {
                Hospital.Instance.UpdateJanitorBosses();
            }
            else
            {
                // Assumes an emergency department exists; its chief is read without a null check
                // on the department.
                Department emergency =
                    MapScriptInterface.Instance.GetDepartmentOfType(
                        Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                if (emergency.m_departmentPersistentData.m_chiefDoctor != null &&
                    m_state.m_department.GetEntity().GetDepartmentType() ==
                    Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") ||
                    m_state.m_department.GetEntity().GetDepartmentType() ==
                    Database.Instance.GetEntry<GameDBDepartment>("DPT_LAB")
                    // DLC NODIAGNOSE
                    || (dlcPathology && m_state.m_department.GetEntity().GetDepartmentType() ==
                        Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE")))
                {
                    m_state.m_supervisor = emergency.m_departmentPersistentData.m_chiefDoctor;
                    // Runs right after the supervisor change so mood matches the new boss.
                    CheckBossModifiers();
                }
            }
        }

        /// <summary>
        /// Returns the employee holding the same desk on the other shift, or null without a desk
        /// entity; a shift other than DAY or NIGHT throws.
        /// </summary>
        public Entity GetOppositeShiftEmployee()
        {
            if (m_state.m_workDesk.GetEntity() != null)
            {
                switch (m_state.m_shift)
                {
                    case Shift.DAY:
                        return m_state.m_workDesk.GetEntity().GetWorkspaceOwner(Shift.NIGHT);
                    case Shift.NIGHT:
                        return m_state.m_workDesk.GetEntity().GetWorkspaceOwner(Shift.DAY);
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }

            return null;
        }

        /// <summary>
        /// Available means holding both a home room and a desk and not being due for training.
        /// </summary>
        public bool IsAvailable()
        {
            return m_state.m_homeRoom != null && m_state.m_workDesk != null && !ShouldGoToTraining();
        }

        /// <summary>
        /// Toggles a skill in the training queue, whose first entry is the one being trained.
        /// Removing that first entry while others wait restarts the hour budget for the next;
        /// adding to an empty queue starts the budget. Each addition records the starting level and
        /// charges the training cost; removal spends nothing.
        /// </summary>
        public void ToggleTraining(Skill skill)
        {
            if (m_state.m_trainingData.m_trainingSkillsToTrain.Contains(skill.m_gameDBSkill.Entry))
            {
                if (m_state.m_trainingData.m_trainingSkillsToTrain.IndexOf(skill.m_gameDBSkill.Entry) == 0)
                {
                    if (m_state.m_trainingData.m_trainingSkillsToTrain.Count > 1)
                        m_state.m_trainingData.m_trainingRemainingHours = GetTrainingHours();
                }

                m_state.m_trainingData.m_trainingSkillsToTrain.Remove(skill.m_gameDBSkill.Entry);
            }
            else
            {
                if (m_state.m_trainingData.m_trainingSkillsToTrain.Count == 0)
                    m_state.m_trainingData.m_trainingRemainingHours = GetTrainingHours();

                m_state.m_trainingData.m_trainingSkillsToTrain.Add(skill.m_gameDBSkill.Entry);
                // The stored starting level lets UpdateTraining report the total improvement when
                // this skill finishes.
                m_state.m_trainingData.m_trainingInitialSkillLevels.Put(skill.m_gameDBSkill.Entry, skill.m_level);
                
                // Fire training cost
                int cost = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAINING_COST").Value;
                // The floating cost text appears only when the game setting for in-game payments
                // is on.
                Hospital.Instance.Spend(cost, ExpenseCategory.TRAINING);
                if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value)
                    NotificationManager.GetInstance().AddFloatingIngameNotification(m_entity, "$" + cost, Color.white);
            }

            // Revalidated after either change, since training affects availability.
            m_state.m_department.GetEntity().Validate();
        }

        public int GetTrainingHours()
        {
            if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST_LEARNER"))
                return Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAINING_TIME_HOURS_FAST_LEARNER").Value;
            else
                return Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAINING_TIME_HOURS").Value;
        }

        /// <summary>
        /// Four times the tweakable rate, in skill levels per hour; the same factor 4 divides level
        /// changes when they are shown as percentages, so a rate of 0.05 gives 0.2 levels per hour
        /// shown as 5 percent.
        /// </summary>
        private float GetHourlyImprovement()
        {
            float hourlyImprovement = m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST_LEARNER") ? Database.Instance.GetEntry<GameDBTweakableFloat>("DLC_TRAINING_HOURLY_IMPROVEMENT_FAST_LEARNER").Value
                : Database.Instance.GetEntry<GameDBTweakableFloat>("DLC_TRAINING_HOURLY_IMPROVEMENT").Value;
            return 4.0f * hourlyImprovement;
        }

        /// <summary>
        /// Advances training by one hour when the procedure component is idle and returns true; a
        /// busy component returns false with nothing changed. An empty queue or a skill the
        /// employee lacks ends training at once.
        /// </summary>
        public bool UpdateTraining(ProcedureComponent procedureComponent)
        {
            if (!procedureComponent.IsBusy())
            {
                if (m_state.m_trainingData.m_trainingSkillsToTrain.Count == 0)
                {
                    Debug.LogWarning("Employee training finished, but there are no trained skills!");
                    m_state.m_trainingData.m_trainingRemainingHours = 0;
                    return true;
                }

                Skill skill = m_state.m_skillSet.GetSkill(m_state.m_trainingData.m_trainingSkillsToTrain[0].Entry);
                if (skill == null)
                {
                    m_state.m_trainingData.m_trainingRemainingHours = 0;
                    return true;
                }
                
                float delta = GetHourlyImprovement();
                // Clamps at level 5: at 4.9 with a delta of 0.2 the change is 0.1, the level
                // becomes 5 and the remaining hours drop to 0, so the same call finishes this
                // skill in the branch below.
                float levelChange = skill.m_level + delta >= 5f ? 5f - skill.m_level : delta;
                skill.m_level = System.Math.Min(5f, levelChange + skill.m_level);

                if (skill.m_level >= 5f)
                    m_state.m_trainingData.m_trainingRemainingHours = 0;

                // The per-hour gain is shown as a percentage of four levels and only when it
                // rounds to at least 1.
                int percent = (int)System.Math.Round(100.0f * levelChange / 4.0f, System.MidpointRounding.AwayFromZero);
                GameDBSkill dbSkill = m_state.m_trainingData.m_trainingSkillsToTrain[0].Entry;
                if (SettingsManager.Instance.m_gameSettings.m_showXPInGame.m_value && percent >= 1)
                {
                    string text = " " + "+" + percent + " " + "%";
                    NotificationManager.GetInstance().AddFloatingIngameNotification(m_entity, StringTable.GetInstance().GetLocalizedText(dbSkill.DatabaseID.ToString()) + text, new Color(1, 1, 0.25f));
                }

                // More than one hour left just counts down; otherwise the skill is finished and
                // the next queued one starts with a full hour budget.
                if (m_state.m_trainingData.m_trainingRemainingHours > 1)
                {
                    m_state.m_trainingData.m_trainingRemainingHours--;
                }
                else
                {
                    m_state.m_trainingData.m_trainingRemainingHours = GetTrainingHours();
                    m_state.m_trainingData.m_trainingSkillsToTrain.RemoveAt(0);

                    float initialLevel = m_state.m_trainingData.m_trainingInitialSkillLevels.Remove(skill.m_gameDBSkill.Entry);
                    float levelImprovement = skill.m_level - initialLevel;
                    // Converts the total gain back into training hours, used to scale the
                    // perk-loss chance.
                    float hours = levelImprovement / GetHourlyImprovement();

                    Perk removedPerk = null;
                    string removedPerkName = string.Empty;
                    // A negative perk is lost when hours / full hours times a random number in 0
                    // to 1 is below the tweakable probability p: a full session loses one with
                    // chance p, half a session with chance 2p (at most 1), and zero hours whenever
                    // p is above 0.
                    if (hours / GetTrainingHours() * Random.Range(0f, 1f) < Database.Instance.GetEntry<GameDBTweakableFloat>("DLC_TRAINING_NEGATIVE_PERK_LOST_PROBABILITY").Value)
                    {
                        PerkSet perks = m_entity.GetComponent<PerkComponent>().m_perkSet;
                        // Only negative perks not marked unremovable can go; one is chosen at
                        // random.
                        List<Perk> negativePerks = perks.m_perks.FindAll(perk => perk.m_perk.Entry.PerkType == PerkType.NEGATIVE && !perk.m_perk.Entry.NotRemovable);
                        if (negativePerks.Count > 0)
                        {
                            removedPerk = negativePerks[Random.Range(0, negativePerks.Count)];
                            perks.m_perks.Remove(removedPerk);
                            removedPerkName = StringTable.GetInstance().GetLocalizedText(removedPerk.m_perk.Entry.LosingPerkLocID);
                        }
                    }

                    m_state.m_department.GetEntity().Validate();
                    // The finishing message shows total improvement as a percentage of four
                    // levels, plus the lost perk's text or an empty string.
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_TRAINING_FINISHED", StringTable.GetInstance().GetLocalizedText(skill.m_gameDBSkill.m_id.ToString()), System.Math.Round(100.0f * levelImprovement / 4.0f, System.MidpointRounding.AwayFromZero).ToString(), removedPerkName);
                }

                return true;
            }

            return false;
        }

        public bool ShouldGoToTraining()
        {
            return m_state.m_trainingData.ShouldGoToTraining();
        }

        public bool IsTrainedInSkill(Skill skill)
        {
            return m_state.m_trainingData.m_trainingSkillsToTrain != null && m_state.m_trainingData.m_trainingSkillsToTrain.Contains(skill.m_gameDBSkill.Entry);
        }
        
        /// <summary>
        /// Starts the staff training procedure in the administrative department using only free
        /// equipment; a doctor also drops its current patient and every patient pointing at it as
        /// their doctor. When the procedure is unavailable the employee is notified, the queue is
        /// cleared and false is returned.
        /// </summary>
        public bool GoToTraining(ProcedureComponent procedureComponent)
        {
            GameDBProcedure trainingProcedure = Database.Instance.GetEntry<GameDBProcedure>("DLC_ADMIN_STAFF_TRAINING");
            Department administrative = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));

            if (procedureComponent.GetProcedureAvailabilty(trainingProcedure, m_entity, administrative, AccessRights.STAFF, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE)
            {
                procedureComponent.StartProcedure(trainingProcedure, m_entity, administrative, AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
                BehaviorDoctor bd = m_entity.GetComponent<BehaviorDoctor>();
                if (bd != null)
                {
                    bd.CurrentPatient = null;
                    foreach (GLib.Entity patient in Hospital.Instance.m_characters)
                    {
                        if (patient.GetComponent<BehaviorPatient>() != null && patient.GetComponent<BehaviorPatient>().m_state.m_doctor == (GLib.EntityIDPointer<GLib.Entity>)m_entity)
                        {
                            patient.GetComponent<BehaviorPatient>().SetDoctor(null);
                        }
                    }
                }
                return true;
            }

            // Reads the first queued skill, so this path requires a non-empty queue.
            NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_TRAINING_FULL", StringTable.GetInstance().GetLocalizedText(m_state.m_trainingData.m_trainingSkillsToTrain[0].m_id.ToString()), string.Empty, string.Empty);
            m_state.m_trainingData.m_trainingSkillsToTrain.Clear();
            m_state.m_trainingData.m_trainingRemainingHours = 0;
            return false;
        }

        /// <summary>
        /// True when the employee's behavior state has been taken over by a procedure script;
        /// employees without these three behaviors return false.
        /// </summary>
        public bool IsPerformingAProcedure()
        {
            if (m_entity.GetComponent<BehaviorDoctor>() != null) 
                if (m_entity.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.OverridenByProcedureScript)
                    return true;

            if (m_entity.GetComponent<BehaviorNurse>() != null) 
                if (m_entity.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.OverridenByProcedureScript)
                    return true;

            if (m_entity.GetComponent<BehaviorLabSpecialist>() != null) 
                if (m_entity.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState == LabSpecialistState.OverridenByProcedureScript)
                    return true;

            return false;
        }

        /// <summary>
        /// A short positive commute of 7.5 to 15 minutes, which ShouldStartCommuting does not act
        /// on.
        /// </summary>
        public void SetSimpleCommuteDuration()
        {
            m_state.m_commuteTime = Random.Range(0.125f, 0.25f);
        }

        /// <summary>
        /// Only negative offsets start commuting early, relative to a shift start of 7 for day and
        /// 20 for night.
        /// </summary>
        public bool ShouldStartCommuting()
        {
            if (m_state.m_commuteTime < 0.0f)
            {
                float curHourStart = m_state.m_shift == Shift.DAY ? 7.0f : 20.0f;
                float now = DayTime.Instance.GetDayTimeHours();

                // Day shift with offset -0.5 returns true strictly between 6.5 and 7.0 hours; at
                // or after the start, or before the window, it returns false.
                if (now < curHourStart && now > curHourStart + m_state.m_commuteTime)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
