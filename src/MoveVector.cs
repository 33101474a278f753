using UnityEngine;

/// <summary>
/// Horizontal facing of a walker, as read from its move vector.
/// </summary>
public enum MoveDirection
{
    Left,
    Right
}

/// <summary>
/// Measures how its object moved over the last frame, in units per second, whatever moved it (the
/// navigation agent, a tween or a script). The walk animations are chosen from it.
/// </summary>
public class MoveVector : MonoBehaviour
{
    /// <summary>
    /// The velocity over the last frame. It is zero while standing and while time is stopped.
    /// </summary>
    [HideInInspector]
    public Vector3 moveVector;

    private Vector3 lastPosition;

    public Vector3 GetMoveVector
    {
        get { return moveVector; }
    }

    public float GetSpeed
    {
        get { return moveVector.magnitude; }
    }

    void OnEnable()
    {
        lastPosition = transform.position;
        moveVector = Vector3.zero;
    }

    /// <summary>
    /// Runs after every Update, so the moves of this frame are all counted.
    /// </summary>
    void LateUpdate()
    {
        Vector3 position = transform.position;
        moveVector = Time.deltaTime > 0f ? (position - lastPosition) / Time.deltaTime : Vector3.zero;
        lastPosition = position;
    }
}
