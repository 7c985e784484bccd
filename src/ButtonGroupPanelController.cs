/*
 * Keeps at most one background of a button group active and records its position in
 * m_selectedIndex, so other code can read which button is highlighted.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonGroupPanelController : MonoBehaviour {

    public List<GameObject> m_buttonBackgrounds;
    public int m_selectedIndex;

    /// <summary>
    /// Hides every background but leaves m_selectedIndex at its old value.
    /// </summary>
    public void UnselectAll() {
        for (int i = 0; i < m_buttonBackgrounds.Count; i++) {
            m_buttonBackgrounds[i].SetActive(false);
        }
    }

    /// <summary>
    /// An index outside the list hides all backgrounds and is still stored.
    /// </summary>
    public void SetSelectedIndex(int index) {
        for (int i = 0; i < m_buttonBackgrounds.Count; i++) {
            m_buttonBackgrounds[i].SetActive(i == index);
        }
        m_selectedIndex = index;
    }

    /// <summary>
    /// If the object is not in the list, all backgrounds go inactive and m_selectedIndex keeps its
    /// previous value.
    /// </summary>
    public void SetSelectedObject(GameObject backgroundObject) {
        for (int i = 0; i < m_buttonBackgrounds.Count; i++) {
            m_buttonBackgrounds[i].SetActive(m_buttonBackgrounds[i] == backgroundObject);
            if (m_buttonBackgrounds[i] == backgroundObject) {
                m_selectedIndex = i;
            }
        }
    }
}
