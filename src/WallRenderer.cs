/*
 * Draws a floor's walls and doors for an isometric view whose camera can face four directions. The
 * GetRotated* lookups translate each view-relative tile and edge back to the stored tile data.
 * Walls are either batched into one RendererObject mesh per screen diagonal (tiles with equal x +
 * y), rebuilt only when UpdateWallChunks finds a dirty tile on it, or built as separate
 * GameObjects per tile edge; tiles with a passable door always take the separate path. RenderWalls
 * builds those separate walls and the doors of dirty tiles, then clears each tile's dirty flag.
 * The constructor and then Init must run before any render call, and Destroy releases what Init
 * and rendering created.
 */
using UnityEngine;
using GLib;
using Solrelix;

public class WallRenderer
{
	/// <summary>
	/// Creates the "Walls" root under the given scene object; every wall, door and chunk object
	/// made later is parented to it, so moving this one transform moves all of a floor's walls.
	/// Resources.Load returns null for a missing asset and the as-cast keeps that null rather than
	/// throwing.
	/// </summary>
	public WallRenderer(GameObject sceneObject)
	{
		m_wallsSceneGameObject = new GameObject("Walls");
		m_wallsSceneGameObject.transform.SetParent(sceneObject.transform);

		m_wallMaterial = Resources.Load("Materials/walls", typeof(Material)) as Material;
		m_objectMaterial = Resources.Load("Materials/objects", typeof(Material)) as Material;
	}

	/// <summary>
	/// Sizes every per-tile object grid to the floor and allocates one chunk per diagonal. A tile
	/// at view position (x, y) belongs to diagonal x + y, so a 10 by 8 floor has diagonals up to 9
	/// + 7 = 16 and gets 18 slots. The lightMap argument is not read here.
	/// </summary>
	public void Init(Floor floor, LightMap2DUnity lightMap)
	{
		m_wallObjectsSWFront = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_wallObjectsSEFront = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_wallObjectsSWBack = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_wallObjectsSEBack = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_doorObjectsSW = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_doorObjectsSE = new GameObject[floor.Size.m_x, floor.Size.m_y];

		m_wallChunks = new RendererObject[floor.Size.m_x + floor.Size.m_y];
		m_wallChunksDirty = new bool[floor.Size.m_x + floor.Size.m_y];

		// The paths are read once and kept in fields, so every later texture lookup uses these
		// values until Init runs again.
		m_wallTexturePath = Database.Instance.GetEntry<GameDBTweakableString>("TEXTURE_ASSET_WALLS").Value;
		m_wallTexturePatternPath = Database.Instance.GetEntry<GameDBTweakableString>("TEXTURE_ASSET_WALLS_PATTERN").Value;
		m_doorTexturePath = Database.Instance.GetEntry<GameDBTweakableString>("TEXTURE_ASSET_DOORS").Value;

		// Slot 0 is left null. Every loop over m_wallChunks in this class starts at 1, and
		// ReserveChunk and ClearChunk only receive rows of 1 or more, so that slot is never read.
		for (int j = 1; j < floor.Size.m_x + floor.Size.m_y; j++)
		{
			// The size argument and flags pass straight to RendererObject; the mesh is grown later
			// by ReserveChunk when a diagonal needs more room.
			m_wallChunks[j] = new RendererObject("WallChunk" + j, "Materials/walls", m_wallTexturePath, 16, twoTextures: true, vertexColors: true, m_wallsSceneGameObject);
		}
	}

	/// <summary>
	/// Destroys every per-tile wall and door object, then each chunk. The grid entries keep their
	/// references, so Init must run again before the renderer is reused. The floor must have the
	/// size given to Init, because its size bounds the array indexing here.
	/// </summary>
	public void Destroy(Floor floor)
	{
		for (int i = 0; i < floor.Size.m_x; i++)
		{
			for (int j = 0; j < floor.Size.m_y; ++j)
			{
				if (m_wallObjectsSWFront[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_wallObjectsSWFront[i, j]);
				}
				if (m_wallObjectsSEFront[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_wallObjectsSEFront[i, j]);
				}
				if (m_wallObjectsSWBack[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_wallObjectsSWBack[i, j]);
				}
				if (m_wallObjectsSEBack[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_wallObjectsSEBack[i, j]);
				}
				if (m_doorObjectsSW[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_doorObjectsSW[i, j]);
				}
				if (m_doorObjectsSE[i, j] != null)
				{
					GameObjectManager.DestroyGameObject(m_doorObjectsSE[i, j]);
				}
			}
		}

		for (int j = 1; j < floor.Size.m_x + floor.Size.m_y; j++)
		{
			m_wallChunks[j].Destroy();
		}
	}

	/// <summary>
	/// Recomputes which diagonals need rebuilding. Every flag is reset first; then a diagonal is
	/// marked when any tile on it has dirty walls at its rotated position and no passable door.
	/// Tiles in row 0 or column 0 are never inspected, and the tile dirty flags themselves are not
	/// changed.
	/// </summary>
	public void UpdateWallChunks(Floor floor)
	{
		for (int i = 0; i < floor.Size.m_x + floor.Size.m_y; i++)
		{
			m_wallChunksDirty[i] = false;
		}

		for (int i = 1; i < floor.Size.m_x; i++)
		{
			for (int j = 1; j < floor.Size.m_y; ++j)
			{
				Vector2i rotatedPos = IsometricCameraUtils.GetRotatedPosition(i, j);
				if (floor.m_mapPersistentData.m_tileWalls[rotatedPos.m_x, rotatedPos.m_y].IsDirty() && CanBeChunked(i, j, floor))
				{
					// Example: a dirty, chunkable tile at (3, 2) marks diagonal 5. Several dirty
					// tiles on one diagonal still set the same single flag.
					m_wallChunksDirty[i + j] = true;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds only the diagonals that UpdateWallChunks marks. For each one, ReserveChunk sizes
	/// the buffers and ClearChunk collapses the old triangles. Then its tiles are visited in order
	/// with a running slot counter that AppendWalls advances. In chunk mode the tile dirty flags
	/// stay set after this call. A RenderWalls call made before this one could clear them and hide
	/// those tiles from UpdateWallChunks.
	/// </summary>
	public void RenderWallChunks(float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		// Move walls to new floor location
		m_wallsSceneGameObject.transform.localPosition = GLib.IsometricUtils.GetFloorOffset(floorRenderData.m_floorIndex);

		// Must come before the loop, since m_wallChunksDirty is refreshed only here.
		UpdateWallChunks(floor);

		// calculate per chunk walls

		for (int i = 1; i < floor.Size.m_x + floor.Size.m_y; i++)
		{
			if (m_wallChunksDirty[i])
			{
				// Reserve runs before ClearChunk, because ClearChunk walks the current capacity
				// and must see the buffer after any growth.
				ReserveChunk(i, floor);		
				ClearChunk(i);

				// Append walls to chunks:
				int slantedIndex = 0;

				int chunkCount = IsometricChunkHelper.GetChunkCount(i, floor);
				for (int j = 0; j < chunkCount; j++)
				{
					// Walks the diagonal from its largest x downward. If GetChunkCount returned 4
					// for row 3, the tiles are (3, 0), (2, 1), (1, 2), (0, 3). Coordinates past
					// the floor's far edge are skipped by the check below.
					int x = i - j; // x + y == chunkCount - 1
					int y = chunkCount - x - 1;

					if (x >= floor.Size.m_x || y >= floor.Size.m_y)
					{
						continue;
					}

					// Tiles with a passable door stay on the per-object path, so they are neither
					// cleared nor appended here.
					if (!CanBeChunked(x, y, floor))
					{
						continue;
					}

					// Removes any standalone walls left for this tile from earlier per-object
					// rendering, so the same edge is not drawn twice.
					ClearWalls(x, y);
					Vector2i rotatedPos = IsometricCameraUtils.GetRotatedPosition(x, y);

					// With the chunk debug setting off, chunkable tiles are drawn as standalone
					// objects, their dirty flag is cleared here, and the chunk is hidden below.
					if (SettingsManager.Instance.m_debugSettings.m_renderWallsAsChunks.m_value == false)
					{
						RenderWall(x, y, zoomScale, floor, lightMap, floorRenderData);
						floor.m_mapPersistentData.m_tileWalls[rotatedPos.m_x, rotatedPos.m_y].SetDirty(false);
					}
					else
					{
						// The returned counter becomes the next call's starting slot, so walls
						// along the diagonal fill consecutive 8-vertex slots.
						slantedIndex = AppendWalls(m_wallChunks[i], slantedIndex, x, y, zoomScale, floor, lightMap, floorRenderData);
					}
				}
				
				if (SettingsManager.Instance.m_debugSettings.m_renderWallsAsChunks.m_value == false)
				{
					m_wallChunks[i].m_gameObject.SetActive(false);
				}
				else
				{
					// A diagonal is shown only if AppendWalls counted at least one visible wall on
					// it; UpdateMesh then pushes the rewritten buffers to the mesh.
					m_wallChunks[i].m_gameObject.SetActive(slantedIndex > 0);
					m_wallChunks[i].UpdateMesh();

					// change sorting order
					Vector3 isometricPos = GLib.IsometricUtils.WorldToIsometric(new Vector3(i, i, 0));

					// Chunk vertices are baked with WorldToIsometricFixedZ, so depth ordering
					// between diagonals comes only from this transform z: the isometric z of point
					// (i, i, 0), halved and shifted by -0.5.
					m_wallChunks[i].m_gameObject.transform.localPosition = new Vector3(0, 0, isometricPos.z * 0.5f - 0.5f);

					// Textures are set again on each rebuild because the lightmap comes from the
					// caller and may change between calls.
					m_wallChunks[i].m_gameObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePath));
					m_wallChunks[i].m_gameObject.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePatternPath));
					m_wallChunks[i].m_gameObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
				}
			}
		}
	}

