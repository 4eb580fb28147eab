// Stand-in for UnityEngine's Collider family, Rigidbody and Joint (the engine): shapes in world space for queries; no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        bool enabledValue = true;
        public bool isTrigger;

        public Collider() { all.Add(this); }
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public Rigidbody attachedRigidbody => gameObject ? gameObject.GetComponentInParent<Rigidbody>(true) : null;

        // World-space bounds; derived colliders (e.g. MeshCollider) give their own.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal override void DestroyComponent(bool wasActive) { all.Remove(this); base.DestroyComponent(wasActive); }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray, 0f, maxDistance, out hitInfo);

        // A ray (radius 0) or sphere sweep against this collider; the base treats the world bounds as a solid box.
        internal virtual bool Cast(Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            var b = bounds;
            b.Expand(radius * 2f);
            return Finish(Shapes.RayBox(ray.origin, ray.direction, b.min, b.max, radius > 0f, out float t, out Vector3 n), ray, t, n, radius, maxDistance, out hit);
        }
        // Whether the capsule a-b with the given radius touches this collider (a sphere when a == b).
        internal virtual bool OverlapsCapsule(Vector3 a, Vector3 b, float radius)
        {
            var bb = bounds;
            foreach (var p in Shapes.Samples(a, b, radius)) if (bb.SqrDistance(p) <= radius * radius) return true;
            return false;
        }

        internal bool Finish(bool found, Ray ray, float t, Vector3 normal, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!found || t > maxDistance) return false;
            hit.distance = t;
            hit.normal = normal;
            hit.point = radius > 0f && t > 0f ? ray.GetPoint(t) - normal * radius : ray.GetPoint(t);
            hit.collider = this;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                var t = transform; var e = size * 0.5f;
                var b = new Bounds(t.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
        Vector3 LocalPad(float radius)
        {
            var s = transform.lossyScale;
            return new Vector3(radius / Math.Max(Math.Abs(s.x), 1e-6f), radius / Math.Max(Math.Abs(s.y), 1e-6f), radius / Math.Max(Math.Abs(s.z), 1e-6f));
        }
        /// <summary>
        /// The sweep runs against the box grown by the radius on every local axis, which leaves its
        /// edges and corners square. Near those edges and corners it can report hits that a sphere
        /// would miss. Unity's sweeps follow the rounded swept shape.
        /// </summary>
        internal override bool Cast(Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            var t = transform;
            var o = t.InverseTransformPoint(ray.origin);
            var d = t.InverseTransformVector(ray.direction);
            var e = size * 0.5f + LocalPad(radius);
            bool found = Shapes.RayBox(o, d, center - e, center + e, radius > 0f, out float dist, out Vector3 n);
            return Finish(found, ray, dist, dist > 0f ? t.TransformDirection(n).normalized : -ray.direction, radius, maxDistance, out hit);
        }
        internal override bool OverlapsCapsule(Vector3 a, Vector3 b, float radius)
        {
            var t = transform; var pad = LocalPad(radius); var e = size * 0.5f;
            var box = new Bounds(center, size + pad * 2f);
            foreach (var p in Shapes.Samples(a, b, radius))
            {
                var l = t.InverseTransformPoint(p);
                var q = Vector3.Max(center - e, Vector3.Min(center + e, l));
                if ((t.TransformPoint(q) - p).sqrMagnitude <= radius * radius || box.Contains(l) && radius == 0f) return true;
            }
            return false;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (WorldRadius * 2f));
        internal override bool Cast(Ray ray, float r, float maxDistance, out RaycastHit hit)
        {
            var c = WorldCenter;
            bool found = Shapes.RayCapsule(ray.origin, ray.direction, c, c, WorldRadius + r, r > 0f, out float t, out Vector3 n);
            return Finish(found, ray, t, n, r, maxDistance, out hit);
        }
        internal override bool OverlapsCapsule(Vector3 a, Vector3 b, float r)
        {
            float rr = WorldRadius + r;
            return (Shapes.ClosestOnSegment(a, b, WorldCenter) - WorldCenter).sqrMagnitude <= rr * rr;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        // The world segment and radius of the capsule.
        internal void World(out Vector3 a, out Vector3 b, out float r)
        {
            var t = transform; var s = transform.lossyScale;
            var axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float sa = Math.Abs(s[direction]), so = Math.Max(Math.Abs(s[(direction + 1) % 3]), Math.Abs(s[(direction + 2) % 3]));
            r = radius * so;
            float half = Math.Max(0f, height * 0.5f * sa - r);
            var c = t.TransformPoint(center); var w = t.TransformDirection(axis);
            a = c - w * half; b = c + w * half;
        }
        public override Bounds bounds
        {
            get
            {
                World(out var a, out var b, out float r);
                var bb = new Bounds(a, Vector3.one * (2f * r));
                bb.Encapsulate(new Bounds(b, Vector3.one * (2f * r)));
                return bb;
            }
        }
        internal override bool Cast(Ray ray, float rad, float maxDistance, out RaycastHit hit)
        {
            World(out var a, out var b, out float r);
            bool found = Shapes.RayCapsule(ray.origin, ray.direction, a, b, r + rad, rad > 0f, out float t, out Vector3 n);
            return Finish(found, ray, t, n, rad, maxDistance, out hit);
        }
        internal override bool OverlapsCapsule(Vector3 p0, Vector3 p1, float rad)
        {
            World(out var a, out var b, out float r);
            float rr = r + rad;
            foreach (var p in Shapes.Samples(p0, p1, Math.Min(rr, rad > 0f ? rad : rr)))
                if ((Shapes.ClosestOnSegment(a, b, p) - p).sqrMagnitude <= rr * rr) return true;
            return false;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true, isKinematic;
    }

    // A physics joint between bodies; nothing is simulated.
    public class Joint : Component { }

    // Ray/shape math shared by the colliders.
    static class Shapes
    {
        // Ray (origin o, direction d; t in units of d) against an axis-aligned box. Inside: sweeps hit at 0, rays miss.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, bool sweep, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
            }
            if (tmin > tmax || tmax < 0f) return false;
            if (tmin < 0f) { if (!sweep) return false; t = 0f; normal = -d.normalized; return true; }
            t = tmin;
            if (axis >= 0) normal[axis] = sign;
            return true;
        }

        // Ray against a capsule (segment a-b, radius r); a sphere when a == b.
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, bool sweep, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            var q0 = ClosestOnSegment(a, b, o);
            if ((o - q0).sqrMagnitude <= r * r) { if (!sweep) return false; normal = -d.normalized; return true; }
            d = d.normalized;
            float best = float.PositiveInfinity;
            var ba = b - a; var oa = o - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
                float k2 = baba - bard * bard, k1 = baba * rdoa - baoa * bard, k0 = baba * oaoa - baoa * baoa - r * r * baba;
                float h = k1 * k1 - k2 * k0;
                if (k2 > 1e-12f && h >= 0f)
                {
                    float tc = (-k1 - (float)Math.Sqrt(h)) / k2, y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba) best = tc;
                }
            }
            foreach (var c in new[] { a, b }) best = Math.Min(best, RaySphere(o, d, c, r));
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            var p = o + d * t;
            normal = (p - ClosestOnSegment(a, b, p)).normalized;
            return true;
        }
        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            var oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r, h = b * b - cc;
            if (h < 0f) return float.PositiveInfinity;
            float t = -b - (float)Math.Sqrt(h);
            return t >= 0f ? t : float.PositiveInfinity;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a; float l = Vector3.Dot(ab, ab);
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        // Points along a segment spaced at most half a radius apart.
        internal static IEnumerable<Vector3> Samples(Vector3 a, Vector3 b, float radius)
        {
            float len = (b - a).magnitude;
            // At most 65 points are produced. On a segment longer than 32 radii, the spacing
            // therefore grows past half a radius, and the overlap tests built on these samples can
            // miss a shape that lies between two samples; Unity's overlap tests against these
            // primitives are exact. For example, with radius 0.5 and length 40, the spacing is
            // 0.625 instead of 0.25.
            int n = len < 1e-6f ? 0 : Math.Min(64, (int)Math.Ceiling(len / Math.Max(radius * 0.5f, 1e-3f)));
            for (int i = 0; i <= n; i++) yield return n == 0 ? a : Vector3.Lerp(a, b, i / (float)n);
        }
    }
}
