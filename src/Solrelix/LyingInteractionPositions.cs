namespace Solrelix
{
    /// <summary>
    /// Places around a lying character, including both collapse sides and the head; LEFT is 0 and
    /// the default.
    /// </summary>
    public enum LyingInteractionPositions
    {
        LEFT,
        LEFT_BOTTOM,
        LEFT_TOP,
        RIGHT,
        RIGHT_BOTTOM,
        RIGHT_TOP,
        COLLAPSED_LEFT,
        COLLAPSE_RIGHT,
        HEAD,
    }
}
