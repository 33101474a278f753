using System.Collections.Generic;
using UnityEngine;
using Prime31.StateKitLite;

/// <summary>
/// A car of the parking lane. Pass: drives along the lane, to its slot or off the street.
/// Parked: stands in its slot while the slot counts down the driver's time away. WaitForDriver:
/// the driver and any passengers are walking back. WaitForQueue: everyone is in and the car waits
/// for the lane to let it pull out. A car that is not spawned from the pool (the squad car) stands
/// Parked without a slot until it is released.
/// </summary>
[RequireComponent(typeof(Car))]
public class TrafficCar : StateKitLite<TrafficCarState>
{
	public float speed = 60f;
	/// <summary>
	/// Seconds a driver still away stays away at least once the player starts a job at the car.
	/// </summary>
	public float actedUponDelay = 10f;

	[HideInInspector]
	public ParkingSlot slot;
	[HideInInspector]
	public Car car;

	/// <summary>
	/// The slot this car is driving to, if any; it holds the slot's incoming place meanwhile.
	/// </summary>
	[HideInInspector]
	public ParkingSlot targetSlot;

	private List<Vector3> route = new List<Vector3>();
	private DriverNPC driver;
	private List<PassengerNPC> passengers = new List<PassengerNPC>();
	private int meterMinutes, stayMinutes;
	private float stayTime;

	public TrafficCarState CurrentState
	{
		get { return currentState; }
		set { currentState = value; }
	}

	protected override void Awake()
	{
		base.Awake();
		car = GetComponent<Car>();
		initialState = TrafficCarState.Parked;
	}

	/// <summary>
	/// Sends the car from where it stands along the lane to the slot, where it parks with the
	/// given paid and stay minutes.
	/// </summary>
	public void DriveTo(ParkingSlot target, int meter, int stay)
	{
		targetSlot = target;
		target.incoming = this;
		meterMinutes = meter;
		stayMinutes = stay;
		Vector3 slotPosition = target.transform.position;
		route.Clear();
		route.Add(new Vector3(slotPosition.x, TrafficManager.Instance.laneStart.position.y, slotPosition.z));
		route.Add(slotPosition);
		CurrentState = TrafficCarState.Pass;
	}

	/// <summary>
	/// Puts the car in the slot with its driver. A driver already away is how the day starts;
	/// otherwise the driver (and maybe passengers) get out now.
	/// </summary>
	public void Park(ParkingSlot target, int meter, int stay, bool driverAway)
	{
		TrafficManager tm = TrafficManager.Instance;
		float minute = Game.MilitaryMinuteInSeconds();
		targetSlot = null;
		slot = target;
		transform.position = target.transform.position;
		stayTime = stay * minute;
		target.timeToReturnDriver = stayTime;
		if (target.hasParkingMeter) target.paidTime += meter * minute;
		target.cooldown = 0;

		GameObject person = Game.Instance.people.GetRandomDriver();
		driver = person.AddComponent<DriverNPC>();
		target.Occupy(this, driver);
		driver.Init(target, car, !driverAway);
		if (!driverAway) LetPassengersOut(tm.passengerChance);
		CurrentState = TrafficCarState.Parked;
	}

	private void LetPassengersOut(int chance)
	{
		foreach (GameObject spawn in car.passengerSpawns)
		{
			if (Globals.Random() > chance) continue;
			GameObject person = Game.Instance.people.GetRandomPerson();
			person.transform.position = spawn.transform.position;
			PassengerNPC passenger = person.AddComponent<PassengerNPC>();
			passenger.speed = person.GetComponent<Actor>().speed;
			passenger.target = SpawnPointsPool.GetRandomSpawn().position;
			passenger.CurrentState = PassengerNPCState.Leave;
			passengers.Add(passenger);
		}
	}

	/// <summary>
	/// The player starts a job at the car: a driver still away stays away a little longer, so the
	/// player is not caught out the moment the job ends.
	/// </summary>
	public void ActedUpon()
	{
		if (slot.driver.CurrentState == DriverNPCState.Away)
		{
			slot.timeToReturnDriver = Mathf.Max(slot.timeToReturnDriver, actedUponDelay);
		}
	}

