/*
 * Loads localized text from the database and answers lookups by string ID. A lazily created
 * StringTable keeps the known languages with their display names and contributors. After
 * SwitchLanguage it also holds two dictionaries, one for the chosen language and one of English
 * fallbacks. Lookups try the chosen language first, then English unless the code is "test", and
 * otherwise return the ID prefixed with "!LOC! ". SwitchLanguage must run before either
 * GetLocalizedText overload, because both dictionaries start out null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ionic.Zip;

/// <summary>
/// Each language code gets one of these, and m_contributors gathers names from every table that
/// shares the code.
/// </summary>
public class StringTableLanguage
{
    public string m_languageCode;
    public string m_localizedName;
    public List<string> m_contributors;
}

public class StringTable
{
	private static StringTable sm_instance;
	private string m_languageCode;
    private Dictionary<string, string> m_stringTable;
    private Dictionary<string, string> m_stringTableFallbackEnglish;
    public Dictionary<string, StringTableLanguage> m_languages;
	
	private StringTable()
	{
        m_languages = new Dictionary<string, StringTableLanguage>();
	}

	public static StringTable GetInstance()
	{
		if (StringTable.sm_instance == null)
		{
			StringTable.sm_instance = new StringTable ();
		}
		return StringTable.sm_instance;
	}

    /// <summary>
    /// Merges all string tables by language code. An entry is created the first time a code
    /// appears, the display name comes from the last table seen with that code, and each
    /// contributor name is added only once. Calling this again adds to the existing map rather than
    /// rebuilding it.
    /// </summary>
    public void LoadLanguages()
    {
        var sts = Database.Instance.GetEntries<GameDBStringTable>();
        foreach (GameDBStringTable st in sts)
        {
            if (!m_languages.ContainsKey(st.LanguageCode))
            {
                m_languages[st.LanguageCode] = new StringTableLanguage();
                m_languages[st.LanguageCode].m_contributors = new List<string>();
                m_languages[st.LanguageCode].m_languageCode = st.LanguageCode;
            }
            StringTableLanguage lang = m_languages[st.LanguageCode];
            lang.m_localizedName = st.LanguageNameLocalized;
            if (st.ContributorNames != null)
            {
                foreach (string name in st.ContributorNames)
                {
                    if (!lang.m_contributors.Contains(name))
                    {
                        lang.m_contributors.Add(name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds both dictionaries from scratch. When several tables share a code, a later table's
    /// text for an ID replaces an earlier one. Choosing "en" fills only the main table and leaves
    /// the English fallback empty.
    /// </summary>
    public void SwitchLanguage(string languageCode)
	{
		m_languageCode = languageCode;
        m_stringTable = new Dictionary<string, string>();
        m_stringTableFallbackEnglish = new Dictionary<string, string>();
        var sts = Database.Instance.GetEntries<GameDBStringTable>();
        foreach (GameDBStringTable st in sts)
        {
            // Normal language: the one we want now, should be preferred when it's in store
            if (st.LanguageCode == languageCode)
            {
                foreach (GameDBLocalizedString lstr in st.LocalizedStrings)
                {
                    m_stringTable[lstr.LocID] = lstr.Text;
                }
            }
            // Fall back language for missing keys
            else if (st.LanguageCode == "en")
            {
                foreach (GameDBLocalizedString lstr in st.LocalizedStrings)
                {
                    m_stringTableFallbackEnglish[lstr.LocID] = lstr.Text;
                }
            }
       }
		Debug.Log ("SwitchLanguage " + languageCode);
	}
	
	public string GetCurrentLanguage()
	{
		return m_languageCode;
	}

	/// <summary>
	/// Finds the text, turns each literal backslash-n into a newline, then replaces {1}, {2} and so
	/// on with the parameters in order. For example, "{1} of {2}" with "3" and "5" gives "3 of 5".
	/// Replacement is sequential, so a parameter that contains "{2}" gets substituted by the next
	/// pass, and placeholders without a matching parameter stay as written.
	/// </summary>
	public string GetLocalizedText(string stringID, params string[] parameters)
	{
        string text = m_stringTable.ContainsKey(stringID) ? m_stringTable[stringID].Replace("\\n", "\n") : 
            (m_stringTableFallbackEnglish.ContainsKey(stringID) && m_languageCode != "test") ? m_stringTableFallbackEnglish[stringID].Replace("\\n", "\n") : 
            "!LOC! " + stringID;
        // This also covers the "!LOC! " result, whose ID may itself contain backslash-n.
        text = text.Replace("\\n", "\n");
        if (parameters != null)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                text = text.Replace("{" + (i+1) + "}", parameters[i]);
            }
        }
        return text;
	}

    /// <summary>
    /// Uses the entry's DatabaseID as the string ID, with the same fallback order and no parameter
    /// substitution. A null entry returns a fixed marker instead of throwing.
    /// </summary>
    public string GetLocalizedText(DatabaseEntry databaseItem)
    {
        if (databaseItem == null)
        {
            return "NULL!!!";
        }

        string stringId = databaseItem.DatabaseID.ToString();
        bool haveLocalized = m_stringTable.ContainsKey(stringId);
        bool haveEnglish = m_stringTableFallbackEnglish.ContainsKey(stringId);

        if (haveLocalized)
        {
            return m_stringTable[stringId].Replace("\\n", "\n");
        }
        else if (haveEnglish && m_languageCode != "test")
        {
            return m_stringTableFallbackEnglish[stringId].Replace("\\n", "\n");
        }

        return "!LOC! " + stringId;
    }
}
