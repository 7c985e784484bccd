using UnityEngine;
using GLib;

/// <summary>
/// Texture coordinates of cells in the texture atlases. A grid named AxB has A columns and B rows;
/// cell indices count row by row from the top left, like the icon sheet in IconManager. Every quad
/// comes back as four UVs in the order the renderers put vertices into meshes: top-left, top-right,
/// bottom-left, bottom-right. UV v runs upward from the bottom of the texture, so the top of a
/// cell has the larger v.
/// </summary>
public static class TileTextureHelper
{
    /// <summary>
    /// The tile atlas (floors, dirt, room markers, selection frames) is 16 columns by 32 rows of
    /// 256x128-pixel cells, the same grid as MapEditorUIController's floor sprite cache.
    /// </summary>
    private const int TILES_X = 16;
    private const int TILES_Y = 32;

    /// <summary>
    /// The selection frame tiles form one block of sixteen, indexed like connected floors in
    /// Floor.ComputeTileTextures: +1 when the tile joins the selection towards +y, +2 towards -x,
    /// +4 towards -y and +8 towards +x. Index 463 (all sides joined) is the plain selection fill.
    /// </summary>
    private const int SELECTION_TEXTURE_BASE = 448;

    /// <summary>
    /// The door atlas is 16 columns by 8 rows; each cell holds one door leaf or window frame, 2 wall
    /// widths wide and 4 high.
    /// </summary>
    private const int DOORS_X = 16;
    private const int DOORS_Y = 8;

    /// <summary>
    /// The wall atlas is 16 columns by 16 rows. Each cell is one whole wall, 1.5 wall widths wide
    /// (WallRenderer.sm_visibleWallRatio) and 4 high. A row holds two wall textures: SW walls in
    /// columns 0-3 and 8-11, SE walls in columns 4-7 and 12-15, one column per end variant chosen
    /// from the neighbouring walls (see WallRenderer.GetRotatedWallIndexSW/SE). The pattern atlas
    /// uses the same layout, one free-standing cell per pattern.
    /// </summary>
    private const int WALLS_X = 16;
    private const int WALLS_Y = 16;

    /// <summary>
    /// Height of a whole wall in the wall cell; a lower wall (cross-section, height 2) shows the
    /// bottom part of the cell.
    /// </summary>
    private const float WALL_FULL_HEIGHT = 4.0f;

    /// <summary>
    /// Along a wall cell, an SW wall is split at a third: its first quad (-1 to -0.5 wall widths)
    /// takes the left third of one variant and its second quad (-0.5 to 0.5) the right two thirds of
    /// another. An SE wall is split at two thirds: -0.5 to 0.5, then 0.5 to 1.
    /// </summary>
    private const float WALL_SPLIT_SW = 1.0f / 3.0f;
    private const float WALL_SPLIT_SE = 2.0f / 3.0f;

    private const int ICONS_X = 32;
    private const int ICONS_Y = 96;

    /// <summary>
    /// Corner UVs of column x, row y (from the top) in a columns x rows grid, covering the
    /// horizontal part left..right and the vertical part bottom..top of the cell, all as fractions
    /// of the cell (0..1, top and bottom measured from the bottom of the cell).
    /// </summary>
    private static Vector2[] GetCellCoords(int x, int y, int columns, int rows, float left, float right, float bottom, float top)
    {
        float cellWidth = 1.0f / columns;
        float cellHeight = 1.0f / rows;
        float u0 = (x + left) * cellWidth;
        float u1 = (x + right) * cellWidth;
        // Row 0 is at the top of the texture, where v is 1.
        float vCellBottom = 1.0f - (y + 1) * cellHeight;
        float v0 = vCellBottom + bottom * cellHeight;
        float v1 = vCellBottom + top * cellHeight;

        return new Vector2[]
        {
            new Vector2(u0, v1),
            new Vector2(u1, v1),
            new Vector2(u0, v0),
            new Vector2(u1, v0)
        };
    }

    private static Vector2[] GetGridCoords(int index, int columns, int rows)
    {
        return GetCellCoords(index % columns, index / columns, columns, rows, 0.0f, 1.0f, 0.0f, 1.0f);
    }

