// Stand-in for the engine's 2D physics: colliders keep their shape; a ray cast hits nothing.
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
        public Collider2D collider { get; private set; }
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return new RaycastHit2D();
        }
    }
}
