namespace Solrelix
{
    /// <summary>
    /// Categories under which expenses are grouped; BUILDING is 0 and the default.
    /// </summary>
    public enum ExpenseCategory
    {
        BUILDING,
        HIRING_AGENCY,
        LOAN_INTEREST,
        AMBULANCES,
        PENALTIES,
        EVENTS,
        WAGES,
        TRAINING,
    }
}
