using UnityEngine;

/// <summary>
/// Keeps the street busy with passers-by. Each one comes from the left edge, the right edge or a
/// random spawn point (a shop door), walks to another of these and goes back to the People pool on
/// arrival. New ones come more often at busy hours of the day (TimeOfDay), up to maxPeople at once,
/// and each is handed to the story's crowd, which chats are held with.
/// </summary>
public class CrowdGenerator : MonoBehaviour
{
    /// <summary>The walk area; destinations off it are not walked to.</summary>
    public PolyNav2D walkmesh;

    /// <summary>The street's left edge, which panicking people run off to.</summary>
    public Transform left;

    /// <summary>The street's right edge.</summary>
    public Transform right;

    /// <summary>How many passers-by may walk at once.</summary>
    public int maxPeople = 20;

    /// <summary>Seconds between two new passers-by when the crowd frequency is 1.</summary>
    public float spawnInterval = 3f;

    /// <summary>
    /// Passers-by walking now. GeneratePasserby counts them in; they count themselves out when they
    /// reach their destination.
    /// </summary>
    [HideInInspector]
    public int peopleNow;

    private float spawnTimer;

    /// <summary>
    /// The timer runs faster when TimeOfDay gives a frequency above 1: at 1.1 around noon a new
    /// passer-by comes every 3 / 1.1 = 2.7 seconds, at 0.5 every 6 seconds.
    /// </summary>
    void Update()
    {
        if (GameSettings.DisableCrowd) return;

        spawnTimer += Time.deltaTime * TimeOfDay.GetCrowdSpawnFrequency();
        if (spawnTimer < spawnInterval) return;
        spawnTimer = 0f;

        if (peopleNow < maxPeople)
        {
            GenerateRandomPasserby();
        }
    }

    /// <summary>
    /// A random person walks between two different kinds of point: from one edge to the other edge
    /// or to a shop, or from a shop to an edge.
    /// </summary>
    void GenerateRandomPasserby()
    {
        GameObject person = Game.Instance.people.GetRandomPerson();

        int from = Random.Range(0, 3);
        int to = (from + Random.Range(1, 3)) % 3;

        PassingNPC passer = GeneratePasserby(person, GetPoint(from), GetPoint(to));
        passer.isSimplePasserby = true;
    }

    Transform GetPoint(int kind)
    {
        switch (kind)
        {
            case 0:
                return SpawnPointsPool.GetSpawn("left");
            case 1:
                return SpawnPointsPool.GetSpawn("right");
            default:
                return SpawnPointsPool.GetRandomSpawn();
        }
    }

    /// <summary>
    /// Sends a spawned person from spawn to despawn as a passer-by, counted in peopleNow and in the
    /// story's crowd until it arrives and goes back to the pool. The thieves' chasers come through
    /// here too, with their own position as spawn.
    /// </summary>
    public PassingNPC GeneratePasserby(GameObject person, Transform spawn, Transform despawn)
    {
        PassingNPC passer = person.GetComponent<PassingNPC>();
        passer.generator = this;
        passer.spawn = spawn;
        passer.despawn = despawn;

        person.transform.position = spawn.position;

        peopleNow++;
        StoryManager.AddToCrowd(person);

        passer.ChangeDestination(despawn.position);
        return passer;
    }
}
