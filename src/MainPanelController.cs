/*
 * Drives the main in-game HUD bar. Start binds every button to camera, map-editor, game-time,
 * view-setting and hospital-management actions. Update then runs each frame: it refreshes the
 * clock, the enabled state of the speed buttons and the balance, and polls keyboard axes. Those
 * axes are edge-detected against the previous frame's values in the private bool fields, so a held
 * key acts only once. The menu button, F10 and Escape all reach SwitchMenu, which opens or closes
 * the pause menu and pauses or restores sound. Hospital-management buttons and the M key share
 * OnButtonHospitalManagementClicked to open the management panel on a chosen tab.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using GLib;

public class MainPanelController : MonoBehaviour
{
    public GameObject m_timeText;
    public GameObject m_balanceText;

    public GameObject m_menu;
    public GameObject m_menuButton;

    public GameObject m_floorUpButton;
    public GameObject m_floorDownButton;
    public GameObject m_rotateCCWButton;
    public GameObject m_rotateCWButton;
    public GameObject m_zoomInButton;
    public GameObject m_zoomOutButton;

    public GameObject m_transparentObjectsButton;
    public GameObject m_transparentWindowsButton;
    public GameObject m_buttonTime0x;
    public GameObject m_buttonTime1x;
    public GameObject m_buttonTime4x;
    public GameObject m_buttonTime10x;
    public GameObject m_stepOneHourButton;

    public GameObject m_panelHospitalManagement;
    public GameObject m_buttonHospitalManagementInsurance;
    public GameObject m_buttonHospitalManagementDepartments;
    public GameObject m_buttonHospitalManagementBudget;
    public GameObject m_buttonHospitalManagementStatistics;
    public GameObject m_buttonHospitalManagementAmbulances;
    public GameObject m_buttonHospitalManagementBalanceBudget;
    public GameObject m_buttonPatientsTable;
    public GameObject m_buttonEmployeeTable;
    public GameObject m_patientsTable;
    public GameObject m_employeesTable;
    public GameObject m_panelStatistics;

    /// <summary>
    /// Pressed state of each input axis as sampled in the previous frame. Update acts only when an
    /// axis is pressed now but was not pressed last frame, and copies the current values back here
    /// at its end.
    /// </summary>
    private bool m_rotateCWPressed = false;
    private bool m_rotateCCWPressed = false;
    private bool m_floorUpPressed = false;
    private bool m_floorDownPressed = false;
    private bool m_zoomInPressed = false;
    private bool m_zoomOutPressed = false;
    private bool m_wallsUpPressed = false;
    private bool m_wallsDownPressed = false;

    /// <summary>
    /// Singleton slot, filled by the first instance whose Start runs; a later instance destroys its
    /// own GameObject instead of replacing it.
    /// </summary>
    public static MainPanelController sm_instance = null;

    public void Start()
    {
        if (sm_instance == null)
            sm_instance = this;
        else if (sm_instance != this)
            Destroy(this.gameObject);

        // Disable main menu by default
        m_menu.SetActive(false);

        // Main menu button
        m_menuButton .GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{ OnMenuButtonClicked(); });

        // Floor up / down / rotate CW / rotate CCW
        m_floorUpButton     .GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{ MapEditorController.sm_instance.OnFloorUp(); });
        m_floorDownButton   .GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{ MapEditorController.sm_instance.OnFloorDown(); });
        // Rotation always runs three calls in this order: rotate the hospital, rotate the camera,
        // then tell the map editor. The rotate keys in Update repeat the same sequence, so a
        // change here should be mirrored there.
        m_rotateCCWButton   .GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{ Hospital.Instance.RotateCameraCCW(); CameraController.sm_instance.RotateCCW(); MapEditorController.sm_instance.OnRotated(); });
        m_rotateCWButton    .GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{ Hospital.Instance.RotateCameraCW();  CameraController.sm_instance.RotateCW();  MapEditorController.sm_instance.OnRotated(); });
        // Zooming in also raises a GAME_ZOOMED_IN global event, as the zoom-in key does; zooming
        // out raises no event.
        m_zoomInButton      .GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{
            CameraController.sm_instance.ZoomIn();
            GlobalEvent eventInfo = new GlobalEvent();
            eventInfo.m_eventType = GlobalEventType.GAME_ZOOMED_IN;
            GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
        });

        m_zoomOutButton     .GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{ CameraController.sm_instance.ZoomOut(); });

        // Time controls
        m_buttonTime0x.GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{ GameTimeController.Instance.TimeMultiplier = 0; SoundEngine.Instance.SetPaused(true);});
        // These buttons take method groups, so each delegate is bound to the GameTimeController
        // instance that exists when Start runs. The 0x button instead sets the multiplier directly
        // and pauses sound itself.
        m_buttonTime1x.GetComponent<IconButtonController>().SetOnClickedDelegate(GameTimeController.Instance.OnGameSpeedNormal);
        m_buttonTime4x.GetComponent<IconButtonController>().SetOnClickedDelegate(GameTimeController.Instance.OnGameSpeedFast);
        m_buttonTime10x.GetComponent<IconButtonController>().SetOnClickedDelegate(GameTimeController.Instance.OnGameSpeedFastest);
        m_stepOneHourButton.GetComponent<IconButtonController>().SetOnClickedDelegate(()=> {
            // Skipping only happens during the night shift and jumps to morning; a click in any
            // other shift does nothing. Update also makes this button inactive during the day
            // shift.
            if ( DayTime.Instance.GetShift() == Shift.NIGHT )
            {
                DayTime.Instance.SkipUntilMorning();
                GlobalEvent eventInfo = new GlobalEvent();
                eventInfo.m_eventType = GlobalEventType.GAME_MODE_TIME_PRESSED;
                GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
            }
        });

        // Walls viewing mode buttons
        m_transparentObjectsButton.GetComponent<IconButtonController>().SetOnClickedDelegate(()=>
        {
            // Flips m_transparentObjectsHidden, which is a separate setting from the
            // m_transparentObjects flag that the windows button cycles.
            SettingsManager.Instance.m_viewSettings.m_transparentObjectsHidden.m_value = !SettingsManager.Instance.m_viewSettings.m_transparentObjectsHidden.m_value;
        });

        m_transparentWindowsButton.GetComponent<IconButtonController>().SetOnClickedDelegate(()=>
        {
            // In LOGISTICS mode, objects are forced transparent and only the windows flag flips.
            // In other modes a click walks a three-step cycle: windows off, then objects off, then
            // both reset. Example starting at (windows false, objects false): the first click
            // gives (true, false), the second (true, true), the third (false, false).
            if ( ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS )
            {
                // Combo Action (LOGISTICS only): Window set to opaque (visible) and inactive walls set to transparent (hidden)
                SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = true;
                SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value = !SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value;
            }
            else
            {
                if (!SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value)
                {
                    SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value = true;
                }
                else if (!SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value)
                {
                    SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = true;
                }
                else
                {
                    SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value  = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = false;
                }
            }

            // Only the current floor is redrawn here, whereas the wall-visibility keys in Update
            // dirty every floor.
            Hospital.Instance.GetCurrentFloor().DirtyAllWalls(); // Graphical update is required so no need to notify above setting update
            Hospital.Instance.GetCurrentFloor().DirtyAllObjects(); // Graphical update is required so no need to notify above setting update
        });

        // Hospital management buttons
        m_buttonHospitalManagementInsurance.GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{
            // Each management button opens its tab and then raises a tab-specific global event.
            // The event is raised even when OnButtonHospitalManagementClicked returns early
            // because a dialog is open.
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.INSURANCE);

            GlobalEvent eventInfo = new GlobalEvent();
            eventInfo.m_eventType = GlobalEventType.GAME_MODE_INSURANCE_CLICKED;
            GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
        });
        m_buttonHospitalManagementDepartments.GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.DEPARTMENT_STATISTICS);

            GlobalEvent eventInfo = new GlobalEvent();
            eventInfo.m_eventType = GlobalEventType.GAME_MODE_HM_DEPARTMENT_CLICKED;
            GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
        });
        m_buttonHospitalManagementBudget.GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.BUDGET);

            GlobalEvent eventInfo = new GlobalEvent();
            eventInfo.m_eventType = GlobalEventType.GAME_MODE_BUDGET_CLICKED;
            GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
        });
        // This is a plain UI Button rather than an IconButtonController, but it opens the same
        // BUDGET tab and raises the same event as the budget button.
        m_buttonHospitalManagementBalanceBudget.GetComponent<Button>().onClick.AddListener(() =>{
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.BUDGET);

            GlobalEvent eventInfo = new GlobalEvent();
            eventInfo.m_eventType = GlobalEventType.GAME_MODE_BUDGET_CLICKED;
            GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
        });

        // The filter is reset and the untreated category chosen before activation and before the
        // direct Update call. This way the table shows freshly filtered rows the moment it
        // appears, then it is brought in front of other draggable panels.
        m_buttonPatientsTable.GetComponent<Button>().onClick.AddListener(() => {
            m_patientsTable.GetComponent<PatientsTable>().ResetFilter();
            m_patientsTable.GetComponent<PatientsTable>().SetUntreatedPatientCategory();
            m_patientsTable.SetActive(true);
            m_patientsTable.GetComponent<PatientsTable>().Update();
            m_patientsTable.GetComponent<DraggablePanelController>().MoveToFront();
        });

        // Unlike the patients table, Update runs here before SetActive, after the table is
        // switched to standalone mode.
        m_buttonEmployeeTable.GetComponent<Button>().onClick.AddListener(() => {
            m_employeesTable.GetComponent<EmployeesTable>().SetStandlone();
            m_employeesTable.GetComponent<EmployeesTable>().Update();
            m_employeesTable.SetActive(true);
            m_employeesTable.GetComponent<DraggablePanelController>().MoveToFront();
        });


        m_buttonHospitalManagementStatistics.GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.STATISTICS);
            GlobalEvent eventInfo = new GlobalEvent();
            eventInfo.m_eventType = GlobalEventType.GAME_MODE_STATICTICS_CLICKED;
            GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
        });

        m_buttonHospitalManagementAmbulances.GetComponent<IconButtonController>().SetOnClickedDelegate(()=>{
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.AMBULANCES);
            GlobalEvent eventInfo = new GlobalEvent();
            eventInfo.m_eventType = GlobalEventType.GAME_MODE_AMBULANCE_CLICKED;
            GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
        });
    }

    /// <summary>
    /// Any in-progress map-editor action is cancelled first. The editor state and mouse mode are
    /// then forced to None, so toggling the menu never leaves a placement or selection half-done.
    /// </summary>
    private void OnMenuButtonClicked()
    {
        if ( MapEditorController.sm_instance.m_mapEditorState != MapEditorState.None )
            MapEditorUIController.Instance.CancelWhateverAction();

        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
        MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;

        SwitchMenu();
    }

    public void Update()
    {
        // F10 is checked before the dialog-state test below, so it toggles the menu even while a
        // dialog is open.
        if ( Input.GetKeyDown(KeyCode.F10) ) OnMenuButtonClicked();

        // True only in GAME_NO_WALLS, DOCTOR_MODE and GAME_WALLS, the same three modes
        // SwitchSoundBackToGame treats as gameplay. Outside them, every time-control button is
        // inactive.
        bool bIsMode = false;
        switch (ViewModeController.Instance.m_currentMode)
        {
            case ViewModes.GAME_NO_WALLS:
            case ViewModes.DOCTOR_MODE:
            case ViewModes.GAME_WALLS: bIsMode = true; break;
        }

        // Update Time
        if ( DayTime.Instance != null )
        {
            // The clock text is built as the localized day label, the day number, the day suffix,
            // then the time as HH:MM.
            m_timeText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("STATISTICS_PERIOD_DAY") + " " + DayTime.Instance.GetDay()
                + StringTable.GetInstance().GetLocalizedText("DAY_SUFFIX") + "   " + DayTime.Instance.GetDayTimeHMS().ToStringHHMM();
            // The step button is usable only in a gameplay mode, with time not locked, and outside
            // the day shift. This matches the night check in its click delegate.
            m_stepOneHourButton.GetComponent<IconButtonController>().SetInactive(!bIsMode || GameTimeController.Instance.CurrentTimeMode == GameTimeController.TimeMode.LOCKED || DayTime.Instance.GetShift() == Shift.DAY, false);
        }

        // Update Panels
        m_buttonTime0x.GetComponent<IconButtonController>().SetInactive(!bIsMode || GameTimeController.Instance.TimeMultiplier == 0, false);
        m_buttonTime1x.GetComponent<IconButtonController>().SetInactive(!bIsMode || GameTimeController.Instance.TimeMultiplier == 1, true);
        m_buttonTime4x.GetComponent<IconButtonController>().SetInactive(!bIsMode || GameTimeController.Instance.TimeMultiplier == 4, false);
        m_buttonTime10x.GetComponent<IconButtonController>().SetInactive(!bIsMode || GameTimeController.Instance.TimeMultiplier == 10, false);

        // Update balance text
        m_panelStatistics.GetComponent<StatisticsPanelController>().UpdateData(null,StatisticsPanelControllerMode.BALANCE);
        // The transparent-objects button is inactive in GAME_NO_WALLS, GAME_WALLS, BUILDING and
        // DOCTOR_MODE, so it is usable only in the remaining view modes.
        m_transparentObjectsButton.GetComponent<IconButtonController>().SetInactive((ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS) || (ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS) || (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING) || (ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE), true);
        
        // The axes are sampled and stored every frame, even while a dialog blocks the handlers
        // below. A key still held when a dialog closes therefore counts as already pressed and
        // does not fire.
        bool rotateCWPressed  = Input.GetAxis("Rotate view (cw)")   > 0;
        bool rotateCCWPressed = Input.GetAxis("Rotate view (ccw)")  > 0;
        bool floorUpPressed   = Input.GetAxis("Floor up")           > 0;
        bool floorDownPressed = Input.GetAxis("Floor down")         > 0;
        bool zoomInPressed    = Input.GetAxis("Zoom in")            > 0;
        bool zoomOutPressed   = Input.GetAxis("Zoom out")           > 0;
        bool wallsUpPressed   = Input.GetAxis("Walls up")           > 0;
        bool wallsDownPressed = Input.GetAxis("Walls down")         > 0;

        // Every hotkey inside this block is ignored while the UI is in the Dialog state; F10 and
        // Escape are handled outside it.
        if (UIStateManager.GetInstance().GetState() != UIState.Dialog)
        {
            if ( Input.GetKeyDown(KeyCode.M) )
            {
                // The M key opens the management panel on the department tab but, unlike the
                // department button, raises no global event.
                OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.DEPARTMENT_STATISTICS);
            }

            if ( floorUpPressed   && ! m_floorUpPressed   ) MapEditorController.sm_instance.OnFloorUp();
            if ( floorDownPressed && ! m_floorDownPressed ) MapEditorController.sm_instance.OnFloorDown();
            if ( zoomInPressed && ! m_zoomInPressed )
            {
                CameraController.sm_instance.ZoomIn();

                {
                    GlobalEvent eventInfo = new GlobalEvent();
                    eventInfo.m_eventType = GlobalEventType.GAME_ZOOMED_IN;
                    GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
                }
                
            }
            if ( zoomOutPressed   && ! m_zoomOutPressed   ) CameraController.sm_instance.ZoomOut();

            if ( rotateCWPressed  && ! m_rotateCWPressed  )
            {
                Hospital.Instance.RotateCameraCW();  CameraController.sm_instance.RotateCW();  MapEditorController.sm_instance.OnRotated();
            }

            if ( rotateCCWPressed && ! m_rotateCCWPressed )
            {
                Hospital.Instance.RotateCameraCCW(); CameraController.sm_instance.RotateCCW(); MapEditorController.sm_instance.OnRotated();
            }

            // Walls mode
            if ( wallsUpPressed && ! m_wallsUpPressed && SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value != WallVisibility.FULLY_VISIBLE)
            {
                // Cross section to autocross
                // Autocross to full visible
                if ( SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_ALWAYS )
                {
                    SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.CROSS_SECTION_AUTO;
                }
                else
                {
                    SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.FULLY_VISIBLE;
                }

                // Wall visibility applies to the whole hospital, so every floor's walls and
                // objects are redrawn before the configuration event is raised.
                foreach ( Floor thisFloor in Hospital.Instance.m_floors)
                {
                    thisFloor.DirtyAllWalls();
                    thisFloor.DirtyAllObjects();
                }
                {
                    GlobalEvent eventInfo = new GlobalEvent();
                    eventInfo.m_eventType = GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED;
                    GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
                }
            }
            // Walls down steps FULLY_VISIBLE to CROSS_SECTION_AUTO, and any other value straight
            // to CROSS_SECTION_ALWAYS. It does nothing once ALWAYS is reached, mirroring walls up,
            // which stops at FULLY_VISIBLE.
            if ( wallsDownPressed && ! m_wallsDownPressed && SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value != WallVisibility.CROSS_SECTION_ALWAYS)
            {
                // Always Cross section
                // AutoCross section
                if ( SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.FULLY_VISIBLE)
                {
                    SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.CROSS_SECTION_AUTO;
                }
                else
                {
                    SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = WallVisibility.CROSS_SECTION_ALWAYS;
                }

                foreach ( Floor thisFloor in  Hospital.Instance.m_floors)
                {
                    thisFloor.DirtyAllWalls();
                    thisFloor.DirtyAllObjects();
                }
                {
                    GlobalEvent eventInfo = new GlobalEvent();
                    eventInfo.m_eventType = GlobalEventType.GAME_MODE_WALLS_CONFIGURATION_CLICKED;
                    GlobalEventManager.Instance.OnGlobalEvent(eventInfo);
                }
            }
        }


        // Escape toggles the menu only while the map editor is idle, time is not locked and no
        // closable panel is open. Closable panels are expected to consume Escape themselves.
        if (Input.GetKeyDown(KeyCode.Escape) && MapEditorController.sm_instance.m_mapEditorState == MapEditorState.None && GameTimeController.Instance.CurrentTimeMode != GameTimeController.TimeMode.LOCKED && !MapEditorUIController.Instance.AnyClosablePanelActive())
        {
            // Handle being in a pause menu and go back into options
            if (InGameMenuController.Instance.m_activeDialogPanel == null || InGameMenuController.Instance.m_activeDialogType == DialogType.Options)
            {
                SwitchMenu();
            }
        }

        // These assignments must stay after every handler so that the next frame compares against
        // this frame's input.
        m_rotateCWPressed   = rotateCWPressed;
        m_rotateCCWPressed  = rotateCCWPressed;
        m_floorUpPressed    = floorUpPressed;
        m_floorDownPressed  = floorDownPressed;
        m_zoomInPressed     = zoomInPressed;
        m_zoomOutPressed    = zoomOutPressed;
        m_wallsUpPressed    = wallsUpPressed;
        m_wallsDownPressed  = wallsDownPressed;
    }

    /// <summary>
    /// The menu's active flag is flipped first, and the branch below then reads the new state to
    /// decide between opening and closing work.
    /// </summary>
    public void SwitchMenu()
    {
        m_menu.SetActive( !m_menu.activeSelf );

        // "Tooltip" on hover doesn't make sense in combination with a state icon :/
        if ( m_menu.activeSelf )
        {
            // Opening swaps the button to a close icon, marks the dialog as the pause menu and
            // opens options. It then makes the menu the last sibling so it draws above its
            // siblings, plays the open sound and pauses the sound engine.
            m_menuButton.GetComponent<IconButtonController>().SetIcon((int)GameIcons.Ids.UICLOSE);
            InGameMenuController.Instance.m_activeDialogType = DialogType.PauseMenu;
            InGameMenuController.Instance.OpenOptions();

            // Move main panel to front
            m_menu.GetComponent<RectTransform>().SetSiblingIndex(m_menu.transform.parent.childCount - 1);

            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
            SoundEngine.Instance.SetPaused(true);
        }
        else
        {
            // Closing clears the in-game menu's active panel and dialog type, lets
            // SwitchSoundBackToGame decide whether sound resumes, and returns the UI state to
            // Normal.
            m_menuButton.GetComponent<IconButtonController>().SetIcon((int)GameIcons.Ids.UIMENU);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
            InGameMenuController.Instance.CloseActivePanel();
            InGameMenuController.Instance.m_activeDialogPanel = null;
            InGameMenuController.Instance.m_activeDialogType = DialogType.None;
            SwitchSoundBackToGame();
            UIStateManager.GetInstance().SetState(UIState.Normal);
        }
    }

    public void SwitchSoundBackToGame()
    {
        // Sound stays paused unless all three conditions hold: the view is a gameplay mode, the
        // effective speed TimeMultiplier times TimeMultiplierUI is nonzero, and the tutorial is
        // not paused. Example: GAME_WALLS with multiplier 4 and a UI multiplier of 0 gives a
        // product of 0, so sound stays paused.
        SoundEngine.Instance.SetPaused( (ViewModeController.Instance.m_currentMode != ViewModes.GAME_WALLS &&
                                         ViewModeController.Instance.m_currentMode != ViewModes.GAME_NO_WALLS &&
                                         ViewModeController.Instance.m_currentMode != ViewModes.DOCTOR_MODE) ||
                                         GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI == 0 ||
                                         TutorialController.Instance.IsPaused() );
    }

    /// <summary>
    /// Ignored while a dialog is open. Otherwise the game-mode panel is notified first, and the
    /// open sound plays only if the panel was hidden. The tab is then set and Update called
    /// directly, so the new tab's contents show without waiting a frame.
    /// </summary>
    void OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs tab)
    {
        if (UIStateManager.GetInstance().GetState()== UIState.Dialog) return;

        GameModePanelController.Instance.OnButtonGameClicked(false);

        // Open a panel if it's not already open
        // If it's already open it'll just switch tabs by default
        if (!m_panelHospitalManagement.activeSelf)
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);

        m_panelHospitalManagement.SetActive( true);

        //Bring the panel to front
        m_panelHospitalManagement.GetComponent<DraggablePanelController>().MoveToFront();

        // And set the tab
        HospitalManagementPanelController.Instance.SetTab(tab);
        HospitalManagementPanelController.Instance.Update();
    }
}
