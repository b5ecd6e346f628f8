using UnityEngine;
using System.Collections;

/// <summary>
/// Freezes an Animator when this object's target dies, optionally hiding or destroying the animated
/// objects; it may use another StopAnimator's Animator through linkedObject.
/// </summary>
public class StopAnimator : MonoBehaviour
{
	public bool deactivateAnimatedObjects = true;
	public GameObject linkedObject;
	public bool destroyAnimator;
	public GameObject[] animatedObjects;
	[HideInInspector]
	public bool isStopped;

	private Animator mAni;
	private StopAnimator mStopper;

	public Animator animator {
		get {
			return mAni;
		}
	}

	private void Start() 
	{
		Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);

		if (linkedObject != null) {
			StartCoroutine(WaitForLinked());
			return;
		}

		Animator ani = GetComponent<Animator>();
		if (ani != null) {
			mAni = ani;
		} else {
			Transform p = transform.parent;
			// Without its own Animator it falls back to the parent's, and a root object with
			// neither is an error.
			if (p == null) throw new UnityException("StopAnimator: Parent not found!");
			mAni = p.gameObject.GetComponent<Animator>();
		}

		if (mAni == null) throw new UnityException("StopAnimator: Animator not found!");
	}

	private void OnTargetDead (TargetDeadEvent e) 
	{
		// Only the death of this exact object stops it; the listener is removed so it fires once.
		if (ReferenceEquals(e.target.gameObject, this.gameObject)) {
			Stop();
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
		}
	}

	private IEnumerator WaitForLinked() {
		// My animator is not "stopped" until another animator is Stopped.
		// linkedObject is the other animator.
		mStopper = linkedObject.GetComponent<StopAnimator>();

		// The linked StopAnimator may not have been initialized yet.
		yield return null;

		if (mStopper == null) throw new UnityException("Linked object does not have StopAnimator component.");

		// We have explicit reference to the animator of the others.
		mAni = mStopper.animator;
		if (mAni == null) throw new UnityException("Linked object does not have an Animator.");
	}

	public void Stop() 
	{
		// Already Stopped?
		if (isStopped || mAni == null) return;

		int j;
		int objectCount = animatedObjects.Length;

		// First off, disable the animator to prevent incorrect transforms while we are stopping.
		mAni.enabled = false;

		// Are we using a linked object?
		if (mStopper != null) {
			// Marks the linked stopper as stopped too, so it will not act on the shared Animator
			// again.
			mStopper.isStopped = true;
		}

		// Do we want to disable the objects instead?
		if (deactivateAnimatedObjects) {
			for (j = 0; j < objectCount; j++) {
				if (animatedObjects[j] != null) {
					animatedObjects[j].SetActive(false);
				}
			}
		}

		// Terrible animators that call animation events in OnDestroy cause infinity loops with not destroying them.
		if (destroyAnimator) {
			GameObject.Destroy(mAni);
			mAni = null;

			for (j = 0; j < objectCount; j++) {
				if (animatedObjects[j] != null) {
					GameObject.Destroy(animatedObjects[j]);
					animatedObjects[j] = null;
				}
			}
		}

		// We are done here.
		isStopped = true;
	}

	private void OnDestroy() 
	{
		// Redundancy, some Animators will not let you stop them peacefully this way.
		Stop();
		// Gone before its target died, so the listener is dropped here.
		if (Events.instance != null)
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
	}
}
