/*
 * Drives the player's zeppelin. Its tasks are force-based movement from touch or axis input, bomb
 * launches from object pools, a landing predictor for the aim icon, and a crash sequence when it
 * dies. FixedUpdate feeds input into Move only while the zeppelin is alive and the game is
 * playing; after the level ends it feeds a steadily growing automatic input instead. Collisions
 * pass through OnCollisionEnter2D to handlers whose death onCollision can veto. Die can in turn be
 * vetoed by onDeath, and it starts CrashAndBurn, which starts Explode.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Zeppelin : MonoBehaviour {

	public InputController inputController;
	/// <summary>
	/// Awake clamps initialSpeed into this range, and Move clamps horizontal velocity to it on
	/// every physics step.
	/// </summary>
	public float minSpeed = 0.8f, maxSpeed = 10.0f;
	public float initialSpeed;
	public float minTimeBetweenBombs;
	public float horizontalAcceleration = 5.0f, upwardAcceleration = 8.0f, downwardAcceleration = 5.0f;
	public float inputRotationDelay = 0.5f;
	public float wobbleRange;
	public float wobbleFrequency;
	public float wobbleUpdateBase, wobbleUpdateRange;
	public float maxYPos, maxVerticalSpeed = 5f;
	internal float propellerPitch;
	public BombType ActiveBombType { get; set;}
	public GameObject bombType1Prefab, bombType2Prefab, bombType3Prefab, bombType4Prefab;
	public Vector2 bombLaunchOffset;
	public float bombLaunchSpeedMultiplier = 500;
	public Vector2 Velocity { 
		get { return _rigidbody2D.velocity; }
		set { _rigidbody2D.velocity = value; }
	}
	public GameObject fireAnimation;
	public AudioClip explosionSound, deathMusic;
	/// <summary>
	/// isDead is static, so it is shared by every instance and read as a global flag; Awake resets
	/// it, so a newly loaded zeppelin starts alive.
	/// </summary>
	[HideInInspector]
	public static bool isDead;

	public GameObject terrainHitEffect;
	public Material greyscaleMaterial;
	public bool bossFightMode;
	public Sprite[] partsForExplosion;

	public CollisionDelegate onCollision;
	public DeathDelegate onDeath;
	public BombSelected onBombSelected;
	public LaunchBombDelegate onBombLaunch;

	public AudioClip[] collisionSounds;

	internal Powerup activePowerup;

	private float wobbleTime, wobbleAmplitude;
	private float lastBombLaunchTime;
	private Vector2 smoothedInput, smoothedInputVelocity;
	private Vector2 levelEndSpeed;
	private SoundSource propellerSound;

	private ParticleSystem smokeTrail;
	private List<Transform> wheels;
	private GameObject fire;
	private Coroutine crashAndBurn;

	private Rigidbody2D _rigidbody2D;
	private Camera mainCamera;
	private AimAssist aimAssistIcon;

	/// <summary>
	/// Returns a sine of global time scaled by an amplitude drawn from [0, wobbleRange], redrawn
	/// each time the countdown drops below zero. The countdown starts at 0, so the first call
	/// returns 0 and the first draw happens on the next call.
	/// </summary>
	private float Wobble () {
		if (wobbleTime < 0) {
			wobbleAmplitude = UnityEngine.Random.Range (0f, wobbleRange);
			wobbleTime = UnityEngine.Random.Range (wobbleUpdateBase - wobbleUpdateRange, wobbleUpdateBase + wobbleUpdateRange);
		}

		wobbleTime -= Time.deltaTime;

		return Mathf.Sin (Time.time * wobbleFrequency) * wobbleAmplitude;
	}

	public void Awake () {
		isDead = false;
		inputController = FindObjectOfType<InputController>();
		propellerSound = GetComponent<SoundSource> ();
		_rigidbody2D = GetComponent<Rigidbody2D> ();
		wheels = new List<Transform> ();
		// Only direct children named exactly ZeppelinWheel count as wheels.
		foreach (Transform child in transform) {
			if (child.gameObject.name == "ZeppelinWheel") {
				wheels.Add (child);
			}
		}
		smokeTrail = transform.Find ("SmokeTrail").GetComponent<ParticleSystem>();
		initialSpeed = Mathf.Clamp (initialSpeed, minSpeed, maxSpeed);
	}

	public void Start () {
		ObjectPool.AddPool (bombType2Prefab, 5);
		ObjectPool.AddPool (bombType3Prefab, 5);
		ObjectPool.AddPool (bombType4Prefab, 5);
		mainCamera = Camera.main;
		GameObject obj = GameObject.Find ("AimAssistIcon");
		if (obj != null) {
			aimAssistIcon = obj.GetComponent <AimAssist>();
		}
		_rigidbody2D.velocity = new Vector2 (initialSpeed, 0);
		ActiveBombType = BombType.Normal;
		levelEndSpeed = Vector2.zero;
		smokeTrail.enableEmission = true;
	}

	public void Move (float hAxis, float vAxis) {

		if (GameController.instance.gameState != GameState.Ended) {
			if (vAxis > 0) {
				// The height cap ignores upward input only before the level ends, so the
				// end-of-level drift can climb past maxYPos.
				if (transform.position.y > maxYPos) {
					vAxis = 0;
				}
			}
		}

		// Vertical force is the wobble times 250 plus the vertical input times the upward or
		// downward acceleration; horizontal force is the input times horizontalAcceleration.
		float force = Wobble () * 250;

		if (vAxis != 0) {
			force += vAxis * (vAxis > 0 ? upwardAcceleration : downwardAcceleration);
		}

		_rigidbody2D.AddForce (new Vector2 (hAxis * horizontalAcceleration, force));

		float horizontalSpeed = Mathf.Clamp (_rigidbody2D.velocity.x, minSpeed, maxSpeed);

		float yVelocity = _rigidbody2D.velocity.y;

		// Vertical speed is clamped to plus or minus maxVerticalSpeed, then reduced by 3% per step
		// when there is no vertical input, so the zeppelin settles toward level flight.
		if (Mathf.Abs (yVelocity) > maxVerticalSpeed) {
			yVelocity = Mathf.Sign (yVelocity) * maxVerticalSpeed;
		}

		if (vAxis == 0) {
			yVelocity *= 0.97f;
		}

		_rigidbody2D.velocity = new Vector2 (horizontalSpeed, yVelocity);
		smoothedInput = Vector2.SmoothDamp (smoothedInput, new Vector2 (hAxis, vAxis), ref smoothedInputVelocity, inputRotationDelay);
		// A full up input eases the tilt toward 15 degrees over about inputRotationDelay seconds.
		_rigidbody2D.rotation = smoothedInput.y * 15;

		// Color.Lerp clamps the factor: smoothed x of 0 gives mid grey, 0.5 or more gives black,
		// and -0.5 or less gives white.
		smokeTrail.startColor = Color.Lerp (Color.white, Color.black, smoothedInput.x + 0.5f);
		// Speed maps to 0..1 and drives smoke lifetime (1.5 to 2.5 s) and propeller pitch (0.85 to
		// 1.15); at mid speed these are 2.0 s and 1.0.
		float inverseLerp = Mathf.InverseLerp (minSpeed, maxSpeed, horizontalSpeed);
		smokeTrail.startLifetime = Mathf.Lerp (1.5f, 2.5f, inverseLerp);

		propellerPitch = Mathf.Lerp (0.85f, 1.15f, inverseLerp);
		propellerSound.source.pitch = propellerPitch;

		for (int i = 0; i < wheels.Count; i++) {
			wheels [i].Rotate (-Vector3.forward * horizontalSpeed);
		}
	}

	public void FixedUpdate () {
		if (!isDead) {
			if (GameController.instance.gameState == GameState.Playing) {
				// Any non-zero touch input takes priority over the keyboard axes and is scaled up.
				if (inputController.touchInput != Vector2.zero) {
					Move (inputController.touchInput.x * 1.5f, inputController.touchInput.y * 2f);
				} else {
					Move (Input.GetAxis ("Horizontal"), Input.GetAxis ("Vertical"));
				}
			} else if (GameController.instance.gameState == GameState.Ended) {
				// Each component closes 75% or 40% of its gap to 1 per second, so the zeppelin
				// speeds up and climbs away once the level ends.
				levelEndSpeed.x += (1f - levelEndSpeed.x) * 0.75f * Time.deltaTime;
				levelEndSpeed.y += (1f - levelEndSpeed.y) * 0.4f * Time.deltaTime;
				Move (levelEndSpeed.x, levelEndSpeed.y);
			}
		}
	}

	/// <summary>
	/// Predicts where a bomb lands at the icon's screen height and moves the icon there. a and vx
	/// reuse BombLaunchVelocity's components multiplied by fixedDeltaTime, which is the speed
	/// change that force gives a unit mass in one physics step. Gravity is scaled by 1.5.
	/// </summary>
	public void Update() {
		if (isDead) {
			return;
		}
		if (aimAssistIcon == null) {
			return;
		}
		float worldY = mainCamera.ScreenToWorldPoint (new Vector3 (0, aimAssistIcon.IconHeight, 0)).y;

		float yLaunch = transform.position.y + bombLaunchOffset.y;
		float a = _rigidbody2D.rotation*20*Time.fixedDeltaTime;

		float vx = (bombLaunchSpeedMultiplier*_rigidbody2D.velocity.x + 100)*Time.fixedDeltaTime; 
		float g = Physics2D.gravity.y*1.5f;

		// Solves 0.5*g*t^2 + a*t + (yLaunch - worldY) = 0; because g is negative, the minus root
		// is the later, positive time.
		float t1 = (-a - Mathf.Sqrt(a*a - 4f*(0.5f*g*(yLaunch - worldY))))/g;

		// If the target height is above the arc's peak, the root is NaN and the icon is placed at
		// the launch x.
		if (float.IsNaN(t1)) {
			t1 = 0;
			worldY -= 100;
		}

		aimAssistIcon.UpdateIcon (transform.position.x + bombLaunchOffset.x + vx*t1);
	}

	public void SelectBomb (BombType bombType) {
		ActiveBombType = bombType;

		if (onBombSelected != null) {
			onBombSelected (ActiveBombType);
		}
	}

	public GameObject LaunchBomb (float charge = 0, Vector2? overrideVelocity = null) {
		// Launches are refused while dead, after the level ends, or within minTimeBetweenBombs of
		// the last launch.
		if (isDead || GameController.instance.gameState == GameState.Ended || (Time.time - lastBombLaunchTime) < minTimeBetweenBombs) {
			return null;
		}

		BombType type = ActiveBombType;
		if (onBombLaunch != null) {
			Vector2 launchVelocity = Vector2.zero;
			// A listener can change the bomb type, with None cancelling the launch, and any
			// non-zero velocity it returns replaces overrideVelocity.
			onBombLaunch (ref type, ref launchVelocity);
			if (launchVelocity != Vector2.zero) {
				overrideVelocity = launchVelocity;
			}
		}

		if (type == BombType.None) {
			return null;
		}

		// The cooldown timestamp is set only once a bomb will actually spawn, so a cancelled
		// launch does not start the cooldown.
		lastBombLaunchTime = Time.time;
		Vector3 launchPosition = new Vector3 (transform.position.x + bombLaunchOffset.x, transform.position.y + bombLaunchOffset.y, transform.position.z);
		GameObject bomb = null;
		switch (type) {
		case BombType.Normal:
			bomb = ObjectPool.GetObject (bombType1Prefab, launchPosition, Quaternion.identity);
			break;
		case BombType.Bouncy:
			bomb = ObjectPool.GetObject (bombType2Prefab, launchPosition, Quaternion.identity);
			BouncyBomb bouncyBomb = bomb.GetComponent<BouncyBomb> ();
			// charge is used as the bounce speed or the shrapnel power; the other types ignore it.
			bouncyBomb.bounceSpeed = charge;
			break;
		case BombType.Mega:
			bomb = ObjectPool.GetObject (bombType3Prefab, launchPosition, Quaternion.identity);
			break;
		case BombType.Shrapnel:
			bomb = ObjectPool.GetObject (bombType4Prefab, launchPosition, Quaternion.identity);
			ShrapnelBomb shrapnelBomb = bomb.GetComponent<ShrapnelBomb> ();
			shrapnelBomb.shrapnelPower = charge;
			break;
		default:
			throw new UnityException("BombType can not be \"" + type + "\"");
		}
		ObjectPool.FreeObject (bomb, 15);

		Rigidbody2D rb2d = bomb.GetComponent<Rigidbody2D> ();
		// The default launch applies BombLaunchVelocity as a force; an override sets the velocity
		// directly. The torque of -300 spins every bomb clockwise.
		if (!overrideVelocity.HasValue) {
			rb2d.AddForce (BombLaunchVelocity ());
		} else {
			rb2d.velocity = overrideVelocity.Value;
		}
		rb2d.AddTorque (-300);
		IBomb bombScript = (IBomb)bomb.GetComponent (typeof(IBomb));
		bombScript.LaunchSpeed = _rigidbody2D.velocity.x;
		bombScript.LaunchPosition = launchPosition;
		bombScript.Owner = gameObject;
		return bomb;
	}

	public Vector2 BombLaunchVelocity () {
		// For example, with multiplier 500 and forward speed 2, x is 1100; a 15 degree tilt gives
		// y = 300.
		var bombVelocity = new Vector2 (bombLaunchSpeedMultiplier * _rigidbody2D.velocity.x + 100, _rigidbody2D.rotation*20);

		// Level specific stuff.
		if (bossFightMode) {
			bombVelocity += new Vector2 (400, 500);
		}

		return bombVelocity;
	}

	public void SetActivePowerup (Powerup powerup) {
		// Only one powerup is kept; the previous one is stopped before it is replaced.
		if (activePowerup != null) {
			activePowerup.Stop();
		}
		activePowerup = powerup;
	}

	public void OnCollisionEnter2D (Collision2D collision) {
		// Checks run in this order, and the first match wins; powerups are ignored once dead or
		// after the level ends.
		if (collision.gameObject.CompareTag ("powerup")) {
			if (isDead || GameController.instance.gameState == GameState.Ended) {
				return;
			}
			Powerup powerup = (Powerup)collision.gameObject.GetComponent (typeof(Powerup));
			powerup.Activate ();
		} else if (collision.gameObject.layer == LayerMask.NameToLayer ("Target")) {
			OnTargetCollision (collision.gameObject, collision);
		} else if (collision.gameObject.layer == LayerMask.NameToLayer ("Enemy")) {
			OnEnemyCollision (collision.gameObject, collision);
		} else if (collision.gameObject.CompareTag ("terrain") || collision.gameObject.CompareTag ("platform")) {
			OnTerrainCollision (collision.gameObject, collision);
		} else if (collision.gameObject.CompareTag ("shot")) {
			OnShotCollision (collision.gameObject, collision);
		}
	}

	public void OnTargetCollision (GameObject other, Collision2D collision = null) {
		IDamageable damageReceiver = (IDamageable)other.GetComponent (typeof(IDamageable));
		if (damageReceiver != null) {
			// collisionSounds needs at least one clip. The damage strength of 10000 is meant to
			// destroy whatever is hit.
			AudioClip sound = collisionSounds [UnityEngine.Random.Range(0, collisionSounds.Length)];
			AudioSource source = AudioController.instance.Play (sound, transform.position, false, 1);
			if (source != null) {
				source.minDistance = 10;
				source.volume = 0.2f;
			}
			Damage damage = new Damage () {
				type = DamageType.Bomb,
				owner = gameObject,
				position = transform.position,
				startPosition = transform.position,
				strength = 10000,
				dropTime = 10000,
				dropSpeed = 10000f,
			};
			damageReceiver.ApplyDamage (damage);
		}

		// A null onCollision always kills the zeppelin; a listener returning false spares it.
		if (onCollision == null || onCollision (other, collision)) {
			Die (DeathReason.Crash);
		}

	}

	public void OnEnemyCollision (GameObject other, Collision2D collision = null) {
		OnTargetCollision (other, collision);
	}

	public void OnTerrainCollision (GameObject other, Collision2D collision = null) {
		if (collision != null) {
			// The hit effect appears at the first contact point, and only when a real collision is
			// passed in.
			GameObject hitAnimation = ObjectPool.GetObject (terrainHitEffect, collision.contacts [0].point);
			hitAnimation.GetComponent<Renderer> ().sortingLayerName = "Foreground";
		}

		if (onCollision == null || onCollision (other, collision)) {
			Die (DeathReason.Crash);
		}
	}

	public void OnShotCollision (GameObject other, Collision2D collision = null) {
		if (onCollision == null || onCollision (other, collision)) {
			Die (DeathReason.Shot);
		}
	}

	public void Die (DeathReason reason = DeathReason.None) {
		// Repeated calls after death, or calls after the level ends, do nothing; an onDeath
		// listener returning false cancels the death entirely.
		if (isDead || GameController.instance.gameState == GameState.Ended) {
			return;
		}

		if (onDeath != null && !onDeath(reason)) {
			return;
		}

		if (activePowerup != null) {
			activePowerup.Stop();
		}

		isDead = true;
		GameController.instance.PlayerDead (reason);
		if (aimAssistIcon != null) {
			aimAssistIcon.gameObject.SetActive(false);
		}

		// Low gravity makes the wreck sink slowly while the fire animation rides 0.5 units above
		// its center.
		_rigidbody2D.gravityScale = 0.2f;

		fire = (GameObject)Instantiate (fireAnimation, Vector3.zero, Quaternion.identity);
		fire.transform.parent = transform;
		fire.transform.localPosition = new Vector3(0,0.5f,0f);

		AudioSource source = AudioController.instance.Play (explosionSound, transform, false, 1);
		if (source != null) {
			source.minDistance = 10;
			source.volume = 0.5f;
			source.pitch = 0.4f;
		}

		// The stored handle lets Explode stop this coroutine. Explode reaches StopCoroutine only
		// after at least one wait, and by then the handle is assigned.
		crashAndBurn = StartCoroutine (CrashAndBurn ());

		StartCoroutine(FadeColors());
	}

	IEnumerator CrashAndBurn () {

		float fadeTime = 0f;
		
		StartCoroutine (Explode ());
		GameController.instance.ShowGameOverScreen ();

		// The fade is per frame, not per second: at 60 fps it runs about 480 frames, lowering
		// volume by about 0.53 and pitch by about 0.43.
		while (fadeTime < 8f) {
			propellerSound.source.volume -= 0.0011f;
			propellerSound.source.pitch -= 0.0009f;
			fadeTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Detaches and flings the wheels, then waits until the body sleeps or about 3 s pass (checked
	/// roughly every 0.17 s, about 18 waits). It then hides the zeppelin and its fire, spawns nine
	/// explosions within 2 units, scatters debris sprites, and deactivates the object.
	/// </summary>
	IEnumerator Explode () {
		GameObject boomboom = bombType1Prefab.GetComponent<Bomb>().explosion;
		float t = 3f;
		bool explode = false;
		Transform tzeppy = transform;

		for (int i = 0; i < wheels.Count; i++) {

			wheels [i].parent = null;
			Rigidbody2D wheelsRB = wheels [i].gameObject.AddComponent<Rigidbody2D> ();
			// The wheel's offset from the center is scaled by a random factor in [-2, 6], so
			// wheels mostly fly outward.
			float xforce = (wheels [i].position.x - tzeppy.position.x)*UnityEngine.Random.Range (-2f, 6f);
			wheelsRB.AddForce (new Vector2 (xforce, 
				UnityEngine.Random.Range (0f, 14f)), ForceMode2D.Impulse);
			wheelsRB.AddTorque (UnityEngine.Random.Range (-10f, 10f), ForceMode2D.Impulse);
			Destroy (wheels [i].gameObject, 7);
		}

		while (!explode) {
			if (_rigidbody2D.IsSleeping ()) {
				explode = true;
			}

			yield return new WaitForSeconds(0.1675f);
			t -= 0.16775f;
			if (t < 0) {
				explode = true;
			}
		}

		GetComponent<Renderer>().enabled = false;
		StopCoroutine (crashAndBurn);
		fire.GetComponent<Animator> ().enabled = false;
		fire.GetComponent<Renderer> ().enabled = false;

		for (int i = 0; i < 9; i++) {
			Vector3 pos = tzeppy.position;
			pos.x += UnityEngine.Random.Range (-2f, 2f);
			pos.y += UnityEngine.Random.Range (-2f, 2f);
			ObjectPool.GetObject (boomboom, pos);
			yield return null;
		}

		propellerSound.source.volume = 0f;

		foreach (Sprite sp in partsForExplosion) {
			float randy = UnityEngine.Random.value;
			GameObject go = new GameObject ("zeppyPart");
			go.transform.position = tzeppy.position;
			SpriteRenderer rendy = go.AddComponent<SpriteRenderer> ();
			rendy.sprite = sp;
			rendy.sortingLayerName	= "BehindBuildings";
			Rigidbody2D riggy = go.AddComponent<Rigidbody2D> ();
			// Each part starts at the zeppelin's position, so the normalized offset is zero and
			// the push comes from a random x in [-1, 1] plus up, scaled by a random 0..600.
			Vector2 v2 = 3f*(go.transform.position - tzeppy.position).normalized;
			v2.x += UnityEngine.Random.Range (-1f, 1f);
			riggy.AddForce ((v2 + Vector2.up) * randy * 600);
			riggy.AddTorque (randy * 720);
			// Each part is destroyed 3 to 4 s later.
			Destroy (go, randy + 3f);
			yield return null;
		}

		gameObject.SetActive (false);
	}
	

	/// <summary>
	/// Assigns the greyscale material as the shared material of every SpriteRenderer in the scene.
	/// It then raises _bwBlend from 0.2 by 0.01 per frame, reaching 1 after 80 frames; since the
	/// material is shared, every renderer fades together.
	/// </summary>
	IEnumerator FadeColors() {

		SpriteRenderer[] allSpriteRenderers = (SpriteRenderer[])FindObjectsOfType(typeof(SpriteRenderer));
		foreach (SpriteRenderer thisRenderer in allSpriteRenderers){
			thisRenderer.sharedMaterial = greyscaleMaterial;
		}
		
		float bwBlend = 0.2f;
    	while (bwBlend < 1.0f) {
        	greyscaleMaterial.SetFloat("_bwBlend", bwBlend);
        	bwBlend += 0.01f;
        	yield return null;
    	}
	}
}
