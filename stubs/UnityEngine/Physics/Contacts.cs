// Stand-in for the trigger and collision messages of Unity's physics step (the engine's physics is not run): once a
// frame, before Update, the enabled colliders of active GameObjects are tested for overlap by the shapes Physics
// queries use. A pair where one is a trigger and one has a body (a Rigidbody on it or above it, or a
// CharacterController) gets OnTriggerEnter, OnTriggerStay while it overlaps and OnTriggerExit when it parts; two solid
// colliders where one has a non-kinematic Rigidbody get OnCollisionEnter. Pairs on layers the collision matrix ignores
// and colliders of one body are skipped. Messages go to every script (enabled or not, as in Unity) on each collider's
// GameObject and on its body's; a pair whose collider was destroyed or switched off ends without Exit, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class PhysicsContacts
    {
        sealed class Body { public Collider c; public Rigidbody rb; public bool hasBody; public PhysShape shape; public Bounds bounds; }
        sealed class Contact { public Body a, b; public bool trigger; public bool seen; }

        static readonly Dictionary<(int, int), Contact> s_contacts = new Dictionary<(int, int), Contact>();
        static readonly Dictionary<(Type, string), MethodInfo> s_handlers = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register()
        {
            EngineLoop.OnFrame(EngineLoop.FramePoint.BeforeUpdate, Step);
            EngineLoop.OnReset(s_contacts.Clear);
        }

        static void Step()
        {
            var all = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c =>
            {
                var rb = c.GetComponentInParent<Rigidbody>();
                var shape = c.WorldShape();
                return new Body { c = c, rb = rb, hasBody = rb != null || c is CharacterController, shape = shape, bounds = shape.Bounds };
            }).ToList();
            foreach (var contact in s_contacts.Values) contact.seen = false;

            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Body a = all[i], b = all[j];
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    bool pair = trigger ? a.hasBody || b.hasBody
                        : a.rb != null && !a.rb.isKinematic || b.rb != null && !b.rb.isKinematic;
                    if (!pair || (a.rb != null && a.rb == b.rb) || !Near(a.bounds, b.bounds)
                        || Physics.GetIgnoreLayerCollision(a.c.gameObject.layer, b.c.gameObject.layer)
                        || PhysShape.Distance(a.shape, b.shape) > 1e-4f)
                        continue;
                    var key = Key(a.c, b.c);
                    if (s_contacts.TryGetValue(key, out var known) && known.trigger == trigger)
                    {
                        known.seen = true;
                        if (trigger) Send(known, "OnTriggerStay");
                        continue;
                    }
                    var contact = s_contacts[key] = new Contact { a = a, b = b, trigger = trigger, seen = true };
                    Send(contact, trigger ? "OnTriggerEnter" : "OnCollisionEnter");
                }

            foreach (var pair in s_contacts.Where(p => !p.Value.seen).ToList())
            {
                s_contacts.Remove(pair.Key);
                var contact = pair.Value;
                if (contact.trigger && Alive(contact.a.c) && Alive(contact.b.c)) Send(contact, "OnTriggerExit");
            }
        }

        static bool Near(Bounds x, Bounds y)
        {
            Vector3 d = x.center - y.center, e = x.extents + y.extents;
            return Math.Abs(d.x) <= e.x + 1e-3f && Math.Abs(d.y) <= e.y + 1e-3f && Math.Abs(d.z) <= e.z + 1e-3f;
        }

        static (int, int) Key(Collider x, Collider y)
        {
            int i = x.GetInstanceID(), j = y.GetInstanceID();
            return i < j ? (i, j) : (j, i);
        }

        static bool Alive(Collider c) => c && c.enabled && c.gameObject.activeInHierarchy;

        static void Send(Contact contact, string message)
        {
            Send(contact.a, contact.b.c, message);
            Send(contact.b, contact.a.c, message);
        }

        // To the scripts of the collider's GameObject and, if the body sits on another one, of the body's.
        static void Send(Body to, Collider other, string message)
        {
            var targets = new List<GameObject> { to.c.gameObject };
            if (to.rb != null && to.rb.gameObject != to.c.gameObject) targets.Add(to.rb.gameObject);
            foreach (var go in targets)
                foreach (var mb in go.m_components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!Alive(to.c) || !other || !mb || !mb.m_awoken) return;
                    var method = Handler(mb.GetType(), message);
                    if (method == null) continue;
                    try { method.Invoke(mb, method.GetParameters().Length == 0 ? null : new object[] { other }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
                }
        }

        // The script's own message method (private ones of base classes too), taking the other collider or nothing.
        static MethodInfo Handler(Type type, string message)
        {
            lock (s_handlers)
            {
                if (s_handlers.TryGetValue((type, message), out var found)) return found;
                MethodInfo m = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && (x.GetParameters().Length == 0 ||
                            x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(Collider)));
                return s_handlers[(type, message)] = m;
            }
        }
    }
}
