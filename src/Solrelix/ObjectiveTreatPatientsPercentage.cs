/*
 * Objective that needs a treated-patient percentage to be met once a number of days has passed.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectiveTreatPatientsPercentage : GlobalScriptObjective
    {
        public int m_daysProgress;
        public int m_daysNeeded;
        public int m_percentageNeeded;

        public ObjectiveTreatPatientsPercentage()
        {
		}

		public ObjectiveTreatPatientsPercentage(int percentageNeeded, int daysNeeded)
        {
            m_daysNeeded = daysNeeded;
            m_percentageNeeded = percentageNeeded;
        }

        public override bool IsCompleted()
        {
            // Both parts must hold. With 75 percent needed over 3 days, day 4 with 80 percent
            // treated passes, while day 3 fails whatever the percentage.
            return (Hospital.Instance.m_state.m_dailyStatistics.m_treatedPercentage >= m_percentageNeeded) && DayTime.Instance.GetDay() > m_daysNeeded;
        }

        public override int GetProgressPercent()
        {
            // Progress counts elapsed days only and ignores the percentage: on day 2 with 4 days
            // needed it is 100 * 1 / 4 = 25, and on day 6 it is 125.
            m_daysProgress = 100 * (DayTime.Instance.GetDay() - 1) / m_daysNeeded;
            return m_daysProgress;
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_TREATED_PATIENTS_PERCENTAGE", new string[] { m_percentageNeeded.ToString(), m_daysNeeded.ToString() });
        }
    }
}
