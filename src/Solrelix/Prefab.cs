/*
 * Captures a rectangular area of a Floor into a Prefab: floor tiles, foundations, both faces of
 * each wall, doors, single-tile objects, composite objects and rooms. It keeps all of this in a
 * PrefabPersistentData whose lists can be saved, plus two-dimensional arrays that point at the
 * same entries for lookup by position. Either constructor fills those arrays and then
 * UpdateCostEstimation totals the database costs. CanBePlaced runs a chain of early-return checks
 * against a target floor, and Instantiate writes the chosen component groups back, using
 * InstantiateWalls and InstantiateDoors, then refreshes the floor's derived data.
 * CreateRotatedData and Rotate90CW build a new prefab turned a quarter clockwise, and most
 * placement steps read the hospital's current rotation state.
 */
using UnityEngine;
using GLib;
using System;

namespace Solrelix
{
	/// <summary>
	/// Copy/Paste implementation  
	/// Possibility to copy a room and a single tile
	/// Information about room and tiles positions etc
	/// Data will be cashed at runtime but not persistent
	/// 
	/// - Data structure is quick indexing and can be ignored for storage
	/// - Always ref to a persistent data structure that can be saved
	/// </summary>
	public class Prefab : GLib.Entity
	{	
		/// <summary>
		/// Bitmask of all five PrefabComponents flags. It is the default for CanBePlaced and
		/// Instantiate, which test each group with a bitwise AND against the mask they are given.
		/// </summary>
		public const int ALL_PREFAB_COMPONENTS = (int)PrefabComponents.WALLS | (int)PrefabComponents.DOORS | (int)PrefabComponents.OBJECTS | (int)PrefabComponents.ROOMS | (int)PrefabComponents.FLOORS;

		/// <summary>
		/// Single shared instance that GetWallsSafe returns for any out-of-range cell. Because it
		/// is static and shared, writing into it would change what every out-of-range lookup
		/// returns.
		/// </summary>
		public static PrefabTileWalls sm_emptyTileWalls = new PrefabTileWalls();

		/// <summary>
		/// Index over m_persistentData.m_tiles by [x,y]. It is sized to m_size, but a captured
		/// prefab fills only the first m_size-1 columns and rows, so the last column and row stay
		/// null.
		/// </summary>
		public PrefabTile[,] m_tiles;
		/// <summary>
		/// Index over m_persistentData.m_tileWalls. A captured prefab fills every cell up to
		/// m_size, because the extra column and row hold the walls on the far edges of the area.
		/// </summary>
		public PrefabTileWalls[,] m_tileWalls;
		/// <summary>
		/// Index over m_persistentData.m_tileObjects, filled like m_tiles, so the last column and
		/// row stay null.
		/// </summary>
		public PrefabTileObjects[,] m_tileObjects;
		/// <summary>
		/// Saved form of the prefab. The index arrays hold the same objects as these lists, so a
		/// change made through either one is seen by both.
		/// </summary>
		public PrefabPersistentData m_persistentData;
		/// <summary>
		/// Sum of database Cost values. UpdateCostEstimation recomputes it at the end of each
		/// constructor, and nothing else in this class changes it.
		/// </summary>
		public int m_costEstimation;

		/// <summary>
		/// Copies the inclusive area start..end from the floor. Every position stored in the prefab
		/// is relative to start, so the first tile is at (0,0).
		/// </summary>
		public Prefab(Floor floor, Vector2i start, Vector2i end)
		{			
			m_persistentData = new PrefabPersistentData();
			m_persistentData.m_tiles = new System.Collections.Generic.List<PrefabTile>();
			m_persistentData.m_tileWalls = new System.Collections.Generic.List<PrefabTileWalls>();
			m_persistentData.m_compositeObjects = new System.Collections.Generic.List<CompositeObjectPersistentData>();
			m_persistentData.m_tileObjects = new System.Collections.Generic.List<PrefabTileObjects>();
			m_persistentData.m_rooms = new System.Collections.Generic.List<PrefabRoom>();
			// Example: start (10,5) and end (12,7) give a size of (4,4). Tiles then cover 3x3,
			// that is x 10..12 and y 5..7, and the extra column and row are left for the walls on
			// the far sides.
			m_persistentData.m_size = end - start + new Vector2i(2, 2);

			m_tiles = new PrefabTile[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
			m_tileWalls = new PrefabTileWalls[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
			m_tileObjects = new PrefabTileObjects[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
			// Tiles stop at size-1, which is exactly the inclusive area. Each tile copies the
			// floor type, colour and foundation value from the map at the same offset from start.
			for (int x = 0; x < m_persistentData.m_size.m_x - 1; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_y - 1; y++)
				{
					m_tiles[x ,y] = new PrefabTile(new Vector2i(x ,y) );
					m_tiles[x ,y].m_floorType = floor.m_mapPersistentData.m_tiles[x + start.m_x ,y + start.m_y].FloorType;
					m_tiles[x ,y].m_materialColor = floor.m_mapPersistentData.m_tiles[x + start.m_x ,y + start.m_y].Color;
					m_tiles[x ,y].m_foundations = floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + start.m_x, y + start.m_y];
					// The same object goes into the array and into the saved list.
					m_persistentData.m_tiles.Add(m_tiles[x ,y]);
				}
			}
			// Walls run over the full size, one column and one row past end, so the walls along
			// the far edges of the copied tiles are stored on the next cell.
			for (int x = 0; x < m_persistentData.m_size.m_x; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_y; y++)
				{
					m_tileWalls[x ,y] = new PrefabTileWalls();
					m_tileWalls[x ,y].m_position = new Vector2i(x ,y);
					// On the last row the SE faces are set to null, and on the last column the SW
					// faces, so only walls that border copied tiles are kept. The colour fields
					// below are copied for every cell either way.
					m_tileWalls[x ,y].m_wallSE = y < m_persistentData.m_size.m_y - 1 ? floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_wallSE : null;
					m_tileWalls[x ,y].m_wallSEOpposite = y < m_persistentData.m_size.m_y - 1 ? floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_wallSEOpposite : null;
					m_tileWalls[x ,y].m_wallSW = x < m_persistentData.m_size.m_x - 1 ? floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_wallSW : null;
					m_tileWalls[x ,y].m_wallSWOpposite = x < m_persistentData.m_size.m_x - 1 ? floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_wallSWOpposite : null;
					m_tileWalls[x ,y].m_wallColorSE = floor.m_mapPersistentData.m_tileWalls[x + start.m_x,y + start.m_y].m_wallColorSE;
					m_tileWalls[x ,y].m_wallColorSW = floor.m_mapPersistentData.m_tileWalls[x + start.m_x,y + start.m_y].m_wallColorSW;
					m_tileWalls[x ,y].m_wallColorSEOpposite = floor.m_mapPersistentData.m_tileWalls[x + start.m_x,y + start.m_y].WallColorSEOpposite;
					m_tileWalls[x ,y].m_wallColorSWOpposite = floor.m_mapPersistentData.m_tileWalls[x + start.m_x,y + start.m_y].WallColorSWOpposite;
					m_persistentData.m_tileWalls.Add(m_tileWalls[x ,y]);
					// A door is copied only when the floor has one on that slot and the wall under
					// it was kept. The prefab stores the door's database entry, not the live door.
					if (floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_doorSE != null && m_tileWalls[x ,y].m_wallSE != null)
					{
						m_tileWalls[x ,y].m_doorSE = floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_doorSE.m_state.m_gameDBDoor.Entry;
						Direction direction = floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_doorSE.m_state.m_orientation;
						m_tileWalls[x ,y].m_doorColorSE = floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_doorSE.Color;
						// A copied SE door with no orientation is given NW and a warning is
						// logged, so the prefab never stores None for it.
						if (direction == Direction.None)
						{
							direction = Direction.NW;
							UnityEngine.Debug.LogWarning("Missing door orientation fixed to NW");
						}
						m_tileWalls[x, y].m_doorSEOrientation = direction;
					}
					if (floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_doorSW != null && m_tileWalls[x ,y].m_wallSW != null)
					{
						m_tileWalls[x ,y].m_doorSW = floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_doorSW.m_state.m_gameDBDoor.Entry;
						Direction direction = floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_doorSW.m_state.m_orientation;
						m_tileWalls[x ,y].m_doorColorSW = floor.m_mapPersistentData.m_tileWalls[x + start.m_x ,y + start.m_y].m_doorSW.Color;
						// Same fallback for SW doors, but to NE.
						if (direction == Direction.None)
						{
							direction = Direction.NE;
							UnityEngine.Debug.LogWarning("Missing door orientation fixed to NE");
						}
						m_tileWalls[x, y].m_doorSWOrientation = direction;
					}
				}
			}
			// Objects are captured per tile over the same inclusive area as the floor tiles, each
			// with its position relative to start.
			for (int x = 0; x < m_persistentData.m_size.m_x - 1; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_y - 1; y++)
				{
					m_tileObjects[x ,y] = new PrefabTileObjects(new Vector2i(x ,y) ,floor.m_tileObjects[x + start.m_x,y + start.m_y]);
					m_persistentData.m_tileObjects.Add(m_tileObjects[x , y]);
				}
			}
			// A composite object is kept only if every part that still exists lies inside
			// start..end. A single part outside drops the whole object, so only whole composites
			// enter the prefab.
			foreach (CompositeObject element in floor.m_compositeObjects)
			{
				bool containsObjectsOutside = false;
				foreach (EntityIDPointer<TileObject> tileObject in element.m_compositeObjectPersistentData.m_parts)
				{
					// Parts whose entity is gone are logged and skipped, so they neither keep nor
					// drop the composite.
					if (tileObject.GetEntity() == null)
					{
						UnityEngine.Debug.LogWarning("Missing composite object part of " + element.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID + "at " + element.m_compositeObjectPersistentData.m_position);
						continue;
					}
					// The upper bounds test >= end+1, so a part lying exactly on end still counts
					// as inside.
					if (tileObject.GetEntity().m_state.m_position.m_x < start.m_x || 
						tileObject.GetEntity().m_state.m_position.m_y < start.m_y ||
						tileObject.GetEntity().m_state.m_position.m_x >= end.m_x + 1 || 
						tileObject.GetEntity().m_state.m_position.m_y >= end.m_y + 1)
					{
						containsObjectsOutside = true;
					}
				}
				if (containsObjectsOutside)
				{
					continue;
				}

				// CopyCompositeObject stores the object's position relative to start.
				m_persistentData.m_compositeObjects.Add(CopyCompositeObject( element, start ));
			}

