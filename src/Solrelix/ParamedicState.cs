namespace Solrelix
{
    /// <summary>
    /// Paramedic states: Idle, which is 0 and the default, and three stretcher overrides.
    /// </summary>
    public enum ParamedicState
    {
        Idle,
         OverridenGoingToStretcher,
        OverridenMovingStretcher,
        OverridenReturningStretcher,
    }
}
