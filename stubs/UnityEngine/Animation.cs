// Stand-in for Unity's Animator (one layer) and AnimatorStateInfo. The animator plays one state at a
// time: Play and CrossFade switch to it at once (a cross-fade takes no time), and its normalizedTime
// grows each frame by Time.deltaTime x speed / the state's length (1 second unless SetStateLength
// says otherwise). A state's float curves (SetCurve) drive the parameters of the same name, read
// with GetFloat. A state's events (AddEvent) call a method of the scripts on its object each time the
// state plays past their time. Each frame the animator sends OnAnimatorMove to the scripts on its object.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public struct AnimatorStateInfo {
        internal int fullPath, shortName;
        internal float normalized, seconds;

        public int fullPathHash { get { return fullPath; } }
        public float normalizedTime { get { return normalized; } }
        public float length { get { return seconds; } }
    }

    public class Animator : Behaviour {
        // What a state's clip is: shared by the clones of an animator, like Unity's controller asset.
        class StateClip {
            public int fullPath, shortName;
            public float length = 1f;
            public readonly Dictionary<string, Func<float, float>> curves = new Dictionary<string, Func<float, float>>();
            public readonly List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
        }

        readonly Dictionary<int, StateClip> clips = new Dictionary<int, StateClip>();
        [NonSerialized] Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized] int stateFull, stateShort;
        [NonSerialized] float stateTime;   // normalized

        public float speed = 1f;

        public Animator() { FrameTicker<Animator>.Register(this, a => a.Tick()); }

        /// <summary>A stable hash of a state or parameter name (FNV-1a).</summary>
        public static int StringToHash(string name) {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        /// <summary>Stand-in: the length in seconds of a state's clip, the state named as in Play
        /// ("Run") or by its full path ("Base Layer.Run").</summary>
        public void SetStateLength(string stateName, float seconds) { Clip(stateName).length = seconds; }

        /// <summary>Stand-in: a float curve of a state's clip over its normalized time, 0..1 (wrapping
        /// as the state loops); while the state plays, GetFloat(parameter) gives its value.</summary>
        public void SetCurve(string stateName, string parameter, Func<float, float> curve) { Clip(stateName).curves[parameter] = curve; }

        /// <summary>Stand-in: an animation event of a state's clip, the method sent to the scripts on the
        /// animator's object each time the state's normalized time passes time (0..1, each loop).</summary>
        public void AddEvent(string stateName, float time, string method) { Clip(stateName).events.Add(new KeyValuePair<float, string>(time, method)); }

        StateClip Clip(string stateName) {
            StateClip c;
            if (clips.TryGetValue(StringToHash(FullPath(stateName)), out c)) return c;
            c = new StateClip { fullPath = StringToHash(FullPath(stateName)), shortName = StringToHash(ShortName(stateName)) };
            clips[c.fullPath] = c;
            clips[c.shortName] = c;
            return c;
        }

        static string FullPath(string name) { return name.Contains(".") ? name : "Base Layer." + name; }
        static string ShortName(string name) { return name.Substring(name.LastIndexOf('.') + 1); }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) {
            Switch(StringToHash(FullPath(stateName)), StringToHash(ShortName(stateName)), normalizedTime);
        }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) {
            StateClip c;
            if (clips.TryGetValue(stateNameHash, out c)) Switch(c.fullPath, c.shortName, normalizedTime);
            else Switch(stateNameHash, stateNameHash, normalizedTime);
        }

        public void CrossFade(int stateNameHash, float transitionDuration) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) { Play(stateNameHash, layer, normalizedTime); }

        // A normalizedTime of -Infinity keeps the time of a state that is already playing.
        void Switch(int fullPath, int shortName, float normalizedTime) {
            if (float.IsNegativeInfinity(normalizedTime)) {
                if (fullPath == stateFull) return;
                normalizedTime = 0f;
            }
            stateFull = fullPath;
            stateShort = shortName;
            stateTime = normalizedTime;
        }

        StateClip Current() {
            StateClip c;
            return clips.TryGetValue(stateFull, out c) ? c : null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            StateClip c = Current();
            return new AnimatorStateInfo { fullPath = stateFull, shortName = stateShort, normalized = stateTime, seconds = c == null ? 1f : c.length };
        }

        public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) {
            StateClip c = Current();
            Func<float, float> curve;
            if (c != null && c.curves.TryGetValue(name, out curve)) return curve(stateTime - (float)Math.Floor(stateTime));
            return GetFloat(StringToHash(name));
        }
        public float GetFloat(int id) {
            float f;
            return floats.TryGetValue(id, out f) ? f : 0f;
        }

        public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) {
            bool b;
            return bools.TryGetValue(id, out b) && b;
        }

        void Tick() {
            if (!isActiveAndEnabled) return;
            StateClip c = Current();
            float length = c == null ? 1f : c.length;
            float from = stateTime;
            if (length > 0f) stateTime += Time.deltaTime * speed / length;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) {
                if (c != null) foreach (var e in c.events) if (Math.Ceiling(from - e.Key) < Math.Ceiling(stateTime - e.Key)) Engine.Send(mb, e.Value);
                if (mb.isActiveAndEnabled) Engine.Send(mb, "OnAnimatorMove");
            }
        }
    }
}
