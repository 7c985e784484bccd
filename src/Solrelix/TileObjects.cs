/*
 * Groups the up to six objects on one tile: a center object, an attachment object and one object
 * per corner (NW, NE, SE, SW). UpdateAllObjects updates each present object, moves child dirty
 * flags onto the tile and recomputes m_hasLight. The other methods query or edit the same six
 * slots: blocking checks, slot lookup, map-editor picking and removal. All list-returning queries
 * refill one shared list, so a result is valid only until the next such call on this tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Schema;
using GLib;

namespace Solrelix
{
	public class TileObjects : GLib.Entity, ICloneable
	{
		/// <summary>
		/// Copies the six slot references, not the objects, so the clone and this tile share the
		/// same TileObject instances; m_hasLight is not copied.
		/// </summary>
		public object Clone()
		{
			TileObjects clonedObject = new TileObjects();
			clonedObject.m_centerObject = m_centerObject;
			clonedObject.m_attachmentObject = m_attachmentObject;
			clonedObject.m_ObjectNW = m_ObjectNW;
			clonedObject.m_ObjectNE = m_ObjectNE;
			clonedObject.m_ObjectSE = m_ObjectSE;
			clonedObject.m_ObjectSW = m_ObjectSW;
			return clonedObject;
		}

		/// <summary>
		/// Updates the slots in the order center, attachment, NW, NE, SE, SW. A dirty child marks
		/// the tile dirty and has its own flag cleared, so each change is reported once. m_hasLight
		/// is reset first and ends true if any present object has a light.
		/// </summary>
		public void UpdateAllObjects(int updateCount, float deltaTime)
		{
			m_hasLight = false;

			if (m_centerObject != null)
			{
				m_centerObject.Update(updateCount, deltaTime);
				if (m_centerObject.IsDirty())
				{
					SetDirty(true);
					m_centerObject.SetDirty(false);
				}

				if (m_centerObject.HasLight())
					m_hasLight = true;

				// In building view mode, a center object with any user owner keeps the tile dirty
				// on every update; corner objects get no such check.
				if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING && m_centerObject.HasAnyUserOwner(Shift.ANY))
					SetDirty(true);
			}

			if (m_attachmentObject != null)
			{
				m_attachmentObject.Update(updateCount, deltaTime);
				if (m_attachmentObject.IsDirty())
				{
					SetDirty(true);
					m_attachmentObject.SetDirty(false);
				}
				if (m_attachmentObject.HasLight())
					m_hasLight = true;

				if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING && m_attachmentObject.HasAnyUserOwner(Shift.ANY))
					SetDirty(true);
			}

			if (m_ObjectNW != null)
			{
				m_ObjectNW.Update(updateCount, deltaTime);
				if (m_ObjectNW.IsDirty())
				{
					SetDirty(true);
					m_ObjectNW.SetDirty(false);
				}
				if (m_ObjectNW.HasLight())
					m_hasLight = true;
			}
			if (m_ObjectNE != null)
			{
				m_ObjectNE.Update(updateCount, deltaTime);
				if (m_ObjectNE.IsDirty())
				{
					SetDirty(true);
					m_ObjectNE.SetDirty(false);
				}
				if (m_ObjectNE.HasLight())
					m_hasLight = true;
			}
			if (m_ObjectSE != null)
			{
				m_ObjectSE.Update(updateCount, deltaTime);
				if (m_ObjectSE.IsDirty())
				{
					SetDirty(true);
					m_ObjectSE.SetDirty(false);
				}
				if (m_ObjectSE.HasLight())
					m_hasLight = true;
			}
			if (m_ObjectSW != null)
			{
				m_ObjectSW.Update(updateCount, deltaTime);
				if (m_ObjectSW.IsDirty())
				{
					SetDirty(true);
					m_ObjectSW.SetDirty(false);
				}
				if (m_ObjectSW.HasLight())
					m_hasLight = true;
			}
		}

		public override void Destroy()
		{
			if (m_centerObject != null)
				m_centerObject.Destroy();
			if (m_attachmentObject != null)
				m_attachmentObject.Destroy();
			if (m_ObjectNW != null)
				m_ObjectNW.Destroy();
			if (m_ObjectNE != null)
				m_ObjectNE.Destroy();
			if (m_ObjectSE != null)
				m_ObjectSE.Destroy();
			if (m_ObjectSW != null)
				m_ObjectSW.Destroy();
		}

		/// <summary>
		/// True when at least one present object lacks NonBlocking; an empty tile returns false.
		/// </summary>
		public bool IsAnyObjectBlocking()
		{
			return !(
				(m_centerObject == null || m_centerObject.m_state.m_gameDBObject.Entry.NonBlocking) &&
				(m_attachmentObject == null || m_attachmentObject.m_state.m_gameDBObject.Entry.NonBlocking) &&
				(m_ObjectNW == null || m_ObjectNW.m_state.m_gameDBObject.Entry.NonBlocking) &&
				(m_ObjectNE == null || m_ObjectNE.m_state.m_gameDBObject.Entry.NonBlocking) &&
				(m_ObjectSE == null || m_ObjectSE.m_state.m_gameDBObject.Entry.NonBlocking) &&
				(m_ObjectSW == null || m_ObjectSW.m_state.m_gameDBObject.Entry.NonBlocking));
		}

		/// <summary>
		/// Adds 30 for a blocking center and 15 for each other blocking slot. Example: blocking
		/// center and NE give 30 + 15 = 45; the maximum is 105, and an empty tile gives 0.
		/// </summary>
		public int GetBlockingObjectModifier()
		{
			int result = 0;
			result += m_centerObject != null && !m_centerObject.m_state.m_gameDBObject.Entry.NonBlocking ? 30 : 0;
			result += m_attachmentObject != null && !m_attachmentObject.m_state.m_gameDBObject.Entry.NonBlocking ? 15 : 0;
			result += m_ObjectNW != null && !m_ObjectNW.m_state.m_gameDBObject.Entry.NonBlocking ? 15 : 0;
			result += m_ObjectNE != null && !m_ObjectNE.m_state.m_gameDBObject.Entry.NonBlocking ? 15 : 0;
			result += m_ObjectSE != null && !m_ObjectSE.m_state.m_gameDBObject.Entry.NonBlocking ? 15 : 0;
			result += m_ObjectSW != null && !m_ObjectSW.m_state.m_gameDBObject.Entry.NonBlocking ? 15 : 0;
			return result;
		}

		/// <summary>
		/// An object also counts as not blocking when it has a tag in allowedTags; one with a null
		/// Tags list blocks as usual.
		/// </summary>
		public bool IsAnyObjectBlocking(List<string> allowedTags)
		{
			// Since && binds tighter than ||, a slot clears when empty, NonBlocking, or its
			// non-null Tags shares an entry with allowedTags. allowedTags is only read for a
			// blocking object with tags, and Intersect throws there if it is null.
			return !(
				(m_centerObject == null || m_centerObject.m_state.m_gameDBObject.Entry.NonBlocking ||
				m_centerObject.m_state.m_gameDBObject.Entry.Tags != null &&
				m_centerObject.m_state.m_gameDBObject.Entry.Tags.Intersect(allowedTags).Any()) &&
				(m_attachmentObject == null || m_attachmentObject.m_state.m_gameDBObject.Entry.NonBlocking ||
				m_attachmentObject.m_state.m_gameDBObject.Entry.Tags != null &&
				m_attachmentObject.m_state.m_gameDBObject.Entry.Tags.Intersect(allowedTags).Any()) &&
				(m_ObjectNW == null || m_ObjectNW.m_state.m_gameDBObject.Entry.NonBlocking ||
				m_ObjectNW.m_state.m_gameDBObject.Entry.Tags != null &&
				m_ObjectNW.m_state.m_gameDBObject.Entry.Tags.Intersect(allowedTags).Any()) &&
				(m_ObjectNE == null || m_ObjectNE.m_state.m_gameDBObject.Entry.NonBlocking ||
				m_ObjectNE.m_state.m_gameDBObject.Entry.Tags != null &&
				m_ObjectNE.m_state.m_gameDBObject.Entry.Tags.Intersect(allowedTags).Any()) &&
				(m_ObjectSE == null || m_ObjectSE.m_state.m_gameDBObject.Entry.NonBlocking ||
				m_ObjectSE.m_state.m_gameDBObject.Entry.Tags != null &&
				m_ObjectSE.m_state.m_gameDBObject.Entry.Tags.Intersect(allowedTags).Any()) &&
				(m_ObjectSW == null || m_ObjectSW.m_state.m_gameDBObject.Entry.NonBlocking ||
				m_ObjectSW.m_state.m_gameDBObject.Entry.Tags != null &&
				m_ObjectSW.m_state.m_gameDBObject.Entry.Tags.Intersect(allowedTags).Any()));
		}

		/// <summary>
		/// Fills the shared m_queryList in the order attachment, NW, NE, SE, SW, skipping empty
		/// slots; copy the result before another query call clears it.
		/// </summary>
		public List<TileObject> GetAllNonCenterObjects()
		{
			m_queryList.Clear();
			if (m_attachmentObject != null)
				m_queryList.Add(m_attachmentObject);
			if (m_ObjectNW != null)
				m_queryList.Add(m_ObjectNW);
			if (m_ObjectNE != null)
				m_queryList.Add(m_ObjectNE);
			if (m_ObjectSE != null)
				m_queryList.Add(m_ObjectSE);
			if (m_ObjectSW != null)
				m_queryList.Add(m_ObjectSW);
			return m_queryList;
		}

		/// <summary>
		/// Like GetAllNonCenterObjects, with the center object first.
		/// </summary>
		public List<TileObject> GetAllObjects()
		{
			m_queryList.Clear();
			if (m_centerObject != null)
				m_queryList.Add(m_centerObject);
			if (m_attachmentObject != null)
				m_queryList.Add(m_attachmentObject);
			if (m_ObjectNW != null)
				m_queryList.Add(m_ObjectNW);
			if (m_ObjectNE != null)
				m_queryList.Add(m_ObjectNE);
			if (m_ObjectSE != null)
				m_queryList.Add(m_ObjectSE);
			if (m_ObjectSW != null)
				m_queryList.Add(m_ObjectSW);
			return m_queryList;
		}

		public bool HasAnyObject()
		{
			if (m_centerObject != null)
				return true;
			if (m_attachmentObject != null)
				return true;
			if (m_ObjectNW != null)
				return true;
			if (m_ObjectNE != null)
				return true;
			if (m_ObjectSE != null)
				return true;
			if (m_ObjectSW != null)
				return true;
			return false;
		}

		/// <summary>
		/// The attachment slot is never listed; other present objects are listed unless their entry
		/// is NotInteractable.
		/// </summary>
		public List<TileObject> GetAllAccessibleObjects()
		{
			m_queryList.Clear();
			if (m_centerObject != null && !m_centerObject.m_state.m_gameDBObject.Entry.NotInteractable)
				m_queryList.Add(m_centerObject);
			if (m_ObjectNW != null && !m_ObjectNW.m_state.m_gameDBObject.Entry.NotInteractable)
				m_queryList.Add(m_ObjectNW);
			if (m_ObjectNE != null && !m_ObjectNE.m_state.m_gameDBObject.Entry.NotInteractable)
				m_queryList.Add(m_ObjectNE);
			if (m_ObjectSE != null && !m_ObjectSE.m_state.m_gameDBObject.Entry.NotInteractable)
				m_queryList.Add(m_ObjectSE);
			if (m_ObjectSW != null && !m_ObjectSW.m_state.m_gameDBObject.Entry.NotInteractable)
				m_queryList.Add(m_ObjectSW);
			return m_queryList;
		}

		/// <summary>
		/// Direction.None maps to the center, 9 (ATTACHED_OBJECT_SIDE) to the attachment, the
		/// corner directions to their corners; checks run in that order and any other value returns
		/// null.
		/// </summary>
		public TileObject GetObjectForSide(int side)
		{
			//action direction to tileobject
			if (side == (int)Direction.None)
				return m_centerObject;
			if (side == 9)
				return m_attachmentObject;
			if (side == (int)Direction.NE)
				return m_ObjectNE;
			if (side == (int)Direction.NW)
				return m_ObjectNW;
			if (side == (int)Direction.SE)
				return m_ObjectSE;
			if (side == (int)Direction.SW)
				return m_ObjectSW;
			return null;
		}

		/// <summary>
		/// Corner objects never make a tile need updates; only a center that is attached to a
		/// character, animated or moving, or a sliding attachment does.
		/// </summary>
		public bool RequiresUpdate()
		{
			if (m_centerObject != null)
			{
				if (m_centerObject.IsAttachedToCharacter() || m_centerObject.m_state.m_gameDBObject.Entry.m_animated || m_centerObject.m_state.m_moving)
					return true;
			}

			if (m_attachmentObject != null && m_attachmentObject.m_state.m_gameDBObject.Entry.Sliding)
				return true;
			return false;
		}

		/// <summary>
		/// Picks the object the map editor acts on. An object is eligible when selectForCloning is
		/// set, or when it has no user, owner or workspace owner for the current shift; for wall or
		/// ceiling corners and the attachment a closed department also counts. Corners with a
		/// composite parent are skipped. With no modifier the first eligible object in the passes
		/// below is returned; with a modifier some steps only store a fallback in wallAttachment,
		/// returned at the end and possibly null.
		/// </summary>
		public TileObject GetTopObject(MapEditorUIController.ObjectPickerModifier modifier, bool selectForDeletion, bool selectForCloning = false)
		{
			TileObject wallAttachment = null;
			TileObject[] objects = new TileObject[]{ m_ObjectNE, m_ObjectNW, m_ObjectSE, m_ObjectSW };
			// Pass one, wall- or ceiling-mounted corners in order NE, NW, SE, SW; with a modifier
			// each overwrites the fallback, so the last found is kept.
			for (int i = 0; i < objects.Length; i++)
				if (objects[i] != null)
				{
					if (objects[i].m_state.m_compositeParent != null)
						continue;
					if (selectForCloning ||
						(objects[i].User == null && objects[i].Owner == null && (objects[i].GetWorkspaceOwner(DayTime.Instance.GetShift()) == null || objects[i].m_state.m_department.GetEntity().IsClosed())))
						if (objects[i].m_state.m_gameDBObject.Entry.AttachedToWall || objects[i].m_state.m_gameDBObject.Entry.AttachedToCeiling)
						{
							if (modifier == MapEditorUIController.ObjectPickerModifier.None)
								return objects[i];
							wallAttachment = objects[i];
						}
				}

			// Pass two, any eligible corner; with a modifier it is stored only if no fallback
			// exists yet.
			for (int i = 0; i < objects.Length; i++)
				if (objects[i] != null)
				{
					if (objects[i].m_state.m_compositeParent != null)
						continue;
					if (selectForCloning || (objects[i].User == null && objects[i].Owner == null && objects[i].GetWorkspaceOwner(DayTime.Instance.GetShift()) == null))
					{
						if (modifier == MapEditorUIController.ObjectPickerModifier.None)
							return objects[i];
						else if (wallAttachment == null)
							wallAttachment = objects[i];
					}
				}

			// With an attachment present and selectForDeletion set, the center is never eligible;
			// otherwise the attachment must be absent or free.
			if (m_centerObject != null && (selectForCloning || (m_centerObject.User == null && m_centerObject.Owner == null && m_centerObject.GetWorkspaceOwner(DayTime.Instance.GetShift()) == null &&
				(m_attachmentObject == null || (
					!selectForDeletion && m_attachmentObject.User == null && m_attachmentObject.Owner == null && (m_attachmentObject.GetWorkspaceOwner(DayTime.Instance.GetShift()) == null || m_attachmentObject.m_state.m_department.GetEntity().IsClosed())
				))
				)))
			{
				if (modifier == MapEditorUIController.ObjectPickerModifier.SHIFT || modifier == MapEditorUIController.ObjectPickerModifier.None)
					return m_centerObject;
				else if (wallAttachment == null)
					wallAttachment = m_centerObject;
			}
			// Example: with CTRL, a free wall-mounted NE object and a free attachment, pass one
			// stores NE and the attachment is returned here.
			if (m_attachmentObject != null && (selectForCloning || (m_attachmentObject.User == null && m_attachmentObject.Owner == null && (m_attachmentObject.GetWorkspaceOwner(DayTime.Instance.GetShift()) == null || m_attachmentObject.m_state.m_department.GetEntity().IsClosed()))))
			{
				if (modifier == MapEditorUIController.ObjectPickerModifier.None || modifier == MapEditorUIController.ObjectPickerModifier.CTRL || selectForDeletion)
					return m_attachmentObject;
				else if (wallAttachment == null)
					wallAttachment = m_attachmentObject;
			}

			return wallAttachment;
		}

		public bool IsWall()
		{
			return m_centerObject != null && m_centerObject.m_state.m_gameDBObject.Entry.IsWall;
		}

		/// <summary>
		/// Clears only the first slot holding this exact reference, checked NW, NE, SW, SE, center,
		/// attachment; the object is not destroyed, and the tile is marked dirty even if nothing
		/// matched.
		/// </summary>
		public void RemoveObject(TileObject tileObject)
		{
			if (m_ObjectNW == tileObject)
				m_ObjectNW = null;
			else if (m_ObjectNE == tileObject)
				m_ObjectNE = null;
			else if (m_ObjectSW == tileObject)
				m_ObjectSW = null;
			else if (m_ObjectSE == tileObject)
				m_ObjectSE = null;
			else if (m_centerObject == tileObject)
				m_centerObject = null;
			else if (m_attachmentObject == tileObject)
				m_attachmentObject = null;
			SetDirty(true);
		}

		/// <summary>
		/// Removes at most one object per call: the first tagged one in order NW, NE, SW, SE,
		/// center, attachment is removed from its department, destroyed and its slot cleared. The
		/// tile's dirty flag is left unchanged.
		/// </summary>
		public void DeleteObjectsByTag(string tag)
		{
			if (m_ObjectNW != null && m_ObjectNW.HasTag(tag))
			{
				m_ObjectNW.m_state.m_department.GetEntity().RemoveObject(m_ObjectNW);
				m_ObjectNW.Destroy();
				m_ObjectNW = null;
			}
			else if (m_ObjectNE != null && m_ObjectNE.HasTag(tag))
			{
				m_ObjectNE.m_state.m_department.GetEntity().RemoveObject(m_ObjectNE);
				m_ObjectNE.Destroy();
				m_ObjectNE = null;
			}
			else if (m_ObjectSW != null && m_ObjectSW.HasTag(tag))
			{
				m_ObjectSW.m_state.m_department.GetEntity().RemoveObject(m_ObjectSW);
				m_ObjectSW.Destroy();
				m_ObjectSW = null;
			}
			else if (m_ObjectSE != null && m_ObjectSE.HasTag(tag))
			{
				m_ObjectSE.m_state.m_department.GetEntity().RemoveObject(m_ObjectSE);
				m_ObjectSE.Destroy();
				m_ObjectSE = null;
			}
			else if (m_centerObject != null && m_centerObject.HasTag(tag))
			{
				m_centerObject.m_state.m_department.GetEntity().RemoveObject(m_centerObject);
				m_centerObject.Destroy();
				m_centerObject = null;
			}
			else if (m_attachmentObject != null && m_attachmentObject.HasTag(tag))
			{
				m_attachmentObject.m_state.m_department.GetEntity().RemoveObject(m_attachmentObject);
				m_attachmentObject.Destroy();
				m_attachmentObject = null;
			}
		}

		/// <summary>
		/// Side code GetObjectForSide tests as 9 for the attachment slot.
		/// </summary>
		public const int ATTACHED_OBJECT_SIDE = 9;
		public const int BACK_OBJECT_SIDE = 10;

		public TileObject m_centerObject;
		public TileObject m_attachmentObject;
		public TileObject m_ObjectNW;
		public TileObject m_ObjectNE;
		public TileObject m_ObjectSE;
		public TileObject m_ObjectSW;
		/// <summary>
		/// Recomputed from scratch by each UpdateAllObjects call.
		/// </summary>
		public bool m_hasLight;
		/// <summary>
		/// Scratch list shared by every list-returning query; capacity 6 matches the six slots.
		/// </summary>
		private readonly List<TileObject> m_queryList = new List<TileObject>(6);
	}
}
