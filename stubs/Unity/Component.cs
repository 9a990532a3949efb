// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (not Unity's code): the lifecycle
// in Unity's order (Awake, OnEnable, Start before the first Update, OnDisable, OnDestroy), coroutines
// and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;

        internal virtual void Attach(GameObject go) { owner = go; }

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.CompareTag(t);

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => owner.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour mb && Engine.constructing == 0 && gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value) mb.Activate(); else mb.Deactivate(false);
                }
            }
        }

        public bool isActiveAndEnabled => !destroyed && enabledField && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledState, started;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        // ---- engine side ----
        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                CallLifecycle("Awake");
            }
            if (destroyed || !enabledField || enabledState || !gameObject.activeInHierarchy) return;
            enabledState = true;
            CallLifecycle("OnEnable");
            if (!started) Engine.QueueStart(this);
        }

        internal void Deactivate(bool objectGoesInactive)
        {
            if (objectGoesInactive) StopAllCoroutines();
            if (!enabledState) return;
            enabledState = false;
            CallLifecycle("OnDisable");
        }

        internal void Teardown()
        {
            Deactivate(true);
            CancelInvoke();
            if (awoken) CallLifecycle("OnDestroy");
        }

        internal void CallStart()
        {
            started = true;
            var m = Messages.Find(GetType(), "Start");
            if (m == null) return;
            Engine.Guard(() =>
            {
                object r = m.Invoke(this, null);
                if (r is IEnumerator routine) StartCoroutine(routine);
            });
        }

        internal void CallLifecycle(string message)
        {
            var m = Messages.Find(GetType(), message);
            if (m == null) return;
            Engine.Guard(() => m.Invoke(this, null));
        }

        internal void CallByName(string method)
        {
            var m = Messages.Find(GetType(), method);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + method + " couldn't be called."); return; }
            Engine.Guard(() =>
            {
                object r = m.Invoke(this, null);
                if (r is IEnumerator routine) StartCoroutine(routine);
            });
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Run(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Messages.Find(GetType(), methodName);
            if (m == null) return null;
            var co = StartCoroutine((IEnumerator)m.Invoke(this, null));
            if (co != null) co.methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Engine.coroutines.Where(c => c.owner == this && c.root == routine).ToArray()) co.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in Engine.coroutines.Where(c => c.owner == this && c.methodName == methodName).ToArray()) co.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines.Where(c => ReferenceEquals(c.owner, this)).ToArray()) co.Stop();
        }

        // ---- invoke ----
        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

        /// <summary>
        /// A repeat rate of zero or less gives a single call here, the same as Invoke, whereas
        /// Unity refuses InvokeRepeating with such a rate and reports an error.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invocations.Add(new Invocation { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() => Engine.invocations.RemoveAll(i => ReferenceEquals(i.owner, this));
        public void CancelInvoke(string methodName) => Engine.invocations.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName);
        public bool IsInvoking() => Engine.invocations.Any(i => ReferenceEquals(i.owner, this));
        public bool IsInvoking(string methodName) => Engine.invocations.Any(i => ReferenceEquals(i.owner, this) && i.method == methodName);
    }
}
