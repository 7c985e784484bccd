/*
 * Shows a department's readiness as three rows of status icons: clinic, hospitalization and
 * surgery. UpdateDepartment first gives the three SegmentController grids their fixed shapes, once
 * per panel. It then rewrites every item from the department's persistent validity data. Each
 * check becomes a green checked icon or a red unchecked icon with a localized tooltip, and a
 * section the department type lacks is filled with gray placeholders. All items are disabled, so
 * the panel only reports state.
 */
using UnityEngine;
using Solrelix;

public class DepartmentValidationPanel : MonoBehaviour {

	public GameObject m_clinicSegmentStatic;
	public GameObject m_hospitalizationSegmentStatic;
	public GameObject m_surgerySegmentStatic;

	/// <summary>
	/// To avoid unnecessary GetComponent calls
	/// </summary>
	private bool m_initialized;

	/// <summary>
	/// UpdateLayout runs first so each grid is shaped before FillData writes item indices into it;
	/// the panel reads department state only when this is called.
	/// </summary>
	public void UpdateDepartment(Department department)
	{
		UpdateLayout(department);
		FillData(department);
	}

	private void UpdateLayout(Department department)
	{
		// Layouts are set on the first call only; later calls, even for another department, reuse
		// the same grid shapes and only overwrite the items.
		if(m_initialized) return;

		m_clinicSegmentStatic.GetComponent<SegmentController>().SetLayout(2,2);
		m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetLayout(4,4);
		m_surgerySegmentStatic.GetComponent<SegmentController>().SetLayout(2,2);

		m_initialized = true;
	}

	private void FillData(Department department)
	{
		// Departments with a clinic are judged on outpatient rooms and at least one outpatient
		// doctor; the other branch fills the same two clinic slots from general room validity and
		// the lab specialist count instead.
		if(department.GetDepartmentType().NoClinic == false)
		{
			bool roomsFilled = department.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms;
			bool staffFilled = department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0;

			// Every icon is passed as its IconManager constant minus one, and SetSegmentToNone
			// does the same, so that offset has to match across all SetItem calls in this class.
			m_clinicSegmentStatic.GetComponent<SegmentController>().SetItem(0,
				(roomsFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_EQUIPMENT"),
				roomsFilled ? Color.green : Color.red);

			m_clinicSegmentStatic.GetComponent<SegmentController>().SetItem(1,
				(staffFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_STAFF"),
				staffFilled ? Color.green : Color.red);
		}
		else
		{
			bool equipmentFilled = department.m_departmentPersistentData.m_roomsValid;
			bool staffFilled = department.m_departmentPersistentData.m_labSpecialists.Count > 0;

			m_clinicSegmentStatic.GetComponent<SegmentController>().SetItem(0,
				(equipmentFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_EQUIPMENT"),
				equipmentFilled ? Color.green : Color.red);
			
			m_clinicSegmentStatic.GetComponent<SegmentController>().SetItem(1,
				(staffFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_STAFF"),
				staffFilled ? Color.green : Color.red);
		}

		// A department type with a first doctor specialization gets four inpatient checks in slots
		// 0 to 3; without one, all four slots go gray.
		if(department.GetDepartmentType().FirstDoctorSpecialization != null)
		{
			bool roomsFilled = department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms;
			m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetItem(0,
				(roomsFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_EQUIPMENT"),
				roomsFilled ? Color.green : Color.red);

			bool stretchersFilled = department.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount > 0;
			m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetItem(1,
				(stretchersFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_STRETCHERS"),
				stretchersFilled ? Color.green : Color.red);
	
			// A shift needs both roles: for example, 2 day doctors and 0 day nurses gives false,
			// which shows a red unchecked icon.
			bool dayShiftFilled = department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay > 0
									&& department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay > 0;
			m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetItem(2,
				(dayShiftFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_DAY_SHIFT"),
				dayShiftFilled ? Color.green : Color.red);
			
			bool nightShiftFilled = department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight > 0
									&& department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight > 0;			
			m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetItem(3,
				(nightShiftFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_NIGHT_SHIFT"),
				nightShiftFilled ? Color.green : Color.red);
		}
		else
		{
			// Clears exactly the four slots the other branch would write, so no icon from a
			// previously shown department remains.
			for(int i = 0; i < 4; i++)
			{
				SetSegmentToNone(m_hospitalizationSegmentStatic, i);
			}
		}

		// Only a surgery specialization enables the two surgery checks; otherwise slots 0 and 1
		// become gray placeholders.
		if(department.GetDepartmentType().SurgerySpecialization != null)
		{
			bool surgeryRoomsFilled = department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms; //inpatient yes, surgery equipment
			m_surgerySegmentStatic.GetComponent<SegmentController>().SetItem(0,
				(surgeryRoomsFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_SURGERY_EQUIPMENT"),
				surgeryRoomsFilled ? Color.green : Color.red);

			bool surgeryStaffFilled = department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff; 
			m_surgerySegmentStatic.GetComponent<SegmentController>().SetItem(1,
				(surgeryStaffFilled ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("TOOLTIP_SURGERY_STAFF"),
				surgeryStaffFilled ? Color.green : Color.red);
			
			//Special case
			if(m_surgerySegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(1).ShouldShowToolTip())
			{
				// While the staff item's hover tooltip is showing, its text is replaced with the
				// details key right after SetItem set the short tooltip; because this runs on
				// every refresh, the override is reapplied each time.
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_SURGERY_STAFF_DETAILS", null);
			}
		}
		else
		{
			SetSegmentToNone(m_surgerySegmentStatic, 0);
			SetSegmentToNone(m_surgerySegmentStatic, 1);
		}
	}


	/// <summary>
	/// Puts a gray, disabled placeholder with the localized SEGMENT_NONE tooltip into one slot of
	/// the given grid.
	/// </summary>
	private void SetSegmentToNone(GameObject segment, int index)
	{
		segment.GetComponent<SegmentController>().SetItem(index,
				(IconManager.ICON_NONE) - 1,
				SegmentItemInteractivity.DISABLED,
				StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE"),
				Color.gray);
	}
}
