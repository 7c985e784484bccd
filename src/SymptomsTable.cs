/*
 * Shows a patient's symptoms in a six-column table. On the first Start it sets the heading, adds a
 * TableController, sets up its columns and fills the table. After that, each Update sizes the
 * controller's rows to the number of uncovered symptoms, capped at the controller's maximum, and
 * refills them. Filling copies the medical condition's symptom list into m_symptomsToSort, orders
 * that copy by the controller's current sort column and direction, and writes the six cells for
 * each visible symptom. The helper methods map a symptom's state or discomfort level to the
 * localization IDs and icon indices those cells use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

/// <summary>
/// Registered as the controller's selection listener at the end of Start, but OnRowSelected does
/// nothing with the selection.
/// </summary>
public class SymptomsTable : MonoBehaviour, TableSelectionListener
{
    /// <summary>
    /// Patient whose BehaviorPatient medical condition is displayed; while it is null, Update
    /// changes nothing in the table.
    /// </summary>
    public Entity m_patient;
    /// <summary>
    /// Reused buffer: FillData clears it, refills it from the condition's symptom list and sorts it
    /// in place, so sorting here does not reorder the condition's own list.
    /// </summary>
    public List<Symptom> m_symptomsToSort;

    /// <summary>
    /// Guards the one-time setup. It is set before Start calls Update, so Update does not call
    /// Start again.
    /// </summary>
    private bool m_initialized;

    public void Start()
    {
        if (m_initialized)
        {
            return;
        }
        
        gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_SYMPTOMS_HEADING");
        
        gameObject.AddComponent<TableController>();
        // The arrays line up by column: entry k of the keys, widths, item types and sorting types
        // all describe column k. FillData writes column k through GetItem(row, k), so columns 2
        // and 3 must stay ICON_LIST for the TableItemIconList casts there.
        gameObject.GetComponent<TableController>().Init(0,
            new []{"TABLE_SYMPTOMS_SYMPTOMS", "TABLE_SYMPTOMS_HAZARD", "TABLE_SYMPTOMS_EXAMINATION",
                "TABLE_SYMPTOMS_TREATMENT", "TABLE_SYMPTOMS_DISCOMFORT", "TABLE_SYMPTOMS_COLLAPSE"},
            new[] {120, 90, 80, 80, 90, 100},
            new[]
            {
                TableItemType.ICON_TEXT_MEDIUM, TableItemType.ICON_TEXT_SMALL,
                TableItemType.ICON_LIST, TableItemType.ICON_LIST, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON
            } ,
            new[] { TableController.SortingType.NAME, TableController.SortingType.HAZARD, TableController.SortingType.NONE, TableController.SortingType.NONE, TableController.SortingType.DISCOMFORT, TableController.SortingType.COLLAPSE_SYMPTOM }, 15);
        m_initialized = true;
        Update ();
        
        gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
    }

    public void Update()
    {
        // Update can run before Start; it then does the setup, which already fills the table, and
        // returns.
        if (!m_initialized)
        {
            Start();
            return;
        }
        
        if (m_patient != null)
        {
            TableController controller = gameObject.GetComponent<TableController>();
            
            var symptoms = m_patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetNumberOfUncoveredSymptoms();
            // Rows are capped by MaxRowCount, while DataCount below keeps the full count. For
            // example, 12 uncovered symptoms with a MaxRowCount of 10 give 10 rows and a DataCount
            // of 12.
            var numRows = Math.Min(symptoms, gameObject.GetComponent<TableController>().MaxRowCount);
            
            // Rows are destroyed and rebuilt only when the needed count changes, so otherwise the
            // existing row objects are refilled in place each frame.
            if (numRows != controller.RowCount)
            {
                controller.Destroy();
                controller.RowCount = numRows;
                controller.CreateRows();
            }
            
            controller.DataCount = symptoms;
            FillData();
        }
    }
    
    private void FillData()
    {
        var controller = GetComponent<TableController>();
        var medCondition = m_patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
        var symptoms = medCondition.m_symptoms;

        if (m_symptomsToSort != null)
        {
            m_symptomsToSort.Clear();
        }
        else
        {
            m_symptomsToSort = new List<Symptom>();
        }
        m_symptomsToSort.AddRange(symptoms);

        // Sorting happens before the loop, so the data index i follows the chosen order.
        SortTableRows();

        var i = 0;
        // i counts only symptoms that are spawned and not hidden, and it serves as the data-row
        // index passed to the controller. Hidden or unspawned symptoms neither fill a row nor
        // advance i.
        foreach (var symptom in m_symptomsToSort)
        {
            if (symptom.m_hidden || !symptom.m_spawned)
            {
                continue;
            }
            
            var rowIndex = controller.GetRowIndexForDataRow(i);
            // A result of -1 means the controller shows no row for this data index. The row is
            // skipped but i still advances, so later symptoms keep their data positions.
            if (rowIndex == -1)
            {
                i++;
                continue;
            }
            
            // Most cells read this database entry; the name color and both hazard cells read the
            // live symptom's state instead.
            var editor = symptom.m_symptom.Entry;
            
            // Name
            controller.GetItem(rowIndex,0).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(editor);
            controller.GetItem(rowIndex,0).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(editor.IconIndex);
            controller.GetItem(rowIndex,0).m_gameObject.GetComponentInChildren<Image>().color = symptom.GetColor();
            
            // Hazard
            controller.GetItem(rowIndex,1).m_gameObject.GetComponentInChildren<Text>().text =
                StringTable.GetInstance().GetLocalizedText(GetNameForHazard(symptom));
            controller.GetItem(rowIndex,1).m_gameObject.GetComponentInChildren<Image>().sprite =
                IconManager.Instance.GetIcon(GetIconForHazard(symptom));
            
            // Examinations
            var examinationItem = (TableItemIconList)controller.GetItem(rowIndex, 2);
            // Slots 0 to Length-1 get the examinations' icons, and slots from Length up to 22 are
            // cleared and deactivated. For example, 3 examinations fill slots 0 to 2 and hide
            // slots 3 to 21.
            if (editor.Examinations != null && editor.Examinations.Length > 0)
            {   
                for (int j = 0; j < editor.Examinations.Length; j++)
                {
                    var positiveColor = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                    examinationItem.SetIcon(j, editor.Examinations[j].Entry.IconIndex, positiveColor);
                    examinationItem.m_icons[j].GetComponent<IconController>().Update();
                }

                for (int j = editor.Examinations.Length; j < 22; j++)
                {
                    examinationItem.SetIcon(j, -1, Color.black);
                    examinationItem.m_icons[j].SetActive(false);
                }
            }
            else
            {
                // With a null or empty examination array, slot 0 gets fixed icon 212 and slots 1
                // to 21 are hidden.
                var negativeColor = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                examinationItem.SetIcon(0, 212, negativeColor);
                for (int j = 1; j < 22; j++)
                {
                    examinationItem.SetIcon(j, -1, Color.black);
                    examinationItem.m_icons[j].SetActive(false);
                }
            }
            
            // Treatments
            var treatmentItem = (TableItemIconList)controller.GetItem(rowIndex, 3);
            // Uses the same filling scheme as the examination column, including icon 212 in slot 0
            // when there are no treatments.
            if (editor.Treatments != null && editor.Treatments.Length > 0)
            {   
                for (int j = 0; j < editor.Treatments.Length; j++)
                {
                    var positiveColor = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                    treatmentItem.SetIcon(j, editor.Treatments[j].Entry.IconIndex, positiveColor);
                    treatmentItem.m_icons[j].GetComponent<IconController>().Update();
                }
                
                for (int j = editor.Treatments.Length; j < 22; j++)
                {
                    treatmentItem.SetIcon(j, -1, Color.black);
                    treatmentItem.m_icons[j].SetActive(false);
                }
            }
            else
            {
                var negativeColor = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                treatmentItem.SetIcon(0, 212, negativeColor);
                for (int j = 1; j < 22; j++)
                {
                    treatmentItem.SetIcon(j, -1, Color.black);
                    treatmentItem.m_icons[j].SetActive(false);
                }
            }
            
            // Discomfort
            controller.GetItem(rowIndex,4).m_gameObject.GetComponentInChildren<Text>().text =
                StringTable.GetInstance().GetLocalizedText(GetDiscomfortLocalizationID(editor));
            controller.GetItem(rowIndex,4).m_gameObject.GetComponentInChildren<Image>().sprite =
                IconManager.Instance.GetIcon(GetDiscomfortIcon(editor));
            
            // Collapse Symptom
            controller.GetItem(rowIndex,5).m_gameObject.GetComponentInChildren<Image>().sprite = editor.CollapseSymptomRef == null
                ? IconManager.Instance.GetIcon(IconManager.ICON_NONE)
                : IconManager.Instance.GetIcon(Database.Instance.GetEntry<GameDBSymptom>(editor.CollapseSymptomRef.Entry.DatabaseID).IconIndex);

            // When a collapse symptom exists, the sprite set just above is replaced with the
            // discomfort icon of that collapse symptom, so the final image follows its
            // DiscomfortLevel.
            if (editor.CollapseSymptomRef != null)
            {
                controller.GetItem(rowIndex,5).m_gameObject.GetComponentInChildren<Image>().sprite =
                    IconManager.Instance.GetIcon(GetDiscomfortIcon(Database.Instance.GetEntry<GameDBSymptom>(editor.CollapseSymptomRef.Entry.DatabaseID)));
            }

            i++;
        }
    }

    private void SortTableRows()
    {
        // DEFAULT, and any type without a case (such as NONE on the examination and treatment
        // columns), leaves the list in the condition's order.
        switch (GetComponent<TableController>().m_sortingType)
        {
            case TableController.SortingType.DEFAULT:
                break;
            case TableController.SortingType.NAME:
                SortNames();
                break;
            case TableController.SortingType.HAZARD:
                SortHazard();
                break;
            case TableController.SortingType.DISCOMFORT:
                SortDiscomfort();
                break;
            case TableController.SortingType.COLLAPSE_SYMPTOM:
                SortCollapseSymptom();
                break;
        }
    }

    /// <summary>
    /// Compares localized names with string.Compare, which is culture-sensitive; descending swaps
    /// the arguments. List.Sort is not stable, so symptoms with equal keys may change places
    /// between refreshes.
    /// </summary>
    private void SortNames()
    {
        switch (GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING:
                m_symptomsToSort.Sort((symptom1, symptom2) => string.Compare(StringTable.GetInstance().GetLocalizedText(symptom1.m_symptom.Entry), StringTable.GetInstance().GetLocalizedText(symptom2.m_symptom.Entry))); 
                break;
            case TableController.SortingOrder.DESCENDING:
                m_symptomsToSort.Sort((symptom1, symptom2) => string.Compare(StringTable.GetInstance().GetLocalizedText(symptom2.m_symptom.Entry), StringTable.GetInstance().GetLocalizedText(symptom1.m_symptom.Entry)));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Ascending puts symptoms for which IsSuppressed holds after all the others; descending puts
    /// them first. Inside each group, symptoms are ordered by entry Hazard, reversed for
    /// descending. Pairs that are both suppressed or both not go straight to the hazard comparison.
    /// </summary>
    private void SortHazard()
    {
        switch (GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING:
                m_symptomsToSort.Sort((symptom1, symptom2) =>
                    {
                        if (IsSuppressed(symptom1) && !IsSuppressed(symptom2))
                        {
                            return 1;
                        }
                        if (IsSuppressed(symptom2) && !IsSuppressed(symptom1))
                        {
                            return -1;
                        }
                        return symptom1.m_symptom.Entry.Hazard.CompareTo(symptom2.m_symptom.Entry.Hazard);
                    }
                );
                break;
            case TableController.SortingOrder.DESCENDING:
                m_symptomsToSort.Sort((symptom1, symptom2) =>
                    {
                        if (IsSuppressed(symptom1) && !IsSuppressed(symptom2))
                        {
                            return -1;
                        }
                        if (IsSuppressed(symptom2) && !IsSuppressed(symptom1))
                        {
                            return 1;
                        }
                        return symptom2.m_symptom.Entry.Hazard.CompareTo(symptom1.m_symptom.Entry.Hazard);
                    }
                );
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// Orders by the entry's DiscomfortLevel; descending swaps the operands.
    /// </summary>
    private void SortDiscomfort()
    {
        switch (GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING:
                m_symptomsToSort.Sort((symptom1, symptom2) => symptom1.m_symptom.Entry.DiscomfortLevel.CompareTo(symptom2.m_symptom.Entry.DiscomfortLevel));
                break;
            case TableController.SortingOrder.DESCENDING:
                m_symptomsToSort.Sort((symptom1, symptom2) => symptom2.m_symptom.Entry.DiscomfortLevel.CompareTo(symptom1.m_symptom.Entry.DiscomfortLevel));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Compares bools, and false sorts before true. Ascending therefore lists first the symptoms
    /// that lack a collapse symptom with a discomfort level other than None.
    /// </summary>
    private void SortCollapseSymptom()
    {
        switch (GetComponent<TableController>().m_sortingOrder)
        {
            case TableController.SortingOrder.ASCENDING:
                m_symptomsToSort.Sort((symptom1, symptom2) => CheckCollapseSymptom(symptom1).CompareTo(CheckCollapseSymptom(symptom2)));
                break;
            case TableController.SortingOrder.DESCENDING:
                m_symptomsToSort.Sort((symptom1, symptom2) => CheckCollapseSymptom(symptom2).CompareTo(CheckCollapseSymptom(symptom1)));
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// Empty body: selecting a row changes nothing.
    /// </summary>
    public void OnRowSelected(int index)
    {
        
    }

    /// <summary>
    /// True when the symptom is active and has not killed the patient; SortHazard groups rows by
    /// this.
    /// </summary>
    public bool IsSuppressed(Symptom symptom)
    {
        if (symptom.m_active && !symptom.m_killedPatient)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only when the entry has a collapse symptom whose DiscomfortLevel is not None. A null
    /// reference gives false without reading Entry, because &amp;&amp; short-circuits.
    /// </summary>
    public bool CheckCollapseSymptom(Symptom symptom)
    {
        if (symptom.m_symptom.Entry.CollapseSymptomRef != null && symptom.m_symptom.Entry.CollapseSymptomRef.Entry.DiscomfortLevel != SymptomHazard.None)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// An active symptom uses its own hazard ID even if m_killedPatient is set. An inactive one
    /// gives the suppressed key, or the killed-patient key when m_killedPatient is set.
    /// </summary>
    public string GetNameForHazard(Symptom symptom)
    {
        string hazardText;
        if (symptom.m_active)
        {
            hazardText = symptom.GetHazardLocalizationID();
        }
        else if (!symptom.m_killedPatient)
        {
            hazardText = "HAZARD_SUPPRESSED";
        }
        else
        {
            hazardText = "HAZARD_KILLED_PATIENT";
        }
        return hazardText;
    }
    
    /// <summary>
    /// Later checks override earlier ones. The symptom's own icon is replaced by 166 for Low
    /// hazard, then by 170 if it killed the patient, or otherwise by 165 if it is inactive. For
    /// example, a Low-hazard, inactive symptom that did not kill the patient ends at 165.
    /// </summary>
    public int GetIconForHazard(Symptom symptom)
    {
        var hazardIcon = symptom.GetHazardIcon();
        if (symptom.m_symptom.Entry.Hazard == SymptomHazard.Low)
        {
            hazardIcon = 166;
        }
        if (symptom.m_killedPatient)
        {
            hazardIcon = 170;
        }
        else if (!symptom.m_active)
        {
            hazardIcon = 165;
        }
        return hazardIcon;
    }
    
    /// <summary>
    /// Values outside the four levels throw ArgumentOutOfRangeException, which would propagate out
    /// of FillData during Update.
    /// </summary>
    public int GetDiscomfortIcon(GameDBSymptom symptom)
    {
        switch (symptom.DiscomfortLevel)
        {
            case SymptomHazard.None:
                return 213;
            case SymptomHazard.Low:
                return 166;
            case SymptomHazard.Medium:
                return 169;
            case SymptomHazard.High:
                return 170;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    /// <summary>
    /// None maps to a description key and the other levels reuse the hazard keys; unknown levels
    /// throw, as in GetDiscomfortIcon.
    /// </summary>
    public string GetDiscomfortLocalizationID(GameDBSymptom symptom)
    {
        switch (symptom.DiscomfortLevel)
        {
            case SymptomHazard.None:
                return "DESC_NONE";
            case SymptomHazard.Low:
                return "HAZARD_LOW";
            case SymptomHazard.Medium:
                return "HAZARD_MEDIUM";
            case SymptomHazard.High:
                return "HAZARD_HIGH";
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
