// Stand-in for the engine's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle): calls are accepted and draw nothing.
namespace UnityEngine
{
    public class GUIStyle
    {
        public string name { get; set; } = "";
    }

    public class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void Label(string text) { }
    }
}
