/*
 * Turns the mouse position into the map entity, room or character under it, and acts on that pick
 * in the map editor. Each pick reads the floor's tile grid at the cursor tile, rotated by the
 * camera, and rises from a single tile object to its prefab or composite parent. On a left click,
 * UpdateMouseIdle decides by editor state whether to clone the object, assign a room to a janitor,
 * select a room to check, or pick up an object to move. With no click, it refreshes hover
 * highlighting. The methods share m_hoverOverObject, m_objectPickerModifier,
 * m_objectsToValidateObjects and m_roomToValidateObjects with the rest of the class, and they read
 * and write MapEditorController.sm_instance.m_mapEditorState. Smaller helpers match colours, draw
 * the crosshair and test whether UI panels cover the mouse.
 */
using GLib;
using Solrelix;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class MapEditorUIController : MonoBehaviour
{
	/// <summary>
	/// Handles idle mouse input. While the janitor room picker is active, the hover target tracks
	/// rooms only. A left press picks the entity and stores it as the selection. It then tries, in
	/// order, cloning, janitor room assignment, room selection and building-mode pickup. Several of
	/// these branches return early. When the button is not pressed and the editor state is None or
	/// CloningObject, it refreshes hover highlighting and the optional debug status text instead.
	/// </summary>
	private void UpdateMouseIdle(Vector2 mouseCoords)
	{
		// Any entity other than a room clears the hover here, so only rooms are highlighted while
		// a janitor's workspace is being chosen.
		if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.SelectingRoomForJanitor)
		{
			Entity entityUnderCursor = this.GetEntityUnderCursor(this.m_objectPickerModifier);
			if (entityUnderCursor is Room)
			{
				this.m_hoverOverObject = entityUnderCursor;
			}
			else
			{
				this.m_hoverOverObject = null;
			}
		}
		if (Input.GetMouseButtonDown(0))
		{
			// The modifier is read at the moment of the click, so holding Shift or Ctrl decides
			// which stacked object GetTopObject returns for this pick.
			this.m_objectPickerModifier = this.GetObjectPickerModifier();
			Entity clickedEntity = this.GetEntityUnderCursor(this.m_objectPickerModifier);
			this.m_selectedObject = clickedEntity;
			// Cloning copies the clicked object's database id through ObjectButtonAction, then its
			// current colour, and returns so the object is not also picked up. A click on anything
			// that is neither a TileObject nor a CompositeObject falls through to the normal
			// handling below.
			if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningObject)
			{
				if (clickedEntity is TileObject)
				{
					GameDBObject gameDBObject = (clickedEntity as TileObject).m_state.m_gameDBObject.Entry;
					this.ObjectButtonAction((clickedEntity as TileObject).m_state.m_gameDBObject.m_id.ToString());
					// The tile branch changes colour only when the object's database entry has a
					// colour set.
					if (gameDBObject.ColorSetRef != null)
					{
						GameDBColorSet colorSet = gameDBObject.ColorSetRef.Entry;
						this.SwitchColor(colorSet, (clickedEntity as TileObject).m_state.m_materialColor, BuildingModeItemType.OBJECT);
					}
					return;
				}
				if (clickedEntity is CompositeObject)
				{
					GameDBCompositeObject compositeDBObject = (clickedEntity as CompositeObject).m_compositeObjectPersistentData.m_compositeObject.Entry;
					// A composite has no colour set of its own here, so the palette comes from the
					// object entry of its first part.
					GameDBObject firstPartObject = compositeDBObject.CompositeObjectParts[0].ObjectRef.Entry;
					GameDBColorSet compositeColorSet = firstPartObject.ColorSetRef.Entry;
					this.ObjectButtonAction((clickedEntity as CompositeObject).m_compositeObjectPersistentData.m_compositeObject.m_id.ToString());
					this.SwitchColor(compositeColorSet, (clickedEntity as CompositeObject).m_compositeObjectPersistentData.m_materialColor, BuildingModeItemType.OBJECT);
					return;
				}
			}
			// room is null whenever the click did not land on a Room, which makes the room
			// branches below skip.
			Room room = clickedEntity as Room;
			if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.SelectingRoomForJanitor)
			{
				// The room is accepted only if its department equals the department of the janitor
				// being assigned. On success the room is added, the pending workspace is cleared,
				// the editor state returns to None and game mode is restored. Any other click
				// plays the forbidden sound. Both paths return, so the click has no further
				// effect.
				if (room != null && room.m_roomPersistentData.m_department == LogisticsUIController.Instance.m_characterSelectingWorkspace.GetEntity().GetComponent<BehaviorJanitor>().GetDepartment())
				{
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_OBJECT_SELECTED", 1f);
					LogisticsUIController.Instance.m_characterSelectingWorkspace.GetEntity().GetComponent<BehaviorJanitor>().AddAssignedRoom(room);
					LogisticsUIController.Instance.m_characterSelectingWorkspace = null;
					MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
					GameModePanelController.Instance.OnButtonGameClicked(false);
				}
				else
				{
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
				}
				return;
			}
			// Room selection needs the UI to be in its Normal state. If the debug inspector is
			// open, it is also pointed at the clicked room.
			if (room != null && UIStateManager.GetInstance().GetState() == UIState.Normal)
			{
				this.SelectRoomToValidate(room);
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_OBJECT_SELECTED", 1f);
				if (this.m_debugInspectorController.activeInHierarchy)
				{
					this.m_debugInspectorController.GetComponent<DebugInspectorController>().SetEntity(room);
				}
			}
			// Building mode lets a click pick up a free tile object or a deletable composite and
			// turn it into a move operation.
			if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING)
			{
				TileObject tileObject = clickedEntity as TileObject;
				CompositeObject compositeObject = clickedEntity as CompositeObject;
				// Objects that belong to a prefab are not picked up on their own. If the object
				// has an attachment that some user owns on any shift, this branch is skipped
				// entirely.
				if (tileObject != null && tileObject.m_state.m_prefabParent == null)
				{
					TileObject entity = tileObject.m_state.m_attachment.GetEntity();
					if (entity == null || !entity.HasAnyUserOwner(Shift.ANY, false))
					{
						// When the foundations layer holds 3 at the rotated tile under the mouse,
						// pickup is refused with the forbidden sound.
						this.m_mouseTilePosition = this.GetTilePosition();
						Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(this.m_mouseTilePosition.m_x, this.m_mouseTilePosition.m_y);
						if (Hospital.Instance.m_floors[Hospital.Instance.m_currentFloorIndex].m_mapPersistentData.m_foundationsLayer.m_foundations[rotatedPosition.m_x, rotatedPosition.m_y] == 3)
						{
							UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
						}
						else
						{
							// Whether an attachment exists is captured before pickup, because it
							// selects which orientation formula is used below.
							bool hasAttachment = entity != null;
							MapEditorController.sm_instance.m_mapEditorState = MapEditorState.MovingObject;
							// The snapshot calls come before PickUpObject, so they run while the
							// object is still in its original place.
							UndoManager.sm_Instance.CreateSnapshot();
							UndoManager.sm_Instance.SetSnapshot();
							MapEditorController.sm_instance.m_objectMover.PickUpObject(tileObject, Hospital.Instance.GetCurrentFloor());
							// The database id is read from the mover after pickup, not from the
							// clicked object.
							MapEditorController.sm_instance.m_currentObjectDatabaseID = MapEditorController.sm_instance.m_objectMover.m_movedObject.m_state.m_gameDBObject.Entry.DatabaseID.ToString();
							// With an attachment, the orientation is transformed by itself, then
							// inverse-rotated for the camera, and flipped when the camera faces
							// NE. Without one, a SW camera uses the inverse rotation and any other
							// camera uses the forward rotation.
							if (hasAttachment)
							{
								if (Hospital.Instance.m_state.m_rotation == Direction.NE)
								{
									MapEditorController.sm_instance.m_currentObjectOrientation = IsometricCameraUtils.GetRotatedDirectionInverse(TileObject.TransformOrientationInverse(tileObject.Orientation, tileObject.Orientation)).GetOppositeDirection();
								}
								else
								{
									MapEditorController.sm_instance.m_currentObjectOrientation = IsometricCameraUtils.GetRotatedDirectionInverse(TileObject.TransformOrientationInverse(tileObject.Orientation, tileObject.Orientation));
								}
							}
							else if (Hospital.Instance.m_state.m_rotation == Direction.SW)
							{
								MapEditorController.sm_instance.m_currentObjectOrientation = IsometricCameraUtils.GetRotatedDirectionInverse(tileObject.Orientation);
							}
							else
							{
								MapEditorController.sm_instance.m_currentObjectOrientation = IsometricCameraUtils.GetRotatedDirection(tileObject.Orientation);
							}
							// A second flip applies when the object's textures are backwards under
							// an NE camera, and always under a SW camera. For example, an object
							// without an attachment under SW is inverse-rotated here and then
							// flipped.
							if ((tileObject.m_state.m_gameDBObject.Entry.TexturesBackwards && Hospital.Instance.m_state.m_rotation == Direction.NE) || Hospital.Instance.m_state.m_rotation == Direction.SW)
							{
								MapEditorController.sm_instance.m_currentObjectOrientation = MapEditorController.sm_instance.m_currentObjectOrientation.GetOppositeDirection();
							}
							// The palette switches to this object's colour set, and the entry
							// nearest to the object's current material colour is preselected.
							this.m_currentColorSetObjects = GetColorSet(tileObject.m_state.m_gameDBObject.Entry);
							this.SetClosestColor(this.m_currentColorSetObjects, tileObject.m_state.m_materialColor);
							this.UpdateObjectPalette();
							this.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;
							UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_OBJECT_SELECTED", 1f);
						}
						// This return is reached both after a successful pickup and after a
						// refusal by foundation, so a free tile object never reaches the composite
						// branch.
						return;
					}
				}
				// A composite is picked up only when CanBeDeleted allows it and its first part is
				// not inside a prefab. Its orientation and colour are both taken from that first
				// part.
				if (compositeObject != null && compositeObject.CanBeDeleted())
				{
					EntityIDPointer<TileObject> entityIDPointer = compositeObject.m_compositeObjectPersistentData.m_parts[0];
					if (entityIDPointer.GetEntity().m_state.m_prefabParent == null)
					{
						UndoManager.sm_Instance.CreateSnapshot();
						UndoManager.sm_Instance.SetSnapshot();
						this.m_mouseTilePosition = this.GetTilePosition();
						MapEditorController.sm_instance.m_mapEditorState = MapEditorState.MovingCompositeObject;
						MapEditorController.sm_instance.m_objectMover.PickUpCompositeObject(compositeObject, Hospital.Instance.GetCurrentFloor());
						MapEditorController.sm_instance.m_currentObjectDatabaseID = MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID.ToString();
						MapEditorController.sm_instance.m_currentObjectOrientation = IsometricCameraUtils.GetRotatedDirection(compositeObject.m_compositeObjectPersistentData.m_parts[0].GetEntity().Orientation);
						this.m_currentColorSetObjects = GetColorSet(compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry);
						this.SetClosestColor(this.m_currentColorSetObjects, compositeObject.m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_materialColor);
						this.UpdateObjectPalette();
						this.m_mouseMode = MapEditorUIController.MouseSelectionMode.Composite;
						UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_OBJECT_SELECTED", 1f);
					}
				}
			}
		}
		else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.None || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningObject)
		{
			// No click: the hover target is updated, with characters included.
			this.UpdateHoverOverObjects(true, mouseCoords);
			// The debug status line prefers the tile's attachment when that attachment has an
			// owner or user. Otherwise it describes the centre object. Names fall back to empty
			// strings when no owner or user is present.
			if (SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value)
			{
				Vector2i tilePosition = this.GetTilePosition();
				TileObject centerObject = Hospital.Instance.GetCurrentFloor().m_tileObjects[tilePosition.m_x, tilePosition.m_y].m_centerObject;
				TileObject attachmentObject = Hospital.Instance.GetCurrentFloor().m_tileObjects[tilePosition.m_x, tilePosition.m_y].m_attachmentObject;
				if (attachmentObject != null && (attachmentObject.Owner != null || attachmentObject.User != null))
				{
					string attachmentText = string.Concat(new object[]
					{
						"ATTACHMENT ",
						attachmentObject.m_state.m_gameDBObject.Entry.DatabaseID,
						" Owner ",
						(attachmentObject.Owner != null) ? attachmentObject.Owner.Name : string.Empty,
						" User ",
						(attachmentObject.m_state.m_user.GetEntity() != null) ? attachmentObject.m_state.m_user.GetEntity().Name : string.Empty
					});
					this.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(attachmentText);
				}
				else if (centerObject != null)
				{
					string centerText = string.Concat(new object[]
					{
						"CENTER OBJECT ",
						centerObject.m_state.m_gameDBObject.Entry.DatabaseID,
						" Owner ",
						(centerObject.Owner != null) ? centerObject.Owner.Name : string.Empty,
						" User ",
						(centerObject.m_state.m_user.GetEntity() != null) ? centerObject.m_state.m_user.GetEntity().Name : string.Empty
					});
					this.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(centerText);
				}
			}
		}
	}

	/// <summary>
	/// Shift wins over Ctrl when both are held. Either key on the left or right side counts.
	/// </summary>
	private MapEditorUIController.ObjectPickerModifier GetObjectPickerModifier()
	{
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			return MapEditorUIController.ObjectPickerModifier.SHIFT;
		}
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			return MapEditorUIController.ObjectPickerModifier.CTRL;
		}
		return MapEditorUIController.ObjectPickerModifier.None;
	}

	/// <summary>
	/// Finds the palette index closest to color by summed absolute RGB difference, with database
	/// channels scaled from 0–255 to 0–1 and alpha ignored. For a target of (1,0,0), an entry of
	/// (255,0,0) scores 0 and (200,0,0) scores about 0.216, so the first entry wins. The strict
	/// less-than keeps the earlier index on ties. An empty set stores index 0. The result is
	/// recorded per colour set in m_materialColorObjects.
	/// </summary>
	private void SetClosestColor(GameDBColorSet colorSet, Color color)
	{
		float bestDistance = float.MaxValue;
		int bestIndex = 0;
		for (int i = 0; i < colorSet.Colors.Length; i++)
		{
			GameDBColor gameDBColor = colorSet.Colors[i];
			float distance = Math.Abs(gameDBColor.R / 255f - color.r) + Math.Abs(gameDBColor.G / 255f - color.g) + Math.Abs(gameDBColor.B / 255f - color.b);
			if (distance < bestDistance)
			{
				bestDistance = distance;
				bestIndex = i;
			}
		}
		this.m_materialColorObjects[colorSet] = bestIndex;
	}

	/// <summary>
	/// The prefab being moved takes priority. Next comes the selected database prefab's variant for
	/// the current orientation, looked up in m_devPrefabs, and last a copy of the user prefab. An
	/// orientation outside the four switch cases leaves the result null.
	/// </summary>
	private Prefab GetCurrentPrefab()
	{
		Prefab result = null;
		if (MapEditorController.sm_instance.m_objectMover.m_movedPrefab != null)
		{
			result = MapEditorController.sm_instance.m_objectMover.m_movedPrefab;
		}
		else if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null)
		{
			switch (MapEditorController.sm_instance.m_currentObjectOrientation)
			{
			case Direction.NE:
				result = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabNE];
				break;
			case Direction.SW:
				result = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabSW];
				break;
			case Direction.SE:
				result = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabSE];
				break;
			case Direction.NW:
				result = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabNW];
				break;
			}
		}
		else
		{
			result = PrefabManager.sm_instance.GetUserPrefabCopy(MapEditorController.sm_instance.m_currentObjectOrientation);
		}
		return result;
	}

	/// <summary>
	/// Refreshes the hover highlight. It first redraws around the previous hover target, then picks
	/// the new one. In game and doctor view modes, no tile entity is picked, so only a character
	/// raycast can set the hover. The validation list is rebuilt on every call.
	/// </summary>
	private void UpdateHoverOverObjects(bool characters, Vector2 mouseCoords)
	{
		Entity hoverOverObject = this.m_hoverOverObject;
		this.m_objectPickerModifier = this.GetObjectPickerModifier();
		Entity entityUnderCursor = (ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE) ? null : this.GetEntityUnderCursor(this.m_objectPickerModifier);
		this.m_objectsToValidateObjects.Clear();
		// A hover target destroyed since the last call is logged and dropped, so the rest of the
		// method never highlights a destroyed entity.
		if (this.m_hoverOverObject != null && this.m_hoverOverObject.DEBUG_destroyed)
		{
			if (this.m_hoverOverObject is TileObject)
			{
				Debug.LogWarning(string.Concat(new object[]
				{
					"Hover over object has been destroyed, cleared! ",
					this.m_hoverOverObject.GetEntityID(),
					" ",
					(this.m_hoverOverObject as TileObject).m_state.m_gameDBObject.Entry.DatabaseID,
					" at ",
					(this.m_hoverOverObject as TileObject).m_state.m_position
				}));
			}
			else if (this.m_hoverOverObject is CompositeObject)
			{
				Debug.LogWarning("Hover over composite object has been destroyed, cleared! " + this.m_hoverOverObject.GetEntityID());
			}
			this.m_hoverOverObject = null;
		}
		// The old prefab instance is redrawn only when the cursor has moved to something else,
		// which removes its highlight.
		if (hoverOverObject != entityUnderCursor && hoverOverObject is PrefabInstance)
		{
			(hoverOverObject as PrefabInstance).DirtyAllObjects(Hospital.Instance.GetCurrentFloor());
		}
		else if (this.m_hoverOverObject is TileObject)
		{
			TileObject tileObject = (TileObject)this.m_hoverOverObject;
			// A tile object that is missing a requirement is listed for validation only while the
			// building panel shows the OBJECTS category, and the object buttons are refreshed to
			// match.
			if (tileObject.m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT && this.m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.OBJECTS)
			{
				this.m_objectsToValidateObjects.Add(tileObject);
				this.UpdateObjectButtons();
			}
			Vector2i rotatedPositionInverse = IsometricCameraUtils.GetRotatedPositionInverse(tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y);
			this.UpdateTileSelection(rotatedPositionInverse, rotatedPositionInverse, SelectionValidationHighlighting.VALID, true, false);
		}
		else if (this.m_hoverOverObject is CompositeObject)
		{
			// The composite's highlight is the bounding box of all its parts in camera-rotated
			// coordinates. It is marked VALID when the composite can be deleted and INVALID
			// otherwise.
			bool hasMissingRequirement = false;
			CompositeObject compositeObject = (CompositeObject)this.m_hoverOverObject;
			// The min and max start at opposite extremes so that the first part sets all four. For
			// example, parts at (2,3) and (4,3) give a box from (2,3) to (4,3).
			int minX = int.MaxValue;
			int minY = int.MaxValue;
			int maxX = int.MinValue;
			int maxY = int.MinValue;
			foreach (EntityIDPointer<TileObject> current in compositeObject.m_compositeObjectPersistentData.m_parts)
			{
				if (current.GetEntity().m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT)
				{
					this.m_objectsToValidateObjects.Add(current.GetEntity());
					hasMissingRequirement = true;
				}
				Vector2i partPosition = IsometricCameraUtils.GetRotatedPositionInverse(current.GetEntity().m_state.m_position.m_x, current.GetEntity().m_state.m_position.m_y);
				if (partPosition.m_x > maxX)
				{
					maxX = partPosition.m_x;
				}
				if (partPosition.m_y > maxY)
				{
					maxY = partPosition.m_y;
				}
				if (partPosition.m_x < minX)
				{
					minX = partPosition.m_x;
				}
				if (partPosition.m_y < minY)
				{
					minY = partPosition.m_y;
				}
			}
			this.UpdateTileSelection(new Vector2i(minX, minY), new Vector2i(maxX, maxY), compositeObject.CanBeDeleted() ? SelectionValidationHighlighting.VALID : SelectionValidationHighlighting.INVALID, true, false);
			if (hasMissingRequirement && BuildingPanelController.Instance != null && BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.OBJECTS)
			{
				this.UpdateObjectButtons();
			}
		}
		if (this.m_hoverOverObject != null)
		{
			if (this.m_hoverOverObject is CompositeObject)
			{
				(this.m_hoverOverObject as CompositeObject).DirtyAllParts(Hospital.Instance.GetCurrentFloor());
			}
			// Once the cursor leaves the old target, its validation entries are cleared and the
			// object buttons are refreshed.
			if (entityUnderCursor != this.m_hoverOverObject)
			{
				this.m_objectsToValidateObjects.Clear();
				if (BuildingPanelController.Instance != null && BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.OBJECTS)
				{
					this.UpdateObjectButtons();
				}
			}
			if (this.m_hoverOverObject is TileObject)
			{
				Vector2i position = (this.m_hoverOverObject as TileObject).m_state.m_position;
				// A single tile object also dirties its grid cell, so that cell is redrawn along
				// with the object.
				Hospital.Instance.GetCurrentFloor().m_tileObjects[position.m_x, position.m_y].SetDirty(true);
			}
			this.m_hoverOverObject.SetDirty(true);
		}
		if (entityUnderCursor != null)
		{
			// A tile inside a prefab or a composite promotes the hover to that parent, and all of
			// the parent's objects are dirtied so they highlight together.
			if (entityUnderCursor is TileObject && (entityUnderCursor as TileObject).m_state.m_prefabParent != null)
			{
				PrefabInstance prefabInstance = (entityUnderCursor as TileObject).m_state.m_prefabParent.GetEntity();
				this.m_hoverOverObject = prefabInstance;
				prefabInstance.DirtyAllObjects(Hospital.Instance.GetCurrentFloor());
			}
			else if (entityUnderCursor is TileObject && (entityUnderCursor as TileObject).m_state.m_compositeParent != null)
			{
				CompositeObject parentCompositeObject = (entityUnderCursor as TileObject).m_state.m_compositeParent.GetEntity();
				this.m_hoverOverObject = parentCompositeObject;
				parentCompositeObject.DirtyAllParts(Hospital.Instance.GetCurrentFloor());
			}
			else if (entityUnderCursor is Room && ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
			{
				Room room = (Room)entityUnderCursor;
				// Validation lines are joined with ", ", and the last two characters are then
				// dropped. For example, "A\nB\n" becomes "A, B, " and then "A, B". An empty text
				// shows only the localized room type.
				string text = room.GetValidationText().Replace("\n", ", ");
				this.m_buildingPanel.GetComponent<BuildingPanelController>().m_panelDayNight.SetActive(false);
				if (text.Length > 0)
				{
					this.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry) + ": " + text.Substring(0, text.Length - 2));
				}
				else
				{
					this.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry));
				}
				this.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(room.m_roomPersistentData.m_roomType.Entry.IconIndex);
				this.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().Update();
				// In logistics mode a hovered room also hides the day/night panel and shows the
				// room type's icon in the status bar.
				this.m_hoverOverObject = entityUnderCursor;
				entityUnderCursor.SetDirty(true);
			}
			else
			{
				this.m_hoverOverObject = entityUnderCursor;
				entityUnderCursor.SetDirty(true);
			}
		}
		else
		{
			this.m_hoverOverObject = null;
		}
		// When characters is true, a character hit by the raycast replaces the hover target.
		// Without one, the hover falls back to the tile entity found earlier.
		if (characters)
		{
			Entity character = this.RayCastCharacter(mouseCoords);
			this.m_hoverOverObject = character;
			if (this.m_hoverOverObject == null && entityUnderCursor != null)
			{
				this.m_hoverOverObject = entityUnderCursor;
				this.m_hoverOverObject.SetDirty(true);
			}
		}
	}

	/// <summary>
	/// Converts the cursor tile into floor coordinates and asks that cell for its top object,
	/// passing the modifier and whether the editor is deleting or cloning. Outside logistics mode,
	/// the object is returned, or its prefab or composite parent, and it is dirtied. When no object
	/// is chosen, the room tile at that cell is returned. When neither exists, the result is null.
	/// </summary>
	private Entity GetEntityUnderCursor(MapEditorUIController.ObjectPickerModifier objectPickerModifier)
	{
		Entity result = null;
		Vector2i tilePosition = this.GetTilePosition();
		Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(tilePosition.m_x, tilePosition.m_y);
		TileObject topObject = Hospital.Instance.GetCurrentFloor().m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].GetTopObject(objectPickerModifier, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.DeletingObjects, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningObject);
		if (topObject != null && ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS)
		{
			if (topObject.m_state.m_prefabParent != null)
			{
				result = topObject.m_state.m_prefabParent.GetEntity();
				topObject.m_state.m_prefabParent.GetEntity().DirtyAllObjects(Hospital.Instance.GetCurrentFloor());
			}
			else if (topObject.m_state.m_compositeParent != null)
			{
				result = topObject.m_state.m_compositeParent.GetEntity();
				topObject.m_state.m_compositeParent.GetEntity().DirtyAllParts(Hospital.Instance.GetCurrentFloor());
			}
			else
			{
				result = topObject;
				Hospital.Instance.GetCurrentFloor().m_tileObjects[tilePosition.m_x, tilePosition.m_y].SetDirty(true);
			}
		}
		else if (Hospital.Instance.GetCurrentFloor().m_roomTiles[rotatedPosition.m_x, rotatedPosition.m_y] != null)
		{
			result = Hospital.Instance.GetCurrentFloor().m_roomTiles[rotatedPosition.m_x, rotatedPosition.m_y];
		}
		return result;
	}

	/// <summary>
	/// Acts only in the logistics, building and building-floors modes, and only for room types that
	/// have building-mode filter tags. It switches to building mode and remembers the room for
	/// IsRoomHighlighted. It then raises the room-selected event, opens the OBJECTS category and
	/// filters the object list by the room's tags.
	/// </summary>
	private void SelectRoomToValidate(Room room)
	{
		if (ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS)
		{
			if (room.m_roomPersistentData.m_roomType.Entry.BuildingModeFilterTags != null && room.m_roomPersistentData.m_roomType.Entry.BuildingModeFilterTags.Length > 0)
			{
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				this.m_roomToValidateObjects = room;
				GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
				{
					m_eventType = GlobalEventType.GAME_MODE_ROOM_SELECTED
				});
				this.m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
				BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.OBJECTS, string.Empty);
				this.SetObjectFilter(room.m_roomPersistentData.m_roomType.Entry.BuildingModeFilterTags);
			}
		}
	}

	/// <summary>
	/// Clearing the room makes IsRoomHighlighted false for every non-null room.
	/// </summary>
	public void ResetRoomToValidate()
	{
		this.m_roomToValidateObjects = null;
	}

	public bool IsRoomHighlighted(Room room)
	{
		return this.m_roomToValidateObjects == room;
	}

	/// <summary>
	/// Draws two crosshair lines that span the whole floor through the current position. LongEdge
	/// mode uses the edge position and line geometry. Other modes use the tile position, or the
	/// placement position while an object is being placed.
	/// </summary>
	private void UpdateCrosshair()
	{
		Floor currentFloor = Hospital.Instance.GetCurrentFloor();
		if (this.m_mouseMode == MapEditorUIController.MouseSelectionMode.LongEdge)
		{
			Vector2i edgePosition = this.GetEdgePosition();
			MapEditorController.sm_instance.CurrentFloorRenderer.CreateLineSelectionGeometry(new Vector2i(0, edgePosition.m_y), new Vector2i(currentFloor.Size.m_x - 1, edgePosition.m_y), this.m_crosshairSelectionObjectSENW);
			MapEditorController.sm_instance.CurrentFloorRenderer.CreateLineSelectionGeometry(new Vector2i(edgePosition.m_x, 0), new Vector2i(edgePosition.m_x, currentFloor.Size.m_y - 1), this.m_crosshairSelectionObjectSWNE);
		}
		else
		{
			Vector2i position = (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject) ? this.m_objectPlacementPosition : this.GetTilePosition();
			MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometry(new Vector2i(0, position.m_y), new Vector2i(currentFloor.Size.m_x - 1, position.m_y), this.m_crosshairSelectionObjectSENW, 463, SelectionValidationHighlighting.VALID, false, false, default(Color?), false);
			MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometry(new Vector2i(position.m_x, 0), new Vector2i(position.m_x, currentFloor.Size.m_y - 1), this.m_crosshairSelectionObjectSWNE, 463, SelectionValidationHighlighting.VALID, false, false, default(Color?), false);
		}
	}

	/// <summary>
	/// The mouse counts as over the UI when a dialog is open, or when the building panel is active
	/// and either reports the cursor or still has a pending UI delay. It also counts when any
	/// blocking panel's rectangle contains the mouse.
	/// </summary>
	private bool IsMouseInUI()
	{
		if (InGameMenuController.Instance != null && InGameMenuController.Instance.m_activeDialogType != DialogType.None)
		{
			return true;
		}
		if (BuildingPanelController.Instance != null && BuildingPanelController.Instance.gameObject.activeInHierarchy && (BuildingPanelController.Instance.m_isCursorOver || BuildingPanelController.Instance.m_UIDelay > 0))
		{
			return true;
		}
		Vector2 mousePosition = Input.mousePosition;
		foreach (GameObject panel in this.m_panelsBlockingInput)
		{
			if (MapEditorUIController.BlocksMouse(mousePosition, panel))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A panel counts as closable only if it has a DraggablePanelController that is not pinned, has
	/// no PopupPanelController, and is active.
	/// </summary>
	public bool AnyClosablePanelActive()
	{
		foreach (GameObject panel in this.m_panelsBlockingInput)
		{
			if (panel.GetComponent<DraggablePanelController>() != null && !panel.GetComponent<DraggablePanelController>().m_pinned && panel.GetComponent<PopupPanelController>() == null && panel.activeInHierarchy)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// GetWorldCorners fills the corners starting at bottom-left, so index 0 is the minimum and
	/// index 2 is the maximum. The comparisons are strict, so a mouse exactly on the border is not
	/// blocked. Inactive panels never block.
	/// </summary>
	public static bool BlocksMouse(Vector2 mousePosition, GameObject panel)
	{
		if (!panel.activeInHierarchy)
		{
			return false;
		}
		RectTransform component = panel.GetComponent<RectTransform>();
		Vector3[] array = new Vector3[4];
		component.GetWorldCorners(array);
		return mousePosition.x > array[0].x && mousePosition.x < array[2].x && mousePosition.y > array[0].y && mousePosition.y < array[2].y;
	}

	/// <summary>
	/// Maps the mouse from screen to world to isometric tile coordinates on the current floor,
	/// rounding by adding 0.5 before the int cast. For example, 3.4 becomes tile 3 and 3.6 becomes
	/// tile 4. The result is then checked against the floor size.
	/// </summary>
	private bool IsMouseOutOfBounds()
	{
		Vector2 point = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
		Vector2 worldPosition = IsometricUtils.IsometricToWorld(point, Hospital.Instance.m_currentFloorIndex);
		Vector2i tilePosition = new Vector2i((int)(worldPosition.x + 0.5f), (int)(worldPosition.y + 0.5f));
		return tilePosition.m_x < 0 || tilePosition.m_y < 0 || tilePosition.m_x > Hospital.Instance.GetCurrentFloor().Size.m_x - 1 || tilePosition.m_y > Hospital.Instance.GetCurrentFloor().Size.m_y - 1;
	}
}
