// Stand-in for the engine's scene management: LoadScene at the end of the frame destroys every object not kept
// with DontDestroyOnLoad, runs the scene's builder (registered by the host), and raises sceneLoaded after the new
// objects' Awake and before their Start.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single = 0 }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> builders = new List<(string, Action)>();
        static Scene active;
        static string pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Host: the builder that creates a scene's objects.
        public static void RegisterScene(string name, Action build)
        {
            builders.RemoveAll(b => b.name == name);
            builders.Add((name, build));
        }

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!builders.Any(b => b.name == sceneName)) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            else pending = sceneName;
        }

        // Loads a scene now (the host's start scene, and pending loads at the end of a frame).
        public static void Load(string sceneName)
        {
            int index = builders.FindIndex(b => b.name == sceneName);
            foreach (GameObject go in Engine.AllObjects())
                if (go.transform.parent == null && !go.keptOnLoad) Object.DestroyImmediate(go);
            active = new Scene { name = sceneName, buildIndex = index };
            builders[index].build();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            Load(name);
        }

        internal static void Reset()
        {
            pending = null;
            active = default;
            sceneLoaded = null;
            builders.Clear();
        }
    }
}
