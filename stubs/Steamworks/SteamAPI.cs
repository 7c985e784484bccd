// Stand-in for the Steam client API (Steamworks.NET shape): the Steam client is not running here.
namespace Steamworks
{
    /// <summary>
    /// The Steam client is not running, so Init fails and the game was not launched through Steam.
    /// The answers are fixed: nothing (setting, file, environment, argument) changes them.
    /// </summary>
    public static class SteamAPI
    {
        /// <summary>True: the game was not launched through Steam, so Steam would relaunch it.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return true;
        }

        /// <summary>False: there is no Steam client to connect to.</summary>
        public static bool Init()
        {
            return false;
        }

        private static readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<object, System.Action>> s_pendingCallResults = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<object, System.Action>>();

        internal static void QueueCallResult(object callResult, System.Action deliver)
        {
            s_pendingCallResults.RemoveAll(pending => pending.Key == callResult);
            s_pendingCallResults.Add(new System.Collections.Generic.KeyValuePair<object, System.Action>(callResult, deliver));
        }

        /// <summary>Delivers the results of the calls made since the last run.</summary>
        public static void RunCallbacks()
        {
            var pending = s_pendingCallResults.ToArray();
            s_pendingCallResults.Clear();
            foreach (var callResult in pending)
            {
                callResult.Value();
            }
        }

        public static void Shutdown()
        {
        }
    }

    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class SteamUtils
    {
        /// <summary>No Steam client: no app ID (0).</summary>
        public static AppId_t GetAppID()
        {
            return new AppId_t(0);
        }

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }
}
