using System;
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Prime31.StateKitLite;
using SWS;
using UnityEngine;
using Random = UnityEngine.Random;


/// <summary>
/// State machine for one shoplifting event: Initialized, then Appear picks a shop spawn, Attack
/// waits, Leave flees with a chaser, and Done settles rewards or penalties and removes this
/// component.
/// </summary>
public class ShoplifterNPC : StateKitLite<ShoplifterNPCState>, IArrestable {
    //Event data
    Story.Event attachedEvent;
    People.ActorDefinition actorDef;
    GameObject destination;
    GameObject chaser;
    float cooldown;
    public PolyNavAgent agent { get; private set; }
    public float attackDuration { get; private set; }

    //Arrestable properties
    //These are defined after the Arrestable task checks if the target impl. the IArrestable interface
    public bool isRun { get; set; }                           //Defines the target's animation to toggle between walk and run
    public GameObject arrestableObject { get; set; }         //The prisoner object that the script is attached to
    public int thiefNumber { get; set; }

    BoxCollider2D collider2d;
    Car policeCar;
    BehaviorTree tree;
    Dictionary<string, ExternalBehaviorTree> trees;
    bool isDetained;
    SpriteRenderer sRenderer;
    Vector3 startPos;

    string spawnName;
    float maxActorSpeed;
    const float ACTOR_SPEED_MOD = 1.5f;

    const float FLEE_DISTANCE_MIN = 50.0f;
    const float CHANGE_DIR_RANGE = 200.0f;

    Transform spawn;
    bool isNotified;
    PassingNPC chaserPassingNPC;
    bool isChaserActive;
    short fleeDir;
    bool isDirChanged;

