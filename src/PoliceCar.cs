using System;
using UnityEngine;
using Prime31.StateKitLite;

/// <summary>
/// The squad car that comes for an arrest. It sits beside a Car, whose arrest paths the policeman
/// and the arrestee walk. Call brings it from enterPoint to the slot, where a policeman (a person
/// from the People pool, run by PolicemanNPC) gets out to fetch the arrestee. The policeman sets
/// ArrestCarLeave once he is back in; the car then drives to leavePoint, goes inactive and calls
/// back.
/// </summary>
public class PoliceCar : StateKitLite<PoliceCarState>
{
    public Transform enterPoint;
    public Transform leavePoint;
    public float speed = 150f;

    /// <summary>
    /// The ActorsDB name of the person who plays the policeman.
    /// </summary>
    public string policemanActor = "policeman";

    private Car car;
    private Vector3 stopPosition;
    private Action onDone;

    public PoliceCarState CurrentState
    {
        get { return currentState; }
        set { currentState = value; }
    }

    protected override void Awake()
    {
        base.Awake();
        car = GetComponent<Car>();
        initialState = PoliceCarState.None;
    }

    /// <summary>
    /// Sends the car to the slot for the player's arrestee (Game.Instance.PC.underArrest). onDone
    /// runs once the car has left the street.
    /// </summary>
    public void Call(GameObject slot, Action onDone)
    {
        this.onDone = onDone;
        stopPosition = slot.transform.position;
        gameObject.SetActive(true);
        CurrentState = PoliceCarState.ArrestCarArrive;
    }

    void ArrestCarArrive_Enter()
    {
        transform.position = new Vector3(enterPoint.position.x, enterPoint.position.y, transform.position.z);
        HardwareFX.CarLightsOn(true);
    }

    void ArrestCarArrive_Tick()
    {
        if (Drive(stopPosition)) CurrentState = PoliceCarState.ArrestCarWait;
    }

    /// <summary>
    /// Lets the policeman out. A pooled person may still carry an enabled StoryNPC from an earlier
    /// use; it is switched off here, and PolicemanNPC switches it back on when he hides.
    /// </summary>
    void ArrestCarWait_Enter()
    {
        car.OpenCloseAnimation(0.5f);

        People people = Game.Instance.people;
        GameObject person = people.GetPerson(people.GetActor(policemanActor));

        StoryNPC story = person.GetComponent<StoryNPC>();
        if (story != null) story.enabled = false;

        PolicemanNPC policeman = person.GetComponent<PolicemanNPC>();
        if (policeman == null) policeman = person.AddComponent<PolicemanNPC>();
        policeman.policeCar = car;
        policeman.CurrentState = PolicemanNPCState.Approach;
    }

    void ArrestCarLeave_Tick()
    {
        if (!Drive(leavePoint.position)) return;

        CurrentState = PoliceCarState.None;
        HardwareFX.CarLightsOff();
        gameObject.SetActive(false);

        Action done = onDone;
        onDone = null;
        done?.Invoke();
    }

    bool Drive(Vector3 target) { return Car.Drive(transform, target, speed); }
}
