/*
 * Fills a fixed legend tooltip with a localized heading and five captions: available, not
 * available, in progress, finished with nothing found, and finished with a finding. It tints each
 * matching icon from UISettings. It takes no input and does no resizing, then moves to the mouse
 * and to the top.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipExaminationLegend : TooltipBase
{
	public GameObject m_textHeading;

	public GameObject m_availableIcon;
	public GameObject m_notAvailableIcon;
	public GameObject m_inProgress;
	public GameObject m_finishedNothing;
	public GameObject m_finishedFound;

	public GameObject m_availableText;
	public GameObject m_notAvailableText;
	public GameObject m_inProgressText;
	public GameObject m_finishedNothingText;
	public GameObject m_finishedFoundText;

	public void UpdateData() {
		m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_LEGEND");
		UIManager.UpdateFont(m_textHeading);

		m_availableText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_AVAILABLE_TEXT");
		m_notAvailableText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_NOT_AVAILABLE_TEXT");
		m_inProgressText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_IN_PROGRESS_TEXT");
		m_finishedNothingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_FINISHED_NOTHING_TEXT");
		m_finishedFoundText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EXAMINATION_FINISHED_FOUND_TEXT");

		// Available and finished-found share one color, and not-available and finished-nothing
		// share another, so each pair is told apart only by its caption.
		m_availableIcon.GetComponent<Image>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
		m_notAvailableIcon.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
		m_inProgress.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
		m_finishedNothing.GetComponent<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
		m_finishedFound.GetComponent<Image>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;

		SetPositionToMouse();
		KeepActive();
		// As the parent's last child, it is drawn above the other UI siblings.
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);

	}
}
