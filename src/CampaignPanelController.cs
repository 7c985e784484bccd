/*
 * Holds references to level button objects; its Start and Update are empty.
 */
using UnityEngine;

public class CampaignPanelController : MonoBehaviour {

	public GameObject[] m_levelButtons;

	private void Start () {
	}

    private void Update () {
	}
}
