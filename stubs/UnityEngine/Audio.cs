// Stand-in for Unity's audio: AudioSource, AudioClip, AudioListener and (UnityEngine.Audio) the
// mixer, its groups and snapshots. Nothing is heard: a playing source advances its position with
// unscaled time x pitch and stops by itself at the clip's end unless it loops; every clip that
// starts playing is recorded in AudioSource.Played.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine {
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    /// <summary>A sound of a length; a blank placeholder (sound that isn't here) lasts 1 second.</summary>
    public class AudioClip : Object {
        int _samples = 44100, _frequency = 44100;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }

        public float length { get { return (float)_samples / _frequency; } }
    }

    public class AudioListener : Behaviour {
        public static float volume = 1f;

        static AudioListener() { Engine.Resetting += () => volume = 1f; }
    }

    public class AudioSource : Behaviour {
        /// <summary>Stand-in: each clip that started playing, oldest first; cleared by Engine.Reset.</summary>
        public static readonly List<AudioClip> Played = new List<AudioClip>();

        float _volume = 1f, _pitch = 1f;
        [NonSerialized] bool playing, paused, awake;
        [NonSerialized] float position;

        public AudioClip clip;
        public bool loop, mute, playOnAwake = true;
        public bool bypassEffects, bypassListenerEffects, bypassReverbZones;
        public int priority = 128;
        public float panStereo, spatialBlend, spread, dopplerLevel = 1f;
        public float minDistance = 1f, maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public AudioMixerGroup outputAudioMixerGroup;

        static AudioSource() { Engine.Resetting += Played.Clear; }

        public AudioSource() { FrameTicker<AudioSource>.Register(this, s => s.Tick()); }

        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public float pitch { get { return _pitch; } set { _pitch = Mathf.Clamp(value, -3f, 3f); } }

        /// <summary>The playback position in seconds.</summary>
        public float time {
            get { return position; }
            set { position = Mathf.Clamp(value, 0f, clip == null ? 0f : clip.length); }
        }

        public bool isPlaying { get { Wake(); return playing; } }

        /// <summary>Resumes a paused source; otherwise starts the clip from `time` (restarting it if it was playing).</summary>
        public void Play() {
            awake = true;
            if (paused) {
                UnPause();
                return;
            }
            if (clip == null) return;
            if (!isActiveAndEnabled) {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (playing) position = _pitch < 0f ? clip.length : 0f;
            playing = true;
            Played.Add(clip);
        }

        public void Pause() {
            awake = true;
            if (!playing) return;
            playing = false;
            paused = true;
        }

        public void UnPause() {
            if (!paused) return;
            paused = false;
            playing = true;
        }

        public void Stop() {
            awake = true;
            playing = paused = false;
            position = 0f;
        }

        // playOnAwake: the source plays when its object is first seen active.
        void Wake() {
            if (awake || gameObject == null || gameObject.isAsset || !isActiveAndEnabled) return;
            awake = true;
            if (playOnAwake) Play();
        }

        void Tick() {
            if (!isActiveAndEnabled) {
                if (playing || paused) Stop();
                awake = false;
                return;
            }
            Wake();
            if (!playing || clip == null) return;
            float length = clip.length;
            position += Time.unscaledDeltaTime * _pitch;
            if (position >= length || position < 0f) {
                if (loop && length > 0f) position = Mathf.Repeat(position, length);
                else Stop();
            }
        }
    }
}

namespace UnityEngine.Audio {
    /// <summary>A mixer's exposed parameters and snapshots. Snapshots exist by name as they are asked
    /// for; a transition reaches its target at once.</summary>
    public class AudioMixer : Object {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();

        /// <summary>Stand-in: the snapshot of the largest weight in the last transition.</summary>
        public AudioMixerSnapshot CurrentSnapshot;

        public bool SetFloat(string name, float value) {
            floats[name] = value;
            return true;
        }
        public bool ClearFloat(string name) { return floats.Remove(name); }
        public bool GetFloat(string name, out float value) { return floats.TryGetValue(name, out value); }

        public AudioMixerSnapshot FindSnapshot(string name) {
            AudioMixerSnapshot s = snapshots.Find(x => x.name == name);
            if (s == null) snapshots.Add(s = new AudioMixerSnapshot(this) { name = name });
            return s;
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) {
            int best = -1;
            for (int i = 0; i < snapshots.Length; i++) if (best < 0 || weights[i] > weights[best]) best = i;
            if (best >= 0) CurrentSnapshot = snapshots[best];
        }
    }

    public class AudioMixerGroup : Object {
        public AudioMixerGroup() : this(new AudioMixer()) { }
        public AudioMixerGroup(AudioMixer mixer) { audioMixer = mixer; }

        public AudioMixer audioMixer { get; private set; }
    }

    public class AudioMixerSnapshot : Object {
        AudioMixerSnapshot() { }
        internal AudioMixerSnapshot(AudioMixer mixer) { audioMixer = mixer; }

        public AudioMixer audioMixer { get; private set; }
    }
}
