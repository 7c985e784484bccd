namespace Solrelix
{
    /// <summary>
    /// Rule applied when listing equipment; ONLY_FREE is 0 and the default.
    /// </summary>
    public enum EquipmentListRules
    {
        ONLY_FREE,
        ANY,
        IGNORE,
        ONLY_FREE_SAME_FLOOR,
        ONLY_FREE_SAME_FLOOR_PREFER_DPT,
    }
}
