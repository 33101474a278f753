using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PathologicalGames;
using UnityEngine;

/// <summary>
/// The street's parking lane. At the start of a day it parks the day's cars (from the day data)
/// with their drivers away and their meters fed; through the day new cars drive in from laneStart
/// to free slots and leave towards laneEnd. It holds the lane for the tow truck, the police car and
/// the dump truck, which come only once no car moves in the lane, and keeps the story's reserved
/// slots and event cars. Traffic cars are spawned from the "Traffic" pool by model name.
/// </summary>
public class TrafficManager : MonoBehaviour
{
	public static TrafficManager Instance = null;

	public const string POOL = "Traffic";

	/// <summary>
	/// In slot number order: slots[i] is slot number i + 1.
	/// </summary>
	public List<ParkingSlot> slots = new List<ParkingSlot>();
	/// <summary>
	/// Where arriving cars enter the lane and leaving cars drive off; the lane runs at laneStart's
	/// height.
	/// </summary>
	public Transform laneStart;
	public Transform laneEnd;
	/// <summary>
	/// Stopping places in the middle of the street for the police car and the dump truck.
	/// </summary>
	public List<GameObject> middleSlots = new List<GameObject>();
	/// <summary>
	/// Prefab names in the Traffic pool that arriving cars are drawn from.
	/// </summary>
	public List<string> carModels = new List<string>();
	/// <summary>
	/// Dispute conversations for cars whose data names none.
	/// </summary>
	public List<string> disputeValid = new List<string>();
	public List<string> disputeInvalid = new List<string>();

	public float arrivalInterval = 15f;
	/// <summary>
	/// A car pulls out only when no moving car is this close along the lane.
	/// </summary>
	public float queueGap = 100f;
	public int maxMeterMinutes = 60;
	public int minStayMinutes = 20;
	public int maxStayMinutes = 90;
	public int badTiresChance = 20;
	public int badLightsChance = 20;
	public int disputeChance = 30;
	public int passengerChance = 20;

	public TowCar towCar;
	public PoliceCar policeCar;
	public DumpTruck dumpTruck;
	/// <summary>
	/// The player's partner's car, standing in the street until the story releases it.
	/// </summary>
	public TrafficCar squadCar;

	/// <summary>
	/// No car pulls out or drives in while the lane is stopped; it stays stopped from the start
	/// of the day until play begins.
	/// </summary>
	public bool IsParkingLaneStopped { get; set; }
	public bool IsTowing { get; set; }
	public bool IsArresting { get; set; }
	public bool IsParkingDisallowed { get; set; }
	public bool IsTowingAllowed { get; set; }

	[HideInInspector]
	public List<TrafficCar> cars = new List<TrafficCar>();
	/// <summary>
	/// Cars ticketed while their driver was away: the ones that may be towed.
	/// </summary>
	[HideInInspector]
	public List<GameObject> carsWithTicket = new List<GameObject>();

	private Dictionary<string, CarRow> eventCars = new Dictionary<string, CarRow>();
	private float arrivalTimer;

	/// <summary>
	/// A car of the day data. SLOT 1 or more: parked there when the day starts. SLOT 0: an event
	/// car, kept by NAME until a "park:NAME" reward sends it to a reserved slot. METER and STAY are
	/// game minutes paid and away.
	/// </summary>
	public class CarRow
	{
		public string NAME { get; set; }
		public int SLOT { get; set; }
		public string MODEL { get; set; }
		public string REGISTRATION { get; set; }
		public string TIRES { get; set; }
		public string LIGHTS { get; set; }
		public int METER { get; set; }
		public int STAY { get; set; }
		public int DISPUTE_CHANCE { get; set; }
		public List<string> DISPUTE_VALID { get; set; }
		public List<string> DISPUTE_INVALID { get; set; }
		public bool WANTED { get; set; }
		public List<string> PLATES_REWARDS { get; set; }
		public List<string> TIRES_REWARDS { get; set; }
		public List<string> LIGHTS_REWARDS { get; set; }
		public List<string> TICKET_REWARDS { get; set; }
		public List<string> TOW_REWARDS { get; set; }
	}

