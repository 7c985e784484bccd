using Steamworks;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Upload panel: choose a category, pick a folder, prefill title and description, show the preview
/// and start publishing.
/// </summary>
public class SteamWorkshopUploadController : MonoBehaviour
{
    public GameObject m_textFieldFolder;
    public GameObject m_textFieldName;
    public GameObject m_textFieldDescription;
    public GameObject m_imagePreview;
    public GameObject m_textPreviewHint;
    public GameObject m_textPublishedItemID;
    public GameObject m_browseButton;
    public GameObject m_uploadScenarioButton;
    public GameObject m_uploadModButton;
    public GameObject m_cancelButton;
    public GameObject m_uploadButton;
    public GameObject m_rightPanelUpload;
    public GameObject m_rightPanelInfo;
    public GameObject m_cover;

    public Texture m_texturePreview;

    string m_currentDirectory;

    /// <summary>
    /// Separate from the manager's query so selecting a folder does not disturb an upload in
    /// progress.
    /// </summary>
    CallResult<SteamUGCQueryCompleted_t> m_queryUGCDetailsReult;

    public WorkshopCategory m_workshopCategory;


    public void Start()
    {
        GetComponentInChildren<FileList>().SetFileSelectedDelegate(OnDirectorySelected);
        // Starts on the info panel with an empty file list until a category is chosen.
        OnCategorySelected(WorkshopCategory.NONE);
        m_queryUGCDetailsReult = CallResult<SteamUGCQueryCompleted_t>.Create(OnQueryUGCResultReady);

        m_browseButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            OnCategorySelected(WorkshopCategory.NONE);
            SteamWorkshopManager.Instance.OpenWorkshopWebpage();
        });

        m_uploadScenarioButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            OnCategorySelected(WorkshopCategory.SCENARIO);
        });

        m_uploadModButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            OnCategorySelected(WorkshopCategory.ADDON);
        });

        m_uploadButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1f);
            m_textPublishedItemID.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("WORKSHOP_UPDATING");
            // Goes through PlatformManager, which is expected to reach SteamWorkshopManager and
            // call back OnWorkshopUpdateFinished or OnWorkshopUpdateFailed.
            PlatformManager.Instance.UploadToWorkshop(this, m_workshopCategory, m_currentDirectory, m_textFieldName.GetComponentInChildren<InputField>().text, m_textFieldDescription.GetComponentInChildren<InputField>().text);
           
            // The cover blocks input until one of those callbacks hides it.
            m_cover.SetActive(true);
        });

        m_cancelButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
    }

    void OnCategorySelected(WorkshopCategory category)
    {
        m_workshopCategory = category;

        if (m_workshopCategory == WorkshopCategory.NONE)
        {
            m_rightPanelInfo.SetActive(true);
            m_rightPanelUpload.SetActive(false);
            GetComponentInChildren<FileList>().ClearFileList();
        }
        else if (m_workshopCategory == WorkshopCategory.ADDON)
        {
            m_rightPanelInfo.SetActive(false);
            m_rightPanelUpload.SetActive(true);
            GetComponentInChildren<FileList>().FillFileList(Path.Combine(Application.streamingAssetsPath, "Addons"), true);
            // Selects the first entry so the fields and preview fill immediately.
            GetComponentInChildren<FileList>().OnButtonAction(0, false);
        }
        else
        {
            m_rightPanelInfo.SetActive(false);
            m_rightPanelUpload.SetActive(true);
            GetComponentInChildren<FileList>().FillFileList(Path.Combine(Application.persistentDataPath, "Scenarios"), true);
            GetComponentInChildren<FileList>().OnButtonAction(0, false);
        }
    }

    public void OnDirectorySelected(string directoryName, bool allowLoad)
    {
        m_textFieldFolder.GetComponentInChildren<Text>().text = directoryName;
        m_currentDirectory = directoryName;

        PublishedFileId_t publishedFileID = SteamWorkshopManager.Instance.GetPublishedFileID(m_workshopCategory, directoryName);
        m_textPublishedItemID.GetComponentInChildren<Text>().text = "Steam published item ID: " + publishedFileID;
        // Published items take title and description from Steam; the cover stays up until
        // OnQueryUGCResultReady.
        if (publishedFileID != PublishedFileId_t.Invalid)
        {
            UGCQueryHandle_t handle = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { publishedFileID }, 1);
            var localResult = SteamUGC.SendQueryUGCRequest(handle);
            m_queryUGCDetailsReult.Set(localResult);
            m_cover.SetActive(true);
        }
        else
        {
            if (m_workshopCategory == WorkshopCategory.SCENARIO)
            {
                var path = Path.Combine(Application.persistentDataPath, Path.Combine(Path.Combine("Scenarios", directoryName), "ScenarioInfo.xml"));
                // Unpublished scenarios prefill from their ScenarioInfo.xml metadata.
                var scenario = MapList.LoadScenarioMetadata(path);
                m_textFieldName.GetComponentInChildren<InputField>().text = scenario.Name;
                m_textFieldDescription.GetComponentInChildren<InputField>().text = scenario.Description;
            }
            else
            {
                m_textFieldName.GetComponentInChildren<InputField>().text = string.Empty;
                m_textFieldDescription.GetComponentInChildren<InputField>().text = string.Empty;
            }
            m_cover.SetActive(false);
        }

        string path_image = (m_workshopCategory == WorkshopCategory.ADDON ? Path.Combine(Application.streamingAssetsPath, Path.Combine(Path.Combine("Addons", directoryName), "preview.png"))
            : Path.Combine(Application.persistentDataPath, Path.Combine(Path.Combine("Scenarios", directoryName), "preview.png")));

        if (!File.Exists(path_image))
        {
            // Try to extract
            string modPath = Path.Combine(Application.persistentDataPath, Path.Combine("Scenarios", directoryName));
            string zipPath = Path.Combine(modPath, "Scenario.zip");
            if (File.Exists(zipPath))
            {
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipPath))
                {
                    foreach (Ionic.Zip.ZipEntry e in zip)
                    {
                        // Extracts every entry whose name contains "png", overwriting existing
                        // files, then re-checks the preview path.
                        if (e.FileName.Contains("png"))
                            e.Extract(modPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
        }

        if (File.Exists(path_image))
        {
            // The previous preview texture is destroyed first so repeated selections do not
            // accumulate textures.
            if (m_texturePreview != null)
                DestroyImmediate(m_texturePreview);

            WWW localFile = new WWW("file://" + path_image);
            // Blocks the main thread until the local file finishes loading.
            while (!localFile.isDone)
            {

            }

            // The 16x16 size is a placeholder; LoadImageIntoTexture resizes it to the image.
            Texture2D texture = new Texture2D(16, 16, TextureFormat.ARGB32, true);
            localFile.LoadImageIntoTexture(texture);
            texture.filterMode = FilterMode.Trilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            m_texturePreview = texture;

            m_imagePreview.GetComponent<RawImage>().texture = m_texturePreview;
            // Fixed 100-unit height with width by aspect ratio; a 200x100 image gives 200x100.
            m_imagePreview.GetComponent<RectTransform>().sizeDelta = new Vector2(100.0f * ((float)m_texturePreview.width / (float)m_texturePreview.height), 100);

            m_textPreviewHint.SetActive(false);
            m_imagePreview.SetActive(true);
        }
        else
        {
            m_textPreviewHint.SetActive(true);
            m_imagePreview.SetActive(false);
        }
    }

    public void OnQueryUGCResultReady(SteamUGCQueryCompleted_t query, bool bl)
    {
        SteamUGCDetails_t details = new SteamUGCDetails_t();
        // Index 0 is the single ID queried in OnDirectorySelected.
        SteamUGC.GetQueryUGCResult(query.m_handle, 0, out details);

        m_textFieldName.GetComponentInChildren<InputField>().text = details.m_rgchTitle;
        m_textFieldDescription.GetComponentInChildren<InputField>().text = details.m_rgchDescription;
        m_cover.SetActive(false);
    }

    public void OnWorkshopUpdateFailed()
    {
        m_cover.SetActive(false);
        m_textPublishedItemID.GetComponentInChildren<Text>().text = "Update failed!";
    }

    public void OnWorkshopUpdateFinished()
    {
        m_cover.SetActive(false);
        m_textPublishedItemID.GetComponentInChildren<Text>().text = "Update successful!";
    }
}
