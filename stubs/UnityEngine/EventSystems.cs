// Stand-in for UnityEngine.EventSystems: UIBehaviour (the base of the UI components), EventSystem,
// EventTrigger and MoveDirection. No pointer events are raised; whether the pointer is over a UI
// object is whatever the test or the start program sets on the EventSystem.
using System.Linq;

namespace UnityEngine.EventSystems {
    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour {
        static EventSystem assigned;

        /// <summary>Stand-in: what IsPointerOverGameObject answers.</summary>
        public bool PointerOverGameObject;

        static EventSystem() { Engine.Resetting += () => assigned = null; }

        /// <summary>The one set here, or else the first active and enabled EventSystem of the scene.</summary>
        public static EventSystem current {
            get {
                if (assigned != null && assigned.isActiveAndEnabled) return assigned;
                return Engine.FindObjects(typeof(EventSystem)).Cast<EventSystem>().FirstOrDefault(e => e.enabled);
            }
            set { assigned = value; }
        }

        public bool IsPointerOverGameObject() { return PointerOverGameObject; }
    }

    public class EventTrigger : MonoBehaviour { }
}
