using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J42-J45: hospital management in a sandbox game: the management panel's budget and insurance tabs,
// insurance objectives and rewards, the day's statistics and the hospital events.
public class ManagementTests
{
    static void Click(GameObject button)
    {
        button.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
    }

    // The main panel's button opens the hospital management panel on its tab.
    static T OpenTab<T>(GameObject mainPanelButton, Func<HospitalManagementPanelController, GameObject> tab)
    {
        Click(mainPanelButton);
        HospitalManagementPanelController panel = HospitalManagementPanelController.Instance;
        Assert.True(panel.gameObject.activeSelf);
        Assert.True(tab(panel).activeSelf);
        T controller = tab(panel).GetComponent<T>();
        EngineLoop.RunFrame();
        return controller;
    }

    [Fact]
    public void ALoanIsTakenAndRepaidThroughTheBudgetTab()
    {
        SandboxTests.RunLogged(TakeAndRepayALoan);
    }

    static void TakeAndRepayALoan()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        HospitalManagementBudgetController budgetTab = OpenTab<HospitalManagementBudgetController>(MainPanelController.sm_instance.m_buttonHospitalManagementBudget, p => p.m_tabBudget);
        Budget budget = Hospital.Instance.m_state.m_budget;
        // The balance earned so far.
        int balance = budget.m_currentBalance = 200000;

        // Steps of 20,000 up to 500,000; a step more is refused. The balance reaches 700,000: the banker.
        for (int i = 0; i < 26; i++)
        {
            Click(budgetTab.m_buttonIncreaseLoan);
        }
        Assert.Equal(Budget.MAX_LOAN, budget.m_loan);
        Assert.Equal(balance + Budget.MAX_LOAN, budget.m_currentBalance);
        Assert.Equal("$500 000", budgetTab.m_textLoan.GetComponent<Text>().text);
        Assert.Equal("-$5 000", budgetTab.m_textInterest.GetComponent<Text>().text);
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_BANKER")));

        // Repaid in steps while the balance covers them.
        Click(budgetTab.m_buttonDecreaseLoan);
        Assert.Equal(Budget.MAX_LOAN - Budget.LOAN_STEP, budget.m_loan);
        Assert.Equal(balance + Budget.MAX_LOAN - Budget.LOAN_STEP, budget.m_currentBalance);
        budget.m_currentBalance = 15000;
        Click(budgetTab.m_buttonDecreaseLoan);
        Assert.Equal(Budget.MAX_LOAN - Budget.LOAN_STEP, budget.m_loan);

        // The hospital is renamed in the panel's text dialog.
        HospitalManagementPanelController panel = HospitalManagementPanelController.Instance;
        Click(panel.m_nameHospitalButton);
        Assert.Equal(UIState.Dialog, UIStateManager.GetInstance().GetState());
        panel.m_nameHospitalPanel.GetComponentInChildren<InputField>().text = "General";
        Click(panel.m_nameHospitalPanel.GetComponent<EditTextPanelController>().m_buttonConfirm);
        Assert.Equal("General", Hospital.Instance.m_state.m_hospitalName);
        Assert.False(panel.m_nameHospitalPanel.activeSelf);
        Assert.Equal(UIState.Normal, UIStateManager.GetInstance().GetState());

        // Each tab opens from its tab button, the others close.
        GameObject[] tabs = { panel.m_tabDepartments, panel.m_tabInsurance, panel.m_tabStatistics, panel.m_tabBudget, panel.m_tabAmbulances };
        GameObject[] tabButtons = { panel.m_tabButtonDepartments, panel.m_tabButtonInsurance, panel.m_tabButtonStatistics, panel.m_tabButtonBudget, panel.m_tabButtonAmbulances };
        for (int i = 0; i < tabs.Length; i++)
        {
            Click(tabButtons[i]);
            EngineLoop.RunFrame();
            Assert.Equal(new[] { i }, Enumerable.Range(0, tabs.Length).Where(t => tabs[t].activeSelf));
        }

