/*
 * Shows an object's name and a price-and-description body, sizes the panel to the body, then moves
 * it to the mouse on top of its siblings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipObject : TooltipBase {
   public GameObject m_objectName;
   public GameObject m_textMain;

    public void UpdateData(GameDBObject objectType) {
        // A non-empty NameLocIDOverride replaces the object's default name key; a null or empty
        // override falls back to the object itself.
        if (!string.IsNullOrEmpty(objectType.NameLocIDOverride)) {
            m_objectName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(objectType.NameLocIDOverride);
        } else {
            m_objectName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(objectType);
        }
        UIManager.UpdateFont(m_objectName);
        m_textMain.GetComponent<Text>().text = "$ " + objectType.Cost + "\n" + StringTable.GetInstance().GetLocalizedText(objectType.AbbreviationLocID.ToString());
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        // Adds 70 to the body's measured height, so 30 gives 100.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 70);

        SetPositionToMouse();
        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
