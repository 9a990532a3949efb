// Stand-in for Animancer (not its code): layers of states that play clips by the engine's clock.
// Playing a state fades it to weight 1 and the layer's others to 0 (at a fixed speed: a full fade
// takes the fade duration); a state faded out stops and rewinds. A state's time runs past its
// clip's length (the clip holds its last frame); its end event runs every frame once the
// normalized time reaches the event's time (1 when unset). Playing clears the layer's events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Animancer
{
    public enum FadeMode { FixedSpeed }

    /// <summary>
    /// Only the clip and fade duration are kept here, and playing a transition sets nothing else on
    /// the state. An Animancer ClipTransition also applies its speed, start time and events when it
    /// is played.
    /// </summary>
    [Serializable]
    public class ClipTransition
    {
        [SerializeField] AnimationClip _Clip;
        [SerializeField] float _FadeDuration = 0.25f;

        public AnimationClip Clip { get => _Clip; set => _Clip = value; }
        public float FadeDuration => _FadeDuration;
        public string Name => Clip != null ? Clip.name : null;
    }

    public struct AnimancerEvent
    {
        internal readonly float normalizedTime;
        internal readonly Action callback;

        public AnimancerEvent(float normalizedTime, Action callback) { this.normalizedTime = normalizedTime; this.callback = callback; }

        public class Sequence
        {
            public AnimancerEvent EndEvent { get; set; } = new AnimancerEvent(float.NaN, null);
            public Action OnEnd { get => EndEvent.callback; set => EndEvent = new AnimancerEvent(EndEvent.normalizedTime, value); }
        }
    }

    public static class Easing
    {
        public enum Function { SineInOut }

        internal static Func<float, float> Get(Function function) => t => -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f; // SineInOut
    }

    public static class CustomFade
    {
        /// <summary>Eases the fades now running on the state's layer (the state's and those fading out).</summary>
        public static void Apply(AnimancerState state, Easing.Function function)
        {
            foreach (var s in state.layer.states) s.ease = Easing.Get(function);
        }
    }

    public class AnimancerState
    {
        internal readonly AnimancerLayer layer;
        internal AnimancerEvent.Sequence events;
        internal Func<float, float> ease;
        internal bool isPlaying;
        internal float time, weight;
        float fadeFrom, fadeTo, fadeElapsed, fadeTime;

        internal AnimancerState(AnimancerLayer layer, AnimationClip clip) { this.layer = layer; Clip = clip; }

        public AnimationClip Clip { get; }
        public bool ApplyFootIK { get; set; }
        public AnimancerEvent.Sequence Events => events ??= new AnimancerEvent.Sequence();
        internal float NormalizedTime => time / Clip.length;

        internal void StartFade(float to, float duration)
        {
            fadeFrom = weight; fadeTo = to; fadeElapsed = 0f; ease = null;
            fadeTime = duration * Mathf.Abs(to - weight);
            if (fadeTime <= 0f) SetWeight(to);
        }

        void SetWeight(float w)
        {
            weight = w;
            fadeTime = 0f;
            if (w == 0f) { isPlaying = false; time = 0f; }
        }

        internal void Update(float deltaTime)
        {
            if (isPlaying) time += deltaTime;
            if (fadeTime > 0f)
            {
                fadeElapsed += deltaTime;
                float t = Mathf.Clamp01(fadeElapsed / fadeTime);
                if (t >= 1f) SetWeight(fadeTo);
                else weight = Mathf.LerpUnclamped(fadeFrom, fadeTo, ease != null ? ease(t) : t);
            }
            if (!isPlaying || events == null || events.EndEvent.callback == null) return;
            float end = float.IsNaN(events.EndEvent.normalizedTime) ? 1f : events.EndEvent.normalizedTime;
            if (NormalizedTime >= end) events.EndEvent.callback();
        }
    }

    public class AnimancerLayer
    {
        internal readonly List<AnimancerState> states = new List<AnimancerState>();

        internal AnimancerLayer(float weight) { Weight = weight; }

        public float Weight { get; set; }
        public bool IsAdditive { get; set; }
        public bool ApplyFootIK { get; set; }
        public AnimancerState CurrentState { get; private set; }

        internal AnimancerState GetOrCreateState(AnimationClip clip)
        {
            if (clip == null) throw new ArgumentNullException(nameof(clip));
            var state = states.Find(s => s.Clip == clip);
            if (state == null) states.Add(state = new AnimancerState(this, clip));
            return state;
        }

        public AnimancerState Play(ClipTransition transition) => Play(transition.Clip, transition.FadeDuration);
        public AnimancerState Play(ClipTransition transition, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed) => Play(transition.Clip, fadeDuration);

        public AnimancerState Play(AnimationClip clip, float fadeDuration = 0f, FadeMode mode = FadeMode.FixedSpeed)
        {
            var target = GetOrCreateState(clip);
            if (Weight == 0f) Weight = 1f;
            CurrentState = target;
            target.isPlaying = true;
            foreach (var s in states)
            {
                s.events = null;
                s.StartFade(s == target ? 1f : 0f, fadeDuration);
            }
            return target;
        }

        internal void Update(float deltaTime)
        {
            foreach (var s in states.ToArray()) s.Update(deltaTime);
        }
    }

    public class AnimancerLayerList
    {
        readonly List<AnimancerLayer> layers = new List<AnimancerLayer>();

        /// <summary>Layers are made as they are asked for; layer 0 starts at weight 1, the others at 0.</summary>
        public AnimancerLayer this[int index]
        {
            get
            {
                while (layers.Count <= index) layers.Add(new AnimancerLayer(layers.Count == 0 ? 1f : 0f));
                return layers[index];
            }
        }

        internal void Update(float deltaTime)
        {
            foreach (var layer in layers.ToArray()) layer.Update(deltaTime);
        }
    }

    public class AnimancerPlayable
    {
        public bool ApplyFootIK { get; set; }
        internal readonly AnimancerLayerList layers = new AnimancerLayerList();
        internal readonly StateDictionary states;

        internal AnimancerPlayable() { states = new StateDictionary(layers); }

        public class StateDictionary
        {
            readonly AnimancerLayerList layers;
            internal StateDictionary(AnimancerLayerList layers) { this.layers = layers; }

            public AnimancerState Current => layers[0].CurrentState;
            public AnimancerState GetOrCreate(ClipTransition transition) => layers[0].GetOrCreateState(transition.Clip);
        }
    }

    public class AnimancerComponent : MonoBehaviour
    {
        AnimancerPlayable playable;

        public AnimancerPlayable Playable => playable ??= new AnimancerPlayable();
        public AnimancerLayerList Layers => Playable.layers;
        public AnimancerPlayable.StateDictionary States => Playable.states;

        /// <summary>
        /// Only stored: this stub never poses the Animator, so state times and weights, layer
        /// weights, and the additive and foot IK settings change no pose. Animancer plays its clips
        /// through this Animator.
        /// </summary>
        public Animator Animator { get; set; }

        public AnimancerState Play(ClipTransition transition) => Layers[0].Play(transition);

        void Update() => Playable.layers.Update(Time.deltaTime);
    }
}
