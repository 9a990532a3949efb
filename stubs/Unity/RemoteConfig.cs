// Stand-in for Unity Gaming Services' Remote Config package (not its code): a fetch reads the settings
// from a JSON data file (STANDIN_REMOTE_CONFIG, by default stubs/Unity/RemoteConfig.json of the
// folder that holds Program.csproj, found upward from the program's base directory), completes on the
// main thread a frame later and raises FetchCompleted with origin Remote.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;

namespace Unity.Services.RemoteConfig
{
    public enum ConfigOrigin { Default, Cached, Remote }

    public struct ConfigResponse
    {
        public ConfigOrigin requestOrigin;
    }

    public static class Utilities
    {
        public static bool CheckForInternetConnection() => Application.internetReachability != NetworkReachability.NotReachable;
    }

    public class RuntimeConfig
    {
        public JObject config { get; internal set; } = new JObject();

        JToken Value(string key) => config.TryGetValue(key, out var v) ? v : null;

        public string GetString(string key, string defaultValue = "") => Value(key) is JToken v ? (string)v : defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Value(key) is JToken v ? (int)v : defaultValue;
        public float GetFloat(string key, float defaultValue = 0f) => Value(key) is JToken v ? (float)v : defaultValue;
        public bool GetBool(string key, bool defaultValue = false) => Value(key) is JToken v ? (bool)v : defaultValue;

        /// <summary>The JSON text of an object or array setting (a string setting is taken as JSON text already).</summary>
        public string GetJson(string key, string defaultValue = "{}")
            => Value(key) is JToken v ? (v.Type == JTokenType.String ? (string)v : v.ToString(Formatting.None)) : defaultValue;
    }

    public sealed class RemoteConfigService
    {
        public static RemoteConfigService Instance { get; } = new RemoteConfigService();

        public RuntimeConfig appConfig { get; } = new RuntimeConfig();
        public event Action<ConfigResponse> FetchCompleted;

        public Task<RuntimeConfig> FetchConfigsAsync<TUserAttributes, TAppAttributes>(TUserAttributes userAttributes, TAppAttributes appAttributes)
        {
            var done = new TaskCompletionSource<RuntimeConfig>();
            Engine.Post(() =>
            {
                try { appConfig.config = JObject.Parse(File.ReadAllText(DataFile())); }
                catch (Exception ex) { done.SetException(ex); return; }
                Engine.Guard(() => FetchCompleted?.Invoke(new ConfigResponse { requestOrigin = ConfigOrigin.Remote }));
                done.SetResult(appConfig);
            });
            return done.Task;
        }

        static string DataFile()
        {
            string path = Environment.GetEnvironmentVariable("STANDIN_REMOTE_CONFIG");
            if (!string.IsNullOrEmpty(path)) return path;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Program.csproj"))) return Path.Combine(dir.FullName, "stubs", "Unity", "RemoteConfig.json");
            throw new FileNotFoundException("Remote Config data file not found: set STANDIN_REMOTE_CONFIG");
        }
    }
}
