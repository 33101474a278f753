/*
 * Turns nearby passersby into spectators of a story event and makes them chat. Init reads the
 * event's spawn point and aux values and starts two timers: AttractPeople every two seconds, and
 * InvokeChat on a random delay that re-arms itself. Each converted NPC gets an AttractedNPC
 * component that points back here, and it stays in spectators until it calls RemoveAttractedNPC.
 * Update polls the event's leave conditions and, once they hold, releases every spectator and
 * destroys this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Attraction : MonoBehaviour
{
    private float minDistanceToChat = 400f;
    private Story.Event storyEvent;

    private GameObject spawn;
    private float minDistance;
    private float maxDistance;
    private float attractChance;

    private float minAttractDuration;
    private float maxAttractDuration;

    private List<Collider2D> colliders;
    private List<AttractedNPC> spectators;

    private bool isReadyToDestroy;

    public void Init(Story.Event storyEvent)
    {
        this.storyEvent = storyEvent;

        if (this.storyEvent.spawns.Count == 0)
        {
            Debug.LogError("[Attraction] Require field 'spawn' is undefined");
        }
        if (this.storyEvent.aux.Count == 0)
        {
            Debug.LogError("[Attraction] Require field 'aux' is undefined");
        }
        if (this.storyEvent.conversations.Count == 0)
        {
            Debug.LogError("[Attraction] Require field 'conversations' is undefined");
        }

        spawn = SpawnPointsPool.GetAttractionSpawn(storyEvent.spawns[0]).gameObject;

        // aux is read by position: 0 is the inner radius, 1 the outer radius, 2 the attraction
        // chance in percent, and 3 and 4 are passed to each AttractedNPC.Init.
        minDistance = storyEvent.aux[0];
        maxDistance = storyEvent.aux[1];
        attractChance = storyEvent.aux[2];

        spectators = new List<AttractedNPC>();

        InvokeRepeating("AttractPeople", 0f, 2f);
        Invoke("InvokeChat", Random.Range(1f, 3f));
    }

    private void AttractPeople()
    {
        colliders = new List<Collider2D>(Physics2D.OverlapCircleAll(spawn.transform.position, maxDistance));

        foreach (Collider2D collider in colliders)
        {
            if (collider.transform.name != "Feet")
            {
                continue;
            }
            GameObject colliderGI = collider.transform.parent.gameObject;
            if (this.gameObject.name == colliderGI.name)
            {
                continue;
            }
            // Only NPCs in the ring between minDistance and maxDistance from the spawn are taken;
            // OverlapCircleAll already bounds the outer edge.
            if (Vector2.Distance(colliderGI.transform.position, spawn.transform.position) < minDistance)
            {
                continue;
            }
            PassingNPC passingNPC = colliderGI.GetComponent<PassingNPC>();
            if (passingNPC == null || !passingNPC.isSimplePasserby)
            {
                continue;
            }
            // attractChance is a percentage, so an aux value of 25 gives each eligible passerby a
            // 0.25 chance per scan.
            if (Random.value < attractChance * 0.01f)
            {
                passingNPC.agent.Stop();
                // Clearing isSimplePasserby keeps this NPC out of later scans here and in
                // AttractionDispatcher.
                passingNPC.isSimplePasserby = false;
                AttractedNPC attracted = colliderGI.AddComponent<AttractedNPC>();
                attracted.passingNPC = passingNPC;
                attracted.spawn = spawn;
                attracted.parent = this;
                attracted.Init(storyEvent.aux[3], storyEvent.aux[4]);
                spectators.Add(attracted);
            }
        }
    }

    private void UnattractPeople()
    {
        CancelInvoke("AttractPeople");
        CancelInvoke("InvokeChat");
        // Iterating from the end keeps the indexes valid even if ForceGoAway removes the NPC
        // through RemoveAttractedNPC.
        for (int i = spectators.Count - 1; i >= 0; --i)
        {
            spectators[i].ForceGoAway();
        }
        spectators.Clear();
    }

    public void RemoveAttractedNPC(AttractedNPC npc)
    {
        spectators.Remove(npc);
    }

    private void InvokeChat()
    {
        int spectatorsCount = spectators.Count;
        int conversationsCount = storyEvent.conversations.Count;
        if (spectatorsCount > 0)
        {
            GameObject someSpectator = spectators[Random.Range(0, spectatorsCount)].gameObject;
            // A chat starts only when the chosen spectator is within 400 units of the player;
            // otherwise this round is skipped, but the timer still re-arms.
            if (Game.Instance.PC.GetDistanceToPC(someSpectator.transform.position) < minDistanceToChat)
            {
                Game.Instance.conversations.Chat(someSpectator,
                    storyEvent.conversations[Random.Range(0, conversationsCount)]);
            }
        }
        Invoke("InvokeChat", Random.Range(5f, 10f));
    }

    private void Update()
    {
        // Destroy takes effect at the end of the frame, so this flag stops the teardown from
        // running twice.
        if (isReadyToDestroy)
        {
            return;
        }
        if (Globals.CheckConditions(storyEvent.conditionsLeave))
        {
            isReadyToDestroy = true;
            UnattractPeople();
            Destroy(gameObject);
        }
    }
}
