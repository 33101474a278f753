/*
 * Drives a pooled crowd passerby toward a destination and despawns it into the People pool on
 * arrival, lowering its generator's head count. The pool callbacks reset its position, and on
 * despawn they also clear its flags and agent, so a reused person starts fresh.
 */
using DG.Tweening;
using UnityEngine;
using PathologicalGames;

[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(AutoAnimate))]
public class PassingNPC : MonoBehaviour
{
    #region Variables

    [HideInInspector]
    public CrowdGenerator generator;

    [HideInInspector]
    public PolyNavAgent agent;

    public Transform spawn;

    public Transform despawn;

    public bool isSimplePasserby = false;

    public bool isPanicked = false;

    public Actor actor;
    #endregion

    private void Awake()
    {
        agent = GetComponent<PolyNavAgent>();
    }

    /// <summary>
    /// Sets a new destination to this actor
    /// </summary>
    /// <param name="destination"></param>
    public void ChangeDestination(Vector3 destination, float speedMultiplier = 1.5f, bool dontDespawn = false)
    {
        // An invalid destination is ignored and the agent is left as it was.
        if (Game.Instance.crowdGenerator.walkmesh.PointIsValid(destination))
        {
            agent.enabled = true;
            
            // Without the callback the person stays in the scene after arriving.
            if (dontDespawn)
            {
                agent.SetDestination(destination);
            }
            else
            {
                agent.SetDestination(destination, DestinationCallback);
            }
            // Speed is drawn between actor.speed and actor.speed times the multiplier, e.g. 2 and
            // 1.5 give 2 to 3.
            agent.maxSpeed = UnityEngine.Random.Range(actor.speed, actor.speed * speedMultiplier);
        }
    }

    /// <summary>
    /// The reached flag is ignored, so the count drops and the person despawns on any outcome.
    /// </summary>
    public void DestinationCallback(bool reached)
    {
        generator.peopleNow--;
        StoryManager.RemoveFromCrowd(gameObject);
        PoolManager.Pools["People"].Despawn(transform);
    }

    #region Pool callbacks

    void OnSpawned()
    {
        transform.localPosition = Vector3.zero;
        actor = GetComponent<Actor>();
    }

    /// <summary>
    /// Flags are cleared so that a respawned person is neither a simple passerby nor panicked.
    /// </summary>
    void OnDespawned()
    {
        transform.localPosition = Vector3.zero;
        agent.enabled = false;
        isSimplePasserby = false;
        isPanicked = false;
    }
    #endregion
}
