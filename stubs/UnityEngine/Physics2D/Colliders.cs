// Stand-in for UnityEngine.Collider2D, BoxCollider2D, PolygonCollider2D and EdgeCollider2D: local
// shapes that follow the transform's position, z rotation and scale. Unity fits a new box or polygon
// to the object's sprite; here they start as the unit square.
using System;

namespace UnityEngine {
    public abstract class Collider2D : Behaviour {
        public bool isTrigger;
        public Vector2 offset;

        internal abstract Shape2D WorldShape();

        /// <summary>The body the collider moves with: the nearest Rigidbody2D on its object or a parent.</summary>
        internal Rigidbody2D body { get { return gameObject.GetComponentInParent<Rigidbody2D>(); } }

        public Bounds bounds {
            get {
                Shape2D s = WorldShape();
                var b = new Bounds();
                b.SetMinMax(new Vector3(s.min.x, s.min.y, transform.position.z), new Vector3(s.max.x, s.max.y, transform.position.z));
                return b;
            }
        }

        // The transform is affine, so three mapped points give every other one.
        internal Shape2D Outline(Vector2[] local, bool closed) {
            Transform t = transform;
            Vector2 o = t.TransformPoint(offset), ex = (Vector2)t.TransformPoint(offset + Vector2.right) - o, ey = (Vector2)t.TransformPoint(offset + Vector2.up) - o;
            var world = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++) world[i] = o + ex * local[i].x + ey * local[i].y;
            return Shape2D.Outline(world, closed);
        }
    }

    public sealed class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;

        internal override Shape2D WorldShape() {
            float x = size.x / 2f, y = size.y / 2f;
            return Outline(new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) }, true);
        }
    }

    /// <summary>One closed outline (path 0), concave allowed.</summary>
    public sealed class PolygonCollider2D : Collider2D {
        Vector2[] path = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        public Vector2[] points {
            get { return (Vector2[])path.Clone(); }
            set { path = (Vector2[])value.Clone(); }
        }

        public void SetPath(int index, Vector2[] points) {
            if (index != 0) throw new ArgumentOutOfRangeException("index", "The stand-in holds one path.");
            path = (Vector2[])points.Clone();
        }

        internal override Shape2D WorldShape() { return Outline(path, true); }
    }

    /// <summary>An open chain of segments.</summary>
    public sealed class EdgeCollider2D : Collider2D {
        Vector2[] chain = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points {
            get { return (Vector2[])chain.Clone(); }
            set { chain = (Vector2[])value.Clone(); }
        }

        internal override Shape2D WorldShape() { return Outline(chain, false); }
    }
}
