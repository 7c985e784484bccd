namespace Solrelix
{
    /// <summary>
    /// Result of a movement step; NONE is 0 and the default.
    /// </summary>
    public enum MovementResult
    {
        NONE,
        NEXT_SEGMENT,
        DESTINATION,
        BLOCKED
    }
}
