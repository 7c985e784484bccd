/*
 * A plain value-type bundle with no behavior: one animated model's instance data, renderer object,
 * scale, mirroring flag, five color vectors and grid position.
 */
using Solrelix;

internal struct AnimModelTest
{
  public AnimModelInstanceData m_animModelInstanceData;

  public RendererObject m_animModelRendererObject;

  public float m_scale;

  public bool m_mirrored;

  public UnityEngine.Vector3 m_colorHairHSV;
  public UnityEngine.Vector3 m_colorSkinHSV;

  public UnityEngine.Vector3 m_colorClothesCoat;
  public UnityEngine.Vector3 m_colorClothesTop;
  public UnityEngine.Vector3 m_colorClothesPants;

  public GLib.Vector2i m_position;
}
