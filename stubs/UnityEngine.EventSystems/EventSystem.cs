// Stand-in for the engine's UnityEngine.EventSystems.EventSystem: nothing is ray-cast; the host
// sets pointerOverUI while its pointer is on a UI control, and IsPointerOverGameObject reports it.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;

        // Set by the host: true while the pointer is over a UI control.
        public bool pointerOverUI;

        // The last enabled event system, or one made (and kept across scenes) when there is none.
        public static EventSystem current
        {
            get
            {
                if (s_current == null)
                {
                    var go = new GameObject("EventSystem");
                    Object.DontDestroyOnLoad(go);
                    s_current = go.AddComponent<EventSystem>();
                }
                return s_current;
            }
            set { s_current = value; }
        }

        void OnEnable() { s_current = this; }

        public bool IsPointerOverGameObject() { return pointerOverUI; }
    }
}
