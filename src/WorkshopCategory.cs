/// <summary>
/// Workshop category: NONE, which is 0 and the default, ADDON or SCENARIO.
/// </summary>
public enum WorkshopCategory
{
    NONE,
    ADDON,
    SCENARIO,
}
