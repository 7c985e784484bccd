namespace Solrelix
{
    /// <summary>
    /// Whether the game runs or is paused, and if paused whether by a popup; GAME_RUNNING is the
    /// default.
    /// </summary>
    public enum NotificationPauseState
    {
        GAME_RUNNING,
        GAME_PAUSED,
        GAME_PAUSED_BY_POPUP,
    }
}
