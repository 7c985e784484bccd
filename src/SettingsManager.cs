/*
 * Keeps the game's option values in memory and persists them through Unity PlayerPrefs. One
 * eagerly created SettingsManager owns an object for each settings group. Each group wraps its
 * options as GenericFlag objects that pair a PlayerPrefs key with a current value, and it gathers
 * them into arrays that Load and Save walk. Preload reads only the code-mods flag, while Load
 * reads the game, sound and view groups, and Save writes sound, view and game values back and
 * flushes PlayerPrefs. Debug settings are neither loaded nor saved here, and GameSettings.Load
 * queries the Database, so the Database must be available before Load runs.
 */
using System;
using UnityEngine;

/**
 * Holds all settings of the game in a single place.
 */
public class SettingsManager
{
    /// <summary>
    /// The static initializer creates this, so the instance and all four groups exist with their
    /// default values before first use, and nothing here ever replaces it.
    /// </summary>
    private static SettingsManager sm_instance = new SettingsManager();
    /// <summary>
    /// Callers read and write these groups directly, and their flag objects are shared, so changing
    /// a flag's m_value through here changes what Save later writes.
    /// </summary>
    public GameSettings m_gameSettings;
    public ViewSettings m_viewSettings;
    public DebugSettings m_debugSettings;
    public SoundSettings m_soundSettings;

    // Private constructor - this is a singleton
    private SettingsManager()
    {
        // Each group's constructor builds its flag arrays, so Load and Save can iterate them right
        // after this constructor finishes.
        m_gameSettings = new GameSettings();
        m_viewSettings = new ViewSettings();
        m_debugSettings = new DebugSettings();
        m_soundSettings = new SoundSettings();
    }

    public static SettingsManager Instance
    {
        get { return SettingsManager.sm_instance; }
    }

    /// <summary>
    /// Writes sound volumes, the view bool and float arrays, the low-resolution texture flag and
    /// the game bools, with booleans stored as 1 or 0. It then applies the run-in-background choice
    /// and flushes. ViewSettings flags outside its arrays, other than low-resolution textures, are
    /// not written, and neither are debug flags.
    /// </summary>
    public void Save()
    {
        foreach (GenericFlag<float> genericItem in m_soundSettings.m_allFloatFlags)
        {
            PlayerPrefs.SetFloat(genericItem.m_name, genericItem.m_value);
        }
        foreach (GenericFlag<bool> genericItem in m_viewSettings.m_allBoolFlags)
        {
            PlayerPrefs.SetInt(genericItem.m_name, genericItem.m_value ? 1 : 0);
        }

        foreach (GenericFlag<float> genericItem in m_viewSettings.m_allFloatFlags)
        {
            PlayerPrefs.SetFloat(genericItem.m_name, genericItem.m_value);
        }
        // m_lowresTextures is not in ViewSettings.m_allBoolFlags, so it is written on its own
        // here, and ViewSettings.Load reads it back the same way.
        PlayerPrefs.SetInt(m_viewSettings.m_lowresTextures.m_name, m_viewSettings.m_lowresTextures.m_value ? 1 : 0);

		foreach (GenericFlag<bool> genericItem in m_gameSettings.m_allBoolFlags)
		{
			PlayerPrefs.SetInt (genericItem.m_name, genericItem.m_value ? 1 : 0);
		}

		// The value is applied to Unity here as well as stored, so the running application follows
		// the new choice without waiting for the next Load.
		Application.runInBackground = m_viewSettings.m_runInBackground.m_value;

        // Without this flush, Unity only guarantees that PlayerPrefs changes reach storage when
        // the application quits normally.
        PlayerPrefs.Save();
    }

	/// <summary>
	/// Reads only the code-mods flag, and unlike Load it makes no Database query.
	/// </summary>
	public void Preload()
	{
		m_gameSettings.Preload ();
	}

    /// <summary>
    /// Replaces defaults with stored values for the game, sound and view groups, and a key missing
    /// from PlayerPrefs leaves its default in place. Game settings are read first, and their step
    /// queries the Database for DLC options.
    /// </summary>
    public void Load()
    {
        m_gameSettings.Load();
        m_soundSettings.Load();
        m_viewSettings.Load();
    }

    /// <summary>
    /// Counts the flags whose m_hidden is false. For example, four flags with one of them hidden
    /// give 3, and an empty array gives 0.
    /// </summary>
    public static int GetCount<T> (GenericFlag<T>[] boolFlags)
    {
        int count = 0;
        for(int i=0;i<boolFlags.Length;++i)
        {
            if(boolFlags[i].m_hidden)
            {
                continue;
            }
            count++;
        }
        return count;
    }
    
}

