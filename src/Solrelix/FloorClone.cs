using System;
using System.Collections.Generic;
using GLib;
using System.Linq;

namespace Solrelix
{
	/// <summary>
	/// A full copy of one floor, taken before an edit, that can be written back onto the live
	/// floor.
	/// </summary>
	public class FloorClone
	{
		private Floor m_clone;
		private TileObjectsPersistentData[,] m_tileObjectsPersistentData;

		// Not to recreate the composite again. This is needed for post application step, which is destroying old items and such.
		internal CompositeObjectPersistentData[,] m_compositeObjectPersistentDataLookup;
		internal GLib.SaneSet<CompositeObjectPersistentData> m_reappliedComposites;

		internal Dictionary<Room, RoomUndoObject> m_roomUndoObjects;

		public FloorClone(Floor original)
		{
			m_clone = original.Clone();
			m_tileObjectsPersistentData = ExtractTileObjectPersistentData(original);
			// Sized to the floor; each cell holds the composite that owns a part on that tile, and
			// null where there is none.
			m_compositeObjectPersistentDataLookup = new CompositeObjectPersistentData[original.m_size.m_x, original.m_size.m_y];
			ExtractCompositeObjectPersistentDate(original);
			m_roomUndoObjects = CreateRoomUndoObjects(original);
			m_reappliedComposites = new SaneSet<CompositeObjectPersistentData>();
		}

		//apply direct member data
		public void ApplyTo(Floor applyTo)
		{
			// Tile objects are applied before rooms because ApplyRooms marks tiles and objects
			// with room and department data.
			applyTo.m_mapPersistentData.ApplyClone(m_clone.m_mapPersistentData);
			ApplyTileObjects(applyTo);
			applyTo.m_movingObjects = m_clone.m_movingObjects;
			applyTo.m_prefabInstances = m_clone.m_prefabInstances;
			applyTo.m_roomTiles = m_clone.m_roomTiles;				
			applyTo.m_roomAccessRights = m_clone.m_roomAccessRights;
			applyTo.m_tileTextures = m_clone.m_tileTextures;
			applyTo.m_tileRoomTextures = m_clone.m_tileRoomTextures;
			applyTo.m_floorIndex = m_clone.m_floorIndex;
			applyTo.m_objectsDirty = m_clone.m_objectsDirty;
			applyTo.m_accessDirections = m_clone.m_accessDirections;
			applyTo.m_accessConnections = m_clone.m_accessConnections;
			ApplyRooms(applyTo);
		}

		public void ExtractCompositeObjectPersistentDate(Floor floor)
		{
			foreach (CompositeObject compositeObject in floor.m_compositeObjects)
			{
				// Clone it.
				CompositeObjectPersistentData clone = (CompositeObjectPersistentData)compositeObject.m_compositeObjectPersistentData.Clone();
				foreach (GLib.EntityIDPointer<TileObject> tileObjectP in compositeObject.m_compositeObjectPersistentData.m_parts)
				{
					TileObject tileObject = tileObjectP.GetEntity();
					Vector2i pos = tileObject.m_state.m_position;
					// All parts of one composite share a single clone, so the composite can be
					// found from any of its tiles and rebuilt only once.
					m_compositeObjectPersistentDataLookup[pos.m_x, pos.m_y] = clone;
				}
			}
		}

		//Have to apply tile objects & compositeobjects specially to handle object event callbacks
		private TileObjectsPersistentData[,] ExtractTileObjectPersistentData(Floor floor)
		{
			TileObjectsPersistentData[,] tileObjectsPersistentData = new TileObjectsPersistentData[floor.m_tileObjects.GetLength(0), floor.m_tileObjects.GetLength(1)];
			for (int x = 0; x < tileObjectsPersistentData.GetLength(0); ++x)
			{
				for (int y = 0; y < tileObjectsPersistentData.GetLength(1); ++y)
				{
					// The FloorClone is passed so each tile can reach the shared composite lookup
					// and the set of reapplied composites.
					tileObjectsPersistentData[x, y] = new TileObjectsPersistentData(floor.m_tileObjects[x, y], this);
				}
			}
			return tileObjectsPersistentData;
		}

