using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The levels played to their ends; the sandbox's random events unlocked by play.
public class LevelsEndTests
{
    // A sandbox game's clinic run at the fastest speed until its first patient is treated: the
    // default insurer's objective unlocks random events then.
    internal static void TreatTheFirstPatient()
    {
        Assert.False(InsuranceManager.Instance.m_state.m_randomEventsUnlocked);
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() => Hospital.Instance.m_state.m_dailyStatistics.m_treatedPatients > 0, 500));
        Assert.True(InsuranceManager.Instance.m_state.m_randomEventsUnlocked);
    }

    // J45: the sandbox's insurer unlocks random events once its first patient is treated; the next
    // night offers one in its popup.
    [Fact]
    public void TheFirstTreatedPatientUnlocksRandomEventsAndOneIsOffered()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Department emergency = PatientVisitTests.StartWithClinic(out doctor, 34, true);
            // All unlocked (the ambulances too), the clinic made able to take events: night staff, a
            // stretcher, an ambulance on the lot.
            AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
            HiringManager.Instance.m_shift = Shift.NIGHT;
            PatientVisitTests.Hire(emergency, candidates.m_availableReceptionists, 14, 8);
            PatientVisitTests.Hire(emergency, candidates.m_availableNormalDoctors, 25, 8);
            HiringManager.Instance.m_shift = Shift.DAY;
            PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 20, 9, Direction.SW);
            PatientVisitTests.Object("COMPOSITE_OBJECT_AMBULANCE_01", 4, 4, Direction.NE);
            EngineLoop.RunFrames(2);
            Assert.True(emergency.IsDepartmentEventFunctional());

            TreatTheFirstPatient();
            Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_OBJECTIVE_PASSED");

            PopupPanelController popup = NotificationPanelController.Instance.m_popupPanel.GetComponent<PopupPanelController>();
            int day = DayTime.Instance.GetDay();
            Assert.True(EngineLoop.RunUntil(() => popup.gameObject.activeSelf && TutorialController.Instance.m_state.m_randomEvent != null, 20000));
            Assert.Equal(day + 1, DayTime.Instance.GetDay());
            Assert.Equal("NOTIF_RANDOM_EVENT_START", NotificationManager.GetInstance().m_messages.Last().m_textTitleLocID);
            Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
            SandboxTests.ExitToMenu();
        }));
    }

    // J61: campaign 01 from the Campaign tab; its clinic built, its insurer's patients treated pass
    // its first task: the script shows its next text and moves to its second task.
    [Fact]
    public void Campaign01PassesItsFirstTaskByTreatingPatients()
    {
        SandboxTests.RunLogged(() => LevelsRunTests.Unlocked("LEVEL_CAMPAIGN_01", () =>
        {
            UnityEngine.Random.InitState(1);
            GlobalScript script = LevelsRunTests.StartLevel("LEVEL_CAMPAIGN_01", "Welcome to your new hospital.");
            LevelsRunTests.Next(2);
            Assert.Equal("WAITING_TASK", script.m_stateData.m_state);
            Entity doctor;
            PatientVisitTests.BuildClinic(out doctor);
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(EngineLoop.RunUntil(() => script.m_stateData.m_state == "WAITING_FIRST_PATIENTS_TREATED", 4000));
            Assert.True(TutorialController.Instance.m_tutorialTextBox.activeSelf);
            Assert.Equal("CAMPAIGN_01_TREATED_FIRST_PATIENTS", TutorialController.Instance.m_state.m_currentMessageLocID);
            LevelsRunTests.Next(1);
            Assert.Equal("WAITING_SECOND_TASK", script.m_stateData.m_state);
            SandboxTests.ExitToMenu();
        }));
    }

    // A level's last Next: the title opens on its Campaign tab.
    internal static TitleScreenNewGameController CampaignTabAfterTheLastNext()
    {
        LevelsRunTests.Next(1);
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.CurrentScene == "title_screen", 10));
        EngineLoop.RunFrame();
        TitleScreenNewGameController campaigns = ((TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0])
            .m_newGameScreen.GetComponent<TitleScreenNewGameController>();
        Assert.True(campaigns.gameObject.activeSelf);
        Assert.True(campaigns.m_campaignButtonHighlight.activeSelf);
        return campaigns;
    }

    // A game the game saved, shipped in tests/Saves, loaded from the title's Load (its maps folder).
    internal static void LoadShippedSave(string name)
    {
        string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves");
        for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); !Directory.Exists(shipped); dir = dir.Parent)
        {
            shipped = Path.Combine(dir.FullName, "tests", "Saves");
        }
        string maps = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "maps")).FullName;
        File.Copy(Path.Combine(shipped, name), Path.Combine(maps, name));
        TitleScreenMenuController menu = (TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0];
        menu.m_loadButton.GetComponent<Button>().onClick.Invoke();
        SaveLoadPanelController panel = menu.m_loadScreen.GetComponent<SaveLoadPanelController>();
        Assert.Equal(name, panel.m_limitedTextField.GetComponent<InputField>().text);
        panel.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal("main_scene_default", EngineLoop.CurrentScene);
        Assert.True(EngineLoop.RunUntil(() => !LoadingTipController.Instance.m_loadingTip.activeSelf, 100));
    }

    // J61: campaign 01 to its end, from a game the game saved late on the day of its fourth task
    // (its clinic built from the Campaign tab, its first three tasks passed by play): the next day
    // start is its second profitable day in a row; its last texts lead back to the title, whose first
    // frame opens the Campaign tab (the profile's flag, which the level's end sets, cleared there),
    // campaign 01 finished and campaign 03 unlocked.
    [Fact]
    public void Campaign01IsPlayedToItsEndAndUnlocksCampaign03()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() =>
        {
            SandboxTests.OpenSandboxChooser();
            GameDBCampaignLevel campaign03 = Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_03");
            Assert.False(PlayerProfile.Instance.IsCampaignLevelUnlocked(campaign03));
            UnityEngine.Random.InitState(1);
            LoadShippedSave("campaign_01.zip");
            GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Single();
            Assert.Equal("WAITING_FOURTH_TASK", script.m_stateData.m_state);
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(SandboxTests.RunUntil(() => script.m_stateData.m_state == "WAITING_PROFIT_TWO_DONE", 600));
            Assert.Equal("CAMPAIGN_01_PROFIT_TWO_DONE", TutorialController.Instance.m_state.m_currentMessageLocID);
            // Its last task (patients treated) was passed already: the next text follows at once.
            LevelsRunTests.Next(1);
            Assert.Equal("WAITING_LAST_TASK_DONE", script.m_stateData.m_state);
            Assert.Equal("CAMPAIGN_01_TREATED_PATIENTS_DONE", TutorialController.Instance.m_state.m_currentMessageLocID);
            LevelsRunTests.Next(1);
            Assert.Equal("CAMPAIGN_02_NEW_HOSPITAL", TutorialController.Instance.m_state.m_currentMessageLocID);
            Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_01")));
            Assert.True(PlayerProfile.Instance.IsCampaignLevelUnlocked(campaign03));
            TitleScreenNewGameController campaigns = CampaignTabAfterTheLastNext();
            MapPanelController next = campaigns.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == "LEVEL_CAMPAIGN_03");
            next.GetComponent<Button>().onClick.Invoke();
            Assert.True(next.m_selectionMarker.activeSelf);
        }));
    }

    // J61: campaign 03 to its end, from a game the game saved late on its fourth day (its briefing
    // read from the Campaign tab, an emergency clinic of three offices built and staffed; the first
    // treated patient earned the state insurer's prestige bonus, so its first three days kept 3.5
    // stars): the next day start is its third day of 15,000 profit, the second objective of three:
    // the level is finished, its achievement unlocked and its text shown; Next plays on.
    [Fact]
    public void Campaign03IsFinishedByItsPrestigeAndIncomeObjectives()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() =>
        {
            SandboxTests.OpenSandboxChooser();
            GameDBCampaignLevel campaign03 = Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_03");
            GameDBAchievement achievement = Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_6");
            Assert.False(PlayerProfile.Instance.IsCampaignLevelFinished(campaign03));
            Assert.False(AchievementManager.Instance.IsAchievementUnlocked(achievement));
            UnityEngine.Random.InitState(1);
            LoadShippedSave("campaign_03.zip");
            GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Single();
            Assert.Equal("WAITING_TASK", script.m_stateData.m_state);
            Assert.Equal(4, DayTime.Instance.GetDay());
            Assert.Equal(new[] { true, false, false }, script.m_stateData.m_objectives.Select(o => o.IsCompleted()));
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(SandboxTests.RunUntil(() => script.m_stateData.m_state == "WAITING_TWO_OBJECTIVES_DONE", 600));
            Assert.Equal(5, DayTime.Instance.GetDay());
            Assert.Equal(new[] { true, true, false }, script.m_stateData.m_objectives.Select(o => o.IsCompleted()));
            Assert.True(TutorialController.Instance.m_tutorialTextBox.activeSelf);
            Assert.Equal("CAMPAIGN_03_TWO_OBJECTIVES_DONE", TutorialController.Instance.m_state.m_currentMessageLocID);
            Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(campaign03));
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(achievement));
            LevelsRunTests.Next(1);
            Assert.Equal("WAITING_CONTINUE_PLAYING", script.m_stateData.m_state);
            Assert.False(TutorialController.Instance.m_tutorialTextBox.activeSelf);
            SandboxTests.ExitToMenu();
        }));
    }

    // J61: the challenge won, from a game the game saved late on its tenth day (its clinic built from
    // the Campaign tab, each day's patients treated above its share): the next day start completes
    // its objective, the outro names its achievement and the level is finished; after its Next the
    // pause menu's exit leads back to the title's Campaign tab.
    [Fact]
    public void ChallengeIsWonAfterTenDaysAboveItsTreatedShare()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() =>
        {
            SandboxTests.OpenSandboxChooser();
            GameDBCampaignLevel challenge = Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CHALLENGE_INTERNAL_MEDICINE");
            Assert.False(PlayerProfile.Instance.IsCampaignLevelFinished(challenge));
            UnityEngine.Random.InitState(1);
            LoadShippedSave("challenge.zip");
            GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Single();
            Assert.Equal("WAITING_START_GAME", script.m_stateData.m_state);
            Assert.Equal(10, DayTime.Instance.GetDay());
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(SandboxTests.RunUntil(() => script.m_stateData.m_state == "WAITING_FINISH", 600));
            Assert.Equal(11, DayTime.Instance.GetDay());
            Assert.Equal("CHALLENGE_LEVEL_OUTRO", TutorialController.Instance.m_state.m_currentMessageLocID);
            Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(challenge));
            LevelsRunTests.Next(1);
            Assert.Empty(script.m_stateData.m_objectives);
            SandboxTests.ExitToMenu();
            EngineLoop.RunFrame();
            TitleScreenNewGameController campaigns = ((TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0])
                .m_newGameScreen.GetComponent<TitleScreenNewGameController>();
            Assert.True(campaigns.m_campaignButtonHighlight.activeSelf);
        }));
    }
}
