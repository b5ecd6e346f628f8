/*
 * Spreads one explosion as a wave that grows each frame. Explode collects every Target or Enemy
 * collider inside the radius, and AreaDetonate hits each collected target once, when the wave
 * front reaches it. The object destroys itself when no targets remain or the wave reaches the full
 * radius.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AreaEffect : MonoBehaviour
{

	AudioClip defaultExplosionSound;

	float explosionRadius;
	Damage damage;
	float propagationSpeed;

	List<Transform> targets;

	public void Explode(float radius, Damage originalDamage, float speed, AudioClip explosion)
	{
		defaultExplosionSound = explosion;
		explosionRadius = radius;
		// Later lines change the type and position on the Clone result, not on the caller's
		// object.
		damage = originalDamage.Clone();
		damage.type = DamageType.Explosion;
		propagationSpeed = speed;

		var mask = LayerMask.GetMask("Target", "Enemy");
		var overlaps = Physics2D.OverlapCircleAll(transform.position, explosionRadius, mask);
		targets = new List<Transform>(10);
		for (int i = 0; i < overlaps.Length; i++)
		{
			// One target can own several colliders; each transform is kept once so it is hit once.
			if (!targets.Contains(overlaps[i].transform))
				targets.Add(overlaps[i].transform);
		}
			
		StartCoroutine(AreaDetonate());
	}

	IEnumerator AreaDetonate()
	{
		float waveRadius = 0.1f;
		Vector2 pos = transform.position;

		while (targets.Count > 0 && waveRadius < explosionRadius)
		{
			// Walking backwards lets RemoveAt(i) drop entries without skipping the next one.
			for (int i = targets.Count - 1; i >= 0; i--)
			{
				// Null or inactive targets are skipped but stay in the list, so they are not
				// counted as handled.
				if (targets [i] == null || !targets[i].gameObject.activeSelf)
					continue;

				var diff = pos - (Vector2) targets[i].position;
				if (diff.sqrMagnitude > waveRadius * waveRadius)
					continue;

				IDamageable damageable = targets[i].GetComponentInChildren(typeof(IDamageable)) as IDamageable;
				if (damageable != null && !damageable.IsDead)
				{
					// The point is waveRadius units from the target toward the centre. A target 2
					// units right of the centre with a wave of 2.5 gives a point 0.5 units left of
					// the centre.
					damage.position = (Vector2) targets[i].position + diff * (waveRadius / diff.magnitude);

					damageable.ApplyDamage(damage);

					if (damageable.IsDead)
					{
						AudioClip hitSound = damageable.ExplosionSound != null ? damageable.ExplosionSound : defaultExplosionSound;

						if (hitSound != null)
						{
							AudioSource source = AudioController.instance.Play(hitSound, transform.position);

							if (source != null)
							{
								source.minDistance = 10f;
								source.volume = 0.4f;
							}
						}
					}
				}

				// Removed whether or not it took damage, so each target is handled only once.
				targets.RemoveAt(i);
			}

			// Growth follows frame time: speed 20 at 60 fps adds about 0.33 per frame.
			waveRadius += propagationSpeed * Time.deltaTime;
			yield return null;
		}

		Destroy(gameObject);
	}
}
