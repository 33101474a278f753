/*
 * Drives a parking meter face. Each frame it hides every element in values, then shows the one
 * that matches the slot's remaining paid time. Indices 0 to 3 stand for those exact values, and
 * higher indices cover wider bands up to index 11 for 90 or more.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParkingMeterDisplay : MonoBehaviour {

	public GameObject[] values;
	public RectTransform meterTransform;
	public ParkingSlot slot;

	public void Close()
	{
		gameObject.SetActive(false);
	}

	void Update()
	{
		foreach(var value in values)
		{
			value.SetActive(false);
		}

		// A negative result matches no band, so every element stays hidden.
		int timeLeft = slot.GetTimeLeftToPaidTimerComplete();

		if(timeLeft >= 90)
		{
			values[11].SetActive(true);
		}
		if (timeLeft >= 45 && timeLeft <= 89)
		{
			values[10].SetActive(true);
		}
		if (timeLeft >= 28 && timeLeft <= 44)
		{
			values[9].SetActive(true);
		}
		if (timeLeft >= 23 && timeLeft <= 27)
		{
			values[8].SetActive(true);
		}
		if (timeLeft >= 18 && timeLeft <= 22)
		{
			values[7].SetActive(true);
		}
		if (timeLeft >= 13 && timeLeft <= 17)
		{
			values[6].SetActive(true);
		}
		if (timeLeft >= 8 && timeLeft <= 12)
		{
			values[5].SetActive(true);
		}
		if (timeLeft >= 4 && timeLeft <= 7)
		{
			values[4].SetActive(true);
		}
		if (timeLeft == 3)
		{
			values[3].SetActive(true);
		}
		if(timeLeft == 2)
		{
			values[2].SetActive(true);
		}
		if(timeLeft == 1)
		{
			values[1].SetActive(true);
		}
		if(timeLeft == 0)
		{
			values[0].SetActive(true);
		}
	}
}