        // The tech tree opens from the panel and closes with its own button.
        Click(panel.m_techTreeButton);
        Assert.True(panel.m_techTreePanel.activeSelf);
        Click(panel.m_techTreePanel.GetComponent<DependencyTreePanelController>().m_closeButton);
        Assert.False(panel.m_techTreePanel.activeSelf);
        SandboxTests.ExitToMenu();
    }

    static InsuranceCompany Second()
    {
        return InsuranceManager.Instance.GetInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("INSURANCE_COMPANY_SECOND"));
    }

    // The insurance tab's row of the second insurer: its add/remove button.
    static GameObject SecondsButton(HospitalManagementInsuranceController insuranceTab)
    {
        return insuranceTab.m_panels.Select(p => p.GetComponent<HospitalManagementInsuranceCompanyController>())
            .Single(row => row.m_textName.GetComponent<Text>().text.EndsWith("INSURANCE_COMPANY_SECOND")).m_buttonAddRemove;
    }

    [Fact]
    public void AnInsurerIsContractedAndCancelledThroughItsRow()
    {
        SandboxTests.RunLogged(ContractAnInsurer);
    }

    static void ContractAnInsurer()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        HospitalManagementInsuranceController insuranceTab = OpenTab<HospitalManagementInsuranceController>(MainPanelController.sm_instance.m_buttonHospitalManagementInsurance, p => p.m_tabInsurance);
        // The default insurer is contracted from the start; the second is available, not contracted.
        Assert.Equal(2, insuranceTab.m_panels.Count);
        Assert.Equal("1/3", insuranceTab.m_textInsuranceCount.GetComponent<Text>().text);
        Assert.False(Second().IsContracted());

        Click(SecondsButton(insuranceTab));
        Assert.True(Second().IsContracted());
        Assert.Equal("2/3", insuranceTab.m_textInsuranceCount.GetComponent<Text>().text);
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_SIGN_INSURANCE")));

        Click(SecondsButton(insuranceTab));
        Assert.False(Second().IsContracted());
        Assert.Equal("1/3", insuranceTab.m_textInsuranceCount.GetComponent<Text>().text);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AnInsurersObjectiveMetGivesItsReward()
    {
        SandboxTests.RunLogged(MeetAnObjective);
    }

    // The second insurer's objective is a repaid loan; its reward, money.
    static void MeetAnObjective()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        HospitalManagementBudgetController budgetTab = OpenTab<HospitalManagementBudgetController>(MainPanelController.sm_instance.m_buttonHospitalManagementBudget, p => p.m_tabBudget);
        Click(budgetTab.m_buttonIncreaseLoan);
        Click(SecondsButton(OpenTab<HospitalManagementInsuranceController>(MainPanelController.sm_instance.m_buttonHospitalManagementInsurance, p => p.m_tabInsurance)));
        Assert.True(Second().IsContracted());
        Assert.False(Second().m_objectivesPassed[0]);
        Assert.False(InsuranceManager.Instance.m_state.m_ambulancesUnlocked);

        Budget budget = Hospital.Instance.m_state.m_budget;
        int balance = budget.m_currentBalance;
        Click(MainPanelController.sm_instance.m_buttonHospitalManagementBudget);
        Click(budgetTab.m_buttonDecreaseLoan);
        Assert.True(Second().m_objectivesPassed[0]);
        Assert.Equal(balance - Budget.LOAN_STEP + 10000, budget.m_currentBalance);
        Assert.Equal(10000, Hospital.Instance.m_state.m_dailyStatistics.m_incomeObjectives);
        // The objectives met already pass in the same check, each with its reward, up to one not met.
        Assert.Equal(3, Second().m_activeObjective);
        Assert.Equal(10, Second().m_prestigeBonusPercent);
        Assert.Equal(3, Second().m_prestigeBonusDaysLeft);
        Assert.True(InsuranceManager.Instance.m_state.m_ambulancesUnlocked);
        Assert.False(Second().m_objectivesPassed[3]);
        SandboxTests.ExitToMenu();
    }

    // Ambulances unlocked by play: a loan taken in the budget tab, the second insurer contracted in
    // the insurance tab, a step of the loan repaid meets its objectives up to the ambulances
    // (MeetAnObjective); the panel closed.
    internal static void UnlockAmbulances()
    {
        HospitalManagementBudgetController budgetTab = OpenTab<HospitalManagementBudgetController>(MainPanelController.sm_instance.m_buttonHospitalManagementBudget, p => p.m_tabBudget);
        Click(budgetTab.m_buttonIncreaseLoan);
        Click(SecondsButton(OpenTab<HospitalManagementInsuranceController>(MainPanelController.sm_instance.m_buttonHospitalManagementInsurance, p => p.m_tabInsurance)));
        Click(MainPanelController.sm_instance.m_buttonHospitalManagementBudget);
        Click(budgetTab.m_buttonDecreaseLoan);
        Click(HospitalManagementPanelController.Instance.m_closeButton);
        Assert.True(InsuranceManager.Instance.m_state.m_ambulancesUnlocked);
    }

    [Fact]
    public void ANewDayMovesTheStatisticsIntoTheTables()
    {
        SandboxTests.RunLogged(RunIntoANewDay);
    }

    static void RunIntoANewDay()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        HospitalManagementBudgetController budgetTab = OpenTab<HospitalManagementBudgetController>(MainPanelController.sm_instance.m_buttonHospitalManagementBudget, p => p.m_tabBudget);
        Click(budgetTab.m_buttonIncreaseLoan);
        Budget budget = Hospital.Instance.m_state.m_budget;
        int balance = budget.m_currentBalance;

        // Late in the evening, the clock runs over midnight.
        DayTime.Instance.m_persistentData.m_currentTimeHours = 23.5;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => DayTime.Instance.GetDay() == 2, 400));
        EngineLoop.RunFrames(2);

        // The day's interest is paid (1% of the loan) and the day's statistics go to the history.
        Assert.Equal(balance - Budget.LOAN_STEP / 100, budget.m_currentBalance);
        Assert.Single(Hospital.Instance.m_state.m_statisticsHistory);
        DailyStatistics yesterday = Hospital.Instance.m_state.m_statisticsHistory[0];
        Assert.Equal(Budget.LOAN_STEP / 100, yesterday.m_expensesInterest);
        Assert.Equal(0, Hospital.Instance.m_state.m_dailyStatistics.m_expensesInterest);

        // The statistics tab shows yesterday; the budget tab's previous day shows its interest.
        HospitalManagementStatisticsController statisticsTab = OpenTab<HospitalManagementStatisticsController>(MainPanelController.sm_instance.m_buttonHospitalManagementStatistics, p => p.m_tabStatistics);
        Assert.Equal(yesterday.ToStringNoBudget(), statisticsTab.m_textStatisticsYesterday.GetComponent<Text>().text);
        Assert.NotEqual(string.Empty, statisticsTab.m_textStatisticsYesterday.GetComponent<Text>().text);
        // The graphs draw one point a day.
        Assert.Single(statisticsTab.GetComponentInChildren<ProfitGraphController>().GetComponent<UILineRenderer>().Points);
        Assert.Single(statisticsTab.GetComponentInChildren<PatientGraphController>().GetComponent<UILineRenderer>().Points);
        OpenTab<HospitalManagementBudgetController>(MainPanelController.sm_instance.m_buttonHospitalManagementBudget, p => p.m_tabBudget);
        Click(budgetTab.m_buttonPreviousDay);
        Assert.Equal(1, budgetTab.m_day);
        Assert.Equal("$-200", budgetTab.m_textOther.GetComponent<Text>().text);
        Click(budgetTab.m_buttonNextDay);
        Assert.Equal(2, budgetTab.m_day);
        Assert.Equal("$0", budgetTab.m_textOther.GetComponent<Text>().text);

        // The employee and patient tables open from the panel's buttons.
        HospitalManagementPanelController panel = HospitalManagementPanelController.Instance;
        Click(panel.m_buttonEmployeesTable);
        Assert.True(panel.m_employeesTable.activeSelf);
        Click(panel.m_buttonPatientsTable);
        Assert.True(panel.m_patientsTable.activeSelf);
        EngineLoop.RunFrames(2);
        Assert.NotNull(panel.m_employeesTable.GetComponent<TableController>());
        Assert.NotNull(panel.m_patientsTable.GetComponent<TableController>());

        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void NoEventStartsWithoutAWorkingEmergencyDepartment()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(RefuseEvents));
    }

    // An event needs the emergency department working (clinic day and night, hospitalization, an
    // ambulance): a day clinic takes none, scripted or random.
    static void RefuseEvents()
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor, 1);
        // Random events and the events unlocked by the first treated patient (the default insurer's rewards).
        LevelsEndTests.TreatTheFirstPatient();
        EngineLoop.RunFrame();
        IconButtonController[] eventButtons = TutorialController.Instance.m_eventsPanel.GetComponentsInChildren<IconButtonController>(true);
        Assert.Equal(Database.Instance.GetEntries<GameDBEvent>().Length, eventButtons.Length);
        Click(eventButtons[0].gameObject);
        Assert.Equal(0, GlobalScriptManager.GetInstance().GetEventCount());

        // The day's random event comes after midnight, finds no event the hospital can take and says so.
        DayTime.Instance.m_persistentData.m_currentTimeHours = 23.5;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => TutorialController.Instance.m_state.m_randomEventTriggered, 400));
        Assert.Null(TutorialController.Instance.m_state.m_randomEvent);
        Assert.Equal(0, GlobalScriptManager.GetInstance().GetEventCount());
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textLocID == "NOTIF_RANDOM_EVENT_FAILED_START");
        SandboxTests.ExitToMenu();
    }

    // World events come with the admin and pathology add-on only: the test writes the add-on into a
    // temporary copy of StreamingAssets and boots on it in an application domain of its own (the
    // database is read once per process).
    [Fact]
    public void AWorldEventStartsOnADayStartWithItsAddon()
    {
        DatabaseTests.Isolated(RunWorldEventInOwnDomain);
    }

    static string sm_root;

    static void RunWorldEventInOwnDomain()
    {
        sm_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "world-events-" + Guid.NewGuid().ToString("N"));
        try
        {
            SandboxTests.RunLogged(StartAWorldEvent);
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("failure", e.ToString());
        }
        finally
        {
            System.IO.Directory.Delete(sm_root, true);
        }
    }

    static void StartAWorldEvent()
    {
        string root = sm_root;
        Player.SetFolders(new[] { "--persistent-data", System.IO.Path.Combine(root, "PersistentData") });
        string shipped = Application.streamingAssetsPath;
        foreach (string file in System.IO.Directory.GetFiles(shipped, "*", System.IO.SearchOption.AllDirectories))
        {
            string copy = System.IO.Path.Combine(root, "StreamingAssets", file.Substring(shipped.Length + 1));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
            System.IO.File.Copy(file, copy);
        }
        Application.streamingAssetsPath = System.IO.Path.Combine(root, "StreamingAssets");
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.streamingAssetsPath, "Addons", "AdminPathology", "Database"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "Addons", "AdminPathology", "Database", "WorldEvents.xml"),
            "<Database><GameDBTweakableInt ID=\"DLC_ADMIN_PATHOLOGY_ENABLED\"><Value>1</Value></GameDBTweakableInt>"
            + "<GameDBDepartment ID=\"DLC_DPT_ADMINISTRATIVE\"/><GameDBDepartment ID=\"DLC_DPT_PATHOLOGY\"/>"
            + "<GameDBWorldEvent ID=\"WORLD_EVENT_INSURANCE\"><DescriptionID>WORLD_EVENT_INSURANCE</DescriptionID><Type>MODIFIED_INSURANCE_PAYMENTS_PERCENT</Type>"
            + "<ModifierMin>10</ModifierMin><ModifierMax>10</ModifierMax><DurationDaysMin>2</DurationDaysMin><DurationDaysMax>2</DurationDaysMax></GameDBWorldEvent>"
            + "<GameDBNotification ID=\"NOTIF_GLOBAL_EVENT\"><TextLocID>NOTIF_GLOBAL_EVENT</TextLocID><DefaultMessageLevel>LOG</DefaultMessageLevel><DefaultColorRef>NOTIF_COLOR_DEFAULT</DefaultColorRef></GameDBNotification></Database>");

        // The title's new game, the sandbox tab, Start.
        Player.RegisterScenes();
        EngineLoop.LoadScene("title_screen");
        EngineLoop.RunFrame();
        TitleScreenMenuController menu = (TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0];
        menu.m_newGameButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        TitleScreenNewGameController chooser = menu.m_newGameScreen.GetComponent<TitleScreenNewGameController>();
        chooser.m_sandboxButton.GetComponent<Button>().onClick.Invoke();
        SandboxTests.StartAndLoad(chooser);
        Assert.True(WorldEventManager.Instance.m_state.m_globalEvent == null);

        DayTime.Instance.m_persistentData.m_currentTimeHours = 23.5;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => DayTime.Instance.GetDay() == 2, 400));
        EngineLoop.RunFrames(2);
        Assert.Equal("WORLD_EVENT_INSURANCE", WorldEventManager.Instance.m_state.m_globalEvent.Entry.DatabaseID.ToString());
        Assert.Equal(2, WorldEventManager.Instance.m_state.m_daysLeft);
        Assert.Equal(10, WorldEventManager.Instance.GetInsurancePaymentModifier());
        SandboxTests.ExitToMenu();
    }
}
