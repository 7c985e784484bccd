/*
 * Drives the game's save, load, autosave, scenario and new-map flows end to end. It invokes the
 * same buttons a player would press, steps the engine loop frame by frame, and then checks the
 * files under the persistent data folder and the live hospital state. Each Fact hands a static
 * scenario method to SandboxTests.RunLogged. A scenario starts a game, either through the sandbox
 * chooser or as a staffed clinic, then acts through the pause menu or the title menu. Most
 * scenarios end with SandboxTests.ExitToMenu so the next one begins at the title. Static state
 * that would carry over is put back: the autosave setting in a finally block, and
 * Database.sm_loadErrors by clearing it.
 */
using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J46-J50, J09, J07: saves, autosaves, loads, scenarios and new maps of a sandbox game, through the
// pause menu and the title screen.
public class SavesTests
{
    /// <summary>
    /// Every save and autosave the tests make is expected in this folder, and the tests list, read
    /// and rewrite the files there directly.
    /// </summary>
    static string MapsPath { get { return Path.Combine(Application.persistentDataPath, "maps"); } }

    // A staffed clinic run until a patient received at the reception waits for the doctor or is
    // seen by him.
    static void StartWithPatient()
    {
        Entity doctor;
        // Only the clinic this sets up is needed; the doctor handed back through the out parameter
        // is not used here.
        PatientVisitTests.StartWithClinic(out doctor);
        // Each simulated frame advances 0.1 of frame time, and together with the fastest game
        // speed this decides how many of the 3000 allowed frames the patient needs to reach the
        // doctor.
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        // Any one of these four states counts as the patient being past reception, which ends the
        // wait.
        PatientState[] inside = { PatientState.WaitingSitting, PatientState.WaitingBeingCalled, PatientState.GoingToDoctor, PatientState.BeingExamined };
        // The null check skips characters without a BehaviorPatient before their state is read;
        // the wait gives up after 3000 frames and the assert then fails.
        Assert.True(EngineLoop.RunUntil(() => Hospital.Instance.m_characters.Any(c => c.GetComponent<BehaviorPatient>() != null
            && inside.Contains(c.GetComponent<BehaviorPatient>().m_state.m_patientState)), 3000));
    }

