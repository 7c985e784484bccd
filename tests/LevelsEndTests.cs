using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 34: the levels played to their ends; the sandbox's random events unlocked by play.
public class LevelsEndTests
{
    // J45: the sandbox's insurer unlocks random events once its first patient is treated; the next
    // night offers one in its popup.
    [Fact]
    public void TheFirstTreatedPatientUnlocksRandomEventsAndOneIsOffered()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Department emergency = PatientVisitTests.StartWithClinic(out doctor, 34, true);
            // All unlocked (the ambulances too), the clinic made able to take events: night staff, a
            // stretcher, an ambulance on the lot.
            AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
            HiringManager.Instance.m_shift = Shift.NIGHT;
            PatientVisitTests.Hire(emergency, candidates.m_availableReceptionists, 14, 8);
            PatientVisitTests.Hire(emergency, candidates.m_availableNormalDoctors, 25, 8);
            HiringManager.Instance.m_shift = Shift.DAY;
            PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 20, 9, Direction.SW);
            PatientVisitTests.Object("COMPOSITE_OBJECT_AMBULANCE_01", 4, 4, Direction.NE);
            EngineLoop.RunFrames(2);
            Assert.True(emergency.IsDepartmentEventFunctional());
            Assert.False(InsuranceManager.Instance.m_state.m_randomEventsUnlocked);

            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(EngineLoop.RunUntil(() => Hospital.Instance.m_state.m_dailyStatistics.m_treatedPatients > 0, 3000));
            Assert.True(InsuranceManager.Instance.m_state.m_randomEventsUnlocked);
            Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_OBJECTIVE_PASSED");

            PopupPanelController popup = NotificationPanelController.Instance.m_popupPanel.GetComponent<PopupPanelController>();
            int day = DayTime.Instance.GetDay();
            Assert.True(EngineLoop.RunUntil(() => popup.gameObject.activeSelf && TutorialController.Instance.m_state.m_randomEvent != null, 20000));
            Assert.Equal(day + 1, DayTime.Instance.GetDay());
            Assert.Equal("NOTIF_RANDOM_EVENT_START", NotificationManager.GetInstance().m_messages.Last().m_textTitleLocID);
            Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
            SandboxTests.ExitToMenu();
        }));
    }

    // J61: campaign 01 from the Campaign tab; its clinic built, its insurer's patients treated pass
    // its first task: the script shows its next text and moves to its second task.
    [Fact]
    public void Campaign01PassesItsFirstTaskByTreatingPatients()
    {
        SandboxTests.RunLogged(() => LevelsRunTests.Unlocked("LEVEL_CAMPAIGN_01", () =>
        {
            UnityEngine.Random.InitState(1);
            GlobalScript script = LevelsRunTests.StartLevel("LEVEL_CAMPAIGN_01", "Welcome to your new hospital.");
            LevelsRunTests.Next(2);
            Assert.Equal("WAITING_TASK", script.m_stateData.m_state);
            Entity doctor;
            PatientVisitTests.BuildClinic(out doctor);
            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            Assert.True(EngineLoop.RunUntil(() => script.m_stateData.m_state == "WAITING_FIRST_PATIENTS_TREATED", 4000));
            Assert.True(TutorialController.Instance.m_tutorialTextBox.activeSelf);
            Assert.Equal("CAMPAIGN_01_TREATED_FIRST_PATIENTS", TutorialController.Instance.m_state.m_currentMessageLocID);
            LevelsRunTests.Next(1);
            Assert.Equal("WAITING_SECOND_TASK", script.m_stateData.m_state);
            SandboxTests.ExitToMenu();
        }));
    }
}
