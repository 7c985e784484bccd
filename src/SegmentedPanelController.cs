/*
 * Splits the span columns set by SetSegmentCount among a panel's segments in proportion to each
 * segment's m_itemCount, then lays each segment out and positions it left to right. Callers run
 * Init, create segments with CreateSegmentPanel, which adds them to m_segments, set item counts,
 * then call UpdateSegments. Fixed segments keep their own span. A segment whose share floors to
 * zero, or that holds at most one item, is pinned to one span, and the rest is shared again among
 * the others. The last segment absorbs any rounding difference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SegmentedPanelController : MonoBehaviour
{
  // number of segment spans of the panel
  private int m_segmentCount;

  // number of segments - can be tweaked during setup phase
  private int m_dynamicSegmentCount;

  // array of segments
  public List<GameObject> m_segments;

  public void Init()
  {
    m_segments = new List<GameObject>();
  }

  public void SetSegmentCount(int segmentCount)
  {
    m_segmentCount = segmentCount;
  }

  public void AddSegment(GameObject segmentObject)
  {
    m_segments.Add(segmentObject);
  }

  /// <summary>
  /// Example with 6 spans: fixed A with span 1, B with 10 items, C with 1 item. The first pass
  /// shares 5 spans over 11 items: B gets 10*5/11 = 4, and C gets 0, so it is pinned to 1. The
  /// second pass shares 4 spans over B's 10 items, giving B (int)(0.49 + 4) = 4. The spans 1+4+1
  /// already total 6, so C gains 0.
  /// </summary>
  public void UpdateSegments()
  {
    m_dynamicSegmentCount = m_segmentCount;

    int totalItemCount = 0;
    foreach (GameObject segmentObject in m_segments)
    {
      SegmentController segmentController = segmentObject.GetComponent<SegmentController>();
      
      // sum up items of non fixed segments
      if (!segmentController.IsFixed())
      {
        segmentController.m_isForcedToOne = false;
        totalItemCount += segmentController.m_itemCount;
      }
      else
      {
        // Fixed segments' spans are taken out of the pool shared by the others.
        m_dynamicSegmentCount -= segmentController.m_segmentSpan;
      }
    }

    // init rough values of dynamicSectionCount to ratio
    foreach (GameObject segmentObject in m_segments)
    {
      SegmentController segmentController = segmentObject.GetComponent<SegmentController>();
      if (!segmentController.IsFixed() && !segmentController.m_isForcedToOne)
      {
        // When no resizable segment has items, each gets one span.
        if (totalItemCount == 0)
        {
          segmentController.m_segmentSpan = 1;
        }
        else
        {
          // Integer division floors this first estimate; a zero result or a segment with at most
          // one item stays pinned to one span for the rest of this call.
          segmentController.m_segmentSpan = segmentController.m_itemCount * m_dynamicSegmentCount / totalItemCount;
          segmentController.m_isForcedToOne = segmentController.m_segmentSpan == 0 || segmentController.m_itemCount <= 1;

          if (segmentController.m_segmentSpan == 0)
          {
            segmentController.m_segmentSpan = 1;
          }
        }
      }
    }

    totalItemCount = 0;
    // The pool left for unpinned segments is recounted now that the pinned spans are known.
    m_dynamicSegmentCount = m_segmentCount;

    // no we evalute dynamicSection count based on the sections that are not forced to 1
    foreach (GameObject segmentObject in m_segments)
    {
      SegmentController segmentController = segmentObject.GetComponent<SegmentController>();
      if (segmentController.IsFixed() || segmentController.m_isForcedToOne)
      {
        m_dynamicSegmentCount -= segmentController.m_segmentSpan;
      }
      else
      {
        totalItemCount += segmentController.m_itemCount;
      }
    }

    // verify and compute new total count, minium segment count is 1
    int totalSegmentSpanCount = 0;
    foreach (GameObject segmentObject in m_segments)
    {
      SegmentController segmentController = segmentObject.GetComponent<SegmentController>();

      int segmentSpan = 1;

      // recalculate section span according to percentage of all items
      if (!segmentController.IsFixed() && !segmentController.m_isForcedToOne)
      {
        // Adding 0.49 before truncating rounds to nearest, with halves going down: a share of 2.6
        // gives 3, while 2.5 gives 2.
        segmentSpan = (int)(0.49f + segmentController.m_itemCount * (float)m_dynamicSegmentCount / totalItemCount);
      }
      else if (segmentController.IsFixed())
      {
        segmentSpan = segmentController.m_segmentSpan;
      }

      segmentSpan = Math.Max(segmentSpan, 1);

      segmentController.m_segmentSpan = segmentSpan;

      // The last segment gains or loses the difference, so all spans sum to m_segmentCount.
      if (segmentObject == m_segments[m_segments.Count - 1])
      {
        int spanCount = 0;
        foreach (GameObject segmentObject2 in m_segments)
        {
          spanCount += segmentObject2.GetComponent<SegmentController>().m_segmentSpan;
        }
        segmentController.m_segmentSpan += m_segmentCount - spanCount;
        segmentSpan = segmentController.m_segmentSpan;
      }

      // Rebuilds the segment's slots for its new span, using the adjusted span for the last
      // segment.
      segmentController.SetLayout(segmentController.m_itemCount, segmentSpan);

      // reposition
      segmentObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
      segmentObject.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
      // x puts the segment after the spans before it, offset by half its own width. Its width is
      // one horizontal spacing per span, and its height is fixed.
      segmentObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(UISettings.Instance.SEGMENTED_PANEL_LEFT_BORDER + UISettings.Instance.SEGMENTED_PANEL_HORIZONAL_SPACING * totalSegmentSpanCount + UISettings.Instance.SEGMENTED_PANEL_HORIZONAL_SPACING / 2 * segmentController.m_segmentSpan, -UISettings.Instance.SEGMENTED_PANEL_SEGMENT_HEIGHT / 2f);
      segmentObject.GetComponent<RectTransform>().sizeDelta = new Vector2(UISettings.Instance.SEGMENTED_PANEL_HORIZONAL_SPACING * segmentController.m_segmentSpan, UISettings.Instance.SEGMENTED_PANEL_SEGMENT_HEIGHT);

      totalSegmentSpanCount += segmentController.m_segmentSpan;
    }
  }

  /// <summary>
  /// Clones a panel prefab with or without a left separator, attaches and initialises a
  /// SegmentController, and gives it a one-item, one-span layout until UpdateSegments sizes it.
  /// Init must have run, since the segment is added to m_segments.
  /// </summary>
  public GameObject CreateSegmentPanel(string segmentName, string locTextDatabaseID, GameObject parent, SegmentResizing isFixed, SegmentPanelType withSeparator,
    SegmentItemType segmentItemType = SegmentItemType.AUTOMATICALLY_RESIZED)
  {
    GameObject newSegment = (GameObject)GameObject.Instantiate(withSeparator == SegmentPanelType.LEFT_SEPARATOR ? StreamingAssetManager.GetInstance().m_segmentPanelWithSeparatorPrefab : StreamingAssetManager.GetInstance().m_segmentPanelNoSeparatorPrefab);
    newSegment.transform.SetParent(parent.transform, false);
    newSegment.AddComponent<SegmentController>().Init(segmentItemType, locTextDatabaseID);

    newSegment.GetComponent<SegmentController>().m_segmentResizing = isFixed;
    newSegment.GetComponent<SegmentController>().SetLayout(1, 1);

    AddSegment(newSegment);

    return newSegment;
  }

  /// <summary>
  /// Same as the other overload, but attaches custom content before the first SetLayout, so the
  /// segment builds no item slots.
  /// </summary>
  public GameObject CreateSegmentPanel(string segmentName, string locTextDatabaseID, 
    GameObject parent, GameObject specificContent,
    SegmentResizing isFixed, SegmentPanelType withSeparator, 
    SegmentItemType segmentItemType = SegmentItemType.AUTOMATICALLY_RESIZED)
  {
    GameObject newSegment = (GameObject)GameObject.Instantiate(withSeparator == SegmentPanelType.LEFT_SEPARATOR ? StreamingAssetManager.GetInstance().m_segmentPanelWithSeparatorPrefab : StreamingAssetManager.GetInstance().m_segmentPanelNoSeparatorPrefab);
    newSegment.transform.SetParent(parent.transform, false);
    newSegment.AddComponent<SegmentController>().Init(segmentItemType, locTextDatabaseID);

    newSegment.GetComponent<SegmentController>().m_segmentResizing = isFixed;
    newSegment.GetComponent<SegmentController>().SetContent(specificContent);
    newSegment.GetComponent<SegmentController>().SetLayout(1, 1);
    AddSegment(newSegment);

    return newSegment;
  }
}
