/*
 * Fills a row widget with a name label, a value label and an icon, then tints the value text. One
 * overload looks up the sprite by index through IconManager, and the other takes a sprite
 * directly. Otherwise both do the same work.
 */
using UnityEngine;
using UnityEngine.UI;

public class SegmentItemIconTextTextIconController : MonoBehaviour
{
    public GameObject m_icon;
    public GameObject m_textName;
    public GameObject m_textValue;

    public void UpdateData(string textName, string textValue, int iconIndex, Color color)
    {
        m_textName.GetComponent<Text>().text = textName;
        m_textValue.GetComponent<Text>().text = textValue;
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);
        // The color goes to the value text only. The name label and the icon keep their own
        // colors.
        m_textValue.GetComponent<Text>().color = color;
    }


    public void UpdateData(string textName, string textValue, Sprite sprite, Color color)
    {
        m_textName.GetComponent<Text>().text = textName;
        m_textValue.GetComponent<Text>().text = textValue;
        m_icon.GetComponent<Image>().sprite = sprite;
        m_textValue.GetComponent<Text>().color = color;
    }
}
