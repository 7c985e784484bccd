/*
 * Converts map cell positions and facings between the stored map and the view turned to the
 * hospital's rotation, which is read from Hospital.Instance.m_state.m_rotation on every call. NW
 * is the unturned view: positions pass through unchanged and directions come back as given. NE and
 * SW turn the grid a quarter turn in opposite senses, and SE mirrors both axes. These mirrored
 * terms use the map size stored by SetSize, so SetSize must run before any mapping. Tile positions
 * and directions each have an inverse; the wall, door and light map variants use their own offsets
 * in the mirrored terms.
 */
using GLib;
using Solrelix;

public class IsometricCameraUtils
{
    /// <summary>
    /// Map width (m_x) and height (m_y) used by every mirrored term; it is static, so every caller
    /// shares it.
    /// </summary>
    private static Vector2i m_size;
    /// <summary>
    /// Must be called with the current map size before any mapping. A later call changes the
    /// results for all callers at once.
    /// </summary>
    public static void SetSize(Vector2i size)
    {
        m_size = size;
    }

    /// <summary>
    /// Maps a stored tile to its place in the turned view. On a 10x8 map under SE, (2,3) becomes
    /// (10-1-2, 8-1-3) = (7,4). Under NW, or any rotation not listed, (2,3) is returned as is.
    /// </summary>
    public static Vector2i GetRotatedPosition(int x, int y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2i(y, m_size.m_y - 1 - x);
            case Direction.SW:
                return new Vector2i(m_size.m_x - 1 - y, x);
            case Direction.SE:
                return new Vector2i(m_size.m_x - 1 - x, m_size.m_y - 1 - y);
            default:
                return new Vector2i(x, y);
        }
    }

    public static Vector2i GetRotatedPosition(Vector2i position)
    {
        return GetRotatedPosition(position.m_x, position.m_y);
    }

    public static Vector2i GetRotatedPositionInverse(Vector2i position)
    {
        return GetRotatedPositionInverse(position.m_x, position.m_y);
    }

    /// <summary>
    /// Turns the same way as GetRotatedPosition, but the mirrored terms subtract 2 instead of 1.
    /// Under SE on 10x8, (2,3) becomes (6,3), where a tile would give (7,4).
    /// </summary>
    public static Vector2i GetRotatedWallPosition(int x, int y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2i(y, m_size.m_y - 2 - x);
            case Direction.SW:
                return new Vector2i(m_size.m_x - 2 - y, x);
            case Direction.SE:
                return new Vector2i(m_size.m_x - 2 - x, m_size.m_y - 2 - y);
            default:
                return new Vector2i(x, y);
        }
    }

    /// <summary>
    /// Inverse-style mapping for SW walls. Under SE on 10x8, (2,3) gives (7,5), one cell further
    /// along y than the tile inverse's (7,4). Under NE it gives (10-3, 2) = (7,2).
    /// </summary>
    public static Vector2i GetRotatedWallPositionInverseSW(int x, int y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2i(m_size.m_x - y, x);
            case Direction.SW:
                return new Vector2i(y, m_size.m_y - 1 - x);
            case Direction.SE:
                return new Vector2i(m_size.m_x - 1 - x, m_size.m_y - y);
            default:
                return new Vector2i(x, y);
        }
    }

    /// <summary>
    /// Inverse-style mapping for SE walls. Under SE on 10x8, (2,3) gives (8,4), one cell further
    /// along x than the tile inverse. Under SW it gives (3, 8-2) = (3,6).
    /// </summary>
    public static Vector2i GetRotatedWallPositionInverseSE(int x, int y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2i(m_size.m_x - 1 - y, x);
            case Direction.SW:
                return new Vector2i(y, m_size.m_y - x);
            case Direction.SE:
                return new Vector2i(m_size.m_x - x, m_size.m_y - 1 - y);
            default:
                return new Vector2i(x, y);
        }
    }

    /// <summary>
    /// Float turn for light map coordinates. Its mirrored terms have no -1, so a continuous
    /// position mirrors across the full extent from 0 to the size. Under SE on 10x8, (2.5,3)
    /// becomes (7.5,5).
    /// </summary>
    public static Vector2f GetRotatedPositionLightMap(float x, float y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2f(y, m_size.m_y - x);
            case Direction.SW:
                return new Vector2f(m_size.m_x - y, x);
            case Direction.SE:
                return new Vector2f(m_size.m_x - x, m_size.m_y - y);
            default:
                return new Vector2f(x, y);
        }
    }

    /// <summary>
    /// Undoes GetRotatedPosition for the same rotation. With NE on a 10x8 map, (3,5) returns to
    /// (8-1-5, 3) = (2,3).
    /// </summary>
    public static Vector2i GetRotatedPositionInverse(int x, int y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2i(m_size.m_y - 1 - y, x);
            case Direction.SW:
                return new Vector2i(y, m_size.m_x - 1 - x);
            case Direction.SE:
                return new Vector2i(m_size.m_x - 1 - x, m_size.m_y - 1 - y);
            default:
                return new Vector2i(x, y);
        }
    }

    /// <summary>
    /// Door variant for SW. Under SE on 10x8, (2,3) gives (7,5): x matches the tile inverse and y
    /// is one higher. Under NE it gives (10-1-3, 2) = (6,2).
    /// </summary>
    public static Vector2i GetRotatedPositionInverseDoorSW(int x, int y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2i(m_size.m_x - 1 - y, x);
            case Direction.SW:
                return new Vector2i(y, m_size.m_y - x);
            case Direction.SE:
                return new Vector2i(m_size.m_x - 1 - x, m_size.m_y - y);
            default:
                return new Vector2i(x, y);
        }
    }

    /// <summary>
    /// Door variant for SE. Under SE on 10x8, (2,3) gives (8,4): x is one higher than the tile
    /// inverse and y matches. Under SW it gives (3, 8-1-2) = (3,5).
    /// </summary>
    public static Vector2i GetRotatedPositionInverseDoorSE(int x, int y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2i(m_size.m_x - y, x);
            case Direction.SW:
                return new Vector2i(y, m_size.m_y - 1 - x);
            case Direction.SE:
                return new Vector2i(m_size.m_x - x, m_size.m_y - 1 - y);
            default:
                return new Vector2i(x, y);
        }
    }

    /// <summary>
    /// Float form of the tile inverse with the same -1 offsets. Under SE on 10x8, (7.5,4) gives
    /// (1.5,3).
    /// </summary>
    public static Vector2f GetRotatedPositionInverse(float x, float y)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NE:
                return new Vector2f(m_size.m_y - 1 - y, x);
            case Direction.SW:
                return new Vector2f(y, m_size.m_x - 1 - x);
            case Direction.SE:
                return new Vector2f(m_size.m_x - 1 - x, m_size.m_y - 1 - y);
            default:
                return new Vector2f(x, y);
        }
    }

    /// <summary>
    /// Turns a facing into the view. NE steps each facing one place along NW, NE, SE, SW (NW
    /// becomes NE); SW steps one place back (NW becomes SW); SE flips to the opposite. Lying
    /// facings follow their upright ones. Under NW every value, None included, is returned
    /// unchanged.
    /// </summary>
    public static Direction GetRotatedDirection(Direction direction)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NW:
                return direction;
            case Direction.NE:
                switch (direction)
                {
                    case Direction.NW:
                        return Direction.NE;
                    case Direction.NE:
                        return Direction.SE;
                    case Direction.SE:
                        return Direction.SW;
                    case Direction.SW:
                        return Direction.NW;
                    case Direction.LyingNW:
                        return Direction.LyingNE;
                    case Direction.LyingNE:
                        return Direction.LyingSE;
                    case Direction.LyingSE:
                        return Direction.LyingSW;
                    case Direction.LyingSW:
                        return Direction.LyingNW;
                }
                // Facings outside the eight handled fall through to None, as does any rotation
                // missing from the outer switch.
                break;
            case Direction.SE:
                switch (direction)
                {
                    case Direction.NW:
                        return Direction.SE;
                    case Direction.NE:
                        return Direction.SW;
                    case Direction.SE:
                        return Direction.NW;
                    case Direction.SW:
                        return Direction.NE;
                    case Direction.LyingNW:
                        return Direction.LyingSE;
                    case Direction.LyingNE:
                        return Direction.LyingSW;
                    case Direction.LyingSE:
                        return Direction.LyingNW;
                    case Direction.LyingSW:
                        return Direction.LyingNE;
                }
                break;
            case Direction.SW:
                switch (direction)
                {
                    case Direction.NW:
                        return Direction.SW;
                    case Direction.NE:
                        return Direction.NW;
                    case Direction.SE:
                        return Direction.NE;
                    case Direction.SW:
                        return Direction.SE;
                    case Direction.LyingNW:
                        return Direction.LyingSW;
                    case Direction.LyingNE:
                        return Direction.LyingNW;
                    case Direction.LyingSE:
                        return Direction.LyingNE;
                    case Direction.LyingSW:
                        return Direction.LyingSE;
                }
                break;
        }

        return Direction.None;
    }

    /// <summary>
    /// Undoes GetRotatedDirection for the four upright facings; under NE, for example, SE maps back
    /// to NE. Only NW, NE, SE and SW are listed, so under any rotation but NW, Lying and other
    /// facings return None.
    /// </summary>
    public static Direction GetRotatedDirectionInverse(Direction direction)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NW:
                return direction;
            case Direction.NE:
                switch (direction)
                {
                    case Direction.NW:
                        return Direction.SW;
                    case Direction.NE:
                        return Direction.NW;
                    case Direction.SE:
                        return Direction.NE;
                    case Direction.SW:
                        return Direction.SE;
                }
                break;
            case Direction.SE:
                switch (direction)
                {
                    case Direction.NW:
                        return Direction.SE;
                    case Direction.NE:
                        return Direction.SW;
                    case Direction.SE:
                        return Direction.NW;
                    case Direction.SW:
                        return Direction.NE;
                }
                break;
            case Direction.SW:
                switch (direction)
                {
                    case Direction.NW:
                        return Direction.NE;
                    case Direction.NE:
                        return Direction.SE;
                    case Direction.SE:
                        return Direction.SW;
                    case Direction.SW:
                        return Direction.NW;
                }
                break;
        }

        return Direction.None;
    }
}
