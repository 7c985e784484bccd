/*
 * Builds the map editor's palette buttons: room buttons for the active department, paged object
 * buttons, and prefab buttons from the database or from saved prefabs. UpdateObjectButtons clears
 * the old buttons and then runs one or more passes, one per requirement class. Each pass passes a
 * running counter through the per-kind helpers. A helper creates a button only when the counter
 * falls inside the current page window, but it advances the counter for every item that qualifies,
 * so the final count gives the page count and panel height. When a room is being validated, its
 * missing-tag data and the missing requirements of m_objectsToValidateObjects add warning flags to
 * each button. IsRequired and the GetColorSet overloads supply the classification and the tint.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public partial class MapEditorUIController : MonoBehaviour
{
	/// <summary>
	/// Rebuilds the room buttons in four groups: clinic rooms with MinCount above zero, optional
	/// clinic rooms, required hospitalization rooms, then optional hospitalization rooms. Each
	/// optional group starts on a fresh row of four slots.
	/// </summary>
	public void UpdateRoomButtons()
	{
		foreach (GameObject roomButton in this.m_roomButtons)
		{
			// DestroyImmediate removes the old buttons at once rather than at the end of the
			// frame, so they are gone before the list is cleared and refilled.
			UnityEngine.Object.DestroyImmediate(roomButton);
		}
		this.m_roomButtons.Clear();
		GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
		int buttonIndex = 0;
		// With no clinic requirement list the method returns with no buttons at all, so
		// hospitalization rooms are not shown either.
		if (departmentType.RequiredRoomsClinic == null)
		{
			return;
		}
		foreach (GameDBDepartmentRoomRequirement clinicRequirement in departmentType.RequiredRoomsClinic)
		{
			if (clinicRequirement.MinCount > 0)
			{
				this.CreateRoomButton(buttonIndex++, clinicRequirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), IconManager.Instance.GetIcon(clinicRequirement.RoomDatabaseEntryRef.Entry.IconIndex));
			}
		}
		// Moves the index to the start of the next row of four. For example, 5 buttons give
		// (4)/4*4+4 = 8, and 4 buttons give 3/4*4+4 = 4. With 0 buttons, -1/4 truncates to 0 in
		// C#, giving 4, so an empty group still leaves one blank row.
		buttonIndex = (buttonIndex - 1) / 4 * 4 + 4;
		foreach (GameDBDepartmentRoomRequirement optionalClinicRequirement in departmentType.RequiredRoomsClinic)
		{
			if (optionalClinicRequirement.MinCount == 0)
			{
				// Optional rooms that insurance locks use the icon at IconIndex + 1 instead of
				// IconIndex.
				bool isLocked = InsuranceManager.Instance.IsRoomLocked(optionalClinicRequirement.RoomDatabaseEntryRef.Entry);
				this.CreateRoomButton(buttonIndex++, optionalClinicRequirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), IconManager.Instance.GetIcon(optionalClinicRequirement.RoomDatabaseEntryRef.Entry.IconIndex + (isLocked ? 1 : 0)));
			}
		}
		// The hospitalization list has its own null check because a department may define clinic
		// rooms without it.
		if (departmentType.RequiredRoomsHospitalization != null)
		{
			foreach (GameDBDepartmentRoomRequirement hospitalizationRequirement in departmentType.RequiredRoomsHospitalization)
			{
				if (hospitalizationRequirement.MinCount > 0)
				{
					this.CreateRoomButton(buttonIndex++, hospitalizationRequirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), IconManager.Instance.GetIcon(hospitalizationRequirement.RoomDatabaseEntryRef.Entry.IconIndex));
				}
			}
		}
		// Same row rounding as above. It runs even when the hospitalization list is null, but
		// nothing is placed after it in that case.
		buttonIndex = (buttonIndex - 1) / 4 * 4 + 4;
		if (departmentType.RequiredRoomsHospitalization != null)
		{
			foreach (GameDBDepartmentRoomRequirement optionalHospitalizationRequirement in departmentType.RequiredRoomsHospitalization)
			{
				if (optionalHospitalizationRequirement.MinCount == 0)
				{
					bool isLocked = InsuranceManager.Instance.IsRoomLocked(optionalHospitalizationRequirement.RoomDatabaseEntryRef.Entry);
					this.CreateRoomButton(buttonIndex++, optionalHospitalizationRequirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), IconManager.Instance.GetIcon(optionalHospitalizationRequirement.RoomDatabaseEntryRef.Entry.IconIndex + (isLocked ? 1 : 0)));
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the object palette page for m_page and sets m_pageCount, the page label, the panel
	/// size and m_totalObjectCount. The order of passes and helpers fixes the button order:
	/// required, then optional, then other. Within each pass, the room's own list comes before the
	/// general catalog.
	/// </summary>
	public void UpdateObjectButtons()
	{
		// Text is hidden only when the first filter is "ui_decals". Null or empty filters keep the
		// text.
		bool showText = this.m_objectFilters == null || this.m_objectFilters.Length == 0 || this.m_objectFilters[0] != "ui_decals";
		foreach (GameObject objectButton in this.m_objectButtons)
		{
			GameObjectManager.DestroyGameObject(objectButton);
		}
		this.m_objectButtons.Clear();
		int buttonCount = 0;
		// The page window is the half-open range [startIndex, endIndex). For example, page 2 with
		// 20 objects per page covers counter values 40 to 59.
		int startIndex = this.m_page * UIManager.Instance.GetObjectsPerPage();
		int endIndex = (this.m_page + 1) * UIManager.Instance.GetObjectsPerPage();
		// With a room under validation there are three passes, one per class. Without one there is
		// a single OTHER pass, and the catalog helpers then skip the class check entirely.
		MapEditorUIController.ObjectFiltering[] filterings = (this.m_roomToValidateObjects.GetEntity() != null) ? new MapEditorUIController.ObjectFiltering[]
		{
			MapEditorUIController.ObjectFiltering.REQURED,
			MapEditorUIController.ObjectFiltering.OPTIONAL,
			MapEditorUIController.ObjectFiltering.OTHER
		} : new MapEditorUIController.ObjectFiltering[]
		{
			MapEditorUIController.ObjectFiltering.OTHER
		};
		// Both lookups use the current selection's ID. The results let the room helper flag room
		// objects that the selected object or composite needs.
		GameDBObject selectedObjectType = string.IsNullOrEmpty(MapEditorController.sm_instance.m_currentObjectDatabaseID) ? null : Database.Instance.GetEntry<GameDBObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
		GameDBCompositeObject selectedCompositeObjectType = string.IsNullOrEmpty(MapEditorController.sm_instance.m_currentObjectDatabaseID) ? null : Database.Instance.GetEntry<GameDBCompositeObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
		foreach (MapEditorUIController.ObjectFiltering showRequired in filterings)
		{
			// The room helpers run before the catalog helpers in each pass. The catalog helpers
			// skip anything in the room's required lists, so no item is counted twice.
			if (this.m_roomToValidateObjects.GetEntity() != null)
			{
				buttonCount = this.UpdateCompositeObjectButtonsForRoom(buttonCount, startIndex, endIndex, showRequired, showText);
				buttonCount = this.UpdateObjectButtonsForRoom(selectedObjectType, selectedCompositeObjectType, buttonCount, startIndex, endIndex, showRequired, showText);
				buttonCount = this.UpdatePrefabButtonsForRoom(buttonCount, startIndex, endIndex, showRequired, showText);
			}
			buttonCount = this.UpdateCompositeObjectButtons(buttonCount, startIndex, endIndex, showRequired, showText);
			buttonCount = this.UpdateObjectButtons(buttonCount, startIndex, endIndex, showRequired, showText);
			// Database prefabs are added only in the OTHER pass, so each prefab gets at most one
			// slot.
			if (showRequired == MapEditorUIController.ObjectFiltering.OTHER)
			{
				buttonCount = this.UpdatePrefabButtons(buttonCount, startIndex, endIndex, showText);
			}
		}
		// Integer page count that is never below 1. For example, 0 buttons give -1/20 + 1 = 1
		// page, and 41 buttons with 20 per page give 40/20 + 1 = 3 pages.
		this.m_pageCount = (buttonCount - 1) / UIManager.Instance.GetObjectsPerPage() + 1;
		// Rounds up to whole rows. For example, 13 buttons with 6 per row give (13+5)/6 = 3 rows.
		int rowCount = (buttonCount + UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		this.SetPageButtonsActive(this.m_pageCount > 1);
		// The label starts with the localized name of the validated room type, or is empty when no
		// room is set.
		string roomName = (this.m_roomToValidateObjects != null && this.m_roomToValidateObjects.GetEntity() != null) ? StringTable.GetInstance().GetLocalizedText(this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) : string.Empty;
		if (this.m_pageCount > 1)
		{
			this.m_textPage.GetComponent<Text>().text = string.Concat(new object[]
			{
				roomName,
				" ",
				this.m_page + 1,
				"/",
				this.m_pageCount
			});
			// When there are several pages, the panel height is fixed at a full page's rows, so
			// the last page does not shrink the panel.
			rowCount = UIManager.Instance.GetObjectsPerPage() / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		}
		else
		{
			this.m_textPage.GetComponent<Text>().text = roomName;
		}
		this.m_objectPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(this.m_objectPanel.GetComponent<RectTransform>().sizeDelta.x, (float)(rowCount * UISettings.Instance.BUILDING_MODE_SPACING_Y_OBJECTS + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM_OBJECTS));
		// Moves the panel down by half its new height, so its position follows the size just set.
		this.m_objectPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -this.m_objectPanel.GetComponent<RectTransform>().sizeDelta.y / 2f);
		// This is the total across all pages, not the number of buttons created for this page.
		this.m_totalObjectCount = buttonCount;
	}

	/// <summary>
	/// Counts the room type's required composite objects that fall in the current class and creates
	/// buttons for those inside the page window. Each button gets a missing count, an
	/// optional-missing flag, and a required-by-other flag. It returns the advanced counter for the
	/// next helper.
	/// </summary>
	private int UpdateCompositeObjectButtonsForRoom(int buttonCounter, int startIndex, int endIndex, MapEditorUIController.ObjectFiltering showRequired, bool showText)
	{
		foreach (GameDBCompositeObject compositeObjectType in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredCompositeObjectsCached)
		{
			int missingCount = 0;
			bool optionalMissing = false;
			bool requiredByOther = false;
			// m_missingOptionalTags is read without its own null check, so it is expected to exist
			// whenever m_missingTags does.
			if (this.m_roomToValidateObjects.GetEntity() != null && this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
			{
				foreach (string missingTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
				{
					// Only the first missing tag that the composite carries sets missingCount.
					// Later matching tags are ignored.
					if (compositeObjectType.HasTag(missingTag))
					{
						missingCount = this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[missingTag];
						break;
					}
				}
				foreach (string optionalTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
				{
					if (compositeObjectType.HasTag(optionalTag))
					{
						// The flag is set only when the first matching optional tag still has a
						// count above zero.
						optionalMissing = (this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[optionalTag] > 0);
						break;
					}
				}
				if (this.m_objectsToValidateObjects != null)
				{
					foreach (EntityIDPointer<TileObject> objectPointer in this.m_objectsToValidateObjects)
					{
						if (objectPointer.GetEntity() != null)
						{
							foreach (string missingRequirement in objectPointer.GetEntity().GetMissingRequirements())
							{
								if (compositeObjectType.HasTag(missingRequirement))
								{
									requiredByOther = true;
									// This break leaves only the inner loop. The outer loop still
									// visits the other objects, but the flag stays true once it is
									// set.
									break;
								}
							}
						}
					}
				}
			}
			// Items of another class are neither created nor counted in this pass. They are
			// counted in their own pass.
			if (this.IsRequired(compositeObjectType, this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == showRequired)
			{
				// Items before or after the page window still advance the counter, which keeps the
				// page count correct.
				if (buttonCounter >= startIndex && buttonCounter < endIndex)
				{
					GameDBColorSet colorSet = MapEditorUIController.GetColorSet(compositeObjectType);
					// The position is page-relative. The flag before missingCount marks the button
					// as a composite, and the selected state is found by comparing with the
					// editor's current object ID.
					this.CreateObjectButton(buttonCounter - startIndex, compositeObjectType.IconIndex, (compositeObjectType.CustomIconAssetRef != null) ? compositeObjectType.CustomIconAssetRef.Entry.DatabaseID.ToString() : string.Empty, compositeObjectType.DatabaseID.ToString(), false, compositeObjectType.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID, true, missingCount, optionalMissing, requiredByOther, MapEditorController.GetUnityColor(colorSet.Colors[this.m_materialColorObjects[colorSet]]), showText, null);
				}
				buttonCounter++;
			}
		}
		return buttonCounter;
	}

	/// <summary>
	/// Does the same for the room type's required single objects. It also flags an object as
	/// required-by-other when the currently selected object, or any part of a selected composite,
	/// needs it in this room. Objects marked PartOfCompositeObject get no button of their own.
	/// </summary>
	private int UpdateObjectButtonsForRoom(GameDBObject selectedObjectType, GameDBCompositeObject selectedCompositeObjectType, int buttonCounter, int startIndex, int endIndex, MapEditorUIController.ObjectFiltering showRequired, bool showText)
	{
		foreach (GameDBObject objectType in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredObjectsCached)
		{
			if (!objectType.PartOfCompositeObject)
			{
				int missingCount = 0;
				bool optionalMissing = false;
				bool requiredByOther = false;
				if (this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
				{
					foreach (string missingTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
					{
						if (objectType.HasTag(missingTag))
						{
							missingCount = this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[missingTag];
							break;
						}
					}
					foreach (string optionalTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
					{
						if (objectType.HasTag(optionalTag))
						{
							optionalMissing = (this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[optionalTag] > 0);
							break;
						}
					}
					if (this.m_objectsToValidateObjects != null)
					{
						foreach (EntityIDPointer<TileObject> objectPointer in this.m_objectsToValidateObjects)
						{
							if (objectPointer.GetEntity() == null)
							{
								continue;
							}
							foreach (string missingRequirement in objectPointer.GetEntity().GetMissingRequirements())
							{
								if (objectType.HasTag(missingRequirement))
								{
									requiredByOther = true;
									break;
								}
							}
						}
					}
					// A RequiredObjectsInRoom entry applies when its RoomTag is empty or the room
					// type carries that tag. The listed object is then flagged if it has the
					// entry's Tag.
					if (selectedObjectType != null)
					{
						if (selectedObjectType.RequiredObjectsInRoom != null)
						{
							foreach (GameDBRequiredObject requiredObject in selectedObjectType.RequiredObjectsInRoom)
							{
								if (string.IsNullOrEmpty(requiredObject.RoomTag) || this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(requiredObject.RoomTag))
								{
									if (objectType.HasTag(requiredObject.Tag))
									{
										requiredByOther = true;
									}
								}
							}
						}
						if (selectedObjectType.ConnectedSlots != null)
						{
							foreach (GameDBConnectedSlot connectedSlot in selectedObjectType.ConnectedSlots)
							{
								if (string.IsNullOrEmpty(connectedSlot.RoomTag) || this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag))
								{
									// A connected slot flags the object only when the slot is
									// Required and the object has at least one of the slot's
									// AllowedTags.
									if (connectedSlot.Required && objectType.HasAnyTag(connectedSlot.AllowedTags))
									{
										requiredByOther = true;
									}
								}
							}
						}
					}
					// Runs the same two checks for every part of the selected composite, using
					// each part's object entry.
					if (selectedCompositeObjectType != null)
					{
						foreach (GameDBCompositeObjectPart compositeObjectPart in selectedCompositeObjectType.CompositeObjectParts)
						{
							if (compositeObjectPart.ObjectRef.Entry.RequiredObjectsInRoom != null)
							{
								foreach (GameDBRequiredObject partRequiredObject in compositeObjectPart.ObjectRef.Entry.RequiredObjectsInRoom)
								{
									if (string.IsNullOrEmpty(partRequiredObject.RoomTag) || this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(partRequiredObject.RoomTag))
									{
										if (objectType.HasTag(partRequiredObject.Tag))
										{
											requiredByOther = true;
										}
									}
								}
							}
							if (compositeObjectPart.ObjectRef.Entry.ConnectedSlots != null)
							{
								foreach (GameDBConnectedSlot partConnectedSlot in compositeObjectPart.ObjectRef.Entry.ConnectedSlots)
								{
									if (string.IsNullOrEmpty(partConnectedSlot.RoomTag) || this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(partConnectedSlot.RoomTag))
									{
										if (partConnectedSlot.Required && objectType.HasAnyTag(partConnectedSlot.AllowedTags))
										{
											requiredByOther = true;
										}
									}
								}
							}
						}
					}
				}
				if (this.IsRequired(objectType, this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == showRequired)
				{
					if (buttonCounter >= startIndex && buttonCounter < endIndex)
					{
						GameDBColorSet colorSet = MapEditorUIController.GetColorSet(objectType);
						// A non-empty name override is passed on as a glossary ID. An empty or
						// null override becomes null.
						string missingGlossaryId = !string.IsNullOrEmpty(objectType.NameLocIDOverride) ? objectType.NameLocIDOverride : null;
						this.CreateObjectButton(buttonCounter - startIndex, objectType.IconIndex, (objectType.CustomIconAssetRef != null) ? objectType.CustomIconAssetRef.Entry.DatabaseID.ToString() : string.Empty, objectType.DatabaseID.ToString(), false, objectType.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID, false, missingCount, optionalMissing, requiredByOther, MapEditorController.GetUnityColor(colorSet.Colors[this.m_materialColorObjects[colorSet]]), showText, missingGlossaryId);
					}
					buttonCounter++;
				}
			}
		}
		return buttonCounter;
	}

	/// <summary>
	/// Does the same for the room type's required prefab objects, without the required-by-other
	/// checks. These buttons are never shown as selected, and they are tinted from
	/// m_currentColorSetObjects rather than a per-prefab color set.
	/// </summary>
	private int UpdatePrefabButtonsForRoom(int buttonCounter, int startIndex, int endIndex, MapEditorUIController.ObjectFiltering showRequired, bool showText)
	{
		foreach (GameDBPrefabObject prefabType in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredPrefabObjectsCached)
		{
			int missingCount = 0;
			bool optionalMissing = false;
			if (this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
			{
				foreach (string missingTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
				{
					if (prefabType.HasTag(missingTag))
					{
						missingCount = this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[missingTag];
						break;
					}
				}
				foreach (string optionalTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
				{
					if (prefabType.HasTag(optionalTag))
					{
						optionalMissing = (this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[optionalTag] > 0);
						break;
					}
				}
			}
			if (this.IsRequired(prefabType, this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == showRequired)
			{
				if (buttonCounter >= startIndex && buttonCounter < endIndex)
				{
					GameDBColorSet colorSet = this.m_currentColorSetObjects;
					// The prefab's own ID goes in the position where the other helpers pass a
					// custom icon ID, the object ID is null, and the prefab flag is true.
					this.CreateObjectButton(buttonCounter - startIndex, prefabType.IconIndex, prefabType.DatabaseID.ToString(), null, true, false, false, missingCount, optionalMissing, false, MapEditorController.GetUnityColor(colorSet.Colors[this.m_materialColorObjects[colorSet]]), showText, null);
				}
				buttonCounter++;
			}
		}
		return buttonCounter;
	}

	/// <summary>
	/// Walks the sorted composite catalog. It keeps entries that match m_objectFilters (null
	/// matches all) and skips any already listed in the room's required composites, because the
	/// room helper counted those.
	/// </summary>
	private int UpdateCompositeObjectButtons(int buttonCounter, int startIndex, int endIndex, MapEditorUIController.ObjectFiltering showRequired, bool showText)
	{
		foreach (GameDBCompositeObject compositeObjectType in this.m_compositeObjectsSorted)
		{
			if (this.m_objectFilters == null || compositeObjectType.HasAnyTag(this.m_objectFilters))
			{
				if (!(this.m_roomToValidateObjects.GetEntity() != null) || !this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredCompositeObjectsCached.Contains(compositeObjectType))
				{
					int missingCount = 0;
					bool optionalMissing = false;
					if (this.m_roomToValidateObjects.GetEntity() != null && this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
					{
						foreach (string missingTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
						{
							if (compositeObjectType.HasTag(missingTag))
							{
								missingCount = this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[missingTag];
								break;
							}
						}
						foreach (string optionalTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
						{
							if (compositeObjectType.HasTag(optionalTag))
							{
								optionalMissing = (this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[optionalTag] > 0);
								break;
							}
						}
					}
					// With no room, every composite that passes the filter is counted. This is why
					// UpdateObjectButtons runs only one pass in that case.
					if (this.m_roomToValidateObjects.GetEntity() == null || (this.m_roomToValidateObjects.GetEntity() != null && this.IsRequired(compositeObjectType, this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == showRequired))
					{
						if (buttonCounter >= startIndex && buttonCounter < endIndex)
						{
							GameDBColorSet colorSet = MapEditorUIController.GetColorSet(compositeObjectType);
							int colorIndex = this.m_materialColorObjects[colorSet];
							// A stored palette index past the end of the color set logs a warning
							// and falls back to color 0, so a stale index cannot go out of range
							// here.
							if (colorIndex >= colorSet.Colors.Length)
							{
								UnityEngine.Debug.LogWarning("Palette out of range " + colorIndex);
								colorIndex = 0;
							}
							this.CreateObjectButton(buttonCounter - startIndex, compositeObjectType.IconIndex, (compositeObjectType.CustomIconAssetRef != null) ? compositeObjectType.CustomIconAssetRef.Entry.DatabaseID.ToString() : string.Empty, compositeObjectType.DatabaseID.ToString(), false, compositeObjectType.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID, true, missingCount, optionalMissing, false, MapEditorController.GetUnityColor(colorSet.Colors[colorIndex]), showText, null);
						}
						buttonCounter++;
					}
				}
			}
		}
		return buttonCounter;
	}

	/// <summary>
	/// Walks the sorted object catalog with the same filter, exclusion and paging rules as the
	/// composite catalog. It also sets the required-by-other flag from the validated objects'
	/// missing requirements, but it has no selected-object checks.
	/// </summary>
	private int UpdateObjectButtons(int buttonCounter, int startIndex, int endIndex, MapEditorUIController.ObjectFiltering showRequired, bool showText)
	{
		foreach (GameDBObject objectType in this.m_objectsSorted)
		{
			if (!objectType.PartOfCompositeObject)
			{
				if (this.m_objectFilters == null || objectType.HasAnyTag(this.m_objectFilters))
				{
					if (!(this.m_roomToValidateObjects.GetEntity() != null) || !this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredObjectsCached.Contains(objectType))
					{
						int missingCount = 0;
						bool optionalMissing = false;
						bool requiredByOther = false;
						if (this.m_roomToValidateObjects.GetEntity() != null && this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
						{
							foreach (string missingTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
							{
								if (objectType.HasTag(missingTag))
								{
									missingCount = this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[missingTag];
									break;
								}
							}
							foreach (string optionalTag in this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
							{
								if (objectType.HasTag(optionalTag))
								{
									optionalMissing = (this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[optionalTag] > 0);
									break;
								}
							}
							if (this.m_objectsToValidateObjects != null)
							{
								foreach (EntityIDPointer<TileObject> objectPointer in this.m_objectsToValidateObjects)
								{
									if (objectPointer.GetEntity() == null)
									{
										continue;
									}
									foreach (string missingRequirement in objectPointer.GetEntity().GetMissingRequirements())
									{
										if (objectType.HasTag(missingRequirement))
										{
											requiredByOther = true;
											break;
										}
									}
								}
							}
						}
						if (this.m_roomToValidateObjects.GetEntity() == null || (this.m_roomToValidateObjects.GetEntity() != null && this.IsRequired(objectType, this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == showRequired))
						{
							if (buttonCounter >= startIndex && buttonCounter < endIndex)
							{
								GameDBColorSet colorSet = MapEditorUIController.GetColorSet(objectType);
								int colorIndex = this.m_materialColorObjects[colorSet];
								if (colorIndex >= colorSet.Colors.Length)
								{
									UnityEngine.Debug.LogWarning("Palette out of range " + colorIndex);
									colorIndex = 0;
								}
								string missingGlossaryId = !string.IsNullOrEmpty(objectType.NameLocIDOverride) ? objectType.NameLocIDOverride : null;
								this.CreateObjectButton(buttonCounter - startIndex, objectType.IconIndex, (objectType.CustomIconAssetRef != null) ? objectType.CustomIconAssetRef.Entry.DatabaseID.ToString() : string.Empty, objectType.DatabaseID.ToString(), false, objectType.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID, false, missingCount, optionalMissing, requiredByOther, MapEditorController.GetUnityColor(colorSet.Colors[colorIndex]), showText, missingGlossaryId);
							}
							buttonCounter++;
						}
					}
				}
			}
		}
		return buttonCounter;
	}

	/// <summary>
	/// Adds a button for every database prefab that matches the filters and is not in the room's
	/// required prefab list. A button counts as selected when it is the prefab held by
	/// PrefabManager, and it never carries missing or warning flags.
	/// </summary>
	private int UpdatePrefabButtons(int buttonCounter, int startIndex, int endIndex, bool showText)
	{
		foreach (GameDBPrefabObject prefabType in Database.Instance.GetEntries<GameDBPrefabObject>())
		{
			if (this.m_objectFilters == null || prefabType.HasAnyTag(this.m_objectFilters))
			{
				// Prefab types are not split by requirement class. The caller runs this only in
				// the OTHER pass, so each prefab is counted once.
				if (!(this.m_roomToValidateObjects.GetEntity() != null) || !this.m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredPrefabObjectsCached.Contains(prefabType))
				{
					if (buttonCounter >= startIndex && buttonCounter < endIndex)
					{
						bool isSelected = PrefabManager.sm_instance.m_selectedGameDBPrefab == prefabType;
						// The tint uses the shared object color set and its stored palette index,
						// with no range fallback.
						this.CreateObjectButton(buttonCounter - startIndex, prefabType.IconIndex, (prefabType.CustomIconAssetRef != null) ? prefabType.CustomIconAssetRef.Entry.DatabaseID.ToString() : string.Empty, prefabType.DatabaseID.ToString(), true, isSelected, false, 0, false, false, MapEditorController.GetUnityColor(this.m_currentColorSetObjects.Colors[this.m_materialColorObjects[this.m_currentColorSetObjects]]), showText, null);
					}
					buttonCounter++;
				}
			}
		}
		return buttonCounter;
	}

	public static GameDBColorSet GetColorSet(GameDBObject objectType)
	{
		// Uses the object's own color set, or the default building-object set looked up by ID when
		// the object has none.
		GameDBColorSet result = (objectType.ColorSetRef == null) ? Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT") : objectType.ColorSetRef.Entry;
		return result;
	}

	public static GameDBColorSet GetColorSet(GameDBCompositeObject compositeObjectType)
	{
		// A composite takes its color set from its first part, so CompositeObjectParts must hold
		// at least one entry.
		GameDBColorSet result = (compositeObjectType.CompositeObjectParts[0].ObjectRef.Entry.ColorSetRef == null) ? Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT") : compositeObjectType.CompositeObjectParts[0].ObjectRef.Entry.ColorSetRef.Entry;
		return result;
	}

	public static GameDBColorSet GetColorSet(GameDBDoor doorType)
	{
		// Doors without their own set fall back to the building-doors set.
		GameDBColorSet result = (doorType.ColorSetRef == null) ? Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_DOORS") : doorType.ColorSetRef.Entry;
		return result;
	}

	public static GameDBColorSet GetColorSet(GameDBPrefabObject prefabType)
	{
		// Prefabs without their own set also fall back to the building-doors set.
		GameDBColorSet result = (prefabType.ColorSetRef == null) ? Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_DOORS") : prefabType.ColorSetRef.Entry;
		return result;
	}

	/// <summary>
	/// Rebuilds the prefab panel in one of two modes. When the first filter is non-empty, it pages
	/// through database prefabs with lock markers. Otherwise it lists saved prefabs for the
	/// category, with an optional COPY entry first. Both modes set m_pageCount, the page label, the
	/// panel size and the page buttons.
	/// </summary>
	public void UpdatePrefabButtons(BuildingModeCategories category)
	{
		foreach (GameObject oldButton in this.m_prefabButtons)
		{
			UnityEngine.Object.DestroyImmediate(oldButton);
		}
		this.m_prefabButtons.Clear();
		int buttonIndex = 0;
		// Counts the filtered database prefabs for m_totalPrefabCount. The saved-prefab branch
		// later overwrites this count.
		int filteredCount = 0;
		foreach (GameDBPrefabObject prefabType in Database.Instance.GetEntries<GameDBPrefabObject>())
		{
			if (this.m_objectFilters == null || prefabType.HasAnyTag(this.m_objectFilters))
			{
				filteredCount++;
			}
		}
		this.m_totalPrefabCount = filteredCount;
		Department department = Hospital.Instance.GetActiveDepartment();
		// A null, empty or blank first filter selects the saved-prefab branch below.
		if (this.m_objectFilters != null && this.m_objectFilters.Length > 0 && !string.IsNullOrEmpty(this.m_objectFilters[0]))
		{
			// This branch pages by BULIDING_MODE_PREFABS_PER_PAGE instead of the object page size.
			int firstIndex = this.m_page * UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE;
			int lastIndex = (this.m_page + 1) * UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE;
			foreach (GameDBPrefabObject prefabData in Database.Instance.GetEntries<GameDBPrefabObject>())
			{
				if (this.m_objectFilters == null || prefabData.HasAnyTag(this.m_objectFilters))
				{
					if (buttonIndex >= firstIndex && buttonIndex < lastIndex)
					{
						GameObject prefabButton = this.CreatePrefabButton(buttonIndex - firstIndex, prefabData);
						bool isLocked = false;
						if (prefabData.CustomIconAssetRef != null)
						{
							// The lock check is skipped when the filter is "ui_prefab_rooms". Only
							// prefabs with a custom icon reach this check.
							if (this.m_objectFilters[0] != "ui_prefab_rooms")
							{
								// The dictionary indexer throws if PrefabNW is not a loaded dev
								// prefab key. A null prefab, or one with no rooms, leaves the
								// button unlocked.
								Prefab prefab = PrefabManager.sm_instance.m_devPrefabs[prefabData.PrefabNW];
								if (prefab != null && prefab.m_persistentData.m_rooms.Count > 0)
								{
									if (InsuranceManager.Instance.IsRoomLocked(prefab.m_persistentData.m_rooms[0].m_roomType.Entry))
									{
										isLocked = true;
									}
									// The prefab counts as locked when insurance locks its first
									// room, or when the department rejects that room for locked
									// insurance. The two flags passed are the negated department
									// and hospitalization lock states.
									PlacementValidationResult placementValidationResult = department.m_departmentPersistentData.m_departmentType.Entry.AllowsRoom(prefab.m_persistentData.m_rooms[0].m_roomType.Entry, !department.m_departmentPersistentData.m_locked, !department.m_departmentPersistentData.m_hospitalizationLocked);
									if (placementValidationResult == PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE)
									{
										isLocked = true;
									}
								}
							}
							// A missing sprite is logged and the button keeps its default image,
							// but the lock icon and tint below are still applied.
							if (!StreamingAssetManager.GetInstance().m_sprites.ContainsKey(prefabData.CustomIconAssetRef.Entry.DatabaseID.ToString()))
							{
								UnityEngine.Debug.LogError("Missing custom prefab icon " + prefabData.CustomIconAssetRef.Entry.DatabaseID);
							}
							else
							{
								prefabButton.GetComponent<PrefabRoomButtonController>().m_iconMainPreview.GetComponent<Image>().sprite = StreamingAssetManager.GetInstance().m_sprites[prefabData.CustomIconAssetRef.Entry.DatabaseID.ToString()];
							}
							prefabButton.GetComponent<PrefabRoomButtonController>().m_iconLock.SetActive(isLocked);
							// Locked prefabs show the lock icon and a black-tinted preview.
							// Unlocked ones are tinted white.
							prefabButton.GetComponent<PrefabRoomButtonController>().m_iconMainPreview.GetComponent<Image>().color = (isLocked ? Color.black : Color.white);
						}
						this.m_prefabButtons.Add(prefabButton);
					}
					buttonIndex++;
				}
			}
			this.m_pageCount = (buttonIndex - 1) / UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE + 1;
			int rowCount = (buttonIndex + UISettings.Instance.BULIDING_MODE_PREFABS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_PREFABS_PER_ROW;
			if (this.m_pageCount > 1)
			{
				this.m_textPage.GetComponent<Text>().text = string.Concat(new object[]
				{
					this.m_page + 1,
					"/",
					this.m_pageCount
				});
				rowCount = UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE / UISettings.Instance.BULIDING_MODE_PREFABS_PER_ROW;
			}
			// Uses literal row and border sizes rather than the UISettings values used in the
			// other branch.
			this.m_prefabPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(this.m_prefabPanel.GetComponent<RectTransform>().sizeDelta.x, (float)(rowCount * 130 + 30));
			this.m_prefabPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -this.m_prefabPanel.GetComponent<RectTransform>().sizeDelta.y / 2f);
			this.SetPageButtonsActive(this.m_pageCount > 1);
		}
		else
		{
			int firstIndex = this.m_page * UIManager.Instance.GetObjectsPerPage();
			int lastIndex = (this.m_page + 1) * UIManager.Instance.GetObjectsPerPage();
			foreach (GameObject existingButton in this.m_prefabButtons)
			{
				UnityEngine.Object.DestroyImmediate(existingButton);
			}
			this.m_prefabButtons.Clear();
			// Saved user prefabs are reloaded every time this category is shown.
			if (category == BuildingModeCategories.SAVED_USER_PREFABS)
			{
				PrefabManager.sm_instance.LoadUserPrefabs();
			}
			if (category == BuildingModeCategories.SAVED_DEV_PREFABS)
			{
				// Dev prefabs need their assets loaded and their directional variants filled in
				// before their keys are listed.
				PrefabManager.sm_instance.LoadDevPrefabs();
				PrefabManager.sm_instance.LoadDevPrefabAssets();
				PrefabManager.sm_instance.FillInPrefabsForDirections();
			}
			// When a copied prefab exists for the NW direction, a COPY button takes the first slot
			// and pushes the saved prefabs back by one.
			if (PrefabManager.sm_instance.GetUserPrefabCopy(Direction.NW) != null)
			{
				if (buttonIndex >= firstIndex && buttonIndex < lastIndex)
				{
					this.m_prefabButtons.Add(this.CreateUserPrefabButton(buttonIndex - firstIndex, "COPY", category));
				}
				buttonIndex++;
			}
			// SAVED_DEV_PREFABS lists dev keys. Every other category lists user keys.
			Dictionary<string, Prefab>.KeyCollection prefabKeys = (category == BuildingModeCategories.SAVED_DEV_PREFABS) ? PrefabManager.sm_instance.m_devPrefabs.Keys : PrefabManager.sm_instance.m_userPrefabs.Keys;
			foreach (string prefabID in prefabKeys)
			{
				if (buttonIndex >= firstIndex && buttonIndex < lastIndex)
				{
					this.m_prefabButtons.Add(this.CreateUserPrefabButton(buttonIndex - firstIndex, prefabID, category));
				}
				buttonIndex++;
			}
			// The page count includes the COPY slot. For example, a COPY button plus 20 saved
			// prefabs with 20 per page gives 20/20 + 1 = 2 pages.
			this.m_pageCount = (buttonIndex - 1) / UIManager.Instance.GetObjectsPerPage() + 1;
			int rowCount = (buttonIndex + UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
			if (this.m_pageCount > 1)
			{
				this.m_textPage.GetComponent<Text>().text = string.Concat(new object[]
				{
					this.m_page + 1,
					"/",
					this.m_pageCount
				});
				rowCount = UIManager.Instance.GetObjectsPerPage() / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
			}
			this.m_prefabPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(this.m_prefabPanel.GetComponent<RectTransform>().sizeDelta.x, (float)(rowCount * UISettings.Instance.BUILDING_MODE_SPACING_Y_OBJECTS + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM_OBJECTS));
			this.m_prefabPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -this.m_prefabPanel.GetComponent<RectTransform>().sizeDelta.y / 2f);
			// The total counts only the saved keys, so it is one less than the counter when a COPY
			// button exists.
			this.m_totalPrefabCount = prefabKeys.Count;
			this.SetPageButtonsActive(this.m_pageCount > 1);
		}
	}

	/// <summary>
	/// Classifies an object for a room type. The first RequiredEquipment entry whose tag the object
	/// has decides: MinCount 0 gives OPTIONAL, any other MinCount gives REQURED, and no match or no
	/// list gives OTHER. For example, with entries {tagA, 0} and {tagB, 2}, an object with both
	/// tags is OPTIONAL because tagA is checked first.
	/// </summary>
	public MapEditorUIController.ObjectFiltering IsRequired(GameDBObject objectType, GameDBRoomType roomType)
	{
		if (roomType.RequiredEquipment != null)
		{
			foreach (GameDBRoomEquipmentRequirement requirement in roomType.RequiredEquipment)
			{
				if (objectType.HasTag(requirement.Tag))
				{
					return (requirement.MinCount == 0) ? MapEditorUIController.ObjectFiltering.OPTIONAL : MapEditorUIController.ObjectFiltering.REQURED;
				}
			}
		}
		return MapEditorUIController.ObjectFiltering.OTHER;
	}

	/// <summary>
	/// Applies the same first-match rule to a composite object, using the composite's own tags
	/// rather than its parts' tags.
	/// </summary>
	public MapEditorUIController.ObjectFiltering IsRequired(GameDBCompositeObject objectType, GameDBRoomType roomType)
	{
		if (roomType.RequiredEquipment != null)
		{
			foreach (GameDBRoomEquipmentRequirement requirement in roomType.RequiredEquipment)
			{
				if (objectType.HasTag(requirement.Tag))
				{
					return (requirement.MinCount == 0) ? MapEditorUIController.ObjectFiltering.OPTIONAL : MapEditorUIController.ObjectFiltering.REQURED;
				}
			}
		}
		return MapEditorUIController.ObjectFiltering.OTHER;
	}
}
