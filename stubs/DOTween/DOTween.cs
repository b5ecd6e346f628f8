// Stand-in for DOTween (DG.Tweening): tweens that interpolate a value over time, sequences of them,
// the shortcut extensions the game calls, and the settings (ease, loops, delay, from, update on
// unscaled time, completion callback). Tweens advance once a frame (Engine.FrameUpdated) by
// Time.deltaTime, or Time.unscaledDeltaTime after SetUpdate(true). A tween reads its start value when
// it starts (after its delay), completes and is killed at its end, and stops if its target object
// is destroyed. As in DOTween, the default ease is OutQuad.
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Plugins.Options {
    public struct FloatOptions { }
    public struct ColorOptions { }
    public struct VectorOptions { }
}

namespace DG.Tweening.Core {
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween of one value between a start and an end, read and written through a getter and setter.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct {
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal T1 startValue, endValue;
        internal Func<T1, T1, float, T1> lerp;

        internal override void Startup() { if (!isFrom) startValue = getter(); }
        internal override void Apply(float t) { setter(lerp(startValue, endValue, t)); }
        internal override void SetFrom() {
            isFrom = true;
            startValue = endValue;
            endValue = getter();
            setter(startValue);
        }
    }

    // The running tweens, advanced once a frame.
    internal static class TweenManager {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager() {
            Engine.FrameUpdated += Update;
            Engine.Resetting += tweens.Clear;
        }

        internal static void Add(Tween t) { tweens.Add(t); }
        internal static void Remove(Tween t) { tweens.Remove(t); }
        internal static List<Tween> Running(object target) { return tweens.FindAll(t => t.target == target && !t.killed); }

        static void Update() {
            foreach (Tween t in tweens.ToArray()) {
                try {
                    if (!t.killed && !t.complete) t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e) {   // as in DOTween's safe mode: logged, and the tween is dropped
                    Engine.Exceptions.Add(e);
                    Debug.LogException(e);
                    t.killed = true;
                }
                if (t.killed || t.complete) tweens.Remove(t);
            }
        }

        internal static TweenerCore<T, T, O> Make<T, O>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) where O : struct {
            var t = new TweenerCore<T, T, O> { target = target, getter = getter, setter = setter, endValue = endValue, duration = duration, lerp = lerp };
            Add(t);
            return t;
        }
    }
}

namespace DG.Tweening {
    public enum Ease { Linear, InOutSine, InQuad, OutQuad, OutQuart, InBack, OutBack, OutElastic, OutBounce }
    public enum LoopType { Restart, Yoyo }
    public delegate void TweenCallback();

    public abstract class Tween {
        internal object target;
        internal bool unscaled, complete, killed;
        internal TweenCallback onComplete;

        /// <summary>Moves the tween on by dt seconds; once it has ended, returns the time left over, else -1.</summary>
        internal abstract float Advance(float dt);
        /// <summary>Goes to the end at once and completes.</summary>
        internal abstract void Complete();

        internal void Completed() {
            complete = true;
            if (onComplete != null) onComplete();
        }
    }

    public abstract class Tweener : Tween {
        internal float duration, delay, overshoot = 1.70158f, period;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isFrom;
        bool started;
        float elapsed;

        internal abstract void Startup();
        internal abstract void Apply(float t);
        internal abstract void SetFrom();

        internal override float Advance(float dt) {
            if (killed || complete) return dt;
            if (target is UnityEngine.Object o && o == null) {
                killed = true;
                return dt;
            }
            elapsed += dt;
            float t = elapsed - delay;
            if (t < 0f) return -1f;
            if (!started) {
                started = true;
                Startup();
            }
            if (loops >= 0 && t >= duration * loops - 1e-5f) {
                Complete();
                return Math.Max(0f, t - duration * loops);
            }
            if (duration <= 0f) return -1f;
            int loop = (int)(t / duration);
            float pos = t / duration - loop;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) pos = 1f - pos;
            Apply(Eases.Evaluate(ease, pos, overshoot, period));
            return -1f;
        }

