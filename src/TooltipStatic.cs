using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

// Shows a tooltip with static content.
public class TooltipStatic : TooltipBase
{		
	/// <summary>
	/// The content is fixed, so updating only moves the tooltip to the mouse, keeps it alive and
	/// raises it above its siblings.
	/// </summary>
	public void UpdateData()
	{	   
		SetPositionToMouse();	
		KeepActive();
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}

}
