/*
 * Holds the on/off state of every character filter in one shared instance, created once by
 * InitInstance. SwitchFilter toggles a filter while enforcing exclusivity.
 */
using UnityEngine;
using System.Collections.Generic;
using Solrelix;

public class CharacterFilterManager
{
    public static CharacterFilterManager sm_instance;

    public Dictionary<GameDBCharacterFilter, bool> m_filterStates;

    public CharacterFilterManager()
    {
        // States are built only when this database entry exists, all starting off; otherwise
        // m_filterStates stays null.
        if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null)
        {
            m_filterStates = new Dictionary<GameDBCharacterFilter, bool>();
            foreach (GameDBCharacterFilter filter in Database.Instance.GetEntries<GameDBCharacterFilter>())
            {
                m_filterStates[filter] = false;
            }
        }
    }

    /// <summary>Initializes the character filter manager.</summary>
    public static void InitInstance()
    {
        if (sm_instance == null)
        {
            sm_instance = new CharacterFilterManager();
        }
    }

    public void SwitchFilter(GameDBCharacterFilter filter)
    {
        // Turning an exclusive filter on clears every filter, while turning it off touches nothing
        // else. Toggling a non-exclusive filter clears all exclusive ones. For example, with
        // exclusive A on, toggling B leaves A off and B on.
        bool previousValue = m_filterStates[filter];

        if (filter.Exclusive)
        {
            // If the filter is exclusive, reset all other filters
            if (!previousValue)
            {
                foreach (GameDBCharacterFilter nullFilter in Database.Instance.GetEntries<GameDBCharacterFilter>())
                {
                    m_filterStates[nullFilter] = false;
                }
            }
            m_filterStates[filter] = !previousValue;
        }
        else
        {
            // If the filter is not exclusive, reset all exclusive filters
            foreach (GameDBCharacterFilter nullFilter in Database.Instance.GetEntries<GameDBCharacterFilter>())
            {
                if (nullFilter.Exclusive)
                {
                    m_filterStates[nullFilter] = false;
                }
            }
            m_filterStates[filter] = !previousValue;
        }
    }
}
