/*
 * Shows a wall type's localized name and a main text made of a cost line and the localized
 * abbreviation, and sizes the tooltip to that text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipWall : TooltipBase
{
    public GameObject m_wallName;
    public GameObject m_textMain;

	public void UpdateData(GameDBWall wallType)    {
		m_wallName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(wallType);
		UIManager.UpdateFont(m_wallName);
		// The cost is printed as "$ " followed by its default ToString. AbbreviationLocID is
		// converted to a string before the lookup.
		m_textMain.GetComponent<Text>().text = "$ " + wallType.Cost + "\n" + StringTable.GetInstance().GetLocalizedText(wallType.AbbreviationLocID.ToString());
		RectTransform rect = gameObject.GetComponent<RectTransform>();
		// The height is the main text's preferred height plus 70, so 30 gives 100.
		rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 70);
		SetPositionToMouse();
		KeepActive();
		transform.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
