/*
 * Wraps the widget that fills one table cell. The abstract TableItem owns one instantiated
 * GameObject and places it with top-left anchors. CreateTableItem maps each TableItemType to a
 * subclass, and each subclass instantiates its own prefab from StreamingAssetManager in its
 * constructor. The subclasses differ in prefab and in whether IsResizable lets a row stretch them
 * to the column width. TableItemIconList instead builds a horizontal strip of small icons that are
 * set slot by slot.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class TableItem
{
    public GameObject m_gameObject;
    /// <summary>
    /// Default number of slots for icon-list cells.
    /// </summary>
    public const int MAX_ICONS = 22;

    /// <summary>
    /// Only ICON_LIST uses capacity; every other type ignores it. Any type without a case throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static TableItem CreateTableItem(TableItemType tableItemType, int capacity = MAX_ICONS)
    {
        switch (tableItemType)
        {
            case TableItemType.ICON_TEXT_SMALL:
                return new TableItemIconTextSmall();
            
            case TableItemType.ICON_TEXT_MEDIUM:
                return new TableItemIconTextMedium();
            
            case TableItemType.ICON:
                return new TableItemIcon();
            
            case TableItemType.BUTTON_TEXT:
                return new TableItemButtonText();
            
            case TableItemType.BUTTON_PORTRAIT:
                return new TableItemButtonPortrait();
            
            case TableItemType.TEXT:
                return new TableItemText();
            
            case TableItemType.STARS:
                return new TableItemStars();
            
            case TableItemType.ICON_LIST:
                return new TableItemIconList(capacity);
            
            case TableItemType.LEVEL_DOCTOR:
                return new TableItemLevelDoctor();
            
            case TableItemType.ICON_BUTTON:
                return new TableItemIconButton();
            
            default:
                throw new ArgumentOutOfRangeException("tableItemType", tableItemType, null);
        }
    }

    public void Destroy()
    {
        GameObjectManager.DestroyGameObject(m_gameObject);
    }

    public void SetParent(GameObject parent)
    {
        // Passing false keeps the prefab's local layout, so the cell is placed relative to the
        // table instead of keeping its world position.
        m_gameObject.transform.SetParent(parent.transform, false);
    }

    /// <summary>
    /// Anchors both corners at the parent's top-left, so anchored y values grow more negative going
    /// down, which is how rows are laid out.
    /// </summary>
    public void SetAnchoredPosition(Vector2 anchoredPosition)
    {
        m_gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1f);
        m_gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1f);
        m_gameObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
    }

    public abstract void SetTooltip(GameObject tooltip);

    /// <summary>
    /// The default is false, so a row keeps the prefab's own width for these cells.
    /// </summary>
    public virtual bool IsResizable()
    {
        return false;
    }
}

public class TableItemIcon : TableItem
{
    public TableItemIcon()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemIcon;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }
}

public class TableItemIconTextSmall : TableItem
{
    public TableItemIconTextSmall()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemIconText;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }

    /// <summary>
    /// Returns true so the row stretches this cell to its column width.
    /// </summary>
    public override bool IsResizable()
    {
        return true;
    }
}

public class TableItemIconTextMedium : TableItem
{
    public TableItemIconTextMedium()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemIconTextMedium;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }

    public override bool IsResizable()
    {
        return true;
    }
}

public class TableItemButtonText : TableItem
{
    public TableItemButtonText()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemButtonText;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }
}

public class TableItemButtonPortrait : TableItem
{
    public TableItemButtonPortrait()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemButtonPortrait;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }
}

public class TableItemText : TableItem
{
    public TableItemText()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemText;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }

    public override bool IsResizable()
    {
        return true;
    }
}

public class TableItemStars : TableItem
{
    public TableItemStars()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemStars;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }
}

public class TableItemIconList : TableItem
{
    private int m_capacity;
    public GameObject[] m_icons;

    /// <summary>
    /// m_gameObject here is an empty container. All icon slots are created at once and later only
    /// shown, hidden or changed.
    /// </summary>
    public TableItemIconList(int capacity)
    {
        m_capacity = capacity;
        m_icons = new GameObject[capacity];

        var o = StreamingAssetManager.GetInstance().m_tableItemEmpty;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        

        for (var i = 0; i < capacity; i++)
        {
            var s = StreamingAssetManager.GetInstance().m_iconSimpleSmall;
            var icon = (GameObject) UnityEngine.Object.Instantiate(s);
            icon.transform.SetParent(m_gameObject.transform);
            // Slots are spaced 22 units apart from the container's origin, so slot 3 sits at x 66.
            icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(22 * i, 0);
            m_icons[i] = icon;
        }
    }

    /// <summary>
    /// An itemIndex at or past capacity logs a warning and does nothing. An iconIndex of -1 or
    /// lower hides the slot, though the index and color are still applied to it.
    /// </summary>
    public void SetIcon(int itemIndex, int iconIndex, Color color)
    {
        if (itemIndex >= m_capacity)
        {
            Debug.LogWarning("Out of icon range: " + itemIndex);
            return;
        }

        m_icons[itemIndex].SetActive(iconIndex > -1);
        m_icons[itemIndex].GetComponent<IconController>().SetIcon(iconIndex);
        m_icons[itemIndex].GetComponentInChildren<Image>().color = color;
    }

    /// <summary>
    /// Unlike the index overload, this one always shows the slot.
    /// </summary>
    public void SetIcon(int itemIndex, string iconAssetID, Color color)
    {
        if (itemIndex >= m_capacity)
        {
            Debug.LogWarning("Out of icon range: " + itemIndex);
            return;
        }

        m_icons[itemIndex].SetActive(true);
        m_icons[itemIndex].GetComponent<IconController>().SetIcon(iconAssetID);
        m_icons[itemIndex].GetComponentInChildren<Image>().color = color;
    }

    /// <summary>
    /// Adds HoverTooltipDelay at most once per icon. Repeat calls keep the existing component and
    /// its running timer.
    /// </summary>
    public void SetHoverTooltip(int itemIndex)
    {
        if (itemIndex >= m_capacity)
        {
            Debug.LogWarning("Out of icon range: " + itemIndex);
            return;
        }

        if (m_icons[itemIndex].GetComponent<HoverTooltipDelay>() == null)
        {
            m_icons[itemIndex].AddComponent<HoverTooltipDelay>();
        }
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }
}

public class TableItemLevelDoctor : TableItem
{
    public TableItemLevelDoctor()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemLevelDoctor;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }
}

public class TableItemIconButton : TableItem
{
    public TableItemIconButton()
    {
        var o = StreamingAssetManager.GetInstance().m_tableItemIconButton;
        m_gameObject = (GameObject) UnityEngine.Object.Instantiate(o);        
    }

    public override void SetTooltip(GameObject tooltip)
    {
        
    }
}
