// Stand-in for the engine's Input: the keys, mouse buttons and mouse position that the host sets for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        // Host: the key is down and held for the coming frame, and released in the one after.
        public static void PressKey(KeyCode key)
        {
            down.Add(key);
            held.Add(key);
        }

        // Host: a click of a mouse button (0 left, 1 right, 2 middle) at the current mouse position.
        public static void PressMouseButton(int button) { PressKey(KeyCode.Mouse0 + button); }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool anyKeyDown { get { return down.Count > 0; } }
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }

        // Called at the end of each frame: what was pressed is released in the next frame.
        internal static void EndFrame()
        {
            up.Clear();
            foreach (KeyCode k in down) { held.Remove(k); up.Add(k); }
            down.Clear();
            axes.Clear();
        }
    }
}
