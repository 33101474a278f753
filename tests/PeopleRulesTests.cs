/*
 * Tests the rules behind the game's people through a host that steps the engine. Poker hands are
 * built from two-letter card strings and ranked or compared by MGPokerHandsCalculator, and a dealt
 * round is checked against the "poker == 1" condition. The street tests queue story events
 * directly into StoryManager's private events list, then run commands and poll with Until while
 * NPCs appear, act, pay and leave. Most street tests begin with StartOnTheStreet and the pure rule
 * tests with Reset. Globals money and flags are read before and after a scenario, so a reward or
 * penalty paid twice would show as a wrong total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BehaviorDesigner.Runtime;
using PathologicalGames;
using SWS;
using UnityEngine;
using Xunit;
using static MGPokerDeck;
using Hands = MGPokerHandsCalculator.Hands;
using Result = MGPoker.FinalGameResult;

// The rules of people: poker hands, an arrest handed over to the police car, a gun's rounds.
public class PeopleRulesTests : HostTest
{
    /// <summary>
    /// One calculator serves the Hand and Compare helpers; xUnit builds a new test object for each
    /// test, so no state carries over between tests.
    /// </summary>
    readonly MGPokerHandsCalculator calculator = new MGPokerHandsCalculator();

    // A hand from cards written as rank and suit letters: "AS KS QS JS TS".
    static MGPokerCard[] Cards(string hand)
    {
        // A rank is its index in ranks, so '2' gives 0 and 'A' gives 12. A suit is its index in
        // suits plus one, so 'C' gives 1 and 'S' gives 4. A letter missing from either string
        // gives IndexOf -1, which means rank -1 or suit 0.
        const string ranks = "23456789TJQKA", suits = "CDHS";
        return hand.Split(' ').Select(c => new MGPokerCard((Rank)ranks.IndexOf(c[0]), (Suit)(suits.IndexOf(c[1]) + 1))).ToArray();
    }

    /// <summary>
    /// CalculateHand takes a list, so the parsed array is converted first.
    /// </summary>
    MGPokerHandsCalculator.Result Hand(string hand) { return calculator.CalculateHand(Cards(hand).ToList()); }

    /// <summary>
    /// Both strings go through CalculateHand before CompareSimilarHands, and the result is read
    /// from the player's side. The tests only use this for two hands of the same kind.
    /// </summary>
    Result Compare(string player, string opponent) { return calculator.CompareSimilarHands(Hand(player), Hand(opponent)); }

    [Fact]
    public void EachOfTheNineHandsIsNamedInRankOrder()
    {
        Reset();
        string[] hands =
        {
            "2C 5D 9H JS KC", "9C 9D 2H 5S KC", "9C 9D 2H 2S KC", "9C 9D 9H 2S KC", "5C 6D 7H 8S 9C",
            "2H 5H 9H JH KH", "9C 9D 9H 2S 2C", "9C 9D 9H 9S 2C", "5S 6S 7S 8S 9S",
        };
        // The nine strings climb from high card to straight flush. Enum.GetValues lists Hands in
        // declaration order, so this holds only if Hands declares exactly these nine kinds in this
        // order.
        Assert.Equal(Enum.GetValues<Hands>(), hands.Select(h => Hand(h).hands));
        // A royal flush is the top straight flush, an ace-high straight no more than a straight.
        MGPokerHandsCalculator.Result royal = Hand("TS JS QS KS AS");
        // A royal flush yields a single rank, Ace, its top card.
        Assert.Equal((Hands.StraightFlush, Rank.Ace), (royal.hands, royal.ranks.Single()));
        // One club among the spades makes the same run a plain straight.
        Assert.Equal(Hands.Straight, Hand("TC JS QS KS AS").hands);
    }

    [Fact]
    public void TheAceCountsLowOnlyInTheFiveHighStraight()
    {
        Reset();
        // A-2-3-4-5 is ranked by its Five, so it loses to the 2-to-6 straight at 53.
        Assert.Equal(Rank.Five, Hand("AC 2D 3H 4S 5C").ranks.Single());
        Assert.Equal(Hands.StraightFlush, Hand("AD 2D 3D 4D 5D").hands);
        Assert.Equal(Result.Loss, Compare("AC 2D 3H 4S 5C", "2C 3D 4H 5S 6C"));
        // Q-K-A-2-3 does not wrap around the ace, so it stays a high card.
        Assert.Equal(Hands.HighCard, Hand("QC KD AH 2S 3C").hands);
    }

    [Fact]
    public void SameHandsAreSettledByGroupsThenKickersOrDrawn()
    {
        Reset();
        // Both hold a pair of eights, and the first kicker decides: K beats Q.
        Assert.Equal(Result.Win, Compare("8C 8D KH 4S 2C", "8H 8S QC JD 9C"));
        // K and 4 match, so the last kicker decides: 2 loses to 3.
        Assert.Equal(Result.Loss, Compare("8C 8D KH 4S 2C", "8H 8S KC 4D 3C"));
        // Two pairs: the higher pair first, whatever the kicker.
        Assert.Equal(Result.Win, Compare("KC KD 3H 3S 2C", "QC QD JH JS AC"));
        // A full house by its three of a kind.
        Assert.Equal(Result.Win, Compare("3C 3D 3H 2S 2C", "2D 2H 2S AC AD"));
        // Equal ranks in different suits draw, so suits never break a tie.
        Assert.Equal(Result.Draw, Compare("AC KD 9H 7S 3C", "AD KH 9S 7C 3D"));
    }

    [Fact]
    public void ADealtRoundDecidesThePokerCondition()
    {
        Reset();
        var poker = new GameObject("Poker").AddComponent<MGPoker>();
        poker.Init();
        var seen = new System.Collections.Generic.HashSet<Result>();
        for (int round = 0; round < 40; round++)
        {
            poker.DealOutCards();
            poker.CalculateFinalResult();
            var player = calculator.CalculateHand(poker.GetPlayerCards());
            var opponent = calculator.CalculateHand(poker.GetOpponentCards());
            // The expected result is worked out independently. Different kinds are decided by
            // their order in Hands, and equal kinds by CompareSimilarHands. MGPoker.finalResult
            // must agree with it.
            Result expected = player.hands == opponent.hands ? calculator.CompareSimilarHands(player, opponent)
                : player.hands > opponent.hands ? Result.Win : Result.Loss;
            Assert.Equal(expected, MGPoker.finalResult);
            // Ten distinct rank and suit pairs show that the two five-card hands share no card.
            Assert.Equal(10, poker.GetPlayerCards().Concat(poker.GetOpponentCards()).Select(c => (c.rank, c.suit)).Distinct().Count());
            // The condition "poker == 1" holds for a win or a draw and fails only on a loss.
            Assert.Equal(expected != Result.Loss, Globals.CheckConditions(new System.Collections.Generic.List<string> { "poker == 1" }));
            seen.Add(expected);
        }
        Assert.Contains(Result.Win, seen);
        Assert.Contains(Result.Loss, seen);
    }

    [Fact]
    public void ADetainedShoplifterIsWalkedIntoThePoliceCarAndFreesThePlayer()
    {
        // The start scene, one frame on: the splash is up and the player inactive.
        Start();
        Engine.Step();
        // The StoryManager is disabled, so Unity runs none of its Update calls, but Game.Instance
        // still finds it.
        var stories = new GameObject("StoryManager").AddComponent<StoryManager>();
        stories.enabled = false;
        Game.Instance.storyManager = stories;

        // A person of the People pool, turned into a shoplifter as an arrest inside does.
        var model = new GameObject("m_generic");
        // The model gets the components a pooled person carries. Its Actor speed of 100 lets the
        // walk finish within the three seconds run below.
        foreach (Type type in new[] { typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(PolyNavAgent), typeof(BehaviorTree), typeof(Actor) })
            model.AddComponent(type);
        model.GetComponent<Actor>().speed = 100f;
        // The model becomes the prefab of a new "People" pool, so the shoplifter is a spawned
        // pooled person.
        PoolManager.Pools.Create("People").AddPrefab(model);
        GameObject person = PoolManager.Pools["People"].Spawn("m_generic").gameObject;
        var thief = person.AddComponent<ShoplifterNPC>();
        thief.Init();
        int spawned = Globals.ThievesSpawned, missed = Globals.ThievesMissed;

        thief.ArrestableDetained();
        // Once detained, he can no longer be arrested.
        Assert.False(thief.CanBeArrested());

        var policeCar = new GameObject("PoliceCar").AddComponent<Car>();
        policeCar.arrestPrisonerPath = new GameObject("Path").AddComponent<PathManager>();
        policeCar.arrestPrisonerPath.waypoints = new[] { new Vector3(150f, 0f, 0f), new Vector3(150f, 30f, 0f) }
            .Select(at => { var point = new GameObject("Waypoint").transform; point.position = at; return point; }).ToArray();
        thief.GoToPoliceCar(policeCar);

        // After one second he is still walking. By three seconds the ShoplifterNPC is destroyed,
        // so Unity's null check is true, and the person is deactivated.
        Engine.Run(1f);
        Assert.True(thief != null && person.activeSelf);
        Engine.Run(2f);
        Assert.True(thief == null);
        Assert.False(person.activeSelf);
        Assert.True(Vector3.Distance(new Vector3(150f, 30f, 0f), person.transform.position) < 1f);
        Assert.Equal(PlayerState.Idle, Game.Instance.PC.CurrentState);
        Assert.Equal((spawned, missed), (Globals.ThievesSpawned, Globals.ThievesMissed));
    }

    [Fact]
    public void AGunSpendsARoundAShotUntilItIsReloaded()
    {
        Reset();
        var gun = new GameObject("Shooter").AddComponent<Gun>();
        gun.Init(2);
        int hits = 0;

        gun.Shoot(new Vector3(300f, 15f, 0f), false, hit => hits++);
        Engine.Step();
        Assert.Equal(0, hits);
        Engine.Run(0.3f);
        Assert.Equal(1, hits);
        Assert.True(gun.HasAmmo());

        gun.Shoot(new Vector3(-300f, 15f, 0f), true, hit => hits++);
        Assert.False(gun.HasAmmo());
        Engine.Run(0.3f);
        Assert.Equal(2, hits);

        gun.Reload();
        Assert.True(gun.HasAmmo());
    }

    // A story event of the type, put among the street's pending events (it starts at once).
    static Story.Event Pending(Story.EventTypes type, string actor, string action = "")
    {
        var e = new Story.Event { type = type, name = "test_" + type.ToString().ToLower(), actor = actor, action = action, marker = "marker_npc",
            spawns = new List<string> { "left_1" }, goals = new List<string>(), despawns = new List<string> { "left_2" },
            conversations = new List<string> { "c_01_neighbour" }, aux = new List<int>(), conditionsStart = new List<string>(),
            conditionsActivate = new List<string>(), conditionsLeave = new List<string>(), conditionsFail = new List<string>(),
            rewards = new List<string>(), penalties = new List<string>(), done = new List<string>() };
        var events = (List<Story.Event>)typeof(StoryManager).GetField("events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.Instance.storyManager);
        events.Add(e);
        return e;
    }

    [Fact]
    public void ACarThiefCuffedWhileHeWaitsForACarIsTakenAwayAndFreesThePlayer()
    {
        StartOnTheStreet();
        // No parked car is free, so he waits at his door; the handcuffs work while a thief is on the
        // run, as he is said to be here.
        var cars = TrafficManager.Instance.slots.Where(s => s.IsFull).Select(s => s.parkedCar).ToList();
        cars.ForEach(car => car.isThiefTarget = true);
        Pending(Story.EventTypes.CarThief, "");
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<CarThiefNPC>() != null, 5));
        CarThiefNPC thief = UnityEngine.Object.FindObjectOfType<CarThiefNPC>();
        // Registering him as an active arrestable and placing the player 20 units away puts him
        // within reach of the "click Handcuffs" command.
        Game.Instance.storyManager.AddActiveArrestable(thief.gameObject);
        Game.Instance.PC.transform.position = thief.transform.position + new Vector3(20f, 0f, 0f);
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.WaitForPoliceman, 10, "click Handcuffs"));

        // A car is free now; the squad car takes him all the same.
        cars.ForEach(car => car.isThiefTarget = false);
        // He may take up to 120 seconds to be removed. Afterwards no car may still be marked as a
        // target.
        Assert.True(Until(() => thief == null, 120));
        Assert.Equal(PlayerState.Idle, Game.Instance.PC.CurrentState);
        Assert.DoesNotContain(cars, car => car.isThiefTarget);
    }

    [Fact]
    public void ARadioThiefSeenAtTheCarRunsWithRedHandcuffsToTheEventsExit()
    {
        // At work on the car, he sees the player come near and runs, his handcuffs red, to the
        // event's despawn, where he is gone.
        StartOnTheStreet();
        Pending(Story.EventTypes.RadioThief, "");
        // The m_radiothief flag is used as the sign that he is at the car.
        Assert.True(Until(() => Globals.FlagIsSet("m_radiothief"), 60));
        RadioThiefNPC thief = UnityEngine.Object.FindObjectOfType<RadioThiefNPC>();
        // Half a second with the player 100 units away is enough for the red child of his
        // HandcuffsIcon to be active.
        Game.Instance.PC.transform.position = thief.transform.position + new Vector3(100f, 0f, 0f);
        Run("wait 0.5");
        Assert.True(thief.GetComponentInChildren<HandcuffsIcon>().red.activeSelf);
        Assert.True(Until(() => thief == null, 60));
    }

    [Fact]
    public void ACarThiefWhoseCarLeavesTheStreetBeforeHeIsAtItGoesAway()
    {
        StartOnTheStreet();
        Pending(Story.EventTypes.CarThief, "");
        // The player is moved far to the left, away from the thief's car.
        Game.Instance.PC.transform.position = new Vector3(-800f, -60f, 0f);
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<CarThiefNPC>() != null, 5));
        CarThiefNPC thief = UnityEngine.Object.FindObjectOfType<CarThiefNPC>();
        // The full slot whose car is a thief target holds the car he is heading for, and that car
        // is removed.
        TrafficManager.Instance.RemoveCar(TrafficManager.Instance.slots.Find(s => s.IsFull && s.parkedCar.isThiefTarget).trafficCar);
        Assert.True(Until(() => thief == null, 60));
    }

    [Fact]
    public void ARadioThiefWhoseCarHasGoneWalksOff()
    {
        // The car he makes for is taken off the street; he gives up on it and walks off.
        StartOnTheStreet();
        Pending(Story.EventTypes.RadioThief, "");
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<RadioThiefNPC>() != null, 5));
        ParkingSlot slot = TrafficManager.Instance.slots.Find(s => s.IsFull && s.parkedCar.isThiefTarget);
        TrafficManager.Instance.RemoveCar(slot.trafficCar);
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<RadioThiefNPC>() == null, 90));
    }

    [Fact]
    public void AHitmanStandsWhileThePlayerIsBusyThenShootsHimAndRunsToTheFartherSide()
    {
        // He walks in from a side; once the player, walking up to the flats, is at their intercom,
        // he stops where he is.
        StartOnTheStreet();
        Pending(Story.EventTypes.Hitman, "");
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<HitmanNPC>() != null, 5));
        Transform hitman = UnityEngine.Object.FindObjectOfType<HitmanNPC>().transform;
        // side is +1 when he is right of x = 0 and -1 when he is left of it.
        float side = Math.Sign(hitman.position.x);
        Run("click flats");
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.Intercom, 20));
        // The hitman's position, taken once the intercom is open, must not change during two
        // seconds.
        Vector3 stopped = hitman.position;
        Run("wait 2");
        Assert.Equal(stopped, hitman.position);

        // Free again and next to him, the player is shot; he runs off past him to the other side.
        Run("click CloseIntercom");
        // The player is placed 40 units on his inner side. For example, with side +1 and the
        // hitman at x 300, the player stands at 260.
        Game.Instance.PC.transform.position = hitman.position - new Vector3(40f * side, 0f, 0f);
        Assert.True(Until(() => Game.Instance.PC.CurrentState == PlayerState.Dead, 5));
        Run("wait 4");
        // Multiplying by side turns this into "beyond the player toward the other side". With side
        // +1, the hitman must end more than 50 units left of the player.
        Assert.True((hitman.position.x - Game.Instance.PC.transform.position.x) * side < -50f);
    }

    [Fact]
    public void ATriggerPaysItsRewardsOnceWhenThePlayerStandsInItsZone()
    {
        StartOnTheStreet();
        Story.Event e = Pending(Story.EventTypes.Trigger, "alley");
        e.rewards.Add("money:5");
        int money = Globals.Money;
        // The point (760, 60) is where this test expects the "alley" zone to be.
        Game.Instance.PC.transform.position = new Vector3(760f, 60f, 0f);
        // The flag named after the event, together with the trigger object being gone, marks it as
        // done. The extra second then shows the +5 was not paid again.
        Assert.True(Until(() => Globals.FlagIsSet(e.name) && GameObject.Find("trigger npc") == null, 10));
        Run("wait 1");
        Assert.Equal(money + 5, Globals.Money);
    }

    [Fact]
    public void ACarTalkPaysItsRewardsOnceAndLetsTheSquadCarGo()
    {
        StartOnTheStreet();
        Story.Event e = Pending(Story.EventTypes.Car, "");
        e.rewards.Add("money:5");
        int money = Globals.Money;
        Assert.True(Until(() => Globals.Money == money + 5, 60));
        // The squad car leaving its Parked state follows the talk.
        Assert.True(Until(() => TrafficManager.Instance.squadCar.CurrentState != TrafficCarState.Parked, 10));
        Run("wait 1");
        Assert.Equal(money + 5, Globals.Money);
    }

    [Fact]
    public void AStoryNPCThatFailedBeforeItsCallIsNeverReadyToTalkAndPaysOnce()
    {
        StartOnTheStreet();
        // The fail flag is set before the activation flag, so the event fails before its call.
        Story.Event e = Pending(Story.EventTypes.NPC, "stranger", "npc_spawn_wait_leave");
        e.conditionsFail.Add("flag:test_scared");
        e.conditionsActivate.Add("flag:test_call");
        e.penalties.Add("money:-3");
        e.despawns[0] = "right_2";
        int money = Globals.Money;
        Globals.SetFlag("test_scared");
        // The -3 penalty shows the failure was handled before the NPC is looked up.
        Assert.True(Until(() => Globals.Money == money - 3, 5));
        StoryNPC npc = GameObject.Find("stranger").GetComponent<StoryNPC>();
        Globals.SetFlag("test_call");
        Run("wait 2");
        // Setting the call flag afterwards must not make him clickable, and the money stays at -3.
        Assert.False(npc.IsClickable);
        Assert.Equal(money - 3, Globals.Money);
    }

    // Failed as he is told to leave, or failed first and told to leave later: his penalties, once.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnIdleStoryNPCThatFailedPaysItsPenaltiesWhenHeLeaves(bool failedBefore)
    {
        StartOnTheStreet();
        Story.Event e = Pending(Story.EventTypes.NPC, "stranger", "npc_goto_idle_leave");
        e.goals.Add("left_1");
        e.conditionsLeave.Add("flag:test_leave");
        e.conditionsFail.Add("flag:test_fail");
        e.rewards.Add("money:5");
        e.penalties.Add("money:-3");
        int money = Globals.Money;
        Assert.True(Until(() => GameObject.Find("stranger") != null, 5));
        Run("wait 1");
        Globals.SetFlag("test_fail");
        // With failedBefore, a second passes between the fail and leave flags. Without it, both
        // flags are set in the same frame.
        if (failedBefore) Run("wait 1");
        Globals.SetFlag("test_leave");
        Run("wait 2");
        // Only the -3 penalty is paid; the +5 reward never is.
        Assert.Equal(money - 3, Globals.Money);
    }

    [Fact]
    public void AStoryNPCWithoutAnActorIsDroppedAndTheNextEventStarts()
    {
        StartOnTheStreet();
        Pending(Story.EventTypes.Rewards, "").rewards.Add("money:5");
        Pending(Story.EventTypes.NPC, "nobody", "npc_spawn_wait_leave");
        int money = Globals.Money;
        // A +5 within five seconds shows the Rewards event ran, although the NPC event names an
        // actor, "nobody".
        Assert.True(Until(() => Globals.Money == money + 5, 5));
    }

    // The wallet of a find event on the bench, with a leave or fail effect and a wait before it goes.
    StoryItem Wallet(Story.Event e)
    {
        // The spawn is changed right after Pending returns, so the wallet appears at "bench".
        e.spawns[0] = "bench";
        Assert.True(Until(() => GameObject.Find("wallet") != null, 5));
        StoryItem item = GameObject.Find("wallet").GetComponent<StoryItem>();
        PoolManager.Pools["StoryFX"].AddPrefab(new GameObject("puff"));
        item.effectOnLeave = item.effectOnFail = "puff";
        // A one-second wait before it goes fits within the "wait 2" that follows the flag.
        item.despawnWaitTime = 1f;
        return item;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AWalletLeftOrFailedShowsItsEffectOnceAndGoes(bool fail)
    {
        StartOnTheStreet();
        Story.Event e = Pending(Story.EventTypes.Find, "wallet");
        (fail ? e.conditionsFail : e.conditionsLeave).Add("flag:test_gone");
        StoryItem item = Wallet(e);
        Globals.SetFlag("test_gone");
        Run("wait 2");
        Assert.Single(PoolManager.Pools["StoryFX"]);
        Assert.False(item.gameObject.activeSelf);
    }

    [Fact]
    public void AWalletWithoutAConversationIsFoundAndPays()
    {
        StartOnTheStreet();
        Story.Event e = Pending(Story.EventTypes.Find, "wallet");
        // With no conversation, clicking the wallet from 40 units away must pay the reward by
        // itself.
        e.conversations.Clear();
        e.rewards.Add("money:5");
        Game.Instance.PC.transform.position = Wallet(e).transform.position + new Vector3(40f, 0f, 0f);
        int money = Globals.Money;
        Assert.True(Until(() => Globals.Money == money + 5, 10, "click wallet"));
    }

    [Fact]
    public void AWantedManPaysHisDoneListOnceThoughAPasserByReusesHisBody()
    {
        StartOnTheStreet();
        Story.Event e = Pending(Story.EventTypes.Wanted, "suspect");
        e.aux.AddRange(new[] { 0, 0, 80 });
        e.done.Add("money:3");
        int money = Globals.Money;
        // The done list pays +3. Disposing the body afterwards, which a passer-by may reuse, must
        // not pay it again.
        Assert.True(Until(() => Globals.Money == money + 3, 30));
        // The body is found through the actor named "suspect".
        GameObject body = Game.Instance.people.GetPerson(Game.Instance.people.GetActor("suspect"));
        People.DisposePerson(body);
        Run("wait 1");
        Assert.Equal(money + 3, Globals.Money);
    }

    [Fact]
    public void AnAttractionDrawsThePassersByWhoComeLaterThoughACrateStandsNearIt()
    {
        StartOnTheStreet();
        Story.Event e = Pending(Story.EventTypes.Attraction, "");
        e.spawns[0] = "square";
        e.aux.AddRange(new[] { 0, 2000, 100, 60, 60 });
        e.conditionsLeave.Add("flag:test_over");
        // A prop of its own, with no parent, in the attraction's range.
        new GameObject("crate").AddComponent<BoxCollider2D>();
        Run("wait 1");
        // The count is taken after one second. The test then only needs more attracted NPCs to
        // appear within 20 seconds.
        int first = UnityEngine.Object.FindObjectsOfType<AttractedNPC>().Length;
        Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<AttractedNPC>().Length > first, 20));
    }
}
