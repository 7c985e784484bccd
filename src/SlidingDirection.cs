/// <summary>
/// Values of GameDBDoor.SlideDirection. A sliding door moves by its animation progress times this
/// value in tiles, so the sign gives the direction; NONE marks a hinged door.
/// </summary>
public static class SlidingDirection
{
    public const int SLIDING_DIRECTION_NONE = 0;
}
