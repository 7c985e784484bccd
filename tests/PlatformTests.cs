using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J53-J60: achievements and statistics, addons and code mods on the title's boot, and the Steam
// services, which find Steam absent (the stand-in), behind the launch check.
public class PlatformTests
{
    // J53: building a valid room unlocks ACHIEVEMENT_BUILDER; it is kept in PlayerPrefs, not reported
    // (Steam is absent), and shows uncovered in the options' achievements list.
    [Fact]
    public void AchievementUnlockedByBuildingPersistsAndShowsInTheList()
    {
        SandboxTests.RunLogged(() =>
        {
            AchievementManager.Instance.DEBUG_Reset();
            Entity doctor;
            PatientVisitTests.StartWithClinic(out doctor);
            GameDBAchievement builder = Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_BUILDER");
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(builder));
            Assert.Equal(1, PlayerPrefs.GetInt("ACHIEVEMENT_BUILDER_UNLOCKED"));
            Assert.Equal(0, PlayerPrefs.GetInt("ACHIEVEMENT_BUILDER_REPORTED"));

            InGameMenuController.Instance.m_optionsButton.GetComponent<Button>().onClick.Invoke();
            InGameMenuController.Instance.m_achievementsButton.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            AchievementsController list = InGameMenuController.Instance.m_achievementsPanel.GetComponent<AchievementsController>();
            AchievementPanelController row = list.m_achievementsPanels.Select(p => p.GetComponent<AchievementPanelController>())
                .Single(p => p.m_achievement.Entry == builder);
            Assert.False(row.m_cover.activeSelf);
            SandboxTests.ExitToMenu();
        });
    }

    // J53: an achievement on a statistic unlocks when the statistic reaches its mark, not before, and
    // both are kept in PlayerPrefs.
    [Fact]
    public void StatisticBasedAchievementUnlocksAtItsMark()
    {
        DatabaseTests.Isolated(() =>
        {
            DatabaseTests.Boot("Database/a.xml", "<GameDBStatistic ID=\"STAT_WALLS\" />"
                + "<GameDBAchievement ID=\"ACH_WALLS\"><StatisticRef>STAT_WALLS</StatisticRef><StatisticValue>2</StatisticValue></GameDBAchievement>");
            GameDBAchievement achievement = Database.Instance.GetEntry<GameDBAchievement>("ACH_WALLS");

            PlayerStatistics.Instance.IncrementStatistic("STAT_WALLS");
            Assert.False(AchievementManager.Instance.IsAchievementUnlocked(achievement));
            PlayerStatistics.Instance.IncrementStatistic("STAT_WALLS");
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(achievement));
            Assert.Equal(1, PlayerPrefs.GetInt("ACH_WALLS_UNLOCKED"));
            Assert.Equal(2, PlayerPrefs.GetInt("STAT_WALLS"));
        });
    }

    // J56: an addon's string table joins the language it names: its text shows on the title.
    [Fact]
    public void AddonStringShowsOnTheTitle()
    {
        DatabaseTests.Isolated(() =>
        {
            DatabaseTests.Boot("Database/a.xml", "<GameDBTweakableString ID=\"TWEAKABLE_DEFAULT_LANGUAGE_CODE\"><Value>en</Value></GameDBTweakableString>",
                "Addons/Strings/Database/Strings.xml", "<GameDBStringTable ID=\"STRINGS_ADDON\"><LanguageCode>en</LanguageCode><LocalizedStrings>"
                + "<GameDBLocalizedString><LocID>TEXTURES_HI_RES</LocID><Text>Addon textures</Text></GameDBLocalizedString>"
                + "<GameDBLocalizedString><LocID>TEXTURES_LO_RES</LocID><Text>Addon textures</Text></GameDBLocalizedString></LocalizedStrings></GameDBStringTable>");
            TitleScreenController title = (TitleScreenController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenController))[0];
            Assert.Equal("Addon textures", title.m_hiresTexturesButton.GetComponentInChildren<Text>().text);
        });
    }

    // J57: with code mods on in the options, a code addon's assembly is loaded: its types are
    // registered and its HospitalMod gets its own object and wakes.
    [Fact]
    public void CodeModLoadsWithTheOptionOn()
    {
        DatabaseTests.Isolated(() =>
        {
            string addon = Directory.CreateDirectory(Path.Combine(DatabaseTests.sm_root, "Addons", "CodeMod")).FullName;
            string mod = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "CodeMod.dll", SearchOption.AllDirectories)[0];
            File.Copy(mod, Path.Combine(addon, "CodeMod.dll"));
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(DatabaseTests.sm_root, "PersistentData")).FullName;
            PlayerPrefs.SetInt("OPTIONS_CODE_MODS_ENABLED", 1);
            PlayerPrefs.Save();

            DatabaseTests.Boot("Addons/CodeMod/0Harmony.dll", "", "Addons/CodeMod/Database/Mod.xml", "<GameDBTweakableInt ID=\"T_MOD\"><Value>1</Value></GameDBTweakableInt>");

            Assert.True(HospitalMod.sm_modTypes.ContainsKey("CodeModEntry"));
            HospitalMod entry = (HospitalMod)UnityEngine.Object.FindObjectsOfType(typeof(HospitalMod)).Single();
            Assert.Equal("CodeModEntry", entry.gameObject.name);
            Assert.Contains("CodeModEntry awake", DatabaseTests.sm_log.ToString());
            Assert.NotNull(Database.Instance.GetEntry<GameDBTweakableInt>("T_MOD"));
            Assert.Empty(Database.sm_errors);
        });
    }

    // J60: the title's upload panel, a user scenario chosen and uploaded: Steam is absent, so the
    // upload fails and the panel says so, uncovered.
    [Fact]
    public void WorkshopUploadWithSteamAbsentReportsFailure()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.OpenSandboxChooser();
            string folder = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Scenarios", "MyScenario")).FullName;
            File.WriteAllText(Path.Combine(folder, "ScenarioInfo.xml"), "<UserCreatedScenario><Name>My scenario</Name><Description>Two rooms</Description></UserCreatedScenario>");
            TitleScreenMenuController menu = (TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0];
            menu.m_testworkshopUploadButton.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            SteamWorkshopUploadController upload = menu.m_testworkshopUploadPanel.GetComponent<SteamWorkshopUploadController>();

            upload.m_uploadScenarioButton.GetComponent<Button>().onClick.Invoke();
            Assert.Equal("My scenario", upload.m_textFieldName.GetComponentInChildren<InputField>().text);
            upload.m_uploadButton.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            // The cover stays up until the call's result comes, from the client's callbacks (the
            // game pumps them from SteamManager.Update only once Steam is initialized).
            Assert.True(upload.m_cover.activeSelf);
            Steamworks.SteamAPI.RunCallbacks();

            Assert.Equal("Update failed!", upload.m_textPublishedItemID.GetComponentInChildren<Text>().text);
            Assert.False(upload.m_cover.activeSelf);
            Assert.False(File.Exists(Path.Combine(folder, "steam_workshop_id.txt")));
        });
    }
}