        internal override void Complete() {
            if (complete) return;
            if (!started) {
                started = true;
                Startup();
            }
            Apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
            Completed();
        }
    }

    /// <summary>Tweens played one after another; a tween's delay is a wait before it.</summary>
    public sealed class Sequence : Tween {
        internal readonly List<Tween> children = new List<Tween>();
        int current;

        internal override float Advance(float dt) {
            if (killed || complete) return dt;
            for (; current < children.Count; current++) {
                dt = children[current].Advance(dt);
                if (dt < 0f) return -1f;
            }
            Completed();
            return dt;
        }

        internal override void Complete() {
            if (complete) return;
            for (; current < children.Count; current++) children[current].Complete();
            Completed();
        }
    }

    // Ease curves over normalized time 0..1.
    internal static class Eases {
        internal static float Evaluate(Ease ease, float t, float overshoot, float period) {
            const float TwoPi = (float)(Math.PI * 2);
            switch (ease) {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.OutQuart: return 1f - (float)Math.Pow(1f - t, 4);
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
                case Ease.OutElastic: {
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    if (period == 0f) period = 0.3f;
                    float amplitude = overshoot, s;
                    if (amplitude < 1f) {
                        amplitude = 1f;
                        s = period / 4f;
                    }
                    else s = period / TwoPi * (float)Math.Asin(1f / amplitude);
                    return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / period) + 1f;
                }
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default: return t;
            }
        }
    }

    public static class DOTween {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
            return TweenManager.Make<float, FloatOptions>(null, getter, setter, endValue, duration, Lerp);
        }

        public static Sequence Sequence() {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        internal static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        internal static Color Lerp(Color a, Color b, float t) { return a + (b - a) * t; }
        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
    }

    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tweener {
            t.ease = ease;
            return t;
        }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tweener {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tweener {
            t.ease = ease;
            t.overshoot = amplitude;
            t.period = period;
            return t;
        }

        /// <summary>loops -1 repeats for ever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tweener { return t.SetLoops(loops, LoopType.Restart); }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tweener {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tweener {
            t.delay = delay;
            return t;
        }

        /// <summary>True: the tween runs on unscaled time, so Time.timeScale doesn't slow it.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        /// <summary>Sets the target to the end value at once, and tweens back to where it was.</summary>
        public static T From<T>(this T t) where T : Tweener {
            t.SetFrom();
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            t.onComplete = action;
            return t;
        }

        /// <summary>Adds a tween to play after the ones already in the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t) {
            TweenManager.Remove(t);
            if (t is Tweener tw && tw.loops < 0) tw.loops = 1;
            s.children.Add(t);
            return s;
        }
    }

    public static class TweenExtensions {
        /// <summary>Stops the tween; with complete, it first goes to its end and calls OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false) {
            if (complete && !t.killed) t.Complete();
            t.killed = true;
            TweenManager.Remove(t);
        }

        /// <summary>True once the tween has reached its end, even after it was killed by completing.</summary>
        public static bool IsComplete(this Tween t) { return t.complete; }

        /// <summary>A yield instruction that waits while the tween runs: until it completes or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t) { return new WaitForTween(t); }

        // The coroutine runner treats an IEnumerator as a nested routine and resumes it every frame.
        sealed class WaitForTween : YieldInstruction, IEnumerator {
            readonly Tween tween;
            public WaitForTween(Tween t) { tween = t; }
            public object Current { get { return null; } }
            public bool MoveNext() { return !tween.killed && !tween.complete; }
            public void Reset() { }
        }
    }

    public static class ShortcutExtensions {
        /// <summary>Kills the target's running tweens (completing them first with complete); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) {
            List<Tween> running = TweenManager.Running(target);
            foreach (Tween t in running) t.Kill(complete);
            return running.Count;
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) {
            return TweenManager.Make<float, FloatOptions>(target, () => target.volume, v => target.volume = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOPitch(this AudioSource target, float endValue, float duration) {
            return TweenManager.Make<float, FloatOptions>(target, () => target.pitch, v => target.pitch = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) {
            return TweenManager.Make<float, FloatOptions>(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
            return TweenManager.Make<Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, endValue, duration, DOTween.Lerp);
        }

        /// <summary>Swings the scale towards start + punch and back, vibrato half-swings that die away;
        /// the swings past the start are scaled by elasticity (0..1). Ends at the start scale.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) {
            Func<Vector3, Vector3, float, Vector3> shape = (start, end, t) => {
                float s = (float)Math.Sin(Math.PI * vibrato * t) * (1f - t);
                return start + punch * (s < 0f ? s * Mathf.Clamp01(elasticity) : s);
            };
            return TweenManager.Make<Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration, shape);
        }

        /// <summary>Moves the local position through random offsets up to strength (vibrato a second),
        /// fading out, and back to the start.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10) {
            return TweenManager.Make<Vector3, VectorOptions>(target, () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration, Shake(duration, strength, vibrato));
        }

        /// <summary>Like DOShakePosition, on the local Euler angles, strength in degrees.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10) {
            return TweenManager.Make<Vector3, VectorOptions>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, Vector3.zero, duration, Shake(duration, strength, vibrato));
        }

        static Func<Vector3, Vector3, float, Vector3> Shake(float duration, float strength, int vibrato) {
            int n = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[n + 1];
            for (int i = 1; i < n; i++) points[i] = UnityEngine.Random.insideUnitSphere * strength * (1f - (float)i / n);
            return (start, end, t) => {
                float x = Mathf.Clamp01(t) * n;
                int i = Math.Min((int)x, n - 1);
                return start + DOTween.Lerp(points[i], points[i + 1], x - i);
            };
        }

        internal static Color WithAlpha(Color c, float a) {
            c.a = a;
            return c;
        }
    }

    public static class ShortcutExtensions46 {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) {
            return TweenManager.Make<float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration) {
            return TweenManager.Make<float, FloatOptions>(target, () => target.color.a, a => target.color = ShortcutExtensions.WithAlpha(target.color, a), endValue, duration, DOTween.Lerp);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) {
            return TweenManager.Make<Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, DOTween.Lerp);
        }

        /// <summary>Tweens anchoredPosition; with snapping the values are rounded to whole numbers.</summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) {
            return TweenManager.Make<Vector2, VectorOptions>(target, () => target.anchoredPosition,
                v => target.anchoredPosition = snapping ? new Vector2(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y)) : v, endValue, duration, DOTween.Lerp);
        }
    }
}
