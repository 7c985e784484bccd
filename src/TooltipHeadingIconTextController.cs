/*
 * Two tooltip controllers show a heading, body text with a chosen alignment and an icon, and size
 * the panel to fit both texts. The small-text variant accepts the icon either as an IconManager
 * index or as a ready Sprite and funnels both into one private method. The other class takes only
 * an index and does the same steps inline. Heading and body strings are displayed as passed, with
 * no string-table lookup.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipHeadingIconSmallTextController : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_icon;

    public void UpdateData(string headingLocalizationId, string text, int iconIndex, TextAnchor textAlignment)
    {
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);
        UpdateData(headingLocalizationId, text, textAlignment);
    }

	public void UpdateData(string headingLocalizationId, string text, Sprite icon, TextAnchor textAlignment)
	{
		m_icon.GetComponent<Image>().sprite = icon;
		UpdateData(headingLocalizationId, text, textAlignment);
	}

    /// <summary>
    /// Sets both texts before measuring them, since preferredHeight reflects the current content.
    /// </summary>
    private void UpdateData(string headingLocalizationId, string text, TextAnchor textAlignment)
    {
        m_textHeading.GetComponent<Text>().text = headingLocalizationId;
        UIManager.UpdateFont(m_textHeading);
        m_textMain.GetComponent<Text>().text = text;
        m_textMain.GetComponent<Text>().alignment = textAlignment;

        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        // Height is the heading's preferredHeight plus the body's plus 58; for example, 20 and 50
        // give 128.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textHeading.GetComponent<Text>().preferredHeight + m_textMain.GetComponent<Text>().preferredHeight + 58);
        SetPositionToMouse();
        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}


public class TooltipHeadingIconTextController : TooltipBase {

		public GameObject m_textHeading;
		public GameObject m_textMain;
		public GameObject m_icon;

		public void UpdateData(string headingLocalizationId, string textLocalizationID, int iconIndex, TextAnchor textAlignment){
			m_textHeading.GetComponent<Text>().text = headingLocalizationId;
			UIManager.UpdateFont(m_textHeading);
			m_textMain.GetComponent<Text>().text = textLocalizationID;
			m_textMain.GetComponent<Text>().alignment = textAlignment;
			m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);

			RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
			// Same rule as the small variant: heights of 20 and 50 give 128.
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textHeading.GetComponent<Text>().preferredHeight +  m_textMain.GetComponent<Text>().preferredHeight + 58);
			SetPositionToMouse();
			KeepActive();
			GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
		}
}
