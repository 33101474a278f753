// Stand-in for the PolyNav 2D navigation library's agent: SetDestination moves this object's
// transform in a straight line toward the goal at maxSpeed units per second, in its own Update,
// until it is within stoppingDistance, and then calls back with true. Stop ends the move without a
// callback. A disabled agent does not move. The other tuning values are kept only.
using System;
using UnityEngine;

public class PolyNavAgent : MonoBehaviour
{
    public float maxSpeed = 3.5f;
    public float accelerationRate = 2f;
    public float decelerationRate = 2f;
    public float stoppingDistance = 0.1f;
    public float slowingDistance = 1f;
    public float lookAheadDistance = 1f;

    bool moving;
    Vector2 goal;
    Action<bool> reachedCallback;

    public bool hasPath { get { return moving; } }

    public bool SetDestination(Vector2 goal, Action<bool> callback = null)
    {
        this.goal = goal;
        reachedCallback = callback;
        moving = true;
        return true;
    }

    public void Stop()
    {
        moving = false;
        reachedCallback = null;
    }

    void Update()
    {
        if (!moving) return;
        Vector3 pos = transform.position;
        Vector2 here = new Vector2(pos.x, pos.y);
        float distance = Vector2.Distance(here, goal);
        if (distance > stoppingDistance)
        {
            float step = maxSpeed * Time.deltaTime;
            Vector2 next = step >= distance ? goal : here + (goal - here) * (step / distance);
            transform.position = new Vector3(next.x, next.y, pos.z);
            distance = Vector2.Distance(next, goal);
        }
        if (distance <= stoppingDistance)
        {
            Action<bool> callback = reachedCallback;
            moving = false;
            reachedCallback = null;
            callback?.Invoke(true);
        }
    }
}
