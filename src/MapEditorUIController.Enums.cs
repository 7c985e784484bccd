using UnityEngine;

public partial class MapEditorUIController : MonoBehaviour
{
    /// <summary>
    /// How the mouse selects on the map: nothing, one tile, one tile with a facing arrow, one
    /// tile edge, a line of edges, a dragged rectangle, or the footprint of a composite object.
    /// </summary>
    public enum MouseSelectionMode
    {
        None,
        SingleTile,
        SingleTileArrow,
        Edge,
        LongEdge,
        Rectangle,
        Composite,
    }

    /// <summary>
    /// How an object stands to the equipment a room asks for (IsRequired); the object list shows
    /// the groups in this order.
    /// </summary>
    public enum ObjectFiltering
    {
        REQURED,
        OPTIONAL,
        IS_EQUIPMENT,
        OTHER,
    }

    /// <summary>
    /// Modifier key held while picking an object on a tile (GetObjectPickerModifier): none picks
    /// the usual top object, SHIFT prefers the center object, CTRL the attachment.
    /// </summary>
    public enum ObjectPickerModifier
    {
        None,
        CTRL,
        SHIFT,
    }
}
