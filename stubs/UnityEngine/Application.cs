// Stand-in for the engine's Application: folders (set by the Player or a test), platform, quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_dataPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        static string s_streamingAssetsPath;
        static string s_persistentDataPath;

        public static string dataPath
        {
            get { return s_dataPath; }
            set { s_dataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return s_streamingAssetsPath ?? s_dataPath + "/StreamingAssets"; }
            set { s_streamingAssetsPath = value; }
        }

        public static string persistentDataPath
        {
            get
            {
                return s_persistentDataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d-standin");
            }
            set { s_persistentDataPath = value; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get
            {
                // Any system other than macOS is reported as the Linux player, unlike the engine,
                // which reports the platform it really runs on.
                return Environment.OSVersion.Platform == PlatformID.MacOSX ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool runInBackground { get; set; }

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // Only logs the address; the engine opens it.
            Debug.Log("OpenURL: " + url);
        }
    }
}
