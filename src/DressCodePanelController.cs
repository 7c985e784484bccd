/*
 * Info panel that each frame shows the active department's icon and localized name from Hospital;
 * its close button deactivates the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class DressCodePanelController : MonoBehaviour {

    public GameObject m_closeButton;
    public GameObject m_departmentIcon;
    public GameObject m_textDepartmentName;


    void Start() {

        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            gameObject.SetActive(false);
        });
    }

    void Update() {
        // Uses the department type's IconID plus one as the icon index, re-read every frame so a
        // department switch shows at once.
        m_departmentIcon.GetComponent<IconController>().SetIcon((int)Hospital.Instance.GetActiveDepartment().GetDepartmentType().IconID + 1);
        m_textDepartmentName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Hospital.Instance.GetActiveDepartment().GetDepartmentType());
        UIManager.UpdateFont(m_textDepartmentName);
    }
}
