/*
 * Keeps per-floor room graphs for two access levels and answers distance and route queries that
 * may span floors. Recalculate must run for a floor before any query touches it. It creates or
 * reuses that floor's PATIENT and STAFF_ONLY graphs, merges tile and room access into one grid,
 * and passes both graphs the elevator seed list. GetDistance and GetWaypoints pick a graph by
 * access level and first try a same-floor distance. Next they pair elevator rectangles that share
 * a bottom corner on both floors, and as a last resort they route through the ground floor. One
 * shared instance holds all of this state.
 */
using System;
using System.Collections.Generic;
using Solrelix;
using UnityEngine;
using System.Linq;

namespace GLib
{
    public class GridMap
    {
        /// <summary>
        /// Created during type initialization, so the database must already answer the max-floors
        /// tweakable the first time GridMap is touched.
        /// </summary>
        private static GridMap sm_instance = new GridMap();
        /// <summary>
        /// The previous elevator list that ElevatorTilesChanged compares the incoming list against.
        /// </summary>
        private List<TileObject> m_elevators;
        /// <summary>
        /// Seed tiles with a facing, derived from adjacent elevator pairs and handed to every graph
        /// recalculation. It starts empty, so floors recalculated before any elevator exists get no
        /// seeds.
        /// </summary>
        private List<KeyValuePair<Vector2i, Direction>> m_elevatorSeeds;

        private GridMap ()
        {
            // One slot per floor from 0 up to the maximum, hence the +1: a tweakable of 3 gives
            // slots 0 to 3. Recalculate grows the array when a higher floor appears.
            m_floorGraphs = new Dictionary<AccessRights, RoomGraph>[Database.Instance.GetEntry<GameDBTweakableInt> ("TWEAKABLE_MAX_FLOORS").Value + 1];
            m_elevatorSeeds = new List<KeyValuePair<Vector2i, Direction>> ();
        }

        public static GridMap GetInstance()
        {
            return sm_instance;
        }

        /// <summary>
        /// Indexed by floor. A slot stays null until Recalculate runs for that floor, and the graph
        /// lookup below dereferences it without a check.
        /// </summary>
        public Dictionary<AccessRights, RoomGraph>[] m_floorGraphs;
        public void Recalculate(int floor, TileWalls[,] tileWalls, Tile[,] tiles, AccessRights[,] accessRights , AccessRights[,] roomAccessRights, List<TileObject> elevators)
        {
            // Array.Resize keeps the existing graphs in the longer array. Floor 7 on an array of
            // length 4 gives length 8, with slots 4 to 7 null.
            if (floor >= m_floorGraphs.Length) Array.Resize (ref m_floorGraphs, floor + 1);
            // The first visit to a floor creates empty graphs for both levels. Later calls reuse
            // them, so each RoomGraph object lives across recalculations.
            if (m_floorGraphs [floor] == null)
            {
                m_floorGraphs [floor] = new Dictionary<AccessRights, RoomGraph> ();
                m_floorGraphs [floor] [AccessRights.PATIENT] = new RoomGraph (floor);
                m_floorGraphs [floor] [AccessRights.STAFF_ONLY] = new RoomGraph (floor);
            }

            // Seeds are rebuilt only when the elevator set differs by count or position; otherwise
            // the previous seeds are reused for this floor too.
            if (ElevatorTilesChanged (m_elevators, elevators)) {
                m_elevatorSeeds = CalculateElevatorSeeds (elevators);
            }

            // Built once before both graph updates, so the two levels see the same merged access
            // grid and differ only in the level argument.
            AccessRights[,] combinedAccessRights = CombineAccessRights (accessRights, roomAccessRights);
            // floor > 0 is false only for the ground floor.
            m_floorGraphs[floor][AccessRights.PATIENT].Recalculate(tileWalls, tiles, combinedAccessRights, AccessRights.PATIENT, floor > 0, m_elevatorSeeds);
            m_floorGraphs[floor][AccessRights.STAFF_ONLY].Recalculate(tileWalls, tiles, combinedAccessRights, AccessRights.STAFF_ONLY, floor > 0, m_elevatorSeeds);
        }

