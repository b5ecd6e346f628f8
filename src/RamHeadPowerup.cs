/*
 * Makes the zeppelin a red, horn-fitted rammer while the powerup is active. Collisions write back
 * the velocity recorded on the last frame, and deaths by lightning or mine are refused through the
 * zeppelin's collision and death hooks. A second coroutine blinks the colour and the ram head
 * during the last fifth of the duration. DeactivatePowerup undoes all of this, so it needs the
 * fields set by ActivatePowerup.
 */
using System.Collections;
using UnityEngine;


public class RamHeadPowerup : Powerup
{
	public GameObject ramHeadAttachment;
	public AudioClip pickupSound;

	GameObject ramHead;
	/// <summary>
	/// Velocity sampled every frame while active; the collision hook writes it back, so a hit
	/// leaves the zeppelin's motion as it was.
	/// </summary>
	Vector2 zeppelinVelocity;

	SpriteRenderer zeppelinRenderer;
	Color originalColor;

	IEnumerator colorFlash;


	public override IEnumerator ActivatePowerup()
	{
		AudioSource source = AudioController.instance.Play(pickupSound, transform.position, false, 0.8f);
		if (source != null)
		{
			source.minDistance = 15.0f;
			source.volume = 1.0f;
		}

		zeppelin.onCollision += OnZeppelinCollision;
		zeppelin.onDeath += OnZeppelinDeath;

		zeppelinRenderer = zeppelin.GetComponent<SpriteRenderer>();
		originalColor = zeppelinRenderer.color;
		zeppelinRenderer.color = Color.red;

		colorFlash = WarningColorFlash();
		StartCoroutine(colorFlash);

		ramHead = Instantiate(ramHeadAttachment);
		ramHead.transform.SetParent(zeppelin.transform, false);
		// Uses the zeppelin's material, so the attachment is drawn the same way as the hull.
		ramHead.GetComponent<SpriteRenderer>().sharedMaterial = zeppelinRenderer.sharedMaterial;

		while (currentState == StateActive) {
			zeppelinVelocity = zeppelin.Velocity;
			yield return null;
		}
	}

	IEnumerator WarningColorFlash()
	{
		yield return new WaitForSeconds(duration * 0.8f);

		SpriteRenderer ram = ramHead.GetComponent<SpriteRenderer>();

		// With duration 10 the flashing starts at 8 s with a 10 * 0.2 / 8 = 0.25 s delay; each
		// cycle halves it, never below 0.15 s.
		float delay = duration * 0.2f / 8.0f;

		while (currentState == StateActive) {
			zeppelinRenderer.color = originalColor;
			ram.enabled = false;

			yield return new WaitForSeconds(delay);

			zeppelinRenderer.color = Color.red;
			ram.enabled = true;

			yield return new WaitForSeconds(delay);

			delay = Mathf.Max(delay * 0.5f, 0.15f);
		}
	}

	public override IEnumerator DeactivatePowerup()
	{
		// Stopped first so the coroutine cannot turn the hull red again after the colour is
		// restored.
		StopCoroutine(colorFlash);

		zeppelin.onCollision -= OnZeppelinCollision;
		zeppelin.onDeath -= OnZeppelinDeath;

		zeppelinRenderer.color = originalColor;

		Destroy(ramHead);

		yield break;
	}

	bool OnZeppelinCollision(GameObject other, Collision2D collision)
	{
		zeppelin.Velocity = zeppelinVelocity;

		return false;
	}

	bool OnZeppelinDeath(DeathReason reason)
	{
		if (reason == DeathReason.Lightning || reason == DeathReason.Mine) {
			// don't die!
			return false;
		} else {
			return true;
		}
	}
}
