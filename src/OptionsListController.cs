/*
 * Builds a debug list of toggle rows from the modding flags, adding the hidden debug flags in
 * developer builds. Labels show the raw flag names, and every row is refreshed each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsListController : MonoBehaviour
{
    public GameObject m_boolFlagPanel;
    public GameObject m_sliderPanel;

    public List<BoolFlagPanel> m_boolPanels;
    public bool m_updateEveryFrame = false;

    public GameObject m_debugPanel;

    public void Start()
    {
        m_boolPanels = new List<BoolFlagPanel>();

        int num_settings = SettingsManager.Instance.m_debugSettings.m_moddingBoolFlags.Length;
        if (DebugControllerEngine.DEVELOPER_BUILD)
        {
            num_settings += SettingsManager.Instance.m_debugSettings.m_hiddenBoolFlags.Length;
        }

        // The panel gets room for each flag plus one extra row and a fixed position.
        GetComponent<RectTransform>().sizeDelta = new Vector2(360.0f, (num_settings + 1) * OptionsController.ROW_HEIGHT);
        GetComponent<RectTransform>().anchoredPosition = new Vector2(440.0f, -30.0f);

        // build panels
        foreach (GenericFlag<bool> flag in SettingsManager.Instance.m_debugSettings.m_moddingBoolFlags)
        {
            AddBoolFlagPanel(flag);
        }

        if (DebugControllerEngine.DEVELOPER_BUILD)
        {
            foreach (GenericFlag<bool> flag in SettingsManager.Instance.m_debugSettings.m_hiddenBoolFlags)
            {
                AddBoolFlagPanel(flag);
            }
        }
    }

    private void AddBoolFlagPanel(GenericFlag<bool> flag)
    {
        GameObject panelInstance = Object.Instantiate(m_boolFlagPanel);
        panelInstance.transform.SetParent(gameObject.transform);

        // Rows step down by 26.5 starting from y = -10, so the third row sits at -63.
        panelInstance.transform.localPosition = new Vector3(0, -10 - m_boolPanels.Count * OptionsController.ROW_HEIGHT, 0);
        panelInstance.GetComponent<RectTransform>().localScale = Vector3.one;

        // Passing false shows raw flag names instead of localized text.
        BoolFlagPanel panel = new BoolFlagPanel(flag, panelInstance, false);
        m_boolPanels.Add(panel);
    }

    public void Update()
    {
        foreach (BoolFlagPanel panel in m_boolPanels)
        {
            panel.Update(m_updateEveryFrame);
        }
    }
}
