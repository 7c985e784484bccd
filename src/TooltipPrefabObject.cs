/*
 * Fills a tooltip for a placeable prefab type, looking up its dev prefab to see whether it
 * contains rooms. If it does, the name line uses the abbreviation text with an optional displayed
 * size, and the main text names the first room's type. Otherwise, the name is the type's own
 * localized text and the abbreviation goes into the main text. Both paths put the cost on the
 * first line, then fit the height to the main text.
 */
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

// Shows a tooltip with information about a prefab object.
public class TooltipPrefabObject : TooltipBase
{
    public GameObject m_prefabObjectName;
    public GameObject m_textMain;

    public void UpdateData(GameDBPrefabObject prefabObjectType)
    {
        // The prefab is looked up by the type's PrefabNW key; a null result or a prefab with no
        // rooms takes the else branch.
        Prefab p = PrefabManager.sm_instance.m_devPrefabs[prefabObjectType.PrefabNW];

        if (p != null && p.m_persistentData.m_rooms.Count > 0)
        {
            // A DisplayedSizeX of 0 or less omits the size suffix. With sizes 3 and 4, the name
            // reads as the abbreviation followed by " - 3 x 4".
            if (prefabObjectType.DisplayedSizeX > 0)
            {
                m_prefabObjectName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(prefabObjectType.AbbreviationLocID)
                                                               + " - " + prefabObjectType.DisplayedSizeX + " x " + prefabObjectType.DisplayedSizeY;
                    
            }
            else
            {
                m_prefabObjectName.GetComponent<Text>().text =
                    StringTable.GetInstance().GetLocalizedText(prefabObjectType.AbbreviationLocID);
            }
            // Only room 0 supplies the room type line, even when the prefab holds several rooms.
            m_textMain.GetComponent<Text>().text = "$ " + prefabObjectType.Cost + "\n"
                                                   + StringTable.GetInstance().GetLocalizedText(p.m_persistentData.m_rooms[0].m_roomType.Entry.AbbreviationLocID);
        }
        else
        {
            m_prefabObjectName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(prefabObjectType);

            m_textMain.GetComponent<Text>().text = "$ " + prefabObjectType.Cost + "\n" +
                                                   StringTable.GetInstance().GetLocalizedText(prefabObjectType.AbbreviationLocID);
        }

        UIManager.UpdateFont(m_prefabObjectName);
            
        RectTransform ttRect = gameObject.GetComponent<RectTransform>();
        // The height is the main text's preferred height plus a fixed 70, and the width is kept.
        ttRect.sizeDelta = new Vector2(ttRect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 70);


        SetPositionToMouse();	
        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
