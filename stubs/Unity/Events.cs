// Stand-in for UnityEngine.Events (not Unity's code): UnityAction delegates and UnityEvents with
// runtime listeners and persistent calls (the calls a scene file wires to a target's method, which
// Instantiate remaps to the copy).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase : ICloneableField
    {
        internal List<(Object target, string method, object argument)> persistent = new List<(Object, string, object)>();
        internal readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>Wires a call as a scene file does: target's method, with a fixed argument or the event's own.</summary>
        public void AddPersistentCall(Object target, string methodName, object argument = null) => persistent.Add((target, methodName, argument));

        public int GetPersistentEventCount() => persistent.Count;
        public string GetPersistentMethodName(int index) => persistent[index].method;
        public Object GetPersistentTarget(int index) => persistent[index].target;
        public void RemoveAllListeners() => listeners.Clear();

        protected void AddDelegate(Delegate d) => listeners.Add(d);
        protected void RemoveDelegate(Delegate d) => listeners.Remove(d);

        protected void InvokeAll(object[] args)
        {
            foreach (var (target, method, argument) in persistent.ToArray())
            {
                if (target == null) continue;
                var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == method).ToArray();
                // The overload is picked by parameter count alone: the first one-parameter method
                // when a fixed argument is set, otherwise one whose count matches the event's, or
                // else a parameterless one. Unity resolves the method by its argument types
                // instead.
                var call = argument != null ? methods.FirstOrDefault(m => m.GetParameters().Length == 1)
                    : methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (call == null) { Debug.LogError("UnityEvent: no method " + method + " on " + target.name); continue; }
                object[] callArgs = call.GetParameters().Length == 0 ? null : argument != null ? new[] { argument } : args;
                Engine.Guard(() => call.Invoke(target, callArgs));
            }
            foreach (var d in listeners.ToArray()) Engine.Guard(() => d.DynamicInvoke(args));
        }

        object ICloneableField.CloneWith(Func<object, object> cloneValue)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistent = persistent.Select(p => ((Object)cloneValue(p.target), p.method, p.argument)).ToList();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() => InvokeAll(new object[0]);
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 });
    }
}
