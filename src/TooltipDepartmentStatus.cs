/*
 * Turns a department's validity data into six checkbox icons: outpatient rooms, outpatient
 * doctors, inpatient rooms, day shift, night shift and stretchers. Each shows icon 186 when its
 * requirement is met and 187 otherwise, then the fixed-size tooltip is placed at the mouse and
 * raised above its siblings.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class TooltipDepartmentStatus : TooltipBase {
	public GameObject m_outpatientEquipmentCheckbox;
	public GameObject m_outpatientStaffCheckbox;
	public GameObject m_hospitalizationEquipmentCheckbox;
	public GameObject m_hospitalizationDayShiftCheckbox;
	public GameObject m_hospitalizationNightShiftCheckbox;
	public GameObject m_hospitalizationStretchersCheckbox;


	public void UpdateData(Solrelix.Department department ){

		m_outpatientEquipmentCheckbox.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms      ? 186 : 187);
		m_outpatientStaffCheckbox.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0 ? 186 : 187);


		m_hospitalizationEquipmentCheckbox.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms ? 186 : 187);
		// A shift counts as staffed only when both the doctor count and the nurse count are above
		// zero, so one doctor with zero nurses gives 187.
		m_hospitalizationDayShiftCheckbox.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay > 0 && department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay > 0 ? 186 : 187);
		m_hospitalizationNightShiftCheckbox.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight > 0 && department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight > 0 ? 186 : 187);
		m_hospitalizationStretchersCheckbox.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount > 0 ? 186 : 187);

		SetPositionToMouse();
		KeepActive();
		// Making it the parent's last child draws it over the other UI siblings.
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