    // The pause menu's Save: the screenshot, the name dialog on the next frame, the name typed, Enter.
    static void SaveFromPauseMenu(string name)
    {
        InGameMenuController menu = InGameMenuController.Instance;
        // The click only starts the save; the save dialog becomes the active one on a later frame,
        // so up to 5 frames are allowed for it.
        menu.m_saveButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => menu.m_activeDialogType == DialogType.Save, 5));
        // The name is written straight into the panel's input field, with no keystrokes, and the
        // panel reads it when Enter confirms.
        menu.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_limitedTextField.GetComponent<InputField>().text = name;
        // Return is held down for exactly one frame, which the panel sees as a single press. It is
        // then released and one more frame runs before the caller continues.
        Input.SetKey(KeyCode.Return, true);
        EngineLoop.RunFrame();
        Input.SetKey(KeyCode.Return, false);
        EngineLoop.RunFrame();
    }

    [Fact]
    public void AHospitalSavedFromThePauseMenuLoadsBackTheSame()
    {
        // The scenario methods below do all the acting and asserting; each Fact only passes its
        // method to RunLogged.
        SandboxTests.RunLogged(SaveAndLoad);
    }

    // A name ending in xml saves the plain XML, which loads back as it is.
    [Fact]
    public void ASaveNamedXmlIsPlainXmlAndLoads()
    {
        SandboxTests.RunLogged(PlainXmlSave);
    }

    static void PlainXmlSave()
    {
        // StartAndLoad starts a sandbox game from the chooser that OpenSandboxChooser returns.
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        // This spend happens before the save, so the recorded balance is the one the save holds.
        Hospital.Instance.Spend(1000, ExpenseCategory.BUILDING);
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        SaveFromPauseMenu("plain.xml");
        // A name ending in .xml is stored under exactly that name, with no .zip added, and its
        // content begins with the XML declaration.
        Assert.StartsWith("<?xml", File.ReadAllText(Path.Combine(MapsPath, "plain.xml")));
        // No zip is written alongside the plain file.
        Assert.Empty(Directory.GetFiles(MapsPath, "*.zip"));
        InGameMenuController menu = InGameMenuController.Instance;
        menu.m_loadButton.GetComponent<Button>().onClick.Invoke();
        SaveLoadPanelController panel = menu.m_activeDialogPanel.GetComponent<SaveLoadPanelController>();
        // The load panel lists the file by its full name, and it is the only save in the folder.
        Assert.Equal(new[] { "plain.xml" }, Listed(panel));
        // This spend after the save lowers the live balance, so only a real load can bring it
        // back. For example, with a saved balance B, the live balance is B - 1000 here and must be
        // B again after the load.
        Hospital.Instance.Spend(1000, ExpenseCategory.BUILDING);
        panel.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        // Four frames are run after confirming so the load has finished before the balance is
        // read.
        EngineLoop.RunFrames(4);
        Assert.Equal(balance, Hospital.Instance.m_state.m_budget.m_currentBalance);
        // The exception count covers every frame run in this scenario and must still be zero.
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // What a player sees of the hospital: floors, rooms, characters (where they stand, what a patient
    // is doing), the balance, the day and hour.
    static string Snapshot()
    {
        Hospital hospital = Hospital.Instance;
        // The order of the lines built here does not matter, because all of them are sorted before
        // joining.
        var lines = new System.Collections.Generic.List<string> { "floors " + hospital.m_floors.Count,
            "balance " + hospital.m_state.m_budget.m_currentBalance, "day " + DayTime.Instance.GetDay() + " " + DayTime.Instance.GetDayTimeHours() };
        foreach (Floor floor in hospital.m_floors)
            lines.AddRange(floor.m_rooms.Select(r => "room " + r.m_roomPersistentData.m_roomType.Entry.DatabaseID));
        foreach (Entity c in hospital.m_characters)
        {
            BehaviorPatient patient = c.GetComponent<BehaviorPatient>();
            // Every character gets its ID and position; only patients also get their state, and
            // the others get no suffix.
            lines.Add("character " + c.GetEntityID() + " " + c.GetComponent<WalkComponent>().m_state.m_currentPosition + (patient == null ? "" : " " + patient.m_state.m_patientState));
        }
        // An ordinal sort makes the snapshot independent of the order in which floors, rooms and
        // characters are enumerated. A loaded hospital that rebuilds its lists in a different
        // order still compares equal.
        lines.Sort(StringComparer.Ordinal);
        return string.Join("\n", lines);
    }

    static void SaveAndLoad()
    {
        StartWithPatient();
        GameTimeController.Instance.OnSpacePressed();
        // The snapshot and the hour are taken after Space and before the save, and the load must
        // reproduce this exact snapshot. Any change to the game between here and the save would
        // make the comparison fail.
        string saved = Snapshot();
        float hour = DayTime.Instance.GetDayTimeHours();
        SaveFromPauseMenu("clinic");
        // A name with no extension is saved as a zip.
        Assert.True(File.Exists(Path.Combine(MapsPath, "clinic.zip")));
        // Lowering the balance after the save means the equal snapshot below can only come from
        // the load replacing the state.
        Hospital.Instance.Spend(1000, ExpenseCategory.BUILDING);

        // The pause menu's Load: the list selects the newest save, OK loads it over three frames.
        InGameMenuController menu = InGameMenuController.Instance;
        menu.m_loadButton.GetComponent<Button>().onClick.Invoke();
        SaveLoadPanelController panel = menu.m_activeDialogPanel.GetComponent<SaveLoadPanelController>();
        // The field holds the newest save, here the only one, with its .zip extension.
        Assert.Equal("clinic.zip", panel.m_limitedTextField.GetComponent<InputField>().text);
        panel.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(4);
        // Showing the main game scene's name confirms that the game, and not the title, is running
        // after the load.
        Assert.Equal("main_scene_default", EngineLoop.CurrentScene);
        Assert.Equal(saved, Snapshot());

        // The loaded game runs on.
        GameTimeController.Instance.OnGameSpeedFastest();
        EngineLoop.RunFrames(100);
        // The hour must go past the one recorded before the save, which shows the clock advances
        // after loading.
        Assert.True(DayTime.Instance.GetDayTimeHours() > hour);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void TheGameAutosavesOnTheHour()
    {
        SandboxTests.RunLogged(Autosave);
    }

    // With the option to autosave every hour (else at 8 and 20 o'clock): the save is announced, made
    // two frames later, before the hour turns, under the hour's name, and announced again.
    static void Autosave()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        // The setting is shared state, so the finally block switches it off again even when an
        // assertion fails.
        SettingsManager.Instance.m_gameSettings.m_autosaveEveryHour.m_value = true;
        try
        {
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            // The maps folder may not exist before the first save, so the wait checks that it
            // exists before listing it, for up to 1000 frames.
            Assert.True(EngineLoop.RunUntil(() => Directory.Exists(MapsPath) && Directory.GetFiles(MapsPath).Length > 0, 1000));
            // Single fails unless the autosave produced exactly one file.
            string file = Path.GetFileName(Directory.GetFiles(MapsPath).Single());
            Assert.Matches("^autosave_H[0-9][0-9].zip$", file);
            // "autosave_H" is 10 characters long, so characters 10 and 11 are the hour. The file
            // is named for the coming hour, one more than the current whole hour. For example,
            // autosave_H09.zip is written while the clock still reads 8 point something.
            Assert.Equal(int.Parse(file.Substring(10, 2)) - 1, (int)DayTime.Instance.GetDayTimeHours());
            // Only notification IDs starting with NOTIF_AUTOSAVE are kept, and there must be
            // exactly these two, in this order.
            Assert.Equal(new[] { "NOTIF_AUTOSAVE_IN_PROGRESS", "NOTIF_AUTOSAVE_CREATED" },
                NotificationManager.GetInstance().m_messages.Select(m => m.m_textLocID).Where(id => id.StartsWith("NOTIF_AUTOSAVE")).ToArray());
        }
        finally
        {
            SettingsManager.Instance.m_gameSettings.m_autosaveEveryHour.m_value = false;
        }
        SandboxTests.ExitToMenu();
    }

    static TitleScreenMenuController TitleMenu()
    {
        // The first controller found is taken, and the title scene is expected to have one.
        return (TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0];
    }

    static string[] Listed(SaveLoadPanelController panel)
    {
        // The names are returned in the order the buttons are shown, so callers can check how the
        // list is sorted.
        return panel.GetComponentInChildren<FileList>().m_buttons.Select(b => b.GetComponent<FilePanelController>().m_textName.GetComponent<Text>().text).ToArray();
    }

    [Fact]
    public void SavesAreListedShownDeletedAndLoadedFromTheTitle()
    {
        SandboxTests.RunLogged(LoadFromTheTitle);
    }

    static void LoadFromTheTitle()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        SaveFromPauseMenu("older");
        // Moving the write time an hour back makes "older" sort as older than "b-newer", however
        // quickly the two saves follow each other.
        File.SetLastWriteTimeUtc(Path.Combine(MapsPath, "older.zip"), DateTime.UtcNow.AddHours(-1));
        Hospital.Instance.Spend(1000, ExpenseCategory.BUILDING);
        // The balance is read after the spend, so it is what b-newer holds, while older holds
        // balance + 1000. For example, if older was saved at 5000, balance and b-newer are 4000.
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        SaveFromPauseMenu("b-newer");
        SandboxTests.ExitToMenu();
        EngineLoop.RunFrame();
        // The older save names an addon that is not installed.
        using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(Path.Combine(MapsPath, "older.zip")))
        {
            // Replacing SaveInfo.xml changes only what the panel shows about the save: an addon
            // that is not installed, day 1, and the balance that older really holds.
            zip.UpdateEntry("SaveInfo.xml", "<GameSaveMetadata><InstalledAddons>ADDON_GONE</InstalledAddons><TimeDay>1</TimeDay><BudgetBalance>" + (balance + 1000) + "</BudgetBalance></GameSaveMetadata>");
            zip.Save();
        }
        // Saving the zip updated its write time, so it is moved back again to keep older sorted
        // second.
        File.SetLastWriteTimeUtc(Path.Combine(MapsPath, "older.zip"), DateTime.UtcNow.AddHours(-1));

        // The title's Load: the saves newest first, the first selected and its day and balance shown.
        TitleScreenMenuController menu = TitleMenu();
        menu.m_loadButton.GetComponent<Button>().onClick.Invoke();
        SaveLoadPanelController panel = menu.m_loadScreen.GetComponent<SaveLoadPanelController>();
        // The default order is newest first by write time.
        Assert.Equal(new[] { "b-newer.zip", "older.zip" }, Listed(panel));
        Assert.Equal("b-newer.zip", panel.m_limitedTextField.GetComponent<InputField>().text);
        // The info shown belongs to the selected save, b-newer, so its balance has no extra 1000.
        Assert.Equal("Balance: " + balance, panel.m_saveInfoTextBudget.GetComponent<Text>().text);
        Assert.StartsWith("Day 1, ", panel.m_saveInfoTextTime.GetComponent<Text>().text);
        Assert.True(panel.m_saveInfoPanel.activeSelf);
        panel.m_buttonSortName.GetComponentInChildren<Button>().onClick.Invoke();
        // "b-newer" comes before "older" in both orders, so after the name sort this only confirms
        // that both saves are still listed.
        Assert.Equal(new[] { "b-newer.zip", "older.zip" }.OrderBy(n => n, StringComparer.Ordinal), Listed(panel));

        // Closed and opened again, the panel deletes the chosen save once.
        panel.m_buttonClose.GetComponent<Button>().onClick.Invoke();
        menu.m_loadButton.GetComponent<Button>().onClick.Invoke();
        // Reopening the panel selects the newest save again, and that is the one the delete below
        // removes.
        Assert.Equal("b-newer.zip", panel.m_limitedTextField.GetComponent<InputField>().text);

        // Delete the newer one, after the question.
        panel.m_buttonDelete.GetComponent<Button>().onClick.Invoke();
        // Delete only opens the question panel; the file stays until the panel's confirm is
        // pressed.
        Assert.True(panel.m_panelDelete.activeSelf);
        panel.m_panelDeleteButtonConfirm.GetComponent<Button>().onClick.Invoke();
        Assert.False(File.Exists(Path.Combine(MapsPath, "b-newer.zip")));
        // The list updates in place, without reopening the panel.
        Assert.Equal(new[] { "older.zip" }, Listed(panel));

        // Choose the older one: its missing addon is named, the first confirm only tries the load,
        // the second loads it.
        panel.GetComponentInChildren<FileList>().m_buttons[0].GetComponent<Button>().onClick.Invoke();
        Assert.Contains(">ADDON_GONE (not installed)<", panel.m_saveInfoTextAddons.GetComponent<Text>().text);
        // When an addon is missing, the confirm button reads Check save instead of Load.
        Assert.Equal("Check save", panel.m_buttonConfirm.GetComponentInChildren<Text>().text);
        panel.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        // After the first confirm and one frame, the game is still on the title, and the button
        // has changed to Load.
        Assert.Equal("title_screen", EngineLoop.CurrentScene);
        Assert.Equal("Load", panel.m_buttonConfirm.GetComponentInChildren<Text>().text);
        panel.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal("main_scene_default", EngineLoop.CurrentScene);
        // The wait lasts until the loading tip is hidden, up to 100 frames, before any state is
        // read.
        Assert.True(EngineLoop.RunUntil(() => !LoadingTipController.Instance.m_loadingTip.activeSelf, 100));
        // The loaded hospital has older's balance, which is 1000 above b-newer's.
        Assert.Equal(balance + 1000, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Assert.Null(PlayerProfile.Instance.m_currentSave);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void ASaveNamingARecordNotInTheDataReturnsToTheTitleWithTheError()
    {
        SandboxTests.RunLogged(FailedLoad);
    }

    static void FailedLoad()
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
        SaveFromPauseMenu("clinic");
        SandboxTests.ExitToMenu();
        EngineLoop.RunFrame();
        string zipPath = Path.Combine(MapsPath, "clinic.zip");
        using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipPath))
        {
            // Inside the save zip, the game itself is stored as an XML entry named after the save.
            StreamReader reader = new StreamReader(zip["clinic.xml"].OpenReader());
            string xml = reader.ReadToEnd();
            // The reader is disposed before the same zip entry is replaced.
            reader.Dispose();
            // Every ROOM_TYPE_WAITING reference becomes an ID the database does not have, so the
            // load fails on those records.
            zip.UpdateEntry("clinic.xml", xml.Replace("ROOM_TYPE_WAITING", "ROOM_TYPE_GONE"));
            zip.Save();
        }

        TitleScreenMenuController menu = TitleMenu();
        menu.m_loadButton.GetComponent<Button>().onClick.Invoke();
        // Confirm loads the save the panel has preselected, and it is the only one.
        menu.m_loadScreen.GetComponent<SaveLoadPanelController>().m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        // A failing load first enters the game scene, and then goes back to the title within 100
        // frames.
        Assert.Equal("main_scene_default", EngineLoop.CurrentScene);
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.CurrentScene == "title_screen", 100));
        EngineLoop.RunFrame();
        TitleScreenController title = (TitleScreenController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenController))[0];
        // The title shows the load error under this heading, with the missing ID named.
        Assert.Contains("ERRORS LOADING LAST SAVE:\n\nInvalid Database Entry ID: ROOM_TYPE_GONE", title.m_modErrorText.GetComponent<Text>().text);
        // The save's XML taken out of the zip is not left beside it.
        Assert.False(File.Exists(Path.Combine(MapsPath, "clinic.xml")));
        // sm_loadErrors is static, so clearing it keeps this error out of later tests.
        Database.sm_loadErrors.Clear();
    }

    static TitleScreenNewGameController OpenScenariosTab()
    {
        TitleScreenMenuController menu = TitleMenu();
        menu.m_newGameButton.GetComponent<Button>().onClick.Invoke();
        // The new-game screen needs one frame after the click before its tab buttons are used.
        EngineLoop.RunFrame();
        TitleScreenNewGameController chooser = menu.m_newGameScreen.GetComponent<TitleScreenNewGameController>();
        chooser.m_scenariosButton.GetComponent<Button>().onClick.Invoke();
        return chooser;
    }

    [Fact]
    public void AScenarioCreatedInGameIsListedOnTheTitleAndPlays()
    {
        SandboxTests.RunLogged(CreateAndPlayScenario);
    }

    static void CreateAndPlayScenario()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        InGameMenuController menu = InGameMenuController.Instance;
        menu.m_createScenarioButton.GetComponent<Button>().onClick.Invoke();
        // The dialog becomes active within 5 frames, and one more frame runs before its fields are
        // filled.
        Assert.True(EngineLoop.RunUntil(() => menu.m_activeDialogType == DialogType.CreateScenario, 5));
        CreateScenarioController dialog = menu.m_activeDialogPanel.GetComponent<CreateScenarioController>();
        EngineLoop.RunFrame();
        // The folder text becomes a directory under Scenarios, as the path built below shows.
        dialog.m_textFieldFolder.GetComponentInChildren<InputField>().text = "lot";
        dialog.m_textFieldName.GetComponentInChildren<InputField>().text = "An empty lot";
        dialog.m_textFieldDescription.GetComponentInChildren<InputField>().text = "By a road.";
        dialog.m_createScenarioButton.GetComponent<Button>().onClick.Invoke();
        string folder = Path.Combine(Application.persistentDataPath, "Scenarios", "lot");
        // Creating the scenario writes exactly these three files, compared in ordinal order.
        Assert.Equal(new[] { "Scenario.zip", "ScenarioInfo.xml", "preview.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        SandboxTests.ExitToMenu();
        EngineLoop.RunFrame();

        // The Scenarios tab lists it with its size and description; played with free building.
        TitleScreenNewGameController chooser = OpenScenariosTab();
        MapList list = chooser.GetComponentInChildren<MapList>();
        // The new scenario is the only one, so exactly one row is expected.
        Assert.Equal(1, list.GetButtonCount());
        MapPanelController row = list.GetComponentsInChildren<MapPanelController>().Single();
        Assert.Equal("An empty lot", row.m_textName.GetComponent<Text>().text);
        // The size text comes from the width and the height, which are those of the sandbox lot.
        Assert.Equal("96 x 96", row.m_textInfo.GetComponent<Text>().text);
        // The description panel shows the name, a blank line, and then the description.
        Assert.Equal("An empty lot\n\nBy a road.", chooser.m_textLevelDescription.GetComponentInChildren<Text>().text);
        chooser.m_configurationFreeBuildingButton.GetComponentInChildren<Button>().onClick.Invoke();
        SandboxTests.StartAndLoad(chooser);
        // A scenario started from this tab is not kept as the profile's current scenario. It is
        // started with free building on and with the balance it was created with.
        Assert.Null(PlayerProfile.Instance.m_currentScenario);
        Assert.True(Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding);
        Assert.Equal(balance, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Assert.Equal(96, Hospital.Instance.GetGroundFloor().m_size.m_x);
        // The Scenario.xml taken out of the zip for the load is not left in the folder.
        Assert.False(File.Exists(Path.Combine(folder, "Scenario.xml")));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AScenarioZipWithAnEntryOutsideItsFolderIsRefused()
    {
        SandboxTests.RunLogged(RefuseEscapingZip);
    }

    static void RefuseEscapingZip()
    {
        SandboxTests.OpenSandboxChooser();
        string scenarios = Path.Combine(Application.persistentDataPath, "Scenarios");
        string folder = Path.Combine(scenarios, "bad");
        Directory.CreateDirectory(folder);
        // A minimal info file with a name and a size is enough for the scenario to be listed.
        File.WriteAllText(Path.Combine(folder, "ScenarioInfo.xml"), "<UserCreatedScenario><Name>Bad</Name><Width>96</Width><Height>96</Height></UserCreatedScenario>");
        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
        {
            // The shipped empty sandbox map is stored at the root of the zip as Scenario.xml.
            zip.AddFile(Path.Combine(Application.streamingAssetsPath, "Scenarios", "sandbox_empty_A_96x96.xml"), "").FileName = "Scenario.xml";
            // This entry's path climbs one level, so taken out as named it would land in the
            // Scenarios folder itself.
            zip.AddEntry("../SaveInfo.xml", "<GameSaveMetadata />");
            zip.Save(Path.Combine(folder, "Scenario.zip"));
        }

        // Listed and selected: the entry outside the folder is not taken out. Started: refused whole.
        TitleScreenNewGameController chooser = OpenScenariosTab();
        // The bad entry does not stop the scenario from being listed.
        Assert.Equal(1, chooser.GetComponentInChildren<MapList>().GetButtonCount());
        chooser.m_startButton.GetComponentInChildren<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal("main_scene_default", EngineLoop.CurrentScene);
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.CurrentScene == "title_screen", 100));
        // Exactly one load error is recorded, and it names the bad entry.
        Assert.Equal(new[] { "Invalid zip entry ../SaveInfo.xml" }, Database.sm_loadErrors);
        // Neither the climbing entry nor the valid Scenario.xml is written out: the whole zip is
        // refused.
        Assert.False(File.Exists(Path.Combine(scenarios, "SaveInfo.xml")));
        Assert.False(File.Exists(Path.Combine(folder, "Scenario.xml")));
        Database.sm_loadErrors.Clear();
    }

    [Fact]
    public void TheNewMapDialogBuildsAnEmptyLotAndAShippedScenarioLoads()
    {
        SandboxTests.RunLogged(NewMapAndDevScenario);
    }

    static void NewMapAndDevScenario()
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
        InGameMenuController menu = InGameMenuController.Instance;
        menu.m_newMapButton.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(DialogType.New, menu.m_activeDialogType);
        Transform dialog = menu.m_activeDialogPanel.transform;
        // Index 0 of the width list and index 1 of the height list give the 64 by 96 lot checked
        // below.
        dialog.Find("DropdownWidth").GetComponent<Dropdown>().value = 0;
        dialog.Find("DropdownHeight").GetComponent<Dropdown>().value = 1;
        dialog.Find("NameLimitedTextField").GetComponent<InputField>().text = "General";
        dialog.Find("ButtonOk").GetComponent<Button>().onClick.Invoke();
        // Two frames are run for the new map to be built.
        EngineLoop.RunFrames(2);

        // A 64 x 96 lot: pavement, the road, pavement, grass; no rooms, no one in it.
        Floor floor = Hospital.Instance.GetGroundFloor();
        Assert.Equal(64, floor.m_size.m_x);
        Assert.Equal(96, floor.m_size.m_y);
        // The tiles sampled down column 30, at rows 0, 5, 10 and 90, show the bands from the lot's
        // edge inwards.
        Assert.Equal(new[] { "FLOOR_TYPE_CONCRETE_BRICK", "FLOOR_TYPE_ROAD", "FLOOR_TYPE_CONCRETE_BRICK", "FLOOR_TYPE_GRASS" },
            new[] { 0, 5, 10, 90 }.Select(y => floor.m_mapPersistentData.m_tiles[30, y].m_floorType.DatabaseID.ToString()));
        Assert.Empty(floor.m_rooms);
        Assert.Empty(Hospital.Instance.m_characters);
        Assert.Equal("General", Hospital.Instance.m_state.m_hospitalName);

        // The pause menu's Load scenario lists the shipped maps and loads the chosen one.
        menu.m_loadScenarioButton.GetComponent<Button>().onClick.Invoke();
        SaveLoadPanelController panel = menu.m_activeDialogPanel.GetComponent<SaveLoadPanelController>();
        // The shipped scenarios are listed by file name, and the names are sorted before comparing
        // because the panel's own order is not checked.
        Assert.Equal(new[] { "campaign_02_96x96.xml", "sandbox_empty_A_96x96.xml" }, Listed(panel).OrderBy(n => n, StringComparer.Ordinal));
        // Confirm loads whichever scenario the panel has preselected, over the four frames that
        // follow.
        panel.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(4);
        Assert.Equal(96, Hospital.Instance.GetGroundFloor().m_size.m_y);
        Assert.Equal("FLOOR_TYPE_ROAD", Hospital.Instance.GetGroundFloor().m_mapPersistentData.m_tiles[40, 0].m_floorType.DatabaseID.ToString());
        GameTimeController.Instance.OnGameSpeedFastest();
        // One hundred frames at the fastest speed check that the loaded scenario runs without
        // raising exceptions.
        EngineLoop.RunFrames(100);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