	/// <summary>
	/// Counts the wall edges a diagonal could need by repeating the traversal of RenderWallChunks
	/// without writing anything. Invisible walls are counted too, so the total is at least the
	/// number AppendWalls counts. It requests 8 per edge, matching the 8 vertices each appended
	/// edge writes, and only ever grows. Example: 3 tiles with both edges give 6, so capacity 48 is
	/// requested when the current one is smaller.
	/// </summary>
	private void ReserveChunk(int row, Floor floor)
	{
		// Dry run to see how many slanted walls we are going to add:
		int slantedIndexDryRun = 0;

		int chunkCount = IsometricChunkHelper.GetChunkCount(row, floor);
		for (int j = 0; j < chunkCount; j++)
		{
			int x = row - j; // x + y == chunkCount - 1
			int y = chunkCount - x - 1;

			if (x >= floor.Size.m_x || y >= floor.Size.m_y)
			{
				continue;
			}

			if (!CanBeChunked(x, y, floor))
			{
				continue;
			}

			if (GetRotatedWallTypeSE(floor, x, y) != null)
			{
				slantedIndexDryRun++;
			}

			if (GetRotatedWallTypeSW(floor, x, y) != null)
			{
				slantedIndexDryRun++;
			}
		}

		// resize chunk array if necessary
		int currentCapacity = m_wallChunks[row].m_meshData.m_capacity;
		int desiredCapacity = slantedIndexDryRun * 8;
		if (currentCapacity < desiredCapacity)
		{
			m_wallChunks[row].Reserve(desiredCapacity);
		}
	}

	/// <summary>
	/// Zeroes six indices per unit of capacity. A triangle whose corners all point at vertex 0 has
	/// no area, so any slot AppendWalls does not rewrite this pass draws nothing. That includes
	/// slots it counts but skips.
	/// </summary>
	private void ClearChunk(int row)
	{
		for (int i = 0; i < m_wallChunks[row].m_meshData.m_capacity; i++)
		{
			for (int j = 0; j < 6; j++)
			{
				m_wallChunks[row].m_meshData.m_indices[i * 6 + j] = 0;
			}
		}
	}

	/// <summary>
	/// Per-object pass over tiles whose walls are marked dirty, reading the flag at the unrotated
	/// grid position. Non-chunkable tiles get their walls rebuilt here and chunkable ones are left
	/// to RenderWallChunks. Doors of every dirty tile are rebuilt regardless, and the flag is
	/// cleared afterwards, so each dirty tile is handled once.
	/// </summary>
	public void RenderWalls(float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		// Move walls to new floor location
		m_wallsSceneGameObject.transform.localPosition = GLib.IsometricUtils.GetFloorOffset(floorRenderData.m_floorIndex);

		for (int i = 1; i < floor.Size.m_x; i++)
		{
			for (int j = 1; j < floor.Size.m_y; ++j)
			{
				if (floor.m_mapPersistentData.m_tileWalls[i, j].IsDirty())
				{
					if (CanBeChunked(i, j, floor) == false)
					{
						ClearWalls(i, j);
						RenderWall(i, j, zoomScale, floor, lightMap, floorRenderData);
					}
					// ClearDoors must precede RenderDoor, which overwrites the door grid slots
					// without destroying what they held.
					ClearDoors(i, j);
					RenderDoor(i, j, zoomScale, floor, lightMap, floorRenderData);
					floor.m_mapPersistentData.m_tileWalls[i, j].SetDirty(false);
				}
			}
		}
	}

	/// <summary>
	/// A tile goes into a diagonal mesh unless either view-relative edge carries a door whose type
	/// is passable. Doors that are not passable leave the tile chunkable; RenderDoor still draws
	/// their door graphics as separate objects.
	/// </summary>
	private bool CanBeChunked(int x, int y, Floor floor)
	{
		bool result = true;

		Door rotatedDoorSE = GetRotatedDoorSE(floor, x, y);
		Door rotatedDoorSW = GetRotatedDoorSW(floor, x, y);

		if (rotatedDoorSE != null && rotatedDoorSE.m_state.m_gameDBDoor.Entry.Passable)
		{
			result = false;
		}
		if (rotatedDoorSW != null && rotatedDoorSW.m_state.m_gameDBDoor.Entry.Passable)
		{
			result = false;
		}

		return result;
	}

	/// <summary>
	/// Translates the view-relative tile to stored coordinates before asking the floor. BELOW mode
	/// calls it for the neighbour across each edge: (i - 1, j) for SE and (i, j - 1) for SW.
	/// </summary>
	private bool IsOutdoorsRotated(Floor floor, int x, int y)
	{
		Vector2i pos = IsometricCameraUtils.GetRotatedPosition(x, y);
		return floor.IsOutdoors(new Vector2i(pos.m_x, pos.m_y));
	}

	/// <summary>
	/// Writes the tile's SE edge and then its SW edge into the chunk's shared buffers. The counter
	/// is advanced before writing, so with currentDoubleQuad 0 the first wall lands in slot 1 and
	/// the method returns 1, or 2 when both edges exist. An edge advances the counter whenever it
	/// is non-null and visible, even if the floor mode or an animated door then keeps it from being
	/// written.
	/// </summary>
	private int AppendWalls(RendererObject rendererObject, int currentDoubleQuad, int i, int j, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		GameDBWall wallSE = GetRotatedWallTypeSE(floor, i, j);
		if (wallSE != null && wallSE.Invisible == false)
		{
			currentDoubleQuad++;
			
			bool crossSection = IsCrossSection(i, j, wallSE, floor, floorRenderData);
			Color wallColorSE = GetRotatedWallColorSE(floor, i, j);
			Door doorSE = GetRotatedDoorSE(floor, i, j);

			Vector2i wallIndexSE = GetRotatedWallIndexSE(wallSE, doorSE, crossSection);
			Vector2i modifiersSE = GetWallModifiersSE(i, j, floor);

			// Cross-section walls are two units tall instead of four; with WALL_SCALE 0.965 and
			// zoom 1 the top edge sits at 1.5 × 0.965 = 1.4475 instead of 3.5 × 0.965 = 3.3775.
			float height = crossSection ? 2.0f : 4.0f;
			// Both halves start from the wall's base column and add the end-cap modifiers; e.g.
			// base 12 with modifiers (2, 1) gives columns 14 and 13.
			int xIndexASE = wallIndexSE.m_x + modifiersSE.m_x;
			int xIndexBSE = wallIndexSE.m_x + modifiersSE.m_y;

			float zOffset = 0.0f;

			// Floors below draw only walls that face outdoors. Normal floors draw every visible
			// wall.
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && IsOutdoorsRotated(floor, i - 1, j))
			{
				// An edge whose door has more than one animation frame is not appended; RenderWall
				// builds such edges as separate front and back objects.
				if (doorSE == null || doorSE.m_state.m_gameDBDoor.Entry.AnimationFrames <= 1)
				{
					AppendWallObjectSE(rendererObject, currentDoubleQuad, i, j, xIndexASE, xIndexBSE, wallIndexSE.m_y, wallSE.TextureIDPattern, wallColorSE, crossSection, zoomScale, zOffset, floor, height);
				}
			}
		}

