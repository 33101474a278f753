using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Runs a robbery story event. Two robbers, a driver and a passenger, get out of the getaway car
/// parked in the slot numbered aux[0], walk to the spawn point spawns[0] and hide there. Once both
/// are hidden and the event's activate conditions hold they come back to the car; while one of them
/// is in view the player may draw the revolver. When every robber is in the car or dead, the car
/// drives off if its driver made it, and the event's penalties are paid if anyone fled, its rewards
/// otherwise, and its done list either way.
/// </summary>
public class Robbery : MonoBehaviour
{
    /// <summary>
    /// True while a returning robber is in view, so the player can draw the revolver.
    /// </summary>
    public static bool IsActive = false;

    /// <summary>
    /// The robbers out in the street on their way back to the car.
    /// </summary>
    public List<RobberNPC> VisibleRobbers = new List<RobberNPC>();

    /// <summary>
    /// The robber the player is shooting it out with.
    /// </summary>
    public RobberNPC CurrentRobber { get; private set; }

    /// <summary>
    /// Set by a robber once it sits in the getaway car.
    /// </summary>
    public bool isRobberInside;

    public int Fugitives;
    public int Killed;

    private Story.Event storyEvent;
    private ParkingSlot slot;
    private List<RobberNPC> robbers = new List<RobberNPC>();
    private bool isReturning;
    private bool isFleeing;
    private int robbersDone;

    public void Init(Story.Event storyEvent)
    {
        this.storyEvent = storyEvent;

        GameObject spawn = SpawnPointsPool.GetSpawn(storyEvent.spawns[0]).gameObject;

        foreach (GameObject slotObject in GameObject.FindGameObjectsWithTag("ParkingSlot"))
        {
            ParkingSlot current = slotObject.GetComponent<ParkingSlot>();
            if (current.number == storyEvent.aux[0])
            {
                slot = current;
            }
        }

        // Keeps the car's own driver away and the thieves off the car while the robbery lasts.
        slot.parkedCar.isThiefTarget = true;

        People people = Game.Instance.people;
        People.ActorDefinition definition = people.GetActor(storyEvent.actor);

        for (int i = 0; i < 2; i++)
        {
            GameObject person = people.GetPerson(definition);
            RobberNPC robber = person.AddComponent<RobberNPC>();
            robber.enabled = true;
            robbers.Add(robber);
            // The first robber drives.
            robber.Init(slot.parkedCar, spawn, storyEvent, i == 0, this);
        }
    }

    private void Update()
    {
        if (!isReturning)
        {
            if (robbers.TrueForAll(r => r.CurrentState == RobberNPCState.Hide) && Globals.CheckConditions(storyEvent.conditionsActivate))
            {
                isReturning = true;
                foreach (RobberNPC robber in robbers)
                {
                    VisibleRobbers.Add(robber);
                    robber.isReadyToReturn = true;
                }
            }
        }
        // Checked here rather than in RobberDone, since a robber counts itself a fugitive only
        // after reporting that it is done.
        else if (robbersDone == robbers.Count)
        {
            Finish();
        }
    }

    /// <summary>
    /// True when one of the returning robbers is inside the camera's view.
    /// </summary>
    public bool IsVisible()
    {
        foreach (RobberNPC robber in VisibleRobbers)
        {
            if (Game.Instance.gameCamera.IsVectorInsideViewport(robber.transform.position))
            {
                return true;
            }
        }
        return false;
    }

    public void SetRobberyActive(bool active)
    {
        IsActive = active;
    }

    /// <summary>
    /// The player draws on the returning robber nearest to him, who turns to shoot back.
    /// </summary>
    public void EnterShootout()
    {
        Vector3 playerPosition = Game.Instance.PC.transform.position;
        CurrentRobber = null;

        foreach (RobberNPC robber in VisibleRobbers)
        {
            if (robber.CurrentState != RobberNPCState.Return)
            {
                continue;
            }
            if (CurrentRobber == null || Vector3.Distance(robber.transform.position, playerPosition) < Vector3.Distance(CurrentRobber.transform.position, playerPosition))
            {
                CurrentRobber = robber;
            }
        }

        CurrentRobber.ChangeState(RobberNPCState.Shootout);
    }

    /// <summary>
    /// The driver is at the wheel: the car leaves once no robber is left outside.
    /// </summary>
    public void Flee()
    {
        isFleeing = true;
        RobberDone();
    }

    /// <summary>
    /// A robber is in the car or dead. A dead one is no longer a target.
    /// </summary>
    public void RobberDone()
    {
        robbersDone++;
        VisibleRobbers.RemoveAll(r => r.CurrentState == RobberNPCState.Dead);
    }

    private void Finish()
    {
        Debug.LogFormat("[Robbery] {0} over: {1} fled, {2} killed", storyEvent.name, Fugitives, Killed);

        slot.parkedCar.isThiefTarget = false;

        if (isFleeing)
        {
            // The getaway: the car pulls out of its slot into the traffic.
            slot.parkedCar.OpenCloseAnimation(0.5f);
            slot.isDriverInside = true;
            if (slot.driver != null) slot.driver.CurrentState = DriverNPCState.Done;
            if (slot.trafficCar != null)
            {
                slot.trafficCar.RemovePassengers();
                slot.trafficCar.CurrentState = TrafficCarState.WaitForQueue;
            }
        }

        if (Fugitives > 0)
        {
            Globals.Penalties(storyEvent.penalties);
        }
        else
        {
            Globals.Rewards(storyEvent.rewards);
        }
        Globals.Rewards(storyEvent.done);

        Destroy(this);
    }

    private void OnDestroy()
    {
        IsActive = false;
    }
}
