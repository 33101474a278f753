using System.Collections.Generic;
using UnityEngine;
using SWS;

/// <summary>
/// What the player can learn about a car and what each job at it pays. The tires and lights are
/// "okay" when sound; any other value is a defect (tires "flat", lights "front" or "rear").
/// </summary>
[System.Serializable]
public class CarInfo
{
	public string model;
	public string registration;
	public string tires;
	public string lights;
	/// <summary>
	/// Percent chance, compared with Globals.Random, that an absent driver comes back to argue
	/// when a ticket is started.
	/// </summary>
	public int disputeChance;
	public List<string> disputeValid;
	public List<string> disputeInvalid;
	public List<string> platesRewards;
	public List<string> tiresRewards;
	public List<string> lightsRewards;
	public List<string> ticketRewards;
	public List<string> towRewards;
	public bool wanted;
	/// <summary>
	/// Set once the model has been announced, so it is said only the first time.
	/// </summary>
	public bool presented;
	public bool ticketed;
}

/// <summary>
/// A car on the street: its record, the paths people walk around it, and what the player may do
/// with it. Traffic cars come from the "Traffic" pool; the tow truck and the police car are cars
/// too, for their own paths.
/// </summary>
public class Car : MonoBehaviour
{
	/// <summary>
	/// Moves a called vehicle straight towards the target at speed, keeping its depth; true once there.
	/// </summary>
	public static bool Drive(Transform vehicle, Vector3 target, float speed)
	{
		target.z = vehicle.position.z;
		vehicle.position = Vector3.MoveTowards(vehicle.position, target, speed * Time.deltaTime);
		return vehicle.position == target;
	}

	[HideInInspector]
	public CarInfo info = new CarInfo();

	/// <summary>
	/// From the sidewalk (waypoint 0) to the driver's door (the last waypoint).
	/// </summary>
	public PathManager driverPath;
	public PathManager platesPath;
	public PathManager tiresPath;
	[HideInInspector]
	public PathManager tiresReturnPath;
	public PathManager lightsPath;
	public PathManager searchPath;
	public PathManager ticketPath;
	public PathManager towPath;
	public PathManager arrestApproachPath;
	public PathManager arrestPrisonerPath;
	public PathManager arrestReturnPath;
	public PathManager robberyDriver;
	public PathManager robberyPassenger;

	/// <summary>
	/// Where passengers step out; the first one is also where a radio thief works.
	/// </summary>
	public GameObject[] passengerSpawns;
	/// <summary>
	/// The ticket shown under the wiper once placed.
	/// </summary>
	public GameObject ticket;

	[HideInInspector] public bool isChecked;
	[HideInInspector] public bool isReadyForTow;
	[HideInInspector] public bool isTowed;
	[HideInInspector] public bool isReported;
	[HideInInspector] public bool isThiefTarget;

	private GameObject outline;
	private GameObject door;
	private TrafficCar trafficCar;

	void Awake()
	{
		trafficCar = GetComponent<TrafficCar>();
		// The outline and the open door are children found by name, like the props' outlines.
		foreach (Transform child in GetComponentsInChildren<Transform>(true))
		{
			if (outline == null && child.gameObject.name.Contains("outline")) outline = child.gameObject;
			if (door == null && child.gameObject.name.Contains("door")) door = child.gameObject;
		}
	}

	/// <summary>
	/// A pooled car comes back clean: no marks of the last day's jobs.
	/// </summary>
	void OnSpawned()
	{
		isChecked = false;
		isReadyForTow = false;
		isTowed = false;
		isReported = false;
		isThiefTarget = false;
		if (tiresReturnPath != null) Destroy(tiresReturnPath.gameObject);
		tiresReturnPath = null;
		ticket.SetActive(false);
		SetOutline(false);
		CloseDoor();
	}

	/// <summary>
	/// Only a parked car whose driver is away or arguing, not yet ticketed nor taken for towing.
	/// </summary>
	public bool CanBeTicketed()
	{
		return !info.ticketed && !isTowed && !isReadyForTow && IsParked();
	}

	/// <summary>
	/// Towing needs a ticket written while the driver was away (the ticketed cars list) and
	/// towing allowed on the street.
	/// </summary>
	public bool CanBeTowed()
	{
		return TrafficManager.Instance.IsTowingAllowed && !isTowed && !isReadyForTow && IsParked() &&
			TrafficManager.Instance.carsWithTicket.Contains(gameObject);
	}

	public bool CanBeReported()
	{
		return !isReported && !isTowed && !isReadyForTow && IsParked();
	}

	private bool IsParked()
	{
		return trafficCar != null && trafficCar.slot != null && trafficCar.CurrentState == TrafficCarState.Parked;
	}

	public void SetOutline(bool show)
	{
		if (outline != null) outline.SetActive(show);
	}

	public void DumpInfo()
	{
		Debug.LogFormat("[Car] {0} {1}: tires {2}, lights {3}, dispute {4}%, wanted {5}, ticketed {6}, checked {7}",
			info.model, info.registration, info.tires, info.lights, info.disputeChance, info.wanted, info.ticketed, isChecked);
	}

	/// <summary>
	/// Someone gets in or out: the door shows open for the given time.
	/// </summary>
	public void OpenCloseAnimation(float time)
	{
		if (door == null) return;
		door.SetActive(true);
		CancelInvoke("CloseDoor");
		Invoke("CloseDoor", time);
	}

	void CloseDoor()
	{
		if (door != null) door.SetActive(false);
	}
}
