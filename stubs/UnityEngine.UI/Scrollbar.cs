// Stand-in for the engine's UnityEngine.UI.Scrollbar: value and size kept within 0..1; a value
// change raises onValueChanged. Nothing scrolls: size stays what is set (0.2 by default, as the
// engine's default handle size).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        public ScrollEvent onValueChanged = new ScrollEvent();

        float m_Value;
        float m_Size = 0.2f;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_Value)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
    }
}
