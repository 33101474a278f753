/*
 * Runs the player character as a state machine over PlayerState, where StateKitLite calls the
 * Enter, Tick and Exit methods named after each state and ChangeState switches between them.
 * Clicks handled in CheckForInput choose a destination or an interactive object, Move walks there
 * with the PolyNavAgent, and DestinationCallback then enters the state the object asked for.
 * Parked-car tasks such as plates, tires, lights, search and ticket placement hand control to an
 * external behavior tree and restore navigation and sorting when they exit. Other groups of states
 * cover talks and interiors, towing, arrests, car reports, the revolver shootout and death, while
 * Update drives the sprint gauge and trigger detection each frame. Shared fields such as Other,
 * lastParkingSlot, destination and stateWhenReached link the states, so they must be set before
 * the ChangeState call that reads them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PolyNav;
using System.Xml.Linq;
using SWS;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Prime31.StateKitLite;
using UnityEngine.UI;
using MoonSharp.Interpreter;
using Prime31;
using UnityEngine.SceneManagement;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Unity adds these four components when Player is attached. Awake reads the PolyNavAgent and
/// MoveVector from this object, while the Animator, ParkedSort and Autosort it uses come from the
/// avatar child.
/// </summary>
[RequireComponent(typeof(MoveVector))]
[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(ParkedSort))]
public class Player : StateKitLite<PlayerState>
{
    /// <summary>
    /// Base walking speed for UpdateSpeed. It is used unchanged at zero Stamina and doubled while
    /// running, so the default 50 becomes 100 on a sprint.
    /// </summary>
    [Range(20.0f, 70.0f)]
    public float playerSpeed = 50.0f;

    /// <summary>
    /// Fraction added for each 10 points of positive Stamina in UpdateSpeed; the worked numbers are
    /// there.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float speedUpFactor = 0.3f;

    /// <summary>
    /// Fraction removed for each 10 points of negative Stamina in UpdateSpeed.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float slowDownFactor = 0.6f;

    /// <summary>
    /// Multiplies the animator speed that MovementAnimationsUpdate derives from the movement speed.
    /// </summary>
    [Range(0.0f, 2.0f)]
    public float animationSpeed = 1.0f;

    /// <summary>
    /// Awake hashes each name with Animator.StringToHash, so a value must match a state name in the
    /// avatar's Animator controller for PlayAnimation to reach it.
    /// </summary>
    public enum Animations
    {
        RunLeft,
        RunRight,

        WalkLeft,
        WalkRight,
        RunBack,
        RunFront,

        WalkBack,
        WalkFront,

        Idle,

        WriteTicket,

        WindedLeft,
        WindedRight,

        RadioStart,
        RadioStop,

        DrawLeft,
        DrawRight,
        ShootLeft,
        ShootRight,
        ReloadLeft,
        ReloadRight,

        Dying,
        Dead,
        AlleyDead,

        BatonLeft,
        BatonRight,
        BatonUp,
        BatonDown
    }

    /// <summary>
    /// Maps each enum value to its state hash and is filled for every value in Awake. PlayAnimation
    /// and MovementAnimationsUpdate index it without checking, so it must be filled before either
    /// of them runs.
    /// </summary>
    private Dictionary<Animations, int> animations = new Dictionary<Animations, int>();
    [HideInInspector]
    public Animator animator;
    [HideInInspector]
    public PolyNavAgent agent;
    [HideInInspector]
    public Vector3 destination;

    [HideInInspector]
    public PlayerState stateWhenReached = PlayerState.Idle;

    [HideInInspector]
    public PolyNav2D walkmesh;

    [HideInInspector]
    public BehaviorTree behaviorTree;
    /// <summary>
    /// Behavior trees keyed by name, taken from Game in Awake. ParkedCarTaskEnter looks a name up
    /// with the indexer, so an unknown name throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, ExternalBehaviorTree> trees;
    private ParkedSort parkedSort;
    private Autosort autoSort;
    private Conversations conversations;
    private Game game;
    private MoveVector moveVector;
    private RectTransform runIndicatorRT;
    private SpriteRenderer avatarRenderer;
    /// <summary>
    /// A double click in CheckForInput sets it. It is cleared when the sprint runs out, on
    /// Move_Exit, and on entering the slot menu or an interior.
    /// </summary>
    public bool run;
    private float speed;
    public GameObject underArrest;

    /// <summary>
    /// Keyed by Transform name, so if two children share a name only the later one stays in the
    /// map.
    /// </summary>
    public Dictionary<string, Transform> tires = new Dictionary<string, Transform>();
    public Dictionary<string, Transform> registrations = new Dictionary<string, Transform>();
    private List<GameObject> activeArrestables = new List<GameObject>();
    /// <summary>
    /// GetApproachVector takes index 1 when the target is at or to the right of the player, and
    /// index 0 otherwise.
    /// </summary>
    private Vector3[] approachVectors = new Vector3[] { new Vector3(14f, 0f, 0f), new Vector3(14f, 0f, 0f) };

    /// <summary>
    /// The object the player clicked or is dealing with. Most interaction Enter methods read it,
    /// and several fall back to Idle when it is null; Dispute_Exit and NonEventRadioCalled_Exit
    /// clear it.
    /// </summary>
    private GameObject _other;

    public GameObject Other
    {
        get { return _other; }
        set { _other = value; }
    }

    /// <summary>
    /// Read only by Talk_Enter while IsAutoApproachEnabled is set. If its name differs from
    /// Other's, it replaces Other as the talk partner.
    /// </summary>
    private GameObject _approachTarget;

    public GameObject ApproachTarget
    {
        get { return _approachTarget; }
        set { _approachTarget = value; }
    }


    /// <summary>
    /// Talk_Exit clears it, so each auto approach covers a single talk.
    /// </summary>
    public bool IsAutoApproachEnabled { get; set; }

    public Transform gotoMarker;
    public GameObject avatar;
    public Actor actor { get; private set; }
    /// <summary>
    /// Cached in Awake and used for scene placement, distance checks and position tracking.
    /// </summary>
    private Transform PlayerTransform { get; set; }
    public Transform AvatarTransform { get; private set; }
    public GameObject slotMenu;
    public GameObject meter;
    public GameObject carTicketMenu;
    public Button ticketButton;
    public Button ticketSpecialButton;
    public Ticket ticket;
    public RectTransform radioSpeakerBelt;
    public RectTransform radioSpeakerShown;
    public Slider runIndicator;
    public Image runIndicatorFill;
    public GameObject interiorShadow;
    public float currentSpeed;

    public PlayerState CurrentState
    {
        get { return currentState; }
    }

    /// <summary>
    /// Seconds the player has to fill in a ticket before FillOutTicket_Tick cancels it.
    /// </summary>
    private float maxTicketCooldownValue = 60.0f;
    public Transform[] tiresRefs;
    public CarLights carLights;
    public Transform registrationsParent;
    [HideInInspector]
    public List<Transform> registrationRefs = new List<Transform>();
	/// <summary>
	/// Seconds of sprint left. RunUpdate drains it while running and rebuilds it from
	/// runIndicatorPctValue during recovery.
	/// </summary>
	private float runTime = RUN_TIME;
	/// <summary>
	/// Becomes false on the frame the sprint is used up and stays false until the cooldown fully
	/// refills. A double click starts a run only while it is true.
	/// </summary>
	private bool canRun = true;
    private const float RUN_TIME = 4.0f;
    private const float RUN_COOLDOWN = 1.0f;
    /// <summary>
    /// Share of the sprint left, from 0 to 1. RunUpdate keeps runTime and runtimeCooldown at this
    /// same share, so switching between running and recovery resumes where the other stopped.
    /// </summary>
    private float runIndicatorPctValue = 1.0f;
    private float runIndicatorValue = 1.0f;
    /// <summary>
    /// Seconds Reload_Tick waits before it refills the gun.
    /// </summary>
    private float reloadTime = 1.5f;
    /// <summary>
    /// Measures in the XY plane to Game's player character, not to this instance.
    /// </summary>
    public float GetDistanceToPC(Vector2 position)
    {
        return Vector2.Distance(position, Game.Instance.PC.transform.position);
    }
    /// <summary>
    /// Both points become Vector2, so z is ignored: (0,0,5) and (0,0,0) are 0 apart.
    /// </summary>
    public float GetDistanceToPC(Vector3 position)
    {
        return Vector2.Distance(position, Game.Instance.PC.transform.position);
    }
    /// <summary>
    /// Every scene load either spawns the player at the StartPoint and resets tracking and menus,
    /// or parks the player at the origin as Inactive when the scene has no start point.
    /// Track's repeat is cancelled before it starts again, so one runs however many loads come.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
        Debug.Log("[Player] Level load detected: " + scene.name);
        GameObject startingPoint = GameObject.FindGameObjectWithTag("StartPoint");
        if (startingPoint)
        {
            PlayerTransform.position = startingPoint.transform.position;
            avatar.SetActive(true);
            agent.enabled = true;
            // Looked up again on each load so the walkmesh and intercom belong to the scene that
            // was just loaded.
            walkmesh = FindObjectOfType<PolyNav2D>();
            intercom = FindObjectOfType<Intercom>();
            Debug.Log("[Player] Placed at staring point");
            foreach (GameObject ui in game.gameCanvases) ui.SetActive(true);
            InitMenus();
            Globals.ActualGame = true;
            Globals.ResetTracking();
            CancelInvoke("Track");
            InvokeRepeating("Track", 1f, 1f);
            // Initialize registers the avatar as a shadow caster on its first tick and then moves
            // on to Idle.
            ChangeState(PlayerState.Initialize);
        }
        else
        {
            // Non-playable scene: the avatar and agent are switched off. Inactive makes Update
            // skip all per-frame work except the O key.
            PlayerTransform.position = Vector3.zero;
            if (avatar) avatar.SetActive(false);
            if (agent) agent.enabled = false;
            ChangeState(PlayerState.Inactive);
            Debug.Log("[Player] Nonplayable level detected");
        }
    }

    /// <summary>
    /// Runs once a second through the InvokeRepeating set up in OnSceneLoaded.
    /// </summary>
    private void Track()
    {
        Globals.TrackPosition(PlayerTransform.position);
    }

    /// <summary>
    /// Must run before the slot menu is shown or positioned, because ShowSlotMenu_Enter and Update
    /// move slotMenuTransform, which is the first child of the menu.
    /// </summary>
    private void InitMenus()
    {
        slotMenu.SetActive(false);
        ParkingSlotMenu.EnableButtons();
        Belt.Instance.CheckElementAvailability();
        carTicketMenu.SetActive(false);
        slotMenuTransform = slotMenu.transform.GetChild(0).GetComponent<RectTransform>();
    }

    /// <summary>
    /// Compares against the short-name hash of layer 0's current state. Asking for the animation
    /// already playing neither restarts it nor changes the animator speed, so the speed argument
    /// only applies when the clip actually switches.
    /// </summary>
    public void PlayAnimation(Animations animation, float speed = 1.0f)
    {
        int hash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        int targetHash = animations[animation];
        if (targetHash != hash)
        {
            animator.speed = speed;
            animator.Play(targetHash);
        }
    }

    /// <summary>
    /// OnSceneLoaded is subscribed only in Start, so every cached component and map below exists
    /// before any scene-load callback or state tick uses it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Every enum value gets a hash here, whether or not the controller has a state with that
        // name.
        foreach (Animations i in System.Enum.GetValues(typeof(Animations)))
            animations[i] = Animator.StringToHash(i.ToString());

        game = Game.Instance;
        agent = GetComponent<PolyNavAgent>();

        // Agent tuning: the agent starts slowing and stops within 10 units of a target.
        agent.stoppingDistance = 10.0f;
        agent.slowingDistance = 10.0f;
        agent.accelerationRate = 10.0f;
        agent.decelerationRate = 1.0f;
        agent.lookAheadDistance = 1.0f;
        moveVector = GetComponent<MoveVector>();
        
        // The actor, renderer, animator and sort components come from the avatar child, so avatar
        // must be assigned in the Inspector before Awake runs.
        actor = avatar.GetComponent<Actor>();
        AvatarTransform = avatar.transform;
        avatarRenderer = avatar.GetComponent<SpriteRenderer>();
        animator = avatar.GetComponent<Animator>();
        parkedSort = avatar.GetComponent<ParkedSort>();
        autoSort = avatar.GetComponent<Autosort>();


        PlayerTransform = transform;
        AvatarTransform.localPosition = Vector3.zero; // Center the player in the invisible physical body
        runIndicatorRT = runIndicator.GetComponent<RectTransform>();

        initialState = PlayerState.Inactive;
        ChangeState(PlayerState.Idle);

        conversations = game.conversations;
        trees = Game.Instance.trees.trees;
        behaviorTree = GetComponent<BehaviorTree>();
        // The tree stays off until ParkedCarTaskEnter loads an external tree into it and enables
        // it.
        behaviorTree.DisableBehavior();

        // Each tire is registered by name and made a shadow occluder of the game camera.
        foreach(Transform t in tiresRefs)
        {
            tires[t.name] = t;
            Game.Instance.gameCamera.AddShadowOccluder(t.gameObject);
        }

        // Plates are stored both by index and by name.
        for (int i=0;i<registrationsParent.childCount;i++)
        {
            Transform child = registrationsParent.GetChild(i);
            registrationRefs.Add(child);
            registrations[child.name] = child;
        }
    }

    /// <summary>
    /// Deactivates every child of registrationsParent as it is now, including any not listed in
    /// registrationRefs.
    /// </summary>
    public void HideAllPlates()
    {
        for (int i=0;i<registrationsParent.childCount;i++)
        {
            Transform t = registrationsParent.GetChild(i);
            t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Iterates the tire map of Game's player character, which is this object's own map when this
    /// object is the player character.
    /// </summary>
    public void HideAllTires()
    {
        foreach(var t in Game.Instance.PC.tires)
        {
            t.Value.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each light set holds four indicator objects, good and bad for front and rear, and all of
    /// them are turned off.
    /// </summary>
    public void HideAllLights()
    {
        foreach(var set in carLights.lightSets)
        {
            set.Value.frontBad.SetActive(false);
            set.Value.frontGood.SetActive(false);
            set.Value.rearBad.SetActive(false);
            set.Value.rearGood.SetActive(false);
        }
    }

    /// <summary>
    /// Removes itself on the first call, so it fires once per subscription. It also stops this
    /// component's coroutines, including any pending tow-car or police-car call.
    /// </summary>
    private void EndDayHandler()
    {
        GameLevelController.EndDay -= EndDayHandler;
        StopAllCoroutines();
    }
    
    /// <summary>
    /// Subscriptions and the repeating arrestable scan start here. The scan first runs 5 seconds in
    /// and then every second.
    /// </summary>
    void Start()
	{
        StoryManager.OnReusableChanged += HandlerOnReusableChanged;
        InvokeRepeating("SearchForNearestArrestable", 5.0f, 1.0f);
        runtimeCooldown = GetAdjustedRunCooldown();

        // Removing before adding means this object never holds two EndDayHandler subscriptions
        // from here.
        GameLevelController.EndDay -= EndDayHandler;
        GameLevelController.EndDay += EndDayHandler;

        SceneManager.sceneLoaded += OnSceneLoaded;

    }

    /// <summary>
    /// Acts only while an Arrestee name is pending. The first reusable object with that name is
    /// arrested as an interior arrest and removed from the list, and the loop breaks right after
    /// Remove so the foreach does not continue over the changed list. The name is cleared whether
    /// or not a match was found.
    /// </summary>
    private void HandlerOnReusableChanged(List<GameObject> list)
    {
        if (string.IsNullOrEmpty(Arrestee)) return;
        foreach (var o in Game.Instance.storyManager.reusable)
        {
            if (o.name == Arrestee)
            {
                Arrest(o, true);
                Game.Instance.storyManager.reusable.Remove(o);
                break;
            }
        }
        Arrestee = null;
    }
    

    /// <summary>
    /// Each run clears every highlight, then highlights the nearest People-layer arrestable within
    /// ARREST_RANGE_SHORT if it can be arrested. Detain later acts on lastNearestArrestable, so
    /// that field is null whenever no candidate qualifies.
    /// </summary>
    private void SearchForNearestArrestable()
    {
        if (CurrentState == PlayerState.Aim) return;
        if (CurrentState == PlayerState.WaitForPoliceman) return;
        if (Game.Instance.CurrentState != GameState.Game) return;

        if (Game.Instance.storyManager != null && Game.Instance.storyManager.activeArrestableList.Count > 0)
        {
            UnHighlightArrestables();
            lastNearestArrestable = null;
            IArrestable arrestable = GetNearestArrestable(0, ARREST_RANGE_SHORT);

            if (arrestable == null)
            {
                Belt.Instance.SetGlow(Belt.BeltElement.Handcuffs, false);
                return;
            }

            if (arrestable.CanBeArrested())
            {
                var actor = arrestable.arrestableObject.GetComponent<Actor>();
                actor.Highlight();
                arrestable.SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Green);
                Belt.Instance.SetGlow(Belt.BeltElement.Handcuffs, true);
                areHandcuffsGlowed = true;
                lastNearestArrestable = arrestable;
            }
            else
            {
                Belt.Instance.SetGlow(Belt.BeltElement.Handcuffs, false);
                areHandcuffsGlowed = false;
            }
        }
        else
        {
            // When the story has no active arrestables, the glow is switched off once, and
            // areHandcuffsGlowed tracks that it already was.
            if (areHandcuffsGlowed)
            {
                Belt.Instance.SetGlow(Belt.BeltElement.Handcuffs, false);
                areHandcuffsGlowed = false;
            }
        }
    }

    /// <summary>
    /// OverlapCircleAll returns the colliders that touch the circle, and each is measured from its
    /// transform to the player. Hits closer than minRange, without an IArrestable, or outside the
    /// People layer are skipped, and the smallest remaining distance wins. Example: People hits at
    /// 20 and 35 units with minRange 25 return the one at 35. With no qualifying hit the result is
    /// null.
    /// </summary>
    IArrestable GetNearestArrestable(float minRange = 0.0f, float maxRange = Player.ARREST_RANGE_SHORT)
    {
        float distance = float.PositiveInfinity;
        float localDistance;
        IArrestable retVal = null;

        List<Collider2D> objects = new List<Collider2D>(Physics2D.OverlapCircleAll(transform.position, maxRange));
        for (int i = 0; i < objects.Count; i++)
        {
            Collider2D element = objects[i];
            localDistance = Vector2.Distance(transform.position, element.transform.position);
            if (localDistance < minRange) continue;

            GameObject obj = element.gameObject;
            IArrestable arrestable = obj.GetComponent<IArrestable>();

            if (arrestable == null) continue;

            if (LayerMask.LayerToName(element.gameObject.layer) == "People" && localDistance < distance)
            {
                distance = localDistance;
                retVal = arrestable;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Uses the same filter as GetNearestArrestable but keeps every match, unsorted, in the order
    /// Physics2D returned them. The list is empty when nothing qualifies.
    /// </summary>
    List<IArrestable> GetNearestArrestables(float minRange = 0.0f, float maxRange = Player.ARREST_RANGE_SHORT)
    {
        List<IArrestable> retVal = new List<IArrestable>();
        float localDistance;

        List<Collider2D> objects = new List<Collider2D>(Physics2D.OverlapCircleAll(transform.position, maxRange));
        for (int i = 0; i < objects.Count; i++)
        {
            Collider2D element = objects[i];
            localDistance = Vector2.Distance(transform.position, element.transform.position);
            if (localDistance < minRange) continue;
            GameObject obj = element.gameObject;
            IArrestable arrestable = obj.GetComponent<IArrestable>();

            if (arrestable == null) continue;

            if (LayerMask.LayerToName(element.gameObject.layer) == "People")
            {
                retVal.Add(arrestable);
            }
        }

        return retVal;
    }

    /// <summary>
    /// A new GameObject with a TeleportPlayer component carries the target position, and the
    /// TeleportPlayer flag makes Idle or Item switch to the Teleport state on their next tick. An
    /// unknown spawn name is logged and nothing else changes.
    /// </summary>
    public void PrepareTeleport(string spawnName)
    {
        Debug.Log("[Player] About to teleport to: " + spawnName);
        Transform spawn = SpawnPointsPool.GetSpawn(spawnName);
        if (spawn == null)
        {
            Debug.LogError("[Player] Teleport - invalid spawn name: " + spawnName);
            return;
        }

        GameObject obj = new GameObject();
        TeleportPlayer comp = obj.AddComponent<TeleportPlayer>();
        comp.target = spawn.position;
        TeleportPlayer = true;
    }

    /// <summary>
    /// While true, Idle_Tick and Item_Tick enter Teleport. Teleport_Tick returns to Idle once it is
    /// false again.
    /// </summary>
    public bool TeleportPlayer { get; set; }

    void Teleport_Enter()
    {
        Debug.Log("[Player] Teleporting...");
    }

    void Teleport_Tick()
    {
        if (!TeleportPlayer)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    void Teleport_Exit()
    {
        Debug.Log("[Player] Teleported");
    }

    void Winded_Enter()
    {
        // Time scale goes back to normal speed when the player becomes winded.
        Time.timeScale = 1;

        // The side comes from the last horizontal direction that MovementAnimationsUpdate
        // recorded.
        if (lastHorizontalDir == MoveDirection.Left)
        {
            currentWindedAnim = Animations.WindedLeft;
        }
        else
        {
            currentWindedAnim = Animations.WindedRight;
        }
    }

    /// <summary>
    /// Called every tick; PlayAnimation ignores the repeat while the winded clip is already
    /// playing. The belt stays disabled the whole time.
    /// </summary>
    void Winded_Tick()
    {
        PlayAnimation(currentWindedAnim);
        Belt.Instance.IsActive = false;

    }

    void Winded_Exit()
    {
        ChangeState(PlayerState.Move);
        Belt.Instance.IsActive = true;
    }

    /// <summary>
    /// Runs once: the avatar renderer is registered as a shadow caster and the state moves straight
    /// on to Idle.
    /// </summary>
    void Initialize_Tick()
    {
        Game.Instance.gameCamera.AddShadowCaster(avatarRenderer);
        ChangeState(PlayerState.Idle);
    }

    void Idle_Enter()
    {
        PlayAnimation(Animations.Idle);
    }

    /// <summary>
    /// A pending teleport switches the state, but CheckForInput still runs in this same tick.
    /// </summary>
    void Idle_Tick()
    {
        if (TeleportPlayer)
        {
            ChangeState(PlayerState.Teleport);
        }

        CheckForInput();
    }

    void Item_Enter()
    {
        PlayAnimation(Animations.Idle);
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
    }

    /// <summary>
    /// The busy cursor is reapplied on every tick, and Item_Exit restores the arrow.
    /// </summary>
    void Item_Tick()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
        if (TeleportPlayer)
        {
            ChangeState(PlayerState.Teleport);
        }
    }

    void Item_Exit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
    }

    /// <summary>
    /// Maps the selection strings passed to SetMenuSelection to states; any other string is
    /// ignored.
    /// </summary>
    Dictionary<string, PlayerState> menuEvents = new Dictionary<string, PlayerState>(){
        { "meter", PlayerState.CheckMeter },
        { "plates", PlayerState.CheckPlates },
        { "search", PlayerState.SearchCar },
        { "tires", PlayerState.CheckTires },
        { "lights", PlayerState.CheckLights },
        { "ticket", PlayerState.FillOutTicket },
    };

    /// <summary>
    /// Running stops first so the menu opens with the player standing. Each of these ends in Idle
    /// instead of opening the menu: the tickets-disabled flag, a missing Other, an empty slot, a
    /// driver inside, or a driver who is returning or in the car. The last two also set a daily
    /// flag first. Otherwise the menu is placed over the slot and configured.
    /// </summary>
    void ShowSlotMenu_Enter()
    {
        run = false;
        UpdateSpeed();
        PlayAnimation(Animations.Idle);

        if (Globals.FlagIsSet("f_tickets_disabled"))
        {
            conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "c_00_tickets");
            ChangeState(PlayerState.Idle);
            return;
        }

        if (Other == null)
        {
            Debug.LogWarning("[Player] other is null");
            ChangeState(PlayerState.Idle);
            return;
        }

        lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();

        if (lastParkingSlot.IsFull && !lastParkingSlot.isDriverInside)
        {
            if (lastParkingSlot.driver != null && lastParkingSlot.driver.CurrentState == DriverNPCState.Return)
            {
                Globals.SetDailyFlag("m_driver_return");
                ChangeState(PlayerState.Idle);
                return;
            }
            if (lastParkingSlot.driver != null && lastParkingSlot.driver.CurrentState == DriverNPCState.InCar)
            {
                Globals.SetDailyFlag("m_driver_away");
                ChangeState(PlayerState.Idle);
                return;
            }
            // The slot's world position is converted to screen space for the menu anchor, and
            // Update keeps the menu there each frame while it is open.
            Vector2 rawPos = RectTransformUtility.WorldToScreenPoint(Camera.main, lastParkingSlot.transform.position);
            GUIHelpers.SetAnchoredPosition(slotMenuTransform, new Vector2(rawPos.x, rawPos.y));
            var slot = slotMenu.GetComponent<ParkingSlotMenu>();
            slot.meterButton.SetActive(lastParkingSlot.hasParkingMeter);
            slotMenu.SetActive(true);
            ticketSpecialButton.gameObject.SetActive(true);
            lastParkingSlot.UpdateSearchBtnState("search");
            lastParkingSlot.parkedCar.SetOutline(false);
            // These rules apply in order and the last one wins: a car that can't be ticketed
            // disables the button, forceTicketsActivation re-enables it, and a hidden belt ticket
            // disables it again. Example: a car that can't be ticketed in a forced slot, with the
            // belt ticket visible, ends interactable.
            if (!lastParkingSlot.parkedCar.CanBeTicketed()) slot.ticketButton.interactable = false;
            if (lastParkingSlot.forceTicketsActivation == true) slot.ticketButton.interactable = true;
            if (!Belt.Instance.isTicketVisible) slot.ticketButton.interactable = false;
            // Each car is presented once; the presented flag makes later menu openings skip this
            // line.
            if (!lastParkingSlot.parkedCar.info.presented)
            {
                lastParkingSlot.parkedCar.info.presented = true;
                conversations.Say(string.Format(Strings.GetCodeString("M_PRESENT_CAR"), lastParkingSlot.parkedCar.info.model), false);
            }

            lastParkingSlot.parkedCar.DumpInfo();
        }
        else
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Closes the menu and hides the special ticket button, whichever way the state is left.
    /// </summary>
    void ShowSlotMenu_Exit()
    {
        slotMenu.SetActive(false);
        ticketSpecialButton.gameObject.SetActive(false);
    }

    public void CloseSlotMenu()
    {
        ChangeState(PlayerState.Idle);
    }

    /// <summary>
    /// Honoured only while the slot menu or the meter is open.
    /// </summary>
    public void SpecialTicketButtonPressed() {
        if (currentState == PlayerState.ShowSlotMenu || currentState == PlayerState.CheckMeter)
        {
            ChangeState(PlayerState.ChooseCarForTicket);
        }
    }

    public void SetMenuSelection(string selection)
    {
        if (menuEvents.ContainsKey(selection))
        {
            ChangeState(menuEvents[selection]);
        }
    }

    void CheckMeter_Enter()
    {
        // The meter is anchored above the slot, raised by ARREST_RANGE_SHORT, which here means 50
        // screen units.
        Vector2 rawPos = RectTransformUtility.WorldToScreenPoint(Camera.main, lastParkingSlot.transform.position);
        parkingMeterDisplay = meter.GetComponent<ParkingMeterDisplay>();
        GUIHelpers.SetAnchoredPosition(parkingMeterDisplay.meterTransform, new Vector2(rawPos.x, rawPos.y + ARREST_RANGE_SHORT));
        parkingMeterDisplay.slot = lastParkingSlot.GetComponent<ParkingSlot>();
        ticketSpecialButton.gameObject.SetActive(true);
        meter.SetActive(true);
    }

    /// <summary>
    /// Once the meter object is inactive, whatever deactivated it, the state returns to Idle.
    /// </summary>
    void CheckMeter_Tick()
    {
        if (!meter.activeInHierarchy)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    void CheckMeter_Exit()
    {
        ticketSpecialButton.gameObject.SetActive(false);
        parkingMeterDisplay.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shared entry for every parked-car task. First, any scheduled Invoke of ParkedCarTaskExit is
    /// cancelled. The task then aborts to Idle unless the slot is full and holds a parked car. The
    /// named tree receives its path, player, animator, slot and wait time, and the ticket variable
    /// only if the tree declares one. Navigation and auto sorting are switched off, and the player
    /// is sorted against the parked car. The tree is enabled last, after all its variables are set.
    /// </summary>
    void ParkedCarTaskEnter(string tree_name, PathManager path, float wait = 2.0f)
    {
        CancelInvoke("ParkedCarTaskExit");
        if (lastParkingSlot == null || lastParkingSlot.parkedCar == null || !lastParkingSlot.IsFull)
        {
            ChangeState(PlayerState.Idle);
            return;
        }
        lastParkingSlot.trafficCar.ActedUpon();
        behaviorTree.ExternalBehavior = trees[tree_name];
        behaviorTree.GetVariable("CurrentPath").SetValue(path);
        behaviorTree.GetVariable("Player").SetValue(gameObject);
        behaviorTree.GetVariable("Animator").SetValue(animator.gameObject);
        behaviorTree.GetVariable("Slot").SetValue(lastParkingSlot.gameObject);

        behaviorTree.GetVariable("Wait").SetValue(wait);
        if (behaviorTree.GetVariable("ticket") != null)
        {
            if (lastParkingSlot.parkedCar.ticket == null)
            {
                Debug.LogError("[Player] Parked car with no ticket object");
            }
            behaviorTree.GetVariable("ticket").SetValue(lastParkingSlot.parkedCar.ticket);
        }

        agent.enabled = false;
        autoSort.enabled = false;
        if (!parkedSort.enabled) parkedSort.EnableSort(lastParkingSlot.parkedCar.gameObject);
        lastParkingSlot.isInteractingWithPC = true;
        behaviorTree.EnableBehavior();
    }

    /// <summary>
    /// Undoes ParkedCarTaskEnter in two steps. The cursor and agent are restored at once. Releasing
    /// the slot and switching the sort mode back is deferred through a zero-delay Invoke, which
    /// Unity runs later from its own loop, not inside this call.
    /// </summary>
    void ParkedCarTaskExit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        agent.enabled = true;
        Invoke("ParkedCarTaskExitInvoke", 0);
    }

    void ParkedCarTaskExitInvoke()
    {
        lastParkingSlot.isInteractingWithPC = false;
        parkedSort.DisableSort();
        autoSort.enabled = true;
    }

    /// <summary>
    /// Marks the car as checked, which lets ChooseCarForReport_Tick include the plate number in a
    /// report. It also lets walking animations play during the task.
    /// </summary>
    void CheckPlates_Enter()
    {
        ParkedCarTaskEnter("player_check_plates", lastParkingSlot.parkedCar.platesPath);
        lastParkingSlot.parkedCar.isChecked = true;
        StopAutoAnimate = false;
    }

    /// <summary>
    /// Walking animations follow the movement during the task, and the state returns to Idle once
    /// the tree stops running.
    /// </summary>
    void CheckPlates_Tick()
    {
        MovementAnimationsUpdate();
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Plate rewards are granted on every exit from this state, however the task ended.
    /// </summary>
    void CheckPlates_Exit()
    {
        ParkedCarTaskExit();
        Globals.Rewards(lastParkingSlot.parkedCar.info.platesRewards);
        
    }

    /// <summary>
    /// Skipping swaps the check for a return walk. A mover waypoint index above 3 counts as past
    /// the left pair. Example: at point 5 the return continues forward from point 6, while at point
    /// 2 it walks back through points 2, 1 and 0.
    /// </summary>
    public void SkipCheckBtnHandler()
    {
        isSkipChecked = true;
        skipBtn.SetActive(false);

        var mover = GetComponent<SWS.splineMove>();
        var leftPairChecked = mover.currentPoint > 3;
        var car = lastParkingSlot.parkedCar;
        if (car.tiresReturnPath != null) Destroy(car.tiresReturnPath.gameObject);
        // Any earlier return path is destroyed first, so repeated skips do not leave stray paths
        // under the car. The way back follows the path of the check being skipped.
        var checkPath = CurrentState == PlayerState.CheckLights ? car.lightsPath : car.tiresPath;
        car.tiresReturnPath = CreateTiresReturnPath(checkPath, mover.currentPoint, leftPairChecked);
        // The state is assigned directly instead of through ChangeState, and the check's Exit then
        // skips ParkedCarTaskExit because of this flag. That keeps the agent disabled and the
        // sorting active for the return walk.
        _stayInParkedTask = true;
        // The direct assignment still runs the check's Exit and then CheckTiresReturn_Enter, which
        // starts the return tree on the new path.
        currentState = PlayerState.CheckTiresReturn;
    }

    /// <summary>
    /// Builds a new waypoint path from the player's current position back to the start, used when
    /// the tires or lights check is skipped. If the left pair has already been checked, the path
    /// continues forward past the current point. Otherwise it walks back through the points already
    /// visited, in reverse. Waypoints are copied into fresh GameObjects under the car's Waypoints
    /// child, so the check's own path is left untouched.
    /// </summary>
    private PathManager CreateTiresReturnPath(PathManager tiresPath, int currentPoint, bool leftPairChecked)
    {
        var copy = new GameObject("TiresReturn");
        var pm = copy.AddComponent<PathManager>();
        copy.transform.parent = lastParkingSlot.parkedCar.gameObject.transform.Find("Waypoints");
        // The forward branch skips currentPoint + offset points. The backward branch takes points
        // 0 through currentPoint and reverses them.
        const int offset = 1;
        // The player's own transform starts the path, so its position at this moment becomes
        // Waypoint 0.
        var start = new[] { transform };
        var tail = leftPairChecked ? tiresPath.waypoints.Skip(currentPoint + offset) :
                                     tiresPath.waypoints.Take(currentPoint + 1).Reverse();
        
        // index advances inside Select, and ToArray runs Select once in order, so waypoints are
        // named Waypoint 0, 1, 2 in path order. Example: going back from currentPoint 2 gives the
        // player's position, then copies of points 2, 1 and 0.
        var index = 0;
        pm.waypoints = start
            .Concat(tail)
            .Select(t =>
            {
                var obj = new GameObject(string.Format("Waypoint {0}", index++));
                obj.transform.parent = copy.transform;
                obj.transform.position = t.position;
                return obj.transform;
            }).ToArray();

        return pm;
    }

    /// <summary>
    /// Runs the return tree on the path that CreateTiresReturnPath built and stored on the car.
    /// </summary>
    void CheckTiresReturn_Enter()
    {
        ParkedCarTaskEnter("player_check_tires_return", lastParkingSlot.parkedCar.tiresReturnPath);
    }
    void CheckTiresReturn_Tick()
    {
        MovementAnimationsUpdate();
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    void CheckTiresReturn_Exit()
    {
        ParkedCarTaskExit();
    }

    /// <summary>
    /// Tires use a one-second wait. The skip button appears only when Other is set, and
    /// lastParkingSlot is then refreshed from Other.
    /// </summary>
    void CheckTires_Enter()
    {
        Debug.Log("[Player] Tires: " + lastParkingSlot.parkedCar.info.tires);

        ParkedCarTaskEnter("player_check_tires", lastParkingSlot.parkedCar.tiresPath, 1.0f);
        Conversations.Instance.ChatStop();

        if (Other == null) return;

        skipBtn.SetActive(true);
        lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();
    }

    void CheckTires_Tick()
    {
        MovementAnimationsUpdate();
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }

        // While the skip button is shown and the slot is still full, the button follows the slot's
        // screen position each frame.
        if (skipBtn.activeInHierarchy && lastParkingSlot.IsFull)
        {
            Vector2 rawPos = RectTransformUtility.WorldToScreenPoint(Camera.main, lastParkingSlot.transform.position);
            GUIHelpers.SetAnchoredPosition(skipBtn.GetComponent<RectTransform>(), new Vector2(rawPos.x, rawPos.y));
        }
    }

    [HideInInspector]
    public bool isSkipChecked = false;
    public GameObject skipBtn;

    /// <summary>
    /// The skip state and the button are reset on every exit, so the next check starts with no
    /// pending skip. Tire rewards are granted even after a skip.
    /// </summary>
    void CheckTires_Exit()
    {
        if (!_stayInParkedTask) ParkedCarTaskExit();
        _stayInParkedTask = false;
        isSkipChecked = false;
        skipBtn.SetActive(false);
        Globals.Rewards(lastParkingSlot.parkedCar.info.tiresRewards);
    }

    /// <summary>
    /// Precondition: Other must be a parking slot, because lastParkingSlot is read from it before
    /// the lights tree starts with a one-second wait.
    /// </summary>
    void CheckLights_Enter()
    {
        Conversations.Instance.ChatStop();
        lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();
        ParkedCarTaskEnter("player_check_lights", lastParkingSlot.parkedCar.lightsPath, 1.0f);
        skipBtn.SetActive(true);
    }

    void CheckLights_Tick()
    {
        MovementAnimationsUpdate();
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }

        if (skipBtn.activeInHierarchy && lastParkingSlot.IsFull)
        {
            Vector2 rawPos = RectTransformUtility.WorldToScreenPoint(Camera.main, lastParkingSlot.transform.position);
            GUIHelpers.SetAnchoredPosition(skipBtn.GetComponent<RectTransform>(), new Vector2(rawPos.x, rawPos.y));
        }
    }

    void CheckLights_Exit()
    {
        if (!_stayInParkedTask) ParkedCarTaskExit();
        _stayInParkedTask = false;

        isSkipChecked = false;
        skipBtn.SetActive(false);

        // Every light indicator object shown during the check is hidden again: good and bad, front
        // and rear.
        foreach (var set in carLights.lightSets)
        {
            set.Value.frontBad.SetActive(false);
            set.Value.frontGood.SetActive(false);
            set.Value.rearBad.SetActive(false);
            set.Value.rearGood.SetActive(false);
        }
        Globals.Rewards(lastParkingSlot.parkedCar.info.lightsRewards);
    }

    /// <summary>
    /// Set each time a search starts and kept after it ends.
    /// </summary>
    public Car lastSearchedCar { get; set; }
    private bool _stayInParkedTask;
    /// <summary>
    /// Makes the trunk mini game show once per search; SearchCar_Exit clears it.
    /// </summary>
    private bool isMGTrunkOn;

    void SearchCar_Enter()
    {
        // lastSearchedCar is assigned after ParkedCarTaskEnter, even when that call fell back to
        // Idle.
        ParkedCarTaskEnter("player_search_car", lastParkingSlot.parkedCar.searchPath, Mathf.Infinity);
        lastSearchedCar = lastParkingSlot.parkedCar;
    }

    void SearchCar_Tick()
    {
        MovementAnimationsUpdate();
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }

        // Once the mini game is up, the scan of active tasks is skipped.
        if (isMGTrunkOn) return;

        // The first tick that finds an active task named Wait in the tree opens the trunk mini
        // game.
        var tasks = behaviorTree.GetActiveTasks();
        if (tasks == null) return;
        
        for (var i = 0; i < tasks.Count; ++i)
        {
            var task = tasks[i];
            if (task.FriendlyName == "Wait") // Trunk action
            {
                MiniGamesManager.Instance.ShowMiniGame(MiniGamesManager.MiniGameName.MGTrunk);
                isMGTrunkOn = true;
            }
        }
    }

    void SearchCar_Exit()
    {
        isMGTrunkOn = false;
        ParkedCarTaskExit();
    }

    void PlaceTicket_Enter()
    {
        // The wait passed in is overwritten right after, so the tree sees 0.75 seconds.
        ParkedCarTaskEnter("player_place_ticket", lastParkingSlot.parkedCar.ticketPath, 2f);
        behaviorTree.GetVariable("Wait").SetValue(0.75f);
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
    }

    void PlaceTicket_Tick()
    {
        MovementAnimationsUpdate();
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Counts the ticket for achievements, creating the counter at 0 on first use. It then marks
    /// the car as ticketed, records statistics from the current ticket form, and grants ticket
    /// rewards before releasing the car.
    /// </summary>
    void PlaceTicket_Exit()
    {
        if (!Globals.GlobalVariables.ContainsKey("achv_ticket")) Globals.SetGlobalVariable("achv_ticket", 0);
        Globals.GlobalVariables["achv_ticket"]++;
        TextEmitter.QueueEmit(Strings.GetCodeString("M_FLOAT_TICKET"), Globals.TICKET_COLOR);
        lastParkingSlot.parkedCar.info.ticketed = true;
        UpdateTicketsStats();
        Globals.Rewards(lastParkingSlot.parkedCar.info.ticketRewards);
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        ParkedCarTaskExit();
    }

    /// <summary>
    /// A driver who is approaching or already disputing turns the ticket into a dispute. Otherwise
    /// the ticket is placed at once and the car is registered with the traffic manager as ticketed.
    /// </summary>
    public void IssueTicket() {
        if (lastParkingSlot.driver.CurrentState == DriverNPCState.Approach || 
            lastParkingSlot.driver.CurrentState == DriverNPCState.Dispute ) {
            ChangeState(PlayerState.Dispute);
        } else {
            ChangeState(PlayerState.PlaceTicket);
            Game.Instance.trafficManager.AddCarWithTicket(lastParkingSlot.parkedCar.gameObject);
        }
    }

    /// <summary>
    /// An approaching or disputing driver is sent back and their car waits for them. The belt is
    /// re-enabled in every case.
    /// </summary>
    public void CancelTicket() {
        if (lastParkingSlot.driver.CurrentState == DriverNPCState.Dispute || lastParkingSlot.driver.CurrentState == DriverNPCState.Approach) {
            lastParkingSlot.driver.CurrentState = DriverNPCState.Return;
            lastParkingSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        }

        Belt.Instance.IsActive = true;
        ChangeState(PlayerState.Idle);
    }
    /// <summary>
    /// Seconds left to fill out the current ticket, counted down in FillOutTicket_Tick.
    /// </summary>
    float ticketCooldownValue = 0.0f;

    /// <summary>
    /// Leaves for Idle if the slot has emptied. Otherwise the form opens with the plate number in
    /// upper case. When the driver is not inside, one random draw at or below the car's
    /// disputeChance sends the driver to approach, which later makes IssueTicket start a dispute.
    /// </summary>
    void FillOutTicket_Enter()
    {
        if (!lastParkingSlot.IsFull) {
            ChangeState(PlayerState.Idle);
            return;
        }

        PlayAnimation(Animations.WriteTicket);
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        ticketButton.gameObject.SetActive(false);
        carTicketMenu.SetActive(true);
        ticket.platesNo.text = CarManager.Instance.GetRegistrationNumber(lastParkingSlot.parkedCar.info.registration).ToUpper();
        CancelInvoke("ParkedCarTaskExit");

        if (!lastParkingSlot.isDriverInside)
        {
            var driverChance = Globals.Random();
            if (driverChance <= lastParkingSlot.parkedCar.info.disputeChance)
            {
                lastParkingSlot.driver.CurrentState = DriverNPCState.Approach;
            }
        }

        // The countdown starts full. Example: after 15 seconds the bar shows 45 of 60.
        ticketCooldownValue = maxTicketCooldownValue;
    }

    /// <summary>
    /// The timer counts each frame's time, so the 60-second limit lasts 60 seconds at any frame rate.
    /// </summary>
    void FillOutTicket_Tick()
    {
        if (ticketCooldownValue > 0)
        {
            ticketCooldownValue -= Time.deltaTime;
            ticket.UpdateProgressBar(ticketCooldownValue, maxTicketCooldownValue);
        }
        else
        {
            CancelTicket();
            currentState = PlayerState.Idle;
        }
    }

    /// <summary>
    /// The belt's ticket button is hidden while the form is open, and it is shown and enabled again
    /// here.
    /// </summary>
    void FillOutTicket_Exit()
    {
        carTicketMenu.SetActive(false);
        ticketButton.gameObject.SetActive(true);
        ticketButton.interactable = true;
    }

    /// <summary>
    /// Without Other, the ticket is placed directly. Otherwise m_ticket is cleared so that only the
    /// coming conversation can set it, and the dispute topic is drawn from the valid or invalid
    /// list according to TicketValid. If that conversation does not exist, the driver returns at
    /// once, and Dispute_Tick ends the state on its next tick because no talk is running.
    /// </summary>
    void Dispute_Enter()
    {
        Debug.Log("[Player] Dispute Enter");
        if (Other == null)
        {
            Debug.LogWarning("[Player] Other is null");
            ChangeState(PlayerState.PlaceTicket);
            Game.Instance.trafficManager.AddCarWithTicket(lastParkingSlot.parkedCar.gameObject);
            return;
        }

        Globals.ClearFlag("m_ticket");

        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
        string disputeTopic;
        if (TicketValid())
        {
            disputeTopic = Globals.RandomElement(lastParkingSlot.parkedCar.info.disputeValid);
        }
        else
        {
            disputeTopic = Globals.RandomElement(lastParkingSlot.parkedCar.info.disputeInvalid);
        }

        PlayAnimation(Animations.Idle);

        if (conversations.CheckConversation(disputeTopic))
        {
            conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, disputeTopic);
        }
        else
        {
            Debug.LogWarning("[Player] Dispute conversation not found: " + disputeTopic);
            lastParkingSlot.driver.CurrentState = DriverNPCState.Return;
            lastParkingSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        }
    }

    /// <summary>
    /// Waits for the talk to end. If m_ticket is set, the ticket stands. Otherwise the player goes
    /// idle and the bribe counter rises, unless m_ticket_giveup was set, in which case that flag is
    /// consumed instead. The driver returns in every case.
    /// </summary>
    void Dispute_Tick()
    {
        if (!conversations.TalkInProgress)
        {
            if (Globals.FlagIsSet("m_ticket"))
            {
                ChangeState(PlayerState.PlaceTicket);
            }
            else
            {
                ChangeState(PlayerState.Idle);
                if (!Globals.FlagIsSet("m_ticket_giveup"))
                {
                    if (!Globals.GlobalVariables.ContainsKey("achv_bribe")) Globals.SetGlobalVariable("achv_bribe", 0);
                    Globals.GlobalVariables["achv_bribe"]++;
                }
                else
                {
                    Globals.ClearFlag("m_ticket_giveup");
                }
            }

            lastParkingSlot.driver.CurrentState = DriverNPCState.Return;
            lastParkingSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        }
    }

    void Dispute_Exit()
    {
        Other = null;
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
    }

    /// <summary>
    /// Each checked box must be backed by the car. Lights and tires need a value other than okay,
    /// and parking needs an expired meter or no meter. Unchecked boxes count as valid. A no-parking
    /// slot or the f_no_parking_anywhere flag makes parking valid whatever the meter says. Example:
    /// ticking lights on a car whose lights are okay makes the whole ticket invalid.
    /// </summary>
    bool TicketValid()
    {
        bool isValid = true;

        bool lightsValid = ticket.lights.isOn ? lastParkingSlot.parkedCar.info.lights != "okay" : true;
        bool tiresValid = ticket.tires.isOn ? lastParkingSlot.parkedCar.info.tires != "okay" : true;
        bool parkingValid = ticket.parking.isOn ? (lastParkingSlot.hasParkingMeter ? lastParkingSlot.GetTimeLeftToPaidTimerComplete() == 0 : true) : true;
        parkingValid |= lastParkingSlot.noParking;
		parkingValid |= Globals.FlagIsSet("f_no_parking_anywhere");

		isValid = lightsValid && tiresValid && parkingValid;

        Debug.LogFormat("[Player] Ticket valid: {0} (lights: {1}, tires: {2}, parking: {3})", isValid, lightsValid, tiresValid, parkingValid);
        return isValid;
    }

    /// <summary>
    /// Increments the issued count, the valid count when TicketValid agrees, the overall count and
    /// one count per checked box. The Tickets map must already hold the any, parking, tires and
    /// lights keys.
    /// </summary>
    void UpdateTicketsStats()
    {
        bool valid = TicketValid();
        Globals.TicketsIssued++;
        Globals.TicketsValid += valid ? 1 : 0;
        Globals.Tickets["any"]++;
        if (ticket.parking.isOn) Globals.Tickets["parking"]++;
        if (ticket.tires.isOn) Globals.Tickets["tires"]++;
        if (ticket.lights.isOn) Globals.Tickets["lights"]++;
    }

    /// <summary>
    /// Works even when the scene has no intercom, and the player always ends in Idle.
    /// </summary>
    public void IntercomAbort()
    {
        if (intercom != null)
        {
            // A bell still being answered is cut off: its pending start and its talk.
            intercom.CancelInvoke("StartConversation");
            // Only a conversation that has already started is stopped.
            if (intercom.conversing) conversations.TalkStop();
            intercom.conversing = false;
            intercom.Unblock();
            intercom.Hide();
        }
        ChangeState(PlayerState.Idle);
    }

    /// <summary>
    /// Keeps Other, which Interior_Enter then reads as the NPC to visit.
    /// </summary>
    public void IntercomContinue()
    {
        intercom.Hide();
        ChangeState(PlayerState.Interior);
    }

    /// <summary>
    /// Shows the intercom for Other's InteriorNPC; without Other the player goes idle.
    /// </summary>
    void Intercom_Enter()
    {
        if (Other == null)
        {
            Debug.LogWarning("[Player] Other is null");
            ChangeState(PlayerState.Idle);
        }
        else
        {
            Conversations.Instance.ChatStop();
            InteriorNPC npc = Other.GetComponent<InteriorNPC>();
            intercom.Show(npc);
            PlayAnimation(Animations.Idle);
        }
    }

    /// <summary>
    /// Moves the player into an NPC's interior and starts its conversation. Interiors without an
    /// attached event send the player to Idle before anything changes. Otherwise running stops, the
    /// belt is disabled and the position is saved, so Interior_Exit or ForceInteriorQuit can put
    /// the player back.
    /// </summary>
    void Interior_Enter()
    {
        if (Other == null)
        {
            Debug.LogWarning("[Player] Other is null");
            ChangeState(PlayerState.Idle);
        }
        else
        {
            interior = Other.GetComponent<InteriorNPC>();
            if (interior != null && interior.attachedEvent == null) { // interiors without attached events are used for unactive dialogs and should be skipped
                ChangeState(PlayerState.Idle);
                return;
            }
            Conversations.Instance.ChatStop();
            Belt.Instance.IsActive = false;

            run = false;
            isRunIndicatorHidden = true;
            // Cleared on entry, so Interior_Tick arrests only an Arrestee named during this visit.
            Arrestee = null;

            talker = Other.GetComponent<InterfaceBase>() as ITalkable;
            StopAutoAnimate = true;
            // Stop playing current step animation
            PlayAnimation(Animations.Idle);

            // Saved before the player is moved next to the NPC; both exit paths restore it.
            storedPosition = transform.position;

            //get npc actor as talker component from our current interior npc component
            GameObject actor = talker.GetActorObject();

            //get npc sprite position and current player avatar sprite 
            transform.position = actor.transform.position + new Vector3(-2f, 0f, 0f);

            BoxCollider2D actorCollider = actor.GetComponent<BoxCollider2D>();
            SpriteRenderer avatarSpriteRenderer = avatar.GetComponent<SpriteRenderer>();

            Vector3 newPosition;
            //calculate the new player avatar position: it should be above npc sprite
            if (avatarSpriteRenderer != null && actorCollider != null)
            {
                // The y offset is the NPC collider's height minus the avatar sprite's height.
                Bounds avatarBounds = avatarSpriteRenderer.sprite.bounds;
                Bounds actorBounds = actorCollider.bounds;
                // Example: an NPC collider 30 units tall and an avatar sprite 20 units tall give a
                // shift of (1, 10, 0).
                newPosition = new Vector3(1f, actorBounds.size.y - avatarBounds.size.y, 0f);
            }
            else if (avatarSpriteRenderer != null)
            {
                Bounds avatarBounds = avatarSpriteRenderer.sprite.bounds;
                newPosition = new Vector3(1f, -avatarBounds.size.y, 0f);
            }
            else
            {
                newPosition = Vector3.right;
            }
            //move player avatar sprite 
            transform.Translate(newPosition);

            if (talker == null)
            {
                ChangeState(PlayerState.Idle);
                return;
            }

            CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
            talker.EnterConversation();
            string conversation = talker.GetConversation();
            // The avatar's sorting order is saved before any change, and both exit paths restore
            // it.
            lastSortingOrder = avatarSpriteRenderer.sortingOrder;
            // In a phone booth the player stays visible: auto sorting is off, the avatar is drawn
            // one order above the booth, and it is shifted by (2, -4). Anywhere else the avatar is
            // hidden.
            if (interior.phoneBoothRenderer != null)
            {
                autoSort.enabled = false;
                avatarSpriteRenderer.sortingOrder = interior.phoneBoothRenderer.sortingOrder + 1;
                transform.position += new Vector3(2f, -4f, 0f);
            }
            else
            {
                // Hide the player sprite
                avatar.SetActive(false);
            }

            if (interior != null)
            {
                // The attached event's level is reset to 0 on every visit.
                interior.attachedEvent.level = 0;
                interior.ShowInterior(true);
                interior.InitInteriorActors(conversations.GetConversationActors(conversation));
                if (InteriorsManager.interiorDefaults.ContainsKey(interior.name))
                {
                    // Interiors marked darken in the InteriorsManager defaults turn on the
                    // interior shadow, and the exit paths turn it off.
                    if (InteriorsManager.interiorDefaults[interior.name].darken)
                    {
                        interiorShadow.SetActive(true);
                    }
                }
                isInteriorHidden = false;
            }

            if (InteriorsManager.interiorDefaults.ContainsKey(interior.name)) Globals.Rewards(InteriorsManager.interiorDefaults[interior.name].enterRewards);
            // The interior is passed as the talkable only when it has an interior object;
            // otherwise null is passed.
            conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, actor, conversation, interior.interiorObject == null ? (ITalkable)null : interior);

            Notebook.Hide();
        }
    }

    /// <summary>
    /// Tears down an interior like Interior_Exit but does not stop the conversation, open the door
    /// or change state, so the caller decides what comes next.
    /// </summary>
    public void ForceInteriorQuit()
    {
        interior.RemoveInteriorActors();
        interior.ShowInterior(false);
        isInteriorHidden = true;
        avatar.SetActive(false);
        interiorShadow.SetActive(false);

        if (InteriorsManager.interiorDefaults.ContainsKey(interior.name)) Globals.Rewards(InteriorsManager.interiorDefaults[interior.name].exitRewards);
        StopAutoAnimate = false;
        Belt.Instance.IsActive = true;

        isInteriorHidden = false;
        isRunIndicatorHidden = false;

        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);

        if (talker != null)
        {
            talker.ExitConversation();
            talker = null;
        }

        transform.position = storedPosition;
        avatar.SetActive(true);
        avatar.GetComponent<SpriteRenderer>().sortingOrder = lastSortingOrder;
        autoSort.enabled = true;
    }

    /// <summary>
    /// After the talk ends, the interior is marked hidden and Globals.Sleep is set; Game.Update
    /// counts it down. Only when it reaches 0 does the player return to Idle,
    /// and a pending Arrestee is arrested next to them. The inner check is always true here, so
    /// Sleep becomes 150 + 500 = 650.
    /// </summary>
    void Interior_Tick()
    {
        // The goto marker stays hidden while the player is inside.
        if (gotoMarker.gameObject.activeInHierarchy)
        {
            gotoMarker.gameObject.SetActive(false);
        }

        if (!conversations.TalkInProgress)
        {
            if (!isInteriorHidden)
            {
                isInteriorHidden = true;
                if (Globals.Sleep == 0)
                {
                    Globals.Sleep = 150;
                    if (isInteriorHidden)
                    {
                        Globals.Sleep += 500;
                    }
                }
            }
        }

        if (isInteriorHidden && Globals.Sleep == 0)
        {
            ChangeState(PlayerState.Idle);
            if (!string.IsNullOrEmpty(Arrestee))
            {
                var people = Game.Instance.people;
                var actor = people.GetActor(Arrestee);
                var go = people.GetPerson(actor);
                go.transform.position = Game.DrawRandomVectorNearToPosition(transform.position, 1, 1);
                Arrestee = null;
                Arrest(go, true);
            }
        }
    }

    int lastSortingOrder;
    /// <summary>
    /// Applies the same skip test as Interior_Enter, so an interior skipped on entry has nothing to
    /// undo here. Otherwise the talk is stopped, the interior and its actors are removed, exit
    /// rewards are granted, the door opens, and the player returns to the saved position and
    /// sorting.
    /// </summary>
    void Interior_Exit()
    {
        if (interior != null && interior.attachedEvent == null) return;

        Game.Instance.conversations.TalkStop();

        interior.RemoveInteriorActors();
        interior.ShowInterior(false);
        avatar.SetActive(false);
        interiorShadow.SetActive(false);

        if (InteriorsManager.interiorDefaults.ContainsKey(interior.name)) Globals.Rewards(InteriorsManager.interiorDefaults[interior.name].exitRewards);
        StopAutoAnimate = false;
        Belt.Instance.IsActive = true;

        isInteriorHidden = false;
        isRunIndicatorHidden = false;

        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);

        if (talker != null)
        {
            talker.ExitConversation();
            talker = null;
        }

        interior.OpenDoor();

        transform.position = storedPosition;
        avatar.SetActive(true);
        avatar.GetComponent<SpriteRenderer>().sortingOrder = lastSortingOrder;
        autoSort.enabled = true;
    }

    /// <summary>
    /// Looked up again on each playable scene load; IntercomAbort allows it to be null.
    /// </summary>
    public Intercom intercom;
    Vector3 storedPosition;
    InteriorNPC interior;
    /// <summary>
    /// False while the interior is shown. Interior_Tick sets it once the talk has ended and uses it
    /// to wait for Globals.Sleep.
    /// </summary>
    bool isInteriorHidden = false;
    /// <summary>
    /// The current conversation partner, shared by Talk, Interior and EventRadioCalled. Each of
    /// their exits calls ExitConversation on it and clears it.
    /// </summary>
    ITalkable talker;
    /// <summary>
    /// Conversation that NonEventRadioCalled_Enter plays, with Other as the partner.
    /// </summary>
    public string nonEventRadioConversationId;
    /// <summary>
    /// With auto approach on, a partner whose name differs from ApproachTarget's is replaced by the
    /// approach target. A partner without ITalkable ends in Idle; otherwise a pending Arrestee is
    /// cleared and the talk starts. The idle animation and hiding the notebook apply in every case
    /// except a missing Other.
    /// </summary>
    void Talk_Enter()
    {
        if (Other == null)
        {
            Debug.LogWarning("[Player] Other is null");
            ChangeState(PlayerState.Idle);
            Notebook.Hide();
            return;
        }
        if (IsAutoApproachEnabled)
        {
            if (Other.name != ApproachTarget.name)
            {
                Debug.LogWarningFormat("[Player] Current target is different than approached one.");
                Other = ApproachTarget;
            }
        }

        talker = Other.GetComponent<InterfaceBase>() as ITalkable;
        if (talker == null)
        {
            ChangeState(PlayerState.Idle);
        }
        else
        {
            Arrestee = null;
            CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
            talker.EnterConversation();
            conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, talker.GetConversation());
        }

        PlayAnimation(Animations.Idle);
        Notebook.Hide();
    }

    void Talk_Tick()
    {
        if (!conversations.TalkInProgress)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    void Talk_Exit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        IsAutoApproachEnabled = false;
        if (talker != null)
        {
            talker.ExitConversation();
            talker = null;
        }
    }

    /// <summary>
    /// When Other is null the talker field is left as it is. Each exit clears it, so this normally
    /// means no talker and a return to Idle.
    /// </summary>
    void EventRadioCalled_Enter()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
        PlayAnimation(Animations.Idle);
        if (Other != null)
        {
            talker = Other.GetComponent<InterfaceBase>() as ITalkable;
        }
        if (talker == null)
        {
            ChangeState(PlayerState.Idle);
            return;
        }
        talker.EnterConversation();
        conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, talker.GetConversation());
    }

    void EventRadioCalled_Tick()
    {
        if (!conversations.TalkInProgress)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    void EventRadioCalled_Exit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        if (talker != null)
        {
            talker.ExitConversation();
            talker = null;
        }
    }

    /// <summary>
    /// Plays the configured non-event radio conversation with Other; without Other the player goes
    /// idle.
    /// </summary>
    void NonEventRadioCalled_Enter()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
        PlayAnimation(Animations.Idle);
        if (Other == null)
        {
            ChangeState(PlayerState.Idle);
            return;
        }

        conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, nonEventRadioConversationId);
    }

    void NonEventRadioCalled_Tick()
    {
        if (!conversations.TalkInProgress)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Other is cleared on exit, so a later radio call needs a new partner.
    /// </summary>
    void NonEventRadioCalled_Exit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        Other = null;
    }

    /// <summary>
    /// Last target sent to the agent; Move_Tick compares destination with it to detect a new click.
    /// </summary>
    Vector3 currentDestination;

    /// <summary>
    /// Enters Talk whether or not the agent reached the target.
    /// </summary>
    void ApproachCallback(bool reached)
    {
        ChangeState(PlayerState.Talk);
    }

    /// <summary>
    /// Walks to destination at the current speed and starts talking on arrival, through
    /// ApproachCallback.
    /// </summary>
    void Approach_Enter()
    {
        UpdateSpeed();
        agent.maxSpeed = currentSpeed;
        agent.SetDestination(destination, ApproachCallback);
        currentDestination = destination;
        StopAutoAnimate = false;
    }

    void Approach_Tick()
    {
        MovementAnimationsUpdate();
    }

    /// <summary>
    /// The agent is stopped whether the approach finished or was interrupted.
    /// </summary>
    void Approach_Exit()
    {
        agent.Stop();
    }

    /// <summary>
    /// ChangeState runs the new state's Enter before the reset below, so that Enter still reads the
    /// stateWhenReached that led to it.
    /// </summary>
    void DestinationCallback(bool reached)
    {
        ChangeState(stateWhenReached);
        stateWhenReached = PlayerState.Idle;
    }

    /// <summary>
    /// Running doubles playerSpeed. Otherwise Stamina scales it per 10 points, by speedUpFactor
    /// above zero and by slowDownFactor below zero. Examples with playerSpeed 50: Stamina 5 gives
    /// 50 * (1 + 0.5 * 0.3) = 57.5, Stamina -5 gives 50 * (1 - 0.5 * 0.6) = 35, and running gives
    /// 100.
    /// </summary>
    public void UpdateSpeed()
    {
        if (run)
        {
            currentSpeed = playerSpeed * 2f;
        }
        else
        {
            if (Globals.Stamina == 0)
            {
                currentSpeed = playerSpeed;
            }
            else if (Globals.Stamina > 0)
            {
                currentSpeed = playerSpeed * (1f + ((float)Globals.Stamina / 10.0f) * speedUpFactor);
            }
            else
            {
                currentSpeed = playerSpeed * (1f + ((float)Globals.Stamina / 10.0f) * slowDownFactor);
            }
        }
    }

    /// <summary>
    /// Recomputes the speed and applies it to the agent. It is called on every Move and
    /// WaitForPoliceman tick, so stamina or run changes take effect at once.
    /// </summary>
    void SetSpeed()
    {
        UpdateSpeed();
        agent.maxSpeed = currentSpeed;
    }

    /// <summary>
    /// Also moves the goto marker, which Update keeps on destination while the marker is visible.
    /// </summary>
    void SetDestination()
    {
        agent.SetDestination(destination, DestinationCallback);
        currentDestination = destination;
        gotoMarker.transform.position = destination;
    }

    /// <summary>
    /// Applies the speed and the path. If the click hit a TimeStopper trigger, timeStopped is
    /// recorded and Game.PauseTime(false) is called; Move_Exit calls it again and clears the flag.
    /// In recording mode the goto marker stays hidden.
    /// </summary>
    void Move_Enter()
    {
        SetSpeed();
        SetDestination();
        if (!GameSettings.RecordingMode)
        {
            gotoMarker.gameObject.SetActive(true);
        }
        if (timeStopper)
        {
            timeStopped = true;
            Game.Instance.PauseTime(false);
            Debug.Log("[Player] Time Stopper - time paused");
        }
    }

    ISelectable currentSelectable;

    public ISelectable CurrentSelectable
    {
        get
        {
            return currentSelectable;
        }
        // Null unselects and clears the current selection. A non-null value is taken only when
        // nothing is selected, so switching needs a null first, which CheckForInput supplies.
        set
        {
            if (value == null)
            {
                if (currentSelectable != null)
                {
                    currentSelectable.UnSelect();
                    currentSelectable = value;
                }
            }
            else
            {
                if (currentSelectable == null)
                {
                    currentSelectable = value;
                    currentSelectable.Select();
                }
            }
        }
    }

    /// <summary>
    /// RUN_TIME plus 0.2 s per Stamina point, never below 2. Stamina 5 gives 5 s; Stamina -15 gives
    /// 1, which is raised to 2.
    /// </summary>
    private float GetAdjustedRunTime()
    {
        return Mathf.Max(Player.RUN_TIME + 0.2f * Globals.Stamina, 2);
    }

    /// <summary>
    /// RUN_COOLDOWN minus 0.2 s per Stamina point, kept within 0.2 to 2. Stamina 5 gives 0, which
    /// is raised to 0.2; Stamina -5 gives 2.
    /// </summary>
    private float GetAdjustedRunCooldown()
    {
        return Mathf.Clamp(Player.RUN_COOLDOWN - 0.2f * Globals.Stamina, 0.2f, 2);
    }

    /// <summary>
    /// While true, MovementAnimationsUpdate does nothing, so a state can keep its own animation.
    /// </summary>
    public bool StopAutoAnimate { get; set; }

    /// <summary>
    /// Sprint gauge shown by the run indicator, clamped to 0..1 on every write.
    /// </summary>
    private float RunIndicatorValue
    {
        get
        {
            return runIndicatorValue;
        }
        set
        {
            runIndicatorValue = Mathf.Clamp(value, 0, 1);
        }
    }


    /// <summary>
    /// MovementAnimationsUpdate sets it from the undamped heading, and Winded_Enter uses it to pick
    /// a side.
    /// </summary>
    public MoveDirection lastHorizontalDir = MoveDirection.Left;


    /// <summary>
    /// Result of the latest HitIt call. Click handling and DetectTriggers share it, and each call
    /// replaces the previous hits.
    /// </summary>
    private class UnderCursor
    {
        public RaycastHit2D[] hits;
        public Vector2 cursor;
    }

    private UnderCursor underCursor = new UnderCursor();

    /// <summary>
    /// Smooths the movement heading used to choose the animation, with a tolerance of 3.
    /// </summary>
    private DampedAngle _dampedHeading = new DampedAngle { Tolerance = 3.0f };

    /// <summary>
    /// Picks a walk or run clip from the move vector. Speeds above 75 use run clips at half rate:
    /// with playerSpeed 50, a sprint at 100 plays at 100 / 50 / 2 = 1 times animationSpeed, and a
    /// walk at 57.5 plays at 1.15. The heading, in Atan2 degrees with 0 pointing right, picks a
    /// sector: -135 to -45 is front, -45 to 45 is right, 45 to 135 is back, and the rest is left.
    /// </summary>
    void MovementAnimationsUpdate()
    {
        if (StopAutoAnimate) return;

        Vector3 velocity = moveVector.GetMoveVector;
        speed = 1f;

        if (velocity.magnitude > 0)
        {
            bool fastSpeed = currentSpeed > 75f;
            speed = currentSpeed / playerSpeed * animationSpeed / (fastSpeed ? 2 : 1);

            // Heading angle
            _dampedHeading.SetDirect(Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg);
            var heading = _dampedHeading.Damped;

            if (heading < -135)
            {
                lastAnimState = fastSpeed ? Animations.RunLeft : Animations.WalkLeft;
            }
            else if (heading < -45)
            {
                lastAnimState = fastSpeed ? Animations.RunFront : Animations.WalkFront;
            }
            else if (heading < 45)
            {
                lastAnimState = fastSpeed ? Animations.RunRight : Animations.WalkRight;
            }
            else if (heading < 135)
            {
                lastAnimState = fastSpeed ? Animations.RunBack : Animations.WalkBack;
            }
            else
            {
                lastAnimState = fastSpeed ? Animations.RunLeft : Animations.WalkLeft;
            }

            // Left or right facing uses the undamped angle: more than 90 degrees either way counts
            // as left.
            var facing = _dampedHeading.Direct;
            if (facing < -90)
            {
                lastHorizontalDir = MoveDirection.Left;
            }
            else if (facing < 90)
            {
                lastHorizontalDir = MoveDirection.Right;
            }
            else
            {
                lastHorizontalDir = MoveDirection.Left;
            }
        }
        else
        {
            lastAnimState = Animations.Idle;
        }

        // The clip changes only when the wanted one isn't already playing, and only then is the
        // animator speed set. PlayAnimation plays at speed 1, and the line after overrides that.
        var stateHash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        if (animations[lastAnimState] != stateHash)
        {
            PlayAnimation(lastAnimState);
            animator.speed = speed;
        }
    }

    /// <summary>
    /// Short range in world units for highlighting and detaining; CheckMeter_Enter also uses it as
    /// a screen offset.
    /// </summary>
    [HideInInspector]
    public const float ARREST_RANGE_SHORT = 50;
    [HideInInspector]
    public const float ARREST_RANGE_LONG = 200;

    /// <summary>
    /// The person being arrested. Arrest sets it, and ArrestJumpCallback calls ArrestableDetained
    /// on it again.
    /// </summary>
    private IArrestable currentArrestable;
    /// <summary>
    /// True when the current arrest came from an interior; it suppresses the star cloud.
    /// </summary>
    private bool interiorArrest;

    /// <summary>
    /// The car picked in ChooseCarForTicket_Tick, reset to null on each entry to that state.
    /// </summary>
    [HideInInspector]
    public Car chosenCar;
    /// <summary>
    /// Time of the previous click, used for the 0.5 s double-click run check.
    /// </summary>
    private float lastClickTime;
    private static string[] squadCarConversations = new string[1] { "m_call_squadcar" };

    private Player.Animations currentWindedAnim;
    /// <summary>
    /// Seconds of Winded left. It is set to half the adjusted cooldown when a sprint is used up,
    /// and RunUpdate holds the Winded state while it is above zero.
    /// </summary>
    private float windedCooldown;
    private Player.Animations lastAnimState;

    /// <summary>
    /// Recovery progress in seconds, from 0 up to the adjusted cooldown.
    /// </summary>
    private float runtimeCooldown;
    private ParkingMeterDisplay parkingMeterDisplay;

    private bool areHandcuffsGlowed;
    /// <summary>
    /// Nearest arrestable from the last scan, or null; Detain acts on it.
    /// </summary>
    private IArrestable lastNearestArrestable;
    public bool isRunIndicatorHidden;
    public ParkingSlot lastParkingSlot;
    /// <summary>
    /// Slot chosen for towing or reporting; CallTowCar reads its rewards.
    /// </summary>
    private ParkingSlot towParkingSlot;
    private RectTransform slotMenuTransform;

    public WantedNPC wanted;

    /// <summary>
    /// Names of the trigger colliders under the player, refreshed each frame by DetectTriggers;
    /// unused entries are null.
    /// </summary>
    public string[] activeTriggers = new string[MAX_TRIGGERS];
    public const int MAX_TRIGGERS = 16;
    private bool timeStopper;
    private bool timeStopped;
    private Robbery robbery;

    /// <summary>
    /// Adds an offset to the player's position, chosen by which side of the player the given
    /// position lies on.
    /// </summary>
    public Vector3 GetApproachVector(Vector3 position)
    {
        Vector3 playerPosition = Game.PlayerTransform.position;
        if (position.x >= playerPosition.x)
        {
            return playerPosition + approachVectors[1];
        }
        return playerPosition + approachVectors[0];
    }

    #region towing
    /// <summary>
    /// Refuses while a tow is already under way and shows a message for 2 seconds.
    /// </summary>
    public void TowBtnHandler()
    {
        if (TrafficManager.Instance.IsTowing)
        {
            Game.Instance.guiHelpers.ShowMessage(Strings.GetCodeString("M_TOW_IN_PROGRESS"), 2f);
        }
        else
        {
            ChangeState(PlayerState.ChooseCarForTow);
        }
    }

    /// <summary>
    /// Outlines towable cars; when none can be outlined, the player goes back to Idle.
    /// </summary>
    void ChooseCarForTow_Enter()
    {
        PlayAnimation(Animations.Idle);
        if (!CarManager.Instance.TrySetOutlineOnCarsForTow()) ChangeState(PlayerState.Idle);
    }

    void ChooseCarForTow_Tick()
    {
        if (Input.GetMouseButtonDown(0))
        {
            HitIt(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            if (underCursor.hits.Length > 0)
            {
                bool foundAtLeastOne = false;
                for (int i = 0; i < underCursor.hits.Length; i++)
                {
                    RaycastHit2D element = underCursor.hits[i];
                    if (element.collider != null && element.collider.tag == "ParkingSlot")
                    {
                        Other = element.collider.gameObject;
                        towParkingSlot = Other.transform.GetComponent<ParkingSlot>();
                        if (!towParkingSlot.parkedCar.CanBeTowed()) {
                            ChangeState(PlayerState.Idle);
                            return;
                        }
                        if (towParkingSlot.trafficCar.slot.driver.CurrentState == DriverNPCState.Return)
                        {
                            Globals.SetDailyFlag("m_driver_return");
                            ChangeState(PlayerState.Idle);
                            return;
                        }
                        towParkingSlot.parkedCar.isReadyForTow = true;

                        string address = string.Format(Strings.GetCodeString("M_TOW_NEEDED"), towParkingSlot.address);
                        conversations.UpdateLine("m_call_towtrack", 1, address);
                        conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "m_call_towtrack");

                        TrafficManager.Instance.IsTowing = true;
                        towParkingSlot.parkedCar.isTowed = true;
                        Game.Instance.trafficManager.RemoveCarWithTicket(towParkingSlot.parkedCar.gameObject);
                        StartCoroutine(CallTowCar(3, towParkingSlot, 0.5f));
                    }
                }
                if (!foundAtLeastOne)
                {
                    ChangeState(PlayerState.Idle);
                }
            }
            else
            {
                ChangeState(PlayerState.Idle);
            }
        }
    }

    void ChooseCarForTow_Exit()
    {
        Game.Instance.guiHelpers.HideMessage();
        CarManager.Instance.HideOutlines();
    }


    /// <summary>
    /// Grants the tow rewards, then waits until no other call holds the parking lane. It claims the
    /// lane by stopping it and clears unseen cars. Once the lane is empty, it waits delay seconds
    /// more and calls the tow car, unless the traffic manager is gone by then.
    /// </summary>
    IEnumerator CallTowCar(float delay, ParkingSlot slot, float repeatRate)
    {
        TrafficManager tm = TrafficManager.Instance;
        slot.isTowCarComing = true;
        Globals.Rewards(towParkingSlot.parkedCar.info.towRewards);
        while (tm.IsParkingLaneStopped)
        {
            yield return new WaitForSeconds(repeatRate);
        }

        tm.IsParkingLaneStopped = true;
        tm.DisposeUnseenCars();

        while (!tm.IsParkingLaneEmpty())
        {
            yield return new WaitForSeconds(repeatRate);
        }
        yield return new WaitForSeconds(delay);
        if (TrafficManager.Instance != null)
        {
            TrafficManager.Instance.CallTowCar(slot);
        }
    }
    #endregion

    #region arresting
    /// <summary>
    /// Detaining allows 1.5 times the short range, that is 75 units, so a target highlighted at up
    /// to 50 can move a little before the click.
    /// </summary>
    public void Detain()
    {
        if (lastNearestArrestable != null) {
            if (Vector2.Distance(lastNearestArrestable.arrestableObject.transform.position, transform.position) > ARREST_RANGE_SHORT * 1.5)
                return; // Too far away to detain
            Arrest(lastNearestArrestable.arrestableObject);
            UnHighlightArrestables();
        }
    }

    /// <summary>
    /// Highlights every arrestable person in short range and makes each one flee faster. With none
    /// in range, the player goes idle and false is returned.
    /// </summary>
    bool TryHighlightArrestables()
    {
        var actors = GetNearestArrestables(0, ARREST_RANGE_SHORT);
        for (var i = 0; i < actors.Count; ++i)
        {
            var arrestable = actors[i];
            var actor = arrestable.arrestableObject.GetComponent<Actor>();
            actor.Highlight();
            arrestable.FleeFaster();
        }
        if (actors.Count == 0)
        {
            ChangeState(PlayerState.Idle);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Works on a copy of Game's highlighted actors and skips destroyed entries. Each arrestable's
    /// handcuffs icon turns red, and then the shared list is cleared.
    /// </summary>
    void UnHighlightArrestables()
    {
        if (Game.Instance.highlightedActors == null || Game.Instance.highlightedActors.Count == 0) return;
        var list = new List<Actor>(Game.Instance.highlightedActors);
        for (var i = 0; i < list.Count; ++i)
        {
            if (list[i] == null) continue;
            var actor = list[i];
            actor.UnHighlight();
            var arrestable = actor.GetComponent<IArrestable>();
            if (arrestable != null)
            {
                actor.GetComponent<IArrestable>().SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);
            }
        }
        Game.Instance.highlightedActors.Clear();
    }

    /// <summary>
    /// Runs 2 seconds after an arrest, through Invoke.
    /// </summary>
    void ArrestMessages()
    {
        conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, gameObject, Globals.RandomElement(squadCarConversations));
    }

    /// <summary>
    /// Name of a person to arrest once an interior visit or a change to the reusable list allows
    /// it; HandlerOnReusableChanged and Interior_Tick consume it.
    /// </summary>
    public string Arrestee { get; set; }

    void Arrest(GameObject actor, bool isInterior = false)
    {

        if (!Globals.GlobalVariables.ContainsKey("achv_arrest")) Globals.SetGlobalVariable("achv_arrest", 0);
        Globals.GlobalVariables["achv_arrest"]++;

        interiorArrest = isInterior;

        PlayAnimation(Animations.Idle);
        currentArrestable = actor.GetComponent<IArrestable>();
        if (currentArrestable == null)
        {
            if (!isInterior) return;
            var shopper = actor.AddComponent<ShoplifterNPC>();
            shopper.enabled = true;
            shopper.Init();
            currentArrestable = shopper;
        }

        currentArrestable.ArrestableDetained();
        underArrest = actor;
        conversations.Say(Strings.GetCodeString("M_UNDER_ARREST"));
        Invoke("ArrestMessages", 2f);
        ChangeState(PlayerState.WaitForPoliceman);
    }

    /// <summary>
    /// The player leaps onto the target with a baton swing. batonAnimMod is the distance / 100, at
    /// least 0.3. At 50 units the clip plays at speed 2 and the leap lasts 0.4 s; at 20 units the
    /// clip plays at 1 / 0.3 and the leap lasts 0.24 s.
    /// </summary>
    void WaitForPoliceman_Enter()
    {
        Vector3 underArrestPosition = underArrest.transform.position;
        agent.SetDestination(new Vector2(underArrestPosition.x, underArrestPosition.y));
        StopAutoAnimate = true;
        batonAnimMod = Vector2.Distance(transform.position, underArrestPosition) / 100f;
        if (batonAnimMod < 0.3f) batonAnimMod = 0.3f;
        Animations batonAnim = Animations.Idle;
        // Angle measured clockwise from world up: a target to the right gives 90 and BatonRight,
        // one below gives 180 and BatonUp, and one slightly off straight up gives a value near 0
        // or 360 and BatonDown.
        float angle = 360f - Quaternion.FromToRotation(Vector3.up, underArrestPosition - transform.position).eulerAngles.z;
        if (angle >= 135 && angle < 225)
        {
            batonAnim = Animations.BatonUp;
        }
        else if (angle >= 45 && angle < 135)
        {
            batonAnim = Animations.BatonRight;
        }
        else if (angle >= 315 && angle < 360)
        {
            batonAnim = Animations.BatonDown;
        }
        else if (angle >= 0 && angle < 45)
        {
            batonAnim = Animations.BatonDown;
        }
        else if (angle >= 225 && angle < 315)
        {
            batonAnim = Animations.BatonLeft;
        }
        PlayAnimation(batonAnim, 1f / batonAnimMod);
        float dist = Vector2.Distance(transform.position, underArrestPosition);
        float time = 0.8f * batonAnimMod;
        Go.to(transform, time, new GoTweenConfig()
            .position(new Vector2(underArrestPosition.x, underArrestPosition.y), false)
            .onComplete(c => ArrestJumpCallback(dist))
            .setEaseType(GoEaseType.Linear));

        // The police car is called to the middle slot nearest the target after a 5-second delay,
        // and the belt stays off until WaitForPoliceman_Exit.
        GameObject slot = TrafficManager.Instance.FindNearestMiddleSlot(underArrestPosition);
        TrafficManager.Instance.IsArresting = true;
        StartCoroutine(CallPoliceCar(5f, slot, 0.5f));

        Belt.Instance.IsActive = false;
    }

    float batonAnimMod = 0.65f;

    /// <summary>
    /// At the end of the leap, the target drops 6 units lower if that point is on the walkmesh, and
    /// the player steps 5 units up and right of it. The star cloud appears 15 units above the
    /// target, and only for street arrests.
    /// </summary>
    void ArrestJumpCallback(float dist)
    {
        Vector2 newPos = new Vector2(underArrest.transform.position.x, underArrest.transform.position.y - 6f);
        if (walkmesh.PointIsValid(newPos))
        {
            agent.SetDestination(new Vector2(newPos.x + 5f, newPos.y + 5f));
            underArrest.transform.position = newPos;
            if (!interiorArrest) CreateArrestCloud(new Vector2(newPos.x, newPos.y + 15f)); // Send flying cloud of stars only if the target is on the ground
        }
        else
        {
            if (!interiorArrest) CreateArrestCloud(new Vector2(underArrest.transform.position.x, underArrest.transform.position.y + 15f));
        }
        currentArrestable.ArrestableDetained();
        PlayAnimation(Animations.Idle);
    }

    public GameObject arrestCloudPrefab;

    /// <summary>
    /// The cloud follows the target as its child at 1.25 scale and is drawn 750 orders above it. It
    /// plays the arrest sound and is destroyed after 1.5 seconds.
    /// </summary>
    void CreateArrestCloud(Vector2 position)
    {
        GameObject cloud = Instantiate(arrestCloudPrefab);
        cloud.transform.SetParent(underArrest.transform);
        cloud.transform.localScale = Vector3.one * 1.25f;
        cloud.transform.position = position;
        cloud.GetComponent<SpriteRenderer>().sortingOrder = underArrest.GetComponent<SpriteRenderer>().sortingOrder + 750;
        Sounds.PostEvent("Play_Arrest", gameObject);
        Destroy(cloud, 1.5f);
    }

    /// <summary>
    /// StopAutoAnimate stays true from Enter, so MovementAnimationsUpdate returns at once and the
    /// baton clip is not replaced.
    /// </summary>
    void WaitForPoliceman_Tick()
    {
        SetSpeed();
        MovementAnimationsUpdate();
    }

    void WaitForPoliceman_Exit()
    {
        Belt.Instance.IsActive = true;
        StopAutoAnimate = false;
    }

    /// <summary>
    /// Uses the same lane handling as CallTowCar, except that the delay comes before waiting for
    /// the lane to empty.
    /// </summary>
    IEnumerator CallPoliceCar(float delay, GameObject slot, float repeatRate)
    {
        TrafficManager tm = TrafficManager.Instance;
        while (tm.IsParkingLaneStopped)
        {
            yield return new WaitForSeconds(repeatRate);
        }

        tm.IsParkingLaneStopped = true;
        tm.DisposeUnseenCars();
        yield return new WaitForSeconds(delay);

        while (!tm.IsParkingLaneEmpty())
        {
            yield return new WaitForSeconds(repeatRate);
        }
        TrafficManager.Instance.CallPoliceCar(slot);
    }
    #endregion

    #region ticketing
    public void ActivateTicket()
    {
        ChangeState(PlayerState.ChooseCarForTicket);
    }

    /// <summary>
    /// Outlines ticketable cars and forgets any earlier choice.
    /// </summary>
    void ChooseCarForTicket_Enter()
    {
        PlayAnimation(Animations.Idle);
        CarManager.Instance.SetOutlineOnCarsForTicket();
        chosenCar = null;
    }

    /// <summary>
    /// On a click, the first ParkingSlot under the cursor becomes the target, with FillOutTicket as
    /// the state on arrival. A ticketable car whose driver is not returning is chosen. More than 5
    /// units away the player walks there; closer, the form opens at once unless the slot is empty.
    /// A car that can't be ticketed, or a click on nothing, ends in Idle.
    /// </summary>
    private void ChooseCarForTicket_Tick()
    {
        bool foundAtLeastOne = true;
        if (Input.GetMouseButtonDown(0))
        {
            HitIt(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            if (underCursor.hits.Length > 0)
            {
                bool foundSomething = false;
                for (int i = 0; i < underCursor.hits.Length; i++)
                {
                    RaycastHit2D element = underCursor.hits[i];
                    if (element.collider != null && element.collider.tag == "ParkingSlot")
                    {
                        IClickable clickable = element.collider.gameObject.GetComponent<InterfaceBase>() as IClickable;
                        destination = clickable.GetDestination(walkmesh);
                        stateWhenReached = PlayerState.FillOutTicket;
                        Other = element.collider.gameObject;
                        lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();
                        if (lastParkingSlot.parkedCar.CanBeTicketed())
                        {
                            if (lastParkingSlot.trafficCar.slot.driver.CurrentState == DriverNPCState.Return)
                            {
                                Globals.SetDailyFlag("m_driver_return");
                                ChangeState(PlayerState.Idle);
                                return;
                            }
                            chosenCar = lastParkingSlot.parkedCar;
                            float dist = Vector3.Distance(PlayerTransform.position, destination);
                            if (dist > 5f)
                            {
                                SetMovingState();
                            }
                            else
                            {
                                if (!lastParkingSlot.IsFull) stateWhenReached = PlayerState.Idle;
                                ChangeState(stateWhenReached);
                                stateWhenReached = PlayerState.Idle;

                            }
                            foundSomething |= foundAtLeastOne;
                            break;
                        }
                        else
                        {
                            ChangeState(PlayerState.Idle);
                        }
                    }
                }
                if (!foundSomething)
                {
                    ChangeState(PlayerState.Idle);
                }

            }
            else
            {
                ChangeState(PlayerState.Idle);
            }
        }
    }

    void ChooseCarForTicket_Exit()
    {
        Game.Instance.guiHelpers.HideMessage();
        CarManager.Instance.HideOutlines();
    }
    #endregion

    /// <summary>
    /// A linecast from a point to itself returns every collider that contains that point, after z
    /// is dropped.
    /// </summary>
    void HitIt(Vector3 clickPoint)
    {
        clickPoint.z = 0;
        underCursor.cursor = new Vector2(clickPoint.x, clickPoint.y);
        underCursor.hits = Physics2D.LinecastAll(underCursor.cursor, underCursor.cursor);
    }

    /// <summary>
    /// Walking can start only from Idle or from choosing a car for a ticket. While already in Move,
    /// Move_Tick picks up the new destination.
    /// </summary>
    void SetMovingState()
    {
        if (currentState.CompareTo(PlayerState.Idle) == 0 ||
            currentState.CompareTo(PlayerState.ChooseCarForTicket) == 0)
        {
            ChangeState(PlayerState.Move);
        }
    }

    /// <summary>
    /// Input is ignored while paused, during a cutscene, outside the camera viewport or over UI. A
    /// click, or T when teleportation is enabled, is handled. A click on street only, with no
    /// parking slot, is ignored.
    /// </summary>
    void CheckForInput()
    {
        if (Game.IsPaused) return;
        if (CutsceneManager.IsActive) return;

        Vector3 clickPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (!Game.Instance.gameCamera.IsVectorInsideViewport(clickPoint)) return;

        if (Input.GetMouseButtonDown(0) || (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T)))
        {
            if (EventSystem.current.IsPointerOverGameObject()) return;

            RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 100f);
            if (hits.Length > 0)
            {
                if (hits.Any(h => h.collider.tag == "Street"))
                {
                    if (!hits.Any(h => h.collider.tag == "ParkingSlot")) return;
                }
            }

            // A second click within 0.5 s, while already moving and able to run, starts a sprint;
            // any other click walks.
            if (Time.time - lastClickTime < 0.5f && canRun && CurrentState == PlayerState.Move)
            {
                run = true;
            }
            else
            {
                run = false;
            }
            lastClickTime = Time.time;
            timeStopper = false;

            HitIt(clickPoint);
            if (underCursor.hits.Length > 0)
            {
                // The first clickable InterfaceBase under the cursor wins. Its destination and
                // target state are taken, the selection moves to it if it is selectable, and it
                // becomes Other. Within 5 units its state is entered at once; further away, the
                // player walks.
                for (int i = 0; i < underCursor.hits.Length; i++)
                {
                    RaycastHit2D element = underCursor.hits[i];
                    // A TimeStopper trigger under the click makes the next Move_Enter record a
                    // time stop.
                    if (element.collider.isTrigger && element.collider.tag == "TimeStopper")
                    {
                        timeStopper = true;
                    }

                    InterfaceBase item = element.collider.gameObject.GetComponent<InterfaceBase>();
                    if (item == null) continue;

                    IClickable clickable = item as IClickable;
                    if (!clickable.IsClickable) continue;

                    destination = clickable.GetDestination(walkmesh);
                    stateWhenReached = clickable.GetState();
                    CurrentSelectable = null;
                    if (clickable is ISelectable)
                    {
                        CurrentSelectable = item as ISelectable;
                    }
                    Other = item.gameObject;

                    float itemDistance = Vector3.Distance(PlayerTransform.position, destination);
                    if (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T))
                    {
                        transform.position = destination;
                        ChangeState(stateWhenReached);
                        stateWhenReached = PlayerState.Idle;
                        return;
                    }

                    if (itemDistance > 5f)
                    {
                        SetMovingState();
                    }
                    else
                    {
                        ChangeState(stateWhenReached);
                        stateWhenReached = PlayerState.Idle;
                    }
                    return;
                }
            }

            // With no clickable object hit, a valid walkmesh point becomes a plain walk that ends
            // in Idle; an invalid point cancels running.
            if (walkmesh.PointIsValid(underCursor.cursor))
            {
                destination = underCursor.cursor;
                Other = null;
                if (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T))
                {
                    transform.position = destination;
                    ChangeState(PlayerState.Idle);
                }
                else
                {
                    stateWhenReached = PlayerState.Idle;
                    float pointDistance = Vector3.Distance(PlayerTransform.position, destination);
                    if (pointDistance > 5f)
                    {
                        SetMovingState();
                    }
                    CurrentSelectable = null;
                }
            }
            else
            {
                run = false;
            }
        }
    }

    /// <summary>
    /// True only outside skip time, in Idle or Move, and with no active arrestable within 300 units
    /// of the player.
    /// </summary>
    public bool CanTalk
    {
        get
        {
            if (!SkipTime.IsActive)
            {
                if (CurrentState == PlayerState.Idle || CurrentState == PlayerState.Move)
                {
                    activeArrestables = Game.Instance.storyManager.activeArrestableList;
                    if (activeArrestables.Count == 0)
                    {
                        return true;
                    }
                    for (var i = 0; i < activeArrestables.Count; ++i)
                    {
                        if (Game.Instance.PC.GetDistanceToPC(activeArrestables[i].gameObject.transform.position) < 300)
                        {
                            return false;
                        }
                    }
                    return true;
                }

            }
            return false;
        }
    }

    public bool NotBusy
    {
        get
        {
            // Same state test as CanTalk, without the arrestable distance check.
            return !SkipTime.IsActive && (CurrentState == PlayerState.Idle || CurrentState == PlayerState.Move);
        }
    }

    public bool WritingTicket
    {
        get
        {
            return CurrentState == PlayerState.Dispute || CurrentState == PlayerState.FillOutTicket;
        }
    }

    /// <summary>
    /// True only while the player is busy at a parked-car task or menu whose slot is the given one.
    /// </summary>
    public bool SlotInUse(ParkingSlot slot)
    {
        var atParkedCarTask = CurrentState == PlayerState.CheckLights ||
                CurrentState == PlayerState.CheckTires ||
                CurrentState == PlayerState.CheckPlates ||
                CurrentState == PlayerState.SearchCar ||
                CurrentState == PlayerState.PlaceTicket ||
                CurrentState == PlayerState.CheckMeter ||
                CurrentState == PlayerState.ShowSlotMenu ||
                CurrentState == PlayerState.Dispute ||
                CurrentState == PlayerState.FillOutTicket;
        if (atParkedCarTask && lastParkingSlot != null)
        {
            return lastParkingSlot == slot;
        }
        return false;
    }

    /// <summary>
    /// Assigning the state makes StateKitLite run the old state's Exit and the new state's Enter
    /// at once. Code after a ChangeState call in the same method still runs, after them.
    /// </summary>
    public void ChangeState(PlayerState state)
    {
        currentState = state;
    }

    /// <summary>
    /// base.Update runs the current state's Tick first. While the avatar is visible, the run
    /// indicator shows above the player whenever the gauge isn't full, triggers are refreshed and
    /// the sprint is updated. Inside an interior with the avatar hidden, only the sprint is
    /// updated. The O key forces Idle from any state.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (CurrentState != PlayerState.Inactive)
        {
            if (avatar.activeInHierarchy)
            {
                if (RunIndicatorValue != 1 && !isRunIndicatorHidden)
                {
                    runIndicator.gameObject.SetActive(true);
                    runIndicator.value = RunIndicatorValue;
                }
                else
                {
                    runIndicator.gameObject.SetActive(false);
                }
                if (runIndicator.gameObject.activeInHierarchy)
                {
                    Vector3 pos = PlayerTransform.position + new Vector3(0, 30, 0);
                    Vector2 rawPos = RectTransformUtility.WorldToScreenPoint(Camera.main, pos);
                    GUIHelpers.SetAnchoredPosition(runIndicatorRT, rawPos);
                    // Red while running is locked out, white above half, and between red and
                    // orange below half; at 0.25 it is halfway between them.
                    if (!canRun)
                    {
                        runIndicatorFill.color = Color.red;
                    }
                    else if (runIndicator.value > 0.5)
                    {
                        runIndicatorFill.color = Color.white;
                    }
                    else
                    {
                        runIndicatorFill.color = Color.Lerp(Color.red, orange, runIndicator.value * 2);
                    }
                }
                if (CurrentState == PlayerState.ShowSlotMenu)
                {
                    if (lastParkingSlot == null) Debug.LogError("[Player] parkingSlot is null");
                    else
                    {
                        Vector2 rawPos = RectTransformUtility.WorldToScreenPoint(Camera.main, lastParkingSlot.transform.position);
                        GUIHelpers.SetAnchoredPosition(slotMenuTransform, rawPos);
                    }
                }
                DetectTriggers();
                if (gotoMarker.gameObject.activeInHierarchy)
                {
                    gotoMarker.position = destination;
                }
                RunUpdate();
            }
            else
            {
                if (currentState == PlayerState.Interior)
                {
                    runIndicator.gameObject.SetActive(false);
                    RunUpdate();
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.O))
        {
            ChangeState(PlayerState.Idle);
        }
    }

    private Color orange = new Color(1.0f, 0.76f, 0.3f, 1.0f);

	/// <summary>
	/// Per-frame sprint accounting. With Stamina 0 a sprint lasts 4 s and recovery takes 1 s. After
	/// 2 s of running, runTime is 2, the share is 0.5 and runtimeCooldown is 0.5; stopping then
	/// refills back to 4 s in 0.5 s. Running until runTime reaches 0 ends the run, locks running
	/// out, and sets windedCooldown to 0.5 s.
	/// </summary>
	void RunUpdate ()
    {
        if (run)
        {
			// This check fires on the frame after runTime is clamped to 0.
			if (runTime == 0.0f)
			{
                runTime = GetAdjustedRunTime();
                windedCooldown = GetAdjustedRunCooldown() * 0.5f;
                runtimeCooldown = runIndicatorPctValue * GetAdjustedRunCooldown();
                SetSpeed();
                run = false;
                canRun = false;
            }
			else
			{
                runTime = Mathf.Max(0.0f, runTime - Time.deltaTime);
                runIndicatorPctValue = runTime / GetAdjustedRunTime();
                runtimeCooldown = runIndicatorPctValue * GetAdjustedRunCooldown();
                RunIndicatorValue = 1.0f * (runTime / GetAdjustedRunTime());
            }
        }
        else
        {
            if (runtimeCooldown < GetAdjustedRunCooldown())
            {
                runtimeCooldown += Time.deltaTime;
                RunIndicatorValue = 1.0f * (runtimeCooldown / GetAdjustedRunCooldown());
                runIndicatorPctValue = runtimeCooldown / GetAdjustedRunCooldown();
                runTime = runIndicatorPctValue * GetAdjustedRunTime();
            }
			else
			{
                runTime = runIndicatorPctValue * GetAdjustedRunTime();
				RunIndicatorValue = 1.0f;
				canRun = true;
            }
        }

        // While windedCooldown lasts the player is held in Winded, and then released to Idle.
        if (windedCooldown > 0.0f)
        {
            windedCooldown -= Time.deltaTime;
            ChangeState(PlayerState.Winded);
        }
        else
        {
            if (CurrentState == PlayerState.Winded)
            {
                ChangeState(PlayerState.Idle);
            }
        }
    }

    /// <summary>
    /// wanted is cleared only when the report succeeds, so a failed report can be tried again.
    /// </summary>
    public void ReportPersonBtnHandler()
    {                
        if (wanted != null)
        {
            if (wanted.TryReport()) wanted = null;
        }
    }

    /// <summary>
    /// Car reports are refused while a tow is in progress.
    /// </summary>
    public void ReportCarBtnHandler()
    {
        if (!TrafficManager.Instance.IsTowing)
        {
            ChangeState(PlayerState.ChooseCarForReport);
        }
    }

    /// <summary>
    /// Reuses HitIt at the player's position and stores up to MAX_TRIGGERS trigger names in hit
    /// order; any extra triggers are dropped.
    /// </summary>
    private void DetectTriggers()
    {
		HitIt (PlayerTransform.position);

		for (int i = 0; i < Player.MAX_TRIGGERS; i++)
		{
            activeTriggers[i] = null;
        }

        if (underCursor.hits.Length > 0)
        {
            int counter = 0;
            for (int i = 0; i < underCursor.hits.Length; i++)
            {
                RaycastHit2D element = underCursor.hits[i];
                if (counter < Player.MAX_TRIGGERS && element.collider && element.collider.isTrigger)
                {
                    activeTriggers[counter] = element.collider.name;
                    counter++;
                }
            }
        }
    }    

    /// <summary>
    /// Input is still read while walking, so a new click retargets. Speed is reapplied each tick,
    /// so a run toggle takes effect at once.
    /// </summary>
    void Move_Tick()
    {
        CheckForInput();
        SetSpeed();
        if (destination != currentDestination)
        {
            SetDestination();
        }
        MovementAnimationsUpdate();
    }

    /// <summary>
    /// Leaving Move ends any run, resumes a stopped time, hides the marker and stops the agent.
    /// </summary>
    void Move_Exit()
    {
        run = false;
        if (timeStopped)
        {
            timeStopped = false;
            Game.Instance.PauseTime(false);
            Debug.Log("[Player] Time resumed");
        }
        gotoMarker.gameObject.SetActive(false);
        agent.Stop();
    }
    #region shooting
    /// <summary>
    /// GetRevolver adds the gun. The fields below carry one shot from Aim through Shoot to
    /// ShootCallback.
    /// </summary>
    Gun gun; 
    ArmedNPC currentArmedNPC;
    bool aimLeft;
    bool isShotSucceeded;
    Vector3 bulletTargetPos;

    /// <summary>
    /// Only works during an active robbery, and not again while aiming, shooting or reloading. It
    /// creates the six-round gun once and keeps it for later shootouts. The robbery component is
    /// looked up once, and nearby people are made to panic.
    /// </summary>
    public void GetRevolver()
    {
        // The range test relies on the PlayerState values from Aim to Reload being the shootout
        // states.
        if (!Robbery.IsActive || CurrentState >= PlayerState.Aim && CurrentState <= PlayerState.Reload) return;
        if (gun == null)
        {
            gun = gameObject.AddComponent<Gun>();
            gun.Init(6);
        }
        if (robbery == null)
        {
            robbery = Game.Instance.storyManager.GetComponent<Robbery>();
        }
        robbery.EnterShootout();
        conversations.Say(Strings.GetCodeString("M_FREEZE"));
        // People panic around the midpoint between the player and the robber.
        Game.Instance.people.Panic((transform.position + robbery.CurrentRobber.transform.position) * 0.5f);
        ChangeState(PlayerState.Aim);
    }

    /// <summary>
    /// Draws the gun toward the robber and shows the robber's sight. aimLeft fixes the side for the
    /// following shot and reload.
    /// </summary>
    void Aim_Enter()
    {
        if (IsShootLeftDir())
        {
            PlayAnimation(Animations.DrawLeft);
        }
        else
        {
            PlayAnimation(Animations.DrawRight);
        }
        aimLeft = IsShootLeftDir();
        robbery.CurrentRobber.armedNPC.sight.Show();
    }

    /// <summary>
    /// Left when the player stands to the right of the robber.
    /// </summary>
    bool IsShootLeftDir()
    {
        if (Game.Instance.PC.transform.position.x > robbery.CurrentRobber.transform.position.x)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// On a click, a hit reported by IsHit aims at the hit point. A miss aims past the robber:
    /// horizontally by the camera's viewport edge value on the aimed side, vertically by a random
    /// whole number from -40 to 39.
    /// </summary>
    void Aim_Tick()
    {
        if (Input.GetMouseButtonDown(0))
        {
            ArmedNPC armed = robbery.CurrentRobber.armedNPC;
            if (armed)
            {
                currentArmedNPC = armed;
                Vector2 hitPos;

                if (armed.IsHit(out hitPos))
                {
                    isShotSucceeded = true;
                    bulletTargetPos = hitPos;
                }
                else
                {
                    isShotSucceeded = false;
                    bulletTargetPos = currentArmedNPC.transform.position + new Vector3(aimLeft ? Game.Instance.gameCamera.viewportLeft : Game.Instance.gameCamera.viewportRight, (float)Random.Range(-40, 40));
                }
                ChangeState(PlayerState.Shoot);
            }

        }
    }

    void Shoot_Enter()
    {
        if (aimLeft)
        {
            PlayAnimation(Animations.ShootLeft);
        }
        else
        {
            PlayAnimation(Animations.ShootRight);
        }
        gun.Shoot(bulletTargetPos, aimLeft, ShootCallback);
        Game.Instance.people.Panic((transform.position + robbery.CurrentRobber.transform.position) * 0.5f);
    }

    /// <summary>
    /// A hit ends the shootout and damages the robber. A miss returns to Aim while ammo remains,
    /// and reloads otherwise.
    /// </summary>
    private void ShootCallback(bool isReached)
    {
        if (isShotSucceeded)
        {
            ChangeState(PlayerState.Idle);
            currentArmedNPC.GetHit();
            gun.Destroy();
        }
        else
        {
            if (gun.HasAmmo())
            {
               ChangeState(PlayerState.Aim); 
            }
            else
            {
                ChangeState(PlayerState.Reload);
            }
        }
    }

    /// <summary>
    /// Lets the armed NPC aim back, provided one has been shot at.
    /// </summary>
    void WaitForEnemy_Enter()
    {
        if (currentArmedNPC)
        {
            currentArmedNPC.ChangeState(ArmedNPCState.Aim);
        }
    }

    float reloadTimeCurrVal;

    /// <summary>
    /// Hides the robber's sight and starts the 1.5-second reload.
    /// </summary>
    void Reload_Enter()
    {
        if (aimLeft)
        {
            PlayAnimation(Animations.ReloadLeft);
        }
        else
        {
            PlayAnimation(Animations.ReloadRight);
        }
        robbery.CurrentRobber.armedNPC.sight.Hide();
        reloadTimeCurrVal = reloadTime;
    }

    /// <summary>
    /// Counts down by frame time; when it is done, the gun is refilled and aiming resumes.
    /// </summary>
    void Reload_Tick()
    {
        if (reloadTimeCurrVal > 0)
        {
            reloadTimeCurrVal -= Time.deltaTime;
        }
        else
        {
            gun.Reload();
            ChangeState(PlayerState.Aim); 
        }
    }

    /// <summary>
    /// Game-over path: people panic and the reason is set. Dead follows one second later, and the
    /// day ends with GameOver 10 seconds after that.
    /// </summary>
    void Terminated_Enter()
    {
        Game.Instance.people.Panic(transform.position);
        Globals.GameOverReason = "go_terminated";
        Invoke("PlayDead", 1f);
    }

    void PlayDead()
    {
        ChangeState(PlayerState.Dead);
    }

    void Dead_Enter()
    {
        PlayAnimation(Animations.Dying);
        Invoke("DeadEnd", 10f);
    }

    void DeadEnd()
    {
        Globals.EndDay = Game.EndDayReasons.GameOver;
    }

    /// <summary>
    /// Both reward-triggered deaths set the daily f_player_dead flag 10 seconds later, rather than
    /// ending the day directly.
    /// </summary>
    void AlleyDead_Enter()
    {
        Debug.Log("[Player] Reward triggered death");
        PlayAnimation(Animations.AlleyDead);
        Invoke("DieEnd", 10f);
    }

    void Die_Enter()
    {
        Debug.Log("[Player] Reward triggered death");
        PlayAnimation(Animations.Dying);
        Invoke("DieEnd", 10f);
    }

    void DieEnd()
    {
        Globals.SetDailyFlag("f_player_dead");
    }
    #endregion

    #region REPORTING
    /// <summary>
    /// Outlines cars that can be reported.
    /// </summary>
    void ChooseCarForReport_Enter()
    {
        PlayAnimation(Animations.Idle);
        CarManager.Instance.TrySetOutlineOnCarsForReport();
    }

    /// <summary>
    /// On a click, a reportable car in a ParkingSlot is reported. A checked car gets the full
    /// message with its plate in upper case; an unchecked one gets the address only. The same text
    /// then goes into the tow call, the car is flagged as reported and towed, the tow car is
    /// called, and report-car is disabled through rewards. Every click ends in Idle.
    /// </summary>
    void ChooseCarForReport_Tick()
    {
        if (Input.GetMouseButtonDown(0))
        {
            HitIt(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            if (underCursor.hits.Length > 0)
            {
                for (int i = 0; i < underCursor.hits.Length; i++)
                {
                    RaycastHit2D element = underCursor.hits[i];
                    if (element.collider != null && element.collider.tag == "ParkingSlot")
                    {
                        Other = element.collider.gameObject;
                        towParkingSlot = Other.transform.GetComponent<ParkingSlot>();
                        if (!towParkingSlot.parkedCar.CanBeReported()) {
                            ChangeState(PlayerState.Idle);
                            return;
                        }

                        string address;
                        if (towParkingSlot.parkedCar.isChecked)
                        {
                            address = string.Format(Strings.GetCodeString("M_REPORT_CAR_FULL"), 
                                CarManager.Instance.GetRegistrationNumber(towParkingSlot.parkedCar.info.registration).ToUpper(),
                                towParkingSlot.address);
                            conversations.UpdateLine("m_report_car", 1, address);
                            conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "m_report_car");
                        }
                        else
                        {
                            address = string.Format(Strings.GetCodeString("M_REPORT_CAR"), towParkingSlot.address);
                            conversations.UpdateLine("m_report_car", 1, address);
                            conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "m_report_car");
                        }

                        towParkingSlot.parkedCar.isReadyForTow = true;

                        
                        conversations.UpdateLine("m_call_towtrack", 1, address);
                        conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "m_call_towtrack");
                        towParkingSlot.parkedCar.isReported = true;
                        TrafficManager.Instance.IsTowing = true;
                        towParkingSlot.parkedCar.isTowed = true;
                        StartCoroutine(CallTowCar(3, towParkingSlot, 0.5f));
                        Globals.Rewards(new List<string>() { "disable:reportcar" });

                        CarManager.Instance.HideOutlines();
                        // When the reported car is not the wanted one, the wanted car is unparked.
                        if (!towParkingSlot.parkedCar.info.wanted)
                        {
                            CarManager.Instance.UnparkWantedCar();
                            ChangeState(PlayerState.Idle);
                        }
                    }
                }
                ChangeState(PlayerState.Idle);

            }
            else
            {
                ChangeState(PlayerState.Idle);
            }
        }
    }

    void ChooseCarForReport_Exit()
    {
        Game.Instance.guiHelpers.HideMessage();
        CarManager.Instance.HideOutlines();
    }
    #endregion
}
