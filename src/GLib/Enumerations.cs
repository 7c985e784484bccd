/*
 * Shared GLib types: enums for isometric sprite facing, interpolation curves, pathfinder options
 * and sound events, plus an interface through which callers query grid size, accessibility,
 * movement cost and outdoor status.
 */
using System;
using System.Xml.Serialization;

namespace GLib
{
    // Used for objects with 2 dimensional isometric sprites
    public enum Direction
    {
        /// <summary>
        /// None is 0, so it is also the value of any default or uninitialised Direction.
        /// </summary>
        None = 0,

        /// <summary>
        /// The four diagonals take the single-bit values 1, 2, 4 and 8, though the enum is not
        /// marked [Flags].
        /// </summary>
        NE = 1,
        SW = 4,

        SE = 2,
        NW = 8,

        /// <summary>
        /// From here values are implicit and count up from NW's 8: LyingNE is 9, LyingSW 10,
        /// LyingSE 11, LyingNW 12, then E 13 through W 16.
        /// </summary>
        LyingNE,
        LyingSW,

        LyingSE,
        LyingNW,

        E,
        N,
        S,
        W
    }

    public enum Interpolation
    {
        LINEAR,
        SMOOTH_START,
        SMOOTH_STOP,
        SMOOTH_STEP,
    }

    [Flags]
    public enum PathfinderFlags
    {
        /// <summary>
        /// Each member is a distinct bit meant to be ORed, e.g. DIAGONALS | IGNORE_OBJECTS is 0x05;
        /// no member is 0, so an empty set has no name.
        /// </summary>
        DIAGONALS               = 0x01,
        NARROW_DIAGONALS        = 0x02,
        IGNORE_OBJECTS          = 0x04,
        PREFER_LYING_POSITION   = 0x08,
    }

    public interface NavigationInfoProvider
    {
        GLib.Vector2i GetSize();

        /// <summary>
        /// The false default of ignoreAccessRights is taken from the interface declaration at the
        /// call site, so callers going through this interface get false unless they pass a value.
        /// </summary>
        bool IsAccessible(GLib.Vector2i currentPosition
                        , GLib.Vector2i endPosition
                        , GLib.Vector2i startPosition
                        , GLib.Vector2i targetPosition
                        , int accessRightsLevel
                        , bool ignoreObjects
                        , bool ignoreAccessRights = false);

        float GetMovementCost(GLib.Vector2i position, int preferredAccessRights, bool preferIndoors);

        float GetMovementCost(GLib.Vector2i position, GLib.Direction direction, bool preferIndoors);

        bool IsOutdoors(GLib.Vector2i position);
    }

    public enum SoundEventCategory
    {
        SFX,
        MUSIC,
        UI,
        DIALOGUE,
    }

    /// <summary>
    /// FADING_IN is 0, so a default value reads as fading in rather than STOPPED.
    /// </summary>
    public enum SoundEventState
    {
        FADING_IN,
        PLAYING,
        FADING_OUT,
        STOPPED,
    }

    public enum SoundPositioning
    {
        Isometric,
        IsometricAmbience,
        IsometricAmbienceNegative,
        UI2D
    }
}
