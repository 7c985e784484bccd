using GLib;
using Solrelix;

/// <summary>
/// What ObjectRenderer works out for one tile object before building its quads: where it is drawn,
/// which textures face the camera and how it is scaled.
/// </summary>
public class ObjectData
{
    public TileObject m_tileObject;
    public float m_zOffset;
    public float m_zoomScale;
    /// <summary>
    /// Height added for an object sitting in a parent's attachment slot.
    /// </summary>
    public float m_attachmentOffsetY;
    public Vector2f m_attachedOffset;
    public Vector2f m_worldPosition;
    public Direction m_orientation;
    public bool m_highlighted;
    public int m_textureID;
    public int m_textureIDBack;
    /// <summary>
    /// Slot of the object on its tile, a TileObject.ObjectSide or Direction value as int.
    /// </summary>
    public int m_tileSide;

    /// <summary>
    /// The object type's scale; 1 when the database leaves it unset.
    /// </summary>
    public float GetScale()
    {
        return m_tileObject.m_state.m_gameDBObject.Entry.GetScale();
    }
}
