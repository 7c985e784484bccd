/*
 * A circular gauge. SetValues sets its fill and label, and a click turns the cursor's angle around
 * the pivot into a value in the range 0 to 1, measured clockwise from the top. A click stores that
 * value and reports it to the registered delegate; the fill changes only when SetValues is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class GaugeCircularController : MonoBehaviour
{
	public delegate void GaugeCircularDelegate(float value);

	public GameObject m_gaugeIcon;

	public GameObject m_gaugeText;

	public float m_value = 0.5f;

	private GaugeCircularDelegate m_delegateOnClicked;

	private void Awake()
	{
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	public void SetValues(float currentValue, string text)
	{
		m_gaugeIcon.GetComponent<Image>().fillAmount = currentValue;
		m_gaugeText.GetComponent<Text>().text = text;
	}

	public void SetOnClickedDelegate(GaugeCircularDelegate gaugeCircularDelegate)
	{
		m_delegateOnClicked = gaugeCircularDelegate;
	}

	public void OnClick()
	{
		Vector2 localPoint;
		// A null camera is what a Screen Space Overlay canvas expects. The local point is measured
		// from the rect's pivot.
		if (RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), Input.mousePosition, null, out localPoint))
		{
			Vector2 normalized = localPoint.normalized;
			// Asin of x gives the angle from the top for the right half. Examples: top (0,1) gives
			// 0, right (1,0) gives π/2, and the value is 0.25.
			float num = Mathf.Asin(normalized.x);
			if (normalized.y < 0f)
			{
				// Lower half: bottom (0,-1) gives π, so the value is 0.5; lower-left (-0.71,-0.71)
				// gives 1.25π, so the value is 0.625.
				num = (float)System.Math.PI - num;
			}
			else if (normalized.y > 0f && normalized.x < 0f)
			{
				// Upper-left: (-0.71,0.71) gives asin -π/4, which becomes 1.75π, so the value is
				// 0.875.
				num = (float)System.Math.PI * 2f + num;
			}
			m_value = num / ((float)System.Math.PI * 2f);
			if (m_delegateOnClicked != null)
			{
				m_delegateOnClicked(m_value);
			}
		}
	}
}
