/*
 * Places logistics-view UI over the isometric hospital map. On every frame it creates or
 * repositions screen-space panels: above workspace desks, above beds and exam seats, and above
 * queues and medical fridges, where a panel shows a count. Each panel is instantiated once per
 * tile object or room and stored in a dictionary. After that it is only moved, rescaled and
 * refreshed, until a change of view mode, active department, workplace-colour setting or a forced
 * rebuild destroys them all. SortObjects must fill the shared static buffer before the workspace
 * and bed passes read it. Clicks and character picks on workspace panels assign employees through
 * ManageWorkplace and SetWorkspace, which rewrite desk, chair, home room and department state;
 * SwitchShift moves an employee's desk claim between the day and night slots.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Solrelix;
using GLib;

/// <summary>
/// Acts as a singleton MonoBehaviour: Awake makes the newest instance current, and Update drives
/// all panel work through UpdateWorkspacePanels.
/// </summary>
public class LogisticsUIController : MonoBehaviour
{
    public GameObject m_prefabLogisticsWorkspacePanel;
    public GameObject m_prefabLogisticsAnchor;
    public GameObject m_prefabLogisticsBedPanel;
    public GameObject m_prefabLogisticsTextPanel;
    public GameObject m_canvas;
    /// <summary>
    /// Workspace panels are keyed by their desk tile object. m_workspaceAnchors uses the same keys:
    /// both gain an entry in the same creation step and ClearWorkspacePanels empties both, so an
    /// anchor lookup by a panel key cannot miss.
    /// </summary>
    public Dictionary<Entity, GameObject> m_workspacePanels;
    public Dictionary<Entity, GameObject> m_workspaceAnchors;
    /// <summary>
    /// Bed panels are keyed by tile object. Text panels below are keyed by Room, so a room shows
    /// one count panel however many qualifying objects it holds.
    /// </summary>
    public Dictionary<Entity, GameObject> m_bedPanels;
    public Dictionary<Room, GameObject> m_textPanels;
    /// <summary>
    /// Holds the department the current panels were built for. When the active department differs,
    /// all panels are destroyed before rebuilding.
    /// </summary>
    private EntityIDPointer<Department> m_department;
    /// <summary>
    /// While this is set, a click on a workspace panel tries to assign this character to that desk
    /// instead of opening the owner's card. It is reset to null after a successful assignment.
    /// </summary>
    public EntityIDPointer<Entity> m_characterSelectingWorkspace;

    /// <summary>
    /// ACTIVE_DEPARTMENT builds workspace, bed and text panels for the active department only. Any
    /// other value builds workspace panels for every department and no bed or text panels.
    /// </summary>
    public LogisticsUIControllerMode m_mode;

    /// <summary>
    /// Reused buffer filled by SortObjects and read by AddWorkspacePanels and AddBedPanels. Because
    /// it is static, every instance shares it, and it only ever holds the objects of the department
    /// sorted last.
    /// </summary>
    private static readonly List<EntityIDPointer<TileObject>> sm_sortedObjects = new List<EntityIDPointer<TileObject>>();

    public static LogisticsUIController Instance { get; private set; }

    public GameObject m_characterCard;
    public GameObject m_employeeTable;
    public GameObject m_selectCharactersPanel;

    public GameObject m_buttonDayShift;
    public GameObject m_buttonNightShift;

    /// <summary>
    /// Last seen value of the workplace-colour view setting. A difference from the live setting
    /// triggers a full rebuild, because existing panels were built under the old value.
    /// </summary>
    public bool m_workplaceBackGroundColor;

    public void Awake()
    {
        m_workspacePanels = new Dictionary<Entity, GameObject>();
        m_workspaceAnchors = new Dictionary<Entity, GameObject>();
        m_bedPanels = new Dictionary<Entity, GameObject>();
        m_textPanels = new Dictionary<Room, GameObject>();
        m_mode = LogisticsUIControllerMode.ACTIVE_DEPARTMENT;
        // Caches the setting at start so the first Update does not see a change and rebuild
        // needlessly.
        m_workplaceBackGroundColor = SettingsManager.Instance.m_viewSettings.m_showWorkplaceColor.m_value;

        // The newest instance wins: a previous instance's component is destroyed and this one
        // becomes Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(Instance);
            Instance = this;
        }

        // Both shift buttons start hidden; nothing in this class shows them again.
        m_buttonNightShift.SetActive(false);
        m_buttonDayShift.SetActive(false);
        
    }

    public void UpdateDayNightButtons()
    {
        // Each button passes true as SetInactive's first argument when its shift equals
        // HiringManager's current shift. Since the two comparisons test different values, exactly
        // one button receives true.
        m_buttonDayShift.GetComponent<IconButtonController>().SetInactive(HiringManager.Instance.m_shift == Shift.DAY, false);
        m_buttonNightShift.GetComponent<IconButtonController>().SetInactive(HiringManager.Instance.m_shift == Shift.NIGHT, false);
    }

    public void Update()
    {
        // Runs every frame, so panels follow camera pan and zoom and show current desk owners
        // without any event hookup.
        UpdateWorkspacePanels(false);
    }

    public void UpdateWorkspacePanels(bool forceClear = false)
    {
        // With no active department the method returns before any clearing, so existing panels
        // stay where they were.
        if (Hospital.Instance.m_activeDepartment == null)
        {
            return;
        }
        // Panels exist only in logistics view, and not while a room is being placed or access
        // rights are being edited. Otherwise everything is destroyed on every such frame, which
        // costs little once the dictionaries are empty.
        if (ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS ||
            (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom ||
             MapEditorController.sm_instance.m_mapEditorState == MapEditorState.SettingAccessRights))
        {
            ClearWorkspacePanels();
            ClearBedPanels();
            ClearTextPanels();
            return;
        }
  
        // On a department change everything is destroyed and the new department is remembered.
        // Panels for the new department are then created further down in this same call.
        if (Hospital.Instance.m_activeDepartment != m_department)
        {
            ClearWorkspacePanels();
            ClearBedPanels();
            ClearTextPanels();
            m_department = Hospital.Instance.m_activeDepartment;
        }

        // forceClear lets the workspace click handler drop every panel, so panels are rebuilt in
        // this same call with fresh owners, button visibility and delegates, which are otherwise
        // set only at creation.
        if (forceClear)
        {
            ClearWorkspacePanels();
            ClearBedPanels();
            ClearTextPanels();
        }

        if (SettingsManager.Instance.m_viewSettings.m_showWorkplaceColor.m_value != m_workplaceBackGroundColor)
        {
            m_workplaceBackGroundColor = SettingsManager.Instance.m_viewSettings.m_showWorkplaceColor.m_value;
            ClearWorkspacePanels();
            ClearBedPanels();
            ClearTextPanels();
        }

        // In ACTIVE_DEPARTMENT mode all three panel kinds are built. AddWorkspacePanels and
        // AddBedPanels read sm_sortedObjects, so SortObjects must run first; AddTextPanels walks
        // the department's own object list instead.
        if (m_mode == LogisticsUIControllerMode.ACTIVE_DEPARTMENT &&
            Hospital.Instance.m_activeDepartment.GetEntity() != null)
        {
            SortObjects(Hospital.Instance.m_activeDepartment.GetEntity());
            AddWorkspacePanels(Hospital.Instance.m_activeDepartment.GetEntity());
            AddBedPanels(Hospital.Instance.m_activeDepartment.GetEntity());
            AddTextPanels(Hospital.Instance.m_activeDepartment.GetEntity());
        }
        else
        {
            // Each department is sorted and processed in turn, so sm_sortedObjects is overwritten
            // on every iteration. Panels built for earlier departments stay in the dictionaries
            // and are updated again on the next frame.
            foreach (Department department in Hospital.Instance.m_departments)
            {
                SortObjects(department);
                AddWorkspacePanels(department);
            }
        }
        // Reassigned on every call, so the floating selection controller always points at the
        // current employee table.
        m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController>().m_table = m_employeeTable;
    }

    /// <summary>
    /// Orders one department's objects by their rotated map position. Panels are created in this
    /// order and parented to the canvas one after another, and Unity UI draws later siblings on
    /// top, so newly built panels overlap in this order.
    /// </summary>
    private void SortObjects(Department department)
    {
        // Clearing first means the buffer never mixes objects from two departments.
        sm_sortedObjects.Clear();
        sm_sortedObjects.AddRange(department.m_departmentPersistentData.m_objects);

        sm_sortedObjects.Sort(delegate(EntityIDPointer<TileObject> objectPointer1,
            EntityIDPointer<TileObject> objectPointer2)
        {
            TileObject object1 = objectPointer1.GetEntity();
            TileObject object2 = objectPointer2.GetEntity();
            Vector2i rotatedPos1 =
                IsometricCameraUtils.GetRotatedPositionInverse(object1.m_state.m_position.m_x,
                    object1.m_state.m_position.m_y);
            Vector2i rotatedPos2 =
                IsometricCameraUtils.GetRotatedPositionInverse(object2.m_state.m_position.m_x,
                    object2.m_state.m_position.m_y);
            // The sort key is the sum of the rotated coordinates, and larger sums come first. For
            // example, rotated (3,2) with sum 5 precedes (1,1) with sum 2.
            int index1 = rotatedPos1.m_x + rotatedPos1.m_y;
            int index2 = rotatedPos2.m_x + rotatedPos2.m_y;

            if (index1 > index2)
            {
                return -1;
            }
            if (index1 < index2)
            {
                return 1;
            }

            // On equal sums the larger rotated x goes first: (2,1) precedes (1,2), since both sum
            // to 3. Otherwise the comparison returns 1.
            if (rotatedPos1.m_x > rotatedPos2.m_x)
            {
                return -1;
            }

            return 1;
        });
    }

    /// <summary>
    /// Builds or refreshes one panel plus one anchor per qualifying desk in sm_sortedObjects. The
    /// department parameter is not read; the buffer decides which objects are visited.
    /// </summary>
    private void AddWorkspacePanels(Department department)
    {
        foreach (EntityIDPointer<TileObject> objectPointer in sm_sortedObjects)
        {
            TileObject tileObject = objectPointer.GetEntity();
            Vector2i rotatedPos =
                IsometricCameraUtils.GetRotatedPositionInverse(tileObject.m_state.m_position.m_x,
                    tileObject.m_state.m_position.m_y);

            // Only objects tagged pc or janitor_workspace that are on the current floor and inside
            // a room get a panel.
            if (!(tileObject.HasTag("pc") || tileObject.HasTag("janitor_workspace")) ||
                tileObject.GetFloorIndex() != Hospital.Instance.m_currentFloorIndex ||
                MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position,
                    tileObject.GetFloorIndex()) == null)
            {
                continue;
            }

            // A janitor_workspace object counts only when its room type also carries
            // janitor_workspace; the null check repeats the room lookup that already passed above.
            if (tileObject.HasTag("janitor_workspace") &&
                (MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position,
                     tileObject.GetFloorIndex()) != null &&
                 !MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position,
                     tileObject.GetFloorIndex()).m_roomPersistentData.m_roomType.Entry.HasTag(
                     "janitor_workspace")))
            {
                continue;
            }

            // Objects whose placement is missing a requirement get no panel. An existing panel for
            // such an object is simply no longer moved until the next clear.
            if (tileObject.m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT)
            {
                continue;
            }

            // The anchor sits at floor level and the panel 1.5 units above it. Adding floor index
            // times FLOOR_HEIGHT lifts both to the current floor before projecting to screen
            // coordinates.
            Vector3 anchorPosition = Camera.main.WorldToScreenPoint(
                IsometricUtils.WorldToIsometric(new Vector2f(rotatedPos.m_x, rotatedPos.m_y)) +
                                                new Vector3(0,
                                                    Hospital.Instance.m_currentFloorIndex*
                                                    IsometricUtils.FLOOR_HEIGHT, 0));

            Vector3 panelPosition = Camera.main.WorldToScreenPoint(
                IsometricUtils.WorldToIsometric(new Vector2f(rotatedPos.m_x, rotatedPos.m_y)) +
                                                new Vector3(0, 1.5f + Hospital.Instance.m_currentFloorIndex*
                                                            IsometricUtils.FLOOR_HEIGHT, 0));

            // Scale shrinks as the zoom level grows and is capped at 1. Zoom 1 gives 0.25 + 0.125
            // = 0.375, zoom 0.5 gives 0.5, and zoom 0.1 would give 1.5, which Min clamps to 1.
            float scaleFactor = Mathf.Min(1f, 0.25f + (1f/CameraController.sm_instance.GetZoomLevel()*0.125f));

            // Owners per shift, used to refresh the panel's displayed characters; each is null
            // when the desk has no pointer for that shift.
            Entity day = tileObject.m_state.m_workspaceOwnerDay != null
                ? tileObject.m_state.m_workspaceOwnerDay.GetEntity()
                : null;
            Entity night = tileObject.m_state.m_workspaceOwnerNight != null
                ? tileObject.m_state.m_workspaceOwnerNight.GetEntity()
                : null;

            // The creation path runs once per desk; later frames take the else branch, which only
            // moves, rescales and refreshes owners.
            if (!m_workspacePanels.ContainsKey(tileObject))
            {
                Room room = MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position,
                    tileObject.GetFloorIndex());
                // Room checks happen only here, at creation. The room must report its equipment as
                // OK and its type must carry one of the four workspace tags. Otherwise the desk is
                // skipped this frame and tried again next frame.
                if (room == null || !room.GetEquipmentOk() ||
                    (!room.m_roomPersistentData.m_roomType.Entry.HasTag("doctor_workspace")
                     && !room.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace")
                     && !room.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_workspace")
                     && !room.m_roomPersistentData.m_roomType.Entry.HasTag("nurse_workspace")))
                {
                    continue;
                }

                // The anchor is created and stored under the same key the panel gets further down.
                // If the room check above fails, neither is created, keeping the two dictionaries
                // in step.
                GameObject anchor = Instantiate(m_prefabLogisticsAnchor);
                m_workspaceAnchors[tileObject] = anchor;
                anchor.transform.SetParent(m_canvas.transform);
                anchor.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                anchor.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor, scaleFactor, 1);
                // The anchor is raised by half its scaled height so its lower edge meets the
                // projected point; a sizeDelta.y of 40 at scale 0.5 raises it by 10.
                anchor.GetComponent<RectTransform>().position = anchorPosition +
                                                                new Vector3(0,
                                                                    anchor.GetComponent<RectTransform>().sizeDelta.y*
                                                                    anchor.GetComponent<RectTransform>().localScale.
                                                                        y/2);

                GameObject panel = Instantiate(m_prefabLogisticsWorkspacePanel);

                // The first matching tag, in the order doctor, lab specialist, nurse, janitor,
                // decides the displayed character type. The room check above guarantees one of
                // them matches.
                if (room.m_roomPersistentData.m_roomType.Entry.HasTag("doctor_workspace"))
                {
                    panel.GetComponent<LogisticsWorkspacePanelController>().Init(m_selectCharactersPanel, m_characterCard,
                        DisplayedCharacterType.DOCTOR, tileObject);
                }
                else if (room.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace"))
                {
                    panel.GetComponent<LogisticsWorkspacePanelController>().Init(m_selectCharactersPanel, m_characterCard,
                        DisplayedCharacterType.LAB_SPECIALIST, tileObject);
                }
                else if (room.m_roomPersistentData.m_roomType.Entry.HasTag("nurse_workspace"))
                {
                    panel.GetComponent<LogisticsWorkspacePanelController>().Init(m_selectCharactersPanel, m_characterCard,
                        DisplayedCharacterType.NURSE, tileObject);
                }
                else if (room.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_workspace"))
                {
                    panel.GetComponent<LogisticsWorkspacePanelController>().Init(m_selectCharactersPanel, m_characterCard,
                        DisplayedCharacterType.JANITOR, tileObject);
                }

                // The panel and both of its button groups are registered as input blockers;
                // ClearWorkspacePanels removes the same three objects before destroying the panel.
                MapEditorUIController.Instance.m_panelsBlockingInput.Add(panel);
                MapEditorUIController.Instance.m_panelsBlockingInput.Add(panel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtons);
                MapEditorUIController.Instance.m_panelsBlockingInput
                       .Add(panel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtonsNight);

                // The click handler captures this panel, the room found at creation and the tile
                // object, and receives the shift whose button was clicked.
                panel.GetComponent<LogisticsWorkspacePanelController>().SetWorkspaceButtonClickedDelegate(
                    delegate(Shift shift)
                    {
                        // In assignment mode each check below fails fast with the forbidden sound
                        // and leaves all state unchanged.
                        if (m_characterSelectingWorkspace != null)
                        {
                            // The selected character must carry the behaviour component matching
                            // the panel's character type; for example, a nurse cannot be placed at
                            // a doctor desk.
                            if (panel.GetComponent<LogisticsWorkspacePanelController>().m_characterType ==
                                DisplayedCharacterType.DOCTOR &&
                                m_characterSelectingWorkspace.GetEntity().GetComponent<BehaviorDoctor>() == null)
                            {
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return;
                            }
                            if (panel.GetComponent<LogisticsWorkspacePanelController>().m_characterType ==
                                DisplayedCharacterType.NURSE &&
                                m_characterSelectingWorkspace.GetEntity().GetComponent<BehaviorNurse>() == null)
                            {
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return;
                            }
                            if (panel.GetComponent<LogisticsWorkspacePanelController>().m_characterType ==
                                DisplayedCharacterType.LAB_SPECIALIST &&
                                m_characterSelectingWorkspace.GetEntity().GetComponent<BehaviorLabSpecialist>() ==
                                null)
                            {
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return;
                            }
                            if (panel.GetComponent<LogisticsWorkspacePanelController>().m_characterType ==
                                DisplayedCharacterType.JANITOR &&
                                m_characterSelectingWorkspace.GetEntity().GetComponent<BehaviorJanitor>() == null)
                            {
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return;
                            }
                            // If the room type names a required skill, the character's
                            // EmployeeComponent must have it, otherwise a timed status-bar warning
                            // is shown.
                            if (room.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null &&
                                !m_characterSelectingWorkspace.GetEntity().GetComponent<EmployeeComponent>()
                                       .HasSkill(room.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                            {
                                MapEditorUIController.Instance.m_buildingPanel.GetComponent
                                    <BuildingPanelController>()
                                    .SetStatusBarTimedText(
                                        StringTable.GetInstance().GetLocalizedText("EMPLOYEE_IS_MISSING_SKILL"),
                                        Database.Instance.GetEntry<GameDBTweakableFloat>(
                                            "TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value,
                                        IconManager.ICON_WARNING_YELLOW);
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return;
                            }
                            // Employees at level 1 may not be assigned to the on-call room type;
                            // the same rule is repeated in the character-selected delegate below.
                            if (m_characterSelectingWorkspace.GetEntity().GetComponent<EmployeeComponent>().m_state.
                                m_level == 1 &&
                                room.m_roomPersistentData.m_roomType ==
                                Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
                            {
                                MapEditorUIController.Instance.m_buildingPanel.GetComponent
                                    <BuildingPanelController>()
                                    .SetStatusBarTimedText(
                                        StringTable.GetInstance().GetLocalizedText("NO_INTERNS_IN_ON_CALL_ROOM"),
                                        Database.Instance.GetEntry<GameDBTweakableFloat>(
                                            "TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value,
                                        IconManager.ICON_WARNING_YELLOW);
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return;
                            }
                            // CheckWorkspaceRules is asked about this room and the clicked shift;
                            // a false result rejects the assignment.
                            if (!LogisticsWorkspacePanelController.CheckWorkspaceRules(room, shift, false))
                            {
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return;
                            }

                            // Owners are read again at click time, not taken from creation, so
                            // they reflect any assignments made since the panel was built.
                            Entity owner = tileObject.m_state.m_workspaceOwnerDay != null
                                ? tileObject.m_state.m_workspaceOwnerDay.GetEntity()
                                : null;
                            Entity ownerNight = tileObject.m_state.m_workspaceOwnerNight != null
                                ? tileObject.m_state.m_workspaceOwnerNight.GetEntity()
                                : null;
                            // The clicked shift decides which current owner is displaced, and
                            // ManageWorkplace assigns the selected character to that shift's slot.
                            if (shift == Shift.DAY)
                            {
                                ManageWorkplace(owner, m_characterSelectingWorkspace.GetEntity(),
                                    tileObject.m_state.m_position, tileObject, shift);
                            }
                            else
                            {
                                ManageWorkplace(ownerNight, m_characterSelectingWorkspace.GetEntity(),
                                    tileObject.m_state.m_position, tileObject, shift);
                            }

                            // After a successful assignment, selection mode ends and the logistics
                            // panel with its right-hand side is reopened.
                            m_characterSelectingWorkspace = null;
                            m_mode = LogisticsUIControllerMode.ACTIVE_DEPARTMENT;
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1);

                            MapEditorUIController.Instance.m_logisticsPanel.SetActive(true);
                            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<
                                DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(true);
                            // The forced rebuild replaces every panel so the new owner and button
                            // visibility show immediately.
                            UpdateWorkspacePanels(true);
                        }
                        else
                        {
                            // Outside assignment mode, a click opens the character card of the
                            // desk's owner for the clicked shift. The open sound plays even when
                            // the desk is empty.
                            Entity characterOwningDesk = tileObject.GetWorkspaceOwner(shift);
                            if (characterOwningDesk != null)
                            {
                                GameModePanelController.Instance.OnButtonLogisticsClicked();

                                m_characterCard.SetActive(true);
                                m_characterCard.GetComponent<CharacterPanelController>().Character =
                                    characterOwningDesk;
                            }
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1);
                        }
                    });
                // The button is shown only if the desk has an owner in the current game shift or a
                // character is being assigned. This is evaluated at creation only, so it changes
                // on rebuilds.
                panel.GetComponent<LogisticsWorkspacePanelController>().m_button.SetActive(
                    tileObject.GetWorkspaceOwner(DayTime.Instance.GetShift()) != null ||
                    m_characterSelectingWorkspace != null);
                // The panel calls this with a list index, a character type and a shift. It returns
                // true only after ManageWorkplace has run, and false when the pick is rejected.
                LogisticsWorkspacePanelController.WorkspaceCharacterSelectedDelegate workspaceCharacterSelectedDelegate =
                    delegate(int index, DisplayedCharacterType displayedCharacterType, Shift shift)
                    {
                        // The index is resolved against the active department's character list,
                        // not against the department the desk belongs to.
                        Entity character = Hospital.Instance.m_activeDepartment.GetEntity().GetCharacterOnIndex(index, displayedCharacterType);
                        if (character != null)
                        {
                            Room room1 = MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position,
                                tileObject.GetFloorIndex());
                            // Capacity rule for janitor-admin rooms other than gift shops, rooms
                            // accepting outpatients, and lab-specialist rooms in radiology. These
                            // rooms effectively take one employee per shift.
                            if ((room1.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_admin_workplace") &&
                                 !room1.m_roomPersistentData.m_roomType.Entry.HasTag("gift_shop")) ||
                                room1.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients ||
                                (room1.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace") &&
                                 room1.m_roomPersistentData.m_department.GetEntity().GetDepartmentType() ==
                                 Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY")))
                            {
                                int occupation = room1.GetEmployeeCount(shift);
                                // Replacing is allowed when exactly one employee works the shift
                                // and this desk is the occupied one. If one employee works the
                                // shift at another desk, the room counts as full unless the picked
                                // character already has this room as home room on this shift.
                                bool shouldAllow = occupation == 1 && tileObject.GetWorkspaceOwner(shift) != null;

                                if (!shouldAllow)
                                {
                                    if (room1.GetEmployeeCount(shift) > 0)
                                    {
                                        if (character.GetComponent<EmployeeComponent>().m_state.m_homeRoom !=
                                            room1 ||
                                            character.GetComponent<EmployeeComponent>().m_state.m_shift !=
                                            shift)
                                        {
                                            MapEditorUIController.Instance.m_buildingPanel.GetComponent
                                                <BuildingPanelController>()
                                                .SetStatusBarTimedText(
                                                    StringTable.GetInstance()
                                                        .GetLocalizedText("NOTIF_ROOM_FULL"),
                                                    Database.Instance.GetEntry<GameDBTweakableFloat>(
                                                        "TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value,
                                                    IconManager.ICON_WARNING_YELLOW);
                                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                            return false;
                                        }
                                    }
                                }
                            }
                            // This check uses the room captured at creation rather than room1;
                            // both come from the same position and floor lookup.
                            if (character.GetComponent<EmployeeComponent>().m_state.m_level == 1 &&
                                room.m_roomPersistentData.m_roomType ==
                                Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
                            {
                                MapEditorUIController.Instance.m_buildingPanel.GetComponent
                                    <BuildingPanelController>()
                                    .SetStatusBarTimedText(StringTable.GetInstance().GetLocalizedText("NO_INTERNS_IN_ON_CALL_ROOM"),
                                        Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value,
                                        IconManager.ICON_WARNING_YELLOW);
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return false;
                            }

                            // As in the click handler, owners are read at call time and the shift
                            // decides which one is displaced.
                            Entity owner = tileObject.m_state.m_workspaceOwnerDay != null
                                ? tileObject.m_state.m_workspaceOwnerDay.GetEntity()
                                : null;
                            Entity ownerNight = tileObject.m_state.m_workspaceOwnerNight != null
                                ? tileObject.m_state.m_workspaceOwnerNight.GetEntity()
                                : null;
                            if (shift == Shift.DAY)
                            {
                                ManageWorkplace(owner, character, tileObject.m_state.m_position, tileObject, shift);
                            }
                            else
                            {
                                ManageWorkplace(ownerNight, character, tileObject.m_state.m_position, tileObject, shift);
                            }
                            return true;
                        }

                        // An index that resolves to no character is logged and reported as a
                        // failed pick.
                        Debug.LogError("Wrong character index " + index);
                        return false;

                    };

                panel.GetComponent<LogisticsWorkspacePanelController>().
                    SetDelegateCharacterSelected(workspaceCharacterSelectedDelegate);

                // Parenting order on the canvas sets draw order, so panels created later draw over
                // earlier ones.
                panel.transform.SetParent(m_canvas.transform);
                panel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                // Under the cursor the panel uses the full scale factor, otherwise 80 percent of
                // it: scale 0.5 becomes 0.4.
                panel.GetComponent<LogisticsWorkspacePanelController>().SetCharacter(day, night);
                if (panel.GetComponent<LogisticsWorkspacePanelController>().m_underCursor)
                {
                    panel.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor, scaleFactor, 1);
                }
                else
                {
                    panel.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor*0.8f, scaleFactor*0.8f, 1);
                }

                panel.GetComponent<RectTransform>().position = panelPosition;
                // The panel is stored only here, after all setup, so the next frame takes the
                // update branch.
                m_workspacePanels[tileObject] = panel;
                panel.SetActive(true);
            }
            else
            {
                // For an existing desk, the anchor and panel are repositioned and rescaled and the
                // owners refreshed. Character type, delegates and button visibility stay as built.
                GameObject anchor = m_workspaceAnchors[tileObject];

                anchor.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                anchor.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor, scaleFactor, 1);
                anchor.GetComponent<RectTransform>().position = anchorPosition +
                                                                new Vector3(0,
                                                                    anchor.GetComponent<RectTransform>().sizeDelta.y*
                                                                    anchor.GetComponent<RectTransform>().localScale
                                                                        .y / 2);

                GameObject panel = m_workspacePanels[tileObject];
                panel.GetComponent<RectTransform>().position = panelPosition;
                panel.GetComponent<LogisticsWorkspacePanelController>().SetCharacter(day, night);

                if (panel.GetComponent<LogisticsWorkspacePanelController>().m_underCursor)
                {
                    panel.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor, scaleFactor, 1);
                }
                else
                {
                    panel.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor*0.8f, scaleFactor*0.8f, 1);
                }
            }
        }
    }

    /// <summary>
    /// Reassigns a desk slot. The displaced owner's workspace is reset, SetWorkspace claims the
    /// desk for the character, and a character with no current task is sent to the new workplace.
    /// </summary>
    private void ManageWorkplace(Entity currentOwner, Entity character, Vector2i workspacePosition,
        TileObject tileObject, Shift shift)
    {

        if (currentOwner != null)
        {
            // The previous owner is reset before the new claim is written, so the slot is not left
            // pointing at two employees.
            currentOwner.GetComponent<EmployeeComponent>().ResetWorkspace(true);
        }
        SetWorkspace(character, workspacePosition, tileObject, shift);
        if (character != null)
        {
            // FindWorkplace runs first. Dispatch then uses the first behaviour type present whose
            // IsFree test passes; a busy character is not sent and picks the workplace up later.
            character.GetComponent<EmployeeComponent>().FindWorkplace();
            if (character.GetComponent<BehaviorDoctor>() != null &&
                character.GetComponent<BehaviorDoctor>().IsFree())
            {
                character.GetComponent<BehaviorDoctor>().GoToWorkPlace();
            }
            else if (character.GetComponent<BehaviorNurse>() != null && 
                character.GetComponent<BehaviorNurse>().IsFree())
            {
                character.GetComponent<BehaviorNurse>().GoToWorkplace();
            }
            else if (character.GetComponent<BehaviorLabSpecialist>() != null &&
                character.GetComponent<BehaviorLabSpecialist>().IsFree())
            {
                character.GetComponent<BehaviorLabSpecialist>().GoToWorkplace();
            }
            else if (character.GetComponent<BehaviorJanitor>() != null && 
                character.GetComponent<BehaviorJanitor>().IsFree() &&
                character.GetComponent<BehaviorJanitor>().m_state.m_janitorState != BehaviorJanitorState.FillingFreeTime && 
                character.GetComponent<BehaviorJanitor>().m_state.m_janitorState != BehaviorJanitorState.FulfillingNeeds)
            {
                character.GetComponent<BehaviorJanitor>().GoToWorkPlace();
            }
        }
    }

    /// <summary>
    /// Builds or refreshes panels for beds and exam seats from sm_sortedObjects. As with
    /// workspaces, the department parameter is not read.
    /// </summary>
    private void AddBedPanels(Department department)
    {
        foreach (EntityIDPointer<TileObject> objectPointer in sm_sortedObjects)
        {
            TileObject tileObject = objectPointer.GetEntity();
            Vector2i rotatedPos =
                IsometricCameraUtils.GetRotatedPositionInverse(tileObject.m_state.m_position.m_x,
                    tileObject.m_state.m_position.m_y);
            if (tileObject.m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT)
            {
                continue;
            }

            Room room = MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position,
                tileObject.GetFloorIndex());
            // Only objects on the current floor inside a room are considered; the room null test
            // in the condition further down is then always true.
            if (tileObject.GetFloorIndex() != Hospital.Instance.m_currentFloorIndex || room == null)
            {
                continue;
            }

            // Beds are identified by the hospitalization tag. Sit-exam objects count only in
            // lab-specialist rooms or in rooms that do not accept outpatients.
            bool bed = tileObject.HasTag("hospitalization");
            bool sitExam = tileObject.HasTag("sit_exam") &&
                           (room.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace") ||
                            !room.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients);
            if (!bed && !sitExam)
            {
                continue;
            }

            Vector3 anchorPosition = Camera.main.WorldToScreenPoint(
                IsometricUtils.WorldToIsometric(new Vector2f(rotatedPos.m_x, rotatedPos.m_y)) + new Vector3(0, 1.5f + Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT, 0));

            // Unlike workspace panels, this scale is not capped. Zoom 0.1 gives 0.25 + 1.25 = 1.5.
            float scaleFactor = 0.25f+ (1 / CameraController.sm_instance.GetZoomLevel() * 0.125f);

            // With no owner, an operating room reserved by a character with a janitor behaviour
            // shows that janitor instead.
            Entity character = tileObject.Owner;
            if (character == null && room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag("operating_room")
                && room.m_roomPersistentData.m_reservedByCharacter.GetEntity() != null
                && room.m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorJanitor>()!=null)
            {
                character = room.m_roomPersistentData.m_reservedByCharacter.GetEntity();
            }

            if (!m_bedPanels.ContainsKey(tileObject))
            {
                GameObject panel = Instantiate(m_prefabLogisticsBedPanel);
                MapEditorUIController.Instance.m_panelsBlockingInput.Add(panel);
                panel.transform.SetParent(m_canvas.transform);
                panel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                // At creation, an owner that is a ProcedureScript is displayed as the procedure
                // scene's patient.
                panel.GetComponent<LogisticsBedPanelController>().SetCharacter(character is ProcedureScript ? (character as ProcedureScript).m_stateData.m_procedureScene.m_patient.GetEntity() : character) ;

                panel.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor, scaleFactor, 1);
                panel.GetComponent<RectTransform>().position = anchorPosition;

                m_bedPanels[tileObject] = panel;
                // The click handler reads the owner when clicked. Its reserving-janitor fallback
                // does not check for the operating-room tag.
                panel.GetComponent<LogisticsBedPanelController>().SetBedButtonClickedDelegate(delegate()
                {
                    Entity owner = tileObject.Owner;
                    if (owner == null && room != null && room.m_roomPersistentData.m_reservedByCharacter.GetEntity() != null
                        && room.m_roomPersistentData.m_reservedByCharacter.GetEntity().GetComponent<BehaviorJanitor>() != null)
                    {
                        owner = room.m_roomPersistentData.m_reservedByCharacter.GetEntity();
                    }

                    if (owner != null)
                    {
                        m_characterCard.SetActive(true);
                        m_characterCard.GetComponent<CharacterPanelController>().Character = owner;
                    }
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1);
                });
                panel.SetActive(true);
            }
            else
            {
                GameObject panel = m_bedPanels[tileObject];
                panel.GetComponent<RectTransform>().position = anchorPosition;
                // On refresh, a ProcedureScript owner is passed as null, while any other owner,
                // including the janitor fallback, is shown directly.
                panel.GetComponent<LogisticsBedPanelController>().SetCharacter(character is ProcedureScript ? null : character);
                panel.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor, scaleFactor, 1);
            }
        }
    }

    /// <summary>
    /// Builds or refreshes one count panel per room holding a medical fridge or queue object on the
    /// current floor, walking the department list directly in reverse order rather than using the
    /// sorted buffer.
    /// </summary>
    private void AddTextPanels(Department department)
    {
        for (int i = department.m_departmentPersistentData.m_objects.Count - 1; i >=0 ; i--)
        {
            TileObject tileObject =
                department.m_departmentPersistentData.m_objects[i].GetEntity();
            if ((!tileObject.HasTag("medical_fridge") && !tileObject.HasTag("queue")) ||
                tileObject.GetFloorIndex() != Hospital.Instance.m_currentFloorIndex ||
                MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex()) ==
                null)
            {
                continue;
            }

            if (tileObject.m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT)
            {
                continue;
            }
            int count = 0;
            Room room = MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position,
                tileObject.GetFloorIndex());
            if (tileObject.HasTag("medical_fridge"))
            {
                // A fridge counts the lab procedures whose stat lab is this room and that are
                // still pending.
                foreach (LabProcedure labProcedure in LabProcedureManager.Instance.m_labProcedures)
                {
                    if (labProcedure.m_state.m_statLab != null &&
                        labProcedure.m_state.m_statLab.GetEntity() == room)
                    {
                        GameDBExamination examination = labProcedure.m_state.m_examination.Entry
                            .LabTestingExaminationRef.Entry;
                        var numberOfBlood = examination.Procedure.RequiredEquipment.Length;
                        // Procedures whose sampling is finished are skipped, as are those with
                        // results ready once the equipment index has reached the examination's
                        // required equipment count. With 2 required items, ResultsReady at index 2
                        // is skipped but at index 1 is counted.
                        if (labProcedure.m_state.m_labProcedureState == LabProcedureState.SamplingFinished ||
                            (labProcedure.m_state.m_labProcedureState == LabProcedureState.ResultsReady &&
                             labProcedure.m_state.m_equipmentIndex >= numberOfBlood))
                        {
                            continue;
                        }
                        count += 1;
                    }
                }
            }
            else
            {
                // A queue object shows the total waiting across the room's three character queues.
                count += room.m_roomPersistentData.m_characterQueue.Count;
                count += room.m_roomPersistentData.m_characterQueueLab.Count;
                count += room.m_roomPersistentData.m_characterQueueUnits.Count;

            }

            Vector2i rotatedPos =
                IsometricCameraUtils.GetRotatedPositionInverse(tileObject.m_state.m_position.m_x,
                    tileObject.m_state.m_position.m_y);

            Vector3 anchorPosition = Camera.main.WorldToScreenPoint(
                IsometricUtils.WorldToIsometric(new Vector2f(rotatedPos.m_x, rotatedPos.m_y)) +
                                                new Vector3(0, 1.5f + Hospital.Instance.m_currentFloorIndex *
                                                            IsometricUtils.FLOOR_HEIGHT, 0));

            float scaleFactor = 0.25f+ (1/CameraController.sm_instance.GetZoomLevel() * 0.125f);

            // Keyed by room. The first qualifying object reached creates the panel, and any later
            // object in the same room overwrites its position and text in the same pass. So the
            // lowest-index object decides what is shown, while the click delegate keeps the object
            // that created it.
            if (!m_textPanels.ContainsKey(room))
            {
                GameObject panel = Instantiate(m_prefabLogisticsTextPanel);
                MapEditorUIController.Instance.m_panelsBlockingInput.Add(panel);
                panel.transform.SetParent(m_canvas.transform);
                panel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                panel.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor, scaleFactor, 1);
                panel.GetComponent<RectTransform>().position = anchorPosition;
                panel.GetComponentInChildren<Text>().text = count.ToString();

                m_textPanels[room] = panel;
                // The text panel prefab carries a LogisticsWorkspacePanelController. Its click
                // ignores the shift and opens the owner of the object that created the panel, if
                // any.
                panel.GetComponent<LogisticsWorkspacePanelController>()
                    .SetWorkspaceButtonClickedDelegate(delegate(Shift shift)
                    {
                        Entity owner = tileObject.Owner;
                        if (owner != null)
                        {
                            m_characterCard.SetActive(true);
                            m_characterCard.GetComponent<CharacterPanelController>().Character = owner;
                        }
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1);
                    });
                panel.SetActive(true);
            }
            else
            {
                GameObject panel = m_textPanels[room];
                panel.GetComponent<RectTransform>().position = anchorPosition;
                panel.GetComponent<RectTransform>().localScale = new Vector3(scaleFactor, scaleFactor, 1);
                panel.GetComponentInChildren<Text>().text = count.ToString();
            }
        }
    }

    /// <summary>
    /// Destroys all workspace panels and anchors and empties both dictionaries, so the next
    /// UpdateWorkspacePanels call recreates them.
    /// </summary>
    public void ClearWorkspacePanels()
    {
        // The selection panel is detached before destroying, so it is not destroyed along with any
        // workspace panel it is parented under.
        m_selectCharactersPanel.transform.SetParent(null);
        foreach (GameObject workspacePanel in m_workspacePanels.Values)
        {
            // Unregistering before destruction keeps the input-blocking list free of destroyed
            // objects.
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(workspacePanel);
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(workspacePanel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtons);
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(workspacePanel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtonsNight);
            // DestroyImmediate removes the objects at once, so panels rebuilt in the same call
            // never coexist with the old ones.
            DestroyImmediate(workspacePanel);
        }
        m_workspacePanels.Clear();

        foreach (GameObject workspacePanel in m_workspaceAnchors.Values)
        {
            DestroyImmediate(workspacePanel);
        }
        m_workspaceAnchors.Clear();
    }

    public void ClearBedPanels()
    {
        foreach (GameObject bedPanel in m_bedPanels.Values)
        {
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(bedPanel);
            DestroyImmediate(bedPanel);
        }
        m_bedPanels.Clear();
    }

    public void ClearTextPanels()
    {
        foreach (GameObject textPanel in m_textPanels.Values)
        {
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(textPanel);
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(textPanel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtons);
            DestroyImmediate(textPanel);
        }
        m_textPanels.Clear();
    }

    /// <summary>
    /// Moves a character's work assignment to the given desk. It frees the old tile and the desk
    /// and chair claims, sets the new home room and workplace, follows department changes, and
    /// refreshes dress code and roles when the room type changes. The character must be non-null,
    /// since its components are read at once.
    /// </summary>
    public static void SetWorkspace(Entity character, Vector2i position, TileObject tileObject, Shift shift)
    {
        EmployeeComponent employeeComponent = character.GetComponent<EmployeeComponent>();


        // The old workplace tile is freed before the new position is recorded.
        MapScriptInterface.Instance.FreeTile(employeeComponent.m_state.m_workPlacePosition,
            employeeComponent.m_state.m_workPlaceFloorIndex);
        employeeComponent.m_state.m_workPlacePosition = position;

        // The old desk is released in the slot of the employee's stored shift, read before
        // SetWorkplace below receives the new shift.
        if (employeeComponent.m_state.m_workDesk != null)
        {
            if (employeeComponent.m_state.m_shift == Shift.DAY)
            {
                employeeComponent.m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerDay = null;
            }
            else
            {
                employeeComponent.m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerNight = null;
            }
            employeeComponent.m_state.m_workDesk.GetEntity().Owner = null;
            employeeComponent.m_state.m_workDesk = null;
        }

        // The chair's shift slot is cleared only when its User is this character, but its Owner is
        // cleared in every case.
        if (employeeComponent.GetWorkChair() != null)
        {
            if (employeeComponent.GetWorkChair().User == character)
            {
                if (employeeComponent.m_state.m_shift == Shift.DAY)
                {
                    employeeComponent.GetWorkChair().m_state.m_workspaceOwnerDay = null;
                }
                else
                {
                    employeeComponent.GetWorkChair().m_state.m_workspaceOwnerNight = null;
                }
            }
            employeeComponent.GetWorkChair().Owner = null;
        }

        // The room lookup uses the current floor index rather than the desk's. The workspace
        // panels that call this exist only for objects on the current floor.
        Room room = MapScriptInterface.Instance.GetRoomAt(position, Hospital.Instance.m_currentFloorIndex);

        // The old home floor, old home room and the doctor-at-workplace flag are captured before
        // the home room is overwritten, because the steps below need the earlier state.
        Floor oldFloorHome = null;
        if (employeeComponent.m_state.m_homeRoom != null)
        {
            oldFloorHome = Hospital.Instance.m_floors[employeeComponent.m_state.m_homeRoom.GetEntity().GetFloorIndex()];
        }
        Room oldHomeRoom = employeeComponent.m_state.m_homeRoom != null
            ? employeeComponent.m_state.m_homeRoom.GetEntity()
            : null;
        bool inDoctorPlace = character.GetComponent<BehaviorDoctor>() != null && character.GetComponent<BehaviorDoctor>().IsAtWorkplace(employeeComponent);

        employeeComponent.m_state.m_homeRoom = room;

        // The old floor is revalidated after the employee leaves its room, so room validity
        // reflects the departure.
        if (oldFloorHome != null)
        {
            oldFloorHome.ValidateRooms();
        }

        if (room != null)
        {
            Department newDepartment = room.m_roomPersistentData.m_department.GetEntity();
            // A department change also selects the new department. That makes the next
            // UpdateWorkspacePanels call see a different active department and rebuild everything.
            if (employeeComponent.m_state.m_department != newDepartment)
            {
                employeeComponent.SwitchDepartment(newDepartment);
                Hospital.Instance.SelectDepartment(newDepartment);
            }
           

            // SetWorkplace receives the position, the room's floor, the shift and the desk;
            // workPlacePosition is then set to ZERO_VECTOR.
            employeeComponent.SetWorkplace(position, room.GetFloorIndex(), shift, tileObject);
            employeeComponent.m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;

            Hospital.Instance.m_floors[room.GetFloorIndex()].ValidateRooms();
            Hospital.Instance.ValidateDepartments();

            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
            // Appearance and roles are refreshed only when the new room type differs from the old
            // one, or when there was no previous home room.
            if (oldHomeRoom == null ||
                oldHomeRoom.m_roomPersistentData.m_roomType.Entry != room.m_roomPersistentData.m_roomType.Entry)
            {

                if (character.GetComponent<BehaviorDoctor>() != null)
                {
                    GameDBColor dressCode;
                    // Doctors take their department's on-call dress code in the on-call room type
                    // and the clinic code elsewhere. Coat and pants get the same colour.
                    if (character.GetComponent<EmployeeComponent>().GetHomeRoomType() ==
                        Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
                    {
                        dressCode =
                            newDepartment.m_departmentPersistentData.m_dressCodes[
                                DressCodeCategories.DRESS_CODE_DOCTORS_ON_CALL];
                    }
                    else
                    {
                        dressCode =
                            newDepartment.m_departmentPersistentData.m_dressCodes[
                                DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC];
                    }


                    character.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat =
                        new Vector3(dressCode.R, dressCode.G, dressCode.B);
                    character.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants =
                    new Vector3(dressCode.R, dressCode.G, dressCode.B);
                    // Clothes switch at once only if the doctor was at the workplace before the
                    // move; otherwise only the default clothes change.
                    if (inDoctorPlace)
                    {
                        character.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
                    }

                }
                
                    // Roles are reset and janitor bosses recomputed for every character on a
                    // room-type change, not only for doctors.
                    character.GetComponent<EmployeeComponent>().ResetRoles();
                
                Hospital.Instance.UpdateJanitorBosses();

            }
        }


    }
    /// <summary>
    /// Moves a character to another shift. It keeps the same desk if that shift's slot is free,
    /// otherwise it searches for a new workplace; the home room's rules must allow the new shift.
    /// </summary>
    public static void SwitchShift(Entity character, Shift shift)
    {

        EmployeeComponent employeeComponent = character.GetComponent<EmployeeComponent>();

        MapScriptInterface.Instance.FreeTile(employeeComponent.m_state.m_workPlacePosition,
            employeeComponent.m_state.m_workPlaceFloorIndex);
        TileObject workDesk = employeeComponent.m_state.m_workDesk != null ? employeeComponent.m_state.m_workDesk.GetEntity() : null;

        // A rule failure plays the forbidden sound and returns, after the workplace tile has
        // already been freed above.
        if ((employeeComponent.m_state.m_homeRoom.GetEntity() != null && !LogisticsWorkspacePanelController.CheckWorkspaceRules(employeeComponent.m_state.m_homeRoom.GetEntity(), shift, false)))
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
            return;
        }

        // The desk and chair slots for the old shift are released before the shift value changes,
        // because the slot is chosen by the stored shift.
        if (workDesk != null)
        {

            if (employeeComponent.m_state.m_shift == Shift.DAY)
            {
                employeeComponent.m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerDay = null;
            }
            else
            {
                employeeComponent.m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerNight = null;
            }
            employeeComponent.m_state.m_workDesk = null;

            if (employeeComponent.GetWorkChair() != null)
            {
                if (employeeComponent.GetWorkChair().User == character)
                {
                    if (employeeComponent.m_state.m_shift == Shift.DAY)
                    {
                        employeeComponent.GetWorkChair().m_state.m_workspaceOwnerDay = null;
                    }
                    else
                    {
                        employeeComponent.GetWorkChair().m_state.m_workspaceOwnerNight = null;
                    }
                }
                employeeComponent.ResetWorkChair();
            }
        }

        // After the shift is set, the same desk is reclaimed in the new slot if it is empty.
        // Otherwise the position is cleared and FindWorkplace searches anew.
        employeeComponent.m_state.m_shift = shift;
        if (workDesk != null)
        {
            switch (shift)
            {
                case Shift.DAY:
                    if (workDesk.m_state.m_workspaceOwnerDay == null)
                    {
                        workDesk.m_state.m_workspaceOwnerDay = character;
                        employeeComponent.m_state.m_workDesk = workDesk;
                    }
                    else
                    {
                        employeeComponent.m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
                        employeeComponent.FindWorkplace();
                    }
                    break;
                case Shift.NIGHT:
                       
                        if (workDesk.m_state.m_workspaceOwnerNight == null)
                        {
                            workDesk.m_state.m_workspaceOwnerNight = character;
                            employeeComponent.m_state.m_workDesk = workDesk;
                        }
                        else
                        {
                            employeeComponent.m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
                            employeeComponent.FindWorkplace();
                        }
                    
                    break;
                default:
                    // Only DAY and NIGHT are handled; any other value throws.
                    throw new ArgumentOutOfRangeException("shift", shift, null);
            }
        }

        // The home room's floor is revalidated so rooms reflect the changed staffing.
        if (employeeComponent.m_state.m_homeRoom != null)
        {
            Floor floor = Hospital.Instance.m_floors[employeeComponent.m_state.m_homeRoom.GetEntity().GetFloorIndex()];
            floor.ValidateRooms();
        }
    }
}
