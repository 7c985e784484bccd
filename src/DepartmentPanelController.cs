using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;

/// <summary>
/// Department panel: the department shown, its employee and patient tables, and the portrait
/// lists (CharacterListPanelController) whose buttons open a character.
/// </summary>
public class DepartmentPanelController : MonoBehaviour
{
    public Department m_department;
    public GameObject m_employeesTable;
    public GameObject m_patientsTable;

    /// <summary>
    /// Opens the character panel on the character of the clicked portrait: the index-th employee of
    /// the department (doctors, nurses, lab specialists, then other staff) or its index-th patient.
    /// </summary>
    public void SwitchCharacter(int index, bool employees)
    {
        List<EntityIDPointer<Entity>> characters;
        if (employees)
        {
            characters = new List<EntityIDPointer<Entity>>();
            characters.AddRange(m_department.m_departmentPersistentData.m_doctors);
            characters.AddRange(m_department.m_departmentPersistentData.m_nurses);
            characters.AddRange(m_department.m_departmentPersistentData.m_labSpecialists);
            characters.AddRange(m_department.m_departmentPersistentData.m_civilianEmployees);
        }
        else
        {
            characters = m_department.m_departmentPersistentData.m_patients;
        }

        if (index < characters.Count)
        {
            CharacterPanelController.Instance.Character = characters[index].GetEntity();
            CharacterPanelController.Instance.gameObject.SetActive(true);
        }
    }
}
