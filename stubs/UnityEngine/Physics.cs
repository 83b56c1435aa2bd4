// Stand-in for the Unity engine's physics: colliders, raycasts, layers, triggers, rigidbodies and collisions.
//
// Where it parts from the engine:
// - Colliders are boxes, spheres and capsules (along the object's up axis) placed by their
//   object's transform; only enabled colliders on active objects count.
// - Raycasts hit triggers too and never a collider the ray starts inside; RaycastAll gives one hit
//   per collider, nearest first.
// - Layers: a fixed table (see LayerMask). The scripts test raw numbers 9-12 as the layers that
//   block a monster's step, so the game's layers are Player 8, Obstacle 9, Environment 10,
//   Monster 11, Barrier 12.
// - Triggers: once a frame (Simulate, after Update) every trigger is tested against every other
//   collider; OnTriggerEnter goes to both objects when a pair starts overlapping and OnTriggerExit
//   when it stops. The engine only reports pairs with a Rigidbody in them; the party and the
//   monsters have none here, so a collider that has moved since it was first seen counts as
//   moving, like one with a Rigidbody, and scenery lying still against a trigger never sets it
//   off. An object never triggers itself, its parents or its children. A collider that is
//   disabled, deactivated or destroyed inside a trigger leaves without OnTriggerExit.
// - Rigidbody: no gravity (the only body is the spell projectile, which flies level). It moves
//   by velocity * dt in small sub-steps; when one of its colliders starts touching a solid
//   collider, OnCollisionEnter(Collision) goes to both objects and the body goes no further that
//   frame (it is not stopped or bounced: every script it hits destroys it or lets it pass).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>A set of layers as bits.</summary>
    public struct LayerMask
    {
        private int _mask;

        // The layers the scenes and scripts name: the engine's UI layer, then the game's.
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            ["UI"] = 5,
            ["Player"] = 8,
            ["Obstacle"] = 9,
            ["Environment"] = 10,
            ["Monster"] = 11,
            ["Barrier"] = 12,
        };

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };

        /// <summary>The number of a named layer, or -1 for a name not in the table.</summary>
        public static int NameToLayer(string layerName) => Layers.TryGetValue(layerName, out int layer) ? layer : -1;
    }

    /// <summary>What a ray hit: the collider and how far along the ray.</summary>
    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, float distance)
        {
            this.collider = collider;
            this.distance = distance;
        }

        public Collider collider { get; }
        public float distance { get; }
    }

    /// <summary>The box around a collider in world space; only its centre is asked for.</summary>
    public struct Bounds
    {
        internal Bounds(Vector3 center)
        {
            this.center = center;
        }

        public Vector3 center { get; }
    }

    /// <summary>
    /// Base of the colliders. The shape members are public fields, so that scene and prefab files
    /// can set them and Instantiate copies them with the object.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool enabled = true;

        public bool isTrigger;

        public Bounds bounds
        {
            get
            {
                Physics.Shape shape = BuildShape();
                return new Bounds(((shape.Min + shape.Max) * 0.5).ToVector3());
            }
        }

        // The collider's shape in world space now.
        internal abstract Physics.Shape BuildShape();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = new Vector3(0f, 0f, 0f);

        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal override Physics.Shape BuildShape()
        {
            Physics.Frame f = Physics.Frame.Of(this);
            return Physics.Shape.Box(f.Point(center), f.Right, f.Up, f.Forward,
                new Physics.V3(Math.Abs(size.x * f.Scale.X) * 0.5, Math.Abs(size.y * f.Scale.Y) * 0.5, Math.Abs(size.z * f.Scale.Z) * 0.5));
        }
    }

    /// <summary>A sphere of the radius about the object's origin, scaled by its largest scale.</summary>
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Physics.Shape BuildShape()
        {
            Physics.Frame f = Physics.Frame.Of(this);
            double scale = Math.Max(Math.Abs(f.Scale.X), Math.Max(Math.Abs(f.Scale.Y), Math.Abs(f.Scale.Z)));
            return Physics.Shape.Capsule(f.Position, f.Position, radius * scale);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = new Vector3(0f, 0f, 0f);

        public float radius = 0.5f;

        public float height = 2f;

        /// <summary>A capsule along the object's up axis.</summary>
        internal override Physics.Shape BuildShape()
        {
            Physics.Frame f = Physics.Frame.Of(this);
            double r = Math.Abs(radius) * Math.Max(Math.Abs(f.Scale.X), Math.Abs(f.Scale.Z));
            double half = Math.Max(Math.Abs(height) * Math.Abs(f.Scale.Y) * 0.5, r);
            Physics.V3 c = f.Point(center);
            return Physics.Shape.Capsule(c - f.Up * (half - r), c + f.Up * (half - r), r);
        }
    }

    /// <summary>
    /// A body that moves by its velocity every frame. AddForce works as the engine's default
    /// ForceMode.Force applied for one physics step of the engine's default fixed time step (0.02 s)
    /// on a body of mass 1: the velocity grows by force * 0.02. So Projectile.Begin's one push of
    /// ProjectileForce 200 (a cast spell, Global.ProjectileSpeedCast) sends the projectile at 4 units
    /// (4 grid cells) a second, and 100 (a mask's, Global.ProjectileSpeedMask) at 2.
    /// </summary>
    public class Rigidbody : Component
    {
        private const float ForceStep = 0.02f;

        internal Vector3 _velocity = new Vector3(0f, 0f, 0f);

        public void AddForce(Vector3 force)
        {
            _velocity = new Vector3(_velocity.x + force.x * ForceStep, _velocity.y + force.y * ForceStep, _velocity.z + force.z * ForceStep);
        }
    }

    /// <summary>What OnCollisionEnter is given: the other collider of the contact.</summary>
    public class Collision
    {
        internal Collision(Collider collider)
        {
            this.collider = collider;
        }

        public Collider collider { get; }
    }

    public static class Physics
    {
        // How deep two shapes must sink into each other to count as overlapping, so that shapes
        // that only touch (a capsule filling its grid cell against the next cell's wall) do not.
        private const double Penetration = 1e-4;

        // The longest step a moving body takes between contact checks.
        private const double MaxSubStep = 0.05;

        private static int _frame;

        private static readonly Dictionary<Collider, ColliderState> _states =
            new Dictionary<Collider, ColliderState>(ReferenceEqualityComparer.Instance);

        private static HashSet<Pair> _triggerPairs = new HashSet<Pair>();

        private static HashSet<Pair> _contactPairs = new HashSet<Pair>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, ~0);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            double best = double.MaxValue;
            V3 o, d;
            if (!MakeRay(origin, direction, out o, out d) || maxDistance < 0f)
                return false;
            foreach (Entry e in LiveColliders())
            {
                double t;
                if (!InMask(e.Collider, layerMask) || !RayShape(o, d, maxDistance, ref e.Shape, out t))
                    continue;
                if (t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit(e.Collider, (float)t);
                    found = true;
                }
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            return RaycastAll(origin, direction, maxDistance, ~0);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            V3 o, d;
            if (!MakeRay(origin, direction, out o, out d) || maxDistance < 0f)
                return hits.ToArray();
            foreach (Entry e in LiveColliders())
            {
                double t;
                if (InMask(e.Collider, layerMask) && RayShape(o, d, maxDistance, ref e.Shape, out t))
                    hits.Add(new RaycastHit(e.Collider, (float)t));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        private static bool MakeRay(Vector3 origin, Vector3 direction, out V3 o, out V3 d)
        {
            o = new V3(origin);
            d = new V3(direction);
            double len = d.Length;
            if (len < 1e-12 || double.IsNaN(len))
                return false;
            d = d * (1.0 / len);
            return true;
        }

        private static bool InMask(Collider c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        // The distance along the ray (o + t d, d of length 1) at which it enters the shape, within
        // maxDistance. A ray that starts inside the shape does not hit it.
        private static bool RayShape(V3 o, V3 d, double maxDistance, ref Shape s, out double t)
        {
            t = 0;
            if (s.Kind == ShapeKind.Box)
            {
                double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;
                V3 rel = o - s.A;
                for (int i = 0; i < 3; i++)
                {
                    V3 axis = s.Axis(i);
                    double h = s.Half[i];
                    double lo = V3.Dot(rel, axis);
                    double ld = V3.Dot(d, axis);
                    if (Math.Abs(ld) < 1e-12)
                    {
                        if (Math.Abs(lo) > h)
                            return false;
                        continue;
                    }
                    double t1 = (-h - lo) / ld, t2 = (h - lo) / ld;
                    if (t1 > t2)
                    {
                        double tmp = t1;
                        t1 = t2;
                        t2 = tmp;
                    }
                    if (t1 > tMin)
                        tMin = t1;
                    if (t2 < tMax)
                        tMax = t2;
                    if (tMin > tMax)
                        return false;
                }
                if (tMin < -1e-6)
                    return false; // starts inside, or the box is behind
                t = Math.Max(tMin, 0);
                return t <= maxDistance;
            }

            // Capsule (a sphere is a capsule of no length).
            double r = s.Radius;
            if (DistPointSegment(o, s.A, s.B) < r - 1e-6)
                return false; // starts inside
            double best = double.MaxValue;
            double tc;
            if (RaySphere(o, d, s.A, r, out tc) && tc < best)
                best = tc;
            if (RaySphere(o, d, s.B, r, out tc) && tc < best)
                best = tc;
            V3 seg = s.B - s.A;
            double len = seg.Length;
            if (len > 1e-12)
            {
                V3 a = seg * (1.0 / len);
                V3 m = o - s.A;
                V3 dPerp = d - a * V3.Dot(d, a);
                V3 mPerp = m - a * V3.Dot(m, a);
                double qa = V3.Dot(dPerp, dPerp);
                if (qa > 1e-12)
                {
                    double qb = V3.Dot(mPerp, dPerp);
                    double qc = V3.Dot(mPerp, mPerp) - r * r;
                    double disc = qb * qb - qa * qc;
                    if (disc >= 0)
                    {
                        double tt = (-qb - Math.Sqrt(disc)) / qa;
                        double along = V3.Dot(m, a) + tt * V3.Dot(d, a);
                        if (tt >= -1e-6 && along >= 0 && along <= len && tt < best)
                            best = Math.Max(tt, 0);
                    }
                }
            }
            if (best > maxDistance)
                return false;
            t = best;
            return true;
        }

        // The entry of a ray into a sphere the ray starts outside of.
        private static bool RaySphere(V3 o, V3 d, V3 c, double r, out double t)
        {
            t = 0;
            V3 m = o - c;
            double b = V3.Dot(m, d);
            double cc = V3.Dot(m, m) - r * r;
            double disc = b * b - cc;
            if (disc < 0)
                return false;
            t = -b - Math.Sqrt(disc);
            if (t < -1e-6)
                return false;
            t = Math.Max(t, 0);
            return true;
        }

        /// <summary>
        /// One physics frame: moves the rigidbodies, then sends the collision and trigger messages.
        /// The frame loop calls it once a frame, after Update.
        /// </summary>
        internal static void Simulate(float dt)
        {
            _frame++;
            List<Entry> entries = LiveColliders();
            List<Message> messages = new List<Message>();

            // Each collider's rigidbody, its own or its nearest parent's.
            foreach (Entry e in entries)
                e.Body = AttachedBody(e.Collider);

            // 1. Move the bodies and find their contacts.
            HashSet<Pair> touching = new HashSet<Pair>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                MoveBody(body, dt, entries, touching, messages);
            _contactPairs = touching;

            // 2. The shapes where they are now; which colliders have moved.
            foreach (Entry e in entries)
            {
                e.Shape = e.Collider.BuildShape();
                ColliderState state;
                if (!_states.TryGetValue(e.Collider, out state))
                {
                    state = new ColliderState();
                    _states[e.Collider] = state;
                    state.Last = e.Shape;
                }
                else if (!Shape.Same(ref state.Last, ref e.Shape))
                {
                    state.Moved = true;
                    state.Last = e.Shape;
                }
                state.Frame = _frame;
                e.Moved = state.Moved;
            }
            // A collider switched off keeps what it knows; a destroyed one is forgotten.
            List<Collider> gone = new List<Collider>();
            foreach (KeyValuePair<Collider, ColliderState> kv in _states)
            {
                if (kv.Value.Frame != _frame && kv.Key == null)
                    gone.Add(kv.Key);
            }
            foreach (Collider c in gone)
                _states.Remove(c);

            // 3. Trigger pairs that overlap now.
            Dictionary<Collider, Entry> live = new Dictionary<Collider, Entry>(ReferenceEqualityComparer.Instance);
            foreach (Entry e in entries)
                live[e.Collider] = e;
            HashSet<Pair> overlapping = new HashSet<Pair>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count; j++)
                {
                    Entry b = entries[j];
                    if (!TriggerPairCounts(a, b) || !Shape.BoxesMeet(ref a.Shape, ref b.Shape))
                        continue;
                    if (Overlap(ref a.Shape, ref b.Shape))
                        overlapping.Add(new Pair(a.Collider, b.Collider));
                }
            }
            foreach (Pair p in _triggerPairs)
            {
                if (overlapping.Contains(p))
                    continue;
                Entry a, b;
                // Gone, disabled or deactivated: it leaves without a message.
                if (live.TryGetValue(p.A, out a) && live.TryGetValue(p.B, out b) && TriggerPairCounts(a, b))
                    AddBoth(messages, "OnTriggerExit", p, false);
            }
            foreach (Pair p in overlapping)
            {
                if (!_triggerPairs.Contains(p))
                    AddBoth(messages, "OnTriggerEnter", p, false);
            }
            _triggerPairs = overlapping;

            // 4. The messages, once the step is done.
            foreach (Message m in messages)
            {
                if (m.To != null)
                    m.To.gameObject.SendMessage(m.Name, m.Argument, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Moves a body by its velocity in sub-steps, checking its solid colliders against the
        // other solid colliders after each; a new contact stops it for this frame.
        private static void MoveBody(Rigidbody body, float dt, List<Entry> entries, HashSet<Pair> touching, List<Message> messages)
        {
            List<Entry> own = new List<Entry>();
            double thinnest = double.MaxValue;
            foreach (Entry e in entries)
            {
                if (!ReferenceEquals(e.Body, body) || e.Collider.isTrigger)
                    continue;
                own.Add(e);
                thinnest = Math.Min(thinnest, e.Shape.Radius); // a body's colliders are spheres here
            }

            Transform t = body.transform;
            V3 start = new V3(t.position);
            V3 move = new V3(body._velocity) * dt;
            double length = move.Length;
            int steps = 1;
            if (length > 0)
            {
                double step = Math.Min(MaxSubStep, Math.Max(thinnest * 0.5, 0.005));
                steps = (int)Math.Min(1000, Math.Max(1, Math.Ceiling(length / step)));
            }

            for (int k = 1; k <= steps; k++)
            {
                if (length > 0)
                    t.position = (start + move * ((double)k / steps)).ToVector3();
                if (own.Count == 0)
                    continue;

                bool newContact = false;
                foreach (Entry a in own)
                {
                    a.Shape = a.Collider.BuildShape();
                    foreach (Entry b in entries)
                    {
                        if (b.Collider.isTrigger || ReferenceEquals(b.Body, body))
                            continue;
                        Shape bs = b.Body != null ? b.Collider.BuildShape() : b.Shape;
                        if (!Shape.BoxesMeet(ref a.Shape, ref bs) || !Overlap(ref a.Shape, ref bs))
                            continue;
                        Pair p = new Pair(a.Collider, b.Collider);
                        if (touching.Add(p) && !_contactPairs.Contains(p))
                        {
                            AddBoth(messages, "OnCollisionEnter", p, true);
                            newContact = true;
                        }
                    }
                }
                if (newContact)
                    break;
            }
        }

        private static Rigidbody AttachedBody(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                Rigidbody body = t.GetComponent<Rigidbody>();
                if (body != null)
                    return body;
            }
            return null;
        }

        // Whether a pair is watched for OnTriggerEnter/Exit (see the notes at the top): a trigger
        // (none has a Rigidbody here) and another collider that has one or has moved.
        private static bool TriggerPairCounts(Entry a, Entry b)
        {
            if (a.Collider.isTrigger == b.Collider.isTrigger)
                return false;
            Entry other = a.Collider.isTrigger ? b : a;
            return (other.Body != null || other.Moved) && !Related(a.Collider.transform, b.Collider.transform);
        }

        // The same object, or one is a parent (at any depth) of the other.
        private static bool Related(Transform a, Transform b)
        {
            for (Transform t = a; t != null; t = t.parent)
            {
                if (ReferenceEquals(t, b))
                    return true;
            }
            for (Transform t = b; t != null; t = t.parent)
            {
                if (ReferenceEquals(t, a))
                    return true;
            }
            return false;
        }

        // A message to each side of a pair, naming the other side's collider.
        private static void AddBoth(List<Message> messages, string name, Pair p, bool collision)
        {
            messages.Add(new Message(p.A, name, collision ? (object)new Collision(p.B) : p.B));
            messages.Add(new Message(p.B, name, collision ? (object)new Collision(p.A) : p.A));
        }

        // Every collider that counts now, with its shape.
        private static List<Entry> LiveColliders()
        {
            List<Entry> list = new List<Entry>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c.enabled)
                    list.Add(new Entry { Collider = c, Shape = c.BuildShape() });
            }
            return list;
        }

        private sealed class Entry
        {
            public Collider Collider;
            public Shape Shape;
            public Rigidbody Body;
            public bool Moved;
        }

        private sealed class ColliderState
        {
            public Shape Last;
            public bool Moved;
            public int Frame;
        }

        private readonly record struct Message(Collider To, string Name, object Argument);

        // Two colliders, in either order.
        private struct Pair : IEquatable<Pair>
        {
            public readonly Collider A;
            public readonly Collider B;

            public Pair(Collider a, Collider b)
            {
                A = a;
                B = b;
            }

            public bool Equals(Pair other) =>
                (ReferenceEquals(A, other.A) && ReferenceEquals(B, other.B)) ||
                (ReferenceEquals(A, other.B) && ReferenceEquals(B, other.A));

            public override int GetHashCode() => RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
        }

        internal enum ShapeKind
        {
            Capsule, // A to B, Radius; a sphere has A == B
            Box      // centre A, axes, Half
        }

        /// <summary>A collider's shape in world space, with the box around it.</summary>
        internal struct Shape
        {
            public ShapeKind Kind;
            public V3 A, B;
            public double Radius;
            public V3 Ax0, Ax1, Ax2;
            public V3 Half;
            public V3 Min, Max;

            public static Shape Capsule(V3 a, V3 b, double radius)
            {
                Shape s = default(Shape);
                s.Kind = ShapeKind.Capsule;
                s.A = a;
                s.B = b;
                s.Radius = radius;
                V3 r = new V3(radius, radius, radius);
                s.Min = V3.Min(a, b) - r;
                s.Max = V3.Max(a, b) + r;
                return s;
            }

            public static Shape Box(V3 center, V3 right, V3 up, V3 forward, V3 half)
            {
                Shape s = default(Shape);
                s.Kind = ShapeKind.Box;
                s.A = center;
                s.Ax0 = right;
                s.Ax1 = up;
                s.Ax2 = forward;
                s.Half = half;
                V3 ext = new V3(
                    Math.Abs(right.X) * half.X + Math.Abs(up.X) * half.Y + Math.Abs(forward.X) * half.Z,
                    Math.Abs(right.Y) * half.X + Math.Abs(up.Y) * half.Y + Math.Abs(forward.Y) * half.Z,
                    Math.Abs(right.Z) * half.X + Math.Abs(up.Z) * half.Y + Math.Abs(forward.Z) * half.Z);
                s.Min = center - ext;
                s.Max = center + ext;
                return s;
            }

            public V3 Axis(int i) => i == 0 ? Ax0 : i == 1 ? Ax1 : Ax2;

            public static bool BoxesMeet(ref Shape a, ref Shape b)
            {
                return a.Min.X <= b.Max.X && b.Min.X <= a.Max.X &&
                       a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y &&
                       a.Min.Z <= b.Max.Z && b.Min.Z <= a.Max.Z;
            }

            public static bool Same(ref Shape a, ref Shape b)
            {
                return a.Kind == b.Kind && V3.Near(a.A, b.A) && V3.Near(a.B, b.B) && Math.Abs(a.Radius - b.Radius) < 1e-6 &&
                       V3.Near(a.Ax0, b.Ax0) && V3.Near(a.Ax1, b.Ax1) && V3.Near(a.Ax2, b.Ax2) && V3.Near(a.Half, b.Half);
            }
        }

        private static bool Overlap(ref Shape a, ref Shape b)
        {
            if (a.Kind == ShapeKind.Capsule && b.Kind == ShapeKind.Capsule)
                return DistSegmentSegment(a.A, a.B, b.A, b.B) < a.Radius + b.Radius - Penetration;
            if (a.Kind == ShapeKind.Capsule)
                return DistSegmentBox(a.A, a.B, ref b) < a.Radius - Penetration;
            if (b.Kind == ShapeKind.Capsule)
                return DistSegmentBox(b.A, b.B, ref a) < b.Radius - Penetration;
            throw new NotSupportedException("two boxes: every trigger here is a capsule, every rigidbody a sphere");
        }

        private static double DistPointSegment(V3 p, V3 a, V3 b)
        {
            V3 ab = b - a;
            double len2 = V3.Dot(ab, ab);
            double t = len2 < 1e-18 ? 0 : Clamp01(V3.Dot(p - a, ab) / len2);
            return (p - (a + ab * t)).Length;
        }

        // The least distance between two segments (points are segments of no length).
        private static double DistSegmentSegment(V3 p1, V3 q1, V3 p2, V3 q2)
        {
            V3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            double a = V3.Dot(d1, d1), e = V3.Dot(d2, d2), f = V3.Dot(d2, r);
            double s, t;
            if (a < 1e-18 && e < 1e-18)
                return r.Length;
            if (a < 1e-18)
            {
                s = 0;
                t = Clamp01(f / e);
            }
            else
            {
                double c = V3.Dot(d1, r);
                if (e < 1e-18)
                {
                    t = 0;
                    s = Clamp01(-c / a);
                }
                else
                {
                    double b = V3.Dot(d1, d2);
                    double denom = a * e - b * b;
                    s = denom > 1e-18 ? Clamp01((b * f - c * e) / denom) : 0;
                    t = (b * s + f) / e;
                    if (t < 0)
                    {
                        t = 0;
                        s = Clamp01(-c / a);
                    }
                    else if (t > 1)
                    {
                        t = 1;
                        s = Clamp01((b - c) / a);
                    }
                }
            }
            return ((p1 + d1 * s) - (p2 + d2 * t)).Length;
        }

        private static double DistPointBox(V3 p, ref Shape box)
        {
            V3 rel = p - box.A;
            double sum = 0;
            for (int i = 0; i < 3; i++)
            {
                double l = V3.Dot(rel, box.Axis(i));
                double h = box.Half[i];
                double excess = l > h ? l - h : l < -h ? -h - l : 0;
                sum += excess * excess;
            }
            return Math.Sqrt(sum);
        }

        // The distance from a point of the segment to the box is convex along the segment, so a
        // golden-section search finds its least value.
        private static double DistSegmentBox(V3 a, V3 b, ref Shape box)
        {
            V3 ab = b - a;
            if (V3.Dot(ab, ab) < 1e-18)
                return DistPointBox(a, ref box);
            const double G = 0.6180339887498949;
            double lo = 0, hi = 1;
            double x1 = hi - G * (hi - lo), x2 = lo + G * (hi - lo);
            double f1 = DistPointBox(a + ab * x1, ref box), f2 = DistPointBox(a + ab * x2, ref box);
            for (int i = 0; i < 60; i++)
            {
                if (f1 <= f2)
                {
                    hi = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = hi - G * (hi - lo);
                    f1 = DistPointBox(a + ab * x1, ref box);
                }
                else
                {
                    lo = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = lo + G * (hi - lo);
                    f2 = DistPointBox(a + ab * x2, ref box);
                }
            }
            double best = Math.Min(f1, f2);
            best = Math.Min(best, DistPointBox(a, ref box));
            return Math.Min(best, DistPointBox(b, ref box));
        }

        private static double Clamp01(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        /// <summary>A collider's object placed in the world: position, axes and scale.</summary>
        internal struct Frame
        {
            public V3 Position, Right, Up, Forward, Scale;

            public static Frame Of(Component c)
            {
                Transform t = c.transform;
                Frame f;
                f.Position = new V3(t.position);
                f.Right = new V3(t.right).Normalized();
                f.Up = new V3(t.up).Normalized();
                f.Forward = new V3(t.forward).Normalized();
                // The scale in the world: the local scales of the object and its parents, axis by
                // axis (the engine's lossyScale, for parents turned by right angles or not at all).
                V3 s = new V3(1, 1, 1);
                for (Transform p = t; p != null; p = p.parent)
                {
                    Vector3 ls = p.localScale;
                    s = new V3(s.X * ls.x, s.Y * ls.y, s.Z * ls.z);
                }
                f.Scale = s;
                return f;
            }

            // A point of the object's own space, in the world.
            public V3 Point(Vector3 local) =>
                Position + Right * (local.x * Scale.X) + Up * (local.y * Scale.Y) + Forward * (local.z * Scale.Z);
        }

        /// <summary>A vector in doubles, for the geometry.</summary>
        internal readonly struct V3
        {
            public readonly double X, Y, Z;

            public V3(double x, double y, double z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public V3(Vector3 v) : this(v.x, v.y, v.z) { }

            public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;

            public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

            public V3 Normalized()
            {
                double len = Length;
                return len > 1e-12 ? this * (1.0 / len) : this;
            }

            public Vector3 ToVector3() => new Vector3((float)X, (float)Y, (float)Z);

            public static V3 operator +(V3 a, V3 b) => new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
            public static V3 operator -(V3 a, V3 b) => new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
            public static V3 operator *(V3 a, double k) => new V3(a.X * k, a.Y * k, a.Z * k);

            public static double Dot(V3 a, V3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
            public static V3 Min(V3 a, V3 b) => new V3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
            public static V3 Max(V3 a, V3 b) => new V3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

            public static bool Near(V3 a, V3 b) =>
                Math.Abs(a.X - b.X) < 1e-6 && Math.Abs(a.Y - b.Y) < 1e-6 && Math.Abs(a.Z - b.Z) < 1e-6;
        }
    }
}
