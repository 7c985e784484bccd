/*
 * Keeps one PortraitSlot per character entity, creates slots on request and advances each slot
 * every frame so it can finish rendering its portrait. The first instance to wake becomes the
 * static Instance, which other code such as PopupPanelController uses to look up a character's
 * portrait texture.
 */
using System.Collections.Generic;
using UnityEngine;
using Solrelix;

public class PortraitManager : MonoBehaviour
{
    public static readonly int PORTRAIT_SLOT_CARD = 0;
    public static readonly int PORTRAIT_SLOT_HIRING = 1;

    public GameObject m_cameraPrefab;
    public GameObject m_portraitPanelPrefab;

    static private PortraitManager sm_instance;

    static public PortraitManager Instance
    {
        get
        {
            return PortraitManager.sm_instance;
        }
    }

    public Dictionary<GLib.Entity, PortraitSlot> m_portraitSlots;

    public void Awake()
    {
        // Any later instance destroys its own GameObject. The one-argument Destroy call resolves
        // to UnityEngine.Object.Destroy, not to the parameterless Destroy below.
        if (PortraitManager.sm_instance == null)
        {
            PortraitManager.sm_instance = this;
        }
        else
        {
            if (PortraitManager.sm_instance != this)
            {
                Destroy(base.gameObject);
            }
        }

        m_portraitSlots = new Dictionary<GLib.Entity, PortraitSlot>();
    }

    public void Update()
    {
        // Drives each slot's render state machine; a slot finishes its portrait on its second
        // update.
        foreach (PortraitSlot slot in m_portraitSlots.Values)
        {
            slot.Update();
        }
    }

    /// <summary>
    /// Releases every slot's camera, textures and geometry, then empties the map.
    /// </summary>
    public void Destroy()
    {
        foreach (PortraitSlot slot in m_portraitSlots.Values)
        {
            slot.Destroy();
        }
        m_portraitSlots.Clear();
    }

    public void CreatePortraitSlot(GLib.Entity character)
    {
        // Slots are 128 by 160 pixels. Assigning through the indexer replaces any slot already
        // stored for that character.
        m_portraitSlots[character] =new PortraitSlot(m_cameraPrefab, this.gameObject, new GLib.Vector2i(128, 160), character);
    }

    public void DestroyPortraitGeometry(GLib.Entity character)
    {
        PortraitSlot slot = GetSlot(character);
        if (slot != null)
        {
            slot.Destroy();
            m_portraitSlots.Remove(character);
        }
        else
        {
            Debug.LogWarning("Portrait slot already destroyed");
        }
    }

    /// <summary>
    /// Returns null when the character has no slot.
    /// </summary>
    public PortraitSlot GetSlot(GLib.Entity character)
    {
        if (m_portraitSlots.ContainsKey(character))
        {
            return m_portraitSlots[character];
        }

        return null;
    }
}
