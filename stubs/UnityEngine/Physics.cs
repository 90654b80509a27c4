// Part of the engine stand-in: plain physics (rigid bodies, colliders, trigger/collision messages, raycasts, layers, terrain).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1f, drag = 0f, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public bool useGravity = true, isKinematic;
        public Vector3 velocity, angularVelocity, centerOfMass;
        internal bool m_InertiaSet;
        internal Vector3 m_Inertia;
        // World-space accumulators, consumed by the next Physics.Step.
        [NonSerialized] internal Vector3 m_Force, m_Accel, m_Impulse, m_VelChange, m_Torque, m_AngAccel, m_AngImpulse, m_AngVelChange;

        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 inertiaTensor
        {
            get => m_InertiaSet ? m_Inertia : ComputeInertia(); // computed on use unless set
            set { m_Inertia = value; m_InertiaSet = true; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) m_Force += force; else if (mode == ForceMode.Acceleration) m_Accel += force;
            else if (mode == ForceMode.Impulse) m_Impulse += force; else m_VelChange += force;
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) m_Torque += torque; else if (mode == ForceMode.Acceleration) m_AngAccel += torque;
            else if (mode == ForceMode.Impulse) m_AngImpulse += torque; else m_AngVelChange += torque;
        }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        // Box formula over the combined bounds (this body's unscaled frame) of its solid colliders.
        Vector3 ComputeInertia()
        {
            var rot = Quaternion.Inverse(transform.rotation); var origin = transform.position;
            bool any = false; var box = new Bounds();
            foreach (var c in GetComponentsInChildren<Collider>(true))
            {
                if (c.isTrigger || !c.m_Enabled || c.attachedRigidbody != this) continue;
                foreach (var w in c.WorldCorners())
                {
                    var p = rot * (w - origin);
                    if (!any) { box = new Bounds(p, Vector3.zero); any = true; } else box.Encapsulate(p);
                }
            }
            var s = any ? box.size : Vector3.one;
            float m = Mathf.Max(mass, 1e-7f) / 12f, floor = Mathf.Max(mass, 1e-7f) * 1e-4f;
            return new Vector3(Mathf.Max(m * (s.y * s.y + s.z * s.z), floor), Mathf.Max(m * (s.x * s.x + s.z * s.z), floor), Mathf.Max(m * (s.x * s.x + s.y * s.y), floor));
        }

        internal void ClearForces() => m_Force = m_Accel = m_Impulse = m_VelChange = m_Torque = m_AngAccel = m_AngImpulse = m_AngVelChange = Vector3.zero;

        internal void Integrate(float dt)
        {
            float m = Mathf.Max(mass, 1e-7f);
            velocity += (m_Force / m + m_Accel) * dt + m_Impulse / m + m_VelChange;
            if (useGravity) velocity += Physics.gravity * dt;
            var t = transform; var rot = t.rotation;
            Vector3 tq = m_Torque * dt + m_AngImpulse; // per local principal axis: dw = R (R^-1 L / I)
            if (tq.sqrMagnitude > 0f) { Vector3 I = inertiaTensor, l = Quaternion.Inverse(rot) * tq; angularVelocity += rot * new Vector3(l.x / I.x, l.y / I.y, l.z / I.z); }
            angularVelocity += m_AngAccel * dt + m_AngVelChange;
            ClearForces();
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            float w = angularVelocity.magnitude;
            if (w > maxAngularVelocity && w > 0f) { angularVelocity *= maxAngularVelocity / w; w = maxAngularVelocity; }
            if (float.IsNaN(w + velocity.x + velocity.y + velocity.z)) return;
            Vector3 com = worldCenterOfMass, pos = t.position;
            if (w * dt > 1e-9f)
            {
                var q = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity);
                t.rotation = Quaternion.Normalize(q * rot);
                t.position = com + velocity * dt + q * (pos - com);
            }
            else t.position = pos + velocity * dt;
        }
    }

    public class Collider : Component
    {
        internal bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Rigidbody attachedRigidbody => m_GameObject == null ? null : GetComponentInParent<Rigidbody>(true);
        // The box in local space.
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);

        // Corner i: bits 0/1/2 pick max x/y/z.
        static Vector3[] Corners(Bounds b)
        {
            Vector3 mn = b.min, mx = b.max; var r = new Vector3[8];
            for (int i = 0; i < 8; i++) r[i] = new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z);
            return r;
        }
        internal Vector3[] WorldCorners()
        {
            var r = Corners(LocalBox); var t = transform;
            for (int i = 0; i < 8; i++) r[i] = t.TransformPoint(r[i]);
            return r;
        }
        public Bounds bounds
        {
            get
            {
                var c = WorldCorners(); var b = new Bounds(c[0], Vector3.zero);
                for (int i = 1; i < 8; i++) b.Encapsulate(c[i]);
                return b;
            }
        }
        public Vector3 ClosestPoint(Vector3 position)
        {
            var t = transform; var b = LocalBox;
            Vector3 l = t.InverseTransformPoint(position);
            if (b.Contains(l)) return position;
            return t.TransformPoint(b.ClosestPoint(l));
        }

        // Local triangles for raycasts (Cross(b - a, c - a) is the outward normal).
        internal virtual void LocalTriangles(out Vector3[] vertices, out int[] triangles)
        {
            vertices = Corners(LocalBox);
            triangles = s_BoxTris;
        }
        static readonly int[] s_BoxTris = BuildBoxTris();
        static int[] BuildBoxTris()
        {
            var tris = new List<int>();
            for (int k = 0; k < 3; k++)
                for (int s = 0; s < 2; s++)
                {
                    int u = 1 << ((k + 1) % 3), w = 1 << ((k + 2) % 3), c = s << k;
                    int c00 = c, c10 = c | u, c01 = c | w, c11 = c | u | w;
                    // Cross(u, w) is +k: the positive face keeps this order, the negative one flips it.
                    if (s == 1) tris.AddRange(new[] { c00, c10, c01, c10, c11, c01 });
                    else tris.AddRange(new[] { c00, c01, c10, c10, c01, c11 });
                }
            return tris.ToArray();
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Bounds LocalBox => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        internal override void LocalTriangles(out Vector3[] vertices, out int[] triangles)
        {
            if (sharedMesh == null) { vertices = new Vector3[0]; triangles = new int[0]; return; }
            // The mesh's own arrays when reachable (its getters copy), so the raycast cache can compare references.
            vertices = s_V?.GetValue(sharedMesh) as Vector3[] ?? sharedMesh.vertices ?? new Vector3[0];
            triangles = s_T?.GetValue(sharedMesh) as int[] ?? sharedMesh.triangles ?? new int[0];
        }
        static readonly FieldInfo s_V = typeof(Mesh).GetField("m_Vertices", BindingFlags.Instance | BindingFlags.NonPublic), s_T = typeof(Mesh).GetField("m_Triangles", BindingFlags.Instance | BindingFlags.NonPublic);
    }

    /// <summary>
    /// Nothing in Physics.Step reads this joint, so the two bodies move independently here; in
    /// Unity a FixedJoint holds them together.
    /// </summary>
    public class FixedJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public float separation;
        public Collider thisCollider, otherCollider;
    }

    public class Collision
    {
        internal ContactPoint[] m_Contacts = new ContactPoint[0];
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public int contactCount => m_Contacts.Length;
        public ContactPoint GetContact(int index) => m_Contacts[index];
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public int triangleIndex;
        internal Collider m_Collider;
        public Collider collider { get => m_Collider; internal set => m_Collider = value; }
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
        static int s_Next = 8;

        // Unknown names get the next free layer from 8 upward and keep it (-1 when all are used).
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            if (s_Layers.TryGetValue(layerName, out int l)) return l;
            // Unity's NameToLayer returns -1 for any name not defined in the project's layer
            // settings; this stub instead registers the name as a new layer.
            if (s_Next > 31) return -1;
            s_Layers[layerName] = s_Next;
            return s_Next++;
        }
        public static string LayerToName(int layer)
        {
            foreach (var kv in s_Layers) if (kv.Value == layer) return kv.Key;
            return "";
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames != null) foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public class Terrain : Behaviour
    {
        sealed class Grid { public float[,] h; }
        // In a plain class: the cloner shares it (it cannot copy 2-D arrays).
        Grid m_Grid;
        public float[,] heights { get => m_Grid?.h; set => m_Grid = value == null ? null : new Grid { h = value }; }
        public Vector3 size = new Vector3(1000f, 600f, 1000f);

        // Bilinear over heights[ix, iz]; the grid spans size.x by size.z from transform.position.
        public float SampleHeight(Vector3 worldPosition)
        {
            var h = heights;
            if (h == null || h.Length == 0) return 0f;
            int nx = h.GetLength(0), nz = h.GetLength(1);
            Vector3 l = worldPosition - transform.position;
            if (l.x < 0f || l.z < 0f || l.x > size.x || l.z > size.z) return 0f;
            // Unity stores normalized heights indexed [z, x] and scales them by terrain height;
            // this stub reads heights[x, z] and returns the stored value unscaled.
            float fx = nx > 1 && size.x > 0f ? l.x / size.x * (nx - 1) : 0f, fz = nz > 1 && size.z > 0f ? l.z / size.z * (nz - 1) : 0f;
            int x0 = Mathf.Clamp((int)fx, 0, nx - 1), z0 = Mathf.Clamp((int)fz, 0, nz - 1);
            int x1 = Math.Min(x0 + 1, nx - 1), z1 = Math.Min(z0 + 1, nz - 1);
            float tx = fx - x0, tz = fz - z0;
            float a = h[x0, z0] + (h[x1, z0] - h[x0, z0]) * tx, b = h[x0, z1] + (h[x1, z1] - h[x0, z1]) * tx;
            return a + (b - a) * tz;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitBackfaces;

        struct Pair : IEquatable<Pair>
        {
            public Collider a, b;
            public bool Equals(Pair o) => (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
        }
        static HashSet<Pair> s_Triggers = new HashSet<Pair>();

        internal static void Reset()
        {
            s_Triggers.Clear();
            queriesHitBackfaces = false;
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        static bool Live(GameObject g) => !(g is null) && !g.m_Destroyed && !g.m_IsAsset && g.activeInHierarchy;
        static bool Usable(Collider c) => !(c is null) && !c.m_Destroyed && c.m_Enabled && Live(c.m_GameObject);

        /// <summary>
        /// Unlike Unity, the step never resolves contacts: overlapping solid colliders keep their
        /// velocities and pass through each other, and only messages are sent.
        /// </summary>
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var g in World.objects.ToArray())
            {
                bool live = Live(g);
                foreach (var c in g.m_Components.ToArray())
                    if (c is Rigidbody rb && !rb.m_Destroyed) { if (live && !rb.isKinematic) rb.Integrate(dt); else rb.ClearForces(); }
            }
            var colliders = new List<Collider>();
            foreach (var g in World.objects)
                if (Live(g)) foreach (var c in g.m_Components) if (c is Collider col && Usable(col)) colliders.Add(col);

            int n = colliders.Count;
            var boxes = new Bounds[n]; var bodies = new Rigidbody[n];
            for (int i = 0; i < n; i++) { boxes[i] = colliders[i].bounds; bodies[i] = colliders[i].attachedRigidbody; }

            var messages = new List<(MonoBehaviour, string, object)>();
            var now = new HashSet<Pair>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra is null && rb is null) continue;
                    if (ReferenceEquals(ra, rb)) continue;
                    // Overlap is tested on world-space bounding boxes rather than on the
                    // colliders' real shapes, so rotated or mesh colliders report contacts where
                    // Unity would report none.
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    Collider a = colliders[i], b = colliders[j];
                    if (a.isTrigger || b.isTrigger)
                    {
                        var p = new Pair { a = a, b = b };
                        now.Add(p);
                        bool enter = !s_Triggers.Contains(p);
                        if (enter) { Queue(messages, a, "OnTriggerEnter", b); Queue(messages, b, "OnTriggerEnter", a); }
                        Queue(messages, a, "OnTriggerStay", b); Queue(messages, b, "OnTriggerStay", a);
                    }
                    else
                    {
                        // Only OnCollisionStay is sent, on every step the boxes overlap; unlike
                        // Unity, this stub never sends OnCollisionEnter or OnCollisionExit.
                        Queue(messages, a, "OnCollisionStay", MakeCollision(a, b, ra, rb, boxes[i], boxes[j]));
                        Queue(messages, b, "OnCollisionStay", MakeCollision(b, a, rb, ra, boxes[j], boxes[i]));
                    }
                }
            foreach (var p in s_Triggers)
                if (!now.Contains(p)) { Queue(messages, p.a, "OnTriggerExit", p.b); Queue(messages, p.b, "OnTriggerExit", p.a); }
            s_Triggers = now;

            foreach (var (target, method, arg) in messages)
                if (!target.m_Destroyed) World.Call(target, method, arg);
        }

        static Collision MakeCollision(Collider self, Collider other, Rigidbody selfBody, Rigidbody otherBody, Bounds sb, Bounds ob)
        {
            Vector3 mn = Vector3.Max(sb.min, ob.min), mx = Vector3.Min(sb.max, ob.max), overlap = mx - mn;
            // Normal along the axis of least overlap, pointing from the other collider towards this one.
            int axis = 1;
            if (overlap.x < overlap[axis]) axis = 0;
            if (overlap.z < overlap[axis]) axis = 2;
            var normal = Vector3.zero;
            normal[axis] = sb.center[axis] >= ob.center[axis] ? 1f : -1f;
            var contact = new ContactPoint { point = (mn + mx) * 0.5f, normal = normal, separation = -overlap[axis], thisCollider = self, otherCollider = other };
            Vector3 vs = selfBody is null ? Vector3.zero : selfBody.velocity, vo = otherBody is null ? Vector3.zero : otherBody.velocity;
            return new Collision { collider = other, rigidbody = otherBody, relativeVelocity = vo - vs, m_Contacts = new[] { contact } };
        }

        // The message goes to the collider's own object and, when different, to its rigidbody's object.
        static void Queue(List<(MonoBehaviour, string, object)> messages, Collider self, string method, object arg)
        {
            var go = self.m_GameObject;
            if (go is null) return;
            AddTargets(messages, go, method, arg);
            var rb = self.m_Destroyed ? null : self.attachedRigidbody;
            if (!(rb is null) && !ReferenceEquals(rb.m_GameObject, go)) AddTargets(messages, rb.m_GameObject, method, arg);
        }
        static void AddTargets(List<(MonoBehaviour, string, object)> messages, GameObject go, string method, object arg)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components)
                if (c is MonoBehaviour mb && mb.m_Awake && !mb.m_Destroyed) messages.Add((mb, method, arg));
        }

        // World-space triangles of a collider, rebuilt when its mesh, box or transform changes.
        sealed class Geometry
        {
            public Vector3[] srcVerts, srcVertsCopy; public int[] srcTris, srcTrisCopy;
            public Vector3 k0, k1, k2, k3;
            public Vector3[] a, e1, e2, n;
            public Bounds box;
        }
        static readonly ConditionalWeakTable<Collider, Geometry> s_Geometry = new ConditionalWeakTable<Collider, Geometry>();

        static bool Same<T>(T[] src, T[] last, T[] copy) where T : IEquatable<T> => ReferenceEquals(src, last) || (copy != null && ((ReadOnlySpan<T>)copy).SequenceEqual(src));

        static Geometry GetGeometry(Collider col)
        {
            var t = col.transform;
            // Valid while the affine map (4 points) and the arrays (same or equal) are unchanged.
            Vector3 k0 = t.TransformPoint(Vector3.zero), k1 = t.TransformPoint(Vector3.right), k2 = t.TransformPoint(Vector3.up), k3 = t.TransformPoint(Vector3.forward);
            col.LocalTriangles(out var verts, out var tris);
            if (s_Geometry.TryGetValue(col, out var g) && g.k0.Equals(k0) && g.k1.Equals(k1) && g.k2.Equals(k2) && g.k3.Equals(k3) && Same(verts, g.srcVerts, g.srcVertsCopy) && Same(tris, g.srcTris, g.srcTrisCopy))
            {
                g.srcVerts = verts; g.srcTris = tris;
                return g;
            }
            if (g == null) { g = new Geometry(); s_Geometry.Add(col, g); }
            g.k0 = k0; g.k1 = k1; g.k2 = k2; g.k3 = k3;
            g.srcVerts = verts; g.srcVertsCopy = (Vector3[])verts.Clone();
            g.srcTris = tris; g.srcTrisCopy = (int[])tris.Clone();
            var world = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++) world[i] = t.TransformPoint(verts[i]);
            int count = tris.Length / 3;
            g.a = new Vector3[count]; g.e1 = new Vector3[count]; g.e2 = new Vector3[count]; g.n = new Vector3[count];
            Vector3 mn = Vector3.positiveInfinity, mx = -mn;
            for (int i = 0; i < count; i++)
            {
                int ia = tris[3 * i], ib = tris[3 * i + 1], ic = tris[3 * i + 2];
                if ((uint)ia >= world.Length || (uint)ib >= world.Length || (uint)ic >= world.Length) continue;
                Vector3 a = world[ia], b = world[ib], c = world[ic];
                g.a[i] = a; g.e1[i] = b - a; g.e2[i] = c - a; g.n[i] = Vector3.Cross(b - a, c - a).normalized;
                mn = Vector3.Min(mn, Vector3.Min(a, Vector3.Min(b, c))); mx = Vector3.Max(mx, Vector3.Max(a, Vector3.Max(b, c)));
            }
            g.box = new Bounds(); g.box.SetMinMax(mn, mx); g.box.Expand(1e-4f);
            return g;
        }

        // Slab test of the ray against an AABB, t in [0, maxDistance].
        static bool RayHitsBox(Vector3 o, Vector3 d, Bounds b, float maxDistance)
        {
            Vector3 mn = b.min, mx = b.max;
            float t0 = 0f, t1 = maxDistance;
            for (int k = 0; k < 3; k++)
            {
                if (Math.Abs(d[k]) < 1e-12f) { if (o[k] < mn[k] || o[k] > mx[k]) return false; continue; }
                float inv = 1f / d[k], ta = (mn[k] - o[k]) * inv, tb = (mx[k] - o[k]) * inv;
                if (ta > tb) { var s = ta; ta = tb; tb = s; }
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                if (t0 > t1) return false;
            }
            return true;
        }

        // Nearest hit on one collider (one hit per collider, as the engine's multi-hit queries do).
        static bool RaycastCollider(Collider col, Vector3 o, Vector3 d, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var g = GetGeometry(col);
            if (g.a.Length == 0 || !RayHitsBox(o, d, g.box, maxDistance)) return false;
            float best = float.PositiveInfinity; int bestI = -1;
            const float eps = 1e-6f;
            for (int i = 0; i < g.a.Length; i++)
            {
                Vector3 nrm = g.n[i];
                if (!queriesHitBackfaces && Vector3.Dot(nrm, d) > 0f) continue;
                Vector3 e1 = g.e1[i], e2 = g.e2[i];
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                float inv = 1f / det;
                Vector3 s = o - g.a[i];
                float u = Vector3.Dot(s, p) * inv;
                if (u < -eps || u > 1f + eps) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, q) * inv;
                if (v < -eps || u + v > 1f + eps) continue;
                float t = Vector3.Dot(e2, q) * inv;
                if (t < 0f || t > maxDistance || t >= best) continue;
                best = t; bestI = i;
            }
            if (bestI < 0) return false;
            hit = new RaycastHit { point = o + d * best, normal = g.n[bestI], distance = best, triangleIndex = bestI, m_Collider = col };
            return true;
        }

        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-20f || float.IsNaN(maxDistance) || maxDistance < 0f) return hits;
            Vector3 d = direction.normalized;
            foreach (var g in World.objects)
            {
                if (!Live(g) || (layerMask & (1 << (g.layer & 31))) == 0) continue;
                foreach (var c in g.m_Components)
                    if ((c is MeshCollider || c is BoxCollider) && Usable((Collider)c) && RaycastCollider((Collider)c, origin, d, maxDistance, out var hit))
                        hits.Add(hit);
            }
            // Unity gives multi-hit results in no guaranteed order, while this stub sorts them by
            // distance, so RaycastNonAlloc fills results nearest first.
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        /// <summary>
        /// The default mask of -1 here includes layer 2 (Ignore Raycast), and so does Raycast's
        /// below; Unity's default, DefaultRaycastLayers, leaves that layer out.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            var hits = CastAll(origin, direction, maxDistance, layerMask);
            int count = Math.Min(hits.Count, results?.Length ?? 0);
            hits.CopyTo(0, results ?? new RaycastHit[0], 0, count);
            return count;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            var hits = CastAll(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
    }
}
