namespace Solrelix
{
    /// <summary>
    /// Kind of change in a medical condition; None is 0 and the default.
    /// </summary>
    public enum MedicalConditionChange
    {
        None,
        SymptomActivated,
        Collapse,
        DeathTriggered
    }
}
