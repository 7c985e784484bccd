/*
 * Draws one patient tile of the doctor-mode panel and holds the static rules that pick its
 * background color. The panel calls UpdatePatient every frame with the patient, its diagnosis
 * toggle and whether the patient belongs to another doctor. The tile then shows either the
 * diagnosis icon and name or the portrait and full name, and tints itself. GetCharacterColor,
 * IsWaitingForPlayer and ShowAsCritical read only the patient's components and hospital flags, so
 * the panel also calls the last two to light its heading warning icons. Clicking the tile opens
 * the character panel for the stored patient.
 */
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class ControlledPatientPortraitSegmentController : MonoBehaviour
{
	public GameObject m_background;
	public GameObject m_portrait;
	public GameObject m_diagnosisIcon;
	public GameObject m_textName;
	public GameObject m_button;

	/// <summary>
	/// Alpha passed to the background tint once a tile is past its opening blink; being static and
	/// writable, a change here affects every tile at once.
	/// </summary>
	public static float HIGHLIGHTING_OPACITY = 1f;

	public static readonly Color COLOR_TRANSPARENT = new Color(0f, 0f, 0f, 0f);

	/// <summary>
	/// Replaced on every UpdatePatient call and null until the first one, which is why the click
	/// handler checks both it and whether the entity still resolves.
	/// </summary>
	private GLib.EntityIDPointer<GLib.Entity> m_patient;

	private void Start()
	{
		// Registered once in Start; the handler reads m_patient at click time, so it opens
		// whichever patient the tile last showed.
		m_button.GetComponent<Button>().onClick.AddListener(delegate
		{
			if (m_patient != null && m_patient.GetEntity() != null)
			{
				CharacterPanelController.Instance.Character = m_patient.GetEntity();
				CharacterPanelController.Instance.gameObject.SetActive(true);
			}
		});
	}

	public void UpdatePatient(GLib.Entity patient, bool showDiagnoses, bool otherDoctor)
	{
		m_patient = patient;
		BehaviorPatient component = patient.GetComponent<BehaviorPatient>();
		// Hovering the tile's button inverts the panel toggle: with diagnoses on and the cursor
		// over the button, flag is false and the portrait and name appear instead, and with
		// diagnoses off the hover reveals the diagnosis.
		bool flag = showDiagnoses ^ m_button.GetComponent<HoverTooltipDelay>().IsMouseOver();
		// The tooltip follows the HoverTooltipDelay on this object, which is checked for presence,
		// not the one on the button read above.
		if ((bool)gameObject.GetComponent<HoverTooltipDelay>() && gameObject.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
		{
			TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(patient);
		}
		if (flag)
		{
			// With no diagnosis yet, a fixed icon in white and the localized NONE label are shown.
			if (component.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
			{
				m_diagnosisIcon.GetComponent<IconController>().SetIcon(213);
				m_diagnosisIcon.GetComponent<IconController>().Update();
				m_diagnosisIcon.GetComponent<Image>().color = Color.white;
				m_textName.GetComponent<UnityEngine.UI.Text>().text = StringTable.GetInstance().GetLocalizedText("NONE");
			}
			else
			{
				// A custom big icon asset takes precedence over the entry's plain icon index.
				if (patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.CustomIconBigAssetRef != null)
				{
					m_diagnosisIcon.GetComponent<IconController>().SetIcon(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.CustomIconBigAssetRef.XmlID);
				}
				else
				{
					int iconIndex = patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.IconIndex;
					m_diagnosisIcon.GetComponent<IconController>().SetIcon(iconIndex);
				}
				m_diagnosisIcon.GetComponent<IconController>().Update();
				// The diagnosis icon is tinted with the color of the diagnosis's main symptom.
				m_diagnosisIcon.GetComponent<Image>().color = Symptom.GetSymptomColor(component.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom());
				m_textName.GetComponent<UnityEngine.UI.Text>().text = StringTable.GetInstance().GetLocalizedText(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
			}
			m_portrait.SetActive(false);
			m_diagnosisIcon.SetActive(true);
		}
		else
		{
			// The portrait texture is fetched from the patient's PortraitManager slot on every
			// call.
			m_portrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(patient).GetTexture();
			m_portrait.SetActive(true);
			m_diagnosisIcon.SetActive(false);
			m_textName.GetComponent<UnityEngine.UI.Text>().text = patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		}
		// Seconds this patient has been listed, advanced each frame by DoctorModePanelController
		// before it calls this method.
		float shownInControlledUITime = component.m_state.m_shownInControlledUITime;
		// Another doctor's patient is faded: half-alpha portrait and text, and no background.
		if (otherDoctor)
		{
			m_portrait.GetComponent<RawImage>().color = new Color(1f, 1f, 1f, 0.5f);
			m_background.GetComponent<Image>().color = COLOR_TRANSPARENT;
			m_textName.GetComponentInChildren<UnityEngine.UI.Text>().color = new Color(0f, 0f, 0f, 0.5f);
		}
		else if ((shownInControlledUITime > 0.5f && shownInControlledUITime < 1f) || (shownInControlledUITime > 1.5f && shownInControlledUITime < 2f))
		{
			m_portrait.GetComponent<RawImage>().color = Color.white;
			m_background.GetComponent<Image>().color = COLOR_TRANSPARENT;
			m_textName.GetComponentInChildren<UnityEngine.UI.Text>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
		}
		else
		{
			m_portrait.GetComponent<RawImage>().color = Color.white;
			UpdateBackgroundColor(patient, m_background, HIGHLIGHTING_OPACITY);
			m_textName.GetComponentInChildren<UnityEngine.UI.Text>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
		}
	}

	/// <summary>
	/// Picks the tile background by priority: collapsing, dead, planned or ongoing treatment,
	/// planned or active examination or lab work, critical, waiting for the player, fulfilling
	/// needs, otherwise transparent. The first match wins, so a collapsing patient with queued
	/// treatment still gets the collapse color.
	/// </summary>
	public static Color GetCharacterColor(GLib.Entity patient, float opacity)
	{
		GameDBCharacterFilter gameDBCharacterFilter = null;
		if (patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Collapsing || patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.CollapsingInBed)
		{
			// Same color as the critical case below, with the caller's opacity.
			return new Color(0.8515625f, 0.2890625f, 0.31640625f, opacity);
		}
		if (patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
		{
			// The three-argument constructor leaves alpha at 1, so opacity has no effect for dead
			// patients.
			return new Color(0.333f, 0.333f, 0.333f);
		}
		if (patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 || patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.BeingTreated || patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.BeingTreated)
		{
			gameDBCharacterFilter = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_WAITING_FOR_TRT");
		}
		else if (patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0 || patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination != null || patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count > 0)
		{
			gameDBCharacterFilter = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_WAITING_FOR_EXM");
		}
		else
		{
			if (ShowAsCritical(patient))
			{
				return new Color(0.8515625f, 0.2890625f, 0.31640625f, opacity);
			}
			if (IsWaitingForPlayer(patient))
			{
				gameDBCharacterFilter = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CONTROLLED");
			}
			else
			{
				if (patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.FulfillingNeeds)
				{
					return new Color(0.91015625f, 0.859375f, 0.33984375f, opacity);
				}
				if (patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.OverriddenByHospitalization)
				{
					return COLOR_TRANSPARENT;
				}
				return COLOR_TRANSPARENT;
			}
		}
		// Filter channels from the database are divided by 256, so a channel of 128 becomes 0.5; a
		// missing entry falls through to white.
		if (gameDBCharacterFilter != null)
		{
			return new Color((float)(int)gameDBCharacterFilter.Color.R / 256f, (float)(int)gameDBCharacterFilter.Color.G / 256f, (float)(int)gameDBCharacterFilter.Color.B / 256f, opacity);
		}
		return Color.white;
	}

	public static void UpdateBackgroundColor(GLib.Entity patient, GameObject background, float opacity)
	{
		background.GetComponent<Image>().color = GetCharacterColor(patient, opacity);
	}

	/// <summary>
	/// Patients sent home or away never count. Otherwise a player-controlled patient flagged as
	/// waiting counts unless stabilization, transport back to a room or death applies, and a
	/// hospitalized one counts only while not yet treated. WaitingToBeReleased counts regardless of
	/// control mode or the waiting flag.
	/// </summary>
	public static bool IsWaitingForPlayer(GLib.Entity patient)
	{
		if (patient.GetComponent<BehaviorPatient>().m_state.m_sentHome || patient.GetComponent<BehaviorPatient>().m_state.m_sentAway)
		{
			return false;
		}
		if (patient.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl && patient.GetComponent<BehaviorPatient>().m_state.m_waitingForPlayer && patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.BeingStabilized && patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.WaitingForStabilization && patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.BeingTransportedBackToRoom && patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.Dead && (!patient.GetComponent<HospitalizationComponent>().IsHospitalized() || !patient.GetComponent<BehaviorPatient>().HasBeenTreated()))
		{
			return true;
		}
		if (patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.WaitingToBeReleased)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Freshly spawned patients and those sent home or away are never critical, even when
	/// collapsing.
	/// </summary>
	public static bool ShowAsCritical(GLib.Entity patient)
	{
		if (patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Spawned || patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.SpawnedFromDisabledInsurance)
		{
			return false;
		}
		if (patient.GetComponent<BehaviorPatient>().m_state.m_sentAway || patient.GetComponent<BehaviorPatient>().m_state.m_sentHome)
		{
			return false;
		}
		SymptomHazard worstKnownHazardIgnoreCodeBlue = patient.GetComponent<BehaviorPatient>().GetWorstKnownHazardIgnoreCodeBlue();
		if (patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Collapsing || patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.CollapsingInBed)
		{
			return true;
		}
		// A high known hazard, code blue ignored, is critical; a critical hidden symptom counts
		// only while neither hospital-wide hidden-symptom pulsing flag is set.
		if (worstKnownHazardIgnoreCodeBlue == SymptomHazard.High || (patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasCriticalHiddenSymptom() && !Hospital.Instance.m_state.m_pulsingHiddenSymptomAll && !Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled))
		{
			return true;
		}
		return false;
	}
}
