/*
 * Holds what one level-list button needs: its text, marker and icon objects, plus a campaign level
 * or a scenario folder.
 */
using UnityEngine;

public class MapPanelController : MonoBehaviour
{
    public GameObject m_textName;
    public GameObject m_textInfo;
    public GameObject m_selectionMarker;
    public GameObject m_iconState;
    public GameObject m_iconSaved;
    public GameObject m_iconWorkshop;

    public GameDBPointer<GameDBCampaignLevel> m_level;
    public string m_scenarioFolder;
    public LevelCategory m_scenarioCategory;
}
