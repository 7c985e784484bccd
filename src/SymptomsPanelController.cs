/*
 * Fills a paged segment list with a medical condition's symptoms on every call. An optional first
 * item summarises hidden symptoms, followed by one item per visible spawned symptom, with icon
 * sizes pulsed by sine waves. UpdateSymptoms is meant to be called repeatedly: it accumulates
 * animation time and compares counts with the previous call, re-laying out only when they change
 * or the SegmentController is marked dirty. DLCHardCoreModeCheck reads hospital-wide flags to
 * decide whether the hidden-symptom count is replaced with "?" and whether critical hidden
 * symptoms pulse.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GLib;
using Solrelix;

public class SymptomsPanelController : MonoBehaviour
{
    private int m_activeSymptomCount;
    private int m_hiddenSymptomCount;
    /// <summary>
    /// Accumulated across calls and used as the phase of the continuous pulse.
    /// </summary>
    private double m_animationTime;

    public void Init()
    {
        GetComponent<SegmentController>().UpdatePageText();
    }

    public void ResetPages()
    {
        GetComponent<SegmentController>().ResetPage();
    }

    public void UpdateSymptoms(MedicalCondition medicalCondition, EntityIDPointer<Entity> doctor, bool playerControlled = false)
    {
        m_animationTime += Time.deltaTime;
        int hiddenSymptoms  = medicalCondition.GetNumberOfHiddenSymptoms();
        // For example, 5 spawned and 2 hidden give 3 visible. The layout then gets 4 items,
        // because the hidden summary takes slot 0.
        int visibleSymptoms = medicalCondition.GetSpawnedSymptomCount() - hiddenSymptoms;

        SegmentController segmentController = GetComponent<SegmentController>();

        if (hiddenSymptoms != m_hiddenSymptomCount || visibleSymptoms != m_activeSymptomCount || segmentController.m_dirty)
        {
            segmentController.SetLayout(visibleSymptoms + (hiddenSymptoms > 0 ? 1 : 0), 3);
            segmentController.m_dirty = false;
        }


        int item = 0;
        if (hiddenSymptoms > 0)
        {
            if(GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_HIDDEN_SYMPTOMS", null);
            }

            // The plural key is chosen from the count: 1, 2 to 4, or 5 and more.
            string hiddenSymptomString = StringTable.GetInstance().GetLocalizedText(hiddenSymptoms == 1 ? "HIDDEN_SYMPTOM_1" : ((hiddenSymptoms < 5) ? ("HIDDEN_SYMPTOM_2_TO_4") : ("HIDDEN_SYMPTOM_5_OR_MORE")));

            string finalString = hiddenSymptoms + " " + hiddenSymptomString;
            // When the check passes, the real count is replaced with "?" and the 5-or-more
            // wording.
            if (DLCHardCoreModeCheck(Hospital.Instance.m_state.m_hiddenSymptomNumberAll, Hospital.Instance.m_state.m_hiddenSymptomNumberControlled, playerControlled, doctor))
            {
                finalString = "? " + StringTable.GetInstance().GetLocalizedText("HIDDEN_SYMPTOM_5_OR_MORE");
            }
            GetComponent<SegmentController>().SetItem(0, IconManager.ICON_HIDDEN_SYMPTOM, SegmentItemInteractivity.DISABLED, finalString, true);
            GetComponent<SegmentController>().GetItemImageComponent(item, 1).color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;

            // Big segments use 60-unit icons, others 30.
            int iconSize = (GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG) ? 30 * 2 : (30);

            int pulseSize = 0;
            if (medicalCondition.HasCriticalHiddenSymptom() && !DLCHardCoreModeCheck(Hospital.Instance.m_state.m_pulsingHiddenSymptomAll, Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled, playerControlled, doctor))
            {
                // The sine offset is truncated to an int, and the integer /2*2 then rounds it
                // toward zero to an even number. For example, 7.6 becomes 7, then 3, then 6.
                pulseSize = (int)((UISettings.Instance.ICON_PULSE_SCALE) * (float)Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;
            }

            GetComponent<SegmentController>().GetItemComponent<Image>(item, 1).rectTransform.sizeDelta = new Vector3((float)(iconSize + pulseSize), (float)(iconSize + pulseSize), 1.0f);

            item += 1;
        }


        int i = 0;
        foreach (Symptom symptom in medicalCondition.m_symptoms)
        {
            // Only visible spawned symptoms that fit within the displayed item count are drawn.
            // Skipped symptoms advance neither i nor item.
            if (!symptom.m_hidden && symptom.m_spawned && item < GetComponent<SegmentController>().m_displayedItemCount)
            {
                Color col = symptom.GetColor();

                string hazardText = symptom.GetHazardLocalizationID();
                string mobilityText = symptom.GetMobilityLocalizationID();
                int hazardSprite = symptom.GetHazardIcon();

                // Custom sprites are used only when both the big and small assets exist; otherwise
                // the entry's icon index is used.
                if (symptom.m_symptom.Entry.CustomIconBigAssetRef == null || symptom.m_symptom.Entry.CustomIconSmallAssetRef == null)
                {
                    GetComponent<SegmentController>().SetItem(item, symptom.m_symptom.Entry.IconIndex, SegmentItemInteractivity.DISABLED,
                                                        StringTable.GetInstance().GetLocalizedText(symptom.m_symptom.Entry), col);
                }
                else
                {
                    Sprite _big = IconManager.Instance.GetIcon(symptom.m_symptom.Entry.CustomIconBigAssetRef.XmlID);
                    Sprite _small = IconManager.Instance.GetIcon(symptom.m_symptom.Entry.CustomIconSmallAssetRef.XmlID);
                    GetComponent<SegmentController>().SetItem(item, _small, _big, SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText(symptom.m_symptom.Entry), col);
                }

                if (GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(item).ShouldShowToolTip())
                {
                    // i counts only drawn symptoms, so the tooltip relies on
                    // GetNonHiddenSymptom(i) following the same order as m_symptoms.
                    TooltipManager.Instance.GetTooltipComponent<TooltipSymptom>().UpdateData(medicalCondition.GetNonHiddenSymptom(i).m_symptom.Entry, hazardSprite, hazardText, mobilityText, !symptom.m_active, symptom.m_killedPatient, col);
                }

                int iconSize = (GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG) ? 30 * 2 : (30);

                int pulseSize = 0;
                // A newly active symptom swells once over its first ICON_PULSE_TIME_NEW. Symptoms
                // tied to collapse or surgery pulse continuously. Otherwise a half-size second
                // swell plays between 2x and 3x that time.
                if (symptom.m_active && symptom.m_displayedTime < UISettings.Instance.ICON_PULSE_TIME_NEW)
                {
                    pulseSize = (int)((UISettings.Instance.ICON_PULSE_SCALE_NEW) * (float)Math.Sin((3.14f) * symptom.m_displayedTime / UISettings.Instance.ICON_PULSE_TIME_NEW)) / 2 * 2;
                }
                else if (symptom.m_active && (symptom.m_collapseTriggerTimeHours > 0 || symptom.m_fromCollapse || symptom.m_fromSurgery))
                {
                    pulseSize = (int)((UISettings.Instance.ICON_PULSE_SCALE) * (float)Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;
                }
                else if (symptom.m_active && symptom.m_displayedTime > UISettings.Instance.ICON_PULSE_TIME_NEW * 2.0f && symptom.m_displayedTime < UISettings.Instance.ICON_PULSE_TIME_NEW * 3.0f)
                {
                    pulseSize = (int)((UISettings.Instance.ICON_PULSE_SCALE_NEW / 2.0f) * (float)Math.Sin(
                        3.14f * (symptom.m_displayedTime - (2.0f * UISettings.Instance.ICON_PULSE_TIME_NEW)) / UISettings.Instance.ICON_PULSE_TIME_NEW
                        )) / 2 * 2;
                }

                // Displayed time advances only while the symptom is actually drawn.
                symptom.m_displayedTime += Time.deltaTime;
                GetComponent<SegmentController>().GetItemComponent<Image>(item, 1).rectTransform.sizeDelta = new Vector3((float)(iconSize + pulseSize), (float)(iconSize + pulseSize), 1.0f);

                ++i;
                ++item;
            }
        }
        GetComponent<SegmentController>().UpdateVisibility();

        // The counts are stored so the next call can detect a change and re-lay out.
        m_activeSymptomCount = visibleSymptoms;
        m_hiddenSymptomCount = hiddenSymptoms;
    }

    /// <summary>
    /// Returns true when the all-patients flag is set, or when the controlled-patients flag is set
    /// and the patient is player-controlled or its doctor is a controlled doctor.
    /// </summary>
    public static bool DLCHardCoreModeCheck(bool allPatients, bool controlledPatients, bool playerControlled, EntityIDPointer<Entity> doctor)
    {
        if (allPatients)
        {
            return true;
        }
        if (controlledPatients && (playerControlled || DLCControllerdDoctor(doctor)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only for a non-null doctor that equals an entry in the hospital's
    /// controlled-doctor list.
    /// </summary>
    private static bool DLCControllerdDoctor(EntityIDPointer<Entity> doctor)
    {
        if (doctor != null)
        {
            foreach (EntityIDPointer<Entity> d in Hospital.Instance.m_state.m_controlledDoctors)
            {
                if (d == doctor)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
