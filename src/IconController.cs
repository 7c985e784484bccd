/*
 * Shows one icon on a child Image. The icon is chosen by sheet index, with separate active and
 * inactive indices, or by custom asset ID, which takes precedence when non-empty. Update applies
 * it once the asset streamer and IconManager are ready, and again whenever a setter raises
 * m_dirty.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconController : MonoBehaviour
{
    public int m_iconIndex = 0;
    public int m_iconIndexInactive = 0;
    /// <summary>
    /// A non-empty value overrides both index fields.
    /// </summary>
    public string m_customIconAssetID = string.Empty;

    private bool m_inactive = false;
    private bool m_initialized = false;

    private bool m_dirty = false;

    public void Start()
    {
        Update();
    }
	// Update is called once per frame
	public void Update () {

        if(!m_initialized && StreamingAssetManager.GetInstance() != null && StreamingAssetManager.GetInstance().IsReady() && IconManager.Instance.m_initialized)
        {
            if (string.IsNullOrEmpty(m_customIconAssetID))
            {
                GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_inactive ? m_iconIndexInactive : m_iconIndex);
            }
            else
            {
                GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_customIconAssetID);
            }

            m_initialized = true;
        }

        if(m_dirty)
        {
            if (string.IsNullOrEmpty(m_customIconAssetID))
            {
                GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_inactive ? m_iconIndexInactive : m_iconIndex);
            }
            else
            {
                GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_customIconAssetID);
            }
            m_dirty = false;
        }
	}

    public void SetIcon(int iconIndex)
    {
        // The custom ID must be cleared here, since a non-empty ID would keep overriding the
        // index.
        m_customIconAssetID = string.Empty;
        m_iconIndex = iconIndex;
        m_dirty = true;
    }

    public void SetIcon(string customIconAssetID)
    {
        m_customIconAssetID = customIconAssetID;
        m_iconIndex = -1;
        m_dirty = true;
    }

    public void SetInactive(bool inactive)
    {
        // Only a real change marks the sprite for refresh.
        if (m_inactive != inactive)
        {
            m_dirty = true;
        }

        m_inactive = inactive;
    }
}
