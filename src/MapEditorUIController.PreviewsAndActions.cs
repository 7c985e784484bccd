/*
 * Builds placement previews for composite objects and prefabs, and handles the build-panel buttons
 * and the prefab save dialog. The preview methods validate a placement, write a status-bar message
 * and icon, and add TileObjectPreview entries to the current floor. HideAllSelectionObjects clears
 * those entries. Most button handlers follow the same pattern: set m_mouseMode, switch
 * MapEditorController.sm_instance to a placing state, beep, refresh the matching button group and
 * set BuildingPanelController's m_UIDelay to 2. Saving a prefab takes two calls:
 * OnButtonPrefabSaveClicked opens the dialog, and its confirm button calls OnPrefabSaveConfirmed,
 * which writes the file.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public partial class MapEditorUIController : MonoBehaviour
{
    #region Preview
    private void UpdateCompositeObjectPreview(GameDBCompositeObject compositeObjectType, Solrelix.PlacementValidationResult allowed)
    {
        // The single cursor object is hidden because the composite is drawn as one preview per
        // part. The loop below does not restore the cursor.
        m_cursorObject.SetActive(false);
        // Counts parts so that part N can be paired with attachment N in the object mover's
        // m_attachments list.
        int index = 0;
        foreach (var part in compositeObjectType.CompositeObjectParts)
        {
            // Rotates the part's offset by the current orientation and adds it to the hovered
            // tile. For example, the same part offset lands on a different neighbouring tile for
            // each of the four orientations.
            var tile = m_mouseTilePosition + Solrelix.TileObject.TransformUsePositionForDirection(part.TileOffset, MapEditorController.sm_instance.m_currentObjectOrientation);
            // A part with Direction.None takes the current orientation as it is. Any other part
            // direction is combined with the current orientation.
            var direction = (part.Orientation == GLib.Direction.None) ? MapEditorController.sm_instance.m_currentObjectOrientation: Solrelix.TileObject.TransformOrientation(MapEditorController.sm_instance.m_currentObjectOrientation, part.Orientation);
            // If the whole composite already failed validation, that result is copied to every
            // part and no per-part check runs.
            if (allowed != Solrelix.PlacementValidationResult.ALLOWED)
            {
                m_lastLocationValid = allowed;
            }
            else
            {
                // The per-part check can only make the result worse, and only to
                // NOT_ALLOWED_BLOCKED. Any other per-part result leaves m_lastLocationValid as it
                // was, so after one blocked part, every later part in this call also shows as
                // blocked.
                var valid = Solrelix.Hospital.Instance.GetCurrentFloor().CanPlaceObject(part.ObjectRef.Entry, tile, direction);
                if (valid == Solrelix.PlacementValidationResult.NOT_ALLOWED_BLOCKED)
                    m_lastLocationValid = Solrelix.PlacementValidationResult.NOT_ALLOWED_BLOCKED;
            }

            // The colour is the index stored in m_materialColorObjects for this colour set. That
            // dictionary must already hold an entry for the set, or the lookup fails. The same
            // colour is used for the attachment below.
            GameDBColorSet colorSet = GetColorSet(compositeObjectType);

            var objectPreview = new Solrelix.TileObjectPreview(
                part.ObjectRef.Entry,
                tile,
                direction,
                0,
                GLib.Vector2f.ZERO_VECTOR,
                m_lastLocationValid,
                false,
                true,
                MapEditorController.GetUnityColor(colorSet.Colors[m_materialColorObjects[colorSet]]));

            Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(objectPreview);

            // An attachment preview is added only when the mover holds an attachment at this
            // part's index and that attachment has an object. For example, with two attachments
            // and three parts, the third part gets none.
            if (MapEditorController.sm_instance.m_objectMover.m_attachments.Count > index && MapEditorController.sm_instance.m_objectMover.m_attachments[index].m_attachmentObject != null)
            {
                var attachmentOrientation = GetAttachmentOrientation(MapEditorController.sm_instance.m_objectMover.m_attachments[index]);

                // The attachment is placed on the same tile as its part and takes the part's
                // current validity. It differs from the part preview only in its entry, its
                // orientation and the third boolean flag.
                var attachmentPreview = new Solrelix.TileObjectPreview(
                    MapEditorController.sm_instance.m_objectMover.m_attachments[index].m_attachmentObject.m_state.m_gameDBObject.Entry,
                    tile,
                    attachmentOrientation,
                    0,
                    GLib.Vector2f.ZERO_VECTOR,
                    m_lastLocationValid,
                    false,
                    false,
                    MapEditorController.GetUnityColor(colorSet.Colors[m_materialColorObjects[colorSet]]));

                Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(attachmentPreview);
            }
            ++index;
        }
    }

    private GLib.Direction GetAttachmentOrientation(MovedAttachment movedAttachment)
    {
        // Composes three orientations: the attachment's original orientation with the mover's
        // original orientation, then the result with the current placement orientation.
        GLib.Direction attachmentOrientation = Solrelix.TileObject.TransformOrientation(Solrelix.TileObject.TransformOrientation(movedAttachment.m_originalOrientation, MapEditorController.sm_instance.m_objectMover.m_originalOrientation), MapEditorController.sm_instance.m_currentObjectOrientation);
        // When the mover started from SW or NE, the composed direction is flipped to its opposite.
        if (MapEditorController.sm_instance.m_objectMover.m_originalOrientation == GLib.Direction.SW || MapEditorController.sm_instance.m_objectMover.m_originalOrientation == GLib.Direction.NE)
            attachmentOrientation = GLib.DirectionExtensions.GetOppositeDirection(attachmentOrientation);

        return attachmentOrientation;
    }

    private void UpdatePrefabPreview(Solrelix.Prefab prefab)
    {
        // With no prefab, the method returns before any validation, so neither the status bar nor
        // the previews are updated.
        if(prefab == null)
        {
            return;
        }
            
        // AllFloors prefabs are checked on every non-roof floor. The single-floor checks further
        // down are skipped for them.
        bool isMultiFloor = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.AllFloors;
        bool isSpeciaLMessageRoof = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.SpecialMessageRoof;
        // The width passed to CanPlacePrefab is 4 while placing a prefab door and 31 otherwise.
        // The multi-floor check below also passes 31.
        var doorTileWidth = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor ? 4 : 31;
        
        bool isAmbulanceUnloadingPrefab = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.HasTag("ambulance_unloading");
        bool isAmbulanceParkingPrefab = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.HasTag("ambulance_parking");

        // Starts at ALLOWED, so a multi-floor prefab that passes on every floor keeps this value.
        Solrelix.PlacementValidationResult allowed = Solrelix.PlacementValidationResult.ALLOWED;
        if (!isMultiFloor)
        {
            // Placement is forced when the prefab's ForcedX or MinX is positive.
            bool forcingPlacing = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && (PrefabManager.sm_instance.m_selectedGameDBPrefab.ForcedX > 0 || PrefabManager.sm_instance.m_selectedGameDBPrefab.MinX > 0);
            // A door prefab is anchored on the rotated mouse edge's position. Any other prefab is
            // anchored on the hovered tile.
            var mousePosition = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor ? GetRotatedMouseEdge().Position : m_mouseTilePosition;
            var changeSurroundingIfPossible = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.NoRoofAbove;

            // These checks run in order and only the first match is reported. The floor-index
            // check comes first, so an ambulance prefab above the ground floor always gets
            // NOT_ALLOWED_ONLY_GROUND_FLOOR, even when ambulances are also unloading or owned.
            if ((isAmbulanceUnloadingPrefab || isAmbulanceParkingPrefab) &&
                Solrelix.Hospital.Instance.GetCurrentFloor().m_floorIndex > 0)
            {
                allowed = Solrelix.PlacementValidationResult.NOT_ALLOWED_ONLY_GROUND_FLOOR;
            }
            else if (isAmbulanceUnloadingPrefab && Solrelix.AmbulanceManager.Instance.IsAnyAmbulanceUnloading() != null)
            {
                allowed = Solrelix.PlacementValidationResult.NOT_ALLOWED_AMBULANCE_UNLOADING;
            }
            else if (isAmbulanceParkingPrefab && Solrelix.AmbulanceManager.Instance.IsAnyAmbulanceOwned() != null)
            {
                allowed = Solrelix.PlacementValidationResult.NOT_ALLOWED_AMBULANCES_OWNED;
            }
            else
            {
                allowed = prefab.CanBePlaced(
                    Solrelix.Hospital.Instance.GetCurrentFloor(),
                    mousePosition,
                    MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor,
                    doorTileWidth,
                    changeSurroundingIfPossible,
                    forcingPlacing);
            }
        }
        else if(Solrelix.Hospital.Instance.GetCurrentFloor().IsRoof())
        {
            allowed = Solrelix.PlacementValidationResult.NOT_ALLOWED_ROOF;
        }
        else
        {
            Solrelix.PlacementValidationResult validity;
            // Each non-roof floor is validated at the hovered tile as a non-door placement. The
            // first floor that fails ends the loop, and its specific reason is replaced by
            // NOT_ALLOWED_BLOCKED.
            foreach (var floor in Solrelix.Hospital.Instance.m_floors)
            {
                if (floor.IsRoof())
                    continue;
                validity = prefab.CanBePlaced(floor, m_mouseTilePosition, false, 31, false, false);
                if(!CanPlacePrefab(validity, false))
                {
                    allowed = Solrelix.PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    break;
                }
            }
        }

        // The status bar is updated only when the building panel has a text status bar. The
        // preview drawing further down does not depend on this check.
        if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
        {
            //Don't show feedback message about not allowed placement if not enough money
            if (Solrelix.Hospital.Instance.m_state.m_budget.m_currentBalance < 0 && !Solrelix.Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
            {
                m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText("NO_FUNDS", new string[0]));
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(IconManager.ICON_PLACEMENT_ERROR);
            }
            else
            {
                // The message prefix depends on the editor state: MOVED_AREA for MovingPrefab, the
                // selected prefab's localized name for PlacingPrefabObject, and THIS_PREFAB for
                // any other state.
                var movedPrefabText =  MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingPrefab ? StringTable.GetInstance().GetLocalizedText("MOVED_AREA", new string[0]): MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? StringTable.GetInstance().GetLocalizedText(PrefabManager.sm_instance.m_selectedGameDBPrefab as DatabaseEntry): StringTable.GetInstance().GetLocalizedText("THIS_PREFAB", new string[0]);
                // Prefabs flagged SpecialMessageRoof replace the generic roof message with the
                // elevator-floors message.
                if(isSpeciaLMessageRoof && allowed == Solrelix.PlacementValidationResult.NOT_ALLOWED_ROOF)
                {
                    m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(movedPrefabText + " " + StringTable.GetInstance().GetLocalizedText("NOT_ALLOWED_ONLY_FLOORS_WITH_ELEVATORS", new string[0]));
                }
                else
                {
                    // The localization key is the enum name. For example, NOT_ALLOWED_BLOCKED
                    // looks up the string "NOT_ALLOWED_BLOCKED".
                    m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(movedPrefabText + " " + StringTable.GetInstance().GetLocalizedText(allowed.ToString(), new string[0]));
                }

                // The icon is chosen as follows: ALLOWED gives the allowed icon;
                // ALLOWED_ADDS_FOUNDATIONS and ALLOWED_CROPS_ROOM give the warning icon; every
                // other result gives the error icon.
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(allowed == Solrelix.PlacementValidationResult.ALLOWED ? IconManager.ICON_PLACEMENT_ALLOWED : (allowed == Solrelix.PlacementValidationResult.ALLOWED_ADDS_FOUNDATIONS || allowed == Solrelix.PlacementValidationResult.ALLOWED_CROPS_ROOM) ? IconManager.ICON_PLACEMENT_WARNING : IconManager.ICON_PLACEMENT_ERROR);
            }
        }

        // Previews are drawn only when the result passes CanPlacePrefab. When it fails, nothing is
        // added, so the floor keeps whatever the caller left on it.
        if(CanPlacePrefab(allowed, true))
        {
            // The selected prefab's own colour set is used only in PlacingPrefabObject state and
            // only when the prefab has a ColorSetRef. Otherwise the radiology building-object
            // colour set is read from the database.
            GameDBColorSet colorset = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject && PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.ColorSetRef != null ? colorset = PrefabManager.sm_instance.m_selectedGameDBPrefab.ColorSetRef.Entry : Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECT_RADIOLOGY");
            // This colour overrides the stored colours only in PlacingPrefabObject state. In any
            // other state, each object keeps the m_materialColor saved with the prefab.
            Color unityColor = MapEditorController.GetUnityColor(colorset.Colors[m_materialColorObjects[colorset]]);

            // Each tile entry can add up to six previews: the center object, the attachment and
            // the four edge objects (NE, NW, SE, SW). All of them sit at the prefab's tile offset
            // from the hovered tile.
            foreach (var tileObjectPosition in prefab.m_persistentData.m_tileObjects)
            {
                if (tileObjectPosition.m_centerObject != null)
                {
                    // Center objects tagged hidden_in_build are skipped, except when running in
                    // the Unity editor. Attachments and edge objects are never filtered this way.
                    if (!tileObjectPosition.m_centerObject.m_gameDBObject.Entry.HasTag("hidden_in_build") || Application.isEditor)
                    {
                        // These previews are always marked ALLOWED, because they are only reached
                        // after the whole prefab passed the check above.
                        var objectPreview = new Solrelix.TileObjectPreview(
                            tileObjectPosition.m_centerObject.m_gameDBObject.Entry,
                            m_mouseTilePosition + tileObjectPosition.m_position,
                            tileObjectPosition.m_centerObject.m_orientation,
                            0,
                            GLib.Vector2f.ZERO_VECTOR,
                            Solrelix.PlacementValidationResult.ALLOWED,
                            true,
                            false,
                            MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? unityColor : tileObjectPosition.m_centerObject.m_materialColor);

                        Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(objectPreview);
                    }
                }
                if (tileObjectPosition.m_attachmentObject != null)
                {
                    var attachmentPreview = new Solrelix.TileObjectPreview(
                        tileObjectPosition.m_attachmentObject.m_gameDBObject.Entry,
                        m_mouseTilePosition + tileObjectPosition.m_position,
                        tileObjectPosition.m_attachmentObject.m_orientation,
                        0,
                        GLib.Vector2f.ZERO_VECTOR,
                        Solrelix.PlacementValidationResult.ALLOWED,
                        true,
                        false,
                        MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? unityColor : tileObjectPosition.m_attachmentObject.m_materialColor);

                    Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(attachmentPreview);
                }
                if (tileObjectPosition.m_objectNE != null)
                {
                    var objectPreview = new Solrelix.TileObjectPreview(
                        tileObjectPosition.m_objectNE.m_gameDBObject.Entry,
                        m_mouseTilePosition + tileObjectPosition.m_position,
                        tileObjectPosition.m_objectNE.m_orientation,
                        0,
                        GLib.Vector2f.ZERO_VECTOR,
                        Solrelix.PlacementValidationResult.ALLOWED,
                        true,
                        false,
                        MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? unityColor : tileObjectPosition.m_objectNE.m_materialColor);

                    Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(objectPreview);
                }
                if (tileObjectPosition.m_objectNW != null)
                {
                    var objectPreview = new Solrelix.TileObjectPreview(
                        tileObjectPosition.m_objectNW.m_gameDBObject.Entry,
                        m_mouseTilePosition + tileObjectPosition.m_position,
                        tileObjectPosition.m_objectNW.m_orientation,
                        0,
                        GLib.Vector2f.ZERO_VECTOR,
                        Solrelix.PlacementValidationResult.ALLOWED,
                        true,
                        false,
                        MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? unityColor : tileObjectPosition.m_objectNW.m_materialColor);

                    Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(objectPreview);
                }
                if (tileObjectPosition.m_objectSE != null)
                {
                    var objectPreview = new Solrelix.TileObjectPreview(
                        tileObjectPosition.m_objectSE.m_gameDBObject.Entry,
                        m_mouseTilePosition + tileObjectPosition.m_position,
                        tileObjectPosition.m_objectSE.m_orientation,
                        0,
                        GLib.Vector2f.ZERO_VECTOR,
                        Solrelix.PlacementValidationResult.ALLOWED,
                        true,
                        false,
                        MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? unityColor : tileObjectPosition.m_objectSE.m_materialColor);

                    Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(objectPreview);
                }
                if (tileObjectPosition.m_objectSW != null)
                {
                    var objectPreview = new Solrelix.TileObjectPreview(
                        tileObjectPosition.m_objectSW.m_gameDBObject.Entry,
                        m_mouseTilePosition + tileObjectPosition.m_position,
                        tileObjectPosition.m_objectSW.m_orientation,
                        0,
                        GLib.Vector2f.ZERO_VECTOR,
                        Solrelix.PlacementValidationResult.ALLOWED,
                        true,
                        false,
                        MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? unityColor : tileObjectPosition.m_objectSW.m_materialColor);

                    Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(objectPreview);
                }
            }

            foreach (var compositeObject in prefab.m_persistentData.m_compositeObjects)
            {
                foreach (var part in compositeObject.m_compositeObject.Entry.CompositeObjectParts)
                {
                    // A part's tile is the hovered tile, plus the composite's position inside the
                    // prefab, plus the part offset rotated by the composite's own orientation. The
                    // current editor orientation is not used here.
                    var tile = m_mouseTilePosition + compositeObject.m_position + Solrelix.TileObject.TransformUsePositionForDirection(part.TileOffset, compositeObject.m_orientation);

                    var objectPreview = new Solrelix.TileObjectPreview(
                        part.ObjectRef.Entry,
                        tile,
                        part.Orientation == GLib.Direction.None ? Solrelix.TileObject.TransformOrientation(GLib.Direction.NW, compositeObject.m_orientation) : Solrelix.TileObject.TransformOrientation(part.Orientation, compositeObject.m_orientation),
                        0f,
                        GLib.Vector2f.ZERO_VECTOR,
                        Solrelix.PlacementValidationResult.ALLOWED,
                        true,
                        true,
                        MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? unityColor : compositeObject.m_materialColor);

                    Solrelix.Hospital.Instance.GetCurrentFloor().AddPreviewObject(objectPreview);
                }
            }
        }
    }
    #endregion

    private void HideAllSelectionObjects()
    {
        // The edge and line selection objects, and the clearing of floor previews, all depend on
        // m_selectionObject being set. If it is null, previews stay on the floor.
        if (m_selectionObject != null)
        {
            m_selectionObject.m_gameObject.SetActive(false);
            m_edgeSelectionObject.m_gameObject.SetActive(false);
            m_lineSelectionObject.m_gameObject.SetActive(false);
            Solrelix.Hospital.Instance.GetCurrentFloor().ClearPreviewObjects();
        }
        // The road selection object is checked separately because it can exist without
        // m_selectionObject.
        if (m_selectionObjectRoad != null)
        {
            m_selectionObjectRoad.m_gameObject.SetActive(false);
        }
    }

    #region Buttons and actions
    private void OnButtonPrefabSaveClicked(string path, bool devPrefab)
    {
        // Guards against opening a second dialog while one is already showing. Setting the Dialog
        // state right afterwards marks this dialog as the active one.
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
            return;
        UIStateManager.GetInstance().SetState(UIState.Dialog);

        // The panel is stored on InGameMenuController, and both button handlers below read it from
        // there.
        InGameMenuController.Instance.m_activeDialogPanel = Instantiate(m_prefabSaveMapPanel);
        InGameMenuController.Instance.m_activeDialogPanel.GetComponentInChildren<SaveLoadPanelController>().m_buttonSortName.SetActive(false);
        InGameMenuController.Instance.m_activeDialogPanel.GetComponentInChildren<SaveLoadPanelController>().m_buttonSortTime.SetActive(false);

        // The sort buttons are hidden and the list is filled from the given folder. The meaning of
        // the two flags is set by FileList.
        InGameMenuController.Instance.m_activeDialogPanel.GetComponentInChildren<FileList>().FillFileList(path, false, true);
        InGameMenuController.Instance.m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
        InGameMenuController.Instance.m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        var confirmButton = InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_buttonConfirm;
        var cancelButton = InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_buttonClose;
        var titleText = InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_textTitle;
        InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoCloudSave.SetActive(false);
        InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_rawImagePreview.SetActive(false);
        InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoPanel.SetActive(false);
        InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_saveInfoTextOldVersion.SetActive(false);

        titleText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SAVE_PREFAB");
        confirmButton.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("SAVE_PREFAB");
        // Pre-fills a default name. OnPrefabSaveConfirmed adds the .xml extension if the user
        // removes it.
        InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_limitedTextField.GetComponentInChildren<InputField>().text = "prefab.xml";

        UIManager.UpdateFont(titleText);
        UIManager.UpdateFont(confirmButton);
        UIManager.UpdateFont(cancelButton);

        // The delegate reads m_activeDialogPanel when it runs, so it passes the panel that is
        // active at click time.
        confirmButton.GetComponent<Button>().onClick.AddListener(delegate { OnPrefabSaveConfirmed(InGameMenuController.Instance.m_activeDialogPanel, devPrefab); });
        // Cancelling restores the Normal UI state, clears the dialog type and destroys the panel
        // without writing anything.
        cancelButton.GetComponent<Button>().onClick.AddListener(delegate
        {
            UIStateManager.GetInstance().SetState(UIState.Normal);
            InGameMenuController.Instance.m_activeDialogType = DialogType.None;
            Destroy(InGameMenuController.Instance.m_activeDialogPanel);
        });
    }

    private void OnPrefabSaveConfirmed(GameObject savePrefabPanel, bool devPrefab)
    {
        // The Normal state is restored before the save runs, so it stays restored even if
        // SavePrefab throws.
        UIStateManager.GetInstance().SetState(UIState.Normal);
        // The name is read from m_activeDialogPanel, not from the savePrefabPanel parameter. Both
        // refer to the same panel when called from the confirm button.
        var fileName = InGameMenuController.Instance.m_activeDialogPanel.GetComponent<SaveLoadPanelController>().m_limitedTextField;

        var prefabName = fileName.GetComponent<InputField>().text;
        // The extension check only looks for a trailing "xml". For example, "clinic" becomes
        // "clinic.xml", while "clinicxml" is saved unchanged.
        if (!prefabName.EndsWith("xml"))
            prefabName += ".xml";

        // Developer prefabs are written under the streaming-assets folder and user prefabs under
        // the persistent-data folder. Both use the configured prefab subfolder, and both save a
        // copy of the selection rotated to NW.
        if (devPrefab)
            Solrelix.GameSave.SavePrefab(PrefabManager.sm_instance.GetUserPrefabCopy(GLib.Direction.NW), Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath + "/" + prefabName));
        else
            Solrelix.GameSave.SavePrefab(PrefabManager.sm_instance.GetUserPrefabCopy(GLib.Direction.NW), Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath + "/" + prefabName));

        Destroy(savePrefabPanel);
        InGameMenuController.Instance.m_activeDialogType = DialogType.None;

        // Refreshes the saved-user-prefab buttons so the new file can appear in the list.
        UpdatePrefabButtons(BuildingModeCategories.SAVED_USER_PREFABS);
    }

    public void OnFloorButtonAction(string floorTypeID, bool withSound = true)
    {
        // Outdoors mode is on when "outdoors" is among the active object filters. It decides which
        // "last floor type" field remembers this choice.
        var outdoorsMode = System.Array.IndexOf(m_objectFilters, "outdoors") >= 0;
        m_mouseMode = MouseSelectionMode.Rectangle;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingFloor, floorTypeID);

        if(withSound)
        UISoundManager.sm_instance.Beep(1.5f);

        if (outdoorsMode)
            m_lastOutdoorFloorTypeDatabaseID = floorTypeID;
        else
            m_lastFloorTypeDatabaseID = floorTypeID;

        // The floor buttons are refreshed according to the chosen floor type's Colored flag.
        UpdateFloorButtons(Database.Instance.GetEntry<GameDBFloorType>(floorTypeID).Colored);
        BuildingPanelController.Instance.m_UIDelay = 2;
        m_buildingPanel.GetComponent<BuildingPanelController>().SetFloorPanelToolHighlight(-1);
    }

    public void OnWallButtonAction(string wallTypeID, bool withSound = true)
    {
        // The stored wall mode decides the placing style: LongEdge uses PlacingWall and tool
        // highlight 0, and any other mode uses PlacingWallRectangle and tool highlight 1.
        m_mouseMode = m_wallMode;
        if (m_wallMode == MouseSelectionMode.LongEdge)
        {
            MapEditorController.sm_instance.SetState(MapEditorState.PlacingWall, wallTypeID);
            BuildingPanelController.Instance.SetBottomWallPanelToolHighlight(0);
        }
        else
        {
            MapEditorController.sm_instance.SetState(MapEditorState.PlacingWallRectangle, wallTypeID);
            BuildingPanelController.Instance.SetBottomWallPanelToolHighlight(1);
        }

        if(withSound)
            UISoundManager.sm_instance.Beep(1.5f);

        // The delete keyword is not remembered, so the button refresh below uses the previous wall
        // type's Colored flag.
        if (wallTypeID != KEYWORD_DELETE)
            m_lastWallTypeDatabaseID = wallTypeID;

        UpdateWallButtons(Database.Instance.GetEntry<GameDBWall>(m_lastWallTypeDatabaseID).Colored);

        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    private void OnDoorButtonAction(string doorTypeID)
    {
        m_mouseMode = MouseSelectionMode.Edge;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingDoor, doorTypeID);

        // The delete tool highlights slot 0. Any real door type passes -1 instead.
        if (doorTypeID == KEYWORD_DELETE)
            m_buildingPanel.GetComponent<BuildingPanelController>().SetDoorPanelToolHighlight(0);
        else
            m_buildingPanel.GetComponent<BuildingPanelController>().SetDoorPanelToolHighlight(-1);

        // Unlike the floor and wall handlers, this handler has no option to mute the beep.
        UISoundManager.sm_instance.Beep(1.5f);

        UpdateDoorButtons();
        UpdateDoorPalette();

        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    private void OnPrefabObjectButtonAction(string prefabName)
    {
        // Cancels the current action before the selected prefab is replaced, so the new prefab is
        // not mixed with the previous tool's state.
        CancelWhateverAction();
        var prefab = Database.Instance.GetEntry<GameDBPrefabObject>(prefabName);
        PrefabManager.sm_instance.m_selectedGameDBPrefab = prefab;
        // PlacingPrefabObject receives the prefab name as its state argument. The plain prefab and
        // door prefab handlers below pass an empty string.
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefabObject, prefabName);
        m_mouseMode = MouseSelectionMode.SingleTile;

        m_buildingPanel.GetComponent<BuildingPanelController>().SetObjectPanelToolHighlight(-1);
        UISoundManager.sm_instance.Beep(1.5f);

        // Resets rotation so each new prefab object starts from the default orientation.
        MapEditorController.sm_instance.m_objectRotationCounter = 0;

        UpdateObjectButtons();
        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    private void OnPrefabButtonAction(string prefabName)
    {
        CancelWhateverAction();
        var prefab = Database.Instance.GetEntry<GameDBPrefabObject>(prefabName);
        PrefabManager.sm_instance.m_selectedGameDBPrefab = prefab;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefab, string.Empty);
        m_mouseMode = MouseSelectionMode.SingleTile;
        UISoundManager.sm_instance.Beep(1.5f);
        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    private void OnPrefabDoorButtonAction(string prefabName)
    {
        CancelWhateverAction();
        var prefab = Database.Instance.GetEntry<GameDBPrefabObject>(prefabName);
        PrefabManager.sm_instance.m_selectedGameDBPrefab = prefab;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefabDoor, string.Empty);
        m_mouseMode = MouseSelectionMode.Edge;
        UISoundManager.sm_instance.Beep(1.5f);

        UpdateDoorButtons();
        UpdateDoorPalette();

        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    public void OnRoomButtonAction(string roomTypeID)
    {
        // A room type locked by insurance only plays the forbidden sound. The editor state and
        // mouse mode are left unchanged.
        if (!Solrelix.InsuranceManager.Instance.IsRoomLocked(Database.Instance.GetEntry<GameDBRoomType>(roomTypeID)))
        {
            m_mouseMode = MouseSelectionMode.Rectangle;
            MapEditorController.sm_instance.SetState(MapEditorState.PlacingRoom, roomTypeID);
            UISoundManager.sm_instance.Beep(1.5f);
        }
        else
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
        }
    }

    private void ObjectButtonAction(string objectTypeID)
    {
        // The ID is looked up both as a plain object and as a composite object.
        var entry = Database.Instance.GetEntry<GameDBObject>(objectTypeID);
        var compositeEntry = Database.Instance.GetEntry<GameDBCompositeObject>(objectTypeID);

        // An ID that matches neither is treated as the delete tool and starts rectangle deletion.
        if (entry == null && compositeEntry == null) //delete
        {
            CancelWhateverAction();
            m_mouseMode = MouseSelectionMode.Rectangle;
            MapEditorController.sm_instance.SetState(MapEditorState.DeletingObjects, objectTypeID);
        }
        else if (compositeEntry != null)
        {
            CancelWhateverAction();
            m_mouseMode = MouseSelectionMode.Composite;
            m_currentColorSetObjects = GetColorSet(compositeEntry);

            MapEditorController.sm_instance.SetState(MapEditorState.PlacingObject, objectTypeID);
        }
        else
        {
            CancelWhateverAction();
            m_mouseMode = MouseSelectionMode.SingleTile;

            m_currentColorSetObjects = GetColorSet(entry);

            MapEditorController.sm_instance.SetState(MapEditorState.PlacingObject, objectTypeID);
        }
        UISoundManager.sm_instance.Beep(1.5f);

        // Inside the prefab category, the prefab buttons of that category are refreshed.
        // Otherwise, object buttons are refreshed except in the floors category, and the object
        // tool highlight is set to -1.
        if (BuildingPanelController.Instance.m_mainCategory != BuildingModeCategories.PREFAB_CATEGORY)
        {
            if (BuildingPanelController.Instance.m_mainCategory != BuildingModeCategories.FLOORS)
            {
                UpdateObjectButtons();
            }

            m_buildingPanel.GetComponent<BuildingPanelController>().SetObjectPanelToolHighlight(-1);
        }
        else
        {
            UpdatePrefabButtons(BuildingPanelController.Instance.m_mainCategory);
        }

        MapEditorController.sm_instance.m_objectRotationCounter = 0;

        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    private void PrefabButtonAction(string prefabName, bool user)
    {
        // "COPY" takes the current selection as a prefab rotated to NW and resets the placement
        // orientation to NW. For this name, the user flag is ignored.
        if (prefabName == "COPY")
        {
            m_currentUserPrefab = string.Empty;
            MapEditorController.sm_instance.m_currentObjectOrientation = GLib.Direction.NW;
            PrefabManager.sm_instance.m_selectedPrefab = PrefabManager.sm_instance.GetUserPrefabCopy(GLib.Direction.NW);
        }
        else
        {
            // Named prefabs are loaded from the user or developer collection through
            // SetUserPrefab, and m_selectedPrefab is cleared. Only user prefabs are remembered in
            // m_currentUserPrefab.
            if (user)
            {
                m_currentUserPrefab = prefabName;
                PrefabManager.sm_instance.SetUserPrefab(PrefabManager.sm_instance.m_userPrefabs[prefabName]);
                PrefabManager.sm_instance.m_selectedPrefab = null;
            }
            else
            {
                m_currentUserPrefab = string.Empty;
                PrefabManager.sm_instance.SetUserPrefab(PrefabManager.sm_instance.m_devPrefabs[prefabName]);
                PrefabManager.sm_instance.m_selectedPrefab = null;
            }
        }

        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefab, string.Empty);
        m_mouseMode = MouseSelectionMode.SingleTile;

        m_buildingPanel.GetComponent<BuildingPanelController>().SetPrefabPanelToolHighlight(-1);

        BuildingPanelController.Instance.m_UIDelay = 2;
        UISoundManager.sm_instance.Beep(1.5f);
    }
    #endregion

    public void OnLoadConfirmed()
    {
        // Drops room and object validation state left over from the previous map, so none of it
        // refers to objects that no longer exist.
        m_roomToValidateObjects = (Solrelix.Room)null;
        m_objectsToValidateObjects.Clear();

        // The character is detached from the panel before it is hidden, so the panel does not keep
        // a character from the unloaded map.
        m_characterPanel.GetComponent<CharacterPanelController>().Character = null;
        m_characterPanel.SetActive(false);

        UpdateRoomButtons();
    }

    public void CloseAllDraggablePanels()
    {
        m_departmentPanelController.SetActive(false);
        m_characterPanel.SetActive(false);
        m_hospitalManagementPanel.SetActive(false);
        // The employee and patient tables are hidden separately from the department panel's own
        // active state.
        m_departmentPanelController.GetComponent<DepartmentPanelController>().m_employeesTable.SetActive(false);
        m_departmentPanelController.GetComponent<DepartmentPanelController>().m_patientsTable.SetActive(false);
        NotificationPanelController.Instance.m_popupPanel.SetActive(false);
    }

    public void ResetControls()
    {
        // While a drag is in progress, the first call only ends the drag and returns. A second
        // call is needed to reset the tool state.
        if (m_dragging)
        {
            m_dragging = false; return;
        }

        MapEditorController.sm_instance.m_currentObjectDatabaseID = null;
        PrefabManager.sm_instance.m_selectedGameDBPrefab = null;

        // The button group to refresh is chosen from the current state, so this step must run
        // before the state is set to None. The wall buttons are not refreshed in the
        // FOUNDATIONS_DELETE_WALLS category.
        if ((MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWall || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle) && m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory != BuildingModeCategories.FOUNDATIONS_DELETE_WALLS)
            UpdateWallButtons(false);
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject)
            UpdateObjectButtons();
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFloor)
            UpdateFloorButtons(false);
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingDoor || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
            UpdateDoorButtons();

        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
        m_mouseMode = MouseSelectionMode.None;
    }
}
