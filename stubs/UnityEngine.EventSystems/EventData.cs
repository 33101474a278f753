// Stand-in for the engine's UnityEngine.EventSystems BaseEventData and PointerEventData: the
// argument of the pointer handlers (the host may pass null).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }

        public InputButton button;
    }
}
