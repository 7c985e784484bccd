/*
 * Building-mode filter button. On click it highlights its own background in the parent
 * ButtonGroupPanelController, if both exist. It then resets the room validation in
 * MapEditorUIController and applies m_filter as the object filter or as the prefab category
 * selection.
 */
using UnityEngine;
using Solrelix;

public class FilterButtonController : MonoBehaviour {

    public string m_filter;
    public BuildingModeItemType m_filterType;
    public GameObject m_background;

    void Start() {
        GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            // Looks only at the direct parent; without a group there, the click still applies the
            // filter.
            ButtonGroupPanelController buttonGroupPanelController = gameObject.transform.parent.gameObject.GetComponent<ButtonGroupPanelController>();
            if (buttonGroupPanelController != null && m_background != null) {
                buttonGroupPanelController.SetSelectedObject(m_background);
            }

            // Kinds other than OBJECT and PREFAB only change the highlight.
            switch (m_filterType) {
                case BuildingModeItemType.OBJECT:
                    MapEditorUIController.Instance.ResetRoomToValidate();
                    // Replaces the object filter with the single string m_filter.
                    MapEditorUIController.Instance.SetObjectFilter(new string[] { m_filter });
                    break;
                case BuildingModeItemType.PREFAB:
                    MapEditorUIController.Instance.ResetRoomToValidate();
                    BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.PREFAB_CATEGORY, m_filter);
                    break;
            }
        });
    }
}
