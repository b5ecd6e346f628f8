/*
 * A sound player that scene code reaches through a singleton found on first use. The first use
 * also builds a pool of AudioSource objects and one music object. Each play call moves a pooled
 * object from freeSources to usedSources and resets it. A looping sound stays in use until
 * StopLoop returns it; any other sound is returned by PlayAndFree when its clip ends. When the
 * pool is empty, a new object is added, and the pool does not shrink. Mute state is a flag applied
 * to each source as it is handed out, and to the sources in use when it changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;

public class AudioController : MonoBehaviour
{
    //Sources
    public int numOfPooledSources = 15;

    /// <summary>
    /// Play and PlayDialogue move objects into usedSources; PlayAndFree and StopLoop move them
    /// back.
    /// </summary>
    private List<GameObject> freeSources;
    private List<GameObject> usedSources;

    //Audio stuff
    private bool bSoundsMuted;
    public AudioMixerGroup effectsGroup;
    public AudioMixerGroup dialogueGroup;
    public AudioMixerGroup musicGroup;
    public AudioMixerGroup uiGroup;
    private GameObject musicObject;
    public AudioClip[] inGameMusic;

    private List<IAmbientSound> ambientSounds;

    private AudioSource dialogueAudio;
    

    private static AudioController _instance = null;

    public static AudioController instance
    {
        get
        {
            // Initialize runs only here, so the pool and ambientSounds exist only after something
            // reads instance.
            if (_instance == null)
            {
                _instance = (AudioController)FindObjectOfType(typeof(AudioController));
                _instance.Initialize();
            }
            return _instance;
        }
    }

    void Initialize()
    {
        freeSources = new List<GameObject>(numOfPooledSources);
        usedSources = new List<GameObject>(numOfPooledSources);

        for (int i = 0; i < numOfPooledSources; i++)
        {
            GameObject sourceObject = new GameObject("Audio Object " + i);
            sourceObject.AddComponent<AudioSource>();
            freeSources.Add(sourceObject);
        }

        musicObject = new GameObject("Music Object");
        musicObject.AddComponent<AudioSource>();

        ambientSounds = new List<IAmbientSound>(10);
    }


    public void Start()
    {
		// If Events is not ready at Start, no listener is added and the ambient sounds are not
		// started from here.
		if (Events.instance != null)
		{
			Events.instance.AddListener<GameStateChangedEvent>(OnStateChanged);
		}           
    }

    #region Ambient Sounds

    public void AddAmbientSound(IAmbientSound sound)
    {
        ambientSounds.Add(sound);
    }

    public void OnStateChanged(GameStateChangedEvent e)
    {
        if (e.state == GameState.Playing)
        {
            for (int i = 0; i < ambientSounds.Count; i++)
            {
                ambientSounds[i].StartPlaying();
            }
            
            // Unsubscribes after the first Playing state, so sounds added later are not started by
            // this method.
            Events.instance.RemoveListener<GameStateChangedEvent>(OnStateChanged);
        }
    }

    #endregion

    #region Pooling

    /// <summary>
    /// Callers change returned sources, for example volume, minDistance and rolloff, so a reused
    /// source has these settings restored before each play.
    /// </summary>
    private void ResetDefaults(AudioSource soundSource)
    {
        soundSource.bypassEffects = false;
        soundSource.bypassListenerEffects = false;
        soundSource.bypassReverbZones = false;
        soundSource.playOnAwake = true;
        soundSource.priority = 128;
        soundSource.volume = 1.0f;
        soundSource.pitch = 1.0f;
        soundSource.panStereo = 0.0f;
        soundSource.spatialBlend = 1;                //2D <-> 3D blend
        soundSource.dopplerLevel = 1.0f;             //Doppler effect multiplier
        soundSource.rolloffMode = AudioRolloffMode.Logarithmic;
        soundSource.minDistance = 1;
        soundSource.maxDistance = 500;
        soundSource.spread = 0;                      //Used when sounds is being played in stereo mode
    }

    #endregion

    #region Play and stop functions

    public AudioSource Play(AudioClip clip, Transform parent = null, bool loop = false, float pitch = 1)
    {
        if (clip == null)
        {
			Debug.LogError("AudioClip is null!");
            return null;
        }

        GameObject source = NextFreeObject();
        AudioSource soundSource = source.GetComponent<AudioSource>();
        ResetDefaults(soundSource);

        soundSource.clip = clip;
        soundSource.mute = bSoundsMuted;
        soundSource.loop = loop;
        soundSource.pitch = pitch;
        // Negative pitch plays backwards, so playback starts 0.05 s before the end: a 2 s clip
        // starts at 1.95 s.
        soundSource.time = pitch < 0 ? clip.length - 0.05f : 0;
        soundSource.outputAudioMixerGroup = effectsGroup;
        
        if (parent != null)
        {
            source.transform.position = parent.position;
            // The sound follows its parent. If the parent is destroyed during playback, the pooled
            // object is destroyed with it, a case PlayAndFree handles.
            source.transform.parent = parent;
        }
        else
        {
            //Plays from the camera's center
            source.transform.position = Camera.main.transform.position;
            source.transform.parent = Camera.main.transform;
        }

        // Looping sources are not freed on their own; the caller must pass the returned source to
        // StopLoop.
        if (loop)
        {
            soundSource.Play();
        }
        else
        {
            StartCoroutine(PlayAndFree(source));
        }
            
        return soundSource;
    }

    public AudioSource Play(AudioClip clip, Vector3 position, bool loop = false, float pitch = 1)
    {
        if (clip == null)
        {
			Debug.LogError("AudioClip is null!");
            return null;
        }

        GameObject source = NextFreeObject();
        AudioSource soundSource = source.GetComponent<AudioSource>();
        ResetDefaults(soundSource);

        soundSource.clip = clip;
        soundSource.mute = bSoundsMuted;
        soundSource.loop = loop;
        soundSource.pitch = pitch;
        soundSource.time = pitch < 0 ? clip.length-0.05f : 0;
        soundSource.outputAudioMixerGroup = effectsGroup;

        source.transform.position = position;
        // Left unparented so the sound stays at the given world position.
        source.transform.parent = null;

        if (loop)
            soundSource.Play();
        else
            StartCoroutine(PlayAndFree(source));
        

        return soundSource;
    }

    public AudioSource PlayDialogue(AudioClip clip)     //Dialogues are always 2D and no parenting
    {
        if (clip == null)
        {
			Debug.LogError("PlayDialogue: AudioClip is null !");
            return null;
        }

        GameObject source = NextFreeObject();
        AudioSource soundSource = source.GetComponent<AudioSource>();
        ResetDefaults(soundSource);

        soundSource.clip = clip;
        soundSource.mute = bSoundsMuted;
        soundSource.loop = false;
        soundSource.outputAudioMixerGroup = dialogueGroup;

        //Plays from the camera's center
        source.transform.position = Camera.main.transform.position;
        source.transform.parent = Camera.main.transform;

        // The previous dialogue fades to silence over 0.5 s through DOTween instead of stopping.
        // Its object still returns to the pool when its clip ends.
        if (dialogueAudio != null)
            dialogueAudio.DOFade(0, .5f);
        dialogueAudio = soundSource;

        StartCoroutine(PlayAndFree(source));

        return soundSource;
    }

    public void StopLoop(AudioSource source)
    {
        if (source == null)
            return;

        GameObject audioObj = source.gameObject;

        // Non-looping sources are freed by PlayAndFree, so they are ignored here. A second call
        // for the same source stops at the Contains check.
        if (!source.loop)
            return;

        if (!usedSources.Contains(audioObj))
            return;

        source.Stop();
        audioObj.transform.parent = null;

        usedSources.Remove(audioObj);
        freeSources.Add(audioObj);
    }

    //---------------------------

    public AudioSource PlayMusic(AudioClip clip)
    {
        if (clip == null)
        {
			Debug.LogError("AudioController: AudioClip is null !");
            return null;
        }

        // Music uses its own object outside the pool, so a new clip replaces the track now
        // playing.
        AudioSource musicAudio = musicObject.GetComponent<AudioSource>();
        musicAudio.clip = clip;
        musicAudio.loop = true;
        musicAudio.outputAudioMixerGroup = musicGroup;

        musicObject.transform.position = Camera.main.transform.position;
        musicObject.transform.parent = Camera.main.transform;

        musicAudio.Play();
        return musicAudio;
    }

    public void PauseMusic()
    {
        AudioSource musicAudio = musicObject.GetComponent<AudioSource>();
        musicAudio.Pause();
    }

    public void UnPauseMusic()
    {
        AudioSource musicAudio = musicObject.GetComponent<AudioSource>();
        musicAudio.Play();
    }

    public void SetMusicVolume(float volume)
    {
        AudioSource musicAudio = musicObject.GetComponent<AudioSource>();
        // Out-of-range values are clamped: 1.3 becomes 1 and -0.2 becomes 0.
        musicAudio.volume = Mathf.Clamp01(volume);
    }

    #endregion

    #region Mute & Unmute

    public void MuteSounds()
    {
        bSoundsMuted = true;

        // Only sources now in use are muted here; free sources take bSoundsMuted when Play hands
        // them out.
        foreach (var source in usedSources)
            if (source != null)
                source.GetComponent<AudioSource>().mute = true;

        // The UI mixer is muted by moving to its "Muted" snapshot with full weight and zero
        // transition time, not source by source.
        AudioMixerSnapshot uiMute = uiGroup.audioMixer.FindSnapshot("Muted");
        AudioMixerSnapshot[] snapshots = new AudioMixerSnapshot[] { uiMute };
        uiGroup.audioMixer.TransitionToSnapshots(snapshots, new float[] { 1f }, 0);
    }

    public void UnMuteSounds()
    {
        bSoundsMuted = false;

        foreach (var source in usedSources)
            if (source != null)
                source.GetComponent<AudioSource>().mute = false;

        AudioMixerSnapshot uiUnmute = uiGroup.audioMixer.FindSnapshot("Unmuted");
        AudioMixerSnapshot[] snapshots = new AudioMixerSnapshot[] { uiUnmute };
        uiGroup.audioMixer.TransitionToSnapshots(snapshots, new float[] { 1f }, 0);
    }

    //---------------------------

    public void MuteMusic()
    {
        AudioSource audio = musicObject.GetComponent<AudioSource>();
        audio.mute = true;
    }

    public void UnMuteMusic()
    {
        AudioSource audio = musicObject.GetComponent<AudioSource>();
        audio.mute = false;
    }

    //---------------------------

    public void MuteAll() {
        MuteSounds();
        MuteMusic();
    }

    public void UnMuteAll() {
        UnMuteSounds();
        UnMuteMusic();
    }

    #endregion

    #region Internals

    IEnumerator PlayAndFree(GameObject go)
    {
        AudioSource audio = go.GetComponent<AudioSource>();
        audio.Play();

        // The wait is scaled by pitch size: a 3 s clip waits 2 s at pitch 1.5 and 3 s at pitch -1.
        yield return new WaitForSeconds(audio.clip.length / Mathf.Abs(audio.pitch));

        // A parent destroyed during playback took the pooled object with it, so it leaves the pool.
        if (go == null)
        {
            usedSources.Remove(go);
            yield break;
        }

        audio.Stop();
        // A dialogue fade still running would go on to fade the next sound played on this object.
        audio.DOKill();

        // Clearing the reference keeps the next PlayDialogue from fading this object once it is
        // reused for another sound.
        if (dialogueAudio == audio)
            dialogueAudio = null;

        // Unparenting keeps the pooled object from being destroyed along with its last parent.
        go.transform.parent = null;
        usedSources.Remove(go);
        freeSources.Add(go);
    }


    GameObject NextFreeObject()
    {
        // Takes the oldest free object at index 0; the object returned is always the last one in
        // usedSources.
        if (freeSources.Count > 0)
        {
            usedSources.Add(freeSources[0]);
            freeSources.RemoveAt(0);
            if (usedSources[usedSources.Count - 1] == null)
                Debug.LogError("NextFreeObject returned null ! AudioController broke down !");
            return usedSources[usedSources.Count - 1];
        }
        else
        {
            // With 15 in use, the new object is named "Audio Object 15". It goes straight into
            // usedSources and joins freeSources later, which is how the pool grows.
            int size = usedSources.Count;
            GameObject sourceObject = new GameObject("Audio Object " + size);
            sourceObject.AddComponent<AudioSource>();
            usedSources.Add(sourceObject);
            if (usedSources[size] == null)
                Debug.LogError("NextFreeObject returned null ! AudioController broke down!");
            return usedSources[size];
        }
    }
    #endregion

   
}
