using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The records the code reads by literal ID (Database/Records.xml) met in play, and the staff's
// upkeep: a patient's satisfaction, a statistic's achievement, the janitor's break in the cleaning
// closet, an employee's bookmark, the debug panel's collapses, a good boss made chief doctor, the nurse's
// pill round. Each fails on an exception or on a record missing from the
// database in its log.
public class RecordsTests
{
    static readonly Regex sm_missing = new Regex("Missing .* in game DB|Modifier doesn't exist");

    internal static void Logged(Action job)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            SandboxTests.RunLogged(job);
        }
        finally
        {
            Console.SetOut(console);
            console.Write(log.ToString());
        }
        Assert.False(sm_missing.IsMatch(log.ToString()), sm_missing.Match(log.ToString()).Value);
    }

    static bool Until(Func<bool> condition, int frames)
    {
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        return EngineLoop.RunUntil(condition, frames);
    }

    static void Dirty(int x0, int y0, int x1, int y1, DirtType type)
    {
        for (int x = x0; x <= x1; x++)
        {
            for (int y = y0; y <= y1; y++)
            {
                Tile tile = Hospital.Instance.GetGroundFloor().m_mapPersistentData.m_tiles[x, y];
                tile.m_dirtType = type;
                tile.m_dirtLevel = 60f;
            }
        }
    }

    static SegmentController Roles()
    {
        return CharacterPanelController.Instance.m_employeePanel.GetComponent<CharacterPanelRolesPanelController>().m_rolesSegmentStatic.GetComponent<SegmentController>();
    }

    // The doctor's examining role is switched off on his panel's role row (the item whose click
    // switches it off; another item's click is undone): his patients wait. Gives the item's place.
    static int SwitchOffExamining(Entity doctor)
    {
        StaffingTests.ClickCharacter(doctor);
        EmployeeComponent employee = doctor.GetComponent<EmployeeComponent>();
        GameDBEmployeeRole examining = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");
        SegmentController roles = Roles();
        return Enumerable.Range(0, employee.GetRoleCount()).First(i =>
        {
            roles.GetItemComponent<Button>(i).onClick.Invoke();
            bool switchedOff = !employee.HasRole(examining);
            if (!switchedOff)
            {
                roles.GetItemComponent<Button>(i).onClick.Invoke();
            }
            return switchedOff;
        });
    }

    // A received patient crosses a dirty waiting room (SAT_MOD_DIRTY_ENVIRONMENT) while the office's
    // doctor's examining role is switched off on his panel; he waits over two hours, until the role
    // is switched back on and the doctor calls him (SAT_MOD_LONG_WAIT): his satisfaction falls by both.
    [Fact]
    public void APatientMindsADirtyWaitingRoomAndALongWait()
    {
        Logged(DirtyRoomAndLongWait);
    }

    static void DirtyRoomAndLongWait()
    {
        UnityEngine.Random.InitState(35);
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
        Dirty(17, 6, 21, 10, DirtType.DIRT);
        BehaviorPatient patient = null;
        Assert.True(Until(() =>
        {
            patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>())
                .FirstOrDefault(p => p != null && p.m_state.m_patientState == PatientState.ExaminedAtReception);
            return patient != null;
        }, 3000), "no patient was received");
        int slot = SwitchOffExamining(doctor);
        EmployeeComponent employee = doctor.GetComponent<EmployeeComponent>();
        GameDBEmployeeRole examining = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");

        MoodComponent mood = patient.GetComponent<MoodComponent>();
        Assert.True(Until(() => patient.m_state.m_patientState == PatientState.WaitingSitting, 300), patient.m_state.m_patientState.ToString());
        Assert.True(mood.HasSatisfactionModifier("SAT_MOD_DIRTY_ENVIRONMENT"));
        int dirty = mood.GetTotalSatisfaction();
        Assert.True(Until(() => DayTime.Instance.RealTimeSecondsToIngameTimeHours(patient.m_state.m_waitingTime) > 2.2f, 3000), patient.m_state.m_patientState.ToString());
        Assert.Equal(PatientState.WaitingSitting, patient.m_state.m_patientState);

        Roles().GetItemComponent<Button>(slot).onClick.Invoke();
        Assert.True(employee.HasRole(examining));
        StaffingTests.Press(KeyCode.Escape);
        Assert.True(Until(() => mood.HasSatisfactionModifier("SAT_MOD_LONG_WAIT"), 3000), patient.m_state.m_patientState.ToString());
        Assert.False(mood.HasSatisfactionModifier("SAT_MOD_SHORT_WAIT"));
        Assert.True(mood.GetTotalSatisfaction() < dirty, mood.GetTotalSatisfaction() + " " + dirty);
        SandboxTests.ExitToMenu();
    }

    // A player's statistic-based achievement (written by the test as an addon, as none ships) on
    // STAT_BUILD_OBJ unlocks when the building tools place an object.
    [Fact]
    public void AnAchievementOnTheBuiltObjectsUnlocksWhenOneIsBuilt()
    {
        DatabaseTests.Isolated(() =>
        {
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); !Directory.Exists(shipped); dir = dir.Parent)
            {
                shipped = Path.Combine(dir.Parent.FullName, "StreamingAssets");
            }
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string copy = DatabaseTests.sm_root + file.Substring(shipped.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            DatabaseTests.Boot("Addons/Builder/Database/Builder.xml",
                "<GameDBAchievement ID=\"ACHIEVEMENT_FIRST_OBJECT\"><StatisticRef>STAT_BUILD_OBJ</StatisticRef><StatisticValue>1</StatisticValue></GameDBAchievement>");
            TileObject desk;
            StaffingTests.StartWithOffice(out desk);
            Assert.True(PlayerStatistics.Instance.GetStatisticValue(Database.Instance.GetEntry<GameDBStatistic>("STAT_BUILD_OBJ")) > 0);
            Assert.Equal(1, PlayerPrefs.GetInt("ACHIEVEMENT_FIRST_OBJECT_UNLOCKED"));
            Assert.False(sm_missing.IsMatch(DatabaseTests.sm_log.ToString()));
            Assert.DoesNotContain("Exception", DatabaseTests.sm_log.ToString());
        });
    }

    // The janitor of the cleaning closet mops a large bloody room; past TWEAKABLE_JANITOR_BREAK_TIME_HOURS
    // of work and hungry, he breaks off in the middle of the room for the vending machine of his
    // closet. The closet counts him as the department's day janitor; the tiles he mopped are counted.
    [Fact]
    public void AJanitorTakesHisBreakInTheCleaningCloset()
    {
        Logged(JanitorBreak);
    }

    static void JanitorBreak()
    {
        UnityEngine.Random.InitState(35);
        Entity doctor;
        Department emergency = StaffDayTests.Clinic(out doctor);
        PatientVisitTests.Room("ROOM_TYPE_CLEANING_CLOSET", 11, 12, 16, 15);
        PatientVisitTests.Object("OBJECT_JANITOR_LOCKER", 12, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_JANITOR_CART", 13, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_VENDING_MACHINE", 15, 13, Direction.SW);
        TileObject machine = Hospital.Instance.GetGroundFloor().m_tileObjects[15, 13].m_centerObject;
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 4), new Vector2i(44, 16), true);
        PatientVisitTests.Room("ROOM_TYPE_WAITING", 33, 5, 43, 15);
        Entity janitor = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.m_departmentPersistentData.m_departmentType.Entry].m_availableNormalJanitors, 12, 12);
        Dirty(33, 5, 43, 15, DirtType.BLOOD);
        BehaviorJanitor behavior = janitor.GetComponent<BehaviorJanitor>();
        int cleaned = PlayerStatistics.Instance.GetStatisticValue(Database.Instance.GetEntry<GameDBStatistic>("STAT_TILES_CLEAN"));
        Assert.True(Until(() => emergency.m_departmentPersistentData.m_departmentValidity.m_janitorDay == 1, 100), "closet janitors " + emergency.m_departmentPersistentData.m_departmentValidity.m_janitorDay);

        float worked = 0f;
        Assert.True(Until(() =>
        {
            worked = Math.Max(worked, behavior.m_state.m_workingTime);
            return behavior.m_state.m_janitorState == BehaviorJanitorState.FulfillingNeeds;
        }, 15000), behavior.m_state.m_janitorState + " " + worked);
        Assert.True(worked > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_JANITOR_BREAK_TIME_HOURS").Value), "worked " + worked);
        Assert.Equal(0f, behavior.m_state.m_workingTime);
        Assert.Equal(machine, janitor.GetComponent<UseComponent>().m_state.m_reservedObject.GetEntity());
        Assert.Contains(Hospital.Instance.GetGroundFloor().m_mapPersistentData.m_tiles.Cast<Tile>(), t => t.m_dirtType == DirtType.BLOOD && t.m_dirtLevel > 15f);
        Assert.True(PlayerStatistics.Instance.GetStatisticValue(Database.Instance.GetEntry<GameDBStatistic>("STAT_TILES_CLEAN")) >= cleaned + 1);
        Assert.True(Until(() => janitor.GetComponent<WalkComponent>().GetCurrentTile() == machine.GetDefaultUseTile(), 300));
        SandboxTests.ExitToMenu();
    }

    // The bookmark button of the character panel bookmarks the clicked doctor (up to
    // TWEAKABLE_MAX_BOOKMARKED_EMPLOYEES) and a second click takes the bookmark away.
    [Fact]
    public void AnEmployeeIsBookmarkedFromHisPanel()
    {
        Logged(Bookmark);
    }

    static void Bookmark()
    {
        Entity doctor;
        PatientVisitTests.StartWithClinic(out doctor);
        EngineLoop.RunFrames(2);
        StaffingTests.ClickCharacter(doctor);
        Assert.Equal(doctor, CharacterPanelController.Instance.Character);
        IconButtonController button = CharacterPanelController.Instance.GetComponentInChildren<PersonalInfoPanelController>(true).m_buttonFavoriteEmployee.GetComponent<IconButtonController>();

        button.OnClick();
        Assert.True(doctor.GetComponent<BehaviorDoctor>().IsBookmarked());
        Assert.Contains(BookmarkedCharacterManager.Instance.GetBookmarkedCharactersWithoutHidden(), p => p.GetEntity() == doctor);
        button.OnClick();
        Assert.False(doctor.GetComponent<BehaviorDoctor>().IsBookmarked());
        Assert.DoesNotContain(BookmarkedCharacterManager.Instance.GetBookmarkedCharactersWithoutHidden(), p => p.GetEntity() == doctor);
        StaffingTests.Press(KeyCode.Escape);
        SandboxTests.ExitToMenu();
    }
    // A good boss made chief: the logistics panel's chief-doctor slot opens the doctor picker; his
    // portrait clicked (a doctor with PERK_GOOD_BOSS hired from the seeded pool), he heads the
    // department, the clinic's doctor gets SAT_MOD_GOOD_BOSS and ACHIEVEMENT_RIGHT_BOSS unlocks; the
    // panel shows him in the slot.
    [Fact]
    public void AGoodBossMadeChiefDoctorUnlocksTheRightBoss()
    {
        DatabaseTests.Isolated(() => Logged(RightBoss));
    }

    static void RightBoss()
    {
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor, 35);
        Entity boss = PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()].m_availableNormalDoctors
            .Where(d => d.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GOOD_BOSS")).ToList(), 20, 12);
        GameModePanelController.Instance.m_buttonLogistics.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        DepartmentManagementLogisticsHybridController panel = MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>();
        SegmentController chief = panel.m_chiefDoctorSegmentStatic.GetComponent<SegmentController>();
        chief.GetItemComponent<Button>(0).onClick.Invoke();
        Assert.True(panel.m_selectChiefDoctorPanel.activeSelf);
        EngineLoop.RunFrame();
        GameDBAchievement rightBoss = Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_RIGHT_BOSS");
        Assert.False(AchievementManager.Instance.IsAchievementUnlocked(rightBoss));
        // The portraits stand in the order of the department's doctors.
        int place = emergency.m_departmentPersistentData.m_doctors.FindIndex(d => d.GetEntity() == boss);
        panel.m_selectChiefDoctorPanel.GetComponentsInChildren<PortraitPanelController>()[place].GetComponent<Button>().onClick.Invoke();
        Assert.Equal(boss, emergency.m_departmentPersistentData.m_chiefDoctor.GetEntity());
        Assert.True(doctor.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_GOOD_BOSS"));
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(rightBoss));
        EngineLoop.RunFrames(2);
        Assert.Equal(PortraitManager.Instance.GetSlot(boss).GetTexture(), chief.GetItemComponent<RawImage>(0).texture);
        SandboxTests.ExitToMenu();
    }

    // J64's collapse buttons: the clinic's doctor examines no one (his role switched off), a nurses'
    // station's nurse answers collapses. A waiting patient clicked on the map: each of the debug
    // panel's low, medium and high collapse buttons gives him its symptom (exhaustion, hypovolemic
    // shock, heart failure) and he collapses into its collapse procedure, which runs to his end.
    [Fact]
    public void TheDebugCollapseButtonsCollapseTheClickedPatient()
    {
        DatabaseTests.Isolated(() => Logged(() => DebugToolsTests.WithDebugTools(DebugCollapses)));
    }

    static void DebugCollapses()
    {
        Entity doctor;
        Department emergency = PatientVisitTests.StartWithClinic(out doctor, 35);
        // A nurses' station's nurse answers the collapses.
        PatientVisitTests.Room("ROOM_TYPE_NURSES_STATION", 19, 12, 21, 15);
        PatientVisitTests.Object("OBJECT_NURSES_DESK", 20, 13, Direction.SW);
        PatientVisitTests.Hire(emergency, HiringManager.Instance.m_availableCharacters[emergency.GetDepartmentType()].m_availableSpecialistNurses, 20, 14);
        EngineLoop.RunFrames(2);
        SwitchOffExamining(doctor);
        StaffingTests.Press(KeyCode.Escape);
        DebugControllerEngine debug = DebugToolsTests.OpenDebugPanel();
        var presses = new[] {
            Tuple.Create(debug.m_buttonCollapseLow, "SYM_EXHAUSTION", "CONTROL_PROCEDURE_COLLAPSE_LOW"),
            Tuple.Create(debug.m_buttonCollapseMedium, "SYM_HYPOVOLEMIC_SHOCK", "CONTROL_PROCEDURE_COLLAPSE_MEDIUM"),
            Tuple.Create(debug.m_buttonCollapseHigh, "SYM_HEART_FAILURE", "CONTROL_PROCEDURE_COLLAPSE_HIGH") };
        var collapsed = new System.Collections.Generic.List<Entity>();
        foreach (var press in presses)
        {
            Entity patient = null;
            Assert.True(Until(() =>
            {
                patient = Hospital.Instance.m_characters.FirstOrDefault(c => c.GetComponent<BehaviorPatient>() != null
                    && c.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.WaitingSitting && !collapsed.Contains(c));
                return patient != null;
            }, 3000), "no patient waits for " + press.Item2);
            StaffingTests.ClickCharacter(patient);
            Assert.Equal(patient, CharacterPanelController.Instance.Character);
            DebugToolsTests.Click(press.Item1);
            Assert.Contains(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_symptoms, s => s.m_symptom.Entry.DatabaseID.ToString() == press.Item2);
            Assert.True(Until(() =>
            {
                ProcedureScript script = patient.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
                return script is ProcedureScriptCollapse && script.m_stateData.GetProcedure().DatabaseID.ToString() == press.Item3;
            }, 300), patient.GetComponent<BehaviorPatient>().m_state.m_patientState.ToString());
            collapsed.Add(patient);
        }
        Func<Entity, PatientState> state = p => p.GetComponent<BehaviorPatient>().m_state.m_patientState;
        Assert.True(Until(() => collapsed.All(p => state(p) == PatientState.Left || state(p) == PatientState.Dead), 3000),
            string.Join(" ", collapsed.Select(state)));
    }

    // The nurse's pill round: the ward's doctor records pneumonia's aspirin receipt for the patient
    // in bed (a printer in his on-call room); at the pill time the nurse takes the medicine cart of
    // her station and gives him his medicine.
    [Fact]
    public void ANurseDeliversThePrescribedMedicineAtThePillTime()
    {
        DatabaseTests.Isolated(() => Logged(MedicineRound));
    }

    static void MedicineRound()
    {
        Entity nurse;
        CareTests.StartWithWard(out nurse, seed: 1);
        PatientVisitTests.Object("OBJECT_MEDICINE_CART", 19, 14, Direction.SW);
        PatientVisitTests.Object("OBJECT_PRINTER", 23, 13, Direction.SW);
        // Pneumonia's fever takes a receipt. Seed 1 admits a patient after noon (a five-hour stay
        // lasts past the release hours): the doctor records his receipt, and the nurse's evening
        // round at 18:00 gives him his medicine.
        HospitalizationComponent patient = null;
        bool round = false;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            if (patient == null)
            {
                Entity p = Hospital.Instance.m_characters.FirstOrDefault(c => c.GetComponent<HospitalizationComponent>() != null && c.GetComponent<HospitalizationComponent>().m_state.m_medicinePrescribed);
                patient = p == null ? null : p.GetComponent<HospitalizationComponent>();
                Assert.False(patient != null && patient.m_state.m_medicineReceived);
            }
            round |= nurse.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.DeliveringMedicine
                && nurse.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity() is ProcedureScriptControlNurseDeliveringMedicine;
            return patient != null && patient.m_state.m_medicineReceived;
        }, 3000));
        Assert.True(round);
        Assert.True(patient.IsHospitalized());
        Assert.True(DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_EVENING", false), DayTime.Instance.GetDayTimeHours().ToString());
        // The round ends with the ward served: the ward's reservation is given back, the nurse returns.
        Assert.True(SandboxTests.RunUntil(() => nurse.GetComponent<BehaviorNurse>().m_state.m_nurseState != NurseState.DeliveringMedicine, 300));
        Assert.Null(MapScriptInterface.Instance.GetRoomAt(patient.m_entity.GetComponent<WalkComponent>()).m_roomPersistentData.m_reservedByCharacter.GetEntity());
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
