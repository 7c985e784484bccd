/*
 * Per-department counts of workspaces and cleaning carts, held as a struct so copies are
 * independent and a default instance holds all zeros.
 */
namespace Solrelix
{
    public struct DepartmentWorkspaceStatistics
    {
        public int m_receptionWorkspaceCount;
        public int m_outpatientOfficeCount;
        public int m_onCallWorkspaceCount;
        public int m_nursesStationWorkspaceCount;
        public int m_statlabWorkspaceCount;
        public int m_xrayWorkspaceCount;
        public int m_cleaningCartCount;
    }
}
