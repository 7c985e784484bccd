/*
 * Draws a horizontal bar whose width is proportional to current over max, capped at m_width, with
 * optional text. A custom gauge starts hidden and appears only once SetValues reports a maximum
 * above 1, keeping its own bar height.
 */
using UnityEngine;
using UnityEngine.UI;

public class GaugeController : MonoBehaviour
{
	private const int GAUGE_HEIGHT = 12;

	public GameObject m_gaugePanel;

	public GameObject m_gaugeIcon;

	public GameObject m_gaugeText;

	public bool m_custom;

	public int m_width = 60;

	private void Start()
	{
		if (m_custom)
		{
			m_gaugePanel.SetActive(false);
		}
	}

	public void SetValues(int currentValue, int maxValue)
	{
		// Integer math truncates. Example: width 60 with 30/120 gives 15, so the bar is 16 wide
		// because of the +1. A value of 1/7 gives 8, and a maximum of 0 gives 0.
		int num = ((maxValue != 0) ? (m_width * currentValue / maxValue) : 0);
		num = System.Math.Min(num, m_width);
		if (!m_custom)
		{
			// Non-custom bars always get a fixed height of 12.
			m_gaugePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(num + 1, 12f);
		}
		else if (maxValue > 1)
		{
			m_gaugePanel.SetActive(true);
			m_gaugePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(num + 1, m_gaugePanel.GetComponent<RectTransform>().sizeDelta.y);
		}
		if (m_gaugeText != null)
		{
			// The label shows current/max, for example "30/120".
			m_gaugeText.GetComponent<Text>().text = string.Empty + currentValue + "/" + maxValue;
		}
	}

	/// <summary>
	/// This overload skips the +1 and the custom handling, and it needs m_gaugeText to be set.
	/// </summary>
	public void SetValues(int currentValue, int maxValue, string text)
	{
		int num = ((maxValue != 0) ? (m_width * currentValue / maxValue) : 0);
		num = System.Math.Min(num, m_width);
		m_gaugePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(num, 12f);
		m_gaugeText.GetComponent<Text>().text = text;
	}
}