/// <summary>
/// Pairs a PlayerPrefs key with a current value. The settings groups change m_value in place, so
/// every holder of the same instance sees the change.
/// </summary>
public class GenericFlag<T> : Flag
{
    public string m_name;
    public T m_value;
    /// <summary>
    /// Points at a partner flag, and ViewSettings links each UI scale value with its auto switch in
    /// both directions.
    /// </summary>
    public System.Object m_flagToReset;
    /// <summary>
    /// When this is true, GetCount leaves the flag out, and GameSettings sets it on the
    /// world-events flag when the DLC entry is missing.
    /// </summary>
    public bool m_hidden;

    /// <summary>
    /// m_hidden keeps its default of false and m_flagToReset keeps null until they are set
    /// afterwards.
    /// </summary>
    public GenericFlag (string name, T value)
    {
        m_name = name;
        m_value = value;
    }

    #region Flag-Interface
    /// <summary>
    /// Returns the PlayerPrefs key, which also serves as the flag's name.
    /// </summary>
    public string GetName ()
    {
        return m_name;
    }
    #endregion
}

/// <summary>
/// Gameplay options. Only the GenericFlag members listed in m_allBoolFlags are loaded and saved,
/// and the plain fields keep their initializer values unless other code assigns them.
/// </summary>
public class GameSettings
{
    public bool m_8DirMovement;
    public bool m_snapObjectOrientationToWall;
	public GenericFlag<bool> m_autoFoundationWalls = new GenericFlag<bool> ("OPTIONS_AUTO_FOUNDATION_WALLS", false);
	public GenericFlag<bool> m_showPaymentsInGame = new GenericFlag<bool>("OPTIONS_SHOW_PAYMENTS_INGAME", true);
	public GenericFlag<bool> m_showXPInGame = new GenericFlag<bool>("OPTIONS_SHOW_XP_INGAME", false);
	public GenericFlag<bool> m_autosaveEnabled = new GenericFlag<bool> ("AUTOSAVE_ENABLED", true);
	public GenericFlag<bool> m_autosaveEveryHour = new GenericFlag<bool> ("AUTOSAVE_EVERY_HOUR", false);
	public GenericFlag<bool> m_extendedEmployeeLimit = new GenericFlag<bool> ("OPTIONS_EXTENDED_EMPLOYEE_LIMIT", false);
	public GenericFlag<bool> m_disabledEmployeeLimit = new GenericFlag<bool> ("OPTIONS_NO_EMPLOYEE_LIMIT", false);
    public GenericFlag<bool> m_enableWorldEvents = new GenericFlag<bool>("OPTIONS_ENABLE_WORLD_EVENTS", true);
    public GenericFlag<bool> m_zombieMode = new GenericFlag<bool>("OPTIONS_ZOMBIE_MODE", false);
	public GenericFlag<bool> m_codeModsEnabled = new GenericFlag<bool> ("OPTIONS_CODE_MODS_ENABLED", false);
    /// <summary>
    /// Load and Save visit the flags in this array's order. Each key must be unique, because two
    /// flags with the same key would share one PlayerPrefs slot.
    /// </summary>
    public GenericFlag<bool>[] m_allBoolFlags;
	public bool m_scatteredUpdate = true; // enables / disables distribution of behavior / searching over multiple frames
	public int m_numberOfCharactersForHire = 4;
	public string m_mapsPath = "maps";
    public string m_scenariosPath = "Scenarios";
    public string m_prefabsPath = "Prefabs";
	public int m_maxDirtLevel = 200;

    public GameSettings ()
    {
        // All ten GenericFlag fields declared above are included, so every one of them persists.
        m_allBoolFlags = new GenericFlag<bool>[]{m_autosaveEnabled, m_autosaveEveryHour, m_codeModsEnabled, m_autoFoundationWalls, m_showPaymentsInGame, m_showXPInGame,
                                                m_extendedEmployeeLimit, m_disabledEmployeeLimit, m_enableWorldEvents, m_zombieMode};
    }

    /// <summary>
    /// Sets DLC-dependent visibility first, then replaces each flag with its stored value. A stored
    /// integer above zero means true, so 1 gives true and 0 or a negative value gives false.
    /// </summary>
    public void Load()
    {
        EnableDLCSpecificOptions();

        foreach (GenericFlag<bool> genericItem in m_allBoolFlags)
        {
            if (PlayerPrefs.HasKey(genericItem.m_name))
            {
                genericItem.m_value = (PlayerPrefs.GetInt(genericItem.m_name) > 0);
            }
        }
    }

