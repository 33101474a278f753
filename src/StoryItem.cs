using System;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class StoryItem : InterfaceBase, IClickable, ISelectable
{
    public enum EventEndEffect
    {
        Despawn,
        PlayAnimationAndDespawn,
        PlayAnimationMoveAndDespawn,
        Stay,
    }

    /// <summary>
    /// Min distance when jack finds the item by clicking
    /// </summary>
    [Tooltip("Range in pixels to mark the item as found when player clicks on it first. Jack will approach the item.")]
    public float findDistance = 25f;

    /// <summary>
    /// Additional effect when the event should be set as done
    /// </summary>
    [Tooltip("Additional effect after finding the item: Despawn despawns the item, PlayAnimationAndDespawn plays an animation defined below. PlayAnimationMoveAndDespawn additionally moves the item with the moveVector speed")]
    public EventEndEffect eventEndEffect;

    /// <summary>
    /// Moving the material
    /// </summary>
    [Tooltip("Moves the item in time before despawning")]
    public Vector3 moveVector = Vector3.zero;

    /// <summary>
    /// If event ends with an animation, this is the animation name
    /// </summary>
    [Tooltip("Animation to play when PlayAnimationAndDespawn option is chosen")]
    public string animationName;

    /// <summary>
    /// Wait this amount of time (seconds) before despawning
    /// </summary>
    [Tooltip("Wait this amount of seconds before despawning the item (used mainly when playing the animation)")]
    public float despawnWaitTime;

    /// <summary>
    /// Is this item clickable? Added this so the item can't be clicked twice, it throws an error in Update if you do.
    /// </summary>
    [HideInInspector]
    public bool IsClickable { get; private set; }

    /// <summary>
    /// The minimum distance of the item to start the action
    /// </summary>
    float findDistanceSqrt;
    /// <summary>
    /// The cached distance between item and Jack, used with conditions to start event action
    /// </summary>
    float distanceSqrt;

    // An array of destinations to move Jack at
    Vector3[] approachVectors = {
        new Vector3(-14f, 0),
        new Vector3(-10f, -6f),
        new Vector3(14f, 0),
        new Vector3(10f, -6f),
        new Vector3(-3, -8f),
    };

    // Sequence of indices for approachVectors Array for approaching to item from right
    int[] approachRightSequence = {
        2, 3, 1, 0, 4
    };

    // Sequence of indices for approachVectors Array for approaching to item from left
    int[] approachLeftSequence = {
        0, 1, 2, 3, 4
    };

    /// <summary>
    /// Find a suitable spot around the item for the player to approach it.
    /// </summary>
    public Vector3 GetDestination(PolyNav2D walkmesh)
    {
        // Tries the offsets in order and returns the first point on the walkmesh. The right
        // sequence starts with the right-side offsets, so the player does not have to cross the
        // item.
        Vector3 itemPos = transform.position;
        Vector3 playerPos = Game.PlayerTransform.position;
        Vector3 destination = itemPos;

        // Choose approach direction
        int[] sequence = playerPos.x >= itemPos.x ? approachRightSequence : approachLeftSequence;

        for(int i = 0; i < sequence.Length; i++)
        {
            var point = approachVectors[sequence[i]];
            destination = itemPos + point;

            if(walkmesh.PointIsValid(destination)) {
                return destination;
            }
        }

        // If no offset is valid, the player walks to the item itself.
        return itemPos;
    }

    /// <summary>
    /// At which state should place player, when approaching this item
    /// </summary>
    /// <returns></returns>
    public PlayerState GetState() {
        return PlayerState.Item;
    }

    /// <summary>
    /// Object's animations, if has such
    /// </summary>
    Animator anim;

    /// <summary>
    /// Effect on item at the start
    /// </summary>
    public string effectOnLeave;

    /// <summary>
    /// Effect for the item when player has failed the event
    /// </summary>
    public string effectOnFail;

    // All events related to the story item
    [HideInInspector] public Story.Event AttachedEvent { get; set; }
    [HideInInspector] public List<string> ConditionsActivate { get; set; }
    [HideInInspector] public List<string> ConditionsLeave { get; set; }
    [HideInInspector] public List<string> ConditionsFail { get; set; }

    // Collider 2D box for clicking
    BoxCollider2D box;

    // Item outline
    GameObject outline;
    bool active = false;
    bool passive = false;

    public bool IsSelected { get; set; }

    //To avoid playing the same conversation
    int lastConversation = 999;

    void Awake()
    {
        if(Game.Instance == null) { // Prefab mode
            enabled = false;
        }
        box = GetComponent<BoxCollider2D>();
        anim = GetComponent<Animator>();

        // The outline is the child sprite whose name is the item's sprite name plus "_outline".
        // Without one, highlighting does nothing.
        var sprites = transform.GetComponentsInChildren<SpriteRenderer>(true);
        foreach(var t in sprites) {
            if(t.sprite.name.Equals(transform.GetComponent<SpriteRenderer>().sprite.name + "_outline")) {
                outline = t.gameObject;
                break;
            }
        }

        UnHighlight();
    }

    void OnDespawned()
    {
        transform.position = Vector3.zero;
    }

    /// <summary>
    /// Sets the items' inactive when it is far away
    /// </summary>
    public void Stay() {
        passive = true;
    }

    /// <summary>
    /// Activate when close to it
    /// </summary>
    public void Activate() {
        passive = false;
    }

    public GameObject GetActorObject()
    {
        return gameObject;
    }

    void SetActive(bool isActive)
    {
        box.enabled = isActive;
        IsClickable = active = isActive;
    }

    public void GetReady()
    {
        Debug.Log("[Story Item] GetReady + " + AttachedEvent.name);
        // A reused item was switched off when it left or failed.
        enabled = true;
        ConditionsActivate = AttachedEvent.conditionsActivate;
        // Squared so it can be compared with sqrMagnitude without a square root: 25 gives 625.
        findDistanceSqrt = findDistance * findDistance;

        // Start the item as inactive if there are conditions
        SetActive(false);

        // With no conditions, or ones already met, the item is active at once. Otherwise they are
        // polled every 0.2 seconds.
        if(ConditionsActivate == null || ConditionsActivate.Count == 0 || Globals.CheckConditions(ConditionsActivate))
        {
            Globals.SetActive(AttachedEvent.name);
            SetActive(true);
        }
        else
        {
            StartCoroutine(CheckActivateConditions());
        }
    }

    IEnumerator CheckActivateConditions() {
        while(!active)
        {
            yield return new WaitForSeconds(Game.UPDATE_FREQ);
            if(Globals.CheckConditions(ConditionsActivate))
            {
                Globals.SetActive(AttachedEvent.name);
                SetActive(true);
                break;
            }
        }
    }

    void CheckFindDistance()
    {
        distanceSqrt = (Game.Instance.PC.transform.position - transform.position).sqrMagnitude;
        if(distanceSqrt <= findDistanceSqrt)
        {
            // IsClickable is cleared first so later frames cannot trigger the find again while the
            // conversation runs.
            IsClickable = false;
            UnSelect();

            Debug.Log("[Story Item] In distance to: " + name);
            var conv = GetConversation();
            Debug.Log("[Story Item] Story Item conversation: " + conv);

            if(!string.IsNullOrEmpty(conv)) {
                Game.Instance.PC.ChangeState(PlayerState.Item);

                Debug.Log("[Story Item] Trying to tell story item conversation: " + conv);
                Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, conv, null, null);
                StartCoroutine(WaitForConversationEnd());
            } else {
                MarkDone();
            }
        }
    }

    IEnumerator WaitForConversationEnd() {
        while(Game.Instance.conversations.TalkInProgress) {
            yield return null;
        }
        MarkDone();
    }

    /// <summary>
    /// Button pressed while finding the item
    /// </summary>
    public void MarkDone()
    {
        Game.Instance.PC.ChangeState(PlayerState.Idle);

        // A Stay item remains active in Globals after it is found.
        if(eventEndEffect != EventEndEffect.Stay)
            Globals.ClearActive(AttachedEvent.name);

        // Check for penalties and rewards when event is done
        if(Globals.CheckFailConditions(ConditionsFail))
        {
            // Penalties
            Globals.Penalties(AttachedEvent.penalties);
        } else {
            // Rewards
            Globals.Rewards(AttachedEvent.rewards);
        }

        box.enabled = false;
        IsClickable = false;

        // Check how to extinguish from the scene
        switch(eventEndEffect)
        {
            case EventEndEffect.Despawn:
                StartCoroutine(WaitAndDespawn());
                break;

            case EventEndEffect.PlayAnimationAndDespawn:
                PlayAnimationAndDespawn();
                break;

            case EventEndEffect.PlayAnimationMoveAndDespawn:
                StartCoroutine(MoveAndDespawn());
                break;
        }
    }

    /// <summary>
    ///  Event is left, without play doing anything with it. The item just despawns
    /// </summary>
    public void Leave()
    {
        Debug.Log("EVENT ITEM LEAVE");
        if(!string.IsNullOrEmpty(effectOnLeave)) {
            var pos = transform.position;
            PoolManager.Pools["StoryFX"].Spawn(effectOnLeave, pos, Quaternion.identity);
        }

        Globals.ClearActive(AttachedEvent.name);

        box.enabled = false;
        IsClickable = false;
        // Update stops checking, so the item leaves or fails once while it waits to despawn.
        enabled = false;

        StartCoroutine(WaitAndDespawn());
    }

    /// <summary>
    /// Event has failed
    /// </summary>
    public void Fail()
    {
        Debug.Log("EVENT ITEM LEAVE");
        if(!string.IsNullOrEmpty(effectOnFail))
        {
            var pos = transform.position;
            PoolManager.Pools["StoryFX"].Spawn(effectOnFail, pos, Quaternion.identity);
        }

        Globals.ClearActive(AttachedEvent.name);

        box.enabled = false;
        IsClickable = false;
        // Update stops checking, so the item leaves or fails once while it waits to despawn.
        enabled = false;

        StartCoroutine(WaitAndDespawn());
    }

    void PlayAnimationAndDespawn()
    {
        if(anim != null && !string.IsNullOrEmpty(animationName))
        {
            anim.Play(animationName);
        }
        StartCoroutine(WaitAndDespawn());
    }

    IEnumerator WaitAndDespawn()
    {
        yield return new WaitForSeconds(despawnWaitTime);
        PathologicalGames.PoolManager.Pools["StoryItems"].Despawn(transform);
    }

    /// <summary> Move Item in time before despawning </summary>
    IEnumerator MoveAndDespawn()
    {
        MoveVector move = GetComponent<MoveVector>();
        if(anim != null && !string.IsNullOrEmpty(animationName))
        {
            anim.Play(animationName);
        }
        var startTime = Time.time;

        // Moves by moveVector per second for despawnWaitTime seconds, then despawns.
        while(Time.time <= startTime + despawnWaitTime)
        {
            yield return null;
            if(move != null)
                Debug.Log(move.moveVector);
            transform.position += moveVector * Time.deltaTime;
        }

        PathologicalGames.PoolManager.Pools["StoryItems"].Despawn(transform);
    }

    public string GetConversation()
    {
        string conversation = null;

        // With more than one conversation, the same one is never picked twice in a row. An empty
        // list gives null, so the item is marked done at once.
        if(AttachedEvent.conversations.Count > 1) {
            while(true) {
                int i = UnityEngine.Random.Range(0, AttachedEvent.conversations.Count);
                if(i != lastConversation) {
                    lastConversation = i;
                    conversation = AttachedEvent.conversations[i];
                    break;
                }
            }
        } else if(AttachedEvent.conversations.Count == 1) {
            conversation = AttachedEvent.conversations[0];
        }

        Debug.Log("[Story Item] Retrieved conversation: " + conversation);
        return conversation;
    }

    void Update()
    {
        // Check event leave condition
        if(AttachedEvent.conditionsLeave.Count > 0 && Globals.CheckConditions(AttachedEvent.conditionsLeave))
        {
            Leave();
        }

        if(AttachedEvent.conditionsFail.Count > 0 && Globals.CheckConditions(AttachedEvent.conditionsFail)) {
            Fail();
        }

        if(!active)
            return;

        if(passive)
            return;

        if(IsSelected) {
            CheckFindDistance();
        }
    }

    public void Select()
    {
        if(!active) {
            return;
        }

        if(!IsSelected) {
            IsSelected = true;
        }
    }

    public void UnSelect()
    {
        if(IsSelected) {
            IsSelected = false;
        }
    }

    void Highlight()
    {
        if(!active) {
            return;
        }

        if(outline != null && !outline.activeSelf) {
            outline.SetActive(true);
        }
    }

    void UnHighlight()
    {
        if(outline != null && outline.activeSelf) {
            outline.SetActive(false);
        }
    }

    void OnMouseOver()
    {
        if(!active) {
            return;
        }

        if(passive) {
            return;
        }

        if(!enabled) {
            return;
        }

        // Items are not highlighted while the player is in an interior.
        if(Game.Instance.PC.CurrentState == PlayerState.Interior) {
            return;
        }

        if(IsClickable) {
            Highlight();
        }
    }

    void OnMouseExit()
    {
        if(passive) {
            return;
        }

        if(!enabled) {
            return;
        }

        // A selected item keeps its outline while the player walks to it.
        if(IsSelected) {
            return;
        }

        UnHighlight();
    }
}
