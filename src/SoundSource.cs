/*
 * A configurable sound on this object. Ambient sounds are handed to the AudioController; other
 * sounds play at Start when playOnAwake is set. StartPlaying applies the inspector volume, pitch,
 * distance and rolloff to the source the controller returns.
 */
using UnityEngine;

public class SoundSource : MonoBehaviour, IAmbientSound
{
	[HideInInspector]
	public AudioSource source;
	
	public AudioClip audioClip;
	public bool ambientSound;
	public bool loop;
	public bool playOnAwake = true;

	[Space(12)]
	[Range(0f,1f)]
	public float volume = 1f;
	
	[Range(-3, 3)]
	public float pitch = 1f;

	public AudioRolloffMode rolloffMode;
	
	[Header("3D Sound Settings")]
	[Space(12)]
	public float minDistance = 1f;
	public float maxDistance = 500f;

	public virtual void Start ()
	{
		if(ambientSound)
		{
			AudioController.instance.AddAmbientSound(this);
		}
        else if (playOnAwake)
        {
		    StartPlaying();
		}
	}
	
	public void StartPlaying()
	{
        // Inactive objects play nothing and keep their previous source.
        if (!gameObject.activeSelf)
        {
            return;
        }

		source = AudioController.instance.Play(audioClip, transform, loop);
		source.volume = volume;
		source.pitch = pitch;
		source.minDistance = minDistance;
		source.maxDistance = maxDistance;
		source.rolloffMode = rolloffMode;
	}
	
    private void OnDrawGizmos()
    { 
        // Marks the sound's position with an icon in the scene view.
        Gizmos.DrawIcon(transform.position, "SoundSource.tiff");   
    }	
}