	public void Preload()
	{
		// Performs the same read as Load, limited to the code-mods flag.
		GenericFlag<bool> genericItem = m_codeModsEnabled;
		if (PlayerPrefs.HasKey (genericItem.m_name))
		{
			genericItem.m_value = (PlayerPrefs.GetInt (genericItem.m_name) > 0);
		}
	}

    private void EnableDLCSpecificOptions()
    {
        // Only the existence of a tweakable integer entry with this ID counts, and its value is
        // ignored. The flag still loads and saves normally, and only its m_hidden changes.
        bool isAdminPathology = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
        m_enableWorldEvents.m_hidden = !isAdminPathology;
    }
}

/// <summary>
/// Display and UI options. Only the flags in m_allBoolFlags and m_allFloatFlags persist, plus the
/// low-resolution texture flag handled by name, and the rest, such as wall visibility, start from
/// their defaults.
/// </summary>
public class ViewSettings
{
    public GenericFlag<WallVisibility> m_wallVisibility = new GenericFlag<WallVisibility> ("OPTIONS_WALLS", WallVisibility.CROSS_SECTION_AUTO);
    public GenericFlag<bool> m_hideObjects = new GenericFlag<bool>("OPTIONS_HIDE_OBJECTS", false);
    public GenericFlag<bool> m_transparentObjects = new GenericFlag<bool>("OPTIONS_TRANSPARENT_OBJECTS", false);
    public GenericFlag<bool> m_transparentObjectsHidden = new GenericFlag<bool>("OPTIONS_TRANSPARENT_OBJECTS_HIDDEN", false);
    public GenericFlag<bool> m_transparentWindows = new GenericFlag<bool>("OPTIONS_TRANSPARENT_WINDOWS", false);
	public GenericFlag<bool> m_transparentOpenDoors = new GenericFlag<bool>("OPTIONS_TRANSPARENT_OPEN_DOORS", false);
    public GenericFlag<bool> m_validateObjects = new GenericFlag<bool> ("OPTIONS_VALIDATE_OBJECTS", false);
    public GenericFlag<bool> m_hideCharacters = new GenericFlag<bool> ("OPTIONS_HIDE_CHARACTERS", false);
    public GenericFlag<bool> m_hideRooms = new GenericFlag<bool> ("OPTIONS_HIDE_ROOMS", false);
    public GenericFlag<bool> m_transparentRooms = new GenericFlag<bool> ("OPTIONS_TRANSPARENT_ROOMS", false);
    public GenericFlag<bool> m_compressTextures = new GenericFlag<bool> ("OPTIONS_COMPRESS_TEXTURES", false);
    public GenericFlag<bool> m_lowresTextures = new GenericFlag<bool> ("OPTIONS_LOWRES_TEXTURES", false);
    public GenericFlag<bool> m_highlightRooms = new GenericFlag<bool> ("OPTIONS_HIGHLIGHT_ROOMS", false);
	public GenericFlag<bool> m_showBlood = new GenericFlag<bool>("OPTIONS_SHOW_BLOOD", true);
	public GenericFlag<bool> m_showSchedule = new GenericFlag<bool>("OPTIONS_SHOW_SCHEDULE", true);
	public GenericFlag<bool> m_showWorkplaceColor = new GenericFlag<bool> ("OPTIONS_WORKPLACE_COLOR", false);
    public GenericFlag<bool> m_UIScaleAuto = new GenericFlag<bool>("OPTIONS_UI_SCALE_AUTO", true);
    public GenericFlag<bool> m_UIScaleAutoPanel = new GenericFlag<bool>("OPTIONS_UI_SCALE_AUTO_PANEL", true);
    public GenericFlag<float> m_UIScale = new GenericFlag<float>("OPTIONS_UI_SCALE", 0.5f);
    public GenericFlag<float> m_UIScalePanel = new GenericFlag<float>("OPTIONS_UI_SCALE_PANEL", 0.5f);
	/// <summary>
	/// This key string is the stored PlayerPrefs key, so changing its spelling would orphan values
	/// already saved under it.
	/// </summary>
	public GenericFlag<bool> m_runInBackground = new GenericFlag<bool>("OPTIONS_RUN_IN_BACKGORUND", false);
	public GenericFlag<bool> m_enableDaylightBuilding = new GenericFlag<bool>("OPTIONS_DAY_LIGHT_BUILDING", false);
	public GenericFlag<bool> m_showObjectReservation = new GenericFlag<bool>("OPTIONS_SHOW_RESERVATION", true);
    public GenericFlag<float> m_tooltipDelay = new GenericFlag<float>("OPTIONS_UI_TOOLTIP_DELAY", 0.5f);
    public GenericFlag<bool> m_edgeScrolling = new GenericFlag<bool>("OPTIONS_EDGE_SCROLLING", false);

