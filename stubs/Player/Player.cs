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
            typeof(TitleScreenController), typeof(TitleScreenMenuController), typeof(TitleScreenNewGameController),
            typeof(SteamWorkshopUploadController), typeof(Canvas) } },
        { "main_scene_default", new[] {
            typeof(UISettings), typeof(LoadingTipController), typeof(GameTimeController), typeof(MapEditorController),
            typeof(TutorialController), typeof(UIManager), typeof(PortraitManager),
            typeof(SelectDepartmentIconPanelController), typeof(Canvas),
            typeof(MapEditorUIController), typeof(InGameMenuController), typeof(CameraController) } },
        { "anim_test_scene", new[] {
            typeof(GameTimeController), typeof(CameraController), typeof(AnimTestSceneController) } },
    };

    // The panels a scene holds on a UI canvas (typeof(Canvas) in its list) under the object one of its
    // controllers shows and hides: the main scene's game UI, hidden until the assets are loaded; the title's canvas.
    static readonly Dictionary<string, KeyValuePair<string, Type[]>> sm_canvases = new Dictionary<string, KeyValuePair<string, Type[]>>
    {
        { "title_screen", new KeyValuePair<string, Type[]>("m_canvas", new[] {
            typeof(TitleScreenLanguagePanelController), typeof(TitleScreenOptionsController), typeof(CreditsController) }) },
        { "main_scene_default", new KeyValuePair<string, Type[]>("m_gameUI", new[] {
            typeof(TooltipManager), typeof(CharacterPanelController), typeof(BuildingPanelController),
            typeof(LogisticsUIController), typeof(NotificationPanelController), typeof(PopupPanelController),
            typeof(DoctorModePanelController), typeof(ControlledDoctorsPanelController), typeof(CharacterFilterController), typeof(BookmarkedCharacterPanelController),
            typeof(HospitalManagementPanelController), typeof(GameModePanelController), typeof(MainPanelController),
            typeof(AchievementsController), typeof(TutorialInGameListController), typeof(DebugControllerEngine),
            typeof(DependencyTreePanelController), typeof(HiringPanelController), typeof(DepartmentManagementLogisticsHybridController),
            typeof(OptionsController), typeof(SchedulePanelController), typeof(DepartmentHeadingController) }) },
    };

    // Fields that hold a scene object under another name than its class's.
    static readonly Dictionary<string, Type> sm_fieldNames = new Dictionary<string, Type>
    {
        { "m_departmentSelectionPanel", typeof(SelectDepartmentIconPanelController) },
        { "m_panelHospitalManagement", typeof(HospitalManagementPanelController) },
        { "m_techTreePanel", typeof(DependencyTreePanelController) },
        { "m_newGameScreen", typeof(TitleScreenNewGameController) },
        { "m_testworkshopUploadPanel", typeof(SteamWorkshopUploadController) },
        { "m_achievementsPanel", typeof(AchievementsController) },
        { "m_ingameTutorialListPanel", typeof(TutorialInGameListController) },
        { "m_panelLogistics", typeof(DepartmentManagementLogisticsHybridController) },
        { "m_logisticsPanel", typeof(DepartmentManagementLogisticsHybridController) },
        { "m_optionsScreen", typeof(TitleScreenOptionsController) },
        { "m_creditsScreen", typeof(CreditsController) },
        { "m_panelBuilding", typeof(BuildingPanelController) },
        { "m_optionsPanel", typeof(OptionsController) },
        { "m_characterPanelController", typeof(CharacterPanelController) },
        { "m_panelDoctorMode", typeof(DoctorModePanelController) },
        { "m_characterCard", typeof(CharacterPanelController) },
        { "m_standardUIGameModePanel", typeof(GameModePanelController) },
    };

    // Panels a scene holds closed until the game opens them (they are not awake before).
    static readonly HashSet<Type> sm_closed = new HashSet<Type> { typeof(CharacterPanelController), typeof(TitleScreenNewGameController),
        typeof(SteamWorkshopUploadController), typeof(AchievementsController), typeof(TutorialInGameListController), typeof(DependencyTreePanelController),
        typeof(HiringPanelController), typeof(DepartmentManagementLogisticsHybridController), typeof(TitleScreenOptionsController),
        typeof(CreditsController), typeof(OptionsController), typeof(PopupPanelController), typeof(DoctorModePanelController) };

    // Panels of a canvas that the player drags about (the game brings them to the front).
    static readonly HashSet<Type> sm_draggable = new HashSet<Type> { typeof(CharacterPanelController), typeof(HospitalManagementPanelController) };

    // Panels that sit in a view of their own on the canvas, which the game hides and shows with them.
    static readonly HashSet<Type> sm_inView = new HashSet<Type> { typeof(HiringPanelController) };

    // Panels that sit inside another panel of the canvas, shown and hidden with it (the controlled
    // doctors and the character filters in the doctor mode panel).
    static readonly Dictionary<Type, Type> sm_inside = new Dictionary<Type, Type>
    {
        { typeof(ControlledDoctorsPanelController), typeof(DoctorModePanelController) },
        { typeof(CharacterFilterController), typeof(DoctorModePanelController) },
    };

    // The rows of slots a scene's panel holds (the hiring panel's role buttons by group, a workspace's
    // role icons by shift, a dress code's colour buttons), by field.
    static readonly Dictionary<string, int> sm_rows = new Dictionary<string, int>
    {
        { "m_doctorCharacters", 4 }, { "m_nurseCharacters", 4 }, { "m_technologistCharacters", 7 }, { "m_administrationCharacters", 3 },
        { "m_dayRoles", 6 }, { "m_nightRoles", 6 }, { "m_colorButtons", 8 },
    };

    // The parts of a scene object that the code finds among its children: a chain of child objects,
    // each holding one (the new-game chooser's level list sits in a scroll view, the character panel's
    // personal info in a panel of its own, the options' notification levels under a scroll bar).
    static readonly Dictionary<Type, Type[]> sm_parts = new Dictionary<Type, Type[]>
    {
        { typeof(TitleScreenNewGameController), new[] { typeof(UnityEngine.UI.ScrollRect), typeof(MapList) } },
        { typeof(SteamWorkshopUploadController), new[] { typeof(UnityEngine.UI.ScrollRect), typeof(FileList) } },
        { typeof(CharacterPanelController), new[] { typeof(PersonalInfoPanelController) } },
        { typeof(OptionsController), new[] { typeof(UnityEngine.UI.Scrollbar), typeof(OptionsMessagesController) } },
    };

    // Scene objects that fields named like prefabs hold (the layouts tool's panels and buttons), by
    // the panel they sit on (the controller's own object unless named).
    static readonly Dictionary<Type, string[]> sm_sceneObjectsNamedPrefab = new Dictionary<Type, string[]>
    {
        { typeof(BuildingPanelController), new[] { "m_panelPrefabs", "m_buttonPrefabPlace", "m_buttonPrefabsSavedDev", "m_buttonPrefabCreate", "m_buttonPrefabMove" } },
        { typeof(MapEditorUIController), new[] { "m_prefabPanel", "m_buttonPrefabSave", "m_buttonPrefabDelete", "m_buttonDeleteObjectsPrefabPanel", "m_buttonDeleteRoomsInPrefabs" } },
        { typeof(DepartmentManagementLogisticsHybridController), new[] { "m_buttonPrefabsLeft:m_panelBottom", "m_buttonPrefabsRight:m_panelRight" } },
    };

    // Parts a scene panel holds on its own object (the building panel's category tabs).
    static readonly Dictionary<Type, Type> sm_beside = new Dictionary<Type, Type>
    {
        { typeof(BuildingPanelController), typeof(ButtonGroupPanelController) },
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
        // The tables add their table controller themselves.
        EngineLoop.AddedByGame.Add(typeof(TableController));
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
                    Transform parent = canvas.transform;
                    if (sm_inView.Contains(panel))
                    {
                        GameObject view = new GameObject(panel.Name + "View");
                        view.AddComponent<RectTransform>();
                        view.transform.SetParent(canvas.transform, false);
                        parent = view.transform;
                    }
                    if (sm_inside.ContainsKey(panel))
                    {
                        parent = components[sm_inside[panel]].transform;
                    }
                    panelObj.transform.SetParent(parent, false);
                    components[panel] = panelObj.AddComponent(panel);
                    if (sm_draggable.Contains(panel))
                    {
                        panelObj.AddComponent<DraggablePanelController>();
                    }
                    if (sm_beside.ContainsKey(panel))
                    {
                        panelObj.AddComponent(sm_beside[panel]);
                    }
                    AddParts(panelObj, panel);
                }
            }
            else
            {
                components[type] = obj.AddComponent(type);
                AddParts(obj, type);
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

    // The chain of parts (sm_parts) under a scene object.
    static void AddParts(GameObject obj, Type type)
    {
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

    // Values the scenes' panels hold: the segments placed as fixed layouts (fields named
    // m_...SegmentStatic or m_...StaticSegment, and the patient panel's symptoms) span one column; the game-mode panel's UI level is the one its Start steps
    // to the normal level (DEBUG); the rows of slots are filled; the hiring panel's day shift
    // button shows the day icon; the name fields' input shows in their second text;
    // the debug inspector and the employees table are closed; the fields a panel's parts share; the
    // in-game menu's open dialog (none); the department icons' own list panel.
    static void SetSceneValues(MonoBehaviour behaviour)
    {
        // The mode panel's UI level is one below the level the game plays at (its Start steps it once).
        if (behaviour is GameModePanelController)
        {
            ((GameModePanelController)behaviour).m_UILevel = GameModeUILevel.DEBUG;
        }
        // The management panel's statistics tab holds its controller and the three graphs.
        HospitalManagementPanelController management = behaviour as HospitalManagementPanelController;
        if (management != null)
        {
            management.m_tabStatistics.GetComponent<HospitalManagementStatisticsController>();
            foreach (Type graph in new[] { typeof(ProfitGraphController), typeof(PatientGraphController), typeof(StaffGraphController) })
            {
                management.m_tabStatistics.transform.Find(graph.Name).gameObject.AddComponent(graph);
            }
        }
        // A text dialog's input field shows what is typed in the dialog's text.
        EditTextPanelController editText = behaviour as EditTextPanelController;
        if (editText != null)
        {
            editText.GetComponentInChildren<UnityEngine.UI.InputField>().textComponent = editText.m_text.GetComponent<UnityEngine.UI.Text>();
        }
        // The patient panel's tables and its send-home dialog (with its controller; the surgery table with its own) start closed; that
        // dialog confirms on the scene's character panel, whose personal info panel holds its controller.
        if (behaviour is CharacterPanelController)
        {
            ((CharacterPanelController)behaviour).m_personalInfoPanel.GetComponent<PersonalInfoPanelController>();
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
            patientPanel.m_surgeryTable.GetComponent<SurgeryTable>();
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
        HiringPanelController hiring = behaviour as HiringPanelController;
        if (hiring != null)
        {
            hiring.m_buttonDayShift.GetComponent<IconButtonController>().m_iconIndex = 298;
            // Its close button closes the panel itself.
            hiring.m_panel = hiring.gameObject;
            // Its character editor (doctor mode) holds its controller and starts closed; it is the one
            // editor whose being open keeps the workspace on closing, and that a department picked closes.
            // The editor's card is one of the panel's hiring cards.
            CharacterEditorController characterEditor = hiring.m_characterEditorPanel.AddComponent<CharacterEditorController>();
            UnityEngine.Object.Destroy(characterEditor.m_hiringCard);
            characterEditor.m_hiringCard = UnityEngine.Object.Instantiate(hiring.m_personalInfoPanelPrefab, hiring.m_characterEditorPanel.transform);
            hiring.m_characterEditor = hiring.m_characterEditorPanel;
            ScenePanel<MapEditorUIController>().m_characterEditorPanel = hiring.m_characterEditorPanel;
            hiring.m_characterEditorPanel.SetActive(false);
        }
        string[] named;
        if (sm_sceneObjectsNamedPrefab.TryGetValue(behaviour.GetType(), out named))
        {
            foreach (string entry in named)
            {
                string[] parts = entry.Split(':');
                FieldInfo field = behaviour.GetType().GetField(parts[0]);
                Transform parent = parts.Length > 1 ? ((GameObject)behaviour.GetType().GetField(parts[1]).GetValue(behaviour)).transform : behaviour.transform;
                field.SetValue(behaviour, UnityEngine.Object.Instantiate((GameObject)field.GetValue(behaviour), parent));
            }
        }
        // The department heading's hire button opens the hiring panel (in its view).
        DepartmentHeadingController heading = behaviour as DepartmentHeadingController;
        if (heading != null)
        {
            heading.m_buttonHire.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                heading.m_hiringPanel.transform.parent.gameObject.SetActive(true);
                heading.m_hiringPanel.SetActive(true);
            });
        }
        // The building panel's bulldoze, bulldoze-foundations and undo buttons (the scene repeats
        // them on its sub-panels): one button each.
        BuildingPanelController building = behaviour as BuildingPanelController;
        if (building != null)
        {
            building.m_buttonsBulldoze = new[] { SceneButton(building, "ButtonBulldoze") };
            building.m_buttonsBulldozeFoundations = new[] { SceneButton(building, "ButtonBulldozeFoundations") };
            building.m_buttonsUndo = new[] { SceneButton(building, "ButtonUndo") };
        }
        // The debug panel, closed until the pause menu's debug button opens it, holds its tools, its
        // inspector (a scroll view whose content is the map editor's debug inspector) and its
        // procedures overview; the tools tab holds the diagnosis list (a button a condition).
        DebugControllerEngine debug = behaviour as DebugControllerEngine;
        if (debug != null)
        {
            debug.m_debugPanel.SetActive(false);
            foreach (GameObject tab in new[] { debug.m_toolsPanel, debug.m_inspectorPanel, debug.m_proceduresPanel })
            {
                tab.transform.SetParent(debug.m_debugPanel.transform, false);
            }
            debug.m_inspectorPanel.GetComponent<UnityEngine.UI.ScrollRect>();
            debug.m_inspectorPanel.transform.Find("Content").gameObject.AddComponent<InspectorDebugController>().gameObject.AddComponent<DebugInspectorController>();
            debug.m_proceduresPanel.AddComponent<ProcedurePanelController>();
            debug.m_toolsPanel.transform.Find("DiagnosisList").gameObject.AddComponent<CreateDiagnosisListController>();
        }
        // The map editor's debug inspector is the debug panel's inspector content.
        MapEditorUIController editor = behaviour as MapEditorUIController;
        if (editor != null)
        {
            editor.m_debugInspectorController = ScenePanel<DebugControllerEngine>().m_inspectorPanel.transform.Find("Content").gameObject;
            // The new-floor dialog, closed until its button opens it, with its controller.
            editor.m_panelConfirmAddFloor.SetActive(false);
            editor.m_panelConfirmAddFloor.AddComponent<ConfirmNewFloorController>();
        }
        SelectDepartmentIconPanelController departments = behaviour as SelectDepartmentIconPanelController;
        if (departments != null)
        {
            // Its m_mainPanel is its own list panel (hidden on a pick), not the game's main panel; the
            // current department's button (the department card's) shows it again.
            departments.m_mainPanel = new GameObject("m_mainPanel");
            departments.m_departmentManagementButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => departments.m_mainPanel.SetActive(true));
            departments.m_employeesTable.SetActive(false);
        }
        // The skill panel's specialization pickers start closed; the second one offers the second level.
        CharacterPanelSkillPanelController skills = behaviour as CharacterPanelSkillPanelController;
        if (skills != null)
        {
            skills.m_selectFirstSpecializationPanel.SetActive(false);
            skills.m_selectSecondSpecializationPanel.SetActive(false);
            skills.m_selectSecondSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_specializationLevel = DisplayedSpecializationLevel.DOCTOR_SECOND;
        }
        EditNamePanelController names = behaviour as EditNamePanelController;
        if (names != null)
        {
            names.m_textName.GetComponentInChildren<UnityEngine.UI.InputField>().textComponent = names.m_textName.GetComponentsInChildren<UnityEngine.UI.Text>()[1];
            names.m_textLastName.GetComponentInChildren<UnityEngine.UI.InputField>().textComponent = names.m_textLastName.GetComponentsInChildren<UnityEngine.UI.Text>()[1];
        }
        foreach (KeyValuePair<string, int> row in sm_rows)
        {
            FieldInfo field = behaviour.GetType().GetField(row.Key);
            FieldInfo background = behaviour.GetType().GetField(row.Key + "BackGround");
            for (int i = 0; field != null && i < row.Value; i++)
            {
                ((List<GameObject>)field.GetValue(behaviour)).Add((GameObject)UnityEngine.Object.Instantiate(Resources.Load(row.Key), behaviour.transform));
                // The hiring panel's role buttons carry their icon (a placeholder index, as the day-shift button's).
                if (behaviour is HiringPanelController)
                {
                    ((List<GameObject>)field.GetValue(behaviour))[i].GetComponentInChildren<IconButtonController>().m_iconIndex = 298;
                }
                if (background != null)
                {
                    ((List<GameObject>)background.GetValue(behaviour)).Add((GameObject)UnityEngine.Object.Instantiate(Resources.Load(row.Key), behaviour.transform));
                }
            }
        }
        // The save/load panel's file list writes the chosen name into the panel's name field.
        SaveLoadPanelController panel = behaviour as SaveLoadPanelController;
        if (panel != null)
        {
            panel.GetComponentInChildren<FileList>().m_inputFileName = panel.m_limitedTextField;
        }
        // The pause menu's dialogs: the create-scenario panel holds its controller, the new-map
        // panel's size lists hold plain numbers (the map's width and height in tiles), up to the 96
        // tiles a side the map renderer's layers hold.
        InGameMenuController menu = behaviour as InGameMenuController;
        if (menu != null)
        {
            // No dialog is open when the scene starts; the debug button opens the debug panel.
            menu.m_activeDialogPanel = null;
            menu.m_debugPanel = ScenePanel<DebugControllerEngine>().m_debugPanel;
            menu.m_prefabCreateScenarioPanel.GetComponent<CreateScenarioController>();
            foreach (string size in new[] { "DropdownWidth", "DropdownHeight" })
            {
                menu.m_prefabNewMapPanel.transform.Find(size).GetComponent<UnityEngine.UI.Dropdown>().options = new List<UnityEngine.UI.Dropdown.OptionData> {
                    new UnityEngine.UI.Dropdown.OptionData("64"), new UnityEngine.UI.Dropdown.OptionData("96") };
            }
        }
    }

    static T ScenePanel<T>() where T : UnityEngine.Object
    {
        return (T)UnityEngine.Object.FindObjectsOfType(typeof(T))[0];
    }

    static GameObject[] Slots(Component panel)
    {
        GameObject blank = (GameObject)Resources.Load("Slot");
        return new[] { 0, 1, 2 }.Select(i => (GameObject)UnityEngine.Object.Instantiate(blank, panel.transform)).ToArray();
    }

    static GameObject SceneButton(MonoBehaviour owner, string name)
    {
        return (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/" + name), owner.transform);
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
