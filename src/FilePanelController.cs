/*
 * Holds references to a file row's name text, date text and selection marker, which FileList fills
 * in and toggles.
 */
using UnityEngine;

public class FilePanelController : MonoBehaviour
{
	public GameObject m_textName;

	public GameObject m_textDate;

	public GameObject m_selectionMarker;
}
