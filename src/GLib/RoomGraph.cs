/*
 * Splits a floor's tile grid into axis-aligned rectangles of walkable tiles, links neighbouring
 * rectangles through exits and hands them to a GridPathFinder for distance queries. Recalculate
 * drives this: seeds from elevators and floor outline corners go into a priority queue, each
 * dequeued seed not yet covered grows into the largest rectangle GetNextRectangle allows, and two
 * tiles beside that rectangle are queued as new seeds. After every rectangle exists,
 * CalculateExits scans their far edges for wall gaps and doors. m_lookupGrid, which maps each tile
 * to its rectangle, is shared by the growth, exit and distance code, so Recalculate must run
 * before any query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GLib
{
    /// <summary>
    /// Queue entry for a seed tile; elevator seeds also carry the two tiles recorded as the
    /// elevator rectangle's exits.
    /// </summary>
    class Vector2iForQueue : FastPriorityQueueNode
    {
        public int m_x;
        public int m_y;
        public bool m_isElevator;
        public Vector2i m_elevatorTile1;
        public Vector2i m_elevatorTile2;

        public Vector2iForQueue(int x, int y, bool isElevator = false)
        {
            m_x = x;
            m_y = y;
            m_isElevator = isElevator;
        }

        public override double Priority
        {
            // Reading Priority always gives -(x + y), whatever value was assigned, e.g. -7 for (3,
            // 4).
            get { return -m_x -m_y; }
        }

        public Vector2i GetVector2I()
        {
            return new Vector2i(m_x, m_y);
        }
    }

    public class RoomGraph
    {
        private Solrelix.TileWalls[,] m_tileWalls;
        private Solrelix.Tile[,] m_tiles;
        private Solrelix.AccessRights[,] m_accessRights;
        private Solrelix.AccessRights m_grantedAccess;

        public List<GridRectangle> m_allRectangles;
        private GridRectangle[,] m_lookupGrid;
        private FastPriorityQueue<Vector2iForQueue> m_nodesToExpand;
        private GridPathFinder m_pathFinder;
        private int m_floorIndex;

        /// <summary>
        /// Set to true by every Recalculate.
        /// </summary>
        public bool m_dirty = true;

        public List<GridRectangle> m_elevators;
        private ElevatorPathFindingJob m_elevatorPathFindingJob;
        /// <summary>
        /// Twenty fully saturated hues spaced 1/20 apart, shuffled into a random order once, when
        /// the class is first used.
        /// </summary>
        public static Color[] sm_colors;
        /// <summary>
        /// Any tile with this floor type counts as having no floor everywhere in this class.
        /// </summary>
        private static GameDBFloorType sm_noFloor = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");

        static RoomGraph()
        {
            sm_colors = new Color[20];
            for (int i = 0; i < 20; i++)
            {
                sm_colors[i] = Color.HSVToRGB(i / 20.0f, 1f, 1f);
            }
            System.Random rnd = new System.Random();
            sm_colors = sm_colors.OrderBy(x => rnd.Next()).ToArray();
        }

        public RoomGraph(int floorIndex)
        {
            m_floorIndex = floorIndex;
        }

        public void Recalculate(Solrelix.TileWalls[,] tileWalls, Solrelix.Tile[,] tiles, Solrelix.AccessRights[,] accessRights, Solrelix.AccessRights grantedAccess, bool aboveGround, List<KeyValuePair<Vector2i, Direction>> elevatorSeeds)
        {
            m_dirty = true;
            m_tileWalls = tileWalls;
            m_tiles = tiles;
            m_accessRights = accessRights;
            m_grantedAccess = grantedAccess;

            m_allRectangles = new List<GridRectangle>();
            m_elevators = new List<GridRectangle>();
            // The lookup grid takes its size from tileWalls, so tiles and accessRights are indexed
            // with the same bounds and must be at least that large.
            m_lookupGrid = new GridRectangle[tileWalls.GetLength(0), tileWalls.GetLength(1)];
            // Duplicate seeds may be queued, because a seed on a covered tile is skipped when it
            // is dequeued.
            m_nodesToExpand = new FastPriorityQueue<Vector2iForQueue>(9216);
            CreateSeeds(aboveGround, elevatorSeeds);

            while (m_nodesToExpand.Count > 0)
            {
                var bottom = m_nodesToExpand.Dequeue();

                // Skips seeds past the far edge of the grid or on a tile that an earlier rectangle
                // already covers.
                if (bottom.m_x > m_tileWalls.GetLength(0) - 1 || bottom.m_y > m_tileWalls.GetLength(1) - 1 || m_lookupGrid[bottom.m_x, bottom.m_y] != null)
                    continue;

                var currentRectangle = GetNextRectangle(bottom.GetVector2I());
                m_allRectangles.Add(currentRectangle);
                // An elevator rectangle records its two exit tiles and goes into m_elevators,
                // whose bottom corners serve as distance targets.
                if (bottom.m_isElevator)
                {
                    currentRectangle.AddElevatorExit(bottom.m_elevatorTile1);
                    currentRectangle.AddElevatorExit(bottom.m_elevatorTile2);
                    m_elevators.Add(currentRectangle);
                }
                AddSeeds(currentRectangle);
            }
            // Exits are computed only after all rectangles are placed, since each exit stores the
            // neighbouring rectangle read from m_lookupGrid.
            CalculateExits();

            //Recalculate exit distances for all rectangles in case some exits were added together.
            foreach (var rect in m_allRectangles)
            {
                rect.RecalculateExitDistances();
            }
            m_pathFinder = new GridPathFinder(m_allRectangles, m_floorIndex);
            // Abort and discard any old elevator path finding job if it still exists.
            // NOTE: Do this before we start a new one.
            if (m_elevatorPathFindingJob != null && m_elevatorPathFindingJob.IsRunning)
            {
                m_elevatorPathFindingJob.Stop();
            }
            // The job works on the new path finder and elevator list; GetDistance merges its
            // results once it has finished.
            m_elevatorPathFindingJob = new ElevatorPathFindingJob(m_pathFinder, m_elevators);

            //Starts off a hidden async job to pregenerate all distance from elevators
            m_elevatorPathFindingJob.Start(2, true);
        }

        /// <summary>
        /// Picks the elevator with the smallest distance, keeping the first one found on ties, and
        /// returns the exit tile chosen by its SelectCloserElevatorExit; INVALID_VECTOR means no
        /// elevator could be reached.
        /// </summary>
        public Vector2i GetClosestElevator(Vector2i from)
        {
            float distance = float.MaxValue;
            GridRectangle closestElevator = null;

            foreach (KeyValuePair<GridRectangle, float> item in GetAllElevatorDistances(from))
            {
                if (item.Value < distance)
                {
                    closestElevator = item.Key;
                    distance = item.Value;
                }
            }

            if (closestElevator != null)
                return closestElevator.SelectCloserElevatorExit(from);

            return Vector2i.INVALID_VECTOR;
        }

        /// <summary>
        /// Maps each elevator rectangle to its distance from the given tile, measured to the
        /// rectangle's bottom corner; elevators for which GetDistance gives -1 are left out.
        /// </summary>
        public Dictionary<GridRectangle, float> GetAllElevatorDistances(Vector2i from)
        {
            Dictionary<GridRectangle, float> distances = new Dictionary<GridRectangle, float>();
            foreach (var elevator in m_elevators)
            {
                float distance = GetDistance(from, elevator.m_bottom);
                if (distance != -1)
                    distances[elevator] = distance;
            }

            return distances;
        }

        public float GetDistance(Vector2i from, Vector2i to)
        {
            // Are we ready to use the elevator distances?  If so, grab them now and set the job to null.
            if (m_elevatorPathFindingJob != null && m_elevatorPathFindingJob.IsDone)
            {
                m_pathFinder.AddDistances(m_elevatorPathFindingJob.GetResult());
                m_elevatorPathFindingJob = null;
            }

            // Returns -1 when either tile lies in no rectangle; both positions must be inside the
            // grid bounds, since they index m_lookupGrid directly.
            if (m_lookupGrid[from.m_x, from.m_y] == null || m_lookupGrid[to.m_x, to.m_y] == null)
                return -1;

            var dist = m_pathFinder.GetDistance(m_lookupGrid[from.m_x, from.m_y], m_lookupGrid[to.m_x, to.m_y], new Vector2f(from), new Vector2f(to));
            return dist;
        }

        private void CreateSeeds(bool aboveGround, List<KeyValuePair<Vector2i, Direction>> elevatorSeeds)
        {
            //Add elevator seeds
            foreach (var elevator in elevatorSeeds)
            {
                var tile1 = Vector2i.ZERO_VECTOR;
                var tile2 = Vector2i.ZERO_VECTOR;
                // The offsets place the two exit tiles beside the elevator's origin tile, e.g. NE
                // at (5, 5) gives (6, 5) and (7, 5) and SW gives (6, 7) and (7, 7); any other
                // direction leaves both at the zero vector.
                switch (elevator.Value)
                {
                    case Direction.NE:
                        tile1 = new Vector2i(elevator.Key.m_x+1, elevator.Key.m_y);
                        tile2 = new Vector2i(elevator.Key.m_x+2, elevator.Key.m_y);
                        break;
                    case Direction.SW:
                        tile1 = new Vector2i(elevator.Key.m_x+1, elevator.Key.m_y+2);
                        tile2 = new Vector2i(elevator.Key.m_x+2, elevator.Key.m_y+2);
                        break;
                    case Direction.SE:
                        tile1 = new Vector2i(elevator.Key.m_x+2, elevator.Key.m_y+1);
                        tile2 = new Vector2i(elevator.Key.m_x+2, elevator.Key.m_y+2);
                        break;
                    case Direction.NW:
                        tile1 = new Vector2i(elevator.Key.m_x, elevator.Key.m_y+1);
                        tile2 = new Vector2i(elevator.Key.m_x, elevator.Key.m_y+2);
                        break;
                }

                var seed = new Vector2iForQueue(elevator.Key.m_x, elevator.Key.m_y, true);
                seed.m_elevatorTile1 = tile1;
                seed.m_elevatorTile2 = tile2;
                seed.m_isElevator = true;
                // Elevator seeds are queued before any outline seed.
                m_nodesToExpand.Enqueue(seed, -200.0);
            }
            

            // Every floor is seeded with its floor outlines: the ground floor too may hold tiles
            // without floor, which the growth from its corner alone would not cross.
            {
                // Seed with real floor tile outlines.
                for (int x = 0; x < m_tiles.GetLength(0); x++)
                {
                    for (int y = 0; y < m_tiles.GetLength(1); y++)
                    {
                        // Don't add seeds for outside tiles.
                        if (m_tiles[x, y].FloorType == sm_noFloor)
                            continue;
                        //Check for outlines
                        var belowIsOutline = (y == 0 || m_tiles[x, y - 1].FloorType == sm_noFloor);
                        var leftIsOutline = (x == 0 || m_tiles[x - 1, y].FloorType == sm_noFloor);
                        var arrowLeftIsOutline = (x == 0 || y == 0 || m_tiles[x - 1, y - 1].FloorType == sm_noFloor);
                        // A floor tile is seeded when it is a corner of the floor outline: it has
                        // no floor both below and to the left, or it has no floor on one of those
                        // sides while the other side and the diagonal below-left both have floor.
                        // Grid edges count as outline, so (0, 0) with floor always qualifies.
                        if ((belowIsOutline && leftIsOutline) || (!belowIsOutline && leftIsOutline && !arrowLeftIsOutline) || (belowIsOutline && !leftIsOutline && !arrowLeftIsOutline))
                        {
                            m_nodesToExpand.Enqueue(new Vector2iForQueue(x, y, false));
                        }
                    }
                }
            } 
            // Below ground, (0, 0) is seeded as well, whether or not it has floor.
            if (!aboveGround)
            {
                //Seed with 0, 0
                m_nodesToExpand.Enqueue(new Vector2iForQueue(0, 0, false));
            }            
        }

        /// <summary>
        /// Queues the tile just past the rectangle's far x edge on its bottom row and the tile just
        /// past its far y edge in its first column, when that tile exists and has floor; e.g. a
        /// rectangle from (2, 3) to (4, 6) seeds (5, 3) and (2, 7).
        /// </summary>
        private void AddSeeds(GridRectangle previousRectangle)
        {
            if (previousRectangle.m_top.m_x < m_tiles.GetLength(0) - 1 && m_tiles[previousRectangle.m_top.m_x + 1, previousRectangle.m_bottom.m_y].FloorType != sm_noFloor)
                m_nodesToExpand.Enqueue(new Vector2iForQueue(previousRectangle.m_top.m_x + 1, previousRectangle.m_bottom.m_y));
            if (previousRectangle.m_top.m_y < m_tiles.GetLength(1) - 1 && m_tiles[previousRectangle.m_bottom.m_x, previousRectangle.m_top.m_y + 1].FloorType != sm_noFloor)
                m_nodesToExpand.Enqueue(new Vector2iForQueue(previousRectangle.m_bottom.m_x, previousRectangle.m_top.m_y + 1));
        }

        /// <summary>
        /// For each rectangle whose access is within the granted access, scans the strip just past
        /// its far x edge and then the strip past its far y edge. A run of floored tiles with no
        /// wall on the facing side forms a gap that gets one exit at its middle, and each passable
        /// door the player may use adds its own exit at the door tile.
        /// </summary>
        private void CalculateExits()
        {
            foreach (var rectangle in m_allRectangles)
            {
                if (rectangle.m_accessRights > m_grantedAccess)
                    continue;//Don't check for hidden rectangles

                //Move on to check east rectangle if this one exists.
                if (rectangle.m_top.m_x < m_tileWalls.GetLength(0) - 1)
                {
                    var gapStart = -1;
                    for (int y = rectangle.m_bottom.m_y; y <= rectangle.m_top.m_y; y++)
                    {
                        var wall = m_tileWalls[rectangle.m_top.m_x + 1, y].m_wallSE != null;
                        var door = m_tileWalls[rectangle.m_top.m_x + 1, y].m_doorSE != null && m_tileWalls[rectangle.m_top.m_x + 1, y].m_doorSE.m_state.m_gameDBDoor.Entry.Passable;
                        var hasFloor = (m_tiles[rectangle.m_top.m_x + 1, y].FloorType != sm_noFloor);

                        if (gapStart == -1 && !wall && hasFloor)
                            gapStart = y;
                        if (door && m_accessRights[rectangle.m_top.m_x + 1, y] <= m_grantedAccess)
                            AddExit(rectangle, rectangle.m_top.m_x, y, Direction.NW);
                        // A gap ends at the rectangle's last row, or where the next tile belongs
                        // to another rectangle, has a wall or lacks floor, so one long edge yields
                        // one exit per neighbouring rectangle.
                        if (gapStart != -1 && (y == rectangle.m_top.m_y || m_lookupGrid[rectangle.m_top.m_x + 1, y + 1] != m_lookupGrid[rectangle.m_top.m_x + 1, y] || m_tileWalls[rectangle.m_top.m_x + 1, y + 1].m_wallSE != null || m_tiles[rectangle.m_top.m_x + 1, y + 1].FloorType == sm_noFloor))
                        {//Gap ended, add an exit.
                            // Integer midpoint: a gap from y = 3 to y = 8 places the exit at 3 + 5
                            // / 2 = 5.
                            var exitY = gapStart + (y - gapStart) / 2;
                            // Access is checked on the gap's last tile, not on the midpoint tile.
                            if (m_accessRights[rectangle.m_top.m_x + 1, y] <= m_grantedAccess)
                                AddExit(rectangle, rectangle.m_top.m_x, exitY, Direction.NW);
                            gapStart = -1;
                        }
                    }
                }

                //North rectangle
                if (rectangle.m_top.m_y < m_tileWalls.GetLength(1) - 1)
                {
                    var gapStart = -1;
                    for (int x = rectangle.m_bottom.m_x; x <= rectangle.m_top.m_x; x++)
                    {
                        var wall = m_tileWalls[x, rectangle.m_top.m_y + 1].m_wallSW != null;
                        var door = m_tileWalls[x, rectangle.m_top.m_y + 1].m_doorSW != null && m_tileWalls[x, rectangle.m_top.m_y + 1].m_doorSW.m_state.m_gameDBDoor.Entry.Passable;
                        var hasFloor = (m_tiles[x, rectangle.m_top.m_y + 1].FloorType != sm_noFloor);

                        if (gapStart == -1 && !wall && hasFloor)
                            gapStart = x;

                        if (door && m_accessRights[x, rectangle.m_top.m_y + 1] <= m_grantedAccess)
                            AddExit(rectangle, x, rectangle.m_top.m_y, Direction.NE);
                        // Follows the same rules as the east scan, using SW walls and positions
                        // along x.
                        if (gapStart != -1 && (x == rectangle.m_top.m_x || m_lookupGrid[x + 1, rectangle.m_top.m_y + 1] != m_lookupGrid[x, rectangle.m_top.m_y + 1] || m_tileWalls[x + 1, rectangle.m_top.m_y + 1].m_wallSW != null || m_tiles[x + 1, rectangle.m_top.m_y + 1].FloorType == sm_noFloor))
                        {//Gap ended
                            var exitX = gapStart + (x - gapStart) / 2;
                            if (m_accessRights[x, rectangle.m_top.m_y + 1] <= m_grantedAccess)
                                AddExit(rectangle, exitX, rectangle.m_top.m_y, Direction.NE);
                            gapStart = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links the rectangle to whichever rectangle holds the tile one step in the given
        /// direction, which for the exits above is the tile just past its edge; the neighbour is
        /// null when no rectangle holds that tile.
        /// </summary>
        private void AddExit(GridRectangle rectangle, int x, int y, Direction direction)
        {
            rectangle.AddExit(x, y, direction, m_lookupGrid[x + direction.GetX(), y + direction.GetY()]);
        }

        /// <summary>
        /// Grows a rectangle from its lowest corner, trying one step along y (NE) and one along x
        /// (NW) each round, and drops a direction for good once it fails; a 3 by 2 open area
        /// starting at (0, 0) ends with top corner (2, 1).
        /// </summary>
        private GridRectangle GetNextRectangle(Vector2i bottom)
        {
            var lastCorner = bottom;
            var north = true;
            var west = true;
            while (north || west)
            {
                if (CanExpandNE(bottom, lastCorner)) lastCorner += Direction.NE.GetDirectionVector(); else north = false;
                if (CanExpandNW(bottom, lastCorner)) lastCorner += Direction.NW.GetDirectionVector(); else west = false;
            }

            var newRect = new GridRectangle(bottom, lastCorner, m_accessRights[bottom.m_x, bottom.m_y]);
            // Every covered tile is claimed in m_lookupGrid, and the rectangle takes the highest
            // access right among its tiles, starting from PEDESTRIAN.
            var accessRights = Solrelix.AccessRights.PEDESTRIAN;
            for (int x = bottom.m_x; x <= lastCorner.m_x; x++)
            {
                for (int y = bottom.m_y; y <= lastCorner.m_y; y++)
                {
                    if (m_accessRights[x, y] > accessRights)
                        accessRights = m_accessRights[x, y];
                    m_lookupGrid[x, y] = newRect;
                }
            }
            newRect.m_accessRights = accessRights;

            return newRect;
        }

        /// <summary>
        /// Checks whether the row beyond lastCorner's y can be added: each tile of the current top
        /// row must step NE into it, and adjacent tiles in the new row must be open to each other
        /// across the wall that the NW check reads. It refuses at the grid's last row.
        /// </summary>
        private bool CanExpandNE(Vector2i start, Vector2i lastCorner)
        {
            if (lastCorner.m_y > m_tileWalls.GetLength(1) - 2)
                return false;
            for (int x = start.m_x; x <= lastCorner.m_x; x++)
            {
                if (!IsTileAccessible(x, lastCorner.m_y, Direction.NE))
                    return false;
                if (x < lastCorner.m_x)
                {//NW walls
                    if (!IsTileAccessible(x, lastCorner.m_y + 1, Direction.NW))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Mirror of CanExpandNE for the column beyond lastCorner's x, checking NE openings inside
        /// the new column.
        /// </summary>
        private bool CanExpandNW(Vector2i start, Vector2i lastCorner)
        {
            if (lastCorner.m_x > m_tileWalls.GetLength(0) - 2)
                return false;
            for (int y = start.m_y; y <= lastCorner.m_y; y++)
            {
                if (!IsTileAccessible(lastCorner.m_x, y, Direction.NW))
                    return false;
                if (y < lastCorner.m_y)
                {
                    if (!IsTileAccessible(lastCorner.m_x + 1, y, Direction.NE))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A step is allowed only into a tile that no rectangle holds yet, that has floor, that
        /// lies on the same side of the granted access as the source tile, and that has no wall
        /// facing the source: its SW wall for NE steps and its SE wall for NW steps.
        /// </summary>
        private bool IsTileAccessible(int x, int y, Direction direction)
        {
            var x2 = x + direction.GetX();
            var y2 = y + direction.GetY();

            var tileWalls = m_tileWalls[x2, y2];
            if (m_lookupGrid[x2, y2] != null)
                return false;
            if(m_tiles[x2, y2].FloorType == sm_noFloor)
                return false;
            //Detect if there is a locked door in between
            if ((m_accessRights[x, y] > m_grantedAccess) != (m_accessRights[x2, y2] > m_grantedAccess))
                return false;
            if (direction == Direction.NE && tileWalls.m_wallSW != null)
                return false;
            if (direction == Direction.NW && tileWalls.m_wallSE != null)
                return false;

            return true;
        }

        /// <summary>
        /// Tells whether the tile belongs to any rectangle; the position must be inside the grid.
        /// </summary>
        public bool IsInGrid(Vector2i position)
        {
            return m_lookupGrid[position.m_x, position.m_y] != null;
        }
    }
}
