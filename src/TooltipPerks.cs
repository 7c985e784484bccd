/*
 * Fills a perk tooltip with a heading, main text and icon, fits its height to the main text, then
 * places it at the mouse and raises it above its siblings. The two overloads differ only in how
 * the icon is looked up: by numeric index or by string ID.
 */
using UnityEngine.UI;
using UnityEngine;


public class TooltipPerks : TooltipBase
{
	public GameObject m_textHeading;
	public GameObject m_textMain;
	public GameObject m_icon;
		
	/// <summary>
	/// Both strings are written to the labels exactly as given, with no localization lookup, so any
	/// translation must happen before this call.
	/// </summary>
	public void UpdateData(string headingLocalizationId, string textLocalizationID, int iconIndex, TextAnchor textAlignment = TextAnchor.UpperLeft)
	{
		m_textHeading.GetComponent<Text>().text = headingLocalizationId;
		UIManager.UpdateFont(m_textHeading);
	    
		m_textMain.GetComponent<Text>().text = textLocalizationID;
		m_textMain.GetComponent<Text>().alignment = textAlignment;
		m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);

	    RectTransform ttRect = gameObject.GetComponent<RectTransform>();
	    // The height becomes the main text's preferred height plus a fixed 75, and the width is
	    // kept. For example, text with a preferred height of 120 gives a tooltip 195 high.
	    ttRect.sizeDelta = new Vector2(ttRect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 75);
	    
		SetPositionToMouse();	
		KeepActive();
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
	/// <summary>
	/// Runs the same steps as the index overload; only the icon lookup uses a string ID.
	/// </summary>
	public void UpdateData(string headingLocalizationId, string textLocalizationID, string customIconID, TextAnchor textAlignment = TextAnchor.UpperLeft)
	{
		m_textHeading.GetComponent<Text>().text = headingLocalizationId;
		UIManager.UpdateFont(m_textHeading);
	    
		m_textMain.GetComponent<Text>().text = textLocalizationID;
		m_textMain.GetComponent<Text>().alignment = textAlignment;
		m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(customIconID);

	    RectTransform ttRect = gameObject.GetComponent<RectTransform>();
	    ttRect.sizeDelta = new Vector2(ttRect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 75);
	    
		SetPositionToMouse();	
		KeepActive();
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
