/*
 * Drives one campaign level button from its database ID. It shows the localized title and optional
 * description, and on click starts the level if it is unlocked or the build is a developer build.
 * Every frame it tints the button by unlock state, shows the star for a finished level, and
 * re-localizes the text after a language change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

public class LevelButtonController : MonoBehaviour {

	public string m_levelDatabaseID;
	public GameObject m_textDescription;
	public GameObject m_starIcon;

	/// <summary>
	/// Language seen by the previous Update; it is null until the first Update, so that frame
	/// repeats the text setup from Start unless the current language is also null.
	/// </summary>
	private string m_languageID;

	private void Start ()
	{
		GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_levelDatabaseID);
        UIManager.UpdateFont(gameObject);
		if (m_textDescription != null)
        {
			m_textDescription.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_levelDatabaseID + "_DESCRIPTION");
		}

		GetComponentInChildren<Button>().onClick.AddListener(() => {
            if (DebugControllerEngine.DEVELOPER_BUILD || PlayerProfile.Instance.IsCampaignLevelUnlocked(Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID)))
            {
				PlayerProfile.Instance.m_currentLevel = Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID);
                // Levels that use their own scenario configuration keep the stored one; every
                // other level gets it reset before the scene loads.
                if (!PlayerProfile.Instance.m_currentLevel.UseScenarioConfiguration)
                {
                    PlayerProfile.Instance.ResetScenarioConfiguration();
				}
				StreamingAssetManager.GetInstance().m_loadRequested = true;
                UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP");
                SceneManager.LoadScene("main_scene_default");
			}
		});
	}

	private void Update()
	{
        // GetComponentsInChildren includes this object's own components, so with two or more
        // images the second one gets the tint instead of the first.
        if(GetComponentsInChildren<Image>().Count() > 1)
        {
            GetComponentsInChildren<Image>()[1].color = PlayerProfile.Instance.IsCampaignLevelUnlocked(Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID)) ? Color.white : Color.gray;
        }
        else
        {
            GetComponentInChildren<Image>().color = PlayerProfile.Instance.IsCampaignLevelUnlocked(Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID)) ? Color.white : Color.gray;
        }

		if (m_languageID != StringTable.GetInstance().GetCurrentLanguage())
		{
			GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_levelDatabaseID);
            UIManager.UpdateFont(gameObject);
            if (m_textDescription != null)
			{
				m_textDescription.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_levelDatabaseID + "_DESCRIPTION");
			}
		}

		if (m_starIcon != null)
		{
            m_starIcon.SetActive(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID)));

        }

		// Stored after the comparison so that a language change re-localizes the text only on the
		// first frame it is seen.
		m_languageID = StringTable.GetInstance().GetCurrentLanguage();
	}
}
