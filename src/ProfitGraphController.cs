/*
 * Plots daily profit from the statistics history on a UILineRenderer each frame. When m_drawAxis
 * is set, it draws the zero line, the bounds and min and max labels instead. It also provides
 * GetRoundedValue, which PatientGraphController uses for its scale. The range is found from the
 * data, padded, and rounded outward, so the plot sits inside round-number bounds.
 */
using System;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;




public class ProfitGraphController : MonoBehaviour
{
    public bool m_drawAxis;




    public GameObject m_textMax;
    public GameObject m_textMin;


    /// <summary>
    /// Returns the smallest number of the form d × 10^k (d from 1 to 9, k at least 1) that is
    /// strictly greater than max, trying 10, 20, ..., 90, 100, 200 in turn. So 12 gives 20, 95
    /// gives 100, 100 gives 200, and zero or negative input gives 10.
    /// </summary>
    public static int GetRoundedValue(int max)
    {
        int sh = 1;
        int ten = 10;

        while (sh * ten < int.MaxValue)
        {
            if (sh * ten > max)
            {
                return sh * ten;
            }

            sh++;

            if (sh >= 10)
            {
                sh = 1;
                ten *= 10;
            }
        }

        return max;
    }
    // Update is called once per frame
	public void Update ()
    {
   
	    float max = float.MinValue;
        float min = float.MaxValue;

	    for (int i = 0; i < Hospital.Instance.m_state.m_statisticsHistory.Count; i++)
	    {
	        max = Math.Max(max, Hospital.Instance.m_state.m_statisticsHistory[i].m_profit);
	        min = Math.Min(min, Hospital.Instance.m_state.m_statisticsHistory[i].m_profit);
        }

        // Max is raised to at least 0, so the range includes zero when every profit is negative.
        max = Math.Max(max, 0);

	    float maxMin = max - min;

        // Each end is pushed out by 10% of the span; for profits 100, -40 and 250, the span is
        // 290, max becomes 279 and min becomes -69.
        max += maxMin*0.1f;
        min -= maxMin*0.1f;      

        // Max rounds up and min rounds away from zero through the same helper, giving 300 and -70
        // in the example. Because the helper returns at least 10, min ends at -10 or lower even
        // when every profit is positive.
        max = GetRoundedValue((int)max);                  
        min = -GetRoundedValue(-(int)min);

	

        float difference = max - min;

	    if (!m_drawAxis)
	    {
	        GetComponent<UILineRenderer>().SetCapacity(Hospital.Instance.m_state.m_statisticsHistory.Count);

            if (difference > 0)
            {
                for (int i = 0; i < Hospital.Instance.m_state.m_statisticsHistory.Count; i++)
                {

                    // Maps min to 0 and max to 1, so in the example a profit of 100 becomes (100 +
                    // 70) / 370, about 0.46. Each point also records whether its profit is
                    // negative.
                    float value = (Hospital.Instance.m_state.m_statisticsHistory[i].m_profit - min) / difference;
                    float time = (float)i / Math.Max(1, Hospital.Instance.m_state.m_statisticsHistory.Count - 1);
                    GetComponent<UILineRenderer>().Points[i] = new Vector2(time, value);
                    GetComponent<UILineRenderer>().m_negativeValue[i] = Hospital.Instance.m_state.m_statisticsHistory[i].m_profit < 0;
                }
            }
            else
            {
                GetComponent<UILineRenderer>().Points = new[]
                {
                    new Vector2(0, 0),
                    new Vector2(1,0)
                };
            }
	    }
	    else
	    {
	       
            if (difference > 0)
            {

                m_textMin.SetActive(true);
                m_textMax.SetActive(true);

                m_textMin.GetComponent<Text>().text = ((int) min).ToString();

                m_textMax.GetComponent<Text>().text = ((int) max).ToString();

                GetComponent<UILineRenderer>().SetCapacity(6);
                // The first pair is the zero line at height -min / difference, 70 / 370 ≈ 0.19 in
                // the example. The other two pairs are the bottom and top edges, matching the min
                // and max labels.
                float height = (0 - min) / difference;
                float width = 0;
                GetComponent<UILineRenderer>().Points[0] = new Vector2(width, height);

                width = 1;
                GetComponent<UILineRenderer>().Points[1] = new Vector2(width, height);

                height = 0;
                width = 0;
                GetComponent<UILineRenderer>().Points[2] = new Vector2(width, height);


                height = 0;
                width = 1;
                GetComponent<UILineRenderer>().Points[3] = new Vector2(width, height);

                height = 1;
                width = 0;
                GetComponent<UILineRenderer>().Points[4] = new Vector2(width, height);


                height = 1;
                width = 1;
                GetComponent<UILineRenderer>().Points[5] = new Vector2(width, height);


            }
            else
            {
                // With no positive range, the labels are hidden and a single bottom line is drawn.
                m_textMin.SetActive(false);
                m_textMax.SetActive(false);

                GetComponent<UILineRenderer>().SetCapacity(2);
                GetComponent<UILineRenderer>().Points = new[]
                {
                    new Vector2(0, 0),
                    new Vector2(1,0)
                };
            }

	    }

        // Marks the renderer for a full rebuild after its points have changed.
        GetComponent<UILineRenderer>().SetAllDirty();
    }
}
