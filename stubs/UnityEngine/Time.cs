// Stand-in for Unity's Time: fixed frames of 1/60 s, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameSeconds = 1.0 / 60;
        internal static double now, unscaledNow;
        static float scale = 1f;

        public static float deltaTime { get; private set; } = (float)FrameSeconds;
        public static float unscaledDeltaTime { get; private set; } = (float)FrameSeconds;
        public static float time { get { return (float)now; } }
        public static int frameCount { get; private set; }
        public static float timeScale { get { return scale; } set { scale = value < 0 ? 0 : value; } }

        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts exactly 1/60 s before scaling, unlike Unity, whose deltaTime is
            // the measured length of the last frame.
            double dt = FrameSeconds * scale;
            deltaTime = (float)dt;
            unscaledDeltaTime = (float)FrameSeconds;
            now += dt;
            unscaledNow += FrameSeconds;
        }

        internal static void Reset()
        {
            now = unscaledNow = 0;
            frameCount = 0;
            scale = 1f;
            deltaTime = unscaledDeltaTime = (float)FrameSeconds;
        }
    }
}
