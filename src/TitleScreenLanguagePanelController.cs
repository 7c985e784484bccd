/*
 * Builds one language button per string table language on the first frame the database is loaded,
 * and shows a contributor tooltip for any button whose hover delay has elapsed. Clicking a button
 * plays a beep, stores the language in the player profile, switches the string table and saves the
 * profile. Buttons are kept in m_languageButtons, keyed by language code; the dictionary stays
 * null until that first build, and Update returns early while it does.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

public class TitleScreenLanguagePanelController : MonoBehaviour
{
    public GameObject m_prefabButon;

    public Dictionary<string, GameObject> m_languageButtons;

    public GameObject m_tooltip;
    public GameObject m_scrollBar;
    /// <summary>
    /// Set once the buttons are built, so Update never builds them a second time.
    /// </summary>
    public bool m_inititalized = false;

    public void Start()
    {
        m_scrollBar.GetComponent<Scrollbar>().value = 1f;
    }

    public void Update ()
    {
		if(!m_inititalized && Database.Instance.Loaded)
        {
            m_languageButtons = new Dictionary<string, GameObject>();

            int i = 0;

            foreach (var language in StringTable.GetInstance().m_languages)
            {
                GameObject go = Instantiate(m_prefabButon);
                go.transform.SetParent(gameObject.transform);
                go.GetComponent<RectTransform>().localScale = Vector3.one;

                go.GetComponentInChildren<Text>().text = language.Value.m_localizedName;
                UIManager.UpdateFont(go);

                // Rows are stacked 32 units apart below a 4-unit margin, so the first sits at y -4
                // and the third at -68.
                go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -32 * i - 4);

                go.GetComponent<Button>().onClick.AddListener(() =>
                    {

                        UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1f);
                        PlayerProfile.Instance.SetCurrentLanguage(language.Value.m_languageCode);
                        StringTable.GetInstance().SwitchLanguage(language.Value.m_languageCode);
                        PlayerProfile.Instance.Save();
                    });

                // Keyed by language code, so a duplicate code would overwrite the earlier entry
                // while that earlier button stays in the hierarchy.
                m_languageButtons[language.Value.m_languageCode] = go;

                i++;
            }

            // The panel height is one row more than the button count, so five languages give 192.
            // The scroll bar is then reset to 1, the top.
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 32 * (m_languageButtons.Count + 1));

            m_scrollBar.GetComponent<Scrollbar>().value = 1f;

            m_inititalized = true;
        }

        int j = 0;

        // Nothing to show until initialization has run; before the database loads,
        // m_languageButtons is still null.
        if (m_languageButtons == null)
            return;

        foreach (var lb in m_languageButtons)
        {
            if(lb.Value.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                StringBuilder s = new StringBuilder();

                var lang = StringTable.GetInstance().m_languages[lb.Key];

                s.Append(lang.m_localizedName);
                s.Append("\n\n");

                foreach (string contributor in lang.m_contributors)
                {
                    s.Append(contributor);
                    s.Append("\n");
                }

                // The tooltip is placed 60 units right of the hovered button by parenting it
                // there, then moved to the button's great-grandparent. SetParent keeps the world
                // position, so the tooltip stays beside the button.
                m_tooltip.transform.SetParent(lb.Value.transform);
                m_tooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(60f, 0f);

                m_tooltip.GetComponent<TooltipText>().SetTextDirect(s.ToString(), false);
                m_tooltip.transform.SetParent(lb.Value.transform.parent.parent.parent);
            }

            j++;
        }
	}
}
