/*
 * Objective that checks staff in a fixed department: doctors in the emergency department when the
 * type is CharacterDoctor, and lab specialists in the radiology department for any other type.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectiveHireEmployee : GlobalScriptObjective
    {
        public SolrelixTypes m_employeeType;

        public ObjectiveHireEmployee()
        {
        }

        public ObjectiveHireEmployee(SolrelixTypes employeeType)
        {
            m_employeeType = employeeType;
        }

        /// <summary>
        /// Recomputed on every call, with the department looked up by database key each time; one
        /// employee of the right kind is enough to complete it.
        /// </summary>
        public override bool IsCompleted()
        {
            // Check doctors or lab technicians in the hospital
            if (m_employeeType == SolrelixTypes.CharacterDoctor)
            {
                Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                return emergencyDepartment.m_departmentPersistentData.m_doctors.Count > 0;
            }
            else
            {
                Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"));
                return emergencyDepartment.m_departmentPersistentData.m_labSpecialists.Count > 0;
            }
        }

        public override int GetProgressPercent()
        {
            return IsCompleted() ? 100 : 0;
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_HIRE_EMPLOYEE");
        }
    }
}
