// Stand-in for DOTween (DG.Tweening, the 1.1.x API with DOTween46): tweens that really move their values over the
// engine's scaled time, frame by frame (UnityEngine.Engine.Ticking), with delays, loops and callbacks.
// Every ease is linear: no part of the game depends on the curve.

using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutElastic = 25,
        InBack = 26
    }

    public enum LoopType
    {
        Restart = 0,
        Yoyo = 1
    }

    public enum RotateMode
    {
        Fast = 0,
        FastBeyond360 = 1
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal bool active = true;

        private bool started;
        private float delayElapsed;
        private float elapsed;

        internal Tween(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
        }

        // takes the start values (at the tween's start, after its delay, as DOTween does)
        internal abstract void Begin();

        // sets the value at position t (0 = start, 1 = end value) of one loop
        internal abstract void Apply(float t);

        internal bool TargetDestroyed
        {
            get
            {
                UnityEngine.Object unityTarget = target as UnityEngine.Object;
                return !ReferenceEquals(unityTarget, null) && unityTarget == null;
            }
        }

        internal void Advance(float deltaTime)
        {
            if (!started)
            {
                delayElapsed += deltaTime;
                if (delayElapsed < delay)
                    return;
                deltaTime = delayElapsed - delay;
                if (!Start())
                    return;
            }

            elapsed += deltaTime;
            int loop = duration > 0f ? (int)(elapsed / duration) : int.MaxValue;
            if (loops >= 0 && loop >= loops)
            {
                if (Set(EndPosition()))
                {
                    Call(onUpdate);
                    Finish();
                }
                return;
            }
            if (duration <= 0f)
            {
                // a zero-length tween that loops forever stays at its end value
                if (Set(1f))
                    Call(onUpdate);
                return;
            }

            float t = (elapsed - loop * duration) / duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                t = 1f - t;
            if (Set(t))
                Call(onUpdate);
        }

        internal void Stop(bool complete)
        {
            if (!active)
                return;
            // as in DOTween, completing has no effect on a tween that loops forever
            if (complete && loops >= 0)
            {
                if ((started || Start()) && Set(EndPosition()))
                    Finish();
                return;
            }
            active = false;
            TweenRunner.Remove(this);
        }

        private bool Start()
        {
            started = true;
            try
            {
                Begin();
            }
            catch (Exception e)
            {
                TweenRunner.Report(e);
                Stop(false);
                return false;
            }
            Call(onStart);
            return active;
        }

        private float EndPosition()
        {
            return loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f;
        }

        private bool Set(float t)
        {
            try
            {
                Apply(t);
                return true;
            }
            catch (Exception e)
            {
                TweenRunner.Report(e);
                Stop(false);
                return false;
            }
        }

        private void Finish()
        {
            if (!active)
                return;
            active = false;
            TweenRunner.Remove(this);
            Call(onComplete);
        }

        private static void Call(TweenCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                TweenRunner.Report(e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(object target, float duration)
            : base(target, duration)
        {
        }
    }

    // a tweener over any value: begin takes the start value, apply sets the value at a position 0..1
    internal sealed class ValueTweener : Tweener
    {
        private readonly Action begin;
        private readonly Action<float> apply;

        internal ValueTweener(object target, float duration, Action begin, Action<float> apply)
            : base(target, duration)
        {
            this.begin = begin;
            this.apply = apply;
            TweenRunner.Add(this);
        }

        internal override void Begin()
        {
            begin();
        }

        internal override void Apply(float t)
        {
            apply(t);
        }
    }

    // the running tweens, advanced by the engine every frame in the order they were made
    internal static class TweenRunner
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static System.Random random = new System.Random(0);

        static TweenRunner()
        {
            Engine.Ticking += Tick;
            Engine.Resetting += Clear;
        }

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        /// <summary>
        /// Matches only active tweens whose target is this very object, by reference. DOTween also
        /// matches a tween's id, but tweens here have no id, so a tween made by To, whose target is
        /// null, is never found by Kill or IsTweening.
        /// </summary>
        internal static List<Tween> Find(object targetOrId)
        {
            List<Tween> found = new List<Tween>();
            foreach (Tween tween in tweens)
            {
                if (tween.active && tween.target != null && ReferenceEquals(tween.target, targetOrId))
                    found.Add(tween);
            }
            return found;
        }

        internal static List<Tween> All()
        {
            return new List<Tween>(tweens);
        }

        internal static void Report(Exception e)
        {
            Debug.LogException(e);
        }

        private static void Tick(float deltaTime)
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.active)
                    continue;
                if (tween.TargetDestroyed)
                {
                    // the target's object is gone (a scene was unloaded): the tween goes with it
                    tween.Stop(false);
                    continue;
                }
                tween.Advance(deltaTime);
            }
        }

        private static void Clear()
        {
            foreach (Tween tween in tweens)
                tween.active = false;
            tweens.Clear();
            random = new System.Random(0);
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int from = 0;
            return new ValueTweener(null, duration, () => from = getter(),
                t => setter((int)Math.Round(from + (endValue - from) * (double)t)));
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            List<Tween> found = TweenRunner.Find(targetOrId);
            foreach (Tween tween in found)
                tween.Stop(complete);
            return found.Count;
        }

        public static int KillAll(bool complete = false)
        {
            List<Tween> all = TweenRunner.All();
            foreach (Tween tween in all)
                tween.Stop(complete);
            return all.Count;
        }

        /// <summary>
        /// alsoCheckIfIsPlaying is ignored. In DOTween, when it is true, the tween must also be
        /// playing; here every active tween counts, since no tween can be paused.
        /// </summary>
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            return TweenRunner.Find(targetOrId).Count > 0;
        }
    }
}
