/*
 * Runs a guided tutorial level as a state machine kept in m_stateData.m_state. Activate covers
 * most of the interface, contracts a single insurance company, pauses the game and waits on the
 * welcome text. Each TUTORIAL_CLICKED_NEXT event goes through SelectNextStep, which chooses the
 * next step from the current state. The two game-mode steps advance only when the matching
 * game-mode event arrives, and the controlled-doctor and treat-patients steps are polled every
 * frame in ScriptUpdate. The finished step unlocks an achievement and marks the campaign level
 * done, and the Next click after it loads the title scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using UnityEngine.SceneManagement;

namespace Solrelix
{
    public class DLCLevelScriptTutorial: GlobalScript
    {
        // state that script is not active or logic is not used
        private const string STATE_IDLE = "IDLE";
        /// <summary>
        /// Tutorial order: WELCOME_WAITING, SELECT_DOCTOR_MODE, DOCTOR_MODE_SELECTED,
        /// WAITING_SELECT_HARD_CORE_MODE, WAITING_HARD_CORE_MODE_SELECTED,
        /// WAITING_ASSIGN_CONTROLLED_DOCTOR, WAITING_DOCTOR_CONTROLLED_PATIENTS,
        /// WAITING_CONTROLLED_PATIENTS, WAITING_HIGHLIGHTS, WAITING_TASK_TREAT_PATIENTS,
        /// WAITING_CONTINUE; the string values are what m_stateData.m_state is compared against.
        /// </summary>
        private const string STATE_WAITING_WELCOME = "WELCOME_WAITING";
        private const string STATE_SELECT_DOCTOR_MODE = "SELECT_DOCTOR_MODE";
        private const string STATE_DOCTOR_MODE_SELECTED = "DOCTOR_MODE_SELECTED";
        private const string STATE_WAITING_SELECT_HARD_CORE_MODE = "WAITING_SELECT_HARD_CORE_MODE";
        private const string STATE_WAITING_HARD_CORE_MODE_SELECTED = "WAITING_HARD_CORE_MODE_SELECTED";
        private const string STATE_WAITING_ASSIGN_CONTROLLED_DOCTOR = "WAITING_ASSIGN_CONTROLLED_DOCTOR";
        private const string STATE_WAITING_DOCTOR_CONTROLLED_PATIENTS = "WAITING_DOCTOR_CONTROLLED_PATIENTS";
        private const string STATE_WAITING_CONTROLLED_PATIENTS = "WAITING_CONTROLLED_PATIENTS";
        private const string STATE_WAITING_HIGHLIGHTS = "WAITING_HIGHLIGHTS";
        private const string STATE_WAITING_TASK_TREAT_PATIENTS = "WAITING_TASK_TREAT_PATIENTS";
        private const string STATE_WAITING_CONTINUE = "WAITING_CONTINUE";

        public DLCLevelScriptTutorial()
        {

        }

        public override void Activate()
        {
            // SpawnNewPatients reads PatientCount and MedicalConditions from this level, so it
            // must be cached before any spawn, including one started by OnShiftStart.
            m_stateData.m_currentLevel = PlayerProfile.Instance.m_currentLevel;

            TutorialController.Instance.ShowTextBox("DLC_TUTORIAL_01_WELCOME");

            TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameTimePanel);
            TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);

            TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);

            // These covers block their UI areas; each later step hides only the cover for the
            // feature it introduces, and the department, insurance and category covers stay until
            // TreatPatients.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockControlledDoctors);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockControlledDoctorPatients);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockControlledPatients);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockHighlights);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockDoctorMode);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockHardCoreMode);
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

            //insurance
            InsuranceManager.Instance.HideAllInsuranceCompanies();
            // Every company is uncontracted first, so the tutorial company is the only one
            // contracted; SpawnNewPatients gives each patient this same company.
            InsuranceManager.Instance.UnContractInsuranceCompanies();
            GameDBInsuranceCompany campaing_insurance = Database.Instance.GetEntry<GameDBInsuranceCompany>("DLC_IN_COM_CAMPAIGN_TUTORIAL");
            InsuranceManager.Instance.ContractInsuranceCompany(campaing_insurance);
            InsuranceManager.Instance.UnhideInsuranceCompany(campaing_insurance);

            m_stateData.m_tutorialLevel = true;

            TutorialController instance = TutorialController.Instance;
            // The game stays paused on the welcome text until the player clicks Next, which
            // SelectNextStep routes to SelectDoctorMode.
            instance.SetPaused(true);

            SwitchState(STATE_WAITING_WELCOME);
        }

        /// <summary>
        /// Only two states are checked here, because their progress comes from game state rather
        /// than from an event; all other states advance through OnGlobalEvent.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            // check for controlled doctors
            if (m_stateData.m_state == STATE_WAITING_ASSIGN_CONTROLLED_DOCTOR)
            {
                CheckControlledDoctors();
            }
            // check for finch/ of tasks
            else if (m_stateData.m_state == STATE_WAITING_TASK_TREAT_PATIENTS)
            {
                CheckFinishedObjectives();
            }
        }

        /// <summary>
        /// Maps the current state to the next step on a Next click. States not listed here
        /// (SELECT_DOCTOR_MODE, WAITING_SELECT_HARD_CORE_MODE, WAITING_ASSIGN_CONTROLLED_DOCTOR,
        /// WAITING_TASK_TREAT_PATIENTS) ignore Next, so in them the player has to perform the
        /// requested action to move on.
        /// </summary>
        private void SelectNextStep()
        {          
            if (m_stateData.m_state == STATE_WAITING_WELCOME)
            {
                SelectDoctorMode();
            }
            else if (m_stateData.m_state == STATE_DOCTOR_MODE_SELECTED)
            {
                SelectHardCoreMode();
            }
            else if (m_stateData.m_state == STATE_WAITING_HARD_CORE_MODE_SELECTED)
            {
                AssignControlledDoctor();
            }
            else if (m_stateData.m_state == STATE_WAITING_DOCTOR_CONTROLLED_PATIENTS)
            {
                ControlledPatients();
            }
            else if (m_stateData.m_state == STATE_WAITING_CONTROLLED_PATIENTS)
            {
                Highlights();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIGHLIGHTS)
            {
                TreatPatients();
            }
            else if (m_stateData.m_state == STATE_WAITING_CONTINUE)
            {
                FinishLevel();
            }
        }

        /// <summary>
        /// Unpauses while the arrow, cover and panels are changed, then pauses again before
        /// switching state. The arrow uses the objective color, which is used only for the two
        /// steps that wait on a game-mode event; the later arrows use the info color.
        /// </summary>
        private void SelectDoctorMode()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);
            Color arrow_color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            instance.ChangeIElementColor(TutorialUIElements.ArrowDoctorMode,arrow_color);
            instance.ShowUIElement(TutorialUIElements.ArrowDoctorMode);
            instance.HideUIElement(TutorialUIElements.CoverBlockDoctorMode);

            instance.ShowUIElement(TutorialUIElements.StandardUIGameModePanel);
            instance.ShowUIElement(TutorialUIElements.StandardUIGameTimePanel);
            instance.ShowUIElement(TutorialUIElements.StandardUIGameTimePanel);
            instance.ShowTextBox("DLC_TUTORIAL_TEXT_DOC_MODE", TutorialTextBoxPosition.DoctorMode, false);

            instance.SetPaused(true);
            SwitchState(STATE_SELECT_DOCTOR_MODE);
        }

        /// <summary>
        /// Reached only from OnGlobalEvent while in STATE_SELECT_DOCTOR_MODE. It removes the
        /// doctor-mode arrow and shows the follow-up text; the next Next click leads to
        /// SelectHardCoreMode.
        /// </summary>
        private void DoctorModeSelected()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);
            instance.HideUIElement(TutorialUIElements.ArrowDoctorMode);
            instance.ShowTextBox("DLC_TUTORIAL_DOC_MODE_OVERALL_INFO", TutorialTextBoxPosition.DoctorMode);
            instance.SetPaused(true);
            SwitchState(STATE_DOCTOR_MODE_SELECTED);
        }

        /// <summary>
        /// Same pattern as SelectDoctorMode, for the hard-core mode control; the state it sets is
        /// the one OnGlobalEvent checks for GAME_MODE_HARD_CORE_MODE_SELECTED.
        /// </summary>
        private void SelectHardCoreMode()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);
            Color arrow_color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            instance.ChangeIElementColor(TutorialUIElements.ArrowHardCoreMode, arrow_color);
            instance.ShowUIElement(TutorialUIElements.ArrowHardCoreMode);
            instance.HideUIElement(TutorialUIElements.CoverBlockHardCoreMode);
            instance.ShowTextBox("DLC_TUTORIAL_DOC_MODE_HARDCORE_MODE", TutorialTextBoxPosition.HardCoreMode, false);
            instance.SetPaused(true);
            SwitchState(STATE_WAITING_SELECT_HARD_CORE_MODE);
        }

        /// <summary>
        /// Reached only from OnGlobalEvent while waiting for hard-core mode selection; the next
        /// Next click goes to AssignControlledDoctor.
        /// </summary>
        private void HardCoreModeSelected()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);
            instance.HideUIElement(TutorialUIElements.ArrowHardCoreMode);
            instance.ShowTextBox("DLC_TUTORIAL_DOC_MODE_HARDCORE_MODE_OPENED", TutorialTextBoxPosition.HardCoreMode);
            instance.SetPaused(true);
            SwitchState(STATE_WAITING_HARD_CORE_MODE_SELECTED);
        }

        /// <summary>
        /// Uncovers the controlled-doctors block and enters the state that ScriptUpdate polls
        /// through CheckControlledDoctors, so this step ends only once a doctor is actually
        /// controlled.
        /// </summary>
        private void AssignControlledDoctor()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);
            Color arrow_color = UISettings.Instance.TUTORIAL_COLOR_INFO;
            instance.ChangeIElementColor(TutorialUIElements.ArrowControlledDoctors, arrow_color);
            instance.ShowUIElement(TutorialUIElements.ArrowControlledDoctors);
            instance.HideUIElement(TutorialUIElements.CoverBlockControlledDoctors);
            instance.ShowTextBox("DLC_TUTORIAL_DOC_MODE_CONTROLLED_DOCTORS", TutorialTextBoxPosition.Default, false);
            instance.SetPaused(true);
            SwitchState(STATE_WAITING_ASSIGN_CONTROLLED_DOCTOR);
        }

        /// <summary>
        /// Called from CheckControlledDoctors. From here three information steps are chained by
        /// Next clicks (this one, ControlledPatients, Highlights), and each hides the previous
        /// step's arrow and the cover of the block it explains.
        /// </summary>
        private void ControlledDoctorPatients()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);       
            Color arrow_color = UISettings.Instance.TUTORIAL_COLOR_INFO;
            instance.ChangeIElementColor(TutorialUIElements.ArrowControlledDoctorPatients, arrow_color);
            instance.ShowUIElement(TutorialUIElements.ArrowControlledDoctorPatients);
            instance.HideUIElement(TutorialUIElements.ArrowControlledDoctors);          
            instance.HideUIElement(TutorialUIElements.CoverBlockControlledDoctorPatients);
            instance.ShowTextBox("DLC_TUTORIAL_DOC_MODE_CONTROLLED_DOCTOR_PATIENTS");
            instance.SetPaused(true);
            SwitchState(STATE_WAITING_DOCTOR_CONTROLLED_PATIENTS);
        }

        private void ControlledPatients()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);
            Color arrow_color = UISettings.Instance.TUTORIAL_COLOR_INFO;
            instance.ChangeIElementColor(TutorialUIElements.ArrowControlledPatients, arrow_color);
            instance.ShowUIElement(TutorialUIElements.ArrowControlledPatients);
            instance.HideUIElement(TutorialUIElements.ArrowControlledDoctorPatients);
            instance.HideUIElement(TutorialUIElements.CoverBlockControlledPatients);
            instance.ShowTextBox("DLC_TUTORIAL_DOC_MODE_CONTROLLED_PATIENTS");
            instance.SetPaused(true);
            SwitchState(STATE_WAITING_CONTROLLED_PATIENTS);
        }

        private void Highlights()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);
            Color arrow_color = UISettings.Instance.TUTORIAL_COLOR_INFO;
            instance.ChangeIElementColor(TutorialUIElements.ArrowHighlights, arrow_color);
            instance.ShowUIElement(TutorialUIElements.ArrowHighlights);
            instance.HideUIElement(TutorialUIElements.ArrowControlledPatients);
            instance.HideUIElement(TutorialUIElements.CoverBlockHighlights);
            instance.ShowTextBox("DLC_TUTORIAL_DOC_MODE_HIGHLIGHTS");
            instance.SetPaused(true);
            SwitchState(STATE_WAITING_HIGHLIGHTS);
        }

        /// <summary>
        /// Final instructional step: removes the remaining covers and the send-home block, shows
        /// objectives and spawns the level's patients at once. Unlike the other steps it leaves the
        /// game unpaused, so the player can play while ScriptUpdate polls CheckFinishedObjectives.
        /// </summary>
        private void TreatPatients()
        {
            TutorialController instance = TutorialController.Instance;
            instance.SetPaused(false);
            instance.HideUIElement(TutorialUIElements.ArrowControlledPatients);
            instance.HideUIElement(TutorialUIElements.BlockSendHomeButton); 
            instance.HideUIElement(TutorialUIElements.ArrowHighlights);
            instance.ShowTextBox("DLC_TUTORIAL_01_TASK");

            instance.ShowUIElement(TutorialUIElements.EventsAndObjectives);

            instance.HideUIElement(TutorialUIElements.CoverHMdepartment);
            instance.HideUIElement(TutorialUIElements.CoverInsurance);
            instance.HideUIElement(TutorialUIElements.CoverMainPanelCategories);
            instance.HideUIElement(TutorialUIElements.CoverSelectDepartment);
            instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);
            instance.HideUIElement(TutorialUIElements.CoverSelectRadiology);
            instance.HideUIElement(TutorialUIElements.CoverSelectMedLab);
            instance.HideUIElement(TutorialUIElements.CoverSelectICU);
            instance.HideUIElement(TutorialUIElements.CoverSelectGS);
            instance.HideUIElement(TutorialUIElements.CoverSelectDepartmentRest);      

            SpawnNewPatients(true);

            SwitchState(STATE_WAITING_TASK_TREAT_PATIENTS);
        }

        /// <summary>
        /// Polled each frame in STATE_WAITING_ASSIGN_CONTROLLED_DOCTOR. As soon as the count is
        /// above zero, ControlledDoctorPatients switches state, so it fires once.
        /// </summary>
        private void CheckControlledDoctors()
        {
            if (Hospital.Instance.m_state.m_controlledDoctors.Count > 0) {
                ControlledDoctorPatients(); 
            }
        }

        /// <summary>
        /// Polled each frame during the treat-patients task. If no objectives are active when this
        /// state is entered, the level completes on the next frame; Continue changes state, so
        /// completion runs once.
        /// </summary>
        private void CheckFinishedObjectives()
        {
            int objectives_left = InsuranceManager.Instance.GetActiveObjectiveCount();
            if(objectives_left == 0)
            {
                Continue();
            }
        }

        /// <summary>
        /// Grants the tutorial achievement and records the campaign level as finished before
        /// pausing; the following Next click reaches FinishLevel through SelectNextStep.
        /// </summary>
        private void Continue()
        {
            TutorialController instance = instance = TutorialController.Instance;
            instance.ShowTextBox("DLC_TUTORIAL_01_FINISHED");

            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("DLC_ACHIEVEMENT_TUTORIAL_01"));
            PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("DOC_MODE_LEVEL_TUTORIAL_01"));

            instance.SetPaused(true);
            SwitchState(STATE_WAITING_CONTINUE);
        }

        /// <summary>
        /// The in-game menu is destroyed before the title scene loads, the same order
        /// LevelScriptBenchmark uses when it leaves a level.
        /// </summary>
        private void FinishLevel()
        {
            InGameMenuController.Instance.Destroy();
            SceneManager.LoadScene("title_screen");
        }

        /// <summary>
        /// Nothing shown switches back to STATE_IDLE, so after Activate this stays false.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// Game-mode events count only in their matching waiting state, so switching modes early or
        /// again later has no effect. Next clicks are forwarded in every state, and SelectNextStep
        /// decides whether they do anything.
        /// </summary>
        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch (globalEvent.m_eventType)
            {             
                case GlobalEventType.GAME_MODE_SWITCHED_DOCTOR_MODE:
                    if(m_stateData.m_state == STATE_SELECT_DOCTOR_MODE)
                    {
                        DoctorModeSelected();
                    }
                    break;
                case GlobalEventType.GAME_MODE_HARD_CORE_MODE_SELECTED:
                    if(m_stateData.m_state == STATE_WAITING_SELECT_HARD_CORE_MODE)
                    {
                        HardCoreModeSelected();
                    }
                    break;
                case GlobalEventType.TUTORIAL_CLICKED_NEXT:
                    SelectNextStep();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each day shift spawns the level's full patient list again, with visit times pushed about
        /// one hour ahead.
        /// </summary>
        public override void OnShiftStart(Shift shift)
        {
            if (shift == Shift.DAY)
            {
                SpawnNewPatients(false);
            }
        }

        /// <summary>
        /// Spawns one patient per index i below PatientCount, using MedicalConditions[i], so the
        /// level data needs at least PatientCount conditions. Visit time is the current day time
        /// plus (i + roll) * 0.016, with roll an integer 0 to 2, plus 1 when not immediate.
        /// Example: day time 8.0, i = 2, roll 1 gives 8.048 immediately or 9.048 otherwise; later
        /// indices are staggered slightly later.
        /// </summary>
        private void SpawnNewPatients(bool immediately = false)
        {
            //We won't create entities on the equipment or utility floors, that wouldn't make sense
            Floor ground_floor = Hospital.Instance.GetGroundFloor();

            for (int i = 0; i < m_stateData.m_currentLevel.Entry.PatientCount; ++i)
            {
                Vector2i position = MapScriptInterface.Instance.GetRandomSpawnPosition();

                //Create an entity based on the desired data
                Entity entity = SolrelixEntityFactory.CreateCharacterPatient(ground_floor, position, m_stateData.m_currentLevel.Entry.MedicalConditions[i].Entry,
                    PatientMobility.MOBILE, Database.Instance.GetEntry<GameDBInsuranceCompany>("DLC_IN_COM_CAMPAIGN_TUTORIAL"));

                float vtime;
                if (!immediately)
                {
                    vtime = DayTime.Instance.GetDayTimeHours() + 1+ (i+UnityEngine.Random.Range(0, 3))*0.016f;
                }
                else
                {
                    vtime = DayTime.Instance.GetDayTimeHours() + (i + UnityEngine.Random.Range(0, 3)) * 0.016f;// just push out the patient a little bit

                }
                entity.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = vtime;
                entity.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;

                ground_floor.AddCharacter(entity);

                // Spawned patients are also recorded in the script's own character list.
                m_stateData.m_characters.Add(entity);
            }
        }
    }
}
