// Stand-in for the Simple Waypoint System's PathManager: a path given by its waypoint transforms.
using UnityEngine;

namespace SWS
{
    public class PathManager : MonoBehaviour
    {
        public Transform[] waypoints = new Transform[0];
    }
}
