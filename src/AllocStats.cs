using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Debug counter of allocations per type (the GLib matrix constructors report theirs). Scenes clear
/// it at the start of a frame and print it at the end, so a print covers one frame. Counting is off
/// until m_enabled is set, so the per-frame calls cost nothing in normal play.
/// </summary>
public class AllocStats
{
    private static AllocStats sm_instance;

    public bool m_enabled = false;

    private readonly Dictionary<Type, int> m_allocations = new Dictionary<Type, int>();

    public static AllocStats GetInstance()
    {
        if (sm_instance == null)
        {
            sm_instance = new AllocStats();
        }
        return sm_instance;
    }

    public void TrackAlloc(Type type)
    {
        if (!m_enabled)
        {
            return;
        }

        int count;
        m_allocations.TryGetValue(type, out count);
        m_allocations[type] = count + 1;
    }

    public void Clear()
    {
        m_allocations.Clear();
    }

    public void Print()
    {
        if (!m_enabled)
        {
            return;
        }

        StringBuilder text = new StringBuilder("AllocStats:");
        foreach (KeyValuePair<Type, int> allocation in m_allocations)
        {
            text.Append(" " + allocation.Key.Name + "=" + allocation.Value);
        }
        Debug.Log(text.ToString());
    }
}
