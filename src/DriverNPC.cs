using UnityEngine;
using Prime31.StateKitLite;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SWS;

/// <summary>
/// The driver of a parked car, a person from the People pool. Away: walks from the car to the
/// sidewalk end of the car's driver path and waits there unseen while the car's slot counts down.
/// Return: walks back and gets in (InCar), after which the car leaves. Approach: comes back to
/// argue about a ticket and waits at the car (Dispute) until the player lets it go. Done: back to
/// the pool.
/// </summary>
public class DriverNPC : StateKitLite<DriverNPCState>
{
	[HideInInspector]
	public ParkingSlot slot;
	[HideInInspector]
	public Car car;

	private BehaviorTree tree;
	private PolyNavAgent agent;
	private SpriteRenderer spriteRenderer;
	private bool walkAway;

	public DriverNPCState CurrentState
	{
		get { return currentState; }
		set { currentState = value; }
	}

	/// <summary>
	/// Starts the driver Away. With walkAway the driver gets out and walks off; otherwise (cars
	/// parked before the day starts) the driver is already gone.
	/// </summary>
	public void Init(ParkingSlot slot, Car car, bool walkAway)
	{
		tree = GetComponent<BehaviorTree>();
		agent = GetComponent<PolyNavAgent>();
		spriteRenderer = GetComponent<SpriteRenderer>();
		this.slot = slot;
		this.car = car;
		this.walkAway = walkAway;
		// initialState runs Away_Enter even if a pooled person kept an old state value.
		initialState = DriverNPCState.Away;
	}

	void Away_Enter()
	{
		slot.isDriverInside = false;
		Transform[] waypoints = car.driverPath.waypoints;
		if (!walkAway)
		{
			transform.position = waypoints[0].position;
			Hide();
			return;
		}
		transform.position = waypoints[waypoints.Length - 1].position;
		car.OpenCloseAnimation(0.5f);
		Walk("driver_leave", waypoints[0].position);
	}

	void Away_Tick()
	{
		// Gone from sight once the walk off is over.
		if (spriteRenderer.enabled && tree.ExecutionStatus != TaskStatus.Running)
		{
			Hide();
		}
	}

	/// <summary>
	/// Walks the driver's path back to the car's door.
	/// </summary>
	void WalkToCar()
	{
		Transform[] waypoints = car.driverPath.waypoints;
		Walk("driver_return", waypoints[waypoints.Length - 1].position);
	}

	void Return_Enter()
	{
		WalkToCar();
	}

	void Return_Tick()
	{
		if (tree.ExecutionStatus != TaskStatus.Running)
		{
			CurrentState = DriverNPCState.InCar;
		}
	}

	void InCar_Enter()
	{
		Hide();
		car.OpenCloseAnimation(0.5f);
		slot.isDriverInside = true;
	}

	void Approach_Enter()
	{
		WalkToCar();
	}

	void Approach_Tick()
	{
		if (tree.ExecutionStatus != TaskStatus.Running)
		{
			CurrentState = DriverNPCState.Dispute;
		}
	}

	/// <summary>
	/// The driver argues only while the player is still writing or disputing this car's ticket;
	/// otherwise the driver gets back in.
	/// </summary>
	void Dispute_Tick()
	{
		Player pc = Game.Instance.PC;
		if (pc.lastParkingSlot != slot || !pc.WritingTicket)
		{
			CurrentState = DriverNPCState.Return;
		}
	}

	/// <summary>
	/// The person goes back to the pool without the driver tree, which would otherwise start
	/// again, on the old car's path, when the person is spawned for someone else.
	/// </summary>
	void Done_Enter()
	{
		tree.ExternalBehavior = null;
		People.DisposePerson(gameObject);
		Destroy(this);
	}

	/// <summary>
	/// Walks the car's driver path with the shared driver trees, which read path, driver and
	/// destination.
	/// </summary>
	private void Walk(string treeName, Vector3 destination)
	{
		spriteRenderer.enabled = true;
		agent.enabled = true;
		tree.enabled = true;
		tree.ExternalBehavior = Game.Instance.trees.trees[treeName];
		tree.GetVariable("path").SetValue(car.driverPath);
		tree.GetVariable("driver").SetValue(gameObject);
		tree.GetVariable("destination").SetValue(destination);
		tree.EnableBehavior();
	}

	private void Hide()
	{
		tree.DisableBehavior();
		agent.enabled = false;
		spriteRenderer.enabled = false;
	}
}
