/*
 * Contract for objectives: a completion test, an integer progress value and display text.
 */
namespace Solrelix
{
    public abstract class GlobalScriptObjective
    {
        public abstract bool IsCompleted();
        public abstract int GetProgressPercent();
        public abstract string GetText();
    }
}
