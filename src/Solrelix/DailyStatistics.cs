/*
 * Holds one day's counters for a department or the whole hospital (money, patient outcomes,
 * satisfaction, reputation modifiers) and turns them into derived values. Callers fill the raw
 * fields, then Calculate derives running profit, the treated percentage and either total profit
 * (no department type) or a clamped 0–1 reputation (with one). MergeFrom adds another record's
 * clinic, budget and event counters into this one and recalculates it as the department-less case,
 * so it serves for summing several days. The three string methods format the values as debug text,
 * a localized patient summary and a one-line form.
 */
using GLib;
using System;
using System.Text;
using System.ComponentModel;
using UnityEngine;

namespace Solrelix
{
public class DailyStatistics
{
	[DefaultValue(0)] public int m_incomeClinic;
	[DefaultValue(0)] public int m_incomeHospitalization;
	[DefaultValue(0)] public int m_incomeFood;
	[DefaultValue(0)] public int m_incomeEvents;
	[DefaultValue(0)] public int m_incomeObjectives;
	[DefaultValue(0)] public int m_expensesBuilding;
	[DefaultValue(0)] public int m_expensesAmbulance;
	[DefaultValue(0)] public int m_expensesInterest;
	[DefaultValue(0)] public int m_expensesPenalties;
	[DefaultValue(0)] public int m_expensesEvents;
	[DefaultValue(0)] public int m_expensesTraining;

	[DefaultValue(0)] public int m_wagesClinic;
	[DefaultValue(0)] public int m_wagesHospitalization;
	[DefaultValue(0)] public int m_runningProfit;
	[DefaultValue(0)] public int m_profit;

	[DefaultValue(0)] public int m_treatedPatients;
	[DefaultValue(0)] public int m_treatedAmbulancePatients;
	[DefaultValue(0)] public int m_untreatedPatients;
	[DefaultValue(0)] public int m_treatedPercentage;
	[DefaultValue(0)] public int m_incorrectlyDiagnosedPatients;
	[DefaultValue(0)] public int m_deadPatients;

	[DefaultValue(0.0f)] public float m_averageSatisfactionPatients;
	[DefaultValue(0.0f)] public float m_averageSatisfactionStaff;

	[DefaultValue(0)] public int m_reputationModifierPatients;
	[DefaultValue(0)] public int m_reputationModifierStaff;
	[DefaultValue(0)] public int m_reputationModifierTreatedRate;
	[DefaultValue(0)] public int m_reputationModifierDead;
	[DefaultValue(0)] public int m_reputationModifierEvents;
	[DefaultValue(0)] public int m_reputationModifierBudget;

	// stats
	[DefaultValue(0)] public int m_stabilizations;
	[DefaultValue(0)] public int m_surgeries;
	[DefaultValue(0)] public int m_examinations;
	[DefaultValue(0)] public int m_treatments;

	[DefaultValue(0)] public int m_successfullEvents;
	[DefaultValue(0)] public int m_failedEvents;

	[DefaultValue(0)] public int m_clinicTreated;
	[DefaultValue(0)] public int m_clinicHospitalized;
	[DefaultValue(0)] public int m_sentToOtherDepartment;
	[DefaultValue(0)] public int m_clinicCollapsed;
	[DefaultValue(0)] public int m_clinicUntreated;

	[DefaultValue(0)] public int m_hospitalizationReleased;
	[DefaultValue(0)] public int m_hospitalizationCollapsed;
	[DefaultValue(0)] public int m_hospitalizationUntreated;

    [DefaultValue(0)] public int m_treatedInternModePatients;
    [DefaultValue(0)] public int m_treatedResidentModePatients;
    [DefaultValue(0)] public int m_treatedHardCoreModePatients;

    [DefaultValue(0)] public int m_controlledDoctorPatients;
    [DefaultValue(0)] public int m_deadControlledPatients;

    [DefaultValue(0.0f)] public float m_averageTimeToSeeDoctor;
    [DefaultValue(0.0f)] public float m_averageTimeToSeeSpecialist;


    [DefaultValue(0.0f)] public float m_reputation;

	public int m_day;

	public DailyStatistics()
	{
	}

	public DailyStatistics(int day)
	{
		m_day = day;
	}




