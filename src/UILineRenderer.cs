using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A polyline graph for the UI graphs. Points are in 0..1 of the graphic's rect (x along, y up);
/// callers size the buffers with SetCapacity, fill Points, set color and call SetAllDirty.
/// m_negativeValue marks the points whose value was below zero, so the profit graph can show
/// losses apart.
/// </summary>
public class UILineRenderer : MaskableGraphic
{
    private Vector2[] m_points = new Vector2[0];
    public bool[] m_negativeValue = new bool[0];

    public Vector2[] Points
    {
        get { return m_points; }
        set { m_points = value; }
    }

    /// <summary>
    /// Makes room for count points. The buffers are replaced only when the count changes, so a
    /// graph refilled every frame keeps its arrays.
    /// </summary>
    public void SetCapacity(int count)
    {
        if (m_points == null || m_points.Length != count)
        {
            m_points = new Vector2[count];
        }
        if (m_negativeValue == null || m_negativeValue.Length != count)
        {
            m_negativeValue = new bool[count];
        }
    }
}
