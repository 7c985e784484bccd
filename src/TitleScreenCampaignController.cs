/*
 * Wires the campaign panel's back button to play a UI beep, clear the profile's campaign-panel
 * flag and hide the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleScreenCampaignController : MonoBehaviour
{
    public GameObject m_backButton;

    public void Start()
    {
        m_backButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
            PlayerProfile.Instance.m_campaingPanel = false;
            gameObject.SetActive(false);
        });
    }
}
