/*
 * Builds preview wall and door GameObjects for a prefab placed at a floor position, and keeps each
 * one in per-tile grids sized to the floor so it can be destroyed later. SetMap must run first: it
 * stores the floor and allocates the four grids, which ClearAll and RenderPrefabWalls both index
 * by floor size. RenderPrefabWalls clears every earlier object, decides a placement validation
 * result, then asks the map renderer's wall renderer to build wall and door objects for each
 * prefab tile. Wall texture coordinates come from a base cell for the wall or door frame plus
 * modifiers read from the walls of neighbouring prefab tiles.
 */
using GLib;
using Solrelix;
using UnityEngine;

public class PrefabRenderer
{
    /// <summary>
    /// Front wall objects per floor cell, one grid per wall side; a cell is null where nothing is
    /// drawn.
    /// </summary>
    public UnityEngine.GameObject[,] m_wallObjectsSWFront;
    public UnityEngine.GameObject[,] m_wallObjectsSEFront;

    /// <summary>
    /// Door objects, filled by RenderPrefabWalls and emptied by ClearAll.
    /// </summary>
    public UnityEngine.GameObject[,] m_doorObjectsSW;
    public UnityEngine.GameObject[,] m_doorObjectsSE;

    private Floor m_floor;

    public PrefabRenderer()
    {
    }

    /// <summary>
    /// Objects still held in the old grids are not destroyed here, so run ClearAll first if earlier
    /// objects must be removed.
    /// </summary>
    public void SetMap(Floor floor)
    {
        m_floor = floor;
        m_wallObjectsSWFront = new GameObject[floor.Size.m_x, floor.Size.m_y];
        m_wallObjectsSEFront = new GameObject[floor.Size.m_x, floor.Size.m_y];

        m_doorObjectsSW = new GameObject[floor.Size.m_x, floor.Size.m_y];
        m_doorObjectsSE = new GameObject[floor.Size.m_x, floor.Size.m_y];
    }

    /// <summary>
    /// Walks every floor cell, destroys each stored object and nulls its cell, so the next render
    /// starts from empty grids.
    /// </summary>
    public void ClearAll(MapRenderer mapRenderer)
    {
        for (int x = 0; x < m_floor.Size.m_x; ++x)
        {
            for (int y = 0; y < m_floor.Size.m_y; ++y)
            {
                if (m_wallObjectsSWFront[x, y] != null)
                {
                    GameObjectManager.DestroyGameObject(m_wallObjectsSWFront[x,y]);
                    m_wallObjectsSWFront[x, y] = null;
                }

                if (m_wallObjectsSEFront[x, y] != null)
                {
                    GameObjectManager.DestroyGameObject(m_wallObjectsSEFront[x,y]);
                    m_wallObjectsSEFront[x, y] = null;
                }

                if (m_doorObjectsSW[x, y] != null)
                {
                    GameObjectManager.DestroyGameObject(m_doorObjectsSW[x,y]);
                    m_doorObjectsSW[x, y] = null;
                }

                if (m_doorObjectsSE[x, y] != null)
                {
                    GameObjectManager.DestroyGameObject(m_doorObjectsSE[x,y]);
                    m_doorObjectsSE[x, y] = null;
                }
            }
        }
    }

