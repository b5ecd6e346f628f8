/*
 * Runs a slow-motion drawing phase in which the player traces a path with one touch, then fires a
 * guided missile along that path. ActivatePowerup records the first new touch through
 * CheckFirstTouch and appends a world-space waypoint whenever that touch moves far enough in a
 * frame. Lifting the finger zeroes remainingTime, which lets the base countdown expire the
 * powerup. DeactivatePowerup then adds a lead-in from the screen's left edge, launches the
 * missile, and returns time to normal speed.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Touch = InControl.Touch;

public class GuidedMissilePowerup : Powerup
{
	public GameObject pathRendererPrefab;
	public GameObject missilePrefab;

	public AudioClip tickSound;
	public AudioClip whooshSound;
	public AudioClip activationSound;

	public float touchMoveThreshold = 10.0f;

	private Camera mainCamera;
	private LineRenderer pathRenderer;
	private List <Vector2> waypoints;
	private BombType previousBombType;
	private AudioSource tick;

	public override void Awake()
	{
		base.Awake ();
		unscaledDuration = true;
		mainCamera = Camera.main;
		waypoints = new List <Vector2>();
	}

	/// <summary>
	/// Takes the first touch in the Began phase, stores its world position as the first waypoint
	/// and spawns the path line with that single vertex. Returns null if no touch began this frame,
	/// so the caller tries again next frame.
	/// </summary>
	Touch CheckFirstTouch()
	{	
		Touch t = null;
		for (int i = 0; i < TouchManager.TouchCount; i++)
		{
			Touch touch = TouchManager.GetTouch(i);
			if (touch.phase == TouchPhase.Began)
			{
				Vector2 start = mainCamera.ScreenToWorldPoint(touch.position);
				t = touch;
				waypoints.Add(start);

				pathRenderer = Instantiate(pathRendererPrefab).GetComponent <LineRenderer> ();
				pathRenderer.sortingLayerName = "Foreground";
				pathRenderer.SetVertexCount(1);
				pathRenderer.SetPosition(0, start);
				break;
			}
		}
		return t;
	}

	public override IEnumerator ActivatePowerup()
	{
		// The current bomb is saved so DeactivatePowerup can restore it after bombing has been
		// switched off for the drawing phase.
		previousBombType = zeppelin.ActiveBombType;
		zeppelin.SelectBomb(BombType.None);
		UICanvas.Instance.EnableControls(false);

		AudioController.instance.Play(whooshSound, null, false, -0.25f);

		// SetUpdate(true) runs the tween on unscaled time, so lowering Time.timeScale to 0.05 does
		// not slow the tween itself.
		var whoosh = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0.05f, 1)
			.SetUpdate(true);
		
		yield return whoosh.WaitForCompletion();
		
		tick = AudioController.instance.Play (tickSound, null, true);
		tick.volume = 0.75f;

		Touch containerTouch = null;
		
		while (currentState == StateActive)
		{
			// Frames where the game is paused or the pointer is over UI are ignored, so taps on
			// buttons do not start or extend the path.
			if (GameController.instance.isPaused || EventSystem.current.IsPointerOverGameObject())
			{
				yield return null;
				continue;
			}

			if (containerTouch == null)
			{
				containerTouch = CheckFirstTouch();
				yield return null;
				continue;
			}

			// touchMoveThreshold is compared with the touch's per-frame screen movement. Slow
			// drags therefore add no points, which keeps the waypoint list sparse.
			if (containerTouch.phase == TouchPhase.Moved && containerTouch.deltaPosition.magnitude > touchMoveThreshold)
			{
				var pos = mainCamera.ScreenToWorldPoint(containerTouch.position);
				pos.z = 0;
				waypoints.Add(pos);
				pathRenderer.SetVertexCount(waypoints.Count);
				pathRenderer.SetPosition(waypoints.Count - 1, pos);
			}
			else if (containerTouch.phase == TouchPhase.Ended)
			{
				// Zeroing the time ends the base class's wait loop in StartPowerup, which then
				// switches to the expired state and calls DeactivatePowerup.
				remainingTime = 0;
			}
			
			yield return null;
		}
	}

	public override IEnumerator DeactivatePowerup()
	{
		AudioController.instance.StopLoop(tick);

		var croak = AudioController.instance.Play(activationSound, transform.position);
		if (croak != null)
		{
			croak.minDistance = 10;
			croak.volume = 0.5f;
		}		

		zeppelin.SelectBomb(previousBombType);

		// With no waypoints the player never touched, so no path line exists and no missile is
		// fired.
		if (waypoints.Count > 0)
		{
			Destroy(pathRenderer.gameObject);

			// The missile starts at the screen's bottom-left x and 5 units above the first
			// waypoint. Three points at 25%, 50% and 75% of the way to that waypoint are inserted
			// before it, and they are inserted in reverse so the list reads start, 25%, 50%, 75%,
			// then the drawn path. Example: left edge x = -8 and first waypoint (2, 1) give a
			// start of (-8, 6), a difference of (10, -5), and inserted points (-5.5, 4.75), (-3,
			// 3.5) and (-0.5, 2.25).
			var startPos = (Vector2)mainCamera.ScreenToWorldPoint(new Vector3(0, 0, 0));
			startPos.y = waypoints[0].y + 5.0f;
			var firstPos = waypoints[0];
			Vector2 diff = firstPos - startPos;
			
			waypoints.Insert(0, startPos + diff * 0.75f);
			waypoints.Insert(0, startPos + diff * 0.5f);
			waypoints.Insert(0, startPos + diff * 0.25f);
			waypoints.Insert(0, startPos);

			GameObject missileObj = (GameObject) Instantiate(missilePrefab, waypoints[0], Quaternion.identity);

			GuidedMissile missile = missileObj.GetComponent <GuidedMissile>();
			missile.Launch(zeppelin.gameObject, waypoints);
		}

		var whoosh = AudioController.instance.Play(whooshSound, null, false, 0.5f);
		whoosh.time = 0.1f;
		whoosh.volume = 0.6f;

		var tween = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1, 1)
			.SetUpdate(true);

		yield return tween.WaitForCompletion();

		// Controls come back only after time has fully returned to normal speed.
		UICanvas.Instance.EnableControls(true);
	}
}
