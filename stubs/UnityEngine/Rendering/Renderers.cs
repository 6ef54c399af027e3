// Stand-in for Unity's renderers (Renderer, MeshRenderer, SpriteRenderer, LineRenderer) and MeshFilter (nothing is
// drawn): they keep what is set; Renderer.material gives the renderer its own copy of the shared material as the
// engine does, SetPropertyBlock keeps a copy of the block's values; bounds come from the mesh or sprite and the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        readonly MaterialPropertyBlock m_propertyBlock = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) sharedMaterials = new[] { value }; else m_materials[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])(value ?? new Material[0]).Clone();
        }
        public Material material
        {
            get { if (m_materials.Length == 0) sharedMaterials = new[] { new Material((Shader)null) { name = "Default-Material" } }; return Instance(0); }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { var r = new Material[m_materials.Length]; for (int i = 0; i < r.Length; i++) r[i] = Instance(i); return r; }
            set => sharedMaterials = value;
        }

        // The renderer's own copy of a material, made once (a clone of this renderer makes its own).
        Material Instance(int i)
        {
            var m = m_materials[i];
            if (m != null && !ReferenceEquals(m.m_instanceOwner, this))
                m_materials[i] = m = new Material(m) { name = m.name + " (Instance)", m_instanceOwner = this };
            return m;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(m_propertyBlock);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => m_propertyBlock.CopyTo(dest);

        public Bounds bounds
        {
            get
            {
                var local = LocalBounds();
                if (local == null) return new Bounds(transform.position, Vector3.zero);
                Bounds l = local.Value, w = new Bounds(transform.TransformPoint(l.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    w.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? l.max.x : l.min.x, (i & 2) != 0 ? l.max.y : l.min.y, (i & 4) != 0 ? l.max.z : l.min.z)));
                return w;
            }
        }

        internal virtual Bounds? LocalBounds()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : (Bounds?)null;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Bounds? LocalBounds() => sprite != null ? sprite.bounds : (Bounds?)null;
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> m_positions = new List<Vector3>();

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount
        {
            get => m_positions.Count;
            set { while (m_positions.Count < value) m_positions.Add(Vector3.zero); if (m_positions.Count > value) m_positions.RemoveRange(value, m_positions.Count - value); }
        }
        public void SetPosition(int index, Vector3 position) { if (index >= positionCount) positionCount = index + 1; m_positions[index] = position; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            get
            {
                var m = sharedMesh;
                if (m != null && !ReferenceEquals(m.m_instanceOwner, this))
                    sharedMesh = m = new Mesh { name = m.name + " Instance", uv = m.uv, bounds = m.bounds, m_instanceOwner = this };
                return m;
            }
            set => sharedMesh = value;
        }
    }
}