		/// SW
		GameDBWall wallSW = GetRotatedWallTypeSW(floor, i, j);
		if (wallSW != null && wallSW.Invisible == false)
		{
			currentDoubleQuad++;

			bool crossSection = IsCrossSection(i, j, wallSW, floor, floorRenderData);
			Color wallColorSW = GetRotatedWallColorSW(floor, i, j);
			Door doorSW = GetRotatedDoorSW(floor, i, j);

			Vector2i wallIndexSW = GetRotatedWallIndexSW(wallSW, doorSW, crossSection);
			Vector2i modifiersSW = GetWallModifiersSW(i, j, floor);

			float height = crossSection ? 2.0f : 4.0f;
			int xIndexASW = wallIndexSW.m_x + modifiersSW.m_x;
			int xIndexBSW = wallIndexSW.m_x + modifiersSW.m_y;

			// Same rule as the SE edge, but the BELOW-mode neighbour is (i, j - 1) and the z
			// offset is a literal 0.
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && IsOutdoorsRotated(floor, i, j - 1))
			{
				if (doorSW == null || doorSW.m_state.m_gameDBDoor.Entry.AnimationFrames <= 1)
				{
					AppendWallObjectSW(rendererObject, currentDoubleQuad, i, j, xIndexASW, xIndexBSW, wallIndexSW.m_y, wallSW.TextureIDPattern, wallColorSW, crossSection, zoomScale, 0.0f, floor, height);
				}
			}
		}
		
		return currentDoubleQuad;
	}

	/// <summary>
	/// Builds standalone GameObjects for the tile's SE and SW edges and stores them in the per-tile
	/// grids, which the caller must have emptied with ClearWalls. An edge whose door animates
	/// becomes two quads kept in the front and back grids, placed at depths -0.5 and -0.375. Any
	/// other edge becomes one eight-vertex whole object in the front grid.
	/// </summary>
	private void RenderWall(int i, int j, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		/// SE
		GameDBWall wallSE = GetRotatedWallTypeSE(floor, i, j);
		if (wallSE != null && wallSE.Invisible == false)
		{
			bool crossSection = IsCrossSection(i, j, wallSE, floor, floorRenderData);
			Door doorSE = GetRotatedDoorSE(floor, i, j);

			Vector2i wallIndexSE = GetRotatedWallIndexSE(wallSE, doorSE, crossSection);
			Vector2i modifiersSE = GetWallModifiersSE(i, j, floor);

			float height = crossSection ? 2.0f : 4.0f;
			int xIndexASE = wallIndexSE.m_x + modifiersSE.m_x;
			int xIndexBSE = wallIndexSE.m_x + modifiersSE.m_y;
			float zOffset = 0.0f;

			// Only under the NW rotation: when tile (i, j - 1) has an SE wall and this tile has an
			// SW wall, the SE pieces are moved 0.01 lower in depth, so the two pieces meeting
			// there do not share one depth.
			if (Hospital.Instance.m_state.m_rotation == Direction.NW && (floor.m_mapPersistentData.m_tileWalls[i, j - 1].m_wallSE != null && floor.m_mapPersistentData.m_tileWalls[i, j].m_wallSW != null))
			{
				zOffset = -0.01f;
			}

			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && IsOutdoorsRotated(floor, i - 1, j))
			{
				if (doorSE != null && doorSE.m_state.m_gameDBDoor.Entry.AnimationFrames > 1)
				{
					// Front takes column A and spans x -0.5 to 0.5; back takes column B and spans
					// 0.5 to 1.
					m_wallObjectsSEFront[i, j] = CreateWallObjectSEFront(i, j, xIndexASE, wallIndexSE.m_y, wallSE.TextureIDPattern, GetRotatedWallColorSE(floor, i, j), crossSection, zoomScale, zOffset, floor, lightMap, height);
					m_wallObjectsSEBack[i, j] = CreateWallObjectSEBack(i, j, xIndexBSE, wallIndexSE.m_y, wallSE.TextureIDPattern, GetRotatedWallColorSE(floor, i, j), crossSection, zoomScale, zOffset, floor, lightMap, height);
				}
				else
				{
					m_wallObjectsSEFront[i, j] = CreateWallObjectSEWhole(i, j, xIndexASE, xIndexBSE, wallIndexSE.m_y, wallSE.TextureIDPattern, GetRotatedWallColorSE(floor, i, j), crossSection, zoomScale, zOffset, floor, lightMap, height);
				}
			}
		}

		/// SW
		GameDBWall wallSW = GetRotatedWallTypeSW(floor, i, j);
		if (wallSW != null && wallSW.Invisible == false)
		{
			bool crossSection = IsCrossSection(i, j, wallSW, floor, floorRenderData);
			Door doorSW = GetRotatedDoorSW(floor, i, j);

			Vector2i wallIndexSW = GetRotatedWallIndexSW(wallSW, doorSW, crossSection);
			Vector2i modifiersSW = GetWallModifiersSW(i, j, floor);

			float height = crossSection ? 2.0f : 4.0f;
			int xIndexASW = wallIndexSW.m_x + modifiersSW.m_x;
			int xIndexBSW = wallIndexSW.m_x + modifiersSW.m_y;

			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && IsOutdoorsRotated(floor, i, j - 1))
			{
				if (doorSW != null && doorSW.m_state.m_gameDBDoor.Entry.AnimationFrames > 1)
				{
					// The front grid slot receives the quad spanning x -1 to -0.5 with column A,
					// and the back slot the quad spanning -0.5 to 0.5 with column B.
					m_wallObjectsSWFront[i, j] = CreateWallObjectSWBack(i, j, xIndexASW, wallIndexSW.m_y, wallSW.TextureIDPattern, GetRotatedWallColorSW(floor, i, j), crossSection, zoomScale, 0.0f, floor, lightMap, height);
					m_wallObjectsSWBack[i, j] = CreateWallObjectSWFront(i, j, xIndexBSW, wallIndexSW.m_y, wallSW.TextureIDPattern, GetRotatedWallColorSW(floor, i, j), crossSection, zoomScale, 0.0f, floor, lightMap, height);
				}
				else
				{
					m_wallObjectsSWFront[i, j] = CreateWallObjectSWWhole(i, j, xIndexASW, xIndexBSW, wallIndexSW.m_y, wallSW.TextureIDPattern, GetRotatedWallColorSW(floor, i, j), crossSection, zoomScale, 0.0f, floor, lightMap, height);
				}
			}
		}
	}

	/// <summary>
	/// Creates one door object per view-relative edge. Hinged doors, with no slide direction, pick
	/// an animation frame of their texture; sliding doors keep one texture and are shifted along
	/// the wall by their progress. Results go into m_doorObjectsSW and m_doorObjectsSE, replacing
	/// the previous entry, so ClearDoors must run first.
	/// </summary>
	private void RenderDoor(int i, int j, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
	{
		Door doorSW = GetRotatedDoorSW(floor, i, j);
		GameDBDoor doorTypeSW = doorSW != null ? doorSW.m_state.m_gameDBDoor.Entry : null;
		Door doorSE = GetRotatedDoorSE(floor, i, j);
		GameDBDoor doorTypeSE = doorSE != null ? doorSE.m_state.m_gameDBDoor.Entry : null;

		// hinged
		// SW
		if (doorTypeSW != null && doorTypeSW.SlideDirection == SlidingDirection.SLIDING_DIRECTION_NONE)
		{
			// if its logistics mode, we only render doors that will be deleted, so we can still see the doors we might want to restore
			bool renderedDoorSW = ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS || doorTypeSW.Passable;

			// Because && binds tighter than ||, the logistics filter applies only in NORMAL mode;
			// in BELOW mode the outdoor check on the rotated neighbour alone decides.
			if (renderedDoorSW && floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(IsometricCameraUtils.GetRotatedPosition(i, j - 1)))
			{
				// The stored orientation is turned into the view direction. The inverse type's
				// textures are chosen when that direction is NE (with animation frames or a slide
				// direction), or when the stored orientation itself is NE, provided an inverse
				// type exists. Within the chosen type, a view direction of SW selects the back
				// texture, and the current animation frame is added to the id.
				Direction dirSW = IsometricCameraUtils.GetRotatedDirection(doorSW.m_state.m_orientation);

				int doorTextureSW = 0;
				
				// if its hinged right we use the LEFT version of the texture - Reverse texture usage
				if (dirSW == Direction.NE && doorTypeSW.InverseDoorType != null && (doorTypeSW.AnimationFrames > 0 || doorTypeSW.SlideDirection != SlidingDirection.SLIDING_DIRECTION_NONE))
				{
					doorTextureSW = (dirSW == Direction.SW ? doorTypeSW.InverseDoorType.Entry.TextureIDBackSW : doorTypeSW.InverseDoorType.Entry.TextureIDSW) + doorSW.GetAnimationFrame();
				}
				else if (doorSW.m_state.m_orientation == Direction.NE && doorTypeSW.InverseDoorType != null)
				{
					doorTextureSW = (dirSW == Direction.SW ? doorTypeSW.InverseDoorType.Entry.TextureIDBackSW : doorTypeSW.InverseDoorType.Entry.TextureIDSW) + doorSW.GetAnimationFrame();
				}
				else
				{
					doorTextureSW = (dirSW == Direction.SW ? doorTypeSW.TextureIDBackSW : doorTypeSW.TextureIDSW) + doorSW.GetAnimationFrame();
				}

				Vector2i doorIndexSW = TileTextureHelper.GetDoorTextureOffsets(doorTextureSW);

				// Animated doors move in depth as they open: with progress 0.5 and
				// OpeningZOffsetSW 1 the offset is 0.15 + 0.34 × 0.5 = 0.32. Single-frame doors
				// use WINDOW_Z_OFFSET.
				float zOffsetSW = doorTypeSW.AnimationFrames > 1 ? 0.15f + WallRenderer.DOOR_Z_OFFSET * doorSW.GetAnimationProgress() * doorTypeSW.OpeningZOffsetSW : WallRenderer.WINDOW_Z_OFFSET;
				if (SettingsManager.Instance.m_viewSettings.m_transparentOpenDoors.m_value)
				{
					// Writes the fade into the door's own colour, where it stays; CreateDoorObject
					// then reads it as the input alpha, so a door at progress 1 passes alpha 0.
					doorSW.m_colorHSV.a = 1 - doorSW.GetAnimationProgress();
				}
				GameObject windowSW = CreateDoorObject(i, j, doorIndexSW.m_x, doorIndexSW.m_y, zOffsetSW, zoomScale, floor, lightMap, doorSW.m_colorHSV);
				m_doorObjectsSW[i, j] = windowSW;
			}
		}

		// SE
		if (doorTypeSE != null && doorTypeSE.SlideDirection == SlidingDirection.SLIDING_DIRECTION_NONE)
		{
			bool renderedDoorSE = ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS || doorTypeSE.Passable;

			// Same visibility rule as the SW door, with the BELOW-mode neighbour (i - 1, j); &&
			// again binds tighter than ||.
			if (renderedDoorSE && floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(IsometricCameraUtils.GetRotatedPosition(i - 1, j)))
			{
				Direction dirSE = IsometricCameraUtils.GetRotatedDirection(doorSE.m_state.m_orientation);

				int doorTextureSE = 0;
				// Mirrors the SW selection: the inverse type is used for a view direction of NW or
				// a stored orientation of NW, and a view direction of SE picks the back texture.
				if (dirSE == Direction.NW && doorTypeSE.InverseDoorType != null && (doorTypeSE.AnimationFrames > 0 || doorTypeSE.SlideDirection != SlidingDirection.SLIDING_DIRECTION_NONE))
				{
					doorTextureSE = (dirSE == Direction.SE ? doorTypeSE.InverseDoorType.Entry.TextureIDBackSE : doorTypeSE.InverseDoorType.Entry.TextureIDSE) + doorSE.GetAnimationFrame();
				}
				else if (doorSE.m_state.m_orientation == Direction.NW && doorTypeSE.InverseDoorType != null)
				{
					doorTextureSE = (dirSE == Direction.SE ? doorTypeSE.InverseDoorType.Entry.TextureIDBackSE : doorTypeSE.InverseDoorType.Entry.TextureIDSE) + doorSE.GetAnimationFrame();
				}
				else
				{
					doorTextureSE = (dirSE == Direction.SE ? doorTypeSE.TextureIDBackSE : doorTypeSE.TextureIDSE) + doorSE.GetAnimationFrame();
				}

				Vector2i doorIndexSE = TileTextureHelper.GetDoorTextureOffsets(doorTextureSE);

				float zOffsetSE = doorTypeSE.AnimationFrames > 1 ? 0.15f + WallRenderer.DOOR_Z_OFFSET * doorSE.GetAnimationProgress() * doorTypeSE.OpeningZOffsetSE : WallRenderer.WINDOW_Z_OFFSET;
				if (SettingsManager.Instance.m_viewSettings.m_transparentOpenDoors.m_value)
				{
					doorSE.m_colorHSV.a = 1 - doorSE.GetAnimationProgress();
				}
				GameObject windowSE = CreateDoorObject(i, j, doorIndexSE.m_x, doorIndexSE.m_y, zOffsetSE, zoomScale, floor, lightMap, doorSE.m_colorHSV);
				m_doorObjectsSE[i, j] = windowSE;
			}
		}

		// sliding
		if (doorTypeSW != null && doorTypeSW.SlideDirection != SlidingDirection.SLIDING_DIRECTION_NONE)
		{
			// Sliding doors skip the logistics filter and test the unrotated neighbour (i, j - 1).
			// Their x shift is progress times the slide direction, negated for the SE and SW
			// rotations; e.g. progress 0.5 with direction 1 under rotation SE gives -0.5. Depth is
			// 0.375 until progress exceeds 0.99, then 0.
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i, j - 1)))
			{
				int doorTextureIDSW = doorTypeSW.TextureIDSW;
				Vector2i doorIndexSW = TileTextureHelper.GetDoorTextureOffsets(doorTextureIDSW);
				float xOffsetSW = doorSW.GetAnimationProgress() * doorTypeSW.SlideDirection;
				if (Hospital.Instance.m_state.m_rotation == Direction.SE || Hospital.Instance.m_state.m_rotation == Direction.SW)
				{
					xOffsetSW = -xOffsetSW;
				}
				float zOffsetSW = doorSW.GetAnimationProgress() > 0.99f ? 0.0f : 0.375f;
				GameObject windowSW = CreateDoorObject(i, j, doorIndexSW.m_x, doorIndexSW.m_y, zOffsetSW, zoomScale, floor, lightMap, doorSW.m_colorHSV, xOffsetSW, 0);
				m_doorObjectsSW[i, j] = windowSW;
			}
		}

		if (doorTypeSE != null && doorTypeSE.SlideDirection != SlidingDirection.SLIDING_DIRECTION_NONE)
		{
			if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL || floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW && floor.IsOutdoors(new Vector2i(i - 1, j)))
			{
				int doorTextureIDSE = doorTypeSE.TextureIDSE;
				Vector2i doorIndexSE = TileTextureHelper.GetDoorTextureOffsets(doorTextureIDSE);
				// The SE sliding door shifts along y. The sign flips for the SE and NE rotations
				// and again when passed in, so under NW with progress 0.5 and direction 1 the door
				// moves by y = -0.5.
				float yOffsetSE = doorSE.GetAnimationProgress() * doorTypeSE.SlideDirection;
				if (Hospital.Instance.m_state.m_rotation == Direction.SE || Hospital.Instance.m_state.m_rotation == Direction.NE)
				{
					yOffsetSE = -yOffsetSE;
				}
				float zOffsetSE = doorSE.GetAnimationProgress() > 0.99f ? 0.0f : 0.375f;
				GameObject windowSE = CreateDoorObject(i, j, doorIndexSE.m_x, doorIndexSE.m_y, zOffsetSE, zoomScale, floor, lightMap, doorSE.m_colorHSV, 0, -yOffsetSE);
				m_doorObjectsSE[i, j] = windowSE;
			}
		}
	}

	/// <summary>
	/// Returns true when the wall should be drawn at half height, in any of three cases. First, the
	/// logistics view on the current floor. Second, the "cross-section always" setting on a normal
	/// floor. Third, the auto setting for an indoor wall that is not flagged AlwaysVisible.
	/// </summary>
	private bool IsCrossSection(int i, int j, GameDBWall gameDBWall, Floor floor, FloorRenderData floorRenderData)
	{
		Vector2i pos = IsometricCameraUtils.GetRotatedPosition(i, j);
		// Reference comparison with the hospital's current floor, so the logistics cross-section
		// applies only to the floor being viewed, not to other floors drawn with it.
		bool checkLogistics = ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS && (floor == Hospital.Instance.GetCurrentFloor());
		bool wallVisibilityCheck = SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_ALWAYS && (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL);
		bool checkWallVisibilityAndIsIndoors = floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL && SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_AUTO && (!gameDBWall.AlwaysVisible && !floor.IsOutdoors(new Vector2i(pos.m_x, pos.m_y)));
		return checkLogistics || wallVisibilityCheck || checkWallVisibilityAndIsIndoors;
	}

	/// <summary>
	/// Picks two column offsets, 0 to 3, for the first (A) and second (B) halves of an SW wall from
	/// the walls around it. The first matching test in each chain wins, so the order sets priority.
	/// Added to the base column from GetRotatedWallIndexSW, each offset selects one of four
	/// variants. Under NW the stored edges are read directly through GetWallsSafe; other rotations
	/// go through the rotated lookups.
	/// </summary>
	private Vector2i GetWallModifiersSW(int x, int y, Floor m_floor)
	{
		if (Hospital.Instance.m_state.m_rotation == Direction.NW)
		{
			int xAmountA = 0;
			int xAmountB = 0;

			if (m_floor.GetWallsSafe(x + 1, y).m_wallSW != null) xAmountA += 2;
			else if (m_floor.GetWallsSafe(x + 1, y).m_wallSE != null) xAmountA += 2;
			else if (m_floor.GetWallsSafe(x + 1, y - 1).m_wallSE != null) xAmountA += 1;

			// Example: no SW wall at (x - 1, y), an SE wall at (x, y - 1) and none at (x, y) give
			// B = 3; with an SE wall at (x, y) instead, B = 1.
			if (m_floor.GetWallsSafe(x - 1, y).m_wallSW != null) xAmountB += 2;
			else 
			{
				// Check for actual door, not visible wall (used for pairing doors over walls etc)
				if (m_floor.GetWallsSafe(x, y - 1).m_wallSE != null && m_floor.GetWallsSafe(x, y).m_wallSE == null)
				{ xAmountB += 3; }
				else if (m_floor.GetWallsSafe(x, y).m_wallSE != null) xAmountB += 1;
			}

			return new Vector2i(xAmountA, xAmountB);
		}
		else
		{
			int xAmountA = 0;
			int xAmountB = 0;

			if (GetRotatedWallTypeSW(m_floor, x + 1, y) != null) xAmountA += 2;
			else if (GetRotatedWallTypeSE(m_floor, x + 1, y) != null) xAmountA += 2;
			else if (GetRotatedWallTypeSE(m_floor, x + 1, y - 1) != null) xAmountA += 1;

			if (GetRotatedWallTypeSW(m_floor, x - 1, y) != null) xAmountB += 2;
			else 
			{
				// Check for actual door, not visible wall (used for pairing doors over walls etc)
				if (GetRotatedWallTypeSE(m_floor, x, y - 1) != null && GetRotatedWallTypeSE(m_floor, x, y) == null)
				{ xAmountB += 3; }
				else if (GetRotatedWallTypeSE(m_floor, x, y) != null) xAmountB += 1;
			}

			return new Vector2i(xAmountA, xAmountB);
		}
	}

	/// <summary>
	/// Same scheme for an SE wall. A looks at the SE wall at (x, y - 1) and the SW walls at (x - 1,
	/// y) and (x, y). B looks at the tile (x, y + 1) and at the SW wall at (x - 1, y + 1).
	/// </summary>
	private Vector2i GetWallModifiersSE(int x, int y, Floor m_floor)
	{
		if (Hospital.Instance.m_state.m_rotation == Direction.NW)
		{
			int xAmountA = 0;
			int xAmountB = 0;

			if (m_floor.GetWallsSafe(x, y - 1).m_wallSE != null) xAmountA += 2;
			else if (m_floor.GetWallsSafe(x - 1, y).m_wallSW != null && m_floor.GetWallsSafe(x, y).m_wallSW == null) xAmountA += 3;
			else if (m_floor.GetWallsSafe(x, y).m_wallSW != null) xAmountA += 1;

			// B is 2 when tile (x, y + 1) has either edge, otherwise 1 when (x - 1, y + 1) has an
			// SW wall, otherwise 0.
			if (m_floor.GetWallsSafe(x, y + 1).m_wallSE != null || m_floor.GetWallsSafe(x, y + 1).m_wallSW != null) xAmountB += 2;
			else if (m_floor.GetWallsSafe(x - 1, y + 1).m_wallSW != null) xAmountB += 1;

			return new Vector2i(xAmountA, xAmountB);
		}
		else
		{
			int xAmountA = 0;
			int xAmountB = 0;

			if (GetRotatedWallTypeSE(m_floor, x, y - 1) != null) xAmountA += 2;
			else if (GetRotatedWallTypeSW(m_floor, x - 1, y) != null && GetRotatedWallTypeSW(m_floor, x, y) == null) xAmountA += 3;
			else if (GetRotatedWallTypeSW(m_floor, x, y) != null) xAmountA += 1;

			if (GetRotatedWallTypeSE(m_floor, x, y + 1) != null || GetRotatedWallTypeSW(m_floor, x, y + 1) != null) xAmountB += 2;
			else if (GetRotatedWallTypeSW(m_floor, x - 1, y + 1) != null) xAmountB += 1;

			return new Vector2i(xAmountA, xAmountB);
		}
	}

	/// <summary>
	/// Destroys and nulls each of the four wall grids at the tile, so RenderWall can refill them
	/// and later Destroy or Clear calls skip them.
	/// </summary>
	private void ClearWalls(int x, int y)
	{
		if (m_wallObjectsSWFront[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_wallObjectsSWFront[x, y]);
			m_wallObjectsSWFront[x, y] = null;
		}
		if (m_wallObjectsSWBack[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_wallObjectsSWBack[x, y]);
			m_wallObjectsSWBack[x, y] = null;
		}
		if (m_wallObjectsSEFront[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_wallObjectsSEFront[x, y]);
			m_wallObjectsSEFront[x, y] = null;
		}
		if (m_wallObjectsSEBack[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_wallObjectsSEBack[x, y]);
			m_wallObjectsSEBack[x, y] = null;
		}
	}

	/// <summary>
	/// Destroys the tile's door objects before RenderDoor rebuilds them. The SW slot is nulled; the
	/// SE slot keeps its reference until RenderDoor writes a new one.
	/// </summary>
	private void ClearDoors(int x, int y)
	{
		if (m_doorObjectsSW[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_doorObjectsSW[x, y]);
			m_doorObjectsSW[x, y] = null;
		}

		if (m_doorObjectsSE[x, y] != null)
		{
			GameObjectManager.DestroyGameObject(m_doorObjectsSE[x, y]);
		}
	}

	/// <summary>
	/// Builds the quad for the first half of an SW wall as its own GameObject. It uses the same
	/// layout, lightmap sampling and material setup as the other single-quad builders, and sits at
	/// depth -0.375.
	/// </summary>
	private GameObject CreateWallObjectSWBack(int x, int y, int xIndexA, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		GameObject obj = GameObjectManager.CreateGameObject($"WallB_{x}_{y}", m_wallsSceneGameObject);
		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[6]
		{
			0, 1, 2, 2, 1, 3
		};

		// Vertices run top-left, top-right, bottom-left, bottom-right, matching triangles (0, 1,
		// 2) and (2, 1, 3). This quad spans x -1 to -0.5 and y -0.5 to height - 0.5, all scaled by
		// WALL_SCALE and zoom.
		vertices[0] = (-Vector3.right + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[1] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[3] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		Vector2[] texCoords = TileTextureHelper.GetWallTextureCoordsSWBack(xIndexA, yIndex, height, crossSection);
		Vector2[] texCoordsPattern = TileTextureHelper.GetWallPatternTextureCoordsSWBack(patternIndex, height);
		float[] xLightmapOffsetMod = new float[4] {1.0f, 0.5f, 1.0f, 0.5f};
		Vector2[] texCoordsLightmap = new Vector2[4];
		Color[] colors = new Color[4];
		// With no floor, lightmap coordinates stay at (0, 0) and colours at Color's default, since
		// the arrays are left as allocated.
		if (floor != null)
		{
			for (int i = 0; i < 4; i++)
			{
				// Each vertex samples the lightmap along the tile edge at y - 0.5, spread by
				// sm_visibleWallRatio. For x = 5 and modifier 1, the sample x is 5 - 0.5 + 1.5 =
				// 6.0; the point is then rotated and divided by the floor size.
				Vector2f pos = IsometricCameraUtils.GetRotatedPositionLightMap(x - 0.5f + xLightmapOffsetMod[i] * sm_visibleWallRatio, y - 0.5f);
				texCoordsLightmap[i] = new Vector2(pos.m_x / floor.Size.m_x, pos.m_y / floor.Size.m_y);
				colors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoords;
		mesh.uv2 = texCoordsLightmap;
		mesh.uv3 = texCoordsPattern;
		mesh.colors = colors;

		obj.AddComponent<MeshFilter>().mesh = mesh;
		obj.AddComponent<MeshRenderer>();
		// Reading Renderer.material gives this renderer its own material instance, so the textures
		// set next do not change m_wallMaterial.
		obj.GetComponent<Renderer>().material = m_wallMaterial;
		obj.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePath));
		if (lightMap != null)
		{
			obj.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}
		obj.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePatternPath));
		// Back pieces sit at depth -0.375, front and whole pieces at -0.5, each plus zOffset.
		obj.transform.localPosition = GLib.IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.375f + zOffset));

		return obj;
	}

	/// <summary>
	/// Second-half quad of an SW wall, spanning x -0.5 to 0.5 with column B; its lightmap samples
	/// run from modifier 0.5 down to 0.
	/// </summary>
	private GameObject CreateWallObjectSWFront(int x, int y, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		GameObject obj = GameObjectManager.CreateGameObject($"WallF_{x}_{y}", m_wallsSceneGameObject);
		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[6]
		{
			0, 1, 2, 2, 1, 3
		};

		vertices[0] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		Vector2[] texCoords = TileTextureHelper.GetWallTextureCoordsSWFront(xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordsPattern = TileTextureHelper.GetWallPatternTextureCoordsSWFront(patternIndex, height);
		float[] xLightmapOffsetMod = new float[4] {0.5f, 0.0f, 0.5f, 0.0f};
		Vector2[] texCoordsLightmap = new Vector2[4];
		Color[] colors = new Color[4];
		if (floor != null)
		{
			for (int i = 0; i < 4; i++)
			{
				Vector2f pos = IsometricCameraUtils.GetRotatedPositionLightMap(x - 0.5f + xLightmapOffsetMod[i] * sm_visibleWallRatio, y - 0.5f);
				texCoordsLightmap[i] = new Vector2(pos.m_x / floor.Size.m_x, pos.m_y / floor.Size.m_y);
				colors[i] = color;
			}
		}
		
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoords;
		mesh.uv2 = texCoordsLightmap;
		mesh.uv3 = texCoordsPattern;
		mesh.colors = colors;

		obj.AddComponent<MeshFilter>().mesh = mesh;
		obj.AddComponent<MeshRenderer>();
		obj.GetComponent<Renderer>().material = m_wallMaterial;
		obj.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePath));
		if (lightMap != null)
		{
			obj.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}
		obj.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePatternPath));
		obj.transform.localPosition = GLib.IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.5f + zOffset));

		return obj;
	}

	/// <summary>
	/// Both SW halves in one mesh: vertices 0 to 3 form the first half (x -1 to -0.5) and 4 to 7
	/// the second (-0.5 to 0.5), with the second pair of triangles offset by 4. Floor and lightMap
	/// are optional; without them the lightmap and colour streams keep their defaults and no
	/// lightmap texture is bound.
	/// </summary>
	public GameObject CreateWallObjectSWWhole(int x, int y, int xIndexA, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor = null, LightMap2DUnity lightMap = null, float height = 4.0f)
	{
		GameObject obj = GameObjectManager.CreateGameObject($"Wall_{x}_{y}", m_wallsSceneGameObject);
		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[8];
		vertices[0] = (-Vector3.right + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[1] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[3] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		vertices[4] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[5] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[6] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[7] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		int[] triangles = new int[12]
		{
			0, 1, 2, 2, 1, 3, 4, 5, 6, 6, 5, 7
		};

		// The helper returns eight coordinates ordered to match the eight vertices, first-half
		// columns from xIndexA and second-half from xIndexB.
		Vector2[] texCoords = TileTextureHelper.GetWallTextureCoordsSW(xIndexA, xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordsPattern = TileTextureHelper.GetWallPatternTextureCoordsSW(patternIndex, height);
		Color[] colors = new Color[8];
		float[] xLightmapOffsetMod = new float[8] { 1f, 0.5f, 1f, 0.5f, 0.5f, 0f, 0.5f, 0f };
		Vector2[] texCoordsLightmap = new Vector2[8];
		if (floor != null)
		{
			for (int i = 0; i < 8; i++)
			{
				Vector2f pos = IsometricCameraUtils.GetRotatedPositionLightMap(x - 0.5f + xLightmapOffsetMod[i] * sm_visibleWallRatio, y - 0.5f);
				texCoordsLightmap[i] = new Vector2(pos.m_x / floor.Size.m_x, pos.m_y / floor.Size.m_y);
				colors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoords;
		mesh.uv2 = texCoordsLightmap;
		mesh.uv3 = texCoordsPattern;
		mesh.colors = colors;

		obj.AddComponent<MeshFilter>().mesh = mesh;
		obj.AddComponent<MeshRenderer>();
		obj.GetComponent<Renderer>().material = m_wallMaterial;
		obj.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePath));
		if (lightMap != null)
		{
			obj.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}
		obj.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePatternPath));
		obj.transform.localPosition = GLib.IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.5f + zOffset));

		return obj;
	}

	/// <summary>
	/// First-half quad of an SE wall, spanning x -0.5 to 0.5. SE pieces step the lightmap sample
	/// along y at x - 0.5, where SW pieces step along x.
	/// </summary>
	private GameObject CreateWallObjectSEFront(int x, int y, int xIndexA, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		GameObject obj = GameObjectManager.CreateGameObject($"Wall_{x}_{y}", m_wallsSceneGameObject);
		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[6]
		{
			0, 1, 2, 2, 1, 3
		};

		vertices[0] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		
		Vector2[] texCoords = TileTextureHelper.GetWallTextureCoordsSEFront(xIndexA, yIndex, height, crossSection);
		Vector2[] texCoordsPattern = TileTextureHelper.GetWallPatternTextureCoordsSEFront(patternIndex, height);
		float[] xLightmapOffsetMod = new float[4] { 0.0f, 0.5f, 0.0f, 0.5f };
		Vector2[] texCoordsLightmap = new Vector2[4];
		Color[] colors = new Color[4];
		if (floor != null)
		{
			for (int i = 0; i < 4; i++)
			{
				Vector2f pos = IsometricCameraUtils.GetRotatedPositionLightMap(x - 0.5f, y - 0.5f + xLightmapOffsetMod[i] * sm_visibleWallRatio);
				texCoordsLightmap[i] = new Vector2(pos.m_x / floor.Size.m_x, pos.m_y / floor.Size.m_y);
				colors[i] = color;
			}
		}
		
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoords;
		mesh.uv2 = texCoordsLightmap;
		mesh.uv3 = texCoordsPattern;
		mesh.colors = colors;

		obj.AddComponent<MeshFilter>().mesh = mesh;
		obj.AddComponent<MeshRenderer>();
		obj.GetComponent<Renderer>().material = m_wallMaterial;
		obj.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePath));
		if (lightMap != null)
		{
			obj.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}
		obj.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePatternPath));
		obj.transform.localPosition = GLib.IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.5f + zOffset));

		return obj;
	}

	/// <summary>
	/// Second-half quad of an SE wall, spanning x 0.5 to 1 with column B, at depth -0.375 like the
	/// SW back piece.
	/// </summary>
	private GameObject CreateWallObjectSEBack(int x, int y, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, LightMap2DUnity lightMap, float height = 4.0f)
	{
		GameObject obj = GameObjectManager.CreateGameObject($"Wall_{x}_{y}", m_wallsSceneGameObject);
		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[6]
		{
			0, 1, 2, 2, 1, 3
		};

		vertices[0] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[2] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		Vector2[] texCoords = TileTextureHelper.GetWallTextureCoordsSEBack(xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordsPattern = TileTextureHelper.GetWallPatternTextureCoordsSEBack(patternIndex, height);
		float[] xLightmapOffsetMod = new float[4] { 0.5f, 1.0f, 0.5f, 1.0f };
		Vector2[] texCoordsLightmap = new Vector2[4];
		Color[] colors = new Color[4];
		if (floor != null)
		{
			for (int i = 0; i < 4; i++)
			{
				Vector2f pos = IsometricCameraUtils.GetRotatedPositionLightMap(x - 0.5f, y - 0.5f + xLightmapOffsetMod[i] * sm_visibleWallRatio);
				texCoordsLightmap[i] = new Vector2(pos.m_x / floor.Size.m_x, pos.m_y / floor.Size.m_y);
				colors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoords;
		mesh.uv2 = texCoordsLightmap;
		mesh.uv3 = texCoordsPattern;
		mesh.colors = colors;

		obj.AddComponent<MeshFilter>().mesh = mesh;
		obj.AddComponent<MeshRenderer>();
		obj.GetComponent<Renderer>().material = m_wallMaterial;
		obj.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePath));
		if (lightMap != null)
		{
			obj.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}
		obj.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePatternPath));
		obj.transform.localPosition = GLib.IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.375f + zOffset));

		return obj;
	}

	/// <summary>
	/// Both SE halves in one mesh: vertices 0 to 3 span x -0.5 to 0.5 and 4 to 7 span 0.5 to 1.
	/// Optional floor and lightMap behave as in CreateWallObjectSWWhole.
	/// </summary>
	public GameObject CreateWallObjectSEWhole(int x, int y, int xIndexA, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor = null, LightMap2DUnity lightMap = null, float height = 4.0f)
	{
		GameObject obj = GameObjectManager.CreateGameObject($"Wall_{x}_{y}", m_wallsSceneGameObject);
		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[8];
		vertices[0] = (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		vertices[4] = (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[5] = (Vector3.right + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		vertices[6] = (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[7] = (Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		int[] triangles = new int[12]
		{
			0, 1, 2, 2, 1, 3, 4, 5, 6, 6, 5, 7
		};

		Vector2[] texCoords = TileTextureHelper.GetWallTextureCoordsSE(xIndexA, xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordsPattern = TileTextureHelper.GetWallPatternTextureCoordsSE(patternIndex, height);
		Color[] colors = new Color[8];
		float[] xLightmapOffsetMod = new float[8] { 0f, 0.5f, 0f, 0.5f, 0.5f, 1f, 0.5f, 1f };
		Vector2[] texCoordsLightmap = new Vector2[8];
		if (floor != null)
		{
			for (int i = 0; i < 8; i++)
			{
				Vector2f pos = IsometricCameraUtils.GetRotatedPositionLightMap(x - 0.5f, y - 0.5f + xLightmapOffsetMod[i] * sm_visibleWallRatio);
				texCoordsLightmap[i] = new Vector2(pos.m_x / floor.Size.m_x, pos.m_y / floor.Size.m_y);
				colors[i] = color;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoords;
		mesh.uv2 = texCoordsLightmap;
		mesh.uv3 = texCoordsPattern;
		mesh.colors = colors;

		obj.AddComponent<MeshFilter>().mesh = mesh;
		obj.AddComponent<MeshRenderer>();
		obj.GetComponent<Renderer>().material = m_wallMaterial;
		obj.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePath));
		if (lightMap != null)
		{
			obj.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		}
		obj.GetComponent<Renderer>().material.SetTexture("_PatternTex", StreamingAssetManager.GetInstance().GetTextureAsset(m_wallTexturePatternPath));
		obj.transform.localPosition = GLib.IsometricUtils.WorldToIsometric(new Vector3(x, y, -0.5f + zOffset));

		return obj;
	}

	/// <summary>
	/// Writes one SW wall into chunk slot currentQuad: eight vertices from currentQuad × 8 and
	/// twelve indices from currentQuad × 12. Positions are baked with WorldToIsometricFixedZ plus
	/// the same offsets as CreateWallObjectSWWhole, because every wall in a chunk shares one
	/// transform. The buffers must already reach that slot, and floor must be non-null here.
	/// </summary>
	public void AppendWallObjectSW(RendererObject rendererObject, int currentQuad, int x, int y, int xIndexA, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, float height = 4.0f)
	{
		int startIndexVertexBuffer = currentQuad * 8;
		int startIndexIndexBuffer = currentQuad * 12;

		Vector3 pos = GLib.IsometricUtils.WorldToIsometricFixedZ(new Vector3(x, y, 0));
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 0] = pos + (-Vector3.right + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 1] = pos + (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 2] = pos + (-Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 3] = pos + (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 4] = pos + (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 5] = pos + (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 6] = pos + (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 7] = pos + (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		Vector2[] texCoords = TileTextureHelper.GetWallTextureCoordsSW(xIndexA, xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordsPattern = TileTextureHelper.GetWallPatternTextureCoordsSW(patternIndex, height);
		Vector2[] texCoordsLightmap = new Vector2[8];
		float[] xLightmapOffsetMod = new float[8] { 1f, 0.5f, 1f, 0.5f, 0.5f, 0f, 0.5f, 0f };
		for (int i = 0; i < 8; i++)
		{
			rendererObject.m_meshData.m_texCoords[startIndexVertexBuffer + i] = texCoords[i];
			rendererObject.m_meshData.m_texCoordsPattern[startIndexVertexBuffer + i] = texCoordsPattern[i];
			Vector2f lightmapPos = IsometricCameraUtils.GetRotatedPositionLightMap(x - 0.5f + sm_visibleWallRatio * xLightmapOffsetMod[i], y - 0.5f);
			texCoordsLightmap[i] = new Vector2(lightmapPos.m_x / floor.Size.m_x, lightmapPos.m_y / floor.Size.m_y);
			rendererObject.m_meshData.m_texCoordsLightmap[startIndexVertexBuffer + i] = texCoordsLightmap[i];
			rendererObject.m_meshData.m_vertexColors[startIndexVertexBuffer + i] = color;
		}

		// Example: slot 2 writes vertices 16 to 23 and indices 24 to 35, holding 16, 17, 18, 18,
		// 17, 19, 20, 21, 22, 22, 21, 23.
		int[] indicesNewSegment = GetIndicesForCurrentWallSegment(startIndexVertexBuffer);
		for (int i = 0; i < 12; i++)
		{
			rendererObject.m_meshData.m_indices[startIndexIndexBuffer + i] = indicesNewSegment[i];
		}
	}

	/// <summary>
	/// SE counterpart of AppendWallObjectSW, matching CreateWallObjectSEWhole's geometry, with
	/// lightmap samples stepped along y.
	/// </summary>
	public void AppendWallObjectSE(RendererObject rendererObject, int currentQuad, int x, int y, int xIndexA, int xIndexB, int yIndex, int patternIndex, Color color, bool crossSection, float zoomScale, float zOffset, Floor floor, float height = 4.0f)
	{
		int startIndexVertexBuffer = currentQuad * 8;
		int startIndexIndexBuffer = currentQuad * 12;

		Vector3 pos = GLib.IsometricUtils.WorldToIsometricFixedZ(new Vector3(x, y, 0));
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 0] = pos + (-Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 1] = pos + (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 2] = pos + (-Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 3] = pos + (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 4] = pos + (Vector3.right * 0.5f + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 5] = pos + (Vector3.right + Vector3.up * (height - 0.5f)) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 6] = pos + (Vector3.right * 0.5f - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		rendererObject.m_meshData.m_vertices[startIndexVertexBuffer + 7] = pos + (Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		Vector2[] texCoords = TileTextureHelper.GetWallTextureCoordsSE(xIndexA, xIndexB, yIndex, height, crossSection);
		Vector2[] texCoordsPattern = TileTextureHelper.GetWallPatternTextureCoordsSE(patternIndex, height);
		Vector2[] texCoordsLightmap = new Vector2[8];
		float[] xLightmapOffsetMod = new float[8] { 0.0f, 0.5f, 0.0f, 0.5f, 0.5f, 1.0f, 0.5f, 1.0f };
		for (int i = 0; i < 8; i++)
		{
			rendererObject.m_meshData.m_texCoords[startIndexVertexBuffer + i] = texCoords[i];
			rendererObject.m_meshData.m_texCoordsPattern[startIndexVertexBuffer + i] = texCoordsPattern[i];
			Vector2f lightmapPos = IsometricCameraUtils.GetRotatedPositionLightMap(x - 0.5f, y - 0.5f + sm_visibleWallRatio * xLightmapOffsetMod[i]);
			texCoordsLightmap[i] = new Vector2(lightmapPos.m_x / floor.Size.m_x, lightmapPos.m_y / floor.Size.m_y);
			rendererObject.m_meshData.m_texCoordsLightmap[startIndexVertexBuffer + i] = texCoordsLightmap[i];
			rendererObject.m_meshData.m_vertexColors[startIndexVertexBuffer + i] = color;
		}

		int[] indicesNewSegment = GetIndicesForCurrentWallSegment(startIndexVertexBuffer);
		for (int i = 0; i < 12; i++)
		{
			rendererObject.m_meshData.m_indices[startIndexIndexBuffer + i] = indicesNewSegment[i];
		}
	}

	/// <summary>
	/// Takes the first vertex index of a slot and returns the triangles of its two quads, wound
	/// like the standalone meshes.
	/// </summary>
	private int[] GetIndicesForCurrentWallSegment(int currentQuad)
	{
		int[] GetVertexIndices = new int[12]
		{
			currentQuad, currentQuad + 1, currentQuad + 2, currentQuad + 2, currentQuad + 1, currentQuad + 3, 
			currentQuad + 4, currentQuad + 5, currentQuad + 6, currentQuad + 6, currentQuad + 5, currentQuad + 7  
		};
		return GetVertexIndices;
	}

	/// <summary>
	/// Six indices for a single quad starting at the given vertex, in the same winding.
	/// </summary>
	private int[] GetIndicesForCurrentWindowSegment(int currentQuad)
	{
		int[] GetVertexIndices = new int[6]
		{
			currentQuad,
			currentQuad+1,
			currentQuad+2,
			currentQuad+2,
			currentQuad+1,
			currentQuad+3,
		};
		return GetVertexIndices;
	}

	/// <summary>
	/// Builds one door quad two tiles wide (x -1 to 1) and four tall (y -0.5 to 3.5) before
	/// scaling. All four vertices sample the lightmap at the tile point (x, y). Floor and lightMap
	/// are dereferenced unconditionally. The object is placed at (x + xOffset, y + yOffset, zOffset
	/// - 0.5).
	/// </summary>
	public GameObject CreateDoorObject(int x, int y, int xIndex, int yIndex, float zOffset, float zoomScale, Floor floor, LightMap2DUnity lightMap, Color colorHSV, float xOffset = 0.0f, float yOffset = 0.0f, bool highlightDoorMarkedForDelete = false, bool canBePlaced = true)
	{
		GameObject obj = GameObjectManager.CreateGameObject($"Door_{x}_{y}", m_wallsSceneGameObject);
		Mesh mesh = new Mesh();

		Vector3[] vertices = new Vector3[4];
		int[] triangles = new int[6]
		{
			0, 1, 2, 2, 1, 3
		};

		vertices[0] = (-Vector3.right + Vector3.up * 3.5f) * WALL_SCALE * zoomScale;
		vertices[1] = (Vector3.right + Vector3.up * 3.5f) * WALL_SCALE * zoomScale;
		vertices[2] = (-Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;
		vertices[3] = (Vector3.right - Vector3.up * 0.5f) * WALL_SCALE * zoomScale;

		Vector2[] texCoords = TileTextureHelper.GetDoorTextureCoords(xIndex, yIndex);
		Vector2[] texCoordsLightmap = new Vector2[4];
		Color[] colors = new Color[4];
		for (int i = 0; i < 4; i++)
		{
			Vector2f lightmapPos = IsometricCameraUtils.GetRotatedPositionLightMap(x, y);
			texCoordsLightmap[i] = new Vector2(lightmapPos.m_x / floor.Size.m_x, lightmapPos.m_y / floor.Size.m_y);
			colors[i] = colorHSV;
			// Colour priority: highlighting for deletion, then the blocked-placement colour, then
			// the alpha rules below, which keep the input RGB.
			if (highlightDoorMarkedForDelete)
			{
				colors[i] = new Color(1.0f, 1.0f, 1.0f, 0.9f);
			}
			else if (!canBePlaced)
			{
				colors[i] = UISettings.Instance.COLOR_OBJECT_BLOCKED_WHEN_PLACING;
			}
			else if (SettingsManager.Instance.m_viewSettings.m_transparentOpenDoors.m_value)
			{
				// Example: with transparent windows off, a fully open door (input alpha 0) gets
				// (0.25 + 0) × 0.5 = 0.125 and a closed one (alpha 1) gets 0.5.
				colors[i].a = (0.25f + 0.75f * colorHSV.a) * (SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value ? 0.25f : 0.5f);
			}
			else
			{
				colors[i].a = SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value ? 0.25f : 0.5f;
			}
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = texCoords;
		mesh.uv2 = texCoordsLightmap;
		mesh.colors = colors;

		obj.AddComponent<MeshFilter>().mesh = mesh;
		obj.AddComponent<MeshRenderer>();
		// Doors use the object material with the door texture as mainTexture, not the wall
		// shader's pattern texture.
		Material meshMaterial = m_objectMaterial;
		obj.GetComponent<Renderer>().material = meshMaterial;
		obj.GetComponent<Renderer>().material.mainTexture = StreamingAssetManager.GetInstance().GetTextureAsset(m_doorTexturePath);
		obj.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMap.m_texture);
		obj.transform.localPosition = GLib.IsometricUtils.WorldToIsometric(new Vector3(x + xOffset, y + yOffset, zOffset - 0.5f));

		return obj;
	}

	/// <summary>
	/// Takes the door frame's texture id when the edge has a door, using the inverse type's frame
	/// when the view direction is NW and one exists, and the cross-section frame when asked.
	/// Otherwise it takes the wall's id. The id becomes an atlas cell: two wall types per row, 8
	/// columns each, SE starting 4 columns in. Example: id 5 gives (8 × 1 + 4, 2) = (12, 2).
	/// </summary>
	private GLib.Vector2i GetRotatedWallIndexSE(GameDBWall wallSE, Door doorSE, bool crossSection)
	{
		int tileIndex = 0;
		if (doorSE != null)
		{
			Direction dir = IsometricCameraUtils.GetRotatedDirection(doorSE.m_state.m_orientation);
			if (dir == Direction.NW && doorSE.m_state.m_gameDBDoor.Entry.InverseDoorType != null)
			{
				tileIndex = crossSection ? doorSE.m_state.m_gameDBDoor.Entry.InverseDoorType.Entry.FrameCrossSectionTextureID : doorSE.m_state.m_gameDBDoor.Entry.InverseDoorType.Entry.FrameTextureID;
			}
			else
			{
				tileIndex = crossSection ? doorSE.m_state.m_gameDBDoor.Entry.FrameCrossSectionTextureID : doorSE.m_state.m_gameDBDoor.Entry.FrameTextureID;
			}
		}
		else
		{
			tileIndex = wallSE.TextureID;
		}
		return new Vector2i(8 * (tileIndex % 2) + 4, tileIndex / 2);
	}

	/// <summary>
	/// SW counterpart: the inverse frame is used for a view direction of NE, and columns start at
	/// 0, so id 5 gives (8, 2). The modifiers then add 0 to 3.
	/// </summary>
	private Vector2i GetRotatedWallIndexSW(GameDBWall wallSW, Door doorSW, bool crossSection)
	{
		int tileIndex = 0;
		if (doorSW != null)
		{
			Direction dir = IsometricCameraUtils.GetRotatedDirection(doorSW.m_state.m_orientation);
			if (dir == Direction.NE && doorSW.m_state.m_gameDBDoor.Entry.InverseDoorType != null)
			{
				tileIndex = crossSection ? doorSW.m_state.m_gameDBDoor.Entry.InverseDoorType.Entry.FrameCrossSectionTextureID : doorSW.m_state.m_gameDBDoor.Entry.InverseDoorType.Entry.FrameTextureID;
			}
			else
			{
				tileIndex = crossSection ? doorSW.m_state.m_gameDBDoor.Entry.FrameCrossSectionTextureID : doorSW.m_state.m_gameDBDoor.Entry.FrameTextureID;
			}
		}
		else
		{
			tileIndex = wallSW.TextureID;
		}
		return new Vector2i(8 * (tileIndex % 2), tileIndex / 2);
	}

	/// <summary>
	/// Maps the view's SW edge to stored data for the current rotation. NE reads this tile's SE
	/// edge, SW reads the SE-opposite edge of (x + 1, y), SE reads the SW-opposite edge of (x, y +
	/// 1), and any other rotation keeps the stored SW edge.
	/// </summary>
	private GameDBWall GetRotatedWallTypeSW(Floor floor, int x, int y)
	{
		Vector2i pos = IsometricCameraUtils.GetRotatedPosition(x, y);
		GameDBWall wallType = floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallSW;
		switch (Hospital.Instance.m_state.m_rotation)
		{
			case Direction.NE:
				wallType = floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallSE;
				break;
			case Direction.SW:
				// Returns null on the last column, where x + 1 would leave the grid; e.g. a
				// 20-wide floor returns null for pos.m_x 19.
				if (pos.m_x > floor.m_size.m_x - 2)
				{
					return null;
				}
				wallType = floor.m_mapPersistentData.m_tileWalls[pos.m_x + 1, pos.m_y].m_wallSEOpposite;
				break;
			case Direction.SE:
				if (pos.m_y > floor.m_size.m_y - 2)
				{
					return null;
				}
				wallType = floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y + 1].m_wallSWOpposite;
				break;
		}
		return wallType;
	}

	/// <summary>
	/// Maps the view's SE edge. NE reads the SW-opposite edge of (x, y + 1), SW reads this tile's
	/// SW edge, SE reads the SE-opposite edge of (x + 1, y), and any other rotation keeps the
	/// stored SE edge; a neighbour beyond the grid gives null.
	/// </summary>
	private GameDBWall GetRotatedWallTypeSE(Floor floor, int x, int y)
	{
		Vector2i pos = IsometricCameraUtils.GetRotatedPosition(x, y);
		GameDBWall wallType = floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallSE;
		switch (Hospital.Instance.m_state.m_rotation)
		{
			case Direction.NE:
				if (pos.m_y > floor.m_size.m_y - 2)
				{
					return null;
				}
				wallType = floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y + 1].m_wallSWOpposite;
				break;
			case Direction.SW:
				wallType = floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallSW;
				break;
			case Direction.SE:
				if (pos.m_x > floor.m_size.m_x - 2)
				{
					return null;
				}
				wallType = floor.m_mapPersistentData.m_tileWalls[pos.m_x + 1, pos.m_y].m_wallSEOpposite;
				break;
		}
		return wallType;
	}

	/// <summary>
	/// Returns the colour stored with whichever edge GetRotatedWallTypeSW reads for the same
	/// rotation, and Color.black where that lookup would leave the grid.
	/// </summary>
	private Color GetRotatedWallColorSW(Floor floor, int x, int y)
	{
		Vector2i pos = IsometricCameraUtils.GetRotatedPosition(x, y);
		switch (Hospital.Instance.m_state.m_rotation)
		{
			case Direction.NE:
				return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallColorSEHSV;
			case Direction.SW:
				if (pos.m_x > floor.m_size.m_x - 2)
				{
					return Color.black;
				}
				return floor.m_mapPersistentData.m_tileWalls[pos.m_x + 1, pos.m_y].m_wallColorSEOppositeHSV;
			case Direction.SE:
				if (pos.m_y > floor.m_size.m_y - 2)
				{
					return Color.black;
				}
				return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y + 1].m_wallColorSWOppositeHSV;
			default:
				return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallColorSWHSV;
		}
	}

	/// <summary>
	/// Colour counterpart of GetRotatedWallTypeSE, with Color.black at the grid's far edge.
	/// </summary>
	private Color GetRotatedWallColorSE(Floor floor, int x, int y)
	{
		Vector2i pos = IsometricCameraUtils.GetRotatedPosition(x, y);
		switch (Hospital.Instance.m_state.m_rotation)
		{
			case Direction.NE:
				if (pos.m_y > floor.m_size.m_y - 2)
				{
					return Color.black;
				}
				return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y + 1].m_wallColorSWOppositeHSV;
			case Direction.SW:
				return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallColorSWHSV;
			case Direction.SE:
				if (pos.m_x > floor.m_size.m_x - 2)
				{
					return Color.black;
				}
				return floor.m_mapPersistentData.m_tileWalls[pos.m_x + 1, pos.m_y].m_wallColorSEOppositeHSV;
			default:
				return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_wallColorSEHSV;
		}
	}

	/// <summary>
	/// Same rotation mapping as GetRotatedWallTypeSE, but doors have no opposite fields, so
	/// neighbours supply their plain door: (x, y + 1)'s SW door under NE and (x + 1, y)'s SE door
	/// under SE.
	/// </summary>
	private Door GetRotatedDoorSE(Floor floor, int x, int y)
	{
		Vector2i pos = IsometricCameraUtils.GetRotatedPosition(x, y);
		if (Hospital.Instance.m_state.m_rotation == Direction.SW)
		{
			return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_doorSW;
		}
		else if (Hospital.Instance.m_state.m_rotation == Direction.NE)
		{
			if (pos.m_y > floor.m_size.m_y - 2)
			{
				return null;
			}
			return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y + 1].m_doorSW;
		}
		else if (Hospital.Instance.m_state.m_rotation == Direction.SE)
		{
			if (pos.m_x > floor.m_size.m_x - 2)
			{
				return null;
			}
			return floor.m_mapPersistentData.m_tileWalls[pos.m_x + 1, pos.m_y].m_doorSE;
		}
		return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_doorSE;
	}

	/// <summary>
	/// Door counterpart of GetRotatedWallTypeSW: NE reads this tile's SE door, SW the SE door of (x
	/// + 1, y), SE the SW door of (x, y + 1); null beyond the grid.
	/// </summary>
	private Door GetRotatedDoorSW(Floor floor, int x, int y)
	{
		Vector2i pos = IsometricCameraUtils.GetRotatedPosition(x, y);
		if (Hospital.Instance.m_state.m_rotation == Direction.NE)
		{
			return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_doorSE;
		}
		else if (Hospital.Instance.m_state.m_rotation == Direction.SW)
		{
			if (pos.m_x > floor.m_size.m_x - 2)
			{
				return null;
			}
			return floor.m_mapPersistentData.m_tileWalls[pos.m_x + 1, pos.m_y].m_doorSE;
		}
		else if (Hospital.Instance.m_state.m_rotation == Direction.SE)
		{
			if (pos.m_y > floor.m_size.m_y - 2)
			{
				return null;
			}
			return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y + 1].m_doorSW;
		}
		return floor.m_mapPersistentData.m_tileWalls[pos.m_x, pos.m_y].m_doorSW;
	}

	public const float WALL_Z_OFFSET = 0f;
	/// <summary>
	/// Scales every wall, chunk and door quad, shrinking the one-unit layout slightly.
	/// </summary>
	public static readonly float WALL_SCALE = 0.965f;
	/// <summary>
	/// Depth offset for doors with at most one animation frame.
	/// </summary>
	public static float WINDOW_Z_OFFSET = -0.001f;
	/// <summary>
	/// Scales the extra depth an animated door gains with its animation progress and
	/// OpeningZOffset.
	/// </summary>
	public static float DOOR_Z_OFFSET = 0.34f;
	public static float SLIDING_DOOR_Z_OFFSET = 0.2f;

	// Settings for wall rendering so they render properly
	public static float sm_visibleWallRatio = 1.5f;

	/// <summary>
	/// Per-tile objects indexed by the view-relative (x, y) the render loops pass; Destroy and the
	/// Clear methods skip null entries.
	/// </summary>
	private GameObject[,] m_wallObjectsSWFront;
	private GameObject[,] m_wallObjectsSEFront;
	private GameObject[,] m_wallObjectsSWBack;
	private GameObject[,] m_wallObjectsSEBack;
	private GameObject[,] m_doorObjectsSW;
	private GameObject[,] m_doorObjectsSE;

	private GameObject m_wallsSceneGameObject;
	private Material m_wallMaterial;
	private Material m_objectMaterial;

	/// <summary>
	/// One mesh per diagonal x + y, with slot 0 never created.
	/// </summary>
	private RendererObject[] m_wallChunks;
	/// <summary>
	/// Parallel to m_wallChunks and rewritten by every UpdateWallChunks call.
	/// </summary>
	private bool[] m_wallChunksDirty;

	// Settings texturess
	private string m_wallTexturePath;
	private string m_wallTexturePatternPath;
	private string m_doorTexturePath;
}
