using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J46-J50, J09, J07: saves, autosaves, loads, scenarios and new maps of a sandbox game, through the
// pause menu and the title screen.
public class SavesTests
{
    static string MapsPath { get { return Path.Combine(Application.persistentDataPath, "maps"); } }

    // A staffed clinic run until a patient sits in the waiting room: that patient.
    static uint StartWithPatient()
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Entity patient = null;
        Assert.True(EngineLoop.RunUntil(() => (patient = Hospital.Instance.m_characters.FirstOrDefault(c => c.GetComponent<BehaviorPatient>() != null
            && c.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.WaitingSitting)) != null, 3000));
        return patient.GetEntityID();
    }

    // The pause menu's Save: the screenshot, the name dialog on the next frame, the name typed, Enter.
    static void SaveFromPauseMenu(string name)
    {
        InGameMenuController menu = InGameMenuController.Instance;
        menu.m_saveButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => menu.m_activeDialogType == DialogType.Save, 5));
        menu.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_limitedTextField.GetComponent<InputField>().text = name;
        Input.SetKey(KeyCode.Return, true);
        EngineLoop.RunFrame();
        Input.SetKey(KeyCode.Return, false);
        EngineLoop.RunFrame();
    }

    [Fact]
    public void AHospitalSavedFromThePauseMenuLoadsBackTheSame()
    {
        SandboxTests.RunLogged(SaveAndLoad);
    }

    // What a player sees of the hospital: floors, rooms, characters (where they stand, what a patient
    // is doing), the balance, the day and hour.
    static string Snapshot()
    {
        Hospital hospital = Hospital.Instance;
        var lines = new System.Collections.Generic.List<string> { "floors " + hospital.m_floors.Count,
            "balance " + hospital.m_state.m_budget.m_currentBalance, "day " + DayTime.Instance.GetDay() + " " + DayTime.Instance.GetDayTimeHours() };
        foreach (Floor floor in hospital.m_floors)
            lines.AddRange(floor.m_rooms.Select(r => "room " + r.m_roomPersistentData.m_roomType.Entry.DatabaseID));
        foreach (Entity c in hospital.m_characters)
        {
            BehaviorPatient patient = c.GetComponent<BehaviorPatient>();
            lines.Add("character " + c.GetEntityID() + " " + c.GetComponent<WalkComponent>().m_state.m_currentPosition + (patient == null ? "" : " " + patient.m_state.m_patientState));
        }
        lines.Sort(StringComparer.Ordinal);
        return string.Join("\n", lines);
    }

    static void SaveAndLoad()
    {
        uint waiting = StartWithPatient();
        GameTimeController.Instance.OnSpacePressed();
        string saved = Snapshot();
        SaveFromPauseMenu("clinic");
        Assert.True(File.Exists(Path.Combine(MapsPath, "clinic.zip")));
        Hospital.Instance.Spend(1000, ExpenseCategory.BUILDING);

        // The pause menu's Load: the list selects the newest save, OK loads it over three frames.
        InGameMenuController menu = InGameMenuController.Instance;
        menu.m_loadButton.GetComponent<Button>().onClick.Invoke();
        SaveLoadPanelController panel = menu.m_activeDialogPanel.GetComponent<SaveLoadPanelController>();
        Assert.Equal("clinic.zip", panel.m_limitedTextField.GetComponent<InputField>().text);
        panel.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(4);
        Assert.Equal("main_scene_default", EngineLoop.CurrentScene);
        Assert.Equal(saved, Snapshot());

        // The loaded game runs on: the waiting patient is called, treated and leaves.
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => Hospital.Instance.m_characters.Any(c => c.GetEntityID() == waiting
            && c.GetComponent<BehaviorPatient>().m_state.m_treatedCounted), 3000));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
