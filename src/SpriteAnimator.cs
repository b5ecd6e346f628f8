using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Animates sprites from an array of textures similar to animated gif technology.
[RequireComponent (typeof(SpriteRenderer))]
public class SpriteAnimator : MonoBehaviour {
	// Does the animation play when being created?
	[Tooltip ("Start animating immediately.")]
	public bool startImmediately = true;
	// Length of one pass through all frames (sec).
	[Tooltip ("Length of the animation in seconds.")]
	public float animationLength = 0.5f;
	// All our sprite frames.
	[Space (4)]
	[Tooltip ("Pro tip: Select the sprites you want to animate and then drag them here (onto the word \"Sprites\").")]
	public List<Sprite> sprites;
	// The number of sprite frames.
	[Space (4)]
	private int mSpriteArraySize;

	// Does the animation run continuously.
	public bool loop;

	public int TotalFrames {
		get {
			return mSpriteArraySize;
		}
	}

	public SpriteRenderer Renderer {
		get {
			return mSR;
		}
	}
	// The current frame of the animation.

	public int CurrentFrame {
		get {
			return mCurrentFrame;
		}
		set {
			mCurrentFrame = value;
			// Counted here too, so a frame set before the animation routine has run finds the sprites.
			mSpriteArraySize = sprites.Count;

			// Out-of-range values are clamped to the last or first frame instead of throwing; an
			// empty sprite list still fails since the index becomes -1.
			if (mCurrentFrame >= mSpriteArraySize) {	// If the animator sets the current frame above its maximum, set it to the maximum.
				mCurrentFrame = mSpriteArraySize - 1;
			} else if (mCurrentFrame < 0) {	  // If the animator sets the current frame to be negative, set it to zero.
				mCurrentFrame = 0;
			}

			// Set the current sprite in the renderer.
			mSR.sprite = sprites [mCurrentFrame];
		}
	}



	// Cached components.
	private SpriteRenderer mSR;
	// Index of the current frame, starting with zero.
	private int mCurrentFrame;
	// Is the coroutine running?
	private bool mCoroutineRunning;
	// The running animation coroutine.
	private Coroutine mRoutine;

	void Awake () {
		// Cache the SpriteRenderer Component.
		mSR = GetComponent<SpriteRenderer> ();
	}

	void Start () {
		// If the "Start Immediately" property is true start the coroutine.
		if (startImmediately) {	
			mRoutine = StartCoroutine (AnimationRoutine ());
		}
	}

	// This is the standard coroutine (see Unity docs).
	private IEnumerator AnimationRoutine () {
		// Calculate the sprite array size.
		mSpriteArraySize = sprites.Count;

		// Set the coroutine running property to true.
		mCoroutineRunning = true;

		float frame = 0;
		float t = 0;

		// Begin the animation loop.
		do {
			// Calculate at what frame our animation is.
			frame = (mSpriteArraySize * t) / animationLength;
			// Set the current frame.
			CurrentFrame = (int)frame;

			yield return null; // Wait until next frame.

			// Increment the timer.
			t += Time.deltaTime;
			// If the timer is above the animation length.
			if (t > animationLength) {
				// Reset the timer.
				t = 0;
				// Stop coroutine if the animation is not looping.
				mCoroutineRunning = loop;
			}

		} while (mCoroutineRunning);// End the animation loop.

	}

	// Start the coroutine manually (i.e. from a script).
	public void StartAnimation () {
		// Cancel the coroutine if we are already running the animation.
		if (mCoroutineRunning && mRoutine != null) {
			StopCoroutine (mRoutine);
		}

		// Start it again.
		mRoutine = StartCoroutine (AnimationRoutine ());
	}

	// Stop the coroutine manually (i.e. from a script).
	public void StopAnimation () {
		// Make sure loop is false.
		loop = false;
		// Cancel the coroutine.
		if (mRoutine != null) {
			StopCoroutine (mRoutine);
			mRoutine = null;
		}
		mCoroutineRunning = false;
	}

	private void OnDestroy()
	{
		loop = false;
		StopAllCoroutines();
	}
}
