// Stand-in for Unity's coroutines and yield instructions (not Unity's code): nested IEnumerators and
// Coroutine objects, yield return null, WaitForSeconds (game time), WaitForSecondsRealtime, WaitUntil,
// WaitWhile, WaitForEndOfFrame, AsyncOperation and CustomYieldInstruction.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// No case in Step handles this type, so it falls to the default and the coroutine resumes in
    /// the next frame after Update, not after the fixed update as in Unity.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public float waitTime { get; set; }
        /// <summary>
        /// The end time is fixed here when the object is built, and waitTime is never read again,
        /// so changing waitTime afterwards does not change the wait; Unity takes the end time from
        /// waitTime when the coroutine first checks it.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Engine.RealTime + time; }
        public override bool keepWaiting => Engine.RealTime < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>An operation that finishes over frames; completed runs on the main thread.</summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;
        internal float progressValue;

        public bool isDone { get; private set; }
        public virtual float progress => isDone ? 1f : progressValue;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }

        /// <summary>Marks the operation done and runs its completed handlers (main thread).</summary>
        internal void Finish()
        {
            if (isDone) return;
            isDone = true;
            var handlers = completedHandlers;
            completedHandlers = null;
            if (handlers != null)
                foreach (Action<AsyncOperation> h in handlers.GetInvocationList()) Engine.Guard(() => h(this));
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        int steppedFrame = -1;
        internal bool atEndOfFrame;
        internal bool done;

        Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

        internal void Stop()
        {
            done = true;
            Engine.coroutines.Remove(this);
        }

        bool Ready()
        {
            switch (waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine co: return co.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Resumes the coroutine if what it waits on is over (called by the frame loop).</summary>
        internal void Tick()
        {
            if (done) return;
            if (!ReferenceEquals(owner, null) && (owner.destroyed || !owner.gameObject.activeInHierarchy)) { Stop(); return; }
            if (!atEndOfFrame && steppedFrame == Time.frameCount) return;
            if (!Ready()) return;
            Step();
        }

        void Step()
        {
            steppedFrame = Time.frameCount;
            atEndOfFrame = false;
            waitingOn = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case null: return;
                    case WaitForEndOfFrame _: atEndOfFrame = true; return;
                    case WaitForSeconds w: waitingOn = w; resumeAt = Time.time + w.seconds; return;
                    case Coroutine co: if (!co.done) { waitingOn = co; return; } continue;
                    case AsyncOperation op: if (!op.isDone) { waitingOn = op; return; } continue;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return;
                }
            }
            Stop();
        }
    }
}
