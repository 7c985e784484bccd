/*
 * Debug panel that lists an entity's components as buttons and shows serialized data in a text
 * field, which a button copies to the system clipboard. A component button shows that component's
 * data, and an entity with no components has its whole data shown at once. SetEntity rebuilds the
 * button list on every call and remembers the entity, so calling it again with the same entity
 * does not switch the view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class DebugInspectorController : MonoBehaviour {
    private List<GameObject> m_componentButtons;
    public GameObject m_text;
    public GameObject m_prefabButton;

    public GameObject m_clipboardButton;

    private Entity m_entity;

    void Start() {
        m_componentButtons = new List<GameObject>();
        m_clipboardButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
            GUIUtility.systemCopyBuffer = m_text.GetComponent<Text>().text;
        });
    }

    public void SetEntity(Entity entity) {
        foreach (GameObject button in m_componentButtons) {
            // DestroyImmediate removes the old buttons in the same frame, before the new ones are
            // laid out by count.
            DestroyImmediate(button);
        }
        m_componentButtons.Clear();

        if (entity.GetComponents().Count == 0) {
            ShowEntityData(entity);
        }
        else {
            foreach (GLib.Component component in entity.GetComponents()) {
                // autoSwitch is true only when a different entity is set, so behaviors are shown
                // automatically only on an entity change; if there are several behaviors, the last
                // one shown stays visible.
                AddButton(component, m_entity != entity);
            }
        }

        m_entity = entity;
    }

    private void AddButton(GLib.Component component, bool autoSwitch) {
        GameObject panel = Instantiate(m_prefabButton);
        panel.transform.SetParent(gameObject.transform);
        // Buttons stack downward 21 units per existing button, at x -280.
        panel.transform.localPosition = new Vector3(-280, -(m_componentButtons.Count + 1) * 21, 0);
        panel.GetComponent<Button>().onClick.AddListener(() => {
            ShowComponentData(component);
        });

        if(component is global::Solrelix.Behavior && autoSwitch) {
            ShowComponentData(component);
        }

        panel.GetComponentInChildren<Text>().text = component.GetType().ToString();
        m_componentButtons.Add(panel);
    }

    private void ShowComponentData(GLib.Component component) {
        EntitySave componentSave = new EntitySave(component.m_entity, component);

        string saveStr = GameSave.SerializeEntityToString(componentSave);
        // Starts each component element on a new line and shows its tag in upper case; only the
        // displayed text changes.
        saveStr = saveStr.Replace("<Component ", "\n<COMPONENT ");

        m_text.GetComponent<Text>().text = saveStr;
    }

    private void ShowEntityData(Entity entity) {
        EntitySave entitySave = new EntitySave(entity);

        string saveStr = GameSave.SerializeEntityToString(entitySave);
        saveStr = saveStr.Replace("<Component ", "\n<COMPONENT ");

        m_text.GetComponent<Text>().text = saveStr;
    }
}
