/*
 * Drives a car-radio thief through one encounter as a state machine. It spawns at a random point,
 * walks to the passenger side of the nearest parked car and loiters there as the Attack state
 * until a timer runs out, the car is disturbed or the player's car comes close. Then it either
 * walks back to its spawn or flees, which registers it as arrestable and sends the car's driver
 * after it. Flee, leave and a finished police-car walk all end in Done, which applies penalties or
 * rewards, unregisters the thief and destroys this component.
 */
using UnityEngine;

using System.Collections.Generic;

using Prime31.StateKitLite;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using SWS;

public enum RadioThiefNPCStates {
    Initialized,
    Appear,
    Attack,
    Leave,
    Flee,
    WaitForPoliceman,
    GoToPoliceCar,
    Done
}

public class RadioThiefNPC : StateKitLite<RadioThiefNPCStates>, IArrestable {
    
    /// <summary>
    /// Distance to the player's car at or below which Attack_Tick stops the attack and picks Flee
    /// or Leave.
    /// </summary>
    private const float FLEE_DISTANCE_MIN = 150.0f;
    /// <summary>
    /// Distance from the player's car that splits the two flee branches in TryChangeFleeDirection
    /// when the event has no despawns.
    /// </summary>
    private const float CHANGE_DIR_RANGE = 200.0f;
    
    private Story.Event attachedEvent = null;

    private GameObject destination = null;
    private GameObject chaser = null;
    private ParkingSlot parkedCarSlot = null;
    /// <summary>
    /// Zero means the chaser may shout now; a positive value is seconds left until the next shout
    /// in NotifyPublic.
    /// </summary>
    private float cooldown = 0.0f;

    private BoxCollider2D collider2d = null;

    private Car policeCar = null;

    private BehaviorTree tree = null;
    private Dictionary<string, ExternalBehaviorTree> trees = null;

    private People.ActorDefinition actorDef = null;
    private bool isDetained = false;

    private GameObject spawn = null;

    /// <summary>
    /// Flee speed, set in Init; Flee_Enter and the despawn branch of TryChangeFleeDirection apply
    /// it.
    /// </summary>
    private float maxActorSpeed = 0.0f;

    private const float ACTOR_SPEED_MOD = 1.5f;

    private PassingNPC chaserPassingNPC = null;

    /// <summary>
    /// Side of the current flee target: 0 before any is picked, -1 for the "left" spawn, 1 for the
    /// "right" spawn.
    /// </summary>
    private short fleeDir = 0;
    /// <summary>
    /// Set once the far-range branch has picked a side, so it picks a side at most once per flee.
    /// </summary>
    private bool isDirChanged = false;

    private HandcuffsIcon handcuffsIcon = null;

    public PolyNavAgent agent { get; private set; }
    public float attackDuration { get; private set; }
    public bool isRun {get; set;}
    
    public GameObject arrestableObject { get; set; }
    public int thiefNum { get; set; }

    protected override void Awake ()
    {
        base.Awake();
        initialState = RadioThiefNPCStates.Initialized;
    }

