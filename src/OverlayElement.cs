/*
 * Registers with Game.Instance while enabled and unregisters when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayElement : MonoBehaviour
{
	public void OnEnable()
	{
		Game.Instance.AddOverlayElement(this);
	}

	public void OnDisable()
	{
		Game.Instance.RemoveOverlayElement(this);
	}
}
