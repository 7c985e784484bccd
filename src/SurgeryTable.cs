/*
 * Lists the active department's patients who are waiting for surgery in an eight-column table, and
 * lets the player raise or cancel a patient's surgery priority or open the patient's detail panel.
 * Start adds and configures a TableController on the same GameObject. After that, Update runs
 * every frame: it rebuilds m_surgeryPatients from the ICU and the active department, recreates the
 * rows when the visible count changes, and refills the visible rows. The row and button callbacks
 * turn a visible row index into a list index using the controller's scroll position. They write
 * priorities into the patient's HospitalizationComponent, so the new order shows on the next
 * Update.
 */
using System.Collections.Generic;
using UnityEngine;
using Solrelix;
using UnityEngine.Events;
using System;

/// <summary>
/// Registered as the table's selection listener in Start, so the TableController calls
/// OnRowSelected when a row is clicked.
/// </summary>
public class SurgeryTable : MonoBehaviour, TableSelectionListener {
    
    Department m_currentDepartment = null;
    /// <summary>
    /// Sorted surgery queue, rebuilt every frame by GetSurgeryPatients; FillData sets it to null
    /// when it holds a deleted patient, and the click handlers index into it.
    /// </summary>
    public List<GLib.EntityIDPointer<GLib.Entity>> m_surgeryPatients = new List<GLib.EntityIDPointer<GLib.Entity>>();
    
    /// <summary>
    /// Must carry CharacterPanelController and DraggablePanelController components, because
    /// OnRowSelected fetches both from it.
    /// </summary>
    public GameObject m_characterPanelController;
    
    
    // Use this for initialization
    public void Start () {
        
        // Puts the active department's localized name into the heading; Update repeats this so the
        // heading follows a department switch.
        gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_SURGERY_HEADING", new string[] { StringTable.GetInstance().GetLocalizedText(Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_departmentType.Entry) });
        
        this.gameObject.AddComponent(typeof(TableController));
        // The header, width, item-type and sorting arrays are parallel, one entry per column.
        // Column 6 holds the priority button and column 7 the cancel button, and Update and
        // DisplayPatient address them by those indices, so reordering columns here means changing
        // those indices too.
        this.gameObject.GetComponent<TableController>().Init(Hospital.Instance.m_departments.Count, new string[] { "TABLE_PATIENTS_PATIENT", "TABLE_SURGERY_ORDER",  "TABLE_SURGERY_SURGERY",  "TABLE_PATIENTS_DEPARTMENT", "TABLE_PATIENTS_DIAGNOSIS", "TABLE_PATIENTS_HAZARD", "TABLE_SURGERY_PRIORITY", "TABLE_SURGERY_CANCEL_PRIORITY" }, new int[] { 110, 70, 145, 110, 130, 80, 90, 100 }, new TableItemType[] { TableItemType.BUTTON_PORTRAIT, TableItemType.TEXT, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_BUTTON, TableItemType.ICON_BUTTON }, new TableController.SortingType[] { TableController.SortingType.NONE, TableController.SortingType.NONE, TableController.SortingType.NONE, TableController.SortingType.NONE, TableController.SortingType.NONE,  TableController.SortingType.NONE ,  TableController.SortingType.NONE ,  TableController.SortingType.NONE}, 15);
        // Called directly so the table has rows and data before the first frame's Update.
        Update();
        
        this.gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
        
    }
    
    // Update is called once per frame
    public void Update () {
        
        gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_SURGERY_HEADING", new string[] { StringTable.GetInstance().GetLocalizedText(Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_departmentType.Entry) });
        GetSurgeryPatients();
        
        int patientCount = m_surgeryPatients.Count;
        
        TableController tableController = this.gameObject.GetComponent<TableController>();
        if (tableController != null)
        {
            
            // Only up to MaxRowCount rows exist; for example, 20 patients with a MaxRowCount of 15
            // give 15 rows, and DataCount below covers the rest.
            int maxPossiblePatients = Math.Min(patientCount, tableController.MaxRowCount);
            
            // Rows are destroyed and recreated only when the visible count changes, so the row
            // objects and their button delegates persist between frames.
            if(maxPossiblePatients != this.gameObject.GetComponent<TableController>().RowCount)
            {
                this.gameObject.GetComponent<TableController>().Destroy();
                
                this.gameObject.GetComponent<TableController>().RowCount = maxPossiblePatients;
                    
                this.gameObject.GetComponent<TableController>().CreateRows();
                
                for (int displayedRowIndex = 0; displayedRowIndex < maxPossiblePatients; displayedRowIndex++)
                {       
                    // The for variable is shared by all iterations, so each lambda needs its own
                    // copy; without it every button would receive the loop's final value.
                    int indexForCallback = displayedRowIndex;
                    // The delegate receives a visible row index, and OnPrioritySelected adds the
                    // scroll position to it.
                    tableController.GetItem(displayedRowIndex, 6).m_gameObject.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(()=>{OnPrioritySelected(indexForCallback);
                    });
                    
                    tableController.GetItem(displayedRowIndex, 6).m_gameObject.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SURGERY_PRIORITY",false);
                
                    tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(()=>{OnPriorityCancelled(indexForCallback);
                    });
                    
                    tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SURGERY_PRIORITY_CANCEL",false);
                }
            }
            
            // DataCount is the full patient count, not the number of rows, so the controller can
            // map scrolled data rows onto the fixed rows.
            tableController.DataCount = patientCount;
            FillData();
        }
    }
    
