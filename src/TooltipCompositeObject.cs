/*
 * Fills a composite-object tooltip with a localized name and a price-and-description body, sizes
 * the panel to that body, then moves it to the mouse and on top of its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipCompositeObject : TooltipBase {
   public GameObject m_compositeObjectName;
   public GameObject m_textMain;
    public void UpdateData(GameDBCompositeObject compositeObjectType) {
        m_compositeObjectName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(compositeObjectType);
        UIManager.UpdateFont(m_compositeObjectName);
        m_textMain.GetComponent<Text>().text = "$ " + compositeObjectType.Cost + "\n" + StringTable.GetInstance().GetLocalizedText(compositeObjectType.AbbreviationLocID.ToString());
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        // Height is the body's preferredHeight plus 70, read after the text is set; a 40-unit body
        // gives a 110-unit panel.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x,m_textMain.GetComponent<Text>().preferredHeight + 70);
        SetPositionToMouse();
        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
