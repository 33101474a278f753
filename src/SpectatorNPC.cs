using System;
using PathologicalGames;
using SWS;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(PolyNavAgent), typeof(AutoAnimate))]
public class SpectatorNPC : MonoBehaviour
{
    [HideInInspector]
    public CrowdGenerator generator;
    [HideInInspector]
    public PolyNavAgent agent;

    [HideInInspector]
    public Transform spawn;
    [HideInInspector]
    public Transform despawn;
    [HideInInspector]
    public Transform destination;

    public float minAwaiting = 5f;
    public float maxAwaiting = 10f;

    void Awake()
    {
        agent = GetComponent<PolyNavAgent>();
    }

    public void Init()
    {
        generator = Game.Instance.crowdGenerator;
        agent.enabled = true;

        var actor = GetComponent<Actor>();

        // Decide how fast agent goes
        agent.maxSpeed = Random.Range(actor.speed, actor.speed * 1.5f);

        //Go to middle of the walkmesh
        GoToMiddleDestination();
    }

    /// <summary>
    /// Like Init, but walks to a given point first. It then waits and leaves in the same way.
    /// </summary>
    public void Init(Vector2 destinationPoint)
    {
        generator = Game.Instance.crowdGenerator;
        agent.enabled = true;

        var actor = GetComponent<Actor>();

        // Decide how fast agent goes
        agent.maxSpeed = Random.Range(actor.speed, actor.speed * 1.5f);

        if(!agent.SetDestination(destinationPoint, MiddleDestinationCallback)) {
            Debug.LogWarning("[SpectatorNPC] Destination is invalid: " + destinationPoint);
        }
    }

    #region Old Method for DESTINATION POINTS
    void GoToMiddleDestination()
    {
        var spawnPoint = SpawnPointsPool.Instance.GetSpectatorSpawn();
        var spawnVec = (Vector2)spawnPoint.position;
        var destinationPoint = Game.DrawRandomVectorNearToPosition(spawnVec, 1f, 1f, 0f, 0f);
        agent.SetDestination(destinationPoint, MiddleDestinationCallback);
    }

    /// <summary>
    /// An unreachable point makes it pick a new one and try again. Only on arrival does it wait
    /// minAwaiting to maxAwaiting seconds.
    /// </summary>
    void MiddleDestinationCallback(bool reached)
    {
        if(!reached) {
            GoToMiddleDestination();
            return;
        }

        Invoke("GoToFinalDestination", Random.Range(minAwaiting, maxAwaiting));
    }
    #endregion

    void GoToFinalDestination()
    {
        destination = SpawnPointsPool.GetRandomSpawn();
        spawn = transform;
        despawn = destination;

        if(!agent.SetDestination(destination.position, DestinationCallback)) {
            Debug.LogWarning("[SpectatorNPC] Destination is invalid: " + destination.position);
        }
    }

    /// <summary>
    /// It retries random exits until one is reached. Only then is the crowd count lowered, and only
    /// once for each trip.
    /// </summary>
    void DestinationCallback(bool reached)
    {
        if(!reached) {
            GoToFinalDestination();
            return;
        }

        generator.peopleNow -= 1;
        StoryManager.RemoveFromCrowd(gameObject);
        PoolManager.Pools["People"].Despawn(transform);
    }

    void OnSpawned()
    {
        transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// The agent and script are disabled so a pooled instance does not move until Init runs again.
    /// </summary>
    void OnDespawned()
    {
        transform.localPosition = Vector3.zero;
        agent.enabled = false;
        enabled = false;
    }

    void Update() {
    }
}
