// Stand-in for Unity's colliders and bodies (Collider, BoxCollider, SphereCollider, CapsuleCollider,
// CharacterController, ControllerColliderHit, CollisionFlags, Rigidbody, ForceMode): the engine's physics is not
// run; they keep what is set and give their world-space shape and bounds from their transform for the queries in
// Physics; CharacterController.Move moves the transform (no collision); Rigidbody forces change its velocities only.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        static Collider() => PhysicsContacts.Register();
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds => WorldShape().Bounds;

        internal virtual PhysShape WorldShape() => PhysShape.Point(transform.position, 0f);

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));

        // A capsule along one local axis (0 = x, 1 = y, 2 = z), as CapsuleCollider and CharacterController use.
        internal PhysShape Capsule(Vector3 center, float radius, float height, int direction)
        {
            var t = transform;
            var s = t.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = Math.Abs(s[direction]);
            float r = radius * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 1 ? MaxAbs(s.x, s.z) : MaxAbs(s.x, s.y));
            float h = Math.Max(0f, height * along * 0.5f - r);
            var c = t.TransformPoint(center);
            var d = t.rotation * axis * h;
            return PhysShape.Segment(c - d, c + d, r);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override PhysShape WorldShape()
        {
            var s = Vector3.Scale(size * 0.5f, transform.lossyScale);
            return PhysShape.Box(transform.TransformPoint(center), transform.rotation, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override PhysShape WorldShape()
        {
            var s = transform.lossyScale;
            return PhysShape.Point(transform.TransformPoint(center), radius * MaxAbs(MaxAbs(s.x, s.y), s.z));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override PhysShape WorldShape() => Capsule(center, radius, height, direction);
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override PhysShape WorldShape() => Capsule(center, radius, height, 1);

        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            return CollisionFlags.None;
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;

        Vector3 Change(Vector3 v, ForceMode mode) =>
            mode == ForceMode.VelocityChange ? v : mode == ForceMode.Impulse ? v / mass :
            mode == ForceMode.Acceleration ? v * Time.fixedDeltaTime : v / mass * Time.fixedDeltaTime;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode); }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(new Vector3(x, y, z), mode); }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            var dir = (d + Vector3.up * upwardsModifier).normalized;
            AddForce(dir * explosionForce * falloff, mode);
        }
    }
}
