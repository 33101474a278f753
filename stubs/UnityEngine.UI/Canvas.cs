// Stand-in for the engine's UnityEngine.Canvas and UnityEngine.CanvasGroup (namespace UnityEngine,
// as in the engine): they keep their settings; nothing is drawn. Selectable.IsInteractable reads
// the groups' interactable and ignoreParentGroups.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }

        public bool interactable { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
