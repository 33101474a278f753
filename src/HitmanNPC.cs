/*
 * Runs a hunter as a state machine that waits while the player is busy, chases the player's
 * avatar, and terminates the player when within 50 units. Start pauses game time and makes Wait
 * the initial state; Wait and Seek switch back and forth each tick on the player's NotBusy flag.
 * Destroy sets the game over reason, plays the draw animation toward the player, makes nearby
 * people panic, and schedules Flee two seconds later through Invoke. Flee heads for whichever edge
 * spawn point is farther away.
 */
using DG.Tweening;
using UnityEngine;
using Prime31.StateKitLite;

public enum HitmanNPCStates
{
    Wait,
    Seek,
    Destroy,
    Flee
}
  
public class HitmanNPC : StateKitLite<HitmanNPCStates>
{
    PolyNavAgent agent;
    Animator animator;
    Transform _transform;
    AutoAnimate autoAnimate;
    Vector3 destination = Vector3.zero;
    /// <summary>
    /// Its first reward, when present, becomes the game over reason in Destroy_Enter, so it must be
    /// assigned before that state is entered.
    /// </summary>
    public Story.Event _event;

    void Start()
    {
        agent = GetComponent<PolyNavAgent>();
        animator = GetComponent<Animator>();
        autoAnimate = GetComponent<AutoAnimate>();
        _transform = transform;
        Game.Instance.PauseTime(true);
        initialState = HitmanNPCStates.Wait;
    }

    #region Wait
    void Wait_Enter()
    {
        agent.Stop();
    }
    void Wait_Tick()
    {
        if (Game.Instance.PC.NotBusy)
        {
            currentState = HitmanNPCStates.Seek;
        }
    }
    #endregion

    #region Seek
    void Seek_Enter()
    {
        Debug.Log("[Hitman NPC] Seeking to destroy...");
        agent.SetDestination(Game.Instance.PC.AvatarTransform.position);
    }
    void Seek_Tick()
    {
        // A busy player sends the hunter back to waiting, with nothing more this tick.
        if (!Game.Instance.PC.NotBusy)
        {
            currentState = HitmanNPCStates.Wait;
            return;
        }

        Vector3 playerPosition = Game.Instance.PC.AvatarTransform.position;
        // Setting Destroy does not return, so the destination check below still runs on this tick.
        if (Vector3.Distance(transform.position, playerPosition) <= 50f)
        {
            currentState = HitmanNPCStates.Destroy;
        }

        // A new path is requested only when the player has moved, not on every tick.
        if (playerPosition != destination)
        {
            destination = playerPosition;
            agent.SetDestination(destination);
        }
    }
    #endregion

    #region Destroy
    void Destroy_Enter()
    {
        agent.Stop();
        autoAnimate.enabled = false;
        if (_event.rewards.Count > 0)
        {
            Globals.GameOverReason = _event.rewards[0];
        }
        else
        {
            Globals.GameOverReason = "go_terminated";
        }
        Game.Instance.PC.ChangeState(PlayerState.Terminated);
        Debug.Log("[Hitman NPC] Terminating player");
        Sounds.PostEvent("Play_Hitman", gameObject);
        // The draw animation faces the side the player stands on.
        if (Game.Instance.PC.AvatarTransform.position.x > _transform.position.x)
        {
            animator.Play("DrawRight");
        }
        else
        {
            animator.Play("DrawLeft");
        }

        // Nearby people panic away from the scene, around the midpoint between hunter and player
        // with a radius of 500.
        Game.Instance.people.Panic((transform.position + Game.Instance.PC.transform.position) * 0.5f, 500f);

        // Invoke finds FleeNow by its name, so renaming that method stops the switch to Flee
        // without a compile error.
        Invoke("FleeNow", 2);
    }

    void FleeNow()
    {
        currentState = HitmanNPCStates.Flee;
    }
    #endregion

    #region Flee
    void Flee_Enter()
    {
        Debug.Log("[Hitman NPC] Fleeing the murder scene...");
        autoAnimate.enabled = true;
        Transform left = SpawnPointsPool.GetSpawn("left");
        Transform right = SpawnPointsPool.GetSpawn("right");
        // Being nearer the left point sends the hunter right, and the reverse; speed rises 30% on
        // each entry, e.g. 2 becomes 2.6.
        if (Vector3.Distance(_transform.position, left.position) < Vector3.Distance(_transform.position, right.position))
        {
            Debug.Log("[Story Manager] Hitman NPC fleeing right");
            agent.maxSpeed *= 1.3f;
            agent.SetDestination(right.position);
        }
        else
        {
            Debug.Log("[Story Manager] Hitman NPC fleeing left");
            agent.maxSpeed *= 1.3f;
            agent.SetDestination(left.position);
        }
    }
    #endregion
}
