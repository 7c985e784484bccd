/*
 * A floating row with one icon button for each hospital department. Clicking a button passes the
 * department's index to a listener, which can keep the row open by returning false. The buttons
 * and the panel size are rebuilt on every enable. Update shows a tooltip for the hovered button
 * and hides the row when the mouse is clicked outside it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Solrelix;

public class SelectDepartmentFloatingController : MonoBehaviour
{

    public GameObject m_prefabButton;

    /// <summary>
    /// Index i matches Hospital.Instance.m_departments[i]; CreateButtons builds one button per
    /// department.
    /// </summary>
    private List<GameObject> m_selectDepartmentButtons;
    private GameObject m_openDepartmentTableButton;
    public GameObject m_departmentTable;

    public const int HEIGHT = 62;
    public const int OFFSET_VERTICAL = 15;
    public const int SPACING = 36;
    public const int LEFT_BORDER = 10;

    SelectDepartmentListener m_listener;
    public int positionX = 200;
    public int positionY = -80;

    public void Awake()
    {
        m_selectDepartmentButtons = new List<GameObject>();
    }

    public void OnEnable()
    {
        CreateButtons();
    }

    public void Update()
    {
        if (m_selectDepartmentButtons.Count > 0)
        {
            // Indexes buttons by the current department count, so it assumes no department was
            // added since the last CreateButtons.
            for (int i = 0; i < Hospital.Instance.m_departments.Count; i++)
            {
                if (m_selectDepartmentButtons[i].GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
                {
                    // The tooltip text is the department type's database ID converted to a string.
                    TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText(Hospital.Instance.m_departments[i].m_departmentPersistentData.m_departmentType.Entry.DatabaseID.ToString(), null);
                }
           }
        }

        Vector2 mousePos = Input.mousePosition;
        if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), mousePos))
        {
            gameObject.SetActive(false);
        }
    }

    public void SetListener(SelectDepartmentListener listener)
    {
        m_listener = listener;
    }

    private void OnButtonDepartmentListClicked()
    {
        m_departmentTable.SetActive(true);
    }

    public void CreateButtons()
    {
        // Width is 36 per department plus 15, e.g. five departments give 195 by 62.
        Vector2 size = new Vector2(Hospital.Instance.m_departments.Count * SPACING + OFFSET_VERTICAL, HEIGHT);
        gameObject.GetComponent<RectTransform>().sizeDelta = size;
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(positionX, positionY);
        // Old buttons are destroyed immediately so the rebuilt list indices start again at 0.
        foreach (GameObject b in m_selectDepartmentButtons)
        {
           DestroyImmediate(b);
        } 
        m_selectDepartmentButtons.Clear();

        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++)
        {
            CreateDepartmentSelectionButton(i);

            // Departments taking outpatients or inpatients get the big custom icon if one is set;
            // the rest get the grayed-out custom icon, falling back to IconID + 3.
            if(Hospital.Instance.m_departments[i].AcceptsOutpatients() || Hospital.Instance.m_departments[i].AcceptsInpatients())
            {
                if (Hospital.Instance.m_departments[i].GetDepartmentType().CustomIcon_0_BigAssetRef != null)
                {
                    m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().CustomIcon_0_BigAssetRef.XmlID);
                }
                else
                {
                    m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().IconID);
                }
            }
            else
            {
                if (Hospital.Instance.m_departments[i].GetDepartmentType().CustomIcon_3_GrayedOutAssetRef != null)
                {
                    m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().CustomIcon_3_GrayedOutAssetRef.XmlID);
                }
                else
                {
                    m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().IconID+3);
                }
            }

            m_selectDepartmentButtons[i].SetActive(true);
            // Hover delay is added after activation; Update relies on it to decide when to show
            // the tooltip.
            m_selectDepartmentButtons[i].AddComponent<HoverTooltipDelay>();
        }


    }

    private void CreateDepartmentSelectionButton(int index)
    {
        GameObject newButton = (GameObject)Instantiate(m_prefabButton, new Vector3(0, 0, 0), Quaternion.identity);
        newButton.transform.SetParent(gameObject.transform, false);
        newButton.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        newButton.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        // X is 10 + 36 per index, e.g. the third department (index 2) sits at 82.
        newButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(LEFT_BORDER + SPACING * index, -OFFSET_VERTICAL);
        // The closure captures this button's department index.
        newButton.GetComponent<Button>().onClick.AddListener(() => OnSelectDepartment(index));
        newButton.SetActive(false);

        m_selectDepartmentButtons.Add(newButton);
    }

    /// <summary>
    /// With a listener the row closes only when it accepts the selection; with none it always
    /// closes.
    /// </summary>
    private void OnSelectDepartment(int index)
    {
        if(m_listener != null)
        {
            if (m_listener.OnDepartmentSelected(index))
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }

    }
}
