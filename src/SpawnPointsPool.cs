/*
 * Collects the tagged children of this object into lookup tables keyed by lowercased name, and
 * answers queries for spawn transforms from them. A query can ask by name, uniformly within one
 * category, by 2D distance from a position, or by weight read from the SpawnsDB JSON. The tables
 * are static, so the getters work without a reference to the component. Awake clears them and
 * Start fills them, so a query made before Start finds them empty. Every registered point also
 * goes into the shared spawnPoints table, which lets GetSpawn(name) reach a point of any category.
 * Weighted picks use randomWieghts, whose integer ranges Start builds from the SpawnsDB rows in
 * file order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class SpawnPointsPool : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the lookup tables are static and are not reached through it.
    /// </summary>
    public static SpawnPointsPool Instance;
    
    /// <summary>
    /// One SpawnsDB row: NAME is matched against scene object names after both are lowercased, and
    /// RANDOM is the row's integer weight.
    /// </summary>
    public class SpawnsRow
    {
        public string NAME { get; set; }
        public int RANDOM { get; set; }
    }

    /// <summary>
    /// An inclusive slot range [StartVal, EndVal] that GetRandomSpawn tests the drawn number
    /// against; a weight of 0 gives EndVal = StartVal - 1, an empty range.
    /// </summary>
    public class RandomSpawnWeight
    {
        public string Name { get; private set; }
        public int StartVal { get; private set; }
        public int EndVal { get; private set; }

        public RandomSpawnWeight(string name, int startVal, int endVal)
        {
            Name = name;
            StartVal = startVal;
            EndVal = endVal;
        }
    }
    
    /// <summary>
    /// Keys are lowercased GameObject names, and each point also appears in spawnPoints under the
    /// same key. A later object with the same lowercased name replaces an earlier one, in its
    /// category table and in spawnPoints.
    /// </summary>
    static Dictionary<string, GameObject> randomPoints = new Dictionary<string, GameObject>();
    static Dictionary<string, GameObject> spawnPoints = new Dictionary<string, GameObject>();
    static Dictionary<string, GameObject> targetPoints = new Dictionary<string, GameObject>();
    static Dictionary<string, GameObject> graffitiPoints = new Dictionary<string, GameObject>();
    static Dictionary<string, GameObject> preacherPoints = new Dictionary<string, GameObject>();
    static Dictionary<string, GameObject> storyItemPoints = new Dictionary<string, GameObject>();
    static Dictionary<string, GameObject> attractionPoints = new Dictionary<string, GameObject>();

    /// <summary>
    /// Maps a lowercased name to its weight; filled from SpawnsDB and extended with 0 for random
    /// points that have no row.
    /// </summary>
    static Dictionary<string, int> spawnWeights = new Dictionary<string, int>();
    
    /// <summary>
    /// Sum of the weights of all rows, including rows with no matching scene object; it is the
    /// exclusive upper bound of the draw in GetRandomSpawn.
    /// </summary>
    static int allWeightsSum = 0;
    
    /// <summary>
    /// One entry per SpawnsDB row in file order, with ranges laid end to end from 0, so the last
    /// EndVal equals allWeightsSum - 1.
    /// </summary>
    static RandomSpawnWeight[] randomWieghts = null;
    
    /// <summary>
    /// Tags checked against the walkmesh in Start. StoryItemSpawn is registered there but is not in
    /// this list, so its points are never checked.
    /// </summary>
    string[] tags = { "Spawn", "GraffitiSpawn", "PreacherSpawn", "RandomSpawn", "AttractionSpawn" };

    /// <summary>
    /// Random-point keys that count as shops; the shop queries compare them with the lowercased
    /// keys of randomPoints.
    /// </summary>
    public static List<string> shopSpawns = new List<string>()
    {
        "boutique",
        "hard_rick",
        "pizza",
        "liquor",
        "xxx",
        "jewelry",
        "adamski",
        "boutique",
        "drugstore",
        "diner",
        "donut",
        "pawnshop",
        "hifi",
        "laundry"
    };

    /// <summary>
    /// Matched by GameObject name, not by reference, in IsSpectatorSpawnCorrect.
    /// </summary>
    public List<GameObject> SpectatorsForbiddenSpawns;

    /// <summary>
    /// Scratch fields, reassigned on each call that uses them.
    /// </summary>
    static StringBuilder strBuilder;
    static List<GameObject> shopNearPosition;
    static List<GameObject> spawnsNearPosition;
    static List<SpawnsRow> loadedPoints;

    static int totalWeight = 0;
    static string spawnKey = string.Empty;

    /// <summary>
    /// Statics outlive the component, so everything is reset here. Without this, a reloaded scene
    /// would still hold GameObjects from the previous one, and totalWeight would keep its old sum.
    /// </summary>
    void Awake()
    {
        Instance = this;

        randomPoints = new Dictionary<string, GameObject>();
        spawnPoints = new Dictionary<string, GameObject>();
        targetPoints = new Dictionary<string, GameObject>();
        graffitiPoints = new Dictionary<string, GameObject>();
        preacherPoints = new Dictionary<string, GameObject>();
        storyItemPoints = new Dictionary<string, GameObject>();
        attractionPoints = new Dictionary<string, GameObject>();

        spawnWeights = new Dictionary<string, int>();

        randomWieghts = null;

        allWeightsSum = 0;

        totalWeight = 0;
        
        spawnKey = string.Empty;
        
        loadedPoints = null;
    }

    /// <summary>
    /// Names are looked up as given, so callers pass lowercase keys. "left" and "right" become
    /// "left_1" to "left_5" (or "right_1" to "right_5"), because the integer Random.Range excludes
    /// its upper bound; a draw of 3 turns "left" into "left_3". Unknown names log an error and
    /// return null.
    /// </summary>
    public static Transform GetSpawn(string name)
    {
        if (name == "left" || name == "right")
        {
            int rand = UnityEngine.Random.Range(1, 6);
            strBuilder = new StringBuilder(name);
            strBuilder.Append("_" + rand);
            name = strBuilder.ToString();
        }

        if (spawnPoints.ContainsKey(name))
        {
            return spawnPoints[name].transform;
        }

        Debug.LogError("[Spawn Points Pool] Spawn point not found: " + name);

        return null;
    }

    /// <summary>
    /// Looks only in storyItemPoints; a missing name logs an error and returns null rather than
    /// throwing.
    /// </summary>
    public static Transform GetItemSpawn(string name)
    {
        if (storyItemPoints.ContainsKey(name))
        {
            return storyItemPoints[name].transform;
        }

        Debug.LogError("[Spawn Points Pool] Spawn point not found: " + name);

        return null;
    }


    public static Transform GetAttractionSpawn(string name)
    {
        if (attractionPoints.ContainsKey(name))
        {
            return attractionPoints[name].transform;
        }

        Debug.LogError("[Spawn Points Pool] Attraction spawn point not found: " + name);

        return null;
    }

    /// <summary>
    /// Picks uniformly over the registered points of all categories; the table must hold at least
    /// one entry for ElementAt to succeed.
    /// </summary>
    public static Transform GetSpawn()
    {
        return spawnPoints.ElementAt(UnityEngine.Random.Range(0, spawnPoints.Count)).Value.transform;
    }

    /// <summary>
    /// Draws uniformly from the Spawn-tagged points until it gets one whose name is not forbidden.
    /// The loop ends only if at least one allowed point exists.
    /// </summary>
    public Transform GetSpectatorSpawn()
    {
        GameObject obj = targetPoints.ElementAt(UnityEngine.Random.Range(0, targetPoints.Count)).Value;
        while (!IsSpectatorSpawnCorrect(obj))
        {
            obj = targetPoints.ElementAt(UnityEngine.Random.Range(0, targetPoints.Count)).Value;
        }

        return obj.transform;
    }

    private bool IsSpectatorSpawnCorrect(GameObject obj)
    {
        for (int i = 0; i < SpectatorsForbiddenSpawns.Count; ++i)
        {
            if (obj.name == SpectatorsForbiddenSpawns[i].name)
            {
                return false;
            }
        }

        return true;
    }

    public static Transform GetGraffitiSpawn()
    {
        return graffitiPoints.ElementAt(UnityEngine.Random.Range(0, graffitiPoints.Count)).Value.transform;
    }

    public static Transform GetPreacherSpawn()
    {
        return preacherPoints.ElementAt(UnityEngine.Random.Range(0, preacherPoints.Count)).Value.transform;
    }

    /// <summary>
    /// Unlike GetSpawn(name), a missing key throws KeyNotFoundException here and in GetTargetSpawn
    /// instead of returning null.
    /// </summary>
    public static Transform GetPreacherSpawn(string name)
    {
        return preacherPoints[name].transform;
    }

    public static Transform GetTargetSpawn(string name)
    {
        return targetPoints[name].transform;
    }

    /// <summary>
    /// Collects shop points whose 2D distance lies in the inclusive band [minDistance, maxDistance]
    /// and picks one at random. If none qualify, it falls back to the nearest shop at any distance.
    /// For example, if the only shop is 200 units away and the maximum is the default 150, the band
    /// is empty and that shop is returned anyway. Null comes back only when no shop point exists.
    /// </summary>
    public static Transform GetRandomShopAroundPosition(Vector2 pos, float minDistance = 0.0f,
        float maxDistance = 150f)
    {
        shopNearPosition = new List<GameObject>();

        foreach (var point in randomPoints)
        {
            for (int i = 0; i < shopSpawns.Count; ++i)
            {
                if (shopSpawns[i] == point.Key)
                {
                    // Vector2.Distance uses the x and y of the transform position; z is dropped by
                    // the conversion.
                    float dist = Vector2.Distance(pos, point.Value.transform.position);

                    if (dist >= minDistance && dist <= maxDistance)
                    {
                        shopNearPosition.Add(point.Value);
                    }

                    // Stopping at the first matching name keeps a point from being added twice
                    // when the list repeats a name.
                    break;
                }
            }
        }

        if (shopNearPosition.Count > 0)
        {
            return Globals.RandomElement<GameObject>(shopNearPosition).transform;
        }

        return GetNearestShop(pos);
    }

    /// <summary>
    /// Scans linearly for the closest shop. The strict comparison keeps the first point found on a
    /// tie, and the result is null when randomPoints holds no shop key.
    /// </summary>
    public static Transform GetNearestShop(Vector2 pos)
    {
        Transform nearestTran = null;
        float minDist = float.PositiveInfinity;
        spawnsNearPosition = new List<GameObject>();

        foreach (var point in randomPoints)
        {
            for (int i = 0; i < shopSpawns.Count; ++i)
            {
                if (shopSpawns[i] == point.Key)
                {
                    float dist = Vector2.Distance(pos, point.Value.transform.position);

                    if (dist < minDist)
                    {
                        nearestTran = point.Value.transform;
                        minDist = dist;
                    }
                }
            }
        }

        return nearestTran;
    }


    /// <summary>
    /// Uses the same band-then-nearest scheme as the shop query, but over every random point, with
    /// a default 100-unit maximum.
    /// </summary>
    public static Transform GetRandomSpawnAroundPosition(Vector2 pos, float minDistance = 0.0f,
        float maxDistance = 100f)
    {
        spawnsNearPosition = new List<GameObject>();

        foreach (var point in randomPoints)
        {
            float dist = Vector2.Distance(pos, point.Value.transform.position);

            if (dist >= minDistance && dist <= maxDistance)
            {
                spawnsNearPosition.Add(point.Value);
            }
        }

        if (spawnsNearPosition.Count > 0)
        {
            return Globals.RandomElement<GameObject>(spawnsNearPosition).transform;
        }

        return GetNearestRandomSpawn(pos);
    }

    /// <summary>
    /// Returns the closest random point by 2D distance, or null when randomPoints is empty.
    /// </summary>
    public static Transform GetNearestRandomSpawn(Vector2 pos)
    {
        Transform nearestTran = null;
        float minDist = float.PositiveInfinity;
        spawnsNearPosition = new List<GameObject>();

        foreach (var point in randomPoints)
        {
            float dist = Vector2.Distance(pos, point.Value.transform.position);

            if (dist < minDist)
            {
                nearestTran = point.Value.transform;
                minDist = dist;
            }
        }

        return nearestTran;
    }

    /// <summary>
    /// Picks a key with probability proportional to its SpawnsDB weight, e.g. weights 3,2 give
    /// slots 0-2 and 3-4 with rand drawn from 0..4.
    /// </summary>
    public static Transform GetRandomSpawn()
    {
        // The integer overload excludes its upper bound, so rand runs from 0 to allWeightsSum - 1.
        // A zero-weight row has an empty range and is never chosen: weights 3, 0, 2 give the
        // ranges 0-2, 3-2 and 3-4.
        int rand = UnityEngine.Random.Range(0, allWeightsSum);
        // Reset on each call, so a draw that matches no range looks up the empty key and ends in
        // the error branch.
        spawnKey = string.Empty;

        for (int i = 0; i < randomWieghts.Length; ++i)
        {
            if (rand >= randomWieghts[i].StartVal && rand <= randomWieghts[i].EndVal)
            {
                spawnKey = randomWieghts[i].Name;
                break;
            }
        }

        // A SpawnsDB row with no matching scene object is drawn like any other; it has no point.
        if (randomPoints.ContainsKey(spawnKey))
        {
            return randomPoints[spawnKey].transform;
        }

        Debug.LogError("[Spawn Target Pool] Missing spawn point for: " + spawnKey);
        return null;
    }

    void Start()
    {
        var transforms = GetComponentsInChildren<Transform>();

        foreach (var tran in transforms)
        {
            var obj = tran.gameObject;

            // Only tags in the tags array are checked; a point off the walkmesh is still
            // registered, with only a warning.
            if (tags.Contains(obj.tag) && !Game.Instance.PC.walkmesh.PointIsValid(obj.transform.position))
            {
                Debug.LogWarning("[Spawn Points Pool] Invalid spawn point: " + obj.name);
            }

            // A GameObject carries a single tag, so each child lands in one category table plus
            // spawnPoints. Spawn-tagged points form targetPoints, the pool behind spectator spawns
            // and GetTargetSpawn.
            if (obj.tag == "Spawn")
            {
                targetPoints[obj.name.ToLower()] = obj;
                spawnPoints[obj.name.ToLower()] = obj;
            }

            if (obj.tag == "GraffitiSpawn")
            {
                graffitiPoints[obj.name.ToLower()] = obj;
                spawnPoints[obj.name.ToLower()] = obj;
            }

            if (obj.tag == "PreacherSpawn")
            {
                preacherPoints[obj.name.ToLower()] = obj;
                spawnPoints[obj.name.ToLower()] = obj;
            }

            if (obj.tag == "StoryItemSpawn")
            {
                storyItemPoints[obj.name.ToLower()] = obj;
                spawnPoints[obj.name.ToLower()] = obj;
            }

            if (obj.tag == "AttractionSpawn")
            {
                attractionPoints[obj.name.ToLower()] = obj;
                spawnPoints[obj.name.ToLower()] = obj;
            }

            if (obj.tag == "RandomSpawn")
            {
                randomPoints[obj.name.ToLower()] = obj;
                spawnPoints[obj.name.ToLower()] = obj;
            }
            
            // A missing SpawnsDB asset logs an error and returns from Start.
            var jsonData = Resources.Load("Beat Cop Data/SpawnsDB") as TextAsset;
            if (jsonData == null)
            {
                Debug.LogError("[Spawn Points Pool] Error loading SpawnsDB JSON data");
                return;
            }
            loadedPoints = JsonConvert.DeserializeObject<List<SpawnsRow>>(jsonData.text);

            // Builds contiguous ranges: the first row covers 0 to weight - 1, and each later row
            // starts one past the previous EndVal. For example, weights 4 and 1 give 0-3 and then
            // 4-4, with allWeightsSum 5.
            randomWieghts = new RandomSpawnWeight[loadedPoints.Count];
            int curr = 0;

            int rand;
            string name = string.Empty;
            allWeightsSum = 0;

            foreach (var row in loadedPoints)
            {
                name = row.NAME.ToLower();
                rand = row.RANDOM;

                spawnWeights[name] = row.RANDOM;
                allWeightsSum += row.RANDOM;

                if (curr == 0)
                {
                    randomWieghts[curr] = new RandomSpawnWeight(name, 0, rand - 1);
                }
                else
                {
                    int last = curr - 1;
                    randomWieghts[curr] = new RandomSpawnWeight(name, randomWieghts[last].EndVal + 1,
                        randomWieghts[last].EndVal + rand);
                }

                curr++;
            }

            // Random points missing from SpawnsDB get weight 0 and a warning. They never enter
            // randomWieghts, so GetRandomSpawn cannot return them, though the distance queries
            // still can.
            foreach (var point in randomPoints)
            {
                if (spawnWeights.ContainsKey(point.Key))
                {
                    totalWeight += spawnWeights[point.Key];
                }
                else
                {
                    spawnWeights[point.Key] = 0;
                    Debug.LogWarning("Random weight not defined for: " + point.Key);
                }
            }
        }
    }
}
