using System;
using System.IO;
using System.Linq;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The database load of the title boot (TitleScreenController.Awake: ReadFiles, LoadAddons, PostLoad) on
// data each test writes into its own temp StreamingAssets. Database has a private constructor and is
// one per process (CacheEntry looks references up in Database.Instance), so each test runs in a fresh
// AppDomain: it gets its own Database and leaves the one other tests boot untouched.
public class DatabaseTests
{
    const string Mod = "Addons/Mod/Database/";

    internal static void Isolated(CrossAppDomainDelegate body)
    {
        AppDomainSetup setup = new AppDomainSetup();
        setup.ApplicationBase = Path.GetDirectoryName(new Uri(typeof(DatabaseTests).Assembly.CodeBase).LocalPath);
        AppDomain domain = AppDomain.CreateDomain("DatabaseTests", null, setup);
        try
        {
            domain.SetData("body", body);
            domain.DoCallBack(Run);
            string failure = (string)domain.GetData("failure");
            Assert.True(failure == null, failure);
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    // In the test's domain, with its own temp folder. Assertion exceptions do not cross domains: the
    // failure comes back as text.
    static void Run()
    {
        sm_root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dbtests-" + Guid.NewGuid().ToString("N"))).FullName;
        try
        {
            ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))();
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("failure", e.ToString());
        }
        finally
        {
            Directory.Delete(sm_root, true);
        }
    }

    // The test's own temp folder.
    internal static string sm_root;
    internal static StringWriter sm_log;

