// Stand-in for Unity's UnityEngine.Object (the engine is not rebuilt): instance ids, names, Unity's "fake null"
// for destroyed objects, Instantiate (clones a GameObject tree with its components), deferred Destroy (refused for assets),
// FindObjectOfType(s) and DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int s_nextId;
        int m_instanceId = System.Threading.Interlocked.Increment(ref s_nextId);
        string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_instanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static implicit operator bool(Object exists) => exists is object && !exists.m_destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !(x is object) || x.m_destroyed, yNull = !(y is object) || y.m_destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = Cloner.CloneAsset(original);
                if (copy == null)
                {
                    copy = (Object)original.MemberwiseClone();
                    copy.m_instanceId = System.Threading.Interlocked.Increment(ref s_nextId);
                }
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) { EngineLoop.s_scriptables.Add(so); Lifecycle.Send(so, Lifecycle.Msg.Awake); Lifecycle.Send(so, Lifecycle.Msg.OnEnable); }
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = Cloner.CloneTree(source, map);
            root.name = source.name + "(Clone)";
            var t = root.transform; var st = source.transform;
            bool local = parent != null && !worldStays && !pos.HasValue;
            t.m_localPosition = local ? st.m_localPosition : pos ?? st.position;
            t.m_localRotation = local ? st.m_localRotation : rot ?? st.rotation;
            if (parent != null) t.SetParentInternal(parent, !local);
            Cloner.FinishClone(root, map);
            return original is GameObject ? root : map[original];
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj || IsAsset(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!obj || !allowDestroyingAssets && IsAsset(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        // As Unity: an asset (a loaded prefab or a part of it) is not destroyed at run time.
        static bool IsAsset(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null || !go.m_asset) return false;
            Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name);
            return true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go = go.transform.root.gameObject;
            go.SetSceneRecursive(SceneManagement.SceneManager.DontDestroyScene);
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type).ToArray();

        static IEnumerable<Object> FindAll(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return EngineLoop.s_gameObjects.Where(g => g && g.activeInHierarchy).ToList();
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                var list = new List<Object>();
                foreach (var g in EngineLoop.s_gameObjects.ToArray())
                    if (g && g.activeInHierarchy)
                        foreach (var c in g.m_components)
                            if (type.IsInstanceOfType(c) && c) list.Add(c);
                return list;
            }
            return EngineLoop.s_scriptables.Where(s => s && type.IsInstanceOfType(s)).Cast<Object>().ToList();
        }
    }
}
