/*
 * Fills a room-type tooltip with the localized room name and a main text. That text holds the
 * abbreviation, the minimum size as width x height, and the equipment heading. It then fits the
 * height to the text and shows the tooltip at the mouse.
 */
using System.Text;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

// Shows a tooltip with information about a room.
public class TooltipRoom : TooltipBase
{
	public GameObject m_textRoomName;
	public GameObject m_textMain;
	
    public void UpdateData(GameDBRoomType room, bool description, bool roomValid)
	{
		m_textRoomName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(room);
		UIManager.UpdateFont(m_textRoomName);
		
		StringBuilder stringBuilder = new StringBuilder(256);		
		// Blocks are separated by blank lines. A room with MinWidth 3 and MinHeight 4 gets the
		// size label followed by "3 x 4".
		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText(room.AbbreviationLocID));
		stringBuilder.Append("\n\n");
        
		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("DESC_ROOM_SIZE"));
		stringBuilder.Append(room.MinWidth);
		stringBuilder.Append(" x ");
		stringBuilder.Append(room.MinHeight);
		stringBuilder.Append("\n\n");
		
		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("DESC_ROOM_EQUIPMENT"));  
       
		m_textMain.GetComponent<Text>().text = stringBuilder.ToString();

	    RectTransform ttRect = gameObject.GetComponent<RectTransform>();
	    // The height is the main text's preferred height plus a fixed 73, and the width is kept.
	    ttRect.sizeDelta = new Vector2(ttRect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 73);
	    
		SetPositionToMouse();	
		KeepActive();
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
