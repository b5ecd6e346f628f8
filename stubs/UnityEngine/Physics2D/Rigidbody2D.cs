// Stand-in for UnityEngine.Rigidbody2D and ForceMode2D. On each fixed step (Physics2D.Step) a
// dynamic body takes gravity, forces and drag into its velocity; every body moves by its velocity or
// to its MovePosition/MoveRotation target and writes its transform's position and z rotation. A body
// that stays still (under 0.01 units/s and 2 degrees/s) for half a second sleeps until touched.
using System;

namespace UnityEngine {
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public sealed class Rigidbody2D : Component {
        const float SleepSpeed = 0.01f, SleepAngularSpeed = 2f, TimeToSleep = 0.5f;

        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        bool kinematic;

        [NonSerialized] Vector2 linearVelocity;
        [NonSerialized] internal float angularVelocity;   // degrees per second
        [NonSerialized] Vector2 force;
        [NonSerialized] float torque;
        [NonSerialized] float angle;                      // unwrapped, as Unity reports it
        [NonSerialized] Vector2? targetPosition;
        [NonSerialized] float? targetRotation;
        [NonSerialized] float stillTime;

        static Rigidbody2D() { Physics2D.Init(); }

        public bool isKinematic {
            get { return kinematic; }
            set { kinematic = value; WakeUp(); }
        }

        public Vector2 velocity {
            get { return linearVelocity; }
            set { linearVelocity = value; WakeUp(); }
        }

        /// <summary>Degrees about z; follows the transform when something else turned it.</summary>
        public float rotation {
            get {
                float z = transform.eulerAngles.z;
                if (Math.Abs(Mathf.DeltaAngle(z, angle)) > 1e-3f) angle = z;
                return angle;
            }
            set {
                angle = value;
                transform.rotation = Quaternion.Euler(0f, 0f, value);
            }
        }

        internal bool isDynamic { get { return !kinematic; } }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
            if (mode == ForceMode2D.Impulse) linearVelocity += force / mass;
            else this.force += force;
            WakeUp();
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) {
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / Inertia() * Mathf.Rad2Deg;
            else this.torque += torque;
            WakeUp();
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) {
            Vector2 arm = position - CenterOfMass();
            AddForce(force, mode);
            AddTorque(arm.x * force.y - arm.y * force.x, mode);
        }

        public void MovePosition(Vector2 position) { targetPosition = position; WakeUp(); }
        public void MoveRotation(float angle) { targetRotation = angle; WakeUp(); }

        public bool IsSleeping() { return stillTime >= TimeToSleep; }
        void WakeUp() { stillTime = 0f; }

        // The attached colliders' bounding box stands for the body's extent.
        Bounds? Extent() {
            Bounds? b = null;
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>()) {
                if (c.body != this) continue;
                if (b == null) b = c.bounds;
                else { Bounds e = b.Value; e.Encapsulate(c.bounds); b = e; }
            }
            return b;
        }

        Vector2 CenterOfMass() {
            Bounds? b = Extent();
            return b != null ? (Vector2)b.Value.center : (Vector2)transform.position;
        }

        // A uniform box of the colliders' extent (a unit square without colliders).
        float Inertia() {
            Bounds? b = Extent();
            Vector3 s = b != null ? b.Value.size : Vector3.one;
            return Math.Max(mass * (s.x * s.x + s.y * s.y) / 12f, 1e-4f);
        }

        internal void Integrate(float dt) {
            if (IsSleeping() && targetPosition == null && targetRotation == null) return;
            if (!kinematic) {
                linearVelocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
                angularVelocity += torque / Inertia() * Mathf.Rad2Deg * dt;
                linearVelocity *= 1f / (1f + drag * dt);
                angularVelocity *= 1f / (1f + angularDrag * dt);
            }
            force = Vector2.zero;
            torque = 0f;

            Vector3 p = transform.position;
            Vector2 to = targetPosition ?? new Vector2(p.x + linearVelocity.x * dt, p.y + linearVelocity.y * dt);
            transform.position = new Vector3(to.x, to.y, p.z);
            if (targetRotation != null) rotation = targetRotation.Value;
            else if (angularVelocity != 0f) rotation = rotation + angularVelocity * dt;
            targetPosition = null;
            targetRotation = null;
        }

        /// <summary>Moves the body: a contact's correction (dt 0), or a joint's, which also changes the
        /// velocity by delta / dt and wakes the body.</summary>
        internal void Shift(Vector2 delta, float dt) {
            Vector3 p = transform.position;
            transform.position = new Vector3(p.x + delta.x, p.y + delta.y, p.z);
            if (dt <= 0f) return;
            linearVelocity += delta / dt;
            if (delta.sqrMagnitude > 1e-8f) WakeUp();
        }

        /// <summary>Takes out the part of the velocity that goes along -normal (into a surface).</summary>
        internal void StopInto(Vector2 normal) {
            float vn = Vector2.Dot(linearVelocity, normal);
            if (vn < 0f) linearVelocity -= normal * vn;
        }

        internal void UpdateSleep(float dt) {
            bool still = linearVelocity.magnitude < SleepSpeed && Math.Abs(angularVelocity) < SleepAngularSpeed;
            stillTime = still ? stillTime + dt : 0f;
        }
    }
}