	/// <summary>
	/// Starts the driver's time away over, as long as the car is still parked.
	/// </summary>
	public void TryResetParkingTimer()
	{
		if (CurrentState == TrafficCarState.Parked)
		{
			slot.timeToReturnDriver = stayTime;
		}
	}

	/// <summary>
	/// The passengers go back to the pool at once and are not waited for.
	/// </summary>
	public void RemovePassengers()
	{
		foreach (PassengerNPC passenger in passengers)
		{
			if (passenger != null) passenger.CurrentState = PassengerNPCState.Done;
		}
		passengers.Clear();
	}

	void Pass_Tick()
	{
		if (route.Count == 0) return;
		Vector3 next = route[0];
		transform.position = Vector3.MoveTowards(transform.position, next, speed * Time.deltaTime);
		if (Vector3.Distance(transform.position, next) > 0.01f) return;
		route.RemoveAt(0);
		if (route.Count > 0) return;
		if (targetSlot != null)
		{
			Park(targetSlot, meterMinutes, stayMinutes, false);
		}
		else
		{
			TrafficManager.Instance.RemoveCar(this);
		}
	}

	/// <summary>
	/// The slot's clock runs all along; the driver comes back when it runs out, but not while the
	/// player works at the car, a tow is on its way, or a thief has picked it.
	/// </summary>
	void Parked_Tick()
	{
		if (slot == null) return;
		slot.timeToReturnDriver = Mathf.Max(0f, slot.timeToReturnDriver - Time.deltaTime);
		if (slot.timeToReturnDriver > 0f || slot.driver.CurrentState != DriverNPCState.Away) return;
		if (slot.isInteractingWithPC || slot.isTowCarComing || car.isTowed || car.isReadyForTow || car.isThiefTarget) return;
		if (Game.Instance.PC.SlotInUse(slot)) return;
		slot.driver.CurrentState = DriverNPCState.Return;
		CurrentState = TrafficCarState.WaitForDriver;
	}

	/// <summary>
	/// Whoever sends the car here may already have sent the driver back; if not (a driver coming
	/// back from a chase), this does. Passengers come back too.
	/// </summary>
	void WaitForDriver_Enter()
	{
		if (driver.CurrentState != DriverNPCState.Return && driver.CurrentState != DriverNPCState.InCar)
		{
			driver.CurrentState = DriverNPCState.Return;
		}
		foreach (PassengerNPC passenger in passengers)
		{
			if (passenger != null) passenger.CurrentState = PassengerNPCState.Return;
		}
	}

	void WaitForDriver_Tick()
	{
		if (driver.CurrentState != DriverNPCState.InCar) return;
		if (passengers.Exists(p => p != null)) return;
		passengers.Clear();
		CurrentState = TrafficCarState.WaitForQueue;
	}

	void WaitForQueue_Tick()
	{
		TrafficManager tm = TrafficManager.Instance;
		if (tm.IsParkingLaneStopped || !tm.IsLaneClear(this)) return;
		// Not while the player still works at the car (a ticket placed after a dispute).
		if (slot != null && slot.isInteractingWithPC) return;
		// Pulling out frees the slot; the car then drives to the end of the lane and is gone.
		if (slot != null) slot.Release();
		slot = null;
		route.Clear();
		route.Add(new Vector3(transform.position.x, tm.laneEnd.position.y, transform.position.z));
		route.Add(tm.laneEnd.position);
		CurrentState = TrafficCarState.Pass;
	}

	/// <summary>
	/// Lets go of everything the car holds before it leaves the street: its driver, passengers,
	/// slot and the slot it was driving to.
	/// </summary>
	public void Clear()
	{
		RemovePassengers();
		if (driver != null) driver.CurrentState = DriverNPCState.Done;
		driver = null;
		if (slot != null) slot.Release();
		slot = null;
		if (targetSlot != null) targetSlot.incoming = null;
		targetSlot = null;
		route.Clear();
	}
}