		public void ApplyTileObjects(Floor applyTo)
		{
			for (int x = 0; x < m_tileObjectsPersistentData.GetLength(0); ++x)
			{
				for (int y = 0; y < m_tileObjectsPersistentData.GetLength(1); ++y)
				{
					m_tileObjectsPersistentData[x, y].ApplyTo(applyTo, applyTo.m_tileObjects[x, y], x, y);
				}
			}
		}

		//has to be postfix for rooms since forward references to rooms and related tiles, objects, etc causes
		//lifetime management problems.
		//Iterating over persistent data lists seems less error-prone than adding callbacks for create/destroy in Room component.
		private Dictionary<Room, RoomUndoObject> CreateRoomUndoObjects(Floor floor)
		{
			Dictionary<Room, RoomUndoObject> undoObjs = new Dictionary<Room, RoomUndoObject>();

			foreach (Room room in floor.m_rooms)
			{
				undoObjs[room] = new RoomUndoObject(room);
			}

			return undoObjs;
		}


		public RoomUndoObject GetRoomUndoObject(Room room)
		{
			if (m_roomUndoObjects.ContainsKey(room))
			{
				return m_roomUndoObjects[room];
			}
			else
			{
				UnityEngine.Debug.LogWarning("No room undo object");
				return new RoomUndoObject(room, true);
			}
		}

		public void DestroyDanglingRooms(Floor applyTo, FloorClone nextSnapshot)
		{
			//non-forward reference one way of lifetime management.
			foreach (Room room in m_roomUndoObjects.Keys)
			{
				if (!applyTo.m_rooms.Contains(room))
				{
					// A null nextSnapshot means there is no later capture, so any room missing
					// from the floor is destroyed.
					if (nextSnapshot == null || !nextSnapshot.m_roomUndoObjects.ContainsKey(room))
					{
						// We do not NEED to destroy other pieces, since if they are left they are in rooms Undo object and will be reverted.
						room.Destroy();
					}
				}
			}
		}

		public void ResetWorkspacesInDeletedRooms(FloorClone nextSnapshot)
		{
			// Need to empty all workspaces, assigned in rooms, destroyed by undo so that dangling pointers wont exist.
			// Doing it before floorclone.Apply would not work.
			// Alternative would be to pass a hashset through applying snapshots and updating. (Unnecessary memory consumption)
			if ((this.m_roomUndoObjects != null))
			{
				foreach (RoomUndoObject room in this.m_roomUndoObjects.Values)
				{
					if ((nextSnapshot == null || !nextSnapshot.m_roomUndoObjects.ContainsKey(room.m_room)))
					{
						foreach (EmployeeComponent employee in room.m_employeeHomeRoom)
						{
							// Staff whose home room will not come back are released from their
							// workspace and sent to the common room.
							employee.ResetWorkspace(true);
							employee.GoToCommonRoom();
						}
					}
				}
			}
		}

		private void ApplyRooms(Floor applyTo)
		{
			//Compute which rooms were deleted
			List<Room> deletedRooms = new List<Room>();
			foreach (Room room in applyTo.m_rooms)
			{
				if (!m_roomUndoObjects.ContainsKey(room))
				{
					// Rooms on the live floor that are absent from the snapshot were created after
					// the capture.
					deletedRooms.Add(room);
				}
			}
			//Deleting these makes all possible references to be null. This changes floor as well
			//unfortunately
			deletedRooms.ForEach(room => applyTo.DeleteSingleRoom(room, false, true));


			//Build rooms
			foreach (RoomUndoObject undoObject in m_roomUndoObjects.Values)
			{
				// Revert relinks staff, patients, janitors and procedures to the room before tiles
				// and departments are marked again.
				undoObject.Revert();
				// Rooms deleted after the capture are the same Room objects, so they are added
				// back instead of being rebuilt.
				if (!applyTo.m_rooms.Contains(undoObject.m_room))
					applyTo.m_rooms.Add(undoObject.m_room);
				applyTo.MarkTiles(undoObject.m_room, false);
				applyTo.MarkRoomDepartmentToObjects(undoObject.m_room, false, false, true);
				undoObject.m_room.CacheData();
				undoObject.m_room.SetDirty(true);
			}
		}
	}
}
