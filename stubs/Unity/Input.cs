// Stand-in for UnityEngine.Input (not Unity's code): keys pressed by the host's `key` command are
// down for one frame; the mouse position is what the host last set.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, Z = 122, Mouse0 = 323 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static int downFrame = -1;

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => downFrame == Time.frameCount && down.Contains(key);
        public static bool GetKey(KeyCode key) => GetKeyDown(key);
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool anyKeyDown => downFrame == Time.frameCount && down.Count > 0;
    }
}

namespace StandIn
{
    public static class Keys
    {
        /// <summary>Holds the key down during the next frame.</summary>
        public static void Press(UnityEngine.KeyCode key)
        {
            if (UnityEngine.Input.downFrame != UnityEngine.Time.frameCount) UnityEngine.Input.down.Clear();
            UnityEngine.Input.down.Add(key);
            UnityEngine.Input.downFrame = UnityEngine.Time.frameCount;
        }

        public static void MoveMouse(UnityEngine.Vector3 position) => UnityEngine.Input.mousePosition = position;
    }
}

namespace StandIn
{
    /// <summary>What the stand-in microphone hears: the host's `say TEXT`. Speech recognizer stand-ins listen here.</summary>
    public static class Mic
    {
        public static event System.Action<string> Heard;
        public static void Say(string text) => Heard?.Invoke(text);
    }
}
