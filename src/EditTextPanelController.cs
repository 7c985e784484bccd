/*
 * A single-field text dialog. SetText fills the input field and SetDelegateOnTextEdited registers
 * the callback. Confirm hands m_text's text to the callback. Cancel, or releasing Escape, clears
 * the active dialog, sets the UI state to Normal and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditTextPanelController : MonoBehaviour
{
	public delegate void EditTextDelegate(string value);

	private EditTextDelegate m_delegateOnTextEdited;

	public GameObject m_buttonConfirm;

	public GameObject m_buttonCancel;

	public GameObject m_text;

	private void Start()
	{
		m_buttonConfirm.GetComponent<Button>().onClick.AddListener(delegate
		{
			if (m_delegateOnTextEdited != null)
			{
				// The value comes from the Text on m_text, while SetText writes the first
				// InputField among the children.
				m_delegateOnTextEdited(m_text.GetComponent<Text>().text);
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
		// This triggers on key release, whenever the panel is active.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			InGameMenuController.Instance.m_activeDialogPanel = null;
			UIStateManager.GetInstance().SetState(UIState.Normal);
			base.gameObject.SetActive(false);
		}
	}

	public void SetText(string text)
	{
		GetComponentInChildren<InputField>().text = text;
	}

	public void SetDelegateOnTextEdited(EditTextDelegate editTextDelegate)
	{
		m_delegateOnTextEdited = editTextDelegate;
	}
}
