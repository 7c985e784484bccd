/*
 * Integer 3D vector struct with component-wise addition and subtraction, value equality, and a
 * hash built the same way as Vector2i's.
 */
namespace GLib
{
    public struct Vector3i
    {
        /// <summary>
        /// Not readonly, so any code can reassign this shared zero value.
        /// </summary>
        public static Vector3i ZERO_VECTOR = new Vector3i(0, 0, 0);

        public int m_x;
        public int m_y;
        public int m_z;

        public Vector3i(int x, int y, int z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        public static Vector3i operator +(Vector3i v1, Vector3i v2)
        {
            return new Vector3i(v1.m_x + v2.m_x, v1.m_y + v2.m_y, v1.m_z + v2.m_z);
        }

        public static Vector3i operator -(Vector3i v1, Vector3i v2)
        {
            return new Vector3i(v1.m_x - v2.m_x, v1.m_y - v2.m_y, v1.m_z - v2.m_z);
        }

        public static bool operator ==(Vector3i v1, Vector3i v2)
        {
            return v1.m_x == v2.m_x && v1.m_y == v2.m_y && v1.m_z == v2.m_z;
        }

        public static bool operator !=(Vector3i v1, Vector3i v2)
        {
            return !(v1 == v2);
        }

        public override string ToString()
        {
            return "[" + m_x + ", " + m_y + ", " + m_z + "]";
        }

        /// <summary>
        /// Only a boxed Vector3i can be equal; a Vector2i with matching x and y returns false.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o is Vector3i)
            {
                return ((Vector3i)o) == this;
            }
            return false;
        }

        public int LengthSquared()
        {
            // Squared length with no square root: (1, 2, 2) gives 9.
            return m_x * m_x + m_y * m_y + m_z * m_z;
        }

        public override int GetHashCode()
        {
            // Same folding as Vector2i with z added: (1, 2, 3) hashes to 594270*47 + 3 = 27930693.
            int hash = 269;
            hash = hash * 47 + m_x;
            hash = hash * 47 + m_y;
            hash = hash * 47 + m_z;

            return hash;
        }
    }
}
