using UnityEngine;

/// <summary>
/// Shown only on standalone builds; any object without the standalone flag hides itself on Awake.
/// </summary>
public class PlatformSpecific : MonoBehaviour
{
	// Tweak these by hand in the inspector

	public bool mobile;

	public bool standalone;

	public bool console;

	void Awake()
	{
		if(!standalone)
        {
			gameObject.SetActive(false);
        }
	}
}
