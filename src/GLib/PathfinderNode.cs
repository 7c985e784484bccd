/*
 * Search node for grid path finding that holds a tile position, the step direction used to reach
 * it, the path cost so far and the previous node. It derives from FastPriorityQueueNode so it can
 * sit in that queue, and following Parent links back to a null parent recovers the path.
 */
namespace GLib {
    public class PathfinderNode : FastPriorityQueueNode
    {
        Vector2i m_position;
        PathfinderNode m_parent;
        float m_currentPathCost;
        Direction m_direction;

        public PathfinderNode(Vector2i position, PathfinderNode parent, Direction direction)
        {
            m_position = position;
            m_parent = parent;
            m_direction = direction;
        }

        public Vector2i Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public float PathCost
        {
            get { return m_currentPathCost; }
            set { m_currentPathCost = value; }
        }

        public Direction Direction
        {
            get { return m_direction; }
        }

        public PathfinderNode Parent
        {
            get { return m_parent; }
        }
    }
}
