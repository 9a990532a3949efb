// Stand-in for Unity's Addressables and ResourceManagement packages (not their code). Assets are what
// the host registered by key and label (StandIn.Scenes.Addressable); scenes are the scene builders that
// SceneManager loads. A load completes on a later frame, or at once when the asset is already loaded
// (as cached operations do); a missing key fails the handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StandIn;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>The shared state behind the copies of a handle.</summary>
    class Operation<TObject>
    {
        public AsyncOperationStatus status;
        public TObject result;
        public Exception exception;
        public float percent;
        public Action<AsyncOperationHandle<TObject>> completed;
        public Action release;
        public readonly TaskCompletionSource<TObject> task = new TaskCompletionSource<TObject>();

        public void Complete(TObject value, Exception error)
        {
            result = value;
            exception = error;
            status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            percent = 1f;
            if (error != null) Debug.LogError("OperationException : " + error.Message);
            var handlers = completed;
            completed = null;
            if (handlers != null)
                foreach (Action<AsyncOperationHandle<TObject>> h in handlers.GetInvocationList())
                    Engine.Guard(() => h(new AsyncOperationHandle<TObject>(this)));
            task.TrySetResult(value);
        }
    }

    /// <summary>A handle: yieldable in a coroutine (an IEnumerator that runs until done) and awaitable through Task.</summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly Operation<TObject> op;
        internal AsyncOperationHandle(Operation<TObject> op) { this.op = op; }

        public AsyncOperationStatus Status => op.status;
        public TObject Result => op.result;
        public bool IsDone => op.status != AsyncOperationStatus.None;
        public float PercentComplete => op.percent;
        public Exception OperationException => op.exception;
        public Task<TObject> Task => op.task.Task;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (!IsDone) { op.completed += value; return; }
                var self = this;
                Engine.Post(() => value(self));
            }
            remove => op.completed -= value;
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
    }

    class ResourceLocation : IResourceLocation
    {
        public string PrimaryKey { get; set; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }
        public virtual object RuntimeKey => m_AssetGUID;
    }

    public static class Addressables
    {
        static readonly Dictionary<object, Action> tracked = new Dictionary<object, Action>();

        static string KeyOf(object key) => key is AssetReference r ? r.RuntimeKey?.ToString() : key?.ToString();

        static Exception InvalidKey(object key, Type type)
            => new Exception("InvalidKeyException: No Location found for Key=" + KeyOf(key) + ", Type=" + type);

        static AsyncOperationHandle<T> Start<T>(out Operation<T> op)
        {
            op = new Operation<T>();
            return new AsyncOperationHandle<T>(op);
        }

        /// <summary>Completes the operation at once when the asset is loaded already, else on the next frame.</summary>
        static void Finish<T>(Operation<T> op, bool now, Func<T> result, Exception error)
        {
            if (now) op.Complete(error == null ? result() : default, error);
            else Engine.Post(() => op.Complete(error == null ? result() : default, error));
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var handle = Start<TObject>(out var op);
            bool found = Scenes.addressables.TryGetValue(KeyOf(key) ?? "", out var entry) && entry.asset is TObject;
            op.release = () => { if (op.status == AsyncOperationStatus.Succeeded) entry.loads--; };
            Finish(op, found && entry.loads > 0, () => { entry.loads++; return (TObject)(object)entry.asset; }, found ? null : InvalidKey(key, typeof(TObject)));
            return handle;
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var handle = Start<GameObject>(out var op);
            bool found = Scenes.addressables.TryGetValue(KeyOf(key) ?? "", out var entry) && entry.asset is GameObject;
            op.release = () =>
            {
                if (op.status != AsyncOperationStatus.Succeeded) return;
                entry.loads--;
                tracked.Remove(op.result);
                Object.Destroy(op.result);
            };
            Finish(op, found && entry.loads > 0, () =>
            {
                entry.loads++;
                var instance = Object.Instantiate((GameObject)entry.asset, parent, instantiateInWorldSpace);
                if (trackHandle) tracked[instance] = op.release;
                return instance;
            }, found ? null : InvalidKey(key, typeof(GameObject)));
            return handle;
        }

        /// <summary>Locations of the assets whose key or label is the given key; an unknown key gives an empty list.</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key)
        {
            var handle = Start<IList<IResourceLocation>>(out var op);
            string k = KeyOf(key);
            Finish(op, false, () => Scenes.addressables
                .Where(a => a.Key == k || a.Value.labels.Contains(k))
                .Select(a => (IResourceLocation)new ResourceLocation { PrimaryKey = a.Key }).ToList(), null);
            return handle;
        }

        /// <summary>Loads a registered scene through SceneManager's loading over frames.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            // activateOnLoad and priority are ignored in this stub, so the scene always activates
            // once it loads; in Addressables, activateOnLoad false holds the loaded scene back
            // until its SceneInstance is activated.
            var handle = Start<SceneInstance>(out var op);
            string name = KeyOf(key);
            if (!Scenes.builders.ContainsKey(name ?? "")) Finish(op, false, null, InvalidKey(key, typeof(SceneInstance)));
            else Coroutine.Run(null, LoadScene(op, name, loadMode));
            op.release = () => { if (op.result.Scene.isLoaded) SceneManager.UnloadSceneAsync(op.result.Scene); };
            return handle;
        }

        static IEnumerator LoadScene(Operation<SceneInstance> op, string name, LoadSceneMode mode)
        {
            yield return null;
            op.percent = 0.9f;
            yield return null;
            Scene loaded = default;
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> grab = (s, m) => { if (s.name == name) loaded = s; };
            SceneManager.sceneLoaded += grab;
            try { SceneManager.LoadScene(name, mode); }
            finally { SceneManager.sceneLoaded -= grab; }
            op.Complete(new SceneInstance { Scene = loaded }, null);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, bool autoReleaseHandle = true)
        {
            var handle = Start<SceneInstance>(out var op);
            var unload = scene.Scene.isLoaded ? SceneManager.UnloadSceneAsync(scene.Scene) : null;
            if (unload == null) Finish(op, false, null, new Exception("Cannot unload a scene that is not loaded"));
            else unload.completed += _ => op.Complete(scene, null);
            return handle;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => handle.op.release?.Invoke();

        /// <summary>Releases an instance made by InstantiateAsync with trackHandle: the instance is destroyed.</summary>
        public static void Release<TObject>(TObject obj)
        {
            if (obj != null && tracked.TryGetValue(obj, out var release)) release();
            else Debug.LogError("Addressables.Release was called on an object that Addressables was not previously aware of.");
        }
    }
}

namespace StandIn
{
    class AddressableEntry
    {
        public Object asset;
        public string[] labels;
        public int loads;
    }
}