    /// <summary>
    /// Cell of a tile index in the tile atlas, as pixel-grid coordinates counted from the bottom
    /// left (the way Sprite rects are given), e.g. index 0 gives (0, 31).
    /// </summary>
    public static Vector2i GetTextureIndex(int index)
    {
        return new Vector2i(index % TILES_X, TILES_Y - 1 - index / TILES_X);
    }

    public static Vector2[] GetTileTextureCooridnates(int index)
    {
        return GetGridCoords(index, TILES_X, TILES_Y);
    }

    /// <summary>
    /// Selection frame tile for position (x, y) inside the selection rectangle start..end, so the
    /// frame is drawn along the rectangle's border.
    /// </summary>
    public static int GetSelectionTextureID(int x, int y, Vector2i start, Vector2i end)
    {
        int mask = 0;
        if (y < end.m_y)
        {
            mask += 1;
        }
        if (x > start.m_x)
        {
            mask += 2;
        }
        if (y > start.m_y)
        {
            mask += 4;
        }
        if (x < end.m_x)
        {
            mask += 8;
        }
        return SELECTION_TEXTURE_BASE + mask;
    }

    /// <summary>
    /// Column and row (from the top) of a door texture ID in the door atlas, as passed on to
    /// GetDoorTextureCoords.
    /// </summary>
    public static Vector2i GetDoorTextureOffsets(int textureID)
    {
        return new Vector2i(textureID % DOORS_X, textureID / DOORS_X);
    }

    public static Vector2[] GetDoorTextureCoords(int xIndex, int yIndex)
    {
        return GetCellCoords(xIndex, yIndex, DOORS_X, DOORS_Y, 0.0f, 1.0f, 0.0f, 1.0f);
    }

    public static Vector2[] GetObjectTextureCooridnates2x4(int index)
    {
        return GetGridCoords(index, 2, 4);
    }

    /// <summary>
    /// The 8x3 layout with cross sections is an 8 by 4 grid: rows 0-2 hold the 24 whole sprites and
    /// row 3 their cross sections, four quarter-height strips per cell, so sprite i has its cross
    /// section in column i % 8, strip i / 8 from the top. A cross section is the lowest quarter of
    /// the sprite's height (ObjectRenderer.GetObjectBounds).
    /// </summary>
    public static Vector2[] GetObjectTextureCooridnates8x3(int index)
    {
        return GetCellCoords(index % 8, index / 8, 8, 4, 0.0f, 1.0f, 0.0f, 1.0f);
    }

    public static Vector2[] GetObjectTextureCooridnates8x3CrossSection(int index)
    {
        int strip = index / 8;
        return GetCellCoords(index % 8, 3, 8, 4, 0.0f, 1.0f, 1.0f - (strip + 1) * 0.25f, 1.0f - strip * 0.25f);
    }

    public static Vector2[] GetObjectTextureCooridnates16x8(int index)
    {
        return GetGridCoords(index, 16, 8);
    }

    public static Vector2[] GetObjectTextureCooridnates16x9(int index)
    {
        return GetGridCoords(index, 16, 9);
    }

    public static Vector2[] GetObjectTextureCooridnates16x16(int index)
    {
        return GetGridCoords(index, 16, 16);
    }

    public static Vector2[] GetObjectTextureCooridnates16x32(int index)
    {
        return GetGridCoords(index, 16, 32);
    }

    public static Vector2[] GetObjectTextureCooridnates16x64(int index)
    {
        return GetGridCoords(index, 16, 64);
    }

    /// <summary>
    /// Cell of the UI icon sheet, the same grid and indices as IconManager.GetIcon.
    /// </summary>
    public static Vector2[] GetIconTextureCooridnates32x96(int index)
    {
        return GetGridCoords(index, ICONS_X, ICONS_Y);
    }

    /// <summary>
    /// Both quads of a whole wall, eight UVs in vertex order. split is where the first quad ends
    /// along the cell. The crossSection flag always comes with height 2 from WallRenderer, so the
    /// cut is taken from the height alone.
    /// </summary>
    private static Vector2[] GetWallCoords(int xIndexA, int xIndexB, int yIndex, float height, float split)
    {
        Vector2[] first = GetWallCoordsPart(xIndexA, yIndex, height, 0.0f, split);
        Vector2[] second = GetWallCoordsPart(xIndexB, yIndex, height, split, 1.0f);
        return new Vector2[]
        {
            first[0], first[1], first[2], first[3],
            second[0], second[1], second[2], second[3]
        };
    }

