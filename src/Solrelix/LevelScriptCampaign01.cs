/*
 * Scripts the first campaign level as a state machine whose current state is a string in
 * m_stateData.m_state. Activate resets insurers and department locks, opens the departments this
 * level uses, pauses the game and waits on the introduction box. From then on OnGlobalEvent drives
 * progress. Each tutorial "next" click goes through SelectNextStep to move past a text box.
 * PATIENTS_TREATED and GAME_MODE_PROFIT_MADE events end the play phases between the boxes, and
 * ScriptUpdate backs up two of the patient phases with a count of treated-patient events kept in
 * script parameter 0.
 */
using UnityEngine.SceneManagement;


namespace Solrelix
{
  public class LevelScriptCampaign01 : GlobalScript
  {
    /// <summary>
    /// State names that SelectNextStep, ScriptUpdate and OnGlobalEvent compare against. The states
    /// ending in _TASK are play phases with no branch in SelectNextStep, so a click in them does
    /// nothing.
    /// </summary>
    private const string STATE_IDLE = "IDLE";
    private const string STATE_WAITING_WELCOME = "WAITING_WELCOME";
    private const string STATE_WAITING_TASK_INFO = "WAITING_TASK_INFO";
    private const string STATE_WAITING_TASK = "WAITING_TASK";
    private const string STATE_WAITING_FIRST_PATIENTS_TREATED = "WAITING_FIRST_PATIENTS_TREATED";
    private const string STATE_WAITING_SECOND_TASK = "WAITING_SECOND_TASK";
    private const string STATE_WAITING_SECOND_PATIENTS_TREATED = "WAITING_SECOND_PATIENTS_TREATED";
    private const string STATE_WAITING_THIRD_TASK = "WAITING_NEXT_TASK";
    private const string STATE_WAITING_PROFIT_ONE_DONE = "WAITING_PROFIT_ONE_DONE";
    private const string STATE_WAITING_FOURTH_TASK = "WAITING_FOURTH_TASK";
    private const string STATE_WAITING_PROFIT_TWO_DONE = "WAITING_PROFIT_TWO_DONE";
    private const string STATE_WAITING_LAST_TASK = "WAITING_LAST_TASK";
    private const string STATE_WAITING_LAST_TASK_DONE = "WAITING_LAST_TASK_DONE";
    private const string STATE_WAITING_NEXT_HOSPITAL = "WAITING_NEXT_HOSPITAL";

    /// <summary>
    /// Index of the script parameter that counts PATIENTS_TREATED events. OnGlobalEvent adds one on
    /// every such event in any state, and ScriptUpdate compares the total against 1 and 2.
    /// </summary>
    private const int PARAM_PATIENTS_TREATED = 0;

    public override void Activate()
    {
      // The introduction box goes up before any setup. The state becomes WAITING_WELCOME only at
      // the end, so the first click reaches SelectNextStep's welcome branch and calls TaskInfo.
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_INTRODUCTION", 384, true);

      // Hides and uncontracts every insurer, then contracts the level's own company below. That
      // company stays hidden until Task unhides it when patients start spawning.
      InsuranceManager.Instance.HideAllInsuranceCompanies();
      InsuranceManager.Instance.UnContractInsuranceCompanies();

      // Relocks every department before the blocks below unlock the ones this level uses.
      foreach (Department dep in Hospital.Instance.m_departments)
      {
        dep.ForceLocks();
      }

      InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_1"));


      {
        // Emergency, ICU and internal medicine get Unlock plus UnlockHospitalization, while
        // radiology and lab get only Unlock. All five have their certainty threshold set to 50.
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
        GameDBDepartment gameDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_INTERNAL_MEDICINE_DEPARTMENT");
        Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDepartment);
        department.Unlock();
        department.UnlockHospitalization();
        department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
      }


      // Only the presence of this tweakable entry is tested, not its value. When it exists, the
      // administrative and pathology departments are unlocked without hospitalization or a
      // threshold change.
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