	void Awake()
	{
		Instance = this;
		IsParkingLaneStopped = true;
		IsTowingAllowed = true;
		arrivalTimer = arrivalInterval;
	}

	/// <summary>
	/// A free, unreserved slot takes a new car every arrivalInterval seconds, unless the lane is
	/// stopped or parking is disallowed. The timer runs as fast as the time of day has cars come to
	/// park (TimeOfDay): 1 at eight, 0.3 at one, so a car every 50 seconds.
	/// </summary>
	void Update()
	{
		if (IsParkingLaneStopped || IsParkingDisallowed) return;
		arrivalTimer -= Time.deltaTime * TimeOfDay.GetParkingCarSpawnFrequency();
		if (arrivalTimer > 0f) return;
		arrivalTimer = arrivalInterval;

		List<ParkingSlot> free = slots.FindAll(s => s.IsFree && !s.isReserved);
		if (free.Count == 0) return;
		ParkingSlot slot = Globals.RandomElement(free);
		int meter = slot.hasParkingMeter ? Random.Range(0, maxMeterMinutes + 1) : 0;
		int stay = Random.Range(minStayMinutes, maxStayMinutes + 1);
		TrafficCar car = SpawnCar(RandomInfo(), laneStart.position);
		car.DriveTo(slot, meter, stay);
	}

	/// <summary>
	/// Reads the day's cars (day 0 and the current day, as the other day data), parks those with
	/// a slot, and keeps the event cars. The lane stays stopped until play begins.
	/// </summary>
	public void PopulateParkingSlots()
	{
		IsParkingLaneStopped = true;
		eventCars.Clear();
		List<int> dayIndices = GameSettings.GetDaysList();
		for (int i = 0; i < dayIndices.Count; ++i)
		{
			if ((!GameSettings.IgnoreDay0 && i == 0) || i == Globals.CurrentDay)
			{
				string path = string.Format("Beat Cop Data Day {0:D3}/Parking{0:D3}", i == 0 ? 0 : dayIndices[i]);
				TextAsset textAsset = Resources.Load(path) as TextAsset;
				if (textAsset == null)
				{
					break;
				}
				Debug.Log("[Traffic Manager] Loaded data from: " + path);
				foreach (CarRow row in JsonConvert.DeserializeObject<List<CarRow>>(textAsset.text))
				{
					if (row.SLOT == 0)
					{
						eventCars[row.NAME.ToLower()] = row;
						continue;
					}
					ParkingSlot slot = GetSlot(row.SLOT);
					if (slot == null || !slot.IsFree)
					{
						Debug.LogWarningFormat("[Traffic Manager] Slot {0} cannot take car {1}", row.SLOT, row.NAME);
						continue;
					}
					TrafficCar car = SpawnCar(RowInfo(row), slot.transform.position);
					car.Park(slot, row.METER, row.STAY, true);
				}
			}
		}
		Debug.LogFormat("[Traffic Manager] {0} cars parked, {1} event cars", GetUsedSlots(), eventCars.Count);
	}

	/// <summary>
	/// The slot of the 1-based number, or null.
	/// </summary>
	public ParkingSlot GetSlot(int number)
	{
		if (number < 1 || number > slots.Count) return null;
		return slots[number - 1];
	}

	public int GetUsedSlots()
	{
		return slots.Count(s => s.IsFull);
	}

	/// <summary>
	/// True when no car is moving in the lane.
	/// </summary>
	public bool IsParkingLaneEmpty()
	{
		return !cars.Exists(c => c.CurrentState == TrafficCarState.Pass);
	}

