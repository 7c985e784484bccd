/*
 * Handles per-frame mouse and keyboard input for the map editor: it selects characters, rotates
 * objects and routes each frame to the handler for the current selection mode and editor state.
 * UpdateMouse is the entry point; it stops early when the pointer is over UI or a character was
 * clicked, and otherwise calls one of the mode handlers. UpdateMouseEdge and UpdateMouseSingleTile
 * refresh m_mouseTilePosition and m_selectedEdge, preview placements and act on clicks.
 * OnMousePressed and the edge click branch read m_lastLocationValid, the last stored validation
 * result. Screen-space tiles and edges are converted to the stored map layout with
 * IsometricCameraUtils before walls, doors or floor tiles are read.
 */
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public partial class MapEditorUIController : MonoBehaviour {

    /// <summary>
    /// Classifies a prefab object for a room type by checking the room's equipment requirements in
    /// order, and the first one whose tag the object carries decides the result. It returns
    /// IS_EQUIPMENT only when that requirement's MinCount is 0; any other MinCount, no matching tag
    /// or a null requirement list gives OTHER. For example, with requirements [tag A, MinCount 1]
    /// and [tag B, MinCount 0], an object tagged A and B matches A first and returns OTHER.
    /// </summary>
    public ObjectFiltering IsRequired(GameDBPrefabObject objectType, GameDBRoomType roomType)
    {
        if (roomType.RequiredEquipment != null)
        {
            foreach (GameDBRoomEquipmentRequirement requirement in roomType.RequiredEquipment)
            {
                if (objectType.HasTag(requirement.Tag))
                {
                    return requirement.MinCount == 0 ? ObjectFiltering.IS_EQUIPMENT : ObjectFiltering.OTHER;
                }
            }
        }
        return ObjectFiltering.OTHER;
    }

    /// <summary>
    /// Finds the entity under a world-space point. A Physics2D ray with zero direction and zero
    /// distance only tests for colliders overlapping that point.
    /// </summary>
    Entity RayCastCharacter(Vector2 mouseCoords)
    {
        //Raycast both for character and objects
        RaycastHit2D raycast = Physics2D.Raycast(mouseCoords, Vector2.zero, 0f);
        // Hits count only while no selection mode is active, so clicks during placement or
        // dragging never select a character.
        if (raycast.collider != null && m_mouseMode == MouseSelectionMode.None)
        {
            Entity hit = GameObjectManager.Instance.GetEntity(raycast.collider.gameObject);
            return hit;
        }

        return null;
    }

    private void UpdateMouse()
    {
        // Only x and y of the world point are kept, giving a 2D position for raycasts and idle
        // updates.
        Vector2 mouse = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);

        // The road selection marker is hidden every frame before anything else, so it stays hidden
        // unless other code turns it back on.
        m_selectionObjectRoad.m_gameObject.SetActive(false);

        // Resettle rotation
        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject
            && PrefabManager.sm_instance.m_selectedGameDBPrefab != null
            && PrefabManager.sm_instance.m_selectedGameDBPrefab.NoRotation)
        {
            // Prefab objects flagged NoRotation always take the view rotation while being placed.
            // Because the rotate input is an else-if, middle mouse and R do nothing in that case.
            MapEditorController.sm_instance.m_currentObjectOrientation = Hospital.Instance.m_state.m_rotation;
        } else if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.R))
        {
            // Rotation only applies in the placing and moving states listed here; in any other
            // state the input is ignored.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingPrefab)
            {
                MapEditorController.sm_instance.Rotate90ClockWise();
            }
        }

        // Check if mouse is above an UI Element
        if (IsMouseInUI())
        {
            // While over UI, dragging is cleared once the left button is released, so a drag that
            // ends over a panel does not carry on when the pointer comes back to the map.
            if (Input.GetMouseButton(0) == false)
            {
                if (m_dragging == true)
                {
                    m_dragging = false;
                }
            }
            // Returning here also skips the debug inspector refresh at the end of this method.
            return;
        }



        if (Input.GetMouseButtonDown(0))
        {
            Entity entity = RayCastCharacter(mouse);
            if ((entity != null) && m_characterPanel != null)
            {
                // Pedestrians and paramedics can't be selected; a click on them falls through to
                // the selection-mode handling below.
                if ((entity.GetComponent<BehaviorPedestrian>() == null) && (entity.GetComponent<BehaviorParamedic>() == null))
                {
                    m_characterPanel.GetComponent<CharacterPanelController>().Character = entity;
                    m_selectedObject = entity;
                    // Selecting a character resets the object rotation counter.
                    MapEditorController.sm_instance.m_objectRotationCounter = 0;

                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
                    m_characterPanel.SetActive(true);


                    // With the pathfinding debug setting on, the selected walker's current route
                    // and destination are drawn.
                    if (SettingsManager.Instance.m_debugSettings.m_debugPathfinding.m_value && m_selectedObject.GetComponent<WalkComponent>()!=null)
                    {
                        RouteVisualizer.GetInstance().VisualizeRoute(m_selectedObject.GetComponent<WalkComponent>().m_route, m_selectedObject.GetComponent<WalkComponent>().m_state.m_destination);
                    }
                    // A successful character selection ends the frame's mouse handling, so the
                    // same click can't also start a tile action.
                    return;
                }
            }
            
        }

        // Mode handling needs a current floor and the editor controller; without either, only the
        // debug inspector update below runs.
        if (Hospital.Instance.GetCurrentFloor() != null )
        {
            if (MapEditorController.sm_instance != null)
            {
                // Hide the crosshair in none and edge mode
                bool crossHairVisibility = m_mouseMode != MouseSelectionMode.None && m_mouseMode != MouseSelectionMode.Edge;
                // UpdateCrosshair only runs while the crosshair is shown, and the two crosshair
                // objects are toggled together.
                if (crossHairVisibility)
                {
                    UpdateCrosshair();
                }
                m_crosshairSelectionObjectSENW.m_gameObject.SetActive(crossHairVisibility);
                m_crosshairSelectionObjectSWNE.m_gameObject.SetActive(crossHairVisibility);

                // Update tilemap depending on the globe map selection mode we are in
                if (m_mouseMode == MouseSelectionMode.Rectangle)
                {
                    UpdateDragging();
                }
                else if (m_mouseMode == MouseSelectionMode.Edge)
                {
                    UpdateMouseEdge();
                }
                else if (m_mouseMode == MouseSelectionMode.SingleTile || m_mouseMode == MouseSelectionMode.SingleTileArrow)
                {
                    UpdateMouseSingleTile();
                }
                else if (m_mouseMode == MouseSelectionMode.Composite && MapEditorController.sm_instance.m_currentObjectDatabaseID != null)
                {
                    UpdateMouseComposite();
                }
                else if (m_mouseMode == MouseSelectionMode.LongEdge)
                {
                    UpdateLongEdgeDragging();
                } else if(m_mouseMode == MouseSelectionMode.None)
                {
                    // In idle mode the world-space mouse position is passed on, unlike the other
                    // handlers, which read the tile position themselves.
                    UpdateMouseIdle(mouse);
                }
            }
        }

        // The debug inspector is given the selected object every frame while it is active, so its
        // view follows the current selection.
        if(m_selectedObject != null && m_debugInspectorController.activeInHierarchy)
        {
            m_debugInspectorController.GetComponent<DebugInspectorController>().SetEntity(m_selectedObject);
        }

    }

    /// <summary>
    /// Handles edge-based modes (doors, wall objects, wall and door cloning, edge prefabs). It
    /// picks the hovered edge, shows a preview, and on left click performs the action for the
    /// current state.
    /// </summary>
    private void UpdateMouseEdge()
    {
        // Nothing happens while the pointer is over UI.
        if (!IsMouseInUI())
        {
            // Snap object orientation to wall rotation
            if (SettingsManager.Instance.m_gameSettings.m_snapObjectOrientationToWall || 
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingDoor || 
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningDoor || 
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningWall || 
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || 
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
            {
                // At this point m_mouseTilePosition still holds the value from the previous
                // update, because it is refreshed just below.
                Direction edge = Hospital.Instance.GetCurrentFloor().GetWallDirection(m_mouseTilePosition);
                // An edge with a wall takes priority; otherwise the edge is chosen by
                // GetDirectionFromEdgeSelection from where the pointer sits in the tile.
                m_selectedEdge = edge != Direction.None ? edge : GetDirectionFromEdgeSelection(0.33f);
            }

            m_mouseTilePosition = GetTilePosition();
            MouseEdge rotatedMouseEdge = GetRotatedMouseEdge();

            // In every state except CloningWall the edge is always shown. While cloning walls it
            // is shown only on an NW or NE edge that already has a wall, and the wall overlay is
            // then moved to the stored edge.
            if (MapEditorController.sm_instance.m_mapEditorState != MapEditorState.CloningWall || ((m_selectedEdge == Direction.NW || m_selectedEdge == Direction.NE) && GetWallAtPosition(GetTilePosition(), m_selectedEdge) != null))
            {
                if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningWall)
                {
                    Hospital.Instance.GetCurrentFloor().m_wallOverlay.display = true;
                    Hospital.Instance.GetCurrentFloor().m_wallOverlay.m_position = rotatedMouseEdge.Position;
                    Hospital.Instance.GetCurrentFloor().m_wallOverlay.m_orientation = rotatedMouseEdge.Direction;
                }
    
                VisualizeEdgeSelection();
            }

            // Wall-mounted objects face the selected edge.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall && m_selectedEdge != Direction.None)
            {
                MapEditorController.sm_instance.m_currentObjectOrientation = m_selectedEdge;
            } 
            else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
            {
                if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null)
                {
                    Prefab prefabToPlace = null;
                    // Position and direction come from GetRotatedMouseEdge, so the prefab variant
                    // and its placement use the stored map layout and not the screen view.
                    Vector2i positionToUse = rotatedMouseEdge.Position;
                    Direction orientationToUse = rotatedMouseEdge.Direction;

                    GameDBPrefabObject prefab = PrefabManager.sm_instance.m_selectedGameDBPrefab;

                    // Each stored direction selects its own prefab variant; any other direction
                    // leaves prefabToPlace null, which clears the preview below.
                    switch (orientationToUse)
                    {
                        case Direction.NE:
                                prefabToPlace = PrefabManager.sm_instance.m_devPrefabs[prefab.PrefabNE];
                                break;
                        case Direction.SW:
                                prefabToPlace = PrefabManager.sm_instance.m_devPrefabs[prefab.PrefabSW];
                                break;
                        case Direction.SE:
                                prefabToPlace = PrefabManager.sm_instance.m_devPrefabs[prefab.PrefabSE];
                                break;
                        case Direction.NW:
                                prefabToPlace = PrefabManager.sm_instance.m_devPrefabs[prefab.PrefabNW];
                                break;
                    }

                    if (prefabToPlace != null)
                    {
                        // Validate Placement

                        m_lastLocationValid = prefabToPlace.CanBePlaced(Hospital.Instance.GetCurrentFloor(), positionToUse, true);

                        PrefabManager.sm_instance.m_lastPrefabValidationResult = m_lastLocationValid;

                        // A NOT_ALLOWED_BLOCKED result still shows a preview, but the
                        // CanPlacePrefab check on the click stops it from being placed.
                        if (CanPlacePrefab(m_lastLocationValid) || m_lastLocationValid == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
                        {
                            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefabToPlace;
                            MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = positionToUse;

                            if (Input.GetMouseButtonDown(0) && CanPlacePrefab(m_lastLocationValid))
                            {
                                
                                // If the budget allows no building, the click plays the forbidden
                                // sound and flashes the balance text instead.
                                if (Hospital.Instance.m_state.m_budget.AllowsBuilding())
                                {
                                    // The undo snapshot is created and set before the prefab is
                                    // instantiated.
                                    UndoManager.sm_Instance.CreateSnapshot();
                                    UndoManager.sm_Instance.SetSnapshot();
                                    
                                    PrefabInstance prefabInstance = prefabToPlace.Instantiate(Hospital.Instance.GetCurrentFloor(), positionToUse, m_selectedEdge, null, PrefabManager.sm_instance.m_selectedGameDBPrefab, PrefabManager.sm_instance.m_selectedGameDBPrefab.GetLayers(), true);
                                    
                                    // The cost is spent and shown as a floating amount at the
                                    // hovered tile. The instance is then added to the floor before
                                    // navigation data is rebuilt and accessibility is checked, so
                                    // both include the new prefab.
                                    Hospital.Instance.Spend(PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, ExpenseCategory.BUILDING);
                                    NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Color.white);
                                    Hospital.Instance.GetCurrentFloor().AddPrefabInstance(prefabInstance);
                                    Hospital.Instance.GetCurrentFloor().UpdateStaticNavigationData();
                                    Hospital.Instance.GetCurrentFloor().ValidateAccessibility();
                                    Hospital.Instance.GetCurrentFloor().ValidateAccessibilityPatients();
                                } else
                                {
                                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                                    m_textBalance.GetComponent<Blinker>().Blink();
                                }
                            }
                        } else
                        {
                            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
                        }
                    } else
                    {
                        MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
                    }

                    // Stored even when null, so m_selectedPrefab always matches the variant for
                    // the current edge.
                    PrefabManager.sm_instance.m_selectedPrefab = prefabToPlace;
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                Vector2i position = GetTilePosition();
                if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingDoor)
                {

                    // Deleting doors is allowed even when the budget forbids building.
                    if (Hospital.Instance.m_state.m_budget.AllowsBuilding() || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE)
                    {
                        UndoManager.sm_Instance.CreateSnapshot();
                        // SwitchDoor returning null counts as a failure, except in delete mode.
                        // The snapshot is set only on success, although it was created either way.
                        if (MapEditorController.sm_instance.SwitchDoor(Hospital.Instance.GetCurrentFloor(), position, m_selectedEdge, Database.Instance.GetEntry<GameDBDoor>(MapEditorController.sm_instance.m_currentObjectDatabaseID), Color.black, false, true) == null && MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE)
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                        }
                        else
                        {
                            UndoManager.sm_Instance.SetSnapshot();
                           
                        }
                    } 
                    else
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                        m_textBalance.GetComponent<Blinker>().Blink();
                    }
                }
                else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall)
                {
                    m_mouseTilePosition = GetTilePosition();

                    // Placement goes ahead only for these four validation results, the same set
                    // OnMousePressed accepts. Any other result flashes the building panel's status
                    // text, if there is one, and plays the forbidden sound.
                    if (m_lastLocationValid == PlacementValidationResult.ALLOWED || m_lastLocationValid == PlacementValidationResult.CONNECTED || m_lastLocationValid == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS || m_lastLocationValid == PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
                    {
                        MapEditorController.sm_instance.UpdateObject(MapEditorController.sm_instance.m_currentObjectOrientation,true);
                    } else
                    {
                        if(m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
                        {
                            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                        }
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                    }
                }
                else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningDoor)
                {
                    // Cloning a door copies its type and its colours; clicking an edge with no
                    // door only plays the forbidden sound.
                    Door door = GetDoorAtPosition(position, m_selectedEdge);

                    if (door == null)
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                    }
                    else
                    {
                        GameDBDoor gameDBDoor = door.m_state.m_gameDBDoor.Entry;
                        GameDBColorSet colorSet = gameDBDoor.ColorSetRef.Entry;
                        // Doors with no parent prefab are chosen by door ID; doors that belong to
                        // a prefab choose the parent prefab instead.
                        if (door.m_state.m_gameDBDoor.Entry.PrefabParentRef == null)
                        {
                            OnDoorButtonAction(door.m_state.m_gameDBDoor.m_id.ToString());
                        }
                        else
                        {
                            OnPrefabDoorButtonAction(door.m_state.m_gameDBDoor.Entry.PrefabParentRef.XmlID);
                        }

                        SwitchColor(colorSet, door.Color, BuildingModeItemType.DOOR);
                    }
                }
                else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningWall)
                {
                    // Cloning a wall selects its wall type and copies its colour with no colour
                    // set; an empty edge does nothing.
                    GameDBWall wall = GetWallAtPosition(GetTilePosition(), m_selectedEdge);

                    if (wall != null)
                    {
                        OnWallButtonAction(wall.DatabaseID.ToString(), false);
                        Color color = GetWallColorAtPosition(GetTilePosition(), m_selectedEdge);
                        SwitchColor(null, color, BuildingModeItemType.WALL);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the door on one edge of a screen tile. The tile and direction are first converted to
    /// the stored layout, where each tile record holds only SE and SW door slots. NW and NE edges
    /// are therefore read from the neighbouring tile at x+1 or y+1: for example, a stored position
    /// (4,2) with direction NW reads m_tileWalls[5,2].m_doorSE.
    /// </summary>
    private Door GetDoorAtPosition(Vector2i position, Direction direction)
    {
        Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y);
        Direction rotatedDirection = IsometricCameraUtils.GetRotatedDirectionInverse(direction);

        switch (rotatedDirection)
        {
            case Direction.NW:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_doorSE;
            case Direction.SW:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_doorSW;
            case Direction.SE:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_doorSE;
            case Direction.NE:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_doorSW;
        }

        // Directions other than the four diagonals, such as None, return null.
        return null;
    }

    /// <summary>
    /// Reads the wall type on an edge with the same tile and direction mapping as
    /// GetDoorAtPosition. SW and SE edges read the tile's own Opposite wall fields, while NE and NW
    /// read the neighbour's plain fields.
    /// </summary>
    private GameDBWall GetWallAtPosition(Vector2i position, Direction direction)
    {
        Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y);
        Direction rotatedDirection = IsometricCameraUtils.GetRotatedDirectionInverse(direction);

        switch (rotatedDirection)
        {
            case Direction.NW:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallSE;
            case Direction.SW:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSWOpposite;
            case Direction.SE:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSEOpposite;
            case Direction.NE:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallSW;
        }

        return null;
    }

    /// <summary>
    /// Reads the wall colour on an edge with the same slot mapping as GetWallAtPosition.
    /// </summary>
    private Color GetWallColorAtPosition(Vector2i position, Direction direction)
    {
        Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y);
        Direction rotatedDirection = IsometricCameraUtils.GetRotatedDirectionInverse(direction);

        switch (rotatedDirection)
        {
            case Direction.NW:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallColorSE;
            case Direction.SW:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallColorSWOpposite;
            case Direction.SE:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallColorSEOpposite;
            case Direction.NE:
                return Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallColorSW;
        }

        // Red is returned when the direction matches none of the four cases.
        return Color.red;
    }

    /// <summary>
    /// Turns the hovered tile and edge into the position and direction used to place edge prefabs,
    /// depending on the view rotation. Each edge is expressed through one of two directions, with
    /// opposite edges shifted onto a neighbouring tile. For example, with rotation NW and edge NE
    /// on tile (3,5), the result is (3,6) with NE.
    /// </summary>
    public MouseEdge GetRotatedMouseEdge()
    {
        Vector2i position = m_mouseTilePosition;
        Direction edge = m_selectedEdge;

        switch (Hospital.Instance.m_state.m_rotation)
        {
            // With rotation NW every edge becomes NE or NW; the NE and NW edges move to the tile
            // at y+1 or x+1.
            case Direction.NW:
                {
                    switch (edge)
                    {
                        case Direction.NE:
                            position = new Vector2i(position.m_x, position.m_y + 1);
                            edge = Direction.NE;
                            break;
                        case Direction.SW:
                            position = new Vector2i(position.m_x, position.m_y);
                            edge = Direction.NE;
                            break;
                        case Direction.NW:
                            edge = Direction.NW;
                            position = new Vector2i(position.m_x + 1, position.m_y);
                            break;
                        case Direction.SE:
                            position = new Vector2i(position.m_x, position.m_y);
                            edge = Direction.NW;
                            break;
                    }
                    break;
                }
            // With rotation NE every edge becomes SW or SE; the SW and SE edges move to the tile
            // at y-1 or x-1.
            case Direction.NE:
                {
                    switch (edge)
                    {
                        case Direction.NE:
                            edge = Direction.SW;
                            break;
                        case Direction.SW:
                            position = new Vector2i(position.m_x, position.m_y - 1);
                            edge = Direction.SW;
                            break;
                        case Direction.NW:
                            edge = Direction.SE;
                            break;
                        case Direction.SE:
                            position = new Vector2i(position.m_x - 1, position.m_y);
                            edge = Direction.SE;
                            break;
                    }
                    break;
                }
            case Direction.SE:
                {
                    // With rotation SE the edge is inverse-rotated first. Only SW and SE are then
                    // shifted (to y+1 or x+1) and changed to NE or NW; NE and NW results keep the
                    // tile.
                    edge = IsometricCameraUtils.GetRotatedDirectionInverse(m_selectedEdge);
                    switch (edge)
                    {
                        case Direction.SW:
                            position = new Vector2i(position.m_x, position.m_y + 1);
                            edge = Direction.NE; break;
                        case Direction.SE:
                            position = new Vector2i(position.m_x + 1, position.m_y);
                            edge = Direction.NW;
                            break;
                    }
                    break;
                }
            // Rotation SW uses the same mapping as rotation NE.
            case Direction.SW:
                {
                    switch (edge)
                    {
                        case Direction.NE:
                            edge = Direction.SW;
                            break;
                        case Direction.SW:
                            position = new Vector2i(position.m_x, position.m_y - 1);
                            edge = Direction.SW;
                            break;
                        case Direction.NW:
                            edge = Direction.SE;
                            break;
                        case Direction.SE:
                            position = new Vector2i(position.m_x - 1, position.m_y);
                            edge = Direction.SE;
                            break;
                    }
                    break;
                }
        }

        return new MouseEdge(position, edge);
    }

    /// <summary>
    /// Handles single-tile modes. It refreshes the hovered tile, updates prefab or object placement
    /// for the current state (or highlights the tile as valid), places on left click and handles
    /// Delete while moving an object.
    /// </summary>
    private void UpdateMouseSingleTile()
    {
        m_mouseTilePosition = GetTilePosition();

        // Update the object for validation
        if ((MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject 
            || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
            && PrefabManager.sm_instance.m_selectedGameDBPrefab != null)
        {
            // Edge prefab states are handled here only when a prefab is selected; without one,
            // they fall through to the plain highlight.
            UpdatePlacingPrefabObject();
        } else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab ||
                    MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingPrefab)
        {
            UpdatePlacingOrMovingPrefab();
        }else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject && MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE)
        {
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ||
               MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
            {
                // With wall snapping on, an object marked AttachedToWall takes the direction of a
                // wall at the hovered tile; with no wall there, its orientation is left as it is.
                if (SettingsManager.Instance.m_gameSettings.m_snapObjectOrientationToWall)
                {
                    Direction edge = Hospital.Instance.GetCurrentFloor().GetWallDirection(m_mouseTilePosition);
                    m_selectedEdge = edge != Direction.None ? edge : Direction.None;
                    GameDBObject obj = Database.Instance.GetEntry<GameDBObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
                    if (obj != null && obj.AttachedToWall && m_selectedEdge != Direction.None)
                    {
                        MapEditorController.sm_instance.m_currentObjectOrientation = m_selectedEdge;
                    }
                }
            }
        }
        else
        {
            // Reached for every other state, including PlacingObject in delete mode.
            UpdateTileSelection(m_mouseTilePosition, m_mouseTilePosition, SelectionValidationHighlighting.VALID, true);
        }

        if (Input.GetMouseButtonDown(0))
        {
            OnMousePressed();
        }

        if(Input.GetKeyDown(KeyCode.Delete))
        {
            if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
            {
                // The refund is a tweakable percentage of the moved object's cost, multiplied
                // before the integer division: 50 percent of a cost of 125 gives 6250 / 100 = 62,
                // rounded down.
                int refund = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * MapEditorController.sm_instance.m_objectMover.m_movedObject.m_state.m_gameDBObject.Entry.Cost / 100;
                Hospital.Instance.Pay(refund, PaymentCategory.BUILDING_REFUNDS);
                // After the refund, the move is finished and its attachments are reset. The editor
                // then returns to no state and no selection mode, so the object is not placed
                // again by a later click.
                MapEditorController.sm_instance.m_objectMover.OnObjectPlaced();
                UISoundManager.sm_instance.PlaySoundEvent("SFX_ENV_PATIENT_PAYS", 1f);
                MapEditorController.sm_instance.m_objectMover.ResetAttachments();
                MapEditorController.sm_instance.m_currentObjectDatabaseID = string.Empty;
                MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
                m_mouseMode = MouseSelectionMode.None;
                m_hoverOverObject = null;
            }
        }
    }

    /// <summary>
    /// Acts on a left click in single-tile modes: it places or moves objects, spawns or hires
    /// characters, or copies the floor type and colour of the clicked tile.
    /// </summary>
    private void OnMousePressed()
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();
        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ||
               MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
        {
            // Place object below mouse.
            if (m_lastLocationValid == PlacementValidationResult.ALLOWED || m_lastLocationValid == PlacementValidationResult.CONNECTED || m_lastLocationValid == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS || m_lastLocationValid == PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
            {
                // When the moved object has an attachment, the placing orientation is its original
                // orientation transformed by the current orientation; otherwise the current
                // orientation is used as is.
                Direction currentObjectOrientation = MapEditorController.sm_instance.m_objectMover.m_attachments.Count > 0 && MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_attachmentObject != null ? TileObject.TransformOrientation(MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_originalOrientation, MapEditorController.sm_instance.m_currentObjectOrientation) : MapEditorController.sm_instance.m_currentObjectOrientation;

                // Moving an existing object or deleting is allowed whatever the budget; only new
                // placement needs building allowed.
                if (Hospital.Instance.m_state.m_budget.AllowsBuilding() || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
                {
                    // Only new placements get an undo snapshot; moves don't create one.
                    if (MapEditorController.sm_instance.m_mapEditorState != MapEditorState.MovingObject)
                    {
                        UndoManager.sm_Instance.CreateSnapshot();
                    }
                    // The second argument is true for a new placement and false for a move.
                    MapEditorController.sm_instance.UpdateObject(currentObjectOrientation, MapEditorController.sm_instance.m_mapEditorState != MapEditorState.MovingObject);
                    // After a moved object is placed, its first attachment is placed too. The
                    // current ID is switched to the attachment's type, the attachments are reset
                    // and UpdateObject is called again with the same orientation.
                    if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject && MapEditorController.sm_instance.m_objectMover.m_attachments.Count > 0 && MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_attachmentObject != null)
                    {
                        MapEditorController.sm_instance.m_currentObjectDatabaseID = MapEditorController.sm_instance.m_objectMover.m_attachments[0].m_attachmentObject.m_state.m_gameDBObject.Entry.DatabaseID.ToString();
                        MapEditorController.sm_instance.m_objectMover.ResetAttachments();
                        MapEditorController.sm_instance.UpdateObject(currentObjectOrientation, false);
                    }

                    // Finishing a move returns the editor to no state and no selection mode.
                    // Placing a new object stays in its state so it can be placed again, and sets
                    // the undo snapshot.
                    if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
                    {
                        MapEditorController.sm_instance.m_objectMover.OnObjectPlaced();
                        MapEditorController.sm_instance.m_currentObjectDatabaseID = string.Empty;
                        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
                        m_mouseMode = MouseSelectionMode.None;
                    } else
                    {
                        UndoManager.sm_Instance.SetSnapshot();
                    }

                    // If a room is being validated, its object list is cleared and the object
                    // buttons are rebuilt so they show the new placement.
                    if (m_roomToValidateObjects.GetEntity() != null)
                    {
                        m_objectsToValidateObjects.Clear();
                        UpdateObjectButtons();
                    }
                    if (MapEditorController.sm_instance.CurrentFloorRenderer != null)
                    {
                        MapEditorController.sm_instance.CurrentFloorRenderer.m_objectRenderer.DirtyObjectToHighlight();
                    }
                }
                else
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                    m_textBalance.GetComponent<Blinker>().Blink();
                }
            }
            else
            {
                if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
                {
                    m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                }
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
            }
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter)
        {
            // Characters are placed only on tiles with no blocking object, and only where there is
            // no room or the room's equipment is OK.
            if (!floor.IsAnyBlockingObjectAt(m_mouseTilePosition))
            {
                if(floor.m_roomTiles[m_mouseTilePosition.m_x,m_mouseTilePosition.m_y] == null || floor.m_roomTiles[m_mouseTilePosition.m_x, m_mouseTilePosition.m_y].GetEquipmentOk())
                {
                    // A pending hire is placed only indoors. It hires into the active department,
                    // ends placement and reopens the hiring panel's parent. On an outdoor tile the
                    // click falls through to the patient branch.
                    if (HiringManager.Instance.HiredCharacter != null && !floor.IsOutdoors(m_mouseTilePosition))
                    {
                        HiringManager.Instance.Hire(Hospital.Instance.m_activeDepartment.GetEntity(), floor, m_mouseTilePosition);
                        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
                        m_mouseMode = MouseSelectionMode.None;
                        m_hiringPanel.transform.parent.gameObject.SetActive(true);
                    }
                    else
                    {
                        // Only patients and patient chauffeurs are spawned here; any other entity
                        // type does nothing. Spawned patients are marked as coming from the level.
                        if (MapEditorController.sm_instance.m_currentEntityType == EntityType.ENTITY_TYPE_PATIENT || MapEditorController.sm_instance.m_currentEntityType == EntityType.ENTITY_TYPE_PATIENT_CHAUFFEUR)
                        {
                            Entity patient = SolrelixEntityFactory.CreateCharacterByEntityType(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType(), floor, m_mouseTilePosition, MapEditorController.sm_instance.m_currentEntityType, MapEditorController.sm_instance.m_currentObjectDatabaseID);
                            patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;

                            floor.AddCharacter(patient);

                            // Only plain patients are sent straight to a doctor; chauffeurs are
                            // not.
                            if(MapEditorController.sm_instance.m_currentEntityType == EntityType.ENTITY_TYPE_PATIENT)
                            {
                                patient.GetComponent<BehaviorPatient>().DEBUG_ForceGoToDoctor();
                            }
                        }
                    }
                }

            }
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningFloor)
        {
            // The screen tile is converted to stored coordinates before the floor tile is read, so
            // the floor type and colour copied are those of the tile the user sees.
            Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(m_mouseTilePosition.m_x, m_mouseTilePosition.m_y);
            Tile tile = Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y];
            OnFloorButtonAction(tile.FloorType.DatabaseID.ToString(), true);
            SwitchColor(null, tile.m_color, BuildingModeItemType.FLOOR);
        }

    }
}
