// Stand-in for the engine's Screen and SystemInfo: a fixed window size and plain machine facts.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        const int DefaultWidth = 1920;
        const int DefaultHeight = 1080;

        static int s_width = DefaultWidth;
        static int s_height = DefaultHeight;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static bool fullScreen { get; set; }

        // The engine's own way to change the window; the Player and tests use it to set the size.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            SetResolution(DefaultWidth, DefaultHeight, false);
        }
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName
        {
            get { return "None"; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static string processorType
        {
            get { return "Unknown"; }
        }

        public static int systemMemorySize
        {
            get { return 0; }
        }
    }
}
