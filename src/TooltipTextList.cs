/*
 * Fills a tooltip with a heading, a main text, a list text and an icon, and sizes it to the sum of
 * the three texts. UpdateData shows the three strings exactly as passed, with no StringTable
 * lookup, even though their parameter names say localization IDs.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipTextList : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_textList;
    public GameObject m_icon;

	public void UpdateData(string headingLocalizationId, string textLocalizationID, string textListLocalizationID, int iconIndex, TextAnchor textAlignment)
	{
		m_textHeading.GetComponent<Text>().text = headingLocalizationId;
		UIManager.UpdateFont(m_textHeading);

		m_textMain.GetComponent<Text>().text = textLocalizationID;
		m_textMain.GetComponent<Text>().alignment = textAlignment;
		RectTransform rectTransform = m_textMain.GetComponent<RectTransform>();
		// Only the main text box is resized to its preferred height. The heading and list boxes
		// keep their layout size.
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.GetComponent<Text>().preferredHeight);
		
		m_textList.GetComponent<Text>().text = textListLocalizationID;
		m_textList.GetComponent<Text>().alignment = textAlignment;
		m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);
		
		RectTransform rect = gameObject.GetComponent<RectTransform>();
		// The height is the three preferred heights plus 70, so 20 + 60 + 40 gives 190.
		rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textHeading.GetComponent<Text>().preferredHeight +  m_textMain.GetComponent<Text>().preferredHeight + m_textList.GetComponent<Text>().preferredHeight + 70);
		
		SetPositionToMouse();
		KeepActive();
		transform.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
