/// <summary>
/// Two UI modes: Normal, which is 0 and the default, and Dialog.
/// </summary>
public enum UIState
{
    Normal,
    Dialog,
}
