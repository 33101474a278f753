// Stand-in for the engine's player loop: keeps every live object, runs the messages (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy) found by name whatever their access, coroutines, Invoke timers
// (which fire on disabled components and inactive objects too),
// destroys at the end of the frame, copies objects for Instantiate. The host and the tests drive it with Step().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object target, float at)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static List<GameObject> AllObjects() { return objects.Where(o => !o.isDestroyed).ToList(); }

        // One frame: time, 2D physics and mouse, Start, Update, coroutines, Invoke, LateUpdate, end of frame.
        public static void Step()
        {
            Time.Advance(FrameTime);
            Physics2D.FrameStep();
            // Start is called by reflection and its return value is dropped, so a Start declared
            // as IEnumerator never runs its body here; Unity runs such a Start as a coroutine.
            foreach (Component c in Running()) if (!c.started) { c.started = true; Call(c, "Start"); }
            Run("Update");
            foreach (MonoBehaviour mb in MonoBehaviours()) foreach (Coroutine co in mb.coroutines.ToList()) co.Step(CoroutinePhase.Frame);
            foreach (MonoBehaviour mb in AllObjects().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList()) mb.RunInvokes();
            Run("LateUpdate");
            foreach (MonoBehaviour mb in MonoBehaviours()) foreach (Coroutine co in mb.coroutines.ToList()) co.Step(CoroutinePhase.EndOfFrame);
            foreach (var entry in destroyQueue.Where(e => e.at <= Time.time).ToList())
            {
                destroyQueue.Remove(entry);
                DestroyNow(entry.target);
            }
            SceneManager.LoadPending();
            Input.EndFrame();
        }

        // Runs frames until the given stepped seconds have passed.
        public static void Run(float seconds)
        {
            for (int i = 0, n = Mathf.CeilToInt(seconds / FrameTime); i < n; i++) Step();
        }

        // Forgets every object and resets time, the random draws, input and scene state (tests start from nothing).
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.isDestroyed = true;
                foreach (Component c in go.components) c.isDestroyed = true;
            }
            objects.Clear();
            destroyQueue.Clear();
            Time.Reset();
            Random.InitState(0);
            Input.EndFrame();
            SceneManager.Reset();
            Application.Reset();
            Screen.Reset();
        }

        static IEnumerable<Component> Running()
        {
            return AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.components.ToList()).Where(c => c.IsRunning && c.awoken).ToList();
        }

        static IEnumerable<MonoBehaviour> MonoBehaviours()
        {
            return AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        static void Run(string message)
        {
            foreach (Component c in Running())
                if (c.started && c.IsRunning) Call(c, message);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            methodCache[(type, name)] = found;
            return found;
        }

        // Calls a message by name; exceptions are logged as the engine does, and the frame goes on.
        internal static object Invoke(Component target, string name, object arg, out bool found)
        {
            MethodInfo method = FindMethod(target.GetType(), name);
            found = method != null;
            if (method == null) return null;
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static bool Call(Component target, string name)
        {
            Invoke(target, name, null, out bool found);
            return found;
        }

        internal static bool SendMessage(GameObject go, string name, object arg)
        {
            bool received = false;
            foreach (Component c in go.components.ToList())
            {
                if (c.isDestroyed) continue;
                Invoke(c, name, arg, out bool found);
                received |= found;
            }
            return received;
        }

        internal static void ComponentAdded(Component c)
        {
            if (!c.attachedObject.activeInHierarchy) return;
            Awake(c);
        }

        static void Awake(Component c)
        {
            if (c.awoken || c.isDestroyed) return;
            c.awoken = true;
            Call(c, "Awake");
            if (!c.isDestroyed && c.attachedObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Call(c, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (GameObject o in go.transform.SelfAndDescendants().ToList())
            {
                if (active != o.activeInHierarchy) continue;
                foreach (Component c in o.components.ToList())
                {
                    if (active)
                    {
                        if (!c.awoken) Awake(c);
                        else if (!(c is Behaviour b) || b.enabled) Call(c, "OnEnable");
                    }
                    else
                    {
                        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                        if (c.awoken && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable");
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToList()) DestroyComponent(c, active);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.isDestroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.attachedObject.activeInHierarchy);
                c.attachedObject.components.Remove(c);
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.isDestroyed) return;
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (active && c.awoken && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable");
            if (c.awoken) Call(c, "OnDestroy");
            c.isDestroyed = true;
        }

        // Instantiate: copies the object (a GameObject with its children and components, or a component's object)
        // with the components' field values; references inside the copied hierarchy point to the copies.
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return (Object)CloneValue(original, new Dictionary<object, object>());
            var map = new Dictionary<object, object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy)
                foreach (GameObject o in copy.transform.SelfAndDescendants().ToList())
                    if (o.activeInHierarchy) foreach (Component c in o.components.ToList()) Awake(c);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.attachedObject = copy;
                if (c is Behaviour b) ((Behaviour)clone).isEnabled = b.enabled;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            if (source.activeSelf || source.isAsset) copy.SetActiveQuietly();
            return copy;
        }

        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        // The engine copies a component's serialized fields only: public ones (or marked SerializeField) of
        // serializable types; the rest keep the values the new instance starts with. The stand-ins' own
        // components keep all their state.
        static bool IsSerialized(FieldInfo f)
        {
            // Readonly fields are not skipped, so a public or SerializeField readonly field is
            // copied; Unity does not serialize readonly fields.
            if (f.IsNotSerialized) return false;
            if (f.DeclaringType.Assembly == typeof(Engine).Assembly) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t)
        {
            // Arrays and lists may nest here, so a jagged array or a list of lists counts as
            // serializable; Unity serializes neither.
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Engine).Assembly
                || t.Attributes.HasFlag(TypeAttributes.Serializable) && t.Assembly != typeof(object).Assembly;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        static object CloneValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null in the copy; Unity gives a null serialized field of a
            // serializable class a new default instance.
            if (value == null || value is string || value.GetType().IsPrimitive) return value;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Delegate listener) return Rebind(listener, map);
            if (value is Object) return value;
            Type type = value.GetType();
            if (type.IsValueType) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value) copy.Add(CloneValue(item, map));
                return copy;
            }
            if (IsSerializable(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(type, true);
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        // A listener wired to the copied hierarchy (as the editor's persistent listeners are) calls the copy:
        // its target, or the captured objects of a lambda, are mapped to their copies.
        static Delegate Rebind(Delegate listener, Dictionary<object, object> map)
        {
            Delegate[] calls = listener.GetInvocationList();
            if (calls.Length > 1) return Delegate.Combine(calls.Select(c => Rebind(c, map)).ToArray());
            object target = listener.Target;
            if (target == null) return listener;
            if (!map.TryGetValue(target, out object copy))
            {
                if (!target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) return listener;
                FieldInfo[] fields = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (!fields.Any(f => f.GetValue(target) is object v && map.ContainsKey(v))) return listener;
                copy = Activator.CreateInstance(target.GetType(), true);
                foreach (FieldInfo f in fields)
                {
                    object v = f.GetValue(target);
                    f.SetValue(copy, v != null && map.TryGetValue(v, out object m) ? m : v);
                }
            }
            return Delegate.CreateDelegate(listener.GetType(), copy, listener.Method);
        }
    }
}
