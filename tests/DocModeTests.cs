using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J08, J33, J41 with the doctor mode DLC's data: its character filters, the character editor, the
// hard-core mode and its own levels. No such data ships: an addon written into the test's own temp
// copy of StreamingAssets, in its own AppDomain (the database is read once per process).
public class DocModeTests
{
    static readonly string[] sm_filters = { "CRITICAL", "WAITING_FOR_TRT", "WAITING_FOR_EXM", "NO_DIAGNOSIS", "CONTROLLED", "PROFIT", "HAZARD", "SATISFACTION" };

    static readonly string[] sm_addon =
    {
        "Addons/DocMode/Database/DocMode.xml",
        "<GameDBTweakableInt ID=\"DLC_DOC_MODE_MODE_ENABLED\"><Value>1</Value></GameDBTweakableInt><GameDBAchievement ID=\"DLC_ACHIEVEMENT_SPECIALIST_MODE\"/>"
        // Each filter its own colour (blue rising with its index); the hazard and satisfaction ones colour on a spectrum.
        + string.Concat(sm_filters.Select((f, i) => "<GameDBCharacterFilter ID=\"CHAR_FILTER_" + f + "\"><Color><R>255</R><G>0</G><B>" + (i * 32) + "</B></Color>"
            + (f == "HAZARD" || f == "SATISFACTION" ? "<ColorSpectrum>true</ColorSpectrum>" : "") + "</GameDBCharacterFilter>"))
        // Its levels: the tutorial on the first tutorial's clinic, one patient with a cold, its insurer with no
        // objective of its own; the campaign level on an empty lot, unlocked by default as the game's first
        // campaign level is (no script unlocks it: the tutorial's end finishes only itself), its first
        // insurer asking for a doctor created in the emergency.
        + "<GameDBCampaignLevel ID=\"DOC_MODE_LEVEL_TUTORIAL_01\"><DescriptionLocID>DOC_MODE_LEVEL_TUTORIAL_01_DESCRIPTION</DescriptionLocID><MapFile>Levels/tutorial_01_96x96.xml</MapFile><LevelScript>DLCLevelScriptTutorial</LevelScript>"
        + "<UnlockedByDefault>true</UnlockedByDefault><PatientCount>1</PatientCount><MedicalConditions><MedicalConditionRef>DIA_COMMON_COLD</MedicalConditionRef></MedicalConditions>"
        + "<LevelCategory>DLC_CAMPAIGN</LevelCategory></GameDBCampaignLevel>"
        + "<GameDBCampaignLevel ID=\"DOC_MODE_LEVEL_CAMPAIGN_01\"><DescriptionLocID>DOC_MODE_LEVEL_CAMPAIGN_01_DESCRIPTION</DescriptionLocID><MapFile>sandbox_empty_A_96x96.xml</MapFile><LevelScript>DLCLevelScriptCampaign01</LevelScript>"
        + "<UnlockedByDefault>true</UnlockedByDefault><LevelCategory>DLC_CAMPAIGN</LevelCategory></GameDBCampaignLevel>"
        + "<GameDBInsuranceCompany ID=\"DLC_IN_COM_CAMPAIGN_TUTORIAL\"><CoverCostPercent>100</CoverCostPercent><HiddenByDefault>true</HiddenByDefault><Objectives/></GameDBInsuranceCompany>"
        + "<GameDBInsuranceCompany ID=\"DLC_CAMPAIGN_CAMPAIGN_1\"><CoverCostPercent>100</CoverCostPercent><HiddenByDefault>true</HiddenByDefault><Objectives><Objective><Requirement>"
        + "<ConditionType>CREATED_DOCTORS_AT_DEPARTMENT</ConditionType><ConditionDatabaseID>DPT_EMERGENCY</ConditionDatabaseID><ConditionValue>1</ConditionValue></Requirement>"
        + "<Reward><RewardType>NONE</RewardType></Reward></Objective></Objectives></GameDBInsuranceCompany>"
        + "<GameDBAchievement ID=\"DLC_ACHIEVEMENT_TUTORIAL_01\"/>"
    };

    static void Click(GameObject button)
    {
        Assert.True(button.activeInHierarchy, button.name);
        button.GetComponent<Button>().onClick.Invoke();
    }

    // The tint the renderer last gave the character.
    static Color Tint(Entity character)
    {
        GameObject body = GameObjectManager.Instance.m_entities.First(e => e.Value == character).Key;
        return body.GetComponent<MeshRenderer>().material.GetColor("_ColorTint");
    }

