// Stand-in for the engine's renderers, mesh filter and text mesh: they keep what is set on them; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        Material m_material;
        bool m_instanced;

        // As the engine's: the first read gives this renderer its own copy of the material set on it,
        // so that what one renderer changes on it no other shares.
        public Material material
        {
            get
            {
                if (!m_instanced && m_material != null)
                {
                    m_material = new Material(m_material);
                    m_instanced = true;
                }
                return m_material;
            }
            set
            {
                m_material = value;
                m_instanced = false;
            }
        }

        // Nothing is drawn, so the bounds are an empty box at the object's position.
        public Bounds bounds
        {
            get { return new Bounds(transform.position, new Vector3(0f, 0f, 0f)); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[2];

        public Color startColor { get; set; }

        public Color endColor { get; set; }

        public float startWidth { get; set; }

        public float endWidth { get; set; }

        public void SetPosition(int index, Vector3 position)
        {
            m_positions[index] = position;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }

        public int fontSize { get; set; }

        public float characterSize { get; set; }

        public Color color { get; set; }

        public TextAnchor anchor { get; set; }

        public TextAlignment alignment { get; set; }

        public FontStyle fontStyle { get; set; }
    }
}
