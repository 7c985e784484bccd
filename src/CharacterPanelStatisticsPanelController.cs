/*
 * Fills a doctor's rating and last-shift statistic segments in the character panel, or swaps both
 * for "none" placeholders when the employee has no doctor behaviour. UpdateData is the entry
 * point: it picks a path, refreshes the rating tooltip while it is hovered, then stores the
 * employee. Because of that stored employee, a non-doctor hides the segments only when it first
 * replaces another employee, not on every refresh. FillStatistics picks one statistic by
 * department and builds its label in a reused StringBuilder.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class CharacterPanelStatisticsPanelController : MonoBehaviour
{
    public GameObject m_ratingSegmentItem;
    public GameObject m_ratingSegmentItemNone;
    public GameObject m_statisticSegmentItem;
    public GameObject m_statisticSegmentItemNone;

    /// <summary>
    /// Employee from the previous UpdateData call, compared against the new one so a repeated
    /// non-doctor does not re-run HideStatistics on each refresh.
    /// </summary>
    private EntityIDPointer<Entity> m_employee;
    /// <summary>
    /// Shared by every statistic label; each branch of FillStatistics sets Length to 0 before
    /// appending, so no new builder is made per refresh.
    /// </summary>
    private readonly System.Text.StringBuilder m_cachedStringBuilder = new System.Text.StringBuilder();

    public void UpdateData(Entity employee)
    {
        BehaviorDoctor behaviorDoctor = employee.GetComponent<BehaviorDoctor>();
        // A non-doctor that matches the stored employee falls through both branches, leaving the
        // segments as they were.
        if (behaviorDoctor == null && m_employee != employee)
        {
            HideStatistics();
        }
        else if (behaviorDoctor != null)
        {
            FillRating(behaviorDoctor);
            FillStatistics(employee, behaviorDoctor);
        }

        // Runs whether or not the employee is a doctor, so the rating tooltip text is set even
        // while the placeholder is shown.
        if (m_ratingSegmentItem.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_RATING", null);
        }

        m_employee = employee;
    }

    private void HideStatistics()
    {
        m_ratingSegmentItem.SetActive(false);
        m_ratingSegmentItemNone.SetActive(true);
        // Assumes the placeholder has at least two Image children in hierarchy order: the first is
        // made fully transparent and the second shows the none icon.
        m_ratingSegmentItemNone.GetComponentsInChildren<Image>()[0].color = new Color(0, 0, 0, 0);
        m_ratingSegmentItemNone.GetComponentsInChildren<Image>()[1].sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
        m_ratingSegmentItemNone.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("NONE");

        m_statisticSegmentItem.SetActive(false);
        m_statisticSegmentItemNone.SetActive(true);
        m_statisticSegmentItemNone.GetComponentsInChildren<Image>()[0].color = new Color(0, 0, 0, 0);
        m_statisticSegmentItemNone.GetComponentsInChildren<Image>()[1].sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE);
        m_statisticSegmentItemNone.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("NONE");
    }

    private void FillRating(BehaviorDoctor behaviorDoctor)
    {
        m_ratingSegmentItem.SetActive(true);
        m_ratingSegmentItemNone.SetActive(false);
        // Shown both as a gauge filled out of 100 and as text, so a score of 72 becomes "72%".
        int averagePatientScore = behaviorDoctor.GetAveragePatientScore();
        m_ratingSegmentItem.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("RATING");
        m_ratingSegmentItem.GetComponentInChildren<GaugeController>().SetValues(averagePatientScore, 100, StringTable.GetInstance().GetLocalizedText(string.Empty));
        m_ratingSegmentItem.GetComponentInChildren<GaugeController>().m_gaugeText.GetComponent<Text>().text = averagePatientScore + "%";
        m_ratingSegmentItem.GetComponent<SkillLevelSegmentController>().m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(161);
        // Hue rises with the score: 0 gives hue 0 (red), 50 gives 0.15 and 100 gives 0.3, a green;
        // saturation and value stay at 0.8.
        m_ratingSegmentItem.GetComponent<SkillLevelSegmentController>().m_icon.GetComponent<Image>().color = Color.HSVToRGB(((float)averagePatientScore * 0.003f), 0.8f, 0.8f);
    }

    private void FillStatistics(Entity employee, BehaviorDoctor behaviorDoctor)
    {
        EmployeeComponent employeeComponent = employee.GetComponent<EmployeeComponent>();
        m_statisticSegmentItem.SetActive(true);
        m_statisticSegmentItemNone.SetActive(false);
        // The first child Image is made transparent before branching, so it stays hidden whichever
        // statistic follows.
        m_statisticSegmentItem.GetComponentsInChildren<Image>()[0].color = new Color(0, 0, 0, 0);
        // Emergency-department doctors and clinic employees get the diagnosis rate; the department
        // is matched by comparing its type against the DPT_EMERGENCY database entry.
        if (behaviorDoctor.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY") || employeeComponent.IsClinicEmployee())
        {
            m_statisticSegmentItem.GetComponentsInChildren<Image>()[1].sprite = IconManager.Instance.GetIcon(2311);
            m_cachedStringBuilder.Length = 0;
            m_cachedStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("DOCTORS_STATISTICS_DIAGNOSTIC_PERCENTAGE"));
            m_cachedStringBuilder.Append(": ");
            // Guarded so a shift with no diagnoses shows 0 instead of dividing by zero; otherwise
            // the float result is truncated by the cast, e.g. 2 correct and 1 misdiagnosed gives
            // 66.67, shown as 66.
            int percentage = (behaviorDoctor.m_state.m_lastShiftStatistics.m_correctlyDiagnosed + behaviorDoctor.m_state.m_lastShiftStatistics.m_misdiagnosed == 0) ? 0 :
                             (int)(100f * (behaviorDoctor.m_state.m_lastShiftStatistics.m_correctlyDiagnosed) / (behaviorDoctor.m_state.m_lastShiftStatistics.m_correctlyDiagnosed + behaviorDoctor.m_state.m_lastShiftStatistics.m_misdiagnosed));
            m_cachedStringBuilder.Append(percentage);
            m_cachedStringBuilder.Append("%");
            m_statisticSegmentItem.GetComponentInChildren<Text>().text = m_cachedStringBuilder.ToString();
        }
        else if (behaviorDoctor.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
        {
            // ICU doctors show how many collapses they saved last shift.
            m_cachedStringBuilder.Length = 0;
            m_cachedStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("DOCTORS_STATISTICS_SAVED_COLLAPSES"));
            m_cachedStringBuilder.Append(": ");
            m_cachedStringBuilder.Append(behaviorDoctor.m_state.m_lastShiftStatistics.m_savedCollapses);
            m_statisticSegmentItem.GetComponentInChildren<Text>().text = m_cachedStringBuilder.ToString();
            m_statisticSegmentItem.GetComponentsInChildren<Image>()[1].sprite = IconManager.Instance.GetIcon(160);
        }
        else
        {
            // Any other department falls back to the surgery count from the last shift.
            m_cachedStringBuilder.Length = 0;
            m_cachedStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("DOCTORS_STATISTICS_SURGERIES"));
            m_cachedStringBuilder.Append(": ");
            m_cachedStringBuilder.Append(behaviorDoctor.m_state.m_lastShiftStatistics.m_surgeries);
            m_statisticSegmentItem.GetComponentInChildren<Text>().text = m_cachedStringBuilder.ToString();
            m_statisticSegmentItem.GetComponentsInChildren<Image>()[1].sprite = IconManager.Instance.GetIcon(2389);
        }
    }
}
