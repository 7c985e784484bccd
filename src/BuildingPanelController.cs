/*
 * Drives the building-mode side panel of the map editor: it switches the active tool category,
 * shows the panels that belong to it, and puts the editor and view into matching states. A
 * singleton instance is claimed in Awake, and Update then waits until streaming assets are ready
 * before LateInit wires every button to its handler and builds the department prefab buttons. Most
 * handlers end in SwitchMainCategory, which cancels any object or prefab move, records the
 * category in m_mainCategory, and writes mouse mode, filters and view mode into the shared
 * MapEditorController, MapEditorUIController and ViewModeController singletons. Highlight arrays
 * mark the active tool in each bottom panel, and a timed status bar reports errors such as an
 * unavailable undo.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;
using Solrelix;

/// <summary>
/// Tool categories the panel can switch to; each value has its own case in SwitchMainCategory,
/// whose default branch throws, so a new value needs a matching case there.
/// </summary>
public enum BuildingModeCategories
{
	FOUNDATIONS = 0,
	FOUNDATIONS_DELETE_WALLS,
	FLOORS,
	WALLS,
	DOORS_WINDOWS,
	PILLARS,
	OBJECTS,
	PREFAB_CATEGORY,
	WALLS_RECTANGLE,
	ELEVATORS,
	AMBULANCES,
    SAVED_USER_PREFABS,
    SAVED_DEV_PREFABS,
	FLOORS_OUTDOORS,
    LOCKING_AREA,
    UNLOCKING_AREA,
}

/// <summary>
/// Implements the pointer enter and exit handlers only to track whether the cursor is over this
/// panel.
/// </summary>
public class BuildingPanelController : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    /// <summary>
    /// Parent panel shared by the floor, wall, pillar, elevator and ambulance tools; the
    /// foundations, door and object categories switch it off or leave it hidden.
    /// </summary>
    public GameObject m_panelWallsFloors;
	public GameObject m_panelFoundations;	
	public GameObject m_panelFloors;
	public GameObject m_panelWalls;
	public GameObject m_panelDoors;
	public GameObject m_panelObjects;
    public GameObject m_panelPrefabs;

	public GameObject m_buttonFoundations;
	public GameObject m_buttonFoundationsCreate;
	public GameObject m_buttonFoundationsCreateBig;
	public GameObject m_buttonFoundationsRemoveWalls;
	public GameObject m_buttonFloorWalls;

	public GameObject m_buttonWalls;
	public GameObject m_buttonWallsBottom;
	public GameObject m_buttonWallsRectangle;
	public GameObject m_buttonDeleteWalls;
	public GameObject m_buttonDeleteWallsRectangle;
	public GameObject m_buttonFloors;

	public GameObject m_buttonPillars;
	public GameObject m_buttonElevators;
	public GameObject m_buttonAmbulances;

	public GameObject m_buttonDecals;

	// Bottom panel highlight images
	public GameObject[] m_buttonBackgrounds;
	/// <summary>
	/// The highlight arrays below are indexed by tool position in their bottom panel; the
	/// Set...ToolHighlight methods turn on at most one entry of an array.
	/// </summary>
	public GameObject[] m_wallButtonBackgrounds;
	public GameObject[] m_foundationsButtonBackgrounds;
	public GameObject[] m_floorButtonBackgrounds;
	public GameObject[] m_doorButtonBackgrounds;
	public GameObject[] m_objectButtonBackgrounds;
	public GameObject[] m_prefabButtonBackgrounds;

	public GameObject m_buttonDoors;
	public GameObject m_buttonObjects;
	public GameObject m_panelObjectFilters;

	public GameObject m_buttonPrefabPlace;
	public GameObject m_buttonPrefabsSavedDev;
	public GameObject m_buttonPrefabCreate;
	public GameObject m_buttonPrefabMove;

    /// <summary>
    /// Every button in each of these arrays gets the same click handler in LateInit, so the same
    /// tool can appear in several panels.
    /// </summary>
    public GameObject[] m_buttonsBulldoze;
    public GameObject[] m_buttonsBulldozeFoundations;
    public GameObject[] m_buttonsUndo;

    public GameObject m_buttonCloneObject;
    public GameObject m_buttonCloneDoor;
    public GameObject m_buttonCloneWall;
	public GameObject m_buttonCloneFloor;

	public GameObject m_panelCategoryFilters;

	public GameObject m_textStatusBar;

	public GameObject m_panelTime;
	public GameObject m_panelDayNight;

	public GameObject m_departmentButtonPrefab;
	/// <summary>
	/// Laid out as: index 0 for general room prefabs, one entry per department shown in prefabs,
	/// then a last entry for the user's own saved prefabs; sized to fit exactly that count.
	/// </summary>
	public GameObject[] m_departmentPrefabButtons;
	/// <summary>
	/// Maps a department type to the icon child of its prefab button (not the button root), so
	/// SwitchToDepartmentPrefabs can raise that icon's click.
	/// </summary>
	private Dictionary<GameDBDepartment, GameObject> m_departmentButtonsMap;

	/// <summary>
	/// Filter tag of the last prefab group chosen; the prefab place button reopens PREFAB_CATEGORY
	/// with it, and it is null after choosing the user's own prefabs.
	/// </summary>
	private string m_lastPrefabFilter;

	/// <summary>
	/// Holds the first instance that ran Awake; later instances destroy themselves.
	/// </summary>
	static BuildingPanelController sm_instance;
	/// <summary>
	/// Set by the pointer enter and exit handlers; it stays true while the cursor is over this
	/// panel.
	/// </summary>
	public bool m_isCursorOver;

	public static BuildingPanelController Instance
	{
		get { return sm_instance; }
	}

	/// <summary>
	/// Counts down by one every frame in Update; the clone handlers set it to 2, so it drops to 1
	/// and then 0 over the next two Updates, and keeps falling below zero afterwards.
	/// </summary>
	public int m_UIDelay;

	/// <summary>
	/// Last category applied by SwitchMainCategory; SwitchToLastMode reapplies it, and
	/// UpdateKeyboard checks it to block Delete in the doors category.
	/// </summary>
	public BuildingModeCategories m_mainCategory;
	/// <summary>
	/// Guards LateInit so the delegates and department buttons are set up once, whether Update or
	/// SwitchToDepartmentPrefabs gets there first.
	/// </summary>
	bool m_initialized = false;

	public void Awake()
	{
		// The first instance becomes the singleton; Destroy on a later duplicate takes effect at
		// the end of the frame, so its Update can still run once.
		if( sm_instance == null )
		{
			sm_instance = this;
		}
		else if( sm_instance != this )
		{
			Destroy( gameObject );
		}
	}

	public void Update()
	{
		// Decremented before anything else, so m_UIDelay goes down on every frame whether or not
		// initialization is done.
		m_UIDelay--;

		// LateInit reads department and icon data, so it waits until the streaming asset manager
		// reports ready; until then the panel is added to the input-blocking list on every frame.
		if( !m_initialized )
		{
			if( StreamingAssetManager.GetInstance().IsReady() )
			{
				LateInit();
				m_initialized = true;
			}
			MapEditorUIController.Instance.m_panelsBlockingInput.Add( gameObject );
		}
		// Undo icons and the keyboard shortcut are refreshed on every frame, including frames
		// before initialization.
		UpdateUndoButtons();
        UpdateKeyboard();
    }

    /// <summary>
    /// Sets each undo button's icon and tooltip to one of two states, depending on whether the
    /// UndoManager has a snapshot to recall; buttons without an IconButtonController are skipped.
    /// </summary>
    private void UpdateUndoButtons()
    {
        bool undoAvailable = UndoManager.sm_Instance.UndoAvailable();
        
        foreach(var undoButton in m_buttonsUndo)
        {
            var cntrl = undoButton.GetComponent<IconButtonController>();
            if (cntrl != null)
            {
                cntrl.SetIcon(undoAvailable ? 2572 : 2573);
                cntrl.SetTextLocID(undoAvailable ? "TOOLTIP_BUILDING_UNDO" : "TOOLTIP_BUILDING_UNDO_UNAVAILABLE", false);
            }
        }       
    }

    /// <summary>
    /// Hooks each button to its handler once; the large foundations button is a plain Unity Button
    /// and gets an onClick listener instead of an IconButtonController delegate.
    /// </summary>
    private void LateInit()
    {
        m_buttonFoundations.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonFoundationsClicked );
		m_buttonFoundationsCreate.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonFoundationsCreateClicked );
		m_buttonFoundationsCreateBig.GetComponent<Button>().onClick.AddListener( OnButtonFoundationsCreateClicked );
		m_buttonFoundationsRemoveWalls.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonFoundationsRemoveWallsClicked );
		m_buttonFloorWalls.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonFloorWallsClicked );
		m_buttonFloors.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonFloorsClicked );
		m_buttonWalls.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonWallsClicked );
		m_buttonWallsBottom.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonWallsClicked );
		m_buttonWallsRectangle.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonWallsRectangleClicked );
		m_buttonDeleteWalls.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonDeleteWallsClicked );
		m_buttonDeleteWallsRectangle.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonDeleteWallsRectangleClicked );
		m_buttonDoors.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonDoorsClicked );
		m_buttonPillars.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonPillarsClicked );
		m_buttonElevators.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonElevatorsClicked );
		m_buttonAmbulances.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonAmbulancesClicked );
		m_buttonObjects.GetComponent<IconButtonController>().SetOnClickedDelegate( OnButtonObjectsClicked );
		
		m_buttonPrefabCreate.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonPrefabCreateClicked);
		m_buttonPrefabMove.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonPrefabMoveClicked);

		// Outside developer builds the saved developer prefabs button is hidden and never gets a
		// click handler.
		if (!DebugControllerEngine.DEVELOPER_BUILD)
		{
			m_buttonPrefabsSavedDev.SetActive(false);
		}
		else {
			m_buttonPrefabsSavedDev.GetComponent<IconButtonController>().SetOnClickedDelegate( () => { SwitchMainCategory( BuildingModeCategories.SAVED_DEV_PREFABS ); } );
		}
		// Reuses m_lastPrefabFilter, so the place button reopens the prefab group picked last;
		// with a null filter the PREFAB_CATEGORY case keeps the current object filters.
		m_buttonPrefabPlace.GetComponent<IconButtonController>().SetOnClickedDelegate( () => { SwitchMainCategory( BuildingModeCategories.PREFAB_CATEGORY, m_lastPrefabFilter ); } );

		foreach(var button in m_buttonsBulldoze)
		{
			button.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { BulldozeButtonClicked(); });
		}
		foreach(var button in m_buttonsBulldozeFoundations)
		{
			// The foundations bulldoze buttons do not go through BulldozeButtonClicked: they enter
			// foundation bulldozing and highlight foundations tool 1 without cancelling the
			// current action.
			button.GetComponent<IconButtonController>().SetOnClickedDelegate(() => 
			{
				OnButtonBulldozeFoundationsClicked();
				SetBottomFoundationsPanelToolHighlight(1);
			});
		}

		foreach(var button in m_buttonsUndo)
		{
			button.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { OnUndoClicked(); });
		}

		m_buttonCloneObject.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { CloneObjectClicked(); });
        m_buttonCloneDoor.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { CloneDoorClicked(); });
        m_buttonCloneWall.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { CloneWallClicked(); });
		m_buttonCloneFloor.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { CloneFloorClicked(); });

		// Starts with the first wall tool highlighted, before any category has been chosen.
		SetBottomWallPanelToolHighlight(0);
		
		// Runs last, because it uses m_departmentPrefabButtons and m_panelPrefabs after the other
		// buttons are wired.
		InitDepartmentPrefabButtons();
	}

	/// <summary>
	/// Reapplies the stored category with an empty filter tag, so a prefab category comes back with
	/// its current object filters rather than a new tag.
	/// </summary>
	public void SwitchToLastMode()
	{
		SwitchMainCategory(m_mainCategory);
	}

	/// <summary>
	/// Builds the prefab buttons in grid order: the general rooms button, one button per department
	/// whose type has ShowInPrefabs set, then the user's own prefabs button. Each department
	/// callback sets the hospital's active department before switching, so the prefab list opens in
	/// that department's context.
	/// </summary>
	private void InitDepartmentPrefabButtons()
	{
		m_departmentButtonsMap = new Dictionary<GameDBDepartment, GameObject>();
		// Filters by the department type's ShowInPrefabs flag, so departments with it unset get no
		// button and are not in m_departmentButtonsMap.
		List<Department> departments = Hospital.Instance.m_departments.Where(department => department.m_departmentPersistentData.m_departmentType.Entry.ShowInPrefabs).ToList();
		m_departmentPrefabButtons = new GameObject[departments.Count + 2];
		int buttonIndex = 0;
		CreateDepartmentButton(buttonIndex++, 386, "TOOLTIP_BUILDING_PREFAB_GENERAL", () => { MapEditorUIController.Instance.CancelWhateverAction(); SwitchMainCategory(BuildingModeCategories.PREFAB_CATEGORY, "ui_prefab_rooms"); m_lastPrefabFilter = "ui_prefab_rooms"; });
		for (int i = 0; i < departments.Count; i++)
		{
			Department department = departments[i];
			GameDBDepartment gameDBDepartment = departments[i].m_departmentPersistentData.m_departmentType.Entry;
			// Departments with a custom light-background asset use the sprite overload; the rest
			// fall back to an icon index derived from the department's IconID.
			if (gameDBDepartment.CustomIcon_2_LightBackgroundAssetRef != null)
			{
				CreateDepartmentButton(buttonIndex++, IconManager.Instance.GetIcon(gameDBDepartment.CustomIcon_2_LightBackgroundAssetRef.XmlID), gameDBDepartment.PrefabsTooltipId, () => { MapEditorUIController.Instance.CancelWhateverAction(); Hospital.Instance.m_activeDepartment = department; SwitchMainCategory(BuildingModeCategories.PREFAB_CATEGORY, gameDBDepartment.PrefabsTag); m_lastPrefabFilter = gameDBDepartment.PrefabsTag; }, department.GetDepartmentType());
			}
			else
			{
				CreateDepartmentButton(buttonIndex++, gameDBDepartment.IconID + 2, gameDBDepartment.PrefabsTooltipId, () => { MapEditorUIController.Instance.CancelWhateverAction(); Hospital.Instance.m_activeDepartment = department; SwitchMainCategory(BuildingModeCategories.PREFAB_CATEGORY, gameDBDepartment.PrefabsTag); m_lastPrefabFilter = gameDBDepartment.PrefabsTag; }, department.GetDepartmentType());
			}
		}
		// Passes a null filter and clears m_lastPrefabFilter, so the place button later reopens
		// with the current filters rather than a department tag.
		CreateDepartmentButton(buttonIndex++, 882, "TOOLTIP_BUILDING_PREFAB_OWN", () => { MapEditorUIController.Instance.CancelWhateverAction(); SwitchMainCategory(BuildingModeCategories.SAVED_USER_PREFABS, null); m_lastPrefabFilter = null; });
	}

	/// <summary>
	/// Turns on the background child of the selected button and turns it off on every other prefab
	/// button, so exactly one group looks selected after a click.
	/// </summary>
	private void UpdateDepartmentPrefabBackground(GameObject selectedDepartmentButton)
	{
		foreach (GameObject departmentPrefabButton in m_departmentPrefabButtons)
		{
			departmentPrefabButton.transform.Find("DepartmentPrefabBackground").gameObject.SetActive(departmentPrefabButton == selectedDepartmentButton);
		}
	}

	/// <summary>
	/// Opens the prefab list of one department by raising the same click as its button, so the
	/// callback, active department and background highlight all update. It can be called before
	/// Update finished initializing, in which case it runs LateInit right away without waiting for
	/// the asset manager.
	/// </summary>
	public void SwitchToDepartmentPrefabs(GameDBDepartment department)
	{
        if (!m_initialized)
        { 
            LateInit();
            m_initialized = true;
        }
        // Departments without a button, such as those with ShowInPrefabs unset, fall back to the
        // general rooms button at index 0.
        if (m_departmentButtonsMap.ContainsKey(department))
		{
			m_departmentButtonsMap[department].GetComponent<IconButtonController>().OnClick();
		}
		else
		{
			// Index 0 holds the button root rather than its icon, so the IconButtonController is
			// looked up among its children.
			m_departmentPrefabButtons[0].GetComponentInChildren<IconButtonController>().OnClick();
		}
	}

	/// <summary>
	/// Central switch for all categories: it cancels any object or prefab move, stores the
	/// category, resets the page to 0, enables or disables object cloning, then runs the case that
	/// sets selection, highlights, editor state, mouse mode, view mode, visible panels and panel
	/// height. The filterTag is used only by PREFAB_CATEGORY; callers pass either "" or null.
	/// </summary>
	public void SwitchMainCategory(BuildingModeCategories category, string filterTag = "")
	{
		string [] newFilters = new string [] { filterTag };
		// While a dialog is open nothing changes, not even m_mainCategory, so the click is
		// ignored.
		if( UIStateManager.GetInstance().GetState() == UIState.Dialog )
		{
			return;
		}

		MapEditorController.sm_instance.m_objectRotationCounter = 0;

		// A pending move is cancelled before the category changes, so a half-moved object or
		// prefab is not left attached to the cursor in the new tool.
		if( MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || 
			MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
		{
			MapEditorController.sm_instance.m_objectMover.CancelMoveObject();
		}
		else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingPrefab)
		{
			MapEditorController.sm_instance.m_objectMover.CancelMovePrefab();
		}

		m_mainCategory = category;
		MapEditorUIController.Instance.m_page = 0;

		if (m_mainCategory == BuildingModeCategories.AMBULANCES || m_mainCategory == BuildingModeCategories.ELEVATORS)
		{
            // disable cloning for ambulances and elevators
			m_buttonCloneObject.GetComponent<IconButtonController>().SetInactive(true, false);
		}
		else
		{
			m_buttonCloneObject.GetComponent<IconButtonController>().SetInactive(false, false);
		}

		// The ButtonGroupPanelController index selects the top-level tab: 0 foundations and area
		// locking, 1 walls, floors, pillars, elevators and ambulances, 2 doors, 3 objects, 4
		// prefab categories; saved prefabs leave the selection as it was.
		switch( m_mainCategory )
		{
			case BuildingModeCategories.FOUNDATIONS:
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
				SetWallFloorPanelToolHighlight(0);
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING_FLOORS );
				HideAllPanels();
				m_panelWallsFloors.SetActive(false);
				m_panelFoundations.SetActive(true);
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_FOUNDATIONS );
				// Foundations are placed by dragging a rectangle, and paging is turned off because
				// this tool has no item list.
				MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingFoundations;
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
				MapEditorUIController.Instance.SetPageButtonsActive( false );
				SetBottomFoundationsPanelToolHighlight(0);
				break;

			case BuildingModeCategories.FOUNDATIONS_DELETE_WALLS:
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
				SetWallFloorPanelToolHighlight(0);
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				HideAllPanels();
				m_panelWallsFloors.SetActive(false);
				m_panelFoundations.SetActive(true);
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_FOUNDATIONS );
				// Removing walls from the foundations panel reuses the wall placing state with the
				// "DELETE" database id and long-edge selection, highlighted as foundations tool 3.
				MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingWall;
				MapEditorController.sm_instance.m_currentObjectDatabaseID = "DELETE";
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.LongEdge;
				MapEditorUIController.Instance.SetPageButtonsActive( false );
				SetBottomFoundationsPanelToolHighlight(3);
				break;

			case BuildingModeCategories.FLOORS:
			case BuildingModeCategories.FLOORS_OUTDOORS:
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				SetWallFloorPanelToolHighlight(1);
				// Read before SetState runs, so the delete highlight (index 0) is kept only when
				// the previous tool was already deleting; otherwise no floor tool is highlighted.
				SetFloorPanelToolHighlight((MapEditorController.sm_instance.m_currentObjectDatabaseID == "DELETE") ? 0 : -1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive( false );
				// The filter chooses between indoor and outdoor floor types, and
				// OnFloorButtonAction reselects the last floor type used in that group.
				MapEditorUIController.Instance.m_objectFilters = (m_mainCategory == BuildingModeCategories.FLOORS) ? new string[] { "indoors" } : new string[] { "outdoors" };
				MapEditorUIController.Instance.OnFloorButtonAction( (m_mainCategory == BuildingModeCategories.FLOORS) ? MapEditorUIController.Instance.m_lastFloorTypeDatabaseID : MapEditorUIController.Instance.m_lastOutdoorFloorTypeDatabaseID, false );
				MapEditorUIController.Instance.UpdateFloorButtons( Database.Instance.GetEntry<GameDBFloorType>(MapEditorUIController.Instance.m_lastFloorTypeDatabaseID).Colored );
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING_FLOORS );
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelFloors.SetActive(true);
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE );
				break;
			// WALLS and WALLS_RECTANGLE differ only in the selection mode written to m_wallMode
			// and m_mouseMode and the editor state they end in: long edge with PlacingWall versus
			// rectangle with PlacingWallRectangle.
			case BuildingModeCategories.WALLS:
				SetWallFloorPanelToolHighlight(0);
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive( false );
				// Reselects the last wall type so switching tabs keeps the wall chosen before; the
				// button row is then refreshed for whether that type is colored.
				MapEditorUIController.Instance.OnWallButtonAction( MapEditorUIController.Instance.m_lastWallTypeDatabaseID, false );
				MapEditorUIController.Instance.UpdateWallButtons( Database.Instance.GetEntry<GameDBWall>(MapEditorUIController.Instance.m_lastWallTypeDatabaseID).Colored );
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelWalls.SetActive(true);
				MapEditorUIController.Instance.m_wallMode = MapEditorUIController.MouseSelectionMode.LongEdge;
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.LongEdge;
				MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingWall;
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE );
				break;
			case BuildingModeCategories.WALLS_RECTANGLE:
				SetWallFloorPanelToolHighlight(0);
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive( false );
				MapEditorUIController.Instance.OnWallButtonAction( MapEditorUIController.Instance.m_lastWallTypeDatabaseID, false );
				MapEditorUIController.Instance.UpdateWallButtons( Database.Instance.GetEntry<GameDBWall>(MapEditorUIController.Instance.m_lastWallTypeDatabaseID).Colored );
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelWalls.SetActive(true);
				MapEditorUIController.Instance.m_wallMode = MapEditorUIController.MouseSelectionMode.Rectangle;
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
				MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingWallRectangle;
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE );
				break;
			case BuildingModeCategories.DOORS_WINDOWS:
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(2);
				// No door tool is highlighted on entry, and the category area gets the NONE height
				// because the door panel shows no filter row.
				SetDoorPanelToolHighlight(-1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive( false );
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				HideAllPanels();
				m_panelDoors.SetActive(true);
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_NONE );
				break;
			// Pillars, elevators and ambulances share the object list panel inside the
			// walls/floors tab, each with a single fixed filter tag and the object filter row
			// hidden; only the tab highlight index differs.
			case BuildingModeCategories.PILLARS:
				SetWallFloorPanelToolHighlight(2);
				SetObjectPanelToolHighlight(-1);
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				MapEditorUIController.Instance.m_objectFilters = new string[] { "ui_pillars" };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.UpdateObjectButtons();
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				// The filter row is hidden before HideAllPanels, which does not touch it, so it
				// stays hidden for these object subsets.
				m_panelObjectFilters.SetActive(false);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelObjects.SetActive(true);
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE );
				break;
			case BuildingModeCategories.ELEVATORS:
				SetWallFloorPanelToolHighlight(4);
				SetObjectPanelToolHighlight(-1);
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				MapEditorUIController.Instance.m_objectFilters = new string[] { "ui_elevators" };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.UpdateObjectButtons();
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				m_panelObjectFilters.SetActive(false);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelObjects.SetActive(true);
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE );
				break;
			case BuildingModeCategories.AMBULANCES:
				SetWallFloorPanelToolHighlight(3);
				SetObjectPanelToolHighlight(-1);
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				MapEditorUIController.Instance.m_objectFilters = new string[] { "ui_ambulances" };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.UpdateObjectButtons();
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				m_panelObjectFilters.SetActive(false);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelObjects.SetActive(true);
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE );
				break;
			case BuildingModeCategories.OBJECTS:
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(3);
				SetObjectPanelToolHighlight(-1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				MapEditorUIController.Instance.m_objectFilters = new string[] { "ui_equipment" };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.UpdateObjectButtons();
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				// Only the general objects category shows the filter row, and it resets the row to
				// its first filter to match the "ui_equipment" filter just set.
				m_panelObjectFilters.SetActive(true);
				m_panelObjectFilters.GetComponent<ButtonGroupPanelController>().SetSelectedIndex( 0 );
				HideAllPanels();
				m_panelObjects.SetActive(true);				
				ResizeCategoryPanel( UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE );
				break;

			case BuildingModeCategories.SAVED_USER_PREFABS:
            case BuildingModeCategories.SAVED_DEV_PREFABS:				
				SetPrefabPanelToolHighlight(-1);
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				// Saved prefabs are not filtered by tag; a single empty filter is used, and
				// UpdatePrefabButtons receives the category to pick user or developer prefabs.
				MapEditorUIController.Instance.m_objectFilters = new string[]{string.Empty};
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive( false );
				MapEditorUIController.Instance.UpdatePrefabButtons(category);
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				HideAllPanels();
				m_panelPrefabs.SetActive(true);
				int savedPrefabsCount = Hospital.Instance.m_departments.Count + 2;
				// Height fits the prefab button grid of five per row, 50 units per row plus 6; for
				// example 5 departments give 7 buttons, 1 + 6 / 5 = 2 rows, and 6 + 100 = 106.
				ResizeCategoryPanel(6 + 50 * (1 + (savedPrefabsCount - 1) / 5));
				break;

			case BuildingModeCategories.PREFAB_CATEGORY:
				// Raises the global event first, so listeners hear of the prefab category
				// selection before the panels and buttons change.
				GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_PREFAB_CATEGORY_SELECTED });
				
				GetComponent<ButtonGroupPanelController>().SetSelectedIndex(4);
				SetPrefabPanelToolHighlight( -1 );
				MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
				// A non-empty tag replaces the filters; otherwise the previous filters are kept,
				// except when they came from the elevator or ambulance lists, which have no prefab
				// group, so the "empty_prefab_list" tag is used instead.
				if(!string.IsNullOrEmpty(filterTag))
				{
					MapEditorUIController.Instance.m_objectFilters = newFilters;
				}
				else if(MapEditorUIController.Instance.m_objectFilters.Length > 0)
				{
					if (MapEditorUIController.Instance.m_objectFilters[0] == "ui_ambulances"
						|| MapEditorUIController.Instance.m_objectFilters[0] == "ui_elevators")
					{
						MapEditorUIController.Instance.m_objectFilters = new string[] { "empty_prefab_list" };
					}
				}
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive( false );
				MapEditorUIController.Instance.UpdatePrefabButtons(category);
				ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
				HideAllPanels();
				m_panelPrefabs.SetActive(true);
				int categoryPrefabsCount = Hospital.Instance.m_departments.Count + 2;
				ResizeCategoryPanel(6 + 50 * (1 + (categoryPrefabsCount - 1) / 5));
				break;

            // Locking and unlocking areas reuse the foundations tab and a rectangle drag, but use
            // the NONE panel height and end in their own editor states.
            case BuildingModeCategories.LOCKING_AREA:
                GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
                SetWallFloorPanelToolHighlight(0);
                ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
                HideAllPanels();
                m_panelWallsFloors.SetActive(false);
                m_panelFoundations.SetActive(true);
                ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_NONE);
                MapEditorController.sm_instance.m_mapEditorState = MapEditorState.LockingArea;
                MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
                MapEditorUIController.Instance.SetPageButtonsActive(false);
                SetBottomFoundationsPanelToolHighlight(0);
                break;

            case BuildingModeCategories.UNLOCKING_AREA:
                GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
                SetWallFloorPanelToolHighlight(0);
                ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
                HideAllPanels();
                m_panelWallsFloors.SetActive(false);
                m_panelFoundations.SetActive(true);
                ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_NONE);
                MapEditorController.sm_instance.m_mapEditorState = MapEditorState.UnlockingArea;
                MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
                MapEditorUIController.Instance.SetPageButtonsActive(false);
                SetBottomFoundationsPanelToolHighlight(0);
                break;

			default:
				// Reached only for a value outside the declared enum members, such as an integer
				// cast.
				throw new ArgumentOutOfRangeException();
		}
	}


	/// <summary>
	/// Creates one prefab grid button at the given index from an icon index, replacing any button
	/// already at that index. Buttons are placed five per row, 48 units apart horizontally and 50
	/// vertically, with rows counted from the top. The click resets the room to validate, runs the
	/// callback, then highlights this button.
	/// </summary>
	private void CreateDepartmentButton(int index, int iconIndex, string tooltipId, Action callback, GameDBDepartment department = null)
	{
		int columnNumber = index % 5;
		int rowNumber = index / 5;

		GameObject departmentButton = (GameObject)Instantiate(m_departmentButtonPrefab, new Vector3(0, 0, 0), Quaternion.identity);
		// Destroys a button left at this index by an earlier run, so a rebuild does not stack
		// duplicates under the panel.
		if (m_departmentPrefabButtons[index] != null)
		{
			Destroy (m_departmentPrefabButtons[index]);
		}
		m_departmentPrefabButtons[index] = departmentButton;
		// Passing false keeps the prefab's local layout instead of preserving its world position
		// under the new parent.
		departmentButton.transform.SetParent(m_panelPrefabs.transform, false);

		int nrOfPrefabs = Hospital.Instance.m_departments.Count + 2;
		int totalRowNumber = 1 + ((nrOfPrefabs - 1) / 5);
		// Rows are measured down from the top row; for example index 7 with 7 buttons gives column
		// 2, row 1, 2 rows in all, so x = 3 + 96 = 99 and y = 11 + 100 - 50 = 61.
		departmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(3 + columnNumber * 48, 11 + 50 * totalRowNumber - rowNumber * 50, 1000);
		GameObject icon = departmentButton.transform.Find("DepartmentPrefabIcon").gameObject;
		if (department != null)
		{
			// The map keeps the icon child because that object carries the IconButtonController
			// whose OnClick is raised later.
			m_departmentButtonsMap[department] = icon;
		}

		icon.GetComponent<IconButtonController>().SetIcon(iconIndex);
		icon.GetComponent<IconButtonController>().m_toolTipTextLocalizationID = tooltipId;
		// Reset runs before the callback so the callback's category switch starts without the
		// previous room pending validation; the background highlight is updated last.
		icon.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { MapEditorUIController.Instance.ResetRoomToValidate(); callback(); UpdateDepartmentPrefabBackground(departmentButton); });
	}

	/// <summary>
	/// Same layout and wiring as the other overload, but sets the icon from a sprite instead of an
	/// icon index.
	/// </summary>
	private void CreateDepartmentButton(int index, Sprite icon, string tooltipId, Action callback, GameDBDepartment department = null)
	{
		int columnNumber = index % 5;
		int rowNumber = index / 5;

		GameObject departmentButton = (GameObject)Instantiate(m_departmentButtonPrefab, new Vector3(0, 0, 0), Quaternion.identity);
		if (m_departmentPrefabButtons[index] != null)
		{
			Destroy(m_departmentPrefabButtons[index]);
		}
		m_departmentPrefabButtons[index] = departmentButton;
		departmentButton.transform.SetParent(m_panelPrefabs.transform, false);

		int nrOfPrefabs = Hospital.Instance.m_departments.Count + 2;
		int totalRowNumber = 1 + ((nrOfPrefabs - 1) / 5);
		departmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(3 + columnNumber * 48, 11 + 50 * totalRowNumber - rowNumber * 50, 1000);
		GameObject iconButton = departmentButton.transform.Find("DepartmentPrefabIcon").gameObject;
		if (department != null)
		{
			m_departmentButtonsMap[department] = iconButton;
		}

		iconButton.GetComponent<IconButtonController>().SetIcon(icon);
		iconButton.GetComponent<IconButtonController>().m_toolTipTextLocalizationID = tooltipId;
		iconButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { MapEditorUIController.Instance.ResetRoomToValidate(); callback(); UpdateDepartmentPrefabBackground(departmentButton); });
	}

	/// <summary>
	/// Clears the room awaiting validation before switching to the long-edge wall tool with its
	/// first highlight.
	/// </summary>
	public void OnButtonFloorWallsClicked()
	{
		MapEditorUIController.Instance.ResetRoomToValidate();
		OnButtonWallsClicked();
	}

	public void OnButtonFoundationsClicked()
	{
		SwitchMainCategory( BuildingModeCategories.FOUNDATIONS );
	}

	/// <summary>
	/// Behaves the same as the foundations tab button; both the small and the large create buttons
	/// call it.
	/// </summary>
	public void OnButtonFoundationsCreateClicked()
	{
		SwitchMainCategory( BuildingModeCategories.FOUNDATIONS );
	}

	public void OnButtonFoundationsRemoveWallsClicked()
	{
		SwitchMainCategory( BuildingModeCategories.FOUNDATIONS_DELETE_WALLS );	
	}

	public void OnButtonFloorsClicked()
	{
		SwitchMainCategory( BuildingModeCategories.FLOORS );		
	}

	public void OnButtonFloorsOutdoorsClicked()
	{
		SwitchMainCategory( BuildingModeCategories.FLOORS_OUTDOORS );
	}

	/// <summary>
	/// Each highlight setter turns on the entry at the given index and turns off all others; -1 or
	/// any index outside the array clears them all.
	/// </summary>
	public void SetBottomWallPanelToolHighlight(int index)
	{
		for(int i = 0; i < m_wallButtonBackgrounds.Length; i++)
		{
			m_wallButtonBackgrounds[i].SetActive( i == index );
		}
	}

	public void SetBottomFoundationsPanelToolHighlight(int index)
	{
		for(int i = 0; i < m_foundationsButtonBackgrounds.Length; i++)
		{
			m_foundationsButtonBackgrounds[i].SetActive( i == index );
		}
	}

	public void SetFloorPanelToolHighlight(int index)
	{
		for(int i = 0; i < m_floorButtonBackgrounds.Length; i++)
		{
			m_floorButtonBackgrounds[i].SetActive( i == index );
		}
	}

	public void SetDoorPanelToolHighlight(int index)
	{
		for(int i = 0; i < m_doorButtonBackgrounds.Length; i++)
		{
			m_doorButtonBackgrounds[i].SetActive( i == index );
		}
	}

	public void SetObjectPanelToolHighlight(int index)
	{
		for(int i = 0; i < m_objectButtonBackgrounds.Length; i++)
		{
			m_objectButtonBackgrounds[i].SetActive( i == index );
		}
	}

	public void SetPrefabPanelToolHighlight(int index)
	{
		for(int i = 0; i < m_prefabButtonBackgrounds.Length; i++)
		{
			m_prefabButtonBackgrounds[i].SetActive( i == index );
		}
	}

	public void SetWallFloorPanelToolHighlight(int index)
	{
		for(int i = 0; i < m_buttonBackgrounds.Length; i++)
		{
			m_buttonBackgrounds[i].SetActive( i == index );
		}
	}

	/// <summary>
	/// Called after SwitchMainCategory, so the wall tool highlight is set only if the switch was
	/// not blocked by a dialog and did not reset it.
	/// </summary>
	void OnButtonWallsClicked()
	{		
		SwitchMainCategory( BuildingModeCategories.WALLS );
		SetBottomWallPanelToolHighlight(0);
	}

	void OnButtonWallsRectangleClicked()
	{
		SwitchMainCategory( BuildingModeCategories.WALLS_RECTANGLE );
		SetBottomWallPanelToolHighlight(1);
	}

	/// <summary>
	/// Enters the wall category first and then selects the delete keyword, so the delete action
	/// overrides the last wall type reselected by SwitchMainCategory.
	/// </summary>
	void OnButtonDeleteWallsClicked()
	{
		SwitchMainCategory( BuildingModeCategories.WALLS );
		MapEditorUIController.Instance.OnWallButtonAction( MapEditorUIController.KEYWORD_DELETE, true );
		SetBottomWallPanelToolHighlight(2);
	}

	void OnButtonDeleteWallsRectangleClicked()
	{
		SwitchMainCategory( BuildingModeCategories.WALLS_RECTANGLE );		
		MapEditorUIController.Instance.OnWallButtonAction( MapEditorUIController.KEYWORD_DELETE, true );
		SetBottomWallPanelToolHighlight(3);
	}


	void OnButtonDoorsClicked()
	{
		MapEditorUIController.Instance.ResetRoomToValidate();
		SwitchMainCategory( BuildingModeCategories.DOORS_WINDOWS );
	}

	void OnButtonObjectsClicked()
	{
		MapEditorUIController.Instance.ResetRoomToValidate();
		SwitchMainCategory( BuildingModeCategories.OBJECTS );
	}

	void OnButtonPrefabCategoryClicked(string filter)
	{
		SwitchMainCategory( BuildingModeCategories.PREFAB_CATEGORY, filter );
	}

	void OnButtonPillarsClicked()
	{
		SwitchMainCategory( BuildingModeCategories.PILLARS );
	}

	void OnButtonElevatorsClicked()
	{
		SwitchMainCategory( BuildingModeCategories.ELEVATORS );
	}

	void OnButtonAmbulancesClicked()
	{
		SwitchMainCategory( BuildingModeCategories.AMBULANCES );
	}

	/// <summary>
	/// Keeps the current width, sets the height, and moves the panel down by half its height; with
	/// a centered pivot this keeps its top edge at the anchor.
	/// </summary>
	private void ResizeCategoryPanel(float height)
	{
		m_panelCategoryFilters.GetComponent<RectTransform>().sizeDelta = new Vector2(m_panelCategoryFilters.GetComponent<RectTransform>().sizeDelta.x, height);
		m_panelCategoryFilters.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -height/ 2.0f);
	}

	/// <summary>
	/// Cancels the current action and sets highlight 4 before the dialog check, so both happen even
	/// when a dialog blocks the state change.
	/// </summary>
	void OnButtonPrefabCreateClicked()
	{
		MapEditorUIController.Instance.CancelWhateverAction();
		SetPrefabPanelToolHighlight(4);
		if( UIStateManager.GetInstance().GetState() == UIState.Dialog )
		{
			return;
		}
		MapEditorController.sm_instance.SetState(MapEditorState.CreatingPrefab, string.Empty);
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
	}

	void OnButtonPrefabMoveClicked()
	{
		MapEditorUIController.Instance.CancelWhateverAction();
		SetPrefabPanelToolHighlight(2);
		if( UIStateManager.GetInstance().GetState() == UIState.Dialog )
		{
			return;
		}
		// Clears the selected prefab so the rectangle drag that follows chooses what to move
		// rather than reusing an earlier selection.
		PrefabManager.sm_instance.m_selectedGameDBPrefab = null;
		MapEditorController.sm_instance.SetState(MapEditorState.CreatingPrefabToMove, string.Empty);
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
	}

	/// <summary>
	/// Starts rectangle bulldozing in the normal building view and marks the object panel's
	/// bulldoze tool; it does nothing while a dialog is open.
	/// </summary>
	void OnButtonBulldozeClicked()
	{
		if( UIStateManager.GetInstance().GetState() == UIState.Dialog )
		{
			return;
		}
		MapEditorController.sm_instance.SetState(MapEditorState.Bulldozing, string.Empty);
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
		ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
		SetObjectPanelToolHighlight(1);
	}

	void OnButtonBulldozeFoundationsClicked()
	{
		if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
		{
			return;
		}
		// Writes the state field directly instead of calling SetState, and switches to the floors
		// view so foundations can be selected.
		MapEditorController.sm_instance.m_mapEditorState = MapEditorState.BulldozingFoundations;
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
		ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);		
	}

	void OnUndoClicked()
	{
        // When no snapshot exists, the click shows a timed status message for the tweakable
        // duration with the placement error icon and plays the forbidden sound.
        if (UndoManager.sm_Instance.UndoAvailable())
        {
            UndoManager.sm_Instance.RecallSnapshot();
        }
        else
        {
            SetStatusBarTimedText(StringTable.GetInstance().GetLocalizedText("TOOLTIP_BUILDING_UNDO_UNAVAILABLE", new string[0]), Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value, IconManager.ICON_PLACEMENT_ERROR);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
        }
	}
	/// <summary>
	/// Hides only the seven content panels; the object filter row and the category area are left as
	/// they are.
	/// </summary>
	public void HideAllPanels() {
		m_panelWallsFloors.SetActive(false);
		m_panelFoundations.SetActive(false);
		m_panelFloors.SetActive(false);
		m_panelWalls.SetActive(false);
		m_panelDoors.SetActive(false);
		m_panelObjects.SetActive(false);
		m_panelPrefabs.SetActive(false);
	}
		
	 public void OnPointerEnter( UnityEngine.EventSystems.PointerEventData eventData )
	{
		m_isCursorOver = true;
	}
	
	public void OnPointerExit( UnityEngine.EventSystems.PointerEventData eventData )
	{			
		m_isCursorOver = false;
	}
	
	/// <summary>
	/// Seconds left for a timed status message; -1 marks untimed text, which UpdateStatusBar never
	/// hides.
	/// </summary>
	float m_statusBarTimeCounter = 0.0f;
	/// <summary>
	/// Shows text with no timeout; the icon is left unchanged and the text stays until another call
	/// replaces it.
	/// </summary>
	public void SetStatusBarText( string text )
	{
		m_textStatusBar.SetActive( true );		
		m_textStatusBar.GetComponent<Text>().text = text;
		m_statusBarTimeCounter = -1.0f;
	}

	public void SetStatusBarTimedText( string text, float time, int icon )
	{
		m_textStatusBar.SetActive( true );		
		m_textStatusBar.GetComponent<Text>().text = text;
		m_textStatusBar.GetComponentInChildren<IconController>().SetIcon( icon );
		m_statusBarTimeCounter = time;
	}

	/// <summary>
	/// Returns false for untimed text, because its counter is -1.
	/// </summary>
	public bool IsStatusBarShowingTimedText()
	{
		return m_statusBarTimeCounter > 0f;
	}

	/// <summary>
	/// Counts a timed message down by the frame's delta time and hides the bar once it reaches zero
	/// or below; untimed text is left alone.
	/// </summary>
	public void UpdateStatusBar()
	{
		if(m_statusBarTimeCounter > 0f )
		{
			m_statusBarTimeCounter -= Time.deltaTime;
			if(m_statusBarTimeCounter <= 0f )
			{
				m_textStatusBar.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Shared by the bulldoze buttons and the Delete key: it cancels the current action, enters
	/// bulldozing, and highlights the bulldoze slot in each bottom panel, which sits at a different
	/// index in each.
	/// </summary>
	void BulldozeButtonClicked()
	{
		MapEditorUIController.Instance.CancelWhateverAction();
		OnButtonBulldozeClicked();
		SetBottomFoundationsPanelToolHighlight(2);
		SetBottomWallPanelToolHighlight(4);
		SetFloorPanelToolHighlight(1);
		SetPrefabPanelToolHighlight(1);
	}

	/// <summary>
	/// Unlike the other clone handlers it sets the state field directly, uses no mouse selection
	/// mode, and leaves m_UIDelay unchanged.
	/// </summary>
	public void CloneObjectClicked()
	{
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
        { 
            return; 
        }

		MapEditorUIController.Instance.CancelWhateverAction();
		MapEditorController.sm_instance.m_mapEditorState = MapEditorState.CloningObject;
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
		ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
		SetObjectPanelToolHighlight(2);
	}

	public void CloneDoorClicked()
	{
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
        {
            return;
        }

        MapEditorUIController.Instance.CancelWhateverAction();
        MapEditorController.sm_instance.SetState(MapEditorState.CloningDoor, MapEditorUIController.KEYWORD_DELETE);
        MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Edge;
        ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
		SetDoorPanelToolHighlight(1);
		// Sets m_UIDelay to 2, which Update counts down to 0 over the next two frames.
		Instance.m_UIDelay = 2;
	}

	public void CloneWallClicked()
	{
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
        {
            return;
        }

        MapEditorUIController.Instance.CancelWhateverAction();
        // Wall cloning picks walls by edge in the normal building view and highlights wall tool 5.
        MapEditorController.sm_instance.SetState(MapEditorState.CloningWall, MapEditorUIController.KEYWORD_DELETE);
        MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Edge;
        ViewModeController.Instance.SwitchMode( ViewModes.BUILDING );
		SetBottomWallPanelToolHighlight(5);
		Instance.m_UIDelay = 2;
	}

	public void CloneFloorClicked()
	{
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
        {
            return;
        }

        MapEditorUIController.Instance.CancelWhateverAction();
        MapEditorController.sm_instance.SetState(MapEditorState.CloningFloor, MapEditorUIController.KEYWORD_DELETE);
        // Floor cloning picks one tile at a time in the floors view, so a single floor type can be
        // sampled.
        MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;
        ViewModeController.Instance.SwitchMode( ViewModes.BUILDING_FLOORS );
		SetFloorPanelToolHighlight(2);
		Instance.m_UIDelay = 2;
	}

	/// <summary>
	/// Delete acts as a bulldoze shortcut only when no dialog is open, no object is being moved,
	/// and the doors category is not active.
	/// </summary>
	private void UpdateKeyboard()
	{
		if( Input.GetKeyDown(KeyCode.Delete) && 
			InGameMenuController.Instance.m_activeDialogType == DialogType.None &&
			(MapEditorController.sm_instance.m_mapEditorState != MapEditorState.MovingObject) &&
			(MapEditorController.sm_instance.m_mapEditorState != MapEditorState.MovingCompositeObject) &&
			m_mainCategory != BuildingModeCategories.DOORS_WINDOWS)
		{
			BulldozeButtonClicked();
		}
	}
}