	/// <summary>
	/// Derives values from the raw counters. A null departmentType selects the budget path, which
	/// sets m_profit and leaves reputation alone; a non-null one selects the reputation path and
	/// leaves m_profit alone. previousStatistics is read only for the death modifier and may be
	/// null.
	/// </summary>
	public void Calculate(GameDBDepartment departmentType, DailyStatistics previousStatistics)
	{
		// Running profit counts only clinic, hospitalization and food income less the two wage
		// totals, e.g. 500 + 300 + 50 - 200 - 150 = 500.
		m_runningProfit = m_incomeClinic + m_incomeHospitalization + m_incomeFood - m_wagesClinic - m_wagesHospitalization;
        if (departmentType == null)
        {
            // Total profit takes the running profit and adds event and objective income, then
            // subtracts building, ambulance, event, training, interest and penalty costs.
            m_profit = m_runningProfit - m_expensesBuilding - m_expensesAmbulance + m_incomeEvents - m_expensesEvents- m_expensesTraining + m_incomeObjectives - m_expensesInterest - m_expensesPenalties;
        }

		// Left unchanged when no patients were counted; otherwise integer division truncates, e.g.
		// 7 treated and 2 untreated give 700 / 9 = 77.
		if (m_treatedPatients + m_untreatedPatients > 0) {
			m_treatedPercentage = m_treatedPatients + m_untreatedPatients == 0 ? 0 :  ( (m_treatedPatients * 100) / (m_treatedPatients + m_untreatedPatients));
		}

		if (departmentType != null)
		{
			// Reputation restarts at a neutral 0.5 on each call and is rebuilt from the modifiers
			// below; the treated-rate modifier is fixed at 0.
			m_reputation = 0.5f;
			m_reputationModifierTreatedRate = 0;
			// NaN must be tested first: every comparison with NaN is false, so it would otherwise
			// fall through to +2. Bands: below 0.4 gives -2, 0.4 to 0.5 gives -1, 0.5 to 0.7 gives
			// 0, 0.7 to 0.8 gives +1, 0.8 and above gives +2.
			if(Single.IsNaN(m_averageSatisfactionPatients)) {
				m_reputationModifierPatients = 0;
			} else if(m_averageSatisfactionPatients < 0.4f) {
				m_reputationModifierPatients = -2;
			} else if(m_averageSatisfactionPatients < 0.5f) {
				m_reputationModifierPatients = -1;
			} else if(m_averageSatisfactionPatients < 0.7f) {
				m_reputationModifierPatients = 0;
			} else if(m_averageSatisfactionPatients < 0.8f) {
				m_reputationModifierPatients = 1;
			} else {
				m_reputationModifierPatients = +2;
			}
			// Same bands and NaN handling as for patient satisfaction.
			if (Single.IsNaN (m_averageSatisfactionStaff)) {
				m_reputationModifierStaff = 0;
			} else if (m_averageSatisfactionStaff < 0.4f) {
				m_reputationModifierStaff = -2;
			} else if (m_averageSatisfactionStaff < 0.5f) {
				m_reputationModifierStaff = -1;
			} else if (m_averageSatisfactionStaff < 0.7f) {
				m_reputationModifierStaff = 0;
			} else if (m_averageSatisfactionStaff < 0.8f) {
				m_reputationModifierStaff = 1;
			} else {
				m_reputationModifierStaff = +2;
			}

            // The death modifier needs a previous day to compare with and a department that has a
            // clinic; otherwise it is 0.
            if (previousStatistics != null && !departmentType.NoClinic)
			{
                // Two death-free days in a row give +2, a death-free day after a day with deaths
                // gives +1, and any death today gives -2.
                if (m_deadPatients == 0 && previousStatistics.m_deadPatients == 0)
				{
					m_reputationModifierDead = 2;
				}
                else if (m_deadPatients == 0)
				{
					m_reputationModifierDead = 1;
				}
				else if (m_deadPatients == 1)
				{
					m_reputationModifierDead = -2;
				}
				else
				{
					m_reputationModifierDead = -2;
				}
			}
			else
			{
				m_reputationModifierDead = 0;
			}

			// Each modifier is scaled by a fixed step and the department's prestige weight. With
			// all weights 1, patients +1, staff -2 and dead +2: 0.5 + 0.1 - 0.4 + 0.2 = 0.4.
			m_reputation = m_reputation + (m_reputationModifierPatients * 0.1f * departmentType.PrestigeModifierPatients);
            m_reputation = m_reputation + (m_reputationModifierStaff * 0.2f * departmentType.PrestigeModifierStaff);
            // Both the modifier and the 0.0f factor are zero, so this term adds nothing.
            m_reputation = m_reputation + (m_reputationModifierTreatedRate * 0.0f * departmentType.PrestigeModifierTreated);
            m_reputation = m_reputation + (m_reputationModifierDead * 0.1f * departmentType.PrestigeModifierDead);

			// Clamping keeps reputation in 0–1; with all weights 1 and every modifier at +2 the
			// sum is 0.5 + 0.2 + 0.4 + 0.2 = 1.3, which becomes 1.0.
			m_reputation = Mathf.Clamp(m_reputation, 0.0f, 1.0f);
		}
	}

