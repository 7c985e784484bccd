/*
 * Reference-type 2D float vector whose operations change this instance in place; dot, distance2,
 * length and ToString only read.
 */
using System;

namespace GLib
{
    /* A Mutable 2D floating vector. */
    public class Vector2fMutable
    {
        /// <summary>
        /// readonly fixes only the reference; these shared instances are mutable, so calling add or
        /// setTo on them changes the value every user sees.
        /// </summary>
        public static readonly Vector2fMutable ZERO_VECTOR = new Vector2fMutable(0.0f, 0.0f);
        public static readonly Vector2fMutable UNIT_VECTOR = new Vector2fMutable(1.0f, 1.0f);

        public float m_x;         // x value of vector
        public float m_y;         // y value of vector

        public static readonly float EPSILON = 0.00001f;

        public Vector2fMutable(float x, float y)
        {
            m_x = x;
            m_y = y;
        }

        public void setTo(float x, float y)
        {
            m_x = x;
            m_y = y;
        }

        public void normalize()
        {
            float length = (float) Math.Sqrt(m_x * m_x + m_y * m_y);
            // Below EPSILON the vector becomes zero instead of being divided by a near-zero
            // length.
            if (length < EPSILON)
            {
                m_x = 0;
                m_y = 0;
                return;
            }
            m_x = m_x / length;
            m_y = m_y / length;
        }

        public void add(Vector2fMutable vector)
        {
            m_x = m_x + vector.m_x;
            m_y = m_y + vector.m_y;
        }

        /// <summary>
        /// Component-wise product: (2, 3) times (4, 5) becomes (8, 15).
        /// </summary>
        public void multiply(Vector2fMutable vector)
        {
            m_x = m_x * vector.m_x;
            m_y = m_y * vector.m_y;
        }

        public void subtract(Vector2fMutable vector)
        {
            m_x = m_x - vector.m_x;
            m_y = m_y - vector.m_y;
        }

        public static float dot(Vector2fMutable v1, Vector2fMutable v2)
        {
            return v1.m_x*v2.m_x + v1.m_y * v2.m_y;
        }

        /// <summary>
        /// Squared distance, with no square root taken.
        /// </summary>
        public static float distance2(Vector2fMutable v1, Vector2fMutable v2)
        {
            return (v1.m_x - v2.m_x) * (v1.m_x - v2.m_x) + (v1.m_y - v2.m_y) * (v1.m_y - v2.m_y);
        }

        public void multiplyBy(float constant)
        {
            m_x = this.m_x * constant;
            m_y = this.m_y * constant;
        }

        /// <summary>
        /// Dividing by 0 leaves infinite or NaN components, following float rules.
        /// </summary>
        public void divideBy(float constant)
        {
            m_x = this.m_x / constant;
            m_y = this.m_y / constant;
        }

        public void rotate(float angle)
        {
            // Both results are computed before either field changes, because y needs the old m_x;
            // the turn matches Vector2f.rotate.
            float x = (float) (m_x * Math.Cos(angle) - m_y * Math.Sin(angle));
            float y = (float) (m_x * Math.Sin(angle) + m_y * Math.Cos(angle));
            m_x = x;
            m_y = y;
        }

        public float length()
        {
            return (float) Math.Sqrt(m_x * m_x + m_y * m_y);
        }

        public override string ToString()
        {
            return "[" + m_x + ", " + m_y + "]";
        }
    }
}
