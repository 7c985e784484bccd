using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A class to keep track of localization demands in components
/// </summary>
public class LocalizedTextController : MonoBehaviour
{
    public string m_textLocalizationID;
    /// <summary>
    /// The language the text was last written for; a mismatch triggers a refresh when automatic
    /// switching is on.
    /// </summary>
    public string m_languageCode;

    public bool m_automaticSwitch = false;

    private bool m_initialized = false;

    public void Start()
    {
        Update();
    }


	// Update is called once per frame
	public void Update ()
    {
        // The first fill waits for streaming assets, because fonts and the string table load from
        // them.
        if (!m_initialized && StreamingAssetManager.GetInstance() != null && StreamingAssetManager.GetInstance().IsReady())
        {
            UIManager.UpdateFont(gameObject);

            // A missing ID is reported to analytics and not thrown, so the label keeps its
            // inspector text and the game goes on.
            if (string.IsNullOrEmpty(m_textLocalizationID))
            {
                // Do not kill player at this place. Outputs log instead.
                AnalyticsManager.Instance.ReportException(new System.Exception("Missing localization ID in " + gameObject.name));
            }
            else
            {
                GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_textLocalizationID);
            }

            m_initialized = true;
        }

        if(m_automaticSwitch)
        {
            // An empty m_languageCode always differs from the current language, so switching
            // labels refresh once even after the first fill.
            if(StringTable.GetInstance().GetCurrentLanguage() != m_languageCode)
            {
                UIManager.UpdateFont(gameObject);

                if (string.IsNullOrEmpty(m_textLocalizationID))
                {
                    // Do not kill player at this place. Outputs log instead.
                    AnalyticsManager.Instance.ReportException(new System.Exception("Missing localization ID in " + gameObject.name));
                }
                else
                {
                    GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_textLocalizationID);
                }

                // Recording the language makes the refresh happen once per change and not every
                // frame.
                m_languageCode = StringTable.GetInstance().GetCurrentLanguage();
            }
        }
    }
}
