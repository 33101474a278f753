// Stand-in for the PolyNav 2D navigation library's map: PointIsValid tests a point against the
// walk area's box (world-space center and size, set by the host); with no size set, every point is
// valid.
using UnityEngine;

public class PolyNav2D : MonoBehaviour
{
    public Vector2 center;
    public Vector2 size;

    public bool PointIsValid(Vector2 point)
    {
        if (size.x <= 0f || size.y <= 0f) return true;
        return Mathf.Abs(point.x - center.x) <= size.x * 0.5f && Mathf.Abs(point.y - center.y) <= size.y * 0.5f;
    }
}
