/*
 * Plots patient counts from the hospital's statistics history on a UILineRenderer every frame.
 * When m_drawAxis is set, it draws guide lines and min, mid and max labels instead. Both modes
 * scale against the largest daily total of treated plus untreated patients, rounded up by
 * ProfitGraphController.GetRoundedValue, so a data instance and an axis instance compute the same
 * scale.
 */
using Solrelix;

using UnityEngine;
using UnityEngine.UI;

public class PatientGraphController : MonoBehaviour
{
    /// <summary>
    /// When set, only treated patients are plotted, in green, instead of treated plus untreated, in
    /// black; the scale still uses the totals.
    /// </summary>
    public bool m_showOnlyTreated;
    public bool m_drawAxis; 
    public GameObject m_textMax;
    public GameObject m_textMid;
    public GameObject m_textMin;


    // Update is called once per frame
	public void Update ()
    {
        GetComponent<UILineRenderer>().SetCapacity(Hospital.Instance.m_state.m_statisticsHistory.Count);

	    float max = float.MinValue;

	    for (int i = 0; i < Hospital.Instance.m_state.m_statisticsHistory.Count; i++)
	    {
	        max = System.Math.Max(max, Hospital.Instance.m_state.m_statisticsHistory[i].m_treatedPatients + Hospital.Instance.m_state.m_statisticsHistory[i].m_untreatedPatients);
	    }

	    // For example, daily totals of 4, 12 and 7 give a max of 12, which rounds to 20.
	    max = ProfitGraphController.GetRoundedValue((int)max);

        float difference = max;


	    if (!m_drawAxis)
	    {
	        if (difference > 0)
	        {
	            for (int i = 0; i < Hospital.Instance.m_state.m_statisticsHistory.Count; i++)
	            {
	                // Points are normalised to 0..1 on both axes. Here y is the count over the
	                // rounded max, and x is i / (count - 1), where Max(1, ...) avoids dividing by
	                // zero with a single entry. The totals 4, 12 and 7 become (0, 0.2), (0.5, 0.6)
	                // and (1, 0.35).
	                float value = m_showOnlyTreated ? (Hospital.Instance.m_state.m_statisticsHistory[i].m_treatedPatients) / difference : (Hospital.Instance.m_state.m_statisticsHistory[i].m_treatedPatients + Hospital.Instance.m_state.m_statisticsHistory[i].m_untreatedPatients) / difference;

	                float time = (float)i / System.Math.Max(1, Hospital.Instance.m_state.m_statisticsHistory.Count - 1);
	                GetComponent<UILineRenderer>().Points[i] = new Vector2(time, value);
	            }
	        }
	        else
	        {
	            // Without a positive scale, a flat line along the bottom replaces the points.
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

                m_textMin.GetComponent<Text>().text = "0";

                m_textMax.GetComponent<Text>().text = ((int)max).ToString();

                // Integer division, so a max of 30 labels the middle 15.
                m_textMid.GetComponent<Text>().text = ((int)max / 2).ToString();

                // Six points form three pairs at heights 0, 0.5 and 1, each running from x 0 to x
                // 1, matching the min, mid and max labels.
                GetComponent<UILineRenderer>().SetCapacity(6);

                float heightAxis1 = 0;
                float widthAxis1 = 0;
                GetComponent<UILineRenderer>().Points[0] = new Vector2(widthAxis1, heightAxis1);

                float heightAxis2 = 0;
                float widthAxis2 = 1;
                GetComponent<UILineRenderer>().Points[1] = new Vector2(widthAxis2, heightAxis2);

                heightAxis1 = 0.5f;
                widthAxis1 = 0;
                GetComponent<UILineRenderer>().Points[2] = new Vector2(widthAxis1, heightAxis1);


                heightAxis2 = 0.5f;
                widthAxis2 = 1;
                GetComponent<UILineRenderer>().Points[3] = new Vector2(widthAxis2, heightAxis2);

                heightAxis1 = 1;
                widthAxis1 = 0;
                GetComponent<UILineRenderer>().Points[4] = new Vector2(widthAxis1, heightAxis1);


                heightAxis2 = 1;
                widthAxis2 = 1;
                GetComponent<UILineRenderer>().Points[5] = new Vector2(widthAxis2, heightAxis2);


            }
            else
            {
                // With no positive scale, the min and max labels are hidden and only a bottom line
                // is drawn.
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

        // The colour and SetAllDirty apply in both modes; SetAllDirty marks the renderer's layout,
        // vertices and material for rebuild.
        GetComponent<UILineRenderer>().color = m_showOnlyTreated ? Color.green : Color.black;
        GetComponent<UILineRenderer>().SetAllDirty();
    }
}
