/*
 * Builds the department equipment panel once in Init. A segmented panel controller is added to
 * this object and given a count of 5. Three fixed segments are created for storage, maintenance
 * and urgent items. Their layouts are then set and the segments updated. UpdateEquipment takes a
 * department, but its body is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class DepartmentMaintenancePanelController : MonoBehaviour
{
	private GameObject m_storageObject;
	private GameObject m_maintenanceObject;
	private GameObject m_urgentObject;

	private int m_urgentCount = 0;

	public void Init(GameObject storagePanel, GameObject maintenancePanel, GameObject urgentPanel)
	{
		SegmentedPanelController segmentedPanelController = gameObject.AddComponent<SegmentedPanelController>();
		segmentedPanelController.Init();
		segmentedPanelController.SetSegmentCount(5);

		// Storage is created first with no separator; maintenance and urgent follow with a left
		// separator, so creation order decides where the separators appear.
		m_storageObject = segmentedPanelController.CreateSegmentPanel("EquipmentPanelSegmentStorage", "SEGMENT_HEADING_EQUIPMENT_STORAGE", gameObject, storagePanel, SegmentResizing.FIXED, SegmentPanelType.NO_SEPARATOR, SegmentItemType.AUTOMATICALLY_RESIZED);
		m_maintenanceObject = segmentedPanelController.CreateSegmentPanel("EquipmentPanelSegmentMaintenance", "SEGMENT_HEADING_EQUIPMENT_MAINTENANCE", gameObject, maintenancePanel, SegmentResizing.FIXED, SegmentPanelType.LEFT_SEPARATOR, SegmentItemType.AUTOMATICALLY_RESIZED);
		m_urgentObject = segmentedPanelController.CreateSegmentPanel("EquipmentPanelSegmentUrgent", "SEGMENT_HEADING_EQUIPMENT_URGENT", gameObject, urgentPanel, SegmentResizing.FIXED, SegmentPanelType.LEFT_SEPARATOR, SegmentItemType.AUTOMATICALLY_RESIZED);

		// Storage and maintenance get a (1, 2) layout and urgent gets (1, 1); UpdateSegments then
		// applies them.
		m_storageObject.GetComponent<SegmentController>().SetLayout(1, 2);
		m_maintenanceObject.GetComponent<SegmentController>().SetLayout(1, 2);
		m_urgentObject.GetComponent<SegmentController>().SetLayout(1, 1);

		GetComponent<SegmentedPanelController>().UpdateSegments();
	}

	public void UpdateEquipment (Department department)
	{
	}
}
