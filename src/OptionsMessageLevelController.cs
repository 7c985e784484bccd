/*
 * Each frame, once the child hover delay reports the tooltip is due, fills the shared text tooltip
 * with the localized message, passing three placeholder parameters.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMessageLevelController : MonoBehaviour
{
    public GameObject m_button;
    public GameObject m_buttonMessageLevel;

    public string m_messageTextID;

	public void Update()
	{
		if (GetComponentInChildren<HoverTooltipDelay> ().ShouldShowToolTip ()) 
		{
			TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(StringTable.GetInstance().GetLocalizedText(m_messageTextID, "[...]", "[...]", "[...]"), true);
		}
		
	}
}
