/*
 * Scrolls the credits by moving the scrollbar value: each enable resets it to 1.0, and it then
 * falls by 0.01 per second. The left mouse button or Up raises it by 0.05 per second, and Down
 * lowers it by 0.05. Back hides the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CreditsController : MonoBehaviour
{
    public GameObject m_credits;
    public GameObject m_buttonBack;
    private float m_time;

    private void OnEnable()
    {
        m_credits.GetComponentInChildren<Scrollbar>().value = 1.0f;
    }

    public void Start()
    {
        m_buttonBack.GetComponent<Button>().onClick.AddListener(() => gameObject.SetActive(false));
    }

    public void Update()
    {
        if (Input.GetMouseButton(0) || Input.GetKey(KeyCode.UpArrow))
        {
            m_credits.GetComponentInChildren<Scrollbar>().value += 0.05f * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_credits.GetComponentInChildren<Scrollbar>().value -= 0.05f * Time.deltaTime;
        }
        else
	    {
            m_credits.GetComponentInChildren<Scrollbar>().value -= 0.01f * Time.deltaTime;
        }
    }
}
