/*
 * Drives the patient page of a character panel in a Unity UI. Init wires the panel's buttons to
 * handlers and attaches the symptoms, examinations and treatments sub-controllers. SetCharacter or
 * FillPatientData then point the panel at a patient entity, and Update runs each frame to close
 * the panel once that entity no longer resolves and to refresh the emergency and control-mode
 * buttons. Every handler acts on the one patient held in m_character, reading or changing its
 * patient behaviour, hospitalization and procedure components. SendPatientToAnotherHospital,
 * CheckLeavingState and IsPatientTreated together decide whether a departing patient is sent home
 * or away, and how that affects mood and statistics.
 */
using System;
using GLib;
using UnityEngine;
using UnityEngine.UI;


public class CharacterPanelPatientPanelController : MonoBehaviour
{ 
    /// <summary>
    /// These public scene references are read directly by the methods below, and none of them is
    /// checked for null, so each one a handler uses must be set before Init or the matching call
    /// runs.
    /// </summary>
    public GameObject m_symptomsPanel;
    public GameObject m_diagnosisDoctorStaticSegment;
    public GameObject m_diagnosisPossibleStaticSegment;
    public GameObject m_diagnosisFinalStaticSegment;

    /// <summary>
    /// These two segments are not driven here: Init copies them onto the
    /// ExaminationsPanelController it adds, and the treatment pair below goes to the
    /// TreatmentPanelController the same way.
    /// </summary>
    public GameObject m_availableExaminationsStaticSegment;
    public GameObject m_activeExaminationsStaticSegment;

    public GameObject m_availableTreatmentsStaticSegment;
    public GameObject m_activeTreatmentsStaticSegment;

    public GameObject m_diagnosesListButton;
    public GameObject m_symptomsListButton;

    public GameObject m_diagnosesTable;
    public GameObject m_symptomsTable;

    public GameObject m_controlPanel;

    public GameObject m_buttonPriority;
    public GameObject m_buttonSendToAnotherHospital;
    public GameObject m_buttonAssignToDepartmentSmall;
    public GameObject m_buttonCodeBlue;

    public GameObject m_confirmSendToAnotherHospitalPanel;

    public GameObject m_employeesTable;

    public GameObject m_buttonDoctorsTable;

    public GameObject m_bookarkedPatientsTable;
    public GameObject m_buttonOpenBookmarkedPatientsTable;

    public GameObject m_examinationLegend;
    public GameObject m_treatmentLegend;
    public GameObject m_symptomLegend;

    public GameObject m_surgeryButton;
    public GameObject m_surgeryTable;

    /// <summary>
    /// One of these three buttons is shown at 1.3 times its base size to mark the current control
    /// mode. Update and the click handlers in Init keep that in step through SetButtonSize.
    /// </summary>
    public GameObject m_buttonPatientControlDoctors;
    public GameObject m_buttonPatientControlPlayer;
    public GameObject m_buttonPatientControlFavorite;

    /// <summary>
    /// The patient this panel shows. SetCharacter and FillPatientData assign it. Update treats a
    /// null result from GetEntity as the patient being gone, and every handler resolves it at click
    /// time rather than when the handler was wired.
    /// </summary>
    private EntityIDPointer<Entity> m_character;

