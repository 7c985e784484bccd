/*
 * Abstract base component that drives an entity's behavior and provides helpers shared by
 * subclasses. It works out walk speed and dirt left by walking from the rest need, an infection
 * modifier and perks, and it picks a tile and facing for interactions from the work desk, the work
 * chair or the current tile, in that order. It also rewrites some animation IDs when a prop is
 * held and reads the bookmark flag from a doctor, nurse or lab specialist component on the same
 * entity. Subclasses must implement message handling, IsFree, AddToHospital and IsHidden; the
 * other hooks default to doing nothing, false or fixed values.
 */
using System;
using GLib;
using UnityEngine;

namespace Solrelix
{
    //This is base class for all 'behaviors' aka 'AI'
    public abstract class Behavior : GLib.Component
    {
        public const float NEED_CHECK_PERIOD = 5.0f;
        /// <summary>
        /// GetSpeedModifier compares the REST need's current value against this limit, so a rest
        /// value above 80 counts as exhausted.
        /// </summary>
        public const float EXHAUSTED_LIMIT = 80;
        /// <summary>
        /// Multiplier applied to the perk speed factor while exhausted, so a slow, exhausted
        /// employee moves at 0.8 * 0.6 = 0.48.
        /// </summary>
        public const float EXHAUSTED_WALK_SPEED = 0.6f;

        /// <summary>
        /// GetSpecificAnimation swaps only these animation IDs for prop-holding variants.
        /// </summary>
        private static readonly string[] overridenAnimations = new string[] { "walk", "sit_idle" };

        public int m_indexInBookmarked;
        public int m_indexInSurgeries;

        public Behavior(Entity entity) : base(entity) { }

        public abstract void ReceiveMessage(Message message);

        //(BIG BAD HACK) I need this to determine a doctor of our command on my own, without sending it a message
        public abstract bool IsFree();
        public abstract void AddToHospital();
        public abstract bool IsHidden();

        /// <summary>
        /// The base class saves no state; a subclass that needs to be persisted overrides this.
        /// </summary>
        public override object GetPersistentData()
        {
            return null;
        }

        /// <summary>
        /// Forwards to the owning entity so subclasses can reach sibling components; callers below
        /// treat a null result as the component being absent.
        /// </summary>
        public T GetComponent<T>() where T : GLib.Component
        {
            return m_entity.GetComponent<T>();
        }

        //(HACK)copy of the above, used externally
        public virtual bool IsFree(Entity patient)
        {
            return false;
        }

