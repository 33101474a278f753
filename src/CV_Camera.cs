using UnityEngine;

/// <summary>
/// Plain stand-in for the renderer effect that paints the colliders over the main camera's image
/// (Game.ShowColliders switches it on and off). It draws nothing.
/// </summary>
public class CV_Camera : MonoBehaviour
{
}
