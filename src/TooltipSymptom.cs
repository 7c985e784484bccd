/*
 * Fills a symptom tooltip from a GameDBSymptom and from hazard and mobility data that the caller
 * supplies, then sizes the tooltip to its description and brings it to the front. UpdateData
 * writes localized text through StringTable and sprites through IconManager into the serialized
 * child objects. It picks the hazard line from the killed and suppressed flags, and it shows one
 * examination and the first treatment. The size is set before SetPositionToMouse, KeepActive and
 * the sibling reorder run.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipSymptom : TooltipBase
{
	public GameObject m_textHeading;
	public GameObject m_textMain;
	public GameObject m_textHazard;
	public GameObject m_mobilityText;
	public GameObject m_textExamination;
	public GameObject m_textTreatement;
	public GameObject m_symptomIcon;
	public GameObject m_hazardIcon;
	public GameObject m_examinationIcon;
	public GameObject m_treatementIcon;

	public void UpdateData(GameDBSymptom symptom, int hazardIcon, string hazardLocalizationID, string mobilityLocalizationID, bool suppressedSymptom, bool symptomKilledPatient, Color color)
	{
		m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(symptom);
		UIManager.UpdateFont(m_textHeading);
		// The hazard text is chosen in priority order: a killed patient comes first, then a
		// suppressed symptom, and hazardLocalizationID is looked up only when neither flag is set.
		if (symptomKilledPatient)
		{
			m_textHazard.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("HAZARD_KILLED_PATIENT");
		}
		else
			if (!suppressedSymptom)
			{
				m_textHazard.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(hazardLocalizationID);
			}
			else
			{
				m_textHazard.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("HAZARD_SUPPRESSED");
			}
		m_mobilityText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(mobilityLocalizationID);	
		
		m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(symptom.DescriptionLocID);
		// With two or more examinations, the second entry (index 1) is shown, with its custom
		// small icon if it has one. Otherwise the first entry is shown with its IconIndex + 1, so
		// Examinations must hold at least one element.
		if (symptom.Examinations.Length >= 2)
		{
			m_textExamination.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(symptom.Examinations[1].Entry);
			if (symptom.Examinations[1].Entry.CustomIconSmallAssetRef != null)
			{
				m_examinationIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.Examinations[1].Entry.CustomIconSmallAssetRef.XmlID);
			}
			else
			{
				m_examinationIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.Examinations[1].Entry.IconIndex + 1);
			}
		}
		else
		{
			m_textExamination.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(symptom.Examinations[0].Entry);
			m_examinationIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.Examinations[0].Entry.IconIndex + 1);
		}

		// A null and an empty Treatments array are handled the same way: both fall back to the
		// DESC_NONE text and icon 212.
		if (symptom.Treatments != null && symptom.Treatments.Length > 0)
		{
			m_textTreatement.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(symptom.Treatments[0].Entry);
			if (symptom.Treatments[0].Entry.CustomIconSmallAssetRef != null)
			{
				m_treatementIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.Treatments[0].Entry.CustomIconSmallAssetRef.XmlID);
			}
			else
			{
				m_treatementIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.Treatments[0].Entry.IconIndex + 1);
			}
		}
		else
		{
			m_textTreatement.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("DESC_NONE");
			m_treatementIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(212);
		}
		// Unlike the examination and treatment fallbacks, the symptom's own IconIndex is used
		// without the + 1 offset.
		if (symptom.CustomIconSmallAssetRef != null)
		{
			m_symptomIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.CustomIconSmallAssetRef.XmlID);
		}
		else
		{
			m_symptomIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(symptom.IconIndex);	
		}
		m_hazardIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(hazardIcon);
		// The description is measured after its text is set. Under 30 units, the text box is
		// clamped to 25 and the tooltip to 210. Otherwise the text box takes its preferred height
		// and the tooltip adds 185, so a 60-high description gives 245. The branches do not meet
		// evenly: 29 gives 210 but 30 gives 215.
		if (m_textMain.GetComponent<Text>().preferredHeight < 30)
		{
			RectTransform rect = gameObject.GetComponent<RectTransform>();
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, 210);
			m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(m_textMain.GetComponent<RectTransform>().sizeDelta.x, 25);
			
		}
		else
		{
			m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(m_textMain.GetComponent<RectTransform>().sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight);
			RectTransform rect = gameObject.GetComponent<RectTransform>();
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 185);
		}
		SetPositionToMouse();
		KeepActive();
		// Moving the tooltip to the last sibling index makes Unity UI draw it after, and so above,
		// the other children of its parent.
		transform.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
