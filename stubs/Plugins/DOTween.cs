// Stand-in for DOTween (DG.Tweening): tweens stepped each frame by game time from a runner on a kept "[DOTween]" object; a tween whose target is destroyed is dropped.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// TweenerCore has no members in this stub, unlike DOTween's, which exposes fields such as
    /// startValue and endValue.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal TweenerCore() { }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
}

namespace DG.Tweening
{
    /// <summary>
    /// Only two of DOTween's many ease types exist here, and Evaluate gives every value other than
    /// OutQuad the InBack curve.
    /// </summary>
    public enum Ease { OutQuad, InBack }
    public enum LoopType { Restart, Yoyo }
    public delegate void TweenCallback();

    /// <summary>
    /// The settings live in internal fields in this stub, whereas DOTween's Tween has public
    /// members such as target, timeScale and onComplete.
    /// </summary>
    public abstract class Tween
    {
        internal object m_Target;
        internal float m_Duration, m_Delay, m_Elapsed;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal Ease m_Ease = Ease.OutQuad;
        internal TweenCallback m_OnComplete;
        internal bool m_Active = true, m_Started;
        internal Action m_Startup;
        internal Action<float> m_Apply;
    }

    public class Tweener : Tween
    {
        internal Tweener() { }
    }

    public static class DOTween
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static GameObject s_Runner;

        sealed class Runner : MonoBehaviour
        {
            void Update() { Step(Time.deltaTime); }
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(new TweenerCore<Vector2, Vector2, VectorOptions>(), null, getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        /// <summary>The start value is read when the tween starts (after its delay), as DOTween does.</summary>
        internal static T Add<T, V>(T t, object target, DOGetter<V> getter, DOSetter<V> setter, V end, float duration, Func<V, V, float, V> lerp) where T : Tween
        {
            V start = default(V);
            t.m_Target = target;
            t.m_Duration = duration;
            t.m_Startup = () => start = getter();
            t.m_Apply = p => setter(lerp(start, end, p));
            s_Tweens.Add(t);
            if (s_Runner == null)
            {
                s_Runner = new GameObject("[DOTween]");
                s_Runner.AddComponent<Runner>();
                UnityEngine.Object.DontDestroyOnLoad(s_Runner);
            }
            return t;
        }

        static void Step(float dt)
        {
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.m_Active) continue;
                if (t.m_Target is UnityEngine.Object && (UnityEngine.Object)t.m_Target == null) { t.m_Active = false; continue; }
                float step = dt;
                if (t.m_Delay > 0f)
                {
                    t.m_Delay -= dt;
                    if (t.m_Delay > 0f) continue;
                    step = -t.m_Delay;
                }
                Safe(t, () => Advance(t, step));
            }
            s_Tweens.RemoveAll(t => !t.m_Active);
        }

        static void Safe(Tween t, Action a)
        {
            try { a(); }
            catch (Exception e) { t.m_Active = false; Debug.LogWarning("DOTween: an error inside a tween was caught: " + e); }
        }

        static void Advance(Tween t, float dt)
        {
            if (!t.m_Started) { t.m_Started = true; t.m_Startup(); }
            t.m_Elapsed += dt;
            float d = t.m_Duration;
            if (d <= 0f || (t.m_Loops > 0 && t.m_Elapsed >= d * t.m_Loops)) { Complete(t); return; }
            int loop = (int)(t.m_Elapsed / d);
            float p = t.m_Elapsed / d - loop;
            t.m_Apply(Evaluate(t.m_Ease, t.m_LoopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - p : p));
        }

        static void Complete(Tween t)
        {
            if (!t.m_Started) { t.m_Started = true; t.m_Startup(); }
            t.m_Apply(t.m_LoopType == LoopType.Yoyo && t.m_Loops % 2 == 0 ? 0f : 1f);
            t.m_Active = false;
            if (t.m_OnComplete != null) t.m_OnComplete();
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (!t.m_Active) return;
            if (complete) Safe(t, () => Complete(t));
            else t.m_Active = false;
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in s_Tweens.ToArray())
                if (t.m_Active && ReferenceEquals(t.m_Target, target)) { Kill(t, complete); n++; }
            return n;
        }

        static float Evaluate(Ease ease, float p)
        {
            return ease == Ease.OutQuad ? -p * (p - 2f) : p * p * (2.70158f * p - 1.70158f);
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) { return DOTween.KillTarget(target, complete); }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(), target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(), target, () => target.localScale, v => target.localScale = v, Vector3.one * endValue, duration, (a, b, p) => a + (b - a) * p);
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(), target, () => target.alpha, v => target.alpha = v, endValue, duration, (a, b, p) => a + (b - a) * p);
        }
    }

    public static class TweenExtensions
    {
        /// <summary>True until the tween completes or is killed (also while it waits out its delay).</summary>
        public static bool IsPlaying(this Tween t) { return t.m_Active; }
        public static void Kill(this Tween t, bool complete = false) { DOTween.Kill(t, complete); }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_OnComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_Delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_Ease = ease; return t; }

        /// <summary>loops -1 repeats for ever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.m_Loops = loops == 0 ? 1 : loops;
            t.m_LoopType = loopType;
            return t;
        }
    }
}
