/// <summary>
/// Names of analytics events and of their data, in the "area.Name" form the other
/// AnalyticsManager.CreateEvent calls use.
/// </summary>
public static class AnalyticsData
{
    public static class AnEvent
    {
        public const string ModsLoaded = "game.ModsLoaded";
    }

    public static class AData
    {
        public const string ModCount = "game.ModCount";
    }
}
