// Stand-in for UnityEngine.GameObject: components, active state, tags and layers, Find by name or
// path. Objects made while a prefab is built (Engine.Prefab) are assets: outside the scene, silent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Each object keeps its components in a list whose first entry is its Transform, looks
    /// components up by walking Engine.Subtree or the parent chain, and reports activation changes
    /// to Engine.
    /// </summary>
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool dontDestroyOnLoad;
        internal readonly bool isAsset;
        Transform _transform;

        /// <summary>
        /// Any string is accepted here, and CompareTag only compares strings, unlike Unity, which
        /// throws when a tag that is not defined is assigned.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is kept in this stub, unlike Unity, which logs an error and refuses a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            isAsset = Engine.BuildingPrefab;
            _transform = new Transform();
            AttachComponent(_transform);
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name) {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy {
            get {
                if (destroyed || !activeSelfFlag) return false;
                Transform p = _transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value) {
            if (activeSelfFlag == value) return;
            var before = Engine.Subtree(this).Where(g => g.activeInHierarchy).ToList();
            activeSelfFlag = value;
            if (value) {
                foreach (GameObject g in Engine.Subtree(this))
                    if (g.activeInHierarchy) Engine.Activated(g);
            }
            else {
                foreach (GameObject g in before) Engine.Deactivated(g);
            }
        }

        public bool CompareTag(string t) { return tag == t; }

        internal void AttachComponent(Component c) {
            c.attachedTo = this;
            components.Add(c);
        }

        // A RectTransform takes the place of the plain Transform, keeping its place in the tree.
        internal void ReplaceTransform(Transform t) {
            t.CopyFrom(_transform);
            components[components.IndexOf(_transform)] = t;
            t.attachedTo = this;
            _transform.destroyed = true;
            _transform = t;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform t) {
                ReplaceTransform(t);
                return t;
            }
            Engine.InitSerializedFields(c);
            AttachComponent(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public Component GetComponentInChildren(Type type) {
            foreach (GameObject g in Engine.Subtree(this)) {
                if (!g.activeInHierarchy) continue;
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return Engine.Subtree(this).Where(g => includeInactive || g.activeInHierarchy || g.isAsset)
                .SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>() {
            for (Transform t = _transform; t != null; t = t.parent) {
                if (!t.gameObject.activeInHierarchy) continue;
                object c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)c;
            }
            return default(T);
        }

        /// <summary>The first active object with this name, or with a path of names ("Canvas/Panel"),
        /// whose first name must be a root's when the path starts with '/'.</summary>
        public static GameObject Find(string name) {
            if (name.Contains("/")) {
                bool rooted = name.StartsWith("/");
                string[] parts = name.Trim('/').Split('/');
                string rest = string.Join("/", parts.Skip(1));
                foreach (GameObject first in Engine.SceneObjects()) {
                    if (first.name != parts[0] || !first.activeInHierarchy || (rooted && first.transform.parent != null)) continue;
                    Transform t = rest.Length == 0 ? first.transform : first.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
