// Stand-in for the engine's Input: nothing is pressed unless set through the stand-in's own Set* calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly bool[] s_mouseHeld = new bool[3];
        static readonly bool[] s_mouseDown = new bool[3];
        static readonly bool[] s_mouseUp = new bool[3];
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static Vector3 s_mousePosition;

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_mouseHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_mouseDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_mouseUp[button];
        }

        /// <summary>
        /// An axis name that was never set gives 0 here, whereas Unity throws for an axis that is
        /// not set up. Values are also returned exactly as set, without Unity's smoothing.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return s_axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static Vector3 mousePosition
        {
            get { return s_mousePosition; }
        }

        // The stand-in's own calls. A press or release shows as Down/Up during the next frame only.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed == s_held.Contains(key)) return;
            if (pressed) { s_held.Add(key); s_down.Add(key); }
            else { s_held.Remove(key); s_up.Add(key); }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed == s_mouseHeld[button]) return;
            s_mouseHeld[button] = pressed;
            if (pressed) s_mouseDown[button] = true;
            else s_mouseUp[button] = true;
        }

        public static void SetMousePosition(Vector3 position)
        {
            s_mousePosition = position;
        }

        // The value stays until set again (0 to let go).
        public static void SetAxis(string axisName, float value)
        {
            s_axes[axisName] = value;
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            for (int i = 0; i < 3; i++) { s_mouseDown[i] = false; s_mouseUp[i] = false; }
        }

        internal static void Reset()
        {
            EndFrame();
            s_held.Clear();
            s_axes.Clear();
            for (int i = 0; i < 3; i++) s_mouseHeld[i] = false;
            s_mousePosition = new Vector3(0f, 0f, 0f);
        }
    }

    /// <summary>
    /// Only the keys listed here exist in this stub, though Unity's enum has many more. The values
    /// match Unity's numbering.
    /// </summary>
    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        M = 109,
        O = 111,
        P = 112,
        R = 114,
        U = 117,
        Z = 122,
        Delete = 127,
        Keypad1 = 257,
        Keypad3 = 259,
        Keypad5 = 261,
        Keypad7 = 263,
        Keypad9 = 265,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F10 = 291,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
    }

    /// <summary>
    /// Only two of Unity's event types are defined, and the loop never produces Layout, key or
    /// mouse events.
    /// </summary>
    public enum EventType
    {
        ScrollWheel = 6,
        Repaint = 7,
    }

    // The GUI event OnGUI reads (the frame loop sends a Repaint each frame, and a ScrollWheel while the
    // "Mouse ScrollWheel" axis is set).
    public sealed class Event
    {
        internal static Event s_current;
        readonly EventType m_type;
        readonly Vector2 m_delta;

        internal Event(EventType type, Vector2 delta)
        {
            m_type = type;
            m_delta = delta;
        }

        public static Event current
        {
            get { return s_current; }
        }

        public EventType type
        {
            get { return m_type; }
        }

        public Vector2 delta
        {
            get { return m_delta; }
        }
    }

    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }
}
