/*
 * A ground creature driven by the base class's state machine: Awake registers four states (idle,
 * running, attacking, tickled), and Start enters idle. Idle runs a coroutine that alternates the
 * Animator between playing and frozen and records each segment's length in mWaitTime. ChangeState
 * waits that long before switching, and mStateChanging blocks other non-forced requests in the
 * meantime. Attacking roars and moves on to running after a fixed delay. Running moves the bear
 * right and ends 4 seconds later in the dead state. Enough damage kills it early, with an event, a
 * roar, a score popup and destruction.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Bear : GroundCrawler {
	
	public AudioClip[] roarSound;
	
	/// <summary>
	/// State ids returned by AddState, so they are only valid after Awake has run.
	/// </summary>
	private int mStateIdle;
	private int mStateRunning;
	private int mStateAttacking;
	private int mStateTickled;
	
	private bool mIdleLoopRunning;
	/// <summary>
	/// True while a DoStateChange coroutine is waiting; ChangeState then refuses non-forced
	/// requests.
	/// </summary>
	private bool mStateChanging;
	/// <summary>
	/// Length of the idle segment in progress: 3.7475 while animating, 0 to 2 while frozen, 0 once
	/// the idle loop has ended.
	/// </summary>
	private float mWaitTime;
	
	private Animator mAnim;
	private static readonly int mIdleAnimation = Animator.StringToHash("Base Layer.BB_Idle_baked");
	private static readonly int mRunningAnimation = Animator.StringToHash("Base Layer.BB_Running2_baked");
	private static readonly int mAttackingAnimation = Animator.StringToHash("Base Layer.BB_Attacking_baked");
	private static readonly int mTickledAnimation = Animator.StringToHash("Base Layer.BB_Tickled1_baked");
	
	public int StateIdle {
		get { return mStateIdle; }
	}
	
	public int StateRunning {
		get { return mStateRunning; }
	}
	
	public int StateAttacking {
		get { return mStateAttacking; }
	}
	
	public int StateTickled {
		get { return mStateTickled; }
	}
	
	//Since it's no longer a guarantee that the bear is always going to despawn, we need to 
	//keep track that the bear got loose, meaning he has attacked the player for sure. 
	public bool BearGotLoose { get; set; }
	
	public override void Awake() {
		base.Awake();
		
		//Animations
		mAnim = GetComponent<Animator>();
		mStateIdle = AddState( new State{
			onStateChange = OnIdleStateChange,
			applyDamage = DoApplyDamage
		});
		
		mStateRunning = AddState( new State{
			onStateChange = OnRunningStateChange,
			update = MovingUpdate,
			applyDamage = DoApplyDamage
		});
		
		mStateAttacking = AddState( new State{
			onStateChange = OnAttackingStateChange,
			applyDamage = DoApplyDamage
		});
		
		mStateTickled = AddState( new State{
			onStateChange = OnTickledStateChange,
			applyDamage = DoApplyDamage
		});
	}

	public override void Start () 
	{
		base.Start();
		SetState(mStateIdle);
	}
	
	/// <summary>
	/// Returns the delay before the switch, 0 if the bear is already in that state, or null if
	/// another change is pending. For example, forcedChangeTime 0.01 switches at once (below the
	/// 0.02 cutoff) but still returns 0.01.
	/// </summary>
	public float? ChangeState(int nextState, bool forceChange = false, float forcedChangeTime = 0f) 
	{
		if (forceChange) {
			if (forcedChangeTime < 0.02f) {
				SetState(nextState);
			} else {
				StartCoroutine(DoStateChange(nextState, forcedChangeTime));
			}
			return forcedChangeTime;
		}
		// This check and the pending check below apply only to non-forced changes; a forced change
		// can stack a second coroutine on one already waiting.
		if (nextState == currentState) {
			return 0;	
		}
		if (mStateChanging) {
			return null;
		}
		// The delay is the full length of the current idle segment, not the time left in it.
		StartCoroutine(DoStateChange(nextState, mWaitTime));
		return mWaitTime;
	}
	
	private IEnumerator DoStateChange(int nextState, float t) 
	{
		// Clearing the flag makes DoIdleAnimation leave its loop at its next check instead of
		// starting another cycle.
		mIdleLoopRunning = false;
		mStateChanging = true;
		yield return new WaitForSeconds(t);
		SetState(nextState);
		mStateChanging = false;
	}
	
	public IEnumerator DoIdleAnimation() 
	{
		// Freezing the Animator between full plays makes the idle animation pause for a random 0
		// to 2 seconds after each 3.7475-second play.
		while (mIdleLoopRunning) {
			mAnim.enabled = true;
			mWaitTime = 3.7475f;
			yield return new WaitForSeconds(mWaitTime);
			// Checked mid-cycle so a change requested during the play does not freeze the bear.
			if (!mIdleLoopRunning) {
				break;
			}
			mAnim.enabled = false;
			mWaitTime = UnityEngine.Random.Range(0f, 2f);
			yield return new WaitForSeconds(mWaitTime);
		}
		// Leaves the Animator enabled and mWaitTime at zero, so later ChangeState calls switch
		// without waiting.
		mAnim.enabled = true;
		mWaitTime = 0f;
	}
	
	public void OnIdleStateChange() 
	{
		PlaceOnGround(false);
		mAnim.CrossFade(mIdleAnimation, 0.2f);
		// The flag check keeps a second idle loop from starting while one is still flagged as
		// running.
		if (!mIdleLoopRunning) {
			mIdleLoopRunning = true;
			StartCoroutine(DoIdleAnimation());
		}
	}
	
	public void OnRunningStateChange() 
	{
		mIdleLoopRunning = false;
		mAnim.CrossFade(mRunningAnimation, 0.1f);
		// Entering running also starts the 4-second countdown to death and destruction.
		StartCoroutine(Vanish());
	}
	
	public void OnAttackingStateChange() 
	{
		mIdleLoopRunning = false;
		mAnim.CrossFade(mAttackingAnimation, 0.1f);
		
		if (roarSound.Length > 0) {
			var source = AudioController.instance.Play(roarSound[UnityEngine.Random.Range(0, roarSound.Length)], this.transform.position, false, 1f);
			if (source != null) {
				source.minDistance = 10f;
				source.volume = 0.6f;
			}
		}
		
		// Because this goes through DoStateChange, mStateChanging stays true for the 1.91 seconds,
		// so non-forced ChangeState calls return null during the attack.
		StartCoroutine(DoStateChange(mStateRunning, 1.91f));
	}
	
	public void OnTickledStateChange() 
	{
		mIdleLoopRunning = false;
		mAnim.CrossFade(mTickledAnimation, 0.1f);
	}
	
	/// <summary>
	/// If DoApplyDamage destroys the bear first, this coroutine ends with the object.
	/// </summary>
	public IEnumerator Vanish() 
	{
		yield return new WaitForSeconds(4f);
		SetState(StateDead);
		Destroy(gameObject, 1f);
	}
	
	public override void DoApplyDamage(Damage damage) 
	{
		// The damage callback fires on every hit, including the killing one, before the hit-point
		// check.
		hitPoints -= damage.strength;
		if (OnDamageReceived != null) {
			OnDamageReceived(damage);
		}
		if (hitPoints > 0) {
			return;
		}
		
		// Stops the running state coroutine so it cannot set another state after death.
		if (currentStateCoroutine != null) {
			StopCoroutine(currentStateCoroutine);
		}
		SetState(StateDead);
		Events.instance.Raise(new ThingDeadEvent { thing = this, damage = damage });
		
		if (roarSound.Length > 0) {
			var source = AudioController.instance.Play(roarSound[UnityEngine.Random.Range(0, roarSound.Length)], this.transform.position, false, 1f);
			if (source != null) {
				source.minDistance = 10f;
				source.volume = 0.4f;
			}
		}

		int score = GameController.instance.CalculateScore(damage, basePointValue, 1);
		BoxCollider2D box = GetComponent<BoxCollider2D>();
		// Places the popup at the top-center of the collider's bounds, at z 0.5.
		Vector3 scorePos = new Vector3(box.bounds.center.x, box.bounds.center.y + box.bounds.extents.y, 0.5f);
		ScorePopup popup = ObjectPool.GetObject(scoreTextPrefab, scorePos).GetComponent<ScorePopup>();
		popup.ShowPopup(score, ScorePopupType.Score, damage);
		Destroy(gameObject);
	}
	
	public void MovingUpdate() 
	{
		// Advances speed units per second along +x, then snaps back onto the ground.
		currentPosition += Vector3.right * speed * Time.deltaTime;
		PlaceOnGround(false);
	}
}
