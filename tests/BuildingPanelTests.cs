using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J26, J25, J27, J31, J32: what the building panel's lists, the department panel and the department
// heading offer a player, in a sandbox game behind the launch check (BuildingTests' steps).
public class BuildingPanelTests
{
    static MapEditorUIController Editor { get { return MapEditorUIController.Instance; } }

    // The shown button of a list the map editor made (rooms, objects), by the name it shows; the
    // list's next page while it is not on this one.
    internal static Button ListButton(GameObject panel, string id)
    {
        string name = StringTable.GetInstance().GetLocalizedText(id);
        for (int page = 0; page < 10; page++)
        {
            foreach (BuildingModeButtonController button in panel.GetComponentsInChildren<BuildingModeButtonController>())
            {
                if (button.GetComponentInChildren<Text>().text == name)
                    return button.GetComponentInChildren<Button>();
            }
            Assert.True(Editor.m_buttonRight.activeInHierarchy, "no button for " + id);
            Invoke(Editor.m_buttonRight.GetComponent<Button>());
        }
        return null;
    }

    internal static void Invoke(Button button)
    {
        Assert.True(button.gameObject.activeInHierarchy);
        button.onClick.Invoke();
        EngineLoop.RunFrames(2);
    }

    // The arrow keys (the view's axes) held until a tile of the ground floor is well inside the screen.
    internal static void PanTo(float x, float y)
    {
        for (int frame = 0; frame < 500; frame++)
        {
            Vector3 iso = IsometricUtils.WorldToIsometric(new Vector3(x, y, 0f));
            Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(iso.x, iso.y, 0f));
            float horizontal = screen.x < Screen.width / 4 ? -1f : screen.x > Screen.width * 3 / 4 ? 1f : 0f;
            float vertical = screen.y < Screen.height / 4 ? -1f : screen.y > Screen.height * 3 / 4 ? 1f : 0f;
            Input.SetAxis("Horizontal", horizontal);
            Input.SetAxis("Vertical", vertical);
            if (horizontal == 0f && vertical == 0f)
                return;
            EngineLoop.RunFrame();
        }
        Assert.True(false, "the view did not reach " + x + ", " + y);
    }

    // The emergency department picked by its number key.
    static Department PickEmergency()
    {
        Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
        StaffingTests.Press(KeyCode.Alpha1 + Hospital.Instance.m_departments.IndexOf(emergency));
        Assert.Equal(emergency, Hospital.Instance.GetActiveDepartment());
        return emergency;
    }

    // The department bar: a pick hides its list, the current department's button shows it again
    // for another pick.
    [Fact]
    public void TwoDepartmentsArePickedOnTheBar()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            TutorialsEndTests.PickOnBar(Hospital.Instance.m_departments[1]);
            Assert.False(SelectDepartmentIconPanelController.Instance.m_mainPanel.activeSelf);
            TutorialsEndTests.PickOnBar(Hospital.Instance.m_departments[0]);
            SandboxTests.ExitToMenu();
        });
    }

    // J26: the emergency department's waiting room from the room list (the logistics mode lists the
    // active department's rooms), dragged out.
    [Fact]
    public void ARoomIsDesignatedFromTheRoomList()
    {
        SandboxTests.RunLogged(() =>
        {
            BuildingTests.StartWithFoundations();
            Department emergency = PickEmergency();
            GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Invoke(ListButton(Editor.m_roomPanel, "ROOM_TYPE_WAITING"));
            Assert.Equal(MapEditorState.PlacingRoom, MapEditorController.sm_instance.m_mapEditorState);
            BuildingTests.Drag(41, 41, 44, 44);
            Room room = BuildingTests.RoomAt(42, 42);
            Assert.Equal("ROOM_TYPE_WAITING", room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            Assert.Equal(emergency, room.m_roomPersistentData.m_department.GetEntity());
            SandboxTests.ExitToMenu();
        });
    }

    // The logistics view over a reception that is not valid (no desk, walls or door): the mouse over
    // it redraws it, tinted by its type's access rights, frame after frame, without an exception.
    [Fact]
    public void TheLogisticsViewShowsAnInvalidRoom()
    {
        SandboxTests.RunLogged(() =>
        {
            BuildingTests.StartWithFoundations();
            PickEmergency();
            Editor.OnRoomButtonAction("ROOM_TYPE_RECEPTION");
            BuildingTests.Drag(41, 41, 44, 44);
            Room room = BuildingTests.RoomAt(42, 42);
            int exceptions = EngineLoop.ExceptionCount;
            GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            BuildingTests.Hover(42, 42);
            EngineLoop.RunFrames(5);
            Assert.Equal(ViewModes.LOGISTICS, ViewModeController.Instance.m_currentMode);
            Assert.Equal(room, Editor.m_hoverOverObject);
            Assert.True(RoomRenderer.ShowRoomAsBroken(room));
            Assert.Equal(exceptions, EngineLoop.ExceptionCount);
            SandboxTests.ExitToMenu();
        });
    }

    // J25: the doctor's desk from the objects panel's equipment, placed with a click.
    [Fact]
    public void TheDoctorsDeskIsPlacedFromTheObjectsPanel()
    {
        SandboxTests.RunLogged(() =>
        {
            BuildingTests.StartWithFoundations();
            BuildingTests.Click(BuildingTests.Panel.m_buttonObjects);
            Invoke(ListButton(Editor.m_objectPanel, "OBJECT_DOCTORS_DESK"));
            Assert.Equal(MapEditorState.PlacingObject, MapEditorController.sm_instance.m_mapEditorState);
            int balance = BuildingTests.Balance;
            BuildingTests.Press(44, 43);
            Assert.Equal("OBJECT_DOCTORS_DESK", BuildingTests.ObjectAt(44, 43).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
            Assert.Equal(Database.Instance.GetEntry<GameDBObject>("OBJECT_DOCTORS_DESK").Cost, balance - BuildingTests.Balance);
            SandboxTests.ExitToMenu();
        });
    }

    // J27: the building panel's layouts button shows the departments' layout buttons; the general
    // rooms' button lists the shipped waiting room, whose button places it.
    [Fact]
    public void AShippedLayoutIsPlacedThroughItsShownButton()
    {
        SandboxTests.RunLogged(() =>
        {
            BuildingTests.StartWithFoundations();
            PickEmergency();
            Assert.True(BuildingTests.Panel.m_buttonPrefabPlace.activeInHierarchy);
            BuildingTests.Click(BuildingTests.Panel.m_buttonPrefabPlace);
            Assert.Equal(BuildingModeCategories.PREFAB_CATEGORY, BuildingTests.Panel.m_mainCategory);
            GameObject general = BuildingTests.Panel.m_departmentPrefabButtons[0].transform.Find("DepartmentPrefabIcon").gameObject;
            Assert.True(general.activeInHierarchy);
            BuildingTests.Click(general);
            Invoke(Editor.m_prefabButtons.Single().GetComponentInChildren<Button>());
            Assert.Equal(MapEditorState.PlacingPrefab, MapEditorController.sm_instance.m_mapEditorState);
            int balance = BuildingTests.Balance;
            BuildingTests.Press(43, 40);
            Assert.Equal(1500, balance - BuildingTests.Balance);
            Assert.Equal("ROOM_TYPE_WAITING", BuildingTests.RoomAt(44, 41).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            SandboxTests.ExitToMenu();
        });
    }

    // J31: the hiring panel opened by the department heading's hire button (no workspace): a
    // doctor's card hires him, a click on the map puts him down.
    [Fact]
    public void AHireIsOpenedFromTheDepartmentHeading()
    {
        SandboxTests.RunLogged(() =>
        {
            TileObject desk;
            Department emergency = StaffingTests.StartWithOffice(out desk);
            EngineLoop.RunFrames(2);
            DepartmentHeadingController heading = (DepartmentHeadingController)Object.FindObjectsOfType(typeof(DepartmentHeadingController))[0];
            Invoke(heading.m_buttonHire.GetComponent<Button>());
            HiringPanelController hiring = Editor.m_hiringPanel.GetComponent<HiringPanelController>();
            Assert.True(hiring.gameObject.activeInHierarchy);
            Assert.True(HiringManager.Instance.m_workspace == null);
            Entity doctor = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()].m_availableNormalDoctors[0];
            hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0].m_buttonHire.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(MapEditorState.PlacingCharacter, MapEditorController.sm_instance.m_mapEditorState);
            StaffingTests.ClickTile(20, 17);
            Assert.Contains(doctor, Hospital.Instance.m_characters);
            Assert.Equal(emergency, doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
            SandboxTests.ExitToMenu();
        });
    }

    // J33: in an all-unlocked sandbox the building panel's ambulances category lists the
    // ambulance; a click on the map's lot (its markers read and removed at the start) buys it, and
    // it parks there. The map's road runs where the ambulances drive.
    [Fact]
    public void AnAmbulanceIsBoughtAndPlacedOnItsLot()
    {
        SandboxTests.RunLogged(() =>
        {
            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            chooser.m_configurationAllUnlockedButton.GetComponentInChildren<Button>().onClick.Invoke();
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.FrameStep = 0.1f;
            EngineLoop.RunFrames(2);
            Floor ground = Hospital.Instance.GetGroundFloor();
            Assert.Equal(new Vector2i(2, 3), AmbulanceManager.Instance.m_state.m_parkingBottom);
            Assert.Equal(new Vector2i(8, 9), AmbulanceManager.Instance.m_state.m_parkingTop);
            Assert.Null(MapScriptInterface.Instance.FindClosestCenterObjectWithTag(Vector2i.ZERO_VECTOR, 0, "marker_ambulance_parking_top", AccessRights.STAFF, null, true, true, null, null));
            Assert.Equal("FLOOR_TYPE_ROAD", ground.m_mapPersistentData.m_tiles[AmbulanceManager.ROAD_X, 60].FloorType.DatabaseID.ToString());

            BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
            BuildingTests.Click(BuildingTests.Panel.m_buttonAmbulances);
            Assert.Equal(BuildingModeCategories.AMBULANCES, BuildingTests.Panel.m_mainCategory);
            Invoke(ListButton(Editor.m_objectPanel, "COMPOSITE_OBJECT_AMBULANCE_01"));
            PanTo(5, 6);
            int balance = BuildingTests.Balance;
            BuildingTests.Press(5, 6);
            Assert.Equal(1, AmbulanceManager.Instance.GetAmbulanceCount());
            Assert.Equal(Database.Instance.GetEntry<GameDBCompositeObject>("COMPOSITE_OBJECT_AMBULANCE_01").Cost, balance - BuildingTests.Balance);
            Assert.Equal(new Vector2i(5, 6), AmbulanceManager.Instance.m_ambulances[0].m_state.m_parkingPosition);
            SandboxTests.ExitToMenu();
        });
    }
}
