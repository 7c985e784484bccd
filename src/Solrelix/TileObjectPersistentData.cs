/*
 * Saved state of one tile object: its database object, grid position and facing, floor index,
 * pointers to related users, owners, attachments, parents and department, and wear, validity,
 * lighting, movement and fade values. Clone builds a new instance field by field. The
 * missing-requirements list goes through CollectionUtils.CloneList rather than being assigned
 * directly.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{

public class TileObjectPersistentData :
	System.ICloneable
{

	public GameDBPointer<GameDBObject> m_gameDBObject;
	public Vector2i m_position;
	public Direction m_orientation;
	public int m_floorIndex;
	/// <summary>
	/// Starts at -1, while m_floorIndex starts at 0.
	/// </summary>
	public int m_originalFloorIndex = -1;
	public EntityIDPointer<Entity> m_user;
	public EntityIDPointer<Entity> m_owner;
	public EntityIDPointer<Entity> m_workspaceOwnerDay;
	public EntityIDPointer<Entity> m_workspaceOwnerNight;
	public EntityIDPointer<TileObject> m_attachment;
	public EntityIDPointer<TileObject> m_attachmentParent;
	public EntityIDPointer<CompositeObject> m_compositeParent;
	public EntityIDPointer<PrefabInstance> m_prefabParent;
	public EntityIDPointer<Department> m_department;
	public float m_wear;
	public bool m_attachedToCharacter;
	public PlacementValidationResult m_placementValidity;
	public List<string> m_missingRequirements;
	public bool m_lightEnabled;
	/// <summary>
	/// Float-valued, unlike the integer grid position in m_position.
	/// </summary>
	public Vector2f m_movePosition;
	public Direction m_moveOrientation;
	public TileObjectValidity m_validity;
	public Color m_materialColor;
	public bool m_moving;
	public bool m_loopingSoundEvent;
	public float m_fadeOpacity;

	public int m_error;

	public TileObjectPersistentData()
	{
	}

	public object Clone()
	{
		// Value fields and pointer fields are assigned directly, so the copy names the same
		// entities and database object as the source.
		return new TileObjectPersistentData
		{
			m_gameDBObject = m_gameDBObject,
			m_position = m_position,
			m_orientation = m_orientation,
			m_floorIndex = m_floorIndex,
			m_user = m_user,
			m_owner = m_owner,
			m_workspaceOwnerDay = m_workspaceOwnerDay,
			m_workspaceOwnerNight = m_workspaceOwnerNight,
			m_attachment = m_attachment,
			m_attachmentParent = m_attachmentParent,
			m_compositeParent = m_compositeParent,
			m_prefabParent = m_prefabParent,
			m_department = m_department,
			m_wear = m_wear,
			m_attachedToCharacter = m_attachedToCharacter,
			m_placementValidity = m_placementValidity,
			m_missingRequirements = CollectionUtils.CloneList(m_missingRequirements),
			m_lightEnabled = m_lightEnabled,
			m_movePosition = m_movePosition,
			m_moveOrientation = m_moveOrientation,
			m_validity = m_validity,
			m_materialColor = m_materialColor,
			m_moving = m_moving,
			m_loopingSoundEvent = m_loopingSoundEvent,
			m_fadeOpacity = m_fadeOpacity,
			m_error = m_error,
		};
	}
}

}
