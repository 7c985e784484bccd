/*
 * Builds the map editor's building palettes and wires their buttons once the database can be read.
 * LateInit resets the per-color-set and per-floor-type index tables, hooks click handlers for
 * saving and deleting prefabs, paging, deletion and access-right tools, and creates the color
 * palettes, selection renderers and cursor. Color palettes work in two steps: a Create method
 * destroys and rebuilds a grid of swatch buttons, and UpdateDoorPalette or UpdateObjectPalette
 * later recolors, rewires and shows only as many as the chosen entity's color set holds. The
 * paging fields m_page and m_pageCount are shared by the arrow buttons, UpdateScrolling and
 * SetObjectFilter.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GLib;

/// <summary>
/// Controls the UI of the Map Editor.
/// </summary>
public partial class MapEditorUIController : MonoBehaviour
{
    /// <summary>
    /// One-time setup. The order matters: the sorted object lists and object count are filled
    /// before any page math runs, the palettes are created before they are updated, and the sprite
    /// array exists before the cursor reads from it.
    /// </summary>
    private void LateInit()
    {
        // Rebuilds the name-sorted object and composite lists from the database before any of the
        // button updates further down run.
        UpdateObjectList();

        // Each color set starts with index 0 in both tables. Assigning through the indexer
        // overwrites existing keys, so calling this again resets them rather than throwing.
        foreach (GameDBColorSet colorSetObjects in Database.Instance.GetEntries<GameDBColorSet>())
        {
            m_materialColorObjects[colorSetObjects] = 0;
        }
        foreach (GameDBColorSet colorSetObjects in Database.Instance.GetEntries<GameDBColorSet>())
        {
            m_materialColorDoors[colorSetObjects] = 0;
        }
        // Every floor type starts at variation 0.
        foreach (GameDBFloorType floorType in Database.Instance.GetEntries<GameDBFloorType>())
        {
            m_floorTypeVariationIndex[floorType] = 0;
        }

        // Resources.Load returns null when no asset exists at this path, and the as-cast gives
        // null for a wrong type. The tile and wall buttons assign this material to their icons.
        m_uiColorReplacementMaterial = Resources.Load("Materials/ui_color_replacement", typeof(Material)) as Material;

        m_buttonPrefabSave.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            // Saving needs a prefab copy to exist. Without one the handler only plays the
            // forbidden sound and opens no dialog.
            if (PrefabManager.sm_instance.m_prefabCopyNW != null)
            {
                // Stops any tool in progress before the save dialog takes over input.
                CancelWhateverAction();
                // The user prefab folder sits under the persistent data path. If the configured
                // path is absolute, Path.Combine returns it unchanged.
                string path = Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath);
                // The flag is false here and true for the developer save button, which writes to
                // streaming assets.
                OnButtonPrefabSaveClicked(path, false);
                InGameMenuController.Instance.m_activeDialogType = DialogType.SavePrefab;
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
            }
            else
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
            }
        });
        m_buttonPrefabDelete.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            // Deletion only acts while a prefab is being placed and a user prefab name is
            // selected. Otherwise the click does nothing and plays no sound.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab
                && !string.IsNullOrEmpty(m_currentUserPrefab))
            {
                // The folder is recomputed on each click so that it follows the current settings.
                string freshPath = Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath);
                var fileToDelete = new FileInfo(Path.Combine(freshPath, m_currentUserPrefab));
                // FileInfo.Delete does not throw when the file is already gone, so a stale name is
                // harmless.
                fileToDelete.Delete();
                // Rebuilds the user prefab list so the deleted entry disappears.
                UpdatePrefabButtons(BuildingModeCategories.SAVED_USER_PREFABS);
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
            }
        });
        if (m_DEBUG_buttonDevPrefabSave != null)
        {
            // Outside developer builds the button is hidden and gets no handler.
            if (!DebugControllerEngine.DEVELOPER_BUILD)
            {
                m_DEBUG_buttonDevPrefabSave.SetActive(false);
            }
            else
            {
                m_DEBUG_buttonDevPrefabSave.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
                {
                    // Developer prefabs go under the streaming assets path instead of the per-user
                    // folder.
                    string path = Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath);
                    OnButtonPrefabSaveClicked(path, true);
                    InGameMenuController.Instance.m_activeDialogType = DialogType.SavePrefab;
                });
            }
        }

        // Allocated with every slot null. The cursor sprite near the end of this method is read
        // from it.
        m_currentFloorSprites = new Sprite[16, 32];
        m_buttonLeft.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            // The sound plays only when the page can actually move back. The decrement is then
            // clamped at 0, so pressing on page 0 leaves it at 0.
            if (m_page > 0)
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN");
            }
            m_page--;
            m_page = Math.Max(0, m_page);
            UpdateScrolling();
        });
        m_buttonRight.GetComponent<Button>().onClick.AddListener(delegate ()
       {
            // The increment is not clamped here; UpdateScrolling clamps it with Math.Min for the
            // categories it handles. For example, with 3 pages and page 2, the page becomes 3,
            // then min(3, 2) gives 2.
            if (m_page < m_pageCount - 1)
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP");
            }
           m_page++;
           UpdateScrolling();
       });
        // Switch to "ALL" object filter and reset page
        m_buttonObjectsAll.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            // A null filter array means no filtering, so every object is listed again from page 0.
            m_page = 0;
            m_objectFilters = null;
            UpdateObjectButtons();
        });

        // Must run before any paging, because UpdateScrolling derives the object page count from
        // m_totalObjectCount.
        CountObjects();

        // Both lists are built with the colored flag set to true on first setup.
        UpdateFloorButtons(true);
        UpdateWallButtons(true);

        // Update the tile type buttons
        CreateFloorPalette();
        CreateWallPalette();
        CreateDoorPalette();
        UpdateDoorPalette();

        // The first color of each building set becomes the starting floor and wall material color.
        m_materialColorFloors = MapEditorController.GetUnityColor(Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_FLOORS").Colors[0]);
        m_materialColorWalls = MapEditorController.GetUnityColor(Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_WALLS").Colors[0]);

        // Backgrounds are refreshed after the starting colors are set, so each one shows the
        // current choice.
        UpdateFloorPaletteBackground();
        UpdateWallPaletteBackground();
        UpdateDoorPaletteBackground();

        // Create the object palette colors
        CreateObjectPalette();
        // Must follow CreateObjectPalette, because the update indexes into the buttons it creates.
        UpdateObjectPalette();

        // Doors delete
        m_buttonDeleteDoors.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            // Clears any running action, then switches the door tool to delete.
            CancelWhateverAction();
            OnDoorButtonAction(KEYWORD_DELETE);
        });

        m_buttonDeleteRooms.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            OnRoomButtonAction(KEYWORD_DELETE);
        });
        m_buttonDeleteRoomsInPrefabs.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            CancelWhateverAction();
            // Highlights the matching tool slot on the prefab panel before switching to room
            // deletion.
            m_buildingPanel.GetComponent<BuildingPanelController>().SetPrefabPanelToolHighlight(3);
            OnRoomButtonAction(KEYWORD_DELETE);
        });

        // Set rights for Mark Free, Staff Only, Closed for floor panel
        m_buttonMarkFree.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            // Each marking button only selects an access-rights value and a rectangle drag tool.
            // The rights are applied later by the editor controller.
            SetSettingAccessRights(Solrelix.AccessRights.PEDESTRIAN);
        });
        m_buttonMarkStaffOnly.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            SetSettingAccessRights(Solrelix.AccessRights.PATIENT_PROCEDURE);
        });
        m_buttonMarkClosed.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            SetSettingAccessRights(Solrelix.AccessRights.STAFF);
        });
        m_buttonMarkBiohazard.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            SetSettingAccessRights(Solrelix.AccessRights.BIOHAZARD);
        });
        // Set rights for Mark Free, Staff Only, Closed for prefab panel
        m_buttonMarkBiohazardRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            // The right-hand prefab panel repeats the floor panel's marking buttons with the same
            // values.
            SetSettingAccessRights(Solrelix.AccessRights.BIOHAZARD);
        });
        // Prefab panel buttons
        m_buttonDeleteRoomsRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            OnRoomButtonAction(KEYWORD_DELETE);
        });
        m_buttonMarkFreeRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            SetSettingAccessRights(Solrelix.AccessRights.PEDESTRIAN);
        });
        m_buttonMarkStaffOnlyRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            SetSettingAccessRights(Solrelix.AccessRights.PATIENT_PROCEDURE);
        });
        m_buttonMarkClosedRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            SetSettingAccessRights(Solrelix.AccessRights.STAFF);
        });
        m_buttonAddFoundationWalls.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            // Walls span from (1,1) to the floor size minus (1,1). For example, a 20x15 floor gets
            // foundation walls from (1,1) to (19,14).
            MapEditorController.sm_instance.AddFoundationWalls(new GLib.Vector2i(1, 1), Solrelix.Hospital.Instance.GetCurrentFloor().Size - new GLib.Vector2i(1, 1));
        });
        // Add floor buttons
        m_buttonCreateNewFloor.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            CancelWhateverAction();
            // Adding a floor first shows a confirmation panel instead of acting at once. The small
            // and big buttons behave the same.
            m_panelConfirmAddFloor.SetActive(true);
        });
        m_buttonCreateNewFloorBig.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            CancelWhateverAction();
            m_panelConfirmAddFloor.SetActive(true);
        });

        // Door buttons are created before they are updated, mirroring the palette create/update
        // split.
        UpdateRoomButtons();
        CreateDoorButtons();
        UpdateDoorButtons();
        UpdateObjectButtons();
        m_buttonDeleteObjects.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            CancelWhateverAction();
            // The delete handlers on the object, floor and prefab panels differ only in which
            // panel's tool highlight they set.
            ObjectButtonAction(KEYWORD_DELETE);
            m_buildingPanel.GetComponent<BuildingPanelController>().SetObjectPanelToolHighlight(0);
        });
        m_buttonDeleteObjectsFloorPanel.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            CancelWhateverAction();
            ObjectButtonAction(KEYWORD_DELETE);
            m_buildingPanel.GetComponent<BuildingPanelController>().SetFloorPanelToolHighlight(0);
        });
        m_buttonDeleteObjectsPrefabPanel.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            CancelWhateverAction();
            m_buildingPanel.GetComponent<BuildingPanelController>().SetPrefabPanelToolHighlight(0);
            ObjectButtonAction(KEYWORD_DELETE);
        });
        // Both saved prefab categories are filled up front, so either list is ready when its tab
        // opens.
        UpdatePrefabButtons(BuildingModeCategories.SAVED_USER_PREFABS);
        UpdatePrefabButtons(BuildingModeCategories.SAVED_DEV_PREFABS);

        // Create selection object
        m_selectionObject = new RendererObject("TileSelection", "Materials/floor_selection", "ASSET_TEX_TILES", 9604, false, true, m_selectionHierarchyParent, null);
        m_selectionObjectRoad = new RendererObject("AddedRoadSelection", "Materials/floor_selection", "ASSET_TEX_TILES", 588, false, true, m_selectionHierarchyParent, null);
        m_edgeSelectionObject = new RendererObject("EdgeSelection", "Materials/walls", "ASSET_TEX_TILES", 1, m_selectionHierarchyParent);
        m_lineSelectionObject = new RendererObject("LineSelection", "Materials/floor_selection", "ASSET_TEX_TILES", 128, false, true, m_selectionHierarchyParent, null);
        // Reading Renderer.material gives this renderer its own material instance, so the 0.2
        // opacity does not change other users of the floor selection material.
        m_crosshairSelectionObjectSWNE = new RendererObject("CrossHairSelection", "Materials/floor_selection", "ASSET_TEX_TILES", 96, false, true, m_selectionHierarchyParent, null);
        // Cause this crosshair is only used with recttangle tool to show the second corner where wall rectangle starts
        m_crosshairSelectionObjectSWNE.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.2f);
        m_crosshairSelectionObjectSENW = new RendererObject("CrossHairSelection", "Materials/floor_selection", "ASSET_TEX_TILES", 96, false, true, m_selectionHierarchyParent, null);
        m_crosshairSelectionObjectSENW.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.2f);

        m_cursorObject = new GameObject("Cursor");
        m_cursorTextObject = new GameObject("CursorText");
        m_cursorTextObject.AddComponent<TextMesh>();
        // Uses the texture cell for tile index 0 to pick a sprite from m_currentFloorSprites. That
        // slot stays null unless an earlier step filled it.
        GLib.Vector2i tileTex = TileTextureHelper.GetTextureIndex(0);
        m_cursorObject.AddComponent<SpriteRenderer>().sprite = m_currentFloorSprites[tileTex.m_x, tileTex.m_y];
        m_cursorObject.GetComponent<SpriteRenderer>().material = Resources.Load("Materials/walls", typeof(Material)) as Material;

        RouteVisualizer.InitInstance(IconManager.Instance.GetIcon(19), IconManager.Instance.GetIcon(187));

        m_departmentSelectionPanel.GetComponent<SelectDepartmentIconPanelController>().CreateButtons();

        // The first wall and floor entries become the starting selections. An empty table would
        // throw here.
        m_lastWallTypeDatabaseID = Database.Instance.GetEntries<GameDBWall>()[0].DatabaseID.ToString();
        m_lastFloorTypeDatabaseID = Database.Instance.GetEntries<GameDBFloorType>()[0].DatabaseID.ToString();
        // Outdoor floors start from a fixed entry looked up by key, not from table order.
        m_lastOutdoorFloorTypeDatabaseID = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK").DatabaseID.ToString();
    }

    /// <summary>
    /// Puts the editor into access-rights mode. The rights enum is stored as a uint in
    /// m_currentEntityType, and rectangle selection is chosen so a dragged area gets the rights.
    /// </summary>
    private void SetSettingAccessRights(Solrelix.AccessRights accessRights)
    {
        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.SettingAccessRights;
        MapEditorController.sm_instance.m_currentEntityType = (uint)accessRights;
        m_mouseMode = MouseSelectionMode.Rectangle;
    }

    /// <summary>
    /// Refills both lists from the database and sorts them by localized name with string.Compare.
    /// List.Sort is not stable, so entries with equal names may appear in any order.
    /// </summary>
    private void UpdateObjectList()
    {
        m_objectsSorted.Clear();
        m_objectsSorted.AddRange(Database.Instance.GetEntries<GameDBObject>());
        m_objectsSorted.Sort(delegate (GameDBObject gameDBObject1, GameDBObject gameDBObject2)
        {
            return string.Compare(StringTable.GetInstance().GetLocalizedText(gameDBObject1), StringTable.GetInstance().GetLocalizedText(gameDBObject2));
        });

        m_compositeObjectsSorted.Clear();
        m_compositeObjectsSorted.AddRange(Database.Instance.GetEntries<GameDBCompositeObject>());
        m_compositeObjectsSorted.Sort(delegate (GameDBCompositeObject gameDBObject1, GameDBCompositeObject gameDBObject2)
        {
            return string.Compare(StringTable.GetInstance().GetLocalizedText(gameDBObject1), StringTable.GetInstance().GetLocalizedText(gameDBObject2));
        });
    }
    /// <summary>
    /// Recomputes the page count for the active category, clamps m_page into range and redraws that
    /// category's buttons. Other categories are left untouched.
    /// </summary>
    private void UpdateScrolling()
    {
        if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.OBJECTS)
        {
            // Integer ceiling division. With 25 objects and 12 per page, 1 + 24/12 gives 3 pages;
            // with 24 objects, 1 + 23/12 gives 2. With 0 objects, -1/12 truncates to 0, so there
            // is still one page.
            m_pageCount = 1 + (m_totalObjectCount - 1) / UIManager.Instance.GetObjectsPerPage();
            m_page = Math.Min(m_page, m_pageCount - 1);
            UpdateObjectButtons();
        }
        else if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.SAVED_USER_PREFABS
            || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.SAVED_DEV_PREFABS
            || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.PREFAB_CATEGORY)
        {
            // Prefabs use a fixed per-page count from UISettings, while objects ask the UI
            // manager.
            m_pageCount = 1 + (m_totalPrefabCount - 1) / UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE;
            m_page = Math.Min(m_page, m_pageCount - 1);
            UpdatePrefabButtons(BuildingPanelController.Instance.m_mainCategory);
        }
        else if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.FLOORS || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.FLOORS_OUTDOORS)
        {
            int counter = 0;
            foreach (GameDBFloorType dbObj in Database.Instance.GetEntries<GameDBFloorType>())
            {
                // Only floor types not hidden in the UI take up palette slots, so only they count
                // toward paging.
                if (dbObj.HiddenInUI == false)
                {
                    ++counter;
                }
            }
            m_pageCount = 1 + (counter - 1) / UIManager.Instance.GetFloorsPerPage();
            m_page = Math.Min(m_page, m_pageCount - 1);
            // Redraws with the Colored flag of the last chosen floor type. That ID must resolve,
            // or this line throws on null.
            UpdateFloorButtons(Database.Instance.GetEntry<GameDBFloorType>(m_lastFloorTypeDatabaseID).Colored);
        }
        else if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.WALLS || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.WALLS_RECTANGLE || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.FOUNDATIONS_DELETE_WALLS)
        {
            int counter = 0;
            foreach (GameDBWall dbObj in Database.Instance.GetEntries<GameDBWall>())
            {
                if (dbObj.Hidden == false)
                {
                    ++counter;
                }
            }
            // Visible walls are paged with the objects-per-page value, not a wall-specific one.
            m_pageCount = 1 + (counter - 1) / UIManager.Instance.GetObjectsPerPage();
            m_page = Math.Min(m_page, m_pageCount - 1);
            UpdateWallButtons(Database.Instance.GetEntry<GameDBWall>(m_lastWallTypeDatabaseID).Colored);
        }
    }
    /// <summary>
    /// Destroys the old swatches immediately and lays one swatch per floor color on a 5-column
    /// grid.
    /// </summary>
    private void CreateFloorPalette()
    {
        // Update the tile type buttons
        int colorIndex = 0;
        foreach (GameObject obj in m_floorColorButtons)
        {
            GameObject.DestroyImmediate(obj);
        }
        m_floorColorButtons.Clear();
        foreach (GameDBColor colorData in Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_FLOORS").Colors)
        {
            // Index 7, for example, gives column 2 and row 1.
            int x = colorIndex % 5;
            int y = colorIndex / 5;

            // Channels are divided by 256, so 255 maps to about 0.996 rather than exactly 1.
            Color iconColor = new Color(colorData.R / 256.0f, colorData.G / 256.0f, colorData.B / 256.0f);
            // Rows step downward by a negative y. Columns are offset by the border, and z is fixed
            // at 1000.
            CreateColorButton(m_tileColorsPanel.transform, new Vector3(x * UISettings.Instance.BUILDING_MODE_SPACING_X_PALETTE + UISettings.Instance.BUILDING_MODE_BORDER_X, -y * UISettings.Instance.BUILDING_MODE_SPACING_Y_PALETTE, 1000.0f), new Vector2(32, 32), IconManager.Instance.GetIcon(IconManager.ICON_PALETTE_ITEM), iconColor,
                m_floorColorButtons, BuildingModeItemType.FLOOR);

            colorIndex++;
        }
    }
    /// <summary>
    /// Same layout as the floor palette, but it reads the wall color set and fills
    /// m_wallColorButtons.
    /// </summary>
    private void CreateWallPalette()
    {
        // Update the tile type buttons
        int colorIndex = 0;
        foreach (GameObject obj in m_wallColorButtons)
        {
            GameObject.DestroyImmediate(obj);
        }
        m_wallColorButtons.Clear();
        foreach (GameDBColor colorData in Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_WALLS").Colors)
        {
            int x = colorIndex % 5;
            int y = colorIndex / 5;

            Color iconColor = new Color(colorData.R / 256.0f, colorData.G / 256.0f, colorData.B / 256.0f);
            CreateColorButton(m_wallColorsPanel.transform, new Vector3(x * UISettings.Instance.BUILDING_MODE_SPACING_X_PALETTE + UISettings.Instance.BUILDING_MODE_BORDER_X, -y * UISettings.Instance.BUILDING_MODE_SPACING_Y_PALETTE, 1000.0f), new Vector2(32, 32), IconManager.Instance.GetIcon(IconManager.ICON_PALETTE_ITEM), iconColor,
                m_wallColorButtons, BuildingModeItemType.WALL);

            colorIndex++;
        }
    }

    /// <summary>
    /// The number of door swatches created comes from the set keyed COLOR_SET_WC. UpdateDoorPalette
    /// later recolors these buttons and indexes into them, so that set's size limits how many
    /// colors can be shown.
    /// </summary>
    private void CreateDoorPalette()
    {
        // Update the tile type buttons
        int colorIndex = 0;
        foreach (GameObject obj in m_doorColorButtons)
        {
            GameObject.DestroyImmediate(obj);
        }
        m_doorColorButtons.Clear();
        foreach (GameDBColor colorData in Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_WC").Colors)
        {
            int x = colorIndex % 5;
            int y = colorIndex / 5;

            Color iconColor = new Color(colorData.R / 256.0f, colorData.G / 256.0f, colorData.B / 256.0f);
            CreateColorButton(m_doorColorsPanel.transform, new Vector3(x * UISettings.Instance.BUILDING_MODE_SPACING_X_PALETTE + UISettings.Instance.BUILDING_MODE_BORDER_X, -y * UISettings.Instance.BUILDING_MODE_SPACING_Y_PALETTE, 1000.0f), new Vector2(32, 32), IconManager.Instance.GetIcon(IconManager.ICON_PALETTE_ITEM), iconColor,
                m_doorColorButtons, BuildingModeItemType.DOOR, colorIndex);

            colorIndex++;
        }
    }

    //Called when an entity is selected, need to set which palette to show
    //  - Palettes have to be populated BEFORE it is shown the first time!
    public void UpdateDoorPalette()
    {
        // When no door is selected and no prefab is chosen, only the background is refreshed, and
        // the buttons keep their previous colors and handlers.
        GameDBDoor dbDoor = Database.Instance.GetEntry<GameDBDoor>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        GameDBPrefabObject dbPrefabObject = PrefabManager.sm_instance.m_selectedGameDBPrefab;
        if (dbDoor != null || dbPrefabObject != null)
        {
            // Starts from the building door set. m_currentColorSetDoors changes only when a door
            // or prefab provides its own set.
            GameDBColorSet objectColorSet = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_DOORS");
            if (dbDoor != null && dbDoor.ColorSetRef != null)
            {
                objectColorSet = dbDoor.ColorSetRef.Entry;
                m_currentColorSetDoors = objectColorSet;
            }
            else if (dbPrefabObject != null && dbPrefabObject.ColorSetRef != null)
            {
                objectColorSet = dbPrefabObject.ColorSetRef.Entry;
                m_currentColorSetDoors = objectColorSet;
            }
            int colorIndex = 0;
            // Each color addresses the button with the same index, so the color set must not have
            // more entries than m_doorColorButtons.
            foreach (GameDBColor colorData in objectColorSet.Colors)
            {
                // A fresh local for each iteration, so each listener captures its own index rather
                // than the loop counter's final value.
                int colorCallbackIndex = colorIndex;
                Color buttonColor = new Color(colorData.R / 256.0f, colorData.G / 256.0f, colorData.B / 256.0f);
                m_doorColorButtons[colorIndex].SetActive(true);
                // The color goes on the second Image found in the button's hierarchy, which is the
                // swatch.
                m_doorColorButtons[colorIndex].GetComponentsInChildren<Image>()[1].color = buttonColor;
                // Clears the listeners added by earlier calls, so one click fires only the current
                // handler.
                m_doorColorButtons[colorIndex].GetComponent<Button>().onClick.RemoveAllListeners();
                m_doorColorButtons[colorIndex].GetComponent<Button>().onClick.AddListener(delegate () { OnColorAction(colorCallbackIndex, BuildingModeItemType.DOOR); });

                colorIndex++;
            }
            // Shows exactly as many buttons as the set has colors. For example, 3 colors with 5
            // buttons hides buttons 3 and 4.
            for (int colorIndex1 = 0; colorIndex1 < m_doorColorButtons.Count; colorIndex1++)
            {
                m_doorColorButtons[colorIndex1].SetActive(colorIndex1 < objectColorSet.Colors.Length);
            }

        }
        UpdateDoorPaletteBackground();
    }
    /// <summary>
    /// Always creates five gray placeholder swatches in one row and resets the current set to the
    /// objects default set. UpdateObjectPalette later colors them.
    /// </summary>
    private void CreateObjectPalette()
    {
        // Update the tile type buttons
        int colorIndex = 0;
        foreach (GameObject obj in m_objectColorButtons)
        {
            GameObject.DestroyImmediate(obj);
        }
        m_objectColorButtons.Clear();

        for (int i = 0; i < 5; ++i)
        {
            int x = colorIndex % 5;
            int y = colorIndex / 5;

            CreateColorButton(m_objectColorsPanel.transform, new Vector3(x * UISettings.Instance.BUILDING_MODE_SPACING_X_PALETTE + UISettings.Instance.BUILDING_MODE_BORDER_X, -y * UISettings.Instance.BUILDING_MODE_SPACING_Y_PALETTE, 1000.0f), new Vector2(32, 32), IconManager.Instance.GetIcon(IconManager.ICON_PALETTE_ITEM), Color.gray,
                m_objectColorButtons, BuildingModeItemType.OBJECT, i);

            colorIndex++;
        }
        m_currentColorSetObjects = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT");
    }

    //Called when an entity is selected, need to set which palette to show
    //  - Palettes have to be populated BEFORE it is shown the first time!
    public void UpdateObjectPalette()
    {
        // The same ID is looked up in three tables; usually at most one of them matches.
        GameDBObject dbObject = Database.Instance.GetEntry<GameDBObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        GameDBCompositeObject dbCompositeObject = Database.Instance.GetEntry<GameDBCompositeObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        GameDBPrefabObject dbPrefabObject = Database.Instance.GetEntry<GameDBPrefabObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        int colorIndex = 0;
        // Since && binds tighter than ||, a prefab counts only when it has a color set, while
        // plain and composite objects always count.
        if (dbObject != null || dbCompositeObject != null || dbPrefabObject != null && dbPrefabObject.ColorSetRef != null)
        {
            // A prefab with a set uses that set, a prefab without one uses the radiology set, and
            // with no prefab the default set is used.
            GameDBColorSet objectColorSet = dbPrefabObject != null ? dbPrefabObject.ColorSetRef != null ? dbPrefabObject.ColorSetRef.Entry : Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECT_RADIOLOGY") : Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT");
            if (dbObject != null && dbObject.ColorSetRef != null)
            {
                objectColorSet = dbObject.ColorSetRef.Entry;
            }
            else if (dbCompositeObject != null && dbCompositeObject.CompositeObjectParts[0].ObjectRef.Entry.ColorSetRef != null)
            {
                objectColorSet = dbCompositeObject.CompositeObjectParts[0].ObjectRef.Entry.ColorSetRef.Entry;
            }
            foreach (GameDBColor colorData in objectColorSet.Colors)
            {
                int colorCallbackIndex = colorIndex;
                Color buttonColor = new Color(colorData.R / 256.0f, colorData.G / 256.0f, colorData.B / 256.0f);
                m_objectColorButtons[colorIndex].SetActive(true);
                m_objectColorButtons[colorIndex].GetComponentsInChildren<Image>()[1].color = buttonColor;
                m_objectColorButtons[colorIndex].GetComponent<Button>().onClick.RemoveAllListeners();
                m_objectColorButtons[colorIndex].GetComponent<Button>().onClick.AddListener(delegate () { OnColorAction(colorCallbackIndex, BuildingModeItemType.OBJECT); });

                colorIndex++;
            }
            // Buttons past the end of the set are hidden, the same way as in the door palette.
            for (int colorIndex1 = 0; colorIndex1 < m_objectColorButtons.Count; colorIndex1++)
            {
                m_objectColorButtons[colorIndex1].SetActive(colorIndex1 < objectColorSet.Colors.Length);
            }
            m_currentColorSetObjects = objectColorSet;
        }
        UpdateObjectPaletteBackground();
        // colorIndex stays 0 when nothing matched, so the color strip shows only for entities with
        // two or more colors. The bottom panel then moves down to -74; otherwise it returns to 0.
        m_objectColorsPanel.SetActive(colorIndex > 1);
        m_objectBottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, colorIndex > 1 ? -110 + 36 : 0);
    }
    /// <summary>
    /// Counts objects shown as their own buttons: objects that are not parts of a composite, plus
    /// each composite. For example, 40 objects of which 6 are parts, plus 3 composites, gives 37.
    /// </summary>
    private void CountObjects()
    {
        m_totalObjectCount = 0;
        foreach (GameDBObject dbObj in Database.Instance.GetEntries<GameDBObject>())
        {
            // Only count objects that should be visible in the editor
            if (dbObj.PartOfCompositeObject == false)
            {
                m_totalObjectCount += 1;
            }
        }
        m_totalObjectCount += Database.Instance.GetEntries<GameDBCompositeObject>().Length;
    }

    // Set the object page with objects that match the filter with the provided database ID.
    public void SetObjectFilter(string[] filters)
    {
        m_page = 0;
        m_objectFilters = filters;
        UpdateObjectButtons();
    }

    /// <summary>
    /// The page label stays active either way. When the arrows are hidden its text is cleared, so
    /// an empty label remains.
    /// </summary>
    public void SetPageButtonsActive(bool active)
    {
        m_buttonLeft.SetActive(active);
        m_buttonRight.SetActive(active);
        m_textPage.SetActive(true);
        if (active == false)
        {
            m_textPage.GetComponent<Text>().text = string.Empty;
        }
    }

    /// <summary>
    /// Instantiates a floor type button under the panel, moved down from the given position by half
    /// its own height. It registers the button in m_allButtons and m_floorButtons.
    /// </summary>
    public void CreateTileTypeButton(Transform panel, Vector3 position, Vector2 size, string floorTypeID, int iconIndex, string CustomIconAssetRef)
    {
        GameObject tileTypeButton = GameObject.Instantiate(m_tileButtonPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        tileTypeButton.transform.SetParent(panel, false);
        tileTypeButton.GetComponent<RectTransform>().anchoredPosition = position - new Vector3(0, tileTypeButton.GetComponent<RectTransform>().sizeDelta.y / 2, 0);
        // Add the icon of the asset by looking up the specific tile it is based on
        Image tileIconImage = tileTypeButton.GetComponentsInChildren<Image>()[1];
        // A non-empty custom asset reference overrides the numeric icon index.
        if (string.IsNullOrEmpty(CustomIconAssetRef))
        {
            tileTypeButton.GetComponentInChildren<IconController>().SetIcon(iconIndex);
        }
        else
        {
            tileTypeButton.GetComponentInChildren<IconController>().SetIcon(CustomIconAssetRef);
        }
        // The icon gets the color replacement material loaded in LateInit.
        tileIconImage.material = m_uiColorReplacementMaterial;
        tileTypeButton.GetComponentInChildren<Text>().text = string.Empty;

        tileTypeButton.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            // The click handler captures floorTypeID, so each button selects its own floor type.
            OnFloorButtonAction(floorTypeID, true);
        });
        tileTypeButton.AddComponent<HoverTooltipDelay>();

        tileTypeButton.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.FLOOR, floorTypeID);
        m_allButtons.Add(tileTypeButton);
        m_floorButtons.Add(tileTypeButton);
    }
    /// <summary>
    /// Same placement and registration as the tile buttons, but for walls. A null sprite leaves the
    /// prefab's own icon and material in place.
    /// </summary>
    public void CreateWallTypeButton(Transform panel, Vector3 position, Vector2 size, string typeID, Sprite sprite) // colored versions have a sprite
    {
        GameObject wallTypeButton = GameObject.Instantiate(m_wallButtonPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        wallTypeButton.transform.SetParent(panel, false);
        wallTypeButton.GetComponent<RectTransform>().anchoredPosition = position - new Vector3(0, wallTypeButton.GetComponent<RectTransform>().sizeDelta.y / 2, 0);
        // Add the icon of the asset by looking up the specific tile it is based on
        if (sprite != null)
        {
            Image wallIconImage = wallTypeButton.GetComponentsInChildren<Image>()[1];
            wallIconImage.sprite = sprite;
            wallIconImage.material = m_uiColorReplacementMaterial;
        }
        wallTypeButton.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            OnWallButtonAction(typeID, true);
        });
        wallTypeButton.AddComponent<HoverTooltipDelay>();

        wallTypeButton.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.WALL, typeID);
        m_allButtons.Add(wallTypeButton);
        m_wallButtons.Add(wallTypeButton);
    }
}
