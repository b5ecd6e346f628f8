/*
 * Lets the player tap up to maxTargets points during slow motion, then drops one bomb aimed at
 * each point. Start builds one indicator per possible target and hides them all once the game
 * enters Playing. ActivatePowerup collects tap positions and shows an indicator at each.
 * DeactivatePowerup restores time and fires the bombs in tap order, 0.1 s apart.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Touch = InControl.Touch;

public class MojoShroomPowerup : Powerup
{
	const float timeOnTarget = 1.0f;

	public GameObject targetIndicatorPrefab;
	public AudioClip targetSelectSound;
	public AudioClip tickSound;
	public AudioClip whooshSound;
	public int maxTargets = 10;

	private BombType previousBombType;
	private List <Vector2> targetPositions;
	private List <GameObject> targetIndicators;
	private AudioSource tick;

	public override void Start()
	{
		base.Start ();

		// Set before any activation, so Activate and UpdateDuration measure this powerup in
		// unscaled time and the slow motion does not stretch its duration.
		unscaledDuration = true;
		targetIndicators = new List <GameObject>(maxTargets);
		for (int i = 0; i < maxTargets; i++)
		{
			GameObject indicator = Instantiate(targetIndicatorPrefab);
			targetIndicators.Add(indicator);
		}

		Events.instance.AddListener <GameStateChangedEvent> (OnStateChange);
	}

	/// <summary>
	/// Runs only until the first switch to Playing; after hiding the indicators the handler removes
	/// itself.
	/// </summary>
	public void OnStateChange(GameStateChangedEvent e)
	{
		if (e.state == GameState.Playing)
		{
			for (int i = 0; i < maxTargets; i++)
				targetIndicators[i].SetActive(false);
			
			Events.instance.RemoveListener <GameStateChangedEvent> (OnStateChange);
		}
	}

	public override IEnumerator ActivatePowerup()
	{
		previousBombType = zeppelin.ActiveBombType;
		zeppelin.SelectBomb(BombType.None);
		UICanvas.Instance.EnableControls(false);

		AudioController.instance.Play(whooshSound, null, false, -0.25f);

		var whoosh = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0.05f, 1)
			.SetUpdate(true);
		
		yield return whoosh.WaitForCompletion();

		tick = AudioController.instance.Play(tickSound, null, true);
		tick.volume = 0;
		// The loop's volume fades from 0 to 0.75 over one second.
		tick.DOFade(0.75f, 1);

		targetPositions = new List <Vector2> (maxTargets);

		while (currentState == StateActive)
		{
			// Once every target is placed, input is ignored, but the powerup stays active until
			// its time runs out.
			if (GameController.instance.isPaused || targetPositions.Count >= maxTargets || EventSystem.current.IsPointerOverGameObject())
			{
				yield return null;
				continue;
			}

			for (int i = 0; i < TouchManager.TouchCount; i++)
			{
				Touch touch = TouchManager.GetTouch(i);
				if (touch.phase == TouchPhase.Began && targetPositions.Count < maxTargets)
				{
					Vector3 target = Camera.main.ScreenToWorldPoint(touch.position);
					target.z = 0;
					targetPositions.Add(target);
					// Indicators are used in tap order, so target i always uses indicator i.
					targetIndicators[targetPositions.Count - 1].SetActive(true);
					targetIndicators[targetPositions.Count - 1].transform.position = target;
					
					if (targetSelectSound != null)
					{
						var select = AudioController.instance.Play(targetSelectSound, null);
						select.volume = 0.25f;
					}
				}
			}
			
			yield return null;
		}
	}

	public override IEnumerator DeactivatePowerup()
	{
		AudioController.instance.StopLoop(tick);
		zeppelin.SelectBomb(BombType.Normal);
		UICanvas.Instance.EnableControls(true);

		var tween = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1, 1)
			.SetUpdate(true);

		var whoosh = AudioController.instance.Play(whooshSound, null, false, 0.5f);
		whoosh.time = 0.1f;
		whoosh.volume = 0.6f;

		yield return tween.WaitForCompletion();

		// The minimum bomb interval is set to 0 during the volley so each launch is not blocked by
		// the previous one, and it is restored afterwards.
		float previousBombDelay = zeppelin.minTimeBetweenBombs;
		zeppelin.minTimeBetweenBombs = 0;

		for (int i = 0; i < targetPositions.Count; i++)
		{
			targetIndicators[i].SetActive(false);
			Vector2 target = targetPositions[i];
			Vector2 pos = (Vector2)zeppelin.transform.position + zeppelin.bombLaunchOffset;
			// X = V0 * time + 0.5 * accel * time * time
			// v0 = (x - 0.5 * accel * time * time) / time
			Vector2 v0 = (target - pos - Physics2D.gravity * 1.5f * timeOnTarget * timeOnTarget * 0.5f) / timeOnTarget;
			zeppelin.LaunchBomb(0, v0);

			// The timeScale tween has finished by now, so this 0.1 s gap is in normal time.
			yield return new WaitForSeconds(0.1f);
		}

		zeppelin.minTimeBetweenBombs = previousBombDelay;
		zeppelin.SelectBomb(previousBombType);
	}
}
