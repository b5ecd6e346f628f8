// Not a Unity API: the world-space geometry behind the Physics2D stand-in. A collider becomes one
// outline, a closed polygon (concave allowed) or an open edge chain; OverlapCircleAll also tests a
// circle. Overlap means crossing segments or containment, which also serves concave terrain.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    internal sealed class Shape2D {
        public Vector2[] points;        // outline; empty for a circle
        public bool closed;             // polygon (has an inside) or edge chain
        public Vector2 center;          // circle
        public float radius = -1f;      // >= 0 for a circle
        public Vector2 min, max;        // bounding box

        public bool isCircle { get { return radius >= 0f; } }

        public static Shape2D Outline(Vector2[] points, bool closed) {
            var s = new Shape2D { points = points, closed = closed && points.Length > 2 };
            s.min = s.max = points.Length > 0 ? points[0] : Vector2.zero;
            foreach (Vector2 p in points) {
                s.min = new Vector2(Math.Min(s.min.x, p.x), Math.Min(s.min.y, p.y));
                s.max = new Vector2(Math.Max(s.max.x, p.x), Math.Max(s.max.y, p.y));
            }
            return s;
        }

        public static Shape2D Circle(Vector2 center, float radius) {
            var r = new Vector2(radius, radius);
            return new Shape2D { points = new Vector2[0], center = center, radius = radius, min = center - r, max = center + r };
        }

        public static Shape2D Box(Vector2 a, Vector2 b) {
            Vector2 mn = new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)), mx = new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
            return Outline(new[] { mn, new Vector2(mx.x, mn.y), mx, new Vector2(mn.x, mx.y) }, true);
        }

        int SegmentCount { get { return isCircle || points.Length < 2 ? 0 : (closed ? points.Length : points.Length - 1); } }
        Vector2 A(int i) { return points[i]; }
        Vector2 B(int i) { return points[(i + 1) % points.Length]; }

        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p) {
            Vector2 e = b - a;
            float len = e.sqrMagnitude;
            float t = len > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, e) / len) : 0f;
            return a + e * t;
        }

        static bool SegmentsCross(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 point) {
            point = Vector2.zero;
            Vector2 d = a1 - a0, e = b1 - b0, w = b0 - a0;
            float den = Cross(d, e);
            if (Math.Abs(den) < 1e-12f) return false;
            float t = Cross(w, e) / den, u = Cross(w, d) / den;
            if (t < 0f || t > 1f || u < 0f || u > 1f) return false;
            point = a0 + d * t;
            return true;
        }

        public bool BoxOverlaps(Vector2 mn, Vector2 mx) {
            return min.x <= mx.x && max.x >= mn.x && min.y <= mx.y && max.y >= mn.y;
        }

        bool InBox(Vector2 p) { return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y; }

        // The segments whose bounding boxes meet the other shape's: few of a long terrain outline.
        List<int> SegmentsNear(Shape2D other) {
            var list = new List<int>();
            for (int i = 0; i < SegmentCount; i++) {
                Vector2 a = A(i), b = B(i);
                if (Math.Min(a.x, b.x) <= other.max.x && Math.Max(a.x, b.x) >= other.min.x && Math.Min(a.y, b.y) <= other.max.y && Math.Max(a.y, b.y) >= other.min.y) list.Add(i);
            }
            return list;
        }

        /// <summary>Inside a circle or a closed polygon (even-odd rule); an edge chain has no inside.</summary>
        public bool Contains(Vector2 p) {
            if (isCircle) return (p - center).sqrMagnitude <= radius * radius;
            if (!closed) return false;
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++) {
                Vector2 a = points[i], b = points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        /// <summary>The nearest point of the outline (or of the circle's rim).</summary>
        public Vector2 Closest(Vector2 p) {
            if (isCircle) return center + (p - center).normalized * radius;
            Vector2 best = points.Length > 0 ? points[0] : p;
            for (int i = 0; i < SegmentCount; i++) {
                Vector2 q = ClosestOnSegment(A(i), B(i), p);
                if ((q - p).sqrMagnitude < (best - p).sqrMagnitude) best = q;
            }
            return best;
        }

        /// <summary>True when the shapes touch; adds the contact points (crossings, or a contained point).</summary>
        public static bool Overlap(Shape2D a, Shape2D b, List<Vector2> contacts) {
            if (!a.BoxOverlaps(b.min, b.max)) return false;
            if (a.isCircle || b.isCircle) {
                Shape2D c = a.isCircle ? a : b, o = a.isCircle ? b : a;
                Vector2 q = o.Closest(c.center);
                if (!o.Contains(c.center) && (q - c.center).sqrMagnitude > c.radius * c.radius) return false;
                contacts.Add(q);
                return true;
            }
            Vector2 p;
            List<int> sa = a.SegmentsNear(b), sb = b.SegmentsNear(a);
            foreach (int i in sa)
                foreach (int j in sb)
                    if (SegmentsCross(a.A(i), a.B(i), b.A(j), b.B(j), out p)) contacts.Add(p);
            if (contacts.Count > 0) return true;
            if (a.points.Length > 0 && b.Contains(a.points[0])) contacts.Add(a.points[0]);
            else if (b.points.Length > 0 && a.Contains(b.points[0])) contacts.Add(b.points[0]);
            return contacts.Count > 0;
        }

        /// <summary>The nearest hit of a ray (unit direction) within maxDistance; a ray that starts inside hits at 0.</summary>
        public bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float distance) {
            distance = float.PositiveInfinity;
            if (Contains(origin)) {
                distance = 0f;
                return true;
            }
            for (int i = 0; i < SegmentCount; i++) {
                Vector2 e = B(i) - A(i), w = A(i) - origin;
                float den = Cross(dir, e);
                if (Math.Abs(den) < 1e-12f) continue;
                float t = Cross(w, e) / den, u = Cross(w, dir) / den;
                if (t >= 0f && t <= maxDistance && u >= 0f && u <= 1f && t < distance) distance = t;
            }
            return !float.IsPositiveInfinity(distance) && distance <= maxDistance;   // no crossing is no hit, even for an endless ray
        }

        /// <summary>How far a must move to stop overlapping b, roughly the shortest way out: the deepest
        /// point of one inside the other goes to the nearest outline point; an edge chain pushes a
        /// across it to the side of a's centre.</summary>
        public static Vector2 Separation(Shape2D a, Shape2D b) {
            Vector2 best = Vector2.zero;
            if (a.closed && b.closed) {
                foreach (Vector2 v in a.points) if (b.InBox(v) && b.Contains(v)) best = Larger(best, b.Closest(v) - v);
                foreach (Vector2 w in b.points) if (a.InBox(w) && a.Contains(w)) best = Larger(best, w - a.Closest(w));
            }
            if (best == Vector2.zero && a.points.Length > 0) {
                Vector2 centre = Vector2.zero, p;
                foreach (Vector2 v in a.points) centre += v;
                centre /= a.points.Length;
                foreach (int j in b.SegmentsNear(a)) {
                    bool crosses = false;
                    for (int i = 0; i < a.SegmentCount && !crosses; i++) crosses = SegmentsCross(a.A(i), a.B(i), b.A(j), b.B(j), out p);
                    if (!crosses) continue;
                    Vector2 e = b.B(j) - b.A(j), n = new Vector2(-e.y, e.x).normalized;
                    if (Vector2.Dot(centre - b.A(j), n) < 0f) n = -n;
                    float depth = 0f;
                    foreach (Vector2 v in a.points) depth = Math.Max(depth, -Vector2.Dot(v - b.A(j), n));
                    best = Larger(best, n * depth);
                }
            }
            return best;
        }

        static Vector2 Larger(Vector2 a, Vector2 b) { return b.sqrMagnitude > a.sqrMagnitude ? b : a; }
    }
}
