namespace Solrelix
{
    /// <summary>
    /// Visible only within its assembly: Reserved is 0 and the default, Unreserved is 1.
    /// </summary>
    internal enum ProcedureEvaluation
    {
        Reserved,
        Unreserved,
    }
}
