/*
 * Fills a statistics panel either for the whole hospital or for one department. UpdateData returns
 * early when no Hospital exists, uses the hospital view when department is null and the department
 * view otherwise. Both views write patient counts, a reputation star gauge and a money figure, and
 * each field shows its tooltip once its HoverTooltipDelay reports that the hover delay has passed.
 * The department view recalculates that department's statistics before showing them, and ShowMoney
 * prints either the hospital balance or the given statistics' profit depending on the mode.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class StatisticsPanelController : MonoBehaviour {

    public GameObject m_textMoney;

    public GameObject m_textCured;

    /// <summary>
    /// Optional: when this is null, the hospital view writes treated and untreated counts together
    /// into m_textCured instead of into separate fields.
    /// </summary>
    public GameObject m_textUncured;

    public GameObject m_textTotal;

    /// <summary>
    /// Optional: the staff count is written only when this is assigned.
    /// </summary>
    public GameObject m_textEmployees;

    public GameObject m_gaugeStars;

    public void UpdateData(Department department, StatisticsPanelControllerMode mode)
    {
        if (Hospital.Instance == null)
        {
            return;
        }

        if (department == null)
        {
            FillHospitalData();
        }
        else
        {
            FillDepartmentData(department, mode);
        }
    }

    private void FillHospitalData()
    {
        DailyStatistics todayStats = Hospital.Instance.m_state.m_dailyStatistics;
        // The hospital view does nothing until the database has loaded, since the employee limits
        // below are read from database entries.
        if (!Database.Instance.Loaded)
        {
            return;
        }

        // With a separate uncured field, m_textTotal is also filled, from the insurance manager's
        // count of spawned patients, so both fields must be assigned together.
        if (m_textUncured != null)
        {
            m_textCured.GetComponent<Text>().text = todayStats.m_treatedPatients.ToString();
            m_textUncured.GetComponent<Text>().text = todayStats.m_untreatedPatients.ToString();
            m_textTotal.GetComponent<Text>().text = InsuranceManager.Instance.GetSpawnedPatientCount().ToString();
            if (m_textCured.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_CURED_PATIENTS");
            }
        }
        else
        {
            m_textCured.GetComponent<Text>().text = todayStats.m_treatedPatients + " | " + todayStats.m_untreatedPatients;
            if (m_textCured.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_PATIENTS_CURED");
            }
        }

        if (m_textEmployees != null && Database.Instance.Loaded)
        {
            int currentEmployeeCount = Hospital.Instance.CountEmployees();
            // With the limit on, the text reads current over limit, for example 38/40, using the
            // extended limit entry when that setting is on; at or above the limit, such as 40/40,
            // it takes the hazard color.
            if (!SettingsManager.Instance.m_gameSettings.m_disabledEmployeeLimit.m_value)
            {
                int maxEmployeeCount = SettingsManager.Instance.m_gameSettings.m_extendedEmployeeLimit.m_value ? Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EMPLOYEE_LIMIT_EXTENDED").Value : Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EMPLOYEE_LIMIT").Value;
                string text = currentEmployeeCount + "/" + maxEmployeeCount;
                m_textEmployees.GetComponent<Text>().text = text;
                m_textEmployees.GetComponent<Text>().color = currentEmployeeCount >= maxEmployeeCount ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : Color.white;
            }
            else 
            {
                m_textEmployees.GetComponent<Text>().text = currentEmployeeCount + "/ ∞";
            }
            if (m_textEmployees.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_TOTAL_STAFF");
            }
        }

        // Reputation is scaled by 100 and truncated toward zero, so 0.873 fills the gauge to 87
        // out of 100.
        m_gaugeStars.GetComponentInChildren<GaugeIconsController>().SetValues((int)(Hospital.Instance.m_state.m_dailyStatistics.m_reputation * 100), 100);
        if (m_gaugeStars.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipPrestige>();
            tooltip.GetComponent<TooltipPrestige>().UpdateData(StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE"), 14, StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE_DESCRIPTION"), TextAnchor.UpperCenter);
        }

        // The hospital view always shows the balance, so the null statistics are never read.
        ShowMoney(null, StatisticsPanelControllerMode.BALANCE);
        if (m_textMoney.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_HOSPITAL_BUDGET_BALANCE");
        }
    }

    private void FillDepartmentData(Department department, StatisticsPanelControllerMode mode)
    {
        DailyStatistics todayStats = department.m_departmentPersistentData.m_todaysStatistics;
        // The previous day's record sits at index day - 2 of m_statistics, so on day 5 it is
        // m_statistics[3]; it is null on day 1 or earlier, or when the list has no more than day -
        // 2 entries.
        DailyStatistics previousDayStats = DayTime.Instance.GetDay() > 1 && department.m_departmentPersistentData.m_statistics.Count > 0 && department.m_departmentPersistentData.m_statistics.Count > DayTime.Instance.GetDay() - 2 ? department.m_departmentPersistentData.m_statistics[DayTime.Instance.GetDay() - 2] : null;
        
        // Fresh satisfaction averages are stored first, and Calculate then receives the department
        // type and the previous day's statistics, possibly null, so the text and gauge below show
        // values computed on this call.
        todayStats.m_averageSatisfactionStaff = department.GetAverageSatisfactionStaff();
        todayStats.m_averageSatisfactionPatients = department.GetAverageSatisfactionPatients();
        todayStats.Calculate(department.m_departmentPersistentData.m_departmentType.Entry, previousDayStats);

        string text = todayStats.m_treatedPatients + " | " + todayStats.m_untreatedPatients;
        m_textCured.GetComponent<Text>().text = text;
        if (m_textCured.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_PATIENTS_CURED");
        }

        // The same scaling as the hospital gauge is used: reputation times 100, truncated, out of
        // 100.
        m_gaugeStars.GetComponentInChildren<GaugeIconsController>().SetValues((int)(todayStats.m_reputation * 100), 100);
        if (m_gaugeStars.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipPrestigeDepartment>();
            tooltip.GetComponent<TooltipPrestigeDepartment>().UpdateData(StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE"), 14, StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE_DEPARTMENT_DESCRIPTION"), TextAnchor.UpperCenter);
        }

        // In PROFIT mode the profit comes from the statistics just recalculated; in BALANCE mode
        // the hospital balance is shown even for a department.
        ShowMoney(todayStats, mode);
        if (m_textMoney.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_HOSPITAL_BUDGET_BALANCE");
        }
    }

    private void ShowMoney(DailyStatistics statistics, StatisticsPanelControllerMode mode)
    {
        // statistics is read only in PROFIT mode; any mode other than BALANCE or PROFIT throws.
        switch (mode)
        {
            case StatisticsPanelControllerMode.BALANCE:
                //Copy NumberFormat instance to prevent setting static values
                NumberFormatInfo customFormatter = (NumberFormatInfo) System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone(); 
                customFormatter.NumberGroupSeparator = " "; // and set to some space-like character

                // With the space separator, 1234567 becomes "1 234 567" and -2500 becomes "-2
                // 500"; the "0" part prints 0 for a zero balance.
                string formattedBalance = Hospital.Instance.m_state.m_budget.m_currentBalance.ToString("#,0", customFormatter); //Format with given separator
            
                m_textMoney.GetComponent<Text>().text = "$" + formattedBalance;
                // A balance of zero or more is white, and only a negative balance turns red.
                m_textMoney.GetComponent<Text>().color = Hospital.Instance.m_state.m_budget.m_currentBalance >= 0 ? Color.white : UISettings.Instance.COLOR_BUDGET_RED;
                break;
            case StatisticsPanelControllerMode.PROFIT:
                // Profit is printed as is, with no grouping and no color change.
                m_textMoney.GetComponent<Text>().text = "$" + statistics.m_profit;
                break;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(mode), mode, null);
        }
        
    }
}
