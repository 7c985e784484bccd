/*
 * Shows a perk set's visible perks as icons in a row of ten prebuilt tooltip icons, plus a text
 * count of hidden perks. Init builds the icons and must run before FillPerks, which fills slots in
 * perk order, hides unused slots and updates the hover tooltip.
 */
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class PerkPanelController : MonoBehaviour
{
    public GameObject m_hiddenPerkText;
    public GameObject m_hiddenPerkIcon;
    public TextAlignment m_buttonAlignment;

    private GameObject[] m_perkPanels;
    private const int SLOTS = 10;
    private const int ICON_SIZE = 30;

    public void Init()
    {
        m_perkPanels = new GameObject[SLOTS];
        for (int i = 0; i < SLOTS; ++i)
        {
            GameObject perk = UIFactory.CreateIconWithTooltip(gameObject, ICON_SIZE);
            perk.transform.SetParent(gameObject.transform,false);
            perk.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
            perk.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
            perk.GetComponent<RectTransform>().localScale = Vector3.one;
            // Icons are placed right to left from the anchor, one icon width apart at y -30: slot
            // 0 at x -2 and slot 3 at -92.
            perk.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2 - ICON_SIZE * i, -30);
            perk.SetActive(true);
            m_perkPanels[i] = perk;
        }

        Image hiddenPerkImage = m_hiddenPerkIcon.GetComponent<Image>();
        if(hiddenPerkImage != null)
        {
            hiddenPerkImage.color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
        }
    }

    public void FillPerks(PerkSet perkSet)
    {
        // i counts filled slots, so hidden perks leave no gaps: visible, hidden, visible fills
        // slots 0 and 1.
        int i = 0;
        for (int perk = 0; perk < perkSet.m_perks.Count; perk++)
        {
            if (!perkSet.m_perks[perk].m_hidden)
            {
                Image perkImage = m_perkPanels[i].GetComponentInChildren<Image>();
                if (perkImage != null)
                {
                    perkImage.sprite = IconManager.Instance.GetIcon(perkSet.m_perks[perk].m_perk.Entry.IconIndex);
                    perkImage.color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                }

                m_perkPanels[i].SetActive(true);
                if (m_perkPanels[i].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(perkSet.m_perks[perk].m_perk.Entry), StringTable.GetInstance().GetLocalizedText(perkSet.m_perks[perk].m_perk.Entry.AbbreviationLocID.ToString()), perkSet.m_perks[perk].m_perk.Entry.IconIndex, TextAnchor.UpperLeft);
                }
                ++i;
            }
        }
        // Slots past the last visible perk are deactivated, so a shorter set clears icons left
        // over from a longer one.
        for (; i < SLOTS; ++i)
        {
            m_perkPanels[i].SetActive(false);
        }
        if(m_hiddenPerkText != null)
        {
            var hiddenPerks = perkSet.GetHiddenPerkCount();
            // The hidden count is shown with an x suffix, so 3 becomes "3x".
            m_hiddenPerkText.GetComponent<Text>().text = hiddenPerks + "x";
        }
    }
}