    public GenericFlag<bool>[] m_allBoolFlags;
    public GenericFlag<float>[] m_allFloatFlags;

    /// <summary>
    /// Cross-links each UI scale float with its auto switch in both directions through
    /// m_flagToReset.
    /// </summary>
    public ViewSettings()
    {
        m_UIScale.m_flagToReset = m_UIScaleAuto;
        m_UIScalePanel.m_flagToReset = m_UIScaleAutoPanel;
        m_UIScaleAuto.m_flagToReset = m_UIScale;
        m_UIScaleAutoPanel.m_flagToReset = m_UIScalePanel;
        // m_lowresTextures is not in this array, so Load and Save handle it separately.
        m_allBoolFlags = new GenericFlag<bool>[] { m_showBlood, m_showSchedule, m_showWorkplaceColor, m_UIScaleAuto, m_UIScaleAutoPanel,
            m_transparentOpenDoors, m_runInBackground, m_enableDaylightBuilding, m_showObjectReservation, m_edgeScrolling };
        m_allFloatFlags = new GenericFlag<float>[]{m_UIScale, m_UIScalePanel, m_tooltipDelay};
    }

    public void Load()
    {
        foreach (GenericFlag<bool> genericItem in m_allBoolFlags)
        {
            if (PlayerPrefs.HasKey(genericItem.m_name))
            {
                genericItem.m_value = (PlayerPrefs.GetInt(genericItem.m_name) > 0);
            }
        }
        foreach (GenericFlag<float> genericItem in m_allFloatFlags)
        {
            if (PlayerPrefs.HasKey(genericItem.m_name))
            {
                // Stored floats are clamped to the range 0 to 1, so a saved 1.4 loads as 1 and a
                // saved -0.2 loads as 0. SoundSettings.Load does not clamp.
                genericItem.m_value = Mathf.Max(0, Mathf.Min(1f, PlayerPrefs.GetFloat(genericItem.m_name)));
            }
        }
        if (PlayerPrefs.HasKey(m_lowresTextures.m_name))
        {
            m_lowresTextures.m_value = (PlayerPrefs.GetInt(m_lowresTextures.m_name) > 0);
        }
        // The bool loop above has already loaded m_runInBackground into its flag, and this step
        // also pushes the stored value to Unity directly.
        if (PlayerPrefs.HasKey(m_runInBackground.m_name))
        {
            Application.runInBackground = (PlayerPrefs.GetInt(m_runInBackground.m_name) > 0);
        }
    }
}

/// <summary>
/// Holds four volume levels, each defaulting to 1.0. Load copies the stored values as they are,
/// with no clamping.
/// </summary>
public class SoundSettings
{
    public GenericFlag<float> m_volumeSFX = new GenericFlag<float> ("OPTIONS_VOLUME_SFX", 1.0f);
    public GenericFlag<float> m_volumeMusic = new GenericFlag<float> ("OPTIONS_VOLUME_MUSIC", 1.0f);
    public GenericFlag<float> m_volumeDialogue = new GenericFlag<float>("OPTIONS_VOLUME_DIALOGUE", 1.0f);
    public GenericFlag<float> m_volumeUI = new GenericFlag<float> ("OPTIONS_VOLUME_UI", 1.0f);
    public GenericFlag<float>[] m_allFloatFlags;

    public SoundSettings()
    {
        m_allFloatFlags = new GenericFlag<float>[] { m_volumeSFX, m_volumeMusic, m_volumeDialogue, m_volumeUI };
    }

    public void Load()
    {
        foreach (GenericFlag<float> genericItem in m_allFloatFlags)
        {
            if (PlayerPrefs.HasKey(genericItem.m_name))
            {
                genericItem.m_value = PlayerPrefs.GetFloat(genericItem.m_name);
            }
        }
    }

}

