/// <summary>
/// Content of the animated character models.
/// </summary>
public static class AnimContentController
{
    /// <summary>
    /// Every part (slice) of a character model whose texture offset the game sets: head and face,
    /// body, arms, legs and the clothed variants of hips and calves.
    /// </summary>
    public static readonly string[] ALL_PART_TYPES = {
        "head_prop", "hair_back", "hair", "beard", "eyes", "glasses", "neck",
        "body", "hips", "hips_pants",
        "left_arm", "left_forearm", "left_hand", "right_arm", "right_forearm", "right_hand",
        "left_leg", "left_calf", "left_calf_pants", "left_foot",
        "right_leg", "right_calf", "right_calf_pants", "right_foot"
    };
}
