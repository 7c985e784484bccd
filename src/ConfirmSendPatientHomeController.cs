/*
 * Confirmation dialog that, on confirm, finds the patient panel under the linked character panel,
 * sends its patient to another hospital and then hides itself; cancel only hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class ConfirmSendPatientHomeController : MonoBehaviour {
    public GameObject m_cancelButton;
    public GameObject m_confirmButton;
    public GameObject m_characterPanelController;

    public void Start() {
        m_cancelButton.GetComponent<Button>().onClick.AddListener(() => {
            gameObject.SetActive(false);
        });
        m_confirmButton.GetComponent<Button>().onClick.AddListener(() => {
            m_characterPanelController.GetComponentInChildren<CharacterPanelPatientPanelController>().SendPatientToAnotherHospital();
            gameObject.SetActive(false);
        });
    }
}
