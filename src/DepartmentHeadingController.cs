/*
 * Holds inspector references to a department heading's hire, budget, management and statistics
 * objects.
 */
using UnityEngine.UI;
using UnityEngine;
using Solrelix;

public class DepartmentHeadingController : MonoBehaviour
{
    public GameObject m_buttonHire;
    public GameObject m_hiringPanel;

    public GameObject m_buttonBudget;
    public GameObject m_panelHospitalManagement;
    public GameObject m_panelStatistics;
}
