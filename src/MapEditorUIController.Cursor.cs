/*
 * Runs the map editor's cursor each frame: it places a sprite and a text mesh near the mouse in
 * world space, then picks the sprite, icon or placement preview from MapEditorController's current
 * editor state. UpdateCursor is the entry point; it resets m_lastLocationValid to ALLOWED and
 * then, depending on the state, hands off to UpdateDraggingSelectionAndCursor for rectangle drags
 * or to UpdateObjectPreview for single objects. Those helpers share m_lastLocationValid,
 * m_currentCost and m_objectPlacementPosition as scratch state. They write them and then read them
 * back, for the status bar, the tile highlight and the size/cost text under the cursor. Tile
 * positions from the mouse are view coordinates; IsometricCameraUtils rotation turns them into
 * floor coordinates before m_tileObjects or IsLocked are queried.
 */
using GLib;
using Solrelix;
using UnityEngine;

public partial class MapEditorUIController : MonoBehaviour
{
/// <summary>
/// Does nothing when m_cursorObject is null. Otherwise every frame first moves and rescales the
/// cursor and its text, then one state branch decides which of the two are active and what they
/// show.
/// </summary>
private void UpdateCursor() {
    Vector2i tilePosition = GetTilePosition();
    // Reset before any helper runs. The prefab-move scan stops at the first value that isn't
    // ALLOWED, and UpdateObjectPreview calls that skip validation reuse whatever value is here, so
    // a stale result from the last frame would leak into this one.
    m_lastLocationValid = PlacementValidationResult.ALLOWED;

    if(m_cursorObject != null) {
        // Keeps only the x and y of the mouse's world point; the z returned by ScreenToWorldPoint
        // is dropped.
        Vector2 point = new Vector2(Camera.main.ScreenToWorldPoint (Input.mousePosition).x, Camera.main.ScreenToWorldPoint (Input.mousePosition).y);
        // Text grows with zoom so it stays readable: an orthographic size of 4 gives 0.1 * 5 =
        // 0.5.
        m_cursorTextObject.GetComponent<TextMesh>().characterSize = 0.1f * (1.0f + Camera.main.orthographicSize);

        // Sprite sits 0.5 right of and 1.5 below the mouse point, at the same z of -5 that the
        // text uses.
        m_cursorObject.transform.position = new Vector3(point.x + 0.5f, point.y - 1.5f, -5.0f);
        // Restores the floor scale every frame, because SetCursorToIcon and the wall branch shrink
        // the sprite to 0.5.
        m_cursorObject.transform.localScale = new Vector3(CURSOR_SCALE_FLOOR, CURSOR_SCALE_FLOOR, CURSOR_SCALE_FLOOR);
        // Text goes 1 unit right and CURSOR_SCALE_TEXT below the mouse point; the room branch
        // moves it again.
        m_cursorTextObject.transform.position = new Vector3(point.x + 1.0f, point.y - CURSOR_SCALE_TEXT, -5.0f);
        m_cursorTextObject.transform.localScale = new Vector3(CURSOR_SCALE_TEXT, CURSOR_SCALE_TEXT, CURSOR_SCALE_TEXT);

        // Floor painting shows the selected floor's texture as the cursor, and hides the sprite
        // for transparent floors.
        if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFloor) {
            GameDBFloorType floor = Database.Instance.GetEntry<GameDBFloorType>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
            if(!floor.IsTransparent()) {
                // TileTextureHelper maps the texture ID to a two-dimensional index into
                // m_currentFloorSprites.
                Vector2i texIndex = TileTextureHelper.GetTextureIndex(floor.TextureID);
                m_cursorObject.GetComponent<SpriteRenderer>().sprite = m_currentFloorSprites[texIndex.m_x, texIndex.m_y];
                m_cursorObject.SetActive(true);
            } else {
                m_cursorObject.SetActive(false);
            }
            // Text shows only while dragging, when UpdateDraggingSelectionAndCursor fills it with
            // size and cost.
            m_cursorTextObject.SetActive(m_dragging);
        }
        else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningFloor) {
            // Cloning a floor shows the clone icon with no text.
            SetCursorToIcon(IconManager.ICON_CLONE, false);
        }
        else if ((MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWall || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle)) {
            // KEYWORD_DELETE as the current ID means delete mode; any other value is looked up as
            // a wall entry.
            if(MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE) {
                // Wall icons use half scale, overriding the floor scale set above.
                m_cursorObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                GameDBWall wallType = Database.Instance.GetEntry<GameDBWall>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
                m_cursorObject.GetComponent<SpriteRenderer>().sprite = IconManager.Instance.GetIcon(wallType.IconIndex);

                // Only rectangle wall mode previews the dragged area; for single walls the icon is
                // all that is shown.
                if(m_dragging && MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle) {
                    UpdateDraggingSelectionAndCursor(tilePosition, m_selectionStart, true);
                }
                m_cursorObject.SetActive(true);
            } else {
                // Delete mode shows the delete-walls icon; the text stays on only in rectangle
                // mode.
                SetCursorToIcon(IconManager.ICON_DELETE_WALLS, (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle));
            }
        }
        else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingDoor || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningDoor) {
            // Calls SwitchDoor every frame with the hovered tile, m_selectedEdge and the door type
            // for the current ID, with black as the color and both flags true. The cursor sprite
            // is hidden when not deleting.
            MapEditorController.sm_instance.SwitchDoor(Hospital.Instance.GetCurrentFloor(), GetTilePosition(), m_selectedEdge, Database.Instance.GetEntry<GameDBDoor>(MapEditorController.sm_instance.m_currentObjectDatabaseID), Color.black, true, true);
            if(MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE) {
                m_cursorObject.SetActive(false);
            } else {
                if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningDoor) {
                    // In delete mode the icon depends on whether doors are being cloned or
                    // deleted.
                    SetCursorToIcon(IconManager.ICON_CLONE, false);
                } else {
                    SetCursorToIcon(IconManager.ICON_DELETE_DOORS, false);
                }
            }
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom) {
            // Rooms always use the first floor sprite as the cursor image.
            m_cursorObject.GetComponent<SpriteRenderer>().sprite = m_currentFloorSprites[0,0];
            m_cursorObject.SetActive(true);
            // Text goes exactly on the mouse point, replacing the offset set at the top of the
            // method.
            m_cursorTextObject.transform.position = new Vector3(point.x, point.y, -5.0f);
            m_cursorTextObject.SetActive(m_dragging);
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject || 
                 MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall ||
                 MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ||
                 MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
        {
            // The same branch handles placing and moving single, wall-mounted and composite
            // objects; KEYWORD_DELETE switches it to delete mode.
            if(MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE) {
                string currentObjectDatabaseId = MapEditorController.sm_instance.m_currentObjectDatabaseID;
                // When moving, the type comes from the object held by m_objectMover instead of a
                // database lookup.
                GameDBObject objectType = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ? MapEditorController.sm_instance.m_objectMover.m_movedObject.m_state.m_gameDBObject.Entry : Database.Instance.GetEntry<GameDBObject>(currentObjectDatabaseId);
                // A composite type that isn't null sends the code down the composite path below;
                // for a plain object ID the lookup is expected to give null.
                GameDBCompositeObject compositeObjectType = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject ? MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry : Database.Instance.GetEntry<GameDBCompositeObject>(currentObjectDatabaseId);
                if(compositeObjectType != null) {
                    // The first composite part's type is still previewed through
                    // UpdateObjectPreview. Because compositeObjectType isn't null, that call gets
                    // updateLastLocationValid false and neither revalidates nor adds an unattached
                    // preview.
                    objectType = compositeObjectType.CompositeObjectParts[0].ObjectRef.Entry;
                    m_cursorObject.SetActive(false);
                    PlacementValidationResult compositPlacementValidation = MapEditorController.sm_instance.CanPlaceCompositeObject(compositeObjectType, m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, Hospital.Instance.GetCurrentFloor());
                    UpdateCompositeObjectPreview(compositeObjectType, compositPlacementValidation);
                } else {
                    m_cursorObject.SetActive(true);
                }
                if(objectType != null) {
                    // Checks the count before indexing m_attachments[0], like the check a few
                    // lines below.
                    bool movingAttachments = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject && MapEditorController.sm_instance.m_objectMover.m_attachments.Count > 0 && MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_attachmentObject != null;
                    // Orientation choice: a move with an attachment keeps the mover's original
                    // orientation. Otherwise types flagged TexturesBackwards use the
                    // inverse-rotated selected edge, and all others use m_selectedEdge as is.
                    UpdateObjectPreview(objectType, compositeObjectType == null, movingAttachments, movingAttachments ? MapEditorController.sm_instance.m_objectMover.m_originalOrientation : objectType.TexturesBackwards ? IsometricCameraUtils.GetRotatedDirectionInverse(m_selectedEdge) : m_selectedEdge);
                    if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject &&
                       MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject &&
                       MapEditorController.sm_instance.m_objectMover.m_attachments.Count > 0 &&
                       MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_attachmentObject != null) {
                        // Adds a second preview for the first attachment. With
                        // updateLastLocationValid false it reuses the validation result the call
                        // above just wrote, and movingObjects true makes it add a preview only
                        // when the attachment type is AttachedToObject.
                        UpdateObjectPreview(MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_attachmentObject.m_state.m_gameDBObject.Entry, false, true, MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_originalOrientation);
                    }
                }
                
            } else {
                // In delete mode the placement position still follows the mouse tile.
                m_objectPlacementPosition = m_mouseTilePosition;
                SetCursorToIcon(IconManager.ICON_DELETE, false);
            }
            // Object states never show the text mesh.
            m_cursorTextObject.SetActive(false);
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor) {
            // Prefab objects and doors preview the prefab selected in PrefabManager; the cursor
            // sprite and text are both hidden.
            UpdatePrefabPreview(PrefabManager.sm_instance.m_selectedPrefab);
            m_cursorObject.SetActive(false);
            m_cursorTextObject.SetActive(false);
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingPrefab) {
            // Whole prefabs, whether placed or moved, preview the prefab returned by
            // GetCurrentPrefab.
            UpdatePrefabPreview(GetCurrentPrefab());
            m_cursorObject.SetActive(false);
            m_cursorTextObject.SetActive(false);
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations) {
            // The area tools below show their icon and keep the text on, for the drag size and
            // cost.
            SetCursorToIcon(IconManager.ICON_FOUNDATIONS_PLACE, true);
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.BulldozingFoundations) {
            SetCursorToIcon(IconManager.ICON_FOUNDATIONS_REMOVE, true);
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.Bulldozing) {
            SetCursorToIcon(IconManager.ICON_BULLDOZE, true);
        }
        else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.DeletingObjects) {
            SetCursorToIcon(IconManager.ICON_DELETE, true);
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.AssigningWorkspace)
        {
        }
        else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningObject) {
            // Cloning objects and walls keeps the text on, unlike floor cloning.
            SetCursorToIcon(IconManager.ICON_CLONE, true);
        }
        else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningWall) {
            SetCursorToIcon(IconManager.ICON_CLONE, true);
        }
        else if(!IsMouseOutOfBounds()) {
            m_cursorObject.SetActive(true);
            m_cursorObject.GetComponent<SpriteRenderer>().sprite = null;

            if(GameModePanelController.Instance.m_UILevel == GameModeUILevel.DEBUG) {
                // Debug UI shows the hovered tile in rotated floor coordinates; at other levels
                // the text holds only padding spaces.
                Vector2i logicPosition = IsometricCameraUtils.GetRotatedPosition(tilePosition.m_x, tilePosition.m_y);
                m_cursorTextObject.GetComponent<TextMesh>().text = "    " + logicPosition.m_x + ", " + logicPosition.m_y;
            } else {
                m_cursorTextObject.GetComponent<TextMesh>().text = "    ";
            }
            m_cursorTextObject.SetActive(true);
        } else {
            m_cursorTextObject.SetActive(false);
        }
    }
}

