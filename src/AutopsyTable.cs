/*
 * Builds and refreshes a four-column table of the patients held by the department of type
 * "DLC_DPT_PATHOLOGY", with a portrait and name, diagnosis, autopsy status and a remove button.
 * Start adds and sets up a TableController, then Update rebuilds the patient list on each call,
 * resizes the rows when the count changes, sorts the list and writes each visible entry into its
 * row. Row clicks open the character panel through OnRowSelected, and the remove button calls
 * OnHistoryDelete, which flags the patient so the next Update leaves it out. The list
 * m_autosyPatients is the state shared by all of these steps.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Registers itself as the table's selection listener so that row clicks arrive in OnRowSelected.
/// </summary>
public class AutopsyTable : MonoBehaviour, TableSelectionListener 
{
    private Solrelix.Department m_currentDepartment;

	/// <summary>
	/// Rebuilt from scratch on every Update and sorted in place, so positions in it only hold until
	/// the next refresh.
	/// </summary>
	public List<GLib.EntityIDPointer<GLib.Entity>> m_autosyPatients = new List<GLib.EntityIDPointer<GLib.Entity>>();

	/// <summary>
	/// Shown, filled with the selected patient and brought to the front by OnRowSelected.
	/// </summary>
	public GameObject m_characterPanelController;

	/// <summary>
	/// The TableController must be added and set up before Update runs, because Update reads its
	/// MaxRowCount and RowCount and only fills rows when the component is present.
	/// </summary>
	public void Start()
	{
		// The heading's parameter is the localized type name of the active department, not of the
		// pathology department the patients are taken from.
		gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_AUTOPSY_HEADING", new string[] { StringTable.GetInstance().GetLocalizedText(Solrelix.Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_departmentType.Entry) });
        
        gameObject.AddComponent<TableController>();
        // The four header keys, widths, cell types and sorting types are matched by position, so
        // column 3 gets the icon button and can't be sorted.
        gameObject.GetComponent<TableController>().Init(Solrelix.Hospital.Instance.m_departments.Count, new string[] { "TABLE_PATIENTS_PATIENT", "TABLE_PATIENTS_DIAGNOSIS", "TABLE_AUTOPSY_STATUS", "TABLE_AUTOPSY_HISTORY" }, 
            new int[] { 100, 100, 90, 90 }, new TableItemType[] { TableItemType.BUTTON_PORTRAIT, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON, TableItemType.ICON_BUTTON }, new TableController.SortingType[] { TableController.SortingType.NAME, TableController.SortingType.DIAGNOSIS, TableController.SortingType.STATUS, TableController.SortingType.NONE }, 15);

		// Called once here so that the rows exist before the listener is registered below.
		Update();
		gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
	}

	/// <summary>
	/// Unity runs this every frame, so the heading, the patient list and the cell contents are all
	/// recomputed each frame.
	/// </summary>
	public void Update()
	{
		gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_AUTOPSY_HEADING", new string[] { StringTable.GetInstance().GetLocalizedText(Solrelix.Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_departmentType.Entry) });
		
		GetAutopsyPatients();

		int dataEntryCount = m_autosyPatients.Count;
		TableController tableController = gameObject.GetComponent<TableController>();

		if (tableController != null)
		{
			// The number of rows is capped. For example, 20 patients with a MaxRowCount of 15
			// gives 15 rows, while DataCount below is still 20.
			int requiredRowCount = Mathf.Min(dataEntryCount, tableController.MaxRowCount);
			// Rows are destroyed and recreated only when the needed count changes, which also
			// means the button delegates are only reattached at that point.
			if (requiredRowCount != gameObject.GetComponent<TableController>().RowCount)
			{
				gameObject.GetComponent<TableController>().Destroy();
				gameObject.GetComponent<TableController>().RowCount = requiredRowCount;
				gameObject.GetComponent<TableController>().CreateRows();

				for (int i = 0; i < requiredRowCount; ++i)
				{
					// The copy gives each closure its own row number. Capturing the loop variable
					// itself would leave every button holding the final value of i.
					int indexForCallback = i;
					// The row is mapped to a data index when the button is clicked, not when the
					// delegate is made, so the click always follows the current sorting and scroll
					// position.
					tableController.GetItem(i, 3).m_gameObject.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() => { OnHistoryDelete(GetDataIndexForRow(indexForCallback)); });
					tableController.GetItem(i, 3).m_gameObject.GetComponentInChildren<IconButtonController>().SetTextLocID("TABLE_AUTOPSY_REMOVE", false);
				}
			}
			tableController.DataCount = dataEntryCount;
			FillData();
		}
	}

    /// <summary>
    /// Patients whose m_deleteFromHistory flag is set are left out. This is how a removal from
    /// OnHistoryDelete takes effect on the next refresh.
    /// </summary>
    void GetAutopsyPatients()
    {
		m_autosyPatients.Clear();

		Solrelix.Department pathologyDepartment = Solrelix.MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"));

        foreach (GLib.EntityIDPointer<GLib.Entity> patient in pathologyDepartment.m_departmentPersistentData.m_patients)
        {
            if(!patient.GetEntity().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_deleteFromHistory)
			    m_autosyPatients.Add(patient);
        }
    }
    

    /// <summary>
    /// A pointer that resolves to no entity makes the whole list be cleared and this GameObject be
    /// deactivated, and nothing is drawn. Null list items are not counted by this check.
    /// </summary>
    void FillData()
    {
        TableController tableController = GetComponent<TableController>();

		if (m_autosyPatients != null)
		{
			bool containsNullPointer = false;
			foreach (GLib.EntityIDPointer<GLib.Entity> item in m_autosyPatients)
			{
				if (item != null && item.GetEntity() == null)
				{
					containsNullPointer = true;
					break;
				}
			}

			if (containsNullPointer == true)
			{
				Debug.LogWarning("Cleared patients list with deleted patients from autopsy table");
				m_autosyPatients.Clear();
				gameObject.SetActive(false);
				return;
			}
		}


        int lastIdx = 0;
		if (m_autosyPatients != null)
		{
			// Sorting runs before the rows are filled, so that data index n is the nth patient in
			// the chosen order.
			SortTableRows();

			for (int entryIdx = 0; entryIdx < m_autosyPatients.Count; ++entryIdx, ++lastIdx)
			{
				GLib.Entity patient = m_autosyPatients[entryIdx].GetEntity();
				Solrelix.BehaviorPatient behaviorPatient = patient.GetComponent<Solrelix.BehaviorPatient>();

				// A return of -1 means this data entry has no visible row right now, so it is
				// skipped.
				int displayedRowIndex = tableController.GetRowIndexForDataRow(lastIdx);
				if (displayedRowIndex == -1)
					continue;

				DisplayPatient(tableController, displayedRowIndex, entryIdx, patient, behaviorPatient);
			}
		}
    }

    /// <summary>
    /// Column 0 gets the full name and the portrait, column 1 the diagnosis text and icon, column 2
    /// an icon chosen by m_hadAutopsy, and column 3 the button icon.
    /// </summary>
    void DisplayPatient(TableController tableController, int displayedRowIndex, int order, GLib.Entity patient, Solrelix.BehaviorPatient behaviorPatient)
    {
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Text>().text = patient.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(patient).GetTexture();
        // An undiagnosed patient shows the "SEGMENT_NONE" text and the ICON_NONE icon tinted
        // white. A diagnosed one gets its condition's localized name and a color from GetColor.
        if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
        else
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);

        if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
        {
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().color = Color.white;
        }
        else
        {            
            // The condition's big custom icon asset is used when it has one. Otherwise the icon is
            // looked up by the entry's IconIndex.
            if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.CustomIconBigAssetRef != null)
                tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.CustomIconBigAssetRef.XmlID);
            else
                tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.IconIndex);
        }

        if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
        {
            tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().color = GetColor(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
        }
		if (behaviorPatient.GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hadAutopsy)
		{
			tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(186);
		}
		else
		{
			tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(187);
		}
		tableController.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<IconButtonController>().SetIcon(2518);//remove icon
    }

	/// <summary>
	/// indexToSelect is compared with positions in m_autosyPatients, so it opens the patient at
	/// that list position. If the index is out of range, nothing happens.
	/// </summary>
	public void OnRowSelected(int indexToSelect)
	{
		int idx = 0;
		if (m_autosyPatients != null)
		{
			for (int entryIdx = 0; entryIdx < m_autosyPatients.Count; ++entryIdx)
			{
				if (idx == indexToSelect)
				{
					GLib.Entity character = m_autosyPatients[entryIdx].GetEntity();
					m_characterPanelController.GetComponent<CharacterPanelController>().Character = character;
					m_characterPanelController.SetActive(true);
					m_characterPanelController.GetComponent<DraggablePanelController>().MoveToFront();
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
				}
				idx++;
			}
		}
	}

	/// <summary>
	/// Finds the data index whose displayed row equals rowIndex by scanning every entry, and
	/// returns -1 when none matches.
	/// </summary>
	private int GetDataIndexForRow(int rowIndex)
	{
		TableController tableController = GetComponent<TableController>();
		for (int dataIdx = 0; dataIdx < m_autosyPatients.Count; ++dataIdx)
		{
			if (tableController.GetRowIndexForDataRow(dataIdx) == rowIndex)
				return dataIdx;
		}
		return -1;
	}

	/// <summary>
	/// Only the patient at position indexToSelect is changed. A value of -1, as from
	/// GetDataIndexForRow, matches no patient and changes nothing.
	/// </summary>
	public void OnHistoryDelete(int indexToSelect)
	{
		int idx = 0;
		if (m_autosyPatients != null)
		{
			for (int entryIdx = 0; entryIdx < m_autosyPatients.Count; ++entryIdx)
			{
				GLib.Entity character = m_autosyPatients[entryIdx].GetEntity();

				// Besides flagging the patient for removal from history, this marks them as sent
				// away, hands them to doctor control and removes their bookmark.
				if (idx == indexToSelect)
				{
					character.GetComponent<Solrelix.HospitalizationComponent>().m_state.m_deleteFromHistory = true;
					character.GetComponent<Solrelix.BehaviorPatient>().m_state.m_sentAway = true;
					character.GetComponent<Solrelix.BehaviorPatient>().SetDoctorControl();
					Solrelix.BookmarkedCharacterManager.Instance.RemoveCharacter(character);
					// Only an ACTIVE event state is moved to HOSPITAL_FINISHED. Any other state is
					// left as it is.
					if(character.GetComponent<Solrelix.BehaviorPatient>().m_state.m_eventState == Solrelix.PatientEventState.ACTIVE)
					{
						character.GetComponent<Solrelix.BehaviorPatient>().m_state.m_eventState = Solrelix.PatientEventState.HOSPITAL_FINISHED;
					}
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
				}
				idx++;
			}
		}
	}

	/// <summary>
	/// The tint is taken from the color of the condition's main symptom.
	/// </summary>
	public Color GetColor(GameDBMedicalCondition possibleDiagnosis)
	{
		return Solrelix.Symptom.GetSymptomColor(possibleDiagnosis.GetMainSymptom());
	}

	/// <summary>
	/// DEFAULT and any other type without a case here leave the list in the order it was gathered
	/// in.
	/// </summary>
	private void SortTableRows()
	{
		switch (GetComponent<TableController>().m_sortingType)
		{
			case TableController.SortingType.DEFAULT:
				break;
			case TableController.SortingType.NAME:
				SortNames();
				break;
			case TableController.SortingType.DIAGNOSIS:
				SortDiagnoses();
				break;
			case TableController.SortingType.STATUS:
				SortStatus();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Compares the localized text of each entity's Name, with the arguments swapped for descending
	/// order.
	/// </summary>
	private void SortNames()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
		case TableController.SortingOrder.ASCENDING:
			m_autosyPatients.Sort(delegate(GLib.EntityIDPointer<GLib.Entity> character1, GLib.EntityIDPointer<GLib.Entity> character2)
			{
				return string.Compare(StringTable.GetInstance().GetLocalizedText(character1.GetEntity().Name), StringTable.GetInstance().GetLocalizedText(character2.GetEntity().Name));
			});
			break;
		case TableController.SortingOrder.DESCENDING:
			m_autosyPatients.Sort(delegate(GLib.EntityIDPointer<GLib.Entity> character1, GLib.EntityIDPointer<GLib.Entity> character2)
			{
				return string.Compare(StringTable.GetInstance().GetLocalizedText(character2.GetEntity().Name), StringTable.GetInstance().GetLocalizedText(character1.GetEntity().Name));
			});
			break;
		default:
			break;
		}
	}

	private void SortDiagnoses()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
		case TableController.SortingOrder.ASCENDING:
			m_autosyPatients.Sort(delegate(GLib.EntityIDPointer<GLib.Entity> character1, GLib.EntityIDPointer<GLib.Entity> character2)
			{
				// An undiagnosed patient compares as an empty string, so in ascending order such
				// patients come before all diagnosed ones.
				string diagnosis1 = character1.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
				string diagnosis2 = character2.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
				return string.Compare(diagnosis1, diagnosis2);
			});
			break;
		case TableController.SortingOrder.DESCENDING:
			m_autosyPatients.Sort(delegate(GLib.EntityIDPointer<GLib.Entity> character1, GLib.EntityIDPointer<GLib.Entity> character2)
			{
				string diagnosis1 = character1.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character1.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
				string diagnosis2 = character2.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition == null ? string.Empty : StringTable.GetInstance().GetLocalizedText(character2.GetEntity().GetComponent<Solrelix.BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry);
				return string.Compare(diagnosis2, diagnosis1);
			});
			break;
		default:
			break;
		}
	}

	private void SortStatus()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
		case TableController.SortingOrder.ASCENDING:
			m_autosyPatients.Sort(delegate(GLib.EntityIDPointer<GLib.Entity> character1, GLib.EntityIDPointer<GLib.Entity> character2)
			{
				// The arguments are reversed compared with the diagnosis sort. Because true
				// compares greater than false, ascending order puts patients who had an autopsy
				// first, and descending order puts them last.
				return character2.GetEntity().GetComponent<Solrelix.BehaviorPatient>().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hadAutopsy.CompareTo(character1.GetEntity().GetComponent<Solrelix.BehaviorPatient>().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hadAutopsy);
			});
			break;
		case TableController.SortingOrder.DESCENDING:
			m_autosyPatients.Sort(delegate(GLib.EntityIDPointer<GLib.Entity> character1, GLib.EntityIDPointer<GLib.Entity> character2)
			{
				return character1.GetEntity().GetComponent<Solrelix.BehaviorPatient>().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hadAutopsy.CompareTo(character2.GetEntity().GetComponent<Solrelix.BehaviorPatient>().GetComponent<Solrelix.HospitalizationComponent>().m_state.m_hadAutopsy);
			});
			break;
		default:
			break;
		}
	}
}
