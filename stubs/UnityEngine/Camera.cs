// Stand-in for UnityEngine.Camera: an orthographic camera looking down -z with no rotation; the
// screen is Screen.width x Screen.height pixels, origin bottom left.
namespace UnityEngine {
    public class Camera : Behaviour {
        public float orthographicSize = 5f;
        public bool orthographic = true;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main {
            get {
                foreach (Object o in Engine.FindObjects(typeof(Camera))) {
                    var c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        /// <summary>
        /// Projection is always orthographic here, whatever the orthographic flag says, and camera
        /// rotation is ignored, unlike Unity.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 v) {
            Vector3 p = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(p.x + (v.x * 2f - 1f) * w, p.y + (v.y * 2f - 1f) * h, p.z + v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 w) {
            Vector3 p = transform.position;
            float h = orthographicSize, hw = h * aspect;
            return new Vector3(((w.x - p.x) / hw + 1f) / 2f, ((w.y - p.y) / h + 1f) / 2f, w.z - p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }

        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }

        public Vector3 WorldToScreenPoint(Vector3 w) {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
