/*
 * Drives a save/load dialog panel. Init sets it up for saving, loading in game or loading from the
 * title screen, wires its buttons and fills a child FileList from a directory. When a file is
 * selected, OnFileSelected opens the .zip save, extracts its preview image and SaveInfo.xml
 * metadata into the directory, shows them, and then deletes the extracted copies. The text field
 * holds the chosen file name, and the load, check and delete handlers read it even in the load
 * modes, where it is hidden. m_testSave ties these together: a save that lists addons missing from
 * the Database makes the next confirm test-load it before a real load is allowed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System.IO;
using System.Xml.Serialization;
using System.Linq;

using Ionic.Zip;
using UnityEngine.Events;


/// <summary>
/// Expects a FileList somewhere among its children. Every handler looks it up with
/// GetComponentInChildren rather than caching it.
/// </summary>
public class SaveLoadPanelController : MonoBehaviour
{
    public GameObject m_textHeading;
    public GameObject m_buttonConfirm;
    public GameObject m_buttonClose;

    public GameObject m_buttonDelete;

    public GameObject m_limitedTextField;
    public GameObject m_textTitle;

    public GameObject m_panelDelete;
    public GameObject m_panelDeleteButtonConfirm;
    public GameObject m_panelDeleteButtonCancel;
    public GameObject m_panelDeleteText;

    public GameObject m_saveInfoPanel;
    public GameObject m_saveInfoTextTime;
    public GameObject m_saveInfoTextBudget;

    public GameObject m_saveInfoLabelAddons;
    public GameObject m_saveInfoTextAddons;
    public GameObject m_saveInfoTextOldVersion;

    public GameObject m_saveInfoSandboxOptions;
    public GameObject m_saveInfoDeathAllowed;
    public GameObject m_saveInfoFreeBuilding;

    public GameObject m_saveInfoUnlockAll;

    public GameObject m_saveInfoCloudSave;
    public GameObject m_coverCloudSave;

    public GameObject m_rawImagePreview;

    public GameObject m_buttonSortName;
    public GameObject m_buttonSortTime;

    

    /// <summary>
    /// Texture created from the last extracted preview. This component owns it and destroys it
    /// before creating the next one.
    /// </summary>
    Texture2D m_texturePreview = null;
    /// <summary>
    /// SAVE shows the editable name field. The two load modes hide it, relabel the confirm button
    /// and enable deleting.
    /// </summary>
    public enum SaveLoadPanelMode
    {
        SAVE,
        LOAD_TITLE_SCREEN,
        LOAD
    };
    public SaveLoadPanelMode m_saveLoadPanelMode;
    public string m_directory;

    /// <summary>
    /// Set when the selected save lists addons the Database does not know. While it is true,
    /// confirm on the title screen runs CheckSave instead of loading.
    /// </summary>
    public bool m_testSave = false;

    /// <summary>
    /// Starts true in SAVE mode. When the platform handles cloud saves in game, it is replaced by
    /// the selected save's CloudSaveEnabled flag.
    /// </summary>
    public bool m_cloudSave = false;

    /// <summary>
    /// Stores the mode and directory that OnFileSelected and the sort buttons rely on. The sort
    /// button closures capture path, so later refills always use this directory.
    /// </summary>
    public void Init(SaveLoadPanelMode mode, string path)
    {
        // The sort buttons refill the list only when the order actually changes. They then call
        // OnButtonAction on index 0 with false, so re-sorting does not pass a load request.
        m_buttonSortName.GetComponentInChildren<Button>().onClick.AddListener(
            () =>
            {
                if (GetComponentInChildren<FileList>().GetSorting() != FileList.Sorting.NAME_ASCENDING)
                {
                    GetComponentInChildren<FileList>().SetSorting(FileList.Sorting.NAME_ASCENDING);
                    GetComponentInChildren<FileList>().FillFileList(path, false, false);
                    GetComponentInChildren<FileList>().OnButtonAction(0, false);
                }
            });

        m_buttonSortTime.GetComponentInChildren<Button>().onClick.AddListener(
            () =>
            {
                if (GetComponentInChildren<FileList>().GetSorting() != FileList.Sorting.TIME_DESCENDING)
                {
                    GetComponentInChildren<FileList>().SetSorting(FileList.Sorting.TIME_DESCENDING);
                    GetComponentInChildren<FileList>().FillFileList(path, false, false);
                    GetComponentInChildren<FileList>().OnButtonAction(0, false);
                }
            });


        m_saveLoadPanelMode = mode;
        m_directory = path;

        // Clearing the field first stops a name left from an earlier opening from being loaded,
        // deleted or saved over.
        m_limitedTextField.GetComponent<InputField>().text = string.Empty;
        m_limitedTextField.SetActive(mode == SaveLoadPanelMode.SAVE);
        m_limitedTextField.GetComponent<InputField>().enabled = mode == SaveLoadPanelMode.SAVE;
        m_limitedTextField.GetComponent<InputField>().readOnly = !(mode == SaveLoadPanelMode.SAVE);

        // The list is filled before the delegates are set and before the first entry is acted on
        // below, since that step checks its buttons.
        GetComponentInChildren<FileList>().FillFileList(path, false, false);

        // In LOAD_TITLE_SCREEN, FileList actions go to StartLoadTitleScreen. The confirm button
        // always passes allowLoad as true through StartLoadTitleScreenUnchecked.
        if (mode == SaveLoadPanelMode.LOAD_TITLE_SCREEN)
        {
            GetComponentInChildren<FileList>().SetFileListDelegate(StartLoadTitleScreen);

            m_buttonConfirm.GetComponent<Button>().onClick.RemoveAllListeners();
            m_buttonConfirm.GetComponent<Button>().onClick.AddListener(StartLoadTitleScreenUnchecked);
        }

        if (m_saveLoadPanelMode == SaveLoadPanelMode.LOAD_TITLE_SCREEN)
        {
            m_buttonClose.GetComponent<Button>().onClick.AddListener(
            () =>
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1f);
                gameObject.SetActive(false);
            });

            GetComponentInChildren<FileList>().SetFileListDelegate(StartLoadTitleScreen);

            m_buttonConfirm.GetComponent<Button>().onClick.RemoveAllListeners();
            m_buttonConfirm.GetComponent<Button>().onClick.AddListener(StartLoadTitleScreenUnchecked);
        }


        // Both load modes share the delete flow: the delete button opens a confirmation panel
        // naming the current field text, and confirming deletes that file.
        if (m_saveLoadPanelMode == SaveLoadPanelMode.LOAD || m_saveLoadPanelMode == SaveLoadPanelMode.LOAD_TITLE_SCREEN)
        {
            m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("LOAD_MAIN_MENU");
            m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("LOAD_MAIN_MENU");
            GetComponent<SaveLoadPanelController>().m_limitedTextField.SetActive(false);

            m_buttonDelete.GetComponent<Button>().onClick.AddListener(
            () =>
            {
                // The prompt joins the localized DELETE text, a space, the file name and a
                // question mark. For save1.zip it reads as the delete word followed by save1.zip?.
                m_panelDeleteText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("DELETE") + " " + m_limitedTextField.GetComponent<InputField>().text + "?";

                m_panelDelete.SetActive(true);
            });

            m_panelDeleteButtonCancel.GetComponent<Button>().onClick.AddListener(
            () =>
            {
                m_panelDelete.SetActive(false);
            });

            // Only the confirm handler is cleared before its listener is added, so one click runs
            // one Delete call.
            m_panelDeleteButtonConfirm.GetComponent<Button>().onClick.RemoveAllListeners();
            m_panelDeleteButtonConfirm.GetComponent<Button>().onClick.AddListener(
            () =>
            {
                // The file to delete is read at click time, so it is whatever name the field holds
                // when the player confirms.
                string file = m_limitedTextField.GetComponent<InputField>().text;

                Delete(file);
                m_panelDelete.SetActive(false);
            });

            m_panelDeleteButtonCancel.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("CANCEL");
            m_panelDeleteButtonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("DELETE");
        }

        // Every mode routes selection changes to OnFileSelected, which fills the preview and the
        // info panel.
        GetComponentInChildren<FileList>().SetFileSelectedDelegate(OnFileSelected);

        UIManager.UpdateFont(m_buttonConfirm);
        UIManager.UpdateFont(m_textHeading);

        // In the load modes, the first listed file is acted on with true when the list has any
        // entries. With an empty list, the info area is hidden instead.
        if (m_saveLoadPanelMode != SaveLoadPanelMode.SAVE)
        {
            if (GetComponentInChildren<FileList>().m_buttons.Count > 0)
            {
                GetComponentInChildren<FileList>().OnButtonAction(0, true);
            }
            else
            {
                HideInfo();
            }
        }
        else
        {
            // Saving starts with the cloud save box checked and focuses the name field so the
            // player can type right away.
            m_cloudSave = true;
            m_saveInfoCloudSave.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(true);

            m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_SAVE");
            HideInfo();

            m_limitedTextField.GetComponent<InputField>().Select();
            m_limitedTextField.GetComponent<InputField>().ActivateInputField();
        }
    }

    /// <summary>
    /// Only names ending in .zip are read. For any other name, only the addons text is reset.
    /// </summary>
    void OnFileSelected(string filename, bool allowLoad)
    {
        // Resetting the colour and text removes the reddish failure message that CheckSave may
        // have left for an earlier file.
        m_saveInfoTextAddons.GetComponent<Text>().color = Color.white;
        m_saveInfoTextAddons.GetComponent<Text>().text = string.Empty;

        if (filename.EndsWith(".zip"))
        {
            string loadPath = Path.Combine(m_directory, filename);

            bool hasPreview = false;
            bool hasSaveInfo = false;

            // Reads the archive without unpacking all of it. Matching entries are extracted into
            // the directory and removed again after use.
            using (ZipFile zip = ZipFile.Read(loadPath))
            {
                foreach (ZipEntry zipEntry in zip)
                {
                    // Entries whose resolved path falls outside m_directory, for example through
                    // .. segments or an absolute path, are skipped and never extracted.
                    if (!IsEntryInsideDirectory(m_directory, zipEntry.FileName))
                    {
                        continue;
                    }

                    // Matching uses Contains, so any entry whose name includes .png or
                    // SaveInfo.xml is extracted, silently overwriting files of the same name. Only
                    // preview.png and SaveInfo.xml at the directory root are read below.
                    if (zipEntry.FileName.Contains(".png"))
                    {
                        zipEntry.Extract(m_directory, ExtractExistingFileAction.OverwriteSilently);
                        hasPreview = true;
                    }

                    if (zipEntry.FileName.Contains("SaveInfo.xml"))
                    {
                        zipEntry.Extract(m_directory, ExtractExistingFileAction.OverwriteSilently);
                        hasSaveInfo = true;
                    }
                }

                string filepath = Path.Combine(m_directory, "preview.png");
                
                // Both the flag and the file are required. Without either, the preview image is
                // hidden.
                if (hasPreview && File.Exists(filepath))
                {
                    if (m_texturePreview != null)
                    {
                        DestroyImmediate(m_texturePreview);
                    }

                    WWW www = new WWW("file://" + filepath);
                    while (!www.isDone)
                        ;
                    // The 16x16 size is only a starting value, because LoadImageIntoTexture
                    // resizes the texture to the image. Mipmaps are enabled so trilinear filtering
                    // has levels to use.
                    m_texturePreview = new Texture2D(16, 16, TextureFormat.ARGB32, true);
                    www.LoadImageIntoTexture(m_texturePreview);

                    m_texturePreview.filterMode = FilterMode.Trilinear;
                    m_texturePreview.wrapMode = TextureWrapMode.Clamp;

                    m_rawImagePreview.GetComponent<RawImage>().texture = m_texturePreview;
                    UpdatePreviewSize(m_texturePreview);
                    m_rawImagePreview.SetActive(true);

                    // The extracted preview is removed once it has been copied into the texture.
                    File.Delete(filepath);
                }
                else
                {
                    m_rawImagePreview.SetActive(false);
                }

                // Metadata is read from the extracted copy, and that copy is deleted at the end of
                // this block.
                string filepathSaveInfo = Path.Combine(m_directory, "SaveInfo.xml");
                if (hasSaveInfo && File.Exists(filepathSaveInfo))
                {
                    GameSaveMetadata metadata = LoadMetadata(filepathSaveInfo);

                    m_saveInfoPanel.SetActive(true);
                    m_saveInfoTextOldVersion.SetActive(false);
                    
                    // Shows the localized label, the day number, a comma and the hour converted to
                    // HH:MM by DayTime.
                    m_saveInfoTextTime.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SAVE_INFO_TIME")
                                                                   + metadata.TimeDay + ", " + Solrelix.DayTime.GetDayTimeHMS(metadata.TimeHour).ToStringHHMM();

                    m_saveInfoTextBudget.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SAVE_INFO_BALANCE") + metadata.BudgetBalance;

                    // A null or empty addon list hides the addon rows and clears m_testSave.
                    // Otherwise each ID is listed and looked up in the Database.
                    if (metadata.InstalledAddons != null && metadata.InstalledAddons.Count > 0)
                    {
                        m_saveInfoLabelAddons.SetActive(true);
                        m_saveInfoTextAddons.SetActive(true);

                        System.Text.StringBuilder builder = new System.Text.StringBuilder();

                        bool allModsInstalled = true;
                        int addonCounter = 0;
                        foreach (var addonID in metadata.InstalledAddons)
                        {
                            var addon = Database.Instance.GetEntry<GameDBAddon>(addonID);

                            // An ID missing from the Database is printed raw inside a reddish
                            // colour tag, followed by the not-installed text, and marks the save
                            // as needing a check.
                            if (addon == null)
                            {
                                builder.Append("<color=#ffaa99>");
                                builder.Append(addonID);
                                builder.Append(" ");
                                builder.Append(StringTable.GetInstance().GetLocalizedText("ADDON_NOT_INSTALLED"));
                                builder.Append("</color>");

                                allModsInstalled = false;
                            }
                            else
                            {
                                builder.Append(StringTable.GetInstance().GetLocalizedText(addonID));
                            }

                            // DLC IDs end their entry with a line break. Other IDs end with a
                            // comma unless they are last. For IDs a, dlc_x, b the text is "A, "
                            // then "DLC_X\n" then "B", where A, DLC_X and B are the localized
                            // names.
                            if (addonID.ToLower().Contains("dlc"))
                            {
                                builder.Append("\n");
                            }
                            else if (addonCounter != metadata.InstalledAddons.Count - 1)
                            {
                                builder.Append(", ");
                            }

                            addonCounter++;
                        }

                        m_saveInfoTextAddons.GetComponent<Text>().text = builder.ToString();

                        m_buttonConfirm.SetActive(true);
                        if (m_saveLoadPanelMode == SaveLoadPanelMode.SAVE)
                        {
                            m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_SAVE");
                        }
                        else
                        {
                            // In the load modes, a missing addon relabels confirm to CHECK_SAVE
                            // and sets m_testSave, so the first confirm only test-loads the save.
                            if (allModsInstalled)
                            {
                                m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("LOAD_MAIN_MENU");
                            }
                            else
                            {
                                m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("CHECK_SAVE");
                            }

                            // In SAVE mode this flag is left untouched.
                            m_testSave = !allModsInstalled;
                        }
                    }
                    else
                    {
                        if (m_saveLoadPanelMode == SaveLoadPanelMode.SAVE)
                        {
                            m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_SAVE");
                        }
                        else
                        {
                            m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("LOAD_MAIN_MENU");
                        }

                        m_buttonConfirm.SetActive(true);
                        m_saveInfoLabelAddons.SetActive(false);
                        m_saveInfoTextAddons.SetActive(false);

                        m_testSave = false;
                    }

                    //sandbox options
                    if (metadata.HospitalConfiguration != null)
                    {
                        
                        // Each sandbox option shows exactly one of its checked and unchecked
                        // icons, following the saved configuration. Saves without a configuration
                        // leave these checkboxes as they were.
                        m_saveInfoDeathAllowed.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(metadata.HospitalConfiguration.m_deathEnabled);
                        m_saveInfoDeathAllowed.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!metadata.HospitalConfiguration.m_deathEnabled);

                        m_saveInfoUnlockAll.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(metadata.HospitalConfiguration.m_unlockAll);
                        m_saveInfoUnlockAll.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!metadata.HospitalConfiguration.m_unlockAll);

                        m_saveInfoFreeBuilding.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(metadata.HospitalConfiguration.m_freeBuilding);
                        m_saveInfoFreeBuilding.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!metadata.HospitalConfiguration.m_freeBuilding);

                        // The cloud save row appears only when the platform handles cloud saves in
                        // game. Its cover object is active in both load modes and inactive in
                        // SAVE.
                        if (PlatformManager.Instance.CloudSavesHandledInGame())
                        {
                            m_saveInfoCloudSave.SetActive(true);

                            m_saveInfoCloudSave.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(metadata.CloudSaveEnabled);
                            m_saveInfoCloudSave.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!metadata.CloudSaveEnabled);

                            m_cloudSave = metadata.CloudSaveEnabled;

                            m_coverCloudSave.SetActive(m_saveLoadPanelMode == SaveLoadPanelMode.LOAD || m_saveLoadPanelMode == SaveLoadPanelMode.LOAD_TITLE_SCREEN);
                        }
                        else
                        {
                            m_saveInfoCloudSave.SetActive(false);
                        }
                    }
                    else
                    {
                        //old save
                    }

                    // Deleted only after LoadMetadata has read the file and closed its stream.
                    File.Delete(filepathSaveInfo);
                }
                else
                {
                    // No SaveInfo.xml means an older save. Confirm stays usable, the info panel is
                    // hidden, the old-version notice is shown and no addon check is set.
                    if (m_saveLoadPanelMode == SaveLoadPanelMode.SAVE)
                    {
                        m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_SAVE");
                    }
                    else
                    {
                        m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("LOAD_MAIN_MENU");
                    }

                    m_buttonConfirm.SetActive(true);
                    m_saveInfoPanel.SetActive(false);
                    m_saveInfoTextOldVersion.SetActive(true);

                    m_testSave = false;
                }
            }
        }
    }

    /// <summary>
    /// Resolves entryName against directory, or against the working directory when directory is
    /// null or empty. Returns true only if the result still starts with that directory path; null
    /// or empty names return false.
    /// </summary>
    private static bool IsEntryInsideDirectory(string directory, string entryName)
    {
        if (string.IsNullOrEmpty(entryName))
        {
            return false;
        }

        // Appending the separator makes the prefix test match whole folder names, so for a folder
        // saves, an entry resolving into a sibling folder saves2 is not accepted.
        string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            basePath += Path.DirectorySeparatorChar;
        }

        // With directory /data/saves, the entry a/preview.png resolves to
        // /data/saves/a/preview.png and passes, while ../x.png resolves to /data/x.png and is
        // rejected. Ordinal comparison keeps the test case-sensitive.
        string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
        return targetPath.StartsWith(basePath, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Hides the metadata panel and the old-version notice. When an in-game menu has a preview
    /// texture, that texture is shown instead of a save's preview.
    /// </summary>
    public void HideInfo()
    {
        m_saveInfoPanel.SetActive(false);
        m_saveInfoTextOldVersion.SetActive(false);

        if (InGameMenuController.Instance != null && InGameMenuController.Instance.m_previewTexture != null)
        {
            m_rawImagePreview.GetComponent<RawImage>().texture = InGameMenuController.Instance.m_previewTexture;
            UpdatePreviewSize(InGameMenuController.Instance.m_previewTexture);
        }
    }

    /// <summary>
    /// Fits the preview into a 560 by 315 box while keeping its aspect ratio. Images wider than
    /// 16:9 take the full width: 2000x1000 has ratio 2, giving 560 by 280. Others take the full
    /// height: 800x600 gives 420 by 315.
    /// </summary>
    private void UpdatePreviewSize(Texture2D texture)
    {
        if ((float)texture.width / (float)texture.height > (16f / 9f))
        {
            float heightRatio = (float)texture.height / (float)texture.width;
            m_rawImagePreview.GetComponent<RectTransform>().sizeDelta = new Vector2(560f, 560f * heightRatio);
        }
        else
        {
            float widthRatio = (float)texture.width / (float)texture.height;
            m_rawImagePreview.GetComponent<RectTransform>().sizeDelta = new Vector2(315f * widthRatio, 315f);
        }
    }

    /// <summary>
    /// Opens the file read-only and deserializes one GameSaveMetadata with XmlSerializer. The
    /// stream is closed on return, and malformed XML makes Deserialize throw to the caller.
    /// </summary>
    public static GameSaveMetadata LoadMetadata(string filepath)
    {
        // xml serializer
        using (FileStream file = new FileStream(filepath, FileMode.Open, FileAccess.Read))
        {
            var serializer = new XmlSerializer(typeof(GameSaveMetadata));
            GameSaveMetadata data = serializer.Deserialize(file) as GameSaveMetadata;
            return data;
        }
    }

    /// <summary>
    /// Adapter for the confirm button, whose listener takes no arguments.
    /// </summary>
    void StartLoadTitleScreenUnchecked()
    {
        StartLoadTitleScreen(true);
    }

    /// <summary>
    /// Does nothing when the field is empty or allowLoad is false.
    /// </summary>
    void StartLoadTitleScreen(bool allowLoad)
    {
        string file = m_limitedTextField.GetComponent<InputField>().text;
        
        if (!string.IsNullOrEmpty(file) && allowLoad)
        {
            // When the save needs checking, a successful CheckSave only clears the flag and
            // returns, so the player must confirm again to load. A failed check leaves the flag
            // set, so every later confirm checks again.
            if (m_testSave)
            {
                if (!CheckSave(file))
                {
                    return;
                }

                m_testSave = false;
                return;
            }

            // Sets this save as current and clears the level and scenario before raising the load
            // request and switching to main_scene_default.
            PlayerProfile.Instance.m_currentSave = file;
            PlayerProfile.Instance.m_currentLevel = null;
            PlayerProfile.Instance.m_currentScenario = null;
            StreamingAssetManager.GetInstance().m_loadRequested = true;

            SceneManager.LoadScene("main_scene_default");
        }
    }

    /// <summary>
    /// Test-loads the save through InGameMenuController.LoadSavedGame. On success it relabels
    /// confirm to load and returns true. Any exception is logged and shown as a reddish message in
    /// the addons text, and it returns false.
    /// </summary>
    public bool CheckSave(string loadFileName)
    {
        try
        {
            InGameMenuController.LoadSavedGame(loadFileName, DialogType.Load, string.Empty);

            m_buttonConfirm.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("LOAD_MAIN_MENU");

            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Save with uninstalled mods can't be loaded.");
            Debug.LogError(e.Message);
            Debug.LogError(e.StackTrace);

            m_saveInfoTextAddons.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("CAN_NOT_BE_LOADED_MODS");
            m_saveInfoTextAddons.GetComponent<Text>().color = new Color(1.0f, 0.5f, 0.4f);

            return false;
        }
    }


    // Update is called once per frame
    public void Update()
    {
        // Runs every frame. The delete button is visible only while the field holds a name and,
        // when an in-game menu exists, only while that menu's dialog type is Load.
        string file = m_limitedTextField.GetComponent<InputField>().text;

        m_buttonDelete.SetActive(!string.IsNullOrEmpty(file));

        if (InGameMenuController.Instance != null && InGameMenuController.Instance.m_activeDialogType != DialogType.Load)
        {
            m_buttonDelete.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the path from persistentDataPath and the settings' maps folder. A cloud copy is
    /// abandoned before the local file is deleted when the platform handles cloud saves in game.
    /// </summary>
    void Delete(string filename)
    {
        string dataPath = Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath);
        string filepath = Path.Combine(dataPath, filename);

        if (PlatformManager.Instance.CloudSavesHandledInGame())
        {
            PlatformManager.Instance.AbandonCloudSave(filename);
        }

        File.Delete(filepath);

        // After deleting, the list is refilled from the dev scenario folder in streaming assets
        // when that dialog is active, and from the maps folder otherwise.
        if (InGameMenuController.Instance != null)
        {
            if (InGameMenuController.Instance.m_activeDialogType == DialogType.LoadDevScenario)
            {
                GetComponentInChildren<FileList>().FillFileList(Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_scenariosPath), false, false);
            }
            else
            {
                GetComponentInChildren<FileList>().FillFileList(dataPath, false, false);
            }

        }
        else
        {
            GetComponentInChildren<FileList>().FillFileList(dataPath, false, false);
        }

        // Clearing the name makes Update hide the delete button on the next frame.
        m_limitedTextField.GetComponent<InputField>().text = string.Empty;
    }
}
