/*
 * Builds and holds one table row's cells. Init stores the layout and immediately creates one
 * TableItem per column, parented to the table and placed left to right at this row's height. The
 * first cell, when it is a text or portrait button, reports clicks to the parent's TableController
 * with this row's visible index. GetItem gives callers access to individual cells.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TableRow 
{
    private List<TableItem> m_items;
    public int m_columnCount;
    public int[] m_columnWidths; 
    public TableItemType[] m_itemTypes;
    public int m_rowIndex;
    public GameObject m_parent;

    public TableRow()
    {
        m_items = new List<TableItem>();
    }

    public void Init(int columnCount, int[] columnWidths, TableItemType[] itemTypes, int rowIndex, GameObject parent)
    {
        m_columnCount = columnCount;
        m_columnWidths = columnWidths;
        m_itemTypes = itemTypes;
        m_rowIndex = rowIndex;
        m_parent = parent;
        
        CreateItems(parent);
    }

    private void CreateItems(GameObject parent)
    {
        var xpos = UISettings.Instance.TABLE_FIRST_ROW_X;

        for (var i = 0; i < m_columnCount; i++)
        {
            // When m_itemTypes is null, column 0 becomes a text button and every other column a
            // small icon-text cell.
            var tableItem = m_itemTypes != null ? TableItem.CreateTableItem(m_itemTypes[i], TableItem.MAX_ICONS) : i == 0 ? TableItem.CreateTableItem(TableItemType.BUTTON_TEXT, TableItem.MAX_ICONS) : TableItem.CreateTableItem(TableItemType.ICON_TEXT_SMALL, TableItem.MAX_ICONS);

            if (i == 0)
            {
                AddSelectionListener(tableItem);
            }

            tableItem.SetParent(parent);
            // Resizable cells take the full column width. Others keep their prefab width. Either
            // way, the cell is centered using its own width: a cell 80 wide in a column starting
            // at x 40 is centered at 80.
            if (tableItem.IsResizable())
            {
                tableItem.m_gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(m_columnWidths[i], tableItem.m_gameObject.GetComponent<RectTransform>().sizeDelta.y);
            }
            // Row 0 sits at -TABLE_FIRST_ROW_Y, and each later row is TABLE_ROW_HEIGHT lower.
            tableItem.SetAnchoredPosition(new Vector2(xpos + tableItem.m_gameObject.GetComponent<RectTransform>().sizeDelta.x / 2, -m_rowIndex * UISettings.Instance.TABLE_ROW_HEIGHT - UISettings.Instance.TABLE_FIRST_ROW_Y));
            m_items.Add(tableItem);

            xpos += m_columnWidths[i];
        }
    }

    /// <summary>
    /// Only text-button and portrait-button cells get a click handler, so other cell types in
    /// column 0 never report a selection. The row reports its visible index, and TableController
    /// adds the scroll position.
    /// </summary>
    private void AddSelectionListener(TableItem tableItem)
    {
        if (tableItem is TableItemButtonText)
        {
            var buttonText = (TableItemButtonText)tableItem;
            buttonText.m_gameObject.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() => 
            {
                m_parent.GetComponent<TableController>().OnSelectionChanged(m_rowIndex);
            });
        }

        if (tableItem is TableItemButtonPortrait)
        {
            var buttonPortrait = (TableItemButtonPortrait)tableItem;
            buttonPortrait.m_gameObject.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                m_parent.GetComponent<TableController>().OnSelectionChanged(m_rowIndex);
            });
        }
    }

    /// <summary>
    /// The list is cleared after the cells are destroyed, so a later GetItem call throws an
    /// out-of-range exception instead of returning a destroyed cell.
    /// </summary>
    public void Destroy()
    {
        foreach (var item in m_items)
        {
            item.Destroy();
        }

        m_items.Clear();
    }

    public TableItem GetItem(int column)
    {
        return m_items[column];
    }
}
