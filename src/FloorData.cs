/*
 * Pairs a Floor with a MapRenderer that is built for it and initialized at once in the
 * constructor.
 */
using Solrelix;
using UnityEngine;

public class FloorData
{
    public MapRenderer m_mapRenderer = null;

    public Floor m_floor = null;

    public FloorData(Floor floor)
    {
        m_floor = floor;

        m_mapRenderer = new MapRenderer(floor, null);
        m_mapRenderer.Init();
    }
}
