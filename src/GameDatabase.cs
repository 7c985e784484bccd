using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// The game database: every GameDB* entry read from the XML files in the Database folder of the
/// game data and of each addon. A file's root element holds one child element per entry, named by
/// the entry type and keyed by its ID attribute; DatabaseEntryFactory builds the entry from it.
/// Entries read later (addons) replace earlier entries of the same type and ID.
/// </summary>
public class Database
{
    private static Database sm_instance = new Database();

    public static Database Instance
    {
        get
        {
            return sm_instance;
        }
    }

    /// <summary>
    /// Problems shown with the version text (addon checks, code mods, unreadable entries).
    /// </summary>
    public static List<string> sm_errors = new List<string>();

    /// <summary>
    /// Problems found while the last save game was loaded.
    /// </summary>
    public static List<string> sm_loadErrors = new List<string>();

    /// <summary>
    /// Broken references found in mod or addon data.
    /// </summary>
    public static List<string> sm_modErrors = new List<string>();

    /// <summary>
    /// Addon folders whose path contains one of these strings are not loaded.
    /// </summary>
    public static List<string> sm_skipAddonFoldersFilter = new List<string>();

    /// <summary>
    /// The root folder being read, kept by entries that load files relative to it (GameDBAsset).
    /// </summary>
    public static string sm_currentDirectory;

    /// <summary>
    /// One table per entry type, in the order the types were first read. A replaced entry keeps
    /// its place, so GetEntries returns the entries in load order.
    /// </summary>
    private Dictionary<Type, DatabaseTable> m_tables = new Dictionary<Type, DatabaseTable>();

    private Database() { }

    /// <summary>
    /// Set by PostLoad once the game data and the addons have been read and linked.
    /// </summary>
    public bool Loaded { get; private set; }

    /// <summary>
    /// Reads every *.xml file in root/Database, in file name order. An entry that cannot be read is
    /// logged and skipped, and the rest of the file is still read.
    /// </summary>
    public void ReadFiles(string root, bool addon)
    {
        sm_currentDirectory = root;

        string databasePath = Path.Combine(root, "Database");

        // Addons that only bring code have no Database folder.
        if (!Directory.Exists(databasePath))
        {
            return;
        }

        string[] files = Directory.GetFiles(databasePath, "*.xml");
        Array.Sort(files, StringComparer.Ordinal);

        foreach (string file in files)
        {
            foreach (DatabaseEntry entry in ReadFile(file, addon))
            {
                AddEntry(entry);
            }
        }
    }

    /// <summary>
    /// Reads an addon description file (ModAddon.xml, DLCAddon.xml) ahead of the addon's data. Its
    /// GameDBAddon entries are marked incompatible or not and checked at once, so an addon that
    /// needs a later game version throws here and its caller skips the addon.
    /// </summary>
    public void CheckDatabaseFile(string path, bool incompatible)
    {
        sm_currentDirectory = Path.GetDirectoryName(Path.GetDirectoryName(path));

        foreach (DatabaseEntry entry in ReadFile(path, true))
        {
            GameDBAddon addonEntry = entry as GameDBAddon;

            if (addonEntry != null)
            {
                addonEntry.m_incompatible = incompatible;
            }

            entry.PostLoad(this);
            AddEntry(entry);
        }
    }

    /// <summary>
    /// Links every entry (DatabaseEntryRef lookups, per-type checks) once all files are read, then
    /// marks the database as loaded. An entry whose check throws is logged and the rest go on.
    /// </summary>
    public void PostLoad()
    {
        foreach (DatabaseTable table in m_tables.Values)
        {
            foreach (DatabaseEntry entry in table.Values)
            {
                try
                {
                    entry.PostLoad(this);
                }
                catch (Exception e)
                {
                    Debug.LogError("Database post load error in " + entry.GetType() + " " + entry.DatabaseID + ": " + e.Message);
                }
            }
        }

        Loaded = true;
    }

    /// <summary>
    /// Lets every entry refresh its texts after a language switch.
    /// </summary>
    public void UpdateLocalizedData()
    {
        foreach (DatabaseTable table in m_tables.Values)
        {
            foreach (DatabaseEntry entry in table.Values)
            {
                entry.UpdateLocalizedData();
            }
        }
    }

    /// <summary>
    /// Null when no entry of this type has the ID.
    /// </summary>
    public T GetEntry<T>(string id) where T : DatabaseEntry
    {
        return GetEntry<T>(ID.CreateID(id));
    }

    public T GetEntry<T>(ID id) where T : DatabaseEntry
    {
        if (id == null)
        {
            return null;
        }

        DatabaseTable table;
        DatabaseEntry entry;

        if (m_tables.TryGetValue(typeof(T), out table) && table.TryGetValue(id, out entry))
        {
            return (T)entry;
        }

        return null;
    }

    /// <summary>
    /// A new array on every call, in load order; empty when no entry of this type was read.
    /// </summary>
    public T[] GetEntries<T>() where T : DatabaseEntry
    {
        DatabaseTable table;

        if (!m_tables.TryGetValue(typeof(T), out table))
        {
            return new T[0];
        }

        T[] entries = new T[table.Count];
        int i = 0;

        foreach (DatabaseEntry entry in table.Values)
        {
            entries[i++] = (T)entry;
        }

        return entries;
    }

    private void AddEntry(DatabaseEntry entry)
    {
        DatabaseTable table;

        if (!m_tables.TryGetValue(entry.GetType(), out table))
        {
            table = new DatabaseTable();
            m_tables.Add(entry.GetType(), table);
        }

        table[entry.DatabaseID] = entry;
    }

    /// <summary>
    /// Builds the entries of one file, calling OnLoad on each as it is read. A file that is not
    /// well-formed XML is logged and gives no entries.
    /// </summary>
    private List<DatabaseEntry> ReadFile(string file, bool addon)
    {
        List<DatabaseEntry> entries = new List<DatabaseEntry>();
        XmlDocument document = new XmlDocument();

        try
        {
            document.Load(file);
        }
        catch (Exception e)
        {
            LogReadError("\n" + Path.GetFileName(file) + " - " + e.Message, addon);
            return entries;
        }

        // Each child element of the root is one entry, named by its type.
        foreach (XmlNode node in document.DocumentElement.ChildNodes)
        {
            XmlElement element = node as XmlElement;

            if (element == null)
            {
                continue;
            }

            DatabaseEntry entry = null;

            try
            {
                entry = DatabaseEntryFactory.Create(element.Name, new XmlNodeReader(element));

                if (entry != null && ID.IsNullOrNoID(entry.DatabaseID))
                {
                    throw new Exception("entry has no ID attribute");
                }
            }
            catch (Exception e)
            {
                entry = null;
                string message = e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message;
                LogReadError("\n" + Path.GetFileName(file) + " - " + element.Name + " " + element.GetAttribute("ID") + ": " + message, addon);
            }

            if (entry != null)
            {
                entry.OnLoad();
                entries.Add(entry);
            }
        }

        return entries;
    }

    private static void LogReadError(string error, bool addon)
    {
        Debug.LogError("Database read error: " + error);

        if (addon)
        {
            sm_modErrors.Add(error);
        }
        else
        {
            sm_errors.Add(error);
        }
    }
}