    private static Vector2[] GetWallCoordsPart(int xIndex, int yIndex, float height, float left, float right)
    {
        return GetCellCoords(xIndex, yIndex, WALLS_X, WALLS_Y, left, right, 0.0f, height / WALL_FULL_HEIGHT);
    }

    public static Vector2[] GetWallTextureCoordsSW(int xIndexA, int xIndexB, int yIndex, float height, bool crossSection)
    {
        return GetWallCoords(xIndexA, xIndexB, yIndex, height, WALL_SPLIT_SW);
    }

    public static Vector2[] GetWallTextureCoordsSWBack(int xIndexA, int yIndex, float height, bool crossSection)
    {
        return GetWallCoordsPart(xIndexA, yIndex, height, 0.0f, WALL_SPLIT_SW);
    }

    public static Vector2[] GetWallTextureCoordsSWFront(int xIndexB, int yIndex, float height, bool crossSection)
    {
        return GetWallCoordsPart(xIndexB, yIndex, height, WALL_SPLIT_SW, 1.0f);
    }

    public static Vector2[] GetWallTextureCoordsSE(int xIndexA, int xIndexB, int yIndex, float height, bool crossSection)
    {
        return GetWallCoords(xIndexA, xIndexB, yIndex, height, WALL_SPLIT_SE);
    }

    public static Vector2[] GetWallTextureCoordsSEFront(int xIndexA, int yIndex, float height, bool crossSection)
    {
        return GetWallCoordsPart(xIndexA, yIndex, height, 0.0f, WALL_SPLIT_SE);
    }

    public static Vector2[] GetWallTextureCoordsSEBack(int xIndexB, int yIndex, float height, bool crossSection)
    {
        return GetWallCoordsPart(xIndexB, yIndex, height, WALL_SPLIT_SE, 1.0f);
    }

    /// <summary>
    /// A pattern covers a whole wall in the free-standing column of its index, laid out like the
    /// wall textures, e.g. pattern 5 has its SW cell in column 8 and its SE cell in column 12, row
    /// 2.
    /// </summary>
    private static int GetPatternColumnSW(int patternIndex)
    {
        return 8 * (patternIndex % 2);
    }

    private static int GetPatternColumnSE(int patternIndex)
    {
        return 8 * (patternIndex % 2) + 4;
    }

    public static Vector2[] GetWallPatternTextureCoordsSW(int patternIndex, float height)
    {
        return GetWallCoords(GetPatternColumnSW(patternIndex), GetPatternColumnSW(patternIndex), patternIndex / 2, height, WALL_SPLIT_SW);
    }

    public static Vector2[] GetWallPatternTextureCoordsSWBack(int patternIndex, float height)
    {
        return GetWallCoordsPart(GetPatternColumnSW(patternIndex), patternIndex / 2, height, 0.0f, WALL_SPLIT_SW);
    }

    public static Vector2[] GetWallPatternTextureCoordsSWFront(int patternIndex, float height)
    {
        return GetWallCoordsPart(GetPatternColumnSW(patternIndex), patternIndex / 2, height, WALL_SPLIT_SW, 1.0f);
    }

    public static Vector2[] GetWallPatternTextureCoordsSE(int patternIndex, float height)
    {
        return GetWallCoords(GetPatternColumnSE(patternIndex), GetPatternColumnSE(patternIndex), patternIndex / 2, height, WALL_SPLIT_SE);
    }

    public static Vector2[] GetWallPatternTextureCoordsSEFront(int patternIndex, float height)
    {
        return GetWallCoordsPart(GetPatternColumnSE(patternIndex), patternIndex / 2, height, 0.0f, WALL_SPLIT_SE);
    }

    public static Vector2[] GetWallPatternTextureCoordsSEBack(int patternIndex, float height)
    {
        return GetWallCoordsPart(GetPatternColumnSE(patternIndex), patternIndex / 2, height, WALL_SPLIT_SE, 1.0f);
    }
}
