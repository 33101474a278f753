// Stand-in for the engine's UnityEngine.Physics2D: ray, line, point and circle queries against the
// boxes and circles of active, enabled 2D colliders; each frame it sends the mouse messages
// (OnMouseEnter/Over/Exit/Down/Up/UpAsButton) and the trigger messages (OnTriggerEnter2D/Exit2D).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        // Nearest first; equally near: smaller z (nearer the camera) first, then the later created.
        static int Nearer(RaycastHit2D a, RaycastHit2D b)
        {
            int d = a.distance.CompareTo(b.distance);
            if (d != 0) return d;
            return Topmost(a.collider, b.collider);
        }

        static int Topmost(Collider2D a, Collider2D b)
        {
            int z = a.transform.position.z.CompareTo(b.transform.position.z);
            return z != 0 ? z : b.GetInstanceID().CompareTo(a.GetInstanceID());
        }

        /// <summary>The hits along the ray up to distance, nearest first. A zero direction or
        /// distance gives the colliders containing origin.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            float len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            if (len == 0f || distance <= 0f)
                return PointHits(origin, layerMask);
            Vector2 dir = new Vector2(direction.x / len, direction.y / len);
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Collider2D.Live())
            {
                if (!InMask(c, layerMask)) continue;
                float t = c.RayDistance(origin, dir, distance);
                if (t < 0f) continue;
                hits.Add(new RaycastHit2D { collider = c, distance = t, point = new Vector2(origin.x + dir.x * t, origin.y + dir.y * t) });
            }
            hits.Sort(Nearer);
            return hits.ToArray();
        }

        /// <summary>The hits along the segment from start to end, nearest first.</summary>
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
        {
            Vector2 d = new Vector2(end.x - start.x, end.y - start.y);
            return RaycastAll(start, d, (float)Math.Sqrt(d.x * d.x + d.y * d.y), layerMask);
        }

        static RaycastHit2D[] PointHits(Vector2 point, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in OverlapPointAll(point, layerMask))
                hits.Add(new RaycastHit2D { collider = c, point = point, distance = 0f });
            return hits.ToArray();
        }

        /// <summary>The colliders containing the point, topmost (nearest the camera) first.</summary>
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> found = Collider2D.Live().FindAll(c => InMask(c, layerMask) && c.ContainsPoint(point));
            found.Sort(Topmost);
            return found.ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] found = OverlapPointAll(point, layerMask);
            return found.Length > 0 ? found[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Collider2D.Live().FindAll(c => InMask(c, layerMask) && c.TouchesCircle(point, radius)).ToArray();
        }

        // Per-frame state: the collider under the mouse, the one pressed, the overlapping trigger pairs.
        static Collider2D hovered, pressed;
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>(new PairComparer());

        /// <summary>Called by the frame loop once per frame, before Update.</summary>
        internal static void FrameStep()
        {
            MouseStep();
            TriggerStep();
        }

        static void Send(Collider2D c, string message, object arg = null)
        {
            if (c != null)
                c.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        static void MouseStep()
        {
            Collider2D hit = null;
            Camera cam = Camera.main;
            if (cam != null)
                hit = OverlapPoint(cam.ScreenToWorldPoint(Input.mousePosition));
            // A pointer over a UI control hides the colliders below it (asked only when there is one,
            // as reading EventSystem.current makes an event system when there is none).
            if (hit != null && EventSystem.current.IsPointerOverGameObject())
                hit = null;

            if (Input.GetMouseButtonDown(0) && hit != null)
            {
                pressed = hit;
                Send(hit, "OnMouseDown");
            }
            if (Input.GetMouseButtonUp(0) && pressed != null)
            {
                Collider2D was = pressed;
                pressed = null;
                Send(was, "OnMouseUp");
                if (ReferenceEquals(was, hit))
                    Send(was, "OnMouseUpAsButton");
            }

            if (ReferenceEquals(hit, hovered))
            {
                Send(hit, "OnMouseOver");
                return;
            }
            Collider2D old = hovered;
            hovered = hit;
            Send(old, "OnMouseExit");
            Send(hit, "OnMouseEnter");
            Send(hit, "OnMouseOver");
        }

        static void TriggerStep()
        {
            List<Collider2D> live = Collider2D.Live();
            var now = new HashSet<(Collider2D, Collider2D)>(new PairComparer());
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if ((a.isTrigger || b.isTrigger) && !ReferenceEquals(a.gameObject, b.gameObject) && Collider2D.Overlap(a, b))
                        now.Add((a, b));
                }

            HashSet<(Collider2D, Collider2D)> before = touching;
            touching = now;
            foreach (var (a, b) in now)
                if (!before.Contains((a, b)))
                {
                    Send(a, "OnTriggerEnter2D", b);
                    Send(b, "OnTriggerEnter2D", a);
                }
            foreach (var (a, b) in before)
                if (!now.Contains((a, b)))
                {
                    Send(a, "OnTriggerExit2D", b);
                    Send(b, "OnTriggerExit2D", a);
                }
        }

        // Unordered pairs of colliders, compared by reference.
        sealed class PairComparer : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) p, (Collider2D, Collider2D) q) =>
                (ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2)) ||
                (ReferenceEquals(p.Item1, q.Item2) && ReferenceEquals(p.Item2, q.Item1));

            public int GetHashCode((Collider2D, Collider2D) p) =>
                RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
        }
    }
}
