/// <summary>
/// Pairs a floor index with the render mode for that floor, NORMAL unless set.
/// </summary>
public class FloorRenderData
{
    public int m_floorIndex;
    public FloorRenderMode m_floorRenderMode = FloorRenderMode.NORMAL;
}
