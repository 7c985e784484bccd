using System;
using System.IO;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J21-J30: building mode as a player builds, in a sandbox game behind the launch check: the game
// mode panel's building button, the building panel's tool buttons, the mouse over the map.
public class BuildingTests
{
    internal static BuildingPanelController Panel { get { return BuildingPanelController.Instance; } }

    internal static int Balance { get { return Hospital.Instance.m_state.m_budget.m_currentBalance; } }

    static Floor Ground { get { return Hospital.Instance.GetGroundFloor(); } }

    internal static void Click(GameObject button)
    {
        button.GetComponent<IconButtonController>().OnClick();
        EngineLoop.RunFrames(2);
    }

    // The mouse over a point of the current floor (tile centres at whole numbers), on the screen
    // through the main camera.
    internal static void Hover(float x, float y)
    {
        Vector3 iso = IsometricUtils.WorldToIsometric(new Vector3(x, y, 0f)) + IsometricUtils.GetFloorOffsetFixedZ(Hospital.Instance.m_currentFloorIndex);
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(iso.x, iso.y, 0f)));
        Assert.InRange(Input.mousePosition.x, 0, Screen.width);
        Assert.InRange(Input.mousePosition.y, 0, Screen.height);
    }

    // A press on one tile, a drag over frames to another and the release there.
    internal static void Drag(float x0, float y0, float x1, float y1)
    {
        Hover(x0, y0);
        EngineLoop.RunFrame();
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrame();
        Hover(x1, y1);
        EngineLoop.RunFrames(2);
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrame();
    }

    // A click on one tile.
    internal static void Press(int x, int y)
    {
        Hover(x, y);
        EngineLoop.RunFrame();
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrame();
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrame();
    }

    // A button the map editor made on one of its panels (palettes, type lists), by its place there.
    static Button PanelButton(GameObject panel, int index)
    {
        return panel.GetComponentsInChildren<Button>(true)[index];
    }

    static Tile TileAt(int x, int y)
    {
        return Ground.m_mapPersistentData.m_tiles[x, y];
    }

    static GameDBWall WallSE(int x, int y)
    {
        return Ground.m_mapPersistentData.m_tileWalls[x, y].m_wallSE;
    }

    // The object panel's button of an object type (the panel lists the category's objects by name).
    internal static void ObjectButton(string id)
    {
        TypeButton(MapEditorUIController.Instance.m_objectPanel, id);
    }

    internal static void TypeButton(GameObject panel, string id)
    {
        string name = StringTable.GetInstance().GetLocalizedText(id);
        foreach (BuildingModeButtonController button in panel.GetComponentsInChildren<BuildingModeButtonController>())
        {
            if (button.GetComponentInChildren<Text>().text == name)
            {
                button.GetComponentInChildren<Button>().onClick.Invoke();
                EngineLoop.RunFrames(2);
                return;
            }
        }
        Assert.True(false, "no button for " + id);
    }

    internal static TileObject ObjectAt(int x, int y)
    {
        System.Collections.Generic.List<TileObject> objects = Ground.m_tileObjects[x, y].GetAllObjects();
        return objects.Count > 0 ? objects[0] : null;
    }

    internal static void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.RunFrame();
        Input.SetKey(key, false);
        EngineLoop.RunFrame();
    }

    internal static Room RoomAt(int x, int y)
    {
        return Ground.m_roomTiles[x, y];
    }

    internal static void StartSandbox()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        EngineLoop.FrameStep = 0.1f;
        EngineLoop.RunFrames(2);
        Click(GameModePanelController.Instance.m_buttonBuilding);
    }

    // Building mode with foundations laid over tiles 40..50 x 40..46, in the camera's view.
    internal static void StartWithFoundations()
    {
        StartSandbox();
        Click(Panel.m_buttonFoundations);
        Drag(40, 40, 50, 46);
    }

    static byte Foundation(int x, int y)
    {
        return Ground.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y];
    }

    internal static int WallCount()
    {
        int count = 0;
        foreach (TileWalls walls in Ground.m_mapPersistentData.m_tileWalls)
            count += (walls.m_wallSW != null ? 1 : 0) + (walls.m_wallSE != null ? 1 : 0);
        return count;
    }

    // J21: foundations dragged out, foundation walls added by their button, foundations bulldozed.
    [Fact]
    public void FoundationsAreLaidWalledAndBulldozed()
    {
        SandboxTests.RunLogged(() =>
        {
            StartSandbox();
            int balance = Balance;
            Click(Panel.m_buttonFoundations);
            Assert.Equal(MapEditorState.PlacingFoundations, MapEditorController.sm_instance.m_mapEditorState);
            Drag(40, 40, 50, 46);
            Assert.Equal((byte)FoundationType.FLOOR, Foundation(40, 40));
            Assert.Equal((byte)FoundationType.FLOOR, Foundation(50, 46));
            Assert.NotEqual((byte)FoundationType.FLOOR, Foundation(51, 46));
            Assert.Equal("FLOOR_TYPE_CONSTRUCTION", Ground.m_mapPersistentData.m_tiles[45, 43].m_floorType.DatabaseID.ToString());
            // 50 a foundation tile, the brick floor's price for each of the 40 edge tiles around.
            Assert.Equal(11 * 7 * 50 + 40 * Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK").Cost, balance - Balance);

            Assert.Equal(0, WallCount());
            Click(MapEditorUIController.Instance.m_buttonAddFoundationWalls);
            // Walls along the foundations' outline, two sides of 11 tiles and two of 7.
            Assert.Equal(2 * (11 + 7), WallCount());

            Click(Panel.m_buttonsBulldozeFoundations[0]);
            Drag(40, 40, 44, 46);
            Assert.NotEqual((byte)FoundationType.FLOOR, Foundation(42, 43));
            Assert.Equal((byte)FoundationType.FLOOR, Foundation(46, 43));
            SandboxTests.ExitToMenu();
        });
    }

    // J22: an indoor floor type and a colour of the palette painted over the foundations, an outdoor
    // one around them (it leaves the indoor tiles), a tile's type and colour cloned.
    [Fact]
    public void FloorsArePaintedAndCloned()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Click(Panel.m_buttonFloors);
            MapEditorUIController.Instance.OnFloorButtonAction("FLOOR_TYPE_LINOLEUM");
            PanelButton(MapEditorUIController.Instance.m_tileColorsPanel, 1).onClick.Invoke();
            GameDBColor blue = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_FLOORS").Colors[1];
            int balance = Balance;
            Drag(41, 41, 44, 43);
            Assert.Equal("FLOOR_TYPE_LINOLEUM", TileAt(42, 42).FloorType.DatabaseID.ToString());
            Assert.Equal(blue.B / 256f, TileAt(44, 43).m_color.b, 3);
            Assert.Equal("FLOOR_TYPE_CONSTRUCTION", TileAt(45, 42).FloorType.DatabaseID.ToString());
            Assert.Equal(4 * 3 * 20, balance - Balance);

            Panel.OnButtonFloorsOutdoorsClicked();
            MapEditorUIController.Instance.OnFloorButtonAction("FLOOR_TYPE_GRASS");
            Drag(36, 42, 44, 42);
            Assert.Equal("FLOOR_TYPE_GRASS", TileAt(37, 42).FloorType.DatabaseID.ToString());
            Assert.Equal("FLOOR_TYPE_LINOLEUM", TileAt(42, 42).FloorType.DatabaseID.ToString());
            Assert.Equal("FLOOR_TYPE_GRASS", MapEditorUIController.Instance.m_lastOutdoorFloorTypeDatabaseID);
            Assert.Equal("FLOOR_TYPE_LINOLEUM", MapEditorUIController.Instance.m_lastFloorTypeDatabaseID);

            Click(Panel.m_buttonCloneFloor);
            Assert.Equal(MapEditorState.CloningFloor, MapEditorController.sm_instance.m_mapEditorState);
            Press(43, 42);
            Assert.Equal(MapEditorState.PlacingFloor, MapEditorController.sm_instance.m_mapEditorState);
            Assert.Equal("FLOOR_TYPE_LINOLEUM", MapEditorController.sm_instance.m_currentObjectDatabaseID);
            Assert.Equal(TileAt(43, 42).m_color, MapEditorUIController.Instance.m_materialColorFloors);
            SandboxTests.ExitToMenu();
        });
    }

    // J23: a wall line dragged along a tile edge, a rectangle of walls around an area, a line
    // deleted, a wall's type cloned.
    [Fact]
    public void WallsAreBuiltDeletedAndCloned()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Click(Panel.m_buttonWalls);
            Assert.Equal(MapEditorState.PlacingWall, MapEditorController.sm_instance.m_mapEditorState);
            MapEditorUIController.Instance.OnWallButtonAction("WALL_TYPE_PLASTER");
            int balance = Balance, walls = WallCount();
            // Along the edge between tiles x = 43 and 44, from y = 41 to 45: four segments.
            Drag(43.25f, 41.25f, 43.25f, 45.25f);
            Assert.Equal("WALL_TYPE_PLASTER", WallSE(44, 43).DatabaseID.ToString());
            Assert.Equal(4, WallCount() - walls);
            Assert.Equal(4 * 30, balance - Balance);

            Click(Panel.m_buttonWallsRectangle);
            Assert.Equal(MapEditorState.PlacingWallRectangle, MapEditorController.sm_instance.m_mapEditorState);
            walls = WallCount();
            Drag(45, 41, 48, 44);
            // The outline of 4 x 4 tiles.
            Assert.Equal(16, WallCount() - walls);

            Click(Panel.m_buttonDeleteWalls);
            Drag(43.25f, 41.25f, 43.25f, 45.25f);
            Assert.Null(WallSE(44, 43));

            Click(Panel.m_buttonCloneWall);
            Press(45, 42);
            // A click beside the rectangle's wall takes its type up (the tool was deleting before).
            Assert.Equal(MapEditorState.PlacingWall, MapEditorController.sm_instance.m_mapEditorState);
            Assert.Equal("WALL_TYPE_PLASTER", MapEditorController.sm_instance.m_currentObjectDatabaseID);
            SandboxTests.ExitToMenu();
        });
    }

    // J25: a chair from the object panel in a colour of its palette, turned round with R (sixteen
    // turns unlock the eagle), placed, picked up and moved, cloned, deleted for a refund.
    [Fact]
    public void ObjectsArePlacedRotatedMovedClonedAndDeleted()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Click(Panel.m_buttonObjects);
            ObjectButton("OBJECT_CHAIR");
            Assert.Equal(MapEditorState.PlacingObject, MapEditorController.sm_instance.m_mapEditorState);
            PanelButton(MapEditorUIController.Instance.m_objectColorsPanel, 1).onClick.Invoke();
            Direction facing = MapEditorController.sm_instance.m_currentObjectOrientation;
            GameDBAchievement eagle = Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_EAGLE");
            for (int i = 0; i < 15; i++)
                Key(KeyCode.R);
            Assert.False(AchievementManager.Instance.IsAchievementUnlocked(eagle));
            Key(KeyCode.R);
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(eagle));
            Key(KeyCode.R);
            Assert.Equal(MapEditorController.RotateDirection90CW(facing), MapEditorController.sm_instance.m_currentObjectOrientation);

            int balance = Balance;
            Press(44, 43);
            TileObject chair = ObjectAt(44, 43);
            Assert.Equal("OBJECT_CHAIR", chair.m_state.m_gameDBObject.Entry.DatabaseID.ToString());
            Assert.Equal(120f / 256f, chair.m_state.m_materialColor.g, 2);
            Assert.Equal(50, balance - Balance);

            // Picked up by a click in the object category, put down elsewhere.
            Click(Panel.m_buttonObjects);
            Press(44, 43);
            Assert.Equal(MapEditorState.MovingObject, MapEditorController.sm_instance.m_mapEditorState);
            Press(47, 43);
            Assert.Null(ObjectAt(44, 43));
            Assert.Equal("OBJECT_CHAIR", ObjectAt(47, 43).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
            Assert.Equal(50, balance - Balance);

            Click(Panel.m_buttonCloneObject);
            Press(47, 43);
            Assert.Equal("OBJECT_CHAIR", MapEditorController.sm_instance.m_currentObjectDatabaseID);
            Press(42, 43);
            Assert.Equal("OBJECT_CHAIR", ObjectAt(42, 43).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
            Assert.Equal(100, balance - Balance);

            // A composite object: both its chairs come down together, for its own price.
            ObjectButton("COMPOSITE_CHAIR_ROW");
            Press(44, 45);
            // (Turned once by the R presses: the second chair beside the first along x.)
            Assert.Equal(ObjectAt(44, 45).m_state.m_compositeParent.GetEntity(), ObjectAt(43, 45).m_state.m_compositeParent.GetEntity());
            Assert.Equal(180, balance - Balance);

            // Deleting gives back the refund percent of the cost.
            Click(MapEditorUIController.Instance.m_buttonDeleteObjects);
            Assert.Equal(MapEditorState.DeletingObjects, MapEditorController.sm_instance.m_mapEditorState);
            Drag(41, 42, 43, 44);
            Assert.Null(ObjectAt(42, 43));
            Assert.NotNull(ObjectAt(47, 43));
            Assert.Equal(180 - 50 * 50 / 100, balance - Balance);
            SandboxTests.ExitToMenu();
        });
    }

    // J26: a waiting room dragged out in the active department, invalid until the chair its type
    // requires stands in it, then deleted.
    [Fact]
    public void RoomsAreDesignatedValidatedAndDeleted()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            Hospital.Instance.SelectDepartment(emergency);
            MapEditorUIController.Instance.OnRoomButtonAction("ROOM_TYPE_WAITING");
            Drag(41, 41, 44, 44);
            Room room = RoomAt(42, 42);
            Assert.Equal("ROOM_TYPE_WAITING", room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            Assert.Equal(emergency, room.m_roomPersistentData.m_department.GetEntity());
            Assert.Equal(room, RoomAt(44, 44));
            Assert.Null(RoomAt(45, 44));
            // Grown from inside over 42..45 x 40..42: its bounds' corner 41,40 is not its tile, nor
            // is the biggest rectangle's start.
            Drag(42, 42, 45, 40);
            Range2i biggest = room.GetBiggestAreaSegment();
            Assert.Equal(room, RoomAt(45, 40));
            Assert.Equal(room, RoomAt(biggest.m_start.m_x, biggest.m_start.m_y));
            Assert.Equal(RoomValidity.MISSING_EQUIPMENT, room.m_roomPersistentData.m_valid & RoomValidity.MISSING_EQUIPMENT);

            Click(Panel.m_buttonObjects);
            ObjectButton("OBJECT_CHAIR");
            Press(42, 42);
            EngineLoop.RunFrames(2);
            // Equipped now; still without walls and a door, so out of the patients' reach.
            Assert.Equal((RoomValidity)0, room.m_roomPersistentData.m_valid & RoomValidity.MISSING_EQUIPMENT);
            Assert.Equal(RoomValidity.INACCESSIBLE, room.m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE);

            Click(MapEditorUIController.Instance.m_buttonDeleteRooms);
            Drag(41, 41, 44, 44);
            Assert.Null(RoomAt(42, 42));
            SandboxTests.ExitToMenu();
        });
    }

    // J29: a wall and a chair bulldozed, then Ctrl+Z puts back the state before, money included.
    [Fact]
    public void BulldozingIsUndoneWithCtrlZ()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Click(Panel.m_buttonWalls);
            Drag(43.25f, 41.25f, 43.25f, 45.25f);
            Click(Panel.m_buttonObjects);
            ObjectButton("OBJECT_CHAIR");
            Press(45, 43);
            int balance = Balance;

            Click(Panel.m_buttonsBulldoze[0]);
            Assert.Equal(MapEditorState.Bulldozing, MapEditorController.sm_instance.m_mapEditorState);
            Drag(42, 41, 46, 45);
            Assert.Null(ObjectAt(45, 43));
            Assert.Null(WallSE(44, 43));
            // The chair's refund percent comes back.
            Assert.Equal(50 * 50 / 100, Balance - balance);

            Input.SetKey(KeyCode.LeftControl, true);
            Key(KeyCode.Z);
            Input.SetKey(KeyCode.LeftControl, false);
            Assert.Equal("OBJECT_CHAIR", ObjectAt(45, 43).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
            Assert.NotNull(WallSE(44, 43));
            Assert.Equal(balance, Balance);
            Assert.False(UndoManager.sm_Instance.UndoAvailable());
            // Nothing more to undo: the undo button says so on the status bar.
            Click(Panel.m_buttonsUndo[0]);
            Assert.True(Panel.IsStatusBarShowingTimedText());
            Assert.NotNull(ObjectAt(45, 43));
            SandboxTests.ExitToMenu();
        });
    }

    // A chair row moved, then a second one placed: Ctrl+Z takes the second one away again.
    [Fact]
    public void PlacingIsUndoneAfterAChairRowIsMoved()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Click(Panel.m_buttonObjects);
            ObjectButton("COMPOSITE_CHAIR_ROW");
            Press(44, 45);
            Click(Panel.m_buttonObjects);
            Press(44, 45);
            Assert.Equal(MapEditorState.MovingCompositeObject, MapEditorController.sm_instance.m_mapEditorState);
            Press(44, 43);
            Assert.NotNull(ObjectAt(44, 43));

            ObjectButton("COMPOSITE_CHAIR_ROW");
            Press(47, 45);
            Assert.NotNull(ObjectAt(47, 45));
            Input.SetKey(KeyCode.LeftControl, true);
            Key(KeyCode.Z);
            Input.SetKey(KeyCode.LeftControl, false);
            Assert.Null(ObjectAt(47, 45));
            Assert.NotNull(ObjectAt(44, 43));
            SandboxTests.ExitToMenu();
        });
    }

    // Without money the tools refuse to build: no foundations, no chair, nothing spent; under the
    // free-building rule they build at any balance, for nothing.
    [Fact]
    public void BuildingIsRefusedWithoutMoneyUnlessFree()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Hospital.Instance.Spend(Balance + 1000, ExpenseCategory.BUILDING);
            Assert.False(Hospital.Instance.m_state.m_budget.AllowsBuilding());
            int balance = Balance;
            Drag(52, 40, 56, 46);
            Assert.NotEqual((byte)FoundationType.FLOOR, Foundation(54, 43));
            Click(Panel.m_buttonObjects);
            ObjectButton("OBJECT_CHAIR");
            Press(44, 43);
            Assert.Null(ObjectAt(44, 43));
            Assert.Equal(balance, Balance);
            SandboxTests.ExitToMenu();

            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            chooser.m_configurationFreeBuildingButton.GetComponentInChildren<Button>().onClick.Invoke();
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.RunFrames(2);
            Click(GameModePanelController.Instance.m_buttonBuilding);
            Hospital.Instance.Spend(Balance + 1000, ExpenseCategory.WAGES);
            balance = Balance;
            Click(Panel.m_buttonFoundations);
            Drag(40, 40, 50, 46);
            Assert.Equal((byte)FoundationType.FLOOR, Foundation(45, 43));
            Assert.Equal(balance, Balance);
            SandboxTests.ExitToMenu();
        });
    }

    // J24: a door and a window put into a wall from the door panel; the Delete key's tool takes
    // the door out again; the double door layout of the panel put in its place.
    [Fact]
    public void DoorsAndWindowsArePlacedAndDeleted()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Click(Panel.m_buttonWalls);
            Drag(43.25f, 41.25f, 43.25f, 45.25f);
            Click(Panel.m_buttonDoors);
            TypeButton(MapEditorUIController.Instance.m_doorPanel, "DOOR_DEFAULT");
            Assert.Equal(MapEditorState.PlacingDoor, MapEditorController.sm_instance.m_mapEditorState);
            int balance = Balance;
            Press(44, 43);
            Door door = Ground.m_mapPersistentData.m_tileWalls[44, 43].m_doorSE;
            Assert.Equal("DOOR_DEFAULT", door.m_state.m_gameDBDoor.Entry.DatabaseID.ToString());
            Assert.Equal(100, balance - Balance);
            TypeButton(MapEditorUIController.Instance.m_doorPanel, "DOOR_WINDOW");
            Press(44, 45);
            Assert.Equal("DOOR_WINDOW", Ground.m_mapPersistentData.m_tileWalls[44, 45].m_doorSE.m_state.m_gameDBDoor.Entry.DatabaseID.ToString());
            Assert.Equal(160, balance - Balance);

            Key(KeyCode.Delete);
            Assert.Equal(MapEditorUIController.KEYWORD_DELETE, MapEditorController.sm_instance.m_currentObjectDatabaseID);
            Press(44, 43);
            Assert.Null(Ground.m_mapPersistentData.m_tileWalls[44, 43].m_doorSE);
            Assert.NotNull(Ground.m_mapPersistentData.m_tileWalls[44, 45].m_doorSE);

            // The double door layout of the door panel, into the same wall.
            TypeButton(MapEditorUIController.Instance.m_doorPanel, "PREFAB_DOOR_DOUBLE");
            Assert.Equal(MapEditorState.PlacingPrefabDoor, MapEditorController.sm_instance.m_mapEditorState);
            balance = Balance;
            Press(44, 42);
            Assert.Equal("DOOR_DEFAULT", Ground.m_mapPersistentData.m_tileWalls[44, 42].m_doorSE.m_state.m_gameDBDoor.Entry.DatabaseID.ToString());
            Assert.NotNull(Ground.m_mapPersistentData.m_tileWalls[44, 43].m_doorSE);
            Assert.Equal(250, balance - Balance);
            // The floor keeps the layout's instance, as for every other layout placed.
            Assert.Equal("PREFAB_DOOR_DOUBLE", Ground.m_prefabInstances[0].m_persistentData.m_prefabObject.Entry.DatabaseID.ToString());
            SandboxTests.ExitToMenu();
        });
    }

    // J28: tiles marked staff only, then part of them closed, by the access buttons and a drag.
    [Fact]
    public void AccessRightsAreMarked()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Click(MapEditorUIController.Instance.m_buttonMarkStaffOnly);
            Assert.Equal(MapEditorState.SettingAccessRights, MapEditorController.sm_instance.m_mapEditorState);
            Drag(41, 41, 44, 44);
            Click(MapEditorUIController.Instance.m_buttonMarkClosed);
            Drag(43, 43, 44, 44);
            AccessRights[,] rights = Ground.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights;
            Assert.Equal(AccessRights.PATIENT_PROCEDURE, rights[41, 41]);
            Assert.Equal(AccessRights.STAFF, rights[44, 44]);
            Assert.NotEqual(AccessRights.PATIENT_PROCEDURE, rights[45, 44]);
            Assert.NotEqual(AccessRights.STAFF, rights[42, 42]);
            SandboxTests.ExitToMenu();
        });
    }

    // J30: an elevator from the elevators category; floors added over the foundations through the
    // new-floor button and its dialog (the elevator copied up), up to the floor limit, where the
    // dialog's confirm button is off; the roof stays on top.
    [Fact]
    public void FloorsAreAddedUpToTheLimit()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Click(Panel.m_buttonElevators);
            ObjectButton("PREFAB_ELEVATOR");
            Assert.Equal(MapEditorState.PlacingPrefabObject, MapEditorController.sm_instance.m_mapEditorState);
            int balance = Balance;
            Press(45, 43);
            Assert.Equal("OBJECT_ELEVATOR", ObjectAt(45, 43).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
            Assert.Equal(2000, balance - Balance);
            Assert.Equal(2, MapEditorController.sm_instance.FloorCount);
            Click(MapEditorUIController.Instance.m_buttonCreateNewFloor);
            ConfirmNewFloorController dialog = MapEditorUIController.Instance.m_panelConfirmAddFloor.GetComponent<ConfirmNewFloorController>();
            Assert.True(dialog.gameObject.activeSelf);
            dialog.m_confirmButton.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.False(dialog.gameObject.activeSelf);
            Assert.Equal(3, MapEditorController.sm_instance.FloorCount);
            Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
            Assert.True(Hospital.Instance.GetRoof().IsRoof());
            Floor first = Hospital.Instance.m_floors[1];
            // The new floor is indoors over the foundations only (their tiles copied).
            Assert.False(first.IsOutdoors(new GLib.Vector2i(45, 43)));
            Assert.True(first.IsOutdoors(new GLib.Vector2i(30, 30)));
            // The elevator goes up with it.
            Assert.Equal("OBJECT_ELEVATOR", first.m_tileObjects[45, 43].GetAllObjects()[0].m_state.m_gameDBObject.Entry.DatabaseID.ToString());
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_GOING_UP")));

            Click(MapEditorUIController.Instance.m_buttonCreateNewFloor);
            dialog.m_confirmButton.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.Equal(4, MapEditorController.sm_instance.FloorCount);
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_TOP_FLOOR")));
            Click(MapEditorUIController.Instance.m_buttonCreateNewFloor);
            Assert.False(dialog.m_confirmButton.GetComponent<Button>().interactable);
            SandboxTests.ExitToMenu();
        });
    }

    // J27: a copy of a built area (a waiting room with its chair) made with the prefab tool and
    // placed elsewhere; saved from the save button's dialog to the player's prefabs, picked from
    // the saved list and deleted.
    [Fact]
    public void UserPrefabsAreCopiedPlacedSavedAndDeleted()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            Hospital.Instance.SelectDepartment(emergency);
            MapEditorUIController.Instance.OnRoomButtonAction("ROOM_TYPE_WAITING");
            Drag(41, 41, 44, 44);
            Click(Panel.m_buttonObjects);
            ObjectButton("OBJECT_CHAIR");
            Press(42, 42);
            int balance = Balance;

            Click(Panel.m_buttonPrefabCreate);
            Assert.Equal(MapEditorState.CreatingPrefab, MapEditorController.sm_instance.m_mapEditorState);
            Drag(40, 40, 45, 45);
            Assert.Equal(MapEditorState.PlacingPrefab, MapEditorController.sm_instance.m_mapEditorState);
            Assert.Equal(7, PrefabManager.sm_instance.m_prefabCopyNW.m_persistentData.m_size.m_x);
            // Put down 12 tiles further along y: the room, its chair and the foundations come along.
            Press(40, 52);
            Assert.Equal("ROOM_TYPE_WAITING", RoomAt(42, 54).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            Assert.Equal("OBJECT_CHAIR", ObjectAt(42, 54).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
            Assert.Equal((byte)FoundationType.FLOOR, Foundation(44, 56));
            // The layout's cost estimate (the chair) and the foundations it lays.
            Assert.True(balance - Balance > PrefabManager.sm_instance.m_prefabCopyNW.m_costEstimation);

            Click(MapEditorUIController.Instance.m_buttonPrefabSave);
            SaveLoadPanelController dialog = InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>();
            dialog.m_limitedTextField.GetComponent<InputField>().text = "clinic";
            dialog.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            string file = Path.Combine(Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath), "clinic.xml");
            Assert.True(File.Exists(file));
            Assert.Equal(DialogType.None, InGameMenuController.Instance.m_activeDialogType);

            // The own-prefabs button lists the copy first, then the saved files.
            GameObject own = Panel.m_departmentPrefabButtons[Panel.m_departmentPrefabButtons.Length - 1];
            Click(own.transform.Find("DepartmentPrefabIcon").gameObject);
            GameObject saved = MapEditorUIController.Instance.m_prefabButtons.Find(b => b.GetComponentInChildren<Text>().text == "clinic.xml");
            saved.GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.Equal(7, PrefabManager.sm_instance.m_prefabCopyNW.m_persistentData.m_size.m_y);
            Click(MapEditorUIController.Instance.m_buttonPrefabDelete);
            Assert.False(File.Exists(file));
            SandboxTests.ExitToMenu();
        });
    }

    // J27: the shipped waiting room layout placed from the general rooms' layout list (walls,
    // door, chairs and the room come down, its price is paid), then moved as a block.
    [Fact]
    public void ShippedRoomLayoutIsPlacedAndMoved()
    {
        SandboxTests.RunLogged(() =>
        {
            StartWithFoundations();
            Hospital.Instance.SelectDepartment(MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")));
            Click(Panel.m_departmentPrefabButtons[0].transform.Find("DepartmentPrefabIcon").gameObject);
            Assert.Equal(BuildingModeCategories.PREFAB_CATEGORY, Panel.m_mainCategory);
            Assert.Single(MapEditorUIController.Instance.m_prefabButtons);
            MapEditorUIController.Instance.m_prefabButtons[0].GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.Equal(MapEditorState.PlacingPrefab, MapEditorController.sm_instance.m_mapEditorState);
            int balance = Balance, walls = WallCount();
            Press(43, 40);
            Assert.Equal(1500, balance - Balance);
            Assert.Equal(16, WallCount() - walls);
            Assert.Equal("ROOM_TYPE_WAITING", RoomAt(44, 41).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            Assert.Equal(RoomAt(44, 41), RoomAt(47, 44));
            Assert.NotNull(ObjectAt(45, 42));
            Assert.NotNull(ObjectAt(46, 42));

            // The move tool lifts the block dragged over and puts it down 12 tiles further on.
            Click(Panel.m_buttonPrefabMove);
            Assert.Equal(MapEditorState.CreatingPrefabToMove, MapEditorController.sm_instance.m_mapEditorState);
            Drag(43, 40, 48, 45);
            Assert.Equal(MapEditorState.MovingPrefab, MapEditorController.sm_instance.m_mapEditorState);
            Assert.Null(RoomAt(45, 42));
            Assert.Null(ObjectAt(45, 42));
            Press(43, 52);
            Assert.Equal(MapEditorState.CreatingPrefabToMove, MapEditorController.sm_instance.m_mapEditorState);
            Assert.Equal("ROOM_TYPE_WAITING", RoomAt(44, 53).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            Assert.NotNull(ObjectAt(45, 54));
            Assert.NotNull(ObjectAt(46, 54));
            Assert.Equal(16, WallCount() - walls);
            SandboxTests.ExitToMenu();
        });
    }
}
