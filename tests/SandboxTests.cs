using System;
using System.IO;
using System.Reflection;
using System.Threading;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J03-J06, J15, J16, J19, J63: a sandbox game started from the title screen's new-game chooser runs
// in the main scene, on the shipped data, behind the launch check.
public class SandboxTests
{
    // Title scene, New game, the Sandbox tab (its level selected), the chosen rules toggled, Start.
    internal static TitleScreenNewGameController OpenSandboxChooser()
    {
        EngineLoop.Reset();
        Player.SetFolders(new[] { "--persistent-data", Path.Combine(Path.GetTempPath(), "sandbox-test-" + Guid.NewGuid()) });
        Player.RegisterScenes();
        EngineLoop.LoadScene("title_screen");
        EngineLoop.RunFrame();
        TitleScreenMenuController menu = (TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0];
        menu.m_newGameButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        TitleScreenNewGameController chooser = menu.m_newGameScreen.GetComponent<TitleScreenNewGameController>();
        // The campaign tab puts the rules back to their defaults (death on, nothing free or unlocked).
        chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
        chooser.m_sandboxButton.GetComponent<Button>().onClick.Invoke();
        return chooser;
    }

    internal static void StartAndLoad(TitleScreenNewGameController chooser)
    {
        chooser.m_startButton.GetComponentInChildren<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal("main_scene_default", EngineLoop.CurrentScene);
        Assert.True(LoadingTipController.Instance.m_loadingTip.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => !LoadingTipController.Instance.m_loadingTip.activeSelf, 100));
    }

    // The game ends as the player ends it (the in-game menu's Exit to menu tears the hospital down),
    // so that the next game of this process starts clean.
    internal static void ExitToMenu()
    {
        InGameMenuController.Instance.m_exitToMenuButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => EngineLoop.CurrentScene == "title_screen", 10));
    }

    // EngineLoop.RunUntil, each frame run once the path searches its characters started (GLib.ThreadedJob
    // threads) have ended, so that a character finds his route the frame after he asks for it, on any
    // machine, and a seeded game meets the same draws. (The jobs' thread count is not waited on: a
    // search aborted by WalkComponent.Stop never takes itself off it.)
    static readonly FieldInfo sm_pathfinderJob = typeof(WalkComponent).GetField("m_pathfinderJob", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo sm_jobThread = typeof(ThreadedJob).GetField("m_thread", BindingFlags.NonPublic | BindingFlags.Instance);

    internal static bool RunUntil(Func<bool> done, int frames)
    {
        return EngineLoop.RunUntil(() =>
        {
            foreach (GLib.Entity c in Hospital.Instance.m_characters)
            {
                WalkComponent walk = c.GetComponent<WalkComponent>();
                ThreadedJob job = walk == null ? null : (ThreadedJob)sm_pathfinderJob.GetValue(walk);
                Thread thread = job == null ? null : (Thread)sm_jobThread.GetValue(job);
                if (thread != null)
                    thread.Join();
            }
            return done();
        }, frames);
    }

    // Runs a job with the engine log captured: the game catches a character's exception and logs it
    // and logs it as an error (Hospital.UpdateCharacters), so a job fails when its log holds one.
    internal static void RunLogged(Action job)
    {
        TextWriter console = Console.Out, errors = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Console.SetError(log);
        try
        {
            job();
        }
        catch when (EngineLoop.CurrentScene != "title_screen")
        {
            // A failed job's game is ended too, so that the tests after it start clean.
            try { ExitToMenu(); } catch (Exception) { }
            throw;
        }
        finally
        {
            Console.SetOut(console);
            Console.SetError(errors);
            console.Write(log.ToString());
        }
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void SandboxLevelFromTheTitleChooserRunsIntoANewDay()
    {
        RunLogged(RunSandboxIntoANewDay);
    }

    static void RunSandboxIntoANewDay()
    {
        TitleScreenNewGameController chooser = OpenSandboxChooser();
        MapList list = chooser.GetComponentInChildren<MapList>();
        Assert.Equal(1, list.GetButtonCount());
        chooser.m_startButton.GetComponentInChildren<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal("LEVEL_SANDBOX_EMPTY", PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());

        // The loading screen shows a tip until the assets are loaded, then goes.
        Assert.True(LoadingTipController.Instance.m_loadingTip.activeSelf);
        Assert.StartsWith("Build a reception", LoadingTipController.Instance.m_loadingTipText.GetComponent<Text>().text);
        Assert.True(EngineLoop.RunUntil(() => !LoadingTipController.Instance.m_loadingTip.activeSelf, 100));
        Assert.True(StreamingAssetManager.GetInstance().IsReady());

        // The shipped map: 96x96, a road along y = 0 and a strip of grass beside it, the rest FLOOR_TYPE_NONE.
        Floor floor = Hospital.Instance.GetGroundFloor();
        Assert.Equal(96, floor.m_size.m_x);
        Assert.Equal(96, floor.m_size.m_y);
        Assert.Equal("FLOOR_TYPE_ROAD", floor.m_mapPersistentData.m_tiles[40, 0].m_floorType.DatabaseID.ToString());
        Assert.Equal("FLOOR_TYPE_GRASS", floor.m_mapPersistentData.m_tiles[40, 2].m_floorType.DatabaseID.ToString());
        Assert.Equal("FLOOR_TYPE_NONE", floor.m_mapPersistentData.m_tiles[40, 40].m_floorType.DatabaseID.ToString());
        Assert.Equal(1, DayTime.Instance.GetDay());

        // J19: the fastest speed (10 steps a frame), paused with Space, resumed at the same speed.
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        GameTimeController.Instance.OnSpacePressed();
        float paused = DayTime.Instance.GetDayTimeHours();
        EngineLoop.RunFrames(10);
        Assert.Equal(paused, DayTime.Instance.GetDayTimeHours());
        GameTimeController.Instance.OnSpacePressed();
        Assert.Equal(10, GameTimeController.Instance.TimeMultiplier);

        // Hours, the shifts and the day turn over (one game hour is 150 s of 1x time).
        Assert.True(EngineLoop.RunUntil(() => DayTime.Instance.GetDay() == 2, 4000));
        EngineLoop.RunFrames(2);
        Assert.False(DayTime.Instance.IsNewDay());
        Assert.Equal(0, EngineLoop.ExceptionCount);
        ExitToMenu();
    }

    [Fact]
    public void SandboxRulesChosenOnTheTitleReachTheHospital()
    {
        TitleScreenNewGameController chooser = OpenSandboxChooser();
        chooser.m_configurationFreeBuildingButton.GetComponentInChildren<Button>().onClick.Invoke();
        chooser.m_configurationAllUnlockedButton.GetComponentInChildren<Button>().onClick.Invoke();
        StartAndLoad(chooser);

        HospitalConfiguration configuration = Hospital.Instance.m_state.m_hospitalConfiguration;
        Assert.True(configuration.m_freeBuilding);
        Assert.True(configuration.m_unlockAll);
        Assert.True(configuration.m_deathEnabled);
        // Free building: building costs nothing; unlock all: the ambulances are unlocked too.
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        Hospital.Instance.Spend(1000, ExpenseCategory.BUILDING);
        Assert.Equal(balance, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Assert.True(InsuranceManager.Instance.m_state.m_ambulancesUnlocked);
        Assert.Equal(0, EngineLoop.ExceptionCount);
        ExitToMenu();
    }
}
