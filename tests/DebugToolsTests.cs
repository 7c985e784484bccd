using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J64: the debug panel (what -debugtools on the Player's command line shows) opened from the pause
// menu, its buttons, and its inspector and procedures panels, behind the launch check.
public class DebugToolsTests
{
    // The pause menu (Escape) shows the debug button; it opens the debug panel.
    internal static DebugControllerEngine OpenDebugPanel()
    {
        DebugControllerEngine debug = (DebugControllerEngine)UnityEngine.Object.FindObjectsOfType(typeof(DebugControllerEngine))[0];
        Assert.False(debug.m_debugPanel.activeInHierarchy);
        StaffingTests.Press(KeyCode.Escape);
        Assert.True(InGameMenuController.Instance.m_buttonDebugTools.activeInHierarchy);
        InGameMenuController.Instance.m_buttonDebugTools.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.True(debug.m_debugPanel.activeInHierarchy);
        Assert.True(debug.m_toolsPanel.activeInHierarchy);
        return debug;
    }

    internal static void Click(GameObject button)
    {
        button.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
    }

    internal static void WithDebugTools(Action job)
    {
        SandboxTests.RunLogged(() =>
        {
            DebugControllerEngine.m_debugToolsEnabled = true;
            try
            {
                job();
                SandboxTests.ExitToMenu();
            }
            finally
            {
                DebugControllerEngine.m_debugToolsEnabled = false;
            }
        });
    }

    // Campaign 02's script holds the game on its first text box: stop level scripts drops the script
    // and its text box and lets time run; x20 runs twenty steps a frame; single step runs one short
    // step and pauses.
    [Fact]
    public void DebugPanelStopsLevelScriptsAndDrivesTime()
    {
        WithDebugTools(() =>
        {
            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
            chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == "LEVEL_CAMPAIGN_02")
                .GetComponent<Button>().onClick.Invoke();
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.RunFrame();
            Assert.Single(GlobalScriptManager.GetInstance().m_scriptEntities);
            Assert.True(TutorialController.Instance.IsPaused());
            DebugControllerEngine debug = OpenDebugPanel();

            Click(debug.m_buttonLevelScripts);
            Assert.Empty(GlobalScriptManager.GetInstance().m_scriptEntities);
            Assert.False(TutorialController.Instance.IsPaused());
            Assert.False(TutorialController.Instance.m_tutorialTextBox.activeSelf);

            EngineLoop.FrameStep = 0.1f;
            float before = DayTime.Instance.GetDayTimeHours();
            Click(debug.m_buttonTime20x);
            Assert.Equal(20, GameTimeController.Instance.TimeMultiplier);
            float twenty = DayTime.Instance.GetDayTimeHours() - before;
            Assert.True(twenty > 0);
            Click(debug.m_buttonTimeStep);
            Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
            float step = DayTime.Instance.GetDayTimeHours();
            Assert.InRange(step - before - twenty, 0.0001f, twenty / 10);
            EngineLoop.RunFrames(3);
            Assert.Equal(step, DayTime.Instance.GetDayTimeHours());
        });
    }

    // In the staffed clinic: add floor adds a floor (and its achievement); reset achievements and
    // statistics clears it and the hires counted; unlock all unlocks every room type, ambulances and
    // events, reset unlocks locks the ambulances again; reload textures reads them anew and the game
    // leaves its loading screen; the heap dump writes to the persistent data folder only; delete
    // patients removes the patients and keeps the staff, delete characters removes everyone.
    [Fact]
    public void DebugPanelButtonsActOnTheHospital()
    {
        WithDebugTools(() =>
        {
            Entity doctor;
            PatientVisitTests.StartWithClinic(out doctor);
            EngineLoop.RunFrame();
            DebugControllerEngine debug = OpenDebugPanel();

            int floors = Hospital.Instance.m_floors.Count;
            GameDBAchievement goingUp = Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_GOING_UP");
            GameDBStatistic hires = Database.Instance.GetEntry<GameDBStatistic>("STAT_HIRE");
            Click(debug.m_buttonAddFloor);
            Assert.Equal(floors + 1, Hospital.Instance.m_floors.Count);
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(goingUp));
            Assert.True(PlayerStatistics.Instance.GetStatisticValue(hires) >= 2);
            Click(debug.m_buttonResetAchievementsAndStats);
            Assert.False(AchievementManager.Instance.IsAchievementUnlocked(goingUp));
            Assert.Equal(0, PlayerStatistics.Instance.GetStatisticValue(hires));

            InsuranceManagerPersistentData unlocks = InsuranceManager.Instance.m_state;
            Assert.False(unlocks.m_ambulancesUnlocked || unlocks.m_eventsUnlocked || unlocks.m_randomEventsUnlocked);
            Click(debug.m_buttonUnlockAll);
            Assert.True(unlocks.m_ambulancesUnlocked && unlocks.m_eventsUnlocked && unlocks.m_randomEventsUnlocked);
            Assert.Equal(Database.Instance.GetEntries<GameDBRoomType>().Count(), unlocks.m_lockedRooms.m_values.Count(locked => !locked));
            Click(debug.m_buttonResetUnlocks);
            Assert.False(unlocks.m_ambulancesUnlocked);

            Texture texture = StreamingAssetManager.GetInstance().m_textureAssets.Values.First();
            Click(debug.m_buttonReloadTextures);
            Assert.True(StreamingAssetManager.GetInstance().IsReady());
            Assert.DoesNotContain(texture, StreamingAssetManager.GetInstance().m_textureAssets.Values);
            EngineLoop.RunFrame();
            Assert.False(LoadingTipController.Instance.m_loadingTip.activeSelf);

            string[] here = Directory.GetFiles(Environment.CurrentDirectory);
            Click(debug.m_buttonMemDump);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "heapdump.xml")));
            Assert.Equal(here, Directory.GetFiles(Environment.CurrentDirectory));

            Click(debug.m_buttonDeletePatients);
            Assert.Equal(new[] { doctor }, Hospital.Instance.m_characters.Where(c => c.GetComponent<BehaviorDoctor>() != null));
            Assert.DoesNotContain(Hospital.Instance.m_characters, c => c.GetComponent<BehaviorPatient>() != null);
            debug.m_buttonDeleteCharacters.GetComponent<Button>().onClick.Invoke();
            Assert.Empty(Hospital.Instance.m_characters);
        });
    }

    // The inspector tab opens the inspector; a character clicked on the map shows there, his
    // behaviour's state first. The procedures tab lists the running procedures and the insurers.
    // The tools tab closes both.
    [Fact]
    public void InspectorAndProceduresPanelsShowTheGame()
    {
        WithDebugTools(() =>
        {
            Entity doctor;
            PatientVisitTests.StartWithClinic(out doctor);
            EngineLoop.RunFrame();
            DebugControllerEngine debug = OpenDebugPanel();
            Click(debug.m_debugPanelInspectorButton);
            Assert.True(debug.m_inspectorPanel.activeInHierarchy);
            Assert.False(debug.m_toolsPanel.activeInHierarchy);
            DebugInspectorController inspector = MapEditorUIController.Instance.m_debugInspectorController.GetComponent<DebugInspectorController>();
            Assert.True(inspector.gameObject.activeInHierarchy);
            StaffingTests.ClickCharacter(doctor);
            Assert.Contains("<m_name>" + doctor.Name + "</m_name>", inspector.m_text.GetComponent<Text>().text);
            Assert.Contains("<COMPONENT system:type=\"BehaviorDoctorPrototypeData\">", inspector.m_text.GetComponent<Text>().text);

            Click(debug.m_debugPanelProceduresButton);
            Assert.False(debug.m_inspectorPanel.activeInHierarchy);
            ProcedurePanelController procedures = debug.m_proceduresPanel.GetComponent<ProcedurePanelController>();
            Assert.True(procedures.gameObject.activeInHierarchy);
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(EngineLoop.RunUntil(() => ProcedureManager.GetInstance().m_scriptEntities.Count > 0, 1000));
            EngineLoop.RunFrame();
            string text = procedures.m_text.GetComponent<Text>().text;
            Assert.Contains("\nACTIVE PROCEDURES:\n" + ProcedureManager.GetInstance().m_scriptEntities[0].GetType(), text);
            Assert.Contains("INSURANCE_COMPANY_DEFAULT  To spawn: ", text);

            Click(debug.m_debugPanelToolsButton);
            Assert.True(debug.m_toolsPanel.activeInHierarchy);
            Assert.False(debug.m_proceduresPanel.activeInHierarchy);
        });
    }

    // The tools tab's diagnosis list: the button shown for a condition brings a patient with it.
    [Fact]
    public void DiagnosisListBringsAPatientWithTheConditionPicked()
    {
        WithDebugTools(() =>
        {
            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            SandboxTests.StartAndLoad(chooser);
            DebugControllerEngine debug = OpenDebugPanel();
            GameDBMedicalCondition cold = Database.Instance.GetEntry<GameDBMedicalCondition>("DIA_COMMON_COLD");
            GameObject button = debug.m_toolsPanel.GetComponentInChildren<CreateDiagnosisListController>().m_buttons
                .Single(b => b.GetComponentInChildren<Text>().text == StringTable.GetInstance().GetLocalizedText(cold));
            Assert.True(button.activeInHierarchy);
            Entity[] before = Hospital.Instance.m_characters.ToArray();
            Click(button);
            Entity patient = Hospital.Instance.m_characters.Except(before).Single();
            Assert.Same(cold, patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry);
        });
    }
}
