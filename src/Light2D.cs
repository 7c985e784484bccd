/*
 * Holds one point light: its cell position, facing, per-channel color, range and whether it lights
 * only one side. Clone builds a new Light2D from the same fields, so both share one color array.
 */
using System;
using GLib;

public class Light2D : ICloneable
{
    public Vector2i m_position;
    public Direction m_orientation;
    public int[] m_color;
    public int m_range;
    public bool m_directional;

    public Light2D(Vector2i postition, Direction orientation, int[] color, int range, bool directional)
    {
        m_position = postition;
        m_orientation = orientation;
        m_color = color;
        m_range = range;
        m_directional = directional;
    }

    public object Clone()
    {
        Light2D light = new Light2D(m_position, m_orientation, m_color, m_range, m_directional);
        return light;
    }
}
