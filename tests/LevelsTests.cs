using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J61, J62, J08, J64: level scripts, in-game tutorials, the DLC tab and the debug tools, behind the
// launch check.
public class LevelsTests
{
    // J61: the Campaign tab lists the campaign and tutorial levels, campaign 01 locked. Campaign 02's
    // script shows its first text box; once the inherited loan is paid back (its insurer's
    // objective), it finishes: achievement, level 01 unlocked, back to the title.
    [Fact]
    public void CampaignLevelFinishesWhenItsObjectiveIsMetAndUnlocksTheNext()
    {
        SandboxTests.RunLogged(() =>
        {
            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
            MapList list = chooser.GetComponentInChildren<MapList>();
            Assert.Equal(8, list.GetButtonCount());
            GameDBCampaignLevel campaign01 = Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_01");
            Assert.False(PlayerProfile.Instance.IsCampaignLevelUnlocked(campaign01));
            list.GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == "LEVEL_CAMPAIGN_02")
                .GetComponent<Button>().onClick.Invoke();
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.RunFrame();

            GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Single();
            Assert.Equal("LevelScriptCampaign02", script.GetType().Name);
            Assert.Equal("CAMPAIGN_01_WELCOME", TutorialController.Instance.m_state.m_currentMessageLocID);
            Button next = TutorialController.Instance.m_tutorialTextBoxNextButton.GetComponentInChildren<Button>();
            while (script.m_stateData.m_state != "WAITING_TASK")
            {
                next.onClick.Invoke();
                EngineLoop.RunFrame();
            }
            Assert.Equal(20000, Hospital.Instance.m_state.m_budget.m_loan);

            Assert.True(Hospital.Instance.m_state.m_budget.DecreaseLoan());
            Assert.Equal("CAMPAIGN_02_TASK_DONE_IN_TIME", TutorialController.Instance.m_state.m_currentMessageLocID);
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_GOOD_CREDIT")));
            next.onClick.Invoke();
            Assert.True(PlayerProfile.Instance.IsCampaignLevelUnlocked(campaign01));
            Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_02")));
            next.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.CurrentScene == "title_screen", 10));
            // The title reopens the new-game chooser on the campaign levels.
            EngineLoop.RunFrame();
            Assert.False(PlayerProfile.Instance.m_campaingPanel);
            TitleScreenMenuController menu = (TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0];
            Assert.True(menu.m_newGameScreen.activeSelf);
        });
    }

    // J61: tutorial 01 (its map: a staffed clinic with patients in it) is played through: its text
    // boxes' Next, a zoom in and a wall view change (keys), a patient clicked on the map, the
    // diagnosis picked on the patient's card once an examination leaves one; its last Next loads its
    // next part, LEVEL_TUTORIAL_01a, whose script takes over.
    [Fact]
    public void TutorialLevelChainsToItsNextPart()
    {
        SandboxTests.RunLogged(() =>
        {
            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
            chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == "LEVEL_TUTORIAL_01")
                .GetComponent<Button>().onClick.Invoke();
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.RunFrame();
            GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Single();
            Button next = TutorialController.Instance.m_tutorialTextBoxNextButton.GetComponentInChildren<Button>();
            next.onClick.Invoke();
            next.onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("TUTORIAL_TEXT_ZOOM_IN", TutorialController.Instance.m_state.m_currentMessageLocID);
            foreach (string axis in new[] { "Zoom in", "Walls down", "Walls up" })
            {
                Input.SetAxis(axis, 1);
                EngineLoop.RunFrame();
                Input.SetAxis(axis, 0);
                EngineLoop.RunFrame();
            }
            Assert.Equal("TUTORIAL_TEXT_SELECT_PATIENT", TutorialController.Instance.m_state.m_currentMessageLocID);

            // A click on a patient seen on the screen (its body's collider) opens the patient's card.
            Vector3 click = UnityEngine.Object.FindObjectsOfType(typeof(BoxCollider2D)).Cast<BoxCollider2D>()
                .Where(box => GameObjectManager.Instance.GetEntity(box.gameObject).GetComponent<BehaviorPatient>() != null)
                .Select(box => Camera.main.WorldToScreenPoint(box.transform.position + new Vector3(0f, 0.95f, 0f)))
                .First(p => p.x > 0 && p.x < Screen.width && p.y > 0 && p.y < Screen.height);
            Input.SetMousePosition(click);
            EngineLoop.RunFrame();
            Input.SetMouseButton(0, true);
            EngineLoop.RunFrame();
            Input.SetMouseButton(0, false);
            EngineLoop.RunFrame();
            Assert.Equal("TUTORIAL_TEXT_PATIENT_CARD", TutorialController.Instance.m_state.m_currentMessageLocID);
            for (int i = 0; i < 8; i++)
            {
                next.onClick.Invoke();
            }
            Assert.Equal("TUTORIAL_TEXT_EXAMINATIONS", TutorialController.Instance.m_state.m_currentMessageLocID);
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(EngineLoop.RunUntil(() => script.m_stateData.m_state == "WAITING_PATIENT_DIAGNOSED", 1000));
            CharacterPanelPatientPanelController card = (CharacterPanelPatientPanelController)UnityEngine.Object.FindObjectsOfType(typeof(CharacterPanelPatientPanelController))[0];
            card.m_diagnosisPossibleStaticSegment.GetComponent<DiagnosisPanelController>().m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>()
                .GetItemComponent<Button>(0).onClick.Invoke();
            Assert.Equal("TUTORIAL_TEXT_TREATMENTS", TutorialController.Instance.m_state.m_currentMessageLocID);
            for (int i = 0; i < 3; i++)
            {
                next.onClick.Invoke();
            }
            EngineLoop.RunFrames(2);
            Assert.Equal("LEVEL_TUTORIAL_01a", PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());
            Assert.Equal("LevelScriptTutorial02", GlobalScriptManager.GetInstance().m_scriptEntities.Single().GetType().Name);
            Assert.Equal("TUTORIAL_BUILDING_INTRODUCTION", TutorialController.Instance.m_state.m_currentMessageLocID);
            SandboxTests.ExitToMenu();
        });
    }

    // J61: a challenge level names the share of patients to keep treated in its intro; once started,
    // a day ending below that share (nobody treated in an empty hospital) loses the challenge.
    [Fact]
    public void ChallengeIsLostWhenADayEndsBelowItsTreatedShare()
    {
        SandboxTests.RunLogged(() =>
        {
            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
            chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == "LEVEL_CHALLENGE_INTERNAL_MEDICINE")
                .GetComponent<Button>().onClick.Invoke();
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.RunFrame();
            Assert.StartsWith("Treat at least 50%", TutorialController.Instance.m_tutorialTextBox.GetComponentInChildren<Text>().text);
            TutorialController.Instance.m_tutorialTextBoxNextButton.GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(EngineLoop.RunUntil(() => TutorialController.Instance.m_state.m_currentMessageLocID == "CHALLENGE_LEVEL_OUTRO_FAIL", 3000));
            Assert.False(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CHALLENGE_INTERNAL_MEDICINE")));
            SandboxTests.ExitToMenu();
        });
    }

    // J08: without DLC data the DLC tab is refused (the list keeps the sandbox level, its highlight
    // stays off).
    [Fact]
    public void DlcTabIsRefusedWithoutDlcData()
    {
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        chooser.m_dlcButton.GetComponent<Button>().onClick.Invoke();
        Assert.False(chooser.m_dlcButtonHighlight.activeSelf);
        Assert.Equal("LEVEL_SANDBOX_EMPTY", chooser.GetComponentInChildren<MapPanelController>().m_level.m_id.ToString());
    }

    // J08: with an addon whose data enables a DLC (written into a temporary copy of StreamingAssets),
    // the DLC tab lists the DLC level and it starts with its script.
    [Fact]
    public void DlcTabListsAndStartsTheAddonsLevel()
    {
        DatabaseTests.Isolated(() =>
        {
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); !Directory.Exists(shipped); dir = dir.Parent)
            {
                shipped = Path.Combine(dir.Parent.FullName, "StreamingAssets");
            }
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string copy = DatabaseTests.sm_root + file.Substring(shipped.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            DatabaseTests.Boot("Addons/DLC/Database/DLCAddon.xml", "<GameDBAddon ID=\"DLC_TEST\" />"
                + "<GameDBTweakableInt ID=\"DLC_DOC_MODE_MODE_ENABLED\"><Value>1</Value></GameDBTweakableInt>"
                + "<GameDBCampaignLevel ID=\"DOC_MODE_LEVEL_TUTORIAL_01\"><DescriptionLocID>DLC_TUTORIAL</DescriptionLocID><MapFile>sandbox_empty_A_96x96.xml</MapFile><LevelScript>DLCLevelScriptTutorial</LevelScript>"
                + "<UnlockedByDefault>true</UnlockedByDefault><LevelCategory>DLC_CAMPAIGN</LevelCategory><Dlc>true</Dlc></GameDBCampaignLevel>"
                + "<GameDBInsuranceCompany ID=\"DLC_IN_COM_CAMPAIGN_TUTORIAL\"><CoverCostPercent>100</CoverCostPercent><PatientsPerDay>5</PatientsPerDay><Objectives/></GameDBInsuranceCompany>"
                + string.Concat(new[] { "HAZARD", "PROFIT", "SATISFACTION", "CRITICAL", "WAITING_FOR_TRT", "WAITING_FOR_EXM", "NO_DIAGNOSIS", "CONTROLLED" }
                    .Select(f => "<GameDBCharacterFilter ID=\"CHAR_FILTER_" + f + "\" />")));
            TitleScreenMenuController menu = (TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0];
            menu.m_newGameButton.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            TitleScreenNewGameController chooser = menu.m_newGameScreen.GetComponent<TitleScreenNewGameController>();

            chooser.m_dlcButton.GetComponent<Button>().onClick.Invoke();
            Assert.True(chooser.m_dlcButtonHighlight.activeSelf);
            Assert.Equal("DOC_MODE_LEVEL_TUTORIAL_01", chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single().m_level.m_id.ToString());
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.RunFrame();
            Assert.Equal("DLCLevelScriptTutorial", GlobalScriptManager.GetInstance().m_scriptEntities.Single().GetType().Name);
            Assert.Equal("DLC_TUTORIAL_01_WELCOME", TutorialController.Instance.m_state.m_currentMessageLocID);
            Assert.DoesNotContain("Exception", DatabaseTests.sm_log.ToString());
        });
    }

    // J62: F1 opens the in-game tutorial list (keyboard controls, then one entry per tutorial); an
    // entry's button shows its first page.
    [Fact]
    public void F1OpensTheInGameTutorialListAndAPage()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            Input.SetKey(KeyCode.F1, true);
            EngineLoop.RunFrame();
            Input.SetKey(KeyCode.F1, false);
            TutorialInGameListController list = TutorialController.Instance.m_ingameTutorialListPanel.GetComponent<TutorialInGameListController>();
            Assert.True(list.gameObject.activeSelf);
            EngineLoop.RunFrame();
            Assert.Equal(2, list.m_tutorialButtons.Count);
            // The list reaches below its last entry, so that entry can be scrolled to.
            Assert.True(list.GetComponent<RectTransform>().sizeDelta.y > -list.m_tutorialButtons[1].transform.localPosition.y);

            list.m_tutorialButtons[1].GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.False(list.gameObject.activeSelf);
            Assert.Equal("Open the hiring panel and pick a candidate for the department.",
                TutorialController.Instance.m_ingameTutorialTextBox.GetComponentInChildren<Text>().text);
            SandboxTests.ExitToMenu();
        });
    }

    // J64: with the debug tools on (what -debugtools on the Player's command line sets), the pause
    // menu shows the debug button and the panel's add-patients button brings twenty patients.
    [Fact]
    public void DebugPanelAddsPatients()
    {
        SandboxTests.RunLogged(() =>
        {
            DebugControllerEngine.m_debugToolsEnabled = true;
            try
            {
                SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
                EngineLoop.RunFrame();
                Assert.True(InGameMenuController.Instance.m_buttonDebugTools.activeSelf);
                DebugControllerEngine debug = (DebugControllerEngine)UnityEngine.Object.FindObjectsOfType(typeof(DebugControllerEngine))[0];
                Func<int> patients = () => Hospital.Instance.m_characters.Count(c => c.GetComponent<BehaviorPatient>() != null);
                int before = patients();
                debug.m_buttonDebugAddPatients.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrames(2);
                Assert.Equal(before + 20, patients());
                SandboxTests.ExitToMenu();
            }
            finally
            {
                DebugControllerEngine.m_debugToolsEnabled = false;
            }
        });
    }
}