	/// <summary>
	/// True when no other moving car is within queueGap of the car along the lane.
	/// </summary>
	public bool IsLaneClear(TrafficCar car)
	{
		float x = car.transform.position.x;
		return !cars.Exists(c => c != car && c.CurrentState == TrafficCarState.Pass && Mathf.Abs(c.transform.position.x - x) < queueGap);
	}

	public GameObject FindNearestMiddleSlot(Vector3 position)
	{
		return middleSlots.OrderBy(s => Vector2.Distance(s.transform.position, position)).First();
	}

	/// <summary>
	/// Cars moving in the lane out of the camera's view are taken off the street at once, so a
	/// stopped lane empties sooner.
	/// </summary>
	public void DisposeUnseenCars()
	{
		foreach (TrafficCar car in new List<TrafficCar>(cars))
		{
			if (car.CurrentState == TrafficCarState.Pass && !Game.Instance.gameCamera.IsVectorInsideViewport(car.transform.position))
			{
				RemoveCar(car);
			}
		}
	}

	/// <summary>
	/// Takes the car off the street: it lets go of its slot and people, and goes back to the pool
	/// (the squad car, not from the pool, is switched off).
	/// </summary>
	public void RemoveCar(TrafficCar car)
	{
		car.Clear();
		RemoveCarWithTicket(car.gameObject);
		cars.Remove(car);
		if (PoolManager.Pools[POOL].IsSpawned(car.transform))
		{
			PoolManager.Pools[POOL].Despawn(car.transform);
		}
		else
		{
			car.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The tow truck takes the slot's car away; then the car is gone and the lane moves again.
	/// </summary>
	public void CallTowCar(ParkingSlot slot)
	{
		towCar.Call(slot, () =>
		{
			RemoveCar(slot.trafficCar);
			IsTowing = false;
			IsParkingLaneStopped = false;
		});
	}

	/// <summary>
	/// The police car stops at the middle slot for the arrestee; once it has left the lane moves
	/// again.
	/// </summary>
	public void CallPoliceCar(GameObject slot)
	{
		policeCar.Call(slot, () =>
		{
			IsArresting = false;
			IsParkingLaneStopped = false;
		});
	}

	/// <summary>
	/// Holds the lane for the dump truck as the player does for the tow and police cars: waits
	/// for the lane, stops it, waits for it to empty, then sends the truck.
	/// </summary>
	public void CallDumpTruck(GameObject slot)
	{
		StartCoroutine(CallDumpTruckWhenLaneEmpty(slot, 0.5f));
	}

	IEnumerator CallDumpTruckWhenLaneEmpty(GameObject slot, float repeatRate)
	{
		while (IsParkingLaneStopped)
		{
			yield return new WaitForSeconds(repeatRate);
		}
		IsParkingLaneStopped = true;
		DisposeUnseenCars();
		while (!IsParkingLaneEmpty())
		{
			yield return new WaitForSeconds(repeatRate);
		}
		dumpTruck.Call(slot, () =>
		{
			IsParkingLaneStopped = false;
		});
	}

	public void AddCarWithTicket(GameObject car)
	{
		if (!carsWithTicket.Contains(car)) carsWithTicket.Add(car);
	}

	public void RemoveCarWithTicket(GameObject car)
	{
		carsWithTicket.Remove(car);
	}

	public void ReserveSlotForEventCars(int number)
	{
		ParkingSlot slot = GetSlot(number);
		if (slot == null)
		{
			Debug.LogWarning("[Traffic Manager] No slot " + number);
			return;
		}
		slot.isReserved = true;
	}

	/// <summary>
	/// False when the slot does not exist or was not reserved.
	/// </summary>
	public bool UnReserveSlotForEventCars(int number)
	{
		ParkingSlot slot = GetSlot(number);
		if (slot == null || !slot.isReserved) return false;
		slot.isReserved = false;
		return true;
	}

	/// <summary>
	/// The slot's car can be ticketed from the menu even when it could not otherwise.
	/// </summary>
	public bool EnableTicketsForSlot(int number)
	{
		ParkingSlot slot = GetSlot(number);
		if (slot == null) return false;
		slot.forceTicketsActivation = true;
		return true;
	}

	public bool DisableTicketsForSlot(int number)
	{
		ParkingSlot slot = GetSlot(number);
		if (slot == null) return false;
		slot.forceTicketsActivation = false;
		return true;
	}

	/// <summary>
	/// The event car of that name drives in to the first free reserved slot.
	/// </summary>
	public void AddSpecificEventCar(string name)
	{
		CarRow row;
		if (!eventCars.TryGetValue(name.ToLower(), out row))
		{
			Debug.LogWarning("[Traffic Manager] No event car " + name);
			return;
		}
		ParkingSlot slot = slots.Find(s => s.isReserved && s.IsFree);
		if (slot == null)
		{
			Debug.LogWarning("[Traffic Manager] No free reserved slot for event car " + name);
			return;
		}
		TrafficCar car = SpawnCar(RowInfo(row), laneStart.position);
		car.DriveTo(slot, row.METER, row.STAY);
	}

	/// <summary>
	/// The partner's car leaves with the traffic: it pulls out when the lane lets it and drives off.
	/// </summary>
	public void ReleaseSquadCar()
	{
		cars.Add(squadCar);
		squadCar.CurrentState = TrafficCarState.WaitForQueue;
	}

	private TrafficCar SpawnCar(CarInfo info, Vector3 position)
	{
		Transform spawned = PoolManager.Pools[POOL].Spawn(info.model, position, Quaternion.identity);
		TrafficCar car = spawned.GetComponent<TrafficCar>();
		car.car.info = info;
		cars.Add(car);
		Globals.CarStats.spawned++;
		if (info.tires != "okay") Globals.CarStats.badTires++;
		if (info.lights != "okay") Globals.CarStats.badLights++;
		return car;
	}

	private CarInfo RowInfo(CarRow row)
	{
		return new CarInfo
		{
			model = row.MODEL.ToLower(),
			registration = row.REGISTRATION.ToLower(),
			tires = row.TIRES.ToLower(),
			lights = row.LIGHTS.ToLower(),
			disputeChance = row.DISPUTE_CHANCE,
			// A car without its own dispute conversations uses the street's.
			disputeValid = row.DISPUTE_VALID.Count > 0 ? row.DISPUTE_VALID : disputeValid,
			disputeInvalid = row.DISPUTE_INVALID.Count > 0 ? row.DISPUTE_INVALID : disputeInvalid,
			wanted = row.WANTED,
			platesRewards = Globals.CleanData(row.PLATES_REWARDS),
			tiresRewards = Globals.CleanData(row.TIRES_REWARDS),
			lightsRewards = Globals.CleanData(row.LIGHTS_REWARDS),
			ticketRewards = Globals.CleanData(row.TICKET_REWARDS),
			towRewards = Globals.CleanData(row.TOW_REWARDS)
		};
	}

	/// <summary>
	/// A car off the street: any model, a new plate, and tires or lights bad by chance.
	/// </summary>
	private CarInfo RandomInfo()
	{
		return new CarInfo
		{
			model = Globals.RandomElement(carModels),
			registration = CarManager.Instance.NewRegistration(),
			tires = Globals.Random() <= badTiresChance ? "flat" : "okay",
			lights = Globals.Random() <= badLightsChance ? Globals.RandomElement(new[] { "front", "rear" }) : "okay",
			disputeChance = disputeChance,
			disputeValid = disputeValid,
			disputeInvalid = disputeInvalid,
			platesRewards = new List<string>(),
			tiresRewards = new List<string>(),
			lightsRewards = new List<string>(),
			ticketRewards = new List<string>(),
			towRewards = new List<string>()
		};
	}
}
