using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J01/J02: the first visit of the title screen reads the shipped data, wires the screen and asks for the
// title music; the launch check then asks the game to quit (started outside Steam). The database is read
// once per process, so this class runs before every other (tests/TestOrder.cs).
public class BootTests
{
    [Fact]
    public void TitleScreenBootsFromStreamingAssetsAndTheLaunchCheckAsksToQuit()
    {
        EngineLoop.Reset();
        Player.SetFolders(new[] { "--persistent-data", Path.Combine(Path.GetTempPath(), "boot-test-" + Guid.NewGuid()) });
        Player.RegisterScenes();

        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            EngineLoop.LoadScene("title_screen");
            EngineLoop.RunFrame();
        }
        finally
        {
            Console.SetOut(console);
            console.Write(log.ToString());
        }

        Assert.True(Database.Instance.Loaded);
        Assert.Empty(Database.sm_errors);
        Assert.NotNull(Database.Instance.GetEntry<GameDBTweakableString>("TWEAKABLE_DEFAULT_LANGUAGE_CODE"));
        Assert.NotNull(Database.Instance.GetEntry<GameDBSoundEvent>("MUS_TITLE_SCREEN"));
        Assert.NotNull(Database.Instance.GetEntry<GameDBAsset>("ASSET_TEX_UI_ICONS"));
        Assert.NotNull(Database.Instance.GetEntry<GameDBNotificationColor>("NOTIF_COLOR_DEFAULT"));

        Assert.Equal("en", StringTable.GetInstance().GetCurrentLanguage());
        TitleScreenController title = (TitleScreenController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenController))[0];
        string texturesLabel = title.m_hiresTexturesButton.GetComponentInChildren<Text>().text;
        Assert.NotEmpty(texturesLabel);
        Assert.DoesNotContain("!LOC!", texturesLabel);

        Assert.Equal(UISoundManager.MenuMusicState.TITLE_SCREEN_MUSIC_PLAYING, UISoundManager.sm_instance.m_titleScreenMusicState);
        Assert.Equal(0, EngineLoop.ExceptionCount);

        Assert.True(EngineLoop.QuitRequested);
        Assert.Contains("game not launched from Steam, will restart", log.ToString());
    }
}

// J13: behind the launch check, the title's link buttons open their pages. (The quit button ends the
// process itself, TitleScreenMenuController.Shutdown, so no test in this process can press it.)
public class TitleLinkTests
{
    [Fact]
    public void TitleLinkButtonsOpenTheirPages()
    {
        EngineLoop.Reset();
        Player.SetFolders(new[] { "--persistent-data", Path.Combine(Path.GetTempPath(), "boot-test-" + Guid.NewGuid()) });
        Player.RegisterScenes();
        EngineLoop.LoadScene("title_screen");
        EngineLoop.RunFrame();
        TitleScreenController title = (TitleScreenController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenController))[0];

        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            title.m_bugsButton.GetComponent<Button>().onClick.Invoke();
            title.m_translationsButton.GetComponent<Button>().onClick.Invoke();
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("OpenURL: https://forum.example/f21-bug-reports", log.ToString());
        Assert.Contains("OpenURL: https://forum-eu.example/f17-translations", log.ToString());
    }
}
