/*
 * Drives the first diagnosing tutorial as a linear state machine. Activate hides several panels,
 * covers or blocks most of the interface, leaves only the campaign insurance company visible and
 * pauses on an introduction. Steps advance on TUTORIAL_CLICKED_NEXT through SelectNextStep. States
 * that wait for a player action instead advance on the matching game event in OnGlobalEvent. Each
 * step uncovers the part it explains and usually covers the previous one again. The last step
 * loads the follow-up tutorial level and goes idle.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Solrelix
{
	public class LevelScriptTutorial01: GlobalScript
	{
		/// <summary>
		/// Only equality with m_stateData.m_state matters for these values, and each one is
		/// distinct.
		/// </summary>
		private const string STATE_IDLE = "IDLE";
		private const string STATE_WAITING_INTRODUCTION = "WAITING_INTRODUCTION";
		private const string STATE_WAITING_WELCOME = "WELCOME_WAITING";
		private const string STATE_WAITING_ZOOM_IN = "WAITING_ZOOM_IN";
		private const string STATE_WAITING_WALL_CONFIGURATION = "WAITING_WALL_CONFIGURATION";
		private const string STATE_WAITING_SELECT_PATIENT = "STATE_WAITING_SELECT_PATIENT";
		private const string STATE_WAITING_PATIENT_CARD = "WAITING_PATIENT_CARD";
		private const string STATE_WAITING_LAST_SELECTED = "WAITING_LAST_SELECTED";
		private const string STATE_WAITING_PORTRAIT = "WAITING_PORTRAIT";
		private const string STATE_WAITING_PATIENTS_CONTROL = "WAITING_PATIENTS_CONTROL";
		private const string STATE_WAITING_NEEDS_PANEL = "WAITING_NEEDS_PANEL";
		private const string STATE_WAITING_DIAGNOSES = "WAITING_DIAGNOSES";
		private const string STATE_WAITING_SYMPTOMS = "WAITING_SYMPTOMS";
		private const string STATE_WAITING_EXAMINATIONS = "WAITING_EXAMINATIONS";
		private const string STATE_WAITING_PATIENT_DIAGNOSED = "WAITING_PATIENT_DIAGNOSED";
		private const string STATE_WAITING_TREATMENTS = "WAITING_TREATMENTS";
		private const string STATE_WAITING_GOOD_JOB = "WAITING_GOOD_JOB";
		private const string STATE_WAITING_CONTINUE = "WAITING_CONTINUE";

		public LevelScriptTutorial01()
		{
		}

		public override void Activate()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_DIAGNOSING_INTRODUCTION", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameTimePanel);
			TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
			TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);

			// Every patient-card section starts covered. Later steps uncover the section they
			// explain, and from Diagnoses to PatientDiagnosed each also covers again the section
			// uncovered by the step before.
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardNeeds);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardDiagnoses);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardSymptoms);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardExaminations);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardTreatments);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientControl);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverWallsConfiguration);
			// BlockPatientCardDiagnoses is lifted in PatientDiagnosed, and BlockPlayersControl and
			// BlockSendHomeButton in Continue. BlockSendHomeButtonEmployee is not lifted anywhere
			// in this class.
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPlayersControl);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockSendHomeButton);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockSendHomeButtonEmployee);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHMdepartment);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverInsurance);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverMainPanelCategories);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartment);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectRadiology);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectMedLab);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectICU);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectGS);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartmentRest);

			InsuranceManager.Instance.HideAllInsuranceCompanies();
			// Nothing is contracted or spawned here. The companies are only hidden, apart from the
			// campaign one.
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN"));

			TutorialController.Instance.SetPaused(true);

			m_stateData.m_tutorialLevel = true;

			SwitchState(STATE_WAITING_INTRODUCTION);
		}

		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
		}

		/// <summary>
		/// Only states that wait for a click have a branch. ZOOM_IN, WALL_CONFIGURATION,
		/// SELECT_PATIENT, EXAMINATIONS and PATIENT_DIAGNOSED ignore clicks and are advanced by
		/// OnGlobalEvent. WAITING_TREATMENTS appears both here and there, so either a click or
		/// choosing a treatment reaches GoodJob.
		/// </summary>
		void SelectNextStep()
		{
			if (m_stateData.m_state == STATE_WAITING_INTRODUCTION)
			{
				Welcome();
			}
			else if(m_stateData.m_state == STATE_WAITING_WELCOME)
			{
				ZoomIn();
			}
			else if(m_stateData.m_state == STATE_WAITING_PATIENT_CARD)
			{
				LastSelected();
			}
			else if(m_stateData.m_state == STATE_WAITING_LAST_SELECTED)
			{
				Portrait();
			}
			else if(m_stateData.m_state == STATE_WAITING_PORTRAIT)
			{
				PatientsControl();
			}
			else if(m_stateData.m_state == STATE_WAITING_PATIENTS_CONTROL)
			{
				NeedsPanel();
			}
			else if(m_stateData.m_state == STATE_WAITING_NEEDS_PANEL)
			{
				Diagnoses();
			}
			else if(m_stateData.m_state == STATE_WAITING_DIAGNOSES)
			{
				Symptoms();
			}
			else if(m_stateData.m_state == STATE_WAITING_SYMPTOMS)
			{
				Examinations();
			}
			else if(m_stateData.m_state == STATE_WAITING_TREATMENTS)
			{
				GoodJob();
			}
			else if(m_stateData.m_state == STATE_WAITING_GOOD_JOB)
			{
				Continue ();
			}
			else if(m_stateData.m_state == STATE_WAITING_CONTINUE)
			{
				StartNextTutorial ();
			}
		}

		void Welcome()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WELCOME", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);
			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_WELCOME);
		}
		/// <summary>
		/// Forces the view to the doctor-offices floor, then waits for GAME_ZOOMED_IN instead of a
		/// click.
		/// </summary>
		void ZoomIn()
		{
			MapEditorController.sm_instance.ForceFloor(MapEditorController.DOCTOR_OFFICES_FLOOR);
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_ZOOM_IN");
			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_ZOOM_IN);
		}

		/// <summary>
		/// Reached from the zoom event. The floor is forced again, the walls-configuration cover is
		/// removed and a recoloured arrow points at the button. SelectPatient hides the arrow once
		/// the button is clicked.
		/// </summary>
		void WallsConfiguration()
		{
			MapEditorController.sm_instance.ForceFloor(MapEditorController.DOCTOR_OFFICES_FLOOR);
			UnityEngine.Color color = UISettings.Instance.TUTORIAL_COLOR_INFO;
			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowWallsConfiguration,color);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowWallsConfiguration);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverWallsConfiguration);

			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WALL_CONFIGURATION", 42);
			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_WALL_CONFIGURATION);
		}

		/// <summary>
		/// Waits for CHARACTER_SELECTED_PATIENT; which patient is selected is not checked.
		/// </summary>
		void SelectPatient()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowWallsConfiguration);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SELECT_PATIENT");
			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_SELECT_PATIENT);
		}

		/// <summary>
		/// Entered on patient selection. From here the following steps up to Examinations advance
		/// by clicks.
		/// </summary>
		void PatientCard()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PATIENT_CARD", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);
			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_PATIENT_CARD);
		}

		/// <summary>
		/// Arrow steps share one pattern: recolour the arrow with TUTORIAL_COLOR_INFO, show it, and
		/// let the following step hide it. This arrow is hidden in Portrait, and Portrait's arrow
		/// in PatientsControl.
		/// </summary>
		void LastSelected()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_LAST_SELECTED", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			UnityEngine.Color color = UISettings.Instance.TUTORIAL_COLOR_INFO;

			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowLastSelected,color);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowLastSelected);


			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_LAST_SELECTED);
		}

		void Portrait()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowLastSelected);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PORTRAIT",UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			UnityEngine.Color color = UISettings.Instance.TUTORIAL_COLOR_INFO;

			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPortrait,color);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPortrait);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_PORTRAIT);
		}

		/// <summary>
		/// Uncovers the patient-control area and points the players-control arrow at it. NeedsPanel
		/// undoes both, covering the area again and hiding the arrow.
		/// </summary>
		void PatientsControl()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPortrait);
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PATIENTS_CONTROL",2491, true);

			UnityEngine.Color color = UISettings.Instance.TUTORIAL_COLOR_INFO;

			TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPlayersControl,color);
			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientControl);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPlayersControl);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_PATIENTS_CONTROL);
		}

		void NeedsPanel()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientControl);
			TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPlayersControl);


			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NEEDS_PANEL", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardNeeds);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_NEEDS_PANEL);
		}

		void Diagnoses()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardNeeds);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DIAGNOSES",UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardDiagnoses);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_DIAGNOSES);
		}

		void Symptoms()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardDiagnoses);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SYMPTOMS",UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardSymptoms);

			TutorialController.Instance.SetPaused(true);
			SwitchState(STATE_WAITING_SYMPTOMS);
		}

		/// <summary>
		/// Unpauses and, unlike the steps before it, does not pause again; no later step calls
		/// SetPaused. It waits for PATIENT_DIAGNOSES_DISCOVERED instead of a click.
		/// </summary>
		void Examinations()
		{
			TutorialController.Instance.SetPaused(false);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardSymptoms);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EXAMINATIONS");

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardExaminations);

			SwitchState(STATE_WAITING_EXAMINATIONS);
		}

		/// <summary>
		/// Covers the examinations section again and uncovers the diagnoses section once more, this
		/// time also lifting its block. It then waits for a diagnosis to be selected.
		/// </summary>
		void PatientDiagnosed()
		{
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardExaminations);

			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PATIENT_DIAGNOSED");

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardDiagnoses);

			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPatientCardDiagnoses);

			SwitchState(STATE_WAITING_PATIENT_DIAGNOSED);
		}

		/// <summary>
		/// Uncovers the treatments section. The tutorial moves on when a treatment is selected or
		/// Next is clicked.
		/// </summary>
		void Treatment()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREATMENTS");

			TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientCardTreatments);

			SwitchState(STATE_WAITING_TREATMENTS);
		}

		void GoodJob()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_GOOD_JOB", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			SwitchState(STATE_WAITING_GOOD_JOB);
		}

		/// <summary>
		/// Lifts the players-control and send-home blocks before the final click.
		/// </summary>
		void Continue()
		{
			TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CONTINUE", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPlayersControl);
			TutorialController.Instance.HideUIElement(TutorialUIElements.BlockSendHomeButton);

			SwitchState(STATE_WAITING_CONTINUE);
		}

		/// <summary>
		/// Requests the follow-up tutorial level and sets IDLE, the only state for which IsIdle
		/// returns true. SelectNextStep has no branch for IDLE, so later clicks do nothing.
		/// </summary>
		void StartNextTutorial()
		{
			MapEditorController.sm_instance.RequestLevelLoad (Database.Instance.GetEntry<GameDBCampaignLevel> ("LEVEL_TUTORIAL_01a"));

			SwitchState(STATE_IDLE);
		}
		
		public override bool IsIdle ()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
		
		public override void OnGlobalEvent(GlobalEvent globalEvent)
		{
			switch(globalEvent.m_eventType)
			{
				case GlobalEventType.GAME_ZOOMED_IN:
					if(m_stateData.m_state == STATE_WAITING_ZOOM_IN)
						WallsConfiguration ();
					break;
				case GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED:
					if(m_stateData.m_state == STATE_WAITING_WALL_CONFIGURATION)
						SelectPatient ();
					break;
				case GlobalEventType.CHARACTER_SELECTED_PATIENT:
					if(m_stateData.m_state == STATE_WAITING_SELECT_PATIENT)
						PatientCard();
					break;
				case GlobalEventType.PATIENT_DIAGNOSES_DISCOVERED:
					if(m_stateData.m_state == STATE_WAITING_EXAMINATIONS)
						PatientDiagnosed ();
					break;
				// Mode switches and examination selection are received but take no action in any
				// state.
				case GlobalEventType.GAME_MODE_SWITCHED_GAME:
					break;
				case GlobalEventType.GAME_MODE_SWITCHED_BUILDING:
					break;
				case GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS:
					break;
				case GlobalEventType.PATIENT_EXAMINATION_SELECTED:
					break;
				case GlobalEventType.PATIENT_TREATMENT_SELECTED:
					if (m_stateData.m_state == STATE_WAITING_TREATMENTS) {
						GoodJob ();
					}
					break;
				case GlobalEventType.PATIENT_DIAGNOSIS_SELECTED:
					if (m_stateData.m_state == STATE_WAITING_PATIENT_DIAGNOSED) {
						Treatment();
					}
					break;
				case GlobalEventType.TUTORIAL_CLICKED_NEXT:
					SelectNextStep ();
				break;
			}
		}
	}
}
