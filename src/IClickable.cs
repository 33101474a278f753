using UnityEngine;

/// <summary>
/// Something in the street the player can click: the player walks to its destination and then
/// enters the state it names.
/// </summary>
public interface IClickable
{
    /// <summary>False while the object takes no clicks; the player skips it.</summary>
    bool IsClickable { get; }

    /// <summary>The point on the walkmesh the player walks to before acting on the object.</summary>
    Vector3 GetDestination(PolyNav2D walkmesh);

    /// <summary>The state the player enters on reaching the destination.</summary>
    PlayerState GetState();
}
