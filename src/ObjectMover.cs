using System.Collections.Generic;
using GLib;
using Solrelix;

/// <summary>
/// An object that sat in the attachment slot of a moved object (or of one part of a moved
/// composite object) and moves with it. The object is off the floor while it is carried.
/// </summary>
public class MovedAttachment
{
	public TileObject m_attachmentObject;
	/// <summary>
	/// Its facing on the floor (floor coordinates) when it was picked up.
	/// </summary>
	public Direction m_originalOrientation;
}

/// <summary>
/// Moving placed things in the map editor. Picking up takes an object, a composite object or a
/// block of the floor (a prefab) off the floor and keeps it as the thing being moved, with where
/// and how it stood, so cancelling puts it back. Placing is done by the editor, which builds the
/// thing anew at the mouse from its database type and then tells the mover it has been placed.
/// </summary>
public class ObjectMover
{
	public TileObject m_movedObject;
	public CompositeObject m_movedCompositeObject;
	public Prefab m_movedPrefab;

	/// <summary>
	/// For a moved object: one entry for its attachment (m_attachmentObject null when it had none).
	/// For a moved composite object: one entry per part, in part order.
	/// </summary>
	public List<MovedAttachment> m_attachments;

	/// <summary>
	/// Facing of the moved object, or of the first part of the moved composite object, on the
	/// floor when it was picked up.
	/// </summary>
	public Direction m_originalOrientation;

	private Floor m_floor;
	private Prefab m_originalPrefab;
	private Vector2i m_originalPrefabPosition;

	public ObjectMover()
	{
		m_attachments = new List<MovedAttachment>();
	}

	/// <summary>
	/// Takes the object, and the object attached to it, off the floor.
	/// </summary>
	public void PickUpObject(TileObject tileObject, Floor floor)
	{
		ResetAttachments();

		m_movedObject = tileObject;
		m_movedCompositeObject = null;
		m_floor = floor;
		m_originalOrientation = tileObject.Orientation;

		TileObject attachment = tileObject.m_state.m_attachment.GetEntity();
		m_attachments.Add(new MovedAttachment
		{
			m_attachmentObject = attachment,
			m_originalOrientation = attachment != null ? attachment.Orientation : Direction.None
		});

		// The attachment goes first, while it is still linked to the object it sits on.
		if (attachment != null)
		{
			floor.RemoveObject(attachment.m_state.m_position, false, false, attachment);
		}
		floor.RemoveObject(tileObject.m_state.m_position, false, false, tileObject);
	}

	/// <summary>
	/// Takes the composite object, with the objects attached to its parts, off the floor, without
	/// refund. Attachments that are parts of the composite itself come back with it and are not
	/// carried separately.
	/// </summary>
	public void PickUpCompositeObject(CompositeObject compositeObject, Floor floor)
	{
		ResetAttachments();

		m_movedCompositeObject = compositeObject;
		m_movedObject = null;
		m_floor = floor;
		m_originalOrientation = compositeObject.m_compositeObjectPersistentData.m_parts[0].GetEntity().Orientation;

		foreach (EntityIDPointer<TileObject> part in compositeObject.m_compositeObjectPersistentData.m_parts)
		{
			TileObject attachment = part.GetEntity().m_state.m_attachment.GetEntity();
			if (attachment != null && attachment.m_state.m_compositeParent.GetEntity() == compositeObject)
			{
				attachment = null;
			}

			m_attachments.Add(new MovedAttachment
			{
				m_attachmentObject = attachment,
				m_originalOrientation = attachment != null ? attachment.Orientation : Direction.None
			});
		}

		// Clears everything on the part tiles, the attachments included.
		floor.RemoveCompositeObject(compositeObject);
	}

	/// <summary>
	/// Takes a captured block as the thing being moved. The editor clears the block from the floor
	/// itself. position is the block's corner in floor coordinates.
	/// </summary>
	public void PickUpPrefab(Prefab prefab, Floor floor, Vector2i position)
	{
		m_movedPrefab = prefab;
		m_originalPrefab = prefab;
		m_floor = floor;
		m_originalPrefabPosition = position;
	}

	public void RotatePrefab()
	{
		m_movedPrefab = m_movedPrefab.Rotate90CW();
	}

	public void OnObjectPlaced()
	{
		m_movedObject = null;
		m_floor = null;
	}

	public void OnCompositeObjectPlaced()
	{
		m_movedCompositeObject = null;
		m_floor = null;
	}

	public void OnPrefabPlaced()
	{
		m_movedPrefab = null;
		m_originalPrefab = null;
		m_floor = null;
	}

	public void ResetAttachments()
	{
		m_attachments.Clear();
	}

	/// <summary>
	/// Puts the moved object or composite object, and what was attached to it, back where it
	/// stood, facing as it did.
	/// </summary>
	public void CancelMoveObject()
	{
		if (m_movedObject != null)
		{
			m_floor.AddObject(m_movedObject.m_state.m_gameDBObject.Entry, m_movedObject.m_state.m_position, m_originalOrientation, m_movedObject.m_state.m_materialColor, m_movedObject.m_state.m_department.GetEntity(), true);
		}
		else if (m_movedCompositeObject != null)
		{
			CompositeObjectPersistentData compositeObjectPersistentData = m_movedCompositeObject.m_compositeObjectPersistentData;
			m_floor.AddCompositeObject(compositeObjectPersistentData.m_compositeObject.Entry, compositeObjectPersistentData.m_position, compositeObjectPersistentData.m_orientation, compositeObjectPersistentData.m_materialColor, null, false, true);
		}

		foreach (MovedAttachment attachment in m_attachments)
		{
			if (attachment.m_attachmentObject != null)
			{
				TileObject attachmentObject = attachment.m_attachmentObject;
				m_floor.AddObject(attachmentObject.m_state.m_gameDBObject.Entry, attachmentObject.m_state.m_position, attachment.m_originalOrientation, attachmentObject.m_state.m_materialColor, attachmentObject.m_state.m_department.GetEntity(), true);
			}
		}

		m_movedObject = null;
		m_movedCompositeObject = null;
		m_floor = null;
		ResetAttachments();
	}

	/// <summary>
	/// Puts the picked-up block back where it was taken from. It was captured in floor
	/// coordinates, which are the view coordinates of the NW camera, so it is pasted with the
	/// camera set to NW for the moment, as Floor does when it copies elevators.
	/// </summary>
	public void CancelMovePrefab()
	{
		if (m_originalPrefab != null)
		{
			Direction rotation = Hospital.Instance.m_state.m_rotation;
			Hospital.Instance.m_state.m_rotation = Direction.NW;
			m_originalPrefab.Instantiate(m_floor, m_originalPrefabPosition, Direction.NW, null, null);
			Hospital.Instance.m_state.m_rotation = rotation;
		}

		m_movedPrefab = null;
		m_originalPrefab = null;
		m_floor = null;
	}
}
