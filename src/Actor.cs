using UnityEngine;

/// <summary>
/// The body of a person in the street, and of the player's avatar: its walking speed, its
/// renderers, its highlight and the point its speech bubble hangs from.
/// </summary>
public class Actor : MonoBehaviour
{
    /// <summary>
    /// Walking speed in units per second; People sets it from the actor definition on every spawn.
    /// </summary>
    [HideInInspector]
    public float speed;

    /// <summary>
    /// Set while the person is seated inside an interior.
    /// </summary>
    [HideInInspector]
    public bool isInterior;

    /// <summary>
    /// The outline drawn around the person while highlighted, inactive otherwise. Without one,
    /// highlighting only keeps the list in Game.
    /// </summary>
    public GameObject outline;

    /// <summary>
    /// Shows or hides the person by switching every renderer on it and its children, the icons
    /// above its head included.
    /// </summary>
    public void EnableRenderers(bool enable)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = enable;
        }
    }

    /// <summary>
    /// Outlines the person and adds it once to Game.highlightedActors, from which the player
    /// clears every highlight at once.
    /// </summary>
    public void Highlight()
    {
        if (!Game.Instance.highlightedActors.Contains(this))
        {
            Game.Instance.highlightedActors.Add(this);
        }

        if (outline != null && !outline.activeSelf)
        {
            outline.SetActive(true);
        }
    }

    public void UnHighlight()
    {
        Game.Instance.highlightedActors.Remove(this);

        if (outline != null && outline.activeSelf)
        {
            outline.SetActive(false);
        }
    }

    /// <summary>
    /// The top centre of the sprite, as an offset from the person's position: speech bubbles and
    /// story markers hang there.
    /// </summary>
    public Vector3 GetBubbleAnchor()
    {
        Bounds bounds = GetComponent<SpriteRenderer>().bounds;
        Vector3 position = transform.position;
        return new Vector3(bounds.center.x - position.x, bounds.max.y - position.y, 0f);
    }
}
