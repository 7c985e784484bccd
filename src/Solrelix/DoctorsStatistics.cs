namespace Solrelix
{
    /// <summary>
    /// Seven outcome counters for a doctor, held as a struct: copying it copies every count, and a
    /// default instance has all of them at zero.
    /// </summary>
    public struct DoctorsStatistics
    {
        public int m_treated;
        public int m_untreated;
        public int m_correctlyDiagnosed;
        public int m_misdiagnosed;
        public int m_dead;
        public int m_savedCollapses;
        public int m_surgeries;
    }
}
