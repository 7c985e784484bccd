// Stand-in for the engine's RectTransformUtility and GUIUtility.systemCopyBuffer: plain maths on the kept rects (screen-space canvas: world units are screen pixels).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x
                && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }

        // The screen point in the rect's local space: relative to its pivot, in its own units.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Vector3 pivot = rect.position;
            float worldWidth = corners[2].x - corners[0].x;
            float worldHeight = corners[2].y - corners[0].y;
            float scaleX = worldWidth != 0f && rect.rect.width != 0f ? worldWidth / rect.rect.width : 1f;
            float scaleY = worldHeight != 0f && rect.rect.height != 0f ? worldHeight / rect.rect.height : 1f;
            localPoint = new Vector2((screenPoint.x - pivot.x) / scaleX, (screenPoint.y - pivot.y) / scaleY);
            return true;
        }
    }

    public class GUIUtility
    {
        // The stand-in's clipboard: kept in memory only.
        private static string sm_copyBuffer = "";

        public static string systemCopyBuffer
        {
            get { return sm_copyBuffer; }
            set { sm_copyBuffer = value ?? ""; }
        }
    }
}
