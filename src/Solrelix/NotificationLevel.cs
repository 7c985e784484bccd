namespace Solrelix
{
    /// <summary>
    /// NOT_SET is 0, the default, and separate from NONE, so an unset level stays distinct from an
    /// explicit none.
    /// </summary>
    public enum NotificationLevel
    {
        NOT_SET,
        NONE,
        LOG,
        POPUP,
    }
}
