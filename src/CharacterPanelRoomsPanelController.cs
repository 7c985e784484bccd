/*
 * Shows the rooms assigned to a janitor character as a row of room icons, followed by one extra
 * trailing item for choosing another room. UpdateRooms rebuilds the layout and click listeners
 * only when the room count or the character changes. Icons, hover scaling and tooltips are
 * repainted on every call. Clicking a room switches to logistics mode and moves the camera to it.
 * Clicking the trailing item puts the map editor into room selection for this janitor and hides
 * the character panel, but only when the hospital reports a janitor manager for the character.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class CharacterPanelRoomsPanelController : MonoBehaviour 
{
    /// <summary>
    /// Holds the SegmentController for the room items.
    /// </summary>
    public GameObject m_roomsSegmentStatic;

    /// <summary>
    /// Room count seen last; -1 forces a rebuild on the first call.
    /// </summary>
    private int m_currentRoomCount = -1;
    private GLib.EntityIDPointer<GLib.Entity> m_character;

    public void Init()
    {
        // Adds a SegmentedPanelController at runtime and refreshes it without setting a segment
        // count.
        SegmentedPanelController segmentedPanelController = gameObject.AddComponent<SegmentedPanelController>();
        segmentedPanelController.Init();

        segmentedPanelController.UpdateSegments();
    }

    public void UpdateRooms(GLib.Entity character)
    {
        bool changedCharacter = m_character != character;
        m_character = character;

        // GetRooms returns the janitor's own assigned-room list rather than a copy, so listeners
        // that index it later see its contents at click time.
        List<GLib.EntityIDPointer<Solrelix.Room>> rooms = GetRooms(m_character.GetEntity());

        int segmentItemsCount = 0;
        if (m_currentRoomCount != rooms.Count || changedCharacter)
        {
            // One extra slot follows the rooms, e.g. 3 rooms give 4 items, with the rooms at 0-2
            // and the selection item at 3.
            m_roomsSegmentStatic.GetComponent<SegmentController>().SetLayout(rooms.Count + 1, 2);

            for (int roomIndex = 0; roomIndex <= rooms.Count; ++roomIndex)
            {
                if (m_roomsSegmentStatic.GetComponent<SegmentController>().IsInRange(segmentItemsCount))
                {
                    Button button = m_roomsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(segmentItemsCount);
                    // Per-iteration copy so each listener keeps its own index instead of the
                    // loop's final value.
                    int indexForCallback = roomIndex;
				    if (button != null) 
			        {
                        if (roomIndex == rooms.Count) // last+1 segment -> allow switching rooms only if janitor manager is present
                        {
                            button.onClick.AddListener(delegate{
                                SelectRoom();
						    });
                        }
                        else // standart room, open map and center on it
                        {
                            button.onClick.AddListener(delegate{
                                CenterRoom(rooms[indexForCallback].GetEntity());
						    });
                        }
			        }
                    
                }
                ++segmentItemsCount;
            }
        }
        segmentItemsCount = 0;
        // The repaint pass runs on every call; roomIndex and segmentItemsCount advance together,
        // so SetItem can use roomIndex as the slot.
        for (int roomIndex = 0; roomIndex <= rooms.Count; ++roomIndex)
        {
            if (m_roomsSegmentStatic.GetComponent<SegmentController>().IsInRange(segmentItemsCount))
            {
                // last+1 segment
                if (roomIndex == rooms.Count)
                {
                    // The trailing item shows ICON_PLUS when a janitor manager exists and icon 317
                    // otherwise; hover scaling and the select tooltip apply only in the first
                    // case.
                    m_roomsSegmentStatic.GetComponent<SegmentController>().SetItem(roomIndex, Solrelix.Hospital.Instance.HasJanitorManager(m_character.GetEntity()) ? IconManager.ICON_PLUS : 317, SegmentItemInteractivity.DISABLED, string.Empty, false);
                    if (Solrelix.Hospital.Instance.HasJanitorManager(m_character.GetEntity()))
                    {
                        HoverTooltipDelay tooltip = m_roomsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(roomIndex);
                        if (tooltip.IsMouseOver())
                        {
                            tooltip.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
                        }
                        else
                        {
                            tooltip.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
                        }
                        if (tooltip.ShouldShowToolTip())
                        {
                            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_SELECT_ROOM_TO_CLEAN");
                        }
                    }
                    else 
                    {
                        HoverTooltipDelay tooltip = m_roomsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(roomIndex);
                        if (tooltip.ShouldShowToolTip())
                        {
                            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_CANT_SELECT_ROOM_TO_CLEAN");
                        }
                    }
                }
                else
                {
                    // Room items show the room type's icon and its localized name.
                    m_roomsSegmentStatic.GetComponent<SegmentController>().SetItem(roomIndex, rooms[roomIndex].GetEntity().m_roomPersistentData.m_roomType.Entry.IconIndex, SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText(rooms[roomIndex].GetEntity().m_roomPersistentData.m_roomType.Entry), false);
                    HoverTooltipDelay tooltip = m_roomsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(roomIndex);
                    if (tooltip.IsMouseOver())
                    {
                        tooltip.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
                    }
                    else
                    {
                        tooltip.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                }
            }
            ++segmentItemsCount;
        }

        m_currentRoomCount = rooms.Count;
    }

    private List<GLib.EntityIDPointer<Solrelix.Room>> GetRooms(GLib.Entity character)
    {
        // Requires a BehaviorJanitor component on the character.
        return character.GetComponent<Solrelix.BehaviorJanitor>().m_state.m_assignedRooms;
    }

    private void SelectRoom()
    {
        // Without a janitor manager the click does nothing.
        if (Solrelix.Hospital.Instance.HasJanitorManager(m_character.GetEntity()))
        {
            // Targets the character's department, enters logistics mode and marks this character
            // as the one choosing a workspace, then switches the map editor to janitor room
            // selection with no mouse selection mode.
            Solrelix.Hospital.Instance.m_activeDepartment = m_character.GetEntity().GetComponent<Solrelix.Behavior>().GetDepartment();
            GameModePanelController.Instance.OnButtonLogisticsClicked();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
            LogisticsUIController.Instance.m_characterSelectingWorkspace = m_character;
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.SelectingRoomForJanitor;
            MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
            // Hides the object two levels up the hierarchy from this panel.
            transform.parent.parent.gameObject.SetActive(false);
        }
    }

    private void CenterRoom(Solrelix.Room room)
    {
        GameModePanelController.Instance.OnButtonLogisticsClicked();
        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
        GLib.Vector2f pos = room.GetCenter();
        // The room center is passed through the inverse isometric camera rotation before the
        // camera is forced to it on the room's floor.
        GLib.Vector2f realPos = IsometricCameraUtils.GetRotatedPositionInverse(pos.m_x, pos.m_y);
        CameraController.sm_instance.ForceTo(realPos, room.GetFloorIndex());
    }
}
