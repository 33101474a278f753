using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using SWS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The street's rules: a meter's paid time, what may be done with a parked car, a ticket's
// validity, and the story's slot rewards.
public class StreetRulesTests : HostTest
{
    TrafficManager traffic;

    // The start scene as the program builds it, at the main menu, then a street scene with a start point for the
    // player, the slots and the traffic manager, whose day the briefing has set up. The game finds
    // the traffic manager through the street's story manager, which this street lacks.
    void StartStreet(int slots)
    {
        Start();
        while (Game.Instance.CurrentState != GameState.MainMenu) Engine.Step();
        Engine.Step();
        SceneManager.RegisterScene("street", () =>
        {
            new GameObject("StartPoint").tag = "StartPoint";
            Street(slots);
        });
        SceneManager.Load("street");
        Engine.Step();
        Game.Instance.trafficManager = traffic;
        Globals.ResetDailyVariables();
        DaysHandler.SetupDay();
    }

    // Metered slots 100 units apart, in number order, with the traffic manager.
    void Street(int slots)
    {
        traffic = new GameObject("TrafficManager").AddComponent<TrafficManager>();
        for (int i = 1; i <= slots; i++)
        {
            var go = new GameObject("Slot" + i);
            go.transform.position = new Vector3(100f * i, 0f, 0f);
            go.AddComponent<BoxCollider2D>();
            var slot = go.AddComponent<ParkingSlot>();
            slot.number = i;
            slot.hasParkingMeter = true;
            traffic.slots.Add(slot);
        }
    }

    // A path of one waypoint, where the driver waits and the player writes the ticket.
    static PathManager Walk(Vector3 at)
    {
        var path = new GameObject("Path").AddComponent<PathManager>();
        path.waypoints = new[] { new GameObject("Waypoint").transform };
        path.waypoints[0].position = at;
        return path;
    }

    // A car standing in the slot with its driver away and paid minutes on the meter, as
    // TrafficCar.Park leaves the day's first cars.
    Car Park(int number, int paidMinutes = 0, string tires = "okay", string lights = "okay")
    {
        ParkingSlot slot = traffic.GetSlot(number);
        var go = new GameObject("Car");
        go.SetActive(false);
        go.AddComponent<SpriteRenderer>();
        var trafficCar = go.AddComponent<TrafficCar>();
        go.SetActive(true);
        Car car = trafficCar.car;
        car.info = new CarInfo { model = "sedan", registration = "kjx482", tires = tires, lights = lights, ticketRewards = new List<string>() };
        car.ticket = new GameObject("Ticket");
        car.ticket.SetActive(false);
        car.driverPath = car.ticketPath = Walk(slot.transform.position + slot.approachOffset);

        var person = new GameObject("Driver");
        person.AddComponent<SpriteRenderer>();
        person.AddComponent<BehaviorTree>();
        person.AddComponent<PolyNavAgent>();
        var driver = person.AddComponent<DriverNPC>();
        trafficCar.slot = slot;
        slot.timeToReturnDriver = 600f;
        slot.paidTime = paidMinutes > 0 ? paidMinutes * Game.MilitaryMinuteInSeconds() : 0f;
        slot.Occupy(trafficCar, driver);
        driver.Init(slot, car, false);
        return car;
    }

    [Fact]
    public void PaidTimeCountsDownInWholeGameMinutesRoundedUpToZero()
    {
        Reset();
        new GameObject("GameSettings").AddComponent<GameSettings>();
        Globals.CurrentDay = 1;
        Street(1);
        ParkingSlot slot = traffic.GetSlot(1);
        float minute = Game.MilitaryMinuteInSeconds();
        slot.paidTime = 90f * minute;
        Assert.Equal(90, slot.GetTimeLeftToPaidTimerComplete());

        Engine.Run(0.5f * minute);
        Assert.Equal(90, slot.GetTimeLeftToPaidTimerComplete());
        Engine.Run(89f * minute);
        Assert.Equal(1, slot.GetTimeLeftToPaidTimerComplete());
        Engine.Run(minute);
        Assert.Equal(0, slot.GetTimeLeftToPaidTimerComplete());
        Assert.Equal(0f, slot.paidTime);
    }

