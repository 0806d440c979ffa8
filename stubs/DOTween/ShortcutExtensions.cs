// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions and DOTween46's ShortcutExtensions46):
// tweens of a component's values, with the component as the tween's target.

using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The endValue is passed on as given; DOTween first clamps the volume target to 0..1
        /// (below 0 becomes 0, above 1 becomes 1), which this stub does not do.
        /// </summary>
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            float from = 0f;
            return new ValueTweener(target, duration, () => from = target.volume,
                t => target.volume = Tweening.Lerp(from, endValue, t));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = Vector3.zero;
            return new ValueTweener(target, duration, () => from = target.localPosition,
                t => target.localPosition = Tweening.Snap(Tweening.Lerp(from, endValue, t), snapping));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0f;
            return new ValueTweener(target, duration, () => from = target.localPosition.x, t =>
            {
                Vector3 position = target.localPosition;
                position.x = Tweening.Snap(Tweening.Lerp(from, endValue, t), snapping);
                target.localPosition = position;
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0f;
            return new ValueTweener(target, duration, () => from = target.localPosition.y, t =>
            {
                Vector3 position = target.localPosition;
                position.y = Tweening.Snap(Tweening.Lerp(from, endValue, t), snapping);
                target.localPosition = position;
            });
        }

        // Fast turns each axis the short way round; FastBeyond360 goes straight to the given angles
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 from = Vector3.zero;
            Vector3 to = endValue;
            return new ValueTweener(target, duration, () =>
            {
                from = target.eulerAngles;
                if (mode == RotateMode.Fast)
                    to = new Vector3(from.x + Tweening.ShortAngle(from.x, endValue.x),
                        from.y + Tweening.ShortAngle(from.y, endValue.y),
                        from.z + Tweening.ShortAngle(from.z, endValue.z));
            }, t => target.eulerAngles = Tweening.Lerp(from, to, t));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return new ValueTweener(target, duration, () => from = target.localScale,
                t => target.localScale = Tweening.Lerp(from, endValue, t));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // the scale swings out by punch and back, dying away, and ends where it started
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 from = Vector3.zero;
            int swings = Math.Max(1, (int)Math.Round(vibrato * duration));
            return new ValueTweener(target, duration, () => from = target.localScale, t =>
            {
                float swing = (float)Math.Sin(Math.PI * swings * t) * (1f - t);
                if (swing < 0f)
                    swing *= elasticity;
                target.localScale = from + punch * swing;
            });
        }

        // the local position jumps about in the x/y plane, fading out if asked, and ends where it started
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 from = Vector3.zero;
            Vector3[] offsets = Tweening.ShakeOffsets(duration, strength, vibrato, randomness, fadeOut);
            return new ValueTweener(target, duration, () => from = target.localPosition,
                t => target.localPosition = from + Tweening.Snap(Tweening.Along(offsets, t), snapping));
        }

        // the local scale shakes in x and y, fading out if asked, and ends where it started
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Vector3 from = Vector3.zero;
            Vector3[] offsets = Tweening.ShakeOffsets(duration, strength, vibrato, randomness, fadeOut);
            return new ValueTweener(target, duration, () => from = target.localScale,
                t => target.localScale = from + Tweening.Along(offsets, t));
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return new ValueTweener(target, duration, () => from = target.alpha,
                t => target.alpha = Tweening.Lerp(from, endValue, t));
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            Color from = Color.white;
            return new ValueTweener(target, duration, () => from = target.color,
                t => target.color = Tweening.Lerp(from, endValue, t));
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return FadeGraphic(target, endValue, duration);
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return FadeGraphic(target, endValue, duration);
        }

        private static Tweener FadeGraphic(Graphic target, float endValue, float duration)
        {
            float from = 0f;
            return new ValueTweener(target, duration, () => from = target.color.a, t =>
            {
                Color color = target.color;
                color.a = Tweening.Lerp(from, endValue, t);
                target.color = color;
            });
        }
    }

    // the arithmetic the shortcuts share
    internal static class Tweening
    {
        internal static float Lerp(float from, float to, float t)
        {
            return from + (to - from) * t;
        }

        internal static Vector3 Lerp(Vector3 from, Vector3 to, float t)
        {
            return new Vector3(Lerp(from.x, to.x, t), Lerp(from.y, to.y, t), Lerp(from.z, to.z, t));
        }

        internal static Color Lerp(Color from, Color to, float t)
        {
            return new Color(Lerp(from.r, to.r, t), Lerp(from.g, to.g, t), Lerp(from.b, to.b, t), Lerp(from.a, to.a, t));
        }

        internal static float Snap(float value, bool snapping)
        {
            return snapping ? (float)Math.Round(value) : value;
        }

        internal static Vector3 Snap(Vector3 value, bool snapping)
        {
            return snapping ? new Vector3(Snap(value.x, true), Snap(value.y, true), Snap(value.z, true)) : value;
        }

        // the change from one angle to another the short way round (-180..180)
        internal static float ShortAngle(float from, float to)
        {
            float change = (to - from) % 360f;
            if (change > 180f)
                change -= 360f;
            else if (change <= -180f)
                change += 360f;
            return change;
        }

        // the points a shake passes through: none at the start and the end, vibrato a second in between;
        // each one turns from the last by about half a turn, give or take randomness degrees
        internal static Vector3[] ShakeOffsets(float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            int steps = Math.Max(2, (int)Math.Round(vibrato * duration));
            Vector3[] offsets = new Vector3[steps + 1];
            double angle = TweenRunner.random.NextDouble() * 360.0;
            for (int i = 1; i < steps; i++)
            {
                angle += 180.0 + (TweenRunner.random.NextDouble() * 2.0 - 1.0) * randomness;
                float length = fadeOut ? strength * (steps - i) / steps : strength;
                double radians = angle * Math.PI / 180.0;
                offsets[i] = new Vector3((float)Math.Cos(radians) * length, (float)Math.Sin(radians) * length, 0f);
            }
            return offsets;
        }

        internal static Vector3 Along(Vector3[] points, float t)
        {
            float position = t * (points.Length - 1);
            int index = Math.Min((int)position, points.Length - 2);
            return Lerp(points[index], points[index + 1], position - index);
        }
    }
}
