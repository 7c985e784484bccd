/*
 * Drives a promotional banner. Its button logs an analytics event with the link and then opens it,
 * and an optional close button records a dismissal in PlayerPrefs. Each frame, when a tweakable
 * name is set, finding that entry in the database swaps the banner for its installed variant. A
 * recorded dismissal hides the whole object.
 */
using UnityEngine;
using UnityEngine.UI;

public class BannerPanelController : MonoBehaviour
{
    public string m_tweakable;
    public string m_link;
    public GameObject m_button;
    public GameObject m_banner;
    public GameObject m_bannerInstalled;
    public GameObject m_buttonClose;

    private void Start()
    {
        m_button.GetComponent<Button>().onClick.AddListener(() =>
        {
            AnalyticsManager.Instance.CreateEvent("game.LinkClicked", "game.link", m_link);
            Application.OpenURL(m_link);
        });
        if (m_buttonClose != null)
        {
            m_buttonClose.GetComponent<Button>().onClick.AddListener(() =>
            {
                PlayerPrefs.SetInt("SOTSBannerClosed", 1);
                // Saving right away writes the dismissal to disk without waiting for a later
                // PlayerPrefs save.
                PlayerPrefs.Save();
            });
        }
    }

    private void Update()
    {
        if (!string.IsNullOrEmpty(m_tweakable))
        {
            // Only whether the entry exists matters here, not its value.
            bool installed = Database.Instance.GetEntry<GameDBTweakableInt>(m_tweakable) != null;
            m_banner.SetActive(!installed);
            m_bannerInstalled.SetActive(installed);
        }
        // Only banners with a close button check the dismissal, and because the key is a fixed
        // string, one dismissal hides every such banner.
        if(m_buttonClose != null && PlayerPrefs.HasKey("SOTSBannerClosed") && PlayerPrefs.GetInt("SOTSBannerClosed") > 0)
        {
            gameObject.SetActive(false);
        }
    }
}
