/*
 * Loads the game's data once, when the title screen first wakes, then wires the title screen
 * buttons and keeps their labels and the canvas scale current. Awake runs the load sequence only
 * while the database reports it is not loaded. The sequence is: settings preload, base data from
 * the streaming assets folder, each addon folder through LoadAddons, post-processing, then
 * profile, languages, statistics, achievements and full settings. LoadAddons records short
 * per-addon problems in Database.sm_errors, keeps exception text in m_errorMessages, and reports
 * which addons carried a DLC file. Start hooks up the buttons and shows collected mod and save
 * errors, and Update refreshes the texture label and UI scale every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;
using System.Text;
using System;
using System.Reflection;


public class TitleScreenController : MonoBehaviour
{
    public GameObject m_animTestButton;
    public GameObject m_hiresTexturesButton;
    public GameObject m_bugsButton;
    public GameObject m_translationsButton;
    public GameObject m_canvas;
    public GameObject m_errorText;
    public GameObject m_modErrorText;

    /// <summary>
    /// Exception messages and stack traces gathered by LoadAddons and shown in m_errorText.
    /// </summary>
    private string m_errorMessages = "";

    public void Awake()
    {
        // The load sequence is guarded by Database.Instance.Loaded, so when it already reports
        // true, Awake does nothing.
        if(!Database.Instance.Loaded)
        {
            SettingsManager.Instance.Preload();
            // Base data is read first and addon folders after it, and PostLoad is called once,
            // after both.
            Database.Instance.ReadFiles(Application.streamingAssetsPath, false);
            LoadAddons();
            Database.Instance.PostLoad();
            PrintDatabaseStatistics();

            // The profile has to be loaded before the language switch below, because the language
            // code is taken from it.
            PlayerProfile.Instance.Load();

            CharacterFilterManager.InitInstance();

            //Init language strings
            try
            {
                // A failure loading or switching languages is only logged, so startup carries on
                // with whatever the string table then holds.
                StringTable.GetInstance().LoadLanguages();
                StringTable.GetInstance().SwitchLanguage(PlayerProfile.Instance.GetCurrentLanguage());
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            // Check that strings in the database refer to something properly
            foreach (GameDBStringTable t in Database.Instance.GetEntries<GameDBStringTable>())
            {
                t.CheckStrings();
            }

            PlayerStatistics.Instance.Load();


            AchievementManager.Instance.Load();

            DebugControllerEngine.CheckRequirements();
            SettingsManager.Instance.Load();

            UIManager.FixMacTexts();
        }
    }

    /// <summary>
    /// Walks every subdirectory of StreamingAssets/Addons. For each folder the skip filter lets
    /// through, it validates ModAddon.xml and DLCAddon.xml when present, optionally loads code
    /// assemblies, and then reads the folder's database files. After all folders, it loads workshop
    /// items, syncs saves, shows collected exception text and sends the DLC list to analytics.
    /// </summary>
    private void LoadAddons()
    {
        StringBuilder sb = new StringBuilder();
        StringBuilder dlcList = new StringBuilder();

        string addonsPath = Application.streamingAssetsPath + "/Addons/";

        DirectoryInfo dir = new DirectoryInfo(addonsPath);

        DirectoryInfo[] addonDirs = dir.GetDirectories();

        foreach(DirectoryInfo addonDir in addonDirs)
        {
            string addonDirPath = addonDir.FullName;

            bool skip = false;

            // A folder is skipped when its full path, lowercased, contains any non-empty filter
            // entry, also lowercased. For example, the entry "Test" skips a folder at
            // .../Addons/mytestpack, while null or empty entries match nothing.
            if (Database.sm_skipAddonFoldersFilter != null)
            {
                foreach (string sk in Database.sm_skipAddonFoldersFilter)
                {
                    if (!string.IsNullOrEmpty(sk) && addonDirPath.ToLower().Contains(sk.ToLower()))
                    {
                        skip = true;
                    }
                }
            }

            if (!skip)
            {
                Debug.Log("Loading database from addon path: " + addonDirPath);
                
                // Any exception in this block is appended, with its stack trace, to the error text
                // and abandons this folder's remaining steps, while later folders still load.
                try
                {
                    string modPath = Path.Combine(addonDirPath, Path.Combine("Database", "ModAddon.xml"));
                    string dlcPath = Path.Combine(addonDirPath, Path.Combine("Database", "DLCAddon.xml"));

                    if (File.Exists(modPath))
                    {
                        Database.Instance.CheckDatabaseFile(modPath, false);
                    }

                    // Folders with a DLC file are listed by name, space separated, for the
                    // analytics event at the end.
                    if (File.Exists(dlcPath))
                    {
                        Database.Instance.CheckDatabaseFile(dlcPath, false);
                        dlcList.Append(addonDir.Name);
                        dlcList.Append(" ");
                    }

                    string hPath = Path.Combine(addonDirPath, "0Harmony.dll");

                    FileInfo[] files = addonDir.GetFiles("*.dll");

                    // Code loading is attempted only when 0Harmony.dll sits in the folder; the
                    // *.dll search includes that file, so a folder holding only it also passes
                    // this check.
                    if (File.Exists(hPath) && files != null && files.Length > 0)
                    {
                        // With code mods disabled, continue also skips this folder's ReadFiles
                        // call, so none of its database files are read.
                        if (!SettingsManager.Instance.m_gameSettings.m_codeModsEnabled.m_value)
                        {
                            string error = "\n" + addonDir.Name + " - code addons are disabled in options, load skipped.";
                            Database.sm_errors.Add(error);
                            continue;
                        }
                        else
                        {
                            // Tracks the dll being processed so the error message can name it.
                            string currentAssemblyPath = string.Empty;

                            try
                            {
                                foreach (FileInfo fi in files)
                                {
                                    currentAssemblyPath = fi.FullName;

                                    // 0Harmony.dll itself is never loaded here, but every other
                                    // dll in the folder is.
                                    if (fi.Name != "0Harmony.dll")
                                    {
                                        Assembly ma = Assembly.LoadFrom(fi.FullName);

                                        foreach (Type type in ma.GetTypes())
                                        {
                                            // Types are registered by short name, so a later type
                                            // with the same name replaces an earlier one, even
                                            // across addons.
                                            HospitalMod.sm_modTypes[type.Name] = type;

                                            Debug.Log("Loaded type " + type.FullName + " from " + addonDirPath);

                                            // A type named ModEntryPoint or deriving from
                                            // HospitalMod is instantiated by adding it as a
                                            // component to a new GameObject that is kept across
                                            // scene loads.
                                            if (type.Name == "ModEntryPoint" || type.IsSubclassOf(typeof(HospitalMod)))
                                            {
                                                Debug.Log("Found entry point/Hospital Mod (" + type.FullName + "). Initializing...");
                                                GameObject go = new GameObject(type.FullName);

                                                go.AddComponent(type);

                                                DontDestroyOnLoad(go);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                string error = string.Format("Failed to load assembly {0}. Error: {1}", currentAssemblyPath, e.Message);
                                Debug.LogError(error);
                                string shortError = "\n" + addonDir.Name + " - code load error, see log.";
                                Database.sm_errors.Add(shortError);
                                continue;
                            }
                        }
                    }

                    // Reached only when code loading succeeded or was not attempted.
                    Database.Instance.ReadFiles(addonDirPath, true);
                }
                catch (Exception e)
                {
                    sb.Append(e.Message);
                    sb.Append(e.StackTrace);
                    sb.Append("\n");
                    Debug.LogError(e.Message);
                }
            }
        }

        // Workshop items and save synchronization follow once every local addon folder has been
        // handled.
        PlatformManager.Instance.LoadWorkshopItems();
        PlatformManager.Instance.SynchronizeSaves();

        m_errorMessages = sb.ToString();
        m_errorText.GetComponent<Text>().text = m_errorMessages;

        string dlcs = dlcList.ToString();

        // When no folder had a DLC file, the event value is "none" rather than an empty string.
        if(string.IsNullOrEmpty(dlcs))
        {
            dlcs = "none";
        }

        AnalyticsManager.Instance.CreateEvent("core.DLCsLoaded", "core.DLCs", dlcs);
    }

    /// <summary>
    /// Runs after Awake, so the settings, profile and string table used here and in the handlers
    /// are already loaded.
    /// </summary>
    public void Start()
    {
        // events
        m_animTestButton.GetComponent<Button>().onClick.AddListener(OnAnimTestButtonClicked);
        m_hiresTexturesButton.GetComponent<Button>().onClick.AddListener(OnHiresTexturesButtonClicked);
        m_bugsButton.GetComponent<Button>().onClick.AddListener(() =>
          {
              string url = "https://forum.example/f21-bug-reports";
              AnalyticsManager.Instance.CreateEvent("game.LinkClicked", "game.link", url);
              Application.OpenURL(url);
          });

        m_translationsButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            Application.OpenURL("https://forum-eu.example/f17-translations");
        });

        // set title screen music to playing
        UISoundManager.sm_instance.m_titleScreenMusicState = UISoundManager.MenuMusicState.TITLE_SCREEN_MUSIC_REQUESTED;

        // On platforms that report achievements, already unlocked achievements are pushed again
        // and statistics are logged.
        if (PlatformManager.ReportsAchivements())
        {
            AchievementManager.Instance.ForceUnlockedToBeRepoted();
            PlayerStatistics.Instance.LogStatistics();
        }

        UpdateModErrorText();
    }

    public void Update()
    {
        // The label shows the current mode, so with low-res on it reads the TEXTURES_LO_RES text.
        // It is rebuilt every frame, so a language switch shows at once.
        m_hiresTexturesButton.GetComponentInChildren<Text>().text = SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value ? StringTable.GetInstance().GetLocalizedText("TEXTURES_LO_RES") : StringTable.GetInstance().GetLocalizedText("TEXTURES_HI_RES");

        float uiScale = UIManager.GetUIScale();
        m_canvas.GetComponent<Canvas>().scaleFactor = uiScale;
    }

    /// <summary>
    /// Fills the text only when either list has entries; otherwise the component keeps whatever
    /// text it already had. Mod errors come first, then a blank line and the last save's load
    /// errors.
    /// </summary>
    void UpdateModErrorText()
    {
        if(Database.sm_modErrors.Count > 0 || Database.sm_loadErrors.Count > 0)
        {
            StringBuilder sb = new StringBuilder();

            if (Database.sm_modErrors.Count > 0)
            {
                sb.Append("ERRORS LOADING MODS/ADDONS (continue at your own risk):\n\n");

                foreach (string s in Database.sm_modErrors)
                {
                    sb.Append(s);
                    sb.Append("\n");
                }
            }

            if (Database.sm_loadErrors.Count > 0)
            {
                sb.Append("\n");
                sb.Append("ERRORS LOADING LAST SAVE:\n\n");

                foreach (string s in Database.sm_loadErrors)
                {
                    sb.Append(s);
                    sb.Append("\n");
                }
            }

            m_modErrorText.GetComponent<Text>().text = sb.ToString();
        }
    }

    void OnGameTestButtonClicked()
    {
        // set current level to null
        PlayerProfile.Instance.m_currentLevel = null;
        // set sa load requested
        StreamingAssetManager.GetInstance().m_loadRequested = true;
        SceneManager.LoadScene("main_scene_default");
    }

    void OnAnimTestButtonClicked()
    {
        SceneManager.LoadScene("anim_test_scene");
    }

    /// <summary>
    /// Flips the low-res flag, saves the settings at once and calls Update, so the label changes
    /// without waiting a frame.
    /// </summary>
    void OnHiresTexturesButtonClicked()
    {
        SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value = !SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value;
        SettingsManager.Instance.Save();

        Update();
    }

    /// <summary>
    /// Logs entry counts for four database entry types. It is called after PostLoad, so addon
    /// entries are included.
    /// </summary>
    private void PrintDatabaseStatistics()
    {
        Debug.Log("Database - diagnoses: " + Database.Instance.GetEntries<GameDBMedicalCondition>().Length);
        Debug.Log("Database - symptoms: " + Database.Instance.GetEntries<GameDBSymptom>().Length);
        Debug.Log("Database - treatments: " + Database.Instance.GetEntries<GameDBTreatment>().Length);
        Debug.Log("Database - examinations: " + Database.Instance.GetEntries<GameDBExamination>().Length);
    }
}
