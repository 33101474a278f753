/*
 * Once a second from enable, scans a 50-unit circle around this object and, with a 20% chance per
 * candidate, stops each simple passerby found by its "Feet" collider and sends its SpectatorNPC to
 * a random point near here. The SpectatorNPC component must already be on the passerby's parent
 * object, because none is added here.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttractionDispatcher : MonoBehaviour
{
    private List<Collider2D> colliders;
    private float attractChance = 0.2f;
    private void OnEnable()
    {
        InvokeRepeating("DispatchAttraction", 0f, 1f);
    }

    private void DispatchAttraction()
    {
        colliders = new List<Collider2D>(Physics2D.OverlapCircleAll(transform.position, 50f));
        foreach (Collider2D collider in colliders)
        {
            if (collider.transform.name != "Feet")
            {
                continue;
            }
            if (gameObject.name == collider.transform.parent.gameObject.name)
            {
                continue;
            }
            PassingNPC passingNPC = collider.transform.parent.GetComponent<PassingNPC>();
            if (passingNPC == null || !passingNPC.isSimplePasserby)
            {
                continue;
            }
            if (Random.value < attractChance)
            {
                SpectatorNPC spectator = collider.transform.parent.GetComponent<SpectatorNPC>();
                passingNPC.agent.Stop();
                // Clearing the flag keeps the NPC from being picked again on later ticks.
                passingNPC.isSimplePasserby = false;
                spectator.agent.Stop();
                spectator.Init(Game.DrawRandomVectorNearToPosition(transform.position, 1f, 1f, 0f, 0f));
            }
        }
    }
}
