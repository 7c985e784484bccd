// Stand-in for the Steam client API (Steamworks.NET shape): IDs, handles and enums; the Steam client is not running here.
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public override string ToString()
        {
            return m_AppId.ToString();
        }
    }

    public struct PublishedFileId_t : System.IEquatable<PublishedFileId_t>
    {
        public static readonly PublishedFileId_t Invalid = new PublishedFileId_t(0);

        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value)
        {
            m_PublishedFileId = value;
        }

        public override string ToString()
        {
            return m_PublishedFileId.ToString();
        }

        public override bool Equals(object other)
        {
            return other is PublishedFileId_t && this == (PublishedFileId_t)other;
        }

        public bool Equals(PublishedFileId_t other)
        {
            return m_PublishedFileId == other.m_PublishedFileId;
        }

        public override int GetHashCode()
        {
            return m_PublishedFileId.GetHashCode();
        }

        public static bool operator ==(PublishedFileId_t x, PublishedFileId_t y)
        {
            return x.m_PublishedFileId == y.m_PublishedFileId;
        }

        public static bool operator !=(PublishedFileId_t x, PublishedFileId_t y)
        {
            return !(x == y);
        }

        public static explicit operator PublishedFileId_t(ulong value)
        {
            return new PublishedFileId_t(value);
        }

        public static explicit operator ulong(PublishedFileId_t that)
        {
            return that.m_PublishedFileId;
        }
    }

    /// <summary>Handle of an asynchronous call; 0 is the invalid handle every call here returns.</summary>
    public struct SteamAPICall_t
    {
        /// <summary>
        /// Internal here, so only this assembly can use it. The struct also has no == or !=, so
        /// handles are compared through m_SteamAPICall, as CallResult.Set does. In Steamworks.NET,
        /// Invalid is public with the same value 0, and the struct has equality operators.
        /// </summary>
        internal static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }

        public override string ToString()
        {
            return m_SteamAPICall.ToString();
        }
    }

    public struct UGCQueryHandle_t
    {
        internal static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(0xffffffffffffffff);

        public ulong m_UGCQueryHandle;

        public UGCQueryHandle_t(ulong value)
        {
            m_UGCQueryHandle = value;
        }

        public override string ToString()
        {
            return m_UGCQueryHandle.ToString();
        }
    }

    public struct UGCUpdateHandle_t
    {
        internal static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(0xffffffffffffffff);

        public ulong m_UGCUpdateHandle;

        public UGCUpdateHandle_t(ulong value)
        {
            m_UGCUpdateHandle = value;
        }

        public override string ToString()
        {
            return m_UGCUpdateHandle.ToString();
        }
    }

    /// <summary>
    /// Only two values here. Steamworks.NET's EResult also has the failure codes.
    /// </summary>
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
    }
}
