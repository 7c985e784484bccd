/*
 * Drives the bottom-bar switch between game, building, logistics and doctor-mode views, and tracks
 * how much of the HUD is shown. Clicks, Tab and F2–F5 all lead into the three OnButton handlers.
 * Each handler returns early while a dialog is open. Otherwise it resets the map editor, swaps the
 * button icons, shows the matching panels, raises a global event and sets whether sound is paused.
 * Every frame, Update also recolours the mode border and, when the doctor-mode database entry
 * exists, makes the doctor-mode button blink for patients who need the player.
 */
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class GameModePanelController : MonoBehaviour {
    public GameObject m_canvasDraggablePanels;
    public GameObject m_panelBuilding;
    public GameObject m_panelLogistics;
    public GameObject m_panelDoctorMode;
    public GameObject m_buttonGame;
    public GameObject m_buttonBuilding;
    public GameObject m_buttonLogistics;
    public GameObject m_buttonDoctorMode;
    public GameObject m_buttonDebugTools;
    public GameObject m_buttonMenu;
    public GameObject m_gameModeBorder;
    public GameObject m_buttonTutorial;

    public GameObject m_mainPanel;
    public GameObject m_mainPanelTransparent;
    public GameObject m_notificationPanel;

    /// <summary>
    /// Starting HUD level; outside the editor, Start steps it once through SwitchUILevel, so a
    /// build begins one level past this value.
    /// </summary>
    public GameModeUILevel m_UILevel = GameModeUILevel.NORMAL;

    /// <summary>
    /// Single live controller. Awake sets it from the first instance and destroys the GameObject of
    /// any later one.
    /// </summary>
    static GameModePanelController sm_instance;
    public static GameModePanelController Instance {
        get { return sm_instance; }
    }

    /// <summary>
    /// The previous frame's critical-patient result, so the pager sound plays only when it turns
    /// from false to true.
    /// </summary>
    bool m_criticalPatient;
    /// <summary>
    /// Seconds summed while the doctor-mode entry exists; it feeds the blink sine and is never
    /// reset.
    /// </summary>
    float m_blinkingTime;

    public void Awake() {
        if (sm_instance == null) {
            sm_instance = this;
        } else if (sm_instance != this) {
            Destroy(gameObject);
        }
    }

    public void Start() {
        // The game and logistics buttons cancel any pending map-editor action before switching;
        // the building button is wired straight to its handler.
        m_buttonGame.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            MapEditorUIController.Instance.CancelWhateverAction();
            OnButtonGameClicked();
        });
        m_buttonBuilding.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonBuildingClicked);
        m_buttonLogistics.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            MapEditorUIController.Instance.CancelWhateverAction();
            OnButtonLogisticsClicked();
        });

        // Doctor mode counts as enabled when the entry exists at all, whatever its integer value;
        // the same lookup is repeated wherever the mode is checked.
        var doctorModeEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
        if (doctorModeEnabled) {
            m_buttonDoctorMode.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
                MapEditorUIController.Instance.CancelWhateverAction();
                OnButtonGameClicked(true);
            });
        } else {
            m_buttonDoctorMode.SetActive(false);
        }

        // Initial icon ids, the same set that OnButtonGameClicked applies outside doctor mode.
        m_buttonGame.GetComponent<IconButtonController>().SetIcon(25);
        m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(28);
        m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
        m_buttonDoctorMode.GetComponent<IconButtonController>().SetIcon(2473);

        if (!Application.isEditor) {
            SwitchUILevel();
        }
    }

    public void Update() {
        UpdateKeyboard();
        ChangeGameModeBorder();

        // The blink and patient scan run only when the doctor-mode entry exists, so patients'
        // controlled-UI time also grows only then.
        var doctorModeEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
        if (doctorModeEnabled) {
            UpdateDoctorModeButton();
        }
    }

    public void UpdateKeyboard() {
        // Tab cycles through the modes. In-game view goes to building, an open building panel goes
        // to logistics, and logistics goes to doctor mode if enabled, else back to game. Doctor
        // mode returns to game. The view mode is tested before the panel, so Tab from the game
        // view always lands in building.
        if (Input.GetKeyDown(KeyCode.Tab)) {
            if (ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS) {
                OnButtonBuildingClicked();
            } else if (m_panelBuilding.activeInHierarchy) {
                OnButtonLogisticsClicked();
            } else if (ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS) {
                var doctorModeEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
                OnButtonGameClicked(doctorModeEnabled);
            } else if (ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE) {
                OnButtonGameClicked();
            }
        }

        // The else-if chain means only the first of F2–F5 pressed in a frame takes effect; F5 does
        // nothing when doctor mode is disabled.
        if (Input.GetKeyDown(KeyCode.F2)) {
            OnButtonGameClicked();
        } else if (Input.GetKeyDown(KeyCode.F3)) {
            OnButtonBuildingClicked();
        } else if (Input.GetKeyDown(KeyCode.F4)) {
            OnButtonLogisticsClicked();
        } else if (Input.GetKeyDown(KeyCode.F5)) {
            var doctorModeEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
            if (doctorModeEnabled) {
                OnButtonGameClicked(true);
            }
        }

        // In non-developer builds the debug-tools button is hidden again every frame, which
        // overrides SwitchUILevel turning it on at the DEBUG level.
        if (DebugControllerEngine.DEVELOPER_BUILD) {
            if (Input.GetKeyDown(KeyCode.U)) {
                SwitchUILevel();
            }
        } else {
            m_buttonDebugTools.SetActive(false);
        }
    }

    void SwitchUILevel() {
        // Advances the enum by one and wraps anything past HIDDEN back to DEBUG; this relies on
        // HIDDEN being the highest level in use.
        m_UILevel = (GameModeUILevel) (((int) m_UILevel) + 1);
        if ((int) m_UILevel > (int) GameModeUILevel.HIDDEN) {
            m_UILevel = GameModeUILevel.DEBUG;
        }

        // Only DEBUG shows the debug-tools button, and only HIDDEN hides the menu, mode buttons
        // and main panels.
        m_buttonDebugTools.SetActive(m_UILevel == GameModeUILevel.DEBUG);
        m_buttonMenu.SetActive(m_UILevel < GameModeUILevel.HIDDEN);
        m_buttonTutorial.SetActive(m_UILevel < GameModeUILevel.HIDDEN);
        m_buttonGame.SetActive(m_UILevel < GameModeUILevel.HIDDEN);
        m_buttonBuilding.SetActive(m_UILevel < GameModeUILevel.HIDDEN);
        m_buttonLogistics.SetActive(m_UILevel < GameModeUILevel.HIDDEN);

        var doctorModeEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
        m_buttonDoctorMode.SetActive(m_UILevel < GameModeUILevel.HIDDEN && doctorModeEnabled);

        m_mainPanel.SetActive(m_UILevel < GameModeUILevel.HIDDEN);
        m_mainPanelTransparent.SetActive(m_UILevel < GameModeUILevel.HIDDEN);
        m_notificationPanel.SetActive(m_UILevel < GameModeUILevel.HIDDEN);
    }

    public void OnButtonGameClicked(bool doctorMode = false) {
        // Mode switches are ignored while a dialog holds the UI state.
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog) {
            return;
        }
        // The pending undo snapshot is dropped before leaving the current mode.
        Solrelix.UndoManager.sm_Instance.DiscardSnapshot(true);
        // A move in progress is cancelled before SetState clears the editor state; once the state
        // is None, this check could no longer spot the move.
        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ||
            MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject) {
            MapEditorController.sm_instance.m_objectMover.CancelMoveObject();
        }

        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
        // Clears the floor preview prefab and mouse selection so no building tool stays armed in
        // the game view.
        MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
        MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
        MapEditorUIController.Instance.ResetRoomToValidate();
        // The same handler serves both game and doctor mode; the flag picks the view mode, icon
        // set and whether the doctor panel is shown.
        ViewModeController.Instance.SwitchMode(doctorMode ? ViewModes.DOCTOR_MODE : ViewModes.GAME_WALLS);

        if (!doctorMode) {
            m_buttonGame.GetComponent<IconButtonController>().SetIcon(25);
            m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(28);
            m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
            m_buttonDoctorMode.GetComponent<IconButtonController>().SetIcon(2473);
        } else {
            m_buttonGame.GetComponent<IconButtonController>().SetIcon(26);
            m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(28);
            m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
            m_buttonDoctorMode.GetComponent<IconButtonController>().SetIcon(2472);
        }

        m_panelBuilding.SetActive(false);
        m_panelLogistics.SetActive(false);
        // The logistics right-hand panel is a child that is also hidden on its own, because the
        // logistics handler toggles it separately.
        m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(false);
        m_panelDoctorMode.SetActive(doctorMode);
        if (doctorMode) {
            // Refreshes the doctor panel at once so it does not show stale content for a frame.
            m_panelDoctorMode.GetComponent<DoctorModePanelController>().Update();
        }
        m_canvasDraggablePanels.SetActive(true);

        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent {
            m_eventType = GlobalEventType.GAME_MODE_SWITCHED_GAME
        });

        // Pause/unpause sounds
        SoundEngine.Instance.SetPaused((GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI == 0) || TutorialController.Instance.IsPaused());
    }

    public void OnButtonBuildingClicked() {
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog) {
            return;
        }
        // Unlike the game and logistics handlers, this one does not discard the undo snapshot,
        // reset editor state or call ViewModeController. The mode restored is left to
        // BuildingPanelController.SwitchToLastMode.
        MapEditorUIController.Instance.ResetRoomToValidate();
        if (Solrelix.HiringManager.Instance.HiredCharacter != null) {
            Solrelix.HiringManager.Instance.HiredCharacter = null; //Remove hired character highlight
        }
        m_buttonGame.GetComponent<IconButtonController>().SetIcon(26);
        m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(27);
        m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
        m_buttonDoctorMode.GetComponent<IconButtonController>().SetIcon(2473);
        m_panelBuilding.SetActive(true);
        m_panelLogistics.SetActive(false);
        m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(false);
        m_panelDoctorMode.SetActive(false);
        // The draggable-panel canvas is hidden in building mode and shown again by the other two
        // handlers.
        m_canvasDraggablePanels.SetActive(false);

        m_panelBuilding.GetComponent<BuildingPanelController>().SwitchToLastMode();

        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent {
            m_eventType = GlobalEventType.GAME_MODE_SWITCHED_BUILDING
        });

        // Pause/unpause sounds
        SoundEngine.Instance.SetPaused(true);
    }

    /// <summary>
    /// Applies the same icons, panel visibility and sound pause as the building handler. It skips
    /// the dialog check, the hiring reset, SwitchToLastMode and the global event.
    /// </summary>
    public void SwitchToBuilding() {
        m_buttonGame.GetComponent<IconButtonController>().SetIcon(26);
        m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(27);
        m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
        m_buttonDoctorMode.GetComponent<IconButtonController>().SetIcon(2473);
        m_panelBuilding.SetActive(true);
        m_panelLogistics.SetActive(false);
        m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(false);
        m_panelDoctorMode.SetActive(false);
        m_canvasDraggablePanels.SetActive(false);

        // Pause/unpause sounds
        SoundEngine.Instance.SetPaused(true);
    }

    public void OnButtonLogisticsClicked() {
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog) {
            return;
        }
        Solrelix.UndoManager.sm_Instance.DiscardSnapshot(true);
        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ||
            MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject) {
            MapEditorController.sm_instance.m_objectMover.CancelMoveObject();
        }

        MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
        MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
        MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;

        MapEditorUIController.Instance.ResetRoomToValidate();
        MapEditorUIController.Instance.UpdateRoomButtons();

        ViewModeController.Instance.SwitchMode(ViewModes.LOGISTICS);
        m_buttonGame.GetComponent<IconButtonController>().SetIcon(26);
        m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(28);
        m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(29);
        m_buttonDoctorMode.GetComponent<IconButtonController>().SetIcon(2473);

        m_panelDoctorMode.SetActive(false);
        m_canvasDraggablePanels.SetActive(true);
        m_panelBuilding.SetActive(false);
        m_panelLogistics.SetActive(true);
        // The right-hand logistics panel shows only when the active department's type allows both
        // diagnoses and hospitalization; if either No flag is set, it stays hidden.
        m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(!Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().NoDiagnoses && !Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().NoHospitalization);

        // Called directly so the logistics panel refreshes on the frame it opens.
        m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().Update();

        // Closes any building sub-panels left open, since the building panel itself has just been
        // hidden.
        m_panelBuilding.GetComponent<BuildingPanelController>().HideAllPanels();

        // Pause/unpause sounds
        SoundEngine.Instance.SetPaused(true);
    }

    /// <summary>
    /// Runs every frame. The border shows only in building, building-floors and logistics views,
    /// and never at the HIDDEN level. In logistics its colour follows the hiring shift, day or
    /// night.
    /// </summary>
    public void ChangeGameModeBorder() {
        if (m_UILevel != GameModeUILevel.HIDDEN) {
            if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS) {
                m_gameModeBorder.SetActive(true);
                m_gameModeBorder.GetComponent<Image>().color = UISettings.Instance.GAME_MODE_BUILDING;
            } else if (ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS) {
                m_gameModeBorder.SetActive(true);
                if (Solrelix.HiringManager.Instance.m_shift == Shift.DAY) {
                    m_gameModeBorder.GetComponent<Image>().color = UISettings.Instance.GAME_MODE_MANAGEMENT_DAY;
                } else {
                    m_gameModeBorder.GetComponent<Image>().color = UISettings.Instance.GAME_MODE_MANAGEMENT_NIGHT;
                }
            } else {
                m_gameModeBorder.SetActive(false);
            }
        } else {
            m_gameModeBorder.SetActive(false);
        }
    }

    public void UpdateDoctorModeButton() {
        m_blinkingTime += Time.deltaTime;

        bool criticalPatient = false;
        bool waitingPatient = false;
        // Scans player-controlled patients; characters without a BehaviorPatient component are
        // skipped.
        foreach (var character in Hospital.Instance.m_characters) {
            var patient = character.GetComponent<BehaviorPatient>();
            if (patient != null) {
                if (patient.GetControlMode() == PatientControlMode.PlayerControl) {
                    var procedureComponent = character.GetComponent<ProcedureComponent>();
                    // Each frame the scan runs, it adds to the patient's controlled-UI time,
                    // whether or not the patient is flagged below.
                    patient.m_state.m_shownInControlledUITime += UnityEngine.Time.deltaTime;

                    // A patient with any planned treatment or examination, an active examination
                    // or a lab procedure is busy, so it cannot raise the critical or waiting flag.
                    bool neededUpdalate = false;
                    neededUpdalate = procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 ||
                                       procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0 ||
                                       procedureComponent.m_state.m_procedureQueue.m_activeExamination != null ||
                                       procedureComponent.m_state.m_procedureQueue.m_labProcedures.Count > 0;

                    if (!neededUpdalate && ControlledPatientPortraitSegmentController.ShowAsCritical(character)) {
                        criticalPatient = true;
                    }

                    if (!neededUpdalate && ControlledPatientPortraitSegmentController.IsWaitingForPlayer(character)) {
                        waitingPatient = true;
                    }
                }
            }
        }

        // Plays the pager only on the frame the critical state first appears, not on every frame
        // while it lasts.
        if (criticalPatient && !m_criticalPatient) {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_PAGER", 1.0f);
        }
        m_criticalPatient = criticalPatient;

        // Inside doctor mode the button holds a fixed sprite and does not blink.
        if (ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE) {
            m_buttonDoctorMode.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(2472);
        } else {
            // Change icon for critical patient (blink)
            var blink = System.Math.Sin(m_blinkingTime * 3.14);
            if (blink > 0.5) {
                // A critical patient takes priority over a waiting one; these alert sprites are
                // set on the Image directly, while the default goes through SetIcon.
                if (criticalPatient) {
                    m_buttonDoctorMode.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(2509);
                } else if (waitingPatient) {
                    m_buttonDoctorMode.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(2510);
                } else {
                    m_buttonDoctorMode.GetComponent<IconButtonController>().SetIcon(2473);
                }
            } else {
                m_buttonDoctorMode.GetComponent<IconButtonController>().SetIcon(2473);
            }
        }
    }
}