    void GetSurgeryPatients()
    {
        // FillData sets the list to null when it finds a deleted patient, so it is recreated here.
        if (m_surgeryPatients == null)
        {
            m_surgeryPatients = new List<GLib.EntityIDPointer<GLib.Entity>>();
        }
        m_surgeryPatients.Clear();
        
        // Patients who sit in the ICU but belong to the active department are also listed.
        Department icu = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
        
        GameDBDepartment myDepartmentType = Hospital.Instance.GetActiveDepartment().GetDepartmentType();
        
        // When the active department is the ICU, both entries are the same department; the
        // Contains check below keeps each patient from being added twice.
        Department[] departments = new Department[] { icu, Hospital.Instance.GetActiveDepartment() };
        
        foreach(Department currentDepartment in departments)
        {
            // GetDepartmentOfType returns null when the hospital has no ICU, so that entry is
            // skipped.
            if (currentDepartment == null)
            {
                continue;
            }
            foreach (GLib.EntityIDPointer<GLib.Entity> patientPointer in currentDepartment.m_departmentPersistentData.m_patients)
            {
                GLib.Entity patientEntity = patientPointer.GetEntity();
                // Patients who have left or were sent away stay in the department's list but are
                // not shown.
                if(patientEntity.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left || patientEntity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
                {
                    continue;
                }
                
                MedicalCondition medicalCondition = patientEntity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition; 
                ProcedureComponent procedureComponent = patientEntity.GetComponent<ProcedureComponent>();
                
                // A patient belongs here when the confirmed diagnosis is of the active
                // department's type. Without a confirmed diagnosis, the patient also qualifies
                // when exactly one possible diagnosis remains and it is of that type.
                if ((medicalCondition.m_diagnosedMedicalCondition != null && medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry == myDepartmentType) || 
                (medicalCondition.m_possibleDiagnoses.Count == 1 && medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry == myDepartmentType))
                {
                    if (procedureComponent.IsWaitingForSurgery() && !m_surgeryPatients.Contains(patientEntity))
                    {
                        m_surgeryPatients.Add(patientEntity);
                    }
                }
            }
        }
        
        // Records each patient's position in the gathered order, which the sort uses as its final
        // tie-breaker.
        int i = 0;
        foreach(GLib.EntityIDPointer<GLib.Entity> patientPointer in m_surgeryPatients)
        {
            patientPointer.GetEntity().GetComponent<BehaviorPatient>().m_indexInSurgeries = i;
            i++;
        }
        
        // Orders by forced priority, highest first, then puts patients with a planned critical
        // surgery first, then keeps the gathered order. For example, forced priorities A=0, B=2,
        // C=1 sort to B, C, A.
        m_surgeryPatients.Sort(
        delegate (GLib.EntityIDPointer<GLib.Entity> patientPointer1, GLib.EntityIDPointer<GLib.Entity> patientPointer2)
        {
            if (patientPointer1.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority != patientPointer2.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority)
            {
                //descending
                return -patientPointer1.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority.CompareTo(patientPointer2.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority);
            }
            else
            {
                if(patientPointer1.GetEntity().GetComponent<BehaviorPatient>().HasCriticalSurgeryPlanned() && !patientPointer2.GetEntity().GetComponent<BehaviorPatient>().HasCriticalSurgeryPlanned())
                {
                    return -1;
                }
                
                if(!patientPointer1.GetEntity().GetComponent<BehaviorPatient>().HasCriticalSurgeryPlanned() && patientPointer2.GetEntity().GetComponent<BehaviorPatient>().HasCriticalSurgeryPlanned())
                {
                    return 1;
                }
                
                // List.Sort is not stable, so comparing the recorded indices keeps the gathered
                // order among patients who are otherwise equal.
                if (patientPointer1.GetEntity().GetComponent<Behavior>().m_indexInSurgeries == patientPointer2.GetEntity().GetComponent<Behavior>().m_indexInSurgeries)
                {
                    return 0;
                }
                else if (patientPointer1.GetEntity().GetComponent<Behavior>().m_indexInSurgeries > patientPointer2.GetEntity().GetComponent<Behavior>().m_indexInSurgeries)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
        });
    }
    
    void FillData()
    {
        // FillData depends on Update having already set the row count and DataCount for this
        // frame.
        TableController tableController = GetComponent<TableController>();
        
        // Double Check for nulled patients to prevent crash while index by key collections are being modified
        if (m_surgeryPatients != null)
        {
            // Found by scanning the whole list before any row is written, so a deleted patient
            // never reaches DisplayPatient.
            bool patientRemoved = false;
            foreach (GLib.EntityIDPointer<GLib.Entity> surgeryPatientPointer in m_surgeryPatients)
            {
                if (surgeryPatientPointer != null && surgeryPatientPointer.GetEntity() == null)
                {
                    patientRemoved = true;
                    break;
                }
            }

            if (patientRemoved)
            {
                UnityEngine.Debug.LogWarning("Cleared patients list with deleted patients from surgery table");
                // The table is hidden instead of drawn with a broken entry. The list is rebuilt by
                // GetSurgeryPatients on the next Update once the object is active again.
                m_surgeryPatients = null;
                gameObject.SetActive(false);
                return;
            }
        }

        int displayedRowIndex = 0;
        if (m_surgeryPatients != null)
        {
            int highestForcedSurgeryPriority = Hospital.Instance.GetActiveDepartment().GetHighestForcedSurgeryPriority();
            for (int i = 0; i < m_surgeryPatients.Count; ++i)
            {
                GLib.Entity patient = m_surgeryPatients[i].GetEntity();
                BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
                
                // Returns -1 when this data row is scrolled outside the visible rows, and the
                // patient is skipped.
                int rowIndex = tableController.GetRowIndexForDataRow(displayedRowIndex);
                if(rowIndex == -1)
                {
                    displayedRowIndex++;
                    continue;
                }
                
                // The data row index advances together with i, so i is the patient's queue
                // position, shown one-based as the order.
                DisplayPatient(tableController, rowIndex, i, patient, behaviorPatient, highestForcedSurgeryPriority);
                displayedRowIndex++;
            }
        }
    }
    
    void DisplayPatient(TableController tableController, int displayedRowIndex, int order, GLib.Entity patient, BehaviorPatient behaviorPatient, int highestForcedSurgeryPriority)
    {
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<UnityEngine.UI.RawImage>().texture = PortraitManager.Instance.GetSlot(patient).GetTexture();

        // Order column: a zero-based position of 0 is shown as "1".
        tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = (order+1).ToString();
        
        // The surgery shown is the first planned treatment in the patient's procedure queue.
        GameDBTreatment treatment = patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry;
        
        tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = StringTable.GetInstance().GetLocalizedText(treatment);
        
        // A custom big icon asset is used when the treatment has one; otherwise the icon comes
        // from the treatment's icon index.
        if(treatment.CustomIconBigAssetRef != null)
        {
            tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(treatment.CustomIconBigAssetRef.XmlID);
        }
        else
        {
            tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(treatment.IconIndex);
        }
         
        tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;

        // Without a department the text falls back to the "none" string. The icon below also uses
        // the "none" icon when the patient is in the default department.
        tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = behaviorPatient.m_state.m_department == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : StringTable.GetInstance().GetLocalizedText(behaviorPatient.GetDepartment().m_departmentPersistentData.m_departmentType.Entry);
        if (behaviorPatient.m_state.m_department == null || behaviorPatient.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
        {
            tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
        }
        else
        {
            // A custom light-background icon is used when the department type has one; otherwise
            // the icon is found by an offset from the type's icon ID.
            if(behaviorPatient.GetDepartment().GetDepartmentType().CustomIcon_2_LightBackgroundAssetRef != null)
            {
                tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.GetDepartment().GetDepartmentType().CustomIcon_2_LightBackgroundAssetRef.XmlID);
            }
            else
            {
                tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.GetDepartment().GetDepartmentType().IconID + 2);
            }
        }

        tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : StringTable.GetInstance().GetLocalizedText(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
        // An undiagnosed patient gets the "none" icon, tinted white.
        if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
        {
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().color = Color.white;
        }
        else
        {
            if(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.CustomIconBigAssetRef != null)
            {
                tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.CustomIconBigAssetRef.XmlID);
            }
            else
            {
                tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.IconIndex);
            }
        }
        // Diagnosed patients get the icon tinted with the colour of the condition's main symptom,
        // through GetColor.
        if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
        {
            tableController.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().color = GetColor(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
        }
        
        // The worst known hazard is cast to an int and used as an index into the hazard
        // localization table.
        tableController.GetItem(displayedRowIndex, 5).m_gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = StringTable.GetInstance().GetLocalizedText(Symptom.sm_hazardLocalizationIDs[(int)behaviorPatient.GetWorstKnownHazard()]);
        
        // A code-blue patient shows a fixed icon instead of the hazard icon chosen by the hazard
        // value.
        if(behaviorPatient.m_state.m_codeBlue)
        {
            tableController.GetItem(displayedRowIndex, 5).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(2506);
        }
        else
        {
            tableController.GetItem(displayedRowIndex, 5).m_gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = IconManager.Instance.GetIcon(166 + (int)behaviorPatient.GetWorstKnownHazard());
        }

        // The priority button's icon depends on whether the patient already has a forced priority
        // above zero.
        tableController.GetItem(displayedRowIndex, 6).m_gameObject.GetComponentInChildren<IconButtonController>().SetIcon(patient.GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority > 0 ? 2520 : 305);
        tableController.GetItem(displayedRowIndex, 6).m_gameObject.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SURGERY_PRIORITY", false);

        tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<IconButtonController>().SetIcon(2518);
        tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<IconButtonController>().SetInactiveIcon(2519);
        // The cancel button is inactive when the forced priority is zero, because there is nothing
        // to cancel.
        tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<IconButtonController>().SetInactive(patient.GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority == 0, false);

        tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SURGERY_CANCEL_PRIORITY", false);
    }
    
    /// <summary>
    /// indexToSelect is the visible row, so m_position (the scroll offset) is added to it. For
    /// example, row 2 at offset 10 opens the patient at list index 12. An index past the end of the
    /// list matches nothing, and nothing happens.
    /// </summary>
    public void OnRowSelected(int indexToSelect)
    {
        if (m_surgeryPatients != null)
        {
            int i = 0;
            for (int j = 0; j < m_surgeryPatients.Count; j++)
            {
                if (i == indexToSelect + GetComponent<TableController>().m_position)
                {
                    GLib.Entity entity = m_surgeryPatients[j].GetEntity();
                    
                    // Sets the patient before activating the panel, then brings the panel in front
                    // of the other draggable panels.
                    m_characterPanelController.GetComponent<CharacterPanelController>().Character = entity;
                    m_characterPanelController.SetActive(true);
                    
                    m_characterPanelController.GetComponent<DraggablePanelController>().MoveToFront();
					
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
                }
                i++;
            }
        }
        
    }
    
    /// <summary>
    /// Uses the same row-to-list mapping as OnRowSelected. It only writes the priority; the
    /// reordering appears when the next Update sorts the list again.
    /// </summary>
    public void OnPrioritySelected(int indexToSelect)
    {
        if (m_surgeryPatients != null)
        {
            int i = 0;
            for (int j = 0; j < m_surgeryPatients.Count; j++)
            {
                if (i == indexToSelect + GetComponent<TableController>().m_position)
                {
                    GLib.Entity entity = m_surgeryPatients[j].GetEntity();
                    // One above the department's current highest priority puts this patient at the
                    // top. For example, a highest priority of 3 gives 4.
                    entity.GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority = Hospital.Instance.GetActiveDepartment().GetHighestForcedSurgeryPriority() + 1;
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
                }
                i++;
            }
        }
        
    }
    
    /// <summary>
    /// Same row-to-list mapping as OnRowSelected.
    /// </summary>
    public void OnPriorityCancelled(int indexToSelect)
    {
        if (m_surgeryPatients != null)
        {
            int i = 0;
            for (int j = 0; j < m_surgeryPatients.Count; j++)
            {
                if (i == indexToSelect + GetComponent<TableController>().m_position)
                {
                    GLib.Entity entity = m_surgeryPatients[j].GetEntity();
                    // Zero means no forced priority, so the patient falls back to ordering by
                    // critical surgery and gathered order, and the cancel button becomes inactive
                    // on the next refresh.
                    entity.GetComponent<HospitalizationComponent>().m_state.m_forcedSurgeryPriority = 0;
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
                }
                i++;
            }
        }
        
    }
    
    /// <summary>
    /// Tints a diagnosis icon with the colour of the condition's main symptom.
    /// </summary>
    public Color GetColor(GameDBMedicalCondition possibleDiagnosis)
    {
        return Symptom.GetSymptomColor(possibleDiagnosis.GetMainSymptom());
    }
    
    
}
