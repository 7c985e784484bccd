/*
 * Shows the hospital's patients in a sortable twelve-column table and opens a character panel for
 * the row the player clicks. Each frame, Update picks which patient set applies: an explicit list,
 * a doctor's current and released patients, or one of the category filters. It sizes the
 * TableController's rows from that count and then calls FillData, which rebuilds
 * m_charactersToSort, sorts it by the controller's sorting type and order, and writes each entry
 * that has a row through DisplayPatient. The category buttons, SetFilter, ResetFilter and the
 * category setters only change state fields, and the next Update picks up the change.
 * OnRowSelected indexes into the same sorted list that FillData produced, so a click selects the
 * patient in the order shown on screen.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements TableSelectionListener so that the TableController created in Start can report row
/// clicks back through OnRowSelected.
/// </summary>
public class PatientsTable : MonoBehaviour, TableSelectionListener
{
    Department m_currentDepartment;

    /// <summary>
    /// Panel that receives the clicked patient in OnRowSelected. It must carry both a
    /// CharacterPanelController and a DraggablePanelController, because OnRowSelected fetches each
    /// of them from this object and uses it directly.
    /// </summary>
    public GameObject m_characterPanelController;

    /// <summary>
    /// Doctor filter set by SetFilter(Entity). When it is non-null and no explicit list is set, the
    /// table shows that doctor's current and released patients instead of a category. The category
    /// buttons leave it untouched; the other setters clear it.
    /// </summary>
    EntityIDPointer<Entity> m_doctor;

    /// <summary>
    /// Active category filter. Update reads it for the row count and the button highlight, and
    /// CheckPatientCategory reads it to choose the rows. It matters only while both m_characters
    /// and m_doctor are null.
    /// </summary>
    PatientsTableCategory m_category;
    /// <summary>
    /// Explicit patient list from SetFilter(List). While it is non-null it takes precedence over
    /// the doctor and the category, and hidden patients in it are still shown. FillData discards it
    /// as soon as any of its pointers stops resolving to an entity.
    /// </summary>
    public List<EntityIDPointer<Entity>> m_characters;

    /// <summary>
    /// Working list that every FillData rebuilds and sorts in place. Its order is the order of the
    /// displayed rows and also the index space OnRowSelected uses. After the first fill it is
    /// cleared rather than reallocated.
    /// </summary>
    public List<EntityIDPointer<Entity>> m_charactersToSort;

    public GameObject m_buttonHospitalized;
    public GameObject m_buttonClinicPatients;
    public GameObject m_buttonBookedMarked;
    public GameObject m_buttonUntreated;
    public GameObject m_buttonAll;

    /// <summary>
    /// Highlight objects for the category buttons, in the order All, Untreated, Hospitalized,
    /// Clinic, Bookmarked. This matches the indices 0 to 4 that Update passes to
    /// SetBackGroundForButton.
    /// </summary>
    public GameObject[] m_buttonBackgrounds;

    /// <summary>
    /// Runs once. It sets the localized heading on the first Text found under this object, adds and
    /// configures the TableController, fills the table once, attaches the category button handlers
    /// and registers this component as the selection listener.
    /// </summary>
    public void Start()
    {
        gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_PATIENTS_HEADING");
        gameObject.AddComponent<TableController>();
        // After the department count, Init takes four parallel arrays of twelve entries each:
        // header keys, column widths, cell types and sorting types. Index i of every array
        // describes column i, and DisplayPatient writes columns 0 to 11 in the same order, so
        // adding a column means extending all four arrays and DisplayPatient together. Column 6 is
        // headed gender but sorts by AGE.
        gameObject.GetComponent<TableController>().Init(Hospital.Instance.m_departments.Count, new string[] {
            "TABLE_PATIENTS_PATIENT", "TABLE_PATIENTS_DIAGNOSIS", "TABLE_PATIENTS_HAZARD", "TABLE_PATIENTS_DEPARTMENT", "TABLE_PATIENTS_DOCTOR",
            "TABLE_PATIENTS_STATE", "TABLE_PATIENTS_GENDER", "TABLE_PATIENTS_OCCUPATION", "TABLE_PATIENTS_INSURANCE", "PERSONAL_INFO_BALANCE",
            "TABLE_PATIENTS_SATISFACTION", "TABLE_PATIENTS_STATUS" }, new[] { 120, 100, 90, 100, 90, 100, 100, 80, 90, 80, 90, 100 },
            new[] {
                TableItemType.BUTTON_PORTRAIT, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL,
                TableItemType.ICON_TEXT_SMALL, TableItemType.TEXT, TableItemType.TEXT, TableItemType.TEXT, TableItemType.TEXT,
                TableItemType.TEXT, TableItemType.STARS, TableItemType.ICON
            },
            new[] {
                TableController.SortingType.NAME, TableController.SortingType.DIAGNOSIS, TableController.SortingType.HAZARD,
                TableController.SortingType.DEPARTMENT, TableController.SortingType.DOCTOR, TableController.SortingType.STATE,
                TableController.SortingType.AGE, TableController.SortingType.OCCUPATION, TableController.SortingType.INSURANCE,
                TableController.SortingType.BALANCE, TableController.SortingType.SATISFACTION, TableController.SortingType.STATUS
            });

        // Fills the table right after the columns exist. From then on Unity calls Update every
        // frame while the object is active.
        Update();

        // Each category button clears the explicit list so that the category applies again. It
        // passes the current category to CheckDefaultSorting and then stores the new category.
        // Nothing is redrawn here: the next Update recounts, moves the highlight and refills the
        // rows.
        m_buttonAll.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_characters = null;
            CheckDefaultSorting(m_category);
            m_category = PatientsTableCategory.DEPARTMENT;
        });

        m_buttonUntreated.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_characters = null;
            CheckDefaultSorting(m_category);
            m_category = PatientsTableCategory.UNTREATED;
        });

        m_buttonHospitalized.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_characters = null;
            CheckDefaultSorting(m_category);
            m_category = PatientsTableCategory.HOSPITALIZED;
        });

        m_buttonClinicPatients.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_characters = null;
            CheckDefaultSorting(m_category);
            m_category = PatientsTableCategory.CLINIC;
        });

        m_buttonBookedMarked.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_characters = null;
            CheckDefaultSorting(m_category);
            m_category = PatientsTableCategory.BOOKMARKED;
        });

        // Registers this component with the controller so row clicks arrive in OnRowSelected.
        gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
    }

    /// <summary>
    /// Resets the table's sorting type to DEFAULT when the given category equals the stored one.
    /// With DEFAULT, SortTableRows matches no case, so rows keep the order in which FillData
    /// collected them.
    /// </summary>
    private void CheckDefaultSorting(PatientsTableCategory category)
    {
        if(m_category == category)
        {
            GetComponent<TableController>().m_sortingType = TableController.SortingType.DEFAULT;
        }
    }

    /// <summary>
    /// Refreshes the table every frame. The source is chosen in this order: explicit list, then
    /// doctor, then category. The count computed here becomes the controller's DataCount and caps
    /// the row count, while FillData gathers the rows separately through the Get methods. A change
    /// to a category's filter therefore belongs in both places, or the count and the rows drift
    /// apart. A category value with no branch here leaves the count at 0.
    /// </summary>
    public void Update()
    {
        int patientsCount = 0;

        if(m_characters != null)
        {
            patientsCount = m_characters.Count;
        }
        else if(m_doctor == null)
        {
            // The All view counts only the active department's patients that are not hidden, which
            // matches the hidden skip FillData applies to this same category. Highlight index 0
            // belongs to the All button.
            if(m_category == PatientsTableCategory.DEPARTMENT)
            {
                SetBackGroundForButton(0);

                Department department = Hospital.Instance.m_activeDepartment.GetEntity();

                foreach (EntityIDPointer<Entity> character in department.m_departmentPersistentData.m_patients)
                {
                    BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
                    if (be.IsHidden() == false)
                    {
                        patientsCount++;
                    }
                }
            }
            else if (m_category == PatientsTableCategory.UNTREATED)
            {
                // Untreated scans every character in the hospital, not just the active department.
                // Characters without a BehaviorPatient are ignored, and
                // SkipDeadHospitalizedPatient leaves out those who died on an earlier day.
                SetBackGroundForButton(1);

                foreach(EntityIDPointer<Entity> character in Hospital.Instance.m_characters)
                {
                    BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
                    HospitalizationComponent hc = character.GetEntity().GetComponent<HospitalizationComponent>();
                    if (be != null && be.m_state.m_untreated == true && SkipDeadHospitalizedPatient(character) == false)
                    {
                        ++patientsCount;
                    }
                }
            }
            else if (m_category == PatientsTableCategory.HOSPITALIZED)
            {
                // Hospitalized needs both a BehaviorPatient and a HospitalizationComponent,
                // IsHospitalized must be true, and hidden patients are skipped. The scan covers
                // the active department only.
                SetBackGroundForButton(2);

                foreach (EntityIDPointer<Entity> character in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
                {
                    BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
                    HospitalizationComponent hc = character.GetEntity().GetComponent<HospitalizationComponent>();
                    if (be != null && hc != null && hc.IsHospitalized() && be.IsHidden() == false)
                    {
                        ++patientsCount;
                    }
                }
            }
            else if (m_category == PatientsTableCategory.CLINIC)
            {
                // Clinic is the other side of the same department scan: patients that are not
                // hidden and whose hospitalization component reports not hospitalized.
                SetBackGroundForButton(3);

                foreach (EntityIDPointer<Entity> character in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
                {
                    BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
                    HospitalizationComponent hc = character.GetEntity().GetComponent<HospitalizationComponent>();
                    if (be != null && hc.IsHospitalized() == false && be.IsHidden() == false)
                    {
                        ++patientsCount;
                    }
                }
            }
            else if (m_category == PatientsTableCategory.BOOKMARKED)
            {
                // Counts bookmarked patients in the active department and excludes both Spawned
                // states, so patients that have only just appeared are not counted yet.
                SetBackGroundForButton(4);

                foreach (EntityIDPointer<Entity> character in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
                {
                    BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
                    if (be != null && be.m_state.m_bookmarked == true &&
                        be.m_state.m_patientState != PatientState.Spawned &&
                        be.m_state.m_patientState != PatientState.SpawnedFromDisabledInsurance)
                    {
                        ++patientsCount;
                    }
                }
            }

            else if (m_category == PatientsTableCategory.BOOKMARKED_ALL_DEPARTMENTS)
            {
                // Counts by running the full query. The list it returns is the shared
                // m_patientsQuery buffer, which FillData refills again in the same frame. No
                // button belongs to this view, so index -1 turns every highlight off.
                patientsCount = GetBookmarkedPatientsAllDepartments().Count;
                SetBackGroundForButton(-1);
            }
        }
        else
        {
            // In doctor mode the count is released plus current patients, for example 3 + 4 = 7
            // rows of data. No button highlight is changed in this mode.
            PatientsOfADoctor patientsOfADoctor = Hospital.Instance.GetPatientsOfADoctor(m_doctor.GetEntity());
            patientsCount = patientsOfADoctor.m_releasedPatients.Count + patientsOfADoctor.m_currentPatients.Count;
        }

        TableController tableController = gameObject.GetComponent<TableController>();
        if (tableController != null)
        {
            // The controller never gets more rows than MaxRowCount. With 35 patients and
            // MaxRowCount 20 the table builds 20 rows while DataCount stays 35. With 5 patients it
            // builds exactly 5 rows.
            int maxRowCountForPatientsTable = Math.Min(patientsCount, tableController.MaxRowCount);

            // Rows are torn down and rebuilt only when the needed number changes, so a stable
            // patient set keeps the same row objects from frame to frame.
            if (maxRowCountForPatientsTable != gameObject.GetComponent<TableController>().RowCount)
            {
                gameObject.GetComponent<TableController>().Destroy();
                gameObject.GetComponent<TableController>().RowCount = maxRowCountForPatientsTable;
                gameObject.GetComponent<TableController>().CreateRows();
            }

            // DataCount holds the full patient count rather than the row count. FillData then maps
            // each data position to a row through GetRowIndexForDataRow.
            tableController.DataCount = patientsCount;

            FillData();
        }
    }

    /// <summary>
    /// Builds a new list on each call, using the same test as the untreated count in Update: every
    /// hospital character with a BehaviorPatient that is flagged untreated and not skipped as dead
    /// on an earlier day.
    /// </summary>
    List<EntityIDPointer<Entity>> GetUntreatedPatients()
    {
        List<EntityIDPointer<Entity>> patients = new List<EntityIDPointer<Entity>>();

        foreach (EntityIDPointer<Entity> character in Hospital.Instance.m_characters)
        {
            BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
            if(be != null && be.m_state.m_untreated == true && SkipDeadHospitalizedPatient(character) == false)
            {
                patients.Add(character);
            }
        }

        return patients;
    }

    /// <summary>
    /// New list of the active department's patients that have both components, are hospitalized and
    /// are not hidden.
    /// </summary>
    List<EntityIDPointer<Entity>> GetHospitalizedPatients()
    {
        List<EntityIDPointer<Entity>> patients = new List<EntityIDPointer<Entity>>();

        foreach (EntityIDPointer<Entity> character in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
        {
            BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
            HospitalizationComponent hc = character.GetEntity().GetComponent<HospitalizationComponent>();
            if(be != null && hc != null && hc.IsHospitalized() == true && be.IsHidden() == false)
            {
                patients.Add(character);
            }
        }

        return patients;
    }

    /// <summary>
    /// New list of the active department's patients that are not hidden and not hospitalized. It
    /// matches the clinic count in Update.
    /// </summary>
    List<EntityIDPointer<Entity>> GetClinicPatients()
    {
        List<EntityIDPointer<Entity>> patients = new List<EntityIDPointer<Entity>>();

        foreach (EntityIDPointer<Entity> character in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
        {
            BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
            HospitalizationComponent hc = character.GetEntity().GetComponent<HospitalizationComponent>();
            if(be != null && hc.IsHospitalized() == false && be.IsHidden() == false)
            {
                patients.Add(character);
            }
        }

        return patients;
    }

    /// <summary>
    /// Shared result buffer for the two bookmarked queries. Each call clears it, refills it and
    /// returns this same instance, so a list a caller obtained earlier changes on the next call.
    /// </summary>
    List<EntityIDPointer<Entity>> m_patientsQuery = new List<EntityIDPointer<Entity>>();

    /// <summary>
    /// Bookmarked patients of the active department, skipping those still in the Spawned state. The
    /// list returned is m_patientsQuery itself.
    /// </summary>
    List<EntityIDPointer<Entity>> GetBookedMarkedPatients()
    {
        m_patientsQuery.Clear();

        foreach (EntityIDPointer<Entity> character in Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients)
        {
            BehaviorPatient be = character.GetEntity().GetComponent<BehaviorPatient>();
            if (be != null && be.m_state.m_bookmarked == true &&
                be.m_state.m_patientState != PatientState.Spawned)
            {
                m_patientsQuery.Add(character);
            }
        }

        return m_patientsQuery;
    }

    /// <summary>
    /// Bookmarked patients from every department in the hospital, skipping both Spawned states,
    /// collected into the shared m_patientsQuery buffer. Each Entity is added to a list of pointers
    /// through a conversion defined by EntityIDPointer.
    /// </summary>
    public List<EntityIDPointer<Entity>> GetBookmarkedPatientsAllDepartments()
    {
        m_patientsQuery.Clear();

        foreach(Department department in Hospital.Instance.m_departments)
        {
            foreach (EntityIDPointer<Entity> character in department.m_departmentPersistentData.m_patients)
            {
                Entity patient = character.GetEntity();
                if (patient.GetComponent<BehaviorPatient>().m_state.m_bookmarked == true &&
                    patient.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.Spawned &&
                    patient.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.SpawnedFromDisabledInsurance)
                {
                    m_patientsQuery.Add(patient);
                }
            }
        }

        return m_patientsQuery;
    }

    /// <summary>
    /// Rebuilds m_charactersToSort from the current source, sorts it and writes every entry that
    /// has a row. Update calls it every frame after the row count has been settled. It returns
    /// early, without drawing, when the explicit list contains a removed patient.
    /// </summary>
    private void FillData()
    {
        TableController tableController = GetComponent<TableController>();

        if(m_characters != null)
        {
            //check for removed entities
            bool containsRemovedCharacter = false;
            // Only a non-null pointer whose entity no longer resolves counts as removed. The loop
            // stops at the first one it finds.
            foreach (EntityIDPointer<Entity> character in m_characters)
            {
                if(character != null && character.GetEntity() == null)
                {
                    containsRemovedCharacter = true;
                    break;
                }
            }

            // The whole explicit list is dropped and this table object is deactivated, so no
            // removed entity reaches DisplayPatient. Unity does not call Update on an inactive
            // object, so nothing is redrawn until the object is enabled again, and the table then
            // falls back to the doctor or the category.
            if(containsRemovedCharacter == true)
            {
                Debug.LogWarning("Cleared patients list with deleted patients from patients table");
                m_characters = null;
                gameObject.SetActive(false);
                return;
            }
        }

        // The list is reused across frames. It is cleared rather than reallocated, and created
        // only on the first call.
        if(m_charactersToSort != null)
            m_charactersToSort.Clear();
        else
            m_charactersToSort = new List<EntityIDPointer<Entity>>();

        // Counts data positions, including those with no on-screen row, so that it stays aligned
        // with indices into the sorted list.
        int characterDisplayedIndex = 0;
        if(m_doctor == null)
        {
            // Uses the explicit list when one is set, otherwise the list for the current category.
            List<EntityIDPointer<Entity>> patientEntities = m_characters != null? m_characters : CheckPatientCategory();

            foreach(EntityIDPointer<Entity> patientEntity in patientEntities)
            {
                Entity patient = patientEntity.GetEntity();
                BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

                // Hidden patients are dropped only in the plain department view. Explicit lists
                // and the other categories keep every entry their source returns, because their
                // own queries already apply their filters.
                if (behaviorPatient.IsHidden() == true && m_characters == null && m_category == PatientsTableCategory.DEPARTMENT)
                {
                    continue;
                }

                m_charactersToSort.Add(patient);
            }
        }
        else
        {
            // Current patients are added before released ones. With DEFAULT sorting they stay in
            // that order; any other sorting type reorders them.
            PatientsOfADoctor patientsOfADoctor = Hospital.Instance.GetPatientsOfADoctor(m_doctor.GetEntity());
            foreach (EntityIDPointer<Entity> patientEntity in patientsOfADoctor.m_currentPatients)
            {
                Entity patient = patientEntity.GetEntity();
                m_charactersToSort.Add(patient);
            }

            foreach (EntityIDPointer<Entity> patientEntity in patientsOfADoctor.m_releasedPatients)
            {
                Entity patient = patientEntity.GetEntity();
                m_charactersToSort.Add(patient);
            }
        }

        if (m_charactersToSort != null)
        {
            // Sorting runs on every fill, that is every frame, so a new sorting type, a new order
            // or changed patient values show up at once.
            SortTableRows();

            for (int patientIndex = 0; patientIndex < m_charactersToSort.Count; patientIndex++)
            {
                Entity patient = m_charactersToSort[patientIndex].GetEntity();
                BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
                // The controller returns -1 when this data position has no row of its own. The
                // position still advances, so later patients map to the correct rows.
                int displayedRowIndex = tableController.GetRowIndexForDataRow(characterDisplayedIndex);
                if (displayedRowIndex == -1)
                {
                    ++characterDisplayedIndex;
                    continue;
                }

                // Rows are reused for different patients from frame to frame, so DisplayPatient
                // overwrites every cell of the row.
                DisplayPatient(tableController, displayedRowIndex, patient, behaviorPatient);

                characterDisplayedIndex++;
            }
        }
    }

    /// <summary>
    /// Maps m_category to the list FillData shows. DEPARTMENT, and any value not listed, falls
    /// through to the active department's patient list, and FillData then removes the hidden
    /// patients from it.
    /// </summary>
    List<EntityIDPointer<Entity>> CheckPatientCategory()
    {
        if(m_category == PatientsTableCategory.UNTREATED)
        {
            return GetUntreatedPatients();
        }
        else if (m_category == PatientsTableCategory.HOSPITALIZED)
        {
            return GetHospitalizedPatients();
        }
        else if (m_category == PatientsTableCategory.CLINIC)
        {
            return GetClinicPatients();
        }
        else if (m_category == PatientsTableCategory.BOOKMARKED)
        {
            return GetBookedMarkedPatients();
        }
        else if (m_category == PatientsTableCategory.BOOKMARKED_ALL_DEPARTMENTS)
        {
            return GetBookmarkedPatientsAllDepartments();
        }

        return Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients;
    }

    /// <summary>
    /// Writes one patient into columns 0 to 11 of a displayed row. The column order follows the
    /// header, width, type and sorting arrays passed to Init in Start. Both the text and the icon
    /// are set in every branch, so nothing is left over from the patient who used the row before.
    /// </summary>
    private void DisplayPatient(TableController tableController, int displayedRowIndex, Entity patient, BehaviorPatient behaviorPatient)
    {
        //Name
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Text>().text = patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(patient).GetTexture();

        //Diagnosis
        tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : StringTable.GetInstance().GetLocalizedText(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);

        // An undiagnosed patient gets the none icon tinted white. A diagnosed one uses the
        // condition's custom big icon when it has one, and otherwise its icon index.
        if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
        {
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().color = Color.white;
        }
        else if(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.CustomIconBigAssetRef != null)
        {
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.CustomIconBigAssetRef.XmlID);
        }
        else
        {
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.IconIndex);
        }

        // The tint is applied only to diagnosed conditions and comes from the main symptom's color
        // through GetColor.
        if(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
        {
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().color = GetColor(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
        }

        //Hazard
        tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(Symptom.sm_hazardLocalizationIDs[(int)behaviorPatient.GetWorstKnownHazard()]);
        // The text always shows the worst known hazard. Code blue replaces only the icon, with a
        // fixed icon id; otherwise the icon id is a base id plus the hazard's enum value.
        if (behaviorPatient.m_state.m_codeBlue == true)
        {
            tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(2506);
        }
        else
        {
            tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(166 + (int)behaviorPatient.GetWorstKnownHazard());
        }

        //Department
        tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.m_state.m_department == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : StringTable.GetInstance().GetLocalizedText(behaviorPatient.GetDepartment().m_departmentPersistentData.m_departmentType.Entry);
        // The none icon is shown when there is no department or the department type is the
        // "DPT_DEFAULT" entry, although the text column still shows that default type's name.
        // Otherwise the type's custom light-background icon is used if set, and if not, an offset
        // from its IconID.
        if (behaviorPatient.m_state.m_department == null || behaviorPatient.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
        {
            tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
        }
        else if (behaviorPatient.GetDepartment().GetDepartmentType().CustomIcon_2_LightBackgroundAssetRef != null)
        {
            tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.GetDepartment().GetDepartmentType().CustomIcon_2_LightBackgroundAssetRef.XmlID);
        }
        else
        {
            tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.GetDepartment().GetDepartmentType().IconID + 2);
        }

        //Doctor
        if (behaviorPatient.m_state.m_doctor.GetEntity() != null)
        {
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(130);
        }
        else
        {
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
        }
        //State
        tableController.GetItem(displayedRowIndex, 5).m_gameObject.GetComponentInChildren<Text>().text = behaviorPatient.GetStateDescription();
        //Gender
        tableController.GetItem(displayedRowIndex, 6).m_gameObject.GetComponentInChildren<Text>().text = patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage();
        //Occupation
        tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry);
        //Insurance
        tableController.GetItem(displayedRowIndex, 8).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.NameLocID);
        //Balance
        tableController.GetItem(displayedRowIndex, 9).m_gameObject.GetComponentInChildren<Text>().text = "$" + behaviorPatient.GetInsurancePayment();
        //Satisfaction
        tableController.GetItem(displayedRowIndex, 10).m_gameObject.GetComponentInChildren<GaugeIconsController>().SetValues(patient.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);

        // Status icon, checked in this order: ambulance states first, then finished patients with
        // the checked icon, then one of two icon ids depending on whether the patient is
        // hospitalized.
        if (behaviorPatient.m_state.m_patientState == PatientState.ReservingAmbulance || behaviorPatient.m_state.m_patientState == PatientState.WaitingForAmbulance)
        {
            tableController.GetItem(displayedRowIndex, 11).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(310);
        }
        else if(IsPatientFinished(patient))
        {
            tableController.GetItem(displayedRowIndex, 11).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_CHECKED);
        }
        else
        {
            tableController.GetItem(displayedRowIndex, 11).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon((patient.GetComponent<HospitalizationComponent>().IsHospitalized()) ? 148 : 151);
        }
    }

    /// <summary>
    /// Switches to doctor mode. It clears the explicit list and sets the category back to
    /// DEPARTMENT, so this filter is the one that applies on the next Update.
    /// </summary>
    public void SetFilter(Entity doctor)
    {
        m_doctor = (EntityIDPointer<Entity>)doctor;
        m_characters = null;
        m_category = PatientsTableCategory.DEPARTMENT;
    }

    /// <summary>
    /// Switches to an explicit list and clears the doctor. The caller's List is kept by reference,
    /// so later changes the caller makes to it show up in the table, and FillData checks it every
    /// frame for removed entities.
    /// </summary>
    public void SetFilter(List<EntityIDPointer<Entity>> characters)
    {
        m_doctor = null;
        m_characters = characters;
        m_category = PatientsTableCategory.DEPARTMENT;
    }

    /// <summary>
    /// Returns to the unfiltered department view with no doctor and no explicit list.
    /// </summary>
    public void ResetFilter()
    {
        m_doctor = null;
        m_characters = null;
        m_category = PatientsTableCategory.DEPARTMENT;
    }

    /// <summary>
    /// Clears the doctor and the list and selects the hospital-wide untreated view. Unlike the
    /// Untreated button, it does not touch the sorting type.
    /// </summary>
    public void SetUntreatedPatientCategory()
    {
        m_doctor = null;
        m_characters = null;
        m_category = PatientsTableCategory.UNTREATED;
    }

    /// <summary>
    /// Clears the doctor and the list and selects the bookmarked view across all departments, a
    /// view no category button reaches.
    /// </summary>
    public void SetBookmarkeAllDepartmentsCategory()
    {
        m_doctor = null;
        m_characters = null;
        m_category = PatientsTableCategory.BOOKMARKED_ALL_DEPARTMENTS;
    }

    #region TableSelectionListener interface implementation
    /// <summary>
    /// indexToSelect is a position in m_charactersToSort, which is the sorted data order and not
    /// the on-screen row. For example, index 2 opens the third patient after sorting. An index at
    /// or beyond the list's length opens nothing. The counter always equals i.
    /// </summary>
    public void OnRowSelected(int indexToSelect)
    {
        int counter = 0;

        if(m_charactersToSort != null)
        {
            for (int i = 0; i < m_charactersToSort.Count; i++)
            {
                if (counter == indexToSelect)
                {
                    Entity character = m_charactersToSort[i].GetEntity();

                    // The character is assigned before the panel is activated, so the panel opens
                    // on the new patient. It is then brought in front of other draggable panels.
                    m_characterPanelController.GetComponent<CharacterPanelController>().Character = character;
                    m_characterPanelController.SetActive(true);
                    m_characterPanelController.GetComponent<DraggablePanelController>().MoveToFront();
                }

                ++counter;
            }
        }
    }
    #endregion

    /// <summary>
    /// Dispatches on the controller's sorting type. DEFAULT, and any type without a case, leaves
    /// m_charactersToSort in the order in which it was collected.
    /// </summary>
    private void SortTableRows()
    {
        switch (GetComponent<TableController>().m_sortingType)
        {
            case TableController.SortingType.NAME: SortNames(); break;
            case TableController.SortingType.DIAGNOSIS: SortDiagnoses(); break;
            case TableController.SortingType.HAZARD: SortHazard(); break;
            case TableController.SortingType.DEPARTMENT: SortDepartment(); break;
            case TableController.SortingType.DOCTOR: SortDoctors(); break;
            case TableController.SortingType.STATE: SortState(); break;
            case TableController.SortingType.AGE: SortAge(); break;
            case TableController.SortingType.OCCUPATION: SortOccupation(); break;
            case TableController.SortingType.INSURANCE: SortInsurance(); break;
            case TableController.SortingType.BALANCE: SortBalance(); break;
            case TableController.SortingType.SATISFACTION: SortSatisfaction(); break;
            case TableController.SortingType.STATUS: SortStatus(); break;
        }
    }

    /// <summary>
    /// Compares localized entity names with the culture-sensitive string.Compare. Every descending
    /// branch in these sorters swaps the two arguments rather than negating the result. List.Sort
    /// is not stable, so patients with equal keys may swap places between frames.
    /// </summary>
    private void SortNames()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2)
                => { return string.Compare(StringTable.GetInstance().GetLocalizedText(character1.GetEntity().Name), StringTable.GetInstance().GetLocalizedText(character2.GetEntity().Name)); });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2)
                => { return string.Compare(StringTable.GetInstance().GetLocalizedText(character2.GetEntity().Name), StringTable.GetInstance().GetLocalizedText(character1.GetEntity().Name)); });
                break;
        }
    }

    /// <summary>
    /// An undiagnosed patient compares as an empty string, and an empty string orders before any
    /// name. Undiagnosed patients therefore come first in ascending order and last in descending
    /// order.
    /// </summary>
    private void SortDiagnoses()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2)
                => { string value1 = character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
                    string value2 = character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
                    return string.Compare(value1, value2);
                });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2)
                => { string value1 = character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
                    string value2 = character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
                    return string.Compare(value2, value1);
                });
                break;
        }
    }

    /// <summary>
    /// Code blue outranks every hazard level. In ascending order a code-blue patient sorts after
    /// everyone else, and in descending order before everyone else. Among patients of equal
    /// code-blue status, the worst known hazard enum values are compared.
    /// </summary>
    private void SortHazard()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            {
                if (character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_codeBlue == true && character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_codeBlue == false)
                    return 1;
                if (character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_codeBlue == true && character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_codeBlue == false)
                    return -1;
                return character1.GetEntity().GetComponent<BehaviorPatient>().GetWorstKnownHazard().CompareTo(character2.GetEntity().GetComponent<BehaviorPatient>().GetWorstKnownHazard());
            });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            {
                if (character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_codeBlue == true && character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_codeBlue == false)
                    return -1;
                if (character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_codeBlue == true && character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_codeBlue == false)
                    return 1;
                return character2.GetEntity().GetComponent<BehaviorPatient>().GetWorstKnownHazard().CompareTo(character1.GetEntity().GetComponent<BehaviorPatient>().GetWorstKnownHazard());
            });
                break;
        }
    }

    /// <summary>
    /// Sorts by the localized department type name. A patient without a department compares as an
    /// empty string, so such patients lead ascending order.
    /// </summary>
    private void SortDepartment()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING:
                m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            {
                string value1 = character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry);
                string value2 = character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry);
                return string.Compare(value1, value2);
            });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            {
                string value1 = character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry);
                string value2 = character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry);
                return string.Compare(value2, value1);
            });
                break;
        }
    }

    /// <summary>
    /// A missing doctor pointer, or one that no longer resolves, compares as an empty string.
    /// Otherwise the doctor entity's localized name is used.
    /// </summary>
    private void SortDoctors()
    {
        switch (GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING:
                m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            {
                string value1 = character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor == null || character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().Name);
                string value2 = character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor == null || character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().Name);
                return string.Compare(value1, value2);
            });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            {
                string value1 = character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor == null || character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().Name);
                string value2 = character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor == null || character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().Name);
                return string.Compare(value2, value1);
            });
                break;
        }
    }

    /// <summary>
    /// Compares the same state description text that column 5 shows, so the sort is alphabetical
    /// rather than by the order of the states.
    /// </summary>
    private void SortState()
    {
        switch (GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return string.Compare(character1.GetEntity().GetComponent<BehaviorPatient>().GetStateDescription(), character2.GetEntity().GetComponent<BehaviorPatient>().GetStateDescription()); });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return string.Compare(character2.GetEntity().GetComponent<BehaviorPatient>().GetStateDescription(), character1.GetEntity().GetComponent<BehaviorPatient>().GetStateDescription()); });
                break;
        }
    }

    /// <summary>
    /// Three-way comparison of ages: ages 30 and 45 give -1, 45 and 30 give 1, and equal ages give
    /// 0. The descending branch swaps the roles of the two patients.
    /// </summary>
    private void SortAge()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age ? 1 : character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age ? -1 : 0; });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age ? 1 : character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age ? -1 : 0; });
                break;
        }
    }

    /// <summary>
    /// Sorts alphabetically by the localized occupation entry, the same text column 7 shows.
    /// </summary>
    private void SortOccupation()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return string.Compare(StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry), StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry)); });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return string.Compare(StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry), StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry)); });
                break;
        }
    }

    /// <summary>
    /// Sorts by the localized insurance company name taken from NameLocID, matching column 8.
    /// </summary>
    private void SortInsurance()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return string.Compare(StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.NameLocID), StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.NameLocID)); });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            { return string.Compare(StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.NameLocID), StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.NameLocID)); });
                break;
        }
    }

    /// <summary>
    /// Three-way comparison of GetInsurancePayment, the value shown after the "$" in column 9. For
    /// example, payments of 200 and 150 give 1 in ascending order.
    /// </summary>
    private void SortBalance()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return character1.GetEntity().GetComponent<BehaviorPatient>().GetInsurancePayment() > character2.GetEntity().GetComponent<BehaviorPatient>().GetInsurancePayment() ? 1 : character2.GetEntity().GetComponent<BehaviorPatient>().GetInsurancePayment() > character1.GetEntity().GetComponent<BehaviorPatient>().GetInsurancePayment() ? -1 : 0; });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return character2.GetEntity().GetComponent<BehaviorPatient>().GetInsurancePayment() > character1.GetEntity().GetComponent<BehaviorPatient>().GetInsurancePayment() ? 1 : character1.GetEntity().GetComponent<BehaviorPatient>().GetInsurancePayment() > character2.GetEntity().GetComponent<BehaviorPatient>().GetInsurancePayment() ? -1 : 0; });
                break;
        }
    }

    /// <summary>
    /// Compares MoodComponent.m_totalSatisfaction with the same three-way pattern used for age and
    /// balance.
    /// </summary>
    private void SortSatisfaction()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return character1.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction > character2.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction ? 1 : character2.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction > character1.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction ? -1 : 0; });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
                { return character2.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction > character1.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction ? 1 : character1.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction > character2.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction ? -1 : 0; });
                break;
        }
    }

    /// <summary>
    /// Finished patients lead ascending order and trail descending order. Among patients on the
    /// same side of that test, the IsHospitalized results are compared with bool.CompareTo, where
    /// false orders before true, so clinic patients precede hospitalized ones in ascending order.
    /// </summary>
    private void SortStatus()
    {
        switch(GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            {
                if (IsPatientFinished(character1.GetEntity()) == true && IsPatientFinished(character2.GetEntity()) == false)
                    return -1;
                if (IsPatientFinished(character2.GetEntity()) == true && IsPatientFinished(character1.GetEntity()) == false)
                    return 1;
                return character1.GetEntity().GetComponent<BehaviorPatient>().GetComponent<HospitalizationComponent>().IsHospitalized().CompareTo(character2.GetEntity().GetComponent<BehaviorPatient>().GetComponent<HospitalizationComponent>().IsHospitalized());
            });
                break;
            case TableController.SortingOrder.DESCENDING: m_charactersToSort.Sort((EntityIDPointer<Entity> character1, EntityIDPointer<Entity> character2) =>
            {
                if (IsPatientFinished(character1.GetEntity()) == true && IsPatientFinished(character2.GetEntity()) == false)
                    return 1;
                if (IsPatientFinished(character2.GetEntity()) == true && IsPatientFinished(character1.GetEntity()) == false)
                    return -1;
                return character2.GetEntity().GetComponent<BehaviorPatient>().GetComponent<HospitalizationComponent>().IsHospitalized().CompareTo(character1.GetEntity().GetComponent<BehaviorPatient>().GetComponent<HospitalizationComponent>().IsHospitalized());
            });
                break;
        }
    }

    /// <summary>
    /// By operator precedence the test reads A || (B &amp;&amp; C &amp;&amp; D). A patient from a
    /// level is finished once HasBeenCorrectlyTreated is true, whatever its state. Any other
    /// patient is finished only when HasBeenTreated is true and the state is Leaving or Left. So a
    /// non-level patient who has been treated but is still waiting is not finished.
    /// </summary>
    private bool IsPatientFinished(Entity patient)
    {
        if ((patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel && patient.GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated())
             || !patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel && patient.GetComponent<BehaviorPatient>().HasBeenTreated()
                && (patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Leaving || patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Public helper that tints a diagnosis icon with the color of that condition's main symptom.
    /// </summary>
    public Color GetColor(GameDBMedicalCondition possibleDiagnosis)
    {
        return Symptom.GetSymptomColor(possibleDiagnosis.GetMainSymptom());
    }

    /// <summary>
    /// Activates only the background at index and deactivates the rest. Any index outside 0 to
    /// Length-1, such as the -1 used for the all-departments view, turns every highlight off.
    /// </summary>
    public void SetBackGroundForButton(int index)
    {
        for(int i = 0; i < m_buttonBackgrounds.Length; i++)
        {
            m_buttonBackgrounds[i].SetActive((i == index));
        }
    }

    /// <summary>
    /// Returns true only for a patient whose hospitalization component is marked dead on a day
    /// other than today. A patient who died on day 12 is still listed on day 12 and skipped from
    /// day 13 on. Patients without the component are never skipped.
    /// </summary>
    bool SkipDeadHospitalizedPatient(EntityIDPointer<Entity> character)
    {
        HospitalizationComponent hc = character.GetEntity().GetComponent<HospitalizationComponent>();
        if(hc != null && hc.m_state.m_dead == true && hc.m_state.m_dayDead != DayTime.Instance.GetDay())
        {
            return true;
        }

        return false;
    }
}
