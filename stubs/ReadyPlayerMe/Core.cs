// Stand-in for Ready Player Me's Core package (not its code): settings values, a logger, and loaders
// that let the scripts run. The avatar loader builds a plain avatar object (root with an Animator and
// an armature) for the URL's avatar id, without fetching the model; the render loader is a plain
// stand-in for the render service: it hands back a blank white texture without a request.
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public enum OutfitGender { None, Neutral }

    public enum BodyType { None, FullBody }

    public static class SDKLogger
    {
        public static void Log(string tag, object message) => Debug.Log("[" + tag + "] " + message);
    }

    public class CoreSettings
    {
        public string AppId = "standin-app";
        public string Subdomain = "demo";
    }

    public static class CoreSettingsHandler
    {
        public static CoreSettings CoreSettings { get; } = new CoreSettings();
    }

    [Serializable]
    public class AvatarConfig { }

    [Serializable]
    public class AvatarRenderSettings { }

    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar { get; internal set; }
    }

    public class AvatarObjectLoader
    {
        bool canceled;

        public AvatarObjectLoader(bool useDefaultGLTFDeferAgent = true) { }

        public AvatarConfig AvatarConfig { get; set; }

        public event EventHandler<CompletionEventArgs> OnCompleted;

        /// <summary>Completes after OnCompleted has been raised (on the main thread), a frame later.</summary>
        public async Task LoadAvatarAsync(string url)
        {
            canceled = false;
            await Task.Yield();
            if (canceled) return;
            var avatar = new GameObject(Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath));
            avatar.AddComponent<Animator>();
            new GameObject("Armature").transform.SetParent(avatar.transform, false);
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar });
        }

        public void Cancel() => canceled = true;
    }

    public class AvatarRenderLoader
    {
        public Action<Texture2D> OnCompleted;

        public void LoadRender(string url, AvatarRenderSettings renderSettings)
        {
            var render = new Texture2D(2, 2);
            for (int i = 0; i < 4; i++) render.SetPixel(i % 2, i / 2, Color.white);
            OnCompleted?.Invoke(render);
        }
    }
}

namespace ReadyPlayerMe.Core.Analytics
{
    /// <summary>Usage events are not collected here.</summary>
    public class AnalyticsRuntimeLogger
    {
        public static AnalyticsRuntimeLogger EventLogger { get; } = new AnalyticsRuntimeLogger();
    }

    public static class AnalyticsRuntimeLoggerExtension
    {
        public static void LogAvatarCreatorSample(this AnalyticsRuntimeLogger logger, string appId) { }
    }
}
