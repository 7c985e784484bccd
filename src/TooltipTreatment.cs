/*
 * Builds a treatment tooltip from the department-specific name and description in
 * TreatmentPanelController, plus surgery requirements, reservation status, reasons the procedure
 * is unavailable, the discomfort level and an icon. UpdateData assembles the optional sections in
 * separate StringBuilders. It joins them into the main text in an order that depends on
 * availability, then sizes the tooltip to that text before the TooltipBase calls.
 * GetDiscomfortLocalizationID maps the treatment's discomfort level to a localization key.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class TooltipTreatment : TooltipBase
{
	public GameObject m_textHeading;
	public GameObject m_textMain;
	public GameObject m_discomfortLabel;
	public GameObject m_discomfortText;	
	public GameObject m_hospitalizationProgress;	
	public GameObject m_hospitalizationGauge;
	public GameObject m_treatmentIcon;

	/// <summary>
	/// patient must carry a BehaviorPatient component, because its department is read for the name,
	/// the description and the fallback icon.
	/// </summary>
	public void UpdateData(GameDBTreatment treatment, ProcedureSceneAvailability availability, ProcedureReservationStatus status, bool skipped, Entity patient) {
		m_textHeading.GetComponent<Text>().text = TreatmentPanelController.GetTreatmentName(treatment, patient.GetComponent<BehaviorPatient>().GetDepartment());
		UIManager.UpdateFont(m_textHeading);

		StringBuilder requiredHospitalization = new StringBuilder();
		StringBuilder surgerySkills = new StringBuilder();
		StringBuilder statusInfo = new StringBuilder();

		// Only surgeries fill requiredHospitalization and surgerySkills; for other treatment types
		// both stay empty. The skills list has one "- " line per doctor qualification, followed by
		// one per nurse qualification.
		if (treatment.TreatmentType == TreatmentType.SURGERY) {
			requiredHospitalization.Append("\n\n");
			requiredHospitalization.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_REQUIRED_HOSPITALIZATION"));
			requiredHospitalization.Append("\n");
			requiredHospitalization.Append(StringTable.GetInstance().GetLocalizedText(treatment.HospitalizationTreatmentRef.Entry));

			surgerySkills.Append("\n");
			surgerySkills.Append(StringTable.GetInstance().GetLocalizedText("SURGERY_REQUIRED_SKILLS"));
			surgerySkills.Append("\n");

			foreach(var doctorSkill in treatment.Procedure.RequiredDoctorQualifications) {
				surgerySkills.Append("- ");
				surgerySkills.Append(StringTable.GetInstance().GetLocalizedText(doctorSkill.Entry));
				surgerySkills.Append("\n");
			}

			foreach(var nurseSkill in treatment.Procedure.RequiredNurseQualifications) {
				surgerySkills.Append("- ");
				surgerySkills.Append(StringTable.GetInstance().GetLocalizedText(nurseSkill.Entry));
				surgerySkills.Append("\n");
			}
		}

		// The status block starts with one newline after a surgery, whose skills list already ends
		// in a newline, and with two otherwise. A skipped procedure shows the status in
		// parentheses and a waiting one shows it after a comma. In both cases the block sits
		// between COLOR_TAG and </color>.
		if (status != ProcedureReservationStatus.NONE) {
			if (treatment.TreatmentType == TreatmentType.SURGERY) {
				statusInfo.Append("\n");
			} else {
				statusInfo.Append("\n\n");
			}

			statusInfo.Append(TooltipExamination.COLOR_TAG);

			if (skipped) {
				statusInfo.Append(StringTable.GetInstance().GetLocalizedText("SKIPPED_AFTER_LONG_WAIT"));
				statusInfo.Append(" (");
				statusInfo.Append(StringTable.GetInstance().GetLocalizedText(status.ToString()));
				statusInfo.Append(")");
			} else {
				statusInfo.Append(StringTable.GetInstance().GetLocalizedText("SCHEDULED_PROCEDURE_WAITING"));
				statusInfo.Append(", ");
				statusInfo.Append(StringTable.GetInstance().GetLocalizedText(status.ToString()));
			}

			statusInfo.Append("</color>");
		}

		if (availability != ProcedureSceneAvailability.AVAILABLE) {
			StringBuilder notAvailable = new StringBuilder();
			notAvailable.Append(TooltipExamination.COLOR_TAG);
			notAvailable.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_NOT_AVAILABLE"));
			notAvailable.Append("\n");

			// availability is treated as a bit set. Every enum value that shares a bit with it
			// gets its own localized line, except AVAILABLE and UNKNOWN. If availability combines
			// two such flags, two "- " lines are written, in the order that Enum.GetValues
			// returns, which is sorted by value.
			var values = Enum.GetValues(typeof(ProcedureSceneAvailability));
			foreach (var val in values)
			{
				if (((ProcedureSceneAvailability)availability & (ProcedureSceneAvailability)val) > 0 && (ProcedureSceneAvailability)val != ProcedureSceneAvailability.AVAILABLE && (ProcedureSceneAvailability)val != ProcedureSceneAvailability.UNKNOWN) {
					notAvailable.Append("- ");
					notAvailable.Append(StringTable.GetInstance().GetLocalizedText(val.ToString()));
					notAvailable.Append("\n");
				}
			}

			notAvailable.Append("</color>");
		
			// When the procedure is unavailable, requiredHospitalization gets a trailing newline
			// only if it is non-empty. The reasons follow after two newlines, and the status block
			// comes last.
			m_textMain.GetComponent<Text>().text = TreatmentPanelController.GetTreatmentDescription(treatment, patient.GetComponent<BehaviorPatient>().GetDepartment()) + 
				(string.IsNullOrEmpty(requiredHospitalization.ToString()) ? string.Empty : (requiredHospitalization + "\n")) +
				(string.IsNullOrEmpty(surgerySkills.ToString()) ? string.Empty : (surgerySkills + string.Empty)) +
				"\n\n" + notAvailable + statusInfo;
		} else {
			// When the procedure is available, a newline is always added after
			// requiredHospitalization, even when it is empty for a non-surgery.
			m_textMain.GetComponent<Text>().text = TreatmentPanelController.GetTreatmentDescription(treatment, patient.GetComponent<BehaviorPatient>().GetDepartment()) + 
				requiredHospitalization + "\n" +
				surgerySkills + 
				statusInfo;
		}
		
		m_discomfortLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_NEED_DISCOMFORT") + ":";
		m_discomfortText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(GetDiscomfortLocalizationID(treatment));
		if (treatment.CustomIconSmallAssetRef != null)
		{
			m_treatmentIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(treatment.CustomIconSmallAssetRef.XmlID);	
		}
		else
		{
			// Without a custom icon, the department-specific icon index is used with a + 1 offset.
			m_treatmentIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(TreatmentPanelController.GetTreatmentIcon(treatment, patient.GetComponent<BehaviorPatient>().GetDepartment()) + 1);	
		}

		// A text shorter than 30 clamps the text box to 25 and the tooltip to 120. Otherwise the
		// tooltip is the text's preferred height plus 100, so 80 gives 180. This means 29 gives
		// 120 but 30 gives 130.
		if (m_textMain.GetComponent<Text>().preferredHeight < 30)
		{
			int deltaHeight;
			deltaHeight = 120;
			
			RectTransform rect = gameObject.GetComponent<RectTransform>();
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, deltaHeight);
			m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(m_textMain.GetComponent<RectTransform>().sizeDelta.x, 25);
		}
		else
		{
			int deltaHeight;
			deltaHeight = 100;

			m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(m_textMain.GetComponent<RectTransform>().sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight);
			RectTransform rect = gameObject.GetComponent<RectTransform>();
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + deltaHeight);
		}
		SetPositionToMouse();
		KeepActive();
		transform.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }

	/// <summary>
	/// Each listed level overwrites the DESC_NONE starting value. Any other SymptomHazard value
	/// throws ArgumentOutOfRangeException, which propagates out of UpdateData.
	/// </summary>
	public string GetDiscomfortLocalizationID(GameDBTreatment treatment)
	{
		string desc = "DESC_NONE";
		switch (treatment.DiscomfortLevel)
		{
		case SymptomHazard.None:
			desc = "DESC_NONE";
			break;
		case SymptomHazard.Low:
			desc = "HAZARD_LOW";
			break;
		case SymptomHazard.Medium:
			desc = "HAZARD_MEDIUM";
			break;
		case SymptomHazard.High:
			desc = "HAZARD_HIGH";
			break;
		case SymptomHazard.Positive:
			desc = "HAZARD_POSITIVE";
			break;
			default:
				throw new ArgumentOutOfRangeException();
		}
		return desc;
    }
}
