// Stand-in for the engine's Component, Behaviour and MonoBehaviour: a component belongs to one GameObject;
// a Behaviour can be enabled; a MonoBehaviour runs coroutines and Invoke timers in the frame loop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject attachedObject;
        internal bool awoken, started;

        public GameObject gameObject { get { return attachedObject; } }

        public Transform transform { get { return attachedObject?.transformComponent; } }

        public override string name
        {
            get { return attachedObject != null ? attachedObject.name : base.name; }
            set { if (attachedObject != null) attachedObject.name = value; else base.name = value; }
        }

        public string tag { get { return attachedObject.tag; } set { attachedObject.tag = value; } }

        public T GetComponent<T>() { return attachedObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return attachedObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return attachedObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return attachedObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return attachedObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return attachedObject.GetComponentsInChildren<T>(includeInactive); }

        // Whether the frame loop may run this component's Update-like messages.
        internal virtual bool IsRunning { get { return !isDestroyed && attachedObject.activeInHierarchy; } }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && !isDestroyed && attachedObject.activeInHierarchy)
                    Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && !isDestroyed && attachedObject.activeInHierarchy; } }

        internal override bool IsRunning { get { return isEnabled && base.IsRunning; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<InvokeTimer> invokes = new List<InvokeTimer>();

        /// <summary>
        /// The object's active state is not checked here; Unity refuses to start a coroutine on an
        /// inactive object and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step(CoroutinePhase.Start);
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = (IEnumerator)Engine.Invoke(this, methodName, value, out bool found);
            if (!found) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started"); return null; }
            Coroutine c = StartCoroutine(routine);
            c.methodName = methodName;
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.ToList())
                if (c.methodName == methodName) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList()) c.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new InvokeTimer { methodName = methodName, due = Time.time + time, rate = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new InvokeTimer { methodName = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke() { invokes.Clear(); }

        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.methodName == methodName); }

        public static void print(object message) { Debug.Log(message); }

        internal void RunInvokes()
        {
            foreach (InvokeTimer timer in invokes.ToList())
            {
                if (isDestroyed) return;
                if (!invokes.Contains(timer) || Time.time < timer.due) continue;
                if (timer.rate > 0f) timer.due += timer.rate; else invokes.Remove(timer);
                Engine.Call(this, timer.methodName);
            }
        }
    }

    internal class InvokeTimer
    {
        public string methodName;
        public float due, rate;
    }
}
