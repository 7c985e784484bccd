/*
 * Runs the doctor-mode side panel: a difficulty label, a paged grid of the selected doctor's
 * patients and a paged grid of every player-controlled patient. Each frame Update rebuilds both
 * grids from hospital state, pushing each visible patient into one of eight reused portrait tiles
 * per grid. A pulsing heading icon appears when any listed patient is critical or waiting for the
 * player. Scrolling over a grid then moves its start index by a page of eight and rewrites the
 * heading with a page counter. The two diagnosis buttons only flip booleans that the next rebuild
 * passes to the tiles.
 */
using Solrelix;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class DoctorModePanelController : MonoBehaviour
{
	public GameObject m_hardCoreModeButton;
	public GameObject m_hardCoreModePanel;
	public GameObject m_hardCoreModeIcon;
	public GameObject m_textHardCoreModeName;
	public GameObject m_controlledDoctorsHeadingText;
	public GameObject m_doctorsPatientsHeadingText;
	public GameObject m_doctorsPatientsHeadingWarningIcon;
	public GameObject m_doctorsPatientsPanel;
	public GameObject m_controlledPatientsHeadingText;
	public GameObject m_controlledPatientsHeadingWarningIcon;
	public GameObject m_controlledPatientsPanel;
	public GameObject m_buttonDoctorsPatientsShowDiagnoses;
	/// <summary>
	/// Flipped by its button and passed each frame to every doctor's-patient tile, which inverts it
	/// while hovered.
	/// </summary>
	private bool m_doctorsPatientsShowDiagnoses;
	public GameObject m_buttonControlledPatientsShowDiagnoses;
	private bool m_controlledPatientsShowDiagnoses;
	public GameObject m_helpIconDoctorsPatients;
	public GameObject m_helpIconControlledPatients;
	public GameObject m_helpIconControlledDoctors;
	/// <summary>
	/// Eight tiles per grid, created by CreatePatientSegments; null until LateInit runs.
	/// </summary>
	private List<GameObject> m_doctorsPatientSegments;
	private List<GameObject> m_controlledPatientSegments;
	/// <summary>
	/// The start index of each grid starts at 0 and moves only in steps of 8, so it stays a
	/// non-negative multiple of 8.
	/// </summary>
	private int m_doctorPatientCount;
	private int m_doctorPatientsStartIndex;
	private int m_controlledPatientCount;
	private int m_controlledPatientsStartIndex;
	private const int PATIENT_PORTRAIT_SLOTS = 8;
	private bool m_initialized;
	/// <summary>
	/// Accumulated frame time that drives the sine pulse of both warning icons.
	/// </summary>
	private float m_animationTime;
	/// <summary>
	/// Cleared and refilled for each paged heading in turn, since the two scroll methods run one
	/// after the other.
	/// </summary>
	private readonly StringBuilder m_cachedStringBuilder = new StringBuilder();

	private void Start()
	{
		m_hardCoreModeButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(delegate
		{
			m_hardCoreModePanel.SetActive(true);
		});
		m_buttonDoctorsPatientsShowDiagnoses.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(delegate
		{
			m_doctorsPatientsShowDiagnoses = !m_doctorsPatientsShowDiagnoses;
		});
		m_buttonControlledPatientsShowDiagnoses.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(delegate
		{
			m_controlledPatientsShowDiagnoses = !m_controlledPatientsShowDiagnoses;
		});
		// Update repeats this check, so the tiles exist before any list is drawn whichever runs
		// first, and m_initialized keeps them from being created twice.
		if (!m_initialized)
		{
			LateInit();
		}
	}

	public void Update()
	{
		if (!m_initialized)
		{
			LateInit();
		}
		m_animationTime += Time.deltaTime;
		SetModeLevel(m_hardCoreModeIcon, m_textHardCoreModeName);
		// Grids are rebuilt before scrolling is applied, so a page change made this frame is drawn
		// on the next one, and the rebuild's step back from an empty page happens before the
		// heading counter is computed.
		UpdateDoctorsPatients();
		UpdateControlledPatients();
		UpdateScrollingDoctors();
		UpdateScrollingControlled();
		// Each help icon refreshes the shared static tooltip once its hover delay has elapsed.
		if (m_helpIconDoctorsPatients.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
		{
			TooltipManager.Instance.GetTooltipComponent<TooltipStatic>().UpdateData();
		}
		if (m_helpIconControlledPatients.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
		{
			TooltipManager.Instance.GetTooltipComponent<TooltipStatic>().UpdateData();
		}
		if (m_helpIconControlledDoctors.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
		{
			TooltipManager.Instance.GetTooltipComponent<TooltipStatic>().UpdateData();
		}
	}

	private void LateInit()
	{
		CreatePatientSegments();
		m_initialized = true;
	}

	private void UpdateScrollingDoctors()
	{
		// For 17 patients pageCount is 1 + 16 / 8 = 3, and with start index 8 currentPage is 2.
		// With no patients (0 - 1) / 8 truncates to 0, so pageCount is 1.
		int currentPage = 1 + m_doctorPatientsStartIndex / 8;
		int pageCount = 1 + (m_doctorPatientCount - 1) / 8;
		if (m_doctorsPatientsPanel.GetComponent<CursorTracker>().m_isCursorOver)
		{
			// A positive wheel value goes back a page and a negative one forward, bounded by the
			// first and last page; the sign means at most one branch fires per frame.
			float scroll = MapEditorUIController.Instance.m_scroll;
			if (scroll > 0f && currentPage > 1)
			{
				m_doctorPatientsStartIndex -= 8;
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN", 1f);
			}
			if (scroll < 0f && currentPage < pageCount)
			{
				m_doctorPatientsStartIndex += 8;
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP", 1f);
			}
		}
		// With more than one page the heading gains a counter such as 2/3.
		if (pageCount > 1)
		{
			m_cachedStringBuilder.Length = 0;
			m_cachedStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("SEGMENT_HEADING_DOCTORS_PATIENTS"));
			m_cachedStringBuilder.Append(" ");
			m_cachedStringBuilder.Append(currentPage);
			m_cachedStringBuilder.Append("/");
			m_cachedStringBuilder.Append(pageCount);
			m_doctorsPatientsHeadingText.GetComponent<Text>().text = m_cachedStringBuilder.ToString();
		}
		else
		{
			m_doctorsPatientsHeadingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_HEADING_DOCTORS_PATIENTS");
		}
		// The controlled-doctors heading is rewritten here every frame as well.
		m_controlledDoctorsHeadingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_HEADING_CONTROLLED_DOCTORS");
	}

	private void UpdateScrollingControlled()
	{
		// Same paging as UpdateScrollingDoctors, applied to the controlled-patients grid and its
		// own start index.
		int currentPage = 1 + m_controlledPatientsStartIndex / 8;
		int pageCount = 1 + (m_controlledPatientCount - 1) / 8;
		if (m_controlledPatientsPanel.GetComponent<CursorTracker>().m_isCursorOver)
		{
			float scroll = MapEditorUIController.Instance.m_scroll;
			if (scroll > 0f && currentPage > 1)
			{
				m_controlledPatientsStartIndex -= 8;
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN", 1f);
			}
			if (scroll < 0f && currentPage < pageCount)
			{
				m_controlledPatientsStartIndex += 8;
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP", 1f);
			}
		}
		if (pageCount > 1)
		{
			m_cachedStringBuilder.Length = 0;
			m_cachedStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("SEGMENT_HEADING_CONTROLLED_PATIENTS"));
			m_cachedStringBuilder.Append(" ");
			m_cachedStringBuilder.Append(currentPage);
			m_cachedStringBuilder.Append("/");
			m_cachedStringBuilder.Append(pageCount);
			m_controlledPatientsHeadingText.GetComponent<Text>().text = m_cachedStringBuilder.ToString();
		}
		else
		{
			m_controlledPatientsHeadingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_HEADING_CONTROLLED_PATIENTS");
		}
	}

	/// <summary>
	/// Levels 3, 2 and 1 get their own icon and label; any other value, including 0 or anything
	/// above 3, gets the beginner ones.
	/// </summary>
	public void SetModeLevel(GameObject modeIcon, GameObject modeNameText)
	{
		int hardCoreModeLevel = HardCoreModePanelController.GetHardCoreModeLevel();
		if (hardCoreModeLevel == 3)
		{
			modeIcon.GetComponent<IconController>().SetIcon(2468);
			modeNameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("HARDCORE_MODE");
		}
		else if (hardCoreModeLevel == 2)
		{
			modeIcon.GetComponent<IconController>().SetIcon(2469);
			modeNameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("MEDIUM_MODE");
		}
		else if (hardCoreModeLevel == 1)
		{
			modeIcon.GetComponent<IconController>().SetIcon(2470);
			modeNameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EASY_MODE");
		}
		else
		{
			modeIcon.GetComponent<IconController>().SetIcon(2471);
			modeNameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("BEGINNER_MODE");
		}
	}

	public void CreatePatientSegments()
	{
		m_controlledPatientSegments = new List<GameObject>();
		m_doctorsPatientSegments = new List<GameObject>();
		// Both grids use the same prefab in a 4 by 2 layout: columns every 60 units, rows at y -35
		// and -120. For i = 5, column 1 and row 1 give (60, -120).
		for (int i = 0; i < 8; i++)
		{
			GameObject doctorsPatientSegment = (GameObject)UnityEngine.Object.Instantiate(StreamingAssetManager.GetInstance().m_segmentItemControlledPatientPortraitPrefab, m_doctorsPatientsPanel.transform);
			// Scale is forced to one whatever the prefab's own scale.
			doctorsPatientSegment.transform.GetComponent<RectTransform>().localScale = Vector3.one;
			int column = i % 4;
			int row = i / 4;
			doctorsPatientSegment.GetComponent<RectTransform>().anchoredPosition = new Vector2(60 * column, -35 - 85 * row);
			m_doctorsPatientSegments.Add(doctorsPatientSegment);
		}
		for (int j = 0; j < 8; j++)
		{
			GameObject controlledPatientSegment = (GameObject)UnityEngine.Object.Instantiate(StreamingAssetManager.GetInstance().m_segmentItemControlledPatientPortraitPrefab, m_controlledPatientsPanel.transform);
			controlledPatientSegment.transform.GetComponent<RectTransform>().localScale = Vector3.one;
			int column = j % 4;
			int row = j / 4;
			controlledPatientSegment.GetComponent<RectTransform>().anchoredPosition = new Vector2(60 * column, -35 - 85 * row);
			m_controlledPatientSegments.Add(controlledPatientSegment);
		}
	}

	private void UpdateDoctorsPatients()
	{
		// Without a selected controlled doctor that still resolves, every tile and the warning
		// icon are hidden.
		if (Hospital.Instance.m_state.m_selectedControlledDoctor != null && Hospital.Instance.m_state.m_selectedControlledDoctor.GetEntity() != null)
		{
			PatientsOfADoctor patientsOfADoctor = Hospital.Instance.GetPatientsOfADoctor(Hospital.Instance.m_state.m_selectedControlledDoctor.GetEntity(), false, true, true);
			int patientCount = 0;
			bool anyCritical = false;
			bool anyWaitingForPlayer = false;
			foreach (GLib.Entity currentPatient in patientsOfADoctor.m_currentPatients)
			{
				BehaviorPatient behaviorPatient = currentPatient.GetComponent<BehaviorPatient>();
				ProcedureComponent procedureComponent = currentPatient.GetComponent<ProcedureComponent>();
				HospitalizationComponent hospitalizationComponent = currentPatient.GetComponent<HospitalizationComponent>();
				// Every listed patient's shown time advances, including those off the current
				// page; this drives the tile blink.
				behaviorPatient.m_state.m_shownInControlledUITime += Time.deltaTime;
				// Patients with a planned treatment, planned examination or active examination
				// raise no heading warning; lab procedures are not part of this check, unlike in
				// the controlled grid.
				bool hasQueuedProcedure = procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 || procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0 || procedureComponent.m_state.m_procedureQueue.m_activeExamination != null;
				if (!anyCritical && !hasQueuedProcedure && ControlledPatientPortraitSegmentController.ShowAsCritical(currentPatient))
				{
					anyCritical = true;
				}
				if (!anyWaitingForPlayer && !hasQueuedProcedure && ControlledPatientPortraitSegmentController.IsWaitingForPlayer(currentPatient))
				{
					anyWaitingForPlayer = true;
				}
				// Patients in this list whose doctor is not the selected one are drawn faded.
				bool isOtherDoctorsPatient = behaviorPatient.m_state.m_doctor != Hospital.Instance.m_state.m_selectedControlledDoctor.GetEntity();
				// Only the slice from start to start + 7 gets tiles: with start 8, patients 8 to
				// 15 fill tiles 0 to 7.
				if (patientCount - m_doctorPatientsStartIndex >= 0 && patientCount - m_doctorPatientsStartIndex < 8)
				{
					m_doctorsPatientSegments[patientCount - m_doctorPatientsStartIndex].SetActive(true);
					m_doctorsPatientSegments[patientCount - m_doctorPatientsStartIndex].GetComponent<ControlledPatientPortraitSegmentController>().UpdatePatient(currentPatient, m_doctorsPatientsShowDiagnoses, isOtherDoctorsPatient);
				}
				patientCount++;
			}
			m_doctorPatientCount = patientCount;
			// If patients left and the page is now empty, step back a page at a time: with start 8
			// and 5 patients, 5 - 8 is negative, so start becomes 0.
			while (patientCount - m_doctorPatientsStartIndex <= 0 && m_doctorPatientsStartIndex > 0)
			{
				m_doctorPatientsStartIndex -= 8;
			}
			// After the step back, count minus start is never negative, so hiding begins at the
			// first unused tile; with 5 patients on page one, tiles 5 to 7 are hidden.
			for (int i = patientCount - m_doctorPatientsStartIndex; i < m_doctorsPatientSegments.Count; i++)
			{
				m_doctorsPatientSegments[i].SetActive(false);
			}
			// The critical icon wins over the waiting one when both apply.
			m_doctorsPatientsHeadingWarningIcon.SetActive(anyCritical || anyWaitingForPlayer);
			if (anyCritical)
			{
				m_doctorsPatientsHeadingWarningIcon.GetComponent<IconController>().SetIcon(170);
			}
			else if (anyWaitingForPlayer)
			{
				m_doctorsPatientsHeadingWarningIcon.GetComponent<IconController>().SetIcon(169);
			}
			// Sine times the pulse scale is truncated to an int, then / 2 * 2 rounds it toward
			// zero to an even number: 3.5 gives 3 and then 2, and -4.6 gives -4. The icon side is
			// 30 plus that offset.
			int pulseOffset = (int)(UISettings.Instance.ICON_PULSE_SCALE * (float)Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;
			int iconSize = 30;
			// The Vector3 converts to the Vector2 sizeDelta, dropping z.
			m_doctorsPatientsHeadingWarningIcon.GetComponentInChildren<Image>().rectTransform.sizeDelta = new Vector3(iconSize + pulseOffset, iconSize + pulseOffset, 1f);
		}
		else
		{
			foreach (GameObject doctorsPatientSegment in m_doctorsPatientSegments)
			{
				doctorsPatientSegment.SetActive(false);
			}
			m_doctorsPatientsHeadingWarningIcon.SetActive(false);
		}
	}

	private void UpdateControlledPatients()
	{
		int patientCount = 0;
		bool anyCritical = false;
		bool anyWaitingForPlayer = false;
		// Walks every hospital character; entities without BehaviorPatient are skipped.
		foreach (GLib.Entity character in Hospital.Instance.m_characters)
		{
			BehaviorPatient behaviorPatient = character.GetComponent<BehaviorPatient>();
			// Only player-controlled patients past the spawned or insurance-spawn states are
			// listed, in the order of the hospital character list.
			if (behaviorPatient != null && behaviorPatient.m_state.m_controlMode == PatientControlMode.PlayerControl && behaviorPatient.m_state.m_patientState != PatientState.Spawned && behaviorPatient.m_state.m_patientState != PatientState.SpawnedFromDisabledInsurance)
			{
				behaviorPatient.m_state.m_shownInControlledUITime += Time.deltaTime;
				// Here pending lab procedures also count as queued work, so a patient awaiting lab
				// results raises no warning.
				bool hasQueuedProcedure = character.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 || character.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0 || character.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination != null || character.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count > 0;
				if (!anyCritical && !hasQueuedProcedure && ControlledPatientPortraitSegmentController.ShowAsCritical(character))
				{
					anyCritical = true;
				}
				if (!anyWaitingForPlayer && !hasQueuedProcedure && ControlledPatientPortraitSegmentController.IsWaitingForPlayer(character))
				{
					anyWaitingForPlayer = true;
				}
				if (patientCount - m_controlledPatientsStartIndex >= 0 && patientCount - m_controlledPatientsStartIndex < 8)
				{
					m_controlledPatientSegments[patientCount - m_controlledPatientsStartIndex].SetActive(true);
					// Tiles in this grid are never faded as another doctor's patients.
					m_controlledPatientSegments[patientCount - m_controlledPatientsStartIndex].GetComponent<ControlledPatientPortraitSegmentController>().UpdatePatient(character, m_controlledPatientsShowDiagnoses, false);
				}
				patientCount++;
			}
		}
		m_controlledPatientCount = patientCount;
		while (patientCount - m_controlledPatientsStartIndex <= 0 && m_controlledPatientsStartIndex > 0)
		{
			m_controlledPatientsStartIndex -= 8;
		}
		// If the list shrank to or below the current page, the page is stepped back above; the
		// i >= 0 guard keeps a negative start from indexing out of range.
		for (int i = patientCount - m_controlledPatientsStartIndex; i < m_controlledPatientSegments.Count; i++)
		{
			if (i >= 0)
			{
				m_controlledPatientSegments[i].SetActive(false);
			}
		}
		// Same icon choice and pulse as the doctor's-patients heading, from the same animation
		// time, so both icons pulse in step.
		m_controlledPatientsHeadingWarningIcon.SetActive(anyCritical || anyWaitingForPlayer);
		if (anyCritical)
		{
			m_controlledPatientsHeadingWarningIcon.GetComponent<IconController>().SetIcon(170);
		}
		else if (anyWaitingForPlayer)
		{
			m_controlledPatientsHeadingWarningIcon.GetComponent<IconController>().SetIcon(169);
		}
		int pulseOffset = (int)(UISettings.Instance.ICON_PULSE_SCALE * (float)Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;
		int iconSize = 30;
		m_controlledPatientsHeadingWarningIcon.GetComponentInChildren<Image>().rectTransform.sizeDelta = new Vector3(iconSize + pulseOffset, iconSize + pulseOffset, 1f);
	}
}
