// Stand-in for the engine's UnityEngine.Events.UnityEvent and UnityEvent<T0>: runtime listeners
// called in the order added; Invoke calls the listeners present when it starts, so a listener
// added or removed during Invoke takes effect from the next Invoke. RemoveListener removes
// every registration of that method on that target. A listener that throws is logged, as the engine
// does, and the others still run.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.RemoveAll(c => c.Equals(call)); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (var call in listeners.ToArray())
                try { call(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.RemoveAll(c => c.Equals(call)); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray())
                try { call(arg0); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
