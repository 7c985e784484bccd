// Stand-in for the Steam client API (Steamworks.NET shape): stats, cloud files, workshop and overlay calls; the Steam client is not running here, so each gives its failure value.
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool SetStat(string pchName, int nData)
        {
            return false;
        }

        /// <summary>
        /// pData is always 0 and the result is always false, whatever the name. In Steamworks.NET
        /// the call asks the Steam client, which fills pData with the stat's stored value and
        /// returns true when the stat is found.
        /// </summary>
        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }
    }

    /// <summary>No cloud files.</summary>
    public static class SteamRemoteStorage
    {
        public static int GetFileCount()
        {
            return 0;
        }

        public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
        {
            pnFileSizeInBytes = 0;
            return string.Empty;
        }

        public static long GetFileTimestamp(string pchFile)
        {
            return 0;
        }

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            return 0;
        }

        /// <summary>
        /// Nothing is written and the result is false for any file and data. In Steamworks.NET the
        /// bytes go to the user's Steam Cloud storage, and true means the write succeeded.
        /// </summary>
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            return false;
        }

        public static bool FileDelete(string pchFile)
        {
            return false;
        }

        public static SteamAPICall_t EnumerateUserSubscribedFiles(uint unStartIndex)
        {
            return SteamAPICall_t.Invalid;
        }
    }

    /// <summary>No subscribed items, no installed items, every request an invalid handle.</summary>
    public static class SteamUGC
    {
        public static uint GetNumSubscribedItems()
        {
            return 0;
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            return 0;
        }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID)
        {
            return 0;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = string.Empty;
            punTimeStamp = 0;
            return false;
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            return SteamAPICall_t.Invalid;
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            return UGCQueryHandle_t.Invalid;
        }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            return SteamAPICall_t.Invalid;
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = new SteamUGCDetails_t();
            return false;
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            return UGCUpdateHandle_t.Invalid;
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle)
        {
            return false;
        }

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription)
        {
            return false;
        }

        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder)
        {
            return false;
        }

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile)
        {
            return false;
        }

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            return SteamAPICall_t.Invalid;
        }
    }

    /// <summary>No overlay: nothing is opened.</summary>
    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string pchURL)
        {
        }
    }
}
