namespace Solrelix
{
    /// <summary>
    /// Index of a need in MoodComponent.m_state.m_needs, in the order NeedsFactory creates them:
    /// hunger first for everyone, rest third for employees (patients have boredom there).
    /// </summary>
    public enum NeedType
    {
        HUNGER = 0,
        REST = 2,
    }
}
