// Stand-in for Unity's UnityEngine.Physics queries and RaycastHit (the engine's physics
// is not run): casts and overlaps are real but simple tests against the enabled colliders of active GameObjects
// (box, sphere and capsule shapes from each collider and its transform), filtered by layer mask (1 << layer)
// and sorted by distance; a ray ignores colliders it starts inside, as the engine's does. No simulation; the
// trigger and collision messages are in Contacts.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    // A convex shape in world space: a core (point, segment a..b, or box centred on a) grown by a radius.
    internal struct PhysShape
    {
        public Vector3 a, b, half;
        public Quaternion rot;
        public bool box;
        public float radius;

        public static PhysShape Point(Vector3 p, float r) => new PhysShape { a = p, b = p, radius = r, rot = Quaternion.identity };
        public static PhysShape Segment(Vector3 p, Vector3 q, float r) => new PhysShape { a = p, b = q, radius = r, rot = Quaternion.identity };
        public static PhysShape Box(Vector3 c, Quaternion rot, Vector3 half) => new PhysShape { a = c, b = c, rot = rot, half = half, box = true };

        public Vector3 Center => (a + b) * 0.5f;
        public float Reach => (box ? half.magnitude : (b - a).magnitude * 0.5f) + radius;
        public PhysShape Moved(Vector3 d) { var s = this; s.a += d; s.b += d; return s; }

        public Vector3 CoreClosest(Vector3 p)
        {
            if (box)
            {
                var l = Quaternion.Inverse(rot) * (p - a);
                l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                return a + rot * l;
            }
            var ab = b - a;
            float len = ab.sqrMagnitude;
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        public Bounds Bounds
        {
            get
            {
                if (!box) { var bb = new Bounds(a, Vector3.zero); bb.Encapsulate(b); bb.extents += Vector3.one * radius; return bb; }
                Vector3 ex = rot * new Vector3(half.x, 0, 0), ey = rot * new Vector3(0, half.y, 0), ez = rot * new Vector3(0, 0, half.z);
                return new Bounds(a, 2f * new Vector3(Math.Abs(ex.x) + Math.Abs(ey.x) + Math.Abs(ez.x),
                    Math.Abs(ex.y) + Math.Abs(ey.y) + Math.Abs(ez.y), Math.Abs(ex.z) + Math.Abs(ey.z) + Math.Abs(ez.z)));
            }
        }

        // Distance between two shapes (negative or zero when they overlap), by alternating projection of the cores.
        public static float Distance(PhysShape s, PhysShape t, out Vector3 onS, out Vector3 onT)
        {
            Vector3 q = s.Center, p = t.CoreClosest(q);
            for (int i = 0; i < 48; i++)
            {
                var q2 = s.CoreClosest(p);
                var p2 = t.CoreClosest(q2);
                bool done = (q2 - q).sqrMagnitude < 1e-12f && (p2 - p).sqrMagnitude < 1e-12f;
                q = q2; p = p2;
                if (done) break;
            }
            var d = q - p;
            float len = d.magnitude;
            var n = len > 1e-6f ? d / len : Vector3.zero;
            onS = q - n * s.radius;
            onT = p + n * t.radius;
            return len - s.radius - t.radius;
        }

        public static float Distance(PhysShape s, PhysShape t) => Distance(s, t, out _, out _);

        // First distance along dir (within max) at which s touches t; -1 when it never does.
        public static float Sweep(PhysShape s, Vector3 dir, float max, PhysShape t)
        {
            const float eps = 1e-5f;
            if (Distance(s, t) <= eps) return 0f;
            float hi = Math.Min(max, Vector3.Dot(t.Center - s.Center, dir) + t.Reach + s.Reach);
            if (!(hi > 0f)) return -1f;
            float lo = 0f, l = 0f, h = hi;
            for (int i = 0; i < 60; i++)
            {
                float m1 = l + (h - l) / 3f, m2 = h - (h - l) / 3f;
                if (Distance(s.Moved(dir * m1), t) < Distance(s.Moved(dir * m2), t)) h = m2; else l = m1;
            }
            float m = (l + h) * 0.5f;
            if (Distance(s.Moved(dir * m), t) > eps) return -1f;
            h = m;
            for (int i = 0; i < 40; i++)
            {
                float mid = (lo + h) * 0.5f;
                if (Distance(s.Moved(dir * mid), t) <= eps) h = mid; else lo = mid;
            }
            return h;
        }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~4;
        public const int AllLayers = ~0;

        // The layer collision matrix: every layer collides with every layer until told otherwise.
        static readonly bool[,] s_ignoredLayers = new bool[32, 32];
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) =>
            s_ignoredLayers[layer1, layer2] = s_ignoredLayers[layer2, layer1] = ignore;
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_ignoredLayers[layer1, layer2];

        // The colliders' shapes follow their transforms at once here, so there is nothing to sync.
        public static void SyncTransforms() { }

        static IEnumerable<Collider> Candidates(int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        static RaycastHit[] Cast(PhysShape s, Vector3 direction, float maxDistance, int layerMask, bool isRay)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask))
            {
                var t = c.WorldShape();
                float d = PhysShape.Sweep(s, dir, maxDistance, t);
                if (d < 0f || (isRay && d == 0f)) continue;
                var hit = new RaycastHit { m_Collider = c, distance = d };
                if (d > 0f)
                {
                    PhysShape.Distance(s.Moved(dir * d), t, out _, out var p);
                    PhysShape.Distance(s.Moved(dir * Math.Max(0f, d - 0.01f)), t, out var before, out var surf);
                    var n = (before - surf).normalized;
                    hit.point = p;
                    hit.normal = n == Vector3.zero ? -dir : n;
                }
                else hit.normal = -dir;
                hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static Collider[] Overlap(PhysShape s, int layerMask) =>
            Candidates(layerMask).Select(c => (c, d: PhysShape.Distance(s, c.WorldShape())))
                .Where(x => x.d <= 1e-4f).OrderBy(x => x.d).Select(x => x.c).ToArray();

        static int Fill<T>(T[] all, T[] results)
        {
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(PhysShape.Point(origin, 0f), direction, maxDistance, layerMask, true);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(PhysShape.Point(ray.origin, 0f), ray.direction, maxDistance, layerMask, true);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(PhysShape.Point(origin, radius), direction, maxDistance, layerMask, false);
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(PhysShape.Segment(point1, point2, radius), direction, maxDistance, layerMask, false);
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation = default, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(PhysShape.Box(center, Norm(orientation), halfExtents), direction, maxDistance, layerMask, false);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Overlap(PhysShape.Point(position, radius), layerMask);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers) =>
            Fill(OverlapSphere(position, radius, layerMask), results);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            OverlapSphere(position, radius, layerMask).Length > 0;
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers) =>
            Overlap(PhysShape.Segment(point0, point1, radius), layerMask);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers) =>
            Overlap(PhysShape.Box(center, Norm(orientation), halfExtents), layerMask);

        static Quaternion Norm(Quaternion q) => q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f ? Quaternion.identity : q;
    }
}
