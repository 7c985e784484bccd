using System.Collections.Generic;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J45: a random event offered by its popup after midnight, accepted or declined; J44: the graphs.
public class EventsTests
{
    static void Click(GameObject button)
    {
        button.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
    }

    // The staffed clinic made able to take events: night staff, a stretcher, an ambulance on the
    // lot (ambulances unlocked by the second insurer), random events unlocked by its first treated
    // patient (the default insurer's reward).
    static Department StartWithWorkingEmergency()
    {
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor, 1);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
        HiringManager.Instance.m_shift = Shift.NIGHT;
        PatientVisitTests.Hire(emergency, candidates.m_availableReceptionists, 14, 8);
        PatientVisitTests.Hire(emergency, candidates.m_availableNormalDoctors, 25, 8);
        HiringManager.Instance.m_shift = Shift.DAY;
        PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 20, 9, Direction.SW);
        ManagementTests.UnlockAmbulances();
        PatientVisitTests.Object("COMPOSITE_OBJECT_AMBULANCE_01", 4, 4, Direction.NE);
        EngineLoop.RunFrames(2);
        Assert.True(emergency.IsDepartmentEventFunctional());
        LevelsEndTests.TreatTheFirstPatient();
        return emergency;
    }

    // The day's random event comes after midnight, in a popup that pauses the game.
    static PopupPanelController RunToTheOffer()
    {
        DayTime.Instance.m_persistentData.m_currentTimeHours = 23.5;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        PopupPanelController popup = NotificationPanelController.Instance.m_popupPanel.GetComponent<PopupPanelController>();
        Assert.True(SandboxTests.RunUntil(() => popup.gameObject.activeSelf && TutorialController.Instance.m_state.m_randomEvent != null, 1000));
        Assert.Equal("NOTIF_RANDOM_EVENT_START", NotificationManager.GetInstance().m_messages.Last().m_textTitleLocID);
        Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
        EngineLoop.RunFrame();
        return popup;
    }

    // The walk-in events (a pandemic, a natural disaster's first wave) are taken; the crash's
    // patients come by ambulance.
    [Fact]
    public void AnAcceptedRandomEventsPatientsComeIn()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(AcceptAnEvent));
    }

    static void AcceptAnEvent()
    {
        StartWithWorkingEmergency();
        PopupPanelController popup = RunToTheOffer();
        // The crash's patients are brought by ambulance: the walk-in events are taken.
        for (int day = 0; TutorialController.Instance.m_state.m_randomEvent.EventScriptName == "EventScriptCrash" && day < 10; day++)
        {
            Click(popup.m_buttonA);
            popup = RunToTheOffer();
        }
        string offered = TutorialController.Instance.m_state.m_randomEvent.DatabaseID.ToString();
        int announced = TutorialController.Instance.m_state.m_randomEventVariant;
        Click(popup.m_buttonC);
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal(1, GlobalScriptManager.GetInstance().GetEventCount());
        GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Last();
        Assert.Equal(offered, script.m_stateData.m_event.Entry.DatabaseID.ToString());
        // The variation the popup announced plays.
        Assert.Equal(announced, script.m_stateData.m_variationIndex);
        List<Entity> patients = script.m_stateData.m_characters.Select(p => p.GetEntity()).ToList();
        Assert.Equal(script.m_stateData.m_event.Entry.m_variations[announced].PatientCount, patients.Count);

        // They walk in and are received at the reception.
        var states = patients.ToDictionary(p => p, p => new HashSet<PatientState>());
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity p in patients)
                states[p].Add(p.GetComponent<BehaviorPatient>().m_state.m_patientState);
            return states.Values.All(s => s.Contains(PatientState.ExaminedAtReception));
        }, 3000));
        Assert.All(patients, p => Assert.Equal(PatientEventState.ACTIVE, p.GetComponent<BehaviorPatient>().m_state.m_eventState));

        // Both cured, the event ends in success and pays its reward.
        Assert.True(SandboxTests.RunUntil(() => GlobalScriptManager.GetInstance().GetEventCount() == 0, 3000));
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_EVENT_SUCCESSFUL");
        Assert.Equal(1, Hospital.Instance.m_state.m_dailyStatistics.m_successfullEvents);
        Assert.Equal(1000, Hospital.Instance.m_state.m_dailyStatistics.m_incomeEvents);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void ADeclinedRandomEventStartsNothingAndANewOneComesTheNextNight()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(DeclineAnEvent));
    }

    static void DeclineAnEvent()
    {
        StartWithWorkingEmergency();
        PopupPanelController popup = RunToTheOffer();
        int characters = Hospital.Instance.m_characters.Count;
        Click(popup.m_buttonA);
        Assert.False(popup.gameObject.activeSelf);
        Assert.NotEqual(0, GameTimeController.Instance.TimeMultiplier);
        Assert.Equal(0, GlobalScriptManager.GetInstance().GetEventCount());
        Assert.Null(TutorialController.Instance.m_state.m_randomEvent);
        Assert.DoesNotContain(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_RANDOM_EVENT_START");
        Assert.DoesNotContain(Hospital.Instance.m_characters.Skip(characters), c => c.GetComponent<BehaviorPatient>() != null && c.GetComponent<BehaviorPatient>().m_state.m_fromEvent);
        // The next night offers an event again.
        int day = DayTime.Instance.GetDay();
        RunToTheOffer();
        Assert.Equal(day + 1, DayTime.Instance.GetDay());
        SandboxTests.ExitToMenu();
    }

    // J44: the statistics tab's graphs after the first day: one point each, at the left edge.
    [Fact]
    public void TheGraphsDrawTheFirstDayAtTheLeftEdge()
    {
        SandboxTests.RunLogged(DrawTheFirstDay);
    }

    static void DrawTheFirstDay()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        DayTime.Instance.m_persistentData.m_currentTimeHours = 23.5;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => DayTime.Instance.GetDay() == 2, 400));
        Click(MainPanelController.sm_instance.m_buttonHospitalManagementStatistics);
        EngineLoop.RunFrame();
        GameObject tab = HospitalManagementPanelController.Instance.m_tabStatistics;
        Assert.True(tab.activeSelf);
        Assert.Single(Hospital.Instance.m_state.m_statisticsHistory);
        Assert.Equal(0f, tab.GetComponentInChildren<ProfitGraphController>().GetComponent<UILineRenderer>().Points[0].x);
        Assert.Equal(0f, tab.GetComponentInChildren<PatientGraphController>().GetComponent<UILineRenderer>().Points[0].x);
        SandboxTests.ExitToMenu();
    }
}
