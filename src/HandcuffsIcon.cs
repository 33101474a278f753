using UnityEngine;

/// <summary>
/// The handcuffs shown above an arrestable person's head: red while the person is on the run, green
/// while the player is near enough to arrest. It is the prefab "Gameplay/HandcuffsIcon", made a
/// child of the person.
/// </summary>
public class HandcuffsIcon : MonoBehaviour
{
    public enum HandcuffsType
    {
        Hidden,
        Red,
        Green
    }

    /// <summary>The red handcuffs, a child of the icon.</summary>
    public GameObject red;

    /// <summary>The green handcuffs, a child of the icon.</summary>
    public GameObject green;

    /// <summary>
    /// Shows the handcuffs of the given colour, or none.
    /// </summary>
    public void SetState(HandcuffsType type)
    {
        red.SetActive(type == HandcuffsType.Red);
        green.SetActive(type == HandcuffsType.Green);
    }
}
