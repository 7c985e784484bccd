/*
 * Every frame writes three statistics texts, without budget figures: all-time, previous day and
 * current day. When the hospital returns no previous statistics, the previous-day text is set
 * empty.
 */
using Solrelix;

using UnityEngine;
using UnityEngine.UI;



public class HospitalManagementStatisticsController : MonoBehaviour
{
    public GameObject m_textStatistics;
    public GameObject m_textStatisticsYesterday;
    public GameObject m_textStatisticsDay;

    public void Start()
    {
    }
    
    // Update is called once per frame
	public void Update ()
	{
	    m_textStatistics.GetComponent<Text>().text = Hospital.Instance.m_state.m_allTimeStatistics.ToStringNoBudget();

	    DailyStatistics yesterdayStatistic = Hospital.Instance.GetPreviousStatistics(); 

        m_textStatisticsYesterday.GetComponent<Text>().text  =  yesterdayStatistic == null ? string.Empty : yesterdayStatistic.ToStringNoBudget();

        m_textStatisticsDay.GetComponent<Text>().text = Hospital.Instance.m_state.m_dailyStatistics.ToStringNoBudget();
    }
}
