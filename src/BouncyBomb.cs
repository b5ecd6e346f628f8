/*
 * A bomb that bounces instead of exploding on the ground. Target hits deal damage, explode and
 * shake the camera each time, and ground hits show a bounce effect. After maxBounces counted hits
 * the bomb returns to the pool. Otherwise it is relaunched with a velocity worked out once per
 * flight. Damage is multiplied by the bounceScoreMultiplier power of the number of non-tree target
 * hits so far.
 */
using UnityEngine;

public class BouncyBomb : Bomb, IBomb, IPoolable {
	
	[Header("Bouncy Bomb Specific")]
	public int maxBounces = 3;
	public bool countTargetBounces = true;
	public float bounceScoreMultiplier = 2f;
	
	public GameObject bounceEffect;
	
	[HideInInspector]
	public float bounceSpeed = -1f;
	
	private int bounces;
	private int targetBounces;
	private Vector2 storedVelocity = Vector2.zero;
	
	private MainCamera mainCamera;
	
	public override void Awake() {
		base.Awake();
		mainCamera = Camera.main.GetComponent<MainCamera>();
		ObjectPool.AddPool(bounceEffect, 5);
	}
	
	public override void Recycle() {
		base.Recycle();
		storedVelocity = Vector2.zero;
		bounces = 0;
		targetBounces = 0;
	}
	
	/// <summary>
	/// The multiplier counts only earlier target hits: with factor 2, the third target hit scores
	/// 2² = 4, and the first gets 0.
	/// </summary>
	public override Damage MakeDamage() {
		return new Damage {
			type = bounces > 0 ? DamageType.BombBounce : DamageType.Bomb,
			owner = Owner,
			position = transform.position,
			startPosition = launchPosition,
			strength = bombDamage,
			dropTime = Time.time - startTime,
			dropSpeed = launchSpeed,
			scoreMultiplier = targetBounces > 0 ? Mathf.Pow(bounceScoreMultiplier, targetBounces) : 0f
		};
	}

	/// <summary>
	/// Replaces the base handler entirely, so ground hits never explode. An untagged trigger counts
	/// no bounce but still relaunches the bomb below.
	/// </summary>
	public override void OnTriggerEnter2D(Collider2D other) 
	{
		bool targetHit = other.gameObject.CompareTag("target") 
			|| other.gameObject.CompareTag("enemy")
			|| other.gameObject.CompareTag("tree");
		bool groundHit = other.gameObject.CompareTag("terrain")
			|| other.gameObject.CompareTag("platform");
	
		if (targetHit) {
			IDamageable damageable = (IDamageable)other.gameObject.GetComponent(typeof(IDamageable));
			if (damageable != null) {
				Damage damage = MakeDamage();
				damageable.ApplyDamage(damage);	
			}
			Explode();
			mainCamera.Shake(0.3f, 0.3f);
			var source = AudioController.instance.Play(defaultTargetHitSound, transform.position, false, 1f);
			source.minDistance = 10f;
			source.volume = 0.3f;
			if (!other.gameObject.CompareTag("tree")) {
				targetBounces++;
			}
			// When countTargetBounces is false, target hits do not count toward maxBounces.
			if (countTargetBounces) {
				bounces++;
			}
		} else if (groundHit) {
			if (bounceEffect != null) {
				GameObject effect = ObjectPool.GetObject(bounceEffect, transform.position, Quaternion.identity);
				ObjectPool.FreeObject(effect, 1.5f);
			}
			var source = AudioController.instance.Play(terrainHitSound, transform.position, false, 1f);
			source.minDistance = 10f;
			source.volume = 0.8f;
			bounces++;
		} 
	
		if (bounces >= maxBounces) {
			transform.DetachChildren();
			ObjectPool.FreeObject(myTrail, 5f);
			ObjectPool.FreeObject(gameObject);
		} else {
			Rigidbody2D _rigidbody = GetComponent<Rigidbody2D>();
			_rigidbody.gravityScale = 6f;
			if (storedVelocity == Vector2.zero) {
				// Computed on the first bounce only, so every bounce reaches the same height. For
				// vy −20, bounceSpeed 1 gives 20 × 0.5 × 3 = 30; the default −1 clamps to 0.1,
				// giving 6, which is raised to the floor of 15.
				storedVelocity = new Vector2(
					Mathf.Clamp(_rigidbody.velocity.x, 1f, 15f), 
					Mathf.Max(15f, -_rigidbody.velocity.y * (Mathf.Lerp(0.1f, 0.5f, bounceSpeed) * 0.3f * 10f))
				);
			}
			_rigidbody.velocity = storedVelocity;
			_rigidbody.AddTorque(Random.Range(-100f, -300f));
		}
	}
}
