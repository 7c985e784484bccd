/*
 * Counts how long the pointer has stayed over this UI element, so a caller can hold back a tooltip
 * until a configured delay has passed. Enter and exit events set or clear the hover flag and zero
 * the timer. Update adds frame time only while the flag is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HoverTooltipDelay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool m_pointerOver;
    private float m_pointerOverTime;

    private void Update()
    {
        if (m_pointerOver)
        {
            m_pointerOverTime += Time.deltaTime;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_pointerOver = true;
        m_pointerOverTime = 0f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_pointerOver = false;
        m_pointerOverTime = 0f;
    }

    /// <summary>
    /// Clears the hover state when disabled, so a re-enabled object starts from zero instead of a
    /// leftover count.
    /// </summary>
    private void OnDisable()
    {
        m_pointerOver = false;
        m_pointerOverTime = 0f;
    }

    /// <summary>
    /// The comparison is strict. With a delay of 0.5 and exactly 0.5 seconds counted, this still
    /// returns false until the next frame adds more time.
    /// </summary>
    public bool ShouldShowToolTip()
    {
        return m_pointerOverTime > SettingsManager.Instance.m_viewSettings.m_tooltipDelay.m_value;
    }

    public bool IsMouseOver()
    {
        return m_pointerOver;
    }
}
