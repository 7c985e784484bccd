// Stand-in for the engine's built player: sets the folders, builds the three scenes in code (they
// were never part of the scripts) and runs frames until the game asks to quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Player
{
    // Each scene is the objects it holds, in the order their Awake must run (JOBS.md section 3).
    static readonly Dictionary<string, Type[]> sm_scenes = new Dictionary<string, Type[]>
    {
        { "title_screen", new[] {
            typeof(StreamingAssetManager), typeof(UISoundManager), typeof(IconManager),
            typeof(TitleScreenController), typeof(TitleScreenMenuController) } },
        { "main_scene_default", new[] {
            typeof(UISettings), typeof(LoadingTipController), typeof(GameTimeController),
            typeof(TutorialController), typeof(UIManager), typeof(TooltipManager), typeof(PortraitManager),
            typeof(CharacterPanelController), typeof(BuildingPanelController), typeof(LogisticsUIController),
            typeof(SelectDepartmentIconPanelController), typeof(NotificationPanelController),
            typeof(HospitalManagementPanelController), typeof(GameModePanelController), typeof(MainPanelController),
            typeof(MapEditorUIController), typeof(InGameMenuController), typeof(CameraController),
            typeof(MapEditorController) } },
        { "anim_test_scene", new[] {
            typeof(GameTimeController), typeof(CameraController), typeof(AnimTestSceneController) } },
    };

    public static int Main(string[] args)
    {
        SetFolders(args);
        RegisterScenes();
        EngineLoop.LoadScene("title_screen");
        // As the engine does, a quit asked for during a frame (or the scene load) ends the player
        // once that frame has run.
        do
        {
            EngineLoop.RunFrame();
        }
        while (!EngineLoop.QuitRequested);
        Debug.Log("Player: the game asked to quit after " + EngineLoop.FrameCount + " frames");
        return 0;
    }

    // StreamingAssets/ of the repository; persistent data in a per-user folder, or where
    // --persistent-data DIR (or PLAYER_PERSISTENT_DATA) points.
    public static void SetFolders(string[] args)
    {
        DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "StreamingAssets")))
        {
            dir = dir.Parent;
        }
        Application.streamingAssetsPath = Path.Combine(dir != null ? dir.FullName : ".", "StreamingAssets");
        string persistent = Environment.GetEnvironmentVariable("PLAYER_PERSISTENT_DATA");
        int i = Array.IndexOf(args, "--persistent-data");
        if (i >= 0 && i + 1 < args.Length)
        {
            persistent = args[i + 1];
        }
        if (string.IsNullOrEmpty(persistent))
        {
            persistent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HospitalGame");
        }
        Directory.CreateDirectory(persistent);
        Application.persistentDataPath = persistent;
    }

    public static void RegisterScenes()
    {
        foreach (KeyValuePair<string, Type[]> scene in sm_scenes)
        {
            Type[] types = scene.Value;
            EngineLoop.RegisterScene(scene.Key, () => BuildScene(types));
        }
    }

    // The objects are made inactive, joined where the scene would have wired one to another,
    // then switched on in order, so that each Awake finds what it needs.
    static void BuildScene(Type[] types)
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        List<GameObject> objects = new List<GameObject>();
        Dictionary<Type, Component> components = new Dictionary<Type, Component>();
        foreach (Type type in types)
        {
            GameObject obj = new GameObject(type.Name);
            obj.SetActive(false);
            components[type] = obj.AddComponent(type);
            objects.Add(obj);
        }
        foreach (Component component in components.Values)
        {
            Wire(component, components);
        }
        foreach (GameObject obj in objects)
        {
            obj.SetActive(true);
        }
    }

    // A field that holds a scene object, or the GameObject of one, named after its class
    // (m_buildingPanel for BuildingPanelController, m_characterPanel for CharacterPanelController).
    static void Wire(Component component, Dictionary<Type, Component> components)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.GetValue(component) != null)
            {
                continue;
            }
            foreach (KeyValuePair<Type, Component> other in components)
            {
                if (other.Value == component)
                {
                    continue;
                }
                if (field.FieldType == other.Key)
                {
                    field.SetValue(component, other.Value);
                }
                else if (field.FieldType == typeof(GameObject) && ("m_" + field.Name.Substring(2) + "Controller").Equals("m_" + other.Key.Name, StringComparison.OrdinalIgnoreCase))
                {
                    field.SetValue(component, other.Value.gameObject);
                }
            }
        }
    }
}
