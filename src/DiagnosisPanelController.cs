/*
 * Builds and refreshes a patient card panel with three segments: the assigned doctor, the possible
 * diagnoses and the final diagnosis. UpdateDiagnoses is called repeatedly with the patient. It
 * rebuilds the segment layouts and attaches button listeners only when the diagnosis count, the
 * doctor assignment, the final diagnosis state or the segment's dirty flag has changed since the
 * previous call; on every call it rewrites labels, icons, colours, tooltips and hover scaling. The
 * patient reference it stores is used later by the click handlers, including SelectDoctor, which
 * the doctor-selection panel calls back with an index into the department's doctor list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Solrelix;

// Only used inside a patient card, even if a npc card has all the features implemented
// The difference is in how the data is retrieved and what to do after changes in any button
//Controlls the correct identification of a disease
//Assigns a doctor to a patient
//Multiple possible diagnosis can exist simultaneously, but only one final diagnosis can exist, this means that the patient is fully diagnosed
//This panel only shows the icons, all the texts are located in TooltipDiagnosis 
public class DiagnosisPanelController : MonoBehaviour
{
    /// <summary>
    /// Signature for the callback fired when a possible diagnosis is clicked; the int is the
    /// diagnosis index in the condition's possible-diagnoses list.
    /// </summary>
    public delegate void DiagnosisPanelControllerDelegate(int index);

    public GameObject m_doctorSegmentStatic;
    public GameObject m_finalDiagnosisSegmentStatic;
    public GameObject m_possibleDiagnosesSegmentStatic;
    public GameObject m_tableDoctors;
    public GameObject m_buttonGoToDoctor;

    private bool m_hasFinalDiagnosis;       //This controlls a change in the final diagnosis
    private bool m_hasDoctor;               //Only creates the button if there is no doctor asigned to the patient
    /// <summary>
    /// Starts at -1, which a list count can never equal, so the first UpdateDiagnoses call always
    /// rebuilds the layout.
    /// </summary>
    private int m_possibleDiagnosesCount = -1;       //This controlls a change in the size of Possible Diagnoses List

    public GameObject m_selectDoctorPanel;
    //Delegates for different events
    DiagnosisPanelControllerDelegate m_delegateOnPossibleClicked;

    /// <summary>
    /// Set on each UpdateDiagnoses call; the click handlers resolve it again with GetEntity when
    /// they run and check it for null before use.
    /// </summary>
    GLib.EntityIDPointer<GLib.Entity> m_patient;

    // Use this for initialization
    public void Awake()
    {
        //Create the panel
        SegmentedPanelController newPanel = this.gameObject.AddComponent<SegmentedPanelController>();
        // The panel is created at runtime with five segments, and UpdateDiagnoses later calls
        // UpdateSegments on this same component after changing layouts.
        newPanel.Init();
        newPanel.SetSegmentCount(5);
        newPanel.UpdateSegments();

        // The go-to-doctor button works only when the patient still exists and has a doctor;
        // otherwise the click does nothing.
        m_buttonGoToDoctor.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            if (m_patient.GetEntity() != null && m_patient.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_doctor != null)
            {
                // The character panel is taken to be the grandparent of this object; it is shown
                // with the doctor's entity and brought to the front.
                GameObject persPanel = this.transform.parent.parent.gameObject;
                persPanel.GetComponent<CharacterPanelController>().Character = m_patient.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_doctor.GetEntity();
                persPanel.SetActive(true);
                persPanel.GetComponent<DraggablePanelController>().MoveToFront();
            }
        });
    }

    // Reset all segment controllers to their first page
    public void ResetPages()
    {
        // Only the possible-diagnoses segment has its page reset, and nothing happens if that
        // field is unassigned.
        if (m_possibleDiagnosesSegmentStatic != null)
        {
            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().ResetPage();
        }
    }

    //Updates the panel data with the recibed patient
    public void UpdateDiagnoses(GLib.Entity patient)
    {
        m_patient = patient;
        // The patient entity must carry the BehaviorPatient component, since it is used without a
        // null check here and below.
        Solrelix.BehaviorPatient patientComp = patient.GetComponent<Solrelix.BehaviorPatient>();
        Solrelix.MedicalCondition condition = patientComp.m_state.m_medicalCondition;

        //We check to see if the patient has a doctor assigned to them
        // If not we only show the "Select doctor" button
        UnityEngine.UI.Button doctorButton = m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0);
        // The doctor button is read from the current layout here and read again after any rebuild,
        // because SetLayout may replace the segment's items.
        bool hasDoctor = patientComp.m_state.m_doctor != null;

        //We check to see if the condition has a final diagnosis
        // If not we don't show it
        bool hasFinalDiagnosis = condition.m_diagnosedMedicalCondition != null;

        // The insurance company's icon index, passed to every diagnosis tooltip.
        int insuranceIconIndex = patientComp.m_entity.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.IconIndex;
        // Stays at 100 unless the final diagnosis is found among the possible diagnoses in the
        // loop below; a value of 100 also lets the final tooltip show its percentage when
        // showBadge is false.
        int finalDiagnosisInsurance = 100;

        // showBadge is the negation of DLCHardCoreModeCheck, given the hospital's two diagnose
        // percentages, whether the player controls the patient, and the doctor; it decides whether
        // percentages are shown and is also passed to UpdatePossibleDiagnoses.
        bool showBadge = !SymptomsPanelController.DLCHardCoreModeCheck(
            Hospital.Instance.m_state.m_diagnosePercentageAll,
            Hospital.Instance.m_state.m_diagnosePercentageControlled,
            patient.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl,
            patient.GetComponent<BehaviorPatient>().m_state.m_doctor
        );

        //Gets the possible diagnoses
        condition.UpdatePossibleDiagnoses(patient, showBadge);

        //Refresh the layout if either possible diagnoses size, doctor assignation or final diagnosis assignation changes
        if (m_possibleDiagnosesCount != condition.m_possibleDiagnoses.Count || m_hasDoctor != hasDoctor || m_hasFinalDiagnosis != hasFinalDiagnosis ||
            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_dirty)
        {
            // The rebuild runs when the remembered count, doctor flag or final diagnosis flag
            // differs from the current values, or when the segment was marked dirty; the dirty
            // flag is cleared here so the next call does not rebuild again without a new change.
            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_dirty = false;

            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_itemCount = condition.m_possibleDiagnoses.Count;
            // The doctor segment gets one item with a doctor and zero without.
            m_doctorSegmentStatic.GetComponent<SegmentController>().SetLayout(hasDoctor ? 1 : 0, 1);
            doctorButton = m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0);
            // The possible-diagnoses segment is sized to the current list count, and the final
            // diagnosis segment gets one item only when a final diagnosis exists.
            m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().SetLayout(condition.m_possibleDiagnoses.Count, 3);
            m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().SetLayout(hasFinalDiagnosis ? 1 : 0, 1);
            UnityEngine.UI.Button finalDiagnosisButton = m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0);

            if (finalDiagnosisButton != null)
            {
                // Clicking the final diagnosis removes it and clears the wrong-diagnosis flag,
                // while marking the patient as diagnosed by the player; on the next
                // UpdateDiagnoses call hasFinalDiagnosis turns false, which triggers a rebuild.
                finalDiagnosisButton.onClick.AddListener(() =>
                {
                    if (m_patient.GetEntity() != null)
                    {
                        m_patient.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition = null;
                        m_patient.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_wrongDiagnosisDiscovered = false;
                        m_patient.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_diagnosedByPlayer = true;
                    }
                });
            }

            // Applies the new layouts of all segments before the listeners are attached to their
            // buttons.
            this.GetComponent<SegmentedPanelController>().UpdateSegments();

            if (doctorButton != null)
            {
                doctorButton.onClick.AddListener(() =>
                {
                    // The floating selector is configured with the doctors table, the patient's
                    // department and a clinic or hospitalization doctor type, depending on whether
                    // the patient is hospitalized.
                    m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().m_table = m_tableDoctors;
                    m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().m_department = m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment();
                    m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().m_characterType = m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized() ? DisplayedCharacterType.DOCTOR_HOSPITALIZATION : DisplayedCharacterType.DOCTOR_CLINIC;
                    m_selectDoctorPanel.SetActive(true);

                    // SelectDoctor becomes the selector's callback, so the chosen entry's index is
                    // applied to this panel's current patient.
                    m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().SetOnClickedDelegate(this.SelectDoctor);
                });
            }

            //We need to add the new listeners in the new buttons
            for (int index = 0; index < condition.m_possibleDiagnoses.Count; index++)
            {
                // Listeners are attached only to indices the segment reports as in range.
                if (m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().IsInRange(index))
                {
                    Button possibleDiagnosisButton = m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(index);

                    if (possibleDiagnosisButton != null)
                    {
                        // A copy is taken because a C# for-loop variable is shared by all
                        // iterations; without it every closure would see the final index value.
                        int indexForCallback = index;
                        possibleDiagnosisButton.onClick.AddListener(() =>
                        {
                            if (m_delegateOnPossibleClicked != null)
                            {
                                m_delegateOnPossibleClicked(indexForCallback);
                            }
                        });
                    }
                }
            }
        }
        // This runs on every call, not only after a rebuild, so the name, portrait and level gauge
        // follow the doctor's current state; the level is shown on a gauge of 5.
        if (patientComp.m_state.m_doctor != null)
        {
            //Update the doctor data
            m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<UnityEngine.UI.Text>(0).text = patientComp.m_state.m_doctor.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<UnityEngine.UI.RawImage>(0).texture = PortraitManager.Instance.GetSlot(patientComp.m_state.m_doctor.GetEntity()).GetTexture();
            m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(patientComp.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level, 5);
            // The staff tooltip is filled only while the doctor item's hover delay says it should
            // be shown.
            if (m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                GameObject theTooltip = TooltipManager.Instance.GetTooltip<TooltipStaff>();
                theTooltip.GetComponent<TooltipStaff>().UpdateData(patientComp.m_state.m_doctor.GetEntity());
            }
        }

        for (int index = 0; index < condition.m_possibleDiagnoses.Count; index++)
        {
            if (m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().IsInRange(index))
            {
                // Each in-range possible diagnosis gets its localized name, its icon and a colour.
                string name = StringTable.GetInstance().GetLocalizedText(condition.m_possibleDiagnoses[index].m_diagnosis.Entry);
                GameDBMedicalCondition diagnosis = condition.m_possibleDiagnoses[index].m_diagnosis.Entry;
                Color colorSymptom = Color.white;
                // This tests the flag remembered from the previous call, which is updated only at
                // the end of this method; in that case every icon is dark gray, otherwise it takes
                // the main symptom's colour.
                if (m_hasFinalDiagnosis)
                {
                    colorSymptom = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                }
                else
                {
                    colorSymptom = Solrelix.Symptom.GetSymptomColor(diagnosis.GetMainSymptom());
                }

                // Example: a weighted probability of 42.6 becomes 43.1 after adding 0.5, and the
                // int cast gives "43%"; with showBadge false the label is empty. The last argument
                // is true only when no final diagnosis was remembered.
                m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SegmentItemPercentageController>(index)
                    .UpdateData(name, 
                                showBadge ? ((int)(condition.m_possibleDiagnoses[index].m_probabilityWeighted + 0.5f) + "%") : string.Empty, 
                                m_hasFinalDiagnosis == false);
                // Custom icons are used only when both the small and the big asset references are
                // set; otherwise the diagnosis's icon index is used. Either way the icon also
                // depends on whether the segment size is MEDIUM.
                if (diagnosis.CustomIconBigAssetRef != null && diagnosis.CustomIconSmallAssetRef != null)
                {
                    m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SegmentItemPercentageController>(index)
                        .UpdateIcon(IconManager.Instance.GetIcon(diagnosis.CustomIconSmallAssetRef.XmlID),
                                    IconManager.Instance.GetIcon(diagnosis.CustomIconBigAssetRef.XmlID),
                                    m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_segmentSize == SegmentSize.MEDIUM,
                                    colorSymptom);
                }
                else
                {
                    m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SegmentItemPercentageController>(index)
                        .UpdateIcon(diagnosis.IconIndex, m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().m_segmentSize == SegmentSize.MEDIUM, colorSymptom);
                }
                //Find the diagnosed one if there is one to show the final diagnosis insurance status
                if (condition.m_diagnosedMedicalCondition != null && condition.m_diagnosedMedicalCondition.Entry == diagnosis)
                {
                    // Unlike the label, this value is truncated without rounding, so 42.6 gives
                    // 42.
                    finalDiagnosisInsurance = (int)condition.m_possibleDiagnoses[index].m_probabilityWeighted;
                }

                // The tooltip shows "? %" instead of the percentage when showBadge is false. Its
                // last value adds the insurer's cover percent, the prestige modifier from the last
                // day, the world-event modifier and 100, so 80, 5 and -10 give 175.
                HoverTooltipDelay hoverTooltipControl = m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index);
                if (hoverTooltipControl.ShouldShowToolTip())
                {
                    GameObject theTooltip = TooltipManager.Instance.GetTooltip<TooltipDiagnosis>();
                    theTooltip.GetComponent<TooltipDiagnosis>().UpdateData(
                                                                            condition.m_possibleDiagnoses[index].m_diagnosis.Entry, 
                                                                            showBadge ? ((int)(condition.m_possibleDiagnoses[index].m_probabilityWeighted + 0.5f) + "%") : "? %", 
                                                                            insuranceIconIndex, 
                                                                            patientComp.m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.CoverCostPercent + Hospital.Instance.GetPrestigeInsurancePaymentModifierLastDay() + WorldEventManager.Instance.GetInsurancePaymentModifier() + 100
                    );
                }

                //Adding a scale effect to te diagnosis icon when our mouse hover over it
                UnityEngine.UI.Image icon = m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemImageComponent(index, 1);
                // Hovered icons are scaled to 110% only when no final diagnosis was remembered;
                // every other icon is reset to normal scale, so an icon does not stay enlarged
                // after the mouse leaves.
                if (hoverTooltipControl.IsMouseOver() && m_hasFinalDiagnosis == false)
                {
                    icon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
                }
                else
                {
                    icon.gameObject.transform.localScale = Vector3.one;
                }
            }
        }

        // Visibility is refreshed after the per-item updates and again at the end of the method.
        m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().UpdateVisibility();

        if (hasFinalDiagnosis)
        {
            // The final diagnosis label is the plain localized name unless the condition is not
            // marked correctly diagnosed and a wrong diagnosis was discovered; in that case the
            // wrong-diagnosis text is placed in front of the name.
            GameDBMedicalCondition finalDiagnosis = condition.m_diagnosedMedicalCondition.Entry;

            if (finalDiagnosis.CustomIconBigAssetRef != null && finalDiagnosis.CustomIconSmallAssetRef != null)
            {
                m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().SetItem(0,
                                                                                        IconManager.Instance.GetIcon(finalDiagnosis.CustomIconSmallAssetRef.XmlID),
                                                                                        IconManager.Instance.GetIcon(finalDiagnosis.CustomIconBigAssetRef.XmlID), 
                                                                                        SegmentItemInteractivity.INTERACTIVE, (condition.m_correctlyDiagnosed || !condition.m_wrongDiagnosisDiscovered) ? StringTable.GetInstance().GetLocalizedText(finalDiagnosis) : (StringTable.GetInstance().GetLocalizedText("PATIENT_CARD_WRONG_DIAGNOSIS") + StringTable.GetInstance().GetLocalizedText(finalDiagnosis)), true);
            }
            else
            {
                m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().SetItem(0, finalDiagnosis.IconIndex, SegmentItemInteractivity.INTERACTIVE, (condition.m_correctlyDiagnosed || !condition.m_wrongDiagnosisDiscovered) ? StringTable.GetInstance().GetLocalizedText(finalDiagnosis) : (StringTable.GetInstance().GetLocalizedText("PATIENT_CARD_WRONG_DIAGNOSIS") + StringTable.GetInstance().GetLocalizedText(finalDiagnosis)), true);
            }

            // The final diagnosis icon always takes its main symptom's colour; it never gets the
            // gray used in the possible list.
            Color colorSymptom = Solrelix.Symptom.GetSymptomColor(finalDiagnosis.GetMainSymptom());
            (m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().GetItemImageComponent(0, 1) as Graphic).color = colorSymptom;
            // The final tooltip shows the truncated probability found above when showBadge is true
            // or that value is still 100; otherwise it shows "? %".
            HoverTooltipDelay hoverTooltipControl = m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0);

            if (hoverTooltipControl.ShouldShowToolTip())
            {
                GameObject theTooltip = TooltipManager.Instance.GetTooltip<TooltipDiagnosis>();
                theTooltip.GetComponent<TooltipDiagnosis>().UpdateData(finalDiagnosis, 
                                                                        showBadge || finalDiagnosisInsurance == 100 ? finalDiagnosisInsurance + "%" : "? %", 
                                                                        insuranceIconIndex,
                                                                        patientComp.m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.CoverCostPercent + Hospital.Instance.GetPrestigeInsurancePaymentModifierLastDay() + WorldEventManager.Instance.GetInsurancePaymentModifier() + 100);
            }

            UnityEngine.UI.Image icon = m_finalDiagnosisSegmentStatic.GetComponent<SegmentController>().GetItemImageComponent(0, 1);
            // The final diagnosis icon is scaled on hover regardless of the remembered flag.
            if (hoverTooltipControl.IsMouseOver())
            {
                icon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
            }
            else
            {
                icon.gameObject.transform.localScale = Vector3.one;
            }
        }

        // This uses whichever doctor button was fetched last, before or after the rebuild, and
        // scales the portrait only when that item has a RawImage.
        if (doctorButton != null)
        {
            HoverTooltipDelay hoverTooltipControl = m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0);
            UnityEngine.UI.RawImage icon = m_doctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0);

            if (icon != null)
            {
                if (hoverTooltipControl.IsMouseOver())
                {
                    icon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
                }
                else
                {
                    icon.gameObject.transform.localScale = Vector3.one;
                }
            }
        }

        m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().UpdateVisibility();
        //Updating memorized values
        m_possibleDiagnosesCount = condition.m_possibleDiagnoses.Count;
        m_hasDoctor = hasDoctor;
        m_hasFinalDiagnosis = hasFinalDiagnosis;
    }

    public bool SelectDoctor(int value)
    {
        // If the current doctor is treating this patient, that link on the doctor is cleared
        // before the new doctor is set.
        if (m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor != null && m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_patient)
        {
            m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
        }
        // value indexes the department's persisted doctor list; an index outside that list throws.
        m_patient.GetEntity().GetComponent<BehaviorPatient>().SetDoctor(m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_doctors[value].GetEntity());
        // The assignment is marked as made by the player, and the method returns true on every
        // path that completes.
        m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctorAssignedByPlayer = true;
        return true;
    }

    //Setters
    public void SetDelegateOnPossibleClicked(DiagnosisPanelControllerDelegate delegateOnClicked)
    {
        // Replaces any earlier delegate; when it is null, clicks on possible diagnoses do nothing.
        m_delegateOnPossibleClicked = delegateOnClicked;
    }
}
