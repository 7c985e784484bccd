/*
 * Turns the mouse position into map tile coordinates and runs the map editor's drag interactions
 * on top of them. GetTilePosition, IsMouseInMap and GetEdgePosition each project the cursor from
 * screen space through the isometric transform of the current floor, round it to a tile and clamp
 * it to the floor size. UpdateDragging runs area drags: it records a start tile on press, previews
 * the selection each frame through UpdateDraggingSelectionAndCursor, and on release dispatches to
 * the MapEditorController action for the current editor state. UpdateLongEdgeDragging handles
 * straight wall lines, locking them to one axis and pricing them. The drag state lives in shared
 * fields: m_dragging, m_selectionStart, m_selectionEnd, m_lastLocationValid and m_selectedEdge.
 */
using UnityEngine;
using GLib;
using Solrelix;

// Links MapEditorController with FloorRenderer
public partial class MapEditorUIController : MonoBehaviour {

    /// <summary>
    /// Returns the hovered tile, adjusted for the current editor state, or the zero vector when
    /// there is no hospital or current floor. The steps run in a fixed order: round, clamp to the
    /// floor, offset for characters, pin forced axes, then apply edge limits. Each step works on
    /// the result of the one before.
    /// </summary>
    public Vector2i GetTilePosition() {
        if (Hospital.Instance != null && Hospital.Instance.GetCurrentFloor() != null) {
            Vector2 mousePosition = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
            Vector2 pos = IsometricUtils.IsometricToWorld(mousePosition, Hospital.Instance.m_currentFloorIndex);
            // For non-negative coordinates, adding 0.5 before truncating rounds to the nearest
            // tile. For example, 3.6 gives 4 and 3.4 gives 3.
            Vector2i tilePosition = new Vector2i((int)(pos.x + 0.5f), (int)(pos.y + 0.5f));        //convert from world float coordinates to tile int coordinates
            int border = 1;
            // The border sets how far from the far edge the tile may sit. With border 1 the clamp
            // range is [0, size-1]. With border 3, on a 20-wide floor, an x of 25 is clamped to
            // 17.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CreatingPrefabToMove || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations) { //room is placed with additional width of 3
                border = 3;
            }
            tilePosition = new Vector2i(System.Math.Max(0, System.Math.Min(tilePosition.m_x, Hospital.Instance.GetCurrentFloor().Size.m_x - border)), System.Math.Max(0, System.Math.Min(tilePosition.m_y, Hospital.Instance.GetCurrentFloor().Size.m_y - border)));
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter && HiringManager.Instance.HiredCharacter != null) {
                // The offset is applied after the clamp and is not clamped again. A clamped tile
                // of (10,10) becomes (6,6).
                tilePosition -= new Vector2i(4, 4);     //characters are built to the left, we need to offset
            }
            //Forced objects
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject && PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.ForcedX > 0) {
                // ForcedX pins one axis of the placement, and which screen axis that is depends on
                // the camera rotation. For SW and SE the pinned value is counted from the far side
                // of the floor, minus the prefab size plus one. With a floor height of 50, ForcedX
                // 2 and a prefab height of 3, SW gives y = 50 - 2 - 3 + 1 = 46.
                switch (Hospital.Instance.m_state.m_rotation) {
                    case Direction.NW:
                        tilePosition = new Vector2i(PrefabManager.sm_instance.m_selectedGameDBPrefab.ForcedX, tilePosition.m_y);
                        break;
                    case Direction.NE:
                        tilePosition = new Vector2i(tilePosition.m_x, PrefabManager.sm_instance.m_selectedGameDBPrefab.ForcedX);
                        break;
                    case Direction.SW:
                        tilePosition = new Vector2i(tilePosition.m_x, (Hospital.Instance.GetCurrentFloor().m_size.m_y) - PrefabManager.sm_instance.m_selectedGameDBPrefab.ForcedX - (PrefabManager.sm_instance.m_selectedPrefab.m_persistentData.m_size.m_y) + 1);
                        break;
                    case Direction.SE:
                        tilePosition = new Vector2i((Hospital.Instance.GetCurrentFloor().m_size.m_x) - PrefabManager.sm_instance.m_selectedGameDBPrefab.ForcedX - (PrefabManager.sm_instance.m_selectedPrefab.m_persistentData.m_size.m_x) + 1, tilePosition.m_y);
                        break;
                }

            }
            //Forced to placed objects in relation to the edges
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject && PrefabManager.sm_instance.m_selectedGameDBPrefab != null) {
                // The edge limits are defined in rotated coordinates, so they hold for every
                // camera rotation. The tile is converted into that frame, limited there, and
                // converted back with the inverse. MinX/MinY raise the value to a minimum. The
                // FromTopEdge limits cap it relative to the ground floor size, not the current
                // floor. For example, MinXFromTopEdge 5 on a 40-wide ground floor caps x at 35.
                Vector2i relative = IsometricCameraUtils.GetRotatedPosition(tilePosition.m_x, tilePosition.m_y);
                if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.MinX > 0) {
                    relative.m_x = System.Math.Max(PrefabManager.sm_instance.m_selectedGameDBPrefab.MinX, relative.m_x);
                }
                if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.MinY > 0) {
                    relative.m_y = System.Math.Max(PrefabManager.sm_instance.m_selectedGameDBPrefab.MinY, relative.m_y);
                }
                if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.MinXFromTopEdge > 0) {
                    relative.m_x = System.Math.Min(Hospital.Instance.GetGroundFloor().m_size.m_x - PrefabManager.sm_instance.m_selectedGameDBPrefab.MinXFromTopEdge, relative.m_x);
                }
                if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.MinYFromTopEdge > 0) {
                    relative.m_y = System.Math.Min(Hospital.Instance.GetGroundFloor().m_size.m_y - PrefabManager.sm_instance.m_selectedGameDBPrefab.MinYFromTopEdge, relative.m_y);
                }
                tilePosition = IsometricCameraUtils.GetRotatedPositionInverse(relative.m_x, relative.m_y);
            }
            return tilePosition;
        } else {
            return Vector2i.ZERO_VECTOR;
        }
    }

    /// <summary>
    /// Rounds the cursor to a tile the same way GetTilePosition does, but without state-specific
    /// adjustments. The result is compared with its own clamp to [0, size-1], and they are equal
    /// only when the tile lies on the floor. On a 20-wide floor, tile x 20 clamps to 19, so the
    /// method returns false.
    /// </summary>
    public bool IsMouseInMap() {
        Vector2 mousePosition2 = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
        Vector2 pos2 = IsometricUtils.IsometricToWorld(mousePosition2, Hospital.Instance.m_currentFloorIndex);
        Vector2i tilePosition2 = new Vector2i((int)(pos2.x + 0.5f), (int)(pos2.y + 0.5f));        //convert from world float coordinates to tile int coordinates

        Vector2i tilePositionClamp = new Vector2i(System.Math.Max(0, System.Math.Min(tilePosition2.m_x, Hospital.Instance.GetCurrentFloor().Size.m_x - 1)), System.Math.Max(0, System.Math.Min(tilePosition2.m_y, Hospital.Instance.GetCurrentFloor().Size.m_y - 1)));
        return tilePosition2 == tilePositionClamp;
    }

    /// <summary>
    /// Subtracting 0.5 and then adding 0.5 before truncating means the coordinate is truncated
    /// rather than rounded. A world x of 3.7 gives 3, where GetTilePosition would give 4. This
    /// selects the grid corner used as a wall line endpoint. The result is clamped to [0, size-1].
    /// </summary>
    Vector2i GetEdgePosition() {
        Vector2 mousePosition = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
        Vector2 pos = IsometricUtils.IsometricToWorld(mousePosition, Hospital.Instance.m_currentFloorIndex) - new Vector2(0.5f, 0.5f);
        Vector2i tilePosition = new Vector2i((int)(pos.x + 0.5f), (int)(pos.y + 0.5f));        //convert from world float coordinates to tile int coordinates
        tilePosition = new Vector2i(System.Math.Max(0, System.Math.Min(tilePosition.m_x, Hospital.Instance.GetCurrentFloor().Size.m_x - 1)), System.Math.Max(0, System.Math.Min(tilePosition.m_y, Hospital.Instance.GetCurrentFloor().Size.m_y - 1)));
        return tilePosition;
    }

    /// <summary>
    /// Called every frame while an area drag mode is active. The press starts a drag, each frame
    /// redraws the selection, and the first frame without the button held commits the action for
    /// the current editor state. The default validity is set from IsMouseInMap before anything
    /// else, so the preview colour and the CreatingPrefabToMove check read this frame's value.
    /// </summary>
    void UpdateDragging() {
        Vector2i tilePosition = GetTilePosition();
        m_lastLocationValid = IsMouseInMap() ? PlacementValidationResult.ALLOWED : PlacementValidationResult.NOT_ALLOWED_BLOCKED;
        // A drag can only start with the cursor on the floor. A press outside the map leaves
        // m_dragging false, so the later release does nothing.
        if (Input.GetMouseButtonDown(0) && !m_dragging) {
            if (IsMouseInMap()) {
                m_selectionStart = tilePosition;
                m_dragging = true;
            }
        }
        // In PlacingWallRectangle the flag is passed to UpdateDraggingSelectionAndCursor.
        bool singleTile = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle;
        // While dragging, the selection spans from the stored start to the current tile. Otherwise
        // a one-tile preview uses the cursor as both corners.
        if (m_dragging) {
            UpdateDraggingSelectionAndCursor(tilePosition, m_selectionStart, singleTile);
        }
        else {
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.DeletingObjects) {
                UpdateHoverOverObjects(false, new Vector2((float)tilePosition.m_x, (float)tilePosition.m_y));
            }
            // show cursor preview
            UpdateDraggingSelectionAndCursor(tilePosition, tilePosition, singleTile);
        }
        // This block runs on every frame the button is not held. It commits only when a drag was
        // in progress, then clears m_dragging so the next press starts a fresh drag.
        if (!Input.GetMouseButton(0)) {
            if (m_dragging) {
                m_selectionEnd = tilePosition;
                if (MapEditorController.sm_instance != null) {
                    if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFloor) {
                        // A floor fill requires the budget to allow building. Unlike the wall
                        // branches, the delete keyword does not bypass this check. A refusal plays
                        // the forbidden sound and blinks the balance text.
                        if (Hospital.Instance.m_state.m_budget.AllowsBuilding()) {
                            MapEditorController.sm_instance.FillFloor();
                        }
                        else {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWall) {
                        // Walls may be placed when the budget allows building, or when the delete
                        // keyword is selected even if the budget does not.
                        if (Hospital.Instance.m_state.m_budget.AllowsBuilding() || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE) {
                            MapEditorController.sm_instance.FillWalls();
                        }
                        else {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle) {
                        if (Hospital.Instance.m_state.m_budget.AllowsBuilding() || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE) {
                            MapEditorController.sm_instance.FillWalls();
                        }
                        else {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom) {
                        // The room check happens on release, using the stored drag corners.
                        PlacementValidationResult placementValid = CanPlaceRoom(m_selectionStart, m_selectionEnd);
                        // Rooms are placed when the result is ALLOWED, ALLOWED_ROOM or CONNECTED.
                        // Every other result blinks the status bar and plays the forbidden sound.
                        if (placementValid == PlacementValidationResult.ALLOWED || placementValid == PlacementValidationResult.ALLOWED_ROOM || placementValid == PlacementValidationResult.CONNECTED) {
                            MapEditorController.sm_instance.UpdateRoom();
                        }
                        else {
                            if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null) {
                                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                            }
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                        }

                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CreatingPrefab) {
                        // Both corners are converted to rotated coordinates, then sorted per axis
                        // so the drag direction does not matter. For example, a start of (5,2) and
                        // an end of (1,7) give min (1,2) and max (5,7). The captured prefab then
                        // becomes the selected copy for the current orientation, and the editor
                        // switches to PlacingPrefab in single-tile mode.
                        Vector2i rotatedStart = IsometricCameraUtils.GetRotatedPosition(m_selectionStart.m_x, m_selectionStart.m_y);
                        Vector2i rotatedEnd = IsometricCameraUtils.GetRotatedPosition(m_selectionEnd.m_x, m_selectionEnd.m_y);
                        Vector2i min = new Vector2i(System.Math.Min(rotatedStart.m_x, rotatedEnd.m_x), System.Math.Min(rotatedStart.m_y, rotatedEnd.m_y));
                        Vector2i max = new Vector2i(System.Math.Max(rotatedStart.m_x, rotatedEnd.m_x), System.Math.Max(rotatedStart.m_y, rotatedEnd.m_y));
                        PrefabManager.sm_instance.SetUserPrefab(new Prefab(Hospital.Instance.GetCurrentFloor(), min, max));
                        UISoundManager.sm_instance.Beep(1.0f);
                        Direction orientation = Hospital.Instance.m_state.m_rotation;
                        MapEditorController.sm_instance.m_currentObjectOrientation = orientation;
                        PrefabManager.sm_instance.m_selectedPrefab = PrefabManager.sm_instance.GetUserPrefabCopy(orientation);
                        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefab);  //info text first line already set
                        m_mouseMode = MouseSelectionMode.SingleTile;
                        UISoundManager.sm_instance.Beep(1.5f);
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CreatingPrefabToMove) {
                        // The snapshot is created before anything is picked up or bulldozed.
                        UndoManager.sm_Instance.CreateSnapshot();
                        Vector2i rotatedStart = IsometricCameraUtils.GetRotatedPosition(m_selectionStart.m_x, m_selectionStart.m_y);
                        Vector2i rotatedEnd = IsometricCameraUtils.GetRotatedPosition(m_selectionEnd.m_x, m_selectionEnd.m_y);
                        Vector2i min = new Vector2i(System.Math.Min(rotatedStart.m_x, rotatedEnd.m_x), System.Math.Min(rotatedStart.m_y, rotatedEnd.m_y));
                        Vector2i max = new Vector2i(System.Math.Max(rotatedStart.m_x, rotatedEnd.m_x), System.Math.Max(rotatedStart.m_y, rotatedEnd.m_y));
                        Floor ground = Hospital.Instance.GetCurrentFloor();
                        // The move is only performed when the last validation result is exactly
                        // ALLOWED.
                        if (m_lastLocationValid == PlacementValidationResult.ALLOWED) {
                            // The area is lifted into the object mover, any rooms inside the box
                            // are removed, and the area is then bulldozed. This order copies the
                            // contents before they are cleared.
                            MapEditorController.sm_instance.m_objectMover.PickUpPrefab(new Prefab(ground, min, max), Hospital.Instance.GetCurrentFloor(), min);

                            if (MapEditorController.sm_instance.m_objectMover.m_movedPrefab.m_persistentData.m_rooms.Count > 0) {
                                Hospital.Instance.GetCurrentFloor().RemoveRooms(min, max, null, true);     // make sure that rooms don't still exist if the selection got larger
                            }
                            MapEditorController.sm_instance.Bulldoze(false,true);
                            UISoundManager.sm_instance.Beep(1.0f);
                            Direction orientation = IsometricCameraUtils.GetRotatedDirection(Hospital.Instance.m_state.m_rotation);
                            MapEditorController.sm_instance.m_currentObjectOrientation = orientation;
                            // The picked-up prefab is rotated a number of times set by the camera
                            // rotation: once for NE, twice for SE and three times for SW. No other
                            // rotation gets a turn.
                            if (Hospital.Instance.m_state.m_rotation == Direction.NE) {
                                MapEditorController.sm_instance.m_objectMover.RotatePrefab();
                            }
                            else if (Hospital.Instance.m_state.m_rotation == Direction.SE) {
                                MapEditorController.sm_instance.m_objectMover.RotatePrefab();
                                MapEditorController.sm_instance.m_objectMover.RotatePrefab();
                            }
                            else if (Hospital.Instance.m_state.m_rotation == Direction.SW) {
                                MapEditorController.sm_instance.m_objectMover.RotatePrefab();
                                MapEditorController.sm_instance.m_objectMover.RotatePrefab();
                                MapEditorController.sm_instance.m_objectMover.RotatePrefab();
                            }
                            MapEditorController.sm_instance.SetState(MapEditorState.MovingPrefab); //text set
                            m_mouseMode = MouseSelectionMode.SingleTile;
                            UndoManager.sm_Instance.SetSnapshot();
                        }
                        else {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.SettingAccessRights) {
                        MapEditorController.sm_instance.FillAccessRights();
                        // Access rights are filled first, then the current floor's navigation data
                        // is rebuilt, so the rebuild sees the new rights.
                        Hospital.Instance.GetCurrentFloor().UpdateStaticNavigationData();       // might not be enough because objects on several floors can be affected by access rights
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.DeletingObjects) {
                        // Both UndoManager calls are made before DeleteObjects runs. The object
                        // buttons are refreshed unless the building panel is on the prefab
                        // category.
                        UndoManager.sm_Instance.CreateSnapshot();
                        UndoManager.sm_Instance.SetSnapshot();
                        MapEditorController.sm_instance.DeleteObjects();
                        if (BuildingPanelController.Instance.m_mainCategory != BuildingModeCategories.PREFAB_CATEGORY) {
                            UpdateObjectButtons();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.Bulldozing) {
                        MapEditorController.sm_instance.Bulldoze(false,false);
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.BulldozingFoundations) {
                        // After foundations are bulldozed, the roof is rebuilt over the current
                        // floor, but only when its index is second-to-last in m_floors. With four
                        // entries, only index 2 triggers it.
                        MapEditorController.sm_instance.Bulldoze(true, false);
                        if (Hospital.Instance.m_currentFloorIndex == Hospital.Instance.m_floors.Count - 2) {
                            Floor roof = Hospital.Instance.GetRoof();
                            roof.UpdateRoofOnTopOf(Hospital.Instance.GetCurrentFloor());
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations) {
                        // Foundations are filled over the dragged rectangle only when the budget
                        // allows building. The delete keyword does not bypass this check.
                        if (Hospital.Instance.m_state.m_budget.AllowsBuilding()) {
                            MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetCurrentFloor(),m_selectionStart,m_selectionEnd);
                        }
                        else {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.LockingArea) {
                        // Locking and unlocking pass the raw drag corners and differ only in the
                        // final flag.
                        MapEditorController.sm_instance.SetAreaLocked(m_selectionStart, m_selectionEnd, true);
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.UnlockingArea) {
                        MapEditorController.sm_instance.SetAreaLocked(m_selectionStart, m_selectionEnd, false);
                    }
                }
            }
            m_dragging = false;
        }
    }

    /// <summary>
    /// Returns the first matching result from a fixed order of checks. The delete keyword is always
    /// ALLOWED. A similar neighbouring room gives CONNECTED, which skips the limit and size checks.
    /// Next the per-hospital count limit is checked, and finally the size.
    /// </summary>
    PlacementValidationResult CanPlaceRoom(Vector2i selectionStart, Vector2i selectionEnd) {
        Vector2i rotatedStart = new Vector2i(System.Math.Min(selectionStart.m_x, selectionEnd.m_x), System.Math.Min(selectionStart.m_y, selectionEnd.m_y));
        Vector2i rotatedEnd = new Vector2i(System.Math.Max(selectionStart.m_x, selectionEnd.m_x), System.Math.Max(selectionStart.m_y, selectionEnd.m_y));
        // Sizes are inclusive of both corners, so a drag from (2,3) to (6,4) gives 5 by 2.
        Vector2i selectionSize = new Vector2i(rotatedEnd.m_x - rotatedStart.m_x + 1, rotatedEnd.m_y - rotatedStart.m_y + 1);
        int minSize = System.Math.Min(selectionSize.m_x, selectionSize.m_y);
        int maxSize = System.Math.Max(selectionSize.m_x, selectionSize.m_y);
        Range2i safeRange = MapEditorController.sm_instance.GetSafeRange(selectionStart, selectionEnd);

        if (MapEditorController.sm_instance.m_currentObjectDatabaseID.Equals(KEYWORD_DELETE)) {
            return PlacementValidationResult.ALLOWED;
        }
        GameDBRoomType gameDBRoomType = Database.Instance.GetEntry<GameDBRoomType>(MapEditorController.sm_instance.m_currentObjectDatabaseID); // Check neighbours
        // The neighbour lookup uses the m_selectionStart field converted to rotated coordinates,
        // not the selectionStart parameter.
        Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(m_selectionStart.m_x, m_selectionStart.m_y);

        if (Room.GetSimilarNeighbour(gameDBRoomType, rotatedPosition, Hospital.Instance.GetCurrentFloor()) != null) {
            return PlacementValidationResult.CONNECTED;
        }
        else if (gameDBRoomType.MaxNumberInHospital > 0 && Hospital.Instance.GetActiveDepartment().GetRoomCount(MapEditorController.sm_instance.m_currentObjectDatabaseID, false) >= gameDBRoomType.MaxNumberInHospital) {
            return PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED;
        }
        else if (maxSize >= gameDBRoomType.MinWidth && minSize >= gameDBRoomType.MinHeight) {
            return PlacementValidationResult.ALLOWED_ROOM;
        }
        else {
            return PlacementValidationResult.SIZE_REQUIREMENT_NOT_MATCHED;
        }
    }

    /// <summary>
    /// Nothing is drawn until m_selectionHierarchyParent is set. The colour is always taken from
    /// m_lastLocationValid, so it must be updated before this call.
    /// </summary>
    void UpdateTileSelection(Vector2i start, Vector2i end, SelectionValidationHighlighting highlighting, bool belowObjects = true, bool allowedOnParking = false) {
        if (m_selectionHierarchyParent != null) {
            m_selectionObject.m_gameObject.SetActive(true);
            // Wall rectangles use the UpdateSelectionGeometrySkipMiddle call. Every other state
            // uses UpdateSelectionGeometry.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle) {
                MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometrySkipMiddle(start, end, m_selectionObject, highlighting, belowObjects);
            }
            else {
                int remappedIndex = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter ? 484 : -1;
                bool foundationresult = m_lastLocationValid == PlacementValidationResult.ALLOWED_ADDS_FOUNDATIONS;
                // The foundation flag is true in either foundation state, and also whenever the
                // last validation reported ALLOWED_ADDS_FOUNDATIONS.
                MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometry(start, end, m_selectionObject, remappedIndex, highlighting, belowObjects, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.BulldozingFoundations || foundationresult, null, allowedOnParking);
            }
            ObjectRenderer.SetColorForObject(m_selectionObject.m_gameObject, m_lastLocationValid);
        }
    }

    /// <summary>
    /// Picks which edge of the hovered tile the cursor is nearest to, returning None when the
    /// cursor is not within tolerance of any edge. The checks run in order: SE, then NW, then SW,
    /// then NE. Any point matching more than one check gets the earlier edge.
    /// </summary>
    public Direction GetDirectionFromEdgeSelection(float tolerance) {
        Direction result = Direction.None;
        
        Vector2 mousePosition2 = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
        Vector2 pos = IsometricUtils.IsometricToWorld(mousePosition2, Hospital.Instance.m_currentFloorIndex) + new Vector2(0.5f, 0.5f);
        // The 0.5 offset puts the tile centre at the middle of the unit square, and
        // relativePosition is the cursor's fractional position within it.
        Vector2 relativePosition = pos - new Vector2((int)pos.x, (int)pos.y);
        // SE
        if (relativePosition.x < tolerance && ((relativePosition.y < 0.5f && relativePosition.y > relativePosition.x) || (relativePosition.y > 0.5f && 1.0f - relativePosition.y > relativePosition.x))) {
            result = Direction.SE;
        }
        // NW
        else if (relativePosition.x > 1 - tolerance && ((relativePosition.y > 0.5f && relativePosition.x > relativePosition.y) || (relativePosition.y < 0.5f && 1.0f - relativePosition.y < relativePosition.x))) {
            result = Direction.NW;
        }
        // SW
        else if (relativePosition.y < tolerance) {
            result = Direction.SW;
        }
        // NE
        else if (relativePosition.y > 1 - tolerance) {
            result = Direction.NE;
        }
        return result;
    }

    /// <summary>
    /// Runs straight wall line placement each frame. It returns at once while the cursor is over
    /// UI, leaving the drag state untouched.
    /// </summary>
    public void UpdateLongEdgeDragging() {
        if (IsMouseInUI()) {
            return;
        }
        Vector2i tilePosition = GetEdgePosition();
        
        Vector2i endTilePosition = Vector2i.ZERO_VECTOR;
        if (Input.GetMouseButton(0)) {
            // Update start position
            if (!m_dragging) {
                // Until dragging begins, the start point follows the cursor, so the press frame
                // fixes it at the pressed tile.
                m_selectionStart = tilePosition;
            }
            // Update selection
            if (System.Math.Abs(m_selectionStart.m_x - tilePosition.m_x) > System.Math.Abs(m_selectionStart.m_y - tilePosition.m_y)) {
                endTilePosition = new Vector2i(tilePosition.m_x, m_selectionStart.m_y);
            }
            else {
                endTilePosition = new Vector2i(m_selectionStart.m_x, tilePosition.m_y);
            }
            m_lineSelectionObject.m_gameObject.SetActive(true);
            MapEditorController.sm_instance.CurrentFloorRenderer.CreateLineSelectionGeometry(m_selectionStart, endTilePosition, m_lineSelectionObject);
            // The nearest edge is sampled on every held frame, so the last value before release is
            // the one kept.
            m_selectedEdge = GetDirectionFromEdgeSelection(0.33f);
            m_selectionEnd = endTilePosition;
            // Set drag mode if dragging just started
            if (Input.GetMouseButtonDown(0)) {
                m_dragging = true;
            }
        }
        else {
            // On release the walls are added only when a drag was in progress and the budget
            // allows building or delete is selected. The selection objects are hidden after a
            // successful add.
            if (m_dragging && MapEditorController.sm_instance != null) {
                if (Hospital.Instance.m_state.m_budget.AllowsBuilding() || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE) {
                    MapEditorController.sm_instance.AddWalls();
                    HideAllSelectionObjects();
                }
                else {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                    m_textBalance.GetComponent<Blinker>().Blink();
                }
            }
            m_dragging = false;
            m_lineSelectionObject.m_gameObject.SetActive(true);
            // After release, the line preview shrinks to a single point at the cursor.
            MapEditorController.sm_instance.CurrentFloorRenderer.CreateLineSelectionGeometry(tilePosition, tilePosition, m_lineSelectionObject);
        }
        // The length and cost label is only visible while dragging.
        m_cursorTextObject.SetActive(m_dragging);
        if (MapEditorController.sm_instance.m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE) {
            m_currentCost = 0;
            // Deleting costs nothing, and the status bar is hidden.
            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(false);
        } else {
             Range2i safeRange = MapEditorController.sm_instance.GetSafeRange(m_selectionStart, endTilePosition);
            m_currentCost = MapEditorController.sm_instance.GetAddWallsPrice(safeRange);
            // On a roof floor, the status bar shows the error icon and the localized item name
            // followed by the localized NOT_ALLOWED_ROOF text.
            if (Hospital.Instance.GetCurrentFloor().IsRoof()) {
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(IconManager.ICON_PLACEMENT_ERROR);
                m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText(MapEditorController.sm_instance.m_currentObjectDatabaseID) + " " + StringTable.GetInstance().GetLocalizedText(PlacementValidationResult.NOT_ALLOWED_ROOF.ToString()));
            } else {
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(false);
            }
        }
        if (m_currentCost > 0) {
            // The length is the larger coordinate difference between the line's ends. From (3,3)
            // to (8,3) it is 5. A second line with "$" and the cost is added only when the cost is
            // positive.
            m_cursorTextObject.GetComponent<TextMesh>().text = "    " + System.Math.Max(System.Math.Abs(m_selectionStart.m_x - m_selectionEnd.m_x), System.Math.Abs(m_selectionStart.m_y - m_selectionEnd.m_y)) + "\n    $" + m_currentCost;
        } else {
            m_cursorTextObject.GetComponent<TextMesh>().text = ("    " + System.Math.Max(System.Math.Abs(m_selectionStart.m_x - m_selectionEnd.m_x), System.Math.Abs(m_selectionStart.m_y - m_selectionEnd.m_y)));
        }
    }

    /// <summary>
    /// Draws a marker for m_selectedEdge on the hovered tile. Each direction maps to its own index
    /// for UpdateSingleTile.
    /// </summary>
    void VisualizeEdgeSelection() {
        Vector2i tilePosition = GetTilePosition();
        int remappedIndex = -1;
        switch (m_selectedEdge) {
            case Direction.NE:
                remappedIndex = 480;
                break;
            case Direction.NW:
                remappedIndex = 481;
                break;
            case Direction.SW:
                remappedIndex = 482;
                break;
            case Direction.SE:
                remappedIndex = 483;
                break;
        }
        // With no edge selected, the index stays -1 and the tile geometry and colour are not
        // updated. The object is still activated below.
        if (remappedIndex != -1) {
            MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSingleTile(tilePosition, remappedIndex, -10.0f, m_edgeSelectionObject);
            ObjectRenderer.SetColorForObject(m_edgeSelectionObject.m_gameObject, m_lastLocationValid);
        }
        m_edgeSelectionObject.m_gameObject.SetActive(true);
    }
}
