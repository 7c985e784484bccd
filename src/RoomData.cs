/*
 * Holds the scene objects that mark one room, namely a marker, a validation text and three icons,
 * and tears them all down in Destroy.
 */
using UnityEngine;

public class RoomData
{
    public RendererObject m_roomMarker;
    public GameObject m_validationText;

    public RendererObject m_roomIcon;
    public RendererObject m_roomIconEmployees;
    public RendererObject m_roomIconEquipment;

    public Vector3 m_textPosition;
    public Vector2 m_textSize;

    /// <summary>
    /// The marker and the text are null-checked and cleared afterwards; the three icons are
    /// destroyed, but their references stay set.
    /// </summary>
    public void Destroy()
    {
        if (m_roomMarker != null)
        {
            m_roomMarker.Destroy();
        }
        if (m_validationText != null)
        {
            GameObjectManager.DestroyGameObject(m_validationText);
        }
        m_roomMarker = null;
        m_validationText = null;

        m_roomIcon.Destroy();
        m_roomIconEmployees.Destroy();
        m_roomIconEquipment.Destroy();
    }
}
