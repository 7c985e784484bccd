/*
 * Confirmation dialog for the active department's closed flag: cancel only hides the dialog, while
 * confirm flips the flag, hides the dialog and asks the insurance manager to spawn patients again.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class ConfirmCloseDepartmentController : MonoBehaviour {
    public GameObject m_cancelButton;
    public GameObject m_confirmButton;

    public void Start() {
        m_cancelButton.GetComponent<Button>().onClick.AddListener(() => {
            gameObject.SetActive(false);
        });
        m_confirmButton.GetComponent<Button>().onClick.AddListener(() => {
            // Writes back the inverse of the current closed flag, so the same dialog both closes
            // and reopens a department.
            Hospital.Instance.GetActiveDepartment().SetClosed(!Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_closed);
            gameObject.SetActive(false);

            // update patients
            InsuranceManager.Instance.SpawnPatients(true);
        });
    }
}
