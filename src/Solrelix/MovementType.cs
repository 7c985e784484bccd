namespace Solrelix
{
    /// <summary>
    /// Walking or running; WALKING is 0 and the default.
    /// </summary>
    public enum MovementType
    {
        WALKING,
        RUNNING
    }
}
