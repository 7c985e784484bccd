/*
 * Runs the second tutorial level as a string-keyed state machine held in m_stateData.m_state,
 * walking the player through foundations, room plans, walls, equipment, hiring and a second
 * department. Three inputs move it on: TUTORIAL_CLICKED_NEXT events go through SelectNextStep for
 * text-only steps, other global events in OnGlobalEvent for player actions, and ScriptUpdate polls
 * objectives every frame. Each step method shows or hides TutorialController UI elements, shows
 * one text box and ends with SwitchState, so a step's effects always come before the state that
 * waits on it. Objectives for rooms, equipment and hiring are added to m_stateData.m_objectives
 * and cleared before the next batch. The level is recorded as finished, and a last Next click
 * loads the title screen.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solrelix
{
    /// <summary>
    /// Tutorial script for level two; the state string, objectives, current level and spawned
    /// characters it uses all live in m_stateData, which comes from GlobalScript.
    /// </summary>
    public class LevelScriptTutorial02 : GlobalScript
    {
        // ******** State

        private const string STATE_IDLE = "IDLE";
        /// <summary>
        /// Each waiting state is left in exactly one of three ways: a Next click routed by
        /// SelectNextStep, a matching global event in OnGlobalEvent, or polling in ScriptUpdate.
        /// WAITING_FOUNDATIONS is the one exception and accepts both a Next click and an event.
        /// </summary>
        private const string STATE_WAITING_INTRODUCTION = "WAITING_INTRODUCTION";
        private const string STATE_WAITING_HELLO = "WAITING_HELLO";
        private const string STATE_WAITING_BUILDING_MODE = "WAITING_BUILDING_MODE";
        private const string STATE_WAITING_CATEGORIES = "WAITING_CATEGORIES";
        private const string STATE_WAITING_FOUNDATIONS = "WAITING_FOUNDATIONS";
        private const string STATE_WAITING_SUB_CATEGORIES = "WAITING_SUB_CATEGORIES";
        private const string STATE_WAITING_LOGISTICS = "WAITING_LOGISTICS";
        private const string STATE_WAITING_LOGISTICS_ROOMS = "WAITING_LOGISTICS_ROOMS";
        /// <summary>
        /// Left only when a GAME_MODE_WALLS_BUILT event arrives; the two info states after it are
        /// advanced by Next clicks.
        /// </summary>
        private const string STATE_WAITING_BUILD_WALLS = "WAITING_BUILD_WALLS";
        private const string STATE_WAITING_BUILD_WALLS_INFO = "WAITING_BUILD_WALLS_INFO";
        private const string STATE_WAITING_BUILD_WALLS_ADDITIONAL_INFO = "WAITING_BUILD_WALLS_ADDITIONAL_INFO";
        private const string STATE_WAITING_FLOOR_INFO = "WAITING_FLOOR_INFO";
        /// <summary>
        /// Left only by a GAME_MODE_ROOM_SELECTED event; SelectRoom resets the map editor before
        /// entering it.
        /// </summary>
        private const string STATE_WAITING_SELECT_ROOM = "WAITING_SELECT_ROOM";
        /// <summary>
        /// The INFO and ADDITIONAL_INFO states are text steps advanced by Next; the OBJECTIVE state
        /// is polled each frame by UpdateStateCheckRoomEquipment.
        /// </summary>
        private const string STATE_CHECK_ROOM_EQUIPMENT_INFO = "CHECK_ROOM_EQUIPMENT_INFO";
        private const string STATE_CHECK_ROOM_EQUIPMENT_ADDITIONAL_INFO = "CHECK_ROOM_EQUIPMENT_ADDITIONAL_INFO";
        private const string STATE_CHECK_ROOM_EQUIPMENT_OBJECTIVE = "CHECK_ROOM_EQUIPMENT_OBJECTIVE";
        /// <summary>
        /// Polled each frame by UpdateWaitingForDoorFix until every tutorial room type has a valid
        /// room.
        /// </summary>
        private const string STATE_WAITING_FOR_DOOR_PLACEMENT = "WAITING_FOR_DOOR_PLACEMENT";
        private const string STATE_WAITING_OPTIONAL_EQUIPMENT = "WAITING_OPTIONAL_EQUIPMENT";
        private const string STATE_WAITING_INGAME_TUTORIAL = "WAITING_INGAME_TUTORIAL";
        private const string STATE_WAITING_INGAME_TUTORIAL_HIRING = "WAITING_INGAME_TUTORIAL_HIRING";
        /// <summary>
        /// Polled each frame by UpdateStateHiringDoctor against the single hire objective added in
        /// HireDoctor.
        /// </summary>
        private const string STATE_WAITING_HIRE_DOCTOR = "WAITING_HIRE_DOCTOR";
        /// <summary>
        /// From this state through WAITING_TUTORIAL_FINISHED, ScriptUpdate runs
        /// CheckClinicManagementBlock on every frame spent in logistics mode.
        /// </summary>
        private const string STATE_WAITING_SELECT_RADIOLOGY = "WAITING_SELECT_RADIOLOGY";
        private const string STATE_WAITING_BUILD_RADIOLOGY = "WAITING_BUILD_RADIOLOGY";
        private const string STATE_WAITING_OBJECTIVES_TASK = "WAITING_OBJECTIVES_TASK";
        private const string STATE_WAITING_PREFABS_CATEGORY = "WAITING_PREFABS_CATEGORY";
        private const string STATE_WAITING_PPREFABS_CATEGORY_SELECTED = "WAITING_PPREFABS_CATEGORY_SELECTED";
        private const string STATE_WAITING_PREFABS_PLACED = "WAITING_PREFABS_PLACED";
        private const string STATE_WAITING_TUTORIAL_FINISHED = "WAITING_TUTORIAL_FINISHED";

        // ******** Data
        List<GameDBRoomType> m_listOfTutorialRooms;

        /// <summary>
        /// Builds the tutorial room list when the script is created, so the field holds a list
        /// before Activate runs.
        /// </summary>
        public LevelScriptTutorial02()
        {
            // Activate calls this again, which replaces this list with a freshly built one.
            FillListOfTutorialRooms();
        }

        // ******** Logic
        public override void Activate()
        {
            // The level is copied here because SpawnNewPatients later reads its patient count and
            // medical conditions.
            m_stateData.m_currentLevel = PlayerProfile.Instance.m_currentLevel;

            Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding = true;

            // The introduction box is shown before the state is set; the first Next click then
            // finds WAITING_INTRODUCTION and calls Hello.
            TutorialController.Instance.ShowTextBox("TUTORIAL_BUILDING_INTRODUCTION", TutorialController.Topic.NONE, true);
            // Logistics mode stays blocked until the Logistics step hides this element, and
            // HireDoctor hides it again.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockLogisitcsMode);

			// Only the presence of this tweakable entry is tested, not its value.
			bool docModeEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;

			if (docModeEnabled)
			{
				TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockDoctorMode);
			}
            // The game-mode panel stays hidden until BuildingMode shows it, so the player cannot
            // switch modes before that step.
            TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
            TutorialController.Instance.HideUIElement(TutorialUIElements.Schedules);
            // Department selectors start covered; NewDepartment uncovers Department, Emergency and
            // Radiology, BuildRadiology covers Emergency again, and TreatPatients uncovers it for
            // good.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHMdepartment);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverInsurance);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverMainPanelCategories);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartment);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectRadiology);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectMedLab);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectICU);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectGS);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartmentRest);
            // Only the campaign insurance company stays visible, and SpawnNewPatients gives every
            // patient that same company.
            InsuranceManager.Instance.HideAllInsuranceCompanies();
            InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_BUILDING"));

            TutorialController.Instance.SetPaused(true);

            m_stateData.m_tutorialLevel = true;
            FillListOfTutorialRooms();

            // Switching state comes last, after all covers and room data are in place.
            SwitchState(STATE_WAITING_INTRODUCTION);
        }

        /// <summary>
        /// Runs every frame. The time in the current state is accumulated first. The three polled
        /// states are checked before the view mode, so their polling runs in any mode. The clinic
        /// cover swap runs only in logistics mode and only from radiology selection onward.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_CHECK_ROOM_EQUIPMENT_OBJECTIVE)
            {
                UpdateStateCheckRoomEquipment();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRE_DOCTOR)
            {
                UpdateStateHiringDoctor();
            }
            else if (m_stateData.m_state == STATE_WAITING_FOR_DOOR_PLACEMENT)
            {
                UpdateWaitingForDoorFix();
            }
            else if (ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
            {
                // In earlier states, CheckClinicManagementBlock does not run, so the covers set by
                // LogisticsRooms stay as they are.
                if (m_stateData.m_state == STATE_WAITING_SELECT_RADIOLOGY ||
                    m_stateData.m_state == STATE_WAITING_BUILD_RADIOLOGY ||
                    m_stateData.m_state == STATE_WAITING_OBJECTIVES_TASK ||
                    m_stateData.m_state == STATE_WAITING_PREFABS_CATEGORY ||
                    m_stateData.m_state == STATE_WAITING_PPREFABS_CATEGORY_SELECTED ||
                    m_stateData.m_state == STATE_WAITING_PREFABS_PLACED ||
                    m_stateData.m_state == STATE_WAITING_TUTORIAL_FINISHED)
                {
                    CheckClinicManagementBlock();
                }
            }
        }

        /// <summary>
        /// Called for every TUTORIAL_CLICKED_NEXT event. It maps the current state to its next
        /// step. States not listed ignore the click, so steps that wait for a player action cannot
        /// be skipped with Next. Every state entered after a text box shown with true as the last
        /// argument appears here.
        /// </summary>
        private void SelectNextStep()
        {
            if (m_stateData.m_state == STATE_WAITING_INTRODUCTION)
            {
                Hello();
            }
            else if (m_stateData.m_state == STATE_WAITING_HELLO)
            {
                BuildingMode();
            }
            else if (m_stateData.m_state == STATE_WAITING_FOUNDATIONS)
            {
                // A Next click during WAITING_FOUNDATIONS moves on without the 400-foundation
                // count that the GAME_MODE_FOUNDATIONS_BUILT event requires.
                Categories();
            }
            else if (m_stateData.m_state == STATE_WAITING_CATEGORIES)
            {
                SubCategories();
            }
            else if (m_stateData.m_state == STATE_WAITING_SUB_CATEGORIES)
            {
                Logistics();
            }
            else if (m_stateData.m_state == STATE_WAITING_BUILD_WALLS_INFO)
            {
                BuildWallsAdditionalInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_BUILD_WALLS_ADDITIONAL_INFO)
            {
                FloorInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_FLOOR_INFO)
            {
                SelectRoom();
            }
            else if (m_stateData.m_state == STATE_CHECK_ROOM_EQUIPMENT_INFO)
            {
                EquipmentAdditionalInfo();
            }
            else if (m_stateData.m_state == STATE_CHECK_ROOM_EQUIPMENT_ADDITIONAL_INFO)
            {
                EquipmentObjective();
            }
            else if (m_stateData.m_state == STATE_WAITING_OPTIONAL_EQUIPMENT)
            {
                InGameTutorial();
            }
            else if (m_stateData.m_state == STATE_WAITING_PREFABS_PLACED)
            {
                Finished();
            }
            else if (m_stateData.m_state == STATE_WAITING_TUTORIAL_FINISHED)
            {
                EndTutorial();
            }

        }

        /// <summary>
        /// Most steps unpause the tutorial, show their text box and pause it again before switching
        /// state; Hello follows that pattern.
        /// </summary>
        private void Hello()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HELLO", TutorialController.Topic.NONE, true);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_HELLO);
        }

        /// <summary>
        /// Reveals the mode panel hidden in Activate and points the objective-colored arrow at
        /// building mode; a GAME_MODE_SWITCHED_BUILDING event then calls Foundations.
        /// </summary>
        private void BuildingMode()
        {

            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.StandardUIGameModePanel);
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowBuildingMode, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowBuildingMode);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILDING_MODE", TutorialController.Topic.BUILDING_MODE, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_BUILDING_MODE);

        }

        /// <summary>
        /// Entered from the building-mode event; it removes that step's arrow and then waits for
        /// the foundation count or a Next click.
        /// </summary>
        private void Foundations()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowBuildingMode);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_FOUNDATIONS", TutorialController.Topic.FOUNDATIONS, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_FOUNDATIONS);
        }

        private void Categories()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CATEGORIES", TutorialController.Topic.NONE, true);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_CATEGORIES);
        }

        private void SubCategories()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SUB_CATEGORIES", TutorialController.Topic.NONE, true);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_SUB_CATEGORIES);
        }

        /// <summary>
        /// Removes the logistics block set in Activate and marks the logistics button with an
        /// arrow; a GAME_MODE_SWITCHED_LOGISTICS event then calls LogisticsRooms.
        /// </summary>
        private void Logistics()
        {
            TutorialController.Instance.SetPaused(false);
            GameModePanelController.Instance.OnButtonGameClicked(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockLogisitcsMode);
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowLogisticsMode, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowLogisticsMode);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_LOGISTICS", TutorialController.Topic.LOGISTICS, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_LOGISTICS);
        }

        /// <summary>
        /// Covers the clinic panels except the mandatory room list, then adds one place-room
        /// objective per tutorial room, three in all. The state then waits for
        /// GAME_MODE_ROOM_PLAN_PLACED events, each passed to CheckFloorPlan. Unlike most steps, it
        /// does not set the pause back to true.
        /// </summary>
        private void LogisticsRooms()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowLogisticsMode);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicManagement);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHospitalizationManagement);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicStaff);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicCertainty);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicChief);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryRooms);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockRoomControl);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_LOGISTICS_ROOMS_V2", TutorialController.Topic.NONE, false);
            AddObjectivesPlaceRoom();
            SwitchState(STATE_WAITING_LOGISTICS_ROOMS);
        }

        /// <summary>
        /// Receives the database ID of each placed room plan and passes it to the inherited
        /// objective check. Only when ObjectivesComplete reports every objective done does it move
        /// on to walls.
        /// </summary>
        private void CheckFloorPlan(string roomTypeName)
        {
            ObjectiveRoomsCheck(roomTypeName);
            if (ObjectivesComplete())
            {
                Debug.Log("EventScriptTest complete!");
                BuildWalls();
                TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryRooms);
                // Clearing is required because UpdateStateCheckRoomEquipment later reads indices 0
                // to 2 and expects them to be the equip-room objectives added to an empty list.
                m_stateData.m_objectives.Clear();
            }
        }

        /// <summary>
        /// Shows arrows at the wall tool and construction tools; a GAME_MODE_WALLS_BUILT event then
        /// calls BuildWallsInfo.
        /// </summary>
        private void BuildWalls()
        {
            TutorialController.Instance.SetPaused(false);
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowWalls, color);
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowConstructionTools, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowWalls);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowConstructionTools);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILD_WALLS", TutorialController.Topic.WALLS, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_BUILD_WALLS);
        }

        /// <summary>
        /// Removes the wall arrows. From here, three Next clicks lead through walls info,
        /// additional info and floor info to SelectRoom.
        /// </summary>
        private void BuildWallsInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowWalls);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowConstructionTools);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WALLS_INFO", TutorialController.Topic.WALLS, true);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_BUILD_WALLS_INFO);
        }

        private void BuildWallsAdditionalInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WALLS_ADDITIONAL_INFO", TutorialController.Topic.WALLS, true);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_BUILD_WALLS_ADDITIONAL_INFO);
        }

        /// <summary>
        /// Leaves the tutorial unpaused after the text box, as the equipment info steps also do.
        /// </summary>
        private void FloorInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_FLOOR_INFO", TutorialController.Topic.PLACEMENT, true);
            SwitchState(STATE_WAITING_FLOOR_INFO);
        }

        /// <summary>
        /// Returns the map editor to a neutral state before asking the player to select a room. It
        /// does this by ending any move in progress or dropping a character being placed. It also
        /// clears the floor prefab, resets the editor controls and removes the bottom panel tool
        /// highlights, with -1 meaning none.
        /// </summary>
        private void SelectRoom()
        {
            //finish moving object if player is moving something in the scene. Avoid crashes
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
            {
                MapEditorController.sm_instance.m_objectMover.CancelMoveObject();
            }
            else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter)
            {
                // The pending hire is dropped and the game mode is switched back, so the character
                // is not left half-placed.
                HiringManager.Instance.HiredCharacter = null;
                GameModePanelController.Instance.OnButtonGameClicked(false);
            }
            if (MapEditorController.sm_instance.CurrentFloorRenderer != null)
            {
                MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
            }

            MapEditorUIController.Instance.ResetControls();

            // The building panel may not exist at this point, so the highlight reset is skipped
            // when it is null.
            if (BuildingPanelController.Instance != null)
            {
                BuildingPanelController.Instance.SetBottomWallPanelToolHighlight(-1);
                BuildingPanelController.Instance.SetBottomFoundationsPanelToolHighlight(-1);
            }

            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SELECT_ROOM", TutorialController.Topic.NONE, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_SELECT_ROOM);
        }

        /// <summary>
        /// Reached from a GAME_MODE_ROOM_SELECTED event. Two Next clicks lead through the
        /// additional info to EquipmentObjective.
        /// </summary>
        private void EquipmentInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EQUIPMENT_INFO", TutorialController.Topic.EQUIPMENT, true);
            SwitchState(STATE_CHECK_ROOM_EQUIPMENT_INFO);
        }

        private void EquipmentAdditionalInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EQUIPMENT_ADDITIONAL_INFO", TutorialController.Topic.EQUIPMENT, true);
            SwitchState(STATE_CHECK_ROOM_EQUIPMENT_ADDITIONAL_INFO);
        }

        /// <summary>
        /// Adds one equip-room objective per tutorial room to the list cleared in CheckFloorPlan,
        /// shows the objectives panel and enters the polled state.
        /// </summary>
        private void EquipmentObjective()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EQUIPMENT_OBJECTIVE", TutorialController.Topic.EQUIPMENT, false);
            AddObjectivesEquipRoom();
            TutorialController.Instance.ShowUIElement(TutorialUIElements.EventsAndObjectives);
            SwitchState(STATE_CHECK_ROOM_EQUIPMENT_OBJECTIVE);
        }

        /// <summary>
        /// Indices 0, 1 and 2 match the toilet, waiting room and doctor's office objectives in
        /// FillListOfTutorialRooms order. The list must hold exactly those three at the start, so
        /// changing the room list means changing these checks. With all three done, the rooms must
        /// also be reachable. If not, the door text is shown and the script waits in the door-fix
        /// state.
        /// </summary>
        private void UpdateStateCheckRoomEquipment()
        {
            if (CustomObjectiveComplete(m_stateData.m_objectives[0])
                && CustomObjectiveComplete(m_stateData.m_objectives[1])
                && CustomObjectiveComplete(m_stateData.m_objectives[2]))
            {
                if (CheckRoomAccesibility() == false)
                {
                    TutorialController.Instance.SetPaused(false);
                    TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DOOR_PLACEMENT", TutorialController.Topic.EQUIPMENT, false);
                    TutorialController.Instance.SetPaused(true);
                    // Objectives are cleared only together with the state change, so this method
                    // stops running before it could read a list that is now empty.
                    m_stateData.m_objectives.Clear();
                    SwitchState(STATE_WAITING_FOR_DOOR_PLACEMENT);
                }
                else
                {
                    ContinueToIngameTutorial();
                }
            }
        }

        /// <summary>
        /// Polled every frame until CheckRoomAccesibility finds a valid room for each tutorial room
        /// type; there is no timeout.
        /// </summary>
        private void UpdateWaitingForDoorFix()
        {
            if (CheckRoomAccesibility())
            {
                ContinueToIngameTutorial();
            }
        }

        

        /// <summary>
        /// Shared by both equipment outcomes. The clear removes the three equip objectives on the
        /// direct path and has no effect after the door path. A Next click then calls
        /// InGameTutorial.
        /// </summary>
        private void ContinueToIngameTutorial()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_OPTIONAL_EQUIPMENT", TutorialController.Topic.EQUIPMENT, true);
            TutorialController.Instance.SetPaused(true);
            m_stateData.m_objectives.Clear();
            SwitchState(STATE_WAITING_OPTIONAL_EQUIPMENT);
        }

        /// <summary>
        /// Points at the in-game tutorial button; a GAME_MODE_INGAME_TUTORIAL_CLICKED event then
        /// calls InGameTutorialHiring.
        /// </summary>
        private void InGameTutorial()
        {
            TutorialController.Instance.SetPaused(false);
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowIngameTutorial, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowIngameTutorial);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_INGAME_TUTORIAL", TutorialController.Topic.INGAME_TUTORIAL, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_INGAME_TUTORIAL);
        }

        private void InGameTutorialHiring()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowIngameTutorial);
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowIngameTutorialHiring, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowIngameTutorialHiring);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_INGAME_TUTORIAL_HIRING", TutorialController.Topic.HIRING, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_INGAME_TUTORIAL_HIRING);
        }

        /// <summary>
        /// Unblocks logistics mode and the clinic staff panel, forces the editor to floor 0 and
        /// adds a single hire objective for a doctor to the emptied list. The state is then polled
        /// by UpdateStateHiringDoctor.
        /// </summary>
        private void HireDoctor()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowIngameTutorialHiring);
            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockLogisitcsMode);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverClinicStaff);
            MapEditorController.sm_instance.ForceFloor(0);

            m_stateData.m_objectives.Add(
                new ObjectiveHireEmployee(SolrelixTypes.CharacterDoctor)
            );
            SwitchState(STATE_WAITING_HIRE_DOCTOR);
        }

        /// <summary>
        /// Once the single hire objective is complete, the list is cleared so the later steps start
        /// with no objectives.
        /// </summary>
        private void UpdateStateHiringDoctor()
        {
            if (ObjectivesComplete())
            {
                m_stateData.m_objectives.Clear();
                NewDepartment();
            }
        }

        /// <summary>
        /// Unlocks the radiology department and uncovers the Department, Emergency and Radiology
        /// selectors along with the hiring card. The map must contain a radiology department,
        /// because the lookup result is used with no null check. The state then waits for radiology
        /// to be chosen while in logistics mode.
        /// </summary>
        private void NewDepartment()
        {
            TutorialController.Instance.SetPaused(false);
            GameDBDepartment departmentType = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentType);
            department.Unlock();
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSwitchDepartment, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSwitchDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectRadiology);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_SELECT_RADIOLOGY", TutorialController.Topic.DEPARTMENTS, false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHiringCard);
            GameModePanelController.Instance.OnButtonGameClicked(false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_SELECT_RADIOLOGY);
        }

        /// <summary>
        /// Re-covers the Emergency selector and shows the mandatory rooms arrow. A
        /// FUNCTIONAL_CLINIC_AT_DEPARTMENT event for radiology then calls TreatPatients.
        /// </summary>
        private void BuildRadiology()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSwitchDepartment);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryRooms);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILD_RADIOLOGY", TutorialController.Topic.DEPARTMENTS, false);
            SwitchState(STATE_WAITING_BUILD_RADIOLOGY);
        }

        /// <summary>
        /// Uncovers Emergency, sets normal game speed, hides the mandatory rooms arrow and spawns
        /// the level's patients right away, without the one-hour delay. A PATIENTS_TREATED event
        /// then calls PrefabCategory.
        /// </summary>
        private void TreatPatients()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHiringCard);
            GameModePanelController.Instance.OnButtonGameClicked(false);
            GameTimeController.Instance.OnGameSpeedNormal();
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryRooms);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_PATIENTS", TutorialController.Topic.NONE, false);

            SpawnNewPatients(immediately: true);

            SwitchState(STATE_WAITING_OBJECTIVES_TASK);
        }

        /// <summary>
        /// Two arrows are shown: the category arrow in the objective color and the placement arrow
        /// in the info color. The info arrow stays until PrefabPlaced hides it.
        /// </summary>
        private void PrefabCategory()
        {
            TutorialController.Instance.SetPaused(false);
            Color color = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPrefabs, color);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPrefabs);
            Color color2 = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPrefabsPlace, color2);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPrefabsPlace);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PREFABS_CATEGORY", TutorialController.Topic.PREFABS, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_PREFABS_CATEGORY);
        }

        /// <summary>
        /// Removes the category arrow; a GAME_MODE_PREFAB_PLACED event then calls PrefabPlaced.
        /// </summary>
        private void PrefabCategorySelected()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPrefabs);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PREFAB_CATEGORY_SELECTED", TutorialController.Topic.PREFABS, false);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_PPREFABS_CATEGORY_SELECTED);
        }

        /// <summary>
        /// Switches back to game mode and removes the placement arrow; a Next click then calls
        /// Finished.
        /// </summary>
        private void PrefabPlaced()
        {
            TutorialController.Instance.SetPaused(false);
            GameModePanelController.Instance.OnButtonGameClicked(false);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPrefabsPlace);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_PREFAB_PLACED", TutorialController.Topic.PREFABS, true);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_WAITING_PREFABS_PLACED);
        }

        /// <summary>
        /// The achievement and campaign completion are recorded here, before the final Next click,
        /// so the level counts as finished even if the title screen is never reached through
        /// EndTutorial.
        /// </summary>
        private void Finished()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TUTORIAL_2_FINISHED", TutorialController.Topic.NONE, true);
            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_2")); //Level is completed!
            PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_02"));
            SwitchState(STATE_WAITING_TUTORIAL_FINISHED);
        }

        /// <summary>
        /// Destroys the in-game menu and sets the profile flag for the campaign panel before
        /// loading the title_screen scene.
        /// </summary>
        private void EndTutorial()
        {
            InGameMenuController.Instance.Destroy();
            PlayerProfile.Instance.m_campaingPanel = true;
            SceneManager.LoadScene("title_screen");
        }

        /// <summary>
        /// Reports idle only while the state is STATE_IDLE.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// Runs every frame in logistics mode during the late states and swaps between two sets of
        /// covers based on the active department. Any other department gets the general
        /// room-control, certainty and chief covers and loses the mandatory rooms arrow. Radiology
        /// gets the radiology-specific covers instead. Because it runs every frame, it overrides
        /// what the step methods showed or hid for these elements.
        /// </summary>
        private void CheckClinicManagementBlock()
        {
            if (Hospital.Instance.GetActiveDepartment().GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
            {
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockRoomControl);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicCertainty);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicChief);
                TutorialController.Instance.HideUIElement(TutorialUIElements.CoverBlockRoomControlRadiology);
                TutorialController.Instance.HideUIElement(TutorialUIElements.CoverClinicCertaintyRadiology);
                TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryRooms);
            }
            else
            {
                TutorialController.Instance.HideUIElement(TutorialUIElements.CoverBlockRoomControl);
                TutorialController.Instance.HideUIElement(TutorialUIElements.CoverClinicCertainty);
                TutorialController.Instance.HideUIElement(TutorialUIElements.CoverClinicChief);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockRoomControlRadiology);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverClinicCertaintyRadiology);
                // The arrow comes back only while the radiology clinic is still being built; after
                // TreatPatients the state has moved on, so it stays hidden.
                if (m_stateData.m_state == STATE_WAITING_BUILD_RADIOLOGY)
                {
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryRooms);
                }
            }
        }

        /// <summary>
        /// Returns true only when each tutorial room type has a valid room in the active
        /// department, and stops at the first missing one. With an empty room list it would return
        /// true.
        /// </summary>
        private bool CheckRoomAccesibility()
        {
            foreach (GameDBRoomType roomType in m_listOfTutorialRooms)
            {
                Room room = MapScriptInterface.Instance.FindValidRoomWithType(roomType, MapScriptInterface.Instance.GetActiveDepartment());
                if (room == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one objective per tutorial room, in list order.
        /// </summary>
        private void AddObjectivesPlaceRoom()
        {
            foreach (GameDBRoomType roomType in m_listOfTutorialRooms)
            {
                m_stateData.m_objectives.Add(
                    new ObjectivePlaceRoom(roomType)
                );
            }

        }

        private void AddObjectivesEquipRoom()
        {
            foreach (GameDBRoomType roomType in m_listOfTutorialRooms)
            {
                m_stateData.m_objectives.Add(
                    new ObjectiveEquipRoom(roomType)
                );
            }
        }

        /// <summary>
        /// Builds a new list each call in a fixed order: toilet, waiting room, doctor's office.
        /// UpdateStateCheckRoomEquipment relies on this order through its indices 0 to 2.
        /// </summary>
        private void FillListOfTutorialRooms()
        {
            m_listOfTutorialRooms = new List<GameDBRoomType>();
            GameDBRoomType roomTypeToilet = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WC");
            m_listOfTutorialRooms.Add(roomTypeToilet);
            GameDBRoomType roomTypeWaitingRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
            m_listOfTutorialRooms.Add(roomTypeWaitingRoom);
            GameDBRoomType roomTypeDoc = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE");
            m_listOfTutorialRooms.Add(roomTypeDoc);
        }


        /// <summary>
        /// Each case acts only in the state that expects its event and ignores the event in any
        /// other state. The exception is TUTORIAL_CLICKED_NEXT, which always goes to
        /// SelectNextStep.
        /// </summary>
        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch (globalEvent.m_eventType)
            {
                case GlobalEventType.GAME_MODE_SWITCHED_BUILDING:
                    if (m_stateData.m_state == STATE_WAITING_BUILDING_MODE)
                    {
                        Foundations();
                    }
                    break;
                case GlobalEventType.GAME_MODE_FOUNDATIONS_BUILT:
                    // The count is taken on every foundations event, even when the state does not
                    // match.
                    int numberOfFoundations = MapScriptInterface.Instance.CountFoundations();
                    // Needs at least 400 foundations. For example, at 399 the state stays, and the
                    // next GAME_MODE_FOUNDATIONS_BUILT event counts again.
                    if (m_stateData.m_state == STATE_WAITING_FOUNDATIONS && numberOfFoundations >= 400)
                    {
                        Categories();
                    }
                    break;
                // One event serves two states. The two checks are separate ifs, and LogisticsRooms
                // leaves the state at WAITING_LOGISTICS_ROOMS, so the radiology check cannot also
                // fire on the same event.
                case GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS:
                    if (m_stateData.m_state == STATE_WAITING_LOGISTICS)
                    {
                        LogisticsRooms();
                    }
                    if (m_stateData.m_state == STATE_WAITING_SELECT_RADIOLOGY && globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
                    {
                        BuildRadiology();
                    }
                    break;
                case GlobalEventType.GAME_MODE_DEPARTMENT_SWITCHED:
                    // Switching to radiology while in another view mode does not advance here; the
                    // later switch to logistics with radiology is caught by the
                    // GAME_MODE_SWITCHED_LOGISTICS case instead.
                    if (m_stateData.m_state == STATE_WAITING_SELECT_RADIOLOGY && globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY")
                        && ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
                    {
                        BuildRadiology();
                    }
                    break;

                case GlobalEventType.GAME_MODE_ROOM_PLAN_PLACED:
                    if (m_stateData.m_state == STATE_WAITING_LOGISTICS_ROOMS)
                    {
                        // The event's database ID is passed as the room type name that the
                        // objectives are checked against.
                        CheckFloorPlan(globalEvent.m_databaseID);
                    }
                    break;

                case GlobalEventType.GAME_MODE_WALLS_BUILT:
                    if (m_stateData.m_state == STATE_WAITING_BUILD_WALLS)
                    {
                        BuildWallsInfo();
                    }
                    break;
                case GlobalEventType.GAME_MODE_ROOM_SELECTED:
                    if (m_stateData.m_state == STATE_WAITING_SELECT_ROOM)
                    {
                        EquipmentInfo();
                    }
                    break;

                case GlobalEventType.GAME_MODE_PREFAB_CATEGORY_SELECTED:
                    if (m_stateData.m_state == STATE_WAITING_PREFABS_CATEGORY)
                    {
                        PrefabCategorySelected();
                    }
                    break;
                case GlobalEventType.GAME_MODE_PREFAB_PLACED:
                    if (m_stateData.m_state == STATE_WAITING_PPREFABS_CATEGORY_SELECTED)
                    {
                        PrefabPlaced();
                    }
                    break;

                case GlobalEventType.GAME_MODE_INGAME_TUTORIAL_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_INGAME_TUTORIAL)
                    {
                        InGameTutorialHiring();
                    }
                    break;

                case GlobalEventType.GAME_MODE_INGAME_TUTORIAL_HIRING_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_INGAME_TUTORIAL_HIRING)
                    {
                        HireDoctor();
                    }
                    break;

                case GlobalEventType.FUNCTIONAL_CLINIC_AT_DEPARTMENT:
                    if (m_stateData.m_state == STATE_WAITING_BUILD_RADIOLOGY && globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
                    {
                        TreatPatients();
                    }
                    break;

                case GlobalEventType.PATIENTS_TREATED:
                    if (m_stateData.m_state == STATE_WAITING_OBJECTIVES_TASK)
                    {
                        PrefabCategory();
                    }
                    break;

                case GlobalEventType.TUTORIAL_CLICKED_NEXT:
                    SelectNextStep();
                    break;

            }
        }

        /// <summary>
        /// There is no state check, so every day shift spawns the level's patients at any point in
        /// the tutorial, with the default one-hour delay.
        /// </summary>
        public override void OnShiftStart(Shift shift)
        {
            if (shift == Shift.DAY)
            {
                SpawnNewPatients();
            }
        }

        /// <summary>
        /// Creates PatientCount mobile patients on the ground floor at random spawn positions.
        /// Patient i gets medical condition i, so MedicalConditions must hold at least PatientCount
        /// entries. Each patient is added to the floor and tracked in m_stateData.m_characters.
        /// </summary>
        private void SpawnNewPatients(bool immediately = false)
        {
            Floor groundFloor = Hospital.Instance.GetGroundFloor();

            for (int i = 0; i < m_stateData.m_currentLevel.Entry.PatientCount; i++)
            {
                Vector2i position = MapScriptInterface.Instance.GetRandomSpawnPosition();
                Entity patient = SolrelixEntityFactory.CreateCharacterPatient(
                    groundFloor,
                    position,
                    m_stateData.m_currentLevel.Entry.MedicalConditions[i].Entry,
                    PatientMobility.MOBILE,
                    Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_BUILDING"));

                float immediateRelativeTime = 0;
                if (immediately)
                {
                    // Random.Range with integers excludes the upper bound, so 0, 1 or 2 is added
                    // to i. For example, at 8.0 hours with i = 2 and a roll of 1, the visit time
                    // is 8.0 + 3 × 0.016 = 8.048 hours.
                    immediateRelativeTime = DayTime.Instance.GetDayTimeHours() + (i + Random.Range(0, 3)) * 0.016f; // ~ 1 minute in real life
                }
                else
                {
                    // Same spread plus one hour: the same example gives 9.048 hours.
                    immediateRelativeTime = DayTime.Instance.GetDayTimeHours() + 1 + (i + Random.Range(0, 3)) * 0.016f; // ~ 1 minute in real life
                }
                patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = immediateRelativeTime;
                // Marks the patient as spawned by the level script.
                patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;

                groundFloor.AddCharacter(patient);
                m_stateData.m_characters.Add(patient);
            }
        }


    }

}
