/*
 * Wraps a GameObject with a MeshFilter and a MeshRenderer around one dynamic mesh whose buffers
 * are sized for a fixed number of quads. Callers write geometry into the arrays held by
 * m_meshData, then call UpdateMesh to copy them onto the mesh and refresh its bounds. Reserve
 * resizes all buffers and discards what they held. The third UV set and the vertex colours exist
 * only when the matching constructor flags are set.
 */
using UnityEngine;

public class RendererObject
{
    public GameObject m_gameObject;
    public MeshData m_meshData;

    readonly bool m_twoTextures;
    readonly bool m_vertexColors;

    /// <summary>
    /// The plain variant, with no pattern UVs, no vertex colours and no lightmap texture.
    /// </summary>
    public RendererObject(string name, string materialID, string textureID, int capacity, GameObject hierarchyParent = null)
        : this(name, materialID, textureID, capacity, false, false, hierarchyParent, null)
    {
    }

    /// <summary>
    /// Loads the material from Resources by its id and the texture through StreamingAssetManager;
    /// the texture is null when textureID is null.
    /// </summary>
    public RendererObject(string name, string materialID, string textureID, int capacity, bool twoTextures, bool vertexColors
        , GameObject hierarchyParent = null, Texture2D lightmapTexture = null)
        : this(name, (Resources.Load(materialID, typeof(Material)) as Material), textureID != null ? StreamingAssetManager.GetInstance().GetTextureAsset(textureID) : null, capacity, twoTextures, vertexColors, hierarchyParent, lightmapTexture)
    {
    }

    public bool m_colorsDirty = true;

    public RendererObject(string name, Material material, Texture texture, int capacity, bool twoTextures, bool vertexColors, GameObject hierarchyParent = null, Texture2D lightmapTexture = null)
    {
        m_twoTextures = twoTextures;
        m_vertexColors = vertexColors;

        m_gameObject = new GameObject(name);
        m_meshData = new MeshData();
        m_meshData.m_mesh = new Mesh();
        m_gameObject.AddComponent<MeshFilter>().mesh = m_meshData.m_mesh;
        m_gameObject.AddComponent<MeshRenderer>();
        // Reading Renderer.material gives this renderer its own material instance, so the texture
        // assignments below affect only this object.
        m_gameObject.GetComponent<Renderer>().material = material;
        m_gameObject.GetComponent<Renderer>().material.mainTexture = texture;
        m_gameObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightmapTexture);

        Reserve(capacity);
        if (hierarchyParent != null)
        {
            m_gameObject.transform.SetParent(hierarchyParent.transform);
        }
    }

    /// <summary>
    /// Capacity counts quads, each taking 4 vertices and 6 indices: capacity 10 gives vertex and UV
    /// arrays of 40 entries and an index array of 60.
    /// </summary>
    public void Reserve(int capacity)
    {
        m_meshData.m_capacity = capacity;

        m_meshData.m_mesh.vertices = new Vector3[4 * capacity];
        m_meshData.m_mesh.triangles = new int[6 * capacity];
        m_meshData.m_mesh.uv = new Vector2[4 * capacity];
        m_meshData.m_mesh.uv2 = new Vector2[4 * capacity];

        if (m_twoTextures)
        {
            m_meshData.m_mesh.uv3 = new Vector2[4 * capacity];
        }

        if (m_vertexColors)
        {
            m_meshData.m_mesh.colors = new Color[4 * capacity];
        }

        // The arrays are read back from the mesh so that MeshData holds writable buffers of the
        // new size. Mesh getters return copies, so edits reach the mesh only through UpdateMesh.
        m_meshData.m_vertices = m_meshData.m_mesh.vertices;
        m_meshData.m_indices = m_meshData.m_mesh.triangles;
        m_meshData.m_texCoords = m_meshData.m_mesh.uv;
        m_meshData.m_texCoordsLightmap = m_meshData.m_mesh.uv2;
        m_meshData.m_texCoordsPattern = m_meshData.m_mesh.uv3;
        m_meshData.m_vertexColors = m_meshData.m_mesh.colors;
    }

    /// <summary>
    /// Pushes the MeshData arrays onto the mesh, skipping any buffer whose flag is off, then
    /// recalculates the bounds so they match the new vertices.
    /// </summary>
    public void UpdateMesh()
    {
        m_meshData.m_mesh.vertices = m_meshData.m_vertices;
        m_meshData.m_mesh.triangles = m_meshData.m_indices;
        m_meshData.m_mesh.uv = m_meshData.m_texCoords;
        m_meshData.m_mesh.uv2 = m_meshData.m_texCoordsLightmap;
        if (m_twoTextures)
        {
            m_meshData.m_mesh.uv3 = m_meshData.m_texCoordsPattern;
        }
        if (m_vertexColors)
        {
            m_meshData.m_mesh.colors = m_meshData.m_vertexColors;
        }

        m_meshData.m_mesh.RecalculateBounds();
    }

    /// <summary>
    /// Destroys only the GameObject; MeshData keeps its references.
    /// </summary>
    public void Destroy()
    {
        if (m_gameObject != null)
        {
            GameObjectManager.DestroyGameObject(m_gameObject);
        }
    }
}
