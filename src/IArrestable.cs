using UnityEngine;

/// <summary>
/// A person the player can arrest. The player finds it by its collider on the "People" layer,
/// detains it, and a policeman then leads it to the police car.
/// </summary>
public interface IArrestable
{
    /// <summary>The body that is highlighted, detained and taken away.</summary>
    GameObject arrestableObject { get; set; }

    bool CanBeArrested();

    /// <summary>Called while the player is about to pounce, so the person runs faster.</summary>
    void FleeFaster();

    void ArrestableDetained();

    void GoToPoliceCar(Car policeCar);

    /// <summary>Green when the player can arrest now, red otherwise, or hidden.</summary>
    void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state);
}
