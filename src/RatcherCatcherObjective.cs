/*
 * Chase objective in which the player must stay near the ratcher. One coroutine shows a hint
 * banner and arrow once play starts. Another coroutine drains a timer while the ratcher is past
 * the right edge of the view and fails the level when the timer runs out. Reaching the goal
 * trigger completes the objective and stops that check.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RatcherCatcherObjective : LevelObjective
{
	public Transform ratcher;
	public RectTransform chaseText;
	public RectTransform chaseArrow;
	public TargetDialogueTrigger dialogueOnFail;

	public float failTime = 5f;

	private Camera mainCamera;
	private Vector2 referenceResolution;
	private float startTime;
	private bool isCompleted;

	public void Start()
	{
		startTime = Time.time;
		mainCamera = Camera.main;
		referenceResolution = UICanvas.Instance.referenceResolution;
		isCompleted = false;
		SetupGoalTrigger();

		StartCoroutine(ShowHintText());
		StartCoroutine(CheckRatcher());
	}

	private IEnumerator ShowHintText()
	{
		chaseArrow.gameObject.SetActive(false);
		var gameController = GameController.instance;
		// Polls once per second until play begins, then resets startTime so the arrow's opening
		// 4.25 seconds count from then.
		while (gameController.gameState != GameState.Playing)
			yield return new WaitForSeconds(1f);

		chaseArrow.gameObject.SetActive(true);
		startTime = Time.time;

		//animate chase text in and out
		var sequence = DOTween.Sequence();
		// Slides in to x=0 over 0.75s, holds 3.5s, then leaves off the left edge by one reference
		// width.
		sequence.Append(chaseText.DOAnchorPos(new Vector2 (0, chaseText.anchoredPosition.y), 0.75f)
			.SetEase(Ease.OutElastic, 1.1f, 0.5f));
		sequence.Append(chaseText.DOAnchorPos(new Vector2(-referenceResolution.x, chaseText.anchoredPosition.y), 0.5f)
			.SetEase(Ease.InBack, 1.2f).SetDelay(3.5f));

		//wait for text to animate out
		yield return sequence.WaitForCompletion();

		//flash hint arrow
		chaseArrow.GetComponent<Image>().DOFade(0f, 0.2f).SetLoops(-1, LoopType.Yoyo);
	}

	public new void OnTriggerEnter2D (Collider2D other) {
		if (other.gameObject.CompareTag ("Player") && failTime > 0f)
		{
			isCompleted = true;
			ObjectiveComplete ();
			Destroy (goalTrigger);
		}
	}

	private void AdjustHintArrow(Vector2 ratcherPos)
	{
		//if ratcher is off the right of the screen, or during the first seconds of the map, show the hint arrow
		var ratcherVisible = ratcherPos.x > 1f;
		// Viewport x above 1 means past the right edge; ratcherVisible holds that case.
		if (ratcherVisible || Time.time < startTime + 4.25f)
		{
			if (!chaseArrow.gameObject.activeSelf)
				chaseArrow.gameObject.SetActive(true);

			// Off-screen: arrow fixed at the right edge pointing 270°. Otherwise it sits 0.1 above
			// the ratcher pointing 180°.
			var screenPos = !ratcherVisible ?
				new Vector2(ratcherPos.x, ratcherPos.y + 0.1f)
				: new Vector2(0.95f, 0.5f);
			// Height is derived from the reference width divided by the camera aspect.
			chaseArrow.anchoredPosition = new Vector2(screenPos.x * referenceResolution.x,
				screenPos.y * (referenceResolution.x / mainCamera.aspect));
			chaseArrow.rotation = Quaternion.Euler(0f, 0f, ratcherVisible ? 270f : 180f);
		}
		else if (chaseArrow.gameObject.activeSelf)
		{
			chaseArrow.gameObject.SetActive(false);
		}
	}

	public IEnumerator CheckRatcher ()
	{
		var timeLeft = failTime;
		while (!isCompleted && GameController.instance.gameState != GameState.Ended)
		{
			var vpPoint = mainCamera.WorldToViewportPoint (ratcher.position);
			AdjustHintArrow(vpPoint);

			// Example: with failTime 5, three seconds off-screen leave 2, and one second back in
			// view raises it to 3, never above 5.
			if (vpPoint.x > 1f)
			{
				timeLeft -= Time.deltaTime;
				if (timeLeft <= 0f)
				{
					// Set before destroying the trigger so the loop and OnTriggerEnter2D stop
					// acting.
					isCompleted = true;
					Destroy (goalTrigger);
					if (dialogueOnFail != null)
					{
						dialogueOnFail.PlayDialogue(false);
					}
					GameController.instance.PlayerDead(DeathReason.None);
					GameController.instance.ShowGameOverScreen();
					yield break;
				}
			}
			else
			{
				timeLeft = Mathf.Min (timeLeft + Time.deltaTime, failTime);
			}

			yield return null;
		}

		//hide hint arrow
		chaseArrow.gameObject.SetActive(false);
	}
}
