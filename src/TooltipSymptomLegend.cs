/*
 * Fills the fixed symptom legend tooltip with a localized heading, one localized label per hazard
 * category, and a UISettings color tint for the icons of those categories. UpdateData takes no
 * input, so each call writes the same content. It then runs the TooltipBase placement calls and
 * moves the tooltip to the front among its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipSymptomLegend : TooltipBase
{
    public GameObject m_textHeading;
	/// <summary>
	/// m_hiddenIcon is never tinted here, so it keeps whatever color it already has, while the
	/// other five icons each get a UISettings color.
	/// </summary>
	public GameObject m_hiddenIcon;
	public GameObject m_collapseIcon;
	public GameObject m_highIcon;
	public GameObject m_mediumIcon;
	public GameObject m_lowIcon;
	public GameObject m_suppressedIcon;
    public GameObject m_hiddenText;
	public GameObject m_collapseText;
	public GameObject m_highText;
	public GameObject m_mediumText;
	public GameObject m_lowIconText;
	public GameObject m_suppressedText;
	

	public void UpdateData()
	{
		m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_LEGEND");
		UIManager.UpdateFont(m_textHeading);

		m_hiddenText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_HIDDEN");
		m_collapseText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_COLLAPSE");
		m_highText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_HIGH");
		m_mediumText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_MEDIUM");
		m_lowIconText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_LOW");
		m_suppressedText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SYMPTOMS_SUPPRESSED");
		
		m_collapseIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
		m_highIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_HIGH;
		m_mediumIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_MEDIUM;
		m_lowIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
		// Suppressed symptoms use SYMPTOM_COLOR_DARK_GRAY, the same tint that the treatment legend
		// gives to unavailable treatments.
		m_suppressedIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
		
		// The legend is not resized, so its RectTransform keeps its layout size.
		SetPositionToMouse();
		KeepActive();
		transform.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
