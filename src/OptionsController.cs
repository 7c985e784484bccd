/*
 * Builds the options screen from the settings flags. Boolean flags become toggle rows and float
 * flags become clickable gauge rows, stacked in one column in this order: view booleans, view
 * floats, sound floats, game booleans, with hidden flags skipped. BoolFlagPanel, SliderPanel and
 * MessageLevelPanel each wrap one instantiated row: the constructor wires the row's button to
 * change and save a setting, and Update refreshes the displayed value and can relocalize the
 * label. OptionsController owns the row lists and updates every row each frame, while
 * MessageLevelPanel rows are created by OptionsMessagesController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using System.Linq;
using UnityEngine.Events;


/// <summary>
/// Wraps one toggle row; the prefab must have children named Name and Button.
/// </summary>
public class BoolFlagPanel
{
    public GameObject m_boolFlagPanelGameObject;
    public GameObject m_boolFlagPanelText;
    public GameObject m_boolFlagPanelButton;
    public GenericFlag<bool> m_flag;

    public BoolFlagPanel(GenericFlag<bool> flag, GameObject boolFlagPanelGameObject, bool localized)
    {
        m_flag = flag;
        m_boolFlagPanelGameObject = boolFlagPanelGameObject;
        m_boolFlagPanelText = m_boolFlagPanelGameObject.transform.Find("Name").gameObject;
        // With localized false the raw flag name is shown, which the debug list uses.
        m_boolFlagPanelText.GetComponentInChildren<Text>().text = localized ? StringTable.GetInstance().GetLocalizedText(flag.GetName()) : flag.GetName();
        m_boolFlagPanelButton = m_boolFlagPanelGameObject.transform.Find("Button").gameObject;
        m_boolFlagPanelButton.GetComponentInChildren<Button>().onClick.AddListener(delegate
        {
            // Each click inverts the flag, then marks every tile of the ground and current floors
            // dirty, but only when a hospital with a ground floor exists.
            m_flag.m_value = !m_flag.m_value;
            if (Hospital.Instance != null && Hospital.Instance.GetGroundFloor() != null)
            {
                Hospital.Instance.GetGroundFloor().DirtyAllTiles();
                Hospital.Instance.GetCurrentFloor().DirtyAllTiles();
            }

            // A linked reset flag is cast to a float flag and set to the midpoint 0.5 every time
            // this toggle changes.
            if (m_flag.m_flagToReset != null)
            {
                ((GenericFlag<float>)m_flag.m_flagToReset).m_value = 0.5f;
            }

            // Settings are saved after every click.
            SettingsManager.Instance.Save();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
    }

    public void Update(bool updateText)
    {
        // The box shows [X] when the flag is set; the label is rewritten only on request, because
        // the constructor already set it.
        m_boolFlagPanelButton.GetComponentInChildren<Text>().text = m_flag.m_value ? "[X]" : "[  ]";
        if (updateText)
        {
            m_boolFlagPanelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_flag.GetName());
        }
    }
}

/// <summary>
/// One row of the notification options: its main button cycles the message's display level, and a
/// second button cycles its color.
/// </summary>
public class MessageLevelPanel
{
    public GameObject m_panelGameObject;
    public GameObject m_boolFlagPanelText;
    public GameObject m_boolFlagPanelButton;
    public GameObject m_colorLevelText;
    public string m_messageID;

    public MessageLevelPanel(string messageID, GameObject panelGameObject)
    {
        m_messageID = messageID;
        m_panelGameObject = panelGameObject;
        m_boolFlagPanelText = m_panelGameObject.transform.Find("Name").gameObject;
        m_boolFlagPanelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(messageID);
        m_boolFlagPanelButton = panelGameObject.GetComponentInChildren<OptionsMessageLevelController>().m_button;
        // Passes the notification entry's text localization id to the row's controller.
        panelGameObject.GetComponentInChildren<OptionsMessageLevelController>().m_messageTextID = Database.Instance.GetEntry<GameDBNotification>(messageID).TextLocID;
        m_boolFlagPanelButton.GetComponent<Button>().onClick.AddListener(delegate
        {
            NotificationLevel level = PlayerProfile.Instance.GetNotificationLevel(messageID);
            // Cycles POPUP to LOG to NONE, and any other level back to POPUP.
            PlayerProfile.Instance.SetNotificationLevel(messageID, level == NotificationLevel.POPUP ? NotificationLevel.LOG : (level == NotificationLevel.LOG ? NotificationLevel.NONE : NotificationLevel.POPUP));
            PlayerProfile.Instance.Save();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });

        panelGameObject.GetComponentInChildren<OptionsMessageLevelController>().m_buttonMessageLevel.GetComponent<Button>().onClick.AddListener(delegate
        {
            Solrelix.NotificationManager.CycleNotificationColor(messageID);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });

        // Keeps the color button's label object so Update can tint it.
        m_colorLevelText = panelGameObject.GetComponentInChildren<OptionsMessageLevelController>().m_buttonMessageLevel.GetComponentInChildren<Text>().gameObject;
    }
    
    public void Update(bool updateText)
    {
        // Writes the localized level name into the first Text found under the row.
        m_panelGameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(PlayerProfile.Instance.GetNotificationLevel(m_messageID).ToString());
        if (updateText)
        {
            m_boolFlagPanelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_messageID);
        }

        GameDBNotificationColor color = PlayerProfile.Instance.GetNotificationColorLevel(m_messageID);
        // Each channel is divided by 256, so a stored 255 becomes about 0.996.
        m_colorLevelText.GetComponentInChildren<Text>().color = new Color(color.ColorText.R / 256.0f, color.ColorText.G / 256.0f, color.ColorText.B / 256.0f);
        m_colorLevelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(color.DatabaseID.ToString());
    }
}

/// <summary>
/// Row for a float flag in 0..1; the prefab needs Name, Gauge and Button children, and a click sets
/// the value from where the mouse hits the button.
/// </summary>
public class SliderPanel
{
    public GameObject m_panelInstance;
    public GameObject m_boolFlagPanelText;
    public GameObject m_boolFlagPanelGauge;
    public GameObject m_boolFlagPanelButton;
    public GenericFlag<float> m_flag;

    public SliderPanel(GenericFlag<float> flag, GameObject panelInstance, bool localized)
    {
        m_flag = flag;
        m_panelInstance = panelInstance;
        m_boolFlagPanelText = m_panelInstance.transform.Find("Name").gameObject;
        m_boolFlagPanelText.GetComponentInChildren<Text>().text = localized ? StringTable.GetInstance().GetLocalizedText(flag.GetName()) : flag.GetName();
        m_boolFlagPanelGauge = m_panelInstance.transform.Find("Gauge").gameObject;
        m_boolFlagPanelButton = m_panelInstance.transform.Find("Button").gameObject;
        m_boolFlagPanelButton.GetComponentInChildren<Button>().onClick.AddListener(delegate
        {
            Vector2 local_point;
            // If the mouse position cannot be converted into the button's local space, the click
            // does nothing.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(m_boolFlagPanelButton.GetComponent<RectTransform>(), Input.mousePosition, null, out local_point))
            {
                return;
            }

            // The local x is stretched by 1.05 and shifted by half the width into a fraction of
            // the width, then rounded down to a step of 0.05 after adding 0.025. With width 200
            // and x = 50: (52.5 + 100) / 200 = 0.7625, then (int)(20 × 0.7875) = 15, giving 0.75.
            float val = (local_point.x * 1.05f + m_boolFlagPanelButton.GetComponent<RectTransform>().sizeDelta.x * 0.5f) / m_boolFlagPanelButton.GetComponent<RectTransform>().sizeDelta.x;
            float committedVal = (int)(20.0f * (val + 0.025f)) / 20.0f;

            // Clamped to the range 0 to 1.
            m_flag.m_value = Mathf.Max(0, Mathf.Min(1.0f, committedVal));

            // A linked reset flag is cast to a bool flag and cleared whenever the slider is set.
            if (m_flag.m_flagToReset != null)
            {
                ((GenericFlag<bool>)m_flag.m_flagToReset).m_value = false;
            }

            SettingsManager.Instance.Save();
            // Sound settings are reapplied after every slider change, whichever setting the slider
            // holds.
            GLib.SoundEngine.Instance.ApplySettings();

            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
    }

    public void Update(bool updateText)
    {
        float val = m_flag.m_value;
        // For the two UI scale sliders, while their auto flag is on, the gauge shows the scale
        // UIManager reports instead of the stored value.
        if (m_flag == SettingsManager.Instance.m_viewSettings.m_UIScale && SettingsManager.Instance.m_viewSettings.m_UIScaleAuto.m_value)
        {
            val = UIManager.GetUIScaleSlider();
        } 
        else if (m_flag == SettingsManager.Instance.m_viewSettings.m_UIScalePanel && SettingsManager.Instance.m_viewSettings.m_UIScaleAutoPanel.m_value)
        {
            val = UIManager.GetUIScalePanelSlider();
        }

        // The gauge shows whole percent, so 0.75 becomes 75 of 100.
        m_boolFlagPanelGauge.GetComponentInChildren<GaugeController>().SetValues((int)(100 * val), 100);

        if (updateText)
        {
            m_boolFlagPanelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_flag.GetName());
        }
    }
}


public class OptionsController : MonoBehaviour
{ 
    public GameObject m_boolFlagPanel;
    public GameObject m_sliderPanel;
    public List<BoolFlagPanel> m_boolPanels;
    public List<SliderPanel> m_sliderPanels;
    public bool m_updateTextEveryFrame = false;

    public const float ROW_HEIGHT = 26.5f;

    public void Start()
    {
        m_boolPanels = new List<BoolFlagPanel>();
        m_sliderPanels = new List<SliderPanel>();
        // The panel height allows one row per counted setting plus one extra, at ROW_HEIGHT each.
        int num_settings = SettingsManager.GetCount(SettingsManager.Instance.m_viewSettings.m_allBoolFlags) +
                SettingsManager.GetCount(SettingsManager.Instance.m_viewSettings.m_allFloatFlags) +
                SettingsManager.GetCount(SettingsManager.Instance.m_soundSettings.m_allFloatFlags) +
                SettingsManager.GetCount(SettingsManager.Instance.m_gameSettings.m_allBoolFlags);

        GetComponent<RectTransform>().sizeDelta = new Vector2(360.0f, (num_settings+1) * ROW_HEIGHT);

        // build panels
        foreach (GenericFlag<bool> flag in SettingsManager.Instance.m_viewSettings.m_allBoolFlags)
        {
            if (!flag.m_hidden)
            {
                AddBoolFlagPanel(flag);
            }
        }
        foreach (GenericFlag<float> flag in SettingsManager.Instance.m_viewSettings.m_allFloatFlags)
        {
            if (!flag.m_hidden)
            {
                AddSliderPanel(flag);
            }
        }
        foreach (GenericFlag<float> flag in SettingsManager.Instance.m_soundSettings.m_allFloatFlags)
        {
            if (!flag.m_hidden) 
            {
                AddSliderPanel(flag);
            }
        }
        foreach (GenericFlag<bool> flag in SettingsManager.Instance.m_gameSettings.m_allBoolFlags)
        {
            if (!flag.m_hidden)
            {
                AddBoolFlagPanel(flag);
            }
        }
    }

    private void AddBoolFlagPanel(GenericFlag<bool> flag)
    {
        GameObject panelInstance = Object.Instantiate(m_boolFlagPanel);
        panelInstance.transform.SetParent(gameObject.transform);

        // Each new row goes one ROW_HEIGHT below the last across both lists, so the fourth row
        // overall sits at y = -4 - 3 × 26.5 = -83.5.
        panelInstance.transform.localPosition = new Vector3(0, -4.0f - (m_boolPanels.Count+m_sliderPanels.Count) * ROW_HEIGHT, 0);
        panelInstance.GetComponent<RectTransform>().localScale = Vector3.one;

        BoolFlagPanel panel = new BoolFlagPanel(flag, panelInstance, true);
        m_boolPanels.Add(panel);
    }

    private void AddSliderPanel(GenericFlag<float> flag)
    {
        GameObject panelInstance = Object.Instantiate(m_sliderPanel);
        panelInstance.transform.SetParent(gameObject.transform);

        panelInstance.transform.localPosition = new Vector3(0, -4.0f - (m_boolPanels.Count + m_sliderPanels.Count) * ROW_HEIGHT, 0);
        panelInstance.GetComponent<RectTransform>().localScale = Vector3.one;

        SliderPanel panel = new SliderPanel(flag, panelInstance, true);
        m_sliderPanels.Add(panel); 
    }

    public void Update()
    {
        foreach (BoolFlagPanel panel in m_boolPanels)
        {
            panel.Update(m_updateTextEveryFrame);
        }

        foreach (SliderPanel panel in m_sliderPanels)
        {
            panel.Update(m_updateTextEveryFrame);
        }
    }
}
