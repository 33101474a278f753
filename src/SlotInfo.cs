/*
 * Places a debug text 0.3 units right of its parking slot at start, then shows the slot's timer
 * and cooldown every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotInfo : MonoBehaviour
{
	public ParkingSlot slot;
	public Text text;

	private Vector3 offset;

	private void Start()
	{
		Transform slotPos = slot.transform;
		offset = new Vector3(0.3f, 0, 0);
		transform.position = slotPos.position + offset;
	}

	private void Update()
	{
		text.text = string.Format("Timer {0:00} Cooldown {1:00}", slot.timeToReturnDriver, (int)slot.cooldown);
	}
}
