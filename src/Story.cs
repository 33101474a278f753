/*
 * Builds the list of scripted story events for the current day from JSON text resources.
 * GetStories first runs LoadStories. LoadStories reads the day-0 file (unless settings skip it)
 * and the current day's file, turns each row into an Event, validates it and files the valid
 * events in dayStories by day index. GetStories then has the conversations loaded and returns the
 * day-0 events followed by the current day's. A row that fails any check is logged and dropped,
 * and loading goes on with the next row. Two static helpers read an event's lowercased action to
 * tell whether its NPC is reused or repeats.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Analytics;


public class Story : MonoBehaviour
{
	#region StoryStructures

	/// <summary>
	/// Every member has a lowercase keyword in eventKeywords, which is how a row's TYPE text maps
	/// onto it; NPC, as the first value, is also the type a fresh Event starts with.
	/// </summary>
	public enum EventTypes
	{
		NPC,
		Radio,
		Comment,
		Rewards,
		Check,
		Trigger,
		Chat,
		Shoplifter,
		CarThief,
		RadioThief,
		Car,
		Skip,
		Wait,
		Timer,
		Tagger,
		Random,
		Preacher,
		Walker,
		Robbery,
		Wanted,
		Find,
		Attraction,
		Fire,
		Guide,
		Hitman,
		RTC,
		Wwise,
		Clearparking,
	};


	/// <summary>
	/// LoadStories sets every accepted event to Ready; Active and Done are not assigned in this
	/// class.
	/// </summary>
	public enum EventStatus
	{
		Ready,
		Active,
		Done,
	};

    /// <summary>
    /// One validated story event built from a StoryEventsRow. Condition, reward, penalty and done
    /// lists have gone through Globals.CleanData, while spawns, goals, despawns and aux are copied
    /// straight from the row and can be null.
    /// </summary>
    [Serializable]
    public class Event
    {
        public EventTypes type;
        /// <summary>
        /// The index into GameSettings.GetDaysList() that the event was loaded for, which is what
        /// Globals.CurrentDay is compared against.
        /// </summary>
        public int day;
        public int time;
        public string name;
        public List<string> conditionsStart;
        public List<string> conditionsActivate;
        public List<string> conditionsLeave;
        public List<string> conditionsFail;
        public string actor;
        public List<string> spawns;
        public List<string> goals;
        public List<string> despawns;
        public string action;
        /// <summary>
        /// Always carries the "marker_" prefix; an empty MARKER in the data becomes "marker_npc".
        /// </summary>
        public string marker;
        public List<string> conversations;
        /// <summary>
        /// Integer parameters whose required count depends on the type: one for RTC, Random, Wait,
        /// Skip and Timer, two for Chat.
        /// </summary>
        public List<int> aux;
        public List<string> rewards;
        public List<string> penalties;
        public List<string> done;
        public Component component;
        public EventStatus status;
    };


    /// <summary>
    /// Shape of one JSON row as Json.NET deserializes it, with property names mirroring the file's
    /// upper-case keys. A missing key leaves a string or list null and TIME zero.
    /// </summary>
    private class StoryEventsRow
    {
		public String TYPE { get; set; }
        public int TIME { get; set; }
		public List<string> CONDITIONS_START { get; set; }
        public List<string> CONDITIONS_ACTIVATE { get; set; }
        public List<string> CONDITIONS_LEAVE { get; set; }
        public List<string> CONDITIONS_FAIL { get; set; }
        public string NAME { get; set; }
        public string ACTOR { get; set; }
		public List<string> SPAWNS { get; set; }
        public List<string> GOALS { get; set; }
        public List<string> DESPAWNS { get; set; }
        public string ACTION { get; set; }
        public string MARKER { get; set; }
        public List<string> CONVERSATIONS { get; set; }
        public List<int> AUX { get; set; }
        public List<string> REWARDS { get; set; }
        public List<string> PENALTIES { get; set; }
        public List<string> DONE { get; set; }
	};

	/// <summary>
	/// Rows of the most recently read file; it is replaced for each file read.
	/// </summary>
	private List<Story.StoryEventsRow> loadedEvents;
    /// <summary>
    /// Accepted events keyed by day index. Key 0 holds the events that GetStories adds on every
    /// day.
    /// </summary>
    private Dictionary<int, List<Story.Event>> dayStories = new Dictionary<int, List<Event>>();

	/// <summary>
	/// Keys are lowercase because TYPE is lowercased before the lookup. Matching is exact, so "car"
	/// and "carthief" select different types.
	/// </summary>
	private Dictionary<String, EventTypes> eventKeywords = new Dictionary<string, EventTypes>()
	{
		{ "npc", EventTypes.NPC },
		{ "radio", EventTypes.Radio },
		{ "comment", EventTypes.Comment },
		{ "rewards", EventTypes.Rewards },
		{ "check", EventTypes.Check },
		{ "trigger", EventTypes.Trigger },
		{ "chat", EventTypes.Chat },
		{ "shoplifter", EventTypes.Shoplifter },
		{ "radiothief", EventTypes.RadioThief },
		{ "carthief", EventTypes.CarThief },
		{ "wanted", EventTypes.Wanted },
		{ "robbery", EventTypes.Robbery },
		{ "car", EventTypes.Car },
		{ "skip", EventTypes.Skip },
		{ "wait", EventTypes.Wait },
		{ "timer", EventTypes.Timer },
		{ "tagger", EventTypes.Tagger},
		{ "preacher", EventTypes.Preacher},
		{ "walker", EventTypes.Walker},
		{ "random", EventTypes.Random},
		{ "find", EventTypes.Find},
		{ "attraction", EventTypes.Attraction},
		{ "guide", EventTypes.Guide},
		{ "fire", EventTypes.Fire},
		{ "rtc", EventTypes.RTC},
		{ "wwise", EventTypes.Wwise},
		{ "clearparking", EventTypes.Clearparking},
		{ "hitman", EventTypes.Hitman},
	};


	#endregion StoryStructures


    /// <summary>
    /// Stories are loaded before conversations. The day-0 events come first in the result, then the
    /// current day's. A day with no entry only logs a warning, so the result can be empty or hold
    /// only day-0 events. The list is new, but the Event objects are the ones stored in dayStories.
    /// </summary>
    public List<Story.Event> GetStories()
    {
		LoadStories();

        Game.Instance.conversations.LoadConversations();

        List<Story.Event> collectedEvents = new List<Story.Event>();

        // add everyday stories
        if (dayStories.ContainsKey(0))
        {
            Debug.Log("[Story] Adding everyday stories");
            collectedEvents.AddRange(dayStories[0]);
        }

        // add stories for a given day
        int day = Globals.CurrentDay;
        if (dayStories.ContainsKey(day))
        {
            Debug.LogFormat("[Story] Adding stories for day: {0}", day);
            collectedEvents.AddRange(dayStories[day]);
        }
        else
        {
            Debug.LogWarningFormat("[Story] No stories for day: {0}", day);
        }
        
        return collectedEvents;
	}

    //Resue NPCs if action ends with _stay
    public static bool NPCIsReusable(Story.Event _event)
    {
        // Actions are lowercased while loading, so data written as "NPC_Goto_Stay" is stored as
        // "npc_goto_stay" and returns true.
        return _event.action.EndsWith("_stay");
    }

    //Repeat NPCs if action is goto_repeat_leave
    public static bool NPCIsRepeating(Story.Event _event)
    {
        // Exact match only: "npc_goto_repeat_leave_stay" returns false here, though NPCIsReusable
        // returns true for it.
        return ((_event.action == "npc_goto_repeat_leave"));
    }

    /// <summary>
    /// Walks the configured day list by index and reads a file only for index 0 (unless IgnoreDay0
    /// is set) and for the index equal to Globals.CurrentDay.
    /// </summary>
    private void LoadStories()
    {
        Debug.Log("[Story] Loading stories...");

        List<int> daysActual = GameSettings.GetDaysList();

        for (int i = 0; i < daysActual.Count; i++)
        {
            // Example: with IgnoreDay0 false and CurrentDay 3, indexes 0 and 3 are read and 1 and
            // 2 are passed over.
            if (((GameSettings.IgnoreDay0 == false) && (i == 0)) || i == Globals.CurrentDay)
            {
                string detailsFile;

                // Index 0 always reads folder 000, while other indexes read the folder number
                // stored at that position. D3 pads to three digits: with days list [0, 1, 5] and
                // CurrentDay 2, "Beat Cop Data Day 005/StoryEvents005" is read and its events are
                // filed under day 2.
                if (i == 0)
                {
                    detailsFile = string.Format("Beat Cop Data Day {0:D3}/StoryEvents{0:D3}", i);
                }
                else
                {
                    detailsFile = string.Format("Beat Cop Data Day {0:D3}/StoryEvents{0:D3}", daysActual[i]);
                }

                // Resources.Load returns null for a missing path, and the "as" cast yields null if
                // the asset is not a TextAsset.
                TextAsset data = Resources.Load(detailsFile) as TextAsset;
                // This leaves the whole loop, so when the day-0 file is missing the current day's
                // file is never tried.
                if (data == null)
                {
                    // day not found - stop looking for more
                    break;
                }
                else
                {
                    Debug.Log("[Story] Loaded data from: " + detailsFile);
                    loadedEvents = JsonConvert.DeserializeObject<List<StoryEventsRow>>(data.text);
                    foreach (Story.StoryEventsRow storyEvent in loadedEvents)
                    {
                        // Checks keep running after discard is set, so every problem with a row is
                        // logged before the single removal message.
                        bool discard = false;
                        Story.Event datum = new Story.Event();

                        // TYPE is required: a row without it throws here. An unknown type is logged
                        // and the event is discarded (it keeps the default type NPC for the checks
                        // below, which log anything else wrong with it).
                        string eventType = storyEvent.TYPE.ToLower();
                        if (eventKeywords.ContainsKey(eventType))
                        {
                            datum.type = eventKeywords[eventType];
                        }
                        else
                        {
                            Debug.LogWarning("[Story] Invalid event type: " + eventType);
                            discard = true;
                        }

                        // The index, not daysActual[i], so the lookup by Globals.CurrentDay in
                        // GetStories finds these events.
                        datum.day = i;
                        // Each of the four condition lists (start, activate, leave, fail) goes
                        // through clean, precompile and check, in that order.
                        datum.conditionsStart = Globals.CleanData(storyEvent.CONDITIONS_START);
                        Globals.PrecompileConditions(datum.conditionsStart);
                        Globals.CheckConditions(datum.conditionsStart);
                        datum.conditionsActivate = Globals.CleanData(storyEvent.CONDITIONS_ACTIVATE);
                        Globals.PrecompileConditions(datum.conditionsActivate);
                        Globals.CheckConditions(datum.conditionsActivate);
                        datum.conditionsLeave = Globals.CleanData(storyEvent.CONDITIONS_LEAVE);
                        Globals.PrecompileConditions(datum.conditionsLeave);
                        Globals.CheckConditions(datum.conditionsLeave);
                        datum.conditionsFail = Globals.CleanData(storyEvent.CONDITIONS_FAIL);
                        Globals.PrecompileConditions(datum.conditionsFail);
                        Globals.CheckConditions(datum.conditionsFail);
                        // Both values are lowercased, so a row must carry the ACTOR and ACTION
                        // keys (empty strings are allowed); a null value throws here.
                        datum.actor = storyEvent.ACTOR.ToLower();
                        datum.action = storyEvent.ACTION.ToLower();
                        // Example: MARKER "Door" gives "marker_door", and an empty MARKER gives
                        // "marker_npc".
                        if (storyEvent.MARKER == String.Empty)
                        {
                            datum.marker = String.Format("marker_{0}", "npc");
                        }
                        else
                        {
                            datum.marker = String.Format("marker_{0}", storyEvent.MARKER.ToLower());
                        }

                        // A row without a conversations list gets an empty one.
                        datum.conversations = storyEvent.CONVERSATIONS ?? new List<string>();

                        // name is required for a unique reference for the conditions
                        datum.name = storyEvent.NAME;
                        // A missing (null) NAME skips this block and stays null; only an empty
                        // string gets a generated name. A Chat, Radio, Comment or Trigger event
                        // with no conversations falls through to "unnamed".
                        if (datum.name == String.Empty)
                        {
                            if (datum.type == EventTypes.Chat && datum.conversations.Count > 0)
                            {
                                datum.name = "chat." + datum.conversations[0];
                            }
                            else if (datum.type == EventTypes.Radio && datum.conversations.Count > 0)
                            {
                                datum.name = "radio." + datum.conversations[0];
                            }
                            else if (datum.type == EventTypes.Comment && datum.conversations.Count > 0)
                            {
                                datum.name = "comment." + datum.conversations[0];
                            }
                            else if (datum.type == EventTypes.Trigger && datum.conversations.Count > 0)
                            {
                                datum.name = "trigger." + datum.conversations[0];
                            }
                            else if (datum.conversations != null && datum.conversations.Count > 0)
                            {
                                datum.name = datum.actor + "." + datum.conversations[0];
                            }
                            else
                            {
                                datum.name = "unnamed";
                            }
                        }

                        // beginning time
                        datum.time = storyEvent.TIME;
                        // The error names the event, so naming above has already run and the log
                        // shows the generated name.
                        if (Game.ValidateTime(datum.time) == false)
                        {
                            Debug.LogErrorFormat("[Story] Invalid start time for event {0} @{1}:{2} ", datum.name, datum.day, datum.time);
                            discard = true;
                        }

                        switch (datum.type)
                        {
                            // Chat and Timer are checked again for AUX in the typed checks below,
                            // so one event can collect two errors.
                            case EventTypes.Radio:
                            case EventTypes.Comment:
                            case EventTypes.Chat:
                            case EventTypes.Timer:
                            case EventTypes.Wwise:
                                // These types need a non-empty first conversation.
                                if (datum.conversations.Count == 0 || String.IsNullOrEmpty(datum.conversations[0]))
                                {
                                    Debug.LogErrorFormat("[Story] Missing conversations for event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
                                    discard = true;
                                }
                                break;

                            case EventTypes.NPC:
                                // An NPC needs an action. It may leave out conversations only if
                                // the action contains "idle", e.g. "npc_idle_stay".
                                if (datum.action.Length == 0)
                                {
                                    Debug.LogErrorFormat("[Story] Missing action for event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
                                    discard = true;
                                }
                                else if (datum.conversations.Count == 0 && !datum.action.Contains("idle"))
                                {
                                    Debug.LogErrorFormat("[Story] Missing conversations for event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
                                    discard = true;
                                }
                                break;
                        }

                       // spawns, actors and despawns
                       datum.spawns = storyEvent.SPAWNS;
                       datum.goals = storyEvent.GOALS;
                       datum.despawns = storyEvent.DESPAWNS;
                       datum.aux = storyEvent.AUX;

                       // rewards and penalties
                       datum.rewards = Globals.CleanData(storyEvent.REWARDS);
                       Globals.PrecompileRewards(datum.rewards);
                       datum.penalties = Globals.CleanData(storyEvent.PENALTIES);
                       Globals.PrecompileRewards(datum.penalties);
                       datum.done = Globals.CleanData(storyEvent.DONE);
                       Globals.PrecompileRewards(datum.done);

                       // typed checks
                       switch (datum.type)
                       {

                           // A null AUX fails the count test just as a wrong count does. For
                           // example, an RTC row with AUX [5, 10] has two values and is discarded.
                           case EventTypes.RTC:
                               if(datum.aux == null || datum.aux.Count != 1)
                               {
                                   Debug.LogErrorFormat("[Story] RTC event requires AUX paramater. Event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
                                   discard = true;
                               }
                               break;

                            case EventTypes.Chat:
                                if (datum.aux == null || datum.aux.Count != 2)
                                {
                                    Debug.LogErrorFormat("[Story] Chat event requires two AUX paramaters. Event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
                                    discard = true;
                                }
                                break;

                            case EventTypes.Random:
                                if (datum.aux == null || datum.aux.Count != 1)
                                {
                                    Debug.LogErrorFormat("[Story] Random event requires AUX paramater. Event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
                                    discard = true;
                                }
                                break;

							case EventTypes.Wait:
								if (datum.aux == null || datum.aux.Count != 1)
								{
									Debug.LogErrorFormat("[Story] Wait event requires AUX paramater. Event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
									discard = true;
								}
								break;

							case EventTypes.Skip:
								if (datum.aux == null || datum.aux.Count != 1)
								{
									Debug.LogErrorFormat("[Story] Skip event requires AUX paramater. Event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
									discard = true;
								}
								break;

							case EventTypes.Timer:
								if (datum.aux == null || datum.aux.Count != 1)
								{
									Debug.LogErrorFormat("[Story] Timer event requires AUX paramater. Event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
									discard = true;
								}
								break;

							// The actor was lowercased above, and only an empty string is caught
							// here.
							case EventTypes.Walker:
							case EventTypes.NPC:
								if (datum.actor == String.Empty)
								{
									Debug.LogErrorFormat("[Story] Actor not specified. Event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
									discard = true;
								}
								break;
						}

                        // set default states
                        datum.status = EventStatus.Ready;

                        // finally - add a valid event
                        if (discard)
                        {
                            Debug.LogErrorFormat("[Story] Event removed due to errors. Event: {0} @{1}:{2} ", datum.name, datum.day, datum.time);
                        }
                        else
                        {
                            // add this event to a dictionary
                            if (!dayStories.ContainsKey(datum.day))
                            {
                                dayStories[datum.day] = new List<Event>();
                            }
                            dayStories[datum.day].Add(datum);
                        }
                    }
                }
            }
        }

        // Logs every day held in dayStories, including days filed by earlier calls.
        foreach (KeyValuePair<int, List<Event>> entry in dayStories)
        {
            Debug.LogFormat("[Story] Day: {0} stories: {1}", entry.Key, entry.Value.Count);
        }
    }
}
