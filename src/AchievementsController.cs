/*
 * Builds the scrolling achievements list once the database has loaded. It makes one panel per
 * achievement entry, stacks the panels 45 units apart going down, and resizes its own rect to fit
 * them. Start wires the back and close buttons to the same actions: play the close sound, reopen
 * the options menu and hide the parent panel. Update polls until the database is loaded, and
 * m_intitialized keeps the list from being built more than once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsController : MonoBehaviour
{
    public List<GameObject> m_achievementsPanels;
    public GameObject m_achievementPanelPrefab;
    public GameObject m_parentPanel;
    public GameObject m_buttonBack;
    public GameObject m_buttonClose;
    private bool m_intitialized = false;

    public void Start()
    {
        // Start replaces any list set in the inspector with an empty one before LateInit fills it.
        m_achievementsPanels = new List<GameObject>();
        m_buttonBack.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED");
            InGameMenuController.Instance.OpenOptions();
            m_parentPanel.SetActive(false);
        });
        m_buttonClose.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED");
            InGameMenuController.Instance.OpenOptions();
            m_parentPanel.SetActive(false);
        });
    }

    public void Update()
    {
        if(!m_intitialized && Database.Instance.Loaded)
        {
            LateInit();
        }
    }

    private void LateInit()
    {
        int num = 0;
        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            GameObject panel = Instantiate(m_achievementPanelPrefab);
            panel.GetComponent<AchievementPanelController>().m_achievement = achievement;
            panel.transform.SetParent(gameObject.transform);
            // Panels run downward from the top, so the third entry (num 2) sits at y = -90.
            panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, (float)(-num * 45));
            panel.transform.localScale = Vector3.one;
            m_achievementsPanels.Add(panel);
            num++;
        }
        // The height is the count times 45, so five achievements give a height of 225 and the
        // scroll area covers every row.
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, (float)(num * 45));
        // A normalized position of 1 scrolls the view back to the top after the content is built.
        m_parentPanel.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1f;
        m_intitialized = true;
    }
}
