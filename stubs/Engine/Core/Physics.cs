// Stand-in: UnityEngine-Physik, nur Abfragen: Strahl- und Kugeltests gegen einfache Kugel-/Quader-Collider.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider collider { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>Weltmittelpunkt und Halbausdehnung (als achsenparalleler Quader bzw. Kugel).</summary>
        internal virtual float Radius => 0.5f * MaxScale;
        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }
        internal Vector3 WorldCenter => transform.position;
        internal virtual bool Raycast(Vector3 origin, Vector3 dir, out float distance) => Physics.RaySphere(origin, dir, WorldCenter, Radius, out distance);
        internal virtual bool Overlaps(Vector3 p, float r) => (WorldCenter - p).magnitude <= r + Radius;
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        internal override float Radius => radius * MaxScale;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        private Vector3 Half => Vector3.Scale(size, transform.lossyScale) * 0.5f;
        /// <summary>
        /// Boxes are treated as axis-aligned here and their rotation is ignored; Unity's
        /// BoxCollider rotates with its transform.
        /// </summary>
        internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance)
        {
            // Strahl gegen achsenparallelen Quader (Slab-Verfahren).
            var min = WorldCenter - Half; var max = WorldCenter + Half;
            float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = dir[i];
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

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders(int mask) =>
            Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0);

        internal static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 c, float r, out float distance)
        {
            var oc = origin - c;
            float b = Vector3.Dot(oc, dir), cc = oc.sqrMagnitude - r * r;
            float disc = b * b - cc;
            distance = 0;
            if (disc < 0) return false;
            float s = Mathf.Sqrt(disc), t = -b - s;
            if (t < 0) t = -b + s;
            if (t < 0) return false;
            // In this stub a ray that starts inside the sphere counts as a hit at distance 0;
            // Unity's Physics.Raycast does not detect colliders that contain the origin.
            distance = cc <= 0 ? 0 : t;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            direction = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (var c in Colliders(layerMask))
                if (c.Raycast(origin, direction, out float d) && d <= best)
                {
                    best = d; found = true;
                    var p = origin + direction * d;
                    // The normal points from the collider centre to the hit point, so for boxes it
                    // differs from the face normal that Unity reports.
                    hit = new RaycastHit { point = p, collider = c, normal = (p - c.WorldCenter).normalized };
                }
            return found;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int n = 0;
            foreach (var c in Colliders(layerMask).Where(c => c.Overlaps(position, radius)))
            {
                if (n >= results.Length) break;
                results[n++] = c;
            }
            return n;
        }
    }
}
