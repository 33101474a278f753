// Stand-in for the ProCamera2D camera asset's extensions (forward focus, camera window, numeric boundaries, shake): plain components the game only switches on and off.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DForwardFocus : MonoBehaviour
    {
    }

    public class ProCamera2DCameraWindow : MonoBehaviour
    {
    }

    public class ProCamera2DNumericBoundaries : MonoBehaviour
    {
    }

    public class ProCamera2DShake : MonoBehaviour
    {
    }
}
