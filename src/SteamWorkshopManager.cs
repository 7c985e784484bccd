using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Singleton bridge between the game and the Steam Workshop: loads subscribed items into the
/// database or the scenario list, and runs the create-or-update publish flow for one local folder
/// at a time.
/// </summary>
public class SteamWorkshopManager : MonoBehaviour
{

    /// <summary>
    /// Never created in OnEnable, so it must not be Set before being assigned.
    /// </summary>
    CallResult<RemoteStorageGetPublishedFileDetailsResult_t> m_remoteStorageGetPublishedFileDetailsResult;
    CallResult<RemoteStorageEnumerateUserSubscribedFilesResult_t> m_remoteStorageEnumerateUserSubscribedFilesResult;
    CallResult<SteamUGCQueryCompleted_t> m_queryUGCDetailsForUploadResult;
    CallResult<CreateItemResult_t> m_createItemResult;
    CallResult<SubmitItemUpdateResult_t> m_submitItemUpdateResult;

    /// <summary>
    /// Holds only the most recent caller; a second upload started before the first finishes
    /// redirects both results to the newer controller.
    /// </summary>
    SteamWorkshopUploadController m_callbackController;

    /// <summary>
    /// These fields carry one upload's state across the async Steam callbacks, so starting another
    /// upload mid-flight overwrites them.
    /// </summary>
    public string m_currentUpdateDirectory = null;
    public PublishedFileId_t m_currentUpdateItemID = PublishedFileId_t.Invalid;
    public string m_currentTitle;
    public string m_currentDescription;
    public WorkshopCategory m_workshopCategory;
    public List<string> m_scenarioPaths;

    static SteamWorkshopManager sm_instance;
    public static SteamWorkshopManager Instance
    {
        get
        {
            if (sm_instance == null)
            {
                // Created on first access when no instance exists yet; Awake then runs on the new
                // component and adopts it.
                sm_instance = new GameObject("SteamWorkshopManager").AddComponent<SteamWorkshopManager>();
            }
            return sm_instance;
        }
    }

    void Awake()
    {
        if (sm_instance == null)
        {
            sm_instance = this;
            m_scenarioPaths = new List<string>();
            DontDestroyOnLoad(this);
        }
        else
        {
            // A second copy in a loaded scene removes itself, keeping the first instance and its
            // scenario list.
            DestroyImmediate(gameObject);
        }
    }

