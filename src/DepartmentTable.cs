/*
 * Shows one table row per hospital department, filling each row's cells from
 * Hospital.Instance.m_departments at the same index. Start adds a TableController to this object,
 * sizes it to the current department count, fills it and registers this object as the
 * row-selection listener. Update rebuilds the rows when the department count changes and refills
 * every cell each frame. Because row i is always written from department i, the index passed to
 * OnRowSelected can go straight to Hospital.SelectDepartment.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class DepartmentTable : MonoBehaviour, TableSelectionListener
{
    private Department m_currentDepartment;

    public void Start()
    {
        // The heading goes into the first Text found under this object, so the table's own cells
        // must not come before it in the hierarchy when Start runs.
        gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_DEP_HEADING");
        // The controller is created here, so Update and FillData only work after Start has run on
        // this object.
        gameObject.AddComponent<TableController>();
        // The header keys, widths and item types line up index by index, with seven entries each;
        // the first argument sets how many rows exist, which FillData then relies on when it calls
        // GetItem(i, column).
        gameObject.GetComponent<TableController>().Init(Hospital.Instance.m_departments.Count,
            new string[] {"TABLE_DEP_DEPARTMENT", "TABLE_DEP_BEDS", "TABLE_DEP_WAITING",
                "TABLE_DEP_DOCTORS", "TABLE_DEP_CURED", "TABLE_DEP_BALANCE",
                "TABLE_DEP_REPUTATION"
            }, 
            new int[] { 120, 64, 64, 64, 64, 64, 80 },
            new TableItemType[] { TableItemType.ICON_TEXT_MEDIUM, 
                TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL,
                TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL, 
                TableItemType.TEXT, TableItemType.STARS},
            new TableController.SortingType[] {
                TableController.SortingType.NONE, TableController.SortingType.NONE,
                TableController.SortingType.NONE, TableController.SortingType.NONE,
                TableController.SortingType.NONE, TableController.SortingType.NONE,
                TableController.SortingType.NONE, TableController.SortingType.NONE,
                TableController.SortingType.NONE, TableController.SortingType.NONE,
                TableController.SortingType.NONE, TableController.SortingType.NONE,
                TableController.SortingType.NONE },
            15
        );
        // Rows exist once Init returns, so the first fill can happen before the listener is
        // attached.
        FillData();
        gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
    }

    public void Update()
    {
        // A department was added or removed: the old rows are destroyed and recreated at the new
        // count, so FillData never asks GetItem for a row that is missing and no row is left over.
        if (Hospital.Instance.m_departments.Count != gameObject.GetComponent<TableController>().RowCount)
        {
            gameObject.GetComponent<TableController>().Destroy();
            gameObject.GetComponent<TableController>().RowCount = Hospital.Instance.m_departments.Count;
            gameObject.GetComponent<TableController>().CreateRows();
        }

        // Cells are rewritten every frame, so the table follows live hospital state without any
        // change notifications.
        FillData();
    }

    /// <summary>
    /// Columns 1 to 3 pair a text with a fixed icon; columns 4 and 5 read the previous day's
    /// statistics; column 6 gets a fixed gauge value.
    /// </summary>
    private void FillData()
    {
        TableController tableContoller = GetComponent<TableController>();
        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++)
        {
            Department department = Hospital.Instance.m_departments[i];
            tableContoller.GetItem(i, 0).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry);
            tableContoller.GetItem(i, 1).m_gameObject.GetComponentInChildren<Text>().text = "0";
            tableContoller.GetItem(i, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(150);
            tableContoller.GetItem(i, 2).m_gameObject.GetComponentInChildren<Text>().text = department.m_departmentPersistentData.m_patients.Count.ToString();
            tableContoller.GetItem(i, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(153);
            tableContoller.GetItem(i, 3).m_gameObject.GetComponentInChildren<Text>().text = department.m_departmentPersistentData.m_doctors.Count.ToString();
            tableContoller.GetItem(i, 3).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(130);
            // Statistics come from the day before the current one, for example day 2 while DayTime
            // reports day 3; on day 0, or when that day has no record, the cured and balance cells
            // show zero instead.
            if (DayTime.Instance.GetDay() > 0 && department.GetStatistics(DayTime.Instance.GetDay()-1) != null)
            {
                tableContoller.GetItem(i, 4).m_gameObject.GetComponentInChildren<Text>().text = department.GetStatistics(DayTime.Instance.GetDay()-1).m_treatedPatients.ToString();
                tableContoller.GetItem(i, 5).m_gameObject.GetComponentInChildren<Text>().text = "$" + department.GetStatistics(DayTime.Instance.GetDay()-1).m_profit;
                // Only a profit above zero is black; a profit of exactly 0 shows red, as does any
                // loss.
                tableContoller.GetItem(i, 5).m_gameObject.GetComponentInChildren<Text>().color = (department.GetStatistics(DayTime.Instance.GetDay()-1).m_profit > 0 ? Color.black : Color.red);
            }
            else
            {
                tableContoller.GetItem(i, 4).m_gameObject.GetComponentInChildren<Text>().text = "0";
                tableContoller.GetItem(i, 5).m_gameObject.GetComponentInChildren<Text>().text = "$0";
            }

            tableContoller.GetItem(i, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(159);
            // Every row's star gauge gets the same values, 3 and 5, whatever the department's
            // state.
            tableContoller.GetItem(i, 6).m_gameObject.GetComponentInChildren<GaugeIconsController>().SetValues(3, 5);
        }

    }

    /// <summary>
    /// TableController calls this through the listener set in Start; the index is a row index,
    /// which equals the department's index in m_departments.
    /// </summary>
    public void OnRowSelected(int index)
    {
        Debug.Log("Row selected " + index);
        Hospital.Instance.SelectDepartment(index);
    }
}
