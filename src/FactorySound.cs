/*
 * Registers with AudioController as an ambient sound on Start, and plays the elevator clip only
 * after StartPlaying has been called.
 */
using UnityEngine;

public class FactorySound : MonoBehaviour, IAmbientSound
{
	public AudioClip elevatorSound;

	private Transform _transform;

	private bool started = false;

	public void Start()
	{
		_transform = this.transform;
		started = false;
		AudioController.instance.AddAmbientSound(this);
	}

	public void StartPlaying()
	{
		started = true;
	}

	public void PlayElevatorSound()
	{
		if (elevatorSound != null && started)
		{
			// The returned source may be null, so the 3D settings are applied only when a source
			// exists, fading linearly out to 60 units.
			var source = AudioController.instance.Play(elevatorSound, _transform.position, false, 1.0f);

			if (source != null)
			{
				source.volume = 0.15f;
				source.rolloffMode = AudioRolloffMode.Linear;
				source.minDistance = 1.0f;
				source.maxDistance = 60f;
			}
		}
	}
}
