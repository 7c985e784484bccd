namespace Solrelix
{
    /// <summary>
    /// Whether a lying character is covered; UNCOVERED is 0 and the default.
    /// </summary>
    public enum LyingState
    {
        UNCOVERED,
        COVERED,
    }
}
