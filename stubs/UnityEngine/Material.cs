// Stand-in for the engine's Material and Shader: property values are kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Color> sm_globalColors = new Dictionary<string, Color>();
        private static readonly Dictionary<string, float> sm_globalFloats = new Dictionary<string, float>();

        private Shader()
        {
        }

        // There are no shader files: every name gives a shader of that name.
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }

        public static void SetGlobalColor(string name, Color value)
        {
            sm_globalColors[name] = value;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            sm_globalFloats[name] = value;
        }
    }

    public class Material : Object
    {
        private readonly Shader m_shader;
        private readonly Dictionary<string, Color> m_colors;
        private readonly Dictionary<string, float> m_floats;
        private readonly Dictionary<string, Texture> m_textures;

        public Material(Shader shader)
        {
            m_shader = shader;
            m_colors = new Dictionary<string, Color>();
            m_floats = new Dictionary<string, float>();
            m_textures = new Dictionary<string, Texture>();
        }

        public Material(Material source)
        {
            m_shader = source.m_shader;
            name = source.name;
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_textures = new Dictionary<string, Texture>(source.m_textures);
        }

        /// <summary>
        /// Fixed to the _MainTex slot in this stub; the engine uses whichever property the shader
        /// marks as its main texture.
        /// </summary>
        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetColor(string name, Color value)
        {
            m_colors[name] = value;
        }

        /// <summary>
        /// A name never set throws KeyNotFoundException in this stub, whereas the engine's material
        /// gives the shader's default for a property that the shader declares.
        /// </summary>
        public Color GetColor(string name)
        {
            return m_colors[name];
        }

        public void SetFloat(string name, float value)
        {
            m_floats[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            m_textures[name] = value;
        }

        private Texture GetTexture(string name)
        {
            Texture texture;
            m_textures.TryGetValue(name, out texture);
            return texture;
        }
    }
}
