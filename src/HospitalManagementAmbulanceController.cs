/*
 * Shows one row of the hospital management ambulance list. Init binds the row to a position in the
 * ambulance manager's list and wires its toggle button. Update redraws the icon, name, maintenance
 * cost and daily call count each frame from that vehicle's live state. StopAmbulance flips the
 * vehicle's stopped flag. The row keeps only the index and reads the vehicle again on every use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HospitalManagementAmbulanceController : MonoBehaviour
{
	public void Init(int index)
	{
		this.m_index = index;
		// The button icon is picked from the stopped state at bind time: 89 when stopped, 88
		// otherwise. StopAmbulance sets the same pair after each toggle.
		this.m_buttonAddRemove.GetComponent<IconButtonController>().SetIcon((!Solrelix.AmbulanceManager.Instance.m_ambulances[this.m_index].IsStopped()) ? 88 : 89);
		this.m_buttonAddRemove.GetComponent<IconButtonController>().SetOnClickedDelegate(new IconButtonController.IconButtonOnClickDelegate(this.StopAmbulance));
	}

	public void Update()
	{
		// If the list has shrunk below this row's index, the frame is skipped and the last drawn
		// values stay on screen until the parent rebuilds the rows.
		if (Solrelix.AmbulanceManager.Instance.m_ambulances.Count <= this.m_index)
		{
			return;
		}
		Solrelix.Ambulance ambulance = Solrelix.AmbulanceManager.Instance.m_ambulances[this.m_index];
		// In the editor the name gets a debug tag and the vehicle state. Helicopters get a fixed
		// icon index. Ground ambulances also show the carried patient's name on a second line when
		// there is one.
		if (Application.isEditor)
		{
			if (ambulance.m_state.m_isHelicopter)
			{
				this.m_icon.GetComponent<IconController>().SetIcon(2857);
				this.m_textName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("AMBULANCE_NAME", new string[0]) + " [DBG] Helicopter, " + ambulance.m_state.m_state;
			}
			else
			{
				this.m_icon.GetComponent<IconController>().SetIcon(ambulance.m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_compositeObject.Entry.IconIndex);
				this.m_textName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("AMBULANCE_NAME", new string[0]) + " [DBG] " + ambulance.m_state.m_state + ((!(ambulance.m_state.m_patient == null)) ? ("\n" + ambulance.m_state.m_patient.GetEntity().Name) : string.Empty);
			}
		}
		else
		{
			this.m_icon.GetComponent<IconController>().SetIcon(ambulance.m_state.m_ambulanceObject.GetEntity().m_compositeObjectPersistentData.m_compositeObject.Entry.IconIndex);
			this.m_textName.GetComponent<Text>().text = ((!ambulance.m_state.m_isHelicopter) ? StringTable.GetInstance().GetLocalizedText("AMBULANCE_NAME", new string[0]) : StringTable.GetInstance().GetLocalizedText("COMPOSITE_OBJECT_DLC_HELICOPTER_01", new string[0]));
		}
		this.m_textMaintenance.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("AMBULANCE_MAINTENANCE", new string[0]) + " $" + ambulance.m_state.m_maintenanceCost;
		// Calls read as used over limit, e.g. 3 calls against a limit of 5 shows the label, two
		// spaces, then 3/5. Helicopters take their limit from a separate tweakable.
		this.m_textCalls.GetComponent<Text>().text = string.Concat(new object[]
		{
			StringTable.GetInstance().GetLocalizedText("AMBULANCE_ER_CALLS", new string[0]),
			"  ",
			ambulance.m_state.m_callCount,
			"/",
			(!ambulance.m_state.m_isHelicopter) ? Database.Instance.GetEntry<GameDBTweakableInt>("AMBULANCE_MAX_CALLS_PER_DAY").Value : Database.Instance.GetEntry<GameDBTweakableInt>("HELICOPTER_MAX_CALLS_PER_DAY").Value
		});
		// Fonts are refreshed after the texts are written, every frame.
		UIManager.UpdateFont(this.m_textName);
		UIManager.UpdateFont(this.m_textMaintenance);
		UIManager.UpdateFont(this.m_textCalls);
	}

	private void StopAmbulance()
	{
		// The vehicle is read by the stored index with no range check, so the row must still match
		// a live entry when clicked.
		Solrelix.Ambulance ambulance = Solrelix.AmbulanceManager.Instance.m_ambulances[this.m_index];
		ambulance.SetStop(!ambulance.IsStopped());
		this.m_buttonAddRemove.GetComponent<IconButtonController>().SetIcon((!ambulance.IsStopped()) ? 88 : 89);
	}

	public GameObject m_icon;

	public GameObject m_textName;

	public GameObject m_textMaintenance;

	public GameObject m_textCalls;

	public GameObject m_buttonAddRemove;

	private int m_index;
}
