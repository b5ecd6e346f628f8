/*
 * Moves the object by root motion that the animator exposes as three float parameters, translating
 * by the change since the previous frame and mirroring x when flipX is set.
 */
using UnityEngine;

public class ApplyRootMotion : MonoBehaviour {

	public bool flipX;
	private Transform trans;
	private Animator animator;
	private Vector3 previousRoot;
	private float previousTime;

	public void Awake ()
	{
		trans = transform;
		animator = GetComponent<Animator>();
	}

	public void OnAnimatorMove ()
	{
		Vector3 root = new Vector3(animator.GetFloat("rootMotionX"), animator.GetFloat("rootMotionY"), animator.GetFloat("rootMotionZ"));
        if (flipX)
        {
            root.x = -root.x;
        }
		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
		float time = info.normalizedTime - Mathf.Floor(info.normalizedTime);

		// A drop in fractional time marks a loop wrap: with previousTime 0.9 and root (1,0,0),
		// previousRoot becomes (-0.1,0,0) and the delta is 1.1.
		if(time < previousTime)
		{
			previousRoot = -root * (1-previousTime);
		}

		Vector3 delta =  root - this.previousRoot;
		this.trans.Translate( delta );
		previousRoot = root;
		previousTime = time;
	}
}
