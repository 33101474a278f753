/*
 * Runs a graffiti tagger as a state machine. Init places it near the player and enters FindWall.
 * It walks to a graffiti spawn away from the player and paints for a while, then either leaves
 * through its start spawn or flees with a chaser following while the player can arrest it.
 * StateKitLite calls the methods named after the current state with _Enter, _Tick and _Exit on
 * state changes and every frame. Navigation callbacks, repeating invokes and the arrest methods
 * move the tagger between states, and Done_Enter settles the event and removes the component.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Prime31.StateKitLite;
using Random = UnityEngine.Random;
using UnityEngine;

public class TaggerNPC : StateKitLite<TaggerNPCState>, IArrestable
{
    [HideInInspector] public bool isDetectable = false;
    public PolyNavAgent agent { get; private set; }
    public GameObject arrestableObject { get; set; }

    /// <summary>
    /// Beyond this distance a fleeing tagger turns once toward the player's side.
    /// </summary>
    private const float CHANGE_DIR_RANGE = 200f;
    private float minSpeed = 15;
    private float maxSpeed = 25;
    private float minDestinationDistToPlayer = 100f;
    private float runawayDistanceToPlayer = 175f;

    private float paintingTime = 30;
    private float leaveAreaAfterPaintChance = .5f;
    private float cooldown;

    /// <summary>
    /// Graffiti spawn names mapped to the daily flag set when painting starts there; unlisted walls
    /// set none.
    /// </summary>
    private Dictionary<string, string> places = new Dictionary<string, string>
    {
        {"603_graffiti", "m_tagger_603"},
        {"605_graffiti", "m_tagger_605"},
        {"609_graffiti", "m_tagger_609"},
        {"613_graffiti", "m_tagger_613"},
        {"matthias_graffiti", "m_tagger_matthias"},
        {"621_graffiti", "m_tagger_621"},
        {"diner_graffiti", "m_tagger_diner"},
        {"631_graffiti_1", "m_tagger_631_1"},
        {"631_graffiti_2", "m_tagger_631_2"}
    };

    private GameObject destinationSpawn;
    private Vector2 destinationPos;
    private People.ActorDefinition actorDef;
    private bool isDetained;
    private Car policeCar;
    private Story.Event attachedEvent;

    private BehaviorTree tree;
    private Dictionary<string, ExternalBehaviorTree> trees;

    private BoxCollider2D collider2d;

    private GameObject destination;
    private GameObject chaser;
    private Vector3 startPos;

    const float ACTOR_SPEED_MOD = 1.5f;
    private GameObject spawn;
    private float maxActorSpeed;
    private PassingNPC chaserPassingNPC;

    private short fleeDir;
    private bool isDirChanged;

    protected override void Awake()
    {
        base.Awake();
        initialState = TaggerNPCState.None;
        agent = GetComponent<PolyNavAgent>();
        collider2d = GetComponent<BoxCollider2D>();
        agent.enabled = true;
    }

    /// <summary>
    /// Must run first, since Awake leaves the state at None. Fleeing speed is the actor speed times
    /// ACTOR_SPEED_MOD, so a speed of 20 gives 30. The spawn chosen here, within 100 of the player,
    /// is also where Leave heads back to.
    /// </summary>
    public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef)
    {
        maxActorSpeed = 0;
		maxActorSpeed = actorDef.speed * ACTOR_SPEED_MOD;
        destination = null;

        spawn = SpawnPointsPool.GetRandomSpawnAroundPosition(Game.Instance.PC.transform.position, 0, 100).gameObject;
        startPos = spawn.transform.position;
        transform.position = startPos;

        tree = GetComponent<BehaviorTree>();
        trees = Game.Instance.trees.trees;

        arrestableObject = gameObject;
        this.actorDef = actorDef;
        this.attachedEvent = attachedEvent;
        currentState = TaggerNPCState.FindWall;
    }

    public void ChangeState(TaggerNPCState state)
    {
        currentState = state;
    }

    #region FIND_WALL_STATE

    /// <summary>
    /// Reaching the wall starts painting and reveals one more drawing on it; a failed path leaves
    /// the state at FindWall and nothing retries.
    /// </summary>
    public void FindWallCallback(bool isReached)
    {
        if (isReached)
        {
            currentState = TaggerNPCState.Paint;

            if (destinationSpawn.transform.childCount > 0)
            {
                DrawPainting(destinationSpawn.transform);
            }
        }
    }

    /// <summary>
    /// Enables the disabled child renderer with the highest index and lifts it above every child's
    /// sorting order, disabled ones included. Children with orders 0, 2 and 1, the last disabled,
    /// give that one order 3. Nothing changes when no renderer is disabled.
    /// </summary>
    private void DrawPainting(Transform spawn)
    {
        var maxSortingOrder = -1;
        int disabledChildIndex = -1;

        for (var i = 0; i < spawn.childCount; i++)
        {
            var child = spawn.GetChild(i);
            var childRenderer = child.GetComponent<SpriteRenderer>();
            if (childRenderer)
            {
                if (maxSortingOrder < childRenderer.sortingOrder)
                {
                    maxSortingOrder = childRenderer.sortingOrder;
                }

                if (!childRenderer.enabled)
                {
                    disabledChildIndex = i;
                }
            }
        }

        if (disabledChildIndex == -1) {
            return;
        }

        spawn.GetChild(disabledChildIndex).GetComponent<SpriteRenderer>().enabled = true;
        spawn.GetChild(disabledChildIndex).GetComponent<SpriteRenderer>().sortingOrder = maxSortingOrder + 1;
    }

    /// <summary>
    /// Redraws until a spawn lies at least minDestinationDistToPlayer (100) from the player; after
    /// about 200 retries the last draw is used even if it is closer.
    /// </summary>
    private GameObject DrawDestinationPoint()
    {
        var destinationSpawn = SpawnPointsPool.GetGraffitiSpawn().gameObject;
        var limit = 200;

        while (Vector2.Distance(Game.Instance.PC.transform.position, destinationSpawn.transform.position) < minDestinationDistToPlayer)
        {
            destinationSpawn = SpawnPointsPool.GetGraffitiSpawn().gameObject;

            if (limit > 0)
            {
                limit--;
            }
            else
            {
                break;
            }
        }

        return destinationSpawn;
    }

    /// <summary>
    /// Walks at a random speed from 15 to 25 and stays undetectable on the way, so CanBeArrested is
    /// false.
    /// </summary>
    private void FindWall_Enter()
    {
        destinationSpawn = DrawDestinationPoint();
        destinationPos = destinationSpawn.transform.position;
        agent.maxSpeed = UnityEngine.Random.Range(minSpeed, maxSpeed);
		if (!agent.SetDestination(destinationPos, FindWallCallback))
        {
            Debug.LogWarning("[TaggerNPC] Destination is invalid");
        }
        isDetectable = false;
        Debug.Log("[Graffiti NPC] Approaching wall: " + destinationSpawn.name);
    }
    #endregion

    #region PAINT_STATE

    /// <summary>
    /// Painting lasts paintingTime (30) seconds. LookForPoliceman runs every second until
    /// Paint_Exit cancels it, and the tagger becomes detectable with its collider enabled.
    /// </summary>
    private void Paint_Enter()
    {
        Debug.Log("[Graffiti NPC] Paint Enter");

        cooldown = paintingTime;
        GetComponent<AutoAnimate>().enabled = false;
        GetComponent<Animator>().Play("Paint");
        InvokeRepeating("LookForPoliceman", 0f, 1f);

        if (places.ContainsKey(destinationSpawn.name))
        {
            Globals.SetDailyFlag(places[destinationSpawn.name]);
        }

        isDetectable = true;
        collider2d.enabled = true;
    }

    /// <summary>
    /// A random value above leaveAreaAfterPaintChance leaves quietly, otherwise the tagger flees;
    /// at 0.5 both are equally likely.
    /// </summary>
    private void Paint_Tick()
    {
        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;
        }
        else
        {
            currentState = UnityEngine.Random.value > leaveAreaAfterPaintChance ? TaggerNPCState.Leave : TaggerNPCState.Flee;
        }
    }
    #endregion

    #region LEAVE_STATE
    /// <summary>
    /// Goes back to the Init spawn 10% faster than it came, so 20 becomes 22, and AreaLeft ends the
    /// event there.
    /// </summary>
    private void Leave_Enter()
    {
        agent.enabled = true;
        agent.maxSpeed = agent.maxSpeed * 1.1f;
        agent.SetDestination(spawn.transform.position, AreaLeft);
    }

    /// <summary>
    /// Runs on leaving Paint for any state, restoring the walk animation and stopping the police
    /// check.
    /// </summary>
    private void Paint_Exit()
    {
        GetComponent<AutoAnimate>().enabled = true;
        CancelInvoke("LookForPoliceman");
    }

    /// <summary>
    /// Registers the tagger as arrestable and shows a red handcuffs icon. The direction check runs
    /// at once and then every second; its first call sets destination, which StartChaser, invoked a
    /// second later, hands to the chaser.
    /// </summary>
    private void Flee_Enter()
    {
        agent.maxSpeed = maxActorSpeed;
        InvokeRepeating("TryChangeFleeDirection", 0, 1);
        isDetectable = true;

        ArrestableSpawned();
        SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);

        Invoke("StartChaser", 1);
    }

    private void Flee_Tick()
    {
        NotifyPublic();
    }

    /// <summary>
    /// Spawns the chaser within 50 of the tagger as a passer-by heading for the tagger's current
    /// destination at the chaser's own speed.
    /// </summary>
    private void StartChaser()
    {
        var def = Game.Instance.people.GetActor("m_chaser");
        chaser = Game.Instance.people.GetPerson(def);
        chaser.transform.position = SpawnPointsPool.GetRandomSpawnAroundPosition(this.transform.position, 0, 50).position;
		chaserPassingNPC = Game.Instance.crowdGenerator.GeneratePasserby (chaser, chaser.transform, destination.transform);
        chaserPassingNPC.agent.maxSpeed = def.speed;
    }

    /// <summary>
    /// Sends a running chaser back to the tagger's start position and clears the reference, which
    /// stops NotifyPublic's chatter.
    /// </summary>
    private void ChaserBackToShop()
    {
        CancelInvoke("TryChangeFleeDirection");

        if (chaser == null)
        {
            // No chaser has started yet: the pending one is not started at all.
            CancelInvoke("StartChaser");
            return;
        }

        chaserPassingNPC.ChangeDestination(startPos, ACTOR_SPEED_MOD, false);

        chaser = null;
    }

    /// <summary>
    /// With despawn points on the event, one is picked once and kept, and the chaser is aimed
    /// there. Otherwise the chaser is re-aimed at the tagger on each call. Within CHANGE_DIR_RANGE
    /// the tagger takes the "right" spawn when it is right of the player and "left" otherwise;
    /// beyond it, it turns toward the player's side once. Example: tagger at x=500, player at
    /// x=100, distance over 200 and fleeDir 1 give SetFleeDirection(-1). fleeDir starts at 0, so
    /// the first check always picks a side.
    /// </summary>
    public void TryChangeFleeDirection()
    {
        if (attachedEvent.despawns.Count > 0)
        {
            if (destination != null) {
                return;
            }
            destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
            agent.maxSpeed = maxActorSpeed;
            if (!agent.SetDestination(destination.transform.position, AreaLeft))
            {
                Debug.LogWarning("[TaggerNPC] Destination is invalid");
            }
            if (chaserPassingNPC)
            {
                chaserPassingNPC.ChangeDestination(destination.transform.position, 1f, true);
            }
        } else
        {
			if (chaserPassingNPC)
            {
                chaserPassingNPC.ChangeDestination(transform.position, 1f, true);
            }

            float distance = Game.Instance.PC.GetDistanceToPC(transform.position);
            if (distance > CHANGE_DIR_RANGE && !isDirChanged)
            {
                if (transform.position.x > Game.Instance.PC.transform.position.x)
                {
                    if (fleeDir == -1)
                    {
                        return;
                    }
                    SetFleeDirection(-1);
                    isDirChanged = true;
                }
                else
                {
                    if (fleeDir == 1)
                    {
                        return;
                    }
                    SetFleeDirection(1);
                    isDirChanged = true;
                }
                return;
            }
            if (distance <= CHANGE_DIR_RANGE)
            {
                if (transform.position.x > Game.Instance.PC.transform.position.x)
                {
                    if (fleeDir == 1)
                    {
                        return;
                    }
                    SetFleeDirection(1);
                }
                else
                {
                    if (fleeDir == -1)
                    {
                        return;
                    }
                    SetFleeDirection(-1);
                }
            }
        }
    }

    /// <summary>
    /// Re-targets the agent at once; arriving ends the event through AreaLeft.
    /// </summary>
    private void SetFleeDirection(int dir)
    {
        if (dir == -1)
        {
            destination = SpawnPointsPool.GetSpawn("left").gameObject;
            fleeDir = -1;
        }
        else
        {
            destination = SpawnPointsPool.GetSpawn("right").gameObject;
            fleeDir = 1;
        }
        agent.SetDestination(destination.transform.position, AreaLeft);
    }

    /// <summary>
    /// Runs every frame while fleeing; the chaser shouts at the tagger every 5 to 10 seconds while
    /// it exists and chat is allowed.
    /// </summary>
    private void NotifyPublic()
    {
        // cooldown still holds what Paint_Tick left, usually slightly negative: at or below zero
        // the chaser may speak; a positive one counts down to zero.
        if (cooldown <= 0)
        {
			if (chaser != null
                && Game.Instance.conversations.CanChat)
            {
                Game.Instance.conversations.Chat(chaser, "m_graffiti_a");
                cooldown = Random.Range(5f, 10f);
            }
        }
        else if (cooldown > 0)
        {
            cooldown = Mathf.Max(0, cooldown - Time.deltaTime);
        }
    }

    /// <summary>
    /// The arrival flag is not read, so the event ends whether or not the point was reached.
    /// </summary>
    private void AreaLeft(bool value)
    {
        currentState = TaggerNPCState.Done;
    }
    #endregion

    #region WAIT_STATE
    public void LeaveCallback(bool isReached)
    {
        if (isReached)
        {
            currentState = TaggerNPCState.Done;
        }
    }
    #endregion

    #region WAIT_FOR_POLICEMAN_STATE

    /// <summary>
    /// Entered after ArrestableDetained: the tagger stops, the chaser is called off and the
    /// handcuffs icon is removed.
    /// </summary>
    private void WaitForPoliceman_Enter()
    {
        agent.Stop();
        ChaserBackToShop();
        SetHandcuffsIcon(false);
    }
    #endregion

    #region GO_TO_POLICE_CAR_STATE
    /// <summary>
    /// Hands control to the prisoner_arrest_return tree and fills its path, driver and
    /// first-waypoint destination from the police car; policeCar must already be set by
    /// GoToPoliceCar.
    /// </summary>
    private void GoToPoliceCar_Enter()
    {
        agent.enabled = true;
        tree.enabled = true;

        tree.StartWhenEnabled = true;

        SWS.PathManager path = policeCar.arrestPrisonerPath;
        tree.ExternalBehavior = trees["prisoner_arrest_return"];

        ((SharedObject)tree.GetVariable("path")).Value = path;
        ((SharedGameObject)tree.GetVariable("driver")).Value = this.gameObject;
        ((SharedVector3)tree.GetVariable("destination")).Value = path.waypoints[0].position;
        tree.EnableBehavior();
    }

    private void GoToPoliceCar_Tick()
    {
        // Once the tree stops running, the event ends and the player is released to Idle.
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            currentState = TaggerNPCState.Done;
            Game.Instance.PC.ChangeState(PlayerState.Idle);
        }
    }
    #endregion

    #region DONE_STATE
    /// <summary>
    /// Penalties if the tagger got away, rewards if detained, and the done rewards either way; then
    /// it unregisters, disposes the person and destroys only this component.
    /// </summary>
    private void Done_Enter()
    {
        if (attachedEvent != null)
        {
            if (!isDetained)
            {
                Globals.Penalties(attachedEvent.penalties);
            }
            else
            {
                Globals.Rewards(attachedEvent.rewards);
            }

            Globals.Rewards(attachedEvent.done);
        }

        collider2d.enabled = false;
        ArrestableDespawned();

        People.DisposePerson(gameObject);

        Destroy(this);
    }
    #endregion

    /// <summary>
    /// Acts only with the player within runawayDistanceToPlayer (175). With no arrestable active
    /// the tagger flees and becomes one; otherwise it just leaves.
    /// </summary>
    private void LookForPoliceman()
    {
        if (Game.Instance.PC.GetDistanceToPC(transform.position) > runawayDistanceToPlayer)
        {
            return;
        }

        if (Game.Instance.storyManager.activeArrestableList.Count == 0)
        {
            currentState = TaggerNPCState.Flee;
        }
        else
        {
            currentState = TaggerNPCState.Leave;
        }
    }

    public void ArrestableSpawned()
    {
        Game.Instance.storyManager.AddActiveArrestable(gameObject);
        SetHandcuffsIcon(true);
    }

    public void ArrestableDespawned()
    {
        Game.Instance.storyManager.RemoveActiveArrestable(gameObject);
        SetHandcuffsIcon(false);
    }

    /// <summary>
    /// True only while painting or fleeing, when isDetectable is set, and while the component is
    /// active.
    /// </summary>
    public bool CanBeArrested()
    {
        return isActiveAndEnabled && isDetectable;
    }

    public void FleeFaster()
    {
        Game.Instance.conversations.Say(Strings.GetCodeString("M_PERP_FLED"), false);
    }

    public void ArrestableDetained()
    {
        isDetained = true;
        currentState = TaggerNPCState.WaitForPoliceman;
    }

    public void GoToPoliceCar(Car policeCar)
    {
        this.policeCar = policeCar;
        currentState = TaggerNPCState.GoToPoliceCar;
    }

    private HandcuffsIcon handcuffsIcon;

    /// <summary>
    /// Creates the icon once, parented at the tagger's origin and hidden until
    /// SetHandcuffsIconState shows it; disabling destroys it, and SetHandcuffsIconState does
    /// nothing without one.
    /// </summary>
    public void SetHandcuffsIcon(bool enabled)
    {
        if (enabled)
        {
            if (!handcuffsIcon)
            {
                var o = (GameObject)Instantiate(Resources.Load("Gameplay/HandcuffsIcon"));
                handcuffsIcon = o.GetComponent<HandcuffsIcon>();
                handcuffsIcon.transform.SetParent(transform);
                handcuffsIcon.transform.localScale = Vector2.one;
                handcuffsIcon.transform.localPosition = Vector2.zero;
                handcuffsIcon.SetState(HandcuffsIcon.HandcuffsType.Hidden);
            }

            return;
        }

        if (handcuffsIcon)
        {
            Destroy(handcuffsIcon.gameObject);
            handcuffsIcon = null;
        }
    }

    public void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state)
    {
        if (handcuffsIcon)
        {
            handcuffsIcon.SetState(state);
        }
    }
}
