/*
 * Holds one storey of the map: per-tile arrays sized from m_size, the persistent tile, wall and
 * foundation data, and lists of objects, prefabs, rooms and spawners. The constructor allocates
 * everything through CreateEmpty. The storey is then filled from scratch (CreateNew), from the
 * storey below (the floor, roof and elevator copies) or from saved data (Load). Each of these
 * paths except the elevator copy dirties walls and recomputes tile and room textures so the views
 * rebuild. Each frame, Update advances the grid, doors, staggered tile objects, moving objects and
 * rooms in that order, while the wall setters edit wall and door state and strip wall-mounted
 * objects before a wall is deleted.
 */
using GLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
	public partial class Floor : NavigationInfoProvider
	{
		/// <summary>
		/// Width and height in tiles; every per-tile array and loop in this class is bounded by it.
		/// </summary>
		public Vector2i m_size;

		public MapPersistentData m_mapPersistentData;

		/// <summary>
		/// One TileObjects per tile, created and marked dirty in CreateEmpty; its
		/// m_ObjectSW/SE/NE/NW slots hold the objects mounted on that tile's edges.
		/// </summary>
		public TileObjects[,] m_tileObjects;

		public List<TileObject> m_movingObjects;

		public List<CompositeObject> m_compositeObjects;

		public List<PrefabInstance> m_prefabInstances;

		public List<Room> m_rooms;

		public Room[,] m_roomTiles;

		public AccessRights[,] m_roomAccessRights;

		/// <summary>
		/// Reused buffer that GetCharacters clears and refills on every call, so a list returned
		/// earlier changes under its holder.
		/// </summary>
		public readonly List<Entity> m_characters = new List<Entity>();

		public Grid m_grid;

		public int[,] m_tileTextures;

		public int[,] m_tileRoomTextures;

		/// <summary>
		/// Per-tile cost allocated in CreateEmpty; unlike the look-ahead byte arrays it is private
		/// to this class.
		/// </summary>
		private float[,] m_movementCost;

		public byte[,] m_movementCostLookAheadSW;

		public byte[,] m_movementCostLookAheadSE;

		public byte[,] m_movementCostLookAheadNE;

		public byte[,] m_movementCostLookAheadNW;

		/// <summary>
		/// Sized to the storey in CreateEmpty, as the other per-tile arrays.
		/// </summary>
		public int[,] m_accessDirections;

		public byte[,] m_accessConnections;

		public byte[,] m_accessibility;

		public byte[,] m_accessibilityPatients;

		public byte[,] m_exposedToOutdoors;

		public List<TileObjectPreview> m_previewObjects;

		public DoorPreview m_previewDoor;

		public WallOverlay m_wallOverlay;

		public int m_floorIndex;

		/// <summary>
		/// Raised by DirtyAllObjects and DirtyAllRooms and carried over by Clone; this class never
		/// lowers it.
		/// </summary>
		public bool m_objectsDirty;

		/// <summary>
		/// Counter that UpdateObjects increments before use; its value modulo 4 picks which
		/// diagonal band of tiles updates this frame.
		/// </summary>
		private int m_frame;

		private const int SCATTERED_UPDATE_FRAMES = 4;

		private const float RAIN_CLEANING_POWER = 0.5f;

		private const int CONNECTED_OBJECT_RANGE = 3;

		public List<TileObject> m_spawners;

		public const int FLOODFILL_SEED = 1;

		public const int FLOODFILL_YES = 0;

		public const int FLOODFILL_NO_ACCESS = 2;

		public List<TileObject> m_elevators;

		private static bool sm_detachedRoomsReported;

		/// <summary>
		/// The setter only replaces m_size; arrays keep the size they were allocated with, so a
		/// larger value makes the loops index past them.
		/// </summary>
		public Vector2i Size
		{
			get
			{
				return this.m_size;
			}
			set
			{
				this.m_size = value;
			}
		}

		/// <summary>
		/// Persistent data is created at the same size before CreateEmpty allocates the runtime
		/// arrays, so both share the same bounds from the start.
		/// </summary>
		public Floor(Vector2i size, int index)
		{
			this.m_size = size;
			this.m_floorIndex = index;
			this.m_mapPersistentData = new MapPersistentData(size);
			this.CreateEmpty();
		}

		/// <summary>
		/// Used by Clone to skip CreateEmpty, so fields that Clone does not assign stay null or
		/// zero.
		/// </summary>
		private Floor()
		{
		}

		/// <summary>
		/// Copies only the fields assigned here: the grid, movement cost, accessibility, previews,
		/// rooms list and spawners stay unset on the copy. The lists are new lists that hold the
		/// same element objects, and Array.Clone is shallow, so Room references in m_roomTiles are
		/// shared with the source.
		/// </summary>
		public Floor Clone()
		{
			Floor floor = new Floor();
			floor.m_size = this.m_size;
			floor.m_mapPersistentData = this.m_mapPersistentData.Clone();
			floor.m_tileObjects = CollectionUtils.CloneArray<TileObjects>(this.m_tileObjects);
			// Logs if CloneArray handed back the source array itself rather than a new one.
			if (floor.m_tileObjects == this.m_tileObjects)
			{
				Debug.LogError("WHAT?");
			}
			floor.m_movingObjects = new List<TileObject>(this.m_movingObjects);
			floor.m_compositeObjects = new List<CompositeObject>(this.m_compositeObjects);
			floor.m_prefabInstances = new List<PrefabInstance>(this.m_prefabInstances);
			floor.m_roomTiles = (Room[,])this.m_roomTiles.Clone();
			floor.m_roomAccessRights = (AccessRights[,])this.m_roomAccessRights.Clone();
			floor.m_tileTextures = (int[,])this.m_tileTextures.Clone();
			floor.m_tileRoomTextures = (int[,])this.m_tileRoomTextures.Clone();
			floor.m_floorIndex = this.m_floorIndex;
			floor.m_objectsDirty = this.m_objectsDirty;
			floor.m_accessDirections = (int[,])this.m_accessDirections.Clone();
			floor.m_accessConnections = (byte[,])this.m_accessConnections.Clone();
			return floor;
		}

		/// <summary>
		/// Derives textures from the current tile data, marks every wall and object for rebuild,
		/// then refreshes static navigation.
		/// </summary>
		public void CreateNew()
		{
			this.ComputeTileTextures();
			this.ComputeRoomTextures();
			this.DirtyAllWalls();
			this.DirtyAllObjects();
			this.UpdateStaticNavigationData();
		}

		/// <summary>
		/// Builds this storey over the one below. Foundations are copied for every tile, and every
		/// floor type is first reset to none. Only interior tiles (border rows and columns
		/// excluded) then take walls, floors and doors from below. With tiles false, indoor tiles
		/// get the construction floor type instead of the copied one. With walls false, no walls or
		/// doors are copied.
		/// </summary>
		public void CreateOnTopOf(Floor floor, bool tiles = true, bool walls = true)
		{
			GameDBFloorType noneFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
			GameDBFloorType constructionFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONSTRUCTION");
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					this.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] = floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j];
				}
			}
			for (int k = 0; k < this.m_size.m_x; k++)
			{
				for (int l = 0; l < this.m_size.m_y; l++)
				{
					this.m_mapPersistentData.m_tiles[k, l].FloorType = noneFloorType;
				}
			}
			// The range starts at 1 and stops before the last index so the m - 1 and n - 1
			// neighbour lookups stay inside the array.
			for (int m = 1; m < this.m_size.m_x - 1; m++)
			{
				for (int n = 1; n < this.m_size.m_y - 1; n++)
				{
					// An outdoor tile below keeps an edge wall only where the neighbour across
					// that edge is indoors. For example, with (3,4) outdoors and (2,4) indoors,
					// the SE wall of (3,4) is copied, because it bounds the building.
					if (floor.IsOutdoors(new Vector2i(m, n)))
					{
						if (walls && !floor.IsOutdoors(new Vector2i(m - 1, n)))
						{
							this.m_mapPersistentData.m_tileWalls[m, n].m_wallSE = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallSE;
							this.m_mapPersistentData.m_tileWalls[m, n].WallColorSE = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallColorSE;
							this.m_mapPersistentData.m_tileWalls[m, n].m_wallSEOpposite = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallSEOpposite;
							this.m_mapPersistentData.m_tileWalls[m, n].WallColorSEOpposite = floor.m_mapPersistentData.m_tileWalls[m, n].WallColorSEOpposite;
							// Only impassable doors are recreated, as new Door objects bound to
							// this storey's index and wall data; passable ones are left out.
							if (floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE != null && !floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)
							{
								this.m_mapPersistentData.m_tileWalls[m, n].m_doorSE = new Door(floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.m_state.m_gameDBDoor.Entry, new Vector2i(m, n), floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.m_state.m_orientation, this.m_floorIndex, this.m_mapPersistentData.m_tileWalls[m, n], null);
								this.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.Color = floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.Color;
							}
						}
						if (walls && !floor.IsOutdoors(new Vector2i(m, n - 1)))
						{
							this.m_mapPersistentData.m_tileWalls[m, n].m_wallSW = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallSW;
							this.m_mapPersistentData.m_tileWalls[m, n].WallColorSW = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallColorSW;
							this.m_mapPersistentData.m_tileWalls[m, n].m_wallSWOpposite = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallSWOpposite;
							this.m_mapPersistentData.m_tileWalls[m, n].WallColorSWOpposite = floor.m_mapPersistentData.m_tileWalls[m, n].WallColorSWOpposite;
							if (floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW != null && !floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)
							{
								this.m_mapPersistentData.m_tileWalls[m, n].m_doorSW = new Door(floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.m_state.m_gameDBDoor.Entry, new Vector2i(m, n), floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.m_state.m_orientation, this.m_floorIndex, this.m_mapPersistentData.m_tileWalls[m, n], null);
								this.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.Color = floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.Color;
							}
						}
					}
					else
					{
						// Indoor tile below: both edge walls are copied unconditionally, and a
						// door is added only when the neighbour across that edge is outdoors and
						// the door is impassable.
						if (tiles)
						{
							this.m_mapPersistentData.m_tiles[m, n].FloorType = floor.m_mapPersistentData.m_tiles[m, n].FloorType;
							this.m_mapPersistentData.m_tiles[m, n].Color = floor.m_mapPersistentData.m_tiles[m, n].Color;
						}
						else
						{
							this.m_mapPersistentData.m_tiles[m, n].FloorType = constructionFloorType;
						}
						if (walls)
						{
							this.m_mapPersistentData.m_tileWalls[m, n].m_wallSE = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallSE;
							this.m_mapPersistentData.m_tileWalls[m, n].WallColorSE = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallColorSE;
							this.m_mapPersistentData.m_tileWalls[m, n].m_wallSEOpposite = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallSEOpposite;
							this.m_mapPersistentData.m_tileWalls[m, n].WallColorSEOpposite = floor.m_mapPersistentData.m_tileWalls[m, n].WallColorSEOpposite;
						}
						if (walls && floor.IsOutdoors(new Vector2i(m - 1, n)) && floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE != null && !floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.m_state.m_gameDBDoor.Entry.Passable)
						{
							this.m_mapPersistentData.m_tileWalls[m, n].m_doorSE = new Door(floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.m_state.m_gameDBDoor.Entry, new Vector2i(m, n), floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.m_state.m_orientation, this.m_floorIndex, this.m_mapPersistentData.m_tileWalls[m, n], null);
							this.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.Color = floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSE.Color;
						}
						if (walls)
						{
							this.m_mapPersistentData.m_tileWalls[m, n].m_wallSW = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallSW;
							this.m_mapPersistentData.m_tileWalls[m, n].WallColorSW = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallColorSW;
							this.m_mapPersistentData.m_tileWalls[m, n].m_wallSWOpposite = floor.m_mapPersistentData.m_tileWalls[m, n].m_wallSWOpposite;
							this.m_mapPersistentData.m_tileWalls[m, n].WallColorSWOpposite = floor.m_mapPersistentData.m_tileWalls[m, n].WallColorSWOpposite;
						}
						if (walls && floor.IsOutdoors(new Vector2i(m, n - 1)) && floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW != null && !floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.m_state.m_gameDBDoor.Entry.Passable)
						{
							this.m_mapPersistentData.m_tileWalls[m, n].m_doorSW = new Door(floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.m_state.m_gameDBDoor.Entry, new Vector2i(m, n), floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.m_state.m_orientation, this.m_floorIndex, this.m_mapPersistentData.m_tileWalls[m, n], null);
							this.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.Color = floor.m_mapPersistentData.m_tileWalls[m, n].m_doorSW.Color;
						}
					}
				}
			}
			this.DirtyAllWalls();
			this.ComputeTileTextures();
			this.ComputeRoomTextures();
		}

		/// <summary>
		/// Re-instantiates on this storey every prefab from the given storey whose entry carries
		/// the elevators_prefab tag, choosing the dev prefab variant that matches the instance's
		/// orientation.
		/// </summary>
		public void CopyElevatorPrefabs(Floor floor)
		{
			Direction rotation = Hospital.Instance.m_state.m_rotation;
			// Global camera rotation is forced to NW while instantiating and put back at the end,
			// so Instantiate does not run under the player's current rotation.
			Hospital.Instance.m_state.m_rotation = Direction.NW;
			foreach (PrefabInstance prefabInstance in floor.m_prefabInstances)
			{
				GameDBPrefabObject entry = (prefabInstance.m_persistentData.m_prefabObject == null) ? null : prefabInstance.m_persistentData.m_prefabObject.Entry;
				if (entry != null && entry.HasTag("elevators_prefab"))
				{
					Prefab prefab = null;
					switch (prefabInstance.m_persistentData.m_orientation)
					{
					case Direction.NE:
						prefab = PrefabManager.sm_instance.m_devPrefabs[entry.PrefabNE];
						break;
					case Direction.SW:
						prefab = PrefabManager.sm_instance.m_devPrefabs[entry.PrefabSW];
						break;
					case Direction.SE:
						prefab = PrefabManager.sm_instance.m_devPrefabs[entry.PrefabSE];
						break;
					case Direction.NW:
						prefab = PrefabManager.sm_instance.m_devPrefabs[entry.PrefabNW];
						break;
					}
					// Stays null when the orientation is none of the four directions handled, and
					// such an instance is skipped.
					if (prefab != null)
					{
						PrefabInstance newInstance = prefab.Instantiate(this, prefabInstance.m_persistentData.m_position, prefabInstance.m_persistentData.m_orientation, null, prefabInstance.m_persistentData.m_prefabObject.Entry, prefabInstance.m_persistentData.m_prefabObject.Entry.GetLayers(), true);
						this.AddPrefabInstance(newInstance);
					}
				}
			}
			Hospital.Instance.m_state.m_rotation = rotation;
		}

		/// <summary>
		/// Copies every foundation from below. Each tile then gets roof where the tile below is
		/// indoors and none where it is outdoors.
		/// </summary>
		public void CreateRoofOnTopOf(Floor floor)
		{
			GameDBFloorType roofFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROOF");
			GameDBFloorType noneFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					this.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] = floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j];
					if (!floor.IsOutdoors(new Vector2i(i, j)))
					{
						this.m_mapPersistentData.m_tiles[i, j].FloorType = roofFloorType;
					}
					else
					{
						this.m_mapPersistentData.m_tiles[i, j].FloorType = noneFloorType;
					}
				}
			}
			this.DirtyAllWalls();
			this.ComputeTileTextures();
			this.ComputeRoomTextures();
		}

		/// <summary>
		/// Incremental form of CreateRoofOnTopOf that retypes only tiles whose foundation differs
		/// from the storey below, so unchanged tiles keep their current types.
		/// </summary>
		public void UpdateRoofOnTopOf(Floor floor)
		{
			GameDBFloorType roofFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROOF");
			GameDBFloorType noneFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					// Border tiles are forced to none on every pass, before the foundation
					// comparison, so a changed border tile can still be re-set to roof in the same
					// iteration.
					if (i == 0 || j == 0 || i == this.m_size.m_x - 1 || j == this.m_size.m_y - 1)
					{
						this.m_mapPersistentData.m_tiles[i, j].FloorType = noneFloorType;
					}
					// For example, if this storey holds 0 and the storey below now holds 2, the
					// value 2 is copied and the tile becomes roof or none depending on whether the
					// tile below is indoors.
					if (this.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] != floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j])
					{
						this.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] = floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j];
						if (!floor.IsOutdoors(new Vector2i(i, j)))
						{
							this.m_mapPersistentData.m_tiles[i, j].FloorType = roofFloorType;
						}
						else
						{
							this.m_mapPersistentData.m_tiles[i, j].FloorType = noneFloorType;
						}
					}
				}
			}
			this.DirtyAllWalls();
			this.ComputeTileTextures();
			this.ComputeRoomTextures();
		}

		/// <summary>
		/// Border tiles are reset to none. An inner or border tile becomes road only when this
		/// storey's foundation is 0 or 1, the storey below has 2, and the tile is still of the none
		/// type, so existing floors are never overwritten.
		/// </summary>
		public void UpdateFloorOnTopOf(Floor floor)
		{
			GameDBFloorType roadFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROAD");
			GameDBFloorType noneFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					if (i == 0 || j == 0 || i == this.m_size.m_x - 1 || j == this.m_size.m_y - 1)
					{
						this.m_mapPersistentData.m_tiles[i, j].FloorType = noneFloorType;
					}
					if ((this.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] == 0 || this.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] == 1) && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[i, j] == 2 && this.m_mapPersistentData.m_tiles[i, j].FloorType == noneFloorType)
					{
						this.m_mapPersistentData.m_tiles[i, j].FloorType = roadFloorType;
					}
				}
			}
			this.DirtyAllWalls();
			this.ComputeTileTextures();
			this.ComputeRoomTextures();
		}

		/// <summary>
		/// The persistent data is swapped in first because every following call reads tiles and
		/// walls through m_mapPersistentData. m_size and the arrays are not resized, so the loaded
		/// data must match this storey's size.
		/// </summary>
		public void Load(MapPersistentData persistentData, EntityListSave entityList)
		{
			this.m_mapPersistentData = persistentData;
			this.DirtyAllWalls();
			this.DirtyAllObjects();
			this.ComputeTileTextures();
			this.LoadEntities(entityList);
			this.ComputeRoomTextures();
			this.UpdateRoomLights();
		}

		/// <summary>
		/// Allocates every runtime per-tile array at m_size and starts every TileObjects dirty so
		/// it is built on first use.
		/// </summary>
		private void CreateEmpty()
		{
			this.m_grid = new Grid(this.m_size);
			this.m_tileTextures = new int[this.m_size.m_x, this.m_size.m_y];
			this.m_tileRoomTextures = new int[this.m_size.m_x, this.m_size.m_y];
			this.m_tileObjects = new TileObjects[this.m_size.m_x, this.m_size.m_y];
			this.m_movingObjects = new List<TileObject>();
			this.m_compositeObjects = new List<CompositeObject>();
			this.m_prefabInstances = new List<PrefabInstance>();
			this.m_rooms = new List<Room>();
			this.m_roomTiles = new Room[this.m_size.m_x, this.m_size.m_y];
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					this.m_tileObjects[i, j] = new TileObjects();
					this.m_tileObjects[i, j].SetDirty(true);
				}
			}
			this.m_previewObjects = new List<TileObjectPreview>();
			this.m_previewDoor = new DoorPreview();
			this.m_wallOverlay = new WallOverlay();
			this.m_movementCost = new float[this.m_size.m_x, this.m_size.m_y];
			this.m_movementCostLookAheadNE = new byte[this.m_size.m_x, this.m_size.m_y];
			this.m_movementCostLookAheadNW = new byte[this.m_size.m_x, this.m_size.m_y];
			this.m_movementCostLookAheadSE = new byte[this.m_size.m_x, this.m_size.m_y];
			this.m_movementCostLookAheadSW = new byte[this.m_size.m_x, this.m_size.m_y];
			this.m_roomAccessRights = new AccessRights[this.m_size.m_x, this.m_size.m_y];
			this.m_accessibility = new byte[this.m_size.m_x, this.m_size.m_y];
			this.m_accessibilityPatients = new byte[this.m_size.m_x, this.m_size.m_y];
			this.m_exposedToOutdoors = new byte[this.m_size.m_x, this.m_size.m_y];
			this.m_accessDirections = new int[this.m_size.m_x, this.m_size.m_y];
			this.m_accessConnections = new byte[this.m_size.m_x, this.m_size.m_y];
			this.m_spawners = new List<TileObject>();
		}

		/// <summary>
		/// Filters the hospital-wide list by the floor each character's WalkComponent reports.
		/// </summary>
		public List<Entity> GetCharacters()
		{
			this.m_characters.Clear();
			foreach (Entity entity in Hospital.Instance.m_characters)
			{
				if (entity.GetComponent<WalkComponent>().Floor == this)
				{
					this.m_characters.Add(entity);
				}
			}
			return this.m_characters;
		}

		/// <summary>
		/// Registers a character hospital-wide, on this storey's grid, in the active department if
		/// it is an employee, and with its behaviour and portrait, then revalidates rooms. A
		/// duplicate only skips the global list add; the remaining steps still run.
		/// </summary>
		public void AddCharacter(Entity character)
		{
			if (Hospital.Instance.m_characters.Contains(character))
			{
				Debug.LogError("Double-added " + character.Name);
			}
			else
			{
				Hospital.Instance.m_characters.Add(character);
			}
			if (character.GetComponent<GridComponent>() != null)
			{
				this.m_grid.AddGridObject(character.GetComponent<GridComponent>());
			}
			if (character.GetComponent<EmployeeComponent>() != null)
			{
				Hospital.Instance.m_activeDepartment.GetEntity().AddCharacter(character);
			}
			character.GetComponent<Behavior>().AddToHospital();
			PortraitManager.Instance.CreatePortraitSlot(character);
			this.ValidateRooms();
		}

		/// <summary>
		/// Order per tick: grid first, then doors and objects in UpdateEntities, then rooms.
		/// </summary>
		public void Update(int updateCount, float deltaTime)
		{
			this.m_grid.Update();
			this.UpdateEntities(updateCount, deltaTime);
			foreach (Room room in this.m_rooms)
			{
				room.Update(updateCount, deltaTime);
			}
		}

		/// <summary>
		/// A door whose Update returns true dirties the wall at the rotated inverse position of its
		/// tile, not necessarily the wall entry at (i, j) itself.
		/// </summary>
		private void UpdateEntities(int updateCount, float deltaTime)
		{
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					if (this.m_mapPersistentData.m_tileWalls[i, j] != null)
					{
						if (this.m_mapPersistentData.m_tileWalls[i, j].m_doorSE != null && this.m_mapPersistentData.m_tileWalls[i, j].m_doorSE.Update(this.m_mapPersistentData.m_tileWalls[i, j], updateCount, deltaTime))
						{
							Vector2i rotatedWallPositionInverseSE = IsometricCameraUtils.GetRotatedWallPositionInverseSE(i, j);
							this.m_mapPersistentData.m_tileWalls[rotatedWallPositionInverseSE.m_x, rotatedWallPositionInverseSE.m_y].SetDirty(true);
						}
						if (this.m_mapPersistentData.m_tileWalls[i, j].m_doorSW != null && this.m_mapPersistentData.m_tileWalls[i, j].m_doorSW.Update(this.m_mapPersistentData.m_tileWalls[i, j], updateCount, deltaTime))
						{
							Vector2i rotatedWallPositionInverseSW = IsometricCameraUtils.GetRotatedWallPositionInverseSW(i, j);
							this.m_mapPersistentData.m_tileWalls[rotatedWallPositionInverseSW.m_x, rotatedWallPositionInverseSW.m_y].SetDirty(true);
						}
					}
				}
			}
			// Tile objects update before moving objects on each tick.
			this.UpdateObjects(updateCount, deltaTime);
			foreach (TileObject tileObject in this.m_movingObjects)
			{
				tileObject.Update(updateCount, deltaTime);
			}
		}

		/// <summary>
		/// A tile updates on a frame when (i + j) % 4 equals m_frame % 4, or on every frame while
		/// RequiresUpdate is true. For example, at m_frame 5 the band with (i + j) % 4 == 1 runs,
		/// such as (0,1), (1,0) and (2,3).
		/// </summary>
		public void UpdateObjects(int updateCount, float deltaTime)
		{
			this.m_frame++;
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					if ((i + j) % 4 == this.m_frame % 4 || this.m_tileObjects[i, j].RequiresUpdate())
					{
						// Delta is scaled by 4 to make up for the three frames a staggered tile
						// skips; a tile that runs every frame takes the plain delta. Keep this
						// factor equal to the modulus above if either changes.
						this.m_tileObjects[i, j].UpdateAllObjects(updateCount, this.m_tileObjects[i, j].RequiresUpdate() ? deltaTime : (deltaTime * 4f));
					}
				}
			}
		}

		/// <summary>
		/// Employees across the whole hospital get their day-start call. Pedestrians are counted
		/// hospital-wide, not per storey.
		/// </summary>
		public void OnDayStart()
		{
			int pedestrianCount = 0;
			foreach (Entity entity in Hospital.Instance.m_characters)
			{
				EmployeeComponent employeeComponent = entity.GetComponent<EmployeeComponent>();
				if (employeeComponent != null)
				{
					employeeComponent.OnDayStart();
				}
				if (entity.GetComponent<BehaviorPedestrian>() != null)
				{
					pedestrianCount++;
				}
			}
			// Only storey 0, and only when no pedestrian exists anywhere, spawns five pedestrians
			// at tile (0,2).
			if (pedestrianCount == 0 && this.m_floorIndex == 0)
			{
				for (int i = 0; i < 5; i++)
				{
					this.AddCharacter(SolrelixEntityFactory.CreateCharacterPedestrian(this, new Vector2i(0, 2)));
				}
			}
		}

		/// <summary>
		/// Tiles without a wall entry are skipped.
		/// </summary>
		public void DirtyAllWalls()
		{
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					if (this.m_mapPersistentData.m_tileWalls[i, j] != null)
					{
						this.m_mapPersistentData.m_tileWalls[i, j].SetDirty(true);
					}
				}
			}
		}

		/// <summary>
		/// Marks every tile object and every moving object for rebuild and raises m_objectsDirty.
		/// </summary>
		public void DirtyAllObjects()
		{
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					this.m_tileObjects[i, j].SetDirty(true);
				}
			}
			foreach (TileObject tileObject in this.m_movingObjects)
			{
				tileObject.SetDirty(true);
			}
			this.m_objectsDirty = true;
		}

		public void DirtyAllRooms()
		{
			foreach (Room room in this.m_rooms)
			{
				room.SetDirty(true);
			}
			this.m_objectsDirty = true;
		}

		/// <summary>
		/// Has no null check, unlike DirtyAllWalls, so every tile entry must exist.
		/// </summary>
		public void DirtyAllTiles()
		{
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					this.m_mapPersistentData.m_tiles[i, j].SetDirty(true);
				}
			}
		}

		/// <summary>
		/// No bounds check; a position outside m_size throws IndexOutOfRangeException.
		/// </summary>
		public Tile GetTile(Vector2i position)
		{
			return this.m_mapPersistentData.m_tiles[position.m_x, position.m_y];
		}

		public void SetTile(Vector2i position, GameDBFloorType type, Color color)
		{
			this.m_mapPersistentData.m_tiles[position.m_x, position.m_y].FloorType = type;
			this.m_mapPersistentData.m_tiles[position.m_x, position.m_y].Color = color;
		}

		/// <summary>
		/// Toggles on tile (0,0): if its dirt is zero, every tile gets a random level from 150 to
		/// 199 (the int Range upper bound is exclusive); otherwise every tile is set to zero dirt
		/// of type DIRT.
		/// </summary>
		public void ClearDirtFromTiles()
		{
			bool addDirt = this.m_mapPersistentData.m_tiles[0, 0].m_dirtLevel == 0f;
			for (int i = 0; i < this.m_size.m_x; i++)
			{
				for (int j = 0; j < this.m_size.m_y; j++)
				{
					this.m_mapPersistentData.m_tiles[i, j].m_dirtLevel = ((!addDirt) ? 0 : UnityEngine.Random.Range(150, 200));
					if (this.m_mapPersistentData.m_tiles[i, j].m_dirtLevel > 0f)
					{
						// A roll of 0–99 at or below 90 gives DIRT, so 91 rolls out of 100 are
						// dirt and 9 are blood.
						this.m_mapPersistentData.m_tiles[i, j].m_dirtType = ((UnityEngine.Random.Range(0, 100) <= 90) ? DirtType.DIRT : DirtType.BLOOD);
					}
					if (!addDirt)
					{
						this.m_mapPersistentData.m_tiles[i, j].m_dirtType = DirtType.DIRT;
					}
					this.m_mapPersistentData.m_tiles[i, j].SetDirty(true);
				}
			}
		}

		/// <summary>
		/// A null type means delete. The delete happens only when y &gt; 0 and the objects on both
		/// faces of the edge, this tile's SW slot and the NE slot of (x, y-1), can be removed.
		/// Wall-mounted objects are taken out of their department, their slot is cleared and their
		/// room revalidated before the wall and door go. If the check fails nothing changes, but
		/// the wall is still dirtied.
		/// </summary>
		public void SetWallSW(Vector2i position, GameDBWall type, Color color)
		{
			if (type == null)
			{
				if (position.m_y > 0 && this.CanDeleteWallObject(this.m_tileObjects[position.m_x, position.m_y].m_ObjectSW) && this.CanDeleteWallObject(this.m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE))
				{
					TileObject objectNE = this.m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE;
					if (objectNE != null && objectNE.m_state.m_gameDBObject.Entry.AttachedToWall)
					{
						objectNE.m_state.m_department.GetEntity().RemoveObject(objectNE);
						this.m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE = null;
						this.ValidateObjectsInARoom(objectNE.m_state.m_position);
					}
					TileObject objectSW = this.m_tileObjects[position.m_x, position.m_y].m_ObjectSW;
					if (objectSW != null && objectSW.m_state.m_gameDBObject.Entry.AttachedToWall)
					{
						objectSW.m_state.m_department.GetEntity().RemoveObject(objectSW);
						this.m_tileObjects[position.m_x, position.m_y].m_ObjectSW = null;
						this.ValidateObjectsInARoom(objectSW.m_state.m_position);
					}
					this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW = type;
					this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSW = color;
					this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSW = null;
				}
			}
			else
			{
				this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSW = type;
				this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSW = color;
			}
			this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
		}

		/// <summary>
		/// Mirror of SetWallSW for the SE edge, whose other face is the NW slot of (x-1, y). Here
		/// the delete needs x &gt; 0, and the given color is still stored on the removed wall.
		/// </summary>
		public void SetWallSE(Vector2i position, GameDBWall type, Color color)
		{
			if (type == null)
			{
				if (position.m_x > 0 && this.CanDeleteWallObject(this.m_tileObjects[position.m_x, position.m_y].m_ObjectSE) && this.CanDeleteWallObject(this.m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW))
				{
					TileObject objectNW = this.m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW;
					if (objectNW != null && objectNW.m_state.m_gameDBObject.Entry.AttachedToWall)
					{
						objectNW.m_state.m_department.GetEntity().RemoveObject(objectNW);
						this.m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW = null;
						this.ValidateObjectsInARoom(objectNW.m_state.m_position);
					}
					TileObject objectSE = this.m_tileObjects[position.m_x, position.m_y].m_ObjectSE;
					if (objectSE != null && objectSE.m_state.m_gameDBObject.Entry.AttachedToWall)
					{
						objectSE.m_state.m_department.GetEntity().RemoveObject(objectSE);
						this.m_tileObjects[position.m_x, position.m_y].m_ObjectSE = null;
						this.ValidateObjectsInARoom(objectSE.m_state.m_position);
					}
					this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_doorSE = null;
					this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE = null;
					this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSE = color;
				}
			}
			else
			{
				this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSE = type;
				this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSE = color;
			}
			this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
		}

		/// <summary>
		/// True when the slot is empty, holds an object not mounted on a wall, or holds a mounted
		/// object with neither a user nor an owner.
		/// </summary>
		private bool CanDeleteWallObject(TileObject tileObject)
		{
			return tileObject == null || !tileObject.m_state.m_gameDBObject.Entry.AttachedToWall || (tileObject.User == null && tileObject.Owner == null);
		}

		/// <summary>
		/// Sets the opposite face directly; no object checks and no door handling.
		/// </summary>
		public void SetWallSWOpposite(Vector2i position, GameDBWall type, Color color)
		{
			this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSWOpposite = type;
			this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSWOpposite = color;
			this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
		}

		public void SetWallSEOpposite(Vector2i position, GameDBWall type, Color color)
		{
			this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].m_wallSEOpposite = type;
			this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].WallColorSEOpposite = color;
			this.m_mapPersistentData.m_tileWalls[position.m_x, position.m_y].SetDirty(true);
		}

		/// <summary>
		/// The lower bounds use &gt; 0, so tiles in row or column 0 are skipped along with
		/// out-of-range positions.
		/// </summary>
		public void DirtyTileSafe(Vector2i position)
		{
			if (position.m_x > 0 && position.m_y > 0 && position.m_x < this.m_size.m_x && position.m_y < this.m_size.m_y)
			{
				this.m_mapPersistentData.m_tiles[position.m_x, position.m_y].SetDirty(true);
			}
		}

		public int GetTileTextureIndex(Vector2i position)
		{
			return this.m_tileTextures[position.m_x, position.m_y];
		}

		/// <summary>
		/// Single shared instance returned for every out-of-range lookup; anything written to it is
		/// seen by all later out-of-range callers.
		/// </summary>
		private static TileWalls sm_emptyTileWalls = new TileWalls();

		/// <summary>
		/// Returns the shared empty walls for coordinates outside the map. Inside the map it
		/// returns the stored entry, which may still be null.
		/// </summary>
		public TileWalls GetWallsSafe(int x, int y)
		{
			if (x < 0 || y < 0 || x >= this.m_size.m_x || y >= this.m_size.m_y)
			{
				return Floor.sm_emptyTileWalls;
			}
			return this.m_mapPersistentData.m_tileWalls[x, y];
		}
	}
}
