/*
 * Room details panel whose employee and maintenance subpanels are registered as tabs on a
 * composite panel. Start creates the equipment and employee list helpers, wires the delete and
 * close buttons, then hides the panel. Each frame, Update shows the room type's database ID as the
 * name when a room is set. Otherwise it gives both helpers empty lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class RoomPanelController : MonoBehaviour {
    public Room m_room = null;
    public GameObject m_mainPanel;
    public GameObject m_nameText;
    public GameObject m_closeButton;
    public GameObject m_deleteButton;
    public GameObject m_objectPanel;
    public GameObject m_objectMaintenanceGauge;
    private EquipmentPanelController m_equipmentPanelController;
    public GameObject m_prefabObjectButton;
    public GameObject m_portraitButtonPrefab;
    private CharacterListPanelController m_employeePanelController;
    public GameObject m_employeesPanel;
    public GameObject m_characterPanelController;

    public void Start() {
        // Update uses both helpers, and they exist only after Start has run.
        m_equipmentPanelController = new EquipmentPanelController();
        m_equipmentPanelController.Init(m_objectPanel, m_objectMaintenanceGauge);

        m_employeePanelController = new CharacterListPanelController();
        m_employeePanelController.Init(m_employeesPanel, m_portraitButtonPrefab, null, this, 10, true);

        m_deleteButton.GetComponent<Button>().onClick.AddListener(() => {
            OnDeleteRoom();
        });

        m_closeButton.GetComponent<Button>().onClick.AddListener(() => {
            // Close hides m_mainPanel, while delete hides this component's own game object.
            m_mainPanel.SetActive(false);
        });

        GetComponent<CompositePanelController>().AddPanel(m_employeesPanel, null, "Employees", false, false);
        GetComponent<CompositePanelController>().AddPanel(m_objectPanel, null, "Maintenance", false, false );

        // Hidden right after setup, so the panel stays hidden until something activates it.
        gameObject.SetActive(false);
    }

    private void OnDeleteRoom() {
        gameObject.SetActive(false);
    }

    public void UpdatePortraits() {
    }

    public void Update() {
        if(m_room != null)
        {
            // The name shows the raw database ID of the room type, not localized text.
            m_nameText.GetComponent<Text>().text = m_room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString();

            UpdatePortraits();
        }
        else
        {
            // With no room set, both lists are given fresh empty collections every frame.
            m_equipmentPanelController.UpdateObjectButtons(new List<EntityIDPointer<TileObject>>());
            m_employeePanelController.UpdatePortraits(new List<EntityIDPointer<Entity>>());
        }
    }

    public void SwitchCharacter(int index) {
    }
}
