/*
 * Drives the character inspector panel for the selected patient, employee or visitor. Assigning
 * Character fires a role-specific selection event and records the character in the shared bookmark
 * history. It then shows one of three subpanels, resizes the panel and calls Update right away.
 * Init runs once, lazily, from Start or from the first assignment: it builds eight history tabs
 * and wires every button to closures that resolve m_character when clicked. Update runs each frame
 * to refresh tabs, status text, icons and subpanels, and to steer the camera while following.
 * OnDepartmentSelected receives the choice from the floating picker that AssignToDepartment opens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using GLib;

/// <summary>
/// Registers itself as the SelectDepartmentListener of the floating department picker in Init, so a
/// pick made there comes back through OnDepartmentSelected.
/// </summary>
public class CharacterPanelController : MonoBehaviour, SelectDepartmentListener
{
    /// <summary>
    /// The setter activates exactly one of these three subpanels: visitor, then patient, with
    /// employee as the fallback for any other character.
    /// </summary>
    public GameObject m_patientPanel;
    public GameObject m_employeePanel;
    public GameObject m_visitorPanel;

    /// <summary>
    /// Initialised once in Init through its PerkPanelController, which Update then fills with the
    /// character's perk set every frame.
    /// </summary>
    public GameObject m_perkPanel;

    public GameObject m_buttonClose;

    public GameObject m_name;
    public GameObject m_genderage;
    public GameObject m_occupation;
    public GameObject m_insurance;
    public GameObject m_status;
    public GameObject m_personalInfoPanel;
    public GameObject m_personalInfoButtonsPanel;
    public GameObject m_portraitPanel;
    public PortraitSlot m_portraitSlot;
    /// <summary>
    /// Driven in Update with the character's total satisfaction against a fixed maximum of 100.
    /// </summary>
    public GameObject m_satisfactionGauge;

    /// <summary>
    /// The action buttons below are wired in Init. Each handler resolves the current character when
    /// clicked, not when it was wired, so they keep working as the selection changes.
    /// </summary>
    public GameObject m_buttonDismiss;
    public GameObject m_buttonGoTo;
    public GameObject m_buttonAssignWorkspace;
    public GameObject m_buttonSwtichShift;
    public GameObject m_buttonFollow;

    /// <summary>
    /// Status icons that Update shows or hides every frame from the current character's state.
    /// </summary>
    public GameObject m_iconReferral;
    public GameObject m_iconEvent;
    public GameObject m_iconCritical;
    public GameObject m_iconTraining;
    public GameObject m_iconInfected;

    /// <summary>
    /// When true, Update recentres the camera on the character every frame. The setter clears it
    /// whenever a different non-null character is selected, so following never carries over to a
    /// new selection.
    /// </summary>
    public bool m_follow = false;

    /// <summary>
    /// Opened by the patients-table button, filtered to the current character.
    /// </summary>
    public GameObject m_patientsTable;
    public GameObject m_buttonOpenPatientsTable;
    public GameObject m_buttonResetAssignedRooms;
    public GameObject m_buttonAssignToDepartment;
    /// <summary>
    /// Floating department picker. The setter hides it on every assignment, and Update keeps it as
    /// the last sibling in its parent so it draws over its neighbours.
    /// </summary>
    public GameObject m_assignToDepartmentPanel;
    public GameObject m_buttonSelectDepartmentSmall;

    /// <summary>
    /// Overlay shown by Update for patients who have not finished at reception.
    /// </summary>
    public GameObject m_panelDisabled;

    public GameObject m_selectDoctorPanel;

    /// <summary>
    /// Rename dialog. It is opened by m_nameCharacterButton and closed either by the edit callback
    /// or by the close button.
    /// </summary>
    public GameObject m_nameCharacterPanel;
    public GameObject m_nameCharacterButton;

    /// <summary>
    /// Holds the selection as an ID pointer and resolves it with GetEntity wherever it is used,
    /// rather than keeping a direct Entity reference.
    /// </summary>
    EntityIDPointer<Entity> m_character;

    PerkPanelController m_perkPanelController;

    public GameObject m_prefabTabButton;

    /// <summary>
    /// Tab i always shows history entry i. Update hides the tabs beyond the current history length.
    /// </summary>
    public List<GameObject> m_characterTabs;

    /// <summary>
    /// Set at the very end of Init, so both Start and the Character setter call Init at most once.
    /// </summary>
    bool m_initialized;

    /// <summary>
    /// Setter order matters: selection side effects run first, then the pointer is stored, then
    /// Init runs if needed, then the subpanel layout is chosen, and finally Update fills the panel
    /// in the same call.
    /// </summary>
    public Entity Character
    {
        // Resolves the pointer on every read, so callers get whatever GetEntity returns for the
        // stored ID at that moment.
        get
        {
            return m_character.GetEntity();
        }
        set
        {
            // The inspector retarget, follow reset, examination refresh and selection event only
            // run when a different, non-null character is assigned. Reassigning the same character
            // skips them but still refreshes the layout below.
            if (m_character != value && value != null)
            {
                // Move the debug inspector if its currently open
                if (MapEditorUIController.Instance.m_debugInspectorController.activeInHierarchy) 
                {
                    // Keeps an open debug inspector pointed at the newly selected character.
                    MapEditorUIController.Instance.m_debugInspectorController.
                        GetComponent<DebugInspectorController>().
                        SetEntity(value);
                }
                
                // Selecting someone else stops following, and the follow button's colours are
                // refreshed to match.
                m_follow = false;
                UpdateFollowButton();

                // The role checks run in this order: patient, doctor, nurse, lab specialist. Any
                // other character, such as a janitor, paramedic or visitor, raises no selection
                // event.
                if (value.GetComponent<BehaviorPatient>() != null)
                {
                    // Whether partial examination results should show is decided from the
                    // hospital-wide diagnose percentages, whether the player controls this
                    // patient, and the patient's doctor. The same computation is repeated in
                    // OnDepartmentSelected.
                    bool showPartialResults = SymptomsPanelController.DLCHardCoreModeCheck
                        (Hospital.Instance.m_state.m_diagnosePercentageAll, Hospital.Instance.m_state.m_diagnosePercentageControlled, 
                        value.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl, 
                        value.GetComponent<BehaviorPatient>().m_state.m_doctor);
                    // Rebuilds the patient's examination list for their medical condition. This
                    // call passes -1 as the middle argument, while OnDepartmentSelected passes
                    // 1000.
                    value.GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition
                        (value.GetComponent<BehaviorPatient>().GetComponent<BehaviorPatient>().m_state.m_medicalCondition, -1, showPartialResults);
                    // Flags examination availability for recomputation after the rebuild above.
                    value.GetComponent<ProcedureComponent>().m_examinationAvailabilityDirty = true;

                    GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent()
                        {
                            m_eventType = GlobalEventType.CHARACTER_SELECTED_PATIENT,
                            m_entity = value
                        });
                }
                else if (value.GetComponent<BehaviorDoctor>() != null)
                {
                    GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent()
                        {
                            m_eventType = GlobalEventType.CHARACTER_SELECTED_DOCTOR,
                            m_entity = value
                        });
                }
                else if (value.GetComponent<BehaviorNurse>() != null)
                {
                    GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent()
                        {
                            m_eventType = GlobalEventType.CHARACTER_SELECTED_NURSE,
                            m_entity = value
                        });
                }
                else if (value.GetComponent<BehaviorLabSpecialist>() != null)
                {
                    GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent()
                        {
                            m_eventType = GlobalEventType.CHARACTER_SELECTED_LAB_SPECIALIST,
                            m_entity = value
                        });
                }
            }

            // Stored even when value is null, which skips the layout block below. Update then
            // resolves nothing and hides the panel.
            m_character = value;

            // Any picker left open for the previous character is closed on every assignment.
            m_assignToDepartmentPanel.SetActive(false);

            // Init may not have run yet if Character is set before Start. Calling it here ensures
            // the tabs and button handlers exist before the layout code and Update use them.
            if (!m_initialized)
            {
                Init();
            }

            if (m_character != null)
            {
                // Every shown character is pushed into the shared history that the tab strip in
                // Update reads back.
                BookmarkedCharacterManager.Instance.AddCharacterToHistory(value);

                // The visitor check comes before the patient check, so an entity with a
                // BehaviorVisitor component always gets the visitor layout.
                if (m_character.GetEntity().GetComponent<BehaviorVisitor>() != null)
                {
                    m_visitorPanel.SetActive(true);
                    m_patientPanel.SetActive(false);
                    m_employeePanel.SetActive(false);

                    // Shifts the subpanel left by half its own width, so its centre sits at the
                    // panel origin. For example, a width of 400 gives a local x of -200.
                    m_visitorPanel.GetComponent<RectTransform>().localPosition = new Vector2(-m_visitorPanel.GetComponent<RectTransform>().sizeDelta.x / 2, 0.0f);
                    // The visitor and employee layouts use a panel height of 675, and the patient
                    // layout uses 830. Only the height is changed; the current width is kept.
                    GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 675.0f);
                }
                else if (m_character.GetEntity().GetComponent<BehaviorPatient>() != null)
                {
                    m_patientPanel.GetComponent<RectTransform>().localPosition = new Vector2(-m_patientPanel.GetComponent<RectTransform>().sizeDelta.x / 2, 0.0f);
                    // The patient subpanel receives the character before it is activated below.
                    m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().SetCharacter(value);

                    m_visitorPanel.SetActive(false);
                    m_patientPanel.SetActive(true);
                    m_employeePanel.SetActive(false);

                    GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 830.0f);
                }
                else
                {
                    // Every character that is neither visitor nor patient falls through to the
                    // employee layout.
                    m_employeePanel.GetComponent<RectTransform>().localPosition = new Vector2(-m_employeePanel.GetComponent<RectTransform>().sizeDelta.x / 2, 0.0f);

                    m_visitorPanel.SetActive(false);
                    m_patientPanel.SetActive(false);
                    m_employeePanel.SetActive(true);

                    GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 675.0f);
                }
            }
            
            // Called directly, so the panel shows the new character's data in the same frame
            // instead of waiting for the next frame's Update.
            Update();
        }
    }

	/// <summary>
	/// Makes this component the static instance. If another instance was registered, that component
	/// is destroyed immediately first.
	/// </summary>
	public void InitInstance()
	{
		if( sm_instance != null )
		{
			DestroyImmediate(sm_instance);
		}
		sm_instance = this;
	}

	static CharacterPanelController sm_instance;

	/// <summary>
	/// Returns whatever InitInstance last registered. It stays null until InitInstance has been
	/// called.
	/// </summary>
	public static CharacterPanelController Instance
	{
		get { return sm_instance; }
	}

    // Use this for initialization
    public void Start()
    {
        // Skipped if the Character setter already ran Init before Start.
        if (!m_initialized)
        {
            Init();
        }
    }

    /// <summary>
    /// Builds the history tab strip, wires every button and dialog callback, and initialises the
    /// subpanels it owns. Nothing is torn down here, so calling it a second time would add a second
    /// set of tabs and listeners; the m_initialized guard prevents that.
    /// </summary>
    void Init()
    {
        // Init character history tabs
        m_characterTabs = new List<GameObject>(8);

        // The count of 8 is repeated in Update's loops, and m_characterTabs is indexed up to 7
        // there, so the two must stay equal.
        for (int i = 0; i < 8; i++)
        {
            GameObject tab = GameObject.Instantiate(m_prefabTabButton);

            // Each clone gets its index appended to its name, so the tabs are distinguishable in
            // the hierarchy.
            tab.name = "CharacterTab(Clone)" + i;

            tab.transform.SetParent(gameObject.transform);

            // Tabs are placed at the panel's right edge (half its width from the centre) and
            // stacked 68 units apart from y = -50. So tab 0 sits at -50, tab 1 at -118 and tab 7
            // at -526.
            tab.GetComponent<RectTransform>().localPosition = new Vector2(GetComponent<RectTransform>().sizeDelta.x / 2, -50 - i * 68);
            tab.GetComponent<RectTransform>().localScale = Vector3.one;

            // A fresh local copy per iteration gives each closure its own index. Capturing i
            // directly would make every closure read the shared loop variable.
            int indexForCallback = i;

            tab.GetComponentInChildren<Button>().onClick.AddListener(() =>
                {
                    // Looks up the history entry at this tab's index when clicked, so the tab
                    // always targets whichever character currently occupies that slot.
                    Entity character = BookmarkedCharacterManager.Instance.GetCharacterHistory()[indexForCallback].GetEntity();

                    if (character != null)
                    {
                        // Goes through the property, so clicking a tab runs the full selection
                        // path, including events, history update and layout.
                        Character = character;
                    }
                }
            );
            
            // The tab's icon button removes its own entry from the history. The next Update then
            // shifts the remaining entries up and hides the freed last tab.
            tab.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
                {
                    BookmarkedCharacterManager.Instance.GetCharacterHistory().RemoveAt(indexForCallback);
                }
            );

            // Stop them from receiving mouse input
            MapEditorUIController.Instance.m_panelsBlockingInput.Add(tab);

            // Keeping the list order equal to the history order lets Update pair
            // m_characterTabs[i] with history entry i.
            m_characterTabs.Add(tab);
        }

        // The child controllers are initialised here, before the setter or Update first call into
        // them.
        m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().Init();

        // The controller is cached once, and Update null-checks this field before filling perks.
        m_perkPanelController = m_perkPanel.GetComponent<PerkPanelController>();
        m_perkPanelController.Init();

        // The dismiss handler is only wired when the button carries an IconButtonController.
        if (m_buttonDismiss.GetComponent<IconButtonController>() != null)
        {
            m_buttonDismiss.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
                {
                    // Cancels any pending editor action before the character is dismissed.
                    MapEditorUIController.Instance.CancelWhateverAction();                    
                    
                    Entity character = m_character.GetEntity();

                    // Characters with BehaviorTest are deleted and dismissed from the hospital.
                    // Every other character goes through the employee firing path, which assumes
                    // an EmployeeComponent.
                    if (character.GetComponent<BehaviorTest>() != null)
                    {
                        character.GetComponent<BehaviorTest>().OnDelete();
                        Hospital.Instance.DismissCharacter(character, true);
                    }
                    else
                    {
                        character.GetComponent<EmployeeComponent>().GetFired();
                        // After a firing, janitor bosses are recomputed, and the current floor's
                        // rooms and the active department are revalidated.
                        Hospital.Instance.UpdateJanitorBosses();

                        Hospital.Instance.GetCurrentFloor().ValidateRooms();
                        MapScriptInterface.Instance.GetActiveDepartment().Validate();
                    }
                });
        }

        // Centres the camera on the character unless CheckForDeadPatient reports a dead patient,
        // in which case the click does nothing.
        m_buttonGoTo.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (CheckForDeadPatient() == false)
                {
                    Entity characterValue = m_character.GetEntity();

                    // The current floor is switched to the character's floor and refreshed before
                    // the camera moves, so the camera lands on the right floor.
                    Hospital.Instance.m_currentFloorIndex = m_character.GetEntity().GetComponent<WalkComponent>().GetFloorIndex();
                    MapEditorController.sm_instance.OnFloorChanged();

                    // The character's current tile is converted by GetRotatedPositionInverse into
                    // the camera target, together with the character's floor.
                    Vector2i pos = characterValue.GetComponent<WalkComponent>().GetCurrentTile();

                    CameraController.sm_instance.ForceTo(
                        IsometricCameraUtils.GetRotatedPositionInverse(pos.m_x, pos.m_y),
                        characterValue.GetComponent<WalkComponent>().GetFloorIndex()
                    );
                }
            }
        );

        // Starts workspace assignment. Fired employees get the forbidden sound and nothing else.
        m_buttonAssignWorkspace.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
            {
                Entity character = m_character.GetEntity();

                if (character.GetComponent<EmployeeComponent>().m_state.m_fired)
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                    return;
                }

                // The desk pointer may itself be null. The conditional avoids resolving it in that
                // case, leaving workDesk null.
                TileObject workDesk = character.GetComponent<EmployeeComponent>().m_state.m_workDesk == null ? null :
                    character.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();

                // The camera jumps to the existing desk's floor and tile only when the employee
                // already has one.
                if (workDesk != null)
                {
                    Hospital.Instance.m_currentFloorIndex = workDesk.GetFloorIndex();
                    MapEditorController.sm_instance.OnFloorChanged();

                    CameraController.sm_instance.ForceTo(
                        IsometricCameraUtils.GetRotatedPositionInverse(workDesk.m_state.m_position.m_x, workDesk.m_state.m_position.m_y), workDesk.GetFloorIndex());
                }

                // Switch to logistics and open selection panel and highlight tiles that have an equipment filling one or more unfilled slots
                ViewModeController.Instance.SwitchMode(ViewModes.LOGISTICS);
                // The editor enters workspace-assigning mode, and the logistics controller
                // receives the character pointer and a mode that lists all department workspaces.
                MapEditorController.sm_instance.m_mapEditorState = MapEditorState.AssigningWorkspace;
                LogisticsUIController.Instance.m_characterSelectingWorkspace = m_character;
                LogisticsUIController.Instance.m_mode = LogisticsUIControllerMode.ALL_DEPARTMENT_WORKSPACES;
                LogisticsUIController.Instance.UpdateWorkspacePanels(true);
                // The logistics panel and its right-hand panel are both hidden while a workspace
                // is being picked.
                MapEditorUIController.Instance.m_logisticsPanel.SetActive(false);
                MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(false);
            }
        );

        m_buttonSwtichShift.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
            {
                Entity character = m_character.GetEntity();
                
                EmployeeComponent employeeComponent = character.GetComponent<EmployeeComponent>();
                // Toggles between the two shifts: DAY becomes NIGHT, and any other value becomes
                // DAY.
                Shift shift = employeeComponent.m_state.m_shift == Shift.DAY ? Shift.NIGHT : Shift.DAY;
                
                LogisticsUIController.SwitchShift(character, shift);
                
                // The department is revalidated after the shift change.
                character.GetComponent<Behavior>().GetDepartment().Validate();
            }
        );

        // Opens the patients table, brings it to the front and filters it to the current
        // character.
        m_buttonOpenPatientsTable.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
            {
                m_patientsTable.SetActive(true);
                m_patientsTable.GetComponent<DraggablePanelController>().MoveToFront();
                m_patientsTable.GetComponent<PatientsTable>().SetFilter(m_character.GetEntity());
            }
        );

        // Only janitors respond. For any other role the click has no effect.
        m_buttonResetAssignedRooms.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (m_character.GetEntity().GetComponent<BehaviorJanitor>() != null)
                {
                    m_character.GetEntity().GetComponent<BehaviorJanitor>().ResetAssignedRooms();
                }
            }
        );

        // Toggles following, refusing with the forbidden sound when the selection is a dead
        // patient.
        m_buttonFollow.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (CheckForDeadPatient() == false)
                {
                    m_follow = !m_follow;
                    if (m_follow)
                    {
                        // Turning following on also turns off the controlled-doctors panel's
                        // follow flag, so this panel alone moves the camera.
                        CameraController.sm_instance.m_controlledDoctorsPanel.GetComponent<ControlledDoctorsPanelController>().m_followEnabled = false;
                    }
                    UpdateFollowButton();
                }
                else
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                }
            }
        );

        // Both department buttons open the same picker through AssignToDepartment.
        m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetOnClickedDelegate(AssignToDepartment);

        m_buttonSelectDepartmentSmall.GetComponent<IconButtonController>().SetOnClickedDelegate(AssignToDepartment);

        // Closing clears the selection pointer, hides the rename dialog, returns the UI state to
        // Normal and plays the close sound.
        m_buttonClose.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
            {
                m_character = null;
                m_nameCharacterPanel.SetActive(false);
                UIStateManager.GetInstance().SetState(UIState.Normal);
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED");
            }
        );

        // The employee and visitor subpanel controllers are initialised once here, before Update
        // starts calling their update methods.
        m_employeePanel.GetComponent<CharacterPanelSkillPanelController>().Init();
        m_employeePanel.GetComponent<CharacterPanelWorkPanelController>().Init();
        m_employeePanel.GetComponent<CharacterPanelPatientsPanelController>().Init();
        m_employeePanel.GetComponent<CharacterPanelRolesPanelController>().Init();
        m_employeePanel.GetComponent<CharacterPanelRoomsPanelController>().Init();

        m_visitorPanel.GetComponent<CharacterPanelVisitedPatientPanelController>().Init();

        // The picker reports the chosen department index back to this controller's
        // OnDepartmentSelected.
        m_assignToDepartmentPanel.GetComponent<SelectDepartmentFloatingController>().SetListener(this);

        // Opens the rename dialog prefilled with the character's current first and last name.
        m_nameCharacterButton.GetComponent<IconButtonController>().SetOnClickedDelegate(
            () =>
            {
                Entity character = m_character.GetEntity();

                // Moves the dialog to the last sibling index, computed from this panel's parent's
                // child count, so it renders above other panels.
                m_nameCharacterPanel.GetComponent<RectTransform>().SetSiblingIndex(gameObject.transform.parent.childCount - 1);

                m_nameCharacterPanel.GetComponent<EditNamePanelController>().SetText(
                    character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_firstName,
                    character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_lastName);
                
                // The UI is put into Dialog state and the dialog registered as the active one
                // before it is shown. The edit callback below undoes both.
                UIStateManager.GetInstance().SetState(UIState.Dialog);
		        InGameMenuController.Instance.m_activeDialogPanel = m_nameCharacterPanel;
                m_nameCharacterPanel.SetActive(true); 
            }
        );	

        // Writes the edited names to the current character, then closes the dialog, restores
        // Normal UI state and clears the active dialog reference.
        m_nameCharacterPanel.GetComponent<EditNamePanelController>().SetDelegateOnTextEdited((firstName, lastName) =>
        {
            Entity character = m_character.GetEntity();
            character.GetComponent<CharacterPersonalInfoComponent>().SetName(firstName, lastName);

            m_nameCharacterPanel.SetActive(false); 
            UIStateManager.GetInstance().SetState(UIState.Normal);

            InGameMenuController.Instance.m_activeDialogPanel = null;
        });
        
        // Set last, so that if an earlier step throws, the flag stays false.
        m_initialized = true;
    }

    /// <summary>
    /// Shows the follow state through the button's normal colour: white while following and fully
    /// transparent otherwise.
    /// </summary>
    public void UpdateFollowButton()
    {
        // ColorBlock is a struct, so the copy is edited and then written back to the button.
        ColorBlock normalColor = m_buttonFollow.GetComponentInChildren<Button>().colors;
        normalColor.normalColor = m_follow ? Color.white : new Color(1, 1, 1, 0);

        m_buttonFollow.GetComponentInChildren<Button>().colors = normalColor;

        // Toggling the object off and on makes the button reapply its current state colours, so
        // the new normal colour shows immediately instead of after the next hover change.
        m_buttonFollow.SetActive(false);
        m_buttonFollow.SetActive(true);
    }

    /// <summary>
    /// Callback from the department picker with an index into the hospital's department list. It
    /// returns false only when a patient or employee move is refused, and true otherwise, including
    /// for characters that are neither.
    /// </summary>
    public bool OnDepartmentSelected(int index)
    {
        Department department = Hospital.Instance.m_departments[index];
        Entity character = m_character.GetEntity();

        // The patient branch builds hospitalOK from the base condition and then only ever lowers
        // it, with the single ICU check further narrowing an already-true result.
        if (m_character != null && character.GetComponent<BehaviorPatient>() != null)
        {
            // Because && binds tighter than ||, this reads as (not leaving, not dead,
            // hospitalized, department has working hospitalization) OR (not hospitalized,
            // department has working clinic). For example, an outpatient passes whenever the
            // target clinic works, without the leaving or dead checks.
            bool hospitalOK = character.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.Leaving
                && character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.Dead
                && character.GetComponent<HospitalizationComponent>().IsHospitalized() && department.HasWorkingHospitalization()
                || (!character.GetComponent<HospitalizationComponent>().IsHospitalized() && department.HasWorkingClinic());

            // Patients can never be sent to the radiology or lab departments through this picker.
            if (department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") ||
                department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_LAB"))
            {
                hospitalOK = false;
            }
            
            // The same movability rules that block the picker in AssignToDepartment are checked
            // again here.
            if(IsAbleToChangeDepartments() == false)
            {
                hospitalOK = false;
            }
            
            // Sending a patient to the ICU additionally requires a diagnosed medical condition.
            if(hospitalOK && department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
            {
                hospitalOK = character.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null;
            }

            // DLC Admin : No moving patients to pathology and clerical
            bool dlcAdminEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            // The pathology restriction applies only when the DLC_ADMIN_PATHOLOGY_ENABLED database
            // entry exists. The administrative department is refused regardless of that entry.
            if ((dlcAdminEnabled && department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY")) ||
                department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"))
            {
                hospitalOK = false;
            }

            // On success the patient is first removed from the old department's patient list and
            // only then moved with ChangeDepartment, keeping their current hospitalized flag.
            if (hospitalOK)
            {
                // Play sfx
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
                
                // Remove the patient from his current department
                character.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().RemovePatient(character);

                // Set the patient to wait at the new department
                character.GetComponent<BehaviorPatient>().ChangeDepartment(department, character.GetComponent<HospitalizationComponent>().IsHospitalized(), true, HospitalizationLevel.NONE);

                // Examinations are rebuilt for the new department, this time with 1000 as the
                // middle argument. The examinations panel is then refreshed so availability
                // updates straight away.
                bool showPartialResults = SymptomsPanelController.DLCHardCoreModeCheck
                    (Hospital.Instance.m_state.m_diagnosePercentageAll, Hospital.Instance.m_state.m_diagnosePercentageControlled, 
                     character.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl, 
                     character.GetComponent<BehaviorPatient>().m_state.m_doctor);
                character.GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition
                    (character.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, 1000, showPartialResults);

                // Force update of available examinations
                GetComponentInChildren<ExaminationsPanelController>().UpdateExaminations(character);

                // The patient branch returns directly on success. Only the employee branch falls
                // through to the final return.
                return true;
            }
            else
            {
                // Play negative sound
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                return false;
            }
        }
        else if (m_character != null && character.GetComponent<EmployeeComponent>() != null)
        {
            // Starts allowed except when a doctor or nurse targets radiology. Each later check can
            // only turn it off.
            bool employeeOK = !(department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") &&
                (character.GetComponent<BehaviorDoctor>() != null || character.GetComponent<BehaviorNurse>() != null));

            // Lab specialists are refused for the ICU.
            if (department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU") &&
                character.GetComponent<BehaviorLabSpecialist>() != null)
            {
                employeeOK = false;
            }

            // DLC Admin : Doctors and Nurses cant work in the clerical dept.
            bool dlcAdminEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            // Under the DLC_ADMIN_PATHOLOGY_ENABLED entry, lab specialists are refused for
            // pathology, and doctors and nurses for the administrative department.
            if (dlcAdminEnabled)
            {
                if (department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY") &&
                character.GetComponent<BehaviorLabSpecialist>() != null)
                {
                    employeeOK = false;
                }

                if (department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"))
                {
                    if (character.GetComponent<BehaviorDoctor>() != null || character.GetComponent<BehaviorNurse>() != null)
                    {
                        employeeOK = false;
                    }
                }
            }

            // All good
            if (employeeOK)
            {
                // Play sfx
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");

                // Switches the employee's department and clears the home room.
                character.GetComponent<EmployeeComponent>().SwitchDepartment(department);
                character.GetComponent<EmployeeComponent>().m_state.m_homeRoom = null;
            }
            else
            {
                // Play negative sound
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                return false;
            }
        }

        // Reached after a successful employee move, or when the character is neither patient nor
        // employee.
        return true;
    }

    /// <summary>
    /// Entry point for both department buttons. Patients who currently cannot change departments
    /// are refused with the forbidden sound. Everyone else hears the beep and gets the picker,
    /// whose choice returns through OnDepartmentSelected.
    /// </summary>
    public void AssignToDepartment()
    {
        Entity character = m_character.GetEntity();
        BehaviorPatient patient = character.GetComponent<BehaviorPatient>();
        // Only patients are screened here. Employees always get the picker, and their role rules
        // are applied later in OnDepartmentSelected.
        if (patient != null &&
            IsAbleToChangeDepartments() == false)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
            return;
        }
        
        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
        m_assignToDepartmentPanel.SetActive(true);
    }

    /// <summary>
    /// Returns false when the patient has no department, is in the ICU, is collapsing, is in
    /// surgery, is being transported or stabilized, or is dead on pathology. Otherwise it returns
    /// true. It reads BehaviorPatient without a null check, and in this class it is only called for
    /// characters that have one.
    /// </summary>
    public bool IsAbleToChangeDepartments()
    {
        Entity character = m_character.GetEntity();
        // The individual conditions are annotated inline below. Any one of them makes the method
        // return false.
        BehaviorPatient patient = character.GetComponent<BehaviorPatient>();
        
        // If not in a department
        if (patient.GetDepartment() == null ||
            // If being treated in the ICU
            (patient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")) ||
            // If collapsing in waiting room (but not yet normal collapse)
            patient.m_state.m_patientState == PatientState.Collapsing ||
            // If being treated - and in operating room (surgery instance)
            (character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.BeingTreated
             && patient.GetComponent<ProcedureComponent>().IsPatientInSurgery()) ||
            // if transported, stabilized or dying (collapsing) state
            character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Collapsing ||
            character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.CollapsingInBed || 
            character.GetComponent<HospitalizationComponent>().IsBeingTransported() || 
            character.GetComponent<HospitalizationComponent>().IsBeingStabilized() ||
            character.GetComponent<HospitalizationComponent>().IsDeadOnPathology())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reports true only for a patient whose HospitalizationComponent has both the dead flag set
    /// and the Dead hospitalization state. Non-patients, patients without that component, or a null
    /// character all give false.
    /// </summary>
    public bool CheckForDeadPatient()
    {
        Entity character = m_character.GetEntity();
        if (character != null)
        {
            BehaviorPatient patient = character.GetComponent<BehaviorPatient>();
            if (patient != null)
            {
                if (character.GetComponent<HospitalizationComponent>() != null 
                    && character.GetComponent<HospitalizationComponent>().m_state.m_dead
                    && character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // Update is called once per frame
    public void Update()
    {
        // Every refresh below works from the single entity resolved here.
        Entity character = m_character.GetEntity();
        if (character != null)
        {
            // Visitors have no department, so both department buttons are hidden for them.
            m_buttonAssignToDepartment.SetActive(
                character.GetComponent<BehaviorVisitor>() == null);
            m_buttonSelectDepartmentSmall.SetActive(
                character.GetComponent<BehaviorVisitor>() == null);
        }
            
        // Shows one tab per history entry, up to eight, with that character's portrait and full
        // name. Tabs past the history length are hidden.
        for (int i = 0; i < 8; i++)
        {
            if (i < BookmarkedCharacterManager.Instance.GetCharacterHistory().Count)
            {
                m_characterTabs[i].SetActive(true);

                Entity portraitCharacter = BookmarkedCharacterManager.Instance.GetCharacterHistory()[i].GetEntity();
                m_characterTabs[i].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(portraitCharacter).GetTexture();
                m_characterTabs[i].GetComponentInChildren<Text>().text = portraitCharacter.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

                // Includes inactive images. The first image found marks the tab of the currently
                // selected character, and the second is shown on all other tabs, so the prefab
                // must provide at least two Image components in that order.
                Image[] images = m_characterTabs[i].GetComponentsInChildren<Image>(true);

                bool enabled = BookmarkedCharacterManager.Instance.GetCharacterHistory()[i].GetEntity() == character;
                images[0].gameObject.SetActive(enabled);
                images[1].gameObject.SetActive(!enabled);
            }
            else
            {
                m_characterTabs[i].SetActive(false);
            }
        }

        // Each visible tab gets a sibling index that falls as its history index rises. With a
        // parent child count of N, tab 0 goes to N-2, tab 1 to N-3, and so on, so earlier entries
        // draw over later ones.
        for (int i = 0; i < 8; i++)
        {
            if (i < BookmarkedCharacterManager.Instance.GetCharacterHistory().Count)
            {
                m_characterTabs[i].GetComponent<RectTransform>().SetSiblingIndex(gameObject.transform.parent.childCount - 2 - i);
            }
        }

        // Runs after the ordering pass so the selected character's tab is moved to N-2 and drawn
        // above the other tabs, whatever its history position.
        for (int i = 0; i < 8; i++)
        {
            if (i < BookmarkedCharacterManager.Instance.GetCharacterHistory().Count)
            {
                if (BookmarkedCharacterManager.Instance.GetCharacterHistory()[i].GetEntity() == character)
                {
                    m_characterTabs[i].GetComponent<RectTransform>().SetSiblingIndex(gameObject.transform.parent.childCount - 2);
                }
            }
        }

        // The doctor-selection panel is kept as the last child of this panel, so it covers the
        // rest of the panel's content.
        m_selectDoctorPanel.GetComponent<RectTransform>().SetSiblingIndex(gameObject.transform.childCount - 1);

        m_assignToDepartmentPanel.GetComponent<RectTransform>().SetSiblingIndex(m_assignToDepartmentPanel.transform.parent.childCount - 1);

        // A character that no longer resolves clears the pointer and hides the panel. Nothing else
        // in Update runs for it.
        if (character == null)
        {
            m_character = null;
            gameObject.SetActive(false);
        }
        else
        {
            // Characters with personal info get a portrait and the personal-info panel. The others
            // only get their entity name written into m_name.
            if (character.GetComponent<CharacterPersonalInfoComponent>() != null)
            {
                m_portraitPanel.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
                // The setter runs this before the panel is shown, while it is still inactive.
                GetComponentInChildren<PersonalInfoPanelController>(true).FillPersonalInfo(character);
            }
            else
            {
                m_name.GetComponent<Text>().text = character.Name;
                UIManager.UpdateFont(m_name);
            }

            // The gauge shows total satisfaction on a 0 to 100 scale.
            m_satisfactionGauge.GetComponent<GaugeIconsController>().SetValues(character.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);

            // Tooltip text is refreshed only while the hover delay says a tooltip should show.
            if (m_satisfactionGauge != null && m_satisfactionGauge.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                GetComponentInChildren<PersonalInfoPanelController>().ShowSatisfactionTooltip(character);
            }

            if (m_buttonGoTo.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_CENTER_CHARACTER");
            }

            // Every role component is fetched once here. The branches below, the icons and the
            // disabled overlay reuse these locals.
            BehaviorPatient behaviorPatient = character.GetComponent<BehaviorPatient>();
            BehaviorDoctor behaviorDoctor = character.GetComponent<BehaviorDoctor>();
            BehaviorNurse behaviorNurse = character.GetComponent<BehaviorNurse>();
            BehaviorLabSpecialist behaviorLabSpecialist = character.GetComponent<BehaviorLabSpecialist>();
            BehaviorJanitor behaviorJanitor = character.GetComponent<BehaviorJanitor>();
            BehaviorParamedic behaviorParamedic = character.GetComponent<BehaviorParamedic>();
            BehaviorVisitor behaviorVisitor = character.GetComponent<BehaviorVisitor>();

            // Stays null for every character except one with an EmployeeComponent, and it gates
            // the employee subpanel refresh further down.
            SkillSet skillSet = null;

            if (behaviorPatient != null)
            {
                // DLC Admin - Patients should say they are awaiting lab results when in the admin department
                bool dlcAdminEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                // Under the DLC_ADMIN_PATHOLOGY_ENABLED entry, a patient in pathology gets the
                // transported tooltip if being transported and the pathology tooltip otherwise.
                if (dlcAdminEnabled && behaviorPatient.GetDepartment() != null && behaviorPatient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"))
                {
                    m_buttonAssignToDepartment.GetComponentInChildren<IconButtonController>().SetTextLocID(character.GetComponent<HospitalizationComponent>().IsBeingTransported() ? "TOOLTIP_SELECT_DEPARTMENT_TRANSPORTED" : "TOOLTIP_SELECT_DEPARTMENT_PATHOLOGY");
                }
                else
                {
                    // Chooses the tooltip: ICU patients get the ICU text, and the collapsing,
                    // surgery, transported or stabilized cases get the transported text. These
                    // mirror the checks in IsAbleToChangeDepartments, without the no-department
                    // and dead-on-pathology cases. All others get the default text.
                    m_buttonAssignToDepartment.GetComponentInChildren<IconButtonController>().SetTextLocID
                    (behaviorPatient.GetDepartment() != null && behaviorPatient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU") ? "TOOLTIP_SELECT_DEPARTMENT_ICU" :
                        // If collapsing in waiting room (but not yet normal collapse)
                        (behaviorPatient.m_state.m_patientState == PatientState.Collapsing ||
                            // If being treated - and in operating room (surgery instance)
                            (character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.BeingTreated
                                && behaviorPatient.GetComponent<ProcedureComponent>().IsPatientInSurgery()) ||
                            // if transported, stabilized or dying (collapsing) state
                            character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Collapsing ||
                            character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.CollapsingInBed || 
                            character.GetComponent<HospitalizationComponent>().IsBeingTransported() || 
                            character.GetComponent<HospitalizationComponent>().IsBeingStabilized()) ? "TOOLTIP_SELECT_DEPARTMENT_TRANSPORTED" : "TOOLTIP_SELECT_DEPARTMENT"
                    );
                }
                
                
                gameObject.SetActive(true);

                m_iconTraining.SetActive(false);
                m_iconInfected.SetActive(false);

                // The patient subpanel and the status line are refreshed every frame from the
                // patient's current state.
                m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().FillPatientData(behaviorPatient);
                m_status.GetComponent<Text>().text = behaviorPatient.GetStateDescription();

                // With a department, its custom big icon is used when set and its IconID
                // otherwise. Without one, a fixed icon number is shown.
                if (behaviorPatient.GetDepartment() != null)
                {
                    if (behaviorPatient.GetDepartment().GetDepartmentType().CustomIcon_0_BigAssetRef != null)
                    {
                        Sprite departmentSprite =  IconManager.Instance.GetIcon(behaviorPatient.GetDepartment().GetDepartmentType().CustomIcon_0_BigAssetRef.XmlID);
                        m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetIcon(departmentSprite);
                    }
                    else
                    {
                        m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetIcon(behaviorPatient.GetDepartment().GetDepartmentType().IconID);
                    }
                }
                else
                {
                    m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetIcon(213);
                }
            }
            else if (behaviorVisitor != null)
            {
                // The visitor branch hides the patient and employee subpanels and clears the
                // training and infected icons.
                gameObject.SetActive(true);

                m_patientPanel.SetActive(false);
                m_employeePanel.SetActive(false);

                m_iconTraining.SetActive(false);
                m_iconInfected.SetActive(false);

                m_visitorPanel.GetComponent<CharacterPanelVisitedPatientPanelController>().UpdatePatient(character);

                // Without a patient the status is just the localized visitor state. With one it
                // becomes the localized Visiting text, the patient's full name, a colon and the
                // current state. The state key is built as "VISITOR_STATE_" plus the enum name.
                if (behaviorVisitor.m_state.m_patient == null)
                {
                    m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("VISITOR_STATE_" + behaviorVisitor.m_state.m_visitorState.ToString());
                }
                else
                {
                    m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("VISITOR_STATE_" + BehaviorVisitorState.Visiting.ToString()) + " " +
                        behaviorVisitor.m_state.m_patient.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName() + ": " + 
                        StringTable.GetInstance().GetLocalizedText("VISITOR_STATE_" + behaviorVisitor.m_state.m_visitorState.ToString());
                }
            }
            else
            {
                // Covers employees and any other character. The default department tooltip is set
                // before the role checks.
                m_buttonAssignToDepartment.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SELECT_DEPARTMENT");

                gameObject.SetActive(true);

                EmployeeComponent employeeComponent = character.GetComponent<EmployeeComponent>();
                if (employeeComponent != null)
                {
                    // The dismiss and shift icons switch between two icon numbers each, depending
                    // on the fired flag and the current shift.
                    m_buttonDismiss.GetComponent<IconButtonController>().SetIcon(employeeComponent.m_state.m_fired ? 83 : 82);
                    m_buttonSwtichShift.GetComponent<IconButtonController>().SetIcon(employeeComponent.m_state.m_shift == Shift.DAY ? 232 : 233);

                    skillSet = employeeComponent.m_state.m_skillSet;

                    // When training is due, the tooltip receives the localized name of the first
                    // skill to train and the remaining training hours as text.
                    TrainingData trainingData = employeeComponent.m_state.m_trainingData;
                    if (trainingData.ShouldGoToTraining())
                    {
                        m_iconTraining.GetComponent<IconButtonController>().
                            SetToolTipTextParameters(new string[] {
                                    StringTable.GetInstance().GetLocalizedText(trainingData.m_trainingSkillsToTrain[0].Entry.DatabaseID.ToString()),
                                    trainingData.m_trainingRemainingHours.ToString() });
                    }

                    m_iconTraining.SetActive(trainingData.ShouldGoToTraining());
                    // The infected icon follows whether the character carries the DLC_INFECTED
                    // satisfaction modifier.
                    m_iconInfected.SetActive(character.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED"));

                    // A fired employee always shows the FIRED status, whatever their role state.
                    if (employeeComponent.IsFired())
                    {
                        m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("FIRED");
                    }
                    else if (behaviorDoctor != null)
                    {
                        // For both overridden procedure states, the localized state text is
                        // followed by the employee's reservation text.
                        if (behaviorDoctor.m_state.m_doctorState == DoctorState.OverridenReservedForProcedure)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("DOCTOR_STATE_" + behaviorDoctor.m_state.m_doctorState.ToString()) + employeeComponent.GetReservationText();
                        }
                        else if (behaviorDoctor.m_state.m_doctorState == DoctorState.OverridenByProcedureScript)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("DOCTOR_STATE_" + behaviorDoctor.m_state.m_doctorState.ToString()) + employeeComponent.GetReservationText();
                        }
                        else
                        {
                            GameDBEmployeeRole surgeryRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
                            GameDBEmployeeRole surgeryRoleAnaesthesiology = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ANESTHESIOLOGY");
                            GameDBEmployeeRole surgeryRoleAssist = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ASSIST");

                            // True only when the department's surgery-staff validity holds for
                            // this employee's shift, the employee has one of the three surgery
                            // roles, and the department has a waiting surgery or a critical
                            // surgery scheduled.
                            bool preparingForSurgery = ((behaviorDoctor.GetDepartment().m_departmentPersistentData.m_departmentValidity.m_surgeryStaff &&
                                employeeComponent.m_state.m_shift == Shift.DAY) || (behaviorDoctor.GetDepartment().m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight &&
                                employeeComponent.m_state.m_shift == Shift.NIGHT)) && (employeeComponent.HasRole(surgeryRole) ||
                                employeeComponent.HasRole(surgeryRoleAnaesthesiology) || employeeComponent.HasRole(surgeryRoleAssist))
                                && (character.GetComponent<Behavior>().GetDepartment().HasWaitingSurgery() ||
                                character.GetComponent<Behavior>().GetDepartment().HasAnyCriticalSurgeryScheduled());

                            // True when the employee is not idle, the department has critical
                            // patients, and the employee is not a clinic employee.
                            bool onStanbyForCriticalPatients = employeeComponent.IsIdleEmployee() == false && character.GetComponent<Behavior>().GetDepartment().HasAnyCriticalPatients()
                                && character.GetComponent<EmployeeComponent>().IsClinicEmployee() == false;

                            // The idle doctor's status is chosen in priority order: no workspace,
                            // then preparing for surgery, then on standby, then patient being
                            // called, then the plain localized doctor state.
                            if (behaviorDoctor.m_state.m_doctorState == DoctorState.Idle && employeeComponent.m_state.m_workDesk == null)
                            {
                                m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EMPLOYEE_WITHOUT_WORKSPACE");
                            }
                            else if (behaviorDoctor.m_state.m_doctorState == DoctorState.Idle && preparingForSurgery)
                            {
                                m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("PREPARING_FOR_SURGERY");
                            }
                            else if (behaviorDoctor.m_state.m_doctorState == DoctorState.Idle && onStanbyForCriticalPatients)
                            {
                                m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("ON_STANDBY_FOR_CRITICAL_PATIENTS");
                            }
                            else
                            {
                                // An idle doctor shows the patient-called text while their current
                                // patient is waiting to be called, or is walking to the doctor
                                // with a busy walk component.
                                if (behaviorDoctor.m_state.m_doctorState == DoctorState.Idle && behaviorDoctor.m_state.m_currentPatient != null && 
                                    behaviorDoctor.m_state.m_currentPatient.GetEntity() != null &&
                                    (behaviorDoctor.m_state.m_currentPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.WaitingBeingCalled ||
                                     (behaviorDoctor.m_state.m_currentPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.GoingToDoctor &&
                                         behaviorDoctor.m_state.m_currentPatient.GetEntity().GetComponent<WalkComponent>().IsBusy())))
                                {
                                    m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("PATIENT_IS_BEING_CALLED");
                                }
                                else
                                {
                                    m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("DOCTOR_STATE_" + behaviorDoctor.m_state.m_doctorState.ToString());
                                }
                            }
                        }
                    }
                    else if (behaviorNurse != null)
                    {
                        // Nurse status follows the doctor pattern, without the standby and
                        // patient-called cases, and checks only the surgery nurse role.
                        if (behaviorNurse.m_state.m_nurseState == NurseState.OverridenReservedForProcedure)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("NURSE_STATE_" + behaviorNurse.m_state.m_nurseState.ToString()) + employeeComponent.GetReservationText();
                        }
                        else if (behaviorNurse.m_state.m_nurseState == NurseState.OverridenByProcedureScript)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("NURSE_STATE_" + behaviorNurse.m_state.m_nurseState.ToString()) + employeeComponent.GetReservationText();
                        }
                        else
                        {
                            GameDBEmployeeRole surgeryRoleNurse = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_NURSE");
                            bool preparingForSurgery = ((behaviorNurse.GetDepartment().m_departmentPersistentData.m_departmentValidity.m_surgeryStaff &&
                                employeeComponent.m_state.m_shift == Shift.DAY) || (behaviorNurse.GetDepartment().m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight &&
                                employeeComponent.m_state.m_shift == Shift.NIGHT)) && (employeeComponent.HasRole(surgeryRoleNurse))
                                && (character.GetComponent<Behavior>().GetDepartment().HasWaitingSurgery() ||
                                character.GetComponent<Behavior>().GetDepartment().HasAnyCriticalSurgeryScheduled());

                            if (behaviorNurse.m_state.m_nurseState == NurseState.Idle && employeeComponent.m_state.m_workDesk == null)
                            {
                                m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EMPLOYEE_WITHOUT_WORKSPACE");
                            }
                            else if (behaviorNurse.m_state.m_nurseState == NurseState.Idle && preparingForSurgery)
                            {
                                m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("PREPARING_FOR_SURGERY");
                            }
                            else
                            {
                                m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("NURSE_STATE_" + behaviorNurse.m_state.m_nurseState.ToString());
                            }
                        }
                    }
                    else if (behaviorJanitor != null)
                    {
                        // The vendor skill entry may be missing from the database. The gift-shop
                        // idle text is only used when it exists and the janitor has it.
                        GameDBSkill siverVendorSkillDLC = Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_VENDOR");

                        if (behaviorJanitor.m_state.m_janitorState == BehaviorJanitorState.OverridenByProcedureScript)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("JANITOR_STATE_" + behaviorJanitor.m_state.m_janitorState.ToString()) + employeeComponent.GetReservationText();
                        }
                        else if (behaviorJanitor.m_state.m_janitorState == BehaviorJanitorState.AdminIdle 
                            && siverVendorSkillDLC != null && employeeComponent.HasSkill(siverVendorSkillDLC))
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("JANITOR_STATE_GiftShopIdle");
                        }
                        else
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("JANITOR_STATE_" + behaviorJanitor.m_state.m_janitorState.ToString());
                        }
                    }
                    else if (behaviorLabSpecialist != null)
                    {
                        // Lab specialist status keys use the TECHNOLOGIST_STATE_ prefix. The
                        // FinishedProcedure state displays the same text as Idle.
                        if (behaviorLabSpecialist.m_state.m_labSpecialistState == LabSpecialistState.OverridenReservedForProcedure)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TECHNOLOGIST_STATE_" + behaviorLabSpecialist.m_state.m_labSpecialistState.ToString()) + employeeComponent.GetReservationText();
                        }
                        else if (behaviorLabSpecialist.m_state.m_labSpecialistState == LabSpecialistState.OverridenByProcedureScript)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TECHNOLOGIST_STATE_" + behaviorLabSpecialist.m_state.m_labSpecialistState.ToString()) + employeeComponent.GetReservationText();
                        }
                        else if (behaviorLabSpecialist.m_state.m_labSpecialistState == LabSpecialistState.FinishedProcedure)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TECHNOLOGIST_STATE_Idle");
                        }
                        else if (behaviorLabSpecialist.m_state.m_labSpecialistState == LabSpecialistState.Idle && employeeComponent.m_state.m_workDesk == null)
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EMPLOYEE_WITHOUT_WORKSPACE");
                        }
                        else
                        {
                            m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TECHNOLOGIST_STATE_" + behaviorLabSpecialist.m_state.m_labSpecialistState.ToString());
                        }
                    }
                    else if(behaviorParamedic != null)
                    {
                        // The paramedic status shows the raw enum name without a localization
                        // lookup.
                        m_status.GetComponent<Text>().text = behaviorParamedic.m_state.m_paramedicState.ToString();
                    }

                    // The font is updated after the status text has been set by whichever role
                    // branch ran.
                    UIManager.UpdateFont(m_status);

                    // The department button shows the employee's department icon, choosing the
                    // custom big icon when present and the plain IconID otherwise.
                    if (character.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().GetDepartmentType().CustomIcon_0_BigAssetRef != null)
                    {
                        Sprite departmentSprite = IconManager.Instance.GetIcon(character.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().GetDepartmentType().CustomIcon_0_BigAssetRef.XmlID);
                        m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetIcon(departmentSprite);
                    }
                    else
                    {
                        m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetIcon(character.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().GetDepartmentType().IconID);
                    }
                }
                else
                {
                    // A character that is neither patient, visitor nor employee gets no training
                    // or infected icon. skillSet stays null for it, so the employee subpanels are
                    // skipped.
                    m_iconTraining.SetActive(false);
                    m_iconInfected.SetActive(false);
                }
            }

            // Runs only for employees, since skillSet is only assigned in the employee branch.
            if (skillSet != null)
            {
                m_employeePanel.GetComponent<CharacterPanelSkillPanelController>().UpdateSkills(character.GetComponent<EmployeeComponent>());

                m_employeePanel.GetComponent<CharacterPanelWorkPanelController>().UpdateWorkData(character.GetComponent<EmployeeComponent>());
                
                // DLC Admin
                bool dlcAdminEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                // Non-janitors, and janitors when the DLC_ADMIN_PATHOLOGY_ENABLED entry is absent,
                // see the patients segment and the patients-table button. Janitors with the entry
                // present see the rooms segment and the reset-rooms button instead.
                if (character.GetComponent<BehaviorJanitor>() == null || !dlcAdminEnabled)
                {
                    m_employeePanel.GetComponent<CharacterPanelPatientsPanelController>().m_allPatientsSegmentStatic.SetActive(true);
                    m_employeePanel.GetComponent<CharacterPanelRoomsPanelController>().m_roomsSegmentStatic.SetActive(false);

                    m_buttonOpenPatientsTable.SetActive(true);
                    m_buttonResetAssignedRooms.SetActive(false);

                    m_employeePanel.GetComponent<CharacterPanelPatientsPanelController>().UpdatePatients(character);
                }
                else
                {
                    m_employeePanel.GetComponent<CharacterPanelPatientsPanelController>().m_allPatientsSegmentStatic.SetActive(false);
                    m_employeePanel.GetComponent<CharacterPanelRoomsPanelController>().m_roomsSegmentStatic.SetActive(true);

                    m_buttonOpenPatientsTable.SetActive(false);
                    m_buttonResetAssignedRooms.SetActive(true);

                    m_employeePanel.GetComponent<CharacterPanelRoomsPanelController>().UpdateRooms(character);
                }

                // The roles and statistics segments are refreshed for every employee, whichever of
                // the two segments above is showing.
                m_employeePanel.GetComponent<CharacterPanelRolesPanelController>().UpdateData(character);

                m_employeePanel.GetComponent<CharacterPanelStatisticsPanelController>().UpdateData(character);
            }

            // Update perks
            if (m_perkPanelController != null)
            {
                // Perks are refilled every frame for any character once the perk controller
                // exists.
                m_perkPanelController.FillPerks(character.GetComponent<PerkComponent>().m_perkSet);
            }

            if (m_follow)
            {
                // The floor is switched only when the character is on a different floor than the
                // one shown, so OnFloorChanged is not called every frame.
                int floor = Hospital.Instance.m_currentFloorIndex;
                if (character.GetComponent<WalkComponent>().GetFloorIndex() != floor)
                {
                    Hospital.Instance.m_currentFloorIndex = character.GetComponent<WalkComponent>().GetFloorIndex();
                    MapEditorController.sm_instance.OnFloorChanged();
                }

                // Uses the walk component's current position rather than its tile, so the camera
                // target follows the character's movement between tiles.
                CameraController.sm_instance.ForceTo(
                   IsometricCameraUtils.GetRotatedPositionInverse(
                        character.GetComponent<WalkComponent>().m_state.m_currentPosition.m_x,
                        character.GetComponent<WalkComponent>().m_state.m_currentPosition.m_y),
                        character.GetComponent<WalkComponent>().GetFloorIndex());
            }

            // The referral and event icons only ever show for patients, based on how the patient
            // arrived.
            m_iconReferral.SetActive(behaviorPatient != null && behaviorPatient.m_state.m_fromReferral);
            m_iconEvent.SetActive(behaviorPatient != null && behaviorPatient.m_state.m_fromEvent);

            // Set the hazard icon to warn when the patient is has a high hazard, but isnt in a critical / lethal state yet
            if (behaviorPatient != null && behaviorPatient.GetWorstKnownHazard() == SymptomHazard.High)
            {
                // Set to Code Blue variant if in code blue
                m_iconCritical.GetComponent<IconButtonController>().SetIcon(behaviorPatient.m_state.m_codeBlue ? 2506 : 170);

                // Shown only for patients whose worst known hazard is High, with one of two icon
                // numbers chosen by the Code Blue flag.
                m_iconCritical.SetActive(true);
            }
            else
            {
                m_iconCritical.SetActive(false);
            }

            // Patients still in reception get the disabled overlay, which is moved to the last
            // sibling index so it covers the panel's other children.
            m_panelDisabled.SetActive(character.GetComponent<BehaviorPatient>() != null && character.GetComponent<BehaviorPatient>().m_state.m_finishedAtReception == false);
            m_panelDisabled.GetComponent<RectTransform>().SetSiblingIndex(m_panelDisabled.transform.parent.childCount - 1);
        }
    }

    /// <summary>
    /// Resets only the skill subpanel, and only when the employee panel is assigned.
    /// </summary>
    public void Reset()
    {
        if (m_employeePanel != null)
        {
            m_employeePanel.GetComponent<CharacterPanelSkillPanelController>().Reset();
        }
    }
}
