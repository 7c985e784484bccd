/// <summary>
/// Icons of the user interface named by what they show.
/// </summary>
public class GuiInterface
{
    /// <summary>
    /// Icon indices (IconController/IconButtonController.SetIcon) of the training button of a
    /// skill: not trained (IconManager.ICON_UNCHECKED), training scheduled (IconManager.ICON_CHECKED)
    /// and can be sent to training now (IconManager.ICON_PLUS).
    /// </summary>
    public enum eIcon
    {
        NOT_TRAINED = 187,
        TRAINED = 186,
        PLAYING = 8,
    }
}
