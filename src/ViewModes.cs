/// <summary>
/// View modes for the game, building, floor, logistics and doctor displays; GAME_WALLS is 0 and the
/// default.
/// </summary>
public enum ViewModes
{
    GAME_WALLS,
    GAME_NO_WALLS,
    BUILDING,
    BUILDING_FLOORS,
    LOGISTICS,
    DOCTOR_MODE,
}
