/*
 * Runs a car thief NPC as a state machine whose _Enter and _Tick methods follow state names. After
 * Init it spawns at a random point, a coroutine finds the nearest slot with a parked car, and a
 * behaviour tree walks it along that car's driver path. It then lurks in Attack until the timer
 * lets it steal the car, or the player, a tow or the car leaving sends it away. Fleeing registers
 * it as arrestable, recruits the car's driver as a chaser and keeps retargeting the escape; the
 * IArrestable calls drive the arrest. Each route shown ends in Done_Enter, which settles rewards
 * or penalties and releases the driver.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31.StateKitLite;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class CarThiefNPC : StateKitLite<CarThiefNPCStates>, IArrestable 
{
	public PolyNavAgent					agent					{ get; private set; }
	public float 						attackDuration			{ get; private set; }
	public GameObject					arrestableObject		{ get; set; }

	private const float					FLEE_DISTANCE_MIN		= 200f;	// до какой дистанции должен подойти ГГ, чтоб авто отсюда свалило
	private const float 				CHANGE_DIR_RANGE		= 250f; // ближе какой дистанции к ГГ тачила может менять направление движения
	private const float					ACTOR_SPEED_MOD			= 1.5f;

	private Story.Event					attachedEvent;
	private GameObject					destination;
	private GameObject					chaser;
	private ParkingSlot					parkedCarSlot;
	private float						cooldown;
	private BoxCollider2D				collider2d;
	private Car							policeCar;

	private BehaviorTree				tree;
	private Dictionary<string, ExternalBehaviorTree> trees;
	private People.ActorDefinition 		actorDef;

	private bool						isDetained;

	private GameObject					spawn;

	private float						maxActorSpeed;
	private PassingNPC					chaserPassingNPC;
	/// <summary>
	/// 0 means no flee side has been chosen yet; -1 is the left spawn and 1 the right.
	/// </summary>
	private short						fleeDir					= 0;
	/// <summary>
	/// Set once the thief has turned while far from the player, so that far turn happens only once.
	/// </summary>
	private bool						isDirChanged;

	public int 							thiefNum
	{
		get; set;
	}

	private HandcuffsIcon				handcuffsIcon;

	protected override void Awake()
	{
		base.Awake();
		initialState = CarThiefNPCStates.Initialized;
	}

	public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef)
	{
		maxActorSpeed 					= 0;
		// Flee speed is 1.5 times the actor's speed; for example, 20 becomes 30.
		maxActorSpeed 					= actorDef.speed * ACTOR_SPEED_MOD;
		destination 					= null;

		tree 							= GetComponent<BehaviorTree>();
		trees 							= Game.Instance.trees.trees;
		arrestableObject 				= gameObject;
		agent 							= GetComponent<PolyNavAgent>();
		collider2d 						= GetComponent<BoxCollider2D>();

		agent.enabled 					= true;

		this.actorDef					= actorDef;
		this.attachedEvent 				= attachedEvent;
		chaser 							= null;

		currentState 					= CarThiefNPCStates.Appear;
	}

	void Appear_Enter()
	{

		spawn 							= SpawnPointsPool.GetRandomSpawn().gameObject;
		transform.position 				= spawn.transform.position;

		// The slot arrives later through the callback; until then the thief stays in Appear.
		StartCoroutine(CarManager.Instance.GetNearestSlotWithParkedCar(transform.position, GetNearestSlotWithParkedCarCallback));
	}

	void GetNearestSlotWithParkedCarCallback(ParkingSlot slot)
	{
		parkedCarSlot							= slot;
		SWS.PathManager path                    = slot.parkedCar.driverPath;

		tree.ExternalBehavior					= trees["driver_return"];
		tree.GetVariable("path").SetValue(path);
		tree.GetVariable("driver").SetValue(gameObject);
		// The tree walks the driver path toward its last waypoint.
		tree.GetVariable("destination").SetValue(path.waypoints[path.waypoints.Length - 1].position);
		// A pooled body comes back with its tree switched off.
		tree.enabled							= true;
		tree.EnableBehavior();
		
		currentState 							= CarThiefNPCStates.Hunt;
	}

	void Hunt_Tick()
	{
		// Any end of the tree, success or failure, counts as arrival.
		if (tree.ExecutionStatus != TaskStatus.Running)
		{
			tree.DisableBehavior();
			SwitchLayer.Layer(gameObject, "Parking");
			currentState                        = CarThiefNPCStates.Attack;
		}
	}

	void Attack_Enter()
	{
		// The thief waits 15 to 30 seconds before taking the car unless a check in Attack_Tick
		// sends him off first.
		attackDuration 							= Random.Range(15f, 30f);
		collider2d.enabled 						= true;

		Globals.SetGlobalVariable("carthief",  parkedCarSlot.number);
		Globals.SetDailyFlag("m_carthief");
	}

	void Attack_Tick()
	{
		// The checks do not return early, so when several hold in one tick the last state assigned
		// stands, and the timer is still counted or checked after them. Only the player coming
		// within 200 leads to fleeing; the other checks make him leave quietly.
		if (Game.Instance.PC.GetDistanceToPC(transform.position) < FLEE_DISTANCE_MIN)
		{
			currentState 						= CarThiefNPCStates.PrepareToFlee;
		}

		if (parkedCarSlot.isTowCarComing)
		{
			currentState 						= CarThiefNPCStates.PrepareToLeave;
		}

		if (parkedCarSlot.parkedCar.isTowed)
		{
			currentState 						= CarThiefNPCStates.PrepareToLeave;
		}

		if (Game.Instance.PC.SlotInUse(parkedCarSlot))
		{
			currentState 						= CarThiefNPCStates.PrepareToLeave;
		}

        if (parkedCarSlot.trafficCar == null || parkedCarSlot.trafficCar.CurrentState != TrafficCarState.Parked)
        {
            currentState                        = CarThiefNPCStates.PrepareToLeave;
        }

		if (attackDuration > 0f)
		{
			attackDuration 						-= Time.deltaTime;
		}
		else
		{
			currentState                        = CarThiefNPCStates.StealCar;
		}
	}

	void StealCar_Enter()
	{
		// Taking the car marks the slot's driver as inside and finishes its DriverNPC, then
		// empties and requeues the traffic car. The thief goes straight to Done, where he counts
		// as missed.
		parkedCarSlot.parkedCar.OpenCloseAnimation(0.5f);
		parkedCarSlot.isDriverInside        = true;
		parkedCarSlot.driver.CurrentState   = DriverNPCState.Done;
		// The thief who got away with the car is counted as spawned, as he is counted as missed.
		Globals.ThievesSpawned++;
        if (parkedCarSlot.trafficCar != null)
        {
            parkedCarSlot.trafficCar.RemovePassengers();
            parkedCarSlot.trafficCar.CurrentState = TrafficCarState.WaitForQueue;
        }
		currentState 							= CarThiefNPCStates.Done;
	}

	void PrepareToLeave_Enter()
	{
		SWS.PathManager path                    = parkedCarSlot.parkedCar.driverPath;

		// PrepareToLeave and PrepareToFlee run the same driver_leave tree back to the path's first
		// waypoint; they differ only in the state that follows.
		tree.ExternalBehavior					= trees["driver_leave"];
		tree.GetVariable("path").SetValue(path);
		tree.GetVariable("driver").SetValue(gameObject);
		tree.GetVariable("destination").SetValue(path.waypoints[0].position);
		tree.EnableBehavior();
	}

	void PrepareToLeave_Tick()
	{
		if (tree.ExecutionStatus != TaskStatus.Running)
		{
			tree.DisableBehavior();
			SwitchLayer.Layer(gameObject, "Actors");
			currentState                        = CarThiefNPCStates.Leave;
		}
	}

	void PrepareToFlee_Enter()
	{
		SWS.PathManager path                    = parkedCarSlot.parkedCar.driverPath;

		tree.ExternalBehavior					= trees["driver_leave"];
		tree.GetVariable("path").SetValue(path);
		tree.GetVariable("driver").SetValue(gameObject);
		tree.GetVariable("destination").SetValue(path.waypoints[0].position);
		tree.EnableBehavior();
	}

	void PrepareToFlee_Tick()
	{
		if (tree.ExecutionStatus != TaskStatus.Running)
		{
			tree.DisableBehavior();
			SwitchLayer.Layer(gameObject, "Actors");

			// He flees only if no other arrestable is active; otherwise he simply walks off to his
			// spawn.
			if (Game.Instance.storyManager.activeArrestableList.Count == 0)
			{
				currentState                        = CarThiefNPCStates.Flee;
			}
			else
			{
				currentState                        = CarThiefNPCStates.Leave;
			}
		}
	}

	void Leave_Enter()
	{
		agent.enabled 							= true;
		// Each entry multiplies the agent's current speed by 1.1 rather than resetting it.
		agent.maxSpeed 							= agent.maxSpeed * 1.1f;
		agent.SetDestination(spawn.transform.position, AreaLeft);
	}

	void Flee_Enter()
	{
		agent.enabled 							= true;
		agent.maxSpeed 							= maxActorSpeed;
		// The first direction check runs at once and always sets destination, because fleeDir
		// starts at 0 and Init clears destination. StartChaser therefore has a target two seconds
		// later.
		InvokeRepeating("TryChangeFleeDirection", 0, 1);
		Invoke("StartChaser", 2);
		// ArrestableSpawned creates the handcuffs icon, which must exist before its state can be
		// set to Red.
		ArrestableSpawned();
		SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);
	}

	void Flee_Tick()
	{
		NotifyPublic();
	}

	void StartChaser()
	{
		People.ActorDefinition 	person 					= Game.Instance.people.GetActor("m_chaser");

		// The chaser is the parked car's own driver. Its DriverNPC is paused and its sprite shown,
		// and it becomes a passer-by headed for the thief's destination at the m_chaser actor's
		// speed.
		chaser 											= parkedCarSlot.driver.gameObject;
		chaser.GetComponent<DriverNPC>().enabled 		= false;
		chaser.GetComponent<SpriteRenderer>().enabled 	= true;

		chaserPassingNPC								= Game.Instance.crowdGenerator.GeneratePasserby(chaser, chaser.transform, destination.transform);
		chaserPassingNPC.agent.maxSpeed			 		= person.speed;
	}

	public void TryChangeFleeDirection()
	{
		// With event despawns, one random despawn is taken on the first call and kept, and later
		// calls return at once. Without them, the chaser is pointed at the thief's current spot
		// every second.
		if (attachedEvent.despawns.Count > 0)
		{
			if (destination != null)
			{
				return;
			}

			destination 							= SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
			agent.maxSpeed 							= maxActorSpeed;

			if (!agent.SetDestination(destination.transform.position, AreaLeft))
			{
				Debug.LogWarning("[CarThiefNPC] Destination is invalid");
			}

			if (chaserPassingNPC)
			{
				chaserPassingNPC.ChangeDestination(destination.transform.position, 1, true);
			}
		}
		else
		{
			if (chaserPassingNPC)
			{
				chaserPassingNPC.ChangeDestination(transform.position, 1, true);
			}

			float distanceToPC = Game.Instance.PC.GetDistanceToPC(transform.position);

			// Far from the player the thief may turn away from the player's side only once; nearby
			// it always runs away from the player, with no limit.
			if (distanceToPC > CHANGE_DIR_RANGE && !isDirChanged)
			{
				// Example: with the thief at x 100 and the player at x 400, a distance of 300
				// sends him left and sets isDirChanged. Within 250 he can switch sides each
				// second.
				if (transform.position.x < Game.Instance.PC.transform.position.x)
				{
					if (fleeDir == -1)
					{
						return;
					}
					else
					{
						SetFleeDirection(-1);
						isDirChanged = true;
					}
				}
				else
				{
					if (fleeDir == 1)
					{
						return;
					}
					else
					{
						SetFleeDirection(1);
						isDirChanged = true;
					}
				}
			}
			else if (!(distanceToPC > CHANGE_DIR_RANGE))
			{
				if (transform.position.x > Game.Instance.PC.transform.position.x)
				{
					if (fleeDir == 1)
					{
						return;
					}
					else
					{
						SetFleeDirection(1);
					}
				}
				else
				{
					if (fleeDir == -1)
					{
						return;
					}
					else
					{
						SetFleeDirection(-1);
					}
				}
			}
		}
	}

	private void SetFleeDirection(int dir)
	{
		if (dir == -1)
		{
			destination 							= SpawnPointsPool.GetSpawn("left").gameObject;
			fleeDir									= -1;
		}
		else 
		{
			destination 							= SpawnPointsPool.GetSpawn("right").gameObject;
			fleeDir									= 1;
		}

		// Reaching the named left or right spawn calls AreaLeft, which ends in Done.
		agent.SetDestination(destination.transform.position, AreaLeft);
	}

	void ChaserBackToCar()
	{
		// If the chaser was never started, the pending StartChaser is cancelled too, so an arrest
		// within the first two seconds keeps the driver by his car.
		CancelInvoke("TryChangeFleeDirection");

		if (chaser == null)
		{
			CancelInvoke("StartChaser");
			return;
		}

		chaser.GetComponent<PolyNavAgent>().Stop();
		// The driver goes back to DriverNPC control, and the traffic car waits for him again.
		chaser.GetComponent<DriverNPC>().enabled		= true;

		if (parkedCarSlot.trafficCar != null)
		{
			parkedCarSlot.trafficCar.CurrentState 		= TrafficCarState.WaitForDriver;
		}

		chaser											= null;
	}

	void NotifyPublic()
	{
		// cooldown starts at 0. After a chat it counts down, and Mathf.Max lands it on exactly 0,
		// which the equality test needs before allowing the next chat 5 to 10 seconds later. With
		// no chaser or no free chat it stays 0 and retries every frame.
		if (cooldown == 0f)
		{
			if (chaser != null && Game.Instance.conversations.CanChat)
			{
				Game.Instance.conversations.Chat(chaser, "m_car_thief_a");
				cooldown = Random.Range(5f, 10f);
			}
		}
		else if (cooldown > 0f)
		{
			cooldown = Mathf.Max(0f, cooldown - Time.deltaTime);
		}       
	}

	void WaitForPoliceman_Enter()
	{
		// Cuffed while still waiting for a car: the search stops.
		StopAllCoroutines();
		ChaserBackToCar(); 
		agent.Stop();
		// The handcuffs icon is removed once he is cuffed.
		SetHandcuffsIcon(false);
	}

	void GoToPoliceCar_Enter()
	{
		agent.enabled 											= true;
		tree.enabled 											= true;
		tree.StartWhenEnabled 									= true;

		// Uses the police car stored by GoToPoliceCar before the state change.
		SWS.PathManager path                    				= policeCar.arrestPrisonerPath;
		tree.ExternalBehavior									= trees["prisoner_arrest_return"];
		tree.GetVariable("path").SetValue							(path);
		tree.GetVariable("driver").SetValue							(gameObject);
		tree.GetVariable("destination").SetValue					(path.waypoints[0].position);
		tree.EnableBehavior();
	}

	void GoToPoliceCar_Tick()
	{
		if (tree.ExecutionStatus != TaskStatus.Running)
		{
			currentState = CarThiefNPCStates.Done;
			// The player is set back to Idle only when the prisoner's tree has finished.
			Game.Instance.PC.ChangeState(PlayerState.Idle);
		}
	}

	void AreaLeft(bool value)
	{
		currentState 						= CarThiefNPCStates.Done;
	}

	void Done_Enter()
	{
		// A thief who was not detained, whether he stole the car or got away, counts as missed and
		// brings the event's penalties; a detained one brings its rewards. The done rewards apply
		// in both cases.
		if (!isDetained)
		{
			Globals.ThievesMissed++;
			if (attachedEvent != null)
			{
				Globals.Penalties(attachedEvent.penalties);
			}
		}
		else
		{
			if (attachedEvent != null)
			{
				Globals.Rewards(attachedEvent.rewards);
			}
		}

		Globals.Rewards(attachedEvent.done);

		collider2d.enabled 					= false;
		
		ArrestableDespawned();
		
		People.DisposePerson(gameObject);
		// When WaitForPoliceman has already run, this second call only cancels the invokes;
		// otherwise it also returns a chaser still out.
		ChaserBackToCar();
		if (parkedCarSlot != null) parkedCarSlot.parkedCar.isThiefTarget = false;
		chaser                              = null;
		Destroy(this);
	}

	public void ArrestableSpawned()
	{
		Game.Instance.storyManager.AddActiveArrestable(gameObject);
		SetHandcuffsIcon(true);
		// Counts fleeing thieves; StealCar_Enter counts thieves who take the car.
		Globals.ThievesSpawned++;
	}

	public void ArrestableDespawned()
	{
		Game.Instance.storyManager.RemoveActiveArrestable(gameObject);
		SetHandcuffsIcon(false);
	}

	public bool CanBeArrested()
	{
		// Arrestable only while the object is active and this component is enabled.
		return gameObject.activeInHierarchy && isActiveAndEnabled;
	}

	public void FleeFaster()
	{
		// Only has a line spoken; no speed changes here.
		Game.Instance.conversations.Say(Strings.GetCodeString("M_PERP_FLED"), false);
	}

	public void ArrestableDetained()
	{
		isDetained 						= true;
		// Marks the thief as detained so that Done pays rewards instead of penalties.
		currentState					= CarThiefNPCStates.WaitForPoliceman;
	}

	public void GoToPoliceCar(Car policeCar)
	{
		this.policeCar 				= policeCar;
		currentState 				= CarThiefNPCStates.GoToPoliceCar;
	}

	public void SetHandcuffsIcon(bool enabled)
	{
		if (enabled)
		{
			// The icon is built once from the Gameplay/HandcuffsIcon resource, parented at the
			// thief's origin, and starts Hidden; Flee then sets it to Red.
			if (!handcuffsIcon)
			{
				GameObject handcuffsObj 		= (GameObject) Instantiate(Resources.Load("Gameplay/HandcuffsIcon"));
				handcuffsIcon 					= handcuffsObj.GetComponent<HandcuffsIcon>();
				handcuffsIcon.transform.SetParent(transform);
				handcuffsIcon.transform.localScale = Vector2.one;
				handcuffsIcon.transform.localPosition = Vector2.zero;
				handcuffsIcon.SetState(HandcuffsIcon.HandcuffsType.Hidden);
			}
		}
		else
		{
			if (handcuffsIcon)
			{
				Destroy(handcuffsIcon.gameObject);
				handcuffsIcon = null;
			}
		}
	}

	public void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state)
	{
		// Does nothing if the icon was never created or has already been removed.
		if (handcuffsIcon)
		{
			handcuffsIcon.SetState(state);
		}
	}
}