    /// <summary>
    /// Runs every frame while the panel is active. When the patient no longer resolves, it clears
    /// the pointer and hides this panel along with the diagnoses and symptoms tables, so none of
    /// them stays open for that patient.
    /// </summary>
    public void Update()
    {
        var entity = m_character.GetEntity();

        if (entity == null)
        {
            m_character = null;
            gameObject.SetActive(false);
            
            m_diagnosesTable.SetActive(false);
            m_symptomsTable.SetActive(false);
            return;
        }

        // Only the presence of this database entry is tested, not its value. When the entry is
        // present, the emergency button's icon follows the patient's code-blue flag, and because
        // that flag is read every frame, a toggle in the click handler shows on the next Update.
        var codeblueMode = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;

        if (!codeblueMode)
        {
            m_buttonCodeBlue.SetActive(false);
        }
        else if(entity != null)
        {
            m_buttonCodeBlue.SetActive(true);
            m_buttonCodeBlue.GetComponent<IconButtonController>().SetIcon(entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_codeBlue ? 2478 : 2477);
        }

        // Player control takes precedence over bookmarking, so a bookmarked patient under player
        // control still gets the player icons and sizes. The sizes in each branch match those the
        // click handlers set, so a mode changed elsewhere is shown within one frame.
        if (m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_controlMode == Solrelix.PatientControlMode.PlayerControl)
        {
            m_buttonPatientControlDoctors.GetComponent<IconButtonController>().SetIcon(2488);
            m_buttonPatientControlPlayer.GetComponent<IconButtonController>().SetIcon(2491);
            m_buttonPatientControlFavorite.GetComponent<IconButtonController>().SetIcon(2486);
            SetButtonSize(1.0f, 1.3f, 1.0f);
        }
        else if (m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().IsBookmarked())
        {
            m_buttonPatientControlDoctors.GetComponent<IconButtonController>().SetIcon(2488);
            m_buttonPatientControlPlayer.GetComponent<IconButtonController>().SetIcon(2490);
            m_buttonPatientControlFavorite.GetComponent<IconButtonController>().SetIcon(2487);
            SetButtonSize(1.0f, 1.0f, 1.3f);
        }
        else
        {
            m_buttonPatientControlDoctors.GetComponent<IconButtonController>().SetIcon(2489);
            m_buttonPatientControlPlayer.GetComponent<IconButtonController>().SetIcon(2490);
            m_buttonPatientControlFavorite.GetComponent<IconButtonController>().SetIcon(2486);
            SetButtonSize(1.3f, 1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Retargets the panel without repainting it; the content comes from FillPatientData. Only
    /// tables currently active in the hierarchy are retargeted, because hidden ones receive the
    /// patient from their list button when opened. It needs Init to have run first, since the
    /// examinations and treatments controllers it resets are added there.
    /// </summary>
    public void SetCharacter(Entity character)
    {
        m_character = character;
        
        if (m_diagnosesTable.activeInHierarchy)
        {
            m_diagnosesTable.GetComponent<DiagnosesTable>().m_patient = m_character.GetEntity();
        }

        if (m_symptomsTable.activeInHierarchy)
        {
            m_symptomsTable.GetComponent<SymptomsTable>().m_patient = m_character.GetEntity();
        }
        
        m_symptomsPanel.GetComponent<SymptomsPanelController>().ResetPages();
        GetComponent<ExaminationsPanelController>().ResetPages();
        GetComponent<TreatmentPanelController>().ResetPages();
    }


    /// <summary>
    /// Has to run before SetCharacter, FillPatientData or Update, because those reach the
    /// sub-controllers that are added here. The handlers capture this object and resolve
    /// m_character when clicked, so they act on whichever patient is current at that moment.
    /// </summary>
    public void Init()
    {
        m_buttonPriority.GetComponent<Button>().onClick.AddListener(SpinPriority);
        
        // The small assign button forwards to a CharacterPanelController on the parent object, so
        // this panel must sit directly under an object that carries one.
        m_buttonAssignToDepartmentSmall.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            transform.parent.gameObject.GetComponent<CharacterPanelController>().AssignToDepartment();
        });
        
        // Does nothing for a patient already leaving or gone. Otherwise the confirmation panel
        // opens whenever IsPatientTreated returns false, for example for a patient with a planned
        // procedure. A treated patient, or a dead one outside the collapse states, is dispatched
        // at once.
        m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if(m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_patientState == Solrelix.PatientState.Leaving ||
                m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_patientState == Solrelix.PatientState.Left)
                return;

            if ((!m_character.GetEntity().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_dead &&
                    m_character.GetEntity().GetComponent<Solrelix.HospitalizationComponent>().IsHospitalized() &&
                    !IsPatientTreated(m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>())) ||
                    !IsPatientTreated(m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>()))
            {
                m_confirmSendToAnotherHospitalPanel.SetActive(true);
                // Setting the last sibling index makes Unity UI draw the panel after its siblings,
                // and so on top of them. The employees and surgery tables use the same step.
                m_confirmSendToAnotherHospitalPanel.GetComponent<RectTransform>().SetSiblingIndex(m_confirmSendToAnotherHospitalPanel.transform.parent.childCount - 1);
            }
            else
            {
                SendPatientToAnotherHospital();
            }
        });

