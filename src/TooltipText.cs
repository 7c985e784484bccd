/*
 * Shows a single-text tooltip whose height follows its text. SetText looks the text up in
 * StringTable with optional parameters, while SetTextDirect shows a string as given and can leave
 * the position unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipText : TooltipBase
{
	public void SetText(string textLocalizationID, string[] tooltipParameters = null)
	{
		Text textField = GetComponentInChildren<Text>();
		textField.text = StringTable.GetInstance().GetLocalizedText(textLocalizationID, tooltipParameters);
		RectTransform rect = GetComponent<RectTransform>();
		// The height becomes the text's preferred height plus 32, so a 40-high text gives 72. The
		// width is kept.
		rect.sizeDelta = new Vector2(rect.sizeDelta.x, textField.preferredHeight + 32);
		SetPositionToMouse();
		KeepActive();
		transform.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}

	public void SetTextDirect(string text, bool setPositionToMouse = true)
	{
		Text textField = GetComponentInChildren<Text>();
		textField.text = text;
		RectTransform rect = GetComponent<RectTransform>();
		rect.sizeDelta = new Vector2(rect.sizeDelta.x, textField.preferredHeight + 32);
		// With setPositionToMouse false, the tooltip stays where it was but is still kept active
		// and raised to the front.
		if (setPositionToMouse)
		{
			SetPositionToMouse();
		}
		KeepActive();
		transform.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
