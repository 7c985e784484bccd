/// <summary>
/// Named cells of the UI icon sheet (IconManager's 32x96 grid), for IconManager.GetIcon and
/// IconButtonController.SetIcon.
/// </summary>
public class GameIcons
{
    public enum Ids
    {
        /// <summary>
        /// The delete cross (IconManager.ICON_DELETE), shown on the menu button while the menu is
        /// open.
        /// </summary>
        UICLOSE = 37,
        /// <summary>
        /// The vertical three dots (IconManager.ICON_THREE_DOTS_VERTICAL).
        /// </summary>
        UIMENU = 107,
        /// <summary>
        /// The laboratory icon (IconManager.ICON_LAB).
        /// </summary>
        MICROSCOPE = 138,
    }
}
