// Stand-in for the engine's UnityEngine.UI.LayoutRebuilder: there is no layout, so rebuilds do nothing.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
