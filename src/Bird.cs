/*
 * A flying hazard built on AerialHazard. Start mirrors birds that fly right, varies their flap
 * speed and sizes the death delay. Hovering drifts toward the cruise height until hoverTimer runs
 * out. Flying then moves along flyVector with periodic corrections toward flyAltitude, switching
 * between glide and flap. Contact with the player kills the bird and hands it to the physics
 * engine. While plummeting, collisions play a splat and a delayed squeal once each. OnDestroy
 * detaches those sounds so they are not destroyed with the bird.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bird : AerialHazard {
	
	public AudioClip splatSound;
	public AudioClip deathSound;
	
	/// <summary>
	/// Countdown for FlyingUpdate's vertical correction cycle.
	/// </summary>
	private float mTempF;
	private Vector3 mTempV;
	private Animator mAni;
	private Rigidbody2D mRigidbody;
	private int mHash;
	private bool isGliding;
	/// <summary>
	/// Minimum time before the next glide/flap switch: 0.5 s after starting a glide, 1 s after
	/// going back to flapping.
	/// </summary>
	private float mChangeAnimT;
	private float dieSeconds;
	private AudioSource audioSourceOfSqueal = null;
	private AudioSource audioSourceOfSplat = null;
	
	public Animator animator {
		get { return mAni; }
		set { mAni = value; }
	}
	
	public override void Start() 
	{
		// Birds flying to the right are flipped by negating the x scale, before base.Start places
		// the start trigger under the flipped transform.
		if (flyVector.x > 0f) {
			MirrorAnimation();
		}
		base.Start();
		mAni = GetComponent<Animator>();
		// Scales each bird's animation speed by a random 0.75 to 1.25.
		mAni.speed *= UnityEngine.Random.Range(0.75f, 1.25f);
		mRigidbody = GetComponent<Rigidbody2D>();
		multiplierFactor = 0;
		mChangeAnimT = 1f;
		mHash = Animator.StringToHash("flapState");
		// Die delay long enough for both sounds to play back to back plus 4 seconds; a 1 s splat
		// and a 0.8 s squeal give 5.8 s.
		dieSeconds = splatSound.length + deathSound.length + 4;
	}
	
	public void MirrorAnimation() 
	{
		Vector3 newScale = transform.localScale;
		newScale.x *= -1f;
		transform.localScale = newScale;
	}
	
	private void OnDestroy() {
		// Skipped during scene teardown. Otherwise, sources still parented to the bird are stopped
		// and unparented, because child objects are destroyed with their parent.
		if (GameController.sceneEnding) {
			return;
		}
		//Stop the audio source from playing if it's parent is still attached to the destroyed object. ie. (this) 
		if (audioSourceOfSplat != null && audioSourceOfSplat.gameObject.transform.parent == myTransform) {
			audioSourceOfSplat.Stop();
			audioSourceOfSplat.gameObject.transform.parent = null;
		}
		if (audioSourceOfSqueal != null && audioSourceOfSqueal.gameObject.transform.parent == myTransform) {
			audioSourceOfSqueal.Stop();
			audioSourceOfSqueal.gameObject.transform.parent = null;
		}
	}

	public override void OnCollision(Collider2D other) 
	{
		if (other.gameObject.CompareTag("Player"))
		{
			// Strength 1000 is used to make the player's hit lethal.
			DoApplyDamage(new Damage {
					type = DamageType.Animal, 
					owner = other.gameObject, 
					position = myTransform.position, 
					startPosition = myTransform.position, 
					strength = 1000, 
					dropTime = 0.0f, 
					dropSpeed = 0.0f
				}
			);
			// Turning off kinematic mode lets forces act: a push matching the player's horizontal
			// velocity, a random vertical kick and a random spin.
			mRigidbody.isKinematic = false;
			mRigidbody.AddForce(new Vector2(other.GetComponent<Rigidbody2D>().velocity.x, UnityEngine.Random.Range(-3f, 3f)), ForceMode2D.Impulse);
			mRigidbody.AddTorque(UnityEngine.Random.Range(-3f, 3f), ForceMode2D.Impulse);
		}
		
		// Every collision while plummeting reaches this point, but the null checks limit each
		// sound to the first call that gets a source back.
		if (currentState == StatePlummeting ) {
			
			if (audioSourceOfSplat == null) {
				audioSourceOfSplat = AudioController.instance.Play(splatSound, myTransform, false, 1f);
				if (audioSourceOfSplat != null) {
					audioSourceOfSplat.minDistance = 10f;
					audioSourceOfSplat.volume = 0.8f;
				}
			}
			StartCoroutine(SquealSound()); 
		}
	}
	
	private IEnumerator SquealSound() {
		
		yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.25f));
		
		if (audioSourceOfSqueal == null) {
			audioSourceOfSqueal = AudioController.instance.Play(deathSound, myTransform, false, 1f);
			if (audioSourceOfSqueal != null) {
				audioSourceOfSqueal.minDistance = 10f;
				audioSourceOfSqueal.volume = 0.5f;
			}
		}
	}
	
	public override void HoveringUpdate() 
	{
		hoverTimer -= Time.deltaTime;
		if (hoverTimer < 0.0f) {
			SetState(StateFlying);
		}
		if (hoverAtFlyAltitude) {
			// Horizontal speed grows as the timer runs down: hoverTimer 3 gives a quarter of
			// flyVector.x, and 0 gives the full value.
			mTempV.x = (flyVector.x * Time.deltaTime / (hoverTimer + 1f));
			// Sinks 1 to 3 units per second, reversed to rising when the bird is below
			// flyAltitude.
			mTempV.y = -(UnityEngine.Random.Range(1f, 3f) * Time.deltaTime);
			mTempV.z = 0f;
			if (flyAltitude > myTransform.position.y) {
				mTempV.y *= -1;
			}
			mRigidbody.MovePosition(myTransform.position + mTempV);
		}
	}
	
	public override void FlyingUpdate() 
	{
		mTempV = flyVector;
		mTempV.x *= Time.deltaTime;
		mTempV.y *= Time.deltaTime;
		mTempV.z = 0f;
		// mTempF is a countdown. When it goes below zero a new value from 0 to 5 is drawn, and
		// while it is under 2.9 it also sets the vertical speed, so a bird more than 5 units from
		// flyAltitude drifts back toward it for part of each cycle.
		if (mTempF < 0f) 
			mTempF = UnityEngine.Random.Range(0f, 5f);
		if (mTempF < 2.9f) {
			if (myTransform.position.y > flyAltitude+5f) {
				mTempV.y = -mTempF * Time.deltaTime;
				// Glides while descending from above the band and flaps while climbing from below
				// it. Within 5 units of flyAltitude the vertical speed stays flyVector.y.
				if (!isGliding && mChangeAnimT < 0) {
					mAni.SetBool(mHash, true);
					isGliding = true;
					mChangeAnimT = 0.5f;
				}
			} else if (myTransform.position.y < flyAltitude-5f) {
				mTempV.y = mTempF * Time.deltaTime;
				if (isGliding && mChangeAnimT < 0) {
					mAni.SetBool(mHash, false);
					isGliding = false;
					mChangeAnimT = 1f;
				}
			}
		}
		mTempF -= Time.deltaTime;
		mChangeAnimT -= Time.deltaTime;
		mRigidbody.MovePosition(myTransform.position + mTempV);
	}
	
	public override void FallingUpdate()
	{  
		// Die is called on each falling update until the state becomes StateDead; the Animator is
		// frozen so the body tumbles without flapping.
		if (currentState != StateDead) {
			mAni.enabled = false;
			Die(dieSeconds);
		}
	}
}
