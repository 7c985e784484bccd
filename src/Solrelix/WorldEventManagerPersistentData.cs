/*
 * Plain data with no behavior: a global event count, pointers to a world event and a department
 * type, a percent and a day count.
 */
namespace Solrelix
{
    public class WorldEventManagerPersistentData
    {
        public int m_totalGlobalEvents;

        public GameDBPointer<GameDBWorldEvent> m_globalEvent;

        public GameDBPointer<GameDBDepartment> m_departmentType;

        public int m_parameterPercent;

        public int m_daysLeft;
    }
}
