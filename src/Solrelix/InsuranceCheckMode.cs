namespace Solrelix
{
    /// <summary>
    /// When insurance is checked; IMMEDIATE is 0 and the default.
    /// </summary>
    public enum InsuranceCheckMode
    {
        IMMEDIATE,
        DAY_START,
        DEPARTMENT_VALIDATION,
    }
}
