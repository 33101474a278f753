// Stand-in for the engine's UnityEngine.UI.Toggle: setting isOn to a new value raises
// onValueChanged; a click flips it when the toggle is active and enabled and
// IsInteractable(). The host presses it with OnPointerClick(null).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        bool m_IsOn;

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (notify)
                onValueChanged.Invoke(m_IsOn);
        }

        void Flip()
        {
            if (!IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }

        // Only the left button clicks; a null event counts as a left click.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
                return;
            Flip();
        }
    }
}
