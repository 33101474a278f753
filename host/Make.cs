// Scene objects made in code: blank art, names a player can click, built inactive so that nothing
// wakes before it is wired.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static class Make
{
    // A root object, inactive until Activate.
    public static GameObject Root(string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    // An object under parent (a UI object when ui).
    public static GameObject Child(string name, Transform parent, bool active = true, bool ui = true)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Child<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Child(name, parent, active).AddComponent<T>();
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var t = Child<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    public static Text LegacyText(string name, Transform parent)
    {
        return Child<Text>(name, parent);
    }

    // A button with a text label, calling onClick when pressed.
    public static Button Button(string name, Transform parent, string label, UnityAction onClick)
    {
        var b = Child<Button>(name, parent);
        if (label != null) Text("Label", b.transform, label);
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    // Wakes the roots in the given order, keeping them across scene loads when asked.
    public static void Activate(bool keep, params GameObject[] roots)
    {
        foreach (var root in roots)
        {
            if (keep) Object.DontDestroyOnLoad(root);
            root.SetActive(true);
        }
    }
}
