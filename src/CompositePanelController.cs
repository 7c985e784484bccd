/*
 * Stacks collapsible and heading panels vertically inside one container and sizes the container to
 * fit them. AddPanel wraps each content panel in a new instance of one of the two prefabs, keeps
 * the wrappers in a list, and forces a full layout. Collapse, expand, hide and unhide find a
 * wrapper by its content panel, change it, then lay out again. Update lays out every frame, but
 * only static panels are moved directly; the others just get a requested Y. MoveUp and MoveDown
 * reorder the list, and list order is the stacking order.
 */
using UnityEngine;

public class CompositePanelController : MonoBehaviour
{
	public GameObject m_prefabCollapsiblePanel;

	public GameObject m_prefabHeadingPanel;

	private System.Collections.Generic.List<GameObject> m_collapsiblePanels;

	/// <summary>
	/// AddPanel repeats this check because it can be called on an object whose Awake has not run
	/// yet.
	/// </summary>
	private void Awake()
	{
		if (m_collapsiblePanels == null)
		{
			m_collapsiblePanels = new System.Collections.Generic.List<GameObject>();
		}
	}

	public void AddPanel(GameObject panelContent, GameObject panelButtons, string heading, bool isStatic = false, bool isHeadingPanel = false)
	{
		if (m_collapsiblePanels == null)
		{
			m_collapsiblePanels = new System.Collections.Generic.List<GameObject>();
		}
		GameObject gameObject = (isHeadingPanel ? Object.Instantiate(m_prefabHeadingPanel) : Object.Instantiate(m_prefabCollapsiblePanel));
		// The wrapper gets a back reference to this controller together with its content, buttons
		// and heading.
		gameObject.GetComponent<CollapsiblePanelController>().Init(panelContent, panelButtons, this, heading, isStatic, isHeadingPanel);
		m_collapsiblePanels.Add(gameObject);
		// Passing true snaps every visible panel to its slot at once, so the new panel does not
		// wait on m_requestedY.
		UpdatePanels(true);
	}

	/// <summary>
	/// The argument is the content panel given to AddPanel, not the wrapper; an unknown panel only
	/// logs a warning.
	/// </summary>
	public void CollapsePanel(GameObject panel)
	{
		GameObject collapsiblePanelForContentPanel = GetCollapsiblePanelForContentPanel(panel);
		if (collapsiblePanelForContentPanel != null)
		{
			collapsiblePanelForContentPanel.GetComponent<CollapsiblePanelController>().Collapse();
			UpdatePanels(false);
		}
	}

	public void ExpandPanel(GameObject panel)
	{
		GameObject collapsiblePanelForContentPanel = GetCollapsiblePanelForContentPanel(panel);
		if (collapsiblePanelForContentPanel != null)
		{
			collapsiblePanelForContentPanel.GetComponent<CollapsiblePanelController>().Expand();
			UpdatePanels(false);
		}
	}

	public void HidePanel(GameObject panel)
	{
		GameObject collapsiblePanelForContentPanel = GetCollapsiblePanelForContentPanel(panel);
		if (collapsiblePanelForContentPanel != null)
		{
			collapsiblePanelForContentPanel.GetComponent<CollapsiblePanelController>().Hide();
			UpdatePanels(false);
		}
	}

	public void UnhidePanel(GameObject panel)
	{
		GameObject collapsiblePanelForContentPanel = GetCollapsiblePanelForContentPanel(panel);
		if (collapsiblePanelForContentPanel != null)
		{
			collapsiblePanelForContentPanel.GetComponent<CollapsiblePanelController>().Unhide();
			UpdatePanels(false);
		}
	}

	private GameObject GetCollapsiblePanelForContentPanel(GameObject panel)
	{
		// This is a linear search on m_contentPanel, so if the same content was added twice, the
		// first wrapper wins.
		foreach (GameObject collapsiblePanel in m_collapsiblePanels)
		{
			if (collapsiblePanel.GetComponent<CollapsiblePanelController>().m_contentPanel == panel)
			{
				return collapsiblePanel;
			}
		}
		Debug.LogWarning("No collapsible panel for " + panel.name);
		return null;
	}

	public void Update()
	{
		UpdatePanels(false);
	}

	public void UpdatePanels(bool force)
	{
		// The first panel's heading height sets the start offset, even when that panel is hidden.
		// Example: the first panel is a heading with heading height 20, height 100 and spacing 4.
		// It lands at y 0, and the next panel starts at -104. An empty list starts at 0.
		int num = ((m_collapsiblePanels.Count != 0) ? (-m_collapsiblePanels[0].GetComponent<CollapsiblePanelController>().GetHeadingHeight()) : 0);
		foreach (GameObject collapsiblePanel in m_collapsiblePanels)
		{
			// Hidden panels take no space and keep their last position.
			if (!collapsiblePanel.GetComponent<CollapsiblePanelController>().IsHidden())
			{
				if (collapsiblePanel.GetComponent<CollapsiblePanelController>().m_isHeading)
				{
					// A heading panel moves back up by its heading height before it is placed.
					// This cancels the negative start offset for a leading heading.
					num += collapsiblePanel.GetComponent<CollapsiblePanelController>().GetHeadingHeight();
				}
				collapsiblePanel.GetComponent<CollapsiblePanelController>().m_requestedY = num;
				// Non-static panels get only m_requestedY unless force is set.
				if (force || collapsiblePanel.GetComponent<CollapsiblePanelController>().m_static)
				{
					collapsiblePanel.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, num);
				}
				num -= collapsiblePanel.GetComponent<CollapsiblePanelController>().GetHeight() + UISettings.Instance.COLLAPSIBLE_PANEL_VERTICAL_SPACING;
			}
		}
		// num is negative after the loop, so -num is the total stacked height. Example: an end
		// value of -208 with a border of 10 gives a height of 218. The width is left unchanged.
		GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, -num + UISettings.Instance.COLLAPSIBLE_PANEL_BOTTOM_BORDER);
	}

	/// <summary>
	/// The match is made on the CollapsiblePanelController component, so pass the wrapper here, not
	/// the content panel. Returns -1 when nothing matches.
	/// </summary>
	public int GetIndexOf(GameObject panel)
	{
		for (int i = 0; i < m_collapsiblePanels.Count; i++)
		{
			if (panel.GetComponent<CollapsiblePanelController>() == m_collapsiblePanels[i].GetComponent<CollapsiblePanelController>())
			{
				return i;
			}
		}
		return -1;
	}

	public void MoveUp(GameObject panel)
	{
		int indexOf = GetIndexOf(panel);
		// Index 0 is already at the top, and -1 means not found; both do nothing. No layout is
		// forced here, so the next Update picks up the new order.
		if (indexOf > 0)
		{
			Swap(m_collapsiblePanels, indexOf - 1, indexOf);
		}
	}

	public void MoveDown(GameObject panel)
	{
		int indexOf = GetIndexOf(panel);
		// Both ends are guarded: the last panel and unknown panels (-1) stay where they are.
		if (indexOf < m_collapsiblePanels.Count - 1 && indexOf >= 0)
		{
			Swap(m_collapsiblePanels, indexOf, indexOf + 1);
		}
	}

	public static void Swap<T>(System.Collections.Generic.IList<T> list, int indexA, int indexB)
	{
		T value = list[indexA];
		list[indexA] = list[indexB];
		list[indexB] = value;
	}
}
