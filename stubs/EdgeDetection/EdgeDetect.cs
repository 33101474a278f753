// Stand-in for the EdgeDetection image-effect library: the game only imports the namespace; a plain effect component that draws nothing.
using UnityEngine;

namespace EdgeDetection
{
    public class EdgeDetect : MonoBehaviour
    {
    }
}
