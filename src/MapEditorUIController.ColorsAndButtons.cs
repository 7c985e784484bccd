/*
 * Builds and refreshes the map editor's building-mode buttons and the colour palettes for floors,
 * walls, doors and objects. Each Create method instantiates a prefab under a panel, places it by
 * anchoredPosition, wires a click listener, and registers it in m_allButtons and usually in a
 * per-category list. Floors and walls keep one Color each. Doors and objects keep a palette index
 * per GameDBColorSet, stored under the currently selected set. A colour pick goes through
 * OnColorAction, which stores the choice, refreshes the matching buttons and marks the chosen
 * palette entry grey. UpdateFloorButtons and UpdateWallButtons destroy and rebuild only the page
 * selected by m_page and recompute m_pageCount, while UpdateDoorButtons recolours the buttons
 * CreateDoorButtons already built, matching them by position.
 */
using GLib;
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public partial class MapEditorUIController : MonoBehaviour 
{
	/// <summary>
	/// The default index of -1 picks the Color overload of OnColorAction for the click; any other
	/// value picks the index overload. The lambda captures color, index and type as they are at
	/// creation, so each button always reports the same choice.
	/// </summary>
	public void CreateColorButton(Transform panel, Vector3 position, Vector2 size, Sprite sprite, Color color, List<GameObject> buttons, BuildingModeItemType type, int index = -1)
	{
		GameObject button = Instantiate(m_wallButtonPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
		button.transform.SetParent(panel, false);
		
		// Moves the button down by half the prefab's height from the given position; for example,
		// a prefab 40 high at y -20 ends up at y -40.
		button.GetComponent<RectTransform>().anchoredPosition = position - new Vector3(0.0f, button.GetComponent<RectTransform>().sizeDelta.y / 2.0f, 0.0f);
		
		if (sprite != null)
		{
			UnityEngine.UI.Image icon = button.GetComponentsInChildren<UnityEngine.UI.Image>()[1]; //0 is te background so 1 is icon
            // GetComponentsInChildren returns the button's own RectTransform first, so element 1
            // is the first child, which is forced to 40x40.
            button.GetComponentsInChildren<RectTransform>()[1].sizeDelta = new Vector2(40,40);
			icon.sprite = sprite;
			icon.color = color;
		}

		// Index mode is used by door and object palettes, whose choices are positions within a
		// colour set rather than raw colours.
		if (index == -1)
		{
			button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { OnColorAction(color, type); });
		}
		else
		{
			button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { OnColorAction(index, type); });
		}
		
		button.AddComponent<HoverTooltipDelay>();

		// Every button also goes into m_allButtons, besides the caller's list, so both collections
		// hold the same object.
		m_allButtons.Add(button);
		buttons.Add(button);
	}

	/// <summary>
	/// Only floors and walls can take a raw colour. Door and object requests only log a warning,
	/// but the beep still plays in every branch.
	/// </summary>
	public void OnColorAction(Color color, BuildingModeItemType type)
	{
		if (type == BuildingModeItemType.FLOOR)
		{
			m_materialColorFloors = color;
			// The floor grid is rebuilt so its icons pick up the new tint, and then the palette
			// highlight moves to the chosen swatch.
			UpdateFloorButtons(true);
			UpdateFloorPaletteBackground();
		}
		else if (type == BuildingModeItemType.WALL)
		{
			m_materialColorWalls = color;
			UpdateWallButtons(true);
			UpdateWallPaletteBackground();
		}
		else if (type == BuildingModeItemType.DOOR)
		{
			Debug.LogWarning("OnColorAction with color instead of index (for door)");
		}
		else if (type == BuildingModeItemType.OBJECT)
		{
			Debug.LogWarning("OnColorAction with color instead of index (for object)");
		}
		
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
	}

	/// <summary>
	/// Stores the palette position under whichever colour set is current, so each set keeps its own
	/// choice when the user switches between sets.
	/// </summary>
	public void OnColorAction(int index, BuildingModeItemType type)
	{
		if (type == BuildingModeItemType.OBJECT)
		{
			m_materialColorObjects[m_currentColorSetObjects] = index;
			UpdateObjectButtons();
			UpdateObjectPaletteBackground();
		}
		else if (type == BuildingModeItemType.DOOR)
		{
			m_materialColorDoors[m_currentColorSetDoors] = index;
			UpdateDoorButtons();
			UpdateDoorPaletteBackground();
		}
		else
		{
			Debug.LogWarning("OnColorAction with index instead of color");
		}
		
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
	}

	/// <summary>
	/// The current set is switched even when the colour is not found, and the set's stored index
	/// then stays as it was. Door and object paths neither refresh buttons nor play a sound,
	/// whereas wall and floor go through OnColorAction, which does both.
	/// </summary>
	public void SwitchColor(GameDBColorSet colorSet, Color colorRGB, BuildingModeItemType type)
    {
		if (type == BuildingModeItemType.DOOR)
		{
			m_currentColorSetDoors = colorSet;
			int colorIndex = GetIndexInColorSet(colorSet, colorRGB);

			if (colorIndex != -1)
			{
				m_materialColorDoors[colorSet] = colorIndex;
			}
		}
		else if (type == BuildingModeItemType.OBJECT)
        {
			m_currentColorSetObjects = colorSet;
			int colorIndex = GetIndexInColorSet(colorSet, colorRGB);

            if (colorIndex != -1)
            {
				m_materialColorObjects[colorSet] = colorIndex;
			}
		}
		else if (type == BuildingModeItemType.WALL || type == BuildingModeItemType.FLOOR)
		{
			OnColorAction(colorRGB, type);
		}
	}

    /// <summary>
    /// Returns the first palette position whose colour exactly equals colorRGB, or -1. Channels are
    /// divided by 256, so a byte of 255 becomes 0.99609375, and colorRGB must have been built the
    /// same way with alpha 1 to match under Equals.
    /// </summary>
    private int GetIndexInColorSet(GameDBColorSet colorSet, Color colorRGB)
    {
		for (int i = 0; i < colorSet.Colors.Length; ++i)
		{
			Color color = new Color(colorSet.Colors[i].R / 256.0f,
								colorSet.Colors[i].G / 256.0f,
								colorSet.Colors[i].B / 256.0f);
			if (color.Equals(colorRGB))
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Button i stands for palette entry i, so the set needs at least as many colours as there are
	/// buttons. The one button whose colour equals m_materialColorFloors gets a grey background and
	/// the rest are made transparent.
	/// </summary>
	private void UpdateFloorPaletteBackground()
    {
		GameDBColorSet colorSet = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_FLOORS");
        for (int colorIndex = 0; colorIndex < m_floorColorButtons.Count; colorIndex++)
        {
			m_floorColorButtons[colorIndex].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = (m_materialColorFloors == MapEditorController.GetUnityColor(colorSet.Colors[colorIndex])) ? Color.gray : new Color(0.0f, 0.0f, 0.0f, 0.0f);
		}
	}

	private void UpdateWallPaletteBackground()
	{
		GameDBColorSet colorSet = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_WALLS");
		for (int colorIndex = 0; colorIndex < m_wallColorButtons.Count; colorIndex++)
		{
			m_wallColorButtons[colorIndex].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = (m_materialColorWalls == MapEditorController.GetUnityColor(colorSet.Colors[colorIndex])) ? Color.gray : new Color(0.0f, 0.0f, 0.0f, 0.0f);
		}
	}

	/// <summary>
	/// With no door set selected, the colour strip is hidden and the bottom panel moves up to y 0.
	/// A set missing from m_materialColorDoors only logs a warning and leaves the highlights
	/// unchanged.
	/// </summary>
	private void UpdateDoorPaletteBackground()
    {
		if (m_currentColorSetDoors == null)
		{
			m_doorColorsPanel.SetActive(false);
			m_doorBottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);
			return;
		}

		if (!m_materialColorDoors.ContainsKey(m_currentColorSetDoors))
		{
			Debug.LogWarning("Door color set not tracked: " + (m_currentColorSetDoors == null ? "NULL" : m_currentColorSetDoors.DatabaseID.ToString()));
			return;
		}
		for (int colorIndex = 0; colorIndex < m_doorColorButtons.Count; colorIndex++)
		{
			// Door choices are compared by stored index rather than by colour, so the highlighted
			// swatch is the button whose position equals the saved index.
			m_doorColorButtons[colorIndex].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = (colorIndex == m_materialColorDoors[m_currentColorSetDoors]) ? Color.gray : new Color(0.0f, 0.0f, 0.0f, 0.0f);
		}

		// A set with a single colour hides the strip and puts the bottom panel at y 0. With two or
		// more colours, the strip shows and the bottom panel drops to y -135.
		m_doorColorsPanel.SetActive(m_currentColorSetDoors.Colors.Length > 1);
		m_doorBottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, m_currentColorSetDoors.Colors.Length > 1 ? -135 : 0);
	}
	/// <summary>
	/// Always walks exactly five buttons, so m_objectColorButtons needs at least five entries. The
	/// current object set must already be a key in m_materialColorObjects.
	/// </summary>
	public void UpdateObjectPaletteBackground()
    {
		for (int colorIndex = 0; colorIndex < 5; colorIndex++)
		{
			m_objectColorButtons[colorIndex].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = (colorIndex == m_materialColorObjects[m_currentColorSetObjects]) ? Color.gray : new Color(0.0f, 0.0f, 0.0f, 0.0f);
		}
	}

	/// <summary>
	/// The icon is drawn with m_uiColorReplacementMaterial and tinted with materialColor.
	/// prefabDoor chooses both the click handler and whether the button controller treats the item
	/// as PREFAB or DOOR.
	/// </summary>
	public void CreateDoorTypeButton(Transform panel, Vector3 position, Vector2 size, string typeID, Sprite sprite, bool prefabDoor, Color materialColor)
	{
		GameObject button = Instantiate(m_doorButtonPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
		button.transform.SetParent(panel, false);
		
		button.GetComponent<RectTransform>().anchoredPosition = position - new Vector3(0.0f, button.GetComponent<RectTransform>().sizeDelta.y / 2.0f, 0.0f);
		
		if (sprite != null)
		{
			UnityEngine.UI.Image icon = button.GetComponentsInChildren<UnityEngine.UI.Image>()[1]; //0 is te background so 1 is icon
			icon.material = m_uiColorReplacementMaterial;
			icon.sprite = sprite;
			icon.color = materialColor;
		}
		
		button.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(typeID);
		button.AddComponent<HoverTooltipDelay>();

		if (prefabDoor)
		{
			button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { OnPrefabDoorButtonAction(typeID); });
			button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.PREFAB, typeID);
		}
		else
		{
			button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { OnDoorButtonAction(typeID); });
			button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.DOOR, typeID);
		}

		m_allButtons.Add(button);
		// UpdateDoorButtons reads m_doorButtons by position, so the order buttons are added here
		// must match the order it walks the database.
		m_doorButtons.Add(button);
	}
	
	private void CreateRoomButton(int index, string typeID, Sprite sprite)
	{
		// Grid slot from a flat index; for example, with 4 per row, index 6 gives column 2 and row
		// 1.
		int buttonIndexInRow = index % UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		int rowIndex = index / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;

		GameObject button = Instantiate(m_roomButtonPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
		button.transform.SetParent(m_roomPanel.transform, false);

		// x is the border plus the column times horizontal spacing. y goes down one object spacing
		// per row, minus the top border and half the button's height. z is fixed at 1000.
		button.GetComponent<RectTransform>().anchoredPosition = new Vector3(UISettings.Instance.BUILDING_MODE_BORDER_X + buttonIndexInRow * UISettings.Instance.BUILDING_MODE_SPACING_X, -1 * UISettings.Instance.BUILDING_MODE_SPACING_Y_OBJECTS * rowIndex - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP - button.GetComponent<RectTransform>().sizeDelta.y / 2.0f, 1000.0f);

		GameObject icon = button.transform.Find("Icon").gameObject;
		icon.GetComponentInChildren<UnityEngine.UI.Image>().sprite = sprite;

		button.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(typeID);
		button.AddComponent<HoverTooltipDelay>();

		button.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() => { OnRoomButtonAction(typeID); });
		button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.ROOM, typeID);

		m_allButtons.Add(button);
		m_roomButtons.Add(button);
	}
	
	/// <summary>
	/// Lays out an object button on the same grid as rooms. It picks the icon, tints it, builds the
	/// label, and colours the first Image found in the hierarchy according to the
	/// missing-requirement flags.
	/// </summary>
	private void CreateObjectButton(int index, int textureID, string customTextureID, string typeID, bool prefabObject, bool highlighted, bool isCompositeObject, int missingCount, bool missingOptional, bool missingInAnotherObject, Color materialColor, bool showText = true, string locID = null)
	{
		int buttonIndexInRow = index % UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		int rowIndex = index / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;

		GameObject button = Instantiate(m_objectButtonPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
		button.transform.SetParent(m_objectPanel.transform, false);
		
		button.GetComponent<RectTransform>().anchoredPosition = new Vector3(UISettings.Instance.BUILDING_MODE_BORDER_X + buttonIndexInRow * UISettings.Instance.BUILDING_MODE_SPACING_X, -1 * UISettings.Instance.BUILDING_MODE_SPACING_Y_OBJECTS * rowIndex - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP - button.GetComponent<RectTransform>().sizeDelta.y / 2.0f, 1000.0f);

		GameObject icon = button.transform.Find("Icon").gameObject;
		UnityEngine.UI.Image image = icon.GetComponentInChildren<UnityEngine.UI.Image>();
		// A non-empty customTextureID overrides the numeric textureID for the icon.
		if (string.IsNullOrEmpty(customTextureID))
		{
			image.sprite = IconManager.Instance.GetIcon(textureID);
		}
		else
		{
			image.sprite = IconManager.Instance.GetIcon(customTextureID);
		}

		image.material = m_uiColorReplacementMaterial;
		image.color = materialColor;

		// locID, when given, replaces typeID as the string key. A missingCount above 1 prefixes
		// the count, so 3 gives "3 x " followed by the name. A showText of false leaves the label
		// empty.
		string loc = showText ? 
			(missingCount > 1 ? missingCount + " x " + StringTable.GetInstance().GetLocalizedText(string.IsNullOrEmpty(locID) ? typeID : locID) : StringTable.GetInstance().GetLocalizedText(string.IsNullOrEmpty(locID) ? typeID : locID)) : string.Empty;

		button.GetComponentInChildren<Text>().text = loc;
		button.AddComponent<HoverTooltipDelay>();

		if (prefabObject)
		{
			button.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() => { OnPrefabObjectButtonAction(typeID); });
			button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.PREFAB, typeID);
		}
		else
		{
			button.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() => { ObjectButtonAction(typeID); });
			if (isCompositeObject)
			{
				button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.COMPOSITEOBJECT, typeID);
			}
			else
			{
				button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.OBJECT, typeID);
			}
			
		}

		GameObject exclamation = button.transform.Find("Exclamation").gameObject;
		// The exclamation mark shows for any missing count, including 1, which has no count prefix
		// in the label.
		exclamation.SetActive(missingCount > 0);

		// Flag precedence is missingInAnotherObject first, then missingCount, then
		// missingOptional. Highlighted buttons multiply that colour by the selection theme colour,
		// and a highlighted button with no flags gets the plain theme colour.
		if(highlighted)
		{
			if(missingInAnotherObject)
            {
				// Multiplying a Color by 1.25f scales all four channels, alpha included.
				button.GetComponentInChildren<UnityEngine.UI.Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION * UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT * 1.25f;
			}
			else if(missingCount > 0)
			{
				button.GetComponentInChildren<UnityEngine.UI.Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION * UISettings.Instance.COLOR_BUILDING_MODE_REQUIRED;
			}
			else if(missingOptional)
			{
				button.GetComponentInChildren<UnityEngine.UI.Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION * UISettings.Instance.COLOR_BUILDING_MODE_OPTIONAL;
			}
			else
			{
				button.GetComponentInChildren<UnityEngine.UI.Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION;
			}
		}
		else
		{
			// A button that is not highlighted and has no flags keeps the colour it had in the
			// prefab.
			if (missingInAnotherObject)
            {
				button.GetComponentInChildren<UnityEngine.UI.Image>().color = UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT * 1.25f;
			}
			else if (missingCount > 0)
			{
				button.GetComponentInChildren<UnityEngine.UI.Image>().color = UISettings.Instance.COLOR_BUILDING_MODE_REQUIRED;
			}
			else if (missingOptional)
			{
				button.GetComponentInChildren<UnityEngine.UI.Image>().color = UISettings.Instance.COLOR_BUILDING_MODE_OPTIONAL;
			}
		}

		m_allButtons.Add(button);
		m_objectButtons.Add(button);
	}

	/// <summary>
	/// Uses a fixed grid of 4 per row, 58 apart horizontally and 64 vertically, from (32, -30); for
	/// example, index 5 gives column 1, row 1, at (90, -94). The button is not added to a category
	/// list but is returned to the caller.
	/// </summary>
	private GameObject CreateUserPrefabButton(int index, string prefabName, BuildingModeCategories category)
	{
		GameObject button = Instantiate(m_objectButtonPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
		
		int buttonIndexInRow = index % 4;
		int rowIndex = index / 4;

		button.transform.SetParent(m_prefabPanel.transform, false);

		button.GetComponent<RectTransform>().anchoredPosition = new Vector3(32 + buttonIndexInRow * 58, -30 - 64 * rowIndex, 1000.0f);

		button.GetComponentInChildren<Text>().text = prefabName;

		GameObject icon = button.transform.Find("Icon").gameObject;
		UnityEngine.UI.Image image = icon.GetComponentInChildren<UnityEngine.UI.Image>();
		image.sprite = IconManager.Instance.GetIcon(265);

		// The dev and user saved categories differ only in the flag passed to PrefabButtonAction.
		// Other categories get no click listener.
		if (category == BuildingModeCategories.SAVED_DEV_PREFABS)
		{
			button.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() => { PrefabButtonAction(prefabName, false); });
		}
		else if (category == BuildingModeCategories.SAVED_USER_PREFABS)
		{
			button.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() => { PrefabButtonAction(prefabName, true); });
		}
		

		m_allButtons.Add(button);

		return button;
	}

	
	/// <summary>
	/// Uses a grid of 2 per row, 120 apart horizontally and 130 vertically, from (60, -65); for
	/// example, index 3 gives column 1, row 1, at (180, -195). The database ID string is used for
	/// both the click handler and the button controller.
	/// </summary>
	private GameObject CreatePrefabButton(int index, GameDBPrefabObject prefabObject)
	{
		GameObject button = Instantiate(m_prefabButtonPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
		
		int buttonIndexInRow = index % 2;
		int rowIndex = index / 2;

		button.transform.SetParent(m_prefabPanel.transform, false);

		button.GetComponent<RectTransform>().anchoredPosition = new Vector3(60 + buttonIndexInRow * 120, -65 - 130 * rowIndex, 1000.0f);

		// A positive DisplayedSizeX appends the footprint to the label, for example " - 2 x 3"
		// after the localized abbreviation.
		if(prefabObject.DisplayedSizeX > 0)
		{
			button.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(prefabObject.AbbreviationLocID) + " - " + prefabObject.DisplayedSizeX + " x " + prefabObject.DisplayedSizeY;
		}
		else
		{
			button.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(prefabObject.AbbreviationLocID);
		}

		button.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() => { OnPrefabButtonAction(prefabObject.DatabaseID.ToString()); });

		button.AddComponent<HoverTooltipDelay>();
		button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.PREFAB, prefabObject.DatabaseID.ToString());
		m_allButtons.Add(button);

		return button;
	}

	/// <summary>
	/// Counts visible floors in two passes, indoor first and then outdoor, with n shared across
	/// both. Only positions from start up to but not including end get buttons, so only the page
	/// given by m_page is built.
	/// </summary>
	public void UpdateFloorButtons(bool showPalette)
	{
		int n = 0;
		int start = m_page * UIManager.Instance.GetFloorsPerPage();
		int end = (m_page + 1) * UIManager.Instance.GetFloorsPerPage();

		foreach(GameObject button in m_floorButtons)
		{
			// DestroyImmediate removes the old buttons at once, so the rebuilt list does not mix
			// with objects waiting for end-of-frame destruction.
			DestroyImmediate(button);
		}
		m_floorButtons.Clear();
		
		bool[] outdoorLoopControl = { false, true };
		foreach(bool outdoor in outdoorLoopControl)
		{
			foreach (GameDBFloorType floorType in Database.Instance.GetEntries<GameDBFloorType>())
			{
				if(!floorType.HiddenInUI && floorType.Outdoors == outdoor)
				{
					if (n >= start && n < end)
					{
						// Transparent floor types use a fixed atlas cell instead of their own
						// TextureID.
						GLib.Vector2i atlasIndex = floorType.IsTransparent() ? TileTextureHelper.GetTextureIndex(165) : TileTextureHelper.GetTextureIndex(floorType.TextureID);
						string floorsAssetRef = Database.Instance.GetEntry<GameDBTweakableString>("TEXTURE_ASSET_FLOOR").Value;

						// Each atlas cell is 256x128, so cell (2, 1) cuts the rect at x 512, y
						// 128. The sprite is cached in m_currentFloorSprites under that cell.
						m_currentFloorSprites[atlasIndex.m_x, atlasIndex.m_y] = StreamingAssetManager.GetInstance().CreateSprite(floorsAssetRef, new Rect(atlasIndex.m_x * 256, atlasIndex.m_y * 128, 256.0f, 128.0f));

						// Position within the page on a 4-column grid; for example, n 9 with start
						// 0 gives row 2, column 1.
						int buttonIndex = n - start;
						int rowIndex = buttonIndex / 4;
						int colIndex = buttonIndex % 4;

						// spawn another button
						CreateTileTypeButton(m_tilePanel.transform, new Vector3(colIndex * UISettings.Instance.BUILDING_MODE_SPACING_X + UISettings.Instance.BUILDING_MODE_BORDER_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_FLOORS - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP, 1000), new Vector2(32, 32), floorType.DatabaseID.ToString(), floorType.IconIndex, (floorType.CustomIconAssetRef == null) ? string.Empty : floorType.CustomIconAssetRef.Entry.DatabaseID.ToString());

						// if the floor type is selected, change the color of it's panel in the panel.
						GameObject buttonBackground = m_floorButtons[buttonIndex].transform.Find("Background").gameObject;
						// Highlights the floor whose database ID string equals the editor's
						// current object ID.
						if (floorType.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID)
						{
							buttonBackground.GetComponent<UnityEngine.UI.Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION;
						}
						else
						{
							buttonBackground.GetComponent<UnityEngine.UI.Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
						}
						
						UnityEngine.UI.Image[] images = m_floorButtons[buttonIndex].GetComponentsInChildren<UnityEngine.UI.Image>();
						images[1].color = m_materialColorFloors; // 0 is the frame so 1 is the icon
					}

					n++;
				}
			}

			//always finish the row
			while (n % 4 != 0)
            {
				// Pads each group to a multiple of 4 so outdoor floors start on a new row. Padding
				// inside the page adds null, which keeps list positions equal to n - start for the
				// m_floorButtons lookups above.
				if (n >= start && n < end)
				{
					m_floorButtons.Add(null);
				}
				n++;
			}
		}
		// For example, 20 counted slots with 16 per page give 20 / 16 + 1 = 2 pages.
		m_pageCount = n / UIManager.Instance.GetFloorsPerPage() + 1;

		int rows = (n + UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW - 1)/ UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;

		SetPageButtonsActive(m_pageCount > 1);

		// update the number of rows that need to be displayed and format
		if (m_pageCount > 1)
		{
			m_textPage.GetComponent<Text>().text = (m_page + 1) + "/" + m_pageCount;
			// With several pages, the panel keeps the height of a full page even on a shorter last
			// page.
			rows = UIManager.Instance.GetFloorsPerPage() / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		}
		else
		{
			m_textPage.GetComponent<Text>().text = string.Empty;
			// On a single page, the row count is n rounded up to fours; for example, 6 gives 2
			// rows.
			rows = (n + 3) / 4;
		}

		m_tileColorsPanel.SetActive(showPalette);

		// The height is the rows times the floor spacing plus the bottom border, 5 smaller when
		// the palette is hidden.
		m_tilePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_tilePanel.GetComponent<RectTransform>().sizeDelta.x, rows * UISettings.Instance.BUILDING_MODE_SPACING_Y_FLOORS + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM + (showPalette ? 0 : -5));
		// Offsets the panel down by half its new height; for example, a panel 300 high sits at y
		// -150.
		m_tilePanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -m_tilePanel.GetComponent<RectTransform>().sizeDelta.y / 2.0f);
		m_tileBottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, showPalette ? -152 : -17);
	}

	/// <summary>
	/// Mirrors the floor rebuild in a single pass, with no row padding and no null entries. It uses
	/// the objects-per-page size, and its rows start without the top border.
	/// </summary>
	public void UpdateWallButtons(bool showPalette)
	{
		int n = 0;

		foreach(GameObject button in m_wallButtons)
		{
			DestroyImmediate(button);
		}
		m_wallButtons.Clear();

        int start = m_page * UIManager.Instance.GetObjectsPerPage();
        int end = (m_page + 1) * UIManager.Instance.GetObjectsPerPage();

        foreach (GameDBWall wallType in Database.Instance.GetEntries<GameDBWall>())
		{
            if (!wallType.Hidden)
            {
				// buttonIndex is negative for walls before the page but is only used inside the
				// range check.
				int buttonIndex = n - start;
				int rowIndex = buttonIndex / 4;
				int colIndex = buttonIndex % 4;
				if (n >= start && n < end)
				{

					// spawn another button
					Sprite sprite = string.IsNullOrEmpty(wallType.CustomIconAssetRef) ? IconManager.Instance.GetIcon(wallType.IconIndex) : IconManager.Instance.GetIcon(wallType.CustomIconAssetRef);
					CreateWallTypeButton(m_wallPanel.transform, new Vector3(colIndex * UISettings.Instance.BUILDING_MODE_SPACING_X + UISettings.Instance.BUILDING_MODE_BORDER_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_WALLS, 1000), new Vector2(32, 32), wallType.DatabaseID.ToString(), sprite);

					// if the wall type is selected, change the color of it's panel in the panel.
					if (wallType.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID)
					{
						m_wallButtons[buttonIndex].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION; // 0 is the background so 1 is the icon
					}
					else
					{
						m_wallButtons[buttonIndex].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					}
					// The icon is tinted with the single stored wall colour, so every wall button
					// shows the same tint.
					m_wallButtons[buttonIndex].GetComponentsInChildren<UnityEngine.UI.Image>()[1].color = m_materialColorWalls; // 0 is the background so 1 is the icon
				}

				n++;
			}
		}
		// Integer division truncates toward zero, so 0 walls give ((-1) / 16) + 1 = 1 page, and 17
		// walls with 16 per page give 2.
		m_pageCount = ((n - 1) / UIManager.Instance.GetObjectsPerPage()) + 1;

		int rows = (n + UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;

		SetPageButtonsActive(m_pageCount > 1);

		// update the number of rows that need to be displayed and format
		if (m_pageCount > 1)
		{
			m_textPage.GetComponent<Text>().text = (m_page + 1) + "/" + m_pageCount;
			rows = UIManager.Instance.GetObjectsPerPage() / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		}
		else
		{
			m_textPage.GetComponent<Text>().text = string.Empty;
			rows = (n + 3) / 4;
		}

        UIManager.UpdateFont(m_textPage);

		m_wallColorsPanel.SetActive(showPalette);

		m_wallPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_wallPanel.GetComponent<RectTransform>().sizeDelta.x, rows * UISettings.Instance.BUILDING_MODE_SPACING_Y_WALLS + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM + (showPalette ? 0 : -5));
		m_wallPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -m_wallPanel.GetComponent<RectTransform>().sizeDelta.y / 2.0f);
		m_wallBottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, showPalette ? -152 : -17);
	}

	/// <summary>
	/// Regular doors come first, followed by prefabs tagged ui_door, with n shared so the prefabs
	/// continue the same 4-column grid. Icons start black and are recoloured by UpdateDoorButtons.
	/// </summary>
	private void CreateDoorButtons()
	{
		int n = 0;
		
		foreach (GameDBDoor doorType in Database.Instance.GetEntries<GameDBDoor>())
		{
			if(!doorType.HiddenInUI)
			{
				// A custom icon reference is looked up by its entry's database ID string, and
				// otherwise the numeric IconIndex is used.
				Sprite sprite = doorType.CustomIconAssetRef == null ? IconManager.Instance.GetIcon(doorType.IconIndex) : IconManager.Instance.GetIcon(doorType.CustomIconAssetRef.Entry.DatabaseID.ToString());

				int rowIndex = n / 4;
				int colIndex = n % 4;
				CreateDoorTypeButton(m_doorPanel.transform, new Vector3(UISettings.Instance.BUILDING_MODE_BORDER_X + colIndex * UISettings.Instance.BUILDING_MODE_SPACING_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_DOORS - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP, 1000), new Vector2(32, 32), doorType.DatabaseID.ToString(), sprite, false, Color.black);
				n++;
			}
		}

		foreach(GameDBPrefabObject doorPrefab in Database.Instance.GetEntries<GameDBPrefabObject>())
		{
			if(doorPrefab.HasTag("ui_door"))
			{
				Sprite doorPrefabSprite = doorPrefab.CustomIconAssetRef == null ? IconManager.Instance.GetIcon(doorPrefab.IconIndex) : IconManager.Instance.GetIcon(doorPrefab.CustomIconAssetRef.Entry.DatabaseID.ToString());
				int rowIndex = n / 4;
				int colIndex = n % 4;
				CreateDoorTypeButton(m_doorPanel.transform, new Vector3(UISettings.Instance.BUILDING_MODE_BORDER_X + colIndex * UISettings.Instance.BUILDING_MODE_SPACING_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_DOORS - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP, 1000), new Vector2(32, 32), doorPrefab.DatabaseID.ToString(), doorPrefabSprite, true, Color.black);
				n++;
			}
		}
		
		
		// The height covers n rounded up to rows of 4; for example, 7 doors give 2 rows.
		m_doorPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_doorPanel.GetComponent<RectTransform>().sizeDelta.x, ((n + 3) / 4) * UISettings.Instance.BUILDING_MODE_SPACING_Y_DOORS + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM);
		m_doorPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -m_doorPanel.GetComponent<RectTransform>().sizeDelta.y / 2.0f);
	}

	/// <summary>
	/// Walks doors and ui_door prefabs with the same filters and order as CreateDoorButtons, so
	/// m_doorButtons[n] is the button made for that entry. Each door's colour set must be a key in
	/// m_materialColorDoors.
	/// </summary>
	public void UpdateDoorButtons()
	{
		int n = 0;
		foreach (GameDBDoor doorType in Database.Instance.GetEntries<GameDBDoor>())
		{
			if(!doorType.HiddenInUI)
			{
				// if the door type is selected, change the color of it's panel in the panel.
				if (doorType.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID)
				{
					m_doorButtons[n].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION; // 0 is the background so 1 is the icon
				}
				else
				{
					m_doorButtons[n].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				}
				GameDBColorSet doorColorSet = GetColorSet(doorType);
				// The icon takes the colour at the index saved for that door's set, so doors
				// sharing a set show the same colour.
				m_doorButtons[n].GetComponentsInChildren<UnityEngine.UI.Image>()[1].color = MapEditorController.GetUnityColor(doorColorSet.Colors[m_materialColorDoors[doorColorSet]]); // 0 is the background so 1 is the icon

				n++;
			}
		}

		foreach(GameDBPrefabObject doorPrefab in Database.Instance.GetEntries<GameDBPrefabObject>())
		{
			if(doorPrefab.HasTag("ui_door"))
			{
				// if the door prefab is selected, change the color of it's panel in the panel.
				if (string.IsNullOrEmpty(MapEditorController.sm_instance.m_currentObjectDatabaseID) && PrefabManager.sm_instance.m_selectedGameDBPrefab != null && doorPrefab.DatabaseID.Equals(PrefabManager.sm_instance.m_selectedGameDBPrefab.DatabaseID))
				{
					m_doorButtons[n].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION; // 0 is the background so 1 is the icon
				}
				else
				{
					m_doorButtons[n].GetComponentsInChildren<UnityEngine.UI.Image>()[0].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				}
				GameDBColorSet doorColorSet = GetColorSet(doorPrefab);
				m_doorButtons[n].GetComponentsInChildren<UnityEngine.UI.Image>()[1].color = MapEditorController.GetUnityColor(doorColorSet.Colors[m_materialColorDoors[doorColorSet]]); // 0 is the background so 1 is the icon

				n++;
			}
		}
	}
}
