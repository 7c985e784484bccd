/*
 * Computes tile reachability and wires up and tidies map state for one floor. FloodFillAllowDoors
 * spreads reachable marks across the tile grid, crossing a wall edge only where there is no wall
 * or there is a passable door. The tile-event handlers switch tagged objects between two animation
 * frames and lights, then refresh room lights. Other routines rebuild waiting-room neighbour
 * lists, link paired sliding doors, and remove broken objects or wall data. All of them read and
 * write the shared m_mapPersistentData layers, m_roomTiles and m_tileObjects grids indexed [x, y].
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public partial class Floor : NavigationInfoProvider
	{
		/// <summary>
		/// Repeated sweep flood fill over result, where 2 marks a cell not yet reached, 1 marks a
		/// reached cell whose neighbours are still to be tried, and 0 marks a cell already expanded
		/// from. Cells only ever move 2 to 1 to 0, so each cell is expanded from at most once and
		/// the outer loop must end. A step into a neighbour needs all of these: no wall on the
		/// shared edge, or a passable door on it; enough access rights on the logistics layer, or a
		/// BIOHAZARD tile; a real floor type; and a room whose type needs no more than
		/// accessRights.
		/// </summary>
		public void FloodFillAllowDoors(byte[,] result, AccessRights accessRights)
		{
			// Set to true by any step in a sweep, so one more full sweep runs after the last sweep
			// that reached anything new.
			bool reachedNew = true;
			GameDBFloorType noFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
			while (reachedNew)
			{
				reachedNew = false;
				// The border ring (index 0 and Size - 1) is never used as a starting cell, but the
				// runs below can still mark cells on it.
				int x = 1;
				while (x < Size.m_x - 1)
				{
					int y = 1;
					while (y < Size.m_y - 1)
					{
						// Each run walks in a straight line from (x, y) and keeps going while the
						// cell it stands on is 1, so a corridor fills in one pass instead of one
						// cell per sweep.
						int runX = x;
						int runY = y;
						// Moving to x + 1 checks the SE wall of the destination tile, so a tile's
						// SE wall is the edge it shares with tile x - 1. The westward run below
						// checks the SE wall of its own tile for the same reason.
						while (runX < Size.m_x - 1 && result[runX, y] == 1 && ((m_mapPersistentData.m_tileWalls[runX + 1, y].m_wallSE == null || (m_mapPersistentData.m_tileWalls[runX + 1, y].m_doorSE != null && m_mapPersistentData.m_tileWalls[runX + 1, y].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)) && result[runX + 1, y] == 2 && (accessRights >= m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[runX + 1, y] || m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[runX + 1, y] == AccessRights.BIOHAZARD) && m_mapPersistentData.m_tiles[runX + 1, y].FloorType != noFloorType && (m_roomTiles[runX + 1, y] == null || m_roomTiles[runX + 1, y].m_roomPersistentData.m_roomType.Entry.AccessRights <= accessRights)))
						{
							result[runX + 1, y] = 1;
							reachedNew = true;
							runX++;
						}
						// The SW wall of tile (x, y + 1) is the edge it shares with (x, y), so the
						// SW wall lies between a tile and the tile at y - 1.
						while (runY < Size.m_y - 1 && result[x, runY] == 1 && ((m_mapPersistentData.m_tileWalls[x, runY + 1].m_wallSW == null || (m_mapPersistentData.m_tileWalls[x, runY + 1].m_doorSW != null && m_mapPersistentData.m_tileWalls[x, runY + 1].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)) && result[x, runY + 1] == 2 && (accessRights >= m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x, runY + 1] || m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x, runY + 1] == AccessRights.BIOHAZARD) && m_mapPersistentData.m_tiles[x, runY + 1].FloorType != noFloorType && (m_roomTiles[x, runY + 1] == null || m_roomTiles[x, runY + 1].m_roomPersistentData.m_roomType.Entry.AccessRights <= accessRights)))
						{
							result[x, runY + 1] = 1;
							reachedNew = true;
							runY++;
						}
						// Both runs restart from the sweep cell, so the backward runs start at (x,
						// y) and do not continue from where the forward runs stopped.
						runX = x;
						runY = y;
						while (runX > 0 && result[runX, y] == 1 && ((m_mapPersistentData.m_tileWalls[runX, y].m_wallSE == null || (m_mapPersistentData.m_tileWalls[runX, y].m_doorSE != null && m_mapPersistentData.m_tileWalls[runX, y].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)) && result[runX - 1, y] == 2 && (accessRights >= m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[runX - 1, y] || m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[runX - 1, y] == AccessRights.BIOHAZARD) && m_mapPersistentData.m_tiles[runX - 1, y].FloorType != noFloorType && (m_roomTiles[runX - 1, y] == null || m_roomTiles[runX - 1, y].m_roomPersistentData.m_roomType.Entry.AccessRights <= accessRights)))
						{
							result[runX - 1, y] = 1;
							reachedNew = true;
							runX--;
						}
						while (runY > 0 && result[x, runY] == 1 && ((m_mapPersistentData.m_tileWalls[x, runY].m_wallSW == null || (m_mapPersistentData.m_tileWalls[x, runY].m_doorSW != null && m_mapPersistentData.m_tileWalls[x, runY].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)) && result[x, runY - 1] == 2 && (accessRights >= m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x, runY - 1] || m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x, runY - 1] == AccessRights.BIOHAZARD) && m_mapPersistentData.m_tiles[x, runY - 1].FloorType != noFloorType && (m_roomTiles[x, runY - 1] == null || m_roomTiles[x, runY - 1].m_roomPersistentData.m_roomType.Entry.AccessRights <= accessRights)))
						{
							result[x, runY - 1] = 1;
							reachedNew = true;
							runY--;
						}
						// Marks the sweep cell as expanded, so it is never tried as a starting
						// cell again. Cells that the runs marked ahead of (x, y) stay at 1 and are
						// expanded later in this sweep or in the next one.
						if (result[x, y] == 1)
						{
							result[x, y] = 0;
						}
						y++;
					}
					x++;
				}
			}
		}

		/// <summary>
		/// Links each sliding door to the door beside it in the direction it slides, or clears the
		/// link when that slot has no door. SW doors pair along x and SE doors pair along y. For
		/// example, a SW door at (4, 7) with SlideDirection -1 links to the SW door at (5, 7), and
		/// with SlideDirection 1 it links to the one at (3, 7). A door whose SlideDirection is
		/// neither 1 nor -1 keeps its old link. Starting at 1 and stopping at Size - 2 keeps the x
		/// ± 1 and y ± 1 reads inside the array.
		/// </summary>
		public void ConnectDoors()
		{
			int x = 1;
			while (x < Size.m_x - 1)
			{
				int y = 1;
				while (y < Size.m_y - 1)
				{
					if (m_mapPersistentData.m_tileWalls[x, y].m_doorSW != null && m_mapPersistentData.m_tileWalls[x, y].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection == -1)
					{
						if (m_mapPersistentData.m_tileWalls[x + 1, y].m_doorSW != null)
						{
							m_mapPersistentData.m_tileWalls[x, y].m_doorSW.m_state.m_neighbourDoor = m_mapPersistentData.m_tileWalls[x + 1, y].m_doorSW;
						}
						else
						{
							m_mapPersistentData.m_tileWalls[x, y].m_doorSW.m_state.m_neighbourDoor = (Door)null;
						}
					}
					if (m_mapPersistentData.m_tileWalls[x, y].m_doorSW != null && m_mapPersistentData.m_tileWalls[x, y].m_doorSW.m_state.m_gameDBDoor.Entry.SlideDirection == 1)
					{
						if (m_mapPersistentData.m_tileWalls[x - 1, y].m_doorSW != null)
						{
							m_mapPersistentData.m_tileWalls[x, y].m_doorSW.m_state.m_neighbourDoor = m_mapPersistentData.m_tileWalls[x - 1, y].m_doorSW;
						}
						else
						{
							m_mapPersistentData.m_tileWalls[x, y].m_doorSW.m_state.m_neighbourDoor = (Door)null;
						}
					}
					if (m_mapPersistentData.m_tileWalls[x, y].m_doorSE != null && m_mapPersistentData.m_tileWalls[x, y].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection == 1)
					{
						if (m_mapPersistentData.m_tileWalls[x, y + 1].m_doorSE != null)
						{
							m_mapPersistentData.m_tileWalls[x, y].m_doorSE.m_state.m_neighbourDoor = m_mapPersistentData.m_tileWalls[x, y + 1].m_doorSE;
						}
						else
						{
							m_mapPersistentData.m_tileWalls[x, y].m_doorSE.m_state.m_neighbourDoor = (Door)null;
						}
					}
					if (m_mapPersistentData.m_tileWalls[x, y].m_doorSE != null && m_mapPersistentData.m_tileWalls[x, y].m_doorSE.m_state.m_gameDBDoor.Entry.SlideDirection == -1)
					{
						if (m_mapPersistentData.m_tileWalls[x, y - 1].m_doorSE != null)
						{
							m_mapPersistentData.m_tileWalls[x, y].m_doorSE.m_state.m_neighbourDoor = m_mapPersistentData.m_tileWalls[x, y - 1].m_doorSE;
						}
						else
						{
							m_mapPersistentData.m_tileWalls[x, y].m_doorSE.m_state.m_neighbourDoor = (Door)null;
						}
					}
					y++;
				}
				x++;
			}
		}

		/// <summary>
		/// Turns every object tagged "queue_next" to frame 0 with its light off. OnOpenForPatients
		/// sets frame 1 with the light on, so the two handlers work as a pair. Room lights are
		/// updated once, after all tiles have been processed.
		/// </summary>
		public void OnCloseForPatients()
		{
			for (int i = 0; i < m_size.m_x; i++)
			{
				for (int j = 0; j < m_size.m_y; j++)
				{
					// Walks over an array built from the tile's objects, not over the live
					// collection.
					foreach (TileObject tileObject in m_tileObjects[i, j].GetAllObjects().ToArray())
					{
						if (tileObject.HasTag("queue_next"))
						{
							tileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
							tileObject.SetLightEnabled(false);
						}
					}
				}
			}
			UpdateRoomLights();
		}

		/// <summary>
		/// Same frame-0 and light-off switch as OnCloseForPatients, but for objects tagged "tv".
		/// </summary>
		public void OnClosedForDayShift()
		{
			for (int i = 0; i < m_size.m_x; i++)
			{
				for (int j = 0; j < m_size.m_y; j++)
				{
					foreach (TileObject tileObject in m_tileObjects[i, j].GetAllObjects().ToArray())
					{
						if (tileObject.HasTag("tv"))
						{
							tileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
							tileObject.SetLightEnabled(false);
						}
					}
				}
			}
			UpdateRoomLights();
		}

		public void OnOpenForPatients()
		{
			for (int i = 0; i < m_size.m_x; i++)
			{
				for (int j = 0; j < m_size.m_y; j++)
				{
					foreach (TileObject tileObject in m_tileObjects[i, j].GetAllObjects().ToArray())
					{
						if (tileObject.HasTag("queue_next"))
						{
							tileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
							tileObject.SetLightEnabled(true);
						}
					}
				}
			}
			UpdateRoomLights();
		}

		/// <summary>
		/// Rebuilds the neighbour data of every room. First every room's nearby lists are cleared.
		/// Each waiting room then collects the distinct rooms on its own floor, within its range
		/// widened by Expand(7), that accept outpatients or carry the "lab_specialist_workspace"
		/// tag, and recounts its chairs. In a second pass, every outpatient room is added to the
		/// closest waiting room of its own department. The clearing has to come first, because the
		/// second pass appends to lists that the first pass has already filled.
		/// </summary>
		public void UpdateWaitingRoomData()
		{
			GameDBRoomType waitingRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
			foreach (Room room in m_rooms)
			{
				room.m_roomPersistentData.m_nearbyRooms.Clear();
				room.m_roomPersistentData.m_nearbyRoomTypeCount.Clear();
				// Passes only for waiting rooms. Rooms of other types are left with empty nearby
				// lists unless the second pass adds to them.
				if (!(room.m_roomPersistentData.m_roomType != waitingRoomType))
				{
					Range2i range = room.GetRange().Expand(7);
					// Clamps the widened range to the map. Start is floored at 0 and end is capped
					// at the map size, and the loops below treat end as exclusive. For example, a
					// range starting at -3 on a 60-wide map with end 66 becomes 0..60.
					Range2i clampedRange = new Range2i(new Vector2i(System.Math.Max(0, range.m_start.m_x), System.Math.Max(0, range.m_start.m_y)), new Vector2i(System.Math.Min(m_mapPersistentData.m_size.m_x, range.m_end.m_x), System.Math.Min(m_mapPersistentData.m_size.m_y, range.m_end.m_y)));
					for (int i = clampedRange.m_start.m_x; i < clampedRange.m_end.m_x; i++)
					{
						for (int j = clampedRange.m_start.m_y; j < clampedRange.m_end.m_y; j++)
						{
							Room nearbyRoom = m_roomTiles[i, j];
							// The Contains check stops a room that spans several tiles from being
							// added and counted more than once.
							if (nearbyRoom != null && !(nearbyRoom == room) && nearbyRoom.GetFloorIndex() == room.GetFloorIndex() && (nearbyRoom.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients || nearbyRoom.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace")) && !room.m_roomPersistentData.m_nearbyRooms.Contains(nearbyRoom))
							{
								room.m_roomPersistentData.m_nearbyRooms.Add(nearbyRoom);
								room.CountNearbyRoomType(nearbyRoom.m_roomPersistentData.m_roomType.Entry);
							}
						}
					}
					room.CountChairs(this);
				}
			}
			foreach (Room outpatientRoom in m_rooms)
			{
				if (outpatientRoom.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients)
				{
					// A room may have no reachable waiting room. In that case this returns null,
					// and the room is not added anywhere.
					Room closestWaitingRoom = MapScriptInterface.Instance.FindRoomClosestToOtherRoom(waitingRoomType, outpatientRoom.m_roomPersistentData.m_department.GetEntity(), outpatientRoom);
					if (closestWaitingRoom != null && !closestWaitingRoom.m_roomPersistentData.m_nearbyRooms.Contains(outpatientRoom))
					{
						closestWaitingRoom.m_roomPersistentData.m_nearbyRooms.Add(outpatientRoom);
						closestWaitingRoom.CountNearbyRoomType(outpatientRoom.m_roomPersistentData.m_roomType.Entry);
					}
				}
			}
		}

		/// <summary>
		/// Maps a screen-space tile to map space and reports which single wall borders the tile,
		/// turned back into the camera's frame. The four cases are: the tile's own SW wall gives
		/// SW, its own SE wall gives SE, the SE wall of tile x + 1 gives NW, and the SW wall of
		/// tile y + 1 gives NE. Each case requires the other three walls to be absent, so a corner
		/// tile or a tile with no wall returns None. Positions on the border ring also return None,
		/// which keeps the +1 reads inside the array.
		/// </summary>
		public Direction GetWallDirection(Vector2i tilePosition)
		{
			Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(tilePosition.m_x, tilePosition.m_y);
			if (rotatedPosition.m_x < 1 || rotatedPosition.m_x >= m_size.m_x - 1 || rotatedPosition.m_y < 1 || rotatedPosition.m_y >= m_size.m_y - 1)
			{
				return Direction.None;
			}
			if (m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSW != null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSE == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallSE == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallSW == null)
			{
				return IsometricCameraUtils.GetRotatedDirection(Direction.SW);
			}
			if (m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSW == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSE != null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallSE == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallSW == null)
			{
				return IsometricCameraUtils.GetRotatedDirection(Direction.SE);
			}
			if (m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSW == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSE == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallSE != null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallSW == null)
			{
				return IsometricCameraUtils.GetRotatedDirection(Direction.NW);
			}
			if (m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSW == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSE == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallSE == null && m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallSW != null)
			{
				return IsometricCameraUtils.GetRotatedDirection(Direction.NE);
			}
			return Direction.None;
		}

		/// <summary>
		/// Samples a 5 × 5 lattice at offsets -10, -5, 0, 5 and 10 around the position, 25 points
		/// in all. A sample outside the interior counts as outdoors, so the divisor is always 25
		/// and can never be zero. For example, 15 indoor samples give 15 / 25 = 0.6.
		/// </summary>
		public float GetIndoorOutdoorRatio(Vector2i position)
		{
			int indoorCount = 0;
			int outdoorCount = 0;
			for (int i = position.m_x - 10; i <= position.m_x + 10; i += 5)
			{
				for (int j = position.m_y - 10; j <= position.m_y + 10; j += 5)
				{
					Vector2i samplePosition = new Vector2i(i, j);
					if (IsInBounds(samplePosition))
					{
						if (IsOutdoors(samplePosition))
						{
							outdoorCount++;
						}
						else
						{
							indoorCount++;
						}
						continue;
					}
					outdoorCount++;
				}
			}
			return (float)indoorCount / (float)(indoorCount + outdoorCount);
		}

		/// <summary>
		/// Strict comparisons leave out the outer ring of tiles as well as anything past it.
		/// </summary>
		private bool IsInBounds(Vector2i position)
		{
			return position.m_x > 0 && position.m_y > 0 && position.m_x < m_size.m_x - 1 && position.m_y < m_size.m_y - 1;
		}

		/// <summary>
		/// Counts only cells whose foundation value is exactly 2.
		/// </summary>
		public int CountFoundations()
		{
			int foundationCount = 0;
			for (int i = 0; i < m_size.m_x; i++)
			{
				for (int j = 0; j < m_size.m_y; j++)
				{
					if (m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] == 2)
					{
						foundationCount++;
					}
				}
			}
			return foundationCount;
		}

		public void FindSpawners()
		{
			m_spawners = MapScriptInterface.Instance.FindAllCenterObjectsWithTag(m_floorIndex, "marker_spawn");
		}

		/// <summary>
		/// Looks for anything that could cover a position by walking away from it diagonally: tiles
		/// (x + i, y + i) for i from 1 to distance - 1, then the tiles next to that diagonal,
		/// shifted by one in x and then by one in y, for 1 to distance - 2. With the default
		/// distance of 5 that is 4 + 3 + 3 = 10 tiles. The search stops at the first object (when
		/// objects is true) or the first SE or SW wall. Tiles past the far edge of the map are
		/// skipped.
		/// </summary>
		public static bool IsAnythingBehind(Vector2f worldPosition, Floor floor, int distance = 5, bool objects = true)
		{
			for (int i = 1; i < distance; i++)
			{
				Vector2i diagonalTile = new Vector2i((int)worldPosition.m_x + i, (int)worldPosition.m_y + i);
				if (diagonalTile.m_x >= floor.Size.m_x || diagonalTile.m_y >= floor.Size.m_y)
				{
					continue;
				}
				if (objects && floor.IsAnyObjectAt(diagonalTile))
				{
					return true;
				}
				if (floor.m_mapPersistentData.m_tileWalls[diagonalTile.m_x, diagonalTile.m_y].m_wallSE != null || floor.m_mapPersistentData.m_tileWalls[diagonalTile.m_x, diagonalTile.m_y].m_wallSW != null)
				{
					return true;
				}
			}
			for (int j = 1; j < distance - 1; j++)
			{
				Vector2i shiftedXTile = new Vector2i((int)worldPosition.m_x + j + 1, (int)worldPosition.m_y + j);
				if (shiftedXTile.m_x >= floor.Size.m_x || shiftedXTile.m_y >= floor.Size.m_y)
				{
					continue;
				}
				if (objects && floor.IsAnyObjectAt(shiftedXTile))
				{
					return true;
				}
				if (floor.m_mapPersistentData.m_tileWalls[shiftedXTile.m_x, shiftedXTile.m_y].m_wallSE != null || floor.m_mapPersistentData.m_tileWalls[shiftedXTile.m_x, shiftedXTile.m_y].m_wallSW != null)
				{
					return true;
				}
			}
			for (int k = 1; k < distance - 1; k++)
			{
				Vector2i shiftedYTile = new Vector2i((int)worldPosition.m_x + k, (int)worldPosition.m_y + k + 1);
				if (shiftedYTile.m_x >= floor.Size.m_x || shiftedYTile.m_y >= floor.Size.m_y)
				{
					continue;
				}
				if (objects && floor.IsAnyObjectAt(shiftedYTile))
				{
					return true;
				}
				if (floor.m_mapPersistentData.m_tileWalls[shiftedYTile.m_x, shiftedYTile.m_y].m_wallSE != null || floor.m_mapPersistentData.m_tileWalls[shiftedYTile.m_x, shiftedYTile.m_y].m_wallSW != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Destroys every object whose error counter is above zero. Each one is first taken out of
		/// every department, so no department keeps a reference to a destroyed object. A broken
		/// center object also takes its attachment with it, but only when the attachment has
		/// neither a user nor an owner.
		/// </summary>
		public void DeleteBrokenObjects()
		{
			for (int i = 0; i < m_size.m_x; i++)
			{
				for (int j = 0; j < m_size.m_y; j++)
				{
					if (m_tileObjects[i, j].m_centerObject != null && m_tileObjects[i, j].m_centerObject.m_state.m_error > 0)
					{
						m_tileObjects[i, j].LogError("Destroyed a broken object at " + i + ", " + j);
						foreach (Department department in Hospital.Instance.m_departments)
						{
							department.RemoveObject(m_tileObjects[i, j].m_centerObject);
						}
						m_tileObjects[i, j].m_centerObject.Destroy();
						m_tileObjects[i, j].m_centerObject = null;
						if (m_tileObjects[i, j].m_attachmentObject != null && m_tileObjects[i, j].m_attachmentObject.User == null && m_tileObjects[i, j].m_attachmentObject.Owner == null)
						{
							m_tileObjects[i, j].LogError("Destroyed attachment on a broken object at " + i + ", " + j);
							foreach (Department department in Hospital.Instance.m_departments)
							{
								department.RemoveObject(m_tileObjects[i, j].m_attachmentObject);
							}
							m_tileObjects[i, j].m_attachmentObject.Destroy();
							m_tileObjects[i, j].m_attachmentObject = null;
						}
					}
				}
			}
			// The index moves forward only when nothing was removed, because RemoveAt shifts the
			// next object into slot k.
			int k = 0;
			while (k < m_movingObjects.Count)
			{
				if (m_movingObjects[k].m_state.m_error > 0)
				{
					m_movingObjects[k].LogError("Destroyed a broken moving object");
					foreach (Department department in Hospital.Instance.m_departments)
					{
						department.RemoveObject(m_movingObjects[k]);
					}
					m_movingObjects[k].Destroy();
					m_movingObjects.RemoveAt(k);
				}
				else
				{
					k++;
				}
			}
		}

		/// <summary>
		/// Repairs opposite-wall data tile by tile. An opposite wall is dropped when the main wall
		/// on that side is gone. An opposite wall whose colour has red, green and blue all below
		/// 0.1 is replaced with the concrete-tiles wall in white. The removal runs first, so a wall
		/// cleared there is no longer non-null when the colour check runs.
		/// </summary>
		public void CleanupOppositeWalls()
		{
			GameDBWall concreteTilesWall = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");
			for (int i = 0; i < m_size.m_x; i++)
			{
				for (int j = 0; j < m_size.m_y; j++)
				{
					if (m_mapPersistentData.m_tileWalls[i, j].m_wallSE == null && m_mapPersistentData.m_tileWalls[i, j].m_wallSEOpposite != null)
					{
						m_mapPersistentData.m_tileWalls[i, j].m_wallSEOpposite = null;
						Debug.LogWarning("Cleaned up broken wallSEOpposite at " + i + ", " + j);
					}
					if (m_mapPersistentData.m_tileWalls[i, j].m_wallSW == null && m_mapPersistentData.m_tileWalls[i, j].m_wallSWOpposite != null)
					{
						m_mapPersistentData.m_tileWalls[i, j].m_wallSWOpposite = null;
						Debug.LogWarning("Cleaned up broken wallSWOpposite at " + i + ", " + j);
					}
					if (m_mapPersistentData.m_tileWalls[i, j].m_wallSEOpposite != null && m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEOpposite.r < 0.1f && m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEOpposite.g < 0.1f && m_mapPersistentData.m_tileWalls[i, j].m_wallColorSEOpposite.b < 0.1f)
					{
						SetWallSEOpposite(new Vector2i(i, j), concreteTilesWall, Color.white);
					}
					if (m_mapPersistentData.m_tileWalls[i, j].m_wallSWOpposite != null && m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWOpposite.r < 0.1f && m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWOpposite.g < 0.1f && m_mapPersistentData.m_tileWalls[i, j].m_wallColorSWOpposite.b < 0.1f)
					{
						SetWallSWOpposite(new Vector2i(i, j), concreteTilesWall, Color.white);
					}
				}
			}
		}

		/// <summary>
		/// Hands the tag to every tile's object container, one tile at a time.
		/// </summary>
		public void DeleteObjectsByTag(string tag)
		{
			for (int i = 0; i < m_size.m_x; i++)
			{
				for (int j = 0; j < m_size.m_y; j++)
				{
					m_tileObjects[i, j].DeleteObjectsByTag(tag);
				}
			}
		}

		/// <summary>
		/// Sets every foundation cell with value 3 back to 0 in two fixed areas: column x = 10 for
		/// rows 21 to 23, and every cell with x ≥ 11 and y ≥ 13. Cells with other values are left
		/// alone.
		/// </summary>
		public void ResetLocks()
		{
			for (int i = 21; i < 24; i++)
			{
				if (m_mapPersistentData.m_foundationsLayer.m_foundations[10, i] == 3)
				{
					m_mapPersistentData.m_foundationsLayer.m_foundations[10, i] = 0;
				}
			}
			for (int j = 11; j < m_size.m_x; j++)
			{
				for (int k = 13; k < m_size.m_y; k++)
				{
					if (m_mapPersistentData.m_foundationsLayer.m_foundations[j, k] == 3)
					{
						m_mapPersistentData.m_foundationsLayer.m_foundations[j, k] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Returns the stricter of two values: the access rights of the room type covering the
		/// tile, and the logistics-layer rights of the tile. A tile with no room returns the layer
		/// value alone.
		/// </summary>
		public AccessRights GetBiohazardAccessRights(Vector2i position)
		{
			if (m_roomTiles[position.m_x, position.m_y] != null)
			{
				AccessRights accessRights = m_roomTiles[position.m_x, position.m_y].m_roomPersistentData.m_roomType.Entry.AccessRights;
				if (accessRights > m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y])
				{
					return accessRights;
				}
			}
			return m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y];
		}

		private static GameDBFloorType sm_noFloor = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
	}
}