    public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef)
    {
        maxActorSpeed = 0.0f;
        // Fleeing is 1.5 times the actor's walking speed, e.g. a speed of 2 gives 3.
        maxActorSpeed = actorDef.speed * ACTOR_SPEED_MOD;

        destination = null;

        tree = GetComponent<BehaviorTree>();

        trees = Game.Instance.trees.trees;

        arrestableObject = gameObject;

        agent = GetComponent<PolyNavAgent>();
        collider2d = GetComponent<BoxCollider2D>();

        agent.enabled = true;

        isRun = false;

        this.actorDef = actorDef;
        this.attachedEvent = attachedEvent;

        // Assigned last, so Appear_Enter runs only after the agent, collider and actor definition
        // are in place.
        currentState = RadioThiefNPCStates.Appear;
    }

    private void Appear_Enter()
    {
        // The spawn object is kept because Leave_Enter walks back to it.
        spawn = SpawnPointsPool.GetRandomSpawn().gameObject;
        transform.position = spawn.transform.position;

        StartCoroutine(CarManager.Instance.GetNearestSlotWithParkedCar(transform.position, GetNearestSlotWithParkedCarCallback));
    }

    private void GetNearestSlotWithParkedCarCallback(ParkingSlot slot)
    {
        parkedCarSlot = slot;

        // The thief walks to the car's first passenger spawn, which is where it stands during the
        // attack.
        destination = parkedCarSlot.parkedCar.passengerSpawns[0];

        agent.maxSpeed = actorDef.speed;

        if (agent.SetDestination(destination.transform.position, DestinationReached) == false) {
            Debug.LogWarning("[RadioThiefNPC] Destination is invalid");
        }
    }

    /// <summary>
    /// The flag is ignored, so Attack starts even if the agent reports the target as not reached.
    /// </summary>
    private void DestinationReached(bool isReached)
    {
        currentState = RadioThiefNPCStates.Attack;
    }

    private void Attack_Enter()
    {
        // Seconds of attack time, drawn from 60 to 90; Attack_Tick counts it down only while the
        // player's car is farther than FLEE_DISTANCE_MIN.
        attackDuration = Random.Range(60.0f, 90.0f);

        collider2d.enabled = true;

        Globals.SetGlobalVariable("carthief", parkedCarSlot.number);
        Globals.SetDailyFlag("m_radiothief");
    }

    private void Attack_Tick()
    {
        // Resetting the parking timer on each tick keeps the targeted car parked while it is being
        // robbed.
        if (parkedCarSlot.trafficCar != null) {
            parkedCarSlot.trafficCar.TryResetParkingTimer();
        }

        if (parkedCarSlot.isTowCarComing) {
            currentState = RadioThiefNPCStates.Leave;
        }

        if (parkedCarSlot.parkedCar.isTowed) {
            currentState = RadioThiefNPCStates.Leave;
        }

        if (Game.Instance.PC.SlotInUse(parkedCarSlot)) {
            currentState = RadioThiefNPCStates.Leave;
        }

        if (parkedCarSlot.trafficCar == null || parkedCarSlot.trafficCar.CurrentState != TrafficCarState.Parked) {
            currentState = RadioThiefNPCStates.Leave;
        }

        // With no other arrestable active the thief flees, otherwise it just leaves; this check
        // runs after the car checks above and can assign a state in the same tick.
        if (Game.Instance.PC.GetDistanceToPC(transform.position) <= FLEE_DISTANCE_MIN) {
            if (Game.Instance.storyManager.activeArrestableList.Count == 0) {
                currentState = RadioThiefNPCStates.Flee;
            } else {
                currentState = RadioThiefNPCStates.Leave;
            }
        } else {
            if (attackDuration > 0.0f) {
                attackDuration -= Time.deltaTime;
            } else {
                currentState = RadioThiefNPCStates.Leave;
            }
        }
    }

    private void Leave_Enter()
    {
        agent.enabled = true;
        // Walks back 10% faster than the speed it arrived with.
        agent.maxSpeed = agent.maxSpeed * 1.1f;

        agent.SetDestination(spawn.transform.position, AreaLeft);
    }

    private void Flee_Enter()
    {
        agent.enabled = true;
        agent.maxSpeed = maxActorSpeed;
        destination = null;

        // The repeating call starts at once, so a flee target is normally set before StartChaser
        // reads destination one second later.
        InvokeRepeating("TryChangeFleeDirection", 0.0f, 1.0f);
        Invoke("StartChaser", 1.0f);

        // Must come before SetHandcuffsIconState, because ArrestableSpawned creates the icon and
        // the state call does nothing without one.
        ArrestableSpawned();

        SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);
    }

    private void Flee_Tick()
    {
        NotifyPublic();
    }

    /// <summary>
    /// Turns the targeted car's driver into a walking passerby heading for the thief's flee target;
    /// the "m_chaser" actor definition only supplies the chaser's speed.
    /// </summary>
    private void StartChaser()
    {
        People.ActorDefinition driver = Game.Instance.people.GetActor("m_chaser");

        chaser = parkedCarSlot.driver.gameObject;
        chaser.GetComponent<DriverNPC>().enabled = false;
        chaser.GetComponent<SpriteRenderer>().enabled = true;

        chaserPassingNPC = Game.Instance.crowdGenerator.GeneratePasserby(chaser, chaser.transform, destination.transform);
        chaserPassingNPC.agent.maxSpeed = driver.speed;
    }

    public void TryChangeFleeDirection()
    {
        // With event despawns, a despawn is picked only once, while destination is null (Flee_Enter
        // clears the car's passenger spawn from Appear).
        if (attachedEvent.despawns.Count > 0) {
            if (destination != null) {
                return;
            }

            destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
        
            agent.maxSpeed = maxActorSpeed;

            if (agent.SetDestination(destination.transform.position, AreaLeft) == false) {
                Debug.LogWarning("[RadioThiefNPC] Destination is invalid");
            }

            if (chaserPassingNPC) {
                chaserPassingNPC.ChangeDestination(destination.transform.position, 1.0f, true);
            }
        } else {
            // Without despawns the chaser is pointed at the thief's current position on every
            // call, once a second.
            if (chaserPassingNPC) {
                chaserPassingNPC.ChangeDestination(transform.position, 1.0f, true);
            }
            
            float distance = Game.Instance.PC.GetDistanceToPC(transform.position);

            // Far away, the first time only, the thief heads for the spawn on the player's side,
            // e.g. thief x 900, player x 600, distance 300 gives "left"; if it already heads there
            // it returns before isDirChanged is set.
            if (distance > CHANGE_DIR_RANGE && isDirChanged == false) {
                if (transform.position.x > Game.Instance.PC.transform.position.x) {
                    if (fleeDir == -1) {
                        return;
                    }

                    SetFleeDirection(-1);
                    isDirChanged = true;
                } else {
                    if (fleeDir == 1) {
                        return;
                    }

                    SetFleeDirection(1);
                    isDirChanged = true;
                }

            } else if (distance <= CHANGE_DIR_RANGE) {
                if (transform.position.x > Game.Instance.PC.transform.position.x) {
                    if (fleeDir == 1) {
                        return;
                    }

                    SetFleeDirection(1);
                } else {
                    if (fleeDir == -1) {
                        return;
                    }

                    SetFleeDirection(-1);
                }
            }
        }
    }

    /// <summary>
    /// Any value other than -1 selects the "right" spawn; reaching either spawn ends the flee
    /// through AreaLeft.
    /// </summary>
    private void SetFleeDirection(int dir)
    {
        if (dir == -1) {
            destination = SpawnPointsPool.GetSpawn("left").gameObject;
            fleeDir = -1;
        } else {
            destination = SpawnPointsPool.GetSpawn("right").gameObject;
            fleeDir = 1;
        }

        agent.SetDestination(destination.transform.position, AreaLeft);
    }

    private void ChaserBackToCar()
    {
        // Stops the flee-direction updates even when there is no chaser to send back; if no chaser
        // has started yet, the pending StartChaser call is cancelled too.
        CancelInvoke("TryChangeFleeDirection");
        
        if (chaser == null) {
            CancelInvoke("StartChaser");
            return;
        }
        
        chaser.GetComponent<PolyNavAgent>().Stop();
        chaser.GetComponent<DriverNPC>().enabled = true;

        if (parkedCarSlot.trafficCar != null) {
            parkedCarSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        }
        
        chaser = null;
    }

    private void NotifyPublic()
    {
        // Called once per Flee tick; after a shout the cooldown counts down to exactly zero,
        // clamped by Mathf.Max, before the chaser may shout again.
        if (cooldown == 0.0f) {
            if (chaser != null && Game.Instance.conversations.CanChat == true) {
                Game.Instance.conversations.Chat(chaser, "m_radio_thief_a");
                cooldown = Random.Range(5.0f, 10.0f);
            }
        } else if (cooldown > 0.0f) {
            cooldown = Mathf.Max(0.0f, cooldown - Time.deltaTime);
        }
    }

    private void WaitForPoliceman_Enter()
    {
        // Stops the flee updates and returns the chaser before the thief's own agent is halted.
        ChaserBackToCar();

        agent.Stop();

        // The icon is destroyed here, so the ArrestableDespawned call in Done_Enter finds no icon
        // to remove.
        SetHandcuffsIcon(false);
    }

    private void GoToPoliceCar_Enter()
    {
        agent.enabled = true;
        tree.enabled = true;

        tree.StartWhenEnabled = true;

        PathManager path = policeCar.arrestPrisonerPath;

        // The prisoner tree walks the thief along the police car's arrest path, starting from its
        // first waypoint.
        tree.ExternalBehavior = trees["prisoner_arrest_return"];

        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        tree.GetVariable("destination").SetValue(path.waypoints[0].position);

        tree.EnableBehavior();
    }

    private void GoToPoliceCar_Tick()
    {
        // Any status other than Running, success or failure, ends the walk and returns the player
        // to Idle.
        if (tree.ExecutionStatus != TaskStatus.Running) {
            currentState = RadioThiefNPCStates.Done;
            Game.Instance.PC.ChangeState(PlayerState.Idle);
        }
    }

    private void AreaLeft(bool value)
    {
        currentState = RadioThiefNPCStates.Done;
    }

    private void Done_Enter()
    {
        // A thief that was never detained counts as missed and applies the event's penalties; a
        // detained one applies its rewards.
        if (isDetained == false) {
            Globals.ThievesMissed += 1;

            if (attachedEvent != null) {
                Globals.Penalties(attachedEvent.penalties);
            }
        } else {
            if (attachedEvent != null) {
                Globals.Rewards(attachedEvent.rewards);
            }
        }

        // The event's done rewards are applied whatever the outcome.
        Globals.Rewards(attachedEvent.done);

        collider2d.enabled = false;

        ArrestableDespawned();

        People.DisposePerson(gameObject);

        // Also stops any still-repeating flee update and pending StartChaser before the component
        // is destroyed.
        ChaserBackToCar();

        parkedCarSlot.parkedCar.isThiefTarget = false;

        chaser = null;

        Destroy(this);
    }

    public void ArrestableSpawned()
    {
        Game.Instance.storyManager.AddActiveArrestable(gameObject);
        SetHandcuffsIcon(true);

        Globals.ThievesSpawned += 1;
    }

    public void ArrestableDespawned()
    {
        Game.Instance.storyManager.RemoveActiveArrestable(gameObject);
        SetHandcuffsIcon(false);
    }

    /// <summary>
    /// True only while the object is active in the hierarchy and this component is enabled.
    /// </summary>
    public bool CanBeArrested()
    {
        if (gameObject.activeInHierarchy == true && isActiveAndEnabled == true) {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Only shows the "perp fled" message; the thief's speed and state are not changed.
    /// </summary>
    public void FleeFaster()
    {
        Game.Instance.conversations.Say(Strings.GetCodeString("M_PERP_FLED"), false);
    }

    public void ArrestableDetained()
    {
        // isDetained is set before the state change so that Done_Enter later applies rewards
        // instead of penalties.
        isDetained = true;
        currentState = RadioThiefNPCStates.WaitForPoliceman;
    }

    public void GoToPoliceCar(Car policeCar)
    {
        // Stored first because GoToPoliceCar_Enter reads policeCar's arrest path.
        this.policeCar = policeCar;
        currentState = RadioThiefNPCStates.GoToPoliceCar;
    }

    public void SetHandcuffsIcon(bool enabled)
    {
        if (enabled == true) {
            if (!handcuffsIcon) {
                // The icon is created once, parented to the thief at its origin and hidden until
                // SetHandcuffsIconState shows it.
                GameObject resource = (GameObject)Instantiate(Resources.Load("Gameplay/HandcuffsIcon"));
                
                handcuffsIcon = resource.GetComponent<HandcuffsIcon>();
                handcuffsIcon.transform.SetParent(transform);
                handcuffsIcon.transform.localScale = Vector2.one;
                handcuffsIcon.transform.localPosition = Vector2.zero;
                handcuffsIcon.SetState(HandcuffsIcon.HandcuffsType.Hidden);
            }
        } else {
            if (handcuffsIcon) {
                Destroy(handcuffsIcon.gameObject);
                handcuffsIcon = null;
            }
        }
    }

    public void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state)
    {
        if (handcuffsIcon) {
            handcuffsIcon.SetState(state);
        }
    }
}
