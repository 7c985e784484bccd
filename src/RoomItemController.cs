/*
 * Fills a room item's icon and localized name from its room type database entry. Update waits
 * until the database is loaded and streaming assets are ready, then does this once.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomItemController : MonoBehaviour
{
    public string m_roomDatabaseID;
    public GameObject m_icon;
    public GameObject m_text;

    /// <summary>
    /// Set after the first fill so that later frames skip the lookup.
    /// </summary>
    private bool m_initialized = false;

    private void Update()
    {
        if (Database.Instance.Loaded && StreamingAssetManager.GetInstance().IsReady() && !m_initialized)
        {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(m_roomDatabaseID);
            
            m_icon.GetComponent<IconController>().SetIcon(roomType.IconIndex);
            m_text.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_roomDatabaseID);
            m_initialized = true;
        }
    }
}
