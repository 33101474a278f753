using UnityEngine;

/// <summary>
/// Plain stand-in for the renderer effect that draws outlines around highlighted sprites (Game's
/// outline field). It draws nothing.
/// </summary>
public class OutlineEffect : MonoBehaviour
{
}
