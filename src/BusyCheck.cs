/*
 * Keeps a button interactable only while the player character reports NotBusy, and writes the flag
 * only when it differs.
 */
using UnityEngine;
using UnityEngine.UI;

public class BusyCheck : MonoBehaviour
{
	public Button button;

	void Update ()
	{
		if (Game.Instance.PC)
		{
			if (Game.Instance.PC.NotBusy && !button.interactable) button.interactable = true;
			if (!Game.Instance.PC.NotBusy && button.interactable) button.interactable = false;
		}
	}
}
