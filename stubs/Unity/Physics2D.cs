// Stand-in for Unity's 2D physics, plainly: axis-aligned boxes, gravity, bodies pushed out of solid colliders,
// trigger enter and exit, raycasts and ignored pairs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1), offset;
        internal Vector2 center => (Vector2)transform.position + offset;
        internal Vector2 min => center + size * -0.5f;
        internal Vector2 max => center + size * 0.5f;
    }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;

        // The body's mass is 1; the scripts only give impulses.
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform;
    }

    public static class Physics2D
    {
        const float gravity = -9.81f;
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            }
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        /// <summary>
        /// Only BoxCollider2D components are tested here, whereas Unity's raycast tests every 2D
        /// collider shape.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (var box in Boxes().Where(b => (layerMask & 1 << b.gameObject.layer) != 0))
            {
                float near = 0, far = distance;
                foreach (var (o, d, lo, hi) in new[] { (origin.x, direction.x, box.min.x, box.max.x), (origin.y, direction.y, box.min.y, box.max.y) })
                {
                    if (d == 0)
                    {
                        far = o < lo || o > hi ? -1 : far;
                        continue;
                    }
                    near = Math.Max(near, Math.Min((lo - o) / d, (hi - o) / d));
                    far = Math.Min(far, Math.Max((lo - o) / d, (hi - o) / d));
                }
                if (near <= far && near < nearest)
                {
                    nearest = near;
                    hit = new RaycastHit2D { collider = box, transform = box.transform };
                }
            }
            return hit;
        }

        static List<BoxCollider2D> Boxes() => UnityPlayer.Live().OfType<BoxCollider2D>().ToList();

        static bool Overlap(BoxCollider2D a, BoxCollider2D b) => a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;

        // Gravity moves each body with a solid collider, which is then pushed out of the solid colliders it
        // overlaps, along the shorter way; a body whose collider is a trigger stays where its scripts put it.
        internal static void Step(float deltaTime)
        {
            var boxes = Boxes();
            foreach (var box in boxes.Where(b => !b.isTrigger))
            {
                var body = box.GetComponent<Rigidbody2D>();
                if (body == null)
                {
                    continue;
                }
                body.velocity.y += gravity * deltaTime;
                box.transform.position += (Vector3)(body.velocity * deltaTime);
                foreach (var other in boxes.Where(o => !o.isTrigger && o.gameObject != box.gameObject && !ignored.Contains((box, o)) && Overlap(box, o)))
                {
                    float dx = Math.Min(box.max.x - other.min.x, other.max.x - box.min.x);
                    float dy = Math.Min(box.max.y - other.min.y, other.max.y - box.min.y);
                    var p = box.transform.position;
                    if (dx < dy)
                    {
                        box.transform.position = new Vector3(p.x + (box.center.x < other.center.x ? -dx : dx), p.y, p.z);
                    }
                    else
                    {
                        bool above = box.center.y > other.center.y;
                        box.transform.position = new Vector3(p.x, p.y + (above ? dy : -dy), p.z);
                        body.velocity.y = above ? Math.Max(body.velocity.y, 0) : Math.Min(body.velocity.y, 0);
                    }
                }
            }
        }

        // A trigger and another collider, one of them with a body, start or stop overlapping.
        internal static void Triggers()
        {
            var boxes = Boxes();
            var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var (a, b) = (boxes[i], boxes[j]);
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && (a.GetComponent<Rigidbody2D>() ?? b.GetComponent<Rigidbody2D>()) != null && Overlap(a, b))
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach (var (a, b) in now.Except(touching))
            {
                Tell(a, "OnTriggerEnter2D", b);
                Tell(b, "OnTriggerEnter2D", a);
            }
            foreach (var (a, b) in touching.Except(now))
            {
                Tell(a, "OnTriggerExit2D", b);
                Tell(b, "OnTriggerExit2D", a);
            }
            touching = now;
        }

        static void Tell(Collider2D collider, string message, Collider2D other)
        {
            foreach (var script in collider.gameObject.components.OfType<MonoBehaviour>().Where(s => s))
            {
                UnityPlayer.Send(script, message, other);
            }
        }
    }
}
