// Stand-in for Unity's physics (UnityEngine): axis-aligned box colliders (rotation ignored), ray
// casts by layer mask, trigger messages, and rigidbodies that fall until they rest on a solid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Environment", "Player", "Prop" };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// The hit holds only the collider, with no point, normal or distance as Unity's RaycastHit
        /// has.
        /// </summary>
        public Collider collider;
        public Transform transform => collider.attachedRigidbody != null ? collider.attachedRigidbody.transform : collider.transform;
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject => collider.gameObject;
    }

    public enum CollisionDetectionMode { Discrete, Continuous }

    public class Collider : Behaviour
    {
        public bool isTrigger;
        [NonSerialized] internal HashSet<Collider> touching = new HashSet<Collider>();
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
        internal virtual (Vector3 min, Vector3 max) Bounds => (transform.position, transform.position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override (Vector3 min, Vector3 max) Bounds
        {
            get
            {
                // Rotation and transform scale are ignored, whereas Unity's box collider follows
                // both.
                Vector3 c = transform.position + center, half = size * 0.5f;
                return (c - half, c + half);
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public CollisionDetectionMode collisionDetectionMode;
        [NonSerialized] float fallSpeed;
        [NonSerialized] bool resting;

        internal void Step(float dt, Collider[] solids)
        {
            Collider own = gameObject.GetComponent<Collider>();
            if (isKinematic || own == null || !own.isActiveAndEnabled)
            {
                fallSpeed = 0;
                resting = false;
                return;
            }
            var (min, max) = own.Bounds;
            Collider support = solids.Where(s => s.gameObject != gameObject && OverlapsXZ(s.Bounds, (min, max)) && s.Bounds.max.y <= min.y + 1e-4f)
                .OrderByDescending(s => s.Bounds.max.y).FirstOrDefault();
            // The body falls straight down at a fixed 9.81 and stops on the highest solid below
            // it, and collisionDetectionMode is ignored. OnCollisionEnter is sent only on landing.
            // Unity moves bodies in every direction under Physics.gravity and reports each new
            // contact.
            fallSpeed += 9.81f * dt;
            float drop = fallSpeed * dt;
            if (support != null && min.y - drop <= support.Bounds.max.y)
            {
                transform.position += Vector3.up * (support.Bounds.max.y - min.y);
                fallSpeed = 0;
                if (!resting)
                {
                    resting = true;
                    foreach (Behaviour b in gameObject.components.OfType<Behaviour>().ToArray())
                        if (b.isActiveAndEnabled) EngineHost.Send(b, "OnCollisionEnter", new Collision { collider = support });
                }
                return;
            }
            resting = false;
            transform.position -= Vector3.up * drop;
        }

        static bool OverlapsXZ((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.z <= b.max.z && b.min.z <= a.max.z;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var (min, max) = c.Bounds;
                if (Contains(min, max, ray.origin)) continue;
                float? distance = Intersect(ray, min, max);
                if (distance is float d && d <= maxDistance && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        internal static IEnumerable<Collider> Colliders() =>
            EngineHost.LiveBehaviours().OfType<Collider>().Where(c => c.isActiveAndEnabled).ToArray();

        internal static void Step(float dt)
        {
            Collider[] all = Colliders().ToArray();
            Collider[] solids = all.Where(c => !c.isTrigger).ToArray();
            foreach (Rigidbody body in EngineHost.live.ToArray().Where(g => EngineHost.IsLive(g) && g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToArray())
                body.Step(dt, solids);
            foreach (Collider trigger in EngineHost.LiveBehaviours().OfType<Collider>().Where(c => c.isTrigger).ToArray())
            {
                if (!trigger.isActiveAndEnabled)
                {
                    trigger.touching.Clear();
                    continue;
                }
                var (min, max) = trigger.Bounds;
                // Only non-trigger colliders count, no Rigidbody is needed, and only the trigger's
                // object is told. In Unity one of the pair needs a Rigidbody, and both objects get
                // the message.
                var now = new HashSet<Collider>(solids.Where(s => s.gameObject != trigger.gameObject && s.isActiveAndEnabled && Overlaps((min, max), s.Bounds)));
                foreach (Collider other in now)
                    Message(trigger, trigger.touching.Contains(other) ? "OnTriggerStay" : "OnTriggerEnter", other);
                foreach (Collider other in trigger.touching.Where(o => !now.Contains(o)).ToArray())
                    Message(trigger, "OnTriggerExit", other);
                trigger.touching = now;
                EngineHost.Flush();
            }
        }

        static void Message(Collider trigger, string message, Collider other)
        {
            foreach (Behaviour b in trigger.gameObject.components.OfType<Behaviour>().ToArray())
                if (b.isActiveAndEnabled && trigger.isActiveAndEnabled) EngineHost.Send(b, message, other);
        }

        static bool Overlaps((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y && a.min.z < b.max.z && b.min.z < a.max.z;

        static bool Contains(Vector3 min, Vector3 max, Vector3 p) =>
            p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;

        static float? Intersect(Ray ray, Vector3 min, Vector3 max)
        {
            float near = 0, far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return null;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return null;
            }
            return near;
        }
    }
}
