/*
 * Wires the options panel's buttons in Start. The back button plays a beep and hides the panel.
 * Each of the four notification buttons calls a PlayerProfile method, then plays the same beep;
 * the methods set all notifications to log or to the default color, or restore notification
 * settings or colors to their defaults. No state is kept here, because all settings live on
 * PlayerProfile.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TitleScreenOptionsController : MonoBehaviour
{
	public GameObject m_backButton;
	public GameObject m_buttonAllNotificationsLog;
	public GameObject m_buttonRestoreNotificationsToDefaults;
	public GameObject m_buttonAllNotificationsGray;
	public GameObject m_buttonRestoreNotificationColorsToDefaults;
	
	public void Start()
	{
		m_backButton.GetComponent<Button>().onClick.AddListener(() => 
		{
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
			gameObject.SetActive(false);
		});
		
		m_buttonAllNotificationsLog.GetComponent<Button>().onClick.AddListener(() =>
		{
			PlayerProfile.Instance.SetAllNotificationsToLog();
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
		
		m_buttonRestoreNotificationsToDefaults.GetComponent<Button>().onClick.AddListener(() =>
		{
			PlayerProfile.Instance.RestoreAllNotificationsToDefaults();
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
		
		m_buttonAllNotificationsGray.GetComponent<Button>().onClick.AddListener(() =>
		{
			PlayerProfile.Instance.SetAllNotificationsToDefaultColor();
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
		
		m_buttonRestoreNotificationColorsToDefaults.GetComponent<Button>().onClick.AddListener(() =>
		{
			PlayerProfile.Instance.RestoreAllNotificationColorsToDefaults();
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
	}
}
