/*
 * Shows a door type's localized name and a price-and-description body, then sizes the panel to
 * that body and moves it to the mouse, on top of its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipDoor : TooltipBase {
   public GameObject m_doorName;
   public GameObject m_textMain;
    public void UpdateData(GameDBDoor doorType) {
        m_doorName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(doorType);
        UIManager.UpdateFont(m_doorName);
        m_textMain.GetComponent<Text>().text = "$ " + doorType.Cost + "\n" + StringTable.GetInstance().GetLocalizedText(doorType.AbbreviationLocID.ToString());
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        // Panel height is the body's preferredHeight plus 70, so 40 gives 110.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 70);
        SetPositionToMouse();
        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