    /// <summary>
    /// Sets up a shoplifter for a story event and moves it into Appear. Flee speed is the actor
    /// speed times ACTOR_SPEED_MOD, so an actor speed of 40 flees at 60.
    /// </summary>
    public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef) {
        maxActorSpeed = 0;
        maxActorSpeed = actorDef.speed * ACTOR_SPEED_MOD;
        chaserPassingNPC = null;
        tree = GetComponent<BehaviorTree>();
        trees = Game.Instance.trees.trees;
        arrestableObject = gameObject;
        agent = GetComponent<PolyNavAgent>();
        collider2d = GetComponent<BoxCollider2D>();
        sRenderer = GetComponent<SpriteRenderer>();

        agent.enabled = true;
        isRun = false;
        this.actorDef = actorDef;
        this.attachedEvent = attachedEvent;
        currentState = ShoplifterNPCState.Appear;
    }

    /// <summary>
    /// Setup without an event. It does not enter Appear, and the collider stays off until Leave
    /// turns it on.
    /// </summary>
    public void Init() {
        destination = null;
        tree = GetComponent<BehaviorTree>();
        trees = Game.Instance.trees.trees;
        arrestableObject = gameObject;
        agent = GetComponent<PolyNavAgent>();
        collider2d = GetComponent<BoxCollider2D>();
        collider2d.enabled = false;
        sRenderer = GetComponent<SpriteRenderer>();

        agent.enabled = true;
        isRun = false;
        isDirChanged = false;
    }

    protected override void Awake() {
        base.Awake();
        initialState = ShoplifterNPCState.Initialized;
    }

    void Appear_Enter() {
        // Named spawns in the event win; otherwise a shop within 150 units of the player is used.
        if(attachedEvent.spawns.Count > 0) {
            spawnName = Globals.RandomElement(attachedEvent.spawns); //With pool manager we can't index, so we must choose this way
            spawn = SpawnPointsPool.GetSpawn(spawnName);
        } else {
            spawn = SpawnPointsPool.GetRandomShopAroundPosition(Game.Instance.PC.transform.position, 0f, 150f);
            spawnName = spawn ? spawn.name : null;
        }

        // With no usable shop the machine goes to None, and no chaser or arrestable is created.
        if(spawn != null) {
            transform.position = spawn.position;
            currentState = ShoplifterNPCState.Attack;
        } else {
            currentState = ShoplifterNPCState.None;
        }
    }

    void Attack_Enter() {
        attackDuration = Random.Range(0, 1.0f);
    }

    void Attack_Tick() {
        // The timer keeps counting below zero while the player is within FLEE_DISTANCE_MIN, so the
        // flight never starts right next to the player.
        if(attackDuration > 0 || Game.Instance.PC.GetDistanceToPC(transform.position) < FLEE_DISTANCE_MIN) //force to keep waiting if too close to player
            attackDuration -= Time.deltaTime;
        else
            StartCoroutine(NotifyPC());
    }

    /// <summary>
    /// Leave is entered once, from NotifyPC, about 3 seconds after the radio call.
    /// </summary>
    void Leave_Enter() {
        transform.position = spawn.position;
        startPos = transform.position;
        sRenderer.enabled = false;
        collider2d.enabled = true;
        agent.enabled = true;
        agent.maxSpeed  = maxActorSpeed;
        
        // Re-checks the flee direction once a second until ChaserBackToShop cancels it.
        InvokeRepeating("TryChangeFleeDirection", 0, 1);
        sRenderer.enabled = true;
        ArrestableSpawned();

        // The chaser appears a second after the thief; until then isChaserActive is false, so
        // NotifyPublic stays silent.
        Invoke("StartChaser", 1.0f);
        isChaserActive = false;
    }

    /// <summary>
    /// Attack_Tick starts this every frame after the wait, so isNotified makes sure only one radio
    /// call and one Leave transition happen.
    /// </summary>
    IEnumerator NotifyPC() {
        if(isNotified)
            yield break;
        if(Game.Instance.PC.CanTalk) {
            Game.Instance.conversations.RadioCall(string.Format("m_shoplifter_{0}", spawnName));
        }
        isNotified = true;

        yield return new WaitForSeconds(3.0f);
        currentState = ShoplifterNPCState.Leave;
    }

    void Leave_Tick() {
        NotifyPublic();
    }

    void StartChaser() {
        var def = Game.Instance.people.GetActor("m_chaser");
        chaser = Game.Instance.people.GetPerson(def);
            
        //Put him to a starting position
        chaser.transform.position = startPos;
        // destination must already be set here. TryChangeFleeDirection runs at once from
        // Leave_Enter, a second before this.
        chaserPassingNPC = Game.Instance.crowdGenerator.GeneratePasserby( chaser, chaser.transform, destination.transform );
        chaserPassingNPC.agent.maxSpeed = actorDef.speed;
        isChaserActive = true;
    }

    /// <summary>
    /// With despawns in the event the destination is chosen once and kept. Otherwise the thief runs
    /// away from the player while within CHANGE_DIR_RANGE. Past that range it keeps running away
    /// from the player's side, and isDirChanged is set once it had to turn there.
    /// </summary>
    public void TryChangeFleeDirection() {
        //Fleeing
        //There is a specified destination
        if (attachedEvent.despawns.Count > 0) { 
            // Has destination been set?
            if (destination != null)
                return;

            //Set destination
            destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;

            agent.maxSpeed = maxActorSpeed;
            if(!agent.SetDestination(destination.transform.position, AreaLeft)) {
                Debug.LogWarning("[ShoplifterNPC] Destination is invalid");
            }
            if(chaserPassingNPC)
                chaserPassingNPC.ChangeDestination(destination.transform.position, 1.0f, true);
        } 
        // Shoplifter chooses the direction to flee. Direction can be changed until the shoplifter reaches the specified distance,
        // then the direction will be fixed.
        else {
            // With no fixed exit the chaser follows the thief's current position.
            if(chaserPassingNPC)
                chaserPassingNPC.ChangeDestination(transform.position, 1.0f, true);
            float dist = Game.Instance.PC.GetDistanceToPC(transform.position);
            // Once past the range, a thief to the left of the player keeps the left exit, away
            // from the player.
            if(dist > CHANGE_DIR_RANGE && !isDirChanged) {
                if(transform.position.x < Game.Instance.PC.transform.position.x) {
                    if(fleeDir == -1)
                        return;
                    SetFleeDirection(-1);
                    isDirChanged = true;
                } else {
                    if(fleeDir == 1)
                        return;
                    SetFleeDirection(1);
                    isDirChanged = true;
                }
                return;
            }

            // Within the range, a thief to the right of the player flees to the right exit, away
            // from the player.
            if (dist <= CHANGE_DIR_RANGE) {
                if (transform.position.x > Game.Instance.PC.transform.position.x) {
                    if (fleeDir == 1)
                        return;
                    SetFleeDirection(1);
                } else {
                    if (fleeDir == -1)
                        return;
                    SetFleeDirection(-1);
                }
            }
        }
    }

    void SetFleeDirection(int dir) {
        if(dir == -1) {
            destination = SpawnPointsPool.GetSpawn("left").gameObject;
            fleeDir = -1;
        } else {
            destination = SpawnPointsPool.GetSpawn("right").gameObject;
            fleeDir = 1;
        }
        agent.SetDestination(destination.transform.position, AreaLeft);
    }

    /// <summary>
    /// Stops the flee updates and sends the chaser back to the shop. Done and WaitForPoliceman both
    /// call this, and clearing chaser makes the second call return early.
    /// </summary>
    void ChaserBackToShop() {
        CancelInvoke("TryChangeFleeDirection");
        if(chaser == null)
            return;
        
        //Put him to a starting position
        chaserPassingNPC.ChangeDestination(startPos, ACTOR_SPEED_MOD, false);
        chaser = null;
        isChaserActive = false;
    }

    //Chaser notifies the public about the criminal
    void NotifyPublic() {
        // A cooldown of exactly 0 means the chaser may shout. A shout sets it to 3 to 6 seconds,
        // and it counts down with Mathf.Max, so it lands on 0 again.
        if(cooldown == 0) {
            //Chaser must exist
            if(chaser != null && isChaserActive) {
                // Random.Range with ints excludes the upper bound, so the phrase suffix is 1 to 4.
                var phraseId = string.Format("m_thief{0}_{1}", thiefNumber, Random.Range(1, 5));
                //Check if chaser can talk
                if(Game.Instance.conversations.CanChat) {
                    Game.Instance.conversations.Chat(chaser, phraseId);
                    cooldown = Random.Range(3.0f, 6.0f); //Randomize the cooldown
                }
            }
        } else if(cooldown > 0) {
            cooldown = Mathf.Max(0, cooldown - Time.deltaTime);
        }
    }

    void WaitForPoliceman_Enter() {
        SetHandcuffsIcon(false);
        ChaserBackToShop();

        //Default
        agent.Stop();
    }

    /// <summary>
    /// Hands the prisoner to the "prisoner_arrest_return" behaviour tree, starting at the first
    /// waypoint of the car's arrest path.
    /// </summary>
    void GoToPoliceCar_Enter() {
        agent.enabled = true;
        tree.enabled = true;
        tree.StartWhenEnabled = true;

        var policeCarPath = policeCar.arrestPrisonerPath;
        tree.ExternalBehavior = trees["prisoner_arrest_return"];
        tree.GetVariable("path").SetValue(policeCarPath);
        tree.GetVariable("driver").SetValue(gameObject);
        ((SharedVector3)tree.GetVariable("destination")).Value = policeCarPath.waypoints[0].position;
        tree.EnableBehavior();
    }

    void GoToPoliceCar_Tick() {
        //Once he has reached the police, set the state as done
        if(tree.ExecutionStatus != TaskStatus.Running) {
            currentState = ShoplifterNPCState.Done;
            Game.Instance.PC.ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// PolyNav's arrival callback. The event ends whether or not the exit was reached.
    /// </summary>
    void AreaLeft(bool value) {
        currentState = ShoplifterNPCState.Done;
    }

    /// <summary>
    /// An escaped thief counts as missed and gets penalties; a detained one gets rewards. The
    /// "done" set of rewards is applied in both cases.
    /// </summary>
    void Done_Enter() {
        if(attachedEvent != null) {
            if(!isDetained) {
                Globals.ThievesMissed++;
                Globals.Penalties(attachedEvent.penalties);
            } else {
                Globals.Rewards(attachedEvent.rewards);
            }
            Globals.Rewards(attachedEvent.done);
        }

        ChaserBackToShop();

        collider2d.enabled = false;
        ArrestableDespawned();

        //Despawn person from crowd
        People.DisposePerson(gameObject);
        chaser = null; //It's already despawned by Despawn()

        //Remove this script so you cant arrest the dead body anymore
        Destroy(this);
    }

    public void ArrestableSpawned() {
        Game.Instance.storyManager.AddActiveArrestable(gameObject);
        SetHandcuffsIcon(true);
        SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);
        Globals.ThievesSpawned++;
    }

    public void ArrestableDespawned() {
        Game.Instance.storyManager.RemoveActiveArrestable(gameObject);
        SetHandcuffsIcon(false);
    }

    public bool CanBeArrested() {
        // A detained thief cannot be arrested again.
        if(gameObject.activeInHierarchy && isActiveAndEnabled && !isDetained) {
            return true;
        }
        return false;
    }

    public void FleeFaster() {
        Game.Instance.conversations.Say(Strings.GetCodeString("M_PERP_FLED"), false);
    }

    public void ArrestableDetained() {
        isDetained = true;
        currentState = ShoplifterNPCState.WaitForPoliceman;
    }

    public void GoToPoliceCar(Car policeCar) {
        this.policeCar = policeCar;
        currentState = ShoplifterNPCState.GoToPoliceCar;
    }

    HandcuffsIcon handcuffsIcon;
    /// <summary>
    /// The icon is loaded from Resources once and parented to the thief. It starts Hidden until a
    /// state is set.
    /// </summary>
    public void SetHandcuffsIcon(bool enabled) {
        if(enabled) { //Show handcuffs over prisoner's head
            if(!handcuffsIcon) {
                var handcuffs = (GameObject) Instantiate(Resources.Load("Gameplay/HandcuffsIcon"));
                handcuffsIcon = handcuffs.GetComponent<HandcuffsIcon>();
                handcuffsIcon.transform.SetParent(transform);
                handcuffsIcon.transform.localScale = Vector2.one;
                handcuffsIcon.transform.localPosition = Vector2.zero;
                handcuffsIcon.SetState(HandcuffsIcon.HandcuffsType.Hidden);
            }
        } else {
            if(handcuffsIcon) {
                Destroy(handcuffsIcon.gameObject);
                handcuffsIcon = null;
            }
        }
    }

    public void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state) {
        if(handcuffsIcon) {
            handcuffsIcon.SetState(state);
        }
    }
}
