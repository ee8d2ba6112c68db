// Stand-in: UnityEngine-Physik, nur Abfragen: Strahl- und Kugeltests gegen einfache Kugel-/Quader-Collider.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 center { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>Weltmittelpunkt und Halbausdehnung (als achsenparalleler Quader bzw. Kugel).</summary>
        internal virtual float Radius => 0.5f * MaxScale;
        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        public virtual Bounds bounds => new Bounds(WorldCenter, Vector3.one * Radius * 2f);
        internal virtual bool Raycast(Ray ray, out float distance) => Physics.RaySphere(ray, WorldCenter, Radius, out distance);
        internal virtual bool Overlaps(Vector3 p, float r) => (WorldCenter - p).magnitude <= r + Radius;
        public Vector3 ClosestPoint(Vector3 p) { var d = p - WorldCenter; return d.magnitude <= Radius ? p : WorldCenter + d.normalized * Radius; }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        internal override float Radius => radius * MaxScale;
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override float Radius => Mathf.Max(radius, height * 0.5f) * MaxScale;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        private Vector3 Half => Vector3.Scale(size, transform.lossyScale) * 0.5f;
        public override Bounds bounds => new Bounds(WorldCenter, Half * 2f);
        internal override float Radius => Half.magnitude;
        internal override bool Raycast(Ray ray, out float distance)
        {
            // Strahl gegen achsenparallelen Quader (Slab-Verfahren).
            var min = WorldCenter - Half; var max = WorldCenter + Half;
            float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Mathf.Abs(d) < 1e-8f) { if (o < min[i] || o > max[i]) { distance = 0; return false; } continue; }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) { distance = 0; return false; }
            }
            distance = tmin;
            return true;
        }
        internal override bool Overlaps(Vector3 p, float r)
        {
            var min = WorldCenter - Half; var max = WorldCenter + Half;
            var q = new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
            return (q - p).magnitude <= r;
        }
    }

    public class MeshCollider : BoxCollider { public bool convex { get; set; } }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float linearDamping { get => drag; set => drag = value; }
        public float angularDrag { get; set; }
        public float angularDamping { get => angularDrag; set => angularDrag = value; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) => velocity += mode == ForceMode.VelocityChange || mode == ForceMode.Impulse ? f / (mode == ForceMode.Impulse ? mass : 1f) : f * Time.deltaTime / (mode == ForceMode.Force ? mass : 1f);
        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force) => angularVelocity += t * Time.deltaTime;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        private static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) =>
            Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        internal static bool RaySphere(Ray ray, Vector3 c, float r, out float distance)
        {
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r;
            float disc = b * b - cc;
            distance = 0;
            if (disc < 0) return false;
            float s = Mathf.Sqrt(disc), t = -b - s;
            if (t < 0) t = -b + s;
            if (t < 0) return false;
            distance = cc <= 0 ? 0 : t;
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hit = default;
            var ray = new Ray(origin, direction);
            float best = maxDistance;
            bool found = false;
            foreach (var c in Colliders(layerMask, q))
                if (c.Raycast(ray, out float d) && d <= best)
                {
                    best = d; found = true;
                    var p = ray.GetPoint(d);
                    hit = new RaycastHit { point = p, distance = d, collider = c, normal = (p - c.WorldCenter).normalized };
                }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var list = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, QueryTriggerInteraction.UseGlobal))
                if (c.Raycast(ray, out float d) && d <= maxDistance)
                    list.Add(new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c });
            return list.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Colliders(layerMask, q).Where(c => c.Overlaps(position, radius)).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in OverlapSphere(position, radius, layerMask, q))
            {
                if (n >= results.Length) break;
                results[n++] = c;
            }
            return n;
        }
    }
}
