/*
 * Shows a hospital department's staff in a sortable, paged UI table and opens a character panel
 * when a row is picked. Awake and SetStandlone create and configure the TableController once,
 * register this object as its selection listener, and wire the filter buttons to SwitchFilter.
 * SwitchFilter sets the heading and calls Update, which Unity also calls every frame. Update sizes
 * the table's rows from the employee count, then FillData rebuilds m_characters, sorts it by the
 * controller's sorting type and order, and writes each visible row. OnRowSelected maps a clicked
 * data index back into m_characters, so it depends on the list order FillData last built.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Acts as its own TableController's selection listener. The column order set in AddTableController
/// must match the column indexes written in FillCharacterRow and the sort cases in SortTableRows.
/// </summary>
public class EmployeesTable : MonoBehaviour, TableSelectionListener
{
	/// <summary>
	/// The five filter buttons. Each gets a click delegate in Awake that calls SwitchFilter with
	/// one DisplayedCharacterType.
	/// </summary>
	public GameObject m_buttonDoctors;
	public GameObject m_buttonNurses;
	public GameObject m_buttonLabSpecialists;
	public GameObject m_buttonJanitors;
	public GameObject m_buttonAllEmployees;

	/// <summary>
	/// Panel that SelectCharacter fills and brings forward. If it is unassigned, selecting a row
	/// only logs a warning.
	/// </summary>
	public GameObject m_characterPanelController;
	/// <summary>
	/// When null, Update and FillData read staff from Hospital.Instance.m_activeDepartment instead.
	/// SetStandlone resets it to null.
	/// </summary>
	public Department m_currentDepartment = null;
	/// <summary>
	/// Entities in the order of the table's data rows after sorting. FillData rebuilds it and
	/// OnRowSelected indexes into it.
	/// </summary>
	private List<EntityIDPointer<Entity>> m_characters;
	/// <summary>
	/// Current filter. SwitchFilter writes it, and Update and FillData use it to choose which staff
	/// lists to count and collect.
	/// </summary>
	private DisplayedCharacterType m_characterType = DisplayedCharacterType.ALL_EMPLOYEES;
	/// <summary>
	/// Highlight objects indexed in filter-button order: 0 doctors, 1 nurses, 2 lab specialists, 3
	/// janitors, 4 all employees, as used in Update.
	/// </summary>
	public GameObject[] m_buttonBackgrounds;

	private void Awake()
	{
		// Sets the initial heading before SetStandlone runs, which may overwrite it through
		// SwitchFilter.
		gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_HEADING_ALL");

		// Must run before the delegates are wired, because it creates the TableController and
		// fills the table for the first time.
		SetStandlone();
		m_buttonDoctors.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			SwitchFilter(DisplayedCharacterType.DOCTOR);
		});
		m_buttonNurses.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			SwitchFilter(DisplayedCharacterType.NURSE);
		});
		m_buttonLabSpecialists.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			SwitchFilter(DisplayedCharacterType.LAB_SPECIALIST);
		});
		m_buttonJanitors.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			SwitchFilter(DisplayedCharacterType.JANITOR);
		});
		m_buttonAllEmployees.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			SwitchFilter(DisplayedCharacterType.ALL_EMPLOYEES);
		});
	}

	/// <summary>
	/// Puts the table into its standalone employees mode. It ensures the controller exists, becomes
	/// its listener, and falls back to the active department.
	/// </summary>
	public void SetStandlone()
	{
		AddTableController();

		// Registering this object matters beyond selection: SwitchFilter and SelectCharacter both
		// check whether the listener is an EmployeesTable before choosing a heading or opening the
		// panel.
		gameObject.GetComponent<TableController>().SetTableSelectionListener(this);

		m_currentDepartment = null;

		// SwitchFilter throws for the clinic and hospitalization doctor filters while this object
		// is the listener, so those two are mapped to ALL_EMPLOYEES first.
		if (m_characterType == DisplayedCharacterType.DOCTOR_CLINIC || m_characterType == DisplayedCharacterType.DOCTOR_HOSPITALIZATION)
		{
			m_characterType = DisplayedCharacterType.ALL_EMPLOYEES;
		}
		SwitchFilter(m_characterType);
	}

	/// <summary>
	/// Adds and initialises the TableController only if none exists yet, so repeated SetStandlone
	/// calls keep the existing controller and its sort state.
	/// </summary>
	private void AddTableController()
	{
		if (gameObject.GetComponent<TableController>() == null)
		{
			gameObject.AddComponent<TableController>();
			// The mere presence of this database entry switches between a 13-column layout and a
			// 14-column layout with a training column. FillCharacterRow repeats the same check to
			// decide whether to write column 13.
			bool hasPathology = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
			if (hasPathology == false)
			{
				// Passes parallel per-column arrays: header keys, widths, cell types and sort
				// types, plus the department count and a final 15. With 13 columns the widths sum
				// to 1145. The department and supervisor columns use SortingType.NONE. The gender
				// column is sorted through SortingType.AGE.
				gameObject.GetComponent<TableController>().Init(Hospital.Instance.m_departments.Count, new string[]{
				                                                	"TABLE_DOCTORS_DOCTOR",
				                                                	"TABLE_DOCTORS_DEPARTMENT",
				                                                	"TABLE_DOCTORS_OCCUPATION",
				                                                	"TABLE_DOCTORS_LEVEL",
				                                                	"TABLE_DOCTORS_SPEC1",
				                                                	"TABLE_DOCTORS_SPEC2",
				                                                	"TABLE_DOCTORS_SHIFT",
				                                                	"TABLE_DOCTORS_SUPERVISOR",
				                                                	"TABLE_DOCTORS_GENDER",
				                                                	"TABLE_DOCTORS_SALARY",
				                                                	"TABLE_DOCTORS_EMPLOYED",
				                                                	"TABLE_DOCTORS_SATISFACTION",
				                                                	"RATING"
				                                                }, new int[]
				                                                { // using the colum width and the number of colums, we calculate the width of the table
				                                                	120, 90, 90, 90, 90, 80, 95, 70, 70, 70, 70, 90, 120
				                                                }, new TableItemType[]
				                                                {
				                                                	TableItemType.BUTTON_PORTRAIT, TableItemType.ICON_TEXT_SMALL, TableItemType.TEXT,
				                                                	TableItemType.LEVEL_DOCTOR, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL,
				                                                	TableItemType.ICON, TableItemType.ICON_TEXT_SMALL, TableItemType.TEXT,
				                                                	TableItemType.TEXT, TableItemType.TEXT, TableItemType.STARS, TableItemType.TEXT
				                                                }, new TableController.SortingType[]
				                                                {
				                                                	TableController.SortingType.NAME, TableController.SortingType.NONE, TableController.SortingType.OCCUPATION,
				                                                	TableController.SortingType.LEVEL, TableController.SortingType.SPEC1, TableController.SortingType.SPEC2,
				                                                	TableController.SortingType.SHIFT, TableController.SortingType.NONE, TableController.SortingType.AGE,
				                                                	TableController.SortingType.SALARY, TableController.SortingType.EMPLOYED, TableController.SortingType.SATISFACTION,
				                                                	TableController.SortingType.RATING
				                                                }, 15);
			}
			else
			{
				// Same layout as the 13-column case with one extra training column at index 13.
				// Its width is 95, so the total width is 1240, and its sort type is TRAINING.
				gameObject.GetComponent<TableController>().Init(Hospital.Instance.m_departments.Count, new string[]{
				                                                	"TABLE_DOCTORS_DOCTOR",
				                                                	"TABLE_DOCTORS_DEPARTMENT",
				                                                	"TABLE_DOCTORS_OCCUPATION",
				                                                	"TABLE_DOCTORS_LEVEL",
				                                                	"TABLE_DOCTORS_SPEC1",
				                                                	"TABLE_DOCTORS_SPEC2",
				                                                	"TABLE_DOCTORS_SHIFT",
				                                                	"TABLE_DOCTORS_SUPERVISOR",
				                                                	"TABLE_DOCTORS_GENDER",
				                                                	"TABLE_DOCTORS_SALARY",
				                                                	"TABLE_DOCTORS_EMPLOYED",
				                                                	"TABLE_DOCTORS_SATISFACTION",
				                                                	"RATING",
				                                                	"DLC_TABLE_DOCTORS_TRAINING"
				                                                }, new int[]
				                                                { // using the colum width and the number of colums, we calculate the width of the table
				                                                	120, 90, 90, 90, 90, 80, 95, 70, 70, 70, 70, 90, 120, 95
				                                                }, new TableItemType[]
				                                                {
				                                                	TableItemType.BUTTON_PORTRAIT, TableItemType.ICON_TEXT_SMALL, TableItemType.TEXT,
				                                                	TableItemType.LEVEL_DOCTOR, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL,
				                                                	TableItemType.ICON, TableItemType.ICON_TEXT_SMALL, TableItemType.TEXT,
				                                                	TableItemType.TEXT, TableItemType.TEXT, TableItemType.STARS, TableItemType.TEXT, TableItemType.ICON
				                                                }, new TableController.SortingType[]
				                                                {
				                                                	TableController.SortingType.NAME, TableController.SortingType.NONE, TableController.SortingType.OCCUPATION,
				                                                	TableController.SortingType.LEVEL, TableController.SortingType.SPEC1, TableController.SortingType.SPEC2,
				                                                	TableController.SortingType.SHIFT, TableController.SortingType.NONE, TableController.SortingType.AGE,
				                                                	TableController.SortingType.SALARY, TableController.SortingType.EMPLOYED, TableController.SortingType.SATISFACTION,
				                                                	TableController.SortingType.RATING, TableController.SortingType.TRAINING
				                                                }, 15);
			}
		}
	}

	/// <summary>
	/// Clicking the already active filter again resets the controller's sorting type to DEFAULT,
	/// which leaves the list in its collection order. Any other filter keeps the current sort.
	/// </summary>
	public void SwitchFilter(DisplayedCharacterType filter)
	{
		if (m_characterType == filter)
		{
			GetComponent<TableController>().m_sortingType = TableController.SortingType.DEFAULT;
		}
		m_characterType = filter;
		// When another listener owns the table, the heading becomes a generic selection prompt,
		// and the per-filter switch below, including its throwing default, is skipped.
		if (GetComponent<TableController>().GetTableSelectionListener() is EmployeesTable == false)
		{
			gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_SELECT");
		}
		else
		{
			switch (filter)
			{
				case DisplayedCharacterType.DOCTOR:
					{
						gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_HEADING_DOCTORS");
						break;
					}
				case DisplayedCharacterType.NURSE:
					{
						gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_HEADING_NURSES");
						break;
					}
				case DisplayedCharacterType.LAB_SPECIALIST:
					{
						gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_HEADING_LAB");
						break;
					}
				case DisplayedCharacterType.JANITOR:
					{
						gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_HEADING_JANITORS");
						break;
					}
				case DisplayedCharacterType.ALL_EMPLOYEES:
					{
						gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_HEADING_ALL");
						break;
					}
				case DisplayedCharacterType.DOCTORS_NURSES:
					{
						gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_HEADING_DOCTORS_NURSES");
						break;
					}
				// Reached for DOCTOR_CLINIC and DOCTOR_HOSPITALIZATION, among others, while this
				// object is the listener.
				default:
					throw new ArgumentOutOfRangeException("filter", filter, null);
			}
		}
		// Refreshes immediately instead of waiting for Unity's next per-frame Update call.
		Update();
	}

	/// <summary>
	/// Called every frame by Unity as a MonoBehaviour message, and directly from SwitchFilter. It
	/// counts matching staff, resizes the rows, then refills them.
	/// </summary>
	public void Update()
	{
		int totalDataCount = 0;
		// Throws if both the stored department and the active department pointer's entity are
		// null, because the switch below dereferences department.
		Department department = m_currentDepartment != null ? m_currentDepartment : Hospital.Instance.m_activeDepartment.GetEntity();
		switch (m_characterType)
		{
			// Counts only doctors whose home room type exists and whose AcceptsOutpatients flag
			// matches the filter. Clinic wants true, hospitalization wants false. Doctors without
			// a home room type are left out of both. FillData applies the same test.
			case DisplayedCharacterType.DOCTOR_CLINIC:
			case DisplayedCharacterType.DOCTOR_HOSPITALIZATION:
				for (int i = 0; i < department.m_departmentPersistentData.m_doctors.Count; ++i)
				{
					Entity doctor = department.m_departmentPersistentData.m_doctors[i].GetEntity();
					bool wantsOutpatient = m_characterType == DisplayedCharacterType.DOCTOR_CLINIC;
					GameDBRoomType homeRoomType = doctor.GetComponent<EmployeeComponent>().GetHomeRoomType();
					if (homeRoomType == null || homeRoomType.AcceptsOutpatients != wantsOutpatient)
					{
						continue;
					}
					totalDataCount++;
				}
				break;
			// Only the five filter-button types update the highlight. DOCTORS_NURSES and the two
			// doctor subsets leave the previous highlight showing.
			case DisplayedCharacterType.DOCTOR:
				totalDataCount = department.m_departmentPersistentData.m_doctors.Count;
				SetBackGroundForButton(0);
				break;
			case DisplayedCharacterType.NURSE:
				SetBackGroundForButton(1);
				totalDataCount = department.m_departmentPersistentData.m_nurses.Count;
				break;
			case DisplayedCharacterType.LAB_SPECIALIST:
				SetBackGroundForButton(2);
				totalDataCount = department.m_departmentPersistentData.m_labSpecialists.Count;
				break;
			case DisplayedCharacterType.JANITOR:
				SetBackGroundForButton(3);
				totalDataCount = department.m_departmentPersistentData.m_civilianEmployees.Count;
				break;
			case DisplayedCharacterType.ALL_EMPLOYEES:
				SetBackGroundForButton(4);
				totalDataCount = department.m_departmentPersistentData.m_doctors.Count + department.m_departmentPersistentData.m_nurses.Count + department.m_departmentPersistentData.m_labSpecialists.Count + department.m_departmentPersistentData.m_civilianEmployees.Count;
				break;
			case DisplayedCharacterType.DOCTORS_NURSES:
				totalDataCount = department.m_departmentPersistentData.m_doctors.Count + department.m_departmentPersistentData.m_nurses.Count;
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}

		TableController tableController = GetComponent<TableController>();
		if (tableController != null)
		{
			// Resize if needed.
			int newRowCount = Math.Min(totalDataCount, tableController.MaxRowCount);
			if (newRowCount != tableController.RowCount)
			{
				// Destroy followed by CreateRows rebuilds all row objects, so the per-frame path
				// avoids it unless the row count differs.
				tableController.Destroy();
				tableController.RowCount = newRowCount;
				tableController.CreateRows();
			}
			// DataCount holds the full total, not the visible row count, and is set on every call.
			tableController.DataCount = totalDataCount;

			FillData();
		}
	}

	/// <summary>
	/// Rebuilds m_characters in a fixed group order: doctors, nurses, lab specialists, then
	/// civilian employees. It then sorts the list and writes rows, so the row order and the
	/// OnRowSelected mapping both follow the sorted list.
	/// </summary>
	private void FillData()
	{
		TableController tableController = GetComponent<TableController>();
		Department department = m_currentDepartment != null ? m_currentDepartment : Hospital.Instance.m_activeDepartment.GetEntity();
		// The list is cleared and reused across calls, because FillData runs every frame from
		// Update.
		if (m_characters != null)
		{
			m_characters.Clear();
		}
		else
		{
			m_characters = new List<EntityIDPointer<Entity>>();
		}
		if (tableController != null)
		{

			int charactersCounted = 0;
			// DOCTORS_NURSES and ALL_EMPLOYEES collect doctors here. The clinic and
			// hospitalization filters use the filtered loop below instead, so doctors are never
			// added twice.
			if (m_characterType == DisplayedCharacterType.DOCTOR || m_characterType == DisplayedCharacterType.DOCTORS_NURSES || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
			{
				for (int i = 0; i < department.m_departmentPersistentData.m_doctors.Count; ++i)
				{
					Entity doctor = department.m_departmentPersistentData.m_doctors[i].GetEntity();
					m_characters.Add(doctor);
				}
			}

			if (m_characterType == DisplayedCharacterType.DOCTOR_CLINIC || m_characterType == DisplayedCharacterType.DOCTOR_HOSPITALIZATION)
			{
				for (int i = 0; i < department.m_departmentPersistentData.m_doctors.Count; ++i)
				{
					Entity doctor = department.m_departmentPersistentData.m_doctors[i].GetEntity();
					bool wantsOutpatient = m_characterType == DisplayedCharacterType.DOCTOR_CLINIC;
					GameDBRoomType homeRoomType = doctor.GetComponent<EmployeeComponent>().GetHomeRoomType();
					if (homeRoomType == null || homeRoomType.AcceptsOutpatients != wantsOutpatient)
					{
						continue;
					}
					m_characters.Add(doctor);
				}
			}

			if (m_characterType == DisplayedCharacterType.NURSE || m_characterType == DisplayedCharacterType.DOCTORS_NURSES || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
			{
				for (int i = 0; i < department.m_departmentPersistentData.m_nurses.Count; ++i)
				{
					Entity nurse = department.m_departmentPersistentData.m_nurses[i].GetEntity();
					m_characters.Add(nurse);
				}
			}

			if (m_characterType == DisplayedCharacterType.LAB_SPECIALIST || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
			{
				for (int i = 0; i < department.m_departmentPersistentData.m_labSpecialists.Count; ++i)
				{
					Entity labspec = department.m_departmentPersistentData.m_labSpecialists[i].GetEntity();
					m_characters.Add(labspec);
				}
			}

			if (m_characterType == DisplayedCharacterType.JANITOR || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
			{
				for (int i = 0; i < department.m_departmentPersistentData.m_civilianEmployees.Count; ++i)
				{
					Entity janitor = department.m_departmentPersistentData.m_civilianEmployees[i].GetEntity();
					m_characters.Add(janitor);
				}
			}

			if (m_characters != null)
			{
				// Sorting happens before any row is written, so every data index passed to
				// FillCharacterRow is the entity's position in the sorted list.
				SortTableRows();
				for (int i = 0; i < m_characters.Count; ++i)
				{
					Entity employee = m_characters[i].GetEntity();
					// we update the next entry
					FillCharacterRow(employee, charactersCounted, tableController);
					charactersCounted++;
				}
			}
		}
	}

	/// <summary>
	/// Writes one employee's data into the visible row for a data index. The column indexes 0 to 13
	/// match the order of the arrays given to TableController.Init.
	/// </summary>
	private void FillCharacterRow(Entity employee, int rowIndex, TableController tableController)
	{
		// Returns -1 for a data row with no visible row, for example when there are more employees
		// than rows. Such entries are skipped.
		int actualRowIndex = tableController.GetRowIndexForDataRow(rowIndex);
		if (actualRowIndex == -1)
		{
			return;
		}

		EmployeeComponent employeeComponent = employee.GetComponent<EmployeeComponent>();
		// The department shown is the employee's own, taken from their state, not the table's
		// current department.
		Department department = employeeComponent.m_state.m_department.GetEntity();
		Skill spec1 = employee.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1;
		Skill spec2 = employee.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2;

		// Doctor colums
		tableController.GetItem(actualRowIndex, 0).m_gameObject.GetComponentInChildren<Text>().text = employee.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		tableController.GetItem(actualRowIndex, 0).m_gameObject.GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(employee).GetTexture();

		tableController.GetItem(actualRowIndex, 1).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(department.GetDepartmentType());
		// Uses the department type's custom light-background icon when it has one. Otherwise it
		// uses the numeric icon at IconID plus 2.
		if (department.GetDepartmentType().CustomIcon_2_LightBackgroundAssetRef != null)
		{
			tableController.GetItem(actualRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(department.GetDepartmentType().CustomIcon_2_LightBackgroundAssetRef.XmlID);
		}
		else
		{
			tableController.GetItem(actualRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(department.GetDepartmentType().IconID + 2);
		}

		tableController.GetItem(actualRowIndex, 2).m_gameObject.GetComponentInChildren<Text>().text = GetJobTitle(employee);

		// Level is drawn as a gauge with a maximum of 5.
		tableController.GetItem(actualRowIndex, 3).m_gameObject.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 5);

		// Specialisation level becomes a truncated percentage: (level - 1) * 25. Level 1 shows 0%,
		// level 3 shows 50%, and level 2.5 shows 37%. A missing specialisation shows the localized
		// "none" text and the ICON_NONE icon.
		tableController.GetItem(actualRowIndex, 4).m_gameObject.GetComponentInChildren<Text>().text = spec1 == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : ((int)((spec1.m_level - 1) * 25)) + "%";
		tableController.GetItem(actualRowIndex, 4).m_gameObject.GetComponentInChildren<Image>().sprite = spec1 == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE) : spec1.m_gameDBSkill.Entry.CustomIconLightBackgroundAssetRef != null ? IconManager.Instance.GetIcon(spec1.m_gameDBSkill.Entry.CustomIconLightBackgroundAssetRef.XmlID) : IconManager.Instance.GetIcon(spec1.m_gameDBSkill.Entry.IconIndex + 1);

		tableController.GetItem(actualRowIndex, 5).m_gameObject.GetComponentInChildren<Text>().text = spec2 == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : ((int)((spec2.m_level - 1) * 25)) + "%";
		tableController.GetItem(actualRowIndex, 5).m_gameObject.GetComponentInChildren<Image>().sprite = spec2 == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE) : spec2.m_gameDBSkill.Entry.CustomIconLightBackgroundAssetRef != null ? IconManager.Instance.GetIcon(spec2.m_gameDBSkill.Entry.CustomIconLightBackgroundAssetRef.XmlID) : IconManager.Instance.GetIcon(spec2.m_gameDBSkill.Entry.IconIndex + 1);

		// The shift icon depends on two things: whether the shift is DAY, and whether the employee
		// has a work desk. Every employee without a desk gets the same icon whatever the shift.
		if (employeeComponent.m_state.m_shift == Shift.DAY)
		{
			tableController.GetItem(actualRowIndex, 6).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(employeeComponent.m_state.m_workDesk != null ? 103 : 213);
		}
		else
		{
			tableController.GetItem(actualRowIndex, 6).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(employeeComponent.m_state.m_workDesk != null ? 104 : 213);
		}

		// Supervisor
		if (employeeComponent.m_state.m_supervisor != null && employeeComponent.m_state.m_supervisor.GetEntity() != null)
		{
			tableController.GetItem(actualRowIndex, 7).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(130);
			tableController.GetItem(actualRowIndex, 7).m_gameObject.GetComponentInChildren<Text>().text = employeeComponent.m_state.m_supervisor.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		}
		else
		{
			tableController.GetItem(actualRowIndex, 7).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
			tableController.GetItem(actualRowIndex, 7).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
		}
		tableController.GetItem(actualRowIndex, 8).m_gameObject.GetComponentInChildren<Text>().text = employee.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage();

		tableController.GetItem(actualRowIndex, 9).m_gameObject.GetComponentInChildren<Text>().text = "$" + employee.GetComponent<EmployeeComponent>().m_state.m_salary;

		// Days employed counts the start day itself: 1 - startDay + today. A start on day 10
		// viewed on day 12 shows 3. SortEmployedDays uses the same formula.
		tableController.GetItem(actualRowIndex, 10).m_gameObject.GetComponentInChildren<Text>().text = (1 - employee.GetComponent<EmployeeComponent>().m_state.m_startDay + DayTime.Instance.GetDay()) + StringTable.GetInstance().GetLocalizedText("DAY_ABBREVIATION");

		// Satisfaction gauge with a maximum of 100, read through GetTotalSatisfaction.
		// SortSatisfaction compares the m_totalSatisfaction field instead.
		tableController.GetItem(actualRowIndex, 11).m_gameObject.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);

		// Only entities with a BehaviorDoctor component get a rating percentage. Everyone else
		// shows the localized DESC_NONE text.
		string docScoreString = StringTable.GetInstance().GetLocalizedText("DESC_NONE");
		BehaviorDoctor docBehavior = employee.GetComponent<BehaviorDoctor>();
		if (docBehavior != null)
		{
			docScoreString = docBehavior.GetAveragePatientScore() + "%";
		}
		tableController.GetItem(actualRowIndex, 12).m_gameObject.GetComponentInChildren<Text>().text = docScoreString;

		bool hasPathology = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
		if (hasPathology == true)
		{
			// The training icon is set every refresh, switching back to ICON_NONE when the
			// employee no longer needs training.
			tableController.GetItem(actualRowIndex, 13).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(employee.GetComponent<EmployeeComponent>().ShouldGoToTraining() ? 2535 : IconManager.ICON_NONE);

			GameObject icon = tableController.GetItem(actualRowIndex, 13).m_gameObject;
			if (employee.GetComponent<EmployeeComponent>().ShouldGoToTraining() == true)
			{
				// The hover tooltip component is added lazily the first time an employee in this
				// row needs training, and it stays on the row object afterwards.
				if (icon.GetComponent<HoverTooltipDelay>() == null)
				{
					icon.AddComponent<HoverTooltipDelay>();
				}
				if (icon.GetComponent<HoverTooltipDelay>() != null)
				{
					if (icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() == true)
					{
						TrainingData trainingData = employeeComponent.m_state.m_trainingData;
						// Reads the first entry of m_trainingSkillsToTrain, so at least one skill
						// must be listed whenever ShouldGoToTraining is true and the tooltip
						// shows. The second argument is the remaining hours.
						String[] errorItems = { StringTable.GetInstance().GetLocalizedText(trainingData.m_trainingSkillsToTrain[0].Entry.DatabaseID.ToString()), trainingData.m_trainingRemainingHours.ToString() };
						TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("DLC_TOOLTIP_STAFF_IN_TRAINING", errorItems);
					}
				}
			}
		}
	}

	/// <summary>
	/// Receives a data index from the TableController and selects the entity at that same position
	/// in m_characters. An index outside the list selects nothing.
	/// </summary>
	public void OnRowSelected(int indexToSelect)
	{
		int actualIndex = 0;
		if (m_characters != null)
		{
			for (int i = 0; i < m_characters.Count; i++)
			{
				// actualIndex always equals i, so at most one entity matches and is selected.
				if (actualIndex == indexToSelect) // if this is the index we selected
				{
					Entity selectedEmployee = m_characters[i].GetEntity();
					SelectCharacter(selectedEmployee);
				}
				actualIndex++;
			}
		}
	}

	/// <summary>
	/// Opens the character panel only while this object is the table's listener and a panel is
	/// assigned. In any other case the warning below is logged.
	/// </summary>
	private void SelectCharacter(Entity character)
	{
		if (m_characterPanelController != null && GetComponent<TableController>().GetTableSelectionListener() is EmployeesTable)
		{
			m_characterPanelController.GetComponent<CharacterPanelController>().Character = character;
			m_characterPanelController.SetActive(true);
			// Activates the panel before moving it to the front, so a hidden panel becomes visible
			// on top.
			m_characterPanelController.GetComponent<DraggablePanelController>().MoveToFront();
		}
		else
		{
			Debug.LogWarning("TODO plug in m_characterPanelController in " + gameObject.name);
		}

	}

	/// <summary>
	/// Activates only the background at index and deactivates all others. An index outside the
	/// array deactivates every background.
	/// </summary>
	public void SetBackGroundForButton(int index)
	{
		for (int i = 0; i < m_buttonBackgrounds.Length; i++)
		{
			m_buttonBackgrounds[i].SetActive(i == index);
		}
	}

	/// <summary>
	/// Starts from the localized occupation entry. Doctors and nurses instead get a title looked up
	/// by their level in the static per-level arrays, so m_level must be a valid index into those
	/// arrays.
	/// </summary>
	private string GetJobTitle(Entity employee)
	{
		string jobTitle = StringTable.GetInstance().GetLocalizedText(employee.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry);
		if (employee.GetComponent<BehaviorDoctor>() != null)
		{
			jobTitle = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsDoctor[employee.GetComponent<EmployeeComponent>().m_state.m_level]);
		}
		else if (employee.GetComponent<BehaviorNurse>() != null)
		{
			jobTitle = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsNurse[employee.GetComponent<EmployeeComponent>().m_state.m_level]);
		}
		return jobTitle;
	}

	/// <summary>
	/// Dispatches on the controller's sorting type. DEFAULT, NONE and any unlisted type leave
	/// m_characters in the group order FillData built. List.Sort is not stable, so employees with
	/// equal keys may change order between refreshes.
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
			case TableController.SortingType.OCCUPATION:
				SortOccupation();
				break;
			case TableController.SortingType.LEVEL:
				SortLevel();
				break;
			case TableController.SortingType.SPEC1:
				SortSpec1();
				break;
			case TableController.SortingType.SPEC2:
				SortSpec2();
				break;
			case TableController.SortingType.SHIFT:
				SortShifts();
				break;
			case TableController.SortingType.AGE:
				SortAge();
				break;
			case TableController.SortingType.SALARY:
				SortSalary();
				break;
			case TableController.SortingType.EMPLOYED:
				SortEmployedDays();
				break;
			case TableController.SortingType.SATISFACTION:
				SortSatisfaction();
				break;
			case TableController.SortingType.RATING:
				SortDocRating();
				break;
			case TableController.SortingType.TRAINING:
				SortTraining();
				break;
		}
	}

	/// <summary>
	/// Each ascending and descending pair below differs only in which argument is compared first.
	/// </summary>
	private void SortNames()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// Compares the localized text of each entity's Name with the culture-sensitive
					// string.Compare.
					return string.Compare(StringTable.GetInstance().GetLocalizedText(character1.GetEntity().Name), StringTable.GetInstance().GetLocalizedText(character2.GetEntity().Name));
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					return string.Compare(StringTable.GetInstance().GetLocalizedText(character2.GetEntity().Name), StringTable.GetInstance().GetLocalizedText(character1.GetEntity().Name));
				});
				break;
		}
	}

	private void SortOccupation()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// Sorts by the same title text GetJobTitle puts in column 2, so the
					// level-based titles of doctors and nurses sort by their text, not by their
					// level.
					return string.Compare(GetJobTitle(character1.GetEntity()), GetJobTitle(character2.GetEntity()));
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					return string.Compare(GetJobTitle(character2.GetEntity()), GetJobTitle(character1.GetEntity()));
				});
				break;
		}
	}

	private void SortLevel()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					if (character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level > character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level)
					{
						return 1;
					}
					if (character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level > character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level)
					{
						return -1;
					}
					return 0;
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					if (character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level > character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level)
					{
						return 1;
					}
					if (character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level > character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level)
					{
						return -1;
					}
					return 0;
				});
				break;
		}
	}

	private void SortSpec1()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// A missing first specialisation is counted as -1, so in ascending order it
					// sorts before every non-negative level and in descending order after all of
					// them.
					Skill skill1 = character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1;
					Skill skill2 = character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1;
					float skillValue1 = skill1 == null ? -1 : skill1.m_level;
					float skillValue2 = skill2 == null ? -1 : skill2.m_level;
					return skillValue1.CompareTo(skillValue2);
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					Skill skill1 = character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1;
					Skill skill2 = character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1;
					float skillValue1 = skill1 == null ? -1 : skill1.m_level;
					float skillValue2 = skill2 == null ? -1 : skill2.m_level;
					return skillValue2.CompareTo(skillValue1);
				});
				break;
		}
	}

	private void SortSpec2()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// Same rule as SortSpec1, applied to the second specialisation.
					Skill skill1 = character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2;
					Skill skill2 = character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2;
					float skillValue1 = skill1 == null ? -1 : skill1.m_level;
					float skillValue2 = skill2 == null ? -1 : skill2.m_level;
					return skillValue1.CompareTo(skillValue2);
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					Skill skill1 = character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2;
					Skill skill2 = character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2;
					float skillValue1 = skill1 == null ? -1 : skill1.m_level;
					float skillValue2 = skill2 == null ? -1 : skill2.m_level;
					return skillValue2.CompareTo(skillValue1);
				});
				break;
		}
	}

	private void SortShifts()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// In ascending order, an employee without a work desk is treated as greater,
					// so desk-less employees go after those with a desk. If both have no desk,
					// they compare equal.
					if (character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_workDesk == null)
					{
						return character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_workDesk == null ? 0 : 1;
					}
					if (character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_workDesk == null)
					{
						return -1;
					}
					return character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift.CompareTo(character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift);
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				// In descending order the desk rule is mirrored: an employee without a work desk
				// sorts before those with one. Employees with desks are ordered by their Shift
				// value in reverse.
				m_characters.Sort((character1, character2) =>
				{
					if (character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_workDesk == null)
					{
						return character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_workDesk == null ? 0 : 1;
					}
					if (character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_workDesk == null)
					{
						return -1;
					}
					// Compares the Shift enum values, so the order follows the enum's underlying
					// numbers.
					return character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift.CompareTo(character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift);
				});
				break;
		}
	}

	private void SortAge()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// Orders by m_age, even though this is the sort attached to the gender column.
					if (character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age)
					{
						return 1;
					}
					if (character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age)
					{
						return -1;
					}
					return 0;
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					if (character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age)
					{
						return 1;
					}
					if (character1.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > character2.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age)
					{
						return -1;
					}
					return 0;
				});
				break;
		}
	}

	private void SortSalary()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					if (character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_salary > character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_salary)
					{
						return 1;
					}
					if (character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_salary > character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_salary)
					{
						return -1;
					}
					return 0;
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					if (character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_salary > character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_salary)
					{
						return 1;
					}
					if (character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_salary > character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_salary)
					{
						return -1;
					}
					return 0;
				});
				break;
		}
	}

	private void SortEmployedDays()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// Uses the same inclusive day count as column 10. Since the current day is
					// added to both sides, the result matches ordering by start day in reverse.
					int age1 = 1 - character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_startDay + DayTime.Instance.GetDay();
					int age2 = 1 - character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_startDay + DayTime.Instance.GetDay();
					if (age1 > age2)
					{
						return 1;
					}
					if (age2 > age1)
					{
						return -1;
					}
					return 0;
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					int age1 = 1 - character1.GetEntity().GetComponent<EmployeeComponent>().m_state.m_startDay + DayTime.Instance.GetDay();
					int age2 = 1 - character2.GetEntity().GetComponent<EmployeeComponent>().m_state.m_startDay + DayTime.Instance.GetDay();
					if (age2 > age1)
					{
						return 1;
					}
					if (age1 > age2)
					{
						return -1;
					}
					return 0;
				});
				break;
		}
	}

	private void SortSatisfaction()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					if (character1.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction > character2.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction)
					{
						return 1;
					}
					if (character2.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction > character1.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction)
					{
						return -1;
					}
					return 0;
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					if (character2.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction > character1.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction)
					{
						return 1;
					}
					if (character1.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction > character2.GetEntity().GetComponent<MoodComponent>().m_totalSatisfaction)
					{
						return -1;
					}
					return 0;
				});
				break;
		}
	}

	private void SortDocRating()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// Non-doctors get 120 when ascending and -1 when descending, which places them
					// after doctors in both orders as long as doctor scores stay between those two
					// values.
					float rating1 = character1.GetEntity().GetComponent<BehaviorDoctor>() == null ? 120f : character1.GetEntity().GetComponent<BehaviorDoctor>().GetAveragePatientScore();
					float rating2 = character2.GetEntity().GetComponent<BehaviorDoctor>() == null ? 120f : character2.GetEntity().GetComponent<BehaviorDoctor>().GetAveragePatientScore();
					return rating1.CompareTo(rating2);
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					float rating1 = character1.GetEntity().GetComponent<BehaviorDoctor>() == null ? -1f : character1.GetEntity().GetComponent<BehaviorDoctor>().GetAveragePatientScore();
					float rating2 = character2.GetEntity().GetComponent<BehaviorDoctor>() == null ? -1f : character2.GetEntity().GetComponent<BehaviorDoctor>().GetAveragePatientScore();
					return rating2.CompareTo(rating1);
				});
				break;
		}
	}

	private void SortTraining()
	{
		switch (GetComponent<TableController>().m_sortingOrder)
		{
			case TableController.SortingOrder.ASCENDING:
				m_characters.Sort((character1, character2) =>
				{
					// bool.CompareTo treats false as less than true. The arguments are swapped, so
					// "ascending" puts employees who should go to training first, and "descending"
					// puts them last.
					return character2.GetEntity().GetComponent<EmployeeComponent>().ShouldGoToTraining().CompareTo(character1.GetEntity().GetComponent<EmployeeComponent>().ShouldGoToTraining());
				});
				break;

			case TableController.SortingOrder.DESCENDING:
				m_characters.Sort((character1, character2) =>
				{
					return character1.GetEntity().GetComponent<EmployeeComponent>().ShouldGoToTraining().CompareTo(character2.GetEntity().GetComponent<EmployeeComponent>().ShouldGoToTraining());
				});
				break;
		}
	}
}
