using System.Collections.Generic;

/// <summary>
/// Key of a database entry. CreateID hands out one shared instance per string, so IDs made from the
/// same text are also the same object (GameDBPointer compares ID references); Equals and
/// GetHashCode compare the text, so DatabaseTable lookups work either way.
/// </summary>
public class ID
{
    private static Dictionary<string, ID> sm_ids = new Dictionary<string, ID>();

    /// <summary>
    /// The empty ID. It is written as an empty string, and null or empty text reads back as NoID.
    /// </summary>
    public static readonly ID NoID = new ID(string.Empty);

    private readonly string m_id;

    private ID(string id)
    {
        m_id = id;
    }

    public static ID CreateID(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return NoID;
        }

        // IDs are also made while save games or paths are read off the main thread.
        lock (sm_ids)
        {
            ID result;
            if (!sm_ids.TryGetValue(id, out result))
            {
                result = new ID(id);
                sm_ids.Add(id, result);
            }
            return result;
        }
    }

    public static bool IsNullOrNoID(ID id)
    {
        return id == null || id.Equals(NoID);
    }

    public override bool Equals(object obj)
    {
        ID other = obj as ID;
        return other != null && other.m_id == m_id;
    }

    public override int GetHashCode()
    {
        return m_id.GetHashCode();
    }

    public override string ToString()
    {
        return m_id;
    }

    public static implicit operator string(ID id)
    {
        return id == null ? null : id.m_id;
    }
}
