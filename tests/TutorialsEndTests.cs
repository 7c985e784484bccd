using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Tutorials 02 and 03 played from the Campaign tab to their ends.
public class TutorialsEndTests
{
    static string State(GlobalScript script) { return script.m_stateData.m_state; }

    // A department's button on the department bar, its list opened by the current department's
    // button (which opens the department card too).
    internal static void PickOnBar(Department department)
    {
        int index = Hospital.Instance.m_departments.IndexOf(department);
        BuildingPanelTests.Invoke(SelectDepartmentIconPanelController.Instance.m_departmentManagementButton.GetComponent<Button>());
        BuildingPanelTests.Invoke(SelectDepartmentIconPanelController.Instance.m_mainPanel.GetComponentsInChildren<Button>(true)
            .Single(b => b.GetComponent<RectTransform>().anchoredPosition.x == 80 + 30 * index));
        Assert.Equal(department, Hospital.Instance.GetActiveDepartment());
    }

    // The logistics view's panel of a workspace (a desk): its day slot, the picker's hire button,
    // the first candidate's card; the one hired stands at the desk.
    static Entity HireAtWorkspace(TileObject desk)
    {
        GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        LogisticsWorkspacePanelController workspace = LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>();
        workspace.m_buttonAssign.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        LogisticsUIController.Instance.m_selectCharactersPanel.GetComponentInChildren<IconButtonController>().GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        HiringPanelController hiring = MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
        hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0].m_buttonHire.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        return desk.m_state.m_workspaceOwnerDay.GetEntity();
    }

    // J61: tutorial 02 from the Campaign tab on its map (the empty lot saved by the game, the
    // emergency department first): foundations, the clinic's rooms from the logistics room list,
    // walls, a room picked, its equipment, a door the walled WC lacks, the in-game hiring tutorial,
    // a doctor hired, radiology picked on the department bar and built (its X-ray room, a
    // radiologist at its desk), the level's patients treated, a shipped layout placed; its last
    // Next leads back to the title's Campaign tab, the level finished.
    [Fact]
    public void Tutorial02IsPlayedToItsEnd()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() =>
        {
            UnityEngine.Random.InitState(1);
            GlobalScript script = LevelsRunTests.StartLevel("LEVEL_TUTORIAL_02", "Welcome! Here you build your first clinic.");
            EngineLoop.FrameStep = 0.1f;
            LevelsRunTests.Next(2);
            BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
            Assert.Equal("WAITING_FOUNDATIONS", State(script));
            BuildingTests.Click(BuildingTests.Panel.m_buttonFoundations);
            // Beside the grass strip along the lot's edge, where patients walk in.
            BuildingPanelTests.PanTo(45, 12);
            Input.SetAxis("Horizontal", 0f);
            Input.SetAxis("Vertical", 0f);
            BuildingTests.Drag(36, 3, 55, 12);
            BuildingTests.Drag(36, 13, 55, 22);
            Assert.Equal("WAITING_CATEGORIES", State(script));
            LevelsRunTests.Next(2);
            Assert.Equal("WAITING_LOGISTICS", State(script));
            GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.Equal("WAITING_LOGISTICS_ROOMS", State(script));
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            Assert.Equal(emergency, Hospital.Instance.GetActiveDepartment());
            foreach (var r in new[] { Tuple.Create("ROOM_TYPE_RECEPTION", 38, 5, 41, 8), Tuple.Create("ROOM_TYPE_WC", 38, 12, 40, 14), Tuple.Create("ROOM_TYPE_WAITING", 43, 5, 47, 9), Tuple.Create("ROOM_TYPE_DOCTORS_OFFICE", 49, 5, 52, 8) })
            {
                BuildingPanelTests.ListButton(MapEditorUIController.Instance.m_roomPanel, r.Item1).onClick.Invoke();
                EngineLoop.RunFrames(2);
                BuildingTests.Drag(r.Item2, r.Item3, r.Item4, r.Item5);
            }
            Assert.Equal("WAITING_BUILD_WALLS", State(script));
            BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
            BuildingTests.Click(BuildingTests.Panel.m_buttonWalls);
            BuildingTests.Click(BuildingTests.Panel.m_buttonWallsRectangle);
            BuildingTests.Drag(38, 12, 40, 14);
            Assert.Equal("WAITING_BUILD_WALLS_INFO", State(script));
            LevelsRunTests.Next(3);
            Assert.Equal("WAITING_SELECT_ROOM", State(script));
            BuildingTests.Press(45, 7);
            Assert.Equal("CHECK_ROOM_EQUIPMENT_INFO", State(script));
            LevelsRunTests.Next(2);
            Assert.Equal("CHECK_ROOM_EQUIPMENT_OBJECTIVE", State(script));
            BuildingTests.Click(BuildingTests.Panel.m_buttonObjects);
            foreach (var o in new[] { Tuple.Create("OBJECT_RECEPTION_DESK", 39, 6), Tuple.Create("OBJECT_TOILET", 39, 14), Tuple.Create("OBJECT_CHAIR", 44, 6), Tuple.Create("OBJECT_DOCTORS_DESK", 50, 6) })
            {
                BuildingPanelTests.ListButton(MapEditorUIController.Instance.m_objectPanel, o.Item1).onClick.Invoke();
                EngineLoop.RunFrames(2);
                BuildingTests.Press(o.Item2, o.Item3);
            }
            EngineLoop.RunFrames(2);
            // The rooms are equipped, but the walled WC has no door: the script asks for one.
            Assert.Equal("WAITING_FOR_DOOR_PLACEMENT", State(script));
            BuildingTests.Click(BuildingTests.Panel.m_buttonDoors);
            BuildingTests.TypeButton(MapEditorUIController.Instance.m_doorPanel, "DOOR_DEFAULT");
            BuildingTests.Press(38, 13);
            Assert.Equal("WAITING_OPTIONAL_EQUIPMENT", State(script));
            LevelsRunTests.Next(1);
            Assert.Equal("WAITING_INGAME_TUTORIAL", State(script));
            // The in-game tutorials' button, then the hiring tutorial in its list.
            TutorialController.Instance.m_buttonTutorial.GetComponentInChildren<IconButtonController>().OnClick();
            EngineLoop.RunFrames(2);
            Assert.Equal("WAITING_INGAME_TUTORIAL_HIRING", State(script));
            TutorialInGameListController list = TutorialController.Instance.m_ingameTutorialListPanel.GetComponent<TutorialInGameListController>();
            list.m_tutorialButtons[1].GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.Equal("WAITING_HIRE_DOCTOR", State(script));
            // A doctor from the department heading's hire button, put down in the office.
            DepartmentHeadingController heading = (DepartmentHeadingController)UnityEngine.Object.FindObjectsOfType(typeof(DepartmentHeadingController))[0];
            heading.m_buttonHire.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            HiringPanelController hiring = MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
            hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0].m_buttonHire.GetComponent<Button>().onClick.Invoke();
            StaffingTests.ClickTile(51, 7);
            EngineLoop.RunFrames(2);
            Assert.Equal("WAITING_SELECT_RADIOLOGY", State(script));
            // Radiology, opened by the script, picked on the department bar in the logistics view.
            Department radiology = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"));
            PickOnBar(radiology);
            GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            Assert.Equal("WAITING_BUILD_RADIOLOGY", State(script));
            BuildingPanelTests.ListButton(MapEditorUIController.Instance.m_roomPanel, "ROOM_TYPE_XRAY").onClick.Invoke();
            EngineLoop.RunFrames(2);
            BuildingTests.Drag(38, 17, 41, 20);
            // A desk for its lab specialist, and a radiologist hired at its workspace.
            BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
            BuildingTests.Click(BuildingTests.Panel.m_buttonObjects);
            BuildingPanelTests.ListButton(MapEditorUIController.Instance.m_objectPanel, "OBJECT_DOCTORS_DESK").onClick.Invoke();
            EngineLoop.RunFrames(2);
            BuildingTests.Press(39, 18);
            Entity radiologist = HireAtWorkspace(BuildingTests.ObjectAt(39, 18));
            Assert.True(radiologist.GetComponent<EmployeeComponent>().HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_RADIOLOGY")));
            // Radiology works: the script sends the level's patients to the emergency clinic, whose
            // reception desk gets a receptionist the same way.
            Assert.Equal("WAITING_OBJECTIVES_TASK", State(script));
            PickOnBar(emergency);
            HireAtWorkspace(BuildingTests.ObjectAt(39, 6));
            // Back to the game (the building and logistics views stop its time), at its fastest speed.
            GameModePanelController.Instance.m_buttonGame.GetComponent<Button>().onClick.Invoke();
            MainPanelController main = (MainPanelController)UnityEngine.Object.FindObjectsOfType(typeof(MainPanelController))[0];
            main.m_buttonTime10x.GetComponent<IconButtonController>().OnClick();
            Assert.True(SandboxTests.RunUntil(() => State(script) != "WAITING_OBJECTIVES_TASK", 2500));
            Assert.Equal(1, Hospital.Instance.m_state.m_dailyStatistics.m_treatedPatients);
            Assert.Equal("WAITING_PREFABS_CATEGORY", State(script));
            // A waiting room for the emergency department as a shipped layout, from the building
            // panel's layouts (the general rooms').
            BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
            BuildingTests.Click(BuildingTests.Panel.m_buttonPrefabPlace);
            Assert.Equal("WAITING_PPREFABS_CATEGORY_SELECTED", State(script));
            BuildingTests.Click(BuildingTests.Panel.m_departmentPrefabButtons[0].transform.Find("DepartmentPrefabIcon").gameObject);
            MapEditorUIController.Instance.m_prefabButtons.Single().GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            BuildingTests.Press(48, 14);
            Assert.Equal("WAITING_PREFABS_PLACED", State(script));
            LevelsRunTests.Next(1);
            Assert.Equal("WAITING_TUTORIAL_FINISHED", State(script));
            Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_02")));
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_2")));
            // The title opens on its Campaign tab, tutorial 02 marked finished, tutorial 03 next.
            TitleScreenNewGameController campaigns = LevelsEndTests.CampaignTabAfterTheLastNext();
            MapPanelController[] levels = campaigns.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>();
            Assert.True(levels.Single(b => b.m_level.m_id.ToString() == "LEVEL_TUTORIAL_02").m_iconState.activeSelf);
            MapPanelController next = levels.Single(b => b.m_level.m_id.ToString() == "LEVEL_TUTORIAL_03");
            next.GetComponent<Button>().onClick.Invoke();
            Assert.True(next.m_selectionMarker.activeSelf);
        }));
    }

    // J61: tutorial 03 from the Campaign tab to its end, on its map (saved by the game: the emergency
    // clinic's rooms with their desks and a receptionist, its trauma center with a transport bed and
    // a stretcher, its on-call room with a desk, an elevator, the first floor with the general
    // surgery department's clinic and hospitalization rooms, an ambulance on its lot): the
    // department card, a doctor hired from the office's workspace and his card, the hospital
    // management tools, the surgery department viewed, its staff hired and its wards equipped; the
    // script brings its ambulance patient, whom the ambulance delivers to emergency's trauma center
    // (emergency picked on the department bar); the patient taken under control on his card, an
    // emergency doctor hired on call at the on-call room's workspace for his stabilization, his
    // diagnosis picked, his department changed to general surgery, where he is put to bed; the last
    // texts: the level finished, back to the title's Campaign tab.
    [Fact]
    public void Tutorial03IsPlayedToItsEnd()
    {
        SandboxTests.RunLogged(() =>
        {
            GlobalScript script = LevelsRunTests.StartLevel("LEVEL_TUTORIAL_03", "Welcome! Here you learn to manage your hospital.");
            GameDBCampaignLevel level = Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_03");
            Assert.False(PlayerProfile.Instance.IsCampaignLevelFinished(level));
            EngineLoop.FrameStep = 0.1f;
            // The map's ambulance, parked on its lot.
            Assert.Equal(1, AmbulanceManager.Instance.GetAmbulanceCount());
            LevelsRunTests.Next(2);
            Assert.Equal("WAITING_DEPARTMENT_CARD_OPEN", State(script));
            SelectDepartmentIconPanelController.Instance.m_departmentManagementButton.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            LevelsRunTests.Next(4);
            Assert.Equal("WAITING_HIRING", State(script));
            // The office's workspace in the logistics view: its day slot, the picker's hire button.
            TileObject desk = MapScriptInterface.Instance.GetActiveDepartment().m_departmentPersistentData.m_objects.Select(o => o.GetEntity())
                .First(o => o.m_state.m_gameDBObject.Entry.DatabaseID.ToString() == "OBJECT_DOCTORS_DESK" && MapScriptInterface.Instance.GetRoomAt(o.m_state.m_position, 0).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString() == "ROOM_TYPE_DOCTORS_OFFICE");
            LogisticsWorkspacePanelController workspace = LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>();
            workspace.m_buttonAssign.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            LogisticsUIController.Instance.m_selectCharactersPanel.GetComponentInChildren<IconButtonController>().GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("WAITING_HIRING_SELECTED", State(script));
            LevelsRunTests.Next(3);
            Assert.Equal("WAITING_EMPLOYEE_CARD", State(script));
            HiringPanelController hiring = MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
            hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0].m_buttonHire.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>().m_button.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("WAITING_EMPLOYEE_CARD_LEVELS", State(script));
            LevelsRunTests.Next(5);
            Assert.Equal("WAITING_MANAGEMENT_TOOLS", State(script));
            MainPanelController main = (MainPanelController)UnityEngine.Object.FindObjectsOfType(typeof(MainPanelController))[0];
            main.m_buttonHospitalManagementDepartments.GetComponent<IconButtonController>().OnClick();
            EngineLoop.RunFrame();
            Assert.Equal("WAITING_MANAGEMENT_TOOLS_OPENED", State(script));
            LevelsRunTests.Next(2);
            Assert.Equal("WAITING_HIDE_ARROW_GS", State(script));
            Department surgery = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT"));
            PickOnBar(surgery);
            GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(4);
            Assert.Equal("WAITING_DEPARTMENT_HOSPITALIZATION", State(script));
            Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
            // The surgery department's staff, as the script asks: desks in the on-call room and
            // the nurses' station, a stretcher and a bed in the high-priority ward, a doctor at the
            // office's desk, a surgeon, an assistant and an anesthesiologist on call, a nurse at
            // the station.
            PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 48, 5, Direction.SW);
            PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 50, 5, Direction.SW);
            PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 48, 7, Direction.SE);
            PatientVisitTests.Object("OBJECT_NURSES_DESK", 45, 6, Direction.SW);
            PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 40, 11, Direction.SW);
            PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 39, 13, Direction.SW);
            // Each hired at his workspace in the logistics view: its day slot, on the hiring panel
            // the role's filter button, a card the desk takes (the room's required skill, above level 1) hired.
            AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[surgery.GetDepartmentType()];
            Action<Func<TileObject, bool>, GameObject, System.Collections.Generic.List<Entity>> hire = (at, role, pool) =>
            {
                TileObject workspaceDesk = surgery.m_departmentPersistentData.m_objects.Select(o => o.GetEntity()).Single(at);
                Assert.True(SandboxTests.RunUntil(() => LogisticsUIController.Instance.m_workspacePanels.ContainsKey(workspaceDesk), 20));
                LogisticsUIController.Instance.m_workspacePanels[workspaceDesk].GetComponent<LogisticsWorkspacePanelController>().m_buttonAssign.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                LogisticsUIController.Instance.m_selectCharactersPanel.GetComponentInChildren<IconButtonController>().GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                Assert.True(role.activeInHierarchy);
                role.GetComponentInChildren<Button>().onClick.Invoke();
                EngineLoop.RunFrame();
                GameDBRoomType room = MapScriptInterface.Instance.GetRoomAt(workspaceDesk.m_state.m_position, 1).m_roomPersistentData.m_roomType.Entry;
                int offered = pool.FindIndex(c => (room.RequiredSkill == null || c.GetComponent<EmployeeComponent>().HasSkill(room.RequiredSkill.Entry))
                    && c.GetComponent<EmployeeComponent>().m_state.m_level > 1);
                Assert.InRange(offered, 0, 3);
                Entity hired = pool[offered];
                hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[offered].m_buttonHire.GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrames(2);
                Assert.True(surgery.m_departmentPersistentData.m_doctors.Contains((EntityIDPointer<Entity>)hired) || surgery.m_departmentPersistentData.m_nurses.Contains((EntityIDPointer<Entity>)hired));
            };
            hire(o => o.m_state.m_position.m_x == 48 && o.m_state.m_position.m_y == 5, hiring.m_doctorCharacters[2], candidates.m_availableSurgeons);
            hire(o => o.m_state.m_position.m_x == 50 && o.m_state.m_position.m_y == 5, hiring.m_doctorCharacters[1], candidates.m_availableAdvancedDiagnoses);
            hire(o => o.m_state.m_position.m_x == 48 && o.m_state.m_position.m_y == 7, hiring.m_doctorCharacters[3], candidates.m_availableAnesteziologists);
            hire(o => o.m_state.m_position.m_x == 45 && o.m_state.m_position.m_y == 6, hiring.m_nurseCharacters[2], candidates.m_availableSpecialistNurses);
            // The office's doctor last: the script moves on once the clinic and the hospitalization work.
            hire(o => o.m_state.m_position.m_x == 45 && o.m_state.m_position.m_y == 11, hiring.m_doctorCharacters[0], candidates.m_availableDoctorsWithInterns);
            Assert.True(SandboxTests.RunUntil(() => surgery.HasWorkingClinic() && surgery.HasWorkingHospitalization(), 20));
            Assert.Equal("AMBULANCE_PATIENT_WAIT", State(script));
            // A second later the script brings its ambulance patient: the level's first condition, the
            // crash's injuries (scripted only), and uncovers emergency on the department bar.
            Assert.True(SandboxTests.RunUntil(() => State(script) == "WAITING_AMBULANCE_PATIENT", 30));
            Entity patient = script.m_stateData.m_characters[0].GetEntity();
            Assert.Equal("DIA_CRASH_INJURIES", patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString());
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            PickOnBar(emergency);
            GameModePanelController.Instance.m_buttonGame.GetComponent<Button>().onClick.Invoke();
            // Back in the game view, the map's ambulance fetches him, his paramedic takes emergency's
            // stretcher and carries him to the trauma center's bed: emergency's trauma hospitalization.
            Assert.True(SandboxTests.RunUntil(() => patient.GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance, 1000));
            Assert.Equal(1, AmbulanceManager.Instance.m_ambulances[0].m_state.m_callCount);
            Assert.True(SandboxTests.RunUntil(() => State(script) == "WAITING_AMBULANCE_PATIENT_SELECT", 200));
            Assert.Equal(emergency, patient.GetComponent<BehaviorPatient>().GetDepartment());
            Assert.Equal("TRT_HOSPITALIZATION_TRAUMA", patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString());
            // The doctor's card, left open, closed; the patient clicked, taken under control on his card.
            CharacterPanelController.Instance.m_buttonClose.GetComponent<IconButtonController>().OnClick();
            EngineLoop.RunFrame();
            StaffingTests.ClickCharacter(patient);
            Assert.Equal(patient, CharacterPanelController.Instance.Character);
            CharacterPanelPatientPanelController card = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>();
            card.m_buttonPatientControlPlayer.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("HOSPITAL_OVERVIEW", State(script));
            LevelsRunTests.Next(5);
            Assert.Equal("TRAUMA_CENTER_TASK", State(script));
            // The on-call room's workspace in the logistics view: on the hiring panel, the card of a
            // doctor with acute medicine (emergency's specialization, which its on-call surgery role
            // needs) hired, put down beside the desk; back in the game view he stabilizes the
            // patient in his bed; the diagnosis picked on the patient's card.
            GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            TileObject onCallDesk = emergency.m_departmentPersistentData.m_objects.Select(o => o.GetEntity())
                .Single(o => o.m_state.m_gameDBObject.Entry.DatabaseID.ToString() == "OBJECT_DOCTORS_DESK" && MapScriptInterface.Instance.GetRoomAt(o.m_state.m_position, 0).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString() == "ROOM_TYPE_ON_CALL_ROOM");
            LogisticsUIController.Instance.m_workspacePanels[onCallDesk].GetComponent<LogisticsWorkspacePanelController>().m_buttonAssign.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            LogisticsUIController.Instance.m_selectCharactersPanel.GetComponentInChildren<IconButtonController>().GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            System.Collections.Generic.List<Entity> doctors = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()].m_availableNormalDoctors;
            int pick = doctors.FindIndex(d => d.GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_ACUTE_MEDICINE"));
            Assert.InRange(pick, 0, 3);
            Entity surgeon = doctors[pick];
            hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[pick].m_buttonHire.GetComponent<Button>().onClick.Invoke();
            StaffingTests.ClickTile(46, 15);
            EngineLoop.RunFrames(2);
            Assert.Contains((EntityIDPointer<Entity>)surgeon, emergency.m_departmentPersistentData.m_doctors);
            Assert.True(surgeon.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY")));
            GameModePanelController.Instance.m_buttonGame.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            // His stabilization lasts 20 s times the doctor's efficiency over his general medicine
            // skill, doubled with no nurse (at most about 60 s, 600 frames).
            bool stabilized = false;
            Assert.True(SandboxTests.RunUntil(() =>
            {
                stabilized |= patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.BeingStabilized;
                return stabilized && patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.InBed;
            }, 1000));
            Assert.Equal("ROOM_TYPE_TRAUMA_CENTER", MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity().m_state.m_position, 0).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            card.m_diagnosisPossibleStaticSegment.GetComponent<DiagnosisPanelController>().m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>()
                .GetItemComponent<Button>(0).onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("DEPARTMENT_HOSPITALIZATION", State(script));
            LevelsRunTests.Next(4);
            Assert.Equal("CHANGE_DEPARTMENT", State(script));
            // His card's department button, general surgery in its picker: he is carried to the
            // high-priority ward's bed.
            card.m_buttonAssignToDepartmentSmall.GetComponent<IconButtonController>().OnClick();
            EngineLoop.RunFrame();
            SelectDepartmentFloatingController picker = CharacterPanelController.Instance.m_assignToDepartmentPanel.GetComponent<SelectDepartmentFloatingController>();
            picker.GetComponentsInChildren<Button>().Single(b => b.GetComponent<RectTransform>().anchoredPosition.x == 10 + 36 * Hospital.Instance.m_departments.IndexOf(surgery)).onClick.Invoke();
            EngineLoop.RunFrame();
            Assert.Equal("CHANGE_DEPARTMENT_WAIT", State(script));
            Assert.Equal(surgery, patient.GetComponent<BehaviorPatient>().GetDepartment());
            Assert.True(SandboxTests.RunUntil(() => State(script) == "DOCTORS_ROUNDS", 300));
            Assert.Equal("TRT_HOSPITALIZATION_HIGH_PRIORITY", patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString());
            TileObject bed = patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
            Assert.True(patient.GetComponent<WalkComponent>().IsSittingOn(bed));
            Assert.Equal("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD", MapScriptInterface.Instance.GetRoomAt(bed.m_state.m_position, 1).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            // The rounds, checkups, medicine and death texts; the last task (stabilize him) is
            // met, the level finished.
            LevelsRunTests.Next(4);
            Assert.True(SandboxTests.RunUntil(() => State(script) == "WAITING_TUTORIAL_FINISHED", 20));
            Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(level));
            Assert.True(PlayerProfile.Instance.IsCampaignLevelUnlocked(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_04")));
            LevelsEndTests.CampaignTabAfterTheLastNext();
        });
    }
}
