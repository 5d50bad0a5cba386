// Stand-in for the game engine, not the engine itself: 2D bodies, circle and box colliders,
// distance joints and overlap messages. Bodies move by velocity; nothing is pushed apart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each Simulate call moves live bodies, applies pending MovePosition targets and snaps
    /// distance joints. It then compares this step's overlapping collider pairs with the stored set
    /// to send Enter, Stay and Exit messages. IgnoreCollision pairs are kept by sorted instance
    /// ids.
    /// </summary>
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public enum ForceMode2D { Force, Impulse }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Rigidbody2D : Component
    {
        [NonSerialized] internal bool hasMove;
        [NonSerialized] internal Vector2 moveTarget;

        public RigidbodyType2D bodyType { get; set; }
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        /// <summary>
        /// gravityScale is stored, but Simulate never adds gravity, so a dynamic body moves only by
        /// its velocity; Unity pulls it down by Physics2D.gravity.
        /// </summary>
        public float gravityScale { get; set; } = 1f;
        public bool simulated { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }

        /// <summary>Reads and writes the transform at once.</summary>
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>Applied at the next physics step.</summary>
        public void MovePosition(Vector2 target)
        {
            moveTarget = target;
            hasMove = true;
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
                return;
            Vector2 change = force / Mathf.Max(mass, 0.0001f);
            velocity += mode == ForceMode2D.Impulse ? change : change * Time.fixedDeltaTime;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal Vector2 Center => transform.TransformPoint(offset);

        /// <summary>The point itself when inside, else the nearest point of the shape.</summary>
        public abstract Vector2 ClosestPoint(Vector2 point);

        public bool OverlapPoint(Vector2 point) => (ClosestPoint(point) - point).sqrMagnitude < 1e-8f;

        internal bool Live => !destroyed && enabled && go.activeInHierarchy
            && (attachedRigidbody == null || attachedRigidbody.simulated);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }

        public override Vector2 ClosestPoint(Vector2 point)
        {
            Vector2 center = Center;
            Vector2 d = point - center;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? point : center + d.normalized * r;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal Vector2 HalfSize
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) * 0.5f;
            }
        }

        internal Vector2 Axis => transform.right;

        public override Vector2 ClosestPoint(Vector2 point)
        {
            Vector2 center = Center;
            Vector2 ax = Axis;
            Vector2 ay = new Vector2(-ax.y, ax.x);
            Vector2 d = point - center;
            Vector2 h = HalfSize;
            float lx = Mathf.Clamp(d.x * ax.x + d.y * ax.y, -h.x, h.x);
            float ly = Mathf.Clamp(d.x * ay.x + d.y * ay.y, -h.y, h.y);
            return center + ax * lx + ay * ly;
        }

        internal Vector2[] Corners()
        {
            Vector2 c = Center, h = HalfSize, ax = Axis * h.x, ay = new Vector2(-Axis.y, Axis.x) * h.y;
            return new[] { c + ax + ay, c + ax - ay, c - ax - ay, c - ax + ay };
        }
    }

    public class DistanceJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public float distance { get; set; } = 1f;
        public bool maxDistanceOnly { get; set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    public class Collision2D
    {
        internal ContactPoint2D contact;

        /// <summary>The other collider; gameObject is its rigidbody's object, as in the engine.</summary>
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        /// <summary>
        /// Every collision reports exactly one contact, and GetContact returns it for any index,
        /// while Unity can report several.
        /// </summary>
        public int contactCount => 1;
        public ContactPoint2D GetContact(int index) => contact;
    }

    public static class Physics2D
    {
        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        private static Dictionary<(Collider2D A, Collider2D B), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        /// <summary>
        /// The default mask of -1 matches every layer, including Ignore Raycast, while Unity's
        /// default is DefaultRaycastLayers.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (Collider2D c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && (c.ClosestPoint(point) - point).sqrMagnitude <= radius * radius)
                    hits.Add(c);
            }

            return hits.ToArray();
        }

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore)
                ignored.Add(Key(a, b));
            else
                ignored.Remove(Key(a, b));
        }

        private static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        internal static void Reset()
        {
            ignored.Clear();
            ClearContacts();
        }

        internal static void ClearContacts() => contacts.Clear();

        private static Collider2D[] Colliders() => Engine.components.OfType<Collider2D>().Where(c => c.Live).ToArray();

        /// <summary>
        /// One physics step: bodies move by velocity, MovePosition lands, joints hold, then the
        /// Enter/Stay/Exit messages for the overlapping pairs.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D rb in Engine.components.OfType<Rigidbody2D>().ToArray())
            {
                if (rb.destroyed || !rb.simulated || !rb.gameObject.activeInHierarchy)
                    continue;
                if (rb.bodyType != RigidbodyType2D.Static)
                {
                    if (rb.drag > 0f)
                        rb.velocity *= 1f / (1f + dt * rb.drag);
                    if (rb.velocity != Vector2.zero)
                        rb.position += rb.velocity * dt;
                    if (rb.angularVelocity != 0f)
                        rb.transform.rotation = Quaternion.Euler(0f, 0f, rb.transform.eulerAngles.z + rb.angularVelocity * dt);
                }

                if (rb.hasMove)
                {
                    rb.hasMove = false;
                    rb.position = rb.moveTarget;
                }
            }

            foreach (DistanceJoint2D joint in Engine.components.OfType<DistanceJoint2D>().ToArray())
            {
                Rigidbody2D body = joint.GetComponent<Rigidbody2D>();
                // The anchor is the connected body's position with no offsets, a null
                // connectedBody makes the joint do nothing, and the body is moved straight to the
                // limit. Unity uses the anchor settings and pins to a world point when
                // connectedBody is null.
                if (joint.destroyed || !joint.enabled || !joint.gameObject.activeInHierarchy || body == null || joint.connectedBody == null)
                    continue;
                Vector2 anchor = joint.connectedBody.position;
                Vector2 d = body.position - anchor;
                float length = d.magnitude;
                if (length > joint.distance || !joint.maxDistanceOnly && length > 0f)
                    body.position = anchor + d / length * joint.distance;
            }

            Dictionary<(Collider2D A, Collider2D B), bool> now = new Dictionary<(Collider2D, Collider2D), bool>();
            Collider2D[] all = Colliders();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // Any pair with a rigidbody on one side counts, so a kinematic body touching a
                    // static collider gets OnCollision messages here. Unity sends none for that
                    // pair unless full kinematic contacts are on.
                    if (ra == null && rb == null || ra == rb || ignored.Contains(Key(a, b)) || !Overlap(a, b))
                        continue;
                    now[a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a)] = a.isTrigger || b.isTrigger;
                }
            }

            Dictionary<(Collider2D A, Collider2D B), bool> before = contacts;
            contacts = now;
            foreach (KeyValuePair<(Collider2D A, Collider2D B), bool> pair in now)
                Notify(pair.Key.A, pair.Key.B, pair.Value, before.ContainsKey(pair.Key) ? "Stay2D" : "Enter2D");
            foreach (KeyValuePair<(Collider2D A, Collider2D B), bool> pair in before)
            {
                if (!now.ContainsKey(pair.Key))
                    Notify(pair.Key.A, pair.Key.B, pair.Value, "Exit2D");
            }
        }

        private static void Notify(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            Deliver(a, b, trigger, phase);
            Deliver(b, a, trigger, phase);
        }

        /// <summary>To the behaviours on the collider's object and on its rigidbody's object.</summary>
        private static void Deliver(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if (self.destroyed)
                return;
            object argument = trigger
                ? other
                : new Collision2D { collider = other, contact = new ContactPoint2D { point = other.ClosestPoint(self.Center) } };
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            Engine.SendToObject(self.gameObject, message, argument);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
                Engine.SendToObject(body.gameObject, message, argument);
        }

        private static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca)
                return (b.ClosestPoint(ca.Center) - ca.Center).sqrMagnitude <= ca.WorldRadius * ca.WorldRadius;
            if (b is CircleCollider2D)
                return Overlap(b, a);
            Vector2[] pa = ((BoxCollider2D)a).Corners(), pb = ((BoxCollider2D)b).Corners();
            foreach (Vector2[] box in new[] { pa, pb })
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector2 axis = box[i + 1] - box[i];
                    if (Separated(axis, pa, pb))
                        return false;
                }
            }

            return true;
        }

        private static bool Separated(Vector2 axis, Vector2[] pa, Vector2[] pb)
        {
            float minA = pa.Min(p => p.x * axis.x + p.y * axis.y), maxA = pa.Max(p => p.x * axis.x + p.y * axis.y);
            float minB = pb.Min(p => p.x * axis.x + p.y * axis.y), maxB = pb.Max(p => p.x * axis.x + p.y * axis.y);
            return maxA < minB || maxB < minA;
        }
    }
}
