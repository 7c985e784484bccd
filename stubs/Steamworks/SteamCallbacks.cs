// Stand-in for the Steam client API (Steamworks.NET shape): call results and their result structs; the Steam client is not running here, so every call fails and its call result reports the failure from the next SteamAPI.RunCallbacks.
namespace Steamworks
{
    /// <summary>
    /// Waits for the result of an asynchronous Steam call. No Steam client runs here, so every call
    /// returns the invalid handle: the handler is told that the call failed (an I/O failure with an
    /// empty result) from the next SteamAPI.RunCallbacks, as a client delivers a call's result; a
    /// second Set before then replaces the first.
    /// </summary>
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        private CallResult(APIDispatchDelegate func)
        {
            m_Func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            return new CallResult<T>(func);
        }

        public void Set(SteamAPICall_t hAPICall)
        {
            m_hAPICall = hAPICall;
            if (hAPICall.m_SteamAPICall == SteamAPICall_t.Invalid.m_SteamAPICall)
            {
                SteamAPI.QueueCallResult(this, () => m_Func(default(T), true));
            }
        }
    }

    public struct RemoteStorageGetPublishedFileDetailsResult_t
    {
    }

    public struct RemoteStorageEnumerateUserSubscribedFilesResult_t
    {
        public int m_nResultsReturned;
        public PublishedFileId_t[] m_rgPublishedFileId;
    }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SteamUGCDetails_t
    {
        public EResult m_eResult;
        public string m_rgchTitle;
        public string m_rgchDescription;
    }
}
