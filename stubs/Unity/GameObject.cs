// Stand-in for UnityEngine.GameObject (not Unity's code): components, active state, tags, scenes,
// the lifecycle calls on activation and deactivation, and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownScene;
        bool active = true;
        Transform ownTransform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            ownScene = SceneManager.SceneForNewObjects();
            Engine.gameObjects.Add(this);
            bool rect = types.Contains(typeof(RectTransform));
            ownTransform = rect ? new RectTransform() : new Transform();
            ownTransform.Attach(this);
            components.Add(ownTransform);
            foreach (var t in types) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => ownTransform;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => transform.root.gameObject.ownScene;
        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !scene.IsValid()) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.active) return false;
                return true;
            }
        }

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            if (Engine.constructing > 0) return;
            if (!was && activeInHierarchy) RunActivation();
            else if (was && !activeInHierarchy) RunDeactivation();
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return ReplaceTransform();
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = NewComponent(type);
            c.Attach(this);
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.Register(mb);
                if (Engine.constructing == 0 && activeInHierarchy) mb.Activate();
            }
            return c;
        }

        /// <summary>A script without a parameterless constructor is made without running its own (its bases' run).</summary>
        static Component NewComponent(Type type)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (type.GetConstructor(any, Type.EmptyTypes) != null) return (Component)Activator.CreateInstance(type, true);
            var c = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            Type t = type.BaseType;
            while (t.GetConstructor(any, Type.EmptyTypes) == null) t = t.BaseType;
            t.GetConstructor(any, Type.EmptyTypes).Invoke(c, null);
            return (Component)c;
        }

        Component ReplaceTransform()
        {
            if (ownTransform is RectTransform r) return r;
            var rect = new RectTransform();
            rect.TakeOver(ownTransform);
            rect.Attach(this);
            components[components.IndexOf(ownTransform)] = rect;
            ownTransform.destroyed = true;
            ownTransform = rect;
            return rect;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
            => Tree(includeInactive).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy && t.gameObject.scene.IsValid()) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        /// <summary>
        /// The includeInactive argument is ignored here, so components of inactive ancestors are
        /// always collected. Unity leaves out inactive objects when it is false.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>This object and its descendants, depth first (only active ones unless asked).</summary>
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && scene.IsValid()) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1);
                    if (m == null) continue;
                    any = true;
                    Engine.Guard(() => m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value }));
                    break;
                }
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            var live = Engine.gameObjects.Where(g => g.activeInHierarchy).ToArray();
            if (!name.Contains('/')) return live.FirstOrDefault(g => g.name == name);
            string path = name.TrimStart('/');
            return live.FirstOrDefault(g => name.StartsWith("/") ? g.transform.Path() == path
                : g.transform.Path() == path || g.transform.Path().EndsWith("/" + path));
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// Any tag string is accepted, so a tag that is not defined gives an empty array here, and
        /// null from the two single-object finders above. Unity throws a UnityException for an
        /// undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.gameObjects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        // ---- lifecycle (engine side) ----
        internal void RunActivation()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
            {
                if (!activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) mb.Activate();
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.RunActivation();
        }

        internal void RunDeactivation()
        {
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.RunDeactivation();
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) mb.Deactivate(true);
        }

        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) mb.Teardown();
            components.Remove(c);
            c.destroyed = true;
            if (c is MonoBehaviour m) Engine.behaviours.Remove(m);
        }

        /// <summary>Disables, then destroys, every script of the tree before any object of it is gone, as Unity does.</summary>
        internal void DestroyTree()
        {
            if (destroyed) return;
            var tree = Tree(true).ToArray();
            var scripts = tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
            foreach (var mb in scripts) mb.Deactivate(true);
            foreach (var mb in scripts) { mb.Teardown(); Engine.behaviours.Remove(mb); }
            transform.SetParent(null, false);
            foreach (var g in tree)
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
                Engine.gameObjects.Remove(g);
            }
        }

        internal void MoveToScene(Scene target)
        {
            bool was = activeInHierarchy;
            ownScene = target;
            if (Engine.constructing > 0) return;
            if (!was && activeInHierarchy) RunActivation();
            else if (was && !activeInHierarchy) RunDeactivation();
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map, Transform parent)
        {
            var copy = new GameObject(name);
            map[this] = copy;
            copy.active = active; copy.tag = tag; copy.layer = layer;
            if (transform is RectTransform) copy.AddComponent(typeof(RectTransform));
            copy.transform.CopyLocal(transform);
            map[transform] = copy.transform;
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var c in components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = NewComponent(c.GetType());
                cc.Attach(copy);
                copy.components.Add(cc);
                if (cc is MonoBehaviour mb) { Engine.Register(mb); mb.enabledField = ((Behaviour)c).enabled; }
                else if (cc is Behaviour b) b.enabledField = ((Behaviour)c).enabled;
                map[c] = cc;
            }
            foreach (var child in transform.children) child.gameObject.CloneTree(map, copy.transform);
            return copy;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
        public RequireComponent(Type a, Type b, Type c) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
    }
}
