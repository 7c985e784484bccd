/*
 * Holds an inclusive rectangle of cells with one per-channel color; LightMap2D builds one for each
 * room cell.
 */
using GLib;
public class LightArea
{
    public Vector2i m_positionStart;
    public Vector2i m_positionEnd;
    public int[] m_color;

    public LightArea(Vector2i positionStart, Vector2i positionEnd, int[] color)
    {
        m_positionStart = positionStart;
        m_positionEnd = positionEnd;
        m_color = color;
    }
}