/// <summary>
/// Shared by every icon-style state: sets the sprite from an icon index, turns the sprite on and
/// sets text visibility. It fixes scale at 0.5, replacing the floor scale applied earlier in
/// UpdateCursor.
/// </summary>
private void SetCursorToIcon(int index, bool showText) {
    m_cursorObject.GetComponent<SpriteRenderer>().sprite = IconManager.Instance.GetIcon(index);
    m_cursorObject.SetActive(true);
    m_cursorTextObject.SetActive(showText);
    m_cursorObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
}

/// <summary>
/// Normalizes the drag from selectionStart to tilePosition into an inclusive rectangle, then does
/// the work for the current state: cost, validity checks, tile highlight and status-bar text. It
/// ends by writing the rectangle size, and the cost when positive, into the cursor text.
/// onlyIndoorsValid is not read in this body.
/// </summary>
private void UpdateDraggingSelectionAndCursor(Vector2i tilePosition, Vector2i selectionStart, bool onlyIndoorsValid) {
    // Min and max make the rectangle independent of drag direction: start (5,2) and current (3,4)
    // give min (3,2) and max (5,4).
    Vector2i selectionMin = new Vector2i(Mathf.Min(selectionStart.m_x, tilePosition.m_x), Mathf.Min(selectionStart.m_y, tilePosition.m_y));
    Vector2i selectionMax = new Vector2i(Mathf.Max(selectionStart.m_x, tilePosition.m_x), Mathf.Max(selectionStart.m_y, tilePosition.m_y));
    // Bounds are inclusive, so that example is 3 x 3; a click without moving gives 1 x 1.
    Vector2i selectionSize = new Vector2i((selectionMax.m_x - selectionMin.m_x)+1, (selectionMax.m_y - selectionMin.m_y)+1);
    m_cursorTextObject.SetActive(m_dragging);

    // Wall rectangles cost nothing in delete mode or on a roof. Otherwise both corners are rotated
    // into floor coordinates, passed through GetSafeRange, and priced with GetFillWallsPrice.
    if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle) {
        if (MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE || (Hospital.Instance.GetCurrentFloor().IsRoof())) {
            m_currentCost = 0;
        } else {
            Vector2i modifiedStart = IsometricCameraUtils.GetRotatedPosition(selectionMin.m_x, selectionMin.m_y);
            Vector2i modifiedEnd = IsometricCameraUtils.GetRotatedPosition(selectionMax.m_x, selectionMax.m_y);
            Range2i saferRange = MapEditorController.sm_instance.GetSafeRange(modifiedStart, modifiedEnd);
            m_currentCost = MapEditorController.sm_instance.GetFillWallsPrice(saferRange);
        }
        // A roof floor highlights the whole rectangle as INVALID; elsewhere it uses NOT_LOCKED.
        UpdateTileSelection(selectionMin, selectionMax, (Hospital.Instance.GetCurrentFloor().IsRoof()) ? SelectionValidationHighlighting.INVALID : SelectionValidationHighlighting.NOT_LOCKED, false, false);
        m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(IconManager.ICON_PLACEMENT_ERROR);
        m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText(m_lastWallTypeDatabaseID) + " " + StringTable.GetInstance().GetLocalizedText(PlacementValidationResult.NOT_ALLOWED_ROOF.ToString()));
    }
    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFloor) {
        GameDBFloorType floor = Database.Instance.GetEntry<GameDBFloorType>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        // Outdoor floor types use a highlight that marks only outdoor tiles as valid.
        SelectionValidationHighlighting highlighting = floor.Outdoors ? SelectionValidationHighlighting.ONLY_OUTDOORS_VALID : SelectionValidationHighlighting.NOT_LOCKED;

        // Floors rotate their corners with GetRotatedWallPosition, not the GetRotatedPosition used
        // for walls, before GetSafeRange and GetFloorCost.
        Vector2i modifiedSelectionStart = IsometricCameraUtils.GetRotatedWallPosition(selectionMin.m_x, selectionMin.m_y);
        Vector2i modifiedSelectionEnd = IsometricCameraUtils.GetRotatedWallPosition(selectionMax.m_x, selectionMax.m_y);
        Range2i saferRange = MapEditorController.sm_instance.GetSafeRange(modifiedSelectionStart, modifiedSelectionEnd);
        m_currentCost = MapEditorController.sm_instance.GetFloorCost(saferRange.m_start, saferRange.m_end);

        // AllowedOnParking goes to the highlight as its last argument.
        UpdateTileSelection(selectionMin, selectionMax, highlighting, false, floor.AllowedOnParking);
    }
    else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CreatingPrefabToMove) {
        // Checks whether the dragged area can be lifted as a prefab, tile by tile in floor
        // coordinates. It stops at the first failure: a locked tile, an object that already has a
        // prefab parent, an ambulance composite, a composite with a part outside the rectangle, or
        // an object in use.
        Floor currentFloor = Hospital.Instance.GetCurrentFloor();
        for(int x = selectionMin.m_x; x <= selectionMax.m_x; x++) {
            // Each break leaves only its own loop, so these checks at the head of the x and y
            // loops carry a failure out of the nested loops.
            if(m_lastLocationValid != PlacementValidationResult.ALLOWED) {
                break;
            }
            for(int y = selectionMin.m_y; y <= selectionMax.m_y; y++) {
                if(m_lastLocationValid != PlacementValidationResult.ALLOWED) {
                    break;
                }
                Vector2i modifiedPosition = IsometricCameraUtils.GetRotatedPosition(x, y);
                if(currentFloor.IsLocked(modifiedPosition)) {
                    m_lastLocationValid = PlacementValidationResult.MOVE_NOT_ALLOWED_LOCKED_AREA;
                    break;
                }
                // Every object on the tile is checked, not only the center object.
                foreach(TileObject tileObject in currentFloor.m_tileObjects[modifiedPosition.m_x, modifiedPosition.m_y].GetAllObjects()) {
                    if(tileObject != null && tileObject.m_state.m_prefabParent != (PrefabInstance)null) {
                        m_lastLocationValid = PlacementValidationResult.MOVE_NOT_ALLOWED_CONTAINS_SPECIAL_OBJECTS;
                        break;
                    }
                    if(tileObject != null && tileObject.m_state.m_compositeParent.GetEntity() != null) {
                        if(tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("ambulance")) {
                            m_lastLocationValid = PlacementValidationResult.MOVE_NOT_ALLOWED_CONTAINS_SPECIAL_OBJECTS;
                            break;
                        }
                        // A composite object fails if any of its parts lies outside the selection,
                        // since moving the area would split it.
                        foreach(EntityIDPointer<TileObject> tileObjectPointer in tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts) {
                            // Part positions are stored in floor coordinates, so they are
                            // inverse-rotated back to view coordinates before being compared with
                            // the view-space selection bounds.
                            Vector2i partPosition = IsometricCameraUtils.GetRotatedPositionInverse(tileObjectPointer.GetEntity().m_state.m_position.m_x, tileObjectPointer.GetEntity().m_state.m_position.m_y);
                            if(partPosition.m_x < selectionMin.m_x || partPosition.m_x > selectionMax.m_x ||
                               partPosition.m_y < selectionMin.m_y || partPosition.m_y > selectionMax.m_y) {
                                // This break leaves only the parts loop; the in-use check below
                                // still runs for the same object and can replace this result.
                                m_lastLocationValid = PlacementValidationResult.MOVE_NOT_ALLOWED_CUTS_OBJECT;
                                break;
                            }
                        }
                    }
                    // An object counts as in use if it has any user owner in the current shift,
                    // with its department's closed state passed along.
                    if(tileObject != null && (tileObject.m_state.m_prefabParent != (PrefabInstance)null || tileObject.HasAnyUserOwner(DayTime.Instance.GetShift(), tileObject.m_state.m_department.GetEntity().IsClosed()))) {
                        m_lastLocationValid = PlacementValidationResult.MOVE_NOT_ALLOWED_IN_USE;
                        break;
                    }
                }
            }
        }
        // All feedback here is skipped when the building panel has no status bar, including the
        // tile highlight.
        if(m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null) {
            if(m_lastLocationValid != PlacementValidationResult.ALLOWED) {
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(true);
                // The failure text comes from localizing the enum value's name.
                m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText(m_lastLocationValid.ToString()));
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(IconManager.ICON_PLACEMENT_ERROR);

                UpdateTileSelection(selectionMin, selectionMax, SelectionValidationHighlighting.INVALID, false, false);
            } else {
                m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText("CAN_BE_MOVED"));
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(IconManager.ICON_PLACEMENT_ALLOWED);
                UpdateTileSelection(selectionMin, selectionMax, SelectionValidationHighlighting.VALID, false, false);
            }
        }
    }
    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom) {
        // Room results: ALLOWED, CONNECTED and ALLOWED_ROOM highlight as valid;
        // SIZE_REQUIREMENT_NOT_MATCHED as a warning; any other result as invalid. The icon below
        // uses the same mapping.
        PlacementValidationResult validationResult = CanPlaceRoom(selectionMin, selectionMax);
        SelectionValidationHighlighting highlighting = (validationResult == PlacementValidationResult.ALLOWED || validationResult == PlacementValidationResult.CONNECTED || validationResult == PlacementValidationResult.ALLOWED_ROOM) ? SelectionValidationHighlighting.VALID : validationResult == PlacementValidationResult.SIZE_REQUIREMENT_NOT_MATCHED ? SelectionValidationHighlighting.WARNING : SelectionValidationHighlighting.INVALID;

        UpdateTileSelection(selectionMin, selectionMax, highlighting, false, false);
        if(m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null) {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
            // A negative balance without free building replaces the message with NO_FUNDS, but the
            // highlight above still shows the placement result.
            if (Hospital.Instance.m_state.m_budget.m_currentBalance < 0 && (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)) {
                m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText("NO_FUNDS"));
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(IconManager.ICON_PLACEMENT_ERROR);
            } else {
                if(validationResult == PlacementValidationResult.SIZE_REQUIREMENT_NOT_MATCHED) {
                    // A size failure adds the room type's minimum size on a second line, such as
                    // "3 x 4".
                    m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText(roomType) + " " + StringTable.GetInstance().GetLocalizedText(validationResult.ToString()) + "\n" + roomType.MinWidth + " x " + roomType.MinHeight);
                } else {
                    // When the current ID has no room type entry, the delete-room hint is shown
                    // instead.
                    if(roomType == null) {
                        m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText("DELETE_ROOM_HINT"));
                    } else {
                        m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText(roomType) + " " + StringTable.GetInstance().GetLocalizedText(validationResult.ToString()));
                    }

                }
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon((validationResult == PlacementValidationResult.ALLOWED || validationResult == PlacementValidationResult.ALLOWED_ROOM || validationResult == PlacementValidationResult.CONNECTED) ? IconManager.ICON_PLACEMENT_ALLOWED : validationResult == PlacementValidationResult.SIZE_REQUIREMENT_NOT_MATCHED ? IconManager.ICON_PLACEMENT_WARNING : IconManager.ICON_PLACEMENT_ERROR);
            }
        }
    }
    else if((MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations ||
             MapEditorController.sm_instance.m_mapEditorState == MapEditorState.BulldozingFoundations ||
             MapEditorController.sm_instance.m_mapEditorState == MapEditorState.Bulldozing)) {

        //Force cursor not to be on bounding walls....
        selectionMin = new Vector2i(Mathf.Max(selectionMin.m_x, 1), Mathf.Max(selectionMin.m_y, 1));
        // With a floor 20 tiles wide, x is kept to 1..18. selectionSize was computed before this
        // clamp, so the text still shows the unclamped dragged size.
        Vector2i floorSize = Hospital.Instance.GetCurrentFloor().Size;
        selectionMax = new Vector2i(Mathf.Min(selectionMax.m_x, floorSize.m_x - 2), Mathf.Min(selectionMax.m_y, floorSize.m_y - 2));

        if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations) {
            // Only placing foundations costs money; removing them and bulldozing show no price.
            m_currentCost = MapEditorController.sm_instance.GetFoundationsCost(selectionMin, selectionMax);
        } else {
            m_currentCost = 0;
        }
        // Foundations placed on a roof highlight as invalid.
        if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations && Hospital.Instance.GetCurrentFloor().IsRoof()) {
            UpdateTileSelection(selectionMin, selectionMax, SelectionValidationHighlighting.INVALID, true, false);
        } else {
            UpdateTileSelection(selectionMin, selectionMax, SelectionValidationHighlighting.NOT_LOCKED, true, false);
        }
    }
    else {
        // Any other drag state highlights the whole rectangle as valid.
        UpdateTileSelection(selectionMin, selectionMax, SelectionValidationHighlighting.VALID, true, false);
    }

    // m_currentCost is only set in the wall, floor and foundation branches; in other states the
    // text uses whatever value it last held.
    if(m_currentCost > 0) {
        m_cursorTextObject.GetComponent<TextMesh>().text = "    " + selectionSize.m_x + " x " + selectionSize.m_y + "\n    $" + m_currentCost;
    } else {
        m_cursorTextObject.GetComponent<TextMesh>().text = "    " + selectionSize.m_x + " x " + selectionSize.m_y;
    }
}

