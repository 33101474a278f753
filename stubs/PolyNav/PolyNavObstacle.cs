// Stand-in for the PolyNav 2D navigation library's obstacle: a plain marker component (agents here
// walk straight lines and do not avoid obstacles).
using UnityEngine;

public class PolyNavObstacle : MonoBehaviour
{
}

namespace PolyNav
{
    // Marks the PolyNav namespace so that `using PolyNav;` resolves; the library's types are global.
    public static class PolyNavNamespace
    {
    }
}
