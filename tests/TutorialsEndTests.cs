using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 34: tutorials 02 and 03 played from the Campaign tab to their ends.
public class TutorialsEndTests
{
    static string State(GlobalScript script) { return script.m_stateData.m_state; }

    static void Say(GlobalScript script)
    {
        Console.WriteLine("STEP " + State(script) + " / " + TutorialController.Instance.m_state.m_currentMessageLocID);
    }

    [Fact]
    public void Tutorial02IsPlayedToItsEnd()
    {
        SandboxTests.RunLogged(() =>
        {
            UnityEngine.Random.InitState(1);
            GlobalScript script = LevelsRunTests.StartLevel("LEVEL_TUTORIAL_02", "Welcome! Here you build your first clinic.");
            EngineLoop.FrameStep = 0.1f;
            LevelsRunTests.Next(2);
            BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
            Assert.Equal("WAITING_FOUNDATIONS", State(script));
            BuildingTests.Click(BuildingTests.Panel.m_buttonFoundations);
            // Beside the grass strip along the lot's edge, where patients walk in.
            BuildingPanelTests.PanTo(45, 12);
            Input.SetAxis("Horizontal", 0f);
            Input.SetAxis("Vertical", 0f);
            BuildingTests.Drag(36, 3, 55, 12);
            BuildingTests.Drag(36, 13, 55, 22);
            Say(script);
            Assert.Equal("WAITING_CATEGORIES", State(script));
            LevelsRunTests.Next(2);
            Assert.Equal("WAITING_LOGISTICS", State(script));
            GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Say(script);
            Assert.Equal("WAITING_LOGISTICS_ROOMS", State(script));
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            Assert.Equal(emergency, Hospital.Instance.GetActiveDepartment());
            Console.WriteLine("DEPT " + emergency.GetDepartmentType().DatabaseID + " " + string.Join(",", MapEditorUIController.Instance.m_roomPanel.GetComponentsInChildren<BuildingModeButtonController>(true).Select(b => b.GetComponentInChildren<Text>(true).text + ":" + b.gameObject.activeInHierarchy)));
            foreach (var r in new[] { Tuple.Create("ROOM_TYPE_WC", 38, 12, 40, 14), Tuple.Create("ROOM_TYPE_WAITING", 43, 5, 47, 9), Tuple.Create("ROOM_TYPE_DOCTORS_OFFICE", 49, 5, 52, 8) })
            {
                BuildingPanelTests.ListButton(MapEditorUIController.Instance.m_roomPanel, r.Item1).onClick.Invoke();
                EngineLoop.RunFrames(2);
                BuildingTests.Drag(r.Item2, r.Item3, r.Item4, r.Item5);
                Say(script);
            }
            Assert.Equal("WAITING_BUILD_WALLS", State(script));
            BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
            BuildingTests.Click(BuildingTests.Panel.m_buttonWalls);
            BuildingTests.Click(BuildingTests.Panel.m_buttonWallsRectangle);
            BuildingTests.Drag(38, 12, 40, 14);
            Say(script);
            Assert.Equal("WAITING_BUILD_WALLS_INFO", State(script));
            BuildingTests.Click(BuildingTests.Panel.m_buttonDoors);
            BuildingTests.TypeButton(MapEditorUIController.Instance.m_doorPanel, "DOOR_DEFAULT");
            BuildingTests.Press(38, 13);
            LevelsRunTests.Next(3);
            Say(script);
            Assert.Equal("WAITING_SELECT_ROOM", State(script));
            BuildingTests.Press(45, 7);
            Say(script);
            Assert.Equal("CHECK_ROOM_EQUIPMENT_INFO", State(script));
            LevelsRunTests.Next(2);
            Assert.Equal("CHECK_ROOM_EQUIPMENT_OBJECTIVE", State(script));
            BuildingTests.Click(BuildingTests.Panel.m_buttonObjects);
            foreach (var o in new[] { Tuple.Create("OBJECT_TOILET", 39, 14), Tuple.Create("OBJECT_CHAIR", 44, 6), Tuple.Create("OBJECT_DOCTORS_DESK", 50, 6) })
            {
                BuildingPanelTests.ListButton(MapEditorUIController.Instance.m_objectPanel, o.Item1).onClick.Invoke();
                EngineLoop.RunFrames(2);
                BuildingTests.Press(o.Item2, o.Item3);
                Console.WriteLine("OBJ " + o.Item1 + " " + BuildingTests.ObjectAt(o.Item2, o.Item3));
            }
            EngineLoop.RunFrames(2);
            foreach (Room room in Hospital.Instance.GetGroundFloor().m_rooms)
                Console.WriteLine("ROOM " + room.m_roomPersistentData.m_roomType.Entry.DatabaseID + " " + room.m_roomPersistentData.m_valid);
            Say(script);
            Assert.Equal("WAITING_OPTIONAL_EQUIPMENT", State(script));
            LevelsRunTests.Next(1);
            Assert.Equal("WAITING_INGAME_TUTORIAL", State(script));
            // The in-game tutorials' button, then the hiring tutorial in its list.
            TutorialController.Instance.m_buttonTutorial.GetComponentInChildren<IconButtonController>().OnClick();
            EngineLoop.RunFrames(2);
            Assert.Equal("WAITING_INGAME_TUTORIAL_HIRING", State(script));
            TutorialInGameListController list = TutorialController.Instance.m_ingameTutorialListPanel.GetComponent<TutorialInGameListController>();
            list.m_tutorialButtons[1].GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Say(script);
            Assert.Equal("WAITING_HIRE_DOCTOR", State(script));
            // A doctor from the department heading's hire button, put down in the office.
            DepartmentHeadingController heading = (DepartmentHeadingController)UnityEngine.Object.FindObjectsOfType(typeof(DepartmentHeadingController))[0];
            heading.m_buttonHire.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            HiringPanelController hiring = MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
            hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0].m_buttonHire.GetComponent<Button>().onClick.Invoke();
            StaffingTests.ClickTile(51, 7);
            EngineLoop.RunFrames(2);
            Say(script);
            Assert.Equal("WAITING_SELECT_RADIOLOGY", State(script));
            SandboxTests.ExitToMenu();
        });
    }
}
