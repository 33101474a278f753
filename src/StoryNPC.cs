/*
 * Drives a story character tied to a Story.Event. GetReady either starts an automatic approach or
 * makes the NPC clickable with a marker. The conversation methods run the talk, and MarkDone
 * applies rewards or penalties, then either re-arms the NPC for a repeat or releases it. Finished
 * is the polled result: it reads forcedFinish, triggerReached, ContinueAction and the behavior
 * tree's status, which MarkDone and Update set. Update watches trigger events and fail conditions
 * each frame, unless Stay has made the NPC passive. AttachedEvent must be assigned before
 * GetReady, MarkDone or Finished are used.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(BehaviorDesigner.Runtime.BehaviorTree))]
public class StoryNPC : InterfaceBase, ITalkable, IClickable, ISelectable
{
    [HideInInspector] public Transform marker;
    [HideInInspector] public GameObject slot;
    [HideInInspector] public List<string> conversations;
    [HideInInspector] public bool IsClickable { get; private set; }
    [HideInInspector] public bool ContinueAction { get; set; }
    [HideInInspector] public bool ForcedBreak { get; set; }
    [HideInInspector] public Story.Event AttachedEvent { get; set; }
    [HideInInspector] public bool AutoActivate { get; set; }
    [HideInInspector] public List<string> ConditionsActivate { get; set; }
    [HideInInspector] public List<string> ConditionsLeave { get; set; }
    [HideInInspector] public List<string> ConditionsFail { get; set; }
    /// <summary>
    /// Checked in a fixed order. A forced finish wins. Trigger events depend only on whether the
    /// player reached the trigger. Other events finish only once MarkDone has set ContinueAction
    /// and the behavior tree has stopped running, and fail conditions holding at that point turn
    /// the result into Fail.
    /// </summary>
    [HideInInspector] public Result Finished
    {
        get {
            if (forcedFinish) {
                return Result.Finished;
            }
            if (AttachedEvent.type == Story.EventTypes.Trigger)
            {
                if (triggerReached)
                {
                    return Result.Finished;
                }
                return Result.Running;
            }
            if (ContinueAction && tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
            {
                if (Globals.CheckFailConditions(ConditionsFail))
                {
                    return Result.Fail;
                }
                return Result.Finished;
            }
            return Result.Running;
        }
    }

    private BoxCollider2D box;
    private PolyNavAgent agent;
    private Actor actor;

    private bool forcedFinish;
    [HideInInspector] public BehaviorDesigner.Runtime.BehaviorTree tree;
    [HideInInspector] public UnityEngine.UI.Text debugText;
    private bool passive;
    private bool triggerReached;
    /// <summary>
    /// Stand-off points around a character: two on the left (-14,0 and -10,-6), two on the right
    /// (14,0 and 10,-6) and one below (-3,-8).
    /// </summary>
    private Vector3[] approachVectors = new Vector3[]
    {
        new Vector3(-14, 0, 0),
        new Vector3(-10, -6, 0),
        new Vector3(14, 0, 0),
        new Vector3(10, -6, 0),
        new Vector3(-3, -8, 0)
    };

    /// <summary>
    /// Tries the right-side offsets first, then the left, then the one below; approachLeftSequence
    /// starts from the left instead.
    /// </summary>
    private int[] approachRightSequence = new int[]
    {
        2,
        3,
        1,
        0,
        4
    };

    private int[] approachLeftSequence = new int[]
    {
        0,
        1,
        2,
        3,
        4
    };

    /// <summary>
    /// Index of the last pick in GetConversation; starting at 999, the first pick is accepted for
    /// any list of up to 999 entries.
    /// </summary>
    private int lastConversation = 999;

    public bool IsDuringConversation { get; set; }
    public bool IsSelected { get; set; }
    public GameObject GetActorObject() { return gameObject; }

    /// <summary>
    /// Picks where the player should stand to talk: offsets around the NPC are tried starting on
    /// the player's side, and the first valid walkmesh point wins. Example: with the NPC at
    /// (100,50) and the player at (150,50), the right sequence tries (114,50), then (110,44),
    /// (90,44), (86,50) and (97,42).
    /// </summary>
    public Vector3 GetDestination(PolyNav2D walkmesh)
    {
        var npcPos = transform.position;
        var pcPos = Game.PlayerTransform.position;

        Vector3 approach = npcPos;

        // based on player's position decide which approach direction is first
        var approachSequence = (pcPos.x >= npcPos.x) ? approachRightSequence : approachLeftSequence;

        for (int i = 0; i < approachSequence.Length; i++)
        {
            var approachVector = approachVectors[approachSequence[i]];
            approach = npcPos + approachVector;

            if (walkmesh.PointIsValid(approach))
            {
                return approach;
            }
        }

        // if no approach point was found (for example the NPC is trapped in a cage,) the npc uses its own position as an approach point
        return npcPos;
    }

    /// <summary>
    /// Mirror of GetDestination for an NPC walking to the player: offsets are added to the player's
    /// position, and the NPC's own side is tried first, so an NPC at x=150 and a player at x=100
    /// first try the player's position plus (14,0).
    /// </summary>
    public Vector3 GetDestinationAroundPlayer(PolyNav2D walkmesh)
    {
        var npcPos = transform.position;
        var pcPos = Game.PlayerTransform.position;

        Vector3 approach;

        // based on player's position decide which approach direction is first
        var approachSequence = (pcPos.x < npcPos.x) ? approachRightSequence : approachLeftSequence;

        for (int i = 0; i < approachSequence.Length; i++)
        {
            var approachVector = approachVectors[approachSequence[i]];
            approach = pcPos + approachVector;

            if (walkmesh.PointIsValid(approach))
            {
                return approach;
            }
        }

        // if no approach point was found, the player's position is used as an approach point
        return pcPos;
    }

    /// <summary>
    /// Without a running game the component disables itself. A missing box collider is added
    /// disabled, so the NPC takes no clicks until GetReady enables it.
    /// </summary>
    private void Awake()
    {
        if (Game.Instance == null) {
            enabled = false;
        }
        actor = GetComponent<Actor>();
        agent = GetComponent<PolyNavAgent>();
        tree = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
        box = GetComponent<BoxCollider2D> ();
        if (box == null) {
            box = gameObject.AddComponent<BoxCollider2D>();
            box.enabled = false;
        }
    }

    void OnSpawned()
    {
        agent.enabled = true;
    }

    /// <summary>
    /// Resets to the origin and switches off navigation, the behavior tree and this component.
    /// </summary>
    void OnDespawned()
    {
        transform.position = Vector3.zero;
        agent.enabled = false;
        tree.enabled = false;
        enabled = false;
    }

    void OnDestroy()
    {
        if (debugText != null) {
            DestroyObject(debugText.gameObject);
        }
    }

    /// <summary>
    /// Update skips all its checks until Activate clears this.
    /// </summary>
    public void Stay()
    {
        passive = true;
    }

    /// <summary>
    /// Clears all progress flags, so Finished reports Running again.
    /// </summary>
    public void Activate()
    {
        ContinueAction = false;
        passive = false;
        forcedFinish = false;
        ForcedBreak = false;

    }

    public PlayerState GetState()
    {
        return PlayerState.Talk;
    }

    public void Forced()
    {
        Globals.SetActive(AttachedEvent.name);
    }
    /// <summary>
    /// With AutoActivate the approach starts at once. A first activate condition of "auto:range"
    /// makes the NPC walk, at its actor speed, to a point beside the player while the player is
    /// held in Talk. Otherwise the player is sent into Approach toward a point beside the NPC.
    /// Without AutoActivate the NPC only becomes clickable and shows its marker.
    /// ConditionsActivate, when not null, must hold at least one entry.
    /// </summary>
    public void GetReady()
    {
        if (AutoActivate)
        {
            TextEmitter.FlushQueue();
            Game.Instance.PC.Other = gameObject;

            if (ConditionsActivate != null && ConditionsActivate [0] == "auto:range") {
                agent.enabled = true;
                var destination = (Vector2)GetDestinationAroundPlayer (Game.Instance.PC.walkmesh);

                agent.maxSpeed = GetComponent<Actor>().speed;
                agent.SetDestination(destination);
                Game.Instance.PC.ChangeState(PlayerState.Talk); // player can't move while talking.
            } else {
                Game.Instance.PC.destination = GetDestination (Game.Instance.PC.walkmesh);
                Game.Instance.PC.ApproachTarget = gameObject;
                Game.Instance.PC.IsAutoApproachEnabled = true;
                Game.Instance.PC.ChangeState (PlayerState.Approach);
            }
        } else
        {
            Debug.LogFormat("[Story NPC] NPC: {0} waiting for interaction", name);
            box.enabled = true;
            IsClickable = true;

            if (marker)
            {
                marker.gameObject.SetActive(true);
            }
        }

		// Story-marked NPC events are registered with the story manager and get one
		// AttractionDispatcher; MarkDone undoes both.
		if (AttachedEvent.type == Story.EventTypes.NPC
			&& AttachedEvent.marker == "marker_story")
		{
			Game.Instance.storyManager.ActiveNPCs.Add (transform);

			if (!gameObject.GetComponent<AttractionDispatcher> ()) {
				gameObject.AddComponent<AttractionDispatcher> ();
			}
		}

        Globals.SetActive(AttachedEvent.name);
    }

    public void IdleDone()
    {
        Globals.ClearActive(AttachedEvent.name);

        // As in MarkDone: fail conditions met while idling give penalties, otherwise rewards.
        if (Globals.CheckFailConditions(ConditionsFail))
        {
            Globals.Penalties(AttachedEvent.penalties);
        }
        else
        {
            Globals.Rewards(AttachedEvent.rewards);
        }
    }

    /// <summary>
    /// Rewards or penalties come first. A repeating event whose leave conditions are unmet and
    /// which has not failed returns early without setting ContinueAction, so the NPC stays
    /// clickable and Finished stays Running. Otherwise ContinueAction is set, clicks stop and the
    /// marker returns to its pool.
    /// </summary>
    public void MarkDone()
    {
        Globals.ClearActive(AttachedEvent.name);

        if (Globals.CheckFailConditions(ConditionsFail))
        {
            Globals.Penalties(AttachedEvent.penalties);
        }
        else
        {
            Globals.Rewards(AttachedEvent.rewards);
        }

        // A reusable NPC reports Finished at once, without waiting for its tree.
        forcedFinish = Story.NPCIsReusable(AttachedEvent);

		if (AttachedEvent.type == Story.EventTypes.NPC 
			&& AttachedEvent.marker == "marker_story")
		{
			Game.Instance.storyManager.ActiveNPCs.Remove (transform);

			if (gameObject.GetComponent<AttractionDispatcher> ()) {
				Destroy (gameObject.GetComponent<AttractionDispatcher> ());
			}
		}

        if (Story.NPCIsRepeating(AttachedEvent) 
            && !Globals.CheckConditions(ConditionsLeave)
            && !Globals.CheckFailConditions(ConditionsFail))
        {
            if (marker != null) {
                marker.gameObject.SetActive(true);
            }

            Debug.LogFormat("[Story NPC] NPC: {0} action repeats", name);
            return;
        }

        ContinueAction = true;
        box.enabled = false;
        IsClickable = false;

        // cleanup
        if (marker != null) {
            // The reference is dropped after despawning, so the marker checks in GetReady and
            // EnterConversation skip it.
            marker.GetComponent<NPCMarker>().OnDespawned();

			PathologicalGames.PoolManager.Pools["Markers"].Despawn(marker);

			marker = null;
        }

        Debug.LogFormat("[Story NPC] Done NPC: {0} for event: {1}", name, AttachedEvent.name);
    }

    /// <summary>
    /// With several conversations, indices are redrawn until one differs from the last, so none
    /// repeats twice in a row; two entries simply alternate. A single entry is always returned.
    /// </summary>
    public string GetConversation()
    {
        string conversation = null;

        if (AttachedEvent.conversations.Count > 1)
        {
            while (true)
            {
                int r = Random.Range(0, AttachedEvent.conversations.Count);

                if (r != lastConversation)
                {
                    lastConversation = r;
                    conversation = AttachedEvent.conversations[r];
                    break;
                }
            }
        }
        else
        {
            conversation = AttachedEvent.conversations[0];
        }

        return conversation;
    }

    /// <summary>
    /// Sets the event's daily flag, hides the marker and clears the player's selection for the
    /// talk.
    /// </summary>
    public void EnterConversation()
    {
        Globals.SetDailyFlag(AttachedEvent.name);
        IsDuringConversation = true;

        if (marker)
        {
            marker.gameObject.SetActive(false);
        }

        Game.Instance.PC.CurrentSelectable = null;
    }

    /// <summary>
    /// Without a story manager it returns before MarkDone, so the NPC stays in conversation.
    /// </summary>
    public void ExitConversation()
    {
        if (Game.Instance.storyManager == null) {
            return;
        }
        Game.Instance.storyManager.ChatCooldown();
        IsDuringConversation = false;

        MarkDone();
    }

    /// <summary>
    /// A trigger event pays out once, on the first frame the player's active triggers contain the
    /// event's actor; triggerReached then makes Finished return Finished. Other events are failed
    /// through MarkDone when fail conditions hold. A failure skips MarkDone's repeat branch and
    /// sets ContinueAction, so this runs once.
    /// </summary>
    private void Update()
    {
        if (passive) {
            return;
        }

        if (tree == null) {
            Debug.LogError("[Story NPC] BT component not present");
            Debug.Break();
        }

        if (AttachedEvent == null)
        {
            Debug.LogError("[Story NPC] Active story without AttachedEvent: " + name);
            return;
        }

		if (AttachedEvent.type == Story.EventTypes.Trigger && !triggerReached)
        {
            if (System.Array.IndexOf(Game.Instance.PC.activeTriggers, AttachedEvent.actor) >= 0)
            {
                triggerReached = true;
                Globals.SetDailyFlag(AttachedEvent.name);
                Globals.ClearActive(AttachedEvent.name);
                Globals.Rewards(AttachedEvent.rewards);
            }
        } 
        else if (Globals.CheckFailConditions(ConditionsFail) && !ContinueAction) 
        {
            Debug.LogFormat("[Story NPC] Failed NPC: {0} for event: {1}", name, AttachedEvent.name);
            MarkDone(); // give fk the rewards and penalties so that the player is not rewarded for spoofing a slaughter with a destructive action
        }
    }

    /// <summary>
    /// Highlight changes only on a real selection change, so repeated calls do nothing.
    /// </summary>
    public void Select()
    {
        if (IsSelected == false)
        {
            IsSelected = true;
            actor.Highlight();
        }
    }

    public void UnSelect()
    {
        if (IsSelected == true)
        {
            IsSelected = false;
            actor.UnHighlight();
        }
    }

    /// <summary>
    /// No hover highlight while disabled, while selected, or while the player is in an interior;
    /// OnMouseExit does not check the interior state.
    /// </summary>
    void OnMouseEnter () {
        if (!enabled) {
            return;
        }
        if (IsSelected) {
            return;
        }
        if (Game.Instance.PC.CurrentState == PlayerState.Interior) {
            return;
        }

        actor.Highlight ();
    }

    void OnMouseExit() {
        if (!enabled) {
            return;
        }
        if (IsSelected) {
            return;
        }
        actor.UnHighlight();
    }

    public enum Result
    {
        Running,
        Finished,
        Fail
    }
}