        // The patient is assigned and Update is called by hand before the table is brought to the
        // front, so the first frame already shows the current patient. The symptoms list button
        // follows the same order.
        m_diagnosesListButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            var entity = m_character.GetEntity();
            m_diagnosesTable.GetComponent<DiagnosesTable>().m_patient = entity;
            m_diagnosesTable.SetActive(true);
            m_diagnosesTable.GetComponent<DiagnosesTable>().Update();
            m_diagnosesTable.GetComponent<DraggablePanelController>().MoveToFront();
        });
        
        m_symptomsListButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            var entity = m_character.GetEntity();
            m_symptomsTable.GetComponent<SymptomsTable>().m_patient = entity;
            m_symptomsTable.SetActive(true);
            m_symptomsTable.GetComponent<SymptomsTable>().Update();
            m_symptomsTable.GetComponent<DraggablePanelController>().MoveToFront();
        });

        // Each control-mode click resizes the buttons right away and then changes the patient's
        // mode. Update re-derives the sizes from the patient's state every frame, so the two
        // agree.
        m_buttonPatientControlDoctors.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            var entity = m_character.GetEntity();
            SetButtonSize(1.3f, 1.0f, 1.0f);
            entity.GetComponent<Solrelix.BehaviorPatient>().SetDoctorControl();
        });
        
        m_buttonPatientControlPlayer.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            var entity = m_character.GetEntity();
            SetButtonSize(1.0f, 1.3f, 1.0f);
            entity.GetComponent<Solrelix.BehaviorPatient>().SetPlayerControl();
        });
        
        m_buttonPatientControlFavorite.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            var entity = m_character.GetEntity();
            SetButtonSize(1.0f, 1.0f, 1.3f);
            entity.GetComponent<Solrelix.BehaviorPatient>().SetOnlyBookmarked();
        });

        m_diagnosisDoctorStaticSegment.GetComponent<SegmentController>().UpdatePageText();

        m_diagnosisPossibleStaticSegment.GetComponent<DiagnosisPanelController>().SetDelegateOnPossibleClicked(OnPossibleDiagnosisClicked);

        // The symptoms controller is added to m_symptomsPanel, while the examinations and
        // treatments controllers are added to this GameObject. That is why later code reaches them
        // through GetComponent on this object. Their delegates and segment references are set
        // right after each Init.
        m_symptomsPanel.AddComponent<SymptomsPanelController>().Init();
        gameObject.AddComponent<ExaminationsPanelController>().Init();
        GetComponent<ExaminationsPanelController>().SetDelegateOnPlannedClicked(OnPlannedExaminationClicked);
        GetComponent<ExaminationsPanelController>().SetDelegateOnRecommendedClicked(OnRecommendedExaminationClicked);
        GetComponent<ExaminationsPanelController>().m_availableExaminationsStaticSegment = m_availableExaminationsStaticSegment;
        GetComponent<ExaminationsPanelController>().m_activeExaminationsStaticSegment = m_activeExaminationsStaticSegment;
        
        gameObject.AddComponent<TreatmentPanelController>().Init();
        GetComponent<TreatmentPanelController>().SetDelegateOnPlannedClicked(OnPlannedTreatmentClicked);
        GetComponent<TreatmentPanelController>().SetDelegateOnRecommendedClicked(OnRecommendedTreatmentClicked);
        GetComponent<TreatmentPanelController>().m_availableTreatmentsStaticSegment = m_availableTreatmentsStaticSegment;
        GetComponent<TreatmentPanelController>().m_activeTreatmentsStaticSegment = m_activeTreatmentsStaticSegment;

        // Opens the employees table as a standalone window filtered to doctors. Clearing the
        // current department lists doctors from every department, and the sibling index brings the
        // table to the top.
        m_buttonDoctorsTable.GetComponent<Button>().onClick.AddListener(() =>
        {
            m_employeesTable.SetActive(true);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
            m_employeesTable.GetComponent<EmployeesTable>().SwitchFilter(DisplayedCharacterType.DOCTOR);
            m_employeesTable.GetComponent<RectTransform>().SetSiblingIndex(m_employeesTable.transform.parent.childCount-1);
            m_employeesTable.GetComponent<EmployeesTable>().m_currentDepartment = null;
            m_employeesTable.GetComponent<EmployeesTable>().SetStandlone();
        });

        // The bookmarked patients table opens on its all-departments bookmarked category and is
        // brought to the front.
        m_buttonOpenBookmarkedPatientsTable.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_bookarkedPatientsTable.SetActive(true);
            m_bookarkedPatientsTable.GetComponent<PatientsTable>().SetBookmarkeAllDepartmentsCategory();
            m_bookarkedPatientsTable.GetComponent<DraggablePanelController>().MoveToFront();
        });

        m_buttonCodeBlue.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            Entity entity = m_character.GetEntity();
            // Turning the emergency flag on forces priority to High. Turning it off recomputes
            // priority from the worst hazard known so far.
            entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_codeBlue = !entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_codeBlue;
            if (entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_codeBlue)
            {
                entity.GetComponent<Solrelix.BehaviorPatient>().SetPriority(SymptomHazard.High);
            }
            else
            {
                entity.GetComponent<Solrelix.BehaviorPatient>().SetPriority(entity.GetComponent<Solrelix.BehaviorPatient>().GetWorstKnownHazard());
            }

            // The waiting room's queue is re-sorted after the priority change, so the patient's
            // new place applies at once. Both the room pointer and the entity it resolves to are
            // checked, because the patient may not be in a waiting room.
            if (entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_waitingRoom != null &&
                entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_waitingRoom.GetEntity() != null)
            {
                entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_waitingRoom.GetEntity().SortQueue(entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_waitingRoom.GetEntity().m_roomPersistentData.m_characterQueue);
            }
        });

        // For a patient in the ICU whose condition has been diagnosed, the hospital's active
        // department is set to the department of that diagnosis rather than the ICU. Otherwise it
        // is the patient's own department. The surgery table is then opened on top.
        m_surgeryButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            var character = m_character.GetEntity();

            if (character.GetComponent<Solrelix.BehaviorPatient>().m_state.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU") &&
                character.GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
            {
                Solrelix.Hospital.Instance.m_activeDepartment = Solrelix.MapScriptInterface.Instance.GetDepartmentOfType(character.GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition
                    .m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry
                );
            }
            else
            {
                Solrelix.Hospital.Instance.m_activeDepartment = character.GetComponent<Solrelix.BehaviorPatient>().m_state.m_department.GetEntity();
            }

            m_surgeryTable.SetActive(true);
            m_surgeryTable.GetComponent<RectTransform>().SetSiblingIndex(m_surgeryTable.transform.parent.childCount-1);
        }
        );
    }

    /// <summary>
    /// The planned and recommended handlers for examinations and treatments pass the row index from
    /// the delegate unchanged to the patient's cancel or schedule call. They do nothing if the
    /// entity has no patient behaviour component.
    /// </summary>
    private void OnPlannedExaminationClicked(int index)
    {
        Entity entity = m_character.GetEntity();

        if (entity.GetComponent<Solrelix.BehaviorPatient>() != null)
        {
            entity.GetComponent<Solrelix.BehaviorPatient>().CancelPlannedExamination(index);
        }
    }

    private void OnRecommendedExaminationClicked(int index)
    {
        Entity entity = m_character.GetEntity();

        if (entity.GetComponent<Solrelix.BehaviorPatient>() != null)
        {
            entity.GetComponent<Solrelix.BehaviorPatient>().ScheduleExamination(index);
        }
    }

    private void OnPlannedTreatmentClicked(int index)
    {
        Entity entity = m_character.GetEntity();

        if (entity.GetComponent<Solrelix.BehaviorPatient>() != null)
        {
            entity.GetComponent<Solrelix.BehaviorPatient>().CancelPlannedTreatment(index);
        }
    }

    private void OnRecommendedTreatmentClicked(int index)
    {
        Entity entity = m_character.GetEntity();

        if (entity.GetComponent<Solrelix.BehaviorPatient>() != null)
        {
            entity.GetComponent<Solrelix.BehaviorPatient>().ScheduleTreatment(index);
        }
    }

    /// <summary>
    /// ForceDiagnosis runs first, so every HasBeenIncorrectlyDiagnosed check below judges the pick
    /// just made.
    /// </summary>
    private void OnPossibleDiagnosisClicked(int index)
    {
        Entity entity = m_character.GetEntity();
        
        if (entity.GetComponent<Solrelix.BehaviorPatient>() != null)
        {
            entity.GetComponent<Solrelix.BehaviorPatient>().ForceDiagnosis(index);

            // Player statistics count right and wrong picks only while the patient is under player
            // control. A bookmarked or doctor-run patient adds nothing here.
            if (entity.GetComponent<Solrelix.BehaviorPatient>().GetControlMode() == Solrelix.PatientControlMode.PlayerControl)
            {
                if(entity.GetComponent<Solrelix.BehaviorPatient>().HasBeenIncorrectlyDiagnosed())
                {
                    PlayerStatistics.Instance.IncrementStatistic("STAT_WRONG_DIAG", 1); 
                }
                else
                {
                    PlayerStatistics.Instance.IncrementStatistic("STAT_CORRECT_DIAG", 1); 
                }
            }

            if (entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
            {
                Solrelix.BehaviorDoctor bd = entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<Solrelix.BehaviorDoctor>();
                // m_diagnosedByPlayer makes the doctor rewards one-time per patient. The first
                // pick grants the diagnosis skill points whether right or wrong, and counts one
                // correct or one misdiagnosed case; later picks for the same patient change none
                // of these. Nothing in this block runs without an assigned doctor.
                if (!entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_diagnosedByPlayer)
                {
                    entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_diagnosedByPlayer = true;
                    entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<Solrelix.EmployeeComponent>().AddSkillPoints("SKILL_DOC_QUALIF_DIAGNOSIS", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_CORRECT_DIAGNOSE_SKILL_POINTS").Value, false);

                    if (!entity.GetComponent<Solrelix.BehaviorPatient>().HasBeenIncorrectlyDiagnosed())
                    {
                        bd.m_state.m_todaysStatistics.m_correctlyDiagnosed++;

                        if (bd.m_state.m_controlled)
                        {
                            // For a controlled doctor, a correct pick adds one to the insurance
                            // counter of the current hardcore level. The objectives are then
                            // re-checked immediately; levels other than 1 to 3 leave the counters
                            // alone but still trigger the re-check.
                            switch (HardCoreModePanelController.GetHardCoreModeLevel())
                            {
                                case 1:
                                    Solrelix.InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode1++;
                                    break;
                                case 2:
                                    Solrelix.InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode2++;
                                    break;
                                case 3:
                                    Solrelix.InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode3++;
                                    break;
                            }
                            Solrelix.InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(Solrelix.InsuranceCheckMode.IMMEDIATE);
                        }
                    }
                    else
                    {
                        bd.m_state.m_todaysStatistics.m_misdiagnosed++;

                        if (bd.m_state.m_controlled)
                        {
                            // A wrong pick by a controlled doctor resets that level's counter to
                            // zero. For example, three correct first picks then one wrong give 3
                            // and then 0. No objective re-check runs on this path.
                            switch (HardCoreModePanelController.GetHardCoreModeLevel())
                            {
                                case 1:
                                    Solrelix.InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode1 = 0;
                                    break;
                                case 2:
                                    Solrelix.InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode2 = 0;
                                    break;
                                case 3:
                                    Solrelix.InsuranceManager.Instance.m_state.m_controlledDoctorsCorrectDiagnosesHardcoreMode3 = 0;
                                    break;
                            }
                        }
                    }
                }
            }

            // Reports the database ID of the diagnosis now set on the patient. It fires on every
            // pick, including repeat picks that skipped the rewards above.
            Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent()
            {
                m_eventType = Solrelix.GlobalEventType.PATIENT_DIAGNOSIS_SELECTED,
                m_databaseID = entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString()
            });
        }
    }
    /// <summary>
    /// Priority cycles Low, Medium, High and back to Low. Unknown and None enter the cycle at Low.
    /// Any other value throws.
    /// </summary>
    private void SpinPriority()
    {
        // Only the stored priority changes here. The button's sprite and text are set from that
        // stored value in FillPatientData.
        var entity = m_character.GetEntity();

        switch (entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_priority)
        {
            case SymptomHazard.Unknown: 
                entity.GetComponent<Solrelix.BehaviorPatient>().SetPriority(SymptomHazard.Low);
                break;
            case SymptomHazard.None: 
                entity.GetComponent<Solrelix.BehaviorPatient>().SetPriority(SymptomHazard.Low);
                break;
            case SymptomHazard.Low:
                entity.GetComponent<Solrelix.BehaviorPatient>().SetPriority(SymptomHazard.Medium);
                break;
            case SymptomHazard.Medium:
                entity.GetComponent<Solrelix.BehaviorPatient>().SetPriority(SymptomHazard.High);
                break;
            case SymptomHazard.High:
                entity.GetComponent<Solrelix.BehaviorPatient>().SetPriority(SymptomHazard.Low);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Marks the hospitalization as interrupted, but only when no hospitalization treatment has
    /// been requested. With a request pending it does nothing.
    /// </summary>
    private void SwitchHospitalization()
    {
        var entity = m_character.GetEntity();
        if (entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_requestedHospitalizationTreatment == null)
        {
            entity.GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hospitalizationState = Solrelix.HospitalizationState.Interrupted;
        }
    }

    /// <summary>
    /// Requests an intensive care hospitalization using the ICU treatment and room type from the
    /// database. It uses the same no-pending-request condition, so a second call while a request is
    /// pending is ignored.
    /// </summary>
    private void SwitchHospitalizationICU()
    {
        var entity = m_character.GetEntity();
        if (entity.GetComponent<Solrelix.BehaviorPatient>().m_state.m_requestedHospitalizationTreatment == null)
        {
            entity.GetComponent<Solrelix.BehaviorPatient>().RequestHospitalization(
                Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"),
                Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT")
            );
        }
    }

    /// <summary>
    /// The base size is 30 units per side, scaled per button. The highlighted button at 1.3 becomes
    /// 39 by 39, and the others stay 30 by 30.
    /// </summary>
    private void SetButtonSize(float doctor, float player, float favorite)
    {
        m_buttonPatientControlDoctors.GetComponent<RectTransform>().sizeDelta = new Vector2(30 * doctor, 30 * doctor);
        m_buttonPatientControlPlayer.GetComponent<RectTransform>().sizeDelta = new Vector2(30 * player, 30 * player);
        m_buttonPatientControlFavorite.GetComponent<RectTransform>().sizeDelta = new Vector2(30 * favorite, 30 * favorite);
    }

    /// <summary>
    /// Repaints the panel for the given patient and makes it the current one. treated is computed
    /// once up front and drives both the send button's icon and its tooltip.
    /// </summary>
    public void FillPatientData(Solrelix.BehaviorPatient patient)
    {
        bool treated = IsPatientTreated(patient);

        // A patient already sent away, or sent home, leaving or gone, gets one icon used for both
        // the active and inactive looks, and the button is disabled. Sent-away patients share the
        // untreated icon. A patient still present keeps the button enabled, with the treated or
        // untreated icon.
        if (patient.m_state.m_sentAway)
        {
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetIcon(238);
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetInactiveIcon(238);
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetInactive(true, false);
        }
        else if (patient.m_state.m_sentHome ||
                    patient.m_state.m_patientState == Solrelix.PatientState.Leaving ||
                    patient.m_state.m_patientState == Solrelix.PatientState.Left)
        {
            if (treated)
            {
                m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetIcon(74);
                m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetInactiveIcon(74);
                m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetInactive(true, false);
            }
            else
            {
                m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetIcon(238);
                m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetInactiveIcon(238);
                m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetInactive(true, false);
            }
        }
        else
        {
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetIcon(treated ? 73 : 237);
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetInactive(false, false);
        }

        // Set after the send button and before the code below, which reads the patient through
        // this pointer or through patient.m_entity.
        m_character = patient.m_entity;

        // Besides the medical condition, the symptoms panel receives the assigned doctor pointer
        // and whether the player controls the patient.
        m_symptomsPanel.GetComponent<SymptomsPanelController>().UpdateSymptoms(patient.m_state.m_medicalCondition, patient.GetComponent<Solrelix.BehaviorPatient>().m_state.m_doctor, patient.GetComponent<Solrelix.BehaviorPatient>().GetControlMode() == Solrelix.PatientControlMode.PlayerControl);

        m_diagnosisPossibleStaticSegment.GetComponent<DiagnosisPanelController>().UpdateDiagnoses(patient.m_entity);

        GetComponent<ExaminationsPanelController>().UpdateExaminations(patient.m_entity);
        GetComponent<TreatmentPanelController>().UpdateTreatments(patient.m_entity);

        var priority = patient.m_state.m_priority;

        // High and Medium each have their own sprite, while Low, None and Unknown share the third.
        // The label shows the enum name, for example Medium.
        m_buttonPriority.GetComponent<Image>().sprite = priority == SymptomHazard.High ? IconManager.Instance.GetIcon(176) : priority == SymptomHazard.Medium ? IconManager.Instance.GetIcon(175) : IconManager.Instance.GetIcon(174);
        m_buttonPriority.GetComponentInChildren<Text>().text = patient.m_state.m_priority.ToString();

        // Each tooltip is refreshed only when its hover delay says it should show, so an open
        // tooltip keeps up with the patient's data between calls.
        if (m_buttonPriority.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_SYMPTOMS_PRIORITY_BUTTON", null);
        }
        
        if (m_examinationLegend.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipExaminationLegend>().UpdateData();
        }

        if (m_treatmentLegend.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipTreatmentLegend>().UpdateData();
        }
        
        if (m_symptomLegend.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipSymptomLegend>().UpdateData();
        }

        // The tooltip label follows a fixed precedence. A patient waiting to be released is sent
        // home. When the pathology entry exists, a dead patient's body is disposed of. A
        // hospitalized or untreated patient goes to another hospital, and anyone else is sent
        // home.
        if (m_character.GetEntity().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hospitalizationState == Solrelix.HospitalizationState.WaitingToBeReleased)
        {
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetTextLocID("TOOLTIP_SYMPTOMS_PRIORITY_SEND_HOME", false);
        }
        else
        if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null && m_character.GetEntity().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_dead)
        {
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetTextLocID("TOOLTIP_DISPOSE_OF_BODY", false);
        }
        else
        if (m_character.GetEntity().GetComponent<Solrelix.HospitalizationComponent>().IsHospitalized() || !treated)
        {
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetTextLocID("TOOLTIP_SEND_TO_ANOTHER_HOSPITAL", false);
        }
        else
        {
            m_buttonSendToAnotherHospital.GetComponent<IconButtonController>().SetTextLocID("TOOLTIP_SYMPTOMS_PRIORITY_SEND_HOME", false);
        }
    }

    /// <summary>
    /// Applies the mood or statistic effect of leaving, read from the sent-away and sent-home
    /// flags, so it must run after those flags are set. Patients whose death has been triggered get
    /// nothing. Being sent away always shocks; being sent home records a statistic only when
    /// treated and shocks otherwise. Its treated test matches the main clause of IsPatientTreated
    /// but has neither the collapse check nor the dead case.
    /// </summary>
    public void CheckLeavingState(Solrelix.BehaviorPatient patient)
    {
        bool treated = patient.HasBeenTreated() &&
                       !patient.m_entity.GetComponent<Solrelix.ProcedureComponent>().HasAnyPlannedProcedures() &&
                       (
                            !patient.m_entity.GetComponent<Solrelix.HospitalizationComponent>().IsHospitalized() ||
                            patient.m_entity.GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hospitalizationState == Solrelix.HospitalizationState.WaitingToBeReleased
                       );
                    
        if (patient.m_state.m_sentAway && !patient.m_state.m_deathTriggered)
        {
            patient.m_entity.GetComponent<Solrelix.MoodComponent>().AddSatisfactionModifier("SAT_MOD_SHOCKED");
        }
        else if (patient.m_state.m_sentHome && !patient.m_state.m_deathTriggered)
        {
            if (treated)
            {
                PlayerStatistics.Instance.IncrementStatistic("STAT_SENT_HOME", 1);
            }
            else
            {
                patient.m_entity.GetComponent<Solrelix.MoodComponent>().AddSatisfactionModifier("SAT_MOD_SHOCKED");
            }
        }
    }

    /// <summary>
    /// Waiting to be released is tested before hospitalization, so such a patient always gets
    /// sentHome. A hospitalized patient gets sentAway, and anyone else gets sentHome.
    /// CheckLeavingState then reads those flags, after which the patient is unbookmarked, set back
    /// to AI control and removed from the bookmarked characters.
    /// </summary>
    public void SendPatientToAnotherHospital()
    {
        if (m_character.GetEntity().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hospitalizationState == Solrelix.HospitalizationState.WaitingToBeReleased)
        {
            m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_sentHome = true;
        }
        else
        if (m_character.GetEntity().GetComponent<Solrelix.HospitalizationComponent>().IsHospitalized())
        {
            m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_sentAway = true;
        }
        else
        {
            m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_sentHome = true;
        }

        CheckLeavingState(m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>());

        m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_bookmarked = false;
        m_character.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_controlMode = Solrelix.PatientControlMode.AI;

        Solrelix.BookmarkedCharacterManager.Instance.RemoveCharacter(m_character.GetEntity());
    }

    /// <summary>
    /// Returns false for a patient going to collapse or collapsing, even if dead. Otherwise it is
    /// true when the patient has been treated, has no planned procedures and is not hospitalized
    /// (or is only waiting to be released), or when the patient is dead. For example, a dead
    /// patient in Collapsing gives false, while the same patient in any other state gives true.
    /// </summary>
    public bool IsPatientTreated(Solrelix.BehaviorPatient patient)
    {
        if (patient.m_state.m_patientState == Solrelix.PatientState.GoingToCollapse ||
            patient.m_state.m_patientState == Solrelix.PatientState.Collapsing)
        {
            return false;
        }

        return (patient.HasBeenTreated() &&
                       !patient.m_entity.GetComponent<Solrelix.ProcedureComponent>().HasAnyPlannedProcedures() &&
                       (
                            !patient.m_entity.GetComponent<Solrelix.HospitalizationComponent>().IsHospitalized() ||
                            patient.m_entity.GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hospitalizationState == Solrelix.HospitalizationState.WaitingToBeReleased
                       )) || patient.m_entity.GetComponent<Solrelix.HospitalizationComponent>().m_state.m_dead;
    }
}
