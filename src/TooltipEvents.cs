/*
 * Shows an event tooltip whose title is looked up in the string table while the description is
 * displayed exactly as passed, then sizes, positions and raises the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipEvents : TooltipBase
{
    public GameObject m_textEventName;
    public GameObject m_textMain;

    public void UpdateData(string eventName, string description)
    {
	    m_textEventName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(eventName);
	    UIManager.UpdateFont(m_textEventName);
	    m_textMain.GetComponent<Text>().text = description;
	    RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
	    // The panel is the body height plus 60; the title's height is not measured.
	    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 60);
	    SetPositionToMouse();
	    KeepActive();
	    GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
