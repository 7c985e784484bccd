/*
 * Objective to hold at least m_stars prestige for m_days days in a row, with the streak read from
 * Hospital.GetPrestigeDaysInARow.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectiveMantainPrestige : GlobalScriptObjective
    {
        public float m_stars;
        public int m_days;

        public bool m_completed = false;

        public ObjectiveMantainPrestige()
        {
        }

        public ObjectiveMantainPrestige(float stars, int days)
        {
            m_stars = stars;
            m_days = days;
        }

        public override bool IsCompleted()
        {
            int prestigeDaysInARow = Hospital.Instance.GetPrestigeDaysInARow(m_stars);

            // Once the goal is reached, m_completed stays true even if the streak later breaks.
            if (prestigeDaysInARow >= m_days)
                m_completed = true;

            return m_completed;
        }

        public override int GetProgressPercent()
        {
            // Neither latched nor capped: 3 out of 4 days gives 75, and 6 out of 4 gives 150.
            return 100 * (Hospital.Instance.GetPrestigeDaysInARow(m_stars)) / m_days;
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_MAINTAIN_PRESTIGE", new string[] { m_stars.ToString(), m_days.ToString() });
        }
    }
}
