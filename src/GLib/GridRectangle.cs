/*
 * Models a floor as axis-aligned rectangles joined by Exit objects. Each pair of adjacent
 * rectangles shares one Exit, placed at the crossing point that gives the shortest walk between
 * their centers. Each Exit then records straight-line distances to every other exit of both its
 * rectangles, and GridPathFinder searches those as edges. Rectangles also keep a list of elevator
 * exit tiles.
 */
using System;
using System.Collections.Generic;
using Solrelix;
using UnityEngine;

namespace GLib
{
    public class Exit
    {
        public GridRectangle m_gridRectangle1;
        public GridRectangle m_gridRectangle2;
        private Vector2i m_position;
        public Vector2f m_transitionPosition;
        public float m_distanceBetweenCenters;
        /// <summary>
        /// Edge list for the exit search, filled by RecalculateExitDistances.
        /// </summary>
        public Dictionary<Exit, float> m_otherExitDistances;
        private bool m_distancesCalculated;

        public Exit(GridRectangle gridRectangle1, GridRectangle gridRectangle2)
        {
            m_gridRectangle1 = gridRectangle1;
            m_gridRectangle2 = gridRectangle2;
            m_otherExitDistances = new Dictionary<Exit, float>();
            // Starts at MaxValue so the first AddExit candidate always wins.
            m_distanceBetweenCenters = float.MaxValue;
        }

        /// <summary>
        /// Fills the edges only once per Exit object, so exits added to either rectangle afterwards
        /// are not included. It should run after all AddExit calls.
        /// </summary>
        public void RecalculateExitDistances()
        {
            if (m_distancesCalculated)
            {
                return;
            }
            
            foreach(Exit exit in m_gridRectangle1.m_exits.Values)
            {
                if(exit != this)
                {
                    m_otherExitDistances[exit] = Vector2f.distance(m_transitionPosition, exit.m_transitionPosition);
                }
            }
            foreach(Exit exit in m_gridRectangle2.m_exits.Values)
            {
                if(exit != this)
                {
                     m_otherExitDistances[exit] = Vector2f.distance(m_transitionPosition, exit.m_transitionPosition);
                }
            }
            m_distancesCalculated = true;
        }

        public override string ToString()
        {
            return String.Format("Position: {0}", m_transitionPosition);
        }
    }

    public class GridRectangle
    {
        public Vector2i m_bottom;
        public Vector2i m_top;
        public Vector2f m_center;
        public AccessRights m_accessRights;
        public Dictionary<GridRectangle, Exit> m_exits;
        public List<Vector2i> m_elevatorExits;
        
        public GridRectangle(Vector2i bottom, Vector2i top, AccessRights accessRights)
        {
            m_bottom = bottom;
            m_top = top;
            m_accessRights = accessRights;
            m_exits = new Dictionary<GridRectangle, Exit>();
            // Midpoint of the two corners: bottom (2,4) and top (6,5) give (4, 4.5).
            m_center = new Vector2f(bottom.m_x + (top.m_x - bottom.m_x) / 2f, bottom.m_y + (top.m_y - bottom.m_y) / 2f);
        }

        public void AddElevatorExit(Vector2i elevatorExit)
        {
            if(m_elevatorExits == null)
            {
                m_elevatorExits = new List<Vector2i>();
            }
            m_elevatorExits.Add(elevatorExit);
        }

        /// <summary>
        /// Picks the exit with the smallest distance2 to reference, and ties keep the earlier exit.
        /// Throws if AddElevatorExit was never called, since the list is still null.
        /// </summary>
        public Vector2i SelectCloserElevatorExit(Vector2i reference)
        {
            int distance = int.MaxValue;
            Vector2i bestElevatorExit = Vector2i.INVALID_VECTOR;
            int newDistance;
            foreach (Vector2i elevatorExit in m_elevatorExits)
            {
                if ((newDistance = reference.distance2(elevatorExit)) < distance)
                {
                    distance = newDistance;
                    bestElevatorExit = elevatorExit;
                }
            }
            return bestElevatorExit;
        }

        /// <summary>
        /// Offers one candidate crossing tile. The exit point is the tile moved half a step along
        /// the direction: tile (3,3) with offsets (1,0) gives (3.5,3). Its cost is center to point
        /// plus point to the neighbour's center, and only a lower cost moves the exit. A null
        /// neighbour is ignored.
        /// </summary>
        public void AddExit(int x, int y, Direction direction, GridRectangle neighbor)
        {
            if (neighbor == null) {
                return;
            }
            Vector2f exitPosition = new Vector2f(x, y).add(new Vector2f(direction.GetX(), direction.GetY()).divideBy(2));
            float distance = Vector2f.distance(m_center, exitPosition) + Vector2f.distance(exitPosition, neighbor.m_center);
            if(!m_exits.ContainsKey(neighbor))
            {
                m_exits.Add(neighbor, new Exit(this, neighbor));
            }
            Exit exit = m_exits[neighbor];
            if (distance < exit.m_distanceBetweenCenters)
            {
                exit.m_distanceBetweenCenters = distance;
                exit.m_transitionPosition = exitPosition;
                // Registers the same Exit object under this rectangle in the neighbour so both
                // sides share it, whichever side created it.
                neighbor.m_exits[this] = exit;
            }
        }

        /// <summary>
        /// Fans out to each exit, which skips itself if it was already computed.
        /// </summary>
        public void RecalculateExitDistances()
        {
            foreach (Exit exit in m_exits.Values)
            {
                exit.RecalculateExitDistances();
            }
        }

        public override string ToString()
        {
            return String.Format("BottomLeft: {0}, TopRight: {1}, AccessRights: {2}", m_bottom, m_top, m_accessRights);
        }
    }
}
