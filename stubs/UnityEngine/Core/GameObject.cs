// Stand-in for Unity's UnityEngine.GameObject (the engine is not rebuilt): components, active state with
// OnEnable/OnDisable across the hierarchy, tags, layers, the owning scene and the static finders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal int m_sceneHandle;
        internal bool m_asset; // a prefab asset (Resources), outside every scene
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Transform()) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, Transform transform, bool register = true)
        {
            this.name = name;
            m_transform = transform;
            transform.m_gameObject = this;
            m_components.Add(transform);
            if (register) Register();
        }
        internal void Register()
        {
            m_sceneHandle = SceneManagement.SceneManager.TargetSceneHandle;
            EngineLoop.s_gameObjects.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get => m_tag; set => m_tag = value; }
        public bool CompareTag(string tag) => m_tag == tag;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(m_sceneHandle);

        internal void SetSceneRecursive(int handle)
        {
            m_sceneHandle = handle;
            foreach (var c in m_transform.m_children) c.gameObject.SetSceneRecursive(handle);
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Lifecycle.HierarchyChanged(this, was);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        [ThreadStatic] static HashSet<Type> s_addingSet;
        static HashSet<Type> s_adding => s_addingSet ??= new HashSet<Type>();

        public Component AddComponent(Type componentType)
        {
            if (m_destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (typeof(Transform).IsAssignableFrom(componentType)) return ReplaceTransform(componentType);
            s_adding.Add(componentType); // components that require each other: each is added once
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null && !s_adding.Contains(r)) AddComponent(r);
            s_adding.Remove(componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.s_behaviours.Add(mb);
            if (activeInHierarchy) Lifecycle.Awaken(c);
            return c;
        }

        Component ReplaceTransform(Type type)
        {
            var old = m_transform;
            if (old.GetType() == type) return old;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.m_localPosition = old.m_localPosition; t.m_localRotation = old.m_localRotation; t.m_localScale = old.m_localScale;
            t.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            t.m_children.AddRange(old.m_children);
            foreach (var c in t.m_children) c.m_parent = t;
            old.m_children.Clear(); old.m_parent = null;
            m_components[0] = t; m_transform = t;
            old.m_destroyed = true;
            return t;
        }

        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed);
        public Component GetComponent(string type) => m_components.FirstOrDefault(c => !c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => Each(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => Each(type).ToArray();
        internal IEnumerable<Component> Each(Type type) => m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed);

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(InChildren(typeof(T), includeInactive).Cast<T>());
        }
        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in Each(type)) yield return c;
            foreach (var child in m_transform.m_children.ToArray())
                foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type) => InParent(type, false).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParent(typeof(T), includeInactive).Cast<T>().ToArray();
        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.Each(type)) yield return c;
        }

        // ---- finders ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/');
                int slash = parts.IndexOf('/');
                string first = slash < 0 ? parts : parts.Substring(0, slash);
                foreach (var g in Active().Where(g => g.transform.m_parent == null && g.name == first))
                {
                    var t = slash < 0 ? g.transform : g.transform.Find(parts.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                if (!name.StartsWith("/"))
                    foreach (var g in Active())
                    {
                        var t = g.transform.Find(name);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return Active().FirstOrDefault(g => g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => Active().FirstOrDefault(g => g.m_tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Active().Where(g => g.m_tag == tag).ToArray();
        static IEnumerable<GameObject> Active() => EngineLoop.s_gameObjects.ToArray().Where(g => g.activeInHierarchy);
    }
}
