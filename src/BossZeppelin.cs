/*
 * Flies the boss airship as a state machine built on Thing's AddState and SetState. Awake
 * registers three flying states that share FlyingUpdate and DoApplyDamage, each with its own
 * attack coroutine, plus a falling state; it also swaps the dead state's coroutine for Explode.
 * Start waits for a GameStateChangedEvent reporting Playing before entering the random-bullets
 * state. FlyingUpdate steers the rigidbody toward targetVelocity, which the ground raycasts and
 * the distance to the player set each frame; the attack coroutines hand control back and forth
 * through SetState. When health reaches zero the boss falls, and hitting terrain or a platform
 * switches it to dead, whose coroutine plays the explosions and invokes bossExploded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class BossZeppelin : Thing
{
    /// <summary>
    /// Height band above the ground that CheckVerticalSpeed keeps the boss inside; below groundMin
    /// it climbs and above groundMax it descends.
    /// </summary>
    public float groundMin;
	public float groundMax;
	/// <summary>
	/// Start points, relative to the boss, of the two downward ground rays; the nearer hit of the
	/// two counts.
	/// </summary>
	public Vector2 groundCheckOffset;
	public Vector2 groundCheckOffset2;
	public float maxHorizontalAcceleration;
	public float maxVerticalAcceleration;
	public float maxHorizontalSpeed;
	public float maxVerticalSpeed;
	/// <summary>
	/// Upper bound in seconds on the random wait before a new vertical target is picked while the
	/// boss is inside the height band.
	/// </summary>
	public float maxVerticalTime;
	/// <summary>
	/// Desired x distance ahead of the player; CheckHorizontalSpeed only retargets when the
	/// distance leaves 0.9 to 1.2 times this value.
	/// </summary>
	public float playerDistanceTarget;
	/// <summary>
	/// Chance per frame in the random-bullets state, tested on frames without a state check, that a
	/// bomb is dropped.
	/// </summary>
	public float bombProbability;
	/// <summary>
	/// The next attack check comes after a random delay of stateCheckInterval plus or minus
	/// stateCheckRange.
	/// </summary>
	public float stateCheckInterval;
	public float stateCheckRange;
	public GameObject shotPrefab;
    public GameObject fallingExplosionsPrefab;
    public GameObject smallDebrisPrefab;
	public GameObject smokeCloudPrefab;
	public GameObject hugeExplosionPrefab;
    public GameObject hugeExplosion2Prefab;
    public GameObject firePrefab;
    public AudioClip smallExplosionSound;
    public AudioClip hugeExplosionSound;
    public AudioClip hugeExplosion2Sound;
	public AudioClip shotSound;
    public AudioClip laserSound;
	public Image healthBar;
    public GameObject[] laserExplosionPrefabs;
	/// <summary>
	/// Invoked from Explode right after the second huge explosion.
	/// </summary>
	public UnityEvent bossExploded;

	// Script references
	private Zeppelin player;

	// State management
	private int StateRandomBullets, StateTripleBullets, StateLaser, StateFalling;

	// Components
	private Rigidbody2D _rigidbody2D;
	private Transform _transform;
    private Transform wheelTransform;

	private LayerMask terrainMask;
	private ParticleSystem damageSmoke1;
	private ParticleSystem damageSmoke2;

    /// <summary>
    /// Starting hitPoints, captured in Awake; it is the denominator of every health ratio here.
    /// </summary>
    private int maxHealth;
    private GameObject frickinLasers;
    /// <summary>
    /// Earliest time the laser may spawn its next impact explosion.
    /// </summary>
    private float laserExplosionTime;
    private GameObject aimingBeam;
    private SoundSource engineSound;
	/// <summary>
	/// Starting color of the DOColor From tween played on each hit.
	/// </summary>
	private Color healthBarFlash = new Color(1.0f, 0.5f, 0.5f);
    private Color healthBarBaseColor;
    /// <summary>
    /// Set in Awake when an object named KillGuns exists; FireRandomBullets then ends at once, so
    /// no attack state is ever chosen.
    /// </summary>
    private bool gunsDisabled;

	// Adjustable predictions of the zepplin
	private float verticalUpdateTime;
	/// <summary>
	/// Velocity FlyingUpdate accelerates toward; the y part comes from CheckVerticalSpeed and the x
	/// part from CheckHorizontalSpeed.
	/// </summary>
	private Vector2 targetVelocity;
	private Vector2 acceleration;

	public override void Awake()
	{
		base.Awake();

		_rigidbody2D = GetComponent<Rigidbody2D>();
		_transform = transform;

        StateRandomBullets = AddState(new State() {
				update = FlyingUpdate,
				applyDamage = DoApplyDamage,
				onStateChangeCoroutine = FireRandomBullets
			});

        StateTripleBullets = AddState(new State() {
				update = FlyingUpdate,
				applyDamage = DoApplyDamage,
				onStateChangeCoroutine = FireTripleBullets
			});

        StateLaser = AddState(new State() {
				update = FlyingUpdate,
				applyDamage = DoApplyDamage,
				onStateChangeCoroutine = FireLaser,
                onTriggerEnter2D = OnLaserTrigger
			});

        StateFalling = AddState(new State() {
                onStateChangeCoroutine = CrashAndBurn,
                onCollisionEnter2D = OnCollision
        });
		// The dead state keeps its other handlers, but its coroutine becomes Explode.
		states[StateDead].onStateChangeCoroutine = Explode;

		terrainMask = LayerMask.GetMask("Terrain", "Platform", "Target");

		damageSmoke1 = transform.Find("DamageSmoke1").GetComponent<ParticleSystem>();
		damageSmoke2 = transform.Find("DamageSmoke2").GetComponent<ParticleSystem>();
		wheelTransform = transform.Find("ZeppelinWheel");

		damageSmoke1.Stop();
		damageSmoke2.Stop();

		// Read after base.Awake so the value in hitPoints at that point becomes the full-health
		// reference.
		maxHealth = hitPoints;

        aimingBeam = transform.Find("AimingBeam").gameObject;
        frickinLasers = transform.Find("FrickinLasers").gameObject;

        engineSound = GetComponent<SoundSource>();

        // Checked once here, so a KillGuns object that appears later has no effect.
        if( GameObject.Find("KillGuns") != null )
            gunsDisabled = true;

        healthBarBaseColor = healthBar.color;
	}

	public override void Start()
	{
		player = GameController.instance.zeppelin;

		// Starts already moving and matches targetVelocity so the first FlyingUpdate frames have
		// nothing to catch up on.
		_rigidbody2D.velocity = new Vector2(5.0f, 0.0f);
		targetVelocity = new Vector2(5.0f, 0.0f);

        frickinLasers.SetActive(false);
        aimingBeam.SetActive(false);

        Events.instance.AddListener< GameStateChangedEvent >( OnStateChange );
	}

    /// <summary>
    /// The listener removes itself after the first Playing event, so later returns to Playing do
    /// not reset the boss to the random-bullets state.
    /// </summary>
    public void OnStateChange( GameStateChangedEvent e )
    {
        if( e.state == GameState.Playing )
        {
            SetState( StateRandomBullets );
            Events.instance.RemoveListener< GameStateChangedEvent >( OnStateChange );
        }
    }

	void CheckVerticalSpeed()
	{
		var foundGround = false;

		// Rays have no length limit; a ray that hits nothing leaves groundDistance at its default
		// for that side.
		var hit1 = Physics2D.Raycast((Vector2)_transform.position + groundCheckOffset, -Vector2.up, float.PositiveInfinity, terrainMask);
		var hit2 = Physics2D.Raycast((Vector2)_transform.position + groundCheckOffset2, -Vector2.up, float.PositiveInfinity, terrainMask);

		var left = (Vector2)_transform.position + groundCheckOffset;
		var right = (Vector2)_transform.position + groundCheckOffset2;

		Debug.DrawLine(left, left - Vector2.up * 25.0f, Color.white);
		Debug.DrawLine(right, right - Vector2.up * 25.0f, Color.white);

		// With no hit on either ray the 1000 default sits above groundMax, so the boss descends.
		var groundDistance = 1000.0f;
		if( hit1.collider != null )
			groundDistance = _transform.position.y - hit1.point.y;
		if( hit2.collider != null )
			groundDistance = Mathf.Min(groundDistance, _transform.position.y - hit2.point.y);

		if( groundDistance < groundMin )
		{
			// Increase the vertical speed since we are flying too low
			foundGround = true;
			// Example: groundMin 5 and distance 2 give (1 - 0.4) = 0.6 times maxVerticalSpeed
			// upward, stronger the lower it is.
			targetVelocity.y = (1.0f - groundDistance / groundMin) * maxVerticalSpeed;
		}
		else if( groundDistance > groundMax )
		{
			// Decrease the vertical speed since we are flying too high
			foundGround = true;
			// Example: groundMax 10 and distance 15 give (1 - 1.5) = -0.5 times maxVerticalSpeed;
			// this is not clamped here, but FlyingUpdate clamps the velocity.
			targetVelocity.y = (1.0f - groundDistance / groundMax) * maxVerticalSpeed;
		}

		// We are between the two bound vertical limits, we can change our speed
		if( !foundGround && Time.time > verticalUpdateTime )
		{
			// Picks a random time up to maxVerticalTime ahead and a random vertical speed for that
			// span.
			verticalUpdateTime = Time.time + Random.value * maxVerticalTime;
			targetVelocity.y = Random.Range(-maxVerticalSpeed, maxVerticalSpeed);
		}
	}

	void CheckHorizontalSpeed()
	{
		// How far away from the player we are
		var playerDistance = _transform.position.x - player.transform.position.x;
		// Example: target 20 gives a dead band from 18 to 24 where the x target is left unchanged.
		if( playerDistance < playerDistanceTarget * 0.9f || playerDistance > playerDistanceTarget * 1.2f )
		{
			// Example: distance 26 with target 20 gives diff -6, so target x is player speed minus
			// (6 / 3)^2 = 4; the gap grows the correction quadratically.
			var distanceDiff = playerDistanceTarget - playerDistance;
			// Add some exponentional speed to this
			targetVelocity.x = player.GetComponent<Rigidbody2D>().velocity.x + Mathf.Sign(distanceDiff) * Mathf.Pow(Mathf.Abs(distanceDiff / 3.0f), 2.0f);
		}
	}

	public void FlyingUpdate()
	{
		CheckVerticalSpeed();
		CheckHorizontalSpeed();

		// Velocity is how much the zepplin should accelerate to get to the target speeds
		var currentVelocity = _rigidbody2D.velocity;
		// Steps by a fixed acceleration toward the target instead of easing; Mathf.Sign returns 1
		// for zero, so even at the target the speed is nudged upward.
		currentVelocity.y += maxVerticalAcceleration * Time.deltaTime * Mathf.Sign(targetVelocity.y - currentVelocity.y);
		currentVelocity.y = Mathf.Clamp(currentVelocity.y, -maxVerticalSpeed, maxVerticalSpeed);
		currentVelocity.x += maxHorizontalAcceleration * Time.deltaTime * Mathf.Sign(targetVelocity.x - currentVelocity.x);
		// The lower clamp of 2 keeps the boss moving right, even when the player is closer than
		// the target distance.
		currentVelocity.x = Mathf.Clamp(currentVelocity.x, 2.0f, maxHorizontalSpeed);

		_rigidbody2D.velocity = currentVelocity;
		// Rotate our rigidbody to make is pitch a bit up and down
		_rigidbody2D.rotation = (currentVelocity.y / maxVerticalSpeed) * 10.0f;

        // Maps speed from 2 to maxHorizontalSpeed onto an engine pitch of 0.85 to 1.15.
        var relativeHoriSpeed = Mathf.InverseLerp( 2.0f, maxHorizontalSpeed, currentVelocity.x );
        engineSound.source.pitch = Mathf.Lerp( 0.85f, 1.15f, relativeHoriSpeed );

        // The wheel turns by currentVelocity.x degrees each frame, so its spin depends on frame
        // rate.
        wheelTransform.Rotate( -Vector3.forward * currentVelocity.x );
	}
		
	/// <summary>
	/// Registered only on the laser state, so the laser trigger kills the player only while that
	/// state is active.
	/// </summary>
	void OnLaserTrigger( Collider2D other )
    {
        if( other.gameObject.CompareTag("Player") && !Zeppelin.isDead )
            other.GetComponent<Zeppelin>().Die(DeathReason.Shot);
    }

    IEnumerator FireRandomBullets()
    {
        if( gunsDisabled )
            yield break;

		// Example: interval 4 and range 1 give the first check between 3 and 5 seconds.
		var nextStateCheckTime = Time.time + Random.Range(stateCheckInterval - stateCheckRange, stateCheckInterval + stateCheckRange);

		while( currentState == StateRandomBullets )
		{
			// Check which attack we'd like to use
			if( Time.time > nextStateCheckTime )
			{
				// The integer Random.Range excludes its upper bound, so cases 0, 1 and 2 are each
				// equally likely.
				switch( Random.Range(0, 3) )
				{
					case 0: // Stays in state, but next state check will still be eminent
						nextStateCheckTime = Time.time + Random.Range(stateCheckInterval - stateCheckRange, stateCheckInterval + stateCheckRange);
						break;

                    case 1: // Change to triple shoot
                        SetState( StateTripleBullets );
                        break;

					case 2: // Change to laser beam state, but only if we're at or below 60% of our health
						// Example: 70 of 100 health gives 0.7, above 0.6, so a laser roll becomes
						// triple bullets instead.
						if( (float)hitPoints / (float)maxHealth > 0.6f )
                            SetState( StateTripleBullets );
						else
                            SetState( StateLaser );
						break;
				}
			}
			// Throw bombs if we are in this state
			else if( Random.value < bombProbability )
				Shoot();
			
			// Yields every frame; the loop ends once another state has been set.
			yield return null;
		}
	}

    IEnumerator FireTripleBullets()
    {
        // Five volleys 0.2 seconds apart, each checking first that the state is still active.
        for( int attack = 0; attack < 5; attack++ )
        {
            // Exit if we're no longer in this state
            if( currentState != StateTripleBullets )
                yield break;

            // Three shells per volley, pushed upward, straight and downward by shot values of -1,
            // 0 and 1.
            for( int shot = -1; shot <= 1; shot++ )
            {
                var shell = ObjectPool.GetObject(shotPrefab, _transform.position - Vector3.right * 2.0f, Quaternion.identity);
                var shellBody = shell.GetComponent<Rigidbody2D>();
                shellBody.AddForce( new Vector2( -300.0f, 400.0f * shot ) );
                // Zero gravity keeps these shells in straight lines, unlike the falling bombs from
                // Shoot.
                shellBody.gravityScale = 0.0f;
                ObjectPool.FreeObject(shell, 10.0f);
            }

            var source = AudioController.instance.Play(shotSound, _transform.position);
            source.volume = 0.2f;
            source.pitch = 0.75f;
            source.minDistance = 10f;

            yield return new WaitForSeconds(0.2f);
        }

        // Returning here restarts FireRandomBullets through the state's coroutine, which draws a
        // fresh check time; a boss that was shot down meanwhile stays down.
        if( currentState == StateTripleBullets )
            SetState( StateRandomBullets );
    }

    IEnumerator FireLaser()
    {
        aimingBeam.SetActive(true);

        // The aiming beam grows in y from 0.1 to 1 at 0.5 per second, about 1.8 seconds of
        // warning.
        var t = 0.1f;
        var beam = aimingBeam.GetComponent<SpriteRenderer>();
        var color = beam.color;
        color.a = 1.0f;
        beam.color = color;
        while( t < 1 && currentState ==  StateLaser )
        {
            t += 0.5f * Time.deltaTime;
            aimingBeam.transform.localScale = new Vector3(aimingBeam.transform.localScale.x, t, 1.0f);
            yield return null;
        }

        // Hides the beam and skips the laser when the state changed during the wind-up, for
        // example when the boss was shot down.
        if( currentState != StateLaser )
        {
            aimingBeam.SetActive(false);
            yield break;
        }

		// Blinks the beam with four 0.1 second yoyo fades before the real laser turns on.
		yield return beam.DOFade(0.0f, 0.1f).SetLoops(4, LoopType.Yoyo).WaitForCompletion();

        aimingBeam.SetActive(false);
        frickinLasers.SetActive(true);

        // Looping sound attached to the boss so it follows it; it is stopped through StopLoop
        // below.
        var laserSource = AudioController.instance.Play(laserSound, transform, true, 1f);
        laserSource.pitch = 0.6f;
        laserSource.volume = 0.5f;
        laserSource.minDistance = 10f;

        var time = 1.75f;
        var layerMask = LayerMask.GetMask("Terrain");
        // Set to now so the first terrain hit on a later frame spawns an explosion right away.
        laserExplosionTime = Time.time;
        while( time > 0.0f && currentState == StateLaser )
        {
            AdjustLaser(layerMask);
            time -= Time.deltaTime;
            yield return null;
        }

        frickinLasers.SetActive(false);

        AudioController.instance.StopLoop(laserSource);

        // Returns to random bullets only if the laser ran its full time in this state.
        if( currentState == StateLaser )
            SetState(StateRandomBullets);
    }

    private void AdjustLaser( int mask )
    {
        // Laser length used when the ray finds no terrain within 40 units.
        var distance = 40.0f;

		var hit = Physics2D.Raycast(transform.position, -transform.right, distance, mask);
		if( hit.collider != null )
        {
			// Example: terrain 20 units away gives 20 * 0.5 + 0.5 = 10.5, written as both the x
			// scale and the negative local x offset.
			distance = hit.distance * 0.5f;
            if( Time.time > laserExplosionTime )
            {
                // An empty prefab array skips the effects but still advances the timer.
                if( laserExplosionPrefabs.Length > 0 )
                {
                    var explosionPoint = hit.point + Random.insideUnitCircle * 2.0f;
                    var explosion = ObjectPool.GetObject(laserExplosionPrefabs[Random.Range(0, laserExplosionPrefabs.Length)], explosionPoint);
                    ObjectPool.FreeObject(explosion, 3.0f);
                }

                // The next impact explosion comes within 0 to 0.25 seconds.
                laserExplosionTime = Time.time + Random.Range(0.0f, 0.25f);
            }

            distance += 0.5f;
        }

        var scale = frickinLasers.transform.localScale;
		frickinLasers.transform.localScale = new Vector3(distance, scale.y, scale.z);

        var position = frickinLasers.transform.localPosition;
        frickinLasers.transform.localPosition = new Vector3(-distance, position.y, position.z);
    }

	void Shoot()
	{
		var shell = ObjectPool.GetObject(shotPrefab, _transform.position, Quaternion.identity);

		var shellBody = shell.GetComponent<Rigidbody2D>();
		// The bomb inherits the boss velocity, then is thrown backward by 200 to 800 and upward by
		// 500 to 700 force units.
		shellBody.velocity = _rigidbody2D.velocity;
		shellBody.AddForce(new Vector2(Random.Range(-8.0f, -2.0f) * 100.0f, Random.Range(5.0f, 7.0f) * 100.0f));
		shellBody.AddTorque(300.0f);
		shellBody.gravityScale = 1.0f;
		ObjectPool.FreeObject(shell, 10.0f);

		var source = AudioController.instance.Play(shotSound, _transform.position);
		source.volume = 0.2f;
		source.pitch = 0.9f;
		source.minDistance = 10f;
	}

	public void DoApplyDamage( Damage damage )
	{
		hitPoints -= damage.strength;

		// Send global damage event
		if( OnDamageReceived != null )
			OnDamageReceived(damage);

        // Update the healthbar
		healthBar.fillAmount = (float)hitPoints / (float)maxHealth;

		// Flash the healthbar and fade back to its base color
        healthBar.color = healthBarBaseColor;
        // The tween runs from the flash color back to the base color set on the line above, so
        // overlapping hits each restart from the base.
        healthBar.DOColor( healthBarFlash, 0.3f ).From();
	
		// Damage at or below zero switches to the falling state, which has no damage handler, so
		// further hits are not handled by this code.
		if( hitPoints <= 0 )
		{
            // Looks the panel up by name, so an object named BossHealthPanel must exist at that
            // moment.
            GameObject.Find("BossHealthPanel").SetActive(false);
            SetState( StateFalling );
			Events.instance.Raise(new ThingDeadEvent {thing = this, damage = damage});
		}
		else
			UpdateDamageEffects();
	}

	void UpdateDamageEffects()
	{
		var ratio = ((float)hitPoints / (float)maxHealth);

        // Light smoke
        if( ratio < 0.75f && ratio >= 0.3f )
        {
            if( !damageSmoke1.isPlaying )
                damageSmoke1.Play();

            // Example: ratio 0.3 maps to (0.75 - 0.3) / 0.45 = 1, a lifetime of 2; just below 0.75
            // it is near 0.5.
            damageSmoke1.startLifetime = Mathf.Lerp(0.5f, 2.0f, (0.75f - ratio) / 0.45f);
        }

        // Heavy smoke
        if( ratio < 0.5f && ratio > 0.1f )
        {
            if( !damageSmoke2.isPlaying )
                damageSmoke2.Play();

            // Heavy smoke covers ratios between 0.1 and 0.5; no branch here stops either system,
            // so below the band it keeps its last lifetime.
            damageSmoke2.startLifetime = Mathf.Lerp(0.5f, 2.0f, (0.5f - ratio) / 0.4f);
        }
	}

    GameObject MakeSmallExplosion( Vector3 pos )
    {
        var explosion = ObjectPool.GetObject(fallingExplosionsPrefab, pos, Quaternion.identity);
        explosion.GetComponent<Renderer>().sortingLayerName = "Foreground";
        ObjectPool.FreeObject(explosion, 3.0f);

        // Random size that callers may overwrite after this returns.
        var scale = Random.Range(0.5f, 1.0f);
        explosion.transform.localScale = new Vector3(scale, scale, 1.0f);

        return explosion;
    }

    GameObject MakeDebris( Vector3 pos )
    {
        var debris = ObjectPool.GetObject(smallDebrisPrefab, pos, Quaternion.identity);
        ObjectPool.FreeObject(debris, 2.0f);

        return debris;
    }

    IEnumerator CrashAndBurn()
    {
        // Low gravity lets the boss sink slowly while the explosions play; the loop ends when
        // OnCollision sets the dead state.
        _rigidbody2D.gravityScale = 0.2f;

        var mainCamera = Camera.main.GetComponent<MainCamera>();

        var newPos = Vector3.zero;
        while( currentState == StateFalling )
        {
            // Bounds are read each time because the boss keeps moving while it falls.
            var bounds = GetComponent<Renderer>().bounds;
            newPos.x = Random.Range(bounds.min.x, bounds.max.x);
            newPos.y = Random.Range(bounds.min.y, bounds.max.y);
            MakeSmallExplosion(newPos);
            MakeDebris(newPos);

            mainCamera.Shake(0.15f, 0.1f);

            yield return new WaitForSeconds(Random.Range(0.15f, 0.3f));
        }
    }

	IEnumerator Explode()
	{
		StartCoroutine(StartSmoking());

		// Create the fire
		var fire = Instantiate(firePrefab);
		fire.transform.SetParent(transform);
		fire.transform.localPosition = new Vector3(0, 0.4f, 0);
		fire.transform.localScale = new Vector3(2.5f, 1.0f, 0);
		var fireRenderer = fire.GetComponent<SpriteRenderer>();
		fireRenderer.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		// The fire fades in over the same 4 seconds as the shaking below.
		fireRenderer.DOFade(1.0f, 4.0f);

		var shakeDuration = 4f;
		var mainCamera = Camera.main.GetComponent<MainCamera>();
		var position = Vector3.zero;
		var startTime = Time.time;
		while( Time.time < startTime + shakeDuration )
        {
            // Find the body's bounding box. Then pick a random point within that box and make an explosion there.
            var bounds = GetComponent<Renderer>().bounds;
            // The x range spans 1.5 times the half width, so explosions can appear beyond the
            // sprite's edges.
            position.x = Random.Range(bounds.center.x - bounds.extents.x * 1.5f, bounds.center.x + bounds.extents.x * 1.5f);
            position.y = Random.Range(bounds.min.y, bounds.max.y);
            var explosion = MakeSmallExplosion(position);
            explosion.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);

			mainCamera.Shake(0.2f, 0.2f);

            // Play a small explosion sound randomly. Note that only one plays each time. This helps keep the sound from stacking up too much.
            if( Random.value < 0.25f )
            {
                var source = AudioController.instance.Play(smallExplosionSound, transform.position);
                if( source != null)
                {
                    source.minDistance = 10f;
                    source.pitch = Random.Range(0.5f, 1.0f);
                    source.volume = Random.Range(0.2f, 0.4f);
                }
            }

			yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
		}

        // Make a big explosion
		var hugeExplosion = (GameObject)Instantiate(hugeExplosionPrefab, transform.position, Quaternion.identity);
		Destroy(hugeExplosion, 3.0f);

		// Longer, stronger shake marking the main blast.
		mainCamera.Shake(0.5f, 3.0f);

        var hugeExplosionSource = AudioController.instance.Play(hugeExplosionSound, transform.position, false, 0.6f);
        if( hugeExplosionSource != null )
        {
            hugeExplosionSource.minDistance = 10f;
            hugeExplosionSource.volume = 0.6f;
        }

        yield return new WaitForSeconds(0.4f);

		// Make the other huge explosion in the middle 
		var hugeExplosion2 = (GameObject)Instantiate(hugeExplosion2Prefab, transform.position, Quaternion.identity);
        hugeExplosion2.GetComponent<Renderer>().sortingLayerName = "BuildingEffects";

		Destroy(hugeExplosion2, 3.0f);

        var hugeExplosion2Source = AudioController.instance.Play(hugeExplosion2Sound, transform.position, false, 0.5f);
        if( hugeExplosion2Source != null )
        {
            hugeExplosion2Source.minDistance = 10f;
            hugeExplosion2Source.volume = 0.8f;
        }

		// Okay, it's really dead now. Let's start winning the game
		bossExploded.Invoke();

        // Keep spitting out small explosions forever now
        while( currentState == StateDead )
        {
            var bounds = GetComponent<Renderer>().bounds;
            position.x = Random.Range(bounds.min.x, bounds.max.x);
            position.y = Random.Range(bounds.min.y, bounds.max.y);
            var explosion = MakeSmallExplosion(position);
            explosion.transform.localScale *= Random.Range(0.5f, 1.0f);

            yield return new WaitForSeconds(Random.Range(0.3f, 0.8f));
        }
	}

    IEnumerator StartSmoking()
    {
        var smokeEffect = ObjectPool.GetObject(smokeCloudPrefab, transform.position);
        smokeEffect.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);
        smokeEffect.GetComponent<Renderer>().sortingLayerName = "Foreground";

        while( currentState == StateDead )
        {
            // Moves the smoke cloud along with the boss each frame while it is dead.
            smokeEffect.transform.position = transform.position;
            yield return null;
        }
    }

	public void OnCollision( Collision2D collision )
    {
        // Registered only on the falling state, so the crashing hull deals 10000 bomb damage to
        // anything on the Target or Enemy layers that it hits.
        if (collision.gameObject.layer == LayerMask.NameToLayer("Target")
            || collision.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            IDamageable receiver = collision.gameObject.GetComponent(typeof(IDamageable)) as IDamageable;

            if (receiver != null)
            {
                Damage damage = new Damage()
                {
                    type = DamageType.Bomb,
                    owner = gameObject,
                    position = transform.position,
                    startPosition = transform.position,
                    strength = 10000,
                    dropTime = 0,
                    dropSpeed = 0
                };

                receiver.ApplyDamage(damage);
            }
        }

		// Hitting terrain or a platform ends the fall and starts the Explode coroutine; other
		// collisions let it keep falling.
		if( collision.gameObject.CompareTag("terrain") || collision.gameObject.CompareTag("platform") )
			SetState( StateDead );
	}
}
