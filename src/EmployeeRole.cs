/// <summary>
/// Role bits of an employee's allowed-roles mask (EmployeeComponent.SetAllowedRole), the same bits
/// the GameDBEmployeeRole records carry in FlagBit.
/// </summary>
[System.Flags]
public enum EmployeeRole : uint
{
    Doctor = 1u << 0,
    Nurse_Trauma = 1u << 1,
}
