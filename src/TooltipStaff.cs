/*
 * Fills the staff tooltip from one employee entity: name and portrait, shift icon, salary,
 * satisfaction gauge, two specialization slots, department icon, and an occupation line with a
 * level gauge. The role is found by testing for doctor, nurse, lab specialist and janitor behavior
 * components in that order. The first match picks which of the four level gauges SetLevelGauge
 * leaves visible and, for doctors and nurses, a level-based occupation title. Afterwards, the
 * tooltip is placed at the mouse and raised above its siblings.
 */
using System;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

// Shows a tooltip with information about a staff member.
public class TooltipStaff : TooltipBase
{
    public GameObject m_textStaffName;
	public GameObject m_textSpecialization1;
	public GameObject m_textSpecialization2;
	public GameObject m_textOccupation;
	public GameObject m_textSalary;    
    public GameObject m_staffIcon;
	public GameObject m_shiftIcon;
    public GameObject m_specializationIcon1;
    public GameObject m_specializationIcon2;
    public GameObject m_departementsIcon;
    public GameObject m_gaugeSatisfaction;
	public GameObject m_gaugeLevelDoctor;
	public GameObject m_gaugeLevelNurse;
	public GameObject m_gaugeLevelLabSpecialist;
	public GameObject m_gaugeLevelJanitor;

	public void UpdateData(Entity employee)
	{
	    CharacterPersonalInfoComponent characterPersonalInfoComponent = employee.GetComponent<CharacterPersonalInfoComponent>();
	    EmployeeComponent employeeComponent = employee.GetComponent<EmployeeComponent>();

	    m_textStaffName.GetComponent<Text>().text = characterPersonalInfoComponent.m_personalInfo.GetFullName();
	    UIManager.UpdateFont(m_textStaffName);
	    m_staffIcon.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(employee).GetTexture();
	    
		// Current Shift			
		if (employeeComponent.m_state.m_shift == Shift.DAY)
		{
			m_shiftIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(85);
		}
		else
		{
			m_shiftIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(87);
		}		
	    m_staffIcon.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(employee).GetTexture();
	    // The salary is appended after the dollar sign with no number formatting.
	    m_textSalary.GetComponent<Text>().text = "$ " + employeeComponent.m_state.m_salary;
	    
	    // Satisfaction meter
		m_gaugeSatisfaction.GetComponent<GaugeIconsController>().SetValues(employee.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);
	    
		Skill special1 = employeeComponent.m_state.m_skillSet.m_specialization1;
		Skill special2 = employeeComponent.m_state.m_skillSet.m_specialization2;
		
		// A specialization level is shown as (level - 1) * 25 percent, so level 1 reads 0% and
		// level 3 reads 50%. An empty slot shows the none text.
		m_textSpecialization1.GetComponent<Text>().text = special1 == null ? 
		    StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : 
		    ((int) ((special1.m_level - 1) * 25)) + "%";

		// The icon prefers the skill's custom asset, looked up by its XmlID, and falls back to the
		// numeric IconIndex. An empty slot uses ICON_NONE_WHITE.
		m_specializationIcon1.GetComponent<Image>().sprite = special1 == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE) :
			special1.m_gameDBSkill.Entry.CustomIconAssetRef != null ? IconManager.Instance.GetIcon(special1.m_gameDBSkill.Entry.CustomIconAssetRef.XmlID) : IconManager.Instance.GetIcon(special1.m_gameDBSkill.Entry.IconIndex);

	    m_textSpecialization2.GetComponent<Text>().text = special2 == null ? 
	        StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : 
	        ((int) ((special2.m_level - 1) * 25)) + "%";

	    // Slot 2 follows slot 1's rules. The department icon below likewise prefers its custom
	    // dark-background asset and otherwise uses IconID + 1.
	    m_specializationIcon2.GetComponent<Image>().sprite = special2 == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE) :
		    special2.m_gameDBSkill.Entry.CustomIconAssetRef != null ? IconManager.Instance.GetIcon(special2.m_gameDBSkill.Entry.CustomIconAssetRef.XmlID) : IconManager.Instance.GetIcon(special2.m_gameDBSkill.Entry.IconIndex);
	    
	    // Departments
	    m_departementsIcon.GetComponent<Image>().sprite =
		    employeeComponent.m_state.m_department.GetEntity().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef != null
			    ? IconManager.Instance.GetIcon(employeeComponent.m_state.m_department.GetEntity().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef.XmlID)
			    : IconManager.Instance.GetIcon(employeeComponent.m_state.m_department.GetEntity().GetDepartmentType().IconID + 1);
	    
		// The occupation text defaults to the personal-info occupation. Only doctors and nurses
		// replace it with a title indexed by m_level, so those arrays need an entry for every
		// level such an employee can have.
		String occupationString = StringTable.GetInstance().GetLocalizedText(characterPersonalInfoComponent.m_personalInfo.m_occupation.Entry);
		// Exactly one gauge is switched on per matched role. With no matching behavior,
		// SetLevelGauge is not called and the gauges keep their current visibility.
		if (employee.GetComponent<BehaviorDoctor>() != null) 
		{			
			occupationString = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level]);
			SetLevelGauge(true, false, false, false);
			// The doctor level gauge has 5 steps, while the nurse, lab specialist and janitor
			// gauges below have 3.
			m_gaugeLevelDoctor.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 5);
		} 
		else if (employee.GetComponent<BehaviorNurse>() != null) 
		{			
			occupationString = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level]);
			SetLevelGauge(false, true, false, false);
			m_gaugeLevelNurse.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 3);
		} 
		else if (employee.GetComponent<BehaviorLabSpecialist>() != null) 
		{
			SetLevelGauge(false, false, true, false);
			m_gaugeLevelLabSpecialist.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 3);
		} 
		else if (employee.GetComponent<BehaviorJanitor>() != null) 
		{		
			SetLevelGauge(false, false, false, true);
			m_gaugeLevelJanitor.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 3);
		}
	    m_textOccupation.GetComponent<Text>().text = occupationString;

		SetPositionToMouse();		
		KeepActive();
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}

	/// <summary>
	/// Sets each level gauge's active state from its flag; UpdateData passes exactly one true, so
	/// only the matching role's gauge shows.
	/// </summary>
	public void SetLevelGauge(bool doctorOn, bool nurseOn, bool labSpecialistOn, bool janitor)
	{		
		m_gaugeLevelDoctor.SetActive(doctorOn);
		m_gaugeLevelNurse.SetActive(nurseOn);
		m_gaugeLevelLabSpecialist.SetActive(labSpecialistOn);
		m_gaugeLevelJanitor.SetActive(janitor);
	}
}
