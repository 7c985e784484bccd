/*
 * Fills an examination tooltip with a heading, a discomfort level, an icon and a body made of the
 * localized description plus one colored note. When the scene availability is anything but
 * AVAILABLE, the note lists each reason flag set in it and the reservation note is not shown.
 * Otherwise, any reservation status appends a waiting line or a skipped-after-long-wait line. The
 * body is written before its preferredHeight sizes the panel, and then the tooltip moves to the
 * mouse and to the top.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TooltipExamination : TooltipBase {

	/// <summary>
	/// Opening color tag shared by the reservation note and the availability note; each note closes
	/// it with its own &lt;/color&gt;.
	/// </summary>
	public static string COLOR_TAG = "<color=#ffaa99>";

	public GameObject m_textHeading;
	public GameObject m_textMain;
    public GameObject m_discomfortLabel;
    public GameObject m_discomfortText;
	public GameObject m_examinationIcon;

	public void UpdateData(GameDBExamination examination, Solrelix.ProcedureSceneAvailability availability, Solrelix.ProcedureReservationStatus reservationStatus, bool skipped)
    {
		m_textHeading.GetComponent<Text>().text =  StringTable.GetInstance().GetLocalizedText(examination);
		UIManager.UpdateFont(m_textHeading);

		StringBuilder reservationStringBuilder = new StringBuilder();

		// A status of NONE leaves the builder empty, so the else branch below appends nothing
		// after the description.
		if(reservationStatus != Solrelix.ProcedureReservationStatus.NONE) {

			reservationStringBuilder.Append("\n\n");
			reservationStringBuilder.Append(COLOR_TAG);

			if(skipped){
				reservationStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("SKIPPED_AFTER_LONG_WAIT"));
				reservationStringBuilder.Append(" (");
				reservationStringBuilder.Append(StringTable.GetInstance().GetLocalizedText(reservationStatus.ToString()));
				reservationStringBuilder.Append(" )");

			} else {
				reservationStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("SCHEDULED_PROCEDURE_WAITING"));
				reservationStringBuilder.Append(", ");
				reservationStringBuilder.Append(StringTable.GetInstance().GetLocalizedText(reservationStatus.ToString()));
			}

			reservationStringBuilder.Append("</color>");
		}

        // show also discomfort
        m_discomfortLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_NEED_DISCOMFORT") + ":";
        m_discomfortText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(GetDiscomfortLocalizationID(examination));

		//availability
		if(availability != Solrelix.ProcedureSceneAvailability.AVAILABLE) {

            StringBuilder availabilityStringBuilder = new StringBuilder();
            // Enum.GetValues returns every defined value, so each flag is tested on its own
            // against the combined availability.
            Array availabilityValues = Enum.GetValues(typeof(Solrelix.ProcedureSceneAvailability));

            availabilityStringBuilder.Append(COLOR_TAG);
            availabilityStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_NOT_AVAILABLE"));

            foreach (Solrelix.ProcedureSceneAvailability value in availabilityValues) {
                // A value is listed when it shares a bit with availability. AVAILABLE and UNKNOWN
                // are never listed, so a combination of two reason flags gives two " - " lines.
                if( (availability & value) > 0 && value != Solrelix.ProcedureSceneAvailability.AVAILABLE && value != Solrelix.ProcedureSceneAvailability.UNKNOWN){
                    availabilityStringBuilder.Append("\n");
                    availabilityStringBuilder.Append(" - ");
                    availabilityStringBuilder.Append(StringTable.GetInstance().GetLocalizedText(value.ToString()));
                }
            }

            availabilityStringBuilder.Append("</color>");

			// The availability list replaces the reservation note and follows the description
			// after a blank line.
			m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(examination.AbbreviationLocID) + "\n\n" + availabilityStringBuilder;

		}
		else {
			m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(examination.AbbreviationLocID) + reservationStringBuilder;
		}

		m_examinationIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(examination.IconIndex + 1);

		// Bodies under 30 units use a 120-unit panel with a 25-unit text box. Taller bodies use
		// their measured height, and the panel adds 100, so 80 gives 180.
		if(m_textMain.GetComponent<Text>().preferredHeight < 30) {
			RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 120);
			RectTransform textTransform = m_textMain.GetComponent<RectTransform>();
			textTransform.sizeDelta = new Vector2(textTransform.sizeDelta.x, 25);
		}
		else {
			RectTransform textTransform = m_textMain.GetComponent<RectTransform>();
			textTransform.sizeDelta = new Vector2(textTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight);
			RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 100);
		}

		SetPositionToMouse();
		KeepActive();
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}


    /// <summary>
    /// Maps the examination's DiscomfortLevel to a string-table key; any level other than None,
    /// Low, Medium or High throws ArgumentOutOfRangeException.
    /// </summary>
    public string GetDiscomfortLocalizationID(GameDBExamination examination)
    {

        string discomfort = "DESC_NONE";
        switch (examination.DiscomfortLevel)
        {
            case SymptomHazard.None:     discomfort = "DESC_NONE"; break;
            case SymptomHazard.Low:      discomfort = "HAZARD_LOW"; break;
            case SymptomHazard.Medium:   discomfort = "HAZARD_MEDIUM"; break;
            case SymptomHazard.High:     discomfort = "HAZARD_HIGH"; break;
            default: throw new ArgumentOutOfRangeException();
        }

        return discomfort;
    }
}
