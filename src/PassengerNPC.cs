/*
 * Moves a person away to a target, hides it, walks it back to where it started and then disposes
 * of it. Awake makes None the initial state; callers set target and speed, then set CurrentState
 * to Leave. The agent callback moves the person to Hide, nothing here leaves Hide, so Return must
 * be set through CurrentState, and reaching the start again leads to Done.
 */
using UnityEngine;
using Prime31.StateKitLite;

public enum PassengerNPCState
{
    None,
    Leave,
    Hide,
    Return,
    Done
}

public class PassengerNPC : StateKitLite<PassengerNPCState>
{
    #region Variables
    [HideInInspector]
    public Vector3 target;
    [HideInInspector]
    public float speed;
    PolyNavAgent agent;
    Vector3 startPoint;
    Actor actor;
    #endregion

    public PassengerNPCState CurrentState
    {
        get
        {
            return currentState;
        }
        set
        {
            currentState = value;
        }
    }

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();
        initialState = PassengerNPCState.None;
        agent = GetComponent<PolyNavAgent>();
        actor = GetComponent<Actor>();
    }

    #endregion

    #region State machine

    void Leave_Enter()
    {
        // The start point is captured here so that Return can walk back to it.
        startPoint = transform.position;
        agent.enabled = true;
        // The leaving speed is 1.25 to 1.5 times the given speed, e.g. 4 gives 5 to 6.
        agent.maxSpeed = speed * Random.Range(1.25f, 1.5f);
        // An invalid target only logs a warning; the destination is still set.
        if (!Game.Instance.PC.walkmesh.PointIsValid(target))
        {
            Debug.LogWarning("[PassengerNPC] Destination is invalid: " + target);
        }
        agent.SetDestination(target, LeaveReached);
    }

    void LeaveReached(bool reached)
    {
        CurrentState = PassengerNPCState.Hide;

    }

    void Hide_Enter()
    {
        // The agent and renderers are both off while hidden.
        agent.enabled = false;
        actor.EnableRenderers(false);
    }

    void Return_Enter()
    {
        actor.EnableRenderers(true);
        agent.enabled = true;
        agent.maxSpeed = speed * UnityEngine.Random.Range(1.4f, 1.5f);
        agent.SetDestination(startPoint, ReturnReached);
    }

    void ReturnReached(bool reached)
    {
        agent.enabled = false;
        CurrentState = PassengerNPCState.Done;
    }

    void Done_Enter()
    {
        People.DisposePerson(gameObject);
        Destroy(this);
    }
    #endregion
}
