/*
 * Refers to a database entry by ID and resolves it lazily: the first Entry read looks the ID up in
 * Database.Instance and caches the result in this value. Being a struct, the cache lives only in
 * the copy that was read, so earlier copies resolve again on their own. XML holds just the ID,
 * inside a GameDBPointer child element.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public struct GameDBPointer<T> : IXmlSerializable where T : DatabaseEntry
{
  public ID m_id;
  private T m_cachedEntry;
  private bool m_entryHasBeenCached;
  public static readonly GameDBPointer<T> Null = default(GameDBPointer<T>);

  public GameDBPointer(T entry)
  {
    // A null entry gives NoID and counts as already cached, so Entry returns default(T) without a
    // lookup.
    if ((object) entry == null)
    {
      this.m_cachedEntry = default (T);
      this.m_id = ID.NoID;
      this.m_entryHasBeenCached = true;
    }
    else
    {
      this.m_cachedEntry = entry;
      this.m_id = this.m_cachedEntry.DatabaseID;
      this.m_entryHasBeenCached = true;
    }
  }

  public bool IsValid
  {
    get
    {
      return !ID.IsNullOrNoID(this.m_id);
    }
  }

  public T Entry
  {
    get
    {
      if (!this.m_entryHasBeenCached)
      {
        this.CacheEntry();
        this.m_entryHasBeenCached = true;
      }
      return this.m_cachedEntry;
    }
  }

  public static implicit operator GameDBPointer<T>(T entry)
  {
    return new GameDBPointer<T>(entry);
  }

  public static bool operator ==(GameDBPointer<T> v1, GameDBPointer<T> v2)
  {
    // Two pointers without a usable ID compare equal regardless of their other fields.
    if (!v1.IsValid && !v2.IsValid)
      return true;
    return (object) v1.m_id == (object) v2.m_id;
  }

  public static bool operator !=(GameDBPointer<T> v1, GameDBPointer<T> v2)
  {
    if (!v1.IsValid && !v2.IsValid)
      return false;
    return !((object) v1.m_id == (object) v2.m_id);
  }

  /// <summary>
  /// Queries the database on every read and ignores the cached entry.
  /// </summary>
  public bool IsDeleted
  {
    get
    {
      return (object) Database.Instance.GetEntry<T>(this.m_id) == null;
    }
  }

  public void CacheEntry()
  {
    // The flag is set before the lookup, so a failed lookup throws once, and later Entry reads on
    // the same value return default(T) without retrying.
    this.m_entryHasBeenCached = true;
    if (ID.IsNullOrNoID(this.m_id))
    {
      this.m_cachedEntry = default (T);
    }
    else
    {
      this.m_cachedEntry = Database.Instance.GetEntry<T>(this.m_id);
      if ((object) this.m_cachedEntry == null)
        throw new Exception("Invalid Database Entry ID: " + (object) this.m_id);
    }
  }

  public XmlSchema GetSchema()
  {
    return (XmlSchema) null;
  }

  public void WriteXml(XmlWriter writer)
  {
    writer.WriteStartElement("GameDBPointer");
    // A null ID is written as an empty attribute.
    writer.WriteAttributeString("ID", this.m_id == null ? string.Empty : this.m_id.ToString());
    writer.WriteEndElement();
  }

  public void ReadXml(XmlReader reader)
  {
    // Depth of the wrapper element the serializer handed over; the child element holds the ID.
    int depth = reader.Depth;
    reader.ReadToDescendant("GameDBPointer");
    this.m_id = ID.CreateID(reader.GetAttribute("ID"));
    // XmlSerializer reads on after the wrapper element: leave the reader past its end tag.
    while (reader.Depth > depth) reader.Read();
    // Moves past the wrapper's end tag.
    reader.Read();
  }

  public bool Equals(GameDBPointer<T> other)
  {
    return object.Equals((object) this.m_id, (object) other.m_id);
  }

  public override bool Equals(object obj)
  {
    if (object.ReferenceEquals((object) null, obj))
      return false;
    return obj is GameDBPointer<T> && this.Equals((GameDBPointer<T>) obj);
  }

  /// <summary>
  /// Matches Equals, which also compares only the ID; a null ID hashes to 0.
  /// </summary>
  public override int GetHashCode()
  {
    return this.m_id != null ? this.m_id.GetHashCode() : 0;
  }

  public override string ToString()
  {
    return "->" + (object) this.m_id;
  }
}
