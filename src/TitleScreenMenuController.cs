/*
 * Drives the title screen main menu: Start gives each button a click handler that plays a beep and
 * opens its panel, and Update handles delayed quitting and the Escape key. CloseAllPanels hides
 * the new game, load, options and workshop upload panels, but not the sandbox, campaign or credits
 * panels. When the campaign flag in PlayerProfile is set at Start, the new game screen reopens on
 * its campaign view and the flag is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Diagnostics;

public class TitleScreenMenuController : MonoBehaviour
{
    public GameObject m_newGameButton;
    public GameObject m_sandboxButton;
    public GameObject m_campaignButton;
    public GameObject m_loadButton;
    public GameObject m_optionsButton;
    public GameObject m_creditsButton;
    public GameObject m_workshopButton;
    public GameObject m_testworkshopUploadButton;
    public GameObject m_testworkshopUploadPanel;
    public GameObject m_quitButton;

    public GameObject m_newGameScreen;
    public GameObject m_sandboxScreen;
    public GameObject m_campaignScreen;
    public GameObject m_loadScreen;
    public GameObject m_optionsScreen;
    public GameObject m_creditsScreen;

    public GameObject m_hiresTexturesButton;

    /// <summary>
    /// Seconds since quit was clicked; it is only acted on while m_quitting is set.
    /// </summary>
    private float m_timeInState = 0.0f;
    private bool m_quitting = false;

    public void Awake()
    {
    }

    public void Start()
    {
        // events
        m_newGameButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            CloseAllPanels();
            m_newGameScreen.SetActive(true);
        });
        // Sandbox and campaign open without calling CloseAllPanels and set a profile flag that
        // Escape clears.
        m_sandboxButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            PlayerProfile.Instance.m_sandboxPanel = true;
            m_sandboxScreen.SetActive(true);
        });
        m_campaignButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            PlayerProfile.Instance.m_campaingPanel = true;
            m_campaignScreen.SetActive(true);
        });
        m_loadButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            CloseAllPanels();

            m_loadScreen.SetActive(true);

            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);

            // Saves are listed from the maps folder named in the game settings, under the
            // persistent data path.
            string path = Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath);

            m_loadScreen.GetComponent<SaveLoadPanelController>().Init(SaveLoadPanelController.SaveLoadPanelMode.LOAD_TITLE_SCREEN, path);
        });
        m_optionsButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            CloseAllPanels();
            m_optionsScreen.SetActive(true);
        });
        m_creditsButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            CloseAllPanels();
            m_creditsScreen.SetActive(true);
        });
        m_workshopButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            CloseAllPanels();
            PlatformManager.Instance.OpenWorkshopOverlay();
        });
        m_testworkshopUploadButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            CloseAllPanels();
            m_testworkshopUploadPanel.SetActive(true);
        });
        m_quitButton.GetComponent<Button>().onClick.AddListener(OnQuitButtonClicked);



        // If m_campaingPanel was set before this scene loaded, the campaign view of the new game
        // screen is reopened. Clearing the flag afterwards keeps a later Start from doing it
        // again.
        if (PlayerProfile.Instance.m_campaingPanel)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            CloseAllPanels();
            m_newGameScreen.SetActive(true);
            m_newGameScreen.GetComponent<TitleScreenNewGameController>().OnButtonCampaignClicked();
            PlayerProfile.Instance.m_campaingPanel = false;
        }
    }

    void CloseAllPanels()
    {
        m_newGameScreen.SetActive(false);
        m_loadScreen.SetActive(false);
        m_optionsScreen.SetActive(false);
        m_testworkshopUploadPanel.SetActive(false);
    }

    public void Update()
    {
        m_timeInState += Time.deltaTime;

        // Once quit has been clicked, Shutdown is called after more than one second, which gives
        // the flatline sound time to play. In the editor Shutdown does nothing, so this call
        // repeats on every later frame.
        if (m_quitting && m_timeInState > 1.0f)
        {
            Shutdown();
        }

        // GetKey is true on every frame Escape is held. While it is, the sandbox, campaign and
        // options panels are hidden and both profile flags are cleared.
        if (Input.GetKey(KeyCode.Escape))
        {
            m_sandboxScreen.SetActive(false);
            m_campaignScreen.SetActive(false);
            m_optionsScreen.SetActive(false);
            PlayerProfile.Instance.m_campaingPanel = false;
            PlayerProfile.Instance.m_sandboxPanel = false;
        }
    }

    void OnQuitButtonClicked()
    {
        UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_FLATLINE", 1.0f);
        m_quitting = true;
        m_timeInState = 0.0f;
    }

    /// <summary>
    /// In builds this kills the current process outright, so no further Unity shutdown code runs;
    /// in the editor it returns without doing anything.
    /// </summary>
    public static void Shutdown()
    {
        if (!Application.isEditor)
        {
            Process.GetCurrentProcess().Kill();
        }
    }
}