			// The HashSet collects each room once, even though a room covers many tiles.
			System.Collections.Generic.HashSet<Room> rooms = new System.Collections.Generic.HashSet<Room>();
			for (int x = 0; x < m_persistentData.m_size.m_x - 1; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_y - 1; y++)
				{
					if (floor.m_roomTiles[x + start.m_x, y + start.m_y] != null)
					{
						rooms.Add(floor.m_roomTiles[x + start.m_x, y + start.m_y]);
					}
				}
			}

			// The range runs from start to start+size-1, which is end+1 on both axes, one tile
			// past the copied area. Only rooms that IsInRange reports inside it are stored.
			Range2i persistentRange = new Range2i(start, start + m_persistentData.m_size + new Vector2i(-1, -1));
			foreach (Room item in rooms)
			{
				if (item.IsInRange(persistentRange))
				{ 
					m_persistentData.m_rooms.Add(new PrefabRoom(item,start));

					// Selects each stored room's department on the hospital in turn, so after the
					// loop the department of the last room enumerated is the selected one.
					Hospital.Instance.SelectDepartment(item.m_roomPersistentData.m_department.GetEntity());
				}
			}

			// Costs are summed only after every list has been filled.
			UpdateCostEstimation();
		}
		
		/// <summary>
		/// Rebuilds the index arrays from saved data. Each entry's m_position must lie inside
		/// m_size, or the array write throws. Null tiles are skipped, and a later entry with the
		/// same position overwrites an earlier one.
		/// </summary>
		public Prefab(PrefabPersistentData prefabPersistentData)
		{
			m_persistentData = prefabPersistentData;

			m_tiles = new PrefabTile[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
			m_tileWalls = new PrefabTileWalls[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
			m_tileObjects = new PrefabTileObjects[m_persistentData.m_size.m_x, m_persistentData.m_size.m_y];
			foreach (var tile in m_persistentData.m_tiles)
			{
				if (tile != null)
				{
					m_tiles[tile.m_position.m_x, tile.m_position.m_y] = tile;
				}
			}
			foreach (var tileWalls in m_persistentData.m_tileWalls)
			{
				m_tileWalls[tileWalls.m_position.m_x, tileWalls.m_position.m_y] = tileWalls;
			}
			foreach (var tileObject in m_persistentData.m_tileObjects)
			{
				m_tileObjects[tileObject.m_position.m_x, tileObject.m_position.m_y] = tileObject;
			}

			UpdateCostEstimation();
		}

		/// <summary>
		/// Resets the total and then adds: the floor type cost of each non-null tile; the SE and SW
		/// walls and doors of each wall cell; all six object slots of each tile; and each composite
		/// object. Example: one tile of cost 5 with one SE wall of cost 10 gives 15. Opposite wall
		/// faces add nothing.
		/// </summary>
		private void UpdateCostEstimation()
		{
			m_costEstimation = 0;

			foreach (var tile in m_persistentData.m_tiles)
			{
				if (tile != null)
				{
					// Each tile is stored again at its own position, so m_tiles must already be
					// allocated at m_size before this runs.
					m_tiles[tile.m_position.m_x, tile.m_position.m_y] = tile;

					m_costEstimation += tile.m_floorType.Entry.Cost;
				}
			}
			foreach (var tileWalls in m_persistentData.m_tileWalls)
			{
				// Only the main faces are costed, so a wall that has both faces counts once.
				m_costEstimation += tileWalls.m_wallSE != null ? tileWalls.m_wallSE.Entry.Cost : 0;
				m_costEstimation += tileWalls.m_wallSW != null ? tileWalls.m_wallSW.Entry.Cost : 0;
				m_costEstimation += tileWalls.m_doorSE != null ? tileWalls.m_doorSE.Entry.Cost : 0;
				m_costEstimation += tileWalls.m_doorSW != null ? tileWalls.m_doorSW.Entry.Cost : 0;
			}
			foreach (var tileObject in m_persistentData.m_tileObjects)
			{
				m_costEstimation += tileObject.m_centerObject != null ? tileObject.m_centerObject.m_gameDBObject.Entry.Cost : 0;
				m_costEstimation += tileObject.m_attachmentObject != null ? tileObject.m_attachmentObject.m_gameDBObject.Entry.Cost : 0;
				m_costEstimation += tileObject.m_objectNE != null ? tileObject.m_objectNE.m_gameDBObject.Entry.Cost : 0;
				m_costEstimation += tileObject.m_objectNW != null ? tileObject.m_objectNW.m_gameDBObject.Entry.Cost : 0;
				m_costEstimation += tileObject.m_objectSE != null ? tileObject.m_objectSE.m_gameDBObject.Entry.Cost : 0;
				m_costEstimation += tileObject.m_objectSW != null ? tileObject.m_objectSW.m_gameDBObject.Entry.Cost : 0;
			}
			foreach (var compositeObject in m_persistentData.m_compositeObjects)
			{
				m_costEstimation += compositeObject.m_compositeObject.Entry.Cost;
			}
		}
		
		/// <summary>
		/// Returns the live data object, not a copy, so saving captures whatever the lists hold at
		/// that moment.
		/// </summary>
		public override System.Object GetPersistentData()
		{
			return m_persistentData;
		}

		/// <summary>
		/// Builds a detached saved form of a composite object from its database entry, orientation
		/// and colour, with the position shifted so that start becomes (0,0). Example: an object at
		/// (14,9) copied with start (10,5) is stored at (4,4). Parts are not stored; Instantiate
		/// creates the object again through AddCompositeObject.
		/// </summary>
		private CompositeObjectPersistentData CopyCompositeObject(CompositeObject compositeObject, Vector2i start)
		{
			Vector2i position = compositeObject.m_compositeObjectPersistentData.m_position - start;
			CompositeObjectPersistentData compositeObjectPersistentData = new CompositeObjectPersistentData
			{
				m_compositeObject = compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry,
				m_position = position,
				m_orientation = compositeObject.m_compositeObjectPersistentData.m_orientation,
				m_materialColor = compositeObject.m_compositeObjectPersistentData.m_materialColor
			};

			return compositeObjectPersistentData;
		}

		/// <summary>
		/// Runs its checks in a fixed order and returns the first failure, so a caller sees only
		/// one reason. The success results are ALLOWED, ALLOWED_ADDS_FOUNDATIONS when room tiles
		/// would need new foundations, and ALLOWED_CROPS_ROOM. ALLOWED_CROPS_ROOM wins over the
		/// foundation case because it returns early. components decides whether locked foundations
		/// matter, and matchWalls adds door and wall matching against the floor's existing walls.
		/// </summary>
		public PlacementValidationResult CanBePlaced(Floor floor, Vector2i position, bool matchWalls = false, int components = ALL_PREFAB_COMPONENTS, bool noRoofAbove = false, bool ignoreLocks = false)
		{
			// The roof-above scan runs only when the caller asks for it; otherwise a floor above
			// does not block.
			if (noRoofAbove && IsRoofAbove(floor, position))
			{
				return PlacementValidationResult.NOT_ALLOWED_ROOF_ABOVE;
			}

			if (floor.IsRoof())
			{
				return PlacementValidationResult.NOT_ALLOWED_ROOF;
			}


			// -- Check if Department/Room is allowed to be build
			if (m_persistentData.m_rooms.Count > 0)
			{
				// Only the first room's type is tested against the active department. The two lock
				// flags are negated before they are passed. Other rooms in the prefab are not
				// checked here.
				GameDBRoomType roomType = m_persistentData.m_rooms[0].m_roomType.Entry;

				Department department = Hospital.Instance.GetActiveDepartment();
				GameDBDepartment departmentDB = department.m_departmentPersistentData.m_departmentType.Entry;

				PlacementValidationResult validationResult = departmentDB.AllowsRoom(roomType, !department.m_departmentPersistentData.m_locked, !department.m_departmentPersistentData.m_hospitalizationLocked);
				if (validationResult != PlacementValidationResult.ALLOWED)
				{
					return validationResult;
				}

				if (InsuranceManager.Instance.IsRoomLocked(roomType))
				{
					return PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
				}
			}

			// Bounds are strict on both ends and use the unrotated position. Example: with a floor
			// of size 50 and a prefab of size 4, x must be 1..45, since 46 >= 50-4 fails.
			if (position.m_x <= 0 || position.m_y <= 0 || position.m_x >= floor.Size.m_x - m_persistentData.m_size.m_x || position.m_y >= floor.Size.m_y - m_persistentData.m_size.m_y)
			{
				return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
			}

			// With ignoreLocks, the locked-foundation check further down is skipped. Instead, any
			// existing object on a covered tile blocks here.
			if (ignoreLocks)
			{
				for (int x = 0; x < m_persistentData.m_size.m_x - 1; x++)
				{
					for (int y = 0; y < m_persistentData.m_size.m_y - 1; y++)
					{
						Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(x + position.m_x, y + position.m_y);

						if (floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].HasAnyObject())
						{
							return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
						}
					}
				}
			}

			// Wall matching: each prefab door must fit both at the mouse edge and at the new spot,
			// and the prefab's doors and interior walls must line up with walls already on the
			// floor.
			if (matchWalls)
			{
				// is the current mouse position
				Vector2i rotatedMousePos = MapEditorUIController.Instance.GetRotatedMouseEdge().Position;

				// The SW door is checked only when the SE door on that cell is not valid.
				foreach (PrefabTileWalls tileWall in m_tileWalls)
				{
					if (tileWall.m_doorSE.IsValid)
					{
						//  check current door position
						if (MapEditorController.sm_instance.CanPlaceDoor(rotatedMousePos + tileWall.m_position, Direction.SE, floor) == PlacementValidationResult.NOT_ALLOWED_BLOCKED ||
						// check the new spot for obstacles
								MapEditorController.sm_instance.CanPlaceDoor(position + tileWall.m_position + DirectionExtensions.GetDirectionVector(Direction.SE), DirectionExtensions.GetOppositeDirection(Direction.SE), floor) == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
						{
							return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
						}
					}
					else if (tileWall.m_doorSW.IsValid)
					{
						//  check current door position
						if (MapEditorController.sm_instance.CanPlaceDoor(rotatedMousePos + tileWall.m_position, Direction.SW, floor) == PlacementValidationResult.NOT_ALLOWED_BLOCKED ||
								// check the new spot for obstacles
								MapEditorController.sm_instance.CanPlaceDoor(position + tileWall.m_position + DirectionExtensions.GetDirectionVector(Direction.SW), DirectionExtensions.GetOppositeDirection(Direction.SW), floor) == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
						{
							return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
						}
					}
				}

				// Each prefab door needs an existing floor wall under it. Which floor slot that is
				// depends on the hospital rotation; under NE, for example, an SE door needs the SW
				// wall one cell up in y. Rotation values with no case skip this check.
				for (int x = 0; x < m_persistentData.m_size.m_x; x++)
				{
					for (int y = 0; y < m_persistentData.m_size.m_y; y++)
					{
						Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(x + position.m_x, y + position.m_y);

						if (m_tileWalls[x ,y].m_doorSE != null)
						{
							switch (Hospital.Instance.m_state.m_rotation)
							{
								case Direction.NW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSE == null)
									{
										return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
									}
									break;
								}
								case Direction.NE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallSW == null)
									{
										return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
									}
									break;
								}
								case Direction.SW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSW == null)
									{
										return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
									}
									break;
								}
								case Direction.SE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallSE == null)
									{
										return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
									}
									break;
								}
							}
						}
						if (m_tileWalls[x ,y].m_doorSW != null)
						{
							switch (Hospital.Instance.m_state.m_rotation)
							{
								case Direction.NW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSW == null)
									{
										return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
									}
									break;
								}
								case Direction.NE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSE == null)
									{
										return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
									}
									break;
								}
								case Direction.SW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallSE == null)
									{
										return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
									}
									break;
								}
								case Direction.SE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallSW == null)
									{
										return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
									}
									break;
								}
							}
						}
					}
				}

				// Covers interior cells only (1..size-2). Under NW rotation, a floor wall where
				// the prefab has none blocks placement, so a matched placement is refused rather
				// than covering an existing interior wall. Other rotations skip this test.
				for (int x = 1; x < m_persistentData.m_size.m_x - 1; x++)
				{
					for (int y = 1; y < m_persistentData.m_size.m_y - 1; y++)
					{
						Vector2i pos = new Vector2i(x,y) + position;
						if (Hospital.Instance.m_state.m_rotation == Direction.NW)
						{
							if (m_tileWalls[x, y].m_wallSE == null && floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallSE != null)
							{
								return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
							}
							if (m_tileWalls[x, y].m_wallSW == null && floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallSW != null)
							{
								return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
							}
						}
					}
				}
			}

			// Counts covered tiles where the floor has no foundation (EMPTY or PATCH) but the
			// prefab's tile was FLOOR. Tiles count only when the prefab has rooms, and a positive
			// count turns ALLOWED into ALLOWED_ADDS_FOUNDATIONS.
			int foundation = 0;

			for (int x = 0; x < m_persistentData.m_size.m_x - 1; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_y - 1; y++)
				{
					Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(position.m_x + x, position.m_y + y);

					// Locked foundations block only when floors or objects are being placed and
					// locks are not ignored. Walls, doors or rooms on their own pass over them.
					if ((components & (int)PrefabComponents.FLOORS) > 0 || (components & (int)PrefabComponents.OBJECTS) > 0)
					{
						if (!ignoreLocks && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[rotatedPosition.m_x, rotatedPosition.m_y] == (int)FoundationType.LOCKED)
						{
							return PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA;
						}
					}
					if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[rotatedPosition.m_x, rotatedPosition.m_y] == (int)FoundationType.EMPTY || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[rotatedPosition.m_x, rotatedPosition.m_y] == (int)FoundationType.PATCH)
					{
						if (m_persistentData.m_rooms.Count > 0 && m_tiles[x, y].m_foundations == (int)FoundationType.FLOOR)
						{
							foundation++;
						}
					}

					// index is the unrotated target of this tile, and CanPlaceObject receives it
					// as is.
					Vector2i index = new Vector2i(x, y) + position;
					if (m_tileObjects[x, y] != null)
					{
						if (m_tileObjects[x, y].m_centerObject != null)
						{
							// Only NOT_ALLOWED_BLOCKED rejects outright. Other results are
							// ignored, apart from the indoor, outdoor and midair ones below.
							PlacementValidationResult placementValidationResult = floor.CanPlaceObject(m_tileObjects[x, y].m_centerObject.m_gameDBObject.Entry, index, m_tileObjects[x, y].m_centerObject.m_orientation, true, false, false);

							if (placementValidationResult == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
							{
								return placementValidationResult;
							}
							else if (placementValidationResult == PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS || placementValidationResult == PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS || placementValidationResult == PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR)
							{
								// These three results are tolerated when the prefab brings rooms,
								// which are placed along with it. Without rooms they reject.
								if (m_persistentData.m_rooms.Count == 0)
								{
									return placementValidationResult;
								}
							}

							Vector2i roundedIndex = IsometricCameraUtils.GetRotatedPosition(index.m_x, index.m_y);
							// Apart from what CanPlaceObject returned, an existing centre object
							// at the rotated position blocks.
							if (floor.m_tileObjects[roundedIndex.m_x, roundedIndex.m_y].m_centerObject != null)
							{

								return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
							}
						}

						// Edge slots are checked only for BLOCKED; any other refusal passes.
						if (m_tileObjects[x, y].m_objectNE != null && floor.CanPlaceObject(m_tileObjects[x, y].m_objectNE.m_gameDBObject.Entry, index, m_tileObjects[x, y].m_objectNE.m_orientation, true, false, false) == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
						{
							return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
						}
						if (m_tileObjects[x, y].m_objectNW != null && floor.CanPlaceObject(m_tileObjects[x, y].m_objectNW.m_gameDBObject.Entry, index, m_tileObjects[x, y].m_objectNW.m_orientation, true, false, false) == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
						{
							return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
						}
						if (m_tileObjects[x, y].m_objectSE != null && floor.CanPlaceObject(m_tileObjects[x, y].m_objectSE.m_gameDBObject.Entry, index, m_tileObjects[x, y].m_objectSE.m_orientation, true, false, false) == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
						{
							return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
						}
						if (m_tileObjects[x, y].m_objectSW != null && floor.CanPlaceObject(m_tileObjects[x, y].m_objectSW.m_gameDBObject.Entry, index, m_tileObjects[x, y].m_objectSW.m_orientation, true, false, false) == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
						{
							return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
						}
					}
				}
			}

			//  check composite objects
			foreach (var compositeObject in m_persistentData.m_compositeObjects)
			{
				// Composite positions are relative, so the target is position plus the stored
				// offset. Validation runs against the hospital's current floor, not the floor
				// argument, and only blocked, limit and insurance results reject.
				Vector2i index = compositeObject.m_position + position;
				PlacementValidationResult placementValidationResult = MapEditorController.sm_instance.CanPlaceCompositeObject(compositeObject.m_compositeObject.Entry, index, compositeObject.m_orientation, Hospital.Instance.GetCurrentFloor());
				if (placementValidationResult == PlacementValidationResult.NOT_ALLOWED_BLOCKED || placementValidationResult == PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED || placementValidationResult == PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE)
				{
					return placementValidationResult;
				}
			}

			// Any existing room tile inside a prefab room's rectangle, inclusive of both corners,
			// returns ALLOWED_CROPS_ROOM at once and skips the foundation result below.
			foreach (var room in m_persistentData.m_rooms)
			{
				for (int x = room.m_positionBottom.m_x; x <= room.m_positionTop.m_x; x++)
				{
					for (int y = room.m_positionBottom.m_y; y <= room.m_positionTop.m_y; y++)
					{
						Vector2i index = IsometricCameraUtils.GetRotatedPosition(position.m_x + x, position.m_y + y);
						if (floor.m_roomTiles[index.m_x, index.m_y] != null)
						{
							return PlacementValidationResult.ALLOWED_CROPS_ROOM;
						}
					}
				}
			}

			// Reached only when nothing failed and no room was cropped.
			return foundation > 0 ? PlacementValidationResult.ALLOWED_ADDS_FOUNDATIONS : PlacementValidationResult.ALLOWED;
		}

		/// <summary>
		/// Checks if there is a floor above this one which restricts this buiding spot
		/// </summary>
		/// <returns>True if a floor above has tiles over this area; otherwise false.</returns>
		private bool IsRoofAbove(Floor floor, Vector2i position)
		{
			// Floor types above are compared by reference with the FLOOR_TYPE_NONE entry; any
			// other type means a floor exists there.
			GameDBFloorType TYPE_NONE = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
			int startFloorIndex = floor.m_floorIndex + 1;
			// Floors are scanned from the one directly above up to the top, and the first covered
			// tile found returns true.
			for (int floorIndex = startFloorIndex; floorIndex < Hospital.Instance.m_floors.Count; ++floorIndex)
			{
				Floor currentFloor = Hospital.Instance.m_floors[floorIndex];

				for (int x = 0; x < m_persistentData.m_size.m_x; x++)
				{
					for (int y = 0; y < m_persistentData.m_size.m_y; y++)
					{
						Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(x + position.m_x, y + position.m_y);
						// Rotated positions outside the upper floor are skipped, so a smaller
						// upper floor cannot cause an index error.
						if (rotatedPosition.m_x < 0 || rotatedPosition.m_y < 0 || rotatedPosition.m_x >= currentFloor.m_size.m_x || rotatedPosition.m_y >= currentFloor.m_size.m_y)
						{
							continue;
						}
						if (currentFloor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].FloorType != TYPE_NONE)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// This instantiates a prefab to a floor that delivers a prefabinstance, with a prefab copy of a level
		/// </summary>
		/// <param name="floor">Floor.</param>
		/// <param name="position">Position.</param>
		/// <param name="orientation">Orientation.</param>
		/// <param name="colorSet">Color set.</param>
		/// <param name="gameDBPrefab">Prefab object.</param>
		/// <param name="createInstance">If set to <c>true</c> create instance.</param>
		public PrefabInstance Instantiate(Floor floor, Vector2i position, Direction orientation, GameDBColorSet colorSet, GameDBPrefabObject gameDBPrefab, int prefabComponents = ALL_PREFAB_COMPONENTS, bool createInstance = false)
		{
			// Without createInstance nothing tracks the placed parts and the method returns null.
			// With it, placed doors and tile objects are recorded on the instance and point back
			// to it.
			PrefabInstance prefabInstance = null;
			if (createInstance)
			{
				prefabInstance = new PrefabInstance();
				prefabInstance.Init((uint)SolrelixTypes.PrefabInstance);
				// Under NW the stored position is the given one. The other rotations convert it
				// with GetRotatedPosition and then add 2-size on y (NE), on both axes (SE) or on x
				// (SW). Example: a size of (4,5) under NE adds (0,-3).
				switch (Hospital.Instance.m_state.m_rotation)
				{
				case Direction.NW:
					prefabInstance.m_persistentData.m_position = position;
					break;
				case Direction.NE:
					prefabInstance.m_persistentData.m_position = IsometricCameraUtils.GetRotatedPosition (position.m_x, position.m_y) + new Vector2i (0 , -m_persistentData.m_size.m_y + 2);
					break;
				case Direction.SE:
					prefabInstance.m_persistentData.m_position = IsometricCameraUtils.GetRotatedPosition (position.m_x, position.m_y) + new Vector2i (-m_persistentData.m_size.m_x + 2 , -m_persistentData.m_size.m_y + 2);
					break;
				case Direction.SW:
					prefabInstance.m_persistentData.m_position = IsometricCameraUtils.GetRotatedPosition (position.m_x, position.m_y) + new Vector2i (-m_persistentData.m_size.m_x + 2 , 0);
					break;
				}
				// The orientation is stored through the inverse rotation.
				prefabInstance.m_persistentData.m_orientation = IsometricCameraUtils.GetRotatedDirectionInverse(orientation);
				prefabInstance.m_persistentData.m_prefabObject = gameDBPrefab;
			}

			// Foundations are filled first, then UpdatePostFoundations runs, then floor types are
			// written, so floor types go in after the foundation pass has finished.
			if ((prefabComponents & (int)PrefabComponents.FLOORS) > 0)
			{
				// Foundations adding
				for (int x = 0; x < m_persistentData.m_size.m_x; x++)
				{
					for (int y = 0; y < m_persistentData.m_size.m_y; y++)
					{
						if (m_tiles[x ,y] != null)
						{
							Vector2i modPosition = new Vector2i(x + position.m_x ,y + position.m_y);
							if (m_tiles[x, y].m_foundations == (int)FoundationType.FLOOR )
							{
								// Each FLOOR foundation is filled as a one-tile range at the
								// unrotated position.
								MapEditorController.sm_instance.FillFoundations(floor, modPosition, modPosition, true, true);
							}
						}
					}
				}
				MapEditorController.sm_instance.UpdatePostFoundations(floor);

				// Floors adding
				for (int x = 0; x < m_persistentData.m_size.m_x; x++)
				{
					for (int y = 0; y < m_persistentData.m_size.m_y; y++)
					{
						if (m_tiles[x, y] != null)
						{
							Vector2i rotatedUnityPos = IsometricCameraUtils.GetRotatedPosition(x + position.m_x, y + position.m_y);
							// Floor type and colour are written at the rotated position. Null
							// tiles, which include the whole last column and row, are skipped.
							floor.m_mapPersistentData.m_tiles[rotatedUnityPos.m_x, rotatedUnityPos.m_y].FloorType = m_tiles[x, y].m_floorType.Entry;
							floor.m_mapPersistentData.m_tiles[rotatedUnityPos.m_x, rotatedUnityPos.m_y].Color = m_tiles[x, y].m_materialColor;
						}
					}
				}
				// Dirties a band from one tile before position to size+1 past it on each axis,
				// each position passed through GetRotatedPosition. Tile textures are then computed
				// once.
				for (int x = position.m_x - 1; x <= position.m_x + m_persistentData.m_size.m_x + 1; x++)
				{
					for (int y = position.m_y - 1; y <= position.m_y + m_persistentData.m_size.m_y + 1; y++)
					{
						floor.DirtyTileSafe(IsometricCameraUtils.GetRotatedPosition(x, y));
					}
				}
				floor.ComputeTileTextures();
			}

			// Walls are written before doors, so the door pass works on a floor that already holds
			// the prefab's walls.
			if ((prefabComponents & (int)PrefabComponents.WALLS) > 0)
			{
				// Walls adding
				InstantiateWalls(floor, position);
			}

			if ((prefabComponents & (int)PrefabComponents.DOORS) > 0)
			{
				// Doors adding
				InstantiateDoors(floor, position, prefabInstance, prefabComponents);
			}

			// Set when any object is added, so DirtyAllObjects runs only when something was
			// placed.
			bool updateAllObjects = false;


			if ((prefabComponents & (int)PrefabComponents.OBJECTS) > 0)
			{
				foreach (var compositeObject in m_persistentData.m_compositeObjects)
				{
					// With a colour set, every composite and tile object takes the one colour
					// chosen for that set in the editor UI instead of its stored colour. Composite
					// objects are added before tile objects.
					floor.AddCompositeObject(compositeObject.m_compositeObject.Entry, compositeObject.m_position + position, compositeObject.m_orientation, colorSet != null ? MapEditorController.GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorObjects[colorSet]]) : compositeObject.m_materialColor, prefabInstance, false, false);

					updateAllObjects = true;
				}

				for (int x = 0; x < m_persistentData.m_size.m_x - 1; x++)
				{
					for (int y = 0; y < m_persistentData.m_size.m_y - 1; y++)
					{
						if (m_tileObjects[x, y] != null)
						{
							Vector2i index = new Vector2i(x, y) + position;

							foreach (var tileObject in m_tileObjects[x, y].AllObjects())
							{
								if (tileObject != null)
								{
									// The object AddObject returns is the one tracked on the
									// instance, not the prefab's template.
									var updatedTileObject = floor.AddObject(tileObject.m_gameDBObject.Entry, index, tileObject.m_orientation, colorSet != null ? MapEditorController.GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorObjects[colorSet]]) : tileObject.m_materialColor, null, false);
									if (prefabInstance != null)
									{
										prefabInstance.m_persistentData.m_tileObjects.Add(updatedTileObject);
										updatedTileObject.m_state.m_prefabParent = prefabInstance;
									}

									updateAllObjects = true;
								}
							}
						}
					}
				}
			}

			// Both room corners are rotated separately, and the bottom corner is also passed as
			// the third argument.
			if((prefabComponents & (int)PrefabComponents.ROOMS) > 0 && m_persistentData.m_rooms.Count > 0)
			{
				foreach (PrefabRoom prefabRoom in m_persistentData.m_rooms)
				{
					Vector2i unityBottom = IsometricCameraUtils.GetRotatedPosition(prefabRoom.m_positionBottom.m_x + position.m_x, prefabRoom.m_positionBottom.m_y + position.m_y);
					Vector2i unityTop = IsometricCameraUtils.GetRotatedPosition(prefabRoom.m_positionTop.m_x + position.m_x, prefabRoom.m_positionTop.m_y + position.m_y);

					floor.AddRoom(prefabRoom.m_roomType.Entry, unityBottom, unityTop, unityBottom, true);
				}

				// Waiting-room data and room textures are refreshed once, after all rooms are
				// added.
				floor.UpdateWaitingRoomData();
				
				floor.ComputeRoomTextures();
			}
			// These refreshes run whatever components were placed.
			floor.ValidateAccessibility();
			floor.ValidateAccessibilityPatients();
			floor.UpdateStaticNavigationData();

			if(updateAllObjects)
			{
				floor.DirtyAllObjects();
			}

			// Rooms and departments are validated after objects and navigation are updated, and
			// then the build sound plays.
			floor.ValidateRooms();
			Hospital.Instance.ValidateDepartments();

			UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1f);

			return prefabInstance;
		}

		/// <summary>
		/// Writes each prefab wall face into the floor slot that matches the hospital rotation,
		/// exchanging main and opposite faces for some rotations. On the border column or row only
		/// one face of an existing floor wall is overwritten: for SE walls at x=0 the main face is
		/// written only into an empty slot, and at x=size-1 the opposite face. Interior cells with
		/// no prefab wall have their floor wall removed.
		/// </summary>
		private void InstantiateWalls(Floor floor, Vector2i position)
		{
			for (int x = 0; x < m_persistentData.m_size.m_x; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_y; y++)
				{
					if (m_tileWalls[x, y] != null)
					{
						// Under NW the floor is indexed by the unrotated position. The other
						// rotations use this rotated one, shifted by one cell in x or y where the
						// case needs it.
						Vector2i mirroredPosition = IsometricCameraUtils.GetRotatedPosition(x + position.m_x, y + position.m_y);

						if (m_tileWalls[x, y].m_wallSE != null)
						{
							switch (Hospital.Instance.m_state.m_rotation)
							{
								case Direction.NW:
								{
									// The opposite face is read as well, so a prefab cell with a
									// main SE face is expected to carry an opposite SE face too.
									if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSE == null || x > 0)
									{
										floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSE = m_tileWalls[x, y].m_wallSE.Entry;
										floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].WallColorSE = m_tileWalls[x, y].m_wallColorSE;
									}
									if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSEOpposite == null || x < m_persistentData.m_size.m_x - 1)
									{
										floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSEOpposite = m_tileWalls[x, y].m_wallSEOpposite.Entry;
										floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].WallColorSEOpposite = m_tileWalls[x, y].m_wallColorSEOpposite;
									}
									// SetDirty marks the slot after the fields have been written
									// directly.
									floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].SetDirty(dirty: true);
									break;
								}
								case Direction.NE:
								{
									// Under NE the SE faces become the SW faces of the cell one up
									// in y, with main and opposite exchanged.
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSW == null || x < m_persistentData.m_size.m_x - 1)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSW = m_tileWalls[x, y].m_wallSEOpposite.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].WallColorSW = m_tileWalls[x, y].m_wallColorSEOpposite;
									}
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSWOpposite == null || x > 0)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSWOpposite = m_tileWalls[x, y].m_wallSE.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].WallColorSWOpposite = m_tileWalls[x, y].m_wallColorSE;
									}
									floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].SetDirty(dirty: true);
									break;
								}
								case Direction.SE:
								{
									// Under SE they stay SE faces, on the cell one up in x, with
									// main and opposite exchanged.
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSE == null || x < m_persistentData.m_size.m_x - 1)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSE = m_tileWalls[x, y].m_wallSEOpposite.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].WallColorSE = m_tileWalls[x, y].m_wallColorSEOpposite;
									}
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSEOpposite == null || x > 0)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSEOpposite = m_tileWalls[x, y].m_wallSE.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].WallColorSEOpposite = m_tileWalls[x, y].m_wallColorSE;
									}
									floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].SetDirty(dirty: true);
									break;
								}
								case Direction.SW:
								{
									// Under SW they become the SW faces of the same rotated cell,
									// not exchanged.
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSW == null || x > 0)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSW = m_tileWalls[x, y].m_wallSE.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].WallColorSW = m_tileWalls[x, y].m_wallColorSE;
									}
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSWOpposite == null || x < m_persistentData.m_size.m_x - 1)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSWOpposite = m_tileWalls[x, y].m_wallSEOpposite.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].WallColorSWOpposite = m_tileWalls[x, y].m_wallColorSEOpposite;
									}
									floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].SetDirty(dirty: true);
									break;
								}
							}
						}
						// deleting walls
						else if (x > 0 && x < m_persistentData.m_size.m_x - 1 && y < m_persistentData.m_size.m_y - 1)
						{
							switch (Hospital.Instance.m_state.m_rotation)
							{
								case Direction.NW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSE != null)
									{
										floor.SetWallSE(new Vector2i(x + position.m_x, y + position.m_y), null, Color.black);
										floor.SetWallSEOpposite(new Vector2i(x + position.m_x, y + position.m_y), null, Color.black);
									}
									break;
								}
								case Direction.NE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSW != null)
									{
										floor.SetWallSW(new Vector2i(mirroredPosition.m_x, mirroredPosition.m_y + 1), null, Color.black);
										floor.SetWallSWOpposite(new Vector2i(mirroredPosition.m_x, mirroredPosition.m_y + 1), null, Color.black);
									}
									break;
								}
								case Direction.SE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSE != null)
									{
										floor.SetWallSE(new Vector2i(mirroredPosition.m_x + 1, mirroredPosition.m_y), null, Color.black);
										floor.SetWallSEOpposite(new Vector2i(mirroredPosition.m_x + 1, mirroredPosition.m_y), null, Color.black);
									}
									break;
								}
								case Direction.SW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSW != null)
									{
										floor.SetWallSW(new Vector2i(mirroredPosition.m_x, mirroredPosition.m_y), null, Color.black);
										floor.SetWallSWOpposite(new Vector2i(mirroredPosition.m_x, mirroredPosition.m_y), null, Color.black);
									}
									break;
								}
							}
						}
						// SW faces follow the same scheme with y in place of x. NW keeps them, NE
						// writes them to the SE slot of the same rotated cell, SE to the SW slot
						// one up in y, and SW to the SE slot one up in x.
						if (m_tileWalls[x, y].m_wallSW != null)
						{
							switch (Hospital.Instance.m_state.m_rotation)
							{
								case Direction.NW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSW == null || y > 0)
									{
										floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSW = m_tileWalls[x, y].m_wallSW.Entry;
										floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].WallColorSW = m_tileWalls[x, y].m_wallColorSW;
									}
									if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSWOpposite == null || y < m_persistentData.m_size.m_y - 1)
									{
										floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSWOpposite = m_tileWalls[x, y].m_wallSWOpposite.Entry;
										floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].WallColorSWOpposite = m_tileWalls[x, y].m_wallColorSWOpposite;
									}
									floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].SetDirty(dirty: true);
									break;
								}
								case Direction.NE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSE == null || y > 0)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSE = m_tileWalls[x, y].m_wallSW.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].WallColorSE = m_tileWalls[x, y].m_wallColorSW;
									}
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSEOpposite == null || y < m_persistentData.m_size.m_y - 1)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSEOpposite = m_tileWalls[x, y].m_wallSWOpposite.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].WallColorSEOpposite = m_tileWalls[x, y].m_wallColorSWOpposite;
									}
									floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].SetDirty(dirty: true);
									break;
								}
								case Direction.SE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSW == null || y < m_persistentData.m_size.m_y - 1)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSW = m_tileWalls[x, y].m_wallSWOpposite.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].WallColorSW = m_tileWalls[x, y].m_wallColorSWOpposite;
									}
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSWOpposite == null || y > 0)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSWOpposite = m_tileWalls[x, y].m_wallSW.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].WallColorSWOpposite = m_tileWalls[x, y].m_wallColorSW;
									}
									floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].SetDirty(dirty: true);
									break;
								}
								case Direction.SW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSE == null || y < m_persistentData.m_size.m_y - 1)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSE = m_tileWalls[x, y].m_wallSWOpposite.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].WallColorSE = m_tileWalls[x, y].m_wallColorSWOpposite;
									}
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSEOpposite == null || y > 0)
									{
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSEOpposite = m_tileWalls[x, y].m_wallSW.Entry;
										floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].WallColorSEOpposite = m_tileWalls[x, y].m_wallColorSW;
									}
									floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].SetDirty(dirty: true);
									break;
								}
							}
						}
						// deleting walls
						else if (y > 0 && x < m_persistentData.m_size.m_x - 1 && y < m_persistentData.m_size.m_y - 1)
						{
							switch (Hospital.Instance.m_state.m_rotation)
							{
								case Direction.NW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[x + position.m_x, y + position.m_y].m_wallSW != null)
									{
										floor.SetWallSW(new Vector2i(x + position.m_x, y + position.m_y), null, Color.black);
										floor.SetWallSWOpposite(new Vector2i(x + position.m_x, y + position.m_y), null, Color.black);
									}
									break;
								}
								case Direction.NE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y].m_wallSE != null)
									{
										floor.SetWallSE(new Vector2i(mirroredPosition.m_x, mirroredPosition.m_y), null, Color.black);
										floor.SetWallSEOpposite(new Vector2i(mirroredPosition.m_x, mirroredPosition.m_y), null, Color.black);
									}
									break;
								}
								case Direction.SE:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x, mirroredPosition.m_y + 1].m_wallSW != null)
									{
										floor.SetWallSW(new Vector2i(mirroredPosition.m_x, mirroredPosition.m_y + 1), null, Color.black);
										floor.SetWallSWOpposite(new Vector2i(mirroredPosition.m_x, mirroredPosition.m_y + 1), null, Color.black);
									}
									break;
								}
								case Direction.SW:
								{
									if (floor.m_mapPersistentData.m_tileWalls[mirroredPosition.m_x + 1, mirroredPosition.m_y].m_wallSE != null)
									{
										floor.SetWallSE(new Vector2i(mirroredPosition.m_x + 1, mirroredPosition.m_y), null, Color.black);
										floor.SetWallSEOpposite(new Vector2i(mirroredPosition.m_x + 1, mirroredPosition.m_y), null, Color.black);
									}
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Places each door whose prefab cell has both the wall and the door on that side, using
		/// unrotated positions. Any door already on the slot is cleared first by switching in null,
		/// and then the door is switched in at the cell its orientation names.
		/// </summary>
		private void InstantiateDoors(Floor floor, Vector2i position, PrefabInstance prefabInstance, int prefabComponents)
		{
			bool doorsUpdated = false;

			for (int x = 0; x < m_persistentData.m_size.m_x; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_y; y++)
				{
					if (m_tileWalls[x, y] != null)
					{
						if (m_tileWalls[x, y].m_wallSE != null && m_tileWalls[x, y].m_doorSE != null)
						{
							Color doorColor = m_tileWalls[x, y].m_doorColorSE;

							// The comparison is exact, so the editor's chosen door colour replaces
							// the stored one only when placing doors alone or walls plus doors.
							// With any other mask, all components included, the captured colour is
							// kept.
							if (prefabComponents == (int)PrefabComponents.WALLS + (int)PrefabComponents.DOORS ||
							    prefabComponents == (int)PrefabComponents.DOORS)
							{
								GameDBColorSet wallColorSet = MapEditorUIController.GetColorSet(m_tileWalls[x, y].m_doorSE.Entry);
								doorColor = MapEditorController.GetUnityColor(wallColorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[wallColorSet]]);
							}

							MapEditorController.sm_instance.SwitchDoor(floor, new Vector2i(x + position.m_x, y + position.m_y), Direction.SE, null, Color.black, false, false);

							// An SE door facing SE sits on its own cell; any other orientation
							// moves it one cell back in x. Example: cell (3,2) at position (10,10)
							// gives (12,12).
							Vector2i doorPos = m_tileWalls[x, y].m_doorSEOrientation == Direction.SE ? new Vector2i(x + position.m_x, y + position.m_y) : new Vector2i(x + position.m_x - 1, y + position.m_y);
							Door tempDoor = MapEditorController.sm_instance.SwitchDoor(floor, doorPos, m_tileWalls[x, y].m_doorSEOrientation, m_tileWalls[x, y].m_doorSE.Entry, doorColor, false, false);
							if (prefabInstance != null)
							{
								prefabInstance.m_persistentData.m_doors.Add(tempDoor);
								tempDoor.m_state.m_prefabParent = prefabInstance;
							}

							doorsUpdated = true;
						}
						if (m_tileWalls[x, y].m_wallSW != null && m_tileWalls[x, y].m_doorSW != null)
						{
							Color doorColor = m_tileWalls[x, y].m_doorColorSW;

							if (prefabComponents == (int)PrefabComponents.WALLS + (int)PrefabComponents.DOORS ||
								prefabComponents == (int)PrefabComponents.DOORS)
							{
								GameDBColorSet wallColorSet = MapEditorUIController.GetColorSet(m_tileWalls[x, y].m_doorSW.Entry);
								doorColor = MapEditorController.GetUnityColor(wallColorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[wallColorSet]]);
							}

							// Clears the SW slot before the door is placed.
							MapEditorController.sm_instance.SwitchDoor(floor, new Vector2i(x + position.m_x, y + position.m_y), Direction.SW, null, doorColor, false, false);

							// An SW door facing SW sits on its own cell; any other orientation
							// moves it one cell back in y.
							Vector2i doorPos = m_tileWalls[x, y].m_doorSWOrientation == Direction.SW ? new Vector2i(x + position.m_x, y + position.m_y) : new Vector2i(x + position.m_x, y + position.m_y - 1);
							Door tempDoor = MapEditorController.sm_instance.SwitchDoor(floor, doorPos, m_tileWalls[x, y].m_doorSWOrientation, m_tileWalls[x, y].m_doorSW.Entry, doorColor, false, false);
							if (prefabInstance != null)
							{
								prefabInstance.m_persistentData.m_doors.Add(tempDoor);
								tempDoor.m_state.m_prefabParent = prefabInstance;
							}

							doorsUpdated = true;
						}
					}
				}
			}

			// Walls are dirtied and doors reconnected once for the whole batch, and only if at
			// least one door was placed.
			if (doorsUpdated)
			{
				floor.DirtyAllWalls();
				floor.ConnectDoors();
			}
		}

		/// <summary>
		/// Bounds-checked wall lookup. Inside the range it can still return null if that array cell
		/// was never filled.
		/// </summary>
		public PrefabTileWalls GetWallsSafe(int x, int y)
		{
			if (x < 0 || y < 0 || x >= m_persistentData.m_size.m_x || y >= m_persistentData.m_size.m_y)
			{
				return sm_emptyTileWalls;
			}
			return m_tileWalls[x, y];
		}

		/// <summary>
		/// Returns a new prefab and leaves this one unchanged.
		/// </summary>
		public Prefab Rotate90CW()
		{
			return new Prefab(CreateRotatedData());
		}

		/// <summary>
		/// Builds saved data for the prefab turned a quarter clockwise. The sizes swap, and a point
		/// (x,y) goes to (newSizeX-2-y, x) for tiles, objects, composites and rooms. Example: size
		/// (4,3) becomes (3,4), so tile (0,0) moves to (1,0) and tile (2,1) to (0,2). Orientations
		/// go through RotateDirection90CW, database references are rebuilt from their Entry values,
		/// and colours are copied.
		/// </summary>
		public PrefabPersistentData CreateRotatedData()
		{
			PrefabPersistentData rotatedData = new PrefabPersistentData();
			rotatedData.m_tiles = new System.Collections.Generic.List<PrefabTile>();
			rotatedData.m_tileWalls = new System.Collections.Generic.List<PrefabTileWalls>();
			rotatedData.m_compositeObjects = new System.Collections.Generic.List<CompositeObjectPersistentData>();
			rotatedData.m_tileObjects = new System.Collections.Generic.List<PrefabTileObjects>();
			rotatedData.m_rooms = new System.Collections.Generic.List<PrefabRoom>();
			rotatedData.m_size = new Vector2i(m_persistentData.m_size.m_y, m_persistentData.m_size.m_x);

			for (int x = 0; x < m_persistentData.m_size.m_x; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_y; y++)
				{
					if (m_tiles[x, y] != null)
					{
						rotatedData.m_tiles.Add(new PrefabTile()
						{ 
							m_floorType = m_tiles[x, y].m_floorType.Entry,
							m_position = new Vector2i(rotatedData.m_size.m_x - 2 - y, x),
							m_materialColor = m_tiles[x, y].m_materialColor,
							m_foundations = m_tiles[x, y].m_foundations,
						});
					}
				}
			}

			// Scratch grid in the rotated dimensions, filled in advance so every wall write below
			// has a target and every cell appears in the output.
			PrefabTileWalls[,] outputWall = new PrefabTileWalls[m_persistentData.m_size.m_y, m_persistentData.m_size.m_x];
			for (int x = 0; x < m_persistentData.m_size.m_y; x++)
			{
				for (int y = 0; y < m_persistentData.m_size.m_x; y++)
				{
					outputWall[x, y] = new PrefabTileWalls();
				}
			}
			foreach (var tileWalls in m_persistentData.m_tileWalls)
			{
				if (tileWalls.m_wallSW != null)
				{
					// An SW face at (x,y) becomes an SE face at (newSizeX-1-y, x), with main and
					// opposite exchanged. Example: with newSizeX 3, an SW wall at y=2 lands at
					// x=0.
					outputWall[rotatedData.m_size.m_x - 1 - tileWalls.m_position.m_y, tileWalls.m_position.m_x].m_wallSE = tileWalls.m_wallSWOpposite;
					outputWall[rotatedData.m_size.m_x - 1 - tileWalls.m_position.m_y, tileWalls.m_position.m_x].m_wallSEOpposite = tileWalls.m_wallSW;
					outputWall[rotatedData.m_size.m_x - 1 - tileWalls.m_position.m_y, tileWalls.m_position.m_x].m_wallColorSE = tileWalls.m_wallColorSWOpposite;
					outputWall[rotatedData.m_size.m_x - 1 - tileWalls.m_position.m_y, tileWalls.m_position.m_x].m_wallColorSEOpposite = tileWalls.m_wallColorSW;
				}
				if (tileWalls.m_doorSW != null)
				{
					outputWall[rotatedData.m_size.m_x - 1 - tileWalls.m_position.m_y, tileWalls.m_position.m_x].m_doorSE = tileWalls.m_doorSW;
					outputWall[rotatedData.m_size.m_x - 1 - tileWalls.m_position.m_y, tileWalls.m_position.m_x].m_doorSEOrientation = MapEditorController.RotateDirection90CW(tileWalls.m_doorSWOrientation);
					outputWall[rotatedData.m_size.m_x - 1 - tileWalls.m_position.m_y, tileWalls.m_position.m_x].m_doorColorSE = tileWalls.m_doorColorSW;
				}
				if (tileWalls.m_wallSE != null)
				{
					// SE faces map with -2 and keep their sides. A result below zero, for example
					// newSizeX 3 and y=2, is logged and the wall is dropped. Data captured by the
					// area constructor has no SE faces on its last row, so it never reaches this
					// branch.
					int y = rotatedData.m_size.m_x - 2 - tileWalls.m_position.m_y;
					if (y >= 0)
					{
						outputWall[y, tileWalls.m_position.m_x].m_wallSW = tileWalls.m_wallSE;
						outputWall[y, tileWalls.m_position.m_x].m_wallSWOpposite = tileWalls.m_wallSEOpposite;
						outputWall[y, tileWalls.m_position.m_x].m_wallColorSW = tileWalls.m_wallColorSE;
						outputWall[y, tileWalls.m_position.m_x].m_wallColorSWOpposite = tileWalls.m_wallColorSEOpposite;
					}
					else
					{
						UnityEngine.Debug.LogWarning("Prefab walls out of range");
					}
				}
				if (tileWalls.m_doorSE != null)
				{
					int y = rotatedData.m_size.m_x - 2 - tileWalls.m_position.m_y;
					if (y >= 0)
					{
						outputWall[y, tileWalls.m_position.m_x].m_doorSW = tileWalls.m_doorSE;
						outputWall[y, tileWalls.m_position.m_x].m_doorSWOrientation = MapEditorController.RotateDirection90CW(tileWalls.m_doorSEOrientation);
						outputWall[y, tileWalls.m_position.m_x].m_doorColorSW = tileWalls.m_doorColorSE;
					}
					else
					{
						UnityEngine.Debug.LogWarning("Prefab walls out of range");
					}
				}
			}
			// Each cell is copied into a fresh PrefabTileWalls with its own position, so the list
			// has exactly newSizeX*newSizeY entries.
			for (int x = 0; x < rotatedData.m_size.m_x; x++)
			{
				for (int y = 0; y < rotatedData.m_size.m_y; y++)
				{
					rotatedData.m_tileWalls.Add(new PrefabTileWalls() { 
						m_position = new Vector2i(x, y),
						m_wallSW = outputWall[x, y].m_wallSW,
						m_wallSE = outputWall[x, y].m_wallSE,
						m_wallSWOpposite = outputWall[x, y].m_wallSWOpposite,
						m_wallSEOpposite = outputWall[x, y].m_wallSEOpposite,
						m_wallColorSE = outputWall[x, y].m_wallColorSE,
						m_wallColorSW = outputWall[x, y].m_wallColorSW,
						m_wallColorSEOpposite = outputWall[x, y].m_wallColorSEOpposite,
						m_wallColorSWOpposite = outputWall[x, y].m_wallColorSWOpposite,

						m_doorSW = outputWall[x, y].m_doorSW,
						m_doorSE = outputWall[x, y].m_doorSE,
						m_doorColorSE = outputWall[x, y].m_doorColorSE,	
						m_doorColorSW = outputWall[x, y].m_doorColorSW,	
						m_doorSEOrientation = outputWall[x, y].m_doorSEOrientation,
						m_doorSWOrientation = outputWall[x, y].m_doorSWOrientation,
					});
				}
			}

			foreach (var tileObjects in m_persistentData.m_tileObjects)
			{
				// The container and each slot's object are moved with the same formula, each using
				// its own stored position. Every slot keeps its name.
				PrefabTileObjects tempPrefabTileObjects = new PrefabTileObjects(new Vector2i(rotatedData.m_size.m_x - 2 - tileObjects.m_position.m_y, tileObjects.m_position.m_x));
				if (tileObjects.m_centerObject != null)
				{
					tempPrefabTileObjects.m_centerObject = new PrefabTileObject()
					{
						m_position = new Vector2i(rotatedData.m_size.m_x - 2 - tileObjects.m_centerObject.m_position.m_y, tileObjects.m_centerObject.m_position.m_x),
						m_gameDBObject = tileObjects.m_centerObject.m_gameDBObject,
						m_orientation = MapEditorController.RotateDirection90CW(tileObjects.m_centerObject.m_orientation),
						m_materialColor = tileObjects.m_centerObject.m_materialColor
					};
				}
				if (tileObjects.m_attachmentObject != null)
				{
					tempPrefabTileObjects.m_attachmentObject = new PrefabTileObject()
					{
						m_position = new Vector2i(rotatedData.m_size.m_x - 2 - tileObjects.m_attachmentObject.m_position.m_y, tileObjects.m_attachmentObject.m_position.m_x),
						m_gameDBObject = tileObjects.m_attachmentObject.m_gameDBObject,
						m_orientation = MapEditorController.RotateDirection90CW(tileObjects.m_attachmentObject.m_orientation),
						m_materialColor = tileObjects.m_attachmentObject.m_materialColor
					};
				}
				if (tileObjects.m_objectNE != null)
				{
					tempPrefabTileObjects.m_objectNE = new PrefabTileObject()
					{
						m_position = new Vector2i(rotatedData.m_size.m_x - 2 - tileObjects.m_objectNE.m_position.m_y, tileObjects.m_objectNE.m_position.m_x),
						m_gameDBObject = tileObjects.m_objectNE.m_gameDBObject,
						m_orientation = MapEditorController.RotateDirection90CW(tileObjects.m_objectNE.m_orientation),
						m_materialColor = tileObjects.m_objectNE.m_materialColor
					};
				}
				if (tileObjects.m_objectNW != null)
				{
					tempPrefabTileObjects.m_objectNW = new PrefabTileObject()
					{
						m_position = new Vector2i(rotatedData.m_size.m_x - 2 - tileObjects.m_objectNW.m_position.m_y, tileObjects.m_objectNW.m_position.m_x),
						m_gameDBObject = tileObjects.m_objectNW.m_gameDBObject,
						m_orientation = MapEditorController.RotateDirection90CW(tileObjects.m_objectNW.m_orientation),
						m_materialColor = tileObjects.m_objectNW.m_materialColor
					};
				}
				if (tileObjects.m_objectSE != null)
				{
					tempPrefabTileObjects.m_objectSE = new PrefabTileObject()
					{
						m_position = new Vector2i(rotatedData.m_size.m_x - 2 - tileObjects.m_objectSE.m_position.m_y, tileObjects.m_objectSE.m_position.m_x),
						m_gameDBObject = tileObjects.m_objectSE.m_gameDBObject,
						m_orientation = MapEditorController.RotateDirection90CW(tileObjects.m_objectSE.m_orientation),
						m_materialColor = tileObjects.m_objectSE.m_materialColor
					};
				}
				if (tileObjects.m_objectSW != null)
				{
					tempPrefabTileObjects.m_objectSW = new PrefabTileObject()
					{
						m_position = new Vector2i(rotatedData.m_size.m_x - 2 - tileObjects.m_objectSW.m_position.m_y, tileObjects.m_objectSW.m_position.m_x),
						m_gameDBObject = tileObjects.m_objectSW.m_gameDBObject,
						m_orientation = MapEditorController.RotateDirection90CW(tileObjects.m_objectSW.m_orientation),
						m_materialColor = tileObjects.m_objectSW.m_materialColor
					};
				}
				rotatedData.m_tileObjects.Add(tempPrefabTileObjects);
			}


			foreach (var compositeObject in m_persistentData.m_compositeObjects)
			{
				// The composite's position and orientation are turned, and its colour is kept.
				CompositeObjectPersistentData tempCompositeData = new CompositeObjectPersistentData()
				{ 
					m_compositeObject = compositeObject.m_compositeObject.Entry,
					m_position = new Vector2i(rotatedData.m_size.m_x - 2 - compositeObject.m_position.m_y, compositeObject.m_position.m_x),
					m_orientation = MapEditorController.RotateDirection90CW(compositeObject.m_orientation),
					m_materialColor = compositeObject.m_materialColor,
				};
				rotatedData.m_compositeObjects.Add(tempCompositeData);
			}

			foreach (PrefabRoom prefabRoom in m_persistentData.m_rooms)
			{
				// Bottom and top exchange their y parts, so bottom stays the lower corner after
				// the turn. Example: with newSizeX 4, a room from (0,0) to (1,2) becomes (0,0) to
				// (2,1).
				PrefabRoom tempPrefabRoom = new PrefabRoom()
				{
					m_roomType = prefabRoom.m_roomType.Entry,
					m_positionBottom = new Vector2i(rotatedData.m_size.m_x - 2 - prefabRoom.m_positionTop.m_y, prefabRoom.m_positionBottom.m_x),
					m_positionTop = new Vector2i(rotatedData.m_size.m_x - 2 - prefabRoom.m_positionBottom.m_y, prefabRoom.m_positionTop.m_x),
				};
				rotatedData.m_rooms.Add(tempPrefabRoom);
			}

			return rotatedData;
		}
	}
}
