// Stand-in for the engine's Resources and TextAsset: a data file under Resources/ in the output folder
// (<path>.json or .txt), a prefab that the host registered under that path, or a blank placeholder shader.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        // Host: a prefab served under a path. It is kept inactive and out of the scenes; its copies are active.
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            prefab.SetActive(false);
            prefab.isAsset = true;
            Object.DontDestroyOnLoad(prefab);
            registered[path] = prefab;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.TryGetValue(path, out Object prefab) && prefab != null && systemTypeInstance.IsInstanceOfType(prefab)) return prefab;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                foreach (string extension in new[] { ".json", ".txt" })
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                }
            if (systemTypeInstance == typeof(Shader)) return Shader.Find(path);
            return null;
        }
    }
}