    [Fact]
    public void AParkedCarIsTicketedAndReportedOnceAndTowedOnlyAfterATicket()
    {
        Reset();
        Street(3);
        Car car = Park(1);
        Assert.True(car.CanBeTicketed());
        Assert.True(car.CanBeReported());
        Assert.False(car.CanBeTowed());

        car.info.ticketed = true;
        traffic.AddCarWithTicket(car.gameObject);
        Assert.False(car.CanBeTicketed());
        Assert.True(car.CanBeTowed());
        traffic.IsTowingAllowed = false;
        Assert.False(car.CanBeTowed());

        car.isReported = true;
        Assert.False(car.CanBeReported());

        // Taken for towing, or pulling out of its slot, a car is out of reach.
        Car other = Park(2);
        other.isReadyForTow = true;
        Assert.False(other.CanBeTicketed() || other.CanBeReported());
        Car leaving = Park(3);
        leaving.GetComponent<TrafficCar>().CurrentState = TrafficCarState.WaitForQueue;
        Assert.False(leaving.CanBeTicketed() || leaving.CanBeReported());
    }

    // Places a ticket with the boxes ticked as the player does (IssueTicket with the driver away)
    // and tells whether it counted as valid.
    bool Ticket(Car car, bool parking, bool tires, bool lights)
    {
        Player player = Game.Instance.PC;
        int valid = Globals.TicketsValid, issued = Globals.TicketsIssued;
        player.lastParkingSlot = car.GetComponent<TrafficCar>().slot;
        (player.ticket.parking.isOn, player.ticket.tires.isOn, player.ticket.lights.isOn) = (parking, tires, lights);
        player.IssueTicket();
        Assert.Equal(PlayerState.PlaceTicket, player.CurrentState);
        Engine.Run(2f);
        Assert.Equal(PlayerState.Idle, player.CurrentState);
        Assert.True(car.info.ticketed && car.ticket.activeSelf);
        Assert.Equal(issued + 1, Globals.TicketsIssued);
        return Globals.TicketsValid == valid + 1;
    }

    [Fact]
    public void ATicketIsValidOnlyWithNoBoxTickedThatTheCarDoesNotDeserve()
    {
        StartStreet(4);
        int parkingTickets = Globals.Tickets["parking"], tiresTickets = Globals.Tickets["tires"];

        // Flat tires rightly ticked, but the meter still has paid time.
        Assert.False(Ticket(Park(1, 30, tires: "flat"), parking: true, tires: true, lights: false));
        // The meter has run out and a light is broken.
        Assert.True(Ticket(Park(2, 0, lights: "front"), parking: true, tires: false, lights: true));
        // Sound tires ticked.
        Assert.False(Ticket(Park(3, 0, lights: "rear"), parking: false, tires: true, lights: true));
        // A no-parking slot makes parking valid whatever the meter says.
        traffic.GetSlot(4).noParking = true;
        Assert.True(Ticket(Park(4, 30), parking: true, tires: false, lights: false));

        Assert.Equal(parkingTickets + 3, Globals.Tickets["parking"]);
        Assert.Equal(tiresTickets + 2, Globals.Tickets["tires"]);
        Assert.Equal(4, traffic.carsWithTicket.Count);
    }

    // Opens the slot menu at the slot as a click on it does, and tells whether the ticket button
    // can be pressed.
    bool TicketButton(int number)
    {
        Player player = Game.Instance.PC;
        player.Other = traffic.GetSlot(number).gameObject;
        player.ChangeState(PlayerState.ShowSlotMenu);
        bool interactable = ParkingSlotMenu.Instance.ticketButton.interactable;
        player.CloseSlotMenu();
        return interactable;
    }

    [Fact]
    public void SlotRewardsReserveASlotAndForceItsTicketButton()
    {
        StartStreet(3);
        Car car = Park(3);
        car.info.presented = true;
        car.info.ticketed = true;
        Assert.False(TicketButton(3));

        Globals.Rewards(new List<string> { "reserveslot:2", "enabletickets:3" });
        Assert.True(traffic.GetSlot(2).isReserved);
        Assert.True(TicketButton(3));

        Globals.Rewards(new List<string> { "unreserveslot:2", "disabletickets:3" });
        Assert.False(traffic.GetSlot(2).isReserved);
        Assert.False(TicketButton(3));
        Assert.False(traffic.UnReserveSlotForEventCars(2));
    }
}
