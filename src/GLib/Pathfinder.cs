/*
 * Runs one grid A* search between two cells using four-way moves, with passability and costs
 * supplied by a NavigationInfoProvider. FindRoute sets up the queue and a per-cell cost grid. It
 * then dequeues the lowest-priority node and passes it to Expand until the goal is dequeued, the
 * queue empties or the step budget runs out. Expand queues each accessible neighbour the first
 * time it is reached, charging the provider's movement cost plus a small penalty when the heading
 * changes. The direction helpers convert between the standing and lying forms of the four
 * headings.
 */
using System;
using UnityEngine;
using Solrelix;

namespace GLib
{
    public class Pathfinder
    {
        private const float DIAGONAL_COST = 2f;

        /// <summary>
        /// Added to a step whose heading differs from the previous node's heading. The first step
        /// from the root (heading None) always pays it.
        /// </summary>
        private const float turningCostPenalty = 0.1f;

        public Pathfinder()
        {
        }

        public static bool IsDiagonal(Direction direction)
        {
            return true;
        }

        public static PathfinderResult FindRoute(Vector2i start, Vector2i end, NavigationInfoProvider navigationInfoProvider, int stepLimit, int accessRightsLevel,
            int preferredAccessRightsLevel, int lookAheadDistance, PathfinderFlags flags)
        {
            Vector2i size = navigationInfoProvider.GetSize();
            // Queue capacity covers every grid cell plus the root, since each cell is queued at most once.
            FastPriorityQueue<PathfinderNode> queueNodes = new FastPriorityQueue<PathfinderNode>(size.m_x * size.m_y + 1);
            // MaxValue marks a cell that has not been reached; Expand tests against it before
            // queueing.
            float[,] minCosts = new float[size.m_x, size.m_y];
            for (int i = 0; i < minCosts.GetLength(0); i++)
            {
                for (int j = 0; j < minCosts.GetLength(1); j++)
                {
                    minCosts[i, j] = float.MaxValue;
                }
            }
            PathfinderNode root = new PathfinderNode(start, null, Direction.None);
            PathfinderResult returnResult = new PathfinderResult();

            // With the same start and end, the route is the root alone and no search runs.
            if (start == end)
            {
                returnResult.m_route = new PathfinderRoute(root);
                returnResult.m_state = PathfinderResult.PathfinderState.FOUND_ROUTE;
                return returnResult;
            }

            // The root's priority uses straight-line distance, while its children use taxi
            // distance. For (0,0) to (3,4), the root gets 5 and neighbour (1,0) gets its path cost
            // plus 6.
            queueNodes.Enqueue(root, getEuclideanDistanceCost(start, end));

            int steps = 0;
            // True only when neither endpoint is outdoors.
            bool preferIndoors = !navigationInfoProvider.IsOutdoors(start) && !navigationInfoProvider.IsOutdoors(end);
            // Each dequeue counts as one step.
            while (queueNodes.Count > 0 && steps < stepLimit)
            {
                PathfinderNode currentNode = queueNodes.Dequeue();
                if (currentNode.Position == end)
                {
                    returnResult.m_route = new PathfinderRoute(currentNode);
                    // Attached for debugging: cells that were never queued still hold MaxValue,
                    // and the others hold their first-found path cost.
                    returnResult.m_route.DebugProcessedNodes = minCosts;
                    returnResult.m_state = PathfinderResult.PathfinderState.FOUND_ROUTE;
                    return returnResult;
                }
                try
                {
                    Expand(currentNode, queueNodes, navigationInfoProvider, start, end, minCosts, lookAheadDistance, flags,
                        accessRightsLevel, preferredAccessRightsLevel, preferIndoors);
                }
                catch
                {
                    // The error is logged, and the search goes on with the next queued node.
                    Debug.LogError("Pathfinder main A* loop error!");
                    returnResult.m_state = PathfinderResult.PathfinderState.ERROR;
                }
                steps++;
            }
            // An empty queue within budget gives NO_ROUTE. Otherwise the budget was used up, for
            // example 100 dequeues with stepLimit 100, which gives OUT_OF_BUDGET.
            if (steps < stepLimit)
            {
                returnResult.m_state = PathfinderResult.PathfinderState.NO_ROUTE;
            }
            else
            {
                returnResult.m_state = PathfinderResult.PathfinderState.OUT_OF_BUDGET;
            }

            return returnResult;
        }

