/*
 * Answers shortest walking distances between rectangles on one floor by searching over the exits
 * that join them. Construction groups the rectangles into connected clusters, so a query across
 * clusters returns -1 without any search. Exit-to-exit distances come from an A* search over each
 * exit's neighbour distances. Every result, including -1, is cached in both directions in
 * m_distances, and later searches also use that cache as shortcuts. Clone keeps the cluster map
 * but starts with an empty cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GLib
{
    public class GridPathFinder
    {
        /// <summary>
        /// Cache of from-exit to to-exit distances, where -1 records an unreachable pair.
        /// </summary>
        public Dictionary<Exit, Dictionary<Exit, float>> m_distances;
        /// <summary>
        /// Every rectangle in one cluster maps to the same set instance, so membership checks need
        /// one lookup.
        /// </summary>
        private Dictionary<GridRectangle, SaneSet<GridRectangle>> m_clusters;
        /// <summary>
        /// Number of rectangles in the biggest cluster; it sizes the A* queue in CalculateDistance.
        /// </summary>
        private int m_largestClusterSize;
        public int m_floorIndex;

        public GridPathFinder(List<GridRectangle> allRectangles, int floorIndex)
        {
            m_floorIndex = floorIndex;
            m_distances = new Dictionary<Exit, Dictionary<Exit, float>>();
            m_clusters = new Dictionary<GridRectangle, SaneSet<GridRectangle>>();
            SaneSet<GridRectangle> remainingRectangles = new SaneSet<GridRectangle>(allRectangles);

            m_largestClusterSize = 0;
            while (remainingRectangles.Count > 0)
            {
                // Each pass seeds a flood fill from an arbitrary rectangle that is not yet
                // clustered.
                HashSet<GridRectangle>.Enumerator enumerator = remainingRectangles.GetEnumerator();
                enumerator.MoveNext();

                SaneSet<GridRectangle> connectedRectagles = GetAllConnectedGrids(enumerator.Current, new SaneSet<GridRectangle>());
                remainingRectangles.RemoveAll(connectedRectagles);
                if (connectedRectagles.Count > m_largestClusterSize)
                {
                    m_largestClusterSize = connectedRectagles.Count;
                }
                foreach (GridRectangle rectangle in connectedRectagles)
                {
                    m_clusters[rectangle] = connectedRectagles;
                }
            }
        }

        /// <summary>
        /// Used only by Clone. The cluster dictionary is assigned by reference, so clones share it,
        /// while the distance cache starts empty.
        /// </summary>
        GridPathFinder(Dictionary<GridRectangle, SaneSet<GridRectangle>> clusters, int largestClusterSize, int floorIndex)
        {
            m_distances = new Dictionary<Exit, Dictionary<Exit, float>>();
            m_clusters = clusters;
            m_largestClusterSize = largestClusterSize;
            m_floorIndex = floorIndex;
        }

        public GridPathFinder Clone ()
        {
            return new GridPathFinder (m_clusters, m_largestClusterSize, m_floorIndex);
        }

        /// <summary>
        /// Depth-first flood fill through exits that adds everything into the one set passed in, so
        /// AddAll merges that set into itself. Recursion depth grows with the length of a chain of
        /// connected rectangles.
        /// </summary>
        private SaneSet<GridRectangle> GetAllConnectedGrids(GridRectangle start, SaneSet<GridRectangle> connectedGrids)
        {
            connectedGrids.Add(start);
            foreach (Exit exit in start.m_exits.Values)
            {
                // An exit stores both rectangles, so the neighbour is whichever side is not start.
                GridRectangle neighbor = exit.m_gridRectangle1 == start ? exit.m_gridRectangle2 : exit.m_gridRectangle1;
                if(!connectedGrids.Contains(neighbor))
                    connectedGrids.AddAll(GetAllConnectedGrids(neighbor, connectedGrids));
            }
            return connectedGrids;
        }

        /// <summary>
        /// Merges an external table into the cache, overwriting matching pairs. Unlike GetDistance,
        /// it does not add the reverse entries.
        /// </summary>
        public void AddDistances(Dictionary<Exit, Dictionary<Exit, float>> distances)
        {
            foreach (KeyValuePair<Exit, Dictionary<Exit, float>> entry in distances)
            {
                if (!m_distances.ContainsKey(entry.Key))
                {
                    m_distances[entry.Key] = new Dictionary<Exit, float>();
                }
                foreach (KeyValuePair<Exit, float> entryEntry in entry.Value)
                {
                    m_distances[entry.Key][entryEntry.Key] = entryEntry.Value;
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when from was not in the constructor's list. Otherwise it
        /// tries every exit pair and sums exact point to p1, exit to exit, and p2 to exact point,
        /// for example 2 + 10 + 3 = 15.
        /// </summary>
        public float GetDistance(GridRectangle from, GridRectangle to, Vector2f fromExact, Vector2f toExact)
        {
            if (!m_clusters[from].Contains(to)) return -1;
            if (from == to) return Vector2f.distance(fromExact, toExact);
            float bestDistance = float.MaxValue;
            foreach (Exit p1 in from.m_exits.Values)
            {
                foreach (Exit p2 in to.m_exits.Values)
                {
                    float distanceToP1 = Vector2f.distance(fromExact, p1.m_transitionPosition);
                    float distanceToP2 = Vector2f.distance(toExact, p2.m_transitionPosition);
                    float distanceMiddle = GetDistance(p1, p2);
                    float distanceTotal = distanceToP1 + distanceToP2 + distanceMiddle;
                    // A pair whose middle leg is -1 is skipped even though its sum was computed.
                    // If every pair is skipped, bestDistance stays at MaxValue and -1 is returned.
                    if (distanceMiddle != -1 && distanceTotal < bestDistance)
                        bestDistance = distanceTotal;
                }
            }
            
            if (bestDistance == float.MaxValue) return -1;
            return bestDistance;
        }

        /// <summary>
        /// Cache lookup. On a miss it runs the search once and stores the same value for to→from,
        /// so the reverse query hits the cache. A cached -1 is returned as is, so a failed search
        /// is not repeated.
        /// </summary>
        public float GetDistance(Exit from, Exit to)
        {
            if (from == to) {
                return 0f;
            }
            // preload distances
            if(!m_distances.ContainsKey(from))
            {
                m_distances[from] = new Dictionary<Exit, float>();
            }
            
            // check cached distance
            if(!m_distances[from].ContainsKey(to))
            {
                m_distances[from][to] = CalculateDistance(from, to);
                if (!m_distances.ContainsKey (to)) {
                    m_distances [to] = new Dictionary<Exit, float> ();
                }
                m_distances [to] [from] = m_distances [from] [to];
            }
            return m_distances[from][to];
        }

        /// <summary>
        /// Queue entry whose m_value is the path length walked so far; its priority is passed to
        /// Enqueue separately.
        /// </summary>
        private class Node : FastPriorityQueueNode
        {
            public Exit m_exit;
            public float m_value;
            public Node(Exit exit, float value)
            {
                m_exit = exit;
                m_value = value;
            }

            public override string ToString()
            {
                return String.Format("Exit: {0}, Value: {1}", m_exit, m_value);
            }
        }

        /// <summary>
        /// A* over m_otherExitDistances with a straight-line heuristic. It stops when the target is
        /// dequeued, or when a dequeued exit already has a cached non-negative distance to the
        /// target.
        /// </summary>
        private float CalculateDistance(Exit from, Exit to)
        {
            // A largest cluster of 12 gives a capacity of 120, which grows to 600 the first time
            // it fills.
            int queueSize = m_largestClusterSize * 10; 
            FastPriorityQueue<Node> queue = new FastPriorityQueue<Node>(queueSize);
            SaneSet<Exit> explored = new SaneSet<Exit>();
            Dictionary<Exit, float> bestValues = new Dictionary<Exit, float>();

            queue.Enqueue(new Node(from, 0), Heuristic(from, to));

            while (queue.Count > 0)
            {
                Node next = queue.Dequeue();
                if (next.m_exit == to)
                {
                    return next.m_value;
                }

                // Cached -1 entries are ignored here so they cannot end the search early.
                if (m_distances.ContainsKey(next.m_exit) && m_distances[next.m_exit].ContainsKey(to) && m_distances[next.m_exit][to] != -1)
                {
                    return next.m_value + m_distances[next.m_exit][to];
                }

                foreach (KeyValuePair<Exit, float> entry in next.m_exit.m_otherExitDistances)
                {
                    if (explored.Contains(entry.Key))
                    {
                        continue;
                    }
                    // Checked before each enqueue. It grows the capacity fivefold and moves the
                    // queued nodes into the new queue.
                    if(queue.Count >= queueSize)
                    {
                        Debug.LogError("Approaching queue limit " + queue.Count + " Increasing size ");
                        FastPriorityQueue<Node> newQueue = new FastPriorityQueue<Node>(queueSize*=5);
                        Node old;
                        while((old = queue.Dequeue()) != null)
                        {
                            newQueue.Enqueue(old);
                        }
                        queue = newQueue;
                    }
                    float heuristic = next.m_value + entry.Value + Heuristic(entry.Key, to);
                    // bestValues holds priorities (g plus heuristic), not path lengths. A
                    // neighbour is queued again only for a strictly lower priority.
                    if (!bestValues.ContainsKey(entry.Key) || bestValues[entry.Key] > heuristic)
                    {
                        queue.Enqueue(new Node(entry.Key, next.m_value + entry.Value), heuristic);
                        bestValues[entry.Key] = heuristic;
                    }
                }
                // An exit is marked explored only after it is expanded, so a duplicate queue entry
                // for it can still be dequeued.
                explored.Add(next.m_exit);
            }
            // The -1 returned here is cached by GetDistance for both directions.
            Debug.LogError("Path not found from " + from + " to " + to);
            return -1;
        }

        private float Heuristic(Exit from, Exit to)
        {
            return Vector2f.distance(from.m_transitionPosition, to.m_transitionPosition);
        }
    }
}
