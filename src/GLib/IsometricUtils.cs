/*
 * Projects 2D world coordinates plus a height onto isometric screen space and back, using a fixed
 * view angle whose sine and cosine are computed once when the class loads. WorldToIsometric and
 * IsometricToWorld invert each other on x and y once the floor term is removed. Floors are stacked
 * by adding floor times FLOOR_HEIGHT to the screen y. GetFloorOffset also reads the hospital's
 * floor list and a database tweakable, so both singletons must be ready before it is called.
 */
using Solrelix;
using System;
using UnityEngine;

namespace GLib
{
    public class IsometricUtils
    {
        private static readonly float VIEW_ANGLE_DEGREES = 26.565052f;
        private static readonly float VIEW_ANGLE_RADIANS = IsometricUtils.VIEW_ANGLE_DEGREES * 3.1415925f / 180.0f;

        private static readonly float SIN_VIEW_ANGLE = (float)Math.Sin(IsometricUtils.VIEW_ANGLE_RADIANS);
        private static readonly float COS_VIEW_ANGLE = (float)Math.Cos(IsometricUtils.VIEW_ANGLE_RADIANS);

        public static readonly float FLOOR_HEIGHT = 3.2f;

        public static Vector3 WorldToIsometric(Vector3 worldCoords)
        {
            // World x moves the point left and up, and world y moves it right and up. z is half of
            // each axis plus the height, so points further along either axis get a larger z; for
            // example (1, 0, 0) maps to (-cos, sin, 0.5).
            return new Vector3(
                (-worldCoords.x * IsometricUtils.COS_VIEW_ANGLE) + (worldCoords.y * IsometricUtils.COS_VIEW_ANGLE),
                (worldCoords.x * IsometricUtils.SIN_VIEW_ANGLE) + (worldCoords.y * IsometricUtils.SIN_VIEW_ANGLE),
                (worldCoords.x * 0.5f) + (worldCoords.y * 0.5f) + GetZOffset(worldCoords.z)
            );
        }

        public static Vector3 WorldToIsometric(Vector2f worldCoords)
        {
            // Same projection for a Vector2f, with no height term added to z.
            return new Vector3(
                (-worldCoords.m_x * IsometricUtils.COS_VIEW_ANGLE) + (worldCoords.m_y * IsometricUtils.COS_VIEW_ANGLE),
                (worldCoords.m_x * IsometricUtils.SIN_VIEW_ANGLE) + (worldCoords.m_y * IsometricUtils.SIN_VIEW_ANGLE),
                (worldCoords.m_x * 0.5f) + (worldCoords.m_y * 0.5f)
            );
        }

        public static Vector3 WorldToIsometricFixedZ(Vector3 worldCoords)
        {
            // Same screen x and y as WorldToIsometric, but z is always 0.
            return new Vector3(
                (-worldCoords.x * IsometricUtils.COS_VIEW_ANGLE) + (worldCoords.y * IsometricUtils.COS_VIEW_ANGLE),
                (worldCoords.x * IsometricUtils.SIN_VIEW_ANGLE) + (worldCoords.y * IsometricUtils.SIN_VIEW_ANGLE),
                0
            );
        }

        public static Vector2 IsometricToWorld(Vector2 isometricCoords, int floor = 0)
        {
            // Undoes WorldToIsometric after taking the floor height off the screen y. Screen x is
            // cos times (y minus x) and screen y is sin times (x plus y), so adding them with the
            // cos over sin factor isolates 2 cos y, and x then follows from the sum.
            var y = (isometricCoords.x + ((IsometricUtils.COS_VIEW_ANGLE / IsometricUtils.SIN_VIEW_ANGLE) * (isometricCoords.y - (floor * FLOOR_HEIGHT)))) / (2 * IsometricUtils.COS_VIEW_ANGLE);
            var x = -y + ((isometricCoords.y - (floor * FLOOR_HEIGHT)) / IsometricUtils.SIN_VIEW_ANGLE);

            return new Vector2(x, y);
        }

        public static float GetZOffset(float distanceDiagonalTiles)
        {
            // The height passes through unchanged, so WorldToIsometric adds the raw z.
            return distanceDiagonalTiles;
        }

        public static UnityEngine.Vector3 GetFloorOffset(int floor)
        {
            // Higher floors get a smaller z: if the larger of the floor count and the tweakable is
            // 5, floor 2 gives (0, 6.4, 660).
            return new Vector3(0.0f, floor * FLOOR_HEIGHT, (Math.Max(Hospital.Instance.m_floors.Count, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_FLOORS").Value) - floor) * 220);
        }

        public static UnityEngine.Vector3 GetFloorOffsetFixedZ(int floor)
        {
            return new UnityEngine.Vector3(0.0f, floor * FLOOR_HEIGHT, 0.0f);
        }
    }
}
