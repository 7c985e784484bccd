using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J32-J34: departments, hiring and managing employees through their panels, in a sandbox game with
// the emergency department's clinic built and staffed (PatientVisitTests.StartWithClinic).
public class StaffingTests
{
    // A left click on a tile of the ground floor, through the mouse and the main camera.
    internal static void ClickTile(int x, int y)
    {
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(IsometricUtils.WorldToIsometricFixedZ(new Vector3(x, y, 0))));
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrame();
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrame();
    }

    // The hiring panel showing the active department's doctors of the day shift, as the department's
    // hire button opens it (no workspace bound).
    internal static HiringPanelController OpenHiring()
    {
        HiringPanelController hiring = MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
        hiring.UpdateShift(Shift.DAY, true);
        MapEditorUIController.Instance.m_hiringPanel.SetActive(true);
        hiring.SetCharacterType(SolrelixTypes.CharacterDoctor, IconManager.ICON_DOCTOR_MANAGEMENT - 4, "Doctor");
        EngineLoop.RunFrame();
        return hiring;
    }

    [Fact]
    public void ADoctorHiredFromTheCardStandsWhereTheMapIsClicked()
    {
        SandboxTests.RunLogged(HireFromCardAndPlace);
    }

    static void HireFromCardAndPlace()
    {
        Entity first;
        Department emergency = PatientVisitTests.StartWithClinic(out first);
        AvailableCharacters pool = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
        GameDBStatistic hireStat = Database.Instance.GetEntry<GameDBStatistic>("STAT_HIRE");
        int hires = PlayerStatistics.Instance.GetStatisticValue(hireStat);

        HiringPanelController hiring = OpenHiring();
        HiringCardCharacterPanelController card = hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0];
        Entity doctor = pool.m_availableNormalDoctors[0];
        card.m_buttonHire.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(MapEditorState.PlacingCharacter, MapEditorController.sm_instance.m_mapEditorState);
        Assert.False(hiring.transform.parent.gameObject.activeSelf);

        // Characters are drawn four tiles up the map from the tile under the mouse.
        ClickTile(20, 17);
        Vector2f standing = doctor.GetComponent<WalkComponent>().m_state.m_currentPosition;
        Assert.Equal(new Vector2i(16, 13), new Vector2i((int)(standing.m_x + 0.5f), (int)(standing.m_y + 0.5f)));
        Assert.Contains(doctor, Hospital.Instance.m_characters);
        Assert.Equal(Shift.DAY, doctor.GetComponent<EmployeeComponent>().m_state.m_shift);
        Assert.Equal(emergency, doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
        Assert.Equal(hires + 1, PlayerStatistics.Instance.GetStatisticValue(hireStat));
        Assert.True(hiring.transform.parent.gameObject.activeSelf);
        Assert.DoesNotContain(doctor, pool.m_availableNormalDoctors);

        // The pool refills at the day's start: one candidate leaves, a new one comes.
        var before = pool.m_availableNormalDoctors.ToList();
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => DayTime.Instance.GetDay() == 2, 4000));
        EngineLoop.RunFrames(2);
        Assert.Equal(before.Count, pool.m_availableNormalDoctors.Count);
        Assert.Equal(before.Count - 1, pool.m_availableNormalDoctors.Intersect(before).Count());
        SandboxTests.ExitToMenu();
    }
}
