using UnityEngine;

/// <summary>
/// Marks a random spawn point that lies at an interior's door. InteriorsManager adds it, with a
/// small trigger collider named after the interior, to the spawn point of each interior.
/// </summary>
public class InteriorSpawnPoint : MonoBehaviour
{
    /// <summary>The interior whose door this point is.</summary>
    public InteriorNPC interior;
}
