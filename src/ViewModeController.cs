/// <summary>
/// Keeps the current view mode in a single eagerly created instance. On each SwitchMode call it
/// pushes the matching view settings into SettingsManager and the UI time multiplier into
/// GameTimeController. Game modes show characters and hide rooms at multiplier 1, while building,
/// floor and logistics modes hide characters, show rooms and set the multiplier to 0. Doctor and
/// logistics modes also raise a GlobalEvent, and every call ends by dirtying the current floor's
/// walls, objects and rooms.
/// </summary>
public class ViewModeController
{
    /// <summary>
    /// Created by the static initializer, so Instance needs no setup call and does not return null.
    /// </summary>
    private static ViewModeController sm_instance = new ViewModeController();
    public static ViewModeController Instance
    {
        get
        {
            return ViewModeController.sm_instance;
        }
    }
    //----------------------------------------------------------------------------------------------
    public ViewModes m_currentMode = ViewModes.GAME_NO_WALLS;
    //----------------------------------------------------------------------------------------------
    public void SwitchMode(ViewModes mode)
    {
        // The mode is stored and the map editor rotation counter reset before any setting changes,
        // for every mode, including modes without a case below.
        m_currentMode = mode;
        MapEditorController.sm_instance.m_objectRotationCounter = 0;

        // A setting that a case does not write keeps its earlier value. m_transparentRooms is set
        // only by the building, floor and logistics cases, so switching from BUILDING to a game
        // mode leaves it true.
        switch (mode)
        {
            // GAME_WALLS and GAME_NO_WALLS write identical values; within this method they differ
            // only in what m_currentMode holds.
            case ViewModes.GAME_WALLS:
                {
                    SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = false;
                    GameTimeController.Instance.TimeMultiplierUI = 1;
                }
                break;
            case ViewModes.GAME_NO_WALLS:
                {
                    SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = false;
                    GameTimeController.Instance.TimeMultiplierUI = 1;
                }
                break;

            // Uses the same settings as the game modes, with GAME_MODE_SWITCHED_DOCTOR_MODE raised
            // after they are written.
            case ViewModes.DOCTOR_MODE:
                {
                    SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = false;
                    GameTimeController.Instance.TimeMultiplierUI = 1;

                    Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent
                    {
                        m_eventType = Solrelix.GlobalEventType.GAME_MODE_SWITCHED_DOCTOR_MODE
                    });
                }
                break;

            // BUILDING and BUILDING_FLOORS differ only in m_transparentObjects (false versus
            // true). Both turn on object validation and set the UI time multiplier to 0.
            case ViewModes.BUILDING:
                {
                    SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = true;

                    GameTimeController.Instance.TimeMultiplierUI = 0;
                }
                break;

            case ViewModes.BUILDING_FLOORS:
                {
                    SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = true;
                    GameTimeController.Instance.TimeMultiplierUI = 0;
                }
                break;

            // Logistics shows rooms opaque and turns object validation off, unlike the two
            // building modes.
            case ViewModes.LOGISTICS:
                {
                    SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value = true;
                    SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value = false;
                    SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value = false;

                    // The logistics UI is reset to the active-department view with no character
                    // choosing a workspace. HiringManager's shift is copied from DayTime before
                    // UpdateDayNightButtons is called.
                    LogisticsUIController.Instance.m_mode = LogisticsUIControllerMode.ACTIVE_DEPARTMENT;
                    LogisticsUIController.Instance.m_characterSelectingWorkspace = (GLib.Entity)null;
                    Solrelix.HiringManager.Instance.m_shift = Solrelix.DayTime.Instance.GetShift();
                    LogisticsUIController.Instance.UpdateDayNightButtons();

                    GameTimeController.Instance.TimeMultiplierUI = 0;
                    // Expects Hospital.Instance.m_activeDepartment to be set, since its entity
                    // supplies the department type carried by the event.
                    Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent
                        {
                            m_eventType = Solrelix.GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS,
                            m_department = Solrelix.Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType()
                        });
                }
                break;
        }

        // Runs after the switch for every mode, including unlisted ones, and affects only the
        // current floor.
        Solrelix.Hospital.Instance.GetCurrentFloor().DirtyAllWalls();
        Solrelix.Hospital.Instance.GetCurrentFloor().DirtyAllObjects();
        Solrelix.Hospital.Instance.GetCurrentFloor().DirtyAllRooms();

    }//method
}//class
