/*
 * Implements a GroundCrawler that, once StartWorking is called, loops at random between idling and
 * tickling its Bear, then runs away. Each round of DoRandomStateChange asks the bear to change
 * state and waits for the returned time. It then enters its own matching state and holds it. The
 * loop ends when the bear dies, which OnThingDead catches, or when the bear got loose. The tickler
 * then sets the bear attacking and enters the running state, which moves it along the ground until
 * RunAway destroys it.
 */
using UnityEngine;
using System.Collections;

public class Tickler : GroundCrawler {

	[HideInInspector]
	public Bear targetBear;
	[HideInInspector]
	public Transform stickmanTransform;
	
	private int mStateIdle;
	private int mStateRunning;
	private int mStateTickling;
	private static readonly int mRunningAnimation = Animator.StringToHash("Base Layer.SM_Running_baked");
	private static readonly int mRunningLoopAnimation = Animator.StringToHash("Base Layer.SM_RunCycle_baked");
	private static readonly int mIdleAnimation = Animator.StringToHash("Base Layer.SM_Idle_baked");
	private static readonly int mTickleAnimation = Animator.StringToHash("Base Layer.SM_Tickling_baked");
	private Transform myTransform;
	private Animator mAnim;
	private IEnumerator stateChangeCoroutine;
	/// <summary>
	/// Loop flag, cleared by OnThingDead or when the bear got loose.
	/// </summary>
	private bool mDoYourOneJob = true;

	public override void Awake(){
		base.Awake();
		myTransform = transform;

		// Requires a child named Stickman; without one the next line throws.
		stickmanTransform = myTransform.Find("Stickman");

		GameObject stickman = stickmanTransform.gameObject;
		mAnim = stickman.GetComponent<Animator>();
		mStateIdle = AddState(new State { onStateChange = OnIdleStateChange});
		mStateRunning = AddState(new State { onStateChange = OnRunningStateChange, update = MovingUpdate});
		mStateTickling = AddState(new State { onStateChange = OnTicklingStateChange});
		
		// The listener is removed again in OnDestroy.
		Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
	}
	
	/// <summary>
	/// Does not call base Start; the tickler goes straight to idle. terrainMask is set before
	/// PlaceOnGround uses it.
	/// </summary>
	public override void Start(){
		currentPosition = transform.position;

		SetState(mStateIdle);
		terrainMask = LayerMask.GetMask(groundLayers);
		PlaceOnGround(true);
	}

	public void StartWorking(){
		PlaceOnGround(true);

		if (targetBear != null){
			targetBear.SetState(targetBear.StateIdle);
			stateChangeCoroutine = DoRandomStateChange();
			StartCoroutine(stateChangeCoroutine);
		} else {
			Debug.LogWarning("Mr. Tickler does not have a bear to tickle. Mr. Tickler is now just a lone sad man.");
		}
	}

	System.Collections.IEnumerator DoRandomStateChange(){
		// ChangeState may return null; a null counts as 0 when waiting.
		float? csTime = 0;
		
		int mynewstate = mStateIdle;
		float statetime = 2f;;
		while (mDoYourOneJob && targetBear!=null){
			// The integer Range excludes 4, so idle comes up 1 time in 4 and tickling 3 in 4.
			switch(Random.Range(0,4)) {
				case 0:
				default:
					csTime = targetBear.ChangeState(targetBear.StateIdle, false);
					mynewstate = mStateIdle;
					statetime = 3.7475f;
				break;

				case 1:
				case 2:
				case 3:
					// The tickle wait is cut by 0.5 and floored at 0. A return of 1.2 waits 0.7, a
					// return of 0.3 waits 0, and null uses 0.52, so it waits 0.02.
					csTime = targetBear.ChangeState(targetBear.StateTickled, false); 
					mynewstate = mStateTickling;
					// 0.52f = estimated 100 hit point tickle time
					csTime = (csTime ?? 0.52f)>0.5f ? (csTime ?? 0.52f)-0.5f : 0;
					statetime = 1.885f;
				break;
			}
			yield return new WaitForSeconds(csTime ?? 0f);
			SetState(mynewstate);
			yield return new WaitForSeconds(statetime);

			// Checked once per round, after the hold time.
			if (targetBear==null || targetBear.BearGotLoose)
				mDoYourOneJob = false;
		}

		if (targetBear!=null){
			targetBear.ChangeState(targetBear.StateAttacking, true, 0.7f);
		}

		// Without an Animator the coroutine ends here and never enters the running state.
		if (mAnim==null)
			yield break;
		mAnim.CrossFade(mRunningAnimation, 0.1f);
		// Lets the running cross-fade play before entering the running state. That state plays the
		// run loop, sets the bear running and starts RunAway.
		yield return new WaitForSeconds(0.515f);
		
		SetState(mStateRunning);
	}

	void OnThingDead(ThingDeadEvent e){
		if (e.thing==targetBear){
			mDoYourOneJob = false;
			targetBear = null;
		}
	}

	/// <summary>
	/// Events.instance may already be gone during teardown, hence the check.
	/// </summary>
	void OnDestroy(){
		if (stateChangeCoroutine!=null)
			StopCoroutine(stateChangeCoroutine);
		if (Events.instance!=null)
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
	}

	void OnIdleStateChange(){
		if (mAnim==null)
			return;
		mAnim.CrossFade(mIdleAnimation, 0.2f);
	}

	/// <summary>
	/// Returns before starting RunAway when there is no Animator.
	/// </summary>
	void OnRunningStateChange(){
		if (mAnim==null)
			return;
		mAnim.CrossFade(mRunningLoopAnimation, 0.1f);

		if (targetBear!=null){
			targetBear.ChangeState(targetBear.StateRunning, true);
		}
		StartCoroutine(RunAway());
	}

	void OnTicklingStateChange(){
		if (mAnim==null)
			return;
		mAnim.CrossFade(mTickleAnimation, 0.2f);
	}

	/// <summary>
	/// After 1.65 seconds, speed is multiplied by 1+deltaTime every frame for 1.5 seconds, about
	/// 4.5 times in all. A speed of 2 ends near 9, and then the object dies and is destroyed 0.1
	/// seconds later.
	/// </summary>
	public IEnumerator RunAway(){
		float t = 1.5f;
		yield return new WaitForSeconds(1.65f);
		mAnim.Play(mRunningLoopAnimation);
		while (t>0){
			t-=Time.deltaTime;
			speed *= 1+Time.deltaTime;
			yield return null;
		}
		SetState (StateDead);
		Destroy(gameObject, 0.1f);
	}

	public void MovingUpdate(){
		// Only currentPosition is moved here; PlaceOnGround then places the object from it.
		currentPosition += (Vector3.right * speed * Time.deltaTime);
		PlaceOnGround();
	}
}
