/*
 * Drives the on-screen notification strip. Eight message rows are built once from a prefab, and
 * each frame they are filled from the NotificationManager's message list: only the newest message
 * when collapsed, or up to eight messages counting down from the manager's last shown index when
 * expanded. Row and close-button clicks turn the row index back into a message index and ask the
 * manager to show or clear that message. While the pointer hovers the panel, mouse-wheel input
 * scrolls the manager's log, and the first queued popup is mirrored into the popup panel. Start
 * must run before Update, since Update indexes the row array it creates.
 */
using Solrelix;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// The pointer enter and exit handlers let the event system report hover, which gates wheel
/// scrolling in Update.
/// </summary>
public class NotificationPanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject m_prefabNotificationPanel;

    public GameObject m_panel;

    /// <summary>
    /// Replaced in Start by MAX_MESSAGES new rows; row 0 is the bottom row because rows stack
    /// upward by their height times their index.
    /// </summary>
    public GameObject[] m_notificationMessagePanels;

    public GameObject m_characterPanelController;

    public GameObject m_clearAllButton;

    public GameObject m_popupPanel;

    public GameObject m_backgroundPanel;

    private static NotificationPanelController sm_instance;

    public static NotificationPanelController Instance
    {
        get { return sm_instance; }
    }

    /// <summary>
    /// Size of the row pool; Update's expanded limit is a literal 8 that matches it, and Update
    /// indexes rows up to this count.
    /// </summary>
    public const int MAX_MESSAGES = 8;

    /// <summary>
    /// Set by the open and close log buttons; it chooses between one-row and eight-row display and
    /// changes how a row index maps to a message index.
    /// </summary>
    public bool m_expanded = false;

    public GameObject m_openLogButton;

    public GameObject m_closeLogButton;

    /// <summary>
    /// Recomputed each frame in Update: the number of rows to show, or zero in the view modes that
    /// hide notifications.
    /// </summary>
    int m_shownMessageCount;

    private bool m_isCursorOver = false;


    public void Awake()
    {
        // The first instance to wake becomes the singleton, and any later instance destroys its
        // whole GameObject.
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    public void Start()
    {
        m_notificationMessagePanels = new GameObject[MAX_MESSAGES];

        for (int i = 0; i < NotificationPanelController.MAX_MESSAGES; i++)
        {
            CreatePanel(i);
        }

        m_clearAllButton.GetComponent<IconButtonController>().SetOnClickedDelegate(OnClearAll);
        m_openLogButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { m_expanded = true; });
        m_closeLogButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { m_expanded = false; });
        // Moving the close button to the last sibling index makes it draw above every other child
        // of its parent.
        m_closeLogButton.GetComponent<RectTransform>().SetSiblingIndex(m_closeLogButton.transform.parent.childCount - 1);
    }

    private void CreatePanel(int index)
    {
        m_notificationMessagePanels[index] = GameObject.Instantiate(m_prefabNotificationPanel);
        m_notificationMessagePanels[index].transform.SetParent(m_panel.transform, false);
        m_notificationMessagePanels[index].GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        m_notificationMessagePanels[index].GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        // With a bottom-left pivot, each row is shifted left by its own width and raised by its
        // height times its index, so with row height h, row 3 sits at y = 3h.
        m_notificationMessagePanels[index].GetComponent<RectTransform>().anchoredPosition = new Vector2(-m_notificationMessagePanels[index].GetComponent<RectTransform>().sizeDelta.x, m_notificationMessagePanels[index].GetComponent<RectTransform>().sizeDelta.y*index);
        
        GameObject messageButton = m_notificationMessagePanels[index].transform.Find("MainButton").gameObject;
        // The lambda captures the parameter index, so each row's button reports its own slot
        // number.
        messageButton.GetComponent<Button>().onClick.AddListener(() => { OnMessageSelected(index); });

        GameObject clearButton = m_notificationMessagePanels[index].transform.Find("CloseButton").gameObject;
        clearButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { OnMessageClear(index); });

        // Rows start hidden; Update activates the ones it needs.
        m_notificationMessagePanels[index].SetActive(false);
    }

    public void OnMessageSelected(int index)
    {
        // When collapsed, the only visible row holds the newest message, so the row index is
        // ignored and the last list entry is used. When expanded, row 0 holds
        // m_lastShownMessageIndex and each higher row holds one older message, so a last shown
        // index of 10 and row 3 give message 7.
        if (!m_expanded)
        {
            int message_index = NotificationManager.GetInstance().m_messages.Count - 1;
            NotificationManager.GetInstance().ShowLogMessageAsPopup(message_index);
        }
        else
        {
            int message_index = NotificationManager.GetInstance().m_lastShownMessageIndex - index;
            NotificationManager.GetInstance().ShowLogMessageAsPopup(message_index);
        }
    }

    public void OnMessageClear(int index)
    {
        // Uses the same row-to-message mapping as OnMessageSelected.
        if (!m_expanded)
        {
            int message_index = NotificationManager.GetInstance().m_messages.Count - 1;
			NotificationManager.GetInstance().ClearMessage(message_index);
        }
        else
        {
			int message_index = NotificationManager.GetInstance().m_lastShownMessageIndex - index;
			NotificationManager.GetInstance().ClearMessage(message_index);
        }
    }

    public void OnClearAll()
    {
		NotificationManager.GetInstance().ClearAllMessages();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_isCursorOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_isCursorOver = false;
    }

    public void Update()
    {
#pragma warning disable 0618
        if (m_isCursorOver)
        {
            // A positive wheel value scrolls up, a negative one scrolls down, and zero does
            // nothing.
            float scroll = MapEditorUIController.Instance.m_scroll;
            if (scroll > 0)
            {
                NotificationManager.GetInstance().ScrollUp();
            }
            else if (scroll < 0)
            {
                NotificationManager.GetInstance().ScrollDown();
            }
        }
#pragma warning restore 0618

        // Up to eight rows when expanded, one when collapsed.
        int max_shown_count = m_expanded ? 8 : 1;
        if (NotificationManager.GetInstance() == null)
        {
            return;
        }

        // For example, three messages give 3 rows when expanded and 1 when collapsed.
        m_shownMessageCount = Mathf.Min(NotificationManager.GetInstance().m_messages.Count, max_shown_count);

        // These building and logistics view modes hide every notification row.
        if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS || ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
        {
            m_shownMessageCount = 0;
        }

        // The background panel shows only when no row does.
        m_backgroundPanel.SetActive(m_shownMessageCount == 0);

        // The open button appears only when there is more than one message to expand into.
        m_openLogButton.SetActive(NotificationManager.GetInstance().m_messages.Count > 1 && !m_expanded);
        m_closeLogButton.SetActive(m_expanded);

        // Counts the unused slots under the current limit; expanded with 3 messages gives 8 - 3 =
        // 5, and the loop at the end hides that many rows from the top of the pool.
        int notificationPosOffset = max_shown_count - Math.Min(max_shown_count, NotificationManager.GetInstance().m_messages.Count);
        // The close button sits 6 units above the top of the stack, counting at least one row even
        // when nothing is shown.
        m_closeLogButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_closeLogButton.GetComponent<RectTransform>().anchoredPosition.x, Math.Max(1, m_shownMessageCount) * m_notificationMessagePanels[0].GetComponent<RectTransform>().sizeDelta.y + 6);
        
        // The panel's own height is 71 per shown row, with a minimum of one row.
        GetComponent<RectTransform>().sizeDelta = new Vector2(288, Math.Max(1, m_shownMessageCount) * 71);

        if (m_shownMessageCount == 0)
        {
            for (int i = 0; i < NotificationPanelController.MAX_MESSAGES; i++)
            {
                m_notificationMessagePanels[i].SetActive(false);
            }
        }
        else if (m_shownMessageCount == 1)
        {
            m_notificationMessagePanels[0].SetActive(true);
            m_notificationMessagePanels[0].GetComponent<NotificationMessagePanelController>().UpdateMessage(NotificationManager.GetInstance().m_messages[NotificationManager.GetInstance().m_messages.Count - 1]);
            // A single visible row forces the offset to 7, so the final loop hides rows 1 to 7 and
            // leaves only row 0.
            notificationPosOffset = 7;
        }
        else
        {
            int i = 0;
            // Walks from the last shown index toward the oldest message, putting the newest
            // visible message in row 0; the counter keeps rising past the limit, but only the
            // first max_shown_count messages are written.
            for (int j = NotificationManager.GetInstance().m_lastShownMessageIndex; j >= 0; j--)
            {
                if (i < max_shown_count)
                {
                    m_notificationMessagePanels[i].SetActive(true);
                    m_notificationMessagePanels[i].GetComponent<NotificationMessagePanelController>().UpdateMessage(NotificationManager.GetInstance().m_messages[j]);
                }
                i++;
            }
        }

        // Hides the last notificationPosOffset rows; an offset of 5 hides rows 3 to 7.
        for (int i = NotificationPanelController.MAX_MESSAGES - notificationPosOffset; i < NotificationPanelController.MAX_MESSAGES; i++)
        {
            m_notificationMessagePanels[i].SetActive(false);
        }

        // Only the first queued popup is shown, and sound is paused exactly while the game time
        // multiplier is zero.
        if (NotificationManager.GetInstance().m_popups.Count != 0)
        {
            NotificationMessage message = NotificationManager.GetInstance().m_popups[0];
            m_popupPanel.SetActive(true);
            m_popupPanel.GetComponent<PopupPanelController>().Set(message, null, null, null);
            GLib.SoundEngine.Instance.SetPaused(GameTimeController.Instance.TimeMultiplier == 0);
        }
        else
        {
            m_popupPanel.SetActive(false);
        }
    }
}
