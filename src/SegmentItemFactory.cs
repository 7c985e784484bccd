/*
 * Chooses the prefab to clone for a segment's item slots, reading it from StreamingAssetManager,
 * and returns it without instantiating it. Plain resizable items, and every type when there are
 * zero items, pick small, medium or large by forcedSize. Percentage and patient-portrait items
 * have only medium and large variants. The remaining listed types map to one fixed prefab each,
 * whatever the size. SegmentController.CreateItems passes a forcedSize of 1, 2 or 4.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class constructs items for Segment Controller
/// </summary>
public class SegmentItemFactory
{
  /// <summary>
  /// forcedSize values 1, 2 and 4 select small, medium and large; any other value, including the
  /// default -1, falls back to countPerColumn.
  /// </summary>
  public static UnityEngine.Object CreateSegmentItem(SegmentItemType itemType, int countPerColumn, int itemCount, int forcedSize = -1)
  {
    UnityEngine.Object go = null;

    if (itemType == SegmentItemType.AUTOMATICALLY_RESIZED || itemCount == 0)
    {
      if (forcedSize == 1)
      {
        go = StreamingAssetManager.GetInstance().m_segmentItemSmallPrefab;
      }
      else if (forcedSize == 2)
      {
        go = StreamingAssetManager.GetInstance().m_segmentItemMediumPrefab;
      }
      else if (forcedSize == 4)
      {
        go = StreamingAssetManager.GetInstance().m_segmentItemLargePrefab;
      }
      else
      {
        // Fallback by column height: 1 or less gives large, 2 gives medium, and more gives small.
        go = countPerColumn <= 1 ? StreamingAssetManager.GetInstance().m_segmentItemLargePrefab :
          countPerColumn <= 2 ? StreamingAssetManager.GetInstance().m_segmentItemMediumPrefab :
          StreamingAssetManager.GetInstance().m_segmentItemSmallPrefab;
      }
    }
    else if (itemType == SegmentItemType.AUTOMATICALLY_RESIZED_PERCENTAGE)
    {
      if (forcedSize == 2)
      {
        go = StreamingAssetManager.GetInstance().m_segmentItemMediumPercentagePrefab;
      }
      else if (forcedSize == 4)
      {
        go = StreamingAssetManager.GetInstance().m_segmentItemLargePercentagePrefab;
      }
      else
      {
        // Without a forced size of 2 or 4, one per column gives the large variant and anything
        // more the medium one; a forcedSize of 1 also lands here.
        go = countPerColumn <= 1 ? StreamingAssetManager.GetInstance().m_segmentItemLargePercentagePrefab :
          StreamingAssetManager.GetInstance().m_segmentItemMediumPercentagePrefab;
      }
    }
    else if (itemType == SegmentItemType.AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT)
    {
      if (forcedSize == 2)
      {
        go = StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsMediumPrefab;
      }
      else if (forcedSize == 4)
      {
        go = StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsLargePrefab;
      }
      else
      {
        go = countPerColumn <= 1 ? StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsLargePrefab :
          StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsMediumPrefab;
      }
    }
    else
    {
      // Types with no case here leave go null, and null is returned.
      switch (itemType)
      {
        case SegmentItemType.SKILL:
          go = StreamingAssetManager.GetInstance().m_segmentItemSkillPrefab;
          break;
        case SegmentItemType.PORTRAIT_DOCTOR:
        case SegmentItemType.PORTRAIT_DOCTOR_SELECTABLE:
          go = StreamingAssetManager.GetInstance().m_segmentItemPortraitDoctorPrefab;
          break;
        case SegmentItemType.PORTRAIT_NURSE:
        case SegmentItemType.PORTRAIT_NURSE_SELECTABLE:
          go = StreamingAssetManager.GetInstance().m_segmentItemPortraitNursePrefab;
          break;
        case SegmentItemType.PORTRAIT_PATIENT:
          // Patient portraits of this non-resizable type use the large stars prefab.
          go = StreamingAssetManager.GetInstance().m_segmentItemPortraitStarsLargePrefab;
          break;
        case SegmentItemType.CHARACTER_LEVEL_DOCTOR:
          go = StreamingAssetManager.GetInstance().m_prefabCharacterLevelPanelDoctor;
          break;
        case SegmentItemType.CHARACTER_LEVEL_NURSE:
          go = StreamingAssetManager.GetInstance().m_prefabCharacterLevelPanelNurse;
          break;
        case SegmentItemType.CHARACTER_LEVEL_LAB_SPECIALIST:
          go = StreamingAssetManager.GetInstance().m_prefabCharacterLevelPanelLabSpecialist;
          break;
        case SegmentItemType.CHARACTER_LEVEL_JANITOR:
          go = StreamingAssetManager.GetInstance().m_prefabCharacterLevelPanelJanitor;
          break;
      }
    }

    return go;
  }
}
