using UnityEngine;
using System.Text;
using Steamworks;

//
// The SteamManager provides a base implementation of Steamworks.NET on which you can build upon.
// It handles the basics of starting up and shutting down the SteamAPI for use.
//
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour {
	// Stores the current instance of the SteamManager for internal purposes.
	private static SteamManager sm_instance;
	/// <summary>
	/// Creates a manager on demand so Initialized never hits null; Awake is called directly only if
	/// the new component has not already set sm_instance.
	/// </summary>
	private static SteamManager Instance {
		get {
			if (sm_instance == null) {
				Debug.LogError("SteamManager: had to create a new instance!");
				SteamManager steamManager = new GameObject("SteamManager").AddComponent<SteamManager>();
				if (sm_instance == null) {
					steamManager.Awake();
				}
			}
			return sm_instance; 
		}
	}

	// Did we get an Init() before?
	private static bool s_EverInialized = false;


	private bool m_bInitialized = false;

	static public bool Initialized {
		get {
			return Instance.m_bInitialized;
		}
	}

	static SteamAPIWarningMessageHook_t s_SteamAPIWarningMessageHook;
	static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) {
		Debug.LogWarning(pchDebugText);
	}

    /// <summary>
    /// Passed to RestartAppIfNecessary below; Steam decides whether to relaunch based on this ID.
    /// </summary>
    public const int PROJECT_HOSPITAL_APP_ID = 480;

	void Awake() {
		Debug.LogWarning("SteamManager Awake");
		// Only one instance of SteamManager at a time!
		if (sm_instance != null) {
			Debug.LogWarning("SteamManager already has an instance.");
			Destroy(gameObject);
			return;
		}
		sm_instance = this;
		// Thrown after sm_instance is set, so the failed instance still becomes the current one.
		if (s_EverInialized) {
			// This is almost always an error.
			// The most common case of this happening is when SteamManager gets destroyed,
			// because of Application.Quit(), and then some other code calls a Steamworks API function.
			// The second most common case is from gameObject.AddComponent<SteamManager>();
			throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

		// We want our SteamManager Instance to persist across scenes.
		DontDestroyOnLoad(gameObject);

		Debug.LogWarning("SteamManager: initial tests...");

		if (!Packsize.Test()) { 
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test()) { 
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try {
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
			// Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			// Note that this will fail if the game isn't in the same directory as the Steam client. It also won't work for a 
			// game that has a steam_appid.txt in the root of the game folder.

			// If this returns true then this application was launched through Steam.
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(SteamManager.PROJECT_HOSPITAL_APP_ID))) {
                Debug.LogWarning("SteamManager: game not launched from Steam, will restart.");
				// In the editor the game keeps running without a relaunch, so initialization
				// continues.
				if (!Application.isEditor) {
					Application.Quit();
					return;
				}
			}
            Debug.LogWarning("SteamManager: game launched from Steam, no need to restart.");
        }
		catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
			Application.Quit();
			return;
		}

        Debug.LogWarning("SteamManager: SteamAPI.Init()");
        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
        // https://partner.steamgames.com/documentation/bootstrap_error
        // If you're running your game from the executable or debugger directly, you must have 
        // steam_appid.txt in your game directory next to the executable, with your app ID in it.
        // If you are running your executable from a different directory you may need to relocate it.
        m_bInitialized = SteamAPI.Init();
		// On failure Initialized stays false and every Steam call in PlatformManager is skipped.
		if (!m_bInitialized) {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
            return;
		}
        Debug.LogWarning("[Steamworks.NET] SteamAPI initialized: " + SteamUtils.GetAppID(), this);

        // Set only after a successful Init, so a failed attempt does not block a later one in the
        // same session.
        s_EverInialized = true;


        s_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(WarningHook);
        SteamUtils.SetWarningMessageHook(s_SteamAPIWarningMessageHook);
    }

    void WarningHook(int severity, StringBuilder debugText) {
        Debug.LogWarning("Steamworks: " + debugText);
    }

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	void OnEnable() {
		// Restores the instance reference after an assembly reload, which clears static fields but
		// keeps the component.
		if (sm_instance == null) {
			sm_instance = this;
		}

		if (!m_bInitialized) {
			return;
		}

		if (m_SteamAPIWarningMessageHook == null) {
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	void OnDestroy() {
		// A duplicate destroyed in Awake must not clear the live instance or shut down the API.
		if (sm_instance != this) {
			return;
		}

		sm_instance = null;

		if (!m_bInitialized) {
			return;
		}

		SteamAPI.Shutdown();
	}

    private Steamworks.SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
    
	// Runs the Steamworks API callbacks.
	void Update() {
		// RunCallbacks must run every frame after Init for Steam callbacks to be delivered.
		if (!m_bInitialized) {
			return;
		}

		SteamAPI.RunCallbacks();
	}
}
