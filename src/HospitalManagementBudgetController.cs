/*
 * Drives the budget tab of the hospital management panel. Start builds one budget row per
 * department and wires the day and loan buttons. Update then rebuilds the rows when the department
 * count changes, and redraws the loan and budget figures every frame. The selected day in m_day is
 * shared by the day buttons and UpdateBudgets, which clamps it between 1 and the current day and
 * reads either live or recorded statistics for it. All money texts are built as a dollar prefix
 * plus GetFormattedCost.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HospitalManagementBudgetController : MonoBehaviour
{
	public void Start()
	{
		this.UpdateDepartmentBudgetPanels();
		this.m_buttonPreviousDay.GetComponent<Button>().onClick.AddListener(delegate()
		{
			// Previous day stops at day 1.
			this.m_day--;
			if (this.m_day < 1)
			{
				this.m_day = 1;
			}
		});
		this.m_buttonNextDay.GetComponent<Button>().onClick.AddListener(delegate()
		{
			this.m_day++;
			// Next day stops at the current game day. UpdateBudgets clamps again each frame in
			// case the day changed.
			if (this.m_day > Solrelix.DayTime.Instance.GetDay())
			{
				this.m_day = Solrelix.DayTime.Instance.GetDay();
			}
		});
		this.m_buttonIncreaseLoan.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
		{
			// IncreaseLoan and DecreaseLoan report whether the change went through. A false result
			// only plays the forbidden sound.
			if (!Solrelix.Hospital.Instance.m_state.m_budget.IncreaseLoan())
			{
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
			}
		});
		this.m_buttonDecreaseLoan.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
		{
			if (!Solrelix.Hospital.Instance.m_state.m_budget.DecreaseLoan())
			{
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
			}
		});
	}

	public void Update()
	{
		if (Solrelix.Hospital.Instance.m_departments.Count != this.m_panels.Count)
		{
			// Rebuilding before UpdateBudgets keeps m_panels the same length as the department
			// list, which UpdateBudgets indexes in parallel.
			this.UpdateDepartmentBudgetPanels();
			HospitalManagementPanelController.Instance.UpdateSize();
		}
		this.UpdateLoans();
		this.UpdateBudgets();
	}

	private void UpdateLoans()
	{
		if (Solrelix.Hospital.Instance.m_state.m_budget.m_loan > 0)
		{
			// Interest is shown as one percent of the loan using integer division, e.g. a loan of
			// 25 000 shows -$250 and a loan of 150 shows -$1.
			this.m_textLoan.GetComponent<Text>().text = this.currency + this.GetFormattedCost(Solrelix.Hospital.Instance.m_state.m_budget.m_loan);
			this.m_textInterest.GetComponent<Text>().text = "-" + this.currency + this.GetFormattedCost(Solrelix.Hospital.Instance.m_state.m_budget.m_loan / 100);
		}
		else
		{
			this.m_textLoan.GetComponent<Text>().text = this.currency + this.GetFormattedCost(Solrelix.Hospital.Instance.m_state.m_budget.m_loan);
			this.m_textInterest.GetComponent<Text>().text = this.currency + this.GetFormattedCost(Solrelix.Hospital.Instance.m_state.m_budget.m_loan / 100);
		}
		// Both loan texts take the hazard color while any loan is outstanding, and stay white
		// otherwise.
		this.m_textLoan.GetComponent<Text>().color = ((Solrelix.Hospital.Instance.m_state.m_budget.m_loan > 0) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : Color.white);
		this.m_textInterest.GetComponent<Text>().color = ((Solrelix.Hospital.Instance.m_state.m_budget.m_loan > 0) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : Color.white);
	}

	public void UpdateDepartmentBudgetPanels()
	{
		foreach (GameObject panel in this.m_panels)
		{
			UnityEngine.Object.DestroyImmediate(panel);
		}
		this.m_panels.Clear();
		// rowSlot starts at 1, leaving one spacing slot above the first row for the header.
		int rowSlot = 1;
		foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
		{
			GameObject panel = UnityEngine.Object.Instantiate<GameObject>(this.m_prefabPanel);
			panel.transform.SetParent(base.transform);
			// Each row sits 90 units plus one spacing per slot down. With spacing S, the first
			// department is at -90 - S and the second at -90 - 2S.
			panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -90 - UISettings.Instance.HOSPITAL_MANAGEMENT_BUDGET_SPACING * rowSlot);
			panel.GetComponent<RectTransform>().localScale = Vector3.one;
			this.m_panels.Add(panel);
			// After three departments rowSlot is 4, which gives a height of 90 + 4S + 185.
			rowSlot++;
		}
		// Height adds 185 below the rows; rowSlot is already one past the last row here.
		base.GetComponent<RectTransform>().sizeDelta = new Vector2(base.GetComponent<RectTransform>().sizeDelta.x, 90 + UISettings.Instance.HOSPITAL_MANAGEMENT_BUDGET_SPACING * rowSlot + 185);
	}

	public void UpdateBudgets()
	{
		int departmentIndex = 0;
		// When the active department has no recorded statistics, the view snaps back to the
		// current day and overrides any selection.
		if (Solrelix.Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_statistics.Count == 0)
		{
			this.m_day = Solrelix.DayTime.Instance.GetDay();
		}
		// The two checks clamp m_day into the range 1 to today. If the game day were 0, the result
		// would still be 1.
		if (this.m_day >= Solrelix.DayTime.Instance.GetDay())
		{
			this.m_day = Solrelix.DayTime.Instance.GetDay();
		}
		if (this.m_day < 1)
		{
			this.m_day = 1;
		}
		// For the current day the header shows the localized today text. Otherwise it shows the
		// period label, the day number and a suffix.
		this.m_todayYesterdayText.GetComponentInChildren<Text>().text = ((this.m_day != Solrelix.DayTime.Instance.GetDay()) ? (StringTable.GetInstance().GetLocalizedText("STATISTICS_PERIOD_DAY", new string[0]) + " " + this.m_day + StringTable.GetInstance().GetLocalizedText("DAY_SUFFIX", new string[0])) : StringTable.GetInstance().GetLocalizedText("TODAY", new string[0]));
		using (List<Solrelix.Department>.Enumerator enumerator = Solrelix.Hospital.Instance.m_departments.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Solrelix.Department department = enumerator.Current;
				GameDBDepartment departmentType = department.GetDepartmentType();
				// Panels are matched to departments by position, so the department order must not
				// change without a rebuild.
				HospitalManagementDepartmentBudget budgetPanel = this.m_panels[departmentIndex].GetComponent<HospitalManagementDepartmentBudget>();
				Solrelix.DailyStatistics computedStatistics = department.GetComputedStatistics(this.m_day);
				// A department type with a custom big icon uses that asset's id; otherwise it uses
				// its default icon id.
				if (departmentType.CustomIcon_0_BigAssetRef != null)
				{
					budgetPanel.m_icon.GetComponent<IconController>().SetIcon(departmentType.CustomIcon_0_BigAssetRef.XmlID);
				}
				else
				{
					budgetPanel.m_icon.GetComponent<IconController>().SetIcon(departmentType.IconID);
				}
				// Zero clinic or hospitalization figures show a dash instead of $0.
				budgetPanel.m_textIncomePatientsClinic.GetComponent<Text>().text = ((computedStatistics.m_incomeClinic != 0) ? (this.currency + this.GetFormattedCost(computedStatistics.m_incomeClinic)) : "-");
				budgetPanel.m_textIncomePatientsClinic.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_GREEN;
				budgetPanel.m_textIncomePatientsHospitalization.GetComponent<Text>().text = ((computedStatistics.m_incomeHospitalization != 0) ? (this.currency + this.GetFormattedCost(computedStatistics.m_incomeHospitalization)) : "-");
				budgetPanel.m_textIncomePatientsHospitalization.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_GREEN;
				budgetPanel.m_textIncomeOther.GetComponent<Text>().text = this.currency + this.GetFormattedCost(computedStatistics.m_incomeFood);
				budgetPanel.m_textWagesClinic.GetComponent<Text>().text = ((computedStatistics.m_wagesClinic != 0) ? (this.currency + this.GetFormattedCost(computedStatistics.m_wagesClinic)) : "-");
				budgetPanel.m_textWagesClinic.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;
				budgetPanel.m_textWagesHospitalization.GetComponent<Text>().text = ((computedStatistics.m_wagesHospitalization != 0) ? (this.currency + this.GetFormattedCost(computedStatistics.m_wagesHospitalization)) : "-");
				budgetPanel.m_textWagesHospitalization.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;
				// The department total leaves out food income, e.g. a running profit of 500 with
				// 120 food income shows $380. A running profit of zero shows a dash.
				budgetPanel.m_textTotal.GetComponent<Text>().text = ((computedStatistics.m_runningProfit != 0) ? (this.currency + this.GetFormattedCost(computedStatistics.m_runningProfit - computedStatistics.m_incomeFood)) : "-");
				// Radiology and departments without a clinic always show their total in yellow,
				// not in the profit or loss color.
				if (departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") || departmentType.NoClinic)
				{
					budgetPanel.m_textTotal.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_YELLOW;
				}
				else
				{
					budgetPanel.m_textTotal.GetComponent<Text>().color = ((computedStatistics.m_runningProfit < 0) ? UISettings.Instance.COLOR_BUDGET_RED : UISettings.Instance.COLOR_BUDGET_GREEN);
				}
				departmentIndex++;
			}
		}
		// The current day reads live statistics. A past day reads history entry m_day - 1 (day 1
		// is entry 0), or an empty DailyStatistics if the history is not that long.
		Solrelix.DailyStatistics dailyStatistics = (this.m_day != Solrelix.DayTime.Instance.GetDay()) ? ((Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count <= this.m_day - 1) ? new Solrelix.DailyStatistics() : Solrelix.Hospital.Instance.m_state.m_statisticsHistory[this.m_day - 1]) : Solrelix.Hospital.Instance.m_state.m_dailyStatistics;
		this.m_textIncomePatientsClinic.GetComponent<Text>().text = this.currency + this.GetFormattedCost(dailyStatistics.m_incomeClinic);
		this.m_textIncomePatientsClinic.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_GREEN;
		this.m_textIncomePatientsHospitalization.GetComponent<Text>().text = this.currency + this.GetFormattedCost(dailyStatistics.m_incomeHospitalization);
		this.m_textIncomePatientsHospitalization.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_GREEN;
		// Wage values are negated in the hospital totals so they display as negative amounts.
		this.m_textWagesClinic.GetComponent<Text>().text = this.currency + this.GetFormattedCost(-dailyStatistics.m_wagesClinic);
		this.m_textWagesClinic.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;
		this.m_textWagesHospitalization.GetComponent<Text>().text = this.currency + this.GetFormattedCost(-dailyStatistics.m_wagesHospitalization);
		this.m_textWagesHospitalization.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;
		int runningProfit = dailyStatistics.m_runningProfit;
		this.m_textTotal.GetComponent<Text>().text = this.currency + this.GetFormattedCost(runningProfit - dailyStatistics.m_incomeFood);
		this.m_textTotal.GetComponent<Text>().color = ((runningProfit < 0) ? UISettings.Instance.COLOR_BUDGET_RED : UISettings.Instance.COLOR_BUDGET_GREEN);
		this.m_textBuilding.GetComponent<Text>().text = this.currency + this.GetFormattedCost(-dailyStatistics.m_expensesBuilding);
		this.m_textBuilding.GetComponent<Text>().color = ((dailyStatistics.m_expensesBuilding > 0) ? UISettings.Instance.COLOR_BUDGET_RED : UISettings.Instance.COLOR_BUDGET_GREEN);
		this.m_textAmbulances.GetComponent<Text>().text = this.currency + this.GetFormattedCost(dailyStatistics.m_expensesAmbulance);
		this.m_textAmbulances.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;
		this.m_textEvents.GetComponent<Text>().text = this.currency + this.GetFormattedCost(dailyStatistics.m_incomeEvents - dailyStatistics.m_expensesEvents);
		this.m_textEvents.GetComponent<Text>().color = ((dailyStatistics.m_incomeEvents >= dailyStatistics.m_expensesEvents) ? UISettings.Instance.COLOR_BUDGET_GREEN : UISettings.Instance.COLOR_BUDGET_RED);
		// Other sums food and objective income minus interest, penalties and training, e.g. 100 +
		// 50 - 30 - 0 - 20 = 100, which shows in green.
		int otherTotal = dailyStatistics.m_incomeFood + dailyStatistics.m_incomeObjectives - dailyStatistics.m_expensesInterest - dailyStatistics.m_expensesPenalties - dailyStatistics.m_expensesTraining;
		this.m_textOther.GetComponent<Text>().text = this.currency + this.GetFormattedCost(otherTotal);
		this.m_textOther.GetComponent<Text>().color = ((otherTotal >= 0) ? UISettings.Instance.COLOR_BUDGET_GREEN : UISettings.Instance.COLOR_BUDGET_RED);
		// The grand total uses the stored profit field directly; it is not the sum of the lines
		// above.
		int profit = dailyStatistics.m_profit;
		this.m_textTotalEverything.GetComponent<Text>().text = this.currency + this.GetFormattedCost(profit);
		this.m_textTotalEverything.GetComponent<Text>().color = ((profit < 0) ? UISettings.Instance.COLOR_BUDGET_RED : UISettings.Instance.COLOR_BUDGET_GREEN);
	}

	private string GetFormattedCost(int value)
	{
		// The format is a clone of the invariant one because the invariant culture's own
		// NumberFormatInfo is read-only. Thousands are grouped with a space, e.g. 1234567 becomes
		// 1 234 567 and -1500 becomes -1 500.
		this.m_numberFormatInfo.NumberGroupSeparator = " ";
		return value.ToString("#,0", this.m_numberFormatInfo);
	}

	public GameObject m_prefabPanel;

	public GameObject m_textLoan;

	public GameObject m_textInterest;

	public GameObject m_buttonIncreaseLoan;

	public GameObject m_buttonDecreaseLoan;

	public GameObject m_textIncomePatientsClinic;

	public GameObject m_textIncomePatientsHospitalization;

	public GameObject m_textIncomeOther;

	public GameObject m_textWagesClinic;

	public GameObject m_textWagesHospitalization;

	public GameObject m_textTotal;

	public GameObject m_textBuilding;

	public GameObject m_textEvents;

	public GameObject m_textAmbulances;

	public GameObject m_textOther;

	public GameObject m_textTotalEverything;

	public GameObject m_buttonPreviousDay;

	public GameObject m_buttonNextDay;

	public GameObject m_todayYesterdayText;

	/// <summary>
	/// The selected day for the budget view, counted from 1. The buttons and UpdateBudgets keep it
	/// between 1 and the current day.
	/// </summary>
	public int m_day;

	private string currency = "$";

	/// <summary>
	/// One budget row per department, in the same order as the department list.
	/// </summary>
	public List<GameObject> m_panels;

	private readonly NumberFormatInfo m_numberFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
}