    public void RenderPrefabWalls(Prefab prefab, Vector2i position, MapRenderer mapRenderer)
    {
        // Every render starts by removing the previous preview, so after an early return below
        // nothing stays drawn.
        ClearAll(mapRenderer);

        // While a prefab door is being placed, the validation result already stored by
        // PrefabManager is reused instead of calling CanBePlaced again, and door colours come from
        // the editor's current colour choice.
        bool renderForPlacement = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor;
        int roomClipSize = renderForPlacement ? 4 : 31;

        // Outside door placement, CanBePlaced gets the clip size chosen above and two flags read
        // from the selected database prefab; each flag is false when no prefab is selected.
        PlacementValidationResult result = renderForPlacement ? PrefabManager.sm_instance.m_lastPrefabValidationResult : prefab.CanBePlaced(m_floor, position, false, roomClipSize, PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.NoRoofAbove
            , PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.ForcedX > 0);

        // Locked results always stop rendering. A blocked result stops it only outside door
        // placement; during door placement it is still drawn, but the doors get false as their
        // last argument.
        if ((result == PlacementValidationResult.NOT_ALLOWED_BLOCKED && !renderForPlacement) || result == PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA ||
            result == PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE)
        {
            return;
        }

        // Loops over the prefab's own tile grid; the floor cell of a tile is its index plus
        // position.
        for (int x = 0; x < prefab.m_persistentData.m_size.m_x; ++x)
        {
            for (int y = 0; y < prefab.m_persistentData.m_size.m_y; ++y)
            {
                // Tiles that land on the floor's last row or column, or beyond it, are skipped:
                // with a floor 20 wide and position.m_x 17, x = 2 gives 19 >= 19, so that tile is
                // skipped.
                if (x + position.m_x >= m_floor.Size.m_x - 1 || y + position.m_y >= m_floor.Size.m_y - 1)
                    continue;

                // An invisible wall gets no object, but a door on it is still handled below,
                // because the door checks only need the wall to exist.
                if (prefab.m_tileWalls[x, y].m_wallSW != null && !prefab.m_tileWalls[x,y].m_wallSW.Entry.Invisible)
                {
                    GLib.Vector2i wallIndex = GetWallIndexSW(prefab.m_tileWalls[x, y]);
                    GLib.Vector2i wallModifiers = GetWallModifiersSW(x, y, prefab);

                    // u and v add each neighbour modifier to the base column from GetWallIndexSW;
                    // the base row wallIndex.m_y is passed on separately.
                    int u = wallIndex.m_x + wallModifiers.m_x;
                    int v = wallIndex.m_x + wallModifiers.m_y;

                    // The new object goes into the floor cell, which ClearAll has already emptied.
                    m_wallObjectsSWFront[x + position.m_x, y + position.m_y] = mapRenderer.m_wallRenderer.CreateWallObjectSWWhole(
                        x + position.m_x, y + position.m_y, u, v, wallIndex.m_y, prefab.m_tileWalls[x, y].m_wallSW.Entry.TextureIDPattern, Color.white, true, 1f, -0.02f,  height: 2);
                }

                if (prefab.m_tileWalls[x, y].m_wallSE != null && !prefab.m_tileWalls[x, y].m_wallSE.Entry.Invisible)
                {
                    GLib.Vector2i wallIndex = GetWallIndexSE(prefab.m_tileWalls[x, y]);
                    GLib.Vector2i wallModifiers = GetWallModifiersSE(x, y, prefab);

                    int u = wallIndex.m_x + wallModifiers.m_x;
                    int v = wallIndex.m_x + wallModifiers.m_y;

                    m_wallObjectsSEFront[x + position.m_x,y + position.m_y] = mapRenderer.m_wallRenderer.CreateWallObjectSEWhole(
                        x + position.m_x, y + position.m_y, u, v, wallIndex.m_y, prefab.m_tileWalls[x, y].m_wallSE.Entry.TextureIDPattern, Color.white, true, 1f, -0.01f, height: 2);
                }

                if (prefab.m_tileWalls[x, y] != null && prefab.m_tileWalls[x, y].m_wallSW != null
                    && prefab.m_tileWalls[x, y].m_doorSW != null) //door SW
                {
                    Direction oriDoor = prefab.m_tileWalls[x, y].m_doorSWOrientation;
                    GameDBDoor doorEntry = prefab.m_tileWalls[x, y].m_doorSW.Entry;

                    if (doorEntry.InverseDoorType != null) // doors attached to invertable walls use specific versions that 
                                                           // are visually flipped along the diagonal axis 
                    {
                        // For a door type with an inverse, a door facing NE or NW is drawn as the
                        // inverse type facing the opposite way, so for such types only the SW and
                        // SE orientations reach the texture choice.
                        if (oriDoor == Direction.NE || oriDoor == Direction.NW)
                        {
                            oriDoor = oriDoor.GetOppositeDirection();
                            doorEntry = doorEntry.InverseDoorType.Entry;
                        }
                    }
                    // A door facing SW uses the back texture and any other orientation uses the
                    // front one; the chosen id is then turned into tile offsets within the door
                    // texture.
                    int indexSW = oriDoor == Direction.SW ? doorEntry.TextureIDBackSW : doorEntry.TextureIDSW;
                    GLib.Vector2i doorTileOffsetSW = TileTextureHelper.GetDoorTextureOffsets(indexSW);
                    GameDBColorSet selectedColorSetSW = MapEditorUIController.GetColorSet(doorEntry);
                    // During door placement the colour is the one picked in the editor UI for this
                    // door's colour set; otherwise it is the colour saved on the prefab tile. In
                    // both cases it is passed on in HSV.
                    Color doorColorHSVSW = renderForPlacement ? GLib.MathUtils.ConvertRGBToHSV(MapEditorController.GetUnityColor(selectedColorSetSW.Colors[MapEditorUIController.Instance.m_materialColorDoors[selectedColorSetSW]])) : GLib.MathUtils.ConvertRGBToHSV(prefab.m_tileWalls[x, y].m_doorColorSW);

                    GameObject doorObj =  mapRenderer.m_wallRenderer.CreateDoorObject(x + position.m_x, y + position.m_y, doorTileOffsetSW.m_x, doorTileOffsetSW.m_y, WallRenderer.WINDOW_Z_OFFSET, 1f, m_floor, mapRenderer.m_lightMap, doorColorHSVSW, 0f, 0f, false, !(result == PlacementValidationResult.NOT_ALLOWED_BLOCKED));
                    // Stored at the prefab-local index [x, y], whereas walls are stored at the
                    // floor cell.
                    m_doorObjectsSW[x, y] = doorObj;
                }

                // Same steps as the SW door, using SE textures, with the back texture chosen when
                // the door faces SE.
                if (prefab.m_tileWalls[x, y] != null && prefab.m_tileWalls[x, y].m_wallSE != null
                    && prefab.m_tileWalls[x, y].m_doorSE != null) //door SE
                {
                    Direction oriDoor = prefab.m_tileWalls[x, y].m_doorSEOrientation;
                    GameDBDoor doorEntry = prefab.m_tileWalls[x, y].m_doorSE.Entry;

                    if (doorEntry.InverseDoorType != null)
                    {
                        if (oriDoor == Direction.NE || oriDoor == Direction.NW)
                        {
                            oriDoor = oriDoor.GetOppositeDirection();
                            doorEntry = doorEntry.InverseDoorType.Entry;
                        }
                    }
                    int indexSE = oriDoor == Direction.SE ? doorEntry.TextureIDBackSE : doorEntry.TextureIDSE;
                    GLib.Vector2i doorTileOffsetSE = TileTextureHelper.GetDoorTextureOffsets(indexSE);

                    GameDBColorSet selectedColorSetSE = MapEditorUIController.GetColorSet(doorEntry);
                    Color doorColorHSVSE = renderForPlacement ? GLib.MathUtils.ConvertRGBToHSV(MapEditorController.GetUnityColor(selectedColorSetSE.Colors[MapEditorUIController.Instance.m_materialColorDoors[selectedColorSetSE]])) : GLib.MathUtils.ConvertRGBToHSV(prefab.m_tileWalls[x, y].m_doorColorSE);

                    GameObject doorObjSE =  mapRenderer.m_wallRenderer.CreateDoorObject(x + position.m_x, y + position.m_y, doorTileOffsetSE.m_x, doorTileOffsetSE.m_y, WallRenderer.WINDOW_Z_OFFSET, 1f, m_floor, mapRenderer.m_lightMap, doorColorHSVSE, 0f, 0f, false, !(result == PlacementValidationResult.NOT_ALLOWED_BLOCKED));
                    m_doorObjectsSE[x, y] = doorObjSE;
                }
            }
        }
    }