/// <summary>
/// Previews one object at the mouse. It can validate placement, find the object this one attaches
/// to, pick the final position and orientation, set the status bar, and add a tinted
/// TileObjectPreview to the current floor. When updateLastLocationValid is false it reuses the
/// existing m_lastLocationValid instead of validating.
/// </summary>
private void UpdateObjectPreview(GameDBObject objectType, bool updateLastLocationValid, bool movingObjects, Direction objectOrientation = Direction.None) {
    // The cursor sprite is hidden because the floor preview object takes its place.
    m_cursorObject.SetActive(false);

    float attachedHeightOffset = 0.0f;
    Vector2f attachedDepthOffset = Vector2f.ZERO_VECTOR;
    Direction placedObjectOrientation = MapEditorController.sm_instance.m_currentObjectOrientation;

    TileObject attachmentTarget = null;
    m_objectPlacementPosition = m_mouseTilePosition;

    // A moved object's stored orientation is combined with the current placement orientation
    // through TransformOrientation.
    if (movingObjects && objectOrientation != Direction.None) {
        placedObjectOrientation = TileObject.TransformOrientation(objectOrientation, MapEditorController.sm_instance.m_currentObjectOrientation);
    }

    // Only new attachable objects search for a target; moved objects skip this search.
    if (objectType.AttachedToObject && !movingObjects) {
        // When the camera rotation is NW the target is looked for one tile back on both axes, so
        // mouse (6,4) gives (5,3); with any other rotation it is the mouse tile.
        Vector2i attachmentTargetPosition = m_mouseTilePosition + new Vector2i(-1, -1);
        if (Hospital.Instance.m_state.m_rotation != Direction.NW) {
            attachmentTargetPosition = m_mouseTilePosition;
        }
        if (updateLastLocationValid) {
            m_lastLocationValid = Hospital.Instance.GetCurrentFloor().CanPlaceObject(objectType, attachmentTargetPosition, placedObjectOrientation, false, false, false);
        }
        // A target is read only if the position validated; without revalidation the caller's
        // earlier result decides this.
        if (m_lastLocationValid == PlacementValidationResult.ALLOWED) {
            Vector2i modifiedPosition = IsometricCameraUtils.GetRotatedPosition(attachmentTargetPosition.m_x, attachmentTargetPosition.m_y);
            attachmentTarget = Hospital.Instance.GetCurrentFloor().m_tileObjects[modifiedPosition.m_x, modifiedPosition.m_y].m_centerObject;
        }
        // Fallback when the first tile gave no target, or a target with no attachment slot: use
        // the object on the mouse tile, and revalidate there if one exists.
        if(attachmentTarget == null || attachmentTarget.m_state.m_gameDBObject.Entry.AttachmentSlot == null) {
            attachmentTargetPosition = m_mouseTilePosition;
            // m_tileObjects is indexed here with the rotated mouse position, like the rotated
            // lookup above.
            Vector2i rotatedTargetPosition = IsometricCameraUtils.GetRotatedPosition(attachmentTargetPosition.m_x, attachmentTargetPosition.m_y);
            attachmentTarget = Hospital.Instance.GetCurrentFloor().m_tileObjects[rotatedTargetPosition.m_x, rotatedTargetPosition.m_y].m_centerObject;
            if (attachmentTarget != null) {
                m_objectPlacementPosition = attachmentTargetPosition;
                if (updateLastLocationValid) {
                    m_lastLocationValid = Hospital.Instance.GetCurrentFloor().CanPlaceObject(objectType, m_objectPlacementPosition, placedObjectOrientation, false, false, false);
                }
            }
        } else {
            // A target with a slot was found, so the object is placed on the target's tile.
            m_objectPlacementPosition = attachmentTargetPosition;
        }

        if(attachmentTarget != null && attachmentTarget.m_state.m_gameDBObject.Entry.AttachmentSlot != null) {
            // The slot raises the preview by its height offset and pushes it by a depth offset,
            // turned to the target's orientation.
            attachedHeightOffset = attachmentTarget.m_state.m_gameDBObject.Entry.AttachmentSlot.HeightOffset;
            attachedDepthOffset = TileObject.TransformOffsetForDirection(new Vector2f(attachmentTarget.m_state.m_gameDBObject.Entry.AttachmentSlot.DepthOffset, 0.0f), attachmentTarget.Orientation);
            // Some slots force the attached object to face the same way as the target, after
            // camera rotation.
            if (attachmentTarget.m_state.m_gameDBObject.Entry.AttachmentSlot.ForcesAttachmentOrientation) {
                placedObjectOrientation = IsometricCameraUtils.GetRotatedDirection(attachmentTarget.Orientation);
            }
        }
    } else if(updateLastLocationValid) {
        // When moving an object with an attachment, the attachment is validated first. The object
        // itself is checked only if that result is ALLOWED or NOT_ALLOWED_BLOCKING_NEIGHBOURS; any
        // other failure of the attachment stays as the result.
        bool shouldUpdateLastLocationValid = true;
        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject &&
            MapEditorController.sm_instance.m_objectMover.m_attachments.Count > 0 &&
            MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_attachmentObject != null) {
            m_lastLocationValid = Hospital.Instance.GetCurrentFloor().CanPlaceObject(MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_attachmentObject.m_state.m_gameDBObject.Entry, m_mouseTilePosition, placedObjectOrientation, false, true, false);
            shouldUpdateLastLocationValid = m_lastLocationValid == PlacementValidationResult.ALLOWED || m_lastLocationValid == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
        }
        if (shouldUpdateLastLocationValid) {
            m_lastLocationValid = Hospital.Instance.GetCurrentFloor().CanPlaceObject(objectType, m_mouseTilePosition, placedObjectOrientation, false, false, false);
        }
    }

    if(m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null) {
        GameDBCompositeObject compositeObjectType = Database.Instance.GetEntry<GameDBCompositeObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        // Name precedence: the composite type for the current ID, then the object's
        // NameLocIDOverride if set, then the object type's own name.
        string nameToDisplay = (compositeObjectType != null) ? StringTable.GetInstance().GetLocalizedText(compositeObjectType) : !string.IsNullOrEmpty(objectType.NameLocIDOverride) ? StringTable.GetInstance().GetLocalizedText(objectType.NameLocIDOverride) : StringTable.GetInstance().GetLocalizedText(objectType);

        if (Hospital.Instance.m_state.m_budget.m_currentBalance < 0 && (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)) {
            m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText("NO_FUNDS"));
            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(IconManager.ICON_PLACEMENT_ERROR);
        } else {
            m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(nameToDisplay + " " + StringTable.GetInstance().GetLocalizedText(m_lastLocationValid.ToString()));
            // ALLOWED and CONNECTED get the allowed icon, blocked neighbours a warning, and
            // anything else an error.
            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon((m_lastLocationValid == PlacementValidationResult.ALLOWED || m_lastLocationValid == PlacementValidationResult.CONNECTED) ? IconManager.ICON_PLACEMENT_ALLOWED : (m_lastLocationValid == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS ? IconManager.ICON_PLACEMENT_WARNING : IconManager.ICON_PLACEMENT_ERROR));
        }
    }

    // A forced orientation at the mouse tile overrides every earlier choice, even one forced by a
    // slot. It is applied after validation and the status text, so those used the earlier
    // orientation.
    Direction forcedOrientation = Hospital.Instance.GetCurrentFloor().GetForcedOrientation(m_mouseTilePosition, objectType);
    if (forcedOrientation != Direction.None) {
        placedObjectOrientation = IsometricCameraUtils.GetRotatedDirection(forcedOrientation);
    }

    GameDBColorSet colorSetPreview = GetColorSet(objectType);
    // Wraps the preview color index for this color set back to 0 when it has run past the end:
    // with 3 colors, index 3 becomes 0.
    if(m_materialColorObjects[colorSetPreview] >= colorSetPreview.Colors.Length) {
        m_materialColorObjects[colorSetPreview] = 0;
    }
    // Attached objects add a preview only with a target or while moving, and then only if
    // validating or moving. Other objects add one only when validating. In both cases the
    // placement tile is highlighted as valid.
    if(objectType.AttachedToObject && (attachmentTarget != null || movingObjects)) {
        if (updateLastLocationValid || movingObjects) {
            TileObjectPreview preview = new TileObjectPreview(objectType, m_objectPlacementPosition, placedObjectOrientation, attachedHeightOffset, attachedDepthOffset, m_lastLocationValid, false, false, MapEditorController.GetUnityColor(colorSetPreview.Colors[m_materialColorObjects[colorSetPreview]]));
            Hospital.Instance.GetCurrentFloor().AddPreviewObject(preview);
        }
        UpdateTileSelection(m_objectPlacementPosition, m_objectPlacementPosition, SelectionValidationHighlighting.VALID, true, false);
    } else {
        if (updateLastLocationValid) {
            TileObjectPreview preview = new TileObjectPreview(objectType, m_objectPlacementPosition, placedObjectOrientation, attachedHeightOffset, attachedDepthOffset, m_lastLocationValid, false, false, MapEditorController.GetUnityColor(colorSetPreview.Colors[m_materialColorObjects[colorSetPreview]]));
            Hospital.Instance.GetCurrentFloor().AddPreviewObject(preview);
        }
        UpdateTileSelection(m_objectPlacementPosition, m_objectPlacementPosition, SelectionValidationHighlighting.VALID, true, false);
    }
}
}
