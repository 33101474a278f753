/*
 * Fills garbage containers over game time and sends a dump truck to empty them. A check repeats
 * every two seconds and first catches up on bags for the time already past the 800 reference.
 * After that it adds one bag to every container per 60 game minutes. Unless a truck is already
 * called, it calls one at each configured arrival time once, or, with no arrival times, when any
 * container can take no more bags. The call waits one frame and then goes through TrafficManager
 * to the last container in the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class GarbageManager : MonoBehaviour
{
    /// <summary>
    /// Static, so this one switch stops bag growth and truck calls; CheckTime reads it on each
    /// tick.
    /// </summary>
    public static bool IsActive = true;
    private static GarbageManager _instance;

    /// <summary>
    /// Set to 60 in Start; it is both the bag interval and the step by which currentMinutes
    /// advances.
    /// </summary>
    private int newBagIntervalInMinutes;

    public List<GarbageContainer> containers;
    public GameObject streetGarbageContainer;
    /// <summary>
    /// Game times at which a truck is called, each one once; Awake copies them into
    /// arriveTimesDict.
    /// </summary>
    public List<int> arriveTimes;

    /// <summary>
    /// Maps each arrival time to whether its call has already fired.
    /// </summary>
    private Dictionary<int, bool > arriveTimesDict = new Dictionary<int, bool>();

    [HideInInspector]
    public bool dumptruckCalled;
    [HideInInspector]
    public GarbageContainer currentContainer;

    public Garbage garbage;
    public DumpTruck truck;

    /// <summary>
    /// Minute mark of the next bag; 0 means the catch-up step in CheckTime has not run yet.
    /// </summary>
    private int currentMinutes = 0;

    public static GarbageManager Instance
    {
        get { return _instance; }
        private set
        {
            // A second instance only logs an error and then replaces the first.
            if (_instance != null) { Debug.LogError($"[GarbageManager] Singleton already set"); }
            _instance = value;
        }
    }

    private void Awake()
    {
        Instance = this;
        if (arriveTimes.Any() == false) { return; }

        // Dictionary.Add throws if arriveTimes holds the same value twice.
        foreach (var item in arriveTimes)
        {
            arriveTimesDict.Add(item, false);
        }
    }

    void Start()
    {
        newBagIntervalInMinutes = 60;
        // The first check runs at once, then every 2 real seconds rather than once per game
        // minute.
        InvokeRepeating("CheckTime", 0f, 2f);
    }

    private void CheckTime()
    {
        if (Globals.ProcessingEnabled == false) { return; }

        if (IsActive == false) { return; }

        // Catch-up example: 150 minutes past 800 gives 2.5, so each container shows 2 bags and the
        // next mark is 3 × 60 = 180 minutes past 800.
        if (currentMinutes == 0)
        {
            int diffInMinutes = Game.TimetoMinutes(Game.CurrentGameTime()) - Game.TimetoMinutes(800);
            float newBagsAmount = (float)diffInMinutes / (float)newBagIntervalInMinutes;
            IncreaseBagsAmount(Mathf.FloorToInt(newBagsAmount));


            // Keeps at least one interval, so with no time passed the next mark is still 60
            // minutes ahead.
            newBagsAmount = Mathf.Max(newBagsAmount, 1);
            currentMinutes = Mathf.CeilToInt(newBagsAmount) * newBagIntervalInMinutes + Game.TimetoMinutes(800);
        }
        else if (Game.TimetoMinutes(Game.CurrentGameTime()) > currentMinutes)
        {
            // Only one interval is added per tick, so a large time jump is worked off one bag
            // every 2 seconds.
            currentMinutes += newBagIntervalInMinutes;
            IncreaseBagsAmount();
        }

        if (dumptruckCalled) { return; }

        if (arriveTimesDict.Any())
        {
            var keys = new List<int>(arriveTimesDict.Keys);
            foreach (var item in keys)
            {
                // Compares the raw CurrentGameTime, not minutes; setting the flag to true stops
                // each time from firing twice.
                if (Game.CurrentGameTime() >= item && arriveTimesDict[item] == false)
                {
                    arriveTimesDict[item] = true;
                    StartCoroutine("TryCallDumpTrack");
                }
            }
        }
        else
        {
            foreach (var c in containers)
            {
                if (c.CanBeIncreased() == false)
                {
                    StartCoroutine("TryCallDumpTrack");
                    break;
                }
            }
        }

    }

    private IEnumerator TryCallDumpTrack()
    {
        TrafficManager tm = TrafficManager.Instance;
        if (dumptruckCalled)
        {
            StopCoroutine("TryCallDumpTrack");
        }
        // Set before yielding, so later ticks return early at the dumptruckCalled check.
        dumptruckCalled = true;
        yield return new WaitForEndOfFrame();
        // Always targets the last container, whichever one is full.
        currentContainer = containers[containers.Count - 1];
        tm.CallDumpTruck(tm.FindNearestMiddleSlot(currentContainer.transform.position));
    }

    public GarbageContainer GetFullContainer()
    {
        // Scans from the end, so the highest-index full container wins; returns null when none is
        // full.
        for (int i = containers.Count - 1; i >= 0; i--)
        {
            if (containers[i].IsFull())
            {
                return containers[i];
            }
        }
        return null;
    }

    public void ResetContainerValue()
    {
        foreach (var c in containers)
        {
            c.isBusy = false;
            c.shownBagsAmount = 0;
        }
    }

    public void AddLitter(Vector3 pos)
    {
        GameObject go = Instantiate(garbage.gameObject);
        go.transform.SetParent(streetGarbageContainer.transform);
        go.transform.position = pos;
        Garbage g = go.GetComponent<Garbage>();
        g.Init();
    }

    private void IncreaseBagsAmount(int value = 1)
    {
        // The catch-up step can pass 0, which is skipped; every container gets the same count.
        if (value == 0) { return; }
        foreach (var c in containers)
        {
            c.ShowBag(value);
        }
    }

    public void Skip()
    {
        // Only logs; no state changes.
        Debug.Log($"[Garbage Manager] Skip");
    }
}
