using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The parked cars as the player's jobs see them: their plates, the outlines that show which cars
/// a ticket, a tow or a report may pick, the wanted car, and the cars thieves go for.
/// </summary>
public class CarManager : MonoBehaviour
{
	public static CarManager Instance = null;

	private const string LETTERS = "abcdefghijklmnopqrstuvwxyz";
	private List<string> registrations = new List<string>();

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// The plate as written: a registration code of letters then digits, "kjx482", reads
	/// "kjx-482"; a code without both parts reads as it is.
	/// </summary>
	public string GetRegistrationNumber(string registration)
	{
		int digits = registration.IndexOfAny("0123456789".ToCharArray());
		if (digits <= 0) return registration;
		return registration.Substring(0, digits) + "-" + registration.Substring(digits);
	}

	/// <summary>
	/// A registration code of three letters and three digits that no car has had today.
	/// </summary>
	public string NewRegistration()
	{
		string registration;
		do
		{
			registration = string.Empty;
			for (int i = 0; i < 3; i++) registration += LETTERS[UnityEngine.Random.Range(0, LETTERS.Length)];
			registration += UnityEngine.Random.Range(0, 1000).ToString("D3");
		} while (registrations.Contains(registration));
		registrations.Add(registration);
		return registration;
	}

	/// <summary>
	/// Outlines the cars that can be ticketed; the others lose theirs.
	/// </summary>
	public void SetOutlineOnCarsForTicket()
	{
		SetOutlines(car => car.CanBeTicketed());
	}

	/// <summary>
	/// Outlines the cars that can be towed; false when there is none.
	/// </summary>
	public bool TrySetOutlineOnCarsForTow()
	{
		return SetOutlines(car => car.CanBeTowed()) > 0;
	}

	/// <summary>
	/// Outlines the cars that can be reported; false when there is none.
	/// </summary>
	public bool TrySetOutlineOnCarsForReport()
	{
		return SetOutlines(car => car.CanBeReported()) > 0;
	}

	public void HideOutlines()
	{
		SetOutlines(car => false);
	}

	private int SetOutlines(Func<Car, bool> outlined)
	{
		int count = 0;
		foreach (ParkingSlot slot in TrafficManager.Instance.slots)
		{
			if (!slot.IsFull) continue;
			bool show = outlined(slot.parkedCar);
			slot.parkedCar.SetOutline(show);
			if (show) count++;
		}
		return count;
	}

	/// <summary>
	/// The wanted car gets away: its driver comes back to it and it leaves. Called when the player
	/// reports the wrong car.
	/// </summary>
	public void UnparkWantedCar()
	{
		foreach (ParkingSlot slot in TrafficManager.Instance.slots)
		{
			if (!slot.IsFull || !slot.parkedCar.info.wanted || slot.parkedCar.isTowed) continue;
			if (slot.trafficCar.CurrentState != TrafficCarState.Parked || slot.driver.CurrentState != DriverNPCState.Away) continue;
			Debug.Log("[Car Manager] Wanted car leaves: " + slot.parkedCar.info.registration);
			slot.driver.CurrentState = DriverNPCState.Return;
			slot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
			return;
		}
	}

	/// <summary>
	/// Waits until some parked car is left alone (driver away, nobody at it, no tow, no other
	/// thief), then hands the slot nearest to the position to the callback and marks its car as a
	/// thief's target, which keeps its driver away.
	/// </summary>
	public IEnumerator GetNearestSlotWithParkedCar(Vector3 position, Action<ParkingSlot> callback)
	{
		while (true)
		{
			ParkingSlot nearest = null;
			float nearestDistance = float.PositiveInfinity;
			foreach (ParkingSlot slot in TrafficManager.Instance.slots)
			{
				if (!CanBeRobbed(slot)) continue;
				float distance = Vector2.Distance(position, slot.transform.position);
				if (distance < nearestDistance)
				{
					nearest = slot;
					nearestDistance = distance;
				}
			}
			if (nearest != null)
			{
				nearest.parkedCar.isThiefTarget = true;
				callback(nearest);
				yield break;
			}
			yield return new WaitForSeconds(1f);
		}
	}

	private bool CanBeRobbed(ParkingSlot slot)
	{
		if (!slot.IsFull || slot.isDriverInside || slot.isTowCarComing || slot.isInteractingWithPC) return false;
		Car car = slot.parkedCar;
		if (car.isTowed || car.isReadyForTow || car.isThiefTarget) return false;
		return slot.trafficCar.CurrentState == TrafficCarState.Parked && slot.driver.CurrentState == DriverNPCState.Away &&
			!Game.Instance.PC.SlotInUse(slot);
	}
}
