/*
 * Holds one pathfinding request and runs Pathfinder.FindRoute for it in ThreadFunction, leaving
 * the outcome in m_result for the caller to read once the job is done.
 */
using System;
using UnityEngine;

namespace GLib
{
    /// <summary>
    /// Executes pathfinding algorithm for agent in time interval provided by the scheduler
    /// </summary>
    public class PathfinderJob : ThreadedJob
    {
        public Vector2i m_start;
        public Vector2i m_end;
        public NavigationInfoProvider m_navigationInfoProvider;
        public int m_stepLimit;
        public PathfinderFlags m_flags;
        public int m_accessRightsLevel;
        public int m_preferredAccessRightsLevel;
        public int m_lookAheadDistance;

        /// <summary>
        /// Null until ThreadFunction has finished.
        /// </summary>
        public PathfinderResult m_result;

        public PathfinderJob(Vector2i start, Vector2i end, NavigationInfoProvider navigationInfoProvider, int stepLimit, PathfinderFlags flags,
            int accessRightsLevel, int preferredAccessRightsLevel, int lookAheadDistance)
        {
            this.m_start = start;
            this.m_end = end;
            this.m_navigationInfoProvider = navigationInfoProvider;
            this.m_stepLimit = stepLimit;
            this.m_flags = flags;
            this.m_accessRightsLevel = accessRightsLevel;
            this.m_preferredAccessRightsLevel = preferredAccessRightsLevel;
            this.m_lookAheadDistance = lookAheadDistance;
        }

        protected override void ThreadFunction()
        {
            try
            {
                // m_end is passed as the search start and m_start as the target, so the search
                // runs from m_end toward m_start.
                this.m_result = Pathfinder.FindRoute(this.m_end, this.m_start, this.m_navigationInfoProvider, this.m_stepLimit,
                    this.m_accessRightsLevel, this.m_preferredAccessRightsLevel, this.m_lookAheadDistance, this.m_flags);
            }
            catch (Exception e)
            {
                // Any exception becomes a NO_ROUTE result, with the exception kept in m_exception.
                this.m_result = new PathfinderResult { m_state = PathfinderResult.PathfinderState.NO_ROUTE, m_exception = e };
            }
        }
    }
}