        /// <summary>
        /// Only entities with an EmployeeComponent can be slowed by exhaustion, while MoodComponent
        /// and PerkComponent must be present because they are used without null checks. PERK_SLOW
        /// is checked before PERK_FAST, so an entity with both gets 0.8. Example: an exhausted
        /// employee with PERK_FAST gets 1.2 * 0.6 = 0.72.
        /// </summary>
        public virtual float GetSpeedModifier()
        {
            float exhaustedModifier = 1.0f;
            // The && short-circuits, so the mood component is read only for employees; the
            // DLC_INFECTED satisfaction modifier slows them even when they are rested.
            if (GetComponent<EmployeeComponent>() != null && (GetComponent<MoodComponent>().m_state.m_needs[(int)NeedType.REST].m_currentValue > EXHAUSTED_LIMIT || GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED")))
            {
                exhaustedModifier = EXHAUSTED_WALK_SPEED;
            }

            if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SLOW"))
            {
                return 0.8f * exhaustedModifier;
            }else if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST"))
            {
                return 1.2f * exhaustedModifier;
            }

            return 1.0f * exhaustedModifier;
        }

        /// <summary>
        /// The base value comes from the TWEAKABLE_WALKING_ADDED_DIRT entry, or 0.5 if that entry
        /// is missing. With the default, PERK_DIRTY_FEET gives 0.5 * 6 = 3.0 and PERK_CLEAN_FEET
        /// gives 0. Dirty feet is checked first, so it wins when both perks are present.
        /// </summary>
        public virtual float GetFeetPerkModifier()
        {
            var addedDirtForFeet = Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_WALKING_ADDED_DIRT");
            float feetPerkModifier = addedDirtForFeet != null ? addedDirtForFeet.Value : 0.5f;
            if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DIRTY_FEET"))
            {
                feetPerkModifier *= 6.0f;
            }
            else if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_CLEAN_FEET"))
            {
                feetPerkModifier = 0.0f;
            }

            return feetPerkModifier;
        }

        public virtual int GetDoorOpeningDistance()
        {
            return 1;
        }

        public virtual int GetLookAheadDistance()
        {
            return 1;
        }

        /// <summary>
        /// Checks the doctor, nurse and lab specialist components in that order and returns the
        /// flag of the first one found, so the result does not depend on which subclass this object
        /// is.
        /// </summary>
        public virtual bool IsBookmarked()
        {
            if (m_entity.GetComponent<BehaviorDoctor>() != null)
            {
                return m_entity.GetComponent<BehaviorDoctor>().m_state.m_bookmarked;
            }

            if (m_entity.GetComponent<BehaviorNurse>() != null)
            {
                return m_entity.GetComponent<BehaviorNurse>().m_state.m_bookmarked;
            }

            if (m_entity.GetComponent<BehaviorLabSpecialist>() != null)
            {
                return m_entity.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked;
            }

            return false;
        }

        public virtual bool SwitchBookmarked()
        {
            return false;
        }

        public virtual AccessRights GetAccessRights()
        {
            return AccessRights.STAFF;
        }

        public virtual AccessRights GetDefaultAccessRights()
        {
            return AccessRights.STAFF;
        }

        /// <summary>
        /// Tries the tile opposite the work desk's use tile first, then the neighbours of the work
        /// chair, and otherwise the neighbours of the entity's current tile. If the entity has a
        /// chair but none of its neighbours qualifies, the current-tile search is skipped and the
        /// method falls through to the warning. A tile qualifies only if it has no centre object
        /// and the map reports it accessible from the reference tile.
        /// </summary>
        public virtual Vector2i GetInteractionPosition()
        {
            WalkComponent walkComponent = GetComponent<WalkComponent>();

            if (GetWorkDesk() != null)
            {
                var pos = GetWorkDesk().GetOppositeUseTile();

                if (MapScriptInterface.Instance.GetCenterObjectAt(pos, walkComponent.GetFloorIndex()) == null
                    && MapScriptInterface.Instance.IsAccessibleNoWalls(pos, GetWorkDesk().m_state.m_position, walkComponent.GetFloorIndex()))
                {
                    return pos;
                }
            }

            EmployeeComponent emp = GetComponent<EmployeeComponent>();
            Vector2i currentTile = walkComponent.GetCurrentTile();

            if (emp != null && emp.GetWorkChair() != null)
            {
                // The first qualifying direction in ALL_DIRECTIONS wins, so changing that order
                // changes which tile is chosen.
                foreach (Vector2i adjacent in Vector2i.ALL_DIRECTIONS)
                {
                    Vector2i chairPosition = emp.GetWorkChair().m_state.m_position;
                    Vector2i adjacentTile = chairPosition + adjacent;
                    // Tiles behind the chair's facing are rejected through IsBehind, even when
                    // they are empty and reachable.
                    if (MapScriptInterface.Instance.GetCenterObjectAt(adjacentTile, walkComponent.GetFloorIndex()) == null
                        && MapScriptInterface.Instance.IsAccessibleNoWalls(adjacentTile, chairPosition, walkComponent.GetFloorIndex()) && !IsBehind(adjacentTile, emp.GetWorkChair()))
                    {
                        return adjacentTile;
                    }
                }
            }
            else
            {
                foreach (Vector2i adjacent in Vector2i.ALL_DIRECTIONS)
                {
                    Vector2i position = currentTile + adjacent;
                    if (MapScriptInterface.Instance.GetCenterObjectAt(position, walkComponent.GetFloorIndex()) == null
                        && MapScriptInterface.Instance.IsAccessibleNoWalls(position, currentTile, walkComponent.GetFloorIndex()))
                    {
                        return position;
                    }
                }
            }

            // Last resort: the entity interacts from where it stands, and the warning records the
            // tile.
            m_entity.LogWarning("No accessible interaction position for " + currentTile);
            return currentTile;
        }

        /// <summary>
        /// For each of the four orientations, the tile counts as behind when it lies past the
        /// object on the facing axis. Example: a chair at (5,5) facing NE has (5,6) behind it. Any
        /// other orientation returns false.
        /// </summary>
        public bool IsBehind(Vector2i position, TileObject tileObject)
        {
            switch (tileObject.Orientation)
            {
                case GLib.Direction.NE: return position.m_y > tileObject.m_state.m_position.m_y;
                case GLib.Direction.SW: return position.m_y < tileObject.m_state.m_position.m_y;
                case GLib.Direction.SE: return position.m_x < tileObject.m_state.m_position.m_x;
                case GLib.Direction.NW: return position.m_x > tileObject.m_state.m_position.m_x;
            }

            return false;
        }

        /// <summary>
        /// Measures from the work chair instead of the current tile when the employee is sitting or
        /// busy at a chair. Same column: a target with a larger y gives NW, otherwise SE, so (3,4)
        /// to (3,7) is NW. Same row: a target with a larger x gives SW, otherwise NE. Tiles that
        /// share neither row nor column log a warning and give SW. Two entities on the same tile
        /// give SE.
        /// </summary>
        public GLib.Direction GetInteractionOrientation(Entity entity)
        {
            Vector2i sourceTile = m_entity.GetComponent<WalkComponent>().GetCurrentTile();
            EmployeeComponent emp = GetComponent<EmployeeComponent>();
            if (emp != null && emp.GetWorkChair() != null && (GetComponent<WalkComponent>().IsSitting() || GetComponent<WalkComponent>().IsBusy()))
            {
                sourceTile = emp.GetWorkChair().m_state.m_position;
            }
            Vector2i targetTile = entity.GetComponent<WalkComponent>().GetCurrentTile();
            if (sourceTile.m_x == targetTile.m_x)
            {
                return sourceTile.m_y < targetTile.m_y ? GLib.Direction.NW : GLib.Direction.SE;
            }
            else if (sourceTile.m_y == targetTile.m_y)
            {
                return sourceTile.m_x < targetTile.m_x ? GLib.Direction.SW : GLib.Direction.NE;
            }
            else
            {
                m_entity.LogWarning("Unexpected interaction between " + sourceTile + " and " + targetTile);
                return GLib.Direction.SW;
            }
        }

        /// <summary>
        /// An employee with a chair faces the chair's use direction; otherwise this returns the
        /// opposite of GetInteractionOrientation for the same partner.
        /// </summary>
        public GLib.Direction GetInteractionOrientationSelf(Entity entity)
        {
            EmployeeComponent emp = GetComponent<EmployeeComponent>();

            if (emp != null && emp.GetWorkChair() != null)
            {
                return emp.GetWorkChair().GetUseOrientation();
            }

            return GetInteractionOrientation(entity).GetOppositeDirection();
        }

        /// <summary>
        /// Uses the desk's use orientation first, then the chair's, and defaults to SW when the
        /// entity has neither.
        /// </summary>
        public GLib.Direction GetWorkplaceUseDirection()
        {
            if (GetWorkDesk() != null)
            {
                return GetWorkDesk().GetUseOrientation();
            }

            EmployeeComponent emp = GetComponent<EmployeeComponent>();
            if (emp != null && emp.GetWorkChair() != null)
            {
                return emp.GetWorkChair().GetUseOrientation();
            }

            return GLib.Direction.SW;
        }

        /// <summary>
        /// Requires an EmployeeComponent because the component is dereferenced without a check.
        /// </summary>
        public virtual Department GetDepartment()
        {
            return GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
        }

        /// <summary>
        /// Returns null when there is no EmployeeComponent or the desk pointer compares equal to a
        /// null TileObject; otherwise it resolves the pointer to the desk entity.
        /// </summary>
        protected TileObject GetWorkDesk()
        {
            EmployeeComponent emp = GetComponent<EmployeeComponent>();
            if (emp == null || emp.m_state.m_workDesk == (TileObject)null)
            {
                return null;
            }
            else
            {
                return GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
            }
        }

        /// <summary>
        /// Example: "walk" while holding prop P becomes "walk_hold_P". Other IDs, or any ID when no
        /// prop is held, are returned unchanged.
        /// </summary>
        public virtual string GetSpecificAnimation(string animationID)
        {
            PropComponent prop = GetComponent<PropComponent>();
            if (Array.IndexOf(overridenAnimations, animationID) > -1 && prop != null && prop.m_state.m_prop != null)
            {
                return animationID + "_hold_" + prop.m_state.m_prop;
            }

            return animationID;
        }

        public virtual string GetWorkspaceRoomTag()
        {
            return "none";
        }

        /// <summary>
        /// The empty hooks from here on let subclasses react to chair deletion, day start and the
        /// hospital opening or closing for patients; the base class ignores them all.
        /// </summary>
        public virtual void OnChairDeleted()
        {

        }

        public virtual void OnDayStart()
        {

        }

        public virtual void OnHospitalOpenForPatients()
        {

        }

        public virtual void OnHospitalCloseForPatients()
        {

        }

        /// <summary>
        /// The base class keeps no reservation: SetReserved ignores its arguments and GetReserved
        /// always returns false.
        /// </summary>
        public virtual void SetReserved(bool reserved, string procedureLocID = "", Entity patient = null)
        {

        }

        public virtual bool GetReserved()
        {
            return false;
        }

        public virtual bool ShouldMoveToNewWorkspace()
        {
            return false;
        }

        // Whether toggle-able employees should fade instantly when the hospital is closed, or wait until within two tiles of the hospital entrance.
        // This is configured so that employees leaving the hospital at 13:00 can still use facilities up to two tiles beyond the edge of the hospital, but news staff
        // don't leave until they reach the entrance.
        public virtual bool ShouldFadeEarly()
        {
            return false;
        }

        /// <summary>
        /// Label used for profiling this behavior's update; subclasses can give a more specific
        /// name.
        /// </summary>
        public virtual string GetProfilerName()
        {
            return "Hospital::UpdateCharacter";
        }
    }

}
