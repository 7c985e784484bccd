/*
 * Toggle box with an icon, a label and a delayed hover tooltip. Setup happens lazily in Update,
 * once StreamingAssetManager and IconManager are ready. It sets the icon for the current state,
 * hooks the child Button to OnClick and loads the localized label. Clicking flips the state, swaps
 * the icon and passes the new value to the registered delegate. Pointer enter and exit reset a
 * hover timer that Update compares with the tooltip delay setting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CheckBoxController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    public delegate void CheckBoxControllerDelegate(bool value);

    public int m_iconIndexUnchecked;
    public int m_iconIndexChecked;                      
    public string m_soundEventDatabaseID;
    public string m_textLocalizationID;
    public string m_toolTipTextLocalizationID;

    private bool m_initialized = false;
    /// <summary>
    /// Starts unchecked, so the first icon shown is m_iconIndexUnchecked.
    /// </summary>
    private bool m_checked = false;
    private bool m_pointerOver = false;
    private float m_pointerOverTime = 0f;
    private CheckBoxControllerDelegate m_delegateOnClicked;


    public void Update() {
        // initialization of the correct values
        if (!m_initialized && StreamingAssetManager.GetInstance().IsReady() && IconManager.Instance.m_initialized) {
            // Guarded by m_initialized, so the listener is added once and the label is loaded
            // once.
            GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_checked ? m_iconIndexChecked : m_iconIndexUnchecked);
            if(GetComponentInChildren<Button>() != null) {
                GetComponentInChildren<Button>().onClick.AddListener(OnClick);
            }

            GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_textLocalizationID);
            m_initialized = true;
        }


        if (m_pointerOver) {
            m_pointerOverTime += Time.deltaTime;
        }

        GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipText>();
        // Shows the text tooltip only after the pointer has rested longer than the configured
        // delay. The x and y below convert the mouse position to offsets from screen centre, then
        // shift by half the tooltip width and by its full height so it sits beside and below the
        // cursor.
        if (tooltip != null && m_pointerOverTime > SettingsManager.Instance.m_viewSettings.m_tooltipDelay.m_value) {
            // align the tooltip to the cursor
            tooltip.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(Input.mousePosition.x - Screen.width * 0.5f + tooltip.GetComponent<RectTransform>().sizeDelta.x * 0.5f, Input.mousePosition.y - Screen.height * 0.5f - tooltip.GetComponent<RectTransform>().sizeDelta.y, 0f);
            // Re-sent every frame while shown, so a SetTooltipText change appears on the next
            // frame.
            tooltip.GetComponentInChildren<TooltipText>().SetText(m_toolTipTextLocalizationID);
        }
    }

    /// <summary>
    /// Takes a localization ID, not display text; it goes through TooltipText.SetText like the
    /// inspector value.
    /// </summary>
    public void SetTooltipText(string text) {
        m_toolTipTextLocalizationID = text;
    }

    public void SetOnClickedDelegate(CheckBoxControllerDelegate checkBoxControllerDelegate) {
        m_delegateOnClicked = checkBoxControllerDelegate;
    }

    public void OnClick() {
        if (!string.IsNullOrEmpty(m_soundEventDatabaseID)) {
            UISoundManager.sm_instance.PlaySoundEvent(m_soundEventDatabaseID);
        }
        // The state flips before the icon and delegate update, so the delegate receives the new
        // value.
        m_checked = !m_checked;
        GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_checked ? m_iconIndexChecked : m_iconIndexUnchecked);
        if (m_delegateOnClicked != null) {
            m_delegateOnClicked(m_checked);
        }
    }

    /// <summary>
    /// Each entry restarts the timer, so the delay counts from the latest entry.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        m_pointerOver = true;
        m_pointerOverTime = 0f;
    }

    public void OnPointerExit(PointerEventData eventData) {
        // Leaving also zeroes the timer, which stops Update from repositioning the tooltip.
        m_pointerOver = false;
        m_pointerOverTime = 0f;
    }

}
