using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists every department with one info row each, refreshed every frame.
/// </summary>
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
		foreach (GameObject obj in this.m_panels)
		{
			UnityEngine.Object.DestroyImmediate(obj);
		}
		this.m_panels.Clear();
		int num = 0;
		// flag is never set, so the separator always stays hidden.
		bool flag = false;
		foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_prefabDepartmentPanel);
			gameObject.transform.SetParent(base.transform);
			gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, (float)(-UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER - UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * num));
			gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
			gameObject.GetComponent<HospitalManagementDepartmentInfoController>().Init(department);
			this.m_panels.Add(gameObject);
			num++;
		}
		// The separator sits 6 units below the last row slot.
		this.m_separator.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, (float)(-UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * num - 6));
		this.m_separator.SetActive(flag);
		base.GetComponent<RectTransform>().sizeDelta = new Vector2(base.GetComponent<RectTransform>().sizeDelta.x, (float)(UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER + UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * num));
		// The tutorial cover moves last so it draws above the new rows.
		this.m_tutorialCoverForDepartments.GetComponent<RectTransform>().SetSiblingIndex(base.transform.childCount - 1);
	}

	/// <summary>
	/// Indexes m_panels by department order; rows are built only in Start, so more departments than
	/// rows would throw here.
	/// </summary>
	public void UpdateDepartments()
	{
		int num = 0;
		foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
		{
			this.m_panels[num].GetComponent<HospitalManagementDepartmentInfoController>().UpdateDepartment(department, new HospitalManagementDepartmentInfoController.DeleteDepartmentButtonDelegate(this.UpdateDepartmentPanels), num);
			num++;
		}
	}

	public GameObject m_prefabDepartmentPanel;

	public GameObject m_prefabDepartmentPanelAdd;

	public GameObject m_separator;

	public List<GameObject> m_panels;

	public GameObject m_tutorialCoverForDepartments;
}
