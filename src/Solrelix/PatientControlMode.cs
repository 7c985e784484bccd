namespace Solrelix
{
    /// <summary>
    /// Whether a patient is driven by AI or by the player; AI is 0 and the default.
    /// </summary>
    public enum PatientControlMode
    {
        AI,
        PlayerControl
    }
}
