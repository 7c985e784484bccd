/*
 * Objective that passes when the hospital's hospitalization count reaches the needed total minus
 * the functional count. IsCompleted and GetProgressPercent both call
 * Hospital.CheckDepartmentHospitalization with m_fucntionalHospitalization on every call, so the
 * result is not latched and can fall back.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectiveCompleteHospitalization : GlobalScriptObjective
    {
        public int m_fucntionalHospitalization;
        public int m_neededHospitalization;
        public int m_hospitalizationPercentage;

        public ObjectiveCompleteHospitalization ()
		{
		}

		public ObjectiveCompleteHospitalization(int functionalHospitalization, int neededHospitalization)
        {
            m_fucntionalHospitalization = functionalHospitalization;
            m_neededHospitalization = neededHospitalization;
        }

        public override bool IsCompleted()
        {
            int nHospitalization = Hospital.Instance.CheckDepartmentHospitalization(m_fucntionalHospitalization);

            // With a functional count of 2 and a needed count of 5, the target is 3, so a returned
            // count of 3 or more completes the objective.
            return nHospitalization >= (m_neededHospitalization - m_fucntionalHospitalization);
        }

        public override int GetProgressPercent()
        {
            // Results are clamped to the 0 to 100 range; a zero target counts as complete.
            int nTarget = m_neededHospitalization - m_fucntionalHospitalization;
            if(nTarget == 0)
            {
                m_hospitalizationPercentage = 100;
                return 100;
            }
            // Integer division: 1 out of a target of 3 gives 33. The field keeps the unclamped
            // value, such as 150, while the value returned below is capped at 100.
            m_hospitalizationPercentage = 100 * Hospital.Instance.CheckDepartmentHospitalization(m_fucntionalHospitalization) / nTarget;

            if(m_hospitalizationPercentage < 0)
            {
                return 0;
            }
            else if(m_hospitalizationPercentage > 100)
            {
                return 100;
            }
            else
            {
                return m_hospitalizationPercentage;
            }
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_COMPLETE_HOSPITALIZATION");
        }
    }
}
