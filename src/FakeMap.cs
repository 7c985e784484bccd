/*
 * Keeps a small map as two parallel public lists, key i pairing with value i, so XmlSerializer can
 * store it. Lookups scan the keys in insertion order with Equals, and the XmlIgnore properties
 * stay out of the serialized form.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class FakeMap<T1, T2>
{
  public List<T1> m_keys;
  public List<T2> m_values;

  [XmlIgnore]
  public int Count
  {
    get
    {
      return this.m_keys.Count;
    }
  }

  [XmlIgnore]
  public bool Empty
  {
    get
    {
      return this.m_keys.Count == 0;
    }
  }

  [XmlIgnore]
  public T1[] DEBUG_KEYS
  {
    get
    {
      return this.m_keys.ToArray();
    }
  }

  [XmlIgnore]
  public T2[] DEBUG_VALUES
  {
    get
    {
      return this.m_values.ToArray();
    }
  }

  public FakeMap()
  {
    this.m_keys = new List<T1>();
    this.m_values = new List<T2>();
  }

  public void Clear()
  {
    this.m_keys.Clear();
    this.m_values.Clear();
  }

  /// <summary>
  /// An existing key has its value replaced at the same index. A new key goes to the end of both
  /// lists, which keeps them the same length.
  /// </summary>
  public void Put(T1 key, T2 value)
  {
    int index = 0;
    foreach (T1 m_key in this.m_keys)
    {
      if (m_key.Equals((object) key))
      {
        this.m_values[index] = value;
        return;
      }
      ++index;
    }
    this.m_keys.Add(key);
    this.m_values.Add(value);
  }

  /// <summary>
  /// Returns the removed value, or default(T2) when the key is absent.
  /// </summary>
  public T2 Remove(T1 key)
  {
    int index1 = 0;
    int index2 = -1;
    foreach (T1 m_key in this.m_keys)
    {
      if (m_key.Equals((object) key))
      {
        index2 = index1;
        break;
      }
      ++index1;
    }
    var obj = default(T2);
    if (index2 != -1)
    {
      this.m_keys.RemoveAt(index2);
      obj = this.m_values[index2];
      this.m_values.RemoveAt(index2);
    }
    return obj;
  }

  public bool ContainsKey(T1 key)
  {
    foreach (T1 m_key in this.m_keys)
    {
      if (m_key.Equals((object) key))
        return true;
    }
    return false;
  }

  /// <summary>
  /// A missing key yields default(T2), which can't be told apart from a stored default; use
  /// ContainsKey to check.
  /// </summary>
  public T2 this[T1 key]
  {
    get {
      int index = 0;
      foreach (T1 m_key in this.m_keys)
      {
        if (m_key.Equals((object) key))
          return this.m_values[index];
        ++index;
      }
      return default(T2);
    }
  }

  /// <summary>
  /// Index must be between 0 and Count - 1; the list throws otherwise.
  /// </summary>
  public T1 KeyAt(int index)
  {
    return this.m_keys[index];
  }

  public T2 ValueAt(int index)
  {
    return this.m_values[index];
  }
}
