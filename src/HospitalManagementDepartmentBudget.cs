/*
 * Holds the icon and text references of one department budget row, which the budget tab fills
 * every frame.
 */
using UnityEngine;

public class HospitalManagementDepartmentBudget : MonoBehaviour
{
	public GameObject m_icon;

	public GameObject m_textIncomePatientsClinic;

	public GameObject m_textIncomePatientsHospitalization;

	public GameObject m_textIncomeOther;

	public GameObject m_textWagesClinic;

	public GameObject m_textWagesHospitalization;

	public GameObject m_textTotal;
}
