/*
 * Fills a diagnosis tooltip with a heading, the department icon and name, the probability text,
 * the insurance-adjusted payment, and the main treatment's name and icon. It also shows a
 * description, prefixed by a colored contagion warning for biohazard cases, and the diagnosis and
 * insurance icons. Icons come from IconManager, either by index or by custom asset ID. The body
 * text is set before the panel is resized from its preferredHeight, and positioning and raising
 * happen last.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;



public class TooltipDiagnosis : TooltipBase {

    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_textDepartementName;
    public GameObject m_textProbability;
    public GameObject m_textCost;
    public GameObject m_costSign;
    public GameObject m_texTreatementName;
    public GameObject m_diagnosisIcon;
    public GameObject m_departementsIcon;
    public GameObject m_insuranceIcon;
    public GameObject m_treatementIcon;

	/// <summary>
	/// Reused across calls to build the biohazard body text, and cleared before each use.
	/// </summary>
	private StringBuilder diagnosisStringBuilder = new StringBuilder(1024);

	public void UpdateData(GameDBMedicalCondition diagnosis, string textProbability, int insuranceIconIndex, int insuranceCoverPercentage) {

        m_textHeading.GetComponent<Text>().text =  StringTable.GetInstance().GetLocalizedText(diagnosis);
        UIManager.UpdateFont(m_textHeading);

        m_departementsIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.DepartmentRef.Entry.IconID + 1);
        // A department with a custom dark-background icon uses that asset's ID; otherwise the
        // offset IconID index is used.
        if(diagnosis.DepartmentRef.Entry.CustomIcon_1_DarkBackgroundAssetRef != null)
        {
            m_departementsIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.DepartmentRef.Entry.CustomIcon_1_DarkBackgroundAssetRef.XmlID);
        }
        else
        {
            m_departementsIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.DepartmentRef.Entry.IconID + 1);
        }

        m_textDepartementName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis.DepartmentRef.Entry);
        m_textProbability.GetComponent<Text>().text = textProbability;
        // The payment is scaled by the coverage percentage and truncated toward zero; for example,
        // 333 at 50 percent gives 166.5, then 166.
        m_textCost.GetComponent<Text>().text = ((int)(diagnosis.InsurancePayment * insuranceCoverPercentage / 100.0f)).ToString();
        m_costSign.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_INSURANCE_PAYMENT");
        // Expects the main symptom to have at least one treatment; the first one names the
        // treatment here and also supplies its icon below.
        m_texTreatementName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis.GetMainSymptom().Treatments[0].Entry);

        if (diagnosis.BiohazardStretchers)
        {
			// Resetting Length empties the shared builder so that text from the previous call does
			// not remain.
			diagnosisStringBuilder.Length = 0;

			diagnosisStringBuilder.Append ("<color=#e88a56>");
			diagnosisStringBuilder.Append (StringTable.GetInstance ().GetLocalizedText ("HIGHLY_CONTAGIOUS"));
			diagnosisStringBuilder.Append ("</color>\n\n");
			diagnosisStringBuilder.Append (StringTable.GetInstance ().GetLocalizedText (diagnosis.AbbreviationLocID));
			m_textMain.GetComponent<Text> ().text = diagnosisStringBuilder.ToString ();
		} else {
			m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis.AbbreviationLocID);
		}


        // A custom big icon asset takes precedence over the offset IconIndex.
        if (diagnosis.CustomIconBigAssetRef != null)
        {
            m_diagnosisIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.CustomIconBigAssetRef.XmlID);
        }
        else
        {
            m_diagnosisIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.IconIndex + 1);
        }

        m_insuranceIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(insuranceIconIndex + 3);
        m_treatementIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.GetMainSymptom().Treatments[0].Entry.IconIndex);


        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();

        // Bodies shorter than 30 units get a fixed 25-unit text box and a 210-unit panel. Longer
        // bodies get their measured height, and the panel adds 185, so a 60-unit body gives 245.
        if (m_textMain.GetComponent<Text>().preferredHeight < 30)
        {
            RectTransform textTransform = m_textMain.GetComponent<RectTransform>();
            textTransform.sizeDelta = new Vector2(textTransform.sizeDelta.x, 25);
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 210);
        }
        else
        {
            RectTransform textTransform = m_textMain.GetComponent<RectTransform>();
            textTransform.sizeDelta = new Vector2(textTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight);
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 185);
        }

        SetPositionToMouse();
        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
