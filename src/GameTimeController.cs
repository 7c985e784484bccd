/*
 * Holds game speed as an integer multiplier where 0 means paused, and remembers the last nonzero
 * speed so resuming returns to it. The speed buttons set 1, 4 or 10, resume sound and raise a time
 * event. The space toggle pauses or resumes both speed and sound. LOCKED mode shows an overlay and
 * makes TimeMultiplier report 25 whatever speed is stored.
 */
using Solrelix;
using UnityEngine;

public class GameTimeController : MonoBehaviour
{
    public enum TimeMode
    {
        NORMAL,
        LOCKED
    }

    public static GameTimeController Instance { get; private set; }

    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // Destroys only the older component, not its GameObject, so the newest instance
            // becomes Instance.
            Destroy(Instance);
            Instance = this;
        }
    }

    public GameObject m_overlay;

    public void OnSpacePressed()
    {
        // toggle time off
        if (m_timeMultiplier > 0)
        {
            // Writes the field directly and bypasses the setter, so m_lastTimeMultiplier keeps the
            // speed to restore. For example, at speed 4 one press stores 0 and the next press
            // restores 4.
            m_timeMultiplier = 0;
            GLib.SoundEngine.Instance.SetPaused(true);
        }
        // toggle time back on to last multiplier
        else
        {
            m_timeMultiplier = m_lastTimeMultiplier;
            GLib.SoundEngine.Instance.SetPaused(false);
        }
    }

    private TimeMode m_timeMode = TimeMode.NORMAL;
    public TimeMode CurrentTimeMode
    {
        get
        {
            return m_timeMode;
        }
        set
        {
            m_timeMode = value;

            m_overlay.SetActive(m_timeMode != TimeMode.NORMAL);
        }
    }

    private int m_timeMultiplier = 1;
    private int m_lastTimeMultiplier = 1;

    private int m_timeMultiplierUI = 1;

    public int TimeMultiplier
    {
        get { return m_timeMode == TimeMode.LOCKED ? 25 : m_timeMultiplier; }
        set {
            m_timeMultiplier = value;
            // Only positive values are remembered, so setting 0 pauses without losing the speed to
            // return to.
            if (value > 0)
            {
                m_lastTimeMultiplier = value;
            }
        }
    }

    public void Unpause()
    {
        // Restores the speed only and leaves the sound engine's pause state as it is.
        m_timeMultiplier = m_lastTimeMultiplier;
    }

    public int TimeMultiplierUI
    {
        get { return m_timeMultiplierUI; }
        set { m_timeMultiplierUI = value; }
    }

    public void OnGameSpeedNormal()
    {
        TimeMultiplier = 1;
        GLib.SoundEngine.Instance.SetPaused(false);

        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent()
        {
            m_eventType = GlobalEventType.GAME_MODE_TIME_PRESSED,
        });
    }

    public void OnGameSpeedFast()
    {
        TimeMultiplier = 4;
        GLib.SoundEngine.Instance.SetPaused(false);

        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent()
        {
            m_eventType = GlobalEventType.GAME_MODE_TIME_PRESSED,
        });
    }

    public void OnGameSpeedFastest()
    {
        TimeMultiplier = 10;
        GLib.SoundEngine.Instance.SetPaused(false);

        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent()
        {
            m_eventType = GlobalEventType.GAME_MODE_TIME_PRESSED,
        });
    }
}