	public override string ToString()
	{
		// Debug text with fixed English labels; it prints m_profit, which only the department-less
		// path of Calculate sets.
		string retVal = "Treated " + m_treatedPatients + " (" + m_treatedPercentage + "%)" + ", untreated " + m_untreatedPatients + ", wrongly diagnosed " + m_incorrectlyDiagnosedPatients +
			            "\nIncome clinic " + m_incomeClinic + "\nIncome hospitalization " + m_incomeHospitalization + ", income food " +
						m_incomeFood + ", wages clinic " + m_wagesClinic + ", wages hospitalization " + m_wagesHospitalization + ", profit " + m_profit + "\n, ";
		retVal = retVal + "prestige " + m_reputation;
		retVal = retVal + "\n";
		return retVal;
	}

    public string ToStringNoBudget()
    {
        StringBuilder sb = new StringBuilder();
        // Labels are looked up in the string table by key, so this form is localized; it leaves
        // out every money field.
        sb.Append(StringTable.GetInstance().GetLocalizedText("TREATED"));
        sb.Append(": ");sb.Append(m_treatedPatients);sb.Append(" (");sb.Append(m_treatedPercentage);sb.Append("%)");sb.Append("\n");
        sb.Append(StringTable.GetInstance().GetLocalizedText("UNTREATED"));
        sb.Append(": ");sb.Append(m_untreatedPatients);sb.Append("\n");
        sb.Append(StringTable.GetInstance().GetLocalizedText("WRONGLY_DIAGNOSED"));
        sb.Append(": ");sb.Append(m_incorrectlyDiagnosedPatients);sb.Append("\n");
        sb.Append(StringTable.GetInstance().GetLocalizedText("DEAD_PATIENTS"));
        sb.Append(": ");sb.Append(m_deadPatients);sb.Append("\n");
	    return sb.ToString();
    }

	public string ToStringShort()
	{
		// Fixed marker text surrounds the profit and the treated-over-total count, e.g. profit
		// 1200 with 8 treated and 2 untreated gives $ 1200 | 8/10.
		return "[T] | week | $ " + m_profit + " | " + m_treatedPatients + "/" + (m_treatedPatients + m_untreatedPatients) + 
				" | ***** | [!]";
	}

	/// <summary>
	/// Expenses, event and objective income, satisfaction and reputation fields are not merged, so
	/// the closing Calculate(null, null) computes m_profit with this object's own expense values
	/// alongside the summed income and wages.
	/// </summary>
	public void MergeFrom(DailyStatistics dailyStatistics)
	{
		// Clinic
		m_treatedPatients += dailyStatistics.m_treatedPatients;
        m_treatedInternModePatients += dailyStatistics.m_treatedInternModePatients;
        m_treatedResidentModePatients += dailyStatistics.m_treatedResidentModePatients;
        m_treatedHardCoreModePatients += dailyStatistics.m_treatedHardCoreModePatients;

        m_controlledDoctorPatients += dailyStatistics.m_controlledDoctorPatients;
        m_deadControlledPatients += dailyStatistics.m_deadControlledPatients;

        m_treatedAmbulancePatients += dailyStatistics.m_treatedAmbulancePatients;
        m_untreatedPatients += dailyStatistics.m_untreatedPatients;
		// The summed percentage survives only when the merged totals are zero; otherwise the
		// closing Calculate replaces it with the percentage of the summed counts.
		m_treatedPercentage += dailyStatistics.m_treatedPercentage;
		m_incorrectlyDiagnosedPatients += dailyStatistics.m_incorrectlyDiagnosedPatients;
		m_deadPatients += dailyStatistics.m_deadPatients;

		// Budget
		m_incomeClinic += dailyStatistics.m_incomeClinic;
		m_incomeHospitalization += dailyStatistics.m_incomeHospitalization;
		m_incomeFood += dailyStatistics.m_incomeFood;

		m_wagesClinic += dailyStatistics.m_wagesClinic;
		m_wagesHospitalization += dailyStatistics.m_wagesHospitalization;

		// Events
		m_successfullEvents += dailyStatistics.m_successfullEvents;
		m_failedEvents += dailyStatistics.m_failedEvents;

		// Recalculate
		Calculate(null, null);
	}

	/// <summary>
	/// Maps a modifier from -2 to 2 onto a plus or minus marker string; 0 and any value outside
	/// that range give an empty string.
	/// </summary>
	public static string ValueToPluses(int value)
	{
		switch(value)
		{
		case 2 :
			return "+ +";
		case 1 :
			return "+";
		case 0 :
			return "";
		case -1 :
			return "-";
		case -2 :
			return "- -";
		}

		return "";
	}
}
}
