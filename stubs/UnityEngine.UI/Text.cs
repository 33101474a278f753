// Stand-in for the engine's UnityEngine.UI.Text (legacy UI text): keeps its string; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }
}
