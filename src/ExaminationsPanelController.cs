/*
 * Drives an examinations panel with two segments: one shows the examinations available for a
 * patient's medical condition, and the other lists that patient's planned, running, lab-pending
 * and finished examinations. UpdateExaminations runs with the selected patient and advances its
 * animation clock by one frame's time on each call. It refreshes the procedure component's
 * availability data and compares item counts with those cached from the previous call. It re-lays
 * out the segments and rebinds button listeners only when something changed, but it rewrites item
 * icons, colours, tooltips and hover state on every call. Init must run first, and clicks reach
 * callers through the two delegates set by the setter methods.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Solrelix;
using System;
using GLib;

/// <summary>
/// Both segment objects must be assigned and carry a SegmentController before UpdateExaminations
/// runs, since it dereferences them directly.
/// </summary>
public class ExaminationsPanelController : MonoBehaviour
{
    /// <summary>
    /// Segment of examinations the patient could be sent to; its item indexes follow the order of
    /// the procedure component's availability keys.
    /// </summary>
    public GameObject m_availableExaminationsStaticSegment;
    /// <summary>
    /// Segment of the patient's own examinations in a fixed order: planned first, then the running
    /// examination, then pending lab procedures, then finished ones.
    /// </summary>
    public GameObject m_activeExaminationsStaticSegment;

    /// <summary>
    /// Click callback signature; the int is the clicked item's index within its segment.
    /// </summary>
    public delegate void ExaminationsPanelControllerDelegate(int index);
    /// <summary>
    /// Counts from the previous UpdateExaminations call, compared with fresh ones to decide whether
    /// the segment layouts must be rebuilt.
    /// </summary>
    private int m_activeExaminationsCount;
    private int m_finishedExaminationsCount;
    private int m_recommendedExaminationsCount;
    /// <summary>
    /// Starts at -1, which no list count can equal, so the very first UpdateExaminations call
    /// always counts as a change and builds the layouts.
    /// </summary>
    private int m_plannedExaminationsCount = -1;

    /// <summary>
    /// Called with the item index when an available examination button is clicked; while null, such
    /// clicks do nothing.
    /// </summary>
    private ExaminationsPanelControllerDelegate m_delegateOnRecommendedClicked;
    private ExaminationsPanelControllerDelegate m_delegateOnPlannedClicked;

    /// <summary>
    /// Seconds accumulated from Time.deltaTime across UpdateExaminations calls, used as the phase
    /// input of the icon pulse sine.
    /// </summary>
    private double m_animationTime;

    /// <summary>
    /// Must run before UpdateExaminations, which fetches the segmented panel added here with
    /// GetComponent.
    /// </summary>
    public void Init()
    {
        SegmentedPanelController segmentedPanelController = gameObject.AddComponent<SegmentedPanelController>();
        segmentedPanelController.Init();
        segmentedPanelController.SetSegmentCount(5);
    }

    public void ResetPages()
    {
        // The null test on the available segment guards both resets, so the active segment is
        // reset only when the available one is assigned.
        if (m_availableExaminationsStaticSegment != null)
        {
            m_availableExaminationsStaticSegment.GetComponent<SegmentController>().ResetPage();
            m_activeExaminationsStaticSegment.GetComponent<SegmentController>().ResetPage();
        }
    }
    /// <summary>
    /// The patient entity must carry ProcedureComponent, BehaviorPatient and
    /// HospitalizationComponent. Because each call adds one frame's deltaTime to the pulse clock,
    /// calling this once per frame ties the pulse speed to real time.
    /// </summary>
    public void UpdateExaminations(GLib.Entity patient)
    {
        m_animationTime += Time.deltaTime;

        ProcedureComponent procedureComponent = patient.GetComponent<ProcedureComponent>();
        BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
        HospitalizationComponent hospitalizationComponent = patient.GetComponent<HospitalizationComponent>();

        // The hard-core flag comes from the hospital's diagnose percentages, whether the player
        // controls the patient and the patient's doctor; every examination query below receives it
        // so they all use the same mode.
        bool hardCoreMode = SymptomsPanelController.DLCHardCoreModeCheck(Hospital.Instance.m_state.m_diagnosePercentageAll, Hospital.Instance.m_state.m_diagnosePercentageControlled, patient.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl, patient.GetComponent<BehaviorPatient>().m_state.m_doctor);

        // Rebuilds the procedure component's examination data when the patient has marked it
        // stale, then clears the patient flag so the rebuild happens once per change.
        if (behaviorPatient.m_examinationsDirty)
        {
            procedureComponent.UpdateAllExaminationsForMedicalCondition(behaviorPatient.m_state.m_medicalCondition, 8, hardCoreMode);
            behaviorPatient.m_examinationsDirty = false;
        }

        int plannedExaminationsCount = procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count;
        // Lab procedures awaiting results and the running examination share the active count; two
        // pending lab procedures plus a running examination give 3.
        int activeExaminationsCount = procedureComponent.m_state.m_procedureQueue.m_labProcedures.Count +
            (procedureComponent.m_state.m_procedureQueue.m_activeExamination != (GameDBExamination)null ? 1 : 0);

        int finishedExaminationsCount = procedureComponent.m_state.m_procedureQueue.m_finishedExaminations.Count;

        // Stays 0 unless the condition below holds, which leaves the available segment with an
        // empty layout.
        int recommendedExaminationsCount = 0;

        // Also serves as a marker: it stays null while the patient is alive with no hidden
        // symptoms, and the available-items loop further down is then skipped.
        List<GameDBExamination> allExaminationsForMedicalCondition = null;

        FakeMap<GameDBExamination, ProcedureSceneAvailability> availability = procedureComponent.m_examinationAvailability;

        if (patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetNumberOfHiddenSymptoms() > 0 || 
                patient.GetComponent<BehaviorPatient>().m_entity.GetComponent<HospitalizationComponent>().m_state.m_dead)
        {
            // The second argument tells the query whether the condition already has a diagnosed
            // medical condition.
            allExaminationsForMedicalCondition = procedureComponent.GetAllExaminationsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
                patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null, hardCoreMode);

            // The available segment's layout is sized from this list, while its items are later
            // filled from the availability map's keys.
            recommendedExaminationsCount = allExaminationsForMedicalCondition.Count;
            
            // When the list and the availability map differ in size, availability is recomputed so
            // the map's keys line up with the layout count.
            if (allExaminationsForMedicalCondition.Count != availability.Count)
            {
                procedureComponent.UpdateAllExaminationsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
                8, hardCoreMode);
            }
        }

        // If the availability flag is set, availability is recomputed with -1; otherwise the flag
        // is raised here, which makes the rebuild block below run on this call.
        if (patient.GetComponent<ProcedureComponent>().m_examinationAvailabilityDirty)
        {
            procedureComponent.UpdateAllExaminationsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, -1, hardCoreMode);
        }
        else
        {
            patient.GetComponent<ProcedureComponent>().m_examinationAvailabilityDirty = true;
        }

        // True when any list size changed since the last call or either segment reports its own
        // change; a planned examination starting lowers planned by one and raises active by one,
        // so this is true even though the total stays the same.
        bool dirty = plannedExaminationsCount != m_plannedExaminationsCount ||
                     activeExaminationsCount != m_activeExaminationsCount ||
                     finishedExaminationsCount != m_finishedExaminationsCount ||
                     recommendedExaminationsCount != m_recommendedExaminationsCount ||
                        m_availableExaminationsStaticSegment.GetComponent<SegmentController>().m_dirty ||
                        m_activeExaminationsStaticSegment.GetComponent<SegmentController>().m_dirty;

        // Clears the change flags, resizes layouts only when counts changed, and rebinds button
        // listeners; a UI-only change from the procedure component rebinds without resizing.
        if (dirty || patient.GetComponent<ProcedureComponent>().m_examinationAvailabilityDirty || 
            patient.GetComponent<ProcedureComponent>().m_examinationAvailabilityUIDirty)
        {
            // Flags are cleared before rebuilding, so any change raised afterwards is picked up by
            // the next call.
            m_availableExaminationsStaticSegment.GetComponent<SegmentController>().m_dirty = false;
            m_activeExaminationsStaticSegment.GetComponent<SegmentController>().m_dirty = false;
            patient.GetComponent<ProcedureComponent>().m_examinationAvailabilityUIDirty = false;

            if (dirty)
            {
                // The available layout holds one item per recommended examination; the active
                // layout holds planned, running, lab-pending and finished items together, matching
                // the fill order below.
                m_availableExaminationsStaticSegment.GetComponent<SegmentController>().SetLayout(recommendedExaminationsCount, 
                    (int)SegmentSize.BIG);
                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetLayout(plannedExaminationsCount + activeExaminationsCount + finishedExaminationsCount, (int)SegmentSize.BIG);
                GetComponent<SegmentedPanelController>().UpdateSegments();
            }

            // Page text is refreshed whenever this block runs, even when the layout kept its size.
            m_availableExaminationsStaticSegment.GetComponent<SegmentController>().UpdatePageText();
            m_activeExaminationsStaticSegment.GetComponent<SegmentController>().UpdatePageText();

            // available examinations
            for (int i = 0; i < recommendedExaminationsCount; ++i)
            {
                // Only items on the shown page have buttons to bind; i is the item's overall index
                // in the segment.
                if (m_availableExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(i))
                {
                    Button examinationButton = m_availableExaminationsStaticSegment.GetComponent<SegmentController>().
                        GetItemComponent<Button>(i);
                    if (examinationButton != null)
                    {
                        // Copies the loop variable so each lambda captures its own index;
                        // capturing i directly would hand every button the final value of i.
                        int indexForCallback = i;
                        // Removing old listeners first keeps repeated rebuilds from stacking
                        // several callbacks on one button.
                        examinationButton.onClick.RemoveAllListeners();
                        examinationButton.onClick.AddListener(() =>
                        {
                            // The delegate field is read at click time, so a handler set after
                            // binding still receives clicks.
                            if (m_delegateOnRecommendedClicked != null)
                            {
                                m_delegateOnRecommendedClicked(indexForCallback);
                            }
                        });
                    }
                }
            }

            // planned examinations
            for (int i = 0; i < plannedExaminationsCount; ++i)
            {
                // Planned examinations occupy the first items of the active segment, so the
                // planned-list index equals the segment index here; running, lab and finished
                // items get no click callback.
                if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(i))
                {
                    Button examinationButton = m_activeExaminationsStaticSegment.GetComponent<SegmentController>().
                        GetItemComponent<Button>(i);
                    if (examinationButton != null)
                    {
                        int indexForCallback = i;
                        examinationButton.onClick.RemoveAllListeners();
                        examinationButton.onClick.AddListener(() =>
                        {
                            if (m_delegateOnPlannedClicked != null)
                            {
                                m_delegateOnPlannedClicked(indexForCallback);
                            }
                        });
                    }
                }
            }
        }

        // available examinations
        int indexAvailableExaminations = 0;
        // Available items are filled only when the recommended list was built above, walking the
        // availability map's keys in order; each key's availability value decides whether the item
        // is enabled.
        if(allExaminationsForMedicalCondition != null)
        foreach (GameDBExamination examination in availability.m_keys)
        {
            if (m_availableExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(indexAvailableExaminations))
            {
                // Items start enabled in the success colour and switch to dark grey and disabled
                // when the procedure scene reports them unavailable.
                Color examinationButtonImageColor = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
                bool examinationAvailable = true;

                if (!ProcedureScene.IsProcedureAvailable(availability[examination]))
                {
                    examinationButtonImageColor = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                    examinationAvailable = false;

                    // The unavailable tooltip passes the real availability value, whereas
                    // CheckTooltip for enabled items always reports AVAILABLE.
                    UnavailableTooltip(m_availableExaminationsStaticSegment, examination, indexAvailableExaminations,
                        procedureComponent.m_examinationAvailability[examination]);
                }

                // Custom sprites are used only when both the small and big references are set;
                // otherwise the database entry's icon index is used.
                if (examination.CustomIconBigAssetRef != null && examination.CustomIconSmallAssetRef != null)
                {
                    m_availableExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexAvailableExaminations,
                        IconManager.Instance.GetIcon(examination.CustomIconSmallAssetRef.XmlID),
                        IconManager.Instance.GetIcon(examination.CustomIconBigAssetRef.XmlID),
                        examinationAvailable ? SegmentItemInteractivity.INTERACTIVE :
                        SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText(examination),
                        true);
                }
                else
                {
                    m_availableExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexAvailableExaminations,
                        examination.IconIndex, examinationAvailable ? SegmentItemInteractivity.INTERACTIVE : 
                        SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText(examination), true);
                }             
                // The image fetched with index 1 is the one tinted, here with the colour chosen
                // above.
                m_availableExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(
                    indexAvailableExaminations, 1).color = examinationButtonImageColor;

                // Enabled items get the standard tooltip, and disabled ones already updated the
                // unavailable tooltip above, so each item updates at most one tooltip.
                if (examinationAvailable)
                {
                    CheckTooltip(m_availableExaminationsStaticSegment, examination, indexAvailableExaminations,
                        ProcedureReservationStatus.NONE, false);
                }

                UIManager.CheckHover(m_availableExaminationsStaticSegment, indexAvailableExaminations, SegmentItemInteractivity.INTERACTIVE);
            }
            // The index advances for off-page items too, keeping it equal to the item's overall
            // position in the segment.
            indexAvailableExaminations++;
        }

        // active examinations
        int indexActiveExaminations = 0;
        // Planned examinations stay interactive so they can be clicked; skipped ones are drawn in
        // the disabled colour, and the tooltip receives each one's reservation status and skipped
        // flag.
        foreach (PlannedExaminationState plannedExamination in procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates)
        {
            if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(indexActiveExaminations))
            {
                if (plannedExamination.m_examination.Entry.CustomIconBigAssetRef != null && plannedExamination.m_examination.Entry.CustomIconSmallAssetRef!=null)
                {
                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexActiveExaminations,
                        IconManager.Instance.GetIcon(plannedExamination.m_examination.Entry.CustomIconSmallAssetRef.XmlID),
                        IconManager.Instance.GetIcon(plannedExamination.m_examination.Entry.CustomIconBigAssetRef.XmlID),
                        SegmentItemInteractivity.INTERACTIVE, StringTable.GetInstance().GetLocalizedText(plannedExamination.m_examination.Entry),
                        true);
                }
                else
                {
                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexActiveExaminations,
                        plannedExamination.m_examination.Entry.IconIndex, SegmentItemInteractivity.INTERACTIVE,
                        StringTable.GetInstance().GetLocalizedText(plannedExamination.m_examination.Entry), true);
                }

                if (plannedExamination.m_skipped)
                {
                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(indexActiveExaminations, 1).color = UISettings.Instance.COLOR_DISABLED;
                }
                else
                {
                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(indexActiveExaminations, 1).color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
                }

                CheckTooltip(m_activeExaminationsStaticSegment, plannedExamination.m_examination.Entry, 
                    indexActiveExaminations, plannedExamination.m_reservationStatus, plannedExamination.m_skipped);

                UIManager.CheckHover(m_activeExaminationsStaticSegment, indexActiveExaminations, SegmentItemInteractivity.INTERACTIVE);
            }
            indexActiveExaminations++;
        }

    
            // The running examination sits right after the planned ones and is drawn disabled, in
            // the hazard colour, with a pulsing icon.
            if (procedureComponent.m_state.m_procedureQueue.m_activeExamination != null)
            {
                if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(indexActiveExaminations))
                {
                    if (procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry.CustomIconBigAssetRef != null && procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry.CustomIconSmallAssetRef != null)
                    {
                        m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexActiveExaminations,
                        IconManager.Instance.GetIcon(procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry.CustomIconSmallAssetRef.XmlID),
                        IconManager.Instance.GetIcon(procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry.CustomIconBigAssetRef.XmlID),
                        SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText(procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry),
                        true);
                    }
                    else
                    {
                        m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexActiveExaminations,
                        procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry.IconIndex, SegmentItemInteractivity.DISABLED,
                        StringTable.GetInstance().GetLocalizedText(procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry), true);
                    }

                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(indexActiveExaminations, 1).color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;

                    // Offset is scale times the sine of accumulated time times frequency, cast to
                    // int and then made even by /2*2, which rounds toward zero: a raw 7.5 becomes
                    // 7, then 3, then 6, and -7.5 becomes -6.
                    int iconSizeAdd = (int)((float)UISettings.Instance.ICON_PULSE_SCALE *
                        (float)Math.Sin(m_animationTime * (double)UISettings.Instance.ICON_PULSE_FREQUENCY))/2*2;

                    // Base icon edge is 60 for big segments and 30 otherwise, so with an offset of
                    // 6 a big icon is drawn 66 by 66; the Vector3 converts to the Vector2
                    // sizeDelta and its z is dropped.
                    int baseSize = (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG) ? 60 : 30;

                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Image>(indexActiveExaminations, 1).rectTransform.sizeDelta = new Vector3(baseSize + iconSizeAdd, baseSize + iconSizeAdd, 1.0f);

                    CheckTooltip(m_activeExaminationsStaticSegment, procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry,
                        indexActiveExaminations, ProcedureReservationStatus.NONE, false);
                }
                // Incremented even off-page so the lab items that follow keep their overall
                // positions.
                indexActiveExaminations++;
            }

            // pending examinations        
        procedureComponent.CheckLabProcedures();
        // Lab procedures are drawn like the running examination, disabled, pulsing and in the
        // hazard colour, but with the name, icon and tooltip of the lab-testing examination
        // referenced by each procedure's examination.
        foreach (EntityIDPointer<LabProcedure> labProcedure in procedureComponent.m_state.m_procedureQueue.m_labProcedures)
        {
            if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(indexActiveExaminations))
            {
                if (labProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry.CustomIconBigAssetRef != null &&
                    labProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry.CustomIconSmallAssetRef !=null)
                {
                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexActiveExaminations,
                        IconManager.Instance.GetIcon(labProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry.CustomIconSmallAssetRef.XmlID),
                        IconManager.Instance.GetIcon(labProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry.CustomIconBigAssetRef.XmlID),
                        SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText(labProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry),
                        true);
                }
                else
                {
                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexActiveExaminations,
                        labProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry.IconIndex, SegmentItemInteractivity.DISABLED,
                        StringTable.GetInstance().GetLocalizedText(labProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry), true);
                }

                // Same even pulse offset as for the running examination, computed from the same
                // time, so running and lab icons pulse in step.
                int iconSizeAdd = (int)((float)UISettings.Instance.ICON_PULSE_SCALE *
                        (float)Math.Sin(m_animationTime * (double)UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;

                int baseSize = (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG) ? 60 : 30;

                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Image>(indexActiveExaminations, 1).rectTransform.sizeDelta = new Vector3(baseSize + iconSizeAdd, baseSize + iconSizeAdd, 1.0f);

                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(indexActiveExaminations, 1).color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;

                CheckTooltip(m_activeExaminationsStaticSegment, labProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry,
                    indexActiveExaminations, ProcedureReservationStatus.NONE, false);
            }
            indexActiveExaminations++;
        }

        // finished examinations
        foreach (ExaminationState finishedExamination in procedureComponent.m_state.m_procedureQueue.m_finishedExaminations)
        {
            // Finished examinations fill the remaining positions, disabled, in the success colour
            // when they revealed at least one symptom and in dark grey when they revealed none.
            if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(indexActiveExaminations))
            {
                if (finishedExamination.m_examination.Entry.CustomIconBigAssetRef != null && finishedExamination.m_examination.Entry.CustomIconSmallAssetRef != null)
                {
                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexActiveExaminations,
                        IconManager.Instance.GetIcon(finishedExamination.m_examination.Entry.CustomIconSmallAssetRef.XmlID),
                        IconManager.Instance.GetIcon(finishedExamination.m_examination.Entry.CustomIconBigAssetRef.XmlID),
                        SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText(finishedExamination.m_examination.Entry),
                        true);
                }
                else
                {
                    m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(indexActiveExaminations,
                        finishedExamination.m_examination.Entry.IconIndex, SegmentItemInteractivity.DISABLED,
                        StringTable.GetInstance().GetLocalizedText(finishedExamination.m_examination.Entry), true);
                }

                // The tint is skipped when the item has no such image.
                Image itemImage = m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(indexActiveExaminations, 1);
                if (itemImage != null)
                {
                    if (finishedExamination.m_discoveredSymptoms > 0)
                    {
                        itemImage.color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
                    }
                    else
                    {
                        itemImage.color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                    }
                }

                CheckTooltip(m_activeExaminationsStaticSegment, finishedExamination.m_examination.Entry, 
                    indexActiveExaminations, ProcedureReservationStatus.NONE, false);
            }
            indexActiveExaminations++;
        }

        // Visibility of both segments is updated after every item has been set.
        m_availableExaminationsStaticSegment.GetComponent<SegmentController>().UpdateVisibility();
        m_activeExaminationsStaticSegment.GetComponent<SegmentController>().UpdateVisibility();

        // Fresh counts are stored last, so the next call compares against what this call
        // displayed.
        m_plannedExaminationsCount = plannedExaminationsCount;
        m_activeExaminationsCount = activeExaminationsCount;
        m_finishedExaminationsCount = finishedExaminationsCount;
        m_recommendedExaminationsCount = recommendedExaminationsCount;
    }

    /// <summary>
    /// Updates the shared examination tooltip only while this item's hover delay says it should
    /// show, always passing AVAILABLE; examinationType is the segment object holding the item.
    /// </summary>
    public void CheckTooltip(GameObject examinationType, GameDBExamination examination, int index,  
        ProcedureReservationStatus reservationStatus, bool skipped)
    {
        if (examinationType.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index).
            ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipExamination>().UpdateData(examination, 
                ProcedureSceneAvailability.AVAILABLE, reservationStatus, skipped);
        }
    }

    /// <summary>
    /// Same hover check as CheckTooltip, but passes the item's real availability, with no
    /// reservation status and no skip flag.
    /// </summary>
    public void UnavailableTooltip(GameObject examinationType, GameDBExamination examination, int index, 
        ProcedureSceneAvailability availability)
    {
        if (examinationType.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index).
            ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipExamination>().UpdateData(examination, availability, ProcedureReservationStatus.NONE, false);
        }
    }

    /// <summary>
    /// Replaces any earlier handler; buttons bound earlier use the new one because they read the
    /// field when clicked.
    /// </summary>
    public void SetDelegateOnRecommendedClicked(ExaminationsPanelControllerDelegate delegateOnClicked)
    {
        m_delegateOnRecommendedClicked = delegateOnClicked;
    }

    /// <summary>
    /// Handler for planned items, called with the item's index in the planned list.
    /// </summary>
    public void SetDelegateOnPlannedClicked(ExaminationsPanelControllerDelegate delegateOnClicked)
    {
        m_delegateOnPlannedClicked = delegateOnClicked;
    }
}
