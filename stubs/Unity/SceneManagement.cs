// Stand-in for UnityEngine.SceneManagement and Resources (not Unity's code). Scenes and assets are
// what the host registered by name (StandIn.Scenes): loading a scene runs its builder, then Awake and
// OnEnable for the built objects; unloading destroys them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name => SceneManager.Info(handle)?.name;
        /// <summary>
        /// The path is only the scene's name in this stub, unlike Unity, where it is the scene
        /// file's path under the project folder.
        /// </summary>
        public string path => name;
        public int buildIndex => SceneManager.Info(handle)?.buildIndex ?? -1;
        public bool isLoaded => SceneManager.Info(handle)?.loaded ?? false;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Engine.gameObjects.Where(g => !g.destroyed && g.transform.parent == null && g.ownScene.handle == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal class SceneInfo { public string name; public int buildIndex; public bool loaded; }

        static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
        static readonly List<int> loadOrder = new List<int>();
        static int nextHandle = 1;
        static Scene active, constructionScene;
        static bool constructionOverride;
        internal static Scene DontDestroyScene;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneInfo Info(int handle) => scenes.TryGetValue(handle, out var i) ? i : null;

        internal static void ResetScenes()
        {
            scenes.Clear(); loadOrder.Clear();
            active = default; constructionScene = default; constructionOverride = false;
            DontDestroyScene = NewScene("DontDestroyOnLoad", -1);
            loadOrder.Remove(DontDestroyScene.handle);
        }

        static Scene NewScene(string name, int buildIndex)
        {
            var s = new Scene { handle = nextHandle++ };
            scenes[s.handle] = new SceneInfo { name = name, buildIndex = buildIndex, loaded = true };
            loadOrder.Add(s.handle);
            return s;
        }

        internal static Scene SceneForNewObjects()
        {
            if (constructionOverride) return constructionScene;
            if (!active.IsValid() || !active.isLoaded) active = NewScene("Untitled", -1);
            return active;
        }

        /// <summary>Runs build with new objects placed in the given scene and no lifecycle calls until it returns.</summary>
        internal static void BuildInto(Scene scene, Action build)
        {
            var (prevScene, prevOverride) = (constructionScene, constructionOverride);
            constructionScene = scene; constructionOverride = true;
            try { Engine.Construct(build, () => scene.IsValid() ? scene.GetRootGameObjects() : new GameObject[0]); }
            finally { constructionScene = prevScene; constructionOverride = prevOverride; }
        }

        public static int sceneCount => loadOrder.Count;
        public static Scene GetActiveScene() => SceneForNewObjects();
        public static Scene GetSceneAt(int index) => new Scene { handle = loadOrder[index] };
        public static Scene GetSceneByName(string name)
            => new Scene { handle = loadOrder.FirstOrDefault(h => scenes[h].name == name) };

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = active;
            active = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);

        /// <summary>
        /// The named scene is loaded at once in this stub: the builder and its objects' Awake and
        /// OnEnable run before this call returns. In Unity, LoadScene finishes in the next frame.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            if (!Scenes.builders.TryGetValue(name, out var builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var h in loadOrder.ToArray()) Unload(new Scene { handle = h });
            var scene = NewScene(name, Scenes.order.IndexOf(name));
            if (mode == LoadSceneMode.Single || !active.IsValid() || !active.isLoaded) active = scene;
            BuildInto(scene, builder);
            sceneLoaded?.Invoke(scene, mode);
        }

        public static AsyncOperation LoadSceneAsync(string name) => LoadSceneAsync(name, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Coroutine.Run(null, LoadOverFrames(op, () => LoadScene(name, mode)));
            return op;
        }

        static IEnumerator LoadOverFrames(AsyncOperation op, Action load)
        {
            yield return null;
            op.progressValue = 0.9f;
            while (!op.allowSceneActivation) yield return null;
            load();
            op.Finish();
        }

        public static AsyncOperation UnloadSceneAsync(string name) => UnloadSceneAsync(GetSceneByName(name));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Here the only check is that the scene is loaded. Unity's UnloadSceneAsync also
            // refuses to unload the last loaded scene, but this stub unloads it and leaves no
            // active scene.
            if (!scene.isLoaded) return null;
            var op = new AsyncOperation();
            Coroutine.Run(null, LoadOverFrames(op, () => Unload(scene)));
            return op;
        }

        static void Unload(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (var root in scene.GetRootGameObjects()) Object.DestroyNow(root);
            scenes[scene.handle].loaded = false;
            loadOrder.Remove(scene.handle);
            if (active == scene) active = loadOrder.Count > 0 ? new Scene { handle = loadOrder[0] } : default;
            sceneUnloaded?.Invoke(scene);
        }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>
        /// Only assets the host registered with Scenes.Resource are found, unlike Unity, which
        /// loads them from the project's Resources folders.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Scenes.assets.TryGetValue(path, out var o) ? o as T : null;
        public static Object Load(string path) => Load<Object>(path);
    }
}

namespace StandIn
{
    /// <summary>What the host registers: scenes by name (builders), prefabs and Resources assets.</summary>
    public static class Scenes
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<string> order = new List<string>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Clear() { builders.Clear(); order.Clear(); assets.Clear(); addressables.Clear(); }

        /// <summary>Registers a scene: the builder makes its objects as the scene file would hold them.</summary>
        public static void Register(string name, Action build)
        {
            builders[name] = build;
            if (!order.Contains(name)) order.Add(name);
        }

        /// <summary>Builds a prefab: an object tree outside every scene that never runs until instantiated.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            GameObject root = null;
            SceneManager.BuildInto(default, () => root = build());
            return root;
        }

        /// <summary>Registers an asset that Resources.Load finds by its path.</summary>
        public static void Resource(string path, Object asset) => assets[path] = asset;

        internal static readonly Dictionary<string, AddressableEntry> addressables = new Dictionary<string, AddressableEntry>();

        /// <summary>Registers an Addressables asset (prefab, texture) by key, with its labels; addressable scenes are the registered scenes.</summary>
        public static void Addressable(string key, Object asset, params string[] labels)
            => addressables[key] = new AddressableEntry { asset = asset, labels = labels };
    }
}
