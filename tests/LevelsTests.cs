using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J61, J62, J08, J64: level scripts, in-game tutorials, the DLC tab and the debug tools, behind the
// launch check.
public class LevelsTests
{
    // J62: F1 opens the in-game tutorial list (keyboard controls, then one entry per tutorial); an
    // entry's button shows its first page.
    [Fact]
    public void F1OpensTheInGameTutorialListAndAPage()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            Input.SetKey(KeyCode.F1, true);
            EngineLoop.RunFrame();
            Input.SetKey(KeyCode.F1, false);
            TutorialInGameListController list = TutorialController.Instance.m_ingameTutorialListPanel.GetComponent<TutorialInGameListController>();
            Assert.True(list.gameObject.activeSelf);
            EngineLoop.RunFrame();
            Assert.Equal(2, list.m_tutorialButtons.Count);

            list.m_tutorialButtons[1].GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.False(list.gameObject.activeSelf);
            Assert.Equal("Open the hiring panel and pick a candidate for the department.",
                TutorialController.Instance.m_ingameTutorialTextBox.GetComponentInChildren<Text>().text);
            SandboxTests.ExitToMenu();
        });
    }

    // J64: with the debug tools on (what -debugtools on the Player's command line sets), the pause
    // menu shows the debug button and the panel's add-patients button brings twenty patients.
    [Fact]
    public void DebugPanelAddsPatients()
    {
        SandboxTests.RunLogged(() =>
        {
            DebugControllerEngine.m_debugToolsEnabled = true;
            try
            {
                SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
                EngineLoop.RunFrame();
                Assert.True(InGameMenuController.Instance.m_buttonDebugTools.activeSelf);
                DebugControllerEngine debug = (DebugControllerEngine)UnityEngine.Object.FindObjectsOfType(typeof(DebugControllerEngine))[0];
                Func<int> patients = () => Hospital.Instance.m_characters.Count(c => c.GetComponent<BehaviorPatient>() != null);
                int before = patients();
                debug.m_buttonDebugAddPatients.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrames(2);
                Assert.Equal(before + 20, patients());
                SandboxTests.ExitToMenu();
            }
            finally
            {
                DebugControllerEngine.m_debugToolsEnabled = false;
            }
        });
    }
}
