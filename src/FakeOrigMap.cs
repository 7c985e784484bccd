/*
 * Same map contract as FakeMap, but stored as one serializable list of key-value pair objects,
 * searched linearly with Equals in insertion order. Remove here returns nothing.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class FakeOrigMap<T1, T2>
{
  public List<FakeOrigMap<T1, T2>.FakeMapPair> m_data;

  [XmlIgnore]
  public int Count
  {
    get
    {
      return this.m_data.Count;
    }
  }

  [XmlIgnore]
  public bool Empty
  {
    get
    {
      return this.m_data.Count == 0;
    }
  }

  public FakeOrigMap()
  {
    this.m_data = new List<FakeOrigMap<T1, T2>.FakeMapPair>();
  }

  public void Put(T1 key, T2 value)
  {
    foreach (FakeOrigMap<T1, T2>.FakeMapPair m_datum in this.m_data)
    {
      if (m_datum.m_key.Equals((object) key))
      {
        // FakeMapPair is a class, so setting the field on the loop variable updates the stored
        // pair in place.
        m_datum.m_value = value;
        return;
      }
    }
    this.m_data.Add(new FakeOrigMap<T1, T2>.FakeMapPair() {
      m_key = key,
      m_value = value
    });
  }

  public void Remove(T1 key)
  {
    FakeOrigMap<T1, T2>.FakeMapPair fakeMapPair = (FakeOrigMap<T1, T2>.FakeMapPair) null;
    foreach (FakeOrigMap<T1, T2>.FakeMapPair m_datum in this.m_data)
    {
      if (m_datum.m_key.Equals((object) key))
      {
        fakeMapPair = m_datum;
        break;
      }
    }
    // An absent key leaves the list unchanged.
    if (fakeMapPair == null)
      return;
    this.m_data.Remove(fakeMapPair);
  }

  public bool ContainsKey(T1 key)
  {
    foreach (FakeOrigMap<T1, T2>.FakeMapPair m_datum in this.m_data)
    {
      if (m_datum.m_key.Equals((object) key))
        return true;
    }
    return false;
  }

  public T2 this[T1 key]
  {
    get {
      foreach (FakeOrigMap<T1, T2>.FakeMapPair m_datum in this.m_data)
      {
        if (m_datum.m_key.Equals((object) key))
          return m_datum.m_value;
      }
      // Absent keys yield default(T2).
      return default(T2);
    }
  }

  /// <summary>
  /// Public fields and a parameterless constructor let XmlSerializer write and read each pair.
  /// </summary>
  public class FakeMapPair
  {
    public T1 m_key;
    public T2 m_value;
  }
}
