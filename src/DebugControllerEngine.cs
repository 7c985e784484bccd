/*
 * Drives an in-game debug panel: Start wires each debug button to a lambda that changes game,
 * settings or editor state through singleton managers, and Update redraws the panel every frame
 * from those same settings. Which sub-panel shows is shared state: the tools, inspector and
 * procedures buttons only write two debug settings flags, and Update works out which panel is
 * visible from them. The wall-visibility buttons work the same way, writing one view setting that
 * Update reads back to mark the active button. Start also runs a once-per-process hardware check,
 * which logs and reports analytics and may switch on low-resolution textures, then scans the
 * command line for a debug switch.
 */
using System;
using GLib;
using UnityEngine;
using UnityEngine.UI;

public class DebugControllerEngine : MonoBehaviour
{
    /// <summary>
    /// Static readonly and false as declared, so Update keeps the developer buttons hidden and
    /// takes the non-developer branch of the FPS readout.
    /// </summary>
    public static readonly bool DEVELOPER_BUILD = false;
    public static readonly int VERSION_NUMBER = 23315;
    /// <summary>
    /// Built once from the prefix plus VERSION_NUMBER; CheckRequirements logs it and sends it with
    /// the hardware analytics event.
    /// </summary>
    public static readonly string VERSION_ID = "Project Hospital 1.2." + VERSION_NUMBER;


    public GameObject m_buttonDebugTools;    
    public GameObject m_debugPanel;
    public GameObject m_debugPanelToolsButton;
    public GameObject m_debugPanelInspectorButton;
    public GameObject m_debugPanelProceduresButton;
    public GameObject m_debugPanelCloseButton;
    public GameObject m_debugPanelDevButtons;
    public GameObject m_buttonMemDump;
    public GameObject m_buttonMemStats;
    public GameObject m_buttonReset;
    public GameObject m_buttonResetMoney;
    public GameObject m_buttonTime20x;
    public GameObject m_buttonTimeStep;
    public GameObject m_buttonDebugAddPatients;
    public GameObject m_buttonDebugAddImmobilePatients;
    public GameObject m_buttonDebugAddPatient;
    public GameObject m_buttonDebugAddTestCharacter;
    public GameObject m_buttonDeleteCharacters;
    public GameObject m_buttonDeletePatients;
    public GameObject m_buttonCleanTiles;
    public GameObject m_buttonTransparentWalls0;
    public GameObject m_buttonTransparentWalls1;
    public GameObject m_buttonTransparentWalls2;
    public GameObject m_button8DirMovement;
    public GameObject m_buttonReloadTextures;
    public GameObject m_buttonAddFloor;
    public GameObject m_buttonTestEvent;
    public GameObject m_toolsPanel;
    public GameObject m_inspectorPanel;
    public GameObject m_proceduresPanel;
    public GameObject m_textFPS;
    public GameObject m_buttonCollapseLow;
    public GameObject m_buttonCollapseMedium;
    public GameObject m_buttonCollapseHigh;
    public GameObject m_buttonLockArea;
    public GameObject m_buttonUnlockArea;
    public GameObject m_buttonUnlockAll;
    public GameObject m_buttonResetUnlocks;
    public GameObject m_buttonResetSpawnedCharacters;
    public GameObject m_buttonResetAchievementsAndStats;
    public GameObject m_buttonShowMarkers;
    public GameObject m_buttonLevelScripts;

    /// <summary>
    /// m_time and m_frames accumulate over a ten-frame window in Update and are reset together
    /// after each readout.
    /// </summary>
    private float m_time;
    private int m_frames;
    /// <summary>
    /// Static, so the hardware check runs at most once per process, even if several instances call
    /// Start or other code calls CheckRequirements directly.
    /// </summary>
    private static bool sm_requirementsChecked;
    /// <summary>
    /// Only CheckCommandLineArgs sets this, and nothing here clears it, so once on it stays on for
    /// the rest of the process.
    /// </summary>
    public static bool m_debugToolsEnabled = false;

