namespace Solrelix
{
    /// <summary>
    /// Values run in lifecycle order, from disabled through finished.
    /// </summary>
    public enum PatientEventState
    {
        NONE,               // Event disabled.

        ACTIVE,

        HOSPITAL_FINISHED,  // Hospital part of the event has finished.

        EVENT_FINISHED,     // Event has finished.
    }
}
