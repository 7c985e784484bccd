/*
 * Sets up the button on this object so that a click looks up the map's department whose database
 * entry has the ID m_departmentID. It makes that department the hospital's active one and
 * refreshes the map editor's prefab buttons. If no such department exists on the map, the click
 * changes nothing.
 */
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class DepartmentSwitcher : MonoBehaviour
{
	public string m_departmentID;

	private void Start()
	{
		GetComponent<Button>().onClick.AddListener(delegate
		{
			Department departmentOfType = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>(m_departmentID));
			if (departmentOfType != null)
			{
				Hospital.Instance.m_activeDepartment = (EntityIDPointer<Department>)departmentOfType;
				MapEditorUIController.Instance.UpdatePrefabButtons(BuildingModeCategories.PREFAB_CATEGORY);
			}
		});
	}
}
