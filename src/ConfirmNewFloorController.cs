/*
 * Dialog for adding a floor in the map editor, with two checkboxes choosing whether tiles and
 * walls are copied to the new floor. Start wires the buttons once, and the checkboxes only flip
 * private flags. Update then redraws every frame from those flags and the editor's floor count,
 * enabling confirm only while the count is within the tweakable maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmNewFloorController : MonoBehaviour {
    public GameObject m_textHeading;
    public GameObject m_copyTilesCheckbox;
    public GameObject m_copyWallsCheckbox;
    public GameObject m_cancelButton;
    public GameObject m_confirmButton;

    /// <summary>
    /// Both copy options start enabled, and each checkbox click inverts one of them.
    /// </summary>
    private bool m_copyTiles = true;
    private bool m_copyWalls = true;

    public void Start() {
        m_cancelButton.GetComponent<Button>().onClick.AddListener(() => {
            gameObject.SetActive(false);
        });

        m_confirmButton.GetComponent<Button>().onClick.AddListener(() => {
            MapEditorController.sm_instance.AddFloor(m_copyTiles, m_copyWalls);
            gameObject.SetActive(false);
        });

        m_copyTilesCheckbox.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            m_copyTiles = !m_copyTiles;
        });
        m_copyWallsCheckbox.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            m_copyWalls = !m_copyWalls;
        });
    }

    public void Update() {
        // Re-evaluated every frame, so the button follows floor changes without extra events; e.g.
        // with a maximum of 3 it stays interactable up to a FloorCount of 3.
        m_confirmButton.GetComponent<Button>().interactable = MapEditorController.sm_instance.FloorCount <= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_FLOORS").Value;
        // Heading shows FloorCount minus one over the maximum, e.g. 3 floors and a maximum of 5
        // read "(2/5)".
        m_textHeading.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("CONFIRM_BUILD_NEW_FLOOR", new string[0]) + " (" + (MapEditorController.sm_instance.FloorCount - 1) + "/" + Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_FLOORS").Value + ")";
        // The icon index is picked from the flag every frame, so the checkbox image always matches
        // m_copyTiles.
        m_copyTilesCheckbox.GetComponent<IconButtonController>().SetIcon(m_copyTiles ? 69 : 71);
        m_copyWallsCheckbox.GetComponent<IconButtonController>().SetIcon(m_copyWalls ? 69 : 71);
    }
}
