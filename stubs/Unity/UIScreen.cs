// Stand-in for UnityEngine.Screen and Resolution (not Unity's code): a 1920x1080 display with a window
// of that size, not full screen until a script says so; SetResolution changes the window.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        /// <summary>The display's resolution, which the window's size does not change.</summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }

        internal static void Reset() => SetResolution(1920, 1080, false);
    }
}
