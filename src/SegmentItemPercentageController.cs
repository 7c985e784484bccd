/*
 * Fills a widget that holds a value label, a percentage label and an icon. UpdateData also sets
 * the first Image found on this object or its children to a button or hidden-button sprite,
 * depending on interactivity. UpdateIcon sets the sprite and tint of the separate icon object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SegmentItemPercentageController : MonoBehaviour
{
    public GameObject m_textValue;
    public GameObject m_textPercentage;
    public GameObject m_icon;

    public void UpdateData(string textValue, string textPercentage, bool interactive)
    {
        m_textValue.GetComponent<Text>().text = textValue;
        m_textPercentage.GetComponent<Text>().text = textPercentage;

        // GetComponentsInChildren includes this object itself and searches depth-first, so index 0
        // is whichever Image comes first in that order, not necessarily m_icon.
        if (interactive)
            GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON);
        else
            GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON_HIDDEN);
    }


    public void UpdateIcon(int iconIndex, bool medium, Color color)
    {
        // Expects the medium sprite at the index right after the small one. For example, iconIndex
        // 10 with medium set shows sprite 11.
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex + (medium ? 1 : 0));
        m_icon.GetComponent<Image>().color = color;
    }

    public void UpdateIcon(Sprite iconSmall, Sprite iconBig, bool big, Color color)
    {
        m_icon.GetComponent<Image>().sprite = big ? iconBig : iconSmall;
        m_icon.GetComponent<Image>().color = color;
    }
}
