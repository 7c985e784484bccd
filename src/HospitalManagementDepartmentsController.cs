/*
 * Lays out and refreshes the department list in the management panel. UpdateDepartmentPanels
 * creates one row per department, stacked using the UI settings border and spacing, and sizes the
 * container. Update calls UpdateDepartments every frame to feed each row its department by
 * position. Rows are built in Start and again whenever UpdateDepartmentPanels is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HospitalManagementDepartmentsController : MonoBehaviour
{
	public void Start()
	{
		this.UpdateDepartmentPanels();
	}

	public void Update()
	{
		this.UpdateDepartments();
	}

	public void UpdateDepartmentPanels()
	{
		foreach (GameObject panel in this.m_panels)
		{
			UnityEngine.Object.DestroyImmediate(panel);
		}
		this.m_panels.Clear();
		int rowCount = 0;
		// showSeparator is never set, so the separator always stays hidden.
		bool showSeparator = false;
		foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
		{
			GameObject panel = UnityEngine.Object.Instantiate<GameObject>(this.m_prefabDepartmentPanel);
			panel.transform.SetParent(base.transform);
			// Row i sits at -(border + spacing × i), so the first row is one border below the top.
			panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER - UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * rowCount);
			panel.GetComponent<RectTransform>().localScale = Vector3.one;
			panel.GetComponent<HospitalManagementDepartmentInfoController>().Init(department);
			this.m_panels.Add(panel);
			rowCount++;
		}
		// The separator goes 6 units below where the next row would start.
		this.m_separator.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * rowCount - 6);
		this.m_separator.SetActive(showSeparator);
		base.GetComponent<RectTransform>().sizeDelta = new Vector2(base.GetComponent<RectTransform>().sizeDelta.x, UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER + UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * rowCount);
		// Moving the tutorial cover to the last sibling keeps it drawn above the new rows.
		this.m_tutorialCoverForDepartments.GetComponent<RectTransform>().SetSiblingIndex(base.transform.childCount - 1);
	}

	public void UpdateDepartments()
	{
		int departmentIndex = 0;
		foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
		{
			// m_panels is indexed by the department's position, so rows must already exist for the
			// current department list. UpdateDepartmentPanels is also passed to each row as its
			// delete delegate.
			this.m_panels[departmentIndex].GetComponent<HospitalManagementDepartmentInfoController>().UpdateDepartment(department, new HospitalManagementDepartmentInfoController.DeleteDepartmentButtonDelegate(this.UpdateDepartmentPanels), departmentIndex);
			departmentIndex++;
		}
	}

	public GameObject m_prefabDepartmentPanel;

	public GameObject m_prefabDepartmentPanelAdd;

	public GameObject m_separator;

	public List<GameObject> m_panels;

	public GameObject m_tutorialCoverForDepartments;
}
