/*
 * Builds a table made of a fixed set of row widgets that scroll over a larger data set. Init
 * stores the column layout, then creates headings, rows with separators, a close button and a
 * hidden scrollbar. m_position is the first data row shown, so visible row r stands for data row r
 * + m_position. Update clamps that position and moves it with the mouse wheel while the pointer is
 * over the table. Heading clicks only set m_sortingType and m_sortingOrder. Row clicks reach the
 * listener as data indices.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TableController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Number of row widgets actually built. It is set separately from m_maxRows, which the
    /// scrolling math uses as the visible count.
    /// </summary>
    private int m_rowCount;
    public int m_columnCount;
    public string[] m_columnNames;
    public int[] m_columnWidths;
    public TableItemType[] m_itemTypes;
    public SortingType[] m_sortingTypes;
    public bool m_isFixed;            
    public bool m_isForcedToOne;
    private GameObject m_heading;
    private GameObject m_closeButton;
    private GameObject m_scrollbar;
    private GameObject m_scrollbarHandle;
    public List<TableRow> m_tableRows;
    public List<GameObject> m_separators;
    private TableSelectionListener m_listener;
    public enum SortingType
    {
        DEFAULT,
        NONE,
        NAME,
        OCCUPATION,
        LEVEL,
        SPEC1,
        SPEC2,
        SHIFT,
        AGE,
        SALARY,
        EMPLOYED,
        SATISFACTION,
        RATING,
        DIAGNOSIS,
        HAZARD,
        DOCTOR,
        STATE,
        BALANCE,
        STATUS,
        TRAINING,
        PROBABILITY,
        DEPARTMENT,
        INSURANCE,
        TREATMENT,
        EXAMINATION,
        DISCOMFORT,
        SYMPTOMS,
        COLLAPSE_SYMPTOM
    }

    public enum SortingOrder
    {
        ASCENDING,
        DESCENDING
    }

    /// <summary>
    /// m_dataCount is the total number of data rows. Update keeps m_position no larger than
    /// m_dataCount - m_maxRows.
    /// </summary>
    public int m_dataCount;
    public int m_maxRows;
    public int m_position;
    
    private bool m_pointerOver;

    
    public SortingType m_sortingType;
    public SortingOrder m_sortingOrder;

    /// <summary>
    /// Must run before the first Update, because Update uses m_scrollbar, which is only created
    /// here. maxRowCount defaults to 15 and is independent of rowCount.
    /// </summary>
    public void Init(int rowCount, string[] columnNames, int[] columnWidths, TableItemType[] itemTypes, SortingType[] sortingTypes, int maxRowCount = 15)
    {
        m_rowCount = rowCount;
        m_maxRows = maxRowCount;

        m_columnCount = columnNames.Length;
        m_columnNames = columnNames;
        m_columnWidths = columnWidths;
        m_itemTypes = itemTypes;
        m_sortingTypes = sortingTypes;

        CreateHeadings();
        CreateRows();

        m_heading = transform.Find("Heading").gameObject;
        m_heading.GetComponent<Image>().color = UISettings.Instance.THEME_COLOR_PANEL_HEADING;

        m_closeButton = transform.Find("Heading/ClosePanelButton").gameObject;
        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            gameObject.SetActive(false);
            // Closing also resets the sort type to DEFAULT, so a reopened table does not keep the
            // last column sort.
            GetComponent<TableController>().m_sortingType = SortingType.DEFAULT;
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED");
        });        

        m_scrollbar = (GameObject) Instantiate(StreamingAssetManager.GetInstance().m_tableScrollbar, gameObject.transform);
        m_scrollbarHandle = m_scrollbar.transform.Find("Handle").gameObject;
        // The scrollbar starts hidden. Update shows it only when there are more data rows than
        // m_maxRows.
        m_scrollbar.SetActive(false);
    }

    public void Update()
    {
        // When all data fits, the position is forced to 0, the scrollbar is hidden and wheel input
        // is ignored.
        if (m_dataCount <= m_maxRows)
        {
            m_position = 0;
            m_scrollbar.SetActive(false);
            return;
        }

        // Runs before the position changes this frame, so the handle drawn now reflects the
        // previous frame's position.
        UpdateScrolling();

        if (m_pointerOver)
        {
            var scroll = MapEditorUIController.Instance.m_scroll;

            // A positive wheel value moves toward the top. Hitting the end is silent. Example:
            // with 20 data rows and 15 max rows, the range is 0 to 5. Scrolling down at 5 gives 6,
            // which is clamped back to 5 with no sound.
            if (scroll > 0f)
            {
                m_position--;
                
                if (m_position < 0)
                {
                    m_position = 0;
                }
                else
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN");
                }
            }
            else if (scroll < 0f)
            {
                m_position++;

                if (m_position > m_dataCount - m_maxRows)
                {
                    m_position = m_dataCount - m_maxRows;
                }
                else
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP");
                }
            }
        }

        // Clamps again in case DataCount shrank or Position was set from outside during a frame
        // with no wheel input.
        if (m_position > m_dataCount - m_maxRows)
            m_position = m_dataCount - m_maxRows;
    }

    /// <summary>
    /// The handle height is the visible fraction of the track. With height 300, 15 max rows and 60
    /// data rows, the handle is 75 tall. The offset is position / (m_dataCount - m_rowCount) ×
    /// (height - handle). With 15 rows at position 45, that gives -45/45 × 225 = -225, the bottom
    /// of the track.
    /// </summary>
    private void UpdateScrolling()
    {
        m_scrollbar.SetActive(true);
        // Pivot (1,1) pins the scrollbar's top-right corner at the offset below, so a change in
        // height only grows it downward.
        m_scrollbar.GetComponent<RectTransform>().pivot = Vector2.one;
        m_scrollbar.GetComponent<RectTransform>().anchoredPosition = new Vector2(-7, -35);

        var height = m_rowCount * UISettings.Instance.TABLE_ROW_HEIGHT + UISettings.Instance.TABLE_FIRST_ROW_Y - 46;
        m_scrollbar.GetComponent<RectTransform>().sizeDelta = new Vector2(5, height);

        var hh = height * ((float)m_maxRows / m_dataCount);
        m_scrollbarHandle.GetComponent<RectTransform>().sizeDelta = new Vector2(5, hh);
        m_scrollbarHandle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -m_position / (float)(m_dataCount - m_rowCount) * (height - hh));
    }

    /// <summary>
    /// Destroys only the row cells and the m_rowCount - 1 separators. It loops by m_rowCount, so
    /// that count must still match what CreateRows built.
    /// </summary>
    public void Destroy()
    {
        for (var i = 0; i < m_rowCount; i++)
        {
            m_tableRows[i].Destroy();
        }

        for (var i = 0; i < m_rowCount - 1; i++)
        {
            GameObjectManager.DestroyGameObject(m_separators[i]);
        }
    }

    /// <summary>
    /// The setter only changes the stored count. No rows are created or removed, yet Destroy,
    /// CreateRows and UpdateScrolling all read this value.
    /// </summary>
    public int RowCount
    {
        get { return m_rowCount; }
        set { m_rowCount = value; }
    }

    public int DataCount
    {
        get { return m_dataCount; }
        set { m_dataCount = value; }
    }

    public int MaxRowCount
    {
        get { return m_maxRows; }
    }

    public int Position
    {
        get { return m_position; }
        set { m_position = value; }
    }

    /// <summary>
    /// Each heading is centered in its column at y -40, with x accumulating column widths from
    /// TABLE_FIRST_ROW_X. For widths {100, 60}, the centers are at x0+50 and x0+130. Integer
    /// division makes an odd width of 61 give an offset of 30.
    /// </summary>
    public void CreateHeadings()
    {
        var xpos = UISettings.Instance.TABLE_FIRST_ROW_X;

        for (var i = 0; i < m_columnCount; i++)
        {
            var heading = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_segmentPanelHeadingPrefab);
            heading.transform.SetParent(gameObject.transform, false);
            heading.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1f);
            heading.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1f);
            var text = StringTable.GetInstance().GetLocalizedText(m_columnNames[i]);
            heading.GetComponentInChildren<Text>().text = text;
            heading.GetComponentInChildren<Text>().color = UISettings.Instance.COLOR_DEFAULT;
            UIManager.UpdateFont(heading);
            heading.GetComponent<RectTransform>().sizeDelta = new Vector2(UIFactory.GetTextWidthEstimate(text, heading.GetComponentInChildren<Text>().fontSize), 12);
            heading.GetComponent<RectTransform>().anchoredPosition = new Vector2(xpos + m_columnWidths[i] / 2, -40);

            // Columns whose sorting type is NONE stay plain labels. Every other column becomes a
            // button drawn bold italic in the active color.
            if (GetComponent<TableController>().m_sortingTypes[i] != SortingType.NONE)
            {
                heading.AddComponent<Button>();
                heading.GetComponentInChildren<Text>().color = UISettings.Instance.COLOR_ACTIVE;
                heading.GetComponentInChildren<Text>().fontStyle = FontStyle.BoldAndItalic;
                var indexForCallback = i;
                heading.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Clicking the column that is already the sort column flips the order.
                    // Clicking any other column starts ascending. Columns are compared by sorting
                    // type, so two columns with the same type behave as one.
                    if (GetComponent<TableController>().m_sortingType == GetComponent<TableController>().m_sortingTypes[indexForCallback])
                    {
                        GetComponent<TableController>().m_sortingOrder = m_sortingOrder == SortingOrder.ASCENDING ? SortingOrder.DESCENDING : SortingOrder.ASCENDING;
                    }
                    else
                    {
                        GetComponent<TableController>().m_sortingOrder = SortingOrder.ASCENDING;
                    }

                    GetComponent<TableController>().m_sortingType = GetComponent<TableController>().m_sortingTypes[indexForCallback];
                });

                
            }

            xpos += m_columnWidths[i];
        }
    }

    /// <summary>
    /// The table width is 40 plus all column widths. The rowCount - 1 separators span from after
    /// the first column. For widths {100, 60, 60}, width is 260, each separator is 260 - 100 - 50 =
    /// 110 wide, and it is centered at x 100 + 55 + 25 = 180. Each sits 16 units below row i's y.
    /// </summary>
    public void CreateRows()
    {
        m_tableRows = new List<TableRow>();
        m_separators = new List<GameObject>();

        var width = 40;
        
        for (var i = 0; i < m_columnCount; i++)
        {
            width += m_columnWidths[i];
        }

        for (var i = 0; i < m_rowCount; i++)
        {
            var r = new TableRow();
            r.Init(m_columnCount, m_columnWidths, m_itemTypes, i, gameObject);
            m_tableRows.Add(r);
        }

        for (var i = 0; i < m_rowCount - 1; i++)
        {
            var separator = Instantiate((GameObject) StreamingAssetManager.GetInstance().m_tableRowSeparator);
            // This SetParent keeps the world transform, so the scale is reset to one afterwards to
            // undo any scaling from the parent.
            separator.transform.SetParent(gameObject.transform);
            separator.transform.GetComponent<RectTransform>().localScale = Vector3.one;
            separator.GetComponent<RectTransform>().sizeDelta = new Vector2(width - m_columnWidths[0] - 50, 1);
            separator.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_columnWidths[0] + separator.GetComponent<RectTransform>().sizeDelta.x / 2 + 25,
                    -UISettings.Instance.TABLE_FIRST_ROW_Y - UISettings.Instance.TABLE_ROW_HEIGHT * i - 4 - 12);
            m_separators.Add(separator);
        }

        // The panel height follows the number of row widgets, not m_maxRows or the data count.
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, m_rowCount * UISettings.Instance.TABLE_ROW_HEIGHT + UISettings.Instance.TABLE_FIRST_ROW_Y - 4);
        UIManager.FixMacTexts();
    }

    public bool IsFixed()
    {
        return m_isFixed;
    }

    public void SetLayout(int columnCount, int segmentSpan)
    {
        
    }

    public void SetTableSelectionListener(TableSelectionListener listener)
    {
        m_listener = listener;
    }

    public TableSelectionListener GetTableSelectionListener()
    {
        return m_listener;
    }

    /// <summary>
    /// Turns a visible row into a data index by adding the scroll position. Clicking row 2 at
    /// position 10 reports 12. With no listener set, the click is dropped.
    /// </summary>
    public void OnSelectionChanged(int index)
    {
        if (m_listener != null)
        {
            m_listener.OnRowSelected(index + m_position);
        }
    }

    public TableItem GetItem(int row, int column)
    {
        return m_tableRows[row].GetItem(column);
    }

    /// <summary>
    /// The inverse of OnSelectionChanged. Data row 12 at position 10 maps to row 2. A row scrolled
    /// off above, or at or past m_maxRows below, gives -1.
    /// </summary>
    public int GetRowIndexForDataRow(int dataRow)
    {
        var index = dataRow - m_position;
        if (index < 0)
            return -1;
        if (index >= m_maxRows)
            return -1;

        return index;
    }

    /// <summary>
    /// The hover flag gates wheel scrolling in Update.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        m_pointerOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_pointerOver = false;
    }
}
