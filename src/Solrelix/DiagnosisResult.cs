namespace Solrelix
{
    /// <summary>
    /// Result of a diagnosis attempt; NONE is 0 and the default.
    /// </summary>
    public enum DiagnosisResult
    {
        NONE,
        DIAGNOSED,
        COMPLICATED
    }
}
