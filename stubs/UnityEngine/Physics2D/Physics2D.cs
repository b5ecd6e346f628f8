// Stand-in for UnityEngine.Physics2D, RaycastHit2D, Collision2D and ContactPoint2D. The fixed step
// moves the bodies, holds the joints, pushes dynamic bodies out of static and kinematic colliders
// (no friction, bounce or stacking: the velocity into the surface is lost), and sends
// OnTriggerEnter2D / OnCollisionEnter2D when two colliders start to touch. Queries see every active,
// enabled collider on the mask's layers, triggers included. Pairs of layers set apart with
// IgnoreLayerCollision (the project's layer matrix, kept across tests) never touch.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public static class Physics2D {
        public const int DefaultRaycastLayers = ~(1 << 2);   // all but Ignore Raycast
        const float Slop = 0.005f;   // overlap left in a resting contact, so that it lasts

        public static Vector2 gravity = new Vector2(0f, -9.81f);

        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static readonly bool[,] ignoredLayers = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
            ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return ignoredLayers[layer1, layer2]; }

        static Physics2D() {
            Engine.FixedStepped += Step;
            Engine.Resetting += () => {
                gravity = new Vector2(0f, -9.81f);
                touching.Clear();
            };
        }

        /// <summary>Runs the static constructor, which hooks the fixed step.</summary>
        internal static void Init() { }

        // ---------------------------------------------------------------- queries

        static IEnumerable<Collider2D> Colliders(int layerMask) {
            return Engine.FindObjects(typeof(Collider2D)).Cast<Collider2D>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        static IEnumerable<RaycastHit2D> Hits(Vector2 origin, Vector2 direction, float distance, int layerMask) {
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero) return Enumerable.Empty<RaycastHit2D>();
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask)) {
                float d;
                if (c.WorldShape().Raycast(origin, dir, distance, out d))
                    hits.Add(new RaycastHit2D { collider = c, distance = d, point = origin + dir * d });
            }
            return hits.OrderBy(h => h.distance);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
            return Hits(origin, direction, distance, layerMask).FirstOrDefault();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
            return Hits(origin, direction, distance, layerMask).ToArray();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
            return Fill(Hits(origin, direction, distance, layerMask), results);
        }

        // Overlap results come in order of increasing z, as in Unity.
        static IEnumerable<Collider2D> Overlapping(Shape2D area, int layerMask) {
            return Colliders(layerMask).Where(c => Shape2D.Overlap(area, c.WorldShape(), new List<Vector2>()))
                .OrderBy(c => c.transform.position.z);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) {
            return Overlapping(Shape2D.Circle(point, radius), layerMask).ToArray();
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers) {
            return Overlapping(Shape2D.Box(pointA, pointB), layerMask).ToArray();
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers) {
            return Fill(Overlapping(Shape2D.Box(pointA, pointB), layerMask), results);
        }

        static int Fill<T>(IEnumerable<T> found, T[] results) {
            int n = 0;
            foreach (T x in found) {
                if (n >= results.Length) break;
                results[n++] = x;
            }
            return n;
        }

        // ---------------------------------------------------------------- the fixed step

        static void Step(float dt) {
            // One pass over the scene's components: no message runs before the contacts below.
            Component[] live = Engine.FindObjects(typeof(Component)).Cast<Component>().ToArray();
            Rigidbody2D[] bodies = live.OfType<Rigidbody2D>().ToArray();
            foreach (Rigidbody2D b in bodies) b.Integrate(dt);
            Joint2D[] joints = live.OfType<Joint2D>().Where(j => j.enabled).ToArray();
            for (int i = 0; i < 4; i++) foreach (Joint2D j in joints) j.Solve(dt);

            Collider2D[] colliders = live.OfType<Collider2D>().Where(c => c.enabled).ToArray();
            Shape2D[] shapes = colliders.Select(c => c.WorldShape()).ToArray();
            Rigidbody2D[] owner = colliders.Select(c => c.body).ToArray();
            bool[] dynamic = owner.Select(b => b != null && b.isDynamic).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D, Vector2[])>();
            for (int i = 0; i < colliders.Length; i++) {
                for (int j = i + 1; j < colliders.Length; j++) {
                    if (!shapes[i].BoxOverlaps(shapes[j].min, shapes[j].max)) continue;
                    if (owner[i] == owner[j]) continue;   // neither has a body, or both move as one
                    Collider2D a = colliders[i], b = colliders[j];
                    if (ignoredLayers[a.gameObject.layer, b.gameObject.layer]) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // As in Unity 5, a kinematic body collides only with dynamic ones; triggers with any body.
                    if (!trigger && !dynamic[i] && !dynamic[j]) continue;
                    var points = new List<Vector2>();
                    if (!Shape2D.Overlap(shapes[i], shapes[j], points)) continue;
                    if (!trigger && dynamic[i] != dynamic[j]) {
                        if (dynamic[i]) PushOut(i, j, shapes, colliders, owner);
                        else PushOut(j, i, shapes, colliders, owner);
                    }
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(key);
                    if (!touching.Contains(key)) entered.Add((a, b, points.ToArray()));
                }
            }
            touching = now;
            foreach (Rigidbody2D b in bodies) b.UpdateSleep(dt);

            foreach (var (a, b, points) in entered) {
                bool trigger = a.isTrigger || b.isTrigger;
                Notify(a, b, trigger, points);
                Notify(b, a, trigger, points);
            }
        }

        // Moves the dynamic body of collider `mine` out of collider `other` (static or kinematic) and
        // stops it going further in; the shapes of the body's colliders follow.
        static void PushOut(int mine, int other, Shape2D[] shapes, Collider2D[] colliders, Rigidbody2D[] owner) {
            Rigidbody2D body = owner[mine];
            for (int i = 0; i < 4; i++) {
                Vector2 push = Shape2D.Separation(shapes[mine], shapes[other]);
                float depth = push.magnitude;
                if (depth <= 0f) return;
                body.StopInto(push / depth);
                if (depth <= Slop) return;
                body.Shift(push * ((depth - Slop) / depth), 0f);
                for (int k = 0; k < colliders.Length; k++) if (owner[k] == body) shapes[k] = colliders[k].WorldShape();
            }
        }

        // Sends the message about `other` to self's object and, when they differ, to its body's object.
        // Disabled scripts get it too, as in Unity; a collider switched off meanwhile sends nothing.
        static void Notify(Collider2D self, Collider2D other, bool trigger, Vector2[] points) {
            if (!self.isActiveAndEnabled || !other.isActiveAndEnabled) return;
            Rigidbody2D body = self.body;
            object arg = trigger ? (object)other : new Collision2D(other, other.body, points);
            var receivers = new List<GameObject> { self.gameObject };
            if (body != null && body.gameObject != self.gameObject) receivers.Add(body.gameObject);
            foreach (GameObject g in receivers) {
                foreach (MonoBehaviour mb in g.GetComponents<MonoBehaviour>()) {
                    if (g.activeInHierarchy) Engine.Send(mb, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", arg);
                }
            }
        }
    }

    public struct RaycastHit2D {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public struct ContactPoint2D {
        public Vector2 point { get; internal set; }
    }

    /// <summary>What one side of a new contact learns about the other.</summary>
    public class Collision2D {
        readonly Rigidbody2D otherBody;

        internal Collision2D(Collider2D collider, Rigidbody2D body, Vector2[] points) {
            this.collider = collider;
            otherBody = body;
            contacts = points.Select(p => new ContactPoint2D { point = p }).ToArray();
        }

        public Collider2D collider { get; private set; }
        public ContactPoint2D[] contacts { get; private set; }
        /// <summary>The other body's object, or the other collider's when it has no body (Unity 5).</summary>
        public GameObject gameObject { get { return otherBody != null ? otherBody.gameObject : collider.gameObject; } }
    }
}
