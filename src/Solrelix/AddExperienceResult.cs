/*
 * Outcome of adding experience: NONE, which is 0 and the default, or LEVEL_UP.
 */
namespace Solrelix
{
    public enum AddExperienceResult
    {
        NONE,
        LEVEL_UP,
    }
}
