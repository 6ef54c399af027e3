// Stand-in for the Unity engine's script messaging (the engine is not rebuilt): finds Awake/OnEnable/Start/
// Update/... on a script's type by reflection (cached per type) and calls them, logging exceptions; walks a
// hierarchy on activation changes; and copies components for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationFocus, OnApplicationQuit }
        static readonly Dictionary<Type, MethodInfo[]> s_cache = new Dictionary<Type, MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo[] For(Type type)
        {
            lock (s_cache)
            {
                if (s_cache.TryGetValue(type, out var found)) return found;
                var names = (Msg[])Enum.GetValues(typeof(Msg));
                var methods = new MethodInfo[names.Length];
                foreach (var msg in names)
                {
                    var args = msg == Msg.OnApplicationPause || msg == Msg.OnApplicationFocus ? new[] { typeof(bool) } : Type.EmptyTypes;
                    for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && methods[(int)msg] == null; t = t.BaseType)
                        methods[(int)msg] = t.GetMethod(msg.ToString(), Flags, null, args, null);
                }
                return s_cache[type] = methods;
            }
        }

        internal static bool Has(Object o, Msg msg) => For(o.GetType())[(int)msg] != null;

        internal static void Send(Object o, Msg msg, object arg = null)
        {
            var m = For(o.GetType())[(int)msg];
            if (m == null) return;
            try
            {
                var result = m.Invoke(o, arg == null ? null : new[] { arg });
                if (msg == Msg.Start && result is IEnumerator e && o is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, o); }
        }

        // Awake (once) then OnEnable for a component on an object that is active in the hierarchy.
        internal static void Awaken(Component c)
        {
            if (c.m_destroyed) return;
            if (!c.m_awoken) { c.m_awoken = true; if (c is MonoBehaviour) Send(c, Msg.Awake); }
            if (c is Behaviour b && b.m_enabled && !b.m_onEnabled && !b.m_destroyed && b.m_gameObject.activeInHierarchy)
            {
                b.m_onEnabled = true;
                if (b is MonoBehaviour) Send(b, Msg.OnEnable);
            }
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive) Activate(go);
            else if (!now && wasActive) Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Awaken(c);
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) Activate(child.m_gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c is Behaviour b && b.m_onEnabled)
                {
                    b.m_onEnabled = false;
                    if (b is MonoBehaviour) Send(b, Msg.OnDisable);
                }
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) Deactivate(child.m_gameObject);
        }
    }

    // Instantiate's copy: a new GameObject tree with new components whose fields are copied from the original
    // (Unity's serialization rules for the game's fields: public or [SerializeField]; every field of the
    // stand-ins), references into the original tree remapped to the clone, arrays/lists/serializable classes copied.
    internal static class Cloner
    {
        static readonly Assembly s_stubs = typeof(Object).Assembly;
        static readonly Type[] s_core = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var st = src.m_transform;
            var t = (Transform)Activator.CreateInstance(st.GetType(), true);
            var go = new GameObject(src.name, t, false) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            go.m_activeSelf = src.m_activeSelf;
            t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
            map[src] = go; map[st] = t;
            foreach (var c in src.m_components.Skip(1))
            {
                if (c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in st.m_children)
            {
                var cc = CloneTree(child.m_gameObject, map);
                cc.m_transform.m_parent = t;
                t.m_children.Add(cc.m_transform);
            }
            return go;
        }

        internal static void FinishClone(GameObject root, Dictionary<Object, Object> map)
        {
            foreach (var pair in map)
                if (pair.Key is Component c)
                {
                    CopyFields(c, pair.Value, c.GetType(), map, 0);
                    if (c is Behaviour b) ((Behaviour)pair.Value).m_enabled = b.m_enabled;
                }
            foreach (var pair in map)
            {
                if (pair.Value is GameObject g)
                {
                    g.m_sceneHandle = root.m_transform.m_parent != null ? root.m_transform.m_parent.m_gameObject.m_sceneHandle : SceneManagement.SceneManager.TargetSceneHandle;
                    EngineLoop.s_gameObjects.Add(g);
                }
                else if (pair.Value is MonoBehaviour mb) EngineLoop.s_behaviours.Add(mb);
            }
            foreach (var pair in map)
                if (pair.Value is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            if (root.activeInHierarchy) Lifecycle.HierarchyChanged(root, false);
        }

        // A non-GameObject asset (ScriptableObject, ...) built by its parameterless constructor, fields copied.
        internal static Object CloneAsset(Object original)
        {
            var type = original.GetType();
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var copy = (Object)Activator.CreateInstance(type, true);
            CopyFields(original, copy, type, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy }, 0);
            (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return copy;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && Array.IndexOf(s_core, t) < 0 && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && t.Assembly != s_stubs) continue;
                    if (t.Assembly != s_stubs && ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: case Delegate _: return v;
            }
            var type = v.GetType();
            if (type.IsValueType || depth > 7) return v;
            if (v is Array a)
            {
                var et = type.GetElementType();
                if (a.Rank > 1 || et.IsValueType || et == typeof(string)) return a.Clone();
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dict = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)v) dict[e.Key] = CopyValue(e.Value, map, depth + 1);
                return dict;
            }
            var asm = type.Assembly.GetName().Name;
            bool own = type.IsDefined(typeof(SerializableAttribute), false) && !asm.StartsWith("System") && !asm.StartsWith("Newtonsoft") && asm != "netstandard";
            if (!own || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return v;
            var clone = Activator.CreateInstance(type, true);
            CopyFields(v, clone, type, map, depth + 1);
            return clone;
        }
    }
}
