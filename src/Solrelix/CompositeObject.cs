/*
 * Groups several TileObject parts into one placed object built from a database entry. The parts
 * list is matched by index to the entry's part definitions, so PickUp, Force and Place read both
 * lists in step. The query methods scan the parts for users, owners, placement validity and
 * attachments. Force starts a move by giving each part a rotated target and a moving flag, and
 * Place ends it by committing each part and clearing those fields.
 */
using System.Xml.Serialization;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class CompositeObject : Entity
	{
		public CompositeObjectPersistentData m_compositeObjectPersistentData;
		
		// Add from the editor
		public CompositeObject(GameDBCompositeObject compositeObject, Vector2i position, Direction orientation, Color materialColor)
		{
			m_compositeObjectPersistentData = new CompositeObjectPersistentData();
			// The part list starts empty and is filled in database order through AddPart.
			m_compositeObjectPersistentData.m_parts = new System.Collections.Generic.List<EntityIDPointer<TileObject>>();
			m_compositeObjectPersistentData.m_compositeObject = (GameDBPointer<GameDBCompositeObject>)compositeObject;
			m_compositeObjectPersistentData.m_position = position;
			m_compositeObjectPersistentData.m_orientation = orientation;
			m_compositeObjectPersistentData.m_materialColor = materialColor;
		}
		
		// Load from savegame
		public CompositeObject(CompositeObjectPersistentData compositeObjectPersistentData)
		{
			m_compositeObjectPersistentData = compositeObjectPersistentData;
		}
		
		public void AddPart(TileObject tileObject)
		{
			// Call order sets the index, which must follow the entry's part order for the methods
			// that pair them.
			m_compositeObjectPersistentData.m_parts.Add(tileObject);
		}
		
		public override object GetPersistentData()
		{
			return m_compositeObjectPersistentData;
		}

		public Entity GetFirstUser()
		{
			// Parts are checked in stored order, so the first part with a user decides.
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().User != null)
				{
					return part.GetEntity().User;
				}
			}
			return null;
		}
		
		public Entity GetFirstOwner()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().Owner != null)
				{
					return part.GetEntity().Owner;
				}
			}
			return null;
		}
		
		public bool HasUnusablePart()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				// A null pointer or a missing entity counts as unusable, as do the three blocking
				// validity states.
				if (part == null || part.GetEntity() == null || part.GetEntity().m_state.m_placementValidity == PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE ||
                    part.GetEntity().m_state.m_placementValidity == PlacementValidationResult.NOT_ALLOWED_NO_ACCESS ||
                    part.GetEntity().m_state.m_placementValidity == PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED)
				{
					return true;
				}
			}
			return false;
		}
		
		public bool HasMissingRequirementPart()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT)
				{
					return true;
				}
			}
			return false;
		}

		public bool CanBeDeleted()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().User != null || part.GetEntity().Owner != null)
				{
					return false;
				}
				// Attachments belonging to this same composite are skipped. Any other attachment
				// blocks deletion while it is owned, used, or has a day or night workspace owner.
				if (part.GetEntity().m_state.m_attachment != null && part.GetEntity().m_state.m_attachment.GetEntity() != null && part.GetEntity().m_state.m_attachment.GetEntity().m_state.m_compositeParent != this)
				{
					bool canBeDeleted =	part.GetEntity().m_state.m_attachment.GetEntity().Owner == null &&
											part.GetEntity().m_state.m_attachment.GetEntity().User == null &&
											part.GetEntity().m_state.m_attachment.GetEntity().GetWorkspaceOwner(Shift.DAY) == null &&
											part.GetEntity().m_state.m_attachment.GetEntity().GetWorkspaceOwner(Shift.NIGHT) == null;
					if(!canBeDeleted)
					{
						return false;
					}
				}
				else if (part.GetEntity().m_state.m_attachment != null && part.GetEntity().m_state.m_attachment.GetEntity() == null)
				{
					LogWarning("Broken attachement on " + part);
				}
			}
			return true;
		}
		
		public void DirtyAllParts(Floor floor)
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				TileObject tileObject = part.GetEntity();
				tileObject.SetDirty(true);
				// A null floor marks only the parts themselves.
				if (floor != null)
				{
					floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);
				}
			}
		}
		
		public void SetMissingRequirementToAllParts()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				TileObject tileObject = part.GetEntity();
				// Only the allowed states are downgraded, so parts already invalid for another
				// reason keep that reason.
				if (tileObject.m_state.m_placementValidity == PlacementValidationResult.ALLOWED || tileObject.m_state.m_placementValidity == PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
				{
					tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
				}
			}
		}

		public void SetOwnerToAllParts(Entity owner)
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				TileObject tileObject = part.GetEntity();
				tileObject.Owner = owner;
				tileObject.SetDirty(true);
			}
		}

		public void PickUp()
		{
			int index = 0;
			// Walks the database part list and reads parts by the same index, so m_parts needs at
			// least as many entries.
			foreach (GameDBCompositeObjectPart compositeObjectPart in m_compositeObjectPersistentData.m_compositeObject.Entry.CompositeObjectParts)
			{
				TileObject tileObject = m_compositeObjectPersistentData.m_parts[index].GetEntity();
				MapScriptInterface.Instance.PickUpObject(tileObject);
				index++;
			}
		}
		
		public bool IsBroken()
		{
			// Broken means the part count differs from the database definition, for example after
			// a part was lost.
			return !(m_compositeObjectPersistentData.m_compositeObject.Entry.CompositeObjectParts.Length == m_compositeObjectPersistentData.m_parts.Count);
		}
		
		public void Force(Vector2f position, Direction orientation)
		{
			int index = 0;
			foreach (GameDBCompositeObjectPart compositeObjectPart in m_compositeObjectPersistentData.m_compositeObject.Entry.CompositeObjectParts)
			{
				// Each part's target is the new origin plus its tile offset rotated for the new
				// direction.
				Vector2f rotatedTileOffset = position.add(new Vector2f(TileObject.TransformUsePositionForDirection(compositeObjectPart.TileOffset, orientation)));
				TileObject tileObject = m_compositeObjectPersistentData.m_parts[index].GetEntity();
				tileObject.Orientation = orientation;
				tileObject.m_state.m_moveOrientation = orientation;
				tileObject.m_state.m_movePosition = rotatedTileOffset;
				tileObject.m_state.m_moving = true;
				tileObject.SetDirty(true);
				// The tile at the part's current, not target, position is marked dirty.
				Hospital.Instance.m_floors[tileObject.GetFloorIndex()].m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);
				index++;
			}
		}
		
		public void Place()
		{
			int index = 0;
			foreach (GameDBCompositeObjectPart compositeObjectPart in m_compositeObjectPersistentData.m_compositeObject.Entry.CompositeObjectParts)
			{
				TileObject tileObject = m_compositeObjectPersistentData.m_parts[index].GetEntity();
				// Commits the move at the stored position, then the move fields go back to their
				// idle values.
				MapScriptInterface.Instance.MoveObject(tileObject, tileObject.m_state.m_position);
				tileObject.m_state.m_moveOrientation = Direction.None;
				tileObject.m_state.m_movePosition = Vector2f.ZERO_VECTOR;
				tileObject.m_state.m_moving = false;
				tileObject.SetDirty(true);
				Hospital.Instance.m_floors[tileObject.GetFloorIndex()].m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);
				index++;
			}
		}
	}
}
