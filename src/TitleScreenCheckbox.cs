/*
 * Holds the checked and unchecked icon objects for a title-screen checkbox.
 */
using UnityEngine;

public class TitleScreenCheckbox : MonoBehaviour
{
    public GameObject m_iconChecked;
    public GameObject m_iconUnchecked;
}
