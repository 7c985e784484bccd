using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J20, J40, J41: notifications and the player's decisions on a patient, in a sandbox game with a
// staffed clinic, behind the launch check.
public class DecisionsTests
{
    static void Click(GameObject button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    // J20: the opening hours' notification reaches the log (at its default level LOG, no popup); a click
    // on it shows it as a popup, whose level button switches the notification to POPUP and saves that to the
    // player's prefs; the next one pauses the game in a popup until OK. An unknown ID is dropped.
    [Fact]
    public void ANotificationReachesTheLogAndAtItsLevelThePopupAndTheLevelPersists()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Start(out doctor);
            NotificationManager notifications = NotificationManager.GetInstance();
            NotificationPanelController log = NotificationPanelController.Instance;
            Assert.True(EngineLoop.RunUntil(() => notifications.m_messages.Any(m => m.m_textTitleLocID == "NOTIF_OPEN_FOR_PATIENTS"), 50));
            EngineLoop.RunFrame();
            GameObject row = log.m_notificationMessagePanels[0];
            Assert.True(row.activeSelf);
            Assert.Equal("NOTIF_OPEN_FOR_PATIENTS", notifications.m_messages.Last().m_textTitleLocID);
            Assert.False(log.m_popupPanel.activeSelf);

            Click(row.transform.Find("MainButton").gameObject);
            EngineLoop.RunFrames(2);
            PopupPanelController popup = log.m_popupPanel.GetComponent<PopupPanelController>();
            Assert.True(popup.gameObject.activeSelf);
            Click(popup.m_messageLevelTooltipArea);
            Assert.Equal(NotificationLevel.POPUP, PlayerProfile.Instance.GetNotificationLevel("NOTIF_OPEN_FOR_PATIENTS"));
            Assert.Contains("<pref key=\"NOTIF_OPEN_FOR_PATIENTS\" type=\"string\">POPUP</pref>", File.ReadAllText(Path.Combine(Application.persistentDataPath, "playerprefs.xml")));
            Click(popup.m_buttonClose);
            EngineLoop.RunFrame();
            Assert.False(popup.gameObject.activeSelf);

            notifications.AddMessage(null, "NOTIF_NO_SUCH_NOTIFICATION");
            notifications.AddMessage(null, "NOTIF_OPEN_FOR_PATIENTS");
            EngineLoop.RunFrame();
            Assert.Equal(2, notifications.m_messages.Count(m => m.m_textTitleLocID == "NOTIF_OPEN_FOR_PATIENTS"));
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
            // The level cycles POPUP -> NONE -> LOG (its default again, for the next games of this process).
            Click(popup.m_messageLevelTooltipArea);
            Click(popup.m_messageLevelTooltipArea);
            Assert.Equal(NotificationLevel.LOG, PlayerProfile.Instance.GetNotificationLevel("NOTIF_OPEN_FOR_PATIENTS"));
            Click(popup.m_buttonC);
            EngineLoop.RunFrame();
            Assert.False(popup.gameObject.activeSelf);
            Assert.NotEqual(0, GameTimeController.Instance.TimeMultiplier);

            Click(log.m_clearAllButton);
            Assert.Empty(notifications.m_messages);
            SandboxTests.ExitToMenu();
        });
    }

    // A click on a character reaches MapEditorUIController.UpdateMouse, which (on a raycast hit) gives
    // the entity to the character panel and opens it: the same two steps here, the panel opened first
    // (the stand-in's scene wakes the panel's parts when they are first used, the engine's when the
    // scene loads).
    static CharacterPanelPatientPanelController Select(Entity patient)
    {
        CharacterPanelController.Instance.gameObject.SetActive(true);
        CharacterPanelController.Instance.Character = patient;
        EngineLoop.RunFrames(2);
        return CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>();
    }

    // The clinic's first patient who waits (received, not yet examined).
    static BehaviorPatient WaitingPatient()
    {
        BehaviorPatient waiting = null;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            waiting = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>())
                .FirstOrDefault(p => p != null && p.m_state.m_patientState == PatientState.WaitingSitting);
            return waiting != null;
        }, 2000));
        return waiting;
    }

    static Department Start(out Entity doctor, int? seed = null)
    {
        Department emergency = PatientVisitTests.StartWithClinic(out doctor, seed);
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        return emergency;
    }

    // J40: the patient panel's send-home button asks first (the patient is not treated); confirmed,
    // the patient is sent home, shocked, and walks off the lot.
    [Fact]
    public void APatientSentHomeFromHisPanelLeaves()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Start(out doctor);
            BehaviorPatient patient = WaitingPatient();
            CharacterPanelPatientPanelController panel = Select(patient.m_entity);

            Click(panel.m_buttonSendToAnotherHospital);
            Assert.True(panel.m_confirmSendToAnotherHospitalPanel.activeSelf);
            EngineLoop.RunFrame();
            Click(panel.m_confirmSendToAnotherHospitalPanel.GetComponent<ConfirmSendPatientHomeController>().m_confirmButton);
            Assert.False(panel.m_confirmSendToAnotherHospitalPanel.activeSelf);
            Assert.True(patient.m_state.m_sentHome);
            Assert.True(patient.m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_SHOCKED"));
            Assert.True(EngineLoop.RunUntil(() => patient.m_state.m_patientState == PatientState.Left, 1000));
            Assert.False(patient.HasBeenTreated());
            SandboxTests.ExitToMenu();
        });
    }

    // J40, J20: on the patient panel the priority cycles; the player takes control of the patient,
    // who is bookmarked: the bookmarks bar shows him and its portrait opens his panel again; back to
    // the doctors' control; the symptoms and diagnoses tables open on him.
    [Fact]
    public void ThePatientPanelSetsPriorityAndControlBookmarksAndOpensItsTables()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Start(out doctor);
            BehaviorPatient patient = WaitingPatient();
            CharacterPanelPatientPanelController panel = Select(patient.m_entity);

            Assert.Equal(SymptomHazard.Medium, patient.m_state.m_priority);
            Click(panel.m_buttonPriority);
            Assert.Equal(SymptomHazard.High, patient.m_state.m_priority);
            Click(panel.m_buttonPriority);
            Assert.Equal(SymptomHazard.Low, patient.m_state.m_priority);
            // The emergency flag raises the priority to High, and the cycle goes on from there.
            Click(panel.m_buttonCodeBlue);
            Assert.Equal(SymptomHazard.High, patient.m_state.m_priority);
            Click(panel.m_buttonPriority);
            Assert.Equal(SymptomHazard.Low, patient.m_state.m_priority);

            Click(panel.m_buttonPatientControlPlayer);
            Assert.Equal(PatientControlMode.PlayerControl, patient.GetControlMode());
            Assert.True(patient.IsBookmarked());
            CharacterPanelController.Instance.gameObject.SetActive(false);
            EngineLoop.RunFrame();
            BookmarkedCharacterPanelController bookmarks = (BookmarkedCharacterPanelController)UnityEngine.Object.FindObjectsOfType(typeof(BookmarkedCharacterPanelController))[0];
            GameObject portrait = bookmarks.transform.GetComponentsInChildren<BookmarkedPortraitController>().Single().gameObject;
            Click(portrait.GetComponentInChildren<Button>().gameObject);
            Assert.True(CharacterPanelController.Instance.gameObject.activeSelf);
            Assert.Equal(patient.m_entity, CharacterPanelController.Instance.Character);
            Click(panel.m_buttonPatientControlDoctors);
            Assert.Equal(PatientControlMode.AI, patient.GetControlMode());
            Assert.False(patient.IsBookmarked());

            Click(panel.m_symptomsListButton);
            Click(panel.m_diagnosesListButton);
            EngineLoop.RunFrames(2);
            Assert.Equal(patient.m_entity, panel.m_symptomsTable.GetComponent<SymptomsTable>().m_patient);
            Assert.Equal(patient.m_entity, panel.m_diagnosesTable.GetComponent<DiagnosesTable>().m_patient);
            Assert.True(panel.m_diagnosesTable.activeSelf);
            SandboxTests.ExitToMenu();
        });
    }

    static ProcedureQueue Queue(BehaviorPatient patient)
    {
        return patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue;
    }

    // J40: a click on an examination the panel recommends (the physical examination) plans it after the interview the reception planned; a click on that planned
    // interview cancels it, and the doctor does the player's examination next.
    [Fact]
    public void AnExaminationScheduledFromThePanelIsDoneNext()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Start(out doctor, 2);
            BehaviorPatient patient = WaitingPatient();
            CharacterPanelPatientPanelController panel = Select(patient.m_entity);
            // The panel recommends examinations while a symptom is hidden (the fever).
            Assert.Equal(1, patient.m_state.m_medicalCondition.GetNumberOfHiddenSymptoms());

            Click(panel.m_availableExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(0).gameObject);
            EngineLoop.RunFrame();
            // The interview the reception planned is first: a click on it cancels it.
            Assert.Equal("EXM_INTERVIEW", Queue(patient).m_plannedExaminationStates[0].m_examination.Entry.DatabaseID.ToString());
            Click(panel.m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(0).gameObject);
            Assert.Equal("EXM_PHYSICAL_EXAMINATION", Queue(patient).m_plannedExaminationStates.Single().m_examination.Entry.DatabaseID.ToString());
            Assert.True(EngineLoop.RunUntil(() => Queue(patient).m_finishedExaminations.Count > 1, 1000));
            Assert.Equal("EXM_PHYSICAL_EXAMINATION", Queue(patient).m_finishedExaminations[1].m_examination.Entry.DatabaseID.ToString());
            SandboxTests.ExitToMenu();
        }));
    }

    // J40: the player picks a possible diagnosis (a wrong one: the patient has a cold) before the
    // doctor has diagnosed; the doctor keeps it and prescribes its treatment.
    [Fact]
    public void AForcedDiagnosisIsUsedForTheTreatment()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Start(out doctor, 2);
            BehaviorPatient patient = WaitingPatient();
            CharacterPanelPatientPanelController panel = Select(patient.m_entity);
            MedicalCondition condition = patient.m_state.m_medicalCondition;
            int bronchitis = condition.m_possibleDiagnoses.FindIndex(d => d.m_diagnosis.Entry.DatabaseID.ToString() == "DIA_BRONCHITIS");

            DiagnosisPanelController diagnoses = panel.m_diagnosisPossibleStaticSegment.GetComponent<DiagnosisPanelController>();
            Click(diagnoses.m_possibleDiagnosesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(bronchitis).gameObject);
            Assert.Equal("DIA_BRONCHITIS", condition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
            Assert.True(patient.HasBeenIncorrectlyDiagnosed());
            // The rest at home (the syrup here) is the active treatment the patient leaves with.
            Assert.True(EngineLoop.RunUntil(() => Queue(patient).m_activeTreatmentStates.Count > 0, 1000));
            Assert.Equal("TRT_COUGH_SYRUP", Queue(patient).m_activeTreatmentStates.Single().m_treatment.Entry.DatabaseID.ToString());
            Assert.Equal("DIA_BRONCHITIS", condition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
            SandboxTests.ExitToMenu();
        });
    }

    // J20: the notification that the second insurer is available, opened from the log as a popup,
    // offers to open the insurance tab of the hospital management, which its button does.
    [Fact]
    public void APopupOpensTheInsuranceTab()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Start(out doctor);
            NotificationManager notifications = NotificationManager.GetInstance();
            Assert.True(EngineLoop.RunUntil(() => notifications.m_messages.Any(m => m.m_textTitleLocID == "NOTIF_INSUR_COMPANY_NOW_AVLBL"), 50));
            NotificationPanelController log = NotificationPanelController.Instance;
            // The log opened, its rows count back from the last message.
            Click(log.m_openLogButton);
            EngineLoop.RunFrame();
            int row = notifications.m_lastShownMessageIndex - notifications.m_messages.FindIndex(m => m.m_textTitleLocID == "NOTIF_INSUR_COMPANY_NOW_AVLBL");
            Click(log.m_notificationMessagePanels[row].transform.Find("MainButton").gameObject);
            EngineLoop.RunFrames(2);
            PopupPanelController popup = log.m_popupPanel.GetComponent<PopupPanelController>();
            Assert.True(popup.m_buttonA.activeSelf);
            Click(popup.m_buttonA);
            EngineLoop.RunFrame();
            Assert.False(popup.gameObject.activeSelf);
            Assert.True(HospitalManagementPanelController.Instance.gameObject.activeSelf);
            Assert.True(HospitalManagementPanelController.Instance.m_tabInsurance.activeSelf);
            SandboxTests.ExitToMenu();
        });
    }

    // J20, J40: a patient the player controls waits for him after his interview; the notification
    // that says so, opened from the log as a popup, goes to the patient: his panel opens on him.
    [Fact]
    public void APopupGoesToThePatientWhoWaitsForThePlayer()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Start(out doctor);
            BehaviorPatient patient = WaitingPatient();
            Click(Select(patient.m_entity).m_buttonPatientControlPlayer);
            CharacterPanelController.Instance.gameObject.SetActive(false);
            Assert.True(EngineLoop.RunUntil(() => patient.m_state.m_waitingForPlayer, 2000));
            EngineLoop.RunFrame();
            NotificationPanelController log = NotificationPanelController.Instance;
            Assert.Equal("NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", NotificationManager.GetInstance().m_messages.Last().m_textTitleLocID);
            Click(log.m_notificationMessagePanels[0].transform.Find("MainButton").gameObject);
            EngineLoop.RunFrames(2);
            PopupPanelController popup = log.m_popupPanel.GetComponent<PopupPanelController>();
            Click(popup.m_buttonA);
            Assert.True(CharacterPanelController.Instance.gameObject.activeSelf);
            Assert.Equal(patient.m_entity, CharacterPanelController.Instance.Character);
            Vector2i tile = patient.GetComponent<WalkComponent>().GetCurrentTile();
            Assert.Equal(IsometricUtils.WorldToIsometricFixedZ(new Vector3(tile.m_x, tile.m_y, 0)).y, Camera.main.transform.position.y, 3);
            Click(popup.m_buttonC);
            EngineLoop.RunFrame();
            Assert.False(popup.gameObject.activeSelf);
            SandboxTests.ExitToMenu();
        });
    }

    static Button Item(GameObject segment, int index)
    {
        return segment.GetComponent<SegmentController>().GetItemComponent<Button>(index);
    }

    // J40: the player takes control of a patient, who waits for him after his interview; from the
    // panel he schedules the cough syrup and the rest at home, then cancels the rest at home (a
    // click on it in the planned list): the doctor gives the syrup.
    [Fact]
    public void ATreatmentScheduledFromThePanelIsDoneNext()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Start(out doctor, 2);
            BehaviorPatient patient = WaitingPatient();
            // A click on the patient where he sits opens his panel.
            StaffingTests.Press(KeyCode.Escape);
            StaffingTests.ClickCharacter(patient.m_entity);
            Assert.Equal(patient.m_entity, CharacterPanelController.Instance.Character);
            CharacterPanelPatientPanelController panel = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>();
            Click(panel.m_buttonPatientControlPlayer);
            Assert.True(EngineLoop.RunUntil(() => patient.m_state.m_waitingForPlayer, 2000));
            EngineLoop.RunFrames(2);
            FakeMap<GameDBTreatment, ProcedureSceneAvailability> treatments = patient.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(patient.m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);
            Func<string, int> index = id => treatments.m_keys.FindIndex(t => t.DatabaseID.ToString() == id);
            int syrup = index("TRT_COUGH_SYRUP"), rest = index("TRT_REST_AT_HOME");

            Click(Item(panel.m_availableTreatmentsStaticSegment, syrup).gameObject);
            Click(Item(panel.m_availableTreatmentsStaticSegment, rest).gameObject);
            EngineLoop.RunFrame();
            Assert.Equal(2, Queue(patient).m_plannedTreatmentStates.Count);
            Click(Item(panel.m_activeTreatmentsStaticSegment, 1).gameObject);
            Assert.Equal("TRT_COUGH_SYRUP", Queue(patient).m_plannedTreatmentStates.Single().m_treatment.Entry.DatabaseID.ToString());
            Assert.True(EngineLoop.RunUntil(() => Queue(patient).m_activeTreatmentStates.Count > 0, 1000));
            Assert.Equal("TRT_COUGH_SYRUP", Queue(patient).m_activeTreatmentStates.Single().m_treatment.Entry.DatabaseID.ToString());
            SandboxTests.ExitToMenu();
        });
    }

    // J40: the patient panel's surgery button opens the surgery table of the patient's department
    // (the emergency), which lists no one: the cold needs no surgery.
    [Fact]
    public void ThePatientPanelOpensTheSurgeryTableOfHisDepartment()
    {
        SandboxTests.RunLogged(() =>
        {
            Entity doctor;
            Department emergency = Start(out doctor);
            BehaviorPatient patient = WaitingPatient();
            CharacterPanelPatientPanelController panel = Select(patient.m_entity);
            Click(panel.m_surgeryButton);
            EngineLoop.RunFrames(2);
            Assert.True(panel.m_surgeryTable.activeSelf);
            Assert.Equal(emergency, Hospital.Instance.GetActiveDepartment());
            Assert.NotNull(panel.m_surgeryTable.GetComponent<TableController>());
            Assert.Empty(panel.m_surgeryTable.GetComponent<SurgeryTable>().m_surgeryPatients);
            SandboxTests.ExitToMenu();
        });
    }


    // J41: without the DLC data (none ships) F5 does not switch to doctor mode and its button is hidden.
    [Fact]
    public void DoctorModeStaysLockedWithoutTheDlcData()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            Assert.Null(Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED"));
            StaffingTests.Press(KeyCode.F5);
            Assert.NotEqual(ViewModes.DOCTOR_MODE, ViewModeController.Instance.m_currentMode);
            Assert.False(GameModePanelController.Instance.m_buttonDoctorMode.activeSelf);
            Assert.False(GameModePanelController.Instance.m_panelDoctorMode.activeSelf);
            SandboxTests.ExitToMenu();
        });
    }

    // J41 with the DLC data: an addon (the switch and the doctor mode's character filters, written into the test's own temp copy of StreamingAssets, in
    // its own AppDomain, as the database is read once per process) enables doctor mode. F5 switches
    // to it; the player takes control of the clinic's doctor (the add button, the doctor chosen from
    // the list), whose patient then waits for the player, who picks the doctor's next examination;
    // the difficulty panel sets the first level.
    [Fact]
    public void DoctorModeWithTheDlcDataLetsThePlayerPickADoctorsNextExamination()
    {
        DatabaseTests.Isolated(InDoctorModeDomain);
    }

    static void InDoctorModeDomain()
    {
        string root = Path.Combine(Path.GetTempPath(), "docmode-" + Guid.NewGuid().ToString("N"));
        try
        {
            Player.SetFolders(new string[0]);
            foreach (string file in Directory.GetFiles(Application.streamingAssetsPath, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(root, file.Substring(Application.streamingAssetsPath.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Directory.CreateDirectory(Path.Combine(root, "Addons", "DocMode", "Database"));
            File.WriteAllText(Path.Combine(root, "Addons", "DocMode", "Database", "DocMode.xml"),
                "<Database><GameDBTweakableInt ID=\"DLC_DOC_MODE_MODE_ENABLED\"><Value>1</Value></GameDBTweakableInt>"
                + string.Concat(new[] { "HAZARD", "PROFIT", "SATISFACTION", "CRITICAL", "WAITING_FOR_TRT", "WAITING_FOR_EXM", "NO_DIAGNOSIS", "CONTROLLED" }
                    .Select(f => "<GameDBCharacterFilter ID=\"CHAR_FILTER_" + f + "\"><Color><R>255</R><G>128</G><B>0</B></Color></GameDBCharacterFilter>")) + "</Database>");
            // The title boot reads the database from the copy, with the addon.
            EngineLoop.Reset();
            Application.streamingAssetsPath = root;
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "PersistentData")).FullName;
            Player.RegisterScenes();
            EngineLoop.LoadScene("title_screen");
            EngineLoop.RunFrame();
            SandboxTests.RunLogged(DoctorModeJob);
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("failure", e.ToString());
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    static void DoctorModeJob()
    {
        Assert.NotNull(Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED"));
        Entity doctor;
        Start(out doctor, 2);
        StaffingTests.Press(KeyCode.F5);
        Assert.Equal(ViewModes.DOCTOR_MODE, ViewModeController.Instance.m_currentMode);
        Assert.True(GameModePanelController.Instance.m_panelDoctorMode.activeSelf);

        ControlledDoctorsPanelController doctors = CameraController.sm_instance.m_controlledDoctorsPanel.GetComponent<ControlledDoctorsPanelController>();
        Click(doctors.m_addDoctorButtons[0]);
        doctors.m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().OnRowSelected(0);
        Assert.Equal(doctor, Hospital.Instance.m_state.m_selectedControlledDoctor.GetEntity());

        BehaviorPatient patient = null;
        bool waiting = EngineLoop.RunUntil(() =>
        {
            patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>())
                .FirstOrDefault(p => p != null && p.m_state.m_doctor.GetEntity() == doctor);
            return patient != null && patient.m_state.m_waitingForPlayer;
        }, 2000);
        Assert.True(waiting);
        Assert.Equal(PatientControlMode.PlayerControl, patient.GetControlMode());
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS");
        int done = Queue(patient).m_finishedExaminations.Count;

        // The patient's portrait in the doctor mode panel opens his character panel as a click on him does.
        CharacterPanelPatientPanelController panel = Select(patient.m_entity);
        Click(panel.m_availableExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(0).gameObject);
        Assert.Equal("EXM_PHYSICAL_EXAMINATION", Queue(patient).m_plannedExaminationStates.Single().m_examination.Entry.DatabaseID.ToString());
        Assert.True(EngineLoop.RunUntil(() => Queue(patient).m_finishedExaminations.Count > done, 1000));
        Assert.Equal("EXM_PHYSICAL_EXAMINATION", Queue(patient).m_finishedExaminations[done].m_examination.Entry.DatabaseID.ToString());
        Assert.Equal(doctor, patient.m_state.m_doctor.GetEntity());

        // The difficulty panel: hiding the diagnoses' percentages of controlled patients is the first level.
        DoctorModePanelController doctorMode = GameModePanelController.Instance.m_panelDoctorMode.GetComponent<DoctorModePanelController>();
        Click(doctorMode.m_hardCoreModeButton);
        EngineLoop.RunFrame();
        HardCoreModePanelController hardCore = doctorMode.m_hardCoreModePanel.GetComponent<HardCoreModePanelController>();
        Assert.True(hardCore.gameObject.activeSelf);
        Click(hardCore.m_diagnosePercentageButtonControlled);
        EngineLoop.RunFrame();
        Assert.Equal(1, HardCoreModePanelController.GetHardCoreModeLevel());
        Assert.EndsWith("EASY_MODE", doctorMode.m_textHardCoreModeName.GetComponent<Text>().text);
        SandboxTests.ExitToMenu();
    }
}
