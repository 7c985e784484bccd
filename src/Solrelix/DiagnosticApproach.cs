namespace Solrelix
{
    /// <summary>
    /// Choice of diagnostic approach; WAIT_TO_BE_CERTAIN is 0 and thus the default.
    /// </summary>
    public enum DiagnosticApproach
    {
        WAIT_TO_BE_CERTAIN,     
        RANDOM,
        AMBIGUOUS,
        INVESTIGATION,
        HIGH_LIKELIHOOD,
    }
}
