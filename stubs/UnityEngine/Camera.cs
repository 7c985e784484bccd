// Stand-in for the engine's Camera: an orthographic view kept as state, with plain screen/world conversions.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float m_orthographicSize = 5f;

        public float orthographicSize
        {
            get { return m_orthographicSize; }
            set { m_orthographicSize = value; }
        }

        public RenderTexture targetTexture { get; set; }

        public TransparencySortMode transparencySortMode { get; set; }

        static Camera sm_main;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                if (IsMain(sm_main)) return sm_main;
                sm_main = null;
                foreach (GameObject go in EngineLoop.LiveGameObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    foreach (Component c in go.m_components)
                    {
                        Camera camera = c as Camera;
                        if (IsMain(camera)) { sm_main = camera; return camera; }
                    }
                }
                return null;
            }
        }

        static bool IsMain(Camera camera)
        {
            return !IsNull(camera) && camera.enabled && camera.m_gameObject.tag == "MainCamera" && camera.m_gameObject.activeInHierarchy;
        }

        float HalfHeight
        {
            get { return m_orthographicSize; }
        }

        float HalfWidth
        {
            // Uses the whole screen's aspect even when targetTexture is set; the engine uses the
            // camera's own pixel rect or target texture.
            get { return m_orthographicSize * Screen.width / Screen.height; }
        }

        // Screen pixels (z: distance in front of the camera) to world units.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Treats the camera as orthographic and unrotated, here and in WorldToViewportPoint;
            // the engine also applies its rotation and, for a perspective camera, its projection.
            Vector3 c = transform.position;
            return new Vector3(
                c.x + (position.x / Screen.width - 0.5f) * 2f * HalfWidth,
                c.y + (position.y / Screen.height - 0.5f) * 2f * HalfHeight,
                c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(
                (position.x - c.x) / (2f * HalfWidth) + 0.5f,
                (position.y - c.y) / (2f * HalfHeight) + 0.5f,
                position.z - c.z);
        }
    }
}
