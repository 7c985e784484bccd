/*
 * Drives one segment of a segmented panel: a heading plus a grid of cloned item slots that is
 * split into pages when the segment's item count exceeds what its columns can show. Init builds
 * the heading and item list; SetLayout then stores the span and item count, rebuilds the slots
 * through CreateItems, and clamps the page. Callers fill slots with SetItem using data indices,
 * which are mapped to slots on the current page. Arrow buttons and the scroll wheel change m_page,
 * set m_dirty and refresh the heading's page counter, and UpdateVisibility hides unused slots on
 * the last page. A segment given custom content through SetContent gets no slots from SetLayout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class handles one segment of Segmented Panel
/// </summary>
public class SegmentController : MonoBehaviour
{
  /// <summary>
  /// When above zero, replaces m_segmentSpan as the tier multiplier in CreateItems, makes Awake
  /// create the item list, makes SetLayout refresh the heading and selects the static top-border
  /// settings; when zero, the heading width is re-estimated on each text update.
  /// </summary>
  public int m_staticSegmentSpan;
  /// <summary>
  /// When above zero, replaces 4 as the large-tier column height; the medium and small heights are
  /// then derived from it.
  /// </summary>
  public int m_staticCountPerColumn;
  /// <summary>
  /// When above zero, replaces half the large column height as the medium column height.
  /// </summary>
  public int m_staticCountPerColumnMedium;
  /// <summary>
  /// When non-zero, item x positions are measured from this border plus half the item width instead
  /// of from half a column spacing.
  /// </summary>
  public int m_staticLeftBorder;
  /// <summary>
  /// When above zero, replaces the panel's column spacing between item columns.
  /// </summary>
  public int m_staticHorizontalSpacing;

  /// <summary>
  /// Number of panel span columns this segment covers; SegmentedPanelController writes it before
  /// passing it back through SetLayout.
  /// </summary>
  public int m_segmentSpan;
  /// <summary>
  /// Total number of data items, across all pages.
  /// </summary>
  public int m_itemCount;
  public SegmentResizing m_segmentResizing;
  /// <summary>
  /// Set by SegmentedPanelController when this segment is pinned to a single span during
  /// redistribution.
  /// </summary>
  public bool m_isForcedToOne;
  /// <summary>
  /// Chooses the disabled plus icon for the placeholder of an empty selectable portrait segment.
  /// </summary>
  public bool m_inactive;
  public GameObject m_heading;
  public string m_locTextDatabaseID;

  public GameObject m_leftArrowButton;
  public GameObject m_rightArrowButton;

  /// <summary>
  /// Slots for one page only; a list index is a position on the current page, not a data index.
  /// </summary>
  private List<GameObject> m_items;
  private GameObject m_specificContent;
  public SegmentItemType m_segmentItemType;

  // current page - starting at 0
  private int m_page;

  /// <summary>
  /// Slots per page; 0 when the segment has no items, even though one placeholder slot is still
  /// built.
  /// </summary>
  public int m_displayedItemCount;

  // Updating visibility flag - content of the items has been changed
  public bool m_dirty;

  /// <summary>
  /// Tier chosen by CreateItems; MEDIUM makes SetItem pick the medium icon variant.
  /// </summary>
  public SegmentSize m_segmentSize;

  /// <summary>
  /// Creates the item list early only for static segments; other segments get it in Init. Wires the
  /// arrow buttons to step the page with the same bounds and side effects as scrolling in Update.
  /// </summary>
  public void Awake()
  {
    if (m_staticSegmentSpan > 0)
    {
      if (m_items == null)
      {
        m_items = new List<GameObject>();
      }
    }

    if (m_leftArrowButton != null)
    {
      m_leftArrowButton.GetComponent<Button>().onClick.AddListener(delegate
      {
        if (m_page > 0)
        {
          m_page--;
          m_dirty = true;

          UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN", 1f);

          UpdatePageText();
        }
      });
    }

    if (m_rightArrowButton != null)
    {
      m_rightArrowButton.GetComponent<Button>().onClick.AddListener(delegate
      {
        // The right arrow stops at the last page, pageCount - 1; with one or zero pages it does
        // nothing.
        int pageCount = GetPageCount();
        if (m_page < pageCount - 1)
        {
          m_page++;
          m_dirty = true;

          UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP", 1f);

          UpdatePageText();
        }
      });
    }
  }


  /// <summary>
  /// Sets the item type and heading text ID, creates a fresh item list, and builds the heading from
  /// the shared prefab. It must run before SetLayout, which uses the list.
  /// </summary>
  public void Init(SegmentItemType segmentItemType, string headingTextDatabaseID)
  {
    m_items = new List<GameObject>();
    m_segmentItemType = segmentItemType;
    m_locTextDatabaseID = headingTextDatabaseID;

    // Create heading
    GameObject heading = (GameObject)GameObject.Instantiate(StreamingAssetManager.GetInstance().m_segmentPanelHeadingPrefab);
    heading.transform.SetParent(transform, false);
    heading.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -(heading.GetComponent<RectTransform>().sizeDelta.y / 2f));

    string localizedHeading = StringTable.GetInstance().GetLocalizedText(m_locTextDatabaseID);
    heading.GetComponentInChildren<Text>().text = localizedHeading;
    UIManager.UpdateFont(heading);

    // The heading is widened or narrowed to an estimate of its localized text width, keeping the
    // prefab height.
    heading.GetComponent<RectTransform>().sizeDelta = new Vector2(UIFactory.GetTextWidthEstimate(localizedHeading, heading.GetComponentInChildren<Text>().fontSize),
        heading.GetComponent<RectTransform>().sizeDelta.y);

    heading.GetComponent<Image>().color = UISettings.Instance.THEME_COLOR_SEGMENT_HEADING;

    m_heading = heading;
  }

  // Mouse - Scroll wheel scroll through pages
  public void Update()
  {
    // The scroll amount is read from MapEditorUIController each frame; positive steps to the
    // previous page, negative to the next.
    float mouseScrollWheel = MapEditorUIController.Instance.m_scroll;
    Vector2 mousePosition = Input.mousePosition;

    if (m_leftArrowButton != null)
    {
      // Runs every frame, so the arrows follow item count changes and appear only when there is
      // more than one page.
      m_leftArrowButton.SetActive(GetPageCount() > 1);
    }
    if (m_rightArrowButton != null)
    {
      m_rightArrowButton.SetActive(GetPageCount() > 1);
    }

    if (mouseScrollWheel > 0.0f)
    {
      // Scrolling pages this segment only when BlocksMouse returns true for the pointer position
      // and this object; it stops at page 0.
      if (MapEditorUIController.BlocksMouse(mousePosition, gameObject))
      {
        if (m_page > 0)
        {
          m_page--;
          m_dirty = true;
        
          UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN", 1f);

          UpdatePageText();
        }
      }
    }

    if (mouseScrollWheel < 0.0f)
    {
      if (MapEditorUIController.BlocksMouse(mousePosition, gameObject))
      {
        // Stops at the last page; with one or zero pages nothing changes.
        int pageCount = GetPageCount();
        if (m_page < pageCount - 1)
        {
          m_page++;
          m_dirty = true;

          UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP", 1f);

          UpdatePageText();
        }
      }
    }
  }

  /// <summary>
  /// Returns to the first page without setting m_dirty or refreshing the heading.
  /// </summary>
  public void ResetPage()
  {
    m_page = 0;
  }

  public bool IsFixed()
  {
    return m_segmentResizing == SegmentResizing.FIXED;
  }

  /// <summary>
  /// Parents the custom content to this segment and places it just below the custom-content top
  /// border. It must be called before SetLayout for CreateItems to be skipped.
  /// </summary>
  public void SetContent(GameObject specificContent)
  {
    m_specificContent = specificContent;
    m_specificContent.transform.SetParent(gameObject.transform, false);
    m_specificContent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -m_specificContent.GetComponent<RectTransform>().sizeDelta.y * 0.5f - UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_CUSTOM_CONTENT);
  }

  /// <summary>
  /// Stores the count and span, rebuilds the slots, and keeps m_page inside the new page range.
  /// </summary>
  public void SetLayout(int itemCount, int segmentSpan)
  {
    m_itemCount = itemCount;
    m_segmentSpan = segmentSpan;

    // destroy old items
    DestroyItems();

    // only segments without custom content get items
    if (m_specificContent == null)
    {
      CreateItems();
    }

    if (m_staticSegmentSpan > 0)
    {
      UpdatePageText();
    }
    
    // Example: on page 3 when the new layout has 2 pages, the page becomes 1; with 0 pages, Min
    // gives -1 and Max raises it to 0.
    m_page = Math.Max(0, Math.Min(m_page, GetPageCount() - 1));
  }

  public GameObject GetSpecificContent()
  {
    return m_specificContent;
  }

  /// <summary>
  /// Destroys every slot through GameObjectManager and empties the list; m_items must already
  /// exist.
  /// </summary>
  private void DestroyItems()
  {
    foreach (GameObject go in m_items)
    {
      GameObjectManager.DestroyGameObject(go);
    }
    m_items.Clear();
  }

  public SegmentItemType GetSegmentItemType()
  {
    return m_segmentItemType;
  }

  /// <summary>
  /// Rebuilds slots for a new item type with the current count and span. Unlike SetLayout, it
  /// builds them even when custom content is set, and it does not touch m_page.
  /// </summary>
  public void SwitchType(SegmentItemType type)
  {
    DestroyItems();
    m_segmentItemType = type;

    CreateItems();
  }

  /// <summary>
  /// Rewrites the heading as the localized title and shows the arrows only when there are several
  /// pages. Does nothing before Init has created the heading.
  /// </summary>
  public void UpdatePageText()
  {
    if (m_heading != null)
    {
      int pageCount = GetPageCount();
      // Example: page index 1 of 3 pages gives the title followed by " 2/3"; a single page shows
      // the title alone.
      string customText = pageCount > 1 ? StringTable.GetInstance().GetLocalizedText(m_locTextDatabaseID) + 
        " " + (m_page + 1) + "/" + pageCount : StringTable.GetInstance().GetLocalizedText(m_locTextDatabaseID);

      m_heading.GetComponentInChildren<Text>().text = customText;
      UIManager.UpdateFont(m_heading);

      // Only non-static segments resize the heading to fit the new text.
      if (m_staticSegmentSpan == 0)
      {
        // update text contraint rect
        m_heading.GetComponent<RectTransform>().sizeDelta = new Vector2(UIFactory.GetTextWidthEstimate(customText, m_heading.GetComponentInChildren<Text>().fontSize),
            m_heading.GetComponent<RectTransform>().sizeDelta.y);       
      }

      if (m_leftArrowButton != null)
      {
        m_leftArrowButton.SetActive(pageCount > 1);
      }
      if (m_rightArrowButton != null)
      {
        m_rightArrowButton.SetActive(pageCount > 1);
      }
    }
  }

  /// <summary>
  /// Picks a column height and a prefab size tier from the item count and span, clones one page's
  /// worth of slots into a column-major grid, fills a placeholder when the segment is empty, and
  /// refreshes the heading.
  /// </summary>
  private void CreateItems()
  {
    // For Automatically resizing
    int MAX_COUNT_PER_COLUMN = 4;
    int MAX_COUNT_PER_COLUMN_MEDIUM = 2;
    int MAX_COUNT_PER_COLUMN_SMALL = 1;
    int MAX_COUNT_PER_SEGMENT_SPANS = MAX_COUNT_PER_COLUMN * m_segmentSpan;
    int MAX_COUNT_PER_SEGMENT_SPANS_MEDIUM = MAX_COUNT_PER_COLUMN_MEDIUM * m_segmentSpan;
    int MAX_COUNT_PER_SEGMENT_SPANS_SMALL = MAX_COUNT_PER_COLUMN_SMALL * m_segmentSpan;

    UnityEngine.Object go = null;

    // Large-tier column height: the static override if set.
    int countPerColumnLowerBin = m_staticCountPerColumn > 0 ? m_staticCountPerColumn : MAX_COUNT_PER_COLUMN; // 4
    // The tier limits below are column heights times this multiplier: the static span if set, else
    // the current span.
    int countPerColumn = m_staticSegmentSpan > 0 ? m_staticSegmentSpan : m_segmentSpan;
    int countPerColumnMedium = 1;

    MAX_COUNT_PER_COLUMN = countPerColumnLowerBin;
    // By default the medium height is half and the small height a quarter of the large height,
    // giving 2 and 1. A large height below 4 gives a small height of 0, which the later Math.Max
    // calls raise to 1.
    MAX_COUNT_PER_COLUMN_MEDIUM = m_staticCountPerColumnMedium > 0 ? m_staticCountPerColumnMedium : countPerColumnLowerBin / 2;
    MAX_COUNT_PER_COLUMN_SMALL = countPerColumnLowerBin / 4;
    MAX_COUNT_PER_SEGMENT_SPANS = MAX_COUNT_PER_COLUMN * countPerColumn;
    MAX_COUNT_PER_SEGMENT_SPANS_MEDIUM = MAX_COUNT_PER_COLUMN_MEDIUM * countPerColumn;
    MAX_COUNT_PER_SEGMENT_SPANS_SMALL = MAX_COUNT_PER_COLUMN_SMALL * countPerColumn;

    bool forceSmall = false;

    if (Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_UI_PANEL_SEGMENT_SIZE_BEHAVIOR") != null)
    {
      int segmentSizeBehavior = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_UI_PANEL_SEGMENT_SIZE_BEHAVIOR").Value;
      // A value of 0 forces the medium tier when the screen is 800 pixels high or less, and 1
      // forces it always. Any other value, or a missing entry, leaves forceSmall false. The small
      // tier still wins when it fits.
      if (segmentSizeBehavior == 0)
      {
        // default - how original game worked
        forceSmall = Screen.height <= 800;
      }
      else if (segmentSizeBehavior == 1)
      {
        // force use of small segment size at all times
        forceSmall = true;
      }
    }
    
    // Small can fit all items
    if (m_itemCount <= MAX_COUNT_PER_SEGMENT_SPANS_SMALL)
    {
      // This first pass picks the column height passed to the factory. When no tier fits, the
      // fallback is 1 per column.
      countPerColumn = MAX_COUNT_PER_COLUMN_SMALL;
    }
    // Medium can fit all items
    else if (m_itemCount <= MAX_COUNT_PER_SEGMENT_SPANS_MEDIUM || forceSmall)
    {
      countPerColumn = MAX_COUNT_PER_COLUMN_MEDIUM;
    }
    // Large can fit all items
    else if (m_itemCount <= MAX_COUNT_PER_SEGMENT_SPANS)
    {
      countPerColumn = MAX_COUNT_PER_COLUMN;
    }
    else
    {
      countPerColumn = countPerColumnMedium;
    }

    countPerColumn = Math.Max(1, countPerColumn);

    // Percentage and patient-portrait items are limited to two per column.
    if (m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PERCENTAGE)
    {
      countPerColumn = Math.Min(2, countPerColumn);
    }
    else if (m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT)
    {
      countPerColumn = Math.Min(2, countPerColumn);
    }

    // Tier for the prefab and m_segmentSize: items fitting the one-per-column tier get the large
    // prefab and BIG; those fitting the medium tier, percentage or portrait types, or forceSmall
    // get medium; the rest get the small prefab and SMALL. Example with span 2 and no overrides:
    // the limits are 2, 4 and 8, so 2 items give BIG, 3 give MEDIUM and 5 give SMALL.
    if (m_itemCount <= MAX_COUNT_PER_SEGMENT_SPANS_SMALL)
    {
      go = SegmentItemFactory.CreateSegmentItem(m_segmentItemType, countPerColumn, m_itemCount, 4);
      m_segmentSize = SegmentSize.BIG;
    }
    else if (m_itemCount <= MAX_COUNT_PER_SEGMENT_SPANS_MEDIUM || m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PERCENTAGE ||
        m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT || forceSmall)
    {
      go = SegmentItemFactory.CreateSegmentItem(m_segmentItemType, countPerColumn, m_itemCount, 2);
      m_segmentSize = SegmentSize.MEDIUM;
    }
    else
    {
      go = SegmentItemFactory.CreateSegmentItem(m_segmentItemType, countPerColumn, m_itemCount, 1);
      m_segmentSize = SegmentSize.SMALL;
    }

    // The layout column height is chosen again with the same tier tests, independent of the value
    // passed to the factory; for 12 items and span 2 it is 4.
    int verticalSpacing = 0;
    int topSpacer = 0;
    if (m_itemCount <= MAX_COUNT_PER_SEGMENT_SPANS_SMALL)
    {
      countPerColumn = Math.Max(1, MAX_COUNT_PER_COLUMN_SMALL);
      verticalSpacing = UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_LARGE;
    }
    else if (m_itemCount <= MAX_COUNT_PER_SEGMENT_SPANS_MEDIUM || m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PERCENTAGE ||
        m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT || forceSmall)
    {
      countPerColumn = MAX_COUNT_PER_COLUMN_MEDIUM;
      verticalSpacing = UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM;
    }
    else
    {
      countPerColumn = MAX_COUNT_PER_COLUMN;
      verticalSpacing = UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_SMALL;
    }

    // The top spacer depends on the final column height (1, 2, or 3 and more) and on whether the
    // segment is static.
    if (m_staticSegmentSpan != 0)
    {
      topSpacer = countPerColumn <= 1 ? UISettings.Instance.SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_LARGE :
        countPerColumn < 3 ? UISettings.Instance.SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM :
        UISettings.Instance.SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_SMALL;
    }
    else
    {
      topSpacer = countPerColumn <= 1 ? UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_LARGE :
        countPerColumn < 3 ? UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM :
        UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_SMALL;
    }
    
    // Slots per page are the column height times the span, never more than the item count. With 12
    // items, span 2 and height 4 this is 8, giving two pages.
    m_displayedItemCount = Math.Min(m_itemCount, countPerColumn * m_segmentSpan);

    // The default column spacing equals the panel's per-span width, so each span holds one column.
    int horizontalSpacing = m_staticHorizontalSpacing > 0 ? m_staticHorizontalSpacing : UISettings.Instance.SEGMENTED_PANEL_HORIZONAL_SPACING;

    // Create Items
    for (int i = 0; i < Math.Max(1, m_displayedItemCount); ++i)
    {
      int column = i / countPerColumn;
      int line = i % countPerColumn;

      GameObject go2 = (GameObject)GameObject.Instantiate(go);
      go2.transform.SetParent(gameObject.transform, false);
      go2.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
      go2.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);

      // Without a static border, x is half a spacing plus one spacing per column, so column 1 at
      // spacing 100 sits at 150. y steps down one vertical spacing per line below the top spacer.
      go2.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_staticLeftBorder != 0 ? m_staticLeftBorder + go2.GetComponent<RectTransform>().sizeDelta.x / 2f + column * horizontalSpacing : horizontalSpacing / 2 + column * horizontalSpacing,
        (-verticalSpacing / 2 - verticalSpacing * line - topSpacer));

      go2.AddComponent<HoverTooltipDelay>();
      go2.name += i;

      m_items.Add(go2);
    }

    // The single slot of an empty segment shows the localized SEGMENT_NONE text, with a plus icon
    // for selectable doctor and nurse portraits and no icon otherwise.
    if (m_itemCount == 0)
    {
      if (m_segmentItemType == SegmentItemType.PORTRAIT_DOCTOR_SELECTABLE || m_segmentItemType == SegmentItemType.PORTRAIT_NURSE_SELECTABLE)
      {
        int iconPlusUsed = m_inactive ? IconManager.ICON_PLUS_DISABLED : IconManager.ICON_PLUS;
        SetItem(0, iconPlusUsed, SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE"));
      }
      else
      {
        SetItem(0, IconManager.ICON_NONE, SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE"));
      }
    }

    UpdatePageText();
  }

  /// <summary>
  /// Ceiling of item count over slots per page: 12 items at 8 per page give 1 + 1 = 2. It returns 0
  /// when nothing is displayed, which avoids dividing by zero.
  /// </summary>
  private int GetPageCount()
  {
    return m_displayedItemCount == 0 ? 0 : m_itemCount / m_displayedItemCount + (m_itemCount % m_displayedItemCount > 0 ? 1 : 0);
  }

  /// <summary>
  /// Fills the slot that shows data index index with an icon taken from IconManager by index, plus
  /// text.
  /// </summary>
  public void SetItem(int index, int iconIndex, SegmentItemInteractivity interactive, string text, bool offsetMedium = true)
  {
    // Maps a data index to a slot on the current page: with 8 per page on page 1, index 9 is slot
    // 1. Indices past the built slots log a warning and are ignored.
    int pageIndex = index - m_page * m_displayedItemCount;

    if (pageIndex >= m_items.Count)
    {
      Debug.LogWarning("Segment data overflow, TODO implement notification icon");
      return;
    }

    // Image 0 of a slot is its button background: INTERACTIVE gets the button sprite, DISABLED and
    // CHECKBOX the hidden-button sprite, and NONE leaves it unchanged.
    if (interactive == SegmentItemInteractivity.INTERACTIVE)
    {
      m_items[pageIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON);
    }
    else if (interactive == SegmentItemInteractivity.DISABLED ||
      interactive == SegmentItemInteractivity.CHECKBOX)
    {
      m_items[pageIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON_HIDDEN);
    }
    // With NONE, the icon goes into image 0 itself; every other mode puts it into image 1.
    int imageIndex = interactive == SegmentItemInteractivity.NONE ? 0 : 1;

    Image image = m_items[pageIndex].GetComponentsInChildren<Image>()[imageIndex];
    // In MEDIUM segments the icon at iconIndex + 1 is used, unless offsetMedium is false or the
    // item is a checkbox.
    image.sprite = IconManager.Instance.GetIcon(iconIndex + (offsetMedium && m_segmentSize == SegmentSize.MEDIUM && interactive != SegmentItemInteractivity.CHECKBOX ? 1 : 0));
    m_items[pageIndex].GetComponentInChildren<Text>().text = text;
  }

  /// <summary>
  /// Same as the icon-index overload, but takes the sprite and its medium variant directly;
  /// spriteMedium is chosen under the same condition as the +1 offset.
  /// </summary>
  public void SetItem(int index, Sprite sprite, Sprite spriteMedium, SegmentItemInteractivity interactive, string text, bool offsetMedium = true)
  { 
    int pageIndex = index - m_page * m_displayedItemCount;

    if (pageIndex >= m_items.Count)
    {
      Debug.LogWarning("Segment data overflow, TODO implement notification icon");
      return;
    }

    if (interactive == SegmentItemInteractivity.INTERACTIVE)
    {
      m_items[pageIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON);
    }
    else if (interactive == SegmentItemInteractivity.DISABLED ||
      interactive == SegmentItemInteractivity.CHECKBOX)
    {
      m_items[pageIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON_HIDDEN);
    }
    int imageIndex = interactive == SegmentItemInteractivity.NONE ? 0 : 1;

    Image image = m_items[pageIndex].GetComponentsInChildren<Image>()[imageIndex];

    image.sprite = (offsetMedium && m_segmentSize == SegmentSize.MEDIUM && interactive != SegmentItemInteractivity.CHECKBOX) ? spriteMedium: sprite;

    m_items[pageIndex].GetComponentInChildren<Text>().text = text;
  }

  /// <summary>
  /// Variant that also tints the icon. Here the medium offset has no opt-out and applies whenever
  /// the segment is MEDIUM and the item is not a checkbox.
  /// </summary>
  public void SetItem(int index, int iconIndex, SegmentItemInteractivity interactive, string text, Color color)
  {
    int pageIndex = index - m_page * m_displayedItemCount;

    if (pageIndex >= m_items.Count)
    {
      Debug.LogWarning("Segment data overflow, TODO implement notification icon");
      return;
    }

    if (interactive == SegmentItemInteractivity.INTERACTIVE)
    {
      m_items[pageIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON);
    }
    else if (interactive == SegmentItemInteractivity.DISABLED ||
      interactive == SegmentItemInteractivity.CHECKBOX)
    {
      m_items[pageIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON_HIDDEN);
    }

    int imageIndex = interactive == SegmentItemInteractivity.NONE ? 0 : 1;

    Image image = m_items[pageIndex].GetComponentsInChildren<Image>()[imageIndex];
    image.sprite = IconManager.Instance.GetIcon(iconIndex + (m_segmentSize == SegmentSize.MEDIUM && interactive != SegmentItemInteractivity.CHECKBOX ? 1 : 0));
    image.color = color;
    m_items[pageIndex].GetComponentInChildren<Text>().text = text;
  }

  /// <summary>
  /// Sprite variant with a tint; iconMedium is used in MEDIUM segments for every mode except
  /// CHECKBOX.
  /// </summary>
  public void SetItem(int index, Sprite icon, Sprite iconMedium, SegmentItemInteractivity interactive, string text, Color color)
  {
    int pageIndex = index - m_page * m_displayedItemCount;

    if (pageIndex >= m_items.Count)
    {
      Debug.LogWarning("Segment data overflow, TODO implement notification icon");
      return;
    }

    if (interactive == SegmentItemInteractivity.INTERACTIVE)
    {
      m_items[pageIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON);
    }
    else if (interactive == SegmentItemInteractivity.DISABLED ||
      interactive == SegmentItemInteractivity.CHECKBOX)
    {
      m_items[pageIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON_HIDDEN);
    }

    int imageIndex = interactive == SegmentItemInteractivity.NONE ? 0 : 1;

    Image image = m_items[pageIndex].GetComponentsInChildren<Image>()[imageIndex];
    image.sprite = m_segmentSize == SegmentSize.MEDIUM && interactive != SegmentItemInteractivity.CHECKBOX ? iconMedium : icon;
    image.color = color;
    m_items[pageIndex].GetComponentInChildren<Text>().text = text;
  }

  /// <summary>
  /// Shows every slot, except on the last of several pages, where slots past the end of the data
  /// are hidden. The page count is computed as in GetPageCount.
  /// </summary>
  public void UpdateVisibility()
  {
    int pageCount = m_displayedItemCount == 0 ? 0 : m_itemCount / m_displayedItemCount + (m_itemCount % m_displayedItemCount > 0 ? 1 : 0);

    for (int i = 0; i < m_displayedItemCount; ++i)
    {
      if (m_page == pageCount - 1 && pageCount > 1)
      {
        // Example: 12 items at 8 per page, on page 1: slot i is shown while 8 + i < 12, so slots 0
        // to 3 stay and 4 to 7 are hidden.
        m_items[i].SetActive(m_displayedItemCount * (pageCount - 1) + i < m_itemCount);
      }
      else
      {
        m_items[i].SetActive(true);
      }
    }
  }

  /// <summary>
  /// Returns the first T under the slot showing data index index, or null past the built slots.
  /// </summary>
  public T GetItemComponent<T>(int index) where T: Component
  {
    int pageIndex = index - m_page * m_displayedItemCount;

    if (pageIndex >= m_items.Count)
    {
      Debug.LogWarning("Segment data overflow - GetItemComponent version");
      return null;
    }

    // An index outside the current page still returns a component, taken from slot 0, after a
    // warning.
    if (!IsInRange(index))
    {
      Debug.LogWarning("Segment page out of range");
      return m_items[0].GetComponentInChildren<T>();
    }

    return m_items[pageIndex].GetComponentInChildren<T>();
  }

  /// <summary>
  /// Same mapping as above, but returns the componentIndex-th match in GetComponentsInChildren
  /// order.
  /// </summary>
  public T GetItemComponent<T>(int index, int componentIndex) where T: Component
  {
    int pageIndex = index - m_page * m_displayedItemCount;

    if (pageIndex >= m_items.Count)
    {
      Debug.LogWarning("Segment data overflow - GetItemComponent version");
      return null;
    }

    if (!IsInRange(index))
    {
      Debug.LogWarning("Segment page out of range");
      return m_items[0].GetComponentsInChildren<T>()[componentIndex];
    }

    return m_items[pageIndex].GetComponentsInChildren<T>()[componentIndex];
  }

  /// <summary>
  /// Returns image imageIndex of the slot; the off-page fallback returns slot 0's first Image,
  /// whatever imageIndex is.
  /// </summary>
  public Image GetItemImageComponent(int index, int imageIndex)
  {
    int pageIndex = index - m_page * m_displayedItemCount;

    if (pageIndex >= m_items.Count)
    {
      Debug.LogWarning("Segment data overflow - GetItemComponent version");
      return null;
    }

    if (!IsInRange(index))
    {
      Debug.LogWarning("Segment page out of range");
      return m_items[0].GetComponentInChildren<Image>();
    }

    return m_items[pageIndex].GetComponentsInChildren<Image>()[imageIndex];
  }


  /// <summary>
  /// True when index falls on the current page: page 1 at 8 per page covers 8 to 15. With nothing
  /// displayed only index 0 counts, matching the placeholder slot of an empty segment.
  /// </summary>
  public bool IsInRange(int index)
  {
    if (m_displayedItemCount == 0 && index == 0)
    {
      return true;
    }
    return index >= m_page * m_displayedItemCount && index < (m_page + 1) * m_displayedItemCount;
  }

  /// <summary>
  /// Only stores the flag; it affects the placeholder icon the next time CreateItems runs.
  /// </summary>
  public void SetInactive(bool inactive)
  {
    m_inactive = inactive;
  }
}
