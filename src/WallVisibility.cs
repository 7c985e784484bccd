/// <summary>
/// How walls are shown; CROSS_SECTION_AUTO is 0 and the default.
/// </summary>
public enum WallVisibility
{
    CROSS_SECTION_AUTO,
    CROSS_SECTION_ALWAYS,
    FULLY_VISIBLE,
}
