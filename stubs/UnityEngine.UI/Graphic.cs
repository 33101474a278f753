// Stand-in for the engine's UnityEngine.UI.Graphic and MaskableGraphic: keeps colour; nothing is
// drawn. CrossFadeColor sets the target colour at once.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        // A RectTransform is required when added; one is swapped in if the transform is still plain.
        public RectTransform rectTransform
        {
            get
            {
                var rt = transform as RectTransform;
                return rt != null ? rt : gameObject.AddComponent<RectTransform>();
            }
        }

        // useAlpha false keeps the current alpha.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha)
                targetColor.a = color.a;
            color = targetColor;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
