/*
 * Shows a department name together with a prestige gauge when the department is active, or a
 * "none" icon when it is not.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrestigeNameGaugeController : MonoBehaviour
{
    public GameObject m_iconNone;
    public GameObject m_prestigeGauge;
    public GameObject m_textName;

    public void UpdateData(string textName, bool activeDepartment, int totalPrestige )
    {
        m_textName.GetComponent<Text>().text = textName;
        if(activeDepartment)
        {
            m_iconNone.SetActive(false);
            m_prestigeGauge.SetActive(true);
            // The gauge receives the total prestige and the fixed value 100.
            m_prestigeGauge.GetComponent<GaugeIconsController>().SetValues(totalPrestige, 100);
        }
        else
        {
            m_iconNone.SetActive(true);
            m_prestigeGauge.SetActive(false);
        }
    }
}
