/*
 * Shrinks the zeppelin to shrinkFactor over one second using DOTween, multiplies its three
 * accelerations and raises the propeller pitch toward 1.5 times its base. Pitch is rewritten every
 * frame while active. Deactivation scales back to full size, restores the saved accelerations and
 * eases the pitch back to 1.0.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;


public class ShrinkerPowerup : Powerup
{
	public float shrinkFactor = 0.3f;
	public float accelerationMultiplier = 1.5f;
	public AudioClip pickupSound;

	/// <summary>
	/// Accelerations as they were before this powerup, written back on deactivation.
	/// </summary>
	float oldHorizontalAcc;
	float oldUpwardAcc;
	float oldDownwardAcc;

	SoundSource propeller;

	public override IEnumerator ActivatePowerup()
	{
		AudioSource source = AudioController.instance.Play(pickupSound, transform.position, false, 1.0f);
		if (source != null)
		{
			source.minDistance = 10.0f;
			source.volume = 1.0f;
		}

		propeller = zeppelin.GetComponent<SoundSource>();

		zeppelin.transform.DOScale(new Vector3(shrinkFactor, shrinkFactor, 1.0f), 1.0f);

		oldHorizontalAcc = zeppelin.horizontalAcceleration;
		oldUpwardAcc = zeppelin.upwardAcceleration;
		oldDownwardAcc = zeppelin.downwardAcceleration;

		// With the default multiplier, an acceleration of 4 becomes 6.
		zeppelin.horizontalAcceleration *= accelerationMultiplier;
		zeppelin.upwardAcceleration *= accelerationMultiplier;
		zeppelin.downwardAcceleration *= accelerationMultiplier;

		float propellerPitchModifier = 1.0f;
		// The tween only changes the local modifier; the loop below applies it on top of the
		// zeppelin's own propeller pitch every frame.
		DOTween.To(() => propellerPitchModifier, x => propellerPitchModifier = x, 1.5f, 1.0f);

		while (currentState == StateActive) {
			propeller.source.pitch = zeppelin.propellerPitch * propellerPitchModifier;
			yield return null;
		}
	}

	public override IEnumerator DeactivatePowerup()
	{
		zeppelin.transform.DOScale(Vector3.one, 1.0f);

		// Accelerations are restored at once, before a shrinker that replaces this one stores them.
		zeppelin.horizontalAcceleration = oldHorizontalAcc;
		zeppelin.upwardAcceleration = oldUpwardAcc;
		zeppelin.downwardAcceleration = oldDownwardAcc;

		float propellerPitchModifier = 1.5f;
		DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions> pitchTween = DOTween.To(() => propellerPitchModifier, x => propellerPitchModifier = x, 1.0f, 1.0f);

		// Pitch is driven until the tween finishes.
		while (!pitchTween.IsComplete()) {
			propeller.source.pitch = zeppelin.propellerPitch * propellerPitchModifier;
			yield return null;
		}
	}
}
