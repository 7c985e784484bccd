/*
 * Runs campaign level 3 as a state machine over the string state in m_stateData. Activate prepares
 * the hospital and shows a welcome message. Each TUTORIAL_CLICKED_NEXT event then goes through
 * SelectNextStep to the step for the current state, which shows its text box and switches to the
 * next waiting state. Task adds three objectives, and ScriptUpdate polls them every frame in the
 * two playing states. Meeting any two finishes the level once; meeting all three clears the
 * objectives, and the next click reaches FinishLevel.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Solrelix
{
	public class LevelScriptCampaign03: GlobalScript
	{
		private const string STATE_IDLE = "IDLE";
		private const string STATE_WAITING_WELCOME = "WAITING_WELCOME";
		private const string STATE_WAITING_STATE_SUPPORT = "WAITING_STATE_SUPPORT";
		private const string STATE_WAITING_MONEY_OBJECTIVE = "WAITING_MONEY_OBJECTIVE";
		private const string STATE_WAITING_PRESTIGE_OBJECTIVE = "WAITING_PRESTIGE_OBJECTIVE";
		private const string STATE_WAITING_HOSPITALIZATION_OBJECTIVE = "WAITING_HOSPITALIZATION_OBJECTIVE";
		private const string STATE_WAITING_TASK_INFO = "WAITING_TASK_INFO";
		private const string STATE_WAITING_TASK = "WAITING_TASK";
		private const string STATE_WAITING_TWO_OBJECTIVES_DONE = "WAITING_TWO_OBJECTIVES_DONE";
		private const string STATE_WAITING_CONTINUE_PLAYING = "WAITING_CONTINUE_PLAYING";
		private const string STATE_WAITING_SECRET_OBJECTIVE_DONE = "WAITING_SECRET_OBJECTIVE_DONE";

		/// <summary>
		/// Slot in the base-class parameters that records whether the two-objective reward has run:
		/// 0 before it has, 1 after.
		/// </summary>
		const int PARAM_TWO_OBJECTIVES_DONE = 0;
		
		public LevelScriptCampaign03()
		{
		}

		public override void Activate()
		{
			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_WELCOME", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			// Every company is hidden and un-contracted first, so only the level's own company is
			// contracted and visible when patient spawning starts.
			InsuranceManager.Instance.HideAllInsuranceCompanies();
			InsuranceManager.Instance.UnContractInsuranceCompanies();
			InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_3"));
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_3"));
			InsuranceManager.Instance.SpawnPatients(false);

			//Unlock all departments and hospitalization and set 50% trust

			foreach (Department department in Hospital.Instance.m_departments)
			{
				department.Unlock();
				department.UnlockHospitalization();
				department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
			}

			InsuranceManager.Instance.m_state.m_ambulancesUnlocked=true;

			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_WELCOME);
		}

		/// <summary>
		/// Objectives are checked only in WAITING_TASK and WAITING_CONTINUE_PLAYING. In
		/// WAITING_TWO_OBJECTIVES_DONE they are not checked until a Next click moves on to
		/// ContinuePlaying.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			
			if(m_stateData.m_state == STATE_WAITING_TASK)
			{
				TaskObjectivesChecker();
			}
			else if(m_stateData.m_state == STATE_WAITING_CONTINUE_PLAYING)
			{
				TaskObjectivesChecker();
			}

		}

		/// <summary>
		/// WAITING_TASK and WAITING_CONTINUE_PLAYING have no branch, so clicks there do nothing and
		/// those states change only through TaskObjectivesChecker.
		/// </summary>
		void SelectNextStep()
		{
			if (m_stateData.m_state == STATE_WAITING_WELCOME)
			{
				StateSupport();
			}
			else if (m_stateData.m_state == STATE_WAITING_STATE_SUPPORT)
			{
				MoneyObjective();
			}
			else if (m_stateData.m_state == STATE_WAITING_MONEY_OBJECTIVE)
			{
				PrestigeObjective();
			}
			else if (m_stateData.m_state == STATE_WAITING_PRESTIGE_OBJECTIVE)
			{
				HospitalizationObjective();
			}
			else if (m_stateData.m_state == STATE_WAITING_HOSPITALIZATION_OBJECTIVE)
			{
				TaskInfo();
			}
			else if (m_stateData.m_state == STATE_WAITING_TASK_INFO)
			{
				Task();
			}
			else if (m_stateData.m_state == STATE_WAITING_TWO_OBJECTIVES_DONE)
			{
				ContinuePlaying();
			}
			else if (m_stateData.m_state == STATE_WAITING_SECRET_OBJECTIVE_DONE)
			{
				FinishLevel();
			}
		}

		/// <summary>
		/// Each text step unpauses, shows its text box, pauses again and then moves to its own
		/// waiting state, so the next click reaches the following branch of SelectNextStep.
		/// </summary>
		void StateSupport()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_STATE_SUPPORT", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_STATE_SUPPORT);
		}

		void MoneyObjective()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_MONEY_OBJECTIVE", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);
		
			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_MONEY_OBJECTIVE);
		}

		void PrestigeObjective()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_PRESTIGE_OBJECTIVE", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_PRESTIGE_OBJECTIVE);
		}

		void HospitalizationObjective()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_HOSPITALIZATION_OBJECTIVE", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_HOSPITALIZATION_OBJECTIVE);
		}

		void TaskInfo()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_TASK", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_TASK_INFO);
		}

		/// <summary>
		/// The objectives are added in a fixed order that TaskObjectivesChecker reads by index:
		/// prestige at 0, income at 1 and hospitalization at 2.
		/// </summary>
		void Task()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideTextBox ();

			m_stateData.m_campaingLevel = true;

			//Add the 3 objectives

			m_stateData.m_objectives.Add(new ObjectiveMantainPrestige(3.5f,3));
			m_stateData.m_objectives.Add(new ObjectiveMantainHighIncome(5000*3,3));//Mens 15.000 euros d ingressos durant els ultims 3 dies

			// The base count of 7 grows by one for each DLC flag entry found in the database. With
			// all three entries present it is 7 + 3 = 10, and that count goes to the
			// hospitalization objective along with the target of 5.
			int numDepartments = 7;//Hospitalization:  GG, Surgery, Internal medecine, Emergencies, Intensive Care and Maternity + RX

			if(Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED")!=null)
			{
				numDepartments++;
			}

			if(Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED")!=null)
			{
				numDepartments++;
			}

			if(Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED")!=null)
			{
				numDepartments++;
			}

			int hospitalizationsObj = 5; 

			m_stateData.m_objectives.Add(new ObjectiveCompleteHospitalization(hospitalizationsObj,numDepartments));

			SwitchState(STATE_WAITING_TASK);
		}

		/// <summary>
		/// Needs all three objectives from Task to be in the list. SecretObjectiveDone clears the
		/// list and leaves the polled states in the same call.
		/// </summary>
		void TaskObjectivesChecker()
		{
			if(GetParam(PARAM_TWO_OBJECTIVES_DONE)<1) //if condition needed to execute just once when condition is achieved
			{
				// True when any pair is complete: 0 and 1, 0 and 2, or 1 and 2.
				if((m_stateData.m_objectives[0].IsCompleted()&&m_stateData.m_objectives[1].IsCompleted())||(m_stateData.m_objectives[0].IsCompleted()&&m_stateData.m_objectives[2].IsCompleted())||(m_stateData.m_objectives[1].IsCompleted()&&m_stateData.m_objectives[2].IsCompleted()))
				{
					// The flag is set before TwoObjectivesDone, so later frames skip this block
					// even though the checker keeps running in WAITING_CONTINUE_PLAYING.
					SetParam(PARAM_TWO_OBJECTIVES_DONE,1);

					TwoObjectivesDone();
				}
			}

			// Tested on every call, whatever the flag holds. If all three complete in the same
			// call that first finds two done, both branches run and the later switch to the
			// secret-objective state is the one that stays.
			if(m_stateData.m_objectives[0].IsCompleted()&&m_stateData.m_objectives[1].IsCompleted()&&m_stateData.m_objectives[2].IsCompleted())
			{
				SecretObjectiveDone();
			}

		}

		/// <summary>
		/// Marks the campaign level finished and unlocks the achievement as soon as two objectives
		/// are met.
		/// </summary>
		void TwoObjectivesDone()
		{
			TutorialController.Instance.SetPaused(false);
			PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_03"));
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_6"));

			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_TWO_OBJECTIVES_DONE", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			TutorialController.Instance.SetPaused(true);
			
			SwitchState(STATE_WAITING_TWO_OBJECTIVES_DONE);
		}

		/// <summary>
		/// Polling resumes in WAITING_CONTINUE_PLAYING, where completing the third objective still
		/// reaches SecretObjectiveDone.
		/// </summary>
		void ContinuePlaying()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.HideTextBox ();

			SwitchState(STATE_WAITING_CONTINUE_PLAYING);
		}

		/// <summary>
		/// Unpauses and does not pause again. WAITING_SECRET_OBJECTIVE_DONE is not a polled state,
		/// so the checker never runs on the cleared list.
		/// </summary>
		void SecretObjectiveDone()
		{
			TutorialController.Instance.SetPaused(false);

			m_stateData.m_objectives.Clear();

			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_6"));
			AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_CHIEF_OF_CHIEFS"));

			TutorialController.Instance.ShowTextBox("CAMPAIGN_03_SECRET_OBJECTIVE", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);

			SwitchState(STATE_WAITING_SECRET_OBJECTIVE_DONE);
		}

		/// <summary>
		/// The state stays WAITING_SECRET_OBJECTIVE_DONE, so every further Next click sets the flag
		/// again.
		/// </summary>
		void FinishLevel()
		{
			PlayerProfile.Instance.m_campaingPanel = true;
		}

		
		public override bool IsIdle ()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		public override void OnGlobalEvent(GlobalEvent globalEvent)
		{
			GlobalEventType eventType = globalEvent.m_eventType;
			if (eventType != GlobalEventType.TUTORIAL_CLICKED_NEXT) {
				return;
			}
			SelectNextStep ();
		}
	}
}
