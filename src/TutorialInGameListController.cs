/*
 * Fills a panel with one clickable row for keyboard controls, followed by one row per in-game
 * tutorial in the database, stacked downward by SPACING. Start sizes the panel and then creates
 * the rows in that order, because each row's position depends on how many rows m_tutorialButtons
 * already holds. Clicking a row hides the current tutorial element, resets the tutorial page to 0,
 * sets an icon on m_buttonTutorial and closes this list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialInGameListController : MonoBehaviour
{
    public GameObject m_tutorialButtonPrefab;
    public GameObject m_buttonTutorial;
    public GameObject m_keyboardLayoutPanel;

    public List<GameObject> m_tutorialButtons;
    
    const int SPACING = 48;
    
    public void Start()
    {
        m_tutorialButtons = new List<GameObject>();
        
        int numEntries = Database.Instance.GetEntries<GameDBIngameTutorial>().Length;
        
        // Height allows one SPACING per tutorial plus 20, with one more slot for the
        // keyboard-controls entry added first.
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, (numEntries + 1) * SPACING + 20);
        
        // Must run before the loop: the keyboard entry takes slot 0 and pushes every tutorial down
        // by one SPACING.
        AddKeyboardControlsPanel();
        
        for (int i = 0; i < Database.Instance.GetEntries<GameDBIngameTutorial>().Length; i++)
        {
            AddTutorialButton(i);
        }
    }

    private void AddKeyboardControlsPanel()
    {
        GameObject entry = Instantiate(m_tutorialButtonPrefab);
        entry.transform.SetParent(gameObject.transform); 
        // Count is read before the Add at the end of the method, so the first row lands at y -25
        // and the next at -73.
        entry.transform.localPosition = new Vector3(0, -m_tutorialButtons.Count * SPACING -25, 0);
        // SetParent keeps the world scale by default, so the scale is reset to one under the
        // panel.
        entry.GetComponent<RectTransform>().localScale = Vector3.one;
        entry.GetComponentInChildren<IconController>().SetIcon(62);
        entry.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("INGAME_TUTORIAL_KEYBOARD_CONTROLS");
        
        entry.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            TutorialController.Instance.HideCurrentElement();
            TutorialController.Instance.m_state.m_ingameTutorialPage = 0;
            m_buttonTutorial.GetComponent<IconButtonController>().SetIcon(273);
            gameObject.SetActive(false);
            // Unlike the tutorial rows, this row also opens the keyboard layout panel and plays
            // the window-open sound.
            m_keyboardLayoutPanel.SetActive(true);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
        });
        
        m_tutorialButtons.Add(entry);
    }

    private void AddTutorialButton(int index)
    {
        GameObject entry = Instantiate(m_tutorialButtonPrefab);
        entry.transform.SetParent(gameObject.transform); 
        entry.transform.localPosition = new Vector3(0, -m_tutorialButtons.Count * SPACING -25, 0);
        entry.GetComponent<RectTransform>().localScale = Vector3.one;
        GameDBIngameTutorial tutorial = Database.Instance.GetEntries<GameDBIngameTutorial>()[index];
        entry.GetComponentInChildren<IconController>().SetIcon(tutorial.IconIndex);
        entry.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(tutorial.DatabaseID.ToString());

        entry.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            TutorialController.Instance.HideCurrentElement();
            // The lambda captures this row's tutorial entry, so each button selects its own
            // tutorial.
            TutorialController.Instance.m_state.m_ingameTutorial = (GameDBPointer<GameDBIngameTutorial>)tutorial;
            TutorialController.Instance.m_state.m_ingameTutorialPage = 0;
            m_buttonTutorial.GetComponent<IconButtonController>().SetIcon(273);
            gameObject.SetActive(false);
        });
        
        m_tutorialButtons.Add(entry);
    }
}
