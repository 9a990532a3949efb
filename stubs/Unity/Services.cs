// Stand-in for Unity Gaming Services' Core, Authentication and Analytics packages (not their code):
// initialization and anonymous sign-in finish on the main thread a frame after they are asked for;
// Analytics keeps the events recorded after StartDataCollection (until StopDataCollection) in memory
// (StandIn.AnalyticsLog) and logs each.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using StandIn;
using Unity.Services.Core;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public class InitializationOptions
    {
        internal string environmentName = "production";
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync() => InitializeAsync(new InitializationOptions());

        public static Task InitializeAsync(InitializationOptions options)
        {
            if (State == ServicesInitializationState.Initialized) return Task.CompletedTask;
            State = ServicesInitializationState.Initializing;
            return ServiceCalls.NextFrame(() => State = ServicesInitializationState.Initialized);
        }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName)
        {
            self.environmentName = environmentName;
            return self;
        }
    }
}

namespace Unity.Services.Authentication
{
    public sealed class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public bool IsSignedIn { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            if (UnityServices.State != ServicesInitializationState.Initialized)
                return Task.FromException(new InvalidOperationException("Unity Services must be initialized before signing in."));
            return ServiceCalls.NextFrame(() => IsSignedIn = true);
        }
    }
}

namespace Unity.Services.Analytics
{
    public class ConsentCheckException : Exception { }

    public sealed class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public void StartDataCollection() => AnalyticsLog.Collecting = true;
        public void StopDataCollection() => AnalyticsLog.Collecting = false;

        public void CustomData(string eventName, IDictionary<string, object> eventParams)
        {
            if (!AnalyticsLog.Collecting) return;
            AnalyticsLog.Events.Add((eventName, eventParams == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventParams)));
            UnityEngine.Debug.Log("Analytics stand-in: recorded " + eventName);
        }
    }
}

namespace StandIn
{
    /// <summary>The events Analytics recorded (only while data collection is started).</summary>
    public static class AnalyticsLog
    {
        public static readonly List<(string name, Dictionary<string, object> parameters)> Events = new List<(string, Dictionary<string, object>)>();
        public static bool Collecting { get; internal set; }

        public static void Clear() { Events.Clear(); Collecting = false; }
    }

    static class ServiceCalls
    {
        /// <summary>A task that the main thread completes on the next frame, after running the action.</summary>
        public static Task NextFrame(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            Engine.Post(() => { action(); done.SetResult(true); });
            return done.Task;
        }
    }
}
