/*
 * Builds the ambulance list and keeps it in step. It creates one row per non-external vehicle,
 * placed 90 units apart, and sizes the container to fit. Whenever the manager's ambulance plus
 * helicopter count differs from the number of rows, it rebuilds them and asks the management panel
 * to resize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HospitalManagementAmbulancesController : MonoBehaviour
{
	public void Start()
	{
		this.UpdateAmbulancePanels();
	}

	public void Update()
	{
		if (Solrelix.AmbulanceManager.Instance.GetAmbulanceCount() + Solrelix.AmbulanceManager.Instance.GetHelicopterCount() != this.m_panels.Count)
		{
			this.UpdateAmbulancePanels();
			HospitalManagementPanelController.Instance.UpdateSize();
		}
	}

	public void UpdateAmbulancePanels()
	{
		foreach (GameObject panel in this.m_panels)
		{
			// DestroyImmediate removes the old rows at once, so they are gone before the new rows
			// are created in the same call.
			UnityEngine.Object.DestroyImmediate(panel);
		}
		this.m_panels.Clear();
		int shownCount = 0;
		int ambulanceIndex = 0;
		// shownCount counts rows placed on screen; ambulanceIndex is the index into the full list, so external
		// vehicles leave gaps that rows must skip.
		foreach (Solrelix.Ambulance ambulance in Solrelix.AmbulanceManager.Instance.m_ambulances)
		{
			if (!ambulance.m_state.m_external)
			{
				GameObject panel = UnityEngine.Object.Instantiate<GameObject>(this.m_prefabPanel);
				panel.transform.SetParent(base.transform);
				// Rows start 60 units down and step 90, e.g. the third shown row sits at -60 - 180
				// = -240.
				panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -60 - 90 * shownCount);
				panel.GetComponent<RectTransform>().localScale = Vector3.one;
				panel.GetComponent<HospitalManagementAmbulanceController>().Init(ambulanceIndex);
				this.m_panels.Add(panel);
				shownCount++;
			}
			ambulanceIndex++;
		}
		// Height covers the rows plus a margin: three shown rows give 70 + 270 = 340.
		base.GetComponent<RectTransform>().sizeDelta = new Vector2(base.GetComponent<RectTransform>().sizeDelta.x, 70 + 90 * shownCount);
		// Moving both tutorial covers to the last sibling index keeps them drawn above the freshly
		// added rows.
		this.m_tutorialCoverForAmbulances.GetComponent<RectTransform>().SetSiblingIndex(base.transform.childCount - 1);
		this.m_tutorialCoverForChallengeAmbulances.GetComponent<RectTransform>().SetSiblingIndex(base.transform.childCount - 1);
	}

	public GameObject m_prefabPanel;

	public List<GameObject> m_panels;

	public GameObject m_tutorialCoverForAmbulances;

	public GameObject m_tutorialCoverForChallengeAmbulances;

	private const int HOSPITAL_MANAGEMENT_AMBULANCE_SPACING = 90;
}
