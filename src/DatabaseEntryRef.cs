using System.ComponentModel;
using System.Xml.Serialization;

using UnityEngine;

/// <summary>
/// This class here is used in situations where a DatabaseEntry object needs to
/// point to another DatabaseItem object. It will store the ID of the entry
/// pointing to that object and cache the object once it is looked up.
/// </summary>
public class DatabaseEntryRef<T> where T : DatabaseEntry
{
    private DatabaseEntryRef() { }

    /// <summary>
    /// value is dereferenced, so it must be non-null. The cache is pre-filled, so Entry never looks
    /// this one up.
    /// </summary>
    public DatabaseEntryRef(T value)
    {
        this.m_id = value.DatabaseID;
        this.m_cachedEntry = value;
        this.m_entryHasBeenCached = true;
    }

    private ID m_id;

    private T m_cachedEntry;
    private bool m_entryHasBeenCached;

    /// <summary>
    /// One instance shared by every caller. Its ID is unset, so IsValid is false.
    /// </summary>
    private static readonly DatabaseEntryRef<T> sm_empty = new DatabaseEntryRef<T>();
    public static DatabaseEntryRef<T> Empty
    {
        get { return sm_empty; }
    }

    public bool IsValid { get { return !ID.IsNullOrNoID(this.m_id); } }

    public T Entry
    {
        get
        {
            // A separate flag lets a null result count as cached, so a failed lookup is not
            // retried.
            if(!this.m_entryHasBeenCached)
            {
                CacheEntry();
                this.m_entryHasBeenCached = true;
            }

            return m_cachedEntry;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlText]
    public string XmlID
    {
        get { return (ID.IsNullOrNoID(m_id) ? ID.NoID : m_id).ToString(); }
        // Does not clear the cache flag. An entry cached earlier stays even if the ID changes.
        set { m_id = ID.CreateID(value); }
    }

    public void CacheEntry()
    {
        // Set before the lookup so that a failed lookup is also not repeated.
        this.m_entryHasBeenCached = true;

        if(ID.IsNullOrNoID(this.m_id))
        {
            // We checked, but DatabaseEntryRef is pointing to NoID
            this.m_cachedEntry = null;
            return;
        }

        m_cachedEntry = Database.Instance.GetEntry<T>(this.m_id);
        // Entry then returns null for this reference.
        if(m_cachedEntry == null)
        {
            Debug.LogError("Invalid Database Entry ID: " + m_id);
        }
    }

    /// <summary>
    /// Both conversions dereference entryRef, so converting a null reference throws
    /// NullReferenceException. Converting to T triggers the lookup.
    /// </summary>
    public static implicit operator ID(DatabaseEntryRef<T> entryRef)
    {
        return entryRef.m_id;
    }

    public static implicit operator T(DatabaseEntryRef<T> entryRef)
    {
        return entryRef.Entry;
    }

    public override string ToString()
    {
        return "DatabaseEntryRef --> " + m_id;
    }

}