    // J41: in doctor mode the filter panel's buttons switch each filter on and off; a patient who waits
    // for his examinations without a diagnosis, controlled by the player, takes the colour of each filter
    // he matches (the spectrum of his hazard and satisfaction for those two), and is left white by the
    // filters he does not match (not critical, no treatment planned, nothing paid yet), as the doctor is by all.
    [Fact]
    public void EachCharacterFilterColoursTheCharactersItMatches()
    {
        DatabaseTests.Isolated(() =>
        {
            HelicopterTests.BootWithAddon(sm_addon);
            SandboxTests.RunLogged(Filters);
        });
    }

    // The clinic's first patient who waits (received, not examined), in doctor mode (F5), his panel open.
    static BehaviorPatient StartInDoctorMode(out Entity doctor)
    {
        PatientVisitTests.StartWithClinic(out doctor, 2);
        EngineLoop.FrameStep = 0.1f;
        BehaviorPatient patient = null;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>())
                .FirstOrDefault(p => p != null && p.m_state.m_patientState == PatientState.WaitingSitting);
            return patient != null;
        }, 2000));
        StaffingTests.Press(KeyCode.F5);
        CharacterPanelController.Instance.gameObject.SetActive(true);
        CharacterPanelController.Instance.Character = patient.m_entity;
        EngineLoop.RunFrames(2);
        return patient;
    }

    static CharacterFilterController FilterPanel()
    {
        return (CharacterFilterController)UnityEngine.Object.FindObjectsOfType(typeof(CharacterFilterController))[0];
    }

    static void Filters()
    {
        Entity doctor;
        BehaviorPatient patient = StartInDoctorMode(out doctor);
        CharacterFilterController filters = FilterPanel();
        Assert.True(filters.gameObject.activeInHierarchy);
        Click(CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().m_buttonPatientControlPlayer);
        // The camera follows him (nothing off screen is drawn).
        CharacterPanelController.Instance.m_buttonFollow.GetComponent<IconButtonController>().OnClick();

        for (int i = 0; i < sm_filters.Length; i++)
        {
            Button button = filters.GetComponentsInChildren<Button>()[i];
            Click(button.gameObject);
            EngineLoop.RunFrames(3);
            Color tint = Tint(patient.m_entity);
            string filter = sm_filters[i];
            if (filter == "WAITING_FOR_EXM" || filter == "NO_DIAGNOSIS" || filter == "CONTROLLED")
                Assert.Equal(new Color(255 / 256f, 0, i * 32 / 256f, tint.a), tint);
            else if (filter == "HAZARD")
                // His cold's hazard is medium, two thirds of the way from none to high: two thirds red.
                Assert.True(Math.Abs(tint.r - 2 / 3f) < 0.01f && Math.Abs(tint.g - 1 / 3f) < 0.01f && tint.b == 0, filter + " " + tint);
            else if (filter == "SATISFACTION")
                Assert.True(tint.b == 0 && tint.r + tint.g > 0.99f && tint.r + tint.g < 1.01f, filter + " " + tint);
            else
                Assert.True(tint.r == 1 && tint.g == 1 && tint.b == 1, filter + " " + tint);
            Assert.True(Tint(doctor).r == 1 && Tint(doctor).g == 1 && Tint(doctor).b == 1, filter + " doctor " + Tint(doctor));
            Assert.True(CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_" + filter)]);
            Click(button.gameObject);
        }
        Assert.DoesNotContain(true, CharacterFilterManager.sm_instance.m_filterStates.Values);
        SandboxTests.ExitToMenu();
    }

    // J33 with the DLC: the hiring panel's character editor button opens the editor on the kind of
    // employee the panel shows (its doctors), and the editor follows the panel to its nurses. The panel
    // opened for a workspace and closed unbinds it, unless the editor is open (it hires for it); a
    // department picked closes the editor.
    [Fact]
    public void TheHiringPanelsCharacterEditorFollowsItsCandidates()
    {
        DatabaseTests.Isolated(() =>
        {
            HelicopterTests.BootWithAddon(sm_addon);
            SandboxTests.RunLogged(Editor);
        });
    }

    // The hiring panel opened from the logistics mode's workspace panel of the desk (its day slot, then
    // the staff picker's hire button).
    static HiringPanelController HireFor(TileObject desk)
    {
        LogisticsUIController.Instance.m_workspacePanels[desk].GetComponent<LogisticsWorkspacePanelController>().m_buttonAssign.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        LogisticsUIController.Instance.m_selectCharactersPanel.GetComponentInChildren<IconButtonController>().GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal(desk, HiringManager.Instance.m_workspace.GetEntity());
        return MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
    }

    static void Editor()
    {
        TileObject desk;
        StaffingTests.StartWithOffice(out desk);
        GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        HiringPanelController hiring = HireFor(desk);
        Assert.False(hiring.m_characterEditorPanel.activeSelf);
        hiring.m_buttonClose.GetComponent<IconButtonController>().OnClick();
        Assert.False(hiring.gameObject.activeSelf);
        Assert.True(HiringManager.Instance.m_workspace == null);

        hiring = HireFor(desk);
        hiring.m_characterEditorButton.GetComponentInChildren<IconButtonController>().OnClick();
        Assert.True(hiring.m_characterEditorPanel.activeSelf);
        Assert.Equal(SolrelixTypes.CharacterDoctorWithInterns, CharacterEditorController.Instance.m_characterType);
        // The panel turned to nurses, as a workspace's nurse slot turns it.
        hiring.SetCharacterType(SolrelixTypes.CharacterNurse, IconManager.ICON_NURSE_MANAGEMENT - 4, "Nurse");
        EngineLoop.RunFrame();
        Assert.Equal(SolrelixTypes.CharacterNurse, CharacterEditorController.Instance.m_characterType);
        hiring.m_buttonClose.GetComponent<IconButtonController>().OnClick();
        Assert.False(hiring.gameObject.activeSelf);
        Assert.Equal(desk, HiringManager.Instance.m_workspace.GetEntity());

        // The next department (P).
        StaffingTests.Press(KeyCode.P);
        Assert.NotEqual(desk.m_state.m_department.GetEntity(), Hospital.Instance.m_activeDepartment.GetEntity());
        Assert.False(hiring.m_characterEditorPanel.activeSelf);
        SandboxTests.ExitToMenu();
    }

    // J41: the hard-core mode panel, opened from the doctor mode panel, switches on its three options for
    // all patients: the waiting patient's panel no longer counts his hidden symptom, the critical filter
    // (its hidden symptoms no longer pulse) can no longer be switched on, the mode reads its hardest level
    // and unlocks the specialist achievement. An option's variant for the controlled patients only clears
    // its variant for all.
    [Fact]
    public void HardCoreModeHidesWhatThePlayerKnowsOfHisPatients()
    {
        DatabaseTests.Isolated(() =>
        {
            HelicopterTests.BootWithAddon(sm_addon);
            SandboxTests.RunLogged(HardCore);
        });
    }

    static void HardCore()
    {
        Entity doctor;
        StartInDoctorMode(out doctor);
        Text hidden = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().m_symptomsPanel.GetComponent<SegmentController>().GetItemComponent<Text>(0);
        Assert.StartsWith("1 ", hidden.text);
        GameDBAchievement specialist = Database.Instance.GetEntry<GameDBAchievement>("DLC_ACHIEVEMENT_SPECIALIST_MODE");
        Assert.False(AchievementManager.Instance.IsAchievementUnlocked(specialist));

        DoctorModePanelController doctorMode = GameModePanelController.Instance.m_panelDoctorMode.GetComponent<DoctorModePanelController>();
        Click(doctorMode.m_hardCoreModeButton);
        EngineLoop.RunFrame();
        HardCoreModePanelController hardCore = doctorMode.m_hardCoreModePanel.GetComponent<HardCoreModePanelController>();
        Assert.True(hardCore.gameObject.activeSelf);
        Click(hardCore.m_diagnosePercentageButtonAll);
        Click(hardCore.m_hiddenSymptomNumberButtonAll);
        Click(hardCore.m_pulsingHiddenSymptomButtonAll);
        EngineLoop.RunFrames(2);
        Assert.Equal(3, HardCoreModePanelController.GetHardCoreModeLevel());
        Assert.EndsWith("HARDCORE_MODE", doctorMode.m_textHardCoreModeName.GetComponent<Text>().text);
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(specialist));
        Assert.StartsWith("? ", hidden.text);
        GameDBCharacterFilter critical = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CRITICAL");
        Click(FilterPanel().GetComponentsInChildren<Button>()[0].gameObject);
        Assert.False(CharacterFilterManager.sm_instance.m_filterStates[critical]);

        Click(hardCore.m_hiddenSymptomNumberButtonControlled);
        Assert.False(Hospital.Instance.m_state.m_hiddenSymptomNumberAll);
        Assert.True(Hospital.Instance.m_state.m_hiddenSymptomNumberControlled);
        // The waiting patient is the doctors', not the player's: his count shows again.
        EngineLoop.RunFrames(2);
        Assert.StartsWith("1 ", hidden.text);
        Assert.Equal(3, HardCoreModePanelController.GetHardCoreModeLevel());
        Click(hardCore.m_closeButton);
        Assert.False(hardCore.gameObject.activeSelf);
        SandboxTests.ExitToMenu();
    }

    // The DLC tab's level started; the level's script, its first text box shown.
    static GlobalScript StartLevel(string level, string firstText)
    {
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        chooser.m_dlcButton.GetComponent<Button>().onClick.Invoke();
        chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>().Single(b => b.m_level.m_id.ToString() == level)
            .GetComponent<Button>().onClick.Invoke();
        SandboxTests.StartAndLoad(chooser);
        EngineLoop.RunFrame();
        Assert.Equal(level, PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());
        Assert.True(TutorialController.Instance.m_tutorialTextBox.activeSelf);
        Assert.Equal(firstText, TutorialController.Instance.m_state.m_currentMessageLocID);
        return GlobalScriptManager.GetInstance().m_scriptEntities.Single();
    }

    static void Next(int times)
    {
        for (int i = 0; i < times; i++)
        {
            TutorialController.Instance.m_tutorialTextBoxNextButton.GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrame();
        }
    }

    // J08: the add-on's tutorial, from the DLC tab: doctor mode (F5), the hard-core mode panel, a doctor
    // taken under control, the three info steps, then its task: its patient comes; its insurer sets no
    // objective, so the task is done at once, the tutorial is finished and its achievement unlocked; the
    // last Next goes back to the title, whose DLC tab shows it completed.
    [Fact]
    public void TheAddonsTutorialIsPlayedToItsEnd()
    {
        DatabaseTests.Isolated(() =>
        {
            HelicopterTests.BootWithAddon(sm_addon);
            SandboxTests.RunLogged(Tutorial);
        });
    }

    static void Tutorial()
    {
        UnityEngine.Random.InitState(33);
        GlobalScript script = StartLevel("DOC_MODE_LEVEL_TUTORIAL_01", "DLC_TUTORIAL_01_WELCOME");
        Assert.Equal("DLCLevelScriptTutorial", script.GetType().Name);
        // The first tutorial's map keeps the radiology selected; the add-on's clinic is the emergency's.
        Hospital.Instance.SelectDepartment(MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")));
        Next(1);
        Assert.Equal("SELECT_DOCTOR_MODE", script.m_stateData.m_state);
        StaffingTests.Press(KeyCode.F5);
        EngineLoop.RunFrame();
        Assert.Equal("DOCTOR_MODE_SELECTED", script.m_stateData.m_state);
        Next(1);
        Assert.Equal("WAITING_SELECT_HARD_CORE_MODE", script.m_stateData.m_state);
        DoctorModePanelController doctorMode = GameModePanelController.Instance.m_panelDoctorMode.GetComponent<DoctorModePanelController>();
        Click(doctorMode.m_hardCoreModeButton);
        EngineLoop.RunFrame();
        Assert.Equal("WAITING_HARD_CORE_MODE_SELECTED", script.m_stateData.m_state);
        Next(1);
        Assert.Equal("WAITING_ASSIGN_CONTROLLED_DOCTOR", script.m_stateData.m_state);
        ControlledDoctorsPanelController doctors = CameraController.sm_instance.m_controlledDoctorsPanel.GetComponent<ControlledDoctorsPanelController>();
        Click(doctors.m_addDoctorButtons[0]);
        doctors.m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().OnRowSelected(0);
        Assert.Equal(1, Hospital.Instance.m_state.m_controlledDoctors.Count);
        EngineLoop.RunFrames(3);
        Assert.Equal("WAITING_DOCTOR_CONTROLLED_PATIENTS", script.m_stateData.m_state);
        Next(3);
        Assert.Contains(Hospital.Instance.m_characters, c => c.GetComponent<BehaviorPatient>() != null && c.GetComponent<BehaviorPatient>().m_state.m_fromLevel);
        EngineLoop.RunFrames(2);
        Assert.Equal("WAITING_CONTINUE", script.m_stateData.m_state);
        Assert.Equal("DLC_TUTORIAL_01_FINISHED", TutorialController.Instance.m_state.m_currentMessageLocID);
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("DLC_ACHIEVEMENT_TUTORIAL_01")));
        Next(1);
        EngineLoop.RunFrames(2);
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        chooser.m_dlcButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>("DOC_MODE_LEVEL_TUTORIAL_01")));
        MapPanelController[] levels = chooser.GetComponentInChildren<MapList>().GetComponentsInChildren<MapPanelController>();
        Assert.True(levels.Single(b => b.m_level.m_id.ToString() == "DOC_MODE_LEVEL_TUTORIAL_01").m_iconState.activeSelf);
    }

    // J08, J33: the add-on's campaign level, from the DLC tab: only the emergency is open, no insurer; after
    // its two intro texts its first insurer comes with its objective, a doctor to create in the emergency:
    // the hiring panel from the department heading, its character editor, the editor's create button; the
    // doctor put down in the emergency counts once as created, and the level goes on to its next step; a
    // doctor created before him whose placement was cancelled (Escape) is gone and does not count.
    [Fact]
    public void TheAddonsCampaignLevelPassesItsCreateDoctorObjective()
    {
        DatabaseTests.Isolated(() =>
        {
            HelicopterTests.BootWithAddon(sm_addon);
            SandboxTests.RunLogged(Campaign);
        });
    }

    static void Campaign()
    {
        GlobalScript script = StartLevel("DOC_MODE_LEVEL_CAMPAIGN_01", "DLC_CAMPAIGN_01_WELCOME_INFO");
        Assert.Equal("DLCLevelScriptCampaign01", script.GetType().Name);
        Assert.False(MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")).m_departmentPersistentData.m_locked);
        Next(2);
        Assert.Equal("WAITING_CREATE_DOCTOR", script.m_stateData.m_state);
        Assert.Equal("DLC_CAMPAIGN_01_CREATE_DOCTOR", TutorialController.Instance.m_state.m_currentMessageLocID);
        Assert.Equal(1, InsuranceManager.Instance.GetActiveObjectiveCount());
        Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
        // The emergency picked on the department bar.
        SelectDepartmentIconPanelController.Instance.m_mainPanel.GetComponentsInChildren<Button>(true)
            .Single(b => b.GetComponent<RectTransform>().anchoredPosition.x == 80 + 30 * Hospital.Instance.m_departments.IndexOf(emergency)).onClick.Invoke();
        EngineLoop.RunFrames(2);
        Assert.Equal(emergency, Hospital.Instance.GetActiveDepartment());
        BuildingTests.Click(GameModePanelController.Instance.m_buttonBuilding);
        BuildingTests.Click(BuildingTests.Panel.m_buttonFoundations);
        BuildingTests.Drag(40, 40, 50, 46);
        DepartmentHeadingController heading = (DepartmentHeadingController)UnityEngine.Object.FindObjectsOfType(typeof(DepartmentHeadingController))[0];
        Click(heading.m_buttonHire);
        EngineLoop.RunFrame();
        HiringPanelController hiring = MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>();
        hiring.m_characterEditorButton.GetComponentInChildren<IconButtonController>().OnClick();
        Click(CharacterEditorController.Instance.m_buttonCreate);
        // The player changes his mind: Escape with the doctor in hand. He neither counts nor stays.
        Entity cancelled = HiringManager.Instance.HiredCharacter;
        Assert.Equal(MapEditorState.PlacingCharacter, MapEditorController.sm_instance.m_mapEditorState);
        StaffingTests.Press(KeyCode.Escape);
        Assert.Null(HiringManager.Instance.HiredCharacter);
        Assert.Null(EntityManager.GetInstance().GetEntity(cancelled.GetEntityID()));
        Assert.Null(PortraitManager.Instance.GetSlot(cancelled));
        Assert.Equal(0, emergency.m_departmentPersistentData.m_createdDepartmentDoctors);
        Assert.Equal(0, InsuranceManager.Instance.m_state.m_createdDoctors);
        Click(heading.m_buttonHire);
        EngineLoop.RunFrame();
        hiring.m_characterEditorButton.GetComponentInChildren<IconButtonController>().OnClick();
        Click(CharacterEditorController.Instance.m_buttonCreate);
        Entity doctor = HiringManager.Instance.HiredCharacter;
        Assert.Equal(MapEditorState.PlacingCharacter, MapEditorController.sm_instance.m_mapEditorState);
        // Put down four tiles back from the mouse, at 45, 43.
        BuildingTests.Press(49, 47);
        EngineLoop.RunFrames(2);
        Assert.Equal("WAITING_TREAT_PATIENTS", script.m_stateData.m_state);
        Assert.Equal("DLC_CAMPAIGN_01_TAKE_OVER_DOCTOR", TutorialController.Instance.m_state.m_currentMessageLocID);
        Assert.Contains(doctor, Hospital.Instance.m_characters);
        Assert.Equal(emergency, doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
        Assert.True(doctor.GetComponent<EmployeeComponent>().m_state.m_playerCreatedCharacter);
        Assert.Equal(1, emergency.m_departmentPersistentData.m_createdDepartmentDoctors);
        Assert.Equal(1, InsuranceManager.Instance.m_state.m_createdDoctors);
        SandboxTests.ExitToMenu();
    }
}
