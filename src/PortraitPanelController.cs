/*
 * Shows a portrait panel's extra-info icon with a given icon index, or hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortraitPanelController : MonoBehaviour
{
    public GameObject m_extraInfoIcon;

    public void SetExtraInfoIcon(int iconIndex, string locID)
    {
        m_extraInfoIcon.GetComponent<IconController>().SetIcon(iconIndex);
        m_extraInfoIcon.SetActive(true);
    }

    public void HideExtraInfoIcon()
    {
        m_extraInfoIcon.SetActive(false);
    }
}
