/*
 * Fills two segments of a patient's treatment panel on each UpdateTreatments call. The available
 * segment lists the treatments recommended for the patient's medical condition. The active segment
 * lists, in one running index, planned treatments, treatments in progress, the hospitalization
 * treatment if any, and finished treatments. Segment layouts and click handlers are rebuilt only
 * when one of the four counts changes or a segment is flagged dirty. Item contents, colours, pulse
 * sizes and tooltips are redrawn on every call. Clicks on recommended and planned items are
 * forwarded by index to delegates set through the two setters. The static helpers choose a
 * treatment's name, abbreviation or icon, using department-specific exceptions where they exist.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using GLib;

public class TreatmentPanelController : MonoBehaviour
{
	/// <summary>
	/// Receives the item's index within its own segment: the recommended list for one delegate, the
	/// planned part of the active list for the other.
	/// </summary>
	public delegate void TreatmentsPanelControllerDelegate(int index);

	public GameObject m_availableTreatmentsStaticSegment;
	public GameObject m_activeTreatmentsStaticSegment;

	/// <summary>
	/// Starts at -1, which no real count equals, so the first UpdateTreatments call always rebuilds
	/// layouts and handlers.
	/// </summary>
	private Int32 m_plannedTreatmentsCount = -1;
	private Int32 m_activeTreatmentsCount;
	private Int32 m_finishedTreatmentsCount;
	private Int32 m_recommendedTreatmentsCount;

	private TreatmentsPanelControllerDelegate m_delegateOnRecommendedClicked;
	private TreatmentsPanelControllerDelegate m_delegateOnPlannedClicked;

	/// <summary>
	/// Accumulated seconds that drive the sine pulse of in-progress icons.
	/// </summary>
	private double m_animationTime;

	public void Init()
	{
		
	}

	public void ResetPages()
	{
		// Only the available segment is null-checked; the active segment is assumed present
		// whenever the available one is.
		if (m_availableTreatmentsStaticSegment != null)
		{
			m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().ResetPage();
			m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().ResetPage();
		}
	}

	public void UpdateTreatments(Entity patient)
	{
		// Adds the frame's delta time on each call, so the pulse phase advances by frame time per
		// call.
		m_animationTime += Time.deltaTime;
		ProcedureComponent procedureComponent = patient.GetComponent<ProcedureComponent>();
		Int32 plannedTreatmentsCount = procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count;
		// A hospitalized patient counts as one extra active item, matching the hospitalization
		// entry drawn after the in-progress treatments.
		Int32 activeTreatmentsCount = procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates.Count + (patient.GetComponent<HospitalizationComponent>().IsHospitalized() ? 1 : 0);
		Int32 finishedTreatmentsCount = procedureComponent.m_state.m_procedureQueue.m_finishedTreatmentStates.Count;
		// Recommended treatments for the patient's condition across all symptoms, each mapped to
		// its procedure scene availability.
		FakeMap<GameDBTreatment, ProcedureSceneAvailability> treatments = procedureComponent.GetAllTreatmentsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);
		Int32 recommendedTreatmentsCount = treatments.Count;

		// The dirty flags are tested as well as the counts, so a segment can request a rebuild
		// even when no count has changed.
		if (plannedTreatmentsCount != m_plannedTreatmentsCount  ||
		    activeTreatmentsCount != m_activeTreatmentsCount ||
		    finishedTreatmentsCount != m_finishedTreatmentsCount ||
		    recommendedTreatmentsCount != m_recommendedTreatmentsCount||
			m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().m_dirty ||
			m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().m_dirty)
		{
			// Dirty flags are cleared before rebuilding, so a single rebuild consumes them.
			m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().m_dirty = false;
			m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().m_dirty = false;

			m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().SetLayout(recommendedTreatmentsCount, 2);
			// The active segment holds every list back to back; for example, 2 planned, 1 in
			// progress, hospitalized and 3 finished gives 2 + 2 + 3 = 7 items.
			m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetLayout(plannedTreatmentsCount + activeTreatmentsCount + finishedTreatmentsCount, 2);

			base.GetComponent<SegmentedPanelController>().UpdateSegments();

			// Planned treatments occupy indices 0 to planned-1 of the active segment, so only
			// those items get the planned-click handler; in-progress and finished items are not
			// wired.
			for (Int32 i = 0; i < plannedTreatmentsCount; i++)
			{
				if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(i))
				{

					Button active = m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(i);

					if (active != null)
					{
						Int32 indexForCallback = i;
						active.onClick.RemoveAllListeners();
						// The delegate is read at click time, so it can be set or replaced after
						// handlers are attached, and a null delegate makes the click a no-op.
						active.onClick.AddListener(() => { if (m_delegateOnPlannedClicked != null) m_delegateOnPlannedClicked(indexForCallback); });

					}
				}
			}

			for (Int32 i = 0; i < recommendedTreatmentsCount; i++)
			{
				if (m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(i))
				{

					Button active = m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(i);

					if (active != null)
					{
						Int32 indexForCallback = i;
						active.onClick.RemoveAllListeners();
						active.onClick.AddListener(() => { if (m_delegateOnRecommendedClicked != null) m_delegateOnRecommendedClicked(indexForCallback); });

					}
				}
			}
		}

		// The index advances for every treatment, including those not in range, so each item
		// position stays aligned with the key order.
		Int32 index = 0;

		foreach(GameDBTreatment treatment in treatments.m_keys)
		{
			if (m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
			{
				Color color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
				Boolean interactable = true;
				
				// Unavailable treatments are drawn grey and disabled, and their tooltip shows the
				// reason stored in the procedure component's m_treatmentAvailability.
				if (!ProcedureScene.IsProcedureAvailable(treatments[treatment]))
				{
					color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
					interactable = false;
					ShowUnavailableTreatmentTooltip(m_availableTreatmentsStaticSegment, treatment, index, patient.GetComponent<ProcedureComponent>().m_treatmentAvailability[treatment], patient);
				}

				// Custom icons are used only when both the big and small references are set;
				// otherwise the icon index comes from GetTreatmentIcon with the department's
				// exceptions.
				if (treatment.CustomIconBigAssetRef != null && treatment.CustomIconSmallAssetRef != null)
				{
					m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
				                                                                             IconManager.Instance.GetIcon(treatment.CustomIconSmallAssetRef.XmlID), 
				                                                                             IconManager.Instance.GetIcon(treatment.CustomIconBigAssetRef.XmlID), 
				                                                                             (interactable ? SegmentItemInteractivity.INTERACTIVE : SegmentItemInteractivity.DISABLED), 
				                                                                             GetTreatmentName(treatment, patient.GetComponent<BehaviorPatient>().GetDepartment()), true);
				}
				else
				{
					m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
				                                                                             GetTreatmentIcon(treatment, patient.GetComponent<BehaviorPatient>().GetDepartment()), 
				                                                                             (interactable ? SegmentItemInteractivity.INTERACTIVE : SegmentItemInteractivity.DISABLED), 
				                                                                             GetTreatmentName(treatment, patient.GetComponent<BehaviorPatient>().GetDepartment()), true);
				}

				// Image 1 of the item carries the status colour.
				m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index,1).color = color;

				if (interactable)
				{
					// Available treatments use the standard tooltip, which always reports
					// AVAILABLE.
					CheckTooltip(m_availableTreatmentsStaticSegment, treatment, index, ProcedureReservationStatus.NONE, false, patient);
				}
				UIManager.CheckHover(m_availableTreatmentsStaticSegment, index, SegmentItemInteractivity.INTERACTIVE);


			}


			index++;
		}

		// The active segment's index starts again at 0 and then runs on through all four lists
		// without resetting.
		index = 0;

		foreach (PlannedTreatmentState plannedTreatmentState in procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates)
		{
			if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
			{
				if (plannedTreatmentState.m_treatment.Entry.CustomIconBigAssetRef != null && plannedTreatmentState.m_treatment.Entry.CustomIconSmallAssetRef != null)
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
				                                                                          IconManager.Instance.GetIcon(plannedTreatmentState.m_treatment.Entry.CustomIconSmallAssetRef.XmlID), 
				                                                                          IconManager.Instance.GetIcon(plannedTreatmentState.m_treatment.Entry.CustomIconBigAssetRef.XmlID), 
					                                                                      SegmentItemInteractivity.INTERACTIVE,
					                                                                      GetTreatmentName(plannedTreatmentState.m_treatment.Entry, patient.GetComponent<BehaviorPatient>().GetDepartment()), true);
				}
				else
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
																							GetTreatmentIcon(plannedTreatmentState.m_treatment.Entry, patient.GetComponent<BehaviorPatient>().GetDepartment()), 
				                                                                          SegmentItemInteractivity.INTERACTIVE, GetTreatmentName(plannedTreatmentState.m_treatment.Entry, patient.GetComponent<BehaviorPatient>().GetDepartment())
					                                                                          , true);
				}

				// Skipped planned treatments are shown in the disabled colour and the rest in the
				// successful colour; the tooltip also gets the reservation status and skip flag.
				if (plannedTreatmentState.m_skipped)
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index,1).color = UISettings.Instance.COLOR_DISABLED;
				}
				else
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index,1).color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
				}
					CheckTooltip(m_activeTreatmentsStaticSegment, plannedTreatmentState.m_treatment.Entry, index, plannedTreatmentState.m_reservationStatus, plannedTreatmentState.m_skipped, patient);

					UIManager.CheckHover(m_activeTreatmentsStaticSegment, index, SegmentItemInteractivity.INTERACTIVE);


			}


			index++;
		}

		foreach (TreatmentState treatmentState in procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates)
		{
			if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
			{
				// The pulse is truncated toward zero and then to an even number; for example,
				// scale 10 with sine 0.75 gives (Int32)7.5 = 7, then 7/2*2 = 6, and -7 gives -6.
				Int32 deltaSize = (Int32)(UISettings.Instance.ICON_PULSE_SCALE * (Single)Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;
				// Base size is 60 for a BIG segment and 30 otherwise, so at the delta above a big
				// icon is 66 by 66.
				Int32 bigIconHalfSize = m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG ? 60 : 30;

				m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Image>(index,1).rectTransform.sizeDelta = new Vector3(bigIconHalfSize + deltaSize, bigIconHalfSize + deltaSize, 1);

				if (treatmentState.m_treatment.Entry.CustomIconBigAssetRef != null && treatmentState.m_treatment.Entry.CustomIconSmallAssetRef != null)
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
				                                                                          IconManager.Instance.GetIcon(treatmentState.m_treatment.Entry.CustomIconSmallAssetRef.XmlID), 
				                                                                          IconManager.Instance.GetIcon(treatmentState.m_treatment.Entry.CustomIconBigAssetRef.XmlID), 
				                                                                          SegmentItemInteractivity.DISABLED, 
					                                                                      GetTreatmentName(treatmentState.m_treatment.Entry, patient.GetComponent<BehaviorPatient>().GetDepartment()), true);
				}
				else
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
				                                                                          GetTreatmentIcon(treatmentState.m_treatment.Entry, patient.GetComponent<BehaviorPatient>().GetDepartment()), 
				                                                                          SegmentItemInteractivity.DISABLED, GetTreatmentName(treatmentState.m_treatment.Entry, patient.GetComponent<BehaviorPatient>().GetDepartment())
					                                                                          , true);
				}

				// In-progress items are disabled and tinted with the hazard colour.
				m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index,1).color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
					
				CheckTooltip(m_activeTreatmentsStaticSegment, treatmentState.m_treatment.Entry, index, ProcedureReservationStatus.NONE, false, patient);
			}


			index++;
		}


		// This is drawn only when hospitalized, and the index advances only then, matching the +1
		// added to the active count.
		if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
		{
			if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
			{
				Int32 deltaSize = (Int32)(UISettings.Instance.ICON_PULSE_SCALE * (Single)Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;
				Int32 bigIconHalfSize = m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG ? 60 : 30;

				m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Image>(index,1).rectTransform.sizeDelta = new Vector3(bigIconHalfSize + deltaSize, bigIconHalfSize + deltaSize, 1);

				// The item shows the hospitalization treatment from the hospitalization state
				// rather than an entry from the procedure queue.
				GameDBTreatment hospitalizedTreatment = patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry;

				if (hospitalizedTreatment.CustomIconBigAssetRef != null && hospitalizedTreatment.CustomIconSmallAssetRef != null)
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
					                                                                          IconManager.Instance.GetIcon(hospitalizedTreatment.CustomIconSmallAssetRef.XmlID), 
					                                                                          IconManager.Instance.GetIcon(hospitalizedTreatment.CustomIconBigAssetRef.XmlID), 
																							  SegmentItemInteractivity.DISABLED, 
						                                                                      GetTreatmentName(hospitalizedTreatment, patient.GetComponent<BehaviorPatient>().GetDepartment()), true);
				}
				else
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
					                                                                          GetTreatmentIcon(hospitalizedTreatment, patient.GetComponent<BehaviorPatient>().GetDepartment()), 
																							  SegmentItemInteractivity.DISABLED, GetTreatmentName(hospitalizedTreatment, patient.GetComponent<BehaviorPatient>().GetDepartment())
						                                                                      , true);
				}

				m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index,1).color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;

				CheckTooltip(m_activeTreatmentsStaticSegment, hospitalizedTreatment, index, ProcedureReservationStatus.NONE, false, patient);
			}
			index++;
		}



		// Finished treatments come last in the active segment.
		foreach (TreatmentState treatmentState in procedureComponent.m_state.m_procedureQueue.m_finishedTreatmentStates)
		{
			if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
			{
				// With custom icons the label is the treatment's own localized name; in the other
				// branch it goes through GetTreatmentName with the department.
				if (treatmentState.m_treatment.Entry.CustomIconBigAssetRef != null && treatmentState.m_treatment.Entry.CustomIconSmallAssetRef != null)
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
				                                                                          IconManager.Instance.GetIcon(treatmentState.m_treatment.Entry.CustomIconSmallAssetRef.XmlID), 
				                                                                          IconManager.Instance.GetIcon(treatmentState.m_treatment.Entry.CustomIconBigAssetRef.XmlID), 
				                                                                          SegmentItemInteractivity.DISABLED, 
				                                                                          StringTable.GetInstance().GetLocalizedText(treatmentState.m_treatment.Entry)
					                                                                          , true);
				}
				else
				{
					m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(index, 
				                                                                          GetTreatmentIcon(treatmentState.m_treatment.Entry, patient.GetComponent<BehaviorPatient>().GetDepartment()), 
				                                                                          SegmentItemInteractivity.DISABLED, GetTreatmentName(treatmentState.m_treatment.Entry, patient.GetComponent<BehaviorPatient>().GetDepartment())
					                                                                          , true);
				}

				m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index,1).color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
					
				CheckTooltip(m_activeTreatmentsStaticSegment, treatmentState.m_treatment.Entry, index, ProcedureReservationStatus.NONE, false, patient);
			}


			index++;
		}

		// Visibility is updated only after all items have been set for this call.
		m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().UpdateVisibility();
		m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().UpdateVisibility();

		// These are stored last so that the next call's change check compares against what was
		// just drawn.
		m_plannedTreatmentsCount = plannedTreatmentsCount;
		m_activeTreatmentsCount = activeTreatmentsCount;
		m_finishedTreatmentsCount = finishedTreatmentsCount;
		m_recommendedTreatmentsCount = recommendedTreatmentsCount;
	}

	/// <summary>
	/// The tooltip is filled only while the hover delay allows it, and always with AVAILABLE
	/// availability.
	/// </summary>
	public void CheckTooltip(GameObject treatmentObject, GameDBTreatment treatment, Int32 index, ProcedureReservationStatus status, Boolean skipped, Entity patient)
	{
		if (treatmentObject.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index).ShouldShowToolTip())
		{
			TooltipManager.Instance.GetTooltipComponent<TooltipTreatment>().UpdateData(treatment, ProcedureSceneAvailability.AVAILABLE, status, skipped, patient);
		}
	}

	/// <summary>
	/// Used for unavailable recommended treatments, passing the real availability so the tooltip
	/// can show why the treatment cannot be used.
	/// </summary>
	public void ShowUnavailableTreatmentTooltip(GameObject treatmentType, GameDBTreatment treatment, Int32 index, ProcedureSceneAvailability availability, Entity patient)
	{
        if (treatmentType.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index).ShouldShowToolTip())
        {
			TooltipManager.Instance.GetTooltipComponent<TooltipTreatment>().UpdateData(treatment, availability, ProcedureReservationStatus.NONE, false, patient);
		}
	}

	/// <summary>
	/// Replaces any earlier delegate; only one recommended-click delegate is kept.
	/// </summary>
	public void SetDelegateOnRecommendedClicked(TreatmentsPanelControllerDelegate delegateOnClicked)
	{
		m_delegateOnRecommendedClicked = delegateOnClicked;
	}

	public void SetDelegateOnPlannedClicked(TreatmentsPanelControllerDelegate delegateOnClicked)
	{
		m_delegateOnPlannedClicked = delegateOnClicked;
	}

	/// <summary>
	/// With no exceptions the default localized name is returned. Otherwise the department type's
	/// DatabaseID is compared as a string with each exception's DepartmentID. The first match
	/// supplies the name ID, and if nothing matches the default name is used.
	/// </summary>
	public static String GetTreatmentName(GameDBTreatment treatment, Department department)
	{
		if (treatment.DepartmentNamingExceptions == null)
		{
			return StringTable.GetInstance().GetLocalizedText(treatment);
		}

		String departmentType = department.GetDepartmentType().DatabaseID.ToString();

		foreach (DepartmentNamingExceptions exception in treatment.DepartmentNamingExceptions)
		{
			if (exception.DepartmentID == departmentType)
			{
				return StringTable.GetInstance().GetLocalizedText(exception.NameLocID);
			}
		}
		
		return StringTable.GetInstance().GetLocalizedText(treatment);

	}

	/// <summary>
	/// Same lookup as GetTreatmentName, but it returns the abbreviation text, either the
	/// exception's or the treatment's own.
	/// </summary>
	public static String GetTreatmentDescription(GameDBTreatment treatment, Department department)
	{
		if (treatment.DepartmentNamingExceptions == null)
		{
			return StringTable.GetInstance().GetLocalizedText(treatment.AbbreviationLocID);
		}
		
		String departmentType = department.GetDepartmentType().DatabaseID.ToString();

		foreach (DepartmentNamingExceptions exception in treatment.DepartmentNamingExceptions)
		{
			if (exception.DepartmentID == departmentType)
			{
				return StringTable.GetInstance().GetLocalizedText(exception.AbbreviationLocID);
			}
		}
		
		return StringTable.GetInstance().GetLocalizedText(treatment.AbbreviationLocID);
		
	}

	/// <summary>
	/// Same lookup again, returning the matching exception's IconID or the treatment's IconIndex
	/// when nothing matches or no exceptions exist.
	/// </summary>
	public static Int32 GetTreatmentIcon(GameDBTreatment treatment, Department department)
	{
		if (treatment.DepartmentNamingExceptions == null)
		{
			return treatment.IconIndex;
		}

		String departmentType = department.GetDepartmentType().DatabaseID.ToString();

		foreach (DepartmentNamingExceptions exception in treatment.DepartmentNamingExceptions)
		{
			if (exception.DepartmentID == departmentType)
			{
				return exception.IconID;
			}
		}
		
		return treatment.IconIndex;
	}
}
