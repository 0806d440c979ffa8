// Stand-in for DOTween's TweenSettingsExtensions (chained settings: loops, ease, delay, callbacks) and
// TweenExtensions (Kill on a tween handle). Like DOTween, they do nothing on a null tween.

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        // loops: -1 loops forever
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t.SetLoops(loops, LoopType.Restart);
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null)
            {
                t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
                t.loopType = loopType;
            }
            return t;
        }

        // every ease runs linear
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null)
                t.delay = delay;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // complete: the tween jumps to its end and calls OnComplete first
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
                t.Stop(complete);
        }
    }
}
