using UnityEngine;

/// <summary>
/// Order matters only for the switch in OnRenderImage; each member maps to its own _ColorMode
/// value, which is not its ordinal.
/// </summary>
public enum FullscreenImageEffectMode
{
    NORMAL,
    GRAYSCALE,
    RED_GREEN_COLORBLIND_TEST,
}

public class FullscreenImageEffect : MonoBehaviour
{
    public Shader m_shader;
    public FullscreenImageEffectMode m_mode;
    /// <summary>
    /// Created in Start and destroyed in OnDisable; null means the effect draws nothing of its own.
    /// </summary>
    Material m_material;

    // Creates a private material used to the effect
    // Called when the effect is first enabled, and again on render after the material was destroyed
    public void Start()
    {
        // Disable the image effect if no shader is assigned
        if (m_shader)
        {
            m_material = new Material(m_shader);
            m_material.name = "ImageEffectMaterial";
            // Keeps the material out of the scene and unsaved, so it must be destroyed by hand in
            // OnDisable.
            m_material.hideFlags = HideFlags.HideAndDontSave;
        }
        else
        {
            Debug.LogWarning(gameObject.name + ": Shader is not assigned. Disabling image effect.", gameObject);
            enabled = false;
        }
    }

    public void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        if (m_shader && !m_material)
        {
            Start();
        }
        if (m_shader && m_material)
        {
            switch (m_mode)
            {
                // The shader's mode numbers do not follow enum order: NORMAL is 1, colour-blind
                // test is 2, grayscale is 3.
                case FullscreenImageEffectMode.NORMAL:
                    m_material.SetFloat("_ColorMode", 1f);
                    break;
                case FullscreenImageEffectMode.GRAYSCALE:
                    m_material.SetFloat("_ColorMode", 3f);
                    break;
                case FullscreenImageEffectMode.RED_GREEN_COLORBLIND_TEST:
                    m_material.SetFloat("_ColorMode", 2f);
                    break;
                default:
                    // Any enum value added without a case throws on every rendered frame.
                    throw new System.ArgumentOutOfRangeException();
            }

            Graphics.Blit(src, dst, m_material);
        }
        else
        {
            // Copies the image unchanged so the frame is not left blank before the effect turns
            // itself off.
            Graphics.Blit(src, dst);
            Debug.LogWarning(gameObject.name + ": Shader is not assigned. Disabling image effect.", gameObject);
            enabled = false;
        }
    }

    // Destroys the private material
    // Called when renderer is disabled
    public void OnDisable()
    {
        if (m_material)
        {
            DestroyImmediate(m_material);
        }
    }
}
