/*
 * Fills one department row in the management list. The parent calls UpdateDepartment each frame
 * with the department. That call stores a pointer to it and writes profit, cure ratio, staff
 * count, hospitalized count, reputation stars and a validation icon with its tooltips. Init wires
 * the row's close button to CloseDepartment, which toggles the stored department's closed state,
 * so UpdateDepartment must have run before the button is used.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class HospitalManagementDepartmentInfoController : MonoBehaviour
{
	public void Init(Solrelix.Department department)
	{
		this.m_deleteButton.GetComponent<IconButtonController>().SetOnClickedDelegate(new IconButtonController.IconButtonOnClickDelegate(this.CloseDepartment));
	}

	public void UpdateDepartment(Solrelix.Department department, HospitalManagementDepartmentInfoController.DeleteDepartmentButtonDelegate deleteDepartmentButtonDelegate, int index)
	{
		this.m_department = (GLib.EntityIDPointer<Solrelix.Department>)department;
		this.m_deleteDepartmentButtonDelegate = deleteDepartmentButtonDelegate;
		// Profit comes from the statistics computed for the current game day.
		Solrelix.DailyStatistics computedStatistics = department.GetComputedStatistics(Solrelix.DayTime.Instance.GetDay());
		this.m_icon.GetComponent<IconButtonController>().SetIcon(department.GetDepartmentType().IconID);
		this.m_name.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry);
		UIManager.UpdateFont(this.m_name);
		this.m_textProfit.GetComponent<Text>().text = "$" + computedStatistics.m_runningProfit;
		// Cured reads treated over all patients seen today, e.g. 3 treated and 2 untreated gives
		// 3/5.
		this.m_textCured.GetComponent<Text>().text = string.Concat(new object[]
		{
			department.m_departmentPersistentData.m_todaysStatistics.m_treatedPatients,
			"/",
			department.m_departmentPersistentData.m_todaysStatistics.m_treatedPatients + department.m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients
		});
		// Staff is the sum of doctors, nurses and lab specialists.
		this.m_textDoctors.GetComponent<Text>().text = (department.m_departmentPersistentData.m_doctors.Count + department.m_departmentPersistentData.m_nurses.Count + department.m_departmentPersistentData.m_labSpecialists.Count).ToString();
		this.m_textHospitalized.GetComponent<Text>().text = department.GetHospitalizedPatientCount() + "/" + department.GetValidObjectCount("hospitalization");
		this.m_deleteButton.GetComponent<IconButtonController>().SetIcon((!department.IsClosed()) ? 88 : 89);
		// Reputation is scaled to a 0 to 100 gauge and truncated, e.g. 0.756 becomes 75.
		this.m_gaugeStars.GetComponentInChildren<GaugeIconsController>().SetValues((int)(department.m_departmentPersistentData.m_todaysStatistics.m_reputation * 100f), 100);
		bool isIcu = false;
		bool isRadiology = false;
		// Radiology is valid with a working clinic alone and ICU with working hospitalization
		// alone. Every other type needs both. The two flags steer the tooltip text below.
		if (department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
		{
			isRadiology = true;
			this.m_validationIcon.GetComponent<IconController>().SetIcon((!department.HasWorkingClinic()) ? IconManager.ICON_WARNING_RED : IconManager.ICON_CHECKED);
		}
		else if (department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
		{
			isIcu = true;
			this.m_validationIcon.GetComponent<IconController>().SetIcon((!department.HasWorkingHospitalization()) ? IconManager.ICON_WARNING_RED : IconManager.ICON_CHECKED);
		}
		else
		{
			this.m_validationIcon.GetComponent<IconController>().SetIcon((!department.HasWorkingClinic() || !department.HasWorkingHospitalization()) ? IconManager.ICON_WARNING_RED : IconManager.ICON_CHECKED);
		}
		// The tooltip is chosen from the icon just set, so it matches the current check.
		if (this.m_validationIcon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
		{
			if (this.m_validationIcon.GetComponent<IconController>().m_iconIndex == IconManager.ICON_CHECKED)
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK", null);
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder();
				if (isRadiology)
				{
					TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_BROKEN_CLINIC", null);
				}
				else if (isIcu)
				{
					TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_BROKEN_HOSPITALIZATION", null);
				}
				else
				{
					// For other departments each broken part adds its own message, with a newline
					// after the clinic message, so both can show at once.
					if (!department.HasWorkingClinic())
					{
						stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_BROKEN_CLINIC", new string[0]));
						stringBuilder.Append("\n");
					}
					if (!department.HasWorkingHospitalization())
					{
						stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_BROKEN_HOSPITALIZATION", new string[0]));
					}
					TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(stringBuilder.ToString(), true);
				}
			}
		}
		// While the stars are hovered, the prestige tooltip gets a title, a description and the
		// stored department.
		if (this.m_gaugeStars.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
		{
			GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipPrestigeDepartment>();
			tooltip.GetComponent<TooltipPrestigeDepartment>().UpdateData(StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE", new string[0]), 14, StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE_DEPARTMENT_DESCRIPTION", new string[0]), TextAnchor.UpperCenter, this.m_department.GetEntity());
		}
	}

	private void CloseDepartment()
	{
		// Flips between closed and open, then sets the button icon from the new state: 89 when
		// closed, 88 when open.
		this.m_department.GetEntity().SetClosed(!this.m_department.GetEntity().IsClosed());
		this.m_deleteButton.GetComponent<IconButtonController>().SetIcon((!this.m_department.GetEntity().IsClosed()) ? 88 : 89);
	}

	public GameObject m_icon;

	public GameObject m_name;

	public GameObject m_textProfit;

	public GameObject m_textCured;

	public GameObject m_textDoctors;

	public GameObject m_textHospitalized;

	public GameObject m_deleteButton;

	public GameObject m_validationIcon;

	public GameObject m_gaugeStars;

	private GLib.EntityIDPointer<Solrelix.Department> m_department;

	private HospitalManagementDepartmentInfoController.DeleteDepartmentButtonDelegate m_deleteDepartmentButtonDelegate;

	public delegate void DeleteDepartmentButtonDelegate();
}
