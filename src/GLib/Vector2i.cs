/*
 * Integer 2D vector struct with value equality, arithmetic operators and named unit steps; the
 * compass names NW, NE, SW and SE map onto RIGHT, UP, DOWN and LEFT.
 */
namespace GLib
{
    public struct Vector2i
    {
        /// <summary>
        /// These statics are not readonly, so any code can reassign them for every user.
        /// </summary>
        public static Vector2i ZERO_VECTOR = new Vector2i(0,0);
        public static Vector2i INVALID_VECTOR = new Vector2i(-1,-1);

        public static Vector2i LEFT = new Vector2i(-1, 0);
        public static Vector2i RIGHT = new Vector2i(1, 0);
        public static Vector2i UP = new Vector2i(0, 1);
        public static Vector2i DOWN = new Vector2i(0, -1);
        /// <summary>
        /// These take copies of the struct values when the type is set up, so reassigning RIGHT
        /// later does not change NW.
        /// </summary>
        public static Vector2i NW = RIGHT;
        public static Vector2i NE = UP;
        public static Vector2i SW = DOWN;
        public static Vector2i SE = LEFT;

        /// <summary>
        /// The order is LEFT, DOWN, RIGHT, UP; the array holds copies, so changing its elements
        /// does not change the named fields.
        /// </summary>
        public static Vector2i[] ALL_DIRECTIONS = {LEFT, DOWN, RIGHT, UP};

        public int m_x;
        public int m_y;

        public Vector2i(int x, int y)
        {
            m_x = x;
            m_y = y;
        }

        public static Vector2i operator +(Vector2i v1, Vector2i v2)
        {
            return new Vector2i(v1.m_x + v2.m_x, v1.m_y + v2.m_y);
        }

        public static Vector2i operator -(Vector2i v1, Vector2i v2)
        {
            return new Vector2i(v1.m_x - v2.m_x, v1.m_y - v2.m_y);
        }

        public static Vector2i operator *(Vector2i v1, int value)
        {
            return new Vector2i(v1.m_x * value, v1.m_y * value);
        }

        public static Vector2i operator /(Vector2i v1, int value)
        {
            // Integer division truncates toward zero: (-3, 5) / 2 gives (-1, 2).
            return new Vector2i(v1.m_x / value, v1.m_y / value);
        }

        public int distance2(Vector2i v2)
        {
            // Squared distance as an int: (0, 0) to (3, 4) gives 25.
            return
                (m_x - v2.m_x) * (m_x - v2.m_x) +
                (m_y - v2.m_y) * (m_y - v2.m_y);
        }

        public static bool operator ==(Vector2i v1, Vector2i v2)
        {
            if (ReferenceEquals(v1, null))
            {
                return ReferenceEquals(v2, null);
            }
            return v1.m_x == v2.m_x && v1.m_y == v2.m_y;
        }

        public static bool operator !=(Vector2i v1, Vector2i v2)
        {
            return !(v1 == v2);
        }

        public override string ToString()
        {
            return "[" + m_x + ", " + m_y + "]";
        }

        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o is Vector2i)
            {
                return ((Vector2i)o) == this;
            }
            return false;
        }

        public int LengthSquared()
        {
            return m_x * m_x + m_y * m_y;
        }

        public override int GetHashCode()
        {
            // Folds both components in with 269 and 47: (1, 2) hashes to (269*47 + 1)*47 + 2 =
            // 594270.
            int hash = 269;
            hash = hash * 47 + m_x;
            hash = hash * 47 + m_y;

            return hash;
        }
    }
}
