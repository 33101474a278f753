/*
 * Plays day 1's street jobs through the host, feeding it scripted commands ("click", "wait",
 * "tap") and checking three things: the on-screen text, the captured console log, and game state
 * such as slots, globals and the player's state. Each test first calls StartOnTheStreet, which
 * swaps Console output for a StringWriter. Dispose puts the console back and fails the test if any
 * logged line starts with "Exception:". Tests that ticket a car set its disputeChance first.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// The jobs at a parked car on day 1's street, played through the host: a click on the car's slot
// opens the slot menu, whose buttons check the meter, search the trunk and write a ticket, which a
// driver may come back to dispute; the belt reports a car. Slot 3 holds a van with paid time, slot 4
// a sedan whose meter has run out.
public class StreetJobsTests : HostTest
{
    /// <summary>
    /// Collects everything written to Console during a test. Asserts search it for tagged lines
    /// such as "[Conversations] Talk: ...", and Dispose scans it for exceptions.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Holds the Console.Out that was in place before the swap, so Dispose can restore it;
    /// otherwise later tests would keep writing into this test's writer.
    /// </summary>
    readonly TextWriter console = Console.Out;

    void StartOnTheStreet()
    {
        // The redirect comes before the start so messages logged during startup land in the log
        // too.
        Console.SetOut(log);
        // Six more seconds run after the street start before the level's state is checked.
        StartOnTheStreet("wait 6");
        Assert.Equal(GameLevelControllerState.PlayGame, GameLevelController.Instance.GetCurrentState());
    }

    string Screen() { return host.ScreenText(); }

    /// <summary>
    /// Slot numbers start at 1 while the list starts at 0, so Slot(4) is slots[3].
    /// </summary>
    static ParkingSlot Slot(int number) { return TrafficManager.Instance.slots[number - 1]; }

    public override void Dispose()
    {
        Console.SetOut(console);
        // The log is split on '\n' and each line's start is tested, so "Exception:" only counts at
        // the start of a line. This check runs before base.Dispose.
        Assert.DoesNotContain(log.ToString().Split('\n'), line => line.StartsWith("Exception:"));
        base.Dispose();
    }

    [Fact]
    public void TheSlotMenuChecksTheMeter()
    {
        StartOnTheStreet();
        Run("click Slot3", "wait 4");
        Assert.Contains("[Plates] \"Plates\"", Screen());
        Run("click Meter", "wait 1");
        Assert.Contains("\"Meter: 45-89 min\"", Screen());
        Run("click CloseMeter", "wait 1");
        Assert.DoesNotContain("Meter:", Screen());
    }

    // The screens of the next seconds, half a second apart.
    string ScreensFor(int seconds)
    {
        var screens = new System.Text.StringBuilder();
        // Takes two half-second screens per second, so ScreensFor(10) joins 20 screens. A Contains
        // check on the result passes if the text showed on any one of them.
        for (int i = 0; i < seconds * 2; i++)
        {
            Run("wait 0.5");
            screens.Append(Screen());
        }
        return screens.ToString();
    }

    [Fact]
    public void TheChecksShowThePlateTiresAndLights()
    {
        StartOnTheStreet();
        Run("click Slot4", "wait 4", "click Plates");
        Assert.Contains("\"TZW-935\"", ScreensFor(10));
        Assert.True(Slot(4).parkedCar.isChecked);
        // The plate text appeared during the check but is gone once those ten seconds have run.
        Assert.DoesNotContain("TZW-935", Screen());
        // The radio's welcome call comes in meanwhile.
        Run("wait 8");
        Run("click Slot4", "wait 2", "click Tires");
        Assert.Contains("\"Tires: okay\"", ScreensFor(10));
        Assert.DoesNotContain("Tires:", Screen());
        Run("click Slot4", "wait 2", "click Lights");
        string lights = ScreensFor(8);
        Assert.Contains("\"Front lights: broken\"", lights);
        Assert.Contains("\"Rear lights: working\"", lights);
        Assert.DoesNotContain("lights:", Screen());
    }

    [Fact]
    public void ASkippedLightsCheckWalksBackAlongTheLights()
    {
        StartOnTheStreet();
        Car car = Slot(4).parkedCar;
        Run("click Slot4", "wait 4", "click Lights");
        Assert.True(Until(() => Screen().Contains("\"Front lights: broken\""), 10, "wait 0.2"));
        Run("click Skip");
        // The return path, minus its first waypoint, must match the lights path reversed, so the
        // skipped check walks back the way it came.
        var back = car.tiresReturnPath.waypoints.Skip(1).Select(w => w.position);
        Assert.Equal(Enumerable.Reverse(car.lightsPath.waypoints).Select(w => w.position), back);
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.Idle, 10));
    }

    [Fact]
    public void ASearchOpensTheTrunk()
    {
        StartOnTheStreet();
        Run("click Slot3", "wait 4", "click Search", "wait 8");
        Assert.Contains("[Item1] \"Item 1\"", Screen());
        // After all four items are clicked the log shows the trunk result, and three seconds later
        // no item button is left on screen.
        Run("click Item1", "click Item2", "click Item3", "click Item4", "wait 1");
        Assert.Contains("[MGTrunk] Result: Trunk", log.ToString());
        Run("wait 3");
        Assert.DoesNotContain("[Item", Screen());
    }

    [Fact]
    public void ATicketIsWrittenAndCounted()
    {
        StartOnTheStreet();
        Run("click Slot4", "wait 4", "click Ticket", "wait 1");
        Assert.Contains("\"TZW-935\"", Screen());
        Run("click Parking", "click IssueTicket", "wait 12");
        Assert.Equal(1, Globals.TicketsIssued);
    }

    [Fact]
    public void AnUnwrittenTicketIsGivenUpAfterAMinute()
    {
        StartOnTheStreet();
        Slot(4).parkedCar.info.disputeChance = 0;
        // With disputeChance at 0, the plate is still on screen at 57 seconds and gone by 61.
        Run("click Slot4", "wait 4", "click Ticket", "wait 57");
        Assert.Contains("\"TZW-935\"", Screen());
        Run("wait 4");
        Assert.DoesNotContain("\"TZW-935\"", Screen());
    }

    [Fact]
    public void TheTicketBookOnTheBeltWritesATicketForTheChosenCar()
    {
        StartOnTheStreet();
        Run("click TicketBook", "wait 1", "click Slot4", "wait 4");
        Assert.Contains("\"TZW-935\"", Screen());
    }

    [Fact]
    public void ADriverComesBackToDisputeTheTicket()
    {
        StartOnTheStreet();
        // A car comes to park in slot 5, the one left free (it has no meter), and its driver goes;
        // the player walks right to see it.
        Run("tap 1800 600");
        Assert.True(Until(() => Slot(5).IsFull && !Slot(5).isDriverInside, 60));
        Slot(5).parkedCar.info.disputeChance = 100;
        Run("click Slot5", "wait 4", "click Ticket", "wait 1", "click Parking", "wait 2", "click IssueTicket", "wait 1");
        Assert.Contains("\"Hey, that's my car! I was gone five minutes!\"", Screen());
        Assert.True(Until(() => Slot(5).IsFree, 40));
        // The disputed ticket on the unmetered slot 5 counts as valid, and the car leaves the
        // slot.
        Assert.Equal(1, Globals.TicketsValid);
    }

    [Fact]
    public void AValidTicketStandsTheDispute()
    {
        StartOnTheStreet();
        Slot(4).parkedCar.info.disputeChance = 100;
        Run("click Slot4", "wait 4", "click Ticket", "wait 1", "click Parking", "wait 2", "click IssueTicket", "wait 1");
        Assert.Contains("[Conversations] Talk: c_dispute_valid", log.ToString());
        Run("wait 15");
        Assert.Equal(1, Globals.TicketsIssued);
        Assert.Equal(1, Globals.TicketsValid);
        Assert.True(Slot(4).IsFree);
    }

    [Fact]
    public void AWrongTicketIsGivenUpInTheDispute()
    {
        StartOnTheStreet();
        Slot(4).parkedCar.info.disputeChance = 100;
        // The sedan's tires are fine.
        Run("click Slot4", "wait 4", "click Ticket", "wait 1", "click TiresBox", "wait 2", "click IssueTicket", "wait 1");
        Assert.Contains("[Conversations] Talk: c_dispute_invalid", log.ToString());
        Run("wait 15");
        Assert.Contains("[Globals] Daily flag set: m_ticket_giveup", log.ToString());
        Assert.Equal(0, Globals.TicketsIssued);
        Assert.Equal(PlayerState.Idle, Game.Instance.PC.CurrentState);
        Assert.True(Slot(4).IsFree);
    }

    [Fact]
    public void ATicketedCarIsTowedAway()
    {
        StartOnTheStreet();
        Slot(4).parkedCar.info.disputeChance = 0;
        Run("click Slot4", "wait 4", "click Ticket", "wait 1", "click Parking", "click IssueTicket", "wait 12");
        // The belt's Tow tool is picked first, then the ticketed slot, which starts the tow-truck
        // call.
        Run("click Tow", "wait 1", "click Slot4", "wait 2");
        Assert.Contains("[Conversations] Talk: m_call_towtrack", log.ToString());
        Run("wait 3");
        Assert.Contains("\"Copy that. The tow truck is on its way.\"", Screen());
        Run("wait 60");
        Assert.Equal(1, Globals.Towed);
        Assert.True(Slot(4).IsFree);
        // Once the tow finishes, the car is counted, the slot is free and the manager is no longer
        // towing.
        Assert.False(TrafficManager.Instance.IsTowing);
    }

    [Fact]
    public void AReportedCarIsCalledIn()
    {
        StartOnTheStreet();
        // The belt's ReportCar tool followed by a click on a slot marks that car as reported and
        // starts the dispatch call.
        Run("click ReportCar", "wait 1", "click Slot3", "wait 1");
        Assert.Contains("\"Dispatch, I'm reporting a car.\"", Screen());
        Assert.True(Slot(3).parkedCar.isReported);
        Assert.True(Until(() => Screen().Contains("\"Dispatch, I need a tow truck.\""), 10));
    }
}
