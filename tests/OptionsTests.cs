using System;
using System.IO;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J10-J12, J17, J18, J51, J52: options, language, views and keys, driven as a player drives them
// (keys through the engine stand-in's Input, buttons through their onClick) in the title and a sandbox game.
public class OptionsTests
{
    // A key pressed for one frame, then let go.
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.RunFrame();
        Input.SetKey(key, false);
        EngineLoop.RunFrame();
    }

    // J17, J52: Tab and F2-F4 switch the game mode; the building view freezes the simulation.
    [Fact]
    public void KeysSwitchTheGameModeAndTheBuildingViewFreezesTime()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            // Tab: from the game to building, on its last tool category (the foundations, a floors view).
            Press(KeyCode.Tab);
            Assert.Equal(ViewModes.BUILDING_FLOORS, ViewModeController.Instance.m_currentMode);
            Assert.True(BuildingPanelController.Instance.gameObject.activeInHierarchy);
            float hours = DayTime.Instance.GetDayTimeHours();
            EngineLoop.RunFrames(20);
            Assert.Equal(hours, DayTime.Instance.GetDayTimeHours());

            Press(KeyCode.F4);
            Assert.Equal(ViewModes.LOGISTICS, ViewModeController.Instance.m_currentMode);
            Press(KeyCode.F2);
            Assert.Equal(ViewModes.GAME_WALLS, ViewModeController.Instance.m_currentMode);
            Assert.False(BuildingPanelController.Instance.gameObject.activeSelf);
            EngineLoop.RunFrames(20);
            Assert.NotEqual(hours, DayTime.Instance.GetDayTimeHours());
            Assert.Equal(0, EngineLoop.ExceptionCount);
            SandboxTests.ExitToMenu();
        });
    }

    // An input axis held for one frame, then let go.
    static void Press(string axis)
    {
        Input.SetAxis(axis, 1f);
        EngineLoop.RunFrame();
        Input.SetAxis(axis, 0f);
        EngineLoop.RunFrame();
    }

    // J18, J52: the camera axes move, rotate and zoom it (zoom held within the tweakable limits), the
    // floor axes step through the floors (ground and roof here) and the wall axes the wall modes.
    [Fact]
    public void AxesMoveZoomAndRotateTheCameraStepFloorsAndWalls()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            EngineLoop.FrameStep = 0.1f;
            Vector3 position = Camera.main.transform.position;
            Input.SetAxis("Horizontal", 1f);
            EngineLoop.RunFrames(2);
            Input.SetAxis("Horizontal", 0f);
            Assert.True(Camera.main.transform.position.x > position.x);
            for (int i = 0; i < 20; i++)
                Press("Zoom out");
            Assert.Equal(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_VIEW_SIZE").Value, Camera.main.orthographicSize);
            for (int i = 0; i < 20; i++)
                Press("Zoom in");
            Assert.Equal(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MIN_VIEW_SIZE").Value, Camera.main.orthographicSize);
            Direction rotation = Hospital.Instance.m_state.m_rotation;
            Press("Rotate view (cw)");
            Assert.Equal(MapEditorController.RotateDirection90CW(rotation), Hospital.Instance.m_state.m_rotation);

            Assert.Equal(2, Hospital.Instance.m_floors.Count);
            Press("Floor up");
            Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
            Press("Floor up");
            Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
            Press("Floor down");
            Assert.Equal(0, Hospital.Instance.m_currentFloorIndex);

            Press("Walls up");
            Assert.Equal(WallVisibility.FULLY_VISIBLE, SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value);
            Press("Walls down");
            Press("Walls down");
            Assert.Equal(WallVisibility.CROSS_SECTION_ALWAYS, SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value);
            Assert.Equal(0, EngineLoop.ExceptionCount);
            SandboxTests.ExitToMenu();
        });
    }
}
