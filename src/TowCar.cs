using System;
using UnityEngine;
using Prime31.StateKitLite;
using BehaviorDesigner.Runtime;

/// <summary>
/// The tow truck. It sits beside a Car, whose towPath the driver walks. Call brings it from
/// enterPoint to stopOffset from the slot; its driver (a person from the People pool, run by
/// TowCarDriverNPC) walks to the parked car, the truck hooks the car when he gets there and sends
/// him back. Once he is in, TowCarDriverNPC sets Leave: the truck hauls the car to leavePoint, counts
/// the tow, goes inactive and calls back.
/// </summary>
public class TowCar : StateKitLite<TowCarState>
{
    public Transform enterPoint;
    public Transform leavePoint;

    /// <summary>
    /// Where the truck stops, from the position of the slot of the car to tow.
    /// </summary>
    public Vector3 stopOffset;
    public float speed = 150f;

    /// <summary>
    /// The ActorsDB name of the person who plays the tow truck driver.
    /// </summary>
    public string driverActor = "towdriver";

    private Car car;
    private ParkingSlot slot;
    private TowCarDriverNPC driver;
    private BehaviorTree driverTree;
    private Car towedCar;
    private Transform towedCarParent;
    private Action onDone;

    public TowCarState CurrentState
    {
        get { return currentState; }
        set { currentState = value; }
    }

    protected override void Awake()
    {
        base.Awake();
        car = GetComponent<Car>();
        initialState = TowCarState.None;
    }

    /// <summary>
    /// Sends the truck for the car parked in the slot. onDone runs once the truck has hauled it off
    /// the street; the car is then at leavePoint, back under its own parent, still in the slot's
    /// parkedCar.
    /// </summary>
    public void Call(ParkingSlot slot, Action onDone)
    {
        this.slot = slot;
        this.onDone = onDone;
        gameObject.SetActive(true);
        CurrentState = TowCarState.Arrive;
    }

    void Arrive_Enter()
    {
        transform.position = new Vector3(enterPoint.position.x, enterPoint.position.y, transform.position.z);
        HardwareFX.CarLightsOn(false);
    }

    void Arrive_Tick()
    {
        if (Drive(slot.transform.position + stopOffset)) CurrentState = TowCarState.Hook;
    }

    /// <summary>
    /// Lets the driver out at the start of the tow path, among the parked cars' sorting layer
    /// (TowCarDriverNPC puts him back on "Actors" when he is done). A pooled person keeps the
    /// TowCarDriverNPC of an earlier tow, disabled; it is reused.
    /// </summary>
    void Hook_Enter()
    {
        People people = Game.Instance.people;
        GameObject person = people.GetPerson(people.GetActor(driverActor));
        person.transform.position = car.towPath.waypoints[0].position;
        SwitchLayer.Layer(person, "Parking");

        driver = person.GetComponent<TowCarDriverNPC>();
        if (driver == null) driver = person.AddComponent<TowCarDriverNPC>();
        driver.enabled = true;
        driver.currentCar = car;
        driverTree = person.GetComponent<BehaviorTree>();
        driver.CurrentState = TowCarDriverNPCState.Approach;
    }

    /// <summary>
    /// The driver's approach tree ends at the parked car: the car is hooked to the truck, so it
    /// moves with it, and the driver walks back.
    /// </summary>
    void Hook_Tick()
    {
        if (driver.CurrentState != TowCarDriverNPCState.Approach) return;
        if (driverTree.ExecutionStatus == BehaviorDesigner.Runtime.Tasks.TaskStatus.Running) return;

        towedCar = slot.parkedCar;
        towedCarParent = towedCar.transform.parent;
        towedCar.transform.SetParent(transform, true);
        driver.CurrentState = TowCarDriverNPCState.Return;
    }

    void Leave_Enter()
    {
        Globals.Towed++;
    }

    void Leave_Tick()
    {
        if (!Drive(leavePoint.position)) return;

        towedCar.transform.SetParent(towedCarParent, true);
        towedCar = null;
        CurrentState = TowCarState.None;
        HardwareFX.CarLightsOff();
        gameObject.SetActive(false);

        Action done = onDone;
        onDone = null;
        done?.Invoke();
    }

    bool Drive(Vector3 target) { return Car.Drive(transform, target, speed); }
}
