// Stand-in for the engine's 2D colliders (UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D):
// axis-aligned boxes and circles placed by the transform's position and lossyScale (rotation is
// ignored), used by Physics2D's queries, mouse messages and triggers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        static readonly List<Collider2D> enabledColliders = new List<Collider2D>();

        public bool isTrigger;
        public Vector2 offset;

        void OnEnable()
        {
            if (!enabledColliders.Exists(c => ReferenceEquals(c, this)))
                enabledColliders.Add(this);
        }

        void OnDisable() => enabledColliders.RemoveAll(c => ReferenceEquals(c, this));

        /// <summary>The colliders of active objects that are enabled and not destroyed.</summary>
        internal static List<Collider2D> Live()
        {
            enabledColliders.RemoveAll(c => c == null);
            return enabledColliders.FindAll(c => c.isActiveAndEnabled);
        }

        internal Vector2 WorldCenter
        {
            get
            {
                // Rotation is ignored: the shape stays axis-aligned and the offset is only scaled,
                // while Unity rotates both the shape and its offset with the transform.
                Vector3 p = transform.position, s = transform.lossyScale;
                return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
            }
        }

        internal abstract Vector2 WorldSize { get; }

        public Bounds bounds
        {
            get
            {
                Vector2 c = WorldCenter, s = WorldSize;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(s.x, s.y, 0f));
            }
        }

        internal abstract bool ContainsPoint(Vector2 p);

        /// <summary>Whether the circle touches this shape (edges included).</summary>
        internal abstract bool TouchesCircle(Vector2 center, float radius);

        /// <summary>Distance along a unit direction from origin to the first point of this shape
        /// within maxDistance (0 when origin is inside), or -1 when missed.</summary>
        internal abstract float RayDistance(Vector2 origin, Vector2 dir, float maxDistance);

        /// <summary>Whether the two shapes overlap (boxes: areas; with a circle: edges included).</summary>
        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (b is CircleCollider2D cb)
                return a.TouchesCircle(cb.WorldCenter, cb.WorldRadius);
            if (a is CircleCollider2D ca)
                return b.TouchesCircle(ca.WorldCenter, ca.WorldRadius);
            Vector2 c1 = a.WorldCenter, s1 = a.WorldSize, c2 = b.WorldCenter, s2 = b.WorldSize;
            return Math.Abs(c1.x - c2.x) * 2f < s1.x + s2.x && Math.Abs(c1.y - c2.y) * 2f < s1.y + s2.y;
        }
    }

    /// <summary>
    /// Unity's BoxCollider2D also has edgeRadius and autoTiling; neither exists here, so the box
    /// always has sharp corners.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 WorldSize
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y));
            }
        }

        internal override bool ContainsPoint(Vector2 p)
        {
            Vector2 c = WorldCenter, s = WorldSize;
            return Math.Abs(p.x - c.x) * 2f <= s.x && Math.Abs(p.y - c.y) * 2f <= s.y;
        }

        internal override bool TouchesCircle(Vector2 center, float radius)
        {
            Vector2 c = WorldCenter, s = WorldSize;
            float nx = Math.Clamp(center.x, c.x - s.x / 2f, c.x + s.x / 2f);
            float ny = Math.Clamp(center.y, c.y - s.y / 2f, c.y + s.y / 2f);
            float dx = center.x - nx, dy = center.y - ny;
            return dx * dx + dy * dy <= radius * radius;
        }

        internal override float RayDistance(Vector2 origin, Vector2 dir, float maxDistance)
        {
            Vector2 c = WorldCenter, s = WorldSize;
            float tMin = 0f, tMax = maxDistance;
            if (!Slab(origin.x, dir.x, c.x - s.x / 2f, c.x + s.x / 2f, ref tMin, ref tMax)) return -1f;
            if (!Slab(origin.y, dir.y, c.y - s.y / 2f, c.y + s.y / 2f, ref tMin, ref tMax)) return -1f;
            return tMin;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float tMin, ref float tMax)
        {
            if (d == 0f) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal override Vector2 WorldSize => new Vector2(2f * WorldRadius, 2f * WorldRadius);

        internal override bool ContainsPoint(Vector2 p) => TouchesCircle(p, 0f);

        internal override bool TouchesCircle(Vector2 center, float r)
        {
            Vector2 c = WorldCenter;
            float dx = center.x - c.x, dy = center.y - c.y, sum = WorldRadius + r;
            return dx * dx + dy * dy <= sum * sum;
        }

        internal override float RayDistance(Vector2 origin, Vector2 dir, float maxDistance)
        {
            Vector2 c = WorldCenter;
            float r = WorldRadius;
            float ox = origin.x - c.x, oy = origin.y - c.y;
            float cc = ox * ox + oy * oy - r * r;
            if (cc <= 0f) return 0f;
            float b = ox * dir.x + oy * dir.y;
            float disc = b * b - cc;
            if (b > 0f || disc < 0f) return -1f;
            float t = -b - (float)Math.Sqrt(disc);
            return t <= maxDistance ? t : -1f;
        }
    }
}
