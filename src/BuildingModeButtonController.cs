/*
 * Fills the shared hover tooltip for one building-mode item. Init stores the item's kind and its
 * database ID. Each frame, once the attached HoverTooltipDelay reports the tooltip is due, the
 * entry is fetched from Database with the type matching that kind. It is then handed to the
 * matching tooltip component from TooltipManager. Rooms that InsuranceManager reports as locked
 * show a fixed text instead of room data.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class BuildingModeButtonController : MonoBehaviour {

    private string m_itemDatabaseID;
    /// <summary>
    /// Stays NONE until Init is called, which keeps Update from touching any tooltip before then.
    /// </summary>
    private BuildingModeItemType m_itemType = BuildingModeItemType.NONE;

    /// <summary>
    /// Must be called before the button can show a tooltip. The ID is looked up lazily on every
    /// hover frame, not here.
    /// </summary>
    public void Init(BuildingModeItemType itemType, string itemDatabaseID) {
        m_itemType = itemType;
        m_itemDatabaseID = itemDatabaseID;
    }

    public void Update() {
        // Runs every frame while the tooltip is due, so the tooltip data is refreshed repeatedly
        // rather than once. A HoverTooltipDelay component must be on the same object.
        if(m_itemType != BuildingModeItemType.NONE && GetComponent<HoverTooltipDelay>().ShouldShowToolTip()) {

            switch (m_itemType) {
                case BuildingModeItemType.FLOOR:
                    GameDBFloorType floorType = Database.Instance.GetEntry<GameDBFloorType>(m_itemDatabaseID);
                    TooltipManager.Instance.GetTooltipComponent<TooltipFloor>().UpdateData(floorType);
                    break;
                case BuildingModeItemType.WALL:
                    GameDBWall wall = Database.Instance.GetEntry<GameDBWall>(m_itemDatabaseID);
                    TooltipManager.Instance.GetTooltipComponent<TooltipWall>().UpdateData(wall);
                    break;
                case BuildingModeItemType.DOOR:
                    GameDBDoor door = Database.Instance.GetEntry<GameDBDoor>(m_itemDatabaseID);
                    TooltipManager.Instance.GetTooltipComponent<TooltipDoor>().UpdateData(door);
                    break;
                case BuildingModeItemType.OBJECT:
                    GameDBObject obj = Database.Instance.GetEntry<GameDBObject>(m_itemDatabaseID);
                    TooltipManager.Instance.GetTooltipComponent<TooltipObject>().UpdateData(obj);
                    break;
                case BuildingModeItemType.PREFAB:
                    GameDBPrefabObject prefab = Database.Instance.GetEntry<GameDBPrefabObject>(m_itemDatabaseID);
                    TooltipManager.Instance.GetTooltipComponent<TooltipPrefabObject>().UpdateData(prefab);
                    break;
                case BuildingModeItemType.COMPOSITEOBJECT:
                    GameDBCompositeObject compositeObject = Database.Instance.GetEntry<GameDBCompositeObject>(m_itemDatabaseID);
                    TooltipManager.Instance.GetTooltipComponent<TooltipCompositeObject>().UpdateData(compositeObject);
                    break;
                case BuildingModeItemType.ROOM:
                    GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(m_itemDatabaseID);
                    // Locked rooms skip room data entirely and use the plain text tooltip.
                    if(InsuranceManager.Instance.IsRoomLocked(roomType)) {
                        // Passes the key DESC_ROOM_LOCKED to SetText, the same way
                        // CheckBoxController passes its localization ID.
                        TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("DESC_ROOM_LOCKED");
                    }
                    else {
                        TooltipManager.Instance.GetTooltipComponent<TooltipRoom>().UpdateData(roomType, true, false);
                    }
                    break;
                // Any kind without a case here shows nothing.
                default:
                    break;
            }
        }
    }
}