    // Writes the files (path under StreamingAssets, then its records) and boots the title scene on them.
    internal static void Boot(params string[] files)
    {
        Directory.CreateDirectory(Path.Combine(sm_root, "Addons"));
        for (int i = 0; i < files.Length; i += 2)
        {
            string path = Path.Combine(sm_root, files[i]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, files[i].EndsWith(".xml") ? "<Database>" + files[i + 1] + "</Database>" : files[i + 1]);
        }
        sm_log = new StringWriter();
        Console.SetOut(sm_log);
        Console.SetError(sm_log);
        EngineLoop.Reset();
        Application.streamingAssetsPath = sm_root;
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(sm_root, "PersistentData")).FullName;
        Player.RegisterScenes();
        EngineLoop.LoadScene("title_screen");
        EngineLoop.RunFrame();
    }

    static string Int(string id, int value)
    {
        return "<GameDBTweakableInt ID=\"" + id + "\"><Value>" + value + "</Value></GameDBTweakableInt>";
    }

    static string Achievement(string id, string statistic)
    {
        return "<GameDBAchievement ID=\"" + id + "\"><StatisticRef>" + statistic + "</StatisticRef></GameDBAchievement>";
    }

    static string Addon(string id, int minVersion)
    {
        return "<GameDBAddon ID=\"" + id + "\"><MinRequiredGameVersion>" + minVersion + "</MinRequiredGameVersion></GameDBAddon>";
    }

    static string Asset(string id)
    {
        return "<GameDBAsset ID=\"" + id + "\"><File>MOD_ROOT/a.png</File></GameDBAsset>";
    }

    // Base files in name order, then the addon on top: records keyed by type and ID, in load order,
    // an addon record replacing the base one in its place, references resolved once the addons are in.
    [Fact]
    public void TitleBootLayersAddonOverBaseAndLinksReferencesAfterIt()
    {
        Isolated(() =>
        {
            Boot("Database/b.xml", Int("T3", 3) + "<GameDBTweakableString ID=\"T1\"><Value>s</Value></GameDBTweakableString>",
                "Database/a.xml", Int("T1", 1) + Int("T2", 2) + Achievement("ACH", "STAT_MOD") + Asset("ASSET_BASE"),
                Mod + "ModAddon.xml", Addon("MOD", 1),
                Mod + "Mod.xml", Int("T1", 10) + "<GameDBStatistic ID=\"STAT_MOD\" />" + Asset("ASSET_MOD"));
            Database db = Database.Instance;

            Assert.True(db.Loaded);
            Assert.Equal(new[] { "T1:10", "T2:2", "T3:3" }, db.GetEntries<GameDBTweakableInt>().Select(e => e.DatabaseID + ":" + e.Value));
            Assert.Equal("s", db.GetEntry<GameDBTweakableString>("T1").Value);
            Assert.Null(db.GetEntry<GameDBTweakableInt>("T4"));
            Assert.Same(db.GetEntry<GameDBStatistic>("STAT_MOD"), db.GetEntry<GameDBAchievement>("ACH").StatisticRef.Entry);
            Assert.Equal(new[] { "MOD" }, db.GetEntries<GameDBAddon>().Select(e => e.DatabaseID.ToString()));
            Assert.Equal(sm_root, db.GetEntry<GameDBAsset>("ASSET_BASE").RootPath);
            Assert.Equal(Path.Combine(sm_root, "Addons", "Mod"), db.GetEntry<GameDBAsset>("ASSET_MOD").RootPath);
            Assert.Empty(Database.sm_errors.Concat(Database.sm_modErrors));
        });
    }

    // A record of an unknown type, a record that does not read, a file that is not XML, a reference to a
    // missing record and a record whose PostLoad check throws are logged (base data in sm_errors, addon
    // data in sm_modErrors and the title's mod banner) and the load goes on.
    [Fact]
    public void TitleBootLogsBrokenRecordsAndReferencesAndGoesOn()
    {
        Isolated(() =>
        {
            Boot("Database/a.xml", "<GameDBNoSuchType ID=\"X\" />" + "<GameDBTweakableInt ID=\"BAD\"><Value>x</Value></GameDBTweakableInt>"
                    + Int("T1", 1) + Achievement("ACH", "STAT_MISSING"),
                "Database/b.xml", "<",
                Mod + "Mod.xml", "<GameDBTweakableInt ID=\"MOD_BAD\"><Value>x</Value></GameDBTweakableInt>" + Int("T2", 2) + Addon("MOD_LATER", int.MaxValue));
            Database db = Database.Instance;
            string log = sm_log.ToString();

            Assert.True(db.Loaded);
            Assert.Equal(new[] { "T1", "T2" }, db.GetEntries<GameDBTweakableInt>().Select(e => e.DatabaseID.ToString()));
            Assert.Contains("Unknown Database Entry type: GameDBNoSuchType", log);
            Assert.Contains("Invalid Database Entry ID: STAT_MISSING", log);
            Assert.Null(db.GetEntry<GameDBAchievement>("ACH").StatisticRef.Entry);
            Assert.Contains("Database post load error in GameDBAddon MOD_LATER", log);
            Assert.Equal(3, Database.sm_errors.Count);
            Assert.Contains("a.xml - GameDBTweakableInt BAD", Database.sm_errors[0]);
            Assert.Contains("b.xml - ", Database.sm_errors[1]);
            Assert.Contains("MOD_LATER - addon requires later game version", Database.sm_errors[2]);
            Assert.Contains("Mod.xml - GameDBTweakableInt MOD_BAD", Database.sm_modErrors.Single());
            Text banner = ((TitleScreenController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenController))[0]).m_modErrorText.GetComponent<Text>();
            Assert.Contains("MOD_BAD", banner.text);
        });
    }

    // LoadAddons skips an addon whose ModAddon.xml needs a later game version (the error in sm_errors
    // and the title's error text) and a code addon while code mods are off in the options (an error
    // line); neither brings records, and the next addon still loads.
    [Fact]
    public void TitleLoadAddonsSkipsAddonForLaterGameAndDisabledCodeAddon()
    {
        Isolated(() =>
        {
            Boot("Addons/A_New/Database/ModAddon.xml", Addon("MOD_NEW", DebugControllerEngine.VERSION_NUMBER + 1),
                "Addons/A_New/Database/New.xml", Int("T_NEW", 1),
                "Addons/B_Code/0Harmony.dll", "", "Addons/B_Code/Code.dll", "",
                "Addons/B_Code/Database/Code.xml", Int("T_CODE", 1),
                "Addons/C_Data/Database/Data.xml", Int("T_DATA", 1));
            Database db = Database.Instance;
            TitleScreenController title = (TitleScreenController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenController))[0];

            Assert.True(db.Loaded);
            Assert.Equal(new[] { "T_DATA" }, db.GetEntries<GameDBTweakableInt>().Select(e => e.DatabaseID.ToString()));
            Assert.Empty(db.GetEntries<GameDBAddon>());
            Assert.Equal(new[] { "\nB_Code - code addons are disabled in options, load skipped.",
                "\nMOD_NEW - addon requires later game version (" + (DebugControllerEngine.VERSION_NUMBER + 1) + ")!" },
                Database.sm_errors.OrderBy(e => e, StringComparer.Ordinal));
            Assert.Contains("MOD_NEW - addon requires later game version", title.m_errorText.GetComponent<Text>().text);
        });
    }
    // A record pointer in a save game (GameDBPointer, written as its ID) reads back as the same ID, and
    // what follows it in the save still reads.
    [Fact]
    public void SaveGameKeepsRecordPointersAndWhatFollowsThem()
    {
        Isolated(() =>
        {
            GameSave save = new GameSave();
            save.m_entityManagerEntityCounts = Enumerable.Repeat(0u, (int)GLib.EntityManager.MAX_TYPES).ToList();
            TileObjectPersistentData tileObject = new TileObjectPersistentData();
            tileObject.m_gameDBObject.m_id = ID.CreateID("OBJ");
            tileObject.m_floorIndex = 2;
            save.m_entityListGlobal = new EntityListSave();
            save.m_entityListGlobal.m_entities.Add(new EntitySave(tileObject));
            save.m_gameVersion = "V";
            string path = Path.Combine(sm_root, "save.xml");

            save.Save(path);
            GameSave loaded = GameSave.Load(path);

            TileObjectPersistentData loadedObject = (TileObjectPersistentData)loaded.m_entityListGlobal.m_entities[0].m_persistentData;
            Assert.Same(ID.CreateID("OBJ"), loadedObject.m_gameDBObject.m_id);
            Assert.Equal(2, loadedObject.m_floorIndex);
            Assert.Equal("V", loaded.m_gameVersion);
        });
    }
}
