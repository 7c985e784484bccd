/*
 * A dialog for editing a first and last name. Callers fill the two input fields with SetText and
 * register a callback with SetDelegateOnTextEdited. Confirm passes the current texts of both
 * fields to the callback. Cancel, or releasing Escape, clears the active dialog, returns the UI
 * state to Normal and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditNamePanelController : MonoBehaviour
{
	public delegate void EditNameDelegate(string name, string surname);

	private EditNameDelegate m_delegateOnTextEdited;

	public GameObject m_buttonConfirm;

	public GameObject m_buttonCancel;

	public GameObject m_textName;

	public GameObject m_textLastName;

	private void Start()
	{
		m_buttonConfirm.GetComponent<Button>().onClick.AddListener(delegate
		{
			if (m_delegateOnTextEdited != null)
			{
				// This reads the second Text found under each field object as the typed value, so
				// changing a field's child order changes what is read. Confirm itself neither
				// hides the panel nor resets the UI state.
				m_delegateOnTextEdited(m_textName.GetComponentsInChildren<Text>()[1].text, m_textLastName.GetComponentsInChildren<Text>()[1].text);
			}
		});
		m_buttonCancel.GetComponent<Button>().onClick.AddListener(delegate
		{
			InGameMenuController.Instance.m_activeDialogPanel = null;
			UIStateManager.GetInstance().SetState(UIState.Normal);
			base.gameObject.SetActive(false);
		});
	}

	private void Update()
	{
		// This reacts on key release and runs whenever the panel is active.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			InGameMenuController.Instance.m_activeDialogPanel = null;
			UIStateManager.GetInstance().SetState(UIState.Normal);
			base.gameObject.SetActive(false);
		}
	}

	public void SetText(string textName, string textLastName)
	{
		m_textName.GetComponentInChildren<InputField>().text = textName;
		m_textLastName.GetComponentInChildren<InputField>().text = textLastName;
	}

	public void SetDelegateOnTextEdited(EditNameDelegate editNameDelegate)
	{
		m_delegateOnTextEdited = editNameDelegate;
	}
}
