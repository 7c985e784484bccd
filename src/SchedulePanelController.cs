/*
 * Each frame, picks the schedules from the database that apply right now and shows each one as a
 * stacked child panel with its hours and localized name. It also slides the whole panel on or off
 * screen depending on the show-schedule setting and the current view state. Child panels are
 * destroyed and recreated only when the number of active schedules changes; otherwise the existing
 * panels are reused and their texts overwritten in list order. Start must run before Update
 * because it creates both lists.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using System.Collections.Generic;


public class SchedulePanelController : MonoBehaviour
{
    public GameObject m_prefabPanel;
    /// <summary>
    /// One instantiated panel per entry of m_activeSchedules, in the same order, so after Update's
    /// rebuild step panel i shows schedule i.
    /// </summary>
    List<GameObject> m_panels;

    /// <summary>
    /// Rebuilt from scratch every Update; the capacity given in Start only presizes it.
    /// </summary>
    List<GameDBSchedule> m_activeSchedules;

    public GameObject m_hideButton;

    public void Start()
    {
        m_panels = new List<GameObject>();
        m_activeSchedules = new List<GameDBSchedule>(10);
        // The hide button only flips the setting; Update reads it on the next frame and moves the
        // panel and swaps the icon.
        m_hideButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            SettingsManager.Instance.m_viewSettings.m_showSchedule.m_value = !SettingsManager.Instance.m_viewSettings.m_showSchedule.m_value;
        });
    }

    public void Update()
    {
        m_activeSchedules.Clear();

        // Visible only when the setting is on, the game-mode UI is below HIDDEN, the view is one
        // of the three game/doctor modes, and the tutorial does not hide schedules.
        bool showSchedule = SettingsManager.Instance.m_viewSettings.m_showSchedule.m_value && GameModePanelController.Instance.m_UILevel < GameModeUILevel.HIDDEN && (ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE) && !TutorialController.Instance.IsUIElementHidden(TutorialUIElements.Schedules);
        if (showSchedule)
        {
            // X of 100 slides the panel in, -92 slides it mostly out; Y is 70 divided by the UI
            // scale and multiplied by the panel scale, e.g. UI scale 2 and panel scale 1 give 35.
            gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(100, 70 / UIManager.GetUIScale() * UIManager.GetUIScalePanel());
            m_hideButton.GetComponent<IconButtonController>().SetIcon(190);
        }
        else
        {
            gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-92, 70 / UIManager.GetUIScale() * UIManager.GetUIScalePanel());
            m_hideButton.GetComponent<IconButtonController>().SetIcon(113);
        }

        bool hasEmergencyNightClinic = Hospital.Instance.HasEmergencyNightClinic();

        foreach (GameDBSchedule sch in Database.Instance.GetEntries<GameDBSchedule>())
        {
            // Kept when the schedule is visible and not tied to functional hospitalization, or
            // when it is tied to it and the hospital reports functional hospitalization.
            if (!((!sch.HiddenInUI && !sch.FunctionalHospitalization) || (sch.FunctionalHospitalization && Hospital.Instance.CheckFunctionalHospitalization())))
                continue;

            if (DayTime.Instance.IsScheduleActive(sch) == false)
                continue;

            // Night-clinic schedules are mutually exclusive: some hide when an emergency night
            // clinic exists, others need one.
            if (sch.HideIfNightClinic && hasEmergencyNightClinic)
                continue;

            if (sch.FunctionalNightClinic && !hasEmergencyNightClinic)
                continue;
            
            m_activeSchedules.Add(sch);
        }

        // Only the counts are compared; if one schedule is swapped for another the panels are kept
        // and just retitled in the loop below.
        if (m_activeSchedules.Count != m_panels.Count)
        {
            foreach (GameObject p in m_panels)
            {
                // DestroyImmediate removes the old children at once, so they are gone before the
                // new panels are laid out.
                DestroyImmediate(p);
            }
            m_panels.Clear();

            int index = 0;
            foreach (GameDBSchedule sch in m_activeSchedules)
            {
                CreatePanel(index);
                index++;
            }

        }
  
        int panelIndex = 0;
        foreach(var schedule in m_activeSchedules)
        {
            Text[] texts = m_panels[panelIndex].GetComponentsInChildren<Text>();
            // Relies on the prefab's first Text child being the hours and the second the name;
            // e.g. 8 and 16 give "8:00 - 16:00".
            texts[0].text = schedule.StartTime + ":00 - " + schedule.EndTime + ":00";
            texts[1].text = StringTable.GetInstance().GetLocalizedText(schedule);
            panelIndex++;
        }
    }

    void CreatePanel(int index)
    {
        GameObject newPanel = (GameObject)Instantiate(m_prefabPanel, new Vector3(0, 0, 0), Quaternion.identity);
        newPanel.transform.SetParent(gameObject.transform, false);
        newPanel.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        newPanel.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        // Bottom-left pivot plus 48 units per index stacks the panels upward: index 0 at 0, index
        // 2 at 96.
        newPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 48 * index);
        newPanel.AddComponent<HoverTooltipDelay>();
        newPanel.SetActive(true);
        m_panels.Add(newPanel);
    }
}
