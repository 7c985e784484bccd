/*
 * Each frame, once the database and streaming assets are ready, fills one achievement row from its
 * database entry. The cover stays visible while the achievement is locked. A hidden achievement
 * that is still locked shows a fixed icon and the generic hidden heading and description instead
 * of its own. The achievement is assigned by whoever creates the row, as the achievements list
 * does.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementPanelController : MonoBehaviour
{
    public GameDBPointer<GameDBAchievement> m_achievement;
    public GameObject m_icon;
    public GameObject m_heading;
    public GameObject m_description;
    public GameObject m_cover;

    public void Update()
    {
        if (Database.Instance.Loaded && StreamingAssetManager.GetInstance().IsReady())
        {
            m_cover.SetActive(!AchievementManager.Instance.IsAchievementUnlocked(m_achievement.Entry));
            // Hidden achievements that are already unlocked go to the else branch and show their
            // real icon and texts.
            if (m_achievement.Entry.Hidden && !AchievementManager.Instance.IsAchievementUnlocked(m_achievement.Entry))
            {
                m_icon.GetComponent<IconController>().SetIcon(209);
                m_heading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("ACHIEVEMENT_HIDDEN");
                m_description.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("ACHIEVEMENT_HIDDEN_DESCRIPTION");
            }
            else
            {
                m_icon.GetComponent<IconController>().SetIcon(m_achievement.Entry.IconIndex);
                m_heading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_achievement.Entry);
                // The description key is the entry's database ID with a _DESCRIPTION suffix.
                m_description.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_achievement.Entry.DatabaseID + "_DESCRIPTION");
            }
        }
    }
}
