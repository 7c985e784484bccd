/*
 * Scripts the second campaign level as a state machine keyed by strings in m_stateData.m_state.
 * Activate resets insurers and department locks, contracts the level's two companies, opens its
 * departments and pauses on the welcome box. Tutorial "next" clicks then walk SelectNextStep
 * through eight more text boxes up to Task, which starts play. The only gameplay event handled,
 * GAME_MODE_MONEY_RETURNED, ends that phase. Two further clicks record the result and load the
 * title screen.
 */
using UnityEngine.SceneManagement;


namespace Solrelix
{
  public class LevelScriptCampaign02 : GlobalScript
  {
    /// <summary>
    /// State names compared by SelectNextStep and OnGlobalEvent. WAITING_TASK has no SelectNextStep
    /// branch, so clicks do nothing there until GAME_MODE_MONEY_RETURNED arrives.
    /// </summary>
    private const string STATE_IDLE = "IDLE";
    private const string STATE_WAITING_WELCOME = "WAITING_WELCOME";
    private const string STATE_WAITING_HELP_NEEDED = "WAITING_HELP_NEEDED";
    private const string STATE_WAITING_IN_A_PICKLE = "WAITING_IN_A_PICKLE";
    private const string STATE_WAITING_ROGUE_MANAGER = "WAITING_ROGUE_MANAGER";
    private const string STATE_WAITING_BANK_LOANS = "WAITING_BANK_LOANS";
    private const string STATE_WAITING_LAST_LOAN = "WAITING_LAST_LOAN";
    private const string STATE_WAITING_EVENTS_BOOST = "WAITING_EVENTS_BOOST";
    private const string STATE_WAITING_INSURANCE_BOOST = "WAITING_INSURANCE_BOOST";
    private const string STATE_WAITING_TASK_INFO = "WAITING_TASK_INFO";
    private const string STATE_WAITING_TASK = "WAITING_TASK";
    private const string STATE_WAITING_TASK_DONE = "WAITING_TASK_DONE";
    private const string STATE_WAITING_NEXT_HOSPITAL = "WAITING_NEXT_HOSPITAL";

    public override void Activate()
    {
      // The welcome box goes up first. The state becomes WAITING_WELCOME only after all setup, so
      // the first click reaches HelpNeeded.
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_WELCOME", 384, true);

      // Hides and uncontracts every insurer, then contracts both of this level's companies. They
      // stay hidden until Task unhides them.
      InsuranceManager.Instance.HideAllInsuranceCompanies();
      InsuranceManager.Instance.UnContractInsuranceCompanies();

      // Relocks every department before the blocks below unlock the ones this level uses.
      foreach (Department dep in Hospital.Instance.m_departments)
      {
        dep.ForceLocks();
      }

      InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_2"));
      InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_2A"));

      {
        // Emergency, ICU, orthopaedics and general surgery get Unlock plus UnlockHospitalization,
        // while radiology and lab get only Unlock. All six get a certainty threshold of 50.
        GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
        Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
        department.Unlock();
        department.UnlockHospitalization();
        department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
      }

      {
        GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
        Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
        department.Unlock();
        department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
      }

      {
        GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_LAB");
        Department department =  MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
        department.Unlock();
        department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
      }

      {
        GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
        Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
        department.Unlock();
        department.UnlockHospitalization();
        department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
      }

      {
        GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_ORTHOPAEDICS_AND_TRAUMATOLOGY");
        Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
        department.Unlock();
        department.UnlockHospitalization();
        department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
      }

      {
        GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
        Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
        department.Unlock();
        department.UnlockHospitalization();
        department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
      }

      // Only the presence of this tweakable entry is tested, not its value. When it exists, the
      // administrative and pathology departments are unlocked with no hospitalization or threshold
      // change.
      bool addOns = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;

      if (addOns == true)
      {
        {
          GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE");
          Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
          department.Unlock();
        }

        {
          GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY");
          Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
          department.Unlock();
        }
      }

      InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;
      
      // Leaves the game paused behind the welcome box. Each text step after it unpauses, shows its
      // box and pauses again.
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_WELCOME);
    }


    /// <summary>
    /// Only grows the state timer; no state changes here, so progress comes only through
    /// OnGlobalEvent.
    /// </summary>
    public override void ScriptUpdate(float deltaTime)
    {
      m_stateData.m_timeInState += deltaTime;
    }