      // Leaves the game paused behind the introduction box. Every later text step repeats this: it
      // unpauses, shows its box, pauses again and switches state. Play steps instead unpause, hide
      // the box and stay running.
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_WELCOME);
    }


    /// <summary>
    /// Grows the state timer each update. As a second path beside the events, it also advances two
    /// patient phases as soon as the counter is already high enough. Example, if the count starts
    /// at 0: one event in WAITING_TASK and one more during WAITING_SECOND_TASK give 2. The first
    /// update after ThirdTask then sees 2 &gt; 1 and calls SecondBatchOfPatientsTreated with no new
    /// event. WAITING_LAST_TASK needs three counted events.
    /// </summary>
    public override void ScriptUpdate(float deltaTime)
    {
      m_stateData.m_timeInState += deltaTime;

      if (m_stateData.m_state == STATE_WAITING_THIRD_TASK && GetParam(PARAM_PATIENTS_TREATED) > 1)
      {
        SecondBatchOfPatientsTreated();
      }
      else if (m_stateData.m_state == STATE_WAITING_LAST_TASK && GetParam(PARAM_PATIENTS_TREATED) > 2)
      {
        LastTaskDone();
      }
    }


    /// <summary>
    /// Called on every tutorial click. It maps the state of the box on screen to the step that
    /// follows. States not listed here fall through, so play phases end only through game events or
    /// ScriptUpdate.
    /// </summary>
    private void SelectNextStep()
    {
      if (m_stateData.m_state == STATE_WAITING_WELCOME)
      {
        TaskInfo();
      }
      else if (m_stateData.m_state == STATE_WAITING_TASK_INFO)
      {
        Task();
      }
      else if (m_stateData.m_state == STATE_WAITING_FIRST_PATIENTS_TREATED)
      {
        SecondTask();
      }
      else if (m_stateData.m_state == STATE_WAITING_PROFIT_ONE_DONE)
      {
        ThirdTask();
      }
      else if (m_stateData.m_state == STATE_WAITING_SECOND_PATIENTS_TREATED)
      {
        FourthTask();
      }
      else if (m_stateData.m_state == STATE_WAITING_PROFIT_TWO_DONE)
      {
        LastTask();
      }
      else if (m_stateData.m_state == STATE_WAITING_LAST_TASK_DONE)
      {
        NextHospital();
      }
      else if (m_stateData.m_state == STATE_WAITING_NEXT_HOSPITAL)
      {
        FinishLevel();
      }
    }


    private void TaskInfo()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_TASK", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_TASK_INFO);
    }


    /// <summary>
    /// Starts the first play phase: it hides the box, flags the state data as a campaign level,
    /// reveals the contracted company and spawns patients. WAITING_TASK then waits for the first
    /// PATIENTS_TREATED event.
    /// </summary>
    private void Task()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.HideTextBox();
      m_stateData.m_campaingLevel = true;
      InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_CAMPAIGN_1"));
      InsuranceManager.Instance.SpawnPatients(false);
      SwitchState(STATE_WAITING_TASK);
    }


    /// <summary>
    /// Reached from OnGlobalEvent on the first PATIENTS_TREATED event in WAITING_TASK. The next
    /// click leads to SecondTask, which waits for a profit event.
    /// </summary>
    private void FirstBatchOfPatientsTreated()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_TREATED_FIRST_PATIENTS", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_FIRST_PATIENTS_TREATED);
    }


    private void SecondTask()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.HideTextBox();
      SwitchState(STATE_WAITING_SECOND_TASK);
    }


    /// <summary>
    /// Reached on GAME_MODE_PROFIT_MADE in WAITING_SECOND_TASK. ProfitTwoDone below is the same
    /// step for WAITING_FOURTH_TASK.
    /// </summary>
    private void ProfitOneDone()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_PROFIT_ONE_DONE", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_PROFIT_ONE_DONE);
    }


    private void ThirdTask()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.HideTextBox();
      SwitchState(STATE_WAITING_THIRD_TASK);
    }


    /// <summary>
    /// Reached in WAITING_THIRD_TASK either from a PATIENTS_TREATED event or from ScriptUpdate once
    /// the count exceeds 1, whichever comes first. Both callers test for WAITING_THIRD_TASK, and
    /// this switches away from it, so the step runs once.
    /// </summary>
    private void SecondBatchOfPatientsTreated()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_TREATED_SECOND_PATIENTS", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_SECOND_PATIENTS_TREATED);
    }


    private void FourthTask()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.HideTextBox();
      SwitchState(STATE_WAITING_FOURTH_TASK);
    }


    private void ProfitTwoDone()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_PROFIT_TWO_DONE", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_PROFIT_TWO_DONE);
    }


    private void LastTask()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.HideTextBox();
      SwitchState(STATE_WAITING_LAST_TASK);
    }


    /// <summary>
    /// Reached in WAITING_LAST_TASK from a PATIENTS_TREATED event or from ScriptUpdate once the
    /// count exceeds 2. It leaves that state the same way SecondBatchOfPatientsTreated does.
    /// </summary>
    private void LastTaskDone()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_01_TREATED_PATIENTS_DONE", 384, true);
      TutorialController.Instance.SetPaused(true);
      SwitchState(STATE_WAITING_LAST_TASK_DONE);
    }


    /// <summary>
    /// While the next-hospital box is up, this unlocks ACHIEVEMENT_LEVEL_5, records
    /// LEVEL_CAMPAIGN_01 as finished and unlocks LEVEL_CAMPAIGN_03. The following click calls
    /// FinishLevel.
    /// </summary>
    private void NextHospital()
    {
      TutorialController.Instance.SetPaused(false);
      TutorialController.Instance.ShowTextBox("CAMPAIGN_02_NEW_HOSPITAL", 384, true);
      AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_5"));
      PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_01"));
      PlayerProfile.Instance.UnlockCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_03"));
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


    public override void OnGlobalEvent(GlobalEvent globalEvent)
    {
      switch (globalEvent.m_eventType)
      {
        case GlobalEventType.GAME_MODE_PROFIT_MADE:
          // These are two separate ifs rather than else-if. ProfitOneDone switches to
          // WAITING_PROFIT_ONE_DONE, which the second test does not match, so one profit event
          // advances at most one phase.
          if (m_stateData.m_state == STATE_WAITING_SECOND_TASK)
          {
            ProfitOneDone();
          }

          if (m_stateData.m_state == STATE_WAITING_FOURTH_TASK)
          {
            ProfitTwoDone();
          }

          break;

        case GlobalEventType.PATIENTS_TREATED:
          // The three tests are also separate ifs. Each handler switches to a state none of the
          // later tests match: WAITING_FIRST_PATIENTS_TREATED or WAITING_SECOND_PATIENTS_TREATED.
          // So a single event finishes at most one phase.
          if (m_stateData.m_state == STATE_WAITING_TASK)
          {
            FirstBatchOfPatientsTreated();
          }

          if (m_stateData.m_state == STATE_WAITING_THIRD_TASK)
          {
            SecondBatchOfPatientsTreated();
          }

          if (m_stateData.m_state == STATE_WAITING_LAST_TASK)
          {
            LastTaskDone();
          }

          // Counted after the state tests and in every state, including before Task spawns
          // patients and while boxes are showing. ScriptUpdate reads this total.
          SetParam(PARAM_PATIENTS_TREATED, GetParam(PARAM_PATIENTS_TREATED) + 1);
          break;

        // Clicks go through SelectNextStep, which acts only in states that are showing a text box.
        case GlobalEventType.TUTORIAL_CLICKED_NEXT:
          SelectNextStep();
          break;
      }
    }
  }
}
