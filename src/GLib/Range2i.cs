/*
 * Inclusive rectangle of grid cells between two corners, with helpers to grow it, find its middle
 * and count its cells.
 */
namespace GLib
{
    public class Range2i
    {
        public readonly Vector2i m_start;   // upper left corner of range
        public readonly Vector2i m_end;     // lower right corner of range

        public Range2i(Vector2i start, Vector2i end)
        {
            m_start = start;
            m_end = end;
        }

        public Range2i Expand(int value)
        {
            // Expand(1) moves each corner one cell outward and adds 2 to each side of GetSize; a
            // negative value shrinks the range.
            return new Range2i(
                new Vector2i(m_start.m_x - value, m_start.m_y - value),
                new Vector2i(m_end.m_x + value, m_end.m_y + value));
        }

        public Vector2f GetCenter()
        {
            return new Vector2f((m_end.m_x + m_start.m_x) / 2.0f, (m_end.m_y + m_start.m_y) / 2.0f);
        }

        public Vector2i GetSize()
        {
            // Both corners count: start (2, 3) to end (4, 3) gives size (3, 1), and GetCenter
            // gives (3, 3).
            return new Vector2i(m_end.m_x - m_start.m_x + 1, m_end.m_y - m_start.m_y + 1);
        }

        public override string ToString()
        {
            return string.Empty + m_start.m_x + ", " + m_start.m_y + " - " + m_end.m_x + ", " + m_end.m_y;
        }
    }
}
