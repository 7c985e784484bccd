using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J36's ICU and stabilization and J61's tutorial 04, on the shipped data, behind the launch check.
public class EmergencyTests
{
    // J61: tutorial 04 (its map: the emergency department's observation room and trauma center) from
    // its welcome text box, by Next, through the observation step (the camera on the observation
    // room) to the trauma center's.
    [Fact]
    public void Tutorial04ShowsTheObservationRoomAndTheTraumaCenter()
    {
        SandboxTests.RunLogged(() =>
        {
            TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
            chooser.m_campaignButton.GetComponent<Button>().onClick.Invoke();
            chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == "LEVEL_TUTORIAL_04")
                .GetComponent<Button>().onClick.Invoke();
            SandboxTests.StartAndLoad(chooser);
            EngineLoop.RunFrame();
            GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Single();
            Assert.Equal("LevelScriptTutorial04", script.GetType().Name);
            Assert.Equal("TUTORIAL_TEXT_WELCOME_HOSPITALIZATION", TutorialController.Instance.m_state.m_currentMessageLocID);
            Button next = TutorialController.Instance.m_tutorialTextBoxNextButton.GetComponentInChildren<Button>();
            next.onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("TUTORIAL_TEXT_HOSPITAL_OVERVIEW", TutorialController.Instance.m_state.m_currentMessageLocID);
            next.onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_SENT", TutorialController.Instance.m_state.m_currentMessageLocID);
            Assert.Equal("OBSERVATION_SENT", script.m_stateData.m_state);
            next.onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_OVERVIEW", TutorialController.Instance.m_state.m_currentMessageLocID);
            SandboxTests.ExitToMenu();
        });
    }
}
