/*
 * Handles the map editor's per-frame mouse work for placing prefab objects, placing or moving
 * prefab rooms, and placing or moving composite objects. UpdatePlacingPrefabObject and
 * UpdatePlacingOrMovingPrefab check the prefab at m_mouseTilePosition, which they read but never
 * set, so it must already hold the hovered tile. The check covers the current floor or every
 * non-roof floor for AllFloors prefabs. On a left click they instantiate, charge the budget and
 * record undo snapshots. UpdateMouseComposite sets the hovered tile itself, outlines the
 * composite's footprint and commits placements, moves or Delete-key refunds. The methods share
 * m_lastLocationValid, the floor renderer's preview prefab and position, and the singletons'
 * editor state.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;

using Solrelix;
using GLib;

public partial class MapEditorUIController : MonoBehaviour
{
    /// <summary>
    /// A prefab result is placeable when ALLOWED; the results that crop a room or add foundations
    /// count only when allowCropsAndFoundations is set (multi-floor checks pass false).
    /// </summary>
    private bool CanPlacePrefab(PlacementValidationResult result, bool allowCropsAndFoundations = true)
    {
        // Example: ALLOWED_CROPS_ROOM gives true with the default argument but false when the
        // multi-floor check passes false. Every NOT_ALLOWED_* value gives false either way.
        return result == PlacementValidationResult.ALLOWED || (allowCropsAndFoundations &&
            (result == PlacementValidationResult.ALLOWED_ADDS_FOUNDATIONS || result == PlacementValidationResult.ALLOWED_CROPS_ROOM));
    }

    /// <summary>
    /// Runs each frame while a prefab object is selected. It decides placement validity into
    /// m_lastLocationValid, builds on a left click, and refreshes the preview and the tile
    /// highlight. When the current prefab is null, it only clears the renderer's preview.
    /// </summary>
    private void UpdatePlacingPrefabObject()
    {
        Prefab prefab = GetCurrentPrefab();

        // VisualizeParkingRoadSelection reads m_selectedPrefab to size the road, so it is
        // published here before any validation or drawing.
        PrefabManager.sm_instance.m_selectedPrefab = prefab;

        if (prefab != null)
        {
            // Every flag derived from m_selectedGameDBPrefab falls back to false when no database
            // prefab is selected, so such a prefab takes the single-floor path with no ambulance
            // rules.
            bool bAllFloors = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.AllFloors;
            bool bNoRoofAbove = PrefabManager.sm_instance.m_selectedGameDBPrefab != null &&  PrefabManager.sm_instance.m_selectedGameDBPrefab.NoRoofAbove;

            bool containsAmbulanceParking = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.HasTag("ambulance_parking");
            bool containsAmbulanceUnloading = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.HasTag("ambulance_unloading");
            // The unloading tag is checked against ambulances currently unloading, and the parking
            // tag against any owned ambulance. A prefab with both tags is subject to both checks,
            // and the unloading check is tested first.
            bool onlyPlacedOnGroundFloor = containsAmbulanceUnloading;
            bool forbidIfAmbulancesOwned = containsAmbulanceParking;


            if (!bAllFloors)
            {
                // True when the database prefab has a positive ForcedX or MinX. It is passed as
                // the last argument of CanBePlaced on this single-floor path only.
                bool bForcedX =
                    PrefabManager.sm_instance.m_selectedGameDBPrefab != null &&
                    (PrefabManager.sm_instance.m_selectedGameDBPrefab.ForcedX > 0 ||
                     PrefabManager.sm_instance.m_selectedGameDBPrefab.MinX > 0);

                // Validation checks
                if (containsAmbulanceParking || containsAmbulanceUnloading)
                {
                    // Either ambulance tag restricts the prefab to floor index 0. Any higher floor
                    // is rejected before the ambulance state or the tiles are checked.
                    if (Hospital.Instance.GetCurrentFloor().m_floorIndex > 0)
                    {
                        m_lastLocationValid = PlacementValidationResult.NOT_ALLOWED_ONLY_GROUND_FLOOR;
                    }
                    else
                    {
                        // A non-null return from IsAnyAmbulanceUnloading means some ambulance is
                        // unloading, which blocks placing an unloading prefab.
                        if (onlyPlacedOnGroundFloor && AmbulanceManager.Instance.IsAnyAmbulanceUnloading() != null)
                        {
                            m_lastLocationValid = PlacementValidationResult.NOT_ALLOWED_AMBULANCE_UNLOADING;
                        }
                        else if (forbidIfAmbulancesOwned && AmbulanceManager.Instance.IsAnyAmbulanceOwned() != null)
                        {
                            m_lastLocationValid = PlacementValidationResult.NOT_ALLOWED_AMBULANCES_OWNED;
                        }
                        else
                        {
                            // The fourth argument is 4 while the editor state is PlacingPrefabDoor
                            // and 31 otherwise. Room cropping is allowed on the current floor.
                            m_lastLocationValid = prefab.CanBePlaced(Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor ? 4 : 31, bNoRoofAbove, bForcedX);
                        }
                    }
                }
                else
                {
                    m_lastLocationValid = prefab.CanBePlaced(Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor ? 4 : 31, bNoRoofAbove, bForcedX);
                }

                // Passing true lets room-cropping and foundation-adding results build here, unlike
                // the per-floor test on the AllFloors path.
                if (CanPlacePrefab(m_lastLocationValid, true))
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // A snapshot is created on every click at a valid spot, before the budget
                        // check. SetSnapshot is called only on the success path below.
                        UndoManager.sm_Instance.CreateSnapshot();

                        if (Hospital.Instance.m_state.m_budget.AllowsBuilding() && PrefabManager.sm_instance.m_selectedGameDBPrefab != null)
                        {
                            GameDBColorSet colorSet = null;

                            // Only PlacingPrefabObject gets a colour set. It is the prefab's own
                            // ColorSetRef entry or, when that is null, the named database entry,
                            // and other states pass null.
                            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject)
                            {
                                colorSet = PrefabManager.sm_instance.m_selectedGameDBPrefab.ColorSetRef != null ?
                                    PrefabManager.sm_instance.m_selectedGameDBPrefab.ColorSetRef.Entry :
                                    Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECT_RADIOLOGY");
                            }

                            // Heliport-tagged prefabs pass false as the last Instantiate argument,
                            // and all others pass true.
                            bool bNotHeliport = !PrefabManager.sm_instance.m_selectedGameDBPrefab.HasTag("heliport");

                            // The drop-off clear and the road addition run before Instantiate, so
                            // they happen even when Instantiate returns null.
                            if (containsAmbulanceUnloading)
                            {
                                ParkingEditorUtils.ClearAmbulanceDropOffPoint();
                            }

                            if (containsAmbulanceParking)
                            {
                                ParkingEditorUtils.AddRoad(m_mouseTilePosition);
                            }

                            PrefabInstance prefabInstance = prefab.Instantiate(Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, colorSet, PrefabManager.sm_instance.m_selectedGameDBPrefab, PrefabManager.sm_instance.m_selectedGameDBPrefab.GetLayers(), bNotHeliport);

                            // Instantiate may return null. Only a real instance is added to the
                            // floor, but dirtying, charging and the ambulance refresh still run.
                            if (prefabInstance != null)
                            {
                                Hospital.Instance.GetCurrentFloor().AddPrefabInstance(prefabInstance);
                            }

                            Hospital.Instance.GetCurrentFloor().DirtyAllObjects();

                            // Cost > 0 charges the fixed cost, and Cost == -1 charges nothing. Any
                            // other value charges the prefab's computed m_costEstimation with a
                            // warning. Example: Cost 0 and estimation 350 spends 350 and floats
                            // "$350".
                            if (PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost > 0)
                            {
                                Hospital.Instance.Spend(PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, ExpenseCategory.BUILDING);

                                // With free building on, Spend is still called and only the
                                // floating price label is suppressed.
                                if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                                {
                                    NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Color.white);
                                }
                            }
                            else if (PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost != -1)
                            {
                                Debug.LogWarning("Prefab uses computed cost estimation: " + PrefabManager.sm_instance.m_selectedGameDBPrefab.DatabaseID);

                                Hospital.Instance.Spend(prefab.m_costEstimation, ExpenseCategory.BUILDING);

                                if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                                {
                                    NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + prefab.m_costEstimation, Color.white);
                                }
                            }

                            if (containsAmbulanceUnloading || containsAmbulanceParking)
                            {
                                // Called after the instance is on the floor, so the ambulance
                                // manager rereads a map that already contains the new parking or
                                // unloading prefab.
                                AmbulanceManager.Instance.UpdateFromMap();
                            }

                            UndoManager.sm_Instance.SetSnapshot();
                            UpdateObjectButtons();
                        }
                        else
                        {
                            // The budget refused building, or no database prefab is selected. A
                            // forbidden sound plays and the balance text blinks.
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                }
                else
                {
                    // Clicking on an invalid spot blinks the building panel's status bar instead
                    // of the balance.
                    if (Input.GetMouseButtonDown(0))
                    {
                        m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();

                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                    }
				}

				// The preview follows the mouse on ordinary frames. On the click frame it is
				// cleared, so the just-placed prefab is not drawn twice.
				if (!Input.GetMouseButtonDown(0))
				{
					MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = m_mouseTilePosition;
					MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefab;
				}
				else
				{
					MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
				}
            }
            else
            {
                // AllFloors path. bGround stays true only if no floor check fails, and it drives
                // both the highlight and whether the click builds.
                bool bGround = true;

                // On a roof floor the placement is rejected at once, and no preview prefab is
                // assigned.
                if (Hospital.Instance.GetCurrentFloor().IsRoof())
                {
                    bGround = false;
                    m_lastLocationValid = PlacementValidationResult.NOT_ALLOWED_ROOF;
                }
                else
                {
                    foreach (Floor floor in Hospital.Instance.m_floors)
                    {
                        if (floor.IsRoof()) { continue; }
                        // Each non-roof floor is tested with fourth argument 31 and with
                        // noRoofAbove and forcedX false. The false in CanPlacePrefab means a
                        // result that crops a room or adds foundations blocks the whole placement.
                        PlacementValidationResult result = prefab.CanBePlaced(floor, m_mouseTilePosition, false, 31, false, false);

                        if (!CanPlacePrefab(result, false))
                        {
                            bGround = false;
                            // Any failing floor sets NOT_ALLOWED_BLOCKED. When all floors pass,
                            // m_lastLocationValid keeps the value it held before, and the final
                            // highlight below reads that value.
                            m_lastLocationValid = PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                        }
                    }

                    MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefab;
                    MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = m_mouseTilePosition;
                }

                // The box spans from the mouse tile to mouse + size - (2,2). Example: size (4,4)
                // at (10,10) gives (10,10)–(12,12).
                UpdateTileSelection(
                    m_mouseTilePosition,
                    m_mouseTilePosition + prefab.m_persistentData.m_size - new Vector2i(2, 2),
                    bGround ? SelectionValidationHighlighting.VALID : SelectionValidationHighlighting.INVALID);

                if (Input.GetMouseButtonDown(0))
                {
                    if (bGround)
                    {
                        if (Hospital.Instance.m_state.m_budget.AllowsBuilding())
                        {
                            // Builds one instance per non-roof floor at the same tile and
                            // orientation, charging and labelling each floor separately.
                            foreach (Floor floor in Hospital.Instance.m_floors)
                            {
                                if (floor.IsRoof()) { continue; }

                                GameDBColorSet colorSet = null;

                                if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject)
                                {
                                    colorSet = (PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.ColorSetRef != null) ?
                                        PrefabManager.sm_instance.m_selectedGameDBPrefab.ColorSetRef.Entry :
                                        Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECT_RADIOLOGY");
                                }

                                // The last Instantiate argument is always true on this path,
                                // whatever the heliport tag. The return value is added to the
                                // floor without a null test.
                                PrefabInstance prefabInstance = prefab.Instantiate(floor, m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, colorSet, PrefabManager.sm_instance.m_selectedGameDBPrefab, PrefabManager.sm_instance.m_selectedGameDBPrefab.GetLayers(), true);
                                floor.AddPrefabInstance(prefabInstance);

                                if (PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost > 0)
                                {
                                    Hospital.Instance.Spend(PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, ExpenseCategory.BUILDING);

                                    if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                                    {
                                        NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Color.white);
                                    }
                                }
                                else
                                {
                                    // On this path any Cost that is not positive, including -1,
                                    // charges the computed estimation.
                                    Debug.LogWarning("Prefab uses computed cost estimation: " + PrefabManager.sm_instance.m_selectedGameDBPrefab.DatabaseID);

                                    Hospital.Instance.Spend(prefab.m_costEstimation, ExpenseCategory.BUILDING);

                                    if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                                    {
                                        NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + prefab.m_costEstimation, Color.white);
                                    }
                                }

                                // Accessibility is revalidated per floor right after that floor's
                                // instance is added.
                                floor.ValidateAccessibility();
                                floor.ValidateAccessibilityPatients();
                            }

                            UpdateObjectButtons();
                        }
                        else
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else
                    {
                        m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();

                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                    }
                }
            }

            // Refresh highlight given the result of mouse button pressed
            SelectionValidationHighlighting currentHighlighting =
                CanPlacePrefab(m_lastLocationValid, true) ?
                SelectionValidationHighlighting.VALID :
                SelectionValidationHighlighting.INVALID;
            UpdateTileSelection(
                        m_mouseTilePosition,
                        m_mouseTilePosition + prefab.m_persistentData.m_size - new Vector2i(2, 2),
                        currentHighlighting);

            // Parking prefabs also outline the road they would add, in the same valid or invalid
            // colour as the footprint.
            if (containsAmbulanceParking)
            {
                VisualizeParkingRoadSelection(currentHighlighting);
            }
        }
        else
        {
            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
        }
    }

    /// <summary>
    /// Works out where ParkingEditorUtils would lay the road for the hovered tile and draws it with
    /// the m_selectionObjectRoad selection object.
    /// </summary>
    private void VisualizeParkingRoadSelection(SelectionValidationHighlighting currentHighlighting)
    {
        m_selectionObjectRoad.m_gameObject.SetActive(true);

        // The road helpers work in rotated tile space, so the mouse tile is rotated in and both
        // endpoints are rotated back out.
        Vector2i currentMouseTilePosition = IsometricCameraUtils.GetRotatedPosition(m_mouseTilePosition);

        Vector2i roadStart = IsometricCameraUtils.GetRotatedPositionInverse(ParkingEditorUtils.GetRoadStart(currentMouseTilePosition));
        Vector2i roadEnd = IsometricCameraUtils.GetRotatedPositionInverse(ParkingEditorUtils.GetRoadEnd(currentMouseTilePosition, PrefabManager.sm_instance.m_selectedPrefab));

        // Rotating back can swap the endpoints' order, so min and max are taken per axis. Example:
        // start (5,8) and end (5,2) give min (5,2) and max (5,8).
        Vector2i tileMin = new Vector2i(System.Math.Min(roadStart.m_x, roadEnd.m_x), System.Math.Min(roadStart.m_y, roadEnd.m_y));
        Vector2i tileMax = new Vector2i(System.Math.Max(roadStart.m_x, roadEnd.m_x), System.Math.Max(roadStart.m_y, roadEnd.m_y));

        MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometry(tileMin, tileMax, m_selectionObjectRoad, -1, currentHighlighting, true, false);
    }

    /// <summary>
    /// Per-frame handler for prefab rooms, either placing a new one or dropping one being moved. It
    /// validates at the mouse tile, shows the preview and highlight, and acts on a left click.
    /// </summary>
    private void UpdatePlacingOrMovingPrefab()
    {
        Prefab prefab = GetCurrentPrefab();

        bool bAllFloors = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.AllFloors;
        bool bNoRoofAbove = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.NoRoofAbove;

        if (!bAllFloors)
        {
            // The same check as for objects, but with no forcedX argument.
            m_lastLocationValid = prefab.CanBePlaced(Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, false, 31, bNoRoofAbove);

            // Three colours: VALID for ALLOWED, WARNING when the placement would crop a room or
            // add foundations, and INVALID otherwise.
            UpdateTileSelection(
                m_mouseTilePosition,
                m_mouseTilePosition + prefab.m_persistentData.m_size - new Vector2i(2, 2),
                (CanPlacePrefab(m_lastLocationValid, true)) ?
                    ((m_lastLocationValid == PlacementValidationResult.ALLOWED_ADDS_FOUNDATIONS || m_lastLocationValid == PlacementValidationResult.ALLOWED_CROPS_ROOM) ?
                        SelectionValidationHighlighting.WARNING :
                        SelectionValidationHighlighting.VALID) :
                    SelectionValidationHighlighting.INVALID);

            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefab;
            MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = m_mouseTilePosition;

            if (CanPlacePrefab(m_lastLocationValid, true))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // Dropping a moved prefab costs nothing and takes no undo snapshot. It uses
                    // m_selectedEdge as the orientation and passes no colour set or database
                    // prefab.
                    if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingPrefab)
                    {
                        prefab.Instantiate(Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, m_selectedEdge, null, null);
                        Hospital.Instance.GetCurrentFloor().DirtyAllObjects();
                        // After the drop, navigation data and accessibility are rebuilt for the
                        // current floor only.
                        Hospital.Instance.GetCurrentFloor().UpdateStaticNavigationData();
                        Hospital.Instance.GetCurrentFloor().ValidateAccessibility();
                        Hospital.Instance.GetCurrentFloor().ValidateAccessibilityPatients();

                        // The mover is told the drop is done. The selection is then cleared and
                        // the editor returns to CreatingPrefabToMove with rectangle selection,
                        // ready for the next move.
                        MapEditorController.sm_instance.m_objectMover.OnPrefabPlaced();
                        m_buildingPanel.GetComponent<BuildingPanelController>().SetPrefabPanelToolHighlight(2);

                        PrefabManager.sm_instance.m_selectedGameDBPrefab = null;
                        MapEditorController.sm_instance.SetState(MapEditorState.CreatingPrefabToMove);
                        m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
                    }
                    else if (Hospital.Instance.m_state.m_budget.AllowsBuilding())
                    {
                        // The snapshot pair brackets only the Instantiate call, and the event,
                        // statistic and spending follow it.
                        UndoManager.sm_Instance.CreateSnapshot();
                        prefab.Instantiate(Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, null, PrefabManager.sm_instance.m_selectedGameDBPrefab);

                        UndoManager.sm_Instance.SetSnapshot();

                        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                        {
                            m_eventType = GlobalEventType.GAME_MODE_PREFAB_PLACED,
                        });

                        PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_PREFAB_ROOMS");

                        // A null database prefab or a Cost that is not positive falls through to
                        // the computed estimation. Unlike the object path, -1 is not treated
                        // specially here.
                        if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost > 0)
                        {
                            Hospital.Instance.Spend(PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, ExpenseCategory.BUILDING);

                            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                            {
                                NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Color.white);
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Prefab uses computed cost estimation");

                            Hospital.Instance.Spend(prefab.m_costEstimation, ExpenseCategory.BUILDING);

                            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                            {
                                NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + prefab.m_costEstimation, Color.white);
                            }
                        }
                    }
                    else
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                        m_textBalance.GetComponent<Blinker>().Blink();
                    }
                }
            }
            else if (Input.GetMouseButtonDown(0))
            {
                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
            }
        }
        else
        {
            // AllFloors path for rooms. A non-roof floor failing even with room cropping and
            // foundations allowed blocks the click.
            bool bGround = true;

            foreach (Floor floor in Hospital.Instance.m_floors)
            {
                if (floor.IsRoof()) { continue; }
                PlacementValidationResult result = prefab.CanBePlaced(floor, m_mouseTilePosition, false, 31, false);

                if (!CanPlacePrefab(result, true))
                {
                    bGround = false;
                    m_lastLocationValid = PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }

                // The highlight and preview are redrawn for every non-roof floor, so the last one
                // checked decides the colour. That colour uses the stricter false test, so a floor
                // needing cropping shows red even though it does not block.
                UpdateTileSelection(
                    m_mouseTilePosition,
                    m_mouseTilePosition + prefab.m_persistentData.m_size - new Vector2i(2, 2),
                    CanPlacePrefab(result, false) ? SelectionValidationHighlighting.VALID : SelectionValidationHighlighting.INVALID);

                MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefab;
                MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = m_mouseTilePosition;
            }

            // No undo snapshot or cost branch applies here: every non-roof floor is charged the
            // computed estimation.
            if (Input.GetMouseButtonDown(0) && bGround)
            {
                int iFloors = 0;

                if (Hospital.Instance.m_state.m_budget.AllowsBuilding())
                {
                    foreach (Floor floor in Hospital.Instance.m_floors)
                    {
                        if (floor.IsRoof()) { continue; }

                        // iFloors counts the floors charged, so the single label shows the total.
                        // Example: three non-roof floors with estimation 200 spend 200 three times
                        // and show "$600".
                        ++(iFloors);

                        prefab.Instantiate(floor, m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, null, PrefabManager.sm_instance.m_selectedGameDBPrefab);

                        Hospital.Instance.Spend(prefab.m_costEstimation, ExpenseCategory.BUILDING);
                    }

                    if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                    {
                        NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + (prefab.m_costEstimation * iFloors), Color.white);
                    }
                }
                else
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                    m_textBalance.GetComponent<Blinker>().Blink();
                }
            }
        }
    }

    /// <summary>
    /// Per-frame handler for composite objects: it outlines the footprint and, on a click, places
    /// an object, moves a plain object or commits a moved composite with its attachments. Delete
    /// refunds a moved composite.
    /// </summary>
    private void UpdateMouseComposite()
    {
        m_mouseTilePosition = GetTilePosition();

        // Starting values for the bounding box. If the database entry is missing or has no parts,
        // they reach UpdateTileSelection unchanged as (int.MaxValue, int.MaxValue)–(-1, -1).
        int iMinX = int.MaxValue;
        int iMinY = int.MaxValue;
        int iMaxX = -1;
        int iMaxY = -1;

        GameDBCompositeObject compositeObjectSource = Database.Instance.GetEntry<GameDBCompositeObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);

        if (compositeObjectSource != null)
        {
            foreach (GameDBCompositeObjectPart cuop in compositeObjectSource.CompositeObjectParts)
            {
                // Each part's tile offset is rotated by the current orientation and added to the
                // mouse tile, and the box grows to enclose it.
                Vector2i offset = m_mouseTilePosition + TileObject.TransformUsePositionForDirection(cuop.TileOffset, MapEditorController.sm_instance.m_currentObjectOrientation);
                iMinX = Mathf.Min(offset.m_x, iMinX);
                iMinY = Mathf.Min(offset.m_y, iMinY);
                iMaxX = Mathf.Max(offset.m_x, iMaxX);
                iMaxY = Mathf.Max(offset.m_y, iMaxY);
            }
        }
        UpdateTileSelection(new Vector2i(iMinX, iMinY),
                                        new Vector2i(iMaxX, iMaxY),
                                        SelectionValidationHighlighting.VALID);

        if (Input.GetMouseButtonDown(0))
        {
            // Only fresh placement takes a snapshot, and moving objects or composites does not.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject)
            {
                UndoManager.sm_Instance.CreateSnapshot();
            }

            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
            {
                // PlacingObject and MovingObject share one budget-gated UpdateObject call. Moved
                // composites skip the budget check and need a placement check instead.
                if (MapEditorController.sm_instance.m_mapEditorState != MapEditorState.MovingCompositeObject)
                {
                    if (Hospital.Instance.m_state.m_budget.AllowsBuilding())
                    {
                        MapEditorController.sm_instance.UpdateObject(MapEditorController.sm_instance.m_currentObjectOrientation);
                    }
                    else
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                        m_textBalance.GetComponent<Blinker>().Blink();
                    }
                }
                else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
                {
                    // A composite move needs exactly ALLOWED, so results that crop a room or add
                    // foundations are refused here.
                    if (MapEditorController.sm_instance.CanPlaceCompositeObject(compositeObjectSource, m_mouseTilePosition,
                                                                                MapEditorController.sm_instance.m_currentObjectOrientation,
                                                                                Hospital.Instance.GetCurrentFloor()) == PlacementValidationResult.ALLOWED)
                    {
                        // BlockFrame is called before the chain of UpdateObject calls below.
                        UndoManager.sm_Instance.BlockFrame();

                        MapEditorController.sm_instance.UpdateObject(MapEditorController.sm_instance.m_currentObjectOrientation, false);

                        // i pairs each attachment with the composite part at the same index, and
                        // it advances even for null attachments to keep that pairing. The
                        // attachment list must not be longer than CompositeObjectParts.
                        int i = 0;
                        List<MovedAttachment> attachments = MapEditorController.sm_instance.m_objectMover.m_attachments;
                        foreach (MovedAttachment attachment in attachments)
                        {
                            if (attachment.m_attachmentObject != null)
                            {
                                // Set orientation same as composite object
                                Direction orientationAttachment = GetAttachmentOrientation(attachment);

                                // The placement position and database ID are set just before each
                                // UpdateObject call, with the attachment's own orientation.
                                // m_currentObjectDatabaseID ends up holding the last attachment's
                                // ID until it is cleared below.
                                m_objectPlacementPosition = m_mouseTilePosition + TileObject.TransformUsePositionForDirection(compositeObjectSource.CompositeObjectParts[i].TileOffset, MapEditorController.sm_instance.m_currentObjectOrientation);
                                MapEditorController.sm_instance.m_currentObjectDatabaseID = attachment.m_attachmentObject.m_state.m_gameDBObject.Entry.DatabaseID.ToString();

                                MapEditorController.sm_instance.UpdateObject(orientationAttachment, false);
                            }
                            i++;
                        }

                        // Commit and cleanup: the mover is told, attachments are reset, and the
                        // ID, editor state and mouse mode return to empty or None.
                        MapEditorController.sm_instance.m_objectMover.OnCompositeObjectPlaced();
                        MapEditorController.sm_instance.m_objectMover.ResetAttachments();
                        MapEditorController.sm_instance.m_currentObjectDatabaseID = string.Empty;
                        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
                        m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
                    }
                    else
                    {
                        // The status bar is null-checked here before it blinks, and the forbidden
                        // sound plays either way.
                        if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
                        {
                            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();

                        }
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                    }
                }

                // Object buttons are refreshed only when a room is pending object validation.
                if (m_roomToValidateObjects.GetEntity() != null)
                {
                    UpdateObjectButtons();
                }
            }
        }

        // Delete while moving a composite pays back a share of its database Cost instead of
        // placing it.
        if (Input.GetKeyDown(KeyCode.Delete) && MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
        {
            // Integer math, so the result is rounded down. Example: 75 percent of cost 999 is
            // 74925 / 100 = 749.
            int iCompositeObjectCost = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;

            // A positive ForceRefundPercent on the composite replaces the tweakable percent.
            if (MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.ForceRefundPercent > 0)
            {
                iCompositeObjectCost = MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.ForceRefundPercent * MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;
            }

            Hospital.Instance.Pay(iCompositeObjectCost, PaymentCategory.BUILDING_REFUNDS);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_ENV_PATIENT_PAYS", 1);

            // The same cleanup as a successful drop, plus clearing the hovered object.
            MapEditorController.sm_instance.m_objectMover.OnCompositeObjectPlaced();
            MapEditorController.sm_instance.m_objectMover.ResetAttachments();
            MapEditorController.sm_instance.m_currentObjectDatabaseID = string.Empty;

            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
            m_mouseMode = MapEditorUIController.MouseSelectionMode.None;

            m_hoverOverObject = null;
        }
    }
}
