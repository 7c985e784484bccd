/*
 * Runs the sandbox settings panel. Start attaches listeners that toggle the death, unlock-all and
 * free-building flags on PlayerProfile's sandbox configuration, and Update redraws each checkbox
 * from those flags every frame. The back button clears PlayerProfile.m_sandboxPanel before hiding
 * the panel. The new-game panel toggles and resets the same flags, so both panels show the same
 * values through PlayerProfile.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TitleScreenSandboxController : MonoBehaviour
{
	public GameObject m_backButton;
	public GameObject m_configurationDeathButton;
	public GameObject m_configurationAllUnlockedButton;
	public GameObject m_configurationFreeBuildingButton;

	public void Start()
	{
		m_backButton.GetComponent<Button>().onClick.AddListener(() => 
		{
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
			PlayerProfile.Instance.m_sandboxPanel = false;
			gameObject.SetActive(false);
		});
		
		// Each click inverts one flag; the icons change on the next Update, not in the handler.
		m_configurationDeathButton.GetComponentInChildren< Button >().onClick.AddListener(() => 
		{
			PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled = ! PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled;
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
		m_configurationAllUnlockedButton.GetComponentInChildren< Button >().onClick.AddListener(() => 
		{
			PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll = ! PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll;
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
		m_configurationFreeBuildingButton.GetComponentInChildren< Button >().onClick.AddListener(() => 
		{
			PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding = ! PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding;
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
	}
    public void Update()
    {
        UpdateButtons();
    }
    /// <summary>
    /// The flags are read every frame rather than on click, so changes made elsewhere, such as the
    /// new-game panel's resets, also show up here.
    /// </summary>
    private void UpdateButtons()
    {
        m_configurationDeathButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled);
        m_configurationDeathButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled);

        m_configurationAllUnlockedButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll);
        m_configurationAllUnlockedButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll);

        m_configurationFreeBuildingButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding);
        m_configurationFreeBuildingButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding);
    }
}
