using System;

namespace GLib
{
    public static class DirectionExtensions
    {
        /// <summary>
        /// Lying variants turn into the standing opposite, so the result is never a Lying value.
        /// </summary>
        public static Direction GetOppositeDirection(this Direction direction)
        {
            switch (direction)
            {
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.NE;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.SE;
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.SW;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.NW;
                default:
                    return Direction.None;
            }
        }

        public static Vector2i GetDirectionVector(this Direction direction)
        {
            switch (direction)
            {
                case Direction.None:
                    return Vector2i.ZERO_VECTOR;
                case Direction.NE:
                    return Vector2i.UP;
                case Direction.SW:
                    return Vector2i.DOWN;
                case Direction.SE:
                    return Vector2i.LEFT;
                case Direction.NW:
                    return Vector2i.RIGHT;
                default:
                    // Lying and other values throw here, unlike GetX and GetY which return 0 for
                    // them.
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        /// <summary>
        /// Gets the change in x a direction represents.  The x value is -1 for SE, 1 for NW, and 0 for other directions.
        /// </summary>
        /// <param name="direction">Direction to return the x value for.</param>
        /// <returns>The change in x the direction represents.</returns>
        public static int GetX(this Direction direction)
        {
            switch (direction)
            {
                case Direction.SE:
                    return -1;
                case Direction.NW:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets the change in y a direction represents.  The y value is -1 for SW, 1 for NE, and 0 for other directions.
        /// </summary>
        /// <param name="direction">Direction to return the y value for.</param>
        /// <returns>The change in y the direction represents.</returns>
        public static int GetY(this Direction direction)
        {
            switch (direction)
            {
                case Direction.SW:
                    return -1;
                case Direction.NE:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}
