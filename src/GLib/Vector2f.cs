/*
 * Value type for 2D float vectors whose arithmetic returns new vectors rather than changing this
 * one. Vector2i converts in implicitly, and ToVector2i converts back by rounding or truncation.
 */
using System;

namespace GLib
{
    /* A 2D floating vector.
     * Immutable by use; the fields are writable so that saves (XmlSerializer) keep them. */
    public struct Vector2f
    {
        /// <summary>
        /// static readonly on a struct hands callers copies, so these constants cannot be changed
        /// through their users.
        /// </summary>
        public static readonly Vector2f ZERO_VECTOR = new Vector2f(0.0f, 0.0f);
        public static readonly Vector2f UNIT_VECTOR = new Vector2f(1.0f, 1.0f);

        public float m_x;         // x value of vector
        public float m_y;         // y value of vector

        public static readonly float EPSILON = 0.00001f;

        public Vector2f(float x, float y)
        {
            m_x = x;
            m_y = y;
        }

        public Vector2f(Vector2i vector2i)
        {
            m_x = vector2i.m_x;
            m_y = vector2i.m_y;
        }

        public static implicit operator Vector2f(Vector2i vector2i)
        {
            return new Vector2f(vector2i);
        }

        public Vector2f normalize()
        {
            float length = (float)Math.Sqrt(m_x * m_x + m_y * m_y);
            // Lengths below EPSILON give the zero vector instead of dividing by a near-zero
            // length.
            if (length < EPSILON)
            {
                return new Vector2f(0.0f, 0.0f);
            }
            return new Vector2f(m_x / length, m_y / length);
        }

        public Vector2f add(Vector2f vector)
        {
            return new Vector2f(m_x + vector.m_x, m_y + vector.m_y);
        }

        /// <summary>
        /// Component-wise, not a dot product; multiplyBy(Vector2f) gives the same result.
        /// </summary>
        public Vector2f multiply(Vector2f vector)
        {
            return new Vector2f(m_x * vector.m_x, m_y * vector.m_y);
        }

        public Vector2f subtract(Vector2f vector)
        {
            return new Vector2f(m_x - vector.m_x, m_y - vector.m_y);
        }

        public static float dot(Vector2f v1, Vector2f v2)
        {
            return v1.m_x * v2.m_x + v1.m_y * v2.m_y;
        }

        /// <summary>
        /// Squared distance, cheaper than distance for comparisons: (0, 0) and (3, 4) give 25.
        /// </summary>
        public static float distance2(Vector2f v1, Vector2f v2)
        {
            return (v1.m_x - v2.m_x) * (v1.m_x - v2.m_x) + (v1.m_y - v2.m_y) * (v1.m_y - v2.m_y);
        }

        public static float distance(Vector2f v1, Vector2f v2)
        {
            return (float) Math.Sqrt(distance2(v1, v2));
        }

        public Vector2f multiplyBy(float constant)
        {
            return new Vector2f(this.m_x * constant, this.m_y * constant);
        }

        public Vector2f multiplyBy(Vector2f vector)
        {
            return new Vector2f(this.m_x * vector.m_x, this.m_y * vector.m_y);
        }

        public Vector2f divideBy(float constant)
        {
            return new Vector2f(this.m_x / constant, this.m_y / constant);
        }

        public Vector2f rotate(float angle)
        {
            // Counterclockwise by angle radians in standard axes: (1, 0) rotated by π/2 gives
            // about (0, 1).
            return new Vector2f(
                (float) (m_x * Math.Cos(angle) - m_y * Math.Sin(angle)),
                (float) (m_x * Math.Sin(angle) + m_y * Math.Cos(angle)));
        }

        public float length()
        {
            return (float) Math.Sqrt(m_x * m_x + m_y * m_y);
        }

        public float lengthSquared()
        {
            return m_x * m_x + m_y * m_y;
        }

        public bool isValid()
        {
            // Only NaN fails; infinite components still count as valid.
            return !float.IsNaN(m_x) && !float.IsNaN(m_y);
        }

        public Vector2i ToVector2i(bool floor = false)
        {
            if (floor)
            {
                // Casting truncates toward zero, so floor on (-0.5, 1.7) gives (0, 1), not (-1,
                // 1).
                return new Vector2i((int) m_x, (int) m_y);
            }

            // Adds 0.5 and then truncates toward zero: 2.5 gives 3 and 1.4 gives 1, but -2.6 gives
            // -2.
            return new Vector2i((int) (m_x + 0.5f), (int)(m_y + 0.5f));
        }

        public override string ToString()
        {
            return "[" + m_x + ", " + m_y + "]";
        }
    }
}
