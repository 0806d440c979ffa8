// Stand-in for Unity's Screen and SleepTimeout: a 720 x 1280 portrait screen.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>
        /// This stub ignores the fullscreen flag, unlike Unity, which applies it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width > 0 && height > 0) { Screen.width = width; Screen.height = height; }
        }

        internal static void Reset() { width = 720; height = 1280; sleepTimeout = SleepTimeout.SystemSetting; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
