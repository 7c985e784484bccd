/*
 * Feeds LightMap2D results into a Unity texture without blocking the caller. UpdateLights runs
 * repeatedly on the main thread: when no job exists, it uploads the previous pass's colors and
 * starts a LightMap2DUpdateJob, whose worker recomputes the grid and converts it to colors. Once
 * the job stops running, the next call logs any stored exception and clears the job so that the
 * call after starts another pass. The texture therefore shows the grid one pass late.
 */
using System;
using GLib;
using UnityEngine;

public class LightMap2DUpdateJob : ThreadedJob
{
    public LightMap2DUnity m_lightMap2D;
    public Exception m_exception;

    public LightMap2DUpdateJob(LightMap2DUnity lightMap2D)
    {
        m_lightMap2D = lightMap2D;
    }

    protected override void ThreadFunction()
    {
        try
        {
            m_lightMap2D.UpdateLightsThread();
        }
        catch (Exception exp)
        {
            // Stored rather than thrown, so the main thread can report it.
            m_exception = exp;
        }
    }
}

public class LightMap2DUnity : LightMap2D
{
    private Color[] m_colors;
    public Texture2D m_texture;
    private LightMap2DUpdateJob m_job;

    public LightMap2DUnity(Vector2i size, GameObject debug, int maxObjectLightLevel) : base(size, maxObjectLightLevel)
    {
        m_colors = new Color[size.m_x * size.m_y];
        m_texture = new Texture2D(size.m_x, size.m_y, TextureFormat.RGB24, false);
        m_texture.wrapMode = TextureWrapMode.Clamp;

        if (debug != null)
        {
            debug.GetComponent<Renderer>().material.mainTexture = m_texture;
        }
    }

    public void Destroy()
    {
        UnityEngine.Object.DestroyImmediate(m_texture);
    }

    public void UpdateLights()
    {
        if (m_job == null)
        {
            // The worker writes m_colors only while a job exists, so it is read here only between
            // passes.
            m_texture.SetPixels(m_colors);
            m_texture.Apply();

            m_job = new LightMap2DUpdateJob(this);
            m_job.Start(1, true);
        }
        else if (!m_job.IsRunning)
        {
            if (m_job.m_exception != null)
            {
                Debug.LogError("LightMap2DUnity exception: " + m_job.m_exception.Message);
            }

            m_job = null;
        }
    }

    public void UpdateLightsThread()
    {
        UpdateLightsThreaded();

        for (int x = 0; x < m_size.m_x; x++)
        {
            for (int y = 0; y < m_size.m_y; y++)
            {
                // Row-major, with y as the row; each level is divided by 256, so 255 becomes about
                // 0.996 and 0 gives black.
                m_colors[x + y * m_size.m_x] = new Color(
                    m_lightLevels[x, y, 0] / 256f, m_lightLevels[x, y, 1] / 256f, m_lightLevels[x, y, 2] / 256f);
            }
        }
    }
}
