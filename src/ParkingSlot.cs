using UnityEngine;

/// <summary>
/// One parking place of the street, clicked to open the slot menu at its car. It holds the car
/// parked in it with the car's driver, the paid time on its meter, and the driver's time away.
/// Its collider is on only while a car stands in it, so clicks and picks find only full slots.
/// </summary>
public class ParkingSlot : InterfaceBase, IClickable
{
	/// <summary>
	/// 1-based, matching the slot's place in TrafficManager.slots.
	/// </summary>
	public int number;
	public string address;
	public bool hasParkingMeter;
	public bool noParking;
	/// <summary>
	/// Where the player stands to work at the car, relative to the slot.
	/// </summary>
	public Vector3 approachOffset = new Vector3(0f, 20f, 0f);
	/// <summary>
	/// Seconds the search stays locked after a search at this slot.
	/// </summary>
	public float searchCooldown = 30f;

	[HideInInspector] public Car parkedCar;
	[HideInInspector] public DriverNPC driver;
	[HideInInspector] public TrafficCar trafficCar;
	/// <summary>
	/// The car driving in to park here, which keeps other cars out.
	/// </summary>
	[HideInInspector] public TrafficCar incoming;

	[HideInInspector] public bool isDriverInside;
	[HideInInspector] public bool isTowCarComing;
	[HideInInspector] public bool forceTicketsActivation;
	/// <summary>
	/// Kept for the story's event cars: no other car parks here.
	/// </summary>
	[HideInInspector] public bool isReserved;

	/// <summary>
	/// Seconds until the driver comes back.
	/// </summary>
	[HideInInspector] public float timeToReturnDriver;
	/// <summary>
	/// Seconds left on the search lock.
	/// </summary>
	[HideInInspector] public float cooldown;
	/// <summary>
	/// Seconds of paid time left on the meter. The time stays on the meter when a car leaves.
	/// </summary>
	[HideInInspector] public float paidTime;

	private bool searching;
	private bool interactingWithPC;
	private Collider2D slotCollider;

	/// <summary>
	/// Set while the player does a job at the car. The end of a search starts the search lock.
	/// </summary>
	public bool isInteractingWithPC
	{
		get { return interactingWithPC; }
		set
		{
			if (value)
			{
				searching = Game.Instance.PC.CurrentState == PlayerState.SearchCar;
			}
			else if (searching)
			{
				searching = false;
				cooldown = searchCooldown;
			}
			interactingWithPC = value;
		}
	}

	/// <summary>
	/// A car stands in the slot. parkedCar keeps the last car after it has gone, for those (the
	/// thieves) still holding on to the slot; trafficCar and driver are cleared.
	/// </summary>
	public bool IsFull
	{
		get { return trafficCar != null; }
	}

	/// <summary>
	/// Neither taken nor promised to a car on its way.
	/// </summary>
	public bool IsFree
	{
		get { return trafficCar == null && incoming == null; }
	}

	void Awake()
	{
		slotCollider = GetComponent<Collider2D>();
		slotCollider.enabled = false;
	}

	void Update()
	{
		paidTime = Mathf.Max(0f, paidTime - Time.deltaTime);
		if (cooldown > 0f)
		{
			cooldown = Mathf.Max(0f, cooldown - Time.deltaTime);
			Player pc = Game.Instance.PC;
			if (pc.CurrentState == PlayerState.ShowSlotMenu && pc.lastParkingSlot == this)
			{
				UpdateSearchBtnState(ParkingSlotMenu.SEARCH);
			}
		}
	}

	/// <summary>
	/// Whole game minutes of paid time left, rounded up, so 0 only once it has run out.
	/// </summary>
	public int GetTimeLeftToPaidTimerComplete()
	{
		return Mathf.CeilToInt(paidTime / Game.MilitaryMinuteInSeconds());
	}

	/// <summary>
	/// Sets the slot menu's button (the search button) from the menu's switches and this slot's
	/// search lock, whose bar shows while it lasts.
	/// </summary>
	public void UpdateSearchBtnState(string button)
	{
		ParkingSlotMenu menu = ParkingSlotMenu.Instance;
		bool locked = cooldown > 0f;
		menu.searchButton.interactable = ParkingSlotMenu.buttons[button] && ParkingSlotMenu.IsPSlotSearchBtnActive && !locked;
		if (locked)
		{
			menu.ShowSearchBtnBar();
			menu.UpdateSearchBtnBar(cooldown, searchCooldown);
		}
		else
		{
			menu.HideSearchBtnBar();
		}
	}

	/// <summary>
	/// Takes the car in; a new car starts with the search open.
	/// </summary>
	public void Occupy(TrafficCar car, DriverNPC carDriver)
	{
		incoming = null;
		trafficCar = car;
		parkedCar = car.car;
		driver = carDriver;
		isDriverInside = false;
		isTowCarComing = false;
		cooldown = 0f;
		slotCollider.enabled = true;
	}

	/// <summary>
	/// The car has gone: the slot is empty again (parkedCar stays, see IsFull).
	/// </summary>
	public void Release()
	{
		parkedCar.SetOutline(false);
		trafficCar = null;
		driver = null;
		isDriverInside = false;
		isTowCarComing = false;
		slotCollider.enabled = false;
	}

	#region IClickable
	public bool IsClickable
	{
		get { return IsFull; }
	}

	public Vector3 GetDestination(PolyNav2D walkmesh)
	{
		return transform.position + approachOffset;
	}

	public PlayerState GetState()
	{
		return PlayerState.ShowSlotMenu;
	}
	#endregion

	/// <summary>
	/// The car shows its outline while the free player points at it.
	/// </summary>
	void OnMouseEnter()
	{
		if (IsFull && Game.Instance.PC.NotBusy) parkedCar.SetOutline(true);
	}

	void OnMouseExit()
	{
		if (IsFull && Game.Instance.PC.NotBusy) parkedCar.SetOutline(false);
	}
}
