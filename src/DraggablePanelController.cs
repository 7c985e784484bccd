/*
 * Lets a UI panel be dragged with the left mouse button, brings it to the front when pressed, pins
 * it through an optional button, and closes it with Escape or Delete. Pointer-down records the
 * panel and mouse start positions. While the button is held, each Update adds the mouse offset to
 * the start position and clamps the result to the screen. Pointer-up ends the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggablePanelController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEventSystemHandler
{
	public GameObject m_buttonPin;

	public bool m_pinned;

	private bool m_mouseDown;

	private Vector3 m_startMousePosition;

	private Vector3 m_currentPosition;

	public bool m_ignoresEscape;

	public void Start()
	{
		if (m_buttonPin != null)
		{
			m_buttonPin.GetComponent<Button>().onClick.AddListener(delegate
			{
				m_pinned = !m_pinned;
				m_buttonPin.GetComponent<IconButtonController>().SetIcon(m_pinned ? 58 : 57);
			});
		}
	}

	public void OnPointerDown(PointerEventData pointerEventData)
	{
		// Only a left-button press starts a drag; a release of any button ends it.
		if (Input.GetMouseButton(0))
		{
			m_mouseDown = true;
			m_currentPosition = base.gameObject.transform.position;
			m_startMousePosition = Input.mousePosition;
			MoveToFront();
		}
	}

	public void MoveToFront()
	{
		// Moving the panel to the last sibling index makes Unity UI draw it above its siblings.
		GetComponent<RectTransform>().SetSiblingIndex(base.gameObject.transform.parent.childCount - 1);
	}

	public void OnPointerUp(PointerEventData pointerEventData)
	{
		m_mouseDown = false;
	}

	public void Update()
	{
		if (m_mouseDown)
		{
			Vector3 mousePosition = Input.mousePosition;
			Vector3 mouseOffset = mousePosition - m_startMousePosition;
			// The position is rebuilt from the start positions each frame, not from per-frame
			// deltas, so the panel tracks the cursor exactly until the clamp applies.
			Vector3 position = m_currentPosition + mouseOffset;
			LimitPanelPositionToScreen(position);
		}
		// Unpinned panels close on Escape, or on Delete when the map editor state is None. Panels
		// that ignore Escape never close this way, and no panel closes while a dialog is open.
		// Closing deactivates the panel rather than destroying it.
		if (!m_pinned && !m_ignoresEscape && ((Input.GetKeyDown(KeyCode.Delete) && MapEditorController.sm_instance.m_mapEditorState == MapEditorState.None) || Input.GetKeyDown(KeyCode.Escape)) && UIStateManager.GetInstance().GetState() != UIState.Dialog)
		{
			base.gameObject.SetActive(false);
		}
	}

	public void LimitPanelPositionToScreen(Vector3 position)
	{
		RectTransform rectTransform = base.gameObject.GetComponent<RectTransform>();
		// This is half the scaled width less 8 pixels. Example: width 200 at scale 1 gives 92, so
		// x is clamped to [92, Screen.width - 92].
		float halfWidth = rectTransform.rect.width * UIManager.Instance.m_currentScale / 2f - 8f;
		// The margin is negative, so subtracting it raises both vertical limits by 8 pixels.
		float verticalMargin = -8f;
		position.x = System.Math.Max(position.x, halfWidth);
		position.x = System.Math.Min(position.x, Screen.width - halfWidth);
		position.y = System.Math.Max(position.y, 104f * UIManager.Instance.m_currentScale - verticalMargin);
		position.y = System.Math.Min(position.y, Screen.height - verticalMargin + (rectTransform.sizeDelta.y - 64f - 40f) * UIManager.Instance.m_currentScale);
		base.gameObject.transform.position = position;
	}
}
