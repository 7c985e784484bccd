/*
 * Shows a floor type's localized name over a "$ cost" line and its description, resizes the panel
 * to the body, then positions it at the mouse as the last sibling.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipFloor : TooltipBase {
   public GameObject m_floorName;
   public GameObject m_textMain;
    public void UpdateData(GameDBFloorType floorType) {
        m_floorName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(floorType);
        UIManager.UpdateFont(m_floorName);
        m_textMain.GetComponent<Text>().text = "$ " + floorType.Cost + "\n" + StringTable.GetInstance().GetLocalizedText(floorType.AbbreviationLocID.ToString());
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        // preferredHeight is read after the text is assigned, so the panel fits the new body plus
        // 70 units.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 70);
        SetPositionToMouse();
        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
