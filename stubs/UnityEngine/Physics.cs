// Stand-in for the game engine's physics (UnityEngine), plainly: no solver and no gravity. A
// non-kinematic Rigidbody moves by its velocity each fixed step; overlapping collider bounds raise the
// trigger and collision messages; Linecast tests a segment against those bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None }
    public enum CollisionDetectionMode { Discrete }
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
    }

    public struct Bounds
    {
        public Vector3 min, max;
        public Vector3 center => (min + max) * 0.5f;
        public bool Intersects(Bounds b) =>
            min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World bounds of the box that local corners a and b span, turned and scaled with the object.</summary>
        protected Bounds Span(Vector3 a, Vector3 b)
        {
            var bounds = new Bounds { min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue, float.MinValue) };
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(new Vector3((i & 1) == 0 ? a.x : b.x, (i & 2) == 0 ? a.y : b.y, (i & 4) == 0 ? a.z : b.z));
                bounds.min = new Vector3(Math.Min(bounds.min.x, p.x), Math.Min(bounds.min.y, p.y), Math.Min(bounds.min.z, p.z));
                bounds.max = new Vector3(Math.Max(bounds.max.x, p.x), Math.Max(bounds.max.y, p.y), Math.Max(bounds.max.z, p.z));
            }
            return bounds;
        }

        /// <summary>A mesh stands as the unit box around its object.</summary>
        public virtual Bounds bounds => Span(Vector3.one * -0.5f, Vector3.one * 0.5f);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Span(center - size * 0.5f, center + size * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
                float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds { min = c - Vector3.one * r, max = c + Vector3.one * r };
            }
        }
    }

    public class MeshCollider : Collider { }

    [Serializable]
    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    /// <summary>A wheel's suspension and steering; it takes no part in the overlap pass.</summary>
    public class WheelCollider : Collider
    {
        public float steerAngle;
        public float radius = 0.35f;
        public JointSpring suspensionSpring;
    }

    /// <summary>
    /// Has no contacts, rigidbody or transform members, unlike Unity's Collision.
    /// </summary>
    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>
        /// Always the collider's transform here, and it throws on a default hit, unlike Unity,
        /// which gives the hit rigidbody's transform when there is one and null when nothing was
        /// hit.
        /// </summary>
        public Transform transform => collider.transform;
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore)
                ignored.Add(key);
            else
                ignored.Remove(key);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) =>
            ignored.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));

        internal static void ResetLayers()
        {
            ignored.Clear();
            touching.Clear();
        }

        static Collider[] Colliders() =>
            Engine.Find<Collider>().Where(c => c.enabled && c is not WheelCollider).ToArray();

        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Engine.Find<Rigidbody>().ToArray())
                if (!body.isKinematic && !body.destroyed)
                    body.transform.position += body.velocity * dt;

            Collider[] all = Colliders();
            Bounds[] bounds = all.Select(c => c.bounds).ToArray();
            Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (ra == null && rb == null || ra != null && ra == rb || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer))
                        continue;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic))
                        continue;
                    if (!bounds[i].Intersects(bounds[j]))
                        continue;
                    var pair = a.instanceId < b.instanceId ? (a, b) : (b, a);
                    now.Add(pair);
                    if (touching.Contains(pair))
                        continue;
                    if (trigger)
                    {
                        Send(a, "OnTriggerEnter", b);
                        Send(b, "OnTriggerEnter", a);
                    }
                    else
                    {
                        Vector3 va = ra == null ? Vector3.zero : ra.velocity, vb = rb == null ? Vector3.zero : rb.velocity;
                        Send(a, "OnCollisionEnter", new Collision { gameObject = rb != null ? rb.gameObject : b.gameObject, collider = b, relativeVelocity = vb - va });
                        Send(b, "OnCollisionEnter", new Collision { gameObject = ra != null ? ra.gameObject : a.gameObject, collider = a, relativeVelocity = va - vb });
                    }
                }
            // Only trigger pairs that stop overlapping get an exit message here, unlike Unity,
            // which also sends OnCollisionExit and sends OnTriggerStay and OnCollisionStay on
            // every step while a pair keeps touching.
            foreach (var (a, b) in touching)
                if (!now.Contains((a, b)) && (a.isTrigger || b.isTrigger) && a && b)
                {
                    Send(a, "OnTriggerExit", b);
                    Send(b, "OnTriggerExit", a);
                }
            touching = now;
        }

        /// <summary>The message goes to the scripts on the collider's object and on its rigidbody's object.</summary>
        static void Send(Collider c, string message, object arg)
        {
            if (!c || !c.gameObject.Live)
                return;
            var targets = c.GetComponents<MonoBehaviour>().ToList();
            Rigidbody body = c.attachedRigidbody;
            if (body != null && body.gameObject != c.gameObject)
                targets.AddRange(body.GetComponents<MonoBehaviour>());
            foreach (MonoBehaviour m in targets)
                if (!m.destroyed)
                    Engine.Send(m, message, arg);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) =>
            Cast(start, end, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal, out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(start, end, layerMask, queryTriggerInteraction, out _);

        static bool Cast(Vector3 start, Vector3 end, int mask, QueryTriggerInteraction triggers, out RaycastHit hit)
        {
            hit = default;
            float best = float.MaxValue;
            Vector3 d = end - start;
            foreach (Collider c in Colliders())
            {
                if ((mask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && triggers == QueryTriggerInteraction.Ignore)
                    continue;
                // Slab test of the segment against the collider's bounds.
                Bounds b = c.bounds;
                // Because t0 starts at 0, a segment that begins inside a box hits it at distance 0
                // here, unlike Unity's casts, which ignore colliders that already contain the
                // start point.
                float t0 = 0, t1 = 1;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float s = axis == 0 ? start.x : axis == 1 ? start.y : start.z;
                    float v = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                    float lo = axis == 0 ? b.min.x : axis == 1 ? b.min.y : b.min.z;
                    float hi = axis == 0 ? b.max.x : axis == 1 ? b.max.y : b.max.z;
                    if (Math.Abs(v) < 1e-9f)
                        miss = s < lo || s > hi;
                    else
                    {
                        float a = (lo - s) / v, e = (hi - s) / v;
                        t0 = Math.Max(t0, Math.Min(a, e));
                        t1 = Math.Min(t1, Math.Max(a, e));
                        miss = t0 > t1;
                    }
                }
                if (!miss && t0 * d.magnitude < best)
                {
                    best = t0 * d.magnitude;
                    hit = new RaycastHit { collider = c, point = start + d * t0, distance = best };
                }
            }
            return best < float.MaxValue;
        }
    }
}
