// Stand-in for Unity's UnityEngine.Resources, ResourceRequest and TextAsset. Assets are read from the data folder
// that ships with the game: `Resources/` beside the running assembly (src/Resources/ copied to the output). A path
// "A/B" resolves, ignoring case, to Resources/A/B.json, .txt or .bytes. A .json file holding an object is a
// ScriptableObject asset (its class named by a "$type" member, full or short name, or by the type asked for),
// made with ScriptableObject.CreateInstance and filled with Unity's field rules; an engine-object field in it (or in a prefab)
// names another asset by path; a .json file holding "Components" is a prefab (see Prefab). Any file also loads as a TextAsset. A missing ScriptableObject or TextAsset gives
// null; a missing art asset (Sprite, Texture, Material, AudioClip, a prefab GameObject or component...) gives a
// blank placeholder named after the path (a prefab placeholder is outside every scene and wakes only when
// instantiated). Loaded assets are kept, so the same path gives the same object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public byte[] bytes => (byte[])m_bytes.Clone();
        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly string[] s_extensions = { ".json", ".txt", ".bytes" };
        static readonly Dictionary<string, List<Object>> s_cache = new Dictionary<string, List<Object>>();
        static Dictionary<string, Type> s_types;
        static int s_typesFrom;

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        // An engine reset (a new launch): later loads read the files again, while the assets loaded so far stay alive
        // for whoever still holds them (assets outlive scenes). Returns those assets.
        internal static HashSet<Object> Forget()
        {
            lock (s_cache)
            {
                var loaded = new HashSet<Object>(s_cache.Values.SelectMany(list => list));
                s_cache.Clear();
                return loaded;
            }
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            path = Normalize(path);
            lock (s_cache)
            {
                var file = Find(path, false);
                string key = file ?? path.ToLowerInvariant() + "|" + type.FullName;
                if (!s_cache.TryGetValue(key, out var loaded)) s_cache[key] = loaded = new List<Object>();
                var result = loaded.FirstOrDefault(o => o && type.IsInstanceOfType(o));
                if (result == null)
                {
                    result = file != null ? FromFile(file, type) : Placeholder(path, type);
                    if (result != null) loaded.Add(result);
                }
                return result;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var root = Root;
            var dir = Find(Normalize(path), true);
            if (dir == null) return new Object[0];
            return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => s_extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(root, f))
                .Select(f => Load(Path.ChangeExtension(f, null).Replace('\\', '/'), systemTypeInstance))
                .Where(o => o != null && systemTypeInstance.IsInstanceOfType(o)).ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type) };
            EngineLoop.Post(request.Complete);
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            EngineLoop.Post(op.Complete);
            return op;
        }

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        // The file (or folder) for a path, each segment matched ignoring case, an exact match first.
        static string Find(string path, bool folder)
        {
            string current = Root;
            if (!Directory.Exists(current)) return null;
            var parts = path.Length == 0 ? new string[0] : path.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                if (last && !folder)
                {
                    foreach (var ext in s_extensions)
                    {
                        var hit = Entry(current, parts[i] + ext, false);
                        if (hit != null) return hit;
                    }
                    return null;
                }
                current = Entry(current, parts[i], true);
                if (current == null) return null;
            }
            return current;
        }

        static string Entry(string dir, string name, bool folder)
        {
            var exact = Path.Combine(dir, name);
            if (folder ? Directory.Exists(exact) : File.Exists(exact)) return exact;
            var all = folder ? Directory.EnumerateDirectories(dir) : Directory.EnumerateFiles(dir);
            return all.FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
        }

        static Object FromFile(string file, Type type)
        {
            var bytes = File.ReadAllBytes(file);
            var name = Path.GetFileNameWithoutExtension(file);
            if (Path.GetExtension(file).ToLowerInvariant() == ".json" && type != typeof(TextAsset))
            {
                JObject jo = null;
                try { jo = JToken.Parse(new TextAsset(bytes).text) as JObject; }
                catch (JsonException e) { Debug.LogError($"Resources: {file} is not valid JSON: {e.Message}"); }
                var asset = jo != null ? FromJObject(jo, type, name) : null;
                if (asset != null) return asset;
            }
            return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(bytes) { name = name } : null;
        }

        // A ScriptableObject held inline in another asset is part of it: kept with the loaded assets, it outlives a reset as they do.
        internal static Object Inline(JObject jo, Type type)
        {
            var asset = FromJObject(jo, type, type.Name);
            if (asset != null)
                lock (s_cache)
                {
                    if (!s_cache.TryGetValue("|inline", out var inline)) s_cache["|inline"] = inline = new List<Object>();
                    inline.Add(asset);
                }
            return asset;
        }

        // A ScriptableObject described by a JSON object: its class is "$type" or the type asked for. A JSON object with
        // "Components" is a prefab instead (see Prefab), asked for as a GameObject or as one of its components.
        internal static Object FromJObject(JObject jo, Type type, string name)
        {
            if (jo["Components"] is JArray && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                var prefab = Prefab(jo, name, null);
                prefab.m_activeSelf = (bool?)jo["Active"] ?? true;
                // the asset id the editor stores in a networked prefab, which its copies carry
                var identity = prefab.GetComponent<Networking.NetworkIdentity>();
                if (identity != null) identity.SetAssetId(Networking.NetworkHash128.FromName(name));
                return type == typeof(Object) || type == typeof(GameObject) ? prefab : (Object)prefab.GetComponent(type);
            }

            var declared = (string)jo["$type"];
            var concrete = declared != null ? FindType(declared) : type;
            if (concrete == null || !type.IsAssignableFrom(concrete) || concrete.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(concrete))
                return null;
            var create = typeof(ScriptableObject).GetMethods().First(m => m.Name == "CreateInstance" && m.IsGenericMethodDefinition);
            var so = (ScriptableObject)create.MakeGenericMethod(concrete).Invoke(null, null);
            var data = (JObject)jo.DeepClone();
            data.Remove("$type");
            using (var reader = data.CreateReader())
                JsonSerializer.Create(UnityJson.ForResources).Populate(reader, so);
            so.name = name;
            return so;
        }

        // A prefab: {"Layer": 8, "Components": [{"$type": "Soldier", "_field": value, ...}, ...], "Children": [{"Name": "Gun", "Components": ...}]},
        // its components added in order (with the ones they require) and their serialized fields set once its whole tree
        // is built (a field may name an object of that tree: "./Model/Gun"), built outside every scene: it wakes only in
        // the copies Instantiate makes.
        static GameObject Prefab(JObject jo, string name, Transform parent)
        {
            var fields = new List<(Component, JObject)>();
            var go = Build(jo, name, parent, fields);
            var outer = s_prefabRoot;
            s_prefabRoot = go.transform;
            try
            {
                foreach (var (component, data) in fields)
                    using (var reader = data.CreateReader())
                        JsonSerializer.Create(UnityJson.ForResources).Populate(reader, component);
            }
            finally { s_prefabRoot = outer; }
            return go;
        }

        [ThreadStatic] static Transform s_prefabRoot;

        // An engine-object field's value: an asset path, or "./A/B" for an object of the prefab being built ("./A/B#Type":
        // that object's component of the type named, where the field's type would pick another of its components).
        internal static Object Reference(string path, Type type)
        {
            if (!path.StartsWith("./")) return Load(path, type);
            var parts = path.Substring(2).Split('#');
            var t = s_prefabRoot != null ? s_prefabRoot.Find(parts[0]) : null;
            if (t == null) return null;
            if (parts.Length > 1) type = FindType(parts[1]);
            return type == typeof(GameObject) ? t.gameObject : typeof(Transform).IsAssignableFrom(type) ? t : (Object)t.GetComponent(type);
        }

        static GameObject Build(JObject jo, string name, Transform parent, List<(Component, JObject)> fields)
        {
            var go = new GameObject((string)jo["Name"] ?? name, new Transform(), false) { m_activeSelf = parent != null && ((bool?)jo["Active"] ?? true), m_asset = true };
            if (parent != null) go.transform.SetParent(parent, false);
            go.layer = (int?)jo["Layer"] ?? 0;
            var listed = new List<Component>();
            var links = new List<(Component component, string field, string child)>();
            foreach (var part in ((JArray)jo["Components"]).OfType<JObject>())
            {
                var type = FindType((string)part["$type"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Resources: no component type " + part["$type"] + " for prefab " + name); continue; }
                var component = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type) is Component c && c.GetType() == type ? c : go.AddComponent(type);
                listed.Add(component);
                var data = (JObject)part.DeepClone();
                data.Remove("$type");
                fields.Add((component, data));
            }
            // The components wake in the order the prefab lists them (the ones added for [RequireComponent] after them).
            var order = go.m_components.OrderBy(c => c is Transform ? -1 : listed.Contains(c) ? listed.IndexOf(c) : listed.Count).ToList();
            go.m_components.Clear();
            go.m_components.AddRange(order);
            foreach (var child in (jo["Children"] as JArray ?? new JArray()).OfType<JObject>())
                Build(child, (string)child["Name"] ?? "Child", go.transform, fields);
            return go;
        }

        static Type FindType(string name)
        {
            var byName = Type.GetType(name, false);
            if (byName != null) return byName;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_types == null || s_typesFrom != assemblies.Length)
            {
                s_types = new Dictionary<string, Type>();
                s_typesFrom = assemblies.Length;
                foreach (var asm in assemblies)
                {
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types)
                        if (typeof(ScriptableObject).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t))
                        {
                            s_types[t.FullName] = t;
                            if (!s_types.ContainsKey(t.Name)) s_types[t.Name] = t;
                        }
                }
            }
            return s_types.TryGetValue(name, out var found) ? found : null;
        }

        // A blank stand-in for art the data folder does not hold.
        static Object Placeholder(string path, Type type)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type) || typeof(TextAsset).IsAssignableFrom(type)) return null;
            if (type == typeof(Texture)) type = typeof(Texture2D);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var go = new GameObject(name, new Transform(), false) { m_activeSelf = false, m_asset = true };
                var part = type == typeof(GameObject) ? null : typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
                go.m_activeSelf = true;
                return (Object)part ?? go;
            }
            if (type.IsAbstract || type.IsInterface) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
