/*
 * Fills the top layer image by the current/max ratio, so 3 of 4 gives 0.75. SetColor tints both
 * the top layer and this object's own image.
 */
using UnityEngine;
using UnityEngine.UI;

public class GaugeIconsController : MonoBehaviour
{
	public GameObject m_gaugeTopLayer;

	public void SetValues(int currentValue, int maxValue)
	{
		m_gaugeTopLayer.GetComponent<Image>().fillAmount = (float)currentValue / (float)maxValue;
	}

	public void SetColor(Color color)
	{
		m_gaugeTopLayer.GetComponent<Image>().color = color;
		GetComponent<Image>().color = color;
	}
}
