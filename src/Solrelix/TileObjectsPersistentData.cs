using GLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solrelix
{
	/// <summary>
	/// Snapshot of every object slot on one tile: the center, the attachment and the four corners.
	/// </summary>
	internal class TileObjectsPersistentData
	{ 
		//only supports one general orientation. Have to restructure if this changes

		public enum TileEnum
		{
			CENTER,
			ATTACHMENT,
			NW,
			NE,
			SE,
			SW,
		}
		/// <summary>
		/// A missing key means the slot was empty at capture time; applying then destroys whatever
		/// is in that slot now.
		/// </summary>
		public Dictionary<TileEnum, TileObjectPersistentData> tileObjects = new Dictionary<TileEnum, TileObjectPersistentData>();

		public bool m_hasLight = false;


		private FloorClone m_floorClone;

		public TileObjectsPersistentData(TileObjects originalTileObjects, FloorClone floorClone)
		{
			m_floorClone = floorClone;
			//null checks needed since TileObjectPersistentData refuses to create a clone for null objects
			//want to clone so the new clone can have different data than old backups.
			if (originalTileObjects.m_centerObject != null)
				tileObjects[TileEnum.CENTER] = (TileObjectPersistentData)originalTileObjects.m_centerObject.m_state.Clone();
			if (originalTileObjects.m_attachmentObject != null)
				tileObjects[TileEnum.ATTACHMENT] = (TileObjectPersistentData)originalTileObjects.m_attachmentObject.m_state.Clone();
			if (originalTileObjects.m_ObjectNW != null)
				tileObjects[TileEnum.NW] = (TileObjectPersistentData)originalTileObjects.m_ObjectNW.m_state.Clone();
			if (originalTileObjects.m_ObjectNE != null)
				tileObjects[TileEnum.NE] = (TileObjectPersistentData)originalTileObjects.m_ObjectNE.m_state.Clone();
			if (originalTileObjects.m_ObjectSE != null)
				tileObjects[TileEnum.SE] = (TileObjectPersistentData)originalTileObjects.m_ObjectSE.m_state.Clone();
			if (originalTileObjects.m_ObjectSW != null)
				tileObjects[TileEnum.SW] = (TileObjectPersistentData)originalTileObjects.m_ObjectSW.m_state.Clone();
		}

		public void ApplyTo(Floor applyToFloor, TileObjects applyTo, int x, int y)
		{
			// Every slot is visited, so objects placed after the capture are removed as well as
			// missing ones restored.
			foreach (TileEnum tileEnum in Enum.GetValues(typeof(TileEnum)))
			{
				this.ApplySingleTileObject(applyToFloor, applyTo, tileEnum, x, y);
			}
		}

		private void ApplySingleTileObject(Floor applyToFloor, TileObjects applyTo, TileEnum tileObjectType, int x, int y)
		{
			if (GetTileObject(applyTo, tileObjectType) != null)
			{
				//if apply tile has object but we don already exist object destroy
				//no need to do anything for composites since tileObject will be reverted anyway.
				if (!tileObjects.ContainsKey(tileObjectType))
				{
					if (GetTileObject(applyTo, tileObjectType).m_state.m_compositeParent != null)
					{
						// Removing the whole composite is what gets rid of all its parts, not only
						// the part on this tile.
						applyToFloor.RemoveCompositeObject(GetTileObject(applyTo, tileObjectType).m_state.m_compositeParent.GetEntity());
					}
					TileObject destroyObject = GetTileObject(applyTo, tileObjectType);
					if (destroyObject != null)
						GetTileObject(applyTo, tileObjectType).Destroy();
					SetTileObject(applyTo, tileObjectType, null);
				}
				else
				{
					//2 ways to handle composites: always destroy old parts of composites and add only one (performance cost)
					//2nd way is that we have to keep composite object objects intact, which this collides with old design, which
					//have to build compositeobjects with AddCompositeObjec. 
					//No need for saving money since reverse of command already returns it.
					if (!m_floorClone.m_reappliedComposites.Contains(m_floorClone.m_compositeObjectPersistentDataLookup[x, y]))
					{
						GetTileObject(applyTo, tileObjectType).m_state = tileObjects[tileObjectType];
					}
				}
			}
			else
			{
				if (tileObjects.ContainsKey(tileObjectType))
				{
					//this is the hard part. We havent got the original compositeObject anymore, so we just add a new one.
					//besides we could have several composite parts... no easy way to check if we have reapplied composite already
					//once. => m_compositeObjectPersistentDataLookup
					if (tileObjects[tileObjectType].m_compositeParent != null)
					{
						CompositeObjectPersistentData composite = m_floorClone.m_compositeObjectPersistentDataLookup[x, y];
						// Several tiles share one composite; the set makes sure it is added back
						// only once.
						if (!m_floorClone.m_reappliedComposites.Contains(composite))
						{
							m_floorClone.m_reappliedComposites.Add(composite);
							applyToFloor.AddCompositeObject(composite.m_compositeObject.Entry, composite.m_position, composite.m_orientation, composite.m_materialColor, null, false, true);
						}
					}
					//need to revert old object
					else
					{
						TileObjectPersistentData data = tileObjects[tileObjectType];
						// Single objects are placed again at their captured position, orientation,
						// color and department.
						applyToFloor.AddObject(data.m_gameDBObject.Entry, data.m_position, data.m_orientation, data.m_materialColor, data.m_department.GetEntity(), true);
					}
				}
			}
		}

		private static TileObject GetTileObject(TileObjects tileObjects, TileEnum type)
		{
			switch (type)
			{
				case TileEnum.CENTER:
					return tileObjects.m_centerObject;
				case TileEnum.ATTACHMENT:
					return tileObjects.m_attachmentObject;
				case TileEnum.NW:
					return tileObjects.m_ObjectNW;
				case TileEnum.NE:
					return tileObjects.m_ObjectNE;
				case TileEnum.SE:
					return tileObjects.m_ObjectSE;
				case TileEnum.SW:
					return tileObjects.m_ObjectSW;
				default:
					break;
			}
			return null;
		}

		private static void SetTileObject(TileObjects tileObjects, TileEnum type, TileObject value)
		{
			switch (type)
			{
				case TileEnum.CENTER:
					tileObjects.m_centerObject = value;
					return;
				case TileEnum.ATTACHMENT:
					tileObjects.m_attachmentObject = value;
					return;
				case TileEnum.NW:
					tileObjects.m_ObjectNW = value;
					return;
				case TileEnum.NE:
					tileObjects.m_ObjectNE = value;
					return;
				case TileEnum.SE:
					tileObjects.m_ObjectSE = value;
					return;
				case TileEnum.SW:
					tileObjects.m_ObjectSW = value;
					return;
				default:
					return;
			}
		}
	}
}
