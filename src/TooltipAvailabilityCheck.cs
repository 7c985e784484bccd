/*
 * Shows an availability tooltip with a localized heading, an icon and a main text, and grows its
 * height to fit both texts plus 45. It then places itself near the mouse, renews its lifetime and
 * moves to the front. Because TooltipBase hides the tooltip shortly after the last KeepActive,
 * UpdateData must be called every frame the tooltip should stay visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipAvailabilityCheck : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_icon;

    public void UpdateData(string nameText, int icon, string availabilityText, TextAnchor textAlignment)
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(nameText);
        UIManager.UpdateFont(m_textHeading);
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(icon);
        m_textMain.GetComponent<Text>().text = availabilityText;
        m_textMain.GetComponent<Text>().alignment = textAlignment;
        var rectTransform = gameObject.GetComponent<RectTransform>();
        // The height is set before SetPositionToMouse because positioning reads sizeDelta to
        // offset and clamp the tooltip.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textHeading.GetComponent<Text>().preferredHeight + m_textMain.GetComponent<Text>().preferredHeight + 45);
        SetPositionToMouse();
        KeepActive();
        // Being the last sibling makes it draw over the other children of the same parent.
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
