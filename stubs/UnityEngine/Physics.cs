// Stand-in for the Unity engine, not a physics engine: bodies fall and move by their velocity, land on the top of solid
// boxes without a body, and overlapping boxes send the trigger and collision messages. There is no other collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1, drag, gravityScale = 1;
        public bool isKinematic;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
            velocity += force / mass * (mode == ForceMode2D.Force ? Time.deltaTime : 1);
    }

    // A box of size around its position plus offset.
    public class Collider2D : Component
    {
        public Vector2 size = new Vector2(1, 1), offset;
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody2D>() is Rigidbody2D body) return body;
                return null;
            }
        }

        /// <summary>
        /// Neither size nor offset is scaled by the transform here, unlike Unity, whose box grows
        /// with the object's scale.
        /// </summary>
        internal Vector2 center => (Vector2)transform.position + offset;

        // Touching counts.
        internal bool Overlaps(Collider2D other) =>
            Mathf.Abs(center.x - other.center.x) <= (size.x + other.size.x) / 2 + 0.0001f &&
            Mathf.Abs(center.y - other.center.y) <= (size.y + other.size.y) / 2 + 0.0001f;
    }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    public struct RaycastHit2D
    {
        public Transform transform;
    }

    public static class Physics2D
    {
        private static readonly Vector2 gravity = new Vector2(0, -9.81f);
        private static HashSet<(Collider2D, Collider2D)> overlapping = new HashSet<(Collider2D, Collider2D)>();

        // Only the zero direction, the way src/ calls it: the first active box that holds the point.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            // The distance is ignored too, and the hit carries only the transform.
            Collider2D hit = Engine.Active<Collider2D>().FirstOrDefault(c => Mathf.Abs(c.center.x - origin.x) <= c.size.x / 2 && Mathf.Abs(c.center.y - origin.y) <= c.size.y / 2);
            return new RaycastHit2D { transform = hit?.transform };
        }

        internal static void Clear() => overlapping.Clear();

        internal static void Step()
        {
            List<Collider2D> colliders = Engine.Active<Collider2D>();
            // Kinematic bodies do not move at all here, unlike Unity, where a kinematic body still
            // moves by its velocity.
            foreach (Rigidbody2D body in Engine.Active<Rigidbody2D>().Where(b => !b.isKinematic)) Move(body, colliders);

            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    if (bodyA == bodyB || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy || !a.Overlaps(b)) continue;
                    now.Add((a, b));
                    if (overlapping.Contains((a, b))) continue;
                    if (a.isTrigger || b.isTrigger) { Tell(a, "OnTriggerEnter2D", b); Tell(b, "OnTriggerEnter2D", a); }
                    else Collide(a, b, "OnCollisionEnter2D");
                }
            // No OnTriggerExit2D or stay messages are sent here, unlike Unity.
            foreach ((Collider2D a, Collider2D b) in overlapping)
                if (!now.Contains((a, b)) && !a.isTrigger && !b.isTrigger) Collide(a, b, "OnCollisionExit2D");
            overlapping = now;
        }

        // Gravity and drag, then the move; a solid box coming down onto the top of a solid box without a body stands on it.
        private static void Move(Rigidbody2D body, List<Collider2D> colliders)
        {
            body.velocity += gravity * body.gravityScale * Time.deltaTime;
            body.velocity *= 1 / (1 + Time.deltaTime * body.drag);
            Vector2 from = body.transform.position, to = from + body.velocity * Time.deltaTime;
            Collider2D own = body.GetComponent<Collider2D>();
            if (own != null && !own.isTrigger)
                foreach (Collider2D floor in colliders.Where(c => !c.isTrigger && c.attachedRigidbody == null))
                {
                    float top = floor.center.y + floor.size.y / 2, bottom = own.offset.y - own.size.y / 2;
                    if (Mathf.Abs(to.x + own.offset.x - floor.center.x) < (own.size.x + floor.size.x) / 2 &&
                        from.y + bottom >= top - 0.0001f && to.y + bottom < top)
                    {
                        to.y = top - bottom;
                        body.velocity.y = 0;
                    }
                }
            body.transform.position = new Vector3(to.x, to.y, body.transform.position.z);
        }

        private static void Collide(Collider2D a, Collider2D b, string message)
        {
            Tell(a, message, new Collision2D { gameObject = b.gameObject });
            Tell(b, message, new Collision2D { gameObject = a.gameObject });
        }

        private static void Tell(Collider2D collider, string message, object arg)
        {
            Engine.Send(collider.gameObject, message, arg);
            Rigidbody2D body = collider.attachedRigidbody;
            if (body != null && body.gameObject != collider.gameObject) Engine.Send(body.gameObject, message, arg);
        }
    }
}
