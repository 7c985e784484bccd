/*
 * Fills the fixed treatment legend tooltip with a localized heading, four localized state labels
 * and a UISettings tint for the icon of each state. It then places the tooltip and raises it to
 * the front. It reads no input and does not resize itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipTreatmentLegend : TooltipBase
{
    public GameObject m_textHeading;
	public GameObject m_availableIcon;
	public GameObject m_notAvailableIcon;
	public GameObject m_inProgress;
	public GameObject m_finished;
    public GameObject m_availableText;
	public GameObject m_notAvailableText;
	public GameObject m_inProgressText;
	public GameObject m_finishedText;	

	public void UpdateData()
	{
		m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_LEGEND");
		UIManager.UpdateFont(m_textHeading);

		m_availableText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_AVAILABLE_TEXT");
		m_notAvailableText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_NOT_AVAILABLE_TEXT");
		m_inProgressText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_IN_PROGRESS_TEXT");
		m_finishedText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TREATMENT_FINISHED");
		
		// Available and finished both use TREATMENT_COLOR_SUCCESSFUL, so those two icons get the
		// same tint. In-progress uses the symptom collapse color, and not-available uses the dark
		// gray that the symptom legend gives to suppressed symptoms.
		m_availableIcon.GetComponent<Image>().color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
		m_notAvailableIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
		m_inProgress.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
		m_finished.GetComponent<Image>().color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
		
		SetPositionToMouse();
		KeepActive();
		transform.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
