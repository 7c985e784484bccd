/*
 * Hides this panel's game object when its close icon button's click delegate fires.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;

public class DependencyTreePanelController : MonoBehaviour {
    public GameObject m_closeButton;

    void Start () {
        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            gameObject.SetActive(false);
        });
    }
}
