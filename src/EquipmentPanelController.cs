using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using GLib;

/// <summary>
/// This class is a controller for the panel which will show which medical devices or objects are damaged or in need of maintenance
/// </summary>
public class EquipmentPanelController
{
	public GameObject m_objectPanel;
	public GameObject m_objectMaintenanceGauge;

	private GameObject[] m_objectButtons;
	private const int SHOWN_OBJECTS_X = 2;
	private const int SHOWN_OBJECTS_Y = 2;

	/// <summary>
	/// Must be called before UpdateObjectButtons; the button array is only allocated here.
	/// </summary>
	public void Init(GameObject objectPanel, GameObject objectMaintenanceGauge)
	{
		m_objectPanel = objectPanel;
		m_objectMaintenanceGauge = objectMaintenanceGauge;
		int shownObjects = SHOWN_OBJECTS_X * SHOWN_OBJECTS_Y;
		m_objectButtons = new GameObject[shownObjects];
		//Create buttons
		for(int i = 0; i < shownObjects;i++)
		{
			CreateObjectButton(i);
		}
	}

	private void CreateObjectButton(int index)
	{	
		// Named row, this is actually the horizontal slot: index 3 gives row 1, column 1.
		int row = index % SHOWN_OBJECTS_X;
		int column = index / SHOWN_OBJECTS_X;
		
		GameObject objectButton = (GameObject)GameObject.Instantiate(StreamingAssetManager.GetInstance().m_segmentItemObjectButtonNoText, new Vector3(0,0,0), Quaternion.identity);
		// The size is read before reparenting so the half-width offset places a centred pivot
		// flush with the left edge.
		Vector2 originalButtonSize = objectButton.GetComponent<RectTransform>().sizeDelta; //remember the original sizeDelta in order to calculate the correct anchoredPosition, if pivot is at the center of the object
		objectButton.transform.SetParent(m_objectPanel.transform, false);
		objectButton.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
		objectButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(originalButtonSize.x / 2.0f + UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM * row, UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_CUSTOM_CONTENT - UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM - UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM / 2 - UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM * column);
		m_objectButtons[index] = objectButton;
	}

	public void UpdateObjectButtons(List<EntityIDPointer<TileObject>> objectList)
	{
		int index = 0;
		int totalCount = 0;
		int maintenanceCount = 0;
		foreach(EntityIDPointer<TileObject> curObject in objectList)
		{
			// The 4 here and in the deactivation loop must equal SHOWN_OBJECTS_X *
			// SHOWN_OBJECTS_Y, the length of m_objectButtons.
			if(curObject.GetEntity() != null && curObject.GetEntity().NeedsMaintenance() && index < 4)
			{
				//Update Image
				GameObject iconField = m_objectButtons[index].transform.Find("Icon").gameObject;
				iconField.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(curObject.GetEntity().m_state.m_gameDBObject.Entry.IconIndex);
				
				//Update Color
				if(curObject.GetEntity().IsBroken())
				{
					iconField.GetComponentInChildren<Image>().color = UISettings.Instance.COLOR_BROKEN;
				}
				else if(curObject.GetEntity().NeedsMaintenance())
				{
					iconField.GetComponentInChildren<Image>().color = UISettings.Instance.COLOR_MAINTENANCE;
				}
				
				m_objectButtons[index].SetActive(true);
				index++;
			}
			if(curObject.GetEntity() != null && curObject.GetEntity().NeedsMaintenance())
			{
				maintenanceCount++;
			}
			// Counted independently of the shown limit, so totalCount includes devices beyond the
			// first four and devices not currently needing maintenance.
			if(curObject.GetEntity() != null && curObject.GetEntity().m_state.m_gameDBObject.Entry.RequiresMaintenance) //only count objects that need maintenance
			{
				totalCount++;
			}
		}
		
		m_objectMaintenanceGauge.GetComponentInChildren<GaugeController>().SetValues(maintenanceCount, totalCount);
		
		//Deactivate rest of the buttons for the case when the list has changed from the last update
		for(int i = index; i < 4; i++)
		{
			m_objectButtons[i].SetActive(false);
		}
	}
}