        /// <summary>
        /// Merges per-tile and per-room access cell by cell, keeping the higher enum value. The
        /// result is sized from accessRights, so roomAccessRights must be at least as large or
        /// indexing throws.
        /// </summary>
        private AccessRights[,] CombineAccessRights (AccessRights[,] accessRights, AccessRights[,] roomAccessRights)
        {
            int xLength = accessRights.GetLength (0);
            int yLength = accessRights.GetLength (1);

            AccessRights[,] combinedAccessRights = new AccessRights[xLength, yLength];
            for (int x = 0; x < xLength; x++)
            {
                for (int y = 0; y < yLength; y++)
                {
                    // HACK - prevents biohazard rooms from becoming accessible since biohazard suit cannot go outside
                    if (accessRights[x, y] == AccessRights.BIOHAZARD)
                    {
                        // The tile's BIOHAZARD value is dropped here, and the cell takes the
                        // room's value, raised to at least enum value 2.
                        combinedAccessRights[x, y] = (AccessRights)Math.Max(2, (int)roomAccessRights[x, y]);
                    }
                    else
                    {
                        // Higher value wins: tile value 1 with room value 3 gives 3.
                        combinedAccessRights[x,y] = (AccessRights)Math.Max((int)accessRights[x, y], (int)roomAccessRights[x, y]);
                    }
                }
            }
            return combinedAccessRights;
        }

        /// <summary>
        /// Produces a seed for each elevator whose NE neighbour, or failing that its NW neighbour,
        /// is also an elevator. The seed's offset and facing depend on the elevator's orientation.
        /// A null list yields no seeds.
        /// </summary>
        private List<KeyValuePair<Vector2i, Direction>> CalculateElevatorSeeds(List<TileObject> elevators)
        {
            if(elevators == null)
            {
                return new List<KeyValuePair<Vector2i, Direction>> ();
            }
            List<KeyValuePair<Vector2i , Direction>> elevatorSeeds = new List<KeyValuePair<Vector2i, Direction>> ();
            // Only the keys of this dictionary are read below. Two elevators on the same position
            // make ToDictionary throw ArgumentException.
            Dictionary<Vector2i, Direction> elevatorPositionsAndOrientations = elevators.ToDictionary (e => e.m_state.m_position, e => e.Orientation);
            foreach (TileObject elevator in elevators)
            {
                // NE pairing takes precedence: when both the NE and NW neighbours are elevators,
                // only this branch runs.
                if (elevatorPositionsAndOrientations.ContainsKey (elevator.m_state.m_position + Direction.NE.GetDirectionVector ())) {
                    if (elevator.m_state.m_orientation == Direction.NE) {
                        elevatorSeeds.Add (new KeyValuePair<Vector2i, Direction> (elevator.m_state.m_position + Direction.SW.GetDirectionVector (), Direction.NW));
                    }
                    if (elevator.m_state.m_orientation == Direction.SW) {
                        // An elevator at (10,4) facing SW seeds the tile (8,3), facing SE.
                        elevatorSeeds.Add (new KeyValuePair<Vector2i, Direction> (elevator.m_state.m_position + new Vector2i (-2, -1), Direction.SE));
                    }
                }
                else if (elevatorPositionsAndOrientations.ContainsKey (elevator.m_state.m_position + Direction.NW.GetDirectionVector ())) {
                    if (elevator.m_state.m_orientation == Direction.SE) {
                        elevatorSeeds.Add (new KeyValuePair<Vector2i, Direction> (elevator.m_state.m_position + Direction.SE.GetDirectionVector (), Direction.NE));
                    }
                    if (elevator.m_state.m_orientation == Direction.NW) {
                        // An elevator at (10,4) facing NW seeds the tile (9,2), facing SW.
                        elevatorSeeds.Add (new KeyValuePair<Vector2i, Direction> (elevator.m_state.m_position + new Vector2i (-1, -2), Direction.SW));
                    }
                }
            }
            return elevatorSeeds;
        }

