/*
 * Walks a guide person to the single goal of a story event while the player approaches that same
 * point, then grants the event's rewards and disposes of the guide once the agent reports the
 * outcome. Init must run first: it stores the event, looks up the goal's spawn point, notes
 * whether the goal is an interior, sets the agent speed and registers DestinationReached as the
 * path callback. DestinationReached reads those fields to send the player into the interior or
 * back to idle.
 */
using DG.Tweening;
using UnityEngine;

public class GuideNPC : MonoBehaviour
{
    PolyNavAgent agent;
    GameObject other;
    bool enterInterior = false;
    #region Properties
    public Story.Event AttachedEvent { get; set; }
    #endregion
    #region Callback
    /// <summary>
    /// Called by the nav agent with the arrival result; done rewards are applied either way, but
    /// event rewards only on arrival.
    /// </summary>
    void DestinationReached(bool isReached)
    {
        if (AttachedEvent.conversations.Count > 0)
        {
            Game.Instance.conversations.TalkStop();
        }

        // Rewards (for a guide that got there) are granted before the person is disposed, so they
        // are applied even though this component is destroyed right after.
        enabled = false;
        if (isReached)
        {
            Globals.Rewards(AttachedEvent.rewards);
        }
        Globals.Rewards(AttachedEvent.done);

        People.DisposePerson(gameObject);
        Destroy(this);

        // Destroy only takes effect at the end of the frame, so the fields read here are still
        // set.
        if (enterInterior && isReached)
        {
            Game.Instance.PC.Other = other;
            Game.Instance.PC.ChangeState(PlayerState.Interior);
        }
        else
        {
            Game.Instance.PC.ChangeState(PlayerState.Idle);
        }
    }
    #endregion
    public void Init(Story.Event _event)
    {
        enterInterior = false;
        AttachedEvent = _event;

        // Zero or several goals log an error and return before the agent or the player state is
        // touched.
        if (_event.goals.Count != 1)
        {
            Debug.LogErrorFormat("[Guide NPC] Missing goal for event: {0}", _event.name);
            return;
        }

        string goal = _event.goals[0];
        Vector3 goTo = SpawnPointsPool.GetSpawn(goal).gameObject.transform.position;
        if (InteriorsManager.interiors.ContainsKey(goal))
        {
            enterInterior = true;
            other = InteriorsManager.interiors[goal].gameObject;
            Debug.Log("[Guide NPC] Guiding to interior: " + goal);
        }
        else
        {
            Debug.Log("[Guide NPC] Guiding to: " + goal);
        }

        // Speed is refreshed before it is read, so the guide stays slightly ahead: a player speed
        // of 100 gives a guide speed of 106, unless aux[0] sets it directly.
        Game.Instance.PC.UpdateSpeed();
        agent = GetComponent<PolyNavAgent>();
        if (_event.aux.Count == 0)
        {
            agent.maxSpeed = Game.Instance.PC.currentSpeed * 1.06f;
        }
        else
        {
            agent.maxSpeed = _event.aux[0];
        }

        if (!agent.SetDestination(goTo, DestinationReached))
        {
            Debug.LogWarning("[WalkerNPC] Destination is invalid");
        }
        Game.Instance.PC.destination = goTo;
        Game.Instance.PC.ChangeState(PlayerState.Approach);

        if (AttachedEvent.conversations.Count > 0)
        {
            Game.Instance.conversations.Talk(
                Game.Instance.PC.AvatarTransform.gameObject,
                gameObject,
                Globals.RandomElement(AttachedEvent.conversations)
            );
        }
    }
}
