// Stand-in for the engine's 2D physics: colliders keep their shape; a ray cast hits the box colliders
// that hold its origin (the code casts zero-length rays only, to pick what is under the mouse).
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 offset { get; set; }

        public Vector2 size { get; set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        // The first enabled box collider on an active object whose box (offset and size in the
        // object's scale, around its position) holds the origin.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            RaycastHit2D hit = new RaycastHit2D();
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    BoxCollider2D box = c as BoxCollider2D;
                    if (Object.IsNull(box) || !box.enabled) continue;
                    Vector3 p = go.transform.position, s = go.transform.lossyScale;
                    if (Mathf.Abs(origin.x - p.x - box.offset.x * s.x) <= box.size.x * Mathf.Abs(s.x) / 2
                        && Mathf.Abs(origin.y - p.y - box.offset.y * s.y) <= box.size.y * Mathf.Abs(s.y) / 2)
                    {
                        hit.collider = box;
                        return hit;
                    }
                }
            }
            return hit;
        }
    }
}
