/*
 * Lists one MessageLevelPanel row for each notification database entry not marked invisible in
 * menus, sizes the content to fit, and refreshes every row each frame. The scrollbar of the
 * enclosing view is set to 1 in Start and again one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using UnityEngine.Events;

public class OptionsMessagesController : MonoBehaviour
{
    public GameObject m_prefabPanel;
    public List<MessageLevelPanel> m_messagePanels;
    const int ROW_HEIGHT = 30;
    public bool m_updateTextEveryFrame = false;

    public void Start()
    {
        m_messagePanels = new List<MessageLevelPanel>();
        // The height count starts from the stored notification levels and drops by one for each
        // invisible database entry.
        int num_settings = PlayerProfile.Instance.m_notificationLevels.Count;

        foreach (GameDBNotification notification in Database.Instance.GetEntries<GameDBNotification>())
        {
            if (!notification.MenuInvisible)
            {
                AddMessagePanel(notification.DatabaseID.ToString());
            }
            else
            {
                --num_settings;
            }
        }

        GetComponent<RectTransform>().sizeDelta = new Vector2(360.0f, (num_settings + 1) * ROW_HEIGHT);      

        // Sets the scrollbar found under the grandparent object to 1.
        transform.parent.parent.gameObject.GetComponentInChildren<Scrollbar>().value = 1.0f;

        StartCoroutine(ResetScrollbar());
    }

    private IEnumerator ResetScrollbar()
    {
        // Yielding null waits one frame before the value is set again.
        yield return null;
        transform.parent.parent.gameObject.GetComponentInChildren<Scrollbar>().value = 1.0f;
    }

    private void AddMessagePanel(string messageID)
    {
        GameObject panelInstance = Object.Instantiate(m_prefabPanel);
        panelInstance.transform.SetParent(gameObject.transform);

        // Rows are placed down from the rect's current top edge: y = height/2 - (count+1) × 30 +
        // 15, so with height 300 the first row is at 135 and the second at 105.
        panelInstance.transform.localPosition = new Vector3(0, GetComponent<RectTransform>().rect.height/2.0f - (m_messagePanels.Count+1) * ROW_HEIGHT + 15, 0);
        panelInstance.GetComponent<RectTransform>().localScale = Vector3.one;

        MessageLevelPanel panel = new MessageLevelPanel(messageID, panelInstance);
        m_messagePanels.Add(panel);
    }

    public void Update()
    {
        foreach (MessageLevelPanel panel in m_messagePanels)
        {
            panel.Update(m_updateTextEveryFrame);
        }
    }
}
