// Small working replacement for DOTween (DG.Tweening), written from the calls the scripts make: the
// tweens are advanced by the engine stand-in's frames (scaled time), values really move over
// their durations with their ease, sequences run their parts in turn (Append) or together (Join),
// loops repeat (Yoyo goes back and forth), and OnComplete fires at the end.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only four eases exist here. DOTween offers many more, so code naming any other Ease does not
    /// compile against this stub.
    /// </summary>
    public enum Ease { Linear, OutQuad, InCubic, InExpo }

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true;
        internal bool complete;
        internal bool sequenced;

        /// <summary>Moves the tween to time t of its whole run (all loops); true once it has ended.</summary>
        internal bool goTo(float t)
        {
            elapsed = t;
            if (duration <= 0)
            {
                apply(1f);
                return loops >= 0;
            }
            bool ended = loops >= 0 && t >= duration * loops;
            if (ended)
            {
                bool backwards = loopType == LoopType.Yoyo && loops % 2 == 0;
                apply(backwards ? 0f : 1f);
                return true;
            }
            int loop = (int)(t / duration);
            float p = (t - loop * duration) / duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                p = 1f - p;
            apply(p);
            return false;
        }

        /// <summary>Sets the value for progress p (0 to 1 of one loop, before the ease).</summary>
        internal abstract void apply(float p);

        internal void end()
        {
            complete = true;
            active = false;
            DOTween.tweens.Remove(this);
            onComplete?.Invoke();
        }

        public bool IsActive() => active;

        public bool IsPlaying() => active && !complete;

        public void Kill(bool complete = false)
        {
            if (!active)
                return;
            if (complete)
            {
                goTo(duration * Math.Max(1, loops));
                end();
                return;
            }
            active = false;
            DOTween.tweens.Remove(this);
        }

        /// <summary>
        /// With infinite loops (-1) this returns one loop's length. DOTween returns infinity when
        /// loops are included. A Sequence therefore sizes itself by a single loop of such a tween.
        /// </summary>
        public float Duration(bool includeLoops = true) => includeLoops && loops > 1 ? duration * loops : duration;

        internal static float evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InCubic: return p * p * p;
                case Ease.InExpo: return p <= 0 ? 0 : (float)Math.Pow(2, 10 * p - 10);
                default: return 1 - (1 - p) * (1 - p);
            }
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Tweens one value from where it stands when the tween starts to its end value.</summary>
    sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly T endValue;
        readonly Func<T, T, float, T> lerp;
        bool started;
        T startValue;

        public TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void apply(float p)
        {
            if (!started)
            {
                started = true;
                startValue = getter();
            }
            setter(lerp(startValue, endValue, evaluate(ease, p)));
        }
    }

    /// <summary>Moves a value around where it stands and brings it back there at the end (shakes and punches).</summary>
    sealed class Vibration : Tweener
    {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly Func<float, Vector3> offset;
        bool started;
        Vector3 origin;

        public Vibration(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Func<float, Vector3> offset)
        {
            this.getter = getter;
            this.setter = setter;
            this.duration = duration;
            this.offset = offset;
            ease = Ease.Linear;
        }

        internal override void apply(float p)
        {
            if (!started)
            {
                started = true;
                origin = getter();
            }
            setter(p >= 1f ? origin : origin + offset(p));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(Tween tween, float at)> parts = new List<(Tween, float)>();
        float lastStart;

        internal Sequence() { ease = Ease.Linear; }

        Sequence add(Tween t, float at)
        {
            t.sequenced = true;
            DOTween.tweens.Remove(t);
            parts.Add((t, at));
            duration = Math.Max(duration, at + t.Duration());
            return this;
        }

        public Sequence Append(Tween t)
        {
            lastStart = duration;
            return add(t, duration);
        }

        public Sequence Join(Tween t) => add(t, lastStart);

        internal override void apply(float p)
        {
            float t = p * duration;
            foreach (var (tween, at) in parts)
            {
                if (t < at || !tween.active)
                    continue;
                if (tween.goTo(t - at))
                    tween.end();
            }
        }

    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static Sequence Sequence() => add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            add(new TweenerCore<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            add(new TweenerCore<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped));

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            add(new TweenerCore<Color>(getter, setter, endValue, duration, Color.LerpUnclamped));

        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration) =>
            add(new TweenerCore<Quaternion>(getter, setter, endValue, duration, Quaternion.SlerpUnclamped));

        internal static Tweener vibrate(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Func<float, Vector3> offset) =>
            add(new Vibration(getter, setter, duration, offset));

        static T add<T>(T t) where T : Tween
        {
            tweens.Add(t);
            return t;
        }

        /// <summary>Called by the engine stand-in once a frame.</summary>
        internal static void update(float deltaTime, float unscaledDeltaTime)
        {
            // unscaledDeltaTime is ignored. Every tween moves by scaled time, which is DOTween's
            // default update mode, and there is no SetUpdate to choose unscaled time.
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.sequenced)
                    continue;
                if (t.goTo(t.elapsed + deltaTime))
                    t.end();
            }
        }

        internal static void clear() => tweens.Clear();
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.To(() => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(() => target.position, p => target.position = p, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(() => target.localScale, s => target.localScale = s, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
            DOTween.To(() => target.rotation, r => target.rotation = r, endValue, duration);

        /// <summary>Shakes the scale by up to strength, vibrato times a second, dying out over the duration.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f)
        {
            var rng = new System.Random();
            return DOTween.vibrate(() => target.localScale, s => target.localScale = s, duration, p =>
            {
                double angle = rng.NextDouble() * Math.PI * 2 * Math.Min(randomness, 180f) / 180f;
                float size = strength * (1 - p) * (float)Math.Abs(Math.Sin(p * duration * vibrato * Math.PI));
                return new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0) * size;
            });
        }

        /// <summary>Pushes the position along punch and lets it spring back, vibrato times, settling by the end.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return DOTween.vibrate(() => target.position, v => target.position = v, duration, p =>
            {
                float wave = (float)Math.Sin(p * Math.Max(1, vibrato) * Math.PI);
                float back = wave < 0 ? elasticity : 1f;
                return punch * (wave * back * (1 - p));
            });
        }
    }
}
