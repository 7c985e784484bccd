/*
 * Objective to keep income at m_money for m_days days in a row, with the streak read from
 * Hospital.GetIcomeDaysInARow.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectiveMantainHighIncome : GlobalScriptObjective
    {
        public int m_money;
        public int m_days;

        public bool m_completed = false;

        public ObjectiveMantainHighIncome()
        {
        }

        public ObjectiveMantainHighIncome(int money, int days)
        {
            m_money = money;
            m_days = days;
        }

        public override bool IsCompleted()
        {
            int prestigeDaysInARow = Hospital.Instance.GetIcomeDaysInARow(m_money);

            // Once the goal is reached, m_completed stays true even if the streak later breaks.
            if (prestigeDaysInARow >= m_days)
                m_completed = true;

            return m_completed;
        }

        public override int GetProgressPercent()
        {
            // Neither latched nor capped: a streak of 2 out of 5 days gives 40, and 7 out of 5
            // gives 140.
            return 100 * (Hospital.Instance.GetIcomeDaysInARow(m_money)) / m_days;
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_MAINTAIN_HIGH_INCOME", new string[] { m_money.ToString(), m_days.ToString() });
        }
    }
}
