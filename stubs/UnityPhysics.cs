// Stand-in for Unity's 2D physics (UnityEngine: Physics2D, Rigidbody2D, colliders, collisions).
// Not Unity's code: axis-aligned boxes, written from how the game calls it, with Unity's documented meaning.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>The Rigidbody2D on this object or its nearest ancestor.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent) {
                    var rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one, offset;

        /// <summary>
        /// The box ignores the transform's scale and rotation, unlike Unity, where a BoxCollider2D
        /// grows and turns with its object.
        /// </summary>
        internal Vector2 Min => (Vector2)transform.position + offset - size / 2;
        internal Vector2 Max => (Vector2)transform.position + offset + size / 2;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1, mass = 1;
        public bool isKinematic;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
            => velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public GameObject gameObject;
        internal Vector2 point;
        /// <summary>
        /// The index is ignored and the one stored point is returned; Unity keeps a separate point
        /// for each contact.
        /// </summary>
        public ContactPoint2D GetContact(int index) => new ContactPoint2D { point = point };
    }

    public static class Physics2D
    {
        private static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();

        /// <summary>Enabled boxes of live objects, in creation order.</summary>
        private static IEnumerable<BoxCollider2D> Boxes()
            => Engine.components.OfType<BoxCollider2D>().Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy);

        private static bool InMask(Component c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            var best = new RaycastHit2D();
            var bestT = float.MaxValue;
            foreach (var box in Boxes()) {
                if (!InMask(box, layerMask)) continue;
                Vector2 min = box.Min, max = box.Max;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                if (!Slab(origin.x, dir.x, min.x, max.x, ref enter, ref exit) || !Slab(origin.y, dir.y, min.y, max.y, ref enter, ref exit)) continue;
                if (exit < 0 || enter > exit) continue;
                var t = Math.Max(enter, 0f);
                if (t > distance + 1e-4f || t >= bestT) continue;
                bestT = t;
                best = new RaycastHit2D { collider = box, point = origin + dir * t, distance = t };
            }
            return best;
        }

        private static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit)
        {
            if (d == 0) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return true;
        }

        private static bool InCircle(BoxCollider2D box, Vector2 p, float r, int mask)
        {
            if (!InMask(box, mask)) return false;
            Vector2 min = box.Min, max = box.Max;
            var closest = new Vector2(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y));
            return (closest - p).sqrMagnitude <= r * r;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
            => Boxes().FirstOrDefault(b => InCircle(b, point, radius, layerMask));

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
            => Boxes().Where(b => InCircle(b, point, radius, layerMask)).ToArray<Collider2D>();

        /// <summary>The physics step: gravity, motion, push-out, then OnCollisionEnter2D for new contacts.</summary>
        internal static void Simulate()
        {
            var dt = Time.fixedDeltaTime;
            // Trigger boxes are left out of every step, so they neither push bodies nor get
            // OnTriggerEnter2D, which Unity sends when a trigger is overlapped.
            var solids = Boxes().Where(b => !b.isTrigger).ToList();
            var bodies = Engine.Live<Rigidbody2D>().ToList();
            var own = new Dictionary<Rigidbody2D, HashSet<BoxCollider2D>>();
            foreach (var rb in bodies) {
                var tree = new HashSet<BoxCollider2D>(Engine.Tree(rb.gameObject).SelectMany(g => g.components).OfType<BoxCollider2D>());
                own[rb] = tree;
                // Kinematic bodies are not moved at all here, even when they have a velocity;
                // Unity moves a kinematic Rigidbody2D by its velocity, only without gravity or
                // forces.
                if (rb.isKinematic || rb.destroyed) continue;
                rb.velocity.y += -9.81f * rb.gravityScale * dt;
                rb.position += rb.velocity * dt;
                foreach (var a in solids.Where(tree.Contains)) {
                    foreach (var b in solids) {
                        if (tree.Contains(b)) continue;
                        Vector2 amin = a.Min, amax = a.Max, bmin = b.Min, bmax = b.Max;
                        float px = Math.Min(amax.x, bmax.x) - Math.Max(amin.x, bmin.x);
                        float py = Math.Min(amax.y, bmax.y) - Math.Max(amin.y, bmin.y);
                        if (px <= 0 || py <= 0) continue;
                        if (px < py) {
                            var sign = amin.x + amax.x < bmin.x + bmax.x ? -1f : 1f;
                            rb.position += new Vector2(sign * px, 0);
                            if (rb.velocity.x * sign < 0) rb.velocity.x = 0;
                        }
                        else {
                            var sign = amin.y + amax.y < bmin.y + bmax.y ? -1f : 1f;
                            rb.position += new Vector2(0, sign * py);
                            if (rb.velocity.y * sign < 0) rb.velocity.y = 0;
                        }
                    }
                }
            }

            // Contacts: pairs (box of a body, other solid box) that overlap or touch within 0.01.
            var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            var fresh = new List<(BoxCollider2D, BoxCollider2D)>();
            foreach (var rb in bodies) {
                foreach (var a in solids.Where(own[rb].Contains)) {
                    foreach (var b in solids) {
                        if (own[rb].Contains(b)) continue;
                        // Unity sends no collision message when neither side is a dynamic body.
                        var brb = b.attachedRigidbody;
                        if (rb.isKinematic && (brb == null || brb.isKinematic)) continue;
                        Vector2 amin = a.Min, amax = a.Max, bmin = b.Min, bmax = b.Max;
                        if (Math.Max(amin.x, bmin.x) - Math.Min(amax.x, bmax.x) > 0.01f) continue;
                        if (Math.Max(amin.y, bmin.y) - Math.Min(amax.y, bmax.y) > 0.01f) continue;
                        var key = a.order < b.order ? (a, b) : (b, a);
                        if (now.Add(key) && !touching.Contains(key)) fresh.Add(key);
                    }
                }
            }
            touching = now;
            // A message goes out only for a pair that was not touching at the last step; this stub
            // never sends OnCollisionStay2D or OnCollisionExit2D, which Unity also sends.
            foreach (var (a, b) in fresh) {
                Vector2 amin = a.Min, amax = a.Max, bmin = b.Min, bmax = b.Max;
                var point = new Vector2((Math.Max(amin.x, bmin.x) + Math.Min(amax.x, bmax.x)) / 2, (Math.Max(amin.y, bmin.y) + Math.Min(amax.y, bmax.y)) / 2);
                Tell(a, b, point);
                Tell(b, a, point);
            }
        }

        /// <summary>OnCollisionEnter2D to side a's object and its body's object, describing side b.</summary>
        private static void Tell(BoxCollider2D a, BoxCollider2D b, Vector2 point)
        {
            var brb = b.attachedRigidbody;
            var collision = new Collision2D { collider = b, gameObject = brb != null ? brb.gameObject : b.gameObject, point = point };
            var arb = a.attachedRigidbody;
            var targets = new List<GameObject> { a.gameObject };
            if (arb != null && arb.gameObject != a.gameObject) targets.Add(arb.gameObject);
            foreach (var go in targets) {
                if (!go) continue;
                foreach (var mb in go.GetComponents<MonoBehaviour>()) mb.Send("OnCollisionEnter2D", collision);
            }
        }
    }
}
