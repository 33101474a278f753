/*
 * Runs a day's story. It holds the pending events from the attached Story, starts each one once
 * its game time and start conditions are met, and retires those whose NPC has finished. CallUpdate
 * runs on a repeating invoke set up in OnEnable. Each tick it retires finished events through
 * RemoveEvents; only when the game minute changes, or while time is paused, does it walk the
 * pending list in StartEvents and pass each ready event to a starter for its type. Starters spawn
 * or reuse a person from the People pool, load a behaviour tree from the shared trees table, or
 * create a helper object. NPC-style events are then tracked in activeEvents until their StoryNPC
 * stops running, and finished NPCs of reusable events are kept in reusable for later events with
 * the same actor name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using PathologicalGames;

public class StoryManager : MonoBehaviour
{
  /// <summary>
  /// Supplies actor definitions and pooled person objects to every starter that needs a body.
  /// </summary>
  public People people;
  public SpawnPointsPool spawnPool;
  /// <summary>
  /// Scene object used as the speaker by every Radio and Comment event, so only one such event can
  /// run at a time; radioInUse enforces this.
  /// </summary>
  public StoryNPC radioNPC;

  /// <summary>
  /// Static, so informers can register through AddToCrowd without a reference to this manager.
  /// Awake resets it because a static list outlives the scene.
  /// </summary>
  private static List<Transform> crowd = new List<Transform>();
  /// <summary>
  /// A chat starts only when the nearest crowd member is closer than 25 units, and StartEvents ends
  /// it once that person is beyond 75. Between 25 and 75 a chat carries on but none begins.
  /// </summary>
  public const float MIN_CHAT_RANGE = 25.0f;
  public const float MAX_CHAT_RANGE = 75.0f;

  /// <summary>
  /// Kept at zero or above by the ActiveArrestables setter.
  /// </summary>
  private int activeArrestables;

  private TrafficManager trafficManager;
  private Game game;
  private Story story;
  /// <summary>
  /// Behaviour tree assets keyed by action name. StartNPCEvent rejects any action missing from this
  /// table, and the radio, car and trigger starters look up fixed keys.
  /// </summary>
  private Dictionary<string, ExternalBehaviorTree> trees;
  /// <summary>
  /// Person last chatted with. StartEvents checks this person's distance on each pass so it can end
  /// the chat.
  /// </summary>
  private Transform closestPersonToPlayer;
  /// <summary>
  /// Set from outside to keep an event pending after it starts. StartEvents clears it after
  /// examining each event, so it only covers the next event examined, which is the last one in the
  /// list.
  /// </summary>
  public bool repeatEvent;
  /// <summary>
  /// True until the first StartEvents pass, which starts ready Car events ahead of everything else.
  /// </summary>
  private bool firstRun;
  /// <summary>
  /// Game minute of the last StartEvents run; CallUpdate compares it with the current game time.
  /// </summary>
  private int time;
  /// <summary>
  /// Seconds left before another chat may start. ChatCooldown sets it to CHAT_COOLDOWN and
  /// CallUpdate counts it down.
  /// </summary>
  private float chatCooldown;
  private const float CHAT_COOLDOWN = 10.0f;

  /// <summary>
  /// Set by StartRadioEvent and cleared when a Radio or Comment NPC is retired. Radio, Comment and
  /// the three thief event types wait while it is set.
  /// </summary>
  private bool radioInUse;

  public int ActiveArrestables
  {
    get
    {
      return activeArrestables;
    }
    // Negative values are clamped, so setting -1 after an extra decrement leaves the count at 0.
    set
    {
      activeArrestables = value;
      if (activeArrestables < 0) {
        activeArrestables = 0;
      }
    }

  }

  /// <summary>
  /// Holds each object at most once, because AddActiveArrestable and RemoveActiveArrestable check
  /// Contains first.
  /// </summary>
  public List<GameObject> activeArrestableList { get; private set; }
  public List<Transform> ActiveNPCs = new List<Transform>();
  /// <summary>
  /// Finished NPCs kept by RemoveEvents. StartNPCEvent and StartGuideEvent look them up by object
  /// name and take them off the list when used.
  /// </summary>
  public List<GameObject> reusable = new List<GameObject>();
  /// <summary>
  /// Pending events for the day, filled in Start. An event leaves the list when it starts, unless
  /// repeatEvent is set, or when it fails.
  /// </summary>
  private List<Story.Event> events = new List<Story.Event>();
  /// <summary>
  /// Started events whose component is a StoryNPC. RemoveEvents casts every entry's component to
  /// StoryNPC and retires the entry once it stops running.
  /// </summary>
  private List<Story.Event> activeEvents = new List<Story.Event>();

  /// <summary>
  /// One shared event object that SkipTime overwrites on every call instead of creating a new one.
  /// </summary>
  private static Story.Event _event = new Story.Event();

  /// <summary>
  /// Actions whose actor is taken from the reusable list rather than spawned. StartNPCEvent fails
  /// if no kept object matches the actor name.
  /// </summary>
  private List<string> reusableNPCActions = new List<string>() { "npc_wait_stay", "npc_wait_leave", "npc_wait_despawn", "npc_idle_leave" };

  public delegate void ReusableListAction(List<GameObject> list);
  /// <summary>
  /// Raised by RemoveEvents with the whole reusable list each time an NPC is kept.
  /// </summary>
  public static event ReusableListAction OnReusableChanged;

  void Awake()
  {
    if (Game.Instance == null)
    {
      // A behaviour disabled in Awake gets neither OnEnable nor Start, so CallUpdate is never
      // scheduled without a Game.
      enabled = false;
    }

    crowd = new List<Transform>();
    trafficManager = FindObjectOfType<TrafficManager>();
    activeArrestableList = new List<GameObject>();
    story = GetComponent<Story>();
  }

  void Start()
  {
    // Cache the game manager instance locally for high speed access...
    game = Game.Instance;
    // StartEvents edits this list in place as events start or fail.
    events = story.GetStories();
    radioInUse = false;

    trees = Game.Instance.trees.trees;
    time = 0;
    firstRun = true;

    Debug.Log("[Story Manager] " + events.Count + " events ready for current day");
  }

  public void AddActiveArrestable(GameObject go)
  {
    if(!activeArrestableList.Contains(go))
      {activeArrestableList.Add(go);}
  }

  public void RemoveActiveArrestable(GameObject go)
  {
    if(activeArrestableList.Contains(go))
      {activeArrestableList.Remove(go);}
  }

  /// <summary>
  /// Returns the live list, so any change a caller makes affects which person StartChat picks.
  /// </summary>
  public static List<Transform> GetCrowd() { return crowd; }

  public static void AddToCrowd(GameObject informer) { crowd.Add(informer.transform); }

  public static void RemoveFromCrowd(GameObject informer) { crowd.Remove(informer.transform); }

  /// <summary>
  /// Walks from the end so RemoveAt does not shift entries not yet visited. Entries the People pool
  /// does not report as spawned are dropped from the list without a despawn.
  /// </summary>
  public static void ClearCrowd()
  {
    for(int i = crowd.Count - 1; i >= 0; i--)
    {
      if(PoolManager.Pools["People"].IsSpawned(crowd[i]))
      {
        PoolManager.Pools["People"].Despawn(crowd[i]);
      }
      crowd.RemoveAt(i);
    }
  }

  /// <summary>
  /// StartChat calls this before each chat, which blocks every Chat event for CHAT_COOLDOWN
  /// seconds.
  /// </summary>
  public void ChatCooldown()
  {
    chatCooldown = CHAT_COOLDOWN;
  }

  /// <summary>
  /// Spawns the event's marker from the Markers pool, parents it to the actor at its bubble anchor,
  /// and stores it on the NPC hidden. An unknown marker name is logged, and the NPC is left without
  /// a marker.
  /// </summary>
  private void AttachMarkerToActor(Story.Event _event, GameObject obj, StoryNPC npc)
  {
    // Attach a story marker to the actor...
    Transform marker = PathologicalGames.PoolManager.Pools["Markers"].Spawn(_event.marker);
    if (marker == null)
    {
      Debug.LogError("[Story Manager] Invalid marker name: " + _event.marker);
      return;
    }
    marker.parent = obj.transform;
    Actor actor = obj.GetComponent<Actor>();
    marker.localPosition = actor.GetBubbleAnchor();
    npc.marker = marker;
    marker.gameObject.SetActive(false);
  }

  /// <summary>
  /// Takes a kept actor for reusable actions, or spawns a fresh one at a random spawn point. It
  /// then copies the event's conditions onto the StoryNPC, loads the action's external tree and
  /// sets the tree's goal, despawn and speed variables. Returns false when the tree, actor, spawn,
  /// goal or despawn is missing. The event is added to activeEvents only if every step succeeds.
  /// </summary>
  private bool StartNPCEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Processing NPC event: " + _event.name);
    // Spawn a story NPC...
    // 1) Check to see if there are any existing, not broken STORY_NPCs doing the same job
    // 2) Cache for reuse in an inner list
    // 3) Check to see if there is any reusable npc
    // 4) Pull the reused npc out of the list

    // Determine the model to use
    StoryNPC npc;
    BehaviorTree tree = null;
    // Default speed from the actor definition. The fresh-spawn branch reads it again from the same
    // definition, and reports a missing one.
    float speed = people.GetActor(_event.actor)?.speed ?? 0f;
    string action = _event.action;

    // Determine the tree to use
    if(!trees.ContainsKey(action))
    {
      // Checked before anything is spawned or taken from reuse, so an unknown action leaves no
      // object behind.
      Debug.LogError("[Story Manager] Invalid action: " + action);
      return false;
    }

    // The first kept object whose name equals the actor is taken and gets a new marker. Its tree
    // comes from the object, and its speed is the one read from the actor definition above.
    if (reusableNPCActions.Contains(action))
    {
      npc = null;
      GameObject result = null;
      for (int i = 0; i < reusable.Count; ++i)
      {
        GameObject current = reusable[i];
        if (current.name == _event.actor)
        {
          npc = current.GetComponent<StoryNPC>();
          tree = current.GetComponent<BehaviorTree>();
          result = current;
          AttachMarkerToActor(_event, result, npc);
          break;
        }
      }

      if (result == null)
      {
        Debug.LogErrorFormat("[Story Manager] Object not found for reuse: {0} in event: {1}", _event.actor, _event.name);
        return false;
      }
      reusable.Remove(result);
    }
    else
    {
      // Get an instance from the pipeline
      People.ActorDefinition definition = people.GetActor(_event.actor);
      if(definition == null)
      {
        Debug.LogErrorFormat("[Story Manager] Actor definition not found: {0} in event: {1}", _event.actor, _event.name);
        return false;
      }
      GameObject result = people.GetPerson(definition);
      if (result == null)
      {
        Debug.LogError("[Story Manager] Invalid actor model: " + definition.model);
        return false;
      }
      // Naming the object after the actor lets a later reusable action find it by name once
      // RemoveEvents has kept it.
      result.name = _event.actor;

      // Set up the player instance as a story npc
      PolyNavAgent agent = result.GetComponent<PolyNavAgent>();
      agent.enabled = true;
      speed = definition.speed;
      npc = result.GetComponent<StoryNPC>();
      npc.enabled = true;

      AttachMarkerToActor(_event, result, npc);

      // Spawn it...
      if (_event.spawns.Count == 0)
      {
        Debug.LogError("[Story Manager] Spawn name not specified for event: " + _event.name);
        return false;
      }
      // One spawn name is picked at random, so an event listing spawns A and B may appear at
      // either.
      string spawnName = Globals.RandomElement(_event.spawns);
      Transform spawn = SpawnPointsPool.GetSpawn(spawnName);

      if (spawn == null)
      {
        Debug.LogError("[Story Manager] Invalid spawn name: " + spawnName);
        return false;
      }
      npc.transform.position = spawn.position;
      // slot keeps the spawn object the NPC started from.
      npc.slot = spawn.gameObject;
      tree = npc.tree;
      tree.enabled = true;
    }

    // Add the event data to the NPC data
    npc.AttachedEvent = _event;
    npc.conversations = _event.conversations;
    // Flag for autoactivate if there are no start conditions...
    // And there are no start conditions, and there are no activation conditions...
    npc.AutoActivate = Globals.AutoSet(_event.conditionsStart);
    // The two results are ORed, so either call returning true sets AutoActivate.
    npc.AutoActivate |= Globals.AutoSet(_event.conditionsActivate);
    npc.ConditionsActivate = _event.conditionsActivate;
    npc.ConditionsLeave = _event.conditionsLeave;
    npc.ConditionsFail = _event.conditionsFail;

    tree.StartWhenEnabled = true;
    ExternalBehaviorTree ext = trees[action];
    tree.ExternalBehavior = ext;

    // Assign npc row specific variables to the BT
    switch (action)
    {
      case "npc_goto_idle_leave":
      case "npc_goto_repeat_leave":
      case "npc_goto_wait_leave":
        string goalName = Globals.RandomElement(_event.goals);

        Transform goal = SpawnPointsPool.GetSpawn(goalName);
        if (goal == null)
        {
          Debug.LogError("[Story Manager] Invalid goal name: " + goalName);
          return false;
        }

        // The tree receives only the chosen point's position, not the Transform.
        tree.GetVariable("goal").SetValue(goal.position);
        string despawnName = Globals.RandomElement(_event.despawns);

        Transform despawn = SpawnPointsPool.GetSpawn(despawnName);
        if (despawn == null)
        {
          Debug.LogError("[Story Manager] Invalid despawn name: " + despawnName);
          return false;
        }

        tree.GetVariable("despawn").SetValue(despawn.position);
        tree.GetVariable("speed").SetValue(speed);
        break;

      case "npc_wait_leave":
      case "npc_idle_leave":
      case "npc_spawn_wait_leave":
        despawnName = Globals.RandomElement(_event.despawns);
        despawn = SpawnPointsPool.GetSpawn(despawnName);
        if (despawn == null)
        {
          Debug.LogError("[Story Manager] Invalid despawn name: " + despawnName);
          return false;
        }
        tree.GetVariable("despawn").SetValue(despawn.position);
        tree.GetVariable("speed").SetValue(speed);
        break;

      case "npc_goto_wait_stay":
      case "npc_goto_wait_despawn":
        goalName = Globals.RandomElement(_event.goals);
        goal = SpawnPointsPool.GetSpawn(goalName);
        if (goal == null)
        {
          Debug.LogError("[Story Manager] Invalid goal name: " + goalName);
          return false;
        }
        tree.GetVariable("goal").SetValue(goal.position);
        tree.GetVariable("speed").SetValue(speed);
        break;

      case "npc_wait_stay":
      case "npc_wait_despawn":
      case "npc_spawn_wait_stay":
      case "npc_spawn_wait_despawn":
        break;

      default:
        Debug.LogError("[Story Manager] Unknown action specified:" + action);
        return false;
    }

    // Start the NPC
    npc.Activate();
    tree.EnableBehavior();
    // RemoveEvents and RemoveNPC use component to reach this NPC.
    _event.component = npc;
    activeEvents.Add(_event);

    Debug.LogFormat("[Story Manager] NPC {0} spawned with action: {1}", npc.name, action);

    return true;
  }

  /// <summary>
  /// Reuses the single radioNPC with the npc_radio tree and places it at the radio belt speaker. It
  /// makes that NPC the player's conversation partner and switches the player to EventRadioCalled.
  /// radioInUse stays set until RemoveEvents retires the event.
  /// </summary>
  private bool StartRadioEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting story radio event: " + _event.name);

    // Use the 'radio' npc as a 'floating canvas' for the audio
    StoryNPC npc = radioNPC;
    npc.enabled = true;

    npc.name = "radio npc";

    // Add the event data to the NPC data
    npc.conversations = _event.conversations;
    npc.AttachedEvent = _event;

    // Pull up the 'npc_radio' tree
    BehaviorTree tree = npc.gameObject.GetComponent<BehaviorTree>();
    tree.StartWhenEnabled = true;
    ExternalBehaviorTree ext = trees["npc_radio"];
    tree.ExternalBehavior = ext;
    npc.tree = tree;

    // Set the npc's position to attach to the radio's 'speaker' location
    npc.transform.position = Camera.main.ScreenToWorldPoint(game.PC.radioSpeakerBelt.transform.position);

    // Start the NPC
    tree.EnableBehavior();
    _event.component = npc;
    activeEvents.Add(_event);

    // Set speaking target as the radio npc and change the player state
    game.PC.Other = npc.gameObject;
    game.PC.ChangeState(PlayerState.EventRadioCalled);

    radioInUse = true;

    return true;
  }

  /// <summary>
  /// Spawns the event's item from the StoryItems pool at the item spawn named by the first spawns
  /// entry, and hands the event to the item. The item is not added to activeEvents.
  /// </summary>
  private void StartFindEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Spawning story item:" + _event.actor);
    // Determine the model to use
    Transform spawn = SpawnPointsPool.GetItemSpawn(_event.spawns[0]);
    Transform item = PathologicalGames.PoolManager.Pools["StoryItems"].Spawn(_event.actor, spawn.position, Quaternion.identity);
    StoryItem storyItem = item.GetComponent<StoryItem>();
    if(storyItem != null)
    {
      storyItem.AttachedEvent = _event;
      storyItem.GetReady();
    }
    else
    {
      Debug.LogError("[Story Manager] No StoryItem component found");
    }
  }

  /// <summary>
  /// Creates a new object carrying an Attraction set up from the event, then sets the event's daily
  /// flag. StartFireEvent below follows the same steps with a Fire.
  /// </summary>
  private void StartAttractionEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting attraction event: " + _event.name);

    GameObject result = new GameObject(_event.name);
    Attraction attraction = result.AddComponent<Attraction>();
    attraction.Init(_event);
    Globals.SetDailyFlag(_event.name);
  }

  private void StartFireEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting fire event: " + _event.name);

    GameObject result = new GameObject(_event.name);
    Fire fire = result.AddComponent<Fire>();
    fire.Init(_event);
    Globals.SetDailyFlag(_event.name);
  }

  /// <summary>
  /// Uses the object tagged CarTalk as the NPC, runs the npc_car tree with AutoActivate on, tracks
  /// the event in activeEvents and makes the NPC the player's partner. When it finishes,
  /// RemoveEvents releases the squad car.
  /// </summary>
  private void StartCarEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting car event: " + _event.name);

    GameObject npcgo = GameObject.FindGameObjectWithTag("CarTalk");
    if (!npcgo) { Debug.LogError("[Story Manager] CarTalk object not found"); return; }

    StoryNPC npc = npcgo.GetComponent<StoryNPC>();
    npc.enabled = true;

    npc.AutoActivate = true;
    npc.conversations = _event.conversations;
    npc.AttachedEvent = _event;

    // Pull up the 'car_npc' tree
    BehaviorTree tree = npc.gameObject.GetComponent<BehaviorTree>();
    tree.StartWhenEnabled = true;
    ExternalBehaviorTree ext = trees["npc_car"];
    tree.ExternalBehavior = ext;
    npc.tree = tree;

    // Start the NPC
    tree.EnableBehavior();
    _event.component = npc;
    activeEvents.Add(_event);

    game.PC.Other = npc.gameObject;
  }

  /// <summary>
  /// Creates a bare StoryNPC child running the empty tree so the event can be tracked in
  /// activeEvents. RemoveEvents destroys this object when it finishes.
  /// </summary>
  private bool StartTriggerEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting trigger event: " + _event.name);

    // Create an empty game object
    GameObject result = new GameObject();
    result.name = "trigger npc";
    StoryNPC npc = result.AddComponent<StoryNPC>();

    result.transform.SetParent(transform);

    // Pull up the 'empty' tree
    BehaviorTree tree = npc.gameObject.GetComponent<BehaviorTree>();
    tree.StartWhenEnabled = true;
    ExternalBehaviorTree ext = trees["empty"];
    tree.ExternalBehavior = ext;
    npc.tree = tree;

    npc.AttachedEvent = _event;
    _event.component = npc;
    activeEvents.Add(_event);
    Globals.SetActive(_event.name);

    return true;
  }

  /// <summary>
  /// Integer Random.Range excludes its upper bound, so tagger is 1 to 4 and the actor is m_tagger1
  /// to m_tagger4.
  /// </summary>
  private void StartTaggerEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting tagger event: " + _event.name);

    // Determine the model to use
    int tagger = UnityEngine.Random.Range(1, 5);
    People.ActorDefinition definition = people.GetActor("m_tagger" + tagger);
    GameObject result = people.GetPerson(definition);
    // The added component runs the person from here on. The event never enters activeEvents, so
    // RemoveEvents does not retire it; the same holds for the preacher, walker and thief starters
    // below.
    TaggerNPC npc = result.AddComponent<TaggerNPC>();
    npc.enabled = true;
    _event.component = npc;
    npc.Init(_event, definition);
    Globals.SetDailyFlag(_event.name);
  }

  private void StartPreacherEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting preacher event: " + _event.name);

    // Determine the model to use
    People.ActorDefinition definition = people.GetActor(_event.actor);
    GameObject result = people.GetPerson(definition);
    PreacherNPC npc = result.AddComponent<PreacherNPC>();
    npc.enabled = true;
    _event.component = npc;
    npc.Init(_event, definition);
    Globals.SetDailyFlag(_event.name);
  }

  private void StartWalkerEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting walker event: " + _event.name);

    // Determine the model to use
    People.ActorDefinition definition = people.GetActor(_event.actor);
    GameObject result = people.GetPerson(definition);
    WalkerNPC npc = result.AddComponent<WalkerNPC>();
    npc.enabled = true;
    _event.component = npc;
    npc.Init(_event, definition);
    Globals.SetDailyFlag(_event.name);
  }

  private void StartRadioThiefEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting radio thief event: " + _event.name);

    // Determine the model to use
    int thief = UnityEngine.Random.Range(1, 5);
    People.ActorDefinition definition = people.GetActor("m_thief" + thief);
    GameObject result = people.GetPerson(definition);
    RadioThiefNPC npc = result.AddComponent<RadioThiefNPC>();
    npc.enabled = true;
    npc.thiefNum = thief;
    _event.component = npc;
    npc.Init(_event, definition);
    Globals.SetDailyFlag(_event.name);
  }

  /// <summary>
  /// Moves a kept actor instead of spawning one. The first reusable object named as the actor is
  /// taken off the list and gets a GuideNPC, added only if missing. If none matches, the method
  /// only logs.
  /// </summary>
  private void StartGuideEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting Guide event: " + _event.name);
    GameObject result = null;

    // Don't spawn a new one, lets move the reusable one
    for (int i = 0; i < reusable.Count; ++i)
    {
      GameObject current = reusable[i];
      if (current.name == _event.actor)
      {
        result = current;
        break;
      }
    }
    // error management
    if(result == null)
    {
      Debug.LogErrorFormat("[Story Manager] Object not found for reuse: {0} in event: {1}", _event.actor, _event.name);
      return;
    }
    reusable.Remove(result);

    // Set up the player instance as a story npc
    GuideNPC npc = result.GetComponent<GuideNPC>();
    if(npc == null)
    {
      npc = result.AddComponent<GuideNPC>();
    }
    npc.enabled = true;

    _event.component = npc;
    npc.Init(_event);
    Globals.SetDailyFlag(_event.name);
  }

  private void StartCarThiefEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting car thief event: " + _event.name);

    // Determine the model to use
    int thief = UnityEngine.Random.Range(1, 5);
    People.ActorDefinition definition = people.GetActor("m_thief" + thief);
    GameObject result = people.GetPerson(definition);
    result.name = "THIEF";
    CarThiefNPC npc = result.AddComponent<CarThiefNPC>();
    npc.enabled = true;
    npc.thiefNum = thief;
    _event.component = npc;
    npc.Init(_event, definition);
    Globals.SetDailyFlag(_event.name);
  }

  private void StartShoplifterEvent(Story.Event _event)
  {
    // Determine the model to use
    int thief = UnityEngine.Random.Range(1, 5);
    People.ActorDefinition definition = people.GetActor("m_thief" + thief);
    GameObject result = people.GetPerson(definition);
    ShoplifterNPC npc = result.AddComponent<ShoplifterNPC>();
    npc.enabled = true;
    npc.thiefNumber = thief;
    _event.component = npc;
    npc.Init(_event, definition);
    Globals.SetDailyFlag(_event.name);
  }

  /// <summary>
  /// Spawns the fixed hitman actor at whichever of the left and right spawn points is nearer the
  /// player, with its navigation agent enabled at the definition's speed.
  /// </summary>
  private void StartHitmanEvent(Story.Event _event)
  {
    // Determine the model to use
    People.ActorDefinition definition = people.GetActor("hitman");
    GameObject result = people.GetPerson(definition);

    Transform left = SpawnPointsPool.GetSpawn("left");
    Transform right = SpawnPointsPool.GetSpawn("right");
    // Example: with the player 30 units from left and 10 from right, the hitman spawns right.
    // Equal distances spawn left.
    if (Vector3.Distance(Game.Instance.PC.AvatarTransform.position, left.position) > Vector3.Distance(Game.Instance.PC.AvatarTransform.position, right.position))
    {
      Debug.Log("[Story Manager] Hitman NPC spawned right");
      result.transform.position = right.position;
    }
    else
    {
      Debug.Log("[Story Manager] Hitman NPC spawned left");
      result.transform.position = left.position;
    }

    HitmanNPC npc = result.AddComponent<HitmanNPC>();
    npc.enabled = true;
    npc._event = _event;
    _event.component = npc;

    // Set up the player instance as a story npc
    PolyNavAgent agent = result.GetComponent<PolyNavAgent>();
    agent.enabled = true;
    agent.maxSpeed = definition.speed;

    Globals.SetDailyFlag(_event.name);
  }

  /// <summary>
  /// Each aux value is a slot id passed to ForceClearSlot. An event with no aux values is logged
  /// and its daily flag is left unset.
  /// </summary>
  private void StartClearParkingEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting clear parking event: " + _event.name);
    // Parse out the slot
    if (_event.aux.Count == 0)
    {
      Debug.LogError("[Story Manager] Clear Parking event requires field 'aux'");
      return;
    }

    for (int i = 0; i < _event.aux.Count; ++i)
    {
      ParkingSlotManager.Instance.ForceClearSlot(_event.aux[i]);
      Debug.LogWarning("CLEAR SLOT " + _event.aux[i]);
    }
    Globals.SetDailyFlag(_event.name);
  }

  private void StartRobberyEvent(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting robbery event: " + _event.name);
    // The Robbery component is added to this manager's own object, not to a new one.
    Robbery robbery = gameObject.AddComponent<Robbery>();
    robbery.Init(_event);
    Globals.SetDailyFlag(_event.name);
  }

  private void StartWantedEvent(Story.Event _event)
  {
    // Only one WantedNPC may exist. A second event is dropped with a warning, and StartEvents
    // still removes it from the pending list.
    if(WantedNPC.Instance != null)
    {
      Debug.LogWarning("[StoryManager] There can be only one WantedNPC at the same time");
      return;
    }
    // Determine the model to use
    People.ActorDefinition definition = people.GetActor(_event.actor);
    GameObject result = people.GetPerson(definition);
    WantedNPC npc = result.AddComponent<WantedNPC>();
    npc.attachedEvent = _event;
    npc.enabled = true;
    _event.component = npc;
    npc.Init(_event, definition);
    Globals.SetDailyFlag(_event.name);
    Game.Instance.PC.wanted = npc;
  }

  /// <summary>
  /// An event is ready once game time reaches its time field. Chat events also need their start
  /// conditions and an expired cooldown. Check events pass regardless of conditions, so StartEvents
  /// can pay their rewards or penalties.
  /// </summary>
  private bool CanStartEvent(Story.Event _event)
  {
    // Time set and it's the right time...
    if(Game.CurrentGameTime() < _event.time) { return false; }
    // Conditions are true or it's a check event...

    if (_event.type == Story.EventTypes.Chat)
    {
      // The exact comparison with zero works because CallUpdate clamps the countdown at 0 with
      // Mathf.Max.
      return (Globals.CheckConditions(_event.conditionsStart)) && chatCooldown == 0.0f;
    }
    else
    {
      return (Globals.CheckConditions(_event.conditionsStart)) || _event.type == Story.EventTypes.Check;
    }
  }

  /// <summary>
  /// Tries to chat with the nearest crowd member. Returns true when the event is finished, either
  /// because its fail conditions hold or because its count in aux[1] reached zero. Returns false
  /// when nobody suitable is near.
  /// </summary>
  private bool StartChat(Story.Event _event)
  {

    if (crowd.Count != 0)
    {
      Transform closest = Game.GetClosest(Game.PlayerTransform, crowd);
      // If too far away, nothing to do...
      if (Vector3.Distance(closest.position, Game.PlayerTransform.position) < MIN_CHAT_RANGE)
      {

        // if player fails this chat, remove the event
        if( Globals.CheckFailConditions( _event.conditionsFail) )
        {
          return true;
        }

        // If we're supposed to be speaking to a group, and this npc isn't in the correct group, nothing to do
        if (Game.Instance.people.IsGroup(_event.actor))
        {
          if (!Game.Instance.people.InGroup(_event.actor, closest.name))
          {
            return false;
          }
        } // otherwise check the for individual name
        else if (_event.actor != string.Empty && !closest.name.StartsWith(_event.actor)) { return false; }
        // Chat with the closest person to the player...
        ChatCooldown();
        closestPersonToPlayer = closest;
        game.conversations.Chat(closest.gameObject, Globals.RandomElement(_event.conversations));

        // Update the time with a bit of random variance...
        int next = UnityEngine.Random.Range((int)(0.75f * _event.aux[0]), (int)(1.25f * _event.aux[0]));
        // The event stays pending until aux[1] chats have happened. With aux[1] = 3, the third
        // chat returns true.
        _event.time = Game.CurrentGameTime() + next;

        // Decrement the count
        _event.aux[1]--;

        // Return done status
        return (_event.aux[1] == 0);
      }
    }

    return false;
  }

  /// <summary>
  /// Runs a skip-time right away, outside the pending list. It uses the shared _event with aux
  /// holding the requested amount and empty reward lists, and sets Globals.Sleep before starting
  /// it.
  /// </summary>
  public void SkipTime( int time )
  {
    Globals.Sleep = 4500;

    _event.aux = new List<int>() { time };
    _event.conversations = null;
    _event.name = "conversation_skip_time";
    _event.rewards = new List<string>();
    _event.penalties = new List<string>();
    _event.done = new List<string>();

    StartSkipTime(_event);

  }
  /// <summary>
  /// Creates a SkipTime child of this manager, gives it the event and calls Run. StartWaitNPC and
  /// StartTimerNPC below follow the same pattern with their own components.
  /// </summary>
  private void StartSkipTime(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting skip time event: " + _event.name);
    GameObject result = new GameObject();
    result.name = "Skip Time Object";
    SkipTime m = result.AddComponent<SkipTime>();

    result.transform.SetParent(transform);
    m.attachedEvent = _event;
    m.Run();
  }

  private void StartWaitNPC(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting wait event: " + _event.name);
    GameObject result = new GameObject();
    result.name = "Wait NPC";
    WaitNPC m = result.AddComponent<WaitNPC>();

    result.transform.SetParent(transform);
    m.attachedEvent = _event;
    m.Run();
  }
  private void StartTimerNPC(Story.Event _event)
  {
    Debug.Log("[Story Manager] Starting timer event: " + _event.name);
    GameObject result = new GameObject();
    result.name = "Timer NPC";
    TimerNPC m = result.AddComponent<TimerNPC>();

    result.transform.SetParent(transform);
    m.attachedEvent = _event;
    m.Run();

    // Timer events also make the watch on the belt blink.
    Belt.Instance.Blink(Belt.BeltElement.Watch);

  }

  /// <summary>
  /// Waits aux[0] seconds of scaled time, then polls every half second until the player can talk.
  /// It then pays penalties if the fail conditions hold; otherwise it sets the daily flag and pays
  /// rewards and done.
  /// </summary>
  private IEnumerator RTCTimeout(Story.Event _event)
  {
    float delayTime = _event.aux[0];
    yield return new WaitForSeconds(delayTime);
    // Check to see if your talking, if so wait and then trigger it
    while (!Game.Instance.PC.CanTalk)
    {
      yield return new WaitForSeconds(0.5f);
    }

    if (Globals.CheckFailConditions(_event.conditionsFail))
    {
      Debug.Log("[Story Manager] RTC event failed: " + _event.name);
      Globals.Rewards(_event.penalties);
    }
    else
    {
      Debug.Log("[Story Manager] RTC event timeout: " + _event.name);
      Globals.SetDailyFlag(_event.name);
      Globals.Rewards(_event.rewards);
      Globals.Rewards(_event.done);
    }
  }

  private void StartRTC(Story.Event _event)
  {
    Debug.LogFormat("[Story Manager] Starting RTC event: {0} with timeout: {1}", _event.name, _event.aux[0]);

    StartCoroutine(RTCTimeout(_event));
  }

  /// <summary>
  /// Posts each conversations entry as a sound event, on the player or on the first spawn point
  /// when spawns is not empty.
  /// </summary>
  private void StartWwise(Story.Event _event)
  {
    GameObject source = Game.Instance.PC.gameObject;
    if(_event.spawns.Count != 0)
    {
      source = SpawnPointsPool.GetSpawn(_event.spawns[0]).gameObject;
    }
    for (int i = 0; i < _event.conversations.Count; ++i)
    {
      Debug.LogFormat("[Story Manager] Starting Wwise event: {0}", _event.conversations[i]);

      Sounds.PostEvent(_event.conversations[i], source);
    }
  }

  /// <summary>
  /// Finds the first active NPC event whose object has this name, flags it for a forced break and
  /// changes its action to npc_spawn_wait_stay. RemoveEvents retires it once it stops running.
  /// </summary>
  public void RemoveNPC(string name)
  {
    // Find the corresponding event
    for (int i = 0; i < activeEvents.Count; ++i)
    {
      Story.Event current = activeEvents[i];
      if (current.component != null && current.component.gameObject.name == name && current.type == Story.EventTypes.NPC)
      {
        // NOTE: because stories flow to RoomA, and not all are dinegetic, we need to detect that we have
        // a 'contrived' player spawn into roomA (and thus all other existing npcs), so need to remove them
        StoryNPC npc = (StoryNPC)current.component;
        // Check the story events for similar player actors, forcing them to break off and time out for removal
        current.action = "npc_spawn_wait_stay";
        npc.ForcedBreak = true;
        Debug.Log("[Story Manager] NPC forced break: " + name);
        break;
      }
    }
  }

  /// <summary>
  /// Called every Game.UPDATE_FREQ seconds by InvokeRepeating. Retiring runs on every tick, but
  /// starting runs once per game minute, or on every tick while game time is paused.
  /// </summary>
  public void CallUpdate()
  {
    // With processing off, the tick does nothing at all, including the cooldown countdown.
    if (!Globals.ProcessingEnabled) { return; }

    Notebook.AutoDone();

    // Remove any story event components that have reached a finished state
    RemoveEvents();
    int currentTime = Game.CurrentGameTime();
    // Only run every time the game minute changes or the game is paused
    if(currentTime != time || Game.Instance.TimePaused)
    {
      // Then start any existing events
      StartEvents();
      time = currentTime;
    }

    // The cooldown counts real update steps, not game minutes, and stops at 0.
    chatCooldown = Mathf.Max(0.0f, chatCooldown - Game.UPDATE_FREQ);
  }

  /// <summary>
  /// Walks backwards so RemoveAt is safe. A finished NPC whose event is reusable is kept with Stay
  /// and announced through OnReusableChanged, without paying done rewards. Any other finished NPC
  /// is cleaned up according to its event type and then pays done. Either way the event leaves
  /// activeEvents.
  /// </summary>
  private void RemoveEvents()
  {
    // Remove any events we've finished
    for (int i = activeEvents.Count - 1; i >= 0; --i)
    {
      Story.Event current = activeEvents[i];
      StoryNPC npc = (StoryNPC)current.component;
      if (npc.Finished != StoryNPC.Result.Running)
      {
        // The npc is reusable, so just store it without destroying...
        if (Story.NPCIsReusable(current))
        {
          Debug.Log("[Story Manager] Storing for reuse: " + npc.gameObject.name);
          npc.Stay();
          reusable.Add(npc.gameObject);
          OnReusableChanged(reusable);
        }
        // catch all using a switch...
        else
        {
          Debug.LogFormat("[Story Manager] Removing NPC: {0} for event: {1}", npc.gameObject.name, npc.AttachedEvent.name);
          // Freeing the radio lets the next Radio, Comment or thief event start.
          if (npc.AttachedEvent.type == Story.EventTypes.Radio || npc.AttachedEvent.type == Story.EventTypes.Comment)
          {
            radioInUse = false;
          }
          else if (npc.AttachedEvent.type == Story.EventTypes.Car)
          {
            // Car events give the squad car back to traffic (MarkDone paid their rewards).
            trafficManager.ReleaseSquadCar();
            // clean up the traffic manager stuff here...
          }
          else if(npc.AttachedEvent.type == Story.EventTypes.Trigger)
          {
            Destroy(npc.gameObject);
          }
          // Despawn anything else, if it exists
          else if(PoolManager.Pools["People"].IsSpawned(npc.transform))
          {
            PoolManager.Pools["People"].Despawn(npc.transform);
          }

          Globals.Rewards(npc.AttachedEvent.done);
        }
        activeEvents.RemoveAt(i);
      }
    }
  }

  /// <summary>
  /// An event with no fail conditions never counts as failed, whatever CheckConditions would say
  /// about an empty list.
  /// </summary>
  private bool EventFailed(Story.Event _event)
  {
    return _event.conditionsFail.Count > 0 && Globals.CheckConditions(_event.conditionsFail);
  }

  /// <summary>
  /// On the first pass, ready Car events start ahead of all others. Every pass then walks pending
  /// events from the end, so RemoveAt leaves unvisited indices intact. Failed Radio, Comment,
  /// Rewards, Chat and Wwise events are dropped. Every other ready event is started by type and
  /// removed unless repeatEvent is set.
  /// </summary>
  private void StartEvents()
  {
    // Process any start first conditions here (MUST BE CAR EVENT, oy!)...
    if (firstRun)
    {
      for (int i = events.Count - 1; i >= 0; --i)
      {
        Story.Event current = events[i];
        // These Car events start without the CanTalk check the main loop applies to Car events.
        if (current.type == Story.EventTypes.Car && CanStartEvent(current))
        {
          Debug.Log("[Story Manager] Hard execute car event first");
          StartCarEvent(current);
          events.RemoveAt(i);
        }
      }
      firstRun = false;
    }
    for (int i = events.Count - 1; i >= 0; --i)
    {
      bool noStart = false;
      Story.Event current = events[i];

      if (EventFailed(current))
      {
        // Event types not listed here are kept even when their fail conditions hold, and may still
        // start below.
        switch (current.type)
        {
          case Story.EventTypes.Radio:
          case Story.EventTypes.Comment:
          case Story.EventTypes.Rewards:
          case Story.EventTypes.Chat:
          case Story.EventTypes.Wwise:
            Debug.LogFormat("[Story Manager] Removing event: {0} because of fail condition", current.name);
            events.RemoveAt(i);
            noStart = true;
            break;
        }
      }
      if (CanStartEvent(current) && !noStart)
      {
        switch (current.type)
        {
          case Story.EventTypes.Wwise:
            StartWwise(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.RTC:
            StartRTC(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.NPC:
            StartNPCEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Guide:
            StartGuideEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Chat:
            // A Chat event stays pending when the player cannot talk or StartChat returns false,
            // and is tried again on the next pass.
            if (game.PC.CanTalk)
            {
              if (StartChat(current))
              {
                if (!repeatEvent)
                {
                  events.RemoveAt(i);
                }
              }
            }
            break;
          case Story.EventTypes.Comment:
            // When the radio is busy or the player cannot talk, the event stays in the list and is
            // retried on a later pass.
            if (!radioInUse && game.PC.CanTalk)
            {
              StartRadioEvent(current);
              if (!repeatEvent)
              {
                events.RemoveAt(i);
              }
            }
            break;
          case Story.EventTypes.Radio:
            if (!radioInUse && game.PC.CanTalk)
            {
              StartRadioEvent(current);
              if (!repeatEvent)
              {
                events.RemoveAt(i);
              }
            }
            break;
          case Story.EventTypes.Rewards:
            Debug.Log("[Story Manager] Rewards event: " + current.name);
            Globals.Rewards(current.rewards);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          // CanStartEvent lets Check events through regardless, so the conditions are tested here
          // to choose between rewards and penalties.
          case Story.EventTypes.Check:
            // Set data flag data based on success or not...
            if (Globals.CheckConditions(current.conditionsStart))
            {
              Debug.LogFormat("[Story Manager] Check event: {0} passed", current.name);
              Globals.Rewards(current.rewards);
            }
            else
            {
              Debug.LogFormat("[Story Manager] Check event: {0} failed", current.name);
              Globals.Rewards(current.penalties);
            }

            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Trigger:
            StartTriggerEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Tagger:
            StartTaggerEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Preacher:
            StartPreacherEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Walker:
            StartWalkerEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Shoplifter:
            if (!radioInUse && game.PC.CanTalk)
            {
              StartShoplifterEvent(current);
              if (!repeatEvent)
              {
                events.RemoveAt(i);
              }
            }
            break;
          case Story.EventTypes.RadioThief:
            if (!radioInUse && game.PC.CanTalk)
            {
              StartRadioThiefEvent(current);
              if (!repeatEvent)
              {
                events.RemoveAt(i);
              }
            }
            break;
          case Story.EventTypes.CarThief:
            if (!radioInUse && game.PC.CanTalk)
            {
              StartCarThiefEvent(current);
              if (!repeatEvent)
              {
                events.RemoveAt(i);
              }
            }
            break;
          case Story.EventTypes.Car:
            if (game.PC.CanTalk)
            {
              StartCarEvent(current);
              if (!repeatEvent)
              {
                events.RemoveAt(i);
              }
            }
            break;
          case Story.EventTypes.Skip:
            StartSkipTime(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Clearparking:
            StartClearParkingEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Robbery:
            StartRobberyEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Wanted:
            StartWantedEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Wait:
            StartWaitNPC(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Timer:
            StartTimerNPC(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Find:
            StartFindEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Attraction:
            StartAttractionEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Fire:
            StartFireEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Hitman:
            StartHitmanEvent(current);
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;
          case Story.EventTypes.Random:
            int roll = Globals.Random();
            // The threshold is clamped to 100 and stored back. A roll at or below it pays rewards,
            // otherwise penalties; a threshold of 40 pays rewards for rolls up to 40.
            if(current.aux[0] > 100 )
            {
              current.aux[0] = 100;
            }
            Debug.LogFormat("[Story Manager] Random event: {0} random: {1} threshold: {2}", current.name, roll, current.aux[0]);
            if (roll <= current.aux[0])
            {
              Globals.Rewards(current.rewards);
            }
            else
            {
              Globals.Penalties(current.penalties);
            }
            if (!repeatEvent)
            {
              events.RemoveAt(i);
            }
            break;

        }
      }
      repeatEvent = false;
    }

    // Arbitrary 'talking in the car' code...
    if (closestPersonToPlayer != null && Vector3.Distance(closestPersonToPlayer.position, Game.PlayerTransform.position) > MAX_CHAT_RANGE)
    {
      // Ends the chat once its partner is beyond MAX_CHAT_RANGE. The check runs only on passes
      // where StartEvents runs.
      Conversations.Instance.ChatStop();
      closestPersonToPlayer = null;
    }
  }

  // Stop updating the story events
  public void DisableUpdate()
  {
    // Stopping coroutines also cancels pending RTC timeouts, so their rewards or penalties are
    // never paid.
    StopAllCoroutines();
    CancelInvoke("CallUpdate");
  }

  // Start updating the story events
  public void EnableUpdate()
  {
    // The first call comes after 0.1 seconds, then one every Game.UPDATE_FREQ seconds. OnEnable
    // and OnDisable tie this schedule to the component's enabled state.
    InvokeRepeating("CallUpdate", 0.1f, Game.UPDATE_FREQ);
  }

  void OnEnable()
  {
    EnableUpdate();
  }

  void OnDisable()
  {
    DisableUpdate();
  }

}
