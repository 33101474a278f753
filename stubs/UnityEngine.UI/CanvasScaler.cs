// Stand-in for the engine's UnityEngine.UI.CanvasScaler and GraphicRaycaster: they keep their
// settings; nothing is scaled or ray-cast.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
