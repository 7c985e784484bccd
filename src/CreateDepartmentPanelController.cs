/*
 * Builds one button per department database entry under the main panel when the panel starts. The
 * button for the first entry is greyed out and gets no click handler. The other buttons create
 * their department in the hospital, then refresh the department icon panel and the hospital
 * management panel, and finally hide this panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class CreateDepartmentPanelController : MonoBehaviour {
    public GameObject m_mainPanel;
    public GameObject m_closeButton;
    public GameObject m_prefabButton;

    private GameObject[] m_createDepartmentButtons;

    public void Start() {
        int count = Database.Instance.GetEntries<GameDBDepartment>().Length;
        // The array index matches the database entry index, which the click handlers use to look
        // the entry up again.
        m_createDepartmentButtons = new GameObject[count];

        for (int i = 0; i < count; i++) {
            CreateDepartmentButton(i);
        }

        m_closeButton.GetComponent<Button>().onClick.AddListener(() => {
            gameObject.SetActive(false);
        });
    }

    private void CreateDepartmentButton(int index) {
        GameDBDepartment dbEntry = Database.Instance.GetEntries<GameDBDepartment>()[index];
        GameObject buttonObject = Instantiate(m_prefabButton, new Vector3(0, 0, 0), Quaternion.identity);
        buttonObject.transform.SetParent(m_mainPanel.transform, false);

        buttonObject.GetComponent<RectTransform>().pivot = new Vector2(0,0);
        buttonObject.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        // Stacks the buttons downward 25 units apart, starting at y = -70; e.g. index 2 sits at
        // (10, -120).
        buttonObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, -70 - (25 * index));

        buttonObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(dbEntry);

        // Entry 0 is drawn with the disabled color and never gets a listener, so it cannot be
        // created from this panel.
        if (index == 0) {
            buttonObject.GetComponent<Image>().color = UISettings.Instance.COLOR_DISABLED;
        } else {
            buttonObject.GetComponent<Image>().color = UISettings.Instance.COLOR_DEFAULT;
            buttonObject.GetComponent<Button>().onClick.AddListener(() => {
                OnCreateDepartment(index);
            });
        }

        m_createDepartmentButtons[index] = buttonObject;
    }

    private void OnCreateDepartment(int index) {
        Hospital.Instance.CreateDepartment(Database.Instance.GetEntries<GameDBDepartment>()[index]);
        // These refreshes run after CreateDepartment, so both panels already see the new
        // department.
        SelectDepartmentIconPanelController.Instance.CreateButtons();
        HospitalManagementPanelController.Instance.UpdateDepartments();
        gameObject.SetActive(false);
    }
}
