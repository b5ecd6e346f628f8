// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (coroutines, Invoke) and the
// yield instructions that the engine stand-in's frame step understands.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject attachedTo;

        /// <summary>Throws once the component is destroyed, as Unity does.</summary>
        public GameObject gameObject {
            get {
                if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                return attachedTo;
            }
        }
        /// <summary>
        /// Unlike gameObject, and unlike Unity, transform, name, tag and the lookups below make no
        /// destroyed check.
        /// </summary>
        public Transform transform { get { return attachedTo.transform; } }
        public override string name { get { return attachedTo.name; } set { attachedTo.name = value; } }
        public string tag { get { return attachedTo.tag; } set { attachedTo.tag = value; } }

        /// <summary>
        /// This is a plain string comparison; Unity logs an error when the tag is not defined, and
        /// this stub never does.
        /// </summary>
        public bool CompareTag(string t) { return attachedTo.tag == t; }
        public T GetComponent<T>() { return attachedTo.GetComponent<T>(); }
        public Component GetComponent(Type type) { return attachedTo.GetComponent(type); }
        public T[] GetComponents<T>() { return attachedTo.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return attachedTo.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type type) { return attachedTo.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return attachedTo.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return attachedTo.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component {
        bool _enabled = true;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) return;
                bool wasLive = isActiveAndEnabled;
                _enabled = value;
                Engine.EnabledChanged(this, wasLive);
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && !destroyed && attachedTo != null && attachedTo.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started, enabledSent;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[m.GetParameters().Length]), methodName);
        }

        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitFor;
        internal float resumeAt;
        internal int yieldedFrame;
        internal Coroutine child;
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A wait that lasts as long as keepWaiting says so.</summary>
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction {
        internal float progressValue;
        internal bool done;
        public bool isDone { get { return done; } }
        public float progress { get { return progressValue; } }
    }
}