        /// <summary>
        /// The four blocks differ only in offset and heading: west (-1,0) is SE, east (1,0) is NW,
        /// north (0,1) is NE and south (0,-1) is SW.
        /// </summary>
        private static void Expand(PathfinderNode node, FastPriorityQueue<PathfinderNode> queueNodes, NavigationInfoProvider navigationInfoProvider,
            Vector2i start, Vector2i end, float[,] minCosts, int lookAheadDistance, PathfinderFlags flags, int accessRightsLevel, int preferredAccessRightsLevel, bool preferIndoors)
        {
            if (minCosts == null)
            {
                Debug.LogError("Pathfinder error - no min costs!");
                Exception exc = new Exception("Pathfinder error - no min costs!");
                throw exc;
            }
            Vector2i westPosition = node.Position + new Vector2i(-1, 0);
            Vector2i eastPosition = node.Position + new Vector2i(1, 0);
            Vector2i northPosition = node.Position + new Vector2i(0, 1);
            Vector2i southPosition = node.Position + new Vector2i(0, -1);

            // True when the PREFER_LYING_POSITION bit is set in flags.
            bool lyingPreference = (flags & PathfinderFlags.PREFER_LYING_POSITION) > 0;

            // minCosts is indexed right after this check, so IsAccessible must reject positions
            // outside the grid.
            if (navigationInfoProvider.IsAccessible(node.Position, westPosition, start, end, accessRightsLevel, lyingPreference, false))
            {
                float turningCost = node.Direction == Direction.SE ? 0 : turningCostPenalty;
                
                // With lookAheadDistance above 1, the cost is asked by heading; otherwise it is
                // asked by preferred access level.
                float movementCost = lookAheadDistance > 1 ? navigationInfoProvider.GetMovementCost(westPosition, Direction.SE, preferIndoors) + turningCost 
                                                           : navigationInfoProvider.GetMovementCost(westPosition, preferredAccessRightsLevel, preferIndoors) + turningCost;

                // The first arrival wins: a cell is queued once, and later cheaper paths to it are
                // dropped. This keeps the queue within its capacity of one entry per cell plus the
                // root.
                if (minCosts[westPosition.m_x, westPosition.m_y] >= float.MaxValue)
                {
                    PathfinderNode newNode = new PathfinderNode(westPosition, node, Direction.SE);
                    newNode.PathCost = node.PathCost + movementCost;
                    // Priority is path cost plus taxi distance to the end.
                    float cost = newNode.PathCost + getTaxiDistanceCost(westPosition, end);
                    queueNodes.Enqueue(newNode, cost);
                    // Stores the path cost, not the priority.
                    minCosts[westPosition.m_x, westPosition.m_y] = newNode.PathCost;
                }
            }

            if (navigationInfoProvider.IsAccessible(node.Position, eastPosition, start, end, accessRightsLevel, lyingPreference, false))
            {
                float turningCost = node.Direction == Direction.NW ? 0 : turningCostPenalty;
                float movementCost = lookAheadDistance > 1 ? navigationInfoProvider.GetMovementCost(eastPosition, Direction.NW, preferIndoors) + turningCost 
                                                           : navigationInfoProvider.GetMovementCost(eastPosition, preferredAccessRightsLevel, preferIndoors) + turningCost;

                if (minCosts[eastPosition.m_x, eastPosition.m_y] >= float.MaxValue)
                {
                    PathfinderNode newNode = new PathfinderNode(eastPosition, node, Direction.NW);
                    newNode.PathCost = node.PathCost + movementCost;
                    float cost = newNode.PathCost + getTaxiDistanceCost(eastPosition, end);
                    queueNodes.Enqueue(newNode, cost);
                    minCosts[eastPosition.m_x, eastPosition.m_y] = newNode.PathCost;
                }
            }

            if (navigationInfoProvider.IsAccessible(node.Position, northPosition, start, end, accessRightsLevel, lyingPreference, false))
            {
                float turningCost = node.Direction == Direction.NE ? 0 : turningCostPenalty;
                
                float movementCost = lookAheadDistance > 1 ? navigationInfoProvider.GetMovementCost(northPosition, Direction.NE, preferIndoors) + turningCost 
                                                           : navigationInfoProvider.GetMovementCost(northPosition, preferredAccessRightsLevel, preferIndoors) + turningCost;

                if (minCosts[northPosition.m_x, northPosition.m_y] >= float.MaxValue)
                {
                    PathfinderNode newNode = new PathfinderNode(northPosition, node, Direction.NE);
                    newNode.PathCost = node.PathCost + movementCost;
                    float cost = newNode.PathCost + getTaxiDistanceCost(northPosition, end);
                    queueNodes.Enqueue(newNode, cost);
                    minCosts[northPosition.m_x, northPosition.m_y] = newNode.PathCost;
                }
            }

            if (navigationInfoProvider.IsAccessible(node.Position, southPosition, start, end, accessRightsLevel, lyingPreference, false))
            {
                // No penalty when the previous step also headed SW.
                float turningCost = node.Direction == Direction.SW ? 0 : turningCostPenalty;

                float movementCost = lookAheadDistance > 1 ? navigationInfoProvider.GetMovementCost(southPosition, Direction.SW, preferIndoors) + turningCost 
                                                           : navigationInfoProvider.GetMovementCost(southPosition, preferredAccessRightsLevel, preferIndoors) + turningCost;

                if (minCosts[southPosition.m_x, southPosition.m_y] >= float.MaxValue)
                {
                    PathfinderNode newNode = new PathfinderNode(southPosition, node, Direction.SW);
                    newNode.PathCost = node.PathCost + movementCost;
                    float cost = newNode.PathCost + getTaxiDistanceCost(southPosition, end);
                    queueNodes.Enqueue(newNode, cost);
                    minCosts[southPosition.m_x, southPosition.m_y] = newNode.PathCost;
                }
            }
        }

        private static float getEuclideanDistanceCost(Vector2i start, Vector2i end)
        {
            // Used only for the root's priority.
            return Mathf.Sqrt((start.m_x - end.m_x) * (start.m_x - end.m_x) + (start.m_y - end.m_y) * (start.m_y - end.m_y));
        }

        public static float getTaxiDistanceCost(Vector2i start, Vector2i end)
        {
            // For (0,0) to (3,4), this gives 3 + 4 = 7.
            return Mathf.Abs(start.m_x - end.m_x) + Mathf.Abs(start.m_y - end.m_y);
        }

        /// <summary>
        /// Maps a standing or lying heading to its lying form; any other value gives None.
        /// </summary>
        public static Direction GetLyingDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.LyingSW;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.LyingNW;
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.LyingNE;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.LyingSE;
                default:
                    return Direction.None;
            }
        }

        /// <summary>
        /// Maps a standing or lying heading to its standing form; any other value gives None.
        /// </summary>
        public static Direction GetStandingDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.SW;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.NW;
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.NE;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.SE;
                default:
                    return Direction.None;
            }
        }
    }
}
