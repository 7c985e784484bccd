using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J32-J34: departments, hiring and managing employees through their panels, in a sandbox game with
// the emergency department's clinic built and staffed (PatientVisitTests.StartWithClinic) or only
// its doctor's office built (StartWithOffice).
public class StaffingTests
{
    // A left click on a tile of the ground floor, through the mouse and the main camera.
    internal static void ClickTile(int x, int y)
    {
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(IsometricUtils.WorldToIsometricFixedZ(new Vector3(x, y, 0))));
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrame();
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrame();
    }

    // A key pressed and let go.
    internal static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.RunFrame();
        Input.SetKey(key, false);
        EngineLoop.RunFrame();
    }

    // A left click on a character where he is drawn (the body his renderer's collider covers).
    internal static void ClickCharacter(Entity character)
    {
        GameObject body = GameObjectManager.Instance.m_entities.First(e => e.Value == character).Key;
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(body.transform.position + new Vector3(0, 0.95f, 0)));
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrame();
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrame();
    }

    // A sandbox game with the emergency department's doctor's office built (no one hired, so no
    // patients come).
    internal static Department StartWithOffice(out TileObject desk, TitleScreenNewGameController chooser = null)
    {
        SandboxTests.StartAndLoad(chooser ?? SandboxTests.OpenSandboxChooser());
        Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
        Hospital.Instance.SelectDepartment(emergency);
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 1), new Vector2i(95, 3), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFloor(new Vector2i(8, 1), new Vector2i(32, 18), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(10, 4), new Vector2i(30, 16), true);
        PatientVisitTests.Room("ROOM_TYPE_DOCTORS_OFFICE", 23, 6, 26, 9);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 24, 7, Direction.SW);
        desk = emergency.m_departmentPersistentData.m_objects.Select(o => o.GetEntity()).First(o => o.HasTag("pc"));
        return emergency;
    }

    // The hiring panel showing the active department's doctors of the day shift, with no workspace
    // bound, set up as a workspace panel sets it up (no code of the game opens it unbound: the
    // department heading's hire button is wired by the scene alone).
    internal static HiringPanelController OpenHiring()
    {
        HiringPanelController hiring = MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
        hiring.UpdateShift(Shift.DAY, true);
        MapEditorUIController.Instance.m_hiringPanel.SetActive(true);
        hiring.SetCharacterType(SolrelixTypes.CharacterDoctor, IconManager.ICON_DOCTOR_MANAGEMENT - 4, "Doctor");
        EngineLoop.RunFrame();
        return hiring;
    }

    [Fact]
    public void ADoctorHiredFromTheCardStandsWhereTheMapIsClicked()
    {
        SandboxTests.RunLogged(HireFromCardAndPlace);
    }

    static void HireFromCardAndPlace()
    {
        TileObject desk;
        Department emergency = StartWithOffice(out desk);
        AvailableCharacters pool = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
        GameDBStatistic hireStat = Database.Instance.GetEntry<GameDBStatistic>("STAT_HIRE");
        int hires = PlayerStatistics.Instance.GetStatisticValue(hireStat);

        HiringPanelController hiring = OpenHiring();
        // The agency brings new candidates of the role for 2500.
        var offered = pool.m_availableNormalDoctors.ToList();
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        hiring.m_buttonReroll.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(balance - 2500, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Assert.Equal(offered.Count, pool.m_availableNormalDoctors.Count);
        Assert.Empty(pool.m_availableNormalDoctors.Intersect(offered));
        EngineLoop.RunFrame();

        HiringCardCharacterPanelController card = hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0];
        Entity doctor = pool.m_availableNormalDoctors[0];
        card.m_buttonHire.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(MapEditorState.PlacingCharacter, MapEditorController.sm_instance.m_mapEditorState);
        Assert.False(hiring.transform.parent.gameObject.activeSelf);

        // A placed character lands four tiles back on both axes from the tile under the mouse.
        ClickTile(20, 17);
        Vector2f standing = doctor.GetComponent<WalkComponent>().m_state.m_currentPosition;
        Assert.Equal(new Vector2i(16, 13), new Vector2i((int)(standing.m_x + 0.5f), (int)(standing.m_y + 0.5f)));
        Assert.Contains(doctor, Hospital.Instance.m_characters);
        Assert.Equal(Shift.DAY, doctor.GetComponent<EmployeeComponent>().m_state.m_shift);
        Assert.Equal(emergency, doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
        Assert.Equal(hires + 1, PlayerStatistics.Instance.GetStatisticValue(hireStat));
        Assert.True(hiring.transform.parent.gameObject.activeSelf);
        Assert.DoesNotContain(doctor, pool.m_availableNormalDoctors);

        // The pool refills at the day's start: one candidate leaves, a new one comes.
        var before = pool.m_availableNormalDoctors.ToList();
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => DayTime.Instance.GetDay() == 2, 4000));
        EngineLoop.RunFrames(2);
        Assert.Equal(before.Count, pool.m_availableNormalDoctors.Count);
        Assert.Equal(before.Count - 1, pool.m_availableNormalDoctors.Intersect(before).Count());
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void AnEmployeeIsManagedFromHisPanel()
    {
        SandboxTests.RunLogged(ManageFromThePanel);
    }

    static void ManageFromThePanel()
    {
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor);
        // Escape ends the building tool; a click on the doctor opens his panel.
        Press(KeyCode.Escape);
        Assert.Equal(MapEditorState.None, MapEditorController.sm_instance.m_mapEditorState);
        ClickCharacter(doctor);
        CharacterPanelController panel = CharacterPanelController.Instance;
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal(doctor, panel.Character);
        EngineLoop.RunFrame();

        // Follow brings the camera onto him (it starts on the map's centre); scrolled away, Go to
        // brings it back.
        panel.m_buttonFollow.GetComponent<Button>().onClick.Invoke();
        Assert.True(panel.m_follow);
        EngineLoop.RunFrames(2);
        Vector2f standing = doctor.GetComponent<WalkComponent>().m_state.m_currentPosition;
        Assert.Equal(IsometricUtils.WorldToIsometricFixedZ(new Vector3(standing.m_x, standing.m_y, 0)).y, Camera.main.transform.position.y, 0);
        panel.m_buttonFollow.GetComponent<Button>().onClick.Invoke();
        Input.SetAxis("Vertical", 1);
        EngineLoop.RunFrames(10);
        Input.SetAxis("Vertical", 0);
        Assert.NotEqual(IsometricUtils.WorldToIsometricFixedZ(new Vector3(standing.m_x, standing.m_y, 0)).y, Camera.main.transform.position.y, 0);
        panel.m_buttonGoTo.GetComponent<Button>().onClick.Invoke();
        Vector2i tile = doctor.GetComponent<WalkComponent>().GetCurrentTile();
        Assert.Equal(IsometricUtils.WorldToIsometricFixedZ(new Vector3(tile.m_x, tile.m_y, 0)).y, Camera.main.transform.position.y, 3);

        // Roles: the examining and treating role of his panel's role row is switched off and on.
        GameDBEmployeeRole examining = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");
        SegmentController roles = panel.m_employeePanel.GetComponent<CharacterPanelRolesPanelController>().m_rolesSegmentStatic.GetComponent<SegmentController>();
        // The row's item of that role is the one whose click switches it off (another item's click is undone).
        EmployeeComponent employee = doctor.GetComponent<EmployeeComponent>();
        Assert.True(employee.HasRole(examining));
        int slot = Enumerable.Range(0, employee.GetRoleCount()).First(i =>
        {
            roles.GetItemComponent<Button>(i).onClick.Invoke();
            bool switchedOff = !employee.HasRole(examining);
            if (!switchedOff)
            {
                roles.GetItemComponent<Button>(i).onClick.Invoke();
            }
            return switchedOff;
        });
        EngineLoop.RunFrame();
        roles.GetItemComponent<Button>(slot).onClick.Invoke();
        Assert.True(doctor.GetComponent<EmployeeComponent>().HasRole(examining));

        // Rename: the name panel opens with his name, the player types a new one and confirms.
        panel.m_nameCharacterButton.GetComponent<Button>().onClick.Invoke();
        EditNamePanelController names = panel.m_nameCharacterPanel.GetComponent<EditNamePanelController>();
        Assert.True(names.gameObject.activeSelf);
        EngineLoop.RunFrame();
        names.m_textName.GetComponentInChildren<InputField>().text = "Gregory";
        names.m_textLastName.GetComponentInChildren<InputField>().text = "House";
        names.m_buttonConfirm.GetComponent<Button>().onClick.Invoke();
        Assert.False(names.gameObject.activeSelf);
        Assert.Equal("Gregory", doctor.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_firstName);
        Assert.Equal("House", doctor.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_lastName);

        // Switch shift: the day doctor of the office goes to the night shift and back.
        panel.m_buttonSwtichShift.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(Shift.NIGHT, doctor.GetComponent<EmployeeComponent>().m_state.m_shift);
        panel.m_buttonSwtichShift.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(Shift.DAY, doctor.GetComponent<EmployeeComponent>().m_state.m_shift);

        // Assign to another department through the department picker: radiology takes no doctors,
        // internal medicine does.
        panel.m_buttonAssignToDepartment.GetComponent<Button>().onClick.Invoke();
        Assert.True(panel.m_assignToDepartmentPanel.activeSelf);
        EngineLoop.RunFrame();
        Button[] departments = panel.m_assignToDepartmentPanel.GetComponentsInChildren<Button>();
        Department radiology = Hospital.Instance.m_departments.First(d => d.GetDepartmentType().DatabaseID.ToString() == "DPT_RADIOLOGY");
        departments[Hospital.Instance.m_departments.IndexOf(radiology)].onClick.Invoke();
        Assert.True(panel.m_assignToDepartmentPanel.activeSelf);
        Assert.Equal(emergency, doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
        Department internalMedicine = Hospital.Instance.m_departments.First(d => d.GetDepartmentType().DatabaseID.ToString() == "DPT_INTERNAL_MEDICINE_DEPARTMENT");
        departments[Hospital.Instance.m_departments.IndexOf(internalMedicine)].onClick.Invoke();
        Assert.False(panel.m_assignToDepartmentPanel.activeSelf);
        Assert.Equal(internalMedicine, doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
        Assert.Contains(doctor, internalMedicine.m_departmentPersistentData.m_doctors.Select(d => d.GetEntity()));
        Assert.DoesNotContain(doctor, emergency.m_departmentPersistentData.m_doctors.Select(d => d.GetEntity()));

        // Fire: he is told, and leaves the hospital.
        panel.m_buttonDismiss.GetComponent<Button>().onClick.Invoke();
        Assert.True(doctor.GetComponent<EmployeeComponent>().IsFired());
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => !Hospital.Instance.m_characters.Contains(doctor), 1000));
        Assert.DoesNotContain(doctor, internalMedicine.m_departmentPersistentData.m_doctors.Select(d => d.GetEntity()));
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void ADepartmentIsSelectedDressedClosedAndReopenedFromItsPanel()
    {
        SandboxTests.RunLogged(CloseAndReopen);
    }

    static void CloseAndReopen()
    {
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor);
        Room office = MapScriptInterface.Instance.GetRoomAt(new Vector2i(25, 8), 0);
        Assert.Equal(RoomValidity.OK, office.m_roomPersistentData.m_valid);
        var patients = Hospital.Instance.m_characters.Where(c => c.GetComponent<BehaviorPatient>() != null).ToList();

        // Every department of the database but the default one is there; keys 1-9 select by place, P the next.
        Assert.Equal(Database.Instance.GetEntries<GameDBDepartment>().Where(d => d.DatabaseID.ToString() != "DPT_DEFAULT").OrderBy(d => d.DatabaseID.ToString()),
            Hospital.Instance.m_departments.Select(d => d.GetDepartmentType()).OrderBy(d => d.DatabaseID.ToString()));
        Press(KeyCode.Alpha1);
        Assert.Equal(Hospital.Instance.m_departments[0], Hospital.Instance.GetActiveDepartment());
        Press(KeyCode.P);
        Assert.Equal(Hospital.Instance.m_departments[1], Hospital.Instance.GetActiveDepartment());
        Press(KeyCode.Alpha1 + Hospital.Instance.m_departments.IndexOf(emergency));
        Assert.Equal(emergency, Hospital.Instance.GetActiveDepartment());

        // The logistics mode shows the department's panel; its close button asks, the dialog confirms.
        GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        DepartmentManagementLogisticsHybridController panel = MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>();
        Assert.True(panel.gameObject.activeInHierarchy);
        // The dress code: the clinic doctors' row takes the second colour, and the doctor wears it.
        panel.m_dressCodeButton.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.True(panel.m_dressCodePanel.activeSelf);
        DressCodeCategoryPanelController dressCode = panel.m_dressCodePanel.GetComponentInChildren<DressCodeCategoryPanelController>();
        EngineLoop.RunFrame();
        dressCode.m_colorButtons[1].GetComponent<Button>().onClick.Invoke();
        Color green = MathUtils.ConvertRGBToHSV(new Color(40 / 256f, 160 / 256f, 80 / 256f));
        Assert.Equal(green.g, emergency.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC].G, 3);
        Assert.Equal(green.g, doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat.y, 3);
        // Delete closes a draggable panel (Escape opens the pause menu: the scene's list of closable panels is not built).
        Press(KeyCode.Delete);
        Assert.False(panel.m_dressCodePanel.activeSelf);

        panel.m_closeDepartmentButton.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.False(emergency.IsClosed());
        Assert.True(panel.m_confirmCloseDepartmentPanel.activeSelf);
        ConfirmCloseDepartmentController confirm = panel.m_confirmCloseDepartmentPanel.GetComponent<ConfirmCloseDepartmentController>();
        EngineLoop.RunFrame();
        confirm.m_confirmButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(emergency.IsClosed());
        Assert.False(panel.m_confirmCloseDepartmentPanel.activeSelf);
        Assert.Equal(RoomValidity.DEPARTMENT_CLOSED, office.m_roomPersistentData.m_valid);
        // The day's patients are spawned anew.
        Assert.Empty(Hospital.Instance.m_characters.Intersect(patients));
        EngineLoop.RunFrames(2);

        // The same button reopens it straight away.
        panel.m_closeDepartmentButton.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.False(emergency.IsClosed());
        Assert.Equal(RoomValidity.OK, office.m_roomPersistentData.m_valid);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void TheEmployeeLimitRefusesAHireUnlessTheOptionLiftsIt()
    {
        SandboxTests.RunLogged(HireAtTheLimit);
    }

    static void HireAtTheLimit()
    {
        Entity first;
        Department emergency = PatientVisitTests.StartWithClinic(out first);
        AvailableCharacters pool = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
        while (Hospital.Instance.CountEmployees() < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EMPLOYEE_LIMIT").Value)
        {
            PatientVisitTests.Hire(emergency, pool.m_availableNormalNurses, 20, 12);
        }

        // At the limit the card refuses: no character to place, the panel stays open.
        HiringPanelController hiring = OpenHiring();
        HiringCardCharacterPanelController card = hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0];
        card.m_buttonHire.GetComponent<Button>().onClick.Invoke();
        Assert.Null(HiringManager.Instance.HiredCharacter);
        Assert.NotEqual(MapEditorState.PlacingCharacter, MapEditorController.sm_instance.m_mapEditorState);
        Assert.True(hiring.transform.parent.gameObject.activeSelf);

        // The option without a limit lets the same card through.
        SettingsManager.Instance.m_gameSettings.m_disabledEmployeeLimit.m_value = true;
        try
        {
            card.m_buttonHire.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(MapEditorState.PlacingCharacter, MapEditorController.sm_instance.m_mapEditorState);
        }
        finally
        {
            SettingsManager.Instance.m_gameSettings.m_disabledEmployeeLimit.m_value = false;
        }
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void ADoctorIsHiredIntoTheOfficeFromItsWorkspacePanel()
    {
        SandboxTests.RunLogged(HireIntoAWorkspace);
    }

    static void HireIntoAWorkspace()
    {
        TileObject desk;
        Department emergency = StartWithOffice(out desk);

        // The logistics mode shows a panel on each workspace; the office's day slot opens the
        // staff picker, whose hire button opens the hiring panel for that workspace and shift.
        GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        LogisticsWorkspacePanelController workspace = LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>();
        workspace.m_buttonAssign.GetComponent<Button>().onClick.Invoke();
        GameObject picker = LogisticsUIController.Instance.m_selectCharactersPanel;
        Assert.True(picker.activeSelf);
        EngineLoop.RunFrame();
        picker.GetComponentInChildren<IconButtonController>().GetComponent<Button>().onClick.Invoke();
        HiringPanelController hiring = MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
        Assert.True(hiring.gameObject.activeInHierarchy);
        Assert.Equal(desk, HiringManager.Instance.m_workspace.GetEntity());
        EngineLoop.RunFrame();

        // The card hires the candidate straight into the workspace, for the day.
        Entity doctor = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()].m_availableDoctorsWithInterns[0];
        hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0].m_buttonHire.GetComponent<Button>().onClick.Invoke();
        Assert.False(hiring.gameObject.activeSelf);
        Assert.True(HiringManager.Instance.m_workspace == null);
        Assert.Contains(doctor, Hospital.Instance.m_characters);
        Assert.Equal(Shift.DAY, doctor.GetComponent<EmployeeComponent>().m_state.m_shift);
        Assert.Equal(desk, doctor.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity());
        Assert.Equal(doctor, desk.m_state.m_workspaceOwnerDay.GetEntity());
        EngineLoop.RunFrames(2);

        // His workspace slot opens his panel; its Assign workspace button, then the desk's night
        // slot: refused, since the department's clinic does not run by day (no reception).
        workspace = LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>();
        workspace.m_button.GetComponent<Button>().onClick.Invoke();
        CharacterPanelController panel = CharacterPanelController.Instance;
        Assert.Equal(doctor, panel.Character);
        EngineLoop.RunFrame();
        panel.m_buttonAssignWorkspace.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(MapEditorState.AssigningWorkspace, MapEditorController.sm_instance.m_mapEditorState);
        EngineLoop.RunFrames(2);
        workspace = LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>();
        workspace.m_buttonNight.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(doctor, desk.m_state.m_workspaceOwnerDay.GetEntity());
        Assert.True(desk.m_state.m_workspaceOwnerNight == null);
        Assert.Equal(Shift.DAY, doctor.GetComponent<EmployeeComponent>().m_state.m_shift);
        Press(KeyCode.Escape);
        Assert.Equal(MapEditorState.None, MapEditorController.sm_instance.m_mapEditorState);
        SandboxTests.ExitToMenu();
    }

    // The logistics view's panel of a desk built in a room of the active department: its day slot,
    // the picker's hire button; the hiring panel it opens.
    static HiringPanelController HiringAtDesk(string room, int x0, int y0, string deskType)
    {
        PatientVisitTests.Room(room, x0, y0, x0 + 3, y0 + 3);
        PatientVisitTests.Object(deskType, x0 + 1, y0 + 1, Direction.SW);
        GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        TileObject desk = BuildingTests.ObjectAt(x0 + 1, y0 + 1);
        LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>().m_buttonAssign.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        LogisticsUIController.Instance.m_selectCharactersPanel.GetComponentInChildren<IconButtonController>().GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        return MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
    }

    static Entity HireFirstCard(HiringPanelController hiring, int x, int y)
    {
        hiring.GetComponentsInChildren<HiringCardCharacterPanelController>()[0].m_buttonHire.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        return BuildingTests.ObjectAt(x, y).m_state.m_workspaceOwnerDay.GetEntity();
    }

    // The reception desk's workspace offers receptionists; its first card is hired to the desk.
    [Fact]
    public void AReceptionistIsHiredAtTheReceptionDesksWorkspace()
    {
        SandboxTests.RunLogged(() =>
        {
            TileObject office;
            StartWithOffice(out office);
            HiringPanelController hiring = HiringAtDesk("ROOM_TYPE_RECEPTION", 12, 6, "OBJECT_RECEPTION_DESK");
            Entity receptionist = HireFirstCard(hiring, 13, 7);
            Assert.Equal(SolrelixTypes.CharacterReceptionist, receptionist.GetComponent<EmployeeComponent>().m_state.m_employeeType);
            SandboxTests.ExitToMenu();
        });
    }

    // Internal medicine's nurses' station's desk offers the ward's nurses (its key picks the
    // department); the specialist nurses' filter shown on the hiring panel, its first card is hired.
    [Fact]
    public void ASpecialistNurseIsHiredAtTheNursesStationThroughItsFilter()
    {
        SandboxTests.RunLogged(() =>
        {
            TileObject office;
            StartWithOffice(out office);
            Press(KeyCode.Alpha1 + Hospital.Instance.m_departments.IndexOf(MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_INTERNAL_MEDICINE_DEPARTMENT"))));
            HiringPanelController hiring = HiringAtDesk("ROOM_TYPE_NURSES_STATION", 12, 11, "OBJECT_NURSES_DESK");
            Assert.True(hiring.m_nurseCharacters[1].activeInHierarchy);
            Assert.True(hiring.m_nurseCharacters[2].activeInHierarchy);
            hiring.m_nurseCharacters[2].GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
            Entity nurse = HireFirstCard(hiring, 13, 12);
            Assert.Equal(SolrelixTypes.CharacterSpecialistNurse, nurse.GetComponent<EmployeeComponent>().m_state.m_employeeType);
            SandboxTests.ExitToMenu();
        });
    }

    [Fact]
    public void ALevelledUpDoctorTakesTheSpecializationPickedOnHisPanel()
    {
        SandboxTests.RunLogged(PickASpecialization);
    }

    static void PickASpecialization()
    {
        TileObject desk;
        Department emergency = StartWithOffice(out desk);
        // The most junior doctor offered (below level 4: the agency is asked anew until one is).
        AvailableCharacters pool = HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()];
        Func<Entity, int> level = c => c.GetComponent<EmployeeComponent>().m_state.m_level;
        while (pool.m_availableDoctorsWithInterns.Min(level) > 3)
        {
            HiringManager.Instance.DestroyAvailableCharacters(pool, SolrelixTypes.CharacterDoctorWithInterns);
            HiringManager.Instance.GenerateAvailableCharacters(pool, emergency.GetDepartmentType(), SolrelixTypes.CharacterDoctorWithInterns);
        }
        Entity doctor = PatientVisitTests.Hire(emergency, pool.m_availableDoctorsWithInterns.OrderBy(level).Take(1).ToList(), 20, 12);
        EmployeeComponent employee = doctor.GetComponent<EmployeeComponent>();
        EngineLoop.RunFrames(2);
        Press(KeyCode.Escape);
        ClickCharacter(doctor);
        CharacterPanelController panel = CharacterPanelController.Instance;
        Assert.Equal(doctor, panel.Character);
        EngineLoop.RunFrame();

        // Points earned on his main qualification raise him a level at a time up to level 4: the
        // first specialization comes at level 2, the second (one of his department's) at level 4.
        while (employee.m_state.m_level < 4)
        {
            employee.AddSkillPointsToMainQualification(employee.GetPointsNeededForNextLevel());
            EngineLoop.RunFrame();
        }
        GameDBDepartment type = emergency.GetDepartmentType();
        Assert.Equal(type.FirstDoctorSpecialization.Entry, employee.m_state.m_skillSet.m_specialization1.m_gameDBSkill.Entry);
        GameDBSkill second = employee.m_state.m_skillSet.m_specialization2.m_gameDBSkill.Entry;
        Assert.Contains(second, type.SecondDoctorSpecializations.Select(r => r.Entry));

        // His first specialization on the skill panel offers every department's first one.
        CharacterPanelSkillPanelController skills = panel.m_employeePanel.GetComponent<CharacterPanelSkillPanelController>();
        SegmentController specializations = skills.m_specializationsSegmentStatic.GetComponent<SegmentController>();
        specializations.GetItemComponent<Button>(0).onClick.Invoke();
        Assert.True(skills.m_selectFirstSpecializationPanel.activeSelf);
        EngineLoop.RunFrame();
        Assert.Equal(Database.Instance.GetEntries<GameDBDepartment>().Count(d => d.FirstDoctorSpecialization != null),
            skills.m_selectFirstSpecializationPanel.GetComponentsInChildren<Button>().Length);
        // The player keeps his department's.
        int mine = Database.Instance.GetEntries<GameDBDepartment>().Where(d => d.FirstDoctorSpecialization != null).ToList().IndexOf(type);
        skills.m_selectFirstSpecializationPanel.GetComponentsInChildren<Button>()[mine].onClick.Invoke();
        Assert.False(skills.m_selectFirstSpecializationPanel.activeSelf);

        // His second offers the department's; the player picks the other one.
        specializations.GetItemComponent<Button>(1).onClick.Invoke();
        Assert.True(skills.m_selectSecondSpecializationPanel.activeSelf);
        EngineLoop.RunFrame();
        Button[] choices = skills.m_selectSecondSpecializationPanel.GetComponentsInChildren<Button>();
        Assert.Equal(type.SecondDoctorSpecializations.Length, choices.Length);
        int other = type.SecondDoctorSpecializations.Select(r => r.Entry).ToList().IndexOf(second) == 0 ? 1 : 0;
        choices[other].onClick.Invoke();
        Assert.False(skills.m_selectSecondSpecializationPanel.activeSelf);
        Assert.Equal(type.SecondDoctorSpecializations[other].Entry, employee.m_state.m_skillSet.m_specialization2.m_gameDBSkill.Entry);
        Assert.Equal(type.FirstDoctorSpecialization.Entry, employee.m_state.m_skillSet.m_specialization1.m_gameDBSkill.Entry);
        EngineLoop.RunFrame();
        SandboxTests.ExitToMenu();
    }
    [Fact]
    public void TheScheduleStripShowsTheBlocksOfTheHourAndHides()
    {
        SandboxTests.RunLogged(ShowTheSchedule);
    }

    static void ShowTheSchedule()
    {
        SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
        SchedulePanelController strip = (SchedulePanelController)UnityEngine.Object.FindObjectsOfType(typeof(SchedulePanelController))[0];
        // At the staff's lunch hour the strip lists each block running then, one panel each.
        DayTime.Instance.m_persistentData.m_currentTimeHours = 12.5;
        EngineLoop.RunFrames(2);
        var running = Database.Instance.GetEntries<GameDBSchedule>().Where(s => DayTime.Instance.IsScheduleActive(s)).ToList();
        Text[] texts = strip.GetComponentsInChildren<Text>();
        Assert.Equal(running.Count * 2, texts.Length);
        Assert.Contains("12:00 - 13:00", texts.Select(t => t.text));
        Assert.Contains("7:00 - 21:00", texts.Select(t => t.text));
        Assert.Equal(100, strip.GetComponent<RectTransform>().anchoredPosition.x);

        // Its hide button slides it off the screen and brings it back.
        strip.m_hideButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal(-92, strip.GetComponent<RectTransform>().anchoredPosition.x);
        strip.m_hideButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal(100, strip.GetComponent<RectTransform>().anchoredPosition.x);
        SandboxTests.ExitToMenu();
    }
    [Fact]
    public void ADoctorIsGivenAFreeDeskFromHisPanel()
    {
        SandboxTests.RunLogged(AssignAFreeDesk);
    }

    static void AssignAFreeDesk()
    {
        TileObject desk;
        Department emergency = StartWithOffice(out desk);
        Entity doctor = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()].m_availableNormalDoctors, 20, 12);
        EngineLoop.RunFrames(2);
        Press(KeyCode.Escape);
        ClickCharacter(doctor);
        CharacterPanelController panel = CharacterPanelController.Instance;
        Assert.Equal(doctor, panel.Character);
        EngineLoop.RunFrame();

        // Assign workspace, then the free desk's day slot: the day doctor takes it.
        panel.m_buttonAssignWorkspace.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(MapEditorState.AssigningWorkspace, MapEditorController.sm_instance.m_mapEditorState);
        EngineLoop.RunFrames(2);
        LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>().m_button.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(desk, doctor.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity());
        Assert.Equal(doctor, desk.m_state.m_workspaceOwnerDay.GetEntity());
        Assert.True(LogisticsUIController.Instance.m_characterSelectingWorkspace == null);
        EngineLoop.RunFrames(2);
        Press(KeyCode.Escape);
        SandboxTests.ExitToMenu();
    }
    // Janitors are given rooms only with the admin and pathology add-on (a janitor manager leads
    // them): the test writes it into a temporary copy of StreamingAssets and boots on it in an
    // application domain of its own (the database is read once per process).
    [Fact]
    public void AJanitorIsGivenARoomFromHisPanelWithTheAddon()
    {
        DatabaseTests.Isolated(RunJanitorRoomsInOwnDomain);
    }

    static void RunJanitorRoomsInOwnDomain()
    {
        string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "janitor-rooms-" + Guid.NewGuid().ToString("N"));
        try
        {
            SandboxTests.RunLogged(() => AssignJanitorRoom(root));
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("failure", e.ToString());
        }
        finally
        {
            System.IO.Directory.Delete(root, true);
        }
    }

    static void AssignJanitorRoom(string root)
    {
        Player.SetFolders(new[] { "--persistent-data", System.IO.Path.Combine(root, "PersistentData") });
        string shipped = Application.streamingAssetsPath;
        foreach (string file in System.IO.Directory.GetFiles(shipped, "*", System.IO.SearchOption.AllDirectories))
        {
            string copy = System.IO.Path.Combine(root, "StreamingAssets", file.Substring(shipped.Length + 1));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
            System.IO.File.Copy(file, copy);
        }
        Application.streamingAssetsPath = System.IO.Path.Combine(root, "StreamingAssets");
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.streamingAssetsPath, "Addons", "AdminPathology", "Database"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "Addons", "AdminPathology", "Database", "Janitors.xml"),
            "<Database><GameDBTweakableInt ID=\"DLC_ADMIN_PATHOLOGY_ENABLED\"><Value>1</Value></GameDBTweakableInt>"
            + "<GameDBDepartment ID=\"DLC_DPT_ADMINISTRATIVE\"/><GameDBDepartment ID=\"DLC_DPT_PATHOLOGY\"/>"
            + "<GameDBRoomType ID=\"DLC_ROOM_TYPE_JANITOR_ADMIN\"><Tags><Tag>janitor_workspace</Tag></Tags></GameDBRoomType><GameDBRoomType ID=\"DLC_ROOM_TYPE_GIFT_SHOP\"/>"
            + "<GameDBSkill ID=\"DLC_SKILL_JANITOR_SPEC_VENDOR\"/><GameDBSkill ID=\"DLC_SKILL_JANITOR_SPEC_MANAGER\"/></Database>");
        Player.RegisterScenes();
        EngineLoop.LoadScene("title_screen");
        EngineLoop.RunFrame();
        TitleScreenMenuController menu = (TitleScreenMenuController)UnityEngine.Object.FindObjectsOfType(typeof(TitleScreenMenuController))[0];
        menu.m_newGameButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        TitleScreenNewGameController chooser = menu.m_newGameScreen.GetComponent<TitleScreenNewGameController>();
        chooser.m_sandboxButton.GetComponent<Button>().onClick.Invoke();
        TileObject desk;
        Department emergency = StartWithOffice(out desk, chooser);
        Room office = MapScriptInterface.Instance.GetRoomAt(new Vector2i(25, 8), 0);

        // The administration's janitor manager, in his room, and a janitor of the emergency.
        Department administration = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
        Hospital.Instance.SelectDepartment(administration);
        PatientVisitTests.Room("DLC_ROOM_TYPE_JANITOR_ADMIN", 12, 12, 15, 14);
        PatientVisitTests.Object("OBJECT_JANITOR_LOCKER", 13, 13, Direction.SW);
        Entity manager = PatientVisitTests.Hire(administration, HiringManager.Instance.m_availableCharacters[administration.GetDepartmentType()].m_availableNormalJanitors, 13, 12);
        Hospital.Instance.SelectDepartment(emergency);
        Entity janitor = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()].m_availableNormalJanitors, 20, 12);
        EngineLoop.RunFrames(2);
        Assert.True(Hospital.Instance.HasJanitorManager(janitor));

        // His panel lists his rooms and a last item to pick one; the click on the office gives it him.
        Press(KeyCode.Escape);
        ClickCharacter(janitor);
        CharacterPanelController panel = CharacterPanelController.Instance;
        Assert.Equal(janitor, panel.Character);
        EngineLoop.RunFrame();
        panel.m_employeePanel.GetComponent<CharacterPanelRoomsPanelController>().m_roomsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.Invoke();
        Assert.Equal(MapEditorState.SelectingRoomForJanitor, MapEditorController.sm_instance.m_mapEditorState);
        EngineLoop.RunFrame();
        ClickTile(25, 8);
        Assert.Contains(office, janitor.GetComponent<BehaviorJanitor>().m_state.m_assignedRooms.Select(r => r.GetEntity()));
        Assert.Equal(MapEditorState.None, MapEditorController.sm_instance.m_mapEditorState);
        SandboxTests.ExitToMenu();
    }
}
