// Stand-in for Unity's physics (UnityEngine): sphere, box and capsule colliders sized by their
// transform, raycasts and overlap queries, rigidbodies moved by their velocity under gravity, and the
// trigger and collision messages sent when colliders start, keep and stop overlapping. There is no
// collision response; contact messages do not need a rigidbody.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;

        /// <summary>
        /// The velocity changes at once, and the continuous modes use Time.deltaTime. A kinematic
        /// body is changed too. Unity instead gathers forces for its next physics step, scales
        /// Force and Acceleration by Time.fixedDeltaTime, and has them do nothing on a kinematic
        /// body.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.deltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.deltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }

        // Unity's falloff: full force at the centre, none at the radius; the upwards modifier lowers the
        // point the force comes from.
        public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 from = position - Vector3.up * upwardsModifier;
            Vector3 d = transform.position - from;
            float dist = Vector3.Distance(transform.position, position);
            if (radius > 0 && dist > radius) return;
            float falloff = radius > 0 ? 1f - dist / radius : 1f;
            AddForce(d.normalized * force * falloff, mode);
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 center { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;

        // Every shape is a core (a point, a segment or a box) grown by a radius.
        internal abstract void Core(out Vector3 a, out Vector3 b, out float radius);
        internal virtual bool IsBox(out Vector3 c, out Vector3 half, out Quaternion rot)
        {
            c = half = Vector3.zero; rot = Quaternion.identity;
            return false;
        }

        public Bounds bounds
        {
            get
            {
                if (IsBox(out var c, out var half, out var rot))
                {
                    Vector3 ext = Vector3.zero;
                    foreach (var axis in new[] { rot * new Vector3(half.x, 0, 0), rot * new Vector3(0, half.y, 0), rot * new Vector3(0, 0, half.z) })
                        ext += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
                    return new Bounds(c, ext * 2);
                }
                Core(out var a, out var b, out float r);
                Vector3 min = new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)) - Vector3.one * r;
                Vector3 max = new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)) + Vector3.one * r;
                return new Bounds((min + max) / 2, max - min);
            }
        }

        internal float MaxScale
        {
            get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        internal override void Core(out Vector3 a, out Vector3 b, out float r)
        {
            a = b = transform.TransformPoint(center);
            r = radius * MaxScale;
        }
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0, 1 or 2 for the X, Y or Z axis.</summary>
        public int direction { get; set; } = 1;

        internal override void Core(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            float along = direction == 0 ? Mathf.Abs(s.x) : direction == 1 ? Mathf.Abs(s.y) : Mathf.Abs(s.z);
            float across = direction == 0 ? Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)) : direction == 1 ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)) : Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            r = radius * across;
            float half = Mathf.Max(0f, height * along / 2 - r);
            Vector3 axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward);
            Vector3 c = transform.TransformPoint(center);
            a = c - axis * half;
            b = c + axis * half;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        internal override void Core(out Vector3 a, out Vector3 b, out float r)
        {
            a = b = transform.TransformPoint(center);
            r = 0;
        }

        internal override bool IsBox(out Vector3 c, out Vector3 half, out Quaternion rot)
        {
            c = transform.TransformPoint(center);
            var s = transform.lossyScale;
            half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) / 2;
            rot = transform.rotation;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = -5;

        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;

        static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            contacts.Clear();
            gravity = new Vector3(0, -9.81f, 0);
            queriesHitTriggers = true;
        }

        static List<Collider> Colliders(int mask, bool triggers)
        {
            var list = new List<Collider>();
            foreach (var c in Engine.ActiveComponents())
                if (c is Collider col && col.Live && ((1 << col.gameObject.layer) & mask) != 0 && (triggers || !col.isTrigger))
                    list.Add(col);
            return list;
        }

        // ---- queries ----

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (var col in Colliders(layerMask, queriesHitTriggers))
            {
                if (RayShape(col, origin, dir, out float t, out Vector3 normal) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { distance = t, point = origin + dir * t, normal = normal, collider = col };
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(origin, direction, out _, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return OverlapCapsule(position, position, radius, layerMask);
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers)
        {
            var list = new List<Collider>();
            foreach (var col in Colliders(layerMask, queriesHitTriggers))
                if (SegmentDistance(col, point0, point1) <= radius) list.Add(col);
            return list.ToArray();
        }

        // ---- the step ----

        internal static void Step(float dt)
        {
            foreach (var c in Engine.ActiveComponents())
            {
                // Only the position moves. Rotation, angular velocity, drag and sleeping are not
                // simulated, unlike a Unity rigidbody.
                if (!(c is Rigidbody rb) || rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.transform.position += rb.velocity * dt;
            }

            var all = Colliders(AllLayers, true);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Colliders under one root are never paired. In Unity, separate rigidbodies
                    // under a common parent still collide, and only colliders of the same
                    // rigidbody are exempt.
                    if (a.transform.root == b.transform.root) continue;
                    if (Overlap(a, b)) now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }

            var messages = new List<(Collider, Collider, string)>();
            foreach (var pair in now)
            {
                bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
                // Solid contacts get OnCollisionEnter only. OnCollisionStay and OnCollisionExit,
                // which Unity sends, are never produced.
                if (!contacts.Contains(pair)) messages.Add((pair.Item1, pair.Item2, trigger ? "OnTriggerEnter" : "OnCollisionEnter"));
                else if (trigger) messages.Add((pair.Item1, pair.Item2, "OnTriggerStay"));
            }
            foreach (var pair in contacts)
                if (!now.Contains(pair) && pair.Item1.Live && pair.Item2.Live && (pair.Item1.isTrigger || pair.Item2.isTrigger))
                    messages.Add((pair.Item1, pair.Item2, "OnTriggerExit"));
            contacts.Clear();
            contacts.UnionWith(now);

            foreach (var (a, b, message) in messages)
            {
                Deliver(a, b, message);
                Deliver(b, a, message);
            }
        }

        static void Deliver(Collider self, Collider other, string message)
        {
            if (!self.Live) return;
            // The Collision carries just the other collider. It has no contact points, impulse or
            // relative velocity.
            object arg = message == "OnCollisionEnter" ? new Collision { collider = other } : (object)other;
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour && c.awoken && !c.destroyed && go.activeInHierarchy) Engine.Send(c, message, arg);
        }

        // ---- geometry ----

        static bool Overlap(Collider a, Collider b)
        {
            bool boxA = a.IsBox(out var ca, out var ha, out var ra), boxB = b.IsBox(out var cb, out var hb, out var rb);
            if (boxA && boxB) return BoxesOverlap(ca, ha, ra, cb, hb, rb);
            if (boxB) { var t = a; a = b; b = t; }
            b.Core(out var p0, out var p1, out float r);
            return SegmentDistance(a, p0, p1) <= r;
        }

        // Distance from a segment to the collider's surface (0 when they touch or overlap).
        static float SegmentDistance(Collider col, Vector3 p0, Vector3 p1)
        {
            if (col.IsBox(out var c, out var half, out var rot))
            {
                float len = Vector3.Distance(p0, p1);
                // Box distances are sampled along the segment rather than solved exactly. For
                // example, a segment 10 units long has steps = min(64, 200) = 64, so 65 points are
                // tested about 0.156 apart, and a thin box between two samples can be missed where
                // Unity's exact test would find it.
                int steps = Math.Max(1, Math.Min(64, (int)(len / 0.05f)));
                float best = float.MaxValue;
                for (int i = 0; i <= steps; i++)
                    best = Mathf.Min(best, PointBoxDistance(Vector3.Lerp(p0, p1, (float)i / steps), c, half, rot));
                return best;
            }
            col.Core(out var a, out var b, out float r);
            return Mathf.Max(0f, SegmentSegmentDistance(a, b, p0, p1) - r);
        }

        static float PointBoxDistance(Vector3 p, Vector3 c, Vector3 half, Quaternion rot)
        {
            Vector3 l = Quaternion.Inverse(rot) * (p - c);
            Vector3 d = new Vector3(Mathf.Max(0, Mathf.Abs(l.x) - half.x), Mathf.Max(0, Mathf.Abs(l.y) - half.y), Mathf.Max(0, Mathf.Abs(l.z) - half.z));
            return d.magnitude;
        }

        static float SegmentSegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-8f && e <= 1e-8f) return r.magnitude;
            if (a <= 1e-8f) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-8f) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-8f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1) { t = 1; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            return Vector3.Distance(p1 + d1 * s, p2 + d2 * t);
        }

        static bool BoxesOverlap(Vector3 ca, Vector3 ha, Quaternion ra, Vector3 cb, Vector3 hb, Quaternion rb)
        {
            Vector3[] ax = { ra * Vector3.right, ra * Vector3.up, ra * Vector3.forward };
            Vector3[] bx = { rb * Vector3.right, rb * Vector3.up, rb * Vector3.forward };
            var axes = new List<Vector3>(ax);
            axes.AddRange(bx);
            foreach (var u in ax)
                foreach (var v in bx)
                {
                    var cr = Vector3.Cross(u, v);
                    if (cr.sqrMagnitude > 1e-6f) axes.Add(cr.normalized);
                }
            Vector3 d = cb - ca;
            foreach (var axis in axes)
            {
                float pa = Mathf.Abs(Vector3.Dot(ax[0], axis)) * ha.x + Mathf.Abs(Vector3.Dot(ax[1], axis)) * ha.y + Mathf.Abs(Vector3.Dot(ax[2], axis)) * ha.z;
                float pb = Mathf.Abs(Vector3.Dot(bx[0], axis)) * hb.x + Mathf.Abs(Vector3.Dot(bx[1], axis)) * hb.y + Mathf.Abs(Vector3.Dot(bx[2], axis)) * hb.z;
                if (Mathf.Abs(Vector3.Dot(d, axis)) > pa + pb) return false;
            }
            return true;
        }

        // Nearest entry of a ray into the collider; a ray that starts inside or on it does not hit it.
        static bool RayShape(Collider col, Vector3 o, Vector3 dir, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            if (col.IsBox(out var c, out var half, out var rot))
            {
                var inv = Quaternion.Inverse(rot);
                Vector3 lo = inv * (o - c), ld = inv * dir;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = -1;
                float[] po = { lo.x, lo.y, lo.z }, pd = { ld.x, ld.y, ld.z }, h = { half.x, half.y, half.z };
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(pd[i]) < 1e-8f)
                    {
                        if (Mathf.Abs(po[i]) > h[i]) return false;
                        continue;
                    }
                    float t1 = (-h[i] - po[i]) / pd[i], t2 = (h[i] - po[i]) / pd[i];
                    if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    tmax = Mathf.Min(tmax, t2);
                    if (tmin > tmax) return false;
                }
                if (axis < 0 || tmin <= 1e-4f) return false;
                t = tmin;
                Vector3 n = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
                normal = rot * (n * -Mathf.Sign(pd[axis]));
                return true;
            }

            col.Core(out var a, out var b, out float r);
            if (SegmentSegmentDistance(a, b, o, o) < r) return false;
            bool hit = false;
            t = float.MaxValue;
            foreach (var end in new[] { a, b })
            {
                Vector3 m = o - end;
                float bb = Vector3.Dot(m, dir), disc = bb * bb - (m.sqrMagnitude - r * r);
                if (disc < 0) continue;
                float ts = -bb - Mathf.Sqrt(disc);
                if (ts > 1e-4f && ts < t) { t = ts; hit = true; }
            }
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = ab / len, m = o - a;
                Vector3 dp = dir - u * Vector3.Dot(dir, u), mp = m - u * Vector3.Dot(m, u);
                float A = dp.sqrMagnitude, B = 2 * Vector3.Dot(mp, dp), C = mp.sqrMagnitude - r * r, disc = B * B - 4 * A * C;
                if (A > 1e-10f && disc >= 0)
                {
                    float tc = (-B - Mathf.Sqrt(disc)) / (2 * A);
                    float along = Vector3.Dot(m + dir * tc, u);
                    if (tc > 1e-4f && along >= 0 && along <= len && tc < t) { t = tc; hit = true; }
                }
            }
            if (!hit) return false;
            Vector3 p = o + dir * t;
            float k = len < 1e-6f ? 0 : Mathf.Clamp01(Vector3.Dot(p - a, ab) / (len * len));
            normal = (p - (a + ab * k)).normalized;
            return true;
        }
    }
}
