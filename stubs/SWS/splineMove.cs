// Stand-in for the Simple Waypoint System's splineMove: moves its object along the waypoints of
// pathContainer in straight segments at `speed` units per second, in its own Update (x and y; the
// object's z is kept). currentPoint is the index of the last waypoint reached. With loopType none
// the move ends at the last waypoint (isMoving turns false); loop starts over from the first
// waypoint, pingPong turns back. moveToPath walks from the current position to the first waypoint
// instead of jumping there. onStart starts the move in Start.
using UnityEngine;

namespace SWS
{
    public enum LoopType
    {
        none,
        loop,
        pingPong
    }

    public class splineMove : MonoBehaviour
    {
        public PathManager pathContainer;
        public bool onStart;
        public bool moveToPath;
        public float speed = 5f;
        public LoopType loopType = LoopType.none;
        public int currentPoint;

        bool moving;
        int target;
        int direction = 1;

        public bool isMoving { get { return moving; } }

        void Start()
        {
            if (onStart) StartMove();
        }

        public void StartMove()
        {
            moving = false;
            if (pathContainer == null || pathContainer.waypoints == null || pathContainer.waypoints.Length == 0) return;
            currentPoint = 0;
            direction = 1;
            target = 0;
            if (!moveToPath) Place(pathContainer.waypoints[0].position);
            moving = true;
        }

        public void Stop()
        {
            moving = false;
        }

        public void SetPath(PathManager newPath)
        {
            Stop();
            pathContainer = newPath;
            StartMove();
        }

        void Place(Vector3 point)
        {
            transform.position = new Vector3(point.x, point.y, transform.position.z);
        }

        void Update()
        {
            if (!moving) return;
            Transform[] points = pathContainer != null ? pathContainer.waypoints : null;
            if (points == null || points.Length == 0)
            {
                moving = false;
                return;
            }
            float step = speed * Time.deltaTime;
            // Bounded so that a path of coincident points cannot loop forever within one frame.
            for (int guard = 0; guard <= points.Length * 2 && step > 0f && moving; guard++)
            {
                Vector3 pos = transform.position;
                Vector3 goal = points[target].position;
                Vector2 here = new Vector2(pos.x, pos.y), there = new Vector2(goal.x, goal.y);
                float distance = Vector2.Distance(here, there);
                if (distance > step)
                {
                    Vector2 next = here + (there - here) * (step / distance);
                    transform.position = new Vector3(next.x, next.y, pos.z);
                    return;
                }
                Place(goal);
                step -= distance;
                currentPoint = target;
                Advance(points.Length);
            }
        }

        void Advance(int count)
        {
            int next = target + direction;
            if (next >= 0 && next < count)
            {
                target = next;
                return;
            }
            switch (loopType)
            {
                case LoopType.loop:
                    target = 0;
                    break;
                case LoopType.pingPong:
                    direction = -direction;
                    target = count > 1 ? target + direction : target;
                    break;
                default:
                    moving = false;
                    break;
            }
        }
    }
}