    public void Start()
    {
        // Toggles the whole debug panel; the close button below can only hide it.
        m_buttonDebugTools.GetComponent<Button>().onClick.AddListener(() => {
            m_debugPanel.SetActive(!m_debugPanel.activeSelf);
        });
        // The three panel buttons only write the inspector and procedures flags. Update then shows
        // the tools panel when both are false, and the matching panel when one is true, so these
        // clicks never touch the panels directly.
        m_debugPanelToolsButton.GetComponent<Button>().onClick.AddListener(() => {
            SettingsManager.Instance.m_debugSettings.m_debugInspector.m_value = false;
            SettingsManager.Instance.m_debugSettings.m_debugProcedures.m_value = false;
        });
        m_debugPanelInspectorButton.GetComponent<Button>().onClick.AddListener(() => {
            SettingsManager.Instance.m_debugSettings.m_debugInspector.m_value = true;
            SettingsManager.Instance.m_debugSettings.m_debugProcedures.m_value = false;
        });
        m_debugPanelProceduresButton.GetComponent<Button>().onClick.AddListener(() => {
            SettingsManager.Instance.m_debugSettings.m_debugInspector.m_value = false;
            SettingsManager.Instance.m_debugSettings.m_debugProcedures.m_value = true;
        });
        m_debugPanelCloseButton.GetComponent<Button>().onClick.AddListener(() => {
            m_debugPanel.SetActive(false);
        });
        m_buttonMemDump.GetComponent<Button>().onClick.AddListener(() => {
            OnMemDump();
        });
        m_buttonMemStats.GetComponent<Button>().onClick.AddListener(() => {
            OnMemStats();
        });
        // Initial highlight for the auto cross-section button; Update overwrites all three wall
        // buttons every frame from the current setting.
        m_buttonTransparentWalls1.GetComponent<IconButtonController>().SetInactive(true,false);
        // Paired with the step button below: 20x sets the multiplier to 20 and unpauses sound,
        // while step sets it to -1 and pauses sound.
        m_buttonTime20x.GetComponent<Button>().onClick.AddListener(() => {
            GameTimeController.Instance.TimeMultiplier = 20;
            UISoundManager.sm_instance.Beep(3.0f);
            SoundEngine.Instance.SetPaused(false);
        });
        m_buttonTimeStep.GetComponent<Button>().onClick.AddListener(() =>
        {
            GameTimeController.Instance.TimeMultiplier = -1;
            UISoundManager.sm_instance.Beep(1.0f);
            SoundEngine.Instance.SetPaused(true);
        });
        m_buttonDebugAddPatients.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Spawns 20 mobile patients in one call; the next button spawns a single immobile one.
            Solrelix.SolrelixEntityFactory.DebugAddPatients(20,PatientMobility.MOBILE);
        });
        m_buttonDebugAddImmobilePatients.GetComponent<Button>().onClick.AddListener(() =>
        {
            Solrelix.SolrelixEntityFactory.DebugAddPatients(1,PatientMobility.IMOBILE);
        });
        m_buttonDebugAddPatient.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Puts the map editor into character placement with single-tile mouse selection, so
            // the next map click places entity type 1u. The object database ID is cleared here,
            // but the test character button leaves it unchanged.
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingCharacter;
            MapEditorController.sm_instance.m_currentEntityType = 1u;
            MapEditorController.sm_instance.m_currentObjectDatabaseID = null;
            MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;
        });
        m_buttonDebugAddTestCharacter.GetComponent<Button>().onClick.AddListener(() =>
        {
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingCharacter;
            MapEditorController.sm_instance.m_currentEntityType = 15u;
            MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;
        });
        m_buttonDeleteCharacters.GetComponent<Button>().onClick.AddListener(() =>
        {
            Solrelix.Hospital.Instance.DebugDeleteCharacters();
        });
        m_buttonDeletePatients.GetComponent<Button>().onClick.AddListener(() =>
        {
            Solrelix.Hospital.Instance.DebugDeletePatients();
        });

        m_buttonCleanTiles.GetComponent<Button>().onClick.AddListener(() => {
            Solrelix.Hospital.Instance.GetCurrentFloor().ClearDirtFromTiles();
        });

        // The three wall buttons share one body and differ only in the mode written. Every floor's
        // walls and objects are marked dirty, the view setting changes, and a global event reports
        // the click.
        m_buttonTransparentWalls0.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            foreach (Solrelix.Floor floor in Solrelix.Hospital.Instance.m_floors)
            {
                floor.DirtyAllWalls();
                floor.DirtyAllObjects();
            }
            SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.CROSS_SECTION_ALWAYS;
            Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent { m_eventType = Solrelix.GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED });
        });
        m_buttonTransparentWalls1.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            foreach (Solrelix.Floor floor in Solrelix.Hospital.Instance.m_floors)
            {
                floor.DirtyAllWalls();
                floor.DirtyAllObjects();
            }
            SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.CROSS_SECTION_AUTO;
            Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent { m_eventType = Solrelix.GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED });
        });

        m_buttonTransparentWalls2.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            foreach (Solrelix.Floor floor in Solrelix.Hospital.Instance.m_floors)
            {
                floor.DirtyAllWalls();
                floor.DirtyAllObjects();
            }
            SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.FULLY_VISIBLE;
            Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent { m_eventType = Solrelix.GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED });
        });

        m_button8DirMovement.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Flips the setting only; Update rewrites the button label from it each frame.
            SettingsManager.Instance.m_gameSettings.m_8DirMovement = !SettingsManager.Instance.m_gameSettings.m_8DirMovement;
        });
        m_buttonReloadTextures.GetComponent<Button>().onClick.AddListener(() =>
        {
            StreamingAssetManager.GetInstance().ReloadTextures();
        });
        m_buttonAddFloor.GetComponent<Button>().onClick.AddListener(() =>
        {
            MapEditorController.sm_instance.AddFloor(true, true);
        });

        m_buttonTestEvent.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Builds a global script from the "EVENT_CRASH" database entry and activates it at
            // once rather than waiting for it to be scheduled.
            Solrelix.GlobalScript script = Solrelix.SolrelixEntityFactory.InstantiateGlobalScript(Database.Instance.GetEntry<GameDBEvent>("EVENT_CRASH"), false, null);
            script.Activate();
        } );

        m_buttonReset.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Resets the day time and the hospital statistics, but leaves money alone; the next
            // button handles that.
            Solrelix.DayTime.Instance.Reset();
            Solrelix.Hospital.Instance.ResetStatistics();
        });

        m_buttonResetMoney.GetComponent<Button>().onClick.AddListener(() => {
            // Sets the balance to 100000, zeroes total spend, and swaps in a fresh DailyStatistics
            // object.
            Solrelix.Hospital.Instance.m_state.m_budget.m_currentBalance = 100000;
            Solrelix.Hospital.Instance.m_state.m_budget.m_totalMoneySpend = 0;
            Solrelix.Hospital.Instance.m_state.m_dailyStatistics = new Solrelix.DailyStatistics();
        });

        m_buttonCollapseLow.GetComponent<Button>().onClick.AddListener(() =>
        {
            // The three collapse buttons act only when the character panel has a character that
            // carries a BehaviorPatient. Otherwise the click does nothing. Each button pairs a
            // symptom key with a matching procedure key.
            if (CharacterPanelController.Instance.Character != null)
            {
                if (CharacterPanelController.Instance.Character.GetComponent<Solrelix.BehaviorPatient>() != null)
                    CharacterPanelController.Instance.Character.GetComponent<Solrelix.BehaviorPatient>().DEBUG_Collapse(Database.Instance.GetEntry<GameDBSymptom>("SYM_EXHAUSTION"), Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_LOW"));
            }
        });

        m_buttonCollapseMedium.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (CharacterPanelController.Instance.Character != null)
            {
                if (CharacterPanelController.Instance.Character.GetComponent<Solrelix.BehaviorPatient>() != null)
                    CharacterPanelController.Instance.Character.GetComponent<Solrelix.BehaviorPatient>().DEBUG_Collapse(Database.Instance.GetEntry<GameDBSymptom>("SYM_HYPOVOLEMIC_SHOCK"), Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_MEDIUM"));
            }
        });

        m_buttonCollapseHigh.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (CharacterPanelController.Instance.Character != null)
            {
                if (CharacterPanelController.Instance.Character.GetComponent<Solrelix.BehaviorPatient>() != null)
                    CharacterPanelController.Instance.Character.GetComponent<Solrelix.BehaviorPatient>().DEBUG_Collapse(Database.Instance.GetEntry<GameDBSymptom>("SYM_HEART_FAILURE"), Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_HIGH"));
            }
        });

        // Lock and unlock area share the same steps: building-floors view, building game mode,
        // then the locking or unlocking category with an empty second argument.
        m_buttonLockArea.GetComponent<Button>().onClick.AddListener(() => {
            ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
            MapEditorUIController.Instance.m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
            BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.LOCKING_AREA, string.Empty);
        });
        m_buttonUnlockArea.GetComponent<Button>().onClick.AddListener(() => {
            ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
            MapEditorUIController.Instance.m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
            BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.UNLOCKING_AREA, string.Empty);
        });

        m_buttonUnlockAll.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Unlocks each department and its hospitalization, then opens rooms, ambulances,
            // events and random events in the insurance state.
            foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
            {
                department.Unlock();
                department.UnlockHospitalization();
            }
            Solrelix.InsuranceManager.Instance.m_state.DEBUG_UnlockRooms();
            Solrelix.InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;
            Solrelix.InsuranceManager.Instance.m_state.m_eventsUnlocked = true;
            Solrelix.InsuranceManager.Instance.m_state.m_randomEventsUnlocked = true;
        });

        m_buttonResetUnlocks.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Undoes part of the unlock-all button: department unlocks, insurance requirements,
            // locked rooms and ambulances are reset. The event flags set by unlock-all are left as
            // they are.
            foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
            {
                department.DEBUG_ResetUnlocks();
            }

            foreach(var insurance in Solrelix.InsuranceManager.Instance.m_state.m_insuranceCompanies)
            {
                insurance.ResetRequirementsAndObjectives();
            }

            Solrelix.InsuranceManager.Instance.m_state.AddLockedRooms();

            Solrelix.InsuranceManager.Instance.m_state.m_ambulancesUnlocked = false;
        });

        m_buttonResetSpawnedCharacters.GetComponent<Button>().onClick.AddListener(() =>
        {
            foreach (var insurance in Solrelix.InsuranceManager.Instance.m_state.m_insuranceCompanies)
            {
                // Active, visible insurers recalculate their patient counts before respawning.
                // Deprecated or hidden ones just have today's spawn counters zeroed, then respawn.
                if (!insurance.m_gameDBInsuranceCompany.Entry.Deprecated && !insurance.m_hidden)
                {
                    insurance.CalculatePatientCounts(true);
                    insurance.RespawnPatients();
                }
                else
                {
                    insurance.m_patientsSpawnedToday = 0;
                    insurance.m_immobileSpawnedToday = 0;
                    insurance.RespawnPatients();
                }
            }
            foreach (var dept in Database.Instance.GetEntries<GameDBDepartment>())
            {
                // Each database department's hiring pool is destroyed, replaced by an empty
                // AvailableCharacters, and regenerated. Destroying first keeps the old candidates
                // from outliving the replaced pool.
                Solrelix.HiringManager.Instance.DestroyAvailableCharacters(Solrelix.HiringManager.Instance.m_availableCharacters[dept], Solrelix.SolrelixTypes.CharacterLast,true);
                Solrelix.HiringManager.Instance.m_availableCharacters.Put(dept, new Solrelix.AvailableCharacters());
                Solrelix.HiringManager.Instance.GenerateAvailableCharacters(Solrelix.HiringManager.Instance.m_availableCharacters[dept], dept, Solrelix.SolrelixTypes.CharacterLast,true);
            }
            // Runs after the per-department loop, so generation across all departments starts from
            // the freshly rebuilt pools.
            Solrelix.HiringManager.Instance.GenerateAllAvailableCharacters();
        });

        m_buttonResetAchievementsAndStats.GetComponent<Button>().onClick.AddListener(() =>
        {
            PlayerStatistics.Instance.DEBUG_Reset();
            AchievementManager.Instance.DEBUG_Reset();
        });

        // Opens building mode on the objects category, filtered to the "ui_developer" tag.
        m_buttonShowMarkers.GetComponent<Button>().onClick.AddListener(() => {
            GameModePanelController.Instance.SwitchToBuilding();
            BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.OBJECTS, string.Empty);
            MapEditorUIController.Instance.SetObjectFilter(new string[] { "ui_developer" });
        });

        // Resets the global scripts, hides any tutorial text box and unpauses the tutorial.
        m_buttonLevelScripts.GetComponent<Button>().onClick.AddListener(() =>
        {
            Solrelix.GlobalScriptManager.GetInstance().Reset();
            TutorialController.Instance.HideTextBox();
            TutorialController.Instance.SetPaused(false);
        });

        // Hidden at start; Update shows it again on the first frame if the inspector setting is
        // already true.
        m_inspectorPanel.SetActive(false);
        CheckRequirements();
        CheckCommandLineArgs();
    }

    private void CheckCommandLineArgs()
    {
        // args[0] is normally the executable path, so scanning it as well is harmless.
        string[] args = System.Environment.GetCommandLineArgs();

        for (int i = 0; i < args.Length; ++i)
        {
            // The match is exact and case-sensitive, and the first hit ends the scan.
            if (args[i] == "-debugtools")
            {
                m_debugToolsEnabled = true;
                break;
            }
        }
    }

    static public void CheckRequirements()
    {
        if (!sm_requirementsChecked)
        {
            string cpuFamily = SystemInfo.processorType;
            int threadCount = SystemInfo.processorCount;
            int RAM = SystemInfo.systemMemorySize;
            // Memory is in MB and is rounded up to whole GB: for example 8100 MB gives 7.91, and
            // the ceiling gives 8.
            int RAMGB = (int)Mathf.Ceil(RAM / 1024.0f);

            int VRAM = SystemInfo.graphicsMemorySize;

            Debug.LogWarning(VERSION_ID);

            Debug.LogWarning("Hardware - CPU: " + threadCount + " x " + cpuFamily + " RAM " + RAM + " MB " + SystemInfo.graphicsDeviceName + " GPU memory " + VRAM + "MB");
            Debug.LogWarning("Resolution " + Screen.width + "x" + Screen.height);

            AnalyticsManager.Instance.CreateEvent("core.HardwareInfo", 
                "Version", VERSION_ID,
                "Resolution", Screen.width + "x" + Screen.height,
                "Fullscreen", Screen.fullScreen.ToString()
                );

            // Classifies the CPU for analytics. Intel, AMD and Apple names map to a short family
            // label, and any other vendor falls back to the whole lowercased processor string.
            string cpuInLower = SystemInfo.processorType.ToLower();
            string cpuFamilyIntel = cpuInLower;
            if (cpuInLower.Contains("intel"))
            {
                // Checks run in order, so a name matching several tokens takes the first: i9 wins
                // over i7, and so on down to xeon.
                if (cpuInLower.Contains("i9")) cpuFamilyIntel = "i9";
                else if (cpuInLower.Contains("i7")) cpuFamilyIntel = "i7";
                else if (cpuInLower.Contains("i5")) cpuFamilyIntel = "i5";
                else if (cpuInLower.Contains("i3")) cpuFamilyIntel = "i3";
                else if (cpuInLower.Contains("pentium")) cpuFamilyIntel = "pentium";
                else if (cpuInLower.Contains("celeron")) cpuFamilyIntel = "celeron";
                else if (cpuInLower.Contains("xeon")) cpuFamilyIntel = "xeon";
                else cpuFamilyIntel = "other intel";
            }
            else if (cpuInLower.Contains("amd"))
            {
                if (cpuInLower.Contains("ryzen")) cpuFamilyIntel = "ryzen";
                else cpuFamilyIntel = "other amd";
            }
            else if (cpuInLower.Contains("apple"))
            {
                cpuFamilyIntel = "apple";
            }

            // NotEnoughRam has three bands: below 3800 MB is "true", 3800 to 4095 is "close to 4
            // GB", and 4096 or more is "false". For example, 3900 MB reports "close to 4 GB".
            AnalyticsManager.Instance.CreateEvent("core.HardwareInfoRAM",
                "RAM", RAM.ToString(),
                "RAMGB", RAMGB.ToString(),
                "NotEnoughRam", RAM < 4096 ? (RAM < 3800 ? "true" : "close to 4 GB") : "false"
            );

            AnalyticsManager.Instance.CreateEvent("core.HardwareInfoCPU",
                "CPU", SystemInfo.processorType,
                "Family", cpuFamilyIntel,
                "Threads", threadCount.ToString()
            );

            string gpuLower = SystemInfo.graphicsDeviceName.ToLower();

            string gpuVendor = gpuLower;
            // Vendor is taken from the device name, so a "geforce" or "radeon" name maps to nvidia
            // or amd without the vendor word. Unmatched names pass through lowercased.
            if (gpuLower.Contains("intel"))
            {
                gpuVendor = "intel";
            }
            else if (gpuLower.Contains("nvidia") || gpuLower.Contains("geforce"))
            {
                gpuVendor = "nvidia";
            }
            else if (gpuLower.Contains("amd") || gpuLower.Contains("radeon"))
            {
                gpuVendor = "amd";
            }
            else if (gpuLower.Contains("apple"))
            {
                gpuVendor = "apple";
            }

            AnalyticsManager.Instance.CreateEvent("core.HardwareInfoGPU",
                "GPU", SystemInfo.graphicsDeviceName,
                "Vendor", gpuVendor,
                "VRAM", VRAM.ToString()
            );


            // Turns on low-resolution textures when GPU memory is under 1024 MB or system memory
            // is under 3072 MB. For example, 2048 MB VRAM with 2900 MB RAM gives true. This can
            // also turn the setting off on capable hardware.
            SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value = (VRAM < 1024 || RAM < 3072);

            // Set last, so the check can still run again if anything above throws.
            sm_requirementsChecked = true;
        }
    }

    public void Update()
    {
        // Re-applied every frame, so the developer buttons follow DEVELOPER_BUILD whatever else
        // toggles them.
        m_debugPanelDevButtons.SetActive(DEVELOPER_BUILD);

        // The label is rebuilt every frame from the setting, so it stays right however the setting
        // changes.
        m_button8DirMovement.GetComponentInChildren<Text>().text = ((SettingsManager.Instance.m_gameSettings.m_8DirMovement) ? "8 dir\n movement [X]" : "8 dir\n movement [  ]");

        m_frames++;
        m_time += Time.deltaTime;

        // Averages over ten frames: for example, 10 frames taking 0.2 s in total gives 50 FPS. The
        // readout therefore refreshes every ten frames, not every frame.
        if (m_frames==10)
        {
            float fps = (float)m_frames/m_time;
            // Uses 0 when there is no current floor renderer, so the readout still works before a
            // floor is rendered.
            int characterCount = (MapEditorController.sm_instance.CurrentFloorRenderer != null) ? MapEditorController.sm_instance.CurrentFloorRenderer.m_characterRenderer.m_renderedCharacters : 0;

            if (DEVELOPER_BUILD)
            {

                m_textFPS.GetComponent<Text>().text = 
                    "FPS: " + (int)fps + 
                    "\nCharacters: " + ((Solrelix.Hospital.Instance.GetCurrentFloor() == null) ? "0" : ""+ Solrelix.Hospital.Instance.m_characters.Count + "\nAnimated characters: "+characterCount+"\nThreads: "+ThreadedJob.sm_threadCount[0]+" + "+ThreadedJob.sm_threadCount[1]);

                // In the developer layout the whole text turns red once more than 100 characters
                // are animated, and it also lists the two thread counters.
                m_textFPS.GetComponent<Text>().color = (characterCount>100) ? Color.red : Color.black;
            }
            else
            {
                // Outside developer builds, only the animated-characters line is wrapped in a
                // rich-text color tag when the count goes above 100.
                if (characterCount<=100)
                    m_textFPS.GetComponent<Text>().text = "FPS: " + (int)fps + "\nCharacters: " + ((Solrelix.Hospital.Instance.GetCurrentFloor() == null) ? "0" : "" + Solrelix.Hospital.Instance.m_characters.Count + "\nAnimated characters: "+characterCount);
                else
                    m_textFPS.GetComponent<Text>().text = "FPS: " + (int)fps + "\nCharacters: " + ((Solrelix.Hospital.Instance.GetCurrentFloor() == null) ? "0" : "" + Solrelix.Hospital.Instance.m_characters.Count + "\n<color=#ff0000>Animated characters: "+characterCount+"</color>");
            }
            // Resets the window after each readout so the next average starts fresh.
            m_frames = 0;
            m_time = 0;
            


        }

        // Passes true only to the button whose mode matches the current wall setting. A change
        // from any source is therefore reflected on the next frame.
        m_buttonTransparentWalls0.GetComponent<IconButtonController>().SetInactive(SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value==WallVisibility.CROSS_SECTION_ALWAYS,false);
        m_buttonTransparentWalls1.GetComponent<IconButtonController>().SetInactive(SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value==WallVisibility.CROSS_SECTION_AUTO,false);
        m_buttonTransparentWalls2.GetComponent<IconButtonController>().SetInactive(SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value==WallVisibility.FULLY_VISIBLE, false);


        // Both flags false shows the tools panel; otherwise the procedures and inspector panels
        // each follow their own flag.
        m_toolsPanel.SetActive(!SettingsManager.Instance.m_debugSettings.m_debugProcedures.m_value && !SettingsManager.Instance.m_debugSettings.m_debugInspector.m_value);
        m_proceduresPanel.SetActive(SettingsManager.Instance.m_debugSettings.m_debugProcedures.m_value);
        m_inspectorPanel.SetActive(SettingsManager.Instance.m_debugSettings.m_debugInspector.m_value);
    }

    /// <summary>
    /// The two memory helpers just forward the button clicks to the heap dump and heap stats
    /// writers.
    /// </summary>
    private void OnMemDump()
    {
        UnityHeapEx.HeapDump.DumpToXml();
    }

    private void OnMemStats()
    {
        UnityHeapEx.HeapStats.DumpToTxt();
    }
}
