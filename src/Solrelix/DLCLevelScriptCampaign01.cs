/*
 * Drives the first DLC campaign level as a string-keyed state machine built on GlobalScript.
 * Activate locks the hospital down to the emergency department, plus administrative and pathology
 * when a tweakable entry exists. It also strips all insurance companies and enters the first
 * waiting state. From there a step runs only when OnGlobalEvent sees the expected event in the
 * expected state. Tutorial Next clicks move through the two welcome texts, finished objectives and
 * treated-patient events reveal insurance companies one at a time, and ScriptUpdate polls for the
 * last objectives before the level is recorded as finished. Each step method ends with
 * SwitchState, which is why a repeated event cannot trigger the same step twice.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
    public class DLCLevelScriptCampaign01  : GlobalScript
    {
        /// <summary>
        /// States are matched by string equality against m_stateData.m_state; the order of steps
        /// comes from which method passes which name to SwitchState, not from the order of these
        /// constants.
        /// </summary>
        private const string STATE_IDLE = "IDLE";
        private const string STATE_WAITING_WELCOME_INFO = "WAITING_WELCOME_INFO";
        private const string STATE_WAITING_WELCOME_MORE_INFO = "WAITING_WELCOME_MORE_INFO";
        private const string STATE_WAITING_CREATE_DOCTOR = "WAITING_CREATE_DOCTOR";
        private const string STATE_WAITING_TREAT_PATIENTS = "WAITING_TREAT_PATIENTS";
        private const string STATE_WAITING_NEW_INSURANCE_COMPANY = "WAITING_NEW_INSURANCE_COMPANY";
        private const string STATE_WAITING_LAST_INSURANCE_COMPANY = "WAITING_LAST_INSURANCE_COMPANY";
        private const string STATE_WAITING_CONTINUE = "WAITING_CONTINUE";


    public override void Activate()
        {
            // The player's Next click on this first box reaches SelectNextStep while the state is
            // WAITING_WELCOME_INFO, which leads to WelcomeMoreInfo.
            TutorialController.Instance.ShowTextBox("DLC_CAMPAIGN_01_WELCOME_INFO", 384, true);

            // All companies are hidden and uncontracted so that later steps can bring back
            // DLC_CAMPAIGN_CAMPAIGN_1, then 1B, then 1A, one at a time.
            InsuranceManager.Instance.HideAllInsuranceCompanies();
            InsuranceManager.Instance.UnContractInsuranceCompanies();

            // The Unlock calls below run after this loop, so ForceLocks is not applied to those
            // departments after they are opened.
            foreach (Department department in Hospital.Instance.m_departments)
            {
                department.ForceLocks();
            }

            GameDBDepartment emergencyDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(emergencyDB);
            emergency.Unlock();
            emergency.m_departmentPersistentData.m_thresholdOfCertainty = 50;

            // Only the presence of the tweakable entry is tested and its value is never read, so
            // any non-null entry unlocks both extra departments.
            if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null)
            {
                GameDBDepartment administrativeDB = Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE");
                Department administrative = MapScriptInterface.Instance.GetDepartmentOfType(administrativeDB);
                administrative.Unlock();

                GameDBDepartment pathologyDB = Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY");
                Department pathology = MapScriptInterface.Instance.GetDepartmentOfType(pathologyDB);
                pathology.Unlock();
            }


            m_stateData.m_campaingLevel = true;

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_WELCOME_INFO);
        }


        /// <summary>
        /// m_timeInState grows every frame in every state. The objective poll runs only in
        /// WAITING_LAST_INSURANCE_COMPANY because the earlier steps advance on events.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_WAITING_LAST_INSURANCE_COMPANY)
            {
                CheckFinishedObjectives();
            }
        }

        /// <summary>
        /// Only the two welcome states and WAITING_CONTINUE react to a Next click, so clicks during
        /// the objective states do nothing. Example: the first click in WAITING_WELCOME_INFO shows
        /// the second text, and the second click runs CreateDoctor.
        /// </summary>
        private void SelectNextStep()
        {
            if (m_stateData.m_state == STATE_WAITING_WELCOME_INFO)
            {
                WelcomeMoreInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_WELCOME_MORE_INFO)
            {
                CreateDoctor();
            }
            else if (m_stateData.m_state == STATE_WAITING_CONTINUE)
            {
                FinishLevel();
            }

        }

        private void CheckFinishedObjectives()
        {
            // Once no objective is active, Continue switches to WAITING_CONTINUE, which stops this
            // poll, so the achievement unlock happens once.
            if (InsuranceManager.Instance.GetActiveObjectiveCount() == 0)
            {
                Continue();
            }
        }

        private void WelcomeMoreInfo()
        {
            // The text is shown between unpausing and pausing again, which leaves
            // TutorialController paused, as Activate did, until the next Next click.
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("DLC_CAMPAIGN_01_WELCOME_MORE_INFO", 384, true);
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_WELCOME_MORE_INFO);
        }

        private void CreateDoctor()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("DLC_CAMPAIGN_01_CREATE_DOCTOR", 384, true);

            // Each revealed company gets its own cover element: this one here, then
            // CoverBlockClosingSecondInsurance and CoverBlockClosingThirdInsurance in the later
            // steps.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingInsurance);
            TutorialController.Instance.SetPaused(true);
            // Contract, unhide, then SpawnPatients(false) is the same sequence used for each
            // company, so patients are spawned only after the new company is contracted.
            InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("DLC_CAMPAIGN_CAMPAIGN_1"));
            InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("DLC_CAMPAIGN_CAMPAIGN_1"));
            InsuranceManager.Instance.SpawnPatients(false);

            // From here clicks no longer advance the level; the next trigger is the
            // CREATED_DOCTORS_AT_DEPARTMENT objective event.
            SwitchState(STATE_WAITING_CREATE_DOCTOR);
        }

        private void TreatPatients()
        {
            // Unlike the welcome steps, this one leaves the tutorial unpaused.
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("DLC_CAMPAIGN_01_TAKE_OVER_DOCTOR", 384, true);
            SwitchState(STATE_WAITING_TREAT_PATIENTS);
        }

        private void FirstNewInsuranceCompany()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("DLC_CAMPAIGN_01_NEW_INSURANCE", 498, true);

            InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("DLC_CAMPAIGN_CAMPAIGN_1B"));
            InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("DLC_CAMPAIGN_CAMPAIGN_1B"));
            InsuranceManager.Instance.SpawnPatients(false);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingSecondInsurance);

            // This state advances on a PATIENTS_TREATED event carrying TREATED_PATIENTS_PER_DAY,
            // not on an objective event.
            SwitchState(STATE_WAITING_NEW_INSURANCE_COMPANY);
        }

        private void SecondNewInsuranceCompany()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("DLC_CAMPAIGN_01_LAST_INSURANCE", 498, true);

            InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("DLC_CAMPAIGN_CAMPAIGN_1A"));
            InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("DLC_CAMPAIGN_CAMPAIGN_1A"));
            InsuranceManager.Instance.SpawnPatients(false);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingThirdInsurance);

            SwitchState(STATE_WAITING_LAST_INSURANCE_COMPANY);
        }

        private void Continue()
        {
            // Achievement and campaign completion are passed on here, before the player clicks
            // Next, so they do not depend on FinishLevel running.
            TutorialController.Instance.ShowTextBox("DLC_CAMPAIGN_01_FINISHED", 384, true);

            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("DLC_ACHIEVEMENT_LEVEL_1"));
            PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("DOC_MODE_LEVEL_CAMPAIGN_01"));

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_CONTINUE);

        }

        private void FinishLevel()
        {
            // Only unpauses. The state stays WAITING_CONTINUE, so each further Next click calls
            // this again.
            TutorialController.Instance.SetPaused(false);
        }

        public override bool IsIdle()
        {
            // Idle only when the state equals STATE_IDLE; every waiting state counts as busy.
            return m_stateData.m_state == STATE_IDLE;
        }

        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch (globalEvent.m_eventType)
            {
                case GlobalEventType.GAME_MODE_INSURANCE_OBJECTIVE_FINISHED:
                    {
                        // The two checks are not else-if. After TreatPatients switches state, the
                        // second check still runs but fails on its different database ID, so one
                        // event advances at most one step.
                        if (m_stateData.m_state == STATE_WAITING_CREATE_DOCTOR && globalEvent.m_databaseID== "CREATED_DOCTORS_AT_DEPARTMENT")
                        {
                            TreatPatients();
                        }

                        if (m_stateData.m_state == STATE_WAITING_TREAT_PATIENTS && globalEvent.m_databaseID == "TREATED_PATIENTS_WITH_INTERN_MODE_AT_DEPARTMENT")
                        {
                            FirstNewInsuranceCompany();
                        }
                        break;
                    }
                case GlobalEventType.PATIENTS_TREATED:
                    {
                        if (m_stateData.m_state == STATE_WAITING_NEW_INSURANCE_COMPANY && globalEvent.m_databaseID == "TREATED_PATIENTS_PER_DAY")
                        {
                            SecondNewInsuranceCompany();
                        }
                        break;
                    }

                case GlobalEventType.TUTORIAL_CLICKED_NEXT:
                    {
                        
                        SelectNextStep();
                        break;

                    }
            }
        }
    }
}
