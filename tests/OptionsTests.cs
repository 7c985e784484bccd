using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J10-J12, J17, J18, J51, J52: options, language, views and keys, driven as a player drives them
// (keys through the engine stand-in's Input, buttons through their onClick) in the title and a sandbox game.
public class OptionsTests
{
    // J17, J52: Tab, Space and F4 switch the game mode; the building view freezes the simulation.
    [Fact]
    public void KeysSwitchTheGameModeAndTheBuildingViewFreezesTime()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            // Tab: from the game to building, on its last tool category (the foundations, a floors view).
            StaffingTests.Press(KeyCode.Tab);
            Assert.Equal(ViewModes.BUILDING_FLOORS, ViewModeController.Instance.m_currentMode);
            Assert.True(BuildingPanelController.Instance.gameObject.activeInHierarchy);
            float hours = DayTime.Instance.GetDayTimeHours();
            EngineLoop.RunFrames(20);
            Assert.Equal(hours, DayTime.Instance.GetDayTimeHours());

            // Space in an editing view goes back to the game, unpaused.
            StaffingTests.Press(KeyCode.Space);
            Assert.Equal(ViewModes.GAME_WALLS, ViewModeController.Instance.m_currentMode);
            Assert.False(BuildingPanelController.Instance.gameObject.activeSelf);
            Assert.Equal(10, GameTimeController.Instance.TimeMultiplier);
            StaffingTests.Press(KeyCode.F4);
            Assert.Equal(ViewModes.LOGISTICS, ViewModeController.Instance.m_currentMode);
            StaffingTests.Press(KeyCode.Tab);
            Assert.Equal(ViewModes.GAME_WALLS, ViewModeController.Instance.m_currentMode);
            EngineLoop.RunFrames(20);
            Assert.NotEqual(hours, DayTime.Instance.GetDayTimeHours());
            Assert.Equal(0, EngineLoop.ExceptionCount);
            SandboxTests.ExitToMenu();
        });
    }

    // J52, J19: the hard-coded keys of a game: Space pauses and resumes, P and 1 pick the next and
    // the first department (1 again opens its card), F10 opens and closes the menu, M opens the management.
    [Fact]
    public void HardCodedKeysPauseSelectDepartmentsAndOpenTheMenu()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            EngineLoop.FrameStep = 0.1f;
            StaffingTests.Press(KeyCode.Space);
            Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
            StaffingTests.Press(KeyCode.Space);
            Assert.Equal(1, GameTimeController.Instance.TimeMultiplier);

            Assert.Same(Hospital.Instance.m_departments[0], Hospital.Instance.GetActiveDepartment());
            StaffingTests.Press(KeyCode.P);
            Assert.Same(Hospital.Instance.m_departments[1], Hospital.Instance.GetActiveDepartment());
            StaffingTests.Press(KeyCode.Alpha1);
            Assert.Same(Hospital.Instance.m_departments[0], Hospital.Instance.GetActiveDepartment());
            // The active department's key opens its card, in the management view.
            StaffingTests.Press(KeyCode.Alpha1);
            Assert.Equal(ViewModes.LOGISTICS, ViewModeController.Instance.m_currentMode);

            StaffingTests.Press(KeyCode.F10);
            Assert.Equal(DialogType.Options, InGameMenuController.Instance.m_activeDialogType);
            StaffingTests.Press(KeyCode.F10);
            Assert.Equal(DialogType.None, InGameMenuController.Instance.m_activeDialogType);
            // M opens the hospital management on its departments tab.
            HospitalManagementPanelController.Instance.SetTab(HospitalManagementPanelController.HospitalManagementTabs.BUDGET);
            StaffingTests.Press(KeyCode.M);
            Assert.True(HospitalManagementPanelController.Instance.gameObject.activeSelf);
            Assert.True(HospitalManagementPanelController.Instance.m_tabDepartments.activeSelf);
            Assert.Equal(0, EngineLoop.ExceptionCount);
            SandboxTests.ExitToMenu();
        });
    }

    // An input axis held for one frame, then let go.
    static void Press(string axis)
    {
        Input.SetAxis(axis, 1f);
        EngineLoop.RunFrame();
        Input.SetAxis(axis, 0f);
        EngineLoop.RunFrame();
    }

    // J18, J52: the camera axes (and the mouse) move, rotate and zoom it (zoom held within the
    // tweakable limits), the floor axes step through the floors (ground and roof here) and the wall
    // axes the wall modes.
    [Fact]
    public void AxesMoveZoomAndRotateTheCameraStepFloorsAndWalls()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            EngineLoop.FrameStep = 0.1f;
            Vector3 position = Camera.main.transform.position;
            Input.SetAxis("Horizontal", 1f);
            EngineLoop.RunFrames(2);
            Input.SetAxis("Horizontal", 0f);
            Assert.True(Camera.main.transform.position.x > position.x);
            // A middle-button drag pulls the view along; with edge scrolling on, the cursor at the
            // screen's left edge scrolls it left.
            Input.SetMousePosition(new Vector3(500f, 500f, 0f));
            EngineLoop.RunFrame();
            position = Camera.main.transform.position;
            Input.SetMouseButton(2, true);
            EngineLoop.RunFrame();
            Input.SetMousePosition(new Vector3(400f, 500f, 0f));
            EngineLoop.RunFrame();
            Input.SetMouseButton(2, false);
            Assert.True(Camera.main.transform.position.x > position.x);
            position = Camera.main.transform.position;
            SettingsManager.Instance.m_viewSettings.m_edgeScrolling.m_value = true;
            Input.SetMousePosition(new Vector3(0f, Screen.height / 2, 0f));
            EngineLoop.RunFrames(2);
            SettingsManager.Instance.m_viewSettings.m_edgeScrolling.m_value = false;
            Assert.True(Camera.main.transform.position.x < position.x);
            for (int i = 0; i < 20; i++)
                Press("Zoom out");
            Assert.Equal(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_VIEW_SIZE").Value, Camera.main.orthographicSize);
            for (int i = 0; i < 20; i++)
                Press("Zoom in");
            Assert.Equal(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MIN_VIEW_SIZE").Value, Camera.main.orthographicSize);
            Direction rotation = Hospital.Instance.m_state.m_rotation;
            Press("Rotate view (cw)");
            Assert.Equal(MapEditorController.RotateDirection90CW(rotation), Hospital.Instance.m_state.m_rotation);

            Assert.Equal(2, Hospital.Instance.m_floors.Count);
            Press("Floor up");
            Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
            Press("Floor up");
            Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
            Press("Floor down");
            Assert.Equal(0, Hospital.Instance.m_currentFloorIndex);

            Press("Walls up");
            Assert.Equal(WallVisibility.FULLY_VISIBLE, SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value);
            Press("Walls down");
            Press("Walls down");
            Assert.Equal(WallVisibility.CROSS_SECTION_ALWAYS, SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value);
            Assert.Equal(0, EngineLoop.ExceptionCount);
            SandboxTests.ExitToMenu();
        });
    }

    // A run of the game in its own AppDomain (a process of its own: its own database, read on the
    // title's first visit) on the folder's copy of StreamingAssets and its persistent data: two runs
    // on one folder are a restart. A failure, or a log holding an exception, comes back as text.
    static void RunGame(string root, CrossAppDomainDelegate body)
    {
        AppDomainSetup setup = new AppDomainSetup();
        setup.ApplicationBase = Path.GetDirectoryName(new Uri(typeof(OptionsTests).Assembly.CodeBase).LocalPath);
        AppDomain domain = AppDomain.CreateDomain("OptionsTests", null, setup);
        try
        {
            domain.SetData("root", root);
            domain.SetData("body", body);
            domain.DoCallBack(RunInDomain);
            string failure = (string)domain.GetData("failure");
            Assert.True(failure == null, failure);
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    static void RunInDomain()
    {
        string root = (string)AppDomain.CurrentDomain.GetData("root");
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Console.SetError(log);
        try
        {
            EngineLoop.Reset();
            Application.streamingAssetsPath = Path.Combine(root, "StreamingAssets");
            Application.persistentDataPath = Path.Combine(root, "PersistentData");
            Player.RegisterScenes();
            EngineLoop.LoadScene("title_screen");
            EngineLoop.RunFrames(2);
            ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))();
            Assert.DoesNotContain("Exception", log.ToString());
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("failure", e + "\n" + log);
        }
    }

    // A temp folder with a copy of the shipped StreamingAssets and the given extra database file (if any).
    static string CopyOfStreamingAssets(string file, string records)
    {
        string root = Path.Combine(Path.GetTempPath(), "options-test-" + Guid.NewGuid().ToString("N"));
        Player.SetFolders(new[] { "--persistent-data", Path.Combine(root, "PersistentData") });
        foreach (string path in Directory.GetFiles(Application.streamingAssetsPath, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(root, "StreamingAssets", path.Substring(Application.streamingAssetsPath.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(path, copy);
        }
        Directory.CreateDirectory(Path.Combine(root, "StreamingAssets", "Addons"));
        if (file != null)
            File.WriteAllText(Path.Combine(root, "StreamingAssets", "Database", file), "<Database>" + records + "</Database>");
        return root;
    }

    static T Find<T>() where T : UnityEngine.Object
    {
        return (T)UnityEngine.Object.FindObjectsOfType(typeof(T))[0];
    }

    // The title's New game, its Sandbox tab, Start (in the run's own folders, unlike SandboxTests.OpenSandboxChooser).
    static void StartSandbox()
    {
        TitleScreenMenuController menu = Find<TitleScreenMenuController>();
        menu.m_newGameButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        menu.m_newGameScreen.GetComponent<TitleScreenNewGameController>().m_sandboxButton.GetComponent<Button>().onClick.Invoke();
        SandboxTests.StartAndLoad(menu.m_newGameScreen.GetComponent<TitleScreenNewGameController>());
    }

    static string TexturesLabel()
    {
        return Find<TitleScreenController>().m_hiresTexturesButton.GetComponentInChildren<Text>().text;
    }

    // J10: the title's language panel lists the languages of the string tables (a hover shows their
    // contributors); a language's button switches the title's texts (keys it lacks fall back to
    // English, keys no table holds are marked) and the choice is the profile's language after a restart.
    [Fact]
    public void LanguageChosenOnTheTitleSwitchesTextsAndStaysAfterARestart()
    {
        string root = CopyOfStreamingAssets("Lang.xml", "<GameDBStringTable ID=\"STRINGS_DE_TEST\"><LanguageCode>de</LanguageCode>"
            + "<LanguageNameLocalized>Deutsch</LanguageNameLocalized><Contributors><Name>Tester</Name></Contributors><LocalizedStrings>"
            + "<GameDBLocalizedString><LocID>TEXTURES_HI_RES</LocID><Text>Texturen hoch</Text></GameDBLocalizedString>"
            + "<GameDBLocalizedString><LocID>TEXTURES_LO_RES</LocID><Text>Texturen niedrig</Text></GameDBLocalizedString>"
            + "</LocalizedStrings></GameDBStringTable>");
        try
        {
            RunGame(root, () =>
            {
                Assert.Contains(TexturesLabel(), new[] { "High-res textures", "Low-res textures" });
                TitleScreenLanguagePanelController panel = Find<TitleScreenLanguagePanelController>();
                Assert.Equal(new[] { "de", "en" }, panel.m_languageButtons.Keys.OrderBy(k => k));
                Assert.Equal("Deutsch", panel.m_languageButtons["de"].GetComponentInChildren<Text>().text);
                // The pointer resting on a language's button (as the engine's event system tells it)
                // shows its contributors.
                panel.m_languageButtons["de"].GetComponent<HoverTooltipDelay>().OnPointerEnter(null);
                EngineLoop.RunFrames(20);
                Assert.Equal("Deutsch\n\nTester\n", panel.m_tooltip.GetComponentInChildren<Text>().text);
                panel.m_languageButtons["de"].GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.StartsWith("Texturen", TexturesLabel());
                Assert.Equal("Loading", StringTable.GetInstance().GetLocalizedText("LOADING_V2"));
                Assert.Equal("!LOC! NO_SUCH_TEXT", StringTable.GetInstance().GetLocalizedText("NO_SUCH_TEXT"));
            });
            RunGame(root, () =>
            {
                Assert.Equal("de", PlayerProfile.Instance.GetCurrentLanguage());
                Assert.StartsWith("Texturen", TexturesLabel());
            });
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    // J51: Esc opens the pause menu on the options, a row per visible flag; a row's click toggles its
    // flag and a slider's click sets its value, each saved; a notification's row steps its level (LOG to
    // NONE) and its colour (to a second colour in the test's copy of the data). After a restart the
    // title's SettingsManager load and the profile read them back.
    [Fact]
    public void OptionsChangedInGameAreReadBackAfterARestart()
    {
        string root = CopyOfStreamingAssets("Colour.xml", "<GameDBNotificationColor ID=\"NOTIF_COLOR_TEST\"><ColorText><R>1</R><G>0</G><B>0</B></ColorText></GameDBNotificationColor>"
            + "<GameDBStringTable ID=\"STRINGS_EN_TEST\"><LanguageCode>en</LanguageCode><LocalizedStrings><GameDBLocalizedString><LocID>NOTIF_COLOR_TEST</LocID><Text>Red</Text></GameDBLocalizedString></LocalizedStrings></GameDBStringTable>");
        try
        {
            RunGame(root, () =>
            {
                StartSandbox();
                StaffingTests.Press(KeyCode.Escape);
                Assert.Equal(DialogType.Options, InGameMenuController.Instance.m_activeDialogType);
                OptionsController options = InGameMenuController.Instance.m_optionsPanel.GetComponent<OptionsController>();
                Assert.True(options.gameObject.activeInHierarchy);
                Assert.Equal(SettingsManager.GetCount(SettingsManager.Instance.m_gameSettings.m_allBoolFlags) + SettingsManager.GetCount(SettingsManager.Instance.m_viewSettings.m_allBoolFlags),
                    options.m_boolPanels.Count);
                BoolFlagPanel blood = options.m_boolPanels.Single(p => p.m_flag.m_name == "OPTIONS_SHOW_BLOOD");
                Assert.True(blood.m_flag.m_value);
                blood.m_boolFlagPanelButton.GetComponentInChildren<Button>().onClick.Invoke();
                SliderPanel music = options.m_sliderPanels.Single(p => p.m_flag.m_name == "OPTIONS_VOLUME_MUSIC");
                // A click at 30 units right of the gauge's centre: 0.8 of the way (in steps of 0.05).
                Input.SetMousePosition(music.m_boolFlagPanelButton.GetComponent<RectTransform>().position + new Vector3(30f, 0f, 0f));
                music.m_boolFlagPanelButton.GetComponentInChildren<Button>().onClick.Invoke();
                Assert.Equal(0.8f, music.m_flag.m_value);
                MessageLevelPanel open = options.GetComponentInChildren<OptionsMessagesController>().m_messagePanels.Single(p => p.m_messageID == "NOTIF_HOSPITAL_OPEN");
                open.m_boolFlagPanelButton.GetComponent<Button>().onClick.Invoke();
                Assert.Equal(NotificationLevel.NONE, PlayerProfile.Instance.GetNotificationLevel("NOTIF_HOSPITAL_OPEN"));
                // The pause menu's bulk button puts the levels back to their defaults; the row again.
                InGameMenuController.Instance.m_buttonRestoreNotificationsToDefaults.GetComponent<Button>().onClick.Invoke();
                Assert.Equal(NotificationLevel.LOG, PlayerProfile.Instance.GetNotificationLevel("NOTIF_HOSPITAL_OPEN"));
                open.m_boolFlagPanelButton.GetComponent<Button>().onClick.Invoke();
                open.m_panelGameObject.GetComponentInChildren<OptionsMessageLevelController>().m_buttonMessageLevel.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.Equal("Red", open.m_colorLevelText.GetComponent<Text>().text);
                StaffingTests.Press(KeyCode.Escape);
                Assert.Equal(DialogType.None, InGameMenuController.Instance.m_activeDialogType);
                SandboxTests.ExitToMenu();
            });
            RunGame(root, () =>
            {
                Assert.False(SettingsManager.Instance.m_viewSettings.m_showBlood.m_value);
                Assert.Equal(0.8f, SettingsManager.Instance.m_soundSettings.m_volumeMusic.m_value);
                Assert.Equal(NotificationLevel.NONE, PlayerProfile.Instance.GetNotificationLevel("NOTIF_HOSPITAL_OPEN"));
                Assert.Equal("NOTIF_COLOR_TEST", PlayerProfile.Instance.GetNotificationColorLevel("NOTIF_HOSPITAL_OPEN").DatabaseID.ToString());
            });
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    // J12: the title's textures button toggles low-res textures (saved); a game's texture load then
    // halves an atlas that is not a tile atlas; after a restart the title shows the saved choice and
    // toggled back to high-res the atlas loads at its size.
    [Fact]
    public void TexturesToggledOnTheTitleChangeHowAnAtlasLoads()
    {
        string root = CopyOfStreamingAssets("Atlas.xml", "<GameDBAsset ID=\"ASSET_TEX_TEST_ATLAS\"><Type>TEXTURE</Type><File>Textures/test_atlas.png</File></GameDBAsset>");
        File.Copy(Path.Combine(root, "StreamingAssets", "AnimatedModels", "Textures", "character.png"), Path.Combine(root, "StreamingAssets", "Textures", "test_atlas.png"));
        try
        {
            RunGame(root, () =>
            {
                Button toggle = Find<TitleScreenController>().m_hiresTexturesButton.GetComponent<Button>();
                if (!SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value)
                    toggle.onClick.Invoke();
                Assert.Equal("Low-res textures", TexturesLabel());
                StartSandbox();
                Assert.Equal(16, StreamingAssetManager.GetInstance().m_textureAssets["ASSET_TEX_TEST_ATLAS"].width);
                SandboxTests.ExitToMenu();
                EngineLoop.RunFrame();
                Find<TitleScreenController>().m_hiresTexturesButton.GetComponent<Button>().onClick.Invoke();
                Assert.Equal("High-res textures", TexturesLabel());
            });
            RunGame(root, () =>
            {
                Assert.Equal("High-res textures", TexturesLabel());
                StartSandbox();
                Assert.Equal(32, StreamingAssetManager.GetInstance().m_textureAssets["ASSET_TEX_TEST_ATLAS"].width);
                SandboxTests.ExitToMenu();
            });
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    // J11: the title's Options button opens the notification presets: all to the log, their default
    // levels, all grey, their default colours (each saved), Escape closes it; Credits opens the
    // credits, the up arrow scrolls them back up and Back closes them. On a notification that pops up
    // in its own colour (in the test's copy of the data).
    [Fact]
    public void TitleOptionsSetNotificationPresetsAndCreditsScroll()
    {
        string root = CopyOfStreamingAssets("Notif.xml", "<GameDBNotificationColor ID=\"NOTIF_COLOR_TEST\"><ColorText><R>1</R><G>0</G><B>0</B></ColorText></GameDBNotificationColor>"
            + "<GameDBNotification ID=\"NOTIF_TEST\"><TextLocID>NOTIF_TEST</TextLocID><DefaultMessageLevel>POPUP</DefaultMessageLevel><DefaultColorRef>NOTIF_COLOR_TEST</DefaultColorRef></GameDBNotification>");
        try
        {
            RunGame(root, () =>
            {
                TitleScreenMenuController menu = Find<TitleScreenMenuController>();
                PlayerProfile profile = PlayerProfile.Instance;
                menu.m_optionsButton.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                TitleScreenOptionsController options = menu.m_optionsScreen.GetComponent<TitleScreenOptionsController>();
                Assert.True(options.gameObject.activeInHierarchy);
                options.m_buttonAllNotificationsLog.GetComponent<Button>().onClick.Invoke();
                Assert.Equal(NotificationLevel.LOG, profile.GetNotificationLevel("NOTIF_TEST"));
                Assert.Equal("LOG", PlayerPrefs.GetString("NOTIF_TEST"));
                options.m_buttonRestoreNotificationsToDefaults.GetComponent<Button>().onClick.Invoke();
                Assert.Equal(NotificationLevel.POPUP, profile.GetNotificationLevel("NOTIF_TEST"));
                options.m_buttonAllNotificationsGray.GetComponent<Button>().onClick.Invoke();
                Assert.Equal("NOTIF_COLOR_DEFAULT", profile.GetNotificationColorLevel("NOTIF_TEST").DatabaseID.ToString());
                Assert.Equal("NOTIF_COLOR_DEFAULT", PlayerPrefs.GetString("NOTIF_TESTColor"));
                options.m_buttonRestoreNotificationColorsToDefaults.GetComponent<Button>().onClick.Invoke();
                Assert.Equal("NOTIF_COLOR_TEST", profile.GetNotificationColorLevel("NOTIF_TEST").DatabaseID.ToString());
                StaffingTests.Press(KeyCode.Escape);
                Assert.False(options.gameObject.activeSelf);

                menu.m_creditsButton.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                CreditsController credits = menu.m_creditsScreen.GetComponent<CreditsController>();
                Scrollbar bar = credits.m_credits.GetComponentInChildren<Scrollbar>();
                Assert.True(bar.value < 1f);
                float value = bar.value;
                Input.SetKey(KeyCode.UpArrow, true);
                EngineLoop.RunFrames(3);
                Input.SetKey(KeyCode.UpArrow, false);
                Assert.True(bar.value > value);
                credits.m_buttonBack.GetComponent<Button>().onClick.Invoke();
                Assert.False(credits.gameObject.activeSelf);
            });
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
