// Stand-in for the InControl input plug-in: InputManager.ActiveDevice (the Action1 button and the left
// stick), TouchManager (the touches, the touch camera, OnSetup), Touch, TouchStickControl and
// TouchUnitType. No device is read on this machine: the start program or a test feeds the input, as a
// device would, through SetPressed, SetValue and TouchManager.BeginTouch/MoveTouch/EndTouch/CancelTouch.
// A change fed before a frame shows in that frame only: WasPressed and WasReleased are true, and a
// touch is Began, Moved, Ended or Canceled; in the frames after, a touch that is down is Stationary and
// one that has ended is no longer listed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl {
    public static class InputManager {
        static InputDevice device;

        static InputManager() { Engine.Resetting += () => device = null; }

        /// <summary>The one device of this machine, fed by the start program or a test.</summary>
        public static InputDevice ActiveDevice { get { return device ?? (device = new InputDevice()); } }
    }

    public class InputDevice {
        public readonly InputControl Action1 = new InputControl();
        public readonly TwoAxisInputControl LeftStick = new TwoAxisInputControl();
    }

    /// <summary>A button.</summary>
    public class InputControl {
        bool pressed;
        int pressedFrame = -2, releasedFrame = -2;   // frames in which the changes were fed

        public bool IsPressed { get { return pressed; } }
        public bool WasPressed { get { return Time.frameCount == pressedFrame + 1; } }
        public bool WasReleased { get { return Time.frameCount == releasedFrame + 1; } }

        /// <summary>Feed: the device presses the button (true) or lets it go (false).</summary>
        public void SetPressed(bool down) {
            if (down == pressed) return;
            pressed = down;
            if (down) pressedFrame = Time.frameCount;
            else releasedFrame = Time.frameCount;
        }
    }

    /// <summary>A stick: x and y in -1..1, read as a Vector2.</summary>
    public class TwoAxisInputControl {
        public Vector2 Value { get; private set; }

        public static implicit operator Vector2(TwoAxisInputControl control) { return control.Value; }

        /// <summary>Feed: the device holds the stick at this value (each axis clamped to -1..1).</summary>
        public void SetValue(Vector2 value) { Value = new Vector2(Mathf.Clamp(value.x, -1f, 1f), Mathf.Clamp(value.y, -1f, 1f)); }
    }

    public enum TouchUnitType { Percent }

    /// <summary>One finger on the screen; position in screen pixels, origin bottom left.</summary>
    public class Touch {
        public readonly int fingerId;
        Vector2 pos, delta;
        TouchPhase fed;   // the last change fed
        int fedFrame;     // the frame in which it was fed

        internal Touch(int fingerId, Vector2 position) {
            this.fingerId = fingerId;
            pos = position;
            Feed(TouchPhase.Began);
        }

        bool Fresh { get { return Time.frameCount <= fedFrame + 1; } }
        internal bool Gone { get { return !Fresh && (fed == TouchPhase.Ended || fed == TouchPhase.Canceled); } }

        public TouchPhase phase {
            get {
                if (Fresh || fed == TouchPhase.Ended || fed == TouchPhase.Canceled) return fed;
                return TouchPhase.Stationary;
            }
        }
        public Vector2 position { get { return pos; } }
        public Vector2 deltaPosition { get { return Fresh && fed == TouchPhase.Moved ? delta : Vector2.zero; } }

        internal void Feed(TouchPhase p) {
            fed = p;
            fedFrame = Time.frameCount;
        }

        internal void Move(Vector2 to) {
            bool again = fedFrame == Time.frameCount;
            if (again && fed == TouchPhase.Began) {   // moved before any frame saw it begin
                pos = to;
                return;
            }
            delta = (again && fed == TouchPhase.Moved ? delta : Vector2.zero) + (to - pos);
            pos = to;
            Feed(TouchPhase.Moved);
        }
    }

    /// <summary>The touch screen. One per game, made on first use if the scene has none.</summary>
    public class TouchManager : MonoBehaviour {
        static TouchManager instance;
        static readonly List<Touch> touches = new List<Touch>();
        static Action onSetup;

        /// <summary>The camera that touches are mapped through; Camera.main if not set.</summary>
        public Camera touchCamera;
        public bool controlsEnabled = true;
        bool ready;
        int setupWidth, setupHeight;

        static TouchManager() {
            Engine.Resetting += () => {
                instance = null;
                touches.Clear();
                onSetup = null;
            };
        }

        public static TouchManager Instance {
            get {
                if (instance == null) instance = FindObjectOfType<TouchManager>();
                if (instance == null) {
                    var go = new GameObject("TouchManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<TouchManager>();
                }
                return instance;
            }
        }

        /// <summary>Raised once the screen is known (the manager's Start) and again when its size changes;
        /// a handler added after that is called at once.</summary>
        public static event Action OnSetup {
            add {
                onSetup += value;
                if (Instance.ready) value();
            }
            remove { onSetup -= value; }
        }

        public static bool ControlsEnabled {
            get { return Instance.controlsEnabled; }
            set { Instance.controlsEnabled = value; }
        }

        public static UnityEngine.Camera Camera {
            get { return Instance.touchCamera != null ? Instance.touchCamera : UnityEngine.Camera.main; }
        }

        public void Awake() {
            if (instance == null) instance = this;
        }

        public void Start() { Setup(); }

        public void Update() {
            if (Screen.width != setupWidth || Screen.height != setupHeight) Setup();
        }

        void Setup() {
            if (instance != this) return;
            ready = true;
            setupWidth = Screen.width;
            setupHeight = Screen.height;
            if (onSetup != null) onSetup();
        }

        static List<Touch> Live() {
            touches.RemoveAll(t => t.Gone);
            return touches;
        }

        public static int TouchCount { get { return Live().Count; } }
        public static ReadOnlyCollection<Touch> Touches { get { return Live().AsReadOnly(); } }
        public static Touch GetTouch(int index) { return Live()[index]; }

        /// <summary>A screen point (pixels) on the touch camera's z = 0 plane; the point itself without a camera.</summary>
        public static Vector3 ScreenToWorldPoint(Vector2 point) {
            UnityEngine.Camera cam = Camera;
            if (cam == null) return point;
            return cam.ScreenToWorldPoint(new Vector3(point.x, point.y, -cam.transform.position.z));
        }

        /// <summary>A rect in percent of the screen, in the touch camera's world units (pixels without a camera).</summary>
        public static Rect ConvertToWorld(Rect rect, TouchUnitType unitType) {
            Vector2 min = new Vector2(rect.xMin * Screen.width, rect.yMin * Screen.height) / 100f;
            Vector2 max = new Vector2(rect.xMax * Screen.width, rect.yMax * Screen.height) / 100f;
            Vector3 a = ScreenToWorldPoint(min), b = ScreenToWorldPoint(max);
            return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
        }

        // ---------------------------------------------------------------- feed

        /// <summary>Feed: a finger touches the screen at a point in pixels (a finger already down is lifted first).</summary>
        public static Touch BeginTouch(int fingerId, Vector2 screenPosition) {
            Touch old = Find(fingerId);
            if (old != null) old.Feed(TouchPhase.Ended);
            var t = new Touch(fingerId, screenPosition);
            touches.Add(t);
            return t;
        }

        /// <summary>Feed: a finger that is down moves to a point in pixels.</summary>
        public static void MoveTouch(int fingerId, Vector2 screenPosition) { Down(fingerId).Move(screenPosition); }

        /// <summary>Feed: a finger leaves the screen.</summary>
        public static void EndTouch(int fingerId) { Down(fingerId).Feed(TouchPhase.Ended); }

        /// <summary>Feed: the system takes a touch away (a call comes in, say).</summary>
        public static void CancelTouch(int fingerId) { Down(fingerId).Feed(TouchPhase.Canceled); }

        static Touch Find(int fingerId) {
            return Live().Find(t => t.fingerId == fingerId && t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);
        }

        static Touch Down(int fingerId) {
            Touch t = Find(fingerId);
            if (t == null) throw new InvalidOperationException("Finger " + fingerId + " is not on the screen.");
            return t;
        }
    }

    /// <summary>The on-screen stick's ring. Its input comes from InputManager.ActiveDevice.LeftStick.</summary>
    public class TouchStickControl : MonoBehaviour {
        public bool snapToInitialTouch = true;
        public Vector3 RingPosition { get; set; }
    }
}