    void OnEnable()
    {
        // CallResults are created here rather than in Awake, so re-enabling replaces them and
        // drops any pending result.
        m_remoteStorageEnumerateUserSubscribedFilesResult = CallResult<RemoteStorageEnumerateUserSubscribedFilesResult_t>.Create(OnRemoteStorageEnumerateUserSubscribedFilesResult);
        m_queryUGCDetailsForUploadResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnQueryUGCForUploadResultReady);
        m_createItemResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
        m_submitItemUpdateResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdateResult);
    }

    public void RequestSubscribedItems()
    {
        // Older path that enumerates via remote storage; its result handler reloads languages
        // after reading the files.
        SteamAPICall_t handle = SteamRemoteStorage.EnumerateUserSubscribedFiles(0);
        m_remoteStorageEnumerateUserSubscribedFilesResult.Set(handle);
    }

    public void GetSubscribedItems()
    {
        // Returns the count of subscribed items; the array is sized to it so GetSubscribedItems
        // fills exactly that many entries.
        uint subscribedItems = SteamUGC.GetNumSubscribedItems();
        PublishedFileId_t[] list = new PublishedFileId_t[subscribedItems];
        SteamUGC.GetSubscribedItems(list, subscribedItems);

        int numLoadedMods = 0;
        // The tweakable holds whitespace-separated folder fragments; split on any whitespace,
        // empty entries dropped. Null when the entry is absent, which disables the check.
        string[] incompatibleMods = Database.Instance.GetEntry<GameDBTweakableString>("TWEAKABLE_INCOMPATIBLE_WORKSHOP_MODS") == null ? null : Database.Instance.GetEntry<GameDBTweakableString>("TWEAKABLE_INCOMPATIBLE_WORKSHOP_MODS").Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < subscribedItems; ++i)
        {
            var id = list[i];

            ulong state = SteamUGC.GetItemState(id);

            Debug.Log("Workshop - subscribed item " + id + "State: " + state);

            // Each item is loaded inside its own try so one broken item is logged and the rest
            // still load.
            try
            {
                ulong punSizeOnDisk;
                string pchFolder;
                uint punTimeStamp;
                SteamUGC.GetItemInstallInfo(id, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);
                Debug.LogWarning("Loading database from WORKSHOP path: " + pchFolder);

                // Don't load scenarios from core db
                if (File.Exists(Path.Combine(pchFolder, "ScenarioInfo.xml")))
                {
                    // Folders with ScenarioInfo.xml are only recorded as scenario paths and never
                    // read into the database.
                    m_scenarioPaths.Add(pchFolder);
                }
                else
                {
                    string path = Path.Combine(pchFolder, Path.Combine("Database", "ModAddon.xml"));

                    // Check for incompatible stuff...
                    bool modIsIncompatible = false;
                    if (incompatibleMods != null)
                    {
                        foreach (string incompatibleMod in incompatibleMods)
                        {
                            // Substring match against the full install path, so a fragment like a
                            // numeric ID also matches any longer path containing it.
                            if (pchFolder.Contains(incompatibleMod))
                                modIsIncompatible = true;
                        }
                    }

                    if (File.Exists(path))
                    {
                        if (modIsIncompatible)
                            Database.Instance.CheckDatabaseFile(path, true);
                        else
                        {
                            Database.Instance.ReadFiles(pchFolder, true);
                            numLoadedMods++;
                        }
                    }
                    // Otherwise, just load it.
                    else if (!modIsIncompatible)
                    {
                        Database.Instance.ReadFiles(pchFolder, true);
                        numLoadedMods++;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                Debug.LogError(e.StackTrace);
            }
        }

        // The count covers only folders handed to ReadFiles, excluding scenarios and skipped mods.
        AnalyticsManager.Instance.CreateEvent(AnalyticsData.AnEvent.ModsLoaded, AnalyticsData.AData.ModCount, numLoadedMods);
    }

    public void DeleteFile(string filename)
    {
        var delete = SteamRemoteStorage.FileDelete(filename);
    }


    void OnRemoteStorageEnumerateUserSubscribedFilesResult(RemoteStorageEnumerateUserSubscribedFilesResult_t pCallback, bool bIOFailure)
    {
        Debug.LogWarning("OnRemoteStorageEnumerateUserSubscribedFilesResult");

        // Indexes up to m_nResultsReturned, the number of IDs actually present in this result
        // page.
        for (int i = 0; i < pCallback.m_nResultsReturned; ++i)
        {
            var id = pCallback.m_rgPublishedFileId[i];

            try
            {
                ulong punSizeOnDisk = 0;
                string pchFolder = string.Empty;
                uint cchFolderSize = 512;
                uint punTimeStamp = 0;

                ulong state = SteamUGC.GetItemState(id);

                Debug.Log("Workshop - subscribed item " + id + "state: " + state);

                SteamUGC.GetItemInstallInfo(id, out punSizeOnDisk, out pchFolder, cchFolderSize, out punTimeStamp);

                // Items not yet installed report no folder and are logged instead of read.
                if (!String.IsNullOrEmpty(pchFolder))
                {
                    Debug.Log("(DEPRECATED) Loading database from WORKSHOP path: " + pchFolder);

                    // Don't load scenarios from core db
                    if (File.Exists(Path.Combine(pchFolder, "ScenarioInfo.xml")))
                    {
                        m_scenarioPaths.Add(pchFolder);
                    }
                    else
                    {
                        Database.Instance.ReadFiles(pchFolder, true);
                    }
                }
                else
                {
                    Debug.LogError("Workshop ID with no path! " + id);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        // Runs after every subscribed database is read so add-on string tables are included before
        // the language switch.
        try
        {
            // Must be called once all languages are loaded.
            StringTable.GetInstance().LoadLanguages();
            StringTable.GetInstance().SwitchLanguage(PlayerProfile.Instance.GetCurrentLanguage());
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    public void CreateWorkshopItem(SteamWorkshopUploadController callbackController, WorkshopCategory workshopCategory, string directory, string title, string description)
    {
        m_callbackController = callbackController;
        m_workshopCategory = workshopCategory;
        m_currentUpdateDirectory = directory;
        // A saved ID in the folder decides between updating that item and creating a new one.
        m_currentUpdateItemID = GetPublishedFileID(m_workshopCategory, m_currentUpdateDirectory);
        m_currentTitle = title;
        m_currentDescription = description;

        if (m_currentUpdateItemID == PublishedFileId_t.Invalid)
        {
            Debug.LogWarning("Addon folder " + m_currentUpdateDirectory + " is not tracked in workshop, requesting new ID");
            SteamAPICall_t handle = SteamUGC.CreateItem(new AppId_t(868360), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
            m_createItemResult.Set(handle);
        }
        else
        {
            // An existing ID is first queried so an item deleted on Steam falls back to creating a
            // new one.
            UGCQueryHandle_t handleUGCQuery = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { m_currentUpdateItemID }, 1);
            var handleUGCQueryResult = SteamUGC.SendQueryUGCRequest(handleUGCQuery);
            m_queryUGCDetailsForUploadResult.Set(handleUGCQueryResult);
        }
    }

    public void OnQueryUGCForUploadResultReady(SteamUGCQueryCompleted_t query, bool bl)
    {
        SteamUGCDetails_t details = new SteamUGCDetails_t();
        // Only index 0 is read because the query was built with exactly one ID.
        SteamUGC.GetQueryUGCResult(query.m_handle, 0, out details);

        if (details.m_eResult == EResult.k_EResultOK)
        {
            UpdateItem(new AppId_t(868360), m_currentUpdateItemID, m_currentTitle, m_currentDescription, GetUpdateFolder());
        }
        else
        {
            Debug.LogWarning("Workshop item " + m_currentUpdateItemID + " is invalid (" + details.m_eResult + "), requesting new ID");
            SteamAPICall_t handle = SteamUGC.CreateItem(new AppId_t(868360), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
            m_createItemResult.Set(handle);
        }
    }

    /// <summary>
    /// Addons live under StreamingAssets, scenarios under persistentDataPath; both keep the ID in
    /// steam_workshop_id.txt.
    /// </summary>
    public PublishedFileId_t GetPublishedFileID(WorkshopCategory workshopCategory, string modDirectory)
    {
        var path = (workshopCategory == WorkshopCategory.ADDON ? Path.Combine(Application.streamingAssetsPath, Path.Combine(Path.Combine("Addons", modDirectory), "steam_workshop_id.txt"))
            : Path.Combine(Application.persistentDataPath, Path.Combine(Path.Combine("Scenarios", modDirectory), "steam_workshop_id.txt")));

        if (File.Exists(path))
        {
            StreamReader reader = new StreamReader(path);
            string idString = reader.ReadToEnd();
            reader.Close();
            // Parses as uint, so IDs above uint range or with surrounding whitespace throw here.
            return (PublishedFileId_t)uint.Parse(idString);
        }
        return PublishedFileId_t.Invalid;
    }

    public string GetUpdateFolder()
    {
        return m_workshopCategory == WorkshopCategory.ADDON ? Path.Combine(Application.streamingAssetsPath, Path.Combine("Addons", m_currentUpdateDirectory)) 
            : Path.Combine(Application.persistentDataPath, Path.Combine("Scenarios", m_currentUpdateDirectory));
    }

    void OnCreateItemResult(CreateItemResult_t callback, bool b)
    {
        if (callback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
        {
            // The legal-agreement page is shown whenever Steam flags it, before checking success.
            SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
        }

        if (callback.m_eResult == EResult.k_EResultOK)
        {
            PublishedFileId_t fileId = callback.m_nPublishedFileId;
            m_currentUpdateItemID = fileId;

            // Save the ID
            string updateFolder = GetUpdateFolder();
            var path = Path.Combine(updateFolder, "steam_workshop_id.txt");
            StreamWriter writer = new StreamWriter(path, false);
            writer.Write(fileId);
            writer.Close();

            Debug.LogWarning("New item ID " + m_currentUpdateItemID);
            UpdateItem(new AppId_t(868360), m_currentUpdateItemID, m_currentTitle, m_currentDescription, updateFolder);
        }
        else
        {
            Debug.LogError("OnCreateItemResult " + callback.m_eResult);
            m_callbackController.OnWorkshopUpdateFailed();
        }
    }

    public void UpdateItem(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID, string title, string description, string pathContent)
    {
        var updateHandle = SteamUGC.StartItemUpdate(nConsumerAppId, nPublishedFileID);
        SteamUGC.SetItemTitle(updateHandle, title);
        SteamUGC.SetItemDescription(updateHandle, description);
        // Uploads the whole folder, including steam_workshop_id.txt.
        SteamUGC.SetItemContent(updateHandle, pathContent);

        string previewImgPath = Path.Combine(pathContent, "preview.png");
        // preview.png is expected at the folder root.
        SteamUGC.SetItemPreview(updateHandle, previewImgPath);

        var updateResult = SteamUGC.SubmitItemUpdate(updateHandle, "Update");
        m_submitItemUpdateResult.Set(updateResult);
    }

    void OnSubmitItemUpdateResult(SubmitItemUpdateResult_t callback, bool b)
    {
        if (callback.m_eResult == EResult.k_EResultOK)
        {
            PublishedFileId_t fileId = callback.m_nPublishedFileId;

            // Opens the item page in the overlay on success; the agreement page, if needed, opens
            // after it.
            SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + fileId);
            if (callback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
            {
                SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
            }

            m_callbackController.OnWorkshopUpdateFinished();
        }
        else
        {
            Debug.LogError("OnCreateItemResult " + callback.m_eResult);
            m_callbackController.OnWorkshopUpdateFailed();
        }
    }

    public void OpenWorkshopWebpage()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/workshop/browse/?appid=868360");
    }

}
