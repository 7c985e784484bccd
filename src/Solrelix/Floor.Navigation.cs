/*
 * Answers the pathfinder's questions for one floor: whether a step between neighbouring tiles is
 * allowed, what entering a tile costs, and which door lies across a step. It also saves, loads and
 * destroys the entities placed on the floor. UpdateStaticNavigationData must run before the cost
 * queries are meaningful. It refreshes the elevator list, has GridMap recalculate, then fills
 * m_movementCost, the four look-ahead cost arrays and m_roomAccessRights for every tile.
 * GetMovementCost and IsAccessible read those arrays, so they reflect the floor as of the last
 * update. CreateEntityListSave and LoadEntities form a pair: one flattens characters, tile
 * objects, doors, moving, composite and prefab objects and rooms into an EntityListSave, and the
 * other routes each loaded entity back into the matching tile slot or list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLib;
using UnityEngine;

namespace Solrelix
{
    public partial class Floor : NavigationInfoProvider
    {
        /// <summary>
        /// Decides whether a single step from currentPosition to nextPosition is allowed, returning
        /// false at the first rule that blocks it. The rules run in this order: both tiles in
        /// bounds, a floor on the target tile, access rights on the tile being left, walls and
        /// doors on straight steps, split-wall objects, wall corners on diagonal steps, the
        /// blocking object on the current tile, and characters. startPosition and targetPosition
        /// are used only to exempt those tiles from the character check; ignoreObjects skips only
        /// the blocking-object rule.
        /// </summary>
        public bool IsAccessible(Vector2i currentPosition, Vector2i nextPosition, Vector2i startPosition, Vector2i targetPosition, int accessRightsLevel, bool ignoreObjects, bool ignoreAccessRights = false)
        {
            // Going somewhere out of bounds is not allowed
            if (nextPosition.m_x < 0 || nextPosition.m_x >= m_size.m_x || nextPosition.m_y < 0 || nextPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            
            // Going somewhere out of bounds is not allowed
            if (currentPosition.m_x < 0 || currentPosition.m_x >= m_size.m_x || currentPosition.m_y < 0 || currentPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            // Going somewhere out of bounds is not allowed
            if (nextPosition.m_x < 0 || nextPosition.m_x >= m_size.m_x || nextPosition.m_y < 0 || nextPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            // Not walkable floor
            if (m_mapPersistentData.m_tiles[nextPosition.m_x, nextPosition.m_y].FloorType == sm_noFloor)
            {
                // A tile whose floor type is sm_noFloor cannot be entered at all, even when no
                // wall or object is present.
                return false;
            }
                    
            // Check rights
            if (!ignoreAccessRights)
            {
                // Rights are read from the tile being left, not the one being entered. Each of the
                // two layers is compared against accessRightsLevel on its own, so the step is
                // refused if either layer exceeds the level.
                if ((int)m_roomAccessRights[currentPosition.m_x, currentPosition.m_y] > accessRightsLevel)
                {
                    return false;
                }
                // A BIOHAZARD value in the logistics layer is exempt from this comparison, so it
                // never blocks on its own, whatever its numeric value.
                if((int)m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[currentPosition.m_x, currentPosition.m_y] > accessRightsLevel &&
                   m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[currentPosition.m_x, currentPosition.m_y] != AccessRights.BIOHAZARD)
                {
                    return false;
                }
            }

            // Blocked by wall, unless there is an open door.

            // Moving along the x axis (SW/NE).
            if (currentPosition.m_x == nextPosition.m_x)
            {
                // The door is always at the max of y.
                int doorY = Math.Max(currentPosition.m_y, nextPosition.m_y);
                // The wall between rows y and y+1 is stored on the tile with the larger y. For a
                // step from (3,4) to (3,5), doorY is 5, so m_tileWalls[3,5].m_wallSW is read. A
                // wall there blocks unless it holds a door that CanBeOpenedBy(null) accepts.
                if (m_mapPersistentData.m_tileWalls[currentPosition.m_x, doorY].m_wallSW != null)
                {
                    if (m_mapPersistentData.m_tileWalls[currentPosition.m_x, doorY].m_doorSW == null || !m_mapPersistentData.m_tileWalls[currentPosition.m_x, doorY].m_doorSW.CanBeOpenedBy(null))
                    {
                        return false;
                    }
                }

                // Split wall.
                // Note: square tiles means compass directions != global x,y directions.
                if (currentPosition.m_y < nextPosition.m_y)
                {
                    // Going to the NE, only blocked by split walls on the side corresponding to NW in compass directions.
                    if (m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject != null 
                        && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_orientation == Direction.NE 
                        && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.IsWallNW)
                    {
                        // A split wall is a center object with IsWallNW set, and its orientation
                        // decides which side of the tile it closes. Both the tile being left and
                        // the tile being entered are checked, each with the orientation that faces
                        // the other tile.
                        return false;
                    }
                    if(m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject != null 
                       && m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject.m_state.m_orientation == Direction.SW 
                       && m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.IsWallNW)
                    {
                        return false;
                    }
                }
                else
                {
                    // Going to the SW, only blocked by split walls on the side corresponding to SE in compass directions.
                    if(m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject != null 
                       && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_orientation == Direction.SW 
                       && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.IsWallNW)
                    {
                        return false;
                    }
                    if(m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject != null 
                       && m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject.m_state.m_orientation == Direction.NE 
                       && m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.IsWallNW)
                    {
                        return false;
                    }
                }
            }

            // Moving along the y axis (NW/SE)
            if (currentPosition.m_y == nextPosition.m_y)
            {
                // This mirrors the x-axis case. The wall between columns x and x+1 is stored as
                // m_wallSE on the tile with the larger x. For example, a step from (6,2) to (5,2)
                // reads m_tileWalls[6,2].
                int doorX = Math.Max(currentPosition.m_x, nextPosition.m_x);
                if (m_mapPersistentData.m_tileWalls[doorX, currentPosition.m_y].m_wallSE != null)
                {
                    if (m_mapPersistentData.m_tileWalls[doorX, currentPosition.m_y].m_doorSE == null || !m_mapPersistentData.m_tileWalls[doorX, currentPosition.m_y].m_doorSE.CanBeOpenedBy(null))
                    {
                        return false;
                    }
                }

                // Split wall.
                if (currentPosition.m_x < nextPosition.m_x)
                {
                    // Going to the NW, only blocked by split walls on the side corresponding to NE in compass directions.
                    if (m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject != null 
                        && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_orientation == Direction.NW 
                        && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.IsWallNW)
                    {
                        // For steps along y, the orientations NW and SE play the role that NE and
                        // SW play above. The same IsWallNW flag marks the object as a split wall.
                        return false;
                    }
                    if(m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject != null 
                       && m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject.m_state.m_orientation == Direction.SE 
                       && m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.IsWallNW)
                    {
                        return false;
                    }
                }
                else
                {
                    // Going to the SE, only blocked by split walls on the side corresponding to SW in compass directions.
                    if(m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject != null 
                       && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_orientation == Direction.SE 
                       && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.IsWallNW)
                    {
                        return false;
                    }
                    if(m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject != null 
                       && m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject.m_state.m_orientation == Direction.NW 
                       && m_tileObjects[nextPosition.m_x, nextPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.IsWallNW)
                    {
                        return false;
                    }
                }
            }
            
            // Blocked by diagonal movement through a corner.
            if (currentPosition.m_x != nextPosition.m_x && currentPosition.m_y != nextPosition.m_y)
            {
                // Neither axis branch above runs for a diagonal step, so corners are tested here
                // instead. Both orthogonal neighbours must be reachable from both ends, ignoring
                // doors. For (2,2) to (3,3), the tests are (2,2)→(2,3), (2,2)→(3,2), (3,3)→(2,3)
                // and (3,3)→(3,2). Any wall segment touching the shared corner therefore refuses
                // the diagonal, even one that has an open door.
                if (!IsAccessibleIgnoreDoors(new Vector2i(currentPosition.m_x, currentPosition.m_y), new Vector2i(currentPosition.m_x, nextPosition.m_y)) ||
                    !IsAccessibleIgnoreDoors(new Vector2i(currentPosition.m_x, currentPosition.m_y), new Vector2i(nextPosition.m_x, currentPosition.m_y)) ||
                    !IsAccessibleIgnoreDoors(new Vector2i(nextPosition.m_x, nextPosition.m_y), new Vector2i(currentPosition.m_x, nextPosition.m_y)) ||
                    !IsAccessibleIgnoreDoors(new Vector2i(nextPosition.m_x, nextPosition.m_y), new Vector2i(nextPosition.m_x, currentPosition.m_y)))
                {
                    return false;
                }
            }

            // Blocked by object.
            if (!ignoreObjects && m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject != null
                               && !m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.NonBlocking
                               && !m_tileObjects[currentPosition.m_x, currentPosition.m_y].m_centerObject.CanBeAccessedFrom(nextPosition, this))
            {
                // Only the object on the tile being left is checked. A non-blocking entry lets the
                // step pass. Otherwise the object decides through CanBeAccessedFrom, given the
                // neighbour being moved to.
                return false;
            }

            // Pathing around character unless the start, target, or the position itself
            if (currentPosition != startPosition && currentPosition != targetPosition
                                                 && m_mapPersistentData.m_tiles[currentPosition.m_x, currentPosition.m_y].m_user != null
                                                 && m_mapPersistentData.m_tiles[currentPosition.m_x, currentPosition.m_y].m_user.GetEntity() is ProcedureScript)
            {
                // A tile whose user is a ProcedureScript is treated as occupied. The exception is
                // the path's start or target tile, which stays enterable so a path can begin or
                // end beside that character.
                return false;
            }
            
            // Every rule passed, so the step is allowed.
            return true;
        }

        /// <summary>
        /// A stricter wall-only test, used by IsAccessible for the corner check of diagonal steps.
        /// Any wall segment blocks here, whether or not it contains a door. A step that changes
        /// both x and y matches neither axis branch and returns true once both tiles are in bounds.
        /// </summary>
        public bool IsAccessibleIgnoreDoors(Vector2i startPosition, Vector2i endPosition)
        {
            // Going somewhere out of bounds is not allowed
            if (startPosition.m_x < 0 || startPosition.m_x >= m_size.m_x || startPosition.m_y < 0 || startPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            // Going somewhere out of bounds is not allowed
            if (endPosition.m_x < 0 || endPosition.m_x >= m_size.m_x || endPosition.m_y < 0 || endPosition.m_y >= m_size.m_y)
            {
                return false;
            }
            // Shortcut for speed
            if (startPosition == endPosition)
            {
                // Staying on the same tile crosses no wall, so no wall lookup is needed.
                return true;
            }
            
            // Moving along the x axis (SW/NE)
            if (startPosition.m_x == endPosition.m_x)
            {
                // The door to this x is always at the max y.
                int doorAtY = Math.Max(startPosition.m_y, endPosition.m_y);
                // This uses the same storage rule as IsAccessible: the SW wall between rows y and
                // y+1 lives on the larger y.
                if (m_mapPersistentData.m_tileWalls[startPosition.m_x, doorAtY].m_wallSW != null)
                {
                    return false;
                }
            }

            // Moving along the y axis (NW/SE)
            if (startPosition.m_y == endPosition.m_y)
            {
                // The door to this y is always at the max x.
                int doorAtX = Math.Max(startPosition.m_x, endPosition.m_x);
                if (m_mapPersistentData.m_tileWalls[doorAtX, startPosition.m_y].m_wallSE != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds every piece of static navigation data for this floor. Run it after walls,
        /// doors, objects, rooms or elevators change, because GetMovementCost and IsAccessible only
        /// see what this method last wrote. The cost is one pass over all m_size.m_x × m_size.m_y
        /// tiles.
        /// </summary>
        public void UpdateStaticNavigationData()
        {
            // The previous list is kept so ElevatorChanged can compare it after m_elevators is
            // replaced.
            List<TileObject> oldElevatorList = m_elevators;
            m_elevators = MapScriptInterface.Instance.FindAllCenterObjectsWithTag(m_floorIndex, "elevator");
            // Recalculate receives the new elevator list, which is why the tag search runs before
            // it.
            GridMap.GetInstance().Recalculate(m_floorIndex, m_mapPersistentData.m_tileWalls, m_mapPersistentData.m_tiles,
                m_mapPersistentData.m_mapLogisticsLayer.m_accessRights, m_roomAccessRights, m_elevators);

            // Add the snapshot to undo manager's latest undo group (should always be called after use of Recalculate)
            if (ElevatorChanged(oldElevatorList, m_elevators))
            {
                // A snapshot is discarded only when the elevator set actually differs. Unchanged
                // elevators leave the undo state untouched.
                UndoManager.sm_Instance.DiscardSnapshot(true);
            }
            
            for (int i = 0; i < m_size.m_x; ++i)
            {
                for (int j = 0; j < m_size.m_y; ++j)
                {
                    UpdateStaticMovementCost(new Vector2i(i, j));
                    // This must follow UpdateStaticMovementCost for the same tile. Each look-ahead
                    // value adds m_movementCost at this position, so reversing the order would use
                    // the previous cost.
                    UpdateStaticLookAheadMovementCost(new Vector2i(i, j));

                    // Update access rights.
                    m_roomAccessRights[i, j] = AccessRights.PEDESTRIAN;
                    // Every tile is first reset to PEDESTRIAN, then raised to the room type's
                    // rights when that value, cast to int, is above 1. A tile outside any room, or
                    // in a room whose rights cast to 1 or less, stays PEDESTRIAN.
                    if (m_roomTiles[i, j] != null && (int)m_roomTiles[i, j].m_roomPersistentData.m_roomType.Entry.AccessRights > 1)
                    {
                        m_roomAccessRights[i, j] = m_roomTiles[i, j].m_roomPersistentData.m_roomType.Entry.AccessRights;
                    }
                }
            }
        }

        /// <summary>
        /// Compares two elevator lists by position only, ignoring order. Null counts as its own
        /// state: null to null is unchanged, and null to any list, even an empty one, is a change.
        /// For example, lists at {(1,1),(4,2)} and {(4,2),(1,1)} are unchanged. Lists at {(1,1)}
        /// and {(1,2)} are changed.
        /// </summary>
        bool ElevatorChanged(List<TileObject> originalElevators, List<TileObject> newElevators)
        {
            if (originalElevators == null)
            {
                return (newElevators != null);
            }
            if (newElevators == null)
            {
                return true;
            }
            // A different count is a change without comparing positions.
            if (originalElevators.Count != newElevators.Count)
            {
                return true;
            }

            // Every elevator in the original list is also in the new list
            // This implies every elevator in the new list is also in the original (as the counts are equal)
            SaneSet<Vector2i> set = new SaneSet<Vector2i>(originalElevators.Select(e => e.m_state.m_position).ToList());
            // Any new elevator whose position is absent from the old set means the lists differ.
            foreach (TileObject elevator in newElevators)
            {
                if (!set.Contains(elevator.m_state.m_position))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Asks each room on this floor to recompute its light level, passing this floor to it.
        /// </summary>
        public void UpdateRoomLights()
        {
            foreach (Room room in m_rooms)
            {
                room.UpdateLightLevel(this);
            }
        }
 
        /// <summary>
        /// Builds the static cost of entering one tile as the floor type's PathCost plus an object
        /// toll plus a door toll. The result is stored in m_movementCost, which the look-ahead
        /// arrays and GetMovementCost both build on.
        /// </summary>
        void UpdateStaticMovementCost(Vector2i position)
        {
            float doorToll = 0;
            // The door toll is 20 when a passable door with SlideDirection 0 sits in one of four
            // nearby wall slots. Each slot has its own sign condition on the door's opening
            // offset. The branches form an else-if chain, so the toll is 20 at most and is never
            // summed over several doors.
            if (position.m_x > 0 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSE != null && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSE.m_state.m_gameDBDoor.Entry.Passable && 
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSE.m_state.m_gameDBDoor.Entry.OpeningZOffsetSE > 0.0f &&
                m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection == 0  )
                doorToll = 20;
            else if (position.m_x > 0 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSW != null && m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.Passable && 
                     m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.OpeningZOffsetSW > 0.0f &&
                     m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection == 0  )
                doorToll = 20;
            else if (position.m_x < m_size.m_x-1 && position.m_y < m_size.m_y-1 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSE != null && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSE.m_state.m_gameDBDoor.Entry.Passable && 
                     m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSE.m_state.m_gameDBDoor.Entry.OpeningZOffsetSE <= 0.0f &&
                     m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection == 0  )
                doorToll = 20;
            else if (position.m_x < m_size.m_x-1 && position.m_y < m_size.m_y-1 && m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSW != null && m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.Passable && 
                     m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.OpeningZOffsetSW <= 0.0f &&
                     m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection == 0  )
                doorToll = 20;

            // A positive blocking modifier from the tile's objects is used as the toll directly.
            // Without one, any object on the tile costs a flat 10. For example, PathCost 1 with
            // one object whose modifier is 0 and no door gives 1 + 10 + 0 = 11.
            int blockingObjectModifier = m_tileObjects[position.m_x, position.m_y].GetBlockingObjectModifier();
            float objectToll = (blockingObjectModifier > 0 ? blockingObjectModifier : (IsAnyObjectAt(position) ? 10 : 0));

            m_movementCost[position.m_x, position.m_y] = m_mapPersistentData.m_tiles[position.m_x, position.m_y].FloorType.PathCost + objectToll + doorToll;
        }

        /// <summary>
        /// Adds a per-direction penalty to the static cost, looking up to two tiles ahead for walls
        /// and blocking objects. Within a direction, the first match in the else-if chain decides
        /// the penalty: 5 for a wall holding a door, 10 for a plain wall or a blocking object. The
        /// result is cast to byte and stored in the matching look-ahead array.
        /// </summary>
        void UpdateStaticLookAheadMovementCost(Vector2i position)
        {
            // No space = +10
            // Blocked shortcut = +10
            // Blocked shortcut through open door = +5
            // Door = +5
            
            // SE
            byte lookAheadCost = 0;
            // SE starts with the wall on this tile itself, then looks one and two tiles toward
            // lower x. For example, no wall here but a doorless wall on (x-1,y) gives 10. Added to
            // a static cost of 11, the stored value is 21.
            if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_wallSE != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x - 1, position.m_y].m_doorSE != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 0 && IsAnyBlockingObjectAt(new Vector2i(position.m_x-1, position.m_y)))
            {
                lookAheadCost = 10;
            }
            else if (position.m_x > 1 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x - 2, position.m_y].m_wallSE != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x - 2, position.m_y].m_doorSE != null ? 5 : 10);
            }
            else if (position.m_x > 1 && position.m_y > 0 && IsAnyBlockingObjectAt(new Vector2i(position.m_x-2, position.m_y)))
            {
                lookAheadCost = 10;
            }
            m_movementCostLookAheadSE[position.m_x, position.m_y] = (byte)(lookAheadCost + m_movementCost[position.m_x, position.m_y]);
            
            // SW
            lookAheadCost = 0;
            // SW follows the same scan as SE, but toward lower y and using SW walls and doors.
            if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 0 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_wallSW != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 1].m_doorSW != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 0 && IsAnyBlockingObjectAt(new Vector2i(position.m_x, position.m_y-1)))
            {
                lookAheadCost = 10;
            }
            else if (position.m_x > 0 && position.m_y > 1 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 2].m_wallSW != null)
            {
                lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y - 2].m_doorSW != null ? 5 : 10);
            }
            else if (position.m_x > 0 && position.m_y > 1 && IsAnyBlockingObjectAt(new Vector2i(position.m_x, position.m_y-2)))
            {
                lookAheadCost = 10;
            }
            m_movementCostLookAheadSW[position.m_x, position.m_y] = (byte)(lookAheadCost + m_movementCost[position.m_x, position.m_y]);
            
            // NW
            if (position.m_x < m_size.m_x - 2 && position.m_y < m_size.m_y - 2)
            {
                lookAheadCost = 0;
                // NW checks walls on both tiles ahead before checking objects. A wall two tiles
                // away therefore outranks a blocking object one tile away.
                if (m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_wallSE != null)
                {
                    lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE != null ? 5 : 10);
                }
                else if (m_mapPersistentData.m_tileWalls[position.m_x + 2, position.m_y].m_wallSE != null)
                {
                    lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x + 2, position.m_y].m_doorSE != null ? 5 : 10);
                }
                else if (IsAnyBlockingObjectAt(new Vector2i(position.m_x + 1, position.m_y)))
                {
                    lookAheadCost = 10;
                }
                else if (IsAnyBlockingObjectAt(new Vector2i(position.m_x + 2, position.m_y)))
                {
                    lookAheadCost = 10;
                }
                m_movementCostLookAheadNW[position.m_x, position.m_y] = (byte)(lookAheadCost + m_movementCost[position.m_x, position.m_y]);
            }
            
            // NE
            if (position.m_x < m_size.m_x - 2 && position.m_y < m_size.m_y - 2)
            {
                lookAheadCost = 0;
                // NE mirrors NW along y, reading SW walls and doors on the next two rows.
                if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_wallSW != null)
                {
                    lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW != null ? 5 : 10);
                }
                else if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 2].m_wallSW != null)
                {
                    lookAheadCost = (byte)(m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 2].m_doorSW != null ? 5 : 10);
                }
                else if (IsAnyBlockingObjectAt(new Vector2i(position.m_x, position.m_y + 1)))
                {
                    lookAheadCost = 10;
                }
                else if (IsAnyBlockingObjectAt(new Vector2i(position.m_x, position.m_y + 2)))
                {
                    lookAheadCost = 10;
                }
                m_movementCostLookAheadNE[position.m_x, position.m_y] = (byte)(lookAheadCost + m_movementCost[position.m_x, position.m_y]);
            }
        }
        
        /// <summary>
        /// Full cost of entering a tile, given the rights the mover prefers. The terms are: 0.25
        /// per grid object capped at 5 objects, 5 if indoors is preferred and the tile is outdoors,
        /// the static m_movementCost, 5 if the tile has a user, and how far the higher of the two
        /// access-right layers exceeds preferredAccessRights. For example, 3 objects, static cost
        /// 11, a user present, layers at 3 and 2, and preference 1 give 0.75 + 0 + 11 + 5 + 2 =
        /// 18.75.
        /// </summary>
        public float GetMovementCost(Vector2i position, int preferredAccessRights, bool preferIndoors)
        {
            float outdoors = 0.0f;
            if (preferIndoors && IsOutdoors(new Vector2i(position.m_x, position.m_y)))
            {
                outdoors = 5.0f;
            }
            // The rights term is clamped at 0, so tiles below the preferred level get no discount.
            return 0.25f * Math.Min(m_grid.GetObjectCount(position), 5)
                           + outdoors
                           + m_movementCost[position.m_x, position.m_y]
                           + (m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user != null ? 5 : 0)
                           + (Math.Max(0, Math.Max((int)m_roomAccessRights[position.m_x, position.m_y], (int)m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y]) - preferredAccessRights));
        }

        /// <summary>
        /// Direction-aware variant. It replaces the static cost and rights term with the look-ahead
        /// cost for the direction of travel, and keeps the crowding, outdoor and user terms.
        /// </summary>
        public float GetMovementCost(Vector2i position, Direction direction, bool preferIndoors)
        {
            float cost = 0.25f * Math.Min(m_grid.GetObjectCount(position), 5) + (m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user != null ? 5 : 0);

            if (preferIndoors && IsOutdoors(new Vector2i(position.m_x, position.m_y)))
            {
                cost += 5.0f;
            }
            // Each direction reads the array named for its opposite: NE reads SW, SW reads NE, SE
            // reads NW and NW reads SE.
            switch (direction)
            {
                case Direction.NE:
                    return m_movementCostLookAheadSW[position.m_x, position.m_y] + cost;
                case Direction.SW:
                    return m_movementCostLookAheadNE[position.m_x, position.m_y] + cost;
                case Direction.SE:
                    return m_movementCostLookAheadNW[position.m_x, position.m_y] + cost;
                case Direction.NW:
                    return m_movementCostLookAheadSE[position.m_x, position.m_y] + cost;
                default:
                    // Any other direction returns a flat 1.0. It skips the crowding, user and
                    // outdoor terms computed above.
                    return 1.0f;
            }
        }

        public Vector2i GetSize()
        {
            return m_size;
        }

        /// <summary>
        /// Reports whether a step from position in the given direction crosses a door slot, whether
        /// the door is open or not. SW and SE look at the neighbour with the larger coordinate, and
        /// NW and NE look at this tile. This is the same "wall belongs to the larger coordinate"
        /// rule used by IsAccessible.
        /// </summary>
        public bool IsThroughDoor(Vector2i position, Direction direction)
        {
            switch (direction)
            {
                case Direction.SW:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW != null)
                    {
                        return true;
                    }
                    break;
                case Direction.SE:
                    if (m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE != null)
                    {
                        return true;
                    }
                    break;
                case Direction.NW:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE != null)
                    {
                        return true;
                    }
                    break;
                case Direction.NE:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW != null)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Opens the door a step would cross, using the same tile and slot choice as IsThroughDoor.
        /// SW and SE check the neighbour against the high edge before indexing. When no door is
        /// present, nothing happens.
        /// </summary>
        public void OpenDoor(Vector2i position, Direction direction)
        {
            switch (direction)
            {
                case Direction.SW:
                    if (position.m_y < m_size.m_y - 1 && m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW != null)
                    {
                        m_mapPersistentData.m_tileWalls[position.m_x, position.m_y + 1].m_doorSW.OpenDoor(true);
                    }
                    break;
                case Direction.SE:
                    if (position.m_x < m_size.m_x - 1 && m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE != null)
                    {
                        m_mapPersistentData.m_tileWalls[position.m_x + 1, position.m_y].m_doorSE.OpenDoor(true);
                    }
                    break;
                case Direction.NW:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE != null)
                    {
                        m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE.OpenDoor(true);
                    }
                    break;
                case Direction.NE:
                    if (m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW != null)
                    {
                        m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW.OpenDoor(true);
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Collects everything on the floor into one save list. The order is: characters, then per
        /// tile the center object, attachment, the four edge objects and both doors, then moving,
        /// composite and prefab objects, and rooms last. Writing each tile's center object before
        /// its attachment lets LoadEntities find the center object when it reaches the attachment.
        /// </summary>
        public EntityListSave CreateEntityListSave()
        {
            // Entity manager state is logged before saving. LoadEntities logs it again after
            // loading.
            Debug.Log(EntityManager.GetInstance().ToString());
            EntityListSave save = new EntityListSave();
            foreach(Entity character in GetCharacters())
            {
                save.m_entities.Add(new EntitySave(character));
            }
            for (int x = 0; x < m_size.m_x; x++) 
            {
                for (int z = 0; z < m_size.m_y; z++)
                {
                    if (m_tileObjects[x, z].m_centerObject != null)
                    {
                        EntitySave entitySave = new EntitySave(m_tileObjects[x, z].m_centerObject);
                        save.m_entities.Add(entitySave);
                    }

                    if (m_tileObjects[x, z].m_attachmentObject != null)
                    {
                        EntitySave entitySave = new EntitySave(m_tileObjects[x, z].m_attachmentObject);
                        save.m_entities.Add(entitySave);
                    }

                    if (m_tileObjects[x, z].m_ObjectNW != null)
                    {
                        EntitySave entitySave = new EntitySave(m_tileObjects[x, z].m_ObjectNW);
                        save.m_entities.Add(entitySave);
                    }

                    if (m_tileObjects[x, z].m_ObjectNE != null)
                    {
                        EntitySave entitySave = new EntitySave(m_tileObjects[x, z].m_ObjectNE);
                        save.m_entities.Add(entitySave);
                    }

                    if (m_tileObjects[x, z].m_ObjectSE != null)
                    {
                        EntitySave entitySave = new EntitySave(m_tileObjects[x, z].m_ObjectSE);
                        save.m_entities.Add(entitySave);
                    }

                    if (m_tileObjects[x, z].m_ObjectSW != null)
                    {
                        EntitySave entitySave = new EntitySave(m_tileObjects[x, z].m_ObjectSW);
                        save.m_entities.Add(entitySave);
                    }

                    if (m_mapPersistentData.m_tileWalls[x, z].m_doorSE != null)
                    {
                        EntitySave entitySave = new EntitySave(m_mapPersistentData.m_tileWalls[x, z].m_doorSE);
                        save.m_entities.Add(entitySave);
                    }

                    if (m_mapPersistentData.m_tileWalls[x, z].m_doorSW != null)
                    {
                        EntitySave entitySave = new EntitySave(m_mapPersistentData.m_tileWalls[x, z].m_doorSW);
                        save.m_entities.Add(entitySave);
                    }
                }
            }
            foreach (TileObject movingObject in m_movingObjects)
            {
                save.m_entities.Add(new EntitySave(movingObject));
            }
            foreach (CompositeObject compositeObject in m_compositeObjects)
            {
                save.m_entities.Add(new EntitySave(compositeObject));
            }
            foreach (PrefabInstance prefabObject in m_prefabInstances)
            {
                save.m_entities.Add(new EntitySave(prefabObject));
            }
            foreach (Room room in m_rooms)
            {
                save.m_entities.Add(new EntitySave(room));
            }

            return save;
        }

        /// <summary>
        /// Destroys the rooms and clears the room list, resets the grid, and destroys every tile's
        /// object holder and wall holder.
        /// </summary>
        public void Destroy()
        {
            foreach (Room room in m_rooms)
            {
                room.Destroy();
            }
            m_rooms.Clear();
            m_grid.Reset();
            for (int x = 0; x < m_size.m_x; x++) 
            {
                for (int z = 0; z < m_size.m_y; z++)
                {
                    m_tileObjects[x, z].Destroy();
                    m_mapPersistentData.m_tileWalls[x, z].Destroy();
                }
            }
        }

        /// <summary>
        /// Rebuilds the floor from a save list, routing each entity by kind. Characters go to the
        /// hospital and get portraits. Tile objects go into their tile slot or the moving list, and
        /// composites, prefabs and rooms into their lists. Doors go into the wall slot for their
        /// orientation. Any entity carrying a GridComponent is also registered with m_grid.
        /// </summary>
        public void LoadEntities(EntityListSave save)
        {
            foreach (EntitySave entitySave in save.m_entities)
            {
                if (entitySave.m_persistentData is DepartmentPersistentData)
                {
                    // Entries carrying DepartmentPersistentData are logged and skipped without
                    // creating an entity.
                    Debug.LogWarning("Department data in map data - old format, skipping.");
                    continue;
                }
                Entity entity = SolrelixEntityFactory.LoadEntity(entitySave, this);
                if (entity != null)
                {
                    // Entities whose EntityIDHumanReadable type is at most 26 are added as
                    // characters. They are not placed into any tile slot by this method.
                    if (EntityIDHumanReadable.GetType(entity.GetEntityID()) <= 26) 
                    {
                        Hospital.Instance.m_characters.Add(entity);
                        PortraitManager.Instance.CreatePortraitSlot(entity);
                    }
                    else if (entity is TileObject)
                    {
                        TileObject to = (TileObject)entity;
                        Vector2i pos = to.m_state.m_position;
                        
                        // Loaded tile objects are marked dirty before placement.
                        to.SetDirty(true);
                        if (to.m_state.m_moving)
                        {
                            // A moving object goes only into m_movingObjects and is not assigned
                            // to a tile slot.
                            m_movingObjects.Add(to);
                        }
                        else if (to.m_state.m_gameDBObject.Entry.PlacedToEdge)
                        {
                            // An edge object goes into the slot matching its orientation. Any
                            // other orientation is logged, and the object is left out of every
                            // slot.
                            switch (to.Orientation)
                            {
                                case Direction.NW:
                                    m_tileObjects[pos.m_x, pos.m_y].m_ObjectNW = to;
                                    break;
                                case Direction.NE:
                                    m_tileObjects[pos.m_x, pos.m_y].m_ObjectNE = to;
                                    break;
                                case Direction.SE:
                                    m_tileObjects[pos.m_x, pos.m_y].m_ObjectSE = to;
                                    break;
                                case Direction.SW:
                                    m_tileObjects[pos.m_x, pos.m_y].m_ObjectSW = to;
                                    break;
                                default:
                                    Debug.Log("Illegal orientation of " + to.Name + ": " + to.Orientation);
                                    break;
                            }
                        }
                        else if (to.m_state.m_gameDBObject.Entry.AttachedToObject)
                        {
                            // An attachment needs the tile's center object to be loaded already.
                            // Without a center object, only a warning is logged and the attachment
                            // is not placed.
                            if (m_tileObjects[pos.m_x, pos.m_y].m_centerObject == null)
                            {
                                Debug.LogWarning("Attachement on deleted object at " + pos.m_x + "," + pos.m_y + ": " + to.m_state.m_gameDBObject.Entry.DatabaseID);
                            }
                            else if (m_tileObjects[pos.m_x, pos.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot == null)
                            {
                                Debug.LogWarning("Deleted attachement slot from object, ignoring attachment on " + m_tileObjects[pos.m_x, pos.m_y].m_centerObject.m_state.m_gameDBObject.Entry.DatabaseID);
                                // If the center object's entry has no AttachmentSlot, its
                                // m_attachment reference is cleared and the loaded attachment is
                                // dropped.
                                m_tileObjects[pos.m_x, pos.m_y].m_centerObject.m_state.m_attachment = null;
                            }
                            else
                            {
                                m_tileObjects[pos.m_x, pos.m_y].m_attachmentObject = to;
                            }
                        }
                        else
                        {
                            // Otherwise they are centered on the tile.
                            m_tileObjects[pos.m_x, pos.m_y].m_centerObject = to;
                        }
                    }
                    else if (entity is CompositeObject)
                    {
                        CompositeObject co = entity as CompositeObject;
                        m_compositeObjects.Add(co);
                    }
                    else if (entity is Room)
                    {
                        Room rd = entity as Room;
                        m_rooms.Add(rd);
                        // Rooms are added to m_rooms and then MarkTiles is called with false.
                        MarkTiles(rd, false);
                    }
                    else if (entity is PrefabInstance)
                    {
                        m_prefabInstances.Add(entity as PrefabInstance);
                    }
                    else if (entity is Door)
                    {
                        Door door = entity as Door;
                        // NE and SW doors share the m_doorSW slot, and SE and NW share m_doorSE,
                        // matching how IsAccessible reads doors. The wall holder becomes the
                        // door's parent. Any other orientation throws ArgumentOutOfRangeException
                        // and stops the load.
                        switch (door.m_state.m_orientation)
                        {
                            case Direction.NE:
                            case Direction.SW:
                                m_mapPersistentData.m_tileWalls[door.m_state.m_position.m_x, door.m_state.m_position.m_y].m_doorSW = door;
                                door.m_parent = m_mapPersistentData.m_tileWalls[door.m_state.m_position.m_x, door.m_state.m_position.m_y];
                                break;
                            case Direction.SE:
                            case Direction.NW:
                                m_mapPersistentData.m_tileWalls[door.m_state.m_position.m_x, door.m_state.m_position.m_y].m_doorSE = door;
                                door.m_parent = m_mapPersistentData.m_tileWalls[door.m_state.m_position.m_x, door.m_state.m_position.m_y];
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // Registration with m_grid happens for every kind of entity routed above,
                    // characters included. This grid is what GetMovementCost reads for its object
                    // count.
                    if (entity.GetComponent<GridComponent>() != null)
                    {
                        m_grid.AddGridObject(entity.GetComponent<GridComponent>());
                    }
                }
            }
            Debug.Log(EntityManager.GetInstance().ToString());
        }
    }
}
