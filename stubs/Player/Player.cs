// Stand-in for the engine's built player: sets the folders, builds the three scenes in code (they
// were never part of the scripts) and runs frames until the game asks to quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Player
{
    // Each scene is the objects it holds, in the order their Awake must run (JOBS.md section 3).
    static readonly Dictionary<string, Type[]> sm_scenes = new Dictionary<string, Type[]>
    {
        { "title_screen", new[] {
            typeof(StreamingAssetManager), typeof(UISoundManager), typeof(IconManager),
            typeof(TitleScreenController), typeof(TitleScreenMenuController), typeof(TitleScreenNewGameController) } },
        { "main_scene_default", new[] {
            typeof(UISettings), typeof(LoadingTipController), typeof(GameTimeController), typeof(MapEditorController),
            typeof(TutorialController), typeof(UIManager), typeof(PortraitManager),
            typeof(SelectDepartmentIconPanelController), typeof(Canvas),
            typeof(MapEditorUIController), typeof(InGameMenuController), typeof(CameraController) } },
        { "anim_test_scene", new[] {
            typeof(GameTimeController), typeof(CameraController), typeof(AnimTestSceneController) } },
    };

    // The panels a scene holds on a UI canvas (typeof(Canvas) in its list) under the object one of its
    // controllers shows and hides: the main scene's game UI, hidden until the assets are loaded.
    static readonly Dictionary<string, KeyValuePair<string, Type[]>> sm_canvases = new Dictionary<string, KeyValuePair<string, Type[]>>
    {
        { "main_scene_default", new KeyValuePair<string, Type[]>("m_gameUI", new[] {
            typeof(TooltipManager), typeof(CharacterPanelController), typeof(BuildingPanelController),
            typeof(LogisticsUIController), typeof(NotificationPanelController), typeof(PopupPanelController),
            typeof(DoctorModePanelController), typeof(ControlledDoctorsPanelController), typeof(BookmarkedCharacterPanelController),
            typeof(HospitalManagementPanelController), typeof(GameModePanelController), typeof(MainPanelController) }) },
    };

    // Fields that hold a scene object under another name than its class's.
    static readonly Dictionary<string, Type> sm_fieldNames = new Dictionary<string, Type>
    {
        { "m_departmentSelectionPanel", typeof(SelectDepartmentIconPanelController) },
        { "m_panelHospitalManagement", typeof(HospitalManagementPanelController) },
        { "m_newGameScreen", typeof(TitleScreenNewGameController) },
        { "m_characterPanelController", typeof(CharacterPanelController) },
        { "m_panelDoctorMode", typeof(DoctorModePanelController) },
    };

    // Panels a scene holds closed until the game opens them (they are not awake before).
    static readonly HashSet<Type> sm_closed = new HashSet<Type> { typeof(CharacterPanelController), typeof(TitleScreenNewGameController), typeof(PopupPanelController),
        typeof(DoctorModePanelController) };

    // The parts of a scene object that the code finds among its children: a chain of child objects,
    // each holding one (the new-game chooser's level list sits in a scroll view).
    static readonly Dictionary<Type, Type[]> sm_parts = new Dictionary<Type, Type[]>
    {
        { typeof(TitleScreenNewGameController), new[] { typeof(UnityEngine.UI.ScrollRect), typeof(MapList) } },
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
        EngineLoop.SceneValues = SetSceneValues;
        foreach (KeyValuePair<string, Type[]> scene in sm_scenes)
        {
            Type[] types = scene.Value;
            KeyValuePair<string, Type[]> canvas;
            sm_canvases.TryGetValue(scene.Key, out canvas);
            EngineLoop.RegisterScene(scene.Key, () => BuildScene(types, canvas.Key, canvas.Value ?? Type.EmptyTypes));
        }
    }

    // The objects are made inactive, joined where the scene would have wired one to another,
    // then switched on in order, so that each Awake finds what it needs.
    static void BuildScene(Type[] types, string canvasField, Type[] panels)
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        List<GameObject> objects = new List<GameObject>();
        Dictionary<Type, Component> components = new Dictionary<Type, Component>();
        GameObject canvas = null;
        foreach (Type type in types)
        {
            GameObject obj = new GameObject(type == typeof(Canvas) ? canvasField.Substring(2) : type.Name);
            obj.SetActive(false);
            if (type == typeof(Canvas))
            {
                canvas = obj;
                canvas.AddComponent<RectTransform>();
                canvas.AddComponent<Canvas>();
                foreach (Type panel in panels)
                {
                    GameObject panelObj = new GameObject(panel.Name);
                    panelObj.SetActive(!sm_closed.Contains(panel));
                    panelObj.AddComponent<RectTransform>();
                    panelObj.transform.SetParent(canvas.transform, false);
                    components[panel] = panelObj.AddComponent(panel);
                }
            }
            else
            {
                components[type] = obj.AddComponent(type);
                Type[] parts;
                if (sm_parts.TryGetValue(type, out parts))
                {
                    GameObject parent = obj;
                    foreach (Type part in parts)
                    {
                        GameObject partObj = new GameObject(part.Name);
                        partObj.AddComponent<RectTransform>();
                        partObj.transform.SetParent(parent.transform, false);
                        partObj.AddComponent(part);
                        parent = partObj;
                    }
                }
            }
            objects.Add(obj);
        }
        foreach (Component component in components.Values)
        {
            FieldInfo field = canvas == null ? null : component.GetType().GetField(canvasField);
            if (field != null)
            {
                field.SetValue(component, canvas);
            }
            Wire(component, components);
        }
        for (int i = 0; i < objects.Count; i++)
        {
            objects[i].SetActive(!sm_closed.Contains(types[i]));
        }
    }

    // Values the scenes' panels hold: the segments placed as fixed layouts (fields named
    // m_...SegmentStatic or m_...StaticSegment, and the patient panel's symptoms) span one column;
    // the game mode panel's UI level is DEBUG, which its Start steps once to NORMAL outside the editor.
    static void SetSceneValues(MonoBehaviour behaviour)
    {
        if (behaviour is GameModePanelController)
        {
            ((GameModePanelController)behaviour).m_UILevel = GameModeUILevel.DEBUG;
        }
        // The debug inspector, the patient panel's tables and its send-home dialog (with its controller)
        // start closed; that dialog confirms on the scene's character panel, a draggable panel whose
        // personal info panel holds its controller.
        if (behaviour is MapEditorUIController)
        {
            ((MapEditorUIController)behaviour).m_debugInspectorController.SetActive(false);
        }
        if (behaviour is CharacterPanelController)
        {
            ((CharacterPanelController)behaviour).m_personalInfoPanel.GetComponent<PersonalInfoPanelController>();
            behaviour.gameObject.AddComponent<DraggablePanelController>();
        }
        CharacterPanelPatientPanelController patientPanel = behaviour as CharacterPanelPatientPanelController;
        if (patientPanel != null)
        {
            foreach (GameObject closed in new[] { patientPanel.m_diagnosesTable, patientPanel.m_symptomsTable, patientPanel.m_employeesTable,
                patientPanel.m_bookarkedPatientsTable, patientPanel.m_surgeryTable, patientPanel.m_confirmSendToAnotherHospitalPanel })
            {
                closed.SetActive(false);
            }
            patientPanel.m_confirmSendToAnotherHospitalPanel.GetComponent<ConfirmSendPatientHomeController>();
        }
        // The controlled doctors panel holds three doctor slots, each with its add and remove buttons
        // and highlight arrow.
        ControlledDoctorsPanelController doctors = behaviour as ControlledDoctorsPanelController;
        if (doctors != null)
        {
            doctors.m_segmentDoctors = Slots(doctors);
            doctors.m_addDoctorButtons = Slots(doctors);
            doctors.m_removeDoctorButtons = Slots(doctors);
            doctors.m_highlightArrows = Slots(doctors);
        }
        // The doctor mode panel's difficulty panel holds its controller and starts closed.
        if (behaviour is DoctorModePanelController)
        {
            ((DoctorModePanelController)behaviour).m_hardCoreModePanel.GetComponent<HardCoreModePanelController>();
            ((DoctorModePanelController)behaviour).m_hardCoreModePanel.SetActive(false);
        }
        if (behaviour is ConfirmSendPatientHomeController)
        {
            ((ConfirmSendPatientHomeController)behaviour).m_characterPanelController = CharacterPanelController.Instance.gameObject;
        }
        SegmentController segment = behaviour as SegmentController;
        if (segment != null && (segment.name.EndsWith("SegmentStatic") || segment.name.EndsWith("StaticSegment") || segment.name == "m_symptomsPanel"))
        {
            segment.m_staticSegmentSpan = 1;
        }
    }

    static GameObject[] Slots(Component panel)
    {
        GameObject blank = (GameObject)Resources.Load("Slot");
        return new[] { 0, 1, 2 }.Select(i => (GameObject)UnityEngine.Object.Instantiate(blank, panel.transform)).ToArray();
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
                else if (field.FieldType == typeof(GameObject) && (("m_" + field.Name.Substring(2) + "Controller").Equals("m_" + other.Key.Name, StringComparison.OrdinalIgnoreCase)
                    || (sm_fieldNames.ContainsKey(field.Name) && sm_fieldNames[field.Name] == other.Key)))
                {
                    field.SetValue(component, other.Value.gameObject);
                }
            }
        }
    }
}
