// Stand-in for Unity's UnityEngine.Transform (the engine is not rebuilt): a real parent/child hierarchy with
// local position/rotation/scale and the world-space math derived from them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        protected internal Transform() { }

        public bool hasChanged { get; set; }
        void Changed() { hasChanged = true; }

        public Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; Changed(); } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; Changed(); } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; Changed(); } }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 localToWorldMatrix =>
            m_parent == null ? Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale)
                             : m_parent.localToWorldMatrix * Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        // ---- space conversion ----
        public Vector3 TransformPoint(Vector3 position)
        {
            for (var t = this; t != null; t = t.m_parent)
                position = t.m_localPosition + t.m_localRotation * Vector3.Scale(t.m_localScale, position);
            return position;
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (m_parent != null) position = m_parent.InverseTransformPoint(position);
            return Vector3.Scale(Inv(m_localScale), Quaternion.Inverse(m_localRotation) * (position - m_localPosition));
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 TransformVector(Vector3 vector)
        {
            for (var t = this; t != null; t = t.m_parent) vector = t.m_localRotation * Vector3.Scale(t.m_localScale, vector);
            return vector;
        }
        static Vector3 Inv(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

        // ---- movement ----
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(Vector3 axis, float angle) => localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent) return;
            for (var p = parent; p != null; p = p.m_parent) if (p == this) { Debug.LogError("Cannot parent a transform to its own child"); return; }
            var go = m_gameObject;
            bool was = go.activeInHierarchy;
            SetParentInternal(parent, worldPositionStays);
            Lifecycle.HierarchyChanged(go, was);
        }
        internal void SetParentInternal(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale; Quaternion r = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
                m_gameObject.SetSceneRecursive(parent.m_gameObject.m_sceneHandle);
            }
            if (worldPositionStays)
            {
                position = p; rotation = r;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                m_localScale = Vector3.Scale(s, Inv(ps));
            }
            Changed();
        }
        public void DetachChildren()
        {
            foreach (var c in m_children.ToArray()) c.SetParent(null, true);
        }
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_parent) if (t == parent) return true;
            return false;
        }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.m_children) if (c.m_gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public int GetSiblingIndex() => Siblings().IndexOf(this);
        internal List<Transform> Siblings() => m_parent != null ? m_parent.m_children : RootSiblings();
        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            var list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        List<Transform> RootSiblings()
        {
            var list = new List<Transform>();
            foreach (var g in EngineLoop.s_gameObjects)
                if (!g.m_destroyed && g.m_transform.m_parent == null && g.m_sceneHandle == m_gameObject.m_sceneHandle) list.Add(g.m_transform);
            return list;
        }
    }
}