/// <summary>
/// Debug toggles, grouped into two arrays for other code. SettingsManager neither loads nor saves
/// any of these flags, so each start uses the defaults.
/// </summary>
public class DebugSettings
{
    public GenericFlag<bool> m_highlightCharactersUnderProcedures = new GenericFlag<bool> ("DEBUG_HIGHLIGHT_PROCEDURES", false);
	public GenericFlag<bool> m_debugHighlightReservedTiles = new GenericFlag<bool>("DEBUG_HIGHLIGHT_RESERVED_TILES", false);
    public GenericFlag<bool> m_debugObjectUsers = new GenericFlag<bool> ("DEBUG_OBJECT_USERS", false);
    public GenericFlag<bool> m_debugObjectAccess = new GenericFlag<bool> ("DEBUG_OBJECT_ACCESS", false);
    public GenericFlag<bool> m_debugCharactersReserved = new GenericFlag<bool> ("DEBUG_CHARACTERS_RESERVED", false);
    public GenericFlag<bool>[] m_moddingBoolFlags;

    // Currently, these are only used for devs
    public GenericFlag<bool> m_printStateChangesInProcedures = new GenericFlag<bool>("DEBUG_PRINT_STATES_PROCEDURES", false);
    public GenericFlag<bool> m_printStateChangesInLabProcedures = new GenericFlag<bool>("DEBUG_PRINT_STATES_LAB_PROCEDURES", false);
    public GenericFlag<bool> m_printStateChangesInBehaviors = new GenericFlag<bool>("DEBUG_PRINT_STATES_BEHAVIORS", false);
    public GenericFlag<bool> m_printComponentMessages = new GenericFlag<bool>("DEBUG_PRINT_COMPONENT_MESSAGES", false);
    public GenericFlag<bool> m_debugPathfinding = new GenericFlag<bool>("DEBUG_PATHFINDING", false);
    public GenericFlag<bool> m_debugProcedures = new GenericFlag<bool>("DEBUG_PROCEDURES", false);
    public GenericFlag<bool> m_debugInspector = new GenericFlag<bool>("DEBUG_INSPECTOR", false);
    public GenericFlag<bool> m_debugDisableSounds = new GenericFlag<bool> ("DEBUG_DISABLE_SOUNDS", false);
    public GenericFlag<bool> m_debugSounds = new GenericFlag<bool> ("DEBUG_SOUNDS", false);
    /// <summary>
    /// Unlike the other debug flags, this one defaults to true.
    /// </summary>
    public GenericFlag<bool> m_renderWallsAsChunks = new GenericFlag<bool> ("RENDER_WALLS_AS_CHUNKS", true);
	public GenericFlag<bool> m_printObjectCounts = new GenericFlag<bool> ("PRINT_OBJECT_COUNTS", false);
    public GenericFlag<bool> m_disableFreeTime = new GenericFlag<bool>("DISABLE_FREE_TIME", false);
    public GenericFlag<bool> m_debugShowPathfindingGrid = new GenericFlag<bool>("DEBUG_PATHFINDING_GRID", false);
    public GenericFlag<bool> m_debugShowPathfindingGridStaff = new GenericFlag<bool>("DEBUG_PATHFINDING_GRID_STAFF", false);
    public GenericFlag<bool> m_enableComplicatedDiagnosisPopup = new GenericFlag<bool>("COMPLICATED_DIAGNOSIS_POPUP_ENABLED", false);
    public GenericFlag<bool> m_disableRandomEvents = new GenericFlag<bool>("DISABLE_RANDOM_EVENTS", false);
    /// <summary>
    /// m_highlightCharactersUnderProcedures, m_debugProcedures, m_debugInspector,
    /// m_renderWallsAsChunks, m_printObjectCounts and m_enableComplicatedDiagnosisPopup appear in
    /// neither this array nor m_moddingBoolFlags.
    /// </summary>
    public GenericFlag<bool>[] m_hiddenBoolFlags;

    public DebugSettings()
    {
        m_moddingBoolFlags = new GenericFlag<bool>[] { m_debugHighlightReservedTiles, m_debugObjectUsers, m_debugObjectAccess, m_debugCharactersReserved };
        m_hiddenBoolFlags = new GenericFlag<bool>[] { m_printStateChangesInProcedures, m_printStateChangesInLabProcedures, m_printStateChangesInBehaviors, m_printComponentMessages,
            m_debugPathfinding, m_debugShowPathfindingGrid, m_debugShowPathfindingGridStaff, m_debugDisableSounds, m_debugSounds, m_disableFreeTime, m_disableRandomEvents };
    }

}
