/*
 * One panel in a vertical stack owned by a CompositePanelController. Init places the panel under
 * the parent and the content under the panel, and can move a button strip beside the heading. It
 * sets the static and heading flags, then expands. Start wires the move and collapse buttons to
 * the parent's MoveUp and MoveDown and to Collapse and Expand. Update eases non-static panels
 * toward m_requestedY. GetHeight reports 0 when hidden, the heading height when collapsed, or
 * heading plus content otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollapsiblePanelController : MonoBehaviour {

    public GameObject m_heading;
    public GameObject m_headingPanel;
    public GameObject m_contentPanel;
    public GameObject m_buttonsPanel;

    public GameObject m_buttonMoveUp;
    public GameObject m_buttonMoveDown;
    public GameObject m_buttonCollapse;

    private CompositePanelController m_parent;

    /// <summary>
    /// Static panels never move in Update, and SetStatic hides their move and collapse buttons.
    /// </summary>
    public bool m_static = false;
    private bool m_collapsed = false;
    private bool m_hidden = false;
    public bool m_isHeading = false;
    /// <summary>
    /// Target y position that Update eases the panel toward; nothing in this class sets it.
    /// </summary>
    public int m_requestedY;

    
    /// <summary>
    /// SetStatic runs before Start, so the button visibility is settled before Start wires the
    /// delegates.
    /// </summary>
    public void Init(GameObject panelContent, GameObject panelButtons, CompositePanelController parent, string heading, bool isStatic, bool isHeadingPanel) {
        m_contentPanel = panelContent;
        m_buttonsPanel = panelButtons;
        SetHeading(heading);
        SetParent(parent);
        SetStatic(isStatic);
        SetIsHeading(isHeadingPanel);

        transform.SetParent(parent.transform, false);

        panelContent.transform.SetParent(this.transform, false);
        // Moves the content down by half the heading height, or by half the top border for heading
        // panels. For example, a 30-unit heading gives y = -15.
        float posY = isHeadingPanel ? -UISettings.Instance.COLLAPSIBLE_PANEL_TOP_BORDER / 2 : -GetHeadingHeight() / 2;
        panelContent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, posY);

        if(panelButtons != null) {
            // Anchors the button strip at the top-left corner and offsets it by half its own size.
            panelButtons.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            panelButtons.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            panelButtons.transform.SetParent(m_heading.transform.parent, false);
            panelButtons.GetComponent<RectTransform>().anchoredPosition = new Vector2(panelButtons.GetComponent<RectTransform>().sizeDelta.x / 2, -panelButtons.GetComponent<RectTransform>().sizeDelta.y / 2);
        }
        if(m_headingPanel != null) {
            // Uses the child count of this panel's parent as the sibling index; a higher sibling
            // index draws later in Unity UI.
            m_headingPanel.GetComponent<RectTransform>().SetSiblingIndex(gameObject.transform.parent.childCount - 1);
            m_headingPanel.GetComponent<Image>().color = UISettings.Instance.THEME_COLOR_PANEL_HEADING;
        }
        // Every Init ends expanded and sized to heading plus content.
        Expand();
    }

    public void Start() {
        // Only the move-up button is null-checked, so move-down and collapse must exist whenever
        // it does.
        if(m_buttonMoveUp != null) {
            m_buttonMoveUp.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
                m_parent.MoveUp(gameObject);
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_INCREASE");
            });
            m_buttonMoveDown.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
                m_parent.MoveDown(gameObject);
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_DECREASE");
            });
            m_buttonCollapse.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
                if(!m_collapsed) {
                    Collapse();
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED");
                }
                else {
                    Expand();
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
                }
            });
        }
    }

    public void Update() {
        if (!m_static) {    //the heading should not be moved

            float currentY = GetComponent<RectTransform>().anchoredPosition.y;
            // Closes two thirds of the gap per frame, not per second, then snaps once the step is
            // below 5. For example, going from 0 to 90 steps through about 59.9, 80.0 and 86.7,
            // then snaps to 90.
            float delta = (m_requestedY - currentY) * 0.666f;

            if (Mathf.Abs(delta) < 5) {
                GetComponent<RectTransform>().anchoredPosition = new Vector3(0, m_requestedY, 0);
            }
            else {
                GetComponent<RectTransform>().anchoredPosition = new Vector3(0, currentY + delta, 0);
            }
        }
    }

    public void SetParent(CompositePanelController parent) {
        m_parent = parent;
    }

    public void SetIsHeading(bool isHeading) {
        m_isHeading = isHeading;
    }

    /// <summary>
    /// Changing this after Start does not rewire anything; it only shows or hides the three
    /// buttons.
    /// </summary>
    public void SetStatic(bool isStatic) {
        m_static = isStatic;
        if(m_buttonMoveUp != null) {
            m_buttonMoveUp.SetActive(!m_static);
        }
        if(m_buttonMoveDown != null) {
            m_buttonMoveDown.SetActive(!m_static);
        }
        if(m_buttonCollapse != null) {
            m_buttonCollapse.SetActive(!m_static);
        }

    }

    public void SetHeading(string text) {
        if (m_heading != null) {
            m_heading.GetComponent<Text>().text = text;
            UIManager.UpdateFont(m_heading);
        }
    }

    public void Collapse() {
        m_collapsed = true;
        // Shrinks the panel to heading height and deactivates the content, so only the heading
        // remains visible.
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, GetHeadingHeight());
        m_contentPanel.SetActive(false);
    }

    public void Expand() {
        m_collapsed = false;
        // The height comes from the content's current sizeDelta, so content resized while
        // collapsed is picked up here.
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, GetHeadingHeight() + m_contentPanel.GetComponent<RectTransform>().sizeDelta.y);
        m_contentPanel.SetActive(true);
    }

    public void Hide() {
        m_hidden = true;
        gameObject.SetActive(false);
    }

    public void Unhide() {
        m_hidden = false;
        gameObject.SetActive(true);
    }

    public bool IsHidden() {
        return m_hidden;
    }

    public int GetHeight() {
        // Hidden panels take no space in the stack.
        if (m_hidden) return 0;
        // When collapsed, this reads the heading panel's own height instead of GetHeadingHeight,
        // so it needs m_headingPanel to be set.
        return m_collapsed ? (int)m_headingPanel.GetComponent<RectTransform>().sizeDelta.y : GetHeadingHeight() + (int)m_contentPanel.GetComponent<RectTransform>().sizeDelta.y;
    }

    public int GetHeadingHeight() {
        // Heading panels use the fixed top border in place of a heading bar.
        if (m_isHeading) return UISettings.Instance.COLLAPSIBLE_PANEL_TOP_BORDER;
        return m_headingPanel == null ? 0 : (int)m_headingPanel.GetComponent<RectTransform>().sizeDelta.y;
    }
}