    /// <summary>
    /// The base texture cell for an SE wall, where a door's frame texture takes the place of the
    /// wall texture. Even ids map to column 4 and odd ids to column 12, two ids per row: id 5 gives
    /// (12, 2) and id 4 gives (4, 2).
    /// </summary>
    GLib.Vector2i GetWallIndexSE(PrefabTileWalls tileWalls)
    {
        int index = (tileWalls.m_doorSE != null ? tileWalls.m_doorSE.Entry.FrameTextureID : tileWalls.m_wallSE.Entry.TextureID);
        return new GLib.Vector2i(8 * (index % 2) + 4, index / 2);
    }

    /// <summary>
    /// The SW version, without the +4 column shift: id 5 gives (8, 2) and id 4 gives (0, 2).
    /// </summary>
    GLib.Vector2i GetWallIndexSW(PrefabTileWalls tileWalls)
    {
        int index = (tileWalls.m_doorSW != null ? tileWalls.m_doorSW.Entry.FrameTextureID : tileWalls.m_wallSW.Entry.TextureID);
        return new GLib.Vector2i(8 * (index % 2), index / 2);
    }

    /// <summary>
    /// Each component is 0, 1 or 2. u comes from the tile at x + 1: 2 for an SW wall there, or 1
    /// for an SE wall there or at (x + 1, y - 1). v is 2 for an SW wall at x - 1, or otherwise 1
    /// when this tile also has an SE wall.
    /// </summary>
    GLib.Vector2i GetWallModifiersSW(int x, int y, Prefab prefab)
    {
        int u = 0;
        int v = 0;

        if (prefab.GetWallsSafe(x + 1, y).m_wallSW != null)
            u += 2;
        else if (prefab.GetWallsSafe(x + 1, y).m_wallSE != null)
            ++u;
        else if (prefab.GetWallsSafe(x + 1, y - 1).m_wallSE != null)
            ++u;

        if (prefab.GetWallsSafe(x - 1, y).m_wallSW != null)
            v += 2;
        else if (prefab.GetWallsSafe(x, y).m_wallSE != null)
            ++v;

        return new GLib.Vector2i(u, v);
    }

    /// <summary>
    /// The same 0 to 2 scheme for SE walls. u is 2 when the tile at y - 1 has an SE wall, or
    /// otherwise 1 when this tile has an SW wall. v is 2 when the tile at y + 1 has any wall, or
    /// otherwise 1 for an SW wall at (x - 1, y + 1).
    /// </summary>
    GLib.Vector2i GetWallModifiersSE(int x, int y, Prefab prefab)
    {
        int u = 0;
        int v = 0;

        if (prefab.GetWallsSafe(x, y - 1).m_wallSE != null)
            u += 2;
        else if (prefab.GetWallsSafe(x, y).m_wallSW != null)
            ++u;

        if (prefab.GetWallsSafe(x, y + 1).m_wallSE != null || prefab.GetWallsSafe(x, y+1).m_wallSW != null)
            v += 2;
        else if (prefab.GetWallsSafe(x - 1, y + 1).m_wallSW != null)
            ++v;

        return new GLib.Vector2i(u, v);
    }
}
