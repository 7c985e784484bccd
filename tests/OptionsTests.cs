using System;
using System.IO;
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
}
