using UnityEngine;

/// <summary>
/// The vertex buffers of one renderer mesh. RendererObject.Reserve sizes them for m_capacity quads
/// (4 vertices and 6 indices each); the renderers fill these arrays, and
/// RendererObject.UpdateMesh copies them back into m_mesh.
/// </summary>
public class MeshData
{
    public int m_capacity;
    public Mesh m_mesh;

    public Vector3[] m_vertices;
    public int[] m_indices;
    public Vector2[] m_texCoords;
    public Vector2[] m_texCoordsLightmap;
    /// <summary>
    /// Empty unless the renderer object was made with two textures.
    /// </summary>
    public Vector2[] m_texCoordsPattern;
    /// <summary>
    /// Empty unless the renderer object was made with vertex colours.
    /// </summary>
    public Color[] m_vertexColors;
}
