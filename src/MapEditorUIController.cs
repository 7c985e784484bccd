/*
 * Runs the map editor's on-screen controls every frame. OnGUI collects mouse-wheel movement into
 * m_scroll. Update then checks that the game and editor are running, refreshes the status bar and
 * time panels, and handles hotkeys (undo, space, clone, game speed, door delete). It holds input
 * back while streaming assets load and for two frames after. After that it routes the wheel either
 * to camera zoom or to paging through the building panel, depending on whether the mouse is over
 * UI. CancelWhateverAction unwinds whichever editor state is active and clears the tool
 * highlights. Update calls it for Escape, a right-click or the Space and Delete hotkeys.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GLib;
using Solrelix;
using System.Collections.Generic;
using System;

public partial class MapEditorUIController : MonoBehaviour {
	public MouseSelectionMode m_wallMode = MouseSelectionMode.LongEdge;
	public Solrelix.PlacementValidationResult m_lastLocationValid = Solrelix.PlacementValidationResult.ALLOWED;

	private static MapEditorUIController sm_instance = null;
	public GameObject m_overlayCanvas = null;
	public GameObject m_buildingPanel = null;
	public GameObject m_logisticsPanel = null;
	public GameObject m_tilePanel = null;
	public GameObject m_tileColorsPanel = null;
	public GameObject m_tileBottomPanel = null;
	public GameObject m_wallPanel = null;
	public GameObject m_wallColorsPanel = null;
	public GameObject m_wallBottomPanel = null;
	public GameObject m_doorPanel = null;
	public GameObject m_doorColorsPanel = null;
	public GameObject m_doorBottomPanel = null;
	public GameObject m_roomPanel = null;
	public GameObject m_objectPanel = null;
	public GameObject m_objectColorsPanel = null;
	public GameObject m_objectBottomPanel = null;
	public GameObject m_prefabPanel = null;
	public GameObject m_gameModePanel;
	
	public GameObject m_tileButtonPrefab;
	public GameObject m_wallButtonPrefab;
	public GameObject m_doorButtonPrefab;
	public GameObject m_roomButtonPrefab;
	public GameObject m_objectButtonPrefab;
	public GameObject m_prefabButtonPrefab;
	public Color m_materialColorFloors = Color.gray;
	public Color m_materialColorWalls = Color.gray;
	/// <summary>
	/// Per-color-set index chosen for objects, keyed by the GameDBColorSet; m_materialColorDoors
	/// below does the same for doors.
	/// </summary>
	public Dictionary<GameDBColorSet, int> m_materialColorObjects = new Dictionary<GameDBColorSet, int>();
	public Dictionary<GameDBColorSet, int> m_materialColorDoors = new Dictionary<GameDBColorSet, int>();

	public GameObject m_buttonMarkFree;
	public GameObject m_buttonMarkStaffOnly;
	public GameObject m_buttonMarkClosed;
	public GameObject m_buttonMarkBiohazard;


	public GameObject m_buttonMarkBiohazardRight;

	public GameObject m_buttonMarkFreeRight;
	public GameObject m_buttonMarkStaffOnlyRight;
	public GameObject m_buttonMarkClosedRight;
	public GameObject m_buttonDeleteDoors;
	public GameObject m_buttonDeleteObjects;
	public GameObject m_buttonDeleteObjectsFloorPanel;
	public GameObject m_buttonDeleteObjectsPrefabPanel;
	public GameObject m_buttonDeleteRooms;
	public GameObject m_buttonDeleteRoomsRight;
    public GameObject m_buttonDeleteRoomsInPrefabs;

	public GameObject m_buttonAddFoundationWalls;
	public GameObject m_buttonCreateNewFloor;
	public GameObject m_buttonCreateNewFloorBig;

	public GameObject m_gameUI;

	public GameObject m_buttonPrefabSave;
    public GameObject m_buttonPrefabDelete;
    public GameObject m_DEBUG_buttonDevPrefabSave;
	public GameObject m_prefabSaveMapPanel;

	public GameObject m_debugInspectorController;

	public GameObject m_characterPanel;
	public GameObject m_departmentPanelController;
	public GameObject m_hospitalManagementPanel;
	public GameObject m_hiringPanel;
	public GameObject m_characterEditorPanel;

	public GameObject m_buttonLeft;
	public GameObject m_buttonRight;
	public GameObject m_textPage;

	public GameObject m_buttonObjectsAll;
	
	//for logistics
	public GameObject m_buttonLogisticsSelectDepartment;
	public GameObject m_buttonLogisticsSelectDepartmentRight;
	public GameObject m_textLogisticsDepartment;
	public GameObject m_departmentSelectionPanel;

	public GameObject m_panelConfirmAddFloor;

	public GameObject m_textBalance;

	// Object ID of the delete tool; BuildingPanelController uses the same literal "DELETE".
	public const string KEYWORD_DELETE = "DELETE";

	public List<GameObject> m_panelsBlockingInput;

	/// <summary>
	/// Tile under the mouse; m_selectionStart and m_selectionEnd bound a drag selection in the same
	/// tile coordinates.
	/// </summary>
	public Vector2i m_mouseTilePosition = new Vector2i();

	public Vector2i m_selectionStart = new Vector2i();
	public Vector2i m_selectionEnd = new Vector2i();

	public Vector2i m_objectPlacementPosition = new Vector2i();

	public Direction m_selectedEdge = Direction.N;
	public Entity m_selectedObject = null;
	public Entity m_hoverOverObject = null;
	public MouseSelectionMode m_mouseMode = MouseSelectionMode.LongEdge;

	/// <summary>
	/// Update forces this back to None on every frame the mouse is over UI, so a held modifier does
	/// not carry into panel clicks.
	/// </summary>
	public ObjectPickerModifier m_objectPickerModifier = ObjectPickerModifier.None;
	
	public string[] m_objectFilters;

	RendererObject m_selectionObject;
	RendererObject m_selectionObjectRoad;
	RendererObject m_edgeSelectionObject;
	RendererObject m_lineSelectionObject;

	RendererObject m_crosshairSelectionObjectSWNE;
	RendererObject m_crosshairSelectionObjectSENW;

	/// <summary>
	/// Null while streaming assets are not ready; Update uses null as the "still loading" signal,
	/// showing the loading screen and calling LateInit each frame until it turns non-null.
	/// </summary>
	Sprite[,] m_currentFloorSprites = null;

	GameObject m_cursorObject = null;
	GameObject m_cursorTextObject = null;

	private const float CURSOR_SCALE_ICONS = 0.5f;
	private const float CURSOR_SCALE_FLOOR = 0.15f;
	private const float CURSOR_SCALE_WALLS = 0.5f;
	private const float CURSOR_SCALE_TEXT = 0.25f;

	public bool m_dragging = false;

	public string m_lastWallTypeDatabaseID;
	public string m_lastFloorTypeDatabaseID;
	public string m_lastOutdoorFloorTypeDatabaseID;
	public string m_lastObjectDatabaseID;

	/// <summary>
	/// Parent for generated selection visuals, created in Awake as "GeneratedSelection" and moved
	/// every frame to the current floor's offset.
	/// </summary>
	GameObject m_selectionHierarchyParent;

	public List<GameObject> m_prefabButtons;
	List<GameObject> m_allButtons;
	List<GameObject> m_floorButtons;
	List<GameObject> m_floorColorButtons;
	List<GameObject> m_wallButtons;
	List<GameObject> m_wallColorButtons;
	List<GameObject> m_doorButtons;
	List<GameObject> m_doorColorButtons;
	List<GameObject> m_objectButtons;
	List<GameObject> m_objectColorButtons;
	List<GameObject> m_roomButtons;

    /// <summary>
    /// Current page of the building panel's button list; the wheel moves it while the cursor is
    /// over that panel, and m_pageCount bounds the "next page" sound.
    /// </summary>
    public int m_page = 0;
    public int m_pageCount = 0;

    /// <summary>
    /// Counts frames since loading finished: reset to 0 while m_currentFloorSprites is null,
    /// incremented otherwise, and input processing starts only once it reaches 2.
    /// </summary>
    public int m_frameCounterAfterLoad = 0;
    
    GameDBColorSet m_currentColorSetObjects = null;
    GameDBColorSet m_currentColorSetDoors = null;

	/// <summary>
	/// Room and tile objects held as EntityIDPointer references rather than direct entity
	/// references, for a later validation pass.
	/// </summary>
	EntityIDPointer<Room> m_roomToValidateObjects;
	List<EntityIDPointer<TileObject>> m_objectsToValidateObjects = new List<EntityIDPointer<TileObject>>();

	public Dictionary<GameDBFloorType, int> m_floorTypeVariationIndex = new Dictionary<GameDBFloorType, int>();

	public bool m_departmentRoomsDirty;

	int m_currentCost;

	int m_totalObjectCount;
	int m_totalPrefabCount;

	string m_currentUserPrefab = string.Empty;

	Material m_uiColorReplacementMaterial;

	readonly List<GameDBObject> m_objectsSorted = new List<GameDBObject>();
	readonly List<GameDBCompositeObject> m_compositeObjectsSorted = new List<GameDBCompositeObject>();
    
    /// <summary>
    /// The first instance becomes the singleton; any later instance destroys its own GameObject.
    /// The button lists are created here, so Reload and LateInit depend on Awake having run first.
    /// The game UI stays hidden until Update finds the streaming assets ready.
    /// </summary>
    public void Awake() {
		if (sm_instance == null) {
			sm_instance = this;
		} else if (sm_instance != this) {
			Destroy(gameObject);
		}
		m_characterPanel.GetComponent<CharacterPanelController>().InitInstance();
		LoadingTipController.Instance.ChooseLoadingTip();

		m_gameUI.SetActive(false);

		m_selectionHierarchyParent = new GameObject("GeneratedSelection");

		m_prefabButtons = new List<GameObject>();
		m_allButtons = new List<GameObject>();
		m_floorButtons = new List<GameObject>();
		m_floorColorButtons = new List<GameObject>();
		m_wallButtons = new List<GameObject>();
		m_wallColorButtons = new List<GameObject>();
		m_doorButtons = new List<GameObject>();
		m_doorColorButtons = new List<GameObject>();
		m_objectButtons = new List<GameObject>();
		m_objectColorButtons = new List<GameObject>();
		m_roomButtons = new List<GameObject>();
	}

	public static MapEditorUIController Instance {
		get {
			return sm_instance;
		}
	}

	/// <summary>
	/// Only scroll-wheel events count. Input.GetAxis is preferred; when it reads 0, the event's
	/// vertical delta is subtracted so that wheel-down (positive delta) gives a negative, zoom-out
	/// value. For example, delta.y = 3 turns m_scroll from 0 to -3. Update consumes and clears the
	/// value each frame.
	/// </summary>
	public void OnGUI() {
		if (Event.current.type == EventType.ScrollWheel) {
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			if (scroll != 0) {
				m_scroll = scroll;
			} else {
				m_scroll -= Event.current.delta.y;
			}
		}
	}

	public void Update() {
		// Without a time controller or editor, or while unloading, the frame is skipped and the
		// wheel value dropped, so a stale scroll does not apply on a later frame.
		if (GameTimeController.Instance == null || MapEditorController.sm_instance == null || MapEditorController.sm_instance.m_unloading) {
			m_scroll = 0;
			return;
		}

		m_frameCounter++;
			
		// The status bar and time panels are refreshed only when a status-bar text object exists;
		// a timed message keeps the bar visible until it expires.
		if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null) {
			m_buildingPanel.GetComponent<BuildingPanelController>().UpdateStatusBar();
			if (!m_buildingPanel.GetComponent<BuildingPanelController>().IsStatusBarShowingTimedText()) {
				m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(false);
			}

			// The game-time panel shows only in the three game view modes, and only if the
			// tutorial does not hide it.
			bool showGameTimePanel = (
				ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS ||
				ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS ||
				ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE
			) &&
			!TutorialController.Instance.IsUIElementHidden(TutorialUIElements.StandardUIGameTimePanel);

			m_buildingPanel.GetComponent<BuildingPanelController>().m_panelTime.SetActive(showGameTimePanel);

			// The day/night panel belongs to logistics view, but not while a room is being placed
			// or access rights are being set.
			bool showDayNight = ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS &&
				(MapEditorController.sm_instance.m_mapEditorState != MapEditorState.PlacingRoom) &&
				(MapEditorController.sm_instance.m_mapEditorState != MapEditorState.SettingAccessRights);
			m_buildingPanel.GetComponent<BuildingPanelController>().m_panelDayNight.SetActive(showDayNight);
		}

		// Ctrl+Z undoes only in the two building view modes; an empty undo history shows a timed
		// status message and plays the forbidden sound instead.
		if (Input.GetKeyDown(KeyCode.Z) && GetObjectPickerModifier() == ObjectPickerModifier.CTRL) {
			if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS) {
				if (UndoManager.sm_Instance.UndoAvailable()) {
					UndoManager.sm_Instance.RecallSnapshot();
				} else {
					m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarTimedText(
						StringTable.GetInstance().GetLocalizedText("TOOLTIP_BUILDING_UNDO_UNAVAILABLE"),
						Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value,
						IconManager.ICON_PLACEMENT_ERROR
					);
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
				}
			}
		}

		// Space is ignored in dialogs and while the character panel's name panel is visible. With
		// the time panel hidden, Space cancels the current action, switches to game mode and
		// unpauses sound only if time is running (multiplier above 0). With the panel shown, the
		// time controller handles the press.
		if (Input.GetKeyDown(KeyCode.Space) && UIStateManager.GetInstance().GetState() != UIState.Dialog) {
			if (!m_characterPanel.activeInHierarchy || !m_characterPanel.GetComponent<CharacterPanelController>().m_nameCharacterPanel.activeInHierarchy) {
				if (!m_buildingPanel.GetComponent<BuildingPanelController>().m_panelTime.activeSelf) {
					CancelWhateverAction();
					GameModePanelController.Instance.OnButtonGameClicked(false);
					if (GameTimeController.Instance.TimeMultiplier > 0) {
						SoundEngine.Instance.SetPaused(false);
					}
				} else {
					GameTimeController.Instance.OnSpacePressed();
				}
			}
		}

		if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS) {
			// The clone key dispatches on the building panel's main category; categories without a
			// case do nothing.
			if (InputAxisHelper.Instance.KeyPressed(ConfigurableKey.CLONE)) {
				switch(m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory) {
				case BuildingModeCategories.FLOORS:
					BuildingPanelController.Instance.CloneFloorClicked();
					break;
				case BuildingModeCategories.WALLS:
				case BuildingModeCategories.WALLS_RECTANGLE:
					BuildingPanelController.Instance.CloneWallClicked();
					break;
				case BuildingModeCategories.DOORS_WINDOWS:
					BuildingPanelController.Instance.CloneDoorClicked();
					break;
				case BuildingModeCategories.OBJECTS:
				case BuildingModeCategories.PILLARS:
					BuildingPanelController.Instance.CloneObjectClicked();
					break;
				}
			}	
		}

		// F1 to F3 set normal, fast and fastest speed. Each is blocked in dialogs and while the
		// tutorial hides the time panel, matching the visibility rule for that panel above.
		if (Input.GetKeyDown(KeyCode.F1) && UIStateManager.GetInstance().GetState() != UIState.Dialog) {
			if (!TutorialController.Instance.IsUIElementHidden(TutorialUIElements.StandardUIGameTimePanel)) {
				GameTimeController.Instance.OnGameSpeedNormal();
			}
		}

		if (Input.GetKeyDown(KeyCode.F2) && UIStateManager.GetInstance().GetState() != UIState.Dialog) {
			if (!TutorialController.Instance.IsUIElementHidden(TutorialUIElements.StandardUIGameTimePanel)) {
				GameTimeController.Instance.OnGameSpeedFast();
			}
		}

		if (Input.GetKeyDown(KeyCode.F3) && UIStateManager.GetInstance().GetState() != UIState.Dialog) {
			if (!TutorialController.Instance.IsUIElementHidden(TutorialUIElements.StandardUIGameTimePanel)) {
				GameTimeController.Instance.OnGameSpeedFastest();
			}
		}

		// Delete acts as the door delete tool only in the doors/windows category, with no active
		// dialog and no object or composite object being moved; the current action is cancelled
		// first.
		if (Input.GetKeyDown(KeyCode.Delete) && m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.DOORS_WINDOWS && InGameMenuController.Instance.m_activeDialogType == DialogType.None && MapEditorController.sm_instance.m_mapEditorState != MapEditorState.MovingObject && MapEditorController.sm_instance.m_mapEditorState != MapEditorState.MovingCompositeObject) {
			CancelWhateverAction();
			OnDoorButtonAction(KEYWORD_DELETE);
		}

		// Selection visuals are hidden at the start of each frame, so they show only if later code
		// in the frame turns them back on.
		HideAllSelectionObjects();

		// Losing streaming readiness clears the sprite marker, which sends the controller back
		// into the loading branch below.
		if (StreamingAssetManager.GetInstance() != null && !StreamingAssetManager.GetInstance().IsReady()) {
			m_currentFloorSprites = null;
		}

		if (m_currentFloorSprites == null) {
			m_frameCounterAfterLoad = 0;
			LoadingTipController.Instance.DirectLoadingScreen();

			// While the sprites stay null, LateInit runs again on every frame that finds assets
			// ready, and the game UI is activated with it.
			if (StreamingAssetManager.GetInstance() != null && StreamingAssetManager.GetInstance().IsReady()) {
				LateInit();				
				m_gameUI.SetActive(true);
			} else if (StreamingAssetManager.GetInstance() != null) {
				LoadingTipController.Instance.UpdateLoadingText();
			}
		} else {
			m_frameCounterAfterLoad++;
		}

		// Worked sequence: on the frame LateInit runs, the counter is 0, so the method returns. On
		// the next frame it becomes 1 and returns again. On the frame after that it is 2, so the
		// loading screen closes and title music stops exactly once, and input handling begins.
		// Frames after that skip both branches.
		if (m_frameCounterAfterLoad == 2) {
			LoadingTipController.Instance.LoadingFinished();
			UISoundManager.sm_instance.StopTitleMusic();
		} else if (m_frameCounterAfterLoad < 2) {
			m_scroll = 0;
			return;
		}

		UpdateMouse();
		UpdateAttachmentHighlighting();

		// Over the map, the wheel zooms the camera; only zooming in raises the GAME_ZOOMED_IN
		// global event.
		if (!IsMouseInUI()) {
			UpdateCursor();

			if (m_scroll > 0) {
				CameraController.sm_instance.ZoomIn();
				GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent {
					m_eventType = GlobalEventType.GAME_ZOOMED_IN
				});
			} else if (m_scroll < 0) {
				CameraController.sm_instance.ZoomOut();
			}
		} else {
			// Over UI, the wheel pages the building panel only when the cursor is over that panel
			// and the matching arrow button is active.
			if (MapEditorController.sm_instance.CurrentFloorRenderer != null) {
				bool canScroll = BuildingPanelController.Instance != null && BuildingPanelController.Instance.m_isCursorOver;
				if (canScroll) {
					if (m_scroll > 0 && m_buttonLeft.activeInHierarchy) {
						// Worked example: on page 0, scrolling up gives -1, so no sound plays and
						// the page is clamped back to 0.
						m_page--;
						if (m_page >= 0) {
							UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN");
						}
						m_page = Math.Max(0, m_page);
						UpdateScrolling();
					} else if (m_scroll < 0 && m_buttonRight.activeInHierarchy) {
						// The scroll sound plays only when a later page exists (m_page below
						// m_pageCount - 1).
						if (m_page < m_pageCount - 1) {
							UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP");
						}
						m_page++;
						UpdateScrolling();
					}
				}

				// While the mouse is over UI, the prefab preview, the last prefab validation
				// result, the modifier, the cursor and the selection/crosshair/line visuals are
				// all cleared, so no map preview stays under the panels.
				MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
				PrefabManager.sm_instance.m_lastPrefabValidationResult = Solrelix.PlacementValidationResult.ALLOWED;
				m_objectPickerModifier = ObjectPickerModifier.None;
				m_cursorObject.SetActive(false);

				m_selectionObject.m_gameObject.SetActive(false);

				m_crosshairSelectionObjectSENW.m_gameObject.SetActive(false);
				m_crosshairSelectionObjectSWNE.m_gameObject.SetActive(false);
				m_lineSelectionObject.m_gameObject.SetActive(false);
			}
		}

		m_selectionHierarchyParent.transform.localPosition = IsometricUtils.GetFloorOffsetFixedZ(Hospital.Instance.m_currentFloorIndex);

		UpdateLogisticsHeading();

		// Escape or a right mouse button release cancels the current action, except while a dialog
		// is open.
		if (Input.GetKeyUp(KeyCode.Escape) || Input.GetMouseButtonUp(1)) {
			if (UIStateManager.GetInstance().GetState() != UIState.Dialog) {
				CancelWhateverAction();
			}
		}

		// The wheel value is consumed once per frame; OnGUI fills it again for the next frame.
		m_scroll = 0;
	}

	/// <summary>
	/// Only the first matching state branch runs. With game time LOCKED, the fast-forward is reset
	/// and the editor-state branches are skipped. After the branch, every call resets the rotation
	/// counter, clears the tool highlight of the current category, removes the prefab preview,
	/// resets controls, plays a beep and forgets the current user prefab.
	/// </summary>
	public void CancelWhateverAction() {
		if (GameTimeController.Instance.CurrentTimeMode == GameTimeController.TimeMode.LOCKED) {
			DayTime.Instance.ResetFastForwardTime();
		} else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject) {
			MapEditorController.sm_instance.m_objectMover.CancelMoveObject();
			MapEditorController.sm_instance.m_objectMover.ResetAttachments();
		} else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter) {
			// A doctor the character editor created is in no pool: his placement cancelled, he is gone.
			if (HiringManager.Instance.HiredCharacter != null && HiringManager.Instance.HiredCharacter.GetComponent<EmployeeComponent>().m_state.m_playerCreatedCharacter) {
				PortraitManager.Instance.DestroyPortraitGeometry(HiringManager.Instance.HiredCharacter);
				HiringManager.Instance.HiredCharacter.Destroy();
			}
			// The hired character is cleared in every placement cancel; only a player-created one
			// is destroyed along with its portrait geometry.
			HiringManager.Instance.HiredCharacter = null;
			GameModePanelController.Instance.OnButtonGameClicked(false);
		} else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.AssigningWorkspace) {
			LogisticsUIController.Instance.m_characterSelectingWorkspace = null;
			LogisticsUIController.Instance.m_mode = LogisticsUIControllerMode.ACTIVE_DEPARTMENT;
			ViewModeController.Instance.SwitchMode(ViewModes.LOGISTICS);
			LogisticsUIController.Instance.UpdateWorkspacePanels(true);
			m_logisticsPanel.SetActive(true);
			m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(true);
		} else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.SelectingRoomForJanitor) {
			LogisticsUIController.Instance.m_characterSelectingWorkspace = null;
			GameModePanelController.Instance.OnButtonGameClicked(false);
		} else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingPrefab) {
			MapEditorController.sm_instance.m_objectMover.CancelMovePrefab();
		}

		MapEditorController.sm_instance.m_objectRotationCounter = 0;
		// A highlight index of -1 clears the selection for the panel that matches the current main
		// category; categories not listed keep their highlight.
		if (m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.OBJECTS || m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.PILLARS || m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.AMBULANCES || m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.ELEVATORS) {
			m_buildingPanel.GetComponent<BuildingPanelController>().SetObjectPanelToolHighlight(-1);
		} else if (m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.DOORS_WINDOWS) {
			m_buildingPanel.GetComponent<BuildingPanelController>().SetDoorPanelToolHighlight(-1);
		} else if (m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.PREFAB_CATEGORY || m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.SAVED_DEV_PREFABS || m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.SAVED_USER_PREFABS) {
			m_buildingPanel.GetComponent<BuildingPanelController>().SetPrefabPanelToolHighlight(-1);
		} else if (m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.FLOORS) {
			m_buildingPanel.GetComponent<BuildingPanelController>().SetFloorPanelToolHighlight(-1);
		}
		
		if (MapEditorController.sm_instance.CurrentFloorRenderer != null) {
			MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
		}
		ResetControls();

		// The Unity object check skips the bottom wall and foundation highlights when there is no
		// building panel instance.
		if (BuildingPanelController.Instance) {
			BuildingPanelController.Instance.SetBottomWallPanelToolHighlight(-1);
			BuildingPanelController.Instance.SetBottomFoundationsPanelToolHighlight(-1);
		}
		
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		m_currentUserPrefab = String.Empty;
	}

	public void Reset() {
		m_hoverOverObject = null;
	}
		
	/// <summary>
	/// Does nothing without an active department, so the previous icon and label stay. The
	/// department's custom dark-background icon is preferred; otherwise the icon at IconID + 1 is
	/// used. The same sprite goes on both department-selection buttons, and the label shows the
	/// department type's localized name.
	/// </summary>
	private void UpdateLogisticsHeading() {
		if (Hospital.Instance.m_activeDepartment != null) {
			if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef != null) {
				Sprite sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef.XmlID);

				m_buttonLogisticsSelectDepartment.GetComponentInChildren<Image>().sprite = sprite;
				m_buttonLogisticsSelectDepartmentRight.GetComponentInChildren<Image>().sprite = sprite;
			} else {
				m_buttonLogisticsSelectDepartment.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 1);
				m_buttonLogisticsSelectDepartmentRight.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 1);
			}

			m_textLogisticsDepartment.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry);
		}
	}

	/// <summary>
	/// The object type to highlight comes from the moved object's entry while moving, or from the
	/// database entry for the current object ID while placing. Any other state passes null. Nothing
	/// is sent when there is no current floor renderer.
	/// </summary>
	void UpdateAttachmentHighlighting() {
		GameDBObject selectedObject = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ? MapEditorController.sm_instance.m_objectMover.m_movedObject.m_state.m_gameDBObject.Entry : MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ? Database.Instance.GetEntry<GameDBObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID) : null;
		if (MapEditorController.sm_instance.CurrentFloorRenderer != null) {
			MapEditorController.sm_instance.CurrentFloorRenderer.m_objectRenderer.SetObjectToHighlight(selectedObject);
		}		
	}
	
	/// <summary>
	/// Removes the prefab-save button listeners and destroys every generated button before LateInit
	/// builds them again. Of the button lists, only m_roomButtons is cleared here.
	/// </summary>
	public void Reload() {
		m_buttonPrefabSave.GetComponent<Button>().onClick.RemoveAllListeners();
		foreach (GameObject button in m_allButtons) {
			Destroy(button);
		}
		m_roomButtons.Clear();
		LateInit();
	}

	/// <summary>
	/// Returns the NW texture ID, falling back to the back-NW texture when the NW ID is -1. For
	/// example, TextureIDNW = -1 and TextureIDBackNW = 7 gives 7. If both are -1, the result is -1.
	/// </summary>
	public int GetObjectTexureID(GameDBObject objectType) {
		int textId = objectType.TextureIDNW;
		if (textId == -1) {
			textId = objectType.TextureIDBackNW;
		}
		return textId;
	}

	/// <summary>
	/// Incremented on each Update that gets past the game and editor readiness check.
	/// </summary>
	public int m_frameCounter;
	/// <summary>
	/// Wheel amount for the current frame: positive zooms in or pages back, negative zooms out or
	/// pages forward.
	/// </summary>
	public float m_scroll = 0;
}
