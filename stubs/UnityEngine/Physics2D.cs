// A stand-in for the Unity engine: plain 2D physics of axis-aligned boxes, stepped by the player loop.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Dynamic bodies here only fall and are pushed out of overlaps. There is no mass, friction,
    /// bounce or rotation, all of which Unity's solver has.
    /// </summary>
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public sealed class Rigidbody2D : Component
    {
        internal Vector2? target;

        public RigidbodyType2D bodyType { get; set; }
        public Vector2 linearVelocity { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>A kinematic body gets there in the next physics step.</summary>
        public void MovePosition(Vector2 position) => target = position;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
        internal Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        /// <summary>
        /// These bounds ignore rotation and have no collider offset. Unity's bounds enclose the
        /// rotated, offset box.
        /// </summary>
        public override Bounds bounds => new(transform.position, Vector3.Scale(transform.lossyScale, size));
    }

    public struct ContactPoint2D
    {
        public Vector2 normal { get; internal set; }
    }

    public sealed class Collision2D
    {
        private readonly ContactPoint2D[] contacts;

        internal Collision2D(Rigidbody2D rigidbody, params ContactPoint2D[] contacts)
        {
            this.rigidbody = rigidbody;
            this.contacts = contacts;
        }

        /// <summary>The other side's body.</summary>
        public Rigidbody2D rigidbody { get; }
        public int contactCount => contacts.Length;
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public static class Physics2D
    {
        /// <summary>
        /// Gravity is fixed here. In Unity, Physics2D.gravity is a public, settable value that each
        /// body scales by its gravityScale.
        /// </summary>
        private static readonly Vector2 gravity = new(0f, -9.81f);
        private static HashSet<(Collider2D, Collider2D)> touching = new(), overlapping = new();

        /// <summary>Bounds are read from the transforms as they are, so there is nothing to push.</summary>
        public static void SyncTransforms() { }

        private static (float x, float y) Overlap(Bounds a, Bounds b) =>
            (Mathf.Min(a.max.x, b.max.x) - Mathf.Max(a.min.x, b.min.x), Mathf.Min(a.max.y, b.max.y) - Mathf.Max(a.min.y, b.min.y));

        internal static void Simulate(float step)
        {
            Collider2D[] colliders = Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None).Where(c => c.enabled).ToArray();
            Rigidbody2D[] bodies = Object.FindObjectsByType<Rigidbody2D>(FindObjectsSortMode.None);
            foreach (Rigidbody2D body in bodies)
            {
                if (body.bodyType == RigidbodyType2D.Kinematic && body.target is Vector2 next) body.position = next;
                body.target = null;
            }
            foreach (Rigidbody2D body in bodies.Where(b => b.bodyType == RigidbodyType2D.Dynamic))
            {
                body.linearVelocity += gravity * step;
                body.position += body.linearVelocity * step;
                // Pushed out of each solid collider along the shallower axis; the velocity into it is zeroed.
                foreach (Collider2D own in colliders.Where(c => !c.isTrigger && c.attachedRigidbody == body))
                    foreach (Collider2D other in colliders.Where(c => !c.isTrigger && c.attachedRigidbody != body))
                    {
                        Bounds a = own.bounds, b = other.bounds;
                        (float x, float y) = Overlap(a, b);
                        if (x <= 0f || y <= 0f) continue;
                        Vector2 v = body.linearVelocity;
                        if (x < y)
                        {
                            float side = a.center.x < b.center.x ? -1f : 1f;
                            body.position += new Vector2(side * x, 0f);
                            if (v.x * side < 0f) v.x = 0f;
                        }
                        else
                        {
                            float side = a.center.y < b.center.y ? -1f : 1f;
                            body.position += new Vector2(0f, side * y);
                            if (v.y * side < 0f) v.y = 0f;
                        }
                        body.linearVelocity = v;
                    }
            }

            var nowTouching = new HashSet<(Collider2D, Collider2D)>();
            var nowOverlapping = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D a in colliders)
                foreach (Collider2D b in colliders)
                {
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    if (a == b || bodyA == bodyB && bodyA != null) continue;
                    (float x, float y) = Overlap(a.bounds, b.bounds);
                    // No OnCollisionEnter2D or OnTriggerStay2D is ever sent here, though Unity
                    // sends both; a touching pair gets OnCollisionStay2D from its first step.
                    if (a.isTrigger || b.isTrigger)
                    {
                        // A trigger pair needs a body on one side.
                        if (x > 0f && y > 0f && (bodyA != null || bodyB != null) && nowOverlapping.Add((a, b)) && !overlapping.Contains((a, b)))
                            a.gameObject.Send("OnTriggerEnter2D", b);
                    }
                    else if (x > -0.01f && y > -0.01f && (bodyA?.bodyType == RigidbodyType2D.Dynamic || bodyB?.bodyType == RigidbodyType2D.Dynamic))
                    {
                        // The normal points from the other collider to this one.
                        Vector2 normal = x > y ? new Vector2(0f, a.bounds.center.y > b.bounds.center.y ? 1f : -1f)
                                               : new Vector2(a.bounds.center.x > b.bounds.center.x ? 1f : -1f, 0f);
                        nowTouching.Add((a, b));
                        a.gameObject.Send("OnCollisionStay2D", new Collision2D(bodyB, new ContactPoint2D { normal = normal }));
                    }
                }
            // Ends are told while both colliders still take part; a destroyed or disabled one sends none.
            foreach (var (a, b) in overlapping.Except(nowOverlapping).Where(p => colliders.Contains(p.Item1) && colliders.Contains(p.Item2)))
                a.gameObject.Send("OnTriggerExit2D", b);
            foreach (var (a, b) in touching.Except(nowTouching).Where(p => colliders.Contains(p.Item1) && colliders.Contains(p.Item2)))
                a.gameObject.Send("OnCollisionExit2D", new Collision2D(b.attachedRigidbody));
            (touching, overlapping) = (nowTouching, nowOverlapping);
        }
    }
}
