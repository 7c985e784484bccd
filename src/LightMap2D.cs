/*
 * Builds a per-cell RGB light grid for a floor from registered point lights and rooms. AddLight,
 * AddRoom and ClearGameData change the source lists under one lock, so they may be called while an
 * update runs on another thread. UpdateLightsThreaded takes a snapshot under that lock and
 * computes into a separate work buffer without holding it. It then copies the result into
 * m_lightLevels under the lock again. Each channel of a cell keeps the brightest value from any
 * room or light, so overlapping sources never add up.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;

public class LightMap2D
{
    protected Vector2i m_size;
    /// <summary>
    /// Published result indexed [x, y, channel], with channels 0..2; it is written by the final
    /// copy in UpdateLightsThreaded.
    /// </summary>
    protected int[,,] m_lightLevels;
    /// <summary>
    /// Work buffer filled outside the lock, so only one update may run at a time.
    /// </summary>
    protected int[,,] m_lightLevelsThreaded;

    private List<Light2D> m_lights;
    private List<Room> m_rooms;
    /// <summary>
    /// Snapshot taken under the lock, so a pass works on a fixed set of lights even if AddLight
    /// runs meanwhile. The Light2D objects in it are the same instances.
    /// </summary>
    private List<Light2D> m_lightsThreadProcess;
    private List<LightArea> m_lightAreasThreadProcess;
    private readonly object m_lock = new object();

    /// <summary>
    /// Per-channel upper bound on room light; point lights are not capped by it.
    /// </summary>
    private int m_maxObjectRoomLightLevel;

    public LightMap2D(Vector2i size, int maxObjectRoomLightLevel)
    {
        m_size = size;
        m_maxObjectRoomLightLevel = maxObjectRoomLightLevel;
        m_lightLevels = new int[m_size.m_x, m_size.m_y, 3];
        m_lightLevelsThreaded = new int[m_size.m_x, m_size.m_y, 3];
        m_lights = new List<Light2D>();
        m_lightsThreadProcess = new List<Light2D>();
        m_rooms = new List<Room>();
        m_lightAreasThreadProcess = new List<LightArea>();
    }

    /// <summary>
    /// Drops all lights and rooms. The published grid keeps its last values until the next update.
    /// </summary>
    public void ClearGameData()
    {
        lock (m_lock)
        {
            m_lights.Clear();
            m_rooms.Clear();
        }
    }

    public void AddLight(Light2D light)
    {
        lock (m_lock)
        {
            m_lights.Add(light);
        }
    }

    public void AddRoom(Room room)
    {
        lock (m_lock)
        {
            m_rooms.Add(room);
        }
    }

    /// <summary>
    /// Must not run twice at once, because the work buffers are used outside the lock.
    /// </summary>
    public virtual void UpdateLightsThreaded()
    {
        lock (m_lock)
        {
            m_lightsThreadProcess.Clear();
            m_lightsThreadProcess.AddRange(m_lights);
            m_lightAreasThreadProcess.Clear();
            // Turns each room into one 1x1 LightArea per cell that IsPositionInRoom accepts within
            // the room's bottom-to-top box (both ends inclusive). Each area gets its own copy of
            // the room's light level.
            foreach (Room room in m_rooms)
            {
                for (int sx = room.m_roomPersistentData.m_positionBottom.m_x;
                    sx <= room.m_roomPersistentData.m_positionTop.m_x;
                    sx++)
                {
                    for (int sy = room.m_roomPersistentData.m_positionBottom.m_y;
                        sy <= room.m_roomPersistentData.m_positionTop.m_y;
                        sy++)
                    {
                        if (room.IsPositionInRoom(new Vector2i(sx, sy)))
                        {
                            m_lightAreasThreadProcess.Add(new LightArea(new Vector2i(sx, sy),
                                new Vector2i(sx, sy),
                                new[]
                                {
                                    room.m_roomPersistentData.m_lightLevel[0], room.m_roomPersistentData.m_lightLevel[1],
                                    room.m_roomPersistentData.m_lightLevel[2]
                                }));
                        }
                    }
                }
            }
        }

        // Cleared on every pass, so removed lights and rooms leave no trace.
        for (int sx = 0; sx < m_size.m_x; sx++)
        {
            for (int sy = 0; sy < m_size.m_y; sy++)
            {
                m_lightLevelsThreaded[sx, sy, 0] = 0;
                m_lightLevelsThreaded[sx, sy, 1] = 0;
                m_lightLevelsThreaded[sx, sy, 2] = 0;
            }
        }

        foreach (LightArea lightArea in m_lightAreasThreadProcess)
        {
            int startPositionX = lightArea.m_positionStart.m_x;
            int startPositionY = lightArea.m_positionStart.m_y;
            int endPositionX = lightArea.m_positionEnd.m_x;
            int endPositionY = lightArea.m_positionEnd.m_y;
            for (int x = startPositionX; x <= endPositionX; x++)
            {
                for (int y = startPositionY; y <= endPositionY; y++)
                {
                    for (int colorCount = 0; colorCount < 3; colorCount++)
                    {
                        // Takes the max, not the sum: a cell in two rooms gets the brighter
                        // channel. The room value is capped first, so a cap of 150 and a room
                        // level of 200 give 150.
                        m_lightLevelsThreaded[x, y, colorCount] = Math.Max(
                            m_lightLevelsThreaded[x, y, colorCount],
                            Math.Min(m_maxObjectRoomLightLevel, lightArea.m_color[colorCount]));

                        if (m_lightLevelsThreaded[x, y, 0] > 255)
                        {
                            m_lightLevelsThreaded[x, y, 0] = 0;
                        }
                    }
                }
            }
        }

        foreach (Light2D light in m_lightsThreadProcess)
        {
            // Box of range cells each way, clamped to 0..size. The loops below stop before the
            // end, so a clamped end equal to the size still stops at the last cell.
            int startPositionX = light.m_position.m_x - light.m_range;
            int startPositionY = light.m_position.m_y - light.m_range;
            int endPositionX = light.m_position.m_x + light.m_range;
            int endPositionY = light.m_position.m_y + light.m_range;

            startPositionX = Clamp(startPositionX, 0, m_size.m_x);
            startPositionY = Clamp(startPositionY, 0, m_size.m_y);
            endPositionX = Clamp(endPositionX, 0, m_size.m_x);
            endPositionY = Clamp(endPositionY, 0, m_size.m_y);
            // A directional light keeps only one half of its box, including its own row or column:
            // NW keeps x up to its own, SE keeps x from its own, NE keeps y up to its own and SW
            // keeps y from its own. Other orientations light the full box.
            if (light.m_directional)
            {
                switch (light.m_orientation)
                {
                    case Direction.NW:
                        endPositionX = light.m_position.m_x + 1;
                        break;
                    case Direction.SE:
                        startPositionX = light.m_position.m_x;
                        break;
                    case Direction.NE:
                        endPositionY = light.m_position.m_y + 1;
                        break;
                    case Direction.SW:
                        startPositionY = light.m_position.m_y;
                        break;
                }
            }

            for (int x = startPositionX; x < endPositionX; x++)
            {
                for (int y = startPositionY; y < endPositionY; y++)
                {
                    // Euclidean cell distance. Only cells strictly closer than range are lit, so
                    // range 3 lights a disc of radius under 3 and range 0 lights nothing.
                    float distance = (float)Math.Sqrt(
                        (light.m_position.m_x - x) * (light.m_position.m_x - x) +
                        (light.m_position.m_y - y) * (light.m_position.m_y - y));
                    for (int colorCount = 0; colorCount < 3; colorCount++)
                    {
                        if (distance < light.m_range)
                        {
                            // Linear falloff, truncated to int: color 200, range 4 and distance 2
                            // give 200*(4-2)/4 = 100. Again the brighter of the old and new values
                            // wins.
                            m_lightLevelsThreaded[x, y, colorCount] = Math.Max(
                                m_lightLevelsThreaded[x, y, colorCount],
                                (int)(light.m_color[colorCount] *
                                      (light.m_range - distance) / light.m_range));

                            if (m_lightLevelsThreaded[x, y, 0] > 255)
                            {
                                m_lightLevelsThreaded[x, y, 0] = 0;
                            }
                        }
                    }
                }
            }
        }

        // Copied while holding the same lock the list methods use.
        lock (m_lock)
        {
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    m_lightLevels[x, y, 0] = m_lightLevelsThreaded[x, y, 0];
                    m_lightLevels[x, y, 1] = m_lightLevelsThreaded[x, y, 1];
                    m_lightLevels[x, y, 2] = m_lightLevelsThreaded[x, y, 2];
                }
            }
        }
    }
    
    /// <summary>
    /// Limits value to [min, max]: Clamp(-2, 0, 10) is 0 and Clamp(12, 0, 10) is 10.
    /// </summary>
    private static int Clamp(int value, int min, int max)
    {
        return Math.Min(max, Math.Max(value, min));
    }
}
