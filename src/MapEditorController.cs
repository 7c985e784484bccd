/*
 * Runs the hospital simulation each frame and carries out the build-mode edits on the map. Update
 * waits until streaming assets are ready and then runs LateInit. It loads one level, handles the
 * autosave pause, advances the simulation through MainUpdate, runs the shift, hour and day hooks,
 * and renders the floors. Edit commands take the selection corners from MapEditorUIController,
 * turn them from view space into map space with IsometricCameraUtils, and clamp them with a
 * GetSafeRange variant. They then change the current Floor's persistent data, charge the hospital,
 * and wrap the change in UndoManager CreateSnapshot/SetSnapshot before revalidating the floor.
 * m_floorData runs parallel to Hospital.Instance.m_floors and is indexed by each Floor's
 * m_floorIndex, with the roof kept as its last entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using GLib;
using Solrelix;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Methods that touch renderers find them through m_floorData[floor.m_floorIndex], so a floor's
/// index must match its slot in m_floorData; AddFloor(Floor, bool) keeps the two aligned.
/// </summary>
public class MapEditorController : MonoBehaviour
{
    /// <summary>
    /// One entry per floor, in the same order as the hospital's floor list. AddFloor sets each
    /// floor's m_floorIndex to the list count before appending, so entry i belongs to floor i.
    /// AddFloor(bool, bool) treats the last entry as the roof.
    /// </summary>
    private List<FloorData> m_floorData;
    /// <summary>
    /// Stays false until the first frame on which StreamingAssetManager reports ready; LateInit
    /// runs on that frame, and until then Update returns right after the check.
    /// </summary>
    private bool m_initialized;

    /// <summary>
    /// Assigned by the first controller whose Start runs; a later instance leaves it pointing at
    /// the first one.
    /// </summary>
    public static MapEditorController sm_instance;

    /// <summary>
    /// Current editing mode. SetState writes it, and Rotate90ClockWise reads it to decide whether a
    /// prefab must be rotated as well.
    /// </summary>
    public MapEditorState m_mapEditorState;
    /// <summary>
    /// Orientation used for the next placement. LateInit resets it to NW, and Rotate90ClockWise
    /// steps it one quarter turn at a time.
    /// </summary>
    public Direction m_currentObjectOrientation;
    /// <summary>
    /// Counts rotations since the last placement; Rotate90ClockWise unlocks an achievement when it
    /// reaches exactly 16, and the statistics and UpdateAfterObject methods set it back to zero.
    /// </summary>
    public int m_objectRotationCounter;
    /// <summary>
    /// Database ID of the selected palette entry, or MapEditorUIController.KEYWORD_DELETE when the
    /// tool removes things; the fill, wall, room and object methods look it up on each call.
    /// </summary>
    public string m_currentObjectDatabaseID;
    /// <summary>
    /// Raw value that FillAccessRights casts to AccessRights before writing it into the selected
    /// tiles.
    /// </summary>
    public uint m_currentEntityType;
    public Entity m_currentEntity;
    public GameObject m_textureDebug;

    /// <summary>
    /// The three ambience sources are created in CreateSounds. MainUpdate writes their volume
    /// multipliers without a null check, so CreateSounds has to run before the first MainUpdate
    /// with no dialog open.
    /// </summary>
    private SoundSourceComponent m_ambienceSoundOutside;
    private SoundSourceComponent m_ambienceSoundRain;
    private SoundSourceComponent m_ambienceSoundInside;

    /// <summary>
    /// Upper bound on the per-frame delta passed to the simulation; a 0.5 s hitch advances the game
    /// by only 0.1 s.
    /// </summary>
    private const float MAX_DELTA_TIME = 0.1f;
    public const int DOCTOR_OFFICES_FLOOR = 0;

    /// <summary>
    /// Counts frames that pass the first guard in Update; at high speed it decides which frames are
    /// rendered.
    /// </summary>
    private int m_frameCounter = 0;

    /// <summary>
    /// Cleared by RequestLevelLoad and set once LoadLevel or the sandbox fallback has run, so
    /// Update starts a load at most once per request.
    /// </summary>
    private bool m_levelLoaded = false;

    /// <summary>
    /// Created in Start; Rotate90ClockWise uses it to turn a prefab while the editor is in
    /// MovingPrefab mode.
    /// </summary>
    public ObjectMover m_objectMover;

    /// <summary>
    /// While true, Update returns before doing any work. It is read both at the top of Update and
    /// again after the load step in the same frame.
    /// </summary>
    public bool m_unloading = false;

    /// <summary>
    /// Start this instance.
    /// </summary>
    public void Start()
    {
        // Only the first controller to start becomes the shared instance; a second one keeps
        // running but is not reachable through sm_instance.
        if (sm_instance == null)
        {
            sm_instance = this;
        }

        // The list starts empty; SetFloor and AddFloor fill it once a map is loaded, and
        // CurrentFloorRenderer returns null until then.
        m_floorData = new List<FloorData>();

        m_objectMover = new ObjectMover();
    }

    /// <summary>
    /// Late initialization, cannot depend on serialized variables set in editor!
    /// </summary>
    private void LateInit()
    {
        // Creates the day clock, notification and script-interface singletons first, then resets
        // and recreates the hospital, then clears the editing state so that no palette entry is
        // selected.
        DayTime.InitInstance();
        NotificationManager.InitInstance();
        MapScriptInterface.InitInstance();

        Hospital.Instance.Reset();
        Hospital.Instance.CreateNew();

        CharacterFilterManager.InitInstance();

        // Editing starts with no tool active and an empty object ID, so the fill methods are not
        // meant to run before SetState selects something.
        m_mapEditorState = MapEditorState.None;

        m_currentObjectDatabaseID = string.Empty;

        AnimatedModelRenderer.InitInstance();

        // Puts the placement orientation back to NW.
        ResetRotation();

        SetupTests();
    } // LateInit().

    /// <summary>
    /// Setups the unit tests.
    /// </summary>
    public void SetupTests()
    {
    } // SetupTests().

    /// <summary>
    /// Starts three looping ambience events on sources that have no position. Each source gets one
    /// engine update with the current frame delta before its event is played. MainUpdate later
    /// scales their volumes, and OnDestroy stops them.
    /// </summary>
    public void CreateSounds()
    {
        // The way to do 2D sounds with no spatial organisation.
        m_ambienceSoundOutside = new SoundSourceComponent(null, SoundPositioning.IsometricAmbience);
        // The engine update runs before PlaySoundEvent on the city source; the rain and hospital
        // sources below follow the same order.
        m_ambienceSoundOutside.SoundEngineUpdate(Time.deltaTime);
        m_ambienceSoundOutside.PlaySoundEvent("AMB_CITY", SoundEventCategory.SFX, 1.0f, 0.0f, false, true);

        // The way to do 2D sounds with no spatial organisation.
        m_ambienceSoundRain = new SoundSourceComponent(null, SoundPositioning.IsometricAmbience);
        m_ambienceSoundRain.SoundEngineUpdate(Time.deltaTime);
        m_ambienceSoundRain.PlaySoundEvent("AMB_RAIN", SoundEventCategory.SFX, 1.0f, 0.0f, false, true);

        // The way to do 2D sounds with no spatial organisation.
        m_ambienceSoundInside = new SoundSourceComponent(null, SoundPositioning.IsometricAmbienceNegative);
        m_ambienceSoundInside.SoundEngineUpdate(Time.deltaTime);
        m_ambienceSoundInside.PlaySoundEvent("AMB_HOSPITAL", SoundEventCategory.SFX, 1.0f, 0.0f, false, true);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update()
    {
        // Without a game time controller, or while unloading, the frame is skipped entirely and
        // m_frameCounter does not advance.
        if (GameTimeController.Instance == null || m_unloading)
        {
            return;
        }

        m_frameCounter++;

        // On the frame the assets become ready, LateInit runs and the frame still returns, so
        // level loading begins one frame later.
        if (!m_initialized)
        {
            if (StreamingAssetManager.GetInstance().IsReady())
            {
                LateInit();
                m_initialized = true;
            }

            return;
        }

        // A pending campaign level, scenario or save file sends the first frame after
        // initialisation into LoadLevel; with none of them set, the sandbox map below is loaded
        // instead. m_levelLoaded makes either path run once.
        if (PlayerProfile.Instance.m_currentLevel != null ||
            !string.IsNullOrEmpty(PlayerProfile.Instance.m_currentScenario) ||
            !string.IsNullOrEmpty(PlayerProfile.Instance.m_currentSave))
        {
            if (!m_levelLoaded)
            {
                LoadLevel();
            }
        }
        else
        {
            if (!m_levelLoaded)
            {
                InGameMenuController.Instance.m_activeDialogType = DialogType.LoadDevScenario;
                // Fallback map loaded through the dev-scenario dialog type with no addon folder
                // when the profile names nothing to load.
                InGameMenuController.Instance.Load("sandbox_empty_A_96x96.xml", "");
                m_levelLoaded = true;
            }
        }

        // A load that failed has torn the game down and returns to the title at the end of this frame.
        if (m_unloading)
        {
            return;
        }

        // Allocation statistics are cleared here and printed at the end of the frame, so they
        // cover the simulation and rendering work in between.
        AllocStats.GetInstance().Clear();

        if (!m_initialized && StreamingAssetManager.GetInstance().IsReady())
        {
            LateInit();
            m_initialized = true;

            return;
        }

        if (!m_initialized)
        {
            return;
        }

        Hospital.Instance.UpdateCurrentStatistics();
        Shift lastShift = DayTime.Instance.GetShift();
        // Whole game hour before the update, compared after MainUpdate to detect an hour change
        // and used to allow one autosave per hour.
        int currentTime = (int)DayTime.Instance.GetDayTimeHours();
        // Same cap as in MainUpdate, so the autosave check sees the delta the simulation will use.
        float deltaTime = Math.Min(MAX_DELTA_TIME, Time.deltaTime);
        // Game speed is the product of the two multipliers; for example 3 and 2 give 6, and a
        // paused tutorial turns the result into 0.
        int timeMultiplier = GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI;
        timeMultiplier *= TutorialController.Instance.IsPaused() ? 0 : 1;
        // While an autosave is pending, the speed is raised to at least 1, so a paused game (0) is
        // treated as 1 for these frames.
        if (DayTime.Instance.m_autosaveDelayFrames > 0)
        {
            timeMultiplier = Math.Max(timeMultiplier, 1);
        }

        // When DayTime reports that an autosave would happen at this speed and delta, and none has
        // been recorded for the current hour, the hour is recorded, a notification is queued and a
        // two-frame delay is armed. The rest of this frame is skipped.
        if (DayTime.Instance.WillAutosave(timeMultiplier, deltaTime) && 
            DayTime.Instance.m_persistentData.m_lastAutosaveHour != currentTime)
        {
            DayTime.Instance.m_autosaveDelayFrames = 2;
            DayTime.Instance.m_persistentData.m_lastAutosaveHour = currentTime;
            NotificationManager.GetInstance().AddMessage(null, "NOTIF_AUTOSAVE_IN_PROGRESS", InGameMenuController.GetAutosaveFilename(), string.Empty, string.Empty);
            return;
        }

        // The delay counts down one per frame with the simulation halted. Starting from 2, the
        // next frame leaves 1, and the frame after that reaches 0 and writes the save, which is
        // two frames after the trigger frame.
        if (DayTime.Instance.m_autosaveDelayFrames > 0)
        {
            DayTime.Instance.m_autosaveDelayFrames--;
            if (DayTime.Instance.m_autosaveDelayFrames == 0)
            {
                InGameMenuController.Instance.AutoSave();
            }

            return;
        }

        // The speed computed above is passed as the update count; 0 still runs MainUpdate, so
        // sounds and scripts are updated while the game is paused.
        MainUpdate(timeMultiplier);

        ObjectRenderer.UpdateColorCycler();
        // The world event manager is updated with a zero count and zero delta every simulated
        // frame.
        WorldEventManager.Instance.Update(0, 0.0f);

        // A shift change is detected by comparing the shift from before MainUpdate with the one
        // after it. Doctors are told first, then departments get the new shift, and wages and room
        // usage are booked against the shift that just ended before scripts are notified.
        if (lastShift != DayTime.Instance.GetShift())
        {
            foreach (Entity character in Hospital.Instance.m_characters)
            {
                if (character.GetComponent<BehaviorDoctor>() != null)
                {
                    character.GetComponent<BehaviorDoctor>().OnShiftChange();
                }
            }

            foreach (Department department in Hospital.Instance.m_departments)
            {
                department.OnShiftStart(DayTime.Instance.GetShift());
            }

            Hospital.Instance.PayWages(lastShift);
            Hospital.Instance.ReportRoomUsage(lastShift);

            GlobalScriptManager.GetInstance().OnShiftStart(DayTime.Instance.GetShift());
        }

        // Once per game-hour change, the consistency passes below run. Developer builds run the
        // full hospital validation, other builds only the floor validation.
        if ((int)DayTime.Instance.GetDayTimeHours() != currentTime)
        {
            if (DebugControllerEngine.DEVELOPER_BUILD)
            {
                Hospital.Instance.DEBUG_ValidateAll();
            }
            else
            {
                Hospital.Instance.DEBUG_ValidateFloors();
            }

            ValidateStretcherNurses();
            ValidateRoles();
            DeleteBrokenObjects();
            FixLabProcedureRooms();
        }

        // Day-start hooks run in this order: floors, then insurance requirements, hiring, clearing
        // of the new-day flag, the hospital, insurance, world events, and finally the switch to
        // the new statistics period. The flag is cleared inside the block itself.
        if (DayTime.Instance.IsNewDay())
        {
            foreach (FloorData floor in m_floorData)
            {
                floor.m_floor.OnDayStart();
            }

            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.DAY_START);

            HiringManager.Instance.OnDayStart();

            DayTime.Instance.ResetNewDay();

            Hospital.Instance.OnDayStart();

            InsuranceManager.Instance.OnDayStart();
            WorldEventManager.Instance.OnDayStart();

            Hospital.Instance.SwitchToNewStatistics();

            BehaviorPatient.PrintGeneratedCases();
        }

        // Below speed 20, every frame is rendered. At 20 or above, only frames whose counter is a
        // multiple of 3 are rendered (3, 6, 9, …), and the department-rooms dirty flag is cleared
        // only on frames that render.
        if (GameTimeController.Instance.TimeMultiplier < 20 || m_frameCounter % 3 == 0)
        {
            foreach (FloorData floor in m_floorData)
            {
                floor.m_mapRenderer.RenderMap();
            }

            MapEditorUIController.Instance.m_departmentRoomsDirty = false;
        }

        AllocStats.GetInstance().Print();
    }

    /// <summary>
    /// Looks for nurses left in a stretcher state without a stretcher. A nurse counts as fine when
    /// any character's StretcherComponent names that nurse as its moving character; otherwise she
    /// is set back to Idle and her stretcher objects are removed.
    /// </summary>
    public void ValidateStretcherNurses()
    {
        foreach (Department department in Hospital.Instance.m_departments)
        {
            // Runs for every department's nurse list and reads each nurse's BehaviorNurse state
            // twice per check.
            foreach (EntityIDPointer<Entity> entity in department.m_departmentPersistentData.m_nurses)
            {
                if (entity.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.OverridenMovingStretcher || entity.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.OverridenGoingToStretcher)
                {
                    bool foundOne = false;
                    foreach (Entity character in Hospital.Instance.m_characters)
                    {
                        if (character.GetComponent<StretcherComponent>() != null && character.GetComponent<StretcherComponent>().m_state.m_movingCharacter == entity.GetEntity())
                        {
                            foundOne = true;
                            break;
                        }
                    }
    
                    if (!foundOne)
                    {
                        entity.GetEntity().LogError("Nurse moving stretcher with no patient, reset!");
                        entity.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState = NurseState.Idle;
    
                        // Every floor is searched for a moving object whose User is the nurse. The
                        // break after the removal stops iterating that floor's m_movingObjects
                        // right after the composite is removed, so at most one object per floor is
                        // removed.
                        foreach (Floor floor in Hospital.Instance.m_floors)
                        {
                            foreach (TileObject tileObject in floor.m_movingObjects)
                            {
                                if (tileObject.User == entity.GetEntity())
                                {
                                    entity.GetEntity().LogError("Destroyed abandoned stretcher!");
                                    MapScriptInterface.Instance.RemoveMovingCompositeObject(tileObject.m_state.m_compositeParent.GetEntity());
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs CheckAnyRoleAssigned for every doctor, nurse and lab specialist in every department,
    /// once per game hour from Update.
    /// </summary>
    public void ValidateRoles()
    {
        foreach (Department department in Hospital.Instance.m_departments)
        {
            foreach (EntityIDPointer<Entity> entity in department.m_departmentPersistentData.m_doctors)
            {
                entity.GetEntity().GetComponent<EmployeeComponent>().CheckAnyRoleAssigned();
            }

            foreach (EntityIDPointer<Entity> entity in department.m_departmentPersistentData.m_nurses)
            {
                entity.GetEntity().GetComponent<EmployeeComponent>().CheckAnyRoleAssigned();
            }

            foreach (EntityIDPointer<Entity> entity in department.m_departmentPersistentData.m_labSpecialists)
            {
                entity.GetEntity().GetComponent<EmployeeComponent>().CheckAnyRoleAssigned();
            }
        }
    }

    /// <summary>
    /// Hourly pass in which each hospital floor deletes its broken objects.
    /// </summary>
    public void DeleteBrokenObjects()
    {
        foreach (Floor floor in Hospital.Instance.m_floors)
        {
            floor.DeleteBrokenObjects();
        }
    }

    /// <summary>
    /// Hourly pass that calls FindRoom(true) on every lab procedure so each one looks up its room
    /// again.
    /// </summary>
    public void FixLabProcedureRooms()
    {
        foreach (LabProcedure procedure in LabProcedureManager.Instance.m_labProcedures)
        {
            procedure.FindRoom(true);
        }
    }

    /// <summary>
    /// Only records the request. The next Update sees the level set and m_levelLoaded false, and
    /// calls LoadLevel.
    /// </summary>
    public void RequestLevelLoad(GameDBCampaignLevel level)
    {
        PlayerProfile.Instance.m_currentLevel = level;
        m_levelLoaded = false;
    }
    
    /// <summary>
    /// Chooses a single source in priority order: campaign level, then save, then scenario. The
    /// level stays in the profile after loading, while save and scenario are both cleared.
    /// m_levelLoaded is set whichever branch ran, including none.
    /// </summary>
    public void LoadLevel()
    {
        if (PlayerProfile.Instance.m_currentLevel != null)
        {
            InGameMenuController.Instance.m_activeDialogType = DialogType.LoadDevScenario;
            // Campaign maps load through the dev-scenario dialog type together with the level's
            // addon folder.
            InGameMenuController.Instance.Load(PlayerProfile.Instance.m_currentLevel.MapFile, PlayerProfile.Instance.m_currentLevel.AddonFolder);
            

            // Load lvl scripts
            if (!string.IsNullOrEmpty(PlayerProfile.Instance.m_currentLevel.LevelScript))
            {
                // A non-empty LevelScript is created as a global script and activated straight
                // after the map load call.
                GlobalScript globalScript = SolrelixEntityFactory.InstantiateGlobalScript(PlayerProfile.Instance.m_currentLevel.LevelScript, null);
                globalScript.Activate();
            }
        }
        else if (PlayerProfile.Instance.m_currentSave != null)
        {
            // Save files use the Load dialog type. Both pending names are cleared afterwards, so a
            // save and a scenario requested together load only the save.
            InGameMenuController.Instance.m_activeDialogType = DialogType.Load;
            InGameMenuController.Instance.Load(PlayerProfile.Instance.m_currentSave, "");
            PlayerProfile.Instance.m_currentSave = null;
            PlayerProfile.Instance.m_currentScenario = null;
        }
        else if (PlayerProfile.Instance.m_currentScenario != null)
        {
            InGameMenuController.Instance.m_activeDialogType = DialogType.LoadScenario;
            InGameMenuController.Instance.Load(PlayerProfile.Instance.m_currentScenario, "");
            PlayerProfile.Instance.m_currentSave = null;
            PlayerProfile.Instance.m_currentScenario = null;
        }

        m_levelLoaded = true;
    }

    /// <summary>
    /// Stops the three ambience loops, which CreateSounds made unless a load failed first.
    /// </summary>
    public void OnDestroy()
    {
        // The way to stop 2D sounds.
        m_ambienceSoundOutside?.Stop();
        // The way to stop 2D sounds.
        m_ambienceSoundRain?.Stop();
        // The way to stop 2D sounds.
        m_ambienceSoundInside?.Stop();
    }

    /// <summary>
    /// Advances the simulation and sets ambience volumes. A TimeMultiplier of -1 requests a single
    /// step: one update runs, then the multiplier is set to 0, pausing the game. Otherwise the
    /// simulation runs only when no dialog is open, and only outside building modes.
    /// </summary>
    private void MainUpdate(int updateCount)
    {
        float deltaTime = Math.Min(MAX_DELTA_TIME, Time.deltaTime);

        if (GameTimeController.Instance.TimeMultiplier == -1)
        {
            // The single step updates the hospital, day clock and notifications once with the
            // capped delta. Procedures, lab procedures, ambulances and scripts are not stepped
            // here.
            Hospital.Instance.Update(1, deltaTime);
            GameTimeController.Instance.TimeMultiplier = 0;

            DayTime.Instance.MultiUpdate(1, deltaTime);
            NotificationManager.GetInstance().Update(1, deltaTime);
        }
        else if (InGameMenuController.Instance.m_activeDialogType == DialogType.None)
        {
            if (ViewModeController.Instance.m_currentMode != ViewModes.BUILDING && 
                ViewModeController.Instance.m_currentMode != ViewModes.BUILDING_FLOORS)
            {
                // Full simulation step: hospital, procedures, lab procedures and ambulances each
                // receive updateCount as their number of sub-updates.
                Hospital.Instance.Update(updateCount, deltaTime);
                ProcedureManager.GetInstance().Update(updateCount);
                LabProcedureManager.Instance.UpdateLabProcedures(updateCount, deltaTime);
                AmbulanceManager.Instance.Update(updateCount, deltaTime);
                // At speed 20 or more, when no character was active this frame, the clock runs ten
                // times faster; for example speed 20 advances DayTime by 200 steps.
                if (updateCount >= 20 && !Hospital.Instance.m_currentHospitalStatus.m_hadAnyActiveCharactersThisFrame)
                {
                    DayTime.Instance.MultiUpdate(updateCount * 10, deltaTime);
                }
                else
                {
                    DayTime.Instance.MultiUpdate(updateCount, deltaTime);
                }

                NotificationManager.GetInstance().Update(updateCount, deltaTime);
            }
            else
            {
                // In building modes, time does not move: notifications and the current floor's
                // objects are updated with a count of 0, but they still get the frame delta.
                NotificationManager.GetInstance().Update(0, deltaTime);
                Hospital.Instance.GetCurrentFloor().UpdateObjects(0, deltaTime);
            }
                
            // Scripts receive the real update count in both the simulated and the building branch.
            GlobalScriptManager.GetInstance().Update(updateCount, deltaTime);
            
            // A count of 0, meaning paused, mutes all three loops. Rain otherwise follows
            // DayTime's rain opacity, so dry weather mutes it as well.
            m_ambienceSoundInside.m_gameStateVolumeMultiplier = updateCount > 0 ? 1.0f : 0.0f;
            m_ambienceSoundOutside.m_gameStateVolumeMultiplier = updateCount > 0 ? 1.0f : 0.0f;
            m_ambienceSoundRain.m_gameStateVolumeMultiplier = updateCount > 0 ? DayTime.Instance.GetRainOpacity() : 0.0f;
        }
        else
        {
            // An open dialog mutes all three ambience loops.
            m_ambienceSoundInside.m_gameStateVolumeMultiplier = 0.0f;
            m_ambienceSoundOutside.m_gameStateVolumeMultiplier = 0.0f;
            m_ambienceSoundRain.m_gameStateVolumeMultiplier = 0.0f;
        }

        // The sound engine is updated on every MainUpdate call, whichever branch ran.
        SoundEngine.Instance.Update();
    }

    /// <summary>
    /// Stores the mode and the selected database ID, which defaults to empty. Only the three
    /// object-placing modes refresh the object palette.
    /// </summary>
    public void SetState(MapEditorState state, string currentObjectDatabaseID = "")
    {
        m_mapEditorState = state;
        m_currentObjectDatabaseID = currentObjectDatabaseID;

        if (state == MapEditorState.PlacingObject ||
            state == MapEditorState.PlacingObjectToWall ||
            state == MapEditorState.PlacingPrefabObject)
        {
            MapEditorUIController.Instance.UpdateObjectPalette();
        }
    }

    /// <summary>
    /// Convenience overload for the floor tool. It turns both UI selection corners into map
    /// coordinates, resolves the floor type from the selected ID, and fills with force off and
    /// payment on.
    /// </summary>
    public void FillFloor()
    {
        Vector2i selectionStart = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionStart.m_x, MapEditorUIController.Instance.m_selectionStart.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionEnd.m_x, MapEditorUIController.Instance.m_selectionEnd.m_y);
        GameDBFloorType floorType = Database.Instance.GetEntry<GameDBFloorType>(m_currentObjectDatabaseID);

        FillFloor(selectionStart, selectionEnd, floorType);
    }

    /// <summary>
    /// Paints floor tiles over a rectangle on the current floor. The undo snapshot is opened before
    /// any change. A tile is painted only if it passes the placement rule below, and the count of
    /// painted tiles decides the price, the sound and whether the snapshot is kept.
    /// </summary>
    public void FillFloor(Vector2i selectionStart, Vector2i selectionEnd, GameDBFloorType floorType, bool force = false, bool pay = true)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();
        UndoManager.sm_Instance.CreateSnapshot();

        // Corners are ordered and clamped to the floor; for example start (5,-2) and end (2,120)
        // on a 100×100 floor become (2,0)–(5,99).
        Vector2i safeSelectionStart = new Vector2i(
            Math.Max(0, Math.Min(selectionStart.m_x, selectionEnd.m_x)),
            Math.Max(0, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
        Vector2i safeSelectionEnd = new Vector2i(
            Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), floor.Size.m_x - 1),
            Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), floor.Size.m_y - 1));
        int numberOfTiles = 0;
        int numberOfChanged = 0;
        bool registerUndo = true;

        for (int x = safeSelectionStart.m_x; x <= safeSelectionEnd.m_x; ++x)
        {
            for (int y = safeSelectionStart.m_y; y <= safeSelectionEnd.m_y; ++y)
            {
                // Because && binds tighter than ||, this reads as: on the last floor, any roof
                // tile passes; on lower floors, the type's Outdoors flag must match the tile and
                // then either force, an upper floor, or an unlocked ground tile that is not
                // parking (or a type allowed on parking) is required.
                if (((floor.m_floorIndex == Hospital.Instance.m_floors.Count - 1 && floor.IsRoof(new Vector2i(x, y)))
                        || (floor.m_floorIndex < Hospital.Instance.m_floors.Count - 1
                            && floorType.Outdoors == floor.IsOutdoors(new Vector2i(x, y))) 
                        && (force || floor.m_floorIndex != 0 
                            || (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED
                                && (!AmbulanceManager.Instance.IsParkingAt(new Vector2i(x, y), floor)
                                    || floorType.AllowedOnParking)))))
                {
                    // Sequential types step through texture variations. A tile changing type
                    // starts at variation 0 and is counted; repainting the same type advances its
                    // variation by one and wraps. With 3 variations, 2 becomes 0. A repaint is not
                    // counted as a change.
                    if (floorType.TextureVariationsSequential)
                    {
                        if (floor.m_mapPersistentData.m_tiles[x, y].FloorType != floorType)
                        {
                            // The per-type index in MapEditorUIController is overwritten for each
                            // tile and then copied into that tile, so after the fill it holds the
                            // last tile's variation.
                            MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType] = 0;
                            numberOfTiles++;
                            numberOfChanged++;
                        }
                        else
                        {
                            MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType] = floor.m_mapPersistentData.m_tiles[x, y].m_textureVariation;
                            MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType]++;

                            if (MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType] >= floorType.TextureVariations)
                            {
                                MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType] = 0;
                            }
                        }

                        floor.m_mapPersistentData.m_tiles[x, y].FloorType = floorType;
                        floor.m_mapPersistentData.m_tiles[x, y].Color = MapEditorUIController.Instance.m_materialColorFloors;
                        floor.m_mapPersistentData.m_tiles[x, y].m_textureVariation = MapEditorUIController.Instance.m_floorTypeVariationIndex[floorType];
                    }
                    else
                    {
                        // For other types, a type change costs money and counts as a change, while
                        // a colour-only change counts as a change without cost. Either way the
                        // tile goes through SetTile.
                        if (floor.m_mapPersistentData.m_tiles[x, y].FloorType != floorType)
                        {
                            numberOfTiles++;
                            numberOfChanged++;
                        }
                        else if (floor.m_mapPersistentData.m_tiles[x, y].Color != MapEditorUIController.Instance.m_materialColorFloors)
                        {
                            numberOfChanged++;
                        }

                        floor.SetTile(new Vector2i(x, y), floorType, MapEditorUIController.Instance.m_materialColorFloors);
                    }
                }

                // Every tile in the clamped range is cleaned through the script interface,
                // including tiles the rule above skipped.
                MapScriptInterface.Instance.CleanTile(new Vector2i(x, y), floor.m_floorIndex);
            }
        }

        // Dirty the tiles on the outside as well because it may have changed the edge or foundation graphics.
        for (int x = safeSelectionStart.m_x - 1; x <= safeSelectionEnd.m_x + 1; ++x)
        {
            for (int y = safeSelectionStart.m_y - 1; y <= safeSelectionEnd.m_y + 1; ++y)
            {
                // The widened loop reaches one tile past the clamped range, which can be -1 or the
                // floor size at a map edge; those coordinates go to DirtyTileSafe as they are.
                floor.DirtyTileSafe(new Vector2i(x, y));
            }
        }

        if (pay)
        {
            // Only tiles that changed type are billed; for example 6 new tiles of a type costing
            // 10 give 60. A cost of 0 marks the fill as a no-op for the undo and price display.
            int cost = numberOfTiles * floorType.Cost;

            if (cost == 0)
            {
                registerUndo = false;
            }

            // Spend is called even with a cost of 0.
            Hospital.Instance.Spend(cost, ExpenseCategory.BUILDING);

            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding && registerUndo)
            {
                NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(safeSelectionEnd.m_x, safeSelectionEnd.m_y), "$" + numberOfTiles * floorType.Cost, Color.white);
            }
        }

        // Textures and navigation are recomputed after all tiles are written, and the floor's
        // renderer is flagged so its mesh is rebuilt.
        floor.ComputeTileTextures();

        floor.UpdateStaticNavigationData();

        m_floorData[floor.m_floorIndex].m_mapRenderer.m_floorChanged = true;

        // The snapshot is committed when money was spent, when anything changed, or when pay is
        // false (registerUndo then stays true). Otherwise the forbidden sound plays and the opened
        // snapshot is not set.
        if (registerUndo || numberOfChanged > 0)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_FLOOR", 1.0f);

            UndoManager.sm_Instance.SetSnapshot();
        }
        else
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
        }
    }

    /// <summary>
    /// Price preview for the floor tool. It uses the selected floor type, takes corners already in
    /// map coordinates, and counts tiles whose type would change under its own copy of the
    /// placement rule. Here the ground-floor check excludes every parking tile and has no force
    /// option.
    /// </summary>
    public int GetFloorCost(Vector2i selectionStart, Vector2i selectionEnd)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();
        GameDBFloorType floorType = Database.Instance.GetEntry<GameDBFloorType>(m_currentObjectDatabaseID);

        Vector2i safeSelectionStart = new Vector2i(
            Math.Max(0, Math.Min(selectionStart.m_x, selectionEnd.m_x)),
            Math.Max(0, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
        Vector2i safeSelectionEnd = new Vector2i(
            Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), floor.Size.m_x - 1),
            Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), floor.Size.m_y - 1));
        int numberOfTiles = 0;

        for (int x = safeSelectionStart.m_x; x <= safeSelectionEnd.m_x; ++x)
        {
            for (int y = safeSelectionStart.m_y; y <= safeSelectionEnd.m_y; ++y)
            {
                if (((floor.m_floorIndex == Hospital.Instance.m_floors.Count - 1 && floor.IsRoof(new Vector2i(x, y)))
                        || (floor.m_floorIndex < Hospital.Instance.m_floors.Count - 1
                            && floorType.Outdoors == floor.IsOutdoors(new Vector2i(x, y))) && (floor.m_floorIndex != 0 || (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED && !AmbulanceManager.Instance.IsParkingAt(new Vector2i(x, y), floor)))))
                {
                    if (floor.m_mapPersistentData.m_tiles[x, y].FloorType != floorType)
                    {
                        numberOfTiles++;
                    }
                }
            }
        }

        // Result is the changed-tile count times the type's cost; 12 tiles at 5 give 60.
        return numberOfTiles * floorType.Cost;
    }

    /// <summary>
    /// Writes the selected access right into every tile of the rectangle except locked ground-floor
    /// tiles. It marks the affected room tiles dirty, then revalidates patient accessibility and
    /// rooms; no undo snapshot or cost is involved.
    /// </summary>
    public void FillAccessRights()
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();
        AccessRights accessRights = (AccessRights)m_currentEntityType;
        
        Vector2i selectionStart = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionStart.m_x, MapEditorUIController.Instance.m_selectionStart.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionEnd.m_x, MapEditorUIController.Instance.m_selectionEnd.m_y);

        // GetSafeRange already clamps to Size-2, so the second clamp below to Size-1 leaves the
        // range unchanged.
        Range2i safeSelection = GetSafeRange(selectionStart, selectionEnd);

        Vector2i safeSelectionStart = new Vector2i(
            Math.Max(0, Math.Min(safeSelection.m_start.m_x, safeSelection.m_end.m_x)),
            Math.Max(0, Math.Min(safeSelection.m_start.m_y, safeSelection.m_end.m_y)));
        Vector2i safeSelectionEnd = new Vector2i(
            Math.Min(Math.Max(safeSelection.m_start.m_x, safeSelection.m_end.m_x), floor.Size.m_x - 1),
            Math.Min(Math.Max(safeSelection.m_start.m_y, safeSelection.m_end.m_y), floor.Size.m_y - 1));

        for (int x = safeSelectionStart.m_x; x <= safeSelectionEnd.m_x; ++x)
        {
            for (int y = safeSelectionStart.m_y; y <= safeSelectionEnd.m_y; ++y)
            {
                if (floor.m_floorIndex != 0 || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED)
                {
                    floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x, y] = accessRights;

                    // Tiles outside any room have a null room tile; only tiles inside a room get
                    // their room marked dirty.
                    if (floor.m_roomTiles[x, y] != null)
                    {
                        floor.m_roomTiles[x, y].m_dirty = true;
                    }
                }
            }
        }

        floor.ValidateAccessibilityPatients();
        floor.ValidateRooms();

        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_ROOM", 1.0f);
    }

    /// <summary>
    /// Orders the corners and clamps them to 0..Size-2 on the current floor; a 96-wide floor caps
    /// the end at 94. Wall methods index end+1, which therefore stays within 0..Size-1.
    /// </summary>
    public Range2i GetSafeRange(Vector2i selectionStart, Vector2i selectionEnd)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();

        Vector2i safeSelectionStart = new Vector2i(
            Math.Max(0, Math.Min(selectionStart.m_x, selectionEnd.m_x)),
            Math.Max(0, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
        Vector2i safeSelectionEnd = new Vector2i(
            Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), floor.Size.m_x - 2),
            Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), floor.Size.m_y - 2));
        return new Range2i(safeSelectionStart, safeSelectionEnd);
    }

    /// <summary>
    /// Orders and clamps with a margin: the start is at least edge and the end at most Size-2-edge.
    /// With edge 1 on a 96-wide floor the range is 1..93.
    /// </summary>
    private static Range2i GetSafeRange(Floor floor, Vector2i selectionStart, Vector2i selectionEnd, int edge)
    {
        Vector2i safeSelectionStart = new Vector2i(
            Math.Max(edge, Math.Min(selectionStart.m_x, selectionEnd.m_x)),
            Math.Max(edge, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
        Vector2i safeSelectionEnd = new Vector2i(
            Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), floor.Size.m_x - 2 - edge),
            Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), floor.Size.m_y - 2 - edge));
        return new Range2i(safeSelectionStart, safeSelectionEnd);
    }

    /// <summary>
    /// Same ordering with a wider bound: start at least edge, end at most Size-edge. With edge 0 on
    /// a 96-wide floor the range is 0..96.
    /// </summary>
    private static Range2i GetSafeRangeFoundations(Floor floor, Vector2i selectionStart, Vector2i selectionEnd, int edge)
    {
        Vector2i safeSelectionStart = new Vector2i(
            Math.Max(edge, Math.Min(selectionStart.m_x, selectionEnd.m_x)),
            Math.Max(edge, Math.Min(selectionStart.m_y, selectionEnd.m_y)));
        Vector2i safeSelectionEnd = new Vector2i(
            Math.Min(Math.Max(selectionStart.m_x, selectionEnd.m_x), floor.Size.m_x - edge),
            Math.Min(Math.Max(selectionStart.m_y, selectionEnd.m_y), floor.Size.m_y - edge));
        return new Range2i(safeSelectionStart, safeSelectionEnd);
    }

    /// <summary>
    /// Draws or erases a wall outline around the selected rectangle. Each boundary wall has two
    /// faces; the face toward the selection gets the chosen type, and the outer face gets concrete
    /// only where no wall existed. When deleting, wallType and concrete are both null, so both
    /// faces are cleared.
    /// </summary>
    public void FillWalls()
    {
        GameDBWall wallType = null;
        GameDBWall concrete = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");
        Floor floor = Hospital.Instance.GetCurrentFloor();

        UndoManager.sm_Instance.CreateSnapshot();

        // KEYWORD_DELETE leaves wallType null and sets concrete to null; these two nulls switch
        // every step below into erase mode.
        if (m_currentObjectDatabaseID != MapEditorUIController.KEYWORD_DELETE)
        {
            wallType = Database.Instance.GetEntry<GameDBWall>(m_currentObjectDatabaseID);
        }
        else
        {
            concrete = null;
        }

        int numberOfTiles = 0;

        Vector2i selectionStart = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionStart.m_x, MapEditorUIController.Instance.m_selectionStart.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionEnd.m_x, MapEditorUIController.Instance.m_selectionEnd.m_y);

        Range2i safeSelection = GetSafeRange(selectionStart, selectionEnd);

        bool registerUndo = true;

        // On the roof, only erasing is possible; building there skips the loops, charges nothing
        // and ends with the forbidden sound.
        if (!floor.IsRoof() || wallType == null)
        {
            for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; ++x)
            {
                // Start-side tiles that are outdoors are skipped while concrete is set, that is
                // when building. In erase mode concrete is null, so outdoor tiles are cleared too.
                if (concrete != null && floor.IsOutdoors(new Vector2i(x, safeSelection.m_start.m_y)))
                {
                }
                else
                {
                    // The outer face is filled only when empty, which keeps an existing wall's
                    // outer look. In erase mode the condition is true and the face is set to null.
                    if (concrete == null || floor.m_mapPersistentData.m_tileWalls[x, safeSelection.m_start.m_y].m_wallSW == null)
                    {
                        floor.SetWallSW(new Vector2i(x, safeSelection.m_start.m_y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                    }

                    // A face counts toward the price only when its type actually changes, so
                    // redrawing an existing outline costs 0.
                    if (floor.m_mapPersistentData.m_tileWalls[x, safeSelection.m_start.m_y].m_wallSWOpposite != wallType)
                    {
                        numberOfTiles++;
                    }
                    floor.SetWallSWOpposite(new Vector2i(x, safeSelection.m_start.m_y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                    if(wallType != null && wallType.BothSidesSimilar)
                    {
                        floor.SetWallSW(new Vector2i(x, safeSelection.m_start.m_y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                    }
                }

                // Far-side walls are stored on the tile at end.y+1, so they belong to the row just
                // outside the selection; outdoor tiles are skipped only when building.
                if (wallType != null && floor.IsOutdoors(new Vector2i(x, safeSelection.m_end.m_y)))
                {
                }
                else
                {
                    if (concrete == null || floor.m_mapPersistentData.m_tileWalls[x, safeSelection.m_end.m_y + 1].m_wallSW == null)
                    {
                        floor.SetWallSWOpposite(new Vector2i(x, safeSelection.m_end.m_y + 1), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                    }

                    if (floor.m_mapPersistentData.m_tileWalls[x, safeSelection.m_end.m_y + 1].m_wallSW != wallType)
                    {
                        numberOfTiles++;
                    }
                    floor.SetWallSW(new Vector2i(x, safeSelection.m_end.m_y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                    if(wallType != null && wallType.BothSidesSimilar)
                    {
                        floor.SetWallSWOpposite(new Vector2i(x, safeSelection.m_end.m_y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                    }
                }
            }

            // Same pattern along x: start-column walls are SE faces of start.x, and far-side walls
            // are SE faces of the tile at end.x+1.
            for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; ++y)
            {
                if (concrete != null && floor.IsOutdoors(new Vector2i(safeSelection.m_start.m_x, y)))
                {
                }
                else
                {
                    if (concrete == null || floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x, y].m_wallSE == null)
                    {
                        floor.SetWallSE(new Vector2i(safeSelection.m_start.m_x, y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                    }

                    if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x, y].m_wallSEOpposite != wallType)
                    {
                        numberOfTiles++;
                    }
                    floor.SetWallSEOpposite(new Vector2i(safeSelection.m_start.m_x, y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                    if (wallType != null && wallType.BothSidesSimilar)
                    {
                        floor.SetWallSE(new Vector2i(safeSelection.m_start.m_x, y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                    }
                }

                if (wallType != null && floor.IsOutdoors(new Vector2i(safeSelection.m_end.m_x, y)))
                {
                }
                else
                {
                    if (concrete == null || floor.m_mapPersistentData.m_tileWalls[safeSelection.m_end.m_x + 1, y].m_wallSE == null)
                    {
                        floor.SetWallSEOpposite(new Vector2i(safeSelection.m_end.m_x + 1, y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                    }

                    if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_end.m_x + 1, y].m_wallSE != wallType)
                    {
                        numberOfTiles++;
                    }
                    floor.SetWallSE(new Vector2i(safeSelection.m_end.m_x + 1, y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                    if (wallType != null && wallType.BothSidesSimilar)
                    {
                        floor.SetWallSEOpposite(new Vector2i(safeSelection.m_end.m_x + 1, y), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                    }
                }
            }
        }

        // Erasing also dirties all objects, since things hanging on removed walls must redraw.
        // Building charges the changed faces, for example 12 faces at 20 for 240, and records them
        // in the wall statistic.
        floor.DirtyAllWalls();

        if (wallType == null)
        {
            floor.DirtyAllObjects();
        }
        else
        {
            int cost = numberOfTiles * wallType.Cost;

            if (cost == 0)
            {
                registerUndo = false;
            }

            Hospital.Instance.Spend(cost, ExpenseCategory.BUILDING);
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_WALLS", numberOfTiles);

            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding && registerUndo)
            {
                NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(safeSelection.m_end.m_x, safeSelection.m_end.m_y), "$" + numberOfTiles * wallType.Cost, Color.white);
            }
        }

        // Navigation is rebuilt before accessibility, rooms and departments are revalidated, and
        // room textures are computed last.
        floor.UpdateStaticNavigationData();

        floor.ValidateAccessibility();
        floor.ValidateAccessibilityPatients();
        floor.ValidateRooms();
        Hospital.Instance.ValidateDepartments();

        floor.ComputeRoomTextures();

        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_WALLS_BUILT });

        // Erase mode keeps registerUndo true, so deleting always commits the snapshot. Building
        // commits only when the cost was above 0.
        if (registerUndo)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1.0f);
            UndoManager.sm_Instance.SetSnapshot();
        }
        else
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
        }
    }

    /// <summary>
    /// Price preview for FillWalls on a rectangle already in map coordinates. It counts the inner
    /// faces that differ from the selected wall type and assumes the selected ID names a wall.
    /// </summary>
    public int GetFillWallsPrice(Range2i safeSelection)
    {
        GameDBWall wallType = null;
        GameDBWall concrete = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");
        Floor floor = Hospital.Instance.GetCurrentFloor();

        wallType = Database.Instance.GetEntry<GameDBWall>(m_currentObjectDatabaseID);

        int numberOfTiles = 0;

        for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; ++x)
        {
            if (concrete != null && floor.IsOutdoors(new Vector2i(x, safeSelection.m_start.m_y)))
            {
            }
            else
            {
                if (floor.m_mapPersistentData.m_tileWalls[x, safeSelection.m_start.m_y].m_wallSWOpposite != wallType)
                {
                    numberOfTiles++;
                }
            }

            // Far-side faces are counted only for indoor tiles, matching FillWalls in build mode.
            if (!floor.IsOutdoors(new Vector2i(x, safeSelection.m_end.m_y)))
            {
                if (floor.m_mapPersistentData.m_tileWalls[x, safeSelection.m_end.m_y + 1].m_wallSW != wallType)
                {
                    numberOfTiles++;
                }
            }
        }

        for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; ++y)
        {
            if (concrete != null && floor.IsOutdoors(new Vector2i(safeSelection.m_start.m_x, y)))
            {
            }
            else
            {
                if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x, y].m_wallSEOpposite != wallType)
                {
                    numberOfTiles++;
                }
            }

            if (!floor.IsOutdoors(new Vector2i(safeSelection.m_end.m_x, y)))
            {
                if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_end.m_x + 1, y].m_wallSE != wallType)
                {
                    numberOfTiles++;
                }
            }
        }

        return numberOfTiles * wallType.Cost;
    }

    /// <summary>
    /// Draws or erases one straight wall line between two wall-grid points. A vertical line (same
    /// x) sets SE walls at x+1, and a horizontal line (same y) sets SW walls at y+1. A diagonal
    /// drag changes nothing and ends with the forbidden sound.
    /// </summary>
    public void AddWalls()
    {
        GameDBWall wallType = null;
        Floor floor = Hospital.Instance.GetCurrentFloor();

        UndoManager.sm_Instance.CreateSnapshot();

        GameDBWall concrete = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");

        if (m_currentObjectDatabaseID != MapEditorUIController.KEYWORD_DELETE)
        {
            wallType = Database.Instance.GetEntry<GameDBWall>(m_currentObjectDatabaseID);
        }

        // Wall positions use the wall-grid rotation rather than the tile rotation used for floors.
        Vector2i selectionStart = IsometricCameraUtils.GetRotatedWallPosition(MapEditorUIController.Instance.m_selectionStart.m_x, MapEditorUIController.Instance.m_selectionStart.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedWallPosition(MapEditorUIController.Instance.m_selectionEnd.m_x, MapEditorUIController.Instance.m_selectionEnd.m_y);

        Range2i safeSelection = GetSafeRange(selectionStart, selectionEnd);

        int numberOfTiles = 0;
        bool registerUndo = true;
        // Set when an existing wall of the same type only changes colour; this keeps the snapshot
        // even though nothing is charged.
        bool numberOfChanged = false;

        if (!floor.IsRoof() || wallType == null)
        {
            if (safeSelection.m_start.m_x == safeSelection.m_end.m_x)
            {
                // The loop runs from start.y to end.y-1, so a single-point drag draws nothing; for
                // y = 3 the segment lies between tiles (x,4) and (x+1,4).
                for (int y = safeSelection.m_start.m_y; y < safeSelection.m_end.m_y; ++y)
                {
                    // A segment is drawn when at least one of its two neighbouring tiles is
                    // indoors; when erasing, it is always processed.
                    if (!floor.IsOutdoors(new Vector2i(safeSelection.m_start.m_x + 1, y + 1))
                         || (!floor.IsOutdoors(new Vector2i(safeSelection.m_start.m_x, y + 1)) || wallType == null))
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x + 1, y + 1].m_wallSE != wallType)
                        {
                            numberOfTiles++;
                        }
                        else if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x + 1, y + 1].m_wallSE != null)
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x + 1, y + 1].m_wallColorSE != MapEditorUIController.Instance.m_materialColorWalls)
                            {
                                numberOfChanged = true;
                            }
                        }

                        // The face that receives the chosen type depends on the camera rotation.
                        // For NW and NE views it is the SE face, with the opposite face getting
                        // concrete only if no wall was there. Other views swap the two. Erasing
                        // clears both faces.
                        if (Hospital.Instance.m_state.m_rotation == Direction.NW || Hospital.Instance.m_state.m_rotation == Direction.NE)
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x + 1, y + 1].m_wallSE == null)
                            {
                                floor.SetWallSEOpposite(new Vector2i(safeSelection.m_start.m_x + 1, y + 1), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                            floor.SetWallSE(new Vector2i(safeSelection.m_start.m_x + 1, y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                            if (wallType == null)
                            {
                                floor.SetWallSEOpposite(new Vector2i(safeSelection.m_start.m_x + 1, y + 1), null, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                            else if(wallType.BothSidesSimilar)
                            {
                                floor.SetWallSEOpposite(new Vector2i(safeSelection.m_start.m_x + 1, y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                        }
                        else
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x + 1, y + 1].m_wallSE == null)
                            {
                                floor.SetWallSE(new Vector2i(safeSelection.m_start.m_x + 1, y + 1), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                            floor.SetWallSEOpposite(new Vector2i(safeSelection.m_start.m_x + 1, y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                            if (wallType == null)
                            {
                                floor.SetWallSE(new Vector2i(safeSelection.m_start.m_x + 1, y + 1), null, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                            else if (wallType.BothSidesSimilar)
                            {
                                floor.SetWallSE(new Vector2i(safeSelection.m_start.m_x + 1, y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                        }
                    }
                }

                // Objects on both sides of the new vertical line are rechecked against their
                // rooms.
                for (int y = safeSelection.m_start.m_y; y < safeSelection.m_end.m_y; ++y)
                {
                    floor.ValidateObjectsInARoom(new Vector2i(safeSelection.m_start.m_x + 1, y + 1));
                    floor.ValidateObjectsInARoom(new Vector2i(safeSelection.m_start.m_x, y + 1));
                }
            }
            else if (safeSelection.m_start.m_y == safeSelection.m_end.m_y)
            {
                for (int x = safeSelection.m_start.m_x; x < safeSelection.m_end.m_x; ++x)
                {
                    if (!floor.IsOutdoors(new Vector2i(x + 1, safeSelection.m_start.m_y + 1))
                         || (!floor.IsOutdoors(new Vector2i(x + 1, safeSelection.m_start.m_y)) || wallType == null))
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[x + 1, safeSelection.m_start.m_y + 1].m_wallSW != wallType)
                        {
                            numberOfTiles++;
                        }
                        else if (floor.m_mapPersistentData.m_tileWalls[x + 1, safeSelection.m_start.m_y + 1].m_wallSW != null)
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[x + 1, safeSelection.m_start.m_y + 1].m_wallColorSW != MapEditorUIController.Instance.m_materialColorWalls)
                            {
                                numberOfChanged = true;
                            }
                        }

                        // For horizontal lines, the NW and SW views put the chosen type on the SW
                        // face; the other views put it on the opposite face.
                        if (Hospital.Instance.m_state.m_rotation == Direction.NW || Hospital.Instance.m_state.m_rotation == Direction.SW)
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[x + 1, safeSelection.m_start.m_y + 1].m_wallSW == null)
                            {
                                floor.SetWallSWOpposite(new Vector2i(x + 1, safeSelection.m_start.m_y + 1), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                            floor.SetWallSW(new Vector2i(x + 1, safeSelection.m_start.m_y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                            if (wallType == null)
                            {
                                floor.SetWallSWOpposite(new Vector2i(x + 1, safeSelection.m_start.m_y + 1), null, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                            else if(wallType.BothSidesSimilar)
                            {
                                floor.SetWallSWOpposite(new Vector2i(x + 1, safeSelection.m_start.m_y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                        }
                        else
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[x + 1, safeSelection.m_start.m_y + 1].m_wallSW == null)
                            {
                                floor.SetWallSW(new Vector2i(x + 1, safeSelection.m_start.m_y + 1), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                            floor.SetWallSWOpposite(new Vector2i(x + 1, safeSelection.m_start.m_y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                            if (wallType == null)
                            {
                                floor.SetWallSW(new Vector2i(x + 1, safeSelection.m_start.m_y + 1), null, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                            else if (wallType.BothSidesSimilar)
                            {
                                floor.SetWallSW(new Vector2i(x + 1, safeSelection.m_start.m_y + 1), wallType, MapEditorUIController.Instance.m_materialColorWalls);
                            }
                        }
                    }
                }
            }

            // This pass sits outside both branches, but it runs from start.x to end.x-1, so for a
            // vertical line it has no iterations and only horizontal lines are rechecked here.
            for (int x = safeSelection.m_start.m_x; x < safeSelection.m_end.m_x; ++x)
            {
                floor.ValidateObjectsInARoom(new Vector2i(x + 1, safeSelection.m_start.m_y));
                floor.ValidateObjectsInARoom(new Vector2i(x + 1, safeSelection.m_start.m_y + 1));
            }

            // Only building charges money; each changed segment costs the type's price, for
            // example 4 segments at 15 for 60. A cost of 0 clears registerUndo.
            if (wallType != null)
            {
                int cost = numberOfTiles * wallType.Cost;

                if (cost == 0)
                {
                    registerUndo = false;
                }

                Hospital.Instance.Spend(cost, ExpenseCategory.BUILDING);

                if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding && registerUndo)
                {
                    NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(safeSelection.m_end.m_x, safeSelection.m_end.m_y), "$" + numberOfTiles * wallType.Cost, Color.white);
                }
                PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_WALLS", numberOfTiles);
            }
        }

        floor.DirtyAllWalls();

        if (wallType == null)
        {
            floor.DirtyAllObjects();
        }

        floor.UpdateStaticNavigationData();

        floor.ComputeRoomTextures();

        floor.ValidateAccessibility();
        floor.ValidateAccessibilityPatients();
        floor.ValidateRooms();
        Hospital.Instance.ValidateDepartments();

        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_WALLS_BUILT });

        // The snapshot is kept when something was charged or recoloured and the edit was not a
        // build on the roof. Erasing keeps registerUndo true, so it commits as well.
        if ((registerUndo || numberOfChanged) && (!floor.IsRoof() || wallType == null))
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1.0f);

            UndoManager.sm_Instance.SetSnapshot();
        }
        else
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
        }
    }

    /// <summary>
    /// Price preview for AddWalls. It mirrors AddWalls' line rules with the selected wall type and
    /// returns 0 for a diagonal selection; a single-point selection takes the vertical branch and
    /// prices 0 segments.
    /// </summary>
    public int GetAddWallsPrice(Range2i safeSelection)
    {
        GameDBWall wallType = Database.Instance.GetEntry<GameDBWall>(m_currentObjectDatabaseID);
        Floor floor = Hospital.Instance.GetCurrentFloor();

        int numberOfTiles = 0;

        if (safeSelection.m_start.m_x == safeSelection.m_end.m_x)
        {
            for (int y = safeSelection.m_start.m_y; y < safeSelection.m_end.m_y; ++y)
            {
                if (!floor.IsOutdoors(new Vector2i(safeSelection.m_start.m_x + 1, y + 1))
                     || !floor.IsOutdoors(new Vector2i(safeSelection.m_start.m_x, y + 1)))
                {
                    if (floor.m_mapPersistentData.m_tileWalls[safeSelection.m_start.m_x + 1, y + 1].m_wallSE != wallType)
                    {
                        numberOfTiles++;
                    }
                }
            }

            return numberOfTiles * wallType.Cost;
        }
        else if (safeSelection.m_start.m_y == safeSelection.m_end.m_y)
        {
            for (int x = safeSelection.m_start.m_x; x < safeSelection.m_end.m_x; ++x)
            {
                if (!floor.IsOutdoors(new Vector2i(x + 1, safeSelection.m_start.m_y + 1))
                     || !floor.IsOutdoors(new Vector2i(x + 1, safeSelection.m_start.m_y)))
                {
                    if (floor.m_mapPersistentData.m_tileWalls[x + 1, safeSelection.m_start.m_y + 1].m_wallSW != wallType)
                    {
                        numberOfTiles++;
                    }
                }
            }

            return numberOfTiles * wallType.Cost;
        }

        return 0;
    }

    /// <summary>
    /// Lays foundations on a rectangle. Each non-foundation tile that may be built becomes a
    /// construction tile and loses its objects. On the ground floor a brick border is added, and
    /// concrete walls are added if the setting allows. fromPrefab leaves the undo snapshot opening
    /// and the post-edit refresh to the caller.
    /// </summary>
    public void FillFoundations(Floor floor, Vector2i start, Vector2i end, bool disableWalls = false, bool fromPrefab = false)
    {
        if (!fromPrefab)
        {
            UndoManager.sm_Instance.CreateSnapshot();
        }

        Vector2i selectionStart = IsometricCameraUtils.GetRotatedPosition(start.m_x, start.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedPosition(end.m_x, end.m_y);

        // A margin of 1 keeps the range within 1..Size-3, so the edge pass can look one tile
        // further out in each direction.
        Range2i safeSelection = GetSafeRange(floor, selectionStart, selectionEnd, 1);

        GameDBFloorType constructionFloor = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONSTRUCTION");
        GameDBFloorType concreteBrickFloor = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK");

        int cost = 0;
        int numberOfEdgeTiles = 0;

        if (!floor.IsRoof())
        {
            for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; ++x)
            {
                for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; ++y)
                {
                    // Tiles that already hold foundation are skipped and not charged again.
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.FLOOR)
                    {
                        if (floor.m_floorIndex != 0 || (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED && !AmbulanceManager.Instance.IsParkingAt(new Vector2i(x, y), floor)))
                        {
                            floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] = (byte)FoundationType.FLOOR;

                            // Only tiles not already of the construction type are counted; each
                            // counted tile later costs 50.
                            if (floor.m_mapPersistentData.m_tiles[x, y].FloorType != constructionFloor)
                            {
                                cost++;
                            }

                            // The construction tile is written with black colour, and the tile's
                            // objects are removed without a refund.
                            floor.SetTile(new Vector2i(x, y), constructionFloor, Color.black);

                            floor.RemoveAllObjects(new Vector2i(x, y), false);
                        }
                    }

                    MapScriptInterface.Instance.CleanTile(new Vector2i(x, y), floor.m_floorIndex);
                }
            }

            //only add the special edge tiles on the ground floor!
            if (floor.m_floorIndex == 0)
            {
                // AddFoundationEdge returns how many tiles it newly turned into brick, and these
                // are billed at the brick type's cost.
                numberOfEdgeTiles += AddFoundationEdge(floor, concreteBrickFloor, safeSelection);
            }

            if (SettingsManager.Instance.m_gameSettings.m_autoFoundationWalls.m_value && floor != Hospital.Instance.GetRoof() && !disableWalls)
            {
                // The wall range ends two tiles past the selection because AddFoundationWalls
                // stops before its end; walls can then reach the tile just outside the foundation.
                AddFoundationWalls(safeSelection.m_start, safeSelection.m_end + new Vector2i(2, 2));
            }
        }

        // Example: 4 new tiles and 8 new edge tiles with a brick cost of 5 give 4×50 + 8×5 = 240.
        int totalCost = cost * 50 + numberOfEdgeTiles * concreteBrickFloor.Cost;
        Hospital.Instance.Spend(totalCost, ExpenseCategory.BUILDING);

        // The floating price appears only when new foundation tiles were laid and the call is not
        // part of a prefab.
        if (cost > 0 && !fromPrefab && !Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
        {
            NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(safeSelection.m_end.m_x, safeSelection.m_end.m_y), "$" + totalCost, Color.white);
        }

        if (!fromPrefab)
        {
            UpdatePostFoundations(floor);
        }

        // The snapshot is set whenever tiles were laid, even for prefabs. The forbidden sound
        // plays only for a direct call that laid nothing.
        if (cost > 0)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1.0f);

            UndoManager.sm_Instance.SetSnapshot();
        }
        else if (!fromPrefab)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
        }
    }

    /// <summary>
    /// Price preview for FillFoundations. It uses a margin of 2, which gives a range of 2..Size-4,
    /// counts the same per-tile cost of 50 and prices the ground-floor border through
    /// CountFoundationEdge.
    /// </summary>
    public int GetFoundationsCost(Vector2i start, Vector2i end)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();

        Vector2i selectionStart = IsometricCameraUtils.GetRotatedPosition(start.m_x, start.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedPosition(end.m_x, end.m_y);

        Range2i safeSelection = GetSafeRange(floor, selectionStart, selectionEnd, 2);

        GameDBFloorType constructionFloor = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONSTRUCTION");
        GameDBFloorType concreteBrickFloor = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK");

        int cost = 0;
        int numberOfEdgeTiles = 0;

        if (!floor.IsRoof())
        {
            for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; ++x)
            {
                for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; ++y)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.FLOOR)
                    {
                        if (floor.m_floorIndex != 0 || (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED && !AmbulanceManager.Instance.IsParkingAt(new Vector2i(x, y), floor)))
                        {
                            if (floor.m_mapPersistentData.m_tiles[x, y].FloorType != constructionFloor)
                            {
                                cost++;
                            }
                        }
                    }
                }
            }

            //only add the special edge tiles on the ground floor!
            if (floor.m_floorIndex == 0)
            {
                numberOfEdgeTiles += CountFoundationEdge(floor, concreteBrickFloor, safeSelection);
            }
        }

        return cost * 50 + numberOfEdgeTiles * concreteBrickFloor.Cost;
    }

    /// <summary>
    /// Refreshes a floor after foundation changes: walls, room and tile textures, navigation and
    /// validation, then a global event and the renderer flag. Finally the floors above are rebuilt
    /// from the edited one.
    /// </summary>
    public void UpdatePostFoundations(Floor floor)
    {
        floor.DirtyAllWalls();

        floor.ComputeRoomTextures();

        floor.ComputeTileTextures();

        floor.UpdateStaticNavigationData();
        floor.ValidateAccessibility();
        floor.ValidateAccessibilityPatients();
        floor.ValidateRooms();

        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_FOUNDATIONS_BUILT });

        m_floorData[floor.m_floorIndex].m_mapRenderer.m_floorChanged = true;

        // The roof is rebuilt only when the edited floor sits directly under it, at index Count-2.
        if (floor.m_floorIndex == Hospital.Instance.m_floors.Count - 2)
        {
            Floor roof = Hospital.Instance.GetRoof();
            roof.UpdateRoofOnTopOf(floor);
        }

        // Floors above are rebuilt upward, each from the one below, so a change spreads through
        // the stack. With floors 0–3 and the roof at 4, editing floor 1 rebuilds floor 2 from 1,
        // then floor 3 from 2.
        for (int i = floor.m_floorIndex + 1; i < Hospital.Instance.m_floors.Count - 1; ++i)
        {
            Hospital.Instance.m_floors[i].UpdateFloorOnTopOf(Hospital.Instance.m_floors[i - 1]);
        }
    }

    /// <summary>
    /// Marks a rectangle as LOCKED or EMPTY, overwriting whatever foundation state was there,
    /// including FLOOR. It refreshes navigation and accessibility but takes no undo snapshot and
    /// does not touch tiles or walls.
    /// </summary>
    public void SetAreaLocked(Vector2i start, Vector2i end, bool locked)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();

        // Margin 0 with the foundation bound gives a range of 0..Size on each axis.
        Range2i safeSelection = GetSafeRangeFoundations(floor, start, end, 0);

        for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; ++x)
        {
            for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; ++y)
            {
                floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] = locked ? (byte)FoundationType.LOCKED : (byte)FoundationType.EMPTY;
            }
        }

        floor.UpdateStaticNavigationData();
        floor.ValidateAccessibility();
        floor.ValidateAccessibilityPatients();

        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1.0f);

        m_floorData[floor.m_floorIndex].m_mapRenderer.m_floorChanged = true;
    }

    /// <summary>
    /// Encloses foundation tiles with concrete walls. For each FLOOR tile in the half-open range
    /// [start, end), a wall is placed on each side that faces an EMPTY, PATCH or LOCKED tile,
    /// unless a wall is already there. Both faces get concrete, and each new wall is counted.
    /// </summary>
    public void AddFoundationWalls(Vector2i start, Vector2i end)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();
        GameDBWall concrete = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");

        UndoManager.sm_Instance.CreateSnapshot();

        int numberOfTiles = 0;

        for (int x = start.m_x; x < end.m_x; ++x)
        {
            for (int y = start.m_y; y < end.m_y; ++y)
            {
                // Walls are stored on the tile that follows them: the wall between x and x+1 is
                // the SE wall of x+1, and the wall between x-1 and x is the SE wall of x. Since
                // x-1 and x+1 are read, start must be at least 1 and end at most Size-1.
                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.FLOOR)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + 1, y] == (byte)FoundationType.EMPTY
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + 1, y] == (byte)FoundationType.PATCH
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + 1, y] == (byte)FoundationType.LOCKED)
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[x + 1, y].m_wallSE == null)
                        {
                            floor.SetWallSE(new Vector2i(x + 1, y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            floor.SetWallSEOpposite(new Vector2i(x + 1, y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            numberOfTiles++;
                        }
                    }
                }

                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.FLOOR)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x - 1, y] == (byte)FoundationType.EMPTY
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x - 1, y] == (byte)FoundationType.PATCH
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x - 1, y] == (byte)FoundationType.LOCKED)
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[x, y].m_wallSE == null)
                        {
                            floor.SetWallSE(new Vector2i(x, y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            floor.SetWallSEOpposite(new Vector2i(x, y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            numberOfTiles++;
                        }
                    }
                }

                // Along y the same rule holds with SW walls: the wall between y and y+1 is stored
                // on (x,y+1), and the wall between y-1 and y on (x,y).
                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.FLOOR)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y + 1] == (byte)FoundationType.EMPTY
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y + 1] == (byte)FoundationType.PATCH
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y + 1] == (byte)FoundationType.LOCKED)
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[x, y + 1].m_wallSW == null)
                        {
                            floor.SetWallSW(new Vector2i(x, y + 1), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            floor.SetWallSWOpposite(new Vector2i(x, y + 1), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            numberOfTiles++;
                        }
                    }
                }

                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.FLOOR)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y - 1] == (byte)FoundationType.EMPTY
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y - 1] == (byte)FoundationType.PATCH
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y - 1] == (byte)FoundationType.LOCKED)
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[x, y].m_wallSW == null)
                        {
                            floor.SetWallSW(new Vector2i(x, y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            floor.SetWallSWOpposite(new Vector2i(x, y), concrete, MapEditorUIController.Instance.m_materialColorWalls);
                            numberOfTiles++;
                        }
                    }
                }
            }
        }

        // This method opens its own snapshot and commits it only when it added a wall. Cost and
        // the wall statistic follow the count, for example 10 walls at 12 for 120.
        if (numberOfTiles > 0)
        {
            UndoManager.sm_Instance.SetSnapshot();
        }

        Hospital.Instance.Spend(numberOfTiles * concrete.Cost, ExpenseCategory.BUILDING);
        PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_WALLS", numberOfTiles);

        // The floating price is shown even when the count is 0, as long as building is not free.
        if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
        {
            NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(end.m_x, end.m_y), "$" + numberOfTiles * concrete.Cost, Color.white);
        }

        floor.ValidateAccessibility();
        floor.ValidateAccessibilityPatients();
        floor.UpdateStaticNavigationData();
        floor.ValidateRooms();
        Hospital.Instance.ValidateDepartments();
    }

    /// <summary>
    /// Removes walls between two tiles that are both EMPTY or PATCH, over the half-open range
    /// within 1..Size-3. Walls next to LOCKED or FLOOR tiles stay. Nothing is charged and no
    /// snapshot is taken.
    /// </summary>
    public void RemoveFoundationWalls(Vector2i start, Vector2i end)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();

        Range2i safeSelection = GetSafeRange(floor, start, end, 1);

        for (int x = safeSelection.m_start.m_x; x < safeSelection.m_end.m_x; ++x)
        {
            for (int y = safeSelection.m_start.m_y; y < safeSelection.m_end.m_y; ++y)
            {
                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.EMPTY
                    || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.PATCH)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + 1, y] == (byte)FoundationType.EMPTY
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + 1, y] == (byte)FoundationType.PATCH)
                    {
                        floor.SetWallSE(new Vector2i(x + 1, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                        floor.SetWallSEOpposite(new Vector2i(x + 1, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                    }
                }

                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.EMPTY
                    || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.PATCH)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x - 1, y] == (byte)FoundationType.EMPTY
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x - 1, y] == (byte)FoundationType.PATCH)
                    {
                        floor.SetWallSE(new Vector2i(x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                        floor.SetWallSEOpposite(new Vector2i(x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                    }
                }

                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.EMPTY
                    || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.PATCH)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y + 1] == (byte)FoundationType.EMPTY
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y + 1] == (byte)FoundationType.PATCH)
                    {
                        floor.SetWallSW(new Vector2i(x, y + 1), null, MapEditorUIController.Instance.m_materialColorWalls);
                        floor.SetWallSWOpposite(new Vector2i(x, y + 1), null, MapEditorUIController.Instance.m_materialColorWalls);
                    }
                }

                if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.EMPTY
                    || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == (byte)FoundationType.PATCH)
                {
                    if (floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y - 1] == (byte)FoundationType.EMPTY
                        || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y - 1] == (byte)FoundationType.PATCH)
                    {
                        floor.SetWallSW(new Vector2i(x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                        floor.SetWallSWOpposite(new Vector2i(x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                    }
                }
            }
        }

        floor.UpdateStaticNavigationData();

        floor.ValidateAccessibility();
        floor.ValidateAccessibilityPatients();

        floor.ValidateRooms();
        Hospital.Instance.ValidateDepartments();
    }

    /// <summary>
    /// Turns outdoor tiles around a foundation into the edge floor type. It scans the selection
    /// grown by one tile on each side; interior FLOOR tiles fail the neighbour test, so only the
    /// surrounding ring changes. The return value counts tiles whose type changed.
    /// </summary>
    public static int AddFoundationEdge(Floor floor, GameDBFloorType floorTypeEdge, Range2i safeSelection)
    {
        int cost = 0;

        for (int x = safeSelection.m_start.m_x - 1; x <= safeSelection.m_end.m_x + 1; ++x)
        {
            for (int y = safeSelection.m_start.m_y - 1; y <= safeSelection.m_end.m_y + 1; ++y)
            {
                // A tile qualifies when it touches foundation (including diagonally), has an
                // outdoor floor type, and is not locked, already patched or a parking spot.
                if (IsNeighbouringFoundations(floor.m_mapPersistentData.m_foundationsLayer.m_foundations, new Vector2i(x, y), floor)
                    && floor.m_mapPersistentData.m_tiles[x, y].FloorType.Outdoors
                    && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED
                    && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.PATCH
                    && !AmbulanceManager.Instance.IsParkingAt(new Vector2i(x, y), floor))
                {
                    if (floor.m_floorIndex == 0)
                    {
                        // On the ground floor the tile becomes PATCH, so later calls skip it and
                        // it is never billed twice.
                        floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] = (byte)FoundationType.PATCH;
                    }

                    if (floor.m_mapPersistentData.m_tiles[x, y].FloorType != floorTypeEdge)
                    {
                        cost++;
                    }

                    floor.SetTile(new Vector2i(x, y), floorTypeEdge, Color.black);

                    floor.RemoveAllObjects(new Vector2i(x, y), false);
                }
            }
        }

        return cost;
    }

    /// <summary>
    /// Price preview for the foundation edge. It counts only the one-tile ring around the
    /// selection, without the neighbour test; a 2×2 selection has a 4×4 ring area, so 16-4 = 12
    /// ring tiles are checked.
    /// </summary>
    public static int CountFoundationEdge(Floor floor, GameDBFloorType floorTypeEdge, Range2i safeSelection)
    {
        int cost = 0;

        for (int x = safeSelection.m_start.m_x - 1; x <= safeSelection.m_end.m_x + 1; ++x)
        {
            for (int y = safeSelection.m_start.m_y - 1; y <= safeSelection.m_end.m_y + 1; ++y)
            {
                // Interior tiles are excluded here by position, while AddFoundationEdge excludes
                // them through its neighbour test.
                if (x == safeSelection.m_start.m_x - 1 || x == safeSelection.m_end.m_x + 1 || y == safeSelection.m_start.m_y -1 || y == safeSelection.m_end.m_y + 1)
                {
                    if (floor.m_mapPersistentData.m_tiles[x, y].FloorType.Outdoors
                        && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED
                        && floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.PATCH
                        && floor.m_mapPersistentData.m_tiles[x, y].FloorType != floorTypeEdge)
                    {
                        cost++;
                    }
                }
            }
        }

        return cost;
    }

    private bool IsWallEdgeWallSW(Floor floor, Vector2i position)
    {
        if (floor.IsOutdoors(new Vector2i(position.m_x, position.m_y - 1)) && !floor.IsOutdoors(new Vector2i(position.m_x, position.m_y)))
            return true;

        if (floor.IsOutdoors(new Vector2i(position.m_x, position.m_y)) && !floor.IsOutdoors(new Vector2i(position.m_x, position.m_y - 1)))
            return true;

        return false;
    }

    private bool IsWallEdgeWallSE(Floor floor, Vector2i position)
    {
        if (floor.IsOutdoors(new Vector2i(position.m_x - 1, position.m_y)) && !floor.IsOutdoors(new Vector2i(position.m_x, position.m_y)))
            return true;

        if (floor.IsOutdoors(new Vector2i(position.m_x, position.m_y)) && !floor.IsOutdoors(new Vector2i(position.m_x - 1, position.m_y)))
            return true;

        return false;
    }

    /// <summary>
    /// Removes objects in the selection. A click, where both UI corners are equal, removes objects
    /// at that one tile through the gradual removal path. A drag removes everything on each tile of
    /// the clamped rectangle except locked ground-floor tiles.
    /// </summary>
    public void DeleteObjects()
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();

        Vector2i selectionStart = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionStart.m_x, MapEditorUIController.Instance.m_selectionStart.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionEnd.m_x, MapEditorUIController.Instance.m_selectionEnd.m_y);

        Range2i safeSelection = GetSafeRange(selectionStart, selectionEnd);

        // The click test compares the unrotated UI corners, while the removal itself uses the
        // rotated position.
        if (MapEditorUIController.Instance.m_selectionStart == MapEditorUIController.Instance.m_selectionEnd)
        {
            floor.RemoveObjectsGradually(selectionStart, true, true);
        }
        else
        {
            for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; ++x)
            {
                for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; ++y)
                {
                    if (floor.m_floorIndex != 0 || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED)
                    {
                        floor.RemoveAllObjects(new Vector2i(x, y), false);
                    }
                }
            }
        }

        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);

        // After removal, objects, navigation, room lights, rooms and departments are refreshed in
        // that order; no undo snapshot is taken here.
        floor.DirtyAllObjects();

        floor.UpdateStaticNavigationData();

        floor.UpdateRoomLights();

        floor.ValidateRooms();
        Hospital.Instance.ValidateDepartments();
    }

    /// <summary>
    /// Clears a rectangle. Objects and interior walls are always removed; with
    /// destroyFoundationsAndRooms, foundations, rooms and the ground floor's brick border go too.
    /// The result is one undo step.
    /// </summary>
    public void Bulldoze(bool destroyFoundationsAndRooms, bool noRefund = false)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();

        UndoManager.sm_Instance.CreateSnapshot();

        bool isGroundFloor = floor.m_floorIndex == 0;

        GameDBFloorType grassFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS");
        GameDBFloorType noFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
        GameDBFloorType roofFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROOF");
        GameDBFloorType concreteBrickFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK");

        Vector2i selectionStart = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionStart.m_x, MapEditorUIController.Instance.m_selectionStart.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionEnd.m_x, MapEditorUIController.Instance.m_selectionEnd.m_y);

        // Margin 0 with the foundation bound, so the range spans 0..Size on each axis.
        Range2i safeSelection = GetSafeRangeFoundations(floor, selectionStart, selectionEnd, 0);

        for (int x = safeSelection.m_start.m_x; x <= safeSelection.m_end.m_x; ++x)
        {
            for (int y = safeSelection.m_start.m_y; y <= safeSelection.m_end.m_y; ++y)
            {
                if (floor.m_floorIndex != 0 || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED)
                {
                    // noRefund is passed straight to RemoveAllObjects, so refunds follow that
                    // flag.
                    floor.RemoveAllObjects(new Vector2i(x, y), noRefund);

                    // Parking tiles keep their floor and foundation state even when foundations
                    // are destroyed.
                    if (destroyFoundationsAndRooms && !AmbulanceManager.Instance.IsParkingAt(new Vector2i(x, y), floor))
                    {
                        if (isGroundFloor)
                        {
                            floor.SetTile(new Vector2i(x, y), grassFloorType, Color.black);
                        }
                        else
                        {
                            // On an upper floor, a tile above an indoor tile of the floor below
                            // becomes roof, and one above outdoor ground becomes empty.
                            bool isRoof = !Hospital.Instance.m_floors[floor.m_floorIndex - 1].IsOutdoors(new Vector2i(x, y));
                            floor.SetTile(new Vector2i(x, y), isRoof ? roofFloorType : noFloorType, Color.black);
                        }

                        floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] = (byte)FoundationType.EMPTY;
                    }
                }
            }
        }

        if (destroyFoundationsAndRooms)
        {
            // Rooms are cut back to the cleared rectangle after all the tiles have been reset.
            floor.CropRooms(safeSelection.m_start, safeSelection.m_end, null);
        }

        if (destroyFoundationsAndRooms)
        {
            // This range is computed from the rotated selection corners, widened by 1 and clamped
            // again, so brick edge tiles left around the old foundation are turned back to grass.
            Range2i foundationSelection = GetSafeRange(selectionStart, selectionEnd).Expand(1);
            Range2i safeFoundationSelection = GetSafeRange(foundationSelection.m_start, foundationSelection.m_end);

            for (int x = safeFoundationSelection.m_start.m_x; x <= safeFoundationSelection.m_end.m_x; ++x)
            {
                for (int y = safeFoundationSelection.m_start.m_y; y <= safeFoundationSelection.m_end.m_y; ++y)
                {
                    // Only brick tiles that are not parking are reset; other tile types in the
                    // widened ring keep their look.
                    if (isGroundFloor && !AmbulanceManager.Instance.IsParkingAt(new Vector2i(x, y), floor) && floor.m_mapPersistentData.m_tiles[x, y].FloorType == concreteBrickFloorType)
                    {
                        if (floor.m_floorIndex != 0 || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED)
                        {
                            floor.SetTile(new Vector2i(x, y), grassFloorType, Color.black);
                            floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] = (byte)FoundationType.EMPTY;
                        }
                    }

                    MapScriptInterface.Instance.CleanTile(new Vector2i(x, y), floor.m_floorIndex);
                }
            }
        }

        // Walls between two tiles inside the selection are removed; rows and columns after the
        // first lose both SW and SE faces.
        for (int x = safeSelection.m_start.m_x + 1; x <= safeSelection.m_end.m_x; ++x)
        {
            for (int y = safeSelection.m_start.m_y + 1; y <= safeSelection.m_end.m_y; ++y)
            {
                if (floor.m_floorIndex != 0 || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] != (byte)FoundationType.LOCKED)
                {
                    floor.SetWallSW(new Vector2i(x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                    floor.SetWallSWOpposite(new Vector2i(x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                    floor.SetWallSE(new Vector2i(x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                    floor.SetWallSEOpposite(new Vector2i(x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                }
            }
        }

        // On the first row only the SE walls are removed, and in the first column only the SW
        // walls. The SW walls of the first row and the SE walls of the first column lie on the
        // selection's outer boundary and stay in place.
        for (int x = safeSelection.m_start.m_x + 1; x <= safeSelection.m_end.m_x; ++x)
        {
            if (floor.m_floorIndex != 0 || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, safeSelection.m_start.m_y] != (byte)FoundationType.LOCKED)
            {
                floor.SetWallSE(new Vector2i(x, safeSelection.m_start.m_y), null, MapEditorUIController.Instance.m_materialColorWalls);
                floor.SetWallSEOpposite(new Vector2i(x, safeSelection.m_start.m_y), null, MapEditorUIController.Instance.m_materialColorWalls);
            }
        }

        for (int y = safeSelection.m_start.m_y + 1; y <= safeSelection.m_end.m_y; ++y)
        {
            if (floor.m_floorIndex != 0 || floor.m_mapPersistentData.m_foundationsLayer.m_foundations[safeSelection.m_start.m_x, y] != (byte)FoundationType.LOCKED)
            {
                floor.SetWallSW(new Vector2i(safeSelection.m_start.m_x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
                floor.SetWallSWOpposite(new Vector2i(safeSelection.m_start.m_x, y), null, MapEditorUIController.Instance.m_materialColorWalls);
            }
        }

        if (isGroundFloor)
        {
            // The brick border is laid again around remaining foundation that now borders the
            // cleared area.
            AddFoundationEdge(floor, Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK"), safeSelection);
        }

        if (destroyFoundationsAndRooms && SettingsManager.Instance.m_gameSettings.m_autoFoundationWalls.m_value)
        {
            // Wall rebuilding uses a range one tile larger before the selection and two tiles past
            // it. Walls are first removed between empty tiles and then added again around the
            // remaining foundation.
            Range2i broadSelection = GetSafeRange(safeSelection.m_start - new Vector2i(1, 1), safeSelection.m_end + new Vector2i(2, 2));
            RemoveFoundationWalls(broadSelection.m_start, broadSelection.m_end + new Vector2i(2, 2));
            AddFoundationWalls(broadSelection.m_start, broadSelection.m_end);
        }

        floor.ComputeTileTextures();

        floor.DirtyAllWalls();
        floor.DirtyAllObjects();

        floor.UpdateStaticNavigationData();

        floor.ComputeRoomTextures();

        floor.ValidateAccessibility();
        floor.ValidateAccessibilityPatients();
        floor.ValidateRooms();
        Hospital.Instance.ValidateDepartments();

        if (destroyFoundationsAndRooms)
        {
            m_floorData[floor.m_floorIndex].m_mapRenderer.m_floorChanged = true;
        }

        // The snapshot is committed unconditionally, so even a bulldoze that changed nothing
        // creates an undo step.
        UndoManager.sm_Instance.SetSnapshot();

        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_WALL", 1.0f);
    }

    /// <summary>
    /// Returns true when a tile is not foundation itself but touches one in any of the eight
    /// directions. Tiles on the outermost ring of the floor return false, which keeps the ±1 reads
    /// inside the array.
    /// </summary>
    private static bool IsNeighbouringFoundations(byte[,] foundations, Vector2i position, Floor floor)
    {
        if (position.m_x <= 0 || position.m_y <= 0 || position.m_x >= floor.Size.m_x - 1 || position.m_y >= floor.Size.m_y - 1)
        {
            return false;
        }

        if (foundations[position.m_x, position.m_y] == (byte)FoundationType.FLOOR)
        {
            return false;
        }

        if (foundations[position.m_x + 1, position.m_y] == (byte)FoundationType.FLOOR ||
            foundations[position.m_x - 1, position.m_y] == (byte)FoundationType.FLOOR ||
            foundations[position.m_x, position.m_y + 1] == (byte)FoundationType.FLOOR ||
            foundations[position.m_x, position.m_y - 1] == (byte)FoundationType.FLOOR)
        {
            return true;
        }

        if (foundations[position.m_x + 1, position.m_y + 1] == (byte)FoundationType.FLOOR ||
            foundations[position.m_x + 1, position.m_y - 1] == (byte)FoundationType.FLOOR ||
            foundations[position.m_x - 1, position.m_y + 1] == (byte)FoundationType.FLOOR ||
            foundations[position.m_x - 1, position.m_y - 1] == (byte)FoundationType.FLOOR)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds or removes rooms over the selected rectangle, then refreshes room textures, navigation,
    /// accessibility, rooms and waiting rooms, either on every floor or on the current one.
    /// </summary>
    public void UpdateRoom()
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();

        Vector2i selectionStart = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionStart.m_x, MapEditorUIController.Instance.m_selectionStart.m_y);
        Vector2i selectionEnd = IsometricCameraUtils.GetRotatedPosition(MapEditorUIController.Instance.m_selectionEnd.m_x, MapEditorUIController.Instance.m_selectionEnd.m_y);

        Range2i safeSelection = GetSafeRangeFoundations(floor, selectionStart, selectionEnd, 0);
        bool manyRoomsRemoved = false;

        if (m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE)
        {
            UndoManager.sm_Instance.CreateSnapshot();
            // The snapshot is committed only when RemoveRooms returns false. When it returns true,
            // every floor is refreshed below instead of only the current one.
            manyRoomsRemoved = floor.RemoveRooms(safeSelection.m_start, safeSelection.m_end, null, false);

            if (!manyRoomsRemoved)
            {
                UndoManager.sm_Instance.SetSnapshot();
            }
        }
        else
        {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(m_currentObjectDatabaseID);

            // Room types flagged AllFloors are added to the same rectangle on every floor except
            // the roof, each floor being refreshed straight away. The current floor is refreshed
            // once more afterwards.
            if (roomType.AllFloors)
            {
                foreach (Floor floorInHospital in Hospital.Instance.m_floors)
                {
                    if (!floorInHospital.IsRoof())
                    {
                        // The unrotated UI selection start is passed along with the rotated range.
                        floorInHospital.AddRoom(roomType, safeSelection.m_start, safeSelection.m_end, MapEditorUIController.Instance.m_selectionStart, false);
                        floorInHospital.ComputeRoomTextures();
                        floorInHospital.UpdateStaticNavigationData();
                        floor.ValidateAccessibilityPatients();
                        floorInHospital.ValidateRooms();
                        floorInHospital.UpdateWaitingRoomData();
                    }
                }
            }
            else
            {
                floor.AddRoom(roomType, safeSelection.m_start, safeSelection.m_end, MapEditorUIController.Instance.m_selectionStart, false);
            }
        }

        if (manyRoomsRemoved)
        {
            foreach (Floor floorInHospital in Hospital.Instance.m_floors)
            {
                floorInHospital.ComputeRoomTextures();
                floorInHospital.UpdateStaticNavigationData();
                floor.ValidateAccessibilityPatients();
                floorInHospital.ValidateRooms();
                floorInHospital.UpdateWaitingRoomData();
            }
        }
        else
        {
            floor.ComputeRoomTextures();
            floor.UpdateStaticNavigationData();
            floor.ValidateAccessibilityPatients();
            floor.ValidateRooms();
            floor.UpdateWaitingRoomData();
        }

        Hospital.Instance.ValidateDepartments();

        // After department validation, the department reported as active by the script interface
        // is validated again.
        MapScriptInterface.Instance.GetActiveDepartment().Validate();
        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_ROOM", 1.0f);
    }

    /// <summary>
    /// Converts 0..255 channel values by dividing by 256, so 128 maps to 0.5 and 255 to about
    /// 0.996; the alpha channel uses the Color default.
    /// </summary>
    public static Color GetUnityColor(GameDBColor gameDBColor)
    {
        Color unityColor = new Color(gameDBColor.R / 256.0f, gameDBColor.G / 256.0f, gameDBColor.B / 256.0f);
        return unityColor;
    }

    /// <summary>
    /// Places the selected object or composite at the UI placement position, or removes objects
    /// there when the delete keyword is selected. Placement charges money if spendMoney is set,
    /// updates statistics and always ends with UpdateAfterObject.
    /// </summary>
    public void UpdateObject(Direction orientation, bool spendMoney = true)
    {
        Floor floor = Hospital.Instance.GetCurrentFloor();

        Vector2i selectionEnd = MapEditorUIController.Instance.m_objectPlacementPosition;

        if (m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE)
        {
            // Removal at the placement tile commits the undo snapshot without checking whether
            // anything was removed.
            floor.RemoveObjectsGradually(selectionEnd, false, true);
            floor.DirtyAllObjects();

            UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);

            UndoManager.sm_Instance.SetSnapshot();
        }
        else
        {
            GameDBObject objectType = Database.Instance.GetEntry<GameDBObject>(m_currentObjectDatabaseID);
            GameDBCompositeObject compositeObjectType = Database.Instance.GetEntry<GameDBCompositeObject>(m_currentObjectDatabaseID);

            if (objectType != null)
            {
                // For objects whose textures are stored backwards, the NE and SW camera rotations
                // flip the orientation; NW becomes SE, for example.
                if (objectType.TexturesBackwards)
                {
                    if (Hospital.Instance.m_state.m_rotation == Direction.NE || Hospital.Instance.m_state.m_rotation == Direction.SW)
                    {
                        orientation = orientation.GetOppositeDirection();
                    }
                }

                // Any result other than NOT_ALLOWED_BLOCKED lets the object be placed.
                if (floor.CanPlaceObject(objectType, selectionEnd, orientation, false, false, false) != PlacementValidationResult.NOT_ALLOWED_BLOCKED)
                {
                    // The colour comes from the object's colour set, using the index currently
                    // selected for that set in the UI.
                    GameDBColorSet colorSet = MapEditorUIController.GetColorSet(objectType);
                    floor.AddObject(
                        objectType,
                        selectionEnd,
                        orientation,
                        GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorObjects[colorSet]]));
                    // A newly placed object resets the dirt level of its tile to 0.
                    floor.m_mapPersistentData.m_tiles[selectionEnd.m_x, selectionEnd.m_y].m_dirtLevel = 0;

                    if (spendMoney)
                    {
                        Hospital.Instance.Spend(objectType.Cost, ExpenseCategory.BUILDING);

                        if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                        {
                            NotificationManager.GetInstance().AddFloatingIngameNotification(selectionEnd, "$" + objectType.Cost, Color.white);
                        }
                    }

                    UpdateObjectStatistics(objectType);

                    UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                }
            }
            else if (compositeObjectType != null)
            {
                // Composite placement needs a full ALLOWED result from CanPlaceCompositeObject.
                if (CanPlaceCompositeObject(compositeObjectType, selectionEnd, m_currentObjectOrientation, floor) == PlacementValidationResult.ALLOWED)
                {
                    // The snapshot is committed before the composite is added.
                    UndoManager.sm_Instance.SetSnapshot();

                    GameDBColorSet colorSet = MapEditorUIController.GetColorSet(compositeObjectType);
                    floor.AddCompositeObject(
                        compositeObjectType,
                        selectionEnd,
                        orientation,
                        GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorObjects[colorSet]]));

                    if (spendMoney)
                    {
                        Hospital.Instance.Spend(compositeObjectType.Cost, ExpenseCategory.BUILDING);

                        if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                        {
                            NotificationManager.GetInstance().AddFloatingIngameNotification(selectionEnd, "$" + compositeObjectType.Cost, Color.white);
                        }
                    }

                    floor.ValidateObjectsInARoom(selectionEnd);

                    UpdateCompositeStatistics(compositeObjectType);

                    UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                }
                else
                {
                    // A rejected composite makes the status bar blink when one exists, and plays
                    // the forbidden sound.
                    if (MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
                    {
                        MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                    }

                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                }
            }

            // In every rotation except NW, all objects on the floor are marked dirty after a
            // placement attempt.
            if (Hospital.Instance.m_state.m_rotation != Direction.NW)
            {
                floor.DirtyAllObjects();
            }
        }

        UpdateAfterObject(floor, selectionEnd);
    }

    /// <summary>
    /// Runs after any object change at a position. It updates the light level of the room tile
    /// there, if any, resets the rotation counter, revalidates rooms, navigation and waiting rooms,
    /// and makes every department update its workspace statistics and validate.
    /// </summary>
    public void UpdateAfterObject(Floor floor, Vector2i position)
    {
        if (floor.m_roomTiles[position.m_x, position.m_y] != null)
        {
            floor.m_roomTiles[position.m_x, position.m_y].UpdateLightLevel(floor);
        }

        m_objectRotationCounter = 0;
        floor.ValidateRooms();

        floor.UpdateStaticNavigationData();

        floor.UpdateWaitingRoomData();

        foreach (Department department in Hospital.Instance.m_departments)
        {
            department.UpdateWorkspaceStatistics();
            department.Validate();
        }

        Hospital.Instance.DirtyAllPatientExamintionLists();
    }

    /// <summary>
    /// Checks a multi-part object at a position and orientation. The checks come in this order:
    /// roof, then vehicle rules, then each part, then walls crossing the footprint. The first
    /// failure found is returned.
    /// </summary>
    public PlacementValidationResult CanPlaceCompositeObject(GameDBCompositeObject compositeObjectType, Vector2i position, Direction orientation, Floor floor)
    {
        Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y);

        if (floor.IsRoof())
        {
            return PlacementValidationResult.NOT_ALLOWED_ROOF;
        }

        // Ambulance rules, checked in order: insurance unlock, the AMBULANCE_LIMIT count, ground
        // floor only, a parking spot at the rotated position, and no reservation on that tile.
        if (compositeObjectType.HasTag("ambulance"))
        {
            if (!InsuranceManager.Instance.m_state.m_ambulancesUnlocked)
            {
                return PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
            }
            if (AmbulanceManager.Instance.GetAmbulanceCount() >= Database.Instance.GetEntry<GameDBTweakableInt>("AMBULANCE_LIMIT").Value)
            {
                return PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED;
            }
            if (floor.m_floorIndex > 0)
            {
                return PlacementValidationResult.NOT_ALLOWED_ONLY_GROUND_FLOOR;
            }
            if (!AmbulanceManager.Instance.IsParkingAt(rotatedPosition, floor))
            {
                return PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA;
            }
            if (MapScriptInterface.Instance.GetTileReservedBy(rotatedPosition, 0) != null)
            {
                return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
            }
        }

        if (compositeObjectType.HasTag("helicopter"))
        {
            if(!InsuranceManager.Instance.m_state.m_ambulancesUnlocked)
            {
                return PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
            }
            // At most one helicopter is allowed.
            if (AmbulanceManager.Instance.GetHelicopterCount() >= 1)
            {
                return PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED;
            }
        }

        int minX = int.MaxValue;
        int maxX = int.MinValue;
        int minY = int.MaxValue;
        int maxY = int.MinValue;

        foreach (GameDBCompositeObjectPart compositeObjectPart in compositeObjectType.CompositeObjectParts)
        {
            // Each part's offset is turned by the orientation and added to the anchor, and the min
            // and max of these positions give the footprint box.
            Vector2i partPosition = position + TileObject.TransformUsePositionForDirection(compositeObjectPart.TileOffset, orientation);

            if (minX > partPosition.m_x)
            {
                minX = partPosition.m_x;
            }

            if (maxX < partPosition.m_x)
            {
                maxX = partPosition.m_x;
            }

            if (minY > partPosition.m_y)
            {
                minY = partPosition.m_y;
            }

            if (maxY < partPosition.m_y)
            {
                maxY = partPosition.m_y;
            }

            // A part orientation of 0 means the part uses the object's orientation; otherwise the
            // two are combined.
            Direction childOrientation = compositeObjectPart.Orientation == 0 ? orientation : TileObject.TransformOrientation(orientation, compositeObjectPart.Orientation);

            PlacementValidationResult placementResult = floor.CanPlaceObject(compositeObjectPart.ObjectRef.Entry, partPosition, childOrientation, false, false, false);

            // Only the listed results reject the composite; other negative results from a part,
            // such as BLOCKING_NEIGHBOURS, are ignored.
            if (placementResult == PlacementValidationResult.NOT_ALLOWED_BLOCKED ||
                placementResult == PlacementValidationResult.NOT_ALLOWED_NO_ACCESS ||
                placementResult == PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS ||
                placementResult == PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS ||
                placementResult == PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA ||
                placementResult == PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR ||
                placementResult == PlacementValidationResult.NOT_ALLOWED_NO_WALL ||
                placementResult == PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED)
            {
                return placementResult;
            }
        }

        Vector2i rTopLeft = IsometricCameraUtils.GetRotatedPosition(minX, minY);
        Vector2i rBottomRight = IsometricCameraUtils.GetRotatedPosition(maxX, maxY);

        // The rotated corners are reordered into min (tr) and max (bl) so the wall scan runs over
        // increasing indices.
        Vector2i tr = new Vector2i(Math.Min(rTopLeft.m_x, rBottomRight.m_x), Math.Min(rTopLeft.m_y, rBottomRight.m_y));
        Vector2i bl = new Vector2i(Math.Max(rTopLeft.m_x, rBottomRight.m_x), Math.Max(rTopLeft.m_y, rBottomRight.m_y));

        // wallcheck
        for (int x = tr.m_x; x <= bl.m_x; ++x)
        {
            for (int y = tr.m_y; y <= bl.m_y; ++y)
            {
                // Walls between two footprint tiles block placement. For a box with x 3..4 and y
                // 7..8, this checks SW on (3,8) and (4,8) and SE on (4,7) and (4,8); walls on the
                // box's first row and column lie on its outside edge.
                if (y > tr.m_y && floor.m_mapPersistentData.m_tileWalls[x, y].m_wallSW != null)
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }

                if (x > tr.m_x && floor.m_mapPersistentData.m_tileWalls[x, y].m_wallSE != null)
                {
                    return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }
            }
        }

        return PlacementValidationResult.ALLOWED;
    }

    /// <summary>
    /// Checks a door by testing the door-preview blocking object on both sides of the wall: at the
    /// position facing the orientation, and at the next tile along that direction facing back.
    /// </summary>
    public PlacementValidationResult CanPlaceDoor(Vector2i position, Direction orientation, Floor floor)
    {
        GameDBObject blockingObject = Solrelix.DoorPreview.sm_doorPreviewBlockingObject;

        // Test A covers the near side of the wall, test B the far side.
        PlacementValidationResult placementResultA = floor.CanPlaceObject(blockingObject, position, orientation, false, false);
        PlacementValidationResult placementResultB = floor.CanPlaceObject(blockingObject, orientation.GetDirectionVector() + position, orientation.GetOppositeDirection(), false, false);

        if (placementResultA == PlacementValidationResult.ALLOWED && placementResultB == PlacementValidationResult.ALLOWED)
        {
            return PlacementValidationResult.ALLOWED;
        }

        if (placementResultA == PlacementValidationResult.NOT_ALLOWED_BLOCKED ||
            placementResultB == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
        {
            return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
        }

        // Midair on one side is accepted when the other side is ALLOWED.
        if ((placementResultA == PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR &&
            placementResultB == PlacementValidationResult.ALLOWED) ||
            (placementResultA == PlacementValidationResult.ALLOWED &&
            placementResultB == PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR))
        {
            return PlacementValidationResult.ALLOWED;
        }

        // Otherwise, an ALLOWED near side yields the far side's result (ALLOWED + NO_ACCESS gives
        // NO_ACCESS), and any other near-side failure is returned as is (ONLY_INDOORS wins).
        if (placementResultA == PlacementValidationResult.ALLOWED ||
            placementResultA == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
        {
            return placementResultB;
        }

        return placementResultA;
    }

    /// <summary>
    /// Removes any door on the wall at the given position and direction, then places a new one if a
    /// door type is given and placement passes. In preview mode it only fills the floor's preview
    /// door. Returns the new door, or null when nothing was placed.
    /// </summary>
    public Door SwitchDoor(Floor floor, Vector2i position, Direction direction, GameDBDoor doorType, Color color, bool preview = false, bool pay = true)
    {
        // The position and direction are turned into map space, while CanPlaceDoor and the
        // floating price still use the unrotated values.
        Vector2i rotPosition = IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y);
        Direction rotDirection = IsometricCameraUtils.GetRotatedDirectionInverse(direction);

        // The cases below read one tile further along x or y, so the rotated position must lie
        // within 0..Size-2.
        if (rotPosition.m_x < 0 || rotPosition.m_y < 0 || rotPosition.m_x >= floor.Size.m_x - 1 || rotPosition.m_y >= floor.Size.m_y - 1)
        {
            return null;
        }

        PlacementValidationResult validation = CanPlaceDoor(position, direction, floor);
        // A door may also be placed when only neighbours are blocked.
        bool canBePlaced = validation == PlacementValidationResult.ALLOWED || validation == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;

        // The status bar is updated only for ALLOWED or BLOCKED results, and only when a door type
        // and a direction are set.
        if (validation == PlacementValidationResult.ALLOWED || validation == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
        {
            if (rotDirection != Direction.None && doorType != null)
            {
                MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarText(StringTable.GetInstance().GetLocalizedText(doorType) + " " + StringTable.GetInstance().GetLocalizedText(validation.ToString()));
                MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(validation == PlacementValidationResult.ALLOWED ? IconManager.ICON_PLACEMENT_ALLOWED : IconManager.ICON_PLACEMENT_ERROR);
            }
        }

        Door newDoor = null;

        switch (rotDirection)
        {
            // Each direction maps to a wall slot: NW uses the SE wall of (x+1,y), SW the SW wall
            // of (x,y), SE the SE wall of (x,y), and NE the SW wall of (x,y+1). The four cases are
            // otherwise the same.
            case Direction.NW:
            {
                if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_wallSE != null)
                {
                    if (!preview)
                    {
                        // A door that belongs to a prefab removes the whole prefab with it. An
                        // elevator prefab makes the call return null with nothing changed.
                        if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE != null &&
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE.m_state.m_prefabParent != null)
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE.m_state.m_prefabParent
                                .GetEntity().m_persistentData.m_prefabObject.Entry.HasTag("elevators_prefab"))
                            {
                                return null;
                            }

                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE.m_state.m_prefabParent.GetEntity().Delete();
                        }
                        
                        floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE = null;

                        floor.DirtyAllWalls();
                        
                        // Placement is checked again after removal, because the old door may have
                        // been what blocked the spot.
                        validation = CanPlaceDoor(position, direction, floor);
                        canBePlaced = validation == PlacementValidationResult.ALLOWED || validation == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;

                        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                    }

                    if (preview)
                    {
                        // With a door type, the preview shows the new door; without one, it shows
                        // the door already on the wall, if any.
                        if (doorType != null)
                        {
                            floor.m_previewDoor.m_position = new Vector2i(rotPosition.m_x + 1, rotPosition.m_y);
                            floor.m_previewDoor.m_orientation = rotDirection;
                            floor.m_previewDoor.m_doorType = doorType;
                            floor.m_previewDoor.m_canBePlaced = canBePlaced;
                        }
                        else if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE != null)
                        {
                            floor.m_previewDoor.m_position = new Vector2i(rotPosition.m_x + 1, rotPosition.m_y);
                            floor.m_previewDoor.m_orientation =
                                floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE.m_state.m_orientation;
                            floor.m_previewDoor.m_doorType =
                                floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE.m_state.m_gameDBDoor.Entry;
                        }
                    }
                    else if (doorType != null && canBePlaced)
                    {
                        floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE = new Door(
                            doorType,
                            new Vector2i(rotPosition.m_x + 1, rotPosition.m_y),
                            rotDirection,
                            Hospital.Instance.m_currentFloorIndex,
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y],
                            null);
                        newDoor = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE;

                        // A colour with a red channel above 0 is used as given. Any other colour,
                        // black included, falls back to the palette colour chosen for the door's
                        // colour set.
                        if (color.r > 0)
                        {
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE.Color = color;
                        }
                        else
                        {
                            GameDBColorSet colorSet = MapEditorUIController.GetColorSet(doorType);
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].m_doorSE.Color =
                                GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]);
                        }

                        if (pay)
                        {
                            Hospital.Instance.Spend(doorType.Cost, ExpenseCategory.BUILDING);
                            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                            {
                                NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$" + doorType.Cost, Color.white);
                            }
                        }
                    }

                    if (!preview && canBePlaced)
                    {
                        floor.DirtyAllWalls();
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                    }
                }
                else if (preview)
                {
                    floor.m_previewDoor.m_doorType = null;
                    floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x + 1, rotPosition.m_y].SetDirty(true);
                }
                break;
            }

            case Direction.SW:
            {
                if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_wallSW != null)
                {
                    if (!preview)
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW != null &&
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW.m_state.m_prefabParent != null)
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW.m_state.m_prefabParent
                                .GetEntity().m_persistentData.m_prefabObject.Entry.HasTag("elevators_prefab"))
                            {
                                return null;
                            }

                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW.m_state.m_prefabParent.GetEntity().Delete();
                        }

                        floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW = null;

                        floor.DirtyAllWalls();
                        
                        validation = CanPlaceDoor(position, direction, floor);
                        canBePlaced = validation == PlacementValidationResult.ALLOWED || validation == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;

                        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                    }

                    if (preview)
                    {
                        if (doorType != null)
                        {
                            floor.m_previewDoor.m_position = new Vector2i(rotPosition.m_x, rotPosition.m_y);
                            floor.m_previewDoor.m_orientation = rotDirection;
                            floor.m_previewDoor.m_doorType = doorType;
                            floor.m_previewDoor.m_canBePlaced = canBePlaced;
                        }
                        else if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW != null)
                        {
                            floor.m_previewDoor.m_position = new Vector2i(rotPosition.m_x, rotPosition.m_y);
                            floor.m_previewDoor.m_orientation = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW.m_state.m_orientation;
                            floor.m_previewDoor.m_doorType = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW.m_state.m_gameDBDoor.Entry;
                        }
                    }
                    else if (doorType != null && canBePlaced)
                    {
                        floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW = new Door(
                            doorType,
                            rotPosition,
                            rotDirection,
                            Hospital.Instance.m_currentFloorIndex,
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y],
                            null);
                        newDoor = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW;

                        if (color.r > 0)
                        {
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW.Color = color;
                        }
                        else
                        {
                            GameDBColorSet colorSet = MapEditorUIController.GetColorSet(doorType);
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSW.Color =
                                GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]);
                        }

                        if (pay)
                        {
                            Hospital.Instance.Spend(doorType.Cost, ExpenseCategory.BUILDING);
                            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                            {
                                NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$" + doorType.Cost, Color.white);
                            }
                        }
                    }

                    if (!preview && canBePlaced)
                    {
                        floor.DirtyAllWalls();
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                    }
                }
                else if (preview)
                {
                    floor.m_previewDoor.m_doorType = null;
                    floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].SetDirty(true);
                }
                break;
            }

            case Direction.SE:
            {
                if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_wallSE != null)
                {
                    if (!preview)
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE != null &&
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE.m_state.m_prefabParent != null)
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE.m_state.m_prefabParent
                                .GetEntity().m_persistentData.m_prefabObject.Entry.HasTag("elevators_prefab"))
                            {
                                return null;
                            }

                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE.m_state.m_prefabParent.GetEntity().Delete();
                        }

                        floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE = null;

                        floor.DirtyAllWalls();
                        
                        validation = CanPlaceDoor(position, direction, floor);
                        canBePlaced = validation == PlacementValidationResult.ALLOWED || validation == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;

                        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                    }

                    if (preview)
                    {
                        if (doorType != null)
                        {
                            floor.m_previewDoor.m_position = new Vector2i(rotPosition.m_x, rotPosition.m_y);
                            floor.m_previewDoor.m_orientation = rotDirection;
                            floor.m_previewDoor.m_doorType = doorType;
                            floor.m_previewDoor.m_canBePlaced = canBePlaced;
                        }
                        else if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE != null)
                        {
                            floor.m_previewDoor.m_position = new Vector2i(rotPosition.m_x, rotPosition.m_y);
                            floor.m_previewDoor.m_orientation = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE.m_state.m_orientation;
                            floor.m_previewDoor.m_doorType = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE.m_state.m_gameDBDoor.Entry;
                        }
                    }
                    else if (doorType != null && canBePlaced)
                    {
                        floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE = new Door(
                            doorType,
                            rotPosition,
                            rotDirection,
                            Hospital.Instance.m_currentFloorIndex,
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y],
                            null);
                        newDoor = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE;

                        if (color.r > 0)
                        {
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE.Color = color;
                        }
                        else
                        {
                            GameDBColorSet colorSet = MapEditorUIController.GetColorSet(doorType);
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].m_doorSE.Color =
                                GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]);
                        }

                        if (pay)
                        {
                            Hospital.Instance.Spend(doorType.Cost, ExpenseCategory.BUILDING);
                            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                            {
                                NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$" + doorType.Cost, Color.white);
                            }
                        }
                    }

                    if (!preview && canBePlaced)
                    {
                        floor.DirtyAllWalls();
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                    }
                }
                else if (preview)
                {
                    floor.m_previewDoor.m_doorType = null;
                    floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y].SetDirty(true);
                }
                break;
            }

            case Direction.NE:
            {
                if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_wallSW != null)
                {
                    if (!preview)
                    {
                        if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW != null &&
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW.m_state.m_prefabParent != null)
                        {
                            if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW.m_state.m_prefabParent
                                .GetEntity().m_persistentData.m_prefabObject.Entry.HasTag("elevators_prefab"))
                            {
                                return null;
                            }

                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW.m_state.m_prefabParent.GetEntity().Delete();
                        }

                        floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW = null;

                        floor.DirtyAllWalls();

                        validation = CanPlaceDoor(position, direction, floor);
                        canBePlaced = validation == PlacementValidationResult.ALLOWED || validation == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;

                        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                    }

                    if (preview)
                    {
                        if (doorType != null)
                        {
                            floor.m_previewDoor.m_position = new Vector2i(rotPosition.m_x, rotPosition.m_y + 1);
                            floor.m_previewDoor.m_orientation = rotDirection;
                            floor.m_previewDoor.m_doorType = doorType;
                            floor.m_previewDoor.m_canBePlaced = canBePlaced;
                        }
                        else if (floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW != null)
                        {
                            floor.m_previewDoor.m_position = new Vector2i(rotPosition.m_x, rotPosition.m_y + 1);
                            floor.m_previewDoor.m_orientation = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW.m_state.m_orientation;
                            floor.m_previewDoor.m_doorType = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW.m_state.m_gameDBDoor.Entry;
                        }
                    }
                    else if (doorType != null && canBePlaced)
                    {
                        floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW = new Door(
                            doorType,
                            new Vector2i(rotPosition.m_x, rotPosition.m_y + 1),
                            rotDirection,
                            Hospital.Instance.m_currentFloorIndex,
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1],
                            null);
                        newDoor = floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW;

                        if (color.r > 0)
                        {
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW.Color = color;
                        }
                        else
                        {
                            GameDBColorSet colorSet = MapEditorUIController.GetColorSet(doorType);
                            floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].m_doorSW.Color =
                                GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]]);
                        }

                        if (pay)
                        {
                            Hospital.Instance.Spend(doorType.Cost, ExpenseCategory.BUILDING);
                            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                            {
                                NotificationManager.GetInstance().AddFloatingIngameNotification(position, "$" + doorType.Cost, Color.white);
                            }
                        }
                    }

                    if (!preview && canBePlaced)
                    {
                        floor.DirtyAllWalls();
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_BUILDING_MODE_OBJECT", 1.0f);
                    }
                }
                else if (preview)
                {
                    floor.m_previewDoor.m_doorType = null;
                    floor.m_mapPersistentData.m_tileWalls[rotPosition.m_x, rotPosition.m_y + 1].SetDirty(true);
                }
                break;
            }

        }

        // After a real change, accessibility, rooms, waiting rooms and navigation are rebuilt, and
        // doors are connected again.
        if (!preview)
        {
            floor.ValidateAccessibility();
            floor.ValidateAccessibilityPatients();
            floor.ValidateRooms();
            floor.UpdateWaitingRoomData();
            floor.UpdateStaticNavigationData();
            floor.ConnectDoors();
            Hospital.Instance.ValidateDepartments();
        }
        
        return newDoor;
    }

    /// <summary>
    /// Destroys the hospital first, then each floor and its renderer.
    /// </summary>
    public void Destroy()
    {
        Hospital.Instance.Destroy();

        foreach (FloorData floorData in m_floorData)
        {
            floorData.m_floor.Destroy();
            floorData.m_mapRenderer.Destroy();
        }
    }

    /// <summary>
    /// Replaces all floors with the one given, which gets index 0 and becomes current, then
    /// recreates the script interface.
    /// </summary>
    public void SetFloor(Floor floor)
    {
        m_floorData.Clear();
        AddFloor(floor, switchToNewFloor: true);

        MapScriptInterface.InitInstance();
    }

    public void AddFloor(Floor floor, bool switchToNewFloor)
    {
        // The new floor's index is the count before it is appended, which keeps floor i in slot i.
        floor.m_floorIndex = m_floorData.Count;

        FloorData data = new FloorData(floor);

        // The renderer's height comes from the same index, so floor 2 is drawn two levels up.
        data.m_mapRenderer.SetHeight(m_floorData.Count, m_floorData.Count);

        Hospital.Instance.AddFloor(data.m_floor);

        m_floorData.Add(data);

        // Switching discards the pending undo snapshot and makes the new floor current before the
        // render modes are refreshed.
        if (switchToNewFloor)
        {
            UndoManager.sm_Instance.DiscardSnapshot(true);
            Hospital.Instance.m_currentFloorIndex = m_floorData.Count - 1;
        }

        UpdateFloorRenderers();
    }

    public int FloorCount
    {
        get
        {
            return m_floorData.Count;
        }
    }

    /// <summary>
    /// Null before any floor exists; otherwise the renderer of the hospital's current floor index,
    /// which must be a valid slot.
    /// </summary>
    public MapRenderer CurrentFloorRenderer
    {
        get
        {
            if (m_floorData.Count == 0)
            {
                return null;
            }

            return m_floorData[Hospital.Instance.m_currentFloorIndex].m_mapRenderer;
        }
    }

    public void ResetRotation()
    {
        m_currentObjectOrientation = Direction.NW;
    }

    /// <summary>
    /// Turns the placement orientation a quarter turn clockwise. The 16th rotation since the last
    /// placement, four full turns, unlocks an achievement once the counter reaches exactly 16.
    /// </summary>
    public void Rotate90ClockWise()
    {
        m_currentObjectOrientation = RotateDirection90CW(m_currentObjectOrientation);

        ++m_objectRotationCounter;

        if (m_objectRotationCounter == 16)
        {
            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_EAGLE"));
        }

        // A prefab being moved is rotated through the mover. A prefab being placed is replaced by
        // a new copy built for the new orientation.
        if (m_mapEditorState == MapEditorState.MovingPrefab)
        {
            m_objectMover.RotatePrefab();
        }
        else if (m_mapEditorState == MapEditorState.PlacingPrefab)
        {
            PrefabManager.sm_instance.m_selectedPrefab = PrefabManager.sm_instance.GetUserPrefabCopy(m_currentObjectOrientation);
        }
    }

    /// <summary>
    /// NW→NE→SE→SW→NW; any other input, None included, gives None.
    /// </summary>
    public static Direction RotateDirection90CW(Direction direction)
    {
        switch (direction)
        {
        case Direction.NW:
            return Direction.NE;
        case Direction.NE:
            return Direction.SE;
        case Direction.SE:
            return Direction.SW;
        case Direction.SW:
            return Direction.NW;
        }

        return Direction.None;
    }

    /// <summary>
    /// NW→SW→SE→NE→NW, the inverse of RotateDirection90CW; any other input gives None.
    /// </summary>
    public static Direction RotateDirection90CCW(Direction direction)
    {
        switch (direction)
        {
        case Direction.NW:
            return Direction.SW;
        case Direction.NE:
            return Direction.NW;
        case Direction.SE:
            return Direction.NE;
        case Direction.SW:
            return Direction.SE;
        }

        return Direction.None;
    }

    /// <summary>
    /// Previews are cleared on the floor being left, before the index changes. OnFloorChanged
    /// clamps the result, so going down from floor 0 stays on 0.
    /// </summary>
    public void OnFloorDown()
    {
        Hospital.Instance.GetCurrentFloor().ClearPreviewObjects();

        UndoManager.sm_Instance.DiscardSnapshot(true);

        Hospital.Instance.m_currentFloorIndex--;

        OnFloorChanged();
    }

    public void OnFloorUp()
    {
        Hospital.Instance.GetCurrentFloor().ClearPreviewObjects();

        UndoManager.sm_Instance.DiscardSnapshot(true);

        Hospital.Instance.m_currentFloorIndex++;

        OnFloorChanged();
    }

    /// <summary>
    /// Clamps the floor index to 0..Count-1, refreshes workspace panels, drops the pending
    /// snapshot, and dirties the new floor's rooms before updating render modes.
    /// </summary>
    public void OnFloorChanged()
    {
        Hospital.Instance.m_currentFloorIndex = Math.Max(0, Hospital.Instance.m_currentFloorIndex);
        Hospital.Instance.m_currentFloorIndex = Math.Min(m_floorData.Count - 1, Hospital.Instance.m_currentFloorIndex);

        LogisticsUIController.Instance.UpdateWorkspacePanels(true);

        UndoManager.sm_Instance.DiscardSnapshot(true);

        Hospital.Instance.GetCurrentFloor().DirtyAllRooms();
        UpdateFloorRenderers();
    }

    /// <summary>
    /// Called after the camera turns. Every floor's walls, objects, tiles and rooms are redrawn and
    /// retextured, highlights on the current floor are reset, and in-game notifications are
    /// cleared. The rotation statistic is counted only when the DLC tweakable entry exists.
    /// </summary>
    public void OnRotated()
    {
        if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null)
        {
            PlayerStatistics.Instance.IncrementStatistic("STAT_CAMERA_ROTATED", 1);
        }

        foreach (FloorData floorData in m_floorData)
        {
            floorData.m_floor.DirtyAllWalls();
            floorData.m_floor.DirtyAllObjects();
            floorData.m_floor.ComputeTileTextures();
            floorData.m_floor.ComputeRoomTextures();
            floorData.m_floor.DirtyAllTiles();
            floorData.m_floor.DirtyAllRooms();
            floorData.m_mapRenderer.m_zoomChanged = true;
        }

        if (CurrentFloorRenderer != null)
        {
            CurrentFloorRenderer.m_objectRenderer.DirtyObjectToHighlight();
            CurrentFloorRenderer.m_objectRenderer.DestroyAttachmentHighlights();
        }


        LogisticsUIController.Instance.UpdateWorkspacePanels(true);

        NotificationManager.GetInstance().ClearIngameNotifications();
    }

    /// <summary>
    /// The requested index is clamped by OnFloorChanged; asking for floor 10 with 4 floors lands on
    /// 3.
    /// </summary>
    public void ForceFloor(int floor)
    {
        Hospital.Instance.m_currentFloorIndex = floor;

        OnFloorChanged();
    }

    /// <summary>
    /// Floors below the current one render as BELOW, the current one as NORMAL, and those above as
    /// ABOVE_HIDDEN; with floor 1 current out of 4: 0 BELOW, 1 NORMAL, 2–3 ABOVE_HIDDEN.
    /// </summary>
    private void UpdateFloorRenderers()
    {
        for (int i = 0; i < Hospital.Instance.m_currentFloorIndex; ++i)
        {
            m_floorData[i].m_mapRenderer.m_floorRenderData.m_floorRenderMode = FloorRenderMode.BELOW;
        }
        m_floorData[Hospital.Instance.m_currentFloorIndex].m_mapRenderer.m_floorRenderData.m_floorRenderMode = FloorRenderMode.NORMAL;
        for (int i = Hospital.Instance.m_currentFloorIndex + 1; i < m_floorData.Count; ++i)
        {
            m_floorData[i].m_mapRenderer.m_floorRenderData.m_floorRenderMode = FloorRenderMode.ABOVE_HIDDEN;
        }

        foreach (FloorData floorData in m_floorData)
        {
            floorData.m_floor.DirtyAllWalls();
            floorData.m_floor.DirtyAllObjects();

            // Roof tiles are dirtied and their zoom flag set, so the roof is rebuilt as the floor
            // below it changes.
            if (floorData.m_floor.IsRoof())
            {
                floorData.m_floor.DirtyAllTiles();
                floorData.m_mapRenderer.m_zoomChanged = true;
            }
        }
    }

    /// <summary>
    /// Flags every floor renderer to rebuild for the new zoom.
    /// </summary>
    public void OnZoomChange()
    {
        foreach (FloorData floorData in m_floorData)
        {
            floorData.m_mapRenderer.m_zoomChanged = true;
        }
    }

    /// <summary>
    /// After textures reload, each floor's mesh is destroyed and created again, and object
    /// materials are set up with that renderer's light map.
    /// </summary>
    public void UpdateAfterTextureReload()
    {
        foreach (FloorData floorData in m_floorData)
        {
            floorData.m_floor.DirtyAllWalls();

            floorData.m_mapRenderer.DestroyFloor();
            floorData.m_mapRenderer.CreateFloor();

            floorData.m_mapRenderer.m_zoomChanged = true;

            floorData.m_mapRenderer.m_objectRenderer.SetupMaterials(floorData.m_mapRenderer.m_lightMap);
        }
    }

    /// <summary>
    /// Inserts a new storey under the roof. The roof is taken out, the new floor is built on top of
    /// the highest floor and made current, and the roof is appended again above it. The check
    /// counts the roof, so the limit is compared with floors plus roof.
    /// </summary>
    public void AddFloor(bool floor = true, bool walls = true)
    {
        if (FloorCount <= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_FLOORS").Value)
        {
            Floor lowerFloor = Hospital.Instance.GetTopFloor();
            FloorData roof = m_floorData[m_floorData.Count - 1];
            Floor roofFloor = Hospital.Instance.GetRoof();

            // The roof's FloorData and renderer are removed; the roof Floor itself is kept and
            // wrapped in a new FloorData below.
            Hospital.Instance.m_floors.Remove(roofFloor);
            roof.m_mapRenderer.Destroy();
            m_floorData.Remove(roof);

            // After the roof is removed, FloorCount equals the roof's old index; with floors 0–1
            // and the roof at 2, the new floor gets 2 and the roof comes back at 3.
            Floor newFloor = new Floor(lowerFloor.m_size, FloorCount);

            newFloor.CreateOnTopOf(lowerFloor, floor, walls);
            AddFloor(newFloor, switchToNewFloor: true);
            newFloor.CopyElevatorPrefabs(lowerFloor);        // Copy elevator prefabs from the level below (if there is any)

            AddFloor(roof.m_floor, switchToNewFloor: false);

            // Rooms on the roof are renumbered to its new index.
            foreach (Room room in roof.m_floor.m_rooms)
            {
                room.m_roomPersistentData.m_floorIndex = roof.m_floor.m_floorIndex;
            }

            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_GOING_UP"));
        }

        // The top-floor achievement is given when the count including the roof reaches the maximum
        // plus one.
        if (FloorCount == Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_FLOORS").Value + 1)
        {
            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_TOP_FLOOR"));
        }
    }

    /// <summary>
    /// With fewer than 5 floors, a roof is built above the current floor and appended without
    /// switching to it.
    /// </summary>
    public void AddRoof()
    {
        if (FloorCount < 5)
        {
            Floor floor = Hospital.Instance.GetCurrentFloor();
            Floor newFloor = new Floor(floor.m_size, FloorCount);

            newFloor.CreateRoofOnTopOf(floor);
            AddFloor(newFloor, switchToNewFloor: false);
        }
    }

    /// <summary>
    /// Resets the rotation counter and counts a built object, plus one extra statistic for each
    /// matching tag; an object with several of these tags raises several statistics.
    /// </summary>
    public void UpdateObjectStatistics(GameDBObject objectType)
    {
        m_objectRotationCounter = 0;

        PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ", 1);

        if (objectType.HasTag("decoration"))
        {
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_DECORATIONS", 1);
        }

        if (objectType.HasTag("eye_test"))
        {
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_EYE_POSTER", 1);
        }

        if (objectType.HasTag("tree"))
        {
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_TREES", 1);
        }

        if (objectType.HasTag("wc"))
        {
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_TOILETS", 1);
        }

        if (objectType.HasTag("ui_trash_bins"))
        {
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_TRASH", 1);
        }

        if (objectType.HasTag("biohazard_trash"))
        {
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ_BIOTRASH", 1);
        }

        if (objectType.HasTag("satellite"))
        {
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_SATELLITES", 1);
        }
    }

    /// <summary>
    /// Composites count only toward the general built-object statistic.
    /// </summary>
    public void UpdateCompositeStatistics(GameDBCompositeObject compositeObjectType)
    {
        m_objectRotationCounter = 0;

        PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ", 1);
    }

    /// <summary>
    /// Uses the renderer of the given floor index, which must be a valid slot in m_floorData.
    /// </summary>
    public void HideLensFlare(CompositeObject compositeObject, int floorIndex)
    {
        m_floorData[floorIndex].m_mapRenderer.m_objectRenderer.HideLensFlare(compositeObject);
    }
}
