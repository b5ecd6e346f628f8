/*
 * Turns the zeppelin into a charging shield that periodically strikes a random visible enemy with
 * lightning. Awake builds one hidden lightning object that is reused for every strike.
 * ActivatePowerup attaches it and a shield sprite to the zeppelin, hooks the zeppelin's collision
 * and death callbacks, and each frame adds charge. Each whole unit of charge triggers
 * ShootLightning, and the shield's opacity shows the current charge. DeactivatePowerup unhooks the
 * callbacks and destroys both objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightningShieldPowerup : Powerup
{
	/// <summary>
	/// Caps how many colliders one strike can consider. Physics2D.OverlapAreaNonAlloc stops filling
	/// at the array length, so any colliders beyond 50 are not seen.
	/// </summary>
	private const int colliderBufferSize = 50;

	public float baseChargeSpeed;
	public float shotChargeBonus;
	public float shotTimeDecrease;
	public float maxLightningRange;

	public GameObject lightningPrefab;
	public GameObject lightningShieldPrefab;

	public AudioClip[] lightningSounds;
	public AudioClip shieldSound;

	private Lightning lightning;
	private GameObject shield;
	private float charge;

	private Collider2D[] colliders;
	private Camera mainCamera;

	private int targetLayerMask;
	private int blockingLayerMask;
	private List <GameObject> targets;

	private AudioSource shieldSoundSource;

	public override void Awake()
	{
		base.Awake();
		mainCamera = Camera.main;

		var lightningObj = ((GameObject) Instantiate(lightningPrefab, new Vector3(0,-1,0), Quaternion.Euler(0f,0f,90f)));
		lightning = lightningObj.GetComponent <Lightning> ();
		lightning.Initialize(false);
		lightning.DisableCollisions();
		lightning.lightningData.randomness = 0.5f;
		lightning.lightningData.forksMax = 2;
		lightning.lightningData.forkDeviationMax = 0.5f;
		lightningObj.SetActive(false);

		colliders = new Collider2D[colliderBufferSize];

		targetLayerMask = LayerMask.GetMask("Target", "Enemy", "Mine");

		// Terrain is included so that the line-of-sight raycast in ShootLightning is stopped by
		// level geometry as well as by other targets.
		blockingLayerMask = LayerMask.GetMask("Terrain", "Target", "Enemy", "Mine");

		targets = new List<GameObject>(colliderBufferSize);
	}

	public override IEnumerator ActivatePowerup()
	{
		shieldSoundSource = AudioController.instance.Play(shieldSound, zeppelin.transform, true);
		if (shieldSoundSource != null)
		{
			shieldSoundSource.minDistance = 10;
			shieldSoundSource.volume = 0.5f;
		}

		zeppelin.onCollision += OnZeppelinCollision;
		zeppelin.onDeath += OnZeppelinDeath;
		lightning.gameObject.SetActive(true);
		lightning.transform.SetParent(zeppelin.transform, false);

		shield = Instantiate(lightningShieldPrefab);
		shield.transform.SetParent(zeppelin.transform, false);
		var shieldSprite = shield.GetComponent <SpriteRenderer>();
		Color shieldColor0 = shieldSprite.color;
		shieldColor0.a = 0.1f;
		Color shieldColor1 = shieldSprite.color;
		shieldColor1.a = 0.85f;

		while (currentState == StateActive)
		{
			// Charge uses scaled time, so slow motion also slows charging.
			charge += baseChargeSpeed * Time.deltaTime;

			// Checked once per frame, so at most one strike fires per frame even if shot bonuses
			// have pushed the charge past 2.
			if (charge > 1)
				ShootLightning();

			// Color.Lerp clamps its factor, so the alpha runs from 0.1 at no charge to 0.85 at
			// full charge; a charge of 0.5 gives 0.475. Perlin noise then adds a flicker of up to
			// ±0.2.
			Color newColor = Color.Lerp(shieldColor0, shieldColor1, charge);
			newColor.a += (Mathf.PerlinNoise(Time.time * 10, 0) - 0.5f) * 0.4f;
			shieldSprite.color = newColor;
			yield return null;
		}
	}

	/// <summary>
	/// Rejects powerup pickups, cage doors that are still closed, and anything carrying a Balloon
	/// component.
	/// </summary>
	private bool IsValidTarget(Collider2D col)
	{
		if (col.CompareTag ("powerup"))
			return false;

		var cageDoor = col.GetComponent <CageDoorOpener>();
		if (cageDoor != null && !cageDoor.isOpen)
			return false;

		var balloon = col.GetComponent <Balloon>();
		if (balloon != null)
			return false;

		return true;
	}

	private void ShootLightning()
	{
		// The unit of charge is spent before the search, so a strike that finds no target still
		// uses it up.
		charge -= 1;
		Vector2 min = mainCamera.ViewportToWorldPoint(Vector3.zero);
		Vector2 max = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
		targets.Clear();
		// The search area is the camera's visible rectangle, found from viewport corners (0,0) and
		// (1,1).
		int n = Physics2D.OverlapAreaNonAlloc(min, max, colliders, targetLayerMask);
		
		for (int i = 0; i < n; i++)
		{
			Vector3 diff = colliders[i].bounds.center - zeppelin.transform.position;

			if (colliders[i].CompareTag("tree") || diff.magnitude >= maxLightningRange)
				continue;

			// The ray runs toward the candidate's bounds centre. If it first hits a different
			// collider, the candidate is blocked and skipped; if it hits nothing, the candidate is
			// kept.
			var raycast = Physics2D.Raycast(zeppelin.transform.position, colliders[i].bounds.center - zeppelin.transform.position, maxLightningRange, blockingLayerMask);

			if (raycast.collider != null && raycast.collider != colliders[i])
				continue;

			if (IsValidTarget(colliders[i]))
				targets.Add(colliders[i].gameObject);
		}
		
		if (targets.Count == 0)
			return;

		// One target is chosen uniformly at random among the valid ones. Targets without an
		// IDamageable component get no sound, strike or damage.
		GameObject target = targets[Random.Range(0, targets.Count)];
		var damageable = target.GetComponent(typeof(IDamageable)) as IDamageable;
		if (damageable != null)
		{
			if (lightningSounds.Length > 0)
			{
				var sound = AudioController.instance.Play(lightningSounds[Random.Range(0, lightningSounds.Length)], target.transform.position);
				sound.minDistance = 10;
				sound.volume = 0.6f;
			}

			// Strike length is 0.25 varied randomly by up to ±0.08.
			lightning.Strike(0.25f + Random.Range(-0.08f, 0.08f));

			// Vector2.Angle is unsigned (0..180), so the target's side gives the sign.
			float angle = Vector2.Angle(target.transform.position - zeppelin.transform.position, new Vector3(0, -1));
			if (target.transform.position.x < zeppelin.transform.position.x) angle = -angle;
			lightning.transform.rotation = Quaternion.Euler(0, 0, angle);

			// The damage is marked as a powerup bomb hit owned by the zeppelin. It starts at the
			// zeppelin and lands at the target.
			damageable.ApplyDamage(new Damage() {type = DamageType.Bomb, owner = zeppelin.gameObject, position = target.transform.position,
				startPosition = zeppelin.transform.position, strength = 500, dropTime = 10000, dropSpeed = 10000, isPowerup = true});
		}
	}

	public override IEnumerator DeactivatePowerup()
	{
		AudioController.instance.StopLoop(shieldSoundSource);
		zeppelin.onCollision -= OnZeppelinCollision;
		zeppelin.onDeath -= OnZeppelinDeath;
		Destroy(lightning.gameObject);
		Destroy(shield);
		yield break;
	}

	/// <summary>
	/// A shot hitting the zeppelin adds shotChargeBonus of charge and removes shotTimeDecrease
	/// seconds of duration. The handler returns false for shots and true for every other collision.
	/// </summary>
	private bool OnZeppelinCollision(GameObject other, Collision2D collision)
	{
		if (other.CompareTag("shot"))
		{
			charge += shotChargeBonus;
			remainingTime -= shotTimeDecrease;
			return false;
		}

		return true;
	}

	/// <summary>
	/// Death by lightning adds a full unit of charge and returns false; every other reason returns
	/// true.
	/// </summary>
	private bool OnZeppelinDeath(DeathReason reason)
	{
		if (reason == DeathReason.Lightning)
		{
			charge += 1;
			return false;
		}

		return true;
	}
}
