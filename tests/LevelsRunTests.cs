using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J61: the shipped levels LevelsTests does not play (tutorials 02 and 03, campaigns 01 and 03) are
// started from the title's Campaign tab; each script shows its first text box and reaches its first
// objective or step.
public class LevelsRunTests
{
    // The Campaign tab's level started; the level's script, its first text box shown with its text.
    internal static GlobalScript StartLevel(string level, string firstText)
    {
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
        chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == level)
            .GetComponent<Button>().onClick.Invoke();
        SandboxTests.StartAndLoad(chooser);
        EngineLoop.RunFrame();
        Assert.Equal(level, PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());
        Assert.True(TutorialController.Instance.m_tutorialTextBox.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => TutorialController.Instance.m_tutorialTextBox.GetComponentInChildren<Text>().text == firstText, 100));
        return GlobalScriptManager.GetInstance().m_scriptEntities.Single();
    }

    // A campaign level unlocked as finishing the one before does; the profile is read back from a
    // fresh folder afterwards, so that the next test finds it locked.
    internal static void Unlocked(string level, Action body)
    {
        SandboxTests.OpenSandboxChooser();
        PlayerProfile.Instance.UnlockCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>(level));
        try
        {
            body();
        }
        finally
        {
            SandboxTests.OpenSandboxChooser();
            PlayerProfile.Instance.Load();
        }
    }

    internal static void Next(int times)
    {
        for (int i = 0; i < times; i++)
        {
            TutorialController.Instance.m_tutorialTextBoxNextButton.GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
        }
    }

    // Tutorial 02: the game mode panel, hidden at the start, comes back with the building-mode
    // step; its Building button moves the script on to the foundations.
    [Fact]
    public void Tutorial02SwitchesToBuildingModeAtItsFirstStep()
    {
        SandboxTests.RunLogged(() =>
        {
            GlobalScript script = StartLevel("LEVEL_TUTORIAL_02", "Welcome! Here you build your first clinic.");
            Assert.Equal("LevelScriptTutorial02", script.GetType().Name);
            Assert.False(GameModePanelController.Instance.m_buttonBuilding.activeInHierarchy);
            Next(2);
            Assert.Equal("TUTORIAL_TEXT_BUILDING_MODE", TutorialController.Instance.m_state.m_currentMessageLocID);
            Assert.True(GameModePanelController.Instance.m_buttonBuilding.activeInHierarchy);
            GameModePanelController.Instance.m_buttonBuilding.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("WAITING_FOUNDATIONS", script.m_stateData.m_state);
            Assert.Equal("TUTORIAL_TEXT_FOUNDATIONS", TutorialController.Instance.m_state.m_currentMessageLocID);
            SandboxTests.ExitToMenu();
        });
    }

    // Tutorial 03 (LevelScriptTutorial03v3): its first task, the department card opened from the
    // department selector's management button.
    [Fact]
    public void Tutorial03OpensTheDepartmentCardAtItsFirstStep()
    {
        SandboxTests.RunLogged(() =>
        {
            GlobalScript script = StartLevel("LEVEL_TUTORIAL_03", "Welcome! Here you learn to manage your hospital.");
            Assert.Equal("LevelScriptTutorial03v3", script.GetType().Name);
            Next(2);
            Assert.Equal("WAITING_DEPARTMENT_CARD_OPEN", script.m_stateData.m_state);
            ((SelectDepartmentIconPanelController)UnityEngine.Object.FindObjectsOfType(typeof(SelectDepartmentIconPanelController))[0])
                .m_departmentManagementButton.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal(ViewModes.LOGISTICS, ViewModeController.Instance.m_currentMode);
            Assert.Equal("TUTORIAL_TEXT_DEPARTMENT_CARD_INFO", TutorialController.Instance.m_state.m_currentMessageLocID);
            SandboxTests.ExitToMenu();
        });
    }

    // Campaign 01 (unlocked as finishing campaign 02 does): once its intro texts are read, its
    // insurer shows and sends patients.
    [Fact]
    public void Campaign01SendsPatientsOnceItsTaskStarts()
    {
        SandboxTests.RunLogged(() => Unlocked("LEVEL_CAMPAIGN_01", () =>
        {
            GlobalScript script = StartLevel("LEVEL_CAMPAIGN_01", "Welcome to your new hospital.");
            Assert.Equal("LevelScriptCampaign01", script.GetType().Name);
            Next(2);
            Assert.Equal("WAITING_TASK", script.m_stateData.m_state);
            Assert.False(TutorialController.Instance.m_tutorialTextBox.activeSelf);
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(EngineLoop.RunUntil(() => Hospital.Instance.m_characters.Any(c => c.GetComponent<BehaviorPatient>() != null), 2000));
            SandboxTests.ExitToMenu();
        }));
    }

    // Campaign 03 (unlocked as finishing campaign 01 does): after its briefing its three objectives
    // show on the objectives panel, none done on an empty lot.
    [Fact]
    public void Campaign03ShowsItsThreeObjectivesOnceItsTaskStarts()
    {
        SandboxTests.RunLogged(() => Unlocked("LEVEL_CAMPAIGN_03", () =>
        {
            GlobalScript script = StartLevel("LEVEL_CAMPAIGN_03", "Welcome to your third hospital.");
            Assert.Equal("LevelScriptCampaign03", script.GetType().Name);
            Next(6);
            Assert.Equal("WAITING_TASK", script.m_stateData.m_state);
            EngineLoop.RunFrame();
            Assert.True(TutorialController.Instance.m_objectivesPanel.activeSelf);
            string[] texts = TutorialController.Instance.m_objectivesPanel.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
            Assert.Contains("Keep 3.5 stars of prestige for 3 days\n0%", texts);
            Assert.Contains("Earn 15000 over 3 days\n0%", texts);
            Assert.Contains("Open hospitalization in more departments\n0%", texts);
            SandboxTests.ExitToMenu();
        }));
    }

    // A locked level (campaign 03 before campaign 01 is finished) is listed but its button selects
    // nothing: the level selected before stays selected.
    [Fact]
    public void LockedCampaignLevelCannotBeSelected()
    {
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
        MapPanelController[] buttons = chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>();
        MapPanelController tutorial = buttons.Single(b => b.m_level.m_id.ToString() == "LEVEL_TUTORIAL_02");
        MapPanelController locked = buttons.Single(b => b.m_level.m_id.ToString() == "LEVEL_CAMPAIGN_03");
        tutorial.GetComponent<Button>().onClick.Invoke();
        locked.GetComponent<Button>().onClick.Invoke();
        Assert.False(locked.m_selectionMarker.activeSelf);
        Assert.True(tutorial.m_selectionMarker.activeSelf);
    }
}
