/*
 * Drives the department staff panel. Init adds a segmented panel controller, lays out the chief
 * doctor and chief nurse segments, wires their selection buttons and makes the certainty gauge
 * write its clicked value back into the department. Each UpdateEmployees call rebuilds the segment
 * layout and listeners only when chief doctor presence or doctor/nurse availability has changed
 * since the previous call, or on the first call. Names, portrait, level, tooltips, the certainty
 * gauge and the averaged need gauges are refreshed on every call. The availability flags seen last
 * are kept in fields so that the next call can compare against them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class DepartmentEmployeePanelController : MonoBehaviour
{
	public DepartmentPanelController m_parent;

	public GameObject m_certaintyPanelCertaintyGauge;

	public GameObject m_gaugeDoctors;
	public GameObject m_gaugeNurses;
	public GameObject m_gaugeSpecialists;
	public GameObject m_gaugeJanitors;
	
	public GameObject m_needsPanelGaugeHunger;
	public GameObject m_needsPanelGaugeBladder;
	public GameObject m_needsPanelGaugeRest;
	public GameObject m_needsPanelGaugeSatisfaction;
	
	public GameObject m_chiefDoctorSegmentStatic;
	public GameObject m_chiefNurseSegmentStatic;
    public GameObject m_certaintySegmentStatic;

	public GameObject m_selectChiefDoctorPanel;
	public GameObject m_selectChiefNursePanel;

	/// <summary>
	/// These flags hold the values seen on the previous UpdateEmployees call; a difference from the
	/// current department triggers a rebuild.
	/// </summary>
	private Boolean m_hasChiefDoctor;
	private Boolean m_hasChiefNurse;

	private Boolean m_hasAnyDoctor;
	private Boolean m_hasAnyNurse;

	/// <summary>
	/// False until the first rebuild, so the first UpdateEmployees call always builds the layout.
	/// </summary>
	private Boolean m_initialized;

	public void Init(DepartmentPanelController parent)
	{
		m_parent = parent;

		SegmentedPanelController segmentedPanelController = gameObject.AddComponent<SegmentedPanelController>();
		segmentedPanelController.Init();
		segmentedPanelController.SetSegmentCount(5);

		// Both chief segments start with one item each; UpdateEmployees later sets the chief
		// doctor item to 0 or 1.
		m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetLayout(1, 1);
		m_chiefNurseSegmentStatic.GetComponent<SegmentController>().SetLayout(1, 1);
		
		GetComponent<SegmentedPanelController>().UpdateSegments();

		AddSeletionListeners();

		// The delegate reads m_parent.m_department when the gauge is clicked, not now; a click at
		// 0.754 stores (Int32)75.4 = 75.
		m_certaintyPanelCertaintyGauge.GetComponent<GaugeCircularController>().SetOnClickedDelegate(
				(Single value) => { m_parent.m_department.m_departmentPersistentData.m_thresholdOfCertainty = (Int32)(100.0f * value); });
	}

	public void UpdateEmployees(Department department)
	{
		Boolean hasChiefDoctor = department.m_departmentPersistentData.m_chiefDoctor != (GLib.Entity)null;
		Boolean hasAnyDoctor = department.m_departmentPersistentData.m_doctors.Count > 0;
		Boolean hasAnyNurse = department.m_departmentPersistentData.m_nurses.Count > 0;

		if (m_hasChiefDoctor != hasChiefDoctor ||
			hasAnyDoctor != m_hasAnyDoctor ||
		    hasAnyNurse != m_hasAnyNurse ||
			!m_initialized)
		{
			// The chief doctor slot holds an item only when a chief exists, and it is marked
			// inactive when the department has no doctors at all.
			m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().m_itemCount = hasChiefDoctor ? 1 : 0;
			m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetInactive(!hasAnyDoctor);
			m_chiefNurseSegmentStatic.GetComponent<SegmentController>().SetInactive(!hasAnyNurse);

			GetComponent<SegmentedPanelController>().UpdateSegments();

			m_initialized = true;

			// The layout is set again after UpdateSegments so the item count matches the chief
			// doctor's presence.
			m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetLayout(hasChiefDoctor ? 1 : 0, 1);

			// Listeners are attached again after the layout change; AddSeletionListeners clears
			// the old ones first, so repeated rebuilds leave one handler per button.
			AddSeletionListeners();
		}

		if (hasChiefDoctor)
		{
			GLib.Entity chiefDoctor = department.m_departmentPersistentData.m_chiefDoctor.GetEntity();

			// The chief doctor's name, portrait and level (out of 5) are refreshed on every call,
			// not only when the layout is rebuilt.
			m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = chiefDoctor.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

			m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(chiefDoctor).GetTexture();

			m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(chiefDoctor.GetComponent<EmployeeComponent>().m_state.m_level,
			                                                                                                         5);

			// The shared staff tooltip is filled with this doctor only while the hover delay says
			// it should be shown.
			if (m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipStaff>().UpdateData(chiefDoctor);
			}

		}

		if (m_certaintySegmentStatic.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
		{
			TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_CERTAINTY_GAUGE", null);
		}

		UIManager.CheckHover(m_chiefDoctorSegmentStatic, 0, SegmentItemInteractivity.INTERACTIVE);
		UIManager.CheckHover(m_chiefNurseSegmentStatic, 0, SegmentItemInteractivity.INTERACTIVE);


		// Certainty gauge
		m_certaintyPanelCertaintyGauge.GetComponent<GaugeCircularController>().SetValues(department.m_departmentPersistentData.m_thresholdOfCertainty / 100.0f,
					                                                                 department.m_departmentPersistentData.m_thresholdOfCertainty + "%");

		// Outpatient offices plus on-call workspaces.
		int workspaceCount = department.m_workspaceStatistics.m_outpatientOfficeCount + department.m_workspaceStatistics.m_onCallWorkspaceCount;

		Dictionary<GameDBNeed,float> avgNeeds = department.GetAverageEmployeeNeeds();
		// Hunger, bladder and rest gauges show 100 minus the average need, so an average hunger of
		// 30.7 truncates to 30 and shows 70 of 100; satisfaction is shown directly.
		m_needsPanelGaugeHunger.GetComponent<GaugeIconsController>().SetValues(100 - (int)avgNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_STAFF")], 100);
		m_needsPanelGaugeBladder.GetComponent<GaugeIconsController>().SetValues(100 - (int)avgNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER")], 100);
		m_needsPanelGaugeRest.GetComponent<GaugeIconsController>().SetValues(100 - (int)avgNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_REST")], 100);
		m_needsPanelGaugeSatisfaction.GetComponent<GaugeIconsController>().SetValues((int)avgNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION")], 100);

		// These are stored last, so the next call compares against this call's state.
		m_hasChiefDoctor = hasChiefDoctor;
		m_hasAnyDoctor = hasAnyDoctor;
		m_hasAnyNurse = hasAnyNurse;
	}

	/// <summary>
	/// Each button first loses its runtime listeners so that calling this again never stacks
	/// handlers.
	/// </summary>
	private void AddSeletionListeners()
	{
		m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.RemoveAllListeners();
		// The handler checks the active hospital department at click time, not the department
		// passed to UpdateEmployees, and opens the chief doctor picker only if that department has
		// doctors.
		m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(() => { if (Hospital.Instance.m_activeDepartment.GetEntity().
		                                                                                                                          m_departmentPersistentData.m_doctors.Count > 0)
				m_selectChiefDoctorPanel.SetActive(true); });

		m_chiefNurseSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.RemoveAllListeners();
		// Same as above for nurses: the picker opens only if the active department has nurses.
		m_chiefNurseSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(() => { if (Hospital.Instance.m_activeDepartment.GetEntity().
		                                                                                                        m_departmentPersistentData.m_nurses.Count > 0)
				m_selectChiefNursePanel.SetActive(true); });
	}
}
