// Stand-in for the Kino image-effects library: the game only imports the namespace; a plain effect component that draws nothing.
using UnityEngine;

namespace Kino
{
    public class AnalogGlitch : MonoBehaviour
    {
    }
}
