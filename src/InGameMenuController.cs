/*
 * Runs the in-game pause menu. Once streaming assets are ready it wires the menu buttons, opens
 * the new-map, save, load, options and achievements panels, and carries out new-map creation,
 * manual saves, autosaves and loads of the hospital state. Dialog panels are instantiated from
 * prefabs under the overlay canvas, and m_activeDialogType together with m_activeDialogPanel
 * record which one is open, so CloseActivePanel, the Return-key handler in Update and the confirm
 * callbacks know what to act on. A save captures a quarter-size screenshot and writes the game
 * XML, a preview PNG and a SaveInfo.xml metadata file, then packs them into a zip unless the name
 * ends in xml. A load runs as a per-frame state machine in Update that calls Load, which tears
 * down the current game, extracts and checks the save, rebuilds floors and managers in a fixed
 * order, and returns to the title screen on any exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using GLib;
using Ionic.Zip;
using Solrelix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// MonoBehaviour reached through the static Instance property; only the first instance to run Awake
/// is kept.
/// </summary>
public class InGameMenuController : MonoBehaviour
{
	// Singleton
	static InGameMenuController sm_instance;

	/// <summary>
	/// Root of the pause menu; CloseMenu hides it and restores the normal UI state.
	/// </summary>
	public GameObject m_panel;
	/// <summary>
	/// Kind of dialog that is currently open. CloseActivePanel uses it to decide whether to destroy
	/// or hide m_activeDialogPanel, Update uses it for the Return key, and Load passes it to
	/// LoadSavedGame to choose the directory to read from.
	/// </summary>
	public DialogType m_activeDialogType;
	/// <summary>
	/// Instantiated dialog for save, load, new map or scenario, or the scene's options panel; the
	/// confirm handlers read their text fields from this object, so it must still exist when they
	/// run.
	/// </summary>
	public GameObject m_activeDialogPanel;

	public GameObject m_overlayCanvas;

	public GameObject m_prefabNewMapPanel;
	public GameObject m_prefabSaveMapPanel;
	public GameObject m_prefabCreateScenarioPanel;

	public GameObject m_filePanel;

	public GameObject m_newMapButton;
	public GameObject m_saveButton;
	public GameObject m_createScenarioButton;
	public GameObject m_loadButton;
	public GameObject m_optionsButton;
	public GameObject m_optionsButtonClose;
	public GameObject m_optionsPanel;
	public GameObject m_saveScenarioButton;
	public GameObject m_loadScenarioButton;
	public GameObject m_achievementsButton;
	public GameObject m_achievementsPanel;
	public GameObject m_exitToMenuButton;
	public GameObject m_exitToDesktopButton;
	public GameObject m_keyboardLayoutButton;
	public GameObject m_keyboardLayoutPanel;
	public GameObject m_buttonBack;
	public GameObject m_buttonCloseOptions;
	public GameObject m_buttonAllNotificationsLog;
	public GameObject m_buttonRestoreNotificationsToDefaults;
	public GameObject m_buttonAllNotificationsGray;
	public GameObject m_buttonRestoreNotificationColorsToDefaults;
	public GameObject m_debugPanel;
	public GameObject m_buttonDebugTools;
	public GameObject m_departmentSelectionPanel;
	public GameObject m_menuButton;

	/// <summary>
	/// Set by OnNewMap so that pressing Return in Update can confirm the new-map dialog with the
	/// same controls as its OK button.
	/// </summary>
	private GameObject m_activeDialogDropdownWidth;
	private GameObject m_activeDialogDropdownHeight;
	private GameObject m_activeDialogNameTextField;
	
	/// <summary>
	/// Drives the load steps in Update: EnableLoadScreen, then Load, then DisableLoadScreen, then
	/// None, one step per frame.
	/// </summary>
	private LoadingState m_loadingState;
	/// <summary>
	/// Written by StartLoad with the chosen name; OnLoadConfirmed reads the name again from the
	/// panel's text field instead.
	/// </summary>
	private string m_mapToLoad;
	/// <summary>
	/// Set by the exit-to-menu button; the next Update tears the game down and loads the title
	/// scene.
	/// </summary>
	private bool m_exitToMenu;

	// Used to load the save dialog after a screenshot was taken (needs a frame delay)
	int m_openSaveDialogDelay;

	// Used to load the create scenario dialog after a screenshot was taken (needs a frame delay)
	int m_openCreateScenarioDialogDelay;

	/// <summary>
	/// Anchored offsets in canvas units that place the save/load and scenario dialogs on the
	/// overlay canvas.
	/// </summary>
	private static readonly Vector2 LOAD_DIALOG_POSITION = new Vector2(-236, 38);
	private static readonly Vector2 SCENARIO_DIALOG_POSITION = new Vector2(-180, 15);

	/// <summary>
	/// False until LateInit has run; until then Update returns early and does no other work.
	/// </summary>
	private bool m_initialized;
	/// <summary>
	/// Latest screenshot shared by manual save, create scenario and autosave. Each new capture
	/// destroys the previous texture first, and Save writes it as preview.png when it is non-null.
	/// </summary>
	public Texture2D m_previewTexture;
	
	public void Awake()
	{
		// Starts with no dialog open, so CloseActivePanel destroys nothing until a dialog has been
		// opened.
		m_activeDialogType = DialogType.None;

		//Setup Singleton
		if (sm_instance == null)
			sm_instance = this;
		else if (sm_instance != this)
			Destroy(gameObject);

		// Runs for every instance, including a duplicate that has just been scheduled for
		// destruction.
		UIManager.FixMacTexts();
	}

	/// <summary>
	/// Returns null until the first instance has run Awake.
	/// </summary>
	public static InGameMenuController Instance
	{
		get
		{
			return sm_instance;
		}
	}

	public void Update()
	{
		// Buttons are wired only after StreamingAssetManager reports ready. Until then, nothing
		// below runs: no loading steps, Return-key handling or debug-button update.
		if (!m_initialized)
		{
			if (StreamingAssetManager.GetInstance() != null && StreamingAssetManager.GetInstance().IsReady())
			{
				LateInit();
				m_initialized = true;
			}
			else
			{
				return;
			}
		}

		// Destroy runs before the scene switch so the managers are reset while their objects still
		// exist.
		if (m_exitToMenu)
		{
			Destroy();
			SceneManager.LoadScene("title_screen");
		}

		// Counts down the one-frame delay set by OnSaveClicked. With the value 1, the first Update
		// after the screenshot reaches 0 and opens the save dialog on the maps folder under
		// persistentDataPath.
		if (m_openSaveDialogDelay > 0)
		{
			m_openSaveDialogDelay--;
			if (m_openSaveDialogDelay <= 0)
			{
				CloseActivePanel();
				OnSave(Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath));
				m_activeDialogType = DialogType.Save;
			}
		}

		// Same one-frame countdown for OnCreateScenarioClicked. The type is set to CreateScenario
		// afterwards, replacing the SaveScenario value that CreateScenario assigns, so
		// CloseActivePanel will destroy this panel.
		if (m_openCreateScenarioDialogDelay > 0)
		{
			m_openCreateScenarioDialogDelay--;
			if (m_openCreateScenarioDialogDelay <= 0)
			{
				CloseActivePanel();
				CreateScenario();
				m_activeDialogType = DialogType.CreateScenario;
			}
		}

		// Spreads a load over separate frames: one frame picks a loading tip, the next runs the
		// blocking OnLoadConfirmed, and a later one hides the loading screen. At least one frame
		// therefore passes between showing the tip and starting the load.
		switch (m_loadingState)
		{
			case LoadingState.None:
				break;
			case LoadingState.EnableLoadScreen:
				LoadingTipController.Instance.ChooseLoadingTip();
			    m_loadingState = LoadingState.Load;
				break;
		    case LoadingState.Load:
		        // The state advances before OnLoadConfirmed runs, so the next frame always
		        // finishes the loading screen; Load catches its own exceptions and does not leave
		        // the machine stuck on Load.
		        m_loadingState = LoadingState.DisableLoadScreen;
		        OnLoadConfirmed(m_activeDialogPanel);
		        break;
            case LoadingState.DisableLoadScreen:
                LoadingTipController.Instance.LoadingFinished();
                m_loadingState = LoadingState.None;
                break;
            default:
				// Any LoadingState value not listed here throws and stops the rest of this Update.
				throw new ArgumentOutOfRangeException();
		}

		// Return confirms only the new-map, save and load dialogs, and only while the UI state is
		// Dialog; Options, CreateScenario and the other types ignore it.
		if ((UIStateManager.GetInstance().GetState() == UIState.Dialog) && Input.GetKeyUp(KeyCode.Return))
		{
			switch (m_activeDialogType)
			{
				case DialogType.New:
					OnNewMapConfirmed(m_activeDialogPanel, m_activeDialogDropdownWidth, m_activeDialogDropdownHeight,
						m_activeDialogNameTextField);
					break;
				case DialogType.Save:
				case DialogType.SaveScenario:
					OnSaveConfirmed(m_activeDialogPanel);
					break;
				case DialogType.Load:
				case DialogType.LoadDevScenario:
					StartLoadChecked();
					break;
			}
		}

		// Debug tools button follows the global debug flag on every frame, so it can appear or
		// vanish while the menu is open.
		m_buttonDebugTools.SetActive(DebugControllerEngine.m_debugToolsEnabled);
	}

	/// <summary>
	/// Returns to the pause-menu dialog type and closes both the options panel and the file panel
	/// without destroying either.
	/// </summary>
	private void CloseOptions()
	{
		m_activeDialogPanel = null;
		m_activeDialogType = DialogType.PauseMenu;

		UIStateManager.GetInstance().SetState(UIState.Normal);
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
		
		m_optionsPanel.SetActive(false);
		m_filePanel.SetActive(false);
	}

	/// <summary>
	/// Called exactly once from Update after the streaming assets are ready. AddListener adds
	/// handlers, so calling this again would fire each button's handler twice per click.
	/// </summary>
	public void LateInit()
	{
		// The file panel is hidden once the new-map dialog has been created.
		m_newMapButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			OnNewMap();
			m_filePanel.SetActive(false);
		});
		// The save and create-scenario buttons start coroutines because the screenshot must wait
		// for the end of the frame before the dialog opens.
		m_saveButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			StartCoroutine(OnSaveClicked());
		});
		
		m_createScenarioButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			StartCoroutine(OnCreateScenarioClicked());
		});

		// Saving a scenario has no direct button here; scenario saves go through the
		// create-scenario flow.
		m_saveScenarioButton.SetActive(false);

		// Saved maps are listed from the maps folder under persistentDataPath. The dialog type is
		// set after OnLoad so LoadSavedGame later reads from the same folder.
		m_loadButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			CloseActivePanel();
			OnLoad(Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath));
			m_activeDialogType = DialogType.Load;
		});
		
		// Scenarios are listed from the scenarios folder under streamingAssetsPath, and the
		// LoadDevScenario type makes LoadSavedGame read from that folder as well.
		m_loadScenarioButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			CloseActivePanel();
			OnLoad(Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_scenariosPath));
			m_activeDialogType = DialogType.LoadDevScenario;
		});
		
		m_optionsButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			CloseActivePanel();
			OpenOptions();
		});

		// Only raises the flag; the teardown and the title-scene switch happen in the next Update.
		m_exitToMenuButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			UISoundManager.sm_instance.StopIngameMusic();
			LoadingTipController.Instance.BackToMenu();
			m_exitToMenu = true;
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
		});
		m_exitToDesktopButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			TitleScreenMenuController.Shutdown();
		});

		// Back and close-options both close the whole menu, not just the options panel.
		m_buttonBack.GetComponent<Button>().onClick.AddListener(CloseMenu);
		m_buttonCloseOptions.GetComponent<Button>().onClick.AddListener(CloseMenu);

		m_keyboardLayoutButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			m_keyboardLayoutPanel.SetActive(true);
			// The last sibling index makes the panel draw after its siblings, so it appears on top
			// of them.
			m_keyboardLayoutPanel.GetComponent<RectTransform>().SetSiblingIndex(m_keyboardLayoutPanel.transform.parent.childCount - 1); // move it to front
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
		});

        m_achievementsButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            CloseActivePanel();
            m_achievementsPanel.SetActive(true);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
        });

        m_buttonAllNotificationsLog.GetComponent<Button>().onClick.AddListener(() =>
        {
            PlayerProfile.Instance.SetAllNotificationsToLog();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
        m_buttonRestoreNotificationsToDefaults.GetComponent<Button>().onClick.AddListener(() =>
        {
            PlayerProfile.Instance.RestoreAllNotificationsToDefaults();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });

        m_buttonAllNotificationsGray.GetComponent<Button>().onClick.AddListener(() =>
        {
            PlayerProfile.Instance.SetAllNotificationsToDefaultColor();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
        m_buttonRestoreNotificationColorsToDefaults.GetComponent<Button>().onClick.AddListener(() =>
        {
            PlayerProfile.Instance.RestoreAllNotificationColorsToDefaults();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });

        // The menu is closed before the debug panel is shown, which returns the UI state to
        // Normal.
        m_buttonDebugTools.GetComponent<Button>().onClick.AddListener(() =>
        {
            CloseMenu();
            m_debugPanel.SetActive(true);
        });
    }

	/// <summary>
	/// Destroys the instantiated load, save or create-scenario dialogs at once, so a new panel
	/// created in the same frame does not overlap them. The options panel is a scene object and is
	/// only hidden. It always hides the keyboard-layout and achievements panels, but leaves
	/// m_activeDialogType and m_activeDialogPanel for the caller to reset.
	/// </summary>
	public void CloseActivePanel()
	{
		if ((m_activeDialogType == DialogType.Load) || (m_activeDialogType == DialogType.LoadScenario) || (m_activeDialogType == DialogType.LoadDevScenario))
		{
			DestroyImmediate(m_activeDialogPanel);
		}
		else if (m_activeDialogType == DialogType.Save || (m_activeDialogType == DialogType.SaveScenario))
		{
			DestroyImmediate(m_activeDialogPanel);
		}
		else if (m_activeDialogType == DialogType.CreateScenario)
		{
			DestroyImmediate(m_activeDialogPanel);
		}
		else if (m_activeDialogType == DialogType.Options)
		{
			m_optionsPanel.SetActive(false);
		}
		m_keyboardLayoutPanel.SetActive(false);
        m_achievementsPanel.SetActive(false);
    }

    /// <summary>
    /// Reuses the scene's options panel instead of instantiating one; the close buttons of the save
    /// and load dialogs call this to go back to options.
    /// </summary>
    public void OpenOptions()
	{
		UIStateManager.GetInstance().SetState(UIState.Dialog);
		m_optionsPanel.SetActive(true);
		m_activeDialogPanel = m_optionsPanel;
		m_activeDialogType = DialogType.Options;
		m_keyboardLayoutPanel.SetActive(false);
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
	}

	/// <summary>
	/// Hides all canvases and waits for the end of the frame so the screenshot shows the hospital
	/// without UI. It then shrinks the image to a quarter in each dimension, for example 1920x1080
	/// to 480x270, shows the UI again and leaves opening the dialog to Update one frame later.
	/// </summary>
	IEnumerator OnSaveClicked()
	{
		UIManager.Instance.SetCanvasesHidden(true);
		yield return new WaitForEndOfFrame();

		if (m_previewTexture != null)
		{
			DestroyImmediate(m_previewTexture);
		}
		m_previewTexture = ScreenCapture.CaptureScreenshotAsTexture();
		TextureScale.Bilinear(m_previewTexture, m_previewTexture.width / 4, m_previewTexture.height / 4);
		
		UIManager.Instance.SetCanvasesHidden(false);
		m_openSaveDialogDelay = 1;
	}

	/// <summary>
	/// Same screenshot steps as OnSaveClicked, but Update opens the create-scenario dialog
	/// afterwards.
	/// </summary>
	IEnumerator OnCreateScenarioClicked()
	{
		UIManager.Instance.SetCanvasesHidden(true);
		yield return new WaitForEndOfFrame();

		if (m_previewTexture != null)
		{
			DestroyImmediate(m_previewTexture);
		}
		m_previewTexture = ScreenCapture.CaptureScreenshotAsTexture();
		TextureScale.Bilinear(m_previewTexture, m_previewTexture.width / 4, m_previewTexture.height / 4);
		
		UIManager.Instance.SetCanvasesHidden(false);
		m_openCreateScenarioDialogDelay = 1;
	}

	/// <summary>
	/// Places the create-scenario prefab on the overlay canvas at SCENARIO_DIALOG_POSITION; the
	/// SaveScenario type set here is replaced with CreateScenario by the caller in Update.
	/// </summary>
	public void CreateScenario()
	{
		UIStateManager.GetInstance().SetState(UIState.Dialog);

		// instantiate a create scenario panel and set parent correctly
		m_activeDialogPanel = Instantiate(m_prefabCreateScenarioPanel);
		m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
		m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = SCENARIO_DIALOG_POSITION;
		m_activeDialogType = DialogType.SaveScenario;
	}

	/// <summary>
	/// Closes any open dialog and the pause menu, returns the UI to the Normal state, switches the
	/// sound back to the game and resets the menu button icon.
	/// </summary>
	private void CloseMenu()
	{
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
		CloseActivePanel();
		m_activeDialogType = DialogType.None;
		m_activeDialogPanel = null;
		m_panel.SetActive(false);
		UIStateManager.GetInstance().SetState(UIState.Normal);
		MainPanelController.sm_instance.SwitchSoundBackToGame();
		m_menuButton.GetComponent<IconButtonController>().SetIcon((int)GameIcons.Ids.UIMENU);
	}

	/// <summary>
	/// Builds the new-map dialog. Its child objects are looked up by name, so a prefab without
	/// ButtonOk, ButtonCancel, DropdownWidth, DropdownHeight or NameLimitedTextField throws when
	/// .gameObject is read on the null result.
	/// </summary>
	private void OnNewMap()
	{
		// instantiate a new map panel and set parent correctly
		m_activeDialogPanel = Instantiate(m_prefabNewMapPanel);
		m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
		m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		m_menuButton.GetComponent<IconButtonController>().SetIcon((int)GameIcons.Ids.UIMENU);

		GameObject buttonOkObject = m_activeDialogPanel.transform.Find("ButtonOk").gameObject;
		GameObject buttonCancelObject = m_activeDialogPanel.transform.Find("ButtonCancel").gameObject;
		m_activeDialogDropdownWidth = m_activeDialogPanel.transform.Find("DropdownWidth").gameObject;
		m_activeDialogDropdownHeight = m_activeDialogPanel.transform.Find("DropdownHeight").gameObject;
		m_activeDialogNameTextField = m_activeDialogPanel.transform.Find("NameLimitedTextField").gameObject;

		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);

		UIStateManager.GetInstance().SetState(UIState.Dialog);
		m_activeDialogType = DialogType.New;

		// The handler reads the fields when clicked, not when created, so it acts on whichever
		// controls OnNewMap stored last.
		buttonOkObject.GetComponent<Button>().onClick.AddListener(() =>
		{
			OnNewMapConfirmed(m_activeDialogPanel, m_activeDialogDropdownWidth, m_activeDialogDropdownHeight, m_activeDialogNameTextField);
		});

		// Cancel leaves the file panel hidden and does not reopen options.
		buttonCancelObject.GetComponent<Button>().onClick.AddListener(() =>
		{
			UIStateManager.GetInstance().SetState(UIState.Normal);
			m_activeDialogType = DialogType.None;
			Destroy(m_activeDialogPanel);
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
		});
	}

	/// <summary>
	/// Resets the UI, notification, sound, time, insurance, procedure, ambulance and lab managers,
	/// clears the map, and then builds a one-floor hospital. Its size is parsed from the dropdown
	/// labels: a width label of "64" and a height label of "48" give a 64x48 floor, and a label
	/// that is not an integer makes int.Parse throw.
	/// </summary>
	private void OnNewMapConfirmed(GameObject newMapPanel, GameObject dropdownWidthObject, GameObject dropdownHeightObject, GameObject nameInputField)
	{
		UIStateManager.GetInstance().SetState(UIState.Normal);
		m_activeDialogType = DialogType.None;
		MapEditorUIController.Instance.CloseAllDraggablePanels();
		MapEditorUIController.Instance.Reset();
		NotificationManager.GetInstance().Reset();
		SoundEngine.Instance.Reset();

		Dropdown dropdownWidth   = dropdownWidthObject.GetComponent<Dropdown>();
		Dropdown dropdownHeight  = dropdownHeightObject.GetComponent<Dropdown>();
		
		DayTime.Instance.Reset();
		InsuranceManager.Instance.Reset();
		
		Debug.Log("OnNewMapConfirmed " + dropdownWidth.options[dropdownWidth.value] + ", " + dropdownHeight.options[dropdownHeight.value]);
		
		ProcedureManager.GetInstance().Reset();

		AmbulanceManager.Instance.Reset();
		LabProcedureManager.Instance.Reset();
		MapEditorController.sm_instance.Destroy();
		Hospital.Instance.Reset();
		// The name is set after Hospital.Reset, so the reset does not clear it.
		Hospital.Instance.m_state.m_hospitalName = nameInputField.GetComponent<InputField>().text;
		MapEditorController.sm_instance.SetFloor(new Floor(new Vector2i(int.Parse(dropdownWidth.options[dropdownWidth.value].text), int.Parse(dropdownHeight.options[dropdownHeight.value].text)), 0));
		// The floor is created and filled before MapScriptInterface and Hospital.CreateNew run, so
		// those see the new floor.
		Hospital.Instance.GetCurrentFloor().CreateNew();
		MapScriptInterface.InitInstance();
		Hospital.Instance.CreateNew();
		IsometricCameraUtils.SetSize(Hospital.Instance.m_floors[0].m_size);

		MapEditorController.sm_instance.AddRoof();

		// Centres the camera on half the floor size, on the floor's own index.
		CameraController.sm_instance.ForceTo(Hospital.Instance.GetCurrentFloor().Size / 2, Hospital.Instance.GetCurrentFloor().m_floorIndex);

        BookmarkedCharacterManager.Instance.Reset();
		m_departmentSelectionPanel.GetComponent<SelectDepartmentIconPanelController>().CreateButtons();
		MapEditorUIController.Instance.UpdateRoomButtons();
		
		HospitalManagementPanelController.Instance.UpdateDepartments();
		HospitalManagementPanelController.Instance.UpdateInsurance();
		
		MapEditorController.sm_instance.CreateSounds();
		
		// The dialog is destroyed only after the new map has been built.
		Destroy(newMapPanel);

		m_filePanel.SetActive(false);
	}

	/// <summary>
	/// Opens the shared save/load prefab in SAVE mode, lists the files in path and shows the last
	/// screenshot as its preview. OK and Return both go to OnSaveConfirmed, and Close goes back to
	/// options.
	/// </summary>
	private void OnSave(string path)
	{
		UIStateManager.GetInstance().SetState(UIState.Dialog);
		m_menuButton.GetComponent<IconButtonController>().SetIcon((int)GameIcons.Ids.UIMENU);

		// instantiate a savemap panel and set parent correctly
		m_activeDialogPanel = Instantiate(m_prefabSaveMapPanel);

		// fill the file list
		m_activeDialogPanel.GetComponentInChildren<FileList>().FillFileList(path, false, false);

		m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
		m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = LOAD_DIALOG_POSITION;

		GameObject buttonOkObject = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_buttonConfirm;
		GameObject buttonDeleteObject = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_buttonDelete;
		GameObject buttonClose = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_buttonClose;
		GameObject titleText = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_textTitle;

		// The cloud-save toggle appears only when the platform handles cloud saves in game. Each
		// click flips m_cloudSave and shows whichever of the two checkbox icons matches it.
		if (PlatformManager.Instance.CloudSavesHandledInGame())
		{
			m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoCloudSave.SetActive(true);
			Button cloudSaveButton = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoCloudSave.GetComponentInChildren<Button>();
			cloudSaveButton.onClick.AddListener(() =>
			{
				m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_cloudSave = !m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_cloudSave;
				m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoCloudSave.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_cloudSave);
				m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoCloudSave.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_cloudSave);
			});
		}
		else
		{
			m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoCloudSave.SetActive(false);
		}
		// Brings both icons in line with the panel's starting m_cloudSave value, whether or not
		// the toggle is visible.
		m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoCloudSave.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_cloudSave);
		m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoCloudSave.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_cloudSave);

		m_activeDialogPanel.GetComponent<SaveLoadPanelController>().Init(SaveLoadPanelController.SaveLoadPanelMode.SAVE, path);
		// Fills the first RawImage found in the panel's children, and may assign null when no
		// screenshot has been taken.
		m_activeDialogPanel.GetComponentInChildren<RawImage>().texture = m_previewTexture;

		buttonDeleteObject.SetActive(false);
		titleText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_SAVE_MAP");
		buttonOkObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_SAVE_MAP");

		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);

		buttonOkObject.GetComponent<Button>().onClick.AddListener(() =>
		{
			OnSaveConfirmed(m_activeDialogPanel);
		});

		buttonClose.GetComponent<Button>().onClick.AddListener(() =>
		{
			UIStateManager.GetInstance().SetState(UIState.Normal);
			m_activeDialogType = DialogType.None;
			Destroy(m_activeDialogPanel);
			m_filePanel.SetActive(true);
			OpenOptions();
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
		});
	}

	/// <summary>
	/// Saves under the text typed in the panel: the Save type writes to the maps folder under
	/// persistentDataPath, and any other type writes to the scenarios folder under
	/// streamingAssetsPath. A cloud save happens only if the platform handles cloud saves and the
	/// panel's toggle is on. The saveMapPanel argument is not read; the active panel is.
	/// </summary>
	private void OnSaveConfirmed(GameObject saveMapPanel)
	{
		UIStateManager.GetInstance().SetState(UIState.Normal);

		GameObject limitedTextField = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_limitedTextField;
		string textString = limitedTextField.GetComponent<InputField>().text;
		string saveMapPath = (m_activeDialogType == DialogType.Save) ? Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath) : Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_scenariosPath);
		Save(saveMapPath, textString, (PlatformManager.Instance.CloudSavesHandledInGame() && m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_cloudSave));
		
		// Called while m_activeDialogType still holds Save or SaveScenario, so CloseActivePanel
		// destroys the panel before the type is cleared.
		CloseActivePanel();
		m_activeDialogType = DialogType.None;
		m_filePanel.SetActive(false);
	}

	/// <param name="directory">Absolute path</param>
	/// <param name="saveFileName">Absolute path if <paramref name="directory"/> is empty</param>
	public void Save(string directory, string saveFileName, bool cloudSave)
	{
		// Mark the one-time pop-ups as already shown in the saved state
		Hospital.Instance.m_state.m_nurseWarningPopUpShowed = true;
		// Set before the GameSave is built, so every file written here carries both flags as true
		// and Load skips their one-time pop-ups for it.
		Hospital.Instance.m_state.m_internalMedicinePopUpShowed = true;

		// Hospital state is captured here, before any file is touched.
		GameSave save = new GameSave(Hospital.Instance);

		// Names ending in "xml" are written as plain XML and names ending in "zip" are kept as
		// they are; any other name gets ".zip" added, so "MyHospital" becomes "MyHospital.zip".
		string saveFileNameWithExtension = saveFileName;
		if (!saveFileNameWithExtension.EndsWith("xml") && !saveFileNameWithExtension.EndsWith("zip"))
		{
			saveFileNameWithExtension = saveFileNameWithExtension + ".zip";
		}
		string saveMapFilePath = Path.Combine(directory, saveFileNameWithExtension);
		string saveMapPreviewPath = Path.Combine(directory, "preview.png");

		if (m_previewTexture != null)
		{
			var bytes = m_previewTexture.EncodeToPNG();
			File.WriteAllBytes(saveMapPreviewPath, bytes);
		}
		
		// The metadata is written to a fixed SaveInfo.xml in the target directory, and the zip
		// branch packs it into the archive.
		string gameSaveMetadataXMLPath = Path.Combine(directory, "SaveInfo.xml");
		GameSaveMetadata gameSaveMetadata = CreateMapMetadata(cloudSave);
		SaveMetadata(gameSaveMetadata, gameSaveMetadataXMLPath);
		
		// Zip branch: the game XML is written next to the archive under the same name with .xml,
		// for example "MyHospital.zip" becomes "MyHospital.xml". The XML, preview and metadata are
		// added at the archive root, and the three loose files are deleted once the zip has been
		// saved.
		if (saveMapFilePath.EndsWith("zip"))
		{
			string saveMapXMLPath = saveMapFilePath.EndsWith(".zip") ? saveMapFilePath.Replace(".zip", ".xml") : saveMapFilePath + ".xml";

			// When cloud saving is available but switched off for this save, the platform is told
			// to abandon the cloud copy of this name before the file is rewritten.
			if (PlatformManager.Instance.CloudSavesHandledInGame() && !cloudSave)
			{
				PlatformManager.Instance.AbandonCloudSave(saveFileNameWithExtension);
			}
			
			using (ZipFile fileZ = new ZipFile())
			{
				save.Save(saveMapXMLPath);
				fileZ.AddFile(saveMapXMLPath, string.Empty);
				if (m_previewTexture != null)
				{
					fileZ.AddFile(saveMapPreviewPath, string.Empty);
				}
				fileZ.AddFile(gameSaveMetadataXMLPath, string.Empty);
				fileZ.Save(saveMapFilePath);
				File.Delete(saveMapXMLPath);
				File.Delete(saveMapPreviewPath);
				File.Delete(gameSaveMetadataXMLPath);
			}
			
			// The cloud copy is updated only after the zip file exists on disk.
			if (PlatformManager.Instance.CloudSavesHandledInGame() && cloudSave)
			{
				PlatformManager.Instance.UpdateCloudSave(saveFileNameWithExtension);
			}
		}
		else
		{
			save.Save(saveMapFilePath);
		}
		Debug.Log("Saved game: " + saveFileNameWithExtension);
	}

	/// <summary>
	/// Serializes the metadata as UTF-8 into a file that is overwritten each time. The empty
	/// namespace mapping keeps the default xsi/xsd namespace declarations off the root element. Any
	/// exception is logged, and false is returned instead of being thrown.
	/// </summary>
	private bool SaveMetadata(GameSaveMetadata gameSaveMetadata, string gameSaveMetadataXMLPath)
	{
		// save meta data as well
		try
		{
			var encoding = System.Text.Encoding.GetEncoding("UTF-8");
			using (StreamWriter file = new StreamWriter(gameSaveMetadataXMLPath, false, encoding))
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.OmitXmlDeclaration = true;
				settings.ConformanceLevel = ConformanceLevel.Fragment;

				using (XmlWriter writer = XmlWriter.Create(file, settings))
				{
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
					ns.Add("", "");

					XmlSerializer serializer = new XmlSerializer(typeof(GameSaveMetadata));
					serializer.Serialize(file, gameSaveMetadata, ns);
				}
			}

			return true;
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}
		return false;

	}

	// Starts the autosave coroutine on the instance.
	public void AutoSave()
	{
		// Runs as a coroutine because the screenshot needs the end-of-frame wait.
		StartCoroutine(AutoSaveInternal());
	}

	/// <summary>
	/// Writes an autosave zip to the maps folder under the current day and hour name. The hospital
	/// state is captured before the end-of-frame wait, and the notification is posted before any
	/// file is written. Unlike a manual save, the canvases are not hidden for the screenshot, and
	/// cloud saving is always off.
	/// </summary>
	IEnumerator AutoSaveInternal()
	{
		UIStateManager.GetInstance().SetState(UIState.Normal);
		GameSave save = new GameSave(Hospital.Instance);
		string saveDirectory = Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath);
		// The maps directory is created if needed before any file is written into it.
		if (!File.Exists(saveDirectory))
		{
			Directory.CreateDirectory(saveDirectory);
		}
		string saveFile = GetAutosaveFilename();

		NotificationManager.GetInstance().AddMessage(null, "NOTIF_AUTOSAVE_CREATED", saveFile, string.Empty, string.Empty, 0, 0, 0, 0, null, string.Empty);
		
		string saveMapFilePath = Path.Combine(saveDirectory, saveFile);
		// The XML is written next to the zip under the same name, for example "autosave_H14.zip"
		// becomes "autosave_H14.xml", and is deleted after packing.
		string saveMapZipXMLPath = saveMapFilePath.Replace(".zip", ".xml");
		string saveMapPreviewPath = Path.Combine(saveDirectory, "preview.png");

		// The previous preview is destroyed before the wait, so m_previewTexture refers to a
		// destroyed texture until the new capture replaces it.
		if (sm_instance.m_previewTexture != null)
		{
			DestroyImmediate(sm_instance.m_previewTexture);
		}
		yield return new WaitForEndOfFrame();
		sm_instance.m_previewTexture = ScreenCapture.CaptureScreenshotAsTexture();
		// Scales to a quarter of the screen size in each dimension, as manual saves do.
		TextureScale.Bilinear(sm_instance.m_previewTexture, sm_instance.m_previewTexture.width / 4, sm_instance.m_previewTexture.height / 4);
		
		if (sm_instance.m_previewTexture != null)
		{
			var bytes = sm_instance.m_previewTexture.EncodeToPNG();
			File.WriteAllBytes(saveMapPreviewPath, bytes);
		}

		string gameSaveMetadataXMLPath = Path.Combine(saveDirectory, "SaveInfo.xml");
		GameSaveMetadata gameSaveMetadata = CreateMapMetadata(false);
		SaveMetadata(gameSaveMetadata, gameSaveMetadataXMLPath);

		using (ZipFile fileZ = new ZipFile())
		{
			save.Save(saveMapZipXMLPath);
			fileZ.AddFile(saveMapZipXMLPath, string.Empty);
			if (sm_instance.m_previewTexture != null)
			{
				fileZ.AddFile(saveMapPreviewPath, string.Empty);
			}
			fileZ.AddFile(gameSaveMetadataXMLPath, string.Empty);
			fileZ.Save(saveMapFilePath);
			File.Delete(saveMapZipXMLPath);
			File.Delete(saveMapPreviewPath);
			File.Delete(gameSaveMetadataXMLPath);
		}
		Debug.LogWarning("Autosaved: " + saveMapFilePath);
	}

	/// <summary>
	/// Gathers the database IDs of the installed addons (none if the addon entry list is null), the
	/// current day, the hour, the budget balance, the cloud flag and the three scenario switches
	/// from the hospital configuration.
	/// </summary>
	private GameSaveMetadata CreateMapMetadata(bool cloudSave)
	{
		List<string> installedAddons = new List<string>();
		if (Database.Instance.GetEntries<global::GameDBAddon>() != null)
		{
			foreach (var addOn in Database.Instance.GetEntries<global::GameDBAddon>())
			{
				installedAddons.Add(addOn.DatabaseID.ToString());
			}
		}

		GameSaveMetadata gameSaveMetadata = new GameSaveMetadata
		{
			InstalledAddons = installedAddons,
			TimeDay = DayTime.Instance.GetDay(),
			TimeHour = DayTime.Instance.GetDayTimeHours(),
			BudgetBalance = Hospital.Instance.m_state.m_budget.m_currentBalance,

			CloudSaveEnabled = cloudSave,

			// Meta data used for scenarios
			HospitalConfiguration = new HospitalConfiguration()
			{
				m_deathEnabled = Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled,
				m_freeBuilding = Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding,
				m_unlockAll = Hospital.Instance.m_state.m_hospitalConfiguration.m_unlockAll
			},
		};

		return gameSaveMetadata;
	}

	/// <summary>
	/// Opens the shared save/load prefab in LOAD mode, listing the files in path. The OK button and
	/// Return go through StartLoadChecked, and the file list calls StartLoad directly. Close goes
	/// back to options.
	/// </summary>
	private void OnLoad(string path)
	{
		UIStateManager.GetInstance().SetState(UIState.Dialog);
		m_menuButton.GetComponent<IconButtonController>().SetIcon((int)GameIcons.Ids.UIMENU);

		// instantiate a savemap panel and set parent correctly
		m_activeDialogPanel = Instantiate(m_prefabSaveMapPanel);

		// fill the file list
		m_activeDialogPanel.GetComponentInChildren<FileList>().FillFileList(path, false, false);

		m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
		m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = LOAD_DIALOG_POSITION;

		GameObject buttonOkObject = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_buttonConfirm;
		GameObject buttonDeleteObject = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_buttonDelete;
		GameObject buttonClose = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_buttonClose;

		m_activeDialogPanel.GetComponent<SaveLoadPanelController>().Init(SaveLoadPanelController.SaveLoadPanelMode.LOAD, path);
		buttonDeleteObject.SetActive(false);

		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);

		// Lets the file list start a load itself by calling StartLoad with its own allowLoad
		// value.
		m_activeDialogPanel.GetComponentInChildren<FileList>().SetFileListDelegate(StartLoad);
		
		buttonOkObject.GetComponent<Button>().onClick.AddListener(StartLoadChecked);

		buttonClose.GetComponent<Button>().onClick.AddListener(() =>
		{
			UIStateManager.GetInstance().SetState(UIState.Normal);
			m_activeDialogType = DialogType.None;
			Destroy(m_activeDialogPanel);
			m_filePanel.SetActive(true);
			OpenOptions();
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
		});
	}

	/// <summary>
	/// When the panel asks for a test first (m_testSave), OK only runs CheckSave on the typed name
	/// and clears the flag if it succeeds. The next OK or Return then starts the actual load.
	/// </summary>
	private void StartLoadChecked()
	{
		SaveLoadPanelController panelController = m_activeDialogPanel.GetComponent<SaveLoadPanelController>();
		if (panelController.m_testSave)
		{
			string textString = panelController.m_limitedTextField.GetComponent<InputField>().text;
			if (panelController.CheckSave(textString))
			{
				panelController.m_testSave = false;
			}
		}
		else
		{
			StartLoad(true);
		}
	}

	/// <summary>
	/// Does nothing when allowLoad is false. Otherwise it checks the save if the panel asks for it,
	/// or stores the name and sets the state machine so Update starts the loading screen on the
	/// next frame.
	/// </summary>
	private void StartLoad(bool allowLoad)
	{
		if (allowLoad)
		{
			string textString = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_limitedTextField.GetComponentInChildren<InputField>().text;
			if (m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_testSave)
			{
				m_activeDialogPanel.GetComponent<SaveLoadPanelController>().CheckSave(textString);
			}
			else
			{
				m_mapToLoad = textString;
				m_loadingState = LoadingState.EnableLoadScreen;
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
			}
		}
	}

	/// <summary>
	/// Clearing m_currentLevel marks this as a load from the menu, which Load uses for the editor
	/// game speed, the hospital configuration and the one-time pop-ups. The panel is closed before
	/// Load, but m_activeDialogType still holds the Load type, and Load passes it to LoadSavedGame
	/// to pick the source folder.
	/// </summary>
	private void OnLoadConfirmed(GameObject loadMapPanel)
	{
		MapEditorUIController.Instance.CloseAllDraggablePanels();
	    string textString = m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_limitedTextField.GetComponentInChildren<InputField>().text;
		PlayerProfile.Instance.m_currentLevel = null;
		CloseActivePanel();
		Load(textString);
		m_filePanel.SetActive(false);
		UISoundManager.sm_instance.StopTitleMusic();
	}

	/// <summary>
	/// An empty or null name returns before anything is torn down. Otherwise the current game is
	/// destroyed and rebuilt from the save. Floor 0 sets up the global managers and the camera, and
	/// the other floors are added without roofs. Any exception sends the game back to the title
	/// screen.
	/// </summary>
	public void Load(string loadFileName, string addonFolder = "")
	{
		if (string.IsNullOrEmpty(loadFileName))
		{
			return;
		}

		Destroy();
		try
		{
			// LoadSavedGame returns null for dialog types other than the three load types, and the
			// next line then throws into the catch below.
			GameSave gameSave = LoadSavedGame(loadFileName, m_activeDialogType, addonFolder);

			int floorIndex = 0;
			int newFloorIndex = 0;
			foreach(FloorPersistentData floorPersistentData in gameSave.GetFloorPersistentData())
			{
				// Floors are numbered in file order, starting at 0.
				Floor floor = new Floor(floorPersistentData.m_mapPersistentData.m_size, floorIndex);
				floor.Load(floorPersistentData.m_mapPersistentData, floorPersistentData.m_entityList);

				// Configure the floor dependent stuff
				if (floorIndex == 0)
				{
					// load global entities only for 1st floor
					if (gameSave.m_entityListGlobal != null)
					{
                        WorldEventManager.Instance.Reset();
                        AmbulanceManager.Instance.Reset();
					    Hospital.Instance.LoadEntities(gameSave.m_entityListGlobal);
					}
					else
					{
						// fallback for not supported global entity list, e.g. old maps
						Hospital.Instance.LoadEntities(gameSave.GetFloorPersistentData()[0].m_entityList);
					}

					// Without a saved archived-patient list, the manager is reset so no patients
					// from the previous game remain.
					if (gameSave.m_entityListArchivedPatients != null)
					{
						ArchivedPatientManager.Instance.Load(gameSave.m_entityListArchivedPatients, floor);
					}
					else
					{
                        ArchivedPatientManager.Instance.Reset();
					}
					if (gameSave.m_entityListHiringManager != null)
					{
						HiringManager.Instance.Load(gameSave.m_entityListHiringManager, floor);
					}
					if (gameSave.m_entityListAmbulances != null)
					{
						AmbulanceManager.Instance.Load(gameSave.m_entityListAmbulances, floor);
					}

					MapEditorController.sm_instance.SetFloor(floor);

					// A camera position of zero squared length counts as missing data, and the
					// camera is centred on the floor at zoom 0.5. In the editor, when no level is
					// set, the game speed is forced to 0 so the game starts paused.
					if (gameSave.m_playerData.m_cameraPosition.lengthSquared() > 0)
					{
						newFloorIndex = gameSave.m_playerData.m_currentFloorIndex;
						GameTimeController.Instance.TimeMultiplier = Application.isEditor && PlayerProfile.Instance.m_currentLevel == null ? 0 : gameSave.m_playerData.m_gameSpeed;
						CameraController.sm_instance.ForceTo(gameSave.m_playerData.m_cameraPosition, newFloorIndex);
						CameraController.sm_instance.SetZoomSafe(gameSave.m_playerData.m_cameraZoom);
						SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = gameSave.m_playerData.m_wallVisibility;
					}
					else
					{
						CameraController.sm_instance.ForceTo(floor.Size / 2, 0);
						CameraController.sm_instance.SetZoomSafe(0.5f);
					}

					MapScriptInterface.InitInstance();
				}
				else
				{
					// add all floors without roof, add roof later if needed
					MapEditorController.sm_instance.AddFloor(floor, false);
				}
				floorIndex++;
			}

			foreach (var floor in Hospital.Instance.m_floors)
			{
				// Cleanup loading data
				floor.ValidateLoad();
			}
			// Clamps the saved floor index to the floors that were loaded: saved index 3 with two
			// floors gives 1.
			Hospital.Instance.m_currentFloorIndex = System.Math.Min(newFloorIndex, Hospital.Instance.m_floors.Count - 1);

			// Cleanup entity managers
			if (HiringManager.Instance.HiredCharacter != null)
			{
				HiringManager.Instance.HiredCharacter.Destroy();
				HiringManager.Instance.HiredCharacter = null;
			}

			HiringManager.Instance.GenerateAllAvailableCharacters();

			// Initialize all entity managers
			ProcedureManager.GetInstance().Reset();
			ProcedureManager.GetInstance().Load(gameSave.m_entityListProcedures, Hospital.Instance.GetCurrentFloor());
			
			foreach (Floor floor in Hospital.Instance.m_floors)
			{
				floor.Validate();
				floor.UpdateWaitingRoomData();
				floor.ConnectDoors();
				
				// NOTE:
				// Accessibility validation must run before ValidateRooms to avoid the deletion of persisted rooms
				floor.ValidateAccessibility();
				floor.ValidateAccessibilityPatients();
				floor.UpdateStaticNavigationData();

				floor.ValidateRooms();
			}

			// The camera bounds always come from floor 0's size, whichever floor is current.
			AmbulanceManager.Instance.MakeCompatible();
			IsometricCameraUtils.SetSize(Hospital.Instance.m_floors[0].m_size);

			Hospital.Instance.ValidateDepartments();

			LabProcedureManager.Instance.Reset();
			InsuranceManager.Instance.CalculatePatientCounts();
			InsuranceManager.Instance.ValidatePatients();
			InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);

			BookmarkedCharacterManager.Instance.ValidateBookmarkedCharacters();

			// Lab procedures are loaded after LabProcedureManager has been reset above; they stay
			// empty when the save has none.
			if (gameSave.m_entityListLabProcedures != null)
			{
				LabProcedureManager.Instance.Load(gameSave.m_entityListLabProcedures, Hospital.Instance.GetCurrentFloor());
			}

			GlobalScriptManager.GetInstance().Reset();
			if (gameSave.m_entityListEvents != null)
			{
				GlobalScriptManager.GetInstance().Load(gameSave.m_entityListEvents);
			}

			// Update ui
			LogisticsUIController.Instance.ClearWorkspacePanels();
            m_departmentSelectionPanel.GetComponent<SelectDepartmentIconPanelController>().CreateButtons();
			MapEditorUIController.Instance.OnLoadConfirmed();
			MapEditorController.sm_instance.ValidateStretcherNurses();
			MapEditorController.sm_instance.DeleteBrokenObjects();
			HospitalManagementPanelController.Instance.UpdateDepartments();
			HospitalManagementPanelController.Instance.UpdateInsurance();
			MapEditorController.sm_instance.OnFloorChanged();

			// Unlock default shift for hiring
			HiringManager.Instance.m_shift = DayTime.Instance.GetShift();
			HiringManager.Instance.m_workspace = (TileObject)null;

			Hospital.Instance.GetGroundFloor().FindSpawners();

			// A roof is added only for one-floor saves, because all other floors were added with
			// the roof switched off.
			if (gameSave.GetFloorPersistentData().Count == 1)
			{
				// adding roof without undo if no other floors are loaded
				MapEditorController.sm_instance.AddRoof();
			}
			m_activeDialogType = DialogType.None;
			// Cleared here because Destroy set it at the start of the load.
			MapEditorController.sm_instance.m_unloading = false;

			// Load sounds
			MapEditorController.sm_instance.CreateSounds();

			GameModePanelController.Instance.OnButtonGameClicked(false);
			// Sound is paused when either time multiplier is 0 or the tutorial is paused.
			SoundEngine.Instance.SetPaused(GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI == 0 || TutorialController.Instance.IsPaused());

			// Reset hospital configuration for user-generated levels
			if(PlayerProfile.Instance.m_currentLevel != null && PlayerProfile.Instance.m_currentLevel.UseScenarioConfiguration)
			{
				Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled;
				Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding;
				Hospital.Instance.m_state.m_hospitalConfiguration.m_unlockAll = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll;
			}
			else if(PlayerProfile.Instance.m_currentLevel != null && !PlayerProfile.Instance.m_currentLevel.UseScenarioConfiguration)
			{
				Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled = true;
				Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding = false;
				Hospital.Instance.m_state.m_hospitalConfiguration.m_unlockAll = false;
			}
			else if(PlayerProfile.Instance.m_currentScenario != null)
			{
				Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled;
				Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding;
				Hospital.Instance.m_state.m_hospitalConfiguration.m_unlockAll = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll;
			}
			// Checks the profile's sandbox setting, not the hospital's, so departments and rooms
			// are unlocked whenever that setting is on, whichever branch above ran.
			if(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll)
			{
				foreach(Department department in Hospital.Instance.m_departments)
				{
					department.Unlock();
					department.UnlockHospitalization();
				}
				InsuranceManager.Instance.m_state.DEBUG_UnlockRooms();
				InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;
			}

			// Force re-computing of textures (clean save file instead of compute each time the game is loaded)
			foreach(Floor floor in Hospital.Instance.m_floors)
			{
				floor.ComputeTileTextures();
				floor.ComputeRoomTextures();
				if(Application.isEditor)
				{
					floor.CleanupOppositeWalls();
				}
			}

			EntityManager.GetInstance().CheckAllPointers();

			CheckRoomObjectDepartments();

			// One-time update for older saves loaded outside a level: the flag is set, a
			// notification is posted, and emergency nurses whose home room is the nurses' station
			// also get the trauma nurse role. Files written by Save already have the flag set.
			if (PlayerProfile.Instance.m_currentLevel == null && !Hospital.Instance.m_state.m_nurseWarningPopUpShowed)
			{
				Hospital.Instance.m_state.m_nurseWarningPopUpShowed = true;
				NotificationManager.GetInstance().AddMessage(null, "NOTIF_SURGERY_TRAUMA_NURSE_CHANGE", string.Empty, string.Empty, string.Empty, 22, 0, 0, 0, null, null);

				Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<global::GameDBDepartment>("DPT_EMERGENCY"));
				foreach (EntityIDPointer<Entity> nurse in emergencyDepartment.m_departmentPersistentData.m_nurses)
				{
					EmployeeComponent nurseEmployeeComponent = nurse.GetEntity().GetComponent<EmployeeComponent>();
					bool isInNurseStation = nurseEmployeeComponent.GetHomeRoomType() == Database.Instance.GetEntry<global::GameDBRoomType>("ROOM_TYPE_NURSES_STATION");
					if (isInNurseStation)
					{
						nurseEmployeeComponent.SetAllowedRole((uint) EmployeeRole.Nurse_Trauma, true);
					}
				}
			}

			// Same one-time step for internal medicine: every doctor of that department gets the
			// Doctor role.
			if (PlayerProfile.Instance.m_currentLevel == null && !Hospital.Instance.m_state.m_internalMedicinePopUpShowed)
			{
				Hospital.Instance.m_state.m_internalMedicinePopUpShowed = true;
				NotificationManager.GetInstance().AddMessage(null, "NOTIF_SURGERY_INTERNAL_MEDICINE_CHANGE", string.Empty, string.Empty, string.Empty, 409, 0, 0, 0, null, null);

				Department internalMedicineDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<global::GameDBDepartment>("DPT_INTERNAL_MEDICINE_DEPARTMENT"));
				foreach (EntityIDPointer<Entity> doctor in internalMedicineDepartment.m_departmentPersistentData.m_doctors)
				{
					EmployeeComponent doctorEmployeeComponent = doctor.GetEntity().GetComponent<EmployeeComponent>();
					doctorEmployeeComponent.SetAllowedRole((uint) EmployeeRole.Doctor, true);
				}
			}

			TutorialController.Instance.m_dirty = true;
			// Load errors are cleared only after a successful load; the catch below adds the
			// message instead, so the title screen can read it.
			Database.sm_loadErrors.Clear();
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message); // Log error of game save
			Debug.LogError(e.StackTrace);

			// Update analytics
			{
				AnalyticsManager.Instance.CreateEvent("core.LoadGameError", "core.Exception", e.Message);
			}

			Database.sm_loadErrors.Add(e.Message);
			
			Destroy();
			SceneManager.LoadScene("title_screen");
		}
	}

	/// <summary>
	/// Marks each department room's objects with that department on the room's own floor, with no
	/// undo step and no department update.
	/// </summary>
	public void CheckRoomObjectDepartments()
	{
		foreach(Department department in Hospital.Instance.m_departments)
		{
			foreach(EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
			{
				Room room = roomPointer.GetEntity();
				// No undo (could cause problem when reloading the level since objects departments aren't an undoable action), no department update
				Hospital.Instance.m_floors[room.GetFloorIndex()].MarkRoomDepartmentToObjects(room, false, true, false);
			}
		}
	}

	/// <summary>
	/// Tears down the running game: sets m_unloading, resets the UI, notifications and sound, then
	/// clears the entities, hospital, hiring, map, bookmarks, scripts and tutorial, and discards
	/// the undo snapshot. Exceptions are logged and not rethrown, so Load and the exit-to-menu path
	/// carry on.
	/// </summary>
	public void Destroy()
	{
		try
		{
			MapEditorController.sm_instance.m_unloading = true;
			MapEditorUIController.Instance.CloseAllDraggablePanels();
			MapEditorUIController.Instance.Reset();
			UIStateManager.GetInstance().SetState(UIState.Normal);
			NotificationManager.GetInstance().Reset();
			SoundEngine.Instance.Reset();

			PortraitManager.Instance.Destroy();
			EntityManager.GetInstance().Reset();
			Hospital.Instance.Destroy();
			HiringManager.Instance.Reset();
			MapEditorController.sm_instance.Destroy();
			Hospital.Instance.Destroy();
			Hospital.Instance.Reset();
			BookmarkedCharacterManager.Instance.Reset();
			GlobalScriptManager.GetInstance().Reset();
			TutorialController.Instance.Reset();

			UndoManager.sm_Instance.DiscardSnapshot(false);
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
			Debug.LogError(e.StackTrace);
		}
	}

	/// <summary>
	/// Reads a save for the three load dialog types and returns null for any other type. Load reads
	/// from the maps folder under persistentDataPath, and the scenario types read from the
	/// scenarios folder under streamingAssetsPath. A non-empty addonFolder reads from
	/// Addons/&lt;addonFolder&gt; under streamingAssetsPath instead.
	/// </summary>
	public static GameSave LoadSavedGame(string loadFileName, DialogType dialogType, string addonFolder = "")
	{
		GameSave gameSave = null;

        if (dialogType == DialogType.Load || dialogType == DialogType.LoadDevScenario || dialogType == DialogType.LoadScenario)
        {
			string directory = (dialogType == DialogType.Load) ? Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath) : Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_scenariosPath);

			if (!string.IsNullOrEmpty(addonFolder))
			{
				directory = Path.Combine(Path.Combine(Application.streamingAssetsPath, "Addons"), addonFolder);
			}
			
			// If loadFileName is an absolute path, Path.Combine returns it unchanged and directory
			// is ignored for the file path.
			string loadFilePath = Path.Combine(directory, loadFileName);
			// For LoadScenario, the files are extracted into the folder containing loadFileName,
			// not the base directory.
			if (dialogType == DialogType.LoadScenario)
			{
				directory = new FileInfo(loadFileName).DirectoryName;
			}

			// A zip is expected to hold an XML with the same name and .xml, for example "Ward.zip"
			// holding "Ward.xml", which is extracted next to the archive.
			if (loadFilePath.EndsWith(".zip"))
			{
				// unzip given scenario file
				string saveMapXMLPath = loadFilePath.Replace(".zip", ".xml");
				using (ZipFile zip = ZipFile.Read(loadFilePath))
				{
					// Every entry is checked before any is extracted, so one entry that resolves
					// outside the directory stops the load with nothing written.
					foreach (ZipEntry entry in zip)
					{
						if (!IsEntryInsideDirectory(directory, entry.FileName))
						{
							throw new Exception("Invalid zip entry " + entry.FileName);
						}
					}

					foreach (ZipEntry entry in zip)
					{
						// Existing files with the same names are overwritten.
						entry.Extract(directory, ExtractExistingFileAction.OverwriteSilently);
					}
					
					// Try and load the save. We don't want to leave an XML file in the game/scenario folder
					// if an exception is thrown, so delete that file before rethrowing the exception.
					try
					{
						// load the xml
						gameSave = GameSave.Load(saveMapXMLPath);

						// perform additional checks on newly imported files to avoid loading failure
						CheckSaveInsurances(gameSave);
						CheckRooms(gameSave);
						CheckPatients(gameSave);
					}
					catch (Exception ex)
					{
						File.Delete(saveMapXMLPath);
						throw ex;
					}
					File.Delete(saveMapXMLPath);
				}
			}
			else
			{
				// Anything not ending in .zip is read directly as XML.
				gameSave = GameSave.Load(loadFilePath);
			}
		}

		return gameSave;
	}

	/// <summary>
	/// Resolves the entry against the base directory and requires the result to start with it. The
	/// base always ends with a separator, so with a base of "/data/maps/", the entry "../x.xml"
	/// resolves to "/data/x.xml" and is rejected, and a sibling such as "/data/maps2/a" does not
	/// match. An empty directory means the current working directory.
	/// </summary>
	private static bool IsEntryInsideDirectory(string directory, string entryName)
	{
		string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
		if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
		{
			basePath += Path.DirectorySeparatorChar;
		}
		string entryPath = Path.GetFullPath(Path.Combine(basePath, entryName));
		return entryPath.StartsWith(basePath, StringComparison.Ordinal);
	}

	/// <summary>
	/// Names an autosave after the hour plus one, two digits, so hour 13.5 gives
	/// "autosave_H14.zip". Developer builds add the two-digit day, for example
	/// "autosave_D03_H14.zip". Outside developer builds the same name comes back at the same hour
	/// on every day.
	/// </summary>
	public static string GetAutosaveFilename()
	{
		return DebugControllerEngine.DEVELOPER_BUILD ? "autosave_D" + DayTime.Instance.GetDay().ToString("D2") + "_H" + ((int)DayTime.Instance.GetDayTimeHours() + 1).ToString("D2") + ".zip" : "autosave_H" + ((int)DayTime.Instance.GetDayTimeHours() + 1).ToString("D2") + ".zip";
	}

	/// <summary>
	/// Used to load save games with newly changed Insurance Company enum types.
	/// If all insurance companies can be read from file, no exception is thrown
	/// </summary>
	private static void CheckSaveInsurances(GameSave save)
	{
		// Reads the global entity list of the save and throws when an insurance company's database
		// entry cannot be resolved; Load's catch then returns to the title screen.
		foreach (EntitySave entity in save.m_entityListGlobal.m_entities)
		{
			if (entity.m_persistentData is InsuranceManagerPersistentData)
			{
				foreach (InsuranceCompany insuranceCompany in ((InsuranceManagerPersistentData)entity.m_persistentData).m_insuranceCompanies)
				{
					if (insuranceCompany.m_gameDBInsuranceCompany.Entry == null)
					{
						throw new Exception("Invalid insurance company " + insuranceCompany.m_gameDBInsuranceCompany.m_id);
					}
				}
			}
		}
	}

	/// <summary>
	/// Used to load save games with newly changed Room enum types.
	/// If all rooms can be read from file, no exception is thrown
	/// </summary>
	private static void CheckRooms(GameSave save)
	{
		// Throws on the first room, on any floor, whose room type no longer resolves to a database
		// entry.
		foreach (FloorPersistentData floorPersistentData in save.m_floorPersistentData)
		{
			foreach (EntitySave entity in floorPersistentData.m_entityList.m_entities)
			{
				if (entity.m_persistentData is RoomPersistentData)
				{
					if (((RoomPersistentData)entity.m_persistentData).m_roomType.Entry == null)
					{
						throw new Exception("Invalid room " + ((RoomPersistentData)entity.m_persistentData).m_roomType.m_id);
					}
				}
			}
		}
	}

	/// <summary>
	/// Used to load save games with newly changed DiagnosisDB enum types.
	/// If all patients can be read from file, no exception is thrown
	/// </summary>
	private static void CheckPatients(GameSave save)
	{
		foreach (FloorPersistentData floorPersistentData in save.m_floorPersistentData)
		{
			foreach (EntitySave entity in floorPersistentData.m_entityList.m_entities)
			{
				// Checks each patient's diagnosis, if it has one, and every examination and
				// treatment in the planned, active and finished queues; the first entry that does
				// not resolve throws.
				foreach (var data in entity.m_entityComponentData)
				{
					if (data is BehaviorPatientStateData)
					{
						BehaviorPatientStateData state = (BehaviorPatientStateData)data;
						if (state.m_medicalCondition != null && state.m_medicalCondition.m_gameDBMedicalCondition.Entry == null)
						{
							throw new Exception("Invalid diagnosis " + state.m_medicalCondition.m_gameDBMedicalCondition.m_id);
						}
					}

					if (data is ProcedureComponentPersistentData)
					{
						ProcedureComponentPersistentData process = (ProcedureComponentPersistentData)data;

						foreach (var examinationState in process.m_procedureQueue.m_plannedExaminationStates)
						{
							if (examinationState.m_examination.Entry == null)
							{
								throw new Exception("Invalid examination " + examinationState.m_examination.m_id);
							}
						}

						foreach (var examinationState in process.m_procedureQueue.m_finishedExaminations)
						{
							if (examinationState.m_examination.Entry == null)
							{
								throw new Exception("Invalid examination " + examinationState.m_examination.m_id);
							}
						}

						foreach (var treatmentState in process.m_procedureQueue.m_plannedTreatmentStates)
						{
							if (treatmentState.m_treatment.Entry == null)
							{
								throw new Exception("Invalid treatment " + treatmentState.m_treatment.m_id);
							}
						}

						foreach (var treatmentState in process.m_procedureQueue.m_activeTreatmentStates)
						{
							if (treatmentState.m_treatment.Entry == null)
							{
								throw new Exception("Invalid treatment " + treatmentState.m_treatment.m_id);
							}
						}

						foreach (var treatmentState in process.m_procedureQueue.m_finishedTreatmentStates)
						{
							if (treatmentState.m_treatment.Entry == null)
							{
								throw new Exception("Invalid treatment " + treatmentState.m_treatment.m_id);
							}
						}
					}
				}
			}
		}
	}
}
