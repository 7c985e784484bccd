/*
 * Fills the patient tooltip from one entity. The name, gender, age and insurance come from
 * personal info, the diagnosis, hazard and department come from the patient behavior, and
 * satisfaction comes from the mood component. The diagnosed condition decides the diagnosis text,
 * icon and cost, with a fixed fallback when there is none. After every field is written, the
 * tooltip is placed at the mouse, kept active and raised above its siblings.
 */
using System;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

// Shows a tooltip with information about a patient.
public class TooltipPatient : TooltipBase
{
    public GameObject m_textPatientName;
    public GameObject m_textDiagnosis;
    public GameObject m_textHazard;
    public GameObject m_textGender;
    public GameObject m_textAge;
    public GameObject m_textDepartementName;
    public GameObject m_textInsurance;
    public GameObject m_textCost;
    public GameObject m_patientIcon;
    public GameObject m_diagnosisIcon;
    public GameObject m_hazardIcon;
    public GameObject m_departementsIcon;
    public GameObject m_gaugeSatisfaction;

    /// <summary>
    /// Every label, icon and gauge is overwritten on each call, so the same tooltip can be reused
    /// for another patient without clearing it first.
    /// </summary>
    public void UpdateData(Entity patient)
    {
        CharacterPersonalInfoComponent characterPersonalInfoComponent = patient.GetComponent<CharacterPersonalInfoComponent>();
        BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

        GameDBMedicalCondition diagnosis = behaviorPatient.m_state.m_medicalCondition.m_possibleDiagnoses.Count > 0
            ? behaviorPatient.m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry
            : null;
        // Only this diagnosed condition drives the diagnosis text, icon and cost below. When its
        // Entry is null, the else branch shows the none text and a zero cost.
        GameDBMedicalCondition diagnosedMedicalCondition = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry;

        m_textPatientName.GetComponent<Text>().text = characterPersonalInfoComponent.m_personalInfo.GetFullName();
        UIManager.UpdateFont(m_textPatientName);

        // Update diagnosis
        if(diagnosedMedicalCondition != null)
        {
            m_textDiagnosis.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosedMedicalCondition);
            // The condition's IconIndex is shifted by one before the lookup, as the department
            // icon further down is.
            m_diagnosisIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosedMedicalCondition.IconIndex + 1);
            // The cost is the condition's insurance payment scaled by 100 plus the insurer's cover
            // percent, then divided by 100 and truncated to int. A payment of 200 with cover 10
            // gives 200 * 110 / 100 = 220, and cover -20 gives 160.
            m_textCost.GetComponent<Text>().text = $"$ {(int)((diagnosedMedicalCondition.InsurancePayment * (behaviorPatient.m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.CoverCostPercent + 100)) / 100.0f)}";
        }
        else
        {
            m_textDiagnosis.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("DESC_NONE");
            m_diagnosisIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(212);
            // With no diagnosed condition, the cost reads "$ 0".
            m_textCost.GetComponent<Text>().text = $"$ {0}";
        }

        // Hazard
        m_textHazard.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Symptom.sm_hazardLocalizationIDs[(int) behaviorPatient.GetWorstKnownHazard()]);

        // Gender, age
        m_textGender.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(characterPersonalInfoComponent.m_personalInfo.m_gender.Entry);
        // The hazard enum's integer value indexes the localization ID array, so that array needs
        // an entry for every SymptomHazard value.
        m_textAge.GetComponent<Text>().text = characterPersonalInfoComponent.m_personalInfo.m_age.ToString();

        // Department, insurance
        m_textDepartementName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(behaviorPatient.GetDepartment().GetDepartmentType());
        m_textInsurance.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(characterPersonalInfoComponent.m_personalInfo.m_insuranceCompany.Entry.NameLocID);

        // Satisfaction meter
        m_gaugeSatisfaction.GetComponent<GaugeIconsController>().SetValues(patient.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);

        // Update portrait
        m_patientIcon.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(patient).GetTexture();

        // Departments
        m_departementsIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.GetDepartment().GetDepartmentType().IconID + 1);

        // Hazard icon		
        int iconID;
        // This maps the same worst-known hazard used for the text above to a fixed icon index.
        // None uses the same index as the undiagnosed diagnosis icon, and any value outside the
        // five listed cases throws.
        switch(behaviorPatient.GetWorstKnownHazard())
        {
            case SymptomHazard.Unknown:
                iconID = 191;
                break;
            case SymptomHazard.None:
                iconID = 212;
                break;
            case SymptomHazard.Low:
                iconID = 167;
                break;
            case SymptomHazard.Medium:
                iconID = 169;
                break;
            case SymptomHazard.High:
                iconID = 170;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        m_hazardIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconID);

        SetPositionToMouse();
        KeepActive();
        // Moving the tooltip to the last sibling index makes Unity's UI draw it after, and so on
        // top of, the other children of its parent.
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
