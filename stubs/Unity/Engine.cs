// Stand-in for the Unity player loop (not Unity's code): one main thread that runs frames at about
// 60 a second, the lifecycle calls in Unity's order, coroutines, Invoke, end-of-frame destruction and
// a SynchronizationContext that runs await continuations on the main thread between frames.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>Settings of the stand-in engine, read from environment variables.</summary>
    public static class Settings
    {
        static string Env(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        public static string PersistentDataPath = Env("STANDIN_PERSISTENT_DATA_PATH",
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "MireVio", "Rentadex"));
        public static string DataPath = Env("STANDIN_DATA_PATH", AppContext.BaseDirectory);
        public static string StreamingAssetsPath = Env("STANDIN_STREAMING_ASSETS_PATH", null);
        public static string Version = Env("STANDIN_VERSION", "1.0.0");
        public static string ProductName = Env("STANDIN_PRODUCT_NAME", "Rentadex");
        public static string CompanyName = Env("STANDIN_COMPANY_NAME", "MireVio");
        public static RuntimePlatform Platform = Enum.Parse<RuntimePlatform>(Env("STANDIN_PLATFORM", "OSXPlayer"));
        public static bool DebugBuild = Env("STANDIN_DEBUG_BUILD", "false") == "true";
        public static bool InternetReachable = Env("STANDIN_INTERNET", "true") == "true";
        /// <summary>Outside hosts mapped to this machine: "host=127.0.0.1:port,host2=...".</summary>
        public static string HostMap = Env("STANDIN_HOST_MAP", "");
        /// <summary>Exceptions are logged with their stack traces.</summary>
        public static bool Trace = Env("STANDIN_TRACE", "false") == "true";
    }

    class EngineSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Engine.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Engine.IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Engine.Post(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>The frame loop. The host and the tests drive it.</summary>
    public static class Engine
    {
        public const float FrameSeconds = 1f / 60f;

        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly SynchronizationContext context = new EngineSynchronizationContext();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrameAt;
        static float fixedTime;
        static int mainThreadId = -1;
        internal static int constructing;

        public static bool QuitRequested { get; private set; }
        public static bool HasQuit { get; private set; }
        /// <summary>URLs handed to Application.OpenURL, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static event Action<string> UrlOpened;

        internal static double RealTime => clock.Elapsed.TotalSeconds;
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;
        public static SynchronizationContext Context => context;

        /// <summary>Queues an action for the main thread (run between frames).</summary>
        public static void Post(Action action) => posted.Enqueue(action);

        /// <summary>Makes the calling thread the main thread and clears everything.</summary>
        public static void Reset()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var go in gameObjects.ToArray()) Object.DestroyImmediate(go);
            gameObjects.Clear(); behaviours.Clear(); pendingStart.Clear(); coroutines.Clear();
            invocations.Clear(); pendingDestroy.Clear(); OpenedUrls.Clear();
            while (posted.TryDequeue(out _)) { }
            constructing = 0;
            QuitRequested = false; HasQuit = false;
            UnityEngine.SceneManagement.SceneManager.ResetScenes();
            Time.Reset();
            Screen.Reset();
            Input.downFrame = -1; // a key pressed before the reset is not down at the same frame count after it
            lastFrameAt = RealTime;
        }

        internal static void RequestQuit() => QuitRequested = true;

        internal static void OpenUrl(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
            UrlOpened?.Invoke(url);
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { Debug.LogException(ex.InnerException); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        /// <summary>Runs the objects built by <paramref name="build"/> through Awake/OnEnable only after all are built, as a scene load does.</summary>
        public static void Construct(Action build, Func<IEnumerable<GameObject>> roots)
        {
            constructing++;
            try { build(); }
            finally { constructing--; }
            if (constructing == 0)
                foreach (var root in roots()) root.RunActivation();
        }

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
        }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (!pendingStart.Contains(mb)) pendingStart.Add(mb);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void RunPosted()
        {
            int n = posted.Count;
            for (int i = 0; i < n && posted.TryDequeue(out var a); i++) Guard(a);
        }

        /// <summary>Runs one frame and then waits out the rest of its 1/60 s.</summary>
        public static void Frame()
        {
            // After a quit, each call only sleeps for a millisecond and runs nothing, where
            // Unity's player would end instead.
            if (HasQuit) { Thread.Sleep(1); return; }
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { FrameBody(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
            double wait = lastFrameAt + FrameSeconds - RealTime;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        static void FrameBody()
        {
            double now = RealTime;
            Time.Advance((float)(now - lastFrameAt));
            lastFrameAt = now;

            RunPosted();

            foreach (var mb in pendingStart.ToArray())
            {
                if (mb == null) { pendingStart.Remove(mb); continue; }
                if (!mb.isActiveAndEnabled) continue;
                pendingStart.Remove(mb);
                mb.CallStart();
            }

            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
                foreach (var mb in behaviours.ToArray())
                    if (mb.started && mb.isActiveAndEnabled) mb.CallLifecycle("FixedUpdate");

            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) mb.CallLifecycle("Update");

            foreach (var co in coroutines.ToArray())
                if (!co.atEndOfFrame) co.Tick();

            foreach (var inv in invocations.ToArray())
            {
                if (inv.at > Time.time) continue;
                if (inv.owner == null) { invocations.Remove(inv); continue; }
                if (inv.repeat > 0) inv.at += inv.repeat; else invocations.Remove(inv);
                if (inv.owner.isActiveAndEnabled || inv.repeat <= 0) inv.owner.CallByName(inv.method);
            }

            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) mb.CallLifecycle("LateUpdate");

            foreach (var co in coroutines.ToArray())
                if (co.atEndOfFrame) co.Tick();

            var doomed = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var obj in doomed) Object.DestroyNow(obj);

            if (QuitRequested) Quit();
            Time.frameCount++;
        }

        static void Quit()
        {
            foreach (var mb in behaviours.ToArray()) mb.CallLifecycle("OnApplicationQuit");
            foreach (var go in gameObjects.ToArray()) if (go != null && go.transform.parent == null) Object.DestroyNow(go);
            HasQuit = true;
            Debug.Log("Application quit");
        }

        /// <summary>Runs frames for the given seconds of real time.</summary>
        public static void RunFor(double seconds)
        {
            double until = RealTime + seconds;
            while (RealTime < until && !HasQuit) Frame();
        }

        /// <summary>Runs frames until the condition holds; false when the timeout passed first.</summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 10)
        {
            double until = RealTime + timeoutSeconds;
            while (!condition())
            {
                if (RealTime >= until || HasQuit) return condition();
                Frame();
            }
            return true;
        }

        /// <summary>Runs an action on the main thread with the engine's context set.</summary>
        public static void OnMain(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { Guard(action); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }
    }

    class Invocation
    {
        public MonoBehaviour owner;
        public string method;
        public float at;
        public float repeat;
    }

    /// <summary>Finds the lifecycle methods of a script type, as Unity does: by name, any access, most derived first.</summary>
    static class Messages
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> cache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            return cache.GetOrAdd((type, name), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            });
        }
    }
}
