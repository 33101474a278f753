using System;
using UnityEngine;
using Prime31.StateKitLite;

public enum DumpTruckState
{
    None,
    Arrive,
    Pickup,
    Leave
}

/// <summary>
/// The garbage truck that GarbageManager sends for. Call brings it from enterPoint to the slot;
/// there it empties every bin of the street in pickupTime seconds, the bins taking no new bags
/// meanwhile, then drives to leavePoint, goes inactive, lets GarbageManager call it again and
/// calls back.
/// </summary>
public class DumpTruck : StateKitLite<DumpTruckState>
{
    public Transform enterPoint;
    public Transform leavePoint;
    public float speed = 150f;
    public float pickupTime = 3f;

    private Vector3 stopPosition;
    private Action onDone;

    public DumpTruckState CurrentState
    {
        get { return currentState; }
        set { currentState = value; }
    }

    protected override void Awake()
    {
        base.Awake();
        initialState = DumpTruckState.None;
    }

    /// <summary>
    /// Sends the truck to the slot. onDone runs once the truck has left the street.
    /// </summary>
    public void Call(GameObject slot, Action onDone)
    {
        this.onDone = onDone;
        stopPosition = slot.transform.position;
        gameObject.SetActive(true);
        CurrentState = DumpTruckState.Arrive;
    }

    void Arrive_Enter()
    {
        transform.position = new Vector3(enterPoint.position.x, enterPoint.position.y, transform.position.z);
    }

    void Arrive_Tick()
    {
        if (Drive(stopPosition)) CurrentState = DumpTruckState.Pickup;
    }

    /// <summary>
    /// Busy bins neither take bags nor count as full while the truck works.
    /// </summary>
    void Pickup_Enter()
    {
        foreach (GarbageContainer container in GarbageManager.Instance.containers)
        {
            container.isBusy = true;
        }
    }

    void Pickup_Tick()
    {
        if (elapsedTimeInState >= pickupTime) CurrentState = DumpTruckState.Leave;
    }

    /// <summary>
    /// Hides every shown bag; ResetContainerValue then zeroes the counts and frees the bins.
    /// </summary>
    void Pickup_Exit()
    {
        foreach (GarbageContainer container in GarbageManager.Instance.containers)
        {
            container.HideBag(container.shownBagsAmount);
        }
        GarbageManager.Instance.ResetContainerValue();
    }

    void Leave_Tick()
    {
        if (!Drive(leavePoint.position)) return;

        CurrentState = DumpTruckState.None;
        gameObject.SetActive(false);
        GarbageManager.Instance.dumptruckCalled = false;

        Action done = onDone;
        onDone = null;
        done?.Invoke();
    }

    bool Drive(Vector3 target) { return Car.Drive(transform, target, speed); }
}
