// Stand-in for UnityEngine.Joint2D, AnchoredJoint2D and HingeJoint2D: on each fixed step the anchor
// (local to this body) is pulled onto the connected anchor (local to connectedBody, or a world point
// when there is none), moving the dynamic bodies only and by position alone; no angular coupling.
namespace UnityEngine {
    [RequireComponent(typeof(Rigidbody2D))]
    public class Joint2D : Behaviour {
        public Rigidbody2D connectedBody;

        internal virtual void Solve(float dt) { }
    }

    public class AnchoredJoint2D : Joint2D {
        public Vector2 anchor;
        public Vector2 connectedAnchor;

        internal override void Solve(float dt) {
            Rigidbody2D a = GetComponent<Rigidbody2D>(), b = connectedBody;
            if (a == null || (b != null && !b.gameObject.activeInHierarchy)) return;
            Vector2 pa = transform.TransformPoint(anchor);
            Vector2 pb = b != null ? (Vector2)b.transform.TransformPoint(connectedAnchor) : connectedAnchor;
            float wa = a.isDynamic ? 1f / a.mass : 0f, wb = b != null && b.isDynamic ? 1f / b.mass : 0f;
            if (wa + wb <= 0f) return;
            Vector2 error = pb - pa;
            if (wa > 0f) a.Shift(error * (wa / (wa + wb)), dt);
            if (wb > 0f) b.Shift(-error * (wb / (wa + wb)), dt);
        }
    }

    public class HingeJoint2D : AnchoredJoint2D { }
}