    /// <summary>
    /// Maps the state of the box on screen to the next step. The chain runs insurance boost before
    /// events boost: WAITING_LAST_LOAN leads to InsuranceBoost, WAITING_INSURANCE_BOOST to
    /// EventsBoost, and WAITING_EVENTS_BOOST to TaskInfo. No branch exists for WAITING_TASK.
    /// </summary>
    private void SelectNextStep()
    {
      if (m_stateData.m_state == STATE_WAITING_WELCOME)
      {
        HelpNeeded();
      }
      else if (m_stateData.m_state == STATE_WAITING_HELP_NEEDED)
      {
        InAPickle();
      }
      else if (m_stateData.m_state == STATE_WAITING_IN_A_PICKLE)
      {
        RogueManager();
      }
      else if (m_stateData.m_state == STATE_WAITING_ROGUE_MANAGER)
      {
        BankLoans();
      }
      else if (m_stateData.m_state == STATE_WAITING_BANK_LOANS)
      {
        LastLoan();
      }
      else if (m_stateData.m_state == STATE_WAITING_LAST_LOAN)
      {
        InsuranceBoost();
      }
      else if (m_stateData.m_state == STATE_WAITING_INSURANCE_BOOST)
      {
        EventsBoost();
      }
      else if (m_stateData.m_state == STATE_WAITING_EVENTS_BOOST)
      {
        TaskInfo();
      }
      else if (m_stateData.m_state == STATE_WAITING_TASK_INFO)
      {
        Task();
      }
      else if (m_stateData.m_state == STATE_WAITING_TASK_DONE)
      {
        NextHospital();
      }
      else if (m_stateData.m_state == STATE_WAITING_NEXT_HOSPITAL)
      {
        FinishLevel();
      }

    }


    /// <summary>
    /// Every text step from here through TaskInfo unpauses, shows its box, pauses again and
    /// switches to the state that SelectNextStep maps to the following step.
    /// </summary>
    private void HelpNeeded()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_HELP", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_HELP_NEEDED);
    }


    private void InAPickle()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_02_WELCOME", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_IN_A_PICKLE);
    }


    private void RogueManager()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_02_ROGUE_MANAGER", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_ROGUE_MANAGER);
    }


    private void BankLoans()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_02_BANK_LOANS", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_BANK_LOANS);
    }


    private void LastLoan()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_02_BANK_LAST_LOAN", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_LAST_LOAN);
    }


    private void InsuranceBoost()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_02_INSURANCE_BOOST", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_INSURANCE_BOOST);
    }


    private void EventsBoost()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_EVENTS", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_EVENTS_BOOST);
    }


    private void TaskInfo()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_02_TASK", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_TASK_INFO);
    }


    /// <summary>
    /// Starts play: it hides the box, reveals both contracted companies, spawns patients and flags
    /// the state data as a campaign level. It then waits in WAITING_TASK for
    /// GAME_MODE_MONEY_RETURNED.
    /// </summary>
    private void Task()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.HideTextBox();
      InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_2"));
      InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_2A"));
      InsuranceManager.Instance.SpawnPatients(false);
      m_stateData.m_campaingLevel = true;
      SwitchState(STATE_WAITING_TASK);
    }


    /// <summary>
    /// Chooses the closing box by the day count. A GetDay() value below 21 also unlocks
    /// ACHIEVEMENT_GOOD_CREDIT and shows the in-time text. Example: day 20 takes the in-time
    /// branch, while day 21 shows the plain text with no achievement.
    /// </summary>
    private void TaskDone()
    {
      TutorialController.Instance.SetPaused(false);


      if (DayTime.Instance.GetDay() < 21)
      {
        AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_GOOD_CREDIT"));
        TutorialController.Instance.ShowTextBox("CAMPAIGN_02_TASK_DONE_IN_TIME", 384, true);
      } else {

        TutorialController.Instance.ShowTextBox("CAMPAIGN_02_TASK_DONE", 384, true);
      }

      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_TASK_DONE);
    }


    /// <summary>
    /// Unlocks ACHIEVEMENT_LEVEL_4, records LEVEL_CAMPAIGN_02 as finished and unlocks
    /// LEVEL_CAMPAIGN_01, then shows the next-hospital box. The following click calls FinishLevel.
    /// </summary>
    private void NextHospital()
    {
      TutorialController.Instance.SetPaused(false);

      AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_4"));
      PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_02"));
      PlayerProfile.Instance.UnlockCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_01"));
      
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_NEW_HOSPITAL", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_NEXT_HOSPITAL);
    }


    /// <summary>
    /// Sets the profile's campaign panel flag, destroys the in-game menu and loads the title_screen
    /// scene by name. It switches no state.
    /// </summary>
    private void FinishLevel()
    {
      PlayerProfile.Instance.m_campaingPanel = true;
      InGameMenuController.Instance.Destroy();
      SceneManager.LoadScene("title_screen");
    }


    /// <summary>
    /// True only while the state string equals IDLE.
    /// </summary>
    public override bool IsIdle()
    {
      return (m_stateData.m_state == STATE_IDLE);
    }


    /// <summary>
    /// Handles two event types only.
    /// </summary>
    public override void OnGlobalEvent(GlobalEvent globalEvent)
    {
      switch (globalEvent.m_eventType)
      {
        // A money-returned event counts only in WAITING_TASK. One arriving during the opening
        // boxes or after TaskDone is ignored, and TaskDone switches away from WAITING_TASK, so it
        // runs once.
        case GlobalEventType.GAME_MODE_MONEY_RETURNED:
          if (m_stateData.m_state == STATE_WAITING_TASK)
          {
            TaskDone();
          }
          break;

        // Clicks go through SelectNextStep, which acts only in states that are showing a text box.
        case GlobalEventType.TUTORIAL_CLICKED_NEXT:
          SelectNextStep();
          break;
      }
    }
  }
}
