/*
 * Moves a UI panel between its on-screen anchored position and a point one reference-resolution
 * width or height away, through Animator states or a coroutine tween. Show and Hide set isVisible
 * first because the coroutine reads it to pick direction, and the coroutine path ends in
 * AnimationComplete, which clears isInTransition and informs the delegate. Start must run before
 * Show or Hide, since it computes the off-screen position.
 */
using UnityEngine;
using System.Collections;

public class SlidablePanel : MonoBehaviour {

	public SlidablePanelDelegate panelDelegate;

	public bool useAnimation;
	public UnityEngine.EventSystems.MoveDirection moveDirection;
	public float slideDuration = 0.5f;
	public AudioSource slideSound;

	[HideInInspector]
	internal bool isInTransition;

	protected Vector2 inPosition;
	protected Vector2 outPosition;
	protected bool isVisible;

	public virtual void Start()
	{
		UnityEngine.UI.CanvasScaler canvas = FindObjectOfType(typeof(UnityEngine.UI.CanvasScaler)) as UnityEngine.UI.CanvasScaler;
		var referenceResolution = canvas.referenceResolution;
		
		isInTransition = false;
		inPosition = Vector2.zero;
		
		// set the off screen position
		switch(moveDirection)
		{
		// The panel waits on the side it moves in from: moving Left it rests one reference width
		// to the right, e.g. (1920, 0) for a 1920x1080 reference.
		case UnityEngine.EventSystems.MoveDirection.Left:
			outPosition = new Vector2(referenceResolution.x, 0);
			break;
		case UnityEngine.EventSystems.MoveDirection.Right:
			outPosition = new Vector2(-referenceResolution.x, 0);
			break;
		case UnityEngine.EventSystems.MoveDirection.Up:
			outPosition = new Vector2(0, -referenceResolution.y);
			break;
		case UnityEngine.EventSystems.MoveDirection.Down:
			outPosition = new Vector2(0, referenceResolution.y);
			break;
		}
	}

	public virtual void Show(bool animated = true)
	{
		isVisible = true;
		isInTransition = true;
		
		if(useAnimation)
		{
			// Normalized time 1 jumps to the end of the state when not animated; this method does
			// not call AnimationComplete on this path.
			this.GetComponent<Animator>().Play("SlideIn", -1, animated ? 0 : 1);
		}
		else
		{
			StartCoroutine(Slide(animated));
		}

		if(animated && slideSound != null)
		{
			slideSound.Play();
		}
	}
	
	public virtual void Hide(bool animated = true)
	{
		isVisible = false;
		isInTransition = true;
		
		if(useAnimation)
		{
			this.GetComponent<Animator>().Play("SlideOut", -1, animated ? 0 : 1);
		}
		else
		{
			StartCoroutine(Slide(animated));
		}
	}

	IEnumerator Slide(bool animated = true)
	{
		if(moveDirection == UnityEngine.EventSystems.MoveDirection.None)
		{	
			this.AnimationComplete();
			yield break;
		}

		RectTransform trans = (RectTransform)this.transform;
	
		Vector2 start = isVisible ? outPosition : inPosition;
		Vector2 end = isVisible ? inPosition : outPosition;
		
		var diff = end - start;
		
		float t = 0;

		if(animated)
		{
			while(t < slideDuration)
			{
			    // Quartic ease-out: pos = start - diff*(td^4 - 1) with td running from -1 to 0.
			    // Example: duration 0.5 at t 0.25 gives td -0.5, td^4 0.0625, so the panel is
			    // 93.75% of the way.
			    float td = (t / slideDuration) - 1;
			    Vector2 pos = -diff * ((td) * (td) * (td) * (td) - 1) + start;
				trans.anchoredPosition = pos;
				
				// Unscaled time keeps the slide moving while Time.timeScale is zero.
				t += Time.unscaledDeltaTime;
				
				yield return null;
			}
		}
		
		// Snaps to the end so the last frame never stops short, and is the only placement when not
		// animated.
		trans.anchoredPosition = end;
		this.AnimationComplete();
	}

	public virtual void AnimationComplete(){
		isInTransition = false;

		if(panelDelegate != null){
			panelDelegate.PanelAnimationComplete(this, isVisible);
		}
	}
}
