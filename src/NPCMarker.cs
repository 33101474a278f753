/*
 * Pulses a pooled sprite marker's opacity, and keeps a shared static list of the transforms of
 * spawned markers flagged as story markers.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public class NPCMarker : MonoBehaviour
{
    public static List<Transform> storyMarkers = new List<Transform>();

    public bool storyMarker = false;
    private SpriteRenderer ren;
    private Color color;
    private float stime;

    // Use this for initialization
    void Start ()
	{
	    ren = GetComponent<SpriteRenderer>();
	    color = new Color(1f, 1f, 1f, 1f);
    }

    void OnEnable()
    {
        stime = Time.time;
    }

    void OnSpawned()
    {
        if(storyMarker)
            storyMarkers.Add(transform);
    }

    public void OnDespawned()
    {
        if(storyMarker)
            storyMarkers.Remove(transform);
        transform.SetParent(PoolManager.Pools["Markers"].transform);
    }

    void Update () {
	    // Alpha is (cos(6t)+1)/2, so it swings between 0 and 1 about once a second. It starts
	    // fully opaque because OnEnable resets stime.
	    color.a = (Mathf.Cos((Time.time - stime) * 6f) + 1f) / 2f;
	    ren.color = color;
    }
    
}
