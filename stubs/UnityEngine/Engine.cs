// Stand-in for the Unity player loop. Not a Unity API: the start program and the tests drive the game
// through it. Step(dt) runs one frame: Start, the fixed steps (FixedUpdate, physics), Update, tweens,
// coroutines, Invoke, LateUpdate, end-of-frame coroutines, destruction and scene loads. Messages are
// sent by name to the most-derived class, public or not; an exception in one is logged and recorded,
// and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> delayedDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Component> deferred = new List<Component>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static readonly List<KeyValuePair<AsyncOperation, int>> asyncLoads = new List<KeyValuePair<AsyncOperation, int>>();
        static readonly List<Action> answers = new List<Action>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static int deferDepth;
        static int prefabDepth;
        static int pendingLevel = -1;
        static bool anySceneLoaded;
        static float fixedTime;

        /// <summary>Exceptions thrown by the game's messages and coroutines, in order.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Frames that an asynchronous scene load takes; its progress rises evenly.</summary>
        public static int AsyncLoadFrames = 4;
        public static bool QuitRequested { get; private set; }
        public static int FrameCount { get; private set; }
        internal static bool InFixedStep { get; private set; }
        internal static bool BuildingPrefab { get { return prefabDepth > 0; } }

        internal static event Action<float> FixedStepped;   // physics
        internal static event Action FrameUpdated;           // tweens, after Update
        internal static event Action Resetting;

        class InvokeEntry {
            public MonoBehaviour owner;
            public string method;
            public float time, repeat;
        }

        // ---------------------------------------------------------------- frames

        public static void Step(float dt = 1f / 60f) {
            FrameCount++;
            Time.Advance(dt);
            RunStarts();

            float fdt = Time.fixedDeltaTime;
            // Every fixed step that is owed runs, with no cap: Step(0.1) at fixedDeltaTime 0.02
            // runs five FixedUpdates, while Unity limits catch-up through Time.maximumDeltaTime.
            // The 1e-5 slack lets float sums such as five additions of 0.02 still reach 0.1.
            while (fdt > 0f && fixedTime + fdt <= Time.time + 1e-5f) {
                fixedTime += fdt;
                InFixedStep = true;
                Time.fixedTimeValue = fixedTime;
                try {
                    foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started) Send(mb, "FixedUpdate");
                    if (FixedStepped != null) FixedStepped(fdt);
                }
                finally { InFixedStep = false; }
            }

            // Behaviours get Update in the order they were added to the list; no script execution
            // order setting applies here, unlike Unity.
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started) Send(mb, "Update");
            if (FrameUpdated != null) FrameUpdated();
            Answer();
            ResumeCoroutines(c => c.yieldedFrame < FrameCount && !(c.waitFor is WaitForEndOfFrame) && Ready(c));
            RunInvokes();
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started) Send(mb, "LateUpdate");
            ResumeCoroutines(c => c.waitFor is WaitForEndOfFrame);

            foreach (var d in delayedDestroys.ToArray()) {
                if (Time.time >= d.Value) {
                    delayedDestroys.Remove(d);
                    DestroyAtEndOfFrame(d.Key);
                }
            }
            while (destroyQueue.Count > 0) {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
            AdvanceAsyncLoads();
            if (pendingLevel >= 0) {
                int level = pendingLevel;
                pendingLevel = -1;
                LoadSceneNow(level);
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames of dt for the given unscaled seconds.</summary>
        public static void Run(float seconds, float dt = 1f / 60f) {
            int frames = (int)Math.Round(seconds / dt);
            for (int i = 0; i < frames && !QuitRequested; i++) Step(dt);
        }

        /// <summary>Runs frames until the condition holds; false if it still fails after maxSeconds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds, float dt = 1f / 60f) {
            for (float t = 0; t < maxSeconds; t += dt) {
                if (condition()) return true;
                Step(dt);
            }
            return condition();
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours() {
            return behaviours.ToArray().Where(mb => mb.isActiveAndEnabled);
        }

        static void RunStarts() {
            bool any = true;
            while (any) {
                any = false;
                foreach (MonoBehaviour mb in LiveBehaviours()) {
                    if (mb.started || !mb.awoken || DestroyQueued(mb)) continue;
                    mb.started = true;
                    any = true;
                    Send(mb, "Start");
                }
            }
        }

        /// <summary>Runs an answer of a plug-in (a callback) in the next frame, after Update, as the
        /// plug-ins that talk to a service do.</summary>
        internal static void Later(Action answer) { answers.Add(answer); }

        static void Answer() {
            Action[] due = answers.ToArray();
            answers.Clear();
            foreach (Action a in due) {
                try { a(); }
                catch (Exception e) { Report(e); }
            }
        }

        // ---------------------------------------------------------------- objects and messages

        internal static void Register(GameObject g) {
            if (!g.isAsset) sceneObjects.Add(g);
        }

        internal static IEnumerable<GameObject> SceneObjects() {
            return sceneObjects.ToArray().Where(g => !g.destroyed);
        }

        internal static List<GameObject> Subtree(GameObject g) {
            var list = new List<GameObject>();
            AddSubtree(g.transform, list);
            return list;
        }
        static void AddSubtree(Transform t, List<GameObject> list) {
            if (t.destroyed || t.gameObject.destroyed) return;
            list.Add(t.gameObject);
            foreach (Transform c in t.children.ToArray()) AddSubtree(c, list);
        }

        internal static IEnumerable<Object> FindObjects(Type type) {
            if (type == typeof(GameObject)) return SceneObjects().Where(g => g.activeInHierarchy).Cast<Object>();
            return SceneObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.ToArray()).Where(c => !c.destroyed && type.IsInstanceOfType(c)).Cast<Object>();
        }

        internal static void ComponentAdded(Component c) {
            if (c.gameObject.isAsset) return;
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (deferDepth > 0) deferred.Add(c);
            else if (c.gameObject.activeInHierarchy) ActivateComponent(c);
        }

        internal static void Activated(GameObject g) {
            if (g.isAsset) return;
            foreach (Component c in g.components.ToArray()) {
                if (deferDepth > 0) deferred.Add(c);
                else ActivateComponent(c);
            }
        }

        static void ActivateComponent(Component c) {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken) {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledSent && !mb.destroyed && mb.gameObject.activeInHierarchy) {
                mb.enabledSent = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Deactivated(GameObject g) {
            foreach (Component c in g.components.ToArray()) {
                var mb = c as MonoBehaviour;
                if (mb == null) continue;
                coroutines.RemoveAll(co => co.owner == mb);
                if (mb.enabledSent) {
                    mb.enabledSent = false;
                    Send(mb, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool wasLive) {
            var mb = b as MonoBehaviour;
            if (mb == null || mb.gameObject.isAsset) return;
            if (mb.isActiveAndEnabled && !wasLive) {
                if (deferDepth > 0) deferred.Add(mb);
                else ActivateComponent(mb);
            }
            else if (!mb.isActiveAndEnabled && mb.enabledSent) {
                mb.enabledSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static MethodInfo FindMethod(Type type, string name) {
            string key = type.FullName + "::" + name;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        /// <summary>Sends a message to one behaviour; true if it has a method of that name.</summary>
        public static bool Send(MonoBehaviour mb, string message, params object[] args) {
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null) return false;
            int n = m.GetParameters().Length;
            object result;
            try {
                result = m.Invoke(mb, n == 0 ? null : args.Take(n).ToArray());
            }
            catch (TargetInvocationException e) {
                Report(e.InnerException);
                return true;
            }
            // Any message that returns an IEnumerator starts a coroutine here, Update and
            // LateUpdate included, which Unity refuses to run as coroutines.
            if (result is IEnumerator routine) StartCoroutine(mb, routine, null);
            return true;
        }

        static void Report(Exception e) {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>Sends a message to every active, enabled behaviour of the scene.</summary>
        public static void Broadcast(string message, params object[] args) {
            foreach (MonoBehaviour mb in LiveBehaviours()) Send(mb, message, args);
        }

        /// <summary>The operating system suspends (true) or resumes (false) the application.</summary>
        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        internal static void Quit() {
            if (QuitRequested) return;
            QuitRequested = true;
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // ---------------------------------------------------------------- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c) {
            while (true) {
                bool more;
                try { more = c.routine.MoveNext(); }
                catch (Exception e) {
                    Report(e);
                    more = false;
                }
                if (!more || c.done) {
                    Finish(c);
                    return;
                }
                object y = c.routine.Current;
                c.yieldedFrame = FrameCount;
                c.waitFor = y;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                else if (y is IEnumerator nested) {
                    c.child = StartCoroutine(c.owner, nested, null);
                    c.waitFor = c.child;
                    if (c.child == null || c.child.done) continue;
                }
                return;
            }
        }

        static void Finish(Coroutine c) {
            c.done = true;
            coroutines.Remove(c);
        }

        static bool Ready(Coroutine c) {
            object w = c.waitFor;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            if (w is Coroutine child) return child.done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        static void ResumeCoroutines(Func<Coroutine, bool> due) {
            foreach (Coroutine c in coroutines.ToArray()) {
                if (c.done || !coroutines.Contains(c)) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) {
                    Finish(c);
                    continue;
                }
                if (c.waitFor is Coroutine child && !child.done) continue;
                if (due(c)) Advance(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
            foreach (Coroutine c in coroutines.ToArray()) {
                if (c.owner != owner || !which(c)) continue;
                for (Coroutine k = c; k != null; k = k.child) Finish(k);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) {
            invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }

        static void RunInvokes() {
            foreach (InvokeEntry i in invokes.OrderBy(x => x.time).ToArray()) {
                if (!invokes.Contains(i) || Time.time < i.time) continue;
                if (i.owner.destroyed) {
                    invokes.Remove(i);
                    continue;
                }
                if (i.repeat > 0f) i.time += i.repeat;
                else invokes.Remove(i);
                // A method name that isn't found is skipped silently, where Unity logs an error; a
                // repeating entry stays scheduled either way.
                Send(i.owner, i.method);
            }
        }

        // ---------------------------------------------------------------- destruction

        internal static void DestroyLater(Object o, float time) { delayedDestroys.Add(new KeyValuePair<Object, float>(o, time)); }

        // An object destroyed before its first frame (in Awake, say) gets no Start, as in Unity.
        static bool DestroyQueued(MonoBehaviour mb) {
            if (destroyQueue.Contains(mb)) return true;
            for (Transform t = mb.transform; t != null; t = t.parent) if (destroyQueue.Contains(t.gameObject)) return true;
            return false;
        }

        internal static void DestroyAtEndOfFrame(Object o) {
            if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o) {
            if (o.destroyed) return;
            if (o is GameObject g) {
                DestroyTrees(new[] { g });
            }
            else if (o is Component c) {
                if (c is Transform) {
                    Debug.LogError("Can't remove Transform; destroy the GameObject instead.");
                    return;
                }
                if (c is MonoBehaviour mb) {
                    if (mb.enabledSent) {
                        mb.enabledSent = false;
                        Send(mb, "OnDisable");
                    }
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else {
                o.destroyed = true;
            }
        }

        /// <summary>Destroys object trees together, as a scene unload does: every behaviour is disabled,
        /// then every one gets OnDestroy, and only then are the objects gone.</summary>
        static void DestroyTrees(IEnumerable<GameObject> roots) {
            List<GameObject> all = roots.Where(r => !r.destroyed).SelectMany(Subtree).ToList();
            foreach (MonoBehaviour mb in all.SelectMany(x => x.components.ToArray()).OfType<MonoBehaviour>()) {
                if (mb.enabledSent) {
                    mb.enabledSent = false;
                    Send(mb, "OnDisable");
                }
            }
            foreach (MonoBehaviour mb in all.SelectMany(x => x.components.ToArray()).OfType<MonoBehaviour>()) {
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            foreach (GameObject x in all) {
                foreach (Component c in x.components) Forget(c);
                x.destroyed = true;
                sceneObjects.Remove(x);
                Transform p = x.transform.parentTransform;
                if (p != null && !p.gameObject.destroyed) p.children.Remove(x.transform);
            }
        }

        static void Forget(Component c) {
            c.destroyed = true;
            if (c is MonoBehaviour mb) {
                behaviours.Remove(mb);
                coroutines.RemoveAll(co => co.owner == mb);
                invokes.RemoveAll(i => i.owner == mb);
            }
        }

        // ---------------------------------------------------------------- building, prefabs, cloning

        /// <summary>Creates objects with their Awake and OnEnable held back until all of them exist.</summary>
        public static void Build(Action build) {
            deferDepth++;
            try { build(); }
            finally { deferDepth--; }
            FlushDeferred();
        }

        static void FlushDeferred() {
            if (deferDepth > 0) return;
            while (deferred.Count > 0) {
                Component c = deferred[0];
                deferred.RemoveAt(0);
                if (!c.destroyed && !c.gameObject.destroyed && c.gameObject.activeInHierarchy) ActivateComponent(c);
            }
        }

        /// <summary>A prefab: an object tree outside the scene that sends no messages, for Instantiate.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null) {
            prefabDepth++;
            try {
                var root = new GameObject(name);
                if (build != null) build(root);
                return root;
            }
            finally { prefabDepth--; }
        }

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null) {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            deferDepth++;
            GameObject root;
            try {
                root = CloneObject(srcRoot, null, map);
                root.name = srcRoot.name + "(Clone)";
                foreach (var pair in map.ToArray()) {
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                }
                root.transform.localPosition = position ?? srcRoot.transform.position;
                root.transform.localRotation = rotation ?? srcRoot.transform.rotation;
                root.transform.localScale = srcRoot.transform.localScale;
            }
            finally { deferDepth--; }
            FlushDeferred();
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map) {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            g.activeSelfFlag = src.activeSelfFlag;
            if (src.transform is RectTransform srt) {
                var rt = new RectTransform();
                g.ReplaceTransform(rt);
                rt.sizeDelta = srt.sizeDelta;
            }
            map[src] = g;
            map[src.transform] = g.transform;
            if (parent != null) {
                g.transform.parentTransform = parent;
                parent.children.Add(g.transform);
            }
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components) {
                if (c is Transform || c.destroyed) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                g.AttachComponent(d);
                map[c] = d;
                ComponentAdded(d);
            }
            foreach (Transform child in src.transform.children) CloneObject(child.gameObject, g.transform, map);
            return g;
        }

        /// <summary>A script's serialized fields that are null get what Unity's serializer gives them:
        /// "" for strings, empty arrays and lists, new [Serializable] objects.</summary>
        internal static void InitSerializedFields(object o, int depth = 0) {
            // Nesting is followed only to depth 6 here, while Unity's serializer goes ten levels
            // deep.
            if (depth > 6) return;
            for (Type t = o.GetType(); t != null && !IsBuiltIn(t) && t != typeof(object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    Type ft = f.FieldType;
                    if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(ft) || typeof(Delegate).IsAssignableFrom(ft)) continue;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
                        object v = Activator.CreateInstance(ft, true);
                        InitSerializedFields(v, depth + 1);
                        f.SetValue(o, v);
                    }
                }
            }
        }

        static readonly HashSet<string> engineFields = new HashSet<string> { "attachedTo", "instanceId", "destroyed", "awoken", "started", "enabledSent" };

        // Built-in components (UnityEngine) keep all their state; scripts keep their serialized fields:
        // public or [SerializeField], not [NonSerialized], of a type that Unity serializes.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType) {
                bool builtIn = IsBuiltIn(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (engineFields.Contains(f.Name) && (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour))) continue;
                    if (f.IsNotSerialized) continue;
                    if (!builtIn && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
                    object value;
                    if (Convert(f.GetValue(src), f.FieldType, map, builtIn, 0, out value)) f.SetValue(dst, value);
                }
            }
        }

        static bool IsBuiltIn(Type t) {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        static bool Convert(object v, Type declared, Dictionary<Object, Object> map, bool builtIn, int depth, out object result) {
            result = v;
            if (depth > 8) return false;
            if (typeof(Delegate).IsAssignableFrom(declared)) return false;
            // A null value is copied as null, and an interface-typed script field is left alone.
            // Unity's serializer would instead give a script's string, array, List or
            // [Serializable] field an empty or new value.
            if (v == null) return builtIn || !declared.IsInterface;
            Type t = v.GetType();
            if (v is Object o) {
                Object mapped;
                result = map.TryGetValue(o, out mapped) ? mapped : o;
                return true;
            }
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
            if (t.IsArray) {
                var src = (Array)v;
                Type et = t.GetElementType();
                var arr = Array.CreateInstance(et, src.Length);
                for (int i = 0; i < src.Length; i++) {
                    object e;
                    if (!Convert(src.GetValue(i), et, map, builtIn, depth + 1, out e)) return false;
                    arr.SetValue(e, i);
                }
                result = arr;
                return true;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || (builtIn && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))) {
                var copy = (IEnumerable)Activator.CreateInstance(t);
                if (v is IDictionary dict) {
                    var d = (IDictionary)copy;
                    foreach (DictionaryEntry e in dict) {
                        object val;
                        if (!Convert(e.Value, typeof(object), map, true, depth + 1, out val)) return false;
                        d[e.Key] = val;
                    }
                }
                else {
                    var list = (IList)copy;
                    Type et = t.GetGenericArguments()[0];
                    foreach (object e in (IList)v) {
                        object c;
                        if (!Convert(e, et, map, builtIn, depth + 1, out c)) return false;
                        list.Add(c);
                    }
                }
                result = copy;
                return true;
            }
            if (IsBuiltIn(t) && t.IsValueType) return true;
            if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false)) {
                if (!t.IsValueType && !builtIn && declared.IsInterface) return false;
                object copy = t.IsValueType ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                if (t.GetConstructor(Type.EmptyTypes) != null && !t.IsValueType) copy = Activator.CreateInstance(t, true);
                for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType) {
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (f.IsNotSerialized) continue;
                        if (!builtIn && !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                        object fv;
                        if (Convert(f.GetValue(v), f.FieldType, map, builtIn, depth + 1, out fv)) f.SetValue(copy, fv);
                    }
                }
                result = copy;
                return true;
            }
            return builtIn;
        }

        // ---------------------------------------------------------------- scenes

        /// <summary>Registers a scene, in build order, with the builder that creates its objects.</summary>
        public static void AddScene(string name, Action build) {
            int i = scenes.FindIndex(s => s.Key == name);
            if (i >= 0) scenes[i] = new KeyValuePair<string, Action>(name, build);
            else scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static int SceneIndex(string name) {
            int i = scenes.FindIndex(s => s.Key == name);
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }

        internal static void RequestLoad(int index) {
            // An index outside the registered scenes is dropped here without a message, while
            // Unity logs an error.
            if (index >= 0 && index < scenes.Count) pendingLevel = index;
        }

        internal static AsyncOperation RequestLoadAsync(int index) {
            var op = new AsyncOperation();
            if (index >= 0 && index < scenes.Count) asyncLoads.Add(new KeyValuePair<AsyncOperation, int>(op, index));
            return op;
        }

        static void AdvanceAsyncLoads() {
            foreach (var load in asyncLoads.ToArray()) {
                AsyncOperation op = load.Key;
                // Progress rises by 1/AsyncLoadFrames per frame up to 1, not with real loading
                // work as in Unity. With 4 frames it reads 0.25, 0.5, 0.75, then 1, and the scene
                // loads at the end of that fourth Step.
                op.progressValue = Math.Min(1f, op.progressValue + 1f / Math.Max(1, AsyncLoadFrames));
                if (op.progressValue >= 1f) {
                    asyncLoads.Remove(load);
                    LoadSceneNow(load.Value);
                    op.done = true;
                }
            }
        }

        /// <summary>Loads a scene at once: the old scene's objects go, the builder runs, OnLevelWasLoaded is sent
        /// (not for the first scene, which the player opens at start-up, as in Unity).</summary>
        public static void LoadScene(string name) {
            int i = SceneIndex(name);
            if (i >= 0) LoadSceneNow(i);
        }

        static void LoadSceneNow(int index) {
            DestroyTrees(SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray());
            bool first = !anySceneLoaded;
            anySceneLoaded = true;
            Application.loadedLevelValue = index;
            Application.loadedLevelNameValue = scenes[index].Key;
            Build(scenes[index].Value);
            if (!first) Broadcast("OnLevelWasLoaded", index);
            if (SceneLoaded != null) SceneLoaded(scenes[index].Key);
        }

        /// <summary>Raised after each scene load, for the start program's report.</summary>
        public static event Action<string> SceneLoaded;

        /// <summary>Hands an asset (a prefab the start program built) to Resources.Load under a name.</summary>
        public static void AddResource(string path, Object asset) { Resources.Add(path, asset); }

        // ---------------------------------------------------------------- reset

        /// <summary>Forgets every object, coroutine and scene, and restarts time; for tests.</summary>
        public static void Reset() {
            foreach (GameObject g in sceneObjects) {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            sceneObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            delayedDestroys.Clear();
            destroyQueue.Clear();
            deferred.Clear();
            scenes.Clear();
            asyncLoads.Clear();
            answers.Clear();
            Exceptions.Clear();
            SceneLoaded = null;
            deferDepth = prefabDepth = 0;
            pendingLevel = -1;
            anySceneLoaded = false;
            fixedTime = 0f;
            FrameCount = 0;
            QuitRequested = false;
            AsyncLoadFrames = 4;
            Time.ResetClock();
            Application.loadedLevelValue = 0;
            Application.loadedLevelNameValue = "";
            Screen.width = 1920;
            Screen.height = 1080;
            Input.Clear();
            Resources.Clear();
            PlayerPrefs.Reload();
            if (Resetting != null) Resetting();
        }
    }
}
