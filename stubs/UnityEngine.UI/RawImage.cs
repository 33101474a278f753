// Stand-in for the engine's UnityEngine.UI.RawImage: keeps its texture; nothing is drawn.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
