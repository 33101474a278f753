using UnityEngine;

/// <summary>
/// One burning part of a building: it is set on fire with two callbacks, can be put out sooner,
/// and reports whether it still burns.
/// </summary>
public interface IFireObject
{
    /// <summary>
    /// Starts the fire. The first callback runs once when the part has heated up, the second when it
    /// has burnt out, with whether it was the last part.
    /// </summary>
    void StartFire(System.Action OnWindowHeatUpCallback, System.Action<bool> OnWindowBurntCallback);

    /// <summary>Shortens the time left to burn.</summary>
    void PutOutFire();

    bool IsBurning();

    GameObject GetObject();
}
