/*
 * Gives per-row chunk counts. Chunks are row+1; with width 4, geometry counts over rows 0..7 run
 * 1,2,3,4,4,3,2,1.
 */
using GLib;
using Solrelix;

public class IsometricChunkHelper
{
    public static int GetChunkCount(int row, Floor floor)
    {
        return row + 1;
    }

    public static int GetChunkGeometryCount(int row, Floor floor)
    {
        if (row < floor.m_size.m_x)
        {
            return row + 1;
        }
        return floor.Size.m_x * 2 - row;
    }
}
