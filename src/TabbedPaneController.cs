/*
 * Switches between the panels of a tabbed window. On Awake only the first panel is shown, each tab
 * button shows the panel at its own array position and hides the rest, and the close button hides
 * the whole window. Buttons and panels are matched by array position.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabbedPaneController : MonoBehaviour
{
    public GameObject[] m_buttons;
    public GameObject[] m_panels;
    public GameObject m_closeButton;

    private void Awake()
    {
        for (var i = 0; i < (int)m_panels.Length; i++)
            m_panels[i].SetActive(i == 0);

        for (var i = 0; i < (int)m_buttons.Length; i++)
        {
            // Copies i so each listener keeps its own tab index. Without the copy, every lambda
            // would share the one loop variable and see its final value.
            var index = i;
            m_buttons[i].GetComponent<Button>().onClick.AddListener(() =>
            {
                for (var j = 0; j < (int) m_panels.Length; j++)
                    m_panels[j].SetActive(index == j);
            });
        }

        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            gameObject.SetActive(false);
        });
    }
}
