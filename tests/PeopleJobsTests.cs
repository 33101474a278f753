using System;
using System.IO;
using UnityEngine;
using Xunit;

// The people's jobs on day 1's street, played through the host: a story NPC walks in, is clicked,
// talks and leaves; a shoplifter runs out of the diner, the player detains him and the squad car
// takes him away; the flats' intercom lets the player in to a tenant; a bookie's envelope, taken,
// counts a bribe; the notice board is read; the diner's cook goes to the back and comes back.
public class PeopleJobsTests : HostTest
{
    [Fact]
    public void TheNeighbourWalksToTheDinerTalksWhenClickedAndLeaves()
    {
        StartOnTheStreetAt(830);
        GameObject neighbour = GameObject.Find("neighbour");
        Assert.NotNull(neighbour);
        Assert.True(Until(() => neighbour.GetComponent<StoryNPC>().IsClickable, 60));

        Run("click neighbour");
        Assert.True(Until(() => host.ScreenText().Contains("\"Officer! Someone keeps leaving bags of trash by my door.\""), 10));
        Assert.True(Until(() => Globals.People == 2, 10));
        Assert.True(Globals.FlagIsSet("npc_neighbour"));
        Assert.True(Until(() => !neighbour.activeInHierarchy, 90));
    }

    [Fact]
    public void AShoplifterCaughtWithTheHandcuffsIsTakenAwayByTheSquadCar()
    {
        StartOnTheStreetAt(855);
        // The radio call of the morning ends; the call comes at nine, the player standing still.
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.Idle, 15));
        Assert.True(Until(() => host.ScreenText().Contains("\"Dispatch to the beat officer. A shoplifter just ran out of the diner.\""), 7));

        // The player walks up the street towards the diner; the thief runs past him, and he presses
        // the handcuffs as he comes near.
        Vector3 point = Camera.main.WorldToScreenPoint(new Vector3(-150f, 30f, 0f));
        Run("tap " + point.x + " " + point.y);
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.WaitForPoliceman, 15, "click Handcuffs"));
        Assert.Contains("\"You're under arrest!\"", host.ScreenText());
        Assert.True(Until(() => host.ScreenText().Contains("\"Dispatch, send a squad car. I've got one in custody.\""), 5));
        Assert.True(Until(() => Game.Instance.storyManager.activeArrestableList.Count == 0, 120));
        Assert.Equal(PlayerState.Idle, Game.Instance.PC.CurrentState);
        Assert.Equal((1, 0), (Globals.ThievesSpawned, Globals.ThievesMissed));
    }

    // The shoplifter runs off at nine with a thief's body; at 11:00 the car thief comes in that body.
    CarThiefNPC CarThiefInTheShopliftersBody()
    {
        StartOnTheStreetAt(855);
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<ShoplifterNPC>() != null, 15));
        GameObject body = UnityEngine.Object.FindObjectOfType<ShoplifterNPC>().gameObject;
        Assert.True(Until(() => !body.activeSelf, 120));
        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(1058));
        // The car thief, not the diner's shoplifter (both are named THIEF).
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<CarThiefNPC>() != null, 15));
        CarThiefNPC thief = UnityEngine.Object.FindObjectOfType<CarThiefNPC>();
        Assert.Same(body, thief.gameObject);
        return thief;
    }

    [Fact]
    public void ACarThiefCaughtAtTheCarIsTakenAwayAndTheCarStays()
    {
        GameObject thief = CarThiefInTheShopliftersBody().gameObject;
        Transform pc = Game.Instance.PC.transform;

        // The player walks up the street after him (tapping near the screen's edge) and cuffs him at
        // the car.
        for (int i = 0; i < 30 && (Vector3.Distance(thief.transform.position, pc.position) >= 60 || !Globals.GlobalVariables.ContainsKey("carthief")); i++)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(thief.transform.position.x - 20f, 10f, 0f));
            Run("tap " + Mathf.Clamp(p.x, 100f, 1820f) + " " + p.y, "wait 1");
        }
        // He is caught at the car, once at work on it.
        Assert.True(Until(() => Globals.GlobalVariables.ContainsKey("carthief"), 30));
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.WaitForPoliceman, 10, "click Handcuffs"));
        Assert.Contains("\"You're under arrest!\"", host.ScreenText());
        ParkingSlot slot = TrafficManager.Instance.slots.Find(s => s.number == Globals.GlobalVariables["carthief"]);
        Assert.True(Until(() => thief.GetComponent<CarThiefNPC>() == null, 120));
        Assert.Equal(PlayerState.Idle, Game.Instance.PC.CurrentState);
        Assert.NotNull(slot.parkedCar);
    }

    [Fact]
    public void TheFlatsIntercomRingsNobodyThenLetsThePlayerInToTheTenant()
    {
        StartOnTheStreet();
        Run("click flats");
        Assert.True(Until(() => host.ScreenText().Contains("[Bell2] \"Novak\""), 10));
        Run("click Bell1", "wait 1");
        Assert.False(Game.Instance.intercomGUI.blocker.activeSelf);

        Run("click Bell2");
        Assert.True(Until(() => host.ScreenText().Contains("\"It's the man in number five. He plays the trumpet day and night.\""), 15));
        Assert.Equal(PlayerState.Interior, Game.Instance.PC.CurrentState);
        Assert.DoesNotContain("[Bell2]", host.ScreenText());
    }

    [Fact]
    public void TheBookiesEnvelopeTakenCountsABribe()
    {
        StartOnTheStreetAt(1030);
        // He waits at the pizza place's door; the radio call of the morning ends.
        Assert.True(Until(() => GameObject.Find("bookie") != null && GameObject.Find("bookie").GetComponent<StoryNPC>().IsClickable, 10));
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.Idle, 15));
        Run("click bookie");
        Assert.True(Until(() => host.ScreenText().Contains("[Option1] \"Take it and look away.\""), 15));
        Assert.Contains("[Option2] \"Put that away, sir.\"", host.ScreenText());

        Run("click Option1", "wait 1");
        Assert.Equal(1, Globals.Bribes);
    }

    [Fact]
    public void TheDinersTalkGoesOnWithThePieWhileTheCookGoesToTheBackAndReturns()
    {
        // After the morning's radio call, which would take the player out; the neighbour waits
        // at the door, over its middle.
        StartOnTheStreetAt(830);
        Assert.True(Until(() => GameObject.Find("neighbour")?.GetComponent<StoryNPC>().IsClickable == true, 60));
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.Idle, 15));
        Run("click diner");
        Assert.True(Until(() => host.ScreenText().Contains("\"Where did he go?\""), 30));
        InteriorNPC diner = InteriorsManager.Instance.GetInterior("diner");
        SpriteRenderer cook = diner.Actors[diner.actorNode.transform].GetComponent<SpriteRenderer>();
        Assert.Equal("cook", cook.name);
        Assert.False(cook.enabled);
        Assert.True(Until(() => host.ScreenText().Contains("\"Here you are, wrapped up.\""), 10));
        Assert.True(cook.enabled);
    }

    // Day 0's interiors: an unnamed row without a conversation is dropped alone, and the diner's
    // row after it, of a higher priority, is the diner's event.
    [Fact]
    public void AnInteriorRowWithoutAConversationIsDroppedAloneAndTheNextRowLoads()
    {
        WithDataFile(Path.Combine("Beat Cop Data Day 000", "Interiors000.json"), """
            [{"NAME":"","INTERIOR":"diner","START_TIME":800,"END_TIME":1800,"CONDITIONS":[],"CONVERSATIONS":[],"REWARDS":[]},
            {"NAME":"diner_day0","INTERIOR":"diner","START_TIME":800,"END_TIME":1800,"PRIORITY":1,"CONDITIONS":[],"CONVERSATIONS":["diner_01"],"REWARDS":[]}]
            """, () =>
        {
            StartOnTheStreet();
            Assert.Equal("diner_day0", InteriorsManager.Instance.GetInterior("diner").attachedEvent?.name);
        });
    }

    [Fact]
    public void TheNoticeBoardIsReadWhenClicked()
    {
        StartOnTheStreet();
        Run("click noticeboard");
        Assert.True(Until(() => host.ScreenText().Contains("\"A notice: lost cat, ginger, answers to Biscuit.\""), 10));
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.Idle, 10));
    }

    [Fact]
    public void ACarThiefLeftAloneStealsTheCarAndIsCountedAsSpawnedAndMissed()
    {
        // The player is far down the street, so the thief takes the car; none of the day's thieves
        // is caught.
        CarThiefNPC thief = CarThiefInTheShopliftersBody();
        Game.Instance.PC.transform.position = new Vector3(-800f, -60f, 0f);
        Assert.True(Until(() => thief == null, 60));
        Assert.Equal(Globals.ThievesSpawned, Globals.ThievesMissed);
    }

    [Fact]
    public void AStrangerCallsThePlayerOverAndLeadsHimToTheLaundry()
    {
        // At 16:50 a man comes out of the diner and calls the player over, once the player has left
        // the flats' intercom; when they have talked he stays, and from 16:55 he leads the player
        // to the laundry.
        StartOnTheStreetAt(1640);
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.Idle, 15));
        Run("click flats");
        Assert.True(Until(() => GameObject.Find("stranger") != null, 15));
        Run("wait 3");
        Assert.Equal(PlayerState.Intercom, Game.Instance.PC.CurrentState);
        Run("click CloseIntercom");
        Assert.True(Until(() => host.ScreenText().Contains("\"Officer! Someone smashed a shop window by the laundry. Come, I'll show you.\""), 60));
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<GuideNPC>() != null, 30));
        int people = Globals.People;
        Assert.True(Until(() => Globals.People == people + 2, 60));
        Assert.Equal(PlayerState.Idle, Game.Instance.PC.CurrentState);
        Assert.True(Vector3.Distance(Game.Instance.PC.transform.position, SpawnPointsPool.GetSpawn("laundry").position) < 60f);
    }

    [Fact]
    public void ATaggerCaughtAtTheWallIsTakenAwayByTheSquadCar()
    {
        // At 16:15 a tagger goes to paint a wall; the player runs up to him and cuffs him.
        StartOnTheStreetAt(1614);
        Assert.True(Until(() => Globals.FlagIsSet("tagger_evening"), 10));
        TaggerNPC tagger = UnityEngine.Object.FindObjectOfType<TaggerNPC>();
        Assert.True(Until(() => tagger.isDetectable, 60));
        Transform pc = Game.Instance.PC.transform;
        for (int i = 0; i < 30 && Vector3.Distance(tagger.transform.position, pc.position) >= 40; i++)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(tagger.transform.position);
            string tap = "tap " + Mathf.Clamp(p.x, 100f, 1820f) + " " + p.y;
            Run(tap, "wait 0.1", tap, "wait 0.5");
        }
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.WaitForPoliceman, 10, "click Handcuffs"));
        int police = Globals.Police;
        // The stranger, out at 16:50, calls the player only once the squad car has the tagger.
        Assert.True(Until(() => Game.Instance.PC.CurrentState != PlayerState.WaitForPoliceman, 120));
        Assert.True(Globals.FlagIsSet("tagger_evening_over"));
        Assert.Equal(police + 5, Globals.Police);
    }

    [Fact]
    public void ATaggerCuffedAsHeStartsToRunHasRedHandcuffsAndNoChaserAfterHim()
    {
        // The player comes up to the painting tagger: he runs, his handcuffs red, and is cuffed
        // within the second, before anyone gives chase.
        StartOnTheStreetAt(1614);
        Assert.True(Until(() => Globals.FlagIsSet("tagger_evening"), 10));
        TaggerNPC tagger = UnityEngine.Object.FindObjectOfType<TaggerNPC>();
        Assert.True(Until(() => tagger.isDetectable, 60));
        Game.Instance.PC.transform.position = tagger.transform.position + new Vector3(100f, 0f, 0f);
        for (int i = 0; i < 40 && tagger.GetComponentInChildren<HandcuffsIcon>() == null; i++) Run("wait 0");
        Assert.True(tagger.GetComponentInChildren<HandcuffsIcon>().red.activeSelf);
        Game.Instance.PC.transform.position = tagger.transform.position;
        for (int i = 0; i < 25 && Game.Instance.PC.CurrentState != PlayerState.WaitForPoliceman; i++) Run("click Handcuffs");
        Assert.Equal(PlayerState.WaitForPoliceman, Game.Instance.PC.CurrentState);
        Run("wait 1");
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Actor>(), a => a.name == "m_chaser" && Vector3.Distance(a.transform.position, tagger.transform.position) < 100f);
    }

    [Fact]
    public void ThePreacherPreachesAtHisCornerBeforeNoonUntilThePlayerComesUp()
    {
        // Day 2 from eleven: he walks in from the left to his corner.
        StartOnTheStreet(day: 2);
        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(1059));
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<PreacherNPC>() != null, 15));
        Transform preacher = UnityEngine.Object.FindObjectOfType<PreacherNPC>().transform;
        Vector3 corner = SpawnPointsPool.GetPreacherSpawn("corner_west").position;
        Assert.True(Until(() => Vector3.Distance(preacher.position, corner) < 1f, 50));

        int people = Globals.People;
        Vector3 p = Camera.main.WorldToScreenPoint(corner + new Vector3(20f, 0f, 0f));
        Assert.True(Until(() => Globals.People == people + 2, 30, "tap " + Mathf.Clamp(p.x, 100f, 1820f) + " " + p.y));
        Assert.True(Game.CurrentGameTime() < 1200);
    }

    [Fact]
    public void RestartingTheDayWhileABellIsAnsweredLeavesNoTalkRunning()
    {
        StartOnTheStreet();
        Run("click flats");
        Assert.True(Until(() => host.ScreenText().Contains("[Bell2] \"Novak\""), 10));
        Run("click Bell2", "wait 2", "key Escape", "click RestartDay", "click Yes", "wait 20");
        Assert.False(Globals.FlagIsSet("m_enter"));
    }
}
