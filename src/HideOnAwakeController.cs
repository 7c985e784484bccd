/*
 * Deactivates its own GameObject as soon as it wakes, so the object starts hidden until other code
 * activates it.
 */
using UnityEngine;

public class HideOnAwakeController : MonoBehaviour
{
	public void Awake()
	{
		base.gameObject.SetActive(false);
	}
}
