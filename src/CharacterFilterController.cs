/*
 * Builds one button per character filter from the database and refreshes their icons from
 * CharacterFilterManager's states every frame. Buttons are created and stored in database
 * enumeration order, and UpdateFilterButtons relies on that same order to pair
 * m_filterButtons[idx] with each filter. Clicking a button passes the filter's database ID to
 * OnFilterSelected, which toggles it through the manager. The critical filter is the exception: it
 * is ignored and held off while hidden-symptom pulsing is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Solrelix;

public class CharacterFilterController : MonoBehaviour
{
    /// <summary>
    /// The index must stay in step with GetEntries order and count.
    /// </summary>
    private List<GameObject> m_filterButtons;

    // Use this for initialization
    private void Awake()
    {
        m_filterButtons = new List<GameObject>();
        CreateCharacterFilterButtons();
        // Refreshing straight away gives the icons correct state before the first Update.
        UpdateFilterButtons();
    }

    public void CreateCharacterFilterButtons()
    {
        int idx = 0;
        foreach (GameDBCharacterFilter filter in Database.Instance.GetEntries<GameDBCharacterFilter>())
        {
            m_filterButtons.Add(CreateCharacterFilterButton(idx++, filter, gameObject, 4));
        }
    }

    // Update is called once per frame
    public void Update()
    {
        UpdateFilterButtons();
    }

    private void UpdateFilterButtons()
    {
        int idx = 0;

        GameDBCharacterFilter critical = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CRITICAL");

        foreach (GameDBCharacterFilter filter in Database.Instance.GetEntries<GameDBCharacterFilter>())
        {
            GameObject fb = m_filterButtons[idx];
            idx++;

            // While either pulsing flag is set, the critical filter is forced off in the manager
            // every frame and drawn as a half-transparent inactive icon. The continue skips normal
            // colouring and hover scaling.
            if (Hospital.Instance.m_state.m_pulsingHiddenSymptomAll || Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled)
            {
                if (filter == critical)
                {
                    CharacterFilterManager.sm_instance.m_filterStates[critical] = false;
                    // Child Image 0 is the focus marker and 1 is the symbol, matching the layout
                    // in CreateCharacterFilterButton.
                    Image icon = fb.GetComponentsInChildren<Image>()[1];
                    icon.sprite = IconManager.Instance.GetIcon(2466);
                    icon.color = new Color(1, 1, 1, 0.5f);
                    icon.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    continue;
                }
            }

            // Filters without a colour keep their creation-time look.
            if (filter.Color != null)
            {
                Image icon = fb.GetComponentsInChildren<Image>()[1];
                if (CharacterFilterManager.sm_instance.m_filterStates[filter])
                {
                    // Active filters show a white spectrum icon or their own colour; inactive ones
                    // show the white default icon.
                    if (filter.ColorSpectrum)
                    {
                        icon.color = Color.white;
                        icon.sprite = IconManager.Instance.GetIcon(2492);
                    }
                    else
                    {
                        icon.color = MapEditorController.GetUnityColor(filter.Color);
                        icon.sprite = IconManager.Instance.GetIcon(2467);
                    }
                }
                else
                {
                    icon.color = Color.white;
                    icon.sprite = IconManager.Instance.GetIcon(2466);
                }

                // Hovering enlarges the symbol by 10%.
                if (fb.GetComponent<HoverTooltipDelay>().IsMouseOver())
                {
                    icon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
                }
                else
                {
                    icon.gameObject.transform.localScale = new Vector3(1, 1, 1);
                }
            }
        }
    }

    private GameObject CreateCharacterFilterButton(int index, GameDBCharacterFilter gameDbCharacterFilter, GameObject roomPanel, int rows)
    {
        string typeID = gameDbCharacterFilter.DatabaseID.ToString();
        GameObject go = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;

        // Fills columns of rows buttons; for example, index 5 with 4 rows is column 1, row 1,
        // anchored at (45, 11).
        int xOff = index / rows;
        int yOff = index % rows;

        go.transform.SetParent(roomPanel.transform, false);
        go.GetComponent<RectTransform>().anchoredPosition = new Vector3(-70 + xOff * 115, 37 - yOff * 26, 1000);

        // The listener captures the ID string, not the index.
        go.GetComponentInChildren<Button>().onClick.AddListener(() => OnFilterSelected(typeID));
        // A HoverTooltipDelay is added to the button child here and to the root at the end;
        // UpdateFilterButtons reads the root's.
        go.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();

        Image focusMarker = go.GetComponentsInChildren<Image>()[0];
        // The focus marker is made fully transparent.
        focusMarker.color = new Color(0, 0, 0, 0);

        Image symbol = go.GetComponentsInChildren<Image>()[1];
        symbol.sprite = IconManager.Instance.GetIcon(2466);

        // Color part of the symbol with the respective category type color
        if (gameDbCharacterFilter.Color != null)
        {
            symbol.color = MapEditorController.GetUnityColor(gameDbCharacterFilter.Color);
        }

        Text label = go.GetComponentInChildren<Text>();
        // The database ID doubles as the localization key.
        label.text = StringTable.GetInstance().GetLocalizedText(typeID);

        go.AddComponent<HoverTooltipDelay>();
        return go;
    }

    public void OnFilterSelected(string id)
    {
        // Ignoring clicks here matches the forced-off state that UpdateFilterButtons applies
        // during pulsing.
        if (id == "CHAR_FILTER_CRITICAL")
        {
            if (Hospital.Instance.m_state.m_pulsingHiddenSymptomAll || Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled)
            {
                return;
            }
        }
        CharacterFilterManager.sm_instance.SwitchFilter(Database.Instance.GetEntry<GameDBCharacterFilter>(id));
    }
}
