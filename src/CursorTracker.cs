/*
 * Keeps m_isCursorOver true between the event system's pointer-enter and pointer-exit callbacks,
 * so other code can poll whether the cursor is over this element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorTracker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
{
	public bool m_isCursorOver;

	public void OnPointerEnter(PointerEventData eventData)
	{
		m_isCursorOver = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		m_isCursorOver = false;
	}
}
