// Stand-in for the engine's UnityEngine.RaycastHit2D: one hit of a 2D ray or line cast.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
    }
}
