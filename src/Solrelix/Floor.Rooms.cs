/*
 * Keeps a floor's per-tile room grid, its rooms list and the departments of placed objects in step
 * as rooms are placed, cropped and deleted, and builds texture indices for drawing floors and room
 * overlays. AddRoom either extends the room under the selection start or creates a new one, after
 * CropRooms has released overlapping tiles. MarkTiles and MarkRoomDepartmentToObjects then write
 * the room into m_roomTiles and push its department to every object on its tiles through
 * SetDepartmentToAllObjects. RemoveRooms and CropRooms send removals through DeleteSingleRoom,
 * which detaches the room from characters, procedures and its department and records each link in
 * an undo object. Both texture passes encode which of a tile's four neighbours match it as a
 * four-bit sum whose bit weights follow the camera rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public partial class Floor : GLib.NavigationInfoProvider
	{
		/// <summary>
		/// Fills m_tileTextures with one index per tile: the floor type's texture ID, plus a bit
		/// for each matching neighbour side when the type has connected tiles, plus the tile's own
		/// texture variation. It reads only m_mapPersistentData and the hospital rotation, so it
		/// must run again after floors, colours or the rotation change.
		/// </summary>
		public void ComputeTileTextures()
		{
			// Each side of a tile owns one distinct power of two, so any set of matching sides
			// sums to a unique offset from 0 to 15. These defaults apply to any rotation other
			// than SW, SE and NE.
			int nextYWeight = 1;
			int prevXWeight = 2;
			int prevYWeight = 4;
			int nextXWeight = 8;

			// Each rotation shifts the four weights one step around the same cycle (nextY, prevX,
			// prevY, nextX). The bit for a given side therefore moves with the camera, and the
			// same neighbour layout picks a different texture offset. For example, matches on
			// prevX and nextX give 2+8=10 by default but 1+4=5 under SW.
			if (Hospital.Instance.m_state.m_rotation == Direction.SW)
			{
				nextYWeight = 8;
				prevXWeight = 1;
				prevYWeight = 2;
				nextXWeight = 4;
			}
			else if (Hospital.Instance.m_state.m_rotation == Direction.SE)
			{
				nextYWeight = 4;
				prevXWeight = 8;
				prevYWeight = 1;
				nextXWeight = 2;
			}
			else if (Hospital.Instance.m_state.m_rotation == Direction.NE)
			{
				nextYWeight = 2;
				prevXWeight = 4;
				prevYWeight = 8;
				nextXWeight = 1;
			}

			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					// A rotation-specific texture ID is used only when it is greater than zero.
					// Otherwise the tile falls back to the base TextureID.
					int textureIndex = this.m_mapPersistentData.m_tiles[i, j].FloorType.TextureID;
					if (Hospital.Instance.m_state.m_rotation == Direction.SW && this.m_mapPersistentData.m_tiles[i, j].FloorType.TextureIDSW > 0)
					{
						textureIndex = this.m_mapPersistentData.m_tiles[i, j].FloorType.TextureIDSW;
					}
					else if (Hospital.Instance.m_state.m_rotation == Direction.SE && this.m_mapPersistentData.m_tiles[i, j].FloorType.TextureIDSE > 0)
					{
						textureIndex = this.m_mapPersistentData.m_tiles[i, j].FloorType.TextureIDSE;
					}
					else if (Hospital.Instance.m_state.m_rotation == Direction.NE && this.m_mapPersistentData.m_tiles[i, j].FloorType.TextureIDNE > 0)
					{
						textureIndex = this.m_mapPersistentData.m_tiles[i, j].FloorType.TextureIDNE;
					}

					// Only connected floor types gain neighbour bits. For any other type,
					// textureIndex stays at the base ID plus the variation.
					if (this.m_mapPersistentData.m_tiles[i, j].FloorType.ConnectedTiles)
					{
						bool connectedTilesByColor = this.m_mapPersistentData.m_tiles[i, j].FloorType.ConnectedTilesByColor;

						// A tile on the map border counts as matched on that side. This keeps a
						// floor that runs to the edge from showing a border there, and the
						// short-circuit keeps the i-1 lookup from going out of range.
						if (i == 0)
						{
							textureIndex += prevXWeight;
						}
						else if (this.m_mapPersistentData.m_tiles[i - 1, j].FloorType == this.m_mapPersistentData.m_tiles[i, j].FloorType)
						{
							// A neighbour matches when it has the same FloorType. If the type is
							// connected by colour, its colour must also pass SameHue. Example at
							// default rotation: a tile at i=0, inside the map on y, with only its
							// j+1 neighbour matching gets base+2 (border) +1 (nextY) = base+3.
							if (!connectedTilesByColor || SameHue(this.m_mapPersistentData.m_tiles[i - 1, j].m_colorHSV, this.m_mapPersistentData.m_tiles[i, j].m_colorHSV))
							{
								textureIndex += prevXWeight;
							}
						}

						if (j == 0)
						{
							textureIndex += prevYWeight;
						}
						else if (this.m_mapPersistentData.m_tiles[i, j - 1].FloorType == this.m_mapPersistentData.m_tiles[i, j].FloorType)
						{
							if (!connectedTilesByColor || SameHue(this.m_mapPersistentData.m_tiles[i, j - 1].m_colorHSV, this.m_mapPersistentData.m_tiles[i, j].m_colorHSV))
							{
								textureIndex += prevYWeight;
							}
						}

						if (i == this.m_size.m_x - 1)
						{
							textureIndex += nextXWeight;
						}
						else if (this.m_mapPersistentData.m_tiles[i + 1, j].FloorType == this.m_mapPersistentData.m_tiles[i, j].FloorType)
						{
							if (!connectedTilesByColor || SameHue(this.m_mapPersistentData.m_tiles[i + 1, j].m_colorHSV, this.m_mapPersistentData.m_tiles[i, j].m_colorHSV))
							{
								textureIndex += nextXWeight;
							}
						}

						if (j == this.m_size.m_y - 1)
						{
							textureIndex += nextYWeight;
						}
						else if (this.m_mapPersistentData.m_tiles[i, j + 1].FloorType == this.m_mapPersistentData.m_tiles[i, j].FloorType)
						{
							if (!connectedTilesByColor || SameHue(this.m_mapPersistentData.m_tiles[i, j + 1].m_colorHSV, this.m_mapPersistentData.m_tiles[i, j].m_colorHSV))
							{
								textureIndex += nextYWeight;
							}
						}
					}
					// The variation is added after the neighbour bits. Texture IDs for a connected
					// type therefore need room for offsets 0 to 15 plus the largest variation.
					this.m_tileTextures[i, j] = textureIndex + this.m_mapPersistentData.m_tiles[i, j].m_textureVariation;
				}
			}
		}

		/// <summary>
		/// Compares only the r components of the two colours and treats them as equal when they
		/// differ by less than 1/128. The other channels are ignored.
		/// </summary>
		private bool SameHue(Color colorA, Color colorB)
		{
			return Math.Abs(colorA.r - colorB.r) < 0.0078125f;
		}

		/// <summary>
		/// Fills m_tileRoomTextures for the room overlay, using the same rotation-dependent side
		/// weights as ComputeTileTextures. A tile in a room matches neighbours in the same Room
		/// instance. An indoor tile with no room matches neighbours that are also roomless and
		/// indoors. An outdoor tile with no room stays 0.
		/// </summary>
		public void ComputeRoomTextures()
		{
			int nextYWeight = 1;
			int prevXWeight = 2;
			int prevYWeight = 4;
			int nextXWeight = 8;

			if (Hospital.Instance.m_state.m_rotation == Direction.SW)
			{
				nextYWeight = 8;
				prevXWeight = 1;
				prevYWeight = 2;
				nextXWeight = 4;
			}
			else if (Hospital.Instance.m_state.m_rotation == Direction.SE)
			{
				nextYWeight = 4;
				prevXWeight = 8;
				prevYWeight = 1;
				nextXWeight = 2;
			}
			else if (Hospital.Instance.m_state.m_rotation == Direction.NE)
			{
				nextYWeight = 2;
				prevXWeight = 4;
				prevYWeight = 8;
				nextXWeight = 1;
			}

			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					int textureIndex = 0;
					if (this.m_roomTiles[i, j] != null)
					{
						// Room tiles start at 400 and add the side bits. A tile deep inside a
						// room, matched on all four sides, gets 400+15=415, while a 1x1 room with
						// no map border gets exactly 400.
						textureIndex = 400;
						if (i == 0 || this.m_roomTiles[i - 1, j] == this.m_roomTiles[i, j])
						{
							textureIndex += prevXWeight;
						}
						if (j == 0 || this.m_roomTiles[i, j - 1] == this.m_roomTiles[i, j])
						{
							textureIndex += prevYWeight;
						}
						if (i == this.m_size.m_x - 1 || this.m_roomTiles[i + 1, j] == this.m_roomTiles[i, j])
						{
							textureIndex += nextXWeight;
						}
						if (j == this.m_size.m_y - 1 || this.m_roomTiles[i, j + 1] == this.m_roomTiles[i, j])
						{
							textureIndex += nextYWeight;
						}
					}

					// This check excludes room tiles, so at most one of the two blocks runs per
					// tile. As in the room case, the map border counts as a match on that side.
					if (this.m_roomTiles[i, j] == null && !IsOutdoors(new Vector2i(i, j)))
					{
						textureIndex = 400;
						if (i == 0 || (this.m_roomTiles[i - 1, j] == null && !IsOutdoors(new Vector2i(i - 1, j))))
						{
							textureIndex += prevXWeight;
						}
						if (j == 0 || (this.m_roomTiles[i, j - 1] == null && !IsOutdoors(new Vector2i(i, j - 1))))
						{
							textureIndex += prevYWeight;
						}
						if (i == this.m_size.m_x - 1 || (this.m_roomTiles[i + 1, j] == null && !IsOutdoors(new Vector2i(i + 1, j))))
						{
							textureIndex += nextXWeight;
						}
						if (j == this.m_size.m_y - 1 || (this.m_roomTiles[i, j + 1] == null && !IsOutdoors(new Vector2i(i, j + 1))))
						{
							textureIndex += nextYWeight;
						}
					}

					this.m_tileRoomTextures[i, j] = textureIndex;
				}
			}
		}

        /// <summary>
        /// Returns the room at (x, y), or null when the coordinates fall outside the map, so
        /// callers can probe neighbours or rotated positions without their own bounds check.
        /// </summary>
        public Room GetRoomTileSafe(int x, int y)
        {
			if (x < 0 || y < 0 || x >= m_size.m_x || y >= m_size.m_y)
            {
				return null;
            }
			else
            {
				return m_roomTiles[x, y];
            }
        }

		/// <summary>
		/// Places a room plan over the rectangle spanned by start and end, both inclusive and in
		/// any corner order. When the tile under selectionStart already belongs to a room of the
		/// same type in the active department, that room grows to cover the range. Otherwise a new
		/// room is created in the active department. Any other room covering the range loses those
		/// tiles.
		/// </summary>
		public void AddRoom(GameDBRoomType roomType, Vector2i start, Vector2i end, Vector2i selectionStart, bool rotatedCoordinates = false)
		{
			// Normalises the two corners into a min/max range. Dragging from (5,2) to (1,4) gives
			// the range (1,2)-(5,4).
			Range2i range = new Range2i(new Vector2i(Math.Min(end.m_x, start.m_x), Math.Min(end.m_y, start.m_y)), new Vector2i(Math.Max(end.m_x, start.m_x), Math.Max(end.m_y, start.m_y)));

			// The selection start is converted with IsometricCameraUtils.GetRotatedPosition unless
			// the caller says it is already in rotated coordinates. It is looked up through
			// GetRoomTileSafe, so a start outside the map simply yields no room to extend.
			Vector2i rotatedSelectionStart = rotatedCoordinates ? selectionStart : IsometricCameraUtils.GetRotatedPosition(selectionStart.m_x, selectionStart.m_y);

			Room selectedRoom = GetRoomTileSafe(rotatedSelectionStart.m_x, rotatedSelectionStart.m_y);

			Room room;

			// Extending requires all three checks to hold: a room at the selection start, the same
			// room type, and the active department.
			if (selectedRoom != null && (selectedRoom.m_roomPersistentData.m_roomType == roomType) && (selectedRoom.m_roomPersistentData.m_department.GetEntity() == Hospital.Instance.GetActiveDepartment()))
			{
				// The room being extended is passed as the excluded room, so CropRooms leaves its
				// existing tiles in place and crops only other rooms before AddRange grows it.
				CropRooms(range.m_start, range.m_end, selectedRoom);

				selectedRoom.AddRange(range);
				room = selectedRoom;
			}
			else
			{
				// With no room to extend, every room overlapping the range is cropped before the
				// new room is built, so no tile is claimed by two rooms.
				CropRooms(range.m_start, range.m_end, null);

				Room newRoom = new Room(roomType, range.m_start, range.m_end, this);
				m_rooms.Add(newRoom);
				Hospital.Instance.m_activeDepartment.GetEntity().AddRoom(newRoom);
				newRoom.m_roomPersistentData.m_department = Hospital.Instance.m_activeDepartment.GetEntity();
				room = newRoom;
			}

			// Tiles and object departments are written only after cropping has cleared the
			// overlapping rooms. Otherwise a cropped room's re-marking could overwrite the new
			// room's tiles.
			MarkTiles(room);
			MarkRoomDepartmentToObjects(room);

			ValidateObjectsInARoom(start);
			UpdateStaticNavigationData();


			// Gives each employee standing inside the room a home room, but only if they have
			// none. Employees who already have a home room keep it.
			foreach (Entity entity in Hospital.Instance.m_characters)
            {
				if (room.IsPositionInRoom(entity.GetComponent<WalkComponent>().GetCurrentTile()))
                {
					EmployeeComponent employee = entity.GetComponent<EmployeeComponent>();
					if (employee != null && employee.m_state.m_homeRoom == null)
                    {
						employee.m_state.m_homeRoom = room;
                    }
                }
            }

			GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_ROOM_PLAN_PLACED, m_databaseID = roomType.DatabaseID.ToString() });
			room.SetDirty(true);
			Hospital.Instance.ValidateDepartments();
		}

		/// <summary>
		/// Deletes the given room, or, when roomToDelete is null, every room with a tile in the
		/// inclusive rectangle start..end; the loops index m_roomTiles directly, so the corners
		/// must lie on the map. With onlyWholeRooms set, only rooms lying entirely inside the
		/// rectangle are deleted. Returns true when a room on another floor was collected through
		/// an all-floors room type.
		/// </summary>
		public bool RemoveRooms(Vector2i start, Vector2i end, Room roomToDelete, bool onlyWholeRooms)
		{
			HashSet<Room> roomsWithin = new HashSet<Room>();
			bool allFloorsCleared = false;

			if (roomToDelete == null)
			{
				for (int i = start.m_x; i <= end.m_x; i++)
				{
					for (int j = start.m_y; j <= end.m_y; j++)
					{
						if (m_roomTiles[i, j] != null)
						{
							roomsWithin.Add(m_roomTiles[i, j]);
							// For a room type with AllFloors, the rooms occupying the same tile on
							// every other floor are collected too. They are later processed on
							// their own floor.
							if (m_roomTiles[i, j].m_roomPersistentData.m_roomType.Entry.AllFloors)
							{
								foreach (Floor floor in Hospital.Instance.m_floors)
								{
									if (this != floor)
									{
										if (floor.m_roomTiles[i, j] != null)
										{
											roomsWithin.Add(floor.m_roomTiles[i, j]);
											allFloorsCleared = true;
										}
									}
								}
							}
						}
					}
				}
			} else
            {
				roomsWithin.Add(roomToDelete);
            }

			foreach (Room room in roomsWithin)
			{
				// The tile loops treat end as inclusive, while the range passed to IsInRange
				// reaches one past end on each axis.
				if (!onlyWholeRooms || room.IsInRange(new Range2i(start, end + new Vector2i(1, 1))))
				{
					// Every call goes through the room's own floor rather than this one, because
					// rooms collected from other floors must be unmarked and deleted where their
					// tiles live.
					Hospital.Instance.m_floors[room.GetFloorIndex()].MarkTiles(room, true);
					Hospital.Instance.m_floors[room.GetFloorIndex()].MarkRoomDepartmentToObjects(room, true);
					// The achievement check runs only for partial-area deletion, not when
					// onlyWholeRooms is set.
					Hospital.Instance.m_floors[room.GetFloorIndex()].DeleteSingleRoom(room, !onlyWholeRooms);
				}
			}

			Hospital.Instance.ValidateDepartments();

			return allFloorsCleared;
		}

		/// <summary>
		/// Removes the inclusive rectangle start..end from every room other than extendedRoom; a
		/// null extendedRoom crops all rooms found. Rooms left with no tiles, or flagged with an
		/// invalid size after cropping, are deleted without the achievement check. The rest are
		/// marked back onto the grid in their new shape.
		/// </summary>
		public void CropRooms(Vector2i start, Vector2i end, Room extendedRoom)
		{
			HashSet<Room> roomsWithin = new HashSet<Room>();

			for (int i = start.m_x; i <= end.m_x; i++)
			{
				for (int j = start.m_y; j <= end.m_y; j++)
				{
					if (m_roomTiles[i, j] != null && m_roomTiles[i, j] != extendedRoom)
					{
						roomsWithin.Add(m_roomTiles[i, j]);
						// Access rights are reset to PEDESTRIAN on every tile taken from another
						// room. This happens only on tiles where such a room was found, not on
						// empty tiles in the rectangle.
						m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i, j] = AccessRights.PEDESTRIAN;
					}
				}
			}

			foreach (Room room in roomsWithin)
			{
				// The room is unmarked before Crop changes its shape. MarkTiles walks the room's
				// current shape, so unmarking afterwards would leave the cropped-away tiles still
				// pointing at it.
				MarkTiles(room, true);
				MarkRoomDepartmentToObjects(room, true);
				room.Crop(start, end);
				if (room.GetTileCount() == 0 || room.m_sizeInvalid)
				{
					DeleteSingleRoom(room, false);
				}
				else
				{
					MarkTiles(room);
					MarkRoomDepartmentToObjects(room);
				}
			}

			Hospital.Instance.ValidateDepartments();
		}

		/// <summary>
		/// Removes a room from this floor and clears every reference to it from lab procedures,
		/// janitors, its department, employee home rooms, patients' waiting rooms and procedure
		/// scripts. Each cleared link is recorded in the undo object so it can be restored. The
		/// caller is expected to have updated object departments first, as RemoveRooms and
		/// CropRooms do.
		/// </summary>
		public void DeleteSingleRoom(Room room, bool checkAchievement, bool noUndelete = false)
		{
			m_rooms.Remove(room);
			// With noUndelete a standalone RoomUndoObject is built. Otherwise the UndoManager
			// supplies one for the room.
			RoomUndoObject roomUndoObject = noUndelete ? new RoomUndoObject(room, false) : UndoManager.sm_Instance.GetRoomUndoObject(room);

			if (checkAchievement)
			{
				AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_CRUSHER"));
			}

			foreach (LabProcedure labProcedure in LabProcedureManager.Instance.m_labProcedures)
			{
				if (labProcedure.m_state.m_statLab.GetEntity() == room)
				{
					labProcedure.m_state.m_statLab = null;
					roomUndoObject.AddLabProcedure(labProcedure);
				}
			}

			// Every janitor is recorded in the undo object, whether or not its assigned-room list
			// contained this room.
			foreach (Entity entity in Hospital.Instance.m_characters)
			{
				if (entity.GetComponent<BehaviorJanitor>() != null)
				{
					entity.GetComponent<BehaviorJanitor>().m_state.m_assignedRooms.Remove(room);
					roomUndoObject.AddJanitorAssignedRoom(entity.GetComponent<BehaviorJanitor>());
				}
			}

			if (room.m_roomPersistentData.m_department != null)
			{
				room.m_roomPersistentData.m_department.GetEntity().RemoveRoom(room);
				roomUndoObject.SetDepartment(room.m_roomPersistentData.m_department.GetEntity());
			}
			
			foreach (Entity entity in Hospital.Instance.m_characters)
			{
				// Paramedics keep their home room reference. Every other employee based here loses
				// it, gets a no-workspace notification and is flagged so the same condition is
				// marked as already reported.
				if (entity.GetComponent<EmployeeComponent>() != null && entity.GetComponent<BehaviorParamedic>() == null && entity.GetComponent<EmployeeComponent>().m_state.m_homeRoom == room)
				{
					entity.GetComponent<EmployeeComponent>().m_state.m_homeRoom = null;
					roomUndoObject.AddEmployeeHomeRoom(entity.GetComponent<EmployeeComponent>());

					NotificationManager.GetInstance().AddMessage(entity, "NOTIF_NO_WORKSPACE", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					entity.GetComponent<EmployeeComponent>().m_state.m_noWorkSpaceReported = true;
				}
				if (entity.GetComponent<BehaviorJanitor>() != null && entity.GetComponent<BehaviorJanitor>().m_state.m_room == room)
				{
					entity.GetComponent<BehaviorJanitor>().m_state.m_room = null;
					roomUndoObject.SetJanitor(entity.GetComponent<BehaviorJanitor>());
				}

				BehaviorPatient patient = entity.GetComponent<BehaviorPatient>();
				if (patient!=null && patient.m_state.m_waitingRoom == room)
				{
					patient.m_state.m_waitingRoom = null;
					roomUndoObject.AddPatientInWaitingRoom(patient);
				}
			}

			foreach (ProcedureScript script in ProcedureManager.GetInstance().m_scriptEntities)
			{
				if (script.m_stateData.m_procedureScene.m_room == room)
				{
					script.m_stateData.m_procedureScene.m_room = null;
					roomUndoObject.AddProcedureScriptRoom(script);
				}
			}

			// Clearing the tiles also resets their access rights to PEDESTRIAN, through MarkTiles'
			// delete path.
			MarkTiles(room, true);

			// The room object is destroyed only when the undo object reports IsFake. Otherwise it
			// is left alive.
			if (roomUndoObject.IsFake())
			{
				room.Destroy();
			}
		}

		/// <summary>
		/// Walks the room's bounding box from m_positionBottom to m_positionTop inclusive and
		/// writes every tile that IsPositionInRoom accepts. It sets the tile to the room, or to
		/// null when deleting. It overwrites whatever was stored there, so callers must crop or
		/// unmark other rooms first.
		/// </summary>
		public void MarkTiles(Room room, bool delete = false)
		{
			for (int i = room.m_roomPersistentData.m_positionBottom.m_x; i <= room.m_roomPersistentData.m_positionTop.m_x; i++)
			{
				for (int j = room.m_roomPersistentData.m_positionBottom.m_y; j <= room.m_roomPersistentData.m_positionTop.m_y; j++)
				{
					if (room.IsPositionInRoom(new Vector2i(i, j)))
					{
						m_roomTiles[i, j] = delete ? null : room;
						if (delete)
						{
							m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i, j] = AccessRights.PEDESTRIAN;
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the room's department to the objects on each of its tiles, or the hospital's
		/// default department when delete is set. printDifferences is forwarded only on the
		/// non-delete path.
		/// </summary>
		public void MarkRoomDepartmentToObjects(Room room, bool delete = false, bool printDifferences = false, bool undo = false)
		{
			Department department = room.m_roomPersistentData.m_department.GetEntity();

			for (int i = room.m_roomPersistentData.m_positionBottom.m_x; i <= room.m_roomPersistentData.m_positionTop.m_x; i++)
			{
				for (int j = room.m_roomPersistentData.m_positionBottom.m_y; j <= room.m_roomPersistentData.m_positionTop.m_y; j++)
				{
					if (room.IsPositionInRoom(new Vector2i(i, j)))
					{
						if (delete)
						{
							SetDepartmentToAllObjects(new Vector2i(i, j), Hospital.Instance.m_defaultDepartment, room, false);
						}
						else
						{
							SetDepartmentToAllObjects(new Vector2i(i, j), department, room, printDifferences);
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves every object on one tile into the given department, checking the centre,
		/// attachment and four side slots in turn. An object is removed from a different previous
		/// department and added to the new one only if that department's object list does not
		/// already hold it, so repeated calls do not create duplicates.
		/// </summary>
		public void SetDepartmentToAllObjects(Vector2i position, Department department, Room room, bool printDifferences)
		{
			if (m_tileObjects[position.m_x, position.m_y].m_centerObject != null)
			{
				if (m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department != null &&
				    m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department.GetEntity() != null && 
				    m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department.GetEntity() != department)
				{
					m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department.GetEntity().RemoveObject(m_tileObjects[position.m_x, position.m_y].m_centerObject);
					if (printDifferences)
					{
						m_tileObjects[position.m_x, position.m_y].m_centerObject.LogWarning("Object had wrong department " + m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_position + " " + m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department.GetEntity().GetDepartmentType().DatabaseID);
					}

					m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department = department;
				}
				// Workspace ownership is checked for the centre object only when the department is
				// a real one, not the default department used on deletion.
				if (department != null && department != Hospital.Instance.m_defaultDepartment)
				{
					UpdateWorkspaceDepartment(m_tileObjects[position.m_x, position.m_y].m_centerObject, department, room);
				}
				if (department != null && !department.m_departmentPersistentData.m_objects.Contains(m_tileObjects[position.m_x, position.m_y].m_centerObject))
				{
					department.AddObject(m_tileObjects[position.m_x, position.m_y].m_centerObject);
				}
			}

			// Unlike the centre slot, the attachment's department is always overwritten, even to
			// null. Its workspace check runs for any non-null department, and
			// UpdateWorkspaceDepartment itself then skips the default department.
			if (m_tileObjects[position.m_x, position.m_y].m_attachmentObject != null)
			{
				if (m_tileObjects[position.m_x, position.m_y].m_attachmentObject.m_state.m_department != null &&
				    m_tileObjects[position.m_x, position.m_y].m_attachmentObject.m_state.m_department.GetEntity() != null &&
				    m_tileObjects[position.m_x, position.m_y].m_attachmentObject.m_state.m_department.GetEntity() != department)
				{
					m_tileObjects[position.m_x, position.m_y].m_attachmentObject.m_state.m_department.GetEntity().RemoveObject(m_tileObjects[position.m_x, position.m_y].m_attachmentObject);
				}
				m_tileObjects[position.m_x, position.m_y].m_attachmentObject.m_state.m_department = department;
				if (department != null)
				{
					UpdateWorkspaceDepartment(m_tileObjects[position.m_x, position.m_y].m_attachmentObject, department, room);
				}
				if (department != null && !department.m_departmentPersistentData.m_objects.Contains(m_tileObjects[position.m_x, position.m_y].m_attachmentObject))
				{
					department.AddObject(m_tileObjects[position.m_x, position.m_y].m_attachmentObject);
				}
			}

			// The four side slots get the same department move, but no workspace ownership check.
			if (m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null)
			{
				if (m_tileObjects[position.m_x, position.m_y].m_ObjectNE.m_state.m_department != null &&
				    m_tileObjects[position.m_x, position.m_y].m_ObjectNE.m_state.m_department.GetEntity() != null &&
				    m_tileObjects[position.m_x, position.m_y].m_ObjectNE.m_state.m_department.GetEntity() != department)
				{
					m_tileObjects[position.m_x, position.m_y].m_ObjectNE.m_state.m_department.GetEntity().RemoveObject(m_tileObjects[position.m_x, position.m_y].m_ObjectNE);
				}
				m_tileObjects[position.m_x, position.m_y].m_ObjectNE.m_state.m_department = department;
				if (department != null && !department.m_departmentPersistentData.m_objects.Contains(m_tileObjects[position.m_x, position.m_y].m_ObjectNE))
				{
					department.AddObject(m_tileObjects[position.m_x, position.m_y].m_ObjectNE);
				}
			}

			if (m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null)
			{
				if (m_tileObjects[position.m_x, position.m_y].m_ObjectNW.m_state.m_department != null &&
				    m_tileObjects[position.m_x, position.m_y].m_ObjectNW.m_state.m_department.GetEntity() != null &&
				    m_tileObjects[position.m_x, position.m_y].m_ObjectNW.m_state.m_department.GetEntity() != department)
				{
					m_tileObjects[position.m_x, position.m_y].m_ObjectNW.m_state.m_department.GetEntity().RemoveObject(m_tileObjects[position.m_x, position.m_y].m_ObjectNW);
				}
				m_tileObjects[position.m_x, position.m_y].m_ObjectNW.m_state.m_department = department;
				if (department != null && !department.m_departmentPersistentData.m_objects.Contains(m_tileObjects[position.m_x, position.m_y].m_ObjectNW))
				{
					department.AddObject(m_tileObjects[position.m_x, position.m_y].m_ObjectNW);
				}
			}

			if (m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null)
			{
				if (m_tileObjects[position.m_x, position.m_y].m_ObjectSE.m_state.m_department != null &&
				    m_tileObjects[position.m_x, position.m_y].m_ObjectSE.m_state.m_department.GetEntity() != null &&
				    m_tileObjects[position.m_x, position.m_y].m_ObjectSE.m_state.m_department.GetEntity() != department)
				{
					m_tileObjects[position.m_x, position.m_y].m_ObjectSE.m_state.m_department.GetEntity().RemoveObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSE);
				}
				m_tileObjects[position.m_x, position.m_y].m_ObjectSE.m_state.m_department = department;
				if (department != null && !department.m_departmentPersistentData.m_objects.Contains(m_tileObjects[position.m_x, position.m_y].m_ObjectSE))
				{
					department.AddObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSE);
				}
			}

			if (m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null)
			{
				if (m_tileObjects[position.m_x, position.m_y].m_ObjectSW.m_state.m_department != null &&
				    m_tileObjects[position.m_x, position.m_y].m_ObjectSW.m_state.m_department.GetEntity() != null &&
				    m_tileObjects[position.m_x, position.m_y].m_ObjectSW.m_state.m_department.GetEntity() != department)
				{
					m_tileObjects[position.m_x, position.m_y].m_ObjectSW.m_state.m_department.GetEntity().RemoveObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSW);
				}
				m_tileObjects[position.m_x, position.m_y].m_ObjectSW.m_state.m_department = department;
				if (department != null && !department.m_departmentPersistentData.m_objects.Contains(m_tileObjects[position.m_x, position.m_y].m_ObjectSW))
				{
					department.AddObject(m_tileObjects[position.m_x, position.m_y].m_ObjectSW);
				}
			}
		}

		/// <summary>
		/// Only objects tagged pc or janitor_workspace, placed in a non-default department, are
		/// checked. For the day and the night owner separately, the workspace is reset if the
		/// owner's department differs from this one. It is also reset if the room at the object's
		/// position is not the owner's home room. Both checks can fire for the same owner.
		/// </summary>
		public void UpdateWorkspaceDepartment(TileObject tileObject, Department department, Room room)
		{
			if (tileObject.HasTag("pc") || tileObject.HasTag("janitor_workspace"))
			{
				if (department != Hospital.Instance.m_defaultDepartment)
				{
					Entity occupantDay = tileObject.GetWorkspaceOwner(Shift.DAY);

					if (occupantDay != null && occupantDay.GetComponent<EmployeeComponent>() != null)
					{
						EmployeeComponent employeeDay = occupantDay.GetComponent<EmployeeComponent>();
						if (employeeDay.m_state.m_department != department)
						{
							occupantDay.LogWarning("Reset workspace for employee at different department");
							occupantDay.GetComponent<EmployeeComponent>().ResetWorkspace(true);
						}
						// The room at the object's position is looked up on the object's own floor
						// through MapScriptInterface, not through this floor's grid.
						if (MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex()) != employeeDay.m_state.m_homeRoom.GetEntity())
						{
							occupantDay.LogWarning("Reset employee with workspace object not in their home room");
							occupantDay.GetComponent<EmployeeComponent>().ResetWorkspace(true);
						}
					}
				
					Entity occupantNight = tileObject.GetWorkspaceOwner(Shift.NIGHT);

					if (occupantNight != null && occupantNight.GetComponent<EmployeeComponent>() != null)
					{
						EmployeeComponent employeeNight = occupantNight.GetComponent<EmployeeComponent>();
						if (employeeNight.m_state.m_department != department)
						{
							occupantNight.LogWarning("Reset workspace for employee at different department");
							occupantNight.GetComponent<EmployeeComponent>().ResetWorkspace(true);
						}
						if (MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex()) != employeeNight.m_state.m_homeRoom.GetEntity())
						{
							occupantNight.LogWarning("Reset employee with workspace object not in their home room");
							occupantNight.GetComponent<EmployeeComponent>().ResetWorkspace(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Out-of-map positions log a warning and count as not blocking, rather than throwing. A
		/// null tag list uses the overload without exceptions.
		/// </summary>
		public bool IsAnyBlockingObjectAt(Vector2i position, List<string> nonBlockingTags = null)
		{
			if (position.m_x >= 0 && position.m_y >= 0 && position.m_x < m_size.m_x && position.m_y < m_size.m_y)
			{
				return nonBlockingTags == null ? m_tileObjects[position.m_x, position.m_y].IsAnyObjectBlocking(): m_tileObjects[position.m_x, position.m_y].IsAnyObjectBlocking(nonBlockingTags);
			}

			UnityEngine.Debug.LogWarning("Out of map " + position.m_x + ", " + position.m_y);
			return false;
		}

		/// <summary>
		/// Checks the centre and the four side slots only; the attachment slot is not considered.
		/// The position is not bounds-checked, so it must lie on the map.
		/// </summary>
		public bool IsAnyObjectAt(Vector2i position)
		{
			return m_tileObjects[position.m_x, position.m_y].m_centerObject != null ||
					m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null ||
					m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null ||
					m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null ||
					m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null;
		}

		/// <summary>
		/// Unlike the overload without tags, this one also checks the attachment slot. It returns
		/// true as soon as any occupied slot carries one of the tags.
		/// </summary>
		public bool IsAnyObjectAt(Vector2i position, string[] tags)
		{
			return (m_tileObjects[position.m_x, position.m_y].m_centerObject != null && m_tileObjects[position.m_x, position.m_y].m_centerObject.HasAnyTag(tags)) ||
					(m_tileObjects[position.m_x, position.m_y].m_attachmentObject != null && m_tileObjects[position.m_x, position.m_y].m_attachmentObject.HasAnyTag(tags)) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNW.HasAnyTag(tags)) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNE.HasAnyTag(tags)) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSE.HasAnyTag(tags)) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSW.HasAnyTag(tags));
		}

		/// <summary>
		/// Only the four side slots are checked, and they count only when their database entry is
		/// marked AttachedToWall.
		/// </summary>
		public bool IsAnyWallObjectAt(Vector2i position)
		{
			return (m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNW.m_state.m_gameDBObject.Entry.AttachedToWall) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNE.m_state.m_gameDBObject.Entry.AttachedToWall) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSE.m_state.m_gameDBObject.Entry.AttachedToWall) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSW.m_state.m_gameDBObject.Entry.AttachedToWall);
		}

		/// <summary>
		/// True when the centre or any side slot holds an object with a prefab parent. The
		/// attachment slot is not checked.
		/// </summary>
		public bool IsAnyPrefabObjectAt(Vector2i position)
		{
			return (m_tileObjects[position.m_x, position.m_y].m_centerObject != null && m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_prefabParent != null) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNW.m_state.m_prefabParent != null) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNE.m_state.m_prefabParent != null) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSE.m_state.m_prefabParent != null) ||
					(m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSW.m_state.m_prefabParent != null);
		}
	}
}