        /// <summary>
        /// Reports a change when either list is null, when the counts differ, or when some new
        /// position is missing from the old ones. Only positions are compared, so an elevator
        /// rotated in place reads as unchanged.
        /// </summary>
        private bool ElevatorTilesChanged (List<TileObject> originalTiles, List<TileObject> newTiles)
        {
            if (originalTiles == null || newTiles == null || originalTiles.Count != newTiles.Count) {
                return true;
            }
            SaneSet<Vector2i> originalPositions = new SaneSet<Vector2i>(originalTiles.Select(t => t.m_state.m_position));
            foreach (TileObject newTile in newTiles) {
                if (!originalPositions.Contains (newTile.m_state.m_position)) {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Returns a walking distance, or -1 when there is no route. A same-floor query tries the
        /// direct graph first; -1 there falls through to GetWaypoints, whose float.MaxValue or
        /// negative result is also mapped to -1.
        /// </summary>
        public float GetDistance(int floorFrom, Vector2i from, int floorTo, Vector2i to, AccessRights accessRights)
        {
            if (floorFrom == floorTo)
            {
                float distance = GetGraphForFloorAndAccessRights(floorFrom, accessRights).GetDistance(from, to);
                if (distance > -1) return distance;
            }

            KeyValuePair<List<WalkMidpoint>, float> waypoints = GetWaypoints(floorFrom, from, floorTo, to, accessRights);
            if (waypoints.Value >= float.MaxValue || waypoints.Value <= -1) return -1;
            return waypoints.Value;
        }

        /// <summary>
        /// Returns the waypoints an agent must reach (elevator exits tagged with the floor to ride
        /// to) together with the total distance. An empty list with a non-negative distance means
        /// walk directly.
        /// </summary>
        public KeyValuePair<List<WalkMidpoint>, float> GetWaypoints(int floorFrom, Vector2i from, int floorTo, Vector2i to, AccessRights accessRights)
        {
            List<WalkMidpoint> returnPath = new List<WalkMidpoint>();
            float distance = float.MaxValue;

            // handles entering restricted areas on first floor
            if (floorFrom == 0 && floorTo == 0)
            {
                // With both ends on the ground floor, the graph distance is returned as is,
                // including -1, and elevators are never tried.
                return new KeyValuePair<List<WalkMidpoint>, float> (returnPath, GetGraphForFloorAndAccessRights(floorFrom, accessRights).GetDistance(from, to));
            }

            if (floorFrom == floorTo)
            {
                float sameFloordistance = GetGraphForFloorAndAccessRights(floorFrom, accessRights).GetDistance(from, to);
                // -1 means the target is not reachable on this floor, so elevator routes are tried
                // next.
                if (sameFloordistance != -1)
                {
                    return new KeyValuePair<List<WalkMidpoint>, float>(returnPath, sameFloordistance);
                }
            }

            // Distance to each elevator rectangle from the start on the origin floor, and from the
            // target on the destination floor.
            Dictionary<GridRectangle, float> distancesFromStart = GetGraphForFloorAndAccessRights (floorFrom, accessRights).GetAllElevatorDistances (from);
            Dictionary<GridRectangle, float> distancesFromEnd = GetGraphForFloorAndAccessRights(floorTo, accessRights).GetAllElevatorDistances(to);
            GridRectangle bestElevatorRectangle = null;

            foreach(KeyValuePair<GridRectangle, float> startEntry in distancesFromStart)
            {
                foreach(KeyValuePair<GridRectangle, float> endEntry in distancesFromEnd)
                {
                    // Rectangles on two floors count as the same shaft when their bottom corners
                    // coincide. For example, 4 to reach it from the start plus 6 from the target
                    // gives 10, which is kept if below the best so far; strict < keeps the first
                    // of equal totals.
                    if (startEntry.Key.m_bottom == endEntry.Key.m_bottom && startEntry.Value + endEntry.Value < distance)
                    {
                        distance = startEntry.Value + endEntry.Value;
                        bestElevatorRectangle = startEntry.Key;
                    }
                }
            }

            if (bestElevatorRectangle != null)
            {
                // A single waypoint: the elevator exit in the start-floor rectangle nearest to
                // from, tagged with the destination floor.
                returnPath.Add(new WalkMidpoint { m_destination = new Vector2f(bestElevatorRectangle.SelectCloserElevatorExit(from)), m_destinationFloor = floorTo});
                return new KeyValuePair<List<WalkMidpoint>, float>(returnPath, distance);
            }

            // No direct elevator pair was found, and with either end on the ground floor there is
            // no ground-floor detour to try.
            if (floorFrom == 0 || floorTo == 0)
            {
                Debug.LogError ("No path found between " + floorFrom + ":" + from + " -> " + floorTo + ":" + to + " Blocked elevator on ground floor?");
                return new KeyValuePair<List<WalkMidpoint>, float> (returnPath, -1);
            }

            // Fallback route: ride from the closest elevator down to floor 0, walk there to the
            // elevator closest to the target, then ride up to floorTo.
            Vector2i startElevator = GetGraphForFloorAndAccessRights(floorFrom, accessRights).GetClosestElevator(from);
            Vector2i endElevator = GetGraphForFloorAndAccessRights(floorTo, accessRights).GetClosestElevator(to);
            if(startElevator == Vector2i.INVALID_VECTOR || endElevator == Vector2i.INVALID_VECTOR)
            {
                return new KeyValuePair<List<WalkMidpoint>, float>(returnPath, -1);
            }

            // The first waypoint rides to floor 0; the second rides from the ground floor to
            // floorTo.
            returnPath.Add(new WalkMidpoint { m_destination = new Vector2f(startElevator), m_destinationFloor = 0 });
            returnPath.Add(new WalkMidpoint { m_destination = new Vector2f(endElevator), m_destinationFloor = floorTo });
            // Any leg here may be -1, which makes the whole route unreachable.
            float legFrom = GetGraphForFloorAndAccessRights(floorFrom, accessRights).GetDistance(from, startElevator);
            float legGround = GetGraphForFloorAndAccessRights(0, accessRights).GetDistance(startElevator, endElevator);
            float legTo = GetGraphForFloorAndAccessRights(floorTo, accessRights).GetDistance(endElevator, to);
            if (legFrom == -1 || legGround == -1 || legTo == -1) return new KeyValuePair<List<WalkMidpoint>, float>(returnPath, -1);
            // The total is the sum of the three legs, for example 5 + 20 + 3 = 28.
            distance = legFrom + legGround + legTo;
            return new KeyValuePair<List<WalkMidpoint>, float>(returnPath, distance);
        }

        /// <summary>
        /// The staff's levels (STAFF, STAFF_ONLY) use the staff graph; the patients' levels below
        /// them use the patient graph.
        /// </summary>
        private RoomGraph GetGraphForFloorAndAccessRights(int floorIndex, AccessRights accessRights)
        {
            // Throws NullReferenceException if Recalculate never ran for floorIndex, and
            // IndexOutOfRangeException if floorIndex is past the array.
            if (accessRights >= AccessRights.STAFF) return m_floorGraphs[floorIndex][AccessRights.STAFF_ONLY];
            return m_floorGraphs[floorIndex][AccessRights.PATIENT];
        }

        public bool IsInGrid(Vector2i position, int floorIndex)
        {
            // Answered by the staff graph, so the patient graph's coverage plays no part.
            return GetGraphForFloorAndAccessRights(floorIndex, AccessRights.STAFF).IsInGrid(position);
        }
    }
}
