/*
 * Runs a challenge level whose department, required treated percentage and reward achievement come
 * from the current level entry in the player profile. Activate locks every department, unlocks the
 * level's department plus a fixed support set, adds a percentage objective and pauses on an intro.
 * The first Next click starts patients arriving. At each day start the objective and the day's
 * treated percentage are checked, and either result moves to WAITING_FINISH. The next click there
 * clears the objectives and sets the profile's campaign-panel flag.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Solrelix
{
	public class LevelScriptChallenge : GlobalScript
	{
		private const string STATE_IDLE = "IDLE";
		private const string STATE_WAITING_WELCOME = "WAITING_WELCOME";
		private const string STATE_WAITING_START_GAME = "WAITING_START_GAME";
		private const string STATE_WAITING_FINISH = "WAITING_FINISH";
		
		public LevelScriptChallenge()
		{
		}

		public override void Activate()
		{
			// Stored in the state data because later steps read the entry's percentage,
			// department, achievement and id from it.
			m_stateData.m_currentLevel = PlayerProfile.Instance.m_currentLevel;

			TutorialController.Instance.ShowTextBox("CHALLENGE_LEVEL_INTRO", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true, m_stateData.m_currentLevel.Entry.PercentageToKeep.ToString());

			InsuranceManager.Instance.HideAllInsuranceCompanies();
			InsuranceManager.Instance.UnContractInsuranceCompanies();
			// The company is contracted here, but it is unhidden and sends patients only in
			// StartGame, after the intro is dismissed.
			InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CHALLENGE"));

			//Forbid All departments

			foreach (Department department in Hospital.Instance.m_departments)
			{
				// Everything is locked first, so only the departments unlocked below are
				// available. The level's own department is looked up from the entry's
				// DepartmentType.
				department.ForceLocks();
			}

			GameDBDepartment dBDepartmentToUnlock = Database.Instance.GetEntry<GameDBDepartment>(m_stateData.m_currentLevel.Entry.DepartmentType);
			Department departmentToUnlock = MapScriptInterface.Instance.GetDepartmentOfType(dBDepartmentToUnlock);
			departmentToUnlock.Unlock();
			departmentToUnlock.UnlockHospitalization();

			GameDBDepartment dBrxDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
			Department rxDepartment = MapScriptInterface.Instance.GetDepartmentOfType(dBrxDepartment);
			rxDepartment.Unlock();

			GameDBDepartment dBmedlabDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_LAB");
			Department medlabDepartment = MapScriptInterface.Instance.GetDepartmentOfType(dBmedlabDepartment);
			medlabDepartment.Unlock();
			medlabDepartment.m_departmentPersistentData.m_thresholdOfCertainty = 50;

			GameDBDepartment dbICUDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
			Department ICUDepartment = MapScriptInterface.Instance.GetDepartmentOfType(dbICUDepartment);
			ICUDepartment.Unlock();
			ICUDepartment.UnlockHospitalization();

			GameDBDepartment dbEmergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
			Department EmergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(dbEmergencyDepartment);
			EmergencyDepartment.Unlock();
			EmergencyDepartment.UnlockHospitalization();

			// The administrative and pathology departments are unlocked only when this DLC flag
			// entry exists in the database.
			bool adminEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED")!=null;

			if(adminEnabled)
			{
				GameDBDepartment dbAdminDepartment = Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE");
				Department AdminDepartment = MapScriptInterface.Instance.GetDepartmentOfType(dbAdminDepartment);
				AdminDepartment.Unlock();

				GameDBDepartment dbPathologyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY");
				Department PathologyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(dbPathologyDepartment);
				PathologyDepartment.Unlock();
			}
		
			//Add challenge

			m_stateData.m_objectives.Add(new ObjectiveTreatPatientsPercentage(m_stateData.m_currentLevel.Entry.PercentageToKeep,10));

			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockBankMoney);
			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingAmbulanceChallenge);
			TutorialController.Instance.SetPaused(true);

			SwitchState(STATE_WAITING_WELCOME);
		}

		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
		}

		
		/// <summary>
		/// Two separate ifs rather than else-if. StartGame moves the state to WAITING_START_GAME,
		/// so the second test does not match in the same click. Clicks in WAITING_START_GAME do
		/// nothing.
		/// </summary>
		void SelectNextStep()
		{
			if (m_stateData.m_state == STATE_WAITING_WELCOME)
			{
				StartGame();
			}
			if (m_stateData.m_state == STATE_WAITING_FINISH)
			{
				FinishLevel();
			}
		}

		void StartGame()
		{
			TutorialController.Instance.SetPaused(false);

			TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingInsurance);

			TutorialController.Instance.HideTextBox ();
			
			InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CHALLENGE"));
			InsuranceManager.Instance.SpawnPatients(false);

			SwitchState(STATE_WAITING_START_GAME);
		}

		/// <summary>
		/// On success it shows the outro with the localized achievement name, unlocks that
		/// achievement and marks the level finished by its id. The failure test runs afterwards in
		/// every case. A day's treated percentage of 65 against a target of 70 shows the fail text,
		/// even after an outro shown in the same call.
		/// </summary>
		void CheckObjective()
		{
			if(ObjectivesComplete())
			{
				TutorialController.Instance.ShowTextBox("CHALLENGE_LEVEL_OUTRO", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true,StringTable.GetInstance().GetLocalizedText(m_stateData.m_currentLevel.Entry.AchievementToUnlock));
				AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>(m_stateData.m_currentLevel.Entry.AchievementToUnlock));
				PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>(m_stateData.m_currentLevel.m_id));
				SwitchState(STATE_WAITING_FINISH);
			}

			//check object not complete
			//hospital percentatge to low

			if(Hospital.Instance.m_state.m_dailyStatistics.m_treatedPercentage<m_stateData.m_currentLevel.Entry.PercentageToKeep)
			{
				TutorialController.Instance.ShowTextBox("CHALLENGE_LEVEL_OUTRO_FAIL", UISettings.Instance.TUTORIAL_BORDERS_DEFAULT_TEXTBOX_SIZE, true);
				SwitchState(STATE_WAITING_FINISH);
			}
		}

		void FinishLevel()
		{
			m_stateData.m_objectives.Clear();
			PlayerProfile.Instance.m_campaingPanel = true;
		}


		
		public override bool IsIdle ()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
		
		public override void OnGlobalEvent(GlobalEvent globalEvent)
		{
			switch(globalEvent.m_eventType)
			{
				// Day-start checks run only once the game has started, and none run after
				// WAITING_FINISH.
				case GlobalEventType.GAME_MODE_ON_DAY_START_CHECK:
					if(m_stateData.m_state == STATE_WAITING_START_GAME)
					{
						CheckObjective();
					}
					break;
				case GlobalEventType.TUTORIAL_CLICKED_NEXT:
					SelectNextStep ();
				break;
			}
		}

	}
}
