using System;
using UnityEngine;
using Xunit;

// The fights of day 1's street, played through the host: robbers come back to their getaway car
// and the player shoots it out with them; a house on the street catches fire and is put out.
public class FightJobsTests : HostTest
{
    [Fact]
    public void TheRobbersComeBackToTheirCarAndTheOneInTheShootoutIsShot()
    {
        // Slot 5 is kept free from 13:00 and the getaway car parks there at 14:40; the robbers get
        // out at 15:15, hide in the pizzeria and come back at 15:25.
        StartOnTheStreetAt(1438);
        ParkingSlot slot = TrafficManager.Instance.slots.Find(s => s.number == 5);
        Assert.True(Until(() => slot.parkedCar != null, 25, "wait 0.5"));
        Assert.True(Until(() => Robbery.IsActive, 30));
        Robbery robbery = Game.Instance.storyManager.GetComponent<Robbery>();
        int police = Globals.Police;

        // The player draws on the nearer robber (pressing again changes nothing) and fires when the
        // sight's pointer crosses its centre; the other robber gets away in the car.
        Run("click Revolver", "click Revolver");
        Assert.Equal(PlayerState.Aim, Game.Instance.PC.CurrentState);
        RobberNPC robber = robbery.CurrentRobber;
        for (int i = 0; i < 300 && robber.CurrentState == RobberNPCState.Shootout; i++)
        {
            CrossSight sight = robber.armedNPC.sight;
            bool centred = sight.gameObject.activeSelf && ((Vector2)sight.pointer.localPosition).magnitude < 3f;
            Run(Game.Instance.PC.CurrentState == PlayerState.Aim && centred ? "tap 960 540" : "wait 0.03");
        }
        Assert.Equal(RobberNPCState.Dead, robber.CurrentState);
        Assert.True(Until(() => robbery == null, 60));
        Assert.Equal(PlayerState.Idle, Game.Instance.PC.CurrentState);
        Assert.Equal(police - 10, Globals.Police);
        Assert.True(Globals.FlagIsSet("robbery_pizza"));
    }

    [Fact]
    public void AHouseCatchesFireAndIsPutOut()
    {
        // The laundry's house catches fire at 16:00; the fire is put out at 16:10.
        StartOnTheStreetAt(1558);
        Assert.True(Until(() => Globals.FlagIsSet("fire_laundry"), 10));
        FireBuilding building = InteriorsManager.Instance.fireBuildings[0];
        Assert.True(building.windows[0].IsBurning());
        int people = Globals.People;
        Assert.True(Until(() => building.windows[1].IsBurning(), 20));
        Assert.True(Until(() => GameObject.Find("fire_laundry") == null, 30));
        Assert.Equal(people + 5, Globals.People);
        Assert.False(building.windows.Exists(w => w.IsBurning()));
    }
}
