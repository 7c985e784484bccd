/*
 * Precomputes distances from each elevator's exits to the exits of every rectangle reachable from
 * that elevator, as the work of a ThreadedJob. ThreadFunction calls PrecalculateElevatorPaths,
 * which walks breadth-first outward from each elevator over the rectangles linked through m_exits.
 * At each rectangle it asks a cloned pathfinder for every entrance-to-exit distance and discards
 * the returned value. GetResult hands out that clone's m_distances table, so callers read whatever
 * GetDistance stored there. Stop sets a flag that the innermost loop polls, which ends the walk
 * early and leaves a partial table.
 */
using System.Collections.Generic;

namespace GLib
{
    /// <summary>
    /// Job that precalculates the maximum distance between two exits connected by an elevator.
    /// </summary>
    public class ElevatorPathFindingJob : ThreadedJob
    {
        private GridPathFinder m_asyncPathfinder;
        private SaneSet<GridRectangle> m_elevators;
        private bool m_stopping;

        public ElevatorPathFindingJob(GridPathFinder pathFinder, System.Collections.Generic.IEnumerable<GridRectangle> elevators)
        {
            // The queries run against this clone, and GetResult returns the clone's table, not the
            // table of the pathfinder passed in.
            m_asyncPathfinder = pathFinder.Clone();
            m_elevators = new SaneSet<GridRectangle>(elevators);
        }

        public System.Collections.Generic.Dictionary<Exit, System.Collections.Generic.Dictionary<Exit, float>> GetResult()
        {
            return m_asyncPathfinder.m_distances;
        }

        private void PrecalculateElevatorPaths()
        {
            int count = 0;
            foreach (GridRectangle elevator in m_elevators)
            {
                // Try to find a path to each resulting exit from a specific entrance.
                var visited = new SaneSet<GridRectangle>();
                var pendingRectangles = new Queue<GridRectangle>();
                pendingRectangles.Enqueue(elevator);

                while (pendingRectangles.Count > 0)
                {
                    var rectangle = pendingRectangles.Dequeue();
                    // Neighbours are enqueued without checking visited, so a rectangle can be
                    // queued many times; this skip processes each one once per elevator and keeps
                    // cycles from looping forever.
                    if (visited.Contains(rectangle))
                    {
                        continue;
                    }

                    // Pairs every exit of the starting elevator with every exit of the current
                    // rectangle, including the elevator's own exits on the first pass.
                    foreach (Exit entrance in elevator.m_exits.Values)
                    {
                        foreach (Exit exit in rectangle.m_exits.Values)
                        {
                            if (m_stopping)
                            {
                                return;
                            }

                            m_asyncPathfinder.GetDistance(entrance, exit);
                        }
                    }

                    // Enqueue all connected rectangles.
                    foreach (GridRectangle neighbor in rectangle.m_exits.Keys)
                    {
                        pendingRectangles.Enqueue(neighbor);
                    }

                    // Mark this rectangle as processed.
                    visited.Add(rectangle);
                    // visited is reset for each elevator, so a rectangle reached from two
                    // elevators adds two to count.
                    count++;
                }
            }

            if (DebugControllerEngine.DEVELOPER_BUILD)
            {
                UnityEngine.Debug.Log("Precalculated " + count + " elevator connections on floor " + m_asyncPathfinder.m_floorIndex);
            }
        }

        public void Stop()
        {
            m_stopping = true;
        }

        protected override void ThreadFunction()
        {
            try
            {
                if (DebugControllerEngine.DEVELOPER_BUILD)
                {
                    UnityEngine.Debug.Log("elevator precalculation started");
                }

                PrecalculateElevatorPaths();

                if (DebugControllerEngine.DEVELOPER_BUILD)
                {
                    UnityEngine.Debug.Log("elevator precalculation finished");
                }
            }
            catch (System.Exception exception)
            {
                // The exception is logged as a warning and swallowed, and the distances stored so
                // far stay in place for GetResult.
                UnityEngine.Debug.LogWarning(exception);

                if (DebugControllerEngine.DEVELOPER_BUILD)
                {
                    UnityEngine.Debug.Log("elevator precalculation aborted");
                }
            }
        }
    }
}
