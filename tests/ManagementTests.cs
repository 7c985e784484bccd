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
        return tab(panel).GetComponent<T>();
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
        SandboxTests.ExitToMenu();
    }
}
