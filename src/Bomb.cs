/*
 * A pooled bomb dropped by the zeppelin. Awake sets up a trail pool and records the base gravity.
 * Recycle resets the per-flight state, attaches a fresh trail and plays the launch sound on the
 * bomb's transform. When it enters a trigger, the first matching tag selects a handler. The bomb
 * then explodes, releases its trail to fade for 5 seconds and returns itself to the pool. The
 * handlers and Explode are virtual so subclasses can change hit behaviour.
 */
using UnityEngine;

public class Bomb : MonoBehaviour, IBomb, IPoolable {

	public GameObject terrainDecal;
	public GameObject explosion;
	public int bombDamage; 
	public GameObject scoreTextPrefab;
	public AudioClip defaultTargetHitSound;
	public AudioClip terrainHitSound;
	public AudioClip launchSound;
	
	private Zeppelin player;
	
	/// <summary>
	/// Time of the last Recycle; MakeDamage turns it into flight time.
	/// </summary>
	protected float startTime;
	protected GameObject myTrail;
	public GameObject Trail;	// BombTrail
	
	protected AudioSource audioSourceOfLaunchSound = null;
	
	//From IBomb
	[HideInInspector]
	public Vector2 launchPosition;
	public float LaunchSpeed { // Enables the targeting system to force a certain launch speed independent of the y axis
		get {return launchSpeed;}
		set {launchSpeed = value;} 
	}
	public Vector2 LaunchPosition // Needed so the bomb's damage can be calculated based on the drop position, since the DamageZones that check the drop might be different in x axis
	{
		get {return launchPosition;}
		set {launchPosition = value;}
	}

	[HideInInspector]
	public float launchSpeed;
	public GameObject Owner { get; set; }
	
	/// <summary>
	/// Gravity scale from the prefab, restored on every Recycle because subclasses such as
	/// BouncyBomb change it in flight.
	/// </summary>
	protected float originalGravityScale;
	
	public virtual void Awake() {
		ObjectPool.AddPool(Trail, 15);	// allow a few more in case of frantic dropping
		originalGravityScale = GetComponent<Rigidbody2D>().gravityScale;
	}
	
	public virtual void Start() {
		player = GameController.instance.zeppelin;
		// Copies the zeppelin's sprite material and tint so the bomb matches it.
		GetComponent<SpriteRenderer>().material = player.GetComponent<SpriteRenderer>().material;
		GetComponent<SpriteRenderer>().color = player.GetComponent<SpriteRenderer>().color;
	}
	
	public virtual void Recycle() {
		Rigidbody2D _rigidbody = GetComponent<Rigidbody2D>();
		_rigidbody.velocity = Vector2.zero;
		// Clears leftover velocity and restored gravity from the previous flight before reuse.
		_rigidbody.gravityScale = originalGravityScale;
		launchSpeed = 0f;
		startTime = Time.time;
		myTrail = ObjectPool.GetObject(Trail, transform.position);
		// The trail is parented to the bomb so it follows the flight; BombTrail only adds points
		// while it has a parent.
		myTrail.transform.parent = transform;

		audioSourceOfLaunchSound = AudioController.instance.Play(launchSound, transform, false, 1f);

		if (audioSourceOfLaunchSound != null) {
			audioSourceOfLaunchSound.volume = 0.613f;
		}
	}
	
	//If this bomb is alive and the level is ending, then stop the audio in this type of way.
	public virtual void OnDestroy() {
		// During scene teardown nothing is stopped. Otherwise a launch sound still attached to
		// this bomb is stopped and unparented so it is not destroyed with it.
		if (GameController.sceneEnding ) {
			return;
		}
		if (audioSourceOfLaunchSound != null && audioSourceOfLaunchSound.gameObject.transform.parent == this.transform) {
			audioSourceOfLaunchSound.Stop();
			audioSourceOfLaunchSound.gameObject.transform.parent = null;
		}
	}
	
	public virtual void Explode() {
		ObjectPool.GetObject(explosion, transform.position, transform.rotation);
	}
	
	/// <summary>
	/// dropTime is seconds since Recycle, so a bomb recycled at 10.0 that hits at 11.5 reports 1.5.
	/// </summary>
	public virtual Damage MakeDamage() {
		return new Damage {
			type = DamageType.Bomb,
			owner = Owner,
			position = transform.position,
			startPosition = launchPosition,
			strength = bombDamage,
			dropTime = Time.time - startTime,
			dropSpeed = launchSpeed
		};
	}
	
	/// <summary>
	/// Only the first matching tag is handled. Any trigger, tagged or not, still leads to the
	/// explosion and the return to the pool below.
	/// </summary>
	public virtual void OnTriggerEnter2D(Collider2D other) 
	{
		if (other.gameObject.CompareTag("target")) {
			TargetHit(other.gameObject);
		} else if (other.gameObject.CompareTag("enemy")) {
			EnemyHit(other.gameObject);
		} else if (other.gameObject.CompareTag("tree")) {
			TreeHit(other.gameObject);
		}else if (other.gameObject.CompareTag("terrain")) {
			TerrainHit(other.gameObject);
		}else if (other.gameObject.CompareTag("platform")) {
			PlatformHit(other.gameObject);
		}
		
		Explode();
		// Detaches the trail and any attached launch sound before the bomb returns to the pool, so
		// they outlive it.
		transform.DetachChildren();
		ObjectPool.FreeObject(myTrail, 5f);
		ObjectPool.FreeObject(gameObject);
	}

	protected virtual void TargetHit(GameObject targetObj) 
	{
		var sound = defaultTargetHitSound;
		// The non-generic GetComponent is used because IDamageable is an interface. Without one,
		// only the default hit sound plays.
		var damageable = (IDamageable) targetObj.GetComponent(typeof (IDamageable));
		if (damageable != null) 
		{
			Damage d = MakeDamage();
			damageable.ApplyDamage(d);
			if (damageable.ExplosionSound != null) { //if damageable has its own explosion sound set, use it
				sound = damageable.ExplosionSound;
			}
		}
		
		var source = AudioController.instance.Play(sound, transform.position, false, 1f);
		if (source != null) {
			source.minDistance = 10f;
			source.volume = 0.2f;
		}
	}
	
	protected virtual void EnemyHit(GameObject enemyObj) 
	{
		TargetHit(enemyObj);
	}
	
	protected virtual void TreeHit(GameObject treeObj) 
	{
		TargetHit(treeObj);
	}
	
	protected virtual void TerrainHit(GameObject terrainObj) 
	{
		var decal = ObjectPool.GetObject(terrainDecal, transform.position, Quaternion.identity).GetComponent<TerrainDecal>();
		decal.CreateDecal(terrainObj);
		// Each terrain hit costs one multiplier step while it is above 1: 3 becomes 2, and 1 is
		// left alone with no popup.
		if (GameController.instance.multiplier > 1) {
			GameController.instance.multiplier--;
			var popup = ObjectPool.GetObject(scoreTextPrefab, transform.position).GetComponent<ScorePopup>();
			popup.ShowPopup(0, ScorePopupType.Multiplier);
		}

		var source = AudioController.instance.Play(terrainHitSound, transform.position, false, 1f);
		if (source != null) {
			source.minDistance = 10f;
			source.volume = 0.8f;
		}
	}
	
	protected virtual void PlatformHit(GameObject platformObj) 
	{
		var source = AudioController.instance.Play(terrainHitSound, transform.position, false, 1f);
		if (source != null) {
			source.minDistance = 10f;
			source.volume = 0.8f;
		}
	}
}
