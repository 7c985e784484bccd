namespace Solrelix
{
    /// <summary>
    /// Fade progress states; IDLE is 0 and the default.
    /// </summary>
    public enum FadeState
    {
        IDLE,
        FADING_IN,
        FADING_OUT,
        FADED_OUT,
    }
}
