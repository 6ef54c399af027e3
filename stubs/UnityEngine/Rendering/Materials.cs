// Stand-in for Unity's UnityEngine.Shader and Material (nothing is drawn): Shader.PropertyToID gives a stable id
// per name; a Material keeps every property set on it by id, so Get* and HasProperty answer what was set; a
// MaterialPropertyBlock keeps a renderer's own property values by id, leaving its material as it is.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name ?? "", out int id)) s_ids[name ?? ""] = id = s_ids.Count + 1;
                return id;
            }
        }

        public static Shader Find(string name)
        {
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> m_props = new Dictionary<int, object>();
        object m_propsOwner;
        internal Renderer m_instanceOwner;

        Material() : this((Shader)null) { }
        public Material(Shader shader) { this.shader = shader; m_propsOwner = this; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_props = new Dictionary<int, object>(source.m_props);
            m_propsOwner = this;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        // A clone made by Object.Instantiate shares the dictionary until it first writes.
        void Own()
        {
            if (ReferenceEquals(m_propsOwner, this)) return;
            m_props = new Dictionary<int, object>(m_props);
            m_propsOwner = this;
        }
        void Set(int id, object value) { Own(); m_props[id] = value; }
        T Get<T>(int id) => m_props.TryGetValue(id, out var v) && v is T t ? t : default;

        public Color color { get => m_props.ContainsKey(Shader.PropertyToID("_Color")) ? GetColor("_Color") : Color.white; set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

        public bool HasProperty(int nameID) => m_props.ContainsKey(nameID);

        public void SetColor(string name, Color value) => Set(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public void SetFloat(string name, float value) => Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);
        public void SetTexture(string name, Texture value) => Set(Shader.PropertyToID(name), value);
        Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public void SetTextureOffset(string name, Vector2 value) => Set(Shader.PropertyToID(name + "_ST.offset"), value);
        Vector2 GetTextureOffset(string name) => Get<Vector2>(Shader.PropertyToID(name + "_ST.offset"));
        public void SetTextureScale(string name, Vector2 value) => Set(Shader.PropertyToID(name + "_ST.scale"), value);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> m_props = new Dictionary<int, object>();

        public void Clear() => m_props.Clear();
        public void SetColor(string name, Color value) => m_props[Shader.PropertyToID(name)] = value;

        internal void CopyTo(MaterialPropertyBlock dest)
        {
            dest.Clear();
            foreach (var p in m_props) dest.m_props[p.Key] = p.Value;
        }
    }
}
