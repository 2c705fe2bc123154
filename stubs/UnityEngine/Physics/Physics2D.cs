// Stand-in for UnityEngine.Physics2D (Unity engine): ray casts and overlaps against the box and
// circle colliders in the world, and the once-a-frame step that moves rigidbodies and sends the
// trigger and collision messages as pairs of colliders start, stay and stop overlapping.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Physics2D
    {
        const int kDefaultRaycastLayers = ~(1 << 2);

        internal struct Shape
        {
            public bool circle;
            public Vector2 center;
            public Vector2 half;
            public float radius;
            public Vector2 min;
            public Vector2 max;

            public static Shape Box(Vector2 c, Vector2 half)
            {
                return new Shape { center = c, half = half, min = c - half, max = c + half };
            }

            public static Shape Circle(Vector2 c, float r)
            {
                var h = new Vector2(r, r);
                return new Shape { circle = true, center = c, radius = r, half = h, min = c - h, max = c + h };
            }
        }

        sealed class Contact
        {
            public Collider2D a, b;
            public bool trigger;
            public Vector2 velocityA, velocityB;
        }

        static readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        static readonly HashSet<long> ignored = new HashSet<long>();

        static long Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) { int t = x; x = y; y = t; }
            return ((long)x << 32) | (uint)y;
        }

        // ---- queries ---------------------------------------------------------------------------

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return Raycast(origin, direction, float.PositiveInfinity, kDefaultRaycastLayers);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return Raycast(origin, direction, distance, kDefaultRaycastLayers);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = CastAll(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
        }

        /// Fills results with the hits nearest first; returns how many were stored.
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = CastAll(origin, direction, distance, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) { results[i] = hits[i]; }
            return n;
        }

        /// The first collider in layerMask that overlaps the box with corners pointA and pointB.
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask)
        {
            Vector2 min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
            Vector2 max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
            Shape area = Shape.Box((min + max) * 0.5f, (max - min) * 0.5f);
            foreach (Collider2D c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && Overlaps(c.WorldShape(), area)) { return c; }
            }
            return null;
        }

        /// The colliders touching collider after the last step; returns how many were stored.
        public static int GetContacts(Collider2D collider, Collider2D[] colliders)
        {
            int n = 0;
            if (collider == null || !collider.InWorld) { return 0; }
            foreach (Contact c in contacts.Values)
            {
                if (n >= colliders.Length) { break; }
                Collider2D other = c.a == collider ? c.b : c.b == collider ? c.a : null;
                if (other != null && other.InWorld) { colliders[n++] = other; }
            }
            return n;
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            long k = Key(collider1, collider2);
            if (ignore) { ignored.Add(k); } else { ignored.Remove(k); }
        }

        static List<Collider2D> Live()
        {
            var result = new List<Collider2D>(Collider2D.live.Count);
            foreach (Collider2D c in Collider2D.live)
            {
                if (c.InWorld) { result.Add(c); }
            }
            return result;
        }

        static List<RaycastHit2D> CastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            float len = direction.magnitude;
            Vector2 dir = len > 0f ? direction / len : Vector2.zero;
            if (distance < 0f) { distance = 0f; }
            foreach (Collider2D c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) { continue; }
                if (RayShape(origin, dir, distance, c.WorldShape(), out float t, out Vector2 normal))
                {
                    hits.Add(new RaycastHit2D(c, origin + dir * t, normal, t));
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        /// Ray against a shape: t is the entry distance (0 when the origin is inside). A zero
        /// direction tests the origin point alone.
        static bool RayShape(Vector2 o, Vector2 d, float maxDist, Shape s, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -d;
            if (s.circle)
            {
                Vector2 m = o - s.center;
                float c = m.sqrMagnitude - s.radius * s.radius;
                if (c <= 0f) { return true; }
                float b = Vector2.Dot(m, d);
                float disc = b * b - c;
                if (b > 0f || disc < 0f || d.sqrMagnitude == 0f) { return false; }
                t = -b - (float)Math.Sqrt(disc);
                if (t > maxDist) { return false; }
                normal = (o + d * t - s.center).normalized;
                return true;
            }
            if (o.x >= s.min.x && o.x <= s.max.x && o.y >= s.min.y && o.y <= s.max.y) { return true; }
            float tmin = 0f, tmax = maxDist;
            int axis = -1;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y;
                float lo = i == 0 ? s.min.x : s.min.y, hi = i == 0 ? s.max.x : s.max.y;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < lo || oi > hi) { return false; }
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) { tmax = t2; }
                if (tmin > tmax) { return false; }
            }
            if (axis < 0) { return false; }
            t = tmin;
            normal = axis == 0 ? new Vector2(d.x > 0f ? -1f : 1f, 0f) : new Vector2(0f, d.y > 0f ? -1f : 1f);
            return true;
        }

        static bool Overlaps(Shape a, Shape b)
        {
            if (a.max.x < b.min.x || b.max.x < a.min.x || a.max.y < b.min.y || b.max.y < a.min.y) { return false; }
            if (!a.circle && !b.circle) { return true; }
            if (a.circle && b.circle)
            {
                float r = a.radius + b.radius;
                return (a.center - b.center).sqrMagnitude <= r * r;
            }
            Shape box = a.circle ? b : a, circle = a.circle ? a : b;
            return (ClosestOnBox(box, circle.center) - circle.center).sqrMagnitude <= circle.radius * circle.radius;
        }

        static Vector2 ClosestOnBox(Shape box, Vector2 p)
        {
            return new Vector2(Mathf.Clamp(p.x, box.min.x, box.max.x), Mathf.Clamp(p.y, box.min.y, box.max.y));
        }

        /// Where a and b touch, and the normal pointing from b towards a.
        static void ContactBetween(Shape a, Shape b, out Vector2 point, out Vector2 normal)
        {
            if (!a.circle && !b.circle)
            {
                Vector2 lo = new Vector2(Math.Max(a.min.x, b.min.x), Math.Max(a.min.y, b.min.y));
                Vector2 hi = new Vector2(Math.Min(a.max.x, b.max.x), Math.Min(a.max.y, b.max.y));
                point = (lo + hi) * 0.5f;
                Vector2 d = a.center - b.center;
                normal = hi.x - lo.x < hi.y - lo.y ? new Vector2(d.x < 0f ? -1f : 1f, 0f) : new Vector2(0f, d.y < 0f ? -1f : 1f);
                return;
            }
            if (a.circle && b.circle)
            {
                Vector2 d = a.center - b.center;
                normal = d.sqrMagnitude > 0f ? d.normalized : Vector2.up;
                point = ((a.center - normal * a.radius) + (b.center + normal * b.radius)) * 0.5f;
                return;
            }
            Shape box = a.circle ? b : a, circle = a.circle ? a : b;
            Vector2 q = ClosestOnBox(box, circle.center);
            Vector2 boxToCircle = circle.center - q;
            if (boxToCircle.sqrMagnitude > 0f) { boxToCircle = boxToCircle.normalized; }
            else
            {
                // The circle's centre is inside the box: push out through the nearest side.
                Vector2 c = circle.center;
                float left = c.x - box.min.x, right = box.max.x - c.x, down = c.y - box.min.y, up = box.max.y - c.y;
                float m = Math.Min(Math.Min(left, right), Math.Min(down, up));
                boxToCircle = m == left ? Vector2.left : m == right ? Vector2.right : m == down ? Vector2.down : Vector2.up;
            }
            point = q;
            normal = a.circle ? boxToCircle : -boxToCircle;
        }

        // ---- the step --------------------------------------------------------------------------

        /// Called by the engine loop once per frame: moves simulated rigidbodies by their velocity,
        /// then sends Enter/Stay/Exit messages for every pair of colliders that touch.
        internal static void Step(float dt)
        {
            // Unity runs physics in fixed-timestep steps apart from frame rendering, several or
            // none per frame; here one step takes the whole frame's dt, however large.
            if (dt <= 0f) { return; }
            Rigidbody2D.all.RemoveAll(rb => rb.destroyed);
            foreach (Rigidbody2D rb in Rigidbody2D.all.ToArray())
            {
                // Bodies only move by their velocity. Unlike Unity's solver, nothing pushes
                // overlapping non-trigger colliders apart, so solid bodies pass through each other
                // and only get the messages.
                if (!rb.destroyed && rb.simulated && rb.gameObject.activeInHierarchy) { rb.Integrate(dt); }
            }

            List<Collider2D> cols = Live();
            var shapes = new Shape[cols.Count];
            var bodies = new Rigidbody2D[cols.Count];
            var order = new int[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                shapes[i] = cols[i].WorldShape();
                bodies[i] = cols[i].attachedRigidbody;
                order[i] = i;
            }
            Array.Sort(order, (x, y) => shapes[x].min.x.CompareTo(shapes[y].min.x));

            var now = new Dictionary<long, Contact>();
            var enters = new List<Contact>();
            var stays = new List<Contact>();
            for (int oi = 0; oi < order.Length; oi++)
            {
                int i = order[oi];
                for (int oj = oi + 1; oj < order.Length; oj++)
                {
                    int j = order[oj];
                    if (shapes[j].min.x > shapes[i].max.x) { break; }
                    // A pair needs at least one rigidbody, as in Unity. Unity, by default, sends
                    // no collision messages between two kinematic bodies or between a kinematic
                    // body and a static collider, while this stub sends them for any such pair.
                    if (bodies[i] == null && bodies[j] == null) { continue; }
                    if (bodies[i] != null && bodies[i] == bodies[j]) { continue; }
                    long k = Key(cols[i], cols[j]);
                    // Layers are not checked here: in Unity, pairs whose layers are set not to
                    // collide in the layer collision matrix never touch, while in this stub every
                    // layer meets every other.
                    if (ignored.Contains(k) || !Overlaps(shapes[i], shapes[j])) { continue; }
                    bool known = contacts.TryGetValue(k, out Contact c);
                    if (!known) { c = new Contact { a = cols[i], b = cols[j] }; }
                    c.trigger = cols[i].isTrigger || cols[j].isTrigger;
                    c.velocityA = bodies[i] != null ? bodies[i].velocity : Vector2.zero;
                    c.velocityB = bodies[j] != null ? bodies[j].velocity : Vector2.zero;
                    if (c.a != cols[i]) { Vector2 t = c.velocityA; c.velocityA = c.velocityB; c.velocityB = t; }
                    now[k] = c;
                    (known ? stays : enters).Add(c);
                }
            }

            var exits = new List<Contact>();
            foreach (var pair in contacts)
            {
                if (!now.ContainsKey(pair.Key)) { exits.Add(pair.Value); }
            }
            contacts.Clear();
            foreach (var pair in now) { contacts[pair.Key] = pair.Value; }

            foreach (Contact c in exits) { Dispatch(c, "Exit", false); }
            foreach (Contact c in enters) { Dispatch(c, "Enter", true); }
            foreach (Contact c in stays) { Dispatch(c, "Stay", true); }
        }

        static void Dispatch(Contact c, string phase, bool touching)
        {
            if (touching && (!c.a.InWorld || !c.b.InWorld)) { return; }
            if (c.trigger)
            {
                string message = "OnTrigger" + phase + "2D";
                Send(c.a, message, c.b);
                Send(c.b, message, c.a);
                return;
            }
            string name = "OnCollision" + phase + "2D";
            Vector2 point = Vector2.zero, normal = Vector2.zero;
            // Each pair reports one contact point here. Unity can report two for boxes that touch
            // along an edge.
            if (touching) { ContactBetween(c.a.WorldShape(), c.b.WorldShape(), out point, out normal); }
            Send(c.a, name, new Collision2D(c.b, c.velocityB - c.velocityA, touching, point, normal));
            Send(c.b, name, new Collision2D(c.a, c.velocityA - c.velocityB, touching, point, -normal));
        }

        /// Sends to every script on the collider's object, and on its rigidbody's object when that
        /// is another one, as Unity does.
        static void Send(Collider2D self, string message, object arg)
        {
            if (self.gameObject == null || self.gameObject.destroyed) { return; }
            SendToObject(self.gameObject, message, arg);
            Rigidbody2D rb = self.destroyed ? null : self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) { SendToObject(rb.gameObject, message, arg); }
        }

        /// An inactive object's scripts get no messages, as in Unity.
        static void SendToObject(GameObject go, string message, object arg)
        {
            if (!go.activeInHierarchy) { return; }
            foreach (Component comp in go.components.ToArray())
            {
                if (comp is MonoBehaviour && !comp.destroyed) { Engine.SendMessageTo(comp, message, arg); }
            }
        }

        /// Drops a destroyed collider's ignore entries.
        internal static void Forget(Collider2D c)
        {
            int id = c.GetInstanceID();
            ignored.RemoveWhere(k => (int)(k >> 32) == id || (int)(k & 0xffffffffL) == id);
        }
    }
}
