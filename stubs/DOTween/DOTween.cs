// Stand-in for DOTween (not its code): each tween is an engine-owned coroutine that moves its value
// from the start (read on its first frame) to the end over its duration with the chosen ease, then
// runs OnComplete. DOKill stops the tweens of a target; a tween whose target is destroyed stops.
using System;
using System.Collections;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    /// <summary>
    /// Only these five eases exist here, while DOTween's Ease has many more, such as Linear and the
    /// In and Out variants.
    /// </summary>
    public enum Ease { OutQuad, InOutSine, InOutQuad, InOutCubic, InOutCirc }
    /// <summary>
    /// DOTween also has WorldAxisAdd and LocalAxisAdd; this stub offers only Fast and
    /// FastBeyond360.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }

    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public class Tweener : IEnumerator
    {
        internal readonly Object target;
        readonly float duration;
        Action start;
        readonly Action<float> apply;
        readonly Coroutine coroutine;
        Ease ease = Ease.OutQuad;
        TweenCallback onComplete;
        bool waited;
        float elapsed;

        internal Tweener(Object target, float duration, Action start, Action<float> apply)
        {
            this.target = target; this.duration = duration; this.start = start; this.apply = apply;
            coroutine = Coroutine.Run(null, this);
        }

        public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
        public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

        internal void Kill(bool complete)
        {
            coroutine.Stop();
            if (complete) Finish();
        }

        void Finish()
        {
            start?.Invoke();
            start = null;
            apply(1f);
            onComplete?.Invoke();
        }

        object IEnumerator.Current => null;
        void IEnumerator.Reset() { }

        bool IEnumerator.MoveNext()
        {
            if (!waited) return waited = true; // the settings are chained after creation: start next frame
            if (!ReferenceEquals(target, null) && target == null) return false;
            start?.Invoke();
            start = null;
            elapsed += Time.deltaTime;
            if (elapsed < duration) { apply(Evaluate(ease, elapsed / duration)); return true; }
            Finish();
            return false;
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(null, duration, () => from = getter(), e => setter(Mathf.LerpUnclamped(from, endValue, e)));
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vector(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
        {
            Vector3 from = default;
            return new Tweener(t, duration, () => from = get(), e => set(Vector3.LerpUnclamped(from, end, e)));
        }

        static Tweener Turn(Transform t, float duration, Func<Quaternion> get, Action<Quaternion> set, Quaternion end)
        {
            Quaternion from = default;
            return new Tweener(t, duration, () => from = get(), e => set(Quaternion.SlerpUnclamped(from, end, e)));
        }

        static Tweener Turn(Transform t, float duration, bool local, Vector3 endEuler, RotateMode mode)
        {
            if (mode == RotateMode.Fast)
                return local ? Turn(t, duration, () => t.localRotation, q => t.localRotation = q, Quaternion.Euler(endEuler))
                    : Turn(t, duration, () => t.rotation, q => t.rotation = q, Quaternion.Euler(endEuler));
            return local ? Vector(t, duration, () => t.localEulerAngles, v => t.localEulerAngles = v, endEuler)
                : Vector(t, duration, () => t.eulerAngles, v => t.eulerAngles = v, endEuler);
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) => Vector(t, duration, () => t.position, v => t.position = v, endValue);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) => Vector(t, duration, () => t.localPosition, v => t.localPosition = v, endValue);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => Vector(t, duration, () => t.localScale, v => t.localScale = v, endValue);
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Turn(t, duration, false, endValue, mode);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Turn(t, duration, true, endValue, mode);
        public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration) => Turn(t, duration, () => t.rotation, q => t.rotation = q, endValue);
        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion endValue, float duration) => Turn(t, duration, () => t.localRotation, q => t.localRotation = q, endValue);

        /// <summary>Turns by the given angles on top of whatever else moves the rotation (each frame adds its share).</summary>
        public static Tweener DOBlendableRotateBy(this Transform t, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            float done = 0f;
            return new Tweener(t, duration, null, e => { t.Rotate(byValue * (e - done)); done = e; });
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            int killed = 0;
            foreach (var co in Engine.coroutines.ToArray())
                if (co.root is Tweener tween && ReferenceEquals(tween.target, target)) { tween.Kill(complete); killed++; }
            return killed;
        }
    }
}
